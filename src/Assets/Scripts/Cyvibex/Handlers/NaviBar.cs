/*
 * Builds and drives a single bottom navigation bar: a panel sprite that slides vertically between
 * a shown and a hidden position and holds five buttons in fixed slots 0 to 4. InitObjs creates the
 * sprite and buttons once, computes the panel geometry and fills the slot positions. Each
 * assignment to the ButtonsMode property then re-lays the whole bar for one NaviMode, resetting
 * types, visibility, enabled state and positions before applying that mode's changes. Clicks from
 * every slot go to OnClickAnyBtns, which notifies an optional external listener and then acts on
 * the clicked button's current type, not its slot. Slot 4 is a forward slot that switches between
 * Forward, Rewind, CheckMark and a widened ForwardBigBlu that covers slot 3, using DOTween tweens
 * kept in two fields.
 */
using DG.Tweening;
using Cyvibex;
using Cyvibex.Common;
using Cyvibex.Models.Tasks;
using Cyvibex.TaskScripts;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using System;
using System.Collections;
using UnityEngine;
using DG.Tweening.Core;

using Debug = UnityEngine.Debug;

namespace Cyvibex.Handlers
{
    public class NaviBar : DraggablePanel, INaviBar
    {
        /// <summary>
        /// The one live bar. Awake destroys any later copy, and Instance creates the bar on first
        /// access.
        /// </summary>
        private static NaviBar instance;
        public ButtonS buttonSpeaker;
        /// <summary>
        /// Buttons indexed by slot. Each button's Id is set equal to its index, so the click
        /// callback can look the button up directly from the id it receives.
        /// </summary>
        private ButtonS_UI[] buttonScripts;
        /// <summary>
        /// Local position per slot. FillButtonsPosArrayByDefValues rebuilds it, and the None and
        /// DoneQ modes overwrite entries afterwards.
        /// </summary>
        private Vector3[] lPos;
        /// <summary>
        /// Horizontal distance between the centres of neighbouring slots, derived in
        /// FillButtonsPosArrayByDefValues.
        /// </summary>
        private float btnStep;

        private Vector2 buttonSize;
        /// <summary>
        /// Gap between a button and the panel edge, taken from the bar height minus the button size
        /// and split evenly between top and bottom.
        /// </summary>
        private float paddingB;
        private Lesson _lesson;
        private RotateHandler buttonUpRotateHandler;
        /// <summary>
        /// Circle timer attached to the slot 4 button. Every forward-slot state method resets it
        /// with the same call.
        /// </summary>
        private CircleTimerScript b4timer;
        /// <summary>
        /// World position of the slot 4 button after the first layout in InitObjs. ExtraAnimDoneQ
        /// flies the button back to this point.
        /// </summary>
        private Vector3 fwdButtonDefPos = Vector3.zero;
        private Vector3 homeButtonDefPos = Vector3.zero;
        private bool isVisible;
        private TaskScript taskScript;
        private Vector3 distButtonAudioPos;
        private tk2dSlicedSprite panelSpr;
        /// <summary>
        /// Running width and position tweens of the slot 4 widen or shrink animation. They are kept
        /// so that a new animation can complete or stop the previous one.
        /// </summary>
        private Tweener bigBluWidthTw;
        private Tweener bigBluMoveTw;
        /// <summary>
        /// Last mode applied by the ButtonsMode setter. The Group click reads it.
        /// </summary>
        private CyvibexController.NaviMode currentMode;
        public bool isTaskAnimStory;
        public bool isHintButtonEnable = true;
        private bool shouldForwardButtonDoPingPong;
        /// <summary>
        /// When true, OnClickAnyBtns returns right after calling onAnyButton and skips its own
        /// navigation.
        /// </summary>
        private bool isInsteadDefNavi;
        /// <summary>
        /// Single external click listener. It receives the clicked button's type.
        /// </summary>
        private Action<CyvibexController.ButtonTypes> onAnyButton;

        private void Awake()
        {
            // Unity calls Awake for every NaviBar component. A second one destroys its own
            // GameObject, so the static field keeps pointing at the first.
            if (instance)
            {
                Destroy(gameObject);
                return;
            }

            instance = this;
        }

        /// <summary>
        /// Destroys the bar's GameObject and clears the static field, so the next Instance access
        /// builds a fresh bar and runs InitObjs again.
        /// </summary>
        public static void DestroyInstance()
        {
            if (instance != null)
            {
                TaskUtils.DestroyTrf(instance.gameObject.transform);
                instance = null;
            }
        }

        public static bool IsInstance
        {
            get { return instance != null; }
        }

        public static NaviBar Instance
        {
            get
            {
                // AddComponent on a new, active GameObject runs Awake immediately, which already
                // stores the component. InitObjs then builds the sprite and buttons before the
                // caller gets the instance.
                if (instance == null)
                {
                    var go = new GameObject("NaviBar");
                    instance = go.AddComponent<NaviBar>();
                    instance.InitObjs();
                }

                return instance;
            }
        }

        public void CreateObj(Lesson lesson, Transform parent, Vector3 lpos)
        {
        }

