/*
 * Runs a five-slide system scene that congratulates the learner, shows scores, walks through
 * getting, filling and sending a paper form, and then invites the user to request it, closing with
 * a result such as "back", "forward", "later", "accepted" or "requestReceived". The base scene
 * passes localized strings through SetText and skeleton objects through SetSpineGO, and InitScene
 * then builds the slides, buttons, page dots and panel and slides in the first visible slide.
 * Update drives swipe and button navigation through SlideManage, which calls the per-slide
 * SlideNSetState methods; these build content lazily and start voice-over. Static flags set before
 * the scene opens choose the engagement, by-button or magnet layout, and ClearState resets them on
 * every close. On the last slide, accepting leads through an optional captcha and a web view to a
 * shared email, and each later return to the foreground polls the backend for whether that email
 * arrived.
 */
using System;
using System.Collections;
using System.Text;
using DG.Tweening;
using UnityEngine;
using Spine.Unity;
using Spine;
using Cyvibex.TaskScripts;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Common;
using Cyvibex.Handlers;
using Cyvibex.L10n;
using Cyvibex.Models.Results;
using Cyvibex.Models;
using Cyvibex.Models.Tasks;
using Cyvibex.Models.TaskParts;
using static Cyvibex.Net.Backend;
using Cyvibex.Utils;
using TaskUtils = Cyvibex.TaskScripts.Common.TaskUtils;
using Color = UnityEngine.Color;
using Debug = UnityEngine.Debug;


namespace Cyvibex.Scenes
{
    public class PaperScene : SystemScene
    {        
        /// <summary>
        /// Voice-over frames taken from the current animated-story task. DelayPlay looks up audio
        /// keys in them, and they stay null when voiced system scenes are off.
        /// </summary>
        storyFrame[] movCamFrames;

        /// <summary>
        /// Result string passed to CloseScene. It is set to "engagement", "magnet" or "accepted"
        /// depending on the path, and the back button falls back to "back" while it is empty.
        /// </summary>
        private string response = "";
        /// <summary>
        /// Names the part that is showing ("paperscene_slide1" to "paperscene_slide5" or
        /// "paperscene_magnet") and is passed as the extra argument to every CloseScene call.
        /// </summary>
        private string param = "";

        GameObject bg;
        CustomParticles pEmitter;
        ButtonS_UI backBtn;
        ButtonS_UI acceptBtn;
        ButtonS_UI yesBtn;
        ButtonS_UI laterBtn;
        ButtonS_UI forwardBtn;
        ButtonS_UI backwardBtn;
        ISunText spineText;

        /// <summary>
        /// Localized texts filled by SetText from story image keys; each stays null if its key
        /// never arrives.
        /// </summary>
        string head1Txt;
        string head2Txt;
        string head3Txt;
        string head4Txt;
        string head5Txt;
        string congratsTxt;
        string attentionTxt;
        string yesTxt;
        string noTxt;
        string head1EngmntTxt;
        string laterTxt;
        string acceptTxt;
        string note2Txt;
        string note3Txt;
        string note4Txt;
        string note5Txt;
        string scoreTxt;
        string magnet0Txt;
        string mailBodyTxt;
        string getRequestTxt;
        string capBtnTxt;
        string capQuestionTxt;
        string capAnswerTxt;

        /// <summary>
        /// Reads the age threshold that selects between the under-age and older text variants,
        /// defaulting to 13. It then gives the lesson scene a full-screen 2D box collider and sets
        /// the static flag so that isActive reports true.
        /// </summary>
        protected override void OnStart()
        {
            thresholdAge = Cyvibex.Common.Features.GetInt("thresholdAge", 13);
            CyvibexController._LessonScene.gameObject.AddComponent<BoxCollider2D>().size =
            new Vector2(CyvibexController.ScreenWidth, CyvibexController.ScreenHeight);
            active = true;
        }

        /// <summary>
        /// Maps each story image key to a text field. Paired keys select one variant each: HEAD1
        /// only when TotalProgress is at least 99 and HEAD1B below that; NOTE5 and MAILBODY only
        /// for users younger than thresholdAge, with the B keys for everyone else. With a threshold
        /// of 13, a 12-year-old gets NOTE5 and a 13-year-old gets NOTE5B.
        /// </summary>
        protected override void SetText(storyImage storyImg)
        {
            switch (storyImg.key)
            {
                case "HEAD1_SECTIONDONE": head1EngmntTxt = storyImg.textContent; break;
                case "HEAD1": if (TotalProgress >= 99) head1Txt = storyImg.textContent; break;
                case "HEAD1B": if (TotalProgress < 99) head1Txt = storyImg.textContent; break;
                case "HEAD2": head2Txt = storyImg.textContent; break;
                case "HEAD3": head3Txt = storyImg.textContent; break;
                case "HEAD4": head4Txt = storyImg.textContent; break;
                case "HEAD5": head5Txt = storyImg.textContent; break;
                case "NOTE2": note2Txt = storyImg.textContent; break;
                // NOTE2 and NOTE2C both write note2Txt, so whichever of the two keys arrives later
                // wins.
                case "NOTE2C": note2Txt = storyImg.textContent; break;
                case "NOTE3": note3Txt = storyImg.textContent; break;
                case "NOTE4": note4Txt = storyImg.textContent; break;
                case "NOTE5": if (Settings.UserAge < thresholdAge) note5Txt = storyImg.textContent; break;
                case "NOTE5B": if (Settings.UserAge >= thresholdAge) note5Txt = storyImg.textContent; break;
                // Uppercased once here; InitScene later places it on the kids skeleton's text
                // field.
                case "CONGRATS": congratsTxt = storyImg.textContent.ToUpper(); break;
                case "ATTENTION": attentionTxt = storyImg.textContent; break;
                case "ACCEPT": acceptTxt = storyImg.textContent; break;
                case "YES": yesTxt = storyImg.textContent; break;
                case "LATER": laterTxt = storyImg.textContent; break;
                case "BOARDHEAD": scoreTxt = storyImg.textContent; break;
                case "MAGNET0": magnet0Txt = storyImg.textContent; break;
                case "MAILBODY": if (Settings.UserAge < thresholdAge) mailBodyTxt = storyImg.textContent; break;
                case "MAILBODYB": if (Settings.UserAge >= thresholdAge) mailBodyTxt = storyImg.textContent; break;
                case "CAP_BTN": capBtnTxt = storyImg.textContent; break;
                case "GETREQUEST": getRequestTxt = storyImg.textContent; break;
            }
        }

        /// <summary>
        /// Keeps the area object as the current bubble, makes its text shadow fully transparent
        /// with a zero offset, and empties the text of the first area only.
        /// </summary>
        protected override void SetBubbles(Task.Area areaData, int i)
        {
            bubbleObj = areaData.oArea;
            ISunText text = bubbleObj.GetComponentInChildren<ISunText>();
            text.SetShadow(new Color(0, 0, 0, 0), new Vector2());
            if (i == 0)
                text.text = "";
        }

        /// <summary>
        /// Setting this to true clears by-button mode, and ByButtonMode does the reverse, so after
        /// any setter call at most one of the two is on. Setting either to false leaves the other
        /// unchanged. InitScene reads these statics, so they must be set before the scene
        /// initializes.
        /// </summary>
        public static bool EngagementMode
        {
            get { return engagemenMode; }
            set
            {
                engagemenMode = value;
                if (value)
                    byButtonMode = false;
            }
        }
        public static bool ByButtonMode
        {
            get { return byButtonMode; }
            set
            {
                byButtonMode = value;
                if (value)
                    engagemenMode = false;
            }
        }
        /// <summary>
        /// Independent of the other two modes. When true, InitScene shows the magnet view instead
        /// of the slide sequence.
        /// </summary>
        public static bool ShowMagnet
        {
            get { return showMagnet; }
            set
            {
                showMagnet = value;
            }
        }

        /// <summary>
        /// Reports the static active flag, which OnStart and InitScene set and ClearState clears
        /// when the scene closes.
        /// </summary>
        public static bool isActive
        {
            get { return active; }
        }

        /// <summary>
        /// Skeleton objects handed over by SetSpineGO by index; InitScene makes kidsSpine2 as a
        /// clone of kidsSpine.
        /// </summary>
        GameObject kidsSpine;
        GameObject kidsSpine2;
        GameObject getBlankSpine;
        GameObject fillBlankSpine;
        GameObject sendBlankSpine;
        GameObject magnetSpine;
        GameObject giveDeviceSpine;

