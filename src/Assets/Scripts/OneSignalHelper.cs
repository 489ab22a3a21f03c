/*
 * Keeps a flag in PlayerPrefs that records whether push notification permission was requested,
 * storing 1 under a fixed key.
 */
using UnityEngine;
using Cyvibex.Common;
using GM = Cyvibex.Models;

public class OneSignalHelper : MonoBehaviour
{
    const string AskedPushNotificationPermissionKey = "asked_for_push_notifications_permission";

    public bool DidAskForPushNotificationPermission()
    {
        // A missing key reads as 0, so this stays false until
        // SetAskedForPushNotificationsPermission runs.
        return PlayerPrefs.GetInt(AskedPushNotificationPermissionKey) == 1;
    }

    void SetAskedForPushNotificationsPermission()
    {
        PlayerPrefs.SetInt(AskedPushNotificationPermissionKey, 1);
    }
}