        public void InitObjs()
        {
            // Read before the geometry is recomputed, so that the last line of this method can
            // return the bar to the same shown or hidden state.
            bool isShowNavi = IsPanelShown;

            float naviHeight = CyvibexController.GetNaviBarHeight();
            // The panel is 90% of the screen width in landscape and the full width in portrait.
            // Its height adds the bottom unsafe area to the bar height. For example, a 1000-wide
            // landscape screen with a 100 bar and a 20 unsafe area gives 900 by 120.
            _size = new Vector2(CyvibexController.ScreenWidth * (CyvibexController.landscape ? 0.9f : 1f), naviHeight + CyvibexController.unsafeAreaBotHeight);

            fwdButtonDefPos = Vector3.zero;
            Color colorBack = AppConfig.naviBarTransparent ? Color.clear : Color.white;

            // The sprite is created only on the first call. Later calls reuse it and only resize
            // it on the next statement.
            if (panelSpr == null)
            {
                panelSpr = CreateBaseTk2dObj(
                "128xNavibar"
                , _size
                , colorBack
                , (CyvibexController._LessonScene != null ? CyvibexController._LessonScene.transform : CyvibexController.oObjects.transform)
                , ""
                , true, true, tk2dBaseSprite.Anchor.UpperCenter
                , 0
                );
            }

            // The chained assignment gives the sprite dimensions and its BoxCollider the same
            // size, so the touch area always matches the visible panel.
            panelSpr.dimensions =
                panelSpr.GetComponent<BoxCollider>().size = _size;

            float posZ = CyvibexController.naviBarPosZ;
            // The sprite is anchored at its upper centre, so these y values place the panel's top
            // edge. Shown puts the top naviHeight above the screen bottom: a 800 screen and a 100
            // bar give -300. Hidden pushes the top below the screen by the panel height plus the
            // bar height plus the padding.
            hiddenPos = new Vector3(0f, -CyvibexController.ScreenHeight / 2f - _size.y - naviHeight - CyvibexController.padding, posZ);
            shownPos = new Vector3(0f, -CyvibexController.ScreenHeight / 2f + naviHeight - CyvibexController.padding * 0f, posZ);
            SetDragProperties(shownPos, hiddenPos, CyvibexController.DirectionMode.Vertical, 0f, 0f, default);
            SetAnimProp(0.5f, Ease.OutQuart);
            SubscribeOnChangeStatePanelEvent(OnNaviBarState);

            #region init buttons

            // The array is allocated only once. Repeated InitObjs calls keep the existing buttons
            // and only reposition them.
            if (buttonScripts == null)
            {
                buttonScripts = new ButtonS_UI[5];
            }

            // Buttons are square at 80% of the bar height. For example, a 100 bar gives 80 by 80.
            buttonSize = new Vector2(naviHeight * 0.8f, naviHeight * 0.8f);
            // All five buttons are created together in this block, so checking slot 0 is enough to
            // tell whether the set exists.
            if (buttonScripts[0] == null)
            {
                buttonScripts[0] = ButtonS_UI.CreateButtonS(panelSpr.transform, new Vector3(0, 0, -1), CyvibexController.ButtonTypes.Backward, buttonSize, CyvibexController.ButtonColors.Red, "", 0, 45);
                buttonScripts[0].Id = 0;
                buttonScripts[0].SubscribeOnButtonClick(OnClickAnyBtns);

                buttonScripts[1] = ButtonS_UI.CreateButtonS(panelSpr.transform, new Vector3(0, 0, -1), CyvibexController.ButtonTypes.Home, buttonSize, CyvibexController.ButtonColors.Red, "", 0, 45);
                buttonScripts[1].Id = 1;
                buttonScripts[1].SubscribeOnButtonClick(OnClickAnyBtns);

                buttonScripts[2] = ButtonS_UI.CreateButtonS(panelSpr.transform, new Vector3(0, 0, -1), CyvibexController.ButtonTypes.Up, buttonSize, CyvibexController.ButtonColors.Red, "", 0, 45);
                buttonScripts[2].Id = 2;
                buttonScripts[2].SubscribeOnButtonClick(OnClickAnyBtns);
                // The Up button rotates between 0 and 180 degrees. The handler's isFirst flag
                // records which end it is at, and the Up click passes that flag on to decide
                // between pausing and resuming.
                buttonUpRotateHandler = buttonScripts[2].SetRotateble(new Vector3(0, 0, 0), new Vector3(0, 0, 180), Ease.InOutSine);

                buttonScripts[3] = ButtonS_UI.CreateButtonS(panelSpr.transform, new Vector3(0, 0, -1), CyvibexController.ButtonTypes.Music, buttonSize, CyvibexController.ButtonColors.Red, "", 0, 45);
                buttonScripts[3].Id = 3;
                buttonScripts[3].SubscribeOnButtonClick(OnClickAnyBtns);

                buttonScripts[4] = ButtonS_UI.CreateButtonS(panelSpr.transform, new Vector3(0, 0, -1), CyvibexController.ButtonTypes.Forward, buttonSize, CyvibexController.ButtonColors.Red, "", 0, 45);
                buttonScripts[4].Id = 4;
                buttonScripts[4].SubscribeOnButtonClick(OnClickAnyBtns);

                b4timer = buttonScripts[4].AttachTimer(1, 16, CyvibexController.CyvibexColors.Red, 35);
                b4timer.SetCircleTimer(-1, false, CyvibexController.ButtonTypes.NoIcon);
                buttonScripts[4].enabledInDeveloperMode = true;
            }

            if (fwdButtonDefPos == Vector3.zero)
            {
                // The bar is moved to its shown height first, so the world positions captured
                // below belong to the shown bar whatever visibility is restored at the end.
                transform.localPosition = new Vector3(0, shownPos.y, posZ);
                FillButtonsPosArrayByDefValues();
                for (int i = 0; i < buttonScripts.Length; i++)
                {
                    buttonScripts[i].transform.localPosition = lPos[i];
                    buttonScripts[i].name = "btn" + i.ToString();
                }

                fwdButtonDefPos = buttonScripts[4].transform.position;
                homeButtonDefPos = buttonScripts[1].transform.position;
                distButtonAudioPos = fwdButtonDefPos;
                distButtonAudioPos.x -= paddingB + buttonSize.x / 2 + CyvibexController.padding * 0.5f;
                distButtonAudioPos.y -= CyvibexController.padding / 2;
            }

            // A button that is already widened keeps its centre halfway between slots 3 and 4
            // instead of sitting at lPos[4].
            if (buttonScripts[4].ButtonType == CyvibexController.ButtonTypes.ForwardBigBlu)
            {
                Vector3 tempPos = buttonScripts[4].transform.localPosition;
                tempPos.x = buttonScripts[3].transform.localPosition.x + this.btnStep / 2;
                buttonScripts[4].transform.localPosition = tempPos;
            }
            transform.localPosition = new Vector3(0, isShowNavi ? shownPos.y : hiddenPos.y, posZ);
            #endregion
        }

