/*
 * Runs a task that opens a downloadable mini-game from an intro screen. Start initialises the
 * task, hides the star score panel, copies any saved result into MCtrl's static fields and then
 * loads the task areas. SetAreas picks out the "work" area, which gets the description text, and
 * the "work2" area, which gets the Start button and an optional image. Pressing Start runs a
 * coroutine that pauses lesson audio, shows loading progress and asks MainController to load the
 * mini-game bundle for the current platform. MainController's exit and save callbacks then restore
 * the lesson scene, update the best-result banner, report correctness and persist MCtrl's state
 * into a TaskMiniGameResult.
 */
using System.Collections;
using System.Runtime.InteropServices.ComTypes;
using Friends2d;
using Cyvibex.Common;
using Cyvibex.Controllers;
using Cyvibex.Handlers;
using Cyvibex.IO;
using Cyvibex.Models.Results;
using Cyvibex.Models.Tasks;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using UnityEngine;

namespace Cyvibex.TaskScripts
{
    public class TaskMiniGameScript : TaskScript
    {
        TaskMiniGame task;
        /// <summary>
        /// workArea is the area named exactly "work", and workArea2 is the one named "work2"; code
        /// further down treats a work2 whose oArea is null as absent.
        /// </summary>
        Task.Area workArea;
        Task.Area workArea2;
        /// <summary>
        /// Records which label the banner background was last built for, current result (true) or
        /// best result (false), so the background is rebuilt when the label changes.
        /// </summary>
        bool showCurrResultLast = true;
        ButtonS_UI startBtn;
        TaskMiniGameResult result;
        /// <summary>
        /// Value last shown in the banner; SaveResult writes it to result.currentBestResult on
        /// every save.
        /// </summary>
        int newBestRes;
        ISunText youResText;
        SunSprite toys;
        SunSprite brBgrObj;
        /// <summary>
        /// Original local y of the work2 area, which ShiftWorkArea(false) restores.
        /// </summary>
        float defYpos;
        GameObject objForHideScene;
        /// <summary>
        /// Outcome of the most recent mini-game exit, read by CheckAllCorrect.
        /// </summary>
        bool isAllCorrect;

        void Start()
        {
            task = (TaskMiniGame)InitCurrentTask();
            if (task == null)
            {
                // Nothing else is set up when no task is available.
                return;
            }
            StarScorePanel.Instance.SetFullHiddenMode(true);
            StarScorePanel.Instance.HidePanel();
            // The result must be loaded before the areas, because SetGameScreenObjs, reached
            // through the SetAreas callback, reads result.currentBestResult to decide whether to
            // shift work2.
            LoadResult();
            LoadTaskAreas(SetAreas);
        }

        void OnEnable()
        {
            // Paired with the unsubscribe in OnDisable, so loader progress reaches the loading bar
            // only while this object is enabled.
            LoadGameController.ProgressEvent += OnSetProgress;
        }

        void OnDisable()
        {
            LoadGameController.ProgressEvent -= OnSetProgress;
        }

        void SetAreas(Task.Area[] areasData, BoxCollider bkgCollider)
        {
            // The "bubble" test runs first and matches case-insensitively anywhere in the name, so
            // such an area is never taken as work or work2. "work" and "work2" must match exactly,
            // and every other area is ignored.
            for (var i = 0; i < areasData.Length; i++)
            {
                if (areasData[i].name.IndexOf("bubble", System.StringComparison.OrdinalIgnoreCase) > -1)
                {
                    areasData[i].oArea.GetComponentInChildren<BubbleUI_Script>().scptTextUI.SetShadow(ColorUtils.HexToColor("0000A2"), Vector2.one * 2);
                    continue;
                }
                if (areasData[i].name == "work")
                {
                    workArea = areasData[i];
                    continue;
                }
                if (areasData[i].name == "work2")
                {
                    workArea2 = areasData[i];
                    continue;
                }
            }
            // SetGameScreenObjs reads workArea.oArea, so the "work" area must have been found in
            // the loop above.
            SetGameScreenObjs();
            SetTask();
        }
            

