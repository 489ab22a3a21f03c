/*
 * Holds a group of animation names for a skeleton, with a bounding-box name and a localized
 * bounding-box text read from JSON.
 */
using SimpleJSON;
using Cyvibex.Common;
using Cyvibex.Utils;

namespace Cyvibex.Models.TaskParts
{
    public class animGroup : TaskPart
    {
        public int      inxAnim;
        public string   skeleton_name;
        public string   b_box_name;

        /// <summary>
        /// Stays "" unless the preprocessed localized text is non-empty.
        /// </summary>
        public string   bboxText  = "";
        public string[] anim_names;

        public animGroup() { }

        public animGroup(JSONNode obj)
        {
            JSONNode names = obj["animation_names"];
            if (names != null && names.IsArray)
            {
                anim_names = new string[names.AsArray.Count];
                for (int i = 0; i < anim_names.Length; i++)
                {
                    anim_names[i] = names.AsArray[i].Value;
                }
            }

            JSONNode skelName = obj["skeleton_name"];
            // Set only when the JSON value is a string; otherwise it stays null, and the same rule
            // applies to b_box_name.
            if (skelName.IsString)
            {
                skeleton_name = skelName.Value;
            }

            JSONNode bbNane = obj["b_box_name"];
            if (bbNane.IsString)
            {
                b_box_name = bbNane.Value;
            }

            // The text is looked up under the current Settings.Language key, so the language must
            // be set before parsing.
            string bboxTextTmp = TextUtils.PreprocessText(obj[Settings.Language]["b_box_text"].Value, "");
            if (!string.IsNullOrEmpty(bboxTextTmp))
            {
                bboxText = bboxTextTmp;
            }
        }
    }
}
