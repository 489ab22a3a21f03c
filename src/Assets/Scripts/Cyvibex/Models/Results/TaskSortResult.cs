/*
 * Sort task result that adds an ordered list of answer ids to the fields TaskResult handles,
 * reading and writing them under the answers key of the result object.
 */
using SimpleJSON;
using Cyvibex.Utils;

namespace Cyvibex.Models.Results {
    public class TaskSortResult : TaskResult {
        public int[] answers;
        
        public TaskSortResult() {}

        public TaskSortResult(int taskId_) {
            taskId = taskId_;
        }

        public override void UpdateFromJson(string json) {
            base.UpdateFromJson(json);
            var root = JSONNode.Parse(json);
            var resultObj = root["result"];
            if (resultObj != null) {
                var answersObj = resultObj["answers"];
                if (answersObj != null && answersObj.IsArray) {
                    // Answers are replaced only when an answers array is present, and each value
                    // is read as a float and truncated.
                    answers = new int[answersObj.AsArray.Count];
                    for (var i = 0; i < answers.Length; i++) {
                        answers[i] = (int)(answersObj.AsArray[i].AsFloat);
                    }
                }
            }
        }

        public override string ToJson() {
            var root = JSONNode.Parse(base.ToJson());
            var res = root["result"];
            // A null or empty answers array writes no key, so parsing that output later leaves
            // answers unchanged.
            if (answers != null && answers.Length > 0) {
                var jsonAns = new JSONArray();
                for (var i = 0; i < answers.Length; i++) {
                    jsonAns.Add(answers[i]);
                }
                res["answers"] = jsonAns;
            }
            return root.ToString();
        }
    }
}
