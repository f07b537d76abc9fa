/*
 * Drives the game end to end through the host's typed commands and checks the text of its "show"
 * dump, the profile in UserModel and the store inventory. Each test inherits from GameTest a fresh
 * save folder with the game already started at the main menu in lite config. It then clicks
 * buttons by name, presses tiles by x y z and waits in game time. Several tests call Host.Start
 * again on the same folder to check what was saved and loaded.
 */
using System;
using System.IO;
using System.Linq;
using Soomla.Store;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

/// <summary>
/// One test a feature of the game, driven through the host as a player would.
/// </summary>
public class FeatureTests : GameTest
{
	/// <summary>
	/// Read anew on each access, so after a restart it follows whatever UserModel.Instance then
	/// holds.
	/// </summary>
	static UserData Data { get { return UserModel.Instance.data; } }

	static void Click(string name)
	{
		// The host answers an empty string when a command succeeds, so any refusal fails the test;
		// where a refusal is expected the tests call Do directly.
		Assert.Equal("", Do("click " + name));
	}

	/// <summary>
	/// Clears the board, then lets the win panel play out.
	/// </summary>
	static string Win()
	{
		// Called with no pauses, ClearBoard matches every pair back to back, with no "wait 7"
		// between them.
		ClearBoard();
		// Gives the win panel game time to play out before the dump is taken.
		Do("wait 15");
		return Show();
	}

