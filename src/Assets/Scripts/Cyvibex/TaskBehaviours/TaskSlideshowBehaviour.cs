/*
 * Instantiates the slideshow prefab, names it "TaskSlideshow" and lets the base Init attach it
 * under this behaviour.
 */
using UnityEngine;
using Cyvibex.TaskScripts;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Models.Tasks;

namespace Cyvibex.TaskBehaviours
{
	public class TaskSlideshowBehaviour : TaskBehaviour
	{		
		protected override void Init()
		{
			taskObj = (GameObject) Instantiate (Resources.Load ("Prefabs/Tasks/Slideshow/TaskSlideshow"));
			taskObj.name = "TaskSlideshow";
				
			base.Init();
		}
	}
}
