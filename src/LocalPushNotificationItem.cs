/*
 * Serializable entry pairing a notification type with its title and body text IDs.
 */
using System;

[Serializable]
public class LocalPushNotificationItem
{
    public LocalPushNotificationType Type;
    public string TitleTextID;
    public string BodyTextID;
}
