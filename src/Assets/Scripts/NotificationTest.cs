using System;
using UnityEngine;
using Cyvibex.L10n;

/// <summary>
/// Developer's check of the local notifications
/// </summary>
public static class NotificationTest
{
	/// <summary>Schedules one notification (with the app's big icon) 10 seconds from now</summary>
	public static void TestOneTimeBigIcon()
	{
		PlatformAPIs.ScheduleNotification("Test notification: " + Localization.Translate("Done"), DateTime.Now.AddSeconds(10), 0, Color.white);
		Debug.Log("NotificationTest: one notification scheduled in 10 s");
	}
}
