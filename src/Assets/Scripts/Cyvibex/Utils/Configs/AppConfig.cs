/*
 * Holds the build's flavor and the static switches and sizes the rest of the app reads; the global
 * using makes this namespace visible in every file of the compilation. Init reads the flavor name
 * and analytics key from a JSON text asset, lets the environment variable replace the name, parses
 * it into Flavor and sets the switches of that flavor's group. Init writes only the fields its
 * case names, so the others keep what they held, which on a first call is their initializer.
 */
global using Cyvibex.Utils.Configs;
using System;
using SimpleJSON;
using UnityEngine;

namespace Cyvibex.Utils.Configs {
    // What a build of the app is: its flavor (branding and content line) and the features and values that go with it.
    // A build picks its flavor with the settings file Resources/AppConfig (JSON: {"flavor": "...", "amplitudeApiKey": "..."});
    // the environment variable CYVIBEX_FLAVOR, if set, overrides it. Init() (from Main.Awake) fills the values.
    public static class AppConfig {
        /// <summary>
        /// Names are matched against the settings value ignoring case, so "us" selects Us; Default
        /// is also the fallback for an unknown name.
        /// </summary>
        public enum Flavor {
            Default = 0,    // Cyvibex
            God4Kids,       // "g4k" languages, blue theme, border frame, avatars, adventure map
            MTStories,      // "mtstories" languages
            ElriRa,         // lessons of the g4k line, gift and heart buttons
            AltaTo,         // lessons of the mts line
            IxvoDor,        // encouragements voiced for girls and boys
            SG,             // tiled textures for the lesson groups
            Us,             // languages reloaded with the lessons when the server changes
        }

        public const string settingsResource = "AppConfig";
        public const string flavorEnvVar = "CYVIBEX_FLAVOR";

        /// <summary>
        /// Set by Init; Default until then.
        /// </summary>
        public static Flavor flavor = Flavor.Default;

        // analytics
        public static string amplitudeApiKey = string.Empty;
        /// <summary>
        /// True only when Init read a non-empty key.
        /// </summary>
        public static bool EnableAmplitude;

        // home scene
        public static bool isShowHomeBackGrd = true;
        public static bool EnableHomeSceneBorder;
        public static bool EnableHomeNaviGroupBtns = true;
        public static bool isAdvetureMode;
        public static bool isAvatarsScene;
        public static bool isLangScene;
        public static bool EnableLessonsListBtn;
        public static bool isLessonsIndexesBtn = true;
        public static bool EnableInfoButton = true;
        public static bool EnableChatList = true;
        public static bool EnableAchievements = true;
        public static bool EnableDifficultySelector = true;
        public static bool EnableFullBible = true;
        public static bool EnableStore = true;
        public static bool naviBarTransparent;
        public static bool isShowSliderPermanently;
        public static float loadingIndicatorPosY;
        public static bool isCheckForUpdateVersion = true;

        // settings and user info
        public static bool isSettingsSceneBackGrd = true;
        public static bool EnableLocalNotification = true;
        public static bool EnableGiftCodes = true;
        public static bool EnablePaperCourseButton = true;
        public static bool EnableTeacherMode = true;
        public static bool EnableAgeSelector = true;
        public static bool isActivationCode = true;
        public static bool EnableShareButtons = true;

        // lessons and tasks
        public static bool forceFinalizingTask;
        public static bool forceNotShowHintOnStart;
        public static bool additionalAttentionToCheckMark;
        public static bool isForceAutoForwardWhenDone;
        public static bool isNotSaveWrongResultInChooseAnswers;
        public static bool DisableFwdBtnUntilDoneSlideShow;
        public static bool hideRewindButton;
        public static bool isClickableBgInAnimStory;
        public static bool isSubtitleBtn;
        public static float animProgressWidthCoef = 1f;
        /// <summary>
        /// Private, so only Init changes it; the first flavor group sets it to 8.
        /// </summary>
        static float animProgressVisibleHeightPc = 6f; // % of the screen height
        /// <summary>
        /// Height in screen units from the percentage: a screen 1920 high gives 1920 × 6 / 100 =
        /// 115.2, or 153.6 at 8%.
        /// </summary>
        public static float animProgressVisibleHeight { get { return CyvibexController.ScreenHeight * animProgressVisibleHeightPc / 100f; } }
        public static bool bonusTasks;
        public static bool goHomeafterBonusTask;

        // lesson screen
        public static bool lessonResultScreenClean;
        public static float lessonScreenTitleWidthPc = 90f;
        public static float lessonScreenTitleShiftYpc = 0f;
        public static bool detailedLessonRating = true;
        public static bool askRatingOnlyOnce;

