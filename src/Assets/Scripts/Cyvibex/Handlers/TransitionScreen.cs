/*
 * Provides a dimmed full-screen overlay that is kept to the left of the lesson scene and slid to x
 * 0 when shown. It also provides a coroutine that, after a task ends, saves results, pauses the
 * task and sequences the reward, done and navigation panels and the star effects before hiding the
 * overlay again. Show and Hide move the overlay and fade its alpha, and DestroyInstance tears down
 * the fade tween, the panels and the overlay before clearing the singleton. State is shared
 * through the static instance, the doFadeTw tween guard, the paused task and the LessonNavigation
 * coroutine handle, which the coroutine clears on each normal exit. Two helpers follow: WhiteFrame
 * resizes a sliced frame with its inner sprite, and AreaDrag lets the user drag a horizontal strip
 * that snaps back into bounds on release.
 */
using System;
using System.Collections;
using DG.Tweening;
using Cyvibex.Models.Results;
using Cyvibex.TaskScripts;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using UnityEngine;

using Cyvibex.Common;

namespace Cyvibex.Handlers
{

    /// <summary>
    /// Singleton overlay. Show treats a local x of exactly 0 as already shown, and any other x as
    /// hidden.
    /// </summary>
    public class TransitionScreen : CyvibexController
    {
        /// <summary>
        /// Star bar placed on the navigation panel. RefreshLessonStarsOnDonePanel creates it the
        /// first time it runs and reuses it afterwards, so every star effect call must null-check
        /// it.
        /// </summary>
        public LessonScoreStars lessonScoreStars = null;

        /// <summary>
        /// Builds the overlay the first time it is read, and returns the same component until
        /// DestroyInstance clears the field.
        /// </summary>
        public static TransitionScreen Instance
        {
            get
            {
                if (instance == null)
                {
                    // The overlay is one padding wider than the screen and uses the unsafe full
                    // height, so it covers the whole view when shown.
                    Vector2 dimensions = new Vector2(ScreenWidth + padding, ScreenHeightUnSafe);
                    Transform overlayTr = TaskUtils.CreateOverlay(null, dimensions, new Color(0, 0, 0, fadeValue), "TransitionScreenObj").transform;
                    // _LessonScene must already exist here because its transform is used as the
                    // parent.
                    overlayTr.SetParent(CyvibexController._LessonScene.transform);
                    // The overlay starts left of the view. For example, ScreenWidth 1000 and
                    // padding 10 give a width of 1010 and x = -500 - 505 - 10 = -1015.
                    overlayTr.localPosition = new Vector3(-ScreenWidth / 2 - dimensions.x / 2 - padding, -objectsPosYoffset, transScreenPosZ);
                    // AddComponent runs Awake on an active object, so sprRenderer is cached before
                    // the new component is returned.
                    instance = overlayTr.gameObject.AddComponent<TransitionScreen>();
                }
                return instance;
            }
        }

        void Awake()
        {
            sprRenderer = transform.GetComponent<Renderer>();
        }

        /// <summary>
        /// Lets callers test whether the overlay exists without creating it, which reading Instance
        /// would do.
        /// </summary>
        public static GameObject isGameObject
        {
            get
            {
                if (instance == null)
                {
                    return null;
                }
                return instance.gameObject;
            }
        }

        void OnDestroy()
        {
        }

        /// <summary>
        /// Kills the fade-out tween first, so its OnComplete callback cannot touch a destroyed
        /// overlay. It then stops the navigation coroutine and destroys each panel that exists,
        /// then the overlay. Clearing the field lets the next Instance read build a fresh overlay.
        /// </summary>
        public static void DestroyInstance()
        {
            if (instance != null && instance.doFadeTw != null)
            {
                instance.doFadeTw.Kill();
            }
            if (_LessonNavigation != null)
            {
                _LessonNavigation.StopRewardAndDonePanelCo();
            }
            if (DonePanel.IsInstance)
            {
                DonePanel.DestroyInstance();
            }
            if (NaviPanel.IsInstance)
            {
                NaviPanel.DestroyInstance();
            }
            if (RewardPanel.IsInstance)
            {
                RewardPanel.DestroyInstance();
            }
            if (instance != null && instance.gameObject != null)
            {
                TaskUtils.DestroyTrf(instance.transform);
            }

            instance = null;
        }

        /// <summary>
        /// Shortens waits only when both test flags are set. It scales to 24% with a floor of 0.12
        /// s: for example, 2.5 becomes 0.6 and 0.3 becomes 0.12, because 0.072 is raised to the
        /// floor. Otherwise x is returned unchanged.
        /// </summary>
        private static float LessIfTest(float x)
        {
            if (Settings.AutoTest && Settings.AccelerateTest)
            {
                return Mathf.Max(0.12f, x * 0.24f);
            }
            return x;
        }

