/*
 * Keeps the app's persistent settings as static members over Unity PlayerPrefs, plus a few values
 * cached in static fields. Most properties read or write one PlayerPrefs key on every access.
 * Language, player role, age and three flags (developer mode, dev build, auto test) are held in
 * fields, so UpdateCachedFlags must run before those flags are read and UserAgeString before
 * UserAge. Some entries pack many records into one string key with ';', '-', ':' or ";;"
 * separators, parsed and rebuilt by the helper methods. A startup GPU and memory benchmark picks a
 * texture width and stores the fastest timings it has measured.
 */
namespace Cyvibex.Common {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using Cyvibex.L10n;
	using Cyvibex.Models.LessonParts;
	using Cyvibex.Utils;
	using Cyvibex.Models;
	using Cyvibex.IO;
	
	public class Settings {
		
		/// <summary>
		/// PlayerPrefs key names for boolean options; HasFlag treats a stored 1 as set and a
		/// missing key as unset, and only some of these keys have typed properties in this class.
		/// </summary>
		public static string AcceleratedEngagementFlag = "AcceleratedEngagement";
		public static string EngagementDuringAutoTestFlag = "EnableEngagementDuringAutoTest";
		public static string CameraCountdownFlag = "Camera Countdown";
		public static string AccelerateTestFlag = "AT_Accelerate option";
		public static string AutoTestOnlyOneLessonFlag = "AT_OneLesson option";
		public static string AutoTestFlag = "Enable AutoTest(AT)";
		public static string RestartAutotestFlag = "LoopedAutotest";
		public static string SendFailedTasksScreensFlag = "SendFailedTasksScreens";
		public static string SendAllTaskScreensFlag = "SendAllTaskScreens";
		public static string NaviModeDevSetted = "Navi_Mode_Setted";
		public static string NaviDarkTheme = "Navi_dark_theme";
		public static string NaviThumbCarousel = "Navi_thumbCarousel";
		public static string IsBackController = "BackController";
		public static string IsNewFont = "NewFont";
		public static string ShowSyntheticFlag = "ShowSynthetic";
		public static string DemoMode = "DemoMode";
		public static string TorrerenMode = "TorrerenMode";
		public static string DisableHandHelper = "DisableHandHelper";
		public static string DisableBiblePanel = "DisableBiblePanel";
		public static string EnableChat = "EnableChat";
		public static string TeacherMode = "TeacherMode";
		public static string AdjmalMode = "AdjmalMode";
		public static string MovieMode = "MovieMode";
		public static string SimulateSafeArea = "SimulateSafeArea";
		public static string EnableDebugLogs = "EnableDebugLogs";
		public static string DisableSafeArea = "DisableSafeArea";
		public static string KeepHomeScene = "KeepHomeScene";
		public static string ShowMemPanel = "ShowMemPanel";
		public static string UnlockAllLessons = "UnlockAllLessons";
		public static string CalcBrushSize = "CalcBrushSize";
		public static string DrawLineUseCircles = "DrawLineUseCircles";
		
		public enum ApiModeEnum {
			Published,
			Development
		}

		public enum ApiServerEnum {
			Production,
			Staging,
			Testing,
			Temp,
			Local
		}

		public static readonly string APP_VERSION_EASTER16_RELEASE = "2.0.56";
		public static readonly string APP_VERSION_CHRISTMAS16_PRERELEASE = "2.0.70";
		public static readonly string APP_VERSION_CHRISTMAS16_RELEASE = "2.0.80";
		public static readonly string APP_VERSION_EASTER17_PRERELEASE = "2.0.92"; // aka 3.0.0
		public static readonly string APP_VERSION_EASTER17_RELEASE = "2.0.124";
		public static readonly string APP_VERSION_CHRISTMAS17_RELEASE = "2.0.213";
		public static readonly string APP_VERSION_EASTER18_RELEASE = "2.0.233";
		public static readonly string APP_VERSION_CHRISTMAS18_RELEASE = "2.0.288";
		public static readonly string APP_VERSION_CHRISTMAS19_RELEASE = "2.0.450";
		private static string _BestResolution;

		public static readonly string APP_VERSION_CODE_ANDROID_RELEASE = "51";
		public static readonly string APP_VERSION_CODE_IOS_RELEASE = "2.0.450.11";

		/// <summary>
		/// Static readonly values are filled in when the class is first used, so the first touch of
		/// Settings calls Application.version and PlatformAPIs.GetVersionCode.
		/// </summary>
		public static readonly string APP_VERSION = Application.version;

		public static readonly string BUILD_VERSION = PlatformAPIs.GetVersionCode();

		public static readonly int NEW_LESSON_VERSION = 4;

		public static float defaultDpi = 120f;

		/// <summary>
		/// Negative sentinels stored in "notifyMinute"; UserNotifyHour and its setter pass them
		/// through unchanged instead of converting them.
		/// </summary>
		public const int UserNotifyTimeNotYetSet = -1;
		public const int UserNotifyTimeSetToNever = -2;

		/// <summary>
		/// When set, ShowUniversalLevel is true even outside developer mode, which lets the age
		/// mapping and the difficulty range reach the extra level.
		/// </summary>
		public static bool isTemporarySetUniversalLevel = false;

		/// <summary>
		/// Cache fields. playerRole and language are loaded lazily from PlayerPrefs; isAutoTest,
		/// isDevApp and isDeveloperMode stay false until UpdateCachedFlags runs or a setter writes
		/// them.
		/// </summary>
		static string playerRole;
		static string language;
		/// <summary>
		/// Filled only as a side effect of reading or writing UserAgeString; until then UserAge
		/// returns 0.
		/// </summary>
		static int userAge = 0;
		static bool isAutoTest;
		static bool isDevApp = false;
		static bool isDeveloperMode = false;

		/// <summary>
		/// A stored value of -1 means no measurement yet; SetBestResolution only ever replaces the
		/// stored value with a smaller one.
		/// </summary>
		public static float minGpuSetPixelsDelay { // min time in ms for SetPixels and Apply for 1024x1024 texture
			get { return PlayerPrefs.GetFloat("minGpuSetPixelsDelay", -1f); }
			set { PlayerPrefs.SetFloat("minGpuSetPixelsDelay", value); }
		}

		public static float minGpuReadPixelsDelay { // min time in ms for ReadPixels 1/9 screensize texture
			get { return PlayerPrefs.GetFloat("minGpuReadPixelsDelay", -1f); }
			set { PlayerPrefs.SetFloat("minGpuReadPixelsDelay", value); }
		}

		/// <summary>
		/// Before any ReadPixels measurement the stored delay is -1, so the result then depends
		/// only on how the Features threshold compares with -1.
		/// </summary>
		public static bool isSlowGPU4ReadPixels { get { return minGpuReadPixelsDelay > Features.minGpuSpeedForReadPixels; } }

		public struct DifficultyLevel {
			public int id;
			public String name;
		}
		/// <summary>
		/// Built on first access from APP_VERSION and reused afterwards.
		/// </summary>
		static LessonVersion appVersion_;
		
