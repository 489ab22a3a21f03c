/*
 * A media scene that lists video icons and plays the chosen video in a full-screen video screen.
 * Starting the scene pauses the background audio, and leaving it resumes the audio. Clicking an
 * unpurchased icon shows a purchase hint with its cost. Clicking a purchased icon plays it, and
 * OnMediaAlreadyBeenPaid plays the same stored index after payment. While a video plays, progress
 * callbacks send analytics once per viewing and add one to a play count keyed by file name.
 * Results are saved as "id:pausedAt;" entries for purchased icons and parsed back on load, and
 * entries that hold only an id are also accepted.
 */
using Cyvibex.Common;
using Cyvibex.Models.Results;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using System;
using UnityEngine;
using UnityEngine.UI;
using Cyvibex.Controllers;
using Cyvibex.Handlers;
using Cyvibex.IO;
using Cyvibex.TaskScripts;

using static Cyvibex.Utils.ColorUtils;
using static Cyvibex.TaskScripts.Common.TaskUtils;

namespace Cyvibex
{
    public class VideoScene : MediaBaseScene
    {
        /// <summary>
        /// Created on first ShowVideo and reused afterwards; the navi buttons and OnDestroy destroy
        /// it.
        /// </summary>
        private VideoScreen videoCtl;
        /// <summary>
        /// When set, its plays counter is refreshed after the stored count goes up.
        /// </summary>
        private Controllers.MediaIcon currentVideoIcon;
        /// <summary>
        /// Keeps analytics and play counting to once per viewing; SeekByProgressPct clears it.
        /// </summary>
        bool isAnalyticSend;

        protected override void OnStart()
        {
            if (CyvibexController.backgroundAudio.audioSource != null)
            {
                // On WebGL the pause goes through PauseAudio; on other platforms the source itself
                // is paused.
                if (CyvibexController.isWebGl)
                {
                    CyvibexController.backgroundAudio.PauseAudio(0f);
                }
                else
                {
                    CyvibexController.backgroundAudio.audioSource.Pause();
                }
            }
            mediaType = "video";
        }

        /// <summary>
        /// Places three buttons evenly from the left margin to its mirror position on the right:
        /// dist equals |initPosX|. Example: ScreenWidth 20, padding 1 and button size 5 give
        /// initPosX = -6.5, so the buttons sit at x = -6.5, 0 and 6.5.
        /// </summary>
        protected override void InitScene()
        {
            var iconsNumber = 3;

            var btnSize = new Vector2(CyvibexController.padding * 5, CyvibexController.padding * 5);
            var initPosX = -CyvibexController.ScreenWidth / 2 + CyvibexController.padding + btnSize.x / 2;
            var dist = Math.Abs(initPosX * 2) / (iconsNumber - 1);
            Vector3 naviPos = new Vector3(0, -CyvibexController.GetNaviBarHeight() / 2 - CyvibexController.padding / 6, -1);
            naviPos.x = initPosX;
            ButtonS_UI.CreateButtonS(naviArea.transform, naviPos, CyvibexController.ButtonTypes.Backward, btnSize).SubscribeOnButtonClick((string name) =>
            {
                GoBack();
            });
            naviPos.x += dist;
            buttonHomeScrt = ButtonS_UI.CreateButtonS(naviArea.transform, naviPos, CyvibexController.ButtonTypes.Home, btnSize);
            buttonHomeScrt.SubscribeOnButtonClick(OnButtonHomeScrt);
            naviPos.x += dist;
            buttonInfoScrt = ButtonS_UI.CreateButtonS(naviArea.transform, naviPos, CyvibexController.ButtonTypes.Info, btnSize);
            buttonInfoScrt.SubscribeOnButtonClick(OnButtonInfoScrt);

            // Taken only when an audio source exists; otherwise the stored setting keeps its
            // earlier value.
            if (CyvibexController.backgroundAudio.audioSource != null)
            {
                Settings.BackgroundAudioTime = CyvibexController.backgroundAudio.audioSource.time;
            }
        }

        private void OnSwitchMusicButton(bool isSwOn)
        {
        }
        private void OnDestroy()
        {
            if (videoCtl != null)
            {
                Destroy(videoCtl.gameObject);
            }
        }

        /// <summary>
        /// Undoes what the scene changed: it shows the border again and resumes background audio
        /// only if the audio is paused.
        /// </summary>
        protected override void OnBeforeLeavingTask()
        {
            if (Main.borderSpr != null)
            {
                Main.borderSpr.gameObject.SetActive(true);
            }
            if (CyvibexController.backgroundAudio.audioSource != null && CyvibexController.backgroundAudio.IsPausing())
            {
                CyvibexController.backgroundAudio.UnPauseAudio();
            }
        }

