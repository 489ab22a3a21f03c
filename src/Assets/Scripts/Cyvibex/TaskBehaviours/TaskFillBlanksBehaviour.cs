/*
 * A task flagged as a text reader gets the text-reader script on an empty object; otherwise the
 * fill-blanks prefab is instantiated; base Init then parents either one.
 */
using UnityEngine;
using Cyvibex.TaskScripts;
using Cyvibex.Models.Tasks;

namespace Cyvibex.TaskBehaviours
{
	public class TaskFillBlanksBehaviour : TaskBehaviour
	{
		protected override void Init ()
		{
			if (((TaskFillBlanks) CurrentTask).textReader) {
				taskObj = new GameObject("TaskTextReader");
				taskObj.AddComponent<TaskTextReaderScript>();
			} else {
				taskObj = (GameObject)Instantiate (Resources.Load ("Prefabs/Tasks/FillBlanks/TaskFillBlanks"));
				taskObj.name = "TaskFillBlanks";
			}
			
			base.Init ();
		}
	}
}
