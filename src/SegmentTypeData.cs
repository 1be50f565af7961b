/*
 * Holds the tables that steer database-driven segment choice. SegmentRuleDifficultByTime picks an
 * experience level from the retry count and steps through that level's rows of difficulty, speed,
 * cage flag and portal flag. SegmentTypeSelector walks one chosen sequence of segment types.
 * SegmentData buckets challenge segments by difficulty and retry count. On each Next it returns a
 * due wow or portal segment, or else a segment of the asked type at the row's difficulty that
 * avoids the last pattern, together with a start callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;


public class SegmentDifficultRow
{
    public int Time;
    public int Difficult;
    public int Speed;
    public int Cage;
    public int Portal;

    public SegmentDifficultRow(int time, int difficult, int speed, int cage, int portal)
    {
        Time = time;
        Difficult = difficult;
        Speed = speed;
        Cage = cage;
        Portal = portal;
    }
}

public class UserExpDeadRow
{
    public int DeadAmount;
    public int[] ValidSegmentType;

    /// <summary>
    /// Parses a comma-separated list. Entries that are not integers become 1, so "1,x,3" gives [1,
    /// 1, 3].
    /// </summary>
    public UserExpDeadRow(int deadAmount, string validSegmentType)
    {
        DeadAmount = deadAmount;
        string[] txt = validSegmentType.Split(',');
        ValidSegmentType = new int[txt.Length];
        for (int i = 0; i < txt.Length; i++)
        {
            if (!int.TryParse(txt[i], out ValidSegmentType[i]))
            {
                ValidSegmentType[i] = 1;
            }
        }
    }
}

public class SegmentRuleDifficultByTime
{
    private List<SegmentDifficultRow> rows;

    private int index;
    private int curIndexUserExp;

    private List<UserExpDeadRow> userExpByDead;

    public SegmentRuleDifficultByTime(List<UserExpDeadRow> userExpByDead)
    {
        this.userExpByDead = userExpByDead;
        curIndexUserExp = -1;
        Reset();
    }

    public SegmentDifficultRow GetCurDifficult()
    {
        return rows[index];
    }

    public void Reset()
    {
        index = 0;

        int deadAmount = Singleton<RunRecord>.Instance.Get(RecordElement.TRY_AGAIN_TIME);

        int newUserExpIndex = 0;
        // Scans from the end for the last row whose DeadAmount is at most the retry count.
        // Thresholds 0, 3 and 10 with 5 retries pick index 1; if no row qualifies, index 0 is
        // used.
        for (int i = userExpByDead.Count - 1; i >= 0; i--)
        {
            if (userExpByDead[i].DeadAmount <= deadAmount)
            {
                newUserExpIndex = i;
                break;
            }
        }
        Debug.Log("Choose User Experience Index : " + newUserExpIndex);
        // Rows are reloaded only when the level changes. Speeds are then made relative to the
        // first row, so 5, 7, 9 become 0, 2, 4.
        if (newUserExpIndex != curIndexUserExp)
        {
            curIndexUserExp = newUserExpIndex;
            QueryNewExperience(curIndexUserExp);
            int startSpeed = rows[0].Speed;
            foreach (var n in rows)
            {
                n.Speed -= startSpeed;
            }
        }
    }

    private void QueryNewExperience(int exp)
    {
        BadassDatabase.Instance.QueryDifficultyByTime(out rows, exp);
    }

    public SegmentDifficultRow Next()
    {
        // Returns the current row and advances, but stays on the last row once it is reached, so
        // that row repeats for the rest of the run.
        SegmentDifficultRow currentRow = rows[index];
        index++;
        if (index >= rows.Count)
        {
            index = rows.Count - 1;
        }
        return currentRow;
    }

    public int GetCurrentUserExp()
    {
        return curIndexUserExp;
    }

    public int[] GetValidSegmentType()
    {
        if (curIndexUserExp != -1)
        {
            return userExpByDead[curIndexUserExp].ValidSegmentType;
        }
        else
        {
            // A single 0 entry, which PickFrom turns into sequence index 0.
            return new int[1];
        }
    }
}

public class SegmentTypeSelector
{
    /// <summary>
    /// Each inner list is one sequence of segment types. choose selects the sequence and index
    /// marks the position in it; both wrap or clamp to stay in range.
    /// </summary>
    private List<List<int>> data;
    private int choose;
    private int index;

    public SegmentTypeSelector(List<List<int>> data)
    {
        this.data = data;
    }

    public int NextType()
    {
        int res = data[choose][index];
        index++;
        if (index >= data[choose].Count)
        {
            index = 0;
        }
        return res;
    }

    public int GetCurrentType()
    {
        return data[choose][index];
    }

    public void GoNextType()
    {
        index++;
        if (index >= data[choose].Count)
        {
            index = 0;
        }

    }

    public void PickOne()
    {
        choose = UnityEngine.Random.Range(0, data.Count);
        index = 0;
    }

    public void PickFrom(int[] avai)
    {
        // The picked value is 1-based and clamped to the available sequences. With two sequences,
        // 3 selects index 1 and 0 selects index 0.
        choose = avai[UnityEngine.Random.Range(0, avai.Length)];
        choose -= 1;
        choose = Mathf.Clamp(choose, 0, data.Count - 1);
        index = 0;
    }
}

public class Segment
{
    public string Name;
    public int Difficult;
    public int Type;
    public int Pattern;

    public int UserDeadRequireMin;
    public int UserDeadRequireMax;

    public Segment(string name, int difficult, int type, int pattern, int userDeadRequireMin = 0, int userDeadRequireMax = int.MaxValue)
    {
        this.Name = name;
        this.Difficult = difficult;
        this.Type = type;
        this.Pattern = pattern;
        UserDeadRequireMin = userDeadRequireMin;
        UserDeadRequireMax = userDeadRequireMax;
    }
}

public class SegmentData
{
    /// <summary>
    /// Maps a segment type to the bucket index of the segment last stored for it, so the next
    /// search resumes there. It is cleared whenever the difficulty changes.
    /// </summary>
    private Dictionary<int, int> spawnedSegment;

    private Dictionary<int, List<Segment>> challengeSegmentByDif;
    private List<Segment> challengeSegment;
    private List<Segment> wowSegment;
    private List<Segment> portalSegment;

    private int lastDif;
    private int lastPattern;
    private int maxDif;
    private int lastDeadFilter;

    private SegmentRuleDifficultByTime difficultData;
    private int portalStep;

    /// <summary>
    /// Set on reset while the cage tutorial is unfinished, so the first cage row after that spawns
    /// without a cage.
    /// </summary>
    private bool isSkipNextCage;

    public SegmentData(List<Segment> challengeSegment, List<Segment> wowSegment, List<Segment> portalSegment)
    {
        BadassDatabase.Instance.QueryDifficultyByTime(out difficultData);

        challengeSegmentByDif = new Dictionary<int, List<Segment>>();
        this.challengeSegment = challengeSegment;

        // Sorting in ascending order makes the last element the highest difficulty. Last throws on
        // an empty list.
        challengeSegment.Sort((x, y) => { return x.Difficult - y.Difficult; });
        maxDif = challengeSegment.Last().Difficult;

        spawnedSegment = new Dictionary<int, int>();

        this.wowSegment = wowSegment;
        this.portalSegment = portalSegment;
        lastDeadFilter = -1;
        Reset();
    }

    private void FilterByUserDead()
    {
        int deadAmount = Singleton<RunRecord>.Instance.Get(RecordElement.TRY_AGAIN_TIME);
        // Buckets are rebuilt only when the retry count has changed since the last filter. Only
        // difficulties 2 through maxDif get keys.
        if (lastDeadFilter != deadAmount)
        {
            lastDeadFilter = deadAmount;
            challengeSegmentByDif.Clear();

            for (int i = 2; i <= maxDif; i++)
            {
                List<Segment> similarKindSegment = challengeSegment.Where(x => x.Difficult == i && x.UserDeadRequireMin <= lastDeadFilter && lastDeadFilter <= x.UserDeadRequireMax).ToList();
                challengeSegmentByDif.Add(i, similarKindSegment);
            }

            for (int i = 2; i <= maxDif; i++)
            {
                // An empty bucket gets a placeholder segment, so indexing into the bucket always
                // finds an element.
                if (challengeSegmentByDif[i].Count == 0)
                {
                    Debug.LogWarning("Difficult " + i + " is not found. Add SectionNotFound instead.");
                    challengeSegmentByDif[i].Add(new Segment("SectionIsNotFound", 2, 2, 1000));
                }
            }
        }
    }

    public int ChangeToDif(int dif)
    {
        if (challengeSegmentByDif.ContainsKey(dif))
        {
            if (challengeSegmentByDif.Count == 0)
            {
                Debug.LogError("Difficult :" + dif + " have 0 element.");
                return lastDif;
            }
        }
        else
        {
            Debug.LogError("Difficult :" + dif + " doesn't exist.");
            return lastDif;
        }
        // Shuffling first varies the order of segments within each type group.
        challengeSegmentByDif[dif].Suffle();
        // sort by type so segments of the same type are adjacent
        challengeSegmentByDif[dif].Sort((x, y) => { return x.Type - y.Type; });
        // The stored indices refer to the previous bucket order, so they are discarded.
        spawnedSegment.Clear();
        lastDif = dif;
        return dif;
    }

    public int[] GetValidSegmentType()
    {
        return difficultData.GetValidSegmentType();
    }

    public void Reset()
    {
        lastDif = -1;
        lastPattern = -1;
        portalStep = 0;
        if (!Game.Instance.FinishCageTutorial())
        {
            isSkipNextCage = true;
        }
        else
        {
            isSkipNextCage = false;
        }
        FilterByUserDead();
        difficultData.Reset();
    }

    public string GetSpecialPortal(out Action startCallback)
    {
        startCallback = null;

        if (!Game.Instance.FinishBasicTutorial())
        {
            portalStep = 0;
            return null;
        }

        // After a row with its Portal flag set, the next call returns a wow segment with a
        // surprise callback and moves to step 2. The call after that returns a portal segment and
        // goes back to step 0. An empty list yields no segment but still advances the step.
        if (portalStep == 2)
        {
            portalStep = 0;
            if (portalSegment.Count == 0)
            {
                return null;
            }
            int index = UnityEngine.Random.Range(0, portalSegment.Count);
            return portalSegment[index].Name;
        }
        else if (portalStep == 1)
        {
            portalStep = 2;

            if (wowSegment.Count == 0)
            {
                return null;
            }

            startCallback = ( ) => { Game.Instance.SetPlayerSupriseInGame(); };
            int index = UnityEngine.Random.Range(0, wowSegment.Count);
            return wowSegment[index].Name;
        }

        return null;
    }

    private bool FindAValidSegment(ref int startIndex, int type , int difficult)
    {

        if (startIndex < 0 || startIndex >= challengeSegmentByDif[difficult].Count)
        {
            startIndex = 0;
        }

        int findIndex = startIndex;
        bool isSucess = false;
        do
        {
            // Buckets are sorted by type, so on a type mismatch the search jumps to the first
            // segment of the wanted type. If that type is absent, the search ends with index 0 and
            // failure.
            if (challengeSegmentByDif[difficult][findIndex].Type != type)
            {
                findIndex = challengeSegmentByDif[difficult].FindIndex(x => x.Type == type);
                if (findIndex == -1)
                {
                    findIndex = 0;
                    break;
                }
            }
            else if (challengeSegmentByDif[difficult][findIndex].Pattern == lastPattern)
            {
                // A segment of the right type with the same pattern as the last segment is
                // skipped, wrapping around, until the start index comes round again.
                findIndex++;
                findIndex %= challengeSegmentByDif[difficult].Count;
            }
            else
            {
                isSucess = true;
                break;
            }
        } while (findIndex != startIndex);
        startIndex = findIndex;
        return isSucess;
    }

    public string Next(int type, out bool needIncreaseType , out Action startCallback)
    {
        startCallback = null;
        // Special segments are checked first. They do not use a difficulty row or advance the
        // type, and clearing lastPattern lets the next challenge segment use any pattern.
        string specialSegName = GetSpecialPortal(out startCallback);
        if (!String.IsNullOrEmpty(specialSegName))
        {
            lastPattern = -1;
            needIncreaseType = false;
            return specialSegName;
        }
        SegmentDifficultRow rowDif = difficultData.Next();
        int dif = rowDif.Difficult;
        if (this.lastDif != dif)
        {
            dif = ChangeToDif(dif);
        }
        // The portal flag takes effect only on the following call, which returns the wow segment.
        if (rowDif.Portal == 1)
        {
            portalStep = 1;
        }
        int index = 0;
        // Resuming at the stored index means that, when this type was also returned last, the
        // search steps past that segment to another one of the same type.
        if (spawnedSegment.ContainsKey(type))
        {
            index = spawnedSegment[type];
            if (FindAValidSegment(ref index, type, dif))
            {
                spawnedSegment[type] = index;
            }
        }
        else
        {
            index = challengeSegmentByDif[dif].FindIndex(x => x.Type == type);
            if (FindAValidSegment(ref index, type, dif))
            {
                spawnedSegment.Add(type, index);
            }
        }
        // When no valid segment is found, the index is still used but is not stored.
        Segment data = challengeSegmentByDif[dif][index];
        lastPattern = data.Pattern;
        needIncreaseType = true;

        bool haveCage = rowDif.Cage == 1;
        if (haveCage && isSkipNextCage)
        {
            isSkipNextCage = false;
            haveCage = false;
        }
        // GetSpecialPortal left startCallback null here, so this is the only action. It applies
        // the row's relative speed offset and its cage setting when the section starts.
        startCallback += ( ) =>
        {
            Game.Instance.SetPlayerSpeedOffset(rowDif.Speed);
            ObjectSpawner.Instance.SetEnableCage(haveCage);
        };

        return data.Name;
    }
}
