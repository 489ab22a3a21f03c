using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using DG.Tweening;
using Cyvibex.Utils;
using Cyvibex.L10n;
using Cyvibex;
using Cyvibex.Controllers;
using Cyvibex.TaskScripts;
using Cyvibex.TaskScripts.Common;
using Cyvibex.IO;
using TextUtils = Cyvibex.Utils.TextUtils;
using SimpleJSON;
using Cyvibex.Common;
using Cyvibex.Handlers;
using ButtonS = Cyvibex.Handlers.ButtonS;

namespace Cyvibex.Scenes {

  using MessageBox = Cyvibex.Handlers.MessageBox;

  public class HomeScene : GenericScene {

    public struct LessonInfo {
      public int idx;
      public string title;
      public string groupTitle;
      public string btLabel;
      public string bibleRefs;
    }

    static bool _isCurrenStateHidden = false;
    static bool _showLessonIconLabel = true;
    static bool _longLessonIconLabel = false;

    static HomeScene instance = null;

    bool scrolling;
    bool prevScrolling;
    float contentHeight;
    float viewHeight;
    ScrollingHandler scroller;
    LessonIconController[] iconCtrls;
    ButtonS_UI[] bottombarButtons;
    ButtonS_UI[] bottombarGroupedButtons;
    bool groupBtn = !Features.HasFlag("disableHomeNaviGroupBtns") && AppConfig.EnableHomeNaviGroupBtns;
    bool groupHidden = true;
    GameObject groupBtnPanel;
    Vector3 groupBtnPanelHidePos;
    Vector3 groupBtnPanelShowPos;
    bool isLoaded = false;
    bool shouldTryToUpdateLessonsJson = true;
    bool unloadIcons = true;
    static string newLessonsJsonString = "";
    static JSONNode newLessonsJsonObj = null;
    static string newLessonsLanguage = "";
    public static List<int> lessonsIdxForScroll = new List<int> ();
    bool isPaused;
    float topbarHeight;
    float botbarHeight;
    float iconSize;

    GameObject scrollerViewArea;
    GameObject topbarObj;
    GameObject btmbarObj;

    public Sprite settingDev;
    public Sprite settingSprite;
    public Sprite soonSprite, downSprite, lockSprite, closeSprite, starGoldSprite, starGraySprite;

    string groupNamePrev = "";
    float groupObjTopPosPrev = CyvibexController.ScreenHeight;
    float groupTitleHeight = CyvibexController.padding*8f;
    float gropAreaPadding = CyvibexController.padding;
    public static int lessonNumberLast;
    public static int lessonNumberLast1;

    ScrollingHelper scrollingHelper;
    Vector2 btnSize = new Vector2(CyvibexController.ScreenWidth * 0.9f, CyvibexController.padding * 3f);
    ArrayList lessonsTitles = new ArrayList();
    int selectedIconIdx = -1;
    Color selectedIconColorDef = Color.clear;

    SunSprite newMessageMark;

    GameObject groupAreaPref;

    public static string currentLessonsLanguage;

    Dictionary<Transform, Lesson.TagProp> groupAreaTrfs = new Dictionary<Transform, Lesson.TagProp>();

    float topbarHightBase;
    float btmbarHightBase;

    int iconsLazyDelay;
    int iconsLazyTimer;
    int startVisibleIconIdx;
    int endVisibleIconIdx;
    bool iconsLazyLoaderDone;
    int iconsLazyLoadedCnt;
    float iconsLazyLoaderStarted;

    int colShift;
    int groupIdx;
    float iconShiftPosY;
    bool isRev;
    int downlGrCountSt;
    int downlGrCount;

    Texture2D groupBgrTex;

    public LineRenderer lineRenderer;

    int visIdxLast = -1;
    GameObject avatarObj;

    int activeIconsCount;

    void Awake () {

      // Keeps one HomeScene. A second one destroys its own object at once.
      if (instance) {
        UnityEngine.Object.DestroyImmediate (gameObject);
      } else {
        instance = this;
      }

      // Read at creation. RefreshIconsBTLabels re-evaluates visibility later from the settings
      // flag.
      _showLessonIconLabel = Features.HasFlag ("hideBTCheckboxInSettings") || CyvibexController.IsTeacherMode;
      _longLessonIconLabel = Features.HasFlag ("longBTLabelOnIcons");
    }

    public static HomeScene Instance {
      get {
        // First access builds the scene. It is refreshed with the last hidden state so a rebuilt
        // scene keeps that state.
        if (instance == null) {
          instance = new GameObject ("Home").AddComponent<HomeScene> ();
          instance.Init ();
          instance.RefreshScene (_isCurrenStateHidden);
        }
        return instance;
      }
    }

    public static void DestroyInstance () {
      // Disabled before destruction so Update does not run in the remaining frame. Clearing
      // instance makes the next Instance access build a new scene.
      if (isGameObject != null) {
        DifficultySelector.DestroyInstance();
        instance.enabled = false;
        TaskUtils.DestroyTrf (instance.transform);
        instance = null;
      }
    }

    public static void RecreateInstance () {
      DestroyInstance ();
      // The rebuilt scene is put back into the hidden state the old one had.
      Instance.HideSceneInternal (_isCurrenStateHidden);
    }

    public void RefreshIconsBTLabels () {
      bool show = Features.HasFlag("hideBTCheckboxInSettings") || Settings.HasFlag (Settings.TeacherMode);
      for (int i = 0; i < iconCtrls.Length; i++) {
        // Icons with empty label text keep their label hidden whatever the setting.
        if (!String.IsNullOrEmpty (iconCtrls[i].labelText.text)) {
          iconCtrls[i].label.gameObject.SetActive (show);
        }
      }
    }

    public void RefreshIconsUponLevelChanged () {
      Scores.UpdateScoresOfAllLessonsForCurrLevel (true);

      if (DifficultySelector.IsInstance) {
        DifficultySelector.Instance.HilightLevel (Settings.LevelOfDifficulty);
      }

      // The sentinel stores the current scroll offset before the icons are rebuilt for the new
      // level.
      StoreScrollerPosition (-7777f);
      RecreateIcons (true);
      Resources.UnloadUnusedAssets ();
    }

    void Init () {

      transform.SetParent (CyvibexController.oObjects.transform);
      transform.localPosition = Vector3.zero;

      StarScorePanel.Instance.enabled = true;
      DiamondScorePanel.Instance.enabled = true;

      topbarObj = ScorePanel.topbarObj;

      btmbarObj = TaskUtils.CreateSpriteFromCollection (
        "BottomBar", transform, new Vector2 (
          CyvibexController.ScreenWidth + CyvibexController.padding, CyvibexController.GetNaviBarHeight()),
        null, "128xNavibar", 0.5f, tk2dBaseSprite.Anchor.UpperCenter, false, true
      );

      Vector3 barPos = btmbarObj.transform.localPosition;
      barPos.z = CyvibexController.naviBarPosZ;
      btmbarObj.transform.localPosition = barPos;
      Color c = AppConfig.naviBarTransparent ? Color.clear : Color.white;
      btmbarObj.GetComponent<tk2dSlicedSprite> ().color = c;

      groupBgrTex = TaskUtils.CreateTexture2x2(Color.white);

      ScorePanel.ShowLessonProgressInd (false);

      // This local hides the btnSize field. In Init every btnSize is this square bar-button size;
      // CreateAnIcon uses the field.
      Vector2 btnSize = new Vector2 (CyvibexController.padding * 5f, CyvibexController.padding * 5f); // one size fits all

      var iconTypes = new List<CyvibexController.ButtonTypes>();

      // List order is left-to-right order on the bar. In grouped mode GroupV is always last, and
      // the pop-up panel is placed over it.
      if (groupBtn) {
        if (CyvibexController.enableFullBible) {
          iconTypes.Add (CyvibexController.ButtonTypes.Bible);
        } else if (AppConfig.EnableAchievements) {
          iconTypes.Add (CyvibexController.ButtonTypes.Achievement);
        }
        iconTypes.Add (CyvibexController.ButtonTypes.Shop);
        if (AppConfig.isLessonsIndexesBtn) {
          iconTypes.Add (CyvibexController.ButtonTypes.ListSearch);
        }
        if (AppConfig.EnableChatList && CyvibexController.enableChat) {
          iconTypes.Add (CyvibexController.ButtonTypes.Chat);
        }
        iconTypes.Add (CyvibexController.ButtonTypes.GroupV);
      } else {
        if (AppConfig.EnableInfoButton) {
          iconTypes.Add (CyvibexController.ButtonTypes.Info);
        }
        iconTypes.Add (CyvibexController.ButtonTypes.Shop);
        if (AppConfig.EnableChatList && CyvibexController.enableChat) {
          iconTypes.Add (CyvibexController.ButtonTypes.Chat);
        } else if (AppConfig.flavor == AppConfig.Flavor.ElriRa) {
          iconTypes.Add (CyvibexController.ButtonTypes.Gift);
        }
        if (AppConfig.EnableAchievements) {
          iconTypes.Add (CyvibexController.ButtonTypes.Achievement);
        }
        iconTypes.Add (CyvibexController.ButtonTypes.UserBoy);
        if (AppConfig.flavor == AppConfig.Flavor.ElriRa) {
          iconTypes.Add (CyvibexController.ButtonTypes.Heart);
        }
        iconTypes.Add (CyvibexController.ButtonTypes.Settings);
      }

      int iconsCount = iconTypes.Count;
      Vector3 btnPosBase = new Vector3 (
        -CyvibexController.ScreenWidth / 2f + CyvibexController.padding + btnSize.x / 2f,
        -btnSize.y / 2f - CyvibexController.padding * 0.8f,
        -1f
      );

      // Both branches always add at least two button types, so the divisor is never zero. Example:
      // width 640, padding 10 and 50-wide buttons give a base x of -285 and a step of 570 / 4 =
      // 142.5 for five buttons.
      float xStep = Mathf.Abs (btnPosBase.x) * 2 / (iconsCount - 1);

      bottombarButtons = new ButtonS_UI[iconsCount];

      for (int i = 0; i < iconsCount; i++) {
        bottombarButtons [i] = ButtonS_UI.CreateButtonS (
          btmbarObj.transform, new Vector3(0, 0, -2), iconTypes [i], btnSize, CyvibexController.ButtonColors.Red, "", 0, 45
        );
        bottombarButtons [i].SubscribeOnButtonClick (OnBottomBarButton);
        bottombarButtons [i].transform.localPosition = btnPosBase;
        btnPosBase.x += xStep;
        // Shop is always added, so musicCircleTimer is set after Init. HideSceneInternal and
        // UpdatePlayProgress use it without a null check.
        if (iconTypes [i] == CyvibexController.ButtonTypes.Shop) {
          musicCircleTimer = bottombarButtons [i].gameObject.AddComponent<CircleTimerScript>();
          musicCircleTimer.SetShowMode(false, false, 1f, 12f, ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Yellow], 28f);
        }
      }

      if (groupBtn) {
        // regroup buttons
        var rgrIconTypes = new List<CyvibexController.ButtonTypes>();
        // In grouped mode the bar shows Bible instead of Achievement when the full Bible is
        // enabled, so Achievement moves into the panel exactly then.
        if (AppConfig.EnableAchievements && CyvibexController.enableFullBible) {
          rgrIconTypes.Add (CyvibexController.ButtonTypes.Achievement);
        }
        if (AppConfig.EnableInfoButton) {
          rgrIconTypes.Add (CyvibexController.ButtonTypes.Info);
        }
        rgrIconTypes.Add (CyvibexController.ButtonTypes.UserBoy);
        rgrIconTypes.Add (CyvibexController.ButtonTypes.Settings);

        iconsCount = rgrIconTypes.Count;
        bottombarGroupedButtons = new ButtonS_UI [iconsCount];

        float offsY = 5f * CyvibexController.padding;
        float xPos = bottombarButtons[bottombarButtons.Length - 1].transform.localPosition.x;
        Vector2 panelSize = new Vector2 (
          btnSize.x + 1f * CyvibexController.padding,
          iconsCount * (btnSize.y + CyvibexController.padding) + offsY
        );

        // The shown panel sits with its lower offsY tucked behind the bar. The hidden one sits
        // with its top half a padding below the bar's top edge. Example: 3 buttons, 50 size,
        // padding 10 give height 230, shown y 65 and hidden y -120.
        groupBtnPanelShowPos = new Vector3 (xPos, panelSize.y / 2 - offsY, 2);
        groupBtnPanelHidePos = new Vector3 (xPos, -panelSize.y / 2 - CyvibexController.padding / 2f, 2);

        groupBtnPanel = TaskUtils.CreatePanel (
          btmbarObj.transform, groupBtnPanelHidePos, panelSize, 0.5f, CyvibexController.CyvibexColors.ShadeWhite, 0, CyvibexController.CyvibexColors.Red);

        btnPosBase = new Vector3 (0, panelSize.y / 2 - 0.5f * CyvibexController.padding - btnSize.x / 2, -0.1f);
        // The vertical step is btnSize.y + padding. The start uses btnSize.x, which matches only
        // because the buttons are square.
        xStep = (panelSize.y - offsY) / iconsCount;

        for (int i = 0; i < iconsCount; i++) {
          bottombarGroupedButtons [i] = ButtonS_UI.CreateButtonS (
            groupBtnPanel.transform, btnPosBase, rgrIconTypes [i], btnSize, CyvibexController.ButtonColors.Red, "", 0, 45
          );
          bottombarGroupedButtons [i].SubscribeOnButtonClick (OnBottomBarButton);
          btnPosBase.y -= xStep;
        }
      }