	[Fact]
	public void StartOpensMainMenuAndKeepsGameCenterSignedIn()
	{
		// Cleared first so the check below shows that starting the game sets it again.
		Social.Active = null;
		Host.Start(folder);
		Assert.StartsWith("scene: Main", Show());
		Assert.Same(GameCircleSocial.Instance, Social.Active);
		PlayFirstStage();
		// After moving from the Main scene to the Game scene, exactly one GameCenter object is
		// left.
		Assert.Single(Object.FindObjectsOfType<GameCenter>());
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void MainMenuPagesOpenTheirPackageAndUnlockEarnedPackages()
	{
		// Three stars on each of the first ten stages of package 0, saved so the next Host.Start
		// loads them.
		for (int i = 0; i < 10; i++) Data.stages[0][i].stars = 3;
		UserModel.Instance.Save();
		Host.Start(folder);
		Assert.Contains("dot1: <page-actived>", Show());
		Do("swipe 1");
		Assert.Contains("dot2: <page-actived>", Show());
		Click("Maple");
		string stages = Show();
		Assert.Contains("nameTextMesh: \"Maple\"", stages);
		// In lite config Maple's first stage still shows "(off)" despite those stars; with lite
		// turned off and a restart it shows "<new>".
		Assert.StartsWith("[stage(Clone)#1] (off)", Line(stages, "[stage(Clone)#1]"));
		Lanroro.ConfigManager.config.lite = false;
		Host.Start(folder);
		Assert.Contains("dot2: <page-actived>", Show());
		Click("Maple");
		Assert.EndsWith("<new>", Line(Show(), "[stage(Clone)#1]"));
	}

	[Fact]
	public void StagesMenuShowsStageStatesAndSwitchesModes()
	{
		Click("Bamboo");
		string stages = Show();
		// 28 stage tiles; the "00/84" below is 28 stages times three stars.
		Assert.Equal(28, stages.Split('\n').Count(l => l.StartsWith("[stage(Clone)#")));
		Assert.Equal("[stage(Clone)#1] <s-layout-01> <stage-tile> <new>", Line(stages, "[stage(Clone)#1]"));
		Assert.Contains("starsTextMesh: \"00/84\"", stages);
		// A locked stage makes the host reply with a message instead of "", so Do is used rather
		// than Click.
		Assert.Equal("button is off: stage(Clone)#2", Do("click stage(Clone)#2"));
		Click("expertButton");
		Assert.Contains("[expertDialogClose]", Show());
		// With no stars on stage index 27, the expert button only opens a dialog and expert mode
		// stays off.
		Assert.False(Data.expertModes[0]);
		Click("expertDialogClose");
		// One star on the last stage is enough for the next expert click to switch the list into
		// expert mode.
		Data.stages[0][27].stars = 1;
		Click("expertButton");
		stages = Show();
		Assert.Contains("nameTextMesh: \"Bamboo(EXPERT)\"", stages);
		Assert.DoesNotContain("(off)", Line(stages, "[stage(Clone)#2]"));
		Click("starButton");
		Assert.Contains("nameTextMesh: \"Bamboo\"", Show());
		Click("expertButton");
		Click("stage(Clone)#2");
		string round = Show();
		Assert.Equal(24, Tiles().Count);
		Assert.Contains("[hintGo] \"5\"", round);
	}

	[Fact]
	public void RoundSelectsFreeTilesRefusesBlockedOnesAndMatchesPairs()
	{
		PlayFirstStage();
		Assert.Contains("tilesLabel: \"12\"", Show());
		// Tiles splits each "tile" line on spaces: t[1] to t[3] are x y z, t[5] the type and t[6]
		// "free" or "blocked".
		Press(Tiles().First(t => t[6] == "blocked"));
		string show = Show();
		Assert.Contains("sound: wrongSelect", show);
		Assert.DoesNotContain(" selected", show);
		string[][] free = Tiles().Where(t => t[6] == "free").Take(2).ToArray();
		Press(free[0]);
		// The first four fields rebuild the "tile x y z" prefix that finds this tile's line in the
		// dump; a second press deselects it.
		Assert.EndsWith("free selected", Line(Show(), string.Join(" ", free[0].Take(4))));
		Press(free[0]);
		Assert.EndsWith("free", Line(Show(), string.Join(" ", free[0].Take(4))));
		Tile[] tiles = Object.FindObjectsOfType<Tile>();
		// Distinct types mean no two tiles match, until the line after this one gives the second
		// free tile the first one's type.
		for (int i = 0; i < tiles.Length; i++) tiles[i].Type = i + 1;
		// Maps a dump line to its Tile by comparing "x y z" strings.
		Func<string[], Tile> at = l => tiles.First(t => t.x + " " + t.y + " " + t.z == string.Join(" ", l.Skip(1).Take(3)));
		at(free[1]).Type = at(free[0]).Type;
		Press(free[0]);
		Press(free[1]);
		Do("wait 1");
		show = Show();
		// One match: score 20, tiles 12 to 10, and since every other type is unique the
		// no-more-moves sound plays.
		Assert.Contains("scoreLabel: \"20\"", show);
		Assert.Contains("tilesLabel: \"10\"", show);
		Assert.Contains("sound: noMoreMoveClip", show);
	}

	[Fact]
	public void ComboChainWinsStarsScoreExperienceAndTheNextStage()
	{
		PlayFirstStage();
		string win = Win();
		// Counts the lines for solid stars that end with the "<star>" sprite.
		Assert.Equal(3, win.Split('\n').Count(l => l.StartsWith("solidStar") && l.EndsWith("<star>")));
		Assert.Contains("normalScoreLabel: \"420\"", win);
		Assert.Contains("finalScoreLabel: \"420\"", win);
		Assert.Contains("[nextButton]", win);
		Assert.Contains("[retryButton]", win);
		Assert.Contains("[winMenu]", win);
		// Experience after the first win equals that round's 420 score.
		Assert.Equal(420, Data.exp);
		Assert.True(Data.stages[0][1].unlocked);
		Click("retryButton");
		win = Win();
		Assert.Contains("finalScoreLabel: \"432\"", win);
		Click("nextButton");
		Assert.Equal(24, Tiles().Count);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void PowerUpsShuffleRefillSunAndHint()
	{
		PlayFirstStage();
		// Every tile the same type, so the hint surely has a pair to show.
		foreach (Tile t in Object.FindObjectsOfType<Tile>()) t.Type = 42;
		Click("hintGo");
		// Hinted tiles are found by their active maskSprite2.
		Tile[] blinking = Object.FindObjectsOfType<Tile>().Where(t => t.maskSprite2.gameObject.activeSelf).ToArray();
		Assert.Equal(2, blinking.Length);
		Assert.Equal(blinking[0].Type, blinking[1].Type);
		Do("wait 3");
		Assert.All(blinking, t => Assert.Equal(Color.white, t.maskSprite2.color));
		Click("shuffle1Go");
		// The shuffle hides every tile's face until "useShuffle1" is clicked.
		Assert.All(Object.FindObjectsOfType<Tile>(), t => Assert.True(t.hideSprite));
		Click("useShuffle1");
		Click("shuffle2Go");
		Click("useShuffle2");
		string show = Show();
		Assert.Contains("sound: shuffleClip", show);
		Assert.DoesNotContain("[shuffle1Go]", show);
		Click("refillButton");
		// With no shuffle currency, refill opens the buy dialog instead.
		Assert.Contains("[buyShuffles]", Show());
		Click("noRefillGoClose");
		StoreInventory.GiveItem("currency_shuffles", 1);
		Click("refillButton");
		Assert.Contains("refillShuffleLabel: \"1\"", Show());
		Click("refill");
		show = Show();
		Assert.Contains("[shuffle1Go]", show);
		Assert.DoesNotContain("[shuffle2Go]", show);
		// Refill spent the one currency item given above and brought back only the first shuffle
		// button.
		Assert.Equal(0, StoreInventory.GetItemBalance("currency_shuffles"));
		Click("sunGo");
		Assert.Contains("sunLabel: \"5\"", Show());
		Click("useSun");
		string[] blocked = Tiles().First(t => t[6] == "blocked");
		Press(blocked);
		Assert.EndsWith("selected", Line(Show(), string.Join(" ", blocked.Take(4))));
		// The sun lets a blocked tile be selected and costs one of the five starting suns.
		Assert.Equal(4, Data.suns);
	}

	[Fact]
	public void UndoPutsTheLastPairBack()
	{
		PlayFirstStage();
		string[] before = Tiles().Select(t => string.Join(" ", t)).ToArray();
		string[][] pair = FreePair();
		Press(pair[0]);
		Press(pair[1]);
		Assert.Equal(10, Tiles().Count);
		// The test requires both undo clicks before the board is back to its start.
		Click("undo");
		Click("undo");
		// Compares whole lines, so positions, types and free states must all come back.
		Assert.Equal(before, Tiles().Select(t => string.Join(" ", t)).ToArray());
	}

	[Fact]
	public void DailyZenPlaysAnUnlockedStageAndPaysSuns()
	{
		Click("dailyZen");
		Assert.Equal(12, Tiles().Count);
		string win = Win();
		Assert.Contains("bonusLabel: \"1\"", win);
		Assert.DoesNotContain("[nextButton]", win);
		// The five starting suns plus the bonus of one.
		Assert.Equal(6, Data.suns);
		Assert.Equal(1, Data.dailyzenLevel);
	}

	[Fact]
	public void SettingsPanelChangesLooksMusicAndRadio()
	{
		PlayFirstStage();
		Click("settings");
		Assert.Contains("musicLabel: \"2\"", Show());
		Click("tile1");
		// Choosing "tile1" gives every tile a sprite name ending in "-02"; Data.tile then holds 1.
		Assert.All(Object.FindObjectsOfType<Tile>(), t => Assert.EndsWith("-02", t.sprite.CurrentSprite.name));
		Click("bg0");
		Assert.Equal(1, Data.tile);
		Assert.Equal(0, Data.tileBg);
		Click("tile5");
		// In lite config "tile5" opens the premium dialog and leaves the chosen look at 1.
		Assert.Contains("[onlyproPremium]", Show());
		Assert.Equal(1, Data.tile);
		Click("onlyproClose");
		Click("bgmButton");
		string show = Show();
		Assert.Contains("musicLabel: \"3\"", show);
		Assert.Contains("sound: bgm3", show);
		Click("prevMusic");
		Click("prevMusic");
		Assert.Contains("musicLabel: \"1\"", Show());
		Click("randomMusic");
		Assert.True(Data.randomMusic);
		// Choosing random music leaves the tile and background choices as they were.
		Assert.Equal(1, Data.tile);
		Assert.Equal(0, Data.tileBg);
		Click("radio");
		Assert.Contains("radioSprite: <radio-off>", Show());
		Click("closePanelButton");
		Assert.DoesNotContain("[bgmButton]", Show());
	}

	[Fact]
	public void ShopShowsPricesPurchasesGoUnpaidAndOldStoreItemsCarryOverOnce()
	{
		// An older store file holding 7 shuffles; starting twice checks the balance stays 7 rather
		// than growing.
		File.WriteAllText(Path.Combine(folder, "store.bin"), "{\"Shuffles\": 7}");
		Host.Start(folder);
		Host.Start(folder);
		Assert.Equal(7, StoreInventory.GetItemBalance("currency_shuffles"));
		Click("shop");
		string shop = Show();
		Assert.Contains("[zen.shuffles5] \"5 Shuffles Pack - $0.99\"", shop);
		Assert.Contains("[zen.shuffles99] \"99 Shuffles Pack - $12.99\"", shop);
		Assert.Contains("shuffles: \"7\"", shop);
		Assert.Contains("comboLv: \"Extra 1s combo time - $0.99\"", shop);
		Assert.Contains("comboDesc: \"Combo time +1 seconds\"", shop);
		Click("zen.shuffles20");
		// The purchase is not paid, so no buy sound plays and the balance does not change.
		Assert.DoesNotContain("sound: buy", Show());
		Assert.Equal(7, StoreInventory.GetItemBalance("currency_shuffles"));
	}

	[Fact]
	public void ProfileIsSavedOnChangesAndLoadedAtStart()
	{
		// A fresh profile starts with 5 suns at level 1.
		Assert.Equal(5, Data.suns);
		Assert.Equal(1, Data.level);
		PlayFirstStage();
		Do("key Escape");
		Click("exit");
		Click("review");
		Host.Start(folder);
		Assert.Equal(1, Data.stages[0][0].plays);
		Assert.True(Data.stages[2][0].unlocked);
		Click("Bamboo");
		// After one play the first stage no longer ends with "<new>".
		Assert.Equal("[stage(Clone)#1] <s-layout-01> <stage-tile>", Line(Show(), "[stage(Clone)#1]"));
	}

	[Fact]
	public void SoundButtonsMuteEffectsAndAreRemembered()
	{
		Click("sound");
		Host.Start(folder);
		Click("Bamboo");
		Click("stage(Clone)#1");
		Assert.Contains("sound: bgm2", Show());
		Press(Tiles().First(t => t[6] == "free"));
		Assert.DoesNotContain("sound: select", Show());
		Click("settings");
		Click("sfxButton");
		Press(Tiles().Where(t => t[6] == "free").ElementAt(1));
		Assert.Contains("sound: select", Show());
		Assert.False(SoundManager.Instance.sfxOff);
	}

	[Fact]
	public void ChineseTextsShowWhenTheSystemSpeaksChinese()
	{
		// The language is static engine state, so the finally block puts English back for later
		// tests.
		Application.systemLanguage = SystemLanguage.Chinese;
		try
		{
			Host.Start(folder);
			Assert.Contains("[Bamboo] <package-001> \"翠竹\"", Show());
			Click("Bamboo");
			Assert.Contains("nameTextMesh: \"翠竹\"", Show());
			Click("shop");
			string shop = Show();
			Assert.Contains("[zen.shuffles5] \"5次洗牌包 - $0.99\"", shop);
			Assert.Contains("comboDesc: \"连击时间 +1 秒\"", shop);
		}
		finally
		{
			Application.systemLanguage = SystemLanguage.English;
		}
	}

	[Fact]
	public void SummaryDialogShowsTheProfileTotals()
	{
		PlayFirstStage();
		Win();
		Do("key Escape");
		Click("showSummary");
		string show = Show();
		Assert.Contains("scoreLabel: \"420\"", show);
		// Only the start of the line is checked.
		Assert.StartsWith("starsLabel: \"3/336 (", Line(show, "starsLabel"));
		Assert.Contains("clearBoardsLabel: \"1\"", show);
		Assert.Contains("comboLabel: \"6\"", show);
		Assert.Contains("matchesLabel: \"6\"", show);
		Assert.Contains("totalTimeLabel: \"0 mins\"", show);
		Assert.Contains("rankLabel: \"1\"", show);
	}

	[Fact]
	public void ButtonsOpenTheirPanelsTheUrlAndTheExitDialog()
	{
		// Paired arrays: each button opens the menu at the same index, whose close button is the
		// menu name plus "Close".
		string[] buttons = { "help", "shop", "premium" }, menus = { "helpMenu", "shopMenu", "proMenu" };
		for (int i = 0; i < buttons.Length; i++)
		{
			Click(buttons[i]);
			Assert.Contains("[" + menus[i] + "Close]", Show());
			Click(menus[i] + "Close");
		}
		Click("fullVersion");
		Assert.Contains("url: https://example.com/full-version", Show());
		Click("leaderboard");
		Click("Bamboo");
		Click("expertButton");
		Click("expertHelp");
		Assert.Contains("[expertHelpmenuClose]", Show());
		Click("expertHelpmenuClose");
		Click("expertDialogClose");
		Click("stage(Clone)#1");
		Do("wait 1");
		Do("key Escape");
		Assert.Contains("[exit]", Show());
		Click("exit");
		string menu2 = Show();
		Assert.StartsWith("scene: Main", menu2);
		// Going back to Main after exit must finish loading before the dump.
		Assert.DoesNotContain("Loading...", menu2);
	}

	[Fact]
	public void StagePreviewLaysOutTheStageAsTheRoundDoes()
	{
		// The first line names the layout and its tile count; each further line is one tile as
		// "tile x y z state".
		string[] preview = Do("preview 0 0").Split('\n');
		Assert.Equal("preview layout-01: 12 tiles", preview[0]);
		PlayFirstStage();
		// Take(4).Skip(1) keeps x y z and t[6] adds the state, so preview and round must list
		// tiles in the same order.
		Assert.Equal(Tiles().Select(t => "tile " + string.Join(" ", t.Take(4).Skip(1)) + " " + t[6]), preview.Skip(1));
	}
}
