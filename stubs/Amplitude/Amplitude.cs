// Stands in for the Amplitude analytics SDK (AmplitudeSDK): keeps the settings, user id, user properties and the
// events logged, and prints the events and user properties to standard output when logging is on; sends nothing.
using System;
using System.Collections.Generic;

namespace AmplitudeSDK
{
	public partial class Amplitude
	{
		static Amplitude s_Instance;

		readonly object m_Lock = new object();
		readonly Dictionary<string, object> m_UserProperties = new Dictionary<string, object>();
		readonly List<KeyValuePair<string, IDictionary<string, object>>> m_Events = new List<KeyValuePair<string, IDictionary<string, object>>>();
		string m_ApiKey;
		string m_ServerUrl;
		bool m_SessionOpen;

		public bool logging;

		Amplitude()
		{
		}

		public static Amplitude Instance
		{
			get
			{
				if (s_Instance == null)
					s_Instance = new Amplitude();
				return s_Instance;
			}
		}

		public void init(string apiKey)
		{
			lock (m_Lock)
			{
				m_ApiKey = apiKey;
				m_SessionOpen = true;
			}
		}

		public void setServerUrl(string serverUrl)
		{
			lock (m_Lock)
				m_ServerUrl = serverUrl;
		}

		public void setUserProperties(IDictionary<string, object> properties)
		{
			lock (m_Lock)
			{
				foreach (var kv in properties)
					m_UserProperties[kv.Key] = kv.Value;
			}
			if (logging)
				Console.WriteLine("[Amplitude] user properties " + Format(properties));
		}

		public void logEvent(string eventType, IDictionary<string, object> eventProperties)
		{
			lock (m_Lock)
				m_Events.Add(new KeyValuePair<string, IDictionary<string, object>>(eventType, new Dictionary<string, object>(eventProperties ?? new Dictionary<string, object>())));
			if (logging)
				Console.WriteLine("[Amplitude] event " + eventType + " " + Format(eventProperties) + " (not sent: stand-in)");
		}

		// {key: value, ...} in the order given
		static string Format(IDictionary<string, object> properties)
		{
			var items = new List<string>();
			foreach (var kv in properties ?? new Dictionary<string, object>())
				items.Add(kv.Key + ": " + kv.Value);
			return "{" + string.Join(", ", items) + "}";
		}

		public void endSession()
		{
			lock (m_Lock)
				m_SessionOpen = false;
		}
	}
}
