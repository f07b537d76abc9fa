// The scenes and prefabs of the game, built in code as the engine's scene files would hold them:
// objects, the game's components, their fields, and each button wired to a method by name.
using System;
using System.Collections.Generic;
using System.Reflection;
using Lanroro;
using UnityEngine;

public static class Scenes
{
	/// <summary>
	/// Prefabs built once in Register and read by the scene builders, so Register must run before
	/// either scene is built: MainMenu reads stagePrefab, and GameScene reads tilePrefab,
	/// explodePrefab and linkPrefab.
	/// </summary>
	static GameObject tilePrefab;
	static GameObject stagePrefab;
	static Transform explodePrefab;
	static Transform linkPrefab;
	/// <summary>
	/// Every Dialog reads this when it is built and wires its close button to send ResumeCombo
	/// here; MainMenu clears it, and GameScene sets it to the Game object before it builds any
	/// dialog.
	/// </summary>
	static GameObject resumeTarget;

	public static void Register()
	{
		Engine.AddScene("Bootstrap", Bootstrap);
		Engine.AddScene("Main", MainMenu);
		Engine.AddScene("Game", GameScene);

		GameObject loading = Engine.Template("Loading");
		loading.AddComponent<tk2dTextMesh>().text = "Loading...";
		loading.AddComponent<Loading>();
		Engine.Template("UserModel").AddComponent<UserModel>();

		tilePrefab = Engine.Template("Tile");
		Tile tile = tilePrefab.AddComponent<Tile>();
		Button(tilePrefab, tilePrefab, "OnClick");
		Fill(tile);
		// Fill made selectedGo as an active child; the tile starts with it hidden.
		tile.selectedGo.SetActive(false);

		stagePrefab = Engine.Template("stage");
		StageButton stage = stagePrefab.AddComponent<StageButton>();
		Button(stagePrefab, stagePrefab, "OnClick");
		Fill(stage);
		// star1 to star3 go under starsNode, which Fill made on the line above, so this must come
		// after Fill.
		stage.starSprites = Many<tk2dSprite>(3, "star", stage.starsNode.transform);
		stage.newNode.AddComponent<tk2dSprite>().SetSprite("new");

		explodePrefab = Engine.Template("explode").transform;
		linkPrefab = Engine.Template("link").transform;
	}

	static void Bootstrap()
	{
		Go("Bootstrap").AddComponent<Bootstrap>();
		Go("GameCenter").AddComponent<GameCenter>();
		GameObject store = Sound("Store", null, false);
		store.AddComponent<Store>().buyClip = Clip("buy");
	}

