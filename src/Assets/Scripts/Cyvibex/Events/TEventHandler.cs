/*
 * Plain data record that ties an event name to a target object, a list of action names and a
 * parameter string.
 */
using SimpleJSON;

using Cyvibex.IO;
using Cyvibex.Models.Tasks;
using Cyvibex.Net;
using Cyvibex.Utils;

using Task = Cyvibex.Models.Tasks.Task;

namespace Cyvibex.Events
{
	public class TEventHandler
	{
		public TEventObject tObject = null;
		public string eventName;
		public string[] actions;
		/// <summary>
		/// TEventManager loops the handler's audio only when this is exactly "looped".
		/// </summary>
		public string parameters;
	}
}
