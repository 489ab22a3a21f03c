/*
 * Parses a fill-in-the-blanks task that can instead be shown as a text reader. UpdateFromJson
 * checks additional_data.view and then data.view for "text_reader". It then reads the preprocessed
 * text, splits data.images into animated spine items and plain blank images, and applies an
 * optional font scale. A text reader awards no stars and skips the done panel. Otherwise one star
 * is awarded per plain image, and every answer item counts as correct.
 */
using System;
using UnityEngine;
using Cyvibex.Models.TaskParts;
using Cyvibex.Utils;

namespace Cyvibex.Models.Tasks
{
    using JSONClass = SimpleJSON.JSONNode;

    /// <summary>
    /// Type: 0010, View: TextReader and Default
    /// </summary>
    [Serializable]
    public class TaskFillBlanks : TaskWithResult
    {
        public string text;
        public FbImage[] fbImages;
        public prSpine[] prSpines;
        /// <summary>
        /// Stays -1 unless data.only_right_answers_up_to_level is present.
        /// </summary>
        public int onlyRightAnswersLevelUpTo = -1;

        /// <summary>
        /// Default 1, replaced by data.font_size_scale when present.
        /// </summary>
        public float fontSizeMultiplyer = 1f;
        public bool textReader;

        public override string ThumbnailAlias
        {
            get
            {
                return textReader ? "tn_text_reader" : "tn_fill_blanks";
            }
        }

        public override void UpdateFromJson(JSONClass obj)
        {
            base.UpdateFromJson(obj);

            JSONClass additionalData = obj["additional_data"];
            // Either view source can only switch textReader on; nothing in this method switches it
            // back off.
            if (!additionalData.IsNull)
            {
                if (!additionalData["view"].IsNull &&
                    additionalData["view"].IsString)
                {
                    if (additionalData["view"].Value == "text_reader")
                    {
                        textReader = true;
                        viewStr = "text_reader";
                    }
                }
            }
           
            JSONClass dataObj = obj["data"];

            if (dataObj["only_right_answers_up_to_level"] != null)
            {
                onlyRightAnswersLevelUpTo = dataObj["only_right_answers_up_to_level"].AsInt;
            }

            text = dataObj["text"].Value;

            // A missing or empty text is stored as read, without preprocessing.
            if (!string.IsNullOrEmpty(text))
            {
                text = TextUtils.PreprocessText(text);
            }

            //second chance to get view here
            if (dataObj["view"] != null &&
                dataObj["view"].IsString)
            {
                if (dataObj["view"].Value == "text_reader")
                {
                    textReader = true;
                    viewStr = "text_reader";
                }
            }

            var fbimagesList = new System.Collections.Generic.List<FbImage>();
            var prSpinesList = new System.Collections.Generic.List<prSpine>();
            // Items keep their order within each list: an entry with a spine key becomes a
            // prSpine, and every other entry becomes an FbImage.
            int count = dataObj["images"].AsArray.Count;
            for (int i = 0; i < count; i++)
            {
                var image = dataObj["images"].AsArray[i];
                if (image["spine"] != null)
                {
                    var sp = new prSpine(this, image["spine"]);

                    var spKeyObj = image["key"];
                    if (spKeyObj != null)
                    {
                        sp.key = spKeyObj.Value;
                        // Keys are trimmed and upper-cased with the invariant culture, so " ab "
                        // is stored as "AB".
                        sp.key = sp.key.Trim().ToUpperInvariant();
                    }

                    var iaiObj = image["animation_on_idle"];
                    if (iaiObj != null)
                    {
                        sp.animationOnIdle = iaiObj.Value;
                    }

                    iaiObj = image["animation_on_tap"];
                    if (iaiObj != null)
                    {
                        sp.animationOnTap = iaiObj.Value;
                    }

                    prSpinesList.Add(sp);
                }
                else
                {
                    fbimagesList.Add(new FbImage(this, image));
                }
            }

            fbImages = fbimagesList.ToArray();
            prSpines = prSpinesList.ToArray();          

            if (dataObj["font_size_scale"] != null)
            {
                fontSizeMultiplyer = dataObj["font_size_scale"].AsFloat;
            }

            if (textReader)
            {
                isTextReader = true;
                notShowDonePanelIfDone = true;
                AnswerStarsCount = 0;
            }
            else
            {
                // Spine items add no stars. For example, 3 images of which 1 has a spine give 2
                // stars.
                AnswerStarsCount = fbImages.Length;
                isAnswersItemAlwaysCorrect = true;
            }
        }
    }
}