        void SetGameScreenObjs()
        {
            var arSize = (Vector2)workArea.oArea.GetComponent<BoxCollider>().size;
            var txt = task.GetFileByKey(TaskDummy.FileTypes.text, "game_text");
            // Short texts are treated as localisation keys and translated, while longer ones are
            // shown as written. For example, "GameIntro" (9 characters) is translated, but a
            // 40-character sentence is not.
            if (txt.Length < 15)
            {
                txt = L10n.Localization.Translate(txt);
            }
            var descripText = UTextCreate.CreateUiTextGO(workArea.oArea.gameObject, "descripText");
            // A Color.clear font colour counts as unset and falls back to the default blue.
            var clr = workArea.itemsFontColor == Color.clear? ColorUtils.HexToColor("0000A2") : workArea.itemsFontColor;
            descripText.Init(new Vector2(arSize.x * 1, arSize.y * 1), padding, padding * 3f, 
                clr, txt, TextAnchor.MiddleCenter, new Vector2(0.5f, 0.5f));
            if (workArea.itemsFontEffectType != "normal")
            {
                descripText.SetShadow(workArea.itemsFontEffectColor, Vector2.one * 2);
            }
            descripText.transf.localPosition = new Vector3(0, 0, -1);
            // Without a work2 area there is no Start button or image, and defYpos is never
            // recorded.
            if (workArea2.oArea == null)
            {
                return;
            }
            arSize = (Vector2)workArea2.oArea.GetComponent<BoxCollider>().size;
            var btnSize = new Vector2(CyvibexController.ScreenHeight * 0.4f, CyvibexController.ScreenHeight * 0.07f);
            // Places the button centre so that its bottom edge sits 2 paddings above the bottom of
            // work2. With an area height of 1000, padding 10 and button height 70: -500 + 20 + 35
            // = -445.
            var btnDownPosY = -arSize.y / 2f + padding * 2 + btnSize.y / 2;
            var btnPos = new Vector3(0, btnDownPosY, -1);
            txt = L10n.Localization.Translate("Start");
            startBtn = ButtonS_UI.CreateButtonS(workArea2.oArea.transform, btnPos, CyvibexController.ButtonTypes.NoIcon, btnSize, CyvibexController.ButtonColors.Blue, txt, 4, 45);
            startBtn.DoPingPong(PERCENT_WIDTH_TO_MOVE_IN);
            startBtn.SubscribeOnButtonClick((int id) => { LoadGame(); });
            // Top edge of the button (-410 in the example above), used to size the image.
            var btnUpperPosY = btnDownPosY + btnSize.y / 2;
            var gameImage = task.GetFileByKey(TaskDummy.FileTypes.image, "game_image");
            if (!string.IsNullOrEmpty(gameImage))
            {
                // The texture loads asynchronously; arSize at this point holds the work2 size
                // assigned above.
                Storage.GetTexture(task.lesson.rasterImagesPath + gameImage, (tex) => {
                    var whRatio = (float)tex.width / (float)tex.height;
                    // The image height fills the gap between the area top and the button top, less
                    // 1 padding above and 2 below. Continuing the example: 500 - 10 + 410 - 20 =
                    // 880, and the width is 880 times the texture's aspect ratio.
                    var imgH = arSize.y / 2f - padding - btnUpperPosY - padding * 2;
                    var gameImageSize = new Vector2(imgH * whRatio, imgH);
                    var spr = SunSprite.CreateSpriteFromTexture("gameSpr", workArea2.oArea.transform, gameImageSize, tex);
                    // Centres the image so its top edge sits one padding below the top of the
                    // area.
                    spr.transform.localPosition = new Vector3(0, arSize.y / 2f - gameImageSize.y * 0.5f - padding, -1);
                }, false, false);
            }
            // Captured before any shift so that ShiftWorkArea(false) can return to it.
            defYpos = workArea2.oArea.transform.localPosition.y;
            // Raises work2 by 2 paddings while no best result has been saved; CreateBestResultObj
            // moves it back once a banner is shown.
            ShiftWorkArea(result == null || result.currentBestResult == 0);
        }

