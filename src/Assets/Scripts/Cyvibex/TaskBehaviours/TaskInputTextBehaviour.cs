/*
 * Views whose string contains "chat" anywhere, matched case-sensitively, get the chat script in
 * input-text mode named "TaskChat"; all others instantiate the input-text prefab. Base Init then
 * parents the result.
 */
using UnityEngine;
using Cyvibex.TaskScripts;
using Cyvibex.Models.Tasks;

namespace Cyvibex.TaskBehaviours
{
	public class TaskInputTextBehaviour : TaskBehaviour
	{
		protected override void Init ()
		{
			if (((TaskInputText) CurrentTask).viewStr.Contains("chat")) {
				taskObj = new GameObject();
				taskObj.AddComponent<TaskChatScript>().chatType = TaskChatScript.ChatType.InputText;
				taskObj.name = "TaskChat";
			} else {
				taskObj = (GameObject)Instantiate (Resources.Load ("Prefabs/Tasks/InputText/TaskInputText"));
				taskObj.name = "TaskInputText";
			}
			
			base.Init ();
		}
	}
}
