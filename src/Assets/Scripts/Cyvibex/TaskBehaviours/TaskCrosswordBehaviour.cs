/*
 * Instantiates the crossword prefab as the task object, names it "TaskCrossword" and lets the base
 * Init parent it.
 */
using UnityEngine;
using Cyvibex.TaskScripts;
using Cyvibex.Models.Tasks;

namespace Cyvibex.TaskBehaviours
{
	public class TaskCrosswordBehaviour : TaskBehaviour
	{		
		protected override void Init ()
		{
			taskObj = (GameObject) Instantiate (Resources.Load ("Prefabs/Tasks/Crossword/TaskCrossword"));
			taskObj.name = "TaskCrossword";
				
			base.Init ();
		}
	}
}
