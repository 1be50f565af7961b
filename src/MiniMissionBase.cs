/*
 * Holds the mission base with its reward, icon and completed flag, plus row types that turn table
 * data into missions, and a saved record of which mission row fills each slot. MiniMissionRow
 * builds a CountingMission from one data row. MiniMissionDone keeps one row index per slot,
 * MISSION_COUNT entries long, and reads and writes them as a colon-separated string.
 */
using System;
using System.Linq;
using UnityEngine;

public class MiniMissionBase
{
    protected RecordElement id;

    protected string title;
    protected string description;
    protected bool isCompleted;

    protected int reward;
    protected string icon;

    public MiniMissionBase(RecordElement id, int reward, string icon)
    {
        this.id = id;
        this.description = string.Empty;
        this.title = string.Empty;
        this.isCompleted = false;
        this.reward = reward;
        this.icon = icon;
    }

    public MiniMissionBase()
    {
        this.description = string.Empty;
        this.title = string.Empty;
        this.isCompleted = false;
        this.reward = 0;
        this.icon = string.Empty;
    }

    public RecordElement Id { get { return this.id; } }
    public string Icon { get { return this.icon;  } }

    public virtual void StartRun() { }

    public virtual void EndRun() { }

    public virtual int GetReward() { return reward; }

    public virtual string GetDescription() { return description; }

    public virtual string GetTitle() { return title; }

    public virtual string GetProcessString() { return string.Empty; }

    public virtual string GetIconName() { return icon; }

    // return 1 when finished
    public virtual int Update() 
    {
        if (isCompleted)
            return 1;
        return 0;
    }

    public virtual bool IsCompleted() { return isCompleted; }
}

public struct MiniMissionPatternRow
{
    public int Time;

    public int EasyCount;
    public int MediumCount;
    public int HardCount;

    public MiniMissionPatternRow(int time, int easyCount, int mediumCount, int hardCount)
    {
        Time = time;
        EasyCount = easyCount;
        MediumCount = mediumCount;
        HardCount = hardCount;
    }

    /// <summary>
    /// Each comma-separated entry counts toward one difficulty, and anything that is not exactly
    /// Easy or Medium counts as Hard, so Easy,Medium,x gives one of each.
    /// </summary>
    public MiniMissionPatternRow(int time, string dataRaw)
    {
        Time = time;
        EasyCount = MediumCount = HardCount = 0;
        var patternStrings = dataRaw.Split(new char[] { ',' });
        foreach (var pattern in patternStrings)
        {
            if (pattern.Equals("Easy")) { EasyCount++; }
            else if (pattern.Equals("Medium")) { MediumCount++; }
            else { HardCount++; }
        }
    }
}

public class MiniMissionRow
{
    public RecordElement Id;
    //basicinfo
    public int No;
    public int Amount;
    //rewards
    public string DescriptionID;
    public int Reward;
    //icon
    public string IconString;
    
    public MiniMissionRow(RecordElement id, int no, string descriptionID, int amount, int reward, string iconString)
    {
        No = no;
        Id = id;
        Amount = amount;
        DescriptionID = descriptionID;
        Reward = reward;
        IconString = iconString;
    }

    public CountingMission ConstructMission()
    {
        // The row's No becomes the mission serial and its Amount becomes the target count, counted
        // from zero.
        return new CountingMission(Id, No, DescriptionID, Amount, Reward, IconString);
    }
}

public class MiniMissionDone
{
    int[] doneMission;

    public MiniMissionDone(string saveString)
    {
        doneMission = new int[MiniMissionMgr.MISSION_COUNT];
        // With no save, slot i starts on row i, so the slots hold rows 0, 1, 2 and so on.
        if (string.IsNullOrEmpty(saveString))
        {
            for (int i = 0; i < doneMission.Length; i++)
            {
                doneMission[i] = i;
            }
        }
        else
        {
            var strs = saveString.Split(new char[] { ':' });
            // Extra saved entries are ignored, missing ones leave zeros, and an entry that cannot
            // be parsed becomes 0, so 4:x puts 4 in slot 0 and 0 in slot 1.
            int minLen = Mathf.Min(strs.Length, doneMission.Length);
            for (int i = 0; i < minLen; i++)
            {
                int value;
                doneMission[i] = int.TryParse(strs[i], out value) ? value : 0;
            }
        }
    }

    public string GetSaveString()
    {
        // Produces the same format the constructor parses, for example 3:7:5 for three slots.
        return string.Join(":", doneMission.Select(x => x.ToString()).ToArray());
    }

    public void FinishMission(int index, int newValue)
    {
        // Stores the row index that replaces the finished mission in that slot.
        doneMission[index] = newValue;
    }

    public int GetIDAt(int index)
    {
        return doneMission[index];
    }

    public int GetLength()
    {
        return MiniMissionMgr.MISSION_COUNT;
    }
}