        /// <summary>
        /// Waits the possibly shortened delay, then plays the star effect for the given task if the
        /// star bar exists.
        /// </summary>
        private IEnumerator StartEffectTaskStarsIe(float delay, int currentTaskIndex, bool isScoreAnim = true)
        {
            yield return new WaitForSeconds(LessIfTest(delay));
            if (lessonScoreStars != null)
            {
                lessonScoreStars.SetEffectForCurrentTaskStar(currentTaskIndex, isScoreAnim, false);
            }
        }

        /// <summary>
        /// Stops the navigation coroutine handle and every coroutine started on this component,
        /// stops the reward sprite tween, and hides the navigation panel with zero duration.
        /// </summary>
        public void StopTransition()
        {
            if (_LessonNavigation != null)
            {
                _LessonNavigation.StopRewardAndDonePanelCo();
            }

            // This only ends coroutines started on this component. Those that
            // HideRewardAndDonePanel starts on the panels themselves keep running.
            StopAllCoroutines();
            if (rewardSpriteScript != null)
            {
                rewardSpriteScript.StopDoTweenEffect();
            }
            if (NaviPanel.IsInstance)
            {
                NaviPanel.Instance.HidePanelIe(0f);
            }
        }

        /// <summary>
        /// Enables the renderer and both colliders so the overlay takes input. It resets alpha to
        /// 0, fades to fadeValue over 0.1 s, and then moves the overlay to x 0. isDonePos raises z
        /// by 130.
        /// </summary>
        public void Show(bool isDonePos = false)
        {
            // An exact comparison is enough because x is only ever assigned directly, either here
            // as 0 or by the hide callback.
            if (transform.localPosition.x == 0)
            {
                return;
            }
            sprRenderer.enabled = true;
            // The overlay needs a BoxCollider on itself and a BoxCollider2D in its children,
            // otherwise these lines throw.
            transform.GetComponent<BoxCollider> ().enabled = true;
            transform.GetComponentInChildren<BoxCollider2D> ().enabled = true;

            float fadeDuration = 0.1f;
            Color clr = sprRenderer.material.color;
            sprRenderer.material.color = new Color(clr.r, clr.g, clr.b, 0);
            // This fade-in tween is not stored in doFadeTw, so Hide's guard and DestroyInstance
            // track only the fade-out.
            sprRenderer.material.DOFade(fadeValue, fadeDuration);
            transform.localPosition = new Vector3(0, 0, isDonePos ? transScreenPosZ + 130 : transScreenPosZ);
        }

        /// <summary>
        /// Fades to alpha 0 over 70% of the duration, so the default 0.4 gives 0.28 s. It then
        /// parks the overlay at hiddenPosX and disables rendering and the colliders. While a
        /// fade-out runs, doFadeTw is non-null, so repeated calls are ignored until OnComplete
        /// clears it.
        /// </summary>
        public void Hide(float duration = 0.4f)
        {
            if (_LessonNavigation != null)
            {
                _LessonNavigation.StopRewardAndDonePanelCo();
            }

            if (doFadeTw == null)
            {
                doFadeTw = sprRenderer.material.DOFade(0f, duration * 0.7f).OnComplete(() => {
                    // Unity's overloaded == reports a destroyed component as null, so the callback
                    // exits if the overlay was destroyed mid-fade.
                    if (this == null) {
                        return;
                    }
                    // Only x changes, so z keeps whichever depth Show chose.
                    transform.localPosition = new Vector3(hiddenPosX, 0, transform.localPosition.z);
                    sprRenderer.enabled = false;
                    transform.GetComponent<BoxCollider> ().enabled = false;
                    transform.GetComponentInChildren<BoxCollider2D> ().enabled = false;
                    doFadeTw = null;
                });
            }
        }

        /// <summary>
        /// Runs after a task ends. It chooses from showDoneMode whether to show the reward, done
        /// and navigation panels, then chains their animations with waits. goToTaskIdx keeps its
        /// -100 default unless the thumbnail-to-task animation is wanted, which needs -1 or more.
        /// delay is waited unscaled, unlike the other waits.
        /// </summary>
        public IEnumerator ShowRewardAndDonePanel(ShowDoneMode showDoneMode, TaskScript taskScript, int goToTaskIdx = -100, float delay = 0)
        {
            // Stored before the null check, so a null call also clears it.
            // OnNaviPanelPositionEvent uses this field to resume the task.
            this.taskScript = taskScript;
            if (taskScript == null)
            {
                if (_LessonNavigation != null)
                {
                    _LessonNavigation.ShowRewardAndDonePanelCo = null;
                }
                yield break;
            }
            sprRenderer.enabled = true;
            // Passes the done depth for DoneButtonClick and Default.
            this.Show(showDoneMode == ShowDoneMode.DoneButtonClick || showDoneMode == ShowDoneMode.Default);
            isStampEffect = true;

            // Results are saved before any wait, so they persist even if StopTransition ends this
            // coroutine early.
            taskScript.SaveResult();
            LessonResult.currentLessonResult.SaveToLocal();

            // In this file the task is resumed only by the DoneButtonClick branches below, or when
            // the navigation panel reports Shown.
            taskScript.SetPause(true);

            if (taskScript.taskMessageBox != null && taskScript.taskMessageBox.IsShown)
            {
                taskScript.taskMessageBox.HideInstance();
            }

            bool isDone = taskScript.CurrStatus == TaskResult.Status.Done;
            if (isDone)
            {
                Dbg.LogDebug("!!!!!!!!!!!!!!!!!  status = Done", Color.green);
            }

            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }

            if (taskScript != null && taskScript.CurrentTask != null)
            {
                TaskResult currTaskResult = LessonResult.GetTaskResult(taskScript.CurrentTask);
                // In effect, whenever a result exists its thumbnail star count ends equal to the
                // answer count. For example, 2 against 3 becomes 3; equal counts are left as they
                // are.
                if ((currTaskResult != null && currTaskResult.selectedThumbStarsCount != currTaskResult.selectedAnswCount) || isDone)
                {
                    if (currTaskResult != null)
                    {
                        currTaskResult.selectedThumbStarsCount = currTaskResult.selectedAnswCount;
                    }
                }
            }

            // Thumbnail mode refreshes the stars with input disabled and hides the overlay,
            // without showing any panel.
            if (showDoneMode == ShowDoneMode.Thumbnail)
            {
                RefreshLessonStarsOnDonePanel(true);
                Hide();
                if (_LessonNavigation != null)
                {
                    _LessonNavigation.ShowRewardAndDonePanelCo = null;
                }
                yield break;
            }

            // The index is 0 without a scene. An index outside 0 to TaskCount - 1 means no regular
            // task is current, and only the done panel is kept.
            int curTaskIdx = (_LessonScene != null) ? _LessonScene.lesson.GetCurrentTaskIndex() : 0;
            float animShowOverlayDuration = 0.5f;
            bool isDonePanel = true;
            bool isRewardPanel = true;
            bool isAnimDonePanel = true;
            // Trace for ThumbnailEffect: if the reward was already shown, only the done panel is
            // kept, with a faster 0.3 s overlay. Otherwise, with an in-range index, all three
            // flags stay true.
            if (showDoneMode == ShowDoneMode.ThumbnailEffect && taskScript != null && _LessonScene != null)
            {
                isStampEffect = false;
                if (taskScript.isRewardWasShown)
                {
                    isRewardPanel = false;
                    isDonePanel = true;
                    animShowOverlayDuration = 0.3f;
                }
                else
                {
                    if (curTaskIdx < 0 || curTaskIdx >= _LessonScene.lesson.TaskCount)
                    {
                        isAnimDonePanel = true;
                        isRewardPanel = false;
                        isDonePanel = true;
                    }
                }
            }
            else if (taskScript != null)
            {
                if (curTaskIdx < 0 || curTaskIdx >= _LessonScene.lesson.TaskCount)
                {
                    isAnimDonePanel = true;
                    isRewardPanel = false;
                    isDonePanel = true;
                }
                else
                {
                    if (taskScript.isRewardWasShown)
                    {
                        isRewardPanel = false;
                        isDonePanel = true;
                    }
                    // This overrides the isRewardWasShown check above. DoneButtonClick shows the
                    // reward panel even if it was shown before, while UpButtonClick never does.
                    if (showDoneMode == ShowDoneMode.DoneButtonClick || showDoneMode == ShowDoneMode.UpButtonClick)
                    {
                        isRewardPanel = showDoneMode != ShowDoneMode.UpButtonClick;
                        isDonePanel = true;
                        taskScript.SetResultStatus();
                    }
                }
            }

            // The duration is scaled only after the mode choices, so the 0.3 s case also gets
            // shortened in tests.
            animShowOverlayDuration = LessIfTest(animShowOverlayDuration);
            bool isAnimScore = false;
            if (isRewardPanel)
            {
                // Stars fly and the score animates when every answer is correct or the task is
                // Done.
                bool isCorrectAllAnswers = taskScript != null && (taskScript.isCorrectAllAnswers || taskScript.CurrStatus == TaskResult.Status.Done);
                if (isCorrectAllAnswers && taskScript != null && showDoneMode != ShowDoneMode.Thumbnail)
                {
                    taskScript.EffectStarsFly(transform);
                    isAnimScore = true;
                }

                isStampEffect = false;
                // An existing reward panel has its tweens and coroutines stopped and is destroyed
                // before Instance is read again, so an earlier show animation cannot overlap this
                // one.
                if (RewardPanel.IsInstance)
                {
                    RewardPanel.Instance.transform.DOKill(false);
                    RewardPanel.Instance.StopAllCoroutines();
                    RewardPanel.DestroyInstance();
                }
                if (RewardPanel.Instance != null)
                {
                    // Started on this component, so StopTransition can end it.
                    Coroutine showPanelCo = StartCoroutine(RewardPanel.Instance.ShowPanelIe(animShowOverlayDuration));
                    // The coroutine only waits for the reward panel, plus 1.2 s (0.288 s in
                    // accelerated tests), when the task is neither fully correct nor Done.
                    // Otherwise it continues while the panel animates.
                    if (taskScript != null && !taskScript.isCorrectAllAnswers && !isDone)
                    {
                        yield return showPanelCo;
                        yield return new WaitForSeconds(LessIfTest(1.2f));
                    }
                }
            }