      ShowDifficultySelector ();
      CheckNewChatMessages ();

      // The diamond panel opens the store only after the story scene is downloaded; until then
      // taps do nothing.
      DiamondScorePanel.SubscribeOnClick ((n) => {
        if (Lesson.IsSystemSceneDownloaded (CyvibexController.SystemLesson.StoryScene)) {
          CyvibexController.LoadStore ();
        }
      });
      DiamondScorePanel.ButtonScript.IsPaused = false;

      StarScorePanel.SubscribeOnClick ((n) => {
        StarScorePanel.Instance.SwitchScoreLangPanel(false, true); // go to app language choose menu
      });
      StarScorePanel.ButtonScript.IsPaused = false;

      groupAreaPref = Resources.Load("Prefabs/Tasks/Common/imageFolder") as GameObject;

      if (Features.HasFlag("enableBackController")) {
        Settings.SetFlag(Settings.IsBackController, true);
      }

      if (!Features.HasFlag("disableLowMemoryWarning")) {
        SignUpToLowMemoryCallback();
      }
      // Unloading stays on only when it was already on and not disabled by feature. OnLowMemory
      // turns it back on.
      unloadIcons = !Features.HasFlag("disableUnloadIcons") && unloadIcons;

    }

    public void CheckNewChatMessages () {
      if (!CyvibexController.enableChat || DBChat.currentUser == null) {
        return;
      }

      // The mark is created once, on the first Chat button. It is hidden by scaling to near zero
      // rather than deactivating.
      if (newMessageMark == null) {
        foreach (var btn in bottombarButtons) {
          if (btn.ButtonType == CyvibexController.ButtonTypes.Chat && newMessageMark == null) {
            Vector2 markSize = new Vector2 (15f, 15f);
            newMessageMark = SunSprite.CreateSpriteFromCollection ("mark", btn.transform, markSize, "ButtonIconCollection", "circleR40", false, false, 0f, 1f, TaskUtils.Anchor.MiddleCenter);
            newMessageMark.Color = ColorUtils.cyvibexColors [CyvibexController.CyvibexColors.Yellow];
            newMessageMark.transform.localPosition = new Vector3 (
              (btn.Size.x - 1.2f * markSize.x) / 2f, (btn.Size.y - 1.2f * markSize.y) / 2f, -2);
            // framing
            SunSprite frame = SunSprite.CreateSpriteFromCollection ("markBorder", newMessageMark.transform, new Vector2 (markSize.x + 4, markSize.y + 4), "ButtonIconCollection", "circleR40", false, false, 0f, 1f, TaskUtils.Anchor.MiddleCenter);
            frame.Color = ColorUtils.cyvibexColors [CyvibexController.CyvibexColors.Red];
            frame.transform.localPosition = new Vector3 (0, 0, 0.2f);
          }
        }
      }

      if (newMessageMark != null) {
        newMessageMark.transform.localScale = CyvibexController.nearZeroVector;
      }
      DBChat.GetRoomsForUser (DBChat.currentUser, (rooms) => {

        foreach (var room in rooms) {
          // Only public rooms the user belongs to count. groups[room.Id] holds the user's
          // last-seen time in a form Convert.ToInt64 accepts.
          if (room.type == DBChatRoom.ChatRoomType.Public && DBChat.currentUser.groups.ContainsKey (room.Id) && newMessageMark != null) {
            DBChat.OnNewMessage (room, 1, Int64.MaxValue, (msg) => {
              // A later message from someone else shows the mark. Own messages never do.
              if (DBChat.currentUser != null && msg.from != DBChat.currentUser.Id && msg.created_at > Convert.ToInt64 (DBChat.currentUser.groups [room.Id])) {
                if (newMessageMark != null) newMessageMark.transform.localScale = Vector3.one;
              }
            });
            // An unseen update already on the server shows the mark at once.
            if (room.last_update > 0 && DBChat.currentUser != null && Convert.ToInt64 (DBChat.currentUser.groups [room.Id]) < room.last_update) {
              newMessageMark.transform.localScale = Vector3.one;
            } else {
              newMessageMark.transform.localScale = CyvibexController.nearZeroVector;
            }
          }
        }

      }, true);
    }

    void OnBottomBarButton (string name, CyvibexController.ButtonTypes btnType) {
      switch (btnType) {
        case CyvibexController.ButtonTypes.Info:
          LoadInfoScene ();
          break;
        case CyvibexController.ButtonTypes.Shop:
          CyvibexController.LoadStore ();
          break;
        case CyvibexController.ButtonTypes.Chat:
          CyvibexController.LoadChatList ();
          break;
        case CyvibexController.ButtonTypes.Heart:
          G4kDonateOrGift.ShowDonateOrGiftScreen (true);
          break;
        case CyvibexController.ButtonTypes.Achievement:
          HandHelper.AnimHelperStop (true);
          Transform bt = btmbarObj.transform.Find (name);
          // In developer mode a very long press predownloads all lessons instead of opening
          // achievements.
          if (Settings.DeveloperMode && bt != null && bt.GetComponent<ButtonS>().isVeryLongPress) {
            StartCoroutine(Lesson.PredownloadAllAvailableLessonsIe());
          } else {
            CyvibexController.achievementHandler.ShowAchievements ();
          }
          break;
        case CyvibexController.ButtonTypes.UserBoy:
        case CyvibexController.ButtonTypes.UserGirl:
          if (AppConfig.isAvatarsScene) {
            CyvibexController.LoadAvatars();
          } else {
            CyvibexController.LoadAccount();
          }
          break;
        case CyvibexController.ButtonTypes.Gift:
          G4kDonateOrGift.ShowDonateOrGiftScreen(false);
          break;
        case CyvibexController.ButtonTypes.Settings:
          CyvibexController.LoadSettings ();
          break;
        case CyvibexController.ButtonTypes.GroupV:
          ShowGroupPanel (groupHidden);
          break;
        case CyvibexController.ButtonTypes.ListSearch:
          OnClickBtnFindLesson(String.Empty);
          break;
        default: break;
      }
      // Every bar button except GroupV closes the panel. GroupV toggles it from groupHidden.
      if (btnType != CyvibexController.ButtonTypes.GroupV) {
        ShowGroupPanel (false);
      }
    }

    void ShowGroupPanel (bool show = true) {

      if (groupBtnPanel != null) {
        groupBtnPanel.transform.DOLocalMove (show ? groupBtnPanelShowPos : groupBtnPanelHidePos, 0.3f).SetEase (Ease.OutSine);
        // Updated when the tween starts, not when it ends.
        groupHidden = !show;
      }

    }

    ButtonS_UI GetBottomBarButton(CyvibexController.ButtonTypes btnType) {
      // The main bar is checked first, then the grouped panel. Returns null when neither holds the
      // type.
      foreach (ButtonS_UI btn in bottombarButtons) {
        if (btn.ButtonType == btnType) {
          return btn;
        }
      }
      if (bottombarGroupedButtons != null && bottombarGroupedButtons.Length > 0) {
        foreach (var btn in bottombarGroupedButtons) {
          if (btn.ButtonType == btnType) {
            return btn;
          }
        }
      }
      return null;
    }

    void ShowDifficultySelector () {
      if (AppConfig.EnableDifficultySelector) {
        Vector2 diSize = new Vector2 (130f, CyvibexController.padding * 5.2f);
        float yPos = diSize.y / 2f + CyvibexController.padding * 0.5f;
        DifficultySelector.Instance.Init (topbarObj.transform, new Vector3 (0f, yPos, -10f), diSize);
      }
    }

    void HideDifficultySelector () {
      if (DifficultySelector.IsInstance) {
        Vector3 hidePos = DifficultySelector.Instance.transform.localPosition;
        // Hidden by moving far back on z rather than deactivating, so it keeps its state.
        hidePos.z = 1000f;
        DifficultySelector.Instance.transform.localPosition = hidePos;
      }
    }

    void SetLevelOfDifficultySize () {
      float scoresWidth = DiamondScorePanel.Instance.Size.x;
      float starsWidth  = StarScorePanel.Instance.Size.x;
      // Width is the screen minus three paddings and both score panels, capped at 20 paddings.
      // Example: 640 - 30 - (150 + 120) = 340, capped at 200 with padding 10.
      float panelWidth = CyvibexController.ScreenWidth - CyvibexController.padding * 3f - (scoresWidth + starsWidth);
      panelWidth = panelWidth > CyvibexController.padding * 20f ? CyvibexController.padding * 20f : panelWidth;
      float lndWidth = DiamondScorePanel.Instance.LeftSidePosX - StarScorePanel.Instance.RightSidePosX;
      float panelXPos = 0f;
      // Centred on screen unless half its width plus 1.5 paddings would overlap a score panel. In
      // that case it is centred in the gap between the two panels.
      if (panelWidth / 2f + 3 * CyvibexController.padding / 2 > DiamondScorePanel.Instance.LeftSidePosX || -panelWidth / 2f - 3 * CyvibexController.padding / 2 < StarScorePanel.Instance.RightSidePosX) {
        panelXPos = StarScorePanel.Instance.RightSidePosX + lndWidth / 2f;
      }

      if (DifficultySelector.IsInstance) {
        DifficultySelector.Instance.PanelXPos = panelXPos;
        DifficultySelector.Instance.Width = panelWidth;
      }

      ButtonS_UI b = this.GetBottomBarButton(CyvibexController.ButtonTypes.Settings);
      if (b != null) {
        CyvibexController.ButtonColors color = Settings.DeveloperMode ? CyvibexController.ButtonColors.Teal : CyvibexController.ButtonColors.Dark;
        b.FadeButtonColor (color, 0.5f);
      }
    }

    public static void HideScene (bool value = true) {
      // Hiding does not create a scene just to hide it. Showing goes through Instance and may
      // build one.
      if (value && instance == null) {
        return;
      }
      Instance.HideSceneInternal (value);
    }

    public void HideSceneInternal (bool value) {
      Vector3 scenePos = transform.localPosition;
      if (value) {
        // z 700 pushes the whole scene behind everything else. The scroll offset is stored for the
        // next show.
        scenePos.z = 700f;
        transform.localPosition = scenePos;
        HideDifficultySelector ();
        DiamondScorePanel.Instance.SetVisibilityMode (ScorePanel.VISIBLE_ON_NEW_SCORE);
        StarScorePanel.Instance.SetVisibilityMode (ScorePanel.VISIBLE_ON_NEW_SCORE);
        StarScorePanel.Instance.SetFullHiddenMode (true);
        StarScorePanel.Instance.SetTopBarPosition (true);
        DiamondScorePanel.ButtonScript.IsPaused = true;
        StarScorePanel.ButtonScript.IsPaused = true;
        _isCurrenStateHidden = true;
        StoreScrollerPosition ();
      } else {
        scenePos.z = 0;
        transform.localPosition = scenePos;
        // Resetting these timers makes the hand hint wait its full delay after the scene
        // reappears.
        float curTime = Time.time;
        timeSinceLastHelper = curTime;
        timeSinceLastTouch = curTime;

        DiamondScorePanel.Instance.SetVisibilityMode (ScorePanel.ALWAYS_VISIBLE);
        StarScorePanel.Instance.SetVisibilityMode (ScorePanel.ALWAYS_VISIBLE);
        DiamondScorePanel.ButtonScript.IsPaused = false;
        StarScorePanel.ButtonScript.IsPaused = false;

        float yPos = CyvibexController.ScreenHeight / 2;
        StarScorePanel.Instance.SetBarShownPosition (yPos, AppConfig.EnableDifficultySelector);
        DiamondScorePanel.Instance.SetBarShownPosition (yPos, AppConfig.EnableDifficultySelector);
        StarScorePanel.Instance.SetTopBarPosition (false);

        ShowDifficultySelector ();
        SetLevelOfDifficultySize();
        if (DifficultySelector.IsInstance) {
          DifficultySelector.Instance.Refresh();
        }
        CyvibexController.LoadHomeBackground ();
        _isCurrenStateHidden = false;

        // Support preferences music play at load homeScene
        ProfileEndAndStartBlock("playMusic");
        if (CyvibexController.voiceOverAudio.audioSource != null) {
          CyvibexController.voiceOverAudio.audioSource.outputGroup = CyvibexController.soundControl.voiceGroup;
        }
        musicCircleTimer.UpdateProgress(-1, false);
        CyvibexController.backgrdMusicController.PlayBackgrdMusic();
        string name = "BackgroundMusic";
        Dictionary<string, object> backMusicEventArgs = new Dictionary <string, object> ();
        backMusicEventArgs.Add ("isMusicPlaying", Settings.MusicOn && !PlatformAPIs.isOutputVolumeTooLow());
        backMusicEventArgs.Add ("isMusicDefault", CyvibexController.backgrdMusicController.backgrdAudioPath == BackgrdMusicController.DEFAULT_MUSIC_PATH);
        Main.SendEvent (name, backMusicEventArgs);

        // The music progress ring is shown only when a background track path is set.
        isShowMusicProgress = !String.IsNullOrEmpty(CyvibexController.backgrdMusicController.backgrdAudioPath);
        if (!isShowMusicProgress) {
          musicCircleTimer.UpdateProgress(-1, false);
        }
      }
    }

