/*
 * The Smileys view loads the choose-style classify prefab named "TaskClassifyChoose"; any other
 * view loads the standard prefab named "TaskClassify"; base Init then parents it.
 */
using UnityEngine;
using Cyvibex.TaskScripts;
using Cyvibex.Models.Tasks;

namespace Cyvibex.TaskBehaviours
{
  public class TaskClassifyBehaviour : TaskBehaviour
	{		
		protected override void Init ()
		{
			if (((TaskClassify) CurrentTask).view == TaskClassify.View.Smileys) {
				taskObj = (GameObject) Instantiate (Resources.Load ("Prefabs/Tasks/Classify/TaskClassifyChoose"));
				taskObj.name = "TaskClassifyChoose";
			} else {
				taskObj = (GameObject) Instantiate (Resources.Load ("Prefabs/Tasks/Classify/TaskClassify"));
				taskObj.name = "TaskClassify";
			}
			base.Init ();
		}
	}
}
