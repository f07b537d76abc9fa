/*
 * Opens the platform leaderboard UI on click. The UI item component is looked up once and then
 * cached.
 */
using UnityEngine;

public class HighScoreButton : MonoBehaviour
{
	tk2dUIItem _item;
	public tk2dUIItem item {
		get {
			if (_item == null) {
				_item = GetComponent<tk2dUIItem>();
			}
			return _item;
		}
	}
    
	void Start()
	{
		item.OnClick += OnClick;
	}
	
	void OnClick()
	{
		Social.ShowLeaderboardUI();
	}
}
