/*
 * Stores a selections string and an array of result strings under "result" in the task JSON,
 * loaded after the base fields and added to the base output when saving.
 */
using Cyvibex.Utils;
using UnityEngine;
using Cyvibex.Utils.Configs;
using SimpleJSON;

namespace Cyvibex.Models.Results
{
    public class TaskMapResult : TaskResult
    {
        public string selections = null;
        public string[] textByLettersRes; // результаты ответов

        public TaskMapResult()
        {
        }

        public TaskMapResult(int taskId_)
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
                selections = resultJson["selections"].Value;
                var resultsJson = resultJson["resultStrs"];
                if (resultsJson != null && resultsJson.IsArray)
                {
                    // The array is rebuilt at the JSON count, so a shorter saved list replaces the
                    // old one.
                    textByLettersRes = new string[resultsJson.AsArray.Count];
                    for (var i = 0; i < resultsJson.AsArray.Count; i++)
                    {
                        if (i < textByLettersRes.Length)
                        {
                            textByLettersRes[i] = resultsJson.AsArray[i].Value;
                        }
                    }
                }
            }
        }

        public override string ToJson()
        {
            // Both keys are always written, and "resultStrs" is an empty array when
            // textByLettersRes is null.
            JSONNode dataJSON = JSONNode.Parse(base.ToJson());
            var resultJSONNode = dataJSON["result"];
            resultJSONNode["selections"] = selections;
            var resultsJson = new JSONArray();
            resultJSONNode["resultStrs"] = resultsJson;
            if (textByLettersRes != null)
            {
                for (var i = 0; i < textByLettersRes.Length; i++)
                {
                    resultsJson.Add(textByLettersRes[i]);
                } 
            }
            return dataJSON.ToString();
        }

    }
}