        void SetButtonForwardRewind()
        {
            // A widened button is animated back. Otherwise its width and position are snapped
            // straight to the slot 3 width and to lPos[4].
            if (buttonScripts[4].ButtonType == CyvibexController.ButtonTypes.ForwardBigBlu)
            {
                AnimateFromBigBluToDefaultSize();
            }
            else
            {
                buttonScripts[4].ButtonWidth = buttonScripts[3].ButtonWidth;
                buttonScripts[4].transform.localPosition = lPos[4];                              
            }

            // The red fade and the switch to Rewind happen only on a change, so a repeated call
            // does not restart the fade.
            if (buttonScripts[4].ButtonType != CyvibexController.ButtonTypes.Rewind)
            {
                buttonScripts[4].FadeButtonColor(CyvibexController.ButtonColors.Red, 0.3f);
                buttonScripts[4].ButtonType = CyvibexController.ButtonTypes.Rewind;
            }
        }
        void SetButtonForwardDefault()
        {
            // The Forward type is set in the fade's completion callback, 0.3 s later. The fade is
            // skipped entirely while the button's timer runs. The null check covers the button
            // being destroyed before the fade ends.
            AnimateFromBigBluToDefaultSize();
            HighlightButton(4, false);
            if (!buttonScripts[4].IsTimerRun)
            {
                buttonScripts[4].FadeButtonColor(CyvibexController.ButtonColors.Red, 0.3f, () =>
                {
                    if (buttonScripts[4] != null)
                    {
                        buttonScripts[4].ButtonType = CyvibexController.ButtonTypes.Forward;
                    }
                });
            }
        }

        void SetButtonCheckMarkBlue()
        {
            b4timer.SetCircleTimer(-1, false, CyvibexController.ButtonTypes.NoIcon);
            // The shrink animation runs only when the button was not already a check mark, so
            // repeated calls do not restart it. The colour and type are applied every time.
            if (buttonScripts[4].ButtonType != CyvibexController.ButtonTypes.CheckMark)
            {
                AnimateFromBigBluToDefaultSize();
            }
            buttonScripts[4].FadeButtonColor(CyvibexController.ButtonColors.Yellow, 0.3f);
            buttonScripts[4].ButtonType = CyvibexController.ButtonTypes.CheckMark;
        }

        void SetButtonForwardBigBlu()
        {
            b4timer.SetCircleTimer(-1, false, CyvibexController.ButtonTypes.NoIcon);
            float step = this.btnStep;
            // The widened button spans from the left edge of slot 3 to the right edge of slot 4.
            // With a step of 200 and a button width of 80, it is 280 wide and centred at x 300,
            // covering 160 to 440, while slot 3 is shrunk out of the way.
            float widthBig = step + buttonScripts[3].ButtonWidth;

            Vector3 tempPos = buttonScripts[4].transform.localPosition;
            tempPos.x = buttonScripts[3].transform.localPosition.x + step / 2;
            tempPos.z = -3;

            if (buttonScripts[4].ButtonType != CyvibexController.ButtonTypes.ForwardBigBlu)
            {
                // Any earlier widen or shrink tweens are completed first, so two tweens never
                // drive the width or position at once.
                if (bigBluWidthTw != null)
                {
                    bigBluWidthTw.Complete();
                }
                if (bigBluMoveTw != null)
                {
                    bigBluMoveTw.Complete();
                }

                bigBluWidthTw = DOTween.To(() => buttonScripts[4].ButtonWidth, w => buttonScripts[4].ButtonWidth = w, widthBig, 0.4f);
                buttonScripts[3].transform.DOScale(CyvibexController.nearZeroVector, 0.2f);
                bigBluMoveTw = buttonScripts[4].transform.DOLocalMove(tempPos, 0.4f);
                buttonScripts[4].FadeButtonColor(CyvibexController.ButtonColors.Blue, 0.4f);
                buttonScripts[4].ButtonType = CyvibexController.ButtonTypes.ForwardBigBlu;
            }
            else
            {
                // The button is already widened, for example after the mode setter has just reset
                // every slot from lPos. The final state is reapplied without animation.
                buttonScripts[3].transform.localScale = CyvibexController.nearZeroVector;
                buttonScripts[4].transform.localPosition = tempPos;
            }
            HighlightButton(4, false);
        }
        void AnimateFromBigBluToDefaultSize()
        {
            // The width tween is stopped without jumping to its end value, so the new tween starts
            // from the current width. The button then returns to the slot 3 width and the lPos[4]
            // x, and slot 3 grows back from near zero.
            bigBluWidthTw.Kill(false);
            bigBluWidthTw = DOTween.To(() => buttonScripts[4].ButtonWidth, w => buttonScripts[4].ButtonWidth = w, buttonScripts[3].ButtonWidth, 0.4f);
            bigBluMoveTw = buttonScripts[4].transform.DOLocalMoveX(lPos[4].x, 0.4f);
            buttonScripts[3].transform.DOScale(Vector3.one, 0.2f);
        }

        public Lesson lesson
        {
            set { _lesson = value; }
        }

        public void SetPause(bool enable)
        {
            if (buttonScripts != null)
                for (int i = 0; i < buttonScripts.Length; i++)
                    buttonScripts[i].IsPaused = enable;
        }