	static void MainMenu()
	{
		// Dialogs built in the main menu get a null target for ResumeCombo, as this scene has no
		// Game object.
		resumeTarget = null;
		Go("Main Camera").AddComponent<tk2dCamera>().gameObject.AddComponent<Camera>();
		Go("Localization").AddComponent<LocalizationManager>();
		tk2dAutoFont fonts = Go("Fonts").AddComponent<tk2dAutoFont>();
		fonts.cnFont = new tk2dFontData { name = "cn-font" };
		fonts.enFont = new tk2dFontData { name = "en-font" };
		Sound("Music", null, true).GetComponent<AudioSource>().clip = Clip("menu-bgm");
		Sound("Sfx", null, false);
		MenusManager menus = Menus();

		GameObject pagesGo = Go("pages");
		pagesGo.AddComponent<SwipeControl2>().skipAutoSetup = true;
		ScrollPageControl pages = pagesGo.AddComponent<ScrollPageControl>();
		pages.width = 20;
		pages.content = Go("content", pagesGo.transform).transform;
		Transform dots = Go("dots", pagesGo.transform).transform;
		// The package list in the GameModel resource sets the page count: one page item and one
		// dot (dot1, dot2, ...) per package, in package order.
		PackageDesc[] packages = ((GameModel)Resources.Load(GameModel.prefabName, typeof(GameModel))).packages;
		pages.items = new Transform[packages.Length];
		pages.pages = Many<tk2dSprite>(packages.Length, "dot", dots);
		for (int i = 0; i < packages.Length; i++)
		{
			GameObject item = Go(packages[i].name, pages.content);
			// Page items carry no message: a click on the pages reaches MenusManager.OpenPackage
			// through the swipe control.
			Button(item, null, null);
			item.AddComponent<tk2dSprite>().SetSprite(packages[i].GetImageName());
			Text("name", item.transform, packages[i].name).gameObject.AddComponent<tk2dLocalizeWidget>();
			item.AddComponent<tk2dAlphaAdapter>();
			pages.items[i] = item.transform;
		}
		menus.pages = pages;
		// A root label; MenusManager.Start sets its number to the next bonus, and with this format
		// 5 gives "Daily Zen +5".
		menus.dailyBonusLabel = Number("dailyBonus", null, "Daily Zen +{0}");
		menus.dailyBonusLabel.gameObject.AddComponent<tk2dLocalizeNumberLabel>();
		Button(Go("dailyZen"), menus.gameObject, "PlayDailyZen");

		// Built inactive; MenusManager.OpenPackage sets the pack and then activates it.
		StagesMenu stages = Go("stages", null, false).AddComponent<StagesMenu>();
		stages.stageButtonPrefab = stagePrefab.GetComponent<StageButton>();
		// Fields set before Fill keep their values, since Fill builds only for null fields, so the
		// stage prefab and expert dialog are not replaced.
		stages.expertDialog = Dialog("expertDialog", stages.transform);
		Button(Go("expertHelp", stages.expertDialog.transform), null, null).AddComponent<HelpButton2>();
		Fill(stages);
		stages.star.gameObject.AddComponent<tk2dSprite>();
		stages.expertStar.gameObject.AddComponent<tk2dSprite>();
		Button(Go("back", stages.transform), stages.gameObject, "Close");
		menus.stagesMenu = stages;

		Button(Go("help"), null, null).AddComponent<HelpButton>();
		Button(Go("shop"), null, null).AddComponent<ShopButton>();
		Button(Go("premium"), null, null).AddComponent<ShowPremiumButton>();
		Button(Go("fullVersion"), null, null).AddComponent<FullVersionButton>().url = "https://example.com/full-version";
		Button(Go("leaderboard"), null, null).AddComponent<HighScoreButton>();
		Toggle(Go("sound")).AddComponent<SoundButton>();
		Button(Go("review"), null, null).GetComponent<tk2dUIItem>().OnClick += () => UserModel.Instance.UnlockNeedReviewPackages();

		GameObject summary = Dialog("summary", null);
		Fill(summary.AddComponent<SummaryDialog>());
		Button(Go("showSummary"), null, null).GetComponent<tk2dUIItem>().OnClick += () => summary.SetActive(true);
	}

