/*
 * Creates an object named "TaskTextMap" carrying the text script and parents it through the base
 * Init.
 */
using UnityEngine;
using Cyvibex.TaskScripts;
using Cyvibex.Models.Tasks;

namespace Cyvibex.TaskBehaviours
{
	public class TaskTextsMapBehaviour 	: TaskBehaviour
	{		
		protected override void Init ()
		{
			taskObj = new GameObject ("TaskTextMap");
			taskObj.AddComponent<TaskTextScript> ();
			taskObj.name = "TaskTextMap";
				
			base.Init ();
		}
	}
}
