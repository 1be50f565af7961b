/*
 * Loads JSON text assets from Resources, parses them with JsonUtility into the wrapper classes
 * below, converts the rows into game objects and appends them to collections the caller supplies.
 * A lazily created singleton serves the queries, and each call rereads its asset. Init creates the
 * instance and then loads the shop and settings managers and initialises GameUtility. Destroy
 * drops the instance and sets a quitting flag, after which Instance returns null.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Each wrapper exists because JsonUtility cannot parse a top-level JSON array, so every asset must
/// be an object whose array is under a "values" key.
/// </summary>
[Serializable]
public class ShopCharacterInfoItems
{
    public ShopCharacterInfoItem[] values;
}

/// <summary>
/// JsonUtility matches JSON keys to these field names exactly, so renaming a field silently leaves
/// it at its default.
/// </summary>
[Serializable]
public class SegmentItem
{
    public string Challenge;
    public int ChallengePoint;
    public int DeadRequireMax;
    public int DeadRequireMin;
    public int Difficulty;
    public string Name;
    public int Pattern;
}

[Serializable]
public class SegmentItems
{
    public SegmentItem[] values;
}

[Serializable]
public class SegmentTypeSelectorItem
{
    public string Loop;
}

[Serializable]
public class SegmentTypeSelectorItems
{
    public SegmentTypeSelectorItem[] values;
}

[Serializable]
public class UserExpDeadRowItem
{
    public int NumOfDead;
    public string Scenario;
}

[Serializable]
public class UserExpDeadRowItems
{
    public UserExpDeadRowItem[] values;
}

[Serializable]
public class SegmentDifficultRowItem
{
    public int Cage;
    public int Difficulty;
    public int Portal;
    public int Speed;
    public int Time;
}

[Serializable]
public class SegmentDifficultRowItems
{
    public SegmentDifficultRowItem[] values;
}

/// <summary>
/// Objects becomes the dictionary key in QueryEnemyReward, and Reward must name a MedalType member,
/// matched case-insensitively.
/// </summary>
[Serializable]
public class EnemyMedalRewardItem
{
    public int Max;
    public int Min;
    public string Objects;
    public int PercentEnd;
    public int PercentStart;
    public string Reward;
}

[Serializable]
public class EnemyMedalRewardItems
{
    public EnemyMedalRewardItem[] values;
}

[Serializable]
public class MiniMissionRowItem
{
    public int Amount;
    public string ID;
    public string Icon;
    public int No;
    public int Reward;
}

[Serializable]
public class MiniMissionRowItems
{
    public MiniMissionRowItem[] values;
}

[Serializable]
public class AchievementRowItem
{
    public int Amount;
    public string ID;
    public string Icon;
    public int Reward;
}

[Serializable]
public class AchievementRowItems
{
    public AchievementRowItem[] values;
}

public class CageOrPowerUpEle
{
    public int Distance;
    public float CagePercent;
    public float UnlockCharacterPercent;

    public CageOrPowerUpEle(int distance, float cagePercent, float unlockCharacterPercent)
    {
        Distance = distance;
        CagePercent = cagePercent;
        UnlockCharacterPercent = unlockCharacterPercent;
    }
}

public class BadassDatabase
{
    /// <summary>
    /// The paths are relative to a Resources folder and have no file extension; DIFFICULTY_BY_TIME
    /// gets a numeric suffix appended before loading.
    /// </summary>
    private const string ACHIEVEMENTS = "Database/AchievementSystem";
    private const string MISSIONS = "Database/MiniMissionDes";
    private const string ENEMY_REWARDS = "Database/Objects";
    private const string SEGMENTS = "Database/Segments";
    private const string DIFFICULTY_BY_TIME = "Database/DifficultyByTime";
    private const string DEAD_EXPERIENCE = "Database/UserDeadExperience";
    private const string GROUP_SEGMENTS = "Database/GroupSegmentType";
    private const string PROBABILITY = "Database/CharacterRescueProbability";
    private const string SHOP_CHARACTER = "Database/ShopCharacter";
    private const string GAME_SETTINGS = "Database/GameSetting";
    private const string DAILY_REWARDS = "Database/DailyReward";

    private const string SECTION_LINK = "Sections";
    private dbAccess db;

    /// <summary>
    /// JsonUtility can fill a List&lt;T&gt; field as well as an array, so this wrapper reads the
    /// same "values" layout.
    /// </summary>
    [Serializable]
    public class RescueProbability
    {
        public float Probability;
    }

    [Serializable]
    public class RescueProbabilitys
    {
        public List<RescueProbability> values;
    }
    
    // INSTANCE
    static BadassDatabase instance = null;

    //------------------------------------------------------------------------
    // SINGLETON
    //------------------------------------------------------------------------
    static bool IsQuiting = false;

    //------------------------------------------------------------------------
    BadassDatabase()
    {
    }

    ~BadassDatabase()
    {
    }
    
    /// <summary>
    /// Returns null once Destroy has run, so callers reached during shutdown must check for null;
    /// otherwise it creates the instance on first use.
    /// </summary>
    public static BadassDatabase Instance
    {
        get
        {
            if (IsQuiting)
            {
                return null;
            }

            if (instance == null)
            {
                instance = new BadassDatabase();
            }

            return instance;
        }
    }

    //------------------------------------------------------------------------
    // METHODS
    //------------------------------------------------------------------------
    public static void Init()
    {
        // IsQuiting is not reset here, so after Destroy this creates a new instance that Instance
        // still refuses to return.
        if (instance == null)
        {
            instance = new BadassDatabase();
        }

        // Runs on every call to Init, even when the instance already existed, so each call reloads
        // the managers.
        OnInitComplete();
    }

    /// <summary>
    /// The managers are loaded in this order: the shop, then game settings, then GameUtility.
    /// </summary>
    static void OnInitComplete()
    {
        ShopMgr.Instance.Load();
        GameSettingMgr.Instance.Load();
        
        GameUtility.Init();
        
    }

    /// <summary>
    /// Rows come in consecutive blocks of NUM_STAGE, one row per stage, and the first row of a
    /// block supplies the ID and Icon. If NUM_STAGE were 3, seven rows would form blocks 0–2 and
    /// 3–5, and the third block would read indexes 7 and 8 and throw. The row count must therefore
    /// be a multiple of NUM_STAGE.
    /// </summary>
    public void QueryAchievement(List<AchievementRow> data)
    {
        TextAsset txt;
        txt = Resources.Load(ACHIEVEMENTS) as TextAsset;
        AchievementRowItems rowItems = JsonUtility.FromJson<AchievementRowItems>(txt.text);

        int stagesPerMission = AchievementRow.NUM_STAGE;

        for (int i = 0; i < rowItems.values.Length;)
        {
            int[] levelAmounts = new int[stagesPerMission];
            int[] levelRewards = new int[stagesPerMission];
            levelAmounts[0] = rowItems.values[i].Amount;
            levelRewards[0] = rowItems.values[i].Reward;
            // nextIndex both bounds the inner copy and becomes the start of the next block.
            int nextIndex = i + stagesPerMission;
            for (int j = i + 1; j < nextIndex; j++)
            {
                levelAmounts[j - i] = rowItems.values[j].Amount;
                levelRewards[j - i] = rowItems.values[j].Reward;
            }

            // The first three characters of the ID are dropped and the rest is parsed
            // case-insensitively. An ID shorter than three characters or an unknown name throws,
            // and nothing here catches it.
            RecordElement type = (RecordElement)Enum.Parse(typeof(RecordElement), rowItems.values[i].ID.Substring(3), true);

            data.Add(new AchievementRow(type, rowItems.values[i].Icon, levelAmounts, levelRewards));
            i = nextIndex;
        }
    }

    /// <summary>
    /// Builds one MiniMissionRow per JSON row in file order, passing the full ID as well as the
    /// RecordElement parsed from the ID with its first three characters removed.
    /// </summary>
    public void QueryMiniMissionData(List<MiniMissionRow> data)
    {
        TextAsset txt;
        txt = Resources.Load(MISSIONS) as TextAsset;
        MiniMissionRowItems rowItems = JsonUtility.FromJson<MiniMissionRowItems>(txt.text);
        foreach (MiniMissionRowItem item in rowItems.values)
        {
            RecordElement type = (RecordElement)Enum.Parse(typeof(RecordElement), item.ID.Substring(3), true);

            data.Add(new MiniMissionRow(type, item.No, item.ID, item.Amount, item.Reward, item.Icon));
        }
    }

	/// <summary>
	/// Groups reward ranges by object name. Rows that share an Objects value add to that object's
	/// list in file order.
	/// </summary>
	public void QueryEnemyReward(Dictionary<string, EnemyRewardData> enemyReward)
	{
        TextAsset txt;
        txt = Resources.Load(ENEMY_REWARDS) as TextAsset;
        EnemyMedalRewardItems rowItems = JsonUtility.FromJson<EnemyMedalRewardItems>(txt.text);

        foreach (EnemyMedalRewardItem item in rowItems.values)
        {
            MedalType type;
            try
            {
                // An unknown reward name is logged and the row is skipped, so one bad row does not
                // stop the rest from loading.
                type = (MedalType)Enum.Parse(typeof(MedalType), item.Reward, true);
            }
            catch
            {
                Debug.LogError("Can't Parse reward type:" + item.Reward);
                continue;
            }

            // Entries already in the dictionary are extended rather than replaced, so calling this
            // twice on one dictionary duplicates every range.
            if (!enemyReward.ContainsKey(item.Objects))
            {
                enemyReward.Add(item.Objects, new EnemyRewardData());
            }
            enemyReward[item.Objects].data.Add(new EnemyMedalReward(item.PercentStart, item.PercentEnd, type, item.Min, item.Max));
        }
	}

	/// <summary>
	/// Sorts segments into three lists by their Challenge text. Rows that match none of the tests
	/// are dropped, and a null Challenge throws.
	/// </summary>
	public void QuerySegment(out SegmentData segmentData)
	{
		List<Segment> list1 = new List<Segment>();
		List<Segment> list2 = new List<Segment>();
        List<Segment> list3 = new List<Segment>();

        TextAsset txt;
        txt = Resources.Load(SEGMENTS) as TextAsset;
        SegmentItems rowItems = JsonUtility.FromJson<SegmentItems>(txt.text);
        foreach (SegmentItem item in rowItems.values)
        {
            // "Challenge" must match exactly, but any value containing "Special" also lands in the
            // first list.
            if (item.Challenge.Equals("Challenge") || item.Challenge.Contains("Special"))
            {
                list1.Add(new Segment(item.Name, item.Difficulty, item.ChallengePoint, item.Pattern, item.DeadRequireMin, item.DeadRequireMax));
            }

            if (item.Challenge.Equals("Wow"))
            {
                list2.Add(new Segment(item.Name, item.Difficulty, item.ChallengePoint, item.Pattern, item.DeadRequireMin, item.DeadRequireMax));
            }

            if (item.Challenge.Equals("Portal"))
            {
                list3.Add(new Segment(item.Name, item.Difficulty, item.ChallengePoint, item.Pattern, item.DeadRequireMin, item.DeadRequireMax));
            }
        }

        segmentData = new SegmentData(list1, list2, list3);
	}

	/// <summary>
	/// index is zero-based: index 0 loads "Database/DifficultyByTime1". If no asset has that name,
	/// Resources.Load returns null and reading txt.text throws.
	/// </summary>
	public void QueryDifficultyByTime(out List<SegmentDifficultRow> rows, int index)
	{
        string resourcePath = DIFFICULTY_BY_TIME + (index + 1).ToString();
        rows = new List<SegmentDifficultRow>();
        TextAsset txt;
        txt = Resources.Load(resourcePath) as TextAsset;
        SegmentDifficultRowItems rowsIt = JsonUtility.FromJson<SegmentDifficultRowItems>(txt.text);
        foreach (SegmentDifficultRowItem item in rowsIt.values) {
            rows.Add(new SegmentDifficultRow(item.Time, item.Difficulty, item.Speed, item.Cage, item.Portal));
        }
	}

    /// <summary>
    /// Despite the shared name, this overload reads the dead-experience table and wraps those rows
    /// in a SegmentRuleDifficultByTime.
    /// </summary>
    public void QueryDifficultyByTime(out SegmentRuleDifficultByTime difByTime)
    {
        List<UserExpDeadRow> dead = new List<UserExpDeadRow>();

        TextAsset txt;
        txt = Resources.Load(DEAD_EXPERIENCE) as TextAsset;
        UserExpDeadRowItems deadIt = JsonUtility.FromJson<UserExpDeadRowItems>(txt.text);
        foreach (UserExpDeadRowItem item in deadIt.values) {
            dead.Add(new UserExpDeadRow(item.NumOfDead, item.Scenario));
        }

        difByTime = new SegmentRuleDifficultByTime(dead);
    }

    /// <summary>
    /// Each row's Loop is a comma-separated list of ints, and each row becomes one inner list of
    /// the selector.
    /// </summary>
    public void QuerySegmentTypeSelector(out SegmentTypeSelector selector)
    {
        List<List<int>> loop = new List<List<int>>();

        TextAsset txt;
        txt = Resources.Load(GROUP_SEGMENTS) as TextAsset;

        SegmentTypeSelectorItems loopIt = JsonUtility.FromJson<SegmentTypeSelectorItems>(txt.text);
        foreach (SegmentTypeSelectorItem item in loopIt.values)                 
        {
            List<int> averageLength = new List<int>();
            // Parsing stops at the first token that is not an integer but keeps the numbers before
            // it. "3, 4,x,5" gives [3, 4], because int.TryParse accepts surrounding spaces.
            string[] values = item.Loop.Split(',');
            for (int v = 0; v < values.Length; ++v)
            {
                int ivalue;
                if (int.TryParse(values[v], out ivalue))
                {
                    averageLength.Add(ivalue);
                }
                else
                {
                    break;
                }
            }

            // A row with no leading integer, such as an empty string, adds no list, so the
            // selector may have fewer lists than the JSON has rows.
            if (averageLength.Count > 0)
            {
                loop.Add(averageLength);
            }
        }

        selector = new SegmentTypeSelector(loop);
    }

    /// <summary>
    /// Appends the probabilities in file order without clearing the list first.
    /// </summary>
    public void QueryCharacterProbability(List<float> probability)
    {
        TextAsset txt;
        txt = Resources.Load(PROBABILITY) as TextAsset;

        RescueProbabilitys loopProbability = JsonUtility.FromJson<RescueProbabilitys>(txt.text);
        foreach (RescueProbability item in loopProbability.values)
        {
            probability.Add(item.Probability);
        }
    }

    public void QueryCharacterInfo(List<ShopMgr.ShopCharacterInfo> data)
    {
        TextAsset txt;
        txt = Resources.Load(SHOP_CHARACTER) as TextAsset;
        string txtout = txt.text;

        // Writes the whole raw JSON to the log on every call.
        Debug.Log(txtout);

        ShopCharacterInfoItems rowItems = JsonUtility.FromJson<ShopCharacterInfoItems>(txtout);
        foreach (ShopCharacterInfoItem item in rowItems.values)
        {
            // The second constructor argument is always 1 and does not come from the JSON.
            data.Add(new ShopMgr.ShopCharacterInfo(item.ID, 1, item.UnlockByDefault, item.UnlockType, item.AdsToWatch));
        }
    }
    
    /// <summary>
    /// Dictionary.Add throws ArgumentException on a duplicate ID, including an ID already present
    /// in the dictionary passed in.
    /// </summary>
    public void QueryGameSettings(Dictionary<string, string> values)
    {
        TextAsset txt;
        txt = Resources.Load(GAME_SETTINGS) as TextAsset;

        GameSettingItems gameSettings = JsonUtility.FromJson<GameSettingItems>(txt.text);
        foreach (GameSettingItem gameSetting in gameSettings.values)
        {
            values.Add(gameSetting.ID, gameSetting.Value);
        }
    }

    /// <summary>
    /// Appends one DailyRewardRow per JSON row in file order.
    /// </summary>
    public void QueryDailyReward(List<DailyRewardRow> dailyRewards)
    {
        TextAsset txt;
        txt = Resources.Load(DAILY_REWARDS) as TextAsset;

        DailyRewardRowItems rewardItems = JsonUtility.FromJson<DailyRewardRowItems>(txt.text);
        foreach (DailyRewardRowItem item in rewardItems.values)
        {
            dailyRewards.Add(new DailyRewardRow(item.Type, item.AdditionInfo, item.Amount));
        }
    }

    /// <summary>
    /// After this, Instance returns null for the rest of the process, because nothing shown clears
    /// IsQuiting.
    /// </summary>
    public void Destroy()
    {
        instance = null;
        IsQuiting = true;
    }
}
