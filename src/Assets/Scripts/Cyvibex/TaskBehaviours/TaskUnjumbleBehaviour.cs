/*
 * Words, Letters and Traffic views instantiate their own prefabs, while Codelock and Jigsaw attach
 * scripts to empty objects; each object is named after its variant and then parented by the base
 * Init.
 */
using Cyvibex.TaskScripts;
using Cyvibex.Models.Tasks;
using UnityEngine;

namespace Cyvibex.TaskBehaviours
{
  public class TaskUnjumbleBehaviour : TaskBehaviour
  {
    protected override void Init()
    {
      TaskUnjumble tu = (TaskUnjumble)CurrentTask;
      if (tu.view == TaskUnjumble.View.Words)
      {
        taskObj = (GameObject)Instantiate(Resources.Load("Prefabs/Tasks/Unjumble/TaskUnjumbleWords"));
        taskObj.name = "TaskUnjumbleWords";
      }
      else if (tu.view == TaskUnjumble.View.Letters)
      {
        taskObj = (GameObject)Instantiate(Resources.Load("Prefabs/Tasks/Unjumble/TaskUnjumbleLetters"));
        taskObj.name = "TaskUnjumbleLetters";
      }
      else if (tu.view == TaskUnjumble.View.Traffic)
      {
        // Traffic uses its own letters prefab, separate from the plain Letters one.
        taskObj = (GameObject)Instantiate(Resources.Load("Prefabs/Tasks/Unjumble/TaskUnjumbleLettersTraffic"));
        taskObj.name = "TaskUnjumbleLettersTraffic";
      }
      else if (tu.view == TaskUnjumble.View.Codelock)
      {
        taskObj = new GameObject();
        taskObj.AddComponent<TaskUnjumbleCodelockScript> ();
            taskObj.name = "TaskUnjumbleCodeLock";
      }
      else if (tu.view == TaskUnjumble.View.Jigsaw)
      {
        taskObj = new GameObject();
        taskObj.AddComponent<TaskUnjumbleJigsawScript>();
        taskObj.name = "TaskUnjumbleJigsaw";
      }
      else
      {
        // Any view not listed above falls back to the Letters prefab, so it is built and named the
        // same as the Letters view.
        taskObj = (GameObject)Instantiate(Resources.Load("Prefabs/Tasks/Unjumble/TaskUnjumbleLetters"));
        taskObj.name = "TaskUnjumbleLetters";
      }
      base.Init();
    }
  }
}
