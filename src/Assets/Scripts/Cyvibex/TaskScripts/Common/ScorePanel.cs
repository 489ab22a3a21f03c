/*
 * Shows a score badge inside a top bar that is shared by every panel instance. The first instance
 * to wake builds that bar and the lesson progress indicator as static objects. Score changes set a
 * target value, and Update eases the displayed number toward it. While the number changes,
 * ConstructScorePanel resizes the badge and lays out its animation, text and right sprite. The bar
 * slides between its shown and hidden Y through a shared static 0..1 fraction, but only instances
 * with isStars set apply that fraction. Update does nothing until SetBarShownPosition has replaced
 * the -1 sentinel in yShownPosition.
 */
using Spine.Unity;
using Cyvibex.Utils;
using UnityEngine;

namespace Cyvibex.TaskScripts.Common
{
    public class ScorePanel : CyvibexController
    {
        /// <summary>
        /// Among panels sharing the bar, only those with this set write the bar's Y in Update.
        /// </summary>
        protected bool isStars = false;

        /// <summary>
        /// Holds one of the three constants below; the default keeps the panel hidden.
        /// </summary>
        public int CurrentVisibilityMode = NEVER_VISIBLE;
        /// <summary>
        /// Starts at -1 so the first Update runs even in NEVER_VISIBLE mode; after that, Update
        /// returns early while the mode stays NEVER_VISIBLE.
        /// </summary>
        int prevVisibilityMode = -1;

        public const int ALWAYS_VISIBLE = 0;
        public const int NEVER_VISIBLE = 1;
        public const int VISIBLE_ON_NEW_SCORE = 2;

        /// <summary>
        /// -1 means not computed yet; Update skips all work while this is still -1.
        /// </summary>
        public static float yShownPosition = -1;
        /// <summary>
        /// Either yHiddenPosition or yHalfHiddenPosition, chosen by SetFullHiddenMode.
        /// </summary>
        public static float currentHiddenPosY = -1;
        public static float yHiddenPosition = -1;
        public static float yHalfHiddenPosition = -1;
        /// <summary>
        /// Seconds without a reason to stay shown; the bar only starts lowering once this passes
        /// 1.4.
        /// </summary>
        static float timeIdleSt = 0;
        /// <summary>
        /// Set by ShowPanel to block the automatic lowering; SetVisibilityMode, UpdateScore,
        /// HidePanel and SetFullHiddenMode clear it.
        /// </summary>
        static bool ForceStayShown = false;

        /// <summary>
        /// Target score; ScoreShownInScorePanel below is the fractional value Update eases toward
        /// it.
        /// </summary>
        protected float actualScore = 0;
        float ScoreShownInScorePanel = 0;
        protected string spineName;
        /// <summary>
        /// Integer part last drawn, so the text is rebuilt only when the visible digit changes.
        /// </summary>
        int prevScoreShownInScorePanel = -1;
        /// <summary>
        /// Sign picks the side in SetXposition; 0 keeps the panel centred.
        /// </summary>
        protected int DirectionToShiftScoreBoard;
        protected ISunText scoreTextMesh = null;
        protected tk2dSlicedSprite rightSprite = null;
        tk2dSlicedSprite ScoreFrameBackgroundObject;
        BoxCollider _panelCollider;
        Spine.Unity.SkeletonAnimation scoreAnimation;

        protected float rightObjWidth = 0;
        /// <summary>
        /// Width reserved for the Spine animation; it becomes the canvas collider width once the
        /// skeleton loads.
        /// </summary>
        float aminSprWidth;

        public static GameObject topbarObj;
        public static ProgressIndicator lessonProgressInd;
        GameObject topbarBgObj;
        public static float topbarHeight;
        static float topbarHightBase;
        /// <summary>
        /// After a score change the bar keeps rising for this many seconds, even when the number is
        /// already final.
        /// </summary>
        const float animScoreFullTime = 1.1f;
        float lastTimeActualScoreChanged;

