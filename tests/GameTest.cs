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
	protected readonly string folder = Path.Combine(Path.GetTempPath(), "tiles-test-" + Guid.NewGuid().ToString("N"));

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
	/// The first line of a show that starts so.
	/// </summary>
	protected static string Line(string show, string start)
	{
		return show.Split('\n').FirstOrDefault(l => l.StartsWith(start));
	}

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
	/// The board as the host shows it: x, y, z, type of each tile.
	/// </summary>
	protected static List<int[]> Layout()
	{
		return Tiles().Select(t => new[] { int.Parse(t[1]), int.Parse(t[2]), int.Parse(t[3]), int.Parse(t[5]) }).ToList();
	}

	/// <summary>
	/// Free: no tile above overlaps the 2x2 block, and the left or the right side is open.
	/// </summary>
	static bool Free(List<int[]> tiles, int[] t)
	{
		Func<int[], bool> near = u => Math.Abs(u[1] - t[1]) < 2;
		return !tiles.Any(u => u[2] > t[2] && Math.Abs(u[0] - t[0]) < 2 && near(u))
			&& (!tiles.Any(u => u[2] == t[2] && u[0] == t[0] - 2 && near(u)) || !tiles.Any(u => u[2] == t[2] && u[0] == t[0] + 2 && near(u)));
	}

	/// <summary>
	/// An order of free pairs that clears the tiles, found by search; null when there is none.
	/// </summary>
	static List<int[][]> Solve(List<int[]> tiles, HashSet<string> seen = null)
	{
		if (tiles.Count == 0) return new List<int[][]>();
		seen = seen ?? new HashSet<string>();
		if (!seen.Add(string.Join(" ", tiles.Select(t => t[0] + "," + t[1] + "," + t[2])))) return null;
		List<int[]> free = tiles.Where(t => Free(tiles, t)).ToList();
		for (int i = 0; i < free.Count; i++)
			for (int j = i + 1; j < free.Count; j++)
			{
				if (free[i][3] != free[j][3]) continue;
				List<int[][]> rest = Solve(tiles.Where(t => t != free[i] && t != free[j]).ToList(), seen);
				if (rest == null) continue;
				rest.Insert(0, new[] { free[i], free[j] });
				return rest;
			}
		return null;
	}

	/// <summary>
	/// Solves the board and matches its pairs; after each match counted in pauses the combo runs out.
	/// </summary>
	protected static void ClearBoard(params int[] pauses)
	{
		List<int[][]> order = Solve(Layout());
		Assert.NotNull(order);
		for (int i = 0; i < order.Count; i++)
		{
			foreach (int[] t in order[i]) Assert.Equal("", Do(string.Format("tile {0} {1} {2}", t[0], t[1], t[2])));
			if (pauses.Contains(i + 1)) Do("wait 7");
		}
		Assert.Empty(Tiles());
	}
}
