/*
 * Plays a video on a semi-transparent quad made by CreateVideoScreen, which also stores the static
 * singleton and sets up the background, colliders, play mark, progress bar and orientation
 * handling. DownloadVideoAndPlay or PlayVideoByLocalPath call Setup, which lazily adds a
 * VideoPlayer and AudioSource that draw into the quad's material, and then start asynchronous
 * preparation. When preparation completes, the player plays or pauses, and a coroutine resizes the
 * mesh for the chosen Fit mode and sets the stereo layout. Each frame, Update feeds progress to
 * the AnimStoryProgress bar and its subscriber, drives frame stepping, and runs a countdown that
 * hides the navigation bar and then the progress bar after a tap.
 */
using System;
using Cyvibex.Utils;
using Cyvibex.TaskScripts.Common;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Cyvibex.Handlers;
using Cyvibex.IO;

public class VideoScreen : CyvibexController
{
    public AnimStoryProgress animStoryProgress;
    public static VideoScreen videoScrTest;
    //=====
    public delegate void PlaybackAction(VideoScreen controller);
    public event PlaybackAction OnVideoStart;
    public event PlaybackAction OnPause;
    public event PlaybackAction OnPlay;
    public event PlaybackAction OnFrameReady;

    /// <summary>
    /// Filled from the video texture once preparation completes.
    /// </summary>
    public int width, height;

    bool muteAudio = false;
    public VideoPlayer videoPlayer;
    public AudioSource audioSource;
    RenderTexture videoRT = null;
    bool is3D = false;
    string stereoFormat = null;
    MaterialPropertyBlock block;

    /// <summary>
    /// While a seek is pending, GetCurrentFrame reports seekFrame instead of the player's frame, so
    /// the bar does not jump back. VideoSeekCompleted clears the flag.
    /// </summary>
    public bool isSeeking = false;
    public long seekFrame = 0;
    /// <summary>
    /// The last index reported by frameReady. Update steps forward only once the player has reached
    /// this frame or the one after it.
    /// </summary>
    long prevFrameIndex = 0;
    bool frameStepping = false;
    /// <summary>
    /// Set by the progress bar while the user is seeking with it, and it stops Update from
    /// overwriting the bar's position.
    /// </summary>
    bool isSeekMode = false;

    SunSprite playMarkSpr = null;

    /// <summary>
    /// World-space screen size, shared by all instances. It is taken from the size passed at
    /// creation and recomputed from the camera in SetRenderTexture.
    /// </summary>
    static float scrW = 0;
    static float scrH = 0;
    
    private CyvibexController.Fit fitVideo;
    private bool isLopping = false;
    static VideoScreen instance;

    private GameObject bgObj;
    private GameObject prot2dObj;
    private ISunText subTextM;
    private SunSprite bgrSpr;
    public  bool hideNaviBarOnDestroy = true;


    /// <summary>
    /// Single-subscriber callbacks: each Subscribe method replaces the previous callback rather
    /// than adding to it.
    /// </summary>
    private Action<float> OnPogress;
    private Action OnPlayerStarted;
    private Action OnClickProgress;

    /// <summary>
    /// A tap sets a 4-second countdown that runs only while the video plays. The navigation bar
    /// hides once 1 second or less remains, and the progress bar hides at 0. For example, after a
    /// tap it takes 3 s of playback to hide the bar and 4 s to hide the progress.
    /// </summary>
    const float naviBarHideTime = 1.0f;
    const float startTargetTime = 5.0f;
    const float afterTapTargetTime = 4.0f;
    float targetTime = startTargetTime;
    bool timerEnable = false;

    public static VideoScreen Instance
    {
        get { return instance; }
    }

    public static bool IsInstance
    {
        get { return instance != null; }
    }


