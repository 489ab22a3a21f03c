/*
 * Drives navigation inside one lesson: stepping forward and back between tasks and slides,
 * replaying a task or the whole lesson, toggling hints and task settings, and leaving for home,
 * the account screen or the next lesson. A single MonoBehaviour instance is bound to a lesson by
 * Init, and most moves funnel into GoToTask. GoToTask starts GoToTaskCo, which plays the reward or
 * transition step in ShowTransitionAnimIe and stops the current task. It then corrects the target
 * index for preroll and postroll tasks before showing results, lesson info or the new task.
 * goToTaskCoId lets only one such navigation run at a time. The Get*RelevantTask helpers decide
 * which indices are skipped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Firebase.Database;
using Firebase.Auth;

using System;
using Task = System.Threading.Tasks.Task;
using System.Linq;

using Cyvibex.L10n;
using Cyvibex.Scenes;
using Cyvibex.Utils;
using Cyvibex.Common;
using Cyvibex.TaskScripts;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Models.Results;

namespace Cyvibex.Handlers
{
    /// <summary>
    /// Scene-level singleton; every method that reads _lesson needs Init to have run first.
    /// </summary>
    public class LessonNavigation : GenericScene
    {
        /// <summary>
        /// The one live instance; Awake destroys any later copy so the first one stays.
        /// </summary>
        static LessonNavigation instance = null;

		/// <summary>
		/// Index meaning "the results screen", returned by GetNextRelevantTask_1; GoToTaskCo sends
		/// any index at or past TaskCount to ShowResult, so this value lands there whenever the
		/// lesson has fewer tasks than it.
		/// </summary>
		public static readonly int resultScreenTaskIdx = 100000;

		Lesson _lesson;
        public TaskScript currentTaskScrpt;

		/// <summary>
		/// Task chosen in ShowReplayDialog for a task replay; -1 means none was chosen, and
		/// ReplayDialogClick then falls back to the current task.
		/// </summary>
		int taskIdxForReplay = -1;

		/// <summary>
		/// Handle of the running reward/done panel coroutine; CheckDone and ShowTransitionAnimIe
		/// only start a new panel while this is null, so a second request is dropped rather than
		/// stacked.
		/// </summary>
		public Coroutine ShowRewardAndDonePanelCo = null;

        public bool isCheckDone = false;
        public bool isReplay = false;

		/// <summary>
		/// Non-null while GoToTaskCo runs; GoToTask ignores new requests until every exit path of
		/// GoToTaskCo clears it.
		/// </summary>
		Coroutine goToTaskCoId;
		/// <summary>
		/// GoToTaskCo polls this until it becomes null, either when ShowTransitionAnimIe finishes
		/// or when StopShowTransitionsAnimCo clears it, which also releases the waiting navigation.
		/// </summary>
		Coroutine ShowTransitionsAnimCo = null;
		public Coroutine SetPartraitCo = null;

		Coroutine StartTaskCo = null;

		/// <summary>
		/// Index of the task being left, recorded by GoToTaskCo before the target index is adjusted
		/// and used to tell a revisit from a first pass.
		/// </summary>
		public int iTaskCurrentIdxLast = -1;

        /// <summary>
        /// Which replay dialog is open, "ReplayTask" or "ReplayLesson"; it is both the localization
        /// key of the title and the switch read in ReplayDialogClick.
        /// </summary>
        string sDialogName = "";

		Coroutine GoHomeCo = null;
		bool setScrShotThumbMode;
		Coroutine AnimHelperToFwdCo;


		/// <summary>
		/// A second component keeps the earlier instance alive and removes its own GameObject.
		/// </summary>
		void Awake()
        {

			if (instance)
			{
				Destroy(gameObject);
				return;
			}

			instance = this;
		}

		/// <summary>
		/// Stops the panel and transition coroutines before destroying, so no coroutine touches the
		/// dropped lesson afterwards.
		/// </summary>
		public static void DestroyInstance()
		{
			
			if (instance != null)
			{
				instance.StopRewardAndDonePanelCo ();
                instance._lesson = null;

				Destroy (instance.gameObject);
				instance = null;
			}
		}

        public static bool IsInstance { get { return instance != null; } }

        /// <summary>
        /// Creates a bare GameObject on first access; such an instance has no lesson until Init is
        /// called.
        /// </summary>
        public static LessonNavigation Instance
		{
			get
			{
				if (instance == null)
				{
					GameObject singletonObject = new GameObject("LessonNavigation");
					instance = singletonObject.AddComponent<LessonNavigation>();
                }
				return instance;
			}
		}
		/// <summary>
		/// Reparents under the scene and disables all navigation bar buttons until a task start
		/// re-enables them.
		/// </summary>
		public void Init(Lesson lesson, Transform parent)
		{
            transform.SetParent(parent);
			_lesson = lesson;
			CyvibexController._NavigationBar.DisableAllButtons ();
		}

		/// <summary>
		/// A valid index (0 to TaskCount-1) asks about replaying that task; the default -1 or any
		/// out-of-range index asks about the whole lesson, except in demo mode, which goes straight
		/// to the account screen without a dialog.
		/// </summary>
		public void ShowReplayDialog(int taskIdx=-1)
		{
			if (taskIdx > -1 && taskIdx < _lesson.TaskCount) {
				sDialogName = "ReplayTask";
				taskIdxForReplay = taskIdx;
			} else {
				if (CyvibexController.IsDemoMode)
				{
					GoToAccount ();
					return;
				}
				sDialogName = "ReplayLesson";
			}
			// Button order matters: index 0 is Replay and 1 is Cancel, matching the cases in
			// ReplayDialogClick.
			string[] b = {Localization.Translate("Replay"), Localization.Translate("Cancel")};
			DialogM.Show("warning",
				Localization.Translate(sDialogName),
				Localization.Translate("ProgressWillBeLost"),
				b, false, false, false);
			DialogM.SubscribeToButtonClick(ReplayDialogClick);
		}

		/// <summary>
		/// Runs once per dialog; Cancel does nothing, and either way the handler unsubscribes so
		/// the next dialog's clicks are not routed here.
		/// </summary>
		void ReplayDialogClick(int buttonId)
        {
			switch (buttonId) {
			case 0:
				if (sDialogName == "ReplayLesson") {
					GoReplayLesson ();
				} else {
					taskIdxForReplay = taskIdxForReplay == -1 ? _lesson.GetCurrentTaskIndex () : taskIdxForReplay;
					GoReplayTask (taskIdxForReplay);
				}
				break;
			case 1:
				break;
			}
			DialogM.UnSubscribeToButtonClick();
		}

		/// <summary>
		/// taskIdx -1 means the task currently on screen. Points already earned for a Done task are
		/// taken back from the language total. The stored result is deleted only when the replayed
		/// task is not the one on screen. Chat messages tied to the task are removed asynchronously
		/// while navigation goes on.
		/// </summary>
		public void GoReplayTask(int taskIdx)
        {
			TaskScript tsScript = _lesson.CurrentTaskScript;
			Models.Tasks.Task t = null;

			if (taskIdx == -1) {
				t = tsScript != null ? tsScript.CurrentTask : null;
			} else {
				t = _lesson.GetTaskByIndex (taskIdx);
			}
            if (t!=null)
            {
                if (t.points > 0)
                {
					TaskResult taskResult = LessonResult.GetTaskResult(t);
					if (taskResult!=null && taskResult.IsDone()) {
						Scores.currLangScores.CurrentLangTotalScore -= t.points;
						StarScorePanel.Instance.SetScoreText(Scores.TotalScores, true);
						StarScorePanel.Instance.AddAdditionalScore(0);
					}
                }

                // For taskIdx -1 the task is the current one, so its result is kept here and only
                // its score is reduced.
                if (tsScript != null && tsScript.CurrentTask!=null && tsScript.CurrentTask.taskId!=t.taskId)
                {
					LessonResult.DeleteTaskResult(t);
                }

				if (t != null) {
					t.historyStr = t.historyStr + "ReplayT";
				}

				// Fetches the lesson's chat room, then up to twice the default message limit with
				// long.MaxValue as the bound, and deletes only the messages whose task_id matches
				// this task.
				DBChat.GetChatRoom (new DBChatRoom (DBChat.ChatRoomId (t.lesson.number)), (DBChatRoom room) => {
					
					DBChat.GetMessages(room, DBChat.defaultMessagesLimit * 2, long.MaxValue, (DBMessage[] msgs) => {
						List<DBMessage> l2del = new List<DBMessage>();
                        foreach (DBMessage msg in msgs) {
							if (msg.task_id == t.taskId) {
								l2del.Add(msg);
							}
						}
						DBChat.DeleteMessages(room, l2del.ToArray());
					});
				});
            }
            
			// isSaveResult is false, so GoToTask skips its "already on this task" shortcut and the
			// task is restarted even when it is the current one; TransitionMode.None suppresses
			// the transition effect.
			GoToTask(taskIdx == -1 ? _lesson.GetCurrentTaskIndex () : taskIdx, false, false, CyvibexController.TransitionMode.None, true);
			if (NaviPanel.IsInstance)
				NaviPanel.Instance.HidePanel ();
		}

        /// <summary>
        /// Also stops the transition coroutine, which lets a GoToTaskCo that is waiting on it move
        /// on.
        /// </summary>
        public void StopRewardAndDonePanelCo()
        {
            if(ShowRewardAndDonePanelCo!=null)
            {
                StopCoroutine(ShowRewardAndDonePanelCo);
                ShowRewardAndDonePanelCo = null;
            }
			StopShowTransitionsAnimCo ();
        }

        public void StopShowTransitionsAnimCo()
        {
			if(ShowTransitionsAnimCo!=null)
			{
                StopCoroutine(ShowTransitionsAnimCo);
				ShowTransitionsAnimCo = null;
			}
        }

		/// <summary>
		/// Non-map tasks with another slide left only advance the slide. Otherwise the check button
		/// is pressed and the reward/done panel opens: in DoneButtonClick mode for an unfinished
		/// task, or, for a finished one, after animating to the correct answer and closing hints,
		/// in UpButtonClick mode when results are loading. isCheckDone is set on every path past
		/// the slide step.
		/// </summary>
		public void CheckDone(bool isResultLoading, TaskScript taskScript)
        {
			if (taskScript == null) {
				return;
			}

			if (taskScript.CurrentTask == null || taskScript.CurrentTask.viewStr!="map") {
				if (taskScript.NextSlide ()) {
					return;
				}
			}
			
			taskScript.OnClickCheckMarkBtn ();
			TransitionScreen.Instance.gameObject.SetActive (true);
			if (taskScript != null && taskScript.CurrStatus != TaskResult.Status.Done)
			{
				// Skipped while a panel coroutine is already running, so repeated checks don't
				// open stacked panels.
				if (ShowRewardAndDonePanelCo == null) {
					ShowRewardAndDonePanelCo = StartCoroutine (TransitionScreen.Instance.ShowRewardAndDonePanel (CyvibexController.ShowDoneMode.DoneButtonClick, taskScript));
				}
			} else
			{
				if (taskScript.answerItemsAreaScrt != null)
				{
					taskScript.answerItemsAreaScrt.AnimToCorrectAnswer();
				}
				HintsPanel.DestroyInstance();

				float doneDelay = 0f;

				if (ShowRewardAndDonePanelCo == null) {
					ShowRewardAndDonePanelCo = StartCoroutine (TransitionScreen.Instance.ShowRewardAndDonePanel (isResultLoading ? CyvibexController.ShowDoneMode.UpButtonClick : CyvibexController.ShowDoneMode.DoneButtonClick, taskScript,-100, doneDelay));
				}
			}

            isCheckDone = true;
		}

		/// <summary>
		/// Pausing restarts the reward/done panel in UpButtonClick mode after stopping any running
		/// panel and transition; unpausing hands control to NaviPanel with -1.
		/// </summary>
		public void OnClickPauseButton(bool isPause, TaskScript taskScript)
		{
			if (isPause)
			{
				if (taskScript != null)
				{
					TransitionScreen.Instance.gameObject.SetActive(true);
					
					StopRewardAndDonePanelCo();
					ShowRewardAndDonePanelCo = StartCoroutine(
						TransitionScreen.Instance.ShowRewardAndDonePanel(CyvibexController.ShowDoneMode.UpButtonClick, taskScript));
				}
			} else
			{
				if (NaviPanel.IsInstance)
					NaviPanel.Instance.GoToSelectedTask(-1);
			}
		}

        /// <summary>
        /// Stops the hand helper first so it does not overlap the hint; both positions come from
        /// half the screen height, one a padding below the bottom edge and one a padding above the
        /// navigation bar.
        /// </summary>
        public void ShowTextHint()
        {
            TaskScript tsScript = _lesson.CurrentTaskScript;

            HandHelper.AnimHelperStop();
            tsScript.ShowHint(
                new Vector2(0, -CyvibexController.ScreenHeight / 2 - CyvibexController.padding),
                new Vector2(0, -CyvibexController.ScreenHeight / 2 + CyvibexController.GetNaviBarHeight() + CyvibexController.padding),
                0, -1, true);
        }

        /// <summary>
        /// Acts as a toggle. A task that is answered or done gets the hand pointed at the forward
        /// button instead of hints, and its open navigation panel is closed. Otherwise "hints;" is
        /// appended to the task history. An open or opening hints panel is hidden and the method
        /// returns; otherwise the panel is built from the task's hint list and shown.
        /// </summary>
        public void ShowHintsPanel()
        {
			TaskScript tsScript = _lesson.CurrentTaskScript;
			if (tsScript.CurrentTask != null && tsScript.CurrentTask.hintsProp != null)
			{
                if (tsScript.isCorrectAllAnswers || tsScript.CurrStatus == TaskResult.Status.Done)
                {
					if (NaviPanel.IsInstance && NaviPanel.Instance.IsPanelShown)
					{
						NaviPanel.Instance.HidePanel (0);
					}
                } else
                {
					tsScript.CurrentTask.historyStr = tsScript.CurrentTask.historyStr + "hints;";
                }

				if (DonePanel.IsInstance && DonePanel.Instance.IsPanelShown)
					DonePanel.Instance.HidePanel (0);
				
				if (HintsPanel.IsInstance) {
					if (HintsPanel.Instance.IsPanelShown || HintsPanel.Instance.State == DraggingHandler.StateOfShow.Showing)
					{
						HintsPanel.Instance.HidePanel (0.5f);
						return;
					}
				}


                // Checked after the hide step, so a hints panel already open for a finished task
                // can still be closed.
                if (tsScript.isCorrectAllAnswers || tsScript.CurrStatus == TaskResult.Status.Done)
                {
					CyvibexController._LessonNavigation.AnimHelperToFwd ();
                    return;
                }

				HintsPanel.Instance.CreatePanelObj ((this.transform), tsScript.CurrentTask.hintsProp.ToArray (), tsScript);
				HintsPanel.Instance.ShowPanel (0.5f);
			}
		}

		/// <summary>
		/// Only animated stories and jigsaw views have a settings dialog; any other task is left
		/// alone, and the cast relies on the script matching the task type.
		/// </summary>
		public void ShowTaskSettings()
		{
			TaskScript tsScript = _lesson.CurrentTaskScript;

			if (tsScript.CurrentTask != null && tsScript.CurrentTask.isAnimatedStory)
			{
				((TaskAnimatedStoryScript)tsScript).SettingsDialog();
			} else
			{
				if (tsScript.CurrentTask!=null && tsScript.CurrentTask.viewStr=="jigsaw")
                {
					((TaskUnjumbleJigsawScript)tsScript).SettingsDialog();
                }
			}
		}

		/// <summary>
		/// An open navigation panel moves its thumbnail selection instead. While a loading
		/// indicator is up nothing happens, though done mode has already been switched back to task
		/// mode. In a task, an earlier slide is tried first, then the previous relevant task, where
		/// -1 from the first task leads GoToTaskCo to lesson info. On the results screen the last
		/// relevant task is chosen; any other screen is ignored.
		/// </summary>
		public void GoBack()
		{
			if (NaviPanel.IsInstance && NaviPanel.Instance.IsPanelShown)
			{
				CyvibexController._LessonScene.thumbnailsWidget.GoToPrevItem();
				return;
			}
            if (CyvibexController._NavigationBar.IsDoneMode)
            {
				CyvibexController._NavigationBar.SetTaskMode();
			}
            
			int prevTaskId = -1;
			if (CyvibexController.mainScript.IsLoadingIndicatorActive())
				return;
			TaskScript tsScript = _lesson.CurrentTaskScript;
			if (CyvibexController._LessonScene.ShowingTask())
			{
                if (tsScript.PrevSlide())
                {
					return;
                }
                
				if (_lesson.IsCurrentTaskFirst())
				{
					prevTaskId = -1;
				} else
				{
					prevTaskId = _lesson.GetCurrentTaskIndex() - 1;
					prevTaskId = GetPrevRelevantTask(prevTaskId);
				}
			} else
			{
				if (CyvibexController._LessonScene.LessonScreen != null &&
					CyvibexController._LessonScene.LessonScreen.screenType == TaskScript.ScreenType.ResultInfo)
				{
					// Example: with 10 tasks the search starts at 9; if the relevant task found
					// there is a TaskFinalScreen, it restarts from the index before it.
					prevTaskId = _lesson.TaskCount - 1;
					prevTaskId = GetPrevRelevantTask(prevTaskId);
					if (_lesson.GetTaskByIndex(prevTaskId) is Models.Tasks.TaskFinalScreen)
						prevTaskId = GetPrevRelevantTask(prevTaskId - 1);
				} else
				{
					return;
				}
			}
			// The ForceOverlay transition with result saving is used for backward moves; history
			// is appended to the task being left, captured before navigation.
			GoToTask(prevTaskId, true, true, CyvibexController.TransitionMode.ForceOverlay);
			if (tsScript != null && tsScript.CurrentTask != null)
			{
				tsScript.CurrentTask.historyStr = tsScript.CurrentTask.historyStr + "GoBack";
			}
		}

        /// <summary>
        /// Stops the running task before the results screen is shown so its script does not keep
        /// running underneath.
        /// </summary>
        public void GoToResults()
        {
			_lesson.StopCurrentTask();
            CyvibexController._LessonScene.ShowResult(CyvibexController.TransitionMode.Norm);
        }

		/// <summary>
		/// Walks forward from taskIdx past tasks that are optional or hidden, or that belong to a
		/// group whose id differs from their own task id, and in movie mode also past visible tasks
		/// that are neither animated stories nor slideshows. It stops at the first task kept, at an
		/// index with no task, or at TaskCount. Example: task 3 optional, task 4 plain and visible,
		/// so a walk from 3 returns 4; if every later task is skipped it returns TaskCount, which
		/// GoToTaskCo turns into results.
		/// </summary>
		public int GetNextRelevantTask(int taskIdx, bool isMovie = false)
		{
			int inxTask = taskIdx;
			bool skip = false;
			do
			{
				Models.Tasks.Task taskNx = _lesson.GetTaskByIndex(inxTask);
                if (taskNx == null)
					break;
				// The movie-mode test only feeds the combined condition on the next line.
				skip = isMovie && !taskNx.isAnimatedStory && taskNx.type!="slideshow";
                skip = inxTask < _lesson.TaskCount && (taskNx.isOptional || !taskNx.isVisible ||
                                                          (taskNx.isVisible && skip) ||
														  (taskNx.belongsToGroupId>-1 && 
                                                           taskNx.belongsToGroupId!= taskNx.taskId));
				if (skip)
					inxTask++;
			} while (skip && inxTask < _lesson.TaskCount);
			return inxTask;
		}

        /// <summary>
        /// Takes the lesson score back from the language total, marks the replay and removes the
        /// lesson result. It then logs "ReplayL", returns to lesson info, refreshes thumbnail
        /// statuses and asynchronously clears every chat message in the lesson's room.
        /// </summary>
        public void GoReplayLesson()
        {
            LessonResult lresult = LessonResult.currentLessonResult;
            if (lresult != null)
            {
                if (lresult.score > 0)
                {
					Scores.currLangScores.CurrentLangTotalScore -= lresult.score;
					StarScorePanel.Instance.SetScoreText(Scores.TotalScores, true);
					StarScorePanel.Instance.AddAdditionalScore(0);
                }
                isReplay = true;
                LessonResult.RemoveLessonResult(true);
            }
			TaskScript ts = CyvibexController._LessonScene.GetCurrentTaskScript();
			if (ts != null && ts.CurrentTask!=null) {
				ts.CurrentTask.historyStr = ts.CurrentTask.historyStr + "ReplayL";
			}
			CyvibexController._LessonScene.ShowLessonInfo(CyvibexController.TransitionMode.Norm);

            if (CyvibexController._LessonScene.thumbnailsWidget)
            {
                CyvibexController._LessonScene.thumbnailsWidget.RefreshAllStatus();
            }

			DBChat.GetChatRoom (new DBChatRoom (DBChat.ChatRoomId (CyvibexController._LessonScene.lesson.number)), (DBChatRoom room) => {
				DBChat.DeleteAllMessages(room);
			});
		}

		bool IsPauseMenuShown()
		{
			return NaviPanel.IsInstance && NaviPanel.Instance.IsPanelShown;
		}

		/// <summary>
		/// A bonus task goes home when configured to, and an open navigation panel advances its
		/// thumbnail. While loading nothing happens. In a task, the next slide is tried first and
		/// then the next relevant task. From lesson info the first relevant task after the current
		/// index is opened, and from any other screen the user goes home. isForce only changes the
		/// transition to ForceOverlay.
		/// </summary>
		public void GoForward(bool isForce = false)
		{
			Models.Tasks.Task t = CyvibexController._LessonScene.GetCurrentTaskScript () != null ? CyvibexController._LessonScene.GetCurrentTaskScript ().CurrentTask : null;
			if (t != null && 
				t.isBouns && AppConfig.goHomeafterBonusTask) 
			{
				GoHome ();
				return;
			}
            
			if (NaviPanel.IsInstance && NaviPanel.Instance.IsPanelShown)
			{
				CyvibexController._LessonScene.thumbnailsWidget.GoToNextItem();
				return;
			}

            bool isNeedToNextSlide = false;
			if (CyvibexController.mainScript.IsLoadingIndicatorActive())
				return;
            int nextTaskIdx = _lesson.GetCurrentTaskIndex() + 1;
            nextTaskIdx = GetNextRelevantTask(nextTaskIdx, CyvibexController.IsMovieMode);
			TaskScript tsScript = CyvibexController._LessonScene.GetCurrentTaskScript();
			if (CyvibexController._LessonScene.ShowingTask())
			{
				if (tsScript == null)
				{
                    return;
				}
				if (tsScript.NextSlide())
				{
                    return;
                }
				

				CyvibexController.TransitionMode option = CyvibexController.TransitionMode.Norm;

				if (isForce)
				{
					option = CyvibexController.TransitionMode.ForceOverlay;
				}

				if (nextTaskIdx != resultScreenTaskIdx)
                {
					Models.Tasks.Task curTask = tsScript.CurrentTask;
                    if (curTask != null)
                    {
	                    // With forced finalizing configured, leaving an unfinished task always
	                    // uses the overlay transition.
	                    if (AppConfig.forceFinalizingTask && tsScript.CurrStatus != TaskResult.Status.Done) {
	                    	option = CyvibexController.TransitionMode.ForceOverlay;
	                    }
	                    // An answer that picked a jump target overrides the computed index, but
	                    // only while the task is not Done.
	                    if (tsScript.answerGotoTaskId > -1 && tsScript.CurrStatus != TaskResult.Status.Done) {
							nextTaskIdx = _lesson.GetTaskIdxByTaskId(tsScript.answerGotoTaskId);
	                        option = CyvibexController.TransitionMode.ForceOverlay;
                        } else if (curTask.belongsToGroupId>-1 &&
	                               	   curTask.belongsToGroupId!=curTask.taskId) {

							
							// A group member other than the group's head jumps to its gotoTaskId
							// when one is set. Without one it keeps the computed index, uses the
							// GroupScore transition and saves the group's combined result first.
							nextTaskIdx = curTask.gotoTaskId > -1 ? _lesson.GetTaskIdxByTaskId(curTask.gotoTaskId) : nextTaskIdx;

	                        if (curTask.belongsToGroupId>-1)
	                        {
	                            if (curTask.gotoTaskId==-1) {
	                                option = CyvibexController.TransitionMode.GroupScore;
                                    if (curTask.belongsToGroupId > -1)
                                    {
										CyvibexController._LessonScene.SaveTaskGroupResult(curTask,tsScript);
                                    }
	                            } else {
	                                option = CyvibexController.TransitionMode.None;
	                            }
	                        }
	                        
	                        
	                    }
                    }
                    
				}
                
                
				// isNeedToNextSlide stays false here, so the thumbnail effect is off for in-task
				// forward moves.
				GoToTask(nextTaskIdx, true,
					 isNeedToNextSlide, option);
                    
               
				
				
			} else if (CyvibexController._LessonScene.ShowingLessonInfo())
			{
				GoToTask(nextTaskIdx, 
                         true, true, 
                         CyvibexController.TransitionMode.Norm);
			}
			else
			{
				GoHome ();
			}

            if (tsScript != null && tsScript.CurrentTask != null)
            {
				Models.Tasks.Task t1 = tsScript.CurrentTask;
				// Makes sure the task history is never null after a forward move.
				t1.historyStr = t1.historyStr ?? "";
            }
		}

		/// <summary>
		/// Non-system lessons without star tasks are not navigable. While a navigation is running,
		/// the request is dropped and isCheckDone is set. Saving to the task already on screen does
		/// not reload it; it only reselects it in the navigation panel and resets the bar mode.
		/// Otherwise any pending task start is stopped, the buttons are disabled and GoToTaskCo
		/// begins.
		/// </summary>
		public void GoToTask(int inxTask, bool isSaveResult = true, bool isThmbnailEffect = true,
		                     CyvibexController.TransitionMode transMode = CyvibexController.TransitionMode.Norm,
							 bool isShowDonePanelOnDone = true)
		{
			if (Models.Tasks.Task.GetTaskHasStarIdxs(_lesson.showCantReadHiddenTasks).Length == 0 && !_lesson.isSystem)
			{
				return;
			}
			if (this.goToTaskCoId != null) {
				isCheckDone = true;
				return;
			}
            
			if (isSaveResult && !_lesson.isSystem) {
				int curInxTask = _lesson.GetCurrentTaskIndex ();
				if (inxTask == curInxTask && CyvibexController._LessonScene != null && CyvibexController._LessonScene.ShowingTask()) {

					if(NaviPanel.IsInstance)
						NaviPanel.Instance.GoToSelectedTask (curInxTask);
					
					CyvibexController._NavigationBar.SetModeOnHideDonePanel ();
					return;
				}
			}
            
			// The extra score shown for the previous task is reset so it does not carry into the
			// next task.
			CyvibexController._LessonScene.lastAllAdditionalScore = 0;


			if (StartTaskCo!=null)
				StopCoroutine(StartTaskCo);
			CyvibexController._LessonScene.StopTaskStarting();
			CyvibexController._NavigationBar.DisableAllButtons ();
			CyvibexController._NavigationBar.DisableFwdButtonTimer ();
			goToTaskCoId = StartCoroutine (GoToTaskCo(inxTask,isSaveResult,isThmbnailEffect,transMode, isShowDonePanelOnDone));

		}
		/// <summary>
		/// With the navigation panel open, scores are updated and the thumbnail animates into the
		/// task for 0.3 s when the thumbnail effect is on, or a 0.1 s pause is taken otherwise.
		/// With no panel, a saved move shows the reward/done panel and waits for it. The mode is
		/// WithThumbnailClear or GoToNextLesson, or None under the None and ForceOverlay
		/// transitions.
		/// </summary>
		IEnumerator ShowTransitionAnimIe(int inxTask, bool isThmbnailEffect, CyvibexController.TransitionMode transMode, bool isSaveResult)
		{
			yield return null; // the caller keeps this coroutine's handle until it ends: end after StartCoroutine has returned it
			TaskScript tsScript = _lesson.CurrentTaskScript;
            Models.Tasks.Task curTask = tsScript != null ? tsScript.CurrentTask : null;
			int inxTaskCurrent = _lesson.GetCurrentTaskIndex();
            // Thumbnail to animate: the current task's own index when it has no thumbnail,
            // otherwise the target's.
            int inxTaskCurrentHasThumbnail = (curTask != null && !curTask.isHasThumbnail) ? inxTaskCurrent : inxTask;
			if (NaviPanel.IsInstance && NaviPanel.Instance.IsPanelShown)
			{
				CyvibexController._LessonScene.UpdateScoreAndPanels (tsScript, false, true);
				if (isThmbnailEffect)
				{
					// Only changes the local copy; the caller's transition mode is unaffected.
					transMode = CyvibexController.TransitionMode.ForceOverlay;
					NaviPanel.Instance.EnabledInput(false);
					NaviPanel.Instance.ThumbnailToTaskAnim(inxTaskCurrentHasThumbnail);
					yield return new WaitForSeconds(0.3f);
				} else
				{
					yield return new WaitForSeconds(0.1f);
				}
			} else if (tsScript != null)
			{
				if (isSaveResult)
				{
					
					if (ShowRewardAndDonePanelCo == null) {
						CyvibexController.ShowDoneMode showDoneMode = isThmbnailEffect ? CyvibexController.ShowDoneMode.WithThumbnailClear : CyvibexController.ShowDoneMode.GoToNextLesson;
						if (transMode == CyvibexController.TransitionMode.None || transMode == CyvibexController.TransitionMode.ForceOverlay) {
							showDoneMode = CyvibexController.ShowDoneMode.None;
						}
						TransitionScreen.Instance.gameObject.SetActive (true);
						// Stops a delayed done check on the task and clears isCheckDone so the
						// panel shown here is not followed by a second check.
						tsScript.StopCheckDoneWithDelayCo ();
						isCheckDone = false;
						ShowRewardAndDonePanelCo = StartCoroutine (TransitionScreen.Instance.ShowRewardAndDonePanel (showDoneMode, tsScript, inxTaskCurrentHasThumbnail));
                        yield return ShowRewardAndDonePanelCo;
					}
				}
			}

			ShowTransitionsAnimCo = null;
		}

		/// <summary>
		/// Restarts SetPartraitIe if it is already running and waits for it, so callers can yield
		/// on the orientation change.
		/// </summary>
		public IEnumerator SetOrientPartraitIe()
		{
			if (SetPartraitCo != null)
			{
				StopCoroutine(SetPartraitCo);
				SetPartraitCo = null;
			}
			SetPartraitCo = StartCoroutine(SetPartraitIe());
			yield return SetPartraitCo;
		}
		/// <summary>
		/// Turns off auto-rotation, then waits at most 1000 frames for the video screen to become
		/// portrait or disappear before resizing the layout, so a device that never rotates cannot
		/// block navigation forever.
		/// </summary>
		public IEnumerator SetPartraitIe()
		{
			CyvibexController.SetScreenAutoRotation(false);
			yield return null;
			int counter = 0;
			while (VideoScreen.IsInstance && !VideoScreen.Instance.isPortrait() && counter++ < 1000)
			{
				yield return null;
			}
			CyvibexController._OrientationHandler.ResizeOnOrient();
			SetPartraitCo = null;
		}

		/// <summary>
		/// Leaving a preroll or a no-congrats task removes the transition. The result is saved
		/// locally, the transition step runs, and the old task is stopped and garbage-collected.
		/// The target index is then corrected around preroll and postroll tasks. Out-of-range
		/// indices open results or lesson info, and any other index starts its task. The guard
		/// handle is cleared on each exit so GoToTask accepts the next request.
		/// </summary>
		IEnumerator GoToTaskCo(int inxTask, bool isSaveResult, bool isThmbnailEffect, CyvibexController.TransitionMode transMode,
			bool isShowDonePanelOnDone)
		{
			if (VideoScreen.IsInstance && !VideoScreen.Instance.isPortrait())
			{
				yield return StartCoroutine (SetOrientPartraitIe ());
			}

			TaskScript tsScriptCurrent = _lesson.CurrentTaskScript;
            Models.Tasks.Task curTask = tsScriptCurrent != null ? tsScriptCurrent.CurrentTask : null;
			bool isCurrTaskPreroll = curTask != null ? curTask.flow == Cyvibex.Models.Tasks.Task.Flow.Preroll : false;
			if (isCurrTaskPreroll || (curTask != null && curTask.noCongrats)) {
				transMode = CyvibexController.TransitionMode.None;
			}
			CyvibexController._LessonScene.isSaveResult = isSaveResult;
            if (CyvibexController._LessonScene.isSaveResult)
            {
                LessonResult.SaveTaskResultToLocal();
            }

			ShowTransitionsAnimCo = StartCoroutine (ShowTransitionAnimIe (inxTask, isThmbnailEffect, transMode, isSaveResult));
			// Polls rather than yielding on the coroutine because StopShowTransitionsAnimCo may
			// clear the handle early.
			while (ShowTransitionsAnimCo != null) {
				yield return null;
			}

			if (_lesson.isSystem) {
				CyvibexController._NavigationBar.SetVisible (false);
			}
			DoStopEffects();
			_lesson.StopCurrentTask();
            // Runs a full collection and waits for finalizers right after the old task stops,
            // before the next task is built.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

			iTaskCurrentIdxLast = _lesson.GetCurrentTaskIndex ();
			if (inxTask > 0 && inxTask < _lesson.TaskCount) {
				// When the relevant task before the target is a preroll, the move is redirected to
				// it if it has no result. It is also redirected if it is below Viewed and the task
				// being left is not a preroll, or if it was fully viewed and is not the task being
				// left. Example: tasks [intro, preroll, quiz]; jumping from 0 to 2 with the
				// preroll unseen lands on 1.
				int prevTaskId = GetPrevRelevantTask(inxTask - 1);
				if (prevTaskId > -1) {
					if (_lesson.GetTaskByIndex (prevTaskId).flow == Models.Tasks.Task.Flow.Preroll) {
						TaskResult taskResPrev = LessonResult.GetTaskResult (_lesson.GetTaskByIndex (prevTaskId));
						if (taskResPrev != null) {
							if (  (taskResPrev.status < TaskResult.Status.Viewed && !isCurrTaskPreroll)
								||  (iTaskCurrentIdxLast != prevTaskId && taskResPrev.status == TaskResult.Status.FullyViewed) ) {
								inxTask = prevTaskId;
							}
						} else {
							inxTask = prevTaskId;
						}
					} else if (_lesson.GetTaskByIndex (inxTask).flow == Models.Tasks.Task.Flow.Postroll) {
						if (inxTask < _lesson.TaskCount  - 1) {
							TaskResult taskRes = LessonResult.GetTaskResult (_lesson.GetTaskByIndex (inxTask));
							if (taskRes != null && taskRes.status == TaskResult.Status.FullyViewed && inxTask<_lesson.GetCurrentTaskIndex()) {
								inxTask--;
							}
						} else if (CyvibexController._LessonScene.ShowingResult ()) {
							// From the results screen onto a last postroll, the last relevant task
							// is chosen, and if it was fully viewed, the relevant task before it.
							inxTask = _lesson.TaskCount - 1;
							inxTask = GetPrevRelevantTask(inxTask);
							TaskResult taskRes = LessonResult.GetTaskResult (_lesson.GetTaskByIndex (inxTask));
							if (taskRes != null && taskRes.status == TaskResult.Status.FullyViewed) {
								inxTask--;
								inxTask = GetPrevRelevantTask (inxTask);
							}
						}

						// A fully completed lesson forces the overlay transition for postroll
						// moves.
						if ( CyvibexController._LessonScene.lesson.LessonProgress() >= 100f ) {
							transMode = CyvibexController.TransitionMode.ForceOverlay;	
						}
					}
				}
			} else if (inxTask == 0 && _lesson.TaskCount > 0 && inxTask >= 0 && _lesson.GetTaskByIndex (inxTask).flow == Models.Tasks.Task.Flow.Preroll) {
				// Первое задание = Пролог, все окна просмотрены
				TaskResult taskRes = LessonResult.GetTaskResult (_lesson.GetTaskByIndex (inxTask));
				if (taskRes != null && taskRes.status == TaskResult.Status.Done) {
					CyvibexController._LessonScene.ShowingLessonInfo ();
				}
			}

            // Anything at or past TaskCount, including resultScreenTaskIdx, shows the results
            // screen.
            if (inxTask>=_lesson.TaskCount) {
                CyvibexController._LessonScene.ShowResult(CyvibexController.TransitionMode.Norm);
				this.goToTaskCoId = null;
				yield break;
			} 
			
			
			// -1 from GetPrevRelevantTask or GoBack's first-task case returns to lesson info.
			if (inxTask<0) {
                CyvibexController._LessonScene.ShowLessonInfo(CyvibexController.TransitionMode.Norm);
				this.goToTaskCoId = null;
				yield break;
			}

			// The handle is kept so GoToTask can stop a start that is still running when a new
			// navigation arrives.
			StartTaskCo = StartCoroutine (CyvibexController._LessonScene.StartTask (inxTask, transMode, isShowDonePanelOnDone));
			yield return StartTaskCo;
			StartTaskCo = null;
			this.goToTaskCoId = null;
		}

		/// <summary>
		/// True when the next index is the last relevant task and is either not a postroll or a
		/// postroll not yet Viewed; false when the next index is not the last relevant task.
		/// </summary>
		public bool isNextPostrollLastAndNotViewed()
		{
			int nextTaskIdx = _lesson.GetCurrentTaskIndex() + 1;
			if (!isTaskRelevantLastByIdx(nextTaskIdx))
				return false;
			bool isCurrTaskPostroll = _lesson.GetTaskByIndex (nextTaskIdx).flow == Models.Tasks.Task.Flow.Postroll;
			
			bool isShowed = false;
			if (isCurrTaskPostroll)
			{
				TaskResult taskRes = LessonResult.GetTaskResult (_lesson.GetTaskByIndex (nextTaskIdx));
				isShowed = taskRes != null && !(taskRes.status < TaskResult.Status.Viewed);
			}
			return !isShowed;
		}

		/// <summary>
		/// An index is last when no later task is both non-optional and visible; group membership
		/// is not considered. Example: 5 tasks, idx 3 and task 4 optional gives true. Indices at or
		/// past TaskCount give false.
		/// </summary>
		public bool isTaskRelevantLastByIdx(int idx)
		{
			if (idx >= _lesson.TaskCount)
				return false;
			bool isRelevantLast = true;
			if (idx < _lesson.TaskCount-1) {
				for (int i = idx + 1; i < _lesson.TaskCount; i++) {
					Models.Tasks.Task curTask = _lesson.GetTaskByIndex (i);
					if (curTask != null && !curTask.isOptional && curTask.isVisible) {
						isRelevantLast = false;
						break;
					}
				}
			}
			return isRelevantLast;
		}

		/// <summary>
		/// Highest index in the thumbnail list, or 0 when the list is empty.
		/// </summary>
		public int GetTaskIdxLastForThumnails()
		{
			int[] ts = GetTasksListForThumnails ();
			if (ts.Length == 0)
				return 0;
			return ts [ts.Length - 1];
		}

		public int[] GetTasksListForThumnails()
		{
			return Models.Tasks.Task.GetTaskHasStarIdxs (_lesson.showCantReadHiddenTasks);
		}

		/// <summary>
		/// Forward search bounded by the last thumbnail task instead of TaskCount, with the same
		/// optional, hidden and group skips but no movie filter. Example: thumbnails [0, 2, 5];
		/// from 6 it returns resultScreenTaskIdx at once, and from 4 with task 4 optional it
		/// returns 5. A missing task or a walk past the bound also yields resultScreenTaskIdx.
		/// </summary>
		public int GetNextRelevantTask_1(int taskIdx)
		{
			int inxTaskMax = GetTaskIdxLastForThumnails ();
			int inxTask = taskIdx;
			if (inxTask == inxTaskMax + 1) {
				return resultScreenTaskIdx;
			}
			Models.Tasks.Task taskNx = _lesson.GetTaskByIndex (inxTask);
			if (taskNx == null) {
				return resultScreenTaskIdx;
			}

			while (inxTask < _lesson.TaskCount && (taskNx.isOptional ||
                                       (!taskNx.isVisible ||
                                          (taskNx.belongsToGroupId>-1 && 
                                            taskNx.belongsToGroupId!= taskNx.taskId)))) {
				inxTask++;
				if (inxTask >= inxTaskMax + 1) {
					inxTask = resultScreenTaskIdx;
					break;
				}
				taskNx = _lesson.GetTaskByIndex (inxTask);

			}
			return inxTask;
		}
        /// <summary>
        /// Mirror of the forward search: it walks down past optional, hidden and non-head group
        /// tasks, and with isHasThumbnail set also past tasks without a thumbnail. A negative
        /// start, a missing task or running off the front all return -1, which GoToTaskCo maps to
        /// lesson info.
        /// </summary>
        public int GetPrevRelevantTask(int taskIdx, bool isHasThumbnail = false) {

			int inxTask = taskIdx;
			if (taskIdx < 0)
				return -1;
			Models.Tasks.Task taskNx = _lesson.GetTaskByIndex (inxTask);
			if (taskNx == null) {
				return -1;
			}
			
			while (inxTask >= 0 && (isHasThumbnail && !taskNx.isHasThumbnail || taskNx.isOptional ||
                   (!taskNx.isVisible ||
                    (taskNx.belongsToGroupId>-1 && 
                        taskNx.belongsToGroupId!= taskNx.taskId)))) {
				inxTask--;
				if (inxTask < 0)
					break;
				taskNx = _lesson.GetTaskByIndex (inxTask);
			}
			if (inxTask < 0)
				inxTask = -1;
			return inxTask;
		}

        /// <summary>
        /// Applies one mute state to effects, voice-over and background audio together.
        /// </summary>
        public void MuteAllAudio(bool value)
        {
            CyvibexController.soundControl.MuteAll(value);
            CyvibexController.voiceOverAudio.MuteAll(value);
            CyvibexController.backgroundAudio.MuteAll(value);
        }

		// Home button
		public void GoHome()
		{
			// The loading indicator also blocks GoBack, GoForward and GoNextLesson while leaving;
			// GoHomeCo keeps a second press from starting another exit.
			CyvibexController.ShowLoadingIndicator(true);
			if (GoHomeCo == null) {
				GoHomeCo = StartCoroutine(GoHomeIe ());
			}
		}

		/// <summary>
		/// Switches to portrait first and unmutes all audio. It destroys the lesson screen and lets
		/// the scene clean up, then loads the account screen in demo mode or home otherwise. The
		/// current task's history is replaced, not appended, with "GoHome".
		/// </summary>
		IEnumerator GoHomeIe()
		{
			if (VideoScreen.IsInstance && !VideoScreen.Instance.isPortrait())
			{
				yield return StartCoroutine (SetOrientPartraitIe ());
			}

			MuteAllAudio(false);
			if (CyvibexController._LessonScene != null &&
			    CyvibexController._LessonScene.LessonScreen != null)
				Destroy(CyvibexController._LessonScene.LessonScreen);
			CyvibexController._LessonScene.BeforeLeavingLesson();
			if (CyvibexController.IsDemoMode)
			{
				GoToAccount();
            } else
			{
				CyvibexController.LoadHome ();
			}
			Models.Tasks.Task t = currentTaskScrpt != null ? currentTaskScrpt.CurrentTask : null;
            if (t != null)
            {
                t.historyStr = "GoHome";
            }
			GoHomeCo = null;
		}

		/// <summary>
		/// Drops the lesson result, passing false, before the account screen loads.
		/// </summary>
		void GoToAccount()
		{
			LessonResult.RemoveLessonResult(false);
			CyvibexController.LoadAccount();
		}

		/// <summary>
		/// Blocked while loading; demo mode goes to the account screen. A usable next lesson is
		/// cleaned up after, made current under the group it was found in, and starts
		/// predownloading. If a system scene is shown first, the lesson id and task 0 are stored so
		/// it starts after that scene. Otherwise it loads now. No usable lesson sends the user
		/// home.
		/// </summary>
		public void GoNextLesson()
		{
			if (CyvibexController.mainScript.IsLoadingIndicatorActive())
				return;
			CyvibexController.ShowLoadingIndicator(true);
			if (CyvibexController.IsDemoMode)
			{
				GoToAccount();
				return;
			}
			Lesson lessonNext = Lesson.GetNextAvailableLesson (_lesson.index);
            if (IsGoodLessonToGoToNext(lessonNext))
            {
				CyvibexController._LessonScene.CleanupTask();
				CyvibexController._LessonScene.BeforeLeavingLesson();
				CyvibexController.LoadHomeBackground();
				
				lessonNext.SetCurrent(lessonNext.groupNameWhenLessonFoundAsNext);
				lessonNext.PredownloadNextLesson();
				int pendNextLessonId = lessonNext.number;
				if (CyvibexController.mainScript.MaybeShowSystemScene(false))
				{
					Settings.LastLessonId = pendNextLessonId;
					Settings.LastTaskId = 0;
					CyvibexController.mainScript.startingNextLessonAfterEngagement = true;
				}
				else
				{
					CyvibexController.LoadLesson ();
				}
            }else
            {
				GoHome();
            }
			
		}

		public bool SetScrShotThumbMode { set { setScrShotThumbMode = value; } }

		/// <summary>
		/// Returns on the first task that has results and whose stored status is at least Viewed;
		/// tasks without results are ignored.
		/// </summary>
		public bool IsAnyViewedTask()
		{
			int tasksCount = _lesson.TaskCount;
			for (int taskIdx = 0; taskIdx < tasksCount; taskIdx++) {

				Models.Tasks.Task task = _lesson.GetTaskByIndex (taskIdx);
                if (task != null && task.HasResult)
                {
					TaskResult taskRes = LessonResult.GetTaskResult (task);
					if (taskRes != null && taskRes.status >= TaskResult.Status.Viewed) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// A next lesson needs to be present and downloaded, and under automated testing synthetic
		/// lessons are excluded.
		/// </summary>
		bool IsGoodLessonToGoToNext(Lesson lesson)
		{
			return lesson != null && lesson.IsDownloaded && (!Settings.AutoTest || !lesson.isSynthetic);
		}

		public void AnimHelperToHome(float delay = 0)
		{
			AnimHelperToFwd (delay, true);
		}

		/// <summary>
		/// The this == null test uses Unity's destroyed-object check, so calls after destruction do
		/// nothing. A hidden bar is shown again, except in movie mode or for an animated story with
		/// a goto target, where the move forward happens directly. The hand animation still starts
		/// unless one is already running.
		/// </summary>
		public void AnimHelperToFwd(float delay = 0, bool isGoHome = false)
		{
			if (this == null)
				return;
			
			if (CyvibexController._NavigationBar != null && !CyvibexController._NavigationBar.IsVisible) {
                Models.Tasks.Task currentTask = currentTaskScrpt != null ? currentTaskScrpt.CurrentTask : null;
                if (CyvibexController.IsMovieMode || 
                    (currentTask != null && currentTask.isAnimatedStory && currentTask.gotoTaskId > -1))
				{
					GoForward();
				} else {
					CyvibexController._NavigationBar.SetVisible(true);
				}
			}
			
			if (AnimHelperToFwdCo == null) {
				AnimHelperToFwdCo = StartCoroutine (AnimHelperToFwdIe (delay, isGoHome));
			}
		}

		public void AnimHelperToFwdStop()
		{
			if (AnimHelperToFwdCo != null) {
				StopCoroutine (AnimHelperToFwdCo);
				AnimHelperToFwdCo = null;
			}
		}
		/// <summary>
		/// After the delay it aborts if the object or bar is gone or the task is paused. The hand
		/// is placed at (0, -100), turned -90 degrees, and moved near the home or forward button.
		/// Example: hand size.y 120, padding 10, button at (300, -500) gives the move point (190,
		/// -380) and tap point (130, -400).
		/// </summary>
		IEnumerator AnimHelperToFwdIe(float delay, bool isGoHome)
		{
			yield return new WaitForSeconds (delay);
			if (this == null || CyvibexController._NavigationBar == null) {
				AnimHelperToFwdCo = null;
				yield break;
			}
			if (currentTaskScrpt != null && currentTaskScrpt.IsPaused) {
				AnimHelperToFwdCo = null;
				yield break;
			}
			HandHelper.Instance.Show(
				new Vector3(0, -100, 
				            CyvibexController.handPosZ),
				Quaternion.Euler(0, 0, -90));
			Vector3 goToPos = isGoHome? CyvibexController._NavigationBar.HomeButtonDefPos: CyvibexController._NavigationBar.FwdButtonDefPos;
			
			Vector3 movToPos = new Vector3(goToPos.x - HandHelper.size.y + CyvibexController.padding, goToPos.y + HandHelper.size.y, 0);
			Vector3 tapPos = movToPos;
			tapPos.y -= HandHelper.size.y / 6;
			tapPos.x -= HandHelper.size.y / 2;
			
			HandHelper.Instance.AnimHelper(movToPos, tapPos, Vector3.zero,
			                      "move1(1.0);doreal(0.5);upreal(0.1);move2(0.5);call(end);", false,
				delegate(string s) {
				// The script's final call(end) step tilts the hand to -135 degrees, taking 0.1 s
				// under accelerated tests instead of 0.5 s.
				if (s=="end") {
					
					HandHelper.Instance.transform.DORotate(
						new Vector3(0, 0, -135), Settings.AccelerateTest ? 
                        0.1f : 0.5f);
				}
			});
			
			HandHelper.Instance.transform.DORotate(
				new Vector3(0, 0, -180), Settings.AccelerateTest ? 
						0.1f : 1f);


			// Cleared once the animations are started, not when they finish, so a later call can
			// start another hand animation while this one still plays.
			AnimHelperToFwdCo = null;

		}

    }
}