        protected void OnAwake()
        {
            if (topbarObj == null)
            {
                InitTopBarPanel();
            }
            transform.SetParent(topbarObj.transform);
            transform.localPosition = new Vector3(0, 0, -padding * 0.5f);
            var fontScale = 0.8f;
            scoreTextMesh = UTextCreate.CreateUiTextGO(gameObject, "Text", true);
            scoreTextMesh.TextContainerSize = new Vector2(ScreenWidth / 2, 50 * fontScale);
            scoreTextMesh.FontSize((int)(36 * fontScale));
            scoreTextMesh.color = ColorUtils.cyvibexColors[CyvibexColors.TextDefault];
            ScoreFrameBackgroundObject = gameObject.GetComponent<tk2dSlicedSprite>();
            // The sliced sprite's renderer is hidden; its dimensions still drive the collider and
            // the layout width.
            GetComponent<Renderer>().enabled = false;
            Vector2 dim = ScoreFrameBackgroundObject.dimensions;
            // Scales the background height by 0.8 * 0.7 = 0.56.
            dim.y *= fontScale * 0.7f;
            ScoreFrameBackgroundObject.dimensions = dim;
            aminSprWidth = 3 * padding;
        }

        void InitTopBarPanel()
        {
            Vector2 fullTopBarSize = new Vector2(ScreenWidth + padding, GetNaviBarHeight());

            topbarObj = TaskUtils.CreateSpriteFromCollection("TopBar", objectsTrf, fullTopBarSize, null, "128xNavibar",
                0.45f, tk2dBaseSprite.Anchor.UpperCenter, false, true);
            tk2dSlicedSprite topbarSpr = topbarObj.GetComponent<tk2dSlicedSprite>();
            topbarSpr.color = Color.clear;

            topbarBgObj = TaskUtils.CreateSpriteFromCollection("BgSprite", topbarObj.transform, fullTopBarSize, null, "128xNavibar",
                0.45f, tk2dBaseSprite.Anchor.UpperCenter, false, false);
            topbarBgObj.transform.localPosition = new Vector3(0, 0, -1);
            tk2dSlicedSprite topbarBaseBgSpr = topbarBgObj.GetComponent<tk2dSlicedSprite>();

            topbarBaseBgSpr.FlipY = true;
            Color topbarColor = AppConfig.naviBarTransparent ? Color.clear : Color.white;
            topbarBaseBgSpr.color = topbarColor;
            // The helper's show or hide event routes to ShowPanel or HidePanel on this instance,
            // the one that built the bar.
            topbarObj.AddComponent<TopBarHelper>().SubscribeOnEvent((show) =>
            {
                if (show)
                {
                    ShowPanel(false);
                }
                else
                {
                    HidePanel();
                }
            });
            topbarHightBase = GetNaviBarHeight() * 0.9f;
            Vector2 dim = Vector2.zero;
            // Adds the unsafe top inset, e.g. navi height 100 gives base 90, and a 40 inset makes
            // the bar 130 high.
            dim.y = topbarHightBase + unsafeAreaTopHeight;
            dim.x = ScreenWidth;
            topbarSpr.dimensions = topbarBaseBgSpr.dimensions = dim;
            topbarObj.GetComponent<BoxCollider>().size = dim;
            Vector3 boxP = topbarObj.GetComponent<BoxCollider>().center;
            // Moves the collider centre up by the base height, e.g. by 90 in the example above.
            boxP.y += topbarHightBase;
            topbarObj.GetComponent<BoxCollider>().center = boxP;
            topbarHeight = dim.y;
            yHiddenPosition = ScreenHeight / 2 + padding * 0.5f;
            // The same offset, ScreenHeight/2 - topbarHightBase + 0.1 * padding, is reproduced by
            // SetBarShownPosition when it is passed ScreenHeight/2.
            topbarObj.transform.localPosition = new Vector3(0, ScreenHeight / 2 - topbarHightBase + padding * 0.1f, topBarPosZ);

            Vector2 indSize;
            indSize.y = padding * 2;
            indSize.x = fullTopBarSize.x * 0.45f;
            // Places the indicator 2.1 * padding below the top of the full-height bar.
            Vector3 lpos = new Vector3(0, fullTopBarSize.y - indSize.y - padding * 0.1f);
            InitProgressInd(indSize, lpos);
        }

        public void SetBgFill(bool isFull)
        {
            if (topbarBgObj != null)
            {
                // Partial fill shifts the background up by 2.4 * padding instead of changing its
                // size.
                topbarBgObj.transform.localPosition = new Vector3(0, (isFull ? 0 : padding * 2.4f), -padding * 0.05f);
            }
        }