        /// <summary>
        /// Assigns incoming skeletons by position: 0 kids, 1 fill, 2 send, 3 get, 4 magnet, 5
        /// device handover. Index 0 is needed to enter the block, and each later index is optional.
        /// Every skeleton is reparented to the scene and has its prefab scale multiplied by its own
        /// factor, for example 0.63 for fill and 3 for magnet. Each is started looping, and all
        /// except the kids skeleton stay hidden until their slide shows them. The shared
        /// skeletonAnimation field ends up pointing at the last one configured, and the base
        /// implementation runs afterwards.
        /// </summary>
        protected override void SetSpineGO(GameObject[] oSceletons, TaskScripts.Common.SpineLoader.cSkeleton[] skeletons)
        {
            skeletonObjs = oSceletons;
            float localScale = 0.48f;
            if (skeletonObjs != null && skeletonObjs.Length != 0)
            {
                kidsSpine = skeletonObjs[0];
                kidsSpine.name = "Kids_Spine";
                kidsSpine.transform.SetParent(this.transform);
                kidsSpine.transform.localScale *= localScale;
                skeletonAnimation = kidsSpine.GetComponent<SkeletonAnimation>();
                // Starts whatever animation the prefab names on track 0, looping; InitScene later
                // assigns named animations to this skeleton and its clone.
                skeletonAnimation.state.SetAnimation(0, skeletonAnimation.AnimationName, true);
                skeletonAnimation.timeScale = 1f;
                skeletonAnimation.loop = true;

                if (skeletonObjs.Length > 1 && skeletonObjs[1] != null)
                {
                    localScale = 0.63f;
                    fillBlankSpine = skeletonObjs[1];
                    fillBlankSpine.name = "Fill_Spine";
                    fillBlankSpine.transform.SetParent(this.transform);
                    fillBlankSpine.transform.localScale *= localScale;
                    // A zero-duration tween applies the Z rotation at once; the send and get
                    // skeletons receive the same rotation.
                    fillBlankSpine.transform.DOLocalRotate(new Vector3(0, 0, 2.78f), 0);
                    skeletonAnimation = fillBlankSpine.GetComponent<SkeletonAnimation>();
                    skeletonAnimation.state.SetAnimation(0, "0_fill", true);
                    // Fill plays at triple speed, while send and get below play at 1.5.
                    skeletonAnimation.timeScale = 3f;
                    skeletonAnimation.loop = true;
                    fillBlankSpine.SetActive(false);
                }

                if (skeletonObjs.Length > 2 && skeletonObjs[2] != null)
                {
                    localScale = 0.43f;
                    sendBlankSpine = skeletonObjs[2];
                    sendBlankSpine.name = "Send_Spine";
                    sendBlankSpine.transform.SetParent(this.transform);
                    sendBlankSpine.transform.localScale *= localScale;
                    sendBlankSpine.transform.DOLocalRotate(new Vector3(0, 0, 2.78f), 0);
                    skeletonAnimation = sendBlankSpine.GetComponent<SkeletonAnimation>();
                    skeletonAnimation.state.SetAnimation(0, "0_send", true);
                    skeletonAnimation.timeScale = 1.5f;
                    skeletonAnimation.loop = true;
                    sendBlankSpine.SetActive(false);
                }

                if (skeletonObjs.Length > 3 && skeletonObjs[3] != null)
                {
                    localScale = 0.43f;
                    getBlankSpine = skeletonObjs[3];
                    getBlankSpine.name = "Get_Spine";
                    getBlankSpine.transform.SetParent(this.transform);
                    getBlankSpine.transform.localScale *= localScale;
                    getBlankSpine.transform.DOLocalRotate(new Vector3(0, 0, 2.78f), 0);
                    skeletonAnimation = getBlankSpine.GetComponent<SkeletonAnimation>();
                    skeletonAnimation.state.SetAnimation(0, "0_get", true);
                    skeletonAnimation.timeScale = 1.5f;
                    skeletonAnimation.loop = true;
                    getBlankSpine.SetActive(false);
                }

                if (skeletonObjs.Length > 4 && skeletonObjs[4] != null)
                {
                    localScale = 3f;
                    magnetSpine = skeletonObjs[4];
                    magnetSpine.name = "Magnet_Spine";
                    magnetSpine.transform.SetParent(this.transform);
                    magnetSpine.transform.localScale *= localScale;
                    // Placed 7% of the screen height below center.
                    magnetSpine.transform.localPosition = new Vector3(0, -0.07f * CyvibexController.ScreenHeight, -1);
                    skeletonAnimation = magnetSpine.GetComponent<SkeletonAnimation>();
                    skeletonAnimation.state.SetAnimation(0, "0_idle", true);
                    skeletonAnimation.timeScale = 0.9f;
                    skeletonAnimation.loop = true;
                    magnetSpine.SetActive(false);
                }

                if (skeletonObjs.Length > 5 && skeletonObjs[5] != null)
                {
                    localScale = 0.53f;
                    giveDeviceSpine = skeletonObjs[5];
                    giveDeviceSpine.name = "GiveDevice_Spine";
                    giveDeviceSpine.transform.SetParent(this.transform);
                    giveDeviceSpine.transform.localScale *= localScale;
                    giveDeviceSpine.transform.localPosition = new Vector3(0, 0, -1);
                    giveDeviceSpine.SetActive(false);
                }
            }
            base.SetSpineGO(oSceletons, skeletons);
        }

        protected override string sceneName()
        {
            // Scene identifier reported to the base class.
            return "paperInvite";
        }

        /// <summary>
        /// Waits delay seconds, then tweens the object to full scale over 0.4 × slideChangeTime,
        /// which is 0.16 s with the default of 0.4. The back button is set to zero scale when it is
        /// created and when a transition starts, so the tween shows it growing in.
        /// </summary>
        IEnumerator DelayShow(GameObject obj, float delay)
        {
            yield return new WaitForSeconds(delay);
            obj.transform.DOScale(Vector3.one, 0.4f * slideChangeTime);
            yield return null;
        }

        /// <summary>
        /// Unmutes voice-over after the delay and plays the audio keyed by frame_text among
        /// movCamFrames. The keys passed in are SLIDE1, SLIDE1B, SECTIONDONE, SLIDE2 to SLIDE5,
        /// SLIDE5.2, SLIDE5.2B and MAGNET.
        /// </summary>
        IEnumerator DelayPlay(string frame_text, float delay)
        {
            yield return new WaitForSeconds(delay);
            CyvibexController.voiceOverAudio.MuteAll(false);
            CyvibexController.voiceOverAudio.PlayKeyAudio(movCamFrames, frame_text);
            yield return null;
        }

        /// <summary>
        /// Highest slide index the forward button can reach. InitScene lowers it to 1 in engagement
        /// mode and sets it to 4 in by-button mode.
        /// </summary>
        int slideMaxNum = 4;