        /// <summary>
        /// Shows a banner with either the best or the current score. newBestRes takes the saved
        /// best only when it is higher and the current result is not requested; otherwise it takes
        /// resCount. With best 7 and resCount 5 it shows 7 as "BestResult", or 5 as "YouResult"
        /// when showCurrResult is true. No banner is drawn when the chosen value is zero or less.
        /// </summary>
        void CreateBestResultObj(int resCount, bool showCurrResult = false)
        {
            int bestSaved = LessonResult.currentLessonResult.GetTaskBestResult(task.taskId);
            if (resCount > 0 || bestSaved > 0)
            {
                newBestRes = bestSaved > resCount && !showCurrResult ? bestSaved : resCount;
                if (newBestRes <= 0)
                {
                    return;
                }
                // A banner now occupies space, so work2 returns to its original y.
                ShiftWorkArea(false);
                var arSize = (Vector2)oWorkArea.GetComponent<BoxCollider>().size;
                // Builds the label with underscores turned into no-break spaces, then a colon, the
                // number, three no-break spaces and a non-breaking hyphen. The toys icon is placed
                // at the position of that hyphen.
                var txt = L10n.Localization.Translate(showCurrResult ? "YouResult" : "BestResult").Replace('_', TextUtils.noBreakSpace) + ":" + TextUtils.noBreakSpace
                    + newBestRes +
                    TextUtils.noBreakSpace + TextUtils.noBreakSpace + TextUtils.noBreakSpace + TextUtils.hyphenNonBreaking;
                // The text object and the toys icon are created on the first call and reused on
                // later calls.
                if (youResText == null)
                {
                    youResText = UTextCreate.CreateUiTextGO(gameObject, "youResText");
                }
                var clr = ColorUtils.HexToColor("#85654E");
                var youResSize = new Vector2 (CyvibexController.ScreenWidth * 0.95f, padding * 4);
                youResText.Init(youResSize, padding, padding * 3f, 
                    clr, txt, TextAnchor.MiddleCenter, new Vector2(0.5f, 0.5f));
                // Places the banner just below the bottom edge of oWorkArea, with half a padding
                // of gap.
                youResText.transf.localPosition = new Vector3(oWorkArea.transform.localPosition.x,
                    oWorkArea.transform.localPosition.y - arSize.y * 0.5f - youResSize.y * 0.5f - padding *0.5f, -padding * 0.1f);
                var toysSize = new Vector2(padding * 3.2f, padding * 3);
                if (toys == null)
                {
                    toys = SunSprite.CreateSpriteFromTexture("Toys", youResText.transf, toysSize, "Toys");
                }
                var lastCharIdx = youResText.GetHyphenedText().Length;
                // Divides the last character's position by the text scale to bring it into the
                // text transform's local space; the next line shifts it left by 20% of the font
                // size.
                var toysPosX = youResText.GetCharPosition(lastCharIdx - 1).x  / youResText.transf.localScale.x;
                toys.transform.localPosition = new Vector3(toysPosX - youResText.fontSize / youResText.transf.localScale.x * 0.2f, 0, -padding * 0.05f);
                var bgrSize = new Vector2(youResText.preferredWidth + padding * 2.5f, youResSize.y);
                // bgrSize takes effect only when the sprite is created, so the background is
                // rebuilt only when the label switches between current and best, since that
                // changes the text width.
                if (showCurrResult != showCurrResultLast && brBgrObj != null)
                {
                    TaskUtils.DestroyTrf(brBgrObj.transform);
                    brBgrObj = null;
                }
                if (brBgrObj == null)
                {
                    brBgrObj = SunSprite.CreateSpriteFromCollection("youResBgd", youResText.transf, bgrSize, "ButtonIconCollection", "button2", false, false, 0.5f, 0.5f);
                }
                brBgrObj.Color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.DefaultBackground];
                showCurrResultLast = showCurrResult;
                brBgrObj.transform.localPosition = new Vector3(0, 0, padding * 0.1f);
            }
        }

        /// <summary>
        /// true adds 2 paddings to the current y, so it is relative and repeated calls add up;
        /// false restores defYpos. It does nothing without a work2 area.
        /// </summary>
        void ShiftWorkArea(bool value)
        {
            if (workArea2.oArea == null)
            {
                return;
            }
            var wa2Lpos = workArea2.oArea.transform.localPosition;
            wa2Lpos.y = value ? wa2Lpos.y + padding * 2 : defYpos;
            workArea2.oArea.transform.localPosition = wa2Lpos;
        }

        void LoadGame()
        {
            StartCoroutine(LaodGameIe());
        }