    /// <summary>
    /// scrW and scrH must be set before InitBgrd and CreatePlayMark, because both size their
    /// objects from them. Each call overwrites the static instance.
    /// </summary>
    public static VideoScreen CreateVideoScreen(Transform parTrf, Vector2 size, Vector3 lpos, Fit fitVideo = Fit.Best, 
                                                       bool isDiamondsOnProgress = true, bool isStarOnProgress = true, bool forceLandscape = false)
    {
        scrH = size.y;
        scrW = size.x;
        // The quad is a 40%-opaque black texture. Its material later receives the video image.
        var go = TaskUtils.CreateSpriteQuad(TaskUtils.CreateTexture2x2(new Color(0, 0, 0, 0.4f)), size);
        go.name = "VideoScreenObj";
        if (parTrf != null)
        {
            go.transform.SetParent(parTrf);
        }
        go.transform.localPosition = lpos;
        instance = go.AddComponent<VideoScreen>();

        instance.InitBgrd();
        instance.CreatePlayMark();
        // Subtitles start off, so the CC button starts dim.
        bool isSubtitles = false;
        instance.InitAnimProgress(isDiamondsOnProgress, isStarOnProgress, isSubtitles);
        instance.fitVideo = fitVideo;
        instance.SetScreenOrient(forceLandscape);

        if (AppConfig.flavor == AppConfig.Flavor.God4Kids)
        {
            CyvibexController.InitSafeArea();
        }
        return instance;
    }

    /// <summary>
    /// Safe to call again on orientation change: existing background and collider objects are
    /// reused and resized rather than recreated.
    /// </summary>
    void InitBgrd()
    {
        var size = new Vector2(CyvibexController.ScreenWidth, CyvibexController.ScreenHeight) * 1.3f;
        if (bgObj == null)
        {
            // The first time, the background is made 1.3 times the screen size and fades in from
            // clear over 0.4 s.
            bgObj = TaskUtils.CreateSpriteQuad(TaskUtils.CreateTexture2x2(new Color(0.1f, 0.1f, 0.1f, 1)), size);
            var mat = bgObj.GetComponent<MeshRenderer>().material;
            mat.color = Color.clear;
            mat.DOFade(1, 0.4f);
            bgObj.transform.SetParent(transform);
        }
        else
        {
            TaskUtils.ResizeMesh(bgObj.GetComponent<MeshFilter>().mesh, size.x, size.y);
        }

        bgObj.transform.localPosition = new Vector3(0, 0, 0.5f);
        var colSize = Vector2.zero;
        colSize.x = scrW;
        colSize.y = scrH;

        // The 3D box collider sized to the screen is what lets OnMouseUpAsButton receive taps on
        // this object.
        var col3D = gameObject.GetComponent<BoxCollider>();
        if (col3D == null)
        {
            col3D = gameObject.AddComponent<BoxCollider>();
        }
        col3D.size = colSize;

        if (prot2dObj == null)
        {
            prot2dObj = new GameObject("prot2dObj");
            prot2dObj.transform.SetParent(transform);
            prot2dObj.transform.localPosition = new Vector3(0, 0, 0.5f);
            var col2D = prot2dObj.AddComponent<BoxCollider2D>();
            col2D.size = colSize;
        }
        else
        {
            var col2D = prot2dObj.GetComponent<BoxCollider2D>();
            col2D.size = colSize;
        }
    }

    void SetScreenOrient(bool forceLandscape)
    {
        // Auto-rotation stays on unless landscape is forced. Each later orientation change
        // rebuilds the layout through SetRenderTexture(true).
        SetScreenAutoRotation(!forceLandscape, forceLandscape);
        if (_OrientationHandler != null)
        {
            _OrientationHandler.SubscribeOnChangeOrient(() => SetRenderTexture(true));
        }
    }

    void CreatePlayMark()
    {
        // The play icon is a square one tenth of the screen height. It starts fully transparent
        // and ShowPlayMark fades it to half opacity while paused.
        var mSize = new Vector2(scrH, scrH) * 0.1f;
        playMarkSpr = SunSprite.CreateSpriteFromCollection("playMarkGbj", transform, mSize, "ButtonIconCollection", "playIcon");
        playMarkSpr.transform.localPosition = new Vector3(0, 0, -CyvibexController.padding * 0.2f);
        playMarkSpr.Color = new Color(1,1,1,0);
    }