        /// <summary>
        /// Moves from slideNum to nextSlideNum. It locks the arrows, builds the target slide's
        /// content, slides the old slide out and the new one in, and on completion re-enables the
        /// arrows, commits the index and rebinds the scroller. It returns -1 when the target is
        /// below slideMinNum and 0 for the engagement magnet branch. Otherwise it returns the old
        /// slideNum, because slideNum only changes in the tween callback.
        /// </summary>
        private int SlideManage(int nextSlideNum)
        {
            // changeSlides stays true until a completion callback clears it, which stops Update's
            // arrow handling from starting a second transition.
            changeSlides = true;
            backwardBtn.Enabled = false;
            forwardBtn.Enabled = false;
            // Moving forward gives -1, so the old slide leaves to the left; moving back gives 1,
            // so it leaves to the right. Slides waiting to enter sit at +slideMoveStep from
            // InitScene, or at -slideMoveStep after having left to the left.
            int direction = nextSlideNum < slideNum ? 1 : -1;
            // Scales the duration by the distance still to cover. With slideChangeTime 0.4 and the
            // current slide at rest, t is 0.4 s; if the slide is displaced by a quarter of
            // slideMoveStep, t is 0.75 × 0.4 = 0.3 s.
            float t = ((slideMoveStep - Math.Abs(slide[slideNum].transform.localPosition.x)) * slideChangeTime) / slideMoveStep;
            if (slide[nextSlideNum] == null || nextSlideNum < slideMinNum)
                return -1;

            backBtn.gameObject.transform.DOScale(Vector3.zero, 0.4f * slideChangeTime);
            // The background moves by bgMoveStep per slide index, so going from slide 0 to slide 4
            // covers four steps, which InitScene sizes to ScreenHeight minus ScreenWidth in total.
            if (bg != null)
                bg.transform.DOLocalMoveX(bgInitPos - bgMoveStep * nextSlideNum, slideChangeTime, false);
            switch (nextSlideNum)
            {
                case 0: Slide0SetState(true); break;
                // In engagement mode, slide 1 is replaced by the magnet view, which is built on
                // the scene root rather than on slide[1].
                case 1:
                    if (engagemenMode)
                        SlideMagnetState(true);
                    else
                        Slide1SetState(true);
                    break;
                case 2: Slide2SetState(true); break;
                case 3: Slide3SetState(true); break;
                case 4: Slide4SetState(true); break;
            }
            // Page dots are found by name, which depends on InitScene naming them "Dot" plus their
            // slide index; in engagement mode no dots exist.
            if (!engagemenMode)
                transform.Find("Dot" + nextSlideNum.ToString()).GetComponent<tk2dSlicedSprite>().color = yellowColor;

            // Captured for the closure, because slideNum is overwritten when the incoming slide's
            // tween finishes.
            int oldSlideNum = slideNum;
            slide[slideNum].transform.
                DOLocalMoveX(direction * slideMoveStep, t, false).
                OnComplete(() =>
                {
                    switch (oldSlideNum)
                    {
                        case 0: Slide0SetState(false); break;
                        case 1: Slide1SetState(false); break;
                        case 2: Slide2SetState(false); break;
                        case 3: Slide3SetState(false); break;
                        case 4: Slide4SetState(false); break;
                    }
                    if (!engagemenMode)
                        transform.Find("Dot" + oldSlideNum.ToString()).GetComponent<tk2dSlicedSprite>().color = Color.white;
                });

            // The magnet branch stops here: slide[1] is never moved in, the forward arrow is
            // hidden, and slideNum changes at once instead of in a callback.
            if (engagemenMode && nextSlideNum == 1)
            {
                forwardBtn.Enabled = false;
                forwardBtn.gameObject.transform.DOScale(Vector3.zero, 0.4f * slideChangeTime);
                slideNum = nextSlideNum;
                changeSlides = false;
                return 0;
            }

            // When the incoming slide arrives, this callback restarts the back button's delayed
            // grow-in and shows or hides each arrow depending on whether the new slide is the
            // lowest or highest allowed. It then commits the new index.
            slide[nextSlideNum].transform.
                DOLocalMoveX(0, t, false).
                OnComplete(() =>
                {
                    if (delayCo != null)
                        StopCoroutine(delayCo);
                    if (backBtn.gameObject.activeSelf)
                        delayCo = StartCoroutine(DelayShow(backBtn.gameObject, btnBackDelay));

                    if (nextSlideNum == slideMinNum)
                        backwardBtn.gameObject.transform.DOScale(Vector3.zero, 0.4f * slideChangeTime);
                    else
                    {
                        backwardBtn.gameObject.transform.DOScale(Vector3.one, 0.4f * slideChangeTime);
                        backwardBtn.Enabled = true;
                    }

                    if (nextSlideNum == slideMaxNum)
                        forwardBtn.gameObject.transform.DOScale(Vector3.zero, 0.4f * slideChangeTime);
                    else
                    {
                        forwardBtn.gameObject.transform.DOScale(Vector3.one, 0.4f * slideChangeTime);
                        forwardBtn.Enabled = true;
                    }

                    slideNum = nextSlideNum;
                    changeSlides = false;
                    // Each slide has its own ScrollingHandler, and Update drives only this one, so
                    // swipes act on the visible slide.
                    scroller = slide[nextSlideNum].GetComponent<ScrollingHandler>();
                    InitScrollController();
                });

            return slideNum;
        }

        /// <summary>
        /// Creates an empty "Header" object under parentTrf at pos and builds a title bubble inside
        /// it with the caption, sized 0.88 × screen width by 0.146 × screen height. Callers reach
        /// its text through GetComponentInChildren&lt;ISunText&gt;.
        /// </summary>
        GameObject CreateHeader(Transform parentTrf, Vector3 pos, string caption)
        {
            GameObject o = new GameObject("Header");
            o.transform.SetParent(parentTrf);
            o.transform.localPosition = pos;
            BubbleUI_Script.Create(caption,
                new Vector2(0.88f * CyvibexController.ScreenWidth, 0.146f * CyvibexController.ScreenHeight), "Title",
                o.transform, -1, false, 0, 0, new Vector4(), "", new Color(1, 1, 1, 0), Color.white, new Color(1, 1, 1, 0),
                false, TaskUtils.Anchor.UpperCenter, "");

            return o;
        }

        /// <summary>
        /// Creates a canvas text under parent with the given box size, position and caption at font
        /// size 35 (second argument 25). A color argument equal to TaskUtils.colorZero is replaced
        /// by white.
        /// </summary>
        ISunText CreateNote(GameObject parent, Vector3 pos, Vector2 dim, string caption, Color c = default(Color))
        {
            ISunText text = UTextCreate.CreateUiTextGO(parent, "NoteText");
            text.TextContainerSize = (dim);
            text.EnableCanvas = true;
            text.canvasOverrideSorting = true;
            if (c == TaskUtils.colorZero)
                text.color = Color.white;
            else
                text.color = c;
            text.transf.localPosition = pos;
            text.text = caption;
            text.FontSize(35, 25);
            return text;
        }

        /// <summary>
        /// Builds the magnet view directly on the scene root. It creates a header that starts one
        /// screen width to the left and slides to the center, shows the magnet skeleton, and adds a
        /// red check-mark button that grows in with an overshoot ease. That button is stored in
        /// acceptBtn, which Update watches, so pressing it closes the scene with the current
        /// response.
        /// </summary>
        void SlideMagnetState(bool state)
        {
            if (state)
                param = "paperscene_magnet";
            GameObject header = CreateHeader(transform, new Vector3(-CyvibexController.ScreenWidth, 0.38f * CyvibexController.ScreenHeight, -1), magnet0Txt);
            header.GetComponentInChildren<ISunText>().TextContainerSize = new Vector2(0.88f * CyvibexController.ScreenWidth, 0.2f * CyvibexController.ScreenHeight);

            magnetSpine.SetActive(state);

            acceptBtn = ButtonS_UI.CreateButtonS(transform, new Vector3(0f, -0.4f * CyvibexController.ScreenHeight, -10), CyvibexController.ButtonTypes.CheckMark,
                    new Vector2(64, 64), CyvibexController.ButtonColors.Red, "", 0, 45);
            acceptBtn.transform.localScale = Vector3.zero;

            header.transform.DOLocalMoveX(0, 0.5f);
            acceptBtn.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);
            if (delayPlayCo != null)
                StopCoroutine(delayPlayCo);
            StartCoroutine(DelayPlay("MAGNET", 0.4f));
            if (backBtn.gameObject.activeSelf)
                delayCo = StartCoroutine(DelayShow(backBtn.gameObject, btnBackDelay));
        }

        Coroutine delayPlayCo;
        Coroutine delayCo;

        GameObject header0Obj;
        GameObject scoreBoardObj;
        /// <summary>
        /// Shows or hides the congratulations slide. The header and scoreboard are created once and
        /// reused, while the star particle emitter is created on each show and destroyed on hide.
        /// Voice-over uses SECTIONDONE in engagement mode, SLIDE1B when TotalProgress is below 99
        /// and SLIDE1 otherwise, matching the HEAD1 and HEAD1B choice in SetText.
        /// </summary>
        void Slide0SetState(bool state)
        {
            kidsSpine.SetActive((state));
            if (state)
            {
                param = "paperscene_slide1";
                idleTime = 0;
                if (header0Obj == null)
                    header0Obj = CreateHeader(slide[0].transform, new Vector3(0, 0.417f * CyvibexController.ScreenHeight, -1), head1Txt);

                if (scoreBoardObj == null)
                    scoreBoardObj = ScoreBoard(slide[0], new Vector3(0f, -0.18f * CyvibexController.ScreenHeight, -1),
                        new Vector2(0.313f * CyvibexController.ScreenHeight, 0.167f * CyvibexController.ScreenHeight), scoreBoardLines);

                pEmitter = CustomParticles.CreateInstance(kidsSpine.transform, "Textures/star");
                pEmitter.SetProperties(2.5f, 30, 50f, -70f, 15);
                pEmitter.transform.localPosition = new Vector3(0f, 2.813f * CyvibexController.ScreenHeight, 1f);
                pEmitter.Play();
                if (delayPlayCo != null)
                    StopCoroutine(delayPlayCo);
                string s = "";
                if (engagemenMode)
                    s = "SECTIONDONE";
                else if (TotalProgress < 99)
                    s = "SLIDE1B";
                else s = "SLIDE1";
                StartCoroutine(DelayPlay(s, 0.4f));
            }
            else
            {
                Destroy(pEmitter.gameObject);
            }
            // These lines run in both states and rely on an earlier show having created the header
            // and scoreboard.
            header0Obj.SetActive((state));
            scoreBoardObj.SetActive((state));
        }

        GameObject header1Obj;
        ISunText note1Obj;
        /// <summary>
        /// Shows the clone of the kids skeleton with the head2Txt header and a yellow note2Txt. The
        /// note copies its font size from the header text so the two read at the same size.
        /// </summary>
        void Slide1SetState(bool state)
        {
            kidsSpine2.SetActive((state));
            if (state)
            {
                param = "paperscene_slide2";
                idleTime = 0;
                if (header1Obj == null)
                    header1Obj = CreateHeader(slide[1].transform, new Vector3(0, 0.417f * CyvibexController.ScreenHeight, -1), head2Txt);

                if (note1Obj == null)
                {
                    note1Obj = CreateNote(slide[1], new Vector3(0, -0.24f * CyvibexController.ScreenHeight, -1),
                        new Vector2(0.75f * CyvibexController.ScreenWidth, 0.188f * CyvibexController.ScreenHeight), note2Txt, yellowColor);
                    note1Obj.FontSize(header1Obj.GetComponentInChildren<ISunText>().fontSize);
                }
                if (delayPlayCo != null)
                    StopCoroutine(delayPlayCo);
                StartCoroutine(DelayPlay("SLIDE2", 0.1f));
            }
            header1Obj.SetActive(state);
            note1Obj.gameObj.SetActive(state);
        }

