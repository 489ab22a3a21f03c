/*
 * Describes one Spine animation for a task: texture, data and json paths prefixed with the
 * lesson's raster image folder, plus the animation names. It also holds a reference height and an
 * optional list of AnimTS timing entries. Fields such as id and imageSize are not set here;
 * storyImage assigns them after construction.
 */
using Cyvibex.Models.Tasks;
using SimpleJSON;
using UnityEngine;

namespace Cyvibex.Models.TaskParts
{
    public class prSpine : TaskPart
    {
        public int id;
        /// <summary>
        /// Stays -1 unless a caller assigns it, since the constructor never writes it.
        /// </summary>
        public int idImage = -1;
        public string key;
        public string[] texturePaths;
        public string dataPath;
        public string jsonPath;
        public int referenceHeight;
        public Vector2 imageSize;
        public string[] animationNames;
        public string animationOnIdle;
        public string animationOnTap;
        public AnimTS[] animTS;
        public bool AllInOne;

        public prSpine()
        {

        }

        /// <summary>
        /// The task is assigned first because every path below reads task.lesson.rasterImagesPath.
        /// </summary>
        public prSpine(Task t, JSONNode spineObj, JSONNode animTsObj = null)
        {
            task = t;

            JSONNode texturesJArray = spineObj["textures"];
            if (texturesJArray != null && texturesJArray.IsArray)
            {
                texturePaths = new string[texturesJArray.AsArray.Count];
                for (int i = 0; i < texturesJArray.AsArray.Count; ++i)
                {
                    texturePaths[i] = task.lesson.rasterImagesPath + texturesJArray.AsArray[i].Value;
                }
            }

            JSONNode animationNamesJArray = spineObj["animation_names"];
            if (animationNamesJArray != null && animationNamesJArray.IsArray)
            {
                animationNames = new string[animationNamesJArray.AsArray.Count];

                for (int i = 0; i < animationNamesJArray.AsArray.Count; ++i)
                {
                    animationNames[i] = animationNamesJArray.AsArray[i].Value;
                }
            }

            JSONNode dataSpineObj = spineObj["data"];
            // A missing data or json key logs a warning and leaves that path null instead of
            // throwing.
            if (dataSpineObj != null)
            {
                dataPath = task.lesson.rasterImagesPath + dataSpineObj.Value;
            }
            else
            {
                Debug.LogWarning("dataSpineObj = NULL !!!");
            }

            JSONNode jsonSpineObj = spineObj["json"];
            if (jsonSpineObj != null)
            {
                jsonPath = task.lesson.rasterImagesPath + jsonSpineObj.Value;
            }
            else
            {
                Debug.LogWarning("jsonSpineObj = NULL !!!");
            }

            if (spineObj["reference_height"] != null)
            {
                // reference_height is read as a float and truncated, so 512.9 gives 512; an absent
                // key gives 0.
                referenceHeight = (int)spineObj["reference_height"].AsFloat;
            }
            else
            {
                referenceHeight = 0;
            }

            // animTS stays null unless a timestamps array is passed; each element is parsed by its
            // own AnimTS.
            if (animTsObj != null && animTsObj.IsArray)
            {
                animTS = new AnimTS[animTsObj.AsArray.Count];
                for (int i = 0; i < animTS.Length; ++i)
                {
                    animTS[i] = new AnimTS(animTsObj.AsArray[i]);
                }
            }
        }
    }
}