		public static LessonVersion AppVersion {
			get {
				if (appVersion_ == null) {
					appVersion_ = new LessonVersion(APP_VERSION);
				}
				return appVersion_;
			}
		}
		
		public static bool isNeedDelayToUnloadAsset {
			get {
				// 350 MB RAM
				if (SystemInfo.systemMemorySize <= 350) {
					return true;
				}
				return false;
			}
		}

        /// <summary>
        /// True only when the lesson's minimum version is strictly above both the running app
        /// version and the advertised current version (the dev string when DevApp is set). For
        /// example, with app 2.0.400, advertised 2.0.500 and lesson minimum 2.0.450 the result is
        /// false, because the advertised version already satisfies the lesson. An empty or null
        /// minimum gives false.
        /// </summary>
        public static bool isVerLessonNotify(string lessonMinAppVer)
        {
            if (!String.IsNullOrEmpty(lessonMinAppVer)) {
				LessonVersion currVer = new LessonVersion();
				currVer.UpdateFromVersionString(Settings.APP_VERSION);
				LessonVersion lessonMin = new LessonVersion();
				lessonMin.UpdateFromVersionString(lessonMinAppVer);
				LessonVersion nextVer = new LessonVersion();
				nextVer.UpdateFromVersionString(Settings.DevApp ? Features.currentDevVersionString : Features.currentVersionString);

				return currVer.EqualsOrLessThan(lessonMin) && !currVer.Equals(lessonMin) && nextVer.EqualsOrLessThan(lessonMin) && !nextVer.Equals(lessonMin);
            }
            return false;
        }

        /// <summary>
        /// True when the running version is strictly older than the advertised current version (the
        /// dev string on dev builds); an equal version returns false.
        /// </summary>
        public static bool isMayUpdate()
        {
			LessonVersion ver = new LessonVersion();
			LessonVersion minver = new LessonVersion();
			ver.UpdateFromVersionString(Settings.APP_VERSION);
			minver.UpdateFromVersionString(Settings.DevApp ? Features.currentDevVersionString : Features.currentVersionString);
			return ver.EqualsOrLessThan(minver) && !ver.Equals(minver);
        }

		/// <summary>
		/// EqualsOrLessThan includes equality, so a version equal to the must-update threshold
		/// forces an update; the second comparison also forces one for a single exact version.
		/// </summary>
		public static bool isMustUpdate()
		{
			var ver = new LessonVersion();
			var minver = new LessonVersion();
			var minexver = new LessonVersion();
			ver.UpdateFromVersionString(Settings.APP_VERSION);
			minver.UpdateFromVersionString(Features.mustUpdateVersionString);
			minexver.UpdateFromVersionString(Features.mustUpdateVersExactlyString);
			return ver.EqualsOrLessThan(minver) || ver.Equals(minexver);
		}

		/// <summary>
		/// An empty cached role is reloaded from PlayerPrefs with "child" as the default. The
		/// setter always replaces the cache but only persists non-empty values, so setting an empty
		/// role makes the next read fall back to the stored one.
		/// </summary>
		public static string PlayerRole {
			get {
				if (String.IsNullOrEmpty(playerRole)) {
					playerRole = PlayerPrefs.GetString("PlayerRole", "child");
				}
				return playerRole;
			}
			set {
				playerRole = value;
				if (!String.IsNullOrEmpty(playerRole)) {
					PlayerPrefs.SetString("PlayerRole", playerRole);
				}
			}
		}

		public static string LanguageFullCode {
			get { return Localization.ToFullCode(Language); }
		}

		public static bool IsLanguageInit {
			get { return language == null; }
		}

		/// <summary>
		/// Lookup order: the cached field, then the stored "language" key, then the closest match
		/// to the system language. The last step runs only once Localization has loaded its
		/// languages; it also persists the result and sets the current culture. Before that,
		/// DefaultLanguage is returned without caching, so a later read tries the system match
		/// again.
		/// </summary>
		public static string Language {
			get {
				if (String.IsNullOrEmpty(language)) {
					language = PlayerPrefs.GetString("language");
				}
				if (String.IsNullOrEmpty(language)) {
					if (Localization.IsLanguagesInit) {
						language = Localization.FindClosestMatchingLanguage(Localization.GetSystemLanguage());
						PlayerPrefs.SetString("language", language);
						Localization.currentCultureInfo = Localization.GetSpecificCulture(language);
					} else {
						return Localization.DefaultLanguage;
					}
				}
				return language;
			}
			// An unacceptable value is only logged; the stored language, the cache and the culture
			// keep their previous values.
			set {
				if (Localization.IsLanguageAcceptable(value)) {
					PlayerPrefs.SetString("language", value);
					language = value;
					Localization.currentCultureInfo = Localization.GetSpecificCulture(value);
				} else {
					Debug.LogWarning("Failed to set `" + value + "` as app language.");
				}
			}
		}