	static void GameScene()
	{
		// The Game object is also the looping music source. It becomes the resume target before
		// Menus() and every Dialog call below, so each dialog's close button sends ResumeCombo to
		// it.
		GameObject gameGo = Sound("Game", null, true);
		resumeTarget = gameGo;
		Go("Main Camera").AddComponent<tk2dCamera>().gameObject.AddComponent<Camera>();
		Go("Localization").AddComponent<LocalizationManager>();
		MenusManager menus = Menus();

		GameObject boardGo = Sound("Board", null, false);
		Board board = boardGo.AddComponent<Board>();
		// Board and BoardController share the Board object, which the undo button targets with
		// PopHistory.
		BoardController controller = boardGo.AddComponent<BoardController>();
		board.center = Go("center", boardGo.transform).transform;
		board.anchor = Go("anchor", board.center).transform;
		board.tilePrefab = tilePrefab.GetComponent<Tile>();
		board.cellSize = new Vector3(1f, 1.3f, 0);
		board.cellOffset = new Vector3(-0.15f, 0.15f, 0);
		controller.explodeEffect = explodePrefab;
		controller.linkEffect = linkPrefab;
		controller.selectEffect = Go("selectEffect", boardGo.transform).transform;
		controller.scoreHUD = Go("scoreHUD", boardGo.transform).transform;
		controller.selectClip = Clip("select");
		controller.wrongSelectClip = Clip("wrongSelect");

		Game game = gameGo.AddComponent<Game>();
		game.bgClips = Clips("bgm", 3);
		game.sfx = Sound("sfx", gameGo.transform, false).GetComponent<AudioSource>();
		game.freeTiles = 3;
		game.totalTiles = 9;
		game.freeBgs = 3;
		game.totalBgs = 10;
		// Fill runs after bgClips and sfx are set, so it keeps them; other AudioClip fields get a
		// clip named after the field, and null object fields become children of the Game object.
		Fill(game);

		GameObject hudGo = Sound("HUD", null, false);
		GameHUD hud = hudGo.AddComponent<GameHUD>();
		hud.shopMenu = menus.shopMenu;
		// The HUD shares the shop that Menus() built: the same dialog and the same array of
		// purchase buttons.
		hud.items = menus.shopMenu.GetComponent<Shop>().items;
		hud.starClips = Clips("star", 3);
		hud.linkClips = Clips("link", 7);
		hud.hintGo = Go("hintGo", hudGo.transform);
		// hintGo becomes a button that sends UseLight to the Game object; the HUD keeps its
		// collider.
		hud.hintCollider = Button(hud.hintGo, gameGo, "UseLight").GetComponent<Collider>();
		hud.sunDialog = Dialog("sunDialog", hudGo.transform);
		hud.noSunDialog = Dialog("noSunDialog", hudGo.transform);
		hud.refillGo = Dialog("refillGo", hudGo.transform);
		hud.noRefillGo = Dialog("noRefillGo", hudGo.transform);
		hud.exitDialog = Dialog("exitDialog", hudGo.transform);
		hud.useShuffleGos = new[] { Dialog("useShuffle1Dialog", hudGo.transform), Dialog("useShuffle2Dialog", hudGo.transform) };
		hud.gameWinGo = Go("gameWinGo", hudGo.transform, false);
		hud.settingPanel = Go("settingPanel", hudGo.transform).transform;
		// solidStar1 to solidStar3 and emptyStar1 to emptyStar3 sit under the win panel, each
		// showing the named sprite and stored as its GameObject; Fill makes no arrays, so these
		// are set before it runs.
		hud.solidStars = Array.ConvertAll(Many<tk2dSprite>(3, "solidStar", hud.gameWinGo.transform), s => Look(s, "star"));
		hud.emptyStars = Array.ConvertAll(Many<tk2dSprite>(3, "emptyStar", hud.gameWinGo.transform), s => Look(s, "star-empty"));
		// Buttons are named tile-1, tile0, tile1, tile2, tile5 and tile8 (and bg-1 to bg9 below);
		// with lockFrom 3, the buttons for 2, 5 and 8 get a lock child.
		hud.changeTileButtons = Many<ChangeTileButton>(new[] { -1, 0, 1, 2, 5, 8 }, "tile", 3, hud.settingPanel);
		hud.changeTileBgButtons = Many<ChangeTileBgButton>(new[] { -1, 0, 1, 2, 6, 9 }, "bg", 3, hud.settingPanel);
		// Each group puts its fields under the field named before the colon, which is built first.
		// nextButton goes under gameOverButtons, which goes under gameWinGo, already set above.
		// Fields named in no group go directly under the HUD object.
		Fill(hud, "gameWinGo: finalScoreLabel bonusLabel dragon zenFan expertFan normalScoreLabel starBonusLabel normalScorePrompt expertStar expBar scroll fan gameOverButtons",
			"gameOverButtons: nextButton retryButton", "sunDialog: sunLabel", "refillGo: refillShuffleLabel", "hintGo: hintsLabel lightSprite",
			"settingPanel: menuButton helpButton closePanelButton bgmButton sfxButton musicLabel randomeMusicLabel radioSprite");
		// With "{0:0}", a score of 12.6 shows as 13.
		hud.scoreLabel.format = hud.finalScoreLabel.format = "{0:0}";
		// Fill makes every object active, so these two are hidden here.
		hud.finalBonusLabel.gameObject.SetActive(false);
		hud.light2.SetActive(false);
		hud.randomeMusicLabel.AddComponent<tk2dTextMesh>().text = "Random";

		// Buttons below send their method to the Game, Board or HUD object; those given a dialog
		// as their last argument also hide that dialog on click.
		Button(hud.shuffle1Go, gameGo, "TryUseShuffle1");
		Button(hud.shuffle2Go, gameGo, "TryUseShuffle2");
		Button(hud.refillButton, gameGo, "TryRefill");
		Button(hud.sunGo, gameGo, "TryUseSun");
		Button(Go("undo", hudGo.transform), boardGo, "PopHistory");
		Button(Go("settings", hudGo.transform), hudGo, "ShowSettingPanel");
		Button(Go("useShuffle1", hud.useShuffleGos[0].transform), gameGo, "UseShuffle1", hud.useShuffleGos[0]);
		Button(Go("useShuffle2", hud.useShuffleGos[1].transform), gameGo, "UseShuffle2", hud.useShuffleGos[1]);
		Button(Go("refill", hud.refillGo.transform), gameGo, "RefillShuffles", hud.refillGo);
		Button(Go("buyShuffles", hud.noRefillGo.transform), gameGo, "BuyShuffles", hud.noRefillGo);
		Button(Go("useSun", hud.sunDialog.transform), gameGo, "UseSun", hud.sunDialog);
		Button(Go("exit", hud.exitDialog.transform), gameGo, "Menu", hud.exitDialog);
		Button(hud.nextButton, gameGo, "Next");
		Button(hud.retryButton.gameObject, gameGo, "Retry");
		Button(Go("winMenu", hud.gameOverButtons.transform), gameGo, "Menu");
		Button(hud.menuButton.gameObject, gameGo, "Menu");
		Button(hud.closePanelButton.gameObject, hudGo, "HideSettingPanel");
		Button(hud.helpButton.gameObject, null, null).AddComponent<HelpButton>();
		Button(hud.bgmButton.gameObject, gameGo, "NextBGM");
		Button(Go("prevMusic", hud.settingPanel), gameGo, "PrevBGM");
		Toggle(hud.sfxButton.gameObject).AddComponent<SoundButton>();
		Button(Go("radio", hud.settingPanel), gameGo, "ToggleRadio");
		// Each mode gets a pair: for example, randomBg sends EnableRandomBg and fixedBg sends
		// DisableRandomBg.
		foreach (string mode in new[] { "Mode", "Bg", "Tile", "Music" })
		{
			Button(Go("random" + mode, hud.settingPanel), gameGo, "EnableRandom" + mode);
			Button(Go("fixed" + mode, hud.settingPanel), gameGo, "DisableRandom" + mode);
		}
	}

