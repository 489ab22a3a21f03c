/*
 * Extends the choose-answers parse with the items list of the data section, filling answers and
 * imagesPath as parallel arrays so that index i of each describes the same item.
 */
using SimpleJSON;
using UnityEngine;

namespace Cyvibex.Models.Tasks
{
    public class TaskSort : TaskChooseAnswers
    {
        public string[] answers;
        public string[] imagesPath;

        public override string ThumbnailAlias
        {
            get
            {
                return "tn_sort";
            }
        }

        public override void UpdateFromJson(JSONNode obj)
        {
            base.UpdateFromJson(obj);

            var data = obj["data"];
            if (data != null && !data.IsNull)
            {
                var itemsArr = data["items"];
                if (itemsArr != null && itemsArr.IsArray)
                {
                    answers = new string[itemsArr.AsArray.Count];
                    imagesPath = new string[itemsArr.AsArray.Count];
                    for (int i = 0; i < answers.Length; i++)
                    {
                        answers[i] = Utils.TextUtils.PreprocessText(itemsArr.AsArray[i]["text"].Value);
                        // Each image path is the lesson's raster folder plus the item's raster
                        // name, so the lesson must be assigned before this parse runs.
                        imagesPath[i] = lesson.rasterImagesPath + itemsArr.AsArray[i]["image"]["raster"].Value;
                    }
                }
            }
        }
    }
}
