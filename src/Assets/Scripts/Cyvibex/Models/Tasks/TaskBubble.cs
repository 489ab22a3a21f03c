/*
 * Reads a bubble task after the base parse. data.bubble supplies the text and the tail's top
 * offset, and data.image.raster is appended to the lesson's raster image path to form imagePath.
 * Each part is skipped when its node is missing or null.
 */
using UnityEngine;
using SimpleJSON;

namespace Cyvibex.Models.Tasks
{
public class TaskBubble : TaskWithResult {

    public string text;

    public override string ThumbnailAlias => "tn_bubble";

    public override void UpdateFromJson(JSONNode obj)
    {
        base.UpdateFromJson(obj);

        var js_data = obj["data"];

        if (js_data != null && !js_data.IsNull)
        {
            var bubble = js_data["bubble"];
            if (bubble != null && !bubble.IsNull)
            {
                text = bubble["text"].Value;

                tailTop = bubble["tail"]["top"].AsFloat;
            }

            var image = js_data["image"];
            if (image != null && !image.IsNull && image["raster"] != null && !image.IsNull) {
                imagePath = lesson.rasterImagesPath + image["raster"].Value;
            }
        }
    }
}
}
