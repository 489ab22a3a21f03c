/*
 * Instantiates the key-phrase prefab from the MemorizeKeyVerse folder, names it "TaskKeyPhrase"
 * and parents it through the base Init.
 */
using UnityEngine;
using Cyvibex.TaskScripts;
using Cyvibex.Models.Tasks;

namespace Cyvibex.TaskBehaviours
{
	public class TaskKeyPhraseBehaviour : TaskBehaviour
	{
		protected override void Init ()
		{
			taskObj = (GameObject)Instantiate (Resources.Load ("Prefabs/Tasks/MemorizeKeyVerse/TaskKeyPhrase"));
			taskObj.name = "TaskKeyPhrase";
			
			base.Init ();
		}
	}
}
