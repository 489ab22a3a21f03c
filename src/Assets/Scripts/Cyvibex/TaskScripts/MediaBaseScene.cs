/*
 * Shows the media answers of a task (audio, video or music) as a grid of icons in a scrolling work
 * area, and handles unlocking them with score, sharing or saving their files, and analytics. Start
 * loads the task and its result, runs the OnStart hook and passes SetAreas as the area-loading
 * callback. SetAreas builds the navigation area, calls CreateIcons, which builds the grid and
 * scroller, then runs the InitScene and LoadResult hooks and starts the task. Subclasses do the
 * actual playback through the protected virtual hooks. Sharing events come from SharingDialog and
 * go through a captcha until one is passed.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using DG.Tweening;

using Cyvibex.Models.Tasks;
using Cyvibex.Utils;
using Cyvibex.Common;
using Cyvibex.IO;
using Cyvibex.L10n;
using Cyvibex.Controllers;
using Cyvibex.Models.Results;
using Cyvibex.Events;
using Cyvibex.Handlers;
using Cyvibex.TaskScripts.Common;

namespace Cyvibex.TaskScripts
{
    /// <summary>
    /// Unity calls Start, Update, OnEnable and OnDisable on this class; mediaList, imgIdxs and
    /// playedMediaIdx tie each icon back to its answer in the task.
    /// </summary>
    public class MediaBaseScene : TaskScript
    {
        protected TaskChooseAnswers task;
        protected TaskChooseAnswersResult result;

        protected float workAreaPosYtop;
        protected GameObject naviArea;
        protected ButtonS_UI buttonHomeScrt;
        protected ButtonS_UI buttonInfoScrt;
        protected ButtonS_UI playModeBtn;
        protected MusicButtonController musicBtnCtrl;

        protected Vector2 naviAreaSize;

        private protected ScrollingHandler scroller;

        protected GameObject iconsConteinerObj;
        protected float contentHeight;
        protected float iconSize;
        protected int iconsCount;

        /// <summary>
        /// Maps icon position to answer index in task.answers, in the same order as mediaList;
        /// position 0 holds the default-audio answer when there is one.
        /// </summary>
        protected List<int> imgIdxs = new List<int>();
        /// <summary>
        /// Index into mediaList of the current item; -1 means none, and IsTrackIdxValid guards
        /// every use that checks it.
        /// </summary>
        protected int playedMediaIdx = -1;
        /// <summary>
        /// Captured from Settings.MusicOn in Start so that IconPlayButtonSetEnable only turns music
        /// back on when it was on at scene start.
        /// </summary>
        protected bool musicBtnOnLastState;
        protected List<MediaIcon> mediaList = new List<MediaIcon>();

        protected static bool DEBUG = false;
        /// <summary>
        /// Static, so it is shared by all instances; it is set from the "work" area in SetAreas and
        /// later colours the scroll lines.
        /// </summary>
        protected static Color workAreaFontColor;

        private enum shareType
        {
            OS_Specific_Sharing,
            SaveToDisk
        }
        /// <summary>
        /// Set by an icon's share button before the dialog raises its events; DoShareMedia reads
        /// mediaList at this index.
        /// </summary>
        private int shareIconIdx = -1;
        private shareType picSharingPrivacyDialogDestination;
        protected string mediaType = "";

        /// <summary>
        /// Remembers which action was requested (true for OS sharing, false for saving to disk) so
        /// that OnCaptchaOkButtonClick resumes the right one after the captcha.
        /// </summary>
        private bool captchaSuccesSharePic = true;

        protected void UpdatePausedAt(string mediaId, float time = 0)
        {
            // Icons are looked up by the answer id string given at creation; an unknown id is
            // ignored, and a time of 0 resets the stored position.
            int idx = mediaList.FindIndex(m => m.Id == mediaId);
            if (idx > -1)
            {
                mediaList[idx].pausedAt = time;
            }
        }

        void Start()
        {
            task = (TaskChooseAnswers)InitCurrentTask();
            // Without a task, no areas are loaded and none of the hooks run.
            if (task == null) return;
            result = (TaskChooseAnswersResult)LessonResult.GetTaskResult(task);
            
            // Runs before the areas load, so subclasses can prepare state before any icon exists.
            OnStart();
            musicBtnOnLastState = Settings.MusicOn;
            // The rest of the setup continues in SetAreas once the areas are available.
            LoadTaskAreas(SetAreas);
        }
        //MARK: SetAreas
        void SetAreas(Models.Tasks.Task.Area[] areasData, BoxCollider bkgCollider)
        {
            foreach (Models.Tasks.Task.Area areaData in areasData)
            {
                // Only the "work" and "work2" areas get handling here; any other name is ignored.
                if (areaData.name == "work")
                {
                    workAreaFontColor = areaData.fontColor;
                }
                else if (areaData.name == "work2")
                {
                    Vector3 wPos = oWorkArea2.transform.localPosition;
                    // A z of -50 brings the hint panel in front of the other content.
                    wPos.z = -50;
                    oWorkArea2.transform.localPosition = wPos;
                    ISunText txt = UTextCreate.CreateUiTextGO(oWorkArea2, "panelText", true);
                    txt.color = Color.white;
                    txt.SetShadow(CyvibexController.defaultBlackColor, new Vector2(0, 0));
                    txt.alignment = TextAnchor.MiddleCenter;
                    txt.Pivot = new Vector2(0.5f,0.5f);
                    // The text box fills the screen width and the panel height, each minus four
                    // paddings.
                    txt.TextContainerSize = new Vector2(CyvibexController.ScreenWidth - CyvibexController.padding * 4, oWorkArea2.GetComponent<BoxCollider>().size.y - CyvibexController.padding * 4);
                    txt.FontSize(40, 15);
                    txt.text = task.simpleTextHint;
                }
            }

            naviArea = new GameObject("naviArea");
            naviArea.transform.SetParent(this.transform);
            // The collider spans the full screen width and the navigation bar height; RunTask
            // later decides whether this area is shown.
            BoxCollider bCol = naviArea.AddComponent<BoxCollider>();
            bCol.size = new Vector3(CyvibexController.ScreenWidth, CyvibexController.GetNaviBarHeight(), 1);
            // This places the bar near the screen bottom: y = -ScreenHeight/2 + bar height + 0.2
            // padding.
            naviArea.transform.localPosition = new Vector3(0, -CyvibexController.ScreenHeight/2 + CyvibexController.GetNaviBarHeight() + CyvibexController.padding * 0.2f, CyvibexController.naviBarPosZ);
            // Top edge of the work area in local coordinates: center y plus half the collider
            // height, so a center at 100 with height 800 gives 500. CreateIcons lays out the icons
            // from this value, so it must be set before that call.
            workAreaPosYtop = oWorkArea.transform.localPosition.y + oWorkArea.GetComponent<BoxCollider>().size.y/2;

            Vector3 tPos = transform.localPosition;
            tPos.z = -10f;
            transform.localPosition = tPos;

            // InitScene and LoadResult run after this, so subclasses and stored results can refer
            // to mediaList.
            CreateIcons();

            InitScene();
            LoadResult();
            HideLoadingIndicator(false);

            // _loaded is set before SetTask starts the task.
            _loaded = true;
            SetTask();
        }
        // MARK: Button functions
        protected void OnButtonHomeScrt(int btnIdx)
        {
            GoToHome();
            // Cleared after navigation starts, marking the scene as no longer loaded.
            _loaded = false;
        }
        protected void OnButtonInfoScrt(int btnIdx)
        {
            ShowInfo();
        }
        //MARK: CreateIcons

        private void CreateIcons()
        {
            // imgPaths is used only for the emptiness check; icon creation reads the paths back
            // through imgIdxs.
            List<string> imgPaths = new List<string>();
            int defaultAudioIdx = -1;

            // all our paths

            for (int i = 0; i < task.answers.Length; i++)
            {
                // Answers without images are skipped without a warning.
                if (task.answers[i].imagePaths == null || task.answers[i].imagePaths.Length == 0) continue;
                

                // An answer needs a non-empty first image text; otherwise a warning is logged and
                // the answer is left out.
                if (!string.IsNullOrEmpty(task.answers[i].imageTexts[0]))
                {
                    if(!task.IsAnswRelevantByLang(i)) continue;

                    // Only the first default-audio answer is held back to be placed first; any
                    // later one goes to the else branch and is listed like an ordinary answer.
                    if (task.answers[i].isDefaultAudio && defaultAudioIdx == -1)
                    {
                        defaultAudioIdx = i;
                    }
                    else
                    {
                        imgPaths.Add(task.answers[i].imagePaths[0]);
                        imgIdxs.Add(i);
                    }
                }
                else
                {
                    Dbg.LogDevWarning("Answer not created!  need imageText", "imageText is empty", "MediaBaseScene");
                }
            }

            if(defaultAudioIdx > -1)
            {
                // For answers 0 (plain), 1 (default audio) and 2 (plain), imgIdxs ends as [1, 0,
                // 2].
                imgPaths.Insert(0, task.answers[defaultAudioIdx].imagePaths[0]);
                imgIdxs.Insert(0, defaultAudioIdx);
            }


            // With no usable answer, the loading indicator is hidden and the user is sent home.
            if (imgPaths == null || imgPaths.Count == 0)
            {
                HideLoadingIndicator(false);
                Debug.LogWarning("There are no textures for icons!");
                GoToHome();
                return;
            }

            iconsCount = imgIdxs.Count;
            string[] someMediaPaths = new string[iconsCount];

            // A video URL wins over the sound path. A sound path is prefixed with the lesson's
            // audiosPath, and an answer with neither gets the default music path.
            for (int i = 0; i < iconsCount; i++)
            {
                string imgSoundPath = task.answers[imgIdxs[i]].imageSoundPath;

                if (!string.IsNullOrEmpty(imgSoundPath))
                {
                    someMediaPaths[i] = task.lesson.audiosPath + imgSoundPath;
                }
                else
                {
                    someMediaPaths[i] = BackgrdMusicController.DEFAULT_MUSIC_PATH;
                }

                
                string videoPath = task.answers[imgIdxs[i]].imageVideoUrl;

                if (!string.IsNullOrEmpty(videoPath))
                {
                    someMediaPaths[i] = videoPath;
                }
            }

            // The fallback only runs when the first path is empty. It fills each slot from
            // taskObjects at the answer's index: audio objects give their path, and lastIdx
            // remembers the last one. An answer index past the end of taskObjects reuses that
            // object, which starts at index 0.
            if (someMediaPaths.Length == 0 || string.IsNullOrEmpty(someMediaPaths[0]))
            {
                //Если answer не содержат путей к видео или музыке, то пытаемся взять из taskObjects:
                if(task.taskObjects!= null)
                {
                    int lastIdx = 0;
                    for (int i = 0; i < someMediaPaths.Length; i++)
                    {
                        if (imgIdxs[i] < task.taskObjects.Length)
                        {
                            if (task.taskObjects[imgIdxs[i]].type == "audio")
                            {
                                TEventObjectAudio eventAudio = (TEventObjectAudio)task.taskObjects[imgIdxs[i]];
                                someMediaPaths[i] = eventAudio.audioPath;
                                lastIdx = imgIdxs[i];
                            }
                        }
                        else
                        {
                            TEventObjectAudio eventAudio = (TEventObjectAudio)task.taskObjects[lastIdx];
                            someMediaPaths[i] = eventAudio.audioPath;
                        }

                    }
                }
            }
            
            if (someMediaPaths.Length == 0)
            {
                HideLoadingIndicator(false);
                Debug.LogWarning("There are no audio files for the music scene!");
                GoToHome();
                return;
            }

            // icons

            int colCount = MediaIcon.IconsColumnCount;
            Vector2 padSpace = new Vector2(CyvibexController.padding * 5, CyvibexController.padding * 3);
            // Icon width is the screen width minus (columns + 1) gaps, divided by the columns.
            // With width 1000, gap 50 and 3 columns this is (1000 - 200) / 3 ≈ 266.7.
            iconSize = (CyvibexController.ScreenWidth - (padSpace.x * (colCount + 1))) / colCount;
            if (iconSize*1.5f >= oWorkArea.GetComponent<BoxCollider>().size.y)
            {
                // Each row needs 1.5 icon heights. When that does not fit the work area, the icon
                // shrinks to height / 1.5 and the leftover width is spread over the columns + 1
                // gaps. A height of 300 gives an icon of 200 and gaps of (1000 - 600) / 4 = 100.
                iconSize = oWorkArea.GetComponent<BoxCollider>().size.y / 1.5f;
                padSpace.x = (CyvibexController.ScreenWidth - (iconSize*colCount)) / (colCount + 1);
            }
            // Ceiling division: 7 icons in 3 columns give 2 + 1 = 3 rows.
            int rowCount = iconsCount / colCount + (iconsCount % colCount == 0 ? 0 : 1);
            // The extra 0.15 icon height leaves a bottom margin below the last row.
            contentHeight = (iconSize * 1.5f) * rowCount + iconSize * 0.15f;

            iconsConteinerObj = new GameObject("IconsConteinerObj");
            iconsConteinerObj.transform.SetParent(oWorkArea.transform);
            iconsConteinerObj.transform.localPosition = Vector3.zero;
            Vector3 tPosN = iconsConteinerObj.transform.localPosition;
            tPosN.z = -1f;
            iconsConteinerObj.transform.localPosition = tPosN;
            BoxCollider2D bc2d = iconsConteinerObj.AddComponent<BoxCollider2D>();
            bc2d.size = new Vector2(CyvibexController.ScreenWidth, contentHeight);
            // With the offset set to -height/2 + workAreaPosYtop, the collider's top edge lines up
            // with the top of the work area and the content grows downward.
            bc2d.offset = new Vector2(0, -bc2d.size.y / 2 + workAreaPosYtop);
            for (int i = 0; i < iconsCount; i++)
            {
                // The answer id becomes the icon Id, which UpdatePausedAt uses for its lookup.
                MediaIcon icon = MediaIcon.CreateIcon(task.answers[imgIdxs[i]].id.ToString(), task.answers[imgIdxs[i]].imagePaths[0]);
                icon.transform.SetParent(iconsConteinerObj.transform);
                icon.name = "icon_" + i;
                icon.GetComponent<Canvas>().overrideSorting = true;
                icon.iconIdx = i;
                // The scale maps the icon's preferred width onto iconSize.
                float scale = iconSize / icon.prefSize.x;
                Vector3 tScale = icon.transform.localScale;
                tScale *= scale;
                icon.transform.localScale = tScale;
                int col = i % colCount;
                int row = i / colCount;
                // The x position is the left gap plus col × (size + gap) plus half an icon,
                // shifted by half the screen to center the origin. Column 0 gives 50 + 133.3 - 500
                // ≈ -316.7.
                float iPosX = padSpace.x + col * (iconSize + padSpace.x) + iconSize * 0.5f - CyvibexController.ScreenWidth / 2;
                // Rows step down by 1.5 icon heights from the work-area top, after the vertical
                // gap and an extra seven paddings.
                float iPosY = workAreaPosYtop - iconSize * 0.5f - (padSpace.y + row * (iconSize * 1.5f)) - CyvibexController.padding * 7.0f;
                Vector3 tPos = new Vector3(iPosX, iPosY, -CyvibexController.padding * 0.1f);
                icon.transform.localPosition = tPos;
                icon.SetTexts(task.answers[imgIdxs[i]].imageTexts[0], task.answers[imgIdxs[i]].text);
                icon.mediaPath = someMediaPaths[i];
                // Button ids are icon positions, so OnIconBtnsClick receives an index into
                // mediaList.
                icon.iconButton.Id = i;
                icon.iconButton.SubscribeOnButtonClick(OnIconBtnsClick);
                icon.shareBtn.Id = i;
                // The lambda captures this icon to supply the share texture and records its index
                // for DoShareMedia.
                icon.shareBtn.SubscribeOnButtonClick( (int idx) => {
                    SharingDialog.Show(icon.GetTextureForShare(), true);
                    shareIconIdx = idx;
                });
                icon.SubscribeOnReplayClick(OnClickReplayButton);
                icon.SubscribeOnRewindDownClick(OnClickRewindDownButton);
                icon.SubscribeOnRewindUpClick(OnClickRewindUpButton);
                if(Settings.IsDiscountAvailable) icon.DiscountLable(true);
                icon.SetScore(task.points.ToString());
                // On a free task (zero points), every icon counts as purchased at once.
                if (task.points == 0)
                {
                    icon.isPurchased = true;
                    icon.Paid();
                }
                icon.UpdatePlaysCounter();
                mediaList.Add(icon);
            }
            // The scroller is attached after the container has its content-sized collider.
            InitScrollController();
        }

        protected void InitScrollController()
        {
            // The scroll viewport is the size of the work area's collider, and scrolling is
            // vertical.
            Vector2 areaSize = (Vector2)oWorkArea.GetComponent<BoxCollider>().size;
            ScrollingHelper scrollerHelper = iconsConteinerObj.AddComponent<ScrollingHelper>();
            scroller = scrollerHelper.SetScrollController(
                CyvibexController.DirectionMode.Vertical,
                areaSize,
                true,
                false,
                CyvibexController.padding * 15,
                0);
            scrollerHelper.ShowLines(false, true, workAreaFontColor);
        }

        // MARK: update
        void Update()
        {
            // When the base update reports not ready, the frame skips scrolling and the subclass
            // hook.
            if (!InitBaseTaskUpdate()) return;
            if (scroller != null) scroller.ScrollController();

            OnSceneUpdate();
        }


        public override void OnExitTask()
        {
            GoToHome();
        }

        // MARK: Buttons
        protected void SetIconPlayState()
        {
            if(IsTrackIdxValid(playedMediaIdx))
            {
                // playModeBtn is only enabled when a subclass has assigned it.
                mediaList[playedMediaIdx].Status = MediaIcon.StatusA.Play;
                if(playModeBtn != null) playModeBtn.EnableButtonUI(true);
            }
        }

        protected void IconPlayButtonSetEnable()
        {
            if(musicBtnOnLastState && musicBtnCtrl != null)
            {
                musicBtnCtrl.SetState(true);
            }
        }

        protected bool IsTrackIdxValid(int idx)
        {
            return (idx > -1 && idx < mediaList.Count);
        }

        /// <summary>
        /// Returns the paths in mediaList order; the array is empty when nothing is purchased.
        /// </summary>
        public string[] CreatePurchasedMediaPaths()
        {
            List<string> paths = new List<string>();
            foreach (MediaIcon mediaIcon in mediaList)
            {
                if (mediaIcon.isPurchased) paths.Add(mediaIcon.mediaPath);
            }
            return paths.ToArray();
        }

        private void DoShareMedia(shareType sharingType)
        {
            // Relies on shareIconIdx having been set by a share button click.
            string audioPath = mediaList[shareIconIdx].mediaPath;
            string audioTitle = mediaList[shareIconIdx].TitleText;
            // The scene title key is chosen from the task view: audio story, video, or music for
            // anything else.
            string navTitle = Localization.Translate(task.view == TaskChooseAnswers.View.AudioStory ? "AudioStoryScene" : task.view == TaskChooseAnswers.View.Video ? "VideoScene" : "MusicScene");
            
            string fpath = Storage.GetAbsolutePath(audioPath);
            
            if (sharingType == shareType.SaveToDisk)
            {
                // Save file to disk
                // Create file name
                
                string ext = Path.GetExtension(audioPath);
                // The file name turns spaces into underscores and strips punctuation, then keeps
                // at most 20 characters before the extension is added. A 30-character title keeps
                // its first 20.
                string saveFname = TextUtils.RemovePunctuationMark(audioTitle.Replace(' ', '_'));
                if (saveFname.Length > 20) saveFname = saveFname.Substring(0, 20);
                saveFname += ext;

                string dest = Path.Combine(PlatformAPIs.GetDirForSaveFile(), saveFname);
                string strResult = Storage.FileCopy(fpath, dest);
                // A non-empty return from FileCopy is treated as the error message.
                if (!string.IsNullOrEmpty(strResult))
                {
                    Dbg.LogDevWarning(strResult, "Save to disk failed", "MediaSaveToDisk");
                }
                else
                {
                    MessageBox.Show(Localization.Translate("FileSavedToAppFolder"));
                }

                // Saving finishes at once. OS sharing instead waits for the platform callback
                // subscribed below, which OnShareFileEnd removes again.
                OnShareFileEnd();
            }
            else
            {
                string shareMessage = "";
                if (!string.IsNullOrEmpty(audioTitle))
                {
                    shareMessage += "<< " + audioTitle + " >>\n\n";
                }
                shareMessage += Localization.Translate("ThisIsFromShop") + "  << " + navTitle + " >>\n\n";

                string addresSt = Localization.Translate("shareMediaSubjText");
                PlatformAPIs.ShareFile(shareMessage, addresSt, fpath, "", PlatformAPIs.ShareFileType.Media);
                PlatformAPIs.Instance.SubscribeToShareFileEnd(OnShareFileEnd);
            }

            // Both branches report a non-cancelled share event.
            OnSharePicSendEvent(sharingType, false);
        }

        /// <summary>
        /// Each finished share or save closes the dialog, drops the platform subscription and
        /// awards Features.scoreToShareColoring, with fly-up text and the success sound.
        /// </summary>
        void OnShareFileEnd()
        {
            if (SharingDialog.instance != null)
            {
                SharingDialog.instance.OnShareEnd();
            }
            PlatformAPIs.Instance.UnSubscribeToShareFileEnd(OnShareFileEnd);
            int score = Features.scoreToShareColoring;
            AddTaskAdditionalScore(score);
            ScoreFly.Show(transform, "+"+score.ToString(), new Vector3(0,0,0), -1, new Color(), true);
            CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.successClip);
            if (DiamondScorePanel.Instance != null) DiamondScorePanel.Instance.AddAdditionalScore(score);
        }


        protected void GoToHome()
        {
            CyvibexController._LessonNavigation.GoHome();
        }

        protected void GoBack()
        {
            // Pops the previous task id from the lesson's task stack and navigates to that task
            // without a transition.
            int prevTaskIdx = CyvibexController._LessonScene.lesson.GetTaskIdxByTaskId(CyvibexController._LessonScene.TasksStackPop);
            CyvibexController._LessonNavigation.GoToTask(prevTaskIdx, true, false, CyvibexController.TransitionMode.None, true);
        }

        public override void BeforeLeavingTask()
        {
            // The base cleanup runs before the subclass hook.
            base.BeforeLeavingTask();
            OnBeforeLeavingTask();
        }

        protected void ShowHintDescription(int needScore, string modeStr = "", string description = "", float offcetUp = 0)
        {
            Vector2 msgBoxSize = new Vector2(0, -CyvibexController.ScreenHeight / 2 - CyvibexController.padding);
            // offcetUp raises the panel above the navigation bar.
            Vector2 msgBoxPos = new Vector2(0, -CyvibexController.ScreenHeight / 2 + CyvibexController.GetNaviBarHeight() + offcetUp);
            // With enough total additional score, the panel shows the given description or a
            // default unlock text with the price, and wires OK to OnClickOkTaskMessageBox.
            // Otherwise it shows a "not enough points" panel with only a cancel label.
            if (Scores.TotalAdditionalScores >= needScore)
            {
                MessageBox.ShowAsPanel(description != "" ? description : Localization.Translate("OpenReward4Diamonds") + "\n" + needScore + "#d#", msgBoxSize, msgBoxPos, "", modeStr, description == "" ? Localization.Translate("Open") : "").SubscribeOnClickOkEvent(OnClickOkTaskMessageBox);
            }
            else
            {
                MessageBox.ShowAsPanel(Localization.Translate("NotEnoughPoints"), msgBoxSize, msgBoxPos, "", Localization.Translate("Cancel"), "");
            }
        }

        protected void ShowInfo()
        {
            Vector2 msgBoxSize = new Vector2(0, -CyvibexController.ScreenHeight / 2 - CyvibexController.padding);
            Vector2 msgBoxPos = new Vector2(0, -CyvibexController.ScreenHeight / 2 + CyvibexController.GetNaviBarHeight() + CyvibexController.padding);
            MessageBox.ShowAsPanel(task.simpleTextHint, msgBoxSize, msgBoxPos);
        }

        // MARK: Scene specific functions
        protected virtual void OnStart()
        {
        }
        protected virtual void InitScene()
        {
        }

        protected virtual void OnClickReplayButton(int iconIdx)
        {
        }
        protected virtual void OnClickRewindDownButton(int iconIdx)
        {
        }
        protected virtual void OnClickRewindUpButton(int iconIdx)
        {
        }
        protected virtual void OnBeforeLeavingTask()
        {
        }
        protected virtual void OnIconBtnsClick(int btnIdx)
        {
        }
        protected virtual void OnSceneUpdate()
        {
        }

        // MARK: Manage windows
        void OnEnable()
        {
            // The SharingDialog events are static, so each subscription here is undone in
            // OnDisable and a disabled scene gets no share callbacks.
            SharingDialog.OnShareCancel += OnShareCancel;
            SharingDialog.OnShareFile += OnShareFile;
            SharingDialog.OnSendFile += OnSaveFile;
        }

        void OnDisable()
        {
            SharingDialog.OnShareCancel -= OnShareCancel;
            SharingDialog.OnShareFile -= OnShareFile;
            SharingDialog.OnSendFile -= OnSaveFile;
        }

        private void OnShareFile()
        {
            // The flag is set before the captcha so the captcha callback knows which action to
            // resume.
            captchaSuccesSharePic = true;

            if (!captchaWasDone) ShowCaptcha();
            else DoShareMedia(shareType.OS_Specific_Sharing);
        }

        private void OnSaveFile()
        {
            captchaSuccesSharePic = false;

            if (!captchaWasDone) ShowCaptcha();
            else DoShareMedia(shareType.SaveToDisk);
        }

        private void OnShareCancel()
        {
            // Sends the cancel analytics event.
            OnSharePicSendEvent(picSharingPrivacyDialogDestination, true);
        }

        private void OnSharePicSendEvent(shareType type, bool isCancelled, bool isDueToPrivacy = false)
        {
            string nameEvent = "shareShown";
            Dictionary<string, object> parameter = new Dictionary<string, object>();
            // Request and destination are derived from the share type; the shown and shared counts
            // are always sent as 0.
            parameter.Add("request", type == shareType.SaveToDisk ? "downldFileToDisk" : "shareMediaFile");

            parameter.Add("destination", type == shareType.SaveToDisk ? "disk" : "unknown");
            parameter.Add("timesShown", 0);
            parameter.Add("timesShared", 0);
            Main.SendEvent(nameEvent, parameter);
        }


        private string capQuestionTxt;
        private string capAnswerTxt;
        private Captcha cap;
        /// <summary>
        /// Per scene instance, so after one passed captcha the later shares and saves of this scene
        /// skip it.
        /// </summary>
        private bool captchaWasDone = false;
        private void ShowCaptcha()
        {
            string pnlTitleTxt = Localization.Translate("captcha_share_title");
            string pnlNoteTxt = Localization.Translate("captcha_share_note");
                        
            cap = Captcha.CreateCaptcha("Captcha",
                                CyvibexController.oObjects.transform,
                                    new Vector3(0, 0, CyvibexController.SharingDialogPosZ - CyvibexController.padding),
                                    new Vector3(0, -1.1f * CyvibexController.ScreenHeight, CyvibexController.naviBarPosZ - CyvibexController.padding),
                                    new Vector2(0.9f * CyvibexController.ScreenWidth, 0.8f * CyvibexController.ScreenHeight),
                                    pnlTitleTxt, pnlNoteTxt, "OK", "123456789.0<");
            // Only a passed captcha continues; a failed one leaves captchaWasDone false and does
            // nothing.
            cap.SubscribeToOkButtonClick((passed) => { if (passed) { captchaWasDone = true; OnCaptchaOkButtonClick(); } });
            cap.SubscribeToCancelButtonClick(OnCaptchaCancelButtonClick);
        }

        private void OnCaptchaOkButtonClick()
        {
            if(captchaSuccesSharePic) DoShareMedia(shareType.OS_Specific_Sharing);
            else DoShareMedia(shareType.SaveToDisk);
        }

        private void OnCaptchaCancelButtonClick()
        {
            // Cancelling hides the sharing dialog only in the save-to-disk flow.
            if (!captchaSuccesSharePic) SharingDialog.Hide();
        }

        //MARK: Free PlayMode Tasks
        public override void RunTask(bool isRunPlayVoiceover = true)
        {
            // The navigation area shows only in system lessons, and the voiceover plays only in
            // non-system lessons.
            forceHintHide = true;
            naviArea.SetActive(task.lesson.isSystem);
            base.RunTask(!task.lesson.isSystem);
        }

        //MARK: First Hint
        public override void ShowFirstHelpEffect(float delay = 0)
        {
            // Here the first-hint effect unlocks the current item: it marks it purchased, offers
            // sharing if the file is downloaded and the task allows it, then charges its price.
            if (!IsTrackIdxValid(playedMediaIdx)) return;
            mediaList[playedMediaIdx].isPurchased = true;
            mediaList[playedMediaIdx].Paid();
            if(mediaList[playedMediaIdx].IsDownloaded && task.allowSharingAndSaving)
                mediaList[playedMediaIdx].CanBeShared();
            OnMediaAlreadyBeenPaid();
            int score = task.points;
            // The price passes by ref, so it may come back discounted; the fly-up text appears
            // only for a positive cost.
            Settings.ApplyAdditionalScoreDiscount(ref score);
            if (score > 0)
            {
                ScoreFly.Show(transform.parent, "-"+score.ToString(), mediaList[playedMediaIdx].iconButton.transform.position, -1, Color.cyan, true);
            }

            // The same negative amount goes to the score panel and to the task score before the
            // result is saved and a "redeem" event is sent.
            DiamondScorePanel.Instance.AddAdditionalScore(-score);
            AddTaskAdditionalScore(-score);

            SaveResult();
            SendAnalytics("redeem", score);
        }

        protected void SendAnalytics(string action, int cost)
        {
            string nameEvent = "reward";
            Dictionary<string, object> parameter = new Dictionary<string, object>();
            parameter.Add("type", mediaType);
            parameter.Add("action", action);
            parameter.Add("cost", cost);
            // The item is the answer id found through imgIdxs[playedMediaIdx], so callers need a
            // valid playedMediaIdx.
            parameter.Add("item", task.answers[imgIdxs[playedMediaIdx]].id.ToString());
            parameter.Add("score", Scores.TotalAdditionalScores);
            parameter.Add("taskID", task.taskId);
            Main.SendEvent(nameEvent, parameter);
        }

        protected void SendPlaybackAnalytics()
        {
            // Names longer than 11 characters are cut to 11 plus an ellipsis: "Twinkle Twinkle"
            // becomes "Twinkle Twi…", and a null name is sent as empty.
            string itemName = task.answers[imgIdxs[playedMediaIdx]].imageTexts[0];
            if (itemName == null) itemName = string.Empty;
            else itemName = itemName.Length > 11 ? itemName.Substring(0, 11) + "…" : itemName;
            string nameEvent = "playback";
            Dictionary<string, object> parameter = new Dictionary<string, object>();
            parameter.Add("type", mediaType);
            parameter.Add("item", task.answers[imgIdxs[playedMediaIdx]].id.ToString());
            parameter.Add("name", itemName);
            parameter.Add("taskID", task.taskId);
            Main.SendEvent(nameEvent, parameter);
        }

        protected virtual void OnMediaAlreadyBeenPaid()
        {
        }

        protected void UpdateScrollPosition(MediaIcon icon)
        {
            // Scrolls so the icon's row comes into view; the target is the negated local y,
            // animated over 0.5 seconds with an ease-out curve.
            Vector2 pos = new Vector2(0, -icon.transform.localPosition.y);
            scroller.AnimToPos(pos, 0.5f, true, Ease.OutQuad);
        }

        public override void SaveResult()
        {
            // Saving is left to the subclass through SaveSceneResult.
            SaveSceneResult();
        }

        protected virtual void SaveSceneResult()
        {

        }

        protected virtual void LoadResult()
        {

        }
    }
}
