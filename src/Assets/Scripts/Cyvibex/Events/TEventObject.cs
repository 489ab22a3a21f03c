/*
 * Base for objects an event handler acts on; subclasses fill id, type and task from JSON in
 * UpdateFromJson.
 */
using UnityEngine;
using SimpleJSON;
using Cyvibex.Models.Tasks;
using Cyvibex.Net;
using Cyvibex.Utils;


using Task = Cyvibex.Models.Tasks.Task;

namespace Cyvibex.Events
{
	public class TEventObject
	{
		public Task task = null;
		public string id;
		public string type;

		public virtual void UpdateFromJson(Task t, JSONNode obj) {} 
	}
}
