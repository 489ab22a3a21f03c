/*
 * Turns a deep-link string into navigation: it waits until the main scene has started with the
 * home screen and the user's age is set, then parses the link into server, language, difficulty
 * level, lesson numbers, task id and an optional message. GotoIe does the parsing and, where
 * dialogs are allowed, builds lesson icons through GetLessonAndIconCtrl and asks the user to
 * confirm. Goto2Ie then applies the changes and opens the lesson or the home scene, while Goto1
 * switches a single-lesson dialog into a download view with a cancel button. The GotoCo and
 * Goto2Co handles work as a busy flag, so Goto starts nothing while either is set. The lesson list
 * and the link timestamp are fields shared by these coroutines, and the standalone helpers at the
 * end resize the window and then replay a link without dialogs.
 */
using UnityEngine;
using System.Collections;
using Cyvibex.Scenes;
using Cyvibex.Common;
using Cyvibex.IO;
using Cyvibex.Utils;
using System;
using Cyvibex.L10n;
using System.Collections.Generic;
using Cyvibex.Handlers;
using System.Text;
using Cyvibex.Models.Tasks;

namespace Cyvibex.Controllers
{
    public class DeepLinkCtrl : MonoBehaviour
    {
        /// <summary>
        /// Prefix put in front of the log lines written by this controller.
        /// </summary>
        string LOGTAG = "DeepLink: ";

        /// <summary>
        /// Set from every non-empty link that GotoIe receives, together with isSystemSceneLast,
        /// before the link is parsed.
        /// </summary>
        string hashLast = string.Empty;
        /// <summary>
        /// Value of the `file_ts=` query parameter of the last link, or 0 when it is missing or
        /// cannot be parsed; Goto2Ie passes it on to the lessons JSON refresh.
        /// </summary>
        ulong jumpTimestamp = 0;
        Main main;
        /// <summary>
        /// Handle of the running GotoIe; it is non-null from StartCoroutine until GotoIe clears it,
        /// and while it is set Goto ignores new links.
        /// </summary>
        Coroutine GotoCo;
        public bool isGotoComplete = false;
        /// <summary>
        /// Copied from the latest Goto call; when true, GotoIe shows no confirmation dialogs and
        /// Goto2Ie may load a lesson even without an icon controller.
        /// </summary>
        bool withoutDialogs = false;
        /// <summary>
        /// Once set by an external link in the dev app, the lesson path skips the confirmation
        /// button and starts the jump at once.
        /// </summary>
        bool simpleDialogs = false;

        void Awake()
        {
            // The main script is taken once here, so the controller relies on
            // CyvibexController.mainScript being assigned before this Awake runs.
            main = CyvibexController.mainScript;
        }

        public void Goto(string hash)
        {
            // One-argument entry that passes false for every option, so the link is treated as
            // internal, non-system and with dialogs.
            Goto(hash, false, false, false);
        }

        bool isSystemSceneLast = false;
        /// <summary>
        /// Lesson numbers from the fourth link segment; GotoIe clears and refills it on each parse,
        /// and Goto1 and Goto2Ie read it later to scroll the home scene to the first lesson.
        /// </summary>
        List<int> lessonsList = new List<int>();

        public void Goto(string hash, bool isSystemScene = false, bool isExDeepLink = false, bool withoutDialogs = false)
        {
            // Stored before the busy check, so a call that is ignored because a jump is running
            // still changes the dialog mode of that jump.
            this.withoutDialogs = withoutDialogs;

            if (Settings.DevApp & isExDeepLink)
            {
                simpleDialogs = true;
            }
            // A second link that arrives while a parse or a jump is running is dropped, not
            // queued.
            if (GotoCo == null & Goto2Co == null)
            {
                GotoCo = StartCoroutine(GotoIe(hash, isSystemScene, isExDeepLink));
            }
        }

        void StopCoroutineGoto()
        {
            // Stops the parse and the jump coroutines if their handles are set, then hides the
            // simple loading indicator and the home scene.
            if (GotoCo != null)
            {
                StopCoroutine(GotoCo);
            }

            if (Goto2Co != null)
            {
                StopCoroutine(Goto2Co);
            }

            main.HideLoadingIndicatorSimple();

            HomeScene.HideScene();
        }

