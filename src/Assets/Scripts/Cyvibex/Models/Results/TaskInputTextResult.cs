/*
 * Keeps one text string under "result" in the task JSON, loaded after the base fields and written
 * on top of the base output.
 */
using Cyvibex.Utils;
using UnityEngine;
using Cyvibex.Utils.Configs;
using SimpleJSON;

namespace Cyvibex.Models.Results
{
    public class TaskInputTextResult : TaskResult
    {
        public string text;

        public TaskInputTextResult()
        {
        }

        public TaskInputTextResult(int taskId_)
        {
            taskId = taskId_;
        }

        public override void UpdateFromJson(string json)
        {
            base.UpdateFromJson(json);
            JSONNode dataJSON = JSONNode.Parse(json);
            var resultJson = dataJSON["result"];
            if (resultJson != null)
            {
                // Whenever "result" exists, text is reassigned from its "text" key.
                text = resultJson["text"].Value;
            }
        }

        public override string ToJson()
        {
            JSONNode dataJSON = JSONNode.Parse(base.ToJson());
            var resultJSONNode = dataJSON["result"];
            // The key is written even when text is null.
            resultJSONNode["text"] = text;
            return dataJSON.ToString();
        }
    }
}
