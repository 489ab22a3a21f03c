/*
 * Spine event object that reads texture file names, animation names, data and json file names and
 * a reference height from the spine JSON node. Texture, data and json names are prefixed with the
 * lesson's raster image folder, while animation names are kept as given.
 */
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
			JSONNode spine = obj["spine"];
			if (spine != null) {
				JSONNode textures = spine["textures"];
				if (textures.IsArray) {
					// One path per array element, in the JSON order.
					texturePaths = new string[textures.AsArray.Count];
					for (int i = 0; i < textures.AsArray.Count; i++) {
						texturePaths[i] = task.lesson.rasterImagesPath + textures.AsArray[i].Value;
					}
				}
				JSONNode anims = spine["animation_names"];
				if (anims != null && anims.IsArray) {
					animationNames = new string[anims.AsArray.Count];
					for (int i = 0; i < anims.AsArray.Count; i++) {
						animationNames[i] = anims.AsArray [i].Value;
					}
				}
				dataPath = task.lesson.rasterImagesPath + spine["data"].Value;
				jsonPath = task.lesson.rasterImagesPath + spine["json"].Value;
				// referenceHeight falls back to 0 when the key is absent.
				if (spine["reference_height"] != null) {
					referenceHeight = spine["reference_height"].AsInt;
				} else {
					referenceHeight = 0;
				}
			}
		}
	}
}
