/*
 * Holds the data and display rules for one lesson task, and is the base class that the specific
 * task types derive from. UpdateFromJson, UpdateAudioFromJson and UpdateEventsFromJson fill its
 * fields from a SimpleJSON node, with paths resolved against the owning lesson.
 * SetVisibilityAnswerItems then derives the answer-item, check-mark button and done-panel delay
 * settings from the type, view and answer mode. Static helpers map type strings to subclasses
 * through reflection, find tasks in a lesson, and keep per-view show counters for the hand and
 * hint helpers in two cached strings saved through Storage.
 */
using UnityEngine;
using Cyvibex.Controllers;
using Cyvibex.Handlers;
using System.Collections;
using System.Collections.Generic;
using Cyvibex.Events;
using System;
using Cyvibex.Common;
using Cyvibex.IO;
using Cyvibex.Utils;
using Cyvibex.Models.LessonParts;
using Cyvibex.Models.TaskParts;
using Cyvibex.TaskScripts.Common;
using SimpleJSON;
using Anchor = Cyvibex.TaskScripts.Common.TaskUtils.Anchor;

namespace Cyvibex.Models.Tasks
{
    public class Task
    {
        public bool isShowHandHelper = true;
        public int gotoTaskId = -1;
        /// <summary>
        /// A value of -1 means the task is in no group. Otherwise only the task whose taskId equals
        /// this value passes the checks in isNeedCheckResult and isInvisibleInCantReadMode, so the
        /// other members of a group are not counted.
        /// </summary>
        public int belongsToGroupId = -1;
        public bool isAllowBgMusic = true;

        public string viewStr = string.Empty;

        public bool recordCounter = true;

        int answerStarsCount = 1;
        /// <summary>
        /// The setter caps the stored count at answCountMax and keeps the overflow as a ratio in
        /// answCountCoef. For example, 30 stores 20 with a coefficient of 1.5, while 12 stores 12
        /// and resets the coefficient to 1.
        /// </summary>
        public int AnswerStarsCount
        {
            get
            {
                return answerStarsCount;
            }
            set
            {
                if (value > answCountMax)
                {
                    answCountCoef = (float)value / answCountMax;
                    answerStarsCount = answCountMax;
                }
                else
                {
                    answerStarsCount = value;
                    answCountCoef = 1;
                }
            }
        }
        public bool isLongDelayBeforeShowDonePanel = true;
        public int autoHandHintOffForLevel = -1;

        public int fontSizeFromHeight = 3;
        public string jsonHash = string.Empty;

        public int minAnswerCount = -1;

        /// <summary>
        /// This is the upper limit used by the AnswerStarsCount setter. The coefficient exposed
        /// through AnswCountCoef is 1 unless the last value set was above the limit.
        /// </summary>
        int answCountMax = 20;
        float answCountCoef = 1f;
        public float AnswCountCoef { get { return answCountCoef; } }

        /// <summary>
        /// This is the fallback delay before the done panel is shown, and SetVisibilityAnswerItems
        /// overwrites it for some types. It is a separate field from donePanelShowDelay, which only
        /// a positive "show_panel_delay" value in the JSON sets.
        /// </summary>
        public float donePanelShowDelayDef = 0.9f;
        /// <summary>
        /// The method needs type to be non-null, because it calls type.IndexOf. Run it after type,
        /// viewStr, answType and AnswerStarsCount are set, since all of its results are derived
        /// from them. It sets isAnswerItemsHidden every time, but it sets isShowCheckMarkButton and
        /// donePanelShowDelayDef only for the types it names, so other types keep their earlier
        /// values.
        /// </summary>
        public void SetVisibilityAnswerItems()
        {
            isAnswerItemsHidden = (AnswerStarsCount <= 1 || answType == AnswType.MultiAnyCorrect || type == "slideshow" || type == "unjumble"
                || type == "fill_blanks" || type == "animated_story_" || type == "first_letter" || type == "match" || type == "find_words"
                || type == "classify" || type == "crossword" || type.IndexOf("memorize") > -1 || TaskTypeView == "choose_answers_toggle");

            // This block gives these types the app-wide forceFinalizingTask setting. The chain
            // below runs afterwards and can overwrite the value only for the types it names, and
            // none of these types appear in it, so the setting stays.
            if (type == "classify" || type.IndexOf("memorize") > -1 || type == "input_text" || type == "unjumble" || type == "crossword"
                || type == "fill_blanks" || type == "find_words" || type == "first_letter")
            {
                isShowCheckMarkButton = AppConfig.forceFinalizingTask;
            }

            // Each branch tests a type or view that the block above does not, so for "match",
            // "choose_answers" and "colorize_image" this chain is the only place the button is
            // decided.
            if (TaskTypeView == "animated_story_map" || type == "mark_words" || type == "mini_game")
            {
                isShowCheckMarkButton = true;
            }
            else if (type == "colorize_image")
            {
                isShowCheckMarkButton = viewStr == "default";
            }
            else if (type == "match")
            {
                isShowCheckMarkButton = AppConfig.forceFinalizingTask || (viewStr == "stickers" || viewStr == "images");
            }
            else if (type == "choose_answers")
            {
                // The "sort", "snake" and "drop" views follow the forceFinalizingTask setting, and
                // every other choose_answers view always shows the button.
                isShowCheckMarkButton = (viewStr == "sort" || viewStr == "snake" || viewStr == "drop") ? AppConfig.forceFinalizingTask : true;
            }

            // The delays are in the same units as donePanelShowDelay. choose_answers gets 3, or 7
            // when any correct answer is accepted. An "unjumble" task is only reached in the
            // unjumble_words branch when its view is "words", because the earlier branches test
            // other types first.
            if (type == "choose_answers")
            {
                donePanelShowDelayDef = 3f;

                if (answType == AnswType.MultiAnyCorrect)
                {
                    donePanelShowDelayDef = 7f;
                }
            }
            else if (type == "classify" || type.IndexOf("memorize") > -1 || type == "input_text")
            {
                donePanelShowDelayDef = 1.5f;
            }
            else if (TaskTypeView == "unjumble_words")
            {
                donePanelShowDelayDef = 1.6f;
            }
            else if (type == "mark_words")
            {
                donePanelShowDelayDef = 3f;
            }
        }