        IEnumerator LaodGameIe()
        {
            CyvibexController.backgroundAudio.PauseAudio();
            LoadingProgress.Instance.gameObject.SetActive(true);
            LoadingProgress.Instance.ShowA(false, false);
            var loadProgPos = LoadingProgress.Instance.transform;
            var loadProgPosv = loadProgPos.position;
            // Moves the loading indicator down by 5 paddings in world space.
            loadProgPosv.y -= padding * 5;
            loadProgPos.position = loadProgPosv;
            SetPause(true);
            MCtrl.isDeveloperMode = Settings.DeveloperMode;
            // The Start button is hidden while loading; ExitFromMiniGame shows it again.
            startBtn.gameObject.SetActive(false);
            // Waits one frame so the paused state and the hidden button take effect before loading
            // begins.
            yield return null;
            var miniGameName = task.miniGameNameStr;
            if (!string.IsNullOrEmpty(miniGameName))
            {
                // The bundle path is the binary file stored under the current platform's prefix
                // key.
                var bundlePath = task.GetFileByKey(TaskDummy.FileTypes.bynary, LoadGameController.PlatformOSPrefix);
                if (string.IsNullOrEmpty(bundlePath))
                {
                    Debug.LogWarning("Don't get bundlePath by key = " +LoadGameController.PlatformOSPrefix);
                    ExitFromMiniGame(false);
                    yield break;
                }
                var bundleUrl = Storage.GetUrlFromPath(bundlePath);
                // On success, every child of the lesson scene is hidden and mini-game mode is set.
                // On failure, the scene is restored through ExitFromMiniGame(false) and a network
                // message is shown. The loading indicator is hidden in both cases.
                MainController.LoadMiniGame(true, false, miniGameName, bundleUrl, false, Settings.LevelOfDifficulty, (isSucsses) => {
                    if (isSucsses)
                    {
                        for (int i = 0; i < CyvibexController._LessonScene.transform.childCount; i++)
                        {
                            CyvibexController._LessonScene.transform.GetChild(i).gameObject.SetActive(false);
                        }
                        ScorePanel.topbarObj.SetActive(true);
                        CyvibexController.isMiniGameMode = true;
                    } else
                    {
                        ExitFromMiniGame(false);
                        DownloadScript.DownloadFailedCheckNetworkMessage("not loading", true);
                        CyvibexController._NavigationBar.SetTaskMode();
                    }
                    HideLoadingIndicator();
                });

                // These exit and save callbacks are subscribed each time a load is requested.
                MainController.SubscribeOnExit((isCorrect, toyCount) =>
                {
                    CyvibexController.isMiniGameMode = false;
                    ExitFromMiniGame(isCorrect, toyCount);
                });

                MainController.SubscribeOnSaveNewResult(() => {
                    OnSaveNewResult();
                });
            }
        }

        /// <summary>
        /// Reverses the loading step: it shows the lesson scene again, destroys the mini-game
        /// object, resumes audio and re-enables interaction. On success the banner compares
        /// toyCount with the saved best and the Start button is disabled. Otherwise the banner
        /// shows MCtrl.resultScores, labelled as the current result unless the task is already
        /// Done.
        /// </summary>
        void ExitFromMiniGame(bool isSucsess, int toyCount = 0)
        {
            ScorePanel.topbarObj.SetActive(true);
            for (int i = 0; i < CyvibexController._LessonScene.transform.childCount; i++)
            {
                CyvibexController._LessonScene.transform.GetChild(i).gameObject.SetActive(true);
            }
            if (MCtrl.miniGameObj != null)
            {
                Destroy(MCtrl.miniGameObj);
            }
            
            CyvibexController.backgroundAudio.UnPauseAudio();
            startBtn.gameObject.SetActive(true);
            SetPause(false);
            startBtn.transform.localScale = Vector3.one;
            // Must be set before CheckAllCorrect, which reads it.
            isAllCorrect = isSucsess;
            CheckAllCorrect();
            HideLoadingIndicator();
            if (isSucsess)
            {
                CreateBestResultObj(toyCount);
                startBtn.EnableButtonUI(false);
            } else
            {
                CreateBestResultObj(MCtrl.resultScores, CurrStatus != TaskResult.Status.Done);
            }
        }

        void OnSetProgress(float progress)
        {
           // Scales the controller's progress by 100 for the bar, so 0.35 becomes 35.
           LoadingProgress.Instance.SetProgress(progress * 100);
        }