    public static bool IsHidden {
      get {
        // A scene that does not exist counts as hidden.
        if (instance == null) {
          return true;
        }

        return _isCurrenStateHidden;
      }
    }

    public static GameObject isGameObject {
      get {
        if (instance == null) {
          return null;
        }
        return instance.gameObject;
      }
    }

    public void RefreshScene (bool isHidden = false, bool force = false) {

      ProfileStartLoadingScene("HomeScene");
      ProfileStartBlock("posElem");

      topbarHeight = ScorePanel.topbarHeight;

      btmbarHightBase = CyvibexController.GetNaviBarHeight();
      Vector2 bMbarSize = Vector2.zero;
      bMbarSize.y = btmbarHightBase + CyvibexController.unsafeAreaBotHeight;
      bMbarSize.x = CyvibexController.ScreenWidth;
      btmbarObj.GetComponent<tk2dSlicedSprite>().dimensions = new Vector2 (bMbarSize.x, bMbarSize.y + CyvibexController.padding / 6);
      btmbarObj.GetComponent<BoxCollider>().size = bMbarSize;
			botbarHeight  = bMbarSize.y;

			PositionElements ();
      CheckSettings ();

      iconSize = LessonIconController.LessonIconSize;

      ProfileEndAndStartBlock("loadBg");

      // Also true when no lessons are loaded or when forced. The first run, with no previous
      // language, does not count as a change.
      bool isLanguageChanged = (!String.IsNullOrEmpty(currentLessonsLanguage) && currentLessonsLanguage != language || Lesson.Count < 1 || force) ? true : false;
      currentLessonsLanguage = language;
			string path = Storage.GetLessonsJsonPath (language, level);

      // When the lessons file is missing locally and web-only loading is off, the bundled copy is
      // unpacked first. If that fails, the file is marked for a server update.
      if (!Storage.FileExists(path) && !Settings.LoadAllFromWebOnly) {
        Dbg.LogWarning ("Lessons JSON missing - unpacking preloaded json & icons");

        CyvibexController.mainScript.isLessonsJsonUpdated = false;
        var res = Storage.UnpackPreloadedJsonAndIcons();
        if (!res) {
          shouldTryToUpdateLessonsJson = true;
        }
      }

      string json = Storage.ReadString (path);
      bool forceWebTryAllowed = true;
      ProfileEndBlock();
      if (!String.IsNullOrEmpty (json)) {
       // An empty file, or lessons that fail to load, leaves web retry allowed.
       forceWebTryAllowed = !InitLessonsAndIcons (json, isLanguageChanged);
      }

      // Без json файла ошибка и повторение запроса на сервере
      if (forceWebTryAllowed || CyvibexController.shouldTryToUpdateLevel1json) {
        CyvibexController.mainScript.TryToUpdateLessonsJson (true);
      }
      if (!CyvibexController.unloadUnusedAssetsNewMode) {
        Resources.UnloadUnusedAssets ();
      }

      if (Settings.IsOffline) {
        ISunText label = UTextCreate.CreateUiTextGO(transform.Find("TopBar").gameObject, "Offline", true);
        label.FontSize(25);
        label.TextContainerSize = new Vector2(100, 20f);
        label.color = Color.red;
        label.text = "OFFLINE";
        label.rectTransform.localPosition = new Vector3(0, 0, -2f);
      }

      ProfileStartBlock("unhideScene");
      if (_isCurrenStateHidden && !isHidden) {
        HideScene (false);
      }
      ProfileEndBlock();
      ProfileFinishLoadingScene();

      DialogM.Destroy();

      if (DBChat.currentUser != null && DBChat.currentUser.type == DBUser.UserType.Anonymous) {
        DBChat.AskToRegiser ();
      }

    }

    public bool RefreshLessons (string json, JSONNode jsonObj = null) {
      CheckSettings ();
      // Cleared so CreateIcons does not request another update right after applying a fresh file.
      // CreateIcons sets it back to true.
      shouldTryToUpdateLessonsJson = false;
      ProfileStartLoadingScene("HomeSceneRefresh");
      return InitLessonsAndIcons (json, true, jsonObj);
    }

    public static void ClearNewLessonsJson () {
      newLessonsJsonString = "";
    }

    public static void StoreNewLessonsJson (string json, string language, JSONNode obj = null) {
      // An empty json is ignored, so any pending one stays queued.
      if (!String.IsNullOrEmpty (json)) {
        newLessonsJsonString = json;
        newLessonsLanguage = language;
        newLessonsJsonObj = obj;
      }
    }

    public static void MaybeRefreshLessons (bool isOnlyInHome = false) {
      bool isApplied = false;
      if (!String.IsNullOrEmpty (newLessonsJsonString)) {
        // With isOnlyInHome, the update applies only while home is visible or no regular lesson is
        // running.
        if (!isOnlyInHome || !IsHidden || CyvibexController._LessonScene == null || (CyvibexController._LessonScene != null && !CyvibexController._LessonScene.isRegularLessonCreated)) {
          // Applied only when the pending language matches both the app language and the shown
          // lessons. Otherwise it stays pending.
          if (newLessonsLanguage.Equals (Settings.Language) && newLessonsLanguage.Equals (currentLessonsLanguage)) {
            Dbg.Log("MaybeRefreshLessons: isOnlyHome="+isOnlyInHome.ToString()+" HomeScene.IsHidden="+IsHidden.ToString()
              +" _LessonScene="+(CyvibexController._LessonScene != null ? "obj"+"  _LessonScene.isRegularLessonCreated = "+CyvibexController._LessonScene.isRegularLessonCreated.ToString() : "NULL")+"  isGameObject="+(isGameObject ? "obj" : "NULL"));
            bool needNotify = false;
            Dbg.Log("Applying refreshed "+newLessonsLanguage+"/Level1.json via "+(isGameObject ? "HomeScene" : " direct Lessons init"));
            if (isGameObject) {
              needNotify = Instance.RefreshLessons (newLessonsJsonString, newLessonsJsonObj);
            } else {
              needNotify = Lesson.InitializeLessonsFromJson (newLessonsJsonString, true, newLessonsJsonObj);
            }

            // Cleared only after applying, so a skipped update is retried on a later call.
            newLessonsJsonString = "";

            if (needNotify) {
              Lesson.DownloadFirstAvailableLesson ();
            }
            isApplied = true;
          }
        }
      }
      if (!isApplied && isGameObject && Settings.HasFlag ("KeepHomeScene")) {
        Instance.RefreshLessonsIconsStatus ();
      }
      if (!isOnlyInHome) {
        // lessonsIdxForScroll holds the lesson keys already seen. Having more keys than lessons
        // means lessons were removed, so the list is rebuilt without scrolling. Otherwise new keys
        // are added and the view scrolls to the first new one that is visible, published and not a
        // system lesson.
        if (lessonsIdxForScroll.Count > 0 && lessonsIdxForScroll.Count != Lesson.lessonsIdx.Count) {
          if (Features.HasFlag ("scrollToNewLesson")) {
            bool isReverseIdx = lessonsIdxForScroll.Count > Lesson.lessonsIdx.Count;
            bool isFirst = false;
            if (isReverseIdx) {
              lessonsIdxForScroll.Clear();
            }
            foreach (DictionaryEntry obj in Lesson.lessonsIdx) {
              if (isReverseIdx) {
                lessonsIdxForScroll.Add ((int)obj.Key);
              } else {
                if (!lessonsIdxForScroll.Contains ((int)obj.Key)) {
                  Lesson l = (Lesson)obj.Value;
                  if (!isFirst) {
                    if (l.IsVisibleByLevel (Settings.LevelOfDifficulty) && l.published && !l.isSystem) {
                      Instance.ScrollToLessonIconByLessId (l.number, true);
                      isFirst = true;
                    }
                  }
                  lessonsIdxForScroll.Add ((int)obj.Key);
                }
              }
            }
          }
        }
      }
    }

    public static void InitLessonsIdxForScroll () {
      if (Features.HasFlag ("scrollToNewLesson")) {
        foreach (int i in Lesson.lessonsIdx.Keys) {
          lessonsIdxForScroll.Add (i);
        }
      }
    }

    void SetButtonsPause (bool enable) {
      isPaused = enable;
      // isPaused is recorded even before loading, but icons only get it once loaded.
      if (!isLoaded) return;
      if (iconCtrls != null) {
        for (int i = 0; i < iconCtrls.Length; i++) {
          if (iconCtrls [i].ButtonScrt != null) {
            iconCtrls [i].ButtonScrt.IsPaused = enable;
          }
        }
      }
    }

    void Update () {

      if (_isCurrenStateHidden) return;

      // The scroller is not driven while a lessons group view is open.
      if (scroller != null && !LessonsGroup.IsInstance) {
        scroller.ScrollController();

        // scrolling stays true for one frame after the scroller stops, and also while the helper
        // slides.
        bool curScrolling = scroller.didScrolling || scroller.isAnimating;
        scrolling = curScrolling || prevScrolling || scrollingHelper.isSliding;
        prevScrolling = curScrolling;

        if (scrolling) {
          ShowGroupPanel (false);
        }
      }

			ButtonCollider ();

      if (isLoaded) {
				AnimHelperUpdate ();
        if (!iconsLazyLoaderDone || (scrolling && unloadIcons)) {
          IconsLazyLoaderUpdate ();
        }
      }
      if (isLoaded) {
        TestForMustUpdate_Update ();
        // The shop button is enabled once the music scene is downloaded and the story scene is
        // downloaded or absent, the same rule as in InitLessonsAndIcons.
        var storeButton = GetBottomBarButton(CyvibexController.ButtonTypes.Shop);
        if (storeButton != null && !storeButton.Enabled && Lesson.IsSystemSceneDownloaded(CyvibexController.SystemLesson.MusicScene)) {
          DiamondScorePanel.Instance.RefreshTrebleClef();
          if (Lesson.IsSystemSceneDownloaded(CyvibexController.SystemLesson.StoryScene) || !Lesson.IsSystemSceneExist(CyvibexController.SystemLesson.StoryScene)) {
            storeButton.EnableButtonUI(true);
          }
        }

        UpdatePlayProgress();

        if (StarScorePanel.Instance.scoreWidthChanged || DiamondScorePanel.Instance.scoreWidthChanged) {
          SetLevelOfDifficultySize ();
          StarScorePanel.Instance.scoreWidthChanged = DiamondScorePanel.Instance.scoreWidthChanged = false;
        }
      }
      if (CyvibexController.NeedIconsLabelUpdate) {
        CyvibexController.NeedIconsLabelUpdate = false;
        RefreshIconsBTLabels();
      }
    }

    void IconsLazyLoaderInit () {
      iconsLazyDelay = Features.GetInt ("iconsLazyLoaderDelay", 1);
      iconsLazyTimer = 0;
      iconsLazyLoadedCnt = 0;
      startVisibleIconIdx = endVisibleIconIdx = 0;
      iconsLazyLoaderDone = iconsLazyDelay >= 77; // turn off for debug
      iconsLazyLoaderStarted = Time.realtimeSinceStartup;
    }

