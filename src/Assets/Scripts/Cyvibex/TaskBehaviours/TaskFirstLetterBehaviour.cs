/*
 * Instantiates the first-letter prefab, names it "TaskFirstLetter" and passes it to the base Init
 * for parenting.
 */
using UnityEngine;
using Cyvibex.TaskScripts;
using Cyvibex.Models.Tasks;

namespace Cyvibex.TaskBehaviours
{
	public class TaskFirstLetterBehaviour : TaskBehaviour
	{		
		protected override void Init()
		{
			taskObj = (GameObject) Instantiate (Resources.Load ("Prefabs/Tasks/FirstLetter/TaskFirstLetter"));
            taskObj.name = "TaskFirstLetter";
				
			base.Init();
		}
	}
}
