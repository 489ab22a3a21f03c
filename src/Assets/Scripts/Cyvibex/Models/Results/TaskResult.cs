/*
 * Base for every task result. It holds the fields shared by all task types, such as id, type,
 * status, score and answer counters, and converts them to and from one JSON object whose "result"
 * key subclasses fill with their own data. Subclasses call base.UpdateFromJson first and then
 * parse their part; in ToJson they parse base.ToJson() and add to its "result". The score and
 * status setters and ToJson all look the task up with Task.GetById(taskId, lesson), so taskId and
 * lesson must lead to a known task for writes to stick and for fresh JSON to be produced.
 */
using SimpleJSON;
using Cyvibex.Models.LessonParts;
using Cyvibex.Models.Tasks;
using Cyvibex.Utils;
using Cyvibex.Utils.Configs;
using UnityEngine;

namespace Cyvibex.Models.Results
{
	public class TaskResult
	{
        public int taskId;
        public string taskType;
        /// <summary>
        /// Holds the last JSON given to UpdateFromJson, which ToJson returns unchanged when the
        /// task cannot be found.
        /// </summary>
        public string originalJsonString;
        public string taskViewType = "";
        public string taskJsonHash = string.Empty;
        public LessonVersion taskVersion;
        public Lesson lesson;
        public int selectedAnswCount; // accumulate
        public int correctAnswCount;
        public int selectedThumbStarsCount;
		public int taskProgressPc;
		public int currentBestResult;
		
        /// <summary>
        /// UpdateFromJson writes this and _status directly, bypassing the task lookup done in the
        /// setters.
        /// </summary>
        protected int _a_score;
        protected Status _status = Status.Opened;
        public virtual int a_score
        {
            get
            {
                return _a_score;
            }
            set
            {
                // When the task is not found, the new value is dropped with a log message, so
                // setting a_score before taskId and lesson are set has no effect.
                if (Task.GetById(taskId, lesson) == null)
                {
                    Utils.Dbg.Log("a_score Task with ID " + taskId + " not found.", Color.yellow);
                    return;
                }
                _a_score = value;
            }
        }

        public virtual Status status
        {
            get
            {
                return _status;
            }

            set
            {
                // Same rule as a_score: without a matching task the status change is ignored.
                if (Task.GetById(taskId, lesson) == null)
                {
                    Utils.Dbg.Log("status Task with ID " + taskId + " not found.", Color.yellow);
                    return;
                }
                _status = value;
            }
        }

        public virtual string ToJson()
        {
            var task = Task.GetById(taskId, lesson);

            JSONNode dataJSON = SimpleJSON.JSON.Parse("{}");
            // Fallback when no task matches: the last loaded JSON, or an empty object. Subclasses
            // then add their fields on top of that older data.
            string resultString = string.IsNullOrEmpty(originalJsonString) ? "{}" : originalJsonString;

            if (task != null)
            {
                // ToJson also refreshes taskId, taskType and taskViewType from the found task.
                taskId = task.taskId;
                taskType = task.type;
                taskViewType = task.viewStr;

                dataJSON["task_id"] = task.taskId;
                dataJSON["type"] = task.type;
                dataJSON["view_type"] = task.viewStr;
                // Status is saved as its int value: 0, 1 or 2.
                dataJSON["status"] = (int)status;
                dataJSON["a_score"] = _a_score;
                // A fresh empty "result" replaces whatever was loaded, so subclasses must write
                // every field they want kept, and unknown keys from originalJsonString are
                // dropped.
                dataJSON["result"] = JSON.Parse("{}");
                dataJSON["sel_answer"] = selectedAnswCount;
                dataJSON["sel_tn_answer"] = selectedThumbStarsCount;
                dataJSON["correct_answer"] = correctAnswCount;

                if (!string.IsNullOrEmpty(taskJsonHash))
                {
                    dataJSON["task_json_hash"] = taskJsonHash;
                }
                // The saved version comes from the task, not from taskVersion, which is filled
                // only on load.
                if (task.version != null)
                {
                    dataJSON["task_version"] = task.version.ToString();
                }
                resultString = dataJSON.ToString();
            }
            else
            {
                UnityEngine.Debug.Log("No task #" + taskId + " found.");
            }

            return resultString;
        }

        public virtual void UpdateFromJson(string json)
        {
            this.originalJsonString = json;
            JSONNode dataJSON = JSONNode.Parse(json);

            // Each key is taken only if present and of the right JSON type; otherwise the current
            // field value stays.
            if (dataJSON["task_id"] != null)
            {
                if (dataJSON["task_id"].IsNumber)
                {
                    taskId = dataJSON["task_id"].AsInt;
                }
            }
            if (dataJSON["type"] != null)
            {
                if (dataJSON["type"].IsString)
                {
                    taskType = dataJSON["type"].Value;
                }
            }
            if (dataJSON["view_type"] != null)
            {
                if (dataJSON["view_type"].IsString)
                {
                    taskViewType = dataJSON["view_type"].Value;
                }
            }
            if (dataJSON["status"] != null)
            {
                if (dataJSON["status"].IsNumber)
                {
                    // Read as a float, then cast to int and to Status; a number outside 0..2 gives
                    // an enum value with no name.
                    this._status = (Status)((int)(dataJSON["status"].AsFloat));
                }
            }
            if (dataJSON["a_score"] != null)
            {
                if (dataJSON["a_score"].IsNumber)
                {
                    this._a_score = dataJSON["a_score"].AsInt;
                }
            }
            if (dataJSON["sel_answer"] != null)
            {
                if (dataJSON["sel_answer"].IsNumber)
                {
                    this.selectedAnswCount = dataJSON["sel_answer"].AsInt;
                }
            }
            if (dataJSON["sel_tn_answer"] != null)
            {
                if (dataJSON["sel_tn_answer"].IsNumber)
                {
                    this.selectedThumbStarsCount = dataJSON["sel_tn_answer"].AsInt;
                }
            }
            if (dataJSON["correct_answer"] != null)
            {
                if (dataJSON["correct_answer"].IsNumber)
                {
                    this.correctAnswCount = dataJSON["correct_answer"].AsInt;
                }
            }
            if (dataJSON["task_json_hash"] != null && dataJSON["task_json_hash"].IsString)
            {
                taskJsonHash = dataJSON["task_json_hash"].Value;
            }
            // An empty or non-string task_version leaves taskVersion as it was.
            if (dataJSON["task_version"] != null && dataJSON["task_version"].IsString &&
                !string.IsNullOrEmpty(dataJSON["task_version"].Value))
            {
                this.taskVersion = new LessonVersion(dataJSON["task_version"].Value, " taskId=" + taskId);
            }
        }

        public virtual bool IsDone()
        {
            // Compares against Done, so the Completed alias, which has the same value, also counts
            // as done.
            return status == Status.Done;
        }        

        /// <summary>
        /// Only three distinct values exist, so a switch cannot list an alias next to the name it
        /// equals.
        /// </summary>
        public enum Status
        {
            Opened,
            FullyViewed,
            Done,
            // other names the task scripts give the same states (the saved value stays 0, 1 or 2)
            NotInit = Opened, Unknown = Opened, New = Opened, Default = Opened, NotDone = Opened, OpenedNeverPlayed = Opened, Running = Opened, HalfViewed = Opened,
            Viewed = FullyViewed, VIEWED = FullyViewed,
            Completed = Done
        }
	}
 }