        void InitProgressInd(Vector2 indSize, Vector3 lpos)
        {
            lessonProgressInd = ProgressIndicator.CreateNewObj(topbarObj.transform, indSize, lpos,
                                ColorUtils.cyvibexColors[CyvibexColors.ProgressIndicator], ColorUtils.cyvibexColors[CyvibexColors.ProgressBack], true);
            lessonProgressInd.SetProgressInPart(0);
        }

        void UpdateIndicatorWidth()
        {
            float width = DiamondScorePanel.Instance.LeftSidePosX - StarScorePanel.Instance.RightSidePosX;
            float newW = width;

            Vector3 newIndPos = lessonProgressInd.transform.localPosition;
            // если обе панели шире экрана или если правая панель ушла за левую панель, нужно сдвигать индикатор 
            // т.к. он центрируется относительно left и right
            if ((width / 2 + padding > DiamondScorePanel.Instance.LeftSidePosX) || (-width / 2 - padding < StarScorePanel.Instance.RightSidePosX))
            {
                newIndPos.x = StarScorePanel.Instance.RightSidePosX + width / 2;
            }
            lessonProgressInd.transform.localPosition = newIndPos;
            lessonProgressInd.Width = newW;
        }

        public static void ShowLessonProgressInd(bool show)
        {
            if (lessonProgressInd != null)
            {
                Vector3 l = lessonProgressInd.transform.localPosition;
                // Hiding pushes the indicator far back along z instead of disabling it, so its
                // width and progress are kept.
                l.z = show ? -CyvibexController.padding * 0.2f : CyvibexController.ScreenHeight;
                lessonProgressInd.transform.localPosition = l;
            }
        }

        public void SetVisibilityMode(int mode)
        {
            // Other values are only stored; Update treats them like VISIBLE_ON_NEW_SCORE except
            // for the forced fractions.
            CurrentVisibilityMode = mode;
            if (mode == ALWAYS_VISIBLE)
            {
                isHidden = false;
                SetBgFill(true);
                // Snaps the text to the actual score and forces a resize.
                RefreshScore(true, true);
            }
            else if (mode == NEVER_VISIBLE)
            {
                SetBgFill(true);
                // Only flags the panel; Update drives the shared fraction to 0.
                isHidden = true;
            }
            else if (mode == VISIBLE_ON_NEW_SCORE)
            {
                isHidden = false;
            }
            ForceStayShown = false;
        }

        public Vector2 Size
        {
            get
            {
                // The collider is fetched lazily; its size follows the background after each
                // resize in ConstructScorePanel.
                if (_panelCollider == null)
                {
                    _panelCollider = GetComponent<BoxCollider>();
                }

                return _panelCollider.size;
            }
        }

        public float LeftSidePosX
        {
            get
            {
                return transform.localPosition.x - Size.x / 2;
            }
        }

        public float RightSidePosX
        {
            get
            {
                return transform.localPosition.x + Size.x / 2;
            }
        }

        public virtual void SetScoreText(int score = 0, bool animate = true)
        {
            // Negative scores are clamped to 0 here, but not in AddAdditionalScore.
            if (score < 0)
            {
                score = 0;
            }
            actualScore = score;
            // With animate false the displayed value jumps to the score; with animate true, Update
            // eases it there later.
            RefreshScore(!animate, true);
        }

        public virtual void AddAdditionalScore(int scoreToAdd)
        {
            // Leaves the text untouched; Update sees the gap and counts toward it.
            actualScore += scoreToAdd;
            lastTimeActualScoreChanged = Time.realtimeSinceStartup;
            isHidden = false;
        }

        public virtual void UpdateScore()
        {
            lastTimeActualScoreChanged = Time.realtimeSinceStartup;
            isHidden = false;
            ForceStayShown = false;
        }

        void RefreshScore(bool final = false, bool forceUpdateSpr = false)
        {
            if (final)
            {
                // Without final, the text shows the partially eased value.
                ScoreShownInScorePanel = actualScore;
            }
            scoreTextMesh.text = AbbreviateScores ? TextUtils.AbbreviateNumber(ScoreShownInScorePanel) : ((int)ScoreShownInScorePanel).ToString();
            RefreshTrebleClef();
            // While counting up the badge can only grow, and while counting down only shrink, so
            // the width does not jitter between frames.
            ConstructScorePanel(actualScore >= ScoreShownInScorePanel, forceUpdateSpr);
        }

