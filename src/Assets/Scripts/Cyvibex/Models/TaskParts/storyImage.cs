/*
 * Parses a story scene object from JSON: identifiers, text content and colours, size and position,
 * and the linked bounding box and animation. It also reads click and drag flags, visibility
 * entries, an optional animated Spine and a raster image path. Colour keys that are absent keep
 * the hex defaults set first. Several fields fall back on one another: animName is derived from
 * the bounding box name, and animSpineId from bboxSpineId.
 */
using Cyvibex.Models.Tasks;
using Cyvibex.Utils;
using SimpleJSON;
using UnityEngine;

namespace Cyvibex.Models.TaskParts
{
    public class storyImage : TaskPart
    {
        public string id;
        public Vector2 size;
        public string key;
        public Vector3 position;
        public prSpine storySpine;
        public objVisibility[] objVisibilites;
        public string bboxName;
        public string animName;
        public int animTrackIdx;
        public int bboxSpineId = -1;
        public int animSpineId = -1;
        public string imagePath;
        public string data;
        public string[] dataArr;
        public string textContent;
        public string textColorHex;
        public string textPhCorrectHex;
        public string textPhIncorrectHex;
        public string textPhHighlightHex;
        public string textBubbleColorHex;
        public bool textInput;

        /// <summary>
        /// isSelected is never set by the constructor, while isVisible starts true.
        /// </summary>
        public bool isClickable, isDraggable, isSelected;
        public bool isVisible = true;

        public storyImage()
        {

        }

        public storyImage(Task t, JSONNode obj)
        {
            task = t;
            id = obj["id"].Value;
            key = obj["key"].Value;
            data = obj["data"].Value;

            //Set defaults for text fields
            textColorHex = "#000000ff";
            textPhCorrectHex = "#ffffff55";
            textPhIncorrectHex = "#777777dd";
            textBubbleColorHex = "#ffffff00";
            textPhHighlightHex = "#00000000";

            // Each colour key overrides its default only when it holds a string; a number or null
            // leaves the default in place.
            JSONNode textObj = obj["text"];
            if (textObj != null)
            {
                if (textObj["content"].IsString)
                {
                    textContent = TextUtils.PreprocessText(textObj["content"].Value);
                }
                if (textObj["color"].IsString)
                {
                    textColorHex = textObj["color"].Value;
                }
                if (textObj["bg_color"].IsString)
                {
                    textPhCorrectHex = textObj["bg_color"].Value;
                }
                if (textObj["effect_color"].IsString)
                {
                    textBubbleColorHex = textObj["effect_color"].Value;
                }
                if (textObj["ph_correct_color"].IsString)
                {
                    textPhCorrectHex = textObj["ph_correct_color"].Value;
                }
                if (textObj["ph_incorrect_color"].IsString)
                {
                    textPhIncorrectHex = textObj["ph_incorrect_color"].Value;
                }
                if (textObj["ph_highlight_color"].IsString)
                {
                    textPhHighlightHex = textObj["ph_highlight_color"].Value;
                }
                // effect_color and bubble_color write the same field, so when both are strings the
                // later bubble_color wins.
                if (textObj["bubble_color"].IsString)
                {
                    textBubbleColorHex = textObj["bubble_color"].Value;
                }
                if (textObj["input"].IsBoolean)
                {
                    textInput = textObj["input"].AsBool;
                }
            }

            if (obj["size"] != null)
            {
                size = new Vector2(obj["size"]["width"].AsFloat, obj["size"]["height"].AsFloat);
            }

            JSONNode pos = obj["position"];
            if (pos != null)
            {
                position = new Vector3(pos["x"].AsFloat, pos["y"].AsFloat, pos["z"].AsFloat);
                JSONNode bb = pos["bounding_box"];
                if (bb.IsString)
                {
                    bboxName = bb.Value;
                }
                // Here spine_id is a string parsed to an int; a failed parse stores 0 and replaces
                // the -1 default, e.g. "abc" gives 0.
                JSONNode sID = pos["spine_id"];
                if (sID.IsString)
                {
                    int sIdVal;
                    int.TryParse(sID.Value, out sIdVal);
                    bboxSpineId = sIdVal;
                }
            }

            // The bb object is read after position, so its name and numeric spine_id override any
            // bounding box given under position.
            JSONNode bbObj = obj["bb"];
            if (bbObj != null)
            {
                JSONNode jNode = bbObj["name"];
                if (jNode.IsString)
                {
                    bboxName = jNode.Value;
                }
                jNode = bbObj["spine_id"];
                if (jNode.IsNumber)
                {
                    bboxSpineId = jNode.AsInt;
                }
            }

            JSONNode anim = obj["anim_name"];
            if (anim.IsString)
            {
                animName = anim.Value;
            }
            // Without an explicit anim_name, the name is the part of bboxName before the first
            // underscore, e.g. "wave_hand" gives "wave". A name with no underscore leaves animName
            // unset.
            if (string.IsNullOrEmpty(animName) && !string.IsNullOrEmpty(bboxName))
            {
                int animNameSep = bboxName.IndexOf('_');
                if (animNameSep > -1)
                {
                    this.animName = bboxName.Substring(0, animNameSep);
                }
            }
            JSONNode animSpId = obj["anim_spine_id"];
            if (animSpId.IsNumber)
            {
                animSpineId = animSpId.AsInt;
            }
            // A negative or absent anim_spine_id falls back to bboxSpineId, which may itself still
            // be -1.
            if (animSpineId < 0)
            {
                animSpineId = bboxSpineId;
            }

            isClickable = obj["clickable"].AsBool;
            isDraggable = obj["draggable"].AsBool;

            // Each visibility entry is parsed by objVisibility, which attaches no task.
            JSONNode visiJArray = obj["visibilities"];
            if (visiJArray != null && visiJArray.IsArray)
            {
                objVisibilites = new objVisibility[visiJArray.AsArray.Count];
                for (int i = 0; i < objVisibilites.Length; ++i)
                {
                    objVisibilites[i] = new objVisibility(visiJArray.AsArray[i]);
                }
            }

            JSONNode spine_timestamps = obj["image"]["spine_timestamps"];
            JSONNode spine = obj["image"]["spine"];
            // A Spine is built only when image.spine_timestamps is also present; it then receives
            // this object's size and its id from the spine node. Without timestamps no prSpine is
            // made, and a warning is logged only for published lessons.
            if (spine != null)
            {
                if (spine_timestamps != null)
                {
                    // prSpine builds its paths through t, so t and its lesson must be non-null
                    // here.
                    storySpine = new prSpine(t, spine, spine_timestamps);
                    storySpine.imageSize = size;
                    storySpine.id = spine["id"].AsInt;
                }
                else
                {
                    if (task.lesson.published)
                        Debug.LogWarning("Spine id=" + spine["id"].Value + " not animated, remove it from T" + task.taskId + " L" + task.lesson.number +"?!");
                }
            }

            // imagePath stays null when image.raster is missing or empty.
            string imgPath = obj["image"]["raster"].Value;
            if (!string.IsNullOrEmpty(imgPath))
            {
                imagePath = task.lesson.rasterImagesPath + imgPath;
            }
        }
    }
}
