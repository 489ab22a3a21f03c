/*
 * Audio event object that reads its id and title from JSON and picks the audio file for the
 * current platform's format, prefixing it with the lesson's audio folder.
 */
using SimpleJSON;

using Cyvibex.IO;
using Cyvibex.Models.Tasks;
using Cyvibex.Net;
using Cyvibex.Utils;

using Task = Cyvibex.Models.Tasks.Task;

namespace Cyvibex.Events
{
	public class TEventObjectAudio : TEventObject
	{
		public string audioPath;
		public string audioName;
		public string title;

		public override void UpdateFromJson(Task t, JSONNode obj) {
			type = "audio";
			task = t;
			id = obj["id"].Value;
			title = obj["title"].Value;
			JSONNode audio = obj["audio"];
			if (audio != null && !audio.IsNull) {
				string fe = CommonUtils.GetAudioFormatExtension ();
				// The audio node is keyed by format extension; with no entry for this extension,
				// audioName and audioPath keep their previous values.
				JSONNode tipoAudio = audio [fe];
				if (tipoAudio != null && !tipoAudio.IsNull) {
					audioName = tipoAudio.Value;
					audioPath = task.lesson.audiosPath + tipoAudio.Value;
				}
			}
		}
	}
}
