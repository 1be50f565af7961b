/*
 * Holds the list of local notification entries as a Unity asset.
 */
using UnityEngine;

public class LocalPushNotificationData : ScriptableObject
{
    public LocalPushNotificationItem[] items;
}
