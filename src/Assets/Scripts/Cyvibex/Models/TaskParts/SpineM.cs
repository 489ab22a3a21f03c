/*
 * Reads a Spine asset description from JSON: name, data and json strings copied as given, plus
 * animation names and texture file paths. The texture paths are prefixed with the lesson's raster
 * image folder, reached through the task set first.
 */
using Cyvibex.Models.Tasks;
using SimpleJSON;

namespace Cyvibex.Models.TaskParts
{
    public class SpineM : TaskPart
    {
        public string name;
        public string data;
        public string sjson;
        public string[] animation_names;
        public string[] atlasPaths;

        public SpineM()
        {

        }

        /// <summary>
        /// data and sjson are stored without a prefix, unlike atlasPaths, which get
        /// rasterImagesPath prepended.
        /// </summary>
        public SpineM(TaskImage t, JSONNode obj)
        {
            task = t;
            name = obj["name"].Value;
            data = obj["data"].Value;
            sjson = obj["json"].Value;

            JSONNode animationNamesJArray = obj["animation_names"];
            // Either array stays null when its key is absent or not an array; an empty JSON array
            // gives a zero-length array.
            if (animationNamesJArray != null && animationNamesJArray.IsArray)
            {
                animation_names = new string[animationNamesJArray.AsArray.Count];
                for (int i = 0; i < animationNamesJArray.AsArray.Count; ++i)
                {
                    animation_names[i] = animationNamesJArray.AsArray[i].Value;
                }
            }

            JSONNode texturesJArray = obj["textures"];
            if (texturesJArray != null && texturesJArray.IsArray)
            {
                atlasPaths = new string[texturesJArray.AsArray.Count];
                for (int i = 0; i < texturesJArray.AsArray.Count; ++i)
                {
                    atlasPaths[i] = task.lesson.rasterImagesPath + texturesJArray.AsArray[i].Value;
                }
            }
        }
    }
}