        public void RefreshTrebleClef()
        {
            if (rightSprite != null)
            {
                var mscene = Lesson.IsSystemSceneDownloaded(CyvibexController.SystemLesson.MusicScene);
                // Dimmed to 30% below 200 points or when the music scene is not downloaded.
                rightSprite.color = Color.white * ((actualScore < 200 || mscene == false) ? 0.3f : 1f);
            }
        }

        /// <summary>
        /// Shared 0..1 fraction, 0 hidden and 1 shown; each instance's Update advances it.
        /// </summary>
        static float topbarVisiblePosY = 0;
        /// <summary>
        /// -1 forces the next star-panel Update to reposition the bar.
        /// </summary>
        static float prevTopbarVisiblePosY = -1;
        void Update()
        {
            if (CurrentVisibilityMode == NEVER_VISIBLE && prevVisibilityMode == CurrentVisibilityMode)
            {
                return;
            }
            prevVisibilityMode = CurrentVisibilityMode;
            if (yShownPosition == -1)
            {
                return;
            }
            // Capping the step at 0.1 s keeps coef at most 0.7 * 0.1 * 7 = 0.49, so the easing
            // never overshoots.
            float deltaTime = Mathf.Min(0.1f, Time.deltaTime);
            float timeSeconds = Time.realtimeSinceStartup - lastTimeActualScoreChanged;
            // если счёт поменялся
            bool needIncrease = ScoreShownInScorePanel != actualScore;
            if (scoreAnimation != null && CurrentVisibilityMode != NEVER_VISIBLE)
            {
                if (needIncrease && scoreAnimation.AnimationName != "1_score")
                {
                    scoreAnimation.state.SetAnimation(0, "1_score", true);
                }
                if (!needIncrease)
                {
                    Spine.TrackEntry ent = scoreAnimation.state.GetCurrent(0);
                    if (ent != null && ent.animation.name == "1_score")
                    {
                        scoreAnimation.state.SetEmptyAnimation(0, 0);
                    }
                }
            }
            if (needIncrease)
            {
                float deltaToActual = actualScore - ScoreShownInScorePanel;
                float d = Mathf.Abs(deltaToActual);
                // Fast when far (over 20) or nearly done (under 0.63), slower in between. For
                // example, 0 to 100 at 60 fps gives coef 0.7 * 0.0167 * 7 ≈ 0.082, so the first
                // frame shows about 8.2.
                float speed = (d > 20) ? 7 : ((d < 0.63f) ? 7 : 3);
                float coef = Mathf.Min(1, 0.7f * deltaTime * speed);
                ScoreShownInScorePanel += deltaToActual * coef;
                deltaToActual = actualScore - ScoreShownInScorePanel;
                // Snapping within 0.49 ends the easing, which would otherwise only approach the
                // target.
                if (Mathf.Abs(deltaToActual) < 0.49f)
                {
                    ScoreShownInScorePanel = actualScore;
                }
                if (prevScoreShownInScorePanel != (int)ScoreShownInScorePanel)
                {
                    prevScoreShownInScorePanel = (int)ScoreShownInScorePanel;
                    RefreshScore();
                }
                timeIdleSt = 0;
            }
            // Rises at 3 per second, about 0.33 s from hidden to shown, while counting or for 1.1
            // s after a change.
            if ((needIncrease || timeSeconds < animScoreFullTime) && !isHidden)
            {
                if (topbarVisiblePosY < 1)
                {
                    topbarVisiblePosY += deltaTime * 3;
                }
                timeIdleSt = 0;
            }
            else
            {
                timeIdleSt += deltaTime;
                // Lowers at 2 per second after 1.4 s idle, unless ShowPanel set ForceStayShown.
                if (topbarVisiblePosY > 0 && timeIdleSt > 1.4f && !ForceStayShown)
                {
                    topbarVisiblePosY -= deltaTime * 2;
                }
            }

            // The fixed modes override the time-based fraction every frame.
            if (CurrentVisibilityMode == NEVER_VISIBLE)
            {
                topbarVisiblePosY = 0;
            }
            else if (CurrentVisibilityMode == ALWAYS_VISIBLE)
            {
                topbarVisiblePosY = 1;
            }
            if (isStars && prevTopbarVisiblePosY != topbarVisiblePosY)
            {
                prevTopbarVisiblePosY = topbarVisiblePosY;
                // The fraction is clamped only here, before it is applied as a Y interpolation.
                topbarVisiblePosY = Mathf.Min(1, Mathf.Max(0, topbarVisiblePosY));
                UpdateTopBarPosY(topbarVisiblePosY, isHidden);
            }
        }