        private void FillButtonsPosArrayByDefValues()
        {
            // The panel origin is its top edge, so each button centre sits half a button plus 0.8
            // of the padding below the top.
            float posY = -buttonSize.y / 2 - CyvibexController.padding * 0.8f;
            paddingB = (this.Size.y - buttonSize.x) / 2;   // paddingB == paddingT == paddingL == paddingR
            // The step is chosen so that the slot 4 centre sits paddingB plus half a button from
            // the right edge. A 1000 by 100 panel with 80 buttons gives paddingB 10 and a step of
            // (500 - 10 - 40) / 2 = 225, so the slots sit at -450, -225, 0, 225 and 450.
            btnStep = (this.Size.x / 2 - paddingB - buttonSize.x / 2) / 2;

            if (lPos == null)
            {
                lPos = new Vector3[buttonScripts.Length];
            }

            lPos[0] = new Vector3(-btnStep * 2, posY, -1);
            lPos[1] = new Vector3(-btnStep, posY, -1);
            lPos[2] = new Vector3(0, posY, -1);
            lPos[3] = new Vector3(btnStep, posY, -1);
            lPos[4] = new Vector3(btnStep * 2, posY, -1);
        }

        public Vector3 FwdButtonDefPos
        {
            get { return fwdButtonDefPos; }
        }

        public Vector3 HomeButtonDefPos
        {
            get { return homeButtonDefPos; }
        }

        /// <summary>
        /// Slot 1 holds both the hint and the Home types, so the hint position is the saved Home
        /// position.
        /// </summary>
        public Vector3 HintButtonPos
        {
            get { return homeButtonDefPos; }
        }

        public ButtonS_UI FwdButtonScrt
        {
            get { return buttonScripts[4]; }
        }

        public ButtonS_UI HintButtonScrt
        {
            get { return buttonScripts[1]; }
        }

        public Vector2 Size
        {
            get { return _size; }
        }

        private CyvibexController.ButtonTypes DefaultHintBtn
        {
            get
            {
                // The God4Kids flavor uses the Ru button type in slot 1. Every other flavor uses
                // Question, and OnClickAnyBtns routes these two types to different hint displays.
                return (AppConfig.flavor == AppConfig.Flavor.God4Kids)
                ? CyvibexController.ButtonTypes.Ru
                : CyvibexController.ButtonTypes.Question;
            }
        }

