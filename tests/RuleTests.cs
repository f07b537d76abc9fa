/*
 * Checks the game's rules by driving a running game with text commands. Do sends a command such as
 * "click name", "tile x y z" or "wait n". The tests expect an empty string when the action goes
 * through and a message such as "button is off: …" when a button is disabled. Show returns a text
 * dump of the scene, and the assertions search it. Every test reads and changes the shared
 * UserModel and Game singletons, and some write save files into folder and call Host.Start again
 * to reload them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Lanroro;
using Soomla.Store;
using Xunit;

/// <summary>
/// The rules the features rest on and the error paths the code checks, each through a started game.
/// </summary>
public class RuleTests : GameTest
{
	/// <summary>
	/// Re-reads Instance on every access, so after Host.Start it reflects whatever instance is
	/// current then.
	/// </summary>
	static UserModel User { get { return UserModel.Instance; } }

	static Game Round { get { return Game.Instance; } }

	/// <summary>
	/// Opens the first package by its button name, then the stage whose clone index is number. The
	/// index is one-based, so PlayStage(5) plays stages[0][4]. The stage must be unlocked first, or
	/// the scene check fails.
	/// </summary>
	static void PlayStage(int number)
	{
		Assert.Equal("", Do("click Bamboo"));
		Assert.Equal("", Do("click stage(Clone)#" + number));
		Assert.Contains("scene: Game", Show());
	}

	[Fact]
	public void TileIsFreeOnlyUncoveredWithASideOpenAndBlockedOnesAreRefused()
	{
		PlayFirstStage();
		string show = Show();
		// Nothing above and the left side open, or the right side open.
		Assert.EndsWith("free", Line(show, "tile 1 0 1 "));
		Assert.EndsWith("free", Line(show, "tile 5 0 1 "));
		// Both sides taken on its own layer.
		Assert.EndsWith("blocked", Line(show, "tile 3 0 1 "));
		// Open on the left, but half covered by a tile above.
		Assert.EndsWith("blocked", Line(show, "tile 0 0 0 "));
		Assert.EndsWith("blocked", Line(show, "tile 1 2 0 "));

		// Do reports nothing for a blocked tile. The refusal shows only as the wrongSelect sound
		// and an empty selection.
		Assert.Equal("", Do("tile 3 0 1"));
		show = Show();
		Assert.EndsWith("blocked", Line(show, "tile 3 0 1 "));
		Assert.Contains("sound: wrongSelect", show);
		Assert.Null(BoardController.Instance.selectedTile);

		// Neighbours a row off block one cell of each side, and that closes the side.
		Board board = Board.Instance;
		// Clear(true) empties the board for a hand-built layout. The tile at 2 0 0 has one
		// neighbour a row off on each side and is blocked, while the neighbour at 0 1 0 stays free
		// because its left side is empty.
		board.Clear(true);
		board.NewTile(2, 0, 0, 1);
		board.NewTile(0, 1, 0, 1);
		board.NewTile(4, 1, 0, 1);
		show = Show();
		Assert.EndsWith("blocked", Line(show, "tile 2 0 0 "));
		Assert.EndsWith("free", Line(show, "tile 0 1 0 "));
	}

	[Fact]
	public void DealtBoardClearsAndCombosPayCappedBonuses()
	{
		User.data.stages[0][4].unlocked = true;
		PlayStage(5);
		// 36 tiles make 18 matches, and the score below counts 20 for each.
		Assert.Equal(36, Tiles().Count);
		// A chain of 3 ends by its timer (3 * 2 * 10), the last 15 end with the win, their
		// multiplier capped at 6 (15 * 6 * 10); 18 matches give 20 each.
		ClearBoard(3);
		// maxCombo records the chain length of 15, not the capped multiplier of 6.
		Assert.Equal(360 + 60 + 900, Round.score);
		Assert.Equal(15, Round.maxCombo);
		Assert.Equal(3, User.data.stages[0][4].stars);
	}

	[Fact]
	public void StarsFollowThresholdsAndExpertNeedsOneChain()
	{
		PlayFirstStage();
		// Three chains of two: 120 + 3 * 20 = 180, past the first threshold (120) only.
		ClearBoard(2, 4);
		// Six matches at 20 give the 120 base, and each chain of two adds 2 * 1 * 10, so 180 in
		// all.
		Assert.Equal(180, Round.score);
		Assert.Equal(1, User.data.stages[0][0].stars);
		Do("wait 12");
		Assert.Equal("", Do("click retryButton"));
		// One chain: 120 + 6 * 5 * 10 = 420, the third threshold.
		ClearBoard();
		// The replay scores 420 and raises the stored stars from 1 to 3, since stars keep the best
		// result.
		Assert.Equal(3, User.data.stages[0][0].stars);

		// Giving the last stage of the package a star is what lets expertButton open expert
		// stages, instead of the help panel shown in the locked-stage test.
		User.data.stages[0][27].stars = 1;
		Do("wait 12");
		Assert.Equal("", Do("click winMenu"));
		Assert.Equal("", Do("click Bamboo"));
		Assert.Equal("", Do("click expertButton"));
		Assert.Equal("", Do("click stage(Clone)#1"));
		Assert.True(Game.expert);
		ClearBoard(5);
		// A clear in several chains earns no expert star. Only the single-chain clear below sets
		// expertStars to 1, and the normal stars stay at 3.
		Assert.Equal(0, User.data.stages[0][0].expertStars);
		Do("wait 12");
		Assert.Equal("", Do("click retryButton"));
		ClearBoard();
		Assert.Equal(1, User.data.stages[0][0].expertStars);
		Assert.Equal(3, User.data.stages[0][0].stars);
	}

	[Fact]
	public void UpdateStageRaisesStarsUnlocksNextAndKeepsExpertApart()
	{
		User.UpdateStage(0, 0, true, 1, 500, false, 3);
		Assert.True(User.data.stages[0][1].unlocked);
		// A later, weaker result does not lower the stored stars.
		User.UpdateStage(0, 0, true, -1, 100, false, 1);
		Assert.Equal(3, User.data.stages[0][0].stars);
		Assert.Equal(1, User.data.stages[0][0].plays);
		// With a score of 0, no stars are recorded for stage 5.
		User.UpdateStage(0, 5, true, 1, 0, false, 3);
		Assert.Equal(0, User.data.stages[0][5].stars);
		// An expert result fills expertStars only, and it does not unlock the next stage.
		User.UpdateStage(0, 2, true, 1, 300, true, 1);
		Assert.Equal(1, User.data.stages[0][2].expertStars);
		Assert.Equal(0, User.data.stages[0][2].stars);
		Assert.False(User.data.stages[0][3].unlocked);
		User.UpdateStage(0, 27, true, 1, 100, false, 2);
		Assert.True(User.IsPackageCleared(0));
		// Pack 0 holds 3 + 2 = 5 normal stars. totalStars adds the one expert star to make 6.
		// totalScore sums every call's score, 500 + 100 + 0 + 300 + 100 = 1000, including calls
		// that raised no stars.
		Assert.Equal(new[] { 5, 0, 0 }, User.packStars);
		Assert.Equal(1, User.expertStars[0]);
		Assert.Equal(6, User.totalStars);
		Assert.Equal(1000, User.data.totalScore);
	}

	[Fact]
	public void PackagesUnlockByStarsOutsideLiteAndByReview()
	{
		// Nine three-star stages give 27 stars, which is not enough. The tenth stage below brings
		// the total to 30.
		for (int i = 0; i < 9; i++) User.UpdateStage(0, i, true, 1, 100, false, 3);
		ConfigManager.config.lite = false;
		Assert.False(User.UnlockNewPackages());
		User.UpdateStage(0, 9, true, 1, 100, false, 3);
		// With lite set, stars alone unlock nothing.
		ConfigManager.config.lite = true;
		Assert.False(User.UnlockNewPackages());
		Assert.False(User.data.packs[1]);
		ConfigManager.config.lite = false;
		Assert.True(User.UnlockNewPackages());
		Assert.True(User.data.packs[1]);
		Assert.True(User.data.stages[1][0].unlocked);
		Assert.False(User.data.packs[2]);
		// The second package is unlocked and the third still needs more stars, so a repeat call
		// reports nothing new.
		Assert.False(User.UnlockNewPackages());

		// The review button unlocks the third package without any stars.
		Assert.Equal("", Do("click review"));
		Assert.True(User.data.packs[2]);
		Assert.True(User.data.stages[2][0].unlocked);
	}

	[Fact]
	public void DailyStreakPaysMoreEachDayAndRestartsAfterTwoDays()
	{
		// The current time in Unix seconds, against which dailyzen timestamps are set.
		long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
		Assert.Equal(5, User.data.suns);
		int[] paid = { 1, 1, 2, 2 };
		for (int day = 0; day < paid.Length; day++)
		{
			Assert.True(User.CanPlayDailyZen());
			User.ClearDailyZenBonus();
			int suns = User.data.suns;
			// The second call in the same day pays nothing, so each day's difference is one bonus.
			User.UpdateDailyZen();
			User.UpdateDailyZen();
			Assert.Equal(paid[day], User.data.suns - suns);
			Assert.False(User.CanPlayDailyZen());
			// Moving the last claim back a day and a minute makes the next pass a new day that
			// continues the streak.
			User.data.dailyzen = now - 86400 - 60;
		}
		Assert.Equal(2, User.GetNextBonus());
		// Two days and a minute without a claim breaks the streak, so the bonus drops back to 1
		// and the level restarts at 1.
		User.data.dailyzen = now - 2 * 86400 - 60;
		Assert.Equal(1, User.GetNextBonus());
		User.ClearDailyZenBonus();
		User.UpdateDailyZen();
		Assert.Equal(1, User.data.dailyzenLevel);
	}

	[Fact]
	public void AddExpRaisesSeveralRanks()
	{
		User.AddExp(45000);
		Assert.Equal(1, User.data.level);
		// Progress is total experience divided by the total needed for the next rank: 45000 of
		// 90000 gives 0.5, and at rank 3 it is 445000 of 1020000.
		Assert.Equal(0.5f, User.GetLevelProgress());
		User.AddExp(400000);
		Assert.Equal(3, User.data.level);
		Assert.Equal(445000f / 1020000f, User.GetLevelProgress());
		// Past the table each rank takes 1.5 times the one before: 59,520,000 for 11, then 89,280,000.
		User.AddExp(60000000);
		Assert.Equal(12, User.data.level);
	}

	[Fact]
	public void StoreCarriesOldItemsOverOnce()
	{
		Assert.Equal(0, StoreInventory.GetItemBalance("currency_shuffles"));
		// Writes a store file with the older item keys for the next start to carry over.
		File.WriteAllText(Path.Combine(folder, "store.bin"), "{\"Shuffles\": 7, \"zen.removeads\": 1}");
		Host.Start(folder);
		Assert.Equal(7, User.shuffles);
		Assert.True(User.isPro);
		// A second start must not add the old items again, so the shuffle balance stays 7.
		Host.Start(folder);
		Assert.Equal(7, User.shuffles);
		Assert.Equal(1, StoreInventory.GetItemBalance("zen.removeads"));
	}

	[Fact]
	public void ProfileIsFreshWithoutFileSavedLoadedAndPaddedFromOlderSaves()
	{
		// Defaults of a fresh profile: 5 suns, rank 1, clip 1, three packages of 28 stages each,
		// and only the first package and stage open.
		Assert.Equal(new object[] { 5, 1, 1, 3, 28 }, new object[] { User.data.suns, User.data.level, User.data.bgm, User.data.stages.Count, User.data.stages[2].Count });
		Assert.Equal(new[] { true, false, false }, User.data.packs);
		Assert.True(User.data.stages[0][0].unlocked);

		User.UpdateStage(0, 0, true, 4, 300, false, 2);
		User.AddExp(100000);
		User.data.dailyzen = 1700000000;
		// The value is larger than int.MaxValue, so the round trip checks that matches keeps its
		// full size.
		User.data.matches = 5000000000;
		User.data.expertModes[0] = true;
		User.Save();
		string saved = Json.Serialize(UserData.ToDict(User.data));
		Host.Start(folder);
		// Comparing the serialized forms checks every field after the save and reload.
		Assert.Equal(saved, Json.Serialize(UserData.ToDict(User.data)));

		// A save from before the later packages and expert modes.
		var old = (Dictionary<string, object>)UserData.ToDict(User.data);
		// Keeps only the first package's stage list, with one pack flag and no expertModes key.
		old["stages"] = ((List<object>)old["stages"]).Take(1).ToList();
		old["packs"] = new[] { true };
		old.Remove("expertModes");
		File.WriteAllText(Path.Combine(folder, "userdata.bin"), Json.Serialize(old));
		Host.Start(folder);
		// Loading pads the stage lists to three with 28 stages, pads the packs and expert flags
		// with false, and keeps the saved stars and rank.
		Assert.Equal(3, User.data.stages.Count);
		Assert.Equal(28, User.data.stages[2].Count);
		Assert.Equal(new[] { true, false, false }, User.data.packs);
		Assert.Equal(new[] { false, false, false }, User.data.expertModes);
		Assert.Equal(2, User.data.stages[0][0].stars);
		Assert.Equal(2, User.data.level);

		old = (Dictionary<string, object>)UserData.ToDict(User.data);
		// A short expertModes list keeps its stored true and is padded to three.
		old["expertModes"] = new[] { true };
		File.WriteAllText(Path.Combine(folder, "userdata.bin"), Json.Serialize(old));
		Host.Start(folder);
		Assert.Equal(new[] { true, false, false }, User.data.expertModes);

		// Fewer stage lists than packages, and fewer expert flags than stage lists.
		old["stages"] = ((List<object>)old["stages"]).Take(2).ToList();
		old["packs"] = new[] { true, false };
		File.WriteAllText(Path.Combine(folder, "userdata.bin"), Json.Serialize(old));
		Host.Start(folder);
		Assert.Equal(new[] { true, false, false }, User.data.expertModes);
		Assert.Equal(3, User.data.stages.Count);
		// Playing a stage confirms that the padded profile still works in a game.
		PlayFirstStage();
	}

	[Fact]
	public void MusicStepsThroughClipsAndRandomOnlyForPro()
	{
		PlayFirstStage();
		Assert.Equal("", Do("click settings"));
		Assert.Equal(1, User.data.bgm);
		// Without pro, bgm cycles 1, 2, 0, and prevMusic from 0 wraps round to 2. The label shows
		// the one-based clip number, "3".
		Assert.Equal("", Do("click bgmButton"));
		Assert.Equal("", Do("click bgmButton"));
		Assert.Equal(0, User.data.bgm);
		Assert.Equal("", Do("click prevMusic"));
		Assert.Equal(2, User.data.bgm);
		Assert.Contains("musicLabel: \"3\"", Show());

		// Pro adds -1, the random choice, to the cycle between 2 and 0 in both directions.
		StoreInventory.GiveItem("zen.removeads", 1);
		Assert.Equal("", Do("click bgmButton"));
		Assert.Equal(-1, User.data.bgm);
		string show = Show();
		Assert.Contains("randomeMusicLabel: \"Random\"", show);
		Assert.DoesNotContain("musicLabel:", show);
		Assert.Equal("", Do("click bgmButton"));
		Assert.Equal(0, User.data.bgm);
		Assert.Equal("", Do("click prevMusic"));
		Assert.Equal(-1, User.data.bgm);
		Assert.Equal("", Do("click prevMusic"));
		Assert.Equal(2, User.data.bgm);
	}

	[Fact]
	public void LockedStagesAndUnclearedExpertModeAreRefused()
	{
		Assert.Equal("", Do("click Bamboo"));
		// Stage 2 is still locked, so its button is disabled.
		Assert.Equal("button is off: stage(Clone)#2", Do("click stage(Clone)#2"));
		// Without a cleared package, expertButton opens only the help panel and leaves expertModes
		// off.
		Assert.Equal("", Do("click expertButton"));
		string show = Show();
		Assert.Contains("[expertHelp]", show);
		Assert.Contains("bgSprite: <stage-bg>", show);
		Assert.False(User.data.expertModes[0]);
		Assert.Equal("", Do("click back"));
		// The swipe moves to the second package, whose stages are all locked.
		Assert.Equal("", Do("swipe 1"));
		Assert.Equal("", Do("click Maple"));
		Assert.Equal("button is off: stage(Clone)#1", Do("click stage(Clone)#1"));
		Assert.Contains("scene: Main", Show());
	}

	[Fact]
	public void PowerUpsRefusedWithoutSunsOrOwnedShuffles()
	{
		PlayFirstStage();
		// With no suns, sunGo opens the no-sun dialog instead of the use dialog.
		User.data.suns = 0;
		Assert.Equal("", Do("click sunGo"));
		string show = Show();
		Assert.Contains("[noSunDialogClose]", show);
		Assert.DoesNotContain("[useSun]", show);
		Assert.Equal("", Do("click noSunDialogClose"));

		// Uses up both shuffles given for the round.
		foreach (string n in new[] { "1", "2" })
		{
			Assert.Equal("", Do("click shuffle" + n + "Go"));
			Assert.Equal("", Do("click useShuffle" + n));
		}
		// With no shuffles owned, refill offers a purchase.
		Assert.Equal("", Do("click refillButton"));
		Assert.Contains("[buyShuffles]", Show());
		Assert.Equal("", Do("click noRefillGoClose"));
		StoreInventory.GiveItem("currency_shuffles", 1);
		Assert.Equal("", Do("click refillButton"));
		Assert.Contains("refillShuffleLabel: \"1\"", Show());
		// One owned shuffle restores only the first shuffle slot and spends the whole balance.
		Assert.Equal("", Do("click refill"));
		show = Show();
		Assert.Contains("[shuffle1Go]", show);
		Assert.DoesNotContain("[shuffle2Go]", show);
		Assert.DoesNotContain("[refillButton]", show);
		Assert.Equal(0, User.shuffles);
	}

	[Fact]
	public void ProLockedLooksOpenTheOnlyProPanel()
	{
		PlayFirstStage();
		Assert.Equal("", Do("click settings"));
		// The pro-only tile style 5 and background 9 open the pro panel without changing the
		// setting, while tile1 applies at once.
		Assert.Equal("", Do("click tile5"));
		Assert.Contains("[onlyproPremium]", Show());
		Assert.Equal(0, User.data.tile);
		Assert.Equal("", Do("click onlyproClose"));
		Assert.Equal("", Do("click bg9"));
		Assert.Contains("[onlyproPremium]", Show());
		Assert.Equal(0, User.data.tileBg);
		Assert.Equal("", Do("click onlyproClose"));
		Assert.Equal("", Do("click tile1"));
		Assert.Equal(1, User.data.tile);

		StoreInventory.GiveItem("zen.removeads", 1);
		// Once removeads is owned, the style is saved and passed on to the board.
		Assert.Equal("", Do("click tile5"));
		Assert.Equal(5, User.data.tile);
		Assert.Equal(5, Board.Instance.tileStyle);
		Assert.DoesNotContain("[onlyproPremium]", Show());
	}

	[Fact]
	public void FailedPriceRefreshShowsTheErrorAndClosesTheShop()
	{
		// Setting the store's private static initialized flag to false makes the price refresh
		// fail. The shop must then show the error, close itself and leave no loading text behind.
		typeof(SoomlaStore).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		Assert.Equal("", Do("click shop"));
		string show = Show();
		Assert.Contains("title: \"Error\"", show);
		Assert.Contains("message: \"The store is not initialized.\"", show);
		Assert.DoesNotContain("[shopMenuClose]", show);
		Assert.DoesNotContain("Loading...", show);
	}
}