    void ShowPlayMark(bool value)
    {
        if (playMarkSpr != null)
        {
            playMarkSpr.DoFade(value? 0.5f : 0, 0.2f);
        }
    }

    void InitSubTitleObj()
    {
        // On screens whose safe aspect is below 0.67, the subtitle strip is twice as tall (16%
        // instead of 8% of screen height).
        var textSize = new Vector2(scrW, scrH * (CyvibexController.safeAspect < 0.67f? 0.16f : 0.08f));
        if (subTextM == null)
        {
            subTextM = UTextCreate.CreateUiTextGO(this.gameObject, "subTextM");
        }
        subTextM.Init(textSize, 10, 30, Color.white, "", TextAnchor.MiddleCenter, new Vector2(0.5f, 1));
        // Starts one strip height above the top edge. EnableSubTitles moves it down to scrH/2 to
        // show it; for example, with scrH 10 and a strip of 0.8 it moves from 5.8 to 5.
        subTextM.transf.localPosition = new Vector3(0, scrH / 2 + textSize.y, -CyvibexController.padding * 0.2f);

        if (bgrSpr == null)
        {
            bgrSpr = SunSprite.CreateSpriteFromTexture("subtitleBgd", subTextM.transf, textSize, TaskUtils.CreateTexture2x2(new Color(0, 0, 0, 0.4f)));
        }
        else
        {
            bgrSpr.Size = textSize;
        }
        // The dark background sits half the strip height below the text's anchor, corrected for
        // its own scale, and slightly further back on z.
        bgrSpr.transform.localPosition = new Vector3(0, -textSize.y/2 * bgrSpr.transform.localScale.y, 0.5f);
    }

    public string SubtitlesText
    {
        set
        {
            // Needs the subtitle object to exist, which EnableSubTitles or an orientation change
            // creates first.
            subTextM.text = value;
        }
    }

    public bool IsLopping
    {
        get { return isLopping; }
        set { isLopping = value; }
    }

    public void EnableSubTitles(bool value)
    {
        if (subTextM == null)
        {
            InitSubTitleObj();
        }
        // Shown means the text sits at the top edge; hidden means it sits one text-container
        // height above it. The move animates over 0.2 s.
        subTextM.transf.DOLocalMoveY(scrH / 2 + (value? 0 : subTextM.TextContainerSize.y), 0.2f);
    }

    void OnDestroy()
    {
        // Auto-rotation is reset with its default arguments. The navigation bar is unsubscribed
        // only when it is still visible.
        HideLoadingIndicatorSimple();
        SetScreenAutoRotation();
        if (_NavigationBar != null && _NavigationBar.IsVisible)
        {
            if (hideNaviBarOnDestroy)
            {
                _NavigationBar.SetVisible(false);
            }
            _NavigationBar.UnsubscribeOnNaviButtons();
        }

        if (AppConfig.flavor == AppConfig.Flavor.God4Kids)
        {
            CyvibexController.InitSafeArea();
        }

        // Clears the singleton so IsInstance reports false after destruction.
        instance = null;
    }

    void OnDisable()
    {
        // Stops playback, detaches the player handlers and the progress callback, releases any
        // render texture, and removes both components. Because Setup checks for null, a later
        // Setup adds new components.
        if (videoPlayer != null)
        {
            videoPlayer.Stop();
            videoPlayer.prepareCompleted -= VideoPlayerStarted;
            videoPlayer.errorReceived -= VideoPlayerError;
            videoPlayer.seekCompleted -= VideoSeekCompleted;
            if (videoRT != null)
            {
                videoRT.Release();
            }
            animStoryProgress.SubscribeOnProgress(null);
            UnityEngine.Object.Destroy(videoPlayer);
            UnityEngine.Object.Destroy(audioSource);
        }
    }

