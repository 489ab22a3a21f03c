/*
 * Runs a slideshow task: it lays out three reusable slide containers (previous, current, next),
 * fills them with slide images and text, and moves between slides by drag, by forward/back calls,
 * by seeking on a progress indicator, or automatically as voiceover time passes each slide's
 * timestamp. Setup is a chain of callbacks: Start requests the task areas, SetAreas sizes
 * backgrounds and asks for the first texture, FirstTextureLoaded loads the second and then starts
 * InitAnimProgress and SetTask. Update handles touch input and per-frame motion, FixedUpdate
 * drives autoplay, and ScrollToIdx animates with DOTween and rotates slIdxs so the containers are
 * reused. currentIdx, slIdxs, currSlideTw and textureToBeShownReady are shared by all these paths
 * and decide whether a new scroll may start.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using DG.Tweening;

using Cyvibex.Common;
using Cyvibex.Handlers;
using Cyvibex.IO;
using Cyvibex.Models.Results;
using Cyvibex.Models.Tasks;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;

namespace Cyvibex.TaskScripts {

    /// <summary>
    /// Slideshow task behaviour; also reports Done, FullyViewed or HalfViewed through the base task
    /// status when the result is saved.
    /// </summary>
    public class TaskSlideshowScript : TaskScript {
        private TaskSlideshow task;
        /// <summary>
        /// Index of the slide on screen, kept within 0..slides.Length-1 by the range checks in
        /// ScrollToIdx.
        /// </summary>
        private int currentIdx;
        /// <summary>
        /// Container being dragged by the finger; null when no drag is active, which turns off the
        /// drag branch of Update.
        /// </summary>
        private Transform slideDraggedTrf;
        private float slideImageMaxWidth;
        /// <summary>
        /// Units per second used by the return and paginate motions; at 850 and 60 fps a frame
        /// moves about 14.2 units.
        /// </summary>
        private float slideMovingSpeed = 850f;
        /// <summary>
        /// Set on release when a swipe is too short or points past the first or last slide; Update
        /// then eases the current slide back to x = 0.
        /// </summary>
        private bool returning;
        /// <summary>
        /// False while an upcoming slide is being laid out; autoplay will not scroll until
        /// TextureForSlideLoaded sets it back to true.
        /// </summary>
        private bool textureToBeShownReady;
        private int paginate; // 1: backward, -1: forward, 0: none
        /// <summary>
        /// Finger x at press time, minus the slide's offset when a paginate motion was interrupted,
        /// so the slide keeps its position under the finger.
        /// </summary>
        private float mouseDragStartedPosX;
        private bool isFwdButShow;
        /// <summary>
        /// Maps the roles previous/current/next (positions 0, 1, 2) to indices in slidesTrfs;
        /// rotated after each scroll instead of moving slide content between containers.
        /// </summary>
        private List<int> slIdxs = new List<int>();
        private float SLIDE_ANIMATION_DURATION = 0.5f;
        /// <summary>
        /// The three containers in fixed hierarchy order Previous, Current, Next; only slIdxs tells
        /// which role each one plays at the moment.
        /// </summary>
        Transform[] slidesTrfs;
        /// <summary>
        /// Voiceover time at which autoplay leaves the current slide; on the last slide it is
        /// replaced by the audio duration.
        /// </summary>
        private float currentSlideTimestamp;
        /// <summary>
        /// Read by SaveResult to decide between FullyViewed and HalfViewed.
        /// </summary>
        private bool isLastSlide;
        private float backgroundSizeY; //размер фонового задника
        private float backgroundPosY; //смещение фонового задника
        private float backgroundUpperPosY; //у заднего фона по y - максимальная вершина
        private float slideTextDefPosZ = -10;
        Transform slidesTr;
        public AnimStoryProgress animStoryProgress;
        Color backgrdColor;
        Color fontColor;
        private string bibleLinkColorStr = string.Empty;
        /// <summary>
        /// Height reserved for the progress indicator, taken off the background height in SetAreas.
        /// </summary>
        private float animProgressAreaHeight = CyvibexController.padding * 4.3f;
        /// <summary>
        /// Height kept free for text under the image; TextureForSlideLoaded shrinks tall images to
        /// respect it.
        /// </summary>
        private float textAreaMinHeight = 150f;
        TaskUtils.Anchor textAlignment;

        /// <summary>
        /// One texture per slide, indexed by slide; a slot stays null until its load callback runs.
        /// </summary>
        private Texture2D[] slideTextures;
        private TaskSlideshowResult result;
        /// <summary>
        /// Set by the progress indicator while the user is seeking; together with isSeeking it
        /// stops Update from overwriting the indicator with audio time.
        /// </summary>
        private bool isSeekMode;
        private bool isSeeking;
        /// <summary>
        /// Lets Update configure the forward-button timer on one frame only.
        /// </summary>
        private bool isBtnTimerSetted;

        bool isSetLastTimeStamp;
        bool isVoiceOverStarted;
        bool isVoiceOverFinished;

        /// <summary>
        /// Tween that moves the current slide away; while it plays, input, autoplay, NextSlide and
        /// PrevSlide treat the slideshow as busy.
        /// </summary>
        DG.Tweening.Tweener currSlideTw;

        /// <summary>
        /// Stops early when there is no task or no slides; otherwise setup continues asynchronously
        /// in SetAreas once the task areas are loaded.
        /// </summary>
        void Start() {
            task = (TaskSlideshow)InitCurrentTask();

            if (task == null) {
                return;
            }

            if (task.slides == null || task.slides.Length == 0) {
                Debug.LogWarning("Task contains no slides, quitting.");
                CyvibexController._NavigationBar.SetTaskMode();
                HideLoadingIndicator(false);
                return;
            }

            // With a voiceover the task turns background music off.
            if (!string.IsNullOrEmpty(task.voiceoverAudioPath)) {
                task.isAllowBgMusic = false;
            }

            currentIdx = 0;
            // The first slide's timestamp is the first point at which autoplay advances.
            currentSlideTimestamp = task.slides[currentIdx].timestamp;

            LoadTaskAreas(new TaskScript.TaskAreas(SetAreas));
        }

        /// <summary>
        /// Reads the area layout: the work area gives colors, text alignment and background
        /// geometry, the bubble area is removed when the title is empty, and work/work2 lose their
        /// sliced sprite because the slide containers draw their own backgrounds; then it prepares
        /// the containers and requests slide 0's texture.
        /// </summary>
        private void SetAreas(Task.Area[] areasData, BoxCollider bkgCollider) {
            for (int i = 0; i < areasData.Length; i++) {
                if (areasData[i].name == "work") {
                    // Link color as hex when the area defines one, otherwise empty so the bubble
                    // keeps its own link color.
                    bibleLinkColorStr = areasData[i].itemsFontEffectColor != Color.clear ? ColorUtils.ColorToHex(areasData[i].itemsFontEffectColor, true) : string.Empty;

                    //в случае, если у задачи пустой title и достигнут флаг extendSlideShowIfTitleEmpty - увеличивается размер РАМКИ с текстом, заходит за границы заголовка
                    if (string.IsNullOrEmpty(task.title) && Features.HasFlag("extendSlideShowIfTitleEmpty")) {
                        // Worked example with ScreenHeight 1000, answerAreaHeight 100, navi bar
                        // 80, padding 20 (reserved area 86): top = 400, size = 400 + 500 - 80 - 86
                        // = 734, centre = 400 - 367 - 20 = 13.
                        backgroundUpperPosY = CyvibexController.ScreenHeight / 2 - answerAreaHeight; //максимальная высота без учета заголовка
                        backgroundSizeY = backgroundUpperPosY + CyvibexController.ScreenHeight / 2 - CyvibexController.GetNaviBarHeight() - animProgressAreaHeight;
                        backgroundPosY = backgroundUpperPosY - (backgroundSizeY / 2) - CyvibexController.padding;
                    } else {
                        //стандартный инит параметров немного выше и чуть смещение нижней границы )
                        backgroundSizeY = areasData[i].rect.height - animProgressAreaHeight;
                        // With area centre y0 and height h, the new size h - a and centre y0 + a/2
                        // keep the top edge at y0 + h/2 and lift the bottom edge by the reserved
                        // height a.
                        backgroundPosY = areasData[i].oArea.transform.localPosition.y + animProgressAreaHeight * 0.5f;
                        // Top edge of the background, derived from the centre and the size just
                        // computed.
                        backgroundUpperPosY = backgroundPosY + (backgroundSizeY / 2);
                    }

                    backgrdColor = areasData[i].itemsBgColor;
                    fontColor = areasData[i].itemsFontColor;
                    textAlignment = areasData[i].itemsAlignment;

                } else if (areasData[i].name == "bubble") {
                    if (string.IsNullOrEmpty(task.title)) {
                        // Without a title the bubble area holding it is destroyed.
                        UnityEngine.Object.Destroy(areasData[i].oArea);
                    }
                }

                if (areasData[i].name == "work" || areasData[i].name == "work2") {
                    // Applies to both work and work2, independently of the branches above.
                    UnityEngine.Object.Destroy(areasData[i].oArea.GetComponent<tk2dSlicedSprite>());
                }
            }

            // Requires a child "Slides" with children Previous, Current and Next, each carrying a
            // BoxCollider; if any is missing the following calls throw a NullReferenceException.
            slidesTr = transform.Find("Slides");
            slidesTr.localPosition = Vector3.zero;
            slidesTrfs = new Transform[3];

            slidesTrfs[0] = slidesTr.Find("Previous");
            slidesTrfs[1] = slidesTr.Find("Current");
            slidesTrfs[2] = slidesTr.Find("Next");

            // Initial roles match the hierarchy order: container 0 previous, 1 current, 2 next.
            slIdxs.Add(0);
            slIdxs.Add(1);
            slIdxs.Add(2);

            // Sized to the slide count so any slide index can be cached.
            slideTextures = new Texture2D[task.slides.Length];

            // Must run after the loop above, because it uses the colors, alignment and background
            // geometry read from the work area, and after slidesTr is found.
            AdjustBackgrounds();

            // Each collider covers the slide background at z -1; Update raycasts against these to
            // tell whether a press landed on the current slide.
            Vector2 slideColliderSize = new Vector2(CyvibexController.ScreenWidth - CyvibexController.padding*2, backgroundSizeY);
            Vector3 slideColliderPos = new Vector3(0, backgroundPosY, -1);
            for (int i = 0; i < slidesTrfs.Length; i++) {
                BoxCollider bc = slidesTrfs[i].GetComponent<BoxCollider>();

                bc.size = slideColliderSize;
                bc.center = slideColliderPos;
            }

            // Previous starts one screen width to the left, next one to the right, all at the same
            // depth.
            slidesTrfs[0].localPosition = new Vector3(-CyvibexController.ScreenWidth, 0, -CyvibexController.padding*2);
            slidesTrfs[1].localPosition = new Vector3(0, 0, -CyvibexController.padding*2);
            slidesTrfs[2].localPosition = new Vector3(CyvibexController.ScreenWidth, 0, -CyvibexController.padding*2);

            // The background is ScreenWidth minus two paddings wide, so this width leaves one
            // padding on each side of the image inside it.
            slideImageMaxWidth = (CyvibexController.ScreenWidth - CyvibexController.padding*4);

            // Setup continues in FirstTextureLoaded.
            Storage.GetTexture(task.slides[0].imagePath, FirstTextureLoaded, false);
        }

        /// <summary>
        /// Defaults missing colors (black text, white background), then gives each of the three
        /// containers a background of the computed size and an empty text bubble that
        /// TextureForSlideLoaded later fills.
        /// </summary>
        private void AdjustBackgrounds() {
            float backgroundWidth = CyvibexController.ScreenWidth - (CyvibexController.padding * 2);

            if (fontColor == Color.clear) {
                fontColor = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Black];
            }

            if (backgrdColor == Color.clear) {
                backgrdColor = Color.white;
            }

            // The sliced sprite's dimensions are in unscaled units, so sizes are divided by its
            // scale: a 680-wide background at scale 2 needs dimensions of 340.
            Transform bkgTr1 = slidesTr.Find("Current/Background");
            tk2dSlicedSprite bkgSSprite = bkgTr1.GetComponent<tk2dSlicedSprite>();
            //к размеру для slicedSprite нужно относиться с коэффициентом!!
			bkgSSprite.dimensions = new Vector2(backgroundWidth / bkgSSprite.scale.x, backgroundSizeY / bkgSSprite.scale.y);
            bkgSSprite.color = backgrdColor;
            // Background sits at z 1, behind the text bubble placed at slideTextDefPosZ (-10).
            bkgTr1.localPosition = new Vector3(0, backgroundPosY, 1);

            // init text
            TaskUtils.CreateBubble(string.Empty, new Vector2(100, 100), "BubbleTextUI", bkgTr1, slideTextDefPosZ, false, 0, 0, new Vector4(CyvibexController.padding, CyvibexController.padding, CyvibexController.padding, CyvibexController.padding),
                                   string.Empty, new Color(1, 1, 1, 0), fontColor, new Color(1, 1, 1, 0), false, textAlignment).GetComponent<BubbleUI_Script>().IsCanvas = true;

            // Same setup for the Next container.
            bkgTr1 = slidesTr.Find("Next/Background");
            bkgSSprite = bkgTr1.GetComponent<tk2dSlicedSprite>();
            //к размеру для slicedSprite нужно относиться с коэффициентом!!
			bkgSSprite.dimensions = new Vector2(backgroundWidth / bkgSSprite.scale.x, backgroundSizeY / bkgSSprite.scale.y);
            bkgSSprite.color = backgrdColor;
            bkgTr1.localPosition = new Vector3(0, backgroundPosY, 1);
            // init text
            TaskUtils.CreateBubble(string.Empty, new Vector2(100, 100), "BubbleTextUI", bkgTr1, slideTextDefPosZ, false, 0, 0, new Vector4(CyvibexController.padding, CyvibexController.padding, CyvibexController.padding, CyvibexController.padding),
                                string.Empty, new Color(1, 1, 1, 0), fontColor, new Color(1, 1, 1, 0), false, textAlignment).GetComponent<BubbleUI_Script>().IsCanvas = true;

            // Same setup for the Previous container.
            bkgTr1 = slidesTr.Find("Previous/Background");
            bkgSSprite = bkgTr1.GetComponent<tk2dSlicedSprite>();
            //к размеру для slicedSprite нужно относиться с коэффициентом!!
			bkgSSprite.dimensions = new Vector2(backgroundWidth / bkgSSprite.scale.x, backgroundSizeY / bkgSSprite.scale.y);
            bkgSSprite.color = backgrdColor;
            bkgTr1.localPosition = new Vector3(0, backgroundPosY, 1);

            // init text
            TaskUtils.CreateBubble(string.Empty, new Vector2(100, 100), "BubbleTextUI", bkgTr1, slideTextDefPosZ, false, 0, 0, new Vector4(CyvibexController.padding, CyvibexController.padding, CyvibexController.padding, CyvibexController.padding),
                                               string.Empty, new Color(1, 1, 1, 0), fontColor, new Color(1, 1, 1, 0), false, textAlignment).GetComponent<BubbleUI_Script>().IsCanvas = true;
        }

        /// <summary>
        /// Lays slide 0 into the Current container and caches it; with more slides it loads slide 1
        /// into Next before starting the progress indicator, otherwise it finishes setup at once.
        /// </summary>
        private void FirstTextureLoaded(Texture2D texture) {
            TextureForSlideLoaded(0, slidesTrfs[1], texture);

            slideTextures[0] = texture;

            if (task.slides.Length > 1) {
                // Cleared until slide 1 is laid out, so autoplay cannot scroll onto an empty
                // container.
                textureToBeShownReady = false;
                Storage.GetTexture(task.slides[1].imagePath, (Texture2D t) => {
                    slideTextures[1] = t;
                    TextureForSlideLoaded(1, slidesTrfs[2], t);

                    StartCoroutine(InitAnimProgress());

                    SetTask();
                });

            } else {
                // A single-slide show moves the whole object to z -10.
                Vector3 newPos = transform.localPosition;
                newPos.z = -10;
                transform.localPosition = newPos;

                StartCoroutine(InitAnimProgress());
                SetTask();

                // A single slide without a timestamp (-1) or without an audio source counts as
                // seen at once, which SaveResult uses.
                if (currentSlideTimestamp == -1 || CyvibexController.voiceOverAudio.audioSource == null) {
                    isLastSlide = true;
                }
            }
        }

        /// <summary>
        /// Fits the image to slideImageMaxWidth, shrinks it so at least textAreaMinHeight plus half
        /// a padding stays free, places it at the top of the background and the text bubble below
        /// it. Example: max width 600, texture 1200x1600, background 900, padding 20: height 800
        /// exceeds 740, so the image becomes 555x740 at y 60 and the bubble gets 140 height at y
        /// -380, ending on the background's bottom edge.
        /// </summary>
        private void TextureForSlideLoaded(int slideIdx, Transform slideTrf, Texture2D texture) {
            // Guards load callbacks that arrive after the object was destroyed.
            if (transform == null) {
                Debug.LogWarning("Current object seems to be destroyed already, doing nothing.");
                return;
            }

            if (slideTrf != null) {
                Transform bkgImgContainerTr = slideTrf.Find("Background");

                float scale = slideImageMaxWidth / texture.width;
                float imgHeight = (float)texture.height*scale;

                // с измененными параметрами высоты фона требуется дополнительная корректировка размеров картинки
                float backgroundHeight = backgroundSizeY - CyvibexController.padding / 2 - textAreaMinHeight;
                float slideImageWidth = slideImageMaxWidth;
                if (imgHeight > backgroundHeight) {
                    // Ratio of the allowed height to the scaled height; the width shrinks by the
                    // same ratio to keep the aspect.
                    float shrinkCooef = backgroundHeight / imgHeight; // у нас первоначально идет уменьшение, поэтому тут коэффициент на который нужно уменьшить еще раза
                    slideImageWidth = slideImageMaxWidth * shrinkCooef;
                    imgHeight = backgroundHeight;
                }

                Vector2 newImgSize = new Vector2(slideImageWidth, imgHeight);

                Cyvibex.Utils.SunSprite image = bkgImgContainerTr.GetComponentInChildren<Cyvibex.Utils.SunSprite>();
                // The image is created on the first layout of a container and reused for later
                // slides shown in it.
                if (image == null) {
                    image = Cyvibex.Utils.SunSprite.CreateSpriteFromTexture("Image", bkgImgContainerTr, newImgSize, texture, false, false, 0, 0,
                                                                          Cyvibex.TaskScripts.Common.TaskUtils.Anchor.MiddleCenter, false);
                } else {
                    image.Size = newImgSize;
                    image.SetTexture(texture);
                }

                // картинка должна быть обязательно сдвинута вверх, чтобы под ней был блок текста
                float imgPosY = backgroundSizeY / 2 - CyvibexController.padding - imgHeight / 2;
                image.transform.localPosition = new Vector3(0, imgPosY, -CyvibexController.padding * 0.1f);

                // Whatever height the image leaves below it, minus one padding, goes to the text.
                float bubbleMaxHeight = (backgroundSizeY - CyvibexController.padding - imgHeight);
                Vector2 bubbleSize = new Vector2(newImgSize.x, bubbleMaxHeight);

                // The bubble created by AdjustBackgrounds for this container.
                Transform bubbleTf = bkgImgContainerTr.Find("BubbleTextUI");
                BubbleUI_Script bubbleScript = bubbleTf.GetComponent<BubbleUI_Script>();

                bubbleScript.IsCanvas = true;
                bubbleScript.linkColorStr = bibleLinkColorStr;
                bubbleScript.NotBoxColliderForAllTextOnTextLink = true;
                bubbleScript.fitMode = task.slides[slideIdx].fitMode;
                // Text and fit mode come from the slide being laid out, so the same container can
                // show any slide.
                bubbleScript.BubbleUpdateFitText(task.slides[slideIdx].text, bubbleSize);

                float bubbleY = backgroundSizeY / 2 - CyvibexController.padding - imgHeight - bubbleSize.y / 2;

                bubbleTf.localPosition = new Vector3(0, bubbleY, slideTextDefPosZ);
            }

            // Set even when no container was passed, so autoplay is not blocked.
            textureToBeShownReady = true;
        }

		/// <summary>
		/// Coroutine: fills missing textures for the progress indicator's diamonds, creates and
		/// subscribes the indicator, waits for the voiceover length, then places one marker per
		/// slide timestamp on the audio timeline.
		/// </summary>
		private IEnumerator InitAnimProgress() {
			int j = 0;
			for (int i = 0; i < task.slides.Length; i++) {
				if (slideTextures[i] == null) {
					int texIdx = i;
					// texIdx is a per-iteration copy for the lambda; the frame counter j is shared
					// by all slides, so waiting for textures takes at most 500 frames in total.
					Storage.GetTexture(task.slides[texIdx].imagePath, tex => { slideTextures[texIdx] = tex; });
					// ждем сколько надо чтобы загрузилась текстура
					while (slideTextures[i] == null && j < 500) { yield return null; j++; }
				}
			}

			// Created only after the texture loop, so the indicator receives the textures loaded
			// by then; slots still empty at the frame limit stay null.
			animStoryProgress = AnimStoryProgress.CreateInstance(transform, true);
			animStoryProgress.SetDiamondCustomTextures(slideTextures);
			animStoryProgress.isTimeStampPointerIcon = true;
			animStoryProgress.IsDimondsShow = true;
			animStoryProgress.IsStarShow = true;
			animStoryProgress.Show(AnimStoryProgress.ShowMode.up);
			animStoryProgress.DisableClickOnIndicator();
			// Progress clicks and drags come back through SeekByProgressPct; the seek flag toggles
			// isSeekMode.
			animStoryProgress.SubscribeOnProgress(SeekByProgressPct);
			animStoryProgress.SubscribeOnSeekSet((bool value) => { isSeekMode = value; });

			bool isVoceOverLoaded = true;
			int n = 0;
			// Waits up to 500 frames for an audio source with a known duration; after that the
			// voiceover is treated as absent.
			while (CyvibexController.voiceOverAudio.audioSource == null || float.IsNaN(CyvibexController.voiceOverAudio.audioSource.duration)) { yield return null; n++; if (n > 500) { isVoceOverLoaded = false; break; } }

			// Without audio the slide count stands in as a duration, but no timestamps are
			// collected below, so markers are not placed.
			float voiceDuration = isVoceOverLoaded ? CyvibexController.voiceOverAudio.audioSource.duration : task.slides.Length;

			List<float> timeStamps = new List<float>();
			for (int i = 0; i < task.slides.Length; i++) {
				if (isVoceOverLoaded) {
					timeStamps.Add(task.slides[i].timestamp);
				}
			}

			if (timeStamps.Count > 0) {
				animStoryProgress.InitCrystallCountAndPosition(timeStamps, voiceDuration, null);
			}
		}

        /// <summary>
        /// Indicator callback with a percentage; values outside 0..100 are ignored and the finished
        /// flag is cleared so autoplay runs again.
        /// </summary>
        private void SeekByProgressPct(float pct, int idx, bool isDrag) {
            isVoiceOverFinished = false;
            if ((pct >= 0) && (pct <= 100f)) {
                Seek(pct / 100f, idx);
            }
        }

        /// <summary>
        /// With usable audio, moves playback to seek * duration and picks the slide after the last
        /// one whose positive timestamp lies before time + 0.1. Example: timestamps 5, 12, 20,
        /// duration 30, seek 0.5 gives time 15.1, so slide 2; seek 0.7 gives 21.1, index 3, which
        /// is past the end and ignored. Without audio the indicator's idx is used.
        /// </summary>
        private void Seek(float seek, int idx) {
            isSeeking = true;
            int newIdx = -1;
            if ((CyvibexController.voiceOverAudio.audioSource != null) && !float.IsNaN(CyvibexController.voiceOverAudio.audioSource.duration)) {
                // Playback that was stopped rather than paused is restarted before the time is
                // set.
                if (!CyvibexController.voiceOverAudio.audioSource.isPlaying && !CyvibexController.voiceOverAudio.audioSource.isPausing) {
                    // если озвучка при перемотке начала по новой играть
                    CyvibexController.voiceOverAudio.PlayAudio(false);
                }
                CyvibexController.voiceOverAudio.audioSource.time = Mathf.Clamp01(seek) * CyvibexController.voiceOverAudio.audioSource.duration;

                newIdx = 0;
                for (int i = 0; i < task.slides.Length; i++) {
                    float time = CyvibexController.voiceOverAudio.audioSource.time + 0.1f;
                    if ((task.slides[i].timestamp > 0) && (time > task.slides[i].timestamp)) {
                        newIdx = i + 1;
                    }
                }

            } else {
                newIdx = idx;
            }

            if (newIdx >= task.slides.Length) {
				newIdx = -1;
			}

            if (newIdx > -1) {
                // Seeking re-enables autoplay before scrolling.
                isAutoPlayEnabled = true;
                ScrollToIdx(newIdx);
            }

            isSeeking = false;
        }

        /// <summary>
        /// Converts audio time to a percentage, e.g. 15 s of 30 s gives 15 / 0.3 = 50; nothing is
        /// sent while time is 0.
        /// </summary>
        private void SetProgress() {
            if (animStoryProgress != null && CyvibexController.voiceOverAudio != null && CyvibexController.voiceOverAudio.audioSource != null) {
                if (CyvibexController.voiceOverAudio.audioSource.time > 0) {
                    float progressPct = CyvibexController.voiceOverAudio.audioSource.time / (CyvibexController.voiceOverAudio.audioSource.duration / 100);
                    animStoryProgress.SetProgress(progressPct);
                }
            }
        }

        /// <summary>
        /// Suppresses the done panel; an unfinished task takes autoplay from the task and starts a
        /// 5-unit forward timer, while an already done task is reported as FullyViewed with its
        /// answer counted and the forward timer started directly.
        /// </summary>
        public override void RunTask(bool isRunPlayVoiceover = true) {
            isShowDonePanelOnDone = false;
            base.RunTask();

			if (CurrStatus != TaskResult.Status.Done) {
				isAutoPlayEnabled = task.isAutoPlayEnabled;
				frwButtonTScript.SetCircleTimer(5, false);
			} else {
				isAutoPlayEnabled = task.isAutoPlayEnabled;
				CurrStatus = TaskResult.Status.FullyViewed;
				SelectedAnswCount = 1;
				NotifyOnNewAnswerGiven(isAllAnswerFinish: true, isResultLoading: true);
				bShowStarScoreOnExit = false;
				frwButtonTScript.SetCircleTimer();
			}
        }

        /// <summary>
        /// Waits for base initialisation, sets the forward-button timer once, then with more than
        /// one slide handles press and release and runs one of the motions (return, paginate, drag)
        /// on the three containers before updating progress.
        /// </summary>
        void Update() {
            if (!InitBaseTaskUpdate(false, true)) {
                return;
            }

            //После прощелкивания озвучки показываем кнопку вперед передвигаясь по карточкам
            if (!isBtnTimerSetted) {
                // With a known audio duration and status at most HalfViewed, the timer lasts the
                // voiceover length under DisableFwdBtnUntilDoneSlideShow (cast truncates, 42.8
                // becomes 42) or 5 otherwise.
                if ((CurrStatus <= TaskResult.Status.HalfViewed) && (CyvibexController.voiceOverAudio.audioSource != null) && !float.IsNaN(CyvibexController.voiceOverAudio.audioSource.duration)) {
                    if (AppConfig.DisableFwdBtnUntilDoneSlideShow) {
                        frwButtonTScript.SetCircleTimer((int)CyvibexController.voiceOverAudio.audioSource.duration);
                    } else {
                        frwButtonTScript.SetCircleTimer(5);
                    }
                }
                // Set even when the condition failed, so the check happens on one frame only.
                isBtnTimerSetted = true;
            }

            if (task.slides.Length > 1) {
                if (Input.GetMouseButtonDown(0)) {
                    RaycastHit hit;

                    if (Physics.Raycast(Camera.main.ScreenPointToRay(InputS.mousePosition), out hit, CyvibexController.RayDistance)) {
                        // Only a press on the container that currently plays the current role
                        // starts a drag.
                        if (hit.collider.transform == slidesTrfs[slIdxs[1]]) {
                            // если перемотка слайда активна, вводин пользователем игнорируется
                            if ((currSlideTw == null) || !currSlideTw.IsPlaying()) {
                                returning = false;
                                slideDraggedTrf = hit.collider.transform;
                                mouseDragStartedPosX = posDrag.x;
                                // Grabbing a slide mid-paginate stops that motion and adds the
                                // slide's x to the start offset so it does not jump under the
                                // finger.
                                if (paginate != 0) {
                                    paginate = 0;
                                    mouseDragStartedPosX = posDrag.x - slideDraggedTrf.localPosition.x;
                                }
                            } else {
                                slideDraggedTrf = null;
                            }
                        } else {
                            slideDraggedTrf = null;
                        }
                    } else {
                        slideDraggedTrf = null;
                    }
                } else if (Input.GetMouseButtonUp(0)) {
                    // On release: under 20% of the screen width (216 on a 1080-wide screen) snaps
                    // back; a right swipe on the first slide or a left swipe on the last snaps
                    // back; otherwise paginate gets the sign of the drag.
                    float dist = posDrag.x - mouseDragStartedPosX;

                    // A zero distance is a tap and changes nothing.
                    if (slideDraggedTrf != null && dist != 0) {
                        if (Mathf.Abs(dist) < (CyvibexController.ScreenWidth * 0.2f)) {
                            returning = true;
                        } else if ((currentIdx == 0 && dist > 0) || (task.slides.Length - 1 == currentIdx && dist < 0)) {
                            returning = true;
                        } else {
                            paginate = dist > 0 ? 1 : -1;
                        }
                    }

                    slideDraggedTrf = null;
                }

                // Roles resolved through slIdxs each frame, since ScrollToIdx rotates them.
                Transform previousSlideTrf = slidesTrfs[slIdxs[0]];
                Transform currentSlideTrf = slidesTrfs[slIdxs[1]];
                Transform nextSlideTrf = slidesTrfs[slIdxs[2]];

                if (returning) {
                    Vector3 newCurrPos = currentSlideTrf.localPosition;

                    if (newCurrPos.x != 0) {
                        // Step of speed * deltaTime with the sign opposite to the slide's offset,
                        // so it moves toward x = 0.
                        float moveStepPx = (-1) * slideMovingSpeed * Time.deltaTime * (currentSlideTrf.localPosition.x / Mathf.Abs(currentSlideTrf.localPosition.x));

                        // On reaching the centre the slide is placed exactly at 0 and the
                        // neighbours back at one screen width either side.
                        if (Mathf.Abs(currentSlideTrf.localPosition.x) <= moveStepPx) {
                            newCurrPos.x = 0;
                            returning = false;
                            currentSlideTrf.localPosition = newCurrPos;

                            Vector3 newPrevPos = previousSlideTrf.localPosition;
                            newPrevPos.x = -CyvibexController.ScreenWidth;
                            previousSlideTrf.localPosition = newPrevPos;
                            Vector3 newNextPos = nextSlideTrf.localPosition;
                            newNextPos.x = CyvibexController.ScreenWidth;
                            nextSlideTrf.localPosition = newNextPos;

                        } else {
                            newCurrPos.x += moveStepPx;
                            currentSlideTrf.localPosition = newCurrPos;

                            // A neighbour is moved only when a slide exists on that side.
                            if (currentIdx != 0) {
                                Vector3 newPrevPos = previousSlideTrf.localPosition;
                                newPrevPos.x += moveStepPx;
                                previousSlideTrf.localPosition = newPrevPos;
                            }

                            if (task.slides.Length - 1 != currentIdx) {
                                Vector3 newNextPos = nextSlideTrf.localPosition;
                                newNextPos.x += moveStepPx;
                                nextSlideTrf.localPosition = newNextPos;
                            }
                        }
                    }
                }

                if (paginate != 0) {
                    // Moves all three containers together in the paginate direction.
                    float moveStepPx = slideMovingSpeed * Time.deltaTime * paginate;

                    // Stops once the current slide is within one step of a full screen width away.
                    // Example: width 1080, paginate -1, x -1070, step -14: 1080 - 1070 = 10 <= 14;
                    // a 0.01 s scroll then completes the slide change.
                    if ((CyvibexController.ScreenWidth - currentSlideTrf.localPosition.x * paginate) <= moveStepPx * paginate) {
                        // A manual swipe turns autoplay off.
                        isAutoPlayEnabled = false;
                        //если была попытка свайпнуть через край - разрешается только снятие паги на данном слайде, без якорения
                        if (currentIdx < task.slides.Length - 1 && (paginate == -1)) {
                            ScrollForward(0.01f);
                        } else if (currentIdx > 0) {
                            ScrollBackward(0.01f);
                        }
                        paginate = 0;

                    } else {
                        // двигаем единым блоком
                        Vector3 newCurrPos = currentSlideTrf.localPosition;
                        newCurrPos.x += moveStepPx;
                        currentSlideTrf.localPosition = newCurrPos;

                        Vector3 newPrevPos = previousSlideTrf.localPosition;
                        newPrevPos.x += moveStepPx;
                        previousSlideTrf.localPosition = newPrevPos;
                        Vector3 newNextPos = nextSlideTrf.localPosition;
                        newNextPos.x += moveStepPx;
                        nextSlideTrf.localPosition = newNextPos;
					    isFwdButShow = false;
                    }
                }

                // Current slide follows the finger; existing neighbours stay one screen width away
                // on each side.
                if (slideDraggedTrf != null) {
                    Vector3 newCurrPos = new Vector3(posDrag.x - (mouseDragStartedPosX), 0, currentSlideTrf.localPosition.z);
                    currentSlideTrf.localPosition = newCurrPos;

                    if (currentIdx != 0) {
                        Vector3 newPrevPos = previousSlideTrf.localPosition;
                        newPrevPos.x = -CyvibexController.ScreenWidth + posDrag.x - (mouseDragStartedPosX);
                        previousSlideTrf.localPosition = newPrevPos;
                    }

                    if (task.slides.Length - 1 != currentIdx) {
                        Vector3 newNextPos = nextSlideTrf.localPosition;
                        newNextPos.x = CyvibexController.ScreenWidth + posDrag.x - (mouseDragStartedPosX);
                        nextSlideTrf.localPosition = newNextPos;

                    } else {
                        // Dragging on the last slide starts the forward button once, unless the
                        // config keeps it disabled until the show is done.
                        if (!isFwdButShow && !AppConfig.DisableFwdBtnUntilDoneSlideShow) {
                            frwButtonTScript.SetCircleTimer();
                            isFwdButShow = true;
                        }
                    }
                }
            }

            // Progress follows audio only when no seek is running or in progress on the indicator.
            if ((task.slides.Length > 0) && !isSeeking && !isSeekMode) {
                SetProgress();
            }
        }

        /// <summary>
        /// Runs autoplay at the physics rate while the task is loaded and not paused.
        /// </summary>
        void FixedUpdate() {
            if (_pause || !_loaded) {
                return;
            }
            AutoPlayNextSlide();
        }

        /// <summary>
        /// Skips while there is no audio source, during the first 0.5 s after voiceover start,
        /// after the voiceover finished, or while a scroll tween plays; otherwise advances when
        /// audio time reaches the slide's timestamp minus 0.05 (12 gives 11.95), or when playback
        /// fell back to 0 after having started.
        /// </summary>
        private void AutoPlayNextSlide() {
            if ((CyvibexController.voiceOverAudio.audioSource == null)|| (UnityEngine.Time.realtimeSinceStartup - voiceoverStartedTime < 0.5f) || isVoiceOverFinished || ((currSlideTw != null) && currSlideTw.IsPlaying())) {
                return;
            }

            // On the last slide the target becomes the audio duration, once, so the end of the
            // voiceover triggers completion.
            if (currentIdx == task.slides.Length - 1 && !isSetLastTimeStamp && !float.IsNaN(CyvibexController.voiceOverAudio.audioSource.duration)) { //когда достигли последнего элемента - ставим точку в ожидание конца озвучки
                isSetLastTimeStamp = true;
                currentSlideTimestamp = CyvibexController.voiceOverAudio.audioSource.duration;
            }

            float curTime = CyvibexController.voiceOverAudio.audioSource.time;
            if (curTime > 0) isVoiceOverStarted = true;
			// Slides with a timestamp of 0 or less never trigger autoplay here.
			if (currentSlideTimestamp > 0 && !float.IsNaN(CyvibexController.voiceOverAudio.audioSource.time)) {
                //If the only slide is long enough
                if (task.slides.Length == 1 && (curTime >= CyvibexController.voiceOverAudio.audioSource.duration * 0.7f)) {
                    // A single slide counts as done once 70% of the voiceover has played, e.g. 21
                    // s of 30 s.
                    Utils.AutoTest.Instance.ResetTimeFromStart();
                    SetTaskDone();
                }

                if ((curTime >= currentSlideTimestamp - 0.05f) || ((isVoiceOverStarted) && (curTime == 0))) {
                    // долистываем только если есть еще что листать
                    if (currentIdx < task.slides.Length - 1) {
                        // Also waits for the next slide's layout before scrolling.
                        if (isAutoPlayEnabled && ((currSlideTw == null) || !currSlideTw.IsPlaying()) && textureToBeShownReady) {
                            NeverSleep.SetNeverSleep();
                            ScrollForward();
                        }
                    } else {
                        // иначе считаем задачу законченной
                        isFwdButShow = true;
                        // Stops later autoplay passes through the early return above.
                        isVoiceOverFinished = true;
                        SetTaskDone();
                        if (isAutoPlayEnabled) {
                            if ((currSlideTw == null) || !currSlideTw.IsPlaying()) {
                                if (textureToBeShownReady&&(!Features.HasFlag("disableJumpSlideShow"))) {
                                    // Delay of 1 when status is Done, otherwise the task's
                                    // positive autoForwardDelay, otherwise 2.
                                    forwardEffectDelay = (CurrStatus == TaskResult.Status.Done) ? 1f : (CurrentTask.autoForwardDelay > 0) ? CurrentTask.autoForwardDelay : 2f;
                                    OnTaskFinishEffect(true);
                                }
                            }
                        }

                        isAutoPlayEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the forward request is consumed: a scroll is running, or a scroll to
        /// the next slide starts with autoplay off. On the last slide it returns false, after
        /// counting the answer when in autotest or when the slide timestamp is 0.
        /// </summary>
        public override bool NextSlide() {
            if ((currSlideTw != null) && currSlideTw.IsPlaying()) {
                return true;
            }
            if (currentIdx < (task.slides.Length - 1)) {
                ScrollForward();

                isAutoPlayEnabled = false;
                return true;
            } else if (currentIdx == (task.slides.Length - 1)) {
                if (Settings.AutoTest || (currentSlideTimestamp == 0)) {
                    // чтоб работало только, когда прощелкиваем до конца последний слайд, а не нет самостояетльной перемоткой)
                    isLastSlide = true;
                    SelectedAnswCount = 1;

                    if (task.points > 0) {
                        bShowStarScoreOnExit = true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Backward counterpart: true while busy or when a scroll back starts; on the first slide
        /// it may start the forward timer and returns false.
        /// </summary>
        public override bool PrevSlide() {
            if ((currSlideTw != null) && currSlideTw.IsPlaying()) {
                return true;
            }
            if (currentIdx > 0) {
                ScrollBackward();
                isAutoPlayEnabled = false;
                return true;
            }

            if (!AppConfig.DisableFwdBtnUntilDoneSlideShow) {
                frwButtonTScript.SetCircleTimer();
            }

            return false;
        }

        /// <summary>
        /// Rejects the same index, an index outside the slides, or a running tween. The spare
        /// container is parked on the far side, the incoming one and the current one are tweened by
        /// one screen width, and on completion slIdxs rotates. Example: slide 1 to 2 with roles
        /// [0,1,2]: container 0 moves to +W, 2 slides to 0, 1 to -W, roles become [1,2,0] and
        /// container 0 receives slide 3.
        /// </summary>
        private void ScrollToIdx(int newIdx, float anim_duration = 0.0f) {
            if (currentIdx == newIdx) {
                return;
            }

            bool isForward = newIdx > currentIdx;

            if (isForward ? (newIdx >= task.slides.Length) : (newIdx < 0)) {
                return;
            }

            if ((currSlideTw != null) && currSlideTw.IsActive() && currSlideTw.IsPlaying()) {
                return;
            }

            if (isForward) {
                // Going forward the new slide's timestamp is taken now; going back it is taken in
                // the completion handler.
                currentSlideTimestamp = task.slides[newIdx].timestamp;
            }

            returning = false;

            Vector3 newPos = isForward ? slidesTrfs[slIdxs[0]].localPosition : slidesTrfs[slIdxs[2]].localPosition;
            newPos.x = (isForward ? 1 : -1) * CyvibexController.ScreenWidth;

            if (isForward) {
                slidesTrfs[slIdxs[0]].localPosition = newPos;
            } else {
                slidesTrfs[slIdxs[2]].localPosition = newPos;
            }

            bool isJump = false;
            // For a jump of more than one slide, the incoming container is laid out with the
            // target slide from the cache before it moves in.
            if (Mathf.Abs(currentIdx - newIdx) > 1) {
                textureToBeShownReady = false;
                TextureForSlideLoaded(newIdx, isForward ? slidesTrfs[slIdxs[2]] : slidesTrfs[slIdxs[0]], slideTextures[newIdx]);
                isJump = true;
            }

            // Updated before the tween, so ScrollForward and ScrollBackward read the new index
            // right after this call.
            currentIdx = newIdx;

            // 0 selects the default of 0.5 s.
            anim_duration = anim_duration == 0 ? SLIDE_ANIMATION_DURATION : anim_duration;
            if (isForward) {
                slidesTrfs[slIdxs[2]].DOLocalMoveX(0, anim_duration).SetEase(Ease.Linear);
            } else {
                slidesTrfs[slIdxs[0]].DOLocalMoveX(0, anim_duration).SetEase(Ease.Linear);
            }
            float endPosForSlide = (isForward ? -1 : 1) * CyvibexController.ScreenWidth;
            // Only the current slide's tween is stored; the incoming one has the same duration, so
            // checking this one is enough to know a scroll is running.
            currSlideTw = slidesTrfs[slIdxs[1]].DOLocalMoveX(endPosForSlide, anim_duration).SetEase(Ease.Linear)
                .OnComplete(() => {
                    CyvibexController.soundControl.PlayRandomAudio(CyvibexController.soundControl.pageFlip, "pageFlip_");
                    if (isForward) {
                        int tempIdx = slIdxs[0];
                        slIdxs.RemoveAt(0);
                        // Forward: the old previous container, parked at +W, becomes the next one.
                        slIdxs.Add(tempIdx);
                    } else {
                        int tempIdx = slIdxs[2];
                        slIdxs.RemoveAt(2);
                        // Backward: the old next container, parked at -W, becomes the previous
                        // one.
                        slIdxs.Insert(0, tempIdx);
                    }

                    // loading next texture (if any)
                    int loadIdx = isForward ? currentIdx + 1 : currentIdx - 1;
                    if ((loadIdx >= 0) && (loadIdx < task.slides.Length)) {
                        textureToBeShownReady = false;
                        ShowLoadingIndicator();
                        if (slideTextures[loadIdx] == null) {
                            Storage.GetTexture(task.slides[loadIdx].imagePath, (Texture2D t) => {
                                TextureForSlideLoaded(loadIdx, isForward ? slidesTrfs[slIdxs[2]] : slidesTrfs[slIdxs[0]], t);
                                HideLoadingIndicator(false);
                                return;
                            });
                        } else {
                            TextureForSlideLoaded(loadIdx, isForward ? slidesTrfs[slIdxs[2]] : slidesTrfs[slIdxs[0]], slideTextures[loadIdx]);
                            HideLoadingIndicator(false);
                        }
                    } else {
                        // Reaching the last slide while going forward completes the task, unless
                        // the config requires the voiceover to finish first.
                        if (isForward) {
                            if (!AppConfig.DisableFwdBtnUntilDoneSlideShow || isVoiceOverFinished) {
                                SetTaskDone();
                                NotifyOnNewAnswerGiven(isAllAnswerFinish: true, isResultLoading: true);
                            }
                        }
                    }

                    if (isJump) {
                        // After a jump the container behind the new slide still shows an old
                        // slide, so it is relaid with the adjacent slide from the cache.
                        int jumpIdx = isForward ? (currentIdx - 1) : (currentIdx + 1);
                        if ((jumpIdx >= 0) && (jumpIdx < task.slides.Length)) {
                            TextureForSlideLoaded(jumpIdx, isForward ? slidesTrfs[slIdxs[0]] : slidesTrfs[slIdxs[2]], slideTextures[jumpIdx]);
                        }
                    }

                    if (!isForward) {
                        currentSlideTimestamp = task.slides[currentIdx].timestamp;
                    }
                }
            );

            // новый раз запущен, полностью сбрасываем время
            if (isForward && AutoTest.IsInstance) {
                AutoTest.Instance.timeSinceTaskStarted = Main.AppTimeActive();
                AutoTest.Instance.ResetTimeFromStart(); // фикс ситуации, когда слайд долго не выключается из-за таймера
            }
        }

        /// <summary>
        /// Advances by one slide and moves the indicator to the marker of currentIdx, which is
        /// unchanged if the scroll was rejected.
        /// </summary>
        private void ScrollForward(float anim_duration = 0) {
            ScrollToIdx(currentIdx + 1, anim_duration);
            animStoryProgress.SetProgressByCrystal(currentIdx);
        }

        /// <summary>
        /// Marks the task Done and correct with one answer; the star score is shown only for tasks
        /// with points whose status was still below FullyViewed.
        /// </summary>
        private void SetTaskDone() {
            isLastSlide = true;
            CurrentTask.isAllCorrect = isCorrectAllAnswers = true;
            if (task.points > 0f && CurrStatus < TaskResult.Status.FullyViewed) {
                bShowStarScoreOnExit = true;
            }
            SelectedAnswCount = 1;
            forceHideDonePanelForOldNav = true;
            CurrStatus = TaskResult.Status.Done;
            frwButtonTScript.SetCircleTimer();
        }

        /// <summary>
        /// Goes back by one slide and moves the indicator to the marker of currentIdx.
        /// </summary>
        private void ScrollBackward(float anim_duration = 0) {
            ScrollToIdx(currentIdx - 1, anim_duration);
            animStoryProgress.SetProgressByCrystal(currentIdx);
        }

        /// <summary>
        /// Disabling the component stops Update and FixedUpdate while paused.
        /// </summary>
        override public void SetPause(bool value) {
            base.SetPause(value);
            enabled = !value;
        }

        /// <summary>
        /// Points the helper at the forward button when the task is done, autoplay is off, there is
        /// no voiceover, or an accelerated autotest runs, outside movie mode; delay is 0.2 s in
        /// accelerated autotest, otherwise 2 s. Returns true in every case.
        /// </summary>
        protected override bool AnimHelper() {
            bool isAccelAutoTest = HandHelper.isInAutoTest && Settings.AccelerateTest;
            bool tryAnimHelper = ((currStatus == TaskResult.Status.Done) || !isAutoPlayEnabled || string.IsNullOrEmpty(task.voiceoverAudioPath)) || isAccelAutoTest;

            float secTargetDelay = (Settings.AutoTest && Settings.AccelerateTest) ? 0.2f : 2f;

            if (!CyvibexController.IsMovieMode && tryAnimHelper) {
                CyvibexController._LessonNavigation.AnimHelperToFwd(secTargetDelay); // 2sec for better user feedback (green line)
            } else {
                HandHelper.AnimHelperStop(false);
            }

            return true;
        }

        /// <summary>
        /// Creates the result once per task id; a task not yet Done is saved as FullyViewed when
        /// the last slide was reached and the show has several slides, no timestamp, runs in
        /// autotest or has no voiceover. Example: one slide with voiceover and timestamp 8, outside
        /// autotest, is saved as HalfViewed.
        /// </summary>
        public override void SaveResult() {
            if (task == null) {
                Debug.LogWarning("no current task init, can't save result!");
                return;
            }

            if (result == null) {
                result = new TaskSlideshowResult(task.taskId);
            }

            if (CurrStatus != TaskResult.Status.Done) {
				// если слайд последний, либо самостоятельная перемотка или нет озвучки - то просто засчитываем
				CurrStatus = isLastSlide && ((task.slides.Length != 1) || (currentSlideTimestamp <= 0) || Settings.AutoTest || string.IsNullOrEmpty(task.voiceoverAudioPath)) ? TaskResult.Status.FullyViewed : TaskResult.Status.HalfViewed;
			}

            base.SaveCurrentResult(result);
        }
    }
}
