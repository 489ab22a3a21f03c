/*
 * Loads the bubble task prefab, instantiates it as the task object named "TaskBubble" and hands it
 * to the base Init for parenting.
 */
using Cyvibex.TaskScripts;
using Cyvibex.Models.Tasks;
using UnityEngine;

namespace Cyvibex.TaskBehaviours
{
	public class TaskBubbleBehaviour : TaskBehaviour
	{
		protected override void Init()
		{
			taskObj = (GameObject) Instantiate(Resources.Load("Prefabs/Tasks/Bubble/TaskBubble"));
			taskObj.name = "TaskBubble";
			
			base.Init();
		}
	}
}
