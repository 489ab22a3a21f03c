/*
 * Seabattle, FollowArrows and Phrase views each attach their own script to an empty object, and
 * every other view falls to the default branch with the general memorize script. All get the name
 * "TaskMemorizeKeyVerse" before the base Init parents them.
 */
using UnityEngine;
using Cyvibex.TaskScripts;
using Cyvibex.Models.Tasks;

namespace Cyvibex.TaskBehaviours
{
	public class TaskMemorizeKeyVerseBehaviour : TaskBehaviour
	{		
		protected override void Init()
		{
			switch (((TaskMemorizeKeyVerse)CurrentTask).view) {
				default:
					taskObj = new GameObject();
					taskObj.AddComponent<TaskMemorizeKeyVerseScript>();
					break;
				case TaskMemorizeKeyVerse.View.Seabattle:
					taskObj = new GameObject();
					taskObj.AddComponent<TaskSeaBattleScript>();
					break;
				case TaskMemorizeKeyVerse.View.FollowArrows:
					taskObj = new GameObject();
					taskObj.AddComponent<TaskMemorizeKeyVerseArrowScript>();
					break;
				case TaskMemorizeKeyVerse.View.Phrase:
					taskObj = new GameObject();
					taskObj.AddComponent<TaskMemorizeKeyVersePhraseScript>();
					break;
			}
			taskObj.name = "TaskMemorizeKeyVerse";
			
			base.Init();
		}
	}
}
