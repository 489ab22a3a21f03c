/*
 * Always creates an empty task object, then attaches the script its view calls for: FindWords and
 * FindWordsAngled share one script, RevealText uses the reveal script, and Chat uses the chat
 * script in find-words mode. The base Init then parents the object.
 */
using UnityEngine;
using Cyvibex.TaskScripts;
using Cyvibex.TaskScripts.RevealText;
using Cyvibex.Models.Tasks;

namespace Cyvibex.TaskBehaviours
{
  public class TaskFindWordsBehaviour : TaskBehaviour
  {
    protected override void Init()
    {
      TaskFindWords tfw = (TaskFindWords) CurrentTask;      
      taskObj = new GameObject();

      switch (tfw.view) {
        case TaskFindWords.View.FindWords:
        case TaskFindWords.View.FindWordsAngled:
          taskObj.AddComponent<TaskFindWordsScript> ();
          taskObj.name = "TaskFindWords";
			break;
		case TaskFindWords.View.RevealText:
          taskObj.AddComponent<TaskRevealTextScript> ();
          taskObj.name = "TaskRevealText";
			break;
        case TaskFindWords.View.Chat:
          TaskChatScript tc = taskObj.AddComponent<TaskChatScript> ();
          tc.chatType = TaskChatScript.ChatType.FindWords;
          taskObj.name = "TaskFindWords_Chat";
        break;
      }
      base.Init();
    }
  }
}