        private CyvibexController.NaviMode ButtonsMode
        {
            get { return currentMode; }
            // Every assignment rebuilds the whole bar, even for the current mode: it resets the
            // base types, makes all buttons visible, enables slots 1 to 3, positions every slot
            // from a fresh lPos, applies the mode's case and finally shows or hides the Done
            // panel. Callers such as SetPauseMenuMode compare the mode first to avoid replaying
            // animations.
            set
            {
                CyvibexController.NaviMode newMode = value;
                // The cached taskScript is later used by the CheckMark, Up and Share clicks, so
                // those clicks depend on a mode having been set while a lesson scene exists.
                taskScript = CyvibexController._LessonScene != null ? CyvibexController._LessonScene.GetCurrentTaskScript() : null;
                Task curTask = taskScript != null ? taskScript.CurrentTask : null;

                // lPos is refilled before the layout because the None and DoneQ cases overwrite
                // its entries on every pass.
                FillButtonsPosArrayByDefValues();
                buttonScripts[0].ButtonType = CyvibexController.ButtonTypes.Backward;
                buttonScripts[1].ButtonType = DefaultHintBtn;
                buttonScripts[2].ButtonType = CyvibexController.ButtonTypes.Up;
                buttonScripts[3].ButtonType = CyvibexController.ButtonTypes.Music;

                buttonScripts[0].isVisible = true;
                buttonScripts[1].isVisible = true;
                buttonScripts[2].isVisible = true;
                buttonScripts[3].isVisible = true;
                buttonScripts[4].isVisible = true;

                buttonScripts[1].EnableButtonUI(true);
                buttonScripts[2].EnableButtonUI(true);
                buttonScripts[3].EnableButtonUI(true);
                SetScaleOnDone(newMode == CyvibexController.NaviMode.Done);

                // Default positions are applied before the switch. A case may then move single
                // buttons, as LResult does when the rewind button is hidden. None and DoneQ
                // reapply their own lPos after the switch.
                for (int i = 0; i < buttonScripts.Length; i++)
                {
                    buttonScripts[i].transform.localPosition = lPos[i];
                }

                var isDoneQMode = false;
                switch (newMode)
                {
                    // Every slot collapses to x 0 and y 0, differing only in z. These positions
                    // take effect in the loop after the switch.
                    case CyvibexController.NaviMode.None:
                        buttonScripts[2].ButtonType = CyvibexController.ButtonTypes.Group;
                        buttonScripts[4].ButtonType = CyvibexController.ButtonTypes.Forward;
                        lPos[0] = new Vector3(0, 0, 2);
                        lPos[1] = new Vector3(0, 0, 2);
                        lPos[2] = new Vector3(0, 0, -1);
                        lPos[3] = new Vector3(0, 0, 4);
                        lPos[4] = new Vector3(0, 0, 2);
                        break;
                    case CyvibexController.NaviMode.Task:
                    case CyvibexController.NaviMode.Pause:
                        // Task and Pause share this case, and the if splits their handling.
                        if (newMode == CyvibexController.NaviMode.Task)
                        {
                            buttonScripts[0].EnableButtonUI(true);
                            // The hint button is enabled only when the task has a non-empty simple
                            // text hint or at least one entry in hintsProp. When there is no
                            // current task, it is disabled.
                            isHintButtonEnable = curTask != null
                                ? !string.IsNullOrEmpty(curTask.simpleTextHint) || curTask.hintsProp != null && curTask.hintsProp.Count > 0
                                : false;
                            buttonScripts[1].EnableButtonUI(isHintButtonEnable);
                            SetButtonsTaskSync();
                            // The Up button is turned back to its first orientation, so the next
                            // click on it opens the pause menu.
                            buttonUpRotateHandler.AnimToFirst(0.5f, false);
                            buttonUpRotateHandler.isFirst = true;

                            if (curTask != null)
                            {
                                // The music button follows the task's isAllowBgMusic flag. It
                                // shows its off state when the task allows music but the user has
                                // switched music off.
                                buttonScripts[3].EnableButtonUI(curTask.isAllowBgMusic);
                                if (!Settings.MusicOn && curTask.isAllowBgMusic)
                                {
                                    buttonScripts[3].SetButtonOff(false);
                                }

                                // Animated stories and jigsaw unjumble tasks always enable slot 1.
                                // Outside the God4Kids flavor they also turn it into a Settings
                                // button.
                                if (curTask.isAnimatedStory || (curTask.type == "unjumble" && curTask.viewStr == "jigsaw"))
                                {
                                    buttonScripts[1].EnableButtonUI(true);
                                    if (AppConfig.flavor != AppConfig.Flavor.God4Kids)
                                    {
                                        buttonScripts[1].ButtonType = CyvibexController.ButtonTypes.Settings;
                                    }
                                }
                            }                            
                            buttonScripts[4].EnableButtonUI(true);
                            SetButtonForwardDefault();
                        }
                        else
                        {
                            // In Pause, Back is enabled only after the first thumbnail and Forward
                            // only before the last. With 5 thumbnails and index 4 selected,
                            // Forward is disabled.
                            buttonScripts[0].EnableButtonUI(CyvibexController._LessonScene.thumbnailsWidget.CurrentSelectedIdx > 0);
                            buttonScripts[1].ButtonType = CyvibexController.ButtonTypes.Home;
                            buttonScripts[3].ButtonType = CyvibexController.ButtonTypes.Replay;
                            buttonScripts[3].EnableButtonUI(_lesson.isThereViewedTask());
                            SetButtonForwardDefault();
                            buttonScripts[4].DoCompleteFrontAnim();
                            buttonScripts[4].SetPauseTimer(true);
                            buttonScripts[4].EnableButtonUI(CyvibexController._LessonScene.thumbnailsWidget.CurrentSelectedIdx < CyvibexController._LessonScene.thumbnailsWidget.ThumbnailsCount - 1);
                            buttonScripts[4].StopPingPong(true);
                            // The Up button is turned to its second orientation and isFirst is
                            // cleared, so the next Up click resumes instead of pausing.
                            buttonUpRotateHandler.AnimToSecond(0.5f);
                            buttonUpRotateHandler.isFirst = false;
                        }

                        break;
                    case CyvibexController.NaviMode.DoneQ:
                        buttonScripts[0].EnableButtonUI(true);
                        buttonScripts[1].ButtonType = DefaultHintBtn;
                        buttonScripts[2].ButtonType = CyvibexController.ButtonTypes.Group;
                        buttonUpRotateHandler.AnimToFirst(0.5f, false);
                        buttonUpRotateHandler.isFirst = true;
                        // This x is the same value as the default lPos[0].x. Slots 0 and 1 share
                        // the leftmost x, and slots 2 and 3 share half of it, all at y 0 with
                        // different z. With the 1000-wide example above, that gives -450 and -225.
                        // Slot 4 keeps its default position.
                        lPos[0] = new Vector3(-Size.x / 2 + paddingB + buttonSize.x / 2, 0, 2);
                        lPos[1] = new Vector3(-Size.x / 2 + paddingB + buttonSize.x / 2, 0, -1);
                        lPos[2] = new Vector3((-Size.x / 2 + paddingB + buttonSize.x / 2) / 2, 0, -1);
                        lPos[3] = new Vector3((-Size.x / 2 + paddingB + buttonSize.x / 2) / 2, 0, 4);
                        isDoneQMode = true;

                        // The Done button's click flag is cleared each time DoneQ is entered.
                        if (CyvibexController._DoneButton != null)
                        {
                            CyvibexController._DoneButton.isDoneButtonClick = false;
                        }

                        buttonScripts[4].EnableButtonUI(true);
                        break;
                    case CyvibexController.NaviMode.Done:
                        buttonScripts[0].EnableButtonUI(true);
                        // Colorize-image tasks turn Back into a share button: the Android type on
                        // Android and the iOS type on every other platform.
                        if (curTask != null && curTask.type == "colorize_image")
                        {
                            buttonScripts[0].ButtonType =
                                (Application.platform == RuntimePlatform.Android)
                                    ? CyvibexController.ButtonTypes.ShareAndroid
                                    : CyvibexController.ButtonTypes.ShareiOS;
                        }
                        else
                        {
                            buttonScripts[0].ButtonType = CyvibexController.ButtonTypes.Backward;
                        }

                        // AppConfig.forceFinalizingTask decides whether slot 1 becomes SoundOn or
                        // SendT in Done mode.
                        buttonScripts[1].ButtonType = AppConfig.forceFinalizingTask
                            ? CyvibexController.ButtonTypes.SoundOn
                            : CyvibexController.ButtonTypes.SendT;

                        buttonUpRotateHandler.AnimToFirst(0.5f, false);
                        buttonUpRotateHandler.isFirst = true;
                        
                        // The forward slot widens over slot 3 in Done mode. The layout above has
                        // just reset it to lPos[4], and SetButtonForwardBigBlu moves it back.
                        SetButtonForwardBigBlu();
                        buttonScripts[4].EnableButtonUI(true);
                        break;
                    case CyvibexController.NaviMode.LResult:
                        b4timer.SetCircleTimer(-1, false, CyvibexController.ButtonTypes.NoIcon);
                        buttonScripts[0].EnableButtonUI(true);
                        buttonScripts[1].ButtonType = CyvibexController.ButtonTypes.Home;
                        buttonScripts[3].ButtonType = CyvibexController.ButtonTypes.Replay;
                        buttonScripts[3].EnableButtonUI(CyvibexController._LessonNavigation.IsAnyViewedTask());
                        // With rewind hidden, slot 3 takes slot 4's place, and slots 1 and 2 are
                        // spread evenly between slot 0 and slot 3. With slot 0 at -450 and slot 3
                        // moved to 450, the step is 300, which places slot 1 at -150 and slot 2 at
                        // 150.
                        if (AppConfig.hideRewindButton)
                        {
                            buttonScripts[4].isVisible = false;
                            buttonScripts[3].transform.localPosition = buttonScripts[4].transform.localPosition;
                            Vector3 distVec = new Vector3((buttonScripts[3].transform.localPosition.x - buttonScripts[0].transform.localPosition.x) / 3, 0, 0);
                            buttonScripts[1].transform.localPosition = buttonScripts[0].transform.localPosition + distVec;
                            buttonScripts[2].transform.localPosition = buttonScripts[1].transform.localPosition + distVec;
                        }
                        else
                        {
                            // Forward stays enabled only when the next lesson is available and
                            // downloaded.
                            buttonScripts[4].EnableButtonUI(Lesson.IsNextAvailableAndDownloaded(_lesson.index));
                            SetButtonForwardRewind();
                            buttonScripts[4].ButtonType = CyvibexController.ButtonTypes.Rewind;
                        }

                        buttonUpRotateHandler.AnimToFirst(0.5f, false);
                        buttonUpRotateHandler.isFirst = true;
                        break;
                    case CyvibexController.NaviMode.LInfo:
                        DisableBackButton();
                        buttonScripts[1].ButtonType = CyvibexController.ButtonTypes.Home;
                        buttonScripts[3].ButtonType = CyvibexController.ButtonTypes.Replay;
                        buttonScripts[3].EnableButtonUI(CyvibexController._LessonNavigation.IsAnyViewedTask());
                        SetButtonForwardDefault();
                        buttonScripts[4].EnableButtonUI(true);
                        buttonUpRotateHandler.AnimToFirst(0.5f, false);
                        buttonUpRotateHandler.isFirst = true;
                        break;

                    // Only slot 0, turned into Home, and slot 4, as Rewind, stay visible. Click
                    // handling goes by type, so Home works from slot 0.
                    case CyvibexController.NaviMode.LInfo_NoTasks:
                        buttonScripts[0].EnableButtonUI(true);
                        buttonScripts[0].ButtonType = CyvibexController.ButtonTypes.Home;

                        buttonScripts[1].isVisible = false;
                        buttonScripts[2].isVisible = false;
                        buttonScripts[3].isVisible = false;
                        buttonScripts[4].ButtonType = CyvibexController.ButtonTypes.Rewind;
                        buttonScripts[4].EnableButtonUI(true);
                        break;

                    case CyvibexController.NaviMode.Video:
                        buttonScripts[0].EnableButtonUI(true);
                        buttonScripts[0].isVisible = true;
                        buttonScripts[1].isVisible = false;
                        buttonScripts[2].ButtonType = CyvibexController.ButtonTypes.Home;
                        buttonScripts[2].isVisible = true;
                        buttonScripts[3].isVisible = false;
                        buttonScripts[4].EnableButtonUI(true);
                        buttonScripts[4].ButtonType = CyvibexController.ButtonTypes.Info;
                        buttonScripts[4].isVisible = true;
                        buttonScripts[4].SetStopTimer();
                        buttonScripts[4].FadeButtonColor(CyvibexController.ButtonColors.Red, 0.3f);
                        break;
                }

                // Only these two modes overwrite lPos inside the switch, so only they need the
                // positions applied a second time.
                if (newMode == CyvibexController.NaviMode.None || newMode == CyvibexController.NaviMode.DoneQ)
                {
                    for (int i = 0; i < buttonScripts.Length; i++)
                    {
                        buttonScripts[i].transform.localPosition = lPos[i];
                    }
                }

                // The mode is stored after the layout. Methods such as SetDonePanelMode compare
                // against it before setting a new one.
                currentMode = newMode;
                if (CyvibexController._DoneButton != null)
                {
                    // DoneQ shows the Done button panel unless it is already hiding. Every other
                    // mode hides it unless it is already hidden.
                    if (isDoneQMode)
                    {
                        if (CyvibexController._DoneButton.State != DraggingHandler.StateOfShow.Hiding)
                        {
                            CyvibexController._DoneButton.AnimToShowPanel(0.5f, false);
                        }
                    }
                    else if (CyvibexController._DoneButton.State != DraggingHandler.StateOfShow.Hidden)
                    {
                        CyvibexController._DoneButton.HidePanel(0.5f);
                    }
                }
            }
        }