        public enum AnswType
        {
            Unknown = 0,
            MultiAnyCorrect,
            MultiOnlyCorrect,
            MultyLimitCorrect,
            Single
        }

        /// <summary>
        /// The combined key is joined with an underscore even when viewStr is empty. For example,
        /// type "match" with view "images" gives "match_images", and "match" with no view gives
        /// "match_". The code compares against this key in SetVisibilityAnswerItems and when
        /// choosing hand and hint helpers.
        /// </summary>
        public virtual string TaskTypeView
        {
            get
            {
                return type + "_" + viewStr;
            }
        }

        /// <summary>
        /// Subclasses can override this to pick their own thumbnail. ThumbnailAliasFromType reads
        /// it from a throwaway instance.
        /// </summary>
        public virtual string ThumbnailAlias
        {
            get
            {
                return "tn_task";
            }
        }

        /// <summary>
        /// The type string is renamed by LegacyTaskRenaming, resolved to a Task subclass, and
        /// instantiated through its parameterless constructor. The view string is set on the
        /// instance before the alias is read, so an override can depend on it. Any failure returns
        /// "error", including an unknown type (Activator gets null), a class that is not a Task, or
        /// a class without a parameterless constructor.
        /// </summary>
        public static string ThumbnailAliasFromType(string type, string viewStr = "")
        {
            var result = "error";
            try
            {
                var t = GetTypeFromString(LegacyTaskRenaming(type));
                Task tEmpty = (Task)Activator.CreateInstance(t);
                tEmpty.viewStr = viewStr;
                result = tEmpty.ThumbnailAlias;
            }
            catch (Exception)
            {
                // ignored
            }

            return result;
        }

        /// <summary>
        /// Maps two older type names onto their current ones. Null, empty and all other strings are
        /// returned unchanged.
        /// </summary>
        public static string LegacyTaskRenaming(string type)
        {
            if (!string.IsNullOrEmpty(type))
            {
                if (type == "unjumble_letters")
                {
                    type = "unjumble";
                }
                if(type =="fill_blanks_with_images")
                {
                    type = "fill_blanks";
                }
            }

            return type;
        }

        /// <summary>
        /// Builds the name "Cyvibex.Models.Tasks.Task" followed by the type string, camel-cased
        /// unless woCamelCase is true. Type.GetType with a name that is not assembly-qualified
        /// returns null when no such class is found.
        /// </summary>
        public static Type GetTypeFromString(string type, bool woCamelCase = false)
        {
            var t = Type.GetType("Cyvibex.Models.Tasks.Task" + (woCamelCase ? type : type.ToCamelCase()));
            return t;
        }

        /// <summary>
        /// Returns true for any type listed in CyvibexController.CantReadTaskTypes, and for three
        /// more types that are always treated this way. The list is scanned linearly with exact,
        /// case-sensitive matches.
        /// </summary>
        public static bool CantReadType(string type)
        {
            foreach (string t in CyvibexController.CantReadTaskTypes)
            {
                if (t == type)
                {
                    return true;
                }
            }

            if (type == "animated_story" || type == "colorize_image" || type == "slideshow")
            {
                return true;
            }

            return false;
        }

        public enum Flow
        {
            Normal = 0,
            Preroll,
            Postroll,
            Vertical
        }

        public string[] tags;
        public string type;
        public LessonVersion version;
        public string title;
        public string subtitle;
        public string simpleTextHint;
        public string[] textHints;

        public bool isBibleHintPanel;
        public bool forceDisableBiblePanel;
        public bool hidenBiblePanelIcon;
        public string bibleHintText;

        public bool isResultHidden;

        public string thumbnailTitle;
        public bool isOptional;
        public bool isVisible;
        public bool isAnimatedStory;
        public bool notShowDonePanelIfDone;
        public bool isTextReader;
        public bool isBouns;

        public string taskLvls;

        public string shop_tag;
        public bool isHiddenByCantRead;

        public float tailTop, tailLeft;
        public string tailOrient;

        public bool isAllCorrect;
        public bool isScoreAdded;
        public float donePanelShowDelay;

        public virtual bool HasResult { get { return false; } }

        /// <summary>
        /// The task counts for a result only when it is required, visible, produces a result, shows
        /// that result, and is either ungrouped or the leading task of its group. For example, with
        /// belongsToGroupId 5, the task with taskId 5 counts and the task with taskId 6 does not.
        /// </summary>
        public bool isNeedCheckResult
        {
            get
            {
                return !isOptional && isVisible && HasResult && !isResultHidden && (belongsToGroupId == -1 || belongsToGroupId == taskId);
            }
        }

        /// <summary>
        /// This is the same test as isNeedCheckResult, except that a task hidden only because of
        /// cant-read mode (isHiddenByCantRead) still passes.
        /// </summary>
        public bool isInvisibleInCantReadMode
        {
            get
            {
                return !isOptional && (isVisible || isHiddenByCantRead) && HasResult && !isResultHidden && (belongsToGroupId == -1 || belongsToGroupId == taskId);
            }
        }

        /// <summary>
        /// The normal star needs a thumbnail, while the cant-read variant needs points above zero
        /// instead. GetTaskHasStarIdxs chooses between the two.
        /// </summary>
        public bool HasStar { get { return isNeedCheckResult && isHasThumbnail; } }
        public bool HasStarWithCantReadInvisible { get { return isInvisibleInCantReadMode && points > 0; } }

        /// <summary>
        /// UpdateAudioFromJson fills word, startTime and endTime from "vo_timestamps". curCharIdx
        /// is not set there.
        /// </summary>
        public struct VoiceoverData
        {
            public string word;
            public float startTime;
            public float endTime;
            public int curCharIdx;
        }

        public VoiceoverData[] voiceoverTsDatas;
        public string resultVoiceOverPath;
        public string encourageVoiceOverPath;
        public string encourageCustomText;
        public string encourageCustomTextKey;

        public enum AreaType
        {
            Unknown = -1,
            TopBar,
            Title,
            Blank,
            Work,
            NavigationBar
        }