        /// <summary>
        /// Icons that are null or have no mediaPath are ignored. playedMediaIdx is set before the
        /// purchase check so that OnMediaAlreadyBeenPaid plays the same video. A score that doesn't
        /// parse leaves cost at 0.
        /// </summary>
        protected override void OnIconBtnsClick(int btnIdx)
        {
            var buttonIdx = btnIdx;
            var icon = mediaList[buttonIdx];
            if (icon != null && !string.IsNullOrEmpty(mediaList[buttonIdx].mediaPath))
            {
                playedMediaIdx = buttonIdx;

                if (!mediaList[buttonIdx].isPurchased)
                {
                    int.TryParse(icon.GetScore(), out int cost);
                    ShowHintDescription(cost, "PlayMusic", "", CyvibexController.padding);
                }
                else
                {
                    ShowVideo(mediaList[buttonIdx].mediaPath);
                }
            }
        }

        protected override void OnMediaAlreadyBeenPaid()
        {
            ShowVideo(mediaList[playedMediaIdx].mediaPath);
        }

        /// <summary>
        /// Reuses or creates the screen, turns subtitles and looping off, and sets
        /// hideNaviBarOnDestroy for system lessons. It then shows the navigation bar, and for
        /// system lessons switches the bar to video mode and hooks its buttons. An empty path
        /// becomes an empty URL. Finally it hides the scene's own navi area and border and
        /// subscribes to progress.
        /// </summary>
        void ShowVideo(string videoPath)
        {
            if (videoCtl == null)
            {
                videoCtl = VideoScreen.CreateVideoScreen(
                    transform,
                    new Vector2(CyvibexController.ScreenWidth, CyvibexController.ScreenHeight),
                    new Vector3(0, 0, -200));
            }
            videoCtl.EnableSubTitles(false);
            videoCtl.IsLopping = false;
            videoCtl.hideNaviBarOnDestroy = task.lesson.isSystem;

            CyvibexController._NavigationBar.SetVisible(true);
            if (task.lesson.isSystem)
            {
                CyvibexController._NavigationBar.SetMode(CyvibexController.NaviMode.Video);
                CyvibexController._NavigationBar.FwdButtonScrt.SubscribeOnButtonClick(OnButtonInfoScrt);
                CyvibexController._NavigationBar.SubscribeOnNaviButtons(OnClickNaviBtns);
            }

            string url = string.IsNullOrEmpty(videoPath) ? string.Empty : Storage.GetUrlFromPath(videoPath);
            videoCtl.DownloadVideoAndPlay(url);
            naviArea.SetActive(false);

            if (AppConfig.EnableHomeSceneBorder && Main.borderSpr != null)
            {
                Main.borderSpr.gameObject.SetActive(false);
            }
            videoCtl.animStoryProgress.Show(AnimStoryProgress.ShowMode.up);
            videoCtl.SubscribeOnProgress(SeekByProgressPct);
        }



        /// <summary>
        /// pct is on the same scale as ListenedThreshold; the 10–20 window clears the flag so that
        /// a replay which passes the threshold again counts again. The count key is the URL text
        /// after the last '/', cut at the first '?'. Example: a/b/clip.mp4?x=1 gives clip.mp4.
        /// </summary>
        void SeekByProgressPct(float pct)
        {
            // for task/video Analytic we will send data when movie reaches "defaultListenedThreshold"
            if (pct > 10 && pct < 20)
            {
                isAnalyticSend = false;
            }

            if (!isAnalyticSend && pct >= AudioControlBase.ListenedThreshold)
            {
                SendPlaybackAnalytics();
                isAnalyticSend = true;

                var url = videoCtl.videoPlayer.url;
                var videoPath = url.Substring(url.LastIndexOf("/") + 1);
                var qPos = videoPath.IndexOf("?");
                 
                // The cut happens only when '?' is not the first character; IndexOf returns -1
                // when there is no '?', and the name is then used whole.
                if (qPos > 0)
                {
                    videoPath = videoPath.Substring(0, qPos);
                }
                 
                int playCount = MediaIcon.GetPlayCount(videoPath);
                MediaIcon.SetPlayCount(videoPath, playCount + 1);
                
                if (currentVideoIcon != null)
                {
                    currentVideoIcon.UpdatePlaysCounter();
                }
            }
           
        }

