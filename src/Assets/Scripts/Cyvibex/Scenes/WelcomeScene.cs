/*
 * Runs the welcome-back reward scene. The player taps a shaking box to open it and collect a
 * diamond reward; otherwise, after a period of idle time, a countdown starts and the scene closes
 * itself. SystemScene supplies the title, subtitle and hint texts and the glow and dots images,
 * SetSpineGO places the kids and box skeletons, and InitScene builds the texts, particles and a
 * hidden back button. Update then works as a frame-by-frame state machine. It steps the box
 * through its "1_shake", "2_open" and "3_diamond" animations, grants the score once, and closes
 * with a response of "back", "accepted", "timeout" or "longtimeout". An idle timer drives the
 * voiceover, when the back button appears, and the timeouts.
 */
using System;
using System.Collections;
using DG.Tweening;
using Spine.Unity;
using Cyvibex.Common;
using Cyvibex.Handlers;
using Cyvibex.Models.Results;
using Cyvibex.Models.TaskParts;
using Cyvibex.Models.Tasks;
using Cyvibex.TaskScripts.Common;
using static Cyvibex.TaskScripts.Common.SpineLoader;
using Cyvibex.Utils;
using UnityEngine;
using Task = Cyvibex.Models.Tasks.Task;

namespace Cyvibex.Scenes
{
    public class WelcomeScene : SystemScene
    {
        AudioSoundControl welcome_sounds;
        GameObject box;
        
        private storyFrame[] movCamFrames;
        private float frameLen = 0f;
        private bool titlePlayed = false;
        private bool subtitlePlayed = false;
        private int rewardScore;
        
        /// <summary>
        /// Static, so all instances share them; each InitScene call replaces them.
        /// </summary>
        static ISunText ITitleText;
        static ISunText ISubTitleText;
        static ISunText rewardText;

        private string titleTxt;
        private string subTitleTxt;
        private string helpTxt;

        private Transform glowTrf;
        private Transform dotsTrf;

        public static ButtonS_UI btn_back_script;
        
        /// <summary>
        /// Seconds the scene has been open in the foreground; it pauses in the background and goes
        /// back to zero on resume.
        /// </summary>
        private float idle_time = 0.0f;
        private ParticleSystem particles;
        
        Coroutine CountDownCo;
        Coroutine RotateGlowCo;
        Coroutine ShowRewardCo;

        private bool isInBackground;
        /// <summary>
        /// Ensures the reward is granted only once; also passed as the isHelping flag when the
        /// player leaves by the back button.
        /// </summary>
        private bool isAdded;
        /// <summary>
        /// Set when the box is opened; it blocks the back button reveal and both idle timeouts.
        /// </summary>
        private bool isClicked;

        protected override void OnStart()
        {
            // Adds a screen-sized 2D collider to the lesson scene object.
            var bkgCollider = CyvibexController._LessonScene.gameObject.AddComponent<BoxCollider2D>();
            bkgCollider.size = new Vector2(CyvibexController.ScreenWidth, CyvibexController.ScreenHeight);
        }

        protected override void SetText(storyImage storyImg)
        {
            switch (storyImg.key)
            {
                case SystemScene.keyHint:
                    // The hint is stored in upper case; it replaces the subtitle when the
                    // countdown starts.
                    helpTxt = storyImg.textContent.ToUpper();
                    break;
                case SystemScene.keyTitle:
                    titleTxt = storyImg.textContent;
                    break;
                case SystemScene.keySubtitle:
                    subTitleTxt = storyImg.textContent;
                    break;
            }
        }
        
        protected override void SetImage(Texture2D texture, storyImage storyImg, int i)
        {
            Vector2 objSize = new Vector2(853, 853);
            // Index i is the image's left-to-right rank, so InitScene treats slot 0 as the glow
            // and slot 1 as the dots.
            taskAnswerImageObjs[i] = TaskUtils.CreateSpriteQuad(texture, objSize, null, "");
            taskAnswerImageObjs[i].AddComponent<BoxCollider>().size = objSize;
        }

        protected override void SetBubbles(Task.Area areaData, int i)
        {
            bubbleObj = areaData.oArea;
            var bubble = bubbleObj.GetComponentInChildren<ISunText>();
            if (bubble != null)
            {
                // Clears any text in the bubble area.
                bubble.text = "";
            }
        }
        