        /// <summary>
        /// UpdateFromJson fills most of these fields from one entry of the "areas" array. oArea,
        /// areaImage, rect apart from its height, and itemsBgColor-style fields with no JSON value
        /// keep their default values there.
        /// </summary>
        public struct Area
        {
            public AreaType areaType;
            public GameObject oArea;
            public string name;
            public Rect rect;
            public Color fontColor;
            public Color bgColor;
            public string bgShape;
            public Color itemsFontColor;
            public Color selectedItemsFontColor;
            public string itemsFontEffectType;
            public Color itemsFontEffectColor;
            public Color itemsBgColor;
            public Color selectedItemsBgColor;
            public Anchor itemsAlignment;
            public Vector2 itemsSpacing;
            public Vector2 itemsPadding;
            public Vector2 itemsSize;
            public string itemsFit;
            public int itemsGridRows;
            public int itemsGridCols;
            public Color itemsGridBgColor;

            public string areaImagePath;
            public string areaImageAnchor;
            public string areaImageFit;
            public SunSprite areaImage;

            public string itemsBgImagePath;

            public bool isScrollable;
            public float itemsFontSize;
            public bool isMain;
            public int typeNum;
            public float areaWidth;
        }

        public BackgroundImage backgroundImage;
        public List<HintsPanel.HintProp> hintsProp;
        public bool pauseOnHintsPanel;

        public Area[] areas;

        public Flow flow = Flow.Normal;
        public bool AutoForwardWhenDone;
        public float autoForwardDelay;
        public bool shareBackground;
        public bool isForceShowHintOnStart;
        public bool isAnswersItemAlwaysCorrect;

        public bool noCongrats;

        public bool isShowCheckMarkButton;

        public string imagePath;
        public string thumbnailPath;
        public string backgroundAudioPath;
        public string voiceoverAudioPath;

        public JSONNode dataObj, answersObj, audioObj, imageObj;
        public TEventObject[] taskObjects;
        public Hashtable eventHandlers;

        public bool isAnswerItemsHidden;
        public float timeOnInit;
        public float initBeginTime;
        public string historyStr;
        public AnswType answType;
        public ChooseItem[] chooseItems;
        public Lesson lesson;
        public Lesson syLesson;
        public int taskId;
        public int points;
        public bool isHasThumbnail;
        public int additionalPoints;

        /// <summary>
        /// Does nothing unless obj is a JSON object. If it has no "data" section, the method logs a
        /// warning and leaves every audio field as it was.
        /// </summary>
        public void UpdateAudioFromJson(JSONNode obj)
        {
            if (obj != null && obj.IsObject)
            {
                JSONNode data = obj["data"];

                if (data == null || data.IsNull)
                {
                    Debug.LogWarning("No \"data\" section in JSON, quitting.");
                    return;
                }

                audioObj = data["audio"];

                // The extension returned here is used as the key for the voiceover and background
                // file names and as the suffix of the "res_vo_" and "encrg_vo_" keys. For example,
                // "ogg" would look up "res_vo_ogg".
                string format = CommonUtils.GetAudioFormatExtension();

                if (audioObj != null)
                {
                    JSONNode voiceover = audioObj["voiceover"];
                    if (voiceover != null && !voiceover.IsNull)
                    {
                        JSONNode voiceoverFileName = voiceover[format];
                        if (voiceoverFileName != null && !voiceoverFileName.IsNull)
                        {
                            string v = voiceoverFileName.Value;
                            if (!string.IsNullOrEmpty(v))
                            {
                                // The voiceover and background names are prefixed with
                                // lesson.audiosPath, so lesson must be set whenever these nodes
                                // are present.
                                voiceoverAudioPath = lesson.audiosPath + v;
                            }
                        }
                    }
                    JSONNode background = audioObj["background"];
                    if (background != null && !background.IsNull && background[format] != null && !background[format].IsNull)
                    {
                        backgroundAudioPath = lesson.audiosPath + background[format].Value;
                    }
                }

                //karaoke
                JSONNode voTimestamps = data["vo_timestamps"];
                // The array is rebuilt to the exact number of entries, one VoiceoverData per
                // timestamp, in JSON order.
                if (voTimestamps != null && voTimestamps.IsArray)
                {
                    JSONArray voTsArr = voTimestamps.AsArray;
                    voiceoverTsDatas = new VoiceoverData[voTsArr.Count];

                    for (int i = 0; i < voTsArr.Count; i++)
                    {
                        JSONNode voTs = voTsArr[i];
                        voiceoverTsDatas[i].word = voTs["word"].Value;
                        voiceoverTsDatas[i].startTime = voTs["start_time"].AsFloat;
                        voiceoverTsDatas[i].endTime = voTs["end_time"].AsFloat;
                    }
                }

                // Unlike the voiceover and background paths, these values are stored exactly as
                // read, without the lesson audio folder prefix.
                resultVoiceOverPath = data["res_vo_" + format].Value;
                encourageVoiceOverPath = data["encrg_vo_" + format].Value;
                encourageCustomText = data["encrg_text"].Value;
                encourageCustomTextKey = data["encrg_text_key"].Value;
            }
        }

