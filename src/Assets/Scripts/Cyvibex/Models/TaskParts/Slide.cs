/*
 * Builds one slide from a JSON node. The text is run through TextUtils.PreprocessText, the fit
 * mode is optional, and a timestamp is read. The image path is prefixed with the owning lesson's
 * raster image folder.
 */
using Cyvibex.Utils;
using Cyvibex.Models.Tasks;
using SimpleJSON;

namespace Cyvibex.Models.TaskParts
{
    public class Slide : TaskPart
    {
        public string text;
        public string imagePath;
        public float timestamp;

        public SunTextBase.TextFitMode fitMode;

        public Slide()
        {
        }

        /// <summary>
        /// The task must be set before the image is read, because imagePath is built from
        /// task.lesson.rasterImagesPath.
        /// </summary>
        public Slide(Task t, JSONNode obj)
        {
            task = t;
            if(obj["text"] != null && !obj["text"].IsNull)
            {
                text = TextUtils.PreprocessText(obj["text"].Value);
            }
            else
            {
                text = "";
            }

            // Only the exact string "fit_each_line" switches the mode; any other value leaves
            // fitMode at the enum's default.
            if (obj["fit_mode"].IsString && obj["fit_mode"].Value == "fit_each_line")
            {
                fitMode = SunTextBase.TextFitMode.FitEachLine;
            }

            if (obj["timestamp"] != null && obj["timestamp"].IsNumber)
            {
                timestamp = obj["timestamp"].AsFloat;
            }
            else
            {
                // -1 is stored when the timestamp is missing or not numeric, while a real
                // timestamp of 0 keeps its value.
                timestamp = -1;
            }
            JSONNode imgObj = obj["image"];
            // imagePath stays null unless image.raster is a string; e.g. raster "a.png" with
            // folder "L1/" gives "L1/a.png".
            if (imgObj != null && !imgObj.IsNull && imgObj["raster"] != null && imgObj["raster"].IsString)
            {
                imagePath = task.lesson.rasterImagesPath + imgObj["raster"].Value;
            }
        }
    }
}