        /// <summary>
        /// Needs at least two skeletons, the kids first and the box second; with fewer, nothing is
        /// placed, but the base call still initialises the scene.
        /// </summary>
        protected override void SetSpineGO(GameObject[] oSceletons, cSkeleton[] skeletons)
        {
            skeletonObjs = oSceletons;
            float starScale = 0.2f;
            if (skeletonObjs != null && skeletonObjs.Length > 1)
            {
                // kids
                skeletonObjs[0].name = "Kids_Spine";
                skeletonObjs[0].transform.SetParent(transform);
                skeletonObjs[0].transform.localScale *= starScale;
                skeletonObjs[0].transform.localPosition = new Vector3(-CyvibexController.padding / 4, 0.215f * CyvibexController.ScreenHeight, -7);
                skeletonAnimation = skeletonObjs[0].GetComponent<SkeletonAnimation>();
                // Loops the kids skeleton's "animation" on track 0.
                skeletonAnimation.state.SetAnimation(0, "animation", true);
                skeletonAnimation.timeScale = 1f;
                skeletonAnimation.loop = true;

                // box
                starScale = PERCENT_WIDTH_TO_MOVE_IN;
                skeletonObjs[1].name = "Box_Spine";
                skeletonObjs[1].transform.SetParent(transform);
                skeletonObjs[1].transform.localScale *= starScale;
                skeletonObjs[1].transform.localPosition = new Vector3(2 * CyvibexController.padding / 3, -0.19f * CyvibexController.ScreenHeight, -50f);
                // The collider size is divided by the same factor that scaled the object down,
                // which cancels that scaling; the box therefore takes taps over an area about the
                // size of the screen.
                skeletonObjs[1].AddComponent<BoxCollider>().size = new Vector3(CyvibexController.ScreenWidth, CyvibexController.ScreenHeight, 1) / starScale;
                
                // skeletonAnimation now refers to the box, and every animation check in Update
                // reads it.
                skeletonAnimation = skeletonObjs[1].GetComponent<SkeletonAnimation>();
                skeletonAnimation.state.SetAnimation(0, "1_shake", true);
                skeletonAnimation.timeScale = 2f;
                skeletonAnimation.loop = true;
                box = skeletonObjs[1];
            }
            else
            {
                Debug.LogWarning("! skeletonObjs = null , Spine not loaded!");
            }
            
            // Calls InitScene and SetTask after both skeletons are placed.
            base.SetSpineGO(oSceletons, skeletons);
        }
        