        public void ShowPanel(bool isNaviMode = false)
        {
            isHidden = false;
            prevTopbarVisiblePosY = -1;
            lastTimeActualScoreChanged = Time.realtimeSinceStartup;
            // Keeps the bar up until something clears this flag; Update raises it because the
            // change time was just reset.
            ForceStayShown = true;
            if (isNaviMode)
            {
                Vector3 pos = topbarObj.transform.localPosition;
                // Navi mode moves the bar to a different depth; HidePanel restores topBarPosZ.
                pos.z = naviBarPosZ;
                topbarObj.transform.localPosition = pos;
            }
        }

        public void HidePanel()
        {
            isHidden = true;
            ForceStayShown = false;
            // Starts past the 1.4 s idle threshold, so lowering begins on the next frame.
            timeIdleSt = 1.5f;
            prevTopbarVisiblePosY = -1;
            lastTimeActualScoreChanged = Time.realtimeSinceStartup;
            Vector3 pos = topbarObj.transform.localPosition;
            pos.z = topBarPosZ;
            topbarObj.transform.localPosition = pos;
        }
        public void ForceHidePanel()
        {
            HidePanel();
            // Skips the slide and places the bar at the current hidden Y at once.
            topbarVisiblePosY = 0;
            Vector3 pos = topbarObj.transform.localPosition;
            pos.y = currentHiddenPosY;
            topbarObj.transform.localPosition = pos;
        }

        bool isFullHideMode;
        public bool SetFullHiddenMode(bool value)
        {
            // Returns the previous mode so the caller can restore it.
            var prev = isFullHideMode;
            isFullHideMode = value;
            currentHiddenPosY = value ? yHiddenPosition : yHalfHiddenPosition;
            prevTopbarVisiblePosY = -1;
            ForceStayShown = false;
            return prev;
        }

        /// <param name="p">1 = show, 0 = hide</param>
        static void UpdateTopBarPosY(float p, bool isHidden)
        {
            float yShown = yShownPosition;
            float yHidden = currentHiddenPosY;
            Vector3 pos = topbarObj.transform.localPosition;
            // Linear blend, e.g. shown 500, hidden 600 and p 0.25 give 575.
            pos.y = yShown * p + yHidden * (1 - p);
            topbarObj.transform.localPosition = pos;
        }

        /// <param name="p">1 = show, 0 = hide</param>
        void UpdatePanelPosY(float p)
        {
            float yShown = yShownPosition;
            // Hidden Y mirrors the shown Y across the screen height, plus padding.
            float yHidden = ScreenHeight - yShownPosition + padding;
            Vector3 th = new Vector3(transform.localPosition.x, yShown * p + yHidden * (1 - p), transform.localPosition.z);
            transform.localPosition = th;
        }

        /// Центр для плашки очков верхней в нормальном режиме
        public void SetBarShownPosition(float yShownPos, bool centering = false)
        {
            // Converts the requested centre into the bar's Y with the same offset InitTopBarPanel
            // uses.
            yShownPos -= topbarHightBase - padding * 0.1f;
            yShownPosition = yShownPos;
            // Lets Update run once more even in NEVER_VISIBLE mode.
            prevVisibilityMode = -1;
            currentHiddenPosY = yHiddenPosition;
            yHalfHiddenPosition = ScreenHeight / 2 - topbarHightBase / 2;
            prevTopbarVisiblePosY = -1;
            // Centring puts the panel in the middle of the base height; otherwise its top sits 0.2
            // * padding above the base.
            float localY = centering ? topbarHightBase / 2 : topbarHightBase - Size.y / 2 + padding * 0.2f;
            transform.localPosition = new Vector3(0, localY, -padding * 0.5f);
            SetXposition();
        }

