/*
 * Keeps a task's words as an array of strings under "result" in the task JSON, after the base
 * class handles the shared fields.
 */
using Cyvibex.Utils;
using UnityEngine;
using Cyvibex.Utils.Configs;
using SimpleJSON;

namespace Cyvibex.Models.Results
{
    public class TaskFirstLetterResult : TaskResult
    {
        public string[] words; // результаты ответов

        public TaskFirstLetterResult()
        {
        }

        public TaskFirstLetterResult(int taskId_)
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
                var resultJsonWords = resultJson["words"];
                // Only an actual JSON array replaces words; otherwise the previous array stays.
                if (resultJsonWords != null && resultJsonWords.IsArray)
                {
                    words = new string[resultJsonWords.AsArray.Count];
                    for (var i = 0; i < words.Length; i++)
                    {
                        words[i] = resultJsonWords.AsArray[i].Value;
                    }
                }
            }
        }

        public override string ToJson()
        {
            JSONNode dataJSON = JSONNode.Parse(base.ToJson());
            var resultJSONNode = dataJSON["result"];
            // A null or empty array writes no "words" key, so a later load leaves words unchanged.
            if (words != null && words.Length > 0)
            {
                var wordsJson = new JSONArray();
                for (int i = 0; i < words.Length; i++)
                {
                    wordsJson.Add(words[i]);
                }
                resultJSONNode["words"] = wordsJson;
            }
            return dataJSON.ToString();
        }

    }
}