    void IconsLazyLoaderUpdate (int minAmount = 0, bool force = false) {
      if (iconCtrls == null || CyvibexController.disableIconLazyLoad) return;

      int dir = scroller.lastDirection;

      bool isStartUnloadAllowed = false;

      if (scrolling || startVisibleIconIdx == endVisibleIconIdx) {
        GetVisibleIconsIdxs (out startVisibleIconIdx, out endVisibleIconIdx);
        if (unloadIcons) {
          iconsLazyLoaderDone = false;
        }
      }

      int iconsCount = iconCtrls.Length;
      int startOffset = 7;
      int endOffset = 7;
      // The load window is the visible range widened by 7 on each side and clamped to the array.
      // Example: visible 20..27 with 30 icons gives 13..29.
      int idxFrom = Mathf.Max (0, startVisibleIconIdx - (dir <= 0 ? startOffset : endOffset));
      int idxTo   = Mathf.Min (iconCtrls.Length - 1, endVisibleIconIdx + (dir >= 0 ? startOffset : endOffset));
      iconsLazyTimer++;
      // True every iconsLazyDelay-th call. With the default delay of 1 that is every call.
      bool frameLimit = (iconsLazyTimer % iconsLazyDelay == 0);

      // Any not-yet-started icon inside the window lets this call load.
      for (int i = idxFrom; i <= idxTo; i++) {
        if (!iconCtrls[i].loadingStarted) {
          isStartUnloadAllowed = true;
          break;
        }
      }

      // At least two icons are requested per call. Unloading is capped at minAmount / 2 per call,
      // so one by default.
      minAmount = Mathf.Max (2, minAmount);
      int curLoadCnt = 0;
      int curUnlCnt  = 0;

      int unldLow  = 0;
      int unldHigh = iconsCount;

      // With unloading off, the whole array counts as the window, so any icon may be loaded and
      // none is removed.
      if (unloadIcons) {

        unldLow  = idxFrom;
        unldHigh = Math.Min (iconsCount, idxTo + 1);

        // When dir > 0 the scan runs up from index 0, otherwise down from the last index. Only
        // icons outside the window that have started loading and are not updating lose their
        // texture. Forced calls do not stop at the cap.
        int direction = dir > 0 ? 0 : iconsCount - 1;
        for (int i = direction; dir > 0 ? i < iconsCount : i >= 0; i += dir > 0 ? 1 : -1) {
          if (i < unldLow || i >= unldHigh) {
            if (iconCtrls[i].loadingStarted && !iconCtrls[i].updating) {
              iconCtrls[i].RemoveTexture();
              if (++curUnlCnt >= minAmount / 2 && !force) {
                break;
              }
            }
          }
        }
      }

      if (isStartUnloadAllowed || !scrolling && frameLimit || minAmount > 0 || force) {

        // When not scrolling, visDir -1 and incrDir +1 load outward around the centre: c, c+1,
        // c-1, c+2 and so on. When scrolling, both walkers step by 2 in the scroll direction.
        bool isOneWay  = dir == 0 || !scrolling;
        int visDir  = isOneWay ? -1 : dir < 0 ? -2 :  2; // approximate visible icon search dir
        int incrDir = isOneWay ?  1 : visDir; // icons loop forward (in both directions)

        // Example: visible 10..17 gives centre 13, with the second walker starting at 14.
        int centerIdx = startVisibleIconIdx + (endVisibleIconIdx - startVisibleIconIdx) / 2;
        int up = centerIdx + 1;
        int dn = centerIdx;
        int cnt = 0;

        // Bounded to iconsCount + 2 rounds, so the loop ends even when nothing in the window can
        // be loaded.
        while (cnt < iconsCount + 2) {
          if (dir != 0) {
            // While scrolling, a centre walker that leaves the window restarts at the original
            // centre and reverses at half step: -2 becomes 1, 2 becomes -1. A second exit gives
            // step 0 by integer division and parks it there, while the other walker goes on.
            if (centerIdx < unldLow || centerIdx >= unldHigh) {
              centerIdx = dn;
              visDir = -visDir / 2;
            }
          }
          if (centerIdx >= unldLow && centerIdx < unldHigh && !iconCtrls[centerIdx].loadingStarted) {
            iconCtrls [centerIdx].SetPrefab ();
            iconCtrls [centerIdx].TryToRenderLessonIcon ();
            if (++curLoadCnt >= minAmount) {
              break;
            }
          }
          if (up >= unldLow && up < unldHigh && !iconCtrls[up].loadingStarted) {
            iconCtrls [up].SetPrefab ();
            iconCtrls [up].TryToRenderLessonIcon ();
            if (++curLoadCnt >= minAmount) {
              break;
            }
          }
          ++cnt;
          centerIdx += visDir;
          up += incrDir;
        }
        // A net count: loads minus unloads in this call.
        iconsLazyLoadedCnt += curLoadCnt - curUnlCnt;

        // Logged only with unloading off, since otherwise the done flag keeps being cleared while
        // scrolling.
        if (curLoadCnt == 0 && !iconsLazyLoaderDone && !unloadIcons) {
          Dbg.Log("All " + iconsLazyLoadedCnt.ToString() + " icons lazy-loaded in "+iconsLazyTimer+" frames & "+Mathf.Round((Time.realtimeSinceStartup - iconsLazyLoaderStarted) * 1000)+"ms", Color.yellow);
        }

        // Done only after a call that neither loaded nor unloaded anything. Update keeps calling
        // until then, and again on every scrolling frame while unloading is on.
        iconsLazyLoaderDone = (curLoadCnt == 0 && curUnlCnt == 0);
      }
    }

    void ButtonCollider () {
      RaycastHit hit;
      if (Input.GetMouseButtonDown (0) && Physics.Raycast (Camera.main.ScreenPointToRay (InputS.mousePosition), out hit, CyvibexController.RayDistance)) {
        // A tap on any collider other than the star score closes its language panel.
        if (hit.collider.name != "star_score") {
          StarScorePanel.Instance.SwitchScoreLangPanel (true, true);
        }
      }

      // Icon clicks are blocked while scrolling. Pause is switched only on transitions.
      if (scrolling) {
        if (!isPaused) {
          SetButtonsPause (true);
        }
        return;
      } else {
        if (isPaused)
          SetButtonsPause (false);
      }

      for (int i = 0; iconCtrls != null && i < iconCtrls.Length; i++) {
        iconCtrls [i].UpdateClickIcon ();
      }
    }

    void OnDestroy () {
      StoreScrollerPosition ();
    }

    void PositionElements () {
			btmbarObj.transform.localPosition = new Vector3 (0, -CyvibexController.ScreenHeight / 2f + btmbarHightBase - CyvibexController.padding / 6, btmbarObj.transform.localPosition.z);

      var sBtn = GetBottomBarButton(CyvibexController.ButtonTypes.Settings);
      if (null == sBtn) {
        Debug.LogWarning("Settings button script not found.");
        return;
      }
      CyvibexController.ButtonColors color = Settings.DeveloperMode ? CyvibexController.ButtonColors.Teal : CyvibexController.ButtonColors.Dark;
      sBtn.FadeButtonColor (color, 0.5f);
    }

    bool InitLessonsAndIcons (string json, bool forceLessonRefresh = false, JSONNode jsonObj = null) {
      bool isNeedNotify = false;
      if (!String.IsNullOrEmpty (json)) {
        ProfileStartBlock("initLessJson");
        var isLessonsContentEmpty = Lesson.Count == 0;
        isNeedNotify = Lesson.InitializeLessonsFromJson (json,forceLessonRefresh,jsonObj);
        // Platform is told Unity is loaded only on the first successful load, when no lessons
        // existed before.
        if(isLessonsContentEmpty) {
          PlatformAPIs.OnUnityLoaded ();
        }
        ProfileEndBlock();

        if (isNeedNotify && Lesson.Count != 0) {

          ButtonS_UI sB = GetBottomBarButton(CyvibexController.ButtonTypes.Shop);
          if (sB != null) {
            sB.EnableButtonUI (Lesson.IsSystemSceneDownloaded (CyvibexController.SystemLesson.MusicScene) &&
              (Lesson.IsSystemSceneDownloaded (CyvibexController.SystemLesson.StoryScene) || !Lesson.IsSystemSceneExist (CyvibexController.SystemLesson.StoryScene)));
          }
          CreateIcons ();
        } else {
          // Lessons reported but none created after a forced refresh sends the user to Settings to
          // pick another language.
          if (forceLessonRefresh & isNeedNotify) {
            Debug.LogWarning ("No lessons created, Lesson.Count = " + Lesson.Count);
            MessageBox.Show("No lessons are available in this language, please choose another one", "", 0, "", false);
            CyvibexController.LoadSettings ();
          } else if (!isNeedNotify && Settings.DeveloperMode && !Settings.AutoTest) {
            Consolation.Console.ShowConsole ();
          }
          CyvibexController.HideLoadingIndicator ();
        }

      }
      return isNeedNotify;
    }

    void OnClickBtnFindLesson(string id) {
      var tscene = CyvibexController.LoadTextScene("LessonsListScene",
          Localization.Translate("LessonsListScene"), lessonsTitles, 22, 60f);
      tscene.SubscribeOnTextItemClick((int itemId) => {
        Dbg.Log("Click id = " + itemId.ToString(), Color.green);
        AnimHelperScrollTo(itemId, true);
        // The previously highlighted icon gets its original frame colour back before a new one is
        // highlighted.
        if (selectedIconIdx > -1) {
          iconCtrls [selectedIconIdx].IconFrameColor = selectedIconColorDef;
        }
        selectedIconColorDef = iconCtrls [itemId].IconFrameColor;
        iconCtrls[itemId].IconFrameColor = ColorUtils.HexToColor("#F7F722");
        selectedIconIdx = itemId;
        tscene.ReturnToPreviousScene(0.2f);
      });
    }

    int GetIconIdxByLess (int lessonNum) {
      int lessonIdx = -1;
      // Returns the first icon showing that lesson, or -1.
      for (int i = 0; i < iconCtrls.Length; i++) {
        if (iconCtrls[i].Lesson.number == lessonNum) {
          lessonIdx = i;
          break;
        }
      }
      return lessonIdx;
    }

    public void ScrollToLessonIconByLessId (int lessonNum, bool isAnimated = true) {
      StartCoroutine(ScrollToLessonIconByLessIdIe(lessonNum, isAnimated));
    }

    IEnumerator ScrollToLessonIconByLessIdIe (int lessonNum, bool isAnimated) {
      // An animated scroll waits one frame so just-created icons have their positions.
      if (isAnimated) yield return null;
      int iconIdx = GetIconIdxByLess(lessonNum);
      if (iconIdx > -1) {
        // Forced, so the target replaces any stored offset.
        UpdateOrRestoreScrollerPosition(iconCtrls[iconIdx].transform.localPosition.y, isAnimated, false, true);
        if (isAnimated) {
          IconsLazyLoaderUpdate(14);
        }
      }
    }

