/*
 * Base component for a running task. A subclass's Init builds the visual object, and InitTb then
 * parents it, sets up the background, fires the start event and records the start time. While the
 * task runs, hint callbacks count panel openings and per-type requests. CleanUp gathers the stored
 * result, progress, timing and hint counts into one "taskEnd" event, then destroys the task
 * object; system lessons skip the reporting.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Cyvibex.Models.Tasks;
using Cyvibex.Models.Results;
using Cyvibex.Events;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using Cyvibex.Controllers;
using Cyvibex.Scenes;
using Cyvibex.Handlers;
using Cyvibex.Common;

namespace Cyvibex.TaskBehaviours
{
	public class TaskBehaviour : MonoBehaviour
	{
		/// <summary>
		/// Visual root of the task, created by subclasses in Init and destroyed in CleanUp.
		/// </summary>
		protected GameObject taskObj;
		private Task currentTask;
		/// <summary>
		/// Holds the app-active timestamp taken at task start, not a duration; elapsed time is
		/// AppTimeActive minus this value.
		/// </summary>
		public float timeOnTask = 0;
		/// <summary>
		/// Seconds from task start to the first hint panel opening, or -1 if never opened. Example:
		/// start at 120.0 and first opening at 135.5 gives 15.5.
		/// </summary>
		public float hintPanelFirstShownTime = -1;
		public int hintPanelShowCount = 0;
		public Dictionary<string, int> hintsShowCount = new Dictionary<string, int>();

		// hints handling
		public void HintPanelShown() {
			if (hintPanelShowCount < 1) {
				hintPanelFirstShownTime = Main.AppTimeActive() - timeOnTask;
			}
			hintPanelShowCount++;
		}

		/// <summary>
		/// Creates the entry on first request, so two requests for "audio" leave 2 under that key,
		/// sent later as "hint_audio".
		/// </summary>
		public void HintRequested(string hintType) {
			int count = 0;
			if (hintsShowCount.ContainsKey(hintType)) {
				count = hintsShowCount[hintType];
			}
			hintsShowCount[hintType] = count+1;
		}

		/// <summary>
		/// Init must run first because InitBackground needs taskObj; system lessons stop after the
		/// background, so they fire no events and start no timer.
		/// </summary>
		public void InitTb()
		{			
			Init();
			InitBackground();
			if (CurrentTask.lesson.isSystem)
				return;
					
			// The preview object skips only the start event; timing and Main.TaskStarted still
			// run.
			if (gameObject.name != "PreviewTask")
			{
				TEventManager.InvokeEvent(CurrentTask, "task_started");
			}
			timeOnTask = Main.AppTimeActive();

			Main.TaskStarted(CurrentTask);
		}

		protected Task CurrentTask 
		{
			get {
				// Read once from the CurrentTask component on the same GameObject, then cached.
				if (currentTask == null )
					currentTask = gameObject.GetComponent<CurrentTask>().task;
				return currentTask;
			}
		}

		protected void TaskDone()
		{
			TEventManager.InvokeEvent(CurrentTask, "task_finished");			
		}

		protected void BeforeCleanUp(bool isTaskReplaying = false)
		{
			if (CurrentTask.lesson.isSystem)
				return;

			TEventManager.InvokeEvent(CurrentTask, "task_before_leave");
			Main.TaskFinished(CurrentTask);
			TaskResult taskResult = LessonResult.GetTaskResult(CurrentTask);

			String status = "";
			String result = "";
			int taskProgress = 0;
			if (taskResult != null)
			{
				status = taskResult.status.ToString();
				if (CurrentTask.belongsToGroupId > -1 && CurrentTask.isAllCorrect) { // Если задание в группе (один из распознаванаемых либо image либо video) и чеклист отмечен как выполненый, то считаем задание выполненым
					status = TaskResult.Status.Done.ToString();
					taskProgress = 100;
				}

				// Done gives 100, FullyViewed passes its own percentage through except that 100
				// becomes 50, and any other status gives 0. Example: FullyViewed at 40 reports 40.
				if (taskProgress < 100)
				{
					if (taskResult.status == TaskResult.Status.FullyViewed)
					{
						if (taskResult.taskProgressPc > 0)
						{
							taskProgress = taskResult.taskProgressPc;
							if (taskResult.taskProgressPc == 100) {
								taskProgress = 50; // выдаем половинчастый процент чтоб не влиять на расчет статуса
							}
						}
					}
					else
					{
						taskProgress = (taskResult.status == TaskResult.Status.Done) ? 100 : 0;
					}
				}
			
				String resultJson = taskResult.ToJson();
				// Only JSON under 2048 characters is parsed; the "result" field is then cut to its
				// first 512 characters.
				if (resultJson.Length < 2048 && !string.IsNullOrEmpty(resultJson)) 
				{
					result = SimpleJSON.JSONNode.Parse(resultJson)["result"].ToString();
					if (result.Length > 512)
					{
						result = result.Substring(0, 512);
					}
				}
			}
			
			// Uses the stored status, so the group override above changes only the reported status
			// string, not whether Main.TaskDone runs.
			if (taskResult != null && taskResult.status == TaskResult.Status.Done) {
				Main.TaskDone(CurrentTask);
				CyvibexController.achievementHandler.TaskDone(CurrentTask);
			}
					
			Dictionary<string, object> eventParams = new Dictionary<string, object>();
			eventParams.Add("taskID", CurrentTask.taskId.ToString());
			eventParams.Add("taskType", CurrentTask.type);
			eventParams.Add("taskSubtype", CurrentTask.TaskTypeView);
			eventParams.Add("lessonID", CurrentTask.lesson.number.ToString());		
			eventParams.Add("language", CurrentTask.lesson.language);
			eventParams.Add("taskScore", CurrentTask.points);
			eventParams.Add("taskStatus", status);
			eventParams.Add("taskProgress", taskProgress);
			eventParams.Add("result", result);
			eventParams.Add("timeOnTask", (Main.AppTimeActive() - timeOnTask).ToString("f1"));
			eventParams.Add("teamTag", Lesson.currentTag);
			eventParams.Add("isReplay", isTaskReplaying);
			eventParams.Add("historyStr", CurrentTask.historyStr);
			Dbg.Log("histStr = "+CurrentTask.historyStr, Color.cyan);
			// Cleared once reported so the next report for this task starts from an empty history.
			CurrentTask.historyStr = string.Empty;

			if (!string.IsNullOrEmpty(CurrentTask.lesson.GetBTIdString))
				eventParams.Add("btLessonID", CurrentTask.lesson.GetBTIdString);

			if (hintPanelShowCount > 0) {
				eventParams.Add("hintPanelShown", hintPanelShowCount);
				eventParams.Add("hintPanelFirstTime", hintPanelFirstShownTime.ToString("f1"));
			}
			// Animated stories report caption and click statistics; other tasks report the
			// background music state.
			if (CurrentTask.isAnimatedStory) {
				TaskAnimatedStory ta = (TaskAnimatedStory) CurrentTask;
				eventParams.Add("ccClicks", ta.ccBtnPushCount);
				eventParams.Add("ccShown", !Settings.HasFlag("hideHeaderText"));
				if (ta.clickablePoints > 0) {
					eventParams.Add("cl_anim_time", (float) Math.Round(ta.clickAnimTime, 1));
					eventParams.Add("cl_points", ta.clickablePoints);
					eventParams.Add("cl_clicked_points", ta.clickedPointsCount);
					eventParams.Add("cl_total_count", ta.clicksTotalCount);
				}
			} else {
				eventParams.Add("isMusicPlaying", Settings.MusicOn && !PlatformAPIs.isOutputVolumeTooLow());
				eventParams.Add("isMusicDefault", (CyvibexController.backgrdMusicController.backgrdAudioPath == BackgrdMusicController.DEFAULT_MUSIC_PATH));
			}
			foreach(KeyValuePair<string, int> hint in hintsShowCount) {
				eventParams.Add("hint_" + hint.Key, hint.Value);
			}
			Main.SendEvent("taskEnd", eventParams);

			// Deleting after the event means a replayed attempt is still reported before its
			// result is discarded.
			if (isTaskReplaying && taskResult != null) {
				LessonResult.DeleteTaskResult(CurrentTask);
			}
		}

		public virtual void CleanUp(bool isTaskReplaying = false)
		{
			// System lessons skip reporting here but still have their task object destroyed.
			BeforeCleanUp(isTaskReplaying);
			
			if (taskObj != null)
			{
				GameObject.Destroy(taskObj);
			}
		}

		protected virtual void Init()
		{
			// Subclasses assign taskObj and then call this to attach it under this behaviour at
			// local origin.
			if (taskObj != null)
			{
				taskObj.transform.SetParent(this.gameObject.transform);
				taskObj.transform.localPosition = Vector3.zero;
			}
		}

		protected void InitBackground()
		{
			if (CurrentTask.backgroundImage != null) {
				if (!taskObj) {
					Debug.LogWarning("taskObj = null!");
					return;
				}
				// An animated story keeps an existing background; any other case rebuilds it at
				// the task object's local position.
				if (CurrentTask.isAnimatedStory && BackgroundImageScript.isGameObject) { // не пересоздаем
				} else {
					BackgroundImageScript.Instance.InitWithTask(CurrentTask.backgroundImage, taskObj.transform.localPosition);
				}
			} else if (BackgroundImageScript.isGameObject) {
				BackgroundImageScript.DestroyGO();
			}
		}
	}
}