        private Captcha cap;
        private WebViewScreen webViewScreen;

        /// <summary>
        /// Builds a captcha dialog with a localized title and note and the CAP_BTN caption. An OK
        /// click proceeds to the web view only when its callback reports a change. Cancel skips the
        /// web view and the email and goes straight to the accept layout of the panel.
        /// </summary>
        void ShowCaptcha()
        {
            string title = Localization.Translate("captcha_share_title");
            string msg = Localization.Translate("captcha_share_note");

            cap = Captcha.CreateCaptcha("Captcha", transform, new Vector3(0, 0, -200), new Vector3(0, -1.1f * CyvibexController.ScreenHeight, -200),
                 new Vector2(0.9f * CyvibexController.ScreenWidth, 0.8f * CyvibexController.ScreenHeight), title, msg, capBtnTxt, "123456789.0<");

            cap.SubscribeToOkButtonClick((isChanged) => { if (isChanged) OnInputDialogOkButtonClick(); });
            cap.SubscribeToCancelButtonClick(OnInputDialogCancelButtonClick);

        }

        /// <summary>
        /// Opens the web view under the scene and waits for it to return an address through
        /// OnResponseFromWebView; voice-over is unmuted again.
        /// </summary>
        private void OnInputDialogOkButtonClick()
        {
            webViewScreen = WebViewScreen.CreateInstance("https://lessons.example/to/webview_pages", transform);
            webViewScreen.SubscribeOnResponse(OnResponseFromWebView);
            CyvibexController.voiceOverAudio.MuteAll(false);
        }

        /// <summary>
        /// Runs once the web view returns an address. It closes the view and disables the Yes and
        /// Later buttons so they cannot fire again. It then shares the email, marks the user as
        /// accepting, and grows the panel into slide 4's accept layout.
        /// </summary>
        private void OnResponseFromWebView(string postAddress)
        {
            WebViewScreen.DestroyInstance(); webViewScreen = null;
            yesBtn.Enabled = false;
            laterBtn.Enabled = false;
            SendUsEmail(postAddress);
            // userWantAccept also arms the foreground email check in OnApplicationStateChange.
            userWantAccept = true;
            StartCoroutine(Slide4Co());
        }

        private void OnInputDialogCancelButtonClick()
        {
            userWantAccept = true;
            StartCoroutine(Slide4Co());
        }


        GameObject header2Obj;
        ISunText note2;
        /// <summary>
        /// Shows the get-form slide. When head3Txt is empty, the note takes the header's place: it
        /// sits higher (0.365 instead of 0.313 of the screen height), is twice as tall (0.208
        /// instead of 0.104) and is white instead of yellow. On a 1000-unit-high screen with no
        /// header, the note box is 208 tall and centered at y 365.
        /// </summary>
        void Slide2SetState(bool state)
        {
            if (state)
            {
                param = "paperscene_slide3";
                idleTime = 0;
                float myHeight = string.IsNullOrEmpty(head3Txt) ? 0.208f * CyvibexController.ScreenHeight : 0.104f * CyvibexController.ScreenHeight;
                Vector3 moveOnY = string.IsNullOrEmpty(head3Txt) ? 
                    new Vector3(0f, 0.365f * CyvibexController.ScreenHeight, -1f) : 
                    new Vector3(0f, 0.313f * CyvibexController.ScreenHeight, -1f);
                Color color = string.IsNullOrEmpty(head3Txt) ? Color.white : yellowColor;
                if (header2Obj == null)
                {
                    header2Obj = CreateHeader(slide[2].transform, new Vector3(0, 0.417f * CyvibexController.ScreenHeight, -1), head3Txt);
                    header2Obj.GetComponentInChildren<ISunText>().alignment = TextAnchor.LowerCenter;
                    header2Obj.GetComponentInChildren<ISunText>().FontSize(65);
                }

                if (note2 == null)
                {
                    note2 = CreateNote(slide[2], moveOnY, new Vector2(CyvibexController.ScreenWidth * 0.9f, myHeight), note3Txt, color);
                }

                if (delayPlayCo != null)
                    StopCoroutine(delayPlayCo);
                StartCoroutine(DelayPlay("SLIDE3", 0.1f));
            }

            // The get skeleton is optional. When shown, its track time is reset to 0, so the
            // animation restarts from the beginning each time the slide appears.
            if (getBlankSpine != null)
            {
                getBlankSpine.SetActive(state);
                if (state)
                {
                    var anim = getBlankSpine.GetComponent<SkeletonAnimation>();
                    anim.state.GetCurrent(0).TrackTime = 0;
                    anim.AnimationName = "0_get";
                }
            }
            header2Obj.SetActive((state));
            note2.gameObj.SetActive((state));
        }

        Coroutine slide3Co;
        /// <summary>
        /// Alternates the fill and send skeletons without end. Each frame it checks whether the
        /// active track has passed its animation end. If so, it hides one skeleton, shows the other
        /// and restarts that one's animation on a cleared track. It runs until Slide3SetState stops
        /// it or a close path calls StopAllCoroutines.
        /// </summary>
        IEnumerator Slide3Spines()
        {
            bool fillAnim = true;
            skeletonAnimation = fillBlankSpine.GetComponent<SkeletonAnimation>();
            ti = skeletonAnimation.state.GetCurrent(0);
            while (true)
            {
                if (ti.TrackTime >= ti.AnimationEnd)
                {
                    if (fillAnim)
                    {
                        if (getBlankSpine != null)
                        {
                            fillBlankSpine.SetActive(false);
                            sendBlankSpine.SetActive(true);
                            skeletonAnimation = sendBlankSpine.GetComponent<SkeletonAnimation>();
                            // Clearing the tracks before SetAnimation makes the new entry start at
                            // time 0, so the end check applies afresh to the new animation.
                            skeletonAnimation.state.ClearTracks();
                            skeletonAnimation.state.SetAnimation(0, "0_send", true);
                            ti = skeletonAnimation.state.GetCurrent(0);
                            fillAnim = false;
                        }
                    }
                    else
                    {
                        if (fillBlankSpine != null)
                        {
                            sendBlankSpine.SetActive(false);
                            fillBlankSpine.SetActive(true);
                            skeletonAnimation = fillBlankSpine.GetComponent<SkeletonAnimation>();
                            skeletonAnimation.state.ClearTracks();
                            skeletonAnimation.state.SetAnimation(0, "0_fill", true);
                            ti = skeletonAnimation.state.GetCurrent(0);
                            fillAnim = true;
                        }
                    }
                }
                yield return null;
            }
        }

        GameObject header3Obj;
        ISunText note3;
        ISunText header4;
        ISunText note4;

        /// <summary>
        /// Shows the fill-and-send slide. The note's height, position and color depend on head3Txt
        /// in the same way as on slide 2, while the header text comes from head4Txt.
        /// </summary>
        void Slide3SetState(bool state)
        {
            if (state)
            {
                param = "paperscene_slide4";
                idleTime = 0;
                float noteHeight = string.IsNullOrEmpty(head3Txt) ? 0.208f * CyvibexController.ScreenHeight : 0.104f * CyvibexController.ScreenHeight;
                Vector3 moveOnY = string.IsNullOrEmpty(head3Txt) ? 
                    new Vector3(0f, 0.365f * CyvibexController.ScreenHeight, -1) : 
                    new Vector3(0f, 0.313f * CyvibexController.ScreenHeight, -1);
                Color color = string.IsNullOrEmpty(head3Txt) ? Color.white : yellowColor;
                if (header3Obj == null)
                {
                    header3Obj = CreateHeader(slide[3].transform, new Vector3(0, 0.417f * CyvibexController.ScreenHeight, -1), head4Txt);
                    header3Obj.GetComponentInChildren<ISunText>().alignment = TextAnchor.LowerCenter;
                    header3Obj.GetComponentInChildren<ISunText>().FontSize(65);
                }

                if (note3 == null)
                {
                    note3 = CreateNote(slide[3], moveOnY, new Vector2(CyvibexController.ScreenWidth * 0.9f, noteHeight), note4Txt, color);
                }
                if (delayPlayCo != null)
                    StopCoroutine(delayPlayCo);
                StartCoroutine(DelayPlay("SLIDE4", 0.1f));
            }

            // On show, the fill skeleton is made visible and the alternation coroutine is started.
            // On hide, the coroutine is stopped and both skeletons are hidden, but only if the
            // coroutine had been started.
            if (state)
            {
                fillBlankSpine.SetActive(true);
                slide3Co = StartCoroutine(Slide3Spines());
            }
            else
            {
                if (slide3Co != null)
                {
                    StopCoroutine(slide3Co);
                    fillBlankSpine.SetActive(false);
                    sendBlankSpine.SetActive(false);
                }
            }

            header3Obj.SetActive(state);
            note3.gameObj.SetActive(state);
        }

