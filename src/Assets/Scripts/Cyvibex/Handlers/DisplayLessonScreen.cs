/*
 * Builds and runs the screen shown before a lesson (info) and after it (result), as a TaskScript
 * component added to an instance of a prefab. CreateInstance instantiates the prefab and calls
 * Init. Init sets up particles, the score-stars panel (which TransitionScreen owns) and the title
 * bubble, then branches into InitInfo or InitResultScreen. The result branch reports analytics,
 * loads the background, may email the result, and offers a rating button or bonus-task buttons.
 * RunTask later sets the navigation bar mode and starts the star animations. Rating runs from
 * OnRateButton through the rating dialog to OnRateDialogBtn, which stores the ratings and may open
 * a feedback dialog.
 */
namespace Cyvibex.Handlers
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using Cyvibex.Common;
    using Cyvibex.Controllers;
    using Cyvibex.Models.Tasks;
    using Cyvibex.Models.TaskParts;
    using Cyvibex.Models.Results;
    using Cyvibex.Scenes;
    using Cyvibex.TaskScripts;
    using Cyvibex.TaskScripts.Common;
    using Cyvibex.Utils;
    using Cyvibex.Utils.Configs;
    using Cyvibex.IO;
    using DG.Tweening;

    /// <summary>
    /// Many fields below are shared between Init, the effect coroutines and the rating callbacks,
    /// so a change to one flow must keep the others in step.
    /// </summary>
    public class DisplayLessonScreen : TaskScript
    {
        public GameObject itemButtonPref;
        /// <summary>
        /// Child "LightBoom" object. Init hides it, and StartEffects turns it on only when the
        /// lesson is done. Its ParticleSystem is pGlow.
        /// </summary>
        private GameObject pLightBoom;
        /// <summary>
        /// Star particle emitter created in Init. StartEffects plays it. It is stopped when the
        /// star fades out or when the result star has slid off screen.
        /// </summary>
        private CustomParticles pEmitter;
        private ParticleSystem pGlow;
        private BubbleUI_Script oBubble;
        /// <summary>
        /// Trail color of the glow, captured in IeStartEffects. FadeInOutEffect ramps its alpha up
        /// or down step by step.
        /// </summary>
        private Color color1;
        private Transform starBg;
        private tk2dSlicedSprite starSprite;
        private tk2dSlicedSprite starBgSprite;
        /// <summary>
        /// Reference colors: FadeInOutStar ramps alpha toward them on fade-in and starts from them
        /// on fade-out.
        /// </summary>
        private Color starColorDef, starBgColorDef, textColorDef;
        /// <summary>
        /// Working copies that FadeInOutStar writes to the sprites on every step.
        /// </summary>
        private Color starColor, starBgColor, textColor;
        private LessonScoreStars lessonScoreStars;
        private ISunText starText;
        /// <summary>
        /// Set in InitResultScreen from LessonResult.IsDoneOrEmpty. It picks the header status
        /// text, turns on the success effects and decides how the center star is tinted.
        /// </summary>
        private bool isDone;
        /// <summary>
        /// Number of score stars that hold points. StarFillingEffect divides its scale and color
        /// steps by it.
        /// </summary>
        private int countStarsWithScore;
        /// <summary>
        /// Scored star objects, collected in IeStartEffects. StarFillingEffect clones each one as a
        /// flying copy and reads its ItemAnim score.
        /// </summary>
        private List<GameObject> lstStarsWithScore;
        public Ease easeTest = Ease.InOutSine;
        /// <summary>
        /// Starting scale of the center star. StarFillingEffect grows it to 1.0 in equal steps, one
        /// per scored star.
        /// </summary>
        private float starScaleDef = 0.4f;
        /// <summary>
        /// Seconds spent on each scored star. With 5 stars, IeStartEffects gets fillingTime = 5 *
        /// 0.36 = 1.8 s.
        /// </summary>
        private float stepFillingTime = 0.36f;
        private bool _isResultScreen = false;
        /// <summary>
        /// True when the rating prompt should be offered on this result screen. It also picks the
        /// clean-layout header text.
        /// </summary>
        private bool askRaring;
        private Lesson lesson;
        private float headerAreaPosY; // The height of the panel with star animation
        /// <summary>
        /// Result of DragController from the previous frame. While it is true, Update skips icon
        /// clicks on the additional lesson panel.
        /// </summary>
        private bool isDragging;
        private AdditionalLessonPanel additionalLessonPanel;
        private GameObject titleArea;
        private Transform starTrf;
        /// <summary>
        /// ResultStar used by every flavor except God4Kids. When it is set, IeStartEffects fills
        /// this star instead of running the sprite fade-and-grow path.
        /// </summary>
        private ResultStar rs;

        /// <summary>
        /// Top edge y of the score-stars panel, returned by ShowLessonScoreStars. InitInfo uses it
        /// as the fallback anchor for the additional lesson panel.
        /// </summary>
        private float starsAreaTopYpos;
        /// <summary>
        /// Set when a press starts on the "background" collider. A release must also hit that
        /// collider before the lesson moves forward.
        /// </summary>
        private bool isDown;

        /// <summary>
        /// Container for the bonus task buttons. AddBonusTasksButtons creates it and OnDestroy
        /// removes it.
        /// </summary>
        private Transform bonusButtons;
        private ButtonS_UI rateButton;
        /// <summary>
        /// Parallel to ratings: r[i] is the rating widget for category ratings[i]. Both arrays are
        /// built in OnRateButton and read in OnRateDialogBtn.
        /// </summary>
        private Rating[] r;
        private string[] ratings;

        /// <summary>
        /// Once the user has opened feedback from the rating dialog, low marks no longer open the
        /// feedback dialog a second time.
        /// </summary>
        private bool feedbackBtnWasPressed = false;
        /// <summary>
        /// Gradient shading object. It is created only once, so repeated calls to
        /// ShowLessonScoreStars do not stack more lines.
        /// </summary>
        private GameObject prefTitleSpr;


        /// <summary>
        /// The stars panel belongs to the TransitionScreen singleton rather than to this screen, so
        /// it can be reused when the screen is rebuilt. Returns null when TransitionScreen has no
        /// game object, so callers check for null.
        /// </summary>
        public LessonScoreStars LessonScoreStars {
            get {
                return TransitionScreen.isGameObject 
                    ? TransitionScreen.Instance.lessonScoreStars 
                    : null;
            }
        }

        /// <summary>
        /// Loads the prefab from Resources and places it at the parent's local origin. Init runs
        /// before the method returns, so the whole screen is built synchronously.
        /// </summary>
        public static DisplayLessonScreen CreateInstance(Transform parentTrf, bool isResultScreen)
        {
            var go = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Common/LessonScreen"));
            go.name = "LessonScreen";
            go.transform.SetParent(parentTrf);
            go.transform.localPosition = Vector3.zero;

            DisplayLessonScreen scrt = go.AddComponent<DisplayLessonScreen>();
            scrt.Init(isResultScreen);

            return scrt;
        }

        void Update()
        {
            // Nothing runs until the base class reports the task as ready.
            if (!InitBaseTaskUpdate(false, true)) {
                return;
            }
            
            // Runs before DragController refreshes isDragging, so the click check sees the drag
            // state from the previous frame.
            if (additionalLessonPanel != null && !isDragging) {
                additionalLessonPanel.ProcessAdditionalLessonIconClick();
            }

            // Tap-to-advance exists only on the info screen. Both the press and the release must
            // raycast onto the collider named "background".
            if (!_isResultScreen) {
                if (InputS.GetMouseButtonDown(0)) {
                    RaycastHit hit;
                    Physics.Raycast(Camera.main.ScreenPointToRay(posMouse), out hit, CyvibexController.RayDistance);
                    if (hit.collider != null && hit.collider.name == "background") {
                        isDown = true;
                    }
                } else if (InputS.GetMouseButtonUp(0) && isDown) {
                    RaycastHit hit;
                    Physics.Raycast(Camera.main.ScreenPointToRay(posMouse), out hit, CyvibexController.RayDistance);
                    if (hit.collider != null && hit.collider.name == "background") {
                        CyvibexController._LessonNavigation.GoForward();
                    }
                }
            }

            // Stored for the next frame's click check, as described above.
            if (additionalLessonPanel != null) {
                isDragging = additionalLessonPanel.DragController(posDrag);
            }
        }

        void OnDestroy() 
        {
            // Removes the bonus button container built in AddBonusTasksButtons.
            if (bonusButtons != null) {
                Destroy(bonusButtons.gameObject);
            }
            // Pairs with the subscription made in Init, so a destroyed screen no longer receives
            // low-memory callbacks.
            Application.lowMemory -= OnLowMemory;
        }

        protected override void OnLowMemory()
        {
            // Logs the event, then frees assets that are no longer referenced.
            CyvibexController.LogLowMemoryEvent("LessonScene");

            // Unloading unused asets to reduce memory usage
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// The order of steps matters. The stars panel is built first because starsAreaTopYpos, the
        /// note panel and the rating button are placed relative to it. Progress is computed before
        /// the branch into InitInfo or InitResultScreen. The title bubble comes last because its
        /// text depends on isDone and askRaring, which the result branch sets.
        /// </summary>
        private void Init(bool isResultScreen) 
        {
            _isResultScreen = isResultScreen;
            screenType = isResultScreen ? ScreenType.ResultInfo : ScreenType.LessonInfo;
            CyvibexController._LessonScene.infoStr = " L:" + CyvibexController._LessonScene.lesson.number;
            SaveLastTaskId();

            Application.lowMemory += OnLowMemory;

            lesson = CyvibexController._LessonScene.lesson;
            // An early return here leaves the screen without a title, and isTaskSet is never set
            // to true.
            if (lesson == null) {
                Debug.LogWarning("No current lesson found, quitting.");
                return;
            }
            if (string.IsNullOrEmpty(lesson.title)) {
                Dbg.LogDevWarning("No lesson title found!", "noTitle", lesson.number.ToString());
            }

            // pGlow is the particle system on the LightBoom child. IeStartEffects and
            // FadeInOutEffect drive its emission and trail color.
            pLightBoom = transform.Find("LightBoom").gameObject;
            pGlow = pLightBoom.GetComponent<ParticleSystem>();

            pEmitter = CustomParticles.CreateInstance(transform, "Textures/star");
            pEmitter.SetProperties(2.5f, 30, 50, -70, 15);
            pEmitter.SetColors(ColorUtils.HexToColor("F8D494"), new Color(1,1,1,0));
            pEmitter.transform.localPosition = new Vector3(0, 0.613f * CyvibexController.ScreenHeight, -300);
            pEmitter.transform.localScale = new Vector3(3,3,3);

            pLightBoom.SetActive(false); // Turned on when the lesson is complete

            starBg = transform.Find ("StarBg");
            starTrf = transform.Find ("Star");

            // Both prefab stars start hidden. For flavors other than God4Kids, a ResultStar takes
            // the star's position and starTrf is pointed at it.
            starTrf.gameObject.SetActive(false);
            starBg.gameObject.SetActive(false);

            if (AppConfig.flavor != AppConfig.Flavor.God4Kids) {
                rs = ResultStar.Create(transform);
                rs.transform.localPosition = starTrf.localPosition;
                starTrf = rs.transform;
            }

            // Stops sound and voiceover left playing from the previous screen.
            if (CyvibexController.soundControl != null) {
                CyvibexController.soundControl.StopAudio();
            }

            if (CyvibexController.voiceOverAudio != null) {
                CyvibexController.voiceOverAudio.StopAudio();
            }

            starsAreaTopYpos = ShowLessonScoreStars();
            SetScorePanels(true);
            // In the clean result layout, the stars panel is moved to z 500, and a screen-sized
            // sprite in the default background color is laid at z -2.
            if (isResultScreen && AppConfig.lessonResultScreenClean) {
                if (LessonScoreStars == null) {
                    // Without a stars panel, the rest of Init is skipped, including the title and
                    // the loaded flags.
                    return;
                }
                LessonScoreStars.transform.localPosition = new Vector3(
                    LessonScoreStars.transform.localPosition.x,
                    LessonScoreStars.transform.localPosition.y,
                    500
                );

                SunSprite background = SunSprite.CreateSpriteFromCollection(
                    "backgroundDummy",
                    transform,
                    new Vector2(CyvibexController.ScreenWidth, CyvibexController.ScreenHeight),
                    "ButtonIconCollection",
                    "square16x16",
                    false,
                    false
                );
                background.Color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.DefaultBackground];
                background.transform.localPosition = new Vector3(
                    0,
                    0,
                    -2
                );
            }

            SetProgressOnStart();
            float progress = LessonResult.GetProgress(lesson.number);

            // The result branch sets isDone, askRaring and the analytics data. The score panels
            // are refreshed only after that branch has run, so they show the values it recorded.
            if (isResultScreen) {
                InitResultScreen(progress);
            } else {
                InitInfo(progress);
            }

            if (isResultScreen) {
                DiamondScorePanel.Instance.UpdateScore();
                StarScorePanel.Instance.UpdateScore();
            }

            // Only the result screen uses the status text. The info screen shows the title with
            // the subtitle in brackets.
            string status = isDone ? Cyvibex.L10n.Localization.Translate("LessonFinished") : Cyvibex.L10n.Localization.Translate("LessonNotFinished");
            string lessonSubtitle = !string.IsNullOrEmpty(lesson.subtitle) ? " " + lesson.subtitle : "";
            string text = isResultScreen ? status : lesson.title + " [" + lessonSubtitle + "]";
            // Result header height is 14. For the info screen it is 15 + 10 = 25 without a
            // subtitle and 10 + 10 = 20 with one.
            float headerAreaHeight = isResultScreen ? 14.0f : ((string.IsNullOrEmpty(lessonSubtitle) ? 15.0f : 10) + 10);
            // Starts at the top edge (half the screen height). On the result screen it moves down
            // by a percentage of the height; for example, height 1000 and shift 10 give 500 - 100
            // = 400.
            headerAreaPosY = CyvibexController.ScreenHeight / (2.0f) - CyvibexController.ScreenHeight / (100.0f) * (isResultScreen ? AppConfig.lessonScreenTitleShiftYpc : 0);

            // Filled by CreateAreaUI's out parameter with the title area rectangle that sizes the
            // bubble.
            Rect r = new Rect(0, 0, 0, 0);

            // The clean result layout replaces the status with a prompt: empty when bonus tasks
            // are off, otherwise the rate prompt or the "what to do now" prompt, depending on
            // askRaring.
            if (AppConfig.lessonResultScreenClean & isResultScreen) {
                text = !AppConfig.bonusTasks
                    ? ""
                    : (askRaring
                        ? Cyvibex.L10n.Localization.Translate("RateAndPlay")
                        : Cyvibex.L10n.Localization.Translate("WhatToDoNow")
                    );
            }

            // The title area is built only once. Later calls only update the existing bubble's
            // text.
            if (titleArea == null) {

                // An explicit lesson title color wins. Otherwise the title is black for the Dark
                // style and white for any other style.
                Color titleColor = !string.IsNullOrEmpty(lesson.titleColorHex) ? 
                    ColorUtils.HexToColor(lesson.titleColorHex) : 
                    (lesson.textStyle == Lesson.InfoStyle.Dark ? Color.black : Color.white);
                Color subtitleColor = lesson.textStyle == Lesson.InfoStyle.Dark ? Color.white : Color.grey;

                // Header frame
                titleArea = TaskUtils.CreateAreaUI(
                    "TitleArea", gameObject, 
                    headerAreaPosY, 
                    headerAreaHeight, 
                    AppConfig.lessonScreenTitleWidthPc, 
                    out r
                );

                oBubble = BubbleUI_Script.Create(
                    text, 
                    new Vector2(r.width, r.height), 
                    "BubbleObjUI", 
                    titleArea.transform, 
                    -10,
                    false, 0, 0,
                    new Vector4(CyvibexController.padding, CyvibexController.padding, CyvibexController.padding, 0),
                    string.Empty,
                    new Color(1, 1, 1, 0),
                    titleColor, subtitleColor,
                    false, Cyvibex.TaskScripts.Common.TaskUtils.Anchor.UpperCenter, lesson.subtitleColorHex
                );
            } else {
                oBubble.BubbleAllUpdate(text, "", new Vector2(r.width, r.height));
            }

            // Marks the screen as set and loaded, then stops the base class coroutine that checks
            // whether the task has been set.
            HideLoadingIndicator(false);
            isTaskSet = true;
            
            OnEndAnimOfStart();

            _loaded = true;
            StopCheckForTaskSetCo();
        }

        /// <summary>
        /// Sets up the pre-lesson screen around the stars panel that Init has already placed.
        /// </summary>
        private void InitInfo(float lessonProgress)
        {
            if (starTrf != null) {
                starTrf.gameObject.SetActive(false);
            }

            if (starBg != null) {
                starBg.gameObject.SetActive(false);
            }

            // Brings the background music back, fading toward its configured musicVolume_.
            if (CyvibexController.backgroundAudio != null && CyvibexController.backgroundAudio.audioSource != null) {
                CyvibexController.backgroundAudio.audioSource.DoFade(CyvibexController.backgroundAudio.musicVolume_, 0.5f);
            }

            if (CyvibexController._LessonScene == null) {
                return;
            }

            // The welcome bonus is granted once per new result, because the flag is cleared right
            // away. Developer mode gives 500. On a replay the language total is left unchanged,
            // but both values are still recorded in the result.
            if (CyvibexController._LessonScene.isCreateNewResult) {
                CyvibexController._LessonScene.isCreateNewResult = false;

                int wellcomeScore = Common.Settings.DeveloperMode ? 500 : CyvibexController.additionalScoreOnOpenLesson;

                if (!CyvibexController._LessonNavigation.isReplay) {
                    Scores.currLangScores.CurrentLangTotalAdditionalScore += wellcomeScore;

                    DiamondScorePanel.Instance.UpdateScore();
                }

                // Adddit score for open lesson and for open lesson again
                LessonResult.currentLessonResult.additionalScoreOnStart  = wellcomeScore  ;
                LessonResult.currentLessonResult.additionalScoreOnReplay = CyvibexController._LessonScene.lastAllAdditionalScore;
            }

            // Searching for improvements of the lesson
            for (int i = 0; i < Lesson.Count; ++i) {
                Lesson currLesson = Lesson.GetLessonByIndex (i);
                if (currLesson != null && currLesson.updatedLessonId == lesson.number) {
                    if (currLesson.WasDownloaded || Cyvibex.Common.Settings.DeveloperMode) {
                        if (Scores.currLangScores.GetScoreByLessonNum (currLesson.number) > 0) {
                            additionalLessonPanel = AdditionalLessonPanel.CreateObj(transform, currLesson, 128.0f);
                            break;
                        }
                    }
                }
            }

            if (CyvibexController._NavigationBar != null) {
                CyvibexController._NavigationBar.SetVisible(true);
            } else {
                Dbg.LogWarning("_NavigationBar = null!!");
            }

            StartCoroutine(SetImage());
            
            // Developer-only label with the lesson number, placed near the lower-left corner just
            // above the navigation bar.
            if (Common.Settings.DeveloperMode) {
                ISunText lessonNumText = UTextCreate.CreateUiTextGO(gameObject, "lessonNum");
                Vector2 lessonNumPos = new Vector2(CyvibexController.ScreenWidth * 0.5f, CyvibexController.ScreenHeight * 0.025f);
                Color lessonNumColor = Color.white;
                lessonNumText.Init(lessonNumPos, 10, 40, lessonNumColor, "L# " + lesson.number, TextAnchor.MiddleLeft, new Vector2(0.5f, 0.5f));
                lessonNumText.SetShadow(Color.black, new Vector2(0, 0));
                lessonNumText.transf.localPosition = new Vector3(
                    -CyvibexController.ScreenWidth / 2 + lessonNumPos.x * 0.5f + CyvibexController.padding * 0.2f,
                    -CyvibexController.ScreenHeight / 2 + CyvibexController.NaviBarHeight +  lessonNumPos.y * 0.5f - CyvibexController.padding * PERCENT_WIDTH_TO_MOVE_IN,
                    -CyvibexController.padding * 0.2f
                );
            }

            // The controller flag limits the low-volume warning to one showing.
            if (PlatformAPIs.isOutputVolumeTooLow() && !CyvibexController.isVolumeTooLowWasShown) {
                MessageBox.Show(Cyvibex.L10n.Localization.Translate("VolumeTooLow"), "");
                CyvibexController.isVolumeTooLowWasShown = true;
            }

            // The panel sits above the optional tasks panel when that panel has height, otherwise
            // above starsAreaTopYpos. Example: screen height 1000, nav bar 100, stars height 150,
            // panel height 128, padding 10 gives -500 + 100 + 150 + 64 + 10 = -176.
            if (additionalLessonPanel != null) {
                var optionalTasksPanel = transform.Find("oScoreStars/optionalTasksPanel");
                var starsHeight = optionalTasksPanel != null ? optionalTasksPanel.GetComponent<BoxCollider>().size.y : 0.0f;
                var ypos = (starsHeight > 0 ? -CyvibexController.ScreenHeight / 2 + CyvibexController.GetNaviBarHeight() + starsHeight : starsAreaTopYpos) 
                    + additionalLessonPanel.Height / 2 + CyvibexController.padding;
                additionalLessonPanel.transform.localPosition = new Vector3(
                    additionalLessonPanel.transform.localPosition.x, 
                    ypos,
                    -20
                );
                additionalLessonPanel.AnimPositionUpdate();
                additionalLessonPanel.AnimToShowPanel();
            }

            // A non-negative ForceShowBibleTextId makes the hint panel open on its own.
            if (CyvibexController._LessonScene != null 
                    && CyvibexController._LessonScene.lesson.ForceShowBibleTextId >= 0)  {
                autoShowBiblePanel = true;
            }

            // Any hint panel left from a previous screen is destroyed before a new one is added,
            // so only one exists.
            if (BibleHintPanel.IsInstance) {
                BibleHintPanel.DestroyInstance();
            }

            if (!CyvibexController.IsDisableBiblePanel) {
                AddBibleHintPanel(
                    true, 
                    autoShowBiblePanel, 
                    autoShowBiblePanel
                );
            }

            // During auto tests, a lesson that is already done sends the helper hand to the home
            // button.
            if (HandHelper.isInAutoTest && LessonResult.IsDoneOrEmpty(lesson.number)) {
                CyvibexController._LessonNavigation.AnimHelperToHome(PERCENT_WIDTH_TO_MOVE_IN);
            }

            // Lessons more than 75% complete get the rating heart. ShowLessonScoreStars makes room
            // for it with the same threshold.
            if (lessonProgress > 75 && !CyvibexController.disableRateLesson) {
                AddRatingButton();
            }

            // Compares the task indexes returned for false with those returned for true.
            // hasEverythingTasks is true when the false list is shorter.
            var taskIdxsCant = Task.GetTaskHasStarIdxs(false);
            var taskIdxsHas = Task.GetTaskHasStarIdxs(true);
            var hasEverythingTasks = taskIdxsCant.Length < taskIdxsHas.Length;

            // The note panel appears only when some tasks are hidden and the user has not yet
            // asked to show them.
            if (hasEverythingTasks && !lesson.showCantReadHiddenTasks) {
                SunSprite notePanel = SunSprite.CreateSpriteFromCollection(
                    "notePanel",
                    gameObject.transform, 
                    new Vector2(0.85f * CyvibexController.ScreenWidth, 60),
                    "ButtonIconCollection",
                    "button2",
                    false,
                    false,
                    0.5f,
                    0.6f,
                    TaskUtils.Anchor.UpperCenter,
                    false
                );

                notePanel.Color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.ShadeWhite];

                ISunText warningText = UTextCreate.CreateUiTextGO(notePanel.gameObject, "note");
                warningText.TextContainerSize = new Vector2(0.8f * CyvibexController.ScreenWidth, 60);
                // The base y sits just above the stars panel, with extra padding when the false
                // list is empty.
                float y = LessonScoreStars.transform.localPosition.y + CyvibexController.padding + (taskIdxsCant.Length > 0 ? 0 : CyvibexController.padding);
                
                // With an empty false list the note says "NoTasks", and the branch that adds the
                // stars height is skipped.
                if (taskIdxsCant.Length == 0) {
                    warningText.text = Cyvibex.L10n.Localization.Translate("NoTasks");
                } else if (hasEverythingTasks) {
                    warningText.text = Cyvibex.L10n.Localization.Translate("SomeTasksHidden");
                    y += LessonScoreStars.Size.y;
                }

                warningText.FontSize(28, 24);
                warningText.color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TextDefault];
                // The text is placed padding plus half its height below the panel's top. The panel
                // is then resized to text height plus two paddings, so the text has equal margins.
                warningText.transf.localPosition = new Vector3(
                    0, 
                    -warningText.preferredHeight / 2 - CyvibexController.padding, 
                    -1
                );
                

                notePanel.Size = new Vector2(notePanel.Size.x, warningText.preferredHeight + 2 * CyvibexController.padding);

                // The button goes just below the panel's current bottom, and the panel then grows
                // to include the button and one more padding.
                if (hasEverythingTasks) {
                    Vector2 btnSize = new Vector2 (270, 40);
                    ButtonS_UI.CreateButtonS(notePanel.transform, new Vector3(0, -notePanel.Size.y - btnSize.y / 2, -1), CyvibexController.ButtonTypes.NoIcon, btnSize, CyvibexController.ButtonColors.Yellow, Cyvibex.L10n.Localization.Translate("ShowHiddenTasks"), 0, 45)
                    .SubscribeOnButtonClick(
                        (int id) => {
                            lesson.showCantReadHiddenTasks = true;
                            if (LessonScoreStars != null) {
                                Destroy(LessonScoreStars.gameObject);
                            }
                            LessonScene.DestroyInstance();
                            LessonScene.CreateInstance(CyvibexController.oObjects.transform);
                        }
                    );
                    notePanel.Size += new Vector2(0, btnSize.y + CyvibexController.padding);
                }

                // Half the panel height is added, so the panel's bottom edge rests at y.
                notePanel.transform.localPosition = new Vector3(0, y + notePanel.Size.y / 2, -5);
            }
        }

        /// <summary>
        /// Sets up the post-lesson screen: rating eligibility, finish bookkeeping, analytics,
        /// background and the rating or bonus offer. The preview parameter is not read here.
        /// </summary>
        private void InitResultScreen(float lessonProgress, bool preview = false)
        {
            // Ask a rating only for the first time of a lesson passing
            askRaring = !AppConfig.askRatingOnlyOnce || LessonResult.currentLessonResult.ratingAskedCount <= 0;
            // With askRatingOnlyOnce on, the prompt is offered only while ratingAskedCount is
            // still zero. OnRateButton increments that count.
            lesson.SetTaskByInxAsCurrent(LessonNavigation.resultScreenTaskIdx);
            isRewardWasShown = true;

            if (string.IsNullOrEmpty(lesson.title))
                Dbg.LogDevWarning(
                    "No Lesson title text!", 
                    "not exist title", 
                    "DisplayLesson",
                    true
                );

            var result = LessonResult.currentLessonResult;
            int score = 0, additionalScore = 0;
            // This value also drives StartEffects and the header status text.
            isDone = LessonResult.IsDoneOrEmpty(lesson.number);

            if (result != null) {
                score = result.score;
                additionalScore = result.additionalScore;
            }

            Main.lastFinishedLesson = lesson.number;
            Main.LessonFinished(lesson);

            var lessonProgressForRootLesson = LessonResult.GetProgress(lesson.number); // progresss only for subject in lesson group
            var progress = LessonResult.GetProgressForRegularLessons(); // All lessons progress not calculating the groupe lesson progress (only for regular lesson)
            Dbg.LogDebug("Overall progress = " + progress, Color.cyan);

            // The ternaries make these Main calls happen only when their condition holds:
            // LessonDoneMost at 67% root progress or more, LessonDone only when the lesson is
            // done.
            var finishedMost = lessonProgressForRootLesson >= 67.0f ? Main.LessonDoneMost(lesson) : false;
            var finished = isDone ? Main.LessonDone(lesson) : false;
            // Time on the lesson counts from the lessonStartTime recorded on the lesson.
            lesson.timeOnLesson = Time.time - lesson.lessonStartTime;

            // Analytics payload for the "endLesson" event. The booleans are sent as the strings
            // "true" and "false".
            var prms = new Dictionary<string, object> {
                {"lessonID", lesson.number.ToString()},
                {"language", lesson.language},
                {"totalTimeOnLesson", lesson.timeOnLesson.ToString("f1")},
                {"lessonScore", score},
                {"lessonIsDone", isDone ? "true" : "false"},
                {"finishedNow", finishedMost ? "true" : "false"},
                {"doneNow", finished ? "true" : "false"},
                {"progress", lessonProgressForRootLesson.ToString("f0")},
                {"additionalScore", additionalScore},
                {"teamTag", Lesson.currentTag},
            };

            if (!string.IsNullOrEmpty(lesson.GetBTIdString)) {
                prms.Add("btLessonID", lesson.GetBTIdString);
            }

            // Response to the completion of the lesson.
            Main.SendEvent("endLesson", prms);

            LessonResult.ReportResultsToAnalytics(lesson);

            if (CyvibexController._NavigationBar != null) {
                CyvibexController._NavigationBar.SetVisible(true);
            }

            // The background image and the optional result email run as separate coroutines at the
            // same time.
            StartCoroutine(SetImageResult());

            StartCoroutine(SendLessonResult());

            // When rating is enabled and askRaring is true, the heart appears above 75% progress
            // (above -1, so any progress, for God4Kids). In that case bonus tasks wait until the
            // rating dialog closes. Below the threshold, neither the heart nor bonus tasks appear
            // here.
            if (!CyvibexController.disableRateLesson && askRaring) {
                if (lessonProgress > (AppConfig.flavor == AppConfig.Flavor.God4Kids ? -1 : 75)) {
                    AddRatingButton(true);
                }
            } else if (AppConfig.bonusTasks) {
                ShowBonusTaskScreen();
            }
        }

        /// <summary>
        /// Called from RunTask on the result screen.
        /// </summary>
        public void StartEffects()
        {
            // On success: light burst and star particles (except in the clean layout), the success
            // loop sound, and the music faded down to 0.01.
            if (isDone) {
                if (!AppConfig.lessonResultScreenClean) {
                    pLightBoom.SetActive(true);
                    pEmitter.Play();
                }
                CyvibexController.soundControl.PlayNewAudio(CyvibexController.soundControl.lessonSuccessLoop, 0.4f, false, gameObject);
                if (CyvibexController.backgroundAudio != null && CyvibexController.backgroundAudio.audioSource != null) {
                    CyvibexController.backgroundAudio.audioSource.DoFade(0.01f, 0.5f);
                }
            }

            // The clean layout skips the whole star animation.
            if (!AppConfig.lessonResultScreenClean) {
                StartCoroutine(IeStartEffects(isDone));
            }
        }

        IEnumerator IeStartEffects(bool isDone)
        {
            // Glow emission stays off until FadeInOutEffect turns it on, and color1 stores the
            // starting trail color. Unity's particle module structs write straight through to the
            // system.
            var emmit = pGlow.emission;
            var colorGlow = pGlow.trails.colorOverLifetime;
            color1 = colorGlow.color;
            emmit.enabled = false;

            if (LessonScoreStars == null) {
                yield break;
            }

            lstStarsWithScore = LessonScoreStars.GetStarsObjWithScore();
            if (lstStarsWithScore == null || lstStarsWithScore.Count == 0) {
                yield return null;
            }
            countStarsWithScore = lstStarsWithScore.Count;

            if (countStarsWithScore > 0) {
                // Total time for the sprite path, for example 4 stars * 0.36 = 1.44 s.
                float fillingTime = countStarsWithScore * stepFillingTime;

                // The ResultStar path adds one scored star every 0.35 s and sets Fill to (i + 1) /
                // scoreStarsCount. With 3 of 5 stars scored, Fill goes 0.2, 0.4, 0.6.
                if (rs != null) {
                    int points = 0;
                    yield return new WaitForSeconds(0.35f);
                    for (int i = 0; i < countStarsWithScore; i++) {
                        points += lstStarsWithScore[i].GetComponent<ItemAnim>().itemScore;
                        rs.Score = points;
                        //NOTE: Setting the exact value to Fill won't work
                        //   it will show a bit less. About 1px.
                        rs.Fill = (float)(i + 1) / (float)LessonScoreStars.scoreStarsCount;
                        yield return new WaitForSeconds(0.35f);
                    }

                    yield return new WaitForSeconds(1.5f);

                    // Fill reaches exactly 1 only when every score star was counted, for example 5
                    // of 5. A full star then slides off; any other fill shrinks away.
                    if (rs.Fill == 1.0f) {
                        Sequence seq = DOTween.Sequence();
                        // Pulls back to x -100 over 0.2 s, then from 0.2 s rushes to x ScreenWidth
                        // over 0.4 s. The emitter stops when the sequence completes.
                        seq.Append(rs.transform.DOMoveX(-100, 0.2f)
                            .SetEase(Ease.OutSine));
                        seq.Insert(0.2f, rs.transform.DOMoveX(CyvibexController.ScreenWidth, 0.4f)
                            .SetEase(Ease.InSine));
                        seq.OnComplete(() => {
                            pEmitter.Stop();
                        });
                    } else {
                        Sequence seq = DOTween.Sequence();
                        seq.Append(rs.transform.DOScale(CyvibexController.nearZeroVector, 0.35f)
                            .SetEase(Ease.InSine));
                    }
                } else {
                    // Show the lamp effects, fill color star
                    starScaleDef = 0.4f;
                    // Resets the center star to its start scale before the fade-in starts filling
                    // it.
                    starSprite.transform.localScale = new Vector3(starScaleDef, starScaleDef, starScaleDef);
                    StartCoroutine(FadeInOutStar(0.5f));
                    if (isDone) {
                        StartCoroutine(FadeInOutEffect(0.5f));
                    }

                    // A done lesson holds the effects for at least 6 s: 5 stars (1.8 s) give 6 s,
                    // 20 stars (7.2 s) give 7.2 s. A lesson not done waits fillingTime + 0.5.
                    float timeAlign = isDone ? (fillingTime < 6 ? 6 : fillingTime) : fillingTime + 0.5f;
                    yield return new WaitForSeconds(timeAlign);

                    if (isDone) {
                        StartCoroutine(FadeInOutEffect(1f, false));
                    }
                    yield return new WaitForSeconds(2f);

                    StartCoroutine(FadeInOutStar(1f, false));
                }
            } else {
                // With no scored stars, the autotest helper still moves on after 2 s.
                yield return null;

                // Helper for lessons without task and score stars
                if (Cyvibex.Common.Settings.AutoTest) {
                    yield return new WaitForSeconds(2.0f);
                    StartCoroutine(StarAnimHelper());
                }
            }
        }


        /// <summary>
        /// Fades the star, its background and its text in steps of 0.04 s. countStep is truncated:
        /// 0.5 s gives 12 steps, 1 s gives 25. Each step adds or removes the reference alpha
        /// divided by countStep. Alpha is then set to its exact end value, which absorbs rounding.
        /// A finished fade-in starts StarFillingEffect.
        /// </summary>
        IEnumerator FadeInOutStar(float ftime, bool isFadeIn = true)
        {
            if (isFadeIn) {
                starColor.a = 0;
                starBgColor.a = 0;
                textColor.a = 0;
            } else {
                // A fade-out starts from full reference colors and stops the star particles.
                starColor = starColorDef;
                starBgColor = starBgColorDef;
                textColor = textColorDef;
                pEmitter.Stop();
            }

            int countStep = (int)(ftime / 0.04f);
            for (int i = 0; i < countStep; ++i) {
                starColor.a = isFadeIn ? starColor.a + starColorDef.a / countStep : starColor.a - starColorDef.a / countStep;
                starBgColor.a = isFadeIn ? starBgColor.a + starBgColorDef.a / countStep : starBgColor.a - starBgColorDef.a / countStep;
                textColor.a = isFadeIn ? textColor.a + textColorDef.a / countStep : textColor.a - textColorDef.a / countStep;
                starSprite.color = starColor;
                starBgSprite.color = starBgColor;
                starText.color = textColor;
                yield return new WaitForSeconds(0.04f);
            }

            if (!isFadeIn) {
                starColor.a = 0;
                starBgColor.a = 0;
                textColor.a = 0;
            } else {
                starColor.a = starColorDef.a;
                starBgColor.a = starBgColorDef.a;
                textColor.a = textColorDef.a;

                // Lighting stars with score
                StartCoroutine(StarFillingEffect());
            }

            starSprite.color = starColor;
            starBgSprite.color = starBgColor;
            starText.color = textColor;
        }

        /// <summary>
        /// For each scored star: a copy flies to the center star, the center star grows and
        /// rebounds, and the score text increases. With 4 stars, scaleStep is (1 - 0.4) / 4 = 0.15,
        /// giving scales 0.55, 0.7, 0.85, 1.0, each rebounding by scaleR = 0.0375.
        /// </summary>
        IEnumerator StarFillingEffect()
        {
            var distMove = PERCENT_WIDTH_TO_MOVE_IN;
            float newScale = starScaleDef + distMove;
            float newColor = 0.0f;
            float scaleStep = (1.0f - starScaleDef) / countStarsWithScore;
            // Saturation rises by 0.7 / count per star, for example 0.175 a step with 4 stars,
            // ending at 0.7.
            float colorStep = 0.7f / countStarsWithScore;
            float scaleR = scaleStep / 4;
            int scoreStr = 0;

            for (int i = 0; i < countStarsWithScore; ++i) {
                // The copy is placed at z -400 under this screen and destroyed when it arrives,
                // after 0.43 of a step.
                var starFly = GameObject.Instantiate<GameObject>(lstStarsWithScore[i]);
                Vector3 newPos = lstStarsWithScore[i].transform.position;
                newPos.z = -400;
                starFly.transform.position = newPos;
                starFly.transform.SetParent(transform);
                ISunText flyText = lstStarsWithScore[i].GetComponentInChildren<ISunText>();
                if (flyText != null) {
                    flyText.ForceMeshUpdate();
                }
                starFly.transform
                       .DOMove(starSprite.transform.localPosition, stepFillingTime * 0.43f)
                       .SetEase(Ease.Linear)
                       .OnComplete(() => { Destroy(starFly); });

                // Get the new size of the star
                newScale = starScaleDef + scaleStep * (i + 1);
                // Grows over 0.57 of a step, then eases back by scaleR in 0.1 s, which reads as a
                // pulse.
                starSprite.transform.DOScale(newScale, stepFillingTime * 0.57f)
                    .SetEase(Ease.InQuart)
                    .OnComplete(() =>{
                        starSprite.transform.DOScale(newScale - scaleR, 0.1f);
                    });

                // The two waits add up to 0.99 of stepFillingTime per star, which matches the
                // budget IeStartEffects computed.
                yield return new WaitForSeconds(
                    stepFillingTime * 0.71f
                );

                scoreStr += lstStarsWithScore[i].GetComponent<ItemAnim>().itemScore;
                starText.text = scoreStr.ToString();

                newColor += colorStep;
                // A lesson that is not done gets the fixed-hue tint, more saturated with each
                // star. A done lesson gets its default color back after the loop.
                if (!isDone) {
                    starSprite.color = Color.HSVToRGB(0.133333334f, newColor, 1);
                }

                yield return new WaitForSeconds(
                    stepFillingTime * 0.28f
                );
            }

            if (isDone) {
                starSprite.color = starColorDef;
            }
            // After filling, the helper hand leads to the next lesson.
            StartCoroutine(StarAnimHelper());
        }

        /// <summary>
        /// Steps of 0.05 s: 0.5 s gives 10 steps of 0.1 alpha each. Emission is turned on at the
        /// start, and on fade-out it is turned off once alpha falls below 0.01.
        /// </summary>
        IEnumerator FadeInOutEffect(float ftime, bool isFadeIn = true)
        {
            if (isFadeIn) {
                color1.a = 0;
            } else {
                color1.a = 1;
            }

            var trailsColor = pGlow.trails.colorOverLifetime;
            trailsColor.color = color1;

            var emittor = pGlow.emission;
            emittor.enabled = true;

            int countStep = (int)(ftime / 0.05f);
            for (int i = 0; i < countStep; ++i) {
                color1.a = isFadeIn ? color1.a + 1.0f / countStep : color1.a - 1.0f / countStep;
                trailsColor.color = color1;
                if (!isFadeIn && color1.a < 0.01f) {
                    emittor.enabled = false;
                }
                yield return new WaitForSeconds(0.05f);
            }
        }

        /// <summary>
        /// Runs only when the stored email preference is not empty. It posts the email, the
        /// language and the lesson result as JSON to the API host; a failure is only logged. Both
        /// branches end by unloading unused assets.
        /// </summary>
        IEnumerator SendLessonResult()
        {
            var email = PlayerPrefs.GetString("email-results-to");
            if (!string.IsNullOrEmpty(email)) {
                Debug.Log("Sending lesson result to <" + email + ">.");
                string sendResultsApiUrl = "http://" + Storage.ApiHost + "/api/email/send";
                var lesson = CyvibexController._LessonScene.lesson;
                var result = LessonResult.currentLessonResult;
                var postData = new SimpleJSON.JSONObject();
                postData["email"] = email;
                postData["language"] = Common.Settings.Language;
                postData["result"] = SimpleJSON.JSONNode.Parse(result.ToJson());
                var postHeaders = new Dictionary<string, string>();
                postHeaders.Add("Content-type", "text/json");
                var encoding = new System.Text.UTF8Encoding();
                WWW www = new WWW(sendResultsApiUrl, encoding.GetBytes(postData.ToString()), postHeaders);
                yield return www;

                if (!string.IsNullOrEmpty(www.error))
                    Debug.LogWarning("Error while sending result: " + www.error);
            } else {
                yield return new WaitForSeconds(0.1f);
            }

            // Unloading unused asets to reduce memory usage
            Resources.UnloadUnusedAssets();
        }

        IEnumerator SetImageResult()
        {
            Vector3 posImage = new Vector3(0f, 0f, -1f); // The size removed under the title.
            BackgroundImage param = new BackgroundImage();
            param.bgPath = lesson.imagePath;
            param.fit = "best";
            BackgroundImageScript.Instance.InitWithTask(param, posImage, null, false);
            // Waits at most 200 frames for the texture, so a slow load cannot hold the coroutine
            // forever.
            for (int i = 0; i < 200 && !BackgroundImageScript.Instance.isBgTextureLoaded; ++i) // wait while the texture is loading.
                yield return null;
            
            // Unload home background to give mem back to LessonResult
            CyvibexController.UnloadHomeBackground();
        }

        /// <summary>
        /// Shows the lesson image on the info screen. Without an image it resets the forward
        /// button's circle timer. It then swaps in the lesson voiceover.
        /// </summary>
        IEnumerator SetImage()
        {
            if (!string.IsNullOrEmpty(lesson.imagePath) || !string.IsNullOrEmpty(lesson.sharedBgImagePath) ) { // Image available
                Vector3 posImage = new Vector3(0f, 0f, -1f); // The size removed under the title.
                BackgroundImage param = new BackgroundImage();
                param.bgPath = lesson.imagePath;
                param.fit = "best";
                BackgroundImageScript.Instance.InitWithTask(param, posImage, null, false);
                for (int i = 0; i < 200 && !BackgroundImageScript.Instance.isBgTextureLoaded; ++i) // wait while the texture is loading.
                    yield return null;
            } else if (CyvibexController._NavigationBar != null) { // There is no image.
                CyvibexController._NavigationBar.FwdButtonScrt.GetComponentInChildren<CircleTimerScript>().SetCircleTimer(0, true, CyvibexController.ButtonTypes.NoIcon);
            }

            if (lesson.voiceoverAudioPath != null) { // Display voiceover sound if it is.
                // The loaded source replaces the previous voiceover source, which is destroyed,
                // and is routed to the voice mixer group.
                Storage.GetAudioSource(lesson.voiceoverAudioPath, (source) => { 
                    if (CyvibexController.voiceOverAudio.audioSource != null) {
                        CyvibexController.voiceOverAudio.audioSource.Destroy();
                    }
                    CyvibexController.voiceOverAudio.audioSource = source;
                    if (source != null) {
                        CyvibexController.voiceOverAudio.audioSource.outputGroup = CyvibexController.soundControl.voiceGroup;
                    }
                });
            }
        }

        public void GetIconTexture(Lesson l, System.Action<Texture2D> callback)
        {
            // Reads the saved icon from disk. A null callback is simply ignored.
            var savedIconPath = LessonIconController.GetIconPathForLesson(l);

            Storage.GetTextureFromDisk(savedIconPath, tex => {
                if (callback != null) {
                    callback(tex);
                }
            });
        }

        /// <summary>
        /// Waits up to 200 frames for the thumbnails widget. Without a saved icon, it crops a
        /// centered square of width sz from the background: a 1024x1536 texture gives shift 256,
        /// then the crop is scaled to 256. The background texture is destroyed after the copy. The
        /// stars are unpaused at the end.
        /// </summary>
        IEnumerator SetThumbnail()
        {
            for (int i = 0; i < 200 && CyvibexController._LessonScene.thumbnailsWidget == null; ++i) {
                yield return null;
            }

            if (CyvibexController._LessonScene.thumbnailsWidget != null) {
                GetIconTexture(CyvibexController._LessonScene.lesson, tex => {
                    if (tex == null) {
                        var bgTexture = BackgroundImageScript.Instance.BgTexture;
                        if (bgTexture != null) {
                            var sz = bgTexture.width;

                            Color[] tmpColors = new Color[sz * sz];
                            var tmpShift = (bgTexture.height - sz) / 2;

                            tmpColors = bgTexture.GetPixels(0, tmpShift, sz, sz);

                            tex = new Texture2D(sz, sz);
                            tex.SetPixels(tmpColors);
                            tex.Apply();

                            Destroy(bgTexture);

                            TextureScale.Bilinear(tex, sz / 4, sz / 4);
                        }
                    }
                    if (tex != null) {
                        CyvibexController._LessonScene.thumbnailsWidget.SetFirstThumbIcon(tex);
                    }
                    LessonScoreStars.SetPauseStar(false);
                });
            }
        }

        private void AddBonusTasksButtons(int[] taskIdxs)
        {
            // Button size is (height - nav bar - 10 paddings - count paddings) / count, clamped to
            // 120..220. Height 1000, nav bar 100, padding 10 and 3 tasks give 256.7, which becomes
            // 220.
            int count = taskIdxs.Length;
            bonusButtons = new GameObject("Bonus Menu").transform;
            bonusButtons.SetParent(transform);
            Vector3 pos = new Vector3(0.0f, 0.0f, 0.0f);
            float buttonSize_ = Mathf.Clamp(
                (CyvibexController.ScreenHeight 
                    - CyvibexController.NaviBarHeight 
                    - 10 * CyvibexController.padding 
                    - count * CyvibexController.padding
                ) / count,
                120.0f, 220.0f);
            Vector2 buttonSize = new Vector2(buttonSize_, buttonSize_);
            ButtonS[] btns = new ButtonS[count];
            var paths = new string[count];

            for (int i = 0; i < count; ++i) {
                var task = CyvibexController._LessonScene.lesson.GetTaskByIndex(taskIdxs[i]);
                // Tasks without a thumbnail get an empty path, so paths stays index-aligned with
                // taskIdxs for the single batch texture request.
                paths[i] = task != null && !string.IsNullOrEmpty(task.thumbnailPath) ? task.thumbnailPath : string.Empty;
            }

            Storage.GetTextures(paths, (Texture2D[] textures) => {
                for (int i = 0; i < count; i++) {
                    var task = CyvibexController._LessonScene.lesson.GetTaskByIndex(taskIdxs[i]);
                    if (task == null) {
                        continue;
                    }

                    // When the texture array is null, every button falls back to a plain square
                    // sprite.
                    if (textures != null) {
                        btns[i] = SunSprite.CreateSpriteFromTexture(
                            "Button_" + i,
                            bonusButtons.transform,
                            buttonSize,
                            textures[i],
                            true,
                            false,
                            0f,
                            0f,
                            TaskUtils.Anchor.MiddleCenter,
                            false
                        ).gameObject.AddComponent<ButtonS>();
                    } else {
                        btns[i] = SunSprite.CreateSpriteFromCollection(
                            "Button_" + i,
                            bonusButtons.transform,
                            buttonSize,
                            "ButtonIconCollection",
                            "square16x16",
                            true,
                            false,
                            0f,
                            1f,
                            TaskUtils.Anchor.MiddleCenter,
                            false
                        ).gameObject.AddComponent<ButtonS>();
                    }

                    btns[i].transform.localPosition = pos;
                    // The button Id is the task index, and clicking it goes straight to that task.
                    btns[i].Id = taskIdxs[i];
                    btns[i].SubscribeOnButtonClick(taskIdx => {
                        LessonNavigation.Instance.GoToTask(taskIdx, true, true, CyvibexController.TransitionMode.Norm, true);
                    });

                    // Buttons stack upward from y 0, one button size plus 1.5 paddings apart.
                    pos.y += buttonSize.y + 1.5f * CyvibexController.padding;
                }
                // -count / 2 is integer division: 3 buttons give -1, so with size 220, padding 10
                // and nav bar 100, y = -230 + 100 + 55 = -75.
                bonusButtons.localPosition = new Vector3(
                    0,
                    -count / 2 * (buttonSize.y + CyvibexController.padding) + CyvibexController.NaviBarHeight + buttonSize.y / 4,
                    -10
                );
            });
        }

        private void AddRatingButton(bool isResultScreen = false)
        {
            // On the God4Kids result screen the button is wide, labeled and centered at y 0.
            // Elsewhere it is a 70-pixel heart at the stars panel's height.
            var godMode = AppConfig.flavor == AppConfig.Flavor.God4Kids & isResultScreen;
            Vector2 btnSize = new Vector2((godMode ? 240 : 70), 70);
            
            // Nothing is added when the stars panel is gone but a rate button already exists.
            if (LessonScoreStars == null && rateButton != null) {
                // Looks like we destroyed everything in between
                return;
            }

            var starsObj = LessonScoreStars;
            var starsSize = starsObj.Size.y;
            var ypos = godMode ? 0.0f : starsObj.transform.localPosition.y;

            rateButton = ButtonS_UI.CreateButtonS(transform, new Vector3(0, ypos, -10),
                CyvibexController.ButtonTypes.Heart, btnSize, CyvibexController.ButtonColors.Yellow, (godMode ? "Rate a lesson" : ""), 12, 45);
            if (!godMode) {
                rateButton.BorderColor = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Brown];
                rateButton.IconSprite.color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Brown];
                rateButton.IconSprite.transform.eulerAngles = new Vector3(0, 0, 6);
                rateButton.ButtonSprite.color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TaskDone];
            }
            // The button starts disabled and near zero scale. The stars panel slides up by 0.9 of
            // its height, then the button bounces to full size. Only then is it enabled and
            // subscribed, so it cannot be pressed while animating.
            rateButton.Enabled = false;
            rateButton.transform.localScale = CyvibexController.nearZeroVector;

            starsObj
                .transform
                .DOLocalMoveY(ypos + 0.9f * starsSize, PERCENT_WIDTH_TO_MOVE_IN)
                .SetEase(Ease.OutSine)
                .OnComplete(() => {
                    rateButton.transform.DOScale(UnityEngine.Vector3.one, 0.4f)
                        .SetEase(Ease.OutBounce)
                        .OnComplete(() => {
                            rateButton.Enabled = true;
                            rateButton.SubscribeOnButtonClick(OnRateButton);
                        });
                });
        }

        /// <summary>
        /// Categories come from the feature string, split on commas, pipes or spaces, or are just
        /// "Overall" when detailed rating is off. One five-step widget per category is pre-filled
        /// with the saved value.
        /// </summary>
        private void OnRateButton(int num)
        {
            var separator = new string[] { ",", "|", " " };
            ratings = AppConfig.detailedLessonRating ? Features.GetString("lessonRatings", "Graphics,Voiceover,Interesting").Split(separator, System.StringSplitOptions.RemoveEmptyEntries) : new string[] { "Overall" };
            string[] caption = new string[ratings.Length];
            r = new Rating[ratings.Length];
            for (int i = 0; i < r.Length; ++i) {
                r[i] = Rating.Create(transform, new Vector2(270.0f, 49.0f), ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Brown], 5);
                ratings[i] = ratings[i].Trim();
                caption[i] = Cyvibex.L10n.Localization.Translate(ratings[i]);
                r[i].RatingValue = LessonResult.GetRating(LessonResult.GetRatingType(ratings[i])).value;
            }

            if (DialogM.CreateRating(transform, r, caption, Cyvibex.L10n.Localization.Translate("RateLesson"), Features.HasFlag("lessonRatingWithoutFeedbackBtn"), CyvibexController.inputDialogPosZ + CyvibexController.padding * 2)) {
                DialogM.SubscribeToButtonClick(OnRateDialogBtn);
            } else {
                // If the dialog could not be created, the widgets made for it are removed.
                foreach (var item in r) {
                    Destroy(item.gameObject);
                }
            }

            // Counted even when the dialog was not created. The count feeds askRaring on later
            // results when askRatingOnlyOnce is set.
            LessonResult.currentLessonResult.ratingAskedCount++;
        }

        private void OnRateDialogBtn(int num)
        {
            // Button 2 submits. The threshold defaults to 80, which gives 0.8. A category left at
            // zero also counts as a low mark.
            if (num == 2 && r != null) { // Prepare the result.
                float lessonRatingMedium = 0;
                float treshold = Features.GetInt("lowRatingValue", 80) / 100.0f; //  0.8
                bool lowMarks = false;
                int marks = 0;

                for (int i = 0; i < r.Length; ++i) {
                    float rating = r[i].RatingValue;
                    if (rating < treshold) {
                        lowMarks = true;
                    }
                    if(rating > 0) {
                        marks++;
                    }
                    lessonRatingMedium += rating;
                    LessonResult.SetRating(LessonResult.GetRatingType(ratings[i]), rating);
                }
                // The average covers only the rated categories: 0.6, 0 and 1.0 give marks = 2 and
                // 1.6 / 2 = 0.8.
                if (marks > 0) {
                    lessonRatingMedium /= marks;
                }
                LessonResult.SetRating(LessonResult.Ratings.Overall, lessonRatingMedium);

                LessonResult.SaveTaskResultToLocal();

                // Analytics and feedback are sent only when at least one category has a value.
                if (lessonRatingMedium > 0) {
                    //Analytics: 
                    var result = LessonResult.currentLessonResult;

                    int score = 0, additionalScore = 0;
                    float progress = 0;

                    isDone = LessonResult.IsDoneOrEmpty(lesson.number);

                    if (result != null) {
                        score = result.score;
                        additionalScore = result.additionalScore;
                        progress = result.progress;
                    }

                    var prms = new Dictionary<string, object> {
                        { "lessonID", lesson.number.ToString() }, 
                        { "language", lesson.language },
                        { "totalTimeOnLesson", lesson.timeOnLesson.ToString("f1") },
                        { "progress", progress.ToString("f0") }, 
                        { "lessonScore", score },
                        { "additionalScore", additionalScore },
                    };

                    if (!string.IsNullOrEmpty(lesson.GetBTIdString)) {
                        prms.Add("btLessonID", lesson.GetBTIdString);
                    }

                    // The JSON text is built by hand. Decimal commas are replaced with dots so the
                    // numbers stay valid in locales that use commas. A trailing comma is removed
                    // before the closing brace, giving for example {"lessonRating_Overall":0.8}.
                    string feedbackStr = "{";

                    for (int i = 0; i < r.Length; i++) {
                        if(r[i].RatingValue > 0) {
                            prms.Add("lessonRating_" + ratings[i], r[i].RatingValue);
                            feedbackStr += "\"lessonRating_" + ratings[i] + "\":" + r[i].RatingValue.ToString().Replace(",", ".") + ",";
                        }
                    }

                    // Without detailed rating, the average is added when Overall itself was not
                    // rated above zero.
                    if (!AppConfig.detailedLessonRating && !prms.ContainsKey("lessonRating_Overall")) {
                        prms.Add("lessonRating_Overall", lessonRatingMedium);
                        feedbackStr += "\"lessonRating_Overall\":" + lessonRatingMedium.ToString().Replace(",", ".");
                    }

                    int lastCommaIndex = feedbackStr.LastIndexOf(",");
                    if (lastCommaIndex == (feedbackStr.Length - 1)) {
                        feedbackStr = feedbackStr.Remove(lastCommaIndex, 1);
                    }

                    feedbackStr += "}";

                    if (Common.Settings.HasFlag("cant_read")) {
                        prms.Add("cantReadMode", true);
                    }

                    Models.Feedback.Current.SendFeedback(LessonResult.Feedback, lesson.number, -1, feedbackStr);
                    Main.SendEvent("lessonRatings", prms);

                    // Low marks open the feedback dialog unless the user already opened it from
                    // the rating dialog.
                    if (lowMarks && !feedbackBtnWasPressed) {
                        ShowFeedbackDialog();
                    }
                }
            } else if (num == 1) { // Show the dialogue box to enter a message.
                feedbackBtnWasPressed = true;
                ShowFeedbackDialog();
            }

            if (num != 1) {
                DialogM.Destroy();
            }

            // After any button on a result screen with bonus tasks, the heart is removed and the
            // bonus buttons take its place.
            if (AppConfig.bonusTasks && _isResultScreen) {
                if (rateButton != null && rateButton.gameObject != null) {
                    Destroy(rateButton.gameObject);
                }

                ShowBonusTaskScreen();
            }
        }

        /// <summary>
        /// Walks the tasks from last to first, so the bonus indexes, and the buttons built from
        /// them, come out in reverse task order.
        /// </summary>
        private void ShowBonusTaskScreen()
        {
            List<int> bonusTasks = new List<int>();
            Lesson currLesson = CyvibexController._LessonScene.lesson;
            for (int tci = currLesson.TaskCount - 1; tci >= 0; --tci) {
                Task task = currLesson.GetTaskByIndex(tci);

                if (task != null && task.isBouns) {
                    bonusTasks.Add(currLesson.GetIndexByTaskNum(task.taskId));
                }
            }

            AddBonusTasksButtons(bonusTasks.ToArray());
        }

        private void ShowFeedbackDialog()
            {
                var captionStr = Cyvibex.L10n.Localization.Translate("LessonFeedback");
                var buttonStr = Cyvibex.L10n.Localization.Translate("Send");

                // Nothing opens while an InputDialog exists. The dialog is pre-filled with the
                // saved feedback, and OK saves the edited text and closes the dialog.
                if (!InputDialog.isInstance) {
                    ReportDialog.Instance.CreateObj(
                        null,
                        new Vector2(CyvibexController.ScreenWidth * 0.9f, CyvibexController.ScreenHeight * 0.7f),
                        new Vector3(0, 0, CyvibexController.inputDialogPosZ),
                        captionStr, buttonStr, string.Empty,
                        "Lesson #" + lesson.number + " feedback:"
                    );

                    ReportDialog.Instance.Text = LessonResult.Feedback;

                    ReportDialog.Instance.SubscribeToOkButtonClick(() => {
                        LessonResult.Feedback = ReportDialog.Instance.Text;
                        LessonResult.SaveTaskResultToLocal();
                        ReportDialog.Instance.HideAndDestroy(PERCENT_WIDTH_TO_MOVE_IN);
                    });
                }
            }

        /// <summary>
        /// Sets the navigation bar mode: result mode starts the effects, a lesson whose stars panel
        /// shows no score stars gets the no-tasks mode, and otherwise lesson info mode is used.
        /// </summary>
        public override void RunTask(bool isNavigationEnable = true)
        {
            base.RunTask(isNavigationEnable);

            if (CyvibexController._NavigationBar == null) {
                return;
            }

            if (_isResultScreen) {
                CyvibexController._NavigationBar.SetResultMode();
                StartEffects();
            } else if (LessonScoreStars != null && LessonScoreStars.scoreStarsCount == 0) {
                CyvibexController._NavigationBar.SetMode(CyvibexController.NaviMode.LInfo_NoTasks);
            } else {
                CyvibexController._NavigationBar.SetLessonInfoMode();
            }
            CyvibexController._NavigationBar.SetPause(false);
        }

        /// <summary>
        /// Unpauses the shared stars panel once the start animation begins.
        /// </summary>
        protected override void RunAnimOnStart() 
        {
            base.RunAnimOnStart();
            if (LessonScoreStars != null) {
                LessonScoreStars.SetPauseStar(false);
            }
        }

        /// <summary>
        /// The panel is 98% of the screen wide and 11% high, resting half a padding above the nav
        /// bar. Height 1000, nav bar 100 and padding 10 give a center of -500 + 100 + 5 + 55 =
        /// -340. The method returns the top edge, -285, or 0 without a lesson scene.
        /// </summary>
        public float ShowLessonScoreStars()
        {
            if (CyvibexController._LessonScene == null) {
                return 0.0f;
            }

            float posY;
            Vector3 pos;
            Vector2 size;

            var forResultScreen = _isResultScreen && AppConfig.lessonResultScreenClean;

            size = new Vector2(CyvibexController.ScreenWidth * 0.98f, CyvibexController.ScreenHeight * 0.11f);
            posY = -CyvibexController.ScreenHeight / 2 + CyvibexController.GetNaviBarHeight() + CyvibexController.padding * 0.5f + size.y / 2;
            pos = new Vector3(0, posY, forResultScreen ? 500 : -6);

            List<Vector3> lPos = new List<Vector3>() {
                new Vector3(0f, -0.25f * CyvibexController.ScreenHeight, -1.0f),
                new Vector3(0f, -0.5f * CyvibexController.ScreenHeight + 3.0f * CyvibexController.padding, -1.0f)
            };
            List<Color> lColors = new List<Color>() {
                ColorUtils.HexToColor("00000000"),
                ColorUtils.HexToColor("000000ED")
            };
            // Draws a screen-wide gradient line from a quarter of the way down to three paddings
            // above the bottom, behind the stars.
            if (prefTitleSpr == null) {
                prefTitleSpr = new GameObject("GradientShading");
                prefTitleSpr.transform.SetParent(transform);
                LineRenderer line = Cyvibex.Utils.DrawingUtils.DrawLine(
                    prefTitleSpr, lPos, lColors, CyvibexController.ScreenWidth);
                line.numCapVertices = 0;
            }

            // The panel is created once and kept on TransitionScreen. Later screens refresh and
            // reposition it instead of making a new one.
            if (TransitionScreen.Instance.lessonScoreStars == null) {
                TransitionScreen.Instance.lessonScoreStars = LessonScoreStars.CreateInstance(transform, false, false, false, size, pos);
                TransitionScreen.Instance.lessonScoreStars.isFadeColor = false;
            } else {
                TransitionScreen.Instance.lessonScoreStars.isFadeColor = false;
                // Moves the panel up 0.9 of its height when the rating heart will be added, using
                // the same threshold as InitInfo.
                if (!forResultScreen && LessonResult.GetProgress(lesson.number) > 75f 
                        && !CyvibexController.disableRateLesson) {
                    pos.y += 0.9f * size.y;
                }
                TransitionScreen.Instance.lessonScoreStars.RefreshStars(transform, pos, false);
                TransitionScreen.Instance.lessonScoreStars.ResetEffectsForStars();
            }

            if (forResultScreen) {
                // In the clean result layout the panel's component is disabled, and its z is 500.
                TransitionScreen.Instance.lessonScoreStars.enabled = false;
            }

            return pos.y + size.y / 2;
        }

        /// <summary>
        /// Stops the helper while the dev panel is shown or during a single-lesson auto test.
        /// Otherwise it points at the forward button.
        /// </summary>
        protected override bool AnimHelper()
        {
            if (DevPanel.IsShown || Common.Settings.AutoTest && Common.Settings.AutoTestOnlyOneLesson) {
                HandHelper.AnimHelperStop(false);
                return false;
            } else {
                CyvibexController._LessonNavigation.AnimHelperToFwd(0f, false);
                return true;
            }
        }

        IEnumerator StarAnimHelper()
        {
            Lesson currLesson = CyvibexController._LessonScene.lesson;
            Lesson nextLesson = Lesson.GetNextAvailableLesson(currLesson.Index, false);

            // Without a next lesson, or with forward disabled and nothing downloading, the helper
            // points home.
            if (nextLesson == null || (!CyvibexController._NavigationBar.IsFwdButtonEnabled() && !nextLesson.IsDownloadingNow)) {
                CyvibexController._LessonNavigation.AnimHelperToHome(1.0f);
                yield break;
            }

            yield return new WaitForSeconds(0.1f);

            int i = 0;
            // Polls every 0.5 s for the next lesson to download. It gives up after about 252 polls
            // (about two minutes) and points home.
            while (!nextLesson.WasDownloaded) {
                yield return new WaitForSeconds(0.5f);
                if (i++ > 250) {
                    CyvibexController._LessonNavigation.AnimHelperToHome(1.0f);
                    yield break;
                }
            }

            if (CyvibexController._NavigationBar != null) {
                CyvibexController._NavigationBar.EnableFwdButton(true);
            }

            yield return new WaitForSeconds(0.1f);

            // Pings the forward button when the run started from home outside auto tests, or
            // during an auto test that is not limited to one lesson.
            if ((currLesson.isPart && !Common.Settings.AutoTest) //We started the test from the home.
                || (Common.Settings.AutoTest && !Common.Settings.AutoTestOnlyOneLesson)) { //It is an unbroken AutoTest
                if (CyvibexController._NavigationBar != null) {
                    CyvibexController._NavigationBar.SetFwdButtonPingPong();
                }

                // In auto tests, the hand points forward only when the lesson is done or not-done
                // tasks remain queued.
                if (!HandHelper.isInAutoTest 
                    || LessonResult.IsDoneOrEmpty(currLesson.number) 
                    || CyvibexController._LessonScene.notDoneTasksAutoTestList.Count > 0) {
                    CyvibexController._LessonNavigation.AnimHelperToFwd(0f, false);
                }
            }
        }
    }
}
