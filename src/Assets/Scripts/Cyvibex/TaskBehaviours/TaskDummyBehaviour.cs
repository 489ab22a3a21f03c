/*
 * Creates an empty object named "TaskDummy" carrying the dummy task script, then parents it
 * through the base Init.
 */
using Cyvibex.TaskScripts;
using Cyvibex.Models.Tasks;
using UnityEngine;

namespace Cyvibex.TaskBehaviours
{
	public class TaskDummyBehaviour : TaskBehaviour
	{
		protected override void Init()
		{
			taskObj = new GameObject("TaskDummy");
			taskObj.AddComponent<TaskDummyScript>();
			taskObj.name = "TaskDummy";
			
			base.Init();
		}
	}
}
