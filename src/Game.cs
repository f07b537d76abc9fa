/*
 * Runs one board session. PlayGame stores pack, stage and mode flags in static fields, so they
 * survive the scene load. Start reads them, styles the board and launches NewGame, which builds
 * the board from a JSON layout resource and resets score and combo. Board controller events drive
 * OnPreHit and OnHit, which restart the combo countdown, add score and call CheckBoard; once no
 * tiles remain, CheckBoard starts GameWin. Shuffle, sun, refill and shop dialogs freeze the
 * countdown with EnableComboStop, and DisableComboStop resumes it. Results, stage stats and
 * experience are written to UserModel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Lanroro;
using Soomla.Store;
using Holoville.HOTween;

public class Game : Singleton<Game>
{
	public int score;
	public int combo;
	public int maxCombo;
	public int hints;
	public AudioClip[] bgClips;
	public AudioSource sfx;
	public AudioClip beginClip;
	public AudioClip clearClip;
	public AudioClip hintClip;
	public AudioClip sunClip;
	public AudioClip shuffleClip;
	public AudioClip noMoreMoveClip;
	/// <summary>
	/// Static so that values written by PlayGame before the scene load are still there when Start
	/// and NewGame run in the new scene.
	/// </summary>
	static public int stage = 4;
	static public int pack;
	static public bool dailyzen;
	static public bool retry;
	static public bool expert;
	/// <summary>
	/// Base combo window in seconds. OnPreHit sets it to 5.8, Shuffle and UseSun set it to 10, and
	/// ComboCountDown then adds the combo currency balance to it.
	/// </summary>
	public float comboTime = 3;

	Board _board;
	GameModel _gameModel;
	GameHUD _hud;
	UserModel _userModel;
	public bool shuffle1;
	public bool shuffle2;
	public bool sun;
	public int freeBgs;
	public int totalBgs;
	public int freeTiles;
	public int totalTiles;

    /// <summary>
    /// Resolves the singleton on first access and caches it. The hud, gameModel and userModel
    /// getters below work the same way.
    /// </summary>
    public Board board
    {
		get {
			if(_board == null) {
				_board = Board.Instance;
			}
			return _board;
		}
    }

    public GameModel gameModel
    {
		get {
			if(_gameModel == null) {
				_gameModel = GameModel.Instance;
			}
			return _gameModel;
		}
    }

    public GameHUD hud
    {
		get {
			if(_hud == null) {
				_hud = GameHUD.Instance;
			}
			return _hud;
		}
    }

    public UserModel userModel {
		get {
			if(_userModel == null) {
				_userModel = UserModel.Instance;
			}
			return _userModel;
		}
	}

	/// <summary>
	/// Starts loading the Game scene asynchronously and then writes the statics that the new
	/// scene's Start and NewGame read.
	/// </summary>
	static public void PlayGame(int p, int s, bool d = false, bool e = false, bool r = false) {
		Loading.Instance.Show();
		Application.LoadLevelAsync("Game");
		pack = p;
		stage = s;
		dailyzen = d;
		retry = r;
		expert = e;
	}

	/// <summary>
	/// Picks a uniformly chosen unlocked stage in two passes. The first pass counts unlocked
	/// stages. The second pass walks them in the same pack-then-stage order until the rn-th one.
	/// For example, with three unlocked stages and rn = 2, the second unlocked stage is played,
	/// with the outer index used as the pack. If no stage matches, nothing is played.
	/// </summary>
	static public void PlayDailyZen() {
		UserModel inst = UserModel.Instance;
		int n = 0;
		for(int i = 0; i < inst.data.stages.Count; i++) {
			for(int j = 0; j < inst.data.stages[i].Count; j++) {
				if(inst.data.stages[i][j].unlocked) {
					n++;
				}
			}
		}		
		
		int rn = Utils.RandomRange(1, n);
		n = 0;
		for(int i = 0; i < inst.data.stages.Count; i++) {
			for(int j = 0; j < inst.data.stages[i].Count; j++) {
				if(inst.data.stages[i][j].unlocked) {
					n++;
					if(n == rn) {
						PlayGame(i, j, true);
						return;
					}
				}
			}
		}		
	}

	void Start()
	{
        // A stored value of -1 means a random tile style should be chosen; any other value is used
        // directly. The background follows the same rule below.
        if (UserModel.Instance.tile == -1) {
			ApplyRandomTile();
		} else {
			board.tileStyle = UserModel.Instance.tile;
		}
        if (UserModel.Instance.tileBg == -1) {
			ApplyRandomBg();
		} else {
			board.bg = UserModel.Instance.tileBg;
		}
		HOTween.defEaseType = EaseType.Linear;

		// NewGame blocks board input until its show animation finishes, so matches cannot arrive
		// before the handlers below are attached.
		StartCoroutine(NewGame());

		board.controller.onTilesMatched += OnHit;
		board.controller.onTilesPreMatched += OnPreHit;
		Loading.Instance.Hide();

		BannerAds.Hide();
		StoreEvents.OnItemPurchased += OnPurchased;

		if(expert) {
			hud.ShowExpert();
		} else {
			hud.HideExpert();
		}
		// Routes the shop's close button to OnShopClose, so closing the shop resumes the combo
		// countdown that BuyShuffles froze.
		MenusManager.Instance.shopMenu.GetComponent<Shop>().closeItem.sendMessageTarget = gameObject;
		MenusManager.Instance.shopMenu.GetComponent<Shop>().closeItem.SendMessageOnClickMethodName = "OnShopClose";
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		// StoreEvents is static, so without this it would keep calling OnPurchased on this
		// destroyed object.
		StoreEvents.OnItemPurchased -= OnPurchased;
	}

	void OnPurchased(PurchasableVirtualItem item, string payload)
	{
		hud.RefreshPanel();
	}

	void OnShopClose()
	{
		DisableComboStop();		
	}

	void OnDisable()
	{
		Debug.Log("Game End");
	}

	/// <summary>
	/// Expert mode gets 5 hints, or 10 for pro users. Other modes use -1, which UseLight never
	/// decrements.
	/// </summary>
	public IEnumerator NewGame()
	{
		if(expert) {
			hints = 5;
			if(userModel.isPro) {
				hints = 10;
			}
		} else {
			hints = -1;
		}
		hud.ShowHints(hints);
		DisableComboStop();
		StageDesc desc = gameModel.GetStage(pack, stage);
		Debug.Log(desc.name);
		TextAsset layout = Resources.Load(desc.name, typeof(TextAsset)) as TextAsset;
		// The layout is a JSON array of columns, rows, layers and a list of three-number entries.
		// The entries are flattened into tiles as consecutive triples, so entry i fills tiles[3i]
		// through tiles[3i+2].
		object[] data = (Json.Deserialize(layout.text) as List<object>).ToArray();
		int columns = System.Convert.ToInt32(data[0]);
		int rows = System.Convert.ToInt32(data[1]);
		int layers = System.Convert.ToInt32(data[2]);
		object[] layouts = (data[3] as List<object>).ToArray();
		int[] tiles = new int[layouts.Length * 3];
		for(int i = 0; i < layouts.Length; i++) {
			tiles[i * 3] = System.Convert.ToInt32((layouts[i] as List<object>)[0]);
			tiles[i * 3 + 1] = System.Convert.ToInt32((layouts[i] as List<object>)[1]);
			tiles[i * 3 + 2] = System.Convert.ToInt32((layouts[i] as List<object>)[2]);
		}

		UserStage userStage = userModel.data.stages[pack][stage];				
		// Counts the play at the start of the stage, passing the current unlocked flag and plays +
		// 1.
		userModel.UpdateStage(pack, stage, userStage.unlocked, userStage.plays + 1, 0, expert, 0);
		board.NewBoard(tiles, layers, rows, columns);
		board.controller.Clear();
		board.controller.BlockInputs();
		hud.HideSettingPanelInstant();
		
		PlayBGM();
		sfx.PlayOneShot(beginClip);

		score = 0;
		combo = 0;
		maxCombo = 0;

		hud.ShowScore(score);
		hud.ShowCombo(combo);
		hud.ShowTiles(board.tiles.Count);
		hud.SetBg(gameModel.packages[pack].GetBgName());
		hud.UpdateComboLine(comboTime, comboTime);
		hud.HideNoMoreMove();
		shuffle1 = true;
		shuffle2 = true;
		sun = true;

		hud.refillButton.SetActive(false);
		hud.shuffle1Go.SetActive(true);
		hud.shuffle2Go.SetActive(true);
		hud.sunGo.SetActive(true);

		hud.SelectTile(userModel.tile);
		hud.SelectTileBg(userModel.tileBg);
		// Input stays blocked until the board's show animation coroutine finishes.
		yield return StartCoroutine(board.PlayShowBoard());
		board.controller.UnBlockInputs();
	}

	public void NoMoreMove()
	{
	}
	
	/// <summary>
	/// Ends the stage. It stops the countdown and banks any running combo through BonusCombo. It
	/// then computes stars, a finalScore scaled by total stars, stats and experience, and shows the
	/// win panel.
	/// </summary>
	public IEnumerator GameWin()
	{
		StopCoroutine("ComboCountDown");
		audio.Stop();
		BonusCombo();
		hud.UpdateComboLine(comboTime, comboTime);

		int oldStars = userModel.totalStars;
		// The multiplier is 1 + stars/100. For example, a score of 1000 with 50 stars gives 1500.
		int finalScore = (int)(score * (1f + oldStars / 100f));
		UserStage userStage = userModel.data.stages[pack][stage];
		int stars = 1;
		// Normal mode awards the highest of three score thresholds reached, with a minimum of 1.
		// Expert mode awards 0 stars unless maxCombo equals board.total.
		if(!expert) {
			for(int i = 0; i < 3; i++) {
				if(score >= gameModel.stages[pack][stage].scores[i]) {
					stars = i + 1;
				}
			}
		} else {
			if(maxCombo != board.total) {
				stars = 0;
			}
		}
		// Passing -1 for plays is what this call uses here; NewGame already counted the play.
		userModel.UpdateStage(pack, stage, true, -1, finalScore, expert, stars);
		// The three thresholds are checked separately, so a maxCombo of 100 or more reports all
		// three achievements.
		if(maxCombo >= 25) {
			Social.ReportProgress(GameCenter.V("zen.combo_elite"), 100, delegate(bool r){		
			});
		}
		if(maxCombo >= 50) {
			Social.ReportProgress(GameCenter.V("zen.combo_expert"), 100, delegate(bool r){		
			});
		}
		if(maxCombo >= 100) {
			Social.ReportProgress(GameCenter.V("zen.combo_master"), 100, delegate(bool r){		
			});
		}
		userModel.data.matches += board.total;
		if(maxCombo > userModel.data.longestCombo) {
			userModel.data.longestCombo = maxCombo;
		}
		userModel.data.clearBoards++;

		int oldRank = userModel.data.level;
		float oldExp = userModel.GetLevelProgress();
		userModel.AddExp(finalScore);
		bool showNext = !dailyzen;
		// No Next button on the pack's last stage. For example, with 10 stages the button is
		// hidden at stage index 9.
		if(gameModel.packages[pack].stages <= stage + 1) {
			showNext = false;
		}
		// The daily zen bonus is shown only while userModel.data.dailyzenBonus is false;
		// UpdateDailyZen is called first.
		if(!userModel.data.dailyzenBonus && dailyzen) {
			userModel.UpdateDailyZen();
			StartCoroutine(hud.ShowGameWin(score, stars, showNext, userModel.GetDailyZenBonus(), expert, oldRank, userModel.data.level, oldExp, userModel.GetLevelProgress(), finalScore, oldStars));
		} else {
			StartCoroutine(hud.ShowGameWin(score, stars, showNext, 0, expert, oldRank, userModel.data.level, oldExp, userModel.GetLevelProgress(), finalScore, oldStars));
		}
		yield break;
	}

	/// <summary>
	/// Restarts the countdown with a 5.8 s base. The string forms of StartCoroutine and
	/// StopCoroutine are needed because Unity's StopCoroutine(string) only stops coroutines started
	/// by name.
	/// </summary>
	void OnPreHit()
	{
		StopCoroutine("ComboCountDown");
		comboTime = 5.8f;
		StartCoroutine("ComboCountDown");
	}
	
	/// <summary>
	/// Each match adds 20 points and one combo step, then checks for a win or a dead board.
	/// </summary>
	void OnHit()
	{
		combo++;
		hud.ShowCombo(combo);
		score += 20;
		StartCoroutine(hud.PlayScore(score));
		hud.ShowTiles(board.tiles.Count);
		CheckBoard();
	}

	/// <summary>
	/// An empty board wins. Otherwise the no-more-move notice and sound appear when
	/// board.CheckSolution returns false.
	/// </summary>
	void CheckBoard()
	{
		if(board.tiles.Count == 0) {
			StartCoroutine(GameWin());
		} else {
			if(!board.CheckSolution()) {
				hud.ShowNoMoreMove();
				sfx.PlayOneShot(noMoreMoveClip);
			} else {
				hud.HideNoMoreMove();
			}
		}
	}

	/// <summary>
	/// Does nothing while combo is 0. Time does not advance while comboStop is set.
	/// </summary>
	IEnumerator ComboCountDown()
	{
		if(combo == 0)
			yield break;

		float elapsed = 0f;
		// Each combos item owned extends the window by one second.
		comboTime += StoreInventory.GetItemBalance("currency_combos");
		hud.UpdateComboLine(elapsed, comboTime);
		// Phase one runs until 2.3 s remain; the label then blinks every 0.2 s for the rest. For
		// example, 5.8 + 2 = 7.8 means steady until 5.5 s, then blinking until 7.8 s.
		while(elapsed < comboTime - 2.3f) {
			yield return null;
			if(!comboStop) {
				elapsed += Time.smoothDeltaTime;
			}
			hud.UpdateComboLine(elapsed, comboTime);
		}
		tk2dTextMesh text = hud.comboLabel.GetComponent<tk2dTextMesh>();
		bool show = false;
		float lastShow = elapsed;
		while(elapsed < comboTime) {
			if(elapsed - lastShow >= 0.2f) {
				if(show) {
					text.color = new Color(1, 1, 1, 0.7f);
				} else {
					text.color = Color.clear;
				}
				show = !show;
				lastShow += 0.2f;
			}

			yield return null;
			if(!comboStop) {
				elapsed += Time.smoothDeltaTime;
			}
			hud.UpdateComboLine(elapsed, comboTime);
		}	
		// Restores the label colour in case blinking stopped on the clear state.
		text.color = new Color(1, 1, 1, 0.7f);
		BonusCombo();
		hud.UpdateComboLine(comboTime, comboTime);
	}

	/// <summary>
	/// The bonus is combo × min(6, combo − 1) × 10. For example, combo 4 gives 120 and combo 10
	/// gives 600. A combo of 1 earns nothing but still updates maxCombo.
	/// </summary>
	void BonusCombo()
	{
		if(combo > 1) {
			score += combo * Mathf.Min(6, combo - 1) * 10;
			hud.ShowFinalBonus(combo * Mathf.Min(6, combo - 1) * 10);
			StartCoroutine(hud.PlayScore(score));
		}
		if(combo > maxCombo) {
			maxCombo = combo;
		}
		combo = 0;
		hud.ShowCombo(0);
	}

	public void TryUseShuffle1()
	{
		hud.ShowUseShuffleDialog(0);
		EnableComboStop();
	}

	public void TryUseShuffle2()
	{
		hud.ShowUseShuffleDialog(1);
		EnableComboStop();
	}

	public void UseShuffle1()
	{
		// The refill button appears only once both shuffle slots are used. UseShuffle2 mirrors
		// this.
		hud.shuffle1Go.SetActive(false);
		StartCoroutine(Shuffle());
		if(!hud.shuffle2Go.activeSelf) {
			hud.refillButton.SetActive(true);
		}
		sfx.PlayOneShot(shuffleClip);
	}

	public void UseShuffle2()
	{
		hud.shuffle2Go.SetActive(false);
		StartCoroutine(Shuffle());
		if(!hud.shuffle1Go.activeSelf) {
			hud.refillButton.SetActive(true);
		}
		sfx.PlayOneShot(shuffleClip);
	}

	/// <summary>
	/// Restores at most two slots from the owned shuffles. For example, owning 1 shuffle restores
	/// only slot 1. TakeItem is called even when n is 0.
	/// </summary>
	public void RefillShuffles()
	{
		int n = Mathf.Min(2, userModel.shuffles);
		StoreInventory.TakeItem("currency_shuffles", n);
		if(n > 0) {
			hud.shuffle1Go.SetActive(true);
		}
		if(n > 1) {
			hud.shuffle2Go.SetActive(true);
		}
		hud.refillButton.SetActive(false);
		DisableComboStop();
	}

	public void TryRefill()
	{
		hud.ShowRefill(userModel.shuffles);
		EnableComboStop();
	}

	IEnumerator Shuffle()
	{
		// Clears the dialog pause and restores tile sprites, then sets comboStop again so the
		// countdown stays frozen during the shuffle animation.
		DisableComboStop();
		comboStop = true;
		hud.HideNoMoreMove();
		yield return StartCoroutine(board.controller.Shuffle());
		CheckBoard();
		comboStop = false;
		StopCoroutine("ComboCountDown");
		// After a shuffle the countdown restarts with a 10 s base.
		comboTime = 10;
		StartCoroutine("ComboCountDown");
	}

	public void TryUseSun()
	{
		EnableComboStop();
		hud.ShowUseSunDialog(userModel.data.suns);
	}

	/// <summary>
	/// Turns on the magnifier highlights, spends and saves one sun, and restarts the countdown with
	/// a 10 s base.
	/// </summary>
	public void UseSun()
	{
		board.controller.magnifier = true;
		board.UpdateHighlights(true);
		userModel.data.suns--;
		userModel.Save();
		hud.ShowZenEffect();
		sfx.PlayOneShot(sunClip);
		hud.HideNoMoreMove();
		DisableComboStop();
		StopCoroutine("ComboCountDown");
		comboTime = 10;
		StartCoroutine("ComboCountDown");
	}

	public void UseLight()
	{
		board.controller.ShowHints();
		sfx.PlayOneShot(hintClip);
		// Only positive counts are decremented, so -1 and 0 stay unchanged.
		if(hints > 0) {
			hints--;
		}
		hud.ShowHints(hints);
	}

	public void BuyShuffles()
	{
		hud.ShowShopMenu();
		EnableComboStop();
	}

	public void Next()
	{
		// Retry is not passed, so it resets to false.
		PlayGame(pack, stage + 1, dailyzen, expert);
	}

	public void Retry()
	{
		PlayGame(pack, stage, dailyzen, expert, true);
	}
	
	public void Menu()
	{
		Loading.Instance.Show();
		Application.LoadLevelAsync("Main");
	}

	public void ChangeTile(int bg)
	{
		if(bg == -1) {
			ApplyRandomTile();
		} else {	
			board.tileStyle = bg;
			board.UpdateTilesBg();
		}
		// The stored value, including -1 for random, is what Start applies in the next game.
		userModel.tile = bg;
		hud.SelectTile(bg);
	}
	
	public void ChangeTileBg(int bg)
	{
		if(bg == -1) {
			ApplyRandomBg();
		} else {	
			board.bg = bg;
			board.UpdateTilesBg();
		}
		userModel.tileBg = bg;
		hud.SelectTileBg(bg);
	}

	public void EnableRandomMode()
	{
		userModel.randomMode = true;
		ApplyRandomMode();
	}

	public void EnableRandomBg()
	{
		userModel.randomBg = true;
		ApplyRandomBg();
	}

	public void EnableRandomTile()
	{
		userModel.randomTile = true;
		ApplyRandomTile();
	}

	public void EnableRandomMusic()
	{
		userModel.randomMusic = true;
		ApplyRandomMusic();
	}

	public void DisableRandomMode()
	{
		userModel.randomMode = false;
	}

	public void DisableRandomBg()
	{
		userModel.randomBg = false;
	}

	public void DisableRandomTile()
	{
		userModel.randomTile = false;
	}

	public void DisableRandomMusic()
	{
		userModel.randomMusic = false;
	}

	public void ApplyRandomMode()
	{
		// The tile and background ranges here are fixed. The music choice stores a concrete clip
		// index rather than -1.
		ChangeTile(Utils.RandomRange(0, 8));
		ChangeTileBg(Utils.RandomRange(0, 9));
		userModel.data.bgm = Utils.RandomRange(0, bgClips.Length - 1);
		userModel.Save();
		PlayBGM();
		hud.UpdateBGM();
	}

	public void ApplyRandomBg()
	{
		// Pro users draw from all backgrounds and others only from the free ones.
		board.bg = Utils.RandomRange(0, userModel.isPro ? totalBgs - 1 : freeBgs - 1);
		board.UpdateTilesBg();
	}

	public void ApplyRandomTile()
	{
		board.tileStyle = Utils.RandomRange(0, userModel.isPro ? totalTiles - 1 : freeTiles - 1);
		board.UpdateTilesBg();

	}

	public void ApplyRandomMusic()
	{
		userModel.data.bgm = Utils.RandomRange(0, bgClips.Length - 1);
		userModel.Save();
		PlayBGM();
	}

	public void PlayBGM()
	{
		// A bgm value of -1 plays a random clip; otherwise the value is used as an index into
		// bgClips.
		if(userModel.data.bgm == -1) {
			audio.clip = Utils.Random(bgClips);
		} else {
			audio.clip = bgClips[userModel.data.bgm];
		}
		audio.Play();
	}

	/// <summary>
	/// Steps through the clip indices. For pro users, an extra slot equal to bgClips.Length maps to
	/// -1, meaning random. For example, with 4 clips and pro, index 3 moves to -1, then (-1 + 1 +
	/// 5) % 5 = 0.
	/// </summary>
	public void NextBGM()
	{
		int n = bgClips.Length;
		if(userModel.isPro) {
			n++;
		}
		userModel.data.bgm = (userModel.data.bgm + 1 + n) % n;
		if(userModel.data.bgm == bgClips.Length) {
			userModel.data.bgm = -1;
		}
		userModel.Save();
		PlayBGM();
		hud.UpdateBGM();
	}

	public void PrevBGM()
	{
		int n = bgClips.Length;
		if(userModel.isPro) {
			n++;
		}
		// Same cycle backwards. For example, with 4 clips and pro, index 0 gives (0 − 1 + 5) % 5 =
		// 4, which becomes -1.
		userModel.data.bgm = (userModel.data.bgm - 1 + n) % n;
		if(userModel.data.bgm == bgClips.Length) {
			userModel.data.bgm = -1;
		}
		userModel.Save();
		PlayBGM();
		hud.UpdateBGM();
	}

	void Update()
	{
		// On the win screen, Escape returns to the menu. Otherwise it closes every Dialog-tagged
		// object except the exit dialog and shows that dialog.
		if(Input.GetKeyDown(KeyCode.Escape)) {
			if(hud.gameWinGo.activeInHierarchy) {
				Menu();
			} else {
				GameObject[] dialogs = GameObject.FindGameObjectsWithTag("Dialog");
				foreach(GameObject go in dialogs) {
					if(go != hud.exitDialog) {
						go.SetActive(false);
					}
				}
				hud.exitDialog.SetActive(true);
			}
		}
	}

	void ResumeCombo()
	{
		DisableComboStop();
	}

	/// <summary>
	/// Clears comboStop, which unfreezes ComboCountDown, and unhides every Tile in the scene.
	/// EnableComboStop does the reverse.
	/// </summary>
	public void DisableComboStop()
	{
		hideTiles = false;
		comboStop = false;
		foreach(Tile tile in FindObjectsOfType<Tile>()) {
			tile.hideSprite = false;
		} 

	}
	public void EnableComboStop()
	{		
		hideTiles = true;
		comboStop = true;
		foreach(Tile tile in FindObjectsOfType<Tile>()) {
			tile.hideSprite = true;
		}
	}

	bool comboStop = false;
	bool hideTiles = false;

	public void ToggleRadio()
	{
		UserModel.Instance.data.radio = !UserModel.Instance.data.radio;
		UserModel.Instance.Save();
		hud.UpdateRadio();
		// Refreshes highlights using the current magnifier state, so toggling the setting does not
		// turn on sun highlights.
		board.UpdateHighlights(BoardController.Instance.magnifier);
	}
}
