/// <summary>
/// Schedules local launch notifications from entries in a data asset loaded by Init, which must run
/// before registering. RegisterLocalPushNotifications first cancels all pending notifications. For
/// each entry it uses the game name as the title and the entry's localized body, then picks a delay
/// in seconds by type. Free and daily rewards use their remaining seconds only when their manager
/// reports ready. The inactivity types use 2, 3 or 7 days, with the achievement count or
/// unlocked-character count formatted into the body for 2 and 7 days. Entries left at -1 are
/// skipped; the rest are sent with the delay cast to uint.
/// </summary>
public class PushNotificationMgr : Singleton<PushNotificationMgr>
{
    private LocalPushNotificationData localPushNotificationData;

    public PushNotificationMgr()
    {
    }

    public void Init()
    {
        localPushNotificationData = UnityEngine.Resources.Load<LocalPushNotificationData>("PushNotification/LocalPushNotificationData");
    }

    public void RegisterLocalPushNotifications()
    {
        UnregisterLocalPushNotifications();

        //reserve local push notifications
        GartaNix.LoopWrapper.Instance.SetNotificationSoundPath("cyvetrapn");

        var itemCount = localPushNotificationData.items.Length;
        for (int i = 0; i < itemCount; ++i)
        {
            var item = localPushNotificationData.items[i];
            var body = Localization.Instance.GetOriginalString(item.BodyTextID);
            var title = Localization.Instance.GetOriginalString("ABOUT_GAME_NAME");
            // Stays -1 for a type with no rule or a reward that is not ready; such items are
            // not scheduled.
            double time = -1;
            switch (item.Type)
            {
                case LocalPushNotificationType.FREE_REWARD:
                    if (Singleton<FreeRewardMgr>.Instance.IsReady())
                    {
                        time = Singleton<FreeRewardMgr>.Instance.GetRemainSeconds();
                    }
                    break;
                case LocalPushNotificationType.DAILY_REWARD:
                    if (DailyRewardMgr.Instance.IsReady())
                    {
                        time = DailyRewardMgr.Instance.GetRemainSeconds();
                    }
                    break;
                case LocalPushNotificationType.INACTIVE_2DAY:
                    time = 172800d;
                    body = string.Format(body, Singleton<AchievementMgr>.Instance.GetNumCompletedAchievement());
                    break;
                case LocalPushNotificationType.INACTIVE_3DAY:
                    time = 259200d;
                    break;
                case LocalPushNotificationType.INACTIVE_7DAY:
                    body = string.Format(body, GameSave.Instance.GetCharacterUnlockedNum());
                    time = 604800d;
                    break;
            }

            if (time < 0)
            {
                continue;
            }

            GartaNix.LoopWrapper.Instance.SendLocalPN(
                title,
                body,
                GartaNix.LoopWrapper.PushNotificationType.E_Type.LAUNCH,
                (uint)time);
        }
    }

    public void UnregisterLocalPushNotifications()
    {
        GartaNix.LoopWrapper.Instance.CancelAllLocalNotifications();
    }
}
