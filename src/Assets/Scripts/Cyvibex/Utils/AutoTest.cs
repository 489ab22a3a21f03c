/*
 * Drives an automated run through lessons and keeps, in static fields, the per-language and
 * per-test results that reports are built from. SwitchAutoTest turns the run on or off. Each
 * frame, Update watches the current task: when the task runs too long it counts a try for its
 * lesson, records unfinished tasks and, after tryCount tries, marks the task, lesson and language
 * as failed before moving on through ExitFromTaskOnFail. CheckToChangeLanguage is the step between
 * language passes: once every language has been tested it sends the final report and then stops,
 * waits, or starts a new test number. CreateReportData assembles every report, and GetFailedData
 * flattens the unfinished-task tables for it and for SendAnalytics.
 */
using UnityEngine;
using System.Collections;
using System;
using Cyvibex.Models;
using Cyvibex.Models.Results;
using System.Collections.Generic;
using Cyvibex.Common;
using Cyvibex.L10n;
using Cyvibex.Models.Tasks;
using Cyvibex.TaskScripts;
using Cyvibex.IO;

namespace Cyvibex.Utils
{
    public class AutoTest : CyvibexController
    {
        public static AutoTest instance;

        // Report
        public static Hashtable notDoneLessonAutoTestList = new Hashtable(), tryCountListOfAutoTest = new Hashtable();
        public static Hashtable languagesTested = new Hashtable();
        public static List<int> lessonsList = new List<int>();
        public static List<int> tasksList = new List<int>();
        public static List<string> langugesList = new List<string>();
        public static List<int> failedLessonsList = new List<int>(), failedTasksList = new List<int>();
        public static List<string> failedLanguagesList = new List<string>();
        public static long testStartTimeUnix;
        public static int testNumber = 0;
        /// <summary>
        /// CreateReportData pre-increments this, so the first report of a test gets number 0.
        /// </summary>
        public static int testEventNumber = -1; // starts from zero for report event
        public static float testStartTime, testEndTime;
        public static bool isInterupt = false;
        static bool isDebug = false;
        /// <summary>
        /// Tries per lesson before it counts as failed: 2 normally, or 1 when isDebug is set.
        /// </summary>
        public static int tryCount = isDebug ? 1 : 2;

        // General
        public bool isCheckOnNotDone;
        /// <summary>
        /// timeFromStartOfAutoTest is the stall timer that Update uses while the hand helper is
        /// idle.
        /// </summary>
        float timeOnTaskRun, timeFromStartOfAutoTest;
        public TaskScript currentTaskScrpt;
        Coroutine WaitSomeBeforeRestartAutoTestCo;
        public float timeSinceTaskStarted;

        public enum TestReportType
        {
            final,
            screenshot,
            part
        };

        public static bool IsInstance { get { return instance != null; } }

        public void ResetTimeFromStart()
        {
            timeFromStartOfAutoTest = 0;
        }
        