    void CreateAnIcon(Transform parentTrf, Lesson lesson, int visualIdx, bool isNewGroup, string currentTag = "", bool showTitle = false, bool showLabels = true, bool longLabels = false) {
      float offset = LessonIconController.IconMargin;
      iconShiftPosY = -iconSize * 0.5f - offset;
      int cols = LessonIconController.IconsColumnCount;
      // Icons fill a grid row by row. colShift pushes each new group to column 0. Example: 3
      // columns and visualIdx 7 give column 1, row 2. As the first icon of a group, colShift grows
      // by 2, so 9 gives column 0, row 3.
      int colIdx1 = (visualIdx + colShift) % cols;
      int rowIdx  = (visualIdx + colShift) / cols;
      int colIdx;
      if (visualIdx == 0) {
        // The first icon of each rebuild clears the list titles and adds the optional "open
        // lessons list" button above the grid.
        lessonsTitles.Clear();
        if (AppConfig.EnableLessonsListBtn) {
          Vector3 pos = new Vector3(0, 0 - 2*CyvibexController.padding - btnSize.y / 2, -2);
          var btnFind = ButtonS_UI.CreateButtonS(parentTrf, pos, CyvibexController.ButtonTypes.NoIcon, btnSize, CyvibexController.ButtonColors.Gray, Localization.Translate("OpenLessonsList"));
          btnFind.name = "btnOpenLessonsList";
          if (btnFind.shadow != null) {
            UnityEngine.Object.Destroy (btnFind.shadow);
          }
          btnFind.GetComponent<tk2dSlicedSprite> ().color = new Color (0, 0, 0, 0.2f);
          btnFind.GetComponent<tk2dSlicedSprite> ().SetSprite ("circleR40");
          btnFind.SubscribeOnButtonClick(OnClickBtnFindLesson);
        }
      }
      if (isNewGroup) {
        if (colIdx1 != 0) {
          colShift += cols - colIdx1;
          colIdx1 = (visualIdx + colShift) % cols;
          rowIdx  = (visualIdx + colShift) / cols;
        }
        groupIdx++;
        // The row parity is recorded at each group start so the adventure layout below always
        // begins a group's first row left to right.
        isRev = rowIdx % 2 == 0;
      }
      if (!AppConfig.isAdvetureMode) {
        colIdx = colIdx1;
      } else {
        // In adventure mode, rows alternate direction within a group, giving a zig-zag path.
        // Otherwise every row runs left to right.
        colIdx = (isRev ? rowIdx % 2 == 0 : rowIdx % 2 != 0) ? colIdx1 : cols - 1 - colIdx1;
      }
      // Example: margin 10, iconSize 100, screen width 640 give x = -260 for column 0 and -150 for
      // column 1.
      float curPosX = offset + colIdx * (iconSize + offset) + iconSize * 0.5f - CyvibexController.ScreenWidth / 2;
      float groupShiftY = gropAreaPadding + groupTitleHeight;
      // The row pitch is 1.2 icon sizes, or 1.35 in adventure mode. Each group seen so far adds
      // groupShiftY to make room for its title.
      float posY = iconShiftPosY - rowIdx * (iconSize * (AppConfig.isAdvetureMode ? 1.35f : 1.2f));
      posY -= AppConfig.EnableLessonsListBtn ? (btnSize.y + CyvibexController.padding * 3) : -CyvibexController.padding;
      posY -= groupIdx * groupShiftY;
      if (rowIdx == 0) {
        posY += CyvibexController.padding * 0.1f;
      }

      bool isLastIdx = visualIdx >= iconCtrls.Length - 1;

      var tagPropPrev = new Lesson.TagProp();
      tagPropPrev.name = groupNamePrev;
      var tagProp = new Lesson.TagProp();
      tagProp.name = lesson.groupName;
      // The search stops at the current group's entry. The previous group's properties are picked
      // up only when its entry comes earlier in tagsProp; otherwise it keeps just its name.
      if (Lesson.tagsProp != null) {
        for (int i = 0; i < Lesson.tagsProp.Length; i++) {
          string gr = Lesson.tagsProp [i].name;
          if (!String.IsNullOrEmpty (gr) && gr == groupNamePrev) {
            tagPropPrev = Lesson.tagsProp [i];
          }
          if (!String.IsNullOrEmpty (gr) && gr == lesson.groupName) {
            tagProp = Lesson.tagsProp [i];
            break;
          }
        }
      }

      // A group's area is drawn only once it is closed: when the next group starts, or at the last
      // icon. A one-icon final group closes the previous area and then its own.
      if (isNewGroup || isLastIdx) {
        tagPropPrev.title = !String.IsNullOrEmpty (tagPropPrev.titleKey) ? Localization.Translate (tagPropPrev.titleKey) : !String.IsNullOrEmpty (tagPropPrev.title) ? tagPropPrev.title : tagPropPrev.name;
        tagPropPrev.subtitle = !String.IsNullOrEmpty (tagPropPrev.subtitleKey) ? Localization.Translate (tagPropPrev.subtitleKey) : String.Empty;
        // A translation that returns its key unchanged counts as missing, and the subtitle is
        // cleared.
        if (!String.IsNullOrEmpty (tagPropPrev.subtitleKey) && tagPropPrev.subtitle == tagPropPrev.subtitleKey) {
          tagPropPrev.subtitle = tagPropPrev.subtitle = String.Empty;
        }
        if (isNewGroup && isLastIdx) {
          CreateGroupArea (parentTrf, lesson, posY, groupShiftY, false, tagPropPrev);
          CreateGroupArea (parentTrf, lesson, posY, groupShiftY, true, tagPropPrev);
        } else {
          CreateGroupArea (parentTrf, lesson, posY, groupShiftY, isLastIdx, tagPropPrev);
        }
      }

      Vector3 curPos = new Vector3(curPosX, posY, -3f);
      LessonIconController lIconCtrl = LessonIconController.CreateInstance(parentTrf, lesson, visualIdx, curPos, !CyvibexController.disableIconLazyLoad, false, showTitle, showLabels, longLabels);

      // More icons than slots can happen when a lesson sits in several tags. The extra icon is
      // still created but is neither stored nor listed.
      if (visualIdx < iconCtrls.Length) {
        lIconCtrl.currentTag = currentTag;
        iconCtrls [visualIdx] = lIconCtrl;
        iconCtrls[visualIdx].visualIdx = visualIdx;

        // Only published lessons, or any lesson in developer mode, go into the lessons list.
        if (lesson.published || Settings.DeveloperMode) {
          string tagPropTitle = !String.IsNullOrEmpty (tagProp.titleKey) ? Localization.Translate (tagProp.titleKey) : !String.IsNullOrEmpty (tagProp.title) ? tagProp.title : tagProp.name;
          tagProp.title = tagPropTitle;
          string grName = tagPropTitle;
          string tagPropSubtitle = !String.IsNullOrEmpty (tagProp.subtitleKey) ? Localization.Translate (tagProp.subtitleKey) : String.Empty;
          tagProp.subtitle = tagPropSubtitle;
          string groupSubtitle = tagPropSubtitle;
          if (!String.IsNullOrEmpty (tagProp.subtitleKey) && groupSubtitle == tagProp.subtitleKey) {
            groupSubtitle = tagProp.subtitle = String.Empty;
          }
          LessonInfo li = new LessonInfo();
          li.title = lesson.title;
          // Example: course "A" and lesson "3" give "A" + hyphen + "3". An empty lesson part gives
          // just the course.
          li.btLabel = lesson.btCourse + ((String.IsNullOrEmpty (lesson.btLesson)) ? "" : TextUtils.hyphen + lesson.btLesson);
          li.idx = visualIdx;
          li.bibleRefs = String.Empty;
          // Bible references are joined with "; ", with no trailing separator.
          if (lesson.bibleRefs != null && lesson.bibleRefs.Length > 0) {
            for (int i = 0; i < lesson.bibleRefs.Length - 1; i++) {
              li.bibleRefs += lesson.bibleRefs [i] + "; ";
            }
            li.bibleRefs += lesson.bibleRefs [lesson.bibleRefs.Length - 1];
          }
          li.groupTitle = grName;
          li.groupTitle += String.IsNullOrEmpty (groupSubtitle) ? "" : " " + TextUtils.dashEn + " " + groupSubtitle;
          lessonsTitles.Add (li);
        }
      } else {
        Debug.LogWarning ("Visual index is out of `iconCtrls` bounds, this is because some lesson has two or more tags.");
      }

    }

    void SetGroupAreasBg() {
      downlGrCountSt = 0;
      // tslist holds entries of the form "fileName,timestamp;". A changed or missing entry marks
      // the texture as new and forces a fresh fetch.
      var tslist = Storage.ReadString("/lessons/lesson_tags/tslist.csv");
      bool isWasNew = false;
      foreach (var kvp in groupAreaTrfs) {
        Lesson.TagProp groupProp = kvp.Value;
        Transform groupTrf = kvp.Key;
        SunSprite bgrSpr = groupTrf.GetComponent<SunSprite>();
        downlGrCountSt++;
        if (!String.IsNullOrEmpty(groupProp.bgTexUrl)) {
          // Text after the last '?' is taken as a timestamp. Example: "x/bg.png?123" gives url
          // "x/bg.png", timestamp "123", and a tslist entry "bg.png,123;".
          int idx = groupProp.bgTexUrl.LastIndexOf("?");
          string url = idx > 0 ? groupProp.bgTexUrl.Substring(0, idx) : groupProp.bgTexUrl;
          string timestamp = idx > 0 ? groupProp.bgTexUrl.Substring(groupProp.bgTexUrl.LastIndexOf("?") + 1) : String.Empty;
          bool exist = Storage.FileExists(url);
          string fileName = Path.GetFileName(url);
          bool add = false;
          if (exist) {
            int fileIdx = -1;
            if (String.IsNullOrEmpty(tslist)) {
              add = true;
            } else {
              fileIdx = tslist.IndexOf(fileName);
            }
            if (fileIdx > -1) {
              int startIdx = tslist.IndexOf(',', fileIdx);
              int length = tslist.IndexOf(';', startIdx) - startIdx - 1;
              string tsInFile = tslist.Substring(startIdx + 1, length);
              if (timestamp != tsInFile) {
                tslist = tslist.Replace(fileName + "," + tsInFile, fileName + "," + timestamp);
                isWasNew = true;
              }
            } else {
              add = true;
            }
          } else {
            add = true;
          }
          if (add) {
            tslist += fileName + "," + timestamp + ";";
            isWasNew = true;
          }
          ulong ts;
          // A missing or unparsable timestamp leaves ts at 0.
          UInt64.TryParse(timestamp, out ts);
          Storage.GetTexture(url, tex => {
            // The callback can arrive after this scene is destroyed. Unity's null check on this
            // catches that.
            if (this == null) return;
            bgrSpr.Color = Color.white;
            bgrSpr.SetTilingTexture(tex, groupProp.bgTexTiling); // with tiling
            downlGrCount++;
            // The updated list is written once the callback count reaches the group count.
            if (isWasNew && downlGrCount == downlGrCountSt) {
              Storage.WriteString("/lessons/lesson_tags/tslist.csv", tslist);
            }
          }, isWasNew, false, ts);
        } else if (AppConfig.flavor == AppConfig.Flavor.SG) {
          // normal texture
          if (groupProp.name.Contains("Christmas")) {
            Texture2D tex = Storage.GetTextureFromPath("Textures/regularTextures_Christmas_1");
            bgrSpr.SetTilingTexture(tex, 10); // with tiling
          } else {
            Texture2D tex = Storage.GetTextureFromPath("Textures/regularTextures_StarAndDiamond");
             bgrSpr.SetTilingTexture(tex, 5.5f); // with tiling
          }
        }
      }
    }

    void CreateGroupArea (Transform parentTrf, Lesson lesson, float posY, float groupShiftY, bool isLastIdx, Lesson.TagProp groupProp) {
      float top = posY + iconSize * 0.5f + groupShiftY;
      float bot = posY - iconSize * 0.5f - groupShiftY;
      // Bumping the index for the last area gives it its own index and default colour.
      if (isLastIdx) {
        groupIdx++;
      }

      // groupObjTopPosPrev starts at ScreenHeight as a "no group yet" marker, so the first call
      // draws nothing. Later calls draw the previous group's area, from its top down to this
      // group's top, or to this group's bottom when it is the last.
      if (groupObjTopPosPrev < CyvibexController.ScreenHeight) {
        // Example: previous top -200 and current top -900 give height 700, centred at -550.
        float height = groupObjTopPosPrev - (isLastIdx ? bot : top);
        // Without a configured colour, areas alternate 10% green and 10% red by group index.
        Color curColor = !String.IsNullOrEmpty(groupProp.bgColorHex) ? ColorUtils.HexToColor(groupProp.bgColorHex) : groupIdx % 2 == 0 ? new Color(0, 1, 0, 0.1f) : new Color(1, 0, 0, 0.1f);
        var prevAreaPref = SunSprite.CreateSpriteFromTexture("GroupIdx = " + (groupIdx - 1), parentTrf, new Vector2(CyvibexController.ScreenWidth + CyvibexController.padding, height + 1), groupBgrTex);
        prevAreaPref.Color = curColor;
        float areaPosY = groupObjTopPosPrev - height / 2;
        prevAreaPref.transform.localPosition = new Vector3(0, areaPosY, 1);
        groupAreaTrfs[prevAreaPref.transform] = groupProp;
        // groupIdx 2 means the first area is being drawn, so a full-screen strip is added above
        // it. The last area gets one below as well, so overscroll shows group colour.
        if (groupIdx == 2 || isLastIdx) {
          if (isLastIdx && groupIdx == 2) {
            AddExtensionArea(parentTrf, false, bot, curColor);
          }
          AddExtensionArea(parentTrf, isLastIdx, bot, curColor);
        }
        var prevGroupTitle = CreateGroupTitle (prevAreaPref.transform, groupProp.title, groupProp.subtitle, 40);
        prevGroupTitle.transform.localPosition = new Vector3(0, height / 2 - groupTitleHeight * 0.55f, -1);
      }

      groupObjTopPosPrev = top;
      groupNamePrev = lesson.groupName;
    }

    void AddExtensionArea(Transform parentTrf, bool isBottom, float groupObjBottomPos, Color color) {
      float height = CyvibexController.ScreenHeight;
      var extensionAreaPref = SunSprite.CreateSpriteFromTexture("TopExtension = " + (groupIdx - 1), parentTrf, new Vector2(CyvibexController.ScreenWidth + CyvibexController.padding, height + 1), groupBgrTex);
      extensionAreaPref.Color = color;
      // Strips overlap the adjoining area by 0.5 units above and 1 unit below.
      float areaPosY = isBottom ? groupObjBottomPos - height / 2 + 1 : groupObjTopPosPrev + height / 2 + 0.5f;
      extensionAreaPref.transform.localPosition = new Vector3(0, areaPosY, -1);
    }