    void InitAnimProgress(bool isDiamondsOnProgress, bool isStarOnProgress, bool isSubtitles)
    {
        // Dragging the bar seeks through SeekByProgressPct, its seek flag drives isSeekMode, and
        // the CC button toggles subtitles.
        animStoryProgress = AnimStoryProgress.CreateInstance(transform, !AppConfig.isSubtitleBtn);
        animStoryProgress.IsDimondsShow = isDiamondsOnProgress;
        animStoryProgress.IsStarShow = isStarOnProgress;
        animStoryProgress.Show(AnimStoryProgress.ShowMode.def);
        animStoryProgress.SubscribeOnProgress(SeekByProgressPct);
        animStoryProgress.SubscribeOnSeekSet((value) => { isSeekMode = value; });
        animStoryProgress.SubscribeOnOnCCBtnUnderline((value) =>
        {
            EnableSubTitles(value);
        });
        animStoryProgress.CCBtnBright = isSubtitles;
    }

    // Use this for initialization
    void Start()
    {
        // Hides this component in the Inspector.
        hideFlags = HideFlags.HideInInspector;
    }

    public void PlayVideoByLocalPath(string path, bool is3D = false, string stereoFormat = "")
    {
        // The player uses a URL source, so a local file path is turned into a URL first.
        string fileUrl = Storage.GetUrlPathFromPath(path);
        PlayVideoByUrl(fileUrl, is3D, stereoFormat);
    }

    void PlayVideoByUrl(string file_url, bool is3D = false, string stereoFormat = "")
    {
        // Setup runs before the URL is set, so any current video is paused and stopped first.
        // Prepare is asynchronous and completes in VideoPlayerStarted.
        ShowLoadingIndicatorSimple();
        Setup();
        this.stereoFormat = stereoFormat;
        this.is3D = is3D;
        videoPlayer.url = file_url;
        videoPlayer.Prepare();
        Dbg.Log($"w = {videoPlayer.width} h = {videoPlayer.height}", Color.cyan);
    }


    /// <summary>
    /// The first call creates and wires the player. Later calls only pause and stop the existing
    /// player so a new URL can be loaded; that Pause also brings up the controls.
    /// </summary>
    public void Setup()
    {
        if (this.gameObject != null)
        {
            if (videoPlayer == null)
            {
                videoPlayer = this.gameObject.AddComponent<VideoPlayer>();
                if (audioSource == null)
                {
                    audioSource = this.gameObject.AddComponent<AudioSource>();
                    // Audio goes through this AudioSource at full volume unless muted.
                    audioSource.volume = muteAudio ? 0 : 1;
                }

                videoPlayer.playOnAwake = false;
                videoPlayer.source = VideoSource.Url;
                videoPlayer.skipOnDrop = true;
                videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
                videoPlayer.SetTargetAudioSource(0, audioSource);

                // We want to control one audio track with the game object's audio source
                videoPlayer.controlledAudioTrackCount = 1;
                
                SetupMaterialOverride();
                videoPlayer.errorReceived += VideoPlayerError;
                videoPlayer.prepareCompleted += VideoPlayerStarted;
                videoPlayer.seekCompleted += VideoSeekCompleted;
                videoPlayer.frameReady += VideoFrameReady;

                // The looping setting is copied only when the player is created, so changing
                // IsLopping afterwards does not reach an existing player.
                videoPlayer.isLooping = isLopping;

                block = new MaterialPropertyBlock();
            }
            else
            {
                Pause();
                videoPlayer.Stop();
            }
        }
    }

    public void SendFrameReadyEvents()
    {
        // frameReady fires only after this is enabled; the frame stepping in Update needs both
        // this and EnableFrameStepping.
        videoPlayer.sendFrameReadyEvents = true;
    }

    public void EnableFrameStepping()
    {
        frameStepping = true;
    }

