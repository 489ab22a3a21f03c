/*
 * Parses a final screen task whose only own field is a preprocessed text, which stays unset when
 * data.text is absent.
 */
using System;
using Cyvibex.Utils;

namespace Cyvibex.Models.Tasks
{
    using JSONClass = SimpleJSON.JSONNode;

    [Serializable]
    public class TaskFinalScreen : Task
    {
        public string text;

        public override void UpdateFromJson(JSONClass obj)
        {
            base.UpdateFromJson(obj);

            JSONClass dataObj = obj["data"];
            if ((dataObj != null) && (dataObj["text"] != null))
            {
                text = TextUtils.PreprocessText(dataObj["text"].Value);
            }
        }
    }
}
