/*
 * Parses a text-input task that can be presented as a chat with a list of questions.
 * UpdateFromJson reads the area list, taking a name and height for each area. The areas named
 * bubble and work also supply colors, which feed the header and input colors. When data.chat is
 * true and chat is enabled globally, the view becomes chat, every answer item counts as correct,
 * and the questions are loaded and sorted by id.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Cyvibex.Utils;

namespace Cyvibex.Models.Tasks
{
    using JSONClass = SimpleJSON.JSONNode;

    /// <summary>
    /// Type: 0011, View: chat
    /// </summary>
    [Serializable]
    public class TaskInputText : TaskWithResult
    {
        /// <summary>
        /// Header colors come from the bubble area and input colors from the work area; each stays
        /// at its default when its color string is empty.
        /// </summary>
        public Color headerBgColor;
        public Color headerTextColor;
        public Color inputBgColor;
        public Color inputTextColor;
        public List<InputTextQuestion> questions = new List<InputTextQuestion>();
        
        /// <summary>
        /// One chat question holding its id, text and keywords string as read from JSON.
        /// </summary>
        public struct InputTextQuestion
        {
            public int id;
            public string text;
            public string keywords;
        }

        public override string ThumbnailAlias
        {
            get
            {
                // A substring test, so any viewStr containing "chat" selects the chat thumbnail.
                if (viewStr.Contains("chat"))
                {
                    return "tn_chat";
                }
                else
                {
                    return "tn_input";
                }
            }
        }

        public override void UpdateFromJson(JSONClass obj)
        {
            // Assigned before base.UpdateFromJson, so a value the base parse gives this field is
            // not overwritten here.
            isShowHandHelper = false;

            base.UpdateFromJson(obj);

            JSONClass dataObj = obj["data"];            

            JSONClass areasObj = dataObj["areas"];
            if ((areasObj != null) && areasObj.IsArray)
            {
                // Replaces areas with one entry per JSON item, in the same order.
                areas = new Task.Area[areasObj.AsArray.Count];
                for (int i = 0; i < areasObj.AsArray.Count; i++)
                {
                    string areaName = areasObj.AsArray[i]["name"].Value;
                    if (!string.IsNullOrEmpty(areaName))
                    {
                        // An empty name leaves the entry's name unchanged, and such an area
                        // receives only its height.
                        areas[i].name = areaName;
                    }
                    areas[i].rect.height = areasObj.AsArray[i]["height"].AsFloat;
                    if (areaName == "bubble")
                    {
                        string areaBgColor = areasObj.AsArray[i]["bg_color"].Value;
                        if (!string.IsNullOrEmpty(areaBgColor))
                        {
                            // The task id string is passed to the color parser along with the
                            // color string.
                            headerBgColor = ColorUtils.GetColorFromRGBAstr(areaBgColor, taskId.ToString());
                        }
                        string areaFontColor = areasObj.AsArray[i]["font_color"].Value;
                        if (!string.IsNullOrEmpty(areaFontColor))
                        {
                            headerTextColor = ColorUtils.GetColorFromRGBAstr(areaFontColor, taskId.ToString());
                        }
                    }
                    else if (areaName == "work")
                    {
                        string areaBgColor = areasObj.AsArray[i]["bg_color"].Value;
                        if (!string.IsNullOrEmpty(areaBgColor))
                        {
                            inputBgColor = ColorUtils.GetColorFromRGBAstr(areaBgColor, taskId.ToString());
                            // Unlike the bubble colors, the work background is also stored on the
                            // area entry itself.
                            areas[i].bgColor = inputBgColor;
                        }
                        string areaFontColor = areasObj.AsArray[i]["font_color"].Value;
                        if (!string.IsNullOrEmpty(areaFontColor))
                        {
                            inputTextColor = ColorUtils.GetColorFromRGBAstr(areaFontColor, taskId.ToString());
                        }
                        string areaItemsBgColor = areasObj.AsArray[i]["items_bg_color"].Value;
                        if (!string.IsNullOrEmpty(areaItemsBgColor))
                        {
                            areas[i].itemsBgColor = ColorUtils.GetColorFromRGBAstr(areaItemsBgColor, taskId.ToString());
                        }
                    }
                }
            }

            // All three conditions must hold; otherwise this method leaves viewStr and questions
            // unchanged.
            if (dataObj["chat"] != null && dataObj["chat"].AsBool && CyvibexController.enableChat)
            {
                viewStr = "chat";
                isAnswersItemAlwaysCorrect = true;

                JSONClass questionsArr = dataObj["questions"];
                if (questionsArr != null && questionsArr.IsArray)
                {
                    for (int i = 0; i < questionsArr.AsArray.Count; i++)
                    {
                        // All three fields are assigned before the struct is added, as C# definite
                        // assignment requires.
                        InputTextQuestion iq;
                        iq.text = questionsArr.AsArray[i]["text"].Value;
                        iq.keywords = questionsArr.AsArray[i]["keywords"].Value;
                        iq.id = questionsArr.AsArray[i]["id"].AsInt;
                        questions.Add(iq);
                    }

                    // Sorted by ascending id; List.Sort is not stable, so questions with equal ids
                    // may change order. For example, ids 3, 1, 2 end as 1, 2, 3.
                    questions.Sort((InputTextQuestion x, InputTextQuestion y) =>
                    {
                        return Comparer<int?>.Default.Compare(x.id, y.id);
                    });
                }
            }
        }
    }
}
