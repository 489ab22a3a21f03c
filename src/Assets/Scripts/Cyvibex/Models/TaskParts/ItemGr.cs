using Cyvibex.Models.Tasks;
using Cyvibex.Utils;
using UnityEngine;
using SimpleJSON;

namespace Cyvibex.Models.TaskParts
{
    /// <summary>
    /// Holds an item group read from JSON: an array of items with text, background color and image,
    /// plus a position, a title, a group image, a background image and an optional spine animation
    /// built by prSpine. Only the group's raster image gets the lesson raster directory prefix;
    /// item images and the background image are stored as given.
    /// </summary>
    public class itemGroup : TaskPart
    {
        public struct Items
        {
            public string text;
            public string colorBg;
            public string imagePath;
            public string audioPath;
        }
        /// <summary>
        /// Stays null when the JSON has no items array.
        /// </summary>
        public Items[] items; // (may be null)

        public int position;
        public string imagePath = "";
        public string imageBgPath = "";
        public string title; // (may be null)
        public prSpine storySpine = null;

        public itemGroup() { }

        public itemGroup(Task t, JSONNode obj)
        {
            task = t;
             
            JSONNode arrItems = obj["items"];
            if (arrItems != null && arrItems.IsArray)
            {
                items = new Items[arrItems.AsArray.Count];
                for (int i = 0; i < items.Length; i++)
                {
                    string textTmp = arrItems.AsArray[i]["text"].Value;
                    // Items is a struct array, so assigning through items[i] changes the stored
                    // element in place.
                    items[i].text = textTmp == null ? string.Empty : TextUtils.PreprocessText(textTmp);
                    if (arrItems.AsArray[i]["bg_color"] != null)
                    {
                        items[i].colorBg = arrItems.AsArray[i]["bg_color"].Value;
                    }

                    string tmp = arrItems.AsArray[i]["image"].Value;
                    if (!string.IsNullOrEmpty(tmp))
                    {
                        // Stored as given, without the lesson prefix that the group image gets.
                        items[i].imagePath = tmp;
                    }
                }
            }

            position = obj["position"].AsInt;

            title = TextUtils.PreprocessText(obj["title"].Value);

            // A literal "null" title becomes empty; the check runs after preprocessing.
            if (title == "null")
            {
                title = string.Empty;
            }

            JSONNode img = obj["image"];
            if (!img.IsNull)
            {
                string imgTmp = img["raster"].Value;
                if (!string.IsNullOrEmpty(imgTmp))
                {
                     imagePath = task.lesson.rasterImagesPath + imgTmp;
                }

                // Stored without a directory prefix.
                imageBgPath = img["bg_raster"].Value;


                // story
                JSONNode storyImage = img["spine"];
                if (storyImage != null)
                {
                    // Built from the task and the spine node, with null as the third argument.
                    storySpine = new prSpine(t, storyImage, null);
                }

            }
        }
    }
}