            bool isAddDelay = false;

            if (isDonePanel)
            {
                if (taskScript != null && _LessonScene != null)
                {
                    // DoneButtonClick always opens the done panel, and Default only the first
                    // time. Setting isRewardWasShown makes later Default calls skip it, even in
                    // movie mode where the panel is not opened.
                    if (showDoneMode == ShowDoneMode.DoneButtonClick || (showDoneMode == ShowDoneMode.Default && !taskScript.isRewardWasShown))
                    {
                        if (!CyvibexController.IsMovieMode)
                        {
                            taskScript.ShowDonePanel(false, !isDone, isRewardPanel);
                        }
                        taskScript.isRewardWasShown = true;
                        isAddDelay = true;
                    }
                }

                // Only UpButtonClick brings up the navigation panel.
                bool isShowNaviPanel = showDoneMode == ShowDoneMode.UpButtonClick;
                if (isShowNaviPanel && _LessonScene != null)
                {
                    if (!NaviPanel.IsInstance)
                    {
                        NaviPanel.Instance.InitPanelObj(_LessonScene.transform, taskScript);
                    }
                    NaviPanel.SubscribeOnChangeStateEvent(OnNaviPanelPositionEvent);
                    if (_LessonScene.thumbnailsWidget != null)
                    {
                        _LessonScene.thumbnailsWidget.SubscribeOnSelectItem(OnSelectThumbnailItem);
                    }
                    if (isAnimDonePanel)
                    {
                        // The stars are refreshed and the current task's star is outlined. Panel
                        // input is enabled unless the mode is ThumbnailEffect.
                        bool isDisableInput = showDoneMode == ShowDoneMode.ThumbnailEffect;
                        RefreshLessonStarsOnDonePanel(isDisableInput);
                        if (lessonScoreStars != null)
                        {
                            lessonScoreStars.SetOutlineOfStarByTaskIdx(curTaskIdx);
                        }
                        NaviPanel.Instance.EnabledInput(!isDisableInput);

                        bool isShowBibleIcon = taskScript != null && (taskScript.CurrentTask == null || !taskScript.CurrentTask.hidenBiblePanelIcon);
                        // The Bible icon and the show animation run only when the panel is not
                        // already on screen, and the show animation is awaited.
                        if (!NaviPanel.Instance.IsPanelShown)
                        {
                            if (BibleHintPanel.IsInstance && isShowBibleIcon)
                            {
                                BibleHintPanel.Instance.EnableBibleIcon(true);
                            }
                             yield return StartCoroutine(NaviPanel.Instance.ShowPanelIe(animShowOverlayDuration));
                        }

                        // When all answers are correct, the navigation helper animates forward
                        // after 2.5 s (0.6 s in tests).
                        if (taskScript != null && taskScript.isCorrectAllAnswers && _LessonNavigation != null)
                        {
                            _LessonNavigation.AnimHelperToFwd(LessIfTest(2.5f));
                        }
                        yield return null;
                        if (lessonScoreStars != null)
                        {
                            lessonScoreStars.SetEffectForCurrentTaskStar(curTaskIdx, isAnimScore);
                        }
                    }
                }

                if (_LessonScene != null && taskScript != null)
                {
                    // The final argument is true when there is no reward panel, the mode is
                    // UpButtonClick, or not every answer is correct.
                    _LessonScene.UpdateScoreAndPanels(taskScript, isAnimScore, !isRewardPanel || (showDoneMode == ShowDoneMode.UpButtonClick || !taskScript.isCorrectAllAnswers));
                }

                if (isAddDelay)
                {
                    yield return new WaitForSeconds(LessIfTest(1f));
                }
                if (_DoneButton != null)
                {
                    // The done button is hidden only if it is shown or still showing.
                    if (_DoneButton.State == DraggingHandler.StateOfShow.Shown || _DoneButton.State == DraggingHandler.StateOfShow.Showing)
                    {
                        _DoneButton.HidePanel();
                    }
                }

                if (isShowNaviPanel && showDoneMode == ShowDoneMode.ThumbnailEffect && goToTaskIdx >= -1)
                {
                    yield return new WaitForSeconds(LessIfTest(0.3f));
                    NaviPanel.Instance.ThumbnailToTaskAnim(goToTaskIdx);
                    yield return new WaitForSeconds(LessIfTest(0.8f));
                }

                // The success path. For DoneButtonClick it resumes the task, waits 1.5 s and hides
                // a still-shown reward panel over 0.5 s.
                if (taskScript != null && (taskScript.isCorrectAllAnswers || taskScript.CurrStatus == TaskResult.Status.Done))
                {
                    if (showDoneMode == ShowDoneMode.DoneButtonClick)
                    {
                        if (isShowNaviPanel)
                        {
                            isStampEffect = true;
                            NaviPanel.Instance.SetDoneEffect();
                        }

                        if (showDoneMode == ShowDoneMode.DoneButtonClick && taskScript != null)
                        {
                            taskScript.SetPause(false);
                        }


                        yield return new WaitForSeconds(LessIfTest(1.5f));
                        if (RewardPanel.IsInstance && RewardPanel.Instance.IsPanelShown)
                        {
                            StartCoroutine(RewardPanel.Instance.HidePanelIe(0.5f));
                        }
                    }
                    else if (showDoneMode == ShowDoneMode.Default && RewardPanel.IsInstance
                             && (RewardPanel.Instance.State == DraggingHandler.StateOfShow.Showing || RewardPanel.Instance.State == DraggingHandler.StateOfShow.Shown))
                    {
                        yield return new WaitForSeconds(LessIfTest(1.5f));
                        if (RewardPanel.IsInstance && (RewardPanel.Instance.State == DraggingHandler.StateOfShow.Showing || RewardPanel.Instance.State == DraggingHandler.StateOfShow.Shown))
                        {
                            StartCoroutine(RewardPanel.Instance.HidePanelIe(0.5f));
                        }
                    }
                }
                else
                {
                    // The failure path with DoneButtonClick waits 4 s when forceFinalizingTask is
                    // set, otherwise 1 s (0.96 s or 0.24 s in tests). It then resumes the task and
                    // awaits the panels' hiding.
                    if (showDoneMode == ShowDoneMode.DoneButtonClick)
                    {
                        yield return new WaitForSeconds(LessIfTest(AppConfig.forceFinalizingTask ? 4f : 1f));
                        if (taskScript != null)
                        {
                            taskScript.SetPause(false);
                        }
                        yield return StartCoroutine(HideRewardAndDonePanel());
                    }
                    isStampEffect = true;
                }

                // Auto-hides the done panel after 2 s for a finished task or 7 s otherwise (0.48 s
                // or 1.68 s in tests). If SetPause(true) is seen on any frame while a finished
                // task waits, the panel stays open.
                if (DonePanel.IsInstance && DonePanel.Instance.IsPanelShown)
                {
                    bool isWasPause = false;
                    if (taskScript != null)
                    {
                        bool isTaskDone = taskScript.isCorrectAllAnswers || taskScript.CurrStatus == TaskResult.Status.Done;
                        float fwdelay = LessIfTest(isTaskDone ? 2f : 7f);
                        float elapsedTime = 0f;
                        // The loop is polled once per frame with Time.deltaTime, so _pause is
                        // sampled every frame and the game's time scale affects the wait.
                        while (elapsedTime < fwdelay)
                        {
                            elapsedTime += Time.deltaTime;
                            if (isTaskDone && _pause)
                            {
                                isWasPause = true;
                            }
                            yield return null;
                        }
                    }
                    if (!isWasPause)
                    {
                        DonePanel.Instance.HidePanel();
                    }
                }
            }

