/*
 * Plays a video task full screen and turns playback progress into a task status that is saved as
 * the result. Start builds the video screen and starts the download. SetTask runs when playback
 * starts, or at once if the download call fails. RunTask restores a saved status and sets up the
 * navigation bar. SeekByProgressPct raises the status while the video plays and can move on to the
 * next task at the end. SaveResult writes that status only after RunTask has marked the task
 * loaded.
 */
using Cyvibex.Controllers;
using Cyvibex.Handlers;
using Cyvibex.Models.Results;
using Cyvibex.Models.Tasks;
using UnityEngine;

namespace Cyvibex.TaskScripts
{
    public class TaskVideoScript : TaskScript
    {
        TaskVideo task;
        VideoScreen videoCtl;

        AnimStoryProgress animStoryProgress;

        void Start()
        {
            this.task = (TaskVideo)InitCurrentTask();
            if (task == null)
            {
                return;
            }

            TaskScripts.Common.StarScorePanel.Instance.SetFullHiddenMode(true);
            TaskScripts.Common.StarScorePanel.Instance.HidePanel();

            // toFitWidth chooses width fitting; otherwise the video fits the canvas.
            CyvibexController.Fit FIT = (this.task.toFitWidth == true) ? CyvibexController.Fit.Width : CyvibexController.Fit.Canvas;
            // The screen covers the full controller size and sits at z -50; playback does not
            // loop.
            this.videoCtl = VideoScreen.CreateVideoScreen(this.transform, new Vector2(CyvibexController.ScreenWidth, CyvibexController.ScreenHeight),
                                new Vector3(0f, 0f, -50), FIT, true, true, task.forceLandscapeOnStart);
            this.videoCtl.hideNaviBarOnDestroy = false;

            this.videoCtl.IsLopping = false;

            // A missing video path becomes an empty URI rather than null.
            string videoUri = string.IsNullOrEmpty(this.task.videoPath) ? string.Empty
                                        : IO.Storage.GetUrlFromPath(this.task.videoPath);

            SetBgMusic();

            // If the download cannot start, the task is set up at once so it is not left waiting
            // for a player that never starts.
            bool res = this.videoCtl.DownloadVideoAndPlay(videoUri);
            if (!res)
            {
                SetTask();
                return;
            }

            animStoryProgress = this.videoCtl.animStoryProgress;

            this.videoCtl.SubscribeOnPlayerStarted(
                                () =>
                                {
                                    SetTask();

                                });

            this.videoCtl.SubscribeOnProgress(SeekByProgressPct);
        }

        public override void RunTask(bool isNavigationEnable = true)
        {
            // Returns early if the task is already running.
            if (isTaskRun() == true)
            {
                return;
            }

            isShowDonePanelOnDone = false;

            CyvibexController._NavigationBar.SetVisible(false);

            bool donePanelShoved = false;
            CyvibexController._NavigationBar.SetTaskMode();

            TaskVideoResult taskResult = (TaskVideoResult)LessonResult.GetTaskResult(task);
            if (taskResult != null)
            {
                currStatus = taskResult.status;
                // A video already watched past the FullyViewed mark starts the forward button's
                // circle timer.
                if (taskResult.status >= TaskResult.Status.FullyViewed)
                {
                    frwButtonTScript.SetCircleTimer();
                }

                if (taskResult.status == TaskResult.Status.Done && CyvibexController.IsMovieMode == false)
                {
                    donePanelShoved = true;

                    RunAnimOnStart();
                    NotifyOnNewAnswerGiven(true, true);

                    if (isShowDonePanelOnDone == true)
                    {
                        ShowDonePanel(false, false, false);
                        SetPause(true);
                    }
                }
            }
            // Tasks in a group keep the navigation bar hidden; otherwise it and the story progress
            // are shown only for a completed video outside movie mode.
            if (CurrentTask.belongsToGroupId > -1)
            {
                CyvibexController._NavigationBar.SetVisible(false);
            }
            else if (donePanelShoved && !CyvibexController.IsMovieMode)
            {
                CyvibexController._NavigationBar.SetVisible(true);

                if (animStoryProgress != null)
                {
                    animStoryProgress.Show(AnimStoryProgress.ShowMode.up);
                }
            }

            // SaveResult checks this flag, so no result is written before RunTask reaches this
            // point.
            _loaded = true;

            SaveLastTaskId();
            Resources.UnloadUnusedAssets();
            Controllers.BackController.isBackPrevent = false;
        }

        public override void SetPause(bool value)
        {
            // Resuming is ignored while the navigation panel is showing or shown, but pausing
            // always goes through.
            if (value == false && NaviPanel.IsInstance)
            {
                if (NaviPanel.Instance.State == DraggingHandler.StateOfShow.Showing ||
                    NaviPanel.Instance.State == DraggingHandler.StateOfShow.Shown)
                {
                    return;
                }
            }

            base.SetPause(value);
            if (value == true)
            {
                videoCtl.Pause();
            }
            else
            {
                videoCtl.Play();
            }
        }

        void OnDestroy()
        {
            // The video screen is a separate object, so it is destroyed along with this task.
            if (videoCtl != null)
            {
                Destroy(videoCtl.gameObject);
            }
            videoCtl = null;
        }

        /// <summary>
        /// Set after an auto-forward at the end of the video so that later progress reports near
        /// the end do not forward again.
        /// </summary>
        bool isForwarding;
        void SeekByProgressPct(float pct)
        {
            // Dropping below 99.5 percent, as after a seek back, allows forwarding again.
            if (isForwarding == true && pct < 99.5)
            {
                isForwarding = false;
            }

            // Never lowers the status: 21 percent raises a status below FullyViewed to FullyViewed
            // and leaves Done alone.
            if (pct > 20)
            {
                if (currStatus < TaskResult.Status.FullyViewed)
                {
                    currStatus = TaskResult.Status.FullyViewed;
                }
            }

            // At 99.6 percent the status becomes Done and, with auto-forward or movie mode, the
            // next task is requested once; a report of 99.8 after that changes nothing.
            if (pct >= 99.5)
            {
                if (isForwarding == false)
                {
                    currStatus = TaskResult.Status.Done;

                    if (CurrentTask.AutoForwardWhenDone || CyvibexController.IsMovieMode)
                    {
                        TryForwardNextTask();
                        isForwarding = true;
                    }
                }
            }
        }

        // overrides SaveResult() in TaskScript
        public override void SaveResult()
        {
            // Nothing is saved in preview mode or before RunTask has finished loading.
            if (PreviewMode == true)
            {
                return;
            }
            if (_loaded == false)
            {
                return;
            }

            if (task == null)
            {
                Debug.LogWarning("no current task init, can't save result!");
                return;
            }

            // Updates the stored result for this task if one exists, otherwise creates one for its
            // taskId, and stores the current status.
            TaskVideoResult taskResult = (TaskVideoResult)LessonResult.GetTaskResult(task);
            if (taskResult == null)
            {
                taskResult = new TaskVideoResult(task.taskId);
            }

            taskResult.status = currStatus;

            SaveCurrentResult(taskResult);
        }
    }
}
