/*
 * Adds no members, so this task type behaves exactly as TaskWebViewBehaviour does.
 */
using Cyvibex.TaskScripts;
using Cyvibex.Models.Tasks;
using UnityEngine;

namespace Cyvibex.TaskBehaviours
{
	public class TaskAnimationBehaviour : TaskWebViewBehaviour
	{
	}
}
