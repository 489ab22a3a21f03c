/*
 * Tracks coloring state for a set of images. Each image is a ColorizedImageData entry with an
 * image id and optional colors, SVG and base64 PNG strings, and one paints string is shared by all
 * of them. Gameplay code updates entries through AddImageData and reads them with GetImageData,
 * both matching on imageId by linear search. UpdateFromJson rebuilds the whole list from the
 * "images" array under "result", and ToJson writes it back. isPainted is touched by neither
 * method, so it is not saved.
 */
using System.Collections.Generic;
using Cyvibex.Utils.Configs;
using Cyvibex.Utils;
using SimpleJSON;

namespace Cyvibex.Models.Results
{

    public class TaskColorizeImageResult : TaskResult
    {
        /// <summary>
        /// Each entry points back to this result through its result field, which is set both when
        /// loading and when adding.
        /// </summary>
        public List<ColorizedImageData> colorizedImageData = new List<ColorizedImageData>();
        public string paintColors;

        public TaskColorizeImageResult()
        {
        }

        public TaskColorizeImageResult(int taskId_)
        {
            taskId = taskId_;
        }

        public override void UpdateFromJson(string json)
        {
            base.UpdateFromJson(json);

            JSONNode dataJSON = JSONNode.Parse(json);

            var resultJson = dataJSON["result"];
            // The list is cleared before the "result" check, so loading JSON without a result
            // leaves no images at all.
            colorizedImageData.Clear();
            if (resultJson != null)
            {
                var resultJsonImagesJson = resultJson["images"];
                if (resultJsonImagesJson != null && resultJsonImagesJson.IsArray)
                {
                    for (var i = 0; i < resultJsonImagesJson.AsArray.Count; i++)
                    {
                        // This local shadows the field: this.colorizedImageData is the list, and
                        // the local is the new entry.
                        var colorizedImageData = new ColorizedImageData();
                        this.colorizedImageData.Add(colorizedImageData);
                        colorizedImageData.result = this;

                        // The id is read as a float and truncated to int.
                        colorizedImageData.imageId = (int)resultJsonImagesJson.AsArray[i]["id"].AsFloat;
                        var formats = resultJsonImagesJson.AsArray[i]["formats"];
                        if (formats != null)
                        {
                            // Format keys are optional; an absent one leaves that string of the
                            // entry at its default.
                            if (formats["colors"] != null)
                            {
                                colorizedImageData.colors = formats["colors"].Value;
                            }
                            if (formats["svg"] != null)
                            {
                                colorizedImageData.svg = formats["svg"].Value;
                            }
                            if (formats["png"] != null)
                            {
                                colorizedImageData.base64EncodedPng = formats["png"].Value;
                            }
                        }
                    }
                }
                // paints is replaced only when present, so an older value survives a load that
                // lacks the key.
                if (resultJson["paints"] != null)
                {
                    this.paintColors = resultJson["paints"].Value;
                }
            }
        }

        public override string ToJson()
        {
            JSONNode dataJSON = JSONNode.Parse(base.ToJson());
            var resultJSONNode = dataJSON["result"];
            var imagesJson = new JSONArray();
            // Every entry is written with its id and a formats object, even when all three strings
            // are empty; in that case formats is {}.
            for (int i = 0; i < colorizedImageData.Count; i++)
            {
                JSONNode item = new JSONObject();
                JSONNode formats = new JSONObject();
                item["id"] = colorizedImageData[i].imageId;
                item["formats"] = formats;
                if (!string.IsNullOrEmpty(colorizedImageData[i].colors))
                {
                    formats["colors"] = colorizedImageData[i].colors;
                }
                if (!string.IsNullOrEmpty(colorizedImageData[i].svg))
                {
                    formats["svg"] = colorizedImageData[i].svg;
                }
                if (!string.IsNullOrEmpty(colorizedImageData[i].base64EncodedPng))
                {
                    formats["png"] = colorizedImageData[i].base64EncodedPng;
                }
                imagesJson.Add(item);
            }
            resultJSONNode["images"] = imagesJson;
            if (!string.IsNullOrEmpty(paintColors))
            {
                resultJSONNode["paints"] = paintColors;
            }
            return dataJSON.ToString();
        }

        public void AddImageData(int imageId, string colors, string svg, string png, bool isPainted = false)
        {
            ColorizedImageData imageData = null;
            // The loop does not stop at a match, so with duplicate ids the last one is updated,
            // while GetImageData returns the first.
            for (int i = 0; i < colorizedImageData.Count; i++)
            {
                if (colorizedImageData[i].imageId == imageId)
                {
                    imageData = colorizedImageData[i];
                }
            }
            if (imageData == null)
            {
                imageData = new ColorizedImageData();
                imageData.imageId = imageId;
                imageData.result = this;
                colorizedImageData.Add(imageData);
            }
            // A null argument leaves the stored value untouched, so a caller can update a single
            // format. isPainted, by contrast, is always overwritten and is false when omitted.
            if (colors != null) imageData.colors = colors;
            if (svg != null) imageData.svg = svg;
            if (png != null) imageData.base64EncodedPng = png;
            imageData.isPainted = isPainted;
        }

        public ColorizedImageData GetImageData(int imageId)
        {
            for (var i = 0; i < colorizedImageData.Count; i++)
            {
                if (colorizedImageData[i].imageId == imageId)
                {
                    return colorizedImageData[i];
                }
            }
            return null;
        }

    }
}
