/*
 * Keeps 38 integer run statistics indexed by RecordElement and turns game events into increments.
 * Writes are dropped while Game.EnableRecord is off, except for a few booster and unlock ids.
 * SetRunDistance and SetRunTime take absolute run values and add only the growth since the last
 * call. The distance is credited to the current environment and to a distance streak that a DIE
 * event clears. The array round-trips through GameSave as a comma-separated string.
 */
using System.Linq;
using UnityEngine;

public class RunRecord : Singleton<RunRecord>
{
	int[] recordData;
	RecordElement curEnvironment;
	bool firstTime;

	public RunRecord()
	{
		// There is one slot per RecordElement value, and ParseSave also caps at 38.
		recordData = new int[38];
	}

	public void Init()
	{
		firstTime = true;
		// The counters are zeroed and the array reset before parsing, so a save shorter than 38
		// entries leaves the remaining slots at 0; CHARACTER_UNLOCK is then overwritten from
		// GameSave's list.
		timeCounter = 0;
		distCounter = 0;
		runStreak = 0;
		Reset();

		ParseSave(GameSave.Instance.GetRunRecordSave());
		Set(RecordElement.CHARACTER_UNLOCK, GameSave.Instance.GetCharacterUnlockedNum());
	}

	public int Get(RecordElement id)
	{
		return recordData[(int)id];
	}

	public void Set(RecordElement id, int value)
	{
		// CHARACTER_UNLOCK is still written with recording off, so the unlock count stays in sync.
		if (!Game.EnableRecord && id != RecordElement.CHARACTER_UNLOCK)
			return;

		recordData[(int)id] = value;
	}

	public void Increase(RecordElement id)
	{
		Add(id, 1);
	}

	public void Add(RecordElement id, int value)
	{
		if (!Game.EnableRecord &&
			id != RecordElement.USE_DOUBLE_MEDAL &&
			id != RecordElement.USE_HELICOPTER &&
			id != RecordElement.USE_BOOSTER &&
			id != RecordElement.CHARACTER_UNLOCK)
			return;

		recordData[(int)id] += value;

		// Special cases
		if (id == RecordElement.DISTANCE)
		{
			// The streak grows with distance until a DIE event and lifts DISTANCE_STREAK whenever
			// it passes the best so far.
			runStreak += value;
			if (runStreak > recordData[(int)RecordElement.DISTANCE_STREAK])
				Set(RecordElement.DISTANCE_STREAK, runStreak);
		}
		else if (id == RecordElement.DIE)
		{
			runStreak = 0;
		}
	}

	//---------------------------------------------

	int timeCounter;
	int distCounter;
	int runStreak;

	public void ResetDistCounter()
	{
		distCounter = 0;
	}

	public void SetRunDistance(int value)
	{
		// Converts an absolute distance into a delta. With distCounter at 100, a value of 130 adds
		// 30 to the current environment and to DISTANCE. Smaller values are ignored until
		// ResetDistCounter.
		if (value > distCounter)
		{
			int diff = value - distCounter;

			// environment
			Add(curEnvironment, diff);

			// total distance
			Add(RecordElement.DISTANCE, diff);

			distCounter = value;
		}
	}

	public void SetRunTime(int value)
	{
		// Works like SetRunDistance, but timeCounter is reset only by Init.
		if (value > timeCounter)
		{
			// total run time
			Add(RecordElement.TIME, value - timeCounter);

			timeCounter = value;
		}
	}

	//---------------------------------------------

	public void RecordPowerUp(RecordElement type)
	{
		Increase(type);
		Increase(RecordElement.GET_POWER_UP);
	}

	public void RecordBooster(RecordElement type)
	{
		Increase(type);
		Increase(RecordElement.USE_BOOSTER);
	}

	public void RecordEnemyKill()
	{
		Increase(RecordElement.ENEMY_KILL);
	}

	public void RecordEnemyKill(RecordElement type)
	{
		Increase(type);
		Increase(RecordElement.ENEMY_KILL);
	}

	//---------------------------------------------

	public void RecordEnvironment(string name)
	{
		// An unknown name only logs a warning and keeps the previous environment.
		RecordElement oldEnvironment = curEnvironment;
		// environments
		switch (name)
		{
			case "Jungle":
			case "JungleNight":
			case "JungleBBB":
			case "JungleBBBNight":
				curEnvironment = RecordElement.DISTANCE_JUNGLE;
				Increase(RecordElement.RUN_IN_JUNGLE);
				break;
			case "Desert":
			case "DesertNight":
			case "DesertBBB":
			case "DesertBBBNight":
				curEnvironment = RecordElement.DISTANCE_DESERT;
				Increase(RecordElement.RUN_IN_DESERT);
				break;
			case "Mothership":
			case "MothershipBBB":
				curEnvironment = RecordElement.DISTANCE_SPACE_SHIP;
				Increase(RecordElement.RUN_IN_SPACE_SHIP);
				break;

			default:
				Debug.LogWarning("Enviroment " + name + " is not found in RunRecord.");
				break;
		}

		// environment changed
		if (firstTime)
		{
			firstTime = false;
			return;
		}

		if (oldEnvironment != curEnvironment)
		{
			Increase(RecordElement.CHANGE_ENVIROMENT);
		}
	}

	//---------------------------------------------

	public string GetSaveString()
	{
		return string.Join(",", recordData.Select(x => x.ToString()).ToArray());
	}

	public void ParseSave(string data)
	{
		if (string.IsNullOrEmpty(data))
		{
			Reset();
			return;
		}

		string[] splits = data.Split(',');
		// Parsing stops at 38 entries; Int32.Parse throws FormatException on a non-numeric field.
		int min = Mathf.Min(38, splits.Length);
		for (int i = 0; i < min; i++)
		{
			recordData[i] = System.Int32.Parse(splits[i]);
		}
	}

	public void Reset()
	{
		firstTime = true;

		for (int i = 0; i < recordData.Length; i++)
			recordData[i] = 0;
	}
}