        GameObject panelObj;
        Vector2 panelDim;
        /// <summary>
        /// After a one-second wait, grows the panel height by 20 units per step until it reaches
        /// 77% of the screen height, then rebuilds slide 4 in the accept layout. Each 0.001-second
        /// wait ends no sooner than the next frame. From the initial 0.37 × height on a 1000-unit
        /// screen, that is 20 steps from 370 to 770. panelDim keeps the grown size, which
        /// Slide4SetState uses to place the back button and header.
        /// </summary>
        IEnumerator Slide4Co()
        {
            tk2dSlicedSprite panelTk2d = panelObj.GetComponent<tk2dSlicedSprite>();

            yield return new WaitForSeconds(1);
            do
            {
                panelDim = panelTk2d.dimensions;
                panelDim.y += 20;
                panelTk2d.dimensions = panelDim;
                yield return new WaitForSeconds(0.001f);
            }
            while (panelDim.y < 0.770f * CyvibexController.ScreenHeight);
            Slide4SetState(true);
            yield return null;
        }

        /// <summary>
        /// Builds the final slide in one of two layouts chosen by userWantAccept. Before
        /// acceptance, it hides the back button and shows the Yes and Later buttons; Update brings
        /// the back button back after 5 idle seconds. After acceptance, reached through Slide4Co,
        /// it shows the note about the requested form and a blue accept button. Hiding the slide
        /// moves the back button back to the scene's top-right corner at zero scale.
        /// </summary>
        void Slide4SetState(bool state)
        {
            panelObj.SetActive(state);
            if (state)
            {
                param = "paperscene_slide5";
                idleTime = 0;
                if (!userWantAccept)
                    backBtn.gameObject.SetActive(false);
                // While the slide shows, the back button belongs to the panel and sits 10 units in
                // from its top-right corner, computed from the current panelDim.
                backBtn.transform.SetParent(panelObj.transform);
                backBtn.transform.localPosition = new Vector3(panelDim.x / 2.0f - 10, panelDim.y / 2.0f - 10, -50f);
                if (header4 == null)
                {
                    header4 = UTextCreate.CreateUiTextGO(gameObject, "noteHeadTxt");
                    header4.EnableCanvas = true;
                    header4.canvasOverrideSorting = true;
                    header4.TextContainerSize = new Vector2(0.9f * panelObj.GetComponent<tk2dSlicedSprite>().dimensions.x, 0.15f * CyvibexController.ScreenHeight);
                    header4.transf.SetParent(panelObj.transform);
                    header4.transf.localPosition = new Vector3(0, panelDim.y / 2.0f - 0.072f * CyvibexController.ScreenHeight, -1);
                    header4.alignment = TextAnchor.MiddleCenter;
                    header4.FontSize(33f, 20);
                    header4.color = yellowColor;
                    header4.text = head5Txt;
                }
                else
                    panelObj.GetChildByName("noteHeadTxt").transform.localPosition = new Vector3(0, panelDim.y / 2.0f - 0.1f * CyvibexController.ScreenHeight, -1);

                if (delayPlayCo != null)
                    StopCoroutine(delayPlayCo);
                if (userWantAccept)
                {
                    if (note4 == null)
                    {
                        note4 = UTextCreate.CreateUiTextGO(panelObj, "NoteText");
                        note4.TextContainerSize = new Vector2(0.83f * panelObj.GetComponent<tk2dSlicedSprite>().dimensions.x, 0.52f * CyvibexController.ScreenHeight);
                        note4.transf.localPosition = new Vector3(0, -0.02f * CyvibexController.ScreenHeight, -1);
                        note4.alignment = TextAnchor.MiddleLeft;
                        note4.lineSpacing = CyvibexController.defaultFontLineSpacing * 1;
                        note4.EnableCanvas = true;
                        note4.canvasOverrideSorting = true;
                        note4.color = Color.white;
                        // The address literal in the note text is wrapped in bold and a yellow
                        // color tag so it stands out.
                        if (note5Txt.Contains("paper@lessons.example"))
                        {
                            note5Txt = note5Txt.Replace("paper@lessons.example",
                                ("<b>" + UTextCreate.ColorOpenTag + "#ffd403>paper@lessons.example" + UTextCreate.ColorCloseTag + "</b>"));
                        }
                        note4.text = note5Txt;
                        note4.FontSize(26);
                        // Created hidden; the block at the end of this method reveals it when
                        // userWantAccept is true.
                        note4.gameObj.SetActive(false);
                    }
                    if (acceptBtn == null)
                    {
                        // Parented to slide 4 near the panel bottom. Its name lets the final block
                        // tell it apart from the magnet check-mark button, which shares the
                        // acceptBtn field but lives on the scene root.
                        acceptBtn = ButtonS_UI.CreateButtonS(slide[4].transform, new Vector3(0f, -panelDim.y / 2.0f + CyvibexController.padding * 6.7f, -10),
                            CyvibexController.ButtonTypes.NoIcon, new Vector2(300, 60), CyvibexController.ButtonColors.Blue, acceptTxt, 0, 45);
                        acceptBtn.gameObject.name = ("AcceptButton");
                    }

                    // Voice-over uses SLIDE5.2 for users younger than thresholdAge and SLIDE5.2B
                    // otherwise, matching the NOTE5 and NOTE5B choice.
                    StartCoroutine(DelayPlay(Settings.UserAge < thresholdAge? "SLIDE5.2" : "SLIDE5.2B", 0.4f));

                }
                else
                {
                    if (yesBtn == null)
                    {
                        yesBtn = ButtonS_UI.CreateButtonS(slide[4].transform, new Vector3(0f, -30, -10), CyvibexController.ButtonTypes.NoIcon,
                            new Vector2(300, 60), CyvibexController.ButtonColors.Blue, yesTxt, 0, 45);
                        yesBtn.gameObject.name = ("YesButton");
                        // Records "accepted" as the response. It then shows the captcha first when
                        // the okToPaperCaptcha feature flag is set, and otherwise opens the web
                        // view directly.
                        yesBtn.SubscribeOnButtonClick((int idx)=> { response = "accepted"; if (Features.HasFlag("okToPaperCaptcha")) ShowCaptcha();  else OnInputDialogOkButtonClick(); });
                    }
                    if (laterBtn == null)
                    {
                        laterBtn = ButtonS_UI.CreateButtonS(slide[4].transform, new Vector3(0f, -110, -10), CyvibexController.ButtonTypes.NoIcon,
                            new Vector2(300, 60), CyvibexController.ButtonColors.Blue, laterTxt, 0, 45);
                        laterBtn.gameObject.name = ("LaterButton");
                        // Later closes at once with "later" and sets Main.remindLaterPaperInvite
                        // to 1. StopAllCoroutines and ClearState run first, as on every close
                        // path.
                        laterBtn.SubscribeOnButtonClick((int idx) =>
                        {
                            StopAllCoroutines();
                            ClearState();
                            Main.remindLaterPaperInvite = 1;
                            CloseScene(false, "later", param);
                        });
                    }
                    yesBtn.gameObject.SetActive(true);
                    laterBtn.gameObject.SetActive(true);
                    StartCoroutine(DelayPlay("SLIDE5", 0.1f));
                }
            }
            else
            {
                backBtn.gameObject.transform.SetParent(transform);
                backBtn.gameObject.transform.localPosition = new Vector3(CyvibexController.ScreenWidth / 2.0f -
                        CyvibexController.padding * 4 / 3.0f - CyvibexController.padding,
                        CyvibexController.ScreenHeight / 2.0f - CyvibexController.padding * 4 / 3.0f - CyvibexController.padding, -50f);
                backBtn.gameObject.transform.localScale = Vector3.zero;
                backBtn.gameObject.SetActive(true);
            }
            // Runs for both show and hide. After acceptance, Yes and Later are hidden, and the
            // accept button and note are revealed if they exist on slide 4 and the panel;
            // otherwise those two are hidden.
            if (userWantAccept)
            {
                yesBtn.gameObject.SetActive(false);
                laterBtn.gameObject.SetActive(false);
                if (slide[4].GetChildByName("AcceptButton") != null)
                    acceptBtn.gameObject.SetActive(true);
                if (panelObj.GetChildByName("NoteText") != null)
                    panelObj.GetChildByName("NoteText").SetActive(true);
            }
            else
            {
                if (slide[4].GetChildByName("AcceptButton") != null)
                    slide[4].GetChildByName("AcceptButton").SetActive(false);
                if (panelObj.GetChildByName("NoteText") != null)
                    panelObj.GetChildByName("NoteText").SetActive(false);
            }
        }