	/// <summary>
	/// The menus of a scene: the shop with its purchase buttons, help, expert help, premium and
	/// only-pro panels, and the message dialog.
	/// </summary>
	static MenusManager Menus()
	{
		MenusManager menus = Go("Menus").AddComponent<MenusManager>();
		menus.shopMenu = Dialog("shopMenu", null);
		Shop shop = menus.shopMenu.AddComponent<Shop>();
		// content is made after Dialog added the close button, so the close button stays child 0,
		// which closeItem reads below.
		shop.content = Go("content", menus.shopMenu.transform);
		// The purchase buttons become shop.items in this order.
		string[] ids = { IAPAssets.ID_SHUFFLES_5, IAPAssets.ID_SHUFFLES_20, IAPAssets.ID_SHUFFLES_99, IAPAssets.ID_COMBOS_1 };
		shop.items = new PurchaseButton[ids.Length];
		for (int i = 0; i < ids.Length; i++) shop.items[i] = Purchase(ids[i], shop.content.transform);
		shop.shufflesLabel = Number("shuffles", shop.content.transform, "{0}");
		shop.comboLvLabel = Go("comboLv", shop.content.transform).AddComponent<TextMesh>();
		shop.comboDescLabel = Go("comboDesc", shop.content.transform).AddComponent<TextMesh>();
		shop.closeItem = menus.shopMenu.transform.GetChild(0).GetComponent<tk2dUIItem>();
		menus.helpMenu = Dialog("helpMenu", null);
		menus.expertHelpmenu = Dialog("expertHelpmenu", null);
		menus.proMenu = Dialog("proMenu", null);
		// The remove-ads button is only parented to the pro menu and is stored in no field.
		Purchase(IAPAssets.ID_REMOVEADS, menus.proMenu.transform);
		menus.onlypro = Dialog("onlypro", null);
		Button(Go("onlyproPremium", menus.onlypro.transform), null, null).AddComponent<ShowPremiumButton>();

		DialogManager dialogs = Go("DialogManager").AddComponent<DialogManager>();
		dialogs.dialog = Dialog("messageDialog", null);
		dialogs.titleLabel = Text("title", dialogs.dialog.transform, "");
		dialogs.messageLabel = Text("message", dialogs.dialog.transform, "");
		// Three buttons, to match DialogManager's three-slot buttonLabels and the three names in
		// SetLabel; each also hides the message dialog.
		for (int i = 0; i < 3; i++)
		{
			GameObject button = Button(Go("messageButton" + (i + 1), dialogs.dialog.transform), null, null, dialogs.dialog);
			dialogs.buttonLabels[i] = button.AddComponent<tk2dTextMesh>();
		}
		return menus;
	}

