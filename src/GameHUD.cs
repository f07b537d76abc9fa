/*
 * Drives the in-game heads-up display: score, tile, combo and hint counters, the purchase and
 * refill dialogs, the setting panel, the no-more-moves arrows and the animated win screen. Most
 * methods are called from outside and only toggle objects, swap sprites or start HOTween tweens on
 * references assigned in the inspector. PlayScore, BlinkCombo, ShowGameWin and the setting-panel
 * show and hide methods are coroutines, so their waits only take effect when they are run through
 * StartCoroutine. Display preferences are read from UserModel. ShowNoMoreMove and HideNoMoreMove
 * share the tween id 999, so the hide call can stop the looping sequences the show call started.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using ChartboostSDK;

public class GameHUD : Singleton<GameHUD>
{
	public NumberLabel scoreLabel;
	public NumberLabel tilesLabel;
	public NumberLabel comboLabel;
	public tk2dSprite noMoreMoveSprite;
	
	public GameObject shuffle1Go;
	public GameObject shuffle2Go;
	
	public GameObject hintGo;
	
	public GameObject sunGo;
	public GameObject[] useShuffleGos;
	public NumberLabel refillShuffleLabel;
	public GameObject refillGo;
	public GameObject noRefillGo;
	public GameObject refillButton;
	public tk2dSprite bgSprite;
	public GameObject sunDialog;
	public NumberLabel sunLabel;
	public GameObject noSunDialog;
	public GameObject gameWinGo;
	public NumberLabel finalScoreLabel;
	public GameObject[] solidStars;
	public GameObject[] emptyStars;
	public GameObject nextButton;
	public NumberLabel bonusLabel;
	public Transform settingPanel;
	public Transform menuButton;
	public Transform helpButton;
	public Transform retryButton;
	public Transform closePanelButton;
	public Transform dragon;
	public GameObject shopMenu;
	public Transform fan;
	public Transform scroll; 
	public GameObject gameOverButtons;
	public AudioClip[] starClips;
	public AudioClip clearClip;
	public tk2dSprite arrow1;
	public tk2dSprite arrow2;
	public PurchaseButton[] items;
	public NumberLabel finalBonusLabel;
	public Transform zenEffect;
	public AudioClip[] linkClips;
	public AudioClip calcClip;
	public GameObject light2;
	public AudioClip comboClip;
	public GameObject exitDialog;
	public GameObject expertLabel;
	public ChangeTileButton[] changeTileButtons;
	public ChangeTileBgButton[] changeTileBgButtons;
	public NumberLabel musicLabel;
	public GameObject zenFan;
	public GameObject expertFan;
	public NumberLabel normalScoreLabel;
	public tk2dTextMesh starBonusLabel;
	public tk2dTextMesh normalScorePrompt;
	public GameObject expertStar;
	public Transform bgmButton;
	public Transform sfxButton;
	public ExpBar expBar;
	
	public NumberLabel hintsLabel;
	public tk2dSprite lightSprite;
	public Collider hintCollider;
	public tk2dSlicedSprite comboLine;
	
	public GameObject randomeMusicLabel;
	public tk2dSprite radioSprite;
	
	/// <summary>
	/// Three cases: 0 greys the button and disables its collider, -1 enables it with no count
	/// shown, and any other value enables it and shows that count, so 3 displays "3".
	/// </summary>
	public void ShowHints(int hints) {
		if (hints == 0) {
			hintsLabel.gameObject.SetActive(false);
			lightSprite.SetSprite("btn-hints-disabled");
			hintCollider.enabled = false;
		} else if (hints == -1) {
			hintsLabel.gameObject.SetActive(false);
			lightSprite.SetSprite("btn-hints");
			hintCollider.enabled = true;
		} else {
			hintsLabel.gameObject.SetActive(true);
			hintsLabel.Number = hints;
			lightSprite.SetSprite("btn-hints");
			hintCollider.enabled = true;
		}
	}
	
	/// <summary>
	/// A bgm index of zero or more is shown one-based (index 2 displays 3). A negative index hides
	/// the number and shows the random-music label instead.
	/// </summary>
	public void UpdateBGM() {
        if (UserModel.Instance.data.bgm >= 0) {
            musicLabel.gameObject.SetActive(true);
            musicLabel.Number = UserModel.Instance.data.bgm + 1;
            randomeMusicLabel.SetActive(false);
        } else {
            musicLabel.gameObject.SetActive(false);
            randomeMusicLabel.SetActive(true);
        }
    }

    public void UpdateRadio()
    {
        if (UserModel.Instance.data.radio)
        {
            radioSprite.SetSprite("radio-on");
        }
        else
        {
            radioSprite.SetSprite("radio-off");
        }
    }

	/// <summary>
	/// Pausing the label's tweens first stops a PlayScore tween that is still running from writing
	/// over the value set here.
	/// </summary>
	public void ShowScore (int score) {
		HOTween.Pause(scoreLabel);
		scoreLabel.Number = score;
	}
	
	/// <summary>
	/// Tweens the label's FNumber over half a second and waits for it to finish, so a caller that
	/// yields on this resumes only once the new score is showing.
	/// </summary>
	public IEnumerator PlayScore(int score) {
		yield return StartCoroutine(HOTween.To(scoreLabel, 0.5f, "FNumber", score).WaitForCompletion());
	}
	
	public void ShowTiles(int tiles) {
		tilesLabel.Number = tiles;
	}
	
	public void ShowCombo(int combo)
	{
		// Restores the 0.7 alpha, because BlinkCombo may have left the text clear.
		comboLabel.GetComponent<tk2dTextMesh>().color = new Color(1, 1, 1, 0.7f);
		
		if (combo > 0) {
			// The clip index is clamped: combo 1 plays clip 0, and any combo past the array's
			// length replays the last clip. Combos of 0 or below play nothing.
			audio.PlayOneShot(linkClips[Mathf.Min(combo - 1, linkClips.Length - 1)]);
		}
		
		// Counts below 2 hide the label, but the scale pulse below still runs on its transform.
		if (combo < 2) {
			comboLabel.gameObject.SetActive(false);
		} else {
			comboLabel.gameObject.SetActive(true);
			comboLabel.Number = combo;
		}
		
		// Two yoyo loops scale the label up to 2 and back down again, a 0.6 second pulse.
		HOTween.To(comboLabel.transform, 0.3f, new TweenParms()
				.Prop ("localScale", new Vector3(2, 2, 2))
				.Ease(EaseType.EaseInSine)
				.Loops (2, LoopType.Yoyo));
		
		// Only a combo of exactly 7 lights light2 and plays the combo clip. ShowFinalBonus turns
		// light2 off again.
		if (combo == 7) {
			light2.SetActive(true);
			audio.PlayOneShot(comboClip);
		}
	}
	
	/// <summary>
	/// Toggles the text between clear and 0.7 alpha every 0.2 seconds, starting clear. The loop
	/// runs while elapsed + 0.3 &lt; 2, so elapsed takes the values 0 to 1.6 over nine steps, about
	/// 1.8 seconds. The text always ends visible.
	/// </summary>
	public IEnumerator BlinkCombo() {
		float duration = 2;
		tk2dTextMesh text = comboLabel.GetComponent<tk2dTextMesh>();
		float elapsed = 0;
		bool show = false;
		while (elapsed + 0.3f < duration) {
			if (show) {
				text.color = new Color(1, 1, 1, 0.7f);
			} else {
				text.color = Color.clear;
			}
			show = !show;
			elapsed += 0.2f;
			yield return new WaitForSeconds(0.2f);
		}
		text.color = new Color(1, 1, 1, 0.7f);
	}
	
	/// <summary>
	/// Every button whose bg equals tile gets its check mark, and every other button's mark is
	/// cleared.
	/// </summary>
	public void SelectTile(int tile) {
		for (int i = 0; i < changeTileButtons.Length; ++i) {
			if (changeTileButtons[i].bg == tile) {
				changeTileButtons[i].check.SetActive(true);
			} else {
				changeTileButtons[i].check.SetActive(false);
			}
		}
	}

    /// <summary>
    /// Same matching as SelectTile, applied to the background buttons.
    /// </summary>
    public void SelectTileBg(int bg)
    {
        for (int i = 0; i < changeTileBgButtons.Length; ++i)
        {
            if (changeTileBgButtons[i].bg == bg)
            {
                changeTileBgButtons[i].check.SetActive(true);
            }
            else
            {
                changeTileBgButtons[i].check.SetActive(false);
            }
        }
    }

    public void SetBg(string bgName)
    {
        bgSprite.spriteId = bgSprite.GetSpriteIdByName(bgName);
    }

    /// <summary>
    /// index must be a valid position in useShuffleGos.
    /// </summary>
    public void ShowUseShuffleDialog(int index)
	{
        useShuffleGos[index].SetActive(true);
	}

	
	/// <summary>
	/// Zero suns opens the no-sun dialog. Any other count opens the sun dialog showing that count.
	/// </summary>
	public void ShowUseSunDialog(int suns)
	{
		if (suns == 0) {
			noSunDialog.SetActive(true);
		} else {
			sunDialog.SetActive(true);
			sunLabel.Number = suns;
		}
	}
	
	/// <summary>
	/// Zero opens the no-refill dialog. Otherwise the refill dialog shows the count.
	/// </summary>
	public void ShowRefill(int num) {
		if (num == 0) {
			noRefillGo.SetActive(true);
		} else {
			refillGo.SetActive(true);
			refillShuffleLabel.Number = num;
		}
	}

    public IEnumerator ShowGameWin(int score, int stars, bool hasNext, int bonus, bool expert, int oldRank, int newRank, float oldExp, float newExp, int finalScore, int oldStars)
    {
        // The bar starts at the old rank and exp so that the Animate call near the end moves from
        // there to the new values.
        expBar.Set(oldRank, oldExp);

		gameOverButtons.SetActive(false);
		zenFan.SetActive(false);
		expertFan.SetActive(false);
		if (expert) {
			normalScorePrompt.text = Lanroro.LocalizationManager.Localize("Score(Expert):");
		} else {
			normalScorePrompt.text = Lanroro.LocalizationManager.Localize("Score:");
		}
		// The scroll starts with zero x-scale and is unrolled once the stars are done.
		scroll.localScale = new Vector3(0, 1, 1);
		BannerAds.Show();
		gameWinGo.SetActive(true);
		
		// The relative flag makes the dragon bob 1.6 units up from its current spot and back.
		// Loops of -1 make this repeat forever.
		HOTween.To(dragon, 2, new TweenParms().Prop ("localPosition", new Vector3(0, 1.6f, 0), true)
			.Ease(EaseType.EaseInOutExpo)
			.Loops(-1, LoopType.Yoyo));
		
		for (int i = 0; i < solidStars.Length; ++i)
		{
			solidStars[i].SetActive(false);
		}
		expertStar.SetActive(false);
		
		if (hasNext) {
			nextButton.SetActive(true);
		} else {
			nextButton.SetActive(false);
		}

        // A nonzero bonus is shown and hides the retry button. A zero bonus shows retry instead.
        if (bonus == 0)
        {
            bonusLabel.gameObject.SetActive(false);
			retryButton.gameObject.SetActive(true);
        }
        else
        {
            bonusLabel.gameObject.SetActive(true);
            bonusLabel.Number = bonus;
			retryButton.gameObject.SetActive(false);
        }

		// From fades every child sprite in from clear over 1 second. The 1.5 second wait lets the
		// fade finish before the stars appear.
		tk2dBaseSprite[] sprites = gameWinGo.GetComponentsInChildren<tk2dBaseSprite>();
		foreach (tk2dBaseSprite sprite in sprites) {
			HOTween.From(sprite, 1, "color", Color.clear);
		}
		yield return new WaitForSeconds(1.5f);
		
		// Expert mode shows a single star for any positive star count and plays starClips[2].
		// Normal mode reveals stars one at a time, each scaling down from 10x, then plays
		// starClips[i] and shakes the fan. stars must not exceed the length of solidStars or
		// starClips.
		if (expert) {
			zenFan.SetActive(false);
			expertFan.SetActive(true);
			if (stars > 0) {
				expertStar.SetActive(true);
				yield return StartCoroutine(HOTween.From(expertStar.transform, 0.5f, new TweenParms()
						.Prop ("localScale", Vector3.one * 10)
						.Ease(EaseType.EaseOutExpo))
						.WaitForCompletion ());
				audio.PlayOneShot(starClips[2]);
				yield return StartCoroutine(HOTween.Shake(expertFan.transform, 0.3f, "localPosition", new Vector3(0, 1, 0) + expertFan.transform.localPosition, 0.1f, 0.12f).WaitForCompletion());
				yield return new WaitForSeconds(1);
			}
		} else {
			zenFan.SetActive(true);
			expertFan.SetActive(false);
			for (int i = 0; i < stars; ++i)
			{
				solidStars[i].SetActive(true);
				yield return StartCoroutine(HOTween.From(solidStars[i].transform, 0.5f, new TweenParms()
						.Prop ("localScale", Vector3.one * 10)
						.Ease(EaseType.EaseOutExpo))
						.WaitForCompletion ());
				audio.PlayOneShot(starClips[i]);
				yield return StartCoroutine(HOTween.Shake(zenFan.transform, 0.3f, "localPosition", new Vector3(0, 1, 0) + zenFan.transform.localPosition, 0.1f, 0.12f).WaitForCompletion());
			}
			yield return new WaitForSeconds(1);
		}
		
		normalScoreLabel.Number = score;
		// oldStars is divided by 100 before the P1 percent format multiplies it back, so 57 shows
		// as 57.0 with a percent sign, followed by the raw 57 in parentheses.
		starBonusLabel.text = string.Format("{0:P1} ({1}    )", oldStars / 100.0f, oldStars);
		yield return StartCoroutine(HOTween.To(scroll, 0.5f, "localScale", new Vector3(1, 1, 1)).WaitForCompletion());
		
		// The calc clip loops while the final score counts up from 0 over 2 seconds, and Stop ends
		// it afterwards.
		audio.clip = calcClip;
		audio.loop = true;
		audio.Play();
		
		audio.PlayOneShot(clearClip);
		finalScoreLabel.Number = 0;
		yield return StartCoroutine(HOTween.To(finalScoreLabel, 2.0f, "FNumber", finalScore).WaitForCompletion());
		audio.Stop();
		
		yield return StartCoroutine(expBar.Animate(oldRank, oldExp, newRank, newExp));
		
		yield return new WaitForSeconds(0.5f);
		
		gameOverButtons.SetActive(true);

        // Only non-pro users whose Utils.RandomPosi(0.5f) roll returns 1 get an ad. A cached
        // interstitial is shown; otherwise one is requested for a later call.
        if (!SingletonAuto<UserModel>.Instance.isPro && Utils.RandomPosi(0.5f) == 1)
        {
            if (Chartboost.hasInterstitial(CBLocation.Default))
            {
                Chartboost.showInterstitial(CBLocation.Default);
            }
            else
            {
                Chartboost.cacheInterstitial(CBLocation.Default);
            }
        }
	}
	
	/// <summary>
	/// The panel's state is refreshed first. The buttons are then reparented under settingPanel so
	/// they ride along as it slides to y 14.75.
	/// </summary>
	public IEnumerator ShowSettingPanel() {
		BannerAds.Show();
		UpdateRadio();
		UpdateBGM();
		RefreshPanel();
		bgmButton.parent = settingPanel;
		sfxButton.parent = settingPanel;
		menuButton.parent = settingPanel;
		retryButton.parent = settingPanel;
		closePanelButton.parent = settingPanel;
		helpButton.parent = settingPanel;
		helpButton.gameObject.SetActive(true);
		menuButton.gameObject.SetActive(true);
		retryButton.gameObject.SetActive(true);
		settingPanel.gameObject.SetActive(true);
		closePanelButton.gameObject.SetActive(true);
		yield return StartCoroutine(HOTween.To(settingPanel, 0.5f, "localPosition", new Vector3(0, 14.75f, 0)).WaitForCompletion());
	}
	
	/// <summary>
	/// Slides the panel down to y -4 over half a second, then deactivates it and its buttons.
	/// </summary>
	public IEnumerator HideSettingPanel() {
		BannerAds.Hide();
		yield return StartCoroutine(HOTween.To(settingPanel, 0.5f, "localPosition", new Vector3(0, -4, 0)).WaitForCompletion());
		HideSettingPanelInstant();
	}
	
	/// <summary>
	/// Deactivates the panel and its buttons without any animation.
	/// </summary>
	public void HideSettingPanelInstant() {
		settingPanel.gameObject.SetActive(false);
		retryButton.gameObject.SetActive(false);
		helpButton.gameObject.SetActive(false);
		menuButton.gameObject.SetActive(false);
		closePanelButton.gameObject.SetActive(false);
	}
	
	public void ShowShopMenu() {
		MenusManager.Instance.shopMenu.SetActive(true);
	}
	
	public void RefreshPanel()
	{
		foreach (ChangeTileButton button in changeTileButtons) {
			button.Refresh();
		}
		foreach (ChangeTileBgButton button in changeTileBgButtons) {
			button.Refresh();
		}
	}
	
	/// <summary>
	/// Every item whose identifier matches gets "localized title - price" as its text.
	/// </summary>
	public void UpdateShop(string identifier, string title, string price) {
		foreach (PurchaseButton item in items) {
			if (item.identifier == identifier) {
				item.title.text = string.Format("{0} - {1}", Lanroro.LocalizationManager.Localize(title), price);
			}
		}
	}
	
	public void ShowNoMoreMove()
	{
		// Starting from full transparency, the prompt pulses to white and back forever.
		noMoreMoveSprite.color = new Color(1, 1, 1, 0);
		HOTween.To(noMoreMoveSprite, 1, new TweenParms().Prop("color", Color.white).Loops(-1, LoopType.Yoyo));
		arrow1.gameObject.SetActive(true);
		
		// Each arrow cycle fades in over 0.2 s, bounces by a relative (-1,-1) over four 0.3 s yoyo
		// loops (ending back in place), then holds 0.9 s, fades out over 0.2 s and rests 2 s. That
		// makes 4.5 s a cycle, repeated forever. Id 999 lets HideNoMoreMove kill it.
		Sequence sequence1 = new Sequence(new SequenceParms()
			.Loops(-1)
			.IntId(999));
		sequence1.Append(HOTween.To(arrow1, 0.2f, "color", Color.white));
		sequence1.Append(HOTween.To(arrow1.transform, 0.3f, new TweenParms().Prop("localPosition", new Vector3(-1, -1), true).Loops(4, LoopType.Yoyo)));
		sequence1.AppendInterval(0.9f);
		sequence1.Append(HOTween.To(arrow1, 0.2f, "color", new Color(1, 1, 1, 0)));
		sequence1.AppendInterval(2f);
		sequence1.Play();
		
		Sequence sequence2 = new Sequence(new SequenceParms()
			.Loops(-1)
			.IntId(999));
		sequence2.Append(HOTween.To(arrow2, 0.2f, "color", Color.white));
		sequence2.Append(HOTween.To(arrow2.transform, 0.3f, new TweenParms().Prop("localPosition", new Vector3(-1, -1), true).Loops(4, LoopType.Yoyo)));
		sequence2.AppendInterval(0.9f);
		sequence2.Append(HOTween.To(arrow2, 0.2f, "color", new Color(1, 1, 1, 0)));
		sequence2.AppendInterval(2f);
		sequence2.Play();
	}
	
	/// <summary>
	/// Tweens are killed both by target and by the shared id. The colours are then forced
	/// transparent, because killed tweens leave the sprites at whatever colour they had reached.
	/// </summary>
	public void HideNoMoreMove() {
		HOTween.Kill(noMoreMoveSprite);
		HOTween.Kill(999);
		noMoreMoveSprite.color = new Color(1, 1, 1, 0);
		arrow1.color = new Color(1, 1, 1, 0);
		arrow2.color = new Color(1, 1, 1, 0);
	}
	
	public void ShowFinalBonus(int bonus) {
		finalBonusLabel.gameObject.SetActive(true);
		finalBonusLabel.Number = bonus;
		// The label starts at the combo label's height but the score label's x, then flies to the
		// score label over 1 second and hides itself when it arrives.
		Vector3 pos = comboLabel.transform.localPosition;
		pos.x = scoreLabel.transform.localPosition.x;
		finalBonusLabel.transform.localPosition = pos;
		HOTween.To(finalBonusLabel.transform, 1.0f, new TweenParms()
			.Prop("localPosition", scoreLabel.transform.localPosition)
			.Ease(EaseType.EaseOutSine)
			.OnComplete(() => {
				finalBonusLabel.gameObject.SetActive(false);
			}));
		
		light2.SetActive(false);
	}
	
	public void ShowZenEffect() {
		// The clone is placed at the origin and destroyed after 5 seconds.
		Transform trans = Instantiate(zenEffect) as Transform;
		trans.localPosition = Vector3.zero;
		Destroy(trans.gameObject, 5);
	}
	
	public void ShowExpert() {
		expertLabel.SetActive(true);
	}
	
	public void HideExpert() {
		expertLabel.SetActive(false);
	}

    public void UpdateComboLine(float elapsed, float time)
    {
        // Width is 70 units per 5 seconds remaining, so time 5 with elapsed 2.5 gives 35. Height
        // stays 4.
        comboLine.dimensions = new Vector3((time - elapsed) / 5 * 70, 4, 0);
    }
}
