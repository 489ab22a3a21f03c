/*
 * Central static hub for the app's shared state: audio channels, screen and safe-area geometry,
 * font choice, mode flags, feature-flag switches and scene-loading shortcuts that forward to the
 * Main script. Startup code is expected to call Init to build the audio object and read settings,
 * InitBaseObjs to create the root Objects transform, and InitSafeArea once mainCamera and console
 * are assigned, because the geometry it computes is read by overlays, masks, the background and
 * the navigation-bar properties. Most scene loaders report the scene name to mainScript first,
 * some push a BackController entry, and then hand off to mainScript. The single instance member
 * group runs and controls the flying-stars finish effect as a coroutine.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Threading.Tasks;
using Firebase.Database;
using Cyvibex.Utils;
using DG.Tweening;
using Cyvibex.Common;

using Cyvibex.Scenes;
using Cyvibex.TaskScripts;
using Cyvibex.L10n;
using Cyvibex.Controllers;
using Cyvibex.Handlers;

public class CyvibexController : MonoBehaviourS
{
    /// <summary>
    /// Audio channels filled by Init: soundControl comes from the AudioControl prefab, and every
    /// AudioControlBase below is a separate component added to that same object, so each voiceover
    /// stream can play independently of the others.
    /// </summary>
    public static AudioSoundControl soundControl;
    public static AudioControlBase voiceOverAudio;
    public static AudioControlBase voiceOverAudio4KeyVerse;
    public static AudioControlBase voiceOverAudio4BibleStory;
    public static AudioControlBase voiceOverAudio4BibleHint;
    public static AudioControlBase voiceoOver4Encouragement;
    public static AudioControlBase voiceOver4Answers;
    public static AudioControlBase backgroundAudio;
    
	public static Transform objectsTrf;
    public static BackgrdMusicController backgrdMusicController;

    public static GameObject oObjects;
    public static GameObject homeBackgroundObj;
    public static GameObject musicSceneObj;
    public static GameObject tempObj;

    public static Main mainScript;
    public static Camera mainCamera;
    /// <summary>
    /// Geometry fields, all written by InitSafeArea in world units derived from the camera's
    /// orthographic size; they hold their defaults until that call.
    /// </summary>
    public static float ScreenHeightUnSafe;
    public static float safeAspect;
    public static bool landscape;
    public static float objectsPosYoffset;
    public static float unsafeAreaBotHeight;
    public static float unsafeAreaTopHeight;

    public static float padding;
    /// <summary>
    /// Height of the safe area only, while ScreenWidth spans the full camera width; both stay zero
    /// until InitSafeArea runs.
    /// </summary>
    public static float ScreenHeight = 0f;
    public static float ScreenWidth = 0f;
    
    public static LessonNavigation _LessonNavigation;
	public static INaviBar _NavigationBar;
    
    /// <summary>
    /// When true, InitSafeArea covers unsafe strips with coloured overlay sprites; when false, it
    /// builds tk2d masks instead.
    /// </summary>
    public static bool isSafeAreaOverlay = true;
    public static bool isMiniGameMode = false;

	public static Transform forDestroyTrf;
	public static LessonScene _LessonScene;
	public static DoneButton _DoneButton;
	/// <summary>
	/// Fixed z depths for layered UI objects; their relative values decide which layer sits over
	/// which, with the unsafe-area overlays at -980 lying beyond every other value listed.
	/// </summary>
	public static readonly float handPosZ = -870f;
	public static readonly float dialogPosZ = -900f;
	public static readonly float inputDialogPosZ = -880f;
	public static readonly float messagePosZ = -905f;
	public static readonly float loadingProgressPosZ = -915f;
	public static readonly float settingsScenePosZ = -200f;
    public static readonly float transScreenPosZ = -530f;
	public static readonly float donePanelPosZ = -550f;
	public static readonly float scoreFlyPosZ = -560f;
	public static readonly float topBarPosZ = -600f;
	public static readonly float naviBarPosZ = -600f;
	public static readonly float biblePanelPosZ = -615f;
	public static readonly float SharingDialogPosZ = -625f;
	public static readonly float unSafePosZ = -980f;
	public static readonly float defTopMaskPosZ = -25f; // This value should be greater than unSafePosZ for mask overlap
	public static string ForceBgMusicFlag = "ForceMusic";


    /// <summary>
    /// Explicit values pin each achievement name to a fixed integer, so casting between int and
    /// this enum stays stable if members are reordered.
    /// </summary>
    public enum AchievementsIds
    {
        FirstHintUsed = 0,
        PieceOfCake = 1,
        Rookie = 2,
        Pro = 3,
        Expert = 4,
        AlarmClock = 5,
        Diamonds3000 = 6,
        Stars500 = 7,
        ReadBible = 8,
        Painter = 9,
        SectionIntro = 10,
        SectionEaster = 11,
        SectionChristmas = 12,
        ShareApp = 13,
        View3AnimCams = 14,
        View10AnimCams = 15,
        CrosswordMaster = 16,
        AnotherSong = 17,
        GoodMusicList = 18,
        MusicLover = 19,
        AnotherStory = 20,
        GoodListener = 21,
        StoryCollection = 22,
        Level1Done = 23,
        Level2Done = 24,
        Level3Done = 25,
        Level4Done = 26,
        TwoInRow = 27,
        ThreeInRow = 28,
        WeekInRow = 29,
        RepeatLesson = 30,
        ImproveTask = 31,
        Lock = 32,
        Progress = 33,
        Unknown = 34,
        Back = 35,
    };

	// Achievement
	public static readonly int additionalScoreOnOpenLesson = 50;

	public static AchievementsHandler achievementHandler = null;
	public static OrientationHandler _OrientationHandler;
    
    public static string defaultFontName;
    
    private static float _defaultFontLineSpacing;
    public static float customFontLineSpacing {get{return _customFontLineSpacing;}}
    private static float _customFontLineSpacing;
    public static float defaultFontLineSpacing {get{return _defaultFontLineSpacing;}}
    private static string _fontPrefabName;
    public static string FontPrefabName {get{return _fontPrefabName;}}
    public static float borderFramePosZ;
    public static Consolation.Console console;
    public static float doneStarPosY;
    public static readonly float RayDistance = 1010f;
    public static float delayBeforeHighlightNaviButton = 5f;

    /// <summary>
    /// Near-black with slight transparency, used as the app's default dark colour.
    /// </summary>
    public static Color defaultBlackColor = new Color(0.1f,0.1f,0.1f,0.95f);

    public static bool isVolumeTooLowWasShown = false;
    public static bool isVolumeTooLowTest = false;

    /// <summary>
    /// Starts at -1 for None, so the real entries count up from 0: MusicScene is 0 and Shop is 14.
    /// </summary>
    public enum SystemLesson
    {
        None = -1,
        MusicScene,
        VideoScene,
        DefaultMusic,
        ShareScene, // Sharing scene
        WizardScene,
        UserInfo,
        RateScene,
        WelcomeScene,
        NotifyScene,
        EncourageScene,
        PaperScene,
        LabScene,
        StoryScene,
        AllScenes,
        Shop,
    };

    public static bool IsDemoMode;
    public static bool IsDisableHandHelper;
    public static bool IsDisableBiblePanel;
    public static bool IsDisableDevPanel;
    public static bool IsMovieMode;
    public static bool IsTeacherMode;
    public static string pathGoToFromEditor;

    //Zero scale vector
    public static Vector3 zeroScale = new Vector3(Mathf.Epsilon, Mathf.Epsilon, Mathf.Epsilon);
    public static Vector3 nearZeroVector = new Vector3(0.000001f,0.000001f,0.000001f) ;

    /// <summary>
    /// Created on the first InitSafeArea call that needs them and reused afterwards, only their
    /// colour and position being refreshed.
    /// </summary>
    private static SunSprite topOverlaySpr, bottomOverlaySpr;

    /// <summary>
    /// Masks used in place of the overlays when isSafeAreaOverlay is false; each is created once
    /// and rebuilt on later calls.
    /// </summary>
    private static tk2dUIMask maskBottomTk2d, maskTopTk2d;

	public static int handShownOnDoneCount = 0;
	public enum ScoreColors
	{
		Yellow,
		White,
		ColdGray,
	}
    
    public static bool ShowMemPanel;
    public static bool IsCalcBrushSize;
    public static bool IsDrawLineUseCircles;
    public enum CyvibexColors
    {
        Red,           //f32d43
        Blue,          //2b2adf
        Green,         //2bab2b
        Yellow,        //ffe964
        White,         //ffffff
        ShadeWhite,    //F8FAFC
        WhiteTransp,   //ffffff   70%   opacity for replacing COlors for any scene
        ColdGray,      //D3D3D3
        WarmGray,      //efefef
        Black,         //222222
        DarkBlack,     //333333
        BlackTransp,   //222222   70%   opacity for replacing COlors for any scene
        Cyan,          //00ffff
        Brown,         //b57f50
        DarkBrown,     //974800
        BrownTransp,   //b57f50   70%   opacity for replacing COlors for any scene
        ColdBrown,     //c3a897   
        WarmBrown,     //ae8e67

        TextDefault,        // default text color
        TextDark,           // dark variant of text on green panels
        TextAlternative,    // alternative variant of text on green panels
        TextInverse,        // white text on green panels

        TextHeader,         // signature color for header/title elements
        TextDisabled,       // signature color for task info elements

        DragHandle,               // control element slider dots
        ProgressIndicator,        // the moving part of the loading indicator
        ProgressBack,             // the background of the loading indicator

        DrawMenuDefault,
        DrawMenuDisabled,

        ThumbBorder, // thumb of crossword: default border, light border visited and cross by user, signature of unvisited crossword thumb tasks
        ThumbSelectedBorder,

        NaviButtonHighlight,    // special highlight color for navigation buttons

        ResultStarBorder,
        TaskDone,
        TaskUncovered,
        TaskClosed,
        TaskHighlight,
        PanelGradientStart,
        PanelGradientEnd,
        DefaultBackground,
        AchievementIconBack,
        InputTextDefaultBack,

        MediaIconTitle, // task icons on mediastore
        MediaIconDescription, // task icons on mediastore

        Step1,              // lesson score stars: first and second step of the progress
        Step2,
        SunIconAttention,
        StrokeCold,
        BrownCell,
        BlueFeint,
    }

	public enum ShowDoneMode
	{
		None,
		Default,				// Done panel closed with animation
		DoneButtonClick,		// forces Done panel animation to fold down instead of faster, more simple fadeout
		UpButtonClick,
		ThumbnailEffect,		// Does not allow to catch "Next" event
		Thumbnail,
		WithThumbnailClear,
		GoToNextLesson,
	}
	
	/// <summary>
	/// Signature of the finish callback passed to EffectStarsFlyCo, which receives true after the
	/// effect runs to its end and false if the effect object disappeared while it was playing.
	/// </summary>
	public delegate void EffectCallback(bool value);
	
	public enum Fit { Best, Height, Width, Stretch, Canvas }

    /// <summary>
    /// Maps a lowercase text value to a Fit; any other string, including null or a differently
    /// cased word, leaves the initial Best, and Canvas is never produced here.
    /// </summary>
    public static Fit GetFitFromString(string fitStr)
    {
        Fit fit = Fit.Best;
        switch(fitStr)
        {
            case "best":
                fit = Fit.Best;
                break;
            case "height":
                fit = Fit.Height;
                break;
            case "width":
                fit = Fit.Width;
                break;
            case "stretch":
                fit = Fit.Stretch;
                break;
        }
        return fit;
    }

    public enum DirectionMode
    {
        None,
        Horizontal,
        Vertical,
        Both,
    }

    public enum DifficultySelectorColors
    {
        LevelBack,
        LevelText,
        LevelTextSelected,
        PanelText,
        PanelTextHighlighted,
        SwipeButton,
        TextSelected,
        TextUnselected,
    }

    public enum NaviMode
    {
        None,
        Task,
        Pause,
        DoneQ,
        Done,
        LResult,
        LInfo,
        Video,
        LInfo_NoTasks,
    };

    public enum TransitionMode
    {
        None = 0,
        ForceOverlay = 1,
        Norm = 2,
        GroupScore = 3
    };

    public enum ButtonColors
    {
        Red,
        RedDisabled,
        Blue,
        BlueDisabled,
        Green,
        GreenDisabled,
        Yellow,
        YellowDisabled,
        Gray,
        Black,
        Brown,
        Teal,
        Dark
    };
    public enum ButtonTypes
    {
        Forward,
        Backward,
        Bible,
        Bin,
        Bug,
        Chat,
        CheckMark,
        Clean,
        Close,
        CloseApp,
        Download,
        EditPen,
        Feedback,
        Flag,                  // bible store
        FlagSolid,             // bible store
        Gift,
        Group,
        GroupV,
        Hint,
        Home,
        Heart,
        Info,
        Key,
        ListSearch,
        Lock,
        Lock2,
        Music,
        MusicStore,
        Notify,
        Paper,
        Pause,
        Play,
        Question,
        Ru,
        Rate,
        Replay,
        Rewind,
        RewindBack,
        Send,
        Settings,
        ShareAndroid,
        StoryStore,
        ShareiOS,
        SoundOff,
        SoundOn,
        Up,
        UserBoy,
        UserGirl,
        BibleHint,
        NoIcon,
        CustomIcon,
        Achievement,
        Plus,
        Asterisk,
        Google,

        ForwardBigBlu,

        About,                  // settings button
        Rules,                  // settings button
        Shop,                   // settings button

        Donate,

        Loop,
        LoopOne,
        Shuffle,
        Next,
        Prev,
        Stop,
        PlusBold,
        Minus,

        Reply,
        UpArrow,

        FontSize,
        Stat,
        Star,
        Zoom,

        Share,
        Share2,
        ShareForiOS,
        SendT,
        SendFile,
        Upload,
        FileList,
        PDF,
        Facebook,
        Sound,
        SmallStop,
    };

    /// <summary>
    /// Each of these feature switches queries Features by name on every access, so nothing is
    /// cached and a changed flag takes effect on the next read.
    /// </summary>
    public static bool unloadUnusedAssetsNewMode {get{return Cyvibex.Common.Features.HasFlag("unloadAssetsAfterInit");}}
    public static bool disableIconLazyLoad {get{return Cyvibex.Common.Features.HasFlag("disableIconLazyLoad");}}

    public static bool disableRateLesson {get{return Cyvibex.Common.Features.HasFlag("disableRateLesson");}}

    public static bool disableAudioRewind {get{return Cyvibex.Common.Features.HasFlag("disableAudioRewind");}}

    public static bool disableAudioPlaysCounter {get{return Cyvibex.Common.Features.HasFlag("disableAudioPlaysCounter");}}

    /// <summary>
    /// The getter prefers the in-memory value and falls back to the "cur_font" player preference,
    /// returning an empty string when neither is set; the setter writes both, so the choice
    /// persists across launches.
    /// </summary>
    public static string CurrentFont 
    {
        get{
            if(!string.IsNullOrEmpty(_currentFont))return _currentFont;
            else return PlayerPrefs.GetString("cur_font",string.Empty);
        }
        set
        {
            _currentFont = value;
            PlayerPrefs.SetString("cur_font",value);
        }
    }
    private static string _currentFont = "";

    public static bool IsThumbCarousel { get { return Settings.HasFlag(Settings.NaviThumbCarousel); } }
    public static bool IsBackController { get { return Settings.HasFlag(Settings.IsBackController); } }
    public static bool NeedIconsLabelUpdate = false;

    public static bool enableBibleHints{get{return Cyvibex.Common.Features.HasFlag("enableBibleHints");}}
    /// <summary>
    /// Chat needs the EnableChat setting in every case; the "disableChat" feature only blocks it
    /// outside developer mode.
    /// </summary>
    public static bool enableChat{get{return (!Cyvibex.Common.Features.HasFlag("disableChat") || Settings.DeveloperMode) && Settings.HasFlag(Settings.EnableChat);}}
    public static bool enableFullBible{get{return !Cyvibex.Common.Features.HasFlag("disableFullBible") && AppConfig.EnableFullBible;}}
    public static bool disableActivationCode{get{return Cyvibex.Common.Features.HasFlag("disableActivationCode");}}
    public static bool hideActivationCodeButton{get{return Cyvibex.Common.Features.HasFlag("hideActivationCodeButton");}}
    public static bool enableGiftCodes{get{return Cyvibex.Common.Features.HasFlag("enableGiftCodes");}}
    public static bool giveRewardForInstall{get{return Cyvibex.Common.Features.HasFlag("giveRewardForInstall");}}

    public static bool NotUseSafeScreenAreaOnly{get{return Cyvibex.Common.Features.HasFlag("NotUseSafeScreenAreaOnly");}}

    public static bool NotUseSilenceInAnimStory { get { return Cyvibex.Common.Features.HasFlag("NotUseSilenceInAnimStory"); } }

    public static bool AbbreviateScores { get { return Cyvibex.Common.Features.HasFlag("abbreviateScores"); } }

    public static bool isEnableNativeMusic{get{return Settings.DevApp;}}

    /// <summary>
    /// Loads the comma-separated list from Features only while the cached string is empty, so an
    /// empty feature value is re-queried on each access; splitting drops blanks, e.g. "a,,b,"
    /// yields two entries, "a" and "b".
    /// </summary>
    public static string[] CantReadTaskTypes { get
    {
        if(string.IsNullOrEmpty(cantReadTaskTypesStr))
            cantReadTaskTypesStr = Cyvibex.Common.Features.GetString("cantReadTaskTypes", string.Empty);
        return cantReadTaskTypesStr.Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries);
    }}
    private static string cantReadTaskTypesStr = string.Empty;

    /// <summary>
    /// Builds all audio channels on one instantiated AudioControl object, then applies language,
    /// avatar, score, colour-theme and mode settings before refreshing the shop media lists.
    /// </summary>
    public static void Init(Main _mainScript)
    {
        PlatformAPIs.SetupAudioSession();

        GameObject audio = (GameObject)Instantiate(Resources.Load("Prefabs/Common/AudioControl"));
        audio.name = "AudioControl";
        
        soundControl = audio.GetComponent<AudioSoundControl>();
        
        voiceOverAudio = audio.AddComponent<AudioControlBase>();
        voiceOverAudio.audioKind = AudioControlBase.AudioKind.Voiceover;

        voiceOverAudio4KeyVerse = audio.AddComponent<AudioControlBase>();
        voiceOverAudio4KeyVerse.audioKind = AudioControlBase.AudioKind.Voiceover;

        voiceOverAudio4BibleStory = audio.AddComponent<AudioControlBase>();
        voiceOverAudio4BibleStory.audioKind = AudioControlBase.AudioKind.Voiceover;

        voiceOverAudio4BibleHint = audio.AddComponent<AudioControlBase>();
        voiceOverAudio4BibleHint.audioKind = AudioControlBase.AudioKind.Voiceover;

        voiceoOver4Encouragement = audio.AddComponent<AudioControlBase>();
        voiceoOver4Encouragement.audioKind = AudioControlBase.AudioKind.Voiceover;
        // Only the encouragement channel sets isSendForDuck; every other voiceover channel leaves
        // it at its default.
        voiceoOver4Encouragement.isSendForDuck = true;

        voiceOver4Answers = audio.AddComponent<AudioControlBase>();
        voiceOver4Answers.audioKind = AudioControlBase.AudioKind.Voiceover;

        backgroundAudio = audio.AddComponent<AudioControlBase>();
        backgroundAudio.audioKind = AudioControlBase.AudioKind.Music;

        backgrdMusicController = audio.AddComponent<BackgrdMusicController>();
        // Native background playback is set up only after backgroundAudio exists, since it is
        // handed that component.
        PlatformAPIs.InitNativeBgdPlayback(backgroundAudio);

        //Switching to Eng lang to not allow to start without selecting lang in Bible Superpower
        if(AppConfig.flavor == AppConfig.Flavor.God4Kids) Settings.switchToLanguage(Localization.DefaultLanguage, true);

        // Runs after the flavor-specific language switch, so any language left in place is checked
        // against the acceptable set.
        Settings.IfLangNotAcceptableSwitchToDefault();

        avatarStr = Settings.Avatar;
        AvatarsScene.InitAvartarsList();

        // With no saved avatar, the first entry of the freshly initialised list becomes the
        // default and is saved back to Settings; an empty list leaves avatarStr empty.
        if(string.IsNullOrEmpty(avatarStr) && AvatarsScene.avatarList.Count > 0)
            Settings.Avatar = avatarStr = AvatarsScene.avatarList[0];
        
        Scores.InitTotalScores(init2minus: true);
        ColorUtils.UpdateColorTheme();
        InitMode();
        Cyvibex.TaskScripts.ShopScene.UpdateMediaLists();
    }

    /// <summary>
    /// Creates the root Objects transform that InitSafeArea shifts and LoadHomeBackground parents
    /// to, so it must run before both.
    /// </summary>
    public static void InitBaseObjs()
    {
        Application.targetFrameRate = 60;

        oObjects = (GameObject)Instantiate(Resources.Load("Prefabs/Common/Objects"));
        objectsTrf = oObjects.transform;

        // Plain holder transform created once; it is exposed through forDestroyTrf.
        forDestroyTrf = new GameObject("forDestroyObj").transform;
        Settings.StartGPUSpeedEstimation();
    }

    /// <summary>
    /// Derives every screen and safe-area measure from the camera and the normalized safe rect;
    /// mainCamera, console and objectsTrf must already be set. For example, orthographicSize 500
    /// with safe rect y 0.03 and height 0.9 gives ScreenHeightUnSafe 1000, ScreenHeight 900, bottom
    /// strip 30, top strip 70 and objectsPosYoffset -20.
    /// </summary>
    public static void InitSafeArea()
    {
        // Casts the SimulateSafeArea setting to SimDevice value 1 when set, or 0 otherwise.
        var smDevice = (SafeAreaHelper.SimDevice)(Settings.HasFlag("SimulateSafeArea") ? 1 : 0);
        // Disabling the safe area, either by setting or by feature flag, substitutes the full unit
        // rect, which makes every unsafe height and the offset zero.
        Rect safeRect = (Settings.HasFlag("DisableSafeArea") || NotUseSafeScreenAreaOnly) ? new Rect(0, 0, 1, 1) : SafeAreaHelper.GetSafeAreaScale(smDevice);
        Dbg.LogDebug("saferect = " + safeRect, Color.white);

        float safeAreaScaleY = safeRect.height;

        ScreenHeightUnSafe = mainCamera.orthographicSize * 2;
        ScreenHeight = ScreenHeightUnSafe * safeAreaScaleY;
        // Width uses the full camera height, so it covers the unsafe strips too, while safeAspect
        // relates it to the safe height only.
        ScreenWidth = ScreenHeightUnSafe * mainCamera.aspect;
        safeAspect = ScreenWidth/ScreenHeight;


        // Moves content from the screen centre to the safe-area centre: half the total unsafe
        // height downward, then back up by the bottom strip; equal strips cancel to zero.
        objectsPosYoffset = -(ScreenHeightUnSafe-ScreenHeight)/2 + ScreenHeightUnSafe * safeRect.y;

        unsafeAreaBotHeight = ScreenHeightUnSafe * safeRect.y;
        // Whatever height remains above the safe area once the safe height and bottom strip are
        // taken away.
        unsafeAreaTopHeight = ScreenHeightUnSafe - ScreenHeight - unsafeAreaBotHeight;

        landscape = mainCamera.aspect > 1;
        console.SetSliderValue(ScreenHeight);
        
        // 2.5% of half the safe height, e.g. 11.25 for a safe height of 900.
        padding = ScreenHeight / 2 * 0.025f;

        doneStarPosY = ScreenHeight * 0.16f;

        // The God4Kids flavor uses white strips unless a video screen instance exists; every other
        // case uses black.
        var overlayColor = AppConfig.flavor == AppConfig.Flavor.God4Kids && !VideoScreen.IsInstance ? Color.white : Color.black;

        // Overlays and masks are only needed when part of the height is unsafe; with a full-height
        // safe rect neither branch runs.
        if(safeAreaScaleY < 1 && isSafeAreaOverlay)
        {
            // Strips are padded wider than the screen so their edges never show at the sides.
            Vector2 overSize = new Vector2(ScreenWidth + padding, unsafeAreaTopHeight);
            if(!topOverlaySpr)
                topOverlaySpr = Cyvibex.TaskScripts.Common.TaskUtils.CreateOverlay(null, overSize, overlayColor, "TopOverlay", true, true);
            else
                topOverlaySpr.Color = overlayColor;
            // Anchors the top strip flush with the top edge of the full screen at the unsafe-area
            // depth.
            topOverlaySpr.transform.localPosition = new Vector3(0, ScreenHeightUnSafe/2 - overSize.y/2, unSafePosZ);
            
            overSize = new Vector2(ScreenWidth + padding, unsafeAreaBotHeight);
            if(!bottomOverlaySpr)
                bottomOverlaySpr = Cyvibex.TaskScripts.Common.TaskUtils.CreateOverlay(null, overSize, overlayColor, "BottomOverlay", false, true);
            else
                bottomOverlaySpr.Color = overlayColor;
            // Mirrors the top strip, placing the bottom strip flush with the lower edge.
            bottomOverlaySpr.transform.localPosition = new Vector3(0, -ScreenHeightUnSafe/2 + overSize.y/2, unSafePosZ);
        }
        else if(safeAreaScaleY < 1)
        {
            SetUnSafeAreaMask();
        }

        // Shifting the whole Objects root applies the safe-area offset to all its children at
        // once.
        var objectsPos = objectsTrf.localPosition;
        objectsPos.y = objectsPosYoffset;
        objectsTrf.localPosition = objectsPos;
    }

    /// <summary>
    /// Mask-based alternative to the overlays: the top mask is always placed, and the bottom mask
    /// is built only when objectsPosYoffset is non-zero.
    /// </summary>
    static void SetUnSafeAreaMask()
    {
        // set top mask fot main scene, lesson and mini-games
        SetTopMaskPos(false);

        if(objectsPosYoffset != 0) // if there is something to mask
        {
            if(maskBottomTk2d == null)
            {
				maskBottomTk2d = new GameObject("oMaskTk2dBot").AddComponent<tk2dUIMask>();
                maskBottomTk2d.createBoxCollider = false;
            }

            // The z component of this size is not a position; it is passed to the mask as its
            // depth.
            var maskSize = new Vector3(ScreenWidth + padding, unsafeAreaBotHeight, 414);
            var maskPos = new Vector3(0, -ScreenHeightUnSafe/2 + maskSize.y/2, defTopMaskPosZ);

            maskBottomTk2d.transform.localPosition = maskPos;
            maskBottomTk2d.depth = maskSize.z;
            maskBottomTk2d.anchor = tk2dBaseSprite.Anchor.MiddleCenter;
            maskBottomTk2d.size = new Vector2(maskSize.x, maskSize.y);
            maskBottomTk2d.Build();
        }
    }

    /// <summary>
    /// Creates the top mask on first use, then sizes it to the top unsafe strip, choosing depth 400
    /// for lessons and 420 otherwise, and rebuilds it.
    /// </summary>
    public static void SetTopMaskPos(bool isLesson)
    {
        if(maskTopTk2d == null)
        {
            maskTopTk2d = new GameObject("oMaskTk2dTop").AddComponent<tk2dUIMask>();
            maskTopTk2d.createBoxCollider = false;
        }
        
        // As with the bottom mask, z carries the depth value, and the full Vector3 is assigned to
        // size.
        var maskSize = new Vector3(ScreenWidth + padding, unsafeAreaTopHeight, isLesson ? 400 : 420);
        var maskPos = new Vector3(0, ScreenHeightUnSafe/2 - maskSize.y/2, defTopMaskPosZ);

        maskTopTk2d.transform.localPosition = maskPos;
        maskTopTk2d.depth = maskSize.z;
        maskTopTk2d.anchor = tk2dBaseSprite.Anchor.MiddleCenter;
        maskTopTk2d.size = maskSize;
        maskTopTk2d.Build();
    }

    /// <summary>
    /// Picks the font from the IsNewFont setting, saves it through CurrentFont, refreshes the font
    /// parameters, and recreates the home scene only if the font actually changed while a home
    /// scene exists.
    /// </summary>
    public static void InitFont()
    {
        // Captured before the assignment so the change check can compare the old font with the new
        // one.
        var oldFont = CurrentFont;

        if(Settings.HasFlag(Settings.IsNewFont)) 
            CurrentFont = "PequenaNeo";
        else 
            CurrentFont = "NotoSans";
        
        InitFontPref();

        // Reinit if font was changed
        if (oldFont != CurrentFont && HomeScene.isGameObject)
            HomeScene.RecreateInstance();
    }

    /// <summary>
    /// Converts the current font name into the prefab name and line-spacing values read through
    /// FontPrefabName and the spacing properties; an unrecognised or empty name falls back to the
    /// TextUI prefab with default spacing 1.
    /// </summary>
    public static void InitFontPref ()
    {
        switch(CurrentFont)
        {
            case "NotoSans":
                _fontPrefabName = "TextUI";
                _defaultFontLineSpacing = 1f;
                _customFontLineSpacing = 0.95f;
                break;
            case "PequenaNeo":
                _fontPrefabName = "TextUINew";
                _defaultFontLineSpacing = 1.3f;
                _customFontLineSpacing = 1.05f;
                break;
            case "Siddhanta Unity":
                _fontPrefabName = "TextUiHindi";
                _defaultFontLineSpacing = 0.7f;
                _customFontLineSpacing = 0.7f;
                break;
            default:
                _fontPrefabName = "TextUI";
                _defaultFontLineSpacing = 1f;
                break;
        }
    }

    public static void InitNewNav()
    {

    }

    /// <summary>
    /// Copies mode flags from Settings into the static booleans; IsDisableDevPanel is only ever
    /// assigned true here, so with none of the demo, movie or Torreren flags it keeps whatever
    /// value it already had.
    /// </summary>
    public static void InitMode()
    {
        IsTeacherMode = Settings.HasFlag(Settings.TeacherMode);
        IsDisableBiblePanel = Settings.HasFlag(Settings.DisableBiblePanel);
        IsDisableHandHelper = Settings.HasFlag(Settings.DisableHandHelper);
        IsDemoMode = Settings.HasFlag(Settings.DemoMode);
        IsMovieMode = Settings.HasFlag(Settings.MovieMode);
        if(IsDemoMode || IsMovieMode) IsDisableDevPanel = true;
        if (Settings.HasFlag(Settings.TorrerenMode))
            IsDisableBiblePanel = IsDisableDevPanel = true;
        
        ShowMemPanel = Settings.HasFlag(Settings.ShowMemPanel);
        IsCalcBrushSize =  Settings.HasFlag(Settings.CalcBrushSize);
        IsDrawLineUseCircles =  Settings.HasFlag(Settings.DrawLineUseCircles);

        // Make dev mode at dev build as default
        EncourageData.newMode = Settings.DevApp;
    }

    /// <summary>
    /// Thin pass-through to the background music controller that Init creates, so it needs Init to
    /// have run.
    /// </summary>
    public static void SwitchMusicPlayback(bool isSwOn, bool fromLesson = true)
    {
        backgrdMusicController.SwitchPlayback(isSwOn, fromLesson);
    }

    // Load and initialize background sprite
    public static Transform LoadHomeBackground()
    {
        // When the app config hides the home background, nothing is created and callers receive
        // null.
        if (!AppConfig.isShowHomeBackGrd)
            return null;

        if(homeBackgroundObj == null)
        {
            homeBackgroundObj = (GameObject)Instantiate(Resources.Load("Prefabs/Common/Background"));
            // Sized two units past the full screen in each direction so no edge shows, including
            // over the unsafe strips.
            homeBackgroundObj.GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(ScreenWidth + 2, ScreenHeightUnSafe + 2);
        }
        else
        {
            homeBackgroundObj.SetActive(true);
        }
		homeBackgroundObj.name = "HomeBackground";
        // Parented under the shifted Objects root; the negative offset below cancels that shift,
        // keeping the background centred on the whole screen at depth 5.
        homeBackgroundObj.transform.SetParent(objectsTrf);
        homeBackgroundObj.transform.localPosition = new Vector3(0,-objectsPosYoffset, 5);
        return homeBackgroundObj.transform;
    }

    // Disable background sprite
    public static void UnloadHomeBackground()
    {
        // Only deactivated, so the next LoadHomeBackground reuses the same object instead of
        // instantiating again.
        if(homeBackgroundObj != null) homeBackgroundObj.SetActive(false);
    }

    /// <summary>
    /// EffectStarsFlyCo stops advancing its elapsed time while this is true.
    /// </summary>
    bool pauseEffectCorotine;

	/// <summary>
	/// Pauses or resumes both the particle system and any DOTween tweens on the effect transform;
	/// it does nothing while no effect object exists.
	/// </summary>
	public void DoPauseEffects(bool value)
    {
        if(oStarsEffect == null) return;
        if(value)
        {
            if (customParticles != null)
                customParticles.Stop();
            
            oStarsEffect.transform.DOPause();
        }
        else
        {
            if (customParticles != null)
                customParticles.Play();
            
            oStarsEffect.transform.DOPlay();
        }
    }

	/// <summary>
	/// Stops the tracked coroutine, kills tweens on the effect transform before destroying it, and
	/// leaves the static field pointing at the destroyed object.
	/// </summary>
	public void DoStopEffects()
    {
		if(EffectTaskCoroutine != null) StopCoroutine(EffectTaskCoroutine);
        if(oStarsEffect != null)
        {
			oStarsEffect.transform.DOKill();
            Destroy(oStarsEffect );
        }
    }

    //prefabs - creating fly effect
    private static GameObject oStarsEffect = null;

    protected Coroutine EffectTaskCoroutine;

    private CustomParticles customParticles = null;
    /// <summary>
    /// Creates star particles under the given parent, or under mainScript when parent is null,
    /// plays the lesson-finished sound, sweeps the effect across the screen and cleans up after
    /// three seconds of unpaused time.
    /// </summary>
    public IEnumerator EffectStarsFlyCo (Transform parentTransf, EffectCallback callback = null)
    {
        customParticles = CustomParticles.CreateInstance(parentTransf != null ? parentTransf : mainScript.transform, "Textures/star");
        oStarsEffect = customParticles.gameObject;

        customParticles.PresetFlyingStars();

        soundControl.PlayNewAudioOnce(soundControl.lessonFinishedClip);

        // After this short wait the particles may already be destroyed; Unity's overloaded
        // equality reports a destroyed component as null, so the coroutine then ends without
        // invoking the callback.
        yield return new WaitForSeconds(0.05f);
        if(customParticles == null)
        {
            yield break;
        }

        // anchor always 0.5 for now
        oStarsEffect.transform.position = new Vector3(-ScreenWidth/2 - 50, 0, -450);
        customParticles.Play();

        oStarsEffect.transform.DOMove(new Vector3(ScreenWidth, 0, -450), 2.5f);
        float elapsedTime = 0;
        // Waits 3 seconds of unpaused frame time, so the 2.5-second move completes with half a
        // second to spare before cleanup.
        while(true)
        {
            if(!pauseEffectCorotine)
                elapsedTime += Time.deltaTime;

			if (elapsedTime >= 3)
				break;
			yield return null;
        }
        // Covers the case where the effect was destroyed during the wait, such as through
        // DoStopEffects; the callback then reports false.
        if(oStarsEffect == null)
        {
			if (callback != null)
				callback(false);
            yield break;
        }

        customParticles.Stop ();
		DestroyImmediate(oStarsEffect);
        if(callback != null) callback(true);
    }

	public static float GetPadding()
	{
		return padding;
	}

    /// <summary>
    /// True only while a navigation bar is assigned and reports itself visible.
    /// </summary>
    public static bool isNavigation { get { return _NavigationBar != null && _NavigationBar.IsVisible; } }
    /// <summary>
    /// The bar takes 8% of the safe height; with ScreenHeight 900 it is 72 high and its top lies at
    /// -450 + 72 = -378.
    /// </summary>
    public static float NaviBarHeight { get { return ScreenHeight * 0.08f; } }
    public static float NaviBarTopYPos { get { return -ScreenHeight*0.5f + NaviBarHeight; } }

    /// <summary>
    /// With value false, forceLandscape picks landscape-left, and otherwise portrait is locked.
    /// </summary>
    public static void SetScreenAutoRotation(bool value = false, bool forceLandscape = false)
    {
        Screen.orientation = value ? 
            ScreenOrientation.AutoRotation
            : (forceLandscape ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait);
    }

    public static float GetNaviBarHeight() { return NaviBarHeight; }


    // progress handling
    public static void LoadHome(bool forceNotLoadSysScene = false)
    {
        mainScript.SetSceneNameAndSendEvent("HomeScene");
        BackController.Push(BackController.SceneType.Home);
        mainScript.LoadHome(forceNotLoadSysScene);
    }

    /// <summary>
    /// Unlike the other loaders, this one loads first and reports the scene name afterwards.
    /// </summary>
    public static void LoadLesson(bool isSysLesson = false)
    {
        mainScript.LoadLesson(isSysLesson);
        mainScript.SetSceneNameAndSendEvent("LessonScene");
    }


    /// <summary>
    /// Reactivates a hidden home background first, then reports either the developer or the normal
    /// settings scene name before pushing a Settings back entry.
    /// </summary>
    public static void LoadSettings(bool developerMode = false)
    {	// Background is static object so it's destruction need to be handled manually
        if(homeBackgroundObj != null && !homeBackgroundObj.activeSelf)
            homeBackgroundObj.SetActive(true);

        mainScript.SetSceneNameAndSendEvent(developerMode ? "DeveloperSettingsScene" : "SettingsScene");
        BackController.Push(BackController.SceneType.Settings);
        mainScript.LoadSettings(developerMode);
    }

    /// <summary>
    /// An instance method, unlike the other loaders, so it needs a CyvibexController reference to
    /// call.
    /// </summary>
    public void LoadInfoScene()
    {
        mainScript.SetSceneNameAndSendEvent("InfoScene", true);
        mainScript.LoadInfoScene();
    }

    public static void LoadStore()
    {
		mainScript.SetSceneNameAndSendEvent("StoreScene", true);
		mainScript.LoadShopScene();
    }

    public static void LoadAudioStory()
    {
		mainScript.SetSceneNameAndSendEvent("StoryScene", true);
		mainScript.LoadAudioStoryScene();
    }
    
    public static void LoadHowToPlay()
    {
		mainScript.SetSceneNameAndSendEvent("HowToPlay", true);
        BackController.Push(BackController.SceneType.HowToPlay);
		mainScript.LoadHowToPlay();
    }

    public static void LoadAbout()
    {
		mainScript.SetSceneNameAndSendEvent("AboutScene", true);
        BackController.Push(BackController.SceneType.About);
		mainScript.LoadAbout();
    }

    public static void LoadAccount()
    {
		mainScript.SetSceneNameAndSendEvent("AccountScene", true);
        BackController.Push(BackController.SceneType.UserInfo);
		mainScript.LoadAccount();
    }

    public static void LoadLangScene()
    {
		mainScript.SetSceneNameAndSendEvent("LangScene", true);
        BackController.Push(BackController.SceneType.Language);
		mainScript.LoadLangScene();
    }

    public static void LoadAvatars()
    {
        mainScript.SetSceneNameAndSendEvent("AvatarsScene", true);
        BackController.Push(BackController.SceneType.Avatars);
		mainScript.LoadAvatars();
    }

    public static void LoadChatList()
    {
        mainScript.SetSceneNameAndSendEvent("ChatList", true);
        BackController.Push(BackController.SceneType.Chat);
		mainScript.LoadChatList();
    }

    public static void LoadActivationCode(bool isUserInfo = true, int sceneStartNum = 1)
    {
        mainScript.SetSceneNameAndSendEvent("ActivationCodeScene", true);
		mainScript.LoadActivationCode(isUserInfo, sceneStartNum);
    }

    public static void LoadShareScene()
    {
        mainScript.SetSceneNameAndSendEvent("ShareScene", true);
		mainScript.LoadShareScene();
    }

    public static void LoadRateScene()
    {
        mainScript.SetSceneNameAndSendEvent("RateScene", true);
        mainScript.LoadRateScene();
    }

    public static void LoadWelcomeScene()
    {
        mainScript.SetSceneNameAndSendEvent("WelcomeScene", true);
		mainScript.LoadWelcomeScene();
    }

    public static void LoadNotifyScene()
    {
        mainScript.SetSceneNameAndSendEvent("NotifyScene", true);
		mainScript.LoadNotifyScene();
    }

    public static void LoadPaperScene()
    {
        mainScript.SetSceneNameAndSendEvent("PaperScene", true);
		mainScript.LoadPaperScene();
    }

    public static void LoadLabScene()
    {
        mainScript.SetSceneNameAndSendEvent("LabScene", true);
		mainScript.LoadLabScene();
    }

	public static void LoadLanguageSelection()
	{
		mainScript.SetSceneNameAndSendEvent("LanguageScene", true);
		mainScript.LoadLanguageSelection();
	}

	public static void LoadTextStory(string nameScene, string titleStr, string sVerse, string sRef)
	{
		mainScript.SetSceneNameAndSendEvent(nameScene, true);
		mainScript.LoadTextStory (nameScene, titleStr, sVerse, sRef);
	}

    /// <summary>
    /// The only loader that hands back what it creates: the TextScene built from the given items
    /// after the name is reported.
    /// </summary>
    public static TextScene LoadTextScene (string nameScene, string titleStr, ArrayList infoItems, int fontSize = 36, float verticalStep = 0f, bool isSearch=false)
    {
        mainScript.SetSceneNameAndSendEvent(nameScene, true);
        return TextScene.CreateTextScene(nameScene, titleStr, infoItems, fontSize, verticalStep, isSearch);
    }

	/// <summary>
	/// Delegates the closing of the top scene and the return to the previous one entirely to
	/// mainScript.
	/// </summary>
	public static void UnloadTopScene()
	{
		mainScript.UnloadTopSceneAndReturnToPrevious();
	}


    // Loading
    // simple loader w/o text lable or progress bar, just rotating star
    public static void ShowLoadingIndicatorSimple()
    {
        mainScript.ShowLoadingIndicatorSimple();
    }

    public static void HideLoadingIndicatorSimple()
    {
        mainScript.HideLoadingIndicatorSimple();
    }

    // loader for loading Scenes
    public static void ShowLoadingIndicator(bool bHidden = false) 
    { 
        mainScript.ShowLoadingIndicator(bHidden);        
    }

    public static void HideLoadingIndicator() 
    { 
        mainScript.HideLoadingIndicator();        
    }


    /// <summary>
    /// Set by Init from the saved avatar, or from the first listed avatar when nothing was saved.
    /// </summary>
    public static string avatarStr = "";

    public static bool firebaseReady = false;


	/// <summary>
	/// Adds the current RAM maximum and minimum summary to the warning and tags it "LowMemory"
	/// together with the scene name.
	/// </summary>
	public static void LogLowMemoryEvent(string scene)
	{
		Cyvibex.Utils.Dbg.LogDevWarning (scene + ": Low memory! " + DevProfiling.GetRamMaxMinShortString (), "LowMemory", scene, true);
	}

	public static bool isStandalone = false; // to identify standalone version for statistics
	public static int iNumEff = 0;

	public static bool shouldTryToUpdateLevel1json = false;
    public static string soonStr = "";

    public static bool isWebGl = false;

    #region Overlay mode and offset
    public static bool isSandboxExist = false;
    #endregion
}
