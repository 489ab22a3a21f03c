/*
 * Keeps two static name lists, music and story, matched to their "New" counterparts and stored in
 * PlayerPrefs as space-separated strings. The scene itself is a choose-answers task that has no
 * right or wrong answer. When its answers are created, it follows each answer's target task,
 * recursively, to find the answer whose audio is the current background music, and puts a circular
 * progress ring on that answer's image. Each frame, UpdateThis feeds background-audio progress
 * into that ring. SetOnStart adds a back button and a music toggle, RunTask starts the music, and
 * the result overrides do nothing.
 */
using Cyvibex.TaskScripts.Common;
using Cyvibex.Models.Results;
using Cyvibex.Models.Tasks;
using System.Collections.Generic;
using System.Linq;
using Cyvibex.Controllers;
using System;
using UnityEngine;
using Cyvibex.Handlers;
using Cyvibex.Utils;
using Cyvibex.Common;
using Cyvibex.Models.TaskParts;
using Cyvibex.IO;

using static Cyvibex.TaskScripts.Common.TaskUtils;

namespace Cyvibex.TaskScripts
 {
    public class ShopScene : TaskChooseAnswersImagesScript
    {
        /// <summary>
        /// The property getter hands out this same list instance, so callers can still change its
        /// contents; within this class, only UpdateMediaLists and ResetMediaLists change it.
        /// </summary>
        private static List<string> _musicListCurrent = new List<string>();
        public static List<string> MusicListCurrent { get { return _musicListCurrent; } }
        /// <summary>
        /// Target set for UpdateMediaLists, which makes _musicListCurrent match it; loading from
        /// disk replaces the whole list object.
        /// </summary>
        public static List<string> MusicListNew = new List<string>();
        private static List<string> _storyListCurrent = new List<string>();
        public static List<string> StoryListCurrent { get { return _storyListCurrent; } }

        public static List<string> StoryListNew = new List<string>();

        /// <summary>
        /// Makes each current list hold the same names as its New list. Names missing from New are
        /// removed, new names are appended at the end, and the remaining entries keep their order.
        /// Returns true if either list changed. Example: current [a, b] and new [b, c] gives [b,
        /// c], writes "b c " under "musicList", and returns true.
        /// </summary>
        public static bool UpdateMediaLists(bool loadFromDisk = false)
        {
            var isChanged = false;
            if (loadFromDisk)
            {
                // The split on spaces with RemoveEmptyEntries drops the empty piece left by the
                // trailing space that the save loop writes.
                MusicListNew = PlayerPrefs.GetString("musicList", "").Split(new char[] { ' ' },
                StringSplitOptions.RemoveEmptyEntries).ToList();
                StoryListNew = PlayerPrefs.GetString("storyList", "").Split(new char[] { ' ' },
                    StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            // isChangedIn tracks one list at a time, so each PlayerPrefs key is rewritten only
            // when its own list changed; isChanged collects changes for the return value.
            var isChangedIn = false;

            // The loop walks a copy because Remove changes the list, and enumerating the original
            // would throw InvalidOperationException.
            foreach (var str in _musicListCurrent.ToList())
            {
                if (MusicListNew.FindIndex(s => s == str) < 0)
                {
                    _musicListCurrent.Remove(str);
                    isChangedIn = isChanged = true;
                }
            }
            // Checking the current list before each Add means a name repeated in MusicListNew is
            // added only once.
            foreach (var str in MusicListNew)
            {
                if (_musicListCurrent.FindIndex(s => s == str) < 0)
                {
                    _musicListCurrent.Add(str);
                    isChangedIn = isChanged = true;
                }
            }
            if (isChangedIn)
            {
                // Cleared here so that the story pass below reports only its own changes.
                isChangedIn = false;
                var str = string.Empty;
                foreach (var s in _musicListCurrent)
                {
                    // Each name gets a trailing space, so [b, c] is stored as "b c ".
                    str += s + " ";
                }
                PlayerPrefs.SetString("musicList", str);
            }

            foreach (var str in _storyListCurrent.ToList())
            {
                if (StoryListNew.FindIndex(s => s == str) < 0)
                {
                    _storyListCurrent.Remove(str);
                    isChangedIn = isChanged = true;
                }
            }
            foreach (var str in StoryListNew)
            {
                if (_storyListCurrent.FindIndex(s => s == str) < 0)
                {
                    _storyListCurrent.Add(str);
                    isChangedIn = isChanged = true;
                }
            }
            if (isChangedIn)
            {
                var str = string.Empty;
                foreach (var s in _storyListCurrent)
                {
                    str += s + " ";
                }
                PlayerPrefs.SetString("storyList", str);
            }
            return isChanged;
        }

        /// <summary>
        /// Clears the lists in place without touching PlayerPrefs, so a later
        /// UpdateMediaLists(true) reloads the stored names.
        /// </summary>
        public static void ResetMediaLists()
        {
            _musicListCurrent.Clear();
            MusicListNew.Clear();
            _storyListCurrent.Clear();
            StoryListNew.Clear();
        }

        /// <summary>
        /// Assigned only when an answer's audio matches the background audio; UpdatePlayProgress
        /// does nothing while it is null.
        /// </summary>
        Common.CircleTimerScript musicCircleTimer;
        /// <summary>
        /// Makes the first playing frame call UpdateProgress with -1 instead of real progress.
        /// </summary>
        bool isInitProgress;

        protected override void SetOnStart()
        {
            base.SetOnStart();          
            CyvibexController.backgrdMusicController.FixMusicOnState();
            AddNaviButtons();
        }

        /// <summary>
        /// Marks the task Done right away, removes the background image, reads the background audio
        /// path once, and then checks the answer objects in array order.
        /// </summary>
        public override void OnCreateAnswers()
        {
            currStatus = TaskResult.Status.Done;
            BackgroundImageScript.DestroyGO();           
            var bgAudioPath = CyvibexController.backgrdMusicController.backgrdAudioPath;

            for (int i = 0; i < answerObjects.Length; i++)
            {
                var imageTrf = answerObjects[i].transform.Find("image");
                // The scale is multiplied, not set. SetMusicCircleTimer later reads this reduced
                // localScale.x to size the ring.
                imageTrf.localScale *= 0.94f;//make Zoomed Animation = OFF for all images in ShopScene 

                var answId = answerObjects[i].GetComponent<ItemAnim>().itemId;
                var answer = answers[answId];
                var goToTaskId = answer.gotoTaskId;

                if (goToTaskId == -1)
                {
                    // Because this is break and not continue, any answer objects after this one
                    // are not checked either.
                    break;//last media answer topull button. (it has taskId = -1)
                }
                else
                {
                    FindAnswerPlaying(goToTaskId, answer, bgAudioPath, imageTrf);
                }
            }

            // add enableBgMusicCheckBox
            if (task.isCustomized && Features.HasFlag("enableBgMusicCheckBox"))
            {
                CreateBgMusicCheckBox();
            }
        }

        /// <summary>
        /// Depth-first search of the task graph. For each answer of the target task that has images
        /// and some text, it either follows the answer's further link or compares the answer's
        /// audio path with bgAudioPath. imageTrf is passed down unchanged, so a match found at any
        /// depth puts the ring on the top-level shop icon.
        /// </summary>
        void FindAnswerPlaying(int gotoTaskId, Answer answer, string bgAudioPath, Transform imageTrf)
        {
            var goToTask = (TaskChooseAnswers)CyvibexController._LessonScene.lesson.GetTaskById(gotoTaskId);

            // A task id that can't be found ends this branch only.
            if (goToTask == null)
            {
                return;
            }
            // Every visited target task has its shop_tag overwritten, depending on whether the
            // answer leading to it is marked correct.
            if (answer.isCorrect)
            {
                goToTask.shop_tag = "allButThisLg";
            }
            else
            {
                goToTask.shop_tag = "";
            }
            for (int i = 0; i < goToTask.answers.Length; i++)
            {
                if (goToTask.answers[i].imagePaths != null && goToTask.answers[i].imagePaths.Length != 0)
                {
                    // Answers whose text and first image text are both empty are skipped.
                    if (string.IsNullOrEmpty(goToTask.answers[i].text) && string.IsNullOrEmpty(goToTask.answers[i].imageTexts[0]))
                    {
                        continue;
                    }
                    var moreGoToTaskId = goToTask.answers[i].gotoTaskId;
                    // A gotoTaskId above -1 links to another task, so the search goes deeper
                    // instead of checking audio here.
                    if (moreGoToTaskId > -1)
                    {
                        FindAnswerPlaying(moreGoToTaskId, goToTask.answers[i], bgAudioPath, imageTrf);
                    }
                    else
                    {
                        if (!goToTask.IsAnswRelevantByLang(i))
                        {
                            continue;
                        }
                        var answerImagePath = goToTask.answers[i].imagePaths[0];
                        /// personal AnswerAudio with Icon names:	
                        if (! string.IsNullOrEmpty(goToTask.answers[i].imageSoundPath))
                        {
                            // The path is the lesson's audio folder joined to the answer's sound
                            // file name, and it must equal bgAudioPath exactly.
                            var path = task.lesson.audiosPath + goToTask.answers[i].imageSoundPath;
                            if (bgAudioPath == path)
                            {
                                SetMusicCircleTimer(imageTrf);
                            }
                        }
                        else if (goToTask.answers[i].isDefaultAudio)
                        {
                            // Answers without their own sound but marked isDefaultAudio are
                            // compared with the default music path.
                            var path = Controllers.BackgrdMusicController.DEFAULT_MUSIC_PATH;
                            if (bgAudioPath == path)
                            {
                                SetMusicCircleTimer(imageTrf);
                            }
                        }
                    }
                }
            }// for answs
        } 

        /// <summary>
        /// Ring size is the collider size times the image's x scale, then 98% of that. Example: a
        /// 2×2 collider at scale 0.94 gives 1.88, and the stroke quad is 1.8424. The quad becomes a
        /// child of the image at local z -0.3, and the CircleTimerScript is added to the image
        /// itself.
        /// </summary>
        void SetMusicCircleTimer(Transform imageTrf)
        {
            var strokeSize = imageTrf.GetComponent<BoxCollider>().size *imageTrf.localScale.x;
            var strokeQuadGo = CreateSpriteQuad(Resources.Load("Textures/stroke_128x128") as Texture2D, strokeSize * 0.98f);
            strokeQuadGo.transform.SetParent(imageTrf);
            strokeQuadGo.transform.localPosition = new Vector3(0, 0, -0.3f);
            musicCircleTimer = imageTrf.gameObject.AddComponent<CircleTimerScript>();
            musicCircleTimer.SetShowMode(_isShowAsPeriscop: false, _isShowText: false, parentScale: 0.915f,
            _radiusMaxShift: 16, color: ColorUtils.HexToColor("#e06934"), _radiusMinShift: 26);
        }

        /// <summary>
        /// starts Audio playing
        /// </summary>
        public override void RunTask(bool isNavigationEnable = true)
        {
            // The base call always gets false, so navigation stays off whatever the caller passes.
            isShowDonePanelOnDone = false;//don't show!
            base.RunTask(false);
            CyvibexController.backgrdMusicController.PlayBackgrdMusic();
        }

        protected override void UpdateThis()
        {
            base.UpdateThis();
            UpdatePlayProgress();
        }

        /// <summary>
        /// The ring changes only while the background source exists and is playing; when playback
        /// is paused or stopped, it keeps its last value.
        /// </summary>
        private void UpdatePlayProgress()
        {
            if (musicCircleTimer != null && CyvibexController.backgroundAudio.audioSource != null)
            {
                if (CyvibexController.backgroundAudio.IsPlaying())
                {
                    if (!isInitProgress)
                    {
                        isInitProgress = true;
                        musicCircleTimer.UpdateProgress(-1, isSector: false);
                    }
                    else
                    {
                        musicCircleTimer.UpdateProgress(CyvibexController.backgroundAudio.playProgress, isSector: false);
                    }
                }
            }
        }

        private void AddNaviButtons()
        {
            // Both buttons are squares five paddings wide. Example: padding 1 and ScreenHeight 20
            // give y = -10 + 2.5 + 0.7 = -6.8, so the button's bottom edge sits 0.7 padding above
            // the screen bottom.
            var btnSize = new Vector2(CyvibexController.padding * 5, CyvibexController.padding * 5);
            Vector3 naviPos = new Vector3(0, -CyvibexController.ScreenHeight / 2 + btnSize.y / 2 + CyvibexController.padding * 0.7f, CyvibexController.naviBarPosZ);

            naviPos.x = -CyvibexController.ScreenWidth / 2 + CyvibexController.padding + btnSize.x / 2;
            ButtonS_UI.CreateButtonS(transform, naviPos, CyvibexController.ButtonTypes.Backward, btnSize).SubscribeOnButtonClick((string name) =>
            {
                // A task inside another task's group goes back by popping the lesson's task stack
                // and opening that task with a forced overlay; other tasks go home.
                if (task.belongsToGroupId > -1 && task.belongsToGroupId != task.taskId)
                {
                    var goToId = CyvibexController._LessonScene.lesson.GetTaskIdxByTaskId(CyvibexController._LessonScene.TasksStackPop);
                    CyvibexController._LessonNavigation.GoToTask(goToId, true, false, transMode: CyvibexController.TransitionMode.ForceOverlay);
                }
                else
                {
                    CyvibexController._LessonNavigation.GoHome();
                }
            });

            // The music toggle is centred horizontally on the same row as the back button.
            naviPos.x = 0;
            MusicButtonController.CreateInstance(transform, btnSize, naviPos, false).SubscribeOnSwitchState(new Action<bool>((isSwOn) =>
            {
                CyvibexController.SwitchMusicPlayback(isSwOn);
            }));
        }

        /// <summary>
        /// The shop keeps no result: save and load are no-ops, and CheckAllCorrect always reports
        /// false.
        /// </summary>
        public override void SaveResult()
        {
            return;
        }
        public override bool CheckAllCorrect(bool isLoad = false)
        {
            return false;
        }
        public override void LoadResult()
        {
            return;
        }
    }
}
