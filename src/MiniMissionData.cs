/*
 * Keeps the mission rows loaded from the database along with the saved slot assignments, and picks
 * the next row for each slot. Finishing a mission moves its slot to the next serial until the last
 * row has been used. After that, it marks all missions as done in the save and from then on draws
 * from the last eight rows, skipping rows that some slot already holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class MiniMissionData
{
    readonly int RANDOM_MISSION_WHEN_ALL_FINISH = 8;
    List<MiniMissionRow> dataPool;
    MiniMissionDone missionDone;

    public MiniMissionData()
    {
        missionDone = GameSave.Instance.DoneMission;
        dataPool = new List<MiniMissionRow>();
        BadassDatabase.Instance.QueryMiniMissionData(dataPool);
    }

    public void FinishMission(int index, int serial)
    {
        if (GameSave.Instance.IsDoneAllMission)
        {
            int nextSerial = GetNextSerialWhenAllFinish();
            missionDone.FinishMission(index, nextSerial);
        }
        else if (serial < dataPool.Count - 1)
        {
            missionDone.FinishMission(index, serial + 1);
        }
        else
        {
            GameSave.Instance.IsDoneAllMission = true;

            int nextSerial = GetNextSerialWhenAllFinish();
            missionDone.FinishMission(index, nextSerial);
        }
    }

    int GetNextSerialWhenAllFinish()
    {
        int len = dataPool.Count;
        // Starts at a random row among the last eight, or among all rows if there are fewer, and
        // steps forward, wrapping to the start of that range, until it finds a row no slot holds;
        // with 20 rows it draws from 12 to 19.
        int value = UnityEngine.Random.Range(Mathf.Max(0, len - RANDOM_MISSION_WHEN_ALL_FINISH), len);
        while (IsDuplicate(value))
        {
            value++;
            if (value >= len)
                value = Mathf.Max(0, len - RANDOM_MISSION_WHEN_ALL_FINISH);
        }
        return value;
    }

    bool IsDuplicate(int value)
    {
        int len = missionDone.GetLength();
        for(int i = 0; i < len; i++)
        {
            if (value == missionDone.GetIDAt(i))
                return true;
        }
        return false;
    }

    public MiniMissionRow GetARandomMission(MiniMissionBase[] currentMission, List<MiniMissionRow> dataPool)
    {
        // Picks a random starting row and steps forward until the row's Id matches no current
        // mission, returning null if one full lap finds none.
        int serial = UnityEngine.Random.Range(0, dataPool.Count);

        bool iDuplicated = true;
        int startSerial = serial;

        while (iDuplicated)
        {
            iDuplicated = false;
            foreach (var cm in currentMission)
            {
                if (cm == null)
                    continue;

                if (cm.Id == dataPool[serial].Id)
                {
                    serial = (serial + 1) % dataPool.Count;
                    if (startSerial == serial)
                    {
                        // big datapool own so unnecessary logic
                        return null;
                    }
                    iDuplicated = true;
                    break;
                }
            }
        }

        return dataPool[serial];
    }
    
    public CountingMission GetMissionAt(int index)
    {
        return dataPool[missionDone.GetIDAt(index)].ConstructMission();
    }
}