    GameObject CreateGroupTitle (Transform pTrfm, string title, string subTitle, int fontSize) {
      var gr = new GameObject ("GroupName");
      gr.transform.SetParent (pTrfm);
      ISunText textMid = UTextCreate.CreateUiTextGO(gr, "title", true);
      ISunText subTitleText = UTextCreate.CreateUiTextGO(gr, "subTitle", true);
      textMid.TextContainerSize = new Vector2 (CyvibexController.ScreenWidth * 0.9f, 60f);
      textMid.transf.localPosition = new Vector3(0, textMid.TextContainerSize.y * 0.3f, -1);
      textMid.verticalOverflow = subTitleText.verticalOverflow = VerticalWrapMode.Overflow;
      textMid.horizontalOverflow = subTitleText.horizontalOverflow = HorizontalWrapMode.Wrap;
      textMid.alignment = TextAnchor.LowerCenter;
      textMid.FontSize (fontSize, 10f);
      fontSize = (int) textMid.fontSize;
      textMid.color = subTitleText.color = ColorUtils.cyvibexColors [CyvibexController.CyvibexColors.White];
      textMid.text = title;
      subTitleText.TextContainerSize = new Vector2 (CyvibexController.ScreenWidth * 0.9f, 40f);
      subTitleText.Pivot = new Vector2(0.5f, 1);
      subTitleText.alignment =TextAnchor.UpperCenter;
      subTitleText.FontSize ((int)(0.55f*fontSize), 10f);
      subTitleText.text = subTitle;
      subTitleText.transf.localPosition = new Vector3(0, textMid.transf.localPosition.y - (textMid.TextContainerSize.y / 2) * 0.9f + (subTitleText.TextContainerSize.y * 0.1f), -1);
      return gr;
    }

    void UpdateTotalScore () {
      int score = Scores.TotalScores;
      if (score >= 0) {
        if (StarScorePanel.Instance != null) {
          StarScorePanel.Instance.SetScoreText (score);
        } else {
          Debug.Log ("scoreFrame null");
        }
      }
      int scoreAdd = Scores.TotalAdditionalScores;
      if (scoreAdd >= 0) {
        if (DiamondScorePanel.Instance != null) {
          DiamondScorePanel.Instance.SetScoreText (scoreAdd);
        } else {
          Debug.Log ("scoreFrame null");
        }
      }
    }

    void RecreateIcons (bool isLevelChange = false) {
      // Recreate and init icons
      selectedIconIdx = -1;
      ProfileStartBlock("initLessScore");
      Scores.InitLessonsScores (false);
      ProfileEndBlock();
      if (scrollerViewArea != null) {
        // Reparenting under a temporary object takes the old area out of this scene's hierarchy at
        // once. Destroy only takes effect at the end of the frame.
        var forDestroy = new GameObject("forDestroy");
        scrollerViewArea.transform.SetParent(forDestroy.transform);
        UnityEngine.Object.Destroy(forDestroy);
        scrollerViewArea = null;
      }
      int count = Lesson.VisibleWithAllTagsCount;

      if (scrollerViewArea == null) {
        scrollerViewArea = new GameObject ("ScrollerViewArea");
        var trfArea = scrollerViewArea.AddComponent<RectTransform>();
        Vector2 sizeV = new Vector2(CyvibexController.ScreenWidth, CyvibexController.ScreenHeightUnSafe - (topbarHeight + botbarHeight));
        viewHeight = sizeV.y;
        trfArea.sizeDelta = sizeV;
        trfArea.pivot = new Vector2 (0.5f, 1f);
        scrollerViewArea.transform.SetParent (transform);
        scrollerViewArea.transform.localPosition = new Vector3 (0, sizeV.y / 2 - CyvibexController.objectsPosYoffset, -1f);
        scrollerViewArea.transform.SetAsFirstSibling ();

        // Sized by visible lessons counted once per tag, since a lesson in several tags gets
        // several icons.
        iconCtrls = new LessonIconController[count];
        IconsLazyLoaderInit ();

        int lessonsCountBeforeUpdate = Lesson.PublishedLessonsForLanguageCount();
        int k = 0;
        activeIconsCount = Lesson.PublishedCount;
        groupNamePrev = "";
        colShift = 0;
        groupObjTopPosPrev = CyvibexController.ScreenHeight;
        groupIdx = 0;
        var iTags = Lesson.GetSortedTagsProp ();
        groupAreaTrfs.Clear ();
        bool hasTags = iTags != null;
        visIdxLast = -1;
        bool isNewGroup = false;
        bool anyBTLessonDefined = false; // by course or lesson BT-labels
        ProfileStartBlock("createIcons");
        // Without tags all icons form one implicit group, and isNewGroup stays false.
        if (!hasTags) {
          for (int i = 0; i < Lesson.Count; i++) {
            Lesson lesson = Lesson.GetLessonByIndex (i);
            if (lesson != null) {
              // On the first run, with no lessons published before, no lesson is flagged as newly
              // published.
              if (lessonsCountBeforeUpdate == 0 && lesson.published) {
                lesson.IsNewlyPublished = false;
              }
              if (lesson.IsVisibleAlways) {
                CreateAnIcon(scrollerViewArea.transform, lesson, k, isNewGroup, "", false, _showLessonIconLabel, _longLessonIconLabel);
                k++;
                if (!String.IsNullOrEmpty (lesson.btCourse)) {
                  anyBTLessonDefined = true;
                }
              }
            }
          }
        } else {
          for (int i = 0; i < iTags.Length; i++) {
            if (iTags [i].lessonIds != null) {
              isNewGroup = true;
              string val = iTags [i].name;
              var containedLes = new List<int> ();
              var pos = new List<Vector3>();
              foreach (var j in iTags [i].lessonIds) {
                Lesson l = Lesson.GetLessonByNumber (j);
                if (l != null) {
                  if (lessonsCountBeforeUpdate == 0 && l.published) {
                    l.IsNewlyPublished = false;
                  }
                  if (l.IsVisibleAlways) {
                    // A lesson in several tags ends up with the name of the last tag laid out.
                    if (String.IsNullOrEmpty (l.groupName) || l.groupName != val) {
                      l.groupName = val;
                    }
                    CreateAnIcon (scrollerViewArea.transform, l, k, isNewGroup, val, true, _showLessonIconLabel, _longLessonIconLabel);
                    isNewGroup = false;
                    var curPos = iconCtrls [k].transform.localPosition;
                    curPos.z = 0;
                    pos.Add(curPos);
                    // new colors for group
                    iconCtrls [k].tagNamePrev = k > 0 ? iconCtrls [k - 1].tagName : string.Empty;
                    iconCtrls [k].tagName = val;
                    iconCtrls [k].isDonePrev = k > 0 ? iconCtrls [k - 1].isDone : false;
                    iconCtrls [k].isDone = Scores.currLangScores.GetLessonScoresAndIsDoneForCurrLevel(l.number).isDone;
                    k++;
                    containedLes.Add (l.index);
                    if (!String.IsNullOrEmpty (l.btCourse)) {
                      anyBTLessonDefined = true;
                    }
                  }
                }
              }
          if (AppConfig.isAdvetureMode && pos.Count > 0) {
              GameObject pLine = new GameObject ("PathLine_" + val);
                pLine.transform.SetParent (scrollerViewArea.transform);
                pLine.transform.localPosition = Vector3.zero;
                lineRenderer = DrawingUtils.DrawLine (pLine,
                  pos,
                  ColorUtils.HexToColor ("2da0dc"), CyvibexController.padding * 2, -1);
              }
            }
          }
        }
        ProfileEndAndStartBlock("preloadVisibleIcons");

        PlayerPrefs.SetInt ("HaveBTLesson", anyBTLessonDefined ? 1 : 0);

        Lesson.SavePreviouslyPublishedList ();

        Dbg.Log ("================ Icons created count: " + k, Color.green);
        scrollingHelper = scrollerViewArea.AddComponent<ScrollingHelper>();
        scroller = scrollingHelper.SetScrollController(CyvibexController.DirectionMode.Vertical, sizeV, false, true,
          iconSize * (AppConfig.EnableHomeSceneBorder ? 0.5f : 0.2f));
        contentHeight = scroller.contentHeight;

        if (AppConfig.isAdvetureMode && lessonNumberLast == 0) {
          lessonNumberLast = Settings.LessonNumberLast;
        }
        // lessonNumberLast is used once. It is scrolled to, saved in adventure mode, copied to
        // lessonNumberLast1 and cleared.
        if (lessonNumberLast > 0) {
          ScrollToLessonIconByLessId (lessonNumberLast, false);
          if (AppConfig.isAdvetureMode && lessonNumberLast != 0) {
            Settings.LessonNumberLast = lessonNumberLast;
          }
          lessonNumberLast1 = lessonNumberLast;
          lessonNumberLast = 0;
        }
        if (AppConfig.isAdvetureMode){
          int iconIdx = lessonNumberLast1 > 0 ? GetIconIdxByLess(lessonNumberLast1) : 0;
          // An unknown lesson or index falls back to the first icon.
          if (iconIdx < 0 || iconIdx >= iconCtrls.Length) iconIdx = 0;

          if (AppConfig.isAvatarsScene) {
            string path = "Avatars/" + Settings.Avatar + "_spine/skeleton";

            avatarObj = new GameObject("avatarObj");
            avatarObj.transform.SetParent (scrollingHelper.ContentObject.transform);
            avatarObj.transform.localPosition = Vector3.zero;
            SpineTask.CreateSkeletonObjFromLocal(path, avatarObj, 0.07f, 0,"", delegate(Bounds bound) {
              // default(Vector3) stands for "no neighbour" in these checks.
              Vector3 posPrev = iconIdx <= 0 ? default(Vector3) : iconCtrls[iconIdx - 1].transform.localPosition;
              Vector3 posNext = iconIdx >= iconCtrls.Length - 1 ? default(Vector3) : iconCtrls[iconIdx + 1].transform.localPosition;
              Vector3 iconPos = iconCtrls[iconIdx].transform.localPosition;
              Vector3 localScale = Vector3.one;
              iconPos.z = -5;
              bool isPrevRightSide = posPrev != default(Vector3) && (posPrev.x - iconPos.x > CyvibexController.padding);
              bool isPrevLeftSide = posPrev != default(Vector3) && (iconPos.x - posPrev.x > CyvibexController.padding);
              bool isPrevActiveIcon = posPrev != default(Vector3) && (posPrev.y - iconPos.y > CyvibexController.padding);
              bool isNextRightSide = posNext != default(Vector3) && (iconPos.x - posNext.x > CyvibexController.padding);
              bool isNextLeftSide = posNext != default(Vector3) && (posNext.x - iconPos.x > CyvibexController.padding);
              bool isNextActiveIcon = posNext != default(Vector3) && (iconPos.y - posNext.y > CyvibexController.padding);
              // +1 or -1 mirrors the avatar based on which side the previous and next icons lie.
              localScale.x = (isPrevLeftSide || (isPrevRightSide && !isNextLeftSide)) || (isPrevActiveIcon && isNextRightSide) ? 1 : -1;

              iconPos.x += LessonIconController.LessonIconSize * 0.4f;
              iconPos.y -= LessonIconController.LessonIconSize * 0.3f;

              avatarObj.transform.localPosition = iconPos;
              avatarObj.transform.localScale = localScale;
              // When the current lesson is finished and the next one is unstarted, the avatar
              // walks to the next icon while wobbling. lessonNumberLast1 then points at that
              // lesson.
              if (iconIdx < iconCtrls.Length - 1 && iconCtrls[iconIdx].Lesson.LessonProgress() >= 100 && iconCtrls[iconIdx + 1].Lesson.LessonProgress() == 0) {
                Tweener tweenRot = null;
                if (isNextLeftSide || isNextRightSide || isNextActiveIcon) {
                  tweenRot = avatarObj.transform.DOLocalRotate(new Vector3(0, 0, 10), 0.3f, RotateMode.Fast).SetEase(Ease.InOutQuad).SetLoops (-1, LoopType.Yoyo);
                }
                Transform nextIconTrf = iconCtrls[iconIdx + 1].transform;

                if (isNextLeftSide) {
                  avatarObj.transform.DOLocalMoveX(nextIconTrf.localPosition.x + LessonIconController.LessonIconSize * 0.4f, 1.5f, true).SetEase(Ease.InSine).OnComplete(()=>{
                    tweenRot.Kill ();
                    avatarObj.transform.rotation = Quaternion.identity;
                  });
                } else if (isNextRightSide) {
                  if (isNextActiveIcon) {
                    Vector3 pos = nextIconTrf.localPosition;
                    pos.x += LessonIconController.LessonIconSize * 0.3f;
                    pos.y -= LessonIconController.LessonIconSize * 0.4f;
                    avatarObj.transform.DOLocalMove(pos, 1.5f, true).SetEase(Ease.InSine).OnComplete(()=>{
                      tweenRot.Kill ();
                      avatarObj.transform.rotation = Quaternion.identity;
                    });
                  } else {
                    avatarObj.transform.DOLocalMoveX(nextIconTrf.localPosition.x + LessonIconController.LessonIconSize * 0.4f, 1.5f, true).SetEase(Ease.InSine).OnComplete(()=>{
                      tweenRot.Kill ();
                      avatarObj.transform.rotation = Quaternion.identity;
                    });
                  }
                } else if (isNextActiveIcon) {
                  avatarObj.transform.DOLocalMoveY(nextIconTrf.localPosition.y - LessonIconController.LessonIconSize * 0.3f, 1.5f, true).SetEase(Ease.InSine).OnComplete(()=>{
                    tweenRot.Kill ();
                    avatarObj.transform.rotation = Quaternion.identity;
                  });
                }

                lessonNumberLast1 = iconCtrls[iconIdx + 1].Lesson.number;
              }
            });
          }
        }
        IconsLazyLoaderUpdate(12);
        SetGroupAreasBg ();
        ProfileEndBlock();
      }
      ProfileStartBlock("UpdateTotalScore");
      UpdateTotalScore ();
      ProfileEndBlock();
      GC.Collect ();
      GC.WaitForPendingFinalizers ();
    }

