/*
 * Runs the app's startup, lifetime and engagement logic from one scene controller. Awake registers
 * this instance in static slots and seeds the scene stack. The Start coroutine then loads feature,
 * language and text data, runs version migrations and first-run bookkeeping, and opens either
 * onboarding or the home screen, animating a loading bar along the way. Analytics counters and
 * lesson and task sequences live in static fields mirrored in PlayerPrefs; once startup has
 * finished, SendEvent merges base fields into every payload and resends Amplitude user properties
 * when they changed. Background and foreground transitions reschedule local notifications and
 * decide on welcome and engagement scenes, while lessons-json refreshes requested through
 * TryToUpdateLessonsJson run one at a time, with a per-language table marking downloads in flight.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using SimpleJSON;
using Cyvibex.Utils;
using Cyvibex.IO;
using AmplitudeSDK;
using Consolation;
using Cyvibex.TaskScripts;
using Cyvibex.Controllers;
using Cyvibex.Handlers;
using Firebase;
using Firebase.Extensions;

using Debug = UnityEngine.Debug;

using TaskUtils = Cyvibex.TaskScripts.Common.TaskUtils;

using Cyvibex.Common;
using Cyvibex.Scenes;
using Cyvibex.L10n;
using Cyvibex.TaskScripts.Common;
using static Cyvibex.Models.Account;
using Cyvibex.Models.Results;
using Cyvibex.Models.Tasks;

public class Main : AppStateController
{
	/// <summary>
	/// Shortest time, in seconds, the loading bar may take to travel a full 100 percent;
	/// setTargetProgressAndWait scales it by each step's share, so a 10-point step is given at
	/// least 0.07 s.
	/// </summary>
	private float minProgressAnimationTime = 0.7f;  // value in sec
	/// <summary>
	/// Last value pushed to LoadingProgress; starting at -1 makes the first Update during loading
	/// always set the bar, even when the value is 0.
	/// </summary>
	private float progressLast = -1;

	/// <summary>
	/// Read by PnPersonalizedMessage: while false, and diamonds plus the welcome reward reach 200,
	/// the music notification text replaces the progress-based one.
	/// </summary>
	public static bool userListeningMusic = false;
    
	/// <summary>
	/// Target lesson and task for a jump into a specific lesson; LoadHome_noClearScene zeroes both
	/// once home shows again, and LoadLesson copies the lesson number into Lesson.currentNumber for
	/// system lessons or when it is positive.
	/// </summary>
	[HideInInspector] public int jumpToLessonNo = 0;
	[HideInInspector] public int jumpToTaskId = 0;
	[HideInInspector] public ulong jumpTimestamp = 0;

	[HideInInspector] public Sprite settingDev;
	[HideInInspector] public Sprite settingSprite;

	/// <summary>
	/// isWizardShown mirrors the wizard_shown PlayerPrefs flag; isShowingWizard is set in Start
	/// when onboarding still has to run and is cleared by OnAccountSceneDone, which also persists
	/// the flag.
	/// </summary>
	private bool isWizardShown = false;
	private bool isShowingWizard = false;
	/// <summary>
	/// Set once per launch by UpdateAppLifecycleFlags from the stored app_version: an install when
	/// none is stored, an update when it differs. oldVersion keeps the stored string for migrations
	/// and the AppUpdated event.
	/// </summary>
	private bool isFreshAppUpdate = false;
	public bool isFreshAppInstall = false;
	private string oldVersion = null;
	/// <summary>
	/// Set true once level1.json for the current language has been confirmed by a download, whether
	/// it changed or not.
	/// </summary>
	[HideInInspector] public bool isLessonsJsonUpdated = false;
	/// <summary>
	/// When true, Start takes the onboarding path even if the wizard was completed before.
	/// </summary>
	private bool isWizardTest = false;

	/// <summary>
	/// Languages with a level1.json download in flight, each mapped to the timestamp used in its
	/// URL. An entry blocks duplicate requests, and a reply whose language was removed by
	/// CancelUpdateLessonsJson is discarded.
	/// </summary>
	private Hashtable updatingL1Table = new Hashtable();

	//  analytics

	private static bool didStart = false;
	/// <summary>
	/// The prev* fields snapshot the values last sent as Amplitude user properties, so
	/// UpdateUserProps(false) can tell whether anything changed.
	/// </summary>
	private static bool prevDevMode = false;

	/// <summary>
	/// Most recent lesson and task ids, attached to loadScene and app-state events and used to
	/// personalise notification texts.
	/// </summary>
	public static int lastActiveLesson = 0;
	public static int lastActiveTask = 0;
	public static int lastFinishedLesson = 0;

	/// <summary>
	/// -1 means not loaded yet: AppTimeSinceInstall reads the stored total of earlier sessions on
	/// its first call only, and prevAppTimeActive at -1 lets the first save happen once this
	/// session passes 4 seconds.
	/// </summary>
	private static float prevSessionsAppTimeActive = -1f;
	private static float prevAppTimeActive = -1f;

	/// <summary>
	/// Cumulative counts of distinct lessons, tasks and downloads per event kind, each mirrored in
	/// PlayerPrefs under prefix + event + total. RegisterTaskEvent refreshes them through ref, and
	/// UpdateTotalsForLessons reloads them all at startup.
	/// </summary>
	private static int totalLessonsStarted = 0;
	private static int totalLessonsFinished = 0;
	private static int totalLessonsDoneMost = 0;
	public static int totalLessonsDone = 0;
	private static int totalTasksStarted = 0;
	private static int totalTasksFinished = 0;
	public static int totalTasksDone = 0;
	private static int totalDownloadsStarted = 0;
	private static int totalDownloadsFinished = 0;
	private static int totalDownloadsDone = 0;
	/// <summary>
	/// Per task type, the number of distinct tasks of that type done; rebuilt from PlayerPrefs by
	/// RestoreTaskTypesTotals.
	/// </summary>
	public static Hashtable totalTaskTypeDone = new Hashtable();
	private static string prevSetLanguage = null;
	private static string prevAge = null;
	private static int prevDiff = 0;
	private static string prevABtest = null;
	/// <summary>
	/// Names of the visible scenes, bottom to top: a full scene replaces the whole stack and an
	/// overlay is pushed above it. Awake seeds it with init so lastActiveScene has a value before
	/// the first scene loads.
	/// </summary>
	private static Stack<string> scenesStack;

	private static string prevSequenceOfLessonsStarted = null;
	private static string prevSequenceOfLessonsFinished = null;
	private static string prevSequenceOfLessonsDone = null;
	private static string prevOneSignalUserId = null;

	private static int prevTotalDownloadsFinished = 0;

	/// <summary>
	/// PlayerPrefs key pieces: an entity prefix (task_, lesson_, dnld_), then an event (started_,
	/// finished_, done_, doneMost_), then a suffix (total, sequence, cnts, types). For example
	/// lesson_ + started_ + total gives lesson_started_total.
	/// </summary>
	private static string taskKey = "task_";
	private static string lessonKey = "lesson_";
	private static string downloadKey = "dnld_";
	private static string doneKey = "done_";
	private static string startedKey = "started_";
	private static string finishedKey = "finished_";
	private static string doneMostKey = "doneMost_";
	private static string totalKey = "total";
	private static string sequenceKey = "sequence";
	/// <summary>
	/// Sentinel passed by ref for counters that keep no sequence; RegisterTaskEvent compares
	/// against its value and then neither reads nor appends a sequence.
	/// </summary>
	private static string noSequence = "-";
	private static string countsKey = "cnts";
	private static string typesListKey = "types";

	/// <summary>
	/// Realtime stamps of the previous UpdateAppTime frame and of the last
	/// LastTimeRunningInForeground save. totalTimeSpentOnLessons sums foreground time while
	/// LessonScene is on top and feeds the engagement threshold in MaybeShowSystemScene.
	/// </summary>
	private float prevRealtimeTime = 0f;
	private float prevForegroundTimeStored = 0f;
	private float totalTimeSpentOnLessons = 0f;

	/// <summary>
	/// Top of the scene stack, or an empty string with a warning when the stack is empty.
	/// </summary>
	public static string lastActiveScene {
		get {
			if(scenesStack.Count < 1) {
				Debug.LogWarning("!!! sceneStack is empty!!!");
				return "";
			}
			return scenesStack.Peek();
		}
	}
	public static string lastActiveTaskType;
    
	/// <summary>
	/// Semicolon-separated lesson or task numbers in first-occurrence order, with a language:
	/// prefix whenever the language changes, for example en:12;13;ru:5;.
	/// </summary>
	private static string sequenceOfLessonsStarted = null;
	private static string sequenceOfLessonsFinished = null;
	private static string sequenceOfLessonsDoneMost = null;
	private static string sequenceOfLessonsDone = null;
	private static string sequenceOfTasksFinished = null;
	private static string sequenceOfTasksDone = null;
	private static string listOfTaskTypes = null;
	/// <summary>
	/// Background time accumulates from the deltas passed to OnApplicationStateChange; foreground
	/// time accumulates per frame in UpdateAppTime.
	/// </summary>
	public static float totalTimeSpentInBackground = 0f;
	public static float totalTimeSpentInForeground = 0f;

	/// <summary>
	/// Border sprite created once by SetFlavorFrame and kept across scenes, since CleanScene spares
	/// objects named BorderG4k.
	/// </summary>
	public static SunSprite borderSpr = null;
	// -----------------------------------
	private static Main mainScpt;
	/// <summary>
	/// Added in Start; loads lessons, tasks and system scenes from URL fragments such as
	/// #/en-us/level/96.
	/// </summary>
	public static DeepLinkCtrl deepLinkCtrl;
	private OneSignalHelper oneSignalHelper;
	private GameObject simpleTimerObj = null;

	/// <summary>
	/// Filled by UpdateLocalizableTexts with one entry per difficulty level, plus an ALL entry when
	/// the universal level is shown.
	/// </summary>
	public Settings.DifficultyLevel[] difficultyLevels;

	/// <summary>
	/// Returns the instance registered in Awake, or null before Awake has run.
	/// </summary>
	public static Main GetInstance()
	{
		return mainScpt;
	}

	/// <summary>
	/// Asks Firebase to check and fix its native dependencies. The continuation runs on the Unity
	/// main thread, and only when the status is Available does it go on to initialize chat and
	/// dynamic links; otherwise it logs the status.
	/// </summary>
	private void CheckFirebaseAvailability()
	{
		FirebaseApp.CheckAndFixDependenciesAsync().ContinueWithOnMainThread(task =>
		{
			var dependencyStatus = task.Result;
			if (dependencyStatus == Firebase.DependencyStatus.Available)
			{
				InitializeFirebase();
			}
			else
			{
				UnityEngine.Debug.LogError(
					"Could not resolve all Firebase dependencies: " + dependencyStatus);
			}
		});
	}

	private void InitializeFirebase()
	{
		CyvibexController.firebaseReady = true;
		DBChat.InitDBChat();

		PlatformAPIs.instance.InitDynamicLinks();

		// Dev builds also start the coroutine that waits for the server and localization.
		if(Settings.DevApp)
		{
			StartCoroutine(TryInitChat());
		}
	}

	/// <summary>
	/// Records the scene as the current one and, unless isHidden, logs loadScene with the last
	/// lesson, task and finished-lesson ids. A non-overlay scene clears the stack first, so calling
	/// it for Home and then for Dialog as an overlay leaves Home, Dialog with Dialog as
	/// lastActiveScene.
	/// </summary>
	public void SetSceneNameAndSendEvent(string scene, bool isOverlay = false, bool isHidden = false)
	{
		if(!isOverlay) { scenesStack.Clear(); }

		scenesStack.Push(scene);
		if(!isHidden) {
			string _event = "loadScene";
			Dictionary<string, object> _param = new Dictionary<string, object>() { { "scene", scene }, {"startLessonID", lastActiveLesson }, {"taskID", lastActiveTask }, {"taskType", lastActiveTaskType }, {"endLessonID", lastFinishedLesson } };
			SendEvent(_event, _param);
		}
	}

	/// <summary>
	/// Sends the full user-property set to Amplitude when all is true, or when any tracked value
	/// differs from the snapshot taken at the last send. SendEvent calls it with false before each
	/// logged event, so properties go out only when something changed.
	/// </summary>
	public static void UpdateUserProps(bool all = true)
	{
		float curTime = Time.realtimeSinceStartup;

		// Bucket and exposure are compared as one concatenated string, matching how the snapshot
		// is stored.
		if(all || Settings.DeveloperMode != prevDevMode ||
		  !Settings.Language.Equals(prevSetLanguage) ||
		  !Settings.UserAgeString.Equals(prevAge) ||
		  Settings.LevelOfDifficulty != prevDiff ||
		  !(ABTesting.abExpBucket + ABTesting.abExpExposure).Equals(prevABtest) ||
		  prevSequenceOfLessonsStarted != sequenceOfLessonsStarted ||
		   prevSequenceOfLessonsFinished != sequenceOfLessonsFinished ||
		   prevSequenceOfLessonsDone != sequenceOfLessonsDone	||
		   prevTotalDownloadsFinished != totalDownloadsFinished ||
		   Settings.OneSignalUserId != prevOneSignalUserId)
		{

			// Mixed string and numeric values; the aspect ratio is width over height, e.g. 1080 by
			// 1920 gives 0.5625.
			Dictionary<string, object> userProps = new Dictionary<string, object>()
			{
				{"appVersion", Settings.APP_VERSION},
				{"bundleVersion", Settings.BUILD_VERSION},
				{"devMode", Settings.DeveloperMode ? "true":"false"},
				{"devModeOrDebugApp", Settings.DevApp || Settings.DeveloperMode || Settings.AutoTest ? "true":"false"},
				{"bundleId", UnityEngine.Application.identifier},
				{"deviceUniqueId", UnityEngine.SystemInfo.deviceUniqueIdentifier},
				{"setLanguage", Settings.Language},
				{"osLanguage", PlatformAPIs.getLocale()},
				{"syslanguage", Localization.GetSystemLanguage()},
				{"userAge", Settings.UserAgeString},
				{"level", Settings.LevelOfDifficulty},
				{"assetsRes", Settings.BestResolution},
				{"gpuSpeed", Settings.minGpuSetPixelsDelay.ToString("f0")},
				{"gpuSpeedRead", Settings.minGpuReadPixelsDelay.ToString("f0")},
				{"screenWidth", Screen.width.ToString()},
				{"screenHeight", Screen.height.ToString()},
				{"screenAspectR", (((float)Screen.width)/ ((float)Screen.height)).ToString("f4")},
				{"screenDpi", Screen.dpi},
				{"totalLessonsStarted", totalLessonsStarted},
				{"totalLessonsFinished", totalLessonsFinished},
				{"totalLessonsDone", totalLessonsDone},
				{"totalLessonsDoneMost", totalLessonsDoneMost},
				{"totalTasksStarted", totalTasksStarted},
				{"totalTasksFinished", totalTasksFinished},
				{"totalTasksDone", totalTasksDone},
				{"totalDnldStarted", totalDownloadsStarted},
				{"totalDnldFinished", totalDownloadsFinished},
				{"totalDnldSucceeded", totalDownloadsDone},
				{"sequenceOfLessonsStarted", sequenceOfLessonsStarted},
				{"sequenceOfLessonsFinished", sequenceOfLessonsFinished},
				{"sequenceOfLessonsDone", sequenceOfLessonsDone},
				{"totalStars", Scores.TotalScores},
				{"totalDiamonds", Scores.TotalAdditionalScores}

			};
			// A/B fields are added only when a bucket is assigned, and the NewNav variant only
			// when set too; the codes and ids below are likewise left out when empty rather than
			// sent blank.
			if(!string.IsNullOrEmpty(ABTesting.abExpBucket))
			{
				userProps.Add("abExp_bucket", ABTesting.abExpBucket);
				userProps.Add("abExp_exposure", ABTesting.abExpExposure);

				if(!String.IsNullOrEmpty(ABTesting.abExpNewNav))
				{
					userProps.Add("abExp_NewNavEx", ABTesting.abExpNewNav);
				}
			}

			string activationCode = Settings.ActivationCode;
			if(!String.IsNullOrEmpty(activationCode))
			{
				userProps.Add("activationCode", activationCode);
			}

			string lastGiftCode = Settings.LastGiftCode;
			if(!String.IsNullOrEmpty(lastGiftCode))
			{
				userProps.Add("lastGiftCode", lastGiftCode);
			}

			string giftCodes = Settings.GiftCodes;
			if(!String.IsNullOrEmpty(giftCodes))
			{
				userProps.Add("giftCodes", giftCodes);
			}

			string oneSignalUserId = Settings.OneSignalUserId;
			if(!String.IsNullOrEmpty(oneSignalUserId))
			{
				userProps.Add("oneSignalUserId", oneSignalUserId);
			}

			string sessionKey = Settings.SessionKey;
			if(!String.IsNullOrEmpty(sessionKey))
			{
				userProps.Add("sessionKey", sessionKey);
			}

			Amplitude.Instance.setUserProperties(userProps);

			// The snapshot is taken only after a send, so skipped calls keep comparing against
			// what Amplitude last received.
			prevDevMode = Settings.DeveloperMode;
			prevSetLanguage = Settings.Language;
			prevAge = Settings.UserAgeString;
			prevDiff = Settings.LevelOfDifficulty;
			prevOneSignalUserId = Settings.OneSignalUserId;
			prevABtest = ABTesting.abExpBucket + ABTesting.abExpExposure;
			prevSequenceOfLessonsStarted = sequenceOfLessonsStarted;
			prevSequenceOfLessonsFinished = sequenceOfLessonsFinished;
			prevSequenceOfLessonsDone = sequenceOfLessonsDone;
			prevTotalDownloadsFinished = totalDownloadsFinished;
		}

	}

	/// <summary>
	/// Fixed UTC epoch shared by the minute and day counters; moving it would shift every stored
	/// day number, minute and cache stamp computed from it.
	/// </summary>
	private static DateTime epochStart() { return new DateTime(2017, 12, 17, 0, 0, 0, DateTimeKind.Utc); }
	/// <summary>
	/// Whole minutes and whole days since the epoch, truncated by the int cast; CurrentMinute also
	/// feeds the level1.json cache stamps.
	/// </summary>
	private static int CurrentMinute() { return (int)(DateTime.UtcNow - epochStart()).TotalMinutes; }
	private static int CurrentDay() { return (int)(DateTime.UtcNow - epochStart()).TotalDays; }

	/// <summary>
	/// Day number of the first launch, saved as a string under app_installed_day on the first call
	/// and read back afterwards; an unparsable stored value yields 0.
	/// </summary>
	private static int DayOfInstall() {
		string key = "app_installed_day";
		string val = PlayerPrefs.GetString(key);
		int daysSinceEpoch = 0;
		if(string.IsNullOrEmpty(val)) {
			daysSinceEpoch = CurrentDay();
			PlayerPrefs.SetString(key, daysSinceEpoch.ToString());
		} else {
			int.TryParse(val, out daysSinceEpoch);
		}
		return daysSinceEpoch;
	}

	/// <summary>
	/// Today's day number minus the install day, e.g. install day 2000 and today 2003 give 3; sent
	/// with every event.
	/// </summary>
	public static int DaysSinceInstall() {
		int curDay = CurrentDay();
		int dayOfInstall = DayOfInstall();

		return curDay - dayOfInstall;
	}

	/// <summary>
	/// Counts consecutive launch days in PlayerPrefs. A launch on the next day more than 3 hours
	/// after the stored hour adds one; a gap of more than one day resets to 1; a later launch the
	/// same day, or the next day within 3 hours, leaves the count and the stored stamps unchanged.
	/// </summary>
	public static int DaysInARowAppLaunched() {
		// days
		string daysKey = "app_previous_start_day";
		int curDay = (int)(DateTime.Now - epochStart()).TotalDays;
		int prevDay = PlayerPrefs.GetInt(daysKey);
		// On first run the stamp is saved but the local prevDay stays 0, so the gap branch below
		// fires and the count is stored as 1.
		if(prevDay == 0) { // fresh install
			PlayerPrefs.SetInt(daysKey, curDay);
		}
		// hours
		string hoursKey = "app_previous_start_hour";
		int curHour = (int)(DateTime.Now - epochStart()).TotalHours;
		int prevHour = PlayerPrefs.GetInt(hoursKey);
		if(prevHour == 0) { // fresh install
			PlayerPrefs.SetInt(hoursKey, curHour);
		}

		// getting from memory and updating
		string inRowKey = "app_start_days_in_raw";
		int inRow = PlayerPrefs.GetInt(inRowKey, 1);

		// Example: stored day 100 and hour 2405, launch at day 101 and hour 2420: the day gap is 1
		// and the hour gap 15, so the count goes from 2 to 3 and both stamps move forward.
		if(curDay - prevDay == 1 && curHour - prevHour > 3) {
			PlayerPrefs.SetInt(daysKey, curDay);
			PlayerPrefs.SetInt(hoursKey, curHour);
			inRow++;
		} else if(curDay - prevDay > 1) {
			PlayerPrefs.SetInt(daysKey, curDay);
			PlayerPrefs.SetInt(hoursKey, curHour);
			inRow = 1;
		}
		PlayerPrefs.SetInt(inRowKey, inRow);

		return inRow;
	}


	/// <summary>
	/// Per-frame time bookkeeping called from Update. Paused frames and frames longer than 3
	/// seconds, such as the first frame after a suspension, add nothing, so the foreground and
	/// lesson totals grow only by time actually running.
	/// </summary>
	private void UpdateAppTime()
	{
		float curTime = Time.realtimeSinceStartup;
		float timeDelta = curTime - prevRealtimeTime;
		prevRealtimeTime = curTime;
		if(isAppPaused == false && timeDelta < 3f) {
			totalTimeSpentInForeground += timeDelta;
			if(lastActiveScene == "LessonScene") {
				totalTimeSpentOnLessons += timeDelta;
			}
			// Saves the foreground wall-clock time at most every 12 seconds and not within 12
			// seconds of a foreground event; TestIfShouldShowWelcome measures time away from this
			// stamp.
			if(curTime - prevForegroundTimeStored > 12f &&
			   curTime - timeOfLastForegroundEvent > 12f) {
				Settings.LastTimeRunningInForeground = TimeUtils.EpochSeconds;
				prevForegroundTimeStored = curTime;
			}
		}

	}

	/// <summary>
	/// Foreground seconds this session, or 0 while CyvibexController.mainScript is unset; negative
	/// values are clamped to 0.
	/// </summary>
	public static float AppTimeActive()
	{
		float retVal = CyvibexController.mainScript != null ? totalTimeSpentInForeground : 0;
		return retVal >= 0 ? retVal : 0;
	}

	/// <summary>
	/// Foreground seconds across all sessions: the stored total of earlier sessions, loaded once
	/// per process, plus this session's time. It rewrites the stored total whenever this session
	/// gained more than 5 s since the last write, e.g. stored 1000 and 30 s now returns 1030 and
	/// saves 1030.
	/// </summary>
	public static float AppTimeSinceInstall()
	{
		string key = "app_time_since_installed";
		float curAppTime = AppTimeActive();
		if (prevSessionsAppTimeActive < 0f) {
			string keyVal = PlayerPrefs.GetString(key);
			if(string.IsNullOrEmpty(keyVal)) {
				prevSessionsAppTimeActive = 0;
			} else {
				float.TryParse(keyVal, out prevSessionsAppTimeActive);
			}

		}
		var retVal = curAppTime + prevSessionsAppTimeActive;
		if (curAppTime - prevAppTimeActive > 5) {
			PlayerPrefs.SetString(key, retVal.ToString("f0"));
			prevAppTimeActive = curAppTime;
		}
		return retVal;
	}

	/// <summary>
	/// Records one occurrence of an event for item no in a language and returns true only the first
	/// time that pair is seen. For lesson 12 in en with key lesson_started_, it uses
	/// lesson_started_total, lesson_started_sequence, lesson_started_sequencelang and item 12_en
	/// under lesson_started_cnts. totalDone is always refreshed from storage and incremented on a
	/// first occurrence; seq is reloaded and extended only when it isn't the noSequence sentinel.
	/// </summary>
	private static bool RegisterTaskEvent(int no, string language, string key, ref string seq, ref int totalDone) {
		string totalsKey = key + totalKey;
		string seqKey = key + sequenceKey;
		string seqLanguageKey = seqKey + "lang";
		string countKey = key + countsKey;
		string combKey = no.ToString() + "_" + language;

		// Stored count for this item; -1 means nothing has been recorded under the grouped key.
		int count = Settings.IntValueForKey(countKey, combKey, -1);
		// Falls back to the older layout, a plain int stored under key + combKey.
		if(count <= 0) {  // migration from old code
			int old = PlayerPrefs.GetInt(key + combKey, -1);
			count = old > 0 ? old : count;
		}
		totalDone = PlayerPrefs.GetInt(totalsKey, 0);
		if(seq != noSequence ) {
			seq = PlayerPrefs.GetString(seqKey, "");
		}

		bool isFirst = false;
		if(count <= 0) {
			count = 0;
			isFirst = true;
			PlayerPrefs.SetInt(totalsKey, ++totalDone);
			if(seq != noSequence) {
				var pre = PlayerPrefs.GetString(seqLanguageKey, "");
				var needLang = language != pre;
				// The language prefix is written only when it differs from the last one appended,
				// e.g. en:12; then 13; then ru:5;.
				seq += (needLang ? language + ":" : "") + no + ";";
				PlayerPrefs.SetString(seqKey, seq);
				if(needLang) {
					PlayerPrefs.SetString(seqLanguageKey, language);
				}
			}
		}

		// Stores the incremented count, so a second call for the same item reads 1 and returns
		// false.
		Settings.IntValueForKey(countKey, combKey, ++count);
		return isFirst;
	}

	/// <summary>
	/// Works like RegisterTaskEvent but keyed per task type, e.g. task_done__crossword, keeping the
	/// type's total in totalsTable and appending the type once to the semicolon list saved under
	/// key + _types.
	/// </summary>
	private static bool RegisterTaskTypeEvent(int no, string language, string key, string type, ref string seq, ref Hashtable totalsTable, ref string typesList) {
		var totalDone = totalsTable.Contains(type) ? (int)totalsTable[type] : 0;

		var isFirst = RegisterTaskEvent(no, language, key + "_" + type, ref seq, ref totalDone);

		totalsTable[type] = totalDone;

		string listKey = key + "_" + typesListKey;
		if(string.IsNullOrEmpty(typesList) || !typesList.Contains(type)) {
			typesList += (string.IsNullOrEmpty(typesList) ? "" : ";") + type;
			PlayerPrefs.SetString(listKey, typesList);
		}

		return isFirst;
	}

	/// <summary>
	/// Rebuilds totalsTable from the saved type list and each type's total, reading the same keys
	/// RegisterTaskTypeEvent writes; returns the list string, empty when nothing is saved.
	/// </summary>
	private static string RestoreTaskTypesTotals(string key, ref Hashtable totalsTable) {
		string typesList = PlayerPrefs.GetString(key + "_" + typesListKey, "");
		totalsTable.Clear();

		if(!string.IsNullOrEmpty(typesList)) {
			var types = typesList.Split(';');
			foreach(var t in types) {
				var doneCnt = PlayerPrefs.GetInt(key + "_" + t + totalKey, 0);
				totalsTable[t] = doneCnt;
			}
		}
		return typesList;
	}
	/// <summary>
	/// These wrappers map each tracked event to its key prefix, sequence and total. Each returns
	/// true on the first occurrence for that lesson or task in that language; task starts and all
	/// download events pass noSequence and keep only totals.
	/// </summary>
	public static bool LessonStarted(Lesson lesson) {
		return RegisterTaskEvent(lesson.number, lesson.language, lessonKey + startedKey,  ref sequenceOfLessonsStarted, ref totalLessonsStarted);
	}
	public static bool LessonFinished(Lesson lesson) {
		return RegisterTaskEvent(lesson.number, lesson.language, lessonKey + finishedKey, ref sequenceOfLessonsFinished, ref totalLessonsFinished);
	}
	public static bool LessonDoneMost(Lesson lesson) {
		return RegisterTaskEvent(lesson.number, lesson.language, lessonKey + doneMostKey, ref sequenceOfLessonsDoneMost, ref totalLessonsDoneMost);
	}

	public static bool LessonDone(Lesson lesson) {
		return RegisterTaskEvent(lesson.number, lesson.language, lessonKey + doneKey, ref sequenceOfLessonsDone, ref totalLessonsDone);
	}
	public static bool TaskStarted(Task task) {
		return RegisterTaskEvent(task.taskId, task.lesson.language, taskKey + startedKey,  ref noSequence,  ref totalTasksStarted);
	}
	public static bool TaskFinished(Task task) {
		return RegisterTaskEvent(task.taskId, task.lesson.language, taskKey + finishedKey,  ref sequenceOfTasksFinished,  ref totalTasksFinished);
	}
	/// <summary>
	/// Also updates the per-type counter; the returned value reflects only the task-level
	/// registration.
	/// </summary>
	public static bool TaskDone(Task t) {
		var retVal = RegisterTaskEvent(t.taskId, t.lesson.language, taskKey + doneKey, ref sequenceOfTasksDone, ref totalTasksDone);

		TaskTypeDone(t);

		return (retVal);
	}

	public static bool TaskTypeDone(Task t) {
		return RegisterTaskTypeEvent(t.taskId, t.lesson.language, taskKey + doneKey, t.type, ref noSequence, ref totalTaskTypeDone, ref listOfTaskTypes);
	}

	public static bool DownloadsStarted(Lesson lesson) {
		return RegisterTaskEvent(lesson.number, lesson.language, downloadKey + startedKey, ref noSequence, ref totalDownloadsStarted);
	}
	public static bool DownloadsFinished(Lesson lesson) {
		return RegisterTaskEvent(lesson.number, lesson.language, downloadKey + finishedKey, ref noSequence, ref totalDownloadsFinished);
	}
	public static bool DownloadsDone(Lesson lesson) {
		return RegisterTaskEvent(lesson.number, lesson.language, downloadKey + doneKey, ref noSequence, ref totalDownloadsDone);
	}

	/// <summary>
	/// Loads every total, sequence and per-type table from PlayerPrefs; Start runs it before
	/// Amplitude is initialised, so the first user properties and notification texts see stored
	/// values.
	/// </summary>
	public static void UpdateTotalsForLessons()
	{
		totalLessonsStarted		   = PlayerPrefs.GetInt(lessonKey + startedKey  + totalKey, 0);
		totalLessonsFinished	   = PlayerPrefs.GetInt(lessonKey + finishedKey + totalKey, 0);
		totalLessonsDoneMost	   = PlayerPrefs.GetInt(lessonKey + doneMostKey + totalKey, 0);
		totalLessonsDone		   = PlayerPrefs.GetInt(lessonKey + doneKey     + totalKey, 0);
		totalTasksStarted		   = PlayerPrefs.GetInt(taskKey +   startedKey  + totalKey, 0);
		totalTasksFinished		   = PlayerPrefs.GetInt(taskKey +   finishedKey + totalKey, 0);
		totalTasksDone			   = PlayerPrefs.GetInt(taskKey +   doneKey     + totalKey, 0);
		totalDownloadsStarted	   = PlayerPrefs.GetInt(downloadKey + startedKey + totalKey, 0);
		totalDownloadsFinished	   = PlayerPrefs.GetInt(downloadKey + finishedKey + totalKey, 0);
		totalDownloadsDone         = PlayerPrefs.GetInt(downloadKey + doneKey + totalKey, 0);
		sequenceOfLessonsStarted   = PlayerPrefs.GetString(lessonKey + startedKey  + sequenceKey, "");
		sequenceOfLessonsFinished  = PlayerPrefs.GetString(lessonKey + finishedKey + sequenceKey, "");
		sequenceOfLessonsDone      = PlayerPrefs.GetString(lessonKey + doneKey + sequenceKey, "");
		sequenceOfTasksFinished    = PlayerPrefs.GetString(taskKey + finishedKey + sequenceKey, "");
		sequenceOfTasksDone        = PlayerPrefs.GetString(taskKey + doneKey + sequenceKey, "");
		listOfTaskTypes			   = RestoreTaskTypesTotals(taskKey + doneKey, ref totalTaskTypeDone);
	}

	/// <summary>
	/// Builds the payload from the caller's fields plus base fields (language, level, test mode,
	/// times, days since install), with caller keys winning on conflict. Before Start sets didStart
	/// the event is dropped, though the base fields are still computed, which can persist the
	/// time-since-install total.
	/// </summary>
	public static void SendEvent(string eventName, IDictionary<string, object> aDictionary)
	{
		float now = Time.realtimeSinceStartup;
		Dictionary<string, object> baseDict = new Dictionary<string, object>()
		{
			{ "setLanguage",  Settings.Language },
			{ "level",  Settings.LevelOfDifficulty },
			{ "testMode",  Settings.AutoTest ? "autoTest" : "no" },
			{ "appTimeActive", now.ToString("f1")},
			{ "appTimeInFocus", AppTimeActive().ToString("f1") },
			{ "appTimeSinceInstall", AppTimeSinceInstall().ToString("f0") },
			{ "daysSinceInstall", DaysSinceInstall() },

		};
		Dictionary<string, object> event_param = new Dictionary<string, object>(aDictionary);
		foreach(KeyValuePair<string, object> entry in baseDict) {
			if(!event_param.ContainsKey(entry.Key)) {
				event_param.Add(entry.Key, entry.Value);
			}
		}

		if(Main.didStart) {
			UpdateUserProps(false);
			AmplitudeS.Instance.LogEvent(eventName, event_param);
		}
	}

	/// <summary>
	/// Logs an answer to an engagement scene together with the share-related counters read from
	/// PlayerPrefs.
	/// </summary>
	public static void SendEngagementResponceEvent(string engagementType, string response, string param = "")
	{
		string _event = "engagementResponse";
		Dictionary<string, object> _param = new Dictionary<string, object>() {
			{ "request", engagementType },
			{ "response", response },
			{ "param", param },
			{ "destination", "unknown"},
			{ "timesShown", timesQuestionAboutShareAsked},
			{ "timesShared", timesShareWithFriendsPressed},
			{ "timesAutoShown" , timesSysSceneAutoShown},
		};
		SendEvent(_event, _param);
	}


	#region LIFECYCLE_EVENTS
	/// <summary>
	/// Posts an install record with app and device details to url; only a reply without an error
	/// sets app_installed_event_sent.
	/// </summary>
	private System.Collections.IEnumerator postInstallTrackingRequest(string url, bool isTrackingEnabled = false)
	{
		string time = System.DateTime.Now.ToString("o");
		WWWForm frm = new WWWForm();
		frm.AddField("event", "MOBILE_APP_INSTALL");
		frm.AddField("advertiser_tracking_enabled", isTrackingEnabled ? "1" : "0");
		frm.AddField("application_tracking_enabled", "1");
		frm.AddField("bundle_id", UnityEngine.Application.identifier);
		frm.AddField("bundle_version", UnityEngine.Application.version);
		var device_info = "";
		device_info +=  "deviceModel = " + SystemInfo.deviceModel + "\n";
		device_info +=  "deviceName = " + SystemInfo.deviceName + "\n";
		device_info +=  "deviceType = " + SystemInfo.deviceType + "\n";
		device_info +=  "processorCount = " + SystemInfo.processorCount + "\n";
		device_info +=  "processorFrequency = " + SystemInfo.processorFrequency + "\n";
		device_info +=  "processorType = " + SystemInfo.processorType + "\n";
		frm.AddField("time", time);
		frm.AddField("device_id", UnityEngine.SystemInfo.deviceUniqueIdentifier);
		frm.AddField("device_os", UnityEngine.SystemInfo.operatingSystem);
		frm.AddField("device_system_info", device_info);

		WWW www = new WWW(url, frm);
		yield return www;

		if(string.IsNullOrEmpty(www.error)) {
			Debug.Log("postURL to " + url + " returned Ok!: " + www.text);
			PlayerPrefs.SetInt("app_installed_event_sent", 1);
		} else {
			Debug.Log("postURL to " + url + " returned Error: " + www.error);
		}
	}

	/// <summary>
	/// Refreshes texts that depend on features and language; Start calls it once lessons and totals
	/// are loaded.
	/// </summary>
	public static void OnFeaturesUpdate()
	{
		CyvibexController.mainScript.UpdateLocalizableTexts();
	}


	/// <summary>
	/// Runs before Start: disables Unity Analytics and performance reporting, adds the console and
	/// push helper, and registers this instance in the static slots. scenesStack must be created
	/// here, because lastActiveScene and SetSceneNameAndSendEvent assume it exists.
	/// </summary>
	private void Awake () {
		//redundant call to stop autorotation animation on start up
		CyvibexController.SetScreenAutoRotation(false, false);

		Analytics.initializeOnStartup = false;
		Analytics.enabled = false;
		PerformanceReporting.enabled = false;
		Analytics.limitUserTracking = false;
		Analytics.deviceStatsEnabled = false;

		CyvibexController.console = gameObject.AddComponent<Consolation.Console>();
		oneSignalHelper = gameObject.AddComponent<OneSignalHelper>();

		CyvibexController.isWebGl = false;

		mainScpt = this;
		scenesStack = new Stack<string>();
		scenesStack.Push("init");

		CyvibexController.mainScript = this;
		CyvibexController.mainCamera = Camera.main;

		CyvibexController.tempObj = new GameObject("Temp");

		CyvibexController.InitFontPref();

		Settings.UpdateCachedFlags();
		AppConfig.Init();
		// Without a home background image, the camera clear colour is set to a flat blue.
		if(!AppConfig.isShowHomeBackGrd) {
			CyvibexController.mainCamera.backgroundColor = ColorUtils.HexToColor("#36a7df", "");
		}
		PlatformAPIs.Init();

		// Shows the full loading indicator at the configured Y position; Start then drives its
		// progress.
		ShowLoadingIndicator(false, false, AppConfig.loadingIndicatorPosY);
	}

	/// <summary>
	/// Creates the full-screen border once when the config enables it, then places it at posZ; the
	/// default -1 puts it one padding step beyond the navigation bar depth. The chosen depth is
	/// published as borderFramePosZ.
	/// </summary>
	private void SetFlavorFrame(float posZ = -1)
	{
		if (AppConfig.EnableHomeSceneBorder && borderSpr == null)
		{
			var size = new Vector2(CyvibexController.ScreenWidth, CyvibexController.ScreenHeight);
			borderSpr = SunSprite.CreateSpriteFromTexture("BorderG4k", CyvibexController.objectsTrf,
													size, "Textures/border_g4k", false, false, 0f, 0f, TaskUtils.Anchor.MiddleCenter, false);
		}

		if (borderSpr != null)
		{
			posZ = posZ == -1f ? CyvibexController.naviBarPosZ + CyvibexController.padding :
						posZ;
			CyvibexController.borderFramePosZ = posZ;
			borderSpr.transform.localPosition = new Vector3(0, 0, posZ);
		}
	}

	/// <summary>
	/// Rebuilds the difficulty list in the current language: entries 0..N-1 are named Level: 1 to
	/// Level: N, and when the universal level is shown entry N gets an ALL label, in Russian for
	/// ru. With 3 levels and universal on, ids are 0, 1, 2, 3.
	/// </summary>
	public void UpdateLocalizableTexts() {
		var levelDesc = Localization.Translate("Level");
		difficultyLevels = new Settings.DifficultyLevel[Features.difficultyLevelsWithUniversal];
		int i = 0;
		for(; i < Features.difficultyLevels; ++i) {
			difficultyLevels[i].id = i;
			difficultyLevels[i].name = levelDesc + ": " + (i+1);
		}
		if(Settings.ShowUniversalLevel) {
			difficultyLevels[i].id = i;
			difficultyLevels[i].name = levelDesc + ": " + (Settings.Language == "ru" ? "ВСЕ" : "ALL");
		}
	}

	/// <summary>
	/// Derives the install and update flags from the stored versions and writes the current
	/// version; the first installed version is written only once. Dev builds switch developer mode
	/// on after an install or update.
	/// </summary>
	private void UpdateAppLifecycleFlags()
	{
		isWizardShown = PlayerPrefs.GetInt("wizard_shown") == 1;  // view only one time to get times and level
		var _oldVersion = PlayerPrefs.GetString("app_version");
		var _firstInstallVersion = PlayerPrefs.GetString("first_install_app_version");

		if(string.IsNullOrEmpty(_oldVersion)) {
			isFreshAppInstall = true;
			if(string.IsNullOrEmpty(_firstInstallVersion)) {
				PlayerPrefs.SetString("first_install_app_version", Settings.APP_VERSION);
			}
		} else if (!_oldVersion.Equals(Settings.APP_VERSION)) {
			isFreshAppUpdate = true;
		}
		if(isFreshAppInstall || isFreshAppUpdate) {
			PlayerPrefs.SetString("app_version", Settings.APP_VERSION);
			if(Settings.DevApp) {
				Settings.DeveloperMode = true;
			}
		}
		oldVersion = _oldVersion;
	}
	/// <summary>
	/// Loading-bar animation state shared with Update: the target percent, the value the bar jumps
	/// to at once, and the extra percent Update spreads over the extra time; stTime marks when that
	/// spread began.
	/// </summary>
	float targetLoadingProgress = 0;
	float animatedLoadingProgress = 0;
	float additionalSplashProgressTime = 0;
	float additionalSplashProgressPct = 0;
	float stTime = 0, testStTime = 0;
	/// <summary>
	/// Moves the loading bar toward pct so each step lasts at least its share of
	/// minProgressAnimationTime, counting the time already spent since the last step. Example: 30
	/// to 35 after 0.01 s gives a 0.035 s budget and a 0.025 s wait; the bar jumps to about 31.4
	/// and Update spreads the remaining 3.6 points over the wait. A step that already took long
	/// enough, or a lower target, jumps straight there without waiting.
	/// </summary>
	IEnumerator setTargetProgressAndWait(float pct)
	{
		animatedLoadingProgress = targetLoadingProgress;
		float deltaPct = pct-targetLoadingProgress;
		targetLoadingProgress = pct;
		float curTime = Time.realtimeSinceStartup;
		float deltaTime = curTime - stTime;
		stTime += deltaTime;
		additionalSplashProgressTime = Mathf.Max(0, minProgressAnimationTime * (deltaPct/100f) - deltaTime);
		additionalSplashProgressPct = deltaPct * additionalSplashProgressTime / (minProgressAnimationTime * (deltaPct/100f));
		animatedLoadingProgress+= deltaPct - additionalSplashProgressPct;

		yield return new WaitForSeconds(additionalSplashProgressTime);
		stTime = Time.realtimeSinceStartup;
	}
	/// <summary>
	/// Startup coroutine whose order matters: the window is resized and base objects created before
	/// version flags are read; feature, language and text data load before fonts, the controller
	/// and lessons; totals load before Amplitude starts and didStart opens event logging;
	/// migrations and sandbox checks run before the first scene is chosen.
	/// </summary>
	private IEnumerator Start ()
	{
		testStTime = stTime = Time.realtimeSinceStartup;
		deepLinkCtrl = gameObject.AddComponent<DeepLinkCtrl>();

		// Runs asynchronously; Start doesn't wait for Firebase.
		CheckFirebaseAvailability();

		LoadingProgress.Instance.SetProgress(0);
		targetLoadingProgress = 0;
		LoadingProgress.Instance.LogarithmProgress = true;
		// Non-default flavours run in developer mode.
		if(AppConfig.flavor != AppConfig.Flavor.Default) {
			Settings.DeveloperMode = true;
		}

		CyvibexController.isStandalone = true;
		yield return StartCoroutine(deepLinkCtrl.ResizeStandaloneIe(1.33f));

		CyvibexController.InitBaseObjs();
		CyvibexController.InitSafeArea();
		UpdateAppLifecycleFlags();

		// Each data fetch waits a bounded time and then falls back to stored or preloaded copies.
		yield return StartCoroutine(GetAdditionalDataJsonIe());
		yield return StartCoroutine(setTargetProgressAndWait(30));
		yield return StartCoroutine(GetLanguagesJsonIe());
		yield return StartCoroutine(setTargetProgressAndWait(35));

		yield return StartCoroutine(GetAppTextsAndInitIe());
		yield return StartCoroutine(setTargetProgressAndWait(40));

		CyvibexController.InitFont();
		Storage.GetFailTexture();
		yield return StartCoroutine(setTargetProgressAndWait(50));

		CyvibexController.Init(this);
		yield return StartCoroutine(setTargetProgressAndWait(60));

		Lesson.Init();
		yield return StartCoroutine(setTargetProgressAndWait(70));

		UpdateTotalsForLessons();
		yield return StartCoroutine(setTargetProgressAndWait(85));
		OnFeaturesUpdate();

		// specific settings
		gameObject.AddComponent<InputS>();
		gameObject.AddComponent<NeverSleep>();
		CyvibexController._OrientationHandler = gameObject.AddComponent<OrientationHandler>();
		if(UnityEngine.Application.isEditor || CyvibexController.isStandalone) {
			Application.runInBackground = true;
		}

		var amp = AmplitudeS.Instance;
		if(AppConfig.EnableAmplitude) {
			amp.logging = true;
			amp.setServerUrl("https://api2.amplitude.com");
			amp.init(AppConfig.amplitudeApiKey);
		}
		// A full property send precedes didStart, so the first logged event goes out with current
		// properties.
		UpdateUserProps();
		didStart = true;

		SendEvent("AppStart", new Dictionary<string, object>() { { "appVersion", UnityEngine.Application.version }, { "devMode", Settings.DeveloperMode ? "true" : "false" }, { "bundleId", UnityEngine.Application.identifier }, { "deviceUniqueId", SystemInfo.deviceUniqueIdentifier } });
		if(isFreshAppUpdate) {
			SendEvent("AppUpdated", new Dictionary<string, object>() { { "oldVersion", oldVersion }, { "appVersion", UnityEngine.Application.version }, { "devMode", Settings.DeveloperMode ? "true" : "false" }, { "bundleId", UnityEngine.Application.identifier }, { "deviceUniqueId", SystemInfo.deviceUniqueIdentifier } });
		}


		// A fresh install drops leftover local results and marks both score migrations done, so
		// the migration block skips them on later launches.
		if(isFreshAppInstall) {
			LessonResult.RemoveAllFromLocal();
			Settings.IsScoresMigrated = true;
			Settings.IsLvlBugMigrated = true;
		}

		Debug.Log("Main.Start: app_version=" + Settings.APP_VERSION +
				  "; API ver =" + Storage.ApiVersionUrlString + ";  wizShown=" + isWizardShown +
				  "; server=" + (Settings.ProductionServer ? "prod" : "stage") +
				  " fromWeb:" + (Settings.LoadAllFromWeb ? "yes" : "no"));

		// migration code starts here!
		// NB!!! keep it after app upgrade only (it runs each cold start after upgrade).
		if(isFreshAppUpdate) {
            // The patch number is the third dot-separated part of the old version; a missing or
            // unparsable part leaves 0, which falls under the patch < 85 reset. E.g. 2.0.84 gives
            // 84 and resets, 2.0.287 gives 287 and doesn't.
            int patchNo = 0;
			if(!string.IsNullOrEmpty(oldVersion)) {
				string[] vStrs = oldVersion.Split('.');
				if(vStrs.Length > 2) {
					try {
						patchNo = Convert.ToInt32(vStrs[2]);
					} catch (Exception ) {
					}
				}
			}

			Debug.Log ("Test if need migration from <" + oldVersion + ">, patch " + patchNo + " to <" + Settings.APP_VERSION + ">");

			if(oldVersion == Settings.APP_VERSION_EASTER16_RELEASE  || oldVersion == Settings.APP_VERSION_CHRISTMAS16_PRERELEASE	||
			   oldVersion == Settings.APP_VERSION_CHRISTMAS16_RELEASE || patchNo < 85) {
				Debug.Log("Migration from " + oldVersion + " to " + Settings.APP_VERSION + ": resetting app Dev flag and download flag for 6 lessons!");
				Settings.DeveloperMode = false;
				// Each listed lesson number gets its downloaded flag cleared for the first two
				// available language codes.
				int[] lessonIndicesToReset = { 80, 81, 82, 55, 62, 66 };
				for(int i = 0; i < lessonIndicesToReset.Length; ++i) {
					Lesson.SetAndSaveAssetsDownloadedForLang(lessonIndicesToReset[i],
					Localization.GetAvailableLangShortCodes()[0], false);
					Lesson.SetAndSaveAssetsDownloadedForLang(lessonIndicesToReset[i],
					Localization.GetAvailableLangShortCodes()[1], false);
				}
			}

			// Merges the doneMost counters into the finished ones: the finished sequence is copied
			// to doneMost, doneMost counts become the finished counts, and the doneMost total is
			// added to the finished total, raised to the done total if below it. E.g. finished 4
			// plus doneMost 3 gives 7, raised to 9 when 9 lessons are done.
			if (oldVersion == Settings.APP_VERSION_CHRISTMAS18_RELEASE || oldVersion == "2.0.287" || oldVersion == "2.0.286") {
				Debug.Log("Migration from " + oldVersion + " to " + Settings.APP_VERSION + ": fixing LessonFinished counter!");
				string fKey = lessonKey + finishedKey;
				string dmKey = lessonKey + doneMostKey;

				sequenceOfLessonsFinished   = PlayerPrefs.GetString(fKey  + sequenceKey, "");
				string doneMostCnts =  PlayerPrefs.GetString(dmKey + countsKey, "");
				if (!string.IsNullOrEmpty(sequenceOfLessonsFinished) && !string.IsNullOrEmpty(doneMostCnts)){
					PlayerPrefs.SetString(dmKey + sequenceKey, sequenceOfLessonsFinished);
					PlayerPrefs.SetString(fKey + countsKey, doneMostCnts);

					int oldDMTotal = PlayerPrefs.GetInt(dmKey  + totalKey, 0);
					int oldDnTotal = totalLessonsFinished;
					totalLessonsFinished += oldDMTotal;
					if(totalLessonsFinished < totalLessonsDone) { // still possible for control engagement
						totalLessonsFinished = totalLessonsDone;
					}
					PlayerPrefs.SetInt(fKey + totalKey, totalLessonsFinished);
					Dbg.Log("Updating totalLessonsFinished from " + oldDnTotal + " to " + totalLessonsFinished + " doneMostCnts:" + doneMostCnts, Color.red, false);
				}
			}
		}

		// Install reporting runs on a fresh install and on each launch until
		// app_installed_event_sent is set; the analytics event and tracking post have their own
		// flag so they go out once. Dev builds post to the stage endpoint and others to
		// production, unless the API server is local.
		if(isFreshAppInstall || PlayerPrefs.GetInt("app_installed_event_sent") != 1) {
			var requestUrl = Settings.ApiServer == Settings.ApiServerEnum.Local ? Storage.GetUrlFromPath("/api/app_installed") : "https://stage.api.lessons.example/api/app_installed";

			var requestUrlProd = Settings.ApiServer == Settings.ApiServerEnum.Local ? Storage.GetUrlFromPath("/api/app_installed") : "https://api.lessons.example/api/app_installed";

			Debug.Log("Sending App Install event to " + requestUrlProd + "; isFreshAppInstal=" + isFreshAppInstall + "; isAppFreshUpdate=" + isFreshAppUpdate);

			if(PlayerPrefs.GetInt("app_installed_analytics_sent") != 1) {
				Main.SendEvent("AppInstalled", new Dictionary<string, object>() { { "appVersion", UnityEngine.Application.version }, { "devMode", Settings.DeveloperMode ? "true" : "false" }, { "bundleId", UnityEngine.Application.identifier }, { "deviceUniqueId", SystemInfo.deviceUniqueIdentifier }, { "isUpdate", isFreshAppUpdate ? "0" : "1" } });
				StartCoroutine(postInstallTrackingRequest(Settings.DevApp ? requestUrl : requestUrlProd));
				PlayerPrefs.SetInt("app_installed_analytics_sent", 1);
			}

			PlayerPrefs.SetInt("app_installed_event_sent", 1);
		}

		// A sandbox marker file is written on install, or on update when the /api directory
		// exists; otherwise its presence is checked and its absence reported to developers.
		if(isFreshAppInstall || (isFreshAppUpdate && Storage.DirectoryExists("/api"))) {
			Storage.SaveMagicFileToSandbox();
			CyvibexController.isSandboxExist = true;
		} else {
			CyvibexController.isSandboxExist = Storage.CheckSandboxExist();
			if(!CyvibexController.isSandboxExist) {
				Dbg.LogDevWarning("magic file not exist by path: " + Storage.directory,  "Sandbox is lost!", "sandbox", true);
			}

		}

		// migration code block
		if(!isFreshAppInstall && AppConfig.flavor == AppConfig.Flavor.Default) {
			// Scores migrate from lesson results once, for existing installs of the default
			// flavour. Flags are set only when the migration ends without an exception, so a
			// failure retries on the next launch; the full migration also settles the level-bug
			// flag, and the lighter one runs when only that is pending.
			if(!Settings.IsScoresMigrated) {
				// The bar is pulled back to 30 so the migration has visible room up to 80.
				yield return StartCoroutine(setTargetProgressAndWait(30));
				yield return CoroutineUtils.StartThrowingCoroutine(this, Scores.MigrateAllFromLessons(true),
											 (ex) => {
					if(ex != null) {
						Dbg.LogWarning("Scores migration threw exception: " + ex);
					} else {
						Settings.IsScoresMigrated = true;
						Settings.IsLvlBugMigrated = true;
					}
				});
				yield return StartCoroutine(setTargetProgressAndWait(80));

			} else if(!Settings.IsLvlBugMigrated) {
				yield return StartCoroutine(setTargetProgressAndWait(30));
				yield return CoroutineUtils.StartThrowingCoroutine(this, Scores.MigrateAllFromLessons(false),
											 (ex) => {
					if(ex != null) {
						Dbg.LogWarning("LvlBug migration  threw exception: " + ex);
					} else {
						Settings.IsLvlBugMigrated = true;
					}
				});
				yield return StartCoroutine(setTargetProgressAndWait(80));
			}

			// Legacy published-lessons and downloaded-assets keys are converted while they still
			// exist.
			if(PlayerPrefs.HasKey("lessons-published")) {
				Settings.MigratePublishedLessons();
				yield return StartCoroutine(setTargetProgressAndWait(87));
			}
			if(PlayerPrefs.HasKey("assets-downloaded-for")) {
				Settings.MigrateLessonAssetsDownloaded();
				yield return StartCoroutine(setTargetProgressAndWait(95));
			}

		}

		if(!Settings.PreloadedAssetsUnpacked) {
			Debug.Log("Copying preloaded assets to the local storage.");
			Storage.UnpackPreloaded();
		}
		// Onboarding is due when forced for testing or when the wizard flag is not yet stored.
		isShowingWizard = isWizardTest || !isWizardShown;

		CyvibexController.soonStr = Localization.Translate("soon");

		yield return StartCoroutine(setTargetProgressAndWait(100));
		LoadingProgress.Instance.LogarithmProgress = false;

		didMainStartCompleted = true;

		if(AppConfig.EnableLocalNotification) {
			PlatformAPIs.ClearAllDeliveredNotifications();
		}
		// Music init is told whether all three startup fetches completed.
		CyvibexController.backgrdMusicController.Init(isFreshAppUpdate, isGetAddDataJson && isGetLanguagesJson && isGetAppTextsAndInit);

		if(!isFreshAppInstall && Settings.AutoTest) {
			Cyvibex.Utils.AutoTest.SwitchAutoTest(true);
		}
		// Dialog destruction is suppressed while the first scene is built and enabled again
		// afterwards.
		DialogM.isPreventDestroy = true;
		// Onboarding path: home loads with its loadScene event suppressed, and the language,
		// avatar or account scene opens over it depending on the config. Otherwise home is pushed
		// on the back stack and either the welcome scene or the last lesson opens.
		if(isShowingWizard || Settings.UserAge < 1) {
			SetSceneNameAndSendEvent("HomeScene", false, true);
			LoadHome_noClearScene();
			if (AppConfig.isAvatarsScene)
			{
				if(AppConfig.isLangScene){
					CyvibexController.LoadLangScene();
				} else {
					CyvibexController.LoadAvatars();
				}
			} else {
				CyvibexController.LoadAccount();
			}
			if(!AppConfig.isSubtitleBtn) {
				Settings.SetFlag("hideHeaderText", true);
			}

		} else {
			SetSceneNameAndSendEvent("HomeScene");

			BackController.Push(BackController.SceneType.Home, -1, -1);
			LoadHome_noClearScene();
			if(!ShowWelcomeIfNeeded(isNotificationTap())) {
				RestartLesson();
			}
		}
		DialogM.isPreventDestroy = false;
		HomeScene.InitLessonsIdxForScroll();

		if((Settings.DeveloperMode || Settings.AutoTest))
		{
			DevPanel.Instance.CreatePanel();
		}
		ABTesting.SetABtestingExperiments();

		gameObject.AddComponent<PlayGamesScript>().Init();

		// Deep links are followed only once this flag is set, so the pending one is checked right
		// after.
		didMainStartCompletedWithHome = true;
		CheckDeepLinkActivated();
		if(Settings.DeveloperMode) {
			NotificationTest.TestOneTimeBigIcon();
		}

		Dbg.Log("App loading time = " + (Time.realtimeSinceStartup-testStTime), Color.green, false);
		// In developer mode, launches other than a fresh install force a level1.json refresh,
		// cancelling any request in flight for the language.
		if(Settings.DeveloperMode && !isFreshAppInstall) {
			TryToUpdateLessonsJson(true, true);
		}
	}

	/// <summary>
	/// Waits until the server is reachable and, for at most about 500 frames, until localization is
	/// initialised; the server wait has no frame limit.
	/// </summary>
	private IEnumerator TryInitChat()
	{
		// should wait for internet & localization
		int i = 0;
		while(!DownloadScript.IsServerReachable || (!Localization.IsInitialized && i++ < 500)) {
			yield return null;
		}
	}
	/// <summary>
	/// Engagement counters stored directly in PlayerPrefs under their own names, so every read and
	/// write persists across launches; MaybeShowSystemScene_ResetAllCounters zeroes them.
	/// </summary>
	public int lastAppTimeSinceInstallShareAsked
	{
		get { return PlayerPrefs.GetInt("lastAppTimeSinceInstallShareAsked", 0); }
		set { PlayerPrefs.SetInt("lastAppTimeSinceInstallShareAsked", value);}
	}
	public static int timesQuestionAboutShareAsked
	{
		get { return PlayerPrefs.GetInt("timesQuestionAboutShareAsked", 0); }
		set { PlayerPrefs.SetInt("timesQuestionAboutShareAsked", value);}

	}
	public static int timesSysSceneAutoShown
	{
		get { return PlayerPrefs.GetInt("timesSysSceneAutoShown", 0); }
		set { PlayerPrefs.SetInt("timesSysSceneAutoShown", value);}
	}
	public int timesRateAppPressed
	{
		get { return PlayerPrefs.GetInt("timesRateAppPressed", 0); }
		set { PlayerPrefs.SetInt("timesRateAppPressed", value);}
	}
	public int timesRateAppShown
	{
		get { return PlayerPrefs.GetInt("timesRateAppShown", 0); }
		set { PlayerPrefs.SetInt("timesRateAppShown", value);}
	}
	public static int timesShareWithFriendsPressed
	{
		get { return PlayerPrefs.GetInt("timesShareWithFriendsPressed", 0); }
		set { PlayerPrefs.SetInt("timesShareWithFriendsPressed", value);}
	}
	public int timesShareWithFriendsShown
	{
		get { return PlayerPrefs.GetInt("timesShareWithFriendsShown", 0); }
		set { PlayerPrefs.SetInt("timesShareWithFriendsShown", value);}
	}
	public int totalTasksFinishedWhenShareAsked
	{
		get { return PlayerPrefs.GetInt("totalTasksFinishedWhenShareAsked", 0); }
		set { PlayerPrefs.SetInt("totalTasksFinishedWhenShareAsked", value);}
	}

	public int timesQuestionAboutNotificationsAsked
	{
		get {return PlayerPrefs.GetInt("timesQuestionAboutNotificationsAsked", 0);}
		set {PlayerPrefs.SetInt("timesQuestionAboutNotificationsAsked", value);}
	}

	public int timesFinishedSectionCongrats
	{
		get { return PlayerPrefs.GetInt("timesFinishedSectionCongrats", 0); }
		set { PlayerPrefs.SetInt("timesFinishedSectionCongrats", value); }
	}

	public int timesPaperInviteShown
	{
		get { return PlayerPrefs.GetInt("timesPaperInviteShown", 0); }
		set { PlayerPrefs.SetInt("timesPaperInviteShown", value); }
	}

    public static int remindLaterPaperInvite
    {
        get { return PlayerPrefs.GetInt("remindLaterPaperInvite", 0); }
        set { PlayerPrefs.SetInt("remindLaterPaperInvite", value); }
    }

    public static int timesMagnetShown
    {
        get { return PlayerPrefs.GetInt("timesMagnetShown", 0); }
        set { PlayerPrefs.SetInt("timesMagnetShown", value); }
    }
	/// <summary>
	/// Developer reset of engagement state, including the notification minute which returns to -1,
	/// so every engagement threshold starts again from zero.
	/// </summary>
	public void MaybeShowSystemScene_ResetAllCounters()
	{
		Dbg.LogWarning("Resetting all engagement Counters!!!", Color.red);
		Settings.UserNotifyMinute = -1;
		lastAppTimeSinceInstallShareAsked = 0;
		totalTasksFinishedWhenShareAsked = 0;
		timesQuestionAboutShareAsked = 0;
		timesSysSceneAutoShown = 0;

		timesRateAppPressed = 0;
		timesRateAppShown = 0;
		timesShareWithFriendsPressed = 0;
		timesShareWithFriendsShown = 0;

		timesQuestionAboutNotificationsAsked = 0;

		timesFinishedSectionCongrats = 0;
		timesPaperInviteShown = 0;
		remindLaterPaperInvite = 0;
		timesMagnetShown = 0;
	}

    /// <summary>
    /// Decides whether to open an engagement scene and returns true when one was opened.
    /// Paper-scene screens (magnet, section congratulations, email invite) are tried first;
    /// otherwise notify, rate or share is picked once enough lesson time and finished tasks have
    /// built up since the last one. mustShow, or the accelerated flag, bypasses the time and task
    /// thresholds but not scene availability, and any opened scene moves every baseline to now.
    /// </summary>
    public bool MaybeShowSystemScene(bool mustShow = false)
    {
        Dbg.LogDebug("========== MaybeShowSystemScene timesShown:" + timesSysSceneAutoShown+ " mustShow:" + mustShow + " ==========", Color.blue);
        // Auto-test runs skip engagement unless forced or the engagement-during-autotest flag is
        // set.
        if(!mustShow && Settings.AutoTest && !Settings.HasFlag(Settings.EngagementDuringAutoTestFlag)) {
            return false;
        }

        mustShow |= Settings.HasFlag(Settings.AcceleratedEngagementFlag);

        var timeSinceInstall = (int) AppTimeSinceInstall();
        var showedEngagementScene = false;

        // Engagement needs at least one lesson and the okToEngage feature flag.
        var shouldRunEngagement = Lesson.Count > 0 && Features.HasFlag("okToEngage");
        if (shouldRunEngagement)
        {
            // Too soon: within 12 s of launch, or fewer than engageFrequency (default 70) app
            // seconds since the last engagement, e.g. last at 500 and now 550.
            if (Time.realtimeSinceStartup < 12 || timeSinceInstall - lastAppTimeSinceInstallShareAsked < Features.GetInt("engageFrequency", 70))
            {
                if (!mustShow)
                {
                    return false;
                }
            }

            //show normal engagement scene (jump those first times when we show paper scene)
            bool isPaperSceneReady = Lesson.IsSystemSceneReady(CyvibexController.SystemLesson.PaperScene);
            bool hidePaperSceneFlag = Features.HasFlag("hidePaper");
            bool canShowPaperInvite = isPaperSceneReady && !hidePaperSceneFlag;
            if (canShowPaperInvite)
            {
                float introLessonsProgress = LessonResult.GetProgressForIntroLessons();
                float christmasLessonProgress = LessonResult.GetProgressForChristmasLessons();
                float easterLessonProgress = LessonResult.GetProgressForEasterLessons();

                float regularLessonsProgress = LessonResult.GetProgressForRegularLessons();
                float totalLessonsProgress = LessonResult.GetProgressTotalLessons();

                Debug.Log("LessonProgress: Intro:" + introLessonsProgress + " Regular:" + regularLessonsProgress + " Total:" + totalLessonsProgress);

                // show magnet
                if (timesMagnetShown == 0 && introLessonsProgress <= 99 && totalLessonsProgress > 0)
                {
					// The magnet shows once, while intro lessons are unfinished and some progress
					// exists.
					PaperScene.ShowMagnet = true;
                    CyvibexController.LoadPaperScene();

                    timesMagnetShown++;
                    showedEngagementScene = true;
                } else if (
                    (introLessonsProgress > 99 || christmasLessonProgress > 99 || easterLessonProgress > 99)
                && timesFinishedSectionCongrats == 0
                )
                {
					// show congrats
					PaperScene.EngagementMode = true;
					// The congratulations screen shows once, after any of the intro, Christmas or
					// Easter sections passes 99 percent.
					PaperScene.TotalProgress = totalLessonsProgress;
                    CyvibexController.LoadPaperScene();

                    timesFinishedSectionCongrats++;
                    showedEngagementScene = true;
                }
                // show email invite sheet
                else if (Settings.BackendEmailReceived == 0
                    && (
                       ((timesPaperInviteShown == 0) && (regularLessonsProgress > 67 || totalLessonsProgress > 50)) ||
                       ((timesPaperInviteShown <= 1) && (regularLessonsProgress > 77 || totalLessonsProgress > 70) && remindLaterPaperInvite > 0) ||
                       ((timesPaperInviteShown <= 2) && (regularLessonsProgress > 93 || totalLessonsProgress > 75) && remindLaterPaperInvite > 0) ||
                       ((timesPaperInviteShown <= 3) && (regularLessonsProgress > 98 || totalLessonsProgress > 80)) ||
                       ((timesPaperInviteShown <= 4) && totalLessonsProgress > 99.9f)
                    )
                )
                {
                    // The email invite shows while no backend email is recorded, up to five times
                    // at rising progress thresholds, and the second and third showings need a
                    // remind-later answer. E.g. after one showing, regular progress 80 with
                    // remind-later set matches the second clause. Showing clears remind-later.
                    remindLaterPaperInvite = 0;
					PaperScene.TotalProgress = totalLessonsProgress;
                    CyvibexController.LoadPaperScene();

                    timesPaperInviteShown++;
                    showedEngagementScene = true;
                }
            }

            //------------------------------------------------
            var minTimeInLessons = Features.GetInt("minTimeToEngage", 60);
            Dbg.Log("totalTimeSpentOnLessons:" + totalTimeSpentOnLessons + " need:" + (minTimeInLessons + previousTimeOnLesson), Color.blue, false);

            // Rate, share and notify are considered only with an active lesson once lesson time
            // exceeds minTimeToEngage (default 60) beyond the time at the last engagement, and
            // only after minTasksToEngage (default 5) more finished tasks; mustShow passes both.
            if (!showedEngagementScene)
            {
                // if don't see the paper notification scene
                if (lastActiveLesson > 0 && totalTimeSpentOnLessons > minTimeInLessons + previousTimeOnLesson || mustShow)
                {
                    int forNewTasks = Features.GetInt("minTasksToEngage", 5);
                    Dbg.Log("Try show RATE/SHARE/NOTIFY: totalTasksFinished:" + totalTasksFinished +
                    " need:" + (forNewTasks + totalTasksFinishedWhenShareAsked), Color.blue, false);
                    if (totalTasksFinished >= forNewTasks + totalTasksFinishedWhenShareAsked || mustShow)
                    {
                        int tmpTimesQuestionAboutShareAsked = timesQuestionAboutShareAsked;
                        int tmpTimesQuestionAboutNotificationsAsked = timesQuestionAboutNotificationsAsked;
                        // The notification time counts as set when the user picked a minute, or
                        // when push permission was asked and refused.
                        var isTimeSet = Settings.UserNotifyMinute != -1 || (oneSignalHelper.DidAskForPushNotificationPermission() && !PlatformAPIs.isPushNotificationsPermissionGiven());
                        var isWelcomeDownloaded = Lesson.IsSystemSceneReady(CyvibexController.SystemLesson.WelcomeScene) && !Features.HasFlag("hideWelcome");
                        var anyLessonCompleted = totalLessonsDone > 0 || mustShow;
                        // Rate also requires a completed lesson unless forced.
                        var isRateDownloaded = Lesson.IsSystemSceneReady(CyvibexController.SystemLesson.RateScene) && !Features.HasFlag("hideRate") && anyLessonCompleted;
                        var isShareDownloaded = Lesson.IsSystemSceneReady(CyvibexController.SystemLesson.ShareScene) && !Features.HasFlag("hideShare");


                        // Candidates: rate never accepted, share accepted fewer than 3 times,
                        // notify asked fewer than twice. The choice below has its own thresholds,
                        // so this can pass without any scene opening.
                        if (timesRateAppPressed < 1 && isRateDownloaded
                            || timesShareWithFriendsPressed < 3 && isShareDownloaded
                            || tmpTimesQuestionAboutNotificationsAsked < 2 && !isTimeSet && isWelcomeDownloaded)
                        {
                            isNotifyQuestion = false;
                            isRateAppQuestion = false;
                            isShareAppQuestion = false;
                            // Notify is chosen only when it has never been asked before.
                            if (tmpTimesQuestionAboutNotificationsAsked == 0 && !isTimeSet && isWelcomeDownloaded)
                            {
                                isNotifyQuestion = true;
                            }
                            else
                            {

                                // Rate opens after more than 5 finished tasks if never shown, or
                                // after more than 50 if shown once and not accepted.
                                if (isRateDownloaded
                                    && (totalTasksFinished > 5 && timesRateAppShown < 1
                                        || totalTasksFinished > 50 && timesRateAppShown < 2 && timesRateAppPressed < 1))
                                {
                                    isRateAppQuestion = true;
                                }
                                else if (isShareDownloaded)
                                {

                                    // Share thresholds combine finished tasks with earlier
                                    // showings and presses, e.g. 40 tasks, shown once and never
                                    // pressed opens it; 130 tasks, shown twice and pressed once
                                    // opens it again.
                                    if (totalTasksFinished > 15 && timesShareWithFriendsShown < 1
                                        || totalTasksFinished > 35 && timesShareWithFriendsShown < 2 && timesShareWithFriendsPressed < 1
                                        || totalTasksFinished > 70 && timesShareWithFriendsShown < 2
                                        || totalTasksFinished > 120 && timesShareWithFriendsShown < 3 && timesShareWithFriendsPressed < 2)
                                    {
                                        isShareAppQuestion = true;
                                    }
                                }
                            }
                            Dbg.Log("Auto NTFY Cnt:" + tmpTimesQuestionAboutNotificationsAsked + " TimeSet:" + isTimeSet +
                            " | RATE timesShown:" + timesRateAppShown + " timesAccepted:" + timesRateAppPressed +
                            " | SHRE timesShown:" + timesShareWithFriendsShown + " timesAccepted:" + timesShareWithFriendsPressed, Color.blue, false);

                            if (isNotifyQuestion)
                            {
                                CyvibexController.LoadNotifyScene();
                                showedEngagementScene = true;
                            }
                            else if (isRateAppQuestion)
                            {
                                CyvibexController.LoadRateScene();
                                timesRateAppShown++;

                                showedEngagementScene = true;
                            }
                            else if (isShareAppQuestion)
                            {
                                CyvibexController.LoadShareScene();
                                timesShareWithFriendsShown++;

                                showedEngagementScene = true;
                            }
                            // Counted whenever a candidate existed, even when no scene was opened.
                            timesQuestionAboutShareAsked = tmpTimesQuestionAboutShareAsked + 1;
                            if (isNotifyQuestion)
                            {
                                timesQuestionAboutNotificationsAsked = tmpTimesQuestionAboutNotificationsAsked + 1;
                            }
                        }
                    }
                }
            }
        }
        // Baselines for the lesson-time, app-time and task thresholds move to the current values.
        if (showedEngagementScene)
        {
            previousTimeOnLesson = totalTimeSpentOnLessons;
            lastAppTimeSinceInstallShareAsked = timeSinceInstall;
            totalTasksFinishedWhenShareAsked = totalTasksFinished;
            timesSysSceneAutoShown++;
        }
        return showedEngagementScene;
    }

	/// <summary>
	/// Developer trigger cycling through engagement scenes. An index of -1 resets the counters and
	/// switches to -2, after which each call runs the forced decision. From 0, each call opens the
	/// next of notify, magnet, congratulations, rate, share, welcome and achievements, wrapping
	/// after 6.
	/// </summary>
	public  void ShowShareDialogue_Forced()
	{
		if(Settings.DeveloperMode) {
			if(sysSceneIdx == -1) {
				sysSceneIdx = -2;
				MaybeShowSystemScene_ResetAllCounters();
			}
		}
		switch (sysSceneIdx) {
			case -2:
				MaybeShowSystemScene(true); break;
			case 0: // notify
				CyvibexController.LoadNotifyScene(); break;
			case 1: // magnet
				PaperScene.ShowMagnet = true;
				CyvibexController.LoadPaperScene(); break;
			case 2: // congrats
				PaperScene.EngagementMode = true;
				CyvibexController.LoadPaperScene(); break;
			case 3:
				CyvibexController.LoadRateScene(); break;
			case 4:
			CyvibexController.LoadShareScene(); break;
			case 5:
			CyvibexController.LoadWelcomeScene(); break;
			case 6:
			PlayGamesScript.ShowAchievementsUI(); break;
		}
		if(sysSceneIdx>=0)sysSceneIdx++;
		if(sysSceneIdx>6) sysSceneIdx = 0;
	}
	/// <summary>
	/// Reports a share or rate action, with isRateAppQuestion choosing the request name.
	/// </summary>
	public void ShowShareDialogue_ActionCallback(bool didHelp, string action, string destination)
	{
		string _event = "shareAction";
		Dictionary<string, object> _param = new Dictionary<string, object>() { { "request", isRateAppQuestion ? "rate" : "share"}, { "action", action }, { "destination", destination }, { "timesShown", timesQuestionAboutShareAsked}, { "timesShared", timesShareWithFriendsPressed} };
		SendEvent(_event, _param);
	}

	/// <summary>
	/// Logs the engagement answer, defaulting to willHelp or cancel when none is given, then
	/// carries out an accepted action: rate and share count the press and open the store page or
	/// share sheet, notify suggests settings when push was refused and reschedules, welcome records
	/// when the reward was accepted.
	/// </summary>
	private void DoShare(string sceneName, bool isHelping, string response, string param = "")
	{
		SendEngagementResponceEvent(sceneName, !string.IsNullOrEmpty(response) ? response : (isHelping ? "willHelp" : "cancel"), param);

		if(isHelping) {
			if(sceneName == "rate") {
				timesRateAppPressed++;

				PlatformAPIs.GoToRateApp(true);
			} else if(sceneName == "share") {
				timesShareWithFriendsPressed++;
				PlatformAPIs.Share(Localization.Translate("TryThisApp") + " " + Localization.Translate("AppName") + " " + "http://lessons.example/getapp");
			} else if(sceneName == "notify") {
				if(oneSignalHelper.DidAskForPushNotificationPermission() && !PlatformAPIs.isPushNotificationsPermissionGiven()) {
					var dialog = Localization.Translate("pleaseEnablePush");
					PlatformAPIs.SuggestGoingToSettings(Localization.Translate("Notifications"), dialog);
				}
				ScheduleNotification();
			} else if(sceneName == "welcome") {
				Settings.WelcomeRewardAcceptedTimeSecUtc = TimeUtils.EpochSecondsFromTime(System.DateTime.Now);
			}
		}
	}

	public void OnSystemSceneEnd(string sceneName, bool isHelping, string response, string param = ""){
		DoShare(sceneName, isHelping, response, param);
	}

	#endregion LIFECYCLE_EVENTS
	//
	//
	#region SOUNDS
	private float timeSinceTouch4Start = 0;
	private float timeSinceTouch5Start = 0;
	private bool isTouch4 = false;
	private bool isTouch5 = false;
	// hot key (debug purpose)

	private int gotoTasksIdx = 0;
	private int gotoLnsIdx = 0;
	private int gotoLinksIdx = 0;
	/// <summary>
	/// Per frame: animates the loading bar until startup completes, tracks time and handles Escape;
	/// hotkeys, multi-touch gestures and effect-count keys work only in developer mode.
	/// </summary>
	private void Update () {
		if(!didMainStartCompleted)
		{
			var curTime = Time.realtimeSinceStartup;
			var deltaTime = curTime - stTime;
			// Linear spread from the jump point, e.g. 3.6 extra points over 0.025 s gives 1.8
			// points 0.0125 s in.
			var progress = animatedLoadingProgress + (additionalSplashProgressTime == 0
							 ? 0
							 : additionalSplashProgressPct * deltaTime/additionalSplashProgressTime);
			if(progress != progressLast) {
				progressLast = progress;
				LoadingProgress.Instance.SetProgress(progress);
			}
		}

		UpdateAppTime();
		if(Input.GetKeyDown(KeyCode.Escape) && CyvibexController.IsBackController) {
			// Escape is ignored until startup completes.
			if(!didMainStartCompleted)return;
			PlatformAPIs.StandaloneExitMenu();
		}
		if(!Settings.DeveloperMode)return;

		// Hotkeys are off while the dev panel, the lessons list, input or login dialogs,
		// text-entry tasks or system lessons are active, and while any chat is open.
		if(! DevPanel.IsShown
		   && Main.lastActiveScene != "LessonsListScene"
		   && !InputDialog.isInstance && !LoginDialog.IsInstance
		   &&	 (Task.CurrentTask == null ||
				  (Task.CurrentTask.type != "crossword" && Task.CurrentTask.type != "input_text"
				   && !Task.CurrentTask.lesson.isSystem))) {
			if(DBChat.currentRoom == null && CyvibexController.objectsTrf != null && CyvibexController.objectsTrf.Find("Chat") == null) {
				if(Input.GetKeyDown(KeyCode.C)) {
					Consolation.Console.ShowConsole();
				}
				if(Input.GetKeyDown(KeyCode.V)) {
					if(VideoScreen.videoScrTest == null) {
						VideoScreen.videoScrTest = VideoScreen.CreateVideoScreen(null,
																				 new Vector2(
																					 CyvibexController.ScreenWidth,
																					 CyvibexController.ScreenHeight),
																				 new Vector3(0, 0, -650f),
																				 CyvibexController.Fit.Best);
						var movie = Application.streamingAssetsPath + "/movie.mp4";
						if(System.IO.File.Exists(movie)) {
							VideoScreen.videoScrTest.PlayVideoByLocalPath(movie);
						} else {
							VideoScreen.videoScrTest.DownloadVideoAndPlay(
							"https://file-examples-com.github.io/uploads/2017/04/file_example_MP4_480_1_5MG.mp4");
						}
					} else {
						Destroy(VideoScreen.videoScrTest.gameObject);
						VideoScreen.videoScrTest = null;
					}
				}



				if(Input.GetKeyDown(KeyCode.P)) {
					CyvibexController.LoadPaperScene();
				}
				if(Input.GetKeyDown(KeyCode.W)) {
					ShowWelcomeIfNeeded(false, true);
				}
				if(Input.GetKeyDown(KeyCode.T)) {
					// Shift+T also sets accelerated testing, to true when auto-test is being
					// turned on.
					if(Input.GetKey (KeyCode.LeftShift)){
						Settings.AccelerateTest = !Settings.AutoTest;
					}
					Cyvibex.Utils.AutoTest.SwitchAutoTest(!Settings.AutoTest);
				}
				if (Input.GetKeyDown(KeyCode.B)){
					CyvibexController.LoadLabScene();
				}
				int[] sampleTasks = {
					// task ids to jump
					4783, //anim5_poems_cam_rewrite
					1546, // puzzle_alot
					1077, // character_writer
					885, // hello_card
					1542, // poem_with_pics
					1046, // anim2_worshipGod
					1118, // memory_2_bathroom

				};
				string[] localizations = { "en-us", "ru-ru", "en-gb", "uk-ua" };
				// G steps to the next sample task and L to the next localisation, then both jump
				// to the pair by deep link; the first G press opens task 1546 in en-us.
				if(Input.GetKeyDown(KeyCode.G) || Input.GetKeyDown(KeyCode.L)) {
					if(Input.GetKeyDown(KeyCode.G)) {
						gotoTasksIdx = (gotoTasksIdx + 1) % sampleTasks.Length;
					} else {
						gotoLnsIdx = (gotoLnsIdx + 1) % localizations.Length;
					}
					deepLinkCtrl.Goto("#/" + localizations[gotoLnsIdx] + "/level/96/" + sampleTasks[gotoTasksIdx]);
				}
				string[] links = { null , // bad url
						"", // full refresh from store (most often fail wihout internet)
						"#", // quick go home
						"#stage/", // from store
						"#prod/en-us", // from store localized or default, do not update lesons.json
						"#/ru-ru", // quick go home
						"#/ru-ru?file_ts=1", // quick go home
						"#/uk-ua/level2", // quick go home
						"#/ru-ru/levelA", // quick go home
						"#/uk-ua/level1/97", // quick go home
						"#/ru-ru/level1/96", // quick go home
						"#/uk-ua/level1/97/1269", // quick go home, do not update lesons.json
						"#stage/ru-ru/level1/96/1546",
						"#prod/uk-ua/level1/97/1271?file_ts=2",
						"#/uk-ua/level1/97/1271?file_ts=3",
						"#/ru-ru/level1/105",
						"#/ru-ru/level1/105/1099", // user info task, skippped
						"#/en-us/level1/340/6042", // last SB learn video in en
						"#/ru-ru//414/6029", //last SB learn video
				};
				// J steps through the test links; the index moves before use, so the first press
				// opens the entry at index 1.
				if(Input.GetKeyDown(KeyCode.J)) {
					gotoLinksIdx = (gotoLinksIdx + 1) % links.Length;
					deepLinkCtrl.Goto(links[gotoLinksIdx]);
				}

			}
		}

		// Four fingers held 1.5 s or more and then all lifted toggles auto-test; five fingers held
		// 3 s or more opens the console, and starting a five-finger touch cancels the four-finger
		// gesture.
		if(!isTouch4 && Input.touchCount == 4) {
			isTouch4 = true;
			timeSinceTouch4Start = Time.realtimeSinceStartup;
		} else if(isTouch4 && Input.touchCount == 0) {
			isTouch4 = false;
			if(Time.realtimeSinceStartup - timeSinceTouch4Start >= 1.5f) {
				Cyvibex.Utils.AutoTest.SwitchAutoTest(!Settings.AutoTest);
			}
		}

		if(!isTouch5 && Input.touchCount == 5) {
			isTouch5 = true;
			isTouch4 = false;
			timeSinceTouch5Start = Time.realtimeSinceStartup;
		} else if(isTouch5 && Input.touchCount == 0) {
			isTouch5 = false;
			if(Time.realtimeSinceStartup - timeSinceTouch5Start >= 3.0f) {
				Consolation.Console.ShowConsole();
			}
		}
		// The effect count stays within 3 to 5.
		if(Input.GetKeyDown(KeyCode.RightArrow)) {
			if(CyvibexController.iNumEff < 5) {
				CyvibexController.iNumEff++;
			}
		} else if(Input.GetKeyDown(KeyCode.LeftArrow)) {
			if(CyvibexController.iNumEff > 3) {
				CyvibexController.iNumEff--;
			}
		}
	}
	#endregion SOUNDS

	private void OnDestroy()
	{
	}

	/// <summary>
	/// Persists the new-font flag when the feature is on, then logs appQuit and ends the Amplitude
	/// session.
	/// </summary>
	private void OnApplicationQuit()
	{
		if(Features.HasFlag("enableNewFont")) {
			Settings.SetFlag(Settings.IsNewFont, true);
		}
		SendEvent("appQuit", new Dictionary<string, object>());
		AmplitudeS.Instance.EndSession();
	}
	// ========================================================================
	//
	//
	#region OTHER_SCENES_LOADING

	public bool isUpdatingL1(string l) {
		return updatingL1Table.ContainsKey(l);
	}
	/// <summary>
	/// Adds a language with its timestamp; returns false when a download for it is already in
	/// flight.
	/// </summary>
	private bool addToUpdatingL1Table(string l, ulong ts = 0) {
		if(updatingL1Table.ContainsKey(l)) {
			return false;
		} else {
			updatingL1Table.Add(l, ts);
			return true;
		}
	}
	/// <summary>
	/// Removes a language and reports whether it was present.
	/// </summary>
	private bool removeFromUpdatingL1Table(string l) {
		bool isFound = updatingL1Table.ContainsKey(l);
		if(isFound) {
			updatingL1Table.Remove(l);
		}
		return isFound;
	}
	// Routines


	public Coroutine TryToUpdateLessonsJsonCo = null;
	/// <summary>
	/// Starts a level1.json refresh for the current language unless one is already running; a
	/// request made while one runs is ignored and its callback never called. missingOldJson first
	/// cancels any in-flight request for the language.
	/// </summary>
	public void TryToUpdateLessonsJson(bool missingOldJson = false, bool force = false, ulong jumpTs = 0, Action<bool> callback = null)
	{
		string lang = Settings.Language;
		if(string.IsNullOrEmpty(lang))
			return; // could not determine the language for some reason

		if(TryToUpdateLessonsJsonCo == null) {
			if(missingOldJson) {
				CancelUpdateLessonsJson(lang);
			}
			TryToUpdateLessonsJsonCo = StartCoroutine(DoTryToUpdateLessonsJsonIe(missingOldJson, force, lang, jumpTs, callback));
		}
	}

	/// <summary>
	/// Clears pending new-lessons data and drops in-flight markers; an empty language clears all of
	/// them and their cache stamps, so the next refresh downloads.
	/// </summary>
	public void CancelUpdateLessonsJson(string language)
	{
		HomeScene.ClearNewLessonsJson();
		if(string.IsNullOrEmpty(language)) {
			Debug.Log("Cancelling " + updatingL1Table.Count + " downloads of level1.json for all languages");
			updatingL1Table.Clear();
			Settings.IntValueForKeyClearAll("L1CacheTsMin");
		} else   if(removeFromUpdatingL1Table(language)) {
			Debug.Log("Cancelling download of " + language + "/level1.json");
		}
	}
	/// <summary>
	/// Downloads the languages json only when none is stored and the server is reachable, waiting
	/// up to 3 seconds. When nothing new arrived in time, the stored copy, or the unpacked
	/// preloaded one when none is stored, is applied instead.
	/// </summary>
	public IEnumerator GetLanguagesJsonIe()
	{
		string curLangsJson = Storage.ReadString(Storage.GetLanguagesJsonPath());
		bool isCompleteA = false;
		bool isNewJson = false;
		if(string.IsNullOrEmpty(curLangsJson) && DownloadScript.IsServerReachable) {
			TryDwnlLanguagesJson(curLangsJson, delegate(bool isNew) {
				isNewJson = isNew;
				isCompleteA = true;
				isGetLanguagesJson = true;
			});
			float elapsedTime = 0;
			while(!isCompleteA && elapsedTime < 3) {
				elapsedTime += Time.deltaTime;
				yield return null;
			}
		}

		if(!isCompleteA || !isNewJson) {
			if(string.IsNullOrEmpty(curLangsJson)) {
				Storage.UnpackPreloadedLanguagesDataAndFlags();
				curLangsJson = Storage.ReadString(Storage.GetLanguagesJsonPath());
				if(!string.IsNullOrEmpty(curLangsJson)) {
					Dbg.Log("!!! Accept Preloaded/languages_data json !!!", Color.white, false);
				}
			}
			Localization.UpdateLangugesJson(curLangsJson, false);
		}

	}

	/// <summary>
	/// Downloads when the loaded languages timestamp differs from the stored one or is empty;
	/// otherwise reports no update at once.
	/// </summary>
	private void TryDwnlLanguagesJson(string curLangsJson, Action<bool> callback)
	{
		string prefTs = PlayerPrefs.GetString("languages_ts", string.Empty);
		if(Localization.languagesTs != prefTs || string.IsNullOrEmpty(Localization.languagesTs)) {
			DwnlLanguagesJson(curLangsJson, callback, prefTs);
		} else {
			callback(false);
		}
	}
	/// <summary>
	/// Replaces the languages json when the download is non-empty, differs from the current copy
	/// and Localization accepts it. The stored timestamp is updated on acceptance, or when nothing
	/// changed and no timestamp was stored yet.
	/// </summary>
	private void DwnlLanguagesJson(string curLangsJson, Action<bool> callback, string curLangTs = "")
	{
		var script = DownloadScript.InstantiateDownload(3);
		var jsonPath = Storage.GetLanguagesJsonPath();
		if(string.IsNullOrEmpty(curLangsJson)) {
			curLangsJson = Storage.ReadString(jsonPath);
		}
		var baseUrl = Storage.GetUrlFromPath(jsonPath);
		script.StartDownloadStringAsZip(baseUrl,
										Storage.GetUrlSuffixForTimestamp(0, true), false,
										(string newLangsJson) => {
			bool isNew =  !string.IsNullOrEmpty(newLangsJson) &&
				(string.IsNullOrEmpty(curLangsJson) || !curLangsJson.Equals(newLangsJson));
			bool isAccepted = false;
			if(isNew && Localization.UpdateLangugesJson(newLangsJson, true)) {
				Storage.WriteString(jsonPath, newLangsJson, false);
				isAccepted = true;
				Dbg.Log("!!! Accept New Languages json !!!", Color.white, false);
			}
			if(isAccepted || ((!isNew) && string.IsNullOrEmpty(curLangTs))) {
				// update ts in both cases
				PlayerPrefs.SetString("languages_ts", Localization.languagesTs);
			}
			callback(isAccepted);
		}
										);
	}

	/// <summary>
	/// Fetches the zipped additional-data json from the non-cached URL and reports whether features
	/// were updated from it.
	/// </summary>
	private void DwnlAdditionalDataJson(Action<bool> callback)
	{
		var script = DownloadScript.InstantiateDownload(2);
		string currentAddJson = Storage.ReadString(Storage.GetAddDataJsonPath());
		var baseUrl = Storage.GetUrlFromPathNoCache(Storage.GetAddDataJsonPath() + ".zip");

		script.StartDownloadStringAsZip(baseUrl, string.Empty, false,
										(string addJson) => {
			var isUpdate = FeaturesInit(currentAddJson, addJson);
			if(isUpdate) {
				Dbg.Log("!!! Update Features.Init", Color.green, false);
			}
			callback(isUpdate);
		});
	}

	/// <summary>
	/// Initialises features from the new json when it is non-empty and differs from the current
	/// one, otherwise from the current json; the file is rewritten only when the new json was used
	/// and accepted. An empty new json re-applies the current one.
	/// </summary>
	private bool FeaturesInit(string currentAddJson, string newAddJson)
	{
		bool isNew =  !string.IsNullOrEmpty(newAddJson) &&
			(currentAddJson == null || !currentAddJson.Equals(newAddJson));
		bool isInit  = Features.Init(isNew ? newAddJson : currentAddJson);
		bool isUpdate = false;
		if(isNew && isInit) {
			Storage.WriteString(Storage.GetAddDataJsonPath(), newAddJson, false);
			isUpdate = true;
		}
		return isUpdate;
	}

	/// <summary>
	/// Each flag is set when its startup fetch reports completion and is passed to music init.
	/// </summary>
	private bool isGetLanguagesJson = false;
	/// <summary>
	/// Loads feature data at startup. Without a stored copy, defaults are set and Start waits up to
	/// 10 seconds for the download; with one, features apply at once and the download re-applies
	/// them when it arrives. Production and local servers go through host detection, which hands
	/// back the json; other servers download directly.
	/// </summary>
	private IEnumerator GetAdditionalDataJsonIe()
	{
		string currentAddJson = Storage.ReadString(Storage.GetAddDataJsonPath());
		if(string.IsNullOrEmpty(currentAddJson)) {
			Features.Init(""); // set defaults
		}

		bool isComplete = false;
		if(Settings.ProductionServer || Settings.ApiServer == Settings.ApiServerEnum.Local) {
			// find host and download synchroneously
			DownloadScript.DetectReachableHost(
			delegate(string addJson) {
				FeaturesInit(currentAddJson, addJson);
				isComplete = true;
				isGetAddDataJson = true;
			});
		} else {
			DwnlAdditionalDataJson(delegate(bool isUpdate) {
				isComplete = true;
				isGetAddDataJson = true;
			});
		}
		if(string.IsNullOrEmpty(currentAddJson)) {
			float elapsedTime = 0;
			while(!isComplete && elapsedTime < 10) {
				elapsedTime += Time.deltaTime;
				yield return null;
			}
		} else {
			FeaturesInit(currentAddJson, string.Empty);
			isGetAddDataJson = true;
		}
	}
	private bool isGetAddDataJson = false;
	private bool isGetAppTextsAndInit = false;
	/// <summary>
	/// Downloads app texts only when no texts file exists and the server is reachable, waiting up
	/// to 500 frames; otherwise, or on timeout, SafeInit runs.
	/// </summary>
	private IEnumerator GetAppTextsAndInitIe()
	{
		bool isComplete = false;
		if(!Storage.FileExists(Localization.pathForFileDirectory + Localization.AppTextsFileNameByLang("")) && DownloadScript.IsServerReachable) {
			Localization.currentAppTextsAnyString = Localization.GetSuitableTexts(null, "");
			Localization.DownloadAppTextsAndInit(null, delegate() {
				isComplete = true;
				isGetAppTextsAndInit = true;
			});
			for(int i = 0; !isComplete && i < 500; ++i) {
				yield return null;
			}
		}
		if(!DownloadScript.IsServerReachable || !isComplete) { // error happened
			Localization.SafeInit(null, string.Empty); // cb is null  which is perfectly ok
		}
	}

	private GameObject infoObj = null;
	/// <summary>
	/// Wraps DoTryToUpdateLessonsJson so TryToUpdateLessonsJsonCo marks a running refresh. Unforced
	/// runs wait 0.1 s first; the wait for the result is capped at 500 frames, or 7777 when
	/// everything loads from the web, and then the handle is cleared even if the callback hasn't
	/// run yet.
	/// </summary>
	public IEnumerator DoTryToUpdateLessonsJsonIe(bool missingOldJson, bool force,
		string language, ulong jumpTs = 0, Action<bool> callback = null)
	{
		if(!force) {
			yield return new WaitForSeconds(0.1f);
		}

		bool isComplete = false;
		DoTryToUpdateLessonsJson(missingOldJson, force, language, jumpTs,
			delegate (bool res) {
			isComplete = true;
			if(callback != null) {
				callback(res);
			}
		});

		for(int i = 0; !isComplete && i < (Settings.LoadAllFromWeb ? 7777 : 500); ++i) {
			yield return null;
		}

		TryToUpdateLessonsJsonCo = null;
	}

	/// <summary>
	/// Chooses between the cached and a downloaded lessons json for the language. The cache is kept
	/// while the last successful fetch is at most 60 minutes old, the file exists, nothing forces a
	/// download, caching isn't disabled, and developer mode isn't on with a minute passed; a
	/// language never fetched reads -1 and counts as expired. Otherwise, unless a request is in
	/// flight, additional data, languages json, app texts and level1.json are fetched in turn.
	/// </summary>
	public void DoTryToUpdateLessonsJson(bool missingOldJson, bool force, string language, ulong jumpTs, Action<bool> callback)
	{
		// read old json and test if it is newer than 60 min
		int level = Settings.Level;
		var relPath = Storage.GetLessonsJsonPath(language, level);
		string currentJson = Storage.FileExists(relPath) ? Storage.ReadString(relPath) : null;
		var nowMinute = CurrentMinute();
		var cacheTsMinutePassed = nowMinute - Settings.IntValueForKey("L1CacheTsMin", language, -1);

		var cacheTsExpired = cacheTsMinutePassed > 60 || force;
		var cacheTsZeroAndDevMode = cacheTsMinutePassed > 0 && Settings.DeveloperMode;
		if((!cacheTsExpired) && (!missingOldJson) && (!string.IsNullOrEmpty(currentJson)) && (!cacheTsZeroAndDevMode) &&
		   !Settings.DisableCache) {
			Dbg.Log("Skipping " + language + "/level1.json update due to cache, old json is " + cacheTsMinutePassed + "min old", Color.magenta, false);
			if(callback != null) {
				callback(false);
			}
		} else {
			// download and cache
			ulong ts = jumpTs > 0 ? jumpTs : ((ulong)nowMinute)/60;
			if(!addToUpdatingL1Table(language, ts)) {
				Dbg.Log("Skipping " + language + "/level1.json update due to existing request, old json is " + cacheTsMinutePassed + "min old", Color.magenta, false);
				// already requested, next request will cause instant fill because of callback
				if(callback != null) {
					callback(false);
				}
			} else {
				Dbg.Log("Try update AdditionalDataJson, AppTexts, level1.json ", Color.green, false);
				DwnlAdditionalDataJson(delegate(bool isUpdate) {
					TryDwnlLanguagesJson(null, delegate(bool isUpd) {
						Localization.RefreshAppTextsFileMaybe(language, delegate() {
							TryDownloadLevel1Json(ts, jumpTs, relPath, language, force, currentJson, missingOldJson, callback);
						});
					});
					// A/B experiments are reapplied when features changed, without waiting for the
					// rest of the chain.
					if(isUpdate) {
						ABTesting.SetABtestingExperiments();
					}
				});
			}
		}
	}

	/// <summary>
	/// Downloads level1.json and handles the reply. A reply for a language no longer in
	/// updatingL1Table is discarded. An invalid reply clears the entry and, when the current
	/// language had no file, shows a network error. A valid reply stamps the cache minute; if it
	/// differs it is saved and, for the current language, passed to the home screen, otherwise the
	/// first available lesson is downloaded.
	/// </summary>
	private void TryDownloadLevel1Json(ulong ts, ulong jumpTs, string relPath, string language, bool force,
										string currentJson, bool missingOldJson, Action<bool> callback)
	{
		var url = Storage.GetUrlFromPath(relPath);
		// The cache-bypass suffix is used when forced, or in developer or no-cache mode without a
		// jump timestamp.
		var suffix = Storage.GetUrlSuffixForTimestamp(ts, ((jumpTs == 0) && (Settings.DeveloperMode || Settings.DisableCache)) || force);
		var script = DownloadScript.InstantiateDownload(2);
		script.StartDownloadStringAsZip(url, suffix, false, delegate(string json) {
			if(!updatingL1Table.ContainsKey(language)) {
				if(callback != null) {
					callback(false);
				}
				return;
			}
			JSONNode root = null;
			if(!Lesson.VerifyLessonsJson(json, out root)) {
				removeFromUpdatingL1Table(language);
				Debug.Log("Failed to " + (string.IsNullOrEmpty(json) ? "get" : "parse") + " new " + language + "/level1.json for " + language + ". Received <<" + json.Truncate4Log(200) + ">>");
				if(missingOldJson && language == Settings.Language) {
					HideLoadingIndicator();
					HideLoadingIndicatorSimple();
					DownloadScript.DownloadFailedCheckNetworkMessage("Failed to get new " + language + "/level1.json", false);
				}
				if(callback != null) {
					callback(false);
				}
			} else {
				Settings.IntValueForKey("L1CacheTsMin", language, CurrentMinute());
				if(string.IsNullOrEmpty(currentJson) || !currentJson.Equals(json)) {
					Dbg.Log("New " + language + "/level1.json is different. Current len " + (currentJson == null ? "NULL" : "" + currentJson.Length) + " vs " + json.Length, Color.cyan, false);
					Storage.WriteString(relPath, json, false);
					if(updatingL1Table.ContainsKey(language)) {
						removeFromUpdatingL1Table(language);  // mark that discoveried and saved
						if(language.Equals(Settings.Language)) {
							isLessonsJsonUpdated = true;
							HomeScene.StoreNewLessonsJson(json, language, root);
							HomeScene.MaybeRefreshLessons(true);
						} else {
							Debug.Log("Ignoring new " + language + "/level1.json as user switched to " + Settings.Language + " now");
						}
					}
					if(callback != null) {
						callback(true);
					}
				} else {
					removeFromUpdatingL1Table(language); // mark that discoveried and current
					if(language.Equals(Settings.Language)) {
						isLessonsJsonUpdated = true;
						Debug.Log("File " + language + "/level1.json is the same, no need to update lessons screen, but let's try to download the first lesson if it's not yet there");
						Lesson.DownloadFirstAvailableLesson();
					}
					if(callback != null) {
						callback(true);
					}
				}
				HomeScene.TestForAppUpdate();
			}
		});
	}

	/// <summary>
	/// Creates the simple timer once and reuses it until hidden.
	/// </summary>
	public void ShowLoadingIndicatorSimple()
	{
		if(simpleTimerObj == null) {
			simpleTimerObj = SimpleTimer.CreateInstance(null);
		}
	}
	public void HideLoadingIndicatorSimple()
	{
		if(simpleTimerObj != null) {
			Destroy(simpleTimerObj);
		}
	}
	public void ShowLoadingIndicator(bool bHidden = false, bool isSimple = true, float localPosY = 0f)
	{
		LoadingProgress.Instance.Show(bHidden, isSimple, localPosY);
	}
	public void HideLoadingIndicator()
	{
		LoadingProgress.Instance.Hide();
	}
	public bool IsLoadingIndicatorActive()
	{
		return LoadingProgress.Instance.gameObject.activeSelf;
	}
	/// <summary>
	/// Removes the top scene, then pops the one below and pushes it back as an overlay so its
	/// loadScene event is sent again; from Home, Dialog the stack becomes Home with a fresh event.
	/// </summary>
	public void UnloadTopSceneAndReturnToPrevious()
	{
		scenesStack.Pop();

		if(scenesStack.Count > 0) {
			SetSceneNameAndSendEvent(scenesStack.Pop(), true);
		}
	}

	/// <summary>
	/// Settings place the border just in front of the settings depth; dev settings open the console
	/// prefab instead.
	/// </summary>
	public void LoadSettings(bool isDevSettings = false)
	{
		SetFlavorFrame(CyvibexController.settingsScenePosZ + CyvibexController.padding * 0.5f);

		CleanScene();
		HomeScene.HideScene (true);

		// простые строки показываем консоль, отладку
		if (isDevSettings)
		{
			var go = (GameObject)Instantiate(Resources.Load("Prefabs/Scenes/Console"));
			go.name = "ConsoleScene";
		}
		else
		{
			SettingsScene.CreateSceneInstance(Localization.Translate("SettingsScene"));
		}
	}

	public void LoadInfoScene()
	{
		CleanScene();
		HomeScene.HideScene( true);
		InfoScene.CreateSceneInstance(Localization.Translate("InfoScene"));
	}

	public void LoadLanguageSelection()
	{
	}

	/// <summary>
	/// Only one text scene exists at a time; the previous one is destroyed first.
	/// </summary>
	public void LoadHowToPlay()
	{
		if(infoObj != null){
			Destroy(infoObj);
		}

		HomeScene.HideScene( true);
		infoObj = TextScene.CreateTextScene("HowToPlayScene", Localization.Translate("HowToPlay"), Localization.ArrayTranslate("InfoLessonsText"), 36).gameObject;
	}

	public void LoadAbout()
	{
		if(infoObj != null){
			Destroy(infoObj);
		}
		infoObj = TextScene.CreateTextScene("AboutScene", Localization.Translate("About"), Localization.ArrayTranslate("AboutLessonsText"), 36).gameObject;
	}

	/// <summary>
	/// The story text is created only while a lesson scene is open.
	/// </summary>
	public void LoadTextStory(string nameScene, string titleStr, string sVerse, string sRef)
	{
		if(infoObj != null){
			Destroy(infoObj);
		}
		if(CyvibexController._LessonScene != null){
			infoObj = TextScene.CreateBibleTextScene(nameScene, titleStr, sVerse, sRef).gameObject;
		}
	}

	public void LoadWizard()
	{
		ShowLoadingIndicatorSimple();
		HomeScene.HideScene (true);
		LoadSystemScene(CyvibexController.SystemLesson.WizardScene);
	}

	public void LoadShopScene()
	{
		HomeScene.HideScene (true);
		LoadSystemScene(CyvibexController.SystemLesson.Shop);
	}

	public void LoadAudioStoryScene()
	{
		HomeScene.HideScene (true);
		LoadSystemScene(CyvibexController.SystemLesson.StoryScene);
	}

	/// <summary>
	/// Opens a system scene by deep link built from its lesson's language and task id, e.g.
	/// #/en-us/level/1234; scenes without a task entry do nothing.
	/// </summary>
	private void LoadSystemSceneImmediate(CyvibexController.SystemLesson sceneName)
	{
		if(Lesson.systemTaskDic.ContainsKey(sceneName)) {
			var lang = Lesson.systemScene2LessonsMap[sceneName].language;
			var url = "#/" + lang + "/level/" + Lesson.systemTaskDic[sceneName];
			deepLinkCtrl.Goto(url, true);
		}
	}

	/// <summary>
	/// When the scene isn't ready in the current language, home is shown instead, and developers
	/// see why.
	/// </summary>
	private void LoadSystemScene(CyvibexController.SystemLesson sceneName)
	{
		if(Lesson.IsSystemSceneReady(sceneName)) {
			LoadSystemSceneImmediate(sceneName);
		} else {    // user language may changed to un-allowable
			string warn = "Scene " + sceneName + " doesn't exist in " + Settings.Language + " language";
			Debug.LogWarning(warn);
			CyvibexController.LoadHome(true);  // show home
			HomeScene.HideScene( false);
			if(Settings.DeveloperMode) {
				if(Lesson.systemTaskDic.ContainsKey(sceneName) && !Lesson.IsSystemSceneDownloaded(sceneName)) {

					DownloadScript.DownloadFailedCheckNetworkMessage(warn, false);

				} else {
					MessageBox.Show(warn, "System scene", 0, "", false);
				}
			}
		}
	}

	/// <summary>
	/// Returns home: stops voice-over, clears lesson objects, refreshes lessons and offers an
	/// engagement scene unless forced off or the previous lesson was a system one, so engagement
	/// scenes don't follow each other. Unused assets are unloaded only when no engagement scene
	/// opened.
	/// </summary>
	public void LoadHome(bool forceNotLoadSysScene)
	{
		if( CyvibexController.voiceOverAudio ) {
			CyvibexController.voiceOverAudio.StopAudio();
		}

		Lesson lastLesson = (CyvibexController._LessonScene != null ? CyvibexController._LessonScene.lesson : Lesson.GetCurrent());
		bool isPrevSys = lastLesson != null && lastLesson.isSystem;
		CleanScene();  // kill lesson scene and everything far from home scene
		HomeScene.MaybeRefreshLessons();
		LoadHome_noClearScene();
		HideLoadingIndicator();

		bool anyLessonShowed = false;
		if(!forceNotLoadSysScene && !isPrevSys) {
			anyLessonShowed = MaybeShowSystemScene();
		}
		if(!anyLessonShowed && CyvibexController.unloadUnusedAssetsNewMode) {
			Resources.UnloadUnusedAssets();
		}
		BackController.isBackPrevent = false;
        deepLinkCtrl.isGotoComplete = true;
		HomeScene.Instance.CheckNewChatMessages();
	}

	/// <summary>
	/// Shows home without clearing the scene; a pending jump is reset once home appears.
	/// </summary>
	private void LoadHome_noClearScene()
	{
		SetFlavorFrame();
		if(jumpToLessonNo > 0 && jumpToTaskId >= 0) {
			jumpToLessonNo = 0;
			jumpToTaskId = 0;

			Debug.Log("Done showing specific task, showing home screen.");
		}
		DialogM.Destroy();
		HomeScene.HideScene( false);
	}

	/// <summary>
	/// Normal lessons destroy the home scene unless KeepHomeScene is flagged, while system lessons
	/// only hide it so home returns intact. A garbage collection runs before the lesson scene is
	/// created, and the diamond button is paused.
	/// </summary>
	public void LoadLesson(bool isSysLesson)
	{
        if (!isSysLesson && !Settings.HasFlag("KeepHomeScene"))
        {
            HomeScene.DestroyInstance();
        }
        else
        {
            HomeScene.HideScene(true);
        }

		CleanScene();
		if(isSysLesson || jumpToLessonNo > 0) {
			Lesson.currentNumber = jumpToLessonNo;
		}
		GC.Collect();
		GC.WaitForPendingFinalizers();

		LessonScene.CreateInstance(CyvibexController.oObjects.transform, isSysLesson);
		var btn = DiamondScorePanel.Instance.GetComponent<ButtonS>();
		if(btn != null) {
			btn.IsPaused = true;
		}
	}

	public void LoadAccount()
	{
		HomeScene.HideScene(true);

		CleanScene();
		UserInfoScript.Instance.InitScene();
	}

	public void LoadLangScene()
	{
		HomeScene.HideScene(true);
		CleanScene();
		LangSelectionScene.CreateSceneInstance(null);
	}

	/// <summary>
	/// Builds the chat list. Tapping an item replaces the list with that room, loads its data and
	/// members, then shows it through ShowChat; members arriving later are added without
	/// duplicates. Back from the list returns home, and back from search refills the list and
	/// re-arms that back action.
	/// </summary>
	public void LoadChatList()
	{
		HomeScene.HideScene(true);
		CleanScene();
		var size = new Vector2(CyvibexController.ScreenWidth, CyvibexController.ScreenHeight);
		var bgColor = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.ShadeWhite];

		var cl = ChatView.Init<ChatList>("", size, CyvibexController.objectsTrf, new Vector3(), bgColor);
		cl.SubscribeOnItemClick(new System.Action<string>(id => {
			// clear current chat list ui
			GameObject.Destroy(cl.gameObject);

			var chat = ChatView.Init<ChatRoom>(id, size, CyvibexController.objectsTrf, new Vector3(), bgColor);
			chat.ShowChat(0, Localization.Translate("Loading"), null);
			chat.EnableBackButton = true;
			chat.SubscribeOnBackButton(new System.Action<int>(n => {
				chat.SetHeaderHeight(ChatView.defaultHeaderHeight);
				GameObject.Destroy(chat.gameObject);
				LoadChatList();
			}));

			var roomModel = new DBChatRoom(id);
			DBChat.ShowWaitingSprite();
			DBChat.GetChatRoom(roomModel, new System.Action<DBChatRoom>(r => {
				DBChat.currentRoom = r;
				chat.chatRoomType = (r.type == DBChatRoom.ChatRoomType.Public) ? ChatRoom.ChatRoomType.Public : ChatRoom.ChatRoomType.Private;
				DBChat.GetUsersForRoom (r, new System.Action<DBUser[]> (users => {
					foreach (var user in users) {
						if (user != null && !chat.members.ContainsKey (user.Id))
							chat.members.Add (user.Id, user.name);
					}
					DBChat.HideWaitingSprite (true);
					if (!string.IsNullOrEmpty (r.icon_path)) {
						Storage.GetTexture (r.icon_path, (Texture2D texture) => {
							ShowChat (chat, r, texture);
						});
					} else {
						ShowChat (chat, r, null);
					}
				}
				));

				DBChat.OnNewMember (DBChat.currentRoom, new System.Action<DBUser> (user => {
					if (user != null && !chat.members.ContainsKey (user.Id))
						chat.members.Add (user.Id, user.name);
				}
				));
			}));
		}
														));
		cl.ShowList(0, Localization.Translate("ChatList"), null);

		cl.EnableBackButton = true;
		cl.SubscribeOnBackButton(new System.Action<int>(n => {
			DBChat.HideWaitingSprite(true);

			// clear current chat list ui
			GameObject.Destroy(cl.gameObject);

			LoadHome(false);
		}
										));
		cl.SubscribeOnSearchBackClick(new System.Action(() => {
			cl.FillList();
			cl.SubscribeOnBackButton(new System.Action<int>(n => {
				// clear current chat list ui
				GameObject.Destroy(cl.gameObject);

				LoadHome(false);
			}));
		}
												));
	}
	/// <summary>
	/// Routes new, removed and edited messages from the database into the room view; the waiting
	/// sprite hides on the first new-message callback.
	/// </summary>
	private void DBEventSubscribes(ChatRoom chat, DBChatRoom r)
	{
		DBChat.ShowWaitingSprite();
		DBChat.OnNewMessage(r, DBChat.defaultMessagesLimit, DBChat.onNewMessageEndAt, new System.Action<DBMessage>(m => {
			DBChat.HideWaitingSprite(true);
			if (chat != null && m != null) chat.OnNewDBMessageHandler(m);
		}
																											   ));

		DBChat.OnRemoveMessage(r, new System.Action<DBMessage>(m => {
			if (chat != null && m != null) chat.RemoveMessage(m.Id);
		}
													   ));

		DBChat.OnChangeMessage(r, new System.Action<DBMessage>(m => {
			if (chat != null && m != null) chat.EditMessage(m.Id, m.text);
		}
													   ));
	}
	/// <summary>
	/// Shows a room and wires its actions. Back unsubscribes, records the visit and returns to the
	/// list. Scrolling to the top pages older messages with onNewMessageEndAt as cursor, moved to
	/// the first returned message; a page shorter than the limit marks history as fully loaded, and
	/// entries from the second-to-last down to the first are inserted on top.
	/// </summary>
	private void ShowChat(ChatRoom chat, DBChatRoom room, Texture2D texture)
	{
		chat.ShowChat(0, room.title, texture);
		chat.EnableBackButton = true;
		chat.EnableStickerPanel = true;

		DBEventSubscribes(chat, room);

		chat.SubscribeOnBackButton(new System.Action<int>(n => {
			chat.SetHeaderHeight(ChatView.defaultHeaderHeight);
			DBChat.UnsubscribeRoomEvents(room);
			DBChat.UpdateRoomLastVisitTime (room);
			DBChat.currentRoom = null;
			// clear current chat list ui
			GameObject.Destroy(chat.gameObject);

			LoadChatList();
		}
										));

		chat.SubscribeOnConfirmButton(new System.Action<string, string, ChatRoom.ConfirmMode>((messageId, msg, mode) => {
			if(mode == ChatRoom.ConfirmMode.Send) {
				DBChat.InsertMessage(DBChat.currentRoom, msg, 0, "", DBMessage.MessageType.Text);
			} else if(mode == ChatRoom.ConfirmMode.Edit) {
				var message = chat.GetMessage(messageId).dbm;
				message.text = msg;
				DBChat.UpdateMessage(message);
			}
		}
															  ));

		chat.SubscribeOnRemoveMessage(new System.Action<DBMessage>(m => {
			DBChat.DeleteMessage(m);
		}
														   ));

		var fetchedAllMessages = false;
		chat.SubscribeOnScrollToEdges(new System.Action<bool>(top => {
			if (top && !fetchedAllMessages) { // load older another limit
				DBChat.GetMessages(DBChat.currentRoom, DBChat.defaultMessagesLimit, DBChat.onNewMessageEndAt, new System.Action<DBMessage[]>(msgs => {
					if (DBChat.currentRoom != null) {
						fetchedAllMessages = msgs.Length < DBChat.defaultMessagesLimit; // set to true if we fetch all message
						if(msgs.Length > 0) {
							DBChat.onNewMessageEndAt = msgs[0].created_at;
						}
						for(var i = msgs.Length - 2; i >= 0; --i) {
								chat.InsertOnTop(msgs[i]);
						}
					}
				}));
			}
		}));
	}
	public void LoadAvatars()
	{
		HomeScene.HideScene(true);
		CleanScene();
		SetFlavorFrame();
		AvatarsScene.Instance.InitScene();
	}

	public void LoadActivationCode(bool isUserInfo, int sceneStartNum)
	{
		HomeScene.HideScene(true);

		CleanScene();
		ActivationCodeScene.Instance.InitScene(isUserInfo, sceneStartNum);
	}

	/// <summary>
	/// isRateAppQuestion records whether rate or share was opened, for the action callback.
	/// </summary>
	public void LoadShareScene()
	{
		HomeScene.HideScene(true);
		isRateAppQuestion = false;
		LoadSystemScene(CyvibexController.SystemLesson.ShareScene);
	}
#region SystemScenesLoading
	public void LoadRateScene()
	{
		HomeScene.HideScene(true);
		isRateAppQuestion = true;
		LoadSystemScene(CyvibexController.SystemLesson.RateScene);
	}

	public void LoadWelcomeScene()
	{
		HomeScene.HideScene(true);
		LoadSystemScene(CyvibexController.SystemLesson.WelcomeScene);
	}
#region LoadNotifyScene
	public void LoadNotifyScene()
	{
		HomeScene.HideScene(true);
		LoadSystemScene(CyvibexController.SystemLesson.NotifyScene);
	}
#endregion LoadNotifyScene
#region LoadPaperScene
	public void LoadPaperScene() {
		HomeScene.HideScene(true);
		LoadSystemScene(CyvibexController.SystemLesson.PaperScene);
	}
#endregion LoadPaperScene
#region LoadLabScene
	public void LoadLabScene() {
		HomeScene.HideScene(true);
		LoadSystemScene(CyvibexController.SystemLesson.LabScene);
	}
#endregion LoadLabScene
#endregion SystemScenesLoading
	private bool isShareAppQuestion = false;
	private bool isRateAppQuestion = false;
	private bool isNotifyQuestion = false;
	/// <summary>
	/// Ends onboarding by persisting the wizard flag when it was being shown.
	/// </summary>
	public void OnAccountSceneDone()
	{
		UnloadTopSceneAndReturnToPrevious();
		if(isShowingWizard) {
			isShowingWizard = false;
			isWizardShown = true;
			PlayerPrefs.SetInt("wizard_shown", 1);
		}
	}


	/// <summary>
	/// sysSceneIdx is the position in the developer engagement cycle; previousTimeOnLesson is the
	/// lesson time at the last engagement scene.
	/// </summary>
	private string[] shareButtonNames;
	private float previousTimeOnLesson = 0;
	private int sysSceneIdx = 0;
	public void ResetLastLessonId()
	{
		Settings.LastLessonId = 0;
		Settings.LastTaskId = 0;
		jumpToLessonNo = 0;
		jumpToTaskId = 0;
	}

	/// <summary>
	/// Marks the jump lesson as current when it is downloaded, without loading it.
	/// </summary>
	public void LoadLessonFromDeepLink(bool isSysLesson)
	{
		Lesson lesson = Lesson.GetLessonByNumber(jumpToLessonNo);
		if(lesson != null && lesson.IsDownloaded) {
			lesson.SetCurrent(lesson.groupName);
		}
	}

	/// <summary>
	/// Opens a downloaded lesson at taskId and returns true, or false when the lesson is missing or
	/// not downloaded. isDirectToTask keeps lessonId in jumpToLessonNo; otherwise it is zeroed.
	/// </summary>
	public bool StartSpecificLesson(int lessonId, int taskId, bool isDirectToTask = false)
	{
		Lesson lesson = Lesson.GetLessonByNumber(lessonId);
		bool isStarted = false;
		if(lesson != null && lesson.IsDownloaded) {
			CleanScene();
			jumpToTaskId = taskId;
			if(!isDirectToTask) {
				jumpToLessonNo = 0;
			} else {
				jumpToLessonNo = lessonId;
			}

			lesson.SetCurrent(lesson.groupName);
			CyvibexController.LoadLesson(false);
			UnityEngine.Debug.Log("Restarting a lesson #" + lesson.number + " at task #" + taskId);
			lesson.PredownloadNextLesson();
			isStarted = true;
		}
		return isStarted;
	}

	/// <summary>
	/// Restarts when asked or when a lesson is due after an engagement scene; the flag is cleared
	/// either way, and home shows when no lesson restarted.
	/// </summary>
	public void RestartLessonOrGoHome(bool isRestart)
	{
		bool isRestarted = false;
		if(isRestart ||  startingNextLessonAfterEngagement) {
			isRestarted = RestartLesson();
		}
		startingNextLessonAfterEngagement = false;

		// start last or it's next available lesson
		if(!isRestarted) {
			CyvibexController._LessonNavigation.GoHome();
		}
	}

	[HideInInspector] public bool startingNextLessonAfterEngagement = false;
	[HideInInspector] public bool didMainStartCompleted = false;
	[HideInInspector] public bool didMainStartCompletedWithHome = false;
	/// <summary>
	/// Reopens the last saved lesson when it exists, is downloaded, visible and not a system
	/// lesson. It needs a positive lesson id, and a non-negative task id unless a lesson is due
	/// after engagement.
	/// </summary>
	public bool RestartLesson()
	{
		int lastLessonId = Settings.LastLessonId;
		int lastTaskId = Settings.LastTaskId;
		bool isRestarted = false;

		if(lastLessonId > 0) {
			if(lastTaskId >= 0 || startingNextLessonAfterEngagement) {
				Lesson lastLesson = Lesson.GetLessonByNumber(lastLessonId);
				bool isLastDwnl =  lastLesson != null && lastLesson.IsDownloaded;
				if(lastLesson != null && isLastDwnl &&
				   !lastLesson.isSystem && lastLesson.IsVisible) {
					isRestarted = StartSpecificLesson(lastLessonId, lastTaskId);
				} else {
					Dbg.Log("can't show previous lesson as it's " + (lastLesson == null ? "null" : !isLastDwnl ? "not downloadled" :
						lastLesson.isSystem ? "system" : !lastLesson.IsVisible ? "not visible" : "???"), Color.cyan, false);

				}
			}
		}
		return isRestarted;
	}


	/// <summary>
	/// Tears down lesson-level UI: hand helper, transition, lesson scene, dialogs and every child
	/// of the objects root except those whose names contain Home or _score or equal LessonScene,
	/// TopBar or BorderG4k. Score panels return to mode 1.
	/// </summary>
	public void CleanScene()
	{
		HandHelper.AnimHelperStop(false); // stop input to hand if not stopped OK
		HandHelper.DestroyGO();

		TransitionScreen.DestroyInstance();

		LessonScene.DestroyInstance(true);

		if(InputDialog.isInstance) {
			InputDialog.DestroyInstance();
		}
		if(DialogM.isShown()) {
			DialogM.Destroy();
		}

		foreach(Transform child in CyvibexController.oObjects.transform) {

			if(child.name.IndexOf("Home") == -1 &&
			   child.name != "LessonScene" &&
			   child.name.IndexOf("_score") == -1 &&
			   child.name != "TopBar" &&
			   child.name != "BorderG4k") {
				GameObject.Destroy(child.gameObject);
			}
		}
		DiamondScorePanel.Instance.SetVisibilityMode(1);
		StarScorePanel.Instance.SetVisibilityMode(1);
		if(CyvibexController.unloadUnusedAssetsNewMode) {
			Resources.UnloadUnusedAssets();
		}
	}
	#endregion OTHER_SCENES_LOADING


	private bool didGetNotificationTap = false;
	/// <summary>
	/// True after a tap this run, or when the platform reports a positive local notification count.
	/// </summary>
	private bool isNotificationTap()
	{
		return didGetNotificationTap || PlatformAPIs.localNotificationsCount() > 0;
	}
	#region NOTIFICATIONS

	/// <summary>
	/// A tap within 3 s of coming to the foreground, after startup, may show the welcome scene.
	/// </summary>
	public void OnNotificationTap()
	{
		didGetNotificationTap = true;

		float _timeDiff = Time.realtimeSinceStartup - timeOfLastForegroundEvent;
		if(didMainStartCompleted && _timeDiff < 3.0f) {
			ShowWelcomeIfNeeded(true);
		}
	}

	/// <summary>
	/// Decides whether the welcome scene is due. Every case needs the app away longer than
	/// welcomeMinBg (default 60 s) since the saved foreground stamp, plus one of: a set
	/// notification time that has passed and lies more than welcomeMinBg after that stamp;
	/// welcomeTimeSinceLast (default 3600 s) since the last welcome and rewardTimeSinceLast
	/// (default 25200 s) since the last accepted reward; or a tap once the welcome interval passed.
	/// E.g. away 200 s, welcome 5000 s ago, reward 30000 s ago: shown.
	/// </summary>
	private bool TestIfShouldShowWelcome(bool afterTap = false)
	{
		bool isAutoTestSysScenes = Settings.AutoTestSysScenes && Settings.DeveloperMode;
		bool isShow = false;
		long now = TimeUtils.EpochSeconds;
		long timeComeToFg = Settings.LastTimeRunningInForeground;
		long howLongInBg = timeComeToFg > 0 ? now - timeComeToFg : 0;
		long welcomeMinBg = Features.GetInt("welcomeMinBg", 60);
		long welcomeTimePassed = isAutoTestSysScenes ? 120 : Features.GetInt("welcomeTimeSinceLast", 3600);
		long rewardTimePassed = isAutoTestSysScenes ? 420 : Features.GetInt("rewardTimeSinceLast", 7 * 3600);
		long t = Settings.UserNotifyTimeActuallySetSecUtc;
		// A missing welcome stamp is set to now, so the reward path waits a full interval after
		// install.
		if(Settings.WelcomeShownTimeSecUtc <= 0) Settings.WelcomeShownTimeSecUtc = TimeUtils.EpochSeconds;
		long now_lastFriendsInviteSent = TimeUtils.EpochSeconds - Settings.WelcomeShownTimeSecUtc;
		long now_lastWelcomeRewardAccepted = TimeUtils.EpochSeconds - Settings.WelcomeRewardAcceptedTimeSecUtc;

		bool isNotifyActivated = t > -1;
		// notify.t < lastTimeComeToFg && now > notify.t + 1h 	// show on lastTimeComeToFg - typical case
		bool isTimeWake = now >= t && timeComeToFg > 0 && ((timeComeToFg + welcomeMinBg) < t) && isNotifyActivated;
		bool isTimeRew = now_lastFriendsInviteSent > welcomeTimePassed &&
			now_lastWelcomeRewardAccepted > rewardTimePassed;
		afterTap = afterTap && (now_lastFriendsInviteSent > welcomeTimePassed);
		bool isEnoughInBg = howLongInBg > welcomeMinBg;
		if((isTimeWake || isTimeRew || afterTap) && isEnoughInBg) {
			string msg = afterTap ? "afterTap" :
				isTimeWake ? "wokeAfterNotif" : isTimeRew ? "enoughSinceWelc" : "??";
			Dbg.Log("Will be showing welcomeScene because of <" + msg + ">, delays were " +
				now_lastFriendsInviteSent + " and " + howLongInBg +
				" sec, actuallySetSecUtc=" + t, Color.green, false);
			isShow = true;
		}
		return isShow;
	}

	/// <summary>
	/// Opens the welcome scene when startup is done, it isn't already on top, mini-game mode is
	/// off, the user's age is set, welcome isn't hidden, the scene is downloaded, and timing allows
	/// or forceShow is set; the shown time is recorded.
	/// </summary>
	private bool ShowWelcomeIfNeeded(bool afterTap = false, bool forceShow = false)
	{
		bool isShow = false;
		if(didMainStartCompleted &&
		   lastActiveScene != "WelcomeScene" && !CyvibexController.isMiniGameMode &&
		   Settings.UserAge >= 1 && !Features.HasFlag("hideWelcome")) {
			bool isLsnReady = Lesson.IsSystemSceneDownloaded(CyvibexController.SystemLesson.WelcomeScene);
			bool isShouldShow = TestIfShouldShowWelcome(afterTap);
			if(isLsnReady && (isShouldShow || forceShow)) {
				Dbg.Log("Will be showing welcomeScene" + (afterTap ? "because notification was tapped" : ""), Color.green, false);
				CyvibexController.LoadWelcomeScene();
				Settings.WelcomeShownTimeSecUtc = TimeUtils.EpochSecondsFromTime(System.DateTime.Now);
				isShow = true;
			}
		}
		return isShow;
	}

	private void EngamentFlow_OnAppStart()
	{
	}

	/// <summary>
	/// After home is ready, reads the launch deep link and follows the part after the first /#,
	/// e.g. a link ending /#/ru-ru/level1/96 goes to /ru-ru/level1/96.
	/// </summary>
	public void CheckDeepLinkActivated()
	{
		if(!didMainStartCompletedWithHome) { // sure that at invisible home subscenes didMainStartCompleted can't be true
			return;
		}
		PlatformAPIs.GetDeepLink(delegate(string url) {
			if(!string.IsNullOrEmpty(url) && url.IndexOf("/#") > -1) {
				var str = url.Split(new string[] {"/#"}, StringSplitOptions.None);
				if(!string.IsNullOrEmpty(str[1])) {
					deepLinkCtrl.Goto(str[1], false, true);
				}
			}
		});
	}

	/// <summary>
	/// Later foregrounds refresh the lessons json, may show welcome and set up audio. With
	/// notifications enabled, the first foreground or one after more than 3 s reschedules them and
	/// records the counters and times later checks compare against.
	/// </summary>
	private void EngagementFlow_OnForeground(float delta)
	{
		if(isFirstForeground) {
			EngamentFlow_OnAppStart();
		} else {
			TryToUpdateLessonsJson();
			ShowWelcomeIfNeeded(isNotificationTap());
			PlatformAPIs.SetupAudioSession();
		}
		Cyvibex.Models.Account.Current.RefreshEmailToken();

		if(AppConfig.EnableLocalNotification) {
			if(isFirstForeground || delta > 3f) {
				ScheduleNotification();
				taskFinishedAtScheduleNotification = totalTasksFinished;
				lessonsStartedAtScheduleNotification = totalLessonsStarted;
				Settings.TimeCameToForeground = TimeUtils.EpochSeconds;
				timeOfLastForegroundEvent = Time.realtimeSinceStartup;
			}
		}
		isFirstForeground = false;
	}

	/// <summary>
	/// Task and lesson totals at the last reschedule, compared in EngagementFlow_OnBackground.
	/// </summary>
	private int lessonsStartedAtScheduleNotification = 0;
	private int taskFinishedAtScheduleNotification = 0;
	/// <summary>
	/// Reschedules notifications when more than 3 tasks finished or a new lesson started since the
	/// last schedule and delta exceeds 3 s; otherwise only language notifications are checked. The
	/// background time is stored.
	/// </summary>
	private void EngagementFlow_OnBackground(float delta)
	{
		if(AppConfig.EnableLocalNotification) {
			if(((totalTasksFinished > 3 + taskFinishedAtScheduleNotification) ||
			   totalLessonsStarted > lessonsStartedAtScheduleNotification) && delta > 3f) {
				Dbg.Log("Re-scheduling notif because of " + (totalTasksFinished - taskFinishedAtScheduleNotification) + " new tasks " +
					" and " + (totalLessonsStarted - lessonsStartedAtScheduleNotification) + " new lessons started", Color.green, false);
				ScheduleNotification();
			} else {
				PlatformAPIs.CheckLangNotifications();
			}
		}
		Settings.TimePutToBackground = TimeUtils.EpochSeconds;
		CyvibexController.isVolumeTooLowWasShown = false;
	}

	/// <summary>
	/// Starting at -7 lets the 12 s guard in UpdateAppTime lift 5 s after launch, before any
	/// foreground event.
	/// </summary>
	private float timeOfLastForegroundEvent = -7;
	private bool isFirstForeground = true;
	/// <summary>
	/// Builds the text for the notification daysOffset days out. Offset 0 with consistent counters
	/// picks a key from progress; other offsets or inconsistent counters use the rotating universal
	/// set. E.g. 1 started, 0 finished and 2 tasks done with downloads gives pn_lsn0_less3task_; 3
	/// started, 3 finished, 1 done gives pn_lsn2_goAheadLess70_. A variant is then chosen,
	/// translated and its placeholders filled.
	/// </summary>
	private static string PnPersonalizedMessage(int daysOffset)
	{
		string notify_key = "pn_";
		string personalized_notify;
		string personalized_notify_template;
		string personalized_part = null;
		string personalized_notify_part = "";

		int availableLessons = Lesson.PublishedCount;
		int totalLessonsDownloaded = totalDownloadsDone;

		Lesson currentLesson = null;
		Task currentTask = null;
		if(daysOffset == 0) {
			UnityEngine.Debug.Log ("-----TRY GENERATE NOTIFY, availableLessons=" + availableLessons + ", downloaded=" + totalLessonsDownloaded +
				", totalLessons: Started=" + totalLessonsStarted + ", Finished=" + totalLessonsFinished + ", Done=" + totalLessonsDone +
				 ", totalTasks: Started=" + totalTasksStarted + ", Finished=" + totalTasksFinished + ", Done=" + totalTasksDone +
				 ", lastActiveLesson=#" + lastActiveLesson + ", currenLevel=" + Settings.LevelOfDifficulty
			);
		}

		if(daysOffset > 0 || totalLessonsStarted < totalLessonsFinished || totalLessonsFinished < totalLessonsDone) {
			notify_key += "universal_";
		} else {
			if(totalLessonsDownloaded == 0) {
				notify_key += "lsn0_failDownload_";
			} else {
				notify_key += totalLessonsStarted > 1 ? "lsn2_" : "lsn0_";
				if(totalLessonsStarted == 0) {
					notify_key += "letsBegin_";
				}

				if(totalLessonsStarted == 1 && totalLessonsFinished == 0) {
					if(totalTasksFinished <= 3) {
						notify_key += "less3task_";
					} else {
						notify_key += "more3task_";
					}
				}

				if(totalLessonsStarted == 1 &&
				   totalLessonsFinished == 1 && totalLessonsDone == 0) {
					notify_key += "stuck_";
				}

				if(totalLessonsStarted == 1 && totalLessonsDone == 1) {
					notify_key += "goAhead_";
				}

				if(totalLessonsStarted > 1) {
					// for not done
					if(totalLessonsStarted > totalLessonsDone) {
						int diff = totalLessonsStarted - totalLessonsFinished ;
						if(diff == 1) {
							notify_key += "stuck_";
						}
						if(diff > 1) {
							notify_key += "moreStuck_";
						}
						if(totalLessonsStarted == totalLessonsFinished) {
							if(totalLessonsDone < 0.7f * totalLessonsFinished) {
								notify_key += "goAheadLess70_";
							} else {
								notify_key += "goAheadMore70_";
							}
						}
					} else {
						// for all done
						if(totalLessonsDone == availableLessons) {
							notify_key += "allFinished_";
						} else if(totalLessonsDone < 0.7f * availableLessons) {
							notify_key += "goAhead_";
						} else {
							notify_key += "moreOthers_";
						}
					}
					// The music key replaces the whole key while the user isn't listening to music
					// and diamonds plus the welcome reward reach 200.
					if(!userListeningMusic &&
					  (Scores.TotalAdditionalScores + Features.welcomeback_reward) >= 200
					  ) {
						notify_key = "pn_music_";
					}
				}
			}
		}

		// Universal texts rotate in order through their count and wrap to 0; other keys pick a
		// random variant in [0, count).
		if(notify_key.Contains("universal")) {
			// universal is not random
			personalized_notify_template = notify_key + Settings.UniversalNotifyNum;
			int notifyNum = (Settings.UniversalNotifyNum + 1);
			Settings.UniversalNotifyNum = notifyNum;
			if(notifyNum > (Localization.GetKeyCount(notify_key) - 1)) {
				Settings.UniversalNotifyNum = 0; // restart;
			}
		} else {
			// choose random one
			personalized_notify_template = notify_key + UnityEngine.Random.Range(0, Localization.GetKeyCount(notify_key));
		}
		personalized_notify = Localization.Translate(personalized_notify_template);
		string toLsnTag = Localization.GetTagForKey(personalized_notify_template);
		// A titleDescNext tag appends the next available lesson's title when the text has no title
		// placeholder.
		if(!string.IsNullOrEmpty(toLsnTag) && toLsnTag.Contains("titleDescNext")) {
			currentLesson = Lesson.GetLessonByNumber(lastActiveLesson);
			if(currentLesson != null) {
				currentLesson = Lesson.GetNextAvailableLesson(currentLesson.Index);
			}
		}

		if(personalized_notify.Contains("<welcomeback_reward>")) {
			personalized_notify = personalized_notify.Replace("<welcomeback_reward>", Features.welcomeback_reward + "");
		}
		if(personalized_notify.Contains("<title_description>")) {
			personalized_part = "<title_description>";
			currentLesson = Lesson.GetLessonByNumber(lastActiveLesson);
		}
		if(personalized_notify.Contains("<title_description_next>")) {
			personalized_part = "<title_description_next>";
			currentLesson = Lesson.GetLessonByNumber(lastActiveLesson);
			if(currentLesson != null) {
				currentLesson = Lesson.GetLessonByIndex(currentLesson.Index + 1);
			}
		}
		// Picks a random lesson other than the last active, synthetic or system ones; skipped with
		// one lesson or fewer, and stops when an index yields null.
		if(personalized_notify.Contains("<title_description_another>")) {
			personalized_part = "<title_description_another>";
			if(availableLessons > 1)
				do {
					currentLesson = Lesson.GetLessonByIndex(UnityEngine.Random.Range(0, Lesson.Count));
				} while(currentLesson != null && (currentLesson.number == lastActiveLesson ||
												  currentLesson.isSynthetic || currentLesson.isSystem));
		}
		if(currentLesson != null) {
			personalized_notify_part = currentLesson.title;
		}
		if(personalized_part != null) {
			personalized_notify = personalized_notify.Replace(personalized_part, personalized_notify_part);
		} else {
			if(!string.IsNullOrEmpty(toLsnTag) && !string.IsNullOrEmpty(personalized_notify_part)) {
				personalized_notify = personalized_notify + " " + personalized_notify_part;
			}
		}

		personalized_part = null;
		if(personalized_notify.Contains("<task_type>")) {
			personalized_part = "<task_type>";
			currentLesson = Lesson.GetLessonByNumber(lastActiveLesson);
			if(currentLesson != null) {
				currentTask = currentLesson.CurrentTaskScript != null ? currentLesson.CurrentTaskScript.CurrentTask : null;
			}
		}
		if(personalized_notify.Contains("<task_type_next>")) {
			personalized_part = "<task_type_next>";
			currentLesson = Lesson.GetLessonByNumber(lastActiveLesson);
			if(currentLesson != null) {
				currentTask = currentLesson.GetTaskByIndex(currentLesson.GetCurrentTaskIndex() + 1);

			}
		}
		// The task type name is translated from its thumbnail alias; an untranslated alias becomes
		// empty.
		if(currentTask != null) {
			personalized_notify_part = Localization.Translate(Task.ThumbnailAliasFromType(currentTask.type));
			if(personalized_notify_part == Task.ThumbnailAliasFromType(currentTask.type)) {
				personalized_notify_part = "";
			}
		}
		if(personalized_part != null) {
			personalized_notify = personalized_notify.Replace(personalized_part, personalized_notify_part);
		}

		// oops no such key in map, fix.
		if(personalized_notify == personalized_notify_template) {
			// Translate returning the key unchanged is taken as a missing text: the next universal
			// text is used, and a fixed English sentence if that is missing too.
			personalized_notify_template = "pn_universal_" + Settings.UniversalNotifyNum;
			int notifyNum = (Settings.UniversalNotifyNum + 1);
			Settings.UniversalNotifyNum = notifyNum;
			if(notifyNum > (Localization.GetKeyCount("pn_universal_") - 1)) {
				Settings.UniversalNotifyNum = 0; // restart;
			}
			personalized_notify = Localization.Translate(personalized_notify_template);
			if(personalized_notify == personalized_notify_template) {
				personalized_notify = "You've earned 100 new diamonds - use them for hints or songs! ";
			}
		}

		UnityEngine.Debug.Log("-----SET NOTIFY: " + personalized_notify_template + "=" + personalized_notify);

		return personalized_notify;
	}

	/// <summary>
	/// Starts scheduling on the main instance, and does nothing before Awake has run.
	/// </summary>
	private static void ScheduleNotification()
	{
		if(mainScpt != null) {
			mainScpt.StartCoroutine(mainScpt.ScheduleNotificationIe());
		}
	}

	/// <summary>
	/// Replaces all scheduled notifications once startup completes. With no chosen minute and cold
	/// notifications allowed, 3 go out coldNotifPeriod (default 48) hours apart, the first one
	/// period from now. With a chosen minute of day, 5 go out hotNotifPeriod (default 24) hours
	/// apart from that minute today, or tomorrow when now is 12 minutes before it or later: for
	/// minute 1200, at 19:00 the first is today 20:00, at 19:50 tomorrow 20:00. Developer mode on
	/// non-production servers uses shorter debug timings.
	/// </summary>
	private IEnumerator ScheduleNotificationIe()
	{
		while(!didMainStartCompleted) {
			yield return new WaitForSeconds(0.2f);
		}

		bool isDebugNotify = Settings.DeveloperMode && !Settings.ProductionServer;
		var curSchedStartMinute = Settings.UserNotifyMinute;
		var now = DateTime.Now;
		long defaultPeriodMSec = isDebugNotify ? 3600000L : 1814400000L;

		int repeats = 0;
		int hotPeriod = Features.GetInt("hotNotifPeriod", 24);
		int minuteOffset = 0;

		if(curSchedStartMinute == -1 && !Features.HasFlag("noColdNotifications")) {
			hotPeriod = Features.GetInt("coldNotifPeriod", 48);
			if(isDebugNotify) {
				now = now.AddSeconds(600);
			} else {
				now = now.AddHours(hotPeriod);
			}
			repeats = 3;
		} else if(curSchedStartMinute > -1) {
			var nowMin = now.TimeOfDay.TotalMinutes;
			minuteOffset = (curSchedStartMinute/60)
						   - 10; // debug param offset minutes for delivery to be able to see message
			now = now.Date;
			now = now.AddMinutes(isDebugNotify ? nowMin + minuteOffset : curSchedStartMinute);
			if(nowMin >= (curSchedStartMinute - 12) && !isDebugNotify) {
				// negative value if !isDebugNotify; bug with ios local notify
				now = now.AddHours(24);
			}
			repeats = 5;
		}

		PlatformAPIs.CheckNotifications();
		long nowSecUtc = TimeUtils.EpochSecondsFromTime(now);
		_ = Settings.UserNotifyTimeActuallySetSecUtc;

		PlatformAPIs.ClearAllNotifications(); // always override
		// With no repeats nothing is scheduled after clearing, and the stored set time stays
		// unchanged.
		if(repeats > 0) {
			Debug.Log("Local_Notification: " + repeats + " notification alerts " +
				hotPeriod + "h apart scheduled for " + now);
			for(int i = 0; i < repeats; i++) {
				PlatformAPIs.ScheduleNotification(PnPersonalizedMessage(i), now,
												   defaultPeriodMSec);
				if(isDebugNotify) {
					now = now.AddMinutes(minuteOffset); // hot notification debug timing
				} else {
					now = now.AddHours(hotPeriod);
				}
			}
			// The stored set time is that of the first notification, which TestIfShouldShowWelcome
			// compares against.
			Settings.NotifyCount = repeats;
			Settings.UserNotifyTimeActuallySetSecUtc = nowSecUtc;
		}

		PlatformAPIs.CheckLangNotifications();
	}

	/// <summary>
	/// Clears notifications and resets the notify and welcome stamps to -1, which the checks above
	/// treat as unset.
	/// </summary>
	public static void InitNotifications()
	{
		PlatformAPIs.ClearAllNotifications();
		Settings.UserNotifyMinute = -1;
		Settings.UserNotifyTimeActuallySetSecUtc = -1;
		Settings.WelcomeShownTimeSecUtc = -1;
		Settings.WelcomeRewardAcceptedTimeSecUtc = -1;
	}

	/// <summary>
	/// Called on background and foreground transitions. On foreground, delta is added to background
	/// time and foreground handling runs after startup, or for the first foreground even before it.
	/// Each transition is logged with delta as timeInMode plus the current scene, lesson and task.
	/// </summary>
	protected override void OnApplicationStateChange(bool isBgEvent, string eventName, string flavor, float delta)
	{
		if(!isBgEvent) {
			totalTimeSpentInBackground += delta;
			if(didMainStartCompleted || isFirstForeground) {
				EngagementFlow_OnForeground(delta);
			}
		} else {
			EngagementFlow_OnBackground(delta);
		}
		SendEvent(eventName,
		new Dictionary<string, object> { { "flavor", flavor }, { "timeInMode", delta }, { "scene", lastActiveScene }, { "startLessonID", lastActiveLesson }, { "taskID", lastActiveTask }, { "taskType", lastActiveTaskType }, { "endLessonID", lastFinishedLesson } }
				 );
	}

#endregion NOTIFICATIONS
}
