/*
 * Stores a text string, a selected string and a count of additional points under "result", after
 * the base class handles the shared task fields.
 */
using Cyvibex.Utils;
using UnityEngine;
using Cyvibex.Utils.Configs;
using SimpleJSON;

namespace Cyvibex.Models.Results
{
    public class TaskMemorizeKeyVerseResult : TaskResult
    {
		public int additionalPoints;
        public string text = string.Empty;
		public string selected = string.Empty;

        public TaskMemorizeKeyVerseResult()
        {
        }

		public TaskMemorizeKeyVerseResult(int taskId_)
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
                text = resultJson["text"].Value;
                selected = resultJson["selected"].Value;
				// Read as a float and truncated to int.
				additionalPoints = (int)resultJson["additional_points"].AsFloat;
            }
        }

        public override string ToJson()
        {
            JSONNode dataJSON = JSONNode.Parse(base.ToJson());
            var resultJSONNode = dataJSON["result"];
            // All three are always written, so empty strings and 0 are saved as such.
            resultJSONNode["text"] = text;
            resultJSONNode["selected"] = selected;
			resultJSONNode["additional_points"] = additionalPoints;
            return dataJSON.ToString();
        }
    }
}
