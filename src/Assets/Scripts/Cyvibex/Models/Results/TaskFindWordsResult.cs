/*
 * Stores one selections string under the task JSON's "result" object; it is read after the base
 * fields and written on top of the base output.
 */
using Cyvibex.Utils;
using UnityEngine;
using Cyvibex.Utils.Configs;
using SimpleJSON;

namespace Cyvibex.Models.Results
{
    public class TaskFindWordsResult : TaskResult
    {
        public string selections = null;

        public TaskFindWordsResult()
        {
        }

        public TaskFindWordsResult(int taskId_)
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
                // Whenever "result" exists, selections is reassigned from that key.
                selections = resultJson["selections"].Value;
            }
        }

        public override string ToJson()
        {
            JSONNode dataJSON = JSONNode.Parse(base.ToJson());
            var resultJSONNode = dataJSON["result"];
            // The key is written even when selections is null.
            resultJSONNode["selections"] = selections;
            return dataJSON.ToString();
        }
    }
}