	static GameObject Go(string name, Transform parent = null, bool active = true)
	{
		var go = new GameObject(name);
		// The active state is set before parenting; a null parent leaves a root object.
		go.SetActive(active);
		go.transform.parent = parent;
		return go;
	}

	/// <summary>
	/// A button: a collider and a tk2dUIItem that sends method to target on a click, and closes
	/// the given dialog.
	/// </summary>
	static GameObject Button(GameObject go, GameObject target, string method, GameObject closes = null)
	{
		// A collider is added only when none exists, so an object that Part gave one keeps it.
		if (go.GetComponent<Collider>() == null) go.AddComponent<Collider>();
		tk2dUIItem item = go.AddComponent<tk2dUIItem>();
		// A null target and method leave the click to OnClick handlers or components on the
		// object, such as PurchaseButton.
		item.sendMessageTarget = target;
		item.SendMessageOnClickMethodName = method;
		if (closes != null) item.OnClick += () => closes.SetActive(false);
		return go;
	}

	static GameObject Toggle(GameObject go)
	{
		Button(go, null, null);
		go.AddComponent<tk2dUIToggleButton>();
		return go;
	}

	/// <summary>
	/// An inactive panel tagged "Dialog" whose first child is its close button; in the game scene
	/// that button also resumes the combo timer.
	/// </summary>
	static GameObject Dialog(string name, Transform parent)
	{
		GameObject go = Go(name, parent, false);
		go.tag = "Dialog";
		// The close button is the dialog's first child. It takes resumeTarget at build time, so a
		// later change does not reach dialogs already built.
		Button(Go(name + "Close", go.transform), resumeTarget, "ResumeCombo", go);
		return go;
	}

	static GameObject Sound(string name, Transform parent, bool music)
	{
		GameObject go = Go(name, parent);
		// Music sources loop and get AutoBGM, effect sources get AutoSFX; each mutes its source at
		// Start by the matching SoundManager setting.
		go.AddComponent<AudioSource>().loop = music;
		if (music) go.AddComponent<AutoBGM>();
		else go.AddComponent<AutoSFX>();
		return go;
	}

	static tk2dTextMesh Text(string name, Transform parent, string text)
	{
		tk2dTextMesh mesh = Go(name, parent).AddComponent<tk2dTextMesh>();
		mesh.text = text;
		return mesh;
	}

	static NumberLabel Number(string name, Transform parent, string format)
	{
		// The text mesh must exist first, since NumberLabel finds it with GetComponent.
		NumberLabel label = Text(name, parent, "").gameObject.AddComponent<NumberLabel>();
		label.format = format;
		return label;
	}

	static PurchaseButton Purchase(string id, Transform parent)
	{
		PurchaseButton button = Button(Go(id, parent), null, null).AddComponent<PurchaseButton>();
		button.identifier = id;
		// The title text starts as the item id.
		button.title = Text("title", button.transform, id);
		return button;
	}

	static GameObject Look(tk2dSprite sprite, string name)
	{
		sprite.SetSprite(name);
		return sprite.gameObject;
	}

	static AudioClip Clip(string name) { return new AudioClip { name = name }; }

	static AudioClip[] Clips(string name, int count)
	{
		var clips = new AudioClip[count];
		// Names count from 1: Clips("link", 7) gives link1 to link7.
		for (int i = 0; i < count; i++) clips[i] = Clip(name + (i + 1));
		return clips;
	}

	static T[] Many<T>(int count, string name, Transform parent) where T : Component
	{
		var parts = new T[count];
		for (int i = 0; i < count; i++) parts[i] = (T)Part(typeof(T), name + (i + 1), parent);
		return parts;
	}

