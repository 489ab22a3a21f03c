/*
 * A lazily created single object passes the app's analytics calls (server URL, API key, logging
 * switch, events, session end) straight on to Amplitude.Instance and keeps no state of its own.
 */
using System.Collections.Generic;
using AmplitudeSDK;

/// <summary>
/// The app's analytics: hands its events and session on to Amplitude
/// </summary>
public class AmplitudeS
{
	static AmplitudeS instance;

	public static AmplitudeS Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new AmplitudeS();
			}
			return instance;
		}
	}

	public bool logging
	{
		// Reads and writes the SDK's own flag, so the value is shared with any other caller of
		// Amplitude.Instance.
		get { return Amplitude.Instance.logging; }
		set { Amplitude.Instance.logging = value; }
	}

	public void setServerUrl(string serverUrl)
	{
		Amplitude.Instance.setServerUrl(serverUrl);
	}

	public void init(string apiKey)
	{
		Amplitude.Instance.init(apiKey);
	}

	public void LogEvent(string eventName, Dictionary<string, object> eventParams)
	{
		Amplitude.Instance.logEvent(eventName, eventParams);
	}

	public void EndSession()
	{
		Amplitude.Instance.endSession();
	}
}