        IEnumerator GotoIe(string hash, bool isSystemScene = false, bool isExDeepLink = false)
        {
            yield return null; // ends after StartCoroutine has handed its handle to the caller, who keeps it until it ends
            // Polls once per frame with no time limit, so a link that arrives early is held until
            // startup is finished and an age greater than zero has been entered.
            while (!main.didMainStartCompletedWithHome || Settings.UserAge <= 0)
            {
                yield return null;
            }

            Debug.Log(LOGTAG + "GotoIe() called with hash `" + hash + "` passed. Trying to parse the hash.");

            // An empty hash clears the busy handle before quitting, so the next Goto call can
            // start a new parse.
            if (string.IsNullOrEmpty(hash))
            {
                Dbg.Log(LOGTAG + "Hash is empty, nowhere to go, quitting.", Color.red);
                GotoCo = null;
                yield break;
            }

            hashLast = hash;
            isSystemSceneLast = isSystemScene;
            jumpTimestamp = 0;
            if (!string.IsNullOrEmpty(hash))
            {
                try
                {
                    string tsStr = null;
                    // The query part starts at the first '?'; for `#stage/en/level2/12?file_ts=42`
                    // the timestamp string is `42` and the hash becomes `#stage/en/level2/12`.
                    int ampIdx = hash.IndexOf('?');
                    if (ampIdx >= 0)
                    {
                        string str = "file_ts=";
                        int idx = hash.IndexOf(str, ampIdx);

                        // Everything after `file_ts=` up to the end of the string is taken, so the
                        // parameter is expected to be the last one; when it is absent the empty
                        // string makes ToUInt64 throw.
                        tsStr = idx >= 0 ? hash.Substring(idx + str.Length) : "";

                        // The hash is cut before the timestamp is converted, so a bad timestamp
                        // still leaves the path without its query and jumpTimestamp stays 0.
                        hash = hash.Substring(0, ampIdx);
                        jumpTimestamp = Convert.ToUInt64(tsStr);
                    }

                }
                catch (FormatException ex)
                {
                    Dbg.LogDevWarning("Exception while parsing timestamp: `" + ex.Message + "`", "badLink", "ts");
                }
            }
            // Every '#' is removed, then the path is split by '/': `#stage/en/level2/12/7` gives
            // segments stage, en, level2, 12 and 7, read in order as server, language, level,
            // lessons and task id.
            string[] strCmds = hash.Replace("#", "").Split('/');
            // Defaults for each value a short link leaves out: the current language and level, no
            // lesson, no task, no message and the production server.
            bool isUpdateServer = false;
            string language = Settings.Language;
            int level = Settings.LevelOfDifficulty;
            int lessonNumber = -1;
            string descripText = string.Empty;
            bool isNewLessons = false;
            lessonsList.Clear();
            int taskId = 0;
            Common.Settings.ApiServerEnum serverLink = Settings.ApiServerEnum.Production;

            string serverLinkStr = null;
            if (strCmds.Length > 0)
            {
                serverLinkStr = strCmds[0];
                // An empty first segment skips the server check, so the current server is kept
                // however the remaining segments read.
                if (!string.IsNullOrEmpty(serverLinkStr))
                {
                    bool isDiffServerLink = false;
                    switch (serverLinkStr)
                    {
                        // prod and stage choose a known server and clear serverLinkStr, so no
                        // custom host name is stored for them.
                        case "prod":
                            serverLink = Settings.ApiServerEnum.Production;
                            serverLinkStr = null;
                            break;
                        case "stage":
                            serverLink = Settings.ApiServerEnum.Staging;
                            serverLinkStr = null;
                            break;
                        default:
                            if (!Settings.DevApp && !Settings.DeveloperMode) // a host of its own only in a developer's app or mode
                            {
                                serverLink = Settings.ApiServer;
                                serverLinkStr = null;
                                break;
                            }
                            // Any other text is a custom host; it counts as a change when it
                            // differs from the host saved by the previous deep link, even if the
                            // app already uses the Temp server.
                            serverLink = Settings.ApiServerEnum.Temp;
                            isDiffServerLink = !serverLinkStr.Equals(Storage.tempServerFromDeepLink);
                            break;
                    }
                    // A switch is needed when the chosen server differs from the current one, or
                    // when a new custom host is given for Temp.
                    if (serverLink != Settings.ApiServer || isDiffServerLink)
                    {
                        isUpdateServer = true;
                    }
                }


                if (strCmds.Length > 1)
                {
                    string lang = strCmds[1];
                    if (!string.IsNullOrEmpty(lang))
                    {
                        // A region-style code such as `en-US` is reduced with
                        // Localization.ToShortCode, while codes without '-' are used as given.
                        lang = lang.IndexOf('-') < 0 ? lang : Localization.ToShortCode(lang);

                        // An unaccepted code keeps the current language; if the short code comes
                        // back empty, language becomes empty and the language update check further
                        // down skips it.
                        if (!string.IsNullOrEmpty(lang) && !Localization.IsLanguageAcceptable(lang))
                        {
                            Dbg.LogDevWarning("Language `" + lang + "` is not acceptable", "badLink", "language");
                        }
                        else
                        {
                            language = lang;
                        }
                    }

                    if (strCmds.Length > 2)
                    {
                        int diffLevel = -1;
                        if (!string.IsNullOrEmpty(strCmds[2]))
                        {
                            // A bare `level` segment keeps the current level.
                            if (strCmds[2] != "level")
                            {
                                try
                                {
                                    // The word level is removed and A is read as 5, so `level3`
                                    // gives 3 and `levelA` gives 5.
                                    string diffLevelStr = strCmds[2].Replace("level", "").Replace("A", "5"); // A for level5
                                    if (!string.IsNullOrEmpty(diffLevelStr))
                                    {
                                        diffLevel = Convert.ToInt32(diffLevelStr);
                                    }
                                }
                                catch (FormatException ex)
                                {
                                    Dbg.LogDevWarning("Exception while parsing level: `" + ex.Message + "`", "badLink", "levelExc");
                                }

                                // Link levels count from 1 and settings from 0: `level3` becomes
                                // 2, and an unparsed value goes from -1 to -2 and is rejected by
                                // the range check.
                                diffLevel--;
                                // Values outside 0 up to Features.difficultyLevelsWithUniversal
                                // minus 1 only log a warning and keep the current level.
                                if (diffLevel < 0 || diffLevel >= Features.difficultyLevelsWithUniversal)
                                {
                                    Dbg.LogDevWarning("Level is not correct (" + diffLevel + ")", "badLink", "level");
                                }
                                else
                                {
                                    level = diffLevel;
                                }
                            }
                        }

                        if (strCmds.Length > 3)
                        {
                            if (!string.IsNullOrEmpty(strCmds[3])) // lesson number is passed
                            {

                                // Lesson numbers are comma separated and empty entries are
                                // dropped, so `12,,14` gives 12 and 14.
                                string[] lssNumStrings = strCmds[3].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                if (lssNumStrings != null && lssNumStrings.Length > 0)
                                {
                                    // A leading N, as in `N,4,5`, marks a release of new lessons
                                    // and is skipped when numbers are read.
                                    isNewLessons = lssNumStrings[0] == "N";
                                    for (int i = isNewLessons ? 1 : 0; i < lssNumStrings.Length; i++)
                                    {
                                        int num;
                                        // TryParse sets num to 0 when it fails, so an unparseable
                                        // entry is still added as 0; only negative numbers are
                                        // dropped.
                                        if (!Int32.TryParse(lssNumStrings[i], out num))
                                        {
                                            Dbg.LogDevWarning("Exception while parsing lesson number: `" + lssNumStrings[i] + "`", "badLink", "lessonId");
                                        }
                                        if (num >= 0)
                                        {
                                            lessonsList.Add(num);
                                        }
                                    }
                                    // A single jump target is set only when exactly one lesson is
                                    // listed; with several lessons lessonNumber stays -1.
                                    if (lessonsList.Count == 1)
                                    {
                                        lessonNumber = lessonsList[0];
                                    }
                                }
                            }

                            if (strCmds.Length > 4) // taskId is passed
                            {
                                try
                                {
                                    // The task id keeps 0 when the fifth segment is not a valid
                                    // integer.
                                    taskId = Convert.ToInt32(strCmds[4]);
                                }
                                catch (FormatException ex)
                                {
                                    Dbg.LogDevWarning("Exception while parsing task ID: `" + ex.Message + "`", "badLink", "taskId");
                                }

                                if (strCmds.Length > 5) // descripText with filled alert message is passed
                                {
                                    try
                                    {
                                        // The sixth segment is Base64 of UTF-8 text that replaces
                                        // the dialog title and first lines when the dialog is
                                        // built.
                                        var textBytes = Convert.FromBase64String(strCmds[5]);
                                        descripText = Encoding.UTF8.GetString(textBytes);
                                    }
                                    catch (FormatException ex)
                                    {
                                        Dbg.LogDevWarning("Exception while parsing descripText: `" + ex.Message + "`", "badLink", "descripText");
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (isExDeepLink)
            {
                // An analytics event is sent only for links from outside the app, with the values
                // after parsing, fallbacks included.
                Main.SendEvent("DeepLink", new Dictionary<string, object>
                {
                    {"deepLinkStr", hash},
                    {"deepLinkLang", language},
                    {"deepLinkLevel",level},
                    {"deepLinkLessN",lessonNumber},
                    {"deepLinkTaskId",taskId}

                });
            }
            //update language
            bool updateLanguage = false;
            bool updateLevel = false;
            // An empty language never asks for a language switch.
            if (!string.IsNullOrEmpty(language) && Settings.Language != language)
            {
                updateLanguage = true;
            }

            if (Settings.LevelOfDifficulty != level)
            {
                updateLevel = true;
            }

            //set default btn names for dialog
            string dialogTitle;
            string dialogDescription;
            string[] btnNames;
            LessonIconController iconController;
            string taskType;
            bool isSucsess = false;
            bool isLevel = false;
            bool isLesson = false;
            bool isPublished = false;
            LessonIconController[] iconsCtrls = null;

            dialogTitle = Localization.Translate("FollowTheLink");
            dialogDescription = string.Empty;
            iconController = null;
            taskType = string.Empty;
            iconsCtrls = null;

            // Before any lesson lookup, the server switch is announced in a dialog and then
            // applied, so later lesson queries go to the new server.
            if (isUpdateServer)
            {
                dialogTitle = Localization.Translate("GoToByLink");
                dialogDescription = Localization.Translate("ServerSwitch") + ": " + serverLink.ToString();
                DialogM.acceleratedAnim = true;
                DialogM.Show("info", dialogTitle, dialogDescription, null, true, true, false);
                LoadingProgress.Instance.ShowA(false, true, 0.0f);
                // The short wait lets the info dialog and loading bar appear before the assets are
                // cleared.
                yield return new WaitForSeconds(0.4f);
                Dbg.Log(LOGTAG + "Switching to SERVER " + serverLink.ToString() + " (" + serverLinkStr + ")", Color.red);

                ConsoleScene.ClearAllAssets();
                Settings.ApiServer = serverLink;
                Storage.tempServerFromDeepLink = serverLinkStr;
            }

            // Stored on the main script before the lookups, because GetLessonAndIconCtrl reads
            // main.jumpToTaskId to decide whether to fetch the task type.
            main.jumpToLessonNo = lessonNumber;
            main.jumpToTaskId = taskId;
            dialogDescription = string.Empty;
            // Index 0 is Cancel and index 1 is GoTo; the click handlers below start the jump only
            // for index 1.
            btnNames = new string[] { Localization.Translate("Cancel"), Localization.Translate("GoTo") };
            // The icon dialog is built only for non-system links, with dialogs allowed and at
            // least one lesson listed.
            if (!isSystemScene && !withoutDialogs && lessonsList.Count > 0)
            {
                taskType = string.Empty;
                isLevel = false;
                isLesson = false;
                isPublished = false;
                bool isComplete = false;

                iconsCtrls = new LessonIconController[lessonsList.Count];

                main.ShowLoadingIndicatorSimple();

                //update all lessons if not updated
                if (CyvibexController.mainScript.TryToUpdateLessonsJsonCo == null)
                {
                    CyvibexController.mainScript.TryToUpdateLessonsJsonCo = 
                        StartCoroutine(CyvibexController.mainScript.DoTryToUpdateLessonsJsonIe(false, false, language, 0, null));
                    yield return CyvibexController.mainScript.TryToUpdateLessonsJsonCo;
                }
                else
                {
                    //Wait for finish updating all lessons
                    for (int i = 0; i < 500; i++)
                    {
                        if (CyvibexController.mainScript.TryToUpdateLessonsJsonCo == null)
                        {
                            break;
                        }
                        yield return null;
                    }
                }

                isComplete = false;
                // Lessons are looked up one at a time, each waiting at most 200 frames for its
                // callback; a lesson whose callback does not arrive in time keeps a null slot in
                // iconsCtrls.
                for (int i = 0; i < lessonsList.Count; i++)
                {
                    // A copy of i is captured because the lambda may run after the loop has moved
                    // on, and the C# for variable is shared by all iterations.
                    int idx = i;
                    GetLessonAndIconCtrl(language, level, lessonsList[i], (main.jumpToTaskId > -1), (isSucsessTmp, tType, lc) =>
                    {
                        taskType = tType;
                        if (isSucsessTmp)
                        {
                            // isSucsess only ever becomes true, so one lesson found is enough for
                            // the dialog, while taskType keeps the value from the last callback.
                            isSucsess = isSucsessTmp;
                        }
                        iconsCtrls[idx] = lc;

                        isComplete = true;
                    });

                    for (int j = 0; j < 200; j++)
                    {
                        if (isComplete)
                        {
                            break;
                        }
                        yield return null;
                    }

                    isComplete = false;
                }
                main.HideLoadingIndicatorSimple();
                main.HideLoadingIndicator();

                if (iconsCtrls.Length > 0)
                {
                    string theme = string.Empty;

                    DialogM.acceleratedAnim = true;
                    dialogTitle = Localization.Translate("FollowTheLink");
                    // With no lesson found, an alert shows the first lesson's title, or its number
                    // when no icon exists, plus the language and the 1-based level, and the parse
                    // ends without a jump.
                    if (!isSucsess)
                    {
                        // The busy handle is cleared before yield break, because the normal
                        // clearing at the end of GotoIe is never reached on this path.
                        GotoCo = null;
                        if (!isLesson)
                        {
                            dialogDescription = Localization.Translate("LessonNotFound");
                        }
                        else if (!isPublished)
                        {
                            dialogDescription = Localization.Translate("LessonNotPublish");
                        }
                        else if (!isLevel)
                        {
                            dialogDescription = Localization.Translate("LessonNotAccess");
                        }
                        if (!string.IsNullOrEmpty(dialogDescription))
                        {
                            dialogDescription += "\n";
                            dialogDescription += (Localization.Translate("Lesson") + ": " +
                                (iconsCtrls[0] != null && iconsCtrls[0].Lesson != null ? iconsCtrls[0].Lesson.iconTitle : lessonsList[0].ToString()) + "\n");

                            dialogDescription += Localization.Translate("Language") + ": " + Localization.Translate("language_name", language) + "\n";
                            dialogDescription += Localization.Translate("Level") + ": " + (level + 1).ToString();

                            DialogM.Show("alert", dialogTitle, dialogDescription, new string[1] { "OK" }, false, false, false);
                            DialogM.SubscribeToButtonClick((id) =>
                            {
                                DialogM.Destroy();
                            });
                        }
                        yield break;
                    }

                    // The first lesson's icon drives the dialog and the jump; without it or its
                    // lesson the parse ends silently.
                    iconController = iconsCtrls[0];
                    if (iconController == null || iconController.Lesson == null)
                    {
                        GotoCo = null;
                        yield break;
                    }
                    // From here the system flag comes from the lesson itself and not from the
                    // caller.
                    isSystemScene = iconController.Lesson.isSystem;
                    // The dialog is built only when the icon texture arrives; GotoIe does not wait
                    // for it and goes on to clear GotoCo, so the jump handle is only set later
                    // from inside this callback.
                    iconController.SubscribeOnIconTexture((tex) =>
                    {
                        if (tex != null)
                        {
                            dialogDescription = "";
                            // A message from the link replaces the title, and the lesson or theme
                            // lines are added under it.
                            if (!string.IsNullOrEmpty(descripText))
                            {
                                dialogTitle = "";
                                dialogDescription = descripText;
                            }
                            else
                            {
                                dialogTitle = isNewLessons ? Localization.Translate("NewLessonsRelease") : Localization.Translate("FollowTheLink");
                            }

                            // A single lesson shows its title and, when a task type was found, the
                            // task's localized name; several lessons show the theme of the first
                            // one.
                            if (lessonsList.Count == 1)
                            {
                                dialogDescription += (Localization.Translate("Lesson") + ": " + iconController.Lesson.iconTitle + "\n");
                                if (!string.IsNullOrEmpty(taskType))
                                {
                                    string thumbnailAlias = Task.ThumbnailAliasFromType(taskType, "");
                                    dialogDescription += (Localization.Translate("Task") + ": " + Localization.Translate(thumbnailAlias, language) + "\n");
                                }
                            }
                            else
                            {
                                theme = Lesson.GetGroupKeyByLessonId(language, iconController.Lesson.number);
                                dialogDescription += (Localization.Translate("Theme") + ": " + Localization.Translate(theme, language) + "\n");
                            }


                            if (updateLanguage)
                            {
                                dialogDescription += Localization.Translate("Language").ToLower() + ": " + Localization.Translate("language_name", language) + "\n";
                            }
                            if (updateLevel)
                            {
                                dialogDescription += (Localization.Translate("Level") + ": " + (level + 1).ToString());
                            }

                            if (tex != null)
                            {
                                if (lessonsList.Count == 1)
                                {
                                    // The limit is lowered only for this one Show call and set
                                    // back to 100 right after.
                                    DialogM.charCountTr = 30;
                                    DialogM.Show(iconController.gameObject, dialogTitle, dialogDescription, btnNames, false, false);
                                    DialogM.charCountTr = 100;
                                }
                                else
                                {
                                    // Only icons that were built go into the multi-lesson dialog;
                                    // lessons whose lookup failed are left out.
                                    List<GameObject> iconCtrlGobList = new List<GameObject>();
                                    for (int i = 0; i < iconsCtrls.Length; i++)
                                    {
                                        if (iconsCtrls[i] != null)
                                        {
                                            iconCtrlGobList.Add(iconsCtrls[i].gameObject);
                                        }
                                    }
                                    DialogM.Show(iconCtrlGobList, dialogTitle, dialogDescription, btnNames, false, false, false);
                                }
                            }
                            
                            // In this mode the confirmation is skipped and the download view and
                            // the jump start together.
                            if (simpleDialogs)
                            {
                                Goto1(iconController, dialogTitle, dialogDescription, btnNames);
                                Goto2Co = StartCoroutine(Goto2Ie(language, lessonNumber, level, iconController, isUpdateServer, updateLanguage, updateLevel, isNewLessons, isSystemScene));
                            }
                            else
                            {
                                DialogM.SubscribeToButtonClick((idx, selItemNum) =>
                                {
                                    if (idx == 1)
                                    {
                                        Goto1(iconController, dialogTitle, dialogDescription, btnNames);
                                        Goto2Co = StartCoroutine(Goto2Ie(language, lessonNumber, level, iconController, isUpdateServer, updateLanguage, updateLevel, isNewLessons, isSystemScene));
                                    }
                                    else
                                    {
                                        DialogM.Destroy();
                                    }
                                });
                            }
                        }
                    });
                }
            }
            else if (!isSystemScene && !withoutDialogs && (updateLanguage | updateLevel))
            {
                if (updateLanguage)
                {
                    dialogDescription += Localization.Translate("Language").ToLower() + ": " + Localization.Translate("language_name", language) + "\n";
                }
                if (updateLevel)
                {
                    dialogDescription += (Localization.Translate("Level") + ": " + (level + 1).ToString());
                }

                DialogM.acceleratedAnim = true;
                if (DialogM.isShown())
                {
                    DialogM.UpdateContent(dialogTitle, dialogDescription, btnNames, true);
                }
                else
                {
                    DialogM.Show("info", dialogTitle, dialogDescription, btnNames, true, true, false);
                }

                DialogM.SubscribeToButtonClick((idx, selItemNum) =>
                {
                    if (idx == 1)
                    {
                        Goto2Co = StartCoroutine(Goto2Ie(language, lessonNumber, level, null, isUpdateServer, updateLanguage, updateLevel, false, isSystemScene));
                    }
                    else
                    {
                        DialogM.Destroy();
                    }
                });
            }
            else
            {
                Goto2Co = StartCoroutine(Goto2Ie(language, lessonNumber, level, null, isUpdateServer, updateLanguage, updateLevel, false, isSystemScene));
            }

            GotoCo = null;
        }

        /// <summary>
        /// Only acts when exactly one lesson was linked: the dialog turns into a progress view for
        /// that lesson, with a Cancel button that stops any running download and returns to the
        /// home scene.
        /// </summary>
        void Goto1(LessonIconController iconController, string dialogTitle, string dialogDescription, string[] btnNames)
        {
            if (lessonsList.Count == 1)
            {
                // The downloading line appears only when the lesson has not been downloaded yet;
                // either way the lesson title is added below.
                if (!iconController.Lesson.WasDownloaded)
                {
                    dialogTitle = string.Empty;
                    dialogDescription = Localization.Translate("LessonDownloading") + "\n";
                    dialogDescription += "\n";
                    btnNames = null;
                }
                else
                {
                    Localization.Translate("GoToByLink");
                    dialogDescription = string.Empty;
                    btnNames = new string[] { Localization.Translate("Cancel") };
                }

                dialogDescription += (Localization.Translate("Lesson") + ": " + iconController.Lesson.iconTitle);
                btnNames = new string[] { Localization.Translate("Cancel") };
                DialogM.UpdateContent(iconController.gameObject, dialogTitle, dialogDescription, btnNames, true);

                DialogM.SubscribeToButtonClick((id) =>
                {
                    if (iconController.IsBeingDownloaded())
                    {
                        DownloadLessonAssetsController.CancelDownload(iconController.Lesson);
                    }
                    // Goto2Co is cleared here because a cancelled download does not reach the
                    // download callback in Goto2Ie that would clear it.
                    Goto2Co = null; // a cancelled download does not call back
                    DialogM.Destroy();

                    CyvibexController.LoadHome(false);
                    // After going home, the list is scrolled to the first linked lesson if the
                    // home scene object exists.
                    if (lessonsList.Count > 0 && HomeScene.isGameObject)
                    {

                        HomeScene.Instance.ScrollToLessonIconByLessId(lessonsList[0], true);
                    }
                });
            }
        }

        /// <summary>
        /// Handle of the running Goto2Ie; each finishing branch below sets it to null by hand, and
        /// Goto checks it together with GotoCo.
        /// </summary>
        Coroutine Goto2Co;
        IEnumerator Goto2Ie(string language, int lessonNumber, int level, LessonIconController iconController, bool isUpdateServer, bool updateLanguage, bool updateLevel, bool isNewLessons, bool isSystemScene = false)
        {
            yield return null; // ends after StartCoroutine has handed its handle to the caller, who keeps it until it ends
            isGotoComplete = false;
            if (updateLanguage)
            {
                // The dialog is protected from destruction while the scene is cleaned and the
                // language is switched, so the open link dialog survives the switch.
                DialogM.isPreventDestroy = true;
                main.CleanScene();
                Settings.switchToLanguage(language, true);
                DialogM.isPreventDestroy = false;
            }


            //remove home scene
            if (HomeScene.isGameObject & (updateLanguage | isUpdateServer))
            {
                HomeScene.DestroyInstance();
            }

            if (Settings.LevelOfDifficulty != level)
            {
                Settings.LevelOfDifficulty = level;
            }

            // A language or level change empties the lesson list and Unity's asset cache, so the
            // lessons are loaded again for the new settings.
            if (updateLanguage | updateLevel)
            {
                Lesson.Clear();
                Caching.ClearCache();
            }

            string pathLessonsJson = Storage.GetLessonsJsonPath(language, Settings.Level);
            // A missing lessons JSON file for this language, like a language switch, forces the
            // refresh below.
            bool isUpdateLessonsJson = Storage.FileExists(pathLessonsJson);
            bool isAlreadyUpdate = false;
            if (updateLanguage || !isUpdateLessonsJson)
            {
                //show loading sign (refresh lesson JSON)
                main.ShowLoadingIndicatorSimple();

                if (CyvibexController.mainScript.TryToUpdateLessonsJsonCo != null)
                {
                    // A running refresh is awaited for at most 7777 frames when everything is
                    // loaded from the web, and for 500 frames otherwise.
                    for (int i = 0; i < (Settings.LoadAllFromWeb?7777:500); i++)
                    {
                        if (CyvibexController.mainScript.TryToUpdateLessonsJsonCo == null)
                        {
                            break;
                        }
                        yield return null;
                    }
                }
                // A forced refresh runs only when no lessons are in memory; its callback sets
                // isAlreadyUpdate, so the home branch does not refresh a second time with the same
                // timestamp.
                if (Lesson.Count <= 0)
                {
                    CyvibexController.mainScript.TryToUpdateLessonsJsonCo = 
                        StartCoroutine(CyvibexController.mainScript.DoTryToUpdateLessonsJsonIe(true, true, language, jumpTimestamp, (isUpd) =>
                        {
                            isAlreadyUpdate = isUpd;
                        }));
                    yield return CyvibexController.mainScript.TryToUpdateLessonsJsonCo;
                }


                main.HideLoadingIndicatorSimple();
            }

            // A lesson is opened only when a lesson number greater than 0 is set, which needs
            // exactly one lesson, and the link is not a new-lessons release; otherwise the home
            // scene is shown.
            if (lessonNumber > 0 && !isNewLessons)
            {
                //load general data (ex. design colors)
                CyvibexController.LoadHomeBackground();

                if (isSystemScene)
                {
                    main.LoadLesson(isSystemScene);
                    Goto2Co = null;
                }
                else
                {
                    HomeScene.lessonNumberLast = lessonNumber;
                    if (iconController != null)
                    {
                        // A download is needed when the lesson is not fully downloaded, or when
                        // IsNeedDownloadForY7 reports that it must be fetched again.
                        bool isDownlaodLesson = !iconController.Lesson.IsDownloaded || iconController.Lesson.IsNeedDownloadForY7;
                        if (isDownlaodLesson)
                        {
                            // Without a home scene and with an empty lesson index, the lessons are
                            // read from the saved JSON so that GetLessonByNumber below can find
                            // the lesson.
                            if (!HomeScene.isGameObject && Lesson.lessonsIdx.Count <= 0)
                            {
                                var jsonStr = Storage.FileExists(pathLessonsJson) ? Storage.ReadString(pathLessonsJson) : null;
                                if (!string.IsNullOrEmpty(jsonStr))
                                {
                                    Lesson.InitializeLessonsFromJson(jsonStr, true);
                                }
                            }

                            if (Lesson.GetLessonByNumber(lessonNumber) != null)
                            {
                                // The icon gets the lesson object from the fresh list, because
                                // Lesson.Clear may have dropped the one it was built with.
                                iconController.Lesson = Lesson.GetLessonByNumber(lessonNumber);
                            }
                            iconController.SetStatus(LessonIconController.Status.BeingDownloaded);

                            DownloadLessonAssetsController.InitializeDownload(iconController.Lesson, false, true,
                                (lNum, lLang, isSuccess) =>
                                {
                                    // The lesson loads only when the download succeeds, but the
                                    // handle is cleared in both cases so that later links are
                                    // accepted.
                                    if (isSuccess)
                                    {
                                        CyvibexController.LoadLesson();
                                    }
                                    Goto2Co = null;

                                }, 0, iconController);
                        }
                        else
                        {
                            CyvibexController.LoadLesson();
                            Goto2Co = null;

                        }
                    }
                    else if (withoutDialogs)
                    {
                        CyvibexController.LoadLesson();
                        Goto2Co = null;
                    }
                }
            }
            else
            {
                // A link timestamp triggers a lessons JSON refresh unless the forced refresh above
                // has already run with it.
                if (jumpTimestamp > 0 && !isAlreadyUpdate)
                {
                    main.TryToUpdateLessonsJson(false, true, jumpTimestamp);
                }

                CyvibexController.LoadHome(false);

                if (lessonsList.Count > 0 && HomeScene.isGameObject)
                {
                    HomeScene.Instance.ScrollToLessonIconByLessId(lessonsList[0], true);
                }
                Goto2Co = null;
            }
        }

        /// <summary>
        /// Looks up one lesson in the lessons JSON for the given language and reports through
        /// callback whether it exists, is published (or developer mode is on) and is visible at the
        /// level; each path through the lookup callback ends in exactly one call to callback.
        /// </summary>
        void GetLessonAndIconCtrl(string language, int levelOfDiff, int lessonNum, bool isGetTaskType, Action<bool, string, LessonIconController> callback)
        {
            bool isLevel = false;
            bool isLesson = false;
            bool isPublished = false;
            bool isSucsess = false;
            string taskType = string.Empty;
            var lessObjJsonPath = Storage.GetLessonsJsonPath(language, Settings.Level);
            LessonScene.GetSpecificLesson(language, lessObjJsonPath, lessonNum, (lesson) =>
            {
                isLesson = lesson != null;
                if (isLesson)
                {
                    // Developer mode counts every lesson as published.
                    isPublished = lesson.published || Settings.DeveloperMode;
                    isLevel = lesson.IsVisibleByLevel(levelOfDiff);
                }

                LessonIconController iconController = null;
                // An icon is built only when all three checks pass; otherwise callback gets false,
                // an empty task type and a null icon.
                if (isLesson & isPublished & isLevel)
                {
                    Vector3 startPos = new Vector3(0f, 0, CyvibexController.padding * 10);
                    Transform parent = CyvibexController.objectsTrf;
                    int iconId = 0;
                    bool isSwipeable = true;
                    bool changeToFullWidth = false;
                    bool pageCtrlOff = false;
                    iconController = LessonIconController.CreateInstance(
                        parent, lesson, iconId, startPos, false, false,
                        isSwipeable, changeToFullWidth, pageCtrlOff
                    );
                    iconController.HideStatusObj();
                    // The icon's ButtonScrt component is destroyed, so the copy shown in the
                    // dialog does not react as a home-screen button.
                    Destroy(iconController.ButtonScrt);
                    iconController.Lesson = lesson;
                    Vector3 localScaleTmp = iconController.transform.localScale;
                    // Depth is scaled to a tenth of its value, while the width and height of the
                    // icon stay the same.
                    localScaleTmp.z *= 0.1f;
                    iconController.transform.localScale = localScaleTmp;

                    isSucsess = true;
                    // The task type is fetched only for a task id above 0, which needs the lesson
                    // JSON to be loaded and partly parsed.
                    if (isGetTaskType && main.jumpToTaskId > 0)
                    {
                        lesson.GetLessonJson((json) =>
                        {
                            if (string.IsNullOrEmpty(json))
                            {
                                DownloadScript.DownloadFailedCheckNetworkMessage("empty json");
                            }
                            else
                            {
                                if (lesson.UpdateFromJson(json, Lesson.TaskParsing.PartialTaskParsing))
                                {
                                    // The first task whose id matches main.jumpToTaskId gives the
                                    // type; with no match, taskType stays empty.
                                    foreach (var props in lesson.SomePropertiesOfTasks)
                                    {
                                        if (props.taskId == main.jumpToTaskId)
                                        {
                                            taskType = props.type;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // A JSON that fails to parse is only logged, and callback
                                    // still reports success with an empty task type.
                                    Debug.LogWarning("Damaged lesson JSON!!");
                                }
                            }

                            callback(isSucsess, taskType, iconController);
                        });
                    }
                    else
                    {
                        callback(isSucsess, string.Empty, iconController);
                    }
                }
                else
                {
                    callback(isSucsess, string.Empty, iconController);
                }
            });
        }

        //resize standalone window
        public IEnumerator ResizeStandaloneIe(float aspect)
        {
            Resolution r = Screen.currentResolution;
            // The fallback height is 87% of the screen on Windows and 93% elsewhere; for example a
            // 1080-pixel screen gives 1004 pixels outside Windows.
            float anchor = Application.platform == RuntimePlatform.WindowsPlayer ? .87f : .93f; // little room for Windows theapp; other os is about 7% screen
            int horzScaleBorderHgt = 0;
            int vertScaleBorderHgt = 0;
            DisplayInfo di = Screen.mainWindowDisplayInfo;
            // The work-area height is used when it is greater than 0: 1000 pixels give 960 after
            // the 4% border, and an aspect of 2 then gives a 480 by 960 window.
            horzScaleBorderHgt = di.workArea.height;
            horzScaleBorderHgt = (int)(horzScaleBorderHgt * 0.96f); //4% for border
            vertScaleBorderHgt = 0;

            int height = horzScaleBorderHgt > 0 ? horzScaleBorderHgt - vertScaleBorderHgt : (int)(r.height * anchor);
            // The width comes from dividing the height by aspect, so aspect is height over width,
            // and the last argument keeps the window out of fullscreen.
            Screen.SetResolution((int)(height / aspect), height, false);

            //Calc window pos
            var pos = new Vector2Int(Screen.mainWindowPosition.x, 0);
            // The window keeps its horizontal position and is moved to the top of the display.
            Screen.MoveMainWindowTo(ref di, pos);


            // The camera background is set to the fixed blue of the hex value shown.
            CyvibexController.mainCamera.backgroundColor = ColorUtils.HexToColor("#36a7df");
            yield return null;
        }

        public void ResizeAndRestartStandalone(float aspect, string deeplinkText)
        {
            StartCoroutine(ResizeAndRestartStandaloneIe(aspect, deeplinkText));
        }

        private IEnumerator ResizeAndRestartStandaloneIe(float aspect, string deeplinkText)
        {
            // Each step waits 0.2 seconds, so the resize is done before the safe area is read
            // again and before the link is replayed.
            yield return new WaitForSeconds(0.2f);

            yield return StartCoroutine(ResizeStandaloneIe(aspect));

            yield return new WaitForSeconds(0.2f);

            CyvibexController.InitSafeArea();

            yield return new WaitForSeconds(0.2f);

            if (Settings.DeveloperMode)
            {
                DevPanel.Instance.CreatePanel();
            }

            // The link is replayed as an internal link with dialogs turned off, so Goto2Ie opens
            // the lesson or the home scene without asking.
            Goto(deeplinkText, false, false, true);
        }
    }
}
