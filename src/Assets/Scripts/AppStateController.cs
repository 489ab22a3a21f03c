/*
 * Merges Unity's focus and pause callbacks into one background/foreground signal that sets
 * isAppPaused, raises the static OnAppStateChangeEvent and calls the virtual hooks subclasses
 * override. A repeat of the same event name within one second is dropped, so a focus loss and a
 * pause arriving together fire once.
 */
using UnityEngine;

public class AppStateController : MonoBehaviour {
	private float lastTimeForModeToggle;
	private bool isInKnownFocusLoss;

	public static event AppStateChangeCallback OnAppStateChangeEvent;
	public delegate void AppStateChangeCallback(bool isBackground, string flavor);

	private string lastBackgroundEvent = "";
	private bool isAppInBackground;
	private bool isAppInFocus = true;
	[HideInInspector] public bool isAppPaused;

	protected virtual void OnApplicationForeground() { }
	protected virtual void OnApplicationBackground() { }
	protected virtual void OnApplicationStateChange(bool isBgEvent, string eventName, string flavor, float delta) { }

	void OnAppStateChangeInternal(bool isBgEvent, string eventName, string flavor) {
		float now = Time.realtimeSinceStartup;
		float delta = now - lastTimeForModeToggle;

		// Fires on a new event name, or on a repeat more than a second after the last fired
		// change; e.g. appBackground at 10.0s then at 10.4s is dropped, but at 11.2s it fires.
		if (!lastBackgroundEvent.Equals (eventName) || delta > 1f) {
			isAppPaused = isBgEvent;

			if (OnAppStateChangeEvent != null) {
				OnAppStateChangeEvent (isBgEvent, flavor);
			}

			OnApplicationStateChange (isBgEvent, eventName, flavor, delta);
			if (!isBgEvent) {
				OnApplicationForeground ();
			} else {
				OnApplicationBackground ();
			}

			lastBackgroundEvent = eventName;
			lastTimeForModeToggle = now;

		}
	}

	void OnApplicationFocus(bool hasFocus) {
		// With PlatformAPIs.isKnownFocusLoss set, one focus loss and the regain after it are
		// swallowed; a pause clears this flag.
		if (PlatformAPIs.isKnownFocusLoss && !hasFocus && !isInKnownFocusLoss) {
			isInKnownFocusLoss = true;
			return;
		}
		if (PlatformAPIs.isKnownFocusLoss && hasFocus && isInKnownFocusLoss) {
			isInKnownFocusLoss = false;
			return;
		}
		isAppInFocus = hasFocus;
		OnAppStateChangeInternal (!isAppInFocus, !isAppInFocus ? "appBackground" : "appForeground", "appFocus");
	}

	void OnApplicationPause(bool pauseStatus) {
		isInKnownFocusLoss = false;
		isAppInBackground = pauseStatus;
		OnAppStateChangeInternal (isAppInBackground, isAppInBackground ? "appBackground" : "appForeground", "appPause");
	}
}
