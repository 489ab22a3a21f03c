/*
 * Runs an app-rating scene: a phone picture with a hand and an animated character slides up, stars
 * fly across the screen, and each star the player taps falls onto the phone and lights one of five
 * phone stars. SetText, SetImage and SetSpineGO store the texts, the phone and hand pictures and
 * the character that InitScene then places on a shared phone root before it starts SlidePhone.
 * Update drives the rest from timers and flags it shares with the coroutines: launching stars,
 * showing a hint and a skip button, handling taps and buttons, and switching character animations.
 * After five stars or a skip, DoneFiveStars brings in yes and no buttons; a first yes reports a
 * rating action and closes after a thank-you, while a first no turns yes into a feedback request
 * that opens a report dialog.
 */
using DG.Tweening;
using Spine;
using Spine.Unity;
using Cyvibex.Common;
using Cyvibex.Handlers;
using Cyvibex.Models.TaskParts;
using Cyvibex.Models.Tasks;
using Cyvibex.TaskScripts;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Cyvibex.Scenes
{
    public class RateScreen : SystemScene
    {
        /// <summary>
        /// Length of the starObj array built in InitScene; Update stops launching flying stars once
        /// star_count reaches it.
        /// </summary>
        public int max_star_count = 5;
        /// <summary>
        /// Multiplies picture sizes, the character scale and positions on the phone; SetImage and
        /// SetSpineGO lower it to 0.89 when the camera aspect is 0.5 or less, so narrow screens get
        /// a smaller phone.
        /// </summary>
        float aspectScale = 0.95f;
        AudioSoundControl rate_sounds;
        GameObject starflyObj;
        GameObject[] starObj;
        /// <summary>
        /// Created in InitScene and read by Update and the coroutines; these statics are replaced
        /// each time a RateScreen initialises.
        /// </summary>
        public static ButtonS_UI btn_yes_script;
        public static ButtonS_UI btn_no_script;
        public static ButtonS_UI btn_back_script;
        public static ButtonS_UI btn_skip_script;

        BubbleUI_Script girlBubble;
        /// <summary>
        /// Text of the yes button, relabelled to the feedback or review text depending on which
        /// path the player takes.
        /// </summary>
        static ISunText IYesText;
        private string btnYesTxt1, btnYesTxt2, btnNoTxt;
        private string btnSendTxt, btnReviewTxt, bubble1Txt;
        private string bubble1Txt_add, bubble2Txt, bubble4Txt;
        private string inputHereTxt, btnSkipTxt, welldoneTxt;
        private string giveStarsTxt, giveReviewTxt, thanksTxt;
        private string titleTxt, subtitleTxt;
        /// <summary>
        /// Keeps the area object as the title bubble and hides it until SlidePhone pops it in with
        /// TitleBubbleShow.
        /// </summary>
        protected override void SetBubbles(Task.Area areaData, int i)
        {
            titleBubbleObj = areaData.oArea;
            titleBubbleObj.SetActive(false);
        }
        protected override void SetImage(Texture2D texture, storyImage storyImg, int i)
        {
            // Checked here because the size below depends on aspectScale; at aspect 0.46 the phone
            // becomes 460*0.89 = 409.4 by 853*0.89 = 759.17 units.
            if (MainCamera.aspect <= 0.5f)
                { aspectScale = 0.89f; }
            
            // Picture 0 is the phone and any other index the hand; both keep their aspect while
            // scaled by aspectScale.
            Vector2 picSize = (i == 0) ? new Vector2(460f * aspectScale, 853f * aspectScale) : new Vector2(1047f * aspectScale, 1077f * aspectScale);
            taskAnswerImageObjs[i] = TaskUtils.CreateSpriteQuad(texture, picSize);
            // The collider matches the picture size so InitScene can read the phone's size from it
            // when laying out buttons.
            BoxCollider bc = taskAnswerImageObjs[i].AddComponent<BoxCollider>();
            bc.size = picSize;
            // Places the picture wholly below the bottom edge: its centre sits half its height
            // plus padding under the screen's lower half.
            taskAnswerImageObjs[i].transform.localPosition = new Vector3(0f, -CyvibexController.ScreenHeight / 2 - picSize.y / 2 - CyvibexController.padding, 0f);

        }

        /// <summary>
        /// Routes each localised text by its key into the field used later for bubbles, buttons and
        /// the dialog; keys not listed are ignored.
        /// </summary>
        protected override void SetText(storyImage storyImg)
        {
            switch (storyImg.key)
            {
                case "BUBBLE1":         bubble1Txt = storyImg.textContent;      break;
                // Hint text that Update appends to the girl bubble after seven seconds without a
                // caught star.
                case keyHint:        bubble1Txt_add = storyImg.textContent;  break;
                case "BUBBLE2":         bubble2Txt = storyImg.textContent;      break;
                case "BUBBLE4":         bubble4Txt = storyImg.textContent;      break;
                case "GIVE":            btnYesTxt1 = storyImg.textContent;      break;
                case "FEEDBACK":        btnYesTxt2 = storyImg.textContent;      break;
                case "NO":              btnNoTxt = storyImg.textContent;        break;
                case "SEND":            btnSendTxt = storyImg.textContent;      break;
                case "INPUTHERE":       inputHereTxt = storyImg.textContent;    break;
                case "SKIP":            btnSkipTxt = storyImg.textContent;      break;
                case "REVIEW":          btnReviewTxt = storyImg.textContent;    break;
                case "WELLDONE":        welldoneTxt = storyImg.textContent;     break;
                case "GIVESTARS":       giveStarsTxt = storyImg.textContent;    break;
                case "GIVEREVIEW":      giveReviewTxt = storyImg.textContent;   break;
                case "THANKS":          thanksTxt = storyImg.textContent;       break;
                case keyTitle:       titleTxt = storyImg.textContent;        break;
                case keySubtitle:    subtitleTxt = storyImg.textContent;     break;
            }
        }
        /// <summary>
        /// Same narrow-screen check as SetImage, since the character scale below uses aspectScale.
        /// </summary>
        protected override void SetSpineGO(GameObject[] oSceletons, SpineLoader.cSkeleton[] skeletons)
        {
            if (MainCamera.aspect <= 0.5f) { 
                aspectScale = 0.89f; 
            }        
            skeletonObjs = oSceletons;
            // With the default aspectScale this is 0.278*0.95 = 0.2641 of the loaded size; it
            // multiplies the existing local scale.
            float rateSkeletonScale = 0.278f * aspectScale;
            if ((skeletonObjs != null) && (skeletonObjs.Length > 0))
            {
                // Only the first skeleton is used: it is named, attached to this scene and set to
                // loop the idle animation.
                skeletonObjs[0].name = "SpineGO";
                skeletonObjs[0].transform.SetParent(this.transform);
                skeletonObjs[0].transform.localScale *= rateSkeletonScale;

                skeletonAnimation = skeletonObjs[0].GetComponent<SkeletonAnimation>();
                skeletonAnimation.state.SetAnimation(0, "0_idle", true);
                skeletonAnimation.timeScale = 1f;
                skeletonAnimation.loop = true;
            }
            else
            {
                Debug.LogWarning("! skeletonObjs = null , Spine not loaded!");
            }
            // Called after the local setup so the base receives the same arrays whether or not the
            // skeleton was found.
            base.SetSpineGO(oSceletons, skeletons);
        }
        Coroutine PhoneMotionCo;
        Coroutine StarFlyCo;
        Transform phoneTrf;
        /// <summary>
        /// Seconds accumulated in Update, each gated by a flag: idle_time while no star is flying,
        /// smile_time while smiling, needhelp_time while a hint is still due, skip_time while the
        /// skip button is hidden.
        /// </summary>
        float idle_time, smile_time, needhelp_time, skip_time;
        int star_count;
        /// <summary>
        /// flying blocks new star launches, falling blocks a second tap during a fall,
        /// feedback_asked switches the yes and no buttons to their second meaning, and skip_pressed
        /// selects the review action.
        /// </summary>
        bool flying, smiling, needhelp, feedback_asked, show_skip, skip_pressed, falling;
        /// <summary>
        /// Used as a 0.5 second duration for the phone's settle tween, bubble fades and a wait in
        /// DoneFiveStars.
        /// </summary>
        const float PERCENT_WIDTH_TO_MOVE_IN = 0.5f;
        Coroutine SayThanksCoroutine;
        /// <summary>
        /// Set on the first yes press; from then on OnApplicationStateChange stops or restarts the
        /// thank-you sequence.
        /// </summary>
        bool isSelectGive;
        storyFrame[] movCamFrames;

        /// <summary>
        /// Intro sequence started by InitScene; the phone root begins well below the screen and
        /// rises to y 0 in 0.55 s, then settles 10% of screen height lower.
        /// </summary>
        IEnumerator SlidePhone()
        {
            phoneTrf.DOLocalMoveY(0f, 0.55f).OnComplete(() => {
                phoneTrf.DOLocalMoveY((-0.1f) * CyvibexController.ScreenHeight, PERCENT_WIDTH_TO_MOVE_IN);
                idle_time = 0f;
                // Timing of the callback: idle_time is cleared so the first star waits its full
                // 0.8 s after flying is released below.
                _loaded = true;
            });
            yield return new WaitForSeconds(0.6f);
            // Stored so Update can see that the sway loop already runs and does not start another.
            PhoneMotionCo= StartCoroutine(PhoneMotion());
            yield return new WaitForSeconds(0.1f);
            titleBubbleObj.SetActive(true);
            TitleBubbleShow();

            yield return new WaitForSeconds(0.2f);
            btn_back_script.gameObject.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);
            // With this feature flag the star game is skipped and the rating prompt is shown at
            // once.
            if (Features.HasFlag("simplifiedRateScene"))
            {
                //Bypass taps and straight to done five stars            
                needhelp = false;
                // Keeps skip_time from counting, so Update does not pop the skip button that
                // DoneFiveStars is hiding.
                show_skip = true;
                StartCoroutine(DoneFiveStars());            
            }
            else
            {            
                yield return new WaitForSeconds(0.6f);
                if (rate_sounds)
                    rate_sounds.PlayNewAudioOnce(rate_sounds.bubbleApear);

                girlBubble.DoFade(1.0f, PERCENT_WIDTH_TO_MOVE_IN);

                yield return new WaitForSeconds(0.2f);
                if (isVoiceSystemScenes)
                {
                    CyvibexController.voiceOverAudio.PlayKeyAudio(movCamFrames, "BUBBLE1");
                }

                yield return new WaitForSeconds(0.5f);
                // Releasing these two flags starts the game: Update begins counting idle_time,
                // launching a star after 0.8 s, and skip_time, showing the skip button after 2.3
                // s.
                flying = false;
                show_skip = false;
            }
            yield return null;
        }
        /// <summary>
        /// Endless sway of the phone root: x moves 20 units/s and y 8 units/s the opposite way,
        /// reversing when x passes 50 either side; starting at x 0 it reaches 50 after 2.5 s having
        /// dropped 20 units.
        /// </summary>
        IEnumerator PhoneMotion()
        {
            float dir = 1;
            while (true)
            {
                if (System.Math.Abs(phoneTrf.localPosition.x)> 50) { dir = -dir; }
                phoneTrf.localPosition = new Vector3(phoneTrf.localPosition.x + dir * 20 * Time.deltaTime, phoneTrf.localPosition.y-dir*8* Time.deltaTime, phoneTrf.localPosition.z);
                // Tilt follows x, so the phone leans 2.5 degrees at x = 50 and -2.5 at x = -50.
                phoneTrf.rotation = Quaternion.Euler(new Vector3(0,0, phoneTrf.localPosition.x / 20));
                yield return null;
            }
        }
        void TitleBubbleShow()
        {
            titleBubbleObj.transform.localScale = CyvibexController.nearZeroVector;
            titleBubbleObj.transform.DOScale(new Vector3(1, 1, 1), 0.5f).SetEase(Ease.OutBack);
        }

        /// <summary>
        /// One pass of the catchable star across the screen; Update starts it when idle_time passes
        /// 0.8 s.
        /// </summary>
        IEnumerator StarFly()
        {
            Vector3 start_pos, finish_pos;
            Vector2 starSize = starflyObj.GetComponent<SpriteRenderer>().size;
            starflyObj.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 1);
            // A coin flip picks the direction; both ends lie two star widths beyond the screen
            // edge, so with width 1080 and a 100 wide star it runs from -740 to 740 or back.
            if (UnityEngine.Random.value > 0.5f)
            {

                start_pos.x = -CyvibexController.ScreenWidth / 2 - starSize.x * 2;
                finish_pos.x = CyvibexController.ScreenWidth / 2 + starSize.x * 2;
            }
            else
            {
                start_pos.x = CyvibexController.ScreenWidth / 2 + starSize.x * 2;
                finish_pos.x = -CyvibexController.ScreenWidth / 2 - starSize.x * 2;
            }
            // Each end gets its own random height between -180 and ScreenHeight/2 - 180, so the
            // path is usually slanted.
            start_pos.y = (CyvibexController.ScreenHeight / 2) * UnityEngine.Random.value-180f;
            finish_pos.y = (CyvibexController.ScreenHeight / 2) * UnityEngine.Random.value - 180f;
            start_pos.z = finish_pos.z = phoneTrf.localPosition.z - 15;

            starflyObj.transform.localPosition = start_pos;
            // Set before the first yield, which runs within StartCoroutine, so Update's idle_time
            // stops and resets at once and only one star flies at a time.
            flying = true;
            idle_time = 0f;
            // Stops within 5 units in the x/y plane; the speed is re-rolled every frame between
            // 100 and 1300 units/s, giving a jittery flight, and the star spins 10 to 210
            // degrees/s.
            while (Vector2.Distance(starflyObj.transform.localPosition, finish_pos) > 5)
            {
                starflyObj.transform.localPosition = Vector3.MoveTowards(starflyObj.transform.localPosition, finish_pos, (100+1200* UnityEngine.Random.value) * Time.deltaTime);
                starflyObj.transform.rotation = Quaternion.Euler(new Vector3(0,0, starflyObj.transform.rotation.eulerAngles.z + (10+200* UnityEngine.Random.value) * Time.deltaTime));
                yield return null;
            }
            // Clearing flying lets idle_time grow again, so a missed star is followed by a new one
            // 0.8 s later.
            flying = false;
            yield return null;
        }
        /// <summary>
        /// Runs after a tap on the flying star: pulls it onto the phone, lights the next phone star
        /// and advances the dialogue.
        /// </summary>
        IEnumerator StarFall()
        {
            if (rate_sounds)
                rate_sounds.PlayRandomAudio(rate_sounds.swipes, "swipe_");
            
            Vector3 finish_pos = phoneTrf.localPosition;
            // The hint is only for a player who has caught nothing, so the first catch cancels it
            // for good.
            needhelp = false;
            if (show_skip && btn_skip_script != null)
            {
                show_skip = false;
                btn_skip_script.gameObject.transform.DOScale(CyvibexController.nearZeroVector, 0.5f);
            }
            // Resetting skip_time with show_skip false makes Update bring the skip button back 2.3
            // s after this catch.
            skip_time = 0f;
            needhelp_time = 0f;
            finish_pos = new Vector2(finish_pos.x, finish_pos.y - 150);
            if (starflyObj != null)
            {
                // Starting distance used to fade the star: alpha is remaining distance over this
                // total, reaching about 0 on arrival at 1200 units/s.
                var total = Vector2.Distance(starflyObj.transform.localPosition, finish_pos);

                while (Vector2.Distance(starflyObj.transform.localPosition, finish_pos) > 5)
                {
                    starflyObj.transform.localPosition = Vector3.MoveTowards(starflyObj.transform.localPosition, finish_pos, 1200 * Time.deltaTime);
                    starflyObj.transform.rotation = Quaternion.Euler(new Vector3(0, 0, starflyObj.transform.rotation.eulerAngles.z + (10 + 200 * UnityEngine.Random.value) * Time.deltaTime));
                    starflyObj.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, Vector2.Distance(starflyObj.transform.localPosition, finish_pos) / total);
                    yield return null;
                }
            }

            flying = false;
            falling = false;
            // star_count is still the old count here, so catch 1 lights starObj[0] and catch 5
            // lights starObj[4] before the increment.
            if ((starObj != null) && (starObj[star_count] != null))
            {
                starObj[star_count].GetComponent<SpriteRenderer>().DOColor(new Color(1, 1, 1, 1), 0.5f);
            }

            star_count++;
            if (girlBubble != null)
                switch (star_count)
                {
                    case 1:
                        girlBubble.DoFade(0.0f, PERCENT_WIDTH_TO_MOVE_IN);
                        break;
                    case 3:
                        if (rate_sounds)
                            rate_sounds.PlayNewAudioOnce(rate_sounds.bubbleApear);
                        
                        girlBubble.BubbleAllUpdate(bubble2Txt, "", Vector2.zero, true);
                        girlBubble.DoFade(1.0f, PERCENT_WIDTH_TO_MOVE_IN);
                        yield return new WaitForSeconds(0.25f);
                        if (isVoiceSystemScenes)
                        {
                            CyvibexController.voiceOverAudio.PlayKeyAudio(movCamFrames, "BUBBLE2");
                        }

                        break;
                    case 4:
                        girlBubble.DoFade(0.0f, PERCENT_WIDTH_TO_MOVE_IN);
                        break;
                }
            // Catches 1 to 4 start a smile that Update returns to idle after 2 s; the fifth leaves
            // the thumbs-up to DoneFiveStars.
            if (skeletonAnimation != null && star_count < 5)
            {
                skeletonAnimation.AnimationName = "1_smile";
                smiling = true;
            }
            if (star_count == 5)
            {
                // show_skip is set after the start so Update does not count skip_time while the
                // final prompt runs.
                StartCoroutine(DoneFiveStars());
                show_skip = true;
            }
            yield return null;
        }
        /// <summary>
        /// Final prompt, reached by five catches, the skip button or the simplified flag; flying
        /// stays true so Update launches no more stars.
        /// </summary>
        IEnumerator DoneFiveStars()
        {
            needhelp = false;
            needhelp_time = 0f;
            flying = true;
            idle_time = 0f;
            // The flying star is no longer needed; the phone stars are separate clones and
            // survive.
            if (starflyObj)
                Destroy(starflyObj);

            bool askReview = false;
            // A skip or the flag leads to the review wording; five real catches lead to the
            // well-done and give-stars wording.
            if (skip_pressed || Features.HasFlag("simplifiedRateScene"))
            {
                askReview = true;
                if (skip_pressed)
                {
                    // A skip lights all five stars at once, including those not yet caught.
                    starObj[0].GetComponent<SpriteRenderer>().DOColor(new Color(1, 1, 1, 1), 0.5f);
                    starObj[1].GetComponent<SpriteRenderer>().DOColor(new Color(1, 1, 1, 1), 0.5f);
                    starObj[2].GetComponent<SpriteRenderer>().DOColor(new Color(1, 1, 1, 1), 0.5f);
                    starObj[3].GetComponent<SpriteRenderer>().DOColor(new Color(1, 1, 1, 1), 0.5f);
                    starObj[4].GetComponent<SpriteRenderer>().DOColor(new Color(1, 1, 1, 1), 0.5f);
                }
                // Shrinks the skip button, then deactivates it so it cannot be pressed again.
                btn_skip_script.gameObject.transform.DOScale(CyvibexController.nearZeroVector, 0.5f).OnComplete(() => {
                    btn_skip_script.gameObject.SetActive(false);
                });                         
            }
            if (skeletonAnimation != null)
            {
                smiling = false;
                skeletonAnimation.state.ClearTracks();
                // Plays the thumbs-up from its start; Update swaps to 3_thumb when it nears its
                // end.
                skeletonAnimation.AnimationName = "2_thumb";
                ti = skeletonAnimation.state.GetCurrent(0);
                ti.TrackTime = 0f;
                skeletonAnimation.timeScale = 1f;
                skeletonAnimation.loop = true;
            }
            yield return new WaitForSeconds(PERCENT_WIDTH_TO_MOVE_IN);
            if (!askReview)
            {
                if (rate_sounds)
                    rate_sounds.PlayNewAudioOnce(rate_sounds.lessonFinishedClip);

                girlBubble.BubbleAllUpdate(welldoneTxt, "", Vector2.zero, true);
                girlBubble.DoFade(1.0f, PERCENT_WIDTH_TO_MOVE_IN);
                yield return new WaitForSeconds(1.3f);
                girlBubble.BubbleAllUpdate(giveStarsTxt, "", Vector2.zero, true);
                girlBubble.DoFade(1.0f, PERCENT_WIDTH_TO_MOVE_IN);
                yield return new WaitForSeconds(0.25f);
                if (isVoiceSystemScenes)
                {
                    CyvibexController.voiceOverAudio.PlayKeyAudio(movCamFrames, "GIVESTARS");
                }
            }
            else
            {
                if (rate_sounds)
                    rate_sounds.PlayNewAudioOnce(rate_sounds.bubbleApear);
                
                girlBubble.BubbleAllUpdate(giveReviewTxt, "", Vector2.zero, true);
                // Relabels yes to the review text on this path.
                IYesText.text = btnReviewTxt;
                girlBubble.DoFade(1.0f, PERCENT_WIDTH_TO_MOVE_IN);

                yield return new WaitForSeconds(0.25f);
                if (isVoiceSystemScenes)
                {
                    CyvibexController.voiceOverAudio.PlayKeyAudio(movCamFrames, "GIVEREVIEW");
                }
            }

            //draw btn

            yield return new WaitForSeconds(0.45f);
            if (rate_sounds)
                rate_sounds.PlayNewAudioOnce(rate_sounds.dragSound);

            // Yes grows to full size and no to 0.89, 0.2 s apart, each with a drag sound.
            btn_yes_script.gameObject.transform.DOScale(new Vector3(1, 1, 1), 0.45f).SetEase(Ease.OutBack);
            yield return new WaitForSeconds(0.2f);
            if (rate_sounds)
                rate_sounds.PlayNewAudioOnce(rate_sounds.dragSound);
            btn_no_script.gameObject.transform.DOScale(new Vector3(0.89f, 0.89f, 1), 0.52f).SetEase(Ease.OutBack);

            yield return null;
        }
        /// <summary>
        /// Started when the player first declines; fades the phone stars out over different
        /// durations so they vanish one by one.
        /// </summary>
        IEnumerator StarsDssapear()
        {
            yield return new WaitForSeconds(0.6f);
            starObj[0].GetComponent<SpriteRenderer>().DOColor(new Color(1, 1, 1, 0), 0.7f);
            starObj[1].GetComponent<SpriteRenderer>().DOColor(new Color(1, 1, 1, 0), 1.2f);
            starObj[2].GetComponent<SpriteRenderer>().DOColor(new Color(1, 1, 1, 0), 0.5f);
            starObj[3].GetComponent<SpriteRenderer>().DOColor(new Color(1, 1, 1, 0), 1.7f);
            starObj[4].GetComponent<SpriteRenderer>().DOColor(new Color(1, 1, 1, 0), 0.9f);
            yield return null;
        }
        protected override string sceneName()
        {
            return "rate";
        }
        /// <summary>
        /// Builds the phone root with its pictures, stars, character, buttons and bubble, then
        /// starts SlidePhone.
        /// </summary>
        protected override void InitScene()
        {
            // Title and subtitle are joined with square brackets into the title bubble's single
            // text.
            titleBubbleObj.GetComponentInChildren<BubbleUI_Script>(true).BubbleAllUpdate(titleTxt 
                + "[" + subtitleTxt + "]", "", Vector2.zero, false);
            GameObject oPhone;
            oPhone = new GameObject("Phone");
            phoneTrf = oPhone.transform;
            phoneTrf.SetParent(this.transform);
            // Starts the root well below the screen; SlidePhone moves it to y 0.
            phoneTrf.localPosition = new Vector3(0, (-0.84f) * CyvibexController.ScreenHeight*aspectScale, -10f);
            // Voice frames come from the current task and are passed with a key to each
            // PlayKeyAudio call.
            if (isVoiceSystemScenes)
            {
                TaskAnimatedStory task = (TaskAnimatedStory)CurrentTask;
                if (task != null)
                {
                    movCamFrames = new storyFrame[task.FramesData.Length];
                    movCamFrames = task.FramesData;
                }
            }

            Transform trfPhoneSprite = null;
            // Needs both the phone and the hand; otherwise it returns before any star, button or
            // bubble is created and before _loaded is set here.
            if (taskAnswerImageObjs[0] != null && taskAnswerImageObjs[1] != null)
            {            
                trfPhoneSprite = taskAnswerImageObjs[0].transform;
                trfPhoneSprite.name = "PhoneSprite";
                trfPhoneSprite.SetParent(phoneTrf);
                trfPhoneSprite.localPosition = new Vector3(0, 0,  -0.5f);
                Transform trfHand = taskAnswerImageObjs[1].transform;
                trfHand.name = "Hand";
                trfHand.SetParent(phoneTrf);
                // The hand is offset down and right of the phone centre, scaled like the other
                // positions.
                trfHand.localPosition = new Vector3(160.32f * aspectScale, -189.12f * aspectScale, -1);
            }
            else
            {
                Debug.LogWarning("Not images for scene! exit.");
                return;
            }

            flying = true;
            smiling = false;
            needhelp = true;
            feedback_asked = false;
            show_skip = true;
            skip_pressed = false;
            rate_sounds = CyvibexController.soundControl;
            // The catchable star starts one screen width to the left, off-screen; its collider of
            // radius 130 gives a generous tap area, and Update matches it by the name StarFly.
            starflyObj = TaskUtils.CreateArea(phoneTrf.parent, Vector2.zero, new Vector3(-CyvibexController.ScreenWidth, 122, -15) ,"Textures/star").gameObject;
            starflyObj.AddComponent<SphereCollider>();
            starflyObj.GetComponent<SphereCollider>().radius = 130;
            starflyObj.name = "StarFly";
            starObj = new GameObject[max_star_count];
            for (int i = 0; i < starObj.Length; i++)
            {
                // Each phone star is a clone of the flying star, shrunk to 36 by 36, with its
                // collider removed so taps reach only the flying star, and fully transparent until
                // lit.
                starObj[i] = GameObject.Instantiate(starflyObj);
                starObj[i].GetComponent<SpriteRenderer>().size = new Vector2(36, 36);
                Destroy(starObj[i].GetComponent<SphereCollider>());
                starObj[i].name = "PhoneStar";
                starObj[i].transform.SetParent(phoneTrf);
                starObj[i].GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0);
            }
            // Arc under the phone screen; by index the stars light centre, inner left, inner
            // right, outer right, outer left.
            starObj[0].transform.localPosition = new Vector3(0, -152 * aspectScale, -4);
            starObj[1].transform.localPosition = new Vector3(-55 * aspectScale, -150 * aspectScale, -4);
            starObj[2].transform.localPosition = new Vector3(55 * aspectScale, -150 * aspectScale, -4);
            starObj[3].transform.localPosition = new Vector3(108 * aspectScale, -139 * aspectScale, -4);
            starObj[4].transform.localPosition = new Vector3(-108 * aspectScale, -139 * aspectScale, -4);

            //spine dog
            if (skeletonAnimation != null)
            {
                skeletonAnimation.transform.SetParent(phoneTrf);
                skeletonObjs[0].transform.localPosition = new Vector3(-8*aspectScale, -128*aspectScale, -3f);
            }

            // Phone size from the collider added in SetImage places the buttons relative to its
            // edges.
            Vector2 phoneSize = trfPhoneSprite.GetComponent<BoxCollider>().size;
            // Back button near the top-right corner, inset 2 paddings; it starts at scale 0 and
            // SlidePhone grows it.
            btn_back_script = ButtonS_UI.CreateButtonS(phoneTrf, new Vector3(phoneSize.x / 2f - CyvibexController.padding * 6 / 3, phoneSize.y/2f - CyvibexController.padding*6 / 3, -CyvibexController.padding), CyvibexController.ButtonTypes.Close, CyvibexController.ButtonColors.Blue);
            btn_back_script.gameObject.transform.localScale = Vector3.zero;

            // Skip sits 36 units below yes; with a phone 810.35 high, skip is at y -251.1 and yes
            // at -215.1.
            btn_skip_script = ButtonS_UI.CreateButtonS(phoneTrf, new Vector3(0, -(phoneSize.y / 3 - 19), -12f), CyvibexController.ButtonTypes.NoIcon, new Vector2(270, 64), CyvibexController.ButtonColors.Blue, btnSkipTxt, 0, 45);
            btn_skip_script.gameObject.transform.localScale = CyvibexController.nearZeroVector;
            btn_yes_script = ButtonS_UI.CreateButtonS(phoneTrf, new Vector3(0, -(phoneSize.y / 3 - 55), -3f), CyvibexController.ButtonTypes.NoIcon, new Vector2(300, 64), CyvibexController.ButtonColors.Blue, btnYesTxt1, 0, 45);
            btn_yes_script.gameObject.transform.localScale = CyvibexController.nearZeroVector;
            IYesText = btn_yes_script.gameObject.GetComponentInChildren<ISunText>();
            // No sits one button height (64) plus 1.2 paddings below yes.
            btn_no_script = ButtonS_UI.CreateButtonS(phoneTrf, new Vector3(0, btn_yes_script.transform.localPosition.y - CyvibexController.padding * 1.2f - 64, -5f), CyvibexController.ButtonTypes.NoIcon, new Vector2(270, 64), CyvibexController.ButtonColors.Red, btnNoTxt, 0, 45);
            btn_no_script.gameObject.transform.localScale = CyvibexController.nearZeroVector;
            //show bubble
            girlBubble = BubbleUI_Script.Create(bubble1Txt, new Vector2(320f, 140f), "GirlBubble", phoneTrf, -3f, false, 0f, 70f, Vector4.one * CyvibexController.padding, "Textures/white_bubble", Color.white, new Color(0.5f, 0.5f, 0.5f, 1f), default(Color), false, TaskUtils.Anchor.UpperCenter, "");
            bubbleObj = girlBubble.gameObject;
            girlBubble.SetTextAligement(TextAnchor.MiddleCenter);
            girlBubble.ForceSetFontSize(40, 10);
            bubbleObj.transform.localPosition = new Vector3(0,  phoneSize.y/2-180, -3);
            girlBubble.DoFade(0.0f);
            StartCoroutine(SlidePhone());
            _loaded = true;
        }
        /// <summary>
        /// Shows the thanks text, waits the delay, fades it in, then after 0.4 s closes the scene
        /// without an action.
        /// </summary>
        IEnumerator SayThanksIe(float delay)
        {
            girlBubble.BubbleAllUpdate(thanksTxt, "", Vector2.zero, true);
            yield return new WaitForSeconds(delay);
            girlBubble.DoFade(1.0f, PERCENT_WIDTH_TO_MOVE_IN);
            yield return new WaitForSeconds(0.4f);
            CloseSceneNoAction();
        }
        /// <summary>
        /// Subscription is paired with OnDisable so the handler is not left registered while this
        /// scene is disabled.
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
        /// Only after a first yes: going to the background stops the pending thank-you, and coming
        /// back starts it again with a 1 s delay.
        /// </summary>
        private void OnApplicationStateChange(bool isBackground, string flavor)
        {
            if(isSelectGive)
            {
                if(isBackground)
                {
                    if(SayThanksCoroutine != null)
                    {
                        StopCoroutine(SayThanksCoroutine);
                    }
                }
                else
                {
                    StartCoroutine(SayThanksIe(1.0f));
                }
            }
        }

        void Update()
        {
            // Nothing runs until the base update reports ready, and the game logic below also
            // waits for _loaded.
            if (!InitBaseTaskUpdate(false))
                return;

            // Looked up by name every frame and deactivated whenever found.
            GameObject oHelper = GameObject.Find("oHelper");
            if (oHelper != null)
            {
                oHelper.SetActive(false);
            }

            if (!_loaded)
                return;

            if (!flying)
                idle_time += Time.deltaTime;
            if (smiling)
                smile_time += Time.deltaTime;
            if (needhelp)
                needhelp_time += Time.deltaTime;
            if (!show_skip)
                skip_time += Time.deltaTime;

            // Starts the sway only if SlidePhone has not stored its own run and no star is flying.
            if (PhoneMotionCo == null && !flying)
                StartCoroutine(PhoneMotion());
            // StarFly sets flying at once, which stops idle_time, so this starts one star per 0.8
            // s idle spell.
            if ((idle_time > 0.8f) && (star_count < starObj.Length))
            {
                StarFlyCo = StartCoroutine(StarFly());
            }
            // Fires once: needhelp is cleared here and by any catch, and the hint is appended in
            // brackets to the bubble's current text.
            if ((needhelp_time > 7f) && needhelp)
            {
                needhelp = false;
                needhelp_time = 0f;
                if (rate_sounds)
                    rate_sounds.PlayNewAudioOnce(rate_sounds.bubbleApear);
                
                girlBubble.BubbleAllUpdate(girlBubble.GetTitleText + "[" + bubble1Txt_add +"]", "", Vector2.zero, true);

                if (isVoiceSystemScenes)
                {
                    CyvibexController.voiceOverAudio.PlayKeyAudio(movCamFrames, keyHint);
                }

            }
            // Pops the skip button 2.3 s after skip_time began counting, to 0.8 scale.
            if ((skip_time > 2.3f) && (!show_skip))
            {
                show_skip = true;
                btn_skip_script.gameObject.transform.DOScale(new Vector3(0.8f, 0.8f, 1f), 0.5f).SetEase(Ease.OutBack);
            }
            if (InputS.GetMouseButtonDown(0))
            {
                RaycastHit hit;
                Physics.Raycast(CyvibexController.mainCamera.ScreenPointToRay(posMouse), out hit, CyvibexController.RayDistance);
                // Only the flying star can be hit and only when no fall is running; its flight
                // coroutine is stopped so StarFall alone moves it.
                if ((hit.collider != null) && (hit.collider.gameObject.name == "StarFly") && !falling)
                {
                    falling = true;
                    StopCoroutine(StarFlyCo);
                    StartCoroutine(StarFall());
                }
            }
            if (btn_no_script.IsUpCheckOnce)
            {
                // First no: asks for feedback instead of closing, relabels yes, plays the ask
                // animation and fades the stars.
                if (!feedback_asked)
                {

                    feedback_asked = true;

                    if (rate_sounds)
                        rate_sounds.PlayNewAudioOnce(rate_sounds.bubbleApear);

                    girlBubble.BubbleAllUpdate(bubble4Txt, "", Vector2.zero, true);
                    IYesText.text = btnYesTxt2;
                    girlBubble.DoFade(1.0f, PERCENT_WIDTH_TO_MOVE_IN);
                    if (skeletonAnimation != null)
                    {
                        skeletonAnimation.AnimationName = "4_ask";
                    }
                    if (isVoiceSystemScenes)
                    {
                        CyvibexController.voiceOverAudio.PlayKeyAudio(movCamFrames, "BUBBLE4");
                    }
                    StartCoroutine(StarsDssapear());
                }
                else
                {
                    // Second no, after feedback was asked, closes with the no result.
                    CloseScene(false,"no");
                }
            }
            if (btn_yes_script.IsUpCheckOnce)
            {
                // First yes reports a review action if skip was pressed, otherwise a stars action,
                // and starts the 2.5 s thank-you that closes the scene.
                if (!feedback_asked)
                {
                    isSelectGive = true;
                    SayThanksCoroutine = StartCoroutine( SayThanksIe(2.5f));
                    CyvibexController.voiceOverAudio.StopAudio();
                    if (skip_pressed)
                    {
                        ActionOnScene(true, "review");
                    }
                    else
                    {
                        ActionOnScene(true, "stars");
                    }
                }
                else
                {
                    // Yes after a no opens a report dialog unless an input dialog already exists;
                    // its OK closes the scene with the typed text's length as a string.
                    titleBubbleObj.SetActive(false);
                    if (!InputDialog.isInstance)
                    {
                        ReportDialog.Instance.CreateObj(transform, new Vector2(CyvibexController.ScreenWidth * 0.9f, CyvibexController.ScreenHeight * 0.7f), new Vector3(0, 0, CyvibexController.inputDialogPosZ), inputHereTxt, btnSendTxt, string.Empty, $"RateScreen:");
                        ReportDialog.Instance.SubscribeToOkButtonClick(() =>
                        {
                            CloseScene(true, "feedback", ReportDialog.Instance.Text.Length.ToString());
                        });
                       
                        if (isVoiceSystemScenes)
                        {
                            CyvibexController.voiceOverAudio.PlayKeyAudio(movCamFrames, "INPUTHERE");
                        }
                    }
                }
            }
            if (btn_back_script.IsUpCheckOnce)
            {
                CloseScene(false,"back");
            }
            // Skip stops the flying star and jumps to the final prompt with skip_pressed selecting
            // the review wording.
            if (btn_skip_script.IsUpCheckOnce)
            {
                skip_pressed = true;
                StopCoroutine(StarFlyCo);
                StartCoroutine(DoneFiveStars());
            }
            //for skeleton animation
            if (skeletonAnimation != null)
            {
                // Returns to idle 2 s after smiling began; later catches within that time do not
                // restart the count.
                if (smiling && (smile_time > 2f))
                {
                    skeletonAnimation.AnimationName = "0_idle";
                    smiling = false;
                    smile_time = 0f;
                }
                // Chains the intro animations into their follow-ups once the current track is
                // within 0.1 s of its end: 2_thumb into 3_thumb and 4_ask into 5_ask.
                if (skeletonAnimation.AnimationName == "2_thumb")
                {
                    ti = skeletonAnimation.state.GetCurrent(0);
                    if (ti.TrackTime > ti.AnimationEnd - 0.1f)
                    {
                        skeletonAnimation.state.ClearTracks();
                        skeletonAnimation.AnimationName = "3_thumb";
                    }
                }
                if (skeletonAnimation.AnimationName == "4_ask")
                {
                    ti = skeletonAnimation.state.GetCurrent(0);
                    if (ti.TrackTime > ti.AnimationEnd - 0.1f)
                    {
                        skeletonAnimation.state.ClearTracks();
                        skeletonAnimation.AnimationName = "5_ask";
                    }
                }
            }
        }
    }
}