		/// <summary>
		/// Passes true so that scores are reloaded for the default language as well.
		/// </summary>
		public static bool IfLangNotAcceptableSwitchToDefault() {
			if (!Localization.IsLanguageAcceptable(Language)) {
				switchToLanguage(Localization.DefaultLanguage, true);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Calling with the current language does nothing. Scores are saved and the analytics event
		/// is built while Language still returns the old value, so both refer to the language being
		/// left. Only after the switch are audio, scores, auto test, localization, UI texts and
		/// font refreshed for the new language.
		/// </summary>
		public static void switchToLanguage(string newLanguage, bool isInitScores = true) {
			if (newLanguage == Language) {
				return;
			}
			Scores.SaveScoreJsonToLocal(null, false);
			var eventParams = new Dictionary<string, object>();
			eventParams.Add("oldLanguage", Language);
			eventParams.Add("newLanguage", newLanguage);
			eventParams.Add("osLanguage", PlatformAPIs.getLocale());
			eventParams.Add("syslanguage", Localization.GetSystemLanguage());
			Main.SendEvent("languageChanged", eventParams);
			Language = newLanguage;
			EncourageData.ResetAudioData();
			if (isInitScores) {
				Scores.InitTotalScores(false, false);
			}
			if (AutoTest) {
				Cyvibex.Utils.AutoTest.OnChangeLanguage();
			}
			Localization.SafeInit(newLanguage, "");
			CyvibexController.mainScript.UpdateLocalizableTexts();
			CyvibexController.InitFont();
		}

		/// <summary>
		/// Level is stored as a string defaulting to "1". A non-numeric value is rewritten to "1",
		/// while a numeric value outside 0..4 only returns 1 for this read and leaves the stored
		/// string as it is.
		/// </summary>
		public static int Level {
			get {
				int level;
				try {
					level = Convert.ToInt32(PlayerPrefs.GetString("level", "1"));
				} catch (FormatException e) {
					Debug.LogWarning("Level was saved not in correct format, error: “" + e.Message + "”.");
					PlayerPrefs.SetString("level", "1");
					level = 1;
				}
				if (level < 0 || level > 4) {
					Debug.LogWarning("Level is not in correct range.");
					level = 1;
				}
				return level;
			}
			// Values outside 0..4 are logged and dropped, and the stored level stays unchanged.
			set {
				if (IsLevelAcceptable(value)) {
					PlayerPrefs.SetString("level", value.ToString());
				} else {
					Debug.LogWarning("Only levels from 0 to 4 are allowed.");
				}
			}
		}

		public static bool IsLevelAcceptable(int level) {
			return level >= 0 && level <= 4;
		}

		public static bool ShowUniversalLevel {
			get { return DeveloperMode || isTemporarySetUniversalLevel; }
		}

		/// <summary>
		/// The universal level is the last index of the extended range, and it counts only while
		/// ShowUniversalLevel is on.
		/// </summary>
		public static bool IsUniversalLevel {
			get { return ShowUniversalLevel && LevelOfDifficulty == Features.difficultyLevelsWithUniversal - 1; }
		}

		/// <summary>
		/// On the first read, with no stored value, the level is derived from UserAge and
		/// persisted. A stored value that fails to parse gives 0. The result is then clamped to
		/// 0..difficultyLevelsWithUniversal-1.
		/// </summary>
		public static int LevelOfDifficulty {
			get {
				int level = 2;
				string stored = PlayerPrefs.GetString("level_diff");
				if (String.IsNullOrEmpty(stored)) {
					level = GetLevelOfDifficultyFromAge(UserAge);
					PlayerPrefs.SetString("level_diff", level.ToString());
				} else {
					int.TryParse(stored, out level);
				}
				if (level < 0) {
					level = 0;
				} else if (level >= Features.difficultyLevelsWithUniversal) {
					level = Features.difficultyLevelsWithUniversal - 1;
				}
				return level;
			}
			set { PlayerPrefs.SetString("level_diff", value.ToString()); }
		}

		/// <summary>
		/// Walks the ascending age limits until one is not exceeded. For example, with limits {5,
		/// 8, 12} and three levels, age 9 passes 5 and 8 and stops at 12, giving level 2. Age 20
		/// passes all three and reaches 3, which is cut back to 2 unless the universal level is
		/// shown. A null or empty limit array gives 0.
		/// </summary>
		public static int GetLevelOfDifficultyFromAge(int age) {
			int level = 0;
			if (Features.levelMaxAge != null && Features.levelMaxAge.Length >= 1) {
				int count = Mathf.Min(Features.difficultyLevels, Features.levelMaxAge.Length);
				while (level < count && age > Features.levelMaxAge[level]) {
					level++;
				}
			}
			if (!ShowUniversalLevel && level >= Features.difficultyLevels) {
				level = Features.difficultyLevels - 1;
			}
			return level;
		}

		/// <summary>
		/// The string is stored as entered, while a '+' is removed before parsing into the age
		/// cache, so "12+" gives UserAge 12. A value that fails to parse sets the cache to 0.
		/// </summary>
		public static string UserAgeString {
			get {
				string age = PlayerPrefs.GetString("age");
				int.TryParse(age.Replace("+", String.Empty), out userAge);
				return age;
			}
			set {
				PlayerPrefs.SetString("age", value);
				int.TryParse(value.Replace("+", String.Empty), out userAge);
			}
		}

		public static int UserAge {
			get { return userAge >= 0 ? userAge : 0; }
		}

		public static string OneSignalUserId {
			get { return PlayerPrefs.GetString("oneSignalUserId"); }
			set { PlayerPrefs.SetString("oneSignalUserId", value); }
		}

		public static string Avatar {
			get { return PlayerPrefs.GetString("Avatar"); }
			set { PlayerPrefs.SetString("Avatar", value); }
		}

		/// <summary>
		/// Rounds the stored minute of day to the nearest hour, with half past rounding down: 90
		/// gives (90+29)/60 = 1 and 91 gives 120/60 = 2. The setter stores whole hours as hour*60
		/// and keeps negative sentinels as they are.
		/// </summary>
		public static int UserNotifyHour {
			get {
				int minute = UserNotifyMinute;
				if (minute >= 0) {
					return (minute + 29) / 60;
				}
				return minute;
			}
			set { UserNotifyMinute = value < 0 ? value : value * 60; }
		}

		public static int UserNotifyMinute {
			get { return PlayerPrefs.GetInt("notifyMinute", UserNotifyTimeNotYetSet); }
			set { PlayerPrefs.SetInt("notifyMinute", value); }
		}

		/// <summary>
		/// PlayerPrefs has no long type, so the setter casts to int, which keeps only the low 32
		/// bits; -1 means the time was never stored.
		/// </summary>
		public static long UserNotifyTimeActuallySetSecUtc {
			get { return PlayerPrefs.GetInt("notifyTimeActuallySetSecUtc", -1); }
			set { PlayerPrefs.SetInt("notifyTimeActuallySetSecUtc", (int)value); }
		}

		public static int NotifyCount {
			get { return PlayerPrefs.GetInt("notifyCount"); }
			set { PlayerPrefs.SetInt("notifyCount", value); }
		}

		public static int UniversalNotifyNum {
			get { return PlayerPrefs.GetInt("universalNotifyNum", 0); }
			set { PlayerPrefs.SetInt("universalNotifyNum", value); }
		}

		public static string BackgroundAudioPath {
			get { return PlayerPrefs.GetString("bgAudioPath", String.Empty); }
			set { PlayerPrefs.SetString("bgAudioPath", value); }
		}

		public static int BackgroundAudioTs {
			get { return PlayerPrefs.GetInt("bgAudioTs", 0); }
			set { PlayerPrefs.SetInt("bgAudioTs", value); }
		}

		public static string BackgroundDefAudioForUpdate {
			get { return PlayerPrefs.GetString("bgAudioUpd", String.Empty); }
			set { PlayerPrefs.SetString("bgAudioUpd", value); }
		}

		public static int BackgroundAudioListMode {
			get { return PlayerPrefs.GetInt("bgAudioListMode", 0); }
			set { PlayerPrefs.SetInt("bgAudioListMode", value); }
		}

		public static string BackgroundAudioPlayList {
			get { return PlayerPrefs.GetString("bgAudioPlayList", String.Empty); }
			set { PlayerPrefs.SetString("bgAudioPlayList", value); }
		}

		public static float BackgroundAudioTime {
			get { return PlayerPrefs.GetFloat("bgAudioTime", 0f); }
			set { PlayerPrefs.SetFloat("bgAudioTime", value); }
		}

		public static long WelcomeShownTimeSecUtc {
			get { return PlayerPrefs.GetInt("welcomeShownTimeSecUtc", -1); }
			set { PlayerPrefs.SetInt("welcomeShownTimeSecUtc", (int)value); }
		}

		public static long WelcomeRewardAcceptedTimeSecUtc {
			get { return PlayerPrefs.GetInt("welcomeRewardAcceptedTimeSecUtc", -1); }
			set { PlayerPrefs.SetInt("welcomeRewardAcceptedTimeSecUtc", (int)value); }
		}

		/// <summary>
		/// Plain substring test on the joined code list, so part of a longer stored code also
		/// matches.
		/// </summary>
		public static bool HasGiftCode(string nc) {
			string codes = GiftCodes;
			return codes != null && codes.Contains(nc);
		}

		/// <summary>
		/// Returns the last five characters of the joined list, or null while the list is shorter
		/// than five characters.
		/// </summary>
		public static string LastGiftCode {
			get {
				string codes = GiftCodes;
				if (codes.Length >= 5) {
					return codes.Substring(codes.Length - 5, 5);
				}
				return null;
			}
		}

		/// <summary>
		/// The setter appends to the list instead of replacing it, joining with ';'. It also adds
		/// the code to the current chat user if that user lacks it, and the first code ever set
		/// becomes the ActivationCode.
		/// </summary>
		public static string GiftCodes {
			get { return PlayerPrefs.GetString("gift_codes", String.Empty); }
			set {
				string codes = PlayerPrefs.GetString("gift_codes", String.Empty);
				codes = String.IsNullOrEmpty(codes) ? value : codes + ";" + value;
				PlayerPrefs.SetString("gift_codes", codes);
				if (DBChat.currentUser != null && !DBChat.currentUser.codes.Contains(value)) {
					DBChat.currentUser.codes.Add(value);
					DBChat.UpdateUser(DBChat.currentUser, null);
				}
				if (String.IsNullOrEmpty(ActivationCode)) {
					ActivationCode = value;
				}
			}
		}

		public static string ActivationCode {
			get { return PlayerPrefs.GetString("activation_code", String.Empty); }
			set { PlayerPrefs.SetString("activation_code", value); }
		}

		public static int ActivationTryCount {
			get { return PlayerPrefs.GetInt("ActivationTry", 0); }
			set { PlayerPrefs.SetInt("ActivationTry", value); }
		}

		public static bool ActivationWasShown {
			get { return PlayerPrefs.GetInt("ActivationWasShown", 0) == 1; }
			set { PlayerPrefs.SetInt("ActivationWasShown", value ? 1 : 0); }
		}

		public static int AdditionalScoreUsed {
			get { return PlayerPrefs.GetInt("AdditionalScoreUsed", 0); }
			set { PlayerPrefs.SetInt("AdditionalScoreUsed", value); }
		}

		/// <summary>
		/// While an activation code exists and fewer than 500 points have been used, the cost is
		/// halved with integer division. The (possibly halved) cost is always added to the usage
		/// counter. For example, with 480 used and a cost of 50 the cost becomes 25 and usage
		/// becomes 505, so later calls pay full price.
		/// </summary>
		public static bool ApplyAdditionalScoreDiscount(ref int cost) {
			bool discounted = false;
			int used = AdditionalScoreUsed;
			if (!String.IsNullOrEmpty(ActivationCode) && used < 500) {
				cost = cost / 2;
				discounted = true;
			}
			AdditionalScoreUsed = used + cost;
			return discounted;
		}

		public static bool IsDiscountAvailable {
			get { return !String.IsNullOrEmpty(ActivationCode) && AdditionalScoreUsed < 500; }
		}

		public static string LangStrToResetScores {
			get { return PlayerPrefs.GetString("forScoreReset", String.Empty); }
			set { PlayerPrefs.SetString("forScoreReset", value); }
		}

		public static bool IsScoresMigrated {
			get { return PlayerPrefs.GetInt("scores_migrated", 0) == 1; }
			set { PlayerPrefs.SetInt("scores_migrated", value ? 1 : 0); }
		}

		public static bool IsLvlBugMigrated {
			get { return PlayerPrefs.GetInt("lvlbug_migrated", 0) == 1; }
			set { PlayerPrefs.SetInt("lvlbug_migrated", value ? 1 : 0); }
		}

		public static string TasksDimondShown {
			get { return PlayerPrefs.GetString("tasks_dimond_shown", String.Empty); }
			set { PlayerPrefs.SetString("tasks_dimond_shown", value); }
		}

		public static bool AutoTestSysScenes {
			get { return PlayerPrefs.GetInt("auto_test_welcome") == 1; }
			set { PlayerPrefs.SetInt("auto_test_welcome", value ? 1 : 0); }
		}

		public static bool CameraCountdown {
			get { return HasFlag(CameraCountdownFlag); }
			set { SetFlag(CameraCountdownFlag, value); }
		}

		public static bool AccelerateTest {
			get { return HasFlag(AccelerateTestFlag); }
			set { SetFlag(AccelerateTestFlag, value); }
		}

		public static bool AutoTestOnlyOneLesson {
			get { return HasFlag(AutoTestOnlyOneLessonFlag); }
			set { SetFlag(AutoTestOnlyOneLessonFlag, value); }
		}

		public static bool SendFailedTasksScreens {
			get { return HasFlag(SendFailedTasksScreensFlag); }
			set { SetFlag(SendFailedTasksScreensFlag, value); }
		}

		public static bool SendAllTaskScreens {
			get { return HasFlag(SendAllTaskScreensFlag); }
			set { SetFlag(SendAllTaskScreensFlag, value); }
		}

		public static bool RestartAutotest {
			get { return HasFlag(RestartAutotestFlag); }
			set { SetFlag(RestartAutotestFlag, value); }
		}

		/// <summary>
		/// GetInt returns 0 for a missing key, so unset flags read as false.
		/// </summary>
		public static bool HasFlag(string flag) {
			return PlayerPrefs.GetInt(flag) == 1;
		}

		public static void SetFlag(string flag, bool value) {
			PlayerPrefs.SetInt(flag, value ? 1 : 0);
		}

		public static bool DisableCrashlyticsLogs {
			get { return PlayerPrefs.GetInt("disable_crashlytics_logs") == 1; }
			set { PlayerPrefs.SetInt("disable_crashlytics_logs", value ? 1 : 0); }
		}

		public static bool DisableCloudFlare {
			get { return PlayerPrefs.GetInt("disable_cf") == 1; }
			set { PlayerPrefs.SetInt("disable_cf", value ? 1 : 0); }
		}

		public static bool DisableCache {
			get { return PlayerPrefs.GetInt("disable_cache") == 1; }
			set { PlayerPrefs.SetInt("disable_cache", value ? 1 : 0); }
		}

		public static int LessonNumberLast {
			get { return PlayerPrefs.GetInt("lesson_num_last"); }
			set { PlayerPrefs.SetInt("lesson_num_last", value); }
		}

		public static float LessonIconScrollPosY {
			get { return PlayerPrefs.GetFloat("icons_scroll_pos"); }
			set { PlayerPrefs.SetFloat("icons_scroll_pos", value); }
		}

		/// <summary>
		/// The stored translation counts only when it is one of the two allowed for that language;
		/// anything else gives the language's default. Languages other than "en" and "ru" always
		/// give "UNKNOWN".
		/// </summary>
		public static string BibleTranslation {
			get {
				string lang = Language;
				if (lang == "en") {
					string defaultTranslation = "NIV";
					string stored = PlayerPrefs.GetString("bible-translation-" + lang);
					if (stored == "NIV" || stored == "KJV") {
						return stored;
					}
					return defaultTranslation;
				}
				if (lang == "ru") {
					string defaultTranslation = "RST";
					string stored = PlayerPrefs.GetString("bible-translation-" + lang);
					if (stored == "RST" || stored == "MBO") {
						return stored;
					}
					return defaultTranslation;
				}
				return "UNKNOWN";
			}
		}

		public static bool isPictureSharingAllowed {
			get { return PlayerPrefs.GetInt("is_pic_sharing_allowed") == 1; }
			set { PlayerPrefs.SetInt("is_pic_sharing_allowed", value ? 1 : 0); }
		}

		/// <summary>
		/// Stored as a string, and any value other than "0" counts as on, including a missing key.
		/// </summary>
		public static bool MusicOn {
			get { return PlayerPrefs.GetString("music", "1") != "0"; }
			set { PlayerPrefs.SetString("music", value ? "1" : "0"); }
		}

		public static bool isMusicForceOff {
			get { return PlayerPrefs.GetInt("musicL", 0) == 1; }
			set { PlayerPrefs.SetInt("musicL", value ? 1 : 0); }
		}

		public static bool SoundOn {
			get { return PlayerPrefs.GetString("sound", "1") != "0"; }
			set { PlayerPrefs.SetString("sound", value ? "1" : "0"); }
		}

		/// <summary>
		/// Taken from the application identifier; it is read only through UpdateCachedFlags, and
		/// DevApp returns the cached copy.
		/// </summary>
		static bool DevApp_noCache {
			get { return Application.identifier.Contains("debug"); }
		}

		public static bool DevApp {
			get { return isDevApp; }
		}

		/// <summary>
		/// The setter updates both the cache and PlayerPrefs, so DeveloperMode reflects the change
		/// at once.
		/// </summary>
		static bool DeveloperMode_noCache {
			get { return PlayerPrefs.GetInt("developer-mode") == 1; }
			set {
				isDeveloperMode = value;
				PlayerPrefs.SetInt("developer-mode", value ? 1 : 0);
			}
		}

		public static bool DeveloperMode {
			get { return isDeveloperMode; }
			set { DeveloperMode_noCache = value; }
		}

		/// <summary>
		/// Same pattern as developer mode: the setter writes the cache and the flag together, and
		/// reads use the cache.
		/// </summary>
		static bool AutoTest_noCache {
			get { return HasFlag(AutoTestFlag); }
			set {
				isAutoTest = value;
				SetFlag(AutoTestFlag, value);
			}
		}

		public static bool AutoTest {
			get { return isAutoTest; }
			set { AutoTest_noCache = value; }
		}

		/// <summary>
		/// Loads the three cached flags from their sources; until this runs their getters return
		/// false.
		/// </summary>
		public static void UpdateCachedFlags() {
			isAutoTest = AutoTest_noCache;
			isDevApp = DevApp_noCache;
			isDeveloperMode = DeveloperMode_noCache;
		}

		/// <summary>
		/// Needs both the stored flag and developer mode, so the flag has no effect on its own.
		/// </summary>
		public static bool ShowSyntheticLessons {
			get { return HasFlag(ShowSyntheticFlag) && DeveloperMode; }
		}

		/// <summary>
		/// The enum is stored as its int value, with Published and Production as the defaults when
		/// no key exists.
		/// </summary>
		public static ApiModeEnum ApiMode {
			get { return (ApiModeEnum)PlayerPrefs.GetInt("api-mode", (int)ApiModeEnum.Published); }
			set { PlayerPrefs.SetInt("api-mode", (int)value); }
		}

		public static ApiServerEnum ApiServer {
			get { return (ApiServerEnum)PlayerPrefs.GetInt("api-server", (int)ApiServerEnum.Production); }
			set { PlayerPrefs.SetInt("api-server", (int)value); }
		}

		/// <summary>
		/// Computed once per process by SetBestResolution and reused afterwards.
		/// </summary>
		public static string BestResolution {
			get {
				if (string.IsNullOrEmpty(_BestResolution)) {
					SetBestResolution();
				}
				return _BestResolution;
			}
		}
		/// <summary>
		/// First times a 1024x1024 SetPixels32 plus Apply, 2 runs when a stored minimum exists and
		/// 7 otherwise, keeping the fastest. It then chooses the first width bucket whose width
		/// plus 18% covers the screen, or the last bucket. The choice drops one bucket, never below
		/// the first, if memory is at or under the bucket's limit, free disk is too small, or the
		/// write delay exceeds the bucket's speed limit.
		/// </summary>
		public static string SetBestResolution()
		{
			if (!string.IsNullOrEmpty(_BestResolution)) {
				return _BestResolution;
			}

			// gpuRam holds system memory in MB, not GPU memory; gpuRamAvailable is only logged.
			int ScreenXres = Screen.width;
			int gpuRam = SystemInfo.systemMemorySize;
			int gpuRamAvailable = SystemInfo.graphicsMemorySize;
			long diskFreeSpace = Storage.FreeSpace;
			// A negative free-space value is replaced by 256 MB, so the disk test can still pass.
			diskFreeSpace = diskFreeSpace < 0 ? 256L * 1048576L : diskFreeSpace;

			const int Res = 1024;
			Texture2D texture = new Texture2D(Res, Res);
			texture.filterMode = FilterMode.Point;
			Color32[] texBuffer = new Color32[Res * Res];
			for (int i = 0; i < texBuffer.Length; i++) {
				texBuffer[i] = new Color32(1, 2, 3, 255);
			}
			float minSetPixDel = minGpuSetPixelsDelay;
			// With no stored value, 777 ms is the starting bound, so any run faster than that
			// replaces it.
			float minSetPixDelEstimated = minSetPixDel > 0.0f ? minSetPixDel : 777.0f;
			for (int i = 0; i < (minSetPixDel > 0.0f ? 2 : 7); i++) {
				float startTime = Time.realtimeSinceStartup;
				texture.SetPixels32(texBuffer);
				texture.Apply();
				float delay = (Time.realtimeSinceStartup - startTime) * 1000.0f;
				if (delay < minSetPixDelEstimated) {
					minSetPixDelEstimated = delay;
				}
			}
			// The stored minimum is written only when nothing was stored yet or this run was
			// faster.
			if (minSetPixDel < 0.0f || minSetPixDelEstimated < minSetPixDel) {
				Dbg.Log("Updating GPU min write delay of " + Res + "x" + Res + " texture to " + minSetPixDelEstimated + "ms from " + minSetPixDel + "ms", Color.green, false);
				minGpuSetPixelsDelay = minSetPixDelEstimated;
			}


			int[] widths =		{ 320,   480,   640,   768, 1024, 1536 };
			int[] ramSizes =	{ 250,   280,   350,   380,   440,  580};
			int[] gpuRamSizes = {   1,     2,     3,     4,     5,    5};
			float[] minSpeeds = { 3000f, 1000f,  800f, Features.minGpuSpeedFor768, Features.minGpuSpeedFor1536, Features.minGpuSpeedFor1536};
			// Allow for a margin of 18% ("640, "800, "1280")
			long minDiskMb = 8388608L; // 8 Mb
			// The disk test needs minDiskMb * (4 + gpuRamSizes[i]) bytes; for the 1024 bucket that
			// is 8 MB * 9 = 72 MB.
			long minDiskForX3 = 4L;
			string bestRes = "" + widths[0];
			// For example, a 1080-pixel screen fails 768*1.18 (about 906) and passes 1024*1.18
			// (about 1208), selecting index 4. With 400 MB of RAM (at most 440) it drops to "768".
			// Only one step down is taken even when several tests fail.
			for (int i = 0; i < widths.Length; i++) {
				if (ScreenXres <= widths[i] * 1.18f || i == widths.Length - 1) {
					// Check if we have enough RAM to store the biggest possible texture, 1024x1024x32 bits
					if (gpuRam <= ramSizes[i] || diskFreeSpace < (minDiskMb * (minDiskForX3 + gpuRamSizes[i])) ||
					    minSetPixDelEstimated > minSpeeds[i]) {
						i = Mathf.Max (0, i - 1);
					}
					bestRes = "" + widths [i];
					break;
				}
			}
			Debug.Log ("*** Screen width:" + ScreenXres + " selected Res:" + bestRes + " ***" + "\n*** ramAvailable:" +
			          gpuRam + " gpuRamAvailable:" + gpuRamAvailable + " diskAv:" + (diskFreeSpace / 1048576L));

			_BestResolution = bestRes;
			return bestRes;
		}

		/// <summary>
		/// Runs the synchronous write benchmark first, then starts the ReadPixels timing as a
		/// coroutine on a third of the screen size.
		/// </summary>
		public static void StartGPUSpeedEstimation()
		{
			SetBestResolution();
			CyvibexController.mainScript.StartCoroutine(CanDoTransitionWithReadPixels(new Vector2(Screen.width / 3, Screen.height / 3)));
		}

		/// <summary>
		/// Skipped on web platforms. It waits, polling every 0.2 s, until the main script's start
		/// has completed, then reads pixels at the end of a frame: 1 sample when a stored minimum
		/// exists, 3 otherwise. Zero-length timings are ignored, and the stored minimum is lowered
		/// only when a faster read is seen.
		/// </summary>
		static IEnumerator CanDoTransitionWithReadPixels(Vector2 size = default(Vector2)) {
			if (CommonUtils.IsWebPlatform()) {
				yield break;
			}
			Vector2 _size = size == Vector2.zero ? new Vector2(Screen.width / 3, Screen.height / 3) : size;
			var texture = new Texture2D((int)_size.x, (int)_size.y);
			while (!CyvibexController.mainScript.didMainStartCompleted) {
				yield return new WaitForSeconds(0.2f);
			}
			float minDelayEverSeen = minGpuReadPixelsDelay;
			float minDelay = minDelayEverSeen > 0.0f ? minDelayEverSeen : 1000.0f;
			for (int i = 0; i < (minDelayEverSeen > 0.0f ? 1 : 3); i++) {
				yield return new WaitForEndOfFrame();
				float startTime = Time.realtimeSinceStartup;
				texture.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
				texture.Apply();

				float currDelay = (Time.realtimeSinceStartup - startTime) * 1000;
				if (currDelay < minDelay && currDelay > 0.0f) {
					minDelay = currDelay;
				}
			}
			if (minDelayEverSeen < 0.0f || minDelay < minDelayEverSeen) {
				Dbg.Log("Updating GPU min read delay of " + _size + " ReadPixels to " + minDelay + "ms from " + minDelayEverSeen + "ms", Color.green, false);
				minGpuReadPixelsDelay = minDelay;
			}
		}

		public static bool ProductionServer { get { return ApiServer == ApiServerEnum.Production; } }
		/// <summary>
		/// Always true on web platforms; the stored option only changes the result elsewhere.
		/// </summary>
		public static bool LoadAllFromWeb {
			get { return CommonUtils.IsWebPlatform() || PlayerPrefs.GetInt("load-all-from-web", 0) == 1; }
			set { PlayerPrefs.SetInt("load-all-from-web", value ? 1 : 0); }
		}
		/// <summary>
		/// True only when loading from the web is forced by the stored option on a non-web
		/// platform.
		/// </summary>
		public static bool LoadAllFromWebOnly { get { return LoadAllFromWeb && !CommonUtils.IsWebPlatform(); } }

		public static bool IsOffline {
			get { return PlayerPrefs.GetInt("offline-mode", 0) == 1; }
			set { PlayerPrefs.SetInt("offline-mode", value ? 1 : 0); }
		}
		
		public static bool PreloadedAssetsUnpacked {
			get { return PlayerPrefs.GetInt(PRELOADED_KEY) == 1; }
			set { PlayerPrefs.SetInt(PRELOADED_KEY, value ? 1 : 0); }
		}
		/// <summary>
		/// Read at call time by PreloadedAssetsUnpacked; a different key string would make the flag
		/// read as unset (0).
		/// </summary>
		public static readonly string PRELOADED_KEY = "preloaded-assets-unpacked-19";

		public static bool IconsDownloaded {
			get { return PlayerPrefs.GetInt("lesson-icons-downloaded") == 1; }
			set { PlayerPrefs.SetInt("lesson-icons-downloaded", value ? 1 : 0); }
		}
		/// <summary>
		/// With the default -1 this reads the stored version for the lesson; with a value of 0 or
		/// more it stores that value and returns -1.
		/// </summary>
		public static int IconDownloadedVersion(int lessonNumber, int minorLessonVersion = -1) {
			return IntValueForKey("icons_versions", lessonNumber.ToString(), minorLessonVersion);
		}
		public static void ClearIconsDownloadedVersion() {
			PlayerPrefs.SetString("icons_versions", "");
		}

		/// <summary>
		/// Negative values cannot be stored, since they select the read path. A missing key returns
		/// -1, while a stored value that fails to parse returns 0 because TryParse writes 0 on
		/// failure.
		/// </summary>
		public static int IntValueForKey(string superKey, string key, int value = -1) {
			int valueOut = -1;
			string strValue = value >= 0 ? value.ToString() : null;
			string strValueOut = StringValueForKey(superKey, key, strValue);
			if (!String.IsNullOrEmpty(strValueOut)) {
				int.TryParse(strValueOut, out valueOut);
			}
			return valueOut;
		}
		/// <summary>
		/// Keeps records as "key==value;;" in one PlayerPrefs string. Prefixing the search text
		/// with ";;" anchors the key to a record start, so key "7" does not match inside "17", and
		/// the returned index is the key's position in the unprefixed string. For example, in
		/// "5==3;;7==1;;" key "7" starts at 6, and its value starts at 9 and ends at 10. Passing a
		/// non-null value stores it instead of reading and returns null.
		/// </summary>
		public static string StringValueForKey(string superKey, string key, string value = null) {
			string valueOut = null;
			string keyVersions = PlayerPrefs.GetString(superKey, "");
			int keyStart = -1;
			if (!String.IsNullOrEmpty(keyVersions)) {
				keyStart = (";;" + keyVersions).LastIndexOf(";;" + key + "==");
			}
			int valueStart = -1;
			int valueEnd = -1;
			int valueLength = -1;
			if (keyStart >= 0)
			{
				valueStart = keyStart + key.Length + 2;
				valueEnd = keyVersions.IndexOf(";;", valueStart);
				valueLength = (valueEnd < 0 ? keyVersions.Length : valueEnd) - valueStart;
			}
			if (value == null) {
				// get
				if (valueStart > 0) {
					try {
						valueOut = keyVersions.Substring(valueStart, valueLength);
					} catch (Exception) { }
				}
			} else {
				// Writing removes the existing record and appends the new one at the end: setting
				// "5" to "4" in "5==3;;7==1;;" yields "7==1;;5==4;;". Since reads use LastIndexOf,
				// the newest record also wins if duplicates ever exist.
				string partBefore = keyVersions ?? "";
				string partAfter = "";
				try {
					if (keyStart >= 0) {
						partBefore = keyVersions.Substring(0, keyStart);
					}
					if (valueEnd >= 0 && valueEnd + 2 < keyVersions.Length)
					{
						partAfter = keyVersions.Substring(valueEnd + 2);
					}
				} catch (Exception) { }
				keyVersions = partBefore + partAfter + key + "==" + value + ";;";
				PlayerPrefs.SetString(superKey, keyVersions);
			}
			return valueOut;
		}
		public static void IntValueForKeyClearAll(string superKey) {
			PlayerPrefs.SetString(superKey, "");
		}
		
		/// <summary>
		/// Records are per language, so a lesson viewed in one language counts as unviewed in
		/// another.
		/// </summary>
		public static bool IsLessonPreviouslyViewed(int lessonNumber) {
			return IsKeyLessonLanguagePresent("lessons-viewed", lessonNumber, Language);
		}
		public static void SetLessonAsPreviouslyViewed(int lessonNumber) {
			SetKeyLessonLanguage("lessons-viewed", lessonNumber, Language, true);
		}

		public static void MigratePublishedLessons()
		{
			ConvertPlayerPrefsKeyToList("lessons-published", "NewlyPublishedList", Lesson.previouslyPublishedList);
		}

		public static void MigrateLessonAssetsDownloaded()
		{
			ConvertPlayerPrefsKeyToList("assets-downloaded-for", "AssetsDownloadedList", Lesson.assetsDownloadedForLessonList);
		}

		/// <summary>
		/// Converts an old "number-language;..." string into one serialized list per acceptable
		/// language; for example, "3-en;5-ru;7-en" becomes en [3, 7] and ru [5]. A number that
		/// fails to parse becomes 0 and is still kept. The in-memory list is replaced only for the
		/// language in the raw cache field, so nothing is replaced when that field is still null.
		/// The old key is deleted even when the string was empty.
		/// </summary>
		public static void ConvertPlayerPrefsKeyToList(string key, string listName, List<int> list)
		{
			string oldLang = language;
			string keyValue = PlayerPrefs.GetString(key, "");
			Dictionary<string, List<int>> newDict = new Dictionary<string, List<int>> ();
			if (!String.IsNullOrEmpty(keyValue)) {
				string[] lessons = keyValue.Split(new char[] { ';' });
				for (int i = 0; i < lessons.Length; i++) {
					if (!String.IsNullOrEmpty(lessons[i])) {
						string[] vals = lessons[i].Split(new char[] { '-' });
						if (vals.Length == 2) {
							string lang = vals[1];
							if (Localization.IsLanguageAcceptable(lang)) {
								int num;
								int.TryParse(vals[0], out num);
								if (num > -1) {
									if (!newDict.ContainsKey(lang)) {
										List<int> l = new List<int>();
										l.Add(num);
										newDict.Add(lang, l);
									}
									else {
										newDict [lang].Add(num);
									}
								}
							}
						}
					}
				}
			}
			foreach(var kv in newDict) {
				string lang = kv.Key;
				Storage.SerealizeObj(listName, lang, kv.Value); // Write list to storage
				if (lang == oldLang) {
					list.Clear();
					list.AddRange(kv.Value);
				}
			}
			PlayerPrefs.DeleteKey(key);
		}

		/// <summary>
		/// Records are "number-language:version" joined by ';'. An empty store, or any record
		/// without exactly one ':', returns null. If no record matches, an unset LessonVersion is
		/// returned rather than null, and the last valid matching record wins.
		/// </summary>
		public static LessonVersion SavedVersionForLesson(Lesson lesson) {
			LessonVersion version = new LessonVersion();
			string keyValue = PlayerPrefs.GetString("saved-lesson-versions");
			if (String.IsNullOrEmpty(keyValue)) {
				version = null;
			} else {
				string key = lesson.number + "-" + Language;
				string[] records = keyValue.Split(new char[] { ';' });
				foreach (string rec in records) {
					string[] vals = rec.Split(new char[] { ':' });
					if (vals.Length == 2) {
						string _key = vals[0];
						string _value = vals [1];
						if (_key == key && LessonVersion.IsVersionStringValid(_value)) {
							version.UpdateFromVersionString(_value);
						}
					} else {
						version = null;
						break;
					}
				}
			}

			return version;
		}

		/// <summary>
		/// A record that starts with the key is replaced in place; otherwise the new record is
		/// appended with ';'.
		/// </summary>
		public static void SaveVersionForLesson(int lessonNumber, string language, string version) {
			string keyValue = PlayerPrefs.GetString("saved-lesson-versions");
			string key = lessonNumber + "-" + language;
			string outValue = "";
			if (String.IsNullOrEmpty(keyValue)) {
				outValue = key + ":" + version;
			} else {
				string[] records = keyValue.Split(new char[] { ';' });
				bool hadValue = false;
				for (var i = 0; i < records.Length; i++) {
					if (!String.IsNullOrEmpty(records [i]) && records[i].IndexOf(key) == 0) {
						records[i] = key + ":" + version;
						hadValue = true;
						break;
					}
				}
				outValue = String.Join(";", records);
				if (!hadValue) {
					outValue += ";" + key + ":" + version;
				}
			}
			PlayerPrefs.SetString("saved-lesson-versions", outValue);
		}

		public static void ClearSavedLessonVersions() {
			PlayerPrefs.SetString("saved-lesson-versions", "");
		}

		public static void ClearDownloadedAssetsInfo() {
			Lesson.assetsDownloadedForLessonList.Clear();
			httpError4AssetDic.Clear();
		}

		/// <summary>
		/// Failure record for one asset path, tied to the timestamp of the attempt that failed;
		/// kept only in memory and cleared by ClearDownloadedAssetsInfo.
		/// </summary>
		struct httpErrorRec {
			public string error;
			public UInt64 ts;
		};
		static Dictionary<string, httpErrorRec> httpError4AssetDic = new Dictionary<string, httpErrorRec>();

		/// <summary>
		/// Reports an error only when the recorded timestamp equals the one asked about, so a newer
		/// version of the asset is tried again.
		/// </summary>
		public static bool IsHttpErrorForAsset(string path, UInt64 ts) {
			httpErrorRec rec = new httpErrorRec();
			if (httpError4AssetDic.TryGetValue(path, out rec)) {
				if (rec.ts == ts) {
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// A null error removes any record for the path. A different timestamp replaces the record
		/// with the new error. An error with the same timestamp keeps the existing record and its
		/// first message.
		/// </summary>
		public static void SetHttpErrorForAsset(string path, UInt64 ts, string error = null) {
			httpErrorRec existingRec = new httpErrorRec();
			bool present = httpError4AssetDic.TryGetValue(path, out existingRec);
			bool equalityByTs = present && existingRec.ts == ts;
			if (present) {
				if (!equalityByTs || error == null) {
					httpError4AssetDic.Remove(path);
					Dbg.Log("Removing httpError4Asset for " + path + ", ts=" + existingRec.ts, Color.green, false);
				}
			}
			if (error != null) {
				if (!present || !equalityByTs) {
					httpErrorRec rec = new httpErrorRec();
					rec.error = error;
					rec.ts = ts;
					httpError4AssetDic.Add(path, rec);
					Dbg.Log("Adding httpError4Asset for " + path + ", ts=" + ts, Color.red, false);
				}
			}
			
		}

		/// <summary>
		/// Parses "number-language" entries joined by ';' and stops at the first entry matching
		/// both the lesson number and the language.
		/// </summary>
		static bool IsKeyLessonLanguagePresent(string key, int lessonNumber, string language) {
			bool present = false;
			string keyValue = PlayerPrefs.GetString(key, "");
			if (!String.IsNullOrEmpty(keyValue)) {
				string[] lessons = keyValue.Split(new char[] { ';' });
				for (int i = 0; i < lessons.Length; i++) {
					string[] vals = lessons[i].Split(new char[] { '-' });
					int value = 0;
					string _language = vals[1];
					if (vals.Length == 2) {
						try {
							value = Convert.ToInt32(vals[0]);
						} catch (Exception e) {
							Debug.LogWarning("Cannot parse lesson number from “" + lessons[i] + "”, error message: “" + e.Message +"”.");
						}
					}
					if (value == lessonNumber && _language == language) {
						present = true;
						break;
					}
				}
			}
			return present;
		}

		/// <summary>
		/// Rebuilds the whole list: entries with a number of 0 or less (including unparseable ones,
		/// which become 0) and malformed entries are dropped. The matching entry is kept only when
		/// value is true, and a missing entry is appended when value is true, so passing false
		/// removes the lesson.
		/// </summary>
		static void SetKeyLessonLanguage(string key, int lessonNumber, string language, bool value) {
			string keyValue = PlayerPrefs.GetString(key, "");
			bool hadValue = false;
			var values = new List<string>();
			if (!String.IsNullOrEmpty(keyValue)) {
				string[] valuesLanguages = keyValue.Split(new char[] { ';' });
				for (int i = 0; i < valuesLanguages.Length; i++) {
					string[] vals = valuesLanguages[i].Split(new char[] { '-' });
					int val = 0;
					if (vals.Length == 2)
					{
						string _language = vals[1];
						try {
							val = Convert.ToInt32(vals[0]);
						} catch (Exception e) {
							Debug.LogWarning("Cannot parse lesson number: “" + e.Message + "”.");
						}
						if (val > 0) {
							if (val == lessonNumber && _language == language) {
								hadValue = true;
								if (value) {
									values.Add(Convert.ToString(val)+"-"+_language);
								}
							}
							else {
								values.Add(Convert.ToString(val)+"-"+_language);
							}
						}
					}
					else {
						Debug.LogWarning("Lesson and/or language in incorrect format: “" + valuesLanguages[i] + "”.");
					}
				}
			}
			if (!hadValue && value) {
				values.Add(Convert.ToString(lessonNumber) + "-" + language);
			}
			keyValue = String.Join(";", values.ToArray());
			PlayerPrefs.SetString(key, keyValue);
		}

		/// <summary>
		/// Non-production servers use a separate "-s" key, so switching servers keeps each server's
		/// session apart; setting null deletes that server's key.
		/// </summary>
		public static string SessionKey {
			get { return PlayerPrefs.GetString("session-key" + (Settings.ProductionServer ? "" : "-s"), null); }
			set {
				if (value == null) {
					PlayerPrefs.DeleteKey("session-key" + (Settings.ProductionServer ? "" : "-s"));
				} else {
					PlayerPrefs.SetString("session-key" + (Settings.ProductionServer ? "" : "-s"), value);
				}
			}
		}

		public static int BackendAccountId {
			get { return PlayerPrefs.GetInt("backend-account-id", 0); }
			set { PlayerPrefs.SetInt("backend-account-id", value); }
		}

		public static string BackendEmailToken {
			get { return PlayerPrefs.GetString("backend-email-token", null); }
			set { PlayerPrefs.SetString("backend-email-token", value); }
		}

		public static int BackendEmailReceived {
			get { return PlayerPrefs.GetInt("backend-email-rxd", 0); }
			set { PlayerPrefs.SetInt("backend-email-rxd", value); }
		}

		/// <summary>
		/// Stored through an int cast like the other time values, so only the low 32 bits of the
		/// long are kept.
		/// </summary>
		public static long LastTimeRunningInForeground {
			get { return PlayerPrefs.GetInt("time-running-in-fg", 0); }
			set { PlayerPrefs.SetInt("time-running-in-fg", (int)value); }
		}


		public static long TimeCameToForeground {
			get { return PlayerPrefs.GetInt("time-came-to-fg", 0); }
			set { PlayerPrefs.SetInt("time-came-to-fg", (int)value); }
		}

		public static long TimePutToBackground {
			get { return PlayerPrefs.GetInt("time-put-to-bg", 0); }
			set { PlayerPrefs.SetInt("time-put-to-bg", (int)value); }
		}

		public static int LastLessonId {
			get { return PlayerPrefs.GetInt("last-lesson-id", 0); }
			set { PlayerPrefs.SetInt("last-lesson-id", value); }
		}

		public static int LastTaskId {
			get { return PlayerPrefs.GetInt("last-task-id", 0); }
			set { PlayerPrefs.SetInt("last-task-id", value); }
		}
	}
}
