/*
 * Instantiates the sort prefab, names it "TaskSort" and lets the base Init parent it.
 */
using UnityEngine;
using Cyvibex.TaskScripts;
using Cyvibex.Models.Tasks;

namespace Cyvibex.TaskBehaviours
{
	public class TaskSortBehaviour : TaskBehaviour
	{		
		protected override void Init ()
		{
			taskObj = (GameObject) Instantiate (Resources.Load ("Prefabs/Tasks/Sort/TaskSort"));
			taskObj.name = "TaskSort";
				
			base.Init ();
		}
	}
}
