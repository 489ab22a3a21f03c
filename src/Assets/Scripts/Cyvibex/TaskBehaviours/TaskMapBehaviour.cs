/*
 * Creates an object named "TaskMap" with the map script, as the animated-story TaskMap view does,
 * then runs base Init.
 */
using UnityEngine;
using Cyvibex.TaskScripts;
using Cyvibex.Models.Tasks;

namespace Cyvibex.TaskBehaviours
{
	public class TaskMapBehaviour : TaskBehaviour
	{		
		protected override void Init ()
		{
			string name = "TaskMap";
			taskObj = new GameObject (name);
			taskObj.AddComponent<TaskMapScript> ();
			taskObj.name = name;

			base.Init ();
		}
	}
}
