/*
 * Holds the answer ids chosen in a task, with an optional play time, audio path and answers
 * string, and maps them to and from the "result" object of the task JSON. UpdateFromJson reads the
 * base fields first and then the nested result. The string constructor is a lighter path that
 * reads only a top-level "answer_ids" array and none of the base fields.
 */
using Cyvibex.Utils;
using UnityEngine;
using Cyvibex.Utils.Configs;
using SimpleJSON;
using System;

namespace Cyvibex.Models.Results
{
    public class TaskChooseAnswersResult : TaskResult
    {
        public int[] answerIds;
        public float playTime = 0;
        public string playAudioPath;
        public string answersStr;
        public int[] answerInxs;

        public TaskChooseAnswersResult()
        {
        }

        public TaskChooseAnswersResult(int taskId_)
        {
            taskId = taskId_;
        }

        public TaskChooseAnswersResult(int taskId_, int[] answerIds_)
        {
            taskId = taskId_;
            answerIds = answerIds_;
        }
        
        /// <summary>
        /// Does not call UpdateFromJson, so taskId and status stay at their defaults, and
        /// "answer_ids" is looked up at the top level, not under "result".
        /// </summary>
        public TaskChooseAnswersResult(string json)
        {
            JSONNode dataJSON = JSONNode.Parse(json);
            var answersJSON = dataJSON["answer_ids"];
            if (answersJSON != null && answersJSON.IsArray)
            {
                answerIds = new int[answersJSON.AsArray.Count];
                for (int i = 0; i < answerIds.Length; i++)
                {
                    // Each number is read as a float and cast, so 3.9 becomes 3.
                    answerIds[i] = (int)answersJSON.AsArray[i].AsFloat;
                }
            }
        }

        public override void UpdateFromJson(string json)
        {
            base.UpdateFromJson(json);
            JSONNode dataJSON = JSONNode.Parse(json);
            // taskId is whatever the base call left: the JSON's numeric "task_id", or the earlier
            // value if that key is absent. A 0 here means the result section is skipped.
            if (taskId == 0)
            {
                // result is empty
                return;
            }
            var resultJSONNode = dataJSON["result"];
            if (resultJSONNode != null)
            {
                var answersJSON = resultJSONNode["answer_ids"];
                if (answersJSON != null && answersJSON.IsArray)
                {
                    // An empty array keeps the previous answerIds instead of clearing them.
                    if (answersJSON.AsArray.Count > 0)
                    {
                        answerIds = new int[answersJSON.AsArray.Count];
                        for (int i = 0; i < answersJSON.AsArray.Count; i++)
                        {
                            answerIds[i] = (int)answersJSON.AsArray[i].AsFloat;
                        }
                    }
                }
                playTime = resultJSONNode["play_time"];
                playAudioPath = resultJSONNode["play_audio_path"];
                var answersStrNode = resultJSONNode["answers_str"];
                // answers_str is taken only when it is a JSON string, so any other type keeps the
                // previous answersStr.
                if (answersStrNode.IsString)
                {
                    answersStr = (string)answersStrNode;
                }
            }
        }

        public override string ToJson()
        {
            JSONNode dataJSON = JSONNode.Parse(base.ToJson());
            var resultJSONNode = dataJSON["result"];
            var answersJSON = new JSONArray();
            // An empty "answer_ids" array is written even when answerIds is null.
            resultJSONNode["answer_ids"] = answersJSON;
            if (answerIds != null)
            {
                for (int i = 0; i < answerIds.Length; i++)
                {
                    answersJSON.Add(answerIds[i]);
                }
            }
            // A zero or negative play time and an empty audio path are left out of the JSON, while
            // answers_str is always written.
            if (playTime > 0)
            {
                resultJSONNode["play_time"] = playTime;
            }
            if (!String.IsNullOrEmpty(playAudioPath))
            {
                resultJSONNode["play_audio_path"] = playAudioPath;
            }
            resultJSONNode["answers_str"] = answersStr;
            return dataJSON.ToString();
        }
    }
}
