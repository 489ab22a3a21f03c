using Cyvibex.Models.Tasks;
using Cyvibex.Utils;
using System.Collections.Generic;

using SimpleJSON;
using UnityEngine;

namespace Cyvibex.Models.TaskParts
{
    /// <summary>
    /// Builds one answer option of a choose-answers task from JSON: id, text, correctness, goto
    /// target, preference, language tags, audio, video, background color and image. Depending on
    /// the task view it then reads either a button position or images. For PositionedButtons it
    /// reads button position and offset; otherwise it reads an images array or, failing that, a
    /// single image plus short text. Every raster path is prefixed with the owning lesson's raster
    /// directory, so task.lesson must already be set.
    /// </summary>
    public class Answer : TaskPart
    {
        public int id;
        public bool isCorrect;
        public string text;

        public string buttonPosition;
        public float buttonOffset;

        public string[] imageTexts;
        public string[] imagePaths;

        public bool isDefaultAudio;
        public string itemBgColor;
        
        public bool isNecessary = false;
        public string bgImagePath;

        public bool isPreferred = false;

        public int gotoTaskId = -1;
        public string imageSoundPath = "";
        public string imageVideoUrl = "";
        public List<string> lgTags;

        public Answer() { }

        public Answer(TaskChooseAnswers t, JSONNode obj)
        {
            // Assigned first because the path building further down reads task.lesson.
            task  = t;

            id    = obj["id"].AsInt;

            text  = obj["text"].Value;

            // The literal string "null" becomes empty; any other text is preprocessed.
            text  = text == "null" ? string.Empty : TextUtils.PreprocessText(text);

            // isCorrect, gotoTaskId and isPreferred are overwritten only when their key is
            // present, otherwise they keep false, -1 and false.
            if (obj["is_correct"] != null)
            {
                isCorrect = obj["is_correct"].AsBool;
            }

            if (obj["goto_task_id"] != null)
            {
                gotoTaskId = obj["goto_task_id"].AsInt;
            }

            if (obj["preferred"] != null)
            {
                isPreferred = obj["preferred"].AsBool;
            }

            // Language tags:
            JSONNode lgArr = obj["languages"];
            // lgTags stays null when there is no languages array.
            if (lgArr.IsArray)
            {
                lgTags = new List<string>();
                for (int q = 0; q < lgArr.AsArray.Count; q++)
                {
                    lgTags.Add(lgArr.AsArray[q].Value);
                }
            }


            /**
             * Audio responses
             */
            string audioFormat = CommonUtils.GetAudioFormatExtension();

            // Voice-over has highest priority:
            imageSoundPath = obj["voiceover_" + audioFormat].Value;
            // Then go sound:
            if (string.IsNullOrEmpty(imageSoundPath))
                imageSoundPath = obj["sound_" + audioFormat].Value;

            imageVideoUrl = obj["video_url"].Value;


            // drag or image
            itemBgColor = obj["bg_color"].Value;


            if (obj["is_necessary"] != null)
            {
                isNecessary = obj["is_necessary"].AsBool;
            }

            string bgTmp = obj["bg_raster"].Value;

            // An empty bg_raster leaves bgImagePath null; a non-empty one is prefixed with the
            // lesson raster directory.
            if (!string.IsNullOrEmpty(bgTmp))
            {
                bgImagePath = task.lesson.rasterImagesPath + bgTmp;
            }


            if (t.view == TaskChooseAnswers.View.PositionedButtons)
            {
                // Read 'buttons' element:
                JSONNode buttonObj = obj["button"];

                if (buttonObj != null && !buttonObj.IsNull)
                {
                    // Any value other than exactly "right" becomes "left"; for example "Right"
                    // gives "left".
                    buttonPosition = "right" == buttonObj["position"].Value ? "right" : "left";

                    buttonOffset = buttonObj["offset"].AsFloat;
                }
            }
            else
            {
                // Images:
                JSONNode imagesArray = obj["images"];
                if (imagesArray != null && imagesArray.IsArray)
                {
                    // Both arrays match the length of images; entries whose object is null, or
                    // that lack text or a raster image, stay null, so indexes line up but entries
                    // may be null.
                    imagePaths = new string[imagesArray.AsArray.Count];
                    imageTexts = new string[imagesArray.AsArray.Count];
                    for (int i = 0; i < imagesArray.AsArray.Count; i++)
                    {
                        JSONNode imageObject = imagesArray.AsArray[i];

                        if (!imageObject.IsNull)
                        {
                            if (!imageObject["text"].IsNull)
                            {
                                imageTexts[i] = TextUtils.PreprocessText(imageObject["text"].Value);
                            }

                            if (imageObject["image"] != null && imageObject["image"]["raster"] != null)
                            {
                                imagePaths[i] = task.lesson.rasterImagesPath + imageObject["image"]["raster"].Value;
                            }
                        }
                    }
                }
                else
                {
                    // For others, use image and text:
                    imageTexts = new string[1];
                    // In this fallback imageTexts always has one entry, while imagePaths is
                    // created only when a raster image exists and otherwise stays null.
                    imageTexts[0] = TextUtils.PreprocessText(obj["short_text"].Value);
                    
                    var imgBlock = obj["image"];
                    if (imgBlock != null && !imgBlock.IsNull &&
                        imgBlock["raster"] != null && !imgBlock["raster"].IsNull)
                    {
                        imagePaths = new string[1];
                        imagePaths[0] = task.lesson.rasterImagesPath + imgBlock["raster"].Value;
                    }
                }
            }
        }
    }
}