    public static LessonIconController[] GetLessonIconControllers (Lesson l) {
      List<LessonIconController> lics = new List<LessonIconController> ();

      if (instance != null && instance.iconCtrls != null) {
        for (int i = 0; i < instance.iconCtrls.Length; i++) {
          // A lesson in several tags yields one controller per icon. Grouped lessons are left out.
          if (instance.iconCtrls [i] != null && instance.iconCtrls [i].Lesson != null && l.number == instance.iconCtrls [i].Lesson.number && l.language == instance.iconCtrls [i].Lesson.language && instance.iconCtrls[i].Lesson.groupedLessons == null) {
            lics.Add (instance.iconCtrls [i]);
          }
        }
      }

      return lics.ToArray ();
    }

    public static LessonIconController GetLessonIconController (Lesson l) {
      LessonIconController lic = null;

      if (instance != null && instance.iconCtrls != null) {
        for (int i = 0; i < instance.iconCtrls.Length; i++) {
          // Returns the last match. Grouped lessons are included.
          if (instance.iconCtrls [i] != null && instance.iconCtrls [i].Lesson != null && l.number == instance.iconCtrls [i].Lesson.number && l.language == instance.iconCtrls [i].Lesson.language) {
            lic = instance.iconCtrls [i];
          }
        }
      }

      return lic;
    }

    void CreateIcons () {
      RecreateIcons ();
      isLoaded = true;
      isPaused = false;
      CyvibexController.HideLoadingIndicator ();
      // In web-load mode no lessons update is requested.
      if (Settings.LoadAllFromWeb) {
        if (!CommonUtils.IsWebPlatform()) {
          Debug.Log("Loading all assets from web for some testing purposes.");
        }
      } else {
        if (shouldTryToUpdateLessonsJson) {
          CyvibexController.mainScript.TryToUpdateLessonsJson ();
        }
        shouldTryToUpdateLessonsJson = true;
      }

      if (!IsHidden) {
        AnimHelperInit ();
      }
    }

    /// <summary>
    /// Any value below -7773 means "read the live scroller position". Without a scroller nothing is
    /// stored. The active icon count is saved with it so a changed lesson set can be detected on
    /// restore.
    /// </summary>
    void StoreScrollerPosition (float position = -7777f) { // store scroller position
      if (position < -7773f) {
        if (scroller != null) { // for last position in HomScene mantaining
          position = scroller.Position.y;
        } else {
          return;
        }
      }
      PlayerPrefs.SetInt ("icons_active", activeIconsCount);
      Settings.LessonIconScrollPosY = position;
    }

    float IconToScrollPosition (float iconPos) {
      // Turns an icon's local y into a scroll offset from the content top, clamped to
      // contentHeight - viewHeight. Example: iconShiftPosY -60, iconSize 100, groupTitleHeight 80
      // give a reference of -137. An icon at -1000 maps to 863, and with content 1500 and view 900
      // it is clamped to 600.
      iconPos = Mathf.Abs (iconPos - (iconShiftPosY + iconSize * 0.03f - groupTitleHeight));
      float endLimit = contentHeight - viewHeight;
      if (iconPos > endLimit) iconPos = endLimit;
      return iconPos;
    }

    void UpdateOrRestoreScrollerPosition (float posToScroll, bool animated = false, bool isLevelChange = false, bool force = false) {
      int iconsActiveCount = PlayerPrefs.GetInt ("icons_active");
      // The caller's position replaces the stored one when nothing is stored yet (negative), when
      // it is forced, or when the active icon count differs from the saved count outside a level
      // change. Otherwise the stored offset wins and posToScroll is discarded.
      if (Settings.LessonIconScrollPosY < 0 || ((!isLevelChange && !(iconsActiveCount == activeIconsCount)) || force)) { // store scroll position after load content of main field
        posToScroll = IconToScrollPosition(posToScroll);
        StoreScrollerPosition (posToScroll);
      }
      posToScroll = Settings.LessonIconScrollPosY;
      if (scroller != null && posToScroll >= 0) { // restore if scrolled
        var newPos = new Vector2 (0, posToScroll);

        if (animated) {
          scroller.AnimToPos(newPos, 0.5f, true, Ease.OutQuad);
        } else {
          scroller.Position = newPos;
        }
      }
    }

    void GetVisibleIconsIdxs (out int startIdx, out int endIdx) {
      startIdx = 0;
      endIdx = iconCtrls.Length - 1;
      // An exception leaves start and end at the values set so far, or at 0 and Length-1 if it
      // happens before the search sets anything.
      try {
        int visibleIconIdx = -1;
        float dir = 0;
        // Searches for any visible icon by halving steps from the middle. It relies on icon y
        // growing downward with the index. A negative dir means the probed icon is above the view,
        // so the search moves to higher indices; otherwise it moves lower. Once one is found, the
        // range grows outward, at most Length/2 icons each way.
        int curPos = 0, step = iconCtrls.Length / 2;
        curPos += step;
        for (int i = 0; i < iconCtrls.Length; i++) {
          if (AnimHelperIsIconVisible (curPos, out dir)) {
            visibleIconIdx = curPos;
            break;
          }
          step = Math.Max (1, step / 2);
          curPos = dir < 0 ? curPos + step : curPos - step;
          if (curPos < 0 || curPos >= iconCtrls.Length) break;
        }
        // When nothing is visible, start and end collapse to one index. IconsLazyLoaderUpdate
        // reads start == end as "query again".
        if (visibleIconIdx < 0) {
          if (dir < 0) {
            startIdx = endIdx; // not visible  (below visible area)
          } else {
            endIdx = startIdx; // not visible (above visible area)
          }
        } else {
          for (int i = 0; i < iconCtrls.Length/2; i++) {
            startIdx = curPos;
            if (curPos <= 0                               ) break;
            if (!AnimHelperIsIconVisible (--curPos)) break;
          }

          curPos = visibleIconIdx;
          for (int i = 0; i < iconCtrls.Length / 2; i++) {
            endIdx = curPos;
            if (curPos >= iconCtrls.Length - 1) break;
            if (!AnimHelperIsIconVisible (++curPos)        ) break;
          }
        }
      } catch (Exception) {}
    }

    bool AnimHelperIsIconVisible (int id) {
      float dir;
      return AnimHelperIsIconVisible(id, out dir);
    }

    bool AnimHelperIsIconVisible (int id, out float dir) {
      var scr = iconCtrls[id].ButtonScrt;
      float pos = scr != null ? scr.transform.localPosition.y : iconCtrls[id].transform.localPosition.y;
      // Converts the icon's local y, which is negative downward, into a distance below the first
      // row, so it can be compared with the scroll offset.
      pos = Mathf.Abs (pos - iconShiftPosY);
      float offsY = (scroller == null) ? Settings.LessonIconScrollPosY : scroller.Position.y;
      float curPos = pos - offsY + iconSize * 0.5f;

      // dir is the signed distance outside the view, in rows of 1.2 icon sizes, and 0 when inside.
      // With iconSize 100, viewHeight 800, distance from top 1500 and scroll offset 500: curPos =
      // 1500 - 500 + 50 = 1050, dir = 250 / 120 ≈ 2.08, and the icon is not visible.
      dir = curPos < 0 ? curPos : curPos > viewHeight ? curPos - viewHeight : 0;
      dir = dir / (iconSize * 1.2f);
      return !(curPos < 0 || curPos > viewHeight);
    }

    bool AnimHelperScrollTo (int id, bool isFast = false) {
      bool getScrolling = false;
      float pos = IconToScrollPosition (iconCtrls[id].transform.localPosition.y);
      if (Mathf.Abs (scroller.Position.y - pos) > iconSize * 0.5f) {
        scroller.AnimToPos (new Vector2 (0, pos), AnimHelperScrollTime * (isFast ? 0.1f : 1f), false, Ease.InExpo);
        getScrolling = true;
      }
      return getScrolling;
    }

    int suggestedLessonVisibleIdx () { // find next available lesson to start
      int idx = -1;
      int lesIdxToStart = Lesson.firstLessonIndex;
      // The configured first lesson is preferred when published, except in auto-test. Otherwise
      // the first published lesson not yet done is used.
      if (lesIdxToStart > 0 && !Settings.AutoTest) {
        for (int i = 0; i < iconCtrls.Length; i++) {
          Lesson lession = iconCtrls [i].Lesson;
          if (lession.Index == lesIdxToStart && lession.published) {
            idx = i;
            break;
          }
        }
      }
      if (idx == -1) {
        for (int i = 0; i < iconCtrls.Length; i++) {
          Lesson lesson = iconCtrls[i].Lesson;
          bool isDone = Scores.currLangScores.GetLessonScoresAndIsDoneForCurrLevel(lesson.number).isDone;
          // Auto-test drops finished lessons from its retry lists. It picks only published,
          // non-synthetic, downloaded lessons below the retry limit.
          if (Settings.AutoTest) {
            bool exists = AutoTest.notDoneLessonAutoTestList.Contains(lesson.number);
            if (exists && isDone) {
              AutoTest.notDoneLessonAutoTestList.Remove(lesson.number);
              if (AutoTest.tryCountListOfAutoTest.Contains(lesson.number)) {
                AutoTest.tryCountListOfAutoTest.Remove(lesson.number);
              }
              exists = false;
            }
            if (!isDone && lesson.published && !lesson.isSynthetic && lesson.WasDownloaded &&
                (!exists || (exists && (int)AutoTest.tryCountListOfAutoTest[lesson.number] < AutoTest.tryCount))) {
              idx = i;
              break;
            }
          
          } else {
            if (lesson.published && !isDone) {
              idx = i;
              break;
            }
          }
        }
      }
      return idx;
    }

    void RefreshLessonsIconsStatus () {
      if (iconCtrls == null) return;
      float start = Time.realtimeSinceStartup;
      for (int i = 0; i < iconCtrls.Length; i++) {
        iconCtrls[i].SetStatusForThisLesson(false, _showLessonIconLabel, _longLessonIconLabel);
      }
      Dbg.Log ("Lesson#  icon status setting duration: " + (Time.realtimeSinceStartup - start), Color.cyan);
      if (IsHidden) {
        AnimHelperInit ();
      }
    }

    int LessonVisibleIdxForAnimHelper () {
      int idx = -1;
      if (visIdxLast == -1) {
        visIdxLast = suggestedLessonVisibleIdx ();
      }
      // The suggestion is used once and recomputed next time. It is -1 when the lesson is not
      // downloaded.
      if (visIdxLast >= 0 && iconCtrls[visIdxLast] != null) {
        Lesson lesson = iconCtrls [visIdxLast].Lesson;
        if (lesson != null && lesson.WasDownloaded) {
          idx = visIdxLast;
        }
        visIdxLast = -1;
      }
      return idx;
    }

