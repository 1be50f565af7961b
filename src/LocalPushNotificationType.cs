/// <summary>
/// Selects the delay rule of a local push notification in PushNotificationMgr.
/// </summary>
public enum LocalPushNotificationType
{
    FREE_REWARD,
    DAILY_REWARD,
    INACTIVE_2DAY,
    INACTIVE_3DAY,
    INACTIVE_7DAY
}