    void SetupMaterialOverride()
    {
        videoPlayer.renderMode = VideoRenderMode.MaterialOverride;
        // Materials whose name starts with "360VideoScreen" take the video in _Tex; all others
        // take it in _MainTex. The object needs a Renderer.
        if (gameObject.GetComponent<Renderer>().sharedMaterial.name.StartsWith("360VideoScreen"))
        {
            videoPlayer.targetMaterialProperty = "_Tex";
        }
        else
        {
            videoPlayer.targetMaterialProperty = "_MainTex";
        }
    }

    public void SeekBackward(float amount)
    {
        // The amount is in frames and is truncated to a whole frame.
        videoPlayer.frame = (long)(videoPlayer.frame - amount);
    }

    public void SeekForward(float amount)
    {
        videoPlayer.frame = (long)(videoPlayer.frame + amount);
    }

    public void Seek(float seek)
    {
        isSeeking = true;
        // The fraction is clamped to 0–1 and scaled by the frame count; for example, 0.25 of 2000
        // frames seeks to frame 500. The hide countdown is reset to 4 s.
        seekFrame = videoPlayer.frame = (long)(Mathf.Clamp01(seek) * (float)videoPlayer.frameCount);
        targetTime = afterTapTargetTime;
    }

    public void SeekBySeconds(int seconds)
    {
        // Converts seconds to a fraction of the whole duration; for example, 30 s of a 120 s video
        // gives 0.25.
        Seek(seconds / (float)GetDuration());
    }

    public void SeekByProgressPct(float pct, int idx, bool isDrag)
    {
        // Percentages outside 0–100 are ignored.
        if (pct >= 0 && pct <= 100)
        {
            Seek(pct / 100);
        }
    }

    public void SubscribeOnProgress(Action<float> progressPct)
    {
        OnPogress = progressPct;
    }


    public void TogglePlayback()
    {
        // Does nothing before Setup has created the player.
        if (videoPlayer == null)
            return;

        if (videoPlayer.isPlaying)
        {
            Pause();
        }
        else
        {
            Play();
        }
    }

    public void Pause()
    {
        videoPlayer.Pause();
        ShowPlayMark(true);
        if (OnPause != null)
        {
            OnPause(this);
        }
        // Pausing also forces the navigation bar visible and restarts the hide countdown.
        ClickOnTopOfProgress(true);
    }

    public void Play()
    {
        videoPlayer.Play();
        ShowPlayMark(false);
        if (OnPlay != null)
        {
            OnPlay(this);
        }
    }

    public long GetCurrentFrame()
    {
        if (isSeeking)
            return seekFrame;

        return videoPlayer.frame;
    }

    public ulong GetTotalFrames()
    {
        return videoPlayer.frameCount;
    }

    public int GetDuration()
    {
        // The length is truncated to whole seconds; for example, 3000 frames at 25 fps gives 120.
        return (int)(videoPlayer.frameCount / videoPlayer.frameRate);
    }
    void VideoPlayerError(VideoPlayer source, string message)
    {
        Debug.Log("VideoPlayerError: " + message);
    }

    void Update()
    {
        if (videoPlayer == null)
        {
            return;
        }

        if (videoPlayer != null && videoPlayer.sendFrameReadyEvents && videoPlayer.canStep && frameStepping)
        {
            // Steps only once the previous step's frame has been delivered, so it never steps past
            // a frame that is still being decoded.
            if (videoPlayer.frame == prevFrameIndex + 1 || videoPlayer.frame == prevFrameIndex)
            {
                videoPlayer.StepForward();
            }
        }

        // Progress is not pushed while a seek is pending or the user is seeking, so the bar does
        // not fight user input.
        if (videoPlayer != null && videoPlayer.isPlaying && !isSeeking && !isSeekMode)
        {
            SetProgress();
        }

        UpdateTimers();
    }