        public void SetCheckMarkMode()
        {
            SetButtonCheckMarkBlue();
        }

        private void HighlightButton(int btnIdx, bool highlight)
        {
            buttonScripts[btnIdx].Highlight(highlight);
        }

        public void HighlightDoneQ()
        {
            HighlightButton(4, true);
        }

        public void ExtraAnimDoneQ()
        {
            // The button appears at the world centre, four times larger and placed in front of the
            // bar by its z, then moves back to fwdButtonDefPos and shrinks to scale 1. The check
            // mark state is left untouched.
            if (buttonScripts[4].ButtonType != CyvibexController.ButtonTypes.CheckMark)
            {
                buttonScripts[4].transform.position = new Vector3(0, 0, CyvibexController.naviBarPosZ - 10f);
                buttonScripts[4].transform.localScale *= 4;
                buttonScripts[4].transform.DOMove(fwdButtonDefPos, 0.3f).SetDelay(0.3f);
                // Для более плавного появления добавляем паузу
                buttonScripts[4].transform.DOScale(1f, 0.3f).SetDelay(0.2f);
                CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.taskReady);
            }
        }

        public void SetDonePanelMode(bool value = true)
        {
            if (value)
            {
                // The mode is compared before assignment, because the setter rebuilds the bar even
                // when the mode is unchanged.
                if (ButtonsMode != CyvibexController.NaviMode.Done)
                    ButtonsMode = CyvibexController.NaviMode.Done;
            }
            else
            {
                if (ButtonsMode != CyvibexController.NaviMode.Task)
                    ButtonsMode = CyvibexController.NaviMode.Task;
            }
        }

        public bool IsDoneMode
        {
            get { return ButtonsMode == CyvibexController.NaviMode.Done; }
        }

