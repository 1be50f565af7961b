/*
 * Tracks progress toward a count kept in RunRecord under the mission's id. Each time counting
 * restarts, the current record value becomes the baseline, and the mission completes once the
 * record reaches baseline plus amount. The constructor sets amount to targetCount minus startCount
 * and then calls RestartCounting. StartRun takes a new baseline only for unfinished missions, and
 * Update polls the record and notifies Game when the target is reached.
 */
using System.Linq;
using UnityEngine;

public class CountingMission : MiniMissionBase
{
    protected int from;
    protected int current;
    protected int target;
    protected int amount;

    protected string descriptionID;

    protected int serial;
    public enum STATUS { NOT_COMPLETED = 0, COMPLETED = 1 }

    public CountingMission(RecordElement id, int serial, string descriptionID, int targetCount, int reward, string icon, int startCount = 0) : base(id, reward, icon)
    {
        // For example, targetCount 50 with startCount 10 gives amount 40, so a restart while the
        // record reads 100 sets the target to 140.
        this.amount = targetCount - startCount;
        this.descriptionID = descriptionID;
        if (string.IsNullOrEmpty(descriptionID))
            this.description = string.Empty;
        else
            this.description = string.Format(Localization.Instance.GetString(descriptionID), Localization.Instance.GetLocalizeNumber(targetCount));

        this.serial = serial;
        this.RestartCounting();
    }

    public int GetSerial() { return serial; }

    public string GetSaveString() { return isCompleted ? "1" : "0"; }
    
    public void SetCompelete() { this.isCompleted = true; }

    public override string GetProcessString()
    {
        return Localization.Instance.GetLocalizeNumber(current-from) + " / " + Localization.Instance.GetLocalizeNumber(target-from);
    }

    public override int Update()
    {
        if (base.Update() == 1)
            return 1;

        current = Singleton<RunRecord>.Instance.Get(id);
        // Completion sticks: after this, later Update calls return 1 from the base check and never
        // read the record again.
        if (current >= target)
        {
            isCompleted = true;
            Game.Instance.NotifyFinishMission();
            return 1;
        }
        return 0;
    }
    protected void RestartCounting()
    {
        from = Singleton<RunRecord>.Instance.Get(id);
        current = from;
        target = amount + from;
        isCompleted = false;
    }

    public override void StartRun()
    {
        if (!isCompleted)
        {
            RestartCounting();
        }
    }

    public int Amount { get { return amount; } }
    public string GetDescriptionID() { return descriptionID; }
}
