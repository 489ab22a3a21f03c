using Cyvibex.Models.Tasks;
using Cyvibex.Utils;
using SimpleJSON;

namespace Cyvibex.Models.TaskParts
{
    /// <summary>
    /// Holds one colorable picture read from JSON: id, optional title and text, vector and raster
    /// paths prefixed with the lesson's directories, and a voice-over path for the platform's audio
    /// format.
    /// </summary>
    public class ColorableImage : TaskPart
    {
        public int imageId;
        public string title;
        public string text;
        public string vectorImagePath;
        public string rasterImagePath;
        public string voiceoverAudioPath;

        public ColorableImage() { }

        public ColorableImage(Task t, JSONNode obj)
        {
            task = t;
            // Read as a float and truncated to an int.
            imageId = (int)obj["id"].AsFloat;

            if (obj["title"] != null)
            {
                title = obj["title"].Value;
            }

            if (obj["text"] != null)
            {
                text = TextUtils.PreprocessText(obj["text"].Value);
            }

            JSONNode imgObject = obj["image"];
            // Each path is set only when its node converts to true; otherwise it stays null.
            if ((bool)imgObject["vector"])
            {
                vectorImagePath = task.lesson.vectorImagesPath + imgObject["vector"].Value;
            }
            if ((bool)imgObject["raster"])
            {
                rasterImagePath = task.lesson.rasterImagesPath + imgObject["raster"].Value;
            }
            
            string audioFormat = CommonUtils.GetAudioFormatExtension();
            JSONNode voiceOverObject = obj["voiceover"];
            if (voiceOverObject != null && !voiceOverObject.IsNull) {
                // The voice-over path is set only when the voiceover object and its entry for the
                // current format both exist and are not JSON null.
                if (voiceOverObject[audioFormat] != null && !voiceOverObject[audioFormat].IsNull) {
                    voiceoverAudioPath = task.lesson.audiosPath + voiceOverObject[audioFormat].Value;
                }
            }
        }
    }
}
