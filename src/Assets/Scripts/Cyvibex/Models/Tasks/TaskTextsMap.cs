/*
 * Parses a texts-map task from the data section: the text, an animated flag, an image path and
 * size, and one phrasesData entry per phrase. Image, size and phrases are read only when data has
 * a view key. The settings that make the answer always correct with no stars are applied whenever
 * data is non-null.
 */
using SimpleJSON;
using UnityEngine;

namespace Cyvibex.Models.Tasks
{
    public class TaskTextsMap : TaskWithResult
    {
        public string text;
        public bool isAnimated;
        public string bg_imagePath;
        public Vector2 Size;
        public TaskParts.phrasesData[] phData;
        public override void UpdateFromJson(JSONNode obj)
        {
            base.UpdateFromJson(obj);

            var data = obj["data"];
            if (data != null)
            {
                if (data["text"] != null && !data["text"].IsNull)
                {
                    text = Utils.TextUtils.PreprocessText(data["text"].Value);
                }
                if (data["view"] != null)
                {
                    // Any view value other than "animated" leaves isAnimated unchanged.
                    if (data["view"].Value == "animated")
                    {
                        isAnimated = true;
                    }
                    // The size comes from task_image when that node exists, otherwise from
                    // background_image.background.size; the image path is only ever taken from
                    // task_image.
                    var taskImage = data["task_image"];
                    if (taskImage != null)
                    {
                        if (taskImage["image"]["raster"] != null)
                        {
                            imagePath = lesson.rasterImagesPath + taskImage["image"]["raster"].Value;
                        }
                        if (taskImage["size"] != null)
                        {
                            Size = new Vector2(taskImage["size"]["width"].AsFloat, taskImage["size"]["height"].AsFloat);
                        }
                    }
                    else if (data["background_image"] !=null)
                    {
                        var backgr = data["background_image"]["background"]["size"];
                        Size = new Vector2(backgr["width"].AsFloat, backgr["height"].AsFloat);
                    }

                    var phrasesArr = data["phrases"];
                    if (phrasesArr != null && phrasesArr.IsArray)
                    {
                        // Builds one phrasesData per phrase, each from its own JSON node, in array
                        // order.
                        phData = new TaskParts.phrasesData[phrasesArr.AsArray.Count];
                        for (int i = 0; i < phrasesArr.AsArray.Count; i++)
                        {
                            phData[i] = new TaskParts.phrasesData(phrasesArr.AsArray[i]);
                        }
                    }
                }
                isAnswersItemAlwaysCorrect = true;
                AnswerStarsCount = 0;
            }
        }
    }
}
