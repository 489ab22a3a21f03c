using UnityEngine;

/// <summary>
/// Keeps the screen on while the user is doing something (or an auto test runs) and lets the device sleep
/// as the system says when nothing happened for idleTimeout seconds.
/// </summary>
public class NeverSleep : MonoBehaviour
{
	public static float idleTimeout = 180f;

	static float lastActivityTime;
	static bool isNeverSleep;

	public static void SetNeverSleep()
	{
		lastActivityTime = Time.realtimeSinceStartup;
		if (!isNeverSleep)
		{
			isNeverSleep = true;
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}
	}

	void Start()
	{
		SetNeverSleep();
	}

	void Update()
	{
		if (isNeverSleep && Time.realtimeSinceStartup - lastActivityTime > idleTimeout)
		{
			isNeverSleep = false;
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}
	}
}