        /// <summary>
        /// Shared between CheckEmail, the backend callback and Update: the callback sets the first
        /// two, CheckEmail sets AutoAccept and EmailCheckInProgress, and Update consumes AutoAccept
        /// once.
        /// </summary>
        bool WasEmailReceived;
        bool DidGetServerResponse;
        bool AutoAccept;
        bool EmailCheckInProgress;

        /// <summary>
        /// Counts a text up from 0 to maxScore over duration seconds, rounding up each frame. With
        /// maxScore 120 and duration 2, the text shows 30 at 0.5 s. Lerp clamps its fraction to 1,
        /// and the loop only ends after timer has passed duration. As a result, the last value
        /// written is exactly maxScore.
        /// </summary>
        private IEnumerator ScoreCount(ISunText line, int maxScore, float duration)
        {
            int start = 0;
            int returnVal = 0;
            float timer = 0f;
            while (timer <= duration)
            {
                timer += Time.deltaTime;
                returnVal = Mathf.CeilToInt(Mathf.Lerp(start, maxScore, timer / duration));
                line.text = returnVal.ToString();
                yield return null;
            }

            yield return null;
        }

        /// <summary>
        /// Builds a panel anchored at its top center, so child y positions count downward from the
        /// top edge. The height is split into six rows of 0.9/6 of it, plus a gap of 4%. The
        /// heading is centered one row down, the star three rows down and the diamond five rows
        /// down. Each entry of lines sits 3 + 2i rows down, so lines[0] lines up with the star and
        /// lines[1] with the diamond. The created texts are written back into lines for ScoreCount
        /// to update.
        /// </summary>
        private GameObject ScoreBoard(GameObject parentObj, Vector3 pos, Vector2 boardDimension, ISunText[] lines)
        {
            GameObject board = TaskUtils.CreatePanel(parentObj.transform, pos, boardDimension, 1.0f,
                CyvibexController.CyvibexColors.BlackTransp, 0, CyvibexController.CyvibexColors.Red);
            board.GetComponent<tk2dSlicedSprite>().anchor = tk2dBaseSprite.Anchor.UpperCenter;

            // For a board 167 units tall, each row is 25.05 and the gap is 6.68.
            float lineHeight = boardDimension.y * 0.9f / 6;
            float gap = boardDimension.y * 0.04f;

            ISunText line = null;
            line = UTextCreate.CreateUiTextGO(board, "scoreBoardLineHeader");
            line.TextContainerSize = (new Vector2(boardDimension.x * 0.9f, lineHeight * 2));
            line.EnableCanvas = true;
            line.canvasOverrideSorting = true;
            line.FontSize(40, 10);
            line.color = Color.white;
            line.transf.localPosition = new Vector3(0f, -lineHeight - gap - 1);
            line.text = scoreTxt;

            GameObject star = (GameObject)Instantiate(Resources.Load("Prefabs/Tasks/Common/prefStar"));
            star.GetComponent<tk2dSlicedSprite>().SetSprite("result-star-gold");
            star.name = "starSprite";
            star.transform.SetParent(board.transform);
            // Icons sit 70 units left of center and the score numbers 70 units right,
            // left-aligned.
            star.transform.localPosition = new Vector3(-70, -3 * lineHeight - gap, -1);
            star.transform.localScale *= 0.4f;

            GameObject gem = (GameObject)Instantiate(Resources.Load("Prefabs/Collections/Icon1Collection"));
            gem.GetComponent<tk2dSlicedSprite>().SetSprite("score-diamond");
            gem.name = "diamondSprite";
            gem.transform.SetParent(board.transform);
            gem.transform.localPosition = new Vector3(-70, -5 * lineHeight - gap, -1);
            gem.transform.localScale *= 0.4f;


            for (int i = 0; i < lines.Length; i++)
            {
                line = UTextCreate.CreateUiTextGO(board, "scoreBoardLine" + i.ToString());
                line.TextContainerSize = new Vector2(200, lineHeight * 2);
                line.EnableCanvas = true;
                line.canvasOverrideSorting = true;
                line.FontSize(40);
                line.color = Color.white;
                line.transf.localPosition = new Vector3(70, -(3 + i * 2) * lineHeight - gap, -1);
                line.alignment = TextAnchor.MiddleLeft;
                line.text = "0";
                lines[i] = line;
            }

            return board;
        }

        /// <summary>
        /// Re-initializes the current scroller and gives it screen-based dimensions; it is called
        /// whenever a slide becomes current.
        /// </summary>
        void InitScrollController()
        {
            scroller.InitScroll(true);
            scroller.UpdateScroll
            (
                CyvibexController.ScreenHeight,
                CyvibexController.ScreenWidth,
                CyvibexController.ScreenHeight / 2.0f,
                CyvibexController.ScreenHeight,
                CyvibexController.ScreenWidth / 2.0f,
                CyvibexController.ScreenWidth, 0, 0
            );
        }