            // Clearing the handle tells LessonNavigation that this sequence has ended.
            if (_LessonNavigation != null)
            {
                _LessonNavigation.ShowRewardAndDonePanelCo = null;
            }
            // Of the modes named in this method, only DoneButtonClick reaches Hide here. The
            // others leave the overlay up for the navigation panel events or earlier code to hide.
            if (showDoneMode != ShowDoneMode.ThumbnailEffect && showDoneMode != ShowDoneMode.Default && showDoneMode != ShowDoneMode.Thumbnail && showDoneMode != ShowDoneMode.UpButtonClick)
            {
                Hide();
            }
        }

        /// <summary>
        /// The flag is read only by the done-panel wait loop above.
        /// </summary>
        public void SetPause(bool enable)
        {
            _pause = enable;
        }

        /// <summary>
        /// Works only when the navigation panel exists. The bar is 98% of the screen width and 11%
        /// of the height, and sits near the panel's top. For example, a panel height of 600,
        /// padding 10 and ScreenHeight 1000 give a bar height of 110 and y = 300 - 30 - 55 = 215.
        /// </summary>
        private void RefreshLessonStarsOnDonePanel(bool isDisableInput)
        {
            if (NaviPanel.IsInstance)
            {
                Vector2 starBarDimension = new Vector2(ScreenWidth * 0.98f, ScreenHeight * 0.11f);
                Vector3 placeStarBar = new Vector3(0, NaviPanel.Instance.Size.y / 2 - padding * 3 - starBarDimension.y / 2, -1);
                if (lessonScoreStars == null)
                {
                    lessonScoreStars = LessonScoreStars.CreateInstance(NaviPanel.Instance.transform, false, isDisableInput, false, starBarDimension, placeStarBar);
                }
                else
                {
                    // A later call re-parents and refreshes the existing bar with fading colours
                    // instead of creating another one.
                    lessonScoreStars.isFadeColor = true;
                    lessonScoreStars.RefreshStars(NaviPanel.Instance.transform, placeStarBar, isDisableInput);
                }
            }
        }
        /// <summary>
        /// Zooms the selected task's star and forwards the selection to the navigation panel.
        /// Navigation button 0 is enabled for indices of 0 or more and button 4 for indices below
        /// 1000, so -1 disables only button 0.
        /// </summary>
        private void OnSelectThumbnailItem(int taskIdx, int thumbIdx)
        {
            if (lessonScoreStars != null)
            {
                lessonScoreStars.SetZoomEffectForStar(taskIdx);
            }
            if (NaviPanel.IsInstance)
            {
                NaviPanel.Instance.OnSelectThumbnailItem(taskIdx, thumbIdx);
            }

            _NavigationBar.EnableButton(0, taskIdx >= 0);
            _NavigationBar.EnableButton(4, taskIdx < 1000);
        }