        /// <summary>
        /// Runs every frame until stopped. The dots turn at 4 degrees per second one way and the
        /// glow at 7 degrees per second the other way.
        /// </summary>
        private IEnumerator RotateGlow()
        {
            while (true)
            {
                dotsTrf.rotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, dotsTrf.rotation.eulerAngles.z - 4.0f * Time.deltaTime));
                glowTrf.rotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, glowTrf.rotation.eulerAngles.z + 7.0f * Time.deltaTime));
                // Bounces the glow between scales 0.8 and 1.0: a shrink tween starts when the
                // scale is above 0.99 and a grow tween when it is below 0.81.
                if (glowTrf.localScale.x > 0.99f) {
                    glowTrf.DOScale(0.8f, 1.4f);
                }
                if (glowTrf.localScale.x < 0.81f) {
                    glowTrf.DOScale(1.0f, 1.4f);
                }
                yield return null;
            }
        }

        private IEnumerator ShowReward()
        {
            float time = PERCENT_WIDTH_TO_MOVE_IN;
            yield return new WaitForSeconds(time);
            
            // The subtitle fades out over 0.4 s; only once that finishes is the reward number
            // shown and faded in to white over 0.5 s.
            ISubTitleText.DoColor(new Color(1, 1, 1, 0), 0.4f, () =>
                {
                    if (rewardText != null)
                    {
                        rewardText.text = rewardScore.ToString();
                        rewardText.gameObj.SetActive(true );
                        rewardText.DoColor(ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.White], 0.5f);
                    }
                }
            );
            // The diamond particles start straight away, while the subtitle is still fading.
            particles.Play();
            yield return new WaitForSeconds(0.7f);
            
            // box and number disappear
            skeletonObjs[1].transform.DOScale(CyvibexController.nearZeroVector, 2f);
        }

        protected override string sceneName()
        {
            return "welcome";
        }
        /// <summary>
        /// Called through SetSpineGO, so the skeletons and the images from SetImage already exist
        /// here.
        /// </summary>
        protected override void InitScene()
        {
            if (isVoiceSystemScenes)
            {
                TaskAnimatedStory assignment = (TaskAnimatedStory)CurrentTask;
                if (assignment != null)
                {
                    movCamFrames = new storyFrame[assignment.FramesData.Length];
                    // Frame data is kept only in voice mode; PlayKeyAudio uses it to find the
                    // title, subtitle and tap clips.
                    movCamFrames = assignment.FramesData;
                }
            }

            if (taskAnswerImageObjs[0] != null)
            {
                glowTrf = taskAnswerImageObjs[0].transform;
                glowTrf.SetParent(transform);
                glowTrf.name = "Glow";
                glowTrf.localPosition = new Vector3(11, -0.13f * CyvibexController.ScreenHeight, -2);
            }
            
            if (taskAnswerImageObjs[1] != null)
            {
                dotsTrf = taskAnswerImageObjs[1].transform;
                dotsTrf.SetParent(transform);
                dotsTrf.name = "Dots";
                // The dots share the glow's position, so the two images rotate about the same
                // point.
                dotsTrf.localPosition = glowTrf.localPosition;
            }
            
            rewardScore = Features.welcomeback_reward;
            
            // set on start initial
            welcome_sounds = CyvibexController.soundControl;

            // text
            ITitleText = UTextCreate.CreateUiTextGO(gameObject, "Title");
            ITitleText.TextContainerSize = new Vector2(0.8f * CyvibexController.ScreenWidth, 0.1f * CyvibexController.ScreenHeight);
            ITitleText.FontSize(50f, 30f);
            ITitleText.color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.White];
            ITitleText.transf.localPosition = new Vector3(0, 0.068f * CyvibexController.ScreenHeight, -5);
            ITitleText.text = titleTxt;

            ISubTitleText = UTextCreate.CreateUiTextGO(gameObject, "SubTitle");
            ISubTitleText.TextContainerSize = new Vector2(0.8f * CyvibexController.ScreenWidth, 0.2f * CyvibexController.ScreenHeight);
            ISubTitleText.FontSize(40f, 25f);
            ISubTitleText.color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Yellow];
            ISubTitleText.transf.localPosition = new Vector3(0, -0.33f * CyvibexController.ScreenHeight, -5);
            ISubTitleText.text = subTitleTxt;

            rewardText = UTextCreate.CreateUiTextGO(gameObject, "RewardCount");
            rewardText.TextContainerSize = new Vector2(0.8f * CyvibexController.ScreenWidth, 0.2f * CyvibexController.ScreenHeight);
            rewardText.FontSize(80f);
            rewardText.color = new Color(1, 1, 1, 0);
            rewardText.transf.localPosition = new Vector3(0, -0.35f * CyvibexController.ScreenHeight, -5);
            rewardText.transf.localScale = new Vector3(2.2f, 2.2f, 1);
            // The reward text starts transparent and inactive; ShowReward turns it on after the
            // box opens.
            rewardText.gameObj.SetActive(false);

            var result = (GameObject) Instantiate(Resources.Load("Prefabs/Particles/Diamonds1"));
            particles = result.GetComponent<ParticleSystem>();
            particles.transform.SetParent(transform);
            // Placed at the same x and y as the box skeleton, so the diamonds burst from the box.
            particles.transform.localPosition = new Vector3(2 * CyvibexController.padding / 3, -0.19f * CyvibexController.ScreenHeight, 0);
            var renderer = particles.GetComponent<ParticleSystemRenderer>();
            var texDiamond = (Texture2D)Resources.Load("Textures/diamond_100");
            if (texDiamond != null) renderer.material.mainTexture = texDiamond;
            
            // Places the back button near the top-right corner, inset from each edge by
            // seven-thirds of the padding.
            btn_back_script = ButtonS_UI.CreateButtonS(transform, new Vector3(CyvibexController.ScreenWidth/2 - CyvibexController.padding * 7 / 3, CyvibexController.ScreenHeight/2 - CyvibexController.padding * 7 / 3, -7), CyvibexController.ButtonTypes.Close, CyvibexController.ButtonColors.Blue);
            btn_back_script.gameObject.name = "btn_Back";
            // Stays hidden until Update reveals it after the idle delay.
            btn_back_script.gameObject.SetActive(false);

            idle_time = 0;
            RotateGlowCo = StartCoroutine(RotateGlow());
            
            // Enables Update; it does nothing until this point.
            _loaded = true;
        }

        private void StopCoroutines()
        {
            if (CountDownCo != null) StopCoroutine(CountDownCo);
            if (RotateGlowCo != null) StopCoroutine(RotateGlowCo);
            if (ShowRewardCo != null) StopCoroutine(ShowRewardCo);
        }

        /// <summary>
        /// Counts down from seconds to 0 inclusive, so CountDown(5) shows six numbers: 5, 4, 3, 2,
        /// 1, 0. Each number grows from zero to eight times its size over 0.9 s, stays for a wait,
        /// then fades over 0.55 s, followed by a 0.6 s pause.
        /// </summary>
        private IEnumerator CountDown( int seconds)
        {
            var numberGO = new GameObject();
            numberGO.name = "number";
            // Finds the box by the name SetSpineGO gave it, so the number sits on the box and
            // later shrinks along with it.
            numberGO.transform.SetParent(GameObject.Find("Box_Spine").transform);
            numberGO.transform.localPosition = new Vector3(10, 0.125f * CyvibexController.ScreenHeight, -5);
            
            var numberText = UTextCreate.CreateUiTextGO(numberGO, "ISunText");
            numberText.transf.SetParent(numberGO.transform);
            numberText.transf.localPosition = new Vector3(0, 0, -5);
            numberText.TextContainerSize = new Vector2(CyvibexController.ScreenHeight/3, CyvibexController.ScreenHeight/3);
            numberText.FontSize(120);
         
            CyvibexController.voiceOverAudio.PlayKeyAudio(movCamFrames, "TAP");
            
            for (int i = seconds; i >= 0; i--) {
                numberGO.transform.localScale = new Vector3(0, 0, 1);
                numberText.text = i.ToString();
                numberText.color = Color.white;
                numberGO.transform.DOScale(new Vector3(8, 8, 1), 0.9f);
            
                float time = PERCENT_WIDTH_TO_MOVE_IN;
                yield return new WaitForSeconds(time);
                
                numberText.DoColor(new Color(1, 1, 1, 0), 0.55f, null);
                yield return new WaitForSeconds(0.6f);
            }
            // A countdown that ends without being interrupted restarts with response "timeout".
            CloseScene(false, isRestart:  true,  response: "timeout");
            yield return null;
        }

        private void OnEnable()
        {
            // Subscribes while enabled, and OnDisable unsubscribes, so a disabled scene does not
            // receive app state events.
            AppStateController.OnAppStateChangeEvent += OnApplicationStateChange;
        }

        private void OnDisable()
        {
            AppStateController.OnAppStateChangeEvent -= OnApplicationStateChange;
        }

        private void OnApplicationStateChange(bool isBackground, string flavor)
        {
            if (isBackground)
            {
                isInBackground = true;
                return;
            }

            isInBackground = false;
            // Returning to the foreground gives the player a fresh idle period before the button,
            // voiceover and timeouts fire again.
            idle_time = 0.0f;
        }

        private void Update()
        {
            // Waits for InitScene to set _loaded; GoHome clears it again, so a close happens only
            // once even though the conditions below hold on later frames.
            if (!_loaded || btn_back_script == null || btn_back_script.transform == null) return;
            
            RaycastHit Hit;
            
            if (btn_back_script.IsUpCheckOnce)
            {
                 StopCoroutines();
                 // isAdded tells the controller whether the reward was already granted before the
                 // player left.
                 CloseScene(isAdded, isRestart: true, response: "back");
                 return;
            }
            
            // clicking open box
            if (InputS.GetMouseButtonDown(0)) {
                Physics.Raycast(CyvibexController.mainCamera.ScreenPointToRay(InputS.mousePosition), out Hit, CyvibexController.RayDistance);
                if (Hit.transform != null) {
                    if (Hit.transform.name == "btn_Back")
                    {
                        // A tap on the back button is left for IsUpCheckOnce to handle on a later
                        // frame.
                        return;
                    }
                    if (Hit.transform.name.Contains("Box_Spine")) {
                        // Only acts while the box is still shaking, so later taps cannot restart
                        // the opening or the reward coroutine.
                        if (skeletonAnimation != null && skeletonAnimation.AnimationName == "1_shake")
                        {
                            if (welcome_sounds) welcome_sounds.PlayNewAudioOnce(welcome_sounds.magicMallet);
                            skeletonAnimation.state.ClearTracks();
                            skeletonAnimation.AnimationName = "2_open";
                            skeletonAnimation.loop = true;
                            skeletonAnimation.timeScale = 3f;

                            // Opening the box cancels any countdown that has already started.
                            if (CountDownCo != null) StopCoroutine(CountDownCo);
                            ShowRewardCo = StartCoroutine(ShowReward());

                              // The back button moves 84 units down so it is out of the way while
                              // the reward shows.
                              btn_back_script.transform.DOLocalMoveY(btn_back_script.transform.localPosition.y - 84, 0.5f);
                            isClicked = true;
                        }
                    }
                }
            }
            if (skeletonAnimation != null && skeletonAnimation.AnimationName == "2_open")
            {
                ti = skeletonAnimation.state.GetCurrent(0);
                // Switches to "3_diamond" within 0.1 s of the end of "2_open". The status and
                // score are saved once, guarded by isAdded.
                if (ti.TrackTime > ti.AnimationEnd - 0.1f)
                {
                    skeletonAnimation.state.ClearTracks();
                    skeletonAnimation.AnimationName = "3_diamond";
                    skeletonAnimation.timeScale = 2f;
                    if (!isAdded)
                    {
                        CurrStatus = TaskResult.Status.FullyViewed;
                        AddScoreAndSave(rewardScore);
                        isAdded = true;
                    }
                }
            }


            if (skeletonAnimation != null && skeletonAnimation.AnimationName == "3_diamond")
            {
                ti = skeletonAnimation.state.GetCurrent(0);
                // The scene closes with "accepted" once the track time passes the end of
                // "3_diamond" by 4 s.
                if (ti.TrackTime > ti.AnimationEnd + 4)
                {
                    StopCoroutines();
                    CloseScene(isHelping: true, isRestart: true, response: "accepted");
                }
            }
            
            
            // end of animations

            if (!isInBackground)
            {
                idle_time = idle_time + Time.deltaTime;
            }
            
            // The back button appears after 2 s of idle time, or 0.5 s in developer mode, unless
            // the box has been opened.
            if (idle_time > (Settings.DeveloperMode ? 0.5f : 2f) && !isClicked)
            {
                btn_back_script.gameObject.SetActive(true);
            }
            if (idle_time > 1f && titlePlayed == false && isVoiceSystemScenes && CyvibexController.voiceOverAudio != null)
            {
                // frameLen takes the value PlayKeyAudio returns, so the subtitle clip is timed
                // from it; for example, if it returns 3, the subtitle plays once idle_time passes
                // 4.5 s.
                frameLen = CyvibexController.voiceOverAudio.PlayKeyAudio(movCamFrames, SystemScene.keyTitle);
                titlePlayed = true;
            }

            if (idle_time > (frameLen + 1.5f) && subtitlePlayed == false && isVoiceSystemScenes && CyvibexController.voiceOverAudio != null)
            {
                CyvibexController.voiceOverAudio.PlayKeyAudio(movCamFrames, SystemScene.keySubtitle);
                subtitlePlayed = true;
            }

            // if 12 seconds do staring timeout animation
            // if 27 seconds do closing timeout animation and switch to lesson scene
            if (idle_time > 12f && CountDownCo == null && !isClicked)
            {
                // CountDownCo is set here and not cleared afterwards, so the countdown starts only
                // once per scene. The subtitle switches to the hint text at the same moment.
                CountDownCo = StartCoroutine(CountDown(5));
                ISubTitleText.text = helpTxt;
                ISubTitleText.DoColor(ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.White], 0.4f, null);
            }
            if (idle_time > 27f && !isClicked)
            {
                if (CountDownCo != null)
                {
                    StopCoroutine(CountDownCo);
                }
                // A second limit in case the scene is still open at 27 s of idle time: any
                // countdown is stopped and the scene closes with "longtimeout".
                CloseScene(false, isRestart: true, response: "longtimeout");
            }
        }
    }
}
