/*
 * Keeps a task's answers as an array of strings and stores them as an "answers" list inside the
 * task JSON's "result" object, after the base class handles the shared task fields.
 */
using Cyvibex.Utils;
using UnityEngine;
using Cyvibex.Utils.Configs;
using SimpleJSON;

namespace Cyvibex.Models.Results
{
    public class TaskClassifyResult : TaskResult
    {
        public string[] answers; // результаты ответов

        public TaskClassifyResult()
        {
        }

        public TaskClassifyResult(int taskId_)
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
                var resultJsonAnswers = resultJson["answers"];
                // Only an actual JSON array replaces answers; a missing or non-array key leaves
                // the previous array in place.
                if (resultJsonAnswers != null && resultJsonAnswers.IsArray)
                {
                    answers = new string[resultJsonAnswers.AsArray.Count];
                    for (var i = 0; i < answers.Length; i++)
                    {
                        answers[i] = resultJsonAnswers.AsArray[i].Value;
                    }
                }
            }
        }

        public override string ToJson()
        {
            JSONNode dataJSON = JSONNode.Parse(base.ToJson());
            var resultJSONNode = dataJSON["result"];
            // A null or empty array writes no "answers" key at all, so a later load leaves answers
            // as it was.
            if (answers != null && answers.Length > 0)
            {
                var answersJSON = new JSONArray();
                for (int i = 0; i < answers.Length; i++)
                {
                    answersJSON.Add(answers[i]);
                }
                resultJSONNode["answers"] = answersJSON;
            }
            return dataJSON.ToString();
        }

    }
}
