using UnityEngine;

namespace Cyvibex.TaskBehaviours
{
	// the lesson's last screen: the lesson's result
	public class TaskFinalScreenBehaviour : TaskBehaviour
	{
		private void Start()
		{
			CyvibexController._LessonNavigation.GoToResults();
		}
	}
}
