/*
 * Keeps one lesson's saved results in memory and on local storage: task results, best scores per
 * task, ratings, feedback and derived score, done flag and progress. JSON text is read by
 * UpdateFromJson and written by ToJson, with progress and ratings stored as integers scaled by
 * 1000. UpdateScoreAndIsDone recomputes the totals from the lesson's task properties and the
 * stored task results, and also produces per-difficulty-level scores that go to Scores. Static
 * members share one currentLessonResult, which the rating, feedback and task-result helpers act
 * on, and a cache of results keyed by lesson number that the bulk read and save methods fill and
 * use. Files live under the user's and language's results folder as lesson-N.json.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SimpleJSON;
using Cyvibex.Common;
using Cyvibex.IO;
using Cyvibex.Models.Tasks;
using Cyvibex.TaskScripts;
using Cyvibex.Utils;
using UnityEngine;

namespace Cyvibex.Models.Results
{
	/// <summary>
	/// Score, isDone, progress and level are overwritten by UpdateScoreAndIsDone, so values read
	/// from JSON only last until the next recompute or save.
	/// </summary>
	public class LessonResult
	{
		public int lessonNo;
		public int score;
		public int additionalScore;
		public int teacherScore;
		public bool isDone;
		public bool published;
		public int additionalScoreOnStart;
		public int additionalScoreOnReplay;
		/// <summary>
		/// Needed by UpdateScoreAndIsDone and SaveToLocal; if it is null, neither recomputes nor
		/// writes anything.
		/// </summary>
		private Lesson lesson;
		/// <summary>
		/// Scale for floats kept as integers in JSON, e.g. progress 62.5 is written as 62500 and a
		/// rating of 0.75 as 750.
		/// </summary>
		private int floatPrecision = 1000;
		/// <summary>
		/// -1 until it is read from JSON or computed; when still -1 and a level is stored, loading
		/// treats the data as needing a recompute.
		/// </summary>
		public float progress = -1f;
		/// <summary>
		/// Difficulty level the totals were computed for; -1 when unknown, and then it is not
		/// written to JSON.
		/// </summary>
		public int level = -1;
		private List<TaskResult> taskResults = new List<TaskResult>();

		private List<BestResult> bestResults = new List<BestResult>();

		private List<LessonRating> lessonRating = new List<LessonRating>();

		private string feedback = string.Empty;

		/// <summary>
		/// Result of the open lesson; the static rating, feedback and task-result helpers do
		/// nothing or return defaults when it is null.
		/// </summary>
		public static LessonResult currentLessonResult;

		public int ratingAskedCount;

		/// <summary>
		/// Set by UpdateFromJson when the totals were recomputed on load, so callers know to write
		/// the file back.
		/// </summary>
		private bool isMigrated;

        /// <summary>
        /// Filled only when UpdateScoreAndIsDone runs with createLevelsScoresStr; one slot per
        /// difficulty level plus one extra slot at the end.
        /// </summary>
        public Scores.ScoreAndIsDone[] scoresAndIsDonePerLevel;

        /// <summary>
        /// BestResult is a struct, so a task with no entry gives the default, and the method
        /// returns 0.
        /// </summary>
        public int GetTaskBestResult(int taskId)
		{
			BestResult bestResult = bestResults.Find((BestResult r) => r.taskId == taskId);
			return bestResult.value;
		}

		/// <summary>
		/// Absent ratings come back as the default struct with key 0, which matches no Ratings
		/// member.
		/// </summary>
		public static LessonRating GetRating(Ratings r)
		{
			return (currentLessonResult != null) ? currentLessonResult.lessonRating.Find((LessonRating lr) => lr.key == r) : default(LessonRating);
		}

		/// <summary>
		/// Entries are structs, so the old entry is removed and an updated copy added; when none
		/// exists, Remove finds nothing and a new entry is appended. Values are clamped to 0..1,
		/// e.g. 1.4 becomes 1.
		/// </summary>
		public static void SetRating(Ratings r, float value)
		{
			if (currentLessonResult != null)
			{
				LessonRating rating = GetRating(r);
				currentLessonResult.lessonRating.Remove(rating);
				rating.value = Mathf.Clamp01(value);
				rating.key = r;
				currentLessonResult.lessonRating.Add(rating);
			}
		}

		/// <summary>
		/// Any unrecognised name, including "Overall", maps to Ratings.Overall.
		/// </summary>
		public static Ratings GetRatingType(string s)
		{
			switch (s)
			{
			case "Graphics":
				return Ratings.Graphics;
			case "Voiceover":
				return Ratings.Voiceover;
			case "Difficulty":
				return Ratings.Difficulty;
			case "Interesting":
				return Ratings.Interesting;
			default:
				return Ratings.Overall;
			}
		}

		public static string Feedback
		{
			get
			{
				return (currentLessonResult != null) ? currentLessonResult.feedback : string.Empty;
			}
			// Trailing whitespace is trimmed; the value is dropped when no lesson is open.
			set
			{
				if (currentLessonResult != null)
				{
					currentLessonResult.feedback = value.TrimEnd();
				}
			}
		}

		public LessonResult()
		{
		}

		public LessonResult(int lessonNo_)
		{
			lessonNo = lessonNo_;
			lesson = Lesson.GetLessonByNumber(lessonNo);
		}

		/// <summary>
		/// Lesson is only looked up when the JSON has a numeric "number"; otherwise UpdateFromJson
		/// stops before reading any fields.
		/// </summary>
		public LessonResult(string json, int lessonNumber, int systemLevel, bool isMigrationLvl4 = false)
		{
			lessonNo = lessonNumber;
			UpdateFromJson(json, systemLevel, isMigrationLvl4);
		}

		/// <summary>
		/// Fields whose keys are absent keep their current values, except the integer scores, best
		/// results, ratings and task results, which are reset on every successful read.
		/// </summary>
		public void UpdateFromJson(string json, int systemLevel, bool isMigrationLvl4 = false)
		{
			JSONNode jSONNode = null;
			try
			{
				jSONNode = JSON.Parse(json);
			}
			catch (Exception ex)
			{
				Debug.LogWarning("Unable to parse results JSON for lesson #" + lessonNo.ToString() + "  " + ex.Message);
				Debug.Log("Incorrect JSON = " + json);
			}
			// The stored number overrides the one passed in, and the lesson is looked up again for
			// it.
			if (jSONNode != null && !jSONNode.IsNull && jSONNode["number"].IsNumber)
			{
				lessonNo = jSONNode["number"].AsInt;
				lesson = Lesson.GetLessonByNumber(lessonNo);
			}
			// A parse failure or an unknown lesson number leaves the object unchanged apart from
			// the number.
			if (lesson == null || jSONNode == null || jSONNode.IsNull)
			{
				return;
			}
			if (jSONNode["is_done"] != null)
			{
				isDone = jSONNode["is_done"].AsBool;
			}
			if (jSONNode["progress"] != null)
			{
				progress = jSONNode["progress"].AsFloat / (float)floatPrecision;
			}
			score = jSONNode["score"].AsInt;
			additionalScore = jSONNode["additional_score"].AsInt;
			additionalScoreOnStart = jSONNode["additional_score_on_start"].AsInt;
			additionalScoreOnReplay = jSONNode["additional_score_on_replay"].AsInt;
			teacherScore = jSONNode["teacher_score"].AsInt;
			if (jSONNode["published"] != null)
			{
				published = jSONNode["published"].AsBool;
			}
			if (jSONNode["level"] != null)
			{
				level = jSONNode["level"].AsInt;
			}
			if (jSONNode["rating_asked"] != null)
			{
				ratingAskedCount = jSONNode["rating_asked"].AsInt;
			}
			// Best results are read before task results so each task result can be given its
			// stored best value below.
			bestResults.Clear();
			if (jSONNode["best_results"] != null && jSONNode["best_results"].IsArray)
			{
				for (int i = 0; i < jSONNode["best_results"].AsArray.Count; i++)
				{
					BestResult item;
					item.taskId = jSONNode["best_results"].AsArray[i]["task_id"].AsInt;
					item.value = jSONNode["best_results"].AsArray[i]["value"].AsInt;
					bestResults.Add(item);
				}
			}
			lessonRating.Clear();
			if (jSONNode["ratings"] != null && jSONNode["ratings"].IsArray)
			{
				for (int j = 0; j < jSONNode["ratings"].AsArray.Count; j++)
				{
					LessonRating item;
					item.key = (Ratings)jSONNode["ratings"].AsArray[j]["key"].AsInt;
					item.value = jSONNode["ratings"].AsArray[j]["value"].AsFloat / (float)floatPrecision;
					lessonRating.Add(item);
				}
			}
			if (!jSONNode["feedback"].IsNull && jSONNode["feedback"].IsString)
			{
				feedback = jSONNode["feedback"].Value;
			}
			taskResults.Clear();
			// Each entry's "type" selects a TaskResult subclass named Task + camel-cased type +
			// Result in this namespace; entries with no type or "error" are skipped, and a type
			// that fails to resolve or parse is logged and left out.
			if (jSONNode["task_results"] != null && jSONNode["task_results"].IsArray)
			{
				for (int k = 0; k < jSONNode["task_results"].AsArray.Count; k++)
				{
					float realtimeSinceStartup = Time.realtimeSinceStartup;
					JSONNode jSONNode2 = jSONNode["task_results"].AsArray[k]["type"];
					string text = ((jSONNode2 != null) ? jSONNode2.Value : string.Empty);
					if (!string.IsNullOrEmpty(text) && !(text == "error"))
					{
						try
						{
							Type type = System.Type.GetType("Cyvibex.Models.Results.Task" + TextUtils.ToCamelCase(text) + "Result");
							TaskResult taskResult = (TaskResult)Activator.CreateInstance(type);
							taskResult.UpdateFromJson(jSONNode["task_results"].AsArray[k].ToString());
							BestResult bestResult = bestResults.Find((BestResult r) => r.taskId == taskResult.taskId);
							// Find returns a default struct with taskId 0 when no best result
							// exists, so the value is only applied for a real entry.
							if (bestResult.taskId > 0)
							{
								taskResult.currentBestResult = bestResult.value;
							}
							taskResults.Add(taskResult);
						}
						catch (Exception ex2)
						{
							Debug.LogWarning("Unable to update task <" + TextUtils.ToCamelCase(text) + "> result from JSON: “" + ex2.Message + "”. Stack trace:\n" + ex2.StackTrace);
						}
						// Logs any single task that took over 0.12 s of real time to load.
						float num = Time.realtimeSinceStartup - realtimeSinceStartup;
						if (num > 0.12f)
						{
							Debug.LogWarning("Lesson " + lessonNo.ToString() + " task #" + k.ToString() + "(" + text + ") took " + num.ToString("f3") + "s to load results!");
						}
					}
				}
			}
			// Recompute when the stored level differs from the current difficulty or the stored
			// progress is missing, unless the caller only reads the file; after the recompute,
			// level and progress match the system, so the next load does not repeat it.
			if (level != -1 && (level != systemLevel || progress <= -1f) && !isMigrationLvl4)
			{
				isMigrated = true;
				UpdateScoreAndIsDone(true);
			}
		}

		/// <summary>
		/// Totals are recomputed first, so the saved score, isDone, progress and level follow the
		/// current task results; if the lesson's tasks are not loaded, the recompute is skipped and
		/// the stored values are written unchanged.
		/// </summary>
		public string ToJson()
		{
			JSONNode jSONNode = JSON.Parse("{}");
			jSONNode["number"] = lessonNo;
			UpdateScoreAndIsDone(false, true);
			jSONNode["score"] = score;
			jSONNode["is_done"] = isDone;
			// Scaled by floatPrecision, e.g. 100 becomes 100000.
			jSONNode["progress"] = (int)(progress * (float)floatPrecision);
			jSONNode["additional_score"] = additionalScore;
			jSONNode["additional_score_on_start"] = additionalScoreOnStart;
			jSONNode["additional_score_on_replay"] = additionalScoreOnReplay;
			jSONNode["teacher_score"] = teacherScore;
			jSONNode["published"] = published;
			if (level >= 0)
			{
				jSONNode["level"] = level;
			}
			if (ratingAskedCount > 0)
			{
				jSONNode["rating_asked"] = ratingAskedCount;
			}
			// Array keys are only touched inside these loops, so empty lists add no key to the
			// JSON.
			for (int i = 0; i < taskResults.Count; i++)
			{
				taskResults[i].lesson = lesson;
				JSONNode jSONNode2 = JSON.Parse(taskResults[i].ToJson());
				jSONNode["task_results"].AsArray.Add(jSONNode2);
			}
			for (int j = 0; j < bestResults.Count; j++)
			{
				// Entries with no task id or a zero value are not written.
				if (bestResults[j].taskId > 0 && bestResults[j].value != 0)
				{
					JSONNode jSONNode3 = JSON.Parse("{}");
					jSONNode3["task_id"] = bestResults[j].taskId;
					jSONNode3["value"] = bestResults[j].value;
					jSONNode["best_results"].AsArray.Add(jSONNode3);
				}
			}
			for (int k = 0; k < lessonRating.Count; k++)
			{
				// Unset or zero ratings are left out.
				if (lessonRating[k].value > 0f)
				{
					JSONNode jSONNode4 = JSON.Parse("{}");
					jSONNode4["key"] = (int)lessonRating[k].key;
					jSONNode4["value"] = (int)(lessonRating[k].value * (float)floatPrecision);
					jSONNode["ratings"].AsArray.Add(jSONNode4);
				}
			}
			if (!string.IsNullOrEmpty(feedback))
			{
				jSONNode["feedback"] = feedback;
			}
			return jSONNode.ToString();
		}

		/// <summary>
		/// Returns whether every counted task is done. With loadLesson false and no task properties
		/// loaded, it returns false and changes nothing; with loadLesson true, it first tries to
		/// load the lesson from local storage.
		/// </summary>
		public bool UpdateScoreAndIsDone(bool loadLesson = false, bool createLevelsScoresStr = false)
		{
			bool flag = true;
			int num = 0;
			int num2 = 0;
			if (lesson == null || lesson.SomePropertiesOfTasks == null || lesson.SomePropertiesOfTasks.Length == 0)
			{
				if (!loadLesson)
				{
					return false;
				}
				if (lesson == null)
				{
					lesson = Lesson.GetLessonByNumber(lessonNo);
				}
				if (lesson == null || !lesson.UpdateFromLocalStorage())
				{
					return false;
				}
			}
            // Regular level slots are indices below num4; index num4 is the extra slot that sums
            // additional scores.
            int num3 = Features.difficultyLevelsWithUniversal;
            int num4 = num3;
            if (createLevelsScoresStr)
            {
                scoresAndIsDonePerLevel = new Scores.ScoreAndIsDone[Features.difficultyLevelsWithUniversal + 1];
                for (int i = 0; i < scoresAndIsDonePerLevel.Length; i++)
                {
                    // Each level starts as done and is cleared by any counted task at that level
                    // that is not done.
                    scoresAndIsDonePerLevel[i] = default(Scores.ScoreAndIsDone);
                    scoresAndIsDonePerLevel[i].isDone = true;
                }
            }
			int num5 = 0;
			int num6 = 0;
			Lesson.SomeTaskProperties[] somePropertiesOfTasks = lesson.SomePropertiesOfTasks;
			foreach (Lesson.SomeTaskProperties someTaskProperties in somePropertiesOfTasks)
			{
				// A task counts only if it is visible (or hidden by can't-read while the lesson
				// shows such tasks), not optional, has a visible result, is standalone or heads
				// its group, and has positive points.
				if (((!lesson.showCantReadHiddenTasks || !someTaskProperties.hiddenByCantRead) && !someTaskProperties.isVisible) || someTaskProperties.taskIsOptional || someTaskProperties.isResultHidden || (someTaskProperties.belongsToGroupId != -1 && someTaskProperties.belongsToGroupId != someTaskProperties.taskId) || someTaskProperties.points <= 0)
				{
					continue;
				}
				TaskResult taskResult_ = GetTaskResult_(someTaskProperties.taskId);
				if (createLevelsScoresStr)
				{
					for (int k = 0; k < scoresAndIsDonePerLevel.Length; k++)
					{
                        // When the universal level is shown, its slot (the last regular one) takes
                        // every task that has a non-empty level list.
                        bool flag2 = (Settings.ShowUniversalLevel ? (k == num3 - 1) : false);
						// A task goes into slot k when its taskLevels contains k's decimal text,
						// or, with a non-empty taskLevels, when k is the extra slot or the
						// universal slot; a null taskLevels keeps it out of every slot.
						if (someTaskProperties.taskLevels == null || (!someTaskProperties.taskLevels.Contains(k.ToString()) && (someTaskProperties.taskLevels.Length == 0 || (k != num4 && !flag2))))
						{
							continue;
						}
						bool flag3 = false;
						if (taskResult_ != null)
						{
							if (k < num4)
							{
								if (taskResult_.IsDone())
								{
									if (someTaskProperties.points > 0)
									{
										scoresAndIsDonePerLevel[k].score += someTaskProperties.points;
									}
									flag3 = true;
								}
								else if (someTaskProperties.flow != Task.Flow.Vertical && someTaskProperties.points <= 0)
								{
									flag3 = true;
								}
							}
							else
							{
								// The extra slot only accumulates additional scores and is never
								// marked done.
								scoresAndIsDonePerLevel[k].score += taskResult_.a_score;
								scoresAndIsDonePerLevel[k].isDone = false;
							}
						}
						if (k < num4)
						{
							if (flag3)
							{
								scoresAndIsDonePerLevel[k].doneTaskCount++;
							}
							scoresAndIsDonePerLevel[k].taskCount++;
							scoresAndIsDonePerLevel[k].isDone &= flag3;
						}
					}
				}
				// num6 counts every counted task and num5 the done ones; they give the overall
				// percentage below.
				num6++;
				bool flag4 = false;
				if (taskResult_ != null)
				{
					if (taskResult_.IsDone())
					{
						if (someTaskProperties.points > 0)
						{
							num += someTaskProperties.points;
						}
						flag4 = true;
					}
					else if (someTaskProperties.flow != Task.Flow.Vertical && someTaskProperties.points <= 0)
					{
						flag4 = true;
					}
					num2 += taskResult_.a_score;
				}
				if (flag4)
				{
					num5++;
				}
				else
				{
					// Any counted task that is not done makes the whole lesson not done.
					flag = flag4;
				}
			}
			if (createLevelsScoresStr)
			{
				for (int l = 0; l < scoresAndIsDonePerLevel.Length; l++)
				{
					// A level with no earned points is never reported as done.
					if (scoresAndIsDonePerLevel[l].score == 0)
					{
						scoresAndIsDonePerLevel[l].isDone = false;
					}
					if (l < num4)
					{
						int doneTaskCount = scoresAndIsDonePerLevel[l].doneTaskCount;
						int num7 = scoresAndIsDonePerLevel[l].taskCount;
						// Done levels show 100; otherwise done/total, e.g. 3 of 4 tasks gives 75,
						// and a level with no tasks gives 0.
						int progress = (scoresAndIsDonePerLevel[l].isDone ? 100 : ((!(num7 <= 0f)) ? ((int)(100f * (float)doneTaskCount / (float)num7)) : 0));
						scoresAndIsDonePerLevel[l].progress = progress;
					}
				}
				Scores.currLangScores.SaveScoresAndIsDoneByLevel(lesson.number, scoresAndIsDonePerLevel);
			}
			additionalScore = num2;
			score = num;
			isDone = flag;
			level = Common.Settings.LevelOfDifficulty;
			// If no task counted, isDone stays true and progress is 100, so the division never
			// runs with zero tasks. Example: 2 of 5 done gives 40.
			progress = ((!flag) ? (100f * (float)num5 / (float)num6) : 100f);
			return flag;
		}

		/// <summary>
		/// Writes the lesson file, then hands Scores the per-level string built from this result;
		/// nothing is written when the lesson is unknown.
		/// </summary>
		public void SaveToLocal()
		{
			if (lesson != null)
			{
				string path = GetStoragePath() + "/lesson-" + lessonNo.ToString() + ".json";
				Storage.WriteString(path, ToJson(), false);
				Dbg.LogDebug("Storage.WriteString path = " + path, Color.magenta);
				string levelsScoresString = Scores.GetLevelsScoresString(this);
				if (!string.IsNullOrEmpty(levelsScoresString))
				{
					Scores.currLangScores.SaveCurrentLangScoreByLessonNum(lessonNo, levelsScoresString);
				}
			}
		}

		/// <summary>
		/// Returns the first result with this task id, or null.
		/// </summary>
		private TaskResult GetTaskResult_(int taskId_)
		{
			for (int i = 0; i < taskResults.Count; i++)
			{
				if (taskResults[i].taskId == taskId_)
				{
					return taskResults[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Returns a count of done task results, not a percentage.
		/// </summary>
		public int GetTasksProgress()
		{
			int num = 0;
			for (int i = 0; i < taskResults.Count; i++)
			{
				if (taskResults[i].IsDone())
				{
					num++;
				}
			}
			return num;
		}

		/// <summary>
		/// Cache of loaded results keyed by lesson number, filled by ReadAllFromLocal and read by
		/// GetLessonResult and the bulk save and sum helpers.
		/// </summary>
		private static Hashtable results = new Hashtable();

		public static void Clear()
		{
			results.Clear();
		}

		/// <summary>
		/// Loads the file into currentLessonResult using the current difficulty, so a level
		/// mismatch triggers a recompute that is saved straight back.
		/// </summary>
		public static bool ReadFromLocalByLesson(int lessonNum)
		{
			int levelOfDifficulty = Common.Settings.LevelOfDifficulty;
			string path = GetStoragePath() + "/lesson-" + lessonNum.ToString() + ".json";
			if (Storage.FileExists(path))
			{
				currentLessonResult = new LessonResult(Storage.ReadString(path), lessonNum, levelOfDifficulty);
				if (currentLessonResult.isMigrated)
				{
					currentLessonResult.SaveToLocal();
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Passes isMigrationLvl4 so no recompute or save happens, and currentLessonResult is left
		/// untouched.
		/// </summary>
		public static LessonResult GetResultFromLocalByLesson(int lessonNum)
		{
			string path = GetStoragePath() + "/lesson-" + lessonNum.ToString() + ".json";
			if (Storage.FileExists(path))
			{
				return new LessonResult(Storage.ReadString(path), lessonNum, -1, isMigrationLvl4: true);
			}
			return null;
		}

		/// <summary>
		/// Clears the cache first, and leaves it empty when results are set to load from the web.
		/// Returns true only if at least one file was loaded.
		/// </summary>
		public static bool ReadAllFromLocal()
		{
			results.Clear();
			if (Common.Settings.LoadAllFromWeb)
			{
				return false;
			}
			int levelOfDifficulty = Common.Settings.LevelOfDifficulty;
			string directoryName = GetStoragePath();
			if (Storage.DirectoryExists(directoryName))
			{
				string[] fileList = Storage.GetFileList(directoryName);
				if (fileList == null)
				{
					return false;
				}
				bool flag = false;
				for (int i = 0; i < fileList.Length; i++)
				{
					// Picks the number from a file name, e.g. ".../lesson-12.json" gives "12";
					// names that do not match give an empty string and are skipped.
					string value = Regex.Match(Regex.Match(fileList[i], "lesson-([0-9]+).json").Groups[0].Value, "[0-9]+").Groups[0].Value;
					if (!string.IsNullOrEmpty(value))
					{
						int result = 0;
						if (int.TryParse(value, out result))
						{
							LessonResult lessonResult = new LessonResult(Storage.ReadString(fileList[i]), result, levelOfDifficulty);
							results.Add(result, lessonResult);
							flag |= lessonResult.isMigrated;
						}
					}
				}
				// If any file needed a recompute, every cached result is written back.
				if (flag)
				{
					SaveAllToLocal();
				}
			}
			return results.Count > 0;
		}

		/// <summary>
		/// Deletes every file in the folder whose path contains ".json", in any case, and clears
		/// the cache.
		/// </summary>
		public static void RemoveAllFromLocal()
		{
			results.Clear();
			string directoryName = GetStoragePath();
			if (Storage.DirectoryExists(directoryName))
			{
				string[] fileList = Storage.GetFileList(directoryName);
				if (fileList != null)
				{
					for (int i = 0; i < fileList.Length; i++)
					{
						string text = fileList[i];
						if (Storage.FileExists(text) && text.LastIndexOf(".json", StringComparison.OrdinalIgnoreCase) > -1)
						{
							Storage.DeleteFile(text);
						}
					}
				}
			}
		}

		public static void SaveAllToLocal()
		{
			foreach (DictionaryEntry result in results)
			{
				((LessonResult)result.Value).SaveToLocal();
			}
		}

		/// <summary>
		/// Sends one analytics event per task result of a supported kind; the event name decides
		/// whether anything is sent. Any exception, such as a failed cast, is logged and ends the
		/// loop.
		/// </summary>
		public static void ReportResultsToAnalytics(Lesson lesson)
		{
			LessonResult lessonResult = currentLessonResult;
			if (lessonResult == null || lesson == null || lessonResult.taskResults == null)
			{
				return;
			}
			try
			{
				for (int i = 0; i < lessonResult.taskResults.Count; i++)
				{
					TaskResult taskResult = lessonResult.taskResults[i];
					if (taskResult == null)
					{
						continue;
					}
					string text = string.Empty;
					var dictionary = new Dictionary<string, object>
					{
						{
							"taskID",
							taskResult.taskId.ToString()
						},
						{
							"lessonID",
							lesson.number.ToString()
						},
						{
							"result",
							taskResult.ToJson()
						},
						{
							"language",
							lesson.language
						}
					};
					if (!string.IsNullOrEmpty(lesson.GetBTIdString))
					{
						dictionary.Add("btLessonID", lesson.GetBTIdString);
					}
					// Classify answers are sent only when there are at most four.
					if (taskResult.taskType != null && taskResult.taskType == "classify")
					{
						TaskClassifyResult taskClassifyResult = (TaskClassifyResult)taskResult;
						if (taskClassifyResult.answers != null && taskClassifyResult.answers.Length <= 4)
						{
							text = "classifyResults";
							for (int j = 0; j < taskClassifyResult.answers.Length; j++)
							{
								dictionary.Add("answer" + j, taskClassifyResult.answers[j]);
							}
						}
					}
					if (taskResult.taskType != null && taskResult.taskViewType != null && taskResult.taskType == "input_text" && !taskResult.taskViewType.Contains("chat"))
					{
						TaskInputTextResult taskInputTextResult = (TaskInputTextResult)taskResult;
						dictionary.Add("answer", taskInputTextResult.text);
						text = "inputTextResults";
					}
					if (taskResult.taskType != null && taskResult.taskViewType != null && taskResult.taskType == "choose_answers" && !taskResult.taskViewType.Contains("chat"))
					{
						TaskChooseAnswers taskChooseAnswers = (TaskChooseAnswers)lesson.GetTaskById(taskResult.taskId);
						if (taskChooseAnswers == null)
						{
							Debug.LogWarning("Task is NULL, returning.");
							// A missing task definition stops reporting for all remaining results.
							break;
						}
						// Reported only when the view is Images or its zero value with choice at
						// its zero value, or when any correct answer of several is accepted.
						if (((taskChooseAnswers.view != TaskChooseAnswers.View.Images && taskChooseAnswers.view != 0) || taskChooseAnswers.choice != 0) && taskChooseAnswers.answType != Task.AnswType.MultiAnyCorrect)
						{
							continue;
						}
						TaskChooseAnswersResult taskChooseAnswersResult = (TaskChooseAnswersResult)taskResult;
						string text2 = "no answer";
						int num = -1;
						int num2 = -1;
						// Only the first chosen answer is reported; its text comes from the
						// matching answer id, otherwise the id itself, and with no answer the ids
						// stay -1 and the text "no answer".
						if (taskChooseAnswersResult.answerIds != null && taskChooseAnswersResult.answerIds.Length != 0 && taskChooseAnswersResult.answerInxs != null && taskChooseAnswersResult.answerInxs.Length != 0)
						{
							num = taskChooseAnswersResult.answerIds[0];
							num2 = taskChooseAnswersResult.answerInxs[0];
							text2 = num.ToString();
							for (int k = 0; k < taskChooseAnswers.answers.Length; k++)
							{
								if (taskChooseAnswers.answers[k].id == num)
								{
									text2 = taskChooseAnswers.answers[k].text;
								}
							}
						}
						dictionary.Add("answerId", num.ToString());
						dictionary.Add("answerInx", num2.ToString());
						dictionary.Add("answer", text2);
						text = "chooseAnyAnswerResults";
					}
					if (!string.IsNullOrEmpty(text))
					{
						Main.SendEvent(text, dictionary);
					}
				}
			}
			catch (Exception ex)
			{
				Dbg.LogWarning("Unable ReportResultsToAnalytics  " + ex.Message);
			}
		}

		public static LessonResult GetLessonResult(int lessonNo_)
		{
			if (results.Contains(lessonNo_))
			{
				return (LessonResult)results[lessonNo_];
			}
			return null;
		}

		/// <summary>
		/// Resets the open lesson: awards the repeat achievement when it was fully completed, keeps
		/// ratings, feedback and optionally best results, deletes the file of the lesson in the
		/// current scene and starts a fresh, saved result for it.
		/// </summary>
		public static void RemoveLessonResult(bool saveBestResults = true)
		{
			List<BestResult> list = null;
			List<LessonRating> list2 = null;
			string fb = string.Empty;
			if (currentLessonResult != null)
			{
				if (currentLessonResult.progress >= 100f)
				{
					if (PlayGamesScript.signedIn)
					{
						PlayGamesScript.UnlockAchievement("YOUR_ACHIEVEMENT_ID");
					}
					CyvibexController.achievementHandler.UnlockAchievement(CyvibexController.AchievementsIds.RepeatLesson, PlayGamesScript.signedIn);
				}
				if (saveBestResults)
				{
					list = currentLessonResult.bestResults;
				}
				list2 = currentLessonResult.lessonRating;
				fb = currentLessonResult.feedback;
				currentLessonResult = null;
			}
			int number = CyvibexController._LessonScene.lesson.number;
			string path = GetStoragePath() + "/lesson-" + number.ToString() + ".json";
			if (Storage.FileExists(path))
			{
				Storage.DeleteFile(path);
			}
			CreateNewLessonResult(number, list, list2, fb);
			CyvibexController._LessonScene.isCreateNewResult = true;
		}

		public static TaskResult GetTaskResult(int taskId_, Lesson lesson)
		{
			Task task = Task.GetById(taskId_, lesson);
			if (task == null)
			{
				Debug.LogWarning("GetTaskResult --- Task with ID " + taskId_.ToString() + " not found.");
				return null;
			}
			return GetTaskResult(task);
		}

		/// <summary>
		/// A result with no recorded task type also matches, as long as the task id does.
		/// </summary>
		public static TaskResult GetTaskResult(Task task)
		{
			if (task == null)
			{
				Dbg.LogWarning("GetTaskResult --- task = null !!!");
				return null;
			}
			LessonResult lessonResult = currentLessonResult;
			if (lessonResult == null)
			{
				Dbg.LogWarning("GetTaskResult --- currentLessonResult = null !!! taskId = " + task.taskId.ToString());
				return null;
			}
			for (int i = 0; i < lessonResult.taskResults.Count; i++)
			{
				if (lessonResult.taskResults[i].taskId == task.taskId && (task.type == lessonResult.taskResults[i].taskType || string.IsNullOrEmpty(lessonResult.taskResults[i].taskType)))
				{
					return lessonResult.taskResults[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Replaces a task's result with an empty one carrying the task's version when the task's
		/// major version is newer or the result has none, then saves and recomputes.
		/// </summary>
		public static void CheckTasksVers(Lesson lesson)
		{
			LessonResult lessonResult = currentLessonResult;
			if (lessonResult == null)
			{
				return;
			}
			for (int i = 0; i < lesson.TaskCount; i++)
			{
				Task taskByIndex = lesson.GetTaskByIndex(i);
				if (lessonResult.taskResults == null || taskByIndex == null)
				{
					continue;
				}
				for (int j = 0; j < lessonResult.taskResults.Count; j++)
				{
					if (lessonResult.taskResults[j].taskId == taskByIndex.taskId)
					{
						TaskResult taskResult = lessonResult.taskResults[j];
						if (taskResult != null && taskByIndex.version != null && (taskResult.taskVersion == null || taskByIndex.version.major > taskResult.taskVersion.major))
						{
							lessonResult.taskResults[j] = new TaskResult();
							lessonResult.taskResults[j].taskVersion = taskByIndex.version;
							lessonResult.SaveToLocal();
							lessonResult.UpdateScoreAndIsDone();
							lessonResult.published = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Marks the current task done when all its answers are correct, lets the task script store
		/// its result, then writes the lesson file.
		/// </summary>
		public static void SaveTaskResultToLocal()
		{
			if (!(CyvibexController._LessonScene == null))
			{
				TaskScript currentTaskScript = CyvibexController._LessonScene.GetCurrentTaskScript();
				if (currentTaskScript != null)
				{
					if (currentTaskScript.isCorrectAllAnswers && currentTaskScript.CurrStatus != TaskResult.Status.Done)
					{
						currentTaskScript.CurrStatus = TaskResult.Status.Done;
					}
					currentTaskScript.SaveResult();
					currentLessonResult?.SaveToLocal();
				}
			}
		}

		/// <summary>
		/// Sums start and replay bonuses across cached results; a negative total is returned as 0.
		/// </summary>
		public static int GetAdditionalScoreOnStartAndOnReplay()
		{
			int num = 0;
			foreach (DictionaryEntry result in results)
			{
				LessonResult lessonResult = (LessonResult)result.Value;
				num += lessonResult.additionalScoreOnStart + lessonResult.additionalScoreOnReplay;
			}
			if (num >= 0)
			{
				return num;
			}
			return 0;
		}

		/// <summary>
		/// The given lists are assigned, not copied, so the new result shares them with the caller.
		/// The new result is saved straight away.
		/// </summary>
		public static void CreateNewLessonResult(int lessonNumber, List<BestResult> brl = null, List<LessonRating> lr = null, string fb = "")
		{
			currentLessonResult = new LessonResult(lessonNumber);
			currentLessonResult.published = true;
			if (brl != null)
			{
				currentLessonResult.bestResults = brl;
			}
			if (lr != null)
			{
				currentLessonResult.lessonRating = lr;
			}
			currentLessonResult.feedback = fb;
			Dbg.LogDebug("CreateNewLessonResult lessonNumber = " + lessonNumber.ToString(), Color.yellow);
			currentLessonResult.SaveToLocal();
		}

		/// <summary>
		/// Replaces a task's result in the current lesson and rebuilds the list in the lesson's
		/// task order. A null result stands for a cleared task; otherwise the task's best result is
		/// raised to the new one's best value if that is higher.
		/// </summary>
		private static void CreteNewTaskResultsList(Task task, TaskResult newTaskResult)
		{
			LessonResult lessonResult = currentLessonResult;
			TaskResult taskResult = lessonResult.GetTaskResult_(task.taskId);
			if (taskResult != null)
			{
				lessonResult.taskResults.Remove(taskResult);
			}
			if (newTaskResult == null)
			{
				task.isScoreAdded = false;
				newTaskResult = new TaskResult();
			}
			else
			{
				// A missing entry is found as the default struct, so the new best is compared
				// against 0 and the entry is then created with this task's id.
				BestResult bestResult = lessonResult.bestResults.Find((BestResult r) => r.taskId == task.taskId);
				lessonResult.bestResults.Remove(bestResult);
				if (newTaskResult.currentBestResult > bestResult.value)
				{
					bestResult.value = newTaskResult.currentBestResult;
				}
				bestResult.taskId = task.taskId;
				lessonResult.bestResults.Add(bestResult);
			}
			lessonResult.taskResults.Add(newTaskResult);
			// Rebuild order example: tasks ordered 5, 7, 9 and results [9, 5] give [5, 9]; results
			// for tasks no longer in the lesson are dropped.
			List<TaskResult> list = new List<TaskResult>();
			for (int i = 0; i < task.syLesson.TaskCount; i++)
			{
				Task taskByIndex = task.syLesson.GetTaskByIndex(i);
				for (int j = 0; j < lessonResult.taskResults.Count; j++)
				{
					if (lessonResult.taskResults[j].taskId == taskByIndex.taskId)
					{
						list.Add(lessonResult.taskResults[j]);
					}
				}
			}
			lessonResult.taskResults = list;
		}

		/// <summary>
		/// Updates totals and marks the result as published after storing the task's result; does
		/// nothing when no lesson is open.
		/// </summary>
		public static void AddTaskResult(Task task, TaskResult taskResult_, bool forceNotAddScore = false)
		{
			if (task == null)
			{
				Debug.LogWarning("AddTaskResult --- Task with ID " + taskResult_.taskId.ToString() + " not found.");
				return;
			}
			LessonResult lessonResult = currentLessonResult;
			if (lessonResult != null)
			{
				CreteNewTaskResultsList(task, taskResult_);
				lessonResult.UpdateScoreAndIsDone();
				lessonResult.published = true;
			}
		}

		public static void DeleteTaskResult(Task task)
		{
			LessonResult lessonResult = currentLessonResult;
			if (lessonResult != null)
			{
				CreteNewTaskResultsList(task, null);
				lessonResult.UpdateScoreAndIsDone();
				lessonResult.published = true;
			}
		}

		/// <summary>
		/// Clears the result of every member of the task's group except the group head; tasks not
		/// in a group (id -1) clear nothing.
		/// </summary>
		public static void DeleteTaskGroupResult(Task task)
		{
			if (task == null)
			{
				return;
			}
			int belongsToGroupId = task.belongsToGroupId;
			for (int i = 0; i < task.syLesson.TaskCount; i++)
			{
				Task taskByIndex = task.syLesson.GetTaskByIndex(i);
				if (taskByIndex != null && belongsToGroupId != -1 && taskByIndex.belongsToGroupId == belongsToGroupId && taskByIndex.taskId != belongsToGroupId)
				{
					DeleteTaskResult(taskByIndex);
				}
			}
		}

        /// <summary>
        /// Reads the percentage kept by Scores, not this class's own progress field.
        /// </summary>
        public static float GetProgress(int lessonNum)
        {
            return Scores.currLangScores.GetLessonProgress(lessonNum);
        }

        /// <summary>
        /// Unweighted mean over lessons, e.g. 100, 50 and 0 give 50; an empty list gives 0.
        /// </summary>
        public static float GetProgress(List<Lesson> list) {
            float num = 0f;
            foreach (Lesson item in list)
            {
                num += GetProgress(item.number);
            }

            return (list.Count <= 0) ? 0f : (num / (float)list.Count);
        }

		public static float GetProgressForRegularLessons() => GetProgress(Lesson.RegularLessons());

		public static float GetProgressForIntroLessons() => GetProgress(Lesson.IntroLessons());

		/// <summary>
		/// Adds lessons from the section list that the seasonal list lacks, so none is averaged
		/// twice.
		/// </summary>
		public static float GetProgressForEasterLessons()
		{
			List<Lesson> easterLessons = Lesson.EasterLessons();
			foreach (Lesson item in Lesson.LessonsByNumbers("sectionEasterLessons"))
			{
				if (!easterLessons.Contains(item))
				{
					easterLessons.Add(item);
				}
			}
			return GetProgress(easterLessons);
		}

		public static float GetProgressForChristmasLessons()
		{
			List<Lesson> christmasLessons = Lesson.ChristmasLessons();
			foreach (Lesson item in Lesson.LessonsByNumbers("sectionChristmasLessons"))
			{
				if (!christmasLessons.Contains(item))
				{
					christmasLessons.Add(item);
				}
			}
			return GetProgress(christmasLessons);
		}

		public static float GetProgressTotalLessons() => GetProgress(Lesson.AllBasicLessons());

		/// <summary>
		/// True when the lesson counts as done at the current level or its progress is at least 67.
		/// </summary>
		public static bool IsDoneMost(int lessonNum) => IsDoneOrEmpty(lessonNum) || GetProgress(lessonNum) >= 67f;

		public static bool IsDoneOrEmpty(int lessonNum)
		{
			Scores.ScoreAndIsDone scoresAndIsDoneForCurrLevel = Scores.currLangScores.GetLessonScoresAndIsDoneForCurrLevel(lessonNum);
			return scoresAndIsDoneForCurrLevel.isDone;
		}

		public static string GetStoragePath() => GetStoragePathByLanguage(Common.Settings.Language);

		/// <summary>
		/// Gives "/results/&lt;user identifier&gt;/&lt;language&gt;"; every lesson file of that
		/// user and language sits here.
		/// </summary>
		public static string GetStoragePathByLanguage(string languge) => "/results/" + User.GetCurrent().GetIdentifier() + "/" + languge;

		/// <summary>
		/// Any file at all in the folder counts, not only lesson files.
		/// </summary>
		public static bool IsAtLeastOneResultFileExists(string languge)
		{
			string directoryName = GetStoragePathByLanguage(languge);
			if (Storage.DirectoryExists(directoryName))
			{
				string[] fileList = Storage.GetFileList(directoryName);
				if (fileList != null && fileList.Length != 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Value type: changing one means removing the stored copy and adding the changed one, as
		/// SetRating and CreteNewTaskResultsList do.
		/// </summary>
		public struct BestResult
		{
			public int taskId;
			public int value;
		}

		public struct LessonRating
		{
			public Ratings key;
			public float value;
		}

		/// <summary>
		/// Numbering starts at 1, so the default key 0 of an absent LessonRating matches no member.
		/// </summary>
		public enum Ratings
		{
			Overall = 1,
			Graphics = 2,
			Voiceover = 3,
			Difficulty = 4,
			Interesting = 5
		}
	}
}
