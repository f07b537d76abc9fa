/*
 * Shows a level's rank, name and icon together with a progress fraction on a tk2d bar and labels.
 * Animate first sets the start values. If the level changes, it tweens the bar and the percent to
 * 1 together, waits for both, and resets to the new level at 0. It then tweens to the end value,
 * so going from level 2 at 0.6 to level 3 at 0.25 runs 0.6→1, then 0→0.25.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using Lanroro;

public class ExpBar : MonoBehaviour
{
	public tk2dSprite iconSprite;

	public NumberLabel rankLabel;
	public NumberLabel percentLabel;

	tk2dUIProgressBar _progressBar;
	public tk2dUIProgressBar progressBar
	{
		get
		{
			if(_progressBar == null)
			{
				_progressBar = GetComponent<tk2dUIProgressBar>();
			}
			return _progressBar;
		}
	}

	public tk2dTextMesh nameLabel;

	public void Set(int level, float progress)
	{
		rankLabel.Number = level;
		percentLabel.Number = progress;
		progressBar.Value = progress;

		nameLabel.text = Lanroro.LocalizationManager.Localize(GameModel.Instance.GetLevelName(level));
		
		iconSprite.SetSprite(GameModel.Instance.GetLevelIcon(level));
	}
	
	public IEnumerator Animate(int fromLevel, float fromProgress, int toLevel, float toProgress)
	{
		Set(fromLevel, fromProgress);
		
		if(fromLevel != toLevel)
		{
			Coroutine c = StartCoroutine(HOTween.To(percentLabel, 1, "FNumber", 1).WaitForCompletion());
			yield return StartCoroutine(HOTween.To(progressBar, 1, "Value", 1).WaitForCompletion());
			yield return c; 
			Set(toLevel, 0);
		}
		
		Coroutine c2 = StartCoroutine(HOTween.To(percentLabel, 1, "FNumber", toProgress).WaitForCompletion());
		yield return StartCoroutine(HOTween.To(progressBar, 1, "Value", toProgress).WaitForCompletion());
		yield return c2;
	}
}