        /// <summary>
        /// Uses the skeletons from SetSpineGO and the texts from SetText, placing the skeletons on
        /// slides and writing congratsTxt and attentionTxt into them. It builds five slides parked
        /// one slideMoveStep to the right, each with a full-screen collider and its own
        /// ScrollingHandler. It also creates the close and arrow buttons at zero scale, the kids
        /// skeletons and the slide-4 panel. It then applies the mode flags before showing the first
        /// slide.
        /// </summary>
        protected override void InitScene()
        {
            active = true;
            // Automatic testing in developer mode bypasses the engagement and by-button overrides,
            // so the default range 0 to 4 is used; magnet mode still applies.
            bool AutoTestSysScenes = Settings.AutoTestSysScenes && Settings.DeveloperMode;
            bg = CyvibexController._LessonScene.systemSceneBackGrdObj;
            if (bg != null)
                aspect = CyvibexController.safeAspect;
            else
                aspect = 0;
            if (oWorkArea != null)
                Destroy(oWorkArea);

            if (isVoiceSystemScenes)
            {
                var ta = (TaskAnimatedStory)CurrentTask;
                if (ta != null)
                {
                    movCamFrames = new storyFrame[ta.FramesData.Length];
                    movCamFrames = ta.FramesData;
                }
            }
            // For example, with a screen height of 1000 and an aspect of 0.5, bgInitPos is 250;
            // with a screen width of 500, bgMoveStep is 125.
            bgInitPos = CyvibexController.ScreenHeight * (1 - aspect) / 2.0f;
            if (bg != null)
            {
                Vector3 moveOnY = bg.transform.localPosition;
                moveOnY.x = bgInitPos;
                bg.transform.localPosition = moveOnY;
            }
            // Four steps cover slides 0 to 4, so the background's total travel is ScreenHeight
            // minus ScreenWidth.
            bgMoveStep = (CyvibexController.ScreenHeight - CyvibexController.ScreenWidth) / 4;

            slide = new GameObject[5];
            // Two score lines, for total scores and additional scores, which count up once slide 0
            // arrives.
            scoreBoardLines = new ISunText[2];
            for (int i = 0; i < 5; i++)
            {
                slide[i] = new GameObject("Slide" + i.ToString());
                slide[i].transform.SetParent(transform);
                slide[i].transform.localPosition = new Vector3(slideMoveStep, 0, -1);
                BoxCollider2D bc = slide[i].AddComponent<BoxCollider2D>();
                bc.size = new Vector2(CyvibexController.ScreenWidth, CyvibexController.ScreenHeight);
                bc.offset = new Vector2(0, 0);
                slide[i].AddComponent<ScrollingHandler>();
            }

            backBtn = ButtonS_UI.CreateButtonS(transform, new Vector3(CyvibexController.ScreenWidth / 2.0f -
                    CyvibexController.padding * 7.0f / 3.0f, CyvibexController.ScreenHeight / 2.0f - CyvibexController.padding * 7.0f / 3.0f, -50f),
                    CyvibexController.ButtonTypes.Close, CyvibexController.ButtonColors.Blue, "", 0);
            backBtn.gameObject.name = ("buttonBack");
            backBtn.gameObject.transform.localScale = Vector3.zero;

            Vector2 arrowBtnDim = new Vector2(70, 70);
            arrowBtnXPos = arrowBtnDim.x / 3 + CyvibexController.padding * 2.0f;
            backwardBtn = ButtonS_UI.CreateButtonS(transform, new Vector3(-CyvibexController.ScreenWidth / 2.0f
                + arrowBtnXPos, -CyvibexController.ScreenHeight / 2.0f + arrowBtnDim.y / 3 + CyvibexController.padding * 2.0f, -10),
                CyvibexController.ButtonTypes.Backward, CyvibexController.ButtonColors.Red, "", 0);
            forwardBtn = ButtonS_UI.CreateButtonS(transform, new Vector3(CyvibexController.ScreenWidth / 2.0f - arrowBtnXPos, 
                -CyvibexController.ScreenHeight / 2.0f + arrowBtnDim.y / 3 + CyvibexController.padding * 2.0f, -10),
                CyvibexController.ButtonTypes.Forward, CyvibexController.ButtonColors.Red, "", 0);
            backwardBtn.gameObject.name = ("buttonBackward");
            forwardBtn.gameObject.name = ("buttonForward");
            backwardBtn.gameObject.transform.localScale = Vector3.zero;
            forwardBtn.gameObject.transform.localScale = Vector3.zero;

            if (kidsSpine != null)
            {
                // Scales the kids skeleton by safeAspect, capped at 0.6.
                if (CyvibexController.safeAspect < 0.6f)
                    kidsSpine.transform.localScale *= CyvibexController.safeAspect;
                else
                    kidsSpine.transform.localScale *= 0.6f;

                // The skeleton's "text_field" child, if it has a polygon collider, defines where
                // the congratulations text goes: a canvas text is centered on the collider's
                // bounds and sized to them.
                Transform spineTxtField = kidsSpine.transform.Find("text_field");
                if (spineTxtField != null)
                {
                    var poly = spineTxtField.GetComponent<PolygonCollider2D>();
                    if (poly != null)
                    {
                        spineText = UTextCreate.CreateUiTextGO(gameObject, "TextField_text");
                        spineText.rectTransform.localPosition = new Vector3(poly.bounds.center.x, poly.bounds.center.y, -1);
                        spineText.TextContainerSize = new Vector2(poly.bounds.size.x, poly.bounds.size.y);
                        spineText.FontSize(45, 10);
                    }
                }
                spineText.EnableCanvas = true;
                spineText.canvasOverrideSorting = true;
                spineText.color = Color.white;
                spineText.text = congratsTxt;
                // The text is parented to the skeleton before cloning, so kidsSpine2 gets its own
                // copy. That copy then receives attentionTxt and the original's text scale.
                spineText.gameObj.transform.SetParent(kidsSpine.transform);
                kidsSpine2 = Instantiate(kidsSpine);
                kidsSpine.transform.SetParent(slide[0].transform);
                kidsSpine2.transform.SetParent(slide[1].transform);
                kidsSpine.transform.localPosition = new Vector3(-CyvibexController.padding, CyvibexController.padding, -1f);
                kidsSpine2.transform.localPosition = kidsSpine.transform.localPosition;
                // The original plays "0_cool" on slide 0 and the clone "1_alert" on slide 1, both
                // placed one padding to the left of and above center.
                kidsSpine.GetComponent<SkeletonAnimation>().AnimationName = "0_cool";
                kidsSpine2.GetComponent<SkeletonAnimation>().AnimationName = "1_alert";

                if (kidsSpine2.GetComponentInChildren<ISunText>() != null)
                {
                    kidsSpine2.GetComponentInChildren<ISunText>().text = attentionTxt;
                    kidsSpine2.GetComponentInChildren<ISunText>().transf.localScale = spineText.transf.localScale;
                }
            }

            float panelHeight = 0.37f * CyvibexController.ScreenHeight;

            // The panel is 0.47 of the screen height wide when safeAspect exceeds 0.55, and 0.44
            // otherwise. Its height starts at 0.37, and Slide4Co grows it later.
            if (CyvibexController.safeAspect > 0.55)
                panelDim = new Vector2(0.47f * CyvibexController.ScreenHeight, panelHeight);
            else
                panelDim = new Vector2(0.44f * CyvibexController.ScreenHeight, panelHeight);

            panelObj = TaskUtils.CreatePanel(slide[4].transform, Vector3.zero, panelDim, 1.0f,
                CyvibexController.CyvibexColors.BlackTransp, 0, CyvibexController.CyvibexColors.Red);
            panelObj.name = "Panel";

            // The get, fill and send skeletons (indices 3, 1 and 2) must have been supplied to
            // SetSpineGO, because they are used here directly.
            getBlankSpine.transform.SetParent(slide[2].transform);
            getBlankSpine.transform.localPosition = new Vector3(0, -0.161f * CyvibexController.ScreenHeight, -1);
            fillBlankSpine.transform.SetParent(slide[3].transform);
            fillBlankSpine.transform.localPosition = new Vector3(0, -0.135f * CyvibexController.ScreenHeight, -1);
            sendBlankSpine.transform.SetParent(slide[3].transform);
            sendBlankSpine.transform.localPosition = new Vector3(0, -0.161f * CyvibexController.ScreenHeight, -1);
            Debug.Log("LessonProgress - Regular:" + LessonResult.GetProgressForRegularLessons() + " Intro:" + LessonResult.GetProgressForIntroLessons() + " Total:" + LessonResult.GetProgressTotalLessons());
            Debug.Log("byButtonMode:" + byButtonMode + " engagementMode:" + engagemenMode + " showMagnet:" + showMagnet + " TotalProgress:" + TotalProgress);
            // Engagement mode limits the sequence to slide 0 and the magnet view, swaps in the
            // engagement header and records "engagement" as the response.
            if (!AutoTestSysScenes && engagemenMode)
            {
                slideNum = 0;
                slideMaxNum = 1;
                head1Txt = head1EngmntTxt;
                response = "engagement";
            }
            // By-button mode starts at slideNumStartFrom (2 by default) and cannot go back below
            // it, so only slides 2 to 4 are reachable.
            if (!AutoTestSysScenes && byButtonMode)
            {
                slideNum = slideNumStartFrom;
                slideMinNum = slideNumStartFrom;
                slideMaxNum = 4;
            }

            // Magnet mode shows only the magnet view: no slide is moved in, no dots are created
            // and the arrows stay at zero scale.
            if (showMagnet)
            {
                response = "magnet";
                SlideMagnetState(true);
            }
            else
            {
                // Dots are skipped when only one slide is reachable, which also avoids a division
                // by zero in dotGap.
                if (slideMaxNum - slideMinNum != 0 && !engagemenMode)
                {
                    dot = new GameObject[slideMaxNum - slideMinNum + 1];
                    // The row of dots spans 0.075 of the screen width per dot, spread evenly. With
                    // five dots (slides 0 to 4), the span is 0.375 × width and the gap is 0.09375
                    // × width, so the dots run from -0.1875 to +0.1875 of the width. With three
                    // dots (slides 2 to 4), the gap is 0.1125 × width.
                    float dotLenght = 0.15f * dot.Length / 2;
                    float dotGap = dotLenght * CyvibexController.ScreenWidth / (dot.Length - 1);
                    for (int i = 0; i < dot.Length; i++)
                    {
                        dot[i] = TaskUtils.CreatePanel(transform, new Vector3(-dotLenght * 
                            CyvibexController.ScreenWidth / 2 + dotGap * i, 
                            -CyvibexController.ScreenHeight / 2.0f + arrowBtnDim.y / 3 + CyvibexController.padding * 2.0f, -10),
                            new Vector2(80, 80), 1f, CyvibexController.CyvibexColors.White, 0,
                            CyvibexController.CyvibexColors.Red);
                        // Named by slide index starting at slideNum, which equals slideMinNum here
                        // in every mode that creates dots. This lets SlideManage find "Dot2" to
                        // "Dot4" in by-button mode.
                        dot[i].name = "Dot" + (slideNum + i).ToString();
                        dot[i].transform.localScale *= 0.2f;
                    }
                    dot[0].GetComponent<tk2dSlicedSprite>().color = yellowColor;
                }
                switch (slideNum)
                {
                    case 0: Slide0SetState(true); break;
                    case 1: Slide1SetState(true); break;
                    case 2: Slide2SetState(true); break;
                    case 3: Slide3SetState(true); break;
                    case 4: Slide4SetState(true); break;
                }

                // Slides the starting slide in over slideChangeTime. On arrival, the back button
                // grows in after btnBackDelay, slide 0 starts both 2-second score count-ups, the
                // forward arrow appears and the scroller binds to this slide. The backward arrow
                // stays hidden.
                slide[slideNum].transform.DOLocalMoveX(0, slideChangeTime, false).OnComplete(() =>
                {
                    if (backBtn.gameObject.activeSelf)
                        delayCo = StartCoroutine(DelayShow(backBtn.gameObject, btnBackDelay));
                    if (slideNum == 0)
                    {
                        StartCoroutine(ScoreCount(scoreBoardLines[0], Scores.TotalScores, 2.0f));
                        StartCoroutine(ScoreCount(scoreBoardLines[1], Scores.TotalAdditionalScores, 2.0f));
                    }

                    forwardBtn.gameObject.transform.DOScale(Vector3.one, 0.4f * slideChangeTime);
                    scroller = slide[slideNum].GetComponent<ScrollingHandler>();
                    InitScrollController();
                });
            }

            _loaded = true;
        }

