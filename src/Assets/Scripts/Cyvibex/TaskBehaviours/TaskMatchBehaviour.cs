/*
 * The view is a plain string: "stickers", "puzzle" and "images" load the stickers prefab, any
 * other value loads the default one, and both are named "TaskMatch" before base Init.
 */
using UnityEngine;
using Cyvibex.TaskScripts;
using Cyvibex.Models.Tasks;

namespace Cyvibex.TaskBehaviours
{
	public class TaskMatchBehaviour : TaskBehaviour
	{
		protected override void Init ()
		{
			TaskMatch tm = (TaskMatch) CurrentTask;
			
			if ((tm.view == "stickers") || (tm.view == "puzzle") || (tm.view == "images"))
				taskObj = (GameObject) Instantiate (Resources.Load ("Prefabs/Tasks/Match/TaskMatchStickers"));
			else
				taskObj = (GameObject) Instantiate (Resources.Load ("Prefabs/Tasks/Match/TaskMatchDefault"));
			
			taskObj.name = "TaskMatch";
			
			base.Init ();
		}
	}
}
