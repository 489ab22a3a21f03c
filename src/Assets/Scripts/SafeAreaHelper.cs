using UnityEngine;

/// <summary>
/// The part of the screen not covered by a notch or a home indicator, as a share of the screen
/// (x, y from the lower left corner; width, height), the device's or a simulated one.
/// </summary>
public static class SafeAreaHelper
{
	public enum SimDevice
	{
		None,
		IPhoneX,	// portrait: 44 pt notch on top, 34 pt home indicator below, of 812 pt
	}

	public static Rect GetSafeAreaScale(SimDevice simDevice = SimDevice.None)
	{
		float w = Screen.width;
		float h = Screen.height;
		if (w <= 0 || h <= 0)
		{
			return new Rect(0, 0, 1, 1);
		}

		if (simDevice == SimDevice.IPhoneX)
		{
			bool portrait = h >= w;
			float top = portrait ? 44f / 812f : 0f;
			float bottom = portrait ? 34f / 812f : 21f / 375f;
			return new Rect(0f, bottom, 1f, 1f - top - bottom);
		}

		Rect safe = Screen.safeArea;
		if (safe.width <= 0 || safe.height <= 0)
		{
			return new Rect(0, 0, 1, 1);
		}
		return new Rect(safe.x / w, safe.y / h, safe.width / w, safe.height / h);
	}
}
