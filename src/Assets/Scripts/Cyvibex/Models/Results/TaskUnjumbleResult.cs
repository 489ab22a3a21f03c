/*
 * Unjumble task result that stores the verse, the view used and the player's answer inside the
 * result object, on top of TaskResult's fields. The Traffic view stores its answer as word groups,
 * flattened into one string with words separated by spaces and groups ended by bars. Other views
 * store a flat words array instead. ToJson picks the form by taskView, and UpdateFromJson restores
 * whichever keys are present.
 */
using System;
using SimpleJSON;
using Cyvibex.Models.Tasks;

namespace Cyvibex.Models.Results {
    public class TaskUnjumbleResult : TaskResult {
        public string verse;
        public string[] words;
        public TaskUnjumble.View taskView;
        public TaskParts.wordGroup[] wordGroups;

        public TaskUnjumbleResult() {}

        public TaskUnjumbleResult(int taskId_, TaskUnjumble.View view) {
            taskId = taskId_;
            taskView = view;
        }

        public override void UpdateFromJson(string json) {
            base.UpdateFromJson(json);

            var root = JSON.Parse(json);
            var res = root["result"].AsObject;
            if (!root["result"].IsNull) {
                if (res["task_view"] != null) {
                    taskView = (TaskUnjumble.View)(res["task_view"].AsInt);
                }  
                if (!res["words"].IsNull && res["words"].IsArray) {
                    words = new String[res["words"].AsArray.Count];
                    
                    for (var i = 0; i < words.Length; i++) {
                        words[i] = res["words"].AsArray[i].Value;
                    }
                }

                if (!res["str_verse"].IsNull && res["str_verse"].IsString) {
                    verse = res["str_verse"].Value;
                }
                if (!res["word_groups"].IsNull) {
                    // Splits on bars, then on spaces, and drops empty entries, so "in the
                    // |beginning |" gives two groups: {in, the} and {beginning}.
                    string[] walks = res["word_groups"].Value.Split(new Char [] {'|',}, StringSplitOptions.RemoveEmptyEntries);
                    wordGroups = new TaskParts.wordGroup[walks.Length];
                    
                    for (int i = 0; i < walks.Length; i++) {
                        wordGroups[i] = new TaskParts.wordGroup();
                        String[] splitResult = walks[i].Split(new char[] {' ',}, StringSplitOptions.RemoveEmptyEntries);
                        wordGroups[i].wordsResult = splitResult;    
                    } 
                }
            }
        }

        public override string ToJson() {
        
            var root = JSON.Parse(base.ToJson());
            var res = root["result"].AsObject;

            if (!String.IsNullOrEmpty(verse)) {
                res["str_verse"] = verse;
            }   
            res["task_view"] = (int)taskView;
            if (taskView != TaskUnjumble.View.Traffic) {
                if (words != null && words.Length > 0) {
                    foreach (var word in words) {
                        // Null or empty words are written as empty strings, which keeps the array
                        // positions aligned with the original words.
                        if (String.IsNullOrEmpty(word)) {
                            res["words"].AsArray.Add("");
                        } else {
                            res["words"].AsArray.Add(word);
                        }
                    }
                }
            } else {
                string wordGroupsSmashed = string.Empty;
                if (wordGroups != null) {
                    foreach (var wordGroup in wordGroups) {
                        if (wordGroup != null) {
                            for (int i = 0; i < wordGroup.wordsResult.Length; i++) {
                                // Every word gets a trailing space and every group a closing bar,
                                // so the groups "in the" and "beginning" become "in the |beginning
                                // |". A null group writes only a bar, and parsing drops it as an
                                // empty entry.
                                wordGroupsSmashed += wordGroup.wordsResult[i] + " ";
                            }
                        }
                        wordGroupsSmashed += "|";
                    } 
                }
                // Null or zero groups give an empty string, and the key is then left out.
                if (!String.IsNullOrEmpty(wordGroupsSmashed)) {
                    res["word_groups"] = wordGroupsSmashed;
                }
            }
            
            return root != null ? root.ToString() : "";
        }
    }
}
