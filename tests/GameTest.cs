using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the game through the host in a fresh save folder and drives it with the host's
/// typed commands; the engine is reset afterwards.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected readonly string folder = Path.Combine(Path.GetTempPath(), "zen-tiles-test-" + Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		Lanroro.ConfigManager.config.lite = true;
		Host.Start(folder);
	}

	public void Dispose()
	{
		Engine.Reset();
		Lanroro.ConfigManager.config.lite = true;
		Directory.Delete(folder, true);
	}

	protected static string Do(string line) { return Host.Do(line); }

	protected static string Show() { return Host.Do("show"); }

	/// <summary>
	/// The tiles that show lists: x, y, z, type, free.
	/// </summary>
	protected static List<string[]> Tiles()
	{
		return Show().Split('\n').Where(l => l.StartsWith("tile ")).Select(l => l.Split(' ')).ToList();
	}

	/// <summary>
	/// Finds two free tiles of one type, or null.
	/// </summary>
	protected static string[][] FreePair()
	{
		return Tiles().Where(t => t[6] == "free").GroupBy(t => t[5]).Where(g => g.Count() > 1).Select(g => g.Take(2).ToArray()).FirstOrDefault();
	}

	protected static void Press(string[] tile) { Assert.Equal("", Do("tile " + tile[1] + " " + tile[2] + " " + tile[3])); }

	/// <summary>
	/// Clicks the first stage of the first package from the main menu.
	/// </summary>
	protected static void PlayFirstStage()
	{
		Assert.Equal("", Do("click Bamboo"));
		Assert.Equal("", Do("click stage(Clone)#1"));
		Assert.Contains("scene: Game", Show());
	}

	/// <summary>
	/// Matches free pairs as a player would until the board is empty.
	/// </summary>
	protected static void ClearBoard()
	{
		for (string[][] pair = FreePair(); pair != null; pair = FreePair())
		{
			Press(pair[0]);
			Press(pair[1]);
		}
		Assert.Empty(Tiles());
	}
}
