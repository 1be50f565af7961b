/*
 * Holds static game helpers: enemy medal rewards, weighted character picks, scene-hierarchy
 * lookups, UI rectangles and exponential smoothing. Init fills a static reward dictionary and a
 * character weight list from BadassDatabase, and both stay null until it runs, so GetEnemyReward
 * and GetRandomCharacter depend on Init having been called first. GetEnemyReward looks up an
 * enemy's EnemyRewardData, which rolls once and fills one shared result list with every
 * EnemyMedalReward whose percent range contains the roll.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyMedalReward
{
    public int PercentStart;
    public int PercentEnd;
    public MedalType Type;
    public int AmountMin;
    public int AmountMax;

    public EnemyMedalReward(int percentStart, int percentEnd, MedalType type, int min, int max)
    {
        this.PercentStart = percentStart;
        this.PercentEnd = percentEnd;
        this.Type = type;
        this.AmountMin = min;
        this.AmountMax = max;
    }

    public int GetAmount()
    {
        // Unity's integer Random.Range excludes its upper bound, so the +1 makes AmountMax
        // reachable: min 2, max 5 yields 2 to 5.
        return Random.Range(AmountMin, AmountMax + 1);
    }
}

public struct RewardResult
{
    public MedalType Type;
    public int Amount;

    public RewardResult(MedalType type, int amount)
    {
        this.Type = type;
        this.Amount = amount;
    }
}

public class EnemyRewardData
{
    public List<EnemyMedalReward> data;

    public EnemyRewardData(List<EnemyMedalReward> data)
    {
        this.data = data;
    }

    public EnemyRewardData()
    {
        data = new List<EnemyMedalReward>();
    }

    public void GetReward(List<RewardResult> list)
    {
        // A single integer roll from 0 to 99 serves every entry; overlapping ranges can all pay
        // out on the same roll, and rolls falling in no range give an empty list.
        int roll = Random.Range(0, 100);
        // Cleared first so the caller's list never keeps results from an earlier call.
        list.Clear();
        for (int i = 0, size = data.Count; i < size; i++)
        {
            EnemyMedalReward emr = data[i];
            // The range is half-open: an entry of 0 to 30 matches rolls 0 through 29, which is 30
            // of 100 rolls.
            if (roll >= emr.PercentStart && roll < emr.PercentEnd)
            {
                list.Add(new RewardResult(emr.Type, emr.GetAmount()));
            }
        }
    }
}

public class GameUtility
{
    private static MedalType[] PowerUpType = new MedalType[] { MedalType.PowerUp_AirStrike, MedalType.PowerUp_Frenzy };

    public static MedalType GetRandomPowerUpType()
    {
        int index = Random.Range(0, PowerUpType.Length);
        return PowerUpType[index];
    }

    static Dictionary<string, EnemyRewardData> enemyReward = null;
    static List<RewardResult> rewardResultList = new List<RewardResult>();

    public static List<RewardResult> GetEnemyReward(string enemyName)
    {
        if (enemyReward.ContainsKey(enemyName))
        {
            EnemyRewardData d = enemyReward[enemyName];
            d.GetReward(rewardResultList);
            // Every call returns the same static list and the next call clears it, so callers that
            // keep results must copy them.
            return rewardResultList;
        }
        // Null means the name has no reward table, unlike an empty list, which means the roll
        // missed every range.
        return null;
    }

    static List<float> characterProbability = null;
    public static string GetRandomCharacter(List<string> characters)
    {
        int cnt = characters.Count;
        // Only the first min(characters, weights) entries take part; extra characters are never
        // chosen.
        if (cnt > characterProbability.Count)
        {
            cnt = characterProbability.Count;
        }
        float total = 0f;
        for (var i = 0; i < cnt; i++)
        {
            total += characterProbability[i];
        }
        // Weighted pick: weights 1 and 3 give a total of 4, and a point of 2.5 passes the running
        // sums 1 and 4, selecting index 1. If no sum reaches the point, index 0 is returned.
        float randomPoint = UnityEngine.Random.Range(0f, total);
        total = 0f;

        int targetIndex = 0;
        for (var i = 0; i < cnt; i++)
        {
            total += characterProbability[i];

            if (randomPoint <= total)
            {
                targetIndex = i;
                break;
            }
        }
        return characters[targetIndex];
    }

    public static void Init()
    {
        // Replaces both collections, so calling it again reloads them from the database.
        enemyReward = new Dictionary<string, EnemyRewardData>();
        BadassDatabase.Instance.QueryEnemyReward(enemyReward);

        characterProbability = new List<float>();
        BadassDatabase.Instance.QueryCharacterProbability(characterProbability);
    }

    /// <summary>
    /// Searches depth-first, checking each child before descending into it, and returns the first
    /// match in that order or null.
    /// </summary>
    public static Transform RecursiveFindChild(Transform parent, string childName)
    {
        Transform child = null;
        foreach (Transform c in parent)
        {
            if (c.name.Equals(childName))
            {
                return c;
            }

            child = RecursiveFindChild(c, childName);
            if (child != null)
            {
                return child;
            }
        }
        return null;
    }

    /// <summary>
    /// Builds a slash-separated name path from the topmost ancestor down to obj, leaving root out.
    /// If obj is root the result is empty; if root is not an ancestor, the path runs to the
    /// hierarchy's top.
    /// </summary>
    public static string GetGameObjectPath(GameObject obj, GameObject root = null)
    {
        if (obj == root)
        {
            return string.Empty;
        }

        string path = obj.name;

        while (obj.transform.parent != null)
        {
            obj = obj.transform.parent.gameObject;

            if (obj == root) break;

            path = obj.name + "/" + path;
        }

        return path;
    }

    public static Rect GetScreenCoordinates(RectTransform uiElement)
    {
        var worldCorners = new Vector3[4];
        uiElement.GetWorldCorners(worldCorners);
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners 0 and 2
        // are opposite and give origin and size, in world space.
        var result = new Rect(
              worldCorners[0].x,
              worldCorners[0].y,
              worldCorners[2].x - worldCorners[0].x,
              worldCorners[2].y - worldCorners[0].y);
        return result;
    }

    public static Vector2 SmoothLerpConstantVelocity(Vector2 x0, Vector2 y0, Vector2 yt, float t, float k)
    {
        // Because of the division by k*t, neither k nor t may be zero.
        Vector2 f = x0 - y0 + (yt - y0) / (k * t);
        return yt - (yt - y0) / (k * t) + f * Mathf.Exp(-k * t);
    }

    //http://www.gdcvault.com/play/1027440/Game-Math-Number-2
    public static float SmoothLerpConstantVelocity(float x0, float y0, float yt, float t, float k)
    {
        float f = x0 - y0 + (yt - y0) / (k * t);
        return yt - (yt - y0) / (k * t) + f * Mathf.Exp(-k * t);
    }

    public static float SmoothLerp(float x0, float y0, float yt, float t, float k)
    {
        // Decays toward yt: with k of 1, the offset x0 - y0 shrinks to about 37% at t of 1.
        return yt + (x0 - y0) * Mathf.Exp(-k * t);
    }

    public static Vector2 SmoothLerp(Vector2 x0, Vector2 y0, Vector2 yt, float t, float k)
    {
        return yt + (x0 - y0) * Mathf.Exp(-k * t);
    }

    public static float SmoothLerp(float x, float y, float t, float k)
    {
        // With x 0, y 10, k 2 and t 0.5, this gives 10 - 10·e^-1 ≈ 6.32.
        return y + (x - y) * Mathf.Exp(-k * t);
    }

    public static string GetRandomStaticEnemy()
    {
        // Random.value lies in [0, 1], so both names are about equally likely.
        float rand = UnityEngine.Random.value;
        if (rand < 0.5f)
        {
            return "Adudu";
        }
        else
        {
            return "Pirate";
        }
    }

    public GameUtility()
    {
    }
}
