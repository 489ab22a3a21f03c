/*
 * Runs one lesson task screen and serves as the base class for concrete task scripts. Awake
 * registers the script with the lesson and starts a watchdog that quits the task if it has not
 * loaded in time. InitCurrentTask reads the task and its saved result from the parent object,
 * SetTask prepares audio, answer stars, the Bible panel and analytics, and RunTask (directly or
 * through RunTaskSafe) picks the forward-timer or done-panel mode from the saved status and starts
 * voiceover and helpers. Each frame subclasses pass through InitBaseTaskUpdate, which also drives
 * the idle hint timers, and report answers through NotifyOnNewAnswerGiven, which updates
 * currStatus and schedules the delayed done check. SaveCurrentResult writes status, extra score
 * and progress back to LessonResult, and the shared flags _loaded, _pause, currStatus and
 * currStatusFromResult tie these stages together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Cyvibex;
using Cyvibex.L10n;
using Cyvibex.Utils;
using Cyvibex.Common;
using Cyvibex.TaskBehaviours;
using Cyvibex.Handlers;
using Cyvibex.Controllers;
using Cyvibex.Models;
using Cyvibex.Models.LessonParts;
using Cyvibex.Models.Results;
using Cyvibex.Models.Tasks;
using Cyvibex.IO;
using Cyvibex.TaskScripts.Common;

namespace Cyvibex.TaskScripts
{
    public class TaskScript : CyvibexController
    {
        /// <summary>
        /// Value returned by GetDefTimeTask; it starts as the short forward delay and a subclass
        /// may assign another one.
        /// </summary>
        protected int DELAY_TILL_DEFAULT_TASK = DELAY_TILL_FWD_SHORT;

        /// <summary>
        /// Title text for the header bubble, taken from the task in InitTaskHints; CreateTaskAreas
        /// replaces an empty value with a single space so the bubble is always built with some
        /// text.
        /// </summary>
        protected string sTitle = "";

        /// <summary>
        /// Simple text hint of the task; while it is empty ShowHint returns at once and the hint
        /// button never starts its ping-pong animation.
        /// </summary>
        protected string hintText = "";

        private string bibleHintText = "";
       
        public int answerGotoTaskId = -1;

        public int completionInPercent = 100;

        /// <summary>
        /// Minimum number of answers before the check-mark mode is offered; -1 until SetTask copies
        /// the task's own value.
        /// </summary>
        public int minAnswerCount = -1; 

        /// <summary>
        /// When true, SetTask hides the loading indicator, which through HideLoadingIndicator also
        /// clears the pause flag.
        /// </summary>
        protected bool isHideLoadingIndicatorOnSetTask = true;

        /// <summary>
        /// When false, a task whose saved status is already Done is put back into task mode by
        /// RunTask instead of showing the done panel.
        /// </summary>
        public bool isShowDonePanelOnDone = true;

        /// <summary>
        /// Delay values handed to the forward button's circle timer; of this group, the class
        /// itself passes only DELAY_TILL_FWD_SHORT.
        /// </summary>
        protected const int DELAY_TILL_FWD_WO_TIMER = -1;
        protected const int DELAY_TILL_FWD_IMMEDIATE = 0;
        protected const int DELAY_TILL_FWD_AFTER_TOUCH = 5;
        protected const int DELAY_TILL_FWD_SHORT = 15;      //по умолчанию 
        protected const int DELAY_TILL_FWD_MEDIUM = 30;
        protected const int DELAY_TILL_FWD_LONG = 60;
        protected const int DELAY_TILL_FWD_XL = 120;
        protected const int DELAY_TILL_FWD_XXL = 1200;

        /// <summary>
        /// Also read by ForwardNextTaskIe, where any paused frame cancels the automatic forward;
        /// change it through SetPause so voiceover and timer follow.
        /// </summary>
        protected bool _pause; // если true, то таск обработкой ввода и т.д. не занимается
        /// <summary>
        /// True only while SetPause(true) has paused a voiceover that was playing, so unpausing
        /// resumes just the audio this class paused itself.
        /// </summary>
        private bool isTaskVoiceoverPausing;
        /// <summary>
        /// Set by RunTask once SetTask has run; the watchdog in CheckForTaskSet quits the task if
        /// this is still false when it fires.
        /// </summary>
        protected bool _loaded;
        protected bool isStatusDone;

        /// <summary>
        /// Task data, its game object and its behaviour component are all taken from the parent
        /// CurrentTask component in InitCurrentTask.
        /// </summary>
        private Task currentTask;
        private GameObject currentTaskObj;
        private TaskBehaviour currentTaskBehaviour;

        /// <summary>
        /// ShowHelper sets bActivateHelper and clears isHelperAnimated; UpdateHelper then shows the
        /// hand once and sets isHelperAnimated so it is not shown again each frame.
        /// </summary>
        protected bool bActivateHelper;
        protected bool isHelperAnimated;
        /// <summary>
        /// Size of the title bubble area, set in CreateTaskAreas; TitleBubbleWidthUpdate may narrow
        /// it and AddBibleHintPanel uses its height for crossword tasks.
        /// </summary>
        protected Vector2 bubleAreaSize;

        private bool _bShowStarScoreOnExit;
        protected bool _bShowCrystallScoreOnExit;
        /// <summary>
        /// Fraction of the start distance inside which FlyDiamondsIe starts fading a flying
        /// diamond.
        /// </summary>
        protected const float PERCENT_WIDTH_TO_MOVE_IN = 0.3f;
        protected const float PERCENT_HEIGHT_TO_MOVE_IN = 0.075f;
        protected GameObject diamondParticles;
        protected Vector3 posMouse = new Vector3();
        protected Vector3 posDrag = new Vector3();
        protected TaskResult.Status currStatus;
        protected TaskResult.Status currStatusFromResult;

        /// <summary>
        /// Lower bound for the Bible panel height in AddBibleHintPanel: eleven paddings.
        /// </summary>
        private readonly float panelHeightMin = CyvibexController.padding * 11;

        /// <summary>
        /// Extra score of this task, written to the result as a_score; the ForGlobal copy is added
        /// to the language total in SaveCurrentResult and zeroed there so it is counted once.
        /// </summary>
        private int taskAdditionalScore;
        private int taskAdditionalScoreForGlobal;
        public MessageBox taskMessageBox;
        protected bool isCanAnimHelper = true;
        protected Vector3 hangHelperFinishPosition = new Vector3();
        /// <summary>
        /// Countdown pair for the hint button ping-pong; the limit is set by ResetTimers and the
        /// running value is decreased in hintPingPongTimerUpdate.
        /// </summary>
        private float timeToHintPingPong;
        private float _timerHintPingPong;
        private bool isHintButtonPingPong;
        /// <summary>
        /// Set by SetCorrectnessTimer; the next hintPingPongTimerUpdate sees it, restarts the
        /// ping-pong countdown and clears it again.
        /// </summary>
        private bool isSetCorrectAswr;
        /// <summary>
        /// Countdown pair for the hand that points at the hint button or Bible icon after the
        /// player has been idle; the limit comes from logTimeouts.
        /// </summary>
        private float timeForHintHelper;
        private float _timerForHintHelper;
        /// <summary>
        /// True once the subclass has reported that all answers are finished; blocks the idle
        /// helpers and AnimHelper.
        /// </summary>
        public bool isCorrectAllAnswers;
        protected Transform hintButtonTrf;
        /// <summary>
        /// Tracks whether the hints panel is open; the idle hint timers do not run while it is.
        /// </summary>
        private bool isShownHintsPanel;
        /// <summary>
        /// Set at the end of SetTask; RunTaskSafeIe waits for it and RunTask only marks the task
        /// loaded when it is true.
        /// </summary>
        protected bool isTaskSet;
        public bool isRewardWasShown;
        
        /// <summary>
        /// Lets OnChangeStateOfHintsPanel call HintPanelShown only on a change from hidden to
        /// Shown, not on repeated Shown states.
        /// </summary>
        private bool isHintsPanelHiddenLast = true;
        /// <summary>
        /// Delay in seconds used by CheckDoneWithDelayIe instead of the task's own delay when the
        /// check follows a button click.
        /// </summary>
        private float donePanelShowShortDelay = 0.1f;

        /// <summary>
        /// Stored already scaled and capped by the SelectedAnswCount setter.
        /// </summary>
        private int selectedAnswCount;

        /// <summary>
        /// Decided in SetTask when the task carries voiceover timing data.
        /// </summary>
        public bool enableSpeakAnim;
        /// <summary>
        /// Saved progress of this task from LessonResult, or null if none was found; Quit creates a
        /// new one when needed.
        /// </summary>
        private TaskResult result;
        /// <summary>
        /// Set in InitOnAwake; only the task value enables auto tests, and any other value is
        /// passed to AnswerItems.CreateNewObj as true.
        /// </summary>
        public ScreenType screenType;
        protected bool isAutoPlayEnabled;
        public bool autoShowBiblePanel;

        //for items selection
        protected BubbleUI_Script titleBubbleScript;
        protected GameObject oHeaderArea;
        protected GameObject oWorkArea;
        protected GameObject oWorkArea2;

        public enum ScreenType
        {
            task,
            LessonInfo,
            ResultInfo
        }

        /// <summary>
        /// Callback of LoadTaskAreas, called with the areas after they are scaled to screen units
        /// and built by CreateTaskAreas.
        /// </summary>
        public delegate void TaskAreas(Task.Area[] areas, BoxCollider backgrCollider);

        /// <summary>
        /// Shared by all task scripts; _PlayTaskVoiceover compares it with the current audio URL
        /// when a voiceover is restarted within four seconds.
        /// </summary>
        private static string voiceoverUrlLast = "";

        private Coroutine CheckForTaskSetCo;

        /// <summary>
        /// Only one subscriber is kept: each SubscribeOnTaskSet call replaces the previous
        /// callback, which SetTask calls last.
        /// </summary>
        private System.Action onTaskSet;

        public bool IsPaused
        {
            get
            {
                return _pause;
            }
        }

        /// <summary>
        /// Watchdog started in Awake: withDelay is false here, so it waits 12 s, or 20 s when the
        /// previous scene was WelcomeScene, and then quits the task with the error dialog if it has
        /// still not been marked as loaded.
        /// </summary>
        private IEnumerator CheckForTaskSet()
        {
            bool withDelay = false;
            float maxTime = (withDelay ? 18f : 12f);

            if (Main.lastActiveScene == "WelcomeScene")
            {
                maxTime = withDelay ? 25f : 20f;
            }

            yield return new WaitForSeconds(maxTime);
            if (!IsLoaded)
            {
                Quit();
            }

            // Clearing the field tells StopCheckForTaskSetCo that nothing is left to stop.
            CheckForTaskSetCo = null; //mark finish dispatch coroutine
        }

        /// <summary>
        /// Called by RunTask once the task is loaded and by StopTask, so the watchdog cannot quit a
        /// task that did start.
        /// </summary>
        protected void StopCheckForTaskSetCo()
        {
            if (CheckForTaskSetCo != null)
            {
                StopCoroutine(CheckForTaskSetCo);
                CheckForTaskSetCo = null;
            }
        }

        private void OnEnable()
        {
            // The subscription is removed again in OnDisable, so a disabled or destroyed task
            // script does not receive low-memory events.
            Application.lowMemory += OnLowMemory;
        }

        private void OnDisable()
        {
            Application.lowMemory -= OnLowMemory;
        }

        /// <summary>
        /// Logs the event with the current task type, but only when the lesson scene, its lesson
        /// and the current task all exist; subclasses may override it.
        /// </summary>
        protected virtual void OnLowMemory()
        {
            if (CyvibexController._LessonScene != null && CyvibexController._LessonScene.lesson != null && currentTask != null)
                LogLowMemoryEvent(currentTask.type.ToString());
        }

        /// <summary>
        /// The watchdog starts before anything else; then the script registers as the lesson's
        /// current task script, InitOnAwake lets a subclass set screenType, and an auto test is
        /// attached for ordinary task screens of non-system lessons.
        /// </summary>
        void Awake()
        {
            CheckForTaskSetCo = StartCoroutine(CheckForTaskSet());
            
            if (CyvibexController._LessonScene != null)
            {
                Lesson lesson = CyvibexController._LessonScene.lesson;
                if (lesson != null)
                {
                    lesson.CurrentTaskScript = this;
                }

                InitOnAwake();

                // screenType is read after InitOnAwake, so a subclass that sets another screen
                // type keeps auto test out of this step.
                if (screenType == ScreenType.task && lesson != null && !lesson.isSystem && Settings.AutoTest && AutoTest.IsInstance)
                {
                    AutoTest.Instance.InitAutoTestInTask(this);
                }
            }
        }

	    protected virtual void InitOnAwake()
	    {
	        screenType = ScreenType.task;
	    }

        public MessageBox TaskMessageBox
        {
            get
            {
                return taskMessageBox;
            }
            set
            {
                taskMessageBox = value;
            }
        }

        /// <summary>
        /// Copies only non-empty texts, so an empty task field leaves the previous value; the Bible
        /// text is also copied when the task asks for the Bible panel, even if that text is empty.
        /// Needs the navigation bar to exist for the hint button transform.
        /// </summary>
        protected void InitTaskHints()
        {
            if (!string.IsNullOrEmpty(currentTask.title))
            {
                sTitle = currentTask.title;
            }

            if (currentTask.isBibleHintPanel || !string.IsNullOrEmpty(currentTask.bibleHintText))
            {
                bibleHintText = currentTask.bibleHintText;
            }

            if (!string.IsNullOrEmpty(currentTask.simpleTextHint))
            {
                hintText = currentTask.simpleTextHint;
            }

            ResetTimers();

            hintButtonTrf = CyvibexController._NavigationBar.HintButtonScrt.transform;
        }

        public Task CurrentTask
        {
            get
            {
                return currentTask;
            }

            set
            {
                currentTask = value;
            }
        }

        /// <summary>
        /// Reads the task from the CurrentTask component on the parent object; without that parent
        /// or component the task quits with the error dialog and null is returned, so callers must
        /// check the result.
        /// </summary>
        protected Task InitCurrentTask()
        {
            bool isPreviewMode = PreviewMode;
            CurrentTask currentTaskComponent = transform.parent != null ? transform.parent.GetComponent<CurrentTask>() : null;

            // Получить задание текущего скрипта
            if ((transform.parent != null) && (currentTaskComponent != null))
            {
                // Определить текущее задание
                currentTask = currentTaskComponent.task;
                // Start of the setup time that SetTask reports as timeOnInit.
                currentTask.initBeginTime = Time.realtimeSinceStartup;
                currentTaskObj = currentTaskComponent.gameObject;
                currentTaskBehaviour = currentTaskObj.GetComponent<TaskBehaviour>();

                // Получить данные о прогрессе прорешивания задания
                result = LessonResult.GetTaskResult(currentTask);

                // Short lesson and task id string kept on the lesson scene.
                CyvibexController._LessonScene.infoStr = " L:" + CyvibexController._LessonScene.lesson.number.ToString() + " T:" + currentTask.taskId.ToString();
                currentTask.SetVisibilityAnswerItems();
            }
            else
            {
                Debug.LogWarning("No current task found.");
                Quit("No current task found.");
                return null;
            }

            InitTaskHints();
            SetScorePanels(false);
			// Height reserved at the top of the screen for the answer items; CreateTaskAreas
			// starts stacking areas below it.
			answerAreaHeight = CyvibexController.padding * 1.3f;

            if (CyvibexController._DoneButton != null)
            {
                // Both subscriptions go to the shared done button; BeforeDestroyTaskObj removes
                // the done-button event subscription again.
                CyvibexController._DoneButton.SubscribeToDoneButtonEvent(OnDoneButtonEvent);
                CyvibexController._DoneButton.SubscribeOnChangeStatePanelEvent(OnChangeStateOfDoneButton);
            }

            return currentTask;
        }

        /// <summary>
        /// In movie mode both score panels are set never to show, otherwise they show on a new
        /// score; the star panel is fully hidden for system lessons, tasks with hidden answer
        /// items, or when forced, and ends force-hidden so it starts out of view.
        /// </summary>
        protected void SetScorePanels(bool isForceHide = false)
        {
            DiamondScorePanel.Instance.SetVisibilityMode(CyvibexController.IsMovieMode ? ScorePanel.NEVER_VISIBLE : ScorePanel.VISIBLE_ON_NEW_SCORE);
            StarScorePanel.Instance.SetVisibilityMode(CyvibexController.IsMovieMode ? ScorePanel.NEVER_VISIBLE : ScorePanel.VISIBLE_ON_NEW_SCORE);

            if (!CyvibexController.IsMovieMode)
            {
                // Half the screen height is the top edge in the centered coordinates this class
                // uses throughout.
                float posy = CyvibexController.ScreenHeight / 2;
                StarScorePanel.Instance.SetBarShownPosition(posy);
                DiamondScorePanel.Instance.SetBarShownPosition(posy);
            }

            var fullHidden = CyvibexController._LessonScene.lesson.isSystem || (currentTask != null && (currentTask.isAnswerItemsHidden || isForceHide));
            StarScorePanel.Instance.SetFullHiddenMode(fullHidden);

            StarScorePanel.Instance.SetBgFill(currentTask != null && !(currentTask.isAnswerItemsHidden));
            StarScorePanel.Instance.ForceHidePanel();
        }

        public void SetHandHelperDefPos(Vector3 pos)
        {
            hangHelperFinishPosition = pos;
        }

        /// <summary>
        /// True only when the parent object is named "PreviewTask"; the this == null test covers a
        /// destroyed Unity object, for which it returns false.
        /// </summary>
        protected bool PreviewMode
        {
            get
            {
                if (this == null || gameObject == null || gameObject.transform.parent == null)
                    return false;

                return gameObject.transform.parent.name == "PreviewTask";
            }
        }

        /// <summary>
        /// Only raises the status: any status that ranks at or above FullyViewed is left as it is.
        /// Called when the forward timer runs out.
        /// </summary>
        public void SetViewed()
        {
            if (CurrStatus < TaskResult.Status.FullyViewed)
            {
                currStatus = TaskResult.Status.FullyViewed;
            }
        }

        public int GetTaskPoints()
        {
            return currentTask == null ? 0 : currentTask.points;
        }
   
        /// <summary>
        /// Stops every coroutine of this script and both voiceover channels; the explicit stops
        /// before StopAllCoroutines also clear the coroutine fields that other methods test for
        /// null.
        /// </summary>
        public virtual void StopTask()
        {
            StopCheckForTaskSetCo();
            if (RunTaskSafeCo != null)
            {
                StopCoroutine(RunTaskSafeCo);
                RunTaskSafeCo = null;
            }

            StopForwardNextTask();
            StopAllCoroutines();
            if (PlayResultVoiceOverCo != null)
                StopCoroutine(PlayResultVoiceOverCo);

            CyvibexController.voiceOverAudio.StopAudio();
            CyvibexController.voiceOver4Answers.StopAudio();

            if (CheckAnswerVoiceoverPlayCo != null)
                StopCoroutine(CheckAnswerVoiceoverPlayCo);
            // The coroutine that would clear this flag has just been stopped, so it is cleared
            // here; otherwise CheckDoneWithDelayIe would keep waiting on it.
            isAnswerVoiceoverPlaying = false;
            EndAutoTestByHelper();
        }

        /// <summary>
        /// Keeps a single callback; a new one replaces any earlier one.
        /// </summary>
        public void SubscribeOnTaskSet(System.Action callback)
        {
            onTaskSet = callback;
        }

        /// <summary>
        /// Must run after InitCurrentTask, since it relies on currentTask and result; it returns
        /// early without a task. At the end it marks the task as set, which RunTaskSafeIe and
        /// RunTask wait on.
        /// </summary>
        public void SetTask()
        {
            // Lets OnSimulationInterrupt stop an auto-test hand; BeforeDestroyTaskObj removes the
            // subscription.
            InputS.SubscribeOnInterruptEvent(OnSimulationInterrupt);
            if (CyvibexController.backgroundAudio == null)
            {
                Dbg.LogWarning("####!=> backgroundAudio == null");
            }

            if (CurrentTask == null)
            {
                Dbg.LogWarning("####!=> CurrentTask == null");
                return;
            }
            if (CurrentTask.lesson == null)
            {
                Dbg.LogWarning("####!=> CurrentTask.lesson == null");

                // Falls back to the scene's lesson so the lesson-dependent steps below do not meet
                // a null.
                CurrentTask.lesson = CyvibexController._LessonScene.lesson;
            }

            //stop previous task "=== Congratilations ===="  voiceOver 
            if (CyvibexController.voiceoOver4Encouragement != null && CyvibexController.voiceoOver4Encouragement.audioSource != null
                && CyvibexController.voiceoOver4Encouragement.audioSource.isPlaying
                && CyvibexController._LessonNavigation.isCheckDone)
            {
                // The previous task's encouragement and answer voiceovers are stopped only if its
                // done check ran; the flag is then reset for this task.
                CyvibexController.voiceoOver4Encouragement.audioSource.Stop();
            }

            //stop previous task answer voiceOver
            if (CyvibexController.voiceOver4Answers != null && CyvibexController.voiceOver4Answers.audioSource != null
                && CyvibexController.voiceOver4Answers.audioSource.isPlaying
                && CyvibexController._LessonNavigation.isCheckDone)
            {
                CyvibexController.voiceOver4Answers.audioSource.Stop();
            }

            CyvibexController._LessonNavigation.isCheckDone = false;

            // The navigation bar is shown for ordinary lessons, except for animated stories in
            // movie mode.
            if (!CurrentTask.lesson.isSystem)
            {
                if (!(CyvibexController.IsMovieMode && CurrentTask.isAnimatedStory))
                    CyvibexController._NavigationBar.ShowPanel();
            }

            currentTask.isScoreAdded = false;

            // Restores the saved status; a task already Done counts its reward as shown and its
            // score as added, so finishing it again does not award it twice.
            if (result != null)
            {
                currStatusFromResult = result.status;
                currStatus = currStatusFromResult;
                taskAdditionalScore = result.a_score;
                if (currStatus == TaskResult.Status.Done)
                {
                    isRewardWasShown = true;
                    currentTask.isScoreAdded = true;
                    Dbg.LogDebug(" === SetTask() task.isScoreAdded = " + currentTask.isScoreAdded, Color.yellow);
                }
            }

            minAnswerCount = currentTask.minAnswerCount;

            // Shows the initial star count and selection on the shared done button.
            if (CyvibexController._DoneButton != null)
                CyvibexController._DoneButton.SetAnswerCount(currentTask.AnswerStarsCount, SelectedAnswCount, minAnswerCount, true);

            //subscribe on hide NaviPanel event
            if (NaviPanel.IsInstance)
            {
                NaviPanel.Instance.SubscribeOnHiddenPanelEvent(OnNaviPanelHidden);
            }

            //затем в установке задания
            CreateAnswerItem();

            // Any Bible panel of the previous task is destroyed so that each task builds its own.
            if (BibleHintPanel.IsInstance)
                BibleHintPanel.DestroyInstance();

            if (currentTask.isBibleHintPanel  && !currentTask.forceDisableBiblePanel && !CyvibexController.IsDisableBiblePanel)
            {
                AddBibleHintPanel();
                // Runs after the panel exists so the title bubble can be narrowed around the Bible
                // icon.
                if (sTitle.Trim() != string.Empty)
                {
                    TitleBubbleWidthUpdate(sTitle);
                }
            }
            SetBgMusic();

            if (CurrentTask.voiceoverTsDatas != null)
            {
                // Word progress of each voiceover segment is reset to -1, so speaking animation
                // starts from the beginning.
                for (int i = 0; i < CurrentTask.voiceoverTsDatas.Length; i++)
                {
                    CurrentTask.voiceoverTsDatas[i].curCharIdx = -1;
                }
                // True for all flavors but one; for that one only when the app version is above a
                // fixed version and the DisableSpeakAnim feature flag is not set.
                enableSpeakAnim = AppConfig.flavor != AppConfig.Flavor.God4Kids || !new LessonVersion(Settings.APP_VERSION, "").EqualsOrLessThan(new LessonVersion("2.0.570", "")) && !Features.HasFlag("DisableSpeakAnim");
            }

            if (isHideLoadingIndicatorOnSetTask)
                HideLoadingIndicator();

            isTaskSet = true;
            // The same auto-test hook as in Awake, now with the task data set up.
            if (screenType == ScreenType.task && !CurrentTask.lesson.isSystem && Settings.AutoTest && AutoTest.IsInstance)
            {
                AutoTest.Instance.InitAutoTestInTask(this);
            }
           
            // Seconds from InitCurrentTask to here, sent with the taskStart analytics event.
            currentTask.timeOnInit = Time.realtimeSinceStartup - currentTask.initBeginTime;
            Dictionary<string, object> pars = new Dictionary<string, object> { { "taskID", currentTask.taskId.ToString() }, { "taskType", currentTask.type }, { "lessonID", currentTask.lesson.number.ToString() }, { "language", currentTask.lesson.language },
                        { "taskStatus", currStatus.ToString() }, { "timeOnInit", currentTask.timeOnInit.ToString("f1")}, {"teamTag", Lesson.currentTag} };
            // The btLessonID parameter is added only when the lesson has one.
            if (!string.IsNullOrEmpty(CurrentTask.lesson.GetBTIdString))
            {
                pars.Add("btLessonID", currentTask.lesson.GetBTIdString);
            }
            Main.SendEvent("taskStart", pars);

            // A preview stays paused; otherwise HideLoadingIndicator also unpauses the task.
            if (PreviewMode)
            {
                SetPause(true);
            }else
            {
                HideLoadingIndicator(); //при превью лучше не скрывать!
            }

            if(onTaskSet != null)
            {
                onTaskSet();
            }
        }

        /// <summary>
        /// If the task forbids music and music is playing, it fades to silence in 0.5 s; if music
        /// is allowed it restarts from volume 0 and fades up to the configured music volume. System
        /// lessons are left alone, and backgroundAudio must not be null.
        /// </summary>
        protected void SetBgMusic()
        {
            if (currentTask != null && CyvibexController.backgroundAudio.audioSource != null)
            {
                if (!currentTask.isAllowBgMusic && CyvibexController.backgroundAudio.IsPlaying() && !CurrentTask.lesson.isSystem)
                {
                    CyvibexController.backgroundAudio.audioSource.DoFade(0, 0.5f);
                }
                else if (CurrentTask.isAllowBgMusic && !CurrentTask.lesson.isSystem)
                {
                    CyvibexController.backgroundAudio.audioSource.volume = 0;
                    CyvibexController.backgroundAudio.audioSource.DoFade(CyvibexController.backgroundAudio.musicVolume_, 0.5f);
                }
            }
        }


        /// <summary>
        /// Rebuilds the bubble only when FixBubbleWidthByBibleIcon returned a different size, and
        /// stores that size for later use.
        /// </summary>
        protected void TitleBubbleWidthUpdate(string text)
        {
            Vector2 bubbleWidth = FixBubbleWidthByBibleIcon(bubleAreaSize);
            if (bubbleWidth != bubleAreaSize && titleBubbleScript != null)
            {
                this.bubleAreaSize = bubbleWidth;
                titleBubbleScript.BubbleAllUpdate(text, "", bubbleWidth);
            }
        }


        //если текст title имеет букву в области иконки, ее нужно отодвинуть 
        protected Vector2 FixBubbleWidthByBibleIcon(Vector2 size)
        {
            if (CurrentTask.isBibleHintPanel && titleBubbleScript != null)
            {
                bool fix = false;
                // Without a Bible panel a 1 x 1 rect at half the screen width and the header's y
                // is used as the icon position.
                Rect bibleIconPos = BibleHintPanel.IsInstance ? 
                     BibleHintPanel.Instance.GetBibleIconLeftEdgePos() : 
                     new Rect(new Vector2(CyvibexController.ScreenWidth * 0.5f, oHeaderArea.transform.position.y), Vector2.one);

                for (int i = (titleBubbleScript.TitleTextMesh.text.Length > 10 ? 8 : 0); i < titleBubbleScript.TitleTextMesh.text.Length; i++)
                {
                    Vector3 lostPos = titleBubbleScript.TitleTextMesh.GetCharPosition(i);
                    Vector3 pos = oHeaderArea.transform.TransformPoint(lostPos);

                    if (pos.x > bibleIconPos.position.x &&
                        pos.y < (bibleIconPos.position.y + (bibleIconPos.size.y * 0.5f)) &&
                        pos.y > (bibleIconPos.position.y - (bibleIconPos.size.y * 0.5f)))
                    {
                        fix = true;
                        break;
                    }
                }
                if (fix)
                    size = new Vector2(bibleIconPos.x * 2.15f, size.y);
            }
            return size;
        }
        
        /// <summary>
        /// Asks whether to play a task whose content changed since the result was saved;
        /// HasChangesDialog treats button id 1 as replay and 0 as leaving. In auto test the choice
        /// is made automatically.
        /// </summary>
        private void ShowHasChangesDialog()
        {
            string[] btns = new string[2] { Localization.Translate("Cancel"), Localization.Translate("OK") };
            DialogM.Show("warning", Localization.Translate("TaskHasChanged"), Localization.Translate("DoYouWantToPlay"), btns);
            DialogM.SubscribeToButtonClick(HasChangesDialog);
            if (Settings.AutoTest)
            {
                StartCoroutine(HasChangesDialogAutoTest());
            }
        }


        /// <summary>
        /// After 1 s (accelerated test) or 2.5 s the dialog is closed and the replay answer is
        /// chosen.
        /// </summary>
        private IEnumerator HasChangesDialogAutoTest()
        {
            yield return new WaitForSeconds(Settings.AccelerateTest ? 1.0f : 2.5f);
            DialogM.Destroy();
            HasChangesDialog(1);
        }

        /// <summary>
        /// Id 1 replays the current task. Id 0 moves on in the direction the user came from: no
        /// earlier task goes to lesson info, an index past the last task goes to results, an
        /// earlier index goes forward and a later one goes back; for example previous 3 and current
        /// 5 goes forward, previous 6 goes back.
        /// </summary>
        private void HasChangesDialog(int btnId)
        {
            int taskIdxCurr = CyvibexController._LessonScene.lesson.GetCurrentTaskIndex();

            if (btnId == 1)
            {
                CyvibexController._LessonNavigation.GoReplayTask(taskIdxCurr);
            }
            if (btnId == 0)
            {
                // No star popup is shown when leaving the changed task without playing it.
                bShowStarScoreOnExit = false;
                if (CyvibexController._LessonScene.taskIdxPrev <= 0)
                {
                    CyvibexController._LessonScene.ShowLessonInfo(CyvibexController.TransitionMode.Norm);
                }
                else if (CyvibexController._LessonScene.taskIdxPrev >= CyvibexController._LessonScene.lesson.TaskCount)
                {
                    CyvibexController._LessonScene.ShowResult(CyvibexController.TransitionMode.Norm);
                }
                else if (CyvibexController._LessonScene.taskIdxPrev < taskIdxCurr)    
                {
                    CyvibexController._LessonNavigation.GoForward(false);
                }
                else
                {
                    CyvibexController._LessonNavigation.GoBack();
                }
            }

            DialogM.UnSubscribeToButtonClick();
        }
        
        /// <summary>
        /// Clears isAnswerVoiceoverPlaying once the clip length has passed, which releases the
        /// waiting loop in CheckDoneWithDelayIe.
        /// </summary>
        private IEnumerator CheckAnswerVoiceoverPlayIe(float delay)
        {
            if (delay != float.NaN && delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }
            isAnswerVoiceoverPlaying = false;
        }

        /// <summary>
        /// Plays an answer voiceover from the lesson's audio folder. The playing flag is set before
        /// the asynchronous load so waiters hold until it is known; when the source arrives the
        /// task voiceover is faded down, the previous answer source is destroyed and the new one
        /// takes its place.
        /// </summary>
        public void playVoiceover4Answer(string audioPath)
        {
            audioPath = CurrentTask.lesson.audiosPath + audioPath;
            isAnswerVoiceoverPlaying = true;


            Storage.GetAudioSource(audioPath, (audioSource) =>
            {
                if (CyvibexController.voiceOverAudio.IsPlaying()) //stop voiceOver (task)
                {
                    CyvibexController.voiceOverAudio.audioSource.DoFade(0.01f, 0.2f);
                }

                if (CyvibexController.voiceOver4Answers.audioSource != null)
                    CyvibexController.voiceOver4Answers.audioSource.Destroy();

                CyvibexController.voiceOver4Answers.audioSource = audioSource;

                // If loading failed or this script was destroyed meanwhile, nothing plays and the
                // flag is cleared at once.
                if (audioSource != null && this != null && gameObject != null)
                {
                    CyvibexController.voiceOver4Answers.audioSource.outputGroup = CyvibexController.soundControl.voiceGroup2;
                    CyvibexController.voiceOver4Answers.PlayAudio(false);

                    // A still-running timer from an earlier clip is stopped so only the newest
                    // clip decides when the flag clears.
                    if (CheckAnswerVoiceoverPlayCo != null)
                        StopCoroutine(CheckAnswerVoiceoverPlayCo);

                    float audioDuration = audioSource.duration != float.NaN ? audioSource.duration : 1.0f;
                    CheckAnswerVoiceoverPlayCo = StartCoroutine(CheckAnswerVoiceoverPlayIe(audioDuration));
                }
                else
                {
                    isAnswerVoiceoverPlaying = false;
                }

            });
        }


        /// <summary>
        /// Checked together with isAnswerVoiceoverPlaying: CheckDoneWithDelayIe does not show the
        /// done result while either is true.
        /// </summary>
        public bool isAnswerAnimationPlaying;
        public bool isAnswerVoiceoverPlaying;
        private Coroutine CheckAnswerVoiceoverPlayCo;

        /// <summary>
        /// Counts RunTask entries; see isTaskRun.
        /// </summary>
        private int runCount;
        /// <summary>
        /// When true, RunTask skips the start hint and does not subscribe to the hints panel;
        /// RunTask also ORs in the app-wide setting.
        /// </summary>
        public bool forceHintHide;
        public bool forceNotToPlayVoiceover;
        private Coroutine RunTaskSafeCo;
        protected bool isHandHint;
        
        /// <summary>
        /// Lets RunTask run its body once per script: the first call counts and returns false,
        /// later calls log a warning and return true, and in developer mode outside auto test they
        /// also open the console.
        /// </summary>
        protected bool isTaskRun()
        {
            if (runCount > 0)
            {
                Debug.LogWarning("================== RunTask() " + currentTask.type + "   Count = "+ runCount +"  TaskIndex = " + CyvibexController._LessonScene.lesson.GetCurrentTaskIndex());
                if (Settings.DeveloperMode && !Settings.AutoTest)
                {
                    Consolation.Console.ShowConsole(false);
                }
                return true;
            }
            runCount++;
            return false;
        }

        /// <summary>
        /// Starts the task. With a saved result it first checks whether the task changed since then
        /// and, if so, asks the user instead of starting; otherwise the saved status chooses the
        /// forward-timer or done mode. It then shows the start hint, marks the task loaded, plays
        /// the voiceover and gives any extra points.
        /// </summary>
        public virtual void RunTask(bool isNavigationEnable = true)
        {
            // Если задание загружено, то начать вводный этап (подсказка, эффекты и пр.)
            if (currentTask != null)
            {
                if (isTaskRun())
                {
                    return;
                }

                // Only shows the bar when the caller allows navigation.
                if (isNavigationEnable)
                    CyvibexController._NavigationBar.SetVisible(true);

                // True for a task that is neither Done nor fully viewed yet; only then can the
                // start hint appear below.
                bool recalculateTaskTime = false;
                if (result != null)
                {
                    currStatus = result.status;
                    // A change is noticed when the saved hash or view type is set and differs, or
                    // the task's version is newer than the saved one.
                    bool isHashTaskChanged = !string.IsNullOrEmpty(result.taskJsonHash) && currentTask.jsonHash != result.taskJsonHash;
                    bool isViewTypeChanged = !string.IsNullOrEmpty(result.taskViewType) && result.taskViewType != currentTask.viewStr;
                    bool isVersionChanged = result.taskVersion != null && !currentTask.version.EqualsOrLessThan(result.taskVersion);

                    //show dialog for tasks has different format                   
                    if (isViewTypeChanged || isVersionChanged || isHashTaskChanged)
                    {
                        // The task is marked loaded and the watchdog stopped, so it does not quit
                        // while the dialog waits for an answer.
                        if (isTaskSet)
                        {
                            _loaded = true;
                            StopCheckForTaskSetCo();
                        }

                        ShowHasChangesDialog();

                        Dbg.Log("ShowHasChangesDialog: " + (isHashTaskChanged ? "new taskJsonHash" : "") + (isViewTypeChanged ? " new taskViewType" : "") + (isVersionChanged ? " new taskVersion" : "") );
                        // Returns before the rest of the start; the dialog's answer replays or
                        // leaves the task, and runCount already blocks a second RunTask.
                        return;
                    }
                    else
                    {
                        // Task mode is set unless the saved status is Done, which is handled
                        // below.
                        if (isNavigationEnable && CyvibexController._NavigationBar != null && frwButtonTScript != null
                            && result.status != TaskResult.Status.Done)
                        {
                            CyvibexController._NavigationBar.SetTaskMode();
                        }

                        // Если задача просмотрена полностью, то установить таймер по умолчанию
                        if (result.status == TaskResult.Status.FullyViewed)
                        {
                            // A fully viewed task only gets the short forward timer, without the
                            // SetViewed callback.
                            frwButtonTScript.SetCircleTimer(DELAY_TILL_FWD_SHORT / 1);
                        }
                        // Если задача выполнена правильно, дать возможность перейти к следующему заданию
                        else if (result.status == TaskResult.Status.Done)
                        {
                            if (isShowDonePanelOnDone)
                            {
                                // In movie mode the timer is cleared and the hand points to the
                                // forward button after one second instead of a done panel.
                                if (CyvibexController.IsMovieMode)
                                {
                                    frwButtonTScript.SetCircleTimer(0, true);
                                    CyvibexController._LessonNavigation.AnimHelperToFwd(1f, false);
                                }
                                else
                                {
                                    ShowDonePanel();
                                }
                            }
                            else
                            {
                                CyvibexController._NavigationBar.SetTaskMode();
                            }
                        }
                        else
                        {
                            // Установить по умолчанию время для перехода к следующему заданию
                            if (frwButtonTScript != null)
                                frwButtonTScript.SetCircleTimer(DELAY_TILL_FWD_SHORT).OnEndTimer(() => SetViewed());
                            recalculateTaskTime = true;
                        }
                    }
                }
                else
                {
                    if (isNavigationEnable && CyvibexController._NavigationBar != null)
                    {
                        CyvibexController._NavigationBar.SetTaskMode();
                    }
                    // Установить по умолчанию время для перехода к следующему заданию
                    if (frwButtonTScript != null)
                        frwButtonTScript.SetCircleTimer(DELAY_TILL_FWD_SHORT).OnEndTimer(() => SetViewed());
                    recalculateTaskTime = true;
                }

                // Если задание не начато, то показать подсказку
                forceHintHide |= AppConfig.forceNotShowHintOnStart;
                // No start hint during auto tests or when hints are forced off.
                if (Settings.AutoTest || forceHintHide)
                    recalculateTaskTime = false;

                // The text hint shows only on a fresh task with hint text when the hand helper is
                // not wanted and the task view wants a hint; it slides from just below the screen
                // to just above the navigation bar after 1 s and hides 2.5 s later.
                if ((!string.IsNullOrEmpty(hintText)) && recalculateTaskTime && !isNeedShowHandOrHintOnStart(false, false) && isNeedShowHandOrHintOnStart(true, true))
                {
                    ShowHint(new Vector2(0, -CyvibexController.ScreenHeight / 2 - CyvibexController.padding), 
                        new Vector2(0, -CyvibexController.ScreenHeight / 2 + CyvibexController.GetNaviBarHeight() + CyvibexController.padding), 1f, 2.5f);
                }

                if (isTaskSet)
                {
                    _loaded = true;
                    StopCheckForTaskSetCo();
                }
                else
                {
                    // If SetTask has not run yet, only the loading indicator is hidden, which also
                    // unpauses; the watchdog keeps running.
                    HideLoadingIndicator();
                }

                if (!forceHintHide)
                    HintsPanel.Instance.SubscribeOnChangeStatePanelEvent(OnChangeStateOfHintsPanel);

                // Remembers this task as the last one played.
                SaveLastTaskId();
            }
            // The task voiceover plays unless the saved task is already Done; slideshows always
            // play it, and forceNotToPlayVoiceover suppresses it.
            if (result == null || (result.status != TaskResult.Status.Done || currentTask.type == "slideshow"))
                if(!forceNotToPlayVoiceover)
                    StartCoroutine(PlayTaskVoiceoverIe());

            // With the voiceover suppressed the Bible panel is shown right away; otherwise
            // _PlayTaskVoiceover shows it when the voiceover ends.
            if(autoShowBiblePanel && forceNotToPlayVoiceover)
            {
                ShowBiblePanel(true);
            }
            if (currentTask != null)
            {
                // Extra points are given once per task id: the id followed by a semicolon is kept
                // in a saved string and checked before awarding.
                if (currentTask.additionalPoints > 0 && Settings.TasksDimondShown.IndexOf(currentTask.taskId + ";") == -1)
                {
                    AddAdditionalPointsScore(currentTask.additionalPoints, true);
                    Settings.TasksDimondShown += currentTask.taskId + ";";
                }                
            }
            // Hands over to the start animation, whose end starts the hand helper or auto test.
            RunAnimOnStart();
            if (CyvibexController.unloadUnusedAssetsNewMode)
                Resources.UnloadUnusedAssets();
            // Back navigation is allowed again now that the task has started.
            BackController.isBackPrevent = false;
        }

        /// <summary>
        /// Extends the panel only if it is neither extended nor already shown, then shows it over
        /// 0.5 s.
        /// </summary>
        private void ShowBiblePanel(bool extend = false)
        {
            if (BibleHintPanel.instance != null)
            {
                if (extend && !BibleHintPanel.instance.Extended && !BibleHintPanel.instance.IsPanelShown)
                {
                    BibleHintPanel.instance.ResizePanel(BibleHintPanel.SizeState.Extend);
                }
                BibleHintPanel.instance.ShowPanel(0.5f);
            }
        }

        /// <summary>
        /// Ignored after BeforeLeavingTask, on a destroyed object, or while a run is already
        /// pending; the coroutine waits for SetTask and quiet audio before calling RunTask.
        /// </summary>
        public void RunTaskSafe(bool isNavigationEnable = true)
        {
            if (this != null && gameObject != null && !isLeavingTask)
            {
                if (RunTaskSafeCo == null)
                {
                    RunTaskSafeCo = StartCoroutine(RunTaskSafeIe(isNavigationEnable));
                }
            }
        }

        private bool isEncouragePlaying
        {
            get
            {
                return (CyvibexController.voiceoOver4Encouragement != null && CyvibexController.voiceoOver4Encouragement.audioSource != null
                    && CyvibexController.voiceoOver4Encouragement.audioSource.isPlaying);
            }
        }

        private bool isAnswerPlaying
        {
            get
            {
                return (CyvibexController.voiceOver4Answers != null && CyvibexController.voiceOver4Answers.audioSource != null
                    && CyvibexController.voiceOver4Answers.audioSource.isPlaying);
            }
        }

        /// <summary>
        /// Waits until SetTask has run and neither encouragement nor answer voiceover is playing,
        /// for at most 10 s. After the limit it runs anyway if the task is set; otherwise it hides
        /// the loading indicator and gives up, leaving the watchdog from Awake to handle a task
        /// that never loads.
        /// </summary>
        private IEnumerator RunTaskSafeIe(bool isNavigationEnable = true)
        {
            //wait for task has been set
            float timerLimit = 10f;
            float elapsedTime = 0f;

            while (!isTaskSet || isEncouragePlaying || isAnswerPlaying)
            {
                elapsedTime += Time.deltaTime;
                if (elapsedTime >= timerLimit)
                {                    
                    if (isTaskSet)
                    {
                        break;//if task already set, continue with RunTask()
                    }
                    else
                    {
                        CyvibexController.mainScript.HideLoadingIndicator();
                        RunTaskSafeCo = null;
                        yield break;
                    }
                }
                yield return null;
            }

            RunTask(isNavigationEnable);
            RunTaskSafeCo = null;
        }

        /// <summary>
        /// Skipped for system lessons; without a task it stores 0 and an empty type.
        /// </summary>
        protected void SaveLastTaskId()
        {
            if (CurrentTask == null || CurrentTask.lesson.isSystem == false)
            {
                Settings.LastTaskId = CurrentTask != null ? CurrentTask.taskId : 0;
                Main.lastActiveTask = CurrentTask != null ? CurrentTask.taskId : 0;
                Main.lastActiveTaskType = CurrentTask != null ? CurrentTask.type : string.Empty;
            }
        }

        /// <summary>
        /// This base version goes straight to OnEndAnimOfStart; an override that never calls it
        /// also skips the start helper and the auto test.
        /// </summary>
        protected virtual void RunAnimOnStart()
        {
            OnEndAnimOfStart();
        }

        /// <summary>
        /// For ordinary lessons, starts the auto test by hand helper or, outside auto test, shows
        /// the hand helper when the start conditions allow.
        /// </summary>
        protected void OnEndAnimOfStart()
        {
            if (CurrentTask != null && !CurrentTask.lesson.isSystem)
            {
                if (Settings.AutoTest)
                {
                    StartAutoTestByHelper();
                }
                else if (isNeedShowHandOrHintOnStart(false,true))
                {
                    ShowHelper();
                }
            }
        }

        /// <summary>
        /// Both kinds need the status to still be Opened. A hint also needs the task to force it or
        /// its view type to allow it; the hand needs the task flag, the view type, and a difficulty
        /// level whose value plus one stays below the task's cutoff, or a cutoff of -1. For example
        /// a cutoff of 3 shows the hand on levels 0 and 1 but not on level 2.
        /// </summary>
        private bool isNeedShowHandOrHintOnStart(bool isHint,bool isSaveResult)
        {
            if (isHint)
            {                
                return (currentTask.isForceShowHintOnStart || Task.isShowHandOrHintByTaskView(currentTask.TaskTypeView, true, isSaveResult))
                    && currStatus == TaskResult.Status.Opened;
            }
            else
            {                
                return currentTask.isShowHandHelper && currStatus == TaskResult.Status.Opened
                    && Task.isShowHandOrHintByTaskView(currentTask.TaskTypeView, false, isSaveResult)
                    && (((Settings.LevelOfDifficulty + 1) < currentTask.autoHandHintOffForLevel) || currentTask.autoHandHintOffForLevel == -1);
            }
           
        }

        protected void PreloadNextTask()
        {
        }

        /// <summary>
        /// Looked up through the forward button on every access; null when the navigation bar or
        /// its forward button is missing.
        /// </summary>
        protected CircleTimerScript frwButtonTScript //forward timer in btn fwd
        {
            get
            {
                if (CyvibexController._NavigationBar != null && CyvibexController._NavigationBar.FwdButtonScrt != null)
                {
                    return CyvibexController._NavigationBar.FwdButtonScrt.GetComponentInChildren<CircleTimerScript>();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Error path: ensures a result exists, marks the task fully viewed (the status is kept in
        /// auto tests), saves it, stops everything and shows the error dialog. System lessons also
        /// go home at once.
        /// </summary>
        protected void Quit(string message="")
        {
            int taskId = 0;
            if (result == null)
            {
                result = new TaskResult();
            }


            if (currentTask != null)
            {
                taskId = result.taskId = currentTask.taskId;
                if (currentTask.lesson != null)
                {
                    var lessonId = currentTask.lesson.number;
                }
            }

            //помечаем неправильный ответ (статус=2)
            if (!Settings.AutoTest)
            {
                result.status = currStatus = TaskResult.Status.FullyViewed;
            }
            // Keeps the saved-status copy in step with the status that is about to be saved.
            SetResultStatus();

            //сохраняем результат
            SaveCurrentResult(result);

            Debug.Log("QUIT - set status='" + result.status + "' for task Id='" + result.taskId + "'");

            if (CyvibexController.mainScript != null)
                CyvibexController.mainScript.ResetLastLessonId();
            StopTask();
            // Cleared after saving so later calls see no current task.
            currentTask = null;

            if (TransitionScreen.isGameObject != null)
            {
                // Running tweens on the transition screen are finished before it is destroyed.
                TransitionScreen.Instance.transform.DOComplete();
                Destroy(TransitionScreen.isGameObject);
            }
            HideLoadingIndicator();

            if (CyvibexController._LessonScene != null && CyvibexController._LessonScene.lesson.isSystem
                && CyvibexController._LessonNavigation != null)
            {
                CyvibexController._LessonNavigation.GoHome();
            }
                        
            DialogM.Show("warning", Localization.Translate("Oops"), Localization.Translate("SomethingWrong"), new string[] { "OK" }, true);
            DialogM.SubscribeToButtonClick(OnErrorDialogClick);

            Dbg.LogDevWarning("TaskScript loaded with errors! " + message, "TaskScript error", "SomethingWrong", true);
        }

        /// <summary>
        /// Closing the error dialog goes home in system lessons and forward to the next task
        /// otherwise.
        /// </summary>
        private void OnErrorDialogClick(int id)
        {
            DialogM.UnSubscribeToButtonClick();
            if (CyvibexController._LessonNavigation != null)
            {
                if (CyvibexController._LessonScene != null && CyvibexController._LessonScene.lesson.isSystem)
                {
                    CyvibexController._LessonNavigation.GoHome();
                }
                else
                {
                    CyvibexController._LessonNavigation.GoForward(false);
                }
            }
        }

        void OnDestroy()
        {
            // Subclasses clean up through OnDestroyTask, which is empty here.
            OnDestroyTask();
        }

        protected virtual void OnDestroyTask()
        {
        }

        /// <summary>
        /// Call before the task object is destroyed; it closes the dialog, stops effects, voiceover
        /// and forward coroutines, removes the answer items and clears the subscriptions made in
        /// SetTask and InitCurrentTask. Nothing happens in preview mode, and hintButtonTrf must
        /// have been set by InitTaskHints.
        /// </summary>
        public void BeforeDestroyTaskObj()
        {
            if (!PreviewMode)
            {
                if (DialogM.isShown())
                    DialogM.Destroy();

                DoStopEffects();
                if (playVoiceCoroutine != null) StopCoroutine(playVoiceCoroutine);
                if (forwardCoroutine != null) StopCoroutine(forwardCoroutine);
                
                CyvibexController.voiceOverAudio.UnsubscribeOnEndPlay();

                if (answerItemsAreaScrt != null)
                    Destroy(answerItemsAreaScrt.gameObject);
                isTaskVoiceoverPausing = false;

                hintButtonTrf.DOComplete();
                CyvibexController._NavigationBar.HintButtonScrt.StopPingPong();
                NaviPanel.SubscribeOnChangeStateEvent(null);
                DonePanel.SubscribeOnChangeStateEvent(null);
                if (CyvibexController._DoneButton != null)
                    CyvibexController._DoneButton.UnSubscribeToDoneButtonEvent();

                HandHelper.UnsubscribeOnAnimFinishEvent();
                HandHelper.DestroyGO();

                InputS.UnsubscribeOnInterruptEvent();
            }
        }

        public virtual void OnExitTask()
        {
        }
        public virtual void ShowShareDialogForPicture(bool isAfterGoFwd = true)
        {
        }

        /// <summary>
        /// Returns false and stops the hand when the task is done, fully answered or the developer
        /// panel is open; otherwise marks the hand as the task's own helper, which is what
        /// OnSimulationInterrupt checks.
        /// </summary>
        protected virtual bool AnimHelper()
        {
            if (CurrStatus == TaskResult.Status.Done || isCorrectAllAnswers || DevPanel.IsShown)
            {
                HandHelper.AnimHelperStop();
                return false;
            }

            if (HandHelper.isGameObject)
                HandHelper.Instance.isHintHelper = false;

            HandHelper.IsTaskHelper = true;

            return true;
        }

        public void EffectStarsFly(Transform parentTransf = null)
        {
            // Running effects are stopped first so that only one effect coroutine is tracked.
            DoStopEffects();
            EffectTaskCoroutine = StartCoroutine(EffectStarsFlyCo(parentTransf));
        }

        /// <summary>
        /// When the finish effect ends and the task has no congratulations step, the task tries to
        /// move on by itself.
        /// </summary>
        public void OnTaskFinishEffect(bool value)
        {
            if (value && CurrentTask.noCongrats)
            {
                TryForwardNextTask();
            }
        }

        private Coroutine forwardCoroutine;
        /// <summary>
        /// Zero means TryForwardNextTask picks the task's autoForwardDelay, or 2 s when that is not
        /// positive; a non-zero value is kept.
        /// </summary>
        protected float forwardEffectDelay;
         
        /// <summary>
        /// Moves on only when all answers are correct or the status is Done: with the task's
        /// auto-forward flag after forwardEffectDelay, otherwise with the app-wide flag after 7 s.
        /// When the previous scene was the results screen and the lesson is done or empty, the move
        /// goes to results instead.
        /// </summary>
        public void TryForwardNextTask()
        {
            bool fwdIfLastTaskDone = currentTask != null ? CyvibexController._LessonScene.isPrevResultScene && LessonResult.IsDoneOrEmpty(currentTask.lesson.number) : false ;
            if (currentTask != null)
            {
                if (currentTask.isAllCorrect ||  currStatus == TaskResult.Status.Done )
                {
                    if (currentTask.AutoForwardWhenDone)
                    {
                        if (forwardEffectDelay == 0)
                            forwardEffectDelay = CurrentTask.autoForwardDelay > 0.0f ? CurrentTask.autoForwardDelay : 2.0f;
                        forwardCoroutine = StartCoroutine(ForwardNextTaskIe(fwdIfLastTaskDone));
                    }else if (AppConfig.isForceAutoForwardWhenDone)
                    {
                        forwardEffectDelay = 7.0f;
                        forwardCoroutine = StartCoroutine(ForwardNextTaskIe(fwdIfLastTaskDone));
                    }
                }
            }
        }

        public void StopForwardNextTask()
        {
            if (forwardCoroutine != null)
            {
                StopCoroutine(forwardCoroutine);
                forwardCoroutine = null;
            }
        }
         
        /// <summary>
        /// Adds frame time until the delay has passed; if the task was paused on any frame
        /// meanwhile, nothing happens at the end. For example a 2 s delay with a pause at 0.5 s
        /// leads nowhere.
        /// </summary>
        private IEnumerator ForwardNextTaskIe(bool fwdIfLastTaskDone)
        {
            bool isWasPause = false;

            float elapsedTime = 0f;
            while (elapsedTime < forwardEffectDelay)
            {
                elapsedTime += Time.deltaTime;
                if (_pause)
                    isWasPause = true;

                yield return null;
            }
            if (!isWasPause)
            {
                if (fwdIfLastTaskDone) //current task is last
                {
                    CyvibexController._LessonNavigation.GoToResults();
                }
                    
                else
                    CyvibexController._LessonNavigation.GoForward(false);
            }
        }

        /// <summary>
        /// Height runs from the top edge down to the work area's top plus 0.8 padding (the bubble
        /// height less one padding for crosswords) and is at least eleven paddings; posY is the
        /// panel center below the answer row. For example screen height 1000, padding 10, work top
        /// 300 and answer row 30 give height 208 and posY 365. _workAreaTopYpos is 0 until
        /// CreateTaskAreas sets it.
        /// </summary>
        protected virtual void AddBibleHintPanel(bool withLessonTitle = false, bool scrollToPart = false, bool autoShow = false)
        {
            float backgHeight = (((CyvibexController.ScreenHeight / 2) - _workAreaTopYpos) + CyvibexController.padding * 0.8f); ;

            if (currentTask != null)
            {
                if (currentTask.type == "crossword")
                {
                    backgHeight = bubleAreaSize.y - CyvibexController.padding;
                }             
            }

            if(backgHeight < panelHeightMin)
            {
                backgHeight = panelHeightMin;
            }

            float posY = CyvibexController.ScreenHeight / 2 - (answerAreaSize.y > 0 ? answerAreaSize.y + 0.1f * CyvibexController.padding : 0.5f * CyvibexController.padding) - backgHeight / 2;
            
            // The panel is created only when the lesson has Bible texts or key verses.
            if (CyvibexController._LessonScene.lesson.bibleTexts != null && CyvibexController._LessonScene.lesson.bibleTexts.Length > 0
                               || CyvibexController._LessonScene.lesson.keyVerses != null && CyvibexController._LessonScene.lesson.keyVerses.Length > 0)
            {
                BibleHintPanel.Flag flags = BibleHintPanel.Flag.None;

                if (withLessonTitle)
                {
                    // The lesson title flag always comes together with playing all parts.
                    flags |= BibleHintPanel.Flag.LessonTitle | BibleHintPanel.Flag.PlayAllParts;
                }
                if (scrollToPart)
                {
                    flags |= BibleHintPanel.Flag.ScrollToPart;
                }
                BibleHintPanel.Instance.CreateObj(transform, posY, backgHeight, Color.white, flags);

                BibleHintPanel.Instance.EnableBibleIcon(currentTask == null ? true : !currentTask.hidenBiblePanelIcon);
                BibleHintPanel.Instance.currTask = currentTask;
                BibleHintPanel.Instance.SetBibleTexts(CyvibexController._LessonScene.lesson.bibleTexts);
                BibleHintPanel.Instance.openReasonTag = autoShow ? "auto" : ""; 
            }
        }




        private Coroutine playVoiceCoroutine;
        /// <summary>
        /// Stops the previous inner coroutine so only one voiceover start is in progress, then
        /// waits for the new one.
        /// </summary>
        public IEnumerator PlayTaskVoiceoverIe()
        {

            if (this == null || gameObject == null)
            {
                yield break;
            }
            if (playVoiceCoroutine != null) StopCoroutine(playVoiceCoroutine);//important: always only one

            playVoiceCoroutine = StartCoroutine(_PlayTaskVoiceover());
            yield return playVoiceCoroutine;
        }

        /// <summary>
        /// Time of the last voiceover start, used to notice a restart within four seconds.
        /// </summary>
        protected float voiceoverStartedTime;
        /// <summary>
        /// Plays the task voiceover, or the lesson voiceover when no task is set. It waits for the
        /// audio source up to 5 s, or 15 s when loading from the web, and plays when the clip has a
        /// frequency or the web mode is on; otherwise it logs the reason and drops the source.
        /// Without any voiceover path the Bible panel can still auto-show after 0.8 s.
        /// </summary>
        private IEnumerator _PlayTaskVoiceover()
        {
            bool isLoadFromWeb = Settings.LoadAllFromWeb;
            Lesson lesson = CyvibexController._LessonScene != null ? CyvibexController._LessonScene.lesson : null;

            if (((currentTask == null && lesson != null && !string.IsNullOrEmpty(lesson.voiceoverAudioPath)) || 
                (currentTask != null && !string.IsNullOrEmpty(currentTask.voiceoverAudioPath))))
            {
                float timerLimit = isLoadFromWeb ? 15f : 5f;                
                float elapsedTime = 0f;

                while (CyvibexController.voiceOverAudio.audioSource == null || CyvibexController.voiceOverAudio.audioSource.duration == float.NaN) //ждать окончания инициализации sound группы
                {
                    elapsedTime += Time.deltaTime;
                    if (elapsedTime >= timerLimit)
                    {
                        break;
                    }
                    yield return null;                    
                }
                // One more frame is given when all content comes from the web.
                if (Settings.LoadAllFromWeb)
                {
                    yield return null;
                }

                if (CyvibexController.voiceOverAudio.audioSource != null && ((CyvibexController.voiceOverAudio.audioSource.clip != null && CyvibexController.voiceOverAudio.audioSource.clip.frequency > 0) || isLoadFromWeb))
                {
                    CyvibexController.voiceOverAudio.audioSource.outputGroup = CyvibexController.soundControl.voiceGroup;

                    float startedTime = Time.realtimeSinceStartup;
                    // Starting the same URL again within four seconds is logged as a warning.
                    if (voiceoverStartedTime > 0 && (startedTime - voiceoverStartedTime) < 4 && CyvibexController.voiceOverAudio.audioSource.Url == voiceoverUrlLast)
                    {
                        Dbg.LogWarning("Requesting voiceover restart after " + (startedTime - voiceoverStartedTime).ToString("f3") + "s !");
                        voiceoverUrlLast = CyvibexController.voiceOverAudio.audioSource.Url;
                    }
                    voiceoverStartedTime = startedTime;

                    CyvibexController.voiceOverAudio.PlayAudio(false);

                    if(autoShowBiblePanel)
                    {
                        // The Bible panel opens extended once the voiceover finishes.
                        CyvibexController.voiceOverAudio.SubscribeOnEndPlay(s => ShowBiblePanel(true));
                    }
                }
                else
                {
                    if (currentTask != null)
                    {
                        if (CyvibexController.voiceOverAudio.audioSource == null) { Dbg.LogWarning("PlayTaskVoiceOver  audioSource is NULL!"); }
                        else if (CyvibexController.voiceOverAudio.audioSource.clip == null) { Dbg.LogWarning("PlayTaskVoiceOver clip is NULL!"); }
                        else if (CyvibexController.voiceOverAudio.audioSource.clip.frequency == 0) { Dbg.LogWarning("PlayTaskVoiceOver  frequency = 0"); };

                        if (CyvibexController.voiceOverAudio.audioSource != null)
                        {
                            // A source without a usable clip is destroyed and cleared so it is not
                            // played later.
                            CyvibexController.voiceOverAudio.audioSource.Destroy();
                            CyvibexController.voiceOverAudio.audioSource = null;
                        }
                    }
                }
            }
            else if (autoShowBiblePanel)
            {
                yield return new WaitForSeconds(0.8f);
                ShowBiblePanel(true);
            }
        }

        /// <summary>
        /// When true, InitBaseTaskUpdate keeps returning true after the task is done.
        /// </summary>
        protected bool updateForceIfDone;
        private Touch pastTouch;
        protected bool isTouchScreenLogs;

        /// <summary>
        /// Per-frame gate for subclasses: the mouse and world drag positions are refreshed first in
        /// every case, then false is returned while not loaded, paused or in preview, or once done.
        /// isInitOnDone allows a task finished in this session but not one saved as Done, unless
        /// updateForceIfDone is set.
        /// </summary>
        protected bool InitBaseTaskUpdate(bool isInitOnDone = false, bool isUpdateHelper = true)
        {
            posMouse = InputS.mousePosition;
            posDrag = CyvibexController.mainCamera.ScreenToWorldPoint(posMouse);

            //prevent update while loading
            if (!_loaded || _pause || PreviewMode)
            {
                return false;
            }

            //prevent update if done - bug fix for very short forward timer
            if (!updateForceIfDone)
            {
                if ((!isInitOnDone && CurrStatus == TaskResult.Status.Done) || currStatusFromResult == TaskResult.Status.Done)
                {
                    return false;
                }
            }

            if (isUpdateHelper)
                UpdateHelper(); // Подсказки

            return true;
        }

        /// <summary>
        /// A press cancels a pending start hint. The idle timers only advance when no movie, story
        /// or auto-test hand runs, the hint button is enabled, the task is not solved, no panel or
        /// done button is shown and autoplay is off.
        /// </summary>
        private void UpdateHelper() // Подсказки
        {
            if (ShowHintWithDelayCo != null && InputS.GetMouseButton(0))
            {
                bActivateHelper = false;
                StopShowHintWithDelay();
            }
            if ((currentTask != null && !CyvibexController.IsMovieMode && !currentTask.isAnimatedStory && !HandHelper.isInAutoTest) && CyvibexController._NavigationBar.HintButtonScrt.Enabled && currStatus != TaskResult.Status.Done && !isCorrectAllAnswers && IsShownHintsPanel == false 
                && !HandHelper.isAnimation && !isDoneButtonShown)
            {
                if (!NaviPanel.IsInstance || NaviPanel.Instance.IsPanelHidden)
                {
                    if (!DonePanel.IsInstance || DonePanel.Instance.IsPanelHidden)
                    {
                        if (!isAutoPlayEnabled)
                        {
                            if (!BibleHintPanel.IsInstance || BibleHintPanel.Instance.IsPanelHidden)
                            {
                                hintPingPongTimerUpdate();
                                hintHelperTimerUpdate();
                            }
                        }
                    }                   
                }
            }
            // A hand armed by ShowHelper appears once at the hand helper position and AnimHelper
            // decides whether it stays.
            if (bActivateHelper && !isHelperAnimated && isCanAnimHelper)
            {
                HandHelper.Instance.Show(new Vector3(hangHelperFinishPosition.x, hangHelperFinishPosition.y, CyvibexController.handPosZ), Quaternion.identity);
                HandHelper.Instance.isHintHelper = false;
                AnimHelper();
                isHelperAnimated = true;
            }
            // In developer mode it logs each touch that is not stationary or moving, skipping a
            // touch equal to the last one logged.
            if (isTouchScreenLogs && Settings.DeveloperMode)
            {
                int fingerCount = Input.touchCount;
                if (fingerCount > 0)
                {
                    for (int i = 0; i < fingerCount; i++)
                    {
                        Touch touchInf = Input.GetTouch(i);
                        if (!touchInf.Equals(pastTouch) && touchInf.phase != TouchPhase.Stationary && touchInf.phase != TouchPhase.Moved)
                        {
                            Vector2 pos = CyvibexController.mainCamera.ScreenToWorldPoint(touchInf.position);
                            Dbg.Log("tId=" + i + " pos=" + pos + " ph:" + touchInf.phase + " scr:" + Mathf.Round(CyvibexController.ScreenWidth) + "*" + CyvibexController.ScreenHeight);
                            pastTouch = touchInf;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An input interrupt stops a task hand helper and marks the auto test as interrupted; if a
        /// hint hand is playing while the first idle timeout is still current, the idle timers
        /// restart instead.
        /// </summary>
        private void OnSimulationInterrupt()
        {
            if (HandHelper.IsTaskHelper)
            {
                HandHelper.AnimHelperStop();
                OnInterruptHelper();
                AutoTest.isInterupt = true;
            }else if (HandHelper.isAnimation && timeForHintHelper == logTimeouts[0] )
            {
                ResetTimers();
            }
        }

        protected virtual void OnInterruptHelper()
        {
        }

        /// <summary>
        /// Idle times in seconds before the hand points to a hint; after each hint the index moves
        /// one step and then stays on the last entry. One flavor uses 60 and 120, the others 7, 14,
        /// 28, 60 and 120.
        /// </summary>
        private static float[] logTimeouts = AppConfig.flavor == AppConfig.Flavor.God4Kids ? new float[]{ 60, 120 } : new float[] { 7, 14, 28, 60, 120 };
        private int logTimeoutsIdx;
        /// <summary>
        /// Counts hand hints; while the Bible panel exists, even counts below 10 point at the Bible
        /// icon and the others at the hint button, so 0 points at the icon, 1 at the button, 2 at
        /// the icon again.
        /// </summary>
        public int bibleHintHelpsCount;
        /// <summary>
        /// Set when an answer arrives during the auto test, which ends the wait in
        /// OnHandHelperAnimFinishIe.
        /// </summary>
        private bool isAnswerGiven;

        /// <summary>
        /// Moves the hand so its fingertip meets the target. For the hint button it starts up and
        /// left by one and 2.1 hand heights and ends 0.85 left and 1.3 up, so hand height 100 and
        /// target (300, -400) give start (200, -190) and end (215, -270). For the Bible icon it
        /// starts one hand height left of the target and moves down half a height. Returns false
        /// when the hand helper is disabled.
        /// </summary>
        private bool HandHelperHelps(Vector3 pos, bool isBibleHintPanel = false)
        {
            HandHelper.IsTaskHelper = false;
            if (CyvibexController.IsDisableHandHelper)
            {
                return false;
            }

            isHelperAnimated = true;
            Vector3 fingerPos = pos;
            HandHelper.Instance.Show(isBibleHintPanel ? new Vector3(0,0, -300)  :  fingerPos, Quaternion.identity);
            Vector3 beginPos = isBibleHintPanel ? fingerPos :  new Vector3(fingerPos.x - HandHelper.size.y, fingerPos.y + (HandHelper.size.y * 2.1f), 0);
            if (isBibleHintPanel)
            {
                beginPos.x -= HandHelper.size.y;
            }

            //Focus pos (actually it is fingertip) - the finger pointing on the pos 
            Vector3 endPos = isBibleHintPanel? new Vector3(beginPos.x, beginPos.y - (HandHelper.size.y / 2.0f), 0)  : fingerPos;
            if (!isBibleHintPanel)
            {
                endPos.x -= HandHelper.size.y * 0.85f;
                endPos.y += HandHelper.size.y * 1.3f;
                endPos.z = 0f;
            }

            HandHelper.Instance.isHintHelper = true;
            // The Bible path calls back with "end", which stops the hand after its second move.
            string wayStr = isBibleHintPanel ? "move1(0.5);clreal(0.1);move2(0.5);call(end);" : "move1(0.9);move2(0.9)";
            HandHelper.Instance.AnimHelper(beginPos, endPos, Vector3.zero, wayStr, false, s =>
            {
                if (s == "end")
                {
                    HandHelper.AnimHelperStop();
                }

            });

            // Turns the hand to -90 or -180 degrees over 1 s, or 0.1 s in accelerated tests.
            HandHelper.Instance.transform.DORotate(new Vector3(0, 0, isBibleHintPanel ? -90 : -180), Settings.AccelerateTest ? 0.1f : 1f);

            return true;
        }

        public void AddAdditionalPointsScore(int score, bool isAnimEffect = false)
        {
            StartCoroutine(AddAdditionalPointsScoreIe(score, isAnimEffect));
        }

        /// <summary>
        /// The score is added at once; the effect waits a frame so the diamond panel has resized,
        /// then scales the number up, fades it, sends ten diamonds flying, fades the frame and
        /// finally refreshes the panel unless the score is 0.
        /// </summary>
        private IEnumerator AddAdditionalPointsScoreIe(int score, bool isAnimEffect = false)
        {
            AddTaskAdditionalScore(score);
            if (isAnimEffect)
            {
                yield return null; //wait for update scorePanel objects in DiamondScorePanel.Instance.ResizePanel();

                Vector2 diamondSize = new Vector2(CyvibexController.ScreenHeight / 4, CyvibexController.ScreenHeight / 4) * 0.7f; ;
                ISunText scoreText = UTextCreate.CreateUiTextGO(gameObject, "scoreText", true);
                scoreText.transf.transform.localPosition = new Vector3(0f, 0f, -CyvibexController.padding * 50);
                scoreText.TextContainerSize = diamondSize;
                scoreText.FontSize(25);

                GameObject fonInd = Instantiate((GameObject)Resources.Load("Prefabs/Collections/FrameCollection"), transform);
                fonInd.transform.localPosition = new Vector3(0f, 0f, -CyvibexController.padding * 49);
                tk2dSlicedSprite diamondSpr = fonInd.GetComponent<tk2dSlicedSprite>();
                diamondSpr.borderRight = 0;
                diamondSpr.borderTop = 0;
                diamondSpr.borderLeft = 0;
                diamondSpr.borderBottom = 0;
                diamondSpr.SetSprite("diamond_final");
                diamondSpr.dimensions = diamondSize;
                diamondSpr.anchor = tk2dBaseSprite.Anchor.MiddleCenter;

                scoreText.text = score.ToString();
                scoreText.color = Color.white;
                scoreText.transf.DOScale(new Vector3(3, 3, 1), 0.9f);
                yield return new WaitForSeconds(0.3f);
                scoreText.DoColor(new Color(1f, 1f, 1f, 0), 0.55f);
                yield return new WaitForSeconds(0.6f);
                StartCoroutine(FlyDiamondsIe(10, new Vector3(0, 0, -CyvibexController.padding * 51)));
                yield return new WaitForSeconds(0.2f);
                diamondSpr.DoFade(0f, 0.7f);
                yield return new WaitForSeconds(0.5f);
                if (score != 0)
                {
                    DiamondScorePanel.Instance.UpdateScore();
                }
            }
        }

        /// <summary>
        /// Built on the first FlyDiamondsIe call and reused afterwards.
        /// </summary>
        private GameObject[] diamondsObj;

        /// <summary>
        /// Launches the diamonds from last to first, 0.12 s apart, each moving to a point below the
        /// diamond panel in 1 s and hiding on arrival. Then each is faded by its remaining distance
        /// over 0.3 of the start distance, so with a start distance of 500 fading begins at 150 and
        /// is half done at 75. The loop ends when diamond 0, launched last, has arrived.
        /// </summary>
        public IEnumerator FlyDiamondsIe(int maxDiamondsCount, Vector3 locPos)
        {
            if (diamondsObj == null)
            {
                diamondsObj = new GameObject[maxDiamondsCount];
                for (int i = 0; i < diamondsObj.Length; i++)
                {
                    diamondsObj[i] = Instantiate((GameObject)Resources.Load("Prefabs/Tasks/Common/prefArea1"));
                    diamondsObj[i].GetComponent<tk2dSlicedSprite>().SetSprite("diamond_final");
                    diamondsObj[i].name = "Diamond_fly";
                    diamondsObj[i].transform.SetParent(transform);
                    diamondsObj[i].transform.localPosition = new Vector3(-4f + (30 * UnityEngine.Random.value) + locPos.x, locPos.y, locPos.z);
                    diamondsObj[i].transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, diamondsObj[i].transform.rotation.eulerAngles.z - (10 + 400 * UnityEngine.Random.value)));
                    diamondsObj[i].transform.localScale *= 0.45f;
                    diamondsObj[i].SetActive(false);
                }
            }

            int index = maxDiamondsCount;

            tk2dSlicedSprite[] diamondSprites = new tk2dSlicedSprite[maxDiamondsCount];

            Vector3 finishPoint = new Vector3((CyvibexController.ScreenWidth / 2) - DiamondScorePanel.Instance.Size.x / 2, (CyvibexController.ScreenHeight / 2) - 1.1f * DiamondScorePanel.Instance.Size.y, -20f);
            float distance = Vector3.Distance(diamondsObj[0].transform.localPosition, finishPoint);

            while (index > 0)
            {
                GameObject diamond = diamondsObj[--index];
                diamondSprites[index] = diamondsObj[index].GetComponent<tk2dSlicedSprite>();

                yield return new WaitForSeconds(0.12f);
                diamond.SetActive(true);

                    diamond.transform.DOLocalMove(finishPoint, 1f, true).OnComplete(() =>
                    {
                        diamond.SetActive(false);
                    });
            }
            do
            {
                for (int i = 0; i < maxDiamondsCount; i++)
                {
                    if (Vector3.Distance(diamondsObj[i].transform.localPosition, finishPoint) < (PERCENT_WIDTH_TO_MOVE_IN * distance))
                    {                
                        diamondSprites[i].color = new Color(1f, 1f, 1f, Vector3.Distance(diamondsObj[i].transform.localPosition, finishPoint) / (PERCENT_WIDTH_TO_MOVE_IN * distance));
                    }
                }
                yield return null;
              }
              while (diamondsObj[0].transform.localPosition != finishPoint);

            yield return null;
        }

        public bool isAutoTestingByHelper;

        /// <summary>
        /// After 0.1 s it stops the hand and any pending replay, takes an end screenshot if
        /// configured and ends the auto test; with a check-mark button the hand points to forward,
        /// and after 2 s the task moves on when forceHideDonePanelForOldNav is set.
        /// </summary>
        private IEnumerator OnAutoTestFinish()
        {
            yield return new WaitForSeconds(0.1f);

            HandHelper.speedUpInTest = false;
            HandHelper.AnimHelperStop();

            if (OnHandHelperAnimFinishCo != null)
            {
                StopCoroutine(OnHandHelperAnimFinishCo);
                OnHandHelperAnimFinishCo = null;
            }

            if (Settings.SendAllTaskScreens)
            {
                if (AutoTest.IsInstance)
                    AutoTest.Instance.DoTaskScreenshot("end", CurrentTask);
            }

            EndAutoTestByHelper();

            //if current task has forward button
            if (currentTask.isShowCheckMarkButton)
            {
                HandHelper.AnimHelperStop();
                CyvibexController._LessonNavigation.AnimHelperToFwd(0.5f, false);
            }

            yield return new WaitForSeconds(2.0f);
            if (forceHideDonePanelForOldNav)
            {
                CyvibexController._LessonNavigation.GoForward(false);
            }
        }

        private Coroutine OnHandHelperAnimFinishCo;

        /// <summary>
        /// During the auto test the hand is shown again after each animation once an answer
        /// arrives, or after 200 frames.
        /// </summary>
        private void OnHandHelperAnimFinish()
        {
            OnHandHelperAnimFinishCo = StartCoroutine(OnHandHelperAnimFinishIe());
        }

        private IEnumerator OnHandHelperAnimFinishIe()
        {
            if (HandHelper.isInAutoTest)
            {
                for (int i = 0; !isAnswerGiven && (i < 200); i++)
                {
                    yield return null;
                }

                ShowHelper();
            }
            OnHandHelperAnimFinishCo = null;
        }

        /// <summary>
        /// Sets up the auto test: hand speed-up, the finish subscription and a first helper;
        /// OnHandHelperAnimFinish and NotifyOnNewAnswerGiven keep it going until all answers are
        /// finished.
        /// </summary>
        public void StartAutoTestByHelper()
        {
            if (AutoTest.IsInstance)
                AutoTest.Instance.isCheckOnNotDone = true;
            
            isAutoTestingByHelper = true;

            HandHelper.SubscribeOnAnimFinishEvent(OnHandHelperAnimFinish);

            HandHelper.speedUpInTest = true;
            HandHelper.isInAutoTest = true;
            ShowHelper();
        }

        /// <summary>
        /// Removes the hand speed-up, the idle hint state and the finish subscription.
        /// </summary>
        protected void EndAutoTestByHelper()
        {
            HandHelper.speedUpInTest = false;
            StopHintHelper();
            HandHelper.UnsubscribeOnAnimFinishEvent();
            isAutoTestingByHelper = false;
        }

        protected Camera MainCamera
        {
            get
            {
                return CyvibexController.mainCamera;
            }
        }

        /// <summary>
        /// World units per screen pixel of the orthographic camera: the view is twice
        /// orthographicSize high, so size 5 on a 1000 pixel screen gives 0.01.
        /// </summary>
        protected float UnitsPerPixel
        {
            get
            {
                return 2 * MainCamera.orthographicSize / Screen.height;
            }
        }

        public bool bShowStarScoreOnExit
        {
            get
            {
                return _bShowStarScoreOnExit;
            }

            set
            {
                _bShowStarScoreOnExit = value;
            }
        }

        public bool bShowCrystallScoreOnExit
        {
            get
            {
                return _bShowCrystallScoreOnExit;
            }

            set
            {
                _bShowCrystallScoreOnExit = value;
            }
        }

        /// <summary>
        /// Both counters grow; the global one is flushed to the language total in
        /// SaveCurrentResult.
        /// </summary>
        public void AddTaskAdditionalScore(int value)
        {
            taskAdditionalScore += value;
            TaskAdditionalScoreForGlobal += value;
        }

        public int TaskAdditionalScore
        {
            get
            {
                return taskAdditionalScore;
            }
        }

        public int TaskAdditionalScoreForGlobal
        {
            get
            {
                return taskAdditionalScoreForGlobal;
            }

            set
            {
                taskAdditionalScoreForGlobal = value;
            }
        }

        public TaskResult.Status CurrStatus
        {
            get
            {
                return currStatus;
            }

            set
            {
                currStatus = value;
            }
        }

        public bool IsShownHintsPanel
        {
            get
            {
                return isShownHintsPanel;
            }
        }

        /// <summary>
        /// When the hints panel opens, the idle timers restart and the hand stops, and the
        /// behaviour is told once per opening; when it closes the flags are reset. Tasks with
        /// pauseOnHintsPanel stay paused while it is open.
        /// </summary>
        private void OnChangeStateOfHintsPanel(DraggingHandler.StateOfShow state)
        {
            if (state == DraggingHandler.StateOfShow.Shown || state == DraggingHandler.StateOfShow.ChildShown)
            {
                isShownHintsPanel = true;
                ResetTimers();
                if ((bool)HandHelper.isGameObject)
                {
                    HandHelper.AnimHelperStop();
                }
                if (isHintsPanelHiddenLast && state == DraggingHandler.StateOfShow.Shown)
                {
                    currentTaskBehaviour.HintPanelShown();
                }
                isHintsPanelHiddenLast = false;
            }
            else
            {
                isShownHintsPanel = false;
                isHintsPanelHiddenLast = true;
            }

            if (currentTask.pauseOnHintsPanel)
                SetPause(!isHintsPanelHiddenLast);
        }

        public void HintRequested(string hintType)
        {
            currentTaskBehaviour.HintRequested(hintType);
        }

        public string HintText
        {
            get
            {
                return hintText;
            }
        }

        public string BibleHintText
        {
            get
            {
                return bibleHintText;
            }
        }

        public bool IsLoaded
        {
            get
            {
                return _loaded;
            }
        }

        /// <summary>
        /// Does nothing without hint text. When a message box is shown and hideIfShown is set, it
        /// hides that box and stops a pending one; otherwise it replaces the old box and starts the
        /// delayed show.
        /// </summary>
        public virtual void ShowHint(Vector2 startPos, Vector2 endPos, float delay = 1f, float hiddeDelay = 2.5f, bool hideIfShown = false)
        {
            if (string.IsNullOrEmpty(hintText)) return;

            if (taskMessageBox != null && taskMessageBox.IsShown && hideIfShown)
            {
                if (ShowHintWithDelayCo != null)
                    StopCoroutine(ShowHintWithDelayCo);

                taskMessageBox.HideInstance();
                return;
            }

            if (taskMessageBox != null)
            {
                Destroy(taskMessageBox);
            }
            ShowHintWithDelayCo = StartCoroutine(ShowHintWithDelay(delay, startPos, endPos, hiddeDelay));
        }

        protected Coroutine ShowHintWithDelayCo;

        /// <summary>
        /// The box is built at once in "FirstHelp" mode, which is why closing it calls
        /// ShowFirstHelpEffect; after the delay it is dropped if the done or navigation panel is
        /// showing, else shown and hidden again after hiddeDelay when that is positive.
        /// </summary>
        private IEnumerator ShowHintWithDelay(float delay, Vector2 startPos, Vector2 endPos, float hiddeDelay)
        {
            taskMessageBox = MessageBox.ShowAsPanel(hintText, startPos, endPos, "", "FirstHelp", "");
            taskMessageBox.SubscribeOnClickOkEvent(OnClickOkTaskMessageBox);
            taskMessageBox.SubscribeOnCloseEvent(OnCloseTaskMessageBox);

            yield return new WaitForSeconds(delay);

            if ((DonePanel.IsInstance && DonePanel.Instance.IsPanelShown) || (NaviPanel.IsInstance && NaviPanel.Instance.IsPanelShown))
            {
                if (taskMessageBox != null)
                {
                    Destroy(taskMessageBox.gameObject);
                }
                ShowHintWithDelayCo = null;
                yield break;
            }

            taskMessageBox.ShowInstance(CyvibexController.iNumEff);

            if (hiddeDelay > 0)
            {
                yield return new WaitForSeconds(hiddeDelay);
                if (taskMessageBox != null)
                {
                    taskMessageBox.HideInstance();
                }
            }
            ShowHintWithDelayCo = null;
        }

        /// <summary>
        /// Used when the player presses or a helper starts, so a pending hint never appears on top.
        /// </summary>
        private void StopShowHintWithDelay()
        {
            if (ShowHintWithDelayCo != null)
            {
                StopCoroutine(ShowHintWithDelayCo);
                ShowHintWithDelayCo = null;
            }

            if (taskMessageBox != null)
            {
                taskMessageBox.HideInstance();
            }
        }

        /// <summary>
        /// Only the "PlayMusic" mode does something here; the other modes fall through without
        /// effect.
        /// </summary>
        public void OnClickOkTaskMessageBox(string _modeStr)
        {
            switch (_modeStr)
            {
                case "PlayMusic":
                    {
                        ShowFirstHelpEffect(0.0f);
                        break;
                    }
                case "HintText":

                case "BibleText":
                    {
                        break;
                    }
                case "FriendHelp":
                    {
                        Debug.Log("FriendHelp");
                        break;
                    }
                default:
                    {
                        ;
                        break;
                    }
            }
        }

        /// <summary>
        /// Closing a "FirstHelp" box starts the first-help effect hook.
        /// </summary>
        public void OnCloseTaskMessageBox(string _modeStr)
        {
            switch (_modeStr)
            {
                case "FirstHelp":
                    {
                        ShowFirstHelpEffect(0.0f);
                        break;
                    }
                default:
                    {
                        ;
                        break;
                    }
            }
        }

        public virtual void StartTaskHintsEffect(float delay = 0f)
        {
        }

        public virtual void ShowFirstHelpEffect(float delay = 0f)
        {
        }

        /// <summary>
        /// Takes the idle limit from logTimeouts at the current index; the ping-pong limit is 2 s
        /// longer when the task has a Bible panel and no hand hint has been given yet, otherwise 1
        /// s shorter. With the 7 s entry that gives 9 s or 6 s.
        /// </summary>
        protected void ResetTimers()
        {
            timeForHintHelper = logTimeouts[logTimeoutsIdx];
            timeToHintPingPong = (currentTask != null ? currentTask.isBibleHintPanel : false) && (bibleHintHelpsCount < 1) ? timeForHintHelper + 2 : timeForHintHelper - 1;
            _timerHintPingPong = timeToHintPingPong;
            _timerForHintHelper = timeForHintHelper;
        }

        /// <summary>
        /// Restarts the hand countdown and flags the ping-pong countdown to restart on its next
        /// update.
        /// </summary>
        protected void SetCorrectnessTimer()
        {
            isSetCorrectAswr = true;
            _timerForHintHelper = timeForHintHelper;
        }

        /// <summary>
        /// The countdown is held at its limit while the task is done, a message box, hand
        /// animation, hints panel or done bar is showing. At zero the hand points at a target, the
        /// count and timeout index advance, and the countdown restarts; the longer limit is picked
        /// up at the next ResetTimers.
        /// </summary>
        private void hintHelperTimerUpdate()
        {
            if (currStatus == TaskResult.Status.Done
                || MessageBox.isInstances() > 0
                || HandHelper.isAnimation
                || ((HintsPanel.IsInstance && !HintsPanel.Instance.IsPanelHidden) || DoneBar.isShowing)
                )
            {
                _timerForHintHelper = timeForHintHelper;
            }
            if (_timerForHintHelper <= 0.0f)
            {
                if(BibleHintPanel.IsInstance && bibleHintHelpsCount < 10 && (bibleHintHelpsCount % 2 == 0))
                {
                    HandHelperHelps(BibleHintPanel.Instance.BibleIconPos, true);
                }
                else
                {
                    HandHelperHelps(CyvibexController._NavigationBar.HintButtonPos);
                }
                
                bibleHintHelpsCount++;
                if (logTimeoutsIdx < logTimeouts.Length - 1)
                {
                    logTimeoutsIdx++;
                }
                _timerForHintHelper = timeForHintHelper;
            }
            else
            {
                _timerForHintHelper -= Time.deltaTime;
            }
        }


        /// <summary>
        /// Last speaking animation returned by GetVoiceOverWordsAnim.
        /// </summary>
        private string animNamePrev = "";
        /// <summary>
        /// Anything that blocks hints stops the button ping-pong, restarts its countdown, clears
        /// the correctness flag and stops a hand animation. At zero, with hint text and no hand
        /// animation, the button starts one ping-pong that stays until the next reset.
        /// </summary>
        private void hintPingPongTimerUpdate()
        {
            if (currStatus == TaskResult.Status.Done
              || taskMessageBox != null
              || MessageBox.isInstances() > 0
              || isSetCorrectAswr
              || DoneBar.isShowing
              )
            {
                if (isHintButtonPingPong)
                    CyvibexController._NavigationBar.HintButtonScrt.StopPingPong();

                isHintButtonPingPong = false;
                _timerHintPingPong = timeToHintPingPong;
                isSetCorrectAswr = false;

                if (HandHelper.isAnimation)
                {
                    HandHelper.AnimHelperStop();
                }

            }

            if (_timerHintPingPong <= 0.0f)
            {
                if (!string.IsNullOrEmpty(hintText))
                {
                    if (!isHintButtonPingPong && !HandHelper.isAnimation)
                    {
                        CyvibexController._NavigationBar.HintButtonScrt.DoPingPong(0.8f, 21);
                        isHintButtonPingPong = true;
                    }
                }
            }
            else
            {
                _timerHintPingPong -= Time.deltaTime;
            }
        }

        /// <summary>
        /// Subclasses call this after each answer. Besides updating the state, in an auto test it
        /// ends the run on the last answer, marks an answer for the waiting replay otherwise, or
        /// leaves auto-test mode once the hand has stopped.
        /// </summary>
        protected void NotifyOnNewAnswerGiven(bool isAllAnswerFinish = false, bool isResultLoading = false)
        {
            SetCorrectState(isAllAnswerFinish, isResultLoading);

            if (isAutoTestingByHelper)
            {
                if (HandHelper.isInAutoTest)
                {
                    if (isAllAnswerFinish)
                    {
                        StartCoroutine(OnAutoTestFinish());
                    }
                    else
                    {
                        isAnswerGiven = true;
                    }
                }
                else
                {
                    // animation of finger has been stopped
                    HandHelper.speedUpInTest = false;
                    isAutoTestingByHelper = false;
                }
            }
        }

        /// <summary>
        /// Updates the answer stars, the correctness flags and the forward button. A check-mark
        /// task switches to check-mark mode once enough answers are chosen, for example 3 of a
        /// minimum of 3 but not 2; with the app's finalizing option always. Then it either finishes
        /// the task or drops its status back.
        /// </summary>
        private void SetCorrectState(bool isAllAnswerFinish, bool isResultLoading = false)
        {
            if (answerItemsAreaScrt != null)
            {
                answerItemsAreaScrt.SetAnswerSelected(SelectedAnswCount, minAnswerCount, currentTask.isAnswersItemAlwaysCorrect || (isResultLoading && isCorrectAllAnswers));
            }

            isCorrectAllAnswers = isAllAnswerFinish;

            currentTask.isAllCorrect = isCorrectAllAnswers;
            
            //change forward button mode

            if (!isResultLoading && currentTask.isShowCheckMarkButton)
            {
                if (AppConfig.forceFinalizingTask ?  SelectedAnswCount >= 0 : SelectedAnswCount >= minAnswerCount) //show checkmark btn even if not all answers selected
                {
                    CyvibexController._NavigationBar.SetCheckMarkMode();

                    if (AppConfig.additionalAttentionToCheckMark && CyvibexController._NavigationBar.IsVisible)
                    {
                        CyvibexController._NavigationBar.ExtraAnimDoneQ();
                        CyvibexController._NavigationBar.HighlightDoneQ();
                    }
                }
                else
                {
                    CyvibexController._NavigationBar.SetTaskMode();
                }
            }

            if (CyvibexController._DoneButton != null)
            {
                CyvibexController._DoneButton.SetAnswerSelected(SelectedAnswCount, minAnswerCount, currentTask.isAnswersItemAlwaysCorrect);
            }

            if (isCorrectAllAnswers)
            {
                HintsPanel.DestroyInstance();
                StopHintHelper();

                // The star popup on exit is shown only when the task was not done before and is
                // worth points.
                if (currStatus < TaskResult.Status.Done && currentTask.points > 0)//если не было ничего сделано ранее, подсчитать выслуженные очки
                {
                    bShowStarScoreOnExit = true; // for StarPopupScript  when exit from task
                }

                if (!isResultLoading)
                {
                    frwButtonTScript.SetCircleTimer(0);
                    frwButtonTScript.timStop();
                }

                currStatus = TaskResult.Status.Done;

                // Tasks whose answers are always correct and have no check-mark button run the
                // done check even if not done; loading a result only replays the effects; other
                // tasks run the normal done check.
                if (!isResultLoading && currentTask.isAnswersItemAlwaysCorrect && !currentTask.isShowCheckMarkButton
                    && (!DonePanel.IsInstance || !DonePanel.Instance.IsPanelShown))//do not check done if popup panel active. needs for short tasks
                {
                    CheckDoneWithDelay(isResultLoading, false, true);
                }
                else if (isResultLoading)
                {
                    DoEffectsOnDoneTask(isResultLoading);
                }
                else
                {
                    CheckDoneWithDelay(isResultLoading, false, false);
                }
            }
            else
            {
                // Any incomplete answer set drops the status to FullyViewed, even after Done, and
                // cancels a pending done check.
                frwButtonTScript.SetCircleTimer(0);
                frwButtonTScript.timStop();

                currStatus = TaskResult.Status.FullyViewed;
                bShowStarScoreOnExit = false;
                StopCheckDoneWithDelayCo();
            }
        }

        /// <summary>
        /// Plays the result voiceover, if the task has one, except while a saved result is being
        /// loaded.
        /// </summary>
        public virtual void DoEffectsOnDoneTask(bool isResultLoading)
        {
            if (!isResultLoading && !string.IsNullOrEmpty(CurrentTask.resultVoiceOverPath))
            {
                PlayResultVoiceOverCo = StartCoroutine(PlayResultVoiceOverIe());
            }

        }

        private Coroutine PlayResultVoiceOverCo;

        /// <summary>
        /// Waits for the answer channel to fall silent and then plays the result clip on the same
        /// channel.
        /// </summary>
        private IEnumerator PlayResultVoiceOverIe()
        {
            while (CyvibexController.voiceOver4Answers.IsPlaying())
            {
                yield return null;
            }
            playVoiceover4Answer(CurrentTask.resultVoiceOverPath);
            PlayResultVoiceOverCo = null;
        }

        private Coroutine checkDoneWithDelayCo;

        /// <summary>
        /// Always restarts the check, so the latest call's arguments win.
        /// </summary>
        public void CheckDoneWithDelay(bool isResultLoading, bool isClickBtn = false, bool isShowIfNotDone = true)
        {
           StopCheckDoneWithDelayCo();
           if(checkDoneWithDelayCo == null)
            checkDoneWithDelayCo = StartCoroutine(CheckDoneWithDelayIe(isResultLoading, isClickBtn, isShowIfNotDone));
        }

        /// <summary>
        /// Waits the task's done-panel delay (0.1 s after a click, 0.5 s when loading), playing
        /// done effects first if already Done, then up to 5000 frames while answer voiceover or
        /// animation runs. The lesson's done check runs when the task is done or isShowIfNotDone is
        /// set, and congratulations are allowed, finalizing is forced or a result is loading.
        /// </summary>
        private IEnumerator CheckDoneWithDelayIe(bool isResultLoading, bool isClickBtn, bool isShowIfNotDone)
        {
            if (currentTask == null)
                yield break;

            float delay = currentTask.donePanelShowDelay > 0 ? currentTask.donePanelShowDelay : currentTask.donePanelShowDelayDef;
            if (isClickBtn)
                delay = donePanelShowShortDelay;

            if (CurrStatus == TaskResult.Status.Done)
            {
                DoEffectsOnDoneTask(isResultLoading);
            }

            yield return new WaitForSeconds(isResultLoading ? 0.5f : delay);

            for (int i = 0; isAnswerVoiceoverPlaying || isAnswerAnimationPlaying; i++)
            {//wait for voiceover and animation
                yield return null;
                if (i >= 5000)
                {
                    break; //prevent endless loop
                }
            }
            if (currStatus == TaskResult.Status.Done || isShowIfNotDone)
            {
                if (AppConfig.forceFinalizingTask || (!CurrentTask.noCongrats) || isResultLoading)
                {
                    CyvibexController._LessonNavigation.CheckDone(isResultLoading, this);
                }
                if (!isResultLoading)
                {
                    // The coroutine stays tracked for two more seconds after a live check.
                    yield return new WaitForSeconds(2);
                }
            }
            checkDoneWithDelayCo = null;
        }

        public void StopCheckDoneWithDelayCo()
        {
            if (checkDoneWithDelayCo != null)
            {
                StopCoroutine(checkDoneWithDelayCo);
                checkDoneWithDelayCo = null;
            }
        }

        /// <summary>
        /// Makes the current status count as the saved one, which InitBaseTaskUpdate uses to stop
        /// updates.
        /// </summary>
        public void SetResultStatus()
        {
            currStatusFromResult = currStatus;
        }

        protected bool forceHideDonePanelForOldNav;
        protected bool showDonePanelDelayedForOldNav;
        private bool isDoneButtonShown;

        /// <summary>
        /// Builds the done panel on the lesson scene, optionally with a reward, and hides the Bible
        /// panel and any hint box. The forward timer is set to the short delay after a failure and
        /// to 0 otherwise; hiding the panel resets the timer and, after a failure, unpauses the
        /// task.
        /// </summary>
        public void ShowDonePanel(bool isShowStarAnim = false, bool isFail = false, bool isShowReward = false)
        {
            DonePanel.Instance.InitPanelObj(CyvibexController._LessonScene.transform, this, new Vector2(0f, 0f), Color.clear, isFail);
            if (isShowReward)
            {
                DonePanel.Instance.ShowReward(!isFail);
            }

            DonePanel.Instance.SubscribeOnShownPanelEvent(OnDonePanelShown);
            DonePanel.Instance.SubscribeOnHiddenPanelEvent(() => {
                OnDonePanelHidden();
                if (TransitionScreen.isGameObject && NaviPanel.IsInstance && NaviPanel.Instance.IsPanelHidden)
                {
                    TransitionScreen.Instance.Hide(0.1f);
                }
                if (isFail)
                {
                    SetPause(false); // Hide stopped ShowRewardAndDonePanel, which unpauses the task after the Oops panel
                }

                frwButtonTScript.SetCircleTimer(0,!isFail);
            });


            DonePanel.Instance.ShowPanel(0.5f);

            if (BibleHintPanel.IsInstance && !BibleHintPanel.Instance.IsPanelHidden)
            {
                BibleHintPanel.Instance.HidePanel(0.5f);
            }

            if (taskMessageBox != null && taskMessageBox.IsShown)
            {
                taskMessageBox.HideInstance();
            }

            int timerValue = isFail ? DELAY_TILL_FWD_SHORT : 0;
            frwButtonTScript.SetCircleTimer(timerValue, !isFail);
        }

        /// <summary>
        /// The hand points to the forward button after 1 s the first time in a session, 4 s the
        /// second time and 9 s afterwards; 0.5 s in auto test and at once in movie mode.
        /// </summary>
        protected void OnDonePanelShown()
        {
           float delay = CyvibexController.handShownOnDoneCount == 0 ? 1 : (CyvibexController.handShownOnDoneCount == 1 ? 4 : 9);
           CyvibexController.handShownOnDoneCount++;
           if (Settings.AutoTest || CyvibexController.IsMovieMode)
           {
               delay = Settings.AutoTest ? 0.5f : 0;
           }
            CyvibexController._LessonNavigation.AnimHelperToFwd(delay, false);

            if(DoneBar.IsInstance)
            {
                DoneBar.Instance.Hide();
            }
        }

        protected virtual void OnDonePanelHidden()
        {
            
        }

        /// <summary>
        /// When the navigation panel closes on a done task, the done panel is shown again unless it
        /// is already up or the task forbids it; a task with a hidden Bible icon also hides the
        /// Bible panel.
        /// </summary>
        protected void OnNaviPanelHidden()
        {
            if (CurrStatus == TaskResult.Status.Done)
            {
                if (!DonePanel.IsInstance || !DonePanel.Instance.IsPanelShown)
                {
                    if (!CurrentTask.notShowDonePanelIfDone)
                    {
                        ShowDonePanel();
                    }
                }
            }
            if (currentTask != null && currentTask.hidenBiblePanelIcon && BibleHintPanel.IsInstance)
            {
                BibleHintPanel.Instance.EnableBibleIcon(false);
                if (!BibleHintPanel.Instance.IsPanelHidden)
                {
                    BibleHintPanel.Instance.HidePanel(0.2f);
                }
            }
        }

        /// <summary>
        /// The setter scales the value by AnswCountCoef, rounds it with Mathf.CeilToInt and caps it
        /// at AnswerStarsCount; it needs currentTask to be set.
        /// </summary>
        public int SelectedAnswCount
        {
            get
            {
                return selectedAnswCount;
            }
            set
            {
                selectedAnswCount = Mathf.CeilToInt(value / currentTask.AnswCountCoef);
                if (selectedAnswCount > currentTask.AnswerStarsCount)
                {
                    selectedAnswCount = currentTask.AnswerStarsCount;
                }
            }
        }

        /// <summary>
        /// While the done button is showing, the idle hints stop; its counts are refreshed when it
        /// starts showing after being hidden.
        /// </summary>
        private void OnChangeStateOfDoneButton(DraggingHandler.StateOfShow state)
        {
            if (state == DraggingHandler.StateOfShow.Shown || state == DraggingHandler.StateOfShow.Showing)
            {
                StopHintHelper();
                if (state == DraggingHandler.StateOfShow.Showing && !isDoneButtonShown && CyvibexController._DoneButton != null)
                {
                    CyvibexController._DoneButton.SetAnswerCount(currentTask.AnswerStarsCount, SelectedAnswCount, minAnswerCount, true);
                }
                isDoneButtonShown = true;
            }
            else
            {
                isDoneButtonShown = false;
            }
        }

        /// <summary>
        /// The subclass hook runs first, then the done button shows the updated selection.
        /// </summary>
        private void OnDoneButtonEvent(bool isDone)
        {
            OnDoneButtonClick(isDone);
            if (CyvibexController._DoneButton != null)
            {
                CyvibexController._DoneButton.SetAnswerSelected(SelectedAnswCount, minAnswerCount, isCorrectAllAnswers || currentTask.isAnswersItemAlwaysCorrect);
            }
        }

        protected virtual void OnDoneButtonClick(bool isDone)
        {
        }

        public virtual void OnClickCheckMarkBtn()
        {
        }


        /// <summary>
        /// Finishes hint button tweens, stops the hand only if it is a hint hand, and restarts the
        /// idle timers.
        /// </summary>
        protected void StopHintHelper()
        {
            if (hintButtonTrf != null)
                hintButtonTrf.DOComplete();

            if (HandHelper.Instance.isHintHelper)
            {
                HandHelper.AnimHelperStop();
                HandHelper.Instance.isHintHelper = false;
            }

            ResetTimers();

            isHintButtonPingPong = false;
        }

        /// <summary>
        /// Arms the hand at its start position; UpdateHelper shows it on the next update. A pending
        /// start hint is cancelled so both do not appear together.
        /// </summary>
        public virtual void ShowHelper(bool isHint=false)
        {
            if (CyvibexController.IsDisableHandHelper)
            {
                return;
            }

            if (HandHelper.isGameObject != null)
            {
                HandHelper.Instance.Init(new Vector3(hangHelperFinishPosition.x, hangHelperFinishPosition.y, CyvibexController.handPosZ), Quaternion.identity);
            }

            ResetTimers();
            bActivateHelper = true;
            isHelperAnimated = false;
            isAnswerGiven = false;
            isHandHint = isHint;
            StopShowHintWithDelay();
        }

        public virtual void SaveResult()
        {
        }

        /// <summary>
        /// Set by BeforeLeavingTask; RunTaskSafe refuses to start after that.
        /// </summary>
        private bool isLeavingTask;
        public virtual void BeforeLeavingTask()
        {
            isLeavingTask = true;
        }

        /// <summary>
        /// Needs a result, the lesson scene and a task. A Done task adds its score to the total and
        /// unlocks achievements; the extra score is flushed once. Progress is selected answers over
        /// stars, for example 2 of 3 gives 66, or 100 or 0 from the status without stars, and the
        /// first saved task hash is kept for later change checks.
        /// </summary>
        public virtual void SaveCurrentResult(TaskResult newResult)
        {
            if (newResult == null)
                return;

            if (CyvibexController._LessonScene == null)
                return;

            if (currentTask == null)
                return;


            if (CurrStatus == TaskResult.Status.Done)
            {
                CyvibexController._LessonScene.SaveTaskScoreToTotal(currentTask);
            }
           
            if (TaskAdditionalScoreForGlobal != 0)
            {
                Dbg.LogDebug(" === SaveCurrentResult()  totalAdditionalScore + TaskAdditionalScoreForGlobal = " + Scores.TotalAdditionalScores + " + " + TaskAdditionalScoreForGlobal + " = " + (Scores.TotalAdditionalScores + TaskAdditionalScoreForGlobal), Color.cyan);
                Scores.currLangScores.CurrentLangTotalAdditionalScore += TaskAdditionalScoreForGlobal;
                TaskAdditionalScoreForGlobal = 0;
            }

            newResult.lesson = CyvibexController._LessonScene.lesson;
            newResult.a_score = TaskAdditionalScore;
            newResult.status = CurrStatus;
            newResult.selectedAnswCount = SelectedAnswCount;
            if (newResult.taskProgressPc==0)
            {
                if (currentTask.AnswerStarsCount > 0)
                {
                    newResult.taskProgressPc = (int) ((newResult.selectedAnswCount / (float)currentTask.AnswerStarsCount) * 100);
                    if (newResult.taskProgressPc>100) newResult.taskProgressPc = 100;
                }
                else
                {
                    newResult.taskProgressPc = CurrStatus == TaskResult.Status.Done ? 100 : 0;
                }
                
            }
            TaskResult prevTaskResult = LessonResult.GetTaskResult(currentTask);
            if (prevTaskResult!= null)
            {
                newResult.selectedThumbStarsCount = prevTaskResult.selectedThumbStarsCount;
            }

            if (prevTaskResult == null || string.IsNullOrEmpty(prevTaskResult.taskJsonHash))
            {
                newResult.taskJsonHash = currentTask.jsonHash;
            }
            else if (!string.IsNullOrEmpty(prevTaskResult.taskJsonHash))
            {
                newResult.taskJsonHash = prevTaskResult.taskJsonHash; //do not change hash
            }

            LessonResult.AddTaskResult(currentTask, newResult);
            if (CurrStatus == TaskResult.Status.Done)
            {
                PlayGamesScript.SetAchivements();
            }
        }

        /// <summary>
        /// Besides the flag and pause effects, pausing stops a playing task voiceover and the
        /// forward timer; unpausing resumes only a voiceover this method paused. In preview mode
        /// only the flag and effects change.
        /// </summary>
        public virtual void SetPause(bool value)
        {
            _pause = value;
            DoPauseEffects(value);

            if (!PreviewMode)
            {
                if (value == true) // Поставить на паузу или снять с паузы
                {
                    if (CyvibexController.voiceOverAudio != null && CyvibexController.voiceOverAudio.IsPlaying())
                    {
                        CyvibexController.voiceOverAudio.PauseAudio();
                        isTaskVoiceoverPausing = true;
                    }

                    if (frwButtonTScript != null)
                    {
                        frwButtonTScript.timPaused = true;
                    }
                }
                else
                {

                    if (CyvibexController.voiceOverAudio != null && isTaskVoiceoverPausing && CyvibexController.voiceOverAudio.IsPausing())
                    {
                        CyvibexController.voiceOverAudio.UnPauseAudio();
                        isTaskVoiceoverPausing = false;
                    }

                    if (frwButtonTScript != null)
                    {
                        frwButtonTScript.timPaused = false;
                    }
                }
            }
        }

        public virtual bool NextSlide()
        {
            return false;
        }

        public virtual bool PrevSlide()
        {
            return false;
        }

        public int GetDefTimeTask()
        {
            return DELAY_TILL_DEFAULT_TASK;
        }

        protected void LoadTaskAreas(TaskAreas callback)
        {
            StartCoroutine(CoLoadTaskAreas(callback));
        }

        /// <summary>
        /// Waits a frame when paused and up to 30 s for a background image, fills in default areas
        /// when the task has none, converts heights from screen percent to units and loads area
        /// images; null paths stand for areas without an image. CreateTaskAreas and the callback
        /// run when the textures arrive.
        /// </summary>
        private IEnumerator CoLoadTaskAreas(TaskAreas callback)
        {
            BoxCollider bgdCollider = null;

            if (currentTask.backgroundImage != null)
            {
                if (_pause)
                {
                    yield return null;
                }

                if (BackgroundImageScript.isGameObject != null)
                {
                    float timerLimit = 30f;
                    float elapsedTime = 0f;

                    while (!BackgroundImageScript.Instance.isBgTextureLoaded)
                    {
                        elapsedTime += Time.deltaTime;
                        if (elapsedTime >= timerLimit)
                        {
                            break;
                        }
                        yield return null;
                    }
                }
            }

            if (currentTask.areas == null || currentTask.areas.Length == 0)
            {
                //старый бэкэнд не присылает просто так Areas 
                 currentTask.areas = new Task.Area[currentTask.isAnimatedStory ? 2 : 3];
                 int i = 0;
                 currentTask.areas[i].name = "bubble";
                 currentTask.areas[i].areaType = Task.AreaType.Title;
                 currentTask.areas[i].rect.height = (currentTask.isAnimatedStory ? 1f / CyvibexController.safeAspect > 1.5f ? 16 : 8 : 14);
                 currentTask.areas[i].bgColor = currentTask.isAnimatedStory ? new Color(0.2f, 0.2f, 0.2f, 0.3f) : new Color(1f, 1f, 1f, 0.85f);
                 i = 1;
                 currentTask.areas[i].name = "work";
                 currentTask.areas[i].areaType = Task.AreaType.Work;
                 currentTask.areas[i].rect.height = 30;
                 currentTask.areas[i].bgColor = new Color(1f, 1f, 1f, 0f);

                if (!CurrentTask.isAnimatedStory)
                {
                    i = 2;
                    currentTask.areas[i].name = "work2";
                    currentTask.areas[i].areaType = Task.AreaType.Work;
                    currentTask.areas[i].rect.height = 30;
                    currentTask.areas[i].bgColor = new Color(1f, 1f, 1f, 0.1f);
                }
            }
            else if ((currentTask.areas.Length == 1) && (currentTask.areas[0].name == "bubble"))
            {
                // A lone title area gets a work area that fills up to 90 percent, so a 20 percent
                // title leaves 70 percent.
                Task.Area tmp = currentTask.areas[0];

                currentTask.areas = new Task.Area[2];
                currentTask.areas[0] = tmp;
                currentTask.areas[0].areaType = Task.AreaType.Title;
                currentTask.areas[1].name = "work";
                currentTask.areas[1].areaType = Task.AreaType.Work;
                currentTask.areas[1].rect.height = 90 - currentTask.areas[0].rect.height;
                currentTask.areas[1].bgColor = new Color(1f, 1f, 1f, 0f);
            }

            // Загрузить ресурсы
            int textureCount = currentTask.areas.Length;
            Task.Area[] areasData = new Task.Area[textureCount];

            
            string[] texturePaths = new string[textureCount];
            for (int i = 0; i < textureCount; i++)
            {
                areasData[i] = currentTask.areas[i];

                // Percent to units, so 14 percent of a 1000 high screen gives 140.
                areasData[i].rect.height = currentTask.areas[i].rect.height * CyvibexController.ScreenHeight / 100;
                // A font effect without its own color uses the inverse of the font color, for
                // example (1, 0.2, 0) becomes (0, 0.8, 1).
                if (areasData[i].itemsFontEffectType != "normal" && areasData[i].itemsFontEffectColor == Color.clear && areasData[i].fontColor != Color.clear)
                {
                    areasData[i].itemsFontEffectColor = new Color(1f - areasData[i].fontColor.r, 1f - areasData[i].fontColor.g, 1f - areasData[i].fontColor.b, 1f);
                }
                if (!string.IsNullOrEmpty(areasData[i].areaImagePath))
                {
                    texturePaths[i] = areasData[i].areaImagePath;
                }
            }

            Storage.GetTextures(texturePaths, (textures) =>
            {
                CreateTaskAreas(areasData, textures);
                callback(areasData, bgdCollider);
            });
        }

        public Vector2 AnswerAreaSize
        {
            get
            {
                return answerAreaSize;
            }
        }

        public AnswerItems AnswerItems
        {
            get
            {
                return answerItemsAreaScrt;
            }
        }

        /// <summary>
        /// Star row under the top bar, built once by CreateAnswerItem.
        /// </summary>
        public AnswerItems answerItemsAreaScrt;
        private Vector2 answerAreaSize;
        private bool wasSelectAnswerItemPoints;
        /// <summary>
        /// Nothing is built for system lessons or animated stories. The row is 98 percent of the
        /// screen wide and 3 percent high, created under the top bar with the star count and
        /// selection, and then the lesson progress is set.
        /// </summary>
        protected void CreateAnswerItem()
        {
            if (currentTask.lesson.isSystem)
                return;

			if (currentTask != null && currentTask.isAnimatedStory)
				return;

            answerAreaSize = new Vector2(CyvibexController.ScreenWidth * 0.98f, CyvibexController.ScreenHeight * 0.03f);
      
            if (answerItemsAreaScrt == null)
            {
                float workAreaHalfH = (CyvibexController.ScreenHeight / 2);
                float answerAreaHalfH = answerAreaSize.y / 2;

                Vector3 _pos = new Vector3(0, answerAreaSize.y - CyvibexController.padding * 0.7f, -1f);

                answerItemsAreaScrt = AnswerItems.CreateNewObj(ScorePanel.topbarObj.transform, answerAreaSize, _pos, true, screenType != ScreenType.task);
                minAnswerCount = currentTask != null ? currentTask.minAnswerCount : 0;

                int starsCount = currentTask != null ? currentTask.AnswerStarsCount : 0;

                answerItemsAreaScrt.SetAnswerCount(starsCount, minAnswerCount, currentTask.isAnswerItemsHidden);
                answerItemsAreaScrt.SetAnswerSelected(SelectedAnswCount, minAnswerCount, currentTask.isAnswersItemAlwaysCorrect || CurrStatus == TaskResult.Status.Done);

                wasSelectAnswerItemPoints = true;
                SetProgressOnStart();
            }

            // Only runs when the star row existed before this method created one.
            if (!wasSelectAnswerItemPoints && answerItemsAreaScrt != null && currentTask != null)
            {
                answerItemsAreaScrt.SetAnswerSelected(SelectedAnswCount, minAnswerCount, currentTask.isAnswersItemAlwaysCorrect || CurrStatus == TaskResult.Status.Done);
            }
        }

        /// <summary>
        /// The top bar progress gets one part per thumbnail task and the count of done tasks as
        /// progress.
        /// </summary>
        protected void SetProgressOnStart()
        {
            if (CyvibexController._LessonNavigation != null)
            {
                int[] thumbsTmp = CyvibexController._LessonNavigation.GetTasksListForThumnails();
                // for Topbar
                if (ScorePanel.lessonProgressInd != null)
                {
                    ScorePanel.lessonProgressInd.SetPartsCount = thumbsTmp.Length;
                }
                if (ScorePanel.lessonProgressInd != null)
                {
                    int doneTasks;
                    ScorePanel.lessonProgressInd.SetProgressInPart(CyvibexController._LessonScene.DoneTasksCount(out doneTasks), true);
                }
                // !for Topbar
            }
        }

        /// <summary>
        /// Reads the saved star count for tasks with stars and refreshes the row only when it
        /// changed or isDone is set; the initial previous value of -1 makes the first call refresh.
        /// </summary>
        public void RefreshAnwrItemsSelected(bool isDone)
        {
            itemSelectedCount = 0;
            TaskResult taskResult = null;
            if (currentTask != null)
            {
                taskResult = LessonResult.GetTaskResult(currentTask);

                if (currentTask.AnswerStarsCount > 0)
                {
                    if (taskResult != null)
                    {
                        itemSelectedCount = taskResult.selectedThumbStarsCount;
                    }
                }
            }

            if (itemSelectedCount != itemSelectedCountPrev || isDone)//только если количество (max) звезд/заданий/answers было перезагружено || isDone
            {
                itemSelectedCountPrev = itemSelectedCount;
                if (answerItemsAreaScrt != null)
                {
                    answerItemsAreaScrt.SetAnswerSelected(itemSelectedCount, currentTask.minAnswerCount, isDone);
                }
            }
        }
        private int itemSelectedCount;
        private int itemSelectedCountPrev = -1;

        public void SetAnswerCorrect(int correctAnswerCount)
        {
            if (AnswerItems != null)
            {
                // Passes -1 as the minimum, so only the correct count is shown.
                answerItemsAreaScrt.SetAnswerSelected(correctAnswerCount, -1, true);
            }

        }

        /// <summary>
        /// Top y of the first work area, set in CreateTaskAreas and used for the Bible panel
        /// height.
        /// </summary>
        private float _workAreaTopYpos;
        public float answerAreaHeight;


        /// <summary>
        /// Stacks the areas downward from just below the answer row, storing each top in rect.y. If
        /// the heights do not fit with the answer row, navigation bar and a quarter padding, the
        /// answer height is taken from a leading blank area or shared out, for example 13 over
        /// three areas takes about 4.33 from each. Title, blank and work areas are then built and
        /// area images fitted into them.
        /// </summary>
        protected void CreateTaskAreas(Task.Area[] areasData, Texture2D[] areaBgTextures)
        {
            Texture2D[] tmpTextures = new Texture2D[1];
            string[] tmpTextureNames = new string[1];

            // A 4 x 4 white texture becomes a temporary sprite with a collider, destroyed after
            // the areas are built.
            tmpTextures[0] = new Texture2D(4, 4, TextureFormat.ARGB32, false);
            Color[] clr = new Color[16];
            for (int i = 0; i < clr.Length; i++)
            {
                clr[i] = Color.white;
            }
            tmpTextures[0].SetPixels(clr);

            tmpTextureNames[0] = "dummy";

            GameObject tmpCollider = SpriteCollectionUtils.CreateCollection(tmpTextures, tmpTextureNames, true, false);
            GameObject sprCollection = SpriteCollectionUtils.SetCreatedCollection(gameObject, "areaImageCollection");
            tk2dSlicedSprite backgroundSprite = tmpCollider.GetComponent<tk2dSlicedSprite>();
            backgroundSprite.CreateBoxCollider = true;
            tmpCollider.AddComponent<BoxCollider>();

            tmpCollider.transform.position = new Vector3(0, 0, 1000);
            int areasWithNoHeight = 0;
            float prc = 0f;

            for (int i = 0; i < areasData.Length; i++)
            {
                prc += areasData[i].rect.height;
                if (areasData[i].areaType == Task.AreaType.Blank)
                {
                    areasWithNoHeight++;
                }
            }
			bool isNeedDecreaseRectHeight = (prc + answerAreaHeight + CyvibexController.GetNaviBarHeight() + CyvibexController.padding / 4) > CyvibexController.ScreenHeight;//when work not fit
			float y = CyvibexController.ScreenHeight / 2 - answerAreaHeight;
            int work_areas = 0;
            float prc_check = 0f;
            float tmpAreaAdvancedHeight = 0;
            Transform areaImagesContainerTransform = null;
            if (isNeedDecreaseRectHeight && answerAreaHeight > 0 && areasData.Length > 1)
            {
                if (areasWithNoHeight > 0 && areasData[0].areaType == Task.AreaType.Blank)
                {
                    prc_check = areasData[0].rect.height - answerAreaHeight;
                    if (prc_check >= 0)
                    {
                        areasData[0].rect.height -= answerAreaHeight;
                    }
                    else
                    {
                        areasData[0].rect.height = 0;
                        tmpAreaAdvancedHeight = prc_check / (areasData.Length - 1);
                    }
                }
                else
                {
                    tmpAreaAdvancedHeight = answerAreaHeight / areasData.Length;
                }
                   
            }
            
            for (int i = 0; i < areasData.Length; i++)
            {
                bool hasAreaBgFile = !string.IsNullOrEmpty(areasData[i].areaImagePath) && areaBgTextures[i] != null;

                if (hasAreaBgFile)
                {
                    areaImagesContainerTransform = new GameObject("AreaImagesContainer").transform;
                }
                Color bgColor = hasAreaBgFile == false ? areasData[i].bgColor : new Color();
                switch (areasData[i].areaType)
                {
                    //bubble area with monster
                    case Task.AreaType.Title:
                            // Title width is a percent of the screen or the full width; the text
                            // width leaves spacing on both sides and is converted back to percent
                            // for the area.
                            areasData[i].rect.height -= tmpAreaAdvancedHeight;
                            float areaH1 = areasData[i].rect.height / (CyvibexController.ScreenHeight / 100);

                            areasData[i].rect.width = areasData[i].areaWidth > 0 ?
                                areasData[i].areaWidth * (CyvibexController.ScreenWidth / 100) : CyvibexController.ScreenWidth;

                            float areaW1 = areasData[i].rect.width - 2 * areasData[i].itemsSpacing.x;
                            areaW1 /= (CyvibexController.ScreenWidth / 100);
                            Color selectedColor = areasData[i].selectedItemsFontColor == default(Color) ? Utils.ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Yellow] : areasData[i].selectedItemsFontColor;
                            string imgPath = areasData[i].bgShape == "round" ? "Textures/white_bubble" : "Textures/primitiv_9s_white";
                            Color borderColor = new Color(0f, 0f, 0f, 0.15f);
                        // Animated stories in ordinary lessons use the square bubble, white text
                        // unless set, and the default dark border.
                        if (CurrentTask.isAnimatedStory && !CyvibexController._LessonScene.lesson.isSystem)
                        {
                            imgPath = "Textures/primitiv_9s_white";
                            if (areasData[i].fontColor == default(Color))
                            {
                                areasData[i].fontColor = Color.white;
                            }
                            borderColor = CyvibexController.defaultBlackColor;
                        }

                            Rect bubbleAreaRect;
                            oHeaderArea= TaskUtils.CreateAreaUI("bubbleArea ", this.gameObject, y, areaH1, areaW1, out bubbleAreaRect, -50);//prefArea
                            if (string.IsNullOrEmpty(sTitle))
                            {
                                sTitle = " ";
                            }
                            bubleAreaSize = new Vector2(bubbleAreaRect.width, bubbleAreaRect.height);
                            
                            GameObject bubble = TaskUtils.CreateBubble(sTitle, bubleAreaSize, "BubbleUI", oHeaderArea.transform, -10, false, 
                                                   0, 0, new Vector4(CyvibexController.GetPadding(), CyvibexController.GetPadding(), CyvibexController.GetPadding(), CyvibexController.GetPadding() / 3), 
                                                   areasData[i].fontColor, selectedColor, imgPath, 
                                                   bgColor, borderColor, false, TaskUtils.Anchor.UpperCenter);
                            bubble.GetComponent<Canvas>().overrideSorting = true;
                            areasData[i].rect.y = y;
                            y -= bubbleAreaRect.height;
                            areasData[i].oArea = oHeaderArea;
                            titleBubbleScript = bubble.GetComponent<BubbleUI_Script>();
                            break;
                    case Task.AreaType.Blank:
                        // Blank areas without height get no object.
                        if (areasData[i].rect.height > 0)
                        {
                            areasData[i].rect.height -= tmpAreaAdvancedHeight;
                            float areaH = areasData[i].rect.height / (CyvibexController.ScreenHeight / 100);
                            Rect areaRect;
                            GameObject blankArea = TaskUtils.CreateAreaUI("blankArea ", this.gameObject, y, areaH, 100, out areaRect);//prefArea
                            areasData[i].rect.y = y;
                            y -= areaRect.height;
                            areasData[i].oArea = blankArea;
                        }
                        break;
                    case Task.AreaType.Work:
                        if (work_areas >= 0)
                        {
                            // The first work area is named "work", the next "work2" and so on; the
                            // first also sets oWorkArea and _workAreaTopYpos, the second
                            // oWorkArea2.
                            string tmpStr = work_areas > 0 ? (1 + work_areas).ToString() : "";

                            areasData[i].rect.height -= tmpAreaAdvancedHeight;
                            float areaH = areasData[i].rect.height / (CyvibexController.ScreenHeight / 100);

                            areasData[i].rect.width = areasData[i].areaWidth > 0 ? 
                                areasData[i].areaWidth * (CyvibexController.ScreenWidth / 100) : CyvibexController.ScreenWidth;

                            float areaW = areasData[i].rect.width / (CyvibexController.ScreenWidth / 100);
                            GameObject workArea = null;
                            // Areas with an image file get a UI area; the others get a tinted
                            // sprite area.
                            if (hasAreaBgFile)
                            {
                                Rect areaRect;
                                workArea = TaskUtils.CreateAreaUI("workArea" + tmpStr, this.gameObject, y, areaH, 100, out areaRect);//sprite
                            }
                            else
                            {
                                workArea = CreateSunSpriteArea("workArea" + tmpStr, areasData[i], y, bgColor);
                            }
                            Vector3 pos = workArea.transform.localPosition;
                            pos.z = -10;
                            workArea.transform.localPosition = pos;
                            areasData[i].oArea = workArea;
                            areasData[i].name = "work" + tmpStr;
                            if (oWorkArea == null)
                            {
                                _workAreaTopYpos = y;
                                oWorkArea = workArea;
                            }
                            else if (oWorkArea != null && oWorkArea2 == null)
                            {
                                oWorkArea2 = workArea;
                            }
                        }
                        else
                        {
                            areasData[i].rect.height -= tmpAreaAdvancedHeight;
                            float areaH = areasData[i].rect.height / (CyvibexController.ScreenHeight / 100);
                            Rect areaRect;
                            GameObject blankArea = TaskUtils.CreateAreaUI("blankArea ", this.gameObject, y, areaH, 100, out areaRect);//prefArea
                            areasData[i].oArea = blankArea;                            
                        }
                        areasData[i].rect.y = y;
                        y -= areasData[i].rect.height;
                        work_areas++;
                        break;
                }
                if (!string.IsNullOrEmpty(areasData[i].areaImagePath) && areaBgTextures[i] != null)
                {
                    areaImagesContainerTransform.SetParent(areasData[i].oArea.transform);
                    areaImagesContainerTransform.transform.localPosition = new Vector3(0, 0, 0f);

                    // Раскадровать изображение в заданной области
                    Vector3 boxSize = areasData[i].oArea.GetComponent<BoxCollider>().size;
                    Vector2 fullTextureSize;

                    // Height fit scales by height, Width by width, Stretch fills the box, and the
                    // default only shrinks: a 400 x 300 image in a 200 x 300 box keeps scale 1 for
                    // height and then 0.5 for width, giving 200 x 150.
                    switch (CyvibexController.GetFitFromString(areasData[i].areaImageFit))
                    {
                        case CyvibexController.Fit.Height:
                            ///Stretch according to height
                            float scaleX1 = boxSize.y / areaBgTextures[i].height;
                            fullTextureSize = new Vector2(areaBgTextures[i].width, areaBgTextures[i].height) * scaleX1;
                            break;
                        case CyvibexController.Fit.Stretch:
                            ///Unkeep original image proportions
                            fullTextureSize = new Vector2(boxSize.x, boxSize.y); ;
                            break;
                        case CyvibexController.Fit.Width:
                            ///Stretch according to width
                            float scaleY2 = boxSize.x / areaBgTextures[i].width;
                            fullTextureSize = new Vector2(areaBgTextures[i].width, areaBgTextures[i].height) * scaleY2;
                            break;
                        default:
                            ///Keep original image proportions
                            float scale = 1;
                            if (areaBgTextures[i].height > boxSize.y)
                            {
                                scale = boxSize.y / areaBgTextures[i].height;
                            }

                            if (areaBgTextures[i].width * scale > boxSize.x)
                            {
                                scale = boxSize.x / areaBgTextures[i].width;
                            }

                            fullTextureSize = new Vector2(areaBgTextures[i].width, areaBgTextures[i].height) * scale;
                            break;
                    }

                    areasData[i].areaImage = Cyvibex.Utils.SunSprite.CreateSpriteFromTexture("Area" + i + "_BgImage", areasData[i].oArea.transform, fullTextureSize, areaBgTextures[i]);
                    areasData[i].areaImage.Color = areasData[i].bgColor == default(Color) ? Color.white : areasData[i].bgColor;
                    Vector2 pos = TaskUtils.PositionFromAnchor(areasData[i].areaImageAnchor, boxSize, fullTextureSize);

                    areasData[i].areaImage.transform.localPosition = new Vector3(pos.x, pos.y, 0f);
                    ///Put image inside target component
                    areasData[i].areaImage.transform.SetParent(areaImagesContainerTransform);
                    Vector3 pos2 = areasData[i].areaImage.transform.position;
                    // Each area's image gets its own depth, from -1 down in steps of 0.1.
                    pos2.z = -1 - i * 0.1f;
                    areasData[i].areaImage.transform.position = pos2;
                }
            }

            //Удаляем временный спрайт для обсчета размеров ареалов
            Destroy(tmpCollider);

            // Logs a developer warning when no work area was built.
            if (oWorkArea == null)
            {
                Dbg.LogDevWarning("Need set work area on backend !!!", "missing work area", "TaskScript.CreateTaskAreas", false);
            }
        }

        /// <summary>
        /// Builds a tinted sprite of the area size and positions it so its top edge lies at
        /// yOffset.
        /// </summary>
        private GameObject CreateSunSpriteArea(string areaName, Task.Area areaData, float yOffset = 0, Color spriteColor = new Color())
        {
            Cyvibex.Utils.SunSprite sunScriptComponent = Cyvibex.Utils.SunSprite.CreateSpriteFromCollection(areaName, transform, areaData.rect.size, "ButtonIconCollection", "square16x16", true);
            sunScriptComponent.Color = spriteColor;
            GameObject workArea = sunScriptComponent.gameObject;
            workArea.transform.localPosition = new Vector3(0, yOffset - areaData.rect.size.y / 2, -1f);

            workArea.AddComponent<ItemAnim>();

            return workArea;
        }

        /// <summary>
        /// Showing the indicator also pauses the task.
        /// </summary>
        protected void ShowLoadingIndicator()
        {
            CyvibexController.ShowLoadingIndicator();
            SetPause(true);
        }

        /// <summary>
        /// Hiding the indicator also sets the pause flag, false by default, so this call unpauses
        /// the task unless told otherwise.
        /// </summary>
        protected void HideLoadingIndicator(bool isPause=false)
        {
            CyvibexController.HideLoadingIndicator();
            SetPause(isPause);
        }

        /// <summary>
        /// Finds the voiceover segment that holds the time, splits it evenly per character and
        /// stores the character index; a word of two characters spanning 1.0 to 1.4 s gives 0.2 s
        /// each, so 1.25 s is character 1. A mouth animation name is returned only when it differs
        /// from the previous one and is not "-"; every path without a return clears the previous
        /// name and returns an empty string.
        /// </summary>
        public string GetVoiceOverWordsAnim(float time)
        {
            for (int i = 0; i < CurrentTask.voiceoverTsDatas.Length; i++)
            {
                var dta = CurrentTask.voiceoverTsDatas[i];
                if (time >= dta.startTime && time <= dta.endTime)
                {
                    float wordTimeDur = (dta.endTime - dta.startTime) / dta.word.Length;
                    for (int j = 0; j < dta.word.Length; j++)
                    {
                        var tmpEndTime = dta.startTime + (wordTimeDur * (j + 1));
                        var tmpBegTime = dta.startTime + (wordTimeDur * j);
                        if (time >= tmpBegTime && time < tmpEndTime)
                        {
                            CurrentTask.voiceoverTsDatas[i].curCharIdx = j;
                            string possibleAnimName = GetSpeakAnim(dta.word[j]);
                            if (!string.IsNullOrEmpty(possibleAnimName) &&
                                possibleAnimName != animNamePrev)
                            {
                                animNamePrev = possibleAnimName;
                                if (possibleAnimName != "-")
                                {
                                    return possibleAnimName;
                                }
                            }
                        }
                    }
                }
            }

            animNamePrev = "";
            return "";
        }

        /// <summary>
        /// Checks the localized A, O and Z character lists in that order; the first match wins and
        /// no match gives "-".
        /// </summary>
        private string GetSpeakAnim(char speakCh)
        {
            string animName = "-";

            string tmpTr = Localization.Translate("speak_a_str");
            if (Localization.Translate("speak_a_str").IndexOf(speakCh) > -1)
            {
                animName = "speakA";
            }
            else if (Localization.Translate("speak_o_str").IndexOf(speakCh) > -1)
            {
                animName = "speakO";
            }
            else if (Localization.Translate("speak_z_str").IndexOf(speakCh) > -1)
            {
                animName = "speakZ";
            }

            return animName;
        }

        /// <summary>
        /// Checkbox for the background music flag, 95 percent of the screen wide, placed lower in
        /// the music scene; its state comes from the saved flag.
        /// </summary>
        protected void CreateBgMusicCheckBox(bool isMusicScene = false)
        {
            Vector2 size = new Vector2(CyvibexController.ScreenWidth * 0.95f, 45);
            CheckBoxWithLabel box = CheckBoxWithLabel.CreateObj("CheckBoxWithLabel", transform, size, Localization.Translate("PlaySelectedMusic"), new Color());
            box.SubscribeToToggleCheck(OnToggleSomeCheckBox, CyvibexController.ForceBgMusicFlag);
            box.transform.localPosition = new Vector3(0f, -CyvibexController.padding * (isMusicScene ? 31.5f : 30), -CyvibexController.padding * 10);


            if (Settings.HasFlag(CyvibexController.ForceBgMusicFlag))
            {
                box.Check();
            }
            else
            {
                box.Uncheck();
            }
        }

        /// <summary>
        /// Only the background music flag is stored; other flags are ignored.
        /// </summary>
        protected void OnToggleSomeCheckBox(bool isCheck, string flag)
        {
            if (flag == CyvibexController.ForceBgMusicFlag)
            {
                Settings.SetFlag(flag, isCheck);
            }
        }
    }
}