        /// <summary>
        /// Starts hiding the reward panel without waiting for it, then awaits the navigation
        /// panel's hide plus one frame. Both coroutines run on the panels, so StopAllCoroutines on
        /// this component does not end them.
        /// </summary>
        public IEnumerator HideRewardAndDonePanel()
        {

            if (RewardPanel.IsInstance && RewardPanel.Instance.IsPanelShown)
            {
                RewardPanel.Instance.StartCoroutine(RewardPanel.Instance.HidePanelIe());
            }

            if (NaviPanel.IsInstance && NaviPanel.Instance.IsPanelShown)
            {
                yield return NaviPanel.Instance.StartCoroutine(NaviPanel.Instance.HidePanelIe());
                yield return null;
            }
        }

        /// <summary>
        /// Reacts to the navigation panel. On Showing it forces the score panel into full-hidden
        /// mode and keeps the value returned by that call. On Hiding it hides the reward panel and
        /// the overlay, passes the kept value back, and re-shows the lesson stars on info or result
        /// screens. On Shown it resumes the stored task.
        /// </summary>
        private void OnNaviPanelPositionEvent(DraggingHandler.StateOfShow state)
        {

            if (state == DraggingHandler.StateOfShow.Showing)
            {
                currFullHideMode = StarScorePanel.Instance.SetFullHiddenMode(true);
                StarScorePanel.Instance.ShowPanel();
            }
            else if (state == DraggingHandler.StateOfShow.Hiding)
            {
                if (RewardPanel.IsInstance && RewardPanel.Instance.IsPanelShown)
                {
                    RewardPanel.Instance.StartCoroutine(RewardPanel.Instance.HidePanelIe(LessIfTest(0.3f)));
                }
                TaskScript currTask = _LessonScene.GetCurrentTaskScript();
                Hide();
                StarScorePanel.Instance.SetFullHiddenMode(currFullHideMode);
                if (currTask != null && (currTask.screenType == TaskScript.ScreenType.LessonInfo || currTask.screenType == TaskScript.ScreenType.ResultInfo))
                {
                    // Only info and result screens of type DisplayLessonScreen own lesson stars to
                    // restore.
                    DisplayLessonScreen displayLessonScreen = currTask as DisplayLessonScreen;
                    if (displayLessonScreen != null)
                    {
                        displayLessonScreen.ShowLessonScoreStars();
                    }
                }
            }
            else if (state == DraggingHandler.StateOfShow.Shown && taskScript != null)
            {
                taskScript.SetPause(false);
                _NavigationBar.SetModeOnHideDonePanel();
            }
        }

        #region const
        /// <summary>
        /// Parks the overlay a full screen width plus two paddings to the left. For example, 1000
        /// and 10 give -1020. Each component reads ScreenWidth when it is created.
        /// </summary>
        private float hiddenPosX = -(ScreenWidth + padding * 2);
        /// <summary>
        /// The alpha used both for the overlay's creation colour and as Show's fade target.
        /// </summary>
        private static float fadeValue = 0.4f;

        /// <summary>
        /// Cleared while the reward panel or thumbnail effect runs, and set again on the
        /// done-effect and failure paths.
        /// </summary>
        public bool isStampEffect = true;
        #endregion

        #region Attributes

        private static TransitionScreen instance = null;

        private Renderer sprRenderer;
        private ItemAnim rewardSpriteScript;
        /// <summary>
        /// Non-null only while Hide's fade-out runs. It guards against a second fade-out and is
        /// killed by DestroyInstance.
        /// </summary>
        private Tween doFadeTw;