        public void SetTopBarPosition(bool isHide)
        {
            if (topbarObj != null)
            {
                topbarObj.transform.localPosition = new Vector3(0, isHide ? (isFullHideMode ? yHiddenPosition : yHalfHiddenPosition) : yShownPosition, topBarPosZ);
                // Syncs the shared fraction so Update does not slide the bar back.
                topbarVisiblePosY = isHide ? 0 : 1;
            }
        }

        protected float SetXposition()
        {
            // Example: ScreenWidth 1000 and Size.x 200 give (-1000 + 200) / 2 = -400; direction 1
            // puts the panel at -400 and -1 at 400. A wide safe aspect (over 0.6) moves it 0.8 *
            // padding inward.
            float shiftX = DirectionToShiftScoreBoard * ((-ScreenWidth + Size.x) / 2 + (safeAspect > 0.6f ? 0.8f * padding : 0f));
            Vector3 pos = transform.localPosition;
            pos.x = shiftX;
            transform.localPosition = pos;

            return shiftX;
        }

        void ConstructScorePanel(bool isIncreaseScore, bool forceUpdateSpr = false)
        {
            aminSprWidth = 3 * padding;
            // The skeleton is loaded once per panel from spineName, scaled to 45%, and its canvas
            // collider, if any, sets the reserved width.
            if (scoreAnimation == null)
            {
                SpineTask.CreateSkeletonObjFromLocal("Prefabs/Spine/scores_newNavi/" + spineName, this.gameObject, 1f);
                scoreAnimation = this.gameObject.GetComponentInChildren<SkeletonAnimation>();
                scoreAnimation.gameObject.transform.localScale *= 0.45f;
                Transform s = scoreAnimation.transform.Find("canvas");
                if(s != null)
                {
                    PolygonCollider2D c = s.GetComponent<PolygonCollider2D>();
                    if(c != null)
                    {
                        aminSprWidth = c.bounds.size.x;
                    }
                }
            }

            // Left to right: padding, animation, half padding, text in local units, padding, right
            // object. For example, 10 + 30 + 5 + 60 + 10 + 0 = 115.
            float newWidth = padding + aminSprWidth + padding / 2 + scoreTextMesh.preferredWidth / transform.localScale.x + padding + rightObjWidth;
            if ((isIncreaseScore ? newWidth > backgrdWidthPrev : newWidth < backgrdWidthPrev) || forceUpdateSpr)
            {
                ScoreFrameBackgroundObject.dimensions = new Vector2(newWidth, ScoreFrameBackgroundObject.dimensions.y);
                backgrdWidthPrev = newWidth;
                if (_panelCollider == null)
                {
                    _panelCollider = GetComponent<BoxCollider>();
                }
                _panelCollider.size = ScoreFrameBackgroundObject.dimensions;
                scoreWidthChanged = true;
                if (lessonProgressInd != null)
                {
                    UpdateIndicatorWidth();
                }
            }
            if (scoreAnimation != null)
            {
                // Left-aligns the animation, e.g. -57.5 + 10 + 15 = -32.5 for a width of 115.
                scoreAnimation.transform.localPosition = new Vector3(-(newWidth / 2) + padding + aminSprWidth / 2, 0, -1);
            }
            if (rightSprite != null)
            {
                rightSprite.transform.localPosition = new Vector3((newWidth / 2) - padding * 0.7f - rightObjWidth / 2, 0, -1);
            }
            scoreTextMesh.TextContainerSize = new Vector2(scoreTextMesh.preferredWidth, scoreTextMesh.TextContainerSize.y);
            // Right-aligns the text before the right object, e.g. 57.5 - 10 - 0 - 30 = 17.5.
            scoreTextMesh.rectTransform.localPosition = new Vector3((newWidth / 2) - padding - rightObjWidth - scoreTextMesh.preferredWidth / 2, 0, scoreTextMesh.rectTransform.localPosition.z);
            SetXposition();
        }

        /// <summary>
        /// This class only sets it, whenever the background is resized.
        /// </summary>
        public bool scoreWidthChanged = false;
        private bool isHidden = false;
        /// <summary>
        /// Last applied background width, compared against in ConstructScorePanel's grow-only or
        /// shrink-only check.
        /// </summary>
        float backgrdWidthPrev = 0;
    }
}