        // the shortest app texts file (tsv) accepted from the server
        public static int tsvLengthThreshold = 2000;

        public static void Init() {
            string flavorName = null;
            // A missing or empty asset leaves the flavor name null and the key unchanged.
            var settings = Resources.Load<TextAsset>(settingsResource);
            if (settings != null && !string.IsNullOrEmpty(settings.text)) {
                JSONNode json = JSON.Parse(settings.text);
                if (json != null) {
                    flavorName = json["flavor"].Value;
                    amplitudeApiKey = json["amplitudeApiKey"].Value ?? string.Empty;
                }
            }
            // The environment variable wins over the asset whenever it is non-empty.
            string env = Environment.GetEnvironmentVariable(flavorEnvVar);
            if (!string.IsNullOrEmpty(env)) {
                flavorName = env;
            }
            flavor = Flavor.Default;
            // TryParse gets the trimmed name and ignores case; on failure a warning is logged and
            // Default is kept. A null or empty name gives Default without a warning.
            if (!string.IsNullOrEmpty(flavorName) && !Enum.TryParse(flavorName.Trim(), true, out flavor)) {
                Debug.LogWarning("AppConfig: unknown flavor `" + flavorName + "`, using " + Flavor.Default);
                flavor = Flavor.Default;
            }
            // Analytics depend only on the key, whatever the flavor.
            EnableAmplitude = !string.IsNullOrEmpty(amplitudeApiKey);

            // Flavors sharing a case share its settings, and the differences inside a case are
            // written as comparisons with flavor, as for the language scene and activation codes.
            // Default has no case and keeps every initializer.
            switch (flavor) {
                // The largest group: it turns off most home and settings extras, moves the loading
                // indicator, forces task finalizing and auto-forward, and changes the lesson
                // screen and rating.
                case Flavor.God4Kids:
                case Flavor.ElriRa:
                    isShowHomeBackGrd = false;
                    EnableHomeSceneBorder = true;
                    EnableHomeNaviGroupBtns = false;
                    isAdvetureMode = true;
                    isAvatarsScene = true;
                    isLangScene = flavor == Flavor.God4Kids;
                    EnableLessonsListBtn = true;
                    isLessonsIndexesBtn = false;
                    EnableChatList = false;
                    EnableAchievements = false;
                    EnableDifficultySelector = false;
                    EnableFullBible = false;
                    naviBarTransparent = true;
                    isShowSliderPermanently = true;
                    loadingIndicatorPosY = -100f;
                    isSettingsSceneBackGrd = false;
                    EnablePaperCourseButton = false;
                    EnableTeacherMode = false;
                    EnableAgeSelector = false;
                    isActivationCode = flavor == Flavor.ElriRa;
                    EnableGiftCodes = flavor == Flavor.ElriRa;
                    forceFinalizingTask = true;
                    forceNotShowHintOnStart = true;
                    additionalAttentionToCheckMark = true;
                    isForceAutoForwardWhenDone = true;
                    isNotSaveWrongResultInChooseAnswers = true;
                    DisableFwdBtnUntilDoneSlideShow = true;
                    hideRewindButton = true;
                    isClickableBgInAnimStory = true;
                    isSubtitleBtn = true;
                    animProgressWidthCoef = 0.85f;
                    animProgressVisibleHeightPc = 8f;
                    bonusTasks = true;
                    goHomeafterBonusTask = true;
                    lessonResultScreenClean = true;
                    lessonScreenTitleWidthPc = 80f;
                    lessonScreenTitleShiftYpc = 12f;
                    detailedLessonRating = false;
                    askRatingOnlyOnce = true;
                    break;
                // A lighter set: chat, teacher mode and paper course off, subtitles and clickable
                // story background on, and the simpler rating asked once.
                case Flavor.MTStories:
                case Flavor.AltaTo:
                    EnableChatList = false;
                    EnableTeacherMode = false;
                    EnablePaperCourseButton = false;
                    isSubtitleBtn = true;
                    isClickableBgInAnimStory = true;
                    DisableFwdBtnUntilDoneSlideShow = true;
                    detailedLessonRating = false;
                    askRatingOnlyOnce = true;
                    break;
                case Flavor.IxvoDor:
                    EnableChatList = false;
                    EnablePaperCourseButton = false;
                    isAvatarsScene = true;
                    isLangScene = true;
                    break;
                case Flavor.SG:
                    EnableChatList = false;
                    EnablePaperCourseButton = false;
                    isShowSliderPermanently = true;
                    break;
                case Flavor.Us:
                    EnablePaperCourseButton = false;
                    EnableTeacherMode = false;
                    break;
            }
        }
    }
}