    void VideoFrameReady(VideoPlayer source, long frameIdx)
    {
        prevFrameIndex = frameIdx;
        if (OnFrameReady != null)
        {
            OnFrameReady(this);
        }
    }

    public void SubscribeOnPlayerStarted(Action callback)
    {
        OnPlayerStarted = callback;
    }

    void VideoPlayerStarted(VideoPlayer source)
    {
        // In stepping mode, the video waits paused on its first frame with the play mark shown.
        if (frameStepping)
        {
            source.Pause();
        }
        else
        {
            source.Play();
        }
        ShowPlayMark(frameStepping);
        if (OnPlayerStarted != null)
        {
            OnPlayerStarted();
        }
        width = videoPlayer.texture.width;
        height = videoPlayer.texture.height;
        // Only in RenderTexture mode is a render texture created, sized to the video with a 16-bit
        // depth buffer and bound to the quad's material.
        if (videoPlayer.renderMode == VideoRenderMode.RenderTexture)
        {
            videoRT = new RenderTexture(width, height, 16, RenderTextureFormat.ARGB32);
            videoRT.Create();
            videoPlayer.targetTexture = videoRT;
            GetComponent<MeshRenderer>().material.mainTexture = videoRT;
        }
        SetRenderTexture(false);
    }

    void SetRenderTexture(bool isChangeOrient)
    {
        // Unity's overloaded equality makes this true after destruction, which guards against
        // orientation callbacks that arrive late.
        if (this == null || this.gameObject == null)
        {
            return;
        }
        // Recomputed from the orthographic camera; for example, a size of 5 with an aspect of 0.5
        // gives a height of 10 and a width of 5.
        scrH = mainCamera.orthographicSize * 2f;
        scrW = scrH * mainCamera.aspect;
        if (isChangeOrient)
        {
            InitBgrd();
            InitSubTitleObj();
            if (_NavigationBar != null && _NavigationBar.IsVisible)
            {
                animStoryProgress.Show(AnimStoryProgress.ShowMode.up);
            }
            SetProgress();
        }
        StartCoroutine(WaitForRenderTexture());
    }

    public bool isPortrait()
    {
        return mainCamera.aspect < 1;
    }

    void SetProgress()
    {
        // Gives a percentage; for example, frame 500 of 2000 gives 500 / 20 = 25.
        var pct = GetCurrentFrame() / ((float)videoPlayer.frameCount / 100);
        animStoryProgress.SetProgress(pct);
        if (OnPogress != null)
        {
            OnPogress(pct);
        }
    }

    void VideoSeekCompleted(VideoPlayer source)
    {
        isSeeking = false;
    }

    IEnumerator WaitForRenderTexture()
    {
        // Waits until preparation has finished so the width and height are known before resizing.
        yield return new WaitUntil(() => videoPlayer.isPrepared);

        var mesh = gameObject.GetComponent<MeshRenderer>();
        var aspectRatio = (float)videoPlayer.width / (float)videoPlayer.height;
        Dbg.Log($"w = {videoPlayer.width} h = {videoPlayer.height}  aspectRatio = {aspectRatio}", Color.magenta);
        Vector2 newSize = new Vector2();
        // Only Canvas, Height, Width and Stretch set a size here. Canvas fits width in portrait
        // and height in landscape; for example, with scrH 10 and a 16:9 video, landscape gives
        // about 17.78 × 10.
        if (fitVideo == Fit.Canvas)
        {
            if (mainCamera.aspect < 1f)
            {
                newSize = new Vector2(scrW, scrW / aspectRatio);
            }
            else
            {
                newSize = new Vector2(scrH * aspectRatio, scrH);
            }
        }
        else if (fitVideo == Fit.Height)
        {
            newSize = new Vector2(scrH * aspectRatio, scrH);
        }
        else if (fitVideo == Fit.Width)
        {
            newSize = new Vector2(scrW, scrW / aspectRatio);
        }
        else if (fitVideo == Fit.Stretch)
        {
            newSize = new Vector2(scrW, scrH);
        }

        Dbg.Log("resize = " + newSize);

        TaskUtils.ResizeMesh(this.GetComponent<MeshFilter>().mesh, newSize.x, newSize.y);

        if (mesh != null)
        {
            // _Layout is 0 for mono, 1 for left-right and 2 for top-bottom. Non-3D videos and
            // other formats leave the property block untouched.
            if (is3D && stereoFormat == "mono")
            {
                block.SetFloat("_Layout", 0);
                mesh.SetPropertyBlock(block);
            }
            else if (is3D && stereoFormat == "top-bottom")
            {
                block.SetFloat("_Layout", 2);
                mesh.SetPropertyBlock(block);
            }
            else if (is3D && stereoFormat == "left-right")
            {
                block.SetFloat("_Layout", 1);
                mesh.SetPropertyBlock(block);
            }
        }

        if (OnVideoStart != null)
        {
            OnVideoStart(this);
        }

        HideLoadingIndicatorSimple();
    }

