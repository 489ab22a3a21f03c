/*
 * Holds a list of boolean selections, a list of color strings and a selection count, stored under
 * "result" in the task JSON. UpdateFromJson empties both lists and refills them from their arrays,
 * and ToJson always writes the count and both arrays.
 */
using System.Collections.Generic;
using Cyvibex.Utils.Configs;
using Cyvibex.Utils;
using SimpleJSON;

namespace Cyvibex.Models.Results
{
    public class TaskMarkWordsResult : TaskResult
    {
        public List<bool> selects = new List<bool>();
        public List<string> selectsColors = new List<string>();
        public int selCount;

        public TaskMarkWordsResult()
        {
        }

        public TaskMarkWordsResult(int taskId_)
        {
            taskId = taskId_;
        }

        public override void UpdateFromJson(string json)
        {
            base.UpdateFromJson(json);

            // The lists are cleared before parsing, so missing arrays leave them empty.
            selects.Clear();
            selectsColors.Clear();
            JSONNode dataJSON = JSONNode.Parse(json);

            var resultJson = dataJSON["result"];

            if (resultJson != null)
            {
                // Read as a float and truncated. This happens only when "result" exists; otherwise
                // selCount keeps its value.
                selCount = (int)resultJson["sel_count"].AsFloat;
                var selectsJson = resultJson["selects"];
                if (selectsJson != null && selectsJson.IsArray)
                {
                    for (var i = 0; i < selectsJson.AsArray.Count; i++)
                    {
                        selects.Add(selectsJson.AsArray[i].AsBool);
                    }
                }
                var colorsJson = resultJson["selectsColors"];
                if (colorsJson != null && colorsJson.IsArray)
                {
                    for (var i = 0; i < colorsJson.AsArray.Count; i++)
                    {
                        selectsColors.Add(colorsJson.AsArray[i].Value);
                    }
                }
            }

        }

        public override string ToJson()
        {
            JSONNode dataJSON = JSONNode.Parse(base.ToJson());
            var resultJSONNode = dataJSON["result"];
            resultJSONNode["sel_count"] = selCount;

            JSONNode selectsJSON = new JSONArray();
            resultJSONNode["selects"] = selectsJSON;
            // Both fields are public and could be set to null, but the arrays are still written,
            // empty in that case.
            if (selects != null)
            {
                for (int i = 0; i < selects.Count; i++)
                {
                    selectsJSON.Add(selects[i]);
                }
            }

            JSONNode colorsSelectsJSON = new JSONArray();
            resultJSONNode["selectsColors"] = colorsSelectsJSON;
            if (selectsColors != null)
            {
                for (int i = 0; i < selectsColors.Count; i++)
                {
                    colorsSelectsJSON.Add(selectsColors[i]);
                }
            }

            return dataJSON.ToString();

        }

    }
}