        /// <summary>
        /// Returns early if the task is already running. With a saved status of at least
        /// FullyViewed the forward timer is cleared; with no saved result it is set to 15. A Done
        /// task outside movie mode is restored to its finished state, optionally with the done
        /// panel shown and the Start button disabled.
        /// </summary>
        public override void RunTask(bool isNavigationEnable = true)
        {
            if (isTaskRun())
            {
                return;
            }
            HideLoadingIndicator();
            bool isResSuccess = false;
            CyvibexController._NavigationBar.SetTaskMode();
            MainController.isGameFinished = false;
            if (result != null)
            {
                if (CurrStatus >= TaskResult.Status.FullyViewed)
                {
                    frwButtonTScript.SetCircleTimer(0);
                }
                if (CurrStatus == TaskResult.Status.Done && !CyvibexController.IsMovieMode)
                {
                    isResSuccess = true;
                    RunAnimOnStart();
                    MainController.isGameFinished = true;
                    CheckAllCorrect(true);
                    if (isShowDonePanelOnDone)
                    {
                        ShowDonePanel(false, false);
                        SetPause(true);
                        startBtn.EnableButtonUI(false);
                    }
                }
            } else
            {
                frwButtonTScript.SetCircleTimer(15);
            }
            // Shows the score that LoadResult copied into MCtrl.resultScores.
            CreateBestResultObj(MCtrl.resultScores, CurrStatus != TaskResult.Status.Done);
            // Tasks that belong to a group always hide the navigation bar; otherwise it is shown
            // only for a completed task outside movie mode.
            if (CurrentTask.belongsToGroupId > -1)
            {
                CyvibexController._NavigationBar.SetVisible(false);
            }
            else if (isResSuccess && !CyvibexController.IsMovieMode)
            {
                CyvibexController._NavigationBar.SetVisible(true);
            }
            // SaveResult does nothing until this flag is set.
            _loaded = true;
            SaveLastTaskId();
            Resources.UnloadUnusedAssets();
            BackController.isBackPrevent = false;
        }

        /// <summary>
        /// Counts a single answer and reports it correct when the last mini-game exit succeeded or
        /// the saved status is already Done.
        /// </summary>
        void CheckAllCorrect(bool isLoad = false)
        {
            SelectedAnswCount = 1;
            NotifyOnNewAnswerGiven(isAllCorrect || currStatus == TaskResult.Status.Done, isLoad);
        }

        void LoadResult()
        {
            // MCtrl is reset first so that a task with no saved result starts from clean mini-game
            // state.
            MCtrl.ResetMiniGameRes();
            result = (TaskMiniGameResult)LessonResult.GetTaskResult(task);
            if (result != null)
            {
                currStatus = result.status;
                MCtrl.resultFriendsStr = result.resultFriendsStr;
                MCtrl.resultPlayerKeyStr = result.resultPlayerKeyStr;
                MCtrl.resultAngelStr = result.resultAngelStr;
                // A stored health of zero or less is restored as 100.
                MCtrl.resultHealthPoints = result.resultHealthPoints > 0 ? result.resultHealthPoints : 100;
                MCtrl.resultScores = result.resultScores;
                MCtrl.resultPlayerXpos = result.resultPlayerXpos;
                MCtrl.resultPlayerYpos = result.resultPlayerYpos;
                MCtrl.resultMusicStr = result.resultMusicStr;
            }
        }

        void OnSaveNewResult()
        {
            SaveResult();
        }

        /// <summary>
        /// Skipped in preview mode or before RunTask has finished. A new result is created if none
        /// exists.
        /// </summary>
        public override void SaveResult()
        {
            if (PreviewMode || !_loaded)
            {
                return;
            }
            if (result == null)
            {
                result = new TaskMiniGameResult(task.taskId);
            }
            result.currentBestResult = newBestRes;
            // The mini-game state is copied only when resultFriendsStr is non-empty, and in that
            // case the status is raised to at least FullyViewed.
            if (!string.IsNullOrEmpty(MCtrl.resultFriendsStr))
            {
                result.resultFriendsStr = MCtrl.resultFriendsStr;
                result.resultPlayerKeyStr = MCtrl.resultPlayerKeyStr;
                result.resultAngelStr = MCtrl.resultAngelStr;
                result.resultHealthPoints = MCtrl.resultHealthPoints > 0 ? MCtrl.resultHealthPoints : 100;
                result.resultScores = MCtrl.resultScores;
                result.resultPlayerXpos = MCtrl.resultPlayerXpos;
                result.resultPlayerYpos = MCtrl.resultPlayerYpos;
                result.resultMusicStr = MCtrl.resultMusicStr;
                if (CurrStatus < TaskResult.Status.FullyViewed)
                {
                    CurrStatus = TaskResult.Status.FullyViewed;
                }
            }
            result.status = currStatus;
            SaveCurrentResult(result);
        }
    }
}
