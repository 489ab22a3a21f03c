/*
 * Creates an object named "TaskMiniGame" with the mini-game script and parents it through the base
 * Init.
 */
using UnityEngine;
using Cyvibex.TaskScripts;
using Cyvibex.Models.Tasks;

namespace Cyvibex.TaskBehaviours
{
	public class TaskMiniGameBehaviour : TaskBehaviour
	{		
		protected override void Init ()
		{
			taskObj = new GameObject ("TaskMiniGame");
			taskObj.AddComponent<TaskMiniGameScript> ();
			taskObj.name = "TaskMiniGame";
				
			base.Init ();
		}
	}
}