        public void SetOnErrorMode()
        {
            buttonScripts[0].EnableButtonUI(true);
            buttonScripts[1].EnableButtonUI(false);
            buttonScripts[2].EnableButtonUI(false);
            buttonScripts[3].EnableButtonUI(false);
            buttonScripts[4].EnableButtonUI(true);
        }

        public void SetScaleOnDone(bool value)
        {
            // The same scale is written to the transform and to ScaleDef for slots 0, 2 and 4.
            // When value is true, meaning Done mode, the forward button also starts its ping-pong.
            float sc = value ? 1.0f : 1.0f;
            buttonScripts[0].transform.localScale = new Vector3(sc, sc, 1);
            buttonScripts[0].ScaleDef = sc;

            buttonScripts[2].transform.localScale = new Vector3(sc, sc, 1);
            buttonScripts[2].ScaleDef = sc;

            buttonScripts[4].transform.localScale = new Vector3(sc, sc, 1);
            buttonScripts[4].ScaleDef = sc;
            if (value)
                SetFwdButtonPingPong();
        }

        public void SetModeOnHideDonePanel()
        {
            // A negative task index selects the lesson info mode, and the result screen index
            // selects the result mode. Any other index returns to Task unless Task is already set.
            int taskIdx = CyvibexController._LessonScene.lesson.GetCurrentTaskIndex();
            if (taskIdx < 0)
            {
                ButtonsMode = CyvibexController.NaviMode.LInfo;
            }
            else if (taskIdx == LessonNavigation.resultScreenTaskIdx)
            {
                ButtonsMode = CyvibexController.NaviMode.LResult;
            }
            else if (ButtonsMode != CyvibexController.NaviMode.Task)
            {
                ButtonsMode = CyvibexController.NaviMode.Task;
            }
        }

        public void SetPauseMenuMode()
        {
            if (ButtonsMode != CyvibexController.NaviMode.Pause)
                ButtonsMode = CyvibexController.NaviMode.Pause;
        }

        public void SetLessonInfoMode()
        {
            ButtonsMode = CyvibexController.NaviMode.LInfo;
        }

        public void SetResultMode()
        {
            ButtonsMode = CyvibexController.NaviMode.LResult;
        }

        public void SetTaskMode()
        {
            ButtonsMode = CyvibexController.NaviMode.Task;
        }

        public void SetMode(CyvibexController.NaviMode mode)
        {
            ButtonsMode = mode;
        }

        public bool IsFwdButtonEnabled()
        {
            return buttonScripts[4].Enabled;
        }

        public void EnableButton(int num, bool value)
        {
            // This method guards against a missing array or slot. Most other helpers index
            // buttonScripts directly and so need InitObjs to have run.
            if (buttonScripts != null && buttonScripts[num] != null)
                buttonScripts[num].EnableButtonUI(value);
        }

        public void EnableFwdButton(bool value = true)
        {
            EnableButton(4, value);
        }

        public void DisableBackButton()
        {
            EnableButton(0, false);
        }

        public void EnableFwdBackButtons()
        {
            SetButtonForwardDefault();
            buttonScripts[4].EnableButtonUI(true);
            buttonScripts[0].EnableButtonUI(true);
        }

        public void EnablePlayButton()
        {
            buttonScripts[2].EnableButtonUI(true);
        }

        public void EnableHomeButton()
        {
            buttonScripts[1].EnableButtonUI(true);
            buttonScripts[1].IsPaused = false;
        }

        public void DisableFwdButtonTimer()
        {
            b4timer.timDisable();
        }

        public void EnableReplayButton(bool value)
        {
            if (buttonScripts == null)
                return;
            // The Replay type can sit in different slots depending on the mode, so the method
            // searches by type and changes only the first match.
            for (int i = 0; i < buttonScripts.Length; i++)
            {
                if (buttonScripts[i].ButtonType == CyvibexController.ButtonTypes.Replay)
                {
                    buttonScripts[i].EnableButtonUI(value);
                    return;
                }
            }
        }

        public void DisableAllButtons()
        {
            buttonScripts[0].EnableButtonUI(false);
            buttonScripts[1].EnableButtonUI(false);
            buttonScripts[2].EnableButtonUI(false);
            buttonScripts[3].EnableButtonUI(false);
            buttonScripts[4].EnableButtonUI(false);
        }

        public void DisableButtonsUntilStable()
        {
            DisableAllButtons();

            // The shared ButtonS flag is cleared after one second. The coroutine runs on
            // mainScript rather than on this bar, so it keeps running even if the bar is destroyed
            // in the meantime.
            ButtonS.allButtonsDisabled = true;
            CyvibexController.mainScript.StartCoroutine(ReEnableAllButtonsAsync());
        }

        public bool IsVisible
        {
            get { return isVisible; }
        }

        public void SetVisible(bool value)
        {
            // A duration of 0 snaps the panel instead of animating it. The ShowPanel and HidePanel
            // overrides also keep isVisible in step.
            if (value)
            {
                isVisible = true;
                ShowPanel(0);
            }
            else
            {
                isVisible = false;
                HidePanel(0);
            }
        }

        public override void ShowPanel(float duration = 0.5F)
        {
            base.ShowPanel(duration);
            this.isVisible = true;
        }

        public override void HidePanel(float duration = 0.5F)
        {
            base.HidePanel(duration);
            this.isVisible = false;
        }

        public void SetFwdButtonPingPong()
        {
            // The ping-pong starts only when the button's last recorded status shows it is not
            // already running, so repeated calls do not restart it.
            if (!buttonScripts[4].pingpongStatusLast)
                buttonScripts[4].DoPingPong(1, -1, true);
        }

        public void ResetButtonsMode()
        {
            // Only the stored mode changes and no layout runs. Afterwards, the comparing setters
            // such as SetPauseMenuMode treat any real mode as a change.
            currentMode = CyvibexController.NaviMode.None;
        }

