/*
 * Creates an object named "TaskVideo" with the video script and hands it to the base Init for
 * parenting.
 */
using UnityEngine;
using Cyvibex.TaskScripts;
using Cyvibex.Models.Tasks;

namespace Cyvibex.TaskBehaviours
{
  public class TaskVideoBehaviour : TaskBehaviour
  {		
    protected override void Init ()
      {
        taskObj = new GameObject ("TaskVideo");
        taskObj.AddComponent<TaskVideoScript> ();
        taskObj.name = "TaskVideo";

        base.Init ();
      }
    }
  }
