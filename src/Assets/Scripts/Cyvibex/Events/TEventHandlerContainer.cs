/*
 * Groups all handlers registered for one event name; TEventManager looks a container up by name
 * and runs its handlers in array order.
 */
using SimpleJSON;

using Cyvibex.IO;
using Cyvibex.Models.Tasks;
using Cyvibex.Net;
using Cyvibex.Utils;

using Task = Cyvibex.Models.Tasks.Task;

namespace Cyvibex.Events
{
	public class TEventHandlerContainer
	{
		public string eventName;

		public TEventHandler[] handlers;
	}
}