        IEnumerator ReEnableAllButtonsAsync()
        {
            yield return new WaitForSeconds(1);
            ButtonS.allButtonsDisabled = false;
        }

        private void Update()
        {
            CyvibexController.mainScript.IsLoadingIndicatorActive();
        }

        /// <summary>
        /// Дефолтный callback для нажатия всех навигационных кнопок
        /// </summary>
        private void OnClickAnyBtns(int idx)
        {
            // idx is the button Id, which equals its slot index. The action below depends on the
            // button's current type, so the same slot can trigger different navigation in
            // different modes.
            int clickedBtn = idx;

            if (onAnyButton != null)
                onAnyButton(buttonScripts[clickedBtn].ButtonType);

            if (isInsteadDefNavi)
                return;

            switch (buttonScripts[clickedBtn].ButtonType)
            {
                case CyvibexController.ButtonTypes.Music:
                    // The music state is read from whether the button's "offLine" child is active.
                    // An active child means music is off, so the click turns it on. Otherwise the
                    // click turns it off.
                    if (UnityExtension.GetChildByName(buttonScripts[clickedBtn].gameObject, "offLine").activeSelf)
                    {
                        Settings.MusicOn = true;
                        buttonScripts[3].SetButtonOn(true);
                        CyvibexController.SwitchMusicPlayback(true, true);
                    }
                    else
                    {
                        buttonScripts[3].SetButtonOff(false);
                        CyvibexController.SwitchMusicPlayback(false, true);
                        Settings.MusicOn = false;
                    }
                    break;

                case CyvibexController.ButtonTypes.Backward:
                    CyvibexController._LessonNavigation.GoBack();

                    // Going back from a check mark state restores the normal forward button.
                    if (buttonScripts[4].ButtonType == CyvibexController.ButtonTypes.CheckMark)
                    {
                        SetButtonForwardDefault();
                    }
                    break;

                case CyvibexController.ButtonTypes.Forward:
                    CyvibexController._LessonNavigation.GoForward(true);
                    break;

                case CyvibexController.ButtonTypes.CheckMark:
                    // The forward button is reset, a 5-unit circle timer is started on it, and the
                    // cached task script is asked to check completion.
                    SetButtonForwardDefault();
                    b4timer.SetCircleTimer(5, false, CyvibexController.ButtonTypes.NoIcon);
                    taskScript.CheckDoneWithDelay(false, true, true);
                    break;

                case CyvibexController.ButtonTypes.Home:
                    // The Home click does nothing while the loading indicator is active.
                    if (CyvibexController.mainScript.IsLoadingIndicatorActive())
                        return;

                    CyvibexController._LessonNavigation.GoHome();
                    break;

                case CyvibexController.ButtonTypes.Group:
                    // Group only acts in DoneQ, where it returns the bar to Task mode.
                    if (currentMode == CyvibexController.NaviMode.DoneQ)
                    {
                        ButtonsMode = CyvibexController.NaviMode.Task;
                    }
                    break;

                case CyvibexController.ButtonTypes.Replay:
                    CyvibexController._LessonNavigation.ShowReplayDialog(_lesson.GetCurrentTaskIndex());
                    break;

                case CyvibexController.ButtonTypes.ForwardBigBlu:
                    CyvibexController._LessonNavigation.GoForward(true);
                    break;

                case CyvibexController.ButtonTypes.Rewind:
                    CyvibexController._LessonNavigation.GoNextLesson();
                    break;

                case CyvibexController.ButtonTypes.Question:
                    CyvibexController._LessonNavigation.ShowHintsPanel();
                    break;

                case CyvibexController.ButtonTypes.Ru:
                    CyvibexController._LessonNavigation.ShowTextHint();
                    break;

                case CyvibexController.ButtonTypes.Settings:
                    CyvibexController._LessonNavigation.ShowTaskSettings();
                    break;

                case CyvibexController.ButtonTypes.Up:
                    // isFirst is read before the mode switch. Setting Pause below clears it, so
                    // the following Up click passes false and resumes.
                    CyvibexController._LessonNavigation.OnClickPauseButton(buttonUpRotateHandler.isFirst, taskScript);
                    // если клик из начальной кнопки - панель паузы, то будем менять режим и скрывать BibleHintPanel
                    if (buttonUpRotateHandler.isFirst)
                    {
                        ButtonsMode = CyvibexController.NaviMode.Pause;
                        if (BibleHintPanel.instance != null && !BibleHintPanel.instance.IsPanelHidden)
                        {
                            BibleHintPanel.instance.HidePanel(0.5f);
                        }
                    }
                    break;

                case CyvibexController.ButtonTypes.ShareAndroid:
                case CyvibexController.ButtonTypes.ShareiOS:
                    // запускаем процедуру отправки скризшота
                    taskScript.ShowShareDialogForPicture(false);
                    break;
            }
        }

        private void SetButtonsTaskSync()
        {
            // Entering Task un-pauses the slot 4 timer. Ping-pong then follows
            // shouldForwardButtonDoPingPong.
            buttonScripts[4].SetPauseTimer(false);
            buttonScripts[4].enabledInDeveloperMode = true;
            if (shouldForwardButtonDoPingPong)
            {
                SetFwdButtonPingPong();
            }
            else
            {
                buttonScripts[4].StopPingPong(true);
            }
        }

        private void OnNaviBarState(DraggingHandler.StateOfShow state)
        {
        }

        public void SubscribeOnNaviButtons(Action<CyvibexController.ButtonTypes> callback, bool isInsteadDefNavi = false)
        {
            // The listener replaces any earlier one rather than adding to it. Passing true also
            // suppresses the built-in navigation in OnClickAnyBtns.
            onAnyButton = callback;
            this.isInsteadDefNavi = isInsteadDefNavi;
        }

        public void UnsubscribeOnNaviButtons()
        {
            // Both the listener and the override flag are reset, so the built-in click handling
            // applies again.
            onAnyButton = null;
            isInsteadDefNavi = false;
        }
    }
}
