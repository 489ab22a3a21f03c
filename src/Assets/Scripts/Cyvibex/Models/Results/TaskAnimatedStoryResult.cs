/*
 * Stores a task result made of a selections string and an array of result strings, and moves both
 * in and out of the "result" object of the task JSON. UpdateFromJson lets the base class read the
 * shared fields first and then fills these two. ToJson parses the base output and adds them to it.
 */
using Cyvibex.Utils;
using UnityEngine;
using Cyvibex.Utils.Configs;
using SimpleJSON;

namespace Cyvibex.Models.Results
{
    public class TaskAnimatedStoryResult : TaskResult
    {
        /// <summary>
        /// Empty by default; together with a null textByLettersRes, this makes ToJson return only
        /// the base fields.
        /// </summary>
        public string selections = string.Empty;
        public string[] textByLettersRes; // результаты ответов

        public TaskAnimatedStoryResult()
        {
        }

        public TaskAnimatedStoryResult(int taskId_)
        {
            taskId = taskId_;
        }

        public override void UpdateFromJson(string json)
        {
            base.UpdateFromJson(json);
            JSONNode dataJSON = JSONNode.Parse(json);
            var resultJson = dataJSON["result"];
            // In SimpleJSON a missing key yields a node that compares equal to null, so without
            // "result" both fields keep their previous values.
            if (resultJson != null)
            {
                selections = resultJson["selections"].Value;
                var resultsJson = resultJson["resultStrs"];
                if (resultsJson != null && resultsJson.IsArray)
                {
                    // The array is rebuilt at the JSON count, so a shorter saved list replaces the
                    // old one instead of merging with it.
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
            // The "result" object is extended only when this subclass has something to save;
            // otherwise the base JSON is returned unchanged.
            if (!string.IsNullOrEmpty(selections) || textByLettersRes != null)
            {
                JSONNode dataJSON = JSONNode.Parse(base.ToJson());
                var resultJson = dataJSON["result"];
                resultJson["selections"] = selections;
                var resultsJson = new JSONArray();
                // The array is attached before it is filled; it is the same node, so items added
                // afterward still appear in the output.
                resultJson["resultStrs"] = resultsJson;
                if (textByLettersRes != null)
                {
                    for (var i = 0; i < textByLettersRes.Length; i++)
                    {
                        resultsJson.Add(textByLettersRes[i]);
                    }
                }
                return dataJSON.ToString();
            }
            else
            {
                return base.ToJson();
            }
        }

    }
}
