/*
 * Adds no members, so this task type behaves exactly as TaskWebViewBehaviour does.
 */
using UnityEngine;
using UnityEngine.Networking;
using Cyvibex.Utils;
using Cyvibex.Models.Tasks;

namespace Cyvibex.TaskBehaviours
{
	public class TaskAudioBehaviour : TaskWebViewBehaviour
	{
	}
}
