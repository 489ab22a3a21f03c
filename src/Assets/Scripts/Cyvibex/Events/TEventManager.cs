/*
 * Runs the handlers a task has registered for a named event. It looks up the event's container in
 * the task's eventHandlers, then walks its handlers in order. Audio objects are played through the
 * sound control once their audio source is delivered to a callback. Spine objects and handlers
 * without an object are only logged.
 */
using Cyvibex.IO;
using Cyvibex.Net;
using Cyvibex.Utils;
using Cyvibex.Models.Tasks;
using Task = Cyvibex.Models.Tasks.Task;

namespace Cyvibex.Events
{
	public class TEventManager
	{
		public static void InvokeEvent (Task task, string eventName) {
			
			if (task.eventHandlers == null) {
				UnityEngine.Debug.LogWarning ("No task handlers found.");
				return;
			}
			// If the lookup gives null, no handler runs and nothing is logged.
			TEventHandlerContainer teHdlCont = (TEventHandlerContainer) task.eventHandlers [eventName];
			if (teHdlCont != null) {
				for (int i = 0; i < teHdlCont.handlers.Length; i++) {
					TEventHandler hdl = teHdlCont.handlers [i];
					if (hdl.tObject != null) {
						if (hdl.tObject.type == "audio") {
							// The type string set by UpdateFromJson decides the cast, so an object
							// whose type is "audio" must really be a TEventObjectAudio.
							TEventObjectAudio tea = (TEventObjectAudio) hdl.tObject;
							Storage.GetAudioSource (tea.audioPath, delegate (StreamingAudioSourceInterop audioSource) {

								if (audioSource != null) {
									UnityEngine.Debug.Log("Within audio callback, trying to play audio clip at path “" + tea.audioPath + "”.");
									// A null audio source is silently skipped; otherwise the clip
									// plays as a sound, looped only for the "looped" parameter.
									CyvibexController.soundControl.PlayAudio (audioSource.clip, hdl.parameters == "looped", AudioControlBase.AudioKind.Sound, 0.8f);
								}

							});
						} else if (hdl.tObject.type == "spine") {
							UnityEngine.Debug.Log ("Spine objects will be supported soon.");
						}
					} else {
						UnityEngine.Debug.LogWarning ("TObject not found.");
					}
				}
			}
		}
	}
}
