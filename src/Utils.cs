/*
 * Random helpers that all draw from one shared System.Random, plus a dictionary lookup that falls
 * back to a default.
 */
using System.Collections.Generic;

public static class Utils
{
	static readonly System.Random random = new System.Random();

	/// <summary>
	/// Both ends are included: RandomRange(1, 3) gives 1, 2 or 3.
	/// </summary>
	public static int RandomRange(int min, int max)
	{
		return random.Next(min, max + 1);
	}

	public static void Shuffle<T>(List<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			// Fisher–Yates: each position from the end takes an item drawn from positions 0 to i,
			// so a list of 0 or 1 items is left as it is.
			int j = random.Next(i + 1);
			T t = list[i];
			list[i] = list[j];
			list[j] = t;
		}
	}

	public static T Random<T>(T[] array)
	{
		// The array must be non-empty: Next(0) gives 0, and indexing an empty array throws.
		return array[random.Next(array.Length)];
	}

	/// <summary>
	/// 1 with chance p, else 0.
	/// </summary>
	public static int RandomPosi(float p)
	{
		return random.NextDouble() < p ? 1 : 0;
	}

	public static object ValueOrDefault(this Dictionary<string, object> dict, string key, object defaultValue)
	{
		object value;
		return dict.TryGetValue(key, out value) ? value : defaultValue;
	}
}
