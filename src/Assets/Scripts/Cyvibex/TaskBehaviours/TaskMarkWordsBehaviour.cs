/*
 * The Colorize view attaches the colorize script to an empty object and keeps its default name;
 * other views instantiate the mark-words prefab named "TaskMarkWords". Base Init parents either.
 */
using UnityEngine;
using Cyvibex.TaskScripts;
using Cyvibex.Models.Tasks;

namespace Cyvibex.TaskBehaviours
{
	public class TaskMarkWordsBehaviour : TaskBehaviour
	{
		protected override void Init ()
		{
			if (((TaskMarkWords) CurrentTask).view == TaskMarkWords.View.Colorize) {
				taskObj = new GameObject ();
				taskObj.AddComponent<TaskMarkWordsColorizeScript> ();
			} else {
				taskObj = (GameObject)Instantiate (Resources.Load ("Prefabs/Tasks/MarkWords/TaskMarkWords"));
				taskObj.name = "TaskMarkWords";
			}
			
			base.Init ();
		}
	}
}
