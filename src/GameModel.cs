/*
 * Holds static game content. Package descriptions are serialized on the prefab, and per-package
 * stage tables are parsed from a JSON text asset in Awake. Create instantiates the prefab from
 * Resources, which runs Awake and fills stages before GetStage is used. The exps and levelNames
 * arrays back the rank lookups.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Lanroro;
using System.Linq;

[Serializable]
public class PackageDesc
{
	public string name;
	public string nameCn;
	public int id;
	public int stages;
	public int stars;
	public bool needReviewToUnlock;
	
	public string storeIdentifier;
	
	public string GetImageName() {
		// The id is zero-padded to three digits, so id 7 gives "package-007".
		return string.Format("package-{0:000}", id);
	}
	
	public string GetBgName() {
		return string.Format("game-bg-{0:000}", id);
	}
}

public class StageDesc
{
	public string name;
	public int num;
	public int[] scores;
}

public class GameModel : SingletonAuto<GameModel>
{
	public static string prefabName = "GameModel";
	public static string datafile = "newversion";
	
	public PackageDesc[] packages;
	
	/// <summary>
	/// Indexed [package][stage]. It is jagged because each package has its own stage count.
	/// </summary>
	public StageDesc[][] stages;
	
	public int[] exps = new int[] {90000, 350000, 1020000, 3480000, 5220000, 7830000, 11750000, 17630000, 26450000, 39680000};
	public string[] levelNames = new string[] {"Grand Master", "Grand Master", "Master", "Master", "Expert", "Expert", "Experienced", "Experienced", "NewBie", "NewBie"};
	
	public bool lite {
		get {
			return ConfigManager.config.lite;
		}
	}

	public static GameModel Create () {
		return Instantiate(Resources.Load(prefabName, typeof(GameModel))) as GameModel;
	}
	
	void Awake()
	{
		// The JSON must be an array of packages, each an array of stages, and each stage an array
		// [name, num, score, score, score]. Package order in the file sets the package index.
		object[] data = (Lanroro.Json.Deserialize((Resources.Load(datafile, typeof(TextAsset)) as TextAsset).text) as List<object>).ToArray();
		stages = new StageDesc[data.Length][];
		int packid = 0;
		foreach (object package in data) {
			object[] packageData = (package as List<object>).ToArray();
			stages[packid] = new StageDesc[packageData.Length];
			for (int packindex = 0; packindex < packageData.Length; ++packindex) {
				object[] stageData = (packageData[packindex] as List<object>).ToArray();
				stages[packid][packindex] = new StageDesc {
					name = (string)stageData[0],
					num = Convert.ToInt32(stageData[1]),
					scores = new int[] {
						Convert.ToInt32(stageData[2]),
						Convert.ToInt32(stageData[3]),
						Convert.ToInt32(stageData[4])
					}
				};
			}
			packid++;
		}
	}
	
	public StageDesc GetStage(int pack, int stage)
	{
		return stages[pack][stage];
	}
	
	/// <summary>
	/// level is capped at the table length and used one-based, so any level above 10 gets the name
	/// at index 9.
	/// </summary>
	public string GetLevelName(int level) {
		level = Mathf.Min(level, levelNames.Length);
		return levelNames[level-1];
	}

    public string GetLevelIcon(int level) {
        level = Mathf.Min(level, levelNames.Length);
        // Two consecutive levels share an icon: levels 1 and 2 give ico-rank-01, 3 and 4 give 02,
        // and anything from 9 up gives 05.
        return string.Format("ico-rank-{0:00}", (level-1)/2+1);
    }
}