        /// <summary>
        /// Created lazily as a component on the main script's game object, so reading Instance adds
        /// the component if none exists yet.
        /// </summary>
        public static AutoTest Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = mainScript.gameObject.AddComponent<AutoTest>();
                }
                return instance;
            }
        }

        /// <summary>
        /// Enabling starts a fresh test number with empty per-language data. Disabling stops any
        /// pending restart wait, destroys the component and stores testEndTime, which freezes
        /// TestDuration.
        /// </summary>
        public static void SwitchAutoTest(bool enable)
        {
            if (enable)
            {
                Instance.enabled = true;
                Settings.AutoTest = true;
                isInterupt = false;
                ClearOnCurrLang();
                ResetTest();
                // 14 s leaves about one second before Update's 15-second stall check fires. When a
                // lesson is open, InitAutoTestInTask below sets the timer back to 0.
                Instance.timeFromStartOfAutoTest = 14f;
                NeverSleep.SetNeverSleep();
                langugesList.Add(Settings.Language);

                Lesson lesson = _LessonScene != null ? _LessonScene.lesson : null;
                if (lesson != null)
                {
                    TaskScript _taskScript = lesson.CurrentTaskScript;
                    // Called even when the lesson has no current task script, which leaves
                    // currentTaskScrpt null and so keeps Update idle.
                    Instance.InitAutoTestInTask(_taskScript);

                    if(_taskScript != null)
                    {
                        _taskScript.StartAutoTestByHelper();
                    }
                }
            }
            else
            {
                if (instance != null)
                {
                    if(instance.WaitSomeBeforeRestartAutoTestCo != null)
                    {
                        instance.StopCoroutine(instance.WaitSomeBeforeRestartAutoTestCo);
                    }

                    Destroy(instance);
                }

                instance = null;
                Settings.AutoTest = false;
                testEndTime = Main.AppTimeActive();
            }

            // Show message about autotest status
            soundControl.PlayNewAudioOnce(soundControl.bubbleApear);

            ScoreFly.Show(
                    objectsTrf,
                    "AUTO-TEST " + (enable ? "ON" : "OFF"),
                    new Vector3(0f, 0f, scoreFlyPosZ),
                    -1,
                    enable ? Color.green : Color.red,
                    true
                    );
        }

        /// <summary>
        /// Compares the number of entries in langugesList against the number of available language
        /// codes.
        /// </summary>
        public static bool isAllLangTested()
        {
            return langugesList.Count >= Localization.GetAvailableLangShortCodes().Length;
        }

        /// <summary>
        /// Starts a new language pass with empty per-language data, and adds the language to the
        /// tested list only once.
        /// </summary>
        public static void OnChangeLanguage()
        {
            ClearOnCurrLang();
            if(!langugesList.Contains(Cyvibex.Common.Settings.Language))
            {
                langugesList.Add(Cyvibex.Common.Settings.Language);
            }
        }

        /// <summary>
        /// Returns 0 before any test has started. While the auto-test runs it is the live elapsed
        /// active time; after it stops it is the span up to testEndTime.
        /// </summary>
        static float TestDuration
        {
            get
            {
                if (testStartTime == 0)
                {
                    return 0;
                }

                if (Settings.AutoTest)
                {
                    return (Main.AppTimeActive() - testStartTime);
                }
                else
                {
                    return (testEndTime - testStartTime);
                }
            }
        }

        /// <summary>
        /// True while the auto-test runs, at least one lesson has unfinished tasks, and some
        /// lesson's try count is still below tryCount. For example, a lesson tried once with
        /// tryCount 2 gives true.
        /// </summary>
        public bool CheckNotDoneLessons()
        {
            if (Settings.AutoTest)
            {
                if (notDoneLessonAutoTestList.Count > 0)
                {
                    foreach (DictionaryEntry item in tryCountListOfAutoTest)
                    {
                        if ((int)item.Value < tryCount)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Flattens notDoneLessonAutoTestList into ';'-joined strings in Hashtable enumeration
        /// order. Task types are de-duplicated and task ids are not. For example, {3:{12:"drag"},
        /// 7:{40:"drag", 41:"tap"}} gives types "drag;tap", LessonsTotal "2" and TasksTotal "3".
        /// </summary>
        static FailedTestData GetFailedData()
        {
            FailedTestData result;
            result = new FailedTestData();

            if (notDoneLessonAutoTestList.Count > 0)
            {
                var lessonsSeqList = new List<int>();
                var tasksSeqList = new List<int>();
                var taskTypesSeqList = new List<string>();

                foreach (DictionaryEntry lesson in notDoneLessonAutoTestList)
                {
                    lessonsSeqList.Add((int)lesson.Key);
                    foreach (DictionaryEntry task in (Hashtable)lesson.Value)
                    {
                        tasksSeqList.Add((int)task.Key);
                        string taskType = (string)task.Value;
                        if (!taskTypesSeqList.Contains(taskType))
                        {
                            taskTypesSeqList.Add(taskType);
                        }
                    }
                }

                result.LessonsSeq = notDoneLessonAutoTestList.Count > 0 ? string.Join<int>(";", lessonsSeqList) : string.Empty;
                result.TasksSeq = tasksSeqList.Count > 0 ? string.Join<int>(";", tasksSeqList) : string.Empty;
                result.TaskTypesSeq = taskTypesSeqList.Count > 0 ? string.Join(";", taskTypesSeqList) : string.Empty;
                result.LessonsTotal = notDoneLessonAutoTestList.Count.ToString();
                result.TasksTotal = tasksSeqList.Count.ToString();
            }
            else
            {
                // With nothing unfinished every field is an empty string, and SendAnalytics reads
                // an empty LessonsTotal as success.
                result.LessonsSeq = string.Empty;
                result.TasksSeq = string.Empty;
                result.TaskTypesSeq = string.Empty;
                result.LessonsTotal = string.Empty;
                result.TasksTotal = string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Returns true when the run should continue with another language, and that path always
        /// clears the per-language data first. It returns false when the test stops, or when a wait
        /// before restart is pending.
        /// </summary>
        public static bool CheckToChangeLanguage()
        {
            if(isAllLangTested() || isDebug)
            {
                // send report at first
                if (Instance.WaitSomeBeforeRestartAutoTestCo == null)
                {
                    SendCurrentAutoTestReport(true);

                    Dbg.LogDebug(
                       "AutoTest cycle end, test number = " + testNumber,
                        Color.green
                   );
                }

                if (!Settings.RestartAutotest)
                {
                    SwitchAutoTest(false);
                    return false;
                }

                // A test with failed lessons waits before restarting. A test without failures gets
                // a new test number at once.
                if (failedLessonsList.Count > 0 && IsInstance)
                {
                    if (Instance.WaitSomeBeforeRestartAutoTestCo == null)
                    {
                        Instance.WaitSomeBeforeRestartAutoTestCo = Instance.StartCoroutine(Instance.WaitSomeBeforeRestartAutoTestIe());
                    }

                    return false;
                }
                else
                {
                    ResetTest();
                }
            }

            ClearOnCurrLang();

            return true;
        }

        IEnumerator WaitSomeBeforeRestartAutoTestIe()
        {
            // Waits 15 s in debug mode, otherwise 60·60·24·30 = 2,592,000 s (30 days).
            yield return new WaitForSeconds(isDebug ? 15 : 60 * 60 * 24 * 30);

            if (Settings.RestartAutotest)
            {
                ResetTest();
            }

            // Clearing the handle lets CheckToChangeLanguage send the final report and start a new
            // wait on the next cycle.
            WaitSomeBeforeRestartAutoTestCo = null;
        }

        public static void SendCurrentAutoTestReport(bool isFinal = false)
        {
            // A zero duration means no test has started yet, so nothing is sent.
            if(TestDuration == 0)
            {
                return;
            }

            var reportData = CreateReportData(isFinal ? TestReportType.final : TestReportType.part);

            Account.Current.SendAutoTestReport(reportData);
        }

        /// <summary>
        /// The analytics event and the extended log are sent only when the number of tested lessons
        /// equals Lesson.PublishedCount. Failure fields are added only when GetFailedData finds
        /// unfinished tasks.
        /// </summary>
        public static void SendAnalytics()
        {
            int lessonsTotal = lessonsList.Count;
            // TimeSpan's "hh" is the hours part of the span, and the colons are escaped because
            // custom TimeSpan formats need literal characters escaped.
            string duration = System.TimeSpan.FromSeconds(TestDuration).ToString("hh\\:mm\\:ss");

            bool isSuccess = true;
            var eventProp = new Dictionary<string, object>
            {
                { "testDuration", TestDuration.ToString()},
                { "testedLessonsTotal", lessonsTotal.ToString()},
                { "testedTasksTotal", tasksList.Count.ToString()},
            };

            string logMsg = "  testDuration: " + duration
                + "  level = " + Settings.LevelOfDifficulty
                + "  testedLessonsTotal: " + lessonsTotal + "/" + Lesson.PublishedCount
                + "  testedTasksTotal: " + tasksList.Count;

            FailedTestData failedData = GetFailedData();

            if (!string.IsNullOrEmpty(failedData.LessonsTotal))
            {
                isSuccess = false;
                eventProp.Add("failedLessonsSeq", failedData.LessonsSeq);
                eventProp.Add("failedTasksSeq", failedData.TasksSeq);
                eventProp.Add("failedTaskTypesSeq", failedData.TaskTypesSeq);
                eventProp.Add("failedLessonsTotal", failedData.LessonsTotal);
                eventProp.Add("failedTasksTotal", failedData.TasksTotal);

                logMsg += $"  failedLessonsTotal: {failedData.LessonsTotal}" +
                    $"  failedLessonsSeq: {failedData.LessonsSeq}" +
                    $"  failedTasksTotal: {failedData.TasksTotal}" +
                    $"  failedTasksSeq: {failedData.TasksSeq}" +
                    $"  failedTaskTypesSeq: {failedData.TaskTypesSeq}";
            }

            string status = isSuccess ? "success" : "fail";
            eventProp.Add("status", status);
            logMsg = "Status: " + status + logMsg;

            if (lessonsTotal == Lesson.PublishedCount)
            {
                Main.SendEvent("AutoTestStat", eventProp);
                Logs.SendExtendedLog(isSuccess ? "TestSuccess" : "TestFailure", logMsg);
            }
        }

        /// <summary>
        /// Each call consumes one test event number, including calls made for screenshot reports.
        /// Lesson and task fields are added only while the instance has a current task script.
        /// </summary>
        static Dictionary<string, object> CreateReportData(TestReportType reportType)
        {
            var result = new Dictionary<string, object>
            {
                { "device_uid", SystemInfo.deviceUniqueIdentifier },
                { "platform", PlatformAPIs.PlatformName() },
                { "device_os", SystemInfo.operatingSystem },
                { "device_name", SystemInfo.deviceName },
                { "system_info", Consolation.Console.getInstance().GetSystemInfoStr() },
                { "app_version", Settings.APP_VERSION },
                { "bundle_version", Settings.BUILD_VERSION },
                { "bundle_id", Application.identifier },
                { "local_time", TimeUtils.EpochSeconds },
                { "level", Settings.LevelOfDifficulty },
                { "user_age", Settings.UserAge },
                { "language", Settings.Language },
                { "assets_resolution", Settings.BestResolution },
                { "test_start_time", testStartTimeUnix.ToString() },
                { "sec_since_test_start", TestDuration },
                { "test_no", testNumber },
                { "test_event_no", ++testEventNumber }
            };

            FailedTestData failedData = GetFailedData();

            TaskScript currScript = instance != null ? instance.currentTaskScrpt : null;
            if (currScript != null)
            {
                // Lesson
                result.Add("lesson_id", _LessonScene.lesson.number);
                result.Add("lesson_name", _LessonScene.lesson.title);
                result.Add("lesson_tag", Lesson.currentTag);

                // Task
                Task currTask = currScript.CurrentTask;
                if (currTask != null)
                {
                    result.Add("task_id", currTask.taskId);
                    result.Add("task_type", currTask.type);

                    TaskResult taskResult = LessonResult.GetTaskResult(currTask);
                    if(taskResult != null)
                    {
                        result.Add("task_result", taskResult.originalJsonString);
                    }

                    result.Add("task_status", currScript.CurrStatus);
                }

                // Checks whether the lesson number appears as text in the ';'-joined failed-lesson
                // string.
                bool lessonSuccessful = !failedData.LessonsSeq.Contains(_LessonScene.lesson.number.ToString());
                result.Add("lesson_successful", lessonSuccessful);
                result.Add("task_successful", currScript.CurrStatus == TaskResult.Status.Done);

                result.Add("user_interrupted", isInterupt);
                result.Add("task_test_duration", Main.AppTimeActive() - instance.timeSinceTaskStarted);
            }

            result.Add("message", "");

            if (reportType == TestReportType.screenshot)
            {
                // Only screenshot reports carry the recent log lines.
                result.Add("log", Consolation.Console.getInstance().GetLastLogLines(LogType.Log, 0, false));
            }

            result.Add("failed_tasks_total", failedTasksList.Count);
            result.Add("failed_lessons_total", failedLessonsList.Count);
            result.Add("failed_languages_total", failedLanguagesList.Count);
            result.Add("test_successful", failedLessonsList.Count == 0);
            // Sent as the string form of the bool, not as a bool.
            result.Add("final", reportType == TestReportType.final ? true.ToString() : false.ToString());

            result.Add("send_email_for_this_event", false);
            result.Add("send_email_for_this_test", true);

            Dbg.LogDebug(
                "failedLessonsTotal = " + failedLessonsList.Count + 
                "  failedTasksTotal = " + failedTasksList.Count + " reportType = " + reportType,
                Color.green
            );

            return result;
        }

        /// <summary>
        /// For example, lesson 4, task index 2, task id 31 and prefix "fail" give
        /// "&lt;deviceModel&gt;_L4_T2-31_fail.png". The report data is built now, before the delay.
        /// </summary>
        public void DoTaskScreenshot(string prefix, Models.Tasks.Task currentTask, float delay = 0, Action<bool> callback = null)
        {
            if (currentTask == null)
            {
                return;
            }

            string fileName = SystemInfo.deviceModel + "_L" + currentTask.lesson.number + "_T" + currentTask.lesson.GetCurrentTaskIndex() + "-" + currentTask.taskId + "_" + prefix + ".png";

            StartCoroutine(DoScreenshot(fileName, CreateReportData(TestReportType.screenshot), delay, callback));
        }

        /// <summary>
        /// Waiting for the end of the frame lets rendering finish before the screen is captured.
        /// Without a session key nothing is sent and the callback gets false.
        /// </summary>
        public static IEnumerator DoScreenshot(string fileName, Dictionary<string, object> reportData, float delay, Action<bool> callback = null)
        {
            yield return new WaitForSeconds(delay);
            yield return new WaitForEndOfFrame();

            byte[] bytes = TextureUtils.GetScreenshot().EncodeToPNG();
            var acc = Account.Current;
            if (!string.IsNullOrEmpty(acc.SessionKey))
            {
                reportData.Add("screenshot", bytes);
                acc.SendAutoTestReport(reportData, fileName, callback);
            }
            else
            {
                callback?.Invoke(false);
            }
        }

        /// <summary>
        /// Clears only the data of the current language pass. The failure lists and the test
        /// counters survive until ResetTest.
        /// </summary>
        static void ClearOnCurrLang()
        {
            notDoneLessonAutoTestList.Clear();
            tryCountListOfAutoTest.Clear();
            lessonsList.Clear();
            tasksList.Clear();
        }

        /// <summary>
        /// Starts a new test: clears the failure and language lists, restarts both clocks, sets the
        /// event counter back to -1 and increments testNumber.
        /// </summary>
        public static void ResetTest()
        {
            failedLessonsList.Clear();
            failedTasksList.Clear();
            failedLanguagesList.Clear();
            langugesList.Clear();
            testStartTimeUnix = TimeUtils.EpochSeconds;
            testStartTime = Main.AppTimeActive();
            testEventNumber = -1;
            testNumber++;
        }

        /// <summary>
        /// Must be called for each new task: it re-arms the timeout check in Update and restarts
        /// both the task timer and the stall timer.
        /// </summary>
        public void InitAutoTestInTask(TaskScript taskScript)
        {
            timeOnTaskRun = Time.realtimeSinceStartup;
            currentTaskScrpt = taskScript;
            isCheckOnNotDone = true;
            timeSinceTaskStarted = Main.AppTimeActive();
            timeFromStartOfAutoTest = 0;
        }

        void Update()
        {
            // Nothing is checked while no task is set, in movie mode, or while the dev panel is
            // open.
            if (isCheckOnNotDone && Settings.AutoTest && currentTaskScrpt != null && !IsMovieMode && !DevPanel.IsShown)
            {
                bool isDone = currentTaskScrpt.CurrStatus == TaskResult.Status.Done;

                // Protects against tasks that take too long to complete.
                if (Main.AppTimeActive() - timeSinceTaskStarted > (isDebug ? 40f : (Settings.AccelerateTest ? 120f : 180f)))
                {
                    timeOnTaskRun = Time.realtimeSinceStartup;

                    if (DialogM.isShown())
                    {
                        DialogM.Destroy();
                    }

                    if (_LessonNavigation != null)
                    {
                        // Disarms the timeout so it does not fire again every frame; it stays off
                        // until InitAutoTestInTask runs for the next task.
                        isCheckOnNotDone = false;

                        int taskIndex = _LessonScene.lesson.GetCurrentTaskIndex();
                        Models.Tasks.Task currentTask = _LessonScene.lesson.GetTaskByIndex(taskIndex);
                        if(currentTask != null)
                        {
                            int taskNum = currentTask.taskId;

                            if (!isDone)
                            {
                                // Counts one more try for the lesson. For example, a second
                                // timeout in lesson 5 raises its counter to 2, which reaches the
                                // default tryCount.
                                if (tryCountListOfAutoTest.Contains(_LessonScene.lesson.number))
                                {
                                    int tryCounter = (int)tryCountListOfAutoTest[_LessonScene.lesson.number] + 1;
                                    tryCountListOfAutoTest[_LessonScene.lesson.number] = tryCounter;
                                }
                                else
                                {
                                    tryCountListOfAutoTest.Add(_LessonScene.lesson.number, 1);
                                }

                                string taskType = currentTask.type;

                                if (!_LessonScene.notDoneTasksAutoTestList.Contains(taskNum))
                                {
                                    _LessonScene.notDoneTasksAutoTestList.Add(taskNum, taskType);
                                }

                                if (!notDoneLessonAutoTestList.Contains(_LessonScene.lesson.number))
                                {
                                    // Stores the lesson scene's own task table, so later additions
                                    // to it show up here as well.
                                    notDoneLessonAutoTestList.Add(_LessonScene.lesson.number, _LessonScene.notDoneTasksAutoTestList);
                                }
                                else
                                {
                                    notDoneLessonAutoTestList[_LessonScene.lesson.number] = _LessonScene.notDoneTasksAutoTestList;
                                }
                            }

                            HandHelper.AnimHelperStop();

                            int lessonNum = _LessonScene.lesson.number;
                            // The limit is checked even when the task is done, so a lesson that
                            // has already used up its tries still records this task as failed.
                            if (tryCountListOfAutoTest.Contains(lessonNum) && (int)tryCountListOfAutoTest[lessonNum] >= tryCount)
                            {
                                if (!failedTasksList.Contains(taskNum))
                                {
                                    failedTasksList.Add(taskNum);
                                }

                                if (!failedLessonsList.Contains(lessonNum))
                                {
                                    failedLessonsList.Add(lessonNum);
                                }

                                if (!failedLanguagesList.Contains(Settings.Language))
                                {
                                    failedLanguagesList.Add(Settings.Language);
                                }

                                if (Settings.SendFailedTasksScreens)
                                {
                                    DoTaskScreenshot("fail", currentTask, 0f,
                                        (isSend) =>
                                        {
                                            if (!isSend)
                                            {
                                                // If the screenshot could not be sent, one try is
                                                // given back, so the lesson gets another attempt
                                                // before the failure is reported again.
                                                int tryCounter = (int)tryCountListOfAutoTest[lessonNum] - 1;
                                                tryCountListOfAutoTest[lessonNum] = tryCounter;
                                            }

                                            ExitFromTaskOnFail();
                                        }
                                    );
                                }
                                else
                                {
                                    SendCurrentAutoTestReport();
                                    ExitFromTaskOnFail();
                                }
                            }
                            else
                            {
                                ExitFromTaskOnFail();
                            }
                        }
                    }
                }

                // Stall check: counts time only while the hand helper is in auto-test and not
                // animating. After 15 s (120 s in debug mode or for an animated story), the lesson
                // moves forward if the task is done, and otherwise the helper is restarted.
                if (!HandHelper.isAnimation && HandHelper.isInAutoTest)
                {
                    timeFromStartOfAutoTest += Time.deltaTime;
                    var scr = _LessonScene != null ? _LessonScene.GetCurrentTaskScript() : null;
                    var currTask = scr != null ? scr.CurrentTask : null;
                    if (timeFromStartOfAutoTest > (isDebug || (currTask != null && currTask.isAnimatedStory) ? 120f : 15f))  // Reset not responding scene
                    {
                        timeFromStartOfAutoTest = 0;

                        if (isDone)
                        {
                            _LessonNavigation.AnimHelperToFwd();
                            return;
                        }
                        else
                        {
                            currentTaskScrpt.StartAutoTestByHelper();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Goes home if a loading indicator is showing. Otherwise it steps forward through the
        /// result screen when one is shown, or goes to the next task directly.
        /// </summary>
        void ExitFromTaskOnFail()
        {
            if (mainScript.IsLoadingIndicatorActive())
            {
                _LessonNavigation.GoHome();
            }
            else
            {
                if (_LessonScene.ShowingResult())
                {
                    _LessonNavigation.AnimHelperToFwd();
                }
                else
                {
                    _LessonNavigation.GoForward();
                }
            }
        }
        
        /// <summary>
        /// All fields are strings, and every field is empty when no task was left unfinished.
        /// </summary>
        struct FailedTestData
        {
            public string LessonsSeq;
            public string TasksSeq;
            public string TaskTypesSeq;

            public string LessonsTotal;
            public string TasksTotal;
        }
    }
}
