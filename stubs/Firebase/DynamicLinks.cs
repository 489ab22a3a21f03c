// Stands in for the Firebase SDK (Firebase.DynamicLinks): keeps the DynamicLinkReceived subscribers; no link ever
// arrives in this stand-in, so it never fires.
using System;

namespace Firebase.DynamicLinks
{
	public static partial class DynamicLinks
	{
		public static event EventHandler<ReceivedDynamicLinkEventArgs> DynamicLinkReceived;
	}

	public partial class ReceivedDynamicLinkEventArgs : EventArgs
	{
		internal ReceivedDynamicLinkEventArgs(ReceivedDynamicLink link)
		{
			ReceivedDynamicLink = link;
		}

		public ReceivedDynamicLink ReceivedDynamicLink { get; private set; }
	}

	public partial class ReceivedDynamicLink
	{
		internal ReceivedDynamicLink(Uri url)
		{
			Url = url;
		}

		public Uri Url { get; private set; }
	}
}
