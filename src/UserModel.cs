/*
 * Holds the player's saved progress and settings, and keeps derived star totals, experience level
 * and the daily reward in step with them. UserData converts to and from a string-keyed dictionary,
 * and SecurityFile uses that to read and write userdata.bin. Awake loads the file, builds fresh
 * stage tables on first run, grows older saves to the current package count, then counts stars.
 * Progress goes through UpdateStage and the unlock methods, which recount stars, report to Social
 * and save; the setting setters also write the file immediately.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using Lanroro;
using Soomla.Store;
using ChartboostSDK;

public class UserData
{
	/// <summary>
	/// Indexed as stages[pack][stage]. After Awake there is one list per package, and UpdateStars
	/// indexes each list up to that package's stage count.
	/// </summary>
	public List<List<UserStage>> stages;
	public bool[] packs;
	public int currentPack;
	public int shuffles;
	public int suns;
	/// <summary>
	/// Unix time in seconds (UTC) of the last daily claim, compared against the current time in the
	/// daily methods.
	/// </summary>
	public long dailyzen;
    public int dailyzenLevel;
    public bool dailyzenBonus;
	public bool soundOff;
	public bool musicOff;
	public int tileBg;
	public int tile;
	public int bgm;
	public bool reviewing;
    public bool randomMode;
    public bool randomBg;
    public bool randomTile;
    public bool randomMusic;
    public bool radio = true;
    /// <summary>
    /// One expert flag per pack; Awake makes it at least as long as the package list.
    /// </summary>
    public bool[] expertModes;

	public int level;
	public int exp;
	public int totalScore;
	public int longestCombo;
	public long matches;
	/// <summary>
	/// Seconds of play time accumulated by RecordTime.
	/// </summary>
	public float time;
	public int clearBoards;

    // Obj => UserData
    public static object FromDict(object obj)
    {
        // Keys read with dict[...] must be present or the lookup throws. Keys read through
        // ValueOrDefault fall back to the given value, such as level 1 or radio true.
        var dict = obj as Dictionary<string, object>;
        if (dict == null) return null;
        var m = new UserData
        {
            stages = SerializeUtils.DeserializeArray<List<UserStage>>(dict["stages"] as IList, obj2 => 
            {
                if (obj2 == null) return null;
                return SerializeUtils.DeserializeArray<UserStage>(obj2 as IList, UserStage.FromDict);
            }),
            packs = SerializeUtils.DeserializeArray<bool>(dict["packs"] as IList, SerializeUtils.JsonToObject).ToArray(),
            currentPack = System.Convert.ToInt32(dict["currentPack"]),
            shuffles = System.Convert.ToInt32(dict["shuffles"]),
            suns = System.Convert.ToInt32(dict["suns"]),
            dailyzenLevel = System.Convert.ToInt32(dict["dailyzenLevel"]),
            tileBg = System.Convert.ToInt32(dict["tileBg"]),
            tile = System.Convert.ToInt32(dict["tile"]),
            bgm = System.Convert.ToInt32(dict["bgm"]),
            dailyzen = System.Convert.ToInt64(dict["dailyzen"]),
            dailyzenBonus = (bool)dict["dailyzenBonus"],
            soundOff = (bool)dict["soundOff"],
            musicOff = (bool)dict["musicOff"],
            reviewing = (bool)dict["reviewing"],

            randomMode = (bool)dict.ValueOrDefault("randomMode", false),
            randomBg = (bool)dict.ValueOrDefault("randomBg", false),
            randomTile = (bool)dict.ValueOrDefault("randomTile", false),
            randomMusic = (bool)dict.ValueOrDefault("randomMusic", false),

            level = (int)dict.ValueOrDefault("level", 1),
            exp = (int)dict.ValueOrDefault("exp", 1),
            totalScore = (int)dict.ValueOrDefault("totalScore", 0),
            longestCombo = (int)dict.ValueOrDefault("longestCombo", 0),
            clearBoards = (int)dict.ValueOrDefault("clearBoards", 0),

            time = System.Convert.ToSingle(dict.ValueOrDefault("time", 0f)),
            matches = System.Convert.ToInt64(dict.ValueOrDefault("matches", 0)),
            radio = (bool)dict.ValueOrDefault("radio", true)
        };

        // A save without expertModes gets one false flag per pack.
        if (dict.ContainsKey("expertModes"))
        {
            m.expertModes = SerializeUtils.DeserializeArray<bool>(dict["expertModes"] as IList, SerializeUtils.JsonToObject).ToArray();
        }
        else
        {
            m.expertModes = new bool[m.packs.Length];
        }

        return m;
    }

    public static object ToDict(object obj) 
    {
        // Casting null yields null, so a null input returns null; any other type throws
        // InvalidCastException.
        var o = (UserData)obj;
        if (o == null) return null;
        // Stages go through SerializeArray so each UserStage becomes a dictionary, and a null
        // inner list stays null. The bool arrays are stored as the arrays themselves.
        return new Dictionary<string, object>{
            {"stages", SerializeUtils.SerializeArray(o.stages, obj2 =>
            {
                var l = obj2 as List<UserStage>;
                if (l == null) return null;
                return SerializeUtils.SerializeArray(l, UserStage.ToDict);
            })},
            {"packs", o.packs},
            {"currentPack", o.currentPack},
            {"shuffles", o.shuffles},
            {"suns", o.suns},
            {"dailyzen", o.dailyzen},
            {"dailyzenLevel", o.dailyzenLevel},
            {"dailyzenBonus", o.dailyzenBonus},
            {"soundOff", o.soundOff},
            {"musicOff", o.musicOff},
            {"tileBg", o.tileBg},
            {"tile", o.tile},
            {"bgm", o.bgm},
            {"reviewing", o.reviewing},
            {"randomMode", o.randomMode},
            {"randomBg", o.randomBg},
            {"randomTile", o.randomTile},
            {"randomMusic", o.randomMusic},
            {"expertModes", o.expertModes},

            {"exp", o.exp},
            {"level", o.level},
            {"totalScore", o.totalScore},
            {"longestCombo", o.longestCombo},
            {"time", o.time},
            {"matches", o.matches},
            {"clearBoards", o.clearBoards},
            {"radio", o.radio}
        };
    }
}

public class UserModel : SingletonAuto<UserModel>
{
    public static string prefabName = "UserModel";
    public Lanroro.SecurityFile<UserData> file;
    [System.NonSerialized]
    public UserData data;

    private GameModel _gameData;
    public GameModel gameData
    {
        get
        {
            // GameModel.Instance is looked up on first use and then cached.
            if (_gameData == null) _gameData = GameModel.Instance;
            return _gameData;
        }
    }

    public int[] packStars;
    public int[] expertStars;
    public int totalStars;
    public int cheatStars;
    public bool cheatPro;

    public static UserModel Create()
    {
        // Loads the prefab named by prefabName from Resources and instantiates it; the instance's
        // Awake then loads the save.
        return Instantiate(Resources.Load(prefabName, typeof(UserModel))) as UserModel;
    }

    /// <summary>
    /// Ownership comes from the store balance of the ad-removal item, not from saved data. cheatPro
    /// is separate and only affects IsPackageCleared.
    /// </summary>
    public bool isPro { get { return StoreInventory.GetItemBalance("zen.removeads") > 0; } }

    public int tileBg
    {
        get { return data.tileBg; }
        // Each setting setter writes the whole file at once, so setting several in a row saves
        // several times.
        set { data.tileBg = value; Save(); }
    }

    public bool randomMode
    {
        get { return data.randomMode; }
        set { data.randomMode = value; Save(); }
    }
    public bool randomBg
    {
        get { return data.randomBg; }
        set { data.randomBg = value; Save(); }
    }
    public bool randomTile
    {
        get { return data.randomTile; }
        set { data.randomTile = value; Save(); }
    }
    public bool randomMusic
    {
        get { return data.randomMusic; }
        set { data.randomMusic = value; Save(); }
    }

    public int tile
    {
        get { return data.tile; }
        set { data.tile = value; Save(); }
    }

    /// <summary>
    /// Reads the store currency balance; data.shuffles is not used here.
    /// </summary>
    public int shuffles { get { return StoreInventory.GetItemBalance("currency_shuffles"); } }

    void Awake()
    {
        // Load must run first, because everything below reads data.
        Load();

        // A null stage list means there was no usable save. The code builds one empty stage per
        // configured stage in each package and sets the starting values: bgm 1, five suns, level
        // 1. With totalStars at 0, UnlockNewPackages then opens every package that needs no stars.
        if (data.stages == null)
        {
            data.stages = new List<List<UserStage>>();
            data.packs = new bool[gameData.packages.Length];
            data.expertModes = new bool[data.packs.Length];

            for (int i = 0; i < gameData.packages.Length; i++)
            {
                data.stages.Add(new List<UserStage>());
                for (int j = 0; j < gameData.packages[i].stages; j++)
                {
                    data.stages[i].Add(new UserStage());
                }
            }

            data.currentPack = 0;
            data.bgm = 1;
            data.suns = 5;
            data.level = 1;

            totalStars = 0;
            UnlockNewPackages();
        }

        // 	1.0.0 -> 1.0.1:update stages count
        if (data.stages.Count < gameData.packages.Length)
        {
            // A save made with fewer packages keeps its stage lists and pack flags by index; only
            // the added packages get new empty stage lists. A save with as many or more packages
            // is not touched here.
            var oldStages = data.stages;
            var oldPacks = data.packs;
            var oldExpertModes = data.expertModes;
            data.stages = new List<List<UserStage>>();
            data.packs = new bool[gameData.packages.Length];
            data.expertModes = new bool[gameData.packages.Length];

            for (int i = 0; i < gameData.packages.Length; i++)
            {
                if (i < oldStages.Count)
                {
                    data.stages.Add(oldStages[i]);
                    data.packs[i] = oldPacks[i];
                    data.expertModes[i] = i < oldExpertModes.Length && oldExpertModes[i];
                }
                else
                {
                    data.stages.Add(new List<UserStage>());
                    for (int j = 0; j < gameData.packages[i].stages; j++)
                    {
                        data.stages[i].Add(new UserStage());
                    }
                }
            }
        }

        // Expert flags are grown separately, because a save can hold enough stages but a shorter
        // expertModes array; existing flags keep their index.
        if (data.expertModes.Length < gameData.packages.Length)
        {
            var oldExpertModes = data.expertModes;
            data.expertModes = new bool[gameData.packages.Length];

            for (int i = 0; i < oldExpertModes.Length; i++)
            {
                data.expertModes[i] = oldExpertModes[i];
            }
        }

        // Counts stars without sending achievement progress at startup.
        UpdateStars(false);

        // Non-pro players get an interstitial cached now and re-cached after each dismissal, so
        // one is ready for the next show. Each Awake adds another dismissal handler.
        if(!isPro) {

            Chartboost.cacheInterstitial(CBLocation.Default);
            Chartboost.didDismissInterstitial += (CBLocation location) => {
                Chartboost.cacheInterstitial(CBLocation.Default);
            };
        }
        // The More Apps page is cached whether or not the player is pro.
        Chartboost.cacheMoreApps(CBLocation.Default);
    }

    /// <summary>
    /// Rebuilds per-pack and total stars from data.stages using each package's configured stage
    /// count. Complete progress is passed stages over stage count: 6 of 12 gives 50. Perfect
    /// divides by three stars per stage: 18 stars over 12 stages gives 18/12/3*100 = 50.
    /// </summary>
    void UpdateStars(bool report = true)
    {
        packStars = new int[gameData.packages.Length];
        expertStars = new int[gameData.packages.Length];
        totalStars = 0;

        for (int i = 0; i < gameData.packages.Length; i++)
        {
            int passedCount = 0;
            for (int j = 0; j < gameData.packages[i].stages; j++)
            {
                if (data.stages[i][j].stars != 0) passedCount++;
                packStars[i] += data.stages[i][j].stars;
                expertStars[i] += data.stages[i][j].expertStars;
                totalStars += data.stages[i][j].stars + data.stages[i][j].expertStars;
            }

            if (report)
            {
                Social.ReportProgress(GameCenter.V("zen." + gameData.packages[i].name.ToLower() + "_complete"), (float)passedCount / gameData.packages[i].stages * 100f, (bool r) => { });
                Social.ReportProgress(GameCenter.V("zen." + gameData.packages[i].name.ToLower() + "_perfect"), (float)packStars[i] / gameData.packages[i].stages / 3f * 100f, (bool r) => { });
            }
        }

        if (report)
        {
            // The /100f*100f leaves totalStars unchanged, so 37 stars reports 37 percent for
            // veteran. Elite uses 500, so 250 stars gives 50.
            Social.ReportProgress(GameCenter.V("zen.veteran"), totalStars / 100f * 100f, (bool r) => { });
            Social.ReportProgress(GameCenter.V("zen.elite"), totalStars / 500f * 100f, (bool r) => { });
        }
        // cheatStars are added after the reports, so they never count toward achievements. They do
        // count toward unlocks and the stars leaderboard, which read totalStars afterwards.
        totalStars += cheatStars;
    }

    public bool IsPackageCleared(int pack)
    {
        if (cheatPro) return true;
        // A pack counts as cleared once its last stage has any normal stars.
        return data.stages[pack][gameData.packages[pack].stages - 1].stars > 0;
    }

    /// <summary>
    /// plays below zero leaves plays unchanged, and a score of zero only sets unlocked and plays.
    /// Stars are stored only when higher than before, separately for normal and expert.
    /// </summary>
    public void UpdateStage(int pack, int stage, bool unlocked, int plays, int score, bool expert, int stars)
    {
        data.stages[pack][stage].unlocked = unlocked;
        
        if (plays >= 0) data.stages[pack][stage].plays = plays;

        if (score > 0)
        {
            // Any positive score replaces the stored one.
            data.stages[pack][stage].score = score;

            if (!expert)
            {
                int oldStars = data.stages[pack][stage].stars;
                if (stars > oldStars)
                {
                    data.stages[pack][stage].stars = stars;

                    // Stars are recounted before the leaderboard report, so totalStars includes
                    // the new stars.
                    UpdateStars();

                    // Unlock the next stage
                    if (stage + 1 < gameData.packages[pack].stages)
                        UpdateStage(pack, stage + 1, true, 0, 0, expert, 0);

                    Social.ReportScore(totalStars, GameCenter.V("stars"), (bool r) => { });
                }
            }
            else
            {
                int oldStars = data.stages[pack][stage].expertStars;
                if (stars > oldStars)
                {
                    data.stages[pack][stage].expertStars = stars;
                    UpdateStars();
                    Social.ReportScore(totalStars, GameCenter.V("stars"), (bool r) => { });
                }
            }
        }

        // totalScore adds every call's score; the score leaderboard is only reported when the
        // score is nonzero.
        data.totalScore += score;
        if (score != 0) Social.ReportScore(data.totalScore, GameCenter.V("score"), (bool r) => { });

        Save();

        // RecordTime saves again, so each UpdateStage writes the file twice.
        RecordTime();
    }

    /// <summary>
    /// return new unlock packages
    /// </summary>
    public bool UnlockNewPackages()
    {
        // Returns true only when at least one package changed from locked to unlocked in this
        // call.
        bool changed = false;
        for (int i = 0; i < data.packs.Length; i++)
        {
            // In the lite build only package 0 can unlock here.
            if (i >= 1 && gameData.lite) break;

            // Packages marked needReviewToUnlock are never opened here, however many stars the
            // player has; UnlockNeedReviewPackages handles them.
            if (totalStars >= gameData.packages[i].stars && !gameData.packages[i].needReviewToUnlock)
            {
                // A package tied to a store item stays locked until the player owns it, even with
                // enough stars.
                if (!string.IsNullOrEmpty(gameData.packages[i].storeIdentifier) && StoreInventory.GetItemBalance(gameData.packages[i].storeIdentifier) <= 0)
                    continue;
                if (!data.packs[i])
                {
                    changed = true;
                    // Opens the pack's first stage through UpdateStage, which already saves. The
                    // extra Save after the loop still runs when changed is true.
                    UpdateStage(i, 0, true, 0, 0, false, 0);
                }
                data.packs[i] = true;
            }
        }

        if (changed)
            Save();

        return changed;
    }
    // Recomment unlock
    public bool UnlockNeedReviewPackages()
    {
        // Opens every review-gated package regardless of stars or the lite build. Returns true
        // when any was newly opened.
        bool changed = false;
        for (int i = 0; i < data.packs.Length; i++)
        {
            if (gameData.packages[i].needReviewToUnlock)
            {
                if (!data.packs[i])
                {
                    changed = true;
                    UpdateStage(i, 0, true, 0, 0, false, 0);
                }
                data.packs[i] = true;
            }
        }

        if (changed)
            Save();

        return changed;
    }

    public void Save()
    {
        Debug.Log("Save User Data");
        file.Save();
    }

    public void Load()
    {
        Debug.Log("Load User Data");
        // SecurityFile gets the two converters so it can turn the stored dictionary into UserData
        // and back; data is then taken from its content.
        file = new Lanroro.SecurityFile<UserData>("userdata.bin", UserData.ToDict, UserData.FromDict);
        data = file.content;
    }

    public bool CanPlayDailyZen()
    {
        // Seconds since the Unix epoch in UTC, the same scale as data.dailyzen.
        long now = (long)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalSeconds;

        // 86400 seconds is one day, so play is allowed a full day after the last claim, not at
        // calendar midnight.
        if (now - data.dailyzen >= 86400) return true;
        else return false;
    }

    public void UpdateDailyZen()
    {
        // Once a bonus is granted, nothing further happens until ClearDailyZenBonus resets the
        // flag.
        if (data.dailyzenBonus) return;

        long now = (long)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalSeconds;

        // 如果超过2天（48小时）的间隔就把奖励等级设置回1
        if (now - data.dailyzen >= 2 * 86400)
        {
            data.dailyzenLevel = 0;
        }

        data.dailyzen = now;
        // After a reset the level becomes 1. A claim within two days raises it by one.
        data.dailyzenLevel += 1;
        data.dailyzenBonus = true;
        // The bonus is (level+1)/2 capped at 2: level 1 gives 1, level 2 gives 1, level 3 and
        // above give 2.
        data.suns += GetDailyZenBonus();
        
        Save();
    }

    public int GetNextBonus()
    {
        long now = (long)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalSeconds;
        // Predicts the next claim: after a two-day gap the streak restarts at 1, otherwise it uses
        // level+1. For example, level 2 gives (2+2)/2 = 2.
        if (now - data.dailyzen >= 2 * 86400) return 1;
        else return Mathf.Min(2, (data.dailyzenLevel + 2) / 2);
    }

    public int GetDailyZenBonus() { return Mathf.Min(2, (data.dailyzenLevel + 1) / 2); }

    public void ClearDailyZenBonus()
    {
        data.dailyzenBonus = false;
        Save();
    }

    public void AddExp(int e)
    {
        data.exp += e;
        // Experience is not reduced on level-up, so the thresholds are cumulative totals. With
        // exps {100, 300} and exp 350: the level 1 threshold of 100 passes, the level 2 threshold
        // of 300 passes, and the level 3 threshold of 300*1.5 = 450 stops the loop at level 3.
        while (data.exp >= GetNextLevelExp())
        {
            data.level++;
        }
        Save();
    }

    /// <summary>
    /// exps[level - 1] is the threshold for the current level; past the table each level takes 1.5
    /// times the one before, e.g. 1000 gives 1500, then 2250.
    /// </summary>
    public int GetNextLevelExp() {
        // Requires level 1 or higher and a non-empty exps table, since the lookup uses level-1 and
        // the last entry.
        if (data.level <= gameData.exps.Length)
        {
            return gameData.exps[data.level - 1];
        }
        else
        {
            return (int)(gameData.exps[gameData.exps.Length - 1] * Mathf.Pow(1.5f, data.level - gameData.exps.Length));
        }
    }

    public float GetLevelProgress()
    {
        // Progress divides total experience by the cumulative threshold, not by the span of the
        // current level. For example, 350 against 450 gives about 0.78.
        return (float)data.exp / GetNextLevelExp();
    }

    public void RecordTime()
    {
        // lastRecordTime starts at 0, so the first call adds all real time since startup.
        float diff = Time.realtimeSinceStartup - lastRecordTime;
        lastRecordTime = Time.realtimeSinceStartup;
        data.time += diff;
        Save();
    }

    float lastRecordTime;

    void OnApplicationPause(bool pause)
    {
        // Time is recorded when the app goes into the background; resuming adds nothing until the
        // next call.
        if (pause)
            RecordTime();
    }
}