    static int helperShowDelaysIdx = 0;
    static int helperShowDelaysMinIdx = 0;
    const float AnimHelperScrollTime = 2.3f;
    /// <summary>
    /// Waits between hints in seconds, growing with each hint shown. The index stops at the last
    /// entry.
    /// </summary>
    static readonly float[] helperShowDelays = new float[] { 4f, 7f, 12f, 17f, 20f };
    static int helperLastLessonId = -2;
    bool helperShown = false;
    static int helperShownStore = 0;
    static bool helperScrolled = false;
    static bool helperDidScrollOnce = false;
    float timeSinceLastTouch;
    float timeSinceLastScroll;
    float timeSinceLastHelper;
    float timeSinceLastHelperScroll;
    bool isInitProgress;
    CircleTimerScript musicCircleTimer;
    bool isShowMusicProgress;

    void AnimHelperInit () {
      AnimHelperHide ();

      int idx = LessonVisibleIdxForAnimHelper ();
      // The same lesson as last time resumes at the minimum delay step, which is 1 after the user
      // dismissed a hint. A different lesson starts from the first delay.
      if (idx != helperLastLessonId) {
        helperShowDelaysIdx = 0;
      } else {
        helperShowDelaysIdx = helperShowDelaysMinIdx;
      }
      helperLastLessonId = idx;
      helperScrolled = false;
      helperDidScrollOnce = false;
    }

    void AnimHelperHide () {
      helperShown = false;
      float tm = Time.time;
      timeSinceLastHelper = tm;
      timeSinceLastTouch = tm;
      HandHelper.AnimHelperStop (CyvibexController.IsDemoMode);
    }

    void AnimHelperUpdate () {
      if(CyvibexController.IsDisableHandHelper) return;

      float tm = Time.time;
      // Touches, keys, scrolling and active downloads, except on a fresh install, reset the idle
      // timer and hide a shown hint.
      if (Input.touchCount > 0 || Input.anyKey || scrolling || (DownloadLessonAssetsController.TotalConcurrentDownloads() > 0 && !CyvibexController.mainScript.isFreshAppInstall)) {
        timeSinceLastTouch = tm;
        if (scrolling) {
          timeSinceLastScroll = tm;
        }
        helperScrolled = false;
        if (helperShown) {
          AnimHelperHide ();
          helperShowDelaysMinIdx = 1;
        }
      }
      if (!helperShown && !IsHidden && Input.touchCount == 0) {
        // Demo mode and fresh installs wait 0.5 s instead of the table.
        if (tm > timeSinceLastTouch + (CyvibexController.IsDemoMode || CyvibexController.mainScript.isFreshAppInstall ? 0.5f : helperShowDelays[0]) || CyvibexController.IsDemoMode) {
          if (tm > timeSinceLastHelper + (CyvibexController.IsDemoMode || CyvibexController.mainScript.isFreshAppInstall ? 0.5f : helperShowDelays[helperShowDelaysIdx])) {
            bool isOwnStarsSpent = Scores.TotalAdditionalScores >= 200;
            if (isOwnStarsSpent) {
              helperShownStore++;
            }

            var storeButton = GetBottomBarButton(CyvibexController.ButtonTypes.Shop);
            // With 200 or more extra scores, each eligible tick counts up, and the store hint
            // shows on odd counts below 6. That is at most three times, as the counter is static.
            if (!CyvibexController.IsDemoMode && !Settings.AutoTest && isOwnStarsSpent && helperShownStore < 6 && (helperShownStore & 1) == 1 && !helperScrolled && storeButton != null && storeButton.Enabled) {
              helperShown = true;
              timeSinceLastHelper = tm;
              AnimHelperShow (-1);
              return;
            }

            int id = LessonVisibleIdxForAnimHelper ();
            if (id >= 0) {
              // Scrolling to the suggested lesson happens only in auto-test.
              if (Settings.AutoTest && !helperScrolled) {
                if (!helperDidScrollOnce || Settings.AutoTest) {
                  if (!AnimHelperIsIconVisible (id)) {
                    if (tm > timeSinceLastScroll + helperShowDelays[Settings.AutoTest ? 0 : 2]) {
                      helperScrolled = AnimHelperScrollTo (id);
                      if (helperScrolled) {
                        helperDidScrollOnce = true;
                        timeSinceLastHelperScroll = tm;
                      }
                    }
                  }
                }
              }

              // After a helper scroll the hint waits for the animation (2.3 s plus 0.3 s) and
              // shows only if the icon became visible.
              if (!helperScrolled || tm > timeSinceLastHelperScroll + AnimHelperScrollTime + 0.3f) {
                if (AnimHelperIsIconVisible (id)) {
                  helperLastLessonId = id;
                  helperShown = true; // if show
                  helperScrolled = false;
                  timeSinceLastHelper = tm;
                  AnimHelperShow (id);
                  if (helperShowDelaysIdx < helperShowDelays.Length - 1) {
                    helperShowDelaysIdx++;
                  }
                }
              }
            } else {
              if (Settings.AutoTest) {
                if (Lesson.DownloadNextAvailableLesson (-1, true)) {
                  return;
                } else {
                  if (AutoTest.Instance.CheckNotDoneLessons()) {
                    return;
                  }
                  if (AutoTest.CheckToChangeLanguage()) {
                    Dbg.Log(" ------ AutoTest changes language", Color.magenta);
                    helperShown = true; // if show...
                    helperScrolled = false;
                    AnimHelperShow(-2);
                  }
                }
                timeSinceLastHelper = tm;
              }
            }
          }
        }
      }  else {
        // A shown hint is removed after 4 s.
        if (tm > timeSinceLastHelper + 4) {
          AnimHelperHide (); // if hide...
          helperShowDelaysMinIdx = 1;
          CyvibexController.mainScript.isFreshAppInstall = false;
        }
      }
    }

    bool AnimHelperShow (int id) {
      // No hint while a bubble, achievements, the dev panel or an input dialog is on screen.
      if ((DifficultySelector.IsInstance && DifficultySelector.Instance.IsShowBubble) ||
        CyvibexController.achievementHandler.IsShown ||
        DevPanel.IsShown || InputDialog.isInstance ||
        CyvibexController.IsDisableHandHelper) {
        return false;
      }

      HandHelper.Instance.Show(new Vector3(100,100,CyvibexController.handPosZ),Quaternion.identity);

      if (CyvibexController.IsDemoMode) {
        HandHelper.Instance.OnceSetAutoTest();
      }

      if (iconCtrls == null || iconCtrls.Length == 0 || id >= iconCtrls.Length) {
        return false;
      }

      bool isLesson = id >= 0;
      ButtonS button = iconCtrls [isLesson ? id : 0].ButtonScrt;
      // -1 points at the Shop button and -2 at ListSearch. Lesson hints move the hand down half
      // its height; bar hints move it up a fifth.
      if (!isLesson) {
        button = GetBottomBarButton(id == -1 ? CyvibexController.ButtonTypes.Shop : CyvibexController.ButtonTypes.ListSearch);
      }
      Vector3 btnPosition = button.transform.position;
      Vector3 iPos = new Vector3 (btnPosition.x, btnPosition.y, 0);
      Vector3 dPos = iPos;
      dPos.y += isLesson ? -HandHelper.size.y / 2 : HandHelper.size.y / 5;
      string animKey = isLesson ? "move1(1.0);clreal(0.1);call(ping);pause(0.5);move2(0.5);call(pong)"
        : "move1(1.0);"+ (id == -1 ? "call(ping);pause(0.5);move2(0.5);call(pong)" : "clreal(0.1)");
      HandHelper.Instance.AnimHelper(iPos, dPos, Vector3.zero, animKey, false, (s) => {
        if (s == "ping") {
          button.DoPingPong (0.5f, isLesson ? 2 : 7);
        }
      });
      return true;
    }

    void UpdatePlayProgress()
    {
      if (isShowMusicProgress && CyvibexController.backgroundAudio.audioSource != null && CyvibexController.backgroundAudio.IsPlaying())
      {
        // The first playing frame resets the ring; later frames show playback progress.
        if (!isInitProgress)
        {
          isInitProgress = true;
          musicCircleTimer.UpdateProgress(-1, false);
        }
        else
        {
          musicCircleTimer.UpdateProgress(CyvibexController.backgroundAudio.playProgress, false);
        }
      }
    }

    static bool showUpdateMessage = false;
    static bool updateMessageWasShown = false;
    static bool isMustUpdate = false;
    static bool isNeedNotify = false;
    static bool shouldTestForAppUpdate = false;
    static bool testForAppUpdateMessage = false;
    static string lessonMinAppVersion = "";

    public static void TestForAppUpdate(string lessonMinAppVer = "") {
      // Only queues the check; TestForMustUpdate_Update shows it on a later Update. Requests are
      // ignored while a dialog shows or one is already queued. A lesson version asks for the
      // "update to open" wording.
      if (!showUpdateMessage && !shouldTestForAppUpdate) {
        shouldTestForAppUpdate = true;
        testForAppUpdateMessage = !String.IsNullOrEmpty (lessonMinAppVer);
        lessonMinAppVersion = lessonMinAppVer;
      }
    }

    static void TestForAppUpdate_Sync (bool isUpdateToOpen = false, string lessonMinAppVer = "") {

      if (showUpdateMessage) {
        return;
      }

      // The dialog shows once per session unless a lesson needs a newer app.
      if (updateMessageWasShown && !isUpdateToOpen) {
        return;
      }

      bool mustUpdate = Settings.isMustUpdate();
      bool isUpdate = Settings.isMayUpdate();
      bool notify = Settings.isVerLessonNotify (lessonMinAppVer);

      if (mustUpdate || isUpdate || notify) {
        isMustUpdate = mustUpdate;
        isNeedNotify = notify;
        // Must-update offers only Update, notify offers only Ok, otherwise Cancel then Update.
        // Index 1 means update.
        string[] btns = isMustUpdate ? new string[] { Localization.Translate ("UpdateButton") } : isNeedNotify ? new string[] { Localization.Translate ("Ok") } : new string[] { Localization.Translate("Cancel"), Localization.Translate ("UpdateButton") };
        string subj = Localization.Translate (isNeedNotify ? "soon" : "UpdateButton");
        string msg = isUpdateToOpen ? Localization.Translate (isNeedNotify ? "WillAvailableInNewVersion" : "UpdateToOpen") : Localization.Translate (isMustUpdate ? "ForceUpdate" : "UpdateAvailable");
        if (DialogM.Show (mustUpdate ? "alert" : "info", subj, msg, btns)) {
          showUpdateMessage = true;
          updateMessageWasShown = true;
          Debug.Log ("Showing " + (mustUpdate ? "must update" : "update available") + " message");
          DialogM.SubscribeToButtonClick ((btnIdx) => {
            bool goUpdate = false;
            if (isMustUpdate) {
              goUpdate = true;
            } else if (!isNeedNotify && btnIdx == 1) {
              goUpdate = true;
            }

            if (!showUpdateMessage) {
              string name = "updateShown";
              Dictionary<string, object> backMusicEventArgs = new Dictionary <string, object> ();
              backMusicEventArgs.Add ("mustUpdate", isMustUpdate == true ? "true" : "false");
              backMusicEventArgs.Add("goingToUpdate", goUpdate == true ? "true" : "false");
              backMusicEventArgs.Add("appVersion", Settings.APP_VERSION);
              Main.SendEvent (name, backMusicEventArgs);
            }

            if (goUpdate) {
              PlatformAPIs.GoToAppUpdate ();
            }

            showUpdateMessage = false;
            DialogM.UnSubscribeToButtonClick ();
            DialogM.Destroy ();
          }); 
        } else {
          // A refused dialog is not marked as shown, so a later request can retry.
          showUpdateMessage = false;
          Debug.LogWarning ("Showing " + (mustUpdate ? "must update" : "update available") + " message failed! Some other dialog may be open");
        }
      }
    }

    public static void TestForMustUpdate_Update () {
      if (!AppConfig.isCheckForUpdateVersion) return;

      if (!showUpdateMessage) {
        if (shouldTestForAppUpdate) {
          TestForAppUpdate_Sync (testForAppUpdateMessage, lessonMinAppVersion);
          shouldTestForAppUpdate = false;
          testForAppUpdateMessage = false;
          lessonMinAppVersion = "";
        }
      }
    }

    void OnLowMemory() {
      if (instance) {
        unloadIcons = true;
        // Forced, so every icon outside the window is unloaded now instead of one per call.
        IconsLazyLoaderUpdate(0, true);
        if (!_isCurrenStateHidden) {
          CyvibexController.LogLowMemoryEvent("HOMESCENE");
        }
      }
      Resources.UnloadUnusedAssets();
    }

    void SignUpToLowMemoryCallback() {
      Application.lowMemory += OnLowMemory;
    }

  }
}
