/*
 * The Default view instantiates the colorize prefab, named "TaskColorizeImages"; ByDots attaches
 * the dot-drawing script to an empty object named "TaskDrawByDots". The chosen object is then
 * parented by the base Init.
 */
using UnityEngine;
using Cyvibex.TaskScripts;
using Cyvibex.Models.Tasks;
using Cyvibex.Handlers;

namespace Cyvibex.TaskBehaviours
{
	public class TaskColorizeImageBehaviour : TaskBehaviour
	{		
		protected override void Init()
		{
			
			TaskColorizeImage tci = (TaskColorizeImage) CurrentTask;
			if (tci.view == TaskColorizeImage.View.Default) {
				taskObj = (GameObject) Instantiate (Resources.Load ("Prefabs/Tasks/ColorizeImage/TaskColorizeImage"));
				taskObj.name = "TaskColorizeImages";
			} else if (tci.view == TaskColorizeImage.View.ByDots) {
				taskObj = new GameObject ();
				taskObj.AddComponent<TaskDrawByDotsScript> ();
				taskObj.name = "TaskDrawByDots";
			}
			
			base.Init();
		}
	}
}