        /// <summary>
        /// Builds taskObjects from the "objects" array and then links the "event_handlers" entries
        /// to those objects by their id.
        /// </summary>
        public void UpdateEventsFromJson(JSONNode obj)
        {
            // The table is replaced before any check, so a null object or a missing "objects"
            // array leaves an empty handler table rather than the previous one.
            eventHandlers = new Hashtable();
            if (obj == null)
            {
                Debug.LogWarning("Task JSON object is null, quitting.");
                return;
            }

            var objects = obj["objects"];
            if (objects != null && objects.IsArray)
            {
                // Each object keeps its JSON index. An entry whose type is missing or is neither
                // "audio" nor "spine" leaves a null slot, so later lookups must skip nulls.
                taskObjects = new TEventObject[objects.AsArray.Count];
                for (int i = 0; i < objects.AsArray.Count; ++i)
                {
                    JSONNode currObj = objects.AsArray[i];
                    JSONNode currType = currObj["type"];
                    if (currType != null && currType.IsString)
                    {
                        TEventObject tEvObj = null;
                        if (currType.Value == "audio")
                        {
                            tEvObj = new TEventObjectAudio();
                        }
                        else if (currType.Value == "spine")
                        {
                            tEvObj = new TEventObjectSpine();
                        }
                        if (tEvObj != null)
                        {
                            tEvObj.UpdateFromJson(this, currObj);
                            taskObjects[i] = tEvObj;
                        }
                        else
                        {
                            Debug.LogWarning("Object not found.");
                        }
                    }
                    else
                    {
                        Debug.LogWarning("Object type not found.");
                    }
                }
            }
            else
            {
                // Event handlers are read only when an "objects" array exists, so handlers are
                // ignored in a task that has no objects.
                return;
            }

            var handlers = obj["event_handlers"];
            if (handlers != null && handlers.IsObject && handlers.Count > 0)
            {
                // Each event name maps to one TEventHandlerContainer, whose handlers array follows
                // the order of the JSON array. Entries that are not arrays get no container.
                foreach (string currEvent in handlers.Keys)
                {
                    JSONNode container = handlers[currEvent];
                    if (container != null && container.IsArray)
                    {
                        TEventHandlerContainer evHandlerContainer = new TEventHandlerContainer();
                        eventHandlers[currEvent] = evHandlerContainer;
                        evHandlerContainer.handlers = new TEventHandler[container.AsArray.Count];
                        for (int evIdx = 0; evIdx < container.AsArray.Count; ++evIdx)
                        {
                            JSONNode currEvH = container.AsArray[evIdx];
                            string objId = currEvH["object_id"].Value;
                            TEventObject currTObject = null;

                            if (taskObjects != null)
                            {
                                // The scan does not stop at the first hit, so if two objects share
                                // an id, the later one is linked.
                                for (int j = 0; j < taskObjects.Length; j++)
                                {
                                    if (taskObjects[j] != null && objId == taskObjects[j].id)
                                    {
                                        currTObject = taskObjects[j];
                                    }
                                }
                            }
                            if (currTObject == null)
                            {
                                Debug.LogWarning("Object #" + objId + " for event handler not found.");
                            }

                            // A handler is created even when its object was not found, in which
                            // case tObject is null and only the warning above reports it.
                            TEventHandler evHandler = new TEventHandler();
                            evHandler.tObject = currTObject;
                            JSONNode actions = currEvH["actions"];
                            if (actions != null && actions.IsArray)
                            {
                                evHandler.actions = new string[actions.AsArray.Count];
                                for (int j = 0; j < actions.AsArray.Count; j++)
                                {
                                    evHandler.actions[j] = actions.AsArray[j].Value;
                                }
                            }
                            evHandler.parameters = currEvH["parameters"].Value;

                            evHandlerContainer.handlers[evIdx] = evHandler;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// These cache the per-view show counters used by isShowHandOrHintByTaskView, as text such
        /// as "match_images:2;choose_answers_:1;". The paths are the Storage locations they are
        /// loaded from and saved to.
        /// </summary>
        public static string tasksViewsForHand = string.Empty;
        public static string tasksViewsForHint = string.Empty;
        public static string tasksViewsForHandPath = "/TaskTypesForHand/taskTypes.csv";
        public static string tasksViewsForHintPath = "/TaskTypesForHint/taskTypes.csv";


        /// <summary>
        /// The input is one or two comma-separated numbers, parsed with the invariant culture so
        /// that "1.5" works in any locale. Two numbers give (w, h), and one number fills both, so
        /// "15" gives (15, 15). Any other count, or text that fails to parse, leaves 0, because
        /// TryParse outputs 0 on failure.
        /// </summary>
        protected Vector2 GetSizeFromStr(string tmpStr)
        {
            float w = 0;
            float h = 0;

            if (!string.IsNullOrEmpty(tmpStr))
            {
                string[] sSize = tmpStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                if (sSize.Length == 2)
                {
                    float.TryParse(
                        sSize[0],
                     System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture,
                        out w);
                    float.TryParse(
                        sSize[1],
                        System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture,
                        out h);
                }
                else if (sSize.Length == 1)
                {
                    float.TryParse(
                        sSize[0],
                        System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture,
                        out w);
                    h = w;
                }
                // Both values are limited to the range 0 to 100, so "150,5" gives (100, 5). An
                // empty string returns (0, 0) without reaching this step.
                w = Mathf.Clamp(w, 0, 100.0f);
                h = Mathf.Clamp(h, 0, 100.0f);
            }
            return new Vector2(w, h);
        }

        /// <summary>
        /// Matches the exact lowercase "horizontal,vertical" form with no spaces. Null, empty or
        /// any unmatched text, such as "center, top", gives UpperLeft.
        /// </summary>
        public Anchor GetAlignmentFromStr(string tmpStr)
        {
            Anchor alig = Anchor.UpperLeft;

            if (!string.IsNullOrEmpty(tmpStr))
            {
                switch (tmpStr)
                {
                    default:
                    case "left,top":
                        alig = Anchor.UpperLeft;
                        break;
                    case "center,top":
                        alig = Anchor.UpperCenter;
                        break;
                    case "right,top":
                        alig = Anchor.UpperRight;
                        break;
                    case "left,middle":
                        alig = Anchor.MiddleLeft;
                        break;
                    case "center,middle":
                        alig = Anchor.MiddleCenter;
                        break;
                    case "right,middle":
                        alig = Anchor.MiddleRight;
                        break;
                    case "left,bottom":
                        alig = Anchor.LowerLeft;
                        break;
                    case "center,bottom":
                        alig = Anchor.LowerCenter;
                        break;
                    case "right,bottom":
                        alig = Anchor.LowerRight;
                        break;
                }
            }
            return alig;
        }

        /// <summary>
        /// Call this with lesson already set, because the hint, thumbnail and area parsing
        /// dereference it. Everything after the delay settings runs only when a "data" section
        /// exists. Hint entries are appended to hintsProp in this order: the text and bible hints,
        /// the lesson bible hint, the first-letter hint, and the hand hint.
        /// </summary>
        public virtual void UpdateFromJson(JSONNode obj)
        {
            JSONNode autoHandHintOffForLevelNode = obj["auto_hand_off_for_level"];
            if (autoHandHintOffForLevelNode.IsString)
            {
                // If the string does not parse, TryParse sets the field to 0, replacing its
                // initial -1. A node that is not a string leaves the field unchanged.
                int.TryParse(autoHandHintOffForLevelNode.Value.Replace('+', '\0'), out autoHandHintOffForLevel);
            }

            // Only values above zero replace the current delays, so zero or missing values keep
            // what was there.
            float dpsd = obj["show_panel_delay"].AsFloat;
            if (dpsd > 0) donePanelShowDelay = dpsd;

            dpsd = obj["auto_forward_delay"].AsFloat;
            if (dpsd > 0) autoForwardDelay = dpsd;

            JSONNode data = obj["data"];
            if (data != null && !data.IsNull)
            {
                thumbnailTitle = (data["thumbnail_title"].Value.PreprocessText());

                title = data["title"].Value.PreprocessText();

                // A non-empty subtitle is also appended to the title in brackets. For example,
                // title "Cats" with subtitle "Pets" becomes "Cats [Pets]".
                string subtitleStr = data["subtitle"].Value.PreprocessText();
                if (!string.IsNullOrEmpty(subtitleStr))
                {
                    subtitle = subtitleStr;
                    title += " [" + subtitle + "]";
                }

                // recordCounter keeps its initial true unless this node passes the null check.
                var recordCounterNode = data["record_counter"];
                if(recordCounterNode!=null)
                {
                    recordCounter = recordCounterNode.AsBool;
                }

                JSONNode hints = data["hints"];
                if (hints != null && hints.IsArray)
                {
                    // The array matches the JSON length, and empty entries stay null. The
                    // hint_properties loop below relies on the same indexes.
                    textHints = new string[hints.AsArray.Count];
                    for (int i = 0; i < hints.AsArray.Count; i++)
                    {
                        if (hints.AsArray[i] != null && !string.IsNullOrEmpty(hints.AsArray[i].Value))
                        {
                            textHints[i] = hints.AsArray[i].Value.PreprocessText();
                        }
                    }
                }

                // Tags are read from the task object itself, not from "data", but only when "data"
                // exists. Any tag containing "bonus" sets isBouns.
                JSONNode tags_node = obj["tags"];
                if (tags_node != null && tags_node.IsArray)
                {
                    tags = new string[tags_node.AsArray.Count];
                    for (int i = 0; i < tags_node.AsArray.Count; i++)
                    {
                        if (tags_node.AsArray[i] != null)
                        {
                            tags[i] = tags_node.AsArray[i].Value;

                            if (tags[i].Contains("bonus"))
                            {
                                isBouns = true;
                            }
                        }
                    }
                }

                hintsProp = new List<HintsPanel.HintProp>();
                HintsPanel.HintProp hintProp = new HintsPanel.HintProp();
                JSONNode hintsPropNode = data["hint_properties"];
                bool isForceShowHintOnStartForSetSimpleTextHint = false;
                // Entry i of hint_properties describes textHints[i]. An entry that is JSON null
                // becomes a plain help-text hint, and any other entry can be a start hint, a
                // default hint or a bible hint.
                if (hintsPropNode != null && !hintsPropNode.IsNull && hintsPropNode.IsArray)
                {
                    // The hint texts are padded up to the number of property entries, so
                    // textHints[i] can be read safely. Hints without text stay null.
                    if (textHints == null || textHints.Length < hintsPropNode.AsArray.Count)
                        Array.Resize(ref textHints, hintsPropNode.AsArray.Count);
                    for (int i = 0; i < hintsPropNode.AsArray.Count; i++)
                    {
                        JSONNode curHintPropNode = hintsPropNode.AsArray[i];

                        hintProp = new HintsPanel.HintProp();
                        if (!string.IsNullOrEmpty(textHints[i]))
                        {
                            hintProp.text = textHints[i];
                        }

                        // A null entry sets simpleTextHint only when no forced start hint is set
                        // and the previous entry was not marked "default". For example, with two
                        // plain entries A and B, B ends up as simpleTextHint.
                        if (curHintPropNode.IsNull)
                        {
                            hintProp.name = HintsPanel.HintButtonName.HelpText;
                            if (!string.IsNullOrEmpty(textHints[i]) && !isForceShowHintOnStartForSetSimpleTextHint &&
                                (string.IsNullOrEmpty(simpleTextHint) || !isForceShowHintOnStart))
                            {
                                simpleTextHint = textHints[i];
                            }
                        }
                        else
                        {
                            bool isBibleText = (CyvibexController.enableBibleHints && curHintPropNode["bible_text"].AsBool);

                            var isShowOnStart = curHintPropNode["show_on_start"].AsBool;
                            // A "show_on_start" entry takes over simpleTextHint and forces it to
                            // show at start. The first such entry wins, unless the entry just
                            // before this one was marked "default".
                            if (isShowOnStart)
                            {
                                if ((string.IsNullOrEmpty(simpleTextHint) || !isForceShowHintOnStart) || isForceShowHintOnStartForSetSimpleTextHint)
                                {
                                    simpleTextHint = textHints[i];
                                    isForceShowHintOnStart = true;
                                    isForceShowHintOnStartForSetSimpleTextHint = false;
                                }
                            }

                            else if (!isForceShowHintOnStartForSetSimpleTextHint && !isBibleText)
                            {
                                if (string.IsNullOrEmpty(simpleTextHint) || !isForceShowHintOnStart)
                                {
                                    simpleTextHint = textHints[i];
                                }
                            }

                            // The "default" flag is kept into the next iteration, where it stops
                            // the plain branches from overwriting simpleTextHint. For example,
                            // with entries {default:true} A and {} B, A stays as simpleTextHint.
                            // Without the flag, B would replace A.
                            isForceShowHintOnStartForSetSimpleTextHint = curHintPropNode["default"].AsBool;
                            if (isForceShowHintOnStartForSetSimpleTextHint)
                            {
                                if (!isForceShowHintOnStart)
                                {
                                    simpleTextHint = textHints[i];
                                }
                            }

                            if (isBibleText)
                            {
                                isBibleHintPanel = true;

                                hintProp.name = HintsPanel.HintButtonName.BibleHint;
                                if (curHintPropNode["bible_reference"] != null)
                                {
                                    hintProp.bibleReference = curHintPropNode["bible_reference"].Value;
                                    if (!string.IsNullOrEmpty(hintProp.bibleReference))
                                    {
                                        // The reference is added on a new line in braces after the
                                        // hint text. For example, reference "John 3" gives
                                        // "text\n{John 3}".
                                        hintProp.text += "\n{" + hintProp.bibleReference + "}";
                                    }
                                }
                            }

                            if (curHintPropNode["vo_start"] != null)
                            {
                                hintProp.voStart = curHintPropNode["vo_start"].AsFloat;
                            }
                            if (curHintPropNode["vo_end"] != null)
                            {
                                hintProp.voEnd = curHintPropNode["vo_end"].AsFloat;
                            }
                        }

                        // This price applies to every entry, including null ones, and is stored as
                        // the hint's score.
                        if (curHintPropNode["price"] != null)
                        {
                            hintProp.score = curHintPropNode["price"].AsInt;
                        }
                        hintsProp.Add(hintProp);
                    }
                }
                else if (textHints != null && textHints.Length > 0 && !string.IsNullOrEmpty(textHints[0]))
                {
                    simpleTextHint = textHints[0];

                    hintProp.text = simpleTextHint;
                    hintProp.name = HintsPanel.HintButtonName.HelpText;

                    hintsProp.Add(hintProp);
                }

                // When the lesson has bible texts and no bible hint was added above, an empty
                // bible hint entry is appended. System lessons are excluded, as is
                // forceDisableBiblePanel.
                if (lesson.bibleTexts != null && lesson.bibleTexts.Length > 0 && !isBibleHintPanel && !forceDisableBiblePanel && !lesson.isSystem)
                {
                    hintProp = new HintsPanel.HintProp();
                    hintProp.text = string.Empty;
                    hintProp.name = HintsPanel.HintButtonName.BibleHint;
                    hintProp.bibleReference = string.Empty;
                    hintsProp.Add(hintProp);
                    isBibleHintPanel = true;
                }

                string thPathStr = data["thumbnail"]["raster"].Value;
                if (!string.IsNullOrEmpty(thPathStr))
                {
                    thumbnailPath = (lesson.rasterImagesPath) + thPathStr;
                }

                // The title width only applies to areas of type Title. fontSizeFromHeight is
                // overwritten with whatever this node yields, replacing its initial 3.
                float titleAreaWidth = obj["additional_data"]["title_area_width"].AsFloat;
                fontSizeFromHeight = obj["additional_data"]["font_size_from_height"].AsInt;

                var areasNode = data["areas"];
                if (areasNode != null && areasNode.IsArray)
                {
                    areas = new Area[areasNode.AsArray.Count];
                    for (int i = 0; i < areasNode.AsArray.Count; i++)
                    {
                        // "bubble" maps to the Title type. An area with no name keeps the enum's
                        // zero value, TopBar, not Unknown.
                        var areaNameStr = areasNode.AsArray[i]["name"].Value;
                        if (!string.IsNullOrEmpty(areaNameStr))
                        {
                            areas[i].name = areaNameStr;
                            switch (areaNameStr)
                            {
                                case "bubble":
                                    areas[i].areaType = AreaType.Title;
                                    break;
                                case "blank":
                                    areas[i].areaType = AreaType.Blank;
                                    break;
                                case "work":
                                    areas[i].areaType = AreaType.Work;
                                    break;
                                default:
                                    areas[i].areaType = AreaType.Unknown;
                                    break;
                            }
                        }
                        areas[i].rect.height = areasNode.AsArray[i]["height"].AsFloat;

                        // An explicit "width" on the area is applied after the title width, so it
                        // takes precedence.
                        if (titleAreaWidth > 0 && areas[i].areaType == AreaType.Title)
                        {
                            areas[i].areaWidth = titleAreaWidth;
                        }

                        float areaWidth = areasNode.AsArray[i]["width"].AsFloat;

                        if (areaWidth > 0)
                        {
                            areas[i].areaWidth = areaWidth;
                        }

                        // "round" is the default shape, replaced only by a non-empty "bg_shape".
                        areas[i].bgShape = "round";
                        {
                            string tempStr = areasNode.AsArray[i]["bg_shape"].Value;
                            if (!string.IsNullOrEmpty(tempStr))
                            {
                                areas[i].bgShape = tempStr;
                            }
                        }
                        {
                            string tempStr = areasNode.AsArray[i]["bg_image"].Value;
                            if (!string.IsNullOrEmpty(tempStr))
                            {
                                areas[i].areaImagePath = lesson.rasterImagesPath + tempStr;
                            }
                        }
                        if (areasNode.AsArray[i]["bg_anchor"] != null)
                        {
                            areas[i].areaImageAnchor = areasNode.AsArray[i]["bg_anchor"].Value;
                        }

                        if (areasNode.AsArray[i]["bg_fit"] != null)
                        {
                            areas[i].areaImageFit = areasNode.AsArray[i]["bg_fit"].Value;
                        }
                        {
                            string tempStr = areasNode.AsArray[i]["bg_color"].Value;
                            if (!string.IsNullOrEmpty(tempStr))
                            {
                                areas[i].bgColor = tempStr.GetColorFromRGBAstr(taskId.ToString());
                            }
                        }
                        {
                            string tempStr = areasNode.AsArray[i]["font_color"].Value;
                            if (!string.IsNullOrEmpty(tempStr))
                            {
                                areas[i].fontColor = tempStr.GetColorFromRGBAstr(taskId.ToString());
                            }
                        }
                        {
                            string tempStr = areasNode.AsArray[i]["items_bg_image"].Value;
                            if (!string.IsNullOrEmpty(tempStr))
                            {
                                areas[i].itemsBgImagePath = lesson.rasterImagesPath + tempStr;
                            }
                        }
                        {
                            string tempStr = areasNode.AsArray[i]["items_bg_color"].Value;
                            if (!string.IsNullOrEmpty(tempStr))
                            {
                                areas[i].itemsBgColor = tempStr.GetColorFromRGBAstr(taskId.ToString());
                            }
                        }
                        {
                            string tempStr = areasNode.AsArray[i]["highlighted_items_bg_color"].Value;
                            if (!string.IsNullOrEmpty(tempStr))
                            {
                                areas[i].selectedItemsBgColor = tempStr.GetColorFromRGBAstr(taskId.ToString());
                            }
                        }
                        {
                            string tempStr = areasNode.AsArray[i]["items_font_color"].Value;
                            if (!string.IsNullOrEmpty(tempStr))
                            {
                                areas[i].itemsFontColor = tempStr.GetColorFromRGBAstr(taskId.ToString());
                            }
                        }
                        {
                            string tempStr = areasNode.AsArray[i]["highlighted_items_font_color"].Value;
                            if (!string.IsNullOrEmpty(tempStr))
                            {
                                areas[i].selectedItemsFontColor = tempStr.GetColorFromRGBAstr(taskId.ToString());
                            }
                            else
                            {
                                // Without an explicit highlighted color, the item font color is
                                // doubled per channel and capped at 1, keeping alpha. For example,
                                // (0.3, 0.6, 0.2, 1) becomes (0.6, 1, 0.4, 1). An unset font color
                                // equals Color.clear, so nothing is derived. This relies on
                                // items_font_color being parsed first.
                                Color tColor = areas[i].itemsFontColor;
                                if (tColor != Color.clear)
                                {
                                    areas[i].selectedItemsFontColor =
                                        new Color(Mathf.Clamp01(tColor.r * 2f), Mathf.Clamp01(tColor.g * 2f),
                                            Mathf.Clamp01(tColor.b * 2f), tColor.a);
                                }
                            }
                        }
                        areas[i].itemsFontEffectType = "normal";
                        {
                            string tempStr = areasNode.AsArray[i]["items_font_effect"].Value;
                            if (!string.IsNullOrEmpty(tempStr))
                            {
                                areas[i].itemsFontEffectType = tempStr;
                            }
                        }
                        {
                            string tempStr = areasNode.AsArray[i]["items_font_effect_color"].Value;
                            if (!string.IsNullOrEmpty(tempStr))
                            {
                                areas[i].itemsFontEffectColor = tempStr.GetColorFromRGBAstr();
                            }
                        }
                        {
                            // Spacing and padding are always parsed, so a missing value becomes
                            // (0, 0). itemsSize below is only set from a non-empty string.
                            string tempStr = areasNode.AsArray[i]["items_spacing"].Value;
                            areas[i].itemsSpacing = GetSizeFromStr(tempStr);
                        }
                        {
                            string tempStr = areasNode.AsArray[i]["items_padding"].Value;
                            areas[i].itemsPadding = GetSizeFromStr(tempStr);
                        }
                        {
                            string tempStr = areasNode.AsArray[i]["items_size"].Value;
                            if (!string.IsNullOrEmpty(tempStr))
                            {
                                areas[i].itemsSize = GetSizeFromStr(tempStr);
                            }
                        }
                        {
                            string tempStr = areasNode.AsArray[i]["items_alignment"].Value;
                            if (!string.IsNullOrEmpty(tempStr))
                            {
                                areas[i].itemsAlignment = GetAlignmentFromStr(tempStr);
                            }
                        }
                        {
                            string tempStr = areasNode.AsArray[i]["items_fit"].Value;
                            if (!string.IsNullOrEmpty(tempStr))
                            {
                                areas[i].itemsFit = tempStr;
                            }
                        }
                        areas[i].itemsGridRows = areasNode.AsArray[i]["items_grid_rows"].AsInt;
                        areas[i].itemsGridCols = areasNode.AsArray[i]["items_grid_cols"].AsInt;
                        {
                            string tempStr = areasNode.AsArray[i]["items_grid_bg_color"].Value;
                            if (!string.IsNullOrEmpty(tempStr))
                            {
                                areas[i].itemsGridBgColor = tempStr.GetColorFromRGBAstr();
                            }
                        }

                        if (areasNode.AsArray[i]["main"] != null)
                        {
                            areas[i].isMain = areasNode.AsArray[i]["main"].AsBool;
                        }

                        areas[i].typeNum = areasNode.AsArray[i]["type_num"].AsInt;

                        areas[i].isScrollable = areasNode.AsArray[i]["items_scrollable"].AsBool;

                        areas[i].itemsFontSize = areasNode.AsArray[i]["items_font_size"].AsFloat;
                    }
                }
                // A task marked "lesson_part" sets lesson.isPart on a non-system lesson. Nothing
                // here ever sets it back to false.
                JSONNode additionalData = obj["additional_data"];

                if (additionalData != null)
                {
                    bool isLessonPart = additionalData["lesson_part"] != null ? additionalData["lesson_part"].AsBool : false;

                    if (lesson != null && !lesson.isSystem)
                    {
                        if (isLessonPart) lesson.isPart = true;
                    }
                }

                bool isActiveHelpTask = false;
                bool isFirstLetter = false;

                int hintLvl = Settings.LevelOfDifficulty;

                // The hand hint is offered for every type except these and animated stories. The
                // first-letter hint is offered only for find_words and crossword.
                if (type != "input_text" && type != "colorize_image" && type != "video" &&
                    isAnimatedStory == false && type != "slideshow" && type != "mini_game")
                {
                    isActiveHelpTask = true;
                }
                if (type == "find_words" || type == "crossword")
                {
                    isFirstLetter = true;
                }

                // The first-letter hint defaults to a price of 10 and a timer of 5. When the
                // Features tables exist, both come from the entry for the current difficulty
                // level.
                if (isFirstLetter)
                {
                    hintProp = new HintsPanel.HintProp();
                    hintProp.name = HintsPanel.HintButtonName.FirstLetter;
                    var hintPrice = 10;
                    var hintTime = 5;
                    if (Features.firstLetterHintCost != null)
                    {
                        // The level is clamped to a valid index, for example level 4 with a
                        // three-entry table uses index 2. The same index reads
                        // firstLetterHintTime, so that table must be at least as long. The clamped
                        // level carries over to the hand hint, which clamps it again against its
                        // own table.
                        hintLvl = Mathf.Min(hintLvl, Features.firstLetterHintCost.Length - 1);
                        hintLvl = Mathf.Max(hintLvl, 0);
                        hintPrice = Features.firstLetterHintCost[hintLvl];
                        hintTime = Features.firstLetterHintTime[hintLvl];
                    }

                    hintProp.score = hintPrice;
                    hintProp.timer = hintTime;
                    hintsProp.Add(hintProp);
                }

                // The hand hint costs 20 by default, or the handHintCost entry for the level. Its
                // timer is always 0.
                if (isActiveHelpTask)
                {
                    hintProp = new HintsPanel.HintProp();
                    hintProp.name = HintsPanel.HintButtonName.HelpHand;
                    var hintPrice = 20;
                    if (Features.handHintCost != null)
                    {
                        hintLvl = Mathf.Min(hintLvl, Features.handHintCost.Length - 1);
                        hintLvl = Mathf.Max(hintLvl, 0);
                        hintPrice = Features.handHintCost[hintLvl];
                    }

                    hintProp.score = hintPrice;
                    hintProp.timer = 0;
                    hintsProp.Add(hintProp);
                }
            }
        }

        /// <summary>
        /// Static slot shared across the app for the task currently in use. Nothing in this class
        /// assigns it.
        /// </summary>
        public static Task CurrentTask { get; set; }


        /// <summary>
        /// Linear scan that returns the first task with a matching id, or null. A null lesson or a
        /// lesson with no tasks only logs before returning null. Every task in the lesson must be
        /// non-null, since each one is dereferenced.
        /// </summary>
        public static Task GetById(int taskId, Lesson lesson)
        {
            if (lesson != null)
            {
                for (int i = 0; i < lesson.TaskCount; i++)
                {
                    Task arrTask = lesson.GetTaskByIndex(i);
                    if (arrTask.taskId == taskId)
                    {
                        return arrTask;
                    }
                }

                if (lesson.TaskCount == 0)
                {
                    Dbg.Log("Task GetById   lesson id = " + lesson.number.ToString() + " TaskCount == 0 !!!");
                }
            }
            else
            {
                Dbg.Log("Task GetById   lesson is null !!!");
            }
            return null;
        }

        /// <summary>
        /// Returns the positions of tasks in the current lesson scene, not their taskIds. When
        /// there is no lesson scene, it returns an empty array. withCantReadHidden switches from
        /// HasStar to HasStarWithCantReadInvisible.
        /// </summary>
        public static int[] GetTaskHasStarIdxs(bool withCantReadHidden = false)
        {
            List<int> task_idxs = new List<int>();
            Lesson lesson = CyvibexController._LessonScene != null ? CyvibexController._LessonScene.lesson : null;

            if (lesson != null)
            {
                for (int i = 0; i < lesson.TaskCount; i++)
                {
                    Task task = lesson.GetTaskByIndex(i);
                    if (task != null && (withCantReadHidden ? task.HasStarWithCantReadInvisible : task.HasStar))
                    {
                        task_idxs.Add(i);
                    }
                }
            }

            return task_idxs.ToArray();
        }

        /// <summary>
        /// Both counter caches are loaded on every call. A missing file, which the read returns as
        /// null, becomes an empty string.
        /// </summary>
        public static void LoadTasksViews(bool forHint = false)
        {
            var tw = Storage.ReadString(tasksViewsForHandPath);
            tasksViewsForHand = tw != null ? tw : string.Empty;

            tw = Storage.ReadString(tasksViewsForHintPath);
            tasksViewsForHint = tw != null ? tw : string.Empty;
        }

        /// <summary>
        /// An empty string is never written, which is why ClearTasksViews writes to Storage
        /// directly.
        /// </summary>
        public static void SaveTasksViews(string tasksViewsStr, bool forHint = false)
        {
            if (!string.IsNullOrEmpty(tasksViewsStr))
            {
                Storage.WriteString(forHint ? tasksViewsForHintPath : tasksViewsForHandPath, tasksViewsStr);
            }
        }

        /// <summary>
        /// Decides whether the hand (or, with forHint, the hint) is shown for a view by counting
        /// how often it has been shown. The limit is the view's entry in the Features table, or its
        /// "default" entry, or 0. The counter string holds "view:count;" pairs. With isSave false,
        /// the count is checked but the string is not changed.
        /// </summary>
        public static bool isShowHandOrHintByTaskView(string taskView, bool forHint = false, bool isSave = true)
        {
            int nDef, nTask;

            if (forHint)
            {
                nDef = Features.taskTypesForHint.Contains("default") ? (int)Features.taskTypesForHint["default"] : 0;
                nTask = Features.taskTypesForHint.Contains(taskView) ? (int)Features.taskTypesForHint[taskView] : nDef;
            }
            else
            {
                nDef = Features.taskTypesForHand.Contains("default") ? (int)Features.taskTypesForHand["default"] : 0;
                nTask = Features.taskTypesForHand.Contains(taskView) ? (int)Features.taskTypesForHand[taskView] : nDef;

                // In this flavor the hand limit is forced to 0, so the hand is never shown for a
                // view that has no recorded count yet.
                if (AppConfig.flavor == AppConfig.Flavor.God4Kids)
                    nDef = nTask = 0;
            }

            string tasksViewsStr = forHint ? tasksViewsForHint : tasksViewsForHand;

            // The key includes the colon, so "match_" is found as "match_:" in the counter text.
            int ind = tasksViewsStr.IndexOf(taskView + ":");

            bool ret = false;

            // This is a view seen for the first time. A limit of 0 returns false without recording
            // anything. Otherwise the view is recorded with a count of 1 and shown.
            if (ind < 0)
            {
                if (nTask == 0)
                {
                    return false;
                }

                if (isSave)
                {
                    tasksViewsStr += (taskView + ":" + "1" + ";");
                    SaveTasksViews(tasksViewsStr, forHint);
                }

                ret = true;
            }
            else
            {
                // Reads the number between the colon and the next semicolon and adds one. For
                // example, "match_:2;" gives 3, and with saving it is rewritten as "match_:3;".
                int v = 0;
                ind = tasksViewsStr.IndexOf(':', ind);
                int indNext = tasksViewsStr.IndexOf(';', ind);
                int.TryParse(tasksViewsStr.Substring(ind + 1, indNext - ind - 1), out v);
                v++;

                if (isSave)
                {
                    tasksViewsStr = tasksViewsStr.Substring(0, ind + 1) + v + tasksViewsStr.Substring(indNext);
                    SaveTasksViews(tasksViewsStr, forHint);
                }

                // The view is shown while the new count is within the limit. With a limit of 2,
                // the third call returns false.
                ret = v <= nTask;
            }

            // The cache is updated whether or not the string changed, so later calls in this
            // session see the new counts even before a reload.
            if (forHint)
            {
                tasksViewsForHint = tasksViewsStr;
            }
            else
            {
                tasksViewsForHand = tasksViewsStr;
            }
            return ret;
        }

        /// <summary>
        /// Resets both counter caches in memory and in Storage, which makes every view count as
        /// unseen again.
        /// </summary>
        public static void ClearTasksViews()
        {
            tasksViewsForHand = string.Empty;
            Storage.WriteString(tasksViewsForHandPath, string.Empty);

            tasksViewsForHint = string.Empty;
            Storage.WriteString(tasksViewsForHintPath, string.Empty);
        }
    }
}
