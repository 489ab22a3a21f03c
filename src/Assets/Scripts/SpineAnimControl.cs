/*
 * Drives one Spine skeleton within a task, playing animations and the sound and text tied to them.
 * InitAnimations keeps the task's animation groups meant for this skeleton, either by transform
 * name or "any", and starts each group's first animation. It then holds the skeleton at time scale
 * 0 until a play method sets a speed. Every play path sends animations to tracks through
 * SetTrackIdx, which stores one track per animation name in settedAnims. Spine callbacks hooked in
 * InitEvents let Start wait for bounding-box colliders before text fields are placed and event
 * handling turns on. Custom events play audio or set localized text, and Complete stops the audio
 * an animation started.
 */
using Spine;
using Spine.Unity;
using Cyvibex.IO;
using Cyvibex.Models.TaskParts;
using Cyvibex.TaskScripts;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;


public class SpineAnimControl : MonoBehaviour
{
    /// <summary>
    /// Assigned in InitEvents, so Init or InitAnimations must run before any method that uses it.
    /// </summary>
    SkeletonAnimation skeletonAnimation;
    private string currentAnimationName;


    public int currentAnimationInx = 0;
    /// <summary>
    /// Maps an event audio path to a streaming audio source id. HandleAnimationStateEvent plays
    /// from these cached ids, and DestroyAllAudioSrsOncePlay destroys each one and empties the
    /// table.
    /// </summary>
    [NonSerialized]
    public Hashtable audios;

    /// <summary>
    /// Groups from the SpineTask whose skeleton_name is this transform's name or "any". The list
    /// index of a group also serves as its default track index in PlayNext, PlayNext2 and
    /// SetAnimationToEnd.
    /// </summary>
    private List<animGroup> animGroupSkeleton = null;
    private animBinding[] animBindings;
    private animFrame[] animFrames;


    /// <summary>
    /// Filled once by InitFollowers and null until then, which LateUpdate and the event handler
    /// check for.
    /// </summary>
    BoundingBoxFollower[] followers;
    private SkeletonRenderer skeletonRenderer;

    /// <summary>
    /// Depth step between bounding-box followers. LateUpdate multiplies it by each follower's
    /// computed rank.
    /// </summary>
    private float zSpacing = 0.01F;
    /// <summary>
    /// Text objects registered by AddAllFields; OnDestroy destroys them.
    /// </summary>
    private List<GameObject> oTextFields = new List<GameObject>();
    /// <summary>
    /// Concatenated draw-order slot names from the previous frame. LateUpdate compares it with
    /// slotsNames so that depth is recomputed only when the draw order changes.
    /// </summary>
    private string slotsNamesLast = "";
    private string slotsNames = "";

    /// <summary>
    /// Key is the playback id returned by voiceOverAudio and value is the name of the animation
    /// whose event started it. This lets audio be stopped per animation.
    /// </summary>
    private Hashtable spineAudiosForStopIdxs = new Hashtable();

    /// <summary>
    /// Text waiting for the folder or text box. SetAnimationToEnd fills it, and AddAllFields shows
    /// it and then empties it.
    /// </summary>
    private string folderText = "";


    /// <summary>
    /// Animation name mapped to the Spine track index it was last put on, with one entry per name.
    /// StopAnim and StopAnimIm remove single entries and StopAllAnim clears all of them.
    /// </summary>
    [NonSerialized]
    public Hashtable
      settedAnims = new Hashtable();

    /// <summary>
    /// Normalized bounding-box names that PlayNext or PlayNext2 found a group for, each stored
    /// once.
    /// </summary>
    private List<string> oBBoxes = new List<string>();

    // SpineTask exchange
    private SpineTask spineTask;

    public Vector2 canvasCentre;

    /// <summary>
    /// ePlaySequence raises this at the end of a sequence when the crystal has a name and do_pause
    /// is set, passing do_pause as pause.
    /// </summary>
    public delegate void EndSequence(bool pause);
    public static event EndSequence OnEndSequence = null;

    void Start()
    {

    }



    /// <summary>
    /// While true, the elapsed-time counters in ePlaySequence stop advancing. Waits based on
    /// WaitForSeconds are not affected.
    /// </summary>
    private bool _pause = false;
    private bool isInit = false;
    /// <summary>
    /// Gates HandleAnimationStateEvent. AddAllFieldsCo sets it once the colliders have been awaited
    /// and the text fields are placed.
    /// </summary>
    private bool isAnimationLoadFinished = false;
    private bool muteSpineAudio = false;
    /// <summary>
    /// Last requested playback speed. SetPause(false) restores it.
    /// </summary>
    private float currentTimeScale = 1;
    /// <summary>
    /// Returns true so that InitAnimations can store the result in isInit and skip wiring a second
    /// time.
    /// </summary>
    public bool Init()
    {
        InitEvents();
        InitFollowers();

        return true;
    }
    /// <summary>
    /// Each call adds another subscription to all four callbacks, which is why InitAnimations runs
    /// it only once through the isInit guard.
    /// </summary>
    public void InitEvents()
    {
        skeletonAnimation = GetComponent<SkeletonAnimation>();

        skeletonAnimation.state.Complete += OnComplete;
        skeletonAnimation.state.Start += OnStart;
        skeletonAnimation.state.End += OnEnd;
        skeletonAnimation.state.Event += HandleAnimationStateEvent;
    }
    public bool MuteSpineAudio
    {
        get
        {
            return muteSpineAudio;
        }
        set
        {
            muteSpineAudio = value;
        }
    }
    #region Events