        /// <summary>
        /// The task passed to the latest ShowRewardAndDonePanel call, possibly null.
        /// </summary>
        TaskScript taskScript;
        private bool _pause;
        private bool currFullHideMode;
        #endregion
    }

    #region Helper class

    /// <summary>
    /// Resizes a sliced frame and its child named "Inner", which must exist along with both sprites
    /// and the frame's BoxCollider.
    /// </summary>
    public class WhiteFrame : MonoBehaviour
    {
        public void SetDimensions(Vector2 dimensions, float padding)
        {
            GameObject whiteFrame = gameObject;
            GameObject innerFrame = transform.Find("Inner").gameObject;
            tk2dSlicedSprite frameSprite = whiteFrame.GetComponent<tk2dSlicedSprite>();
            tk2dSlicedSprite innerFrameSprite = innerFrame.GetComponent<tk2dSlicedSprite>();
            BoxCollider frameCollider = whiteFrame.GetComponent<BoxCollider>();

            frameSprite.dimensions = dimensions;
            // The dimensions are applied again, scaled by their ratio to the collider size. For
            // example, 200 by 100 with a 100 by 100 collider ends at 400 by 100. A zero collider
            // axis would divide by zero.
            float percentX = dimensions.x / frameCollider.size.x;
            float percentY = dimensions.y / frameCollider.size.y;
            Vector2 scale = frameSprite.dimensions;
            scale.x *= percentX;
            scale.y *= percentY;
            frameSprite.dimensions = scale;

            // The inner sprite is the frame minus one padding on each side, so padding 10 on a 400
            // by 100 frame gives 380 by 80.
            Vector2 innerDimensions = frameSprite.dimensions;
            innerDimensions.x -= padding * 2;
            innerDimensions.y -= padding * 2;
            innerFrameSprite.dimensions = innerDimensions;
        }
    }

    /// <summary>
    /// Lets the user drag a horizontal strip beside a selected sprite, or against the left screen
    /// edge in left layout, and snaps it back into bounds on release. Init must run before
    /// LateUpdate, which reads tSelected.
    /// </summary>
    public class AreaDrag : MonoBehaviour
    {
        Vector3 posMouse;
        Vector3 posDrag;
        Camera MainCamera;

        float areaWidth;

        Transform dragArea;
        Transform tSelected;

        float ScreenWidth;
        float SelectedWidth;

        bool _LeftLayout;

        float dragAreaShiftPosX;
        float mouseDragStartedPosX;
        float mouseDragShiftX;

        bool mouseDown;
        public bool freeze;
        bool isDragging;

        /// <summary>
        /// Caches the main camera, the strip's starting width and the screen width that Init and
        /// the bounds use.
        /// </summary>
        void Awake()
        {
            MainCamera = Camera.main;
            areaWidth = this.transform.GetComponent<tk2dTiledSprite>().dimensions.x;
            ScreenWidth = CyvibexController.ScreenWidth;
        }

        /// <summary>
        /// autoWidth grows the strip to fill the width beside the selected sprite, but only when
        /// that width is larger than the current one.
        /// </summary>
        public void Init(Transform tSel, bool autoWidth, bool bLeftLayout = false)
        {
            _LeftLayout = bLeftLayout;
            tSelected = tSel;
            SelectedWidth = tSelected.GetComponent<tk2dTiledSprite>().dimensions.x;

            if (autoWidth && (ScreenWidth - SelectedWidth) > areaWidth)
            {

                Vector2 dim = this.transform.GetComponent<tk2dTiledSprite>().dimensions;
                dim.x = ScreenWidth - SelectedWidth;

                this.transform.GetComponent<tk2dTiledSprite>().dimensions = dim;
                areaWidth = this.transform.GetComponent<tk2dTiledSprite>().dimensions.x;
                this.transform.Find("Backgrd").GetComponent<tk2dTiledSprite>().dimensions = dim;

                // The first collider returned is skipped, and every other box uses the second
                // one's x scale. The gap is the free width divided by the full collider count.
                BoxCollider[] cols = this.transform.GetComponentsInChildren<BoxCollider>();
                float scX = cols[1].transform.localScale.x;

                float fullBoxWidth = 0;
                for (int i = 1; i < cols.Length; i++)
                {
                    fullBoxWidth += cols[i].size.x * scX;
                }

                // For example, ScreenWidth 1000 and selected 200 give a width of 800. Three
                // 100-wide boxes at scale 1 with 4 colliders total 300, so the gap is 500 / 4 =
                // 125.
                float iShift = Mathf.Abs(ScreenWidth - SelectedWidth - fullBoxWidth) / cols.Length;

                float curPosX = 0;
                // Boxes are laid out leftwards from 0. Continuing the example, the centres are at
                // -175, -400 and -625.
                for (int i = 1; i < cols.Length; i++)
                {

                    Vector3 p = cols[i].transform.localPosition;

                    if (i == 1)
                    {
                        curPosX -= (iShift + cols[i].size.x / 2 * scX);
                    }
                    else
                    {
                        curPosX -= (iShift + cols[i].size.x / 2 * scX + cols[i - 1].size.x / 2 * scX);
                    }

                    p.x = curPosX;

                    cols[i].transform.localPosition = p;
                }
            }

            // Clears any grab left from before re-initialisation.
            dragArea = null;

            // Left layout zeroes SelectedWidth, which the release and drag bounds below then use,
            // and places the strip at -ScreenWidth / 2 + areaWidth. For example, 1000 and 800 give
            // 300.
            if (_LeftLayout)
            {
                SelectedWidth = 0;
                float scrPosX = -ScreenWidth / 2 + areaWidth;

                this.transform.position = new Vector3(scrPosX, this.transform.position.y, this.transform.position.z);
            }
            else
            {
                this.transform.position = new Vector3(tSelected.position.x + SelectedWidth, this.transform.position.y, this.transform.position.z);
            }

        }

        public bool isDrag
        {
            get
            {
                return isDragging;
            }
        }


        /// <summary>
        /// Reads the pointer every frame, even while frozen, then handles press, release and drag
        /// in that order.
        /// </summary>
        void LateUpdate()
        {

            posMouse = InputS.mousePosition;
            posDrag = MainCamera.ScreenToWorldPoint(posMouse);

            if (freeze)
                return;

            // A press grabs the strip only if no grab is active. A hit on a "color_" collider
            // grabs that collider's parent.
            if (Input.GetMouseButtonDown(0) && dragArea == null && !mouseDown)
            {

                RaycastHit hit;
                // A missed ray leaves hit as its default value, so hit.collider is null and
                // nothing is grabbed.
                Physics.Raycast(MainCamera.ScreenPointToRay(posMouse), out hit, CyvibexController.RayDistance);

                if (hit.collider != null)
                {
                    if (hit.collider.name == this.gameObject.name || hit.collider.name.IndexOf("color_") > -1)
                    {
                        if (hit.collider.name.IndexOf("color_") > -1)
                        {
                            dragArea = hit.transform.parent;
                        }
                        else
                        {
                            dragArea = hit.collider.transform;
                        }

                        // Keeps the grabbed point under the cursor while dragging.
                        dragAreaShiftPosX = posDrag.x - dragArea.transform.position.x;
                        mouseDragStartedPosX = posMouse.x;
                        mouseDown = true;
                    }
                }

                isDragging = false;
            }
            else if (Input.GetMouseButtonUp(0))
            {
                // On release the strip snaps back into bounds. On the right it goes to the
                // selected sprite's right edge if it moved past it, or to ScreenWidth / 2 -
                // areaWidth + 2.5 if its right end came inside the screen. The left layout mirrors
                // this with 0.5 offsets.
                if (dragArea != null)
                {
                    if (_LeftLayout)
                    {
                        if (dragArea.position.x < tSelected.position.x - SelectedWidth)
                        {
                            dragArea.position = new Vector3(tSelected.position.x - SelectedWidth + 0.5f, dragArea.position.y, dragArea.position.z);
                        }
                        else if (dragArea.position.x - areaWidth > -ScreenWidth / 2 && dragArea.position.x > tSelected.position.x - SelectedWidth)
                        {
                            dragArea.position = new Vector3(-ScreenWidth / 2 + areaWidth - 0.5f, dragArea.position.y, dragArea.position.z);
                        }
                    }
                    else
                    {
                        if (dragArea.position.x > tSelected.position.x + SelectedWidth)
                        {
                            dragArea.position = new Vector3(tSelected.position.x + SelectedWidth, dragArea.position.y, dragArea.position.z);
                        }
                        else if (dragArea.position.x + areaWidth < ScreenWidth / 2)
                        {
                            dragArea.position = new Vector3(ScreenWidth / 2 - areaWidth + 2.5f, dragArea.position.y, dragArea.position.z);
                        }
                    }


                }

                dragArea = null;
                mouseDown = false;
                isDragging = false;
            }

            // The travel is measured in screen pixels from the last press. It is computed every
            // frame but only used while a grab is active.
            mouseDragShiftX = mouseDragStartedPosX - posMouse.x;

            if (dragArea != null)
            {
                // Dragging starts only after more than 5 pixels of travel in either direction, so
                // small taps still count as clicks.
                if (mouseDragShiftX > 5 || mouseDragShiftX < -5)
                {
                    isDragging = true;

                    if (_LeftLayout)
                    {
                        // The strip follows the cursor only while it is inside these bounds. Once
                        // it leaves them it stops following until the release snaps it back.
                        if (dragArea.position.x >= tSelected.position.x - SelectedWidth / 2 && dragArea.position.x - areaWidth <= -ScreenWidth / 2)
                        {
                            dragArea.position = new Vector3(posDrag.x - dragAreaShiftPosX, dragArea.position.y, dragArea.position.z);
                        }
                    }
                    else if (dragArea.position.x <= (tSelected.position.x + SelectedWidth) && dragArea.position.x + areaWidth >= ScreenWidth / 2)
                    {
                        dragArea.position = new Vector3(posDrag.x - dragAreaShiftPosX, dragArea.position.y, dragArea.position.z);
                    }
                }
            }

        }
    }

    #endregion
}
