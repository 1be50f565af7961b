/*
 * Loads achievement rows from the database, restores each row's stage from a comma-separated save
 * string, and keeps a display list with rows awaiting a claim at the front. GetSaveString writes
 * the stages in the same order that ResetData reads them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AchievementMgr : Singleton<AchievementMgr>
{	
	private List<AchievementRow> data;
	private LinkedList<AchievementRow> displayData;

	public AchievementMgr()
	{
		data = new List<AchievementRow>();
		displayData = new LinkedList<AchievementRow>();
	}

	public LinkedList<AchievementRow> AchievementData
	{
		get
		{
			return displayData;
		}
	}

	public void ResetData()
	{
		for (int i = 0, count = data.Count; i < count; i++)
		{
			data[i].SetStage(0);
		}
    
		data.Clear();
		BadassDatabase.Instance.QueryAchievement(data);

		string save = GameSave.Instance.GetAchievementSave();
		if (!string.IsNullOrEmpty(save))
		{
			var stageArr = save.Split(',');
			// Only as many stages as both the save and the row list hold are applied, and a
			// non-numeric entry makes int.Parse throw.
			for (int i = 0, count = Mathf.Min(stageArr.Length, data.Count); i < count; i++)
			{
				data[i].SetStage(int.Parse(stageArr[i]));
			}
		}
		
		UpdateDisplayList();
	}

	public void UpdateDisplayList()
	{
		displayData.Clear();

		for (int i = 0, count = data.Count; i < count; i++)
		{
			if (data[i].IsWaitingForClaim())
			{
				// Claimable rows go to the front in reverse order: if only B and C of rows A, B, C
				// are claimable, the list becomes C, B, A.
				displayData.AddFirst(data[i]);
			}
			else
			{
				displayData.AddLast(data[i]);
			}
		}
	}

	public bool IsHaveCompleteAchievement()
	{
		for (int i = 0, count = data.Count; i < count; i++)
		{
			if (data[i].IsWaitingForClaim())
			{
				return true;
			}
		}

		return false;
	}

	public string GetProgressString()
	{
		int total = data.Count * AchievementRow.NUM_STAGE;
		int completed = GetNumCompletedAchievement();

		// With 10 rows and stages summing to 7, the result is "07/40".
		return string.Format("{0:00}/{1:00}", completed, total);
	}

	public int GetNumCompletedAchievement()
	{
		int completed = 0;
		
		for (int i = 0, count = data.Count; i < count; i++)
		{
			completed += data[i].Stage;
		}

		return completed;
	}

	public string GetSaveString()
	{
		return string.Join(",", data.Select(x => x.Stage.ToString()).ToArray());
	}
}