        /// <summary>
        /// Each frame, after the base update gate and the pause check, it adds to the idle time and
        /// handles swipes. It then checks, in order, the close button, the accept button, a pending
        /// auto-accept and the arrows. Every closing path stops coroutines and calls ClearState
        /// before CloseScene.
        /// </summary>
        private void Update()
        {
            if (!InitBaseTaskUpdate(false, true))
                return;

            if (_pause)
                return;

            idleTime += Time.deltaTime;

            if (scroller != null)
            {
                scroller.ScrollController();
                // A swipe counts once the scroller is dragged more than a quarter of the screen
                // width and the last slide was shown at least slideChangeTime + 0.5 s ago (0.9 s
                // by default). Each SlideNSetState(true) resets idleTime. A drag to the left
                // (negative x) goes to the next slide and a drag to the right to the previous one.
                // Targets from slideMinNum to 4 are accepted.
                if (Math.Abs(scroller.Position.x) > CyvibexController.ScreenWidth / 4f && idleTime > (slideChangeTime + 0.5f))
                {
                    int slideTo = slideNum - Math.Sign(scroller.Position.x);
                    if (slideTo >= slideMinNum && slideTo < 5)
                    {
                        // The scroller is cleared so no further swipe fires until SlideManage's
                        // completion callback binds the new slide's scroller.
                        scroller = null;
                        SlideManage(slideTo);
                    }
                }
            }

            if (backBtn.IsUpCheckOnce)
            {
                StopAllCoroutines();
                ClearState();
                CloseScene(false, string.IsNullOrEmpty(response) ? "back" : response, param);
                return;
            }

            if (acceptBtn != null && acceptBtn.IsUpCheckOnce)  
            {
                StopAllCoroutines();
                ClearState();
                CloseScene(false, response, param);
                return;
            }

            // CheckEmail sets AutoAccept from a coroutine. Clearing it here means only one popup
            // appears, and the popup's callback closes the scene with "requestReceived". The
            // return skips the arrow handling for this frame.
            if (AutoAccept)
            {
                AutoAccept = false;
                DialogM.CreatePopup(transform, new Vector2(0.7f * CyvibexController.ScreenWidth, 280), getRequestTxt, 5f, (timeout) =>
                {
                    StopAllCoroutines();
                    ClearState();
                    CloseScene(false, "requestReceived", param);
                });
                return;
            }

            if (backwardBtn.IsUpCheckOnce && !changeSlides)
            {
                if (slideNum > 0)
                {
                    scroller = null;
                    SlideManage(slideNum - 1);
                }
                // Going back also closes a web view if one is open.
                if (webViewScreen != null)
                {
                    WebViewScreen.DestroyInstance(); webViewScreen = null;
                }
            }
            else if (forwardBtn.IsUpCheckOnce && !changeSlides)
            {
                // Forward moves on until slideMaxNum; pressed on that slide, it closes the scene
                // with "forward".
                if (slideNum < slideMaxNum)
                {
                    scroller = null;
                    SlideManage(slideNum + 1);
                }
                else if (slideNum == slideMaxNum)
                {
                    StopAllCoroutines();
                    ClearState();
                    CloseScene(false, "forward", param);
                }
            }
            else if (slideNum == 4 && idleTime > 5 && !backBtn.gameObject.activeSelf)
            {
                backBtn.transform.localScale = Vector3.zero;
                backBtn.gameObject.SetActive(true);
                backBtn.transform.DOScale(Vector3.one, 0.2f);
            }
        }

        /// <summary>
        /// Composes the request email and passes it to the platform share call as text, with a
        /// fixed recipient and a localized subject. The body is the age-matched MAILBODY text
        /// followed by the address from the web view; if that text is missing, a localized
        /// age-matched fallback is used instead. A backend token block is appended when a token is
        /// set.
        /// </summary>
        private void SendUsEmail(string postAddress)
        {
            string sEmail = "paper@lessons.example";
            string sSubject = Localization.Translate("IWantPaperLessonSubject");

            StringBuilder sBody = new StringBuilder();

            if (!string.IsNullOrEmpty(mailBodyTxt))
                sBody.Append(mailBodyTxt + " " + postAddress);
            else
            {
                string key = Settings.UserAge < thresholdAge ? "IWantPaperLessonLess13" : "IWantPaperLessonMore13";
                sBody.Append(Localization.Translate(key) + "\n\n");
            }
                
            if (!String.IsNullOrEmpty(Settings.BackendEmailToken))
                sBody.Append("\n\nCyviBex\n" + Settings.BackendEmailToken + "\n---------\n");

            PlatformAPIs.ShareFile(sBody.ToString(), sSubject, "", sEmail, PlatformAPIs.ShareFileType.Text);
        }

        /// <summary>
        /// Resets all static flags, so the next opening of the scene starts in the default mode and
        /// isActive reports false.
        /// </summary>
        private void ClearState()
        {
            byButtonMode = false;
            engagemenMode = false;
            showMagnet = false;
            active = false;
        }

        #region AppState handling
        /// <summary>
        /// Subscribes while enabled and unsubscribes on disable, so a disabled scene receives no
        /// app state events.
        /// </summary>
        private void OnEnable()
        {
            AppStateController.OnAppStateChangeEvent += OnApplicationStateChange;
        }

        private void OnDisable()
        {
            AppStateController.OnAppStateChangeEvent -= OnApplicationStateChange;
        }

        /// <summary>
        /// Only a return to the foreground after the user has accepted starts an email check, and
        /// not while one is already running.
        /// </summary>
        private void OnApplicationStateChange(bool isBackground, string flavor)
        {
            if (userWantAccept && !isBackground && !EmailCheckInProgress)
                StartCoroutine(CheckEmail());
        }

        /// <summary>
        /// Polls the backend up to six times. Each attempt waits up to 50 × 0.2 = 10 seconds for
        /// the callback. Without a confirmed receipt, it then waits (i² + 2) × 0.35 seconds: 0.7 s
        /// after the first attempt, then 1.05, 2.1, 3.85 and 6.3 s, and 9.45 s after the sixth. A
        /// confirmed receipt sets AutoAccept for Update and ends the loop early.
        /// </summary>
        IEnumerator CheckEmail()
        {
            EmailCheckInProgress = true;
            for (int i = 0; i <= 5; i++)
            {
                // Reset before each request, so the wait loop below watches for this attempt's
                // answer.
                DidGetServerResponse = false;
                Account.Current.CheckEmailReceived(delegate (bool res)
                {
                    WasEmailReceived = res;
                    DidGetServerResponse = true;
                });

                for (int timeout = 50; !DidGetServerResponse && timeout > 0; timeout--)
                    yield return new WaitForSeconds(0.2f);

                if (DidGetServerResponse && WasEmailReceived)
                {
                    AutoAccept = true;
                    break;
                }
                yield return new WaitForSeconds((i * i + 2) * 0.35f);
            }

            EmailCheckInProgress = false;
        }

        #endregion

        /// <summary>
        /// First and lowest slide in by-button mode.
        /// </summary>
        public int slideNumStartFrom = 2;
        /// <summary>
        /// Seconds before the back button grows in after a slide arrives.
        /// </summary>
        public float btnBackDelay = 1.5f;

        /// <summary>
        /// Base duration of slide transitions; the arrows and back button scale over 0.4 of it.
        /// </summary>
        public float slideChangeTime = 0.4f;

        /// <summary>
        /// Horizontal offset at which off-screen slides wait, taken from the screen width when the
        /// component is created.
        /// </summary>
        public float slideMoveStep = 1f * CyvibexController.ScreenWidth;

        ISunText[] scoreBoardLines;
        GameObject[] slide;
        GameObject[] dot;

        ScrollingHandler scroller;

        int slideNum;
        /// <summary>
        /// Lowest slide that arrows and swipes can reach; raised in by-button mode.
        /// </summary>
        int slideMinNum = 0;

        float arrowBtnXPos;

        float aspect;
        float bgInitPos;
        float bgMoveStep;

        /// <summary>
        /// Seconds since the last slide was shown; it gates swipes and the return of the slide-4
        /// back button.
        /// </summary>
        float idleTime = 0;
        /// <summary>
        /// True from the start of a SlideManage transition until its completion callback runs.
        /// </summary>
        bool changeSlides;
        /// <summary>
        /// Static, so the mode can be chosen before the scene exists; ClearState resets all four on
        /// close.
        /// </summary>
        static bool engagemenMode = false;
        static bool byButtonMode = false;
        static bool showMagnet = false;
        static bool active = false;

        public Color yellowColor = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Yellow];
        /// <summary>
        /// Set once the user accepts through the web view or cancels the captcha. It switches slide
        /// 4 to the accept layout and enables the foreground email check.
        /// </summary>
        public bool userWantAccept;
        public int thresholdAge;

        /// <summary>
        /// Overall progress, set from outside this class; values below 99 select the HEAD1B text
        /// and the SLIDE1B voice-over.
        /// </summary>
        public static float TotalProgress;


    }
}