    void OnMouseUpAsButton()
    {
        // The Y bands are fractions of screen height; for example, with scrH 10, taps from -3 to
        // 3.5 toggle playback and taps from -5 to -3 bring up the controls.
        var posY = mainCamera.ScreenToWorldPoint(InputS.mousePosition).y;
        if (posY > -scrH * 0.3f && posY < scrH * 0.35f)
        {
            Dbg.Log("Click! posY = " + posY, Color.magenta);
            TogglePlayback();
        }
        else if (posY > -scrH * 0.5f && posY <= -scrH * 0.3f)
        {
            ClickOnTopOfProgress();
        }
    }

    void ClickOnTopOfProgress(bool isNaviShow = false)
    {
        if (OnClickProgress != null)
        {
            OnClickProgress();
        }
        // The navigation bar reappears only if the progress bar is not hidden, or if this is
        // forced. The progress bar moves up when the navigation bar is visible.
        if (animStoryProgress.State != AnimStoryProgress.ShowMode.hidden || isNaviShow)
        {
            if (_NavigationBar != null)
            {
                _NavigationBar.SetVisible(true);
            }
        }
        animStoryProgress.Show(_NavigationBar != null && _NavigationBar.IsVisible? AnimStoryProgress.ShowMode.up : AnimStoryProgress.ShowMode.def);
        targetTime = afterTapTargetTime;
        timerEnable = true;
    }

    public void SubscribeOnClickProgress(Action callback)
    {
        OnClickProgress = callback;
    }

    /// <summary>
    /// Plays from local storage when a file already exists for the URL, and otherwise streams the
    /// URL. It starts the hide timer and returns false only for a null or empty URL.
    /// </summary>
    public bool DownloadVideoAndPlay(string url)
    {
        if (!string.IsNullOrEmpty(url))
        {
            string path = Storage.GetPathFromUrl(url);
            if (!Storage.FileExists(path))
            {
                PlayVideoByUrl(url);
            }
            else
            {
                PlayVideoByLocalPath(path);
            }
            timerEnable = true;
            return true;
        }
        else
        {
            Dbg.LogWarning("Video path not set!!!");
            return false;
        }

    }

    void UpdateTimers()
    {
        // Counts down only while the video plays and the timer is enabled; reaching zero hides the
        // progress bar and stops the timer.
        if (timerEnable && videoPlayer.isPlaying)
        {
            targetTime -= Time.deltaTime;
            if (targetTime <= 0)
            {
                animStoryProgress.Show(AnimStoryProgress.ShowMode.hidden);
                timerEnable = false;
            }
            else if (targetTime <= naviBarHideTime)
            {
                if (_NavigationBar != null)
                {
                    _NavigationBar.SetVisible(false);
                }
                if (animStoryProgress.State == AnimStoryProgress.ShowMode.up)
                {
                    animStoryProgress.Show(AnimStoryProgress.ShowMode.def);
                }
            }
        }
    }
}
