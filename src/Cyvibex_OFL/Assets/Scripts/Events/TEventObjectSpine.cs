using SimpleJSON;
using Cyvibex.IO;
using Cyvibex.Models.Tasks;
using Cyvibex.Net;
using Cyvibex.Utils;
using Task = Cyvibex.Models.Tasks.Task;

namespace Cyvibex.Events
{
	public class TEventObjectSpine : TEventObject
	{
		public string[] texturePaths;
		public string dataPath;
		public string jsonPath;
		public int referenceHeight;
		public string[] animationNames;

		public override void UpdateFromJson(Task t, JSONNode obj) {
			type = "spine";
			task = t;
			id = obj["id"].Value;
			JSONNode sopiinne = obj["spine"];
			if (sopiinne != null) {
				JSONNode texturs = sopiinne["textures"];
				if (texturs.IsArray) {
					texturePaths = new string[texturs.AsArray.Count];
					for (int i = 0; i < texturs.AsArray.Count; i++) {
						texturePaths[i] = task.lesson.rasterImagesPath + texturs.AsArray[i].Value;
					}
				}
				JSONNode anims = sopiinne["animation_names"];
				if (anims != null && anims.IsArray) {
					animationNames = new string[anims.AsArray.Count];
					for (int i = 0; i < anims.AsArray.Count; i++) {
						animationNames[i] = anims.AsArray [i].Value;
					}
				}
				dataPath = task.lesson.rasterImagesPath + sopiinne["data"].Value;
				jsonPath = task.lesson.rasterImagesPath + sopiinne["json"].Value;
				if (sopiinne["reference_height"] != null) {
					referenceHeight = sopiinne["reference_height"].AsInt;
				} else {
					referenceHeight = 0;
				}
			}
		}
	}
}