	/// <summary>
	/// Tile style or background buttons, one a number; from lockFrom on they carry a lock.
	/// </summary>
	static T[] Many<T>(int[] bgs, string name, int lockFrom, Transform parent) where T : MonoBehaviour
	{
		var buttons = new T[bgs.Length];
		for (int i = 0; i < bgs.Length; i++)
		{
			GameObject go = Button(Go(name + bgs[i], parent), null, null);
			T button = buttons[i] = go.AddComponent<T>();
			// T must declare public fields named bg and check, and lockGo once an index reaches
			// lockFrom; GetField gives null for a missing name, and the call then throws.
			button.GetType().GetField("bg").SetValue(button, bgs[i]);
			GameObject check = Go("check", go.transform);
			check.AddComponent<tk2dSprite>().SetSprite("check");
			button.GetType().GetField("check").SetValue(button, check);
			// Buttons before index lockFrom get no lock child and keep lockGo unset.
			if (i < lockFrom) continue;
			GameObject lockGo = Go("lock", go.transform);
			lockGo.AddComponent<tk2dSprite>().SetSprite("lock");
			button.GetType().GetField("lockGo").SetValue(button, lockGo);
		}
		return buttons;
	}

	/// <summary>
	/// A new child object holding a part of the given type (with the text mesh, progress bar or
	/// button it needs), or the object or transform itself.
	/// </summary>
	static object Part(Type type, string name, Transform parent)
	{
		// A clip needs no object, so none is made.
		if (type == typeof(AudioClip)) return Clip(name);
		GameObject go = Go(name, parent);
		if (type == typeof(GameObject)) return go;
		if (type == typeof(Transform)) return go.transform;
		// Helpers go on before the part itself: the text mesh that NumberLabel and OutlineTextmesh
		// read, a progress bar for ExpBar, a collider for tk2dUIItem and a whole button for a
		// toggle.
		if (type == typeof(NumberLabel) || type == typeof(OutlineTextmesh)) go.AddComponent<tk2dTextMesh>();
		if (type == typeof(ExpBar)) go.AddComponent<tk2dUIProgressBar>();
		if (type == typeof(tk2dUIItem)) go.AddComponent<Collider>();
		if (type == typeof(tk2dUIToggleButton)) Button(go, null, null);
		Component part = go.AddComponent(type);
		// An ExpBar's own fields are filled too, and its percent label shows fractions as
		// percentages: 0.42 gives 42 with a percent sign.
		if (type == typeof(ExpBar))
		{
			Fill(part);
			((ExpBar)part).percentLabel.format = "{0:P0}";
		}
		return part;
	}

	/// <summary>
	/// Fills a component's unset public object fields with new child objects named after the field;
	/// each group "parent: field field ..." puts those fields' objects under the parent field's object.
	/// </summary>
	static void Fill(Component c, params string[] groups)
	{
		var parentOf = new Dictionary<string, string>();
		foreach (string group in groups)
		{
			// Text before the colon names the parent field, and the rest is split on spaces with
			// empty pieces dropped. A field named in two groups keeps the last group's parent.
			string[] halves = group.Split(':');
			foreach (string field in halves[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) parentOf[field] = halves[0];
		}
		Func<string, Transform> make = null;
		// make returns the transform of a field's object and builds it first when it is null;
		// recursion builds a parent before its child. Every name used here, parents included, must
		// be a public field, or GetField gives null.
		make = name =>
		{
			FieldInfo f = c.GetType().GetField(name);
			object value = f.GetValue(c);
			if (value == null)
			{
				Transform parent = parentOf.ContainsKey(name) ? make(parentOf[name]) : c.transform;
				value = Part(f.FieldType, name, parent);
				f.SetValue(c, value);
			}
			return value is GameObject ? ((GameObject)value).transform : ((Component)value).transform;
		};
		// DeclaredOnly: fields inherited from a base class are left alone.
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
		{
			Type t = f.FieldType;
			if (t == typeof(AudioClip))
			{
				if (f.GetValue(c) == null) f.SetValue(c, Clip(f.Name));
			}
			else if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)) make(f.Name);
		}
	}
}