    /// <summary>
    /// Does nothing until isAnimationLoadFinished. An event carrying an audio path plays sound and
    /// skips the text branch. Otherwise non-empty event text is put on the first follower whose
    /// slotName occurs inside the event name.
    /// </summary>
    public void HandleAnimationStateEvent(TrackEntry trackEntry, Spine.Event e)
    {

        string audio_path = e.Data.AudioPath;
        float volume = e.Data.Volume;
        string text = e.Data.String;
        string name = e.Data.Name;
        int Int = e.Data.Int;// 1 - show, 0 - hide


        if (isAnimationLoadFinished)
        {

            if (!string.IsNullOrEmpty(audio_path))
            {
                // The name is captured now so that audio loaded later can still be tied to the
                // animation that fired the event.
                string anim_name = trackEntry.Animation.name;
                if (audios == null || !audios.Contains(audio_path))
                {
                    // A path not cached in audios is reduced to its file name plus the platform
                    // audio extension. For example, "sfx/door.wav" becomes "door." followed by
                    // that extension.
                    audio_path = Path.GetFileNameWithoutExtension(audio_path) + "." + CommonUtils.GetAudioFormatExtension();

                    audio_path = CyvibexController._LessonScene != null ? CyvibexController._LessonScene.lesson.audiosPath + audio_path : audio_path;
                    // Loading is asynchronous, so MuteSpineAudio is checked inside the callback at
                    // the moment the source arrives, not when the event fired.
                    Storage.GetAudioSource(audio_path, (audioSource) =>
                    {
                        if (audioSource != null && anim_name != null && !MuteSpineAudio)
                        {
                            PlayAudioSource(audioSource, anim_name, volume);
                        }
                    });
                }
                else
                {
                    if (!MuteSpineAudio)
                    {
                        StreamingAudioSourceInterop audio_source = StreamingAudioSourceInterop.GetById((int)audios[audio_path]);
                        if (audio_source != null && anim_name != null)
                        {
                            PlayAudioSource(audio_source, anim_name, volume);
                        }
                    }
                }
            }
            else if (!string.IsNullOrEmpty(text) && followers != null && followers.Length > 0)
            {
                if (!string.IsNullOrEmpty(name))
                {
                    foreach (BoundingBoxFollower follower in followers)
                    {
                        // Substring match: a follower with slotName "box1" matches an event named
                        // "show_box1". The loop stops at the first match even when that follower
                        // has no text component.
                        if (name.IndexOf(follower.slotName) > -1)
                        {
                            ISunText iText = follower.transform.GetComponentInChildren<ISunText>();
                            if (iText != null)
                            {
                                string textFinal = Cyvibex.L10n.Localization.Translate(text);
                                // An Int of 1 shows the localized text and any other value clears
                                // the field.
                                iText.text = Int == 1 ? textFinal : string.Empty;
                                break;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Plays the source once through the shared voice-over player and records the returned id
    /// against the animation name. If the id is already recorded, the earlier name is kept.
    /// </summary>
    private void PlayAudioSource(StreamingAudioSourceInterop audioSource, string animName, float audioVolume)
    {
        if (audioSource != null && gameObject != null && this != null)
        {
            int idx = CyvibexController.voiceOverAudio.PlayNewAudioSourceOnce(audioSource, audioVolume);
            if (!spineAudiosForStopIdxs.Contains(idx))
            {
                spineAudiosForStopIdxs.Add(idx, animName);
            }
        }
    }
    /// <summary>
    /// Stops every recorded playback tied to animName. Keys are collected first and removed
    /// afterwards because a Hashtable cannot be changed while it is being enumerated.
    /// </summary>
    public void StopSpineAudio(string animName)
    {
        if (spineAudiosForStopIdxs.Count > 0)
        {
            List<int> keysForRemove = new List<int>();
            foreach (DictionaryEntry de in spineAudiosForStopIdxs)
            {
                if ((string)de.Value == animName)
                {
                    int id = (int)de.Key;
                    StreamingAudioSourceInterop.GetById(id).Stop();
                    keysForRemove.Add(id);
                }

            }
            foreach (int key in keysForRemove)
            {
                spineAudiosForStopIdxs.Remove(key);
            }
        }
    }
    public void DestroyAllAudioSrsOncePlay()
    {
        // Unity's overloaded equality makes this false on a destroyed component. The call also
        // stops pending sequence, bind and text-wait coroutines on this component.
        if (this != null)
        {
            StopAllCoroutines();
        }
        if (audios != null)
        {
            foreach (DictionaryEntry de in audios)
            {
                StreamingAudioSourceInterop.DestroyById((int)de.Value);
            }
            audios.Clear();
        }
        if (spineAudiosForStopIdxs != null)
        {
            spineAudiosForStopIdxs.Clear();
        }

    }
    private void InitFollowers()
    {
        followers = gameObject.GetComponentsInChildren<BoundingBoxFollower>();
        skeletonRenderer = GetComponent<SkeletonRenderer>();
    }

    /// <summary>
    /// Rebuilds the draw-order signature every frame but repositions followers only when it differs
    /// from the last one. For each slot index, each skin and each bounding-box attachment of that
    /// slot, any follower named like the draw-order slot at that index gets a depth offset.
    /// </summary>
    public virtual void LateUpdate()
    {
        if (followers != null && skeletonRenderer != null)
        {
            Skeleton skeleton = skeletonRenderer.skeleton;
            if (skeleton == null || skeleton.Slots == null) return;
            slotsNames = "";
            for (int si = 0; si < skeleton.DrawOrder.Items.Length; si++)
            {
                slotsNames = slotsNames + skeleton.DrawOrder.Items[si].data.Name;
            }

            if (slotsNames != slotsNamesLast)
            {
                slotsNamesLast = slotsNames;
                for (int i = 0; i < skeleton.Slots.Count; i++)
                {
                    foreach (Skin skin in skeleton.Data.Skins)
                    {

                        List<string> attachments = new List<string>();
                        skin.FindNamesForSlot(i, attachments);
                        foreach (string attachmentName in attachments)
                        {

                            if (skin.GetAttachment(i, attachmentName) is BoundingBoxAttachment)
                            {

                                for (int j = 0; j < followers.Length; j++)
                                {
                                    if (skeleton.DrawOrder.Items[i].data.Name == followers[j].name)
                                    {
                                        Vector3 tmpPos = followers[j].transform.localPosition;
                                        // Worked example with 10 slots, 3 followers and i = 5: the
                                        // rank is 5 - (10 - 3) + 1 = -1, so z = -0.01 × -1 = 0.01.
                                        tmpPos.z = -zSpacing * (i - (skeleton.Slots.Count - followers.Length) + 1);
                                        followers[j].transform.localPosition = tmpPos;
                                    }
                                }
                            }
                        }

                    }
                }
            }
        }
    }

    /// <summary>
    /// Every track start launches a fresh AddAllFieldsCo.
    /// </summary>
    public void OnStart(TrackEntry trackEntr)
    {
        StartCoroutine(AddAllFieldsCo());
    }
    public void OnComplete(TrackEntry trackEntr)
    {
        string anim_name = trackEntr.Animation.name;

        StopSpineAudio(anim_name);
    }
    public void OnEnd(TrackEntry trackEntr)
    {

    }
    /// <summary>
    /// Polls once per frame for up to 300 frames until every follower reports a CurrentCollider.
    /// With no followers it runs all 300 frames. It then waits one more frame, places the text
    /// fields and turns on event handling.
    /// </summary>
    private IEnumerator AddAllFieldsCo()
    {
        for (int i = 0; i < 300; i++)
        {
            yield return null;
            if (followers != null && followers.Length > 0)
            {
                bool isColliderNull = false;
                foreach (BoundingBoxFollower follower in followers)
                {
                    if (follower.CurrentCollider == null)
                    {
                        isColliderNull = true;
                        break;
                    }
                }
                if (!isColliderNull)
                {
                    break;
                }
            }
        }
        // wait slot colliders load
        yield return null;
        AddAllFields();

        isAnimationLoadFinished = true;
    }
    /// <summary>
    /// Only followers whose slotName contains "folder" or "text_box" and that already have a
    /// collider qualify. Because the index restarts at 0 for each follower, the check compares the
    /// registered count with zero.
    /// </summary>
    private void AddAllFields()
    {
        int oTextField_inx = 0;
        if (followers != null && followers.Length > 0)
        {
            foreach (BoundingBoxFollower follower in followers)
            {
                oTextField_inx = 0;
                PolygonCollider2D collider = follower.CurrentCollider;
                if ((follower.slotName.IndexOf("folder") > -1) || (follower.slotName.IndexOf("text_box") > -1))
                {
                    if (collider != null)
                    {
                        if (oTextFields.Count <= oTextField_inx)
                        {
                            // Expects a child named "oTextF" under the follower. Its x is aligned
                            // to the follower's local x and its y is set to 0.
                            Transform oTextF = follower.transform.Find("oTextF");
                            Vector2 oTextF_pos = oTextF.localPosition;
                            oTextF_pos.x = follower.transform.localPosition.x;
                            oTextF_pos.y = 0;
                            oTextF.localPosition = oTextF_pos;
                            oTextF.GetComponent<ISunText>().FontSize(50f, 15f);
                            oTextF.GetComponent<ISunText>().text = folderText;
                            // The pending text is consumed by the first newly registered field.
                            // The fallback below therefore only fires when no field was registered
                            // in this pass.
                            folderText = "";
                            oTextFields.Add(oTextF.gameObject);
                        }
                        else
                        {
                            if (!oTextFields[oTextField_inx].activeSelf)
                                oTextFields[oTextField_inx].SetActive(true);
                        }
                        oTextField_inx++;
                    }
                }
                oTextField_inx = 0;
            }
            if (folderText != "")
            {
                // Falls back to the skeleton's own text_box or folder_box child for text that no
                // registered field took.
                Transform folder_box_tf = GetTextBoxTrf();

                if (folder_box_tf != null)
                {
                    var textField = folder_box_tf.GetComponentInChildren<ISunText>();
                    if (textField != null)
                    {
                        textField.text = folderText;
                    }
                    else
                    {
                        Debug.LogWarning("folder_box is null!!!");
                    }
                }
            }
        }
    }
    /// <summary>
    /// Releases cached audio and destroys the text objects this component registered.
    /// </summary>
    private void OnDestroy()
    {
        DestroyAllAudioSrsOncePlay();

        for (int i = 0; i < oTextFields.Count; i++)
        {
            Destroy(oTextFields[i]);
        }
        oTextFields.Clear();
    }

    /// <summary>
    /// Returns the draw-order slot name at each index whose slot has a bounding-box attachment. The
    /// name is added once per matching attachment in each skin, so names can repeat, and empty
    /// split entries are dropped.
    /// </summary>
    private string[] GetDrawOrderNameBoundBox()
    {
        string drawOrderName = "";
        Skeleton skeleton = GetComponent<SkeletonRenderer>().skeleton;
        for (int i = 0; i < skeleton.Slots.Count; i++)
        {
            foreach (Skin skin in skeleton.Data.Skins)
            {

                List<string> attachments = new List<string>();
                skin.FindNamesForSlot(i, attachments);
                foreach (string attachmentName in attachments)
                {

                    if (skin.GetAttachment(i, attachmentName) is BoundingBoxAttachment)
                    {
                        drawOrderName = drawOrderName + skeleton.DrawOrder.Items[i].data.Name + ";";
                    }
                }

            }
        }
        return drawOrderName.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
    }

    #endregion

    #region Animations

    /// <summary>
    /// init bindAnimation, camera point and etc
    /// (from json)
    /// Inits the bindings.
    /// </summary>
    /// <param name="_animBindings">animBindings.</param>
    public void InitAnimations(animBinding[] _animBindings, Transform taskTransform)
    {
        // The result is stored so that later calls do not subscribe to the Spine events again.
        if (!isInit)
            isInit = Init();

        spineTask = taskTransform.GetComponent<SpineTask>();

        animBindings = _animBindings;
        animGroupSkeleton = new List<animGroup>();
        if (spineTask != null && spineTask.animGroups != null)
            for (int i = 0; i < spineTask.animGroups.Length; i++)
            {
                // Group order is kept, and that order fixes each group's list index and therefore
                // its default track.
                if (spineTask.animGroups[i].skeleton_name == transform.name)
                {
                    animGroupSkeleton.Add(spineTask.animGroups[i]);
                }
                else if (spineTask.animGroups[i].skeleton_name == "any")
                {
                    animGroupSkeleton.Add(spineTask.animGroups[i]);
                }
            }
        if (animGroupSkeleton.Count > 0)
        {
            bool animates = false;
            for (int group_i = 0; group_i < animGroupSkeleton.Count; group_i++)
            {
                // Restarts each group at its first animation name, which is played with the
                // group's list index as the requested track.
                animGroupSkeleton[group_i].inxAnim = 0;
                string anim_name = animGroupSkeleton[group_i].anim_names[animGroupSkeleton[group_i].inxAnim];
                if (CheckAnimExist(anim_name))
                {
                    SetAnimation(ref group_i, animGroupSkeleton[group_i].anim_names[animGroupSkeleton[group_i].inxAnim]);
                    animates = true;
                }
                else
                {
                    Dbg.LogDevWarning(string.Format("animation {0} not exist!!", anim_name), "animation not exist", skeletonRenderer.name, true);
                }
            }
        }
        // Finally puts the data's first animation on track 0 and sets time scale to 0, so nothing
        // moves until a play method sets a speed.
        SetFirstAnimToStart(false);
    }

    public void InitAnimation()
    {
        skeletonAnimation.Initialize(true);
    }
    /// <summary>
    /// Picks the animation at index 0 of the skeleton data. With no animations only the time scale
    /// changes. The parameter hides the field of the same name and, when true, reinitializes the
    /// skeleton first.
    /// </summary>
    public void SetFirstAnimToStart(bool isInit = true)
    {
        if (skeletonAnimation.skeletonDataAsset.GetSkeletonData(true).Animations.Count > 0)
        {
            string animationName = skeletonAnimation.skeletonDataAsset.GetSkeletonData(true).Animations.Items[0].name;
            if (isInit) { skeletonAnimation.Initialize(true); }

            int trackIndex = 0;
            SetAnimation(ref trackIndex, animationName);
        }

        skeletonAnimation.timeScale = currentTimeScale = 0;
    }

    /// <summary>
    /// Returns at once; the sequence runs in a coroutine.
    /// </summary>
    public void PlaySequenceEx(int trackIndex, string[] anim_names, animFrame.cCrystal dCrystal)
    {
        StartCoroutine(ePlaySequence(trackIndex, anim_names, dCrystal));
    }
    /// <summary>
    /// Plays each name in turn and waits for it. If a binding lists the name as caller, the called
    /// animation is started on the other track 0/1 and the caller waits caller_delay + 0.05 s. The
    /// caller then clears all tracks, plays and waits its length + 0.05 s. Example: caller_delay 1
    /// and a 2 s animation give waits of 1.05 s and then 2.05 s.
    /// </summary>
    private IEnumerator ePlaySequence(int trackIndex, string[] anim_names, animFrame.cCrystal dCrystal)
    {
        float elapsedTime = 0;
        for (int ii = 0; ii < anim_names.Length; ii++)
        {
            float caller_delay = 0;
            bool animBind = false;
            if (animBindings != null)
            {
                for (int i = 0; i < animBindings.Length; i++)
                {
                    if (animBindings[i].anim_caller == anim_names[ii])
                    {
                        string anim_name_called = animBindings[i].anim_called;
                        StartCoroutine(AnimBind(trackIndex, anim_name_called, animBindings[i].called_delay));
                        animBind = true;
                        caller_delay = animBindings[i].caller_delay;
                        break;
                    }
                }

            }
            float endTime = 0;
            if (animBind)
            {
                elapsedTime = 0;
                while (true)
                {
                    if (!_pause)
                        elapsedTime += Time.deltaTime;
                    if (elapsedTime >= caller_delay + 0.05F)
                        break;
                    yield return null;
                }

                if (CheckAnimExist(anim_names[ii]))
                {
                    StopAllAnim();
                    TrackEntry te = SetAnimation(ref trackIndex, anim_names[ii]);
                    endTime = te.AnimationEnd;
                }
                else
                {
                    Dbg.LogDevWarning(string.Format("animation {0} not exist!!", anim_names[ii]), "animation not exist", skeletonRenderer.name, true);
                }
            }
            else
            {
                if (CheckAnimExist(anim_names[ii]))
                {
                    StopAllAnim();
                    TrackEntry te = SetAnimation(ref trackIndex, anim_names[ii]);
                    // caller_delay is always 0 in this branch, so endTime is just the animation
                    // length.
                    endTime = te.AnimationEnd + caller_delay;
                }
                else
                {
                    Dbg.LogDevWarning(string.Format("animation {0} not exist!!", anim_names[ii]), "animation not exist", skeletonRenderer.name, true);
                }
                caller_delay = 0;
            }
            // Every step forces speed 1 regardless of any earlier time scale. A missing animation
            // leaves endTime at 0, so only 0.05 s passes.
            skeletonAnimation.timeScale = currentTimeScale = 1.0f;
            elapsedTime = 0;
            while (true)
            {
                if (!_pause)
                    elapsedTime += Time.deltaTime;
                if (elapsedTime >= endTime + 0.05F)
                    break;

                yield return null;
            }

        }



        if (dCrystal.name != string.Empty)
        {
            if (dCrystal.do_pause)
                OnEndSequence(dCrystal.do_pause);
        }

    }
    /// <summary>
    /// Runs the called animation on the opposite track: 0 becomes 1, and any other value becomes 0.
    /// The wait uses WaitForSeconds, so SetPause's flag does not hold it back. It also clears all
    /// tracks before playing.
    /// </summary>
    private IEnumerator AnimBind(int trackIndex, string anim_name, float called_delay)
    {
        // если выполняется другая анимация по джисону
        if (trackIndex == 0)
        {
            trackIndex = 1;
        }
        else
        {
            trackIndex = 0;
        }
        yield return new WaitForSeconds(called_delay + 0.05F);
        if (CheckAnimExist(anim_name))
        {
            StopAllAnim();
            SetAnimation(ref trackIndex, anim_name);
        }
        else
        {
            Dbg.LogDevWarning(string.Format("animation {0} not exist!!", anim_name), "animation not exist", skeletonRenderer.name, true);
        }
    }

    /// <summary>
    /// Marks visible every child crystal whose parent is named name, and logs a warning only when
    /// no crystal exists at all.
    /// </summary>
    private void CrystalShow(string name)
    {
        CrystalScrt[] crystalScrts = gameObject.GetComponentsInChildren<CrystalScrt>();
        if (crystalScrts != null && crystalScrts.Length > 0)
        {
            for (int i = 0; i < crystalScrts.Length; i++)
            {
                if (crystalScrts[i].transform.parent.name == name)
                {
                    crystalScrts[i].isVisible = true;
                }
            }
        }
        else
            Debug.LogWarning(" - Not find BoundingBox-collider -> not show Crystal ");
    }

    public bool isBoundBoxTextExist(string boundBoxName)
    {
        // Normalizes names the same way as the play methods: "almaz_2[BoundingBox]" becomes
        // "area_2".
        boundBoxName = boundBoxName.Replace("almaz", "area");
        boundBoxName = boundBoxName.Replace("[BoundingBox]", "");
        // True if any group with that box name has non-empty bboxText; null and "" both count as
        // no text.
        for (int el_adr = 0; el_adr < animGroupSkeleton.Count; el_adr++)
        {
            if (animGroupSkeleton[el_adr].b_box_name == boundBoxName)
            {
                if (animGroupSkeleton[el_adr].bboxText != null && animGroupSkeleton[el_adr].bboxText != "")
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// устаноaть анимацию в конечное состояние
    /// </summary>
    /// <param name="boundBoxName">BoundingBox name</param>
    public void SetAnimationToEnd(string boundBoxName)
    {
        boundBoxName = boundBoxName.Replace("almaz", "area");
        boundBoxName = boundBoxName.Replace("[BoundingBox]", "");

        int trackIndex = -1;
        int idxGroup = -1;
        #region inx_track
        // When several groups share a box name, the last one wins and gives both the track and the
        // group.
        for (int i = 0; i < animGroupSkeleton.Count; i++)
        {
            if (animGroupSkeleton[i].b_box_name == boundBoxName)
            {
                trackIndex = i;
                idxGroup = i;
            }
        }
        #endregion
        if (trackIndex == -1)
        {
            Debug.LogWarning("No animation for boundBoxName = " + boundBoxName);
            return;
        }

        #region animation name

        string anim_name = "";

        if (animGroupSkeleton != null && animGroupSkeleton.Count > 0 && idxGroup < animGroupSkeleton.Count)
        {
            // Wraps a group index that has run past the list back to the first name. This method
            // does not advance the index itself.
            if (animGroupSkeleton[idxGroup].inxAnim >= animGroupSkeleton[idxGroup].anim_names.Length)
                animGroupSkeleton[idxGroup].inxAnim = 0;
            anim_name = animGroupSkeleton[idxGroup].anim_names[animGroupSkeleton[idxGroup].inxAnim];
        }
        else { Debug.LogWarning("animGroups is wrong!"); }

        if (anim_name == "")
        {
            Debug.LogWarning("anim_name is empty!");
            return;
        }

        #endregion

        bool isAnimationPlaying = false;
        if (CheckAnimExist(anim_name))
        {

            StopAllAnim();
            SetAnimation(ref trackIndex, anim_name);
            isAnimationPlaying = true;
        }
        else
        {
            Dbg.LogDevWarning(string.Format("animation {0} not exist!!", anim_name), "animation not exist", skeletonRenderer.name, true);
        }

        if (isAnimationPlaying)
        {
            // A time scale of 1000 makes the animation reach its end on the following frames. The
            // scale stays at 1000 until another method changes it.
            skeletonAnimation.timeScale = 1000;
            skeletonAnimation.state.Update(0);
            // Queued for AddAllFields, which shows it once the colliders are ready.
            folderText = animGroupSkeleton[trackIndex].bboxText;
        }
    }

    /// <summary>
    /// Applies the same 1000× speed-up to whatever is already on the tracks.
    /// </summary>
    public void SetToEnd()
    {
        skeletonAnimation.timeScale = 1000;
        skeletonAnimation.state.Update(0);
    }

    // verA - with delay
    public void PlayNext(string boundBoxName, bool bLoop = false, bool force = false, bool isSingleSkeleton = false, int trackIndexForce = -1, float timeScaleForce = 1)
    {
        StartCoroutine(ePlayNext(boundBoxName, bLoop, force, isSingleSkeleton, trackIndexForce, timeScaleForce));
    }
    /// <summary>
    /// Finds the last group whose box name matches. trackIndexForce overrides the track but not the
    /// group. It plays only when the track is empty or its entry has not advanced (AnimationLast is
    /// 0), unless force is set. It plays the group's current name, updates the box text, sets the
    /// speed and then moves on to the next name.
    /// </summary>
    private IEnumerator ePlayNext(string boundBoxName, bool bLoop, bool force, bool isSingleSkeleton, int trackIndexForce, float timeScaleForce)
    {
        int trackIndex = -1;
        int idxGroup = -1;
        boundBoxName = boundBoxName.Replace("almaz", "area");
        boundBoxName = boundBoxName.Replace("[BoundingBox]", "");
        #region inx_track
        if (trackIndex == -1)
            for (int i = 0; i < animGroupSkeleton.Count; i++)
            {
                if (animGroupSkeleton[i].b_box_name == boundBoxName)
                {
                    if (!oBBoxes.Contains(boundBoxName))
                    {
                        oBBoxes.Add(boundBoxName);
                    }
                    trackIndex = i;
                    idxGroup = i;

                    if (trackIndexForce > -1)
                        trackIndex = trackIndexForce;
                }
            }
        #endregion
        if (trackIndex == -1)
        {
            Debug.Log("!!! No animation for boundBoxName = " + boundBoxName);
            yield break;
        }

        float animationNow = 0;
        if (skeletonAnimation.state.GetCurrent(trackIndex) != null)
            animationNow = skeletonAnimation.state.GetCurrent(trackIndex).AnimationLast;

        // Non-short-circuit OR; both operands are plain values, so the result is the same as ||.
        if ((animationNow == 0) | (force))
        {
            // 1. - ПОЛУЧЕНИЕ ИМЕНИ АНИМАЦИИ
            #region animation name

            string anim_name = "";

            if (animGroupSkeleton != null && animGroupSkeleton.Count > 0 && idxGroup < animGroupSkeleton.Count)
            {
                if (animGroupSkeleton[idxGroup].inxAnim >= animGroupSkeleton[idxGroup].anim_names.Length)
                    animGroupSkeleton[idxGroup].inxAnim = 0;
                anim_name = animGroupSkeleton[idxGroup].anim_names[animGroupSkeleton[idxGroup].inxAnim];
            }
            else { Debug.LogWarning("animGroups is wrong!"); }

            if (anim_name == "")
            {
                Debug.LogWarning("anim_name is empty!");
                yield break;
            }

            #endregion 

            // 2. - ЗАПУСК ДОП. ДВИЖЕНИЙ КАМЕРЫ ИЛИ АНИМАЦИИ (вызываемых из bind)
            #region do bind for anim's
            float caller_delay = 0;
            bool animBind = false;
            if (animBindings != null)
            {
                for (int i = 0; i < animBindings.Length; i++)
                {
                    if (animBindings[i].anim_caller == anim_name)
                    {
                        string anim_name_called = animBindings[i].anim_called;
                        // Bound animations receive the group index as their track hint, not the
                        // forced track.
                        StartCoroutine(AnimBind(idxGroup, anim_name_called, animBindings[i].called_delay));
                        animBind = true;
                        caller_delay = animBindings[i].caller_delay;
                        break;
                    }
                }

            } 
            #endregion

            // 3. - ЗАПУСК АНИМАЦИИ
            #region do animation

            if (animBind)
            {
                // With a binding the caller waits caller_delay + 0.05 s and plays without clearing
                // other tracks. Without a binding all tracks are cleared first.
                yield return new WaitForSeconds(caller_delay + 0.05F);
                if (CheckAnimExist(anim_name))
                {
                    SetAnimation(ref trackIndex, anim_name);
                }
            }
            else
            {
                if (CheckAnimExist(anim_name))
                {
                    StopAllAnim();
                    SetAnimation(ref trackIndex, anim_name);
                }
                caller_delay = 0;
            }
            float endTime = skeletonAnimation.state.GetCurrent(trackIndex).AnimationEnd;


            #endregion
            // 3.1 - текст, если текста нет то busy пусто после завершения анимации.
            #region text reshow
            string textReshow = animGroupSkeleton[idxGroup].bboxText;
            // A null bboxText leaves the text box alone and an empty one clears it at once. Other
            // text appears after the animation's length divided by timeScaleForce: for example, a
            // 3 s animation at speed 2 waits 1.5 s.
            if (textReshow != null)// если определена строка в json
            {
                Transform text_box_tf = GetTextBoxTrf();
                if (textReshow == "")// если строка пуста - показать сразу
                {
                    if (text_box_tf != null)
                    {
                        ISunText iTextField = text_box_tf.GetComponentInChildren<ISunText>();
                        if (iTextField != null)
                        {
                            iTextField.text = textReshow;
                        }
                    }
                }
                else
                {
                    yield return new WaitForSeconds(endTime / timeScaleForce);
                    if (text_box_tf != null)
                    {
                        ISunText iText = text_box_tf.GetComponentInChildren<ISunText>();
                        if (iText != null)
                        {
                            iText.text = textReshow;
                        }
                    }
                }
            }
            #endregion

            // 4. - установка анимации в слой и позиция в сцене timeScaleForce - 1 по умолчанию
            skeletonAnimation.timeScale = currentTimeScale = timeScaleForce;
            // Advances to the next name for the following call. Once it reaches the list length,
            // the next call wraps it back to 0.
            if (animGroupSkeleton[idxGroup].inxAnim < animGroupSkeleton[idxGroup].anim_names.Length)
            {
                animGroupSkeleton[idxGroup].inxAnim++;
            }

        }
    }
    /// <summary>
    /// Prefers a direct child named "text_box" and falls back to "folder_box"; returns null if
    /// neither exists.
    /// </summary>
    private Transform GetTextBoxTrf()
    {
        Transform text_box_tf = transform.Find("text_box");
        if (text_box_tf == null)
        {
            text_box_tf = transform.Find("folder_box");
        }
        return text_box_tf;
    }

    public void PlayNext2(string boundBoxName, bool bLoop = false, bool force = false, bool isSingleSkeleton = false, int trackIndexForce = -1, float timeScaleForce = 1)
    {

        StartCoroutine(ePlayNext2(boundBoxName, bLoop, force, isSingleSkeleton, trackIndexForce, timeScaleForce));
    }
    /// <summary>
    /// Uses the same group lookup and start check as ePlayNext, but queues the group's whole name
    /// list on one track through PlaySequence, with the last name looping. No bindings are used and
    /// inxAnim is only wrapped, never advanced.
    /// </summary>
    private IEnumerator ePlayNext2(string boundBoxName, bool bLoop = false, bool force = false, bool isSingleSkeleton = false, int trackIndexForce = -1, float timeScaleForce = 1)
    {
        int trackIndex = -1;
        int idxGroup = -1;
        boundBoxName = boundBoxName.Replace("almaz", "area");
        boundBoxName = boundBoxName.Replace("[BoundingBox]", "");
        #region inx_track
        if (trackIndex == -1)
            for (int i = 0; i < animGroupSkeleton.Count; i++)
            {
                if (animGroupSkeleton[i].b_box_name == boundBoxName)
                {
                    if (!oBBoxes.Contains(boundBoxName))
                    {
                        oBBoxes.Add(boundBoxName);
                    }
                    trackIndex = i;
                    idxGroup = i;

                    if (trackIndexForce > -1)
                        trackIndex = trackIndexForce;
                }
            }
        #endregion
        if (trackIndex == -1)
        {
            Debug.Log("!!! No animation for boundBoxName = " + boundBoxName);
            yield break;
        }

        float animationNow = 0;
        if (skeletonAnimation.state.GetCurrent(trackIndex) != null)
            animationNow = skeletonAnimation.state.GetCurrent(trackIndex).AnimationLast;

        if ((animationNow == 0) | (force))
        {
            // 1. - ПОЛУЧЕНИЕ ИМЕНИ АНИМАЦИИ
            #region animation name

            string[] anim_names = null;

            if (animGroupSkeleton != null && animGroupSkeleton.Count > 0 && idxGroup < animGroupSkeleton.Count)
            {
                if (animGroupSkeleton[idxGroup].inxAnim >= animGroupSkeleton[idxGroup].anim_names.Length)
                    animGroupSkeleton[idxGroup].inxAnim = 0;
                anim_names = animGroupSkeleton[idxGroup].anim_names;
            }
            else { Debug.LogWarning("animGroups is wrong!"); }

            if (anim_names == null)
            {
                Debug.LogWarning("anim_name is empty!");
                yield break;
            }

            #endregion 

            // 3. - ЗАПУСК АНИМАЦИИ
            #region do animation
            if (CheckAnimExist(anim_names[0]))
            {
                StopAllAnim();
                PlaySequence(trackIndex, anim_names, true);
            }
            // GetCurrent returns the first queued entry, so a delayed text waits only for the
            // first animation's length.
            float endTime = skeletonAnimation.state.GetCurrent(trackIndex).AnimationEnd;
            #endregion
            // 3.1 - текст, если текста нет то busy пусто после завершения анимации.
            #region text reshow
            string textReshow = animGroupSkeleton[idxGroup].bboxText;
            if (textReshow != null)// если определена строка в json
            {
                Transform text_box_tf = GetTextBoxTrf();

                if (textReshow == "")// если строка пуста - показать сразу
                {
                    if (text_box_tf != null)
                    {
                        ISunText iTextField = text_box_tf.GetComponentInChildren<ISunText>();
                        if (iTextField != null)
                        {
                            iTextField.text = textReshow;
                        }
                    }
                }
                else
                {
                    yield return new WaitForSeconds(endTime / timeScaleForce);
                    if (text_box_tf != null)
                    {
                        ISunText iText = text_box_tf.GetComponentInChildren<ISunText>();
                        if (iText != null)
                        {
                            iText.text = textReshow;
                        }
                    }
                }
            }
            #endregion

            // 4. - установка анимации в слой и позиция в сцене timeScaleForce - 1 по умолчанию


            skeletonAnimation.timeScale = currentTimeScale = timeScaleForce;

        }
    }
    /// <summary>
    /// Looks for a child named "folder", unlike GetTextBoxTrf. An empty text leaves the field
    /// unchanged.
    /// </summary>
    public void SetTextToFolder(string text)
    {
        Transform folder_box_tf = transform.Find("folder");
        if (text != "")
            if (folder_box_tf != null)
            {
                ISunText textField = folder_box_tf.GetComponentInChildren<ISunText>();
                if (textField != null)
                {
                    textField.text = text;
                }
            }
    }

    #endregion
    /// <summary>
    /// Pausing sets the skeleton's time scale to 0 and freezes the coroutine counters. Resuming
    /// restores the last requested speed.
    /// </summary>
    public void SetPause(bool value)
    {
        skeletonAnimation.timeScale = value ? 0f : currentTimeScale;
        _pause = value;
    }

    /// <summary>
    /// Exact, case-sensitive linear search over the skeleton data's animation names.
    /// </summary>
    public bool CheckAnimExist(string name)
    {
        foreach (Spine.Animation animation in skeletonAnimation.skeletonDataAsset.GetSkeletonData(true).Animations.Items)
        {
            if (animation.name == name)
                return true;
        }
        return false;
    }
    /// <summary>
    /// Returns the animation name at position inx in the skeleton data; an index out of range
    /// throws.
    /// </summary>
    public string GetAnimsFromSkeleton(int inx)
    {
        return skeletonAnimation.skeletonDataAsset.GetSkeletonData(true).Animations.Items[inx].name;
    }


    #region trackIndex
    /// <summary>
    /// Ref track_index - если -1 - после установки присвоить index - 
    /// - если больше - установить index присвоить в track_index
    /// </summary>
    /// <param name="trackIndex"></param>
    /// <param name="animName"></param>
    private int SetTrackIdx(ref int trackIndex, string animName)
    {
        // The highest track already handed out, or -1 when no names are mapped.
        int max_idx = -1;
        foreach (int val in settedAnims.Values)
        {
            if (val > max_idx)
            {
                max_idx = val;
            }
        }

        // Example with {"idle":0,"walk":2}: a new "jump" with -1 gets track 3, and with 1 it gets
        // track 1 even if another name uses it. "walk" always returns 2 and overwrites the
        // caller's value.
        if (!settedAnims.Contains(animName))
        {
            // задание трека по имени при отсутствии  
            trackIndex = trackIndex > -1 ? trackIndex : max_idx + 1;
            settedAnims.Add(animName, trackIndex);
        }
        else
        {
            // взятие трека по имени, при наличии
            trackIndex = (int)settedAnims[animName];
        }

        return trackIndex;
    }
    /// <summary>
    /// Replaces whatever is on the resolved track, and the ref argument reports the track actually
    /// used.
    /// </summary>
    private TrackEntry SetAnimation(ref int trackIndex, string animName, bool loop = false)
    {
        int trackIdx = SetTrackIdx(ref trackIndex, animName);
        return skeletonAnimation.state.SetAnimation(trackIdx, animName, loop); ;
    }
    /// <summary>
    /// Queues after the current entry on the resolved track instead of replacing it.
    /// </summary>
    private TrackEntry AddAnimation(ref int trackIndex, string animName, bool loop = false, float delay = 0)
    {
        int trackIdx = SetTrackIdx(ref trackIndex, animName);
        return skeletonAnimation.state.AddAnimation(trackIdx, animName, loop, delay); ;
    }
    #endregion

    #region anim ver VS (animation next)
    /// <summary>
    /// Plays the animation.
    /// </summary>
    /// <param name="animName">Name of animation (may be start from 0).</param>
    /// <param name="bLoop">if set to <c>true</c> [b loop].</param>
    public float PlayAnim(int trackIndex, string animName, bool bLoop = false, float playTime = 0, float startTime = 0, float speed = 1)
    {
        // playTime stretches the animation to that many seconds: a 2 s animation with playTime 4
        // gets speed 2 / 4 = 0.5. The speed applies to the whole skeleton, all tracks included.
        // The method returns the unscaled length, or 0 when the animation is missing.
        float m_timeScale = speed;
        if (CheckAnimExist(animName))
        {

            TrackEntry te = SetAnimation(ref trackIndex, animName, bLoop);
            if (startTime > 0)
            {
                te.TrackTime = startTime;
            }
            float animSpan = te.AnimationEnd;
            if (playTime > 0)
            {
                m_timeScale = animSpan / playTime;
            }
            skeletonAnimation.timeScale = currentTimeScale = m_timeScale;
            return animSpan;
        }
        else
        {
            Debug.LogWarning("animation ''" + animName + "'' not exist!!");
        }
        return 0;
    }

    public bool IsPlaying(string animName)
    {
        // Only names mapped in settedAnims can report true. The track must still hold that
        // animation and its track time must be below the animation end.
        if (settedAnims.Contains(animName))
        {
            int trackIndex = (int)settedAnims[animName];
            TrackEntry te = skeletonAnimation.state.GetCurrent(trackIndex);

            if (te != null)
                if ((animName == te.Animation.Name) && (te.TrackTime < te.AnimationEnd))
                {
                    return true;
                };
        }
        return false;

    }
    /// <summary>
    /// Stops the animation's audio, clears its track at once and forgets the name's track mapping.
    /// </summary>
    public void StopAnimIm(string animName)
    {
        StopSpineAudio(animName);
        if (settedAnims.Contains(animName))
        {
            int trackIndex = (int)settedAnims[animName];
            skeletonAnimation.state.ClearTrack(trackIndex);
            settedAnims.Remove(animName);
        }
    }
    /// <summary>
    /// The mapping is removed at once, but the track is cleared one frame later, after an Update(0)
    /// on the state.
    /// </summary>
    public void StopAnim(string animName)
    {
        StopSpineAudio(animName);
        if (settedAnims.Contains(animName))
        {
            int trackIndex = (int)settedAnims[animName];
            StartCoroutine(IeStopAnim(trackIndex));
            settedAnims.Remove(animName);
        }
    }
    private IEnumerator IeStopAnim(int trackIndex)
    {
        skeletonAnimation.state.Update(0);
        yield return null;
        skeletonAnimation.state.ClearTrack(trackIndex);
    }

    /// <summary>
    /// With the map empty, the next animation requested with -1 gets track 0.
    /// </summary>
    public void StopAllAnim()
    {
        skeletonAnimation.state.ClearTracks();
        settedAnims.Clear();
    }



    /// <summary>
    /// Starts at the animation's end and plays it backwards by setting the whole skeleton's time
    /// scale to -1. Returns the animation's length.
    /// </summary>
    public float PlayReverse(int trackIndex, string animName)
    {
        TrackEntry te = SetAnimation(ref trackIndex, animName, false);
        float animSpan = te.AnimationEnd;
        te.TrackTime = animSpan;
        skeletonAnimation.timeScale = currentTimeScale = -1;
        return animSpan;
    }

    /// <summary>
    /// The first name replaces the track and the rest are queued with delay 0; only the last can
    /// loop. Each name goes through SetTrackIdx, so an already mapped name moves trackIndex to its
    /// own track. The return value is the length of the entry now current on that track.
    /// </summary>
    public float PlaySequence(int trackIndex, string[] anim_name, bool isLastLoop = false)
    {
        for (int i = 0; i < anim_name.Length; i++)
        {
            bool isLoop = (i == anim_name.Length - 1) && isLastLoop;
            if (i == 0)
                SetAnimation(ref trackIndex, anim_name[i], false);
            else
                AddAnimation(ref trackIndex, anim_name[i], isLoop, 0);
        }

        return skeletonAnimation.state.GetCurrent(trackIndex).AnimationEnd;
    }
    public void PlayReverseSequence(int trackIndex, string[] anim_names)
    {
        StartCoroutine(ReverseAnims(trackIndex, anim_names));
    }
    /// <summary>
    /// Plays the names from last to first, each starting at its end with time scale -1, and waits
    /// its length in game seconds before starting the previous one.
    /// </summary>
    private IEnumerator ReverseAnims(int trackIndex, string[] anim_names)
    {
        for (int i = anim_names.Length - 1; i >= 0; i--)
        {
            TrackEntry te = SetAnimation(ref trackIndex, anim_names[i]);
            float time = te.AnimationEnd;
            te.TrackTime = time;
            skeletonAnimation.timeScale = currentTimeScale = -1;

            yield return new WaitForSeconds(time);
        }
    }

    #endregion
}
