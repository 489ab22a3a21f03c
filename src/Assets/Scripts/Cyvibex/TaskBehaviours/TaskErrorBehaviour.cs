/*
 * Instantiates the error prefab in Start, not Init, parenting it directly and skipping base Init's
 * position reset.
 */
using UnityEngine;
using Cyvibex.TaskScripts;
using Cyvibex.Models.Tasks;

namespace Cyvibex.TaskBehaviours
{
	public class TaskErrorBehaviour : TaskBehaviour {
		
		private void Start()
		{
			taskObj = (GameObject) Instantiate (Resources.Load ("Prefabs/Tasks/Error/TaskError"));
			taskObj.name = "TaskError";
			taskObj.transform.parent = transform;
		}
	}
}
