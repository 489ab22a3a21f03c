/*
 * Instantiates the image task prefab, names it "TaskImage" and passes it to the base Init for
 * parenting.
 */
using UnityEngine;
using Cyvibex.TaskScripts;
using Cyvibex.Models.Tasks;

namespace Cyvibex.TaskBehaviours
{
	public class TaskImageBehaviour : TaskBehaviour
	{
		protected override void Init ()
		{
			taskObj = (GameObject) Instantiate (Resources.Load ("Prefabs/Tasks/Image/TaskImage"));
			taskObj.name = "TaskImage";
			
			base.Init ();
		}
	}
}
