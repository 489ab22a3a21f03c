/*
 * Plays an animated story task. It loads the story image textures, builds sprites and optional
 * Spine skeletons, and merges tagged frames into mega frames. A camera coroutine then pans and
 * zooms a background container from frame to frame, timed against a voiceover timeline. Setup runs
 * in order: Start, then OnStart, SetAreas, InitObjs, TexturesLoaded, SetSpineGO when skeletons
 * exist, and PreSetTask, which ends in SetTask. RunTask then starts Start_MovieCamera. The camera,
 * subtitles, Spine animations and progress bar all read voiceOverDummy.time as the shared clock,
 * and seeks restart the camera coroutine from a mega frame through RestartCamera. Pauses go
 * through _PauseMoving and DoPause, and Update runs a voiceover watchdog and handles taps.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using DG.Tweening;
using Cyvibex.Common;
using Cyvibex.Models;
using Cyvibex.Models.Tasks;
using Cyvibex.Models.TaskParts;
using Cyvibex.Utils;
using Cyvibex.Models.Results;
using Cyvibex.Events;
using Cyvibex.IO;
using Cyvibex.Handlers;
using Cyvibex.TaskScripts.Common;
using Cyvibex.L10n;
using Cyvibex.Controllers;

namespace Cyvibex.TaskScripts
{

public class TaskAnimatedStoryScript : TaskScript
{
    #region Variables_i

    /// <summary>
    /// When true, voiceOverDummy's timeline rather than the voiceover AudioSource decides frame
    /// timing, and the real voiceover is paused, resumed and seeked to follow it (see DoPause,
    /// SetPause and RestartCameraIe).
    /// </summary>
    private bool isTimelineNotAudio = true;
    /// <summary>
    /// Set in PreSetTask from whether per-word voiceover timestamps exist; when true subtitles are
    /// chunked and advanced word by word by SetTextByTime instead of taking each frame's
    /// phraseText.
    /// </summary>
    private bool isShowTextByTime = true;

    /// <summary>
    /// Groups of consecutive frames sharing a first tag, filled once by CreateMegaFrames; seeking,
    /// progress markers, pause regions and NextSlide/PrevSlide all index this list rather than
    /// task.FramesData.
    /// </summary>
    private List<storyFrame> megaFramesData = new List<storyFrame>();

    protected Transform taskBgImageObj;

    TaskAnimatedStory task;
    BubbleUI_Script phrTextObj;
    private Color defaultTitleTextColor = Color.white;

    GameObject bgHeaderArea;
    Rect rectHeaderArea;
    /// <summary>
    /// Mirrors the subtitle toggle: true after EnableSubTitles(false), and read by SettingsDialog
    /// to precheck the Subtitles box.
    /// </summary>
    private bool hideHeaderText;
    /// <summary>
    /// Loaded from the persisted "hideTimelineByTimeout" settings flag; when true the tap timer in
    /// Update hides the progress bar once it runs out.
    /// </summary>
    private bool hideTimelineByTimeout;
    GameObject imgPref;
    protected GameObject[] images;
    /// <summary>
    /// Header Y positions computed in SetAreas; EnableSubTitles tweens the header between them.
    /// </summary>
    private float hiddenHeaderAreaYpos;
    private float shownHeaderAreaYpos;
    private float headerAreaHeight;
    /// <summary>
    /// When true, all textures are packed into one tk2d sprite collection and each image is an
    /// instance of it; otherwise each image gets its own textured quad.
    /// </summary>
    bool atlasMode;

    protected bool IsBackGrdImg
    {
        get { return isBackGrdImg; }
        set { isBackGrdImg = value; }
    }

    TaskResult result;
    SpineTask spineTask;
    /// <summary>
    /// Spine descriptors in the order handed to LoadSpineSkeletons; SetSpineGO relies on skeleton i
    /// in the returned array belonging to lstSpines[i].
    /// </summary>
    private List<prSpine> lstSpines = new List<prSpine>();
    GameObject[] skeletonObjs;
    /// <summary>
    /// Shared pause flag: the camera coroutine spins while it is true. Only DoPause writes it.
    /// </summary>
    protected bool _PauseMoving = false;
    public AnimStoryProgress animStoryProgress;
    bool isBackGrdImg;
    bool isNavigationBarShowOnEnd = true;

    string phrText = "";
    /// <summary>
    /// Mega frame the next Start_MovieCamera run starts from; -1 or 0 both mean the first frame.
    /// The frame loop resets it to -1 after its first step.
    /// </summary>
    int seekMegaFrameIdx = -1;

    /// <summary>
    /// Last seek target; GetMegaFrameIndexByTime ignores a repeat of it while dragging or within
    /// 0.8 s of the last restart.
    /// </summary>
    int lastMegaFrameIdx = -1;

    VoiceOverDummy voiceOverDummy;

    /// <summary>
    /// Voiceover watchdog timer; -1 disarms it. Start_MovieCamera sets it to 0 once playback
    /// begins, and Update checks the voiceover after 1.2 s of unpaused play.
    /// </summary>
    private float watchDogTime = -1f;

    /// <summary>
    /// Mega frame that contains the frame the camera is on; stays -1 until the frame loop first
    /// runs, which SetSlideIe and NextSlide check for.
    /// </summary>
    int curMegaFrameIdx = -1;

    /// <summary>
    /// Mega frame indices containing at least one frame from framesWithClickAmim, passed to the
    /// progress bar as markers.
    /// </summary>
    List<int> megaFramesWithClickAmim = new List<int>();

    /// <summary>
    /// Indices of frames whose view holds a crystal, filled once by GetFramesWithClickAnim.
    /// </summary>
    List<int> framesWithClickAmim = new List<int>();

    int megaRegionIdxLast = -1;

    List<string> rtexts = new List<string>();

    /// <summary>
    /// True when any clickable image or click-anim crystal exists. It keeps the navigation panel
    /// shown, stops the tap auto-hide timer, and makes frame-end pauses wait for crystal clicks.
    /// </summary>
    bool isClickAnimAndFramePaused = false;
    int curFrameIdx = -1;

    /// <summary>
    /// When above -1, Update pauses the real voiceover once its time reaches this value; DoPause
    /// sets it so audio can finish the group's macro range before stopping.
    /// </summary>
    float audioPausefrEndTime = -1f;

    List<Coroutine> SpineAnimationCoList = new List<Coroutine>();

    bool isSpines;
    Coroutine MoveieCameraCoroutine;
    /// <summary>
    /// Per-frame start times, copied from FramesData and then pushed later where frames touch; it
    /// stays null until the first camera run, so RestartCameraIe exits early before then.
    /// </summary>
    float[] taskFrames_start_timestamp;
    /// <summary>
    /// Frames switched by a screenshot cross-fade and an instant jump instead of a tweened move.
    /// </summary>
    bool[] isSpecialTransition;
    /// <summary>
    /// Watchdog silence counters used by CreateSilence to give up after repeated restarts in a
    /// short window.
    /// </summary>
    int silenceRepeatCount;
    float firstStartSilene;
    /// <summary>
    /// Last voiceover word entry matched by SetTextByTime; comparing its endTime stops the same
    /// word from being matched twice.
    /// </summary>
    Task.VoiceoverData ts;
    string megaRegionText;
    string regionTextLast;
    /// <summary>
    /// Index into rtexts of the subtitle chunk currently shown; reset to 0 when the mega frame text
    /// changes.
    /// </summary>
    int findParagIdx;
    /// <summary>
    /// Real time a click-anim pause began; 0 means no pause is being timed. Elapsed time is added
    /// to task.clickAnimTime when the pause ends through RestartCamera or NextSlide.
    /// </summary>
    float startTimeClickAnimPause;
    /// <summary>
    /// Tags of the frame that opened the current mega frame; null after an untagged frame so the
    /// next tagged frame starts a new group.
    /// </summary>
    string[] frameTagLast;
    /// <summary>
    /// Tap timer thresholds in seconds: a tap restarts the timer at afterTapTargetTime, the
    /// navigation bar hides when naviBarHideTime or less remains, and the progress bar may hide at
    /// zero. For example, with 3.5 and 1 the bar hides 2.5 s after a tap.
    /// </summary>
    const float naviBarHideTime = 1f;
    const float startTargetTime = 5f;
    const float afterTapTargetTime = 3.5f;
    bool timerEnable;
    protected bool endPlay;
    RaycastHit hit;
    /// <summary>
    /// Set by NextSlide when the user advances past the last mega frame in click mode; it skips the
    /// one-second hold at the end and enables auto-forward.
    /// </summary>
    bool lastFrameClickable;

    #endregion

    #region Initialization and Destruction

    /// <summary>
    /// Subscribes to the static Spine sequence and Visibility click events; OnDisable removes the
    /// same handlers so a disabled or destroyed script is not called.
    /// </summary>
    void OnEnable()
    {
        SpineAnimControl.OnEndSequence += OnEndSpineAnimSequence;
        Visibility.OnClickVisibility += OnClickVisibility;
    }

    void OnDisable()
    {
        SpineAnimControl.OnEndSequence -= OnEndSpineAnimSequence;
        Visibility.OnClickVisibility -= OnClickVisibility;
    }

    /// <summary>
    /// Pauses play and opens a checkbox dialog with Subtitles and Timeline boxes, prechecked from
    /// the current hide flags. Changes go to OnToggleAnimStoryCheckBox. Three further callbacks
    /// resume play, open the bug report dialog, and destroy the dialog.
    /// </summary>
    public void SettingsDialog()
    {
        if (!DialogM.isShown())
        {
            SetPause(true);
           
            string[] flags = new string[] { "Subtitles", "Timeline" };

            DialogM.CbDialogItem[] items = new DialogM.CbDialogItem[flags.Length];
            for (int i = 0; i < flags.Length; i++)
            {
                items[i].id = flags[i];
                // An empty flag id would get a 1-based fallback label such as "checkbox_2"; every
                // other flag is shown through Localization.
                items[i].text = string.IsNullOrEmpty(flags[i]) ? "checkbox_"+(i+1) : Localization.Translate(flags[i]);
            }
            if (!hideHeaderText)
                items[0].state = true;
            if (!hideTimelineByTimeout)
                items[1].state = true;
            DialogM.CreateCheckBoxDialog(
                transform, 
                items, 
                OnToggleAnimStoryCheckBox, 
                delegate(string name)
                {
                    SetPause(false);
                }, 
                 delegate(string name)
                {
                    // Moves the dialog to z 100 while the bug report dialog is open; closing the
                    // report restores the dialog's z, and sending it destroys the settings dialog.
                    DialogM.SetDialogZPos(100f);
                    BugSelectDialog.CreateObj(task.lesson);
                    BugSelectDialog.Instance.transform.position = new Vector3(0f, 0f, CyvibexController.dialogPosZ);
                    BugSelectDialog.Instance.SubscribeOnClose(delegate ()
                    {
                        DialogM.ResetDialogZPos ();
                    });
                    BugSelectDialog.Instance.SubscribeOnReportSent(delegate ()
                    {
                        DialogM.Destroy ();
                    });
                }, 
                    delegate(string name)
                {
                    DialogM.Destroy();
                }
            );
        }
    }

    /// <summary>
    /// Subtitles drives the progress bar's CC button brightness, which in turn is subscribed to
    /// EnableSubTitles. Timeline stores the inverse of the box into hideTimelineByTimeout and
    /// persists it, so an unchecked box means the timeline auto-hides.
    /// </summary>
    void OnToggleAnimStoryCheckBox(bool isCheck, string flag)
    {
        if (flag == "Subtitles")
        {
            if (animStoryProgress != null)
            {
                animStoryProgress.CCBtnBright = isCheck;
            }
        }
        else if (flag == "Timeline")
        {
            hideTimelineByTimeout = !isCheck;
            Settings.SetFlag("hideTimelineByTimeout", hideTimelineByTimeout);
        }
    }

    /// <summary>
    /// Adds the VoiceOverDummy component that acts as the story's timeline clock; it must exist
    /// before Start, because every later step reads it.
    /// </summary>
    protected override void InitOnAwake()
    {
        base.InitOnAwake();
        voiceOverDummy = gameObject.AddComponent<VoiceOverDummy>();
    }

    /// <summary>
    /// Does nothing when InitCurrentTask yields no animated story. Otherwise the optional
    /// full-screen BoxCollider2D named img_bg makes taps on empty background count as story taps in
    /// Update's 2D raycast.
    /// </summary>
    void Start()
    {
        var task_data = (TaskAnimatedStory)InitCurrentTask();
        if (task_data == null)
        {
            return;
        }

        if (AppConfig.isClickableBgInAnimStory)
        {
            Transform objBackImg = new GameObject("img_bg", typeof(BoxCollider2D)).transform;
            objBackImg.GetComponent<BoxCollider2D>().size = new Vector2(CyvibexController.ScreenWidth, CyvibexController.ScreenHeight);
            objBackImg.SetParent(transform);
            objBackImg.localPosition = Vector3.zero;
        }

        isTouchScreenLogs = true;
        OnStart(task_data);
    }

    protected void OnStart(TaskAnimatedStory tsk)
    {
        // The stored result is read later by RunTask to restore the status and the forward button
        // state.
        task = tsk;
        result = LessonResult.GetTaskResult(task);

        LoadTaskAreas(SetAreas);
    }

    /// <summary>
    /// The "bubble" area becomes the subtitle header and the "work" areas are destroyed.
    /// hiddenHeaderAreaYpos puts the header just above the screen top, and shownHeaderAreaYpos puts
    /// its top edge at the screen top. For example, with ScreenHeight 10, height 2 and padding 0.5,
    /// hidden is 5+1+0.5=6.5 and shown is 5-1=4 for an animated story; non-animated tasks drop it
    /// by a further 1.3 answer heights.
    /// </summary>
    private void SetAreas(Task.Area[] areasData, BoxCollider bkgCollider)
    {
        GameObject header_area = null;
        foreach (Task.Area area in areasData)
        {
            if (area.name == "bubble")
            {
                header_area = area.oArea;
                headerAreaHeight = area.rect.height;
                hiddenHeaderAreaYpos = CyvibexController.ScreenHeight * 0.5f + headerAreaHeight * 0.5f + CyvibexController.padding;
                shownHeaderAreaYpos = CyvibexController.ScreenHeight * 0.5f - headerAreaHeight * 0.5f - (!CurrentTask.isAnimatedStory ? answerAreaHeight * 1.3f : 0f);
                if (!CurrentTask.isAnimatedStory)
                    defaultTitleTextColor = (area.fontColor == default(Color)) ? Color.white : area.fontColor;

            }
            else if (area.name == "work")
            {
                Destroy(area.oArea);
            }
            else if (area.name == "work2")
            {
                Destroy(area.oArea);
            }

        }
        // Without isHeaderArea the header is destroyed and phrTextObj stays null, so every text
        // path below first checks bgHeaderArea.
        if (task.isHeaderArea)
        {
            bgHeaderArea = header_area;
            phrTextObj = titleBubbleScript;
            phrTextObj.TitleTextMesh.color = defaultTitleTextColor;
            phrTextObj.SetTextAligement(TextAnchor.MiddleCenter);
        }
        else
        {
            Destroy(header_area);
        }
        // Stretches the border sprite by 4% vertically and shifts it up; OnDestroyTask resets the
        // scale to 1 and y to 0.
        if (Main.borderSpr != null && CurrentTask.isAnimatedStory)
        {
            Main.borderSpr.transform.localScale = new Vector3(1f, 1.04f, 1f);
            Vector3 lpos = Main.borderSpr.transform.localPosition;
            lpos.y += CyvibexController.padding * PERCENT_WIDTH_TO_MOVE_IN;
            Main.borderSpr.transform.localPosition = lpos;
        }
        InitObjs();
    }



    /// <summary>
    /// Resets the end flag, loads the timeline setting, creates the progress bar when the task has
    /// one, and wires its CC button and seek callbacks. It then requests the textures;
    /// TexturesLoaded continues setup.
    /// </summary>
    protected void InitObjs()
    {
        endPlay = false;
        hideTimelineByTimeout = Settings.HasFlag("hideTimelineByTimeout");
        rectHeaderArea = new Rect(0, 0, 0, 0);

        if (task.isProgressArea)
        {
            animStoryProgress = AnimStoryProgress.CreateInstance(transform, !AppConfig.isSubtitleBtn);
            animStoryProgress.SubscribeOnOnCCBtnUnderline(EnableSubTitles);
            animStoryProgress.isTimeStampPointerIcon = false;
            animStoryProgress.IsDimondsShow = true;
            animStoryProgress.IsStarShow = true;
            animStoryProgress.SubscribeOnProgress(SeekByProgressPct);
        }

        // Spine-backed images leave their path entry null so the texture array stays index-aligned
        // with task.storyImages.
        string[] textures_path = new string[task.storyImages.Length];
        for (int i = 0; i < task.storyImages.Length; i++)
        {
            if(task.storyImages[i].storySpine==null)
                textures_path[i] = task.storyImages[i].imagePath;
        }
        Resources.UnloadUnusedAssets();
        Storage.GetTextures(textures_path, TexturesLoaded);
    }

    /// <summary>
    /// Walks backwards from frame idx while each earlier frame's second or third tag equals this
    /// frame's first tag, and returns the start timestamp of the earliest such frame, or -1 if the
    /// frame just before doesn't link. Example: tags ["X","B"], ["A","B"], ["B"] at frames 3, 4, 5
    /// with frame 2 tagged ["A"] gives frame 3's start for idx 5. Frame idx must have tags.
    /// </summary>
    float GetStartAudioTime(int idx)
    {
        float timestamp = -1;
        for (int i = 0; i < task.FramesData.Length; i++)
        {
            int idxPrev = idx - (i+1);
            if (idxPrev < 0 || !(
                task.FramesData[idxPrev].frTags != null
                && task.FramesData[idxPrev].frTags.Length > 1
                && (task.FramesData[idx].frTags[0] == task.FramesData[idxPrev].frTags[1]
                || (task.FramesData[idxPrev].frTags.Length > 2
                && task.FramesData[idx].frTags[0] == task.FramesData[idxPrev].frTags[2]))
               )
            )
                break;
            timestamp = task.FramesData[idxPrev].start_timestamp;
        }
        return timestamp;
    }

    /// <summary>
    /// Forward counterpart of GetStartAudioTime: it follows frames whose second tag equals frame
    /// idx's first tag and returns the end timestamp of the last one in the run, or -1 when the
    /// next frame doesn't link.
    /// </summary>
    float GetEndAudioTime(int idx)
    {
        float timestamp = -1;
        for (int i = 0; i < task.FramesData.Length; i++)
        {
            int idxNext = idx + (i+1);
            if (idxNext > task.FramesData.Length-1 ||
                !(
                    task.FramesData[idxNext].frTags?.Length > 1 &&
                    task.FramesData[idx].frTags[0] == task.FramesData[idxNext].frTags?[1]
                )
            )
                break;
            timestamp = task.FramesData[idxNext].end_timestamp;
        }
        return timestamp;
    }

    /// <summary>
    /// Only acts when a header exists. It counts presses on the task, slides the header in or out
    /// over 0.2 s, and restarts the tap timer at 3.5 s so the controls stay up briefly.
    /// </summary>
    protected void EnableSubTitles(bool value)
    {
        if (bgHeaderArea != null)
        {
            task.ccBtnPushCount++;
            bgHeaderArea.transform.DOLocalMoveY(value ? shownHeaderAreaYpos : hiddenHeaderAreaYpos, 0.2f);
            targetTime = afterTapTargetTime;
            timerEnable = true;
             hideHeaderText = !value;
        }
    }

    /// <summary>
    /// Builds the BackGrdObj container at z 30, which the camera later moves and scales, and
    /// creates one child per story image. Image rectangles use a top-left origin inside bg_size and
    /// are converted to centred local positions. It then finds the frame data, gathers spines and
    /// either loads skeletons or goes straight to PreSetTask.
    /// </summary>
    private void TexturesLoaded(Texture2D[] textures)
    {
        taskBgImageObj = new GameObject("BackGrdObj").transform;
        taskBgImageObj.parent = transform;
        task.bg_position.z = 30.0f;
        taskBgImageObj.localPosition = task.bg_position;

        string[] image_names = new string[textures.Length];
        for (int i = 0; i < textures.Length; i++)
        {
            image_names[i] = "image_"+i;
        }

        GameObject atlas_prefab = null;
        if (atlasMode)
        {
            atlas_prefab = SpriteCollectionUtils.CreateCollection(textures, image_names, false, true);
            if (atlas_prefab == null)
                return;
            SpriteCollectionUtils.SetCreatedCollection(gameObject);
        }

        images = new GameObject[task.storyImages.Length];
        for (int i = 0; i < images.Length; i++)
        {
            Vector2 size = task.storyImages[i].size;
            Vector3 pos = task.storyImages[i].position;

            if (atlasMode)
            {
                images[i] = UnityEngine.Object.Instantiate(atlas_prefab);
                images[i].GetComponent<tk2dSprite>().SetSprite(i);
                Vector3 spr_size = images[i].GetComponent<BoxCollider>().size;
                // Atlas sprites are scaled uniformly by the width ratio, so the target height is
                // not enforced separately.
                float scale = size.x / spr_size.x;
                images[i].GetComponent<tk2dSprite>().scale = scale * Vector2.one;
                images[i].GetComponent<BoxCollider2D>().size = size;
            }
            else
            {
                images[i] = TaskUtils.CreateSpriteQuad(textures[i], new Vector2(size.x, size.y), null, "");
                images[i].AddComponent<BoxCollider2D>().size = new Vector2(size.x, size.y);
            }

            images[i].transform.SetParent(taskBgImageObj.transform);
            images[i].name = "img_" + i;
            // Example: bg_size (1000,800), image at (100,50) sized (200,100). The centre is
            // (200,100), giving local position (-500+200, 400-100) = (-300,300), with z set to
            // half the image's z, negated.
            float x = (pos.x + (size.x / 2.0f));
            float y = (pos.y + (size.y / 2.0f));
            Vector3 lpos = new Vector3((task.bg_size.x/2.0f) * -1 + x, task.bg_size.y/2.0f - y, pos.z * -0.5f);
            images[i].transform.localPosition = lpos;
            if (task.storyImages[i].storySpine != null)
            {
                task.storyImages[i].storySpine.idImage = i;
                lstSpines.Add(task.storyImages[i].storySpine);
            }

            if (!string.IsNullOrEmpty(task.storyImages[i].textContent))
            {
                // A texture at most 1 px wide is a placeholder, so its renderer is removed and
                // only the text shows.
                if (textures[i].width <= 1)
                    Destroy(images[i].GetComponent<Renderer>());
                if (!task.storyImages[i].textInput)
                {
                    // A text field is created only for non-input items whose data is empty or
                    // contains '*'; the collider then follows isClickable.
                    if (string.IsNullOrEmpty(task.storyImages[i].data) || task.storyImages[i].data.IndexOf('*') > -1)
                    {
                        images[i].GetComponent<BoxCollider2D>().enabled = task.storyImages[i].isClickable;
                        if (task.storyImages[i].isVisible)
                        {
                            ISunText phraseText = UTextCreate.CreateUiTextGO(images[i], "TextField", true);
                            phraseText.color = task.storyImages[i].textColorHex.HexToColor();
                            phraseText.alignment = TextAnchor.MiddleCenter;
                            phraseText.rectTransform.localPosition = new Vector3(0f, 0f, -1f);

                            string str = task.storyImages[i].textContent;

                            phraseText.Visible = !string.IsNullOrEmpty(str);

                            phraseText.FontSize(45f, 5f);
                            phraseText.TextContainerSize = size;
                            phraseText.text = str;
                        }
                    }
                }
            }

            if (task.storyImages[i].objVisibilites != null)
            {
                images[i].AddComponent<Visibility>().storyItemIdx = i;
            }
            // Clickable items not bound to a Spine bounding box get a Visibility component, enable
            // the click pause mode, and have their collider forced on.
            if (task.storyImages[i].bboxSpineId == -1 && task.storyImages[i].isClickable)
            {
                images[i].AddComponent<Visibility>().storyItemIdx = i;
                isClickAnimAndFramePaused = true;
                images[i].GetComponent<BoxCollider2D>().enabled = true;
            }
        }

        for (int idxHlst = 0; idxHlst < megaFramesData.Count; idxHlst++)
        {
            if (megaFramesData[idxHlst].pauseAtEnd)
            {
                pauseRegionsLst.Add(idxHlst);
            }
        }

        if (atlasMode) Destroy(atlas_prefab);

        // A story with no frames cannot run, so the forward timer is cleared and the task quits
        // before any spine loading.
        if (task.FramesData == null || task.FramesData.Length == 0)
        {
            Debug.LogWarning("No taskFramesData!, quiting");
            frwButtonTScript.SetCircleTimer(-1, false, CyvibexController.ButtonTypes.NoIcon);
            Quit("No taskFramesData!");
            return;
        }

        // When no story image carries a spine, spines are taken from task objects of type "spine";
        // a non-numeric id parses to 0.
        if (task.taskObjects != null)
        {
            if (lstSpines.Count == 0)
            {
                for (int i = 0; i < task.taskObjects.Length; i++)
                {
                    if (task.taskObjects[i].type == "spine")
                    {
                        prSpine spin;
                        TEventObjectSpine e = (TEventObjectSpine)task.taskObjects[i];
                        spin = new prSpine();
                        spin.jsonPath = e.jsonPath;
                        spin.referenceHeight = e.referenceHeight;
                        spin.texturePaths = e.texturePaths;
                        spin.animationNames = e.animationNames;
                        spin.dataPath = e.dataPath;
                        int ident;
                        int.TryParse(e.id, out ident);
                        spin.id = ident;
                        lstSpines.Add(spin);
                    }
                }
            }
        }

        // spineRefSize is the pixel size of the last texture, or 1×1 when that entry is null;
        // SetSpineGO continues once the skeletons load.
        if (lstSpines != null && lstSpines.Count > 0 && textures != null)
        {
            spineTask = gameObject.AddComponent<SpineTask>();
            spineTask.taskStoryImages = task.storyImages;
            Vector2 spineRefSize = textures[textures.Length - 1] == null ? new Vector2(1f, 1f) : new Vector2(textures[textures.Length - 1].width, textures[textures.Length - 1].height);
            spineTask.LoadSpineSkeletons(lstSpines.ToArray(), task.animGroups, task.animBindings, spineRefSize, SetSpineGO);
        }
        else
        {
            PreSetTask();
        }
    }

    /// <summary>
    /// Places each loaded skeleton. A skeleton bound to an image becomes that image's child, and
    /// the image's sprite, renderer, mesh and 3D collider are removed so the skeleton replaces the
    /// picture. Unbound skeletons go under the background at z -10. Both are offset by minus
    /// canvasCentre so the Spine canvas centre sits on the parent's origin.
    /// </summary>
    void SetSpineGO(GameObject[] oSkeletons, SpineLoader.cSkeleton[] skeletons)
    {
        if (oSkeletons == null)
        {
            Debug.LogError("Spine Skeleton is null");
            Quit("Spine Skeleton is null");
            return;
        }

        skeletonObjs = oSkeletons;
        if (skeletonObjs != null && skeletonObjs.Length > 0)
        {
            for (int i = 0; i < skeletonObjs.Length; i++)
            {
                if (skeletonObjs[i] != null)
                {
                    if (lstSpines[i].idImage > -1)
                    {
                        skeletonObjs[i].transform.parent = images[lstSpines[i].idImage].transform;
                        if (atlasMode)
                        {
                            tk2dBaseSprite spr = images[lstSpines[i].idImage].GetComponent<tk2dBaseSprite>();
                            if (spr != null)
                                spr.SmartDestroy();
                        }
                        Renderer mr = images[lstSpines[i].idImage].GetComponent<Renderer>();
                        if (mr != null)
                            mr.SmartDestroy();
                        MeshFilter mf = images[lstSpines[i].idImage].GetComponent<MeshFilter>();
                        if (mf != null)
                            mf.SmartDestroy();
                        BoxCollider bc = images[lstSpines[i].idImage].GetComponent<BoxCollider>();
                        if (bc != null)
                            bc.SmartDestroy();
                        Vector2 cc = skeletonObjs[i].GetComponent<SpineAnimControl>().canvasCentre;
                        skeletonObjs[i].transform.localPosition = new Vector3(-cc.x, -cc.y, 0f);
                    }
                    else
                    {
                        skeletonObjs[i].transform.SetParent(taskBgImageObj.transform);

                        Vector2 cc = skeletonObjs[i].GetComponent<SpineAnimControl>().canvasCentre;
                        skeletonObjs[i].transform.localPosition = new Vector3(-cc.x, -cc.y, -10.0f);
                    }
                    CrystalScrt[] crystals = skeletonObjs[i].GetComponentsInChildren<CrystalScrt>();
                    if (crystals != null)
                    {
                        foreach (CrystalScrt c in crystals)
                        {
                            // Dividing by the skeleton scale keeps crystals at their designed size
                            // after the skeleton is scaled; defaultScale keeps that value for
                            // SetVisibleAllCrystals.
                            c.transform.localScale = Vector3.one / skeletons[i].scale;
                            c.defaultScale = c.transform.localScale.x;
                            c.CrystalScore = 10;
                            c.SubscribeOnCristalClick(OnClickScCrystal);
                        }
                    }
                }
            }
        }
        isSpines = true;

        // find and add Visibility component to image with bbox name
        for (int i = 0; i < images.Length; i++)
        {
            // For each image that names a bounding box, find the slot of that name under the first
            // child of the image whose spine id matches. The slot gets a Visibility component
            // pointing back to image i, so clicks on the animated part act as clicks on the item.
            // Image i's own collider and particles are disabled.
            if (!string.IsNullOrEmpty(task.storyImages[i].bboxName))
            {
                for (int j = 0; j < images.Length; j++)
                {
                    if (task.storyImages[j].storySpine != null && task.storyImages[i].bboxSpineId == task.storyImages[j].storySpine.id)
                    {
                        Transform slotObj = images[j].transform.GetChild(0).Find(task.storyImages[i].bboxName);
                        if (slotObj != null)
                        {
                            slotObj.gameObject.AddComponent<Visibility>().storyItemIdx = i;

                            GameObject obje = images[i];
                            BoxCollider2D col = obje.GetComponent<BoxCollider2D>();
                            if (col != null) col.enabled = false;
                            ParticleSystem ps = obje.GetComponentInChildren<ParticleSystem>();
                            if (ps != null) ps.Stop();
                        }
                        else
                        {
                            Dbg.LogDevWarning("No slot name found matching baunding box name, when creating bb they match in Spine!", "slotName != bb name", "SetSpineGO", true);
                        }
                    }
                }
            }
        }

        PreSetTask();
    }

    /// <summary>
    /// Merges frames into mega frames. An untagged frame forms its own group. Consecutive frames
    /// sharing a first tag form one group: the first copies all start and end fields, later ones
    /// extend the end fields and append their phraseText after a space. A group closes on the last
    /// frame or when the next frame's first tag differs. Example: first tags A, A, B, with frame 3
    /// untagged, give groups of frames 0-1, 2 and 3.
    /// </summary>
    void CreateMegaFrames()
    {
        GetFramesWithClickAnim();
        storyFrame megaFrame = null;
        for (int j = 0; j < task.FramesData.Length; j++)
        {
            bool isAddFrame = false;
            bool isSetAddFrame = false;
            bool isLastFrame = j == (task.FramesData.Length - 1);
            // The untagged case also clears frameTagLast, so a later frame with the same tag as
            // before starts a new group.
            if (task.FramesData[j].frTags == null || task.FramesData[j].frTags.Length == 0)
            {
                megaFrame = task.FramesData[j];
                megaFrame.startFrIdx = megaFrame.endFrIdx = j;
                if (framesWithClickAmim.Contains(j))
                {
                    task.FramesData[j].pauseAtEnd = true;
                }
                isAddFrame = true;
                frameTagLast = null;
            }
            else
            {
                // A next frame without tags yields null for its first tag, which differs from any
                // tag and so closes the group.
                var isEnd = isLastFrame || task.FramesData[j].frTags[0] != task.FramesData[j + 1].frTags?[0];
                if (task.FramesData[j].frTags[0] != frameTagLast?[0])
                {
                    frameTagLast = task.FramesData[j].frTags;
                    megaFrame = new storyFrame();
                    megaFrame.startFrIdx = j;
                    megaFrame.start_position = task.FramesData[j].start_position;
                    megaFrame.start_timestamp = task.FramesData[j].start_timestamp;
                    megaFrame.start_size = task.FramesData[j].start_size;
                    megaFrame.phraseText = task.FramesData[j].phraseText;
                    megaFrame.end_position = task.FramesData[j].end_position;
                    megaFrame.end_timestamp = task.FramesData[j].end_timestamp;
                    megaFrame.end_size = task.FramesData[j].end_size;
                    megaFrame.highlight_ts = task.FramesData[j].highlight_ts;
                    megaFrame.frTags = task.FramesData[j].frTags;
                    megaFrame.macroStartAudioTime = GetStartAudioTime(j);
                    if (isEnd)
                    {
                        megaFrame.endFrIdx = j;
                        isAddFrame = isSetAddFrame = true;
                        // Only a group's closing frame may keep pauseAtEnd; a click-anim pause is
                        // not put on the task's final frame.
                        if (framesWithClickAmim.Contains(j) && !isLastFrame)
                        {
                            task.FramesData[j].pauseAtEnd = true;
                        }
                    } else
                    {
                        task.FramesData[j].pauseAtEnd = false;
                    }
                }
                else
                {
                    if (megaFrame != null)
                    {
                        if (isEnd)
                        {
                            megaFrame.end_position = task.FramesData[j].end_position;
                            megaFrame.end_timestamp = task.FramesData[j].end_timestamp;
                            megaFrame.end_size = task.FramesData[j].end_size;
                            megaFrame.endFrIdx = j;
                            megaFrame.phraseText = megaFrame.phraseText + " " + task.FramesData[j].phraseText;
                            isAddFrame = isSetAddFrame = true;
                            if (framesWithClickAmim.Contains(j))
                            {
                                task.FramesData[j].pauseAtEnd = true;
                            }
                        } else
                        {
                            megaFrame.phraseText = megaFrame.phraseText + " " + task.FramesData[j].phraseText;
                            task.FramesData[j].pauseAtEnd = false;
                        }
                    }
                }

                // Copying the flag on every step means the group ends up with its closing frame's
                // value.
                if (megaFrame != null)
                    megaFrame.pauseAtEnd = task.FramesData[j].pauseAtEnd;
                if (isSetAddFrame)
                {
                    // macroEndAudioTime is -1 unless later frames link back through their second
                    // tag.
                    megaFrame.macroEndAudioTime = GetEndAudioTime(j);
                }
            }

            if (isAddFrame)
            {
                megaFramesData.Add(megaFrame);
            }
        }
        // Maps each click-anim frame to its mega frame, keeping each mega frame once.
        for (int i = 0; i < framesWithClickAmim.Count; i++)
        {
            int idxMegaFr = GetMegaFrameIdxByFrIdx(framesWithClickAmim[i]);
            if (!megaFramesWithClickAmim.Contains(idxMegaFr))
                megaFramesWithClickAmim.Add(idxMegaFr);
        }
    }

    /// <summary>
    /// Resets the click statistics, builds the mega frames, and records every mega frame that
    /// pauses at its end in pauseRegionsLst. It then runs the CreateExObjs hook and SetTask. Click
    /// mode keeps the navigation panel shown and raises the progress bar.
    /// </summary>
    private void PreSetTask()
    {
        isShowTextByTime = task.voiceoverTsDatas != null;
        task.clickAnimTime = 0f;
        task.clickablePoints = 0;
        task.clickedPointsCount = 0;
        task.clicksTotalCount = 0;

        CreateMegaFrames();

        for (int idxHlst = 0; idxHlst < megaFramesData.Count; idxHlst++)
        {
            if (megaFramesData[idxHlst].pauseAtEnd && !pauseRegionsLst.Contains(idxHlst))
            {
                pauseRegionsLst.Add(idxHlst);
            }
        }

        if (isClickAnimAndFramePaused)
        {
            task.isShowNaviPanelAlways = true;
            if (animStoryProgress != null)
            {
                animStoryProgress.Show(AnimStoryProgress.ShowMode.up);
            }
        }

        CreateExObjs();
        SetTask();
    }

    /// <summary>
    /// Hook for subclasses to add objects after the mega frames exist and before SetTask.
    /// </summary>
    protected virtual void CreateExObjs()
    {

    }

    /// <summary>
    /// Starts playback once. It hides the navigation bar unless it must stay, restores the status
    /// from the saved result, and sets the forward button's circle timer. A story already Done
    /// outside movie mode gets its done handling right away. It then starts the camera coroutine,
    /// arms the tap timer and saves this task as the last one.
    /// </summary>
    public override void RunTask(bool isNavigationEnable = true)
    {
        if (isTaskRun()) return;

        if (!task.isShowNaviPanelAlways)
        {
            CyvibexController._NavigationBar.SetVisible(false);
        }
        bool isNavChangeVis = false;
        CyvibexController._NavigationBar.SetTaskMode();
        if (result != null)
        {
            currStatus = result.status;
            // A story already fully viewed gets a zero timer when the forward button is not locked
            // by configuration; click mode uses 2 s.
            if (result.status >= TaskResult.Status.FullyViewed && !AppConfig.DisableFwdBtnUntilDoneSlideShow)
            {
                frwButtonTScript.SetCircleTimer(0, false, CyvibexController.ButtonTypes.NoIcon);
            }
            else if (isClickAnimAndFramePaused)
            {
                frwButtonTScript.SetCircleTimer(2, false, CyvibexController.ButtonTypes.NoIcon);
            }

            if (result.status == TaskResult.Status.Done && !CyvibexController.IsMovieMode)
            {
                isNavChangeVis = true;
                RunAnimOnStart();
                frwButtonTScript.SetCircleTimer(0, false, CyvibexController.ButtonTypes.NoIcon);
                if (task.isAnimatedStory)
                {
                    isShowDonePanelOnDone = false;
                    NotifyOnNewAnswerGiven(true, true);
                }
                if (isShowDonePanelOnDone && !CyvibexController.IsMovieMode)
                {
                    ShowDonePanel(false, false, false);
                }
            }
        }

        if (CurrentTask.belongsToGroupId > -1 && !task.isShowNaviPanelAlways)
        {
             CyvibexController._NavigationBar.SetVisible(false);
        }
        else if (isNavChangeVis && !CyvibexController.IsMovieMode)
        {
            CyvibexController._NavigationBar.SetVisible(true);
        }
        // Stories that jump to another task or play as a preroll do not bring back the navigation
        // bar and progress bar at the end.
        if (CurrentTask.gotoTaskId > -1 || CurrentTask.flow == Task.Flow.Preroll)
        {
            isNavigationBarShowOnEnd = false;
        }

        OnRunTask();

        // For an unfinished story the forward timer covers the whole story, or two thirds of it
        // when not locked; click mode uses 2 s. Example: last frame ending at 30 s gives 30 or 20.
        // Pre- and post-rolls are marked viewed when the timer ends.
        if (CurrStatus < TaskResult.Status.FullyViewed)
        {
            if (AppConfig.DisableFwdBtnUntilDoneSlideShow)
            {
                var waitTimerFwBtnInit = isClickAnimAndFramePaused ? 2 : (int)task.FramesData[task.FramesData.Length - 1].end_timestamp;
                frwButtonTScript.SetCircleTimer(waitTimerFwBtnInit, false, CyvibexController.ButtonTypes.NoIcon);
            }
            else
            {
                var waitTimerFwBtnInit = isClickAnimAndFramePaused ? 2 :
                (int)(task.FramesData[task.FramesData.Length - 1].end_timestamp / 1.5f);
                frwButtonTScript.SetCircleTimer(waitTimerFwBtnInit, false, CyvibexController.ButtonTypes.NoIcon).OnEndTimer(delegate ()
                {
                    if (CurrentTask.flow == Task.Flow.Preroll || CurrentTask.flow == Task.Flow.Postroll)
                    {
                        SetViewed();
                    }
                });
            }
        }

        MoveieCameraCoroutine = StartCoroutine(Start_MovieCamera());
        _loaded = true;
        timerEnable = true;
        SaveLastTaskId();
        BackController.isBackPrevent = false;
    }

    protected virtual void OnRunTask()
    {

    }

    /// <summary>
    /// Returns the camera scale for frame idx's start or end rectangle and, through lpos, the
    /// container position that centres that rectangle on screen. The scale is the smaller
    /// screen/size ratio, so the whole rectangle fits.
    /// </summary>
    protected float GetBgImageScaleAndPos(out Vector3 lpos, int idx, bool isStart)
    {
        Vector2 pos = (!isStart) ? task.FramesData[idx].end_position : task.FramesData[idx].start_position;
        Vector2 size = isStart ? task.FramesData[idx].start_size : task.FramesData[idx].end_size;
        
        // Example: screen 16×9 and rect 800×600 give ratios 0.01125 and 0.02, so the scale is
        // 0.01125.
        float st_Scale = (CyvibexController.ScreenHeight / size.y < CyvibexController.ScreenWidth / size.x) ? (CyvibexController.ScreenHeight / size.y) : (CyvibexController.ScreenWidth / size.x);
        st_Scale = Mathf.Abs(st_Scale);
        
        float x = (pos.x + (size.x / 2.0f));
        float y = (pos.y + (size.y / 2.0f));
        Vector3 start_centreUnitBG = new Vector3((task.bg_size.x / 2.0f) * -1 + x, (task.bg_size.y / 2.0f) - y, -5f);

        // Example continued: rect at (100,100) in a 1600×1200 background has centre (-300,200) in
        // centred units. Negating and scaling gives (3.375, -2.25, -5), which moves that point to
        // the origin.
        Vector3 lpos1 = new Vector3(start_centreUnitBG.x * -1f, start_centreUnitBG.y * -1f, -5f);
        lpos1.x *= st_Scale;
        lpos1.y *= st_Scale;
        lpos = lpos1;
        return st_Scale;
    }

    /// <summary>
    /// Replaces the voiceover source with a new streaming source holding a mono 44.1 kHz clip
    /// created without sample data. Its length is task.silenceDuration when that is set and at
    /// least duration, else duration plus 3 s; duration 20 gives 23 s, or 1,014,300 samples.
    /// Returns false and quits on the fourth call within 5 s of the first counted call, so the
    /// watchdog cannot restart forever.
    /// </summary>
    bool CreateSilence(float duration)
    {
        if (CyvibexController.voiceOverAudio.audioSource != null)
            CyvibexController.voiceOverAudio.audioSource.Destroy();

        CyvibexController.voiceOverAudio.audioSource = new StreamingAudioSourceInterop(null, CyvibexController.soundControl.gameObject, false);

        float shift = (task.silenceDuration > 0 && task.silenceDuration >= duration) ? task.silenceDuration : duration + 3f;
        int frequency = 44100;
        AudioClip myClip = AudioClip.Create("SunSilence", (int)(frequency * shift), 1, frequency, false);
        CyvibexController.voiceOverAudio.audioSource.clip = myClip;

        Dbg.Log("CreateSilence voiceover duration = " + CyvibexController.voiceOverAudio.audioSource.duration, Color.white);
        if (silenceRepeatCount == 0)
            firstStartSilene = Time.realtimeSinceStartup;

        if (Time.realtimeSinceStartup - firstStartSilene < 5f) silenceRepeatCount++;
        else silenceRepeatCount = 0;

        if (silenceRepeatCount > 3)
        {
            Quit("silenceRepeatCount > 3");
            return false;
        }
        return true;
    }

    #endregion

    #region SectBugFix

    /// <summary>
    /// Progress callback: values outside 0..100 are ignored and the rest are passed to Seek as a
    /// fraction.
    /// </summary>
    private void SeekByProgressPct(float pct, int idx, bool isDrag)
    {
        if (pct >= 0f && pct <= 100f)
        {
            Seek(pct / 100f, idx, isDrag);
        }
    }

    /// <summary>
    /// With a running timeline, starts the clock if idle, converts the fraction to timeline seconds
    /// and restarts the camera at the mega frame there; for example 0.5 of 40 s looks up 20 s.
    /// Without a usable timeline only the button index matters, and any index of 0 or more turns on
    /// auto play.
    /// </summary>
    private void Seek(float seek, int idx, bool isDrag)
    {
        int idxButton = -1;
        if (voiceOverDummy.IsEnable && !float.IsNaN(voiceOverDummy.duration))
        {
            if (!voiceOverDummy.IsPlaying && !voiceOverDummy.IsPausing)
            {
                voiceOverDummy.PlayAudio();
            }
            float time = Mathf.Clamp01(seek) * voiceOverDummy.duration;
            int megaFrameIdx = GetMegaFrameIndexByTime(time, isDrag);
            if (megaFrameIdx > -1)
            {
                RestartCamera(megaFrameIdx);
            }
        }
        else
        {
            idxButton = idx;
        }
        if (idxButton > -1)
        {
            isAutoPlayEnabled = true;
        }
    }

    /// <summary>
    /// Percentage = time / (duration / 100); 12 s of 48 s gives 25. Skipped until the clock has
    /// moved past 0 or when the duration is NaN.
    /// </summary>
    void SetProgress()
    {
        if (animStoryProgress != null)
        {
            if (voiceOverDummy.IsEnable && voiceOverDummy.time > 0f && !float.IsNaN(voiceOverDummy.duration))
            {
                float pct = voiceOverDummy.time / (voiceOverDummy.duration / 100f);
                animStoryProgress.SetProgress(pct);
            }
        }
    }

    /// <summary>
    /// Real times of the last restart and last accepted seek, used to throttle seeks in
    /// GetMegaFrameIndexByTime.
    /// </summary>
    float startRestartTime;
    float startTapTime;

    /// <summary>
    /// Returns the mega frame at a progress-relative time, or -1 to ignore the seek. Seeks are
    /// ignored while a restart is running, within 0.2 s of the previous accepted tap, or when they
    /// repeat the last target while dragging or within 0.8 s of the last restart.
    /// </summary>
    private int GetMegaFrameIndexByTime(float time, bool isDrag)
    {
        if (RestartCameraCo != null)
            return -1;
        if (Time.realtimeSinceStartup - startTapTime < 0.2f)
            return -1;
        else
            startTapTime = Time.realtimeSinceStartup;
        // Progress times start at 0, while frame timestamps start at the first frame's adjusted
        // start, so the offset is added back.
        time += taskFrames_start_timestamp[0];
        for (int i = 0; i < megaFramesData.Count; i++)
        {
            if (time >= megaFramesData[i].start_timestamp && time < megaFramesData[i].end_timestamp)
            {
                if (i == lastMegaFrameIdx && (isDrag || (Time.realtimeSinceStartup - startRestartTime) <= 0.8f))
                    break;
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Adds the time of any running click-anim pause to task.clickAnimTime before jumping, records
    /// the target and the restart time, and runs the restart coroutine.
    /// </summary>
    private void RestartCamera(int megaFrameIdx)
    {
        if (isClickAnimAndFramePaused && curMegaFrameIdx > -1 && 
            megaFramesWithClickAmim.Contains(curMegaFrameIdx) && startTimeClickAnimPause > 0)
        {
            task.clickAnimTime += Time.realtimeSinceStartup - startTimeClickAnimPause;
            startTimeClickAnimPause = 0;
        }
        lastMegaFrameIdx = megaFrameIdx;
        startRestartTime = Time.realtimeSinceStartup;
        RestartCameraCo = StartCoroutine(RestartCameraIe(megaFrameIdx));
    }

    /// <summary>
    /// Non-null while a restart is running; GetMegaFrameIndexByTime refuses seeks until it clears
    /// one frame after the new camera coroutine starts.
    /// </summary>
    Coroutine RestartCameraCo;
    /// <summary>
    /// Cross-fades from a screenshot, stops crystals, pauses, subtitle polling, Spine coroutines,
    /// the clock and the camera tween, and then starts Start_MovieCamera at the target. It exits at
    /// once when no camera run has built the frame start table.
    /// </summary>
    IEnumerator RestartCameraIe(int megaFrameIdx)
    {
        if (taskFrames_start_timestamp == null)
        {
            yield break;
        }
        
        yield return StartCoroutine(DoScreenShot(0.7f));

        watchDogTime = -1f;
        audioPausefrEndTime = -1;

        // hide all points
        SetVisibleAllCrystals(false);
        StopForwardNextTask();

        StopAllPauses();

        if (IeRunPausesCo != null)
        {
            StopCoroutine(IeRunPausesCo);
            IeRunPausesCo = null;
        }

        if (ShowTextByTimeCo != null)
        {
            StopCoroutine(ShowTextByTimeCo);
            ShowTextByTimeCo = null;
        }

        
        StopSpineAnimationCoList();

        if (voiceOverDummy.IsEnable)
        {
            voiceOverDummy.Stop();
        }

        StopMovingCamera();

        taskBgImageObj.DOKill();

        seekMegaFrameIdx = megaFrameIdx;

        // Index 0 or an out-of-range index starts from the first frame's adjusted start instead of
        // the group's start.
        float start = seekMegaFrameIdx > 0 && seekMegaFrameIdx < megaFramesData.Count ? megaFramesData[seekMegaFrameIdx].start_timestamp : taskFrames_start_timestamp[0];
        // restart audio
        if (voiceOverDummy.IsEnable && !CyvibexController.isWebGl)
        {
            voiceOverDummy.time = start;
        }

        // When the group's audio begins in an earlier linked frame, the start time passed on, used
        // for the real audio, moves back to that point.
        if (isTimelineNotAudio && CyvibexController.voiceOverAudio.audioSource != null
            && seekMegaFrameIdx > 0 && megaFramesData[seekMegaFrameIdx].macroStartAudioTime > -1)
        {
            start = megaFramesData[seekMegaFrameIdx].macroStartAudioTime;
        }
        MoveieCameraCoroutine = StartCoroutine(Start_MovieCamera(true, start));
        yield return null;
        RestartCameraCo = null;
    }

    /// <summary>
    /// Stops the camera coroutine and clears the handle, so a new run cannot overlap with the old
    /// one.
    /// </summary>
    void StopMovingCamera()
    {
        if (MoveieCameraCoroutine != null)
        {
            StopCoroutine(MoveieCameraCoroutine);
            MoveieCameraCoroutine = null;
        }
    }

    /// <summary>
    /// Linear search for the mega frame whose inclusive frame range holds frIdx; -1 when none does.
    /// </summary>
    int GetMegaFrameIdxByFrIdx(int frIdx)
    {
        for (int i = 0; i < megaFramesData.Count; i++)
        {
            if (frIdx >= megaFramesData[i].startFrIdx && frIdx <= megaFramesData[i].endFrIdx)
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Runs only once, because the list is kept. For each frame it checks every crystal on every
    /// skeleton. A crystal whose scaled world position lies within 0.8 screen widths of the frame's
    /// end-view centre marks that frame and stops the scan of that skeleton. Crystals flagged
    /// isClickAnim turn on click mode and are counted as clickable points only during frame 0's
    /// pass.
    /// </summary>
    void GetFramesWithClickAnim()
    {
        if (framesWithClickAmim.Count > 0)
            return;

        for (int i = 0; i < task.FramesData.Length; i++)
        {
            for (int j = 0; skeletonObjs != null && j < skeletonObjs.Length; j++)
            {
                if (skeletonObjs[j] != null)
                {
                    CrystalScrt[] crystals = skeletonObjs[j].GetComponentsInChildren<CrystalScrt>();
                    if (crystals != null && crystals.Length > 0)
                    {
                        for (int k = 0; k < crystals.Length; k++)
                        {
                            float st_Scale;
                            Vector3 start_centreUnitBG;
                            st_Scale = GetBgImageScaleAndPos(out start_centreUnitBG, i, false);
                            // Negating the returned container position gives the rectangle centre
                            // in scaled units, the same space as the scaled crystal position.
                            start_centreUnitBG.x *= -1;
                            start_centreUnitBG.y *= -1;

                            if (crystals[k].isClickAnim)
                            {
                                isTimelineNotAudio = true;
                                isClickAnimAndFramePaused = true;
                                if (i == 0)
                                {
                                    task.clickablePoints++;
                                }
                            }

                            Vector2 pos = (Vector2)crystals[k].transform.position;
                            // scale pos of crystals adjust it to frame position
                            pos.x *= st_Scale;
                            pos.y *= st_Scale;

                            if (Vector2.Distance(start_centreUnitBG, pos) < CyvibexController.ScreenWidth * 0.8f)
                            {
                                if (!framesWithClickAmim.Contains(i))
                                    framesWithClickAmim.Add(i);
                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the text of the first mega frame whose inclusive time range holds time, caching it
    /// per group. A time in a gap between groups returns the previous text.
    /// </summary>
    string GetMegaFrameText(float time)
    {
        for (int i = 0; i < megaFramesData.Count; i++)
        {
            if (time >= megaFramesData[i].start_timestamp && time <= megaFramesData[i].end_timestamp)
            {
                if (i != megaRegionIdxLast)
                    megaRegionText = (!string.IsNullOrEmpty(megaFramesData[i].phraseText)) ? megaFramesData[i].phraseText : string.Empty;
                megaRegionIdxLast = i;
                break;
            }
        }
        return megaRegionText;
    }

    /// <summary>
    /// Returns the index of the punctuation mark or newline closest to midIdx, keeping the earlier
    /// one on ties, or -1 if none. Example: "ab\ncd\nef" with midIdx 4 returns 5.
    /// </summary>
    int FindFirstPunct(string text, int midIdx)
    {
        char[] ca = TextUtils.punctuationMarks;
        ca = ca.Concat( new char[] { '\n' }).ToArray();
        string breakAndPunctuationMarks = new string(ca);

        int returnIdx = text.Length;
        int minDist = int.MaxValue;
        for (int i = 0; i < text.Length; i++)
        {
            int ptsIdx = breakAndPunctuationMarks.IndexOf(text[i]);
            if (ptsIdx > -1)
            {
                int idx = Mathf.Abs(i - midIdx);
                if (idx < minDist)
                {
                    minDist = idx;
                    returnIdx = i;
                }
            }
        }
        if (returnIdx != text.Length)
            return returnIdx;
        else
            return -1;
    }

    /// <summary>
    /// Splits the current mega frame text into chunks of about 70 characters, stored in rtexts,
    /// then picks the chunk containing the current voiceover word and fades it in. The split is
    /// redone only when the group text changes.
    /// </summary>
    void SetTextByTime(float time)
    {
        string word;
        string phrase = GetMegaFrameText(time);

        if (string.IsNullOrEmpty(phrase))
            return;

        if (phrase != regionTextLast)
        {
            regionTextLast = phrase;
            bool reinit = false;
            int hideSiseRatio = 35;
            findParagIdx = 0;
            // Up to four passes with size ratios 35, 30, 25 and 20; a pass is retried smaller when
            // it leaves a short remainder.
            for (int reint = 0; reint < 4; reint++)
            {
                rtexts = new List<string>();
                if (reinit)
                    hideSiseRatio -= 5;
                reinit = false;
                int fontSize = hideSiseRatio * 2;
                int leftPadding = (int)(hideSiseRatio * 0.2f);
                int addOnEnd = (int)(hideSiseRatio * 0.5f);
                int endIdx;
                string totalText = phrase;
                int g = 0;
                while (totalText.Length > fontSize && g++ < phrase.Length)
                {
                    // With ratio 35 the threshold is 70 characters and the break is searched in
                    // characters 63..86, preferring the punctuation mark nearest 75. Without one,
                    // the first space at or after 70 is used. The break character itself is
                    // dropped.
                    int si = fontSize - leftPadding;
                    int endIdxLst = fontSize + addOnEnd;
                    int endIdx2 = (endIdxLst < totalText.Length ? endIdxLst : totalText.Length - 1) - si;
                    string maxCutText = totalText.Substring(si, endIdx2);
                    int idxBFound = FindFirstPunct(maxCutText, endIdx2 / 2);
                    if (idxBFound > -1)
                        idxBFound += si;
                    if (idxBFound < 0)
                    {
                        // find space without punctuaction mark
                        idxBFound = totalText.IndexOf(' ', fontSize);
                    }

                    string t_str = idxBFound > 0 ? totalText.Substring(0, idxBFound) : string.Empty;
                    endIdx = idxBFound + 1; // break or other followed char

                    if (endIdx < totalText.Length)
                    {
                        totalText = totalText.Substring(endIdx);
                        // A remainder under 12 characters is joined to the chunk; without a break,
                        // the rest stays as one chunk.
                        if (totalText.Length < 12 || t_str == string.Empty)
                        {
                            t_str += totalText;
                            totalText = string.Empty;
                        }
                        else if (totalText.Length < hideSiseRatio * 0.95f)
                        {
                            // new part len is small reinit more little font size
                            reinit = true;
                        }
                    }
                    if (!string.IsNullOrEmpty(t_str))
                    {
                        rtexts.Add(t_str);
                    }
                }
                if (!string.IsNullOrEmpty(totalText))
                {
                    rtexts.Add(totalText);
                }
                if (!reinit)
                {
                    break;
                }
            }
        }
        if (task.voiceoverTsDatas != null)
        {
            for (int i = 0; i < task.voiceoverTsDatas.Length; i++)
            {
                // Takes the voiceover word whose window contains time, skipping the entry already
                // matched. The word is trimmed, lowercased and its spaces made non-breaking, then
                // searched as a whole word from the current chunk on. The match sets findParagIdx,
                // and a word at the end of its chunk moves on to the next chunk.
                if (time >= task.voiceoverTsDatas[i].startTime && time <= task.voiceoverTsDatas[i].endTime
                    && ts.endTime != task.voiceoverTsDatas[i].endTime)
                {
                    ts = task.voiceoverTsDatas[i];
                    word = ts.word.Trim().Replace(' ', TextUtils.spaceNoBreake).ToLowerInvariant();
                    int prevWordIndex = 0;
                    for (int j = findParagIdx; j < rtexts.Count; j++)
                    {
                        string[] words = rtexts[j].ToLowerInvariant().Split(TextUtils.spaceChars, StringSplitOptions.RemoveEmptyEntries);
                        bool isLast = false;
                        for (int wordIndex = prevWordIndex; wordIndex < words.Length; wordIndex++)
                        {
                            if (new System.Text.RegularExpressions.Regex("(\\W|^)" + word + "(\\W|$)").IsMatch(words[wordIndex]))
                            {
                                isLast = true;
                                prevWordIndex = wordIndex + 1;
                                findParagIdx = j;
                                if (wordIndex != words.Length - 1)
                                    break;
                                findParagIdx++;
                                break;
                            }
                        }
                        if (isLast)
                            break;
                    }
                    if (findParagIdx > -1)
                    {
                        break;
                    }
                }
            }
        }
        // Clamps the index so a word matched in the last chunk cannot point past the list.
        if (findParagIdx >= rtexts.Count)
        {
            findParagIdx = rtexts.Count - 1;
        }
        string phraseOnTime = rtexts[findParagIdx];

        if (!string.IsNullOrEmpty(phraseOnTime) && phrText != phraseOnTime)
        {
            phrText = phraseOnTime;
            Text_FadeOut(PERCENT_WIDTH_TO_MOVE_IN, phrText);
        }
    }

    Coroutine ShowTextByTimeCo;
    /// <summary>
    /// Polls the real voiceover time each fixed step and updates the subtitles, skipping 0, NaN and
    /// times past the end. It stops when the audio stops or its source is gone.
    /// </summary>
    IEnumerator ShowTextByVoTimeIe()
    {
        regionTextLast = null;
        while (CyvibexController.voiceOverAudio.audioSource != null && CyvibexController.voiceOverAudio.IsPlaying())
        {
            float time = CyvibexController.voiceOverAudio.audioSource.time;
            if (time > 0f && !float.IsNaN(time) && time < CyvibexController.voiceOverAudio.audioSource.duration)
            {
                SetTextByTime(time);
            }
            yield return new WaitForFixedUpdate();
        }
        ShowTextByTimeCo = null;
    }

    /// <summary>
    /// Main playback coroutine. It jumps the camera to the start view, optionally counts down,
    /// adjusts the frame start times, starts or aligns the voiceover and the timeline clock, and
    /// starts subtitles and Spine animations. It then walks the frames in order, pausing where
    /// needed. After the last frame it sets the end status, score and controls and decides whether
    /// to go forward. An isRestart call with an audio time skips restarting the voiceover in
    /// timeline mode.
    /// </summary>
    IEnumerator Start_MovieCamera(bool isRestart = false, float stTime = 0f)
    {
        watchDogTime = -1f;
        endPlay = false;

        // Jumps straight to the start view of the seek target's first frame, so the first tween
        // starts from there.
        int gstIdx = seekMegaFrameIdx > 0 ? megaFramesData[seekMegaFrameIdx].startFrIdx : 0;
        Vector3 start_centreUnitBG = default(Vector3);
        float st_Scale = GetBgImageScaleAndPos(out start_centreUnitBG, gstIdx, true);
        taskBgImageObj.localScale = new Vector3(st_Scale, st_Scale, 1.0f);
        taskBgImageObj.localPosition = start_centreUnitBG;

        while (_PauseMoving)
        {
            yield return null;
        }

        // Developer countdown of 5 s in 0.125 s steps before playback.
        if (Settings.DeveloperMode && Settings.CameraCountdown)
        {
            int countdownSec = 5;
            CountdownControl countdown = CountdownControl.CreateObj("Countdown", transform, countdownSec);
            countdown.transform.localPosition = new Vector3(0f, 0f, -400f);
            float countStep = 0.125f;
            float timeCount = 0f;
            while (timeCount < countdownSec)
            {
                countdown.CoundownUpdate(countStep);
                yield return new WaitForSeconds(countStep);
                timeCount += countStep;
            }
            Destroy(countdown.gameObject);
        }
        else yield return null;

        if (!IsBackGrdImg)
            BackgroundImageScript.DestroyGO();

        // small fix of hasty slide change
        isSpecialTransition = new bool[task.FramesData.Length];
        // A frame starting within 0.15 s of the previous frame's end is pushed to that end plus
        // PERCENT_WIDTH_TO_MOVE_IN and switched by cross-fade. Example: previous end 10.0 and
        // start 10.1 move the start to 10.0 plus that step. The timeline runs 0.2 s past the last
        // frame's end.
        taskFrames_start_timestamp = new float[task.FramesData.Length];
        float durationFromFrame = 0f;
        for (int i = 0; i < task.FramesData.Length; i++)
        {
            taskFrames_start_timestamp[i] = task.FramesData[i].start_timestamp;
            if (i == task.FramesData.Length - 1)
                durationFromFrame = task.FramesData[i].end_timestamp + 0.2f;
        }
        
        float st_timeStep = PERCENT_WIDTH_TO_MOVE_IN;
        for (int c = 1; c < task.FramesData.Length; c++)
        {
            isSpecialTransition[c] = task.isSpecialTransitionOnly;
            if (taskFrames_start_timestamp[c] - task.FramesData[c-1].end_timestamp <= 0.15f && !isSpecialTransition[c])
            {
                taskFrames_start_timestamp[c] = (task.FramesData[c - 1].end_timestamp + st_timeStep);
                isSpecialTransition[c] = true;
            }
        }

        // The voiceover is started again unless this is a timeline-mode restart with audio already
        // playing or paused; then only its time is moved below.
        if (!isTimelineNotAudio || !isRestart || (!CyvibexController.voiceOverAudio.IsPausing() && !CyvibexController.voiceOverAudio.IsPlaying()))
        {
            yield return StartCoroutine(PlayTaskVoiceoverIe());
        }
        // The clock runs for the whole story and starts at stTime, or at the first frame's
        // adjusted start when none is given; the real audio is set to the same time.
        if (isTimelineNotAudio)
        {
            voiceOverDummy.RunTimeLine(true, durationFromFrame);
            if (stTime <= 0)
                stTime = taskFrames_start_timestamp[0];
            voiceOverDummy.time = stTime;
            if (CyvibexController.voiceOverAudio.audioSource != null)
            {
                CyvibexController.voiceOverAudio.audioSource.time = stTime;
            }
        }

        if (isShowTextByTime)
        {
            ShowTextByTimeCo = StartCoroutine(ShowTextByVoTimeIe());
        }

        if (isSpines)
        {
            // Spine animations start from the seek target's adjusted start, so animations that end
            // earlier are muted.
            float stTimeCalc = seekMegaFrameIdx > 0 ? taskFrames_start_timestamp[megaFramesData[seekMegaFrameIdx].startFrIdx] : 0;
            RunSpineAnimations(stTimeCalc);
        }

        // Arms the watchdog in Update; on web platforms one extra frame passes before the frame
        // loop.
        watchDogTime = 0;
        if (CommonUtils.IsWebPlatform())
            yield return null;
        if (voiceOverDummy.IsEnable)
        {
            // Automated accelerated tests jump to 1 s before the end; a Done story opened from the
            // task map jumps to the end.
            if (!CyvibexController.isWebGl && Settings.AutoTest && Settings.AccelerateTest
                && !CyvibexController.IsMovieMode)
                voiceOverDummy.time = voiceOverDummy.duration - 1f; // accelerate test
            if (CurrentTask.viewStr == "TaskMap" 
                && CurrStatus == TaskResult.Status.Done)
            {
                voiceOverDummy.time = voiceOverDummy.duration;
            }
            if (animStoryProgress != null)
            {
                float dur = voiceOverDummy.duration;
                List<float> lstPos = new List<float>();
                for (int i = 0; i < megaFramesData.Count; i++)
                {
                    // Progress markers are each mega frame's start relative to the first frame,
                    // the same zero point that GetMegaFrameIndexByTime undoes.
                    lstPos.Add(taskFrames_start_timestamp[megaFramesData[i].startFrIdx] - taskFrames_start_timestamp[0]);
                }
                animStoryProgress.InitCrystallCountAndPosition(lstPos, dur, megaFramesWithClickAmim);
                if (CyvibexController.IsMovieMode || (task.belongsToGroupId > -1 && hideTimelineByTimeout))
                {
                    if (!CyvibexController._NavigationBar.IsVisible)
                    {
                        animStoryProgress.Show(AnimStoryProgress.ShowMode.hidden);
                    }
                } else
                animStoryProgress.Show((CyvibexController._NavigationBar.IsVisible) ?
                    AnimStoryProgress.ShowMode.def :
                    AnimStoryProgress.ShowMode.hidden);
            }

            // Per frame: tween to the start view over the gap since the previous end, wait for the
            // clock to reach the frame start, and measure the lag. Then pan to the end view over
            // the frame length minus the lag, wait for the end, and pause if the frame asks.
            // Example: previous end 10, start 10.5, lag 0.1 gives a 0.4 s transition; a 4 s frame
            // with 0.05 s lag pans for 3.95 s.
            float diff = 0f;
            int frameIdx = seekMegaFrameIdx > -1 ? megaFramesData[seekMegaFrameIdx].startFrIdx : 0;
            while (frameIdx < task.FramesData.Length)
            {
                curFrameIdx = frameIdx;
                curMegaFrameIdx = GetMegaFrameIdxByFrIdx(frameIdx);
                float time = task.FramesData[frameIdx].end_timestamp - taskFrames_start_timestamp[frameIdx];

                if (!isShowTextByTime)
                {
                    if (task.FramesData[frameIdx].phraseText != null)
                    {
                        phrTextObj.fitMode = task.FramesData[frameIdx].fitMode;
                        phrText = task.FramesData[frameIdx].phraseText;
                    }
                    else
                    {
                        phrText = String.Empty;
                    }
                }

                float tsStart = frameIdx > 0 ? task.FramesData[frameIdx - 1].end_timestamp : 0;
                // diff is the previous frame's lag, so late frames transition faster; a negative
                // result is clamped to an instant move.
                float timeStep = taskFrames_start_timestamp[frameIdx] - tsStart - diff;
                if (timeStep <= 0)
                {
                    timeStep = 0;
                }

                // The seek target is used only for the first frame; clearing it stops later camera
                // runs from reusing it.
                if (seekMegaFrameIdx > -1)
                {
                    seekMegaFrameIdx = -1;
                }
                if (AutoTest.IsInstance)
                    AutoTest.Instance.timeSinceTaskStarted = Main.AppTimeActive();

                st_Scale = GetBgImageScaleAndPos(out start_centreUnitBG, frameIdx, true);
                if (!isSpecialTransition[frameIdx])
                {
                    taskBgImageObj.DOLocalMove(start_centreUnitBG, timeStep);
                    taskBgImageObj.DOScaleX(st_Scale, timeStep);
                    taskBgImageObj.DOScaleY(st_Scale, timeStep);
                }
                else
                {
                    // Cross-faded frames wait for the screenshot to be taken, then jump to the
                    // start view under it.
                    yield return StartCoroutine(DoScreenShot(timeStep));
                    taskBgImageObj.localScale = new Vector3(st_Scale, st_Scale, 1.0f);
                    taskBgImageObj.localPosition = start_centreUnitBG;
                }
                if ((bgHeaderArea != null) && !isShowTextByTime)
                {
                    Text_FadeOut(timeStep, phrText);
                }

                while (voiceOverDummy.IsEnable && (voiceOverDummy.IsPlaying || voiceOverDummy.IsPausing))
                {
                    // A clock reset to 0 after the first frame also ends the wait, so a restart
                    // cannot leave this loop hanging.
                    if (voiceOverDummy.time >= taskFrames_start_timestamp[frameIdx]
                        || (voiceOverDummy.time == 0.0f && frameIdx != 0)) break;
                    yield return new WaitForFixedUpdate();
                }

                // Lag of the clock past the frame start, or 0.03 s when there is no timeline; it
                // shortens this frame's pan and the next transition.
                diff = (voiceOverDummy.IsEnable) ? voiceOverDummy.time -
                 taskFrames_start_timestamp[frameIdx] : 0.03f;

                time = time - diff;

                // Completing the transition tween snaps to the exact start view before the pan
                // starts.
                taskBgImageObj.DOComplete();

                while (_PauseMoving)
                {
                    yield return null;
                }

                start_centreUnitBG = default(Vector3);
                st_Scale = GetBgImageScaleAndPos(out start_centreUnitBG, frameIdx, false);
                taskBgImageObj.DOLocalMove(start_centreUnitBG, time);
                taskBgImageObj.DOScaleX(st_Scale, time);
                taskBgImageObj.DOScaleY(st_Scale, time);

                while (voiceOverDummy.IsEnable && (voiceOverDummy.IsPlaying || voiceOverDummy.IsPausing))
                {
                    if (voiceOverDummy.time >= task.FramesData[frameIdx].end_timestamp
                        || (voiceOverDummy.time == 0.0f && frameIdx != 0))
                        break;
                    yield return new WaitForFixedUpdate();
                }

                // In click mode all crystals appear and playback waits for a click; otherwise a
                // single pause crystal appears. Spine audio stops, the click pause timing begins,
                // and DoPause holds the loop at the wait below.
                if (task.FramesData[frameIdx].pauseAtEnd || task.pauseAtFrameEnds)
                {
                    if (task.isAnimatedStory)
                    {
                        if (isClickAnimAndFramePaused)
                        {
                            SetVisibleAllCrystals(true);
                            if (Settings.AutoTest)
                                AnimHelper();
                        }
                        else
                        {
                            PauseCrystalShow(-1, default(animFrame.cCrystal));
                        }
                        StopAllSpineAudio();
                        if (isClickAnimAndFramePaused)
                            startTimeClickAnimPause = Time.realtimeSinceStartup;
                    }
                    DoPause(true);
                }
                else if (frameIdx >= task.FramesData.Length - 1)
                {
                    StopAllSpineAudio();
                }
                taskBgImageObj.DOComplete();

                while (_PauseMoving)
                {
                    yield return null;
                }
                frameIdx++;
            }
        }
        else
        {
            yield break;
        }


        // endPlay stops the watchdog, the tap timer and the keep-awake call, and lets taps on
        // skeleton areas replay animations.
        endPlay = true;

        if (task.isWizard)
        {
            var part = CustomParticles.CreateInstance(transform, "Textures/star");
            part.SetProperties(2.5f, 30, 50f, -70f, 15);
            part.transform.localPosition = new Vector3(0, 2.813f * CyvibexController.ScreenHeight, 1.0f);
            pLightSnow = part.gameObject;
        }

        bool isNotDone = (CurrStatus < TaskResult.Status.Done);
        if (task.points > 0 & isNotDone)
        {
            bShowStarScoreOnExit = true;
        }
        // A story not yet fully viewed becomes FullyViewed unless the task asks for Done at the
        // end of the camera run; otherwise an animated story becomes Done.
        if (!task.isSetDoneOnEndCamera && CurrStatus < TaskResult.Status.FullyViewed )
        {
            CurrStatus = TaskResult.Status.FullyViewed;
        }
        else if (task.isAnimatedStory)
        {
            CurrStatus = TaskResult.Status.Done;
        }

        if (CurrentTask != null && lastFrameClickable)
        {
            curMegaFrameIdx = -1;
        }

        if (taskAdditionalScoreStock > 0 && CurrentTask != null && !CurrentTask.noCongrats)
            DiamondScorePanel.Instance.UpdateScore();

        if (CyvibexController.voiceOverAudio.audioSource != null && CyvibexController.voiceOverAudio.IsPlaying())
        {
            CyvibexController.voiceOverAudio.PauseAudio(0f);
        }
        // Holds the final view for 1 s unless the user skipped past a clickable last frame.
        if (!lastFrameClickable)
            yield return new WaitForSeconds(1.0f);

        // stop spine anim
        if (RunSpineAnimationCo != null)
        {
           StopCoroutine(RunSpineAnimationCo);
           RunSpineAnimationCo = null;
        }
        while (_PauseMoving)
        {
            yield return null;
        }

        // Shows the navigation bar and raised progress bar outside movie mode, and fills the
        // progress bar to 100. An unfinished story gets bonus points: 2 per mega frame when there
        // are more than 5, else 10 (8 groups give 16, 4 give 10).
        if (isNavigationBarShowOnEnd)
        {
            if (!CyvibexController.IsMovieMode)
            {
                if (!CyvibexController._NavigationBar.IsVisible)
                {
                    CyvibexController._NavigationBar.SetVisible(true);
                }
                if (animStoryProgress != null)
                {
                    animStoryProgress.Show(AnimStoryProgress.ShowMode.up);
                }
            }
            if (animStoryProgress != null)
            {
                if (isNotDone)
                {
                    AddAdditionalPointsScore(megaFramesData.Count > 5 ? megaFramesData.Count * 2 : 10);
                }
                animStoryProgress.SetProgress(100f);
            }
        }

        OnEndMovingCamera();
        if (CurrentTask.isAnimatedStory)
        {
            frwButtonTScript.SetCircleTimer(0, true, CyvibexController.ButtonTypes.NoIcon);
        }
        // check current lesson is not Same
        if (CurrentTask == null)
        {
            Dbg.LogWarning("CurrentTask == null!!! ");
        }
        else if (CurrentTask.flow == Task.Flow.Preroll || CurrentTask.flow == Task.Flow.Postroll)
        {
            while (_PauseMoving)
            {
                yield return null;
            }
            Lesson currentLessonInMenu = CyvibexController._LessonScene.lesson;
            if (currentLessonInMenu == null)
            {
                Dbg.LogWarning("Current lesson == null!!! ");
            }
            else
                currentLessonInMenu.IsCurrentTaskLast();

            if (CurrentTask.flow == Task.Flow.Preroll)
                CurrentTask.autoForwardDelay = CurrentTask.autoForwardDelay > 0 ? CurrentTask.autoForwardDelay : 0.01f;

            var curLesson = Lesson.GetCurrent();
            if (curLesson == null || (curLesson != null && curLesson.TaskCount == 0))
            {
                Dbg.LogDevWarning("Lesson.GetCurrent() is different!!! " + ((curLesson != null) ? string.Format("{0}", curLesson.number) : "NULL"), "Lesson.GetCurrent() is different", "LessonDifferent");
            }
        }

        RunAnimOnStart();
        if (task.isAnimatedStory)
        {
            forceHideDonePanelForOldNav = true;
            NotifyOnNewAnswerGiven(true, !isShowDonePanelOnDone);
        }

        if (lastFrameClickable && CurrentTask != null)
        {
            CurrentTask.AutoForwardWhenDone = true;
            forwardEffectDelay = 0.1f;
        }

        // Outside helper-driven autotests the forward hint is shown; in those autotests movie mode
        // goes straight to the next task. Wizards go home after a short cross-fade, and
        // auto-forward tasks without congratulations go forward.
        bool goFwd = false;
        if (!isAutoTestingByHelper)
            AnimHelper();
        else
        {
            if (CyvibexController.IsMovieMode)
                goFwd = true;
        }

        if (goFwd)
        {
            if (animStoryProgress != null)
                animStoryProgress.DestroyGO();
            CyvibexController._LessonNavigation.GoForward(false);
        }
        else if (task.isWizard)
        {
            yield return new WaitForSeconds(0.8f);
            yield return StartCoroutine(DoScreenShot(0.7f));

            CyvibexController._LessonNavigation.GoHome();
        }
        else if (CurrentTask.AutoForwardWhenDone && CurrentTask.noCongrats)
        {
            TryForwardNextTask();
        }
    }

    /// <summary>
    /// Shows or hides every crystal on every skeleton. The scale is divided by the container's
    /// current scale so crystals keep the same on-screen size at any zoom.
    /// </summary>
    void SetVisibleAllCrystals(bool value)
    {
        for (int j = 0; skeletonObjs != null && j < skeletonObjs.Length; j++)
        {
            if (skeletonObjs[j] != null)
            {
                CrystalScrt[] crystals = skeletonObjs[j].GetComponentsInChildren<CrystalScrt>();
                if (crystals != null)
                {
                    foreach (CrystalScrt c in crystals)
                    {
                        c.isVisible = value;
                        c.transform.localScale = Vector3.one * (c.defaultScale / taskBgImageObj.localScale.x);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fade tween and quad of the current screenshot cross-fade; DoScreenShot refuses to start
    /// while the tween plays.
    /// </summary>
    Tweener transitionScrSh;
    GameObject scrShotSprite;

    /// <summary>
    /// Captures the rendered frame at end of frame into a full-screen quad at z -350, parented to
    /// this object. It fades the quad out over time_animNext, so later camera moves appear as a
    /// cross-fade, and destroys the quad and texture on completion. Slow-GPU devices skip the
    /// capture unless forced.
    /// </summary>
    IEnumerator DoScreenShot(float time_animNext, bool force = false)
    {
        if (transitionScrSh != null && transitionScrSh.IsPlaying()) yield break;

        if (scrShotSprite != null)
            scrShotSprite.transform.DestroyTrf();
        
        if ((!Settings.isSlowGPU4ReadPixels) || force)
        {
            yield return new WaitForEndOfFrame();
            var scrShot = TextureUtils.GetScreenshot();
            scrShotSprite = TaskUtils.CreateSpriteQuad(scrShot, new Vector2(CyvibexController.ScreenWidth, CyvibexController.ScreenHeightUnSafe), null, "");
            scrShotSprite.name = "ScreenShot";
            scrShotSprite.transform.SetParent(transform);
            Vector3 pos = scrShotSprite.transform.position;
            pos.x = -1f;
            pos.y = 1f;
            pos.z = -350f;
            scrShotSprite.transform.position = pos;
            yield return null;
            if (scrShotSprite != null && scrShotSprite.transform != null)
            {
                transitionScrSh = scrShotSprite.GetComponent<Renderer>().material.DOFade(0f, time_animNext).OnComplete(delegate ()
                {
                    if (scrShotSprite != null && scrShotSprite.transform != null)
                        scrShotSprite.transform.DestroyTrf();
                    if (scrShot != null)
                        Destroy(scrShot);
                });
            }
        }
    }

    /// <summary>
    /// Star particle object created for wizard stories at the end; destroyed in OnDestroyTask.
    /// </summary>
    GameObject pLightSnow;

    /// <summary>
    /// The currently shown pause crystal, the hand helper target position, and whether the next
    /// AnimHelper call points at that crystal.
    /// </summary>
    CrystalScrt pauseCrystalScrt;
    bool isHelperAnimForCrystal = false;
    Vector3 crystalPosition = default(Vector3);

    /// <summary>
    /// With a negative skeleton index, replaces any pause crystal with a large blinking crystal at
    /// the screen centre and pauses; clicking it resumes through OnClickScCrystal. Otherwise it
    /// shows the named crystal on that skeleton unless crystals are shown at the end, and pauses
    /// with a hand hint when the crystal data asks for a pause. Under AutoTest the hint is played
    /// for the crystal.
    /// </summary>
    private void PauseCrystalShow(int idxSkeleton, animFrame.cCrystal dCrystal)
    {
        if (pauseCrystalScrt != null)
        {
            pauseCrystalScrt.transform.DestroyTrf();
            pauseCrystalScrt = null;
        }
        if (idxSkeleton < 0)
        {
            pauseCrystalScrt = TaskUtils.CreateCrystalObj(transform);
            pauseCrystalScrt.gameObject.name = "pausealmaz";
            pauseCrystalScrt.transform.localPosition = new Vector3(0f, 0f, -30f);
            pauseCrystalScrt.gameObject.AddComponent<BoxCollider>();
            pauseCrystalScrt.transform.localScale = new Vector3(2f, 2f, 2f);
            pauseCrystalScrt.blinking_delay = 10f;
            pauseCrystalScrt.blinking_time = 120f;
            pauseCrystalScrt.isVisible = true;
            pauseCrystalScrt.isShowScoreOnClick = !task.pauseAtFrameEnds;
            pauseCrystalScrt.CrystalScore = 10;
            pauseCrystalScrt.SubscribeOnCristalClick(OnClickScCrystal);
            DoPause(true);
            if (Settings.AutoTest)
            {
                crystalPosition = pauseCrystalScrt.transform.position;
                isHelperAnimForCrystal = true;
                AnimHelper();
            }
        }
        else
        {
            if (dCrystal.name != "")
            {
                if (task.crystal_blinking_delay > 0)
                {
                    // When the task sets its own blinking delay, the per-crystal delay is
                    // disabled.
                    dCrystal.blinking_delay = -1;
                }
                if (task.crystal_show_onend == false)
                {
                    pauseCrystalScrt = spineTask.ShowCrystal(idxSkeleton, dCrystal.name, dCrystal.blinking_delay, dCrystal.blinking_time);
                    CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.successClip);
                }
            }
            if (dCrystal.do_pause)
            {
                DoPause(true);
                if (pauseCrystalScrt != null)
                {
                    crystalPosition = pauseCrystalScrt.transform.parent.position;
                    isHelperAnimForCrystal = true;
                    AnimHelper();
                }
            }
        }
    }

    /// <summary>
    /// Moves every skeleton's animation to its end, used when NextSlide skips the last group.
    /// </summary>
    void SetAnimationsToEnd()
    {
        if (skeletonObjs != null)
        {
            for (int i = 0; i < skeletonObjs.Length; i++)
            {
                if (skeletonObjs[i] != null)
                {
                    skeletonObjs[i].GetComponent<SpineAnimControl>().SetToEnd();
                }
            }
        }
    }

    /// <summary>
    /// True while the story itself holds a pause; SetPause then leaves that pause in place when the
    /// user resumes.
    /// </summary>
    bool isInternalPause = false;
    /// <summary>
    /// Pauses or resumes the skeletons, the camera tween and the timeline clock together, and sets
    /// _PauseMoving, which the camera loop waits on. In timeline mode a story pause at a group's
    /// last frame whose audio runs past the group's end lets the audio play on and records where
    /// Update should stop it. This path reads megaFramesData at curMegaFrameIdx, so a story pause
    /// expects the frame loop to have set it.
    /// </summary>
    protected void DoPause(bool value, bool isExternalCall = false)
    {
        if (skeletonObjs != null)
        {
            for (int i = 0; i < skeletonObjs.Length; i++)
            {
                if (skeletonObjs[i] != null)
                {
                    skeletonObjs[i].GetComponent<SpineAnimControl>().SetPause(value);
                }
            }
        }
        if (!isExternalCall)
            isInternalPause = value;

        _PauseMoving = value;
        if(frwButtonTScript != null)
            frwButtonTScript.timPaused = value;

        if (value)
        {
            taskBgImageObj.DOPause();
            voiceOverDummy.PauseAudio();
            
        }
        else
        {
            _PauseMoving = false;
            taskBgImageObj.DOPlay();
            if (voiceOverDummy.IsPausing)
                voiceOverDummy.UnPauseAudio();
        }
        if (isTimelineNotAudio && !isExternalCall)
        {

            if (value)
            {
                if (megaFramesData[curMegaFrameIdx].endFrIdx == curFrameIdx
                    && megaFramesData[curMegaFrameIdx].macroEndAudioTime > megaFramesData[curMegaFrameIdx].end_timestamp)
                {
                    audioPausefrEndTime = megaFramesData[curMegaFrameIdx].macroEndAudioTime;
                    return;
                }
                else
                    DoPauseVoiceOverIfNeed(value);
            }
            else
                DoPauseVoiceOverIfNeed(false);
        }
    }

    /// <summary>
    /// Pauses or resumes the real voiceover in timeline mode only, acting only when it is playing
    /// or paused respectively.
    /// </summary>
    protected void DoPauseVoiceOverIfNeed(bool value)
    {
        if (!isTimelineNotAudio)
            return;

        if (value)
        {
            if (CyvibexController.voiceOverAudio.IsPlaying())
            {
                CyvibexController.voiceOverAudio.PauseAudio(0f);
            }
        }
        else
        {
            if (CyvibexController.voiceOverAudio.IsPausing())
            {
                CyvibexController.voiceOverAudio.UnPauseAudio();
            }
        }
    }

    /// <summary>
    /// Stops the Spine and camera coroutines before the base class stops the task.
    /// </summary>
    public override void StopTask()
    {
        if (RunSpineAnimationCo != null)
        {
            StopCoroutine(RunSpineAnimationCo);
            RunSpineAnimationCo = null;
        }

        StopMovingCamera();
        base.StopTask();
    }

    /// <summary>
    /// At the end of playback, shows every crystal bound to a skeleton when the task wants them at
    /// the end, starts task-level blinking, and releases one-shot audio sources.
    /// </summary>
    private void OnEndMovingCamera()
    {
        if (task.animFrames != null)
        {
            if (task.crystal_show_onend)
            {
                for (int i = 0; i < task.animFrames.Length; i++)
                {
                    if (task.animFrames[i].skeleton_inx > -1)
                    {
                        spineTask.ShowCrystal(task.animFrames[i].skeleton_inx, task.animFrames[i].oCrystal.name, -1, task.animFrames[i].oCrystal.blinking_time);
                        CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.successClip);
                    }
                }
            }
            if (task.crystal_blinking_delay > 0)
            {
                spineTask.CrystalsBlink(task.crystal_blinking_delay);
            }
        }
        if (CyvibexController.voiceOverAudio.audioSource != null)
            CyvibexController.voiceOverAudio.DestroyAllAudioSrsOncePlay();
    }

    Coroutine Text_FadeOutCo;

    Coroutine IeRunPausesCo;

    /// <summary>
    /// After each delay in highlight_ts, counted from the previous step, finds the next space after
    /// the last one. The text before it is wrapped in the first colour code and the rest in the
    /// second; without a space, the whole phrase gets the first code. The task subtitle is appended
    /// in brackets.
    /// </summary>
    IEnumerator textHighlight(int i)
    {
        string strText = "";
        string sPhrase = phrTextObj.GetTitleText;
        int iSpace1 = 0;
        if (task.FramesData[i].highlight_ts == null)
        {
            yield break;
        }

        for (int j = 0; j < task.FramesData[i].highlight_ts.Length; j++)
        {
            float ftime = task.FramesData[i].highlight_ts[j];
            yield return new WaitForSeconds(ftime);

            iSpace1 = sPhrase.IndexOf(" ", ++iSpace1);

            if (iSpace1 > 0)
            {
                strText = "^CFFFF00FF" + sPhrase.Substring(0, iSpace1) + "^CFFFFFFFF " + sPhrase.Substring(iSpace1 + 1);
            }
            else
            {
                strText = "^CFFFF00FF" + sPhrase + "^CFFFFFFFF";
            }
            strText += string.IsNullOrEmpty(CurrentTask.subtitle) ? string.Empty : "[" + CurrentTask.subtitle + "]";
            phrTextObj.BubbleAllUpdate(strText);
        }
    }

    /// <summary>
    /// Stops any running fade so only one text change runs at a time, then starts the new one.
    /// </summary>
    void Text_FadeOut(float ftime, string sText)
    {
        if (Text_FadeOutCo != null)
        {
            StopCoroutine(Text_FadeOutCo);
            Text_FadeOutCo = null;
        }
        Text_FadeOutCo = StartCoroutine(Text_FadeOutIe(ftime, sText));
    }

    /// <summary>
    /// Fades the text out in 0.1 s steps, about one step per 0.1 s of ftime minus one, so short
    /// times give no fade. It then sets the new text with the subtitle in brackets and fades it in
    /// over PERCENT_WIDTH_TO_MOVE_IN; a negative ftime skips the fade-out.
    /// </summary>
    IEnumerator Text_FadeOutIe(float ftime, string sText)
    {
        if (ftime >= 0)
        {
            int countStep = Mathf.FloorToInt(ftime / 0.1f) - 1;
            Color tmpcolor = defaultTitleTextColor;
            for (int i = 0; i < countStep; i++)
            {
                tmpcolor.a -= (1f / countStep);
                phrTextObj.TitleTextMesh.color = tmpcolor;
                yield return new WaitForSeconds(0.1f);
            }
        }
        if (bgHeaderArea != null)
        {
            sText += string.IsNullOrEmpty(CurrentTask.subtitle) ? string.Empty : "[" + CurrentTask.subtitle + "]";
            phrTextObj.BubbleAllUpdate(sText);
            StartCoroutine(Text_FadeIn(PERCENT_WIDTH_TO_MOVE_IN));
        }
        Text_FadeOutCo = null;
    }

    /// <summary>
    /// Raises alpha from 0 in equal 0.1 s steps and ends on the full default colour, so a time
    /// under 0.1 s simply shows the text.
    /// </summary>
    IEnumerator Text_FadeIn(float ftime)
    {
        Color tmpcolor = defaultTitleTextColor;
        tmpcolor.a = 0f;
        int countStep = (int)(ftime / 0.1f);
        for (int i = 0; i < countStep; i++)
        {
            tmpcolor.a += (1f / countStep);
            phrTextObj.TitleTextMesh.color = tmpcolor;
            yield return new WaitForSeconds(0.1f);
        }
        phrTextObj.TitleTextMesh.color = defaultTitleTextColor;
    }

    /// <summary>
    /// Resumes and removes the pause crystal; used before a restart so a seek is never left paused.
    /// </summary>
    void StopAllPauses()
    {
        DoPause(false);
        if (pauseCrystalScrt != null)
        {
            pauseCrystalScrt.transform.DestroyTrf();
            pauseCrystalScrt = null;
        }
    }

    /// <summary>
    /// Starts one coroutine per animation timestamp on each Spine-backed image, finding the
    /// skeleton through animationsIdMap by image id. Animations that ended before time have their
    /// Spine audio muted, so seeking does not replay old sounds.
    /// </summary>
    void RunSpineAnimations(float time = 0)
    {
        SpineAnimationCoList.Clear();
        for (int i = 0; i < task.storyImages.Length; i++)
        {
            if (task.storyImages[i].storySpine != null && task.storyImages[i].storySpine.animTS != null)
            {
                SpineAnimControl animControl = skeletonObjs[task.animationsIdMap[task.storyImages[i].id]].GetComponent<SpineAnimControl>();
                if (task.storyImages[i].id != null)
                {
                    for (int j = 0; j < task.storyImages[i].storySpine.animTS.Length; j++)
                    {
                        AnimTS animTS = task.storyImages[i].storySpine.animTS[j];
                        if (animTS != null)
                        {
                            if (animControl != null)
                                animControl.MuteSpineAudio = animTS.endTS < time;
                            SpineAnimationCoList.Add(StartCoroutine(IeRunSpineAnimation(animControl, animTS)));
                        }
                    }
                }
                else Debug.LogWarning("Story image ID or animation ID is NULL.");
            }
        }
    }

    /// <summary>
    /// Waits until the clock reaches startTS, then plays the animation: "fit" stretches it to the
    /// startTS..endTS window and "loop" repeats it until endTS, when it is stopped. Entries marked
    /// isNoTs are not started here. With enableSpeakAnim, a "speak" entry instead plays word
    /// animations from the voiceover, starting a new one only once the clock passes the last start
    /// plus the value PlayAnim returned.
    /// </summary>
    IEnumerator IeRunSpineAnimation(SpineAnimControl animControl, AnimTS animTS)
    {
        if (animTS == null)
        {
            yield break;
        }

        string animName = animTS.animName;
        float startTs = animTS.startTS;
        float endTs = animTS.endTS;
        string type = animTS.type;
        float playTime = 0f;
        float startPlayTime = 0f;
        bool bLoop = false;
        int trackIdx = animTS.trackIdx;

        if (type == "fit")
        {
            playTime = (endTs - startTs); // Make original anim run for full length
        }
        else if (type == "loop")
        {
            bLoop = true;
        }

        while (voiceOverDummy.time < startTs && voiceOverDummy.IsEnable)
        {
            yield return new WaitForFixedUpdate();
        }

        bool isBeh = animTS.isNoTs;
        if (animControl != null)
        {
            if (!enableSpeakAnim || animName != "speak")
            {
                if (!isBeh)
                    animControl.PlayAnim(trackIdx, animName, bLoop, playTime, startPlayTime);
            }
        }

        float startTime = 0f;
        float animEndTime = 0f;
        while (voiceOverDummy.IsEnable)
        {
            if (animControl != null && enableSpeakAnim && animName == "speak")
            {
                float time = voiceOverDummy.time;
                string wordAnim = GetVoiceOverWordsAnim(time);
                if (!string.IsNullOrEmpty(wordAnim) && time > startTime + animEndTime)
                {
                    startTime = time;
                    animEndTime = animControl.PlayAnim(trackIdx, wordAnim, false);
                }
            }

            if (voiceOverDummy.time >= endTs)
            {
                break;
            }
            yield return new WaitForFixedUpdate();
        }

        if (bLoop && animControl != null)
        {
            animControl.StopAnim(animName);
        }
    }

    /// <summary>
    /// Stops the Spine audio of every timestamped animation on every Spine-backed image, used at
    /// pauses and at the end.
    /// </summary>
    void StopAllSpineAudio()
    {
        for (int i = 0; i < task.storyImages.Length; i++)
        {
            if (task.storyImages[i].storySpine != null && task.storyImages[i].storySpine.animTS != null)
            {
                SpineAnimControl animControl = skeletonObjs[task.animationsIdMap[task.storyImages[i].id]].GetComponent<SpineAnimControl>();
                if (task.storyImages[i].id != null)
                {
                    for (int j = 0; j < task.storyImages[i].storySpine.animTS.Length; j++)
                    {
                        AnimTS animTS = task.storyImages[i].storySpine.animTS[j];
                        if (animTS != null)
                        {
                            animControl.StopSpineAudio(animTS.animName);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stops the per-animation coroutines, then resets the skeletons through StopAllSpineAnim.
    /// </summary>
    void StopSpineAnimationCoList()
    {
        for (int i = 0; i < SpineAnimationCoList.Count; i++)
        {
            Coroutine co = SpineAnimationCoList[i];
            if (co != null)
            {
                StopCoroutine(co);
                co = null;
            }
        }
        StopAllSpineAnim();
    }

    /// <summary>
    /// Stops each skeleton's coroutines and every timestamped animation immediately, marks each as
    /// not played, and reinitialises the animations and events so a restart begins from a clean
    /// state.
    /// </summary>
    void StopAllSpineAnim()
    {
        for (int i = 0; i < task.storyImages.Length; i++)
        {
            if (task.storyImages[i].storySpine != null && task.storyImages[i].storySpine.animTS != null)
            {
                SpineAnimControl animControl = skeletonObjs[task.animationsIdMap[task.storyImages[i].id]].GetComponent<SpineAnimControl>();
                if (task.storyImages[i].id != null)
                {
                    animControl.StopAllCoroutines();
                    for (int j = 0; j < task.storyImages[i].storySpine.animTS.Length; j++)
                    {
                        AnimTS animTS = task.storyImages[i].storySpine.animTS[j];
                        if (animTS != null)
                        {
                            animTS.isPlayed = 0;
                            animControl.StopAnimIm(animTS.animName);
                        }
                    }
                    animControl.InitAnimation();
                    animControl.InitEvents();
                }
                else Debug.LogWarning("Story image ID or animation ID is NULL.");
            }
        }
    }

    #endregion

    /// <summary>
    /// Each frame: runs the voiceover watchdog, stops audio that was left to finish a group,
    /// updates the progress bar, keeps the screen awake during play, handles taps, and runs the
    /// controls auto-hide timer.
    /// </summary>
    void Update()
    {
        if (!InitBaseTaskUpdate(false, true)) return;

        if (!_PauseMoving && !endPlay && watchDogTime > -1f && !CommonUtils.IsWebPlatform())
        {
            watchDogTime = watchDogTime + Time.deltaTime;
            // After 1.2 s of unpaused play it checks once: a missing voiceover source, one stuck
            // at 0 while playing, or one past its duration by more than 0.1 s is replaced with
            // silence. The camera then restarts from the beginning, unless CreateSilence gave up.
            if (watchDogTime >= 1.2f)
            {
                watchDogTime = -1f;
                if (CyvibexController.voiceOverAudio.audioSource == null 
                    || ((CyvibexController.voiceOverAudio.audioSource.isPlaying && CyvibexController.voiceOverAudio.audioSource.time <= 0f)
                    || (!CyvibexController.voiceOverAudio.audioSource.duration.Equals(Single.NaN) && CyvibexController.voiceOverAudio.audioSource.time > CyvibexController.voiceOverAudio.audioSource.duration + 0.1f)))
                {
                    if (CyvibexController.voiceOverAudio.audioSource != null)
                        Dbg.LogWarning("voiceOverAudio wrong time = " + CyvibexController.voiceOverAudio.audioSource.time);
                    else
                        Dbg.LogWarning("voiceOverAudio audioSource null!");

                    StopMovingCamera();

                    if (CreateSilence(voiceOverDummy.duration))
                    {
                        RestartCamera(0);
                        Dbg.Log("WatchDog RestartCamera!", Color.magenta);
                    }
                }
            }
        }

        // Completes a deferred pause from DoPause once the real audio reaches the stored end time.
        if (isTimelineNotAudio && _PauseMoving && audioPausefrEndTime > -1 && CyvibexController.voiceOverAudio.IsPlaying()
            && CyvibexController.voiceOverAudio.audioSource?.time >= audioPausefrEndTime)
        {
            audioPausefrEndTime = -1;
            DoPauseVoiceOverIfNeed(true);
        }

        SetProgress();

        if (!endPlay && !_PauseMoving)
        {
            NeverSleep.SetNeverSleep();
        }

        if (InputS.GetMouseButtonDown(0))
        {
            // A 2D hit on anything but the progress bar or a crystal counts as a story tap. Area
            // and crystal colliders under a skeleton also count, and after the end they play that
            // skeleton's next animation. A 3D hit on an image collider counts too.
            var hit2D = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(InputS.mousePosition), Vector2.zero);
            bool isResult = false;
            if (hit2D.collider != null)
            {
                if (hit2D.collider.name.IndexOf("AnimStoryProgress") == -1 && hit2D.collider.name.IndexOf("almaz") == -1)
                {
                    isResult = true;
                }
                
                if (skeletonObjs!=null && (hit2D.collider.name.IndexOf("area") > -1 || (hit2D.collider.name.IndexOf("almaz") > -1) && hit2D.collider.transform.parent != null))
                {
                    if (hit2D.collider.transform.parent.GetComponent<SpineAnimControl>() != null)
                    {
                        isResult = true;
                        if (endPlay)
                        {
                            hit2D.collider.transform.parent.GetComponent<SpineAnimControl>().PlayNext(hit2D.collider.name, false);
                        }
                    }
                }
            }
            
            if (Physics.Raycast(Camera.main.ScreenPointToRay(posMouse), out hit) && hit.collider.name.IndexOf("img")>-1)
            {
                isResult = true;
            }

            // A story tap shows the navigation bar and, outside click mode, the progress bar in
            // the mode that matches it, then restarts the tap timer at 3.5 s.
            if (isResult)
            {
                if (animStoryProgress != null)
                {
                    if (CyvibexController.IsMovieMode)
                    {
                        CyvibexController._NavigationBar.SetVisible(true);
                    } 
                    else
                    {
                        if (animStoryProgress.State != AnimStoryProgress.ShowMode.hidden)
                        {
                            CyvibexController._NavigationBar.SetVisible(true);
                        }
                        if(!isClickAnimAndFramePaused)
                            animStoryProgress.Show((CyvibexController._NavigationBar.IsVisible)
                                 ? AnimStoryProgress.ShowMode.def
                                 : AnimStoryProgress.ShowMode.hidden);
                    }
                }

                targetTime = afterTapTargetTime;
                timerEnable = true;
            }
        }
        else if (InputS.GetMouseButtonUp(0))
        {
        }
        // The auto-hide timer is off in click mode and after the end. With 1 s or less left it
        // hides the navigation bar unless it must stay and lowers a raised progress bar; at 0 it
        // hides the progress bar if the setting asks.
        if (timerEnable && !endPlay && !isClickAnimAndFramePaused)
        {
            targetTime -= Time.deltaTime;
            if (targetTime <= 0.0f)
            {
                if (hideTimelineByTimeout)
                    if (animStoryProgress != null)
                    {
                        animStoryProgress.Show(AnimStoryProgress.ShowMode.hidden);
                    }
                timerEnable = false;
            }
            else if (targetTime <= naviBarHideTime)
            {
                if (!task.isShowNaviPanelAlways)
                {
                    if (CyvibexController._NavigationBar.IsVisible)
                    {
                        CyvibexController._NavigationBar.SetVisible(false);
                    }
                }
                if (animStoryProgress != null)
                {
                    if (!CyvibexController.IsMovieMode && animStoryProgress.State == AnimStoryProgress.ShowMode.up)
                    {
                        animStoryProgress.Show(AnimStoryProgress.ShowMode.def);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handle of the single polling Spine coroutine; StopTask and the end of playback stop it.
    /// </summary>
    Coroutine RunSpineAnimationCo;
    void StopSpineAnimations()
    {
        if (RunSpineAnimationCo != null)
        {
            StopCoroutine(RunSpineAnimationCo);
            RunSpineAnimationCo = null;
        }
        StopAllSpineAnim();
    }

    void RunSpineAnimationsNew(float time = 0)
    {
        RunSpineAnimationCo = StartCoroutine(RunSpineAnimationIe());
    }

    /// <summary>
    /// Polls the clock every frame for all timestamped animations. isPlayed 0 means not started:
    /// the animation starts once the clock passes startTS, with the same fit and loop rules as
    /// IeRunSpineAnimation. 1 means running, when "speak" entries follow the voiceover words; 2
    /// means finished, when loops are stopped.
    /// </summary>
    IEnumerator RunSpineAnimationIe()
    {
        float startTime = 0f;
        float animEndTime = 0f;
        while (voiceOverDummy.IsEnable)
        {
            float time = voiceOverDummy.time;

            for (int i = 0; i < task.storyImages.Length; i++)
            {
                if (task.storyImages[i].storySpine != null && task.storyImages[i].storySpine.animTS != null && task.storyImages[i].id != null)
                {
                    SpineAnimControl animControl = skeletonObjs[task.animationsIdMap[task.storyImages[i].id]].GetComponent<SpineAnimControl>();

                    if (animControl != null)
                    {
                        for (int j = 0; j < task.storyImages[i].storySpine.animTS.Length; j++)
                        {
                            AnimTS anTs = task.storyImages[i].storySpine.animTS[j];
                            if (anTs != null)
                            {
                                if (time >= anTs.startTS)
                                {
                                    if (anTs.isPlayed == 0)
                                    {
                                        animControl.MuteSpineAudio = anTs.endTS < time;
                                        anTs.isPlayed = 1;
                                        if (!enableSpeakAnim || anTs.animName != "speak")
                                        {
                                            float playTime = 0f;
                                            bool bLoop = false;
                                            if (anTs.type == "fit")
                                            {
                                                playTime = anTs.endTS - anTs.startTS;
                                            }
                                            else if (anTs.type == "loop")
                                            {
                                                bLoop = true;
                                            }
                                            animControl.PlayAnim(anTs.trackIdx, anTs.animName, bLoop, playTime);
                                        }
                                    }
                                    if (anTs.isPlayed < 2)
                                    {
                                        if (enableSpeakAnim && anTs.animName == "speak")
                                        {
                                            string wordAnim = GetVoiceOverWordsAnim(time);
                                            if (!string.IsNullOrEmpty(wordAnim) && time > startTime + animEndTime)
                                            {
                                                startTime = time;
                                                animEndTime = animControl.PlayAnim(anTs.trackIdx, wordAnim, false);
                                            }
                                        }
                                    }
                                }
                                if (time >= anTs.endTS)
                                {
                                    anTs.isPlayed = 2;
                                    if (anTs.type == "loop" && animControl != null && animControl.IsPlaying(anTs.animName))
                                    {
                                        animControl.StopAnim(anTs.animName);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            yield return null;
        }

        RunSpineAnimationCo = null;
    }

    /// <summary>
    /// Waits until the frame loop has a current mega frame, then jumps there. It is ignored when
    /// the story has no pause points or click mode, or when the target is the last mega frame.
    /// </summary>
    public void SetSlide(int megaFrameIdx)
    {
        StartCoroutine(SetSlideIe(megaFrameIdx));
    }

    IEnumerator SetSlideIe(int megaFrameIdx)
    {
        while (curMegaFrameIdx == -1)
        {
            yield return null;
        }
        if (!task.pauseAtFrameEnds && pauseRegionsLst.Count == 0 && !isClickAnimAndFramePaused) yield break;

        if ( megaFrameIdx >= megaFramesData.Count - 1 || curMegaFrameIdx < 0) yield break;

        RestartCamera(megaFrameIdx);
    }

    /// <summary>
    /// Advances to the next mega frame and returns whether the step was taken. It returns false
    /// when the story has no pause points or click mode or has not started, and also at the last
    /// frame outside click mode. At the last frame in click mode it marks the frame clickable and
    /// then either resumes a pause or skips the clock, audio and animations to their end. A
    /// finished Done story returns false.
    /// </summary>
    public override bool NextSlide()
    {
        if (!task.pauseAtFrameEnds && pauseRegionsLst.Count == 0 && !isClickAnimAndFramePaused || curMegaFrameIdx < 0)
            return false;

        if (curMegaFrameIdx >= megaFramesData.Count - 1)
        {
            if (isClickAnimAndFramePaused)
            {
                lastFrameClickable = true;
                if (_PauseMoving)
                {
                    if (CurrStatus == TaskResult.Status.Done)
                    {
                        task.clickAnimTime += Time.realtimeSinceStartup - startTimeClickAnimPause;
                        startTimeClickAnimPause = 0;
                        return false;
                    }
                    DoPause(false);
                }
                else
                {
                    voiceOverDummy.time = megaFramesData[curMegaFrameIdx].end_timestamp - 0.1f;
                    if (CyvibexController.voiceOverAudio.audioSource != null)
                        CyvibexController.voiceOverAudio.audioSource.time = CyvibexController.voiceOverAudio.audioSource.duration - 0.1f;
                    StopAllSpineAudio();
                    SetAnimationsToEnd();

                    if (endPlay && CurrStatus == TaskResult.Status.Done)
                        return false;
                }
                return true;
            } 
            return false;
        }


        if (!CyvibexController.isWebGl)
        {
            RestartCamera(curMegaFrameIdx + 1);
        }
        return true;
    }

    /// <summary>
    /// Steps back one mega frame, returning false when there are no pause points or already at the
    /// first one; on WebGL it reports success without jumping.
    /// </summary>
    public override bool PrevSlide()
    {
        if (!task.pauseAtFrameEnds && pauseRegionsLst.Count == 0 && !isClickAnimAndFramePaused)
            return false;

        if (curMegaFrameIdx <= 0)
            return false;

        if (!CyvibexController.isWebGl)
        {
            RestartCamera(curMegaFrameIdx - 1);
        }

        return true;
    }

    /// <summary>
    /// The tap timer starts at startTargetTime (5 s) so the controls hide some time after start.
    /// </summary>
    float targetTime = startTargetTime;

    /// <summary>
    /// Distinct animation names already clicked, so clickedPointsCount counts each clickable item
    /// once while clicksTotalCount counts every click.
    /// </summary>
    List<string> animNameClickedList = new List<string>();
    /// <summary>
    /// Mega frame indices that pause at their end; non-empty means the story has pause points for
    /// NextSlide, PrevSlide and SetSlide.
    /// </summary>
    List<int> pauseRegionsLst = new List<int>();

    /// <summary>
    /// Crystal score collected in stories with pause points; a positive value makes the end of
    /// playback update the diamond score panel.
    /// </summary>
    private int taskAdditionalScoreStock = 0;
    /// <summary>
    /// A crystal click resumes a paused story, banks the score when the story has pause points, and
    /// always adds it to the task's extra score.
    /// </summary>
    private void OnClickScCrystal(int crystalScore, float locXpos, int idx)
    {
        if (_PauseMoving)
        {
            DoPause(false);
        }
        if (task.pauseAtFrameEnds || pauseRegionsLst.Count > 0)
        {
            taskAdditionalScoreStock += crystalScore;
        }
        AddTaskAdditionalScore(crystalScore);
    }

    /// <summary>
    /// Finds the skeleton of the story image whose spine has spineId and returns its animation
    /// control. trIdx is the track of the first animation named animName, or 0 when none matches.
    /// Returns null when no image has that spine or its id is missing from animationsIdMap.
    /// </summary>
    protected SpineAnimControl GetAnimControlObjBySpineId(int spineId, string animName, out int trIdx)
    {
        trIdx = 0;
        for (int i = 0; i < task.storyImages.Length; i++)
        {
            var ss = task.storyImages[i].storySpine;
            if (ss != null && ss.id == spineId)
            {
                string imId = task.storyImages[i].id;
                if (task.animationsIdMap.ContainsKey(imId))
                {
                    // get tr idx
                    for(int j = 0; j < ss.animTS.Length; j++)
                    {
                        if (ss.animTS[j].animName == animName)
                        {
                            trIdx = ss.animTS[j].trackIdx;
                            break;
                        }
                    }
                    return skeletonObjs[task.animationsIdMap[imId]].GetComponent<SpineAnimControl>();
                }
            }

        }
        return null;
    }

    /// <summary>
    /// Handles a click routed from a Visibility component: negative indices are ignored. The image
    /// pulses to 1.25 scale and back in two 0.15 s yoyo loops, and its select animation plays as a
    /// counted click. A random xylophone note plays when any data entry contains "soundeffect".
    /// </summary>
    protected virtual bool OnClickVisibility(int itemIdx)
    {
        if (itemIdx < 0)
            return false;

        var item = task.storyImages[itemIdx];

        images[itemIdx].transform.DOScale(1.25f, 0.15f).SetLoops(2, LoopType.Yoyo);

        PlaySelectAnim(item, true, true);

        if (item.dataArr != null)
        {
            foreach (var s in item.dataArr)
            {
                if(s.IndexOf("soundeffect") > -1)
                {
                    CyvibexController.soundControl.PlayRandomAudio(CyvibexController.soundControl.notes, "xylophone_");
                    break;
                }
            }
        }

        return true;
    }


    /// <summary>
    /// Plays the item's animation, or its unselected variant with a trailing "_", on the skeleton
    /// bound to animSpineId, only if that animation exists. Clickable calls add to the total click
    /// count and, the first time an animation name is clicked, to the clicked points count.
    /// </summary>
    protected void PlaySelectAnim(storyImage storyItem, bool selected, bool isClickable = false)
    {
        if (storyItem.animSpineId > -1 && !string.IsNullOrEmpty(storyItem.animName))
        {
            string anim = storyItem.animName + (selected ? "" : "_");
            SpineAnimControl animControl;
            int trIdx;
            animControl = GetAnimControlObjBySpineId(storyItem.animSpineId, storyItem.animName, out trIdx);
            if (animControl != null && animControl.CheckAnimExist(anim))
            {
                animControl.StopAnimIm(anim);
                animControl.PlayAnim(-1, anim, false);

                if (isClickable)
                {
                    task.clicksTotalCount++;
                    if (!animNameClickedList.Contains(anim))
                    {
                        task.clickedPointsCount++;
                        animNameClickedList.Add(anim);
                    }
                }
            }
        }
    }

    void OnEndSpineAnimSequence(bool pause)
    {
    }


    /// <summary>
    /// Sets the pause.
    /// </summary>
    public override void SetPause(bool value)
    {
        // Resuming is refused while NaviPanel is showing or shown. Pausing in timeline mode also
        // pauses the voiceover and one-shot sources. When the story holds no pause of its own, the
        // external DoPause path is used so isInternalPause is untouched; otherwise only the
        // forward button timer follows the user's pause. Crystal blinking is paused or resumed
        // too.
        if (!value)
        {
            if (NaviPanel.IsInstance)
                if (NaviPanel.Instance.State == DraggingHandler.StateOfShow.Showing || NaviPanel.Instance.State == DraggingHandler.StateOfShow.Shown)
                {
                    return;
                }
        }
        _pause = value;
        DoPauseEffects(value);

        if (isTimelineNotAudio)
        {
            if (value)
            {
                if (CyvibexController.voiceOverAudio.audioSource != null && CyvibexController.voiceOverAudio.IsPlaying())
                    CyvibexController.voiceOverAudio.PauseAudio(0f);
                CyvibexController.voiceOverAudio.PauseAllAudioSrsOncePlay(true);
            }
            else
            {
                if (CyvibexController.voiceOverAudio.audioSource != null && CyvibexController.voiceOverAudio.IsPausing())
                    CyvibexController.voiceOverAudio.UnPauseAudio();
                CyvibexController.voiceOverAudio.PauseAllAudioSrsOncePlay(false);
            }
        }

        if (!isInternalPause)
        {
            DoPause(value, true);
        }
        else
        {
            if(frwButtonTScript != null)
                frwButtonTScript.timPaused = value;
        }

        if (skeletonObjs != null)
        {
            for (int i = 0; i < skeletonObjs.Length; i++)
            {
                if (skeletonObjs[i] != null)
                {
                    CrystalScrt[] crystals = skeletonObjs[i].GetComponentsInChildren<CrystalScrt>();
                    if (crystals != null)
                    {
                        for (int j = 0; j < crystals.Length; j++)
                        {
                            crystals[j].SetPause(value);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Result save.
    /// </summary>
    public override void SaveResult()
    {
        // Without a task nothing is saved. Outside preview, a positive extra score shows the
        // crystal score on exit, unless this is a preroll worth no points or the task jumps to
        // another task. The stored result is then replaced with a new one for this task and saved.
        if (task == null)
        {
            Debug.LogWarning("no task init, can't save result!");
            return;
        }

        if (!PreviewMode)
        {
            if (TaskAdditionalScore > 0)
            {
                if (task.flow != Task.Flow.Preroll || task.points != 0)
                {
                    if (task.gotoTaskId == -1)
                    {
                        bShowCrystallScoreOnExit = true;
                    }
                }
            }
        }

        result = new TaskAnimatedStoryResult(task.taskId);
        SaveCurrentResult(result);
    }

    /// <summary>
    /// For animated stories: normally, once Done or under AutoTest with the progress bar not
    /// hidden, it points the hand hint at the forward button, and otherwise stops the hint. In
    /// crystal mode it plays a one-shot hand motion from the finish position down to just below the
    /// crystal and clears the crystal flag. Returns true for animated stories; other stories use
    /// the base helper.
    /// </summary>
    protected override bool AnimHelper()
    {
        if (CurrentTask.isAnimatedStory)
        {
            if (!isHelperAnimForCrystal)
            {
                if (CurrStatus == TaskResult.Status.Done
                    || Settings.AutoTest
                    )
                {
                    if (animStoryProgress == null || animStoryProgress.State != AnimStoryProgress.ShowMode.hidden)
                    {
                        CyvibexController._LessonNavigation.AnimHelperToFwd(0f);
                        return true;
                    }
                }
                HandHelper.AnimHelperStop();
            }
            else
            {
                HandHelper.Instance.Show(new Vector3(hangHelperFinishPosition.x, hangHelperFinishPosition.y, CyvibexController.handPosZ), Quaternion.identity);
                Vector3 st_pos = crystalPosition;
                Vector3 end_pos = st_pos;
                end_pos.y -= (HandHelper.size.y / 2f);
                HandHelper.Instance.AnimHelper(st_pos, end_pos, Vector3.zero, "move1(0.5);clreal(0.5);move2(0.5);call(end);", false, delegate (string s)
                {
                    if (s == "end")
                        HandHelper.AnimHelperStop();
                });
                isHelperAnimForCrystal = false;
            }
            return true;
        }
        return base.AnimHelper();
    }

    /// <summary>
    /// Restores the border sprite changed in SetAreas, stops every coroutine on this script, and
    /// destroys the progress bar, the wizard particles and any one-shot voiceover sources.
    /// </summary>
    protected override void OnDestroyTask()
    {
        base.OnDestroyTask();
        if (Main.borderSpr != null)
        {
            Main.borderSpr.transform.localScale = new Vector3(1f, 1f, 1f);
            Vector3 lpos = Main.borderSpr.transform.localPosition;
            lpos.y = 0f;
            Main.borderSpr.transform.localPosition = lpos;
        }
        base.StopAllCoroutines();
        if (animStoryProgress != null)
            animStoryProgress.DestroyGO();
        if (pLightSnow != null)
            Destroy(pLightSnow);
        if (CyvibexController.voiceOverAudio != null)
            CyvibexController.voiceOverAudio.DestroyAllAudioSrsOncePlay();
    }
}
}
