/*
 * Parses an image task. The raster path from data.image.raster is prefixed with the lesson's
 * raster folder, and each entry of data.spines contributes the SpineM built from its nested spine
 * object. When data.spines is absent, a warning names the task and Spines stays unset.
 */
using System;
using Cyvibex.Models.TaskParts;
using Cyvibex.Utils;

namespace Cyvibex.Models.Tasks
{
    using JSONClass = SimpleJSON.JSONNode;

    /// <summary>
    /// Type: 0001
    /// </summary>
    [Serializable]
    public class TaskImage : TaskWithResult
    {
        /// <summary>
        /// Set of correct spines.
        /// </summary>
        public SpineM[] Spines;

        public override void UpdateFromJson(JSONClass obj)
        {  
            base.UpdateFromJson(obj);

            JSONClass dataObj = obj["data"];
            if ((dataObj != null) && !dataObj.IsNull)
            {
                string imgPath = dataObj["image"]["raster"].Value;
                if (!string.IsNullOrEmpty(imgPath))
                {
                    // An empty raster path leaves imagePath at whatever value it already had.
                    this.imagePath = lesson.rasterImagesPath + imgPath;
                }
                JSONClass spines = dataObj["spines"];
                if ((spines == null) || spines.IsNull)
                {
                    UnityEngine.Debug.LogWarning("No Spines found for task #" + Convert.ToString(taskId) + ", quitting.");
                    return;
                }
                
                Spines = new SpineM[spines.AsArray.Count];
                for (int i = 0; i < spines.AsArray.Count; i++)
                {
                    // Only the nested spine object of each entry is passed on.
                    Spines[i] = new SpineM(this, spines.AsArray[i]["spine"]);
                }
            }
        }
    }
}
