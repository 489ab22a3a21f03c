/*
 * Turns a task's JSON into the settings a story scene reads. UpdateFromJson lets the base class
 * parse first, then picks a View from "data.view" and "additional_data.type". For spine or wizard
 * types it builds the click animations, bindings and frames. It then reads the background canvas,
 * event handlers, pauses, images and frames from "data". Each image's semicolon-separated data
 * string is split into pieces, and in the map view those pieces decide which images start hidden
 * and how answers are checked. GetSubTaskData splits an underscore-joined key into type, id and
 * group.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using Cyvibex.Models.TaskParts;
using Cyvibex.Utils;

namespace Cyvibex.Models.Tasks
{
public class TaskAnimatedStory : TaskWithResult {

    public override string ThumbnailAlias
    {
        // UpdateFromJson replaces viewStr with additional_data.type whenever a type is given, so
        // "tn_map" is returned only when data.view is "map" and no type overrides it.
        get {
            var result = "tn_anim_story";
            if (!string.IsNullOrEmpty(viewStr) && viewStr == "map")
            {
                result = "tn_map";
            }
            return result;
        }
    }

    /// <summary>
    /// AnimStory is the default, TaskMap comes only from data.view "map", and every other value
    /// comes from a matching additional_data.type string in UpdateFromJson.
    /// </summary>
    public enum View {
        AnimStory,
        ShareScene,
        RateScene,
        WelcomeScene,
        NotifyScene,
        EncourageScene,
        PaperScene,
        AchievementsScene,
        LabScene,
        TaskMap,
        G4kDonateScene
    }
    public bool autoplay;
    public bool allowBgMusic;
    /// <summary>
    /// Maps an image id to its position among spine images only, counted in the order the images
    /// appear; on a repeated id the first one is kept.
    /// </summary>
    public Dictionary<string,int> animationsIdMap = new Dictionary<string, int> ();

    public bool isHeaderArea = true;
    public bool isProgressArea = true;
    public bool isCrystalOnProgress = true;
    public bool isSetDoneOnEndCamera = true;
    /// <summary>
    /// Stays at 10 unless the map view supplies a positive numeric max_font_size.
    /// </summary>
    public float fontSizeMaxPc = 10;

    public Vector2 bg_size;
    public Vector3 bg_position;

	public View view;

    /// <summary>
    /// One entry per element of data.pauses, holding its id, ts and timeout.
    /// </summary>
    [Serializable]
	public struct stPause{
        public string id;
        public float ts;
        public float timeout;
    }

    public storyImage[] storyImages;
    public storyFrame[] FramesData;
    public animGroup[] animGroups;
    public animBinding[] animBindings;
    public animFrame[] animFrames;
    public float crystal_blinking_delay;
    public bool crystal_show_onend;
    public int ccBtnPushCount;
    public float clickAnimTime;
    public int clickablePoints;
    public int clickedPointsCount;
    public int clicksTotalCount;
    public storyEvent[] storyEvents;
    public stPause[] storyPauses;
    public bool pauseAtFrameEnds;
    public int correctAnswCount;

    // vocal
    public bool isSilenceAudio;
    public float silenceDuration;

    // wizard
    public bool isUniType;
    public bool isWizard;
    public bool isSpecialTransitionOnly;

    /// <summary>
    /// Maps each visibility object's id to its image's index in storyImages, which is not its index
    /// in animationsIdMap; Dictionary.Add throws if an id repeats.
    /// </summary>
    public Dictionary<string, int> visibylityIdMap = new Dictionary<string, int>();

    public bool isSetTextToSkeleton,
        isShowNaviPanelOnStart, isShowNaviPanelAlways;

    //map
    public bool isSingleAnswer = true;

    /// <summary>
    /// Order matters: the view is chosen first, additional_data may override it, and the later map
    /// branch depends on the final view and on the dataArr pieces filled just before it.
    /// </summary>
    public override void UpdateFromJson(JSONNode obj)
    {
        base.UpdateFromJson(obj);

        var js_data = obj["data"];

        // Defaults are set before reading, so a node with no view stays AnimStory with viewStr
        // "anim_story".
        view = View.AnimStory;
        viewStr = "anim_story";
        if (!string.IsNullOrEmpty(js_data["view"].Value)) 
        {
			viewStr = js_data["view"].Value;
		}

        // Only data.view is checked here, so a later additional_data type can still replace
        // viewStr but leaves view at TaskMap unless it matches one of the known scene names.
        if (viewStr == "map")
        {
            view = View.TaskMap;
            if (js_data["max_font_size"].IsNumber)
            {
                float tmp = js_data["max_font_size"].AsFloat;
                // A zero or negative size is ignored and the previous value is kept.
                if (tmp > 0f)
                {
                    fontSizeMaxPc = tmp;
                }
            }
        }

        var js_add_data = obj["additional_data"];

        if (js_add_data.IsObject)
        {
            var bubble_tail = js_add_data["bubble_tail"];
            if ((bubble_tail != null) && !bubble_tail.IsNull)
            {
                tailTop = bubble_tail["top"].AsFloat;
                tailLeft = bubble_tail["left"].AsFloat;
                if (bubble_tail["orientation"].IsString)
                    tailOrient = bubble_tail["orientation"].Value;
            }

            // The raw type string goes into viewStr even when no branch matches, in which case
            // view keeps its earlier value and a dev warning is logged.
            var typeObj = js_add_data["type"];
            if (typeObj != null)
            {
                viewStr = typeObj.Value;
                // The encourage branch compares against "encourage_data" or "encourage_scene",
                // depending on EncourageData.newMode at parse time.
                if (typeObj.Value == "share_scene")
                    view = View.ShareScene;
                else if (typeObj.Value == "rate_scene")
                    view = View.RateScene;
                else if (typeObj.Value == "welcome_scene")
                    view = View.WelcomeScene;
                else if (typeObj.Value == "notify_scene")
                    view = View.NotifyScene;
                else if (typeObj.Value == (EncourageData.newMode ? "encourage_data" : "encourage_scene"))
                    view = View.EncourageScene;
                else if (typeObj.Value == "paper_scene")
                    view = View.PaperScene;
                else if (typeObj.Value == "achievements_scene")
                    view = View.AchievementsScene;
                else if (typeObj.Value == "lab_scene")
                    view = View.LabScene;
                else if (typeObj.Value == "g4k_donate_scene")
                    view = View.G4kDonateScene;
                else if (typeObj.Value == "spine" || typeObj.Value == "wizard")
                {

                    // "wizard" goes through the same spine parsing as "spine" and only sets
                    // isWizard in addition.
                    if (typeObj.Value == "wizard")
                        isWizard = true;
                    var js_spine = js_add_data["spine"];
                    if (js_spine != null) {
                        crystal_blinking_delay = js_spine["crystal_blinking_delay"].AsFloat;
                        var js_crystal_show_onend = js_spine["crystal_show_onend"];
                        if (js_crystal_show_onend != null)
                        {
                            crystal_show_onend = js_crystal_show_onend.AsBool;
                        }
                        var animation_onclick = js_spine["animation_onclick"];
                        if ((animation_onclick != null)&&animation_onclick.IsArray){
                            // Each array is sized from its JSON array and built element by
                            // element; if the key is missing or is not an array, the field keeps
                            // its previous value.
                            animGroups = new animGroup[animation_onclick.AsArray.Count];
                            for (var i = 0; i < animGroups.Length; i++)
                                animGroups[i] = new animGroup(animation_onclick.AsArray[i]);
                        }

                        var animation_binding = js_spine["animation_binding"];
                        if ((animation_binding != null)&&animation_binding.IsArray){
                            animBindings = new animBinding[animation_binding.AsArray.Count];
                            for (var i = 0; i < animBindings.Length; i++)
                                animBindings[i] = new animBinding(animation_binding.AsArray[i]);
                        }

                        var frames = js_spine["frames"];
                        if ((frames!=null) && frames.IsArray){
                            animFrames = new animFrame[frames.AsArray.Count];
                            for (var i = 0; i < animFrames.Length; i++)
                                animFrames[i] = new animFrame(frames.AsArray[i]);
                        }
                    }

                } else {
                    Dbg.LogDevWarning("Unknown scene type. typeObj.Value = " + typeObj.Value, "unknownSysScene", typeObj.Value);
                }
            }

            // Any object in additional_data resets the stars to 0; the map branch below sets them
            // to 1.
            AnswerStarsCount = 0;
        }    

        if (js_data != null) {

            var bg_canvas = js_data["background_canvas"];

            if (bg_canvas["size"] != null)
            {
                bg_size = new Vector2(bg_canvas["size"]["width"].AsFloat, bg_canvas["size"]["height"].AsFloat);
            }
            if (bg_canvas["position"] != null)
            {
                // Only the z depth is read; x and y are always zero.
                bg_position = new Vector3(0f, 0f, bg_canvas["position"]["z"].AsFloat);
            }

                var event_handlers = js_data["event_handlers"];
                if ((event_handlers!=null)&&event_handlers.IsArray){
                    storyEvents = new storyEvent[event_handlers.AsArray.Count];
                    for (var i = 0; i < storyEvents.Length; i++)
                        storyEvents[i] = new storyEvent(this, event_handlers.AsArray[i]);
                }

                var pauses = js_data["pauses"];
                if ((pauses!=null)&&pauses.IsArray){
                    storyPauses = new stPause[pauses.AsArray.Count];
                    for (var i = 0; i < storyPauses.Length; i++) {
                        storyPauses[i].id = pauses.AsArray[i]["id"].Value;
                        storyPauses[i].ts = pauses.AsArray[i]["ts"].AsFloat;
                        storyPauses[i].timeout = pauses.AsArray[i]["timeout"].AsFloat;
                    }
                }

                var images = js_data["images"];
                if ((images != null) && images.IsArray)
                {
                    storyImages = new storyImage[images.AsArray.Count];
                    // curIdx moves forward only when a new id is added. For images A (no spine), B
                    // (spine, "b"), C (spine, "b") and D (spine, "d"), the map ends up as b→0 and
                    // d→1, and C only logs a warning.
                    int curIdx = 0;
                    for (var i = 0; i < storyImages.Length; i++)
                    {
                        storyImages[i] = new storyImage(this, images.AsArray[i]);
                        if (storyImages[i].storySpine != null)
                        {
                            if (storyImages[i].id != null)
                            {
                                if (!animationsIdMap.ContainsKey(storyImages[i].id))
                                {
                                    animationsIdMap.Add(storyImages[i].id, curIdx);
                                    ++curIdx;
                                }
                                else
                                {
                                    Debug.LogWarning("Key " + storyImages[i].id + " already exists in animations IDs map.");
                                }
                            }
                            else
                            {
                                Debug.LogWarning("Story image ID is NULL, not adding it to the animations map.");
                            }
                            
                            // Visibility ids are recorded only for images that have a spine.
                            if (storyImages[i].objVisibilites != null)
                            {
                                for (int iVis = 0; iVis < storyImages[i].objVisibilites.Length; iVis++)
                                {
                                    visibylityIdMap.Add(storyImages[i].objVisibilites[iVis].id, i);
                                }
                            }
                        }
                    }
                }

                    var frmData = js_data["frames"];
                if ((frmData!=null)&&frmData.IsArray){
                        FramesData = new storyFrame[frmData.AsArray.Count];
                        for (var i = 0; i < frmData.AsArray.Count; i++) {
                            FramesData[i] = new storyFrame(frmData.AsArray[i]);
                        }
				}

                    if (js_data["autoplay"] != null)
                        autoplay = js_data["autoplay"].AsBool;
                    if (js_data["allow_bg_music"] != null)
                        allowBgMusic = js_data["allow_bg_music"].AsBool;
                    // allowBgMusic keeps its earlier value, false by default, when allow_bg_music
                    // is absent; that value is copied into isAllowBgMusic.
                    isAllowBgMusic = allowBgMusic;

				pauseAtFrameEnds = js_data["pause_at_frame_ends"].AsBool;

                    isSilenceAudio = js_data["vo_silence"].AsBool;
                    silenceDuration = js_data["vo_duration"].AsFloat;
                    
            
            // This runs after all images exist. Empty pieces are dropped, so "insert_a;;answ1"
            // becomes ["insert_a","answ1"]; the loop condition also covers a null storyImages.
            for (var i = 0; storyImages != null && i < storyImages.Length; i++)
            {
                var d = storyImages[i].data;
                if (!string.IsNullOrEmpty(d))
                {
                    storyImages[i].dataArr = d.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                }
            }

            // Map tasks hide the progress area, always show the navigation panel, and work out how
            // answers are checked from the image data pieces.
            if (view == View.TaskMap)
            {
                var isAnswExists = false;
                isProgressArea = false;
                isShowNaviPanelAlways = true;

                var answCount = 0;
                int childCount = 0;
                for (var i = 0; storyImages != null && i < storyImages.Length; i++)
                {
                    if (storyImages[i].dataArr != null)
                    {
                        foreach (var s in storyImages[i].dataArr)
                        {
                            // This is a substring match checked in order, so a piece that holds
                            // both "insert_" and "answ" only hides the image and is not counted as
                            // an answer.
                            if (s.IndexOf("insert_") > -1)
                            {
                                storyImages[i].isVisible = false;
                                ++childCount;
                            }
                            else if (s.IndexOf("answ") > -1)
                            {
                                ++answCount;
                                isAnswExists = true;
                            }
                        }
                    }
                }
                
                // For example, two pieces containing "answ" across all images give answCount 2, so
                // isSingleAnswer is false; zero or one answer leaves it true.
                isSingleAnswer = answCount <= 1;

                // If any answer piece exists, answers must be checked and at least one is
                // required; with none, the answers item always counts as correct.
                if (isAnswExists)
                {
                    // find incorrect answer
                    isAnswersItemAlwaysCorrect = false;
                    minAnswerCount = 1;
                }
                else
                {
                    isAnswersItemAlwaysCorrect = true;
                }

                AnswerStarsCount = 1;
                return;
            }
        }
    }

    /// <summary>
    /// 0 - sub-task type;
    /// 1 - sub-task id; 
    /// 2 - group id;
    /// </summary>
    /// <param name="data"></param>
    /// <param name="subTaskType"></param>
    /// <param name="stId"></param>
    /// <param name="stGroupId"></param>
    public void GetSubTaskData(string data, out string subTaskType, out string stId, out string stGroupId)
    {
        // For example, "quiz_12_3_x" gives "quiz", "12" and "3", with extra parts ignored. "quiz"
        // gives "quiz", "" and "0". Empty parts are dropped, so "a__b" gives "a" and "b".
        if (data == null) data = string.Empty;
        subTaskType = stId = string.Empty;
        stGroupId = "0";
        var typeIn = data.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);       
        for (var i = 0; i < typeIn.Length; i++)
        {
            if (i == 0) subTaskType = typeIn[i];
            else if (i == 1) stId = typeIn[i];
            else if (i == 2) stGroupId = typeIn[i];
        }
    }
}
}