        /// <summary>
        /// Info opens the info view and leaves the video playing. Any other button restores the
        /// navi area and border and destroys the video screen. After that, Unity's overloaded ==
        /// makes videoCtl compare equal to null, so the next ShowVideo creates a new screen. Home
        /// also leaves the lesson.
        /// </summary>
        void OnClickNaviBtns(CyvibexController.ButtonTypes btnType)
        {
            if (btnType == CyvibexController.ButtonTypes.Info)
            {
                OnButtonInfoScrt(0); ;
                return;
            }

            naviArea.SetActive(true);
            if (AppConfig.EnableHomeSceneBorder && Main.borderSpr != null)
            {
                Main.borderSpr.gameObject.SetActive(true);
            }
            if (videoCtl != null)
            {
                Destroy(videoCtl.gameObject);
            }
            if (btnType == CyvibexController.ButtonTypes.Home)
            {
                CyvibexController._LessonNavigation.GoHome();
            }
        }

        protected override void OnSceneUpdate()
        {
        }
        /// <summary>
        /// Only records the index; playback is not started here.
        /// </summary>
        protected override void OnClickReplayButton(int iconIdx)
        {
            playedMediaIdx = iconIdx;
        }

        #region Results
        /// <summary>
        /// Does nothing in preview mode, without a task, or when no icon is purchased. Each
        /// purchased icon adds "id:pausedAt;", with pausedAt formatted to two decimals, or "0" if
        /// it is not positive. Example: A paused at 12.5 and B at 0 give "A:12.50;B:0;". The first
        /// save from NotInit changes the status to FullyViewed and turns on the star score on exit.
        /// </summary>
        protected override void SaveSceneResult()
        {
            if (PreviewMode)
            {
                return;
            }
            if (task == null)
            {
                Debug.LogWarning("no task init, can't save result!");
                return;
            }
            var openedMediasNumb = mediaList.FindIndex(m => m.isPurchased == true);
            if (openedMediasNumb == -1)
            {
                return;
            }
            string answerIdsStr = string.Empty;
            foreach(var icon in mediaList)
            {
                if (icon.isPurchased)
                {
                    answerIdsStr += icon.Id + ":" + (icon.pausedAt > 0 ? icon.pausedAt.ToString("N2") : "0") + ";";
                }
            }

            if (currStatus == TaskResult.Status.NotInit)
            {
                bShowStarScoreOnExit = true;
                currStatus = TaskResult.Status.FullyViewed;
            }
            var thisTaskResult = new TaskChooseAnswersResult(task.taskId);
            if (!string.IsNullOrEmpty(answerIdsStr) )
            {
                if (DEBUG) Dbg.Log("*** SaveResult !!! taskId = " + thisTaskResult.taskId + " result.answersStr = " + result.answersStr + " answersIdxsStr = " + answerIdsStr, Color.magenta);

                thisTaskResult.answersStr = answerIdsStr;
            }
            else
            {
                thisTaskResult.answerIds = null;
            }

            SaveCurrentResult(thisTaskResult);
        }//EOF SaveResult        

        /// <summary>
        /// First, icons already downloaded are marked purchased and paid, and shareable if the task
        /// allows it. Then the saved string is applied: entries are split on ';', and each is
        /// either "id" or "id:position". Ids that match no icon are ignored.
        /// </summary>
        protected override void LoadResult()
        {
            foreach (var icon in mediaList)
            {
                if (icon != null && icon.IsDownloaded)
                {
                    icon.isDownloded = true;
                    icon.isPurchased = true;
                    icon.Paid();

                    if (task.allowSharingAndSaving)
                    {
                        icon.CanBeShared();
                    }
                }
            }

            if (result != null && !string.IsNullOrEmpty(result.answersStr))
            {
                var openedTaskIdxs = result.answersStr.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var s in openedTaskIdxs)
                {
                    // parts has two slots, so an entry with only an id leaves parts[1] null, and
                    // the IsNullOrEmpty check then skips restoring its position.
                    string[] parts = new string[2];
                    parts[0] = s;
                    if (s.IndexOf(':') > -1) // if new service:
                    {
                        parts = s.Split(':');
                    }
                    // Only the first icon with a matching Id is updated.
                    var thisIconIdx = mediaList.FindIndex(a => a.Id == parts[0]);
                    if (thisIconIdx > -1)
                    {
                        mediaList[thisIconIdx].isPurchased = true;
                        mediaList[thisIconIdx].Paid();
                        // load pausedAt progress:
                        if (!string.IsNullOrEmpty(parts[1]) && float.TryParse(parts[1], out float position))
                        {
                            mediaList[thisIconIdx].pausedAt = position;
                        }
                        if (DEBUG) Dbg.Log("!!!!!! === LoadResult Video '" + mediaList[thisIconIdx].TitleText + "' is opens", Color.green);
                    }
                }
            }
            else
            {
                Dbg.Log(" LoadResult = NULL", Color.green);
            }
        }

        #endregion
    }
}
