/*
 * Runs the first-run user info screen, where the user picks an interface language and an age on a
 * rotating 3D wheel. The age sets the difficulty level, and young children can get a "can't read"
 * option. The Instance property builds the host object, and InitScene builds the header, the
 * language and OK buttons and full-screen click blockers. InitScene then opens either the language
 * view or the age view. Each frame, LateUpdate reads the wheel selection and button clicks and
 * hands confirmed choices to SaveData. SaveData either stores the language and moves on to the
 * activation-code or age view, or stores the age, syncs the account and loads Home. The viewMode
 * field gates every per-frame branch and stops a choice from being saved twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Cyvibex.Common;
using Cyvibex.Controllers;
using Cyvibex.Handlers;
using Cyvibex.L10n;
using Cyvibex.Models;
using static Cyvibex.Net.Backend;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Cyvibex.Scenes
{
  public class UserInfoScript : CyvibexController
  {
    /// <summary>
    /// Highest age at which the "can't read" panel is offered; SaveData reads it again after a
    /// language switch.
    /// </summary>
    private int cantReadTresholdAge = Features.GetInt("cantReadMaxAge", 5);
    /// <summary>
    /// Age text currently on the wheel, "-" when none is set; sAgeLast keeps the last processed
    /// value so LateUpdate only reacts to changes.
    /// </summary>
    private string sAge = "";
    private string sAgeLast = "";
    private UserInfoScript.ViewMode viewMode = UserInfoScript.ViewMode.None;
    private Transform cantReadPanel;
    private Transform cantReadIcon;
    private Vector3 cantReadPanelHiddenPos;
    private Vector3 cantReadPanelShownPos;
    private bool cantRead;
    private WheelAiming wheel3d;
    private string[] languages;
    private string[] languagesNames;
    private string languageNameSelected = "";
    private string languageNameSelectedCurrent = "";
    /// <summary>
    /// Chooses between the separate LangSelectionScene (true) and the in-scene language wheel built
    /// by SetLanguagesControl (false).
    /// </summary>
    private bool isNewLangScene = true;
    private int currentLanguageIdx = -1;
    /// <summary>
    /// Difficulty before this screen, compared with the selected one in SaveData to decide whether
    /// Home icons need refreshing.
    /// </summary>
    private int levelOfDifficultyCurrent;
    private int levelOfDifficultySelected;
    private PointButton[] pointsButtonS;
    private ISunText headerText;
    private bool _loaded;
    private bool showDifficultySelectorIntro;
    private ButtonS_UI buttonOk;
    private ButtonS buttonLg;
    private static UserInfoScript instance;
    private Transform sceneBackgroundTrfm;
    private GameObject buttonLgObj;
    private ButtonS_UI lngSelectionCancel;
    /// <summary>
    /// Running hand-hint coroutine for the age wheel; Update stops it and clears it once the user
    /// interacts.
    /// </summary>
    private Coroutine ShowHandHelperCo;
    /// <summary>
    /// Counts how many times the hand hint was stopped by user input; SetAgeControl only starts the
    /// hint while this is zero.
    /// </summary>
    private int handShowCount;
    private bool cantReadPanelIsShown;
    private float ageWheelHeight = 390f;

    /// <summary>
    /// Lazily creates the scene host under the shared objects root at local z -1, unloads the Home
    /// background and puts the "Textures/fon" sprite behind the scene.
    /// </summary>
    public static UserInfoScript Instance
    {
      get
      {
        if ((UnityEngine.Object) UserInfoScript.instance == (UnityEngine.Object) null)
        {
          GameObject gameObject = new GameObject("UserInfoScript");
          UserInfoScript.instance = gameObject.AddComponent<UserInfoScript>();
          UserInfoScript.instance.transform.SetParent(CyvibexController.oObjects.transform);
          Vector3 localPosition = UserInfoScript.instance.transform.localPosition;
          localPosition.x = 0.0f;
          localPosition.y = 0.0f;
          localPosition.z = -1f;
          UserInfoScript.instance.transform.localPosition = localPosition;
          CyvibexController.UnloadHomeBackground();
          TaskUtils.CreateSpriteInScreen(UserInfoScript.instance.gameObject, Resources.Load<Texture2D>("Textures/fon"), TaskUtils.Anchor.MiddleCenter, true);
        }
        return UserInfoScript.instance;
      }
    }

    /// <summary>
    /// Builds the static UI and chooses the first view; _loaded is set only at the end, so Update
    /// and LateUpdate do nothing until the buttons exist.
    /// </summary>
    public void InitScene()
    {
      CyvibexController.HideLoadingIndicator();
      if (!Settings.AutoTest)
        HandHelper.AnimHelperStop(false);
      // A zero stored age marks a first visit, so SaveData will later show the difficulty info
      // bubble.
      this.showDifficultySelectorIntro = Settings.UserAge == 0;
      this.sceneBackgroundTrfm = new GameObject("UserInfoScene").transform;
      this.sceneBackgroundTrfm.SetParent(this.transform);
      this.sceneBackgroundTrfm.localPosition = new Vector3(0.0f, 0.0f, -10f);
      this.headerText = UTextCreate.CreateUiTextGO(this.gameObject, "Title", true);
      this.headerText.transf.SetParent(this.sceneBackgroundTrfm);
      Vector2 vector2;
      // Header width is the screen width minus four paddings, truncated to an integer; the header
      // sits at the top, half its 100-unit height plus one padding below the edge.
      vector2.x = (float) (int) ((double) CyvibexController.ScreenWidth - (double) CyvibexController.padding * 4.0);
      vector2.y = 100f;
      this.headerText.TextContainerSize = vector2;
      this.headerText.transf.localPosition = new Vector3(0.0f, (float) ((double) CyvibexController.ScreenHeight / 2.0 - (double) vector2.y / 2.0 - (double) CyvibexController.padding), -10f);
      this.headerText.FontSize(45f, 15f);
      this.headerText.color = Color.white;
      this.buttonLgObj = UnityEngine.Object.Instantiate<GameObject>((GameObject) Resources.Load("Prefabs/Tasks/Common/buttonLg"), this.sceneBackgroundTrfm);
      float x = this.buttonLgObj.GetComponentInChildren<RectTransform>().sizeDelta.x;
      // On narrow screens (safe aspect below 0.56) the language button hugs the left edge by half
      // its width plus one padding; otherwise it sits at a fixed x of -180.
      float x1 = (double) CyvibexController.safeAspect < 0.56 ? (float) (-(double) CyvibexController.ScreenWidth / 2.0 + (double) x / 2.0 + (double) CyvibexController.padding) : -180f;
      this.buttonLgObj.transform.localPosition = new Vector3(x1, (float) (-(double) CyvibexController.ScreenHeight / 2.0 + (double) CyvibexController.padding * 5.0), -CyvibexController.padding);
      this.buttonLgObj.name = "ButtonLg";
      // The flag image stays hidden until SetButtonLgImage loads the current language's flag.
      this.buttonLgObj.GetComponentInChildren<Image>().enabled = false;
      this.buttonLg = this.buttonLgObj.GetComponent<ButtonS>();
      // The OK button mirrors the language button across the vertical centre line.
      this.buttonOk = ButtonS_UI.CreateButtonS(this.sceneBackgroundTrfm, new Vector3(-this.buttonLgObj.transform.localPosition.x, this.buttonLgObj.transform.localPosition.y, -CyvibexController.padding), CyvibexController.ButtonTypes.CheckMark, CyvibexController.ButtonColors.Red);
      this.buttonOk.gameObject.name = "ButtonOk";
      // Full-screen 3D and 2D colliders sized to the screen catch touches so that objects behind
      // this scene get no clicks.
      GameObject gameObject1 = new GameObject("ClickProtection3d");
      gameObject1.transform.SetParent(this.transform);
      Vector2 vector2_1;
      vector2_1.x = CyvibexController.ScreenWidth;
      vector2_1.y = CyvibexController.ScreenHeight;
      gameObject1.AddComponent<BoxCollider>().size = (Vector3) vector2_1;
      GameObject gameObject2 = new GameObject("ClickProtection2d");
      gameObject2.transform.SetParent(this.transform);
      gameObject2.AddComponent<BoxCollider2D>();
      gameObject2.AddComponent<ClickProtection2d>().SetSize(vector2_1);
      this.sAge = string.IsNullOrEmpty(Settings.UserAgeString) ? "-" : Settings.UserAgeString;
      this.levelOfDifficultyCurrent = Settings.LevelOfDifficulty;
      this.levelOfDifficultySelected = this.levelOfDifficultyCurrent;
      // The age view opens straight away only when the age selector is enabled and a language was
      // confirmed in an earlier run; otherwise the language view comes first.
      if (AppConfig.EnableAgeSelector && PlayerPrefs.GetInt("IsLanguageConfirmed") > 0)
        this.SetAgeControl();
      else
        this.SetLanguagesControl();
      this._loaded = true;
      BackController.isBackPrevent = false;
    }

    /// <summary>
    /// Runs the step after the language is chosen, and only with the separate language scene after
    /// InitScene has finished. It opens the activation-code screen if no code was entered or tried
    /// and it was never shown. Otherwise it opens the age view, or it completes the wizard with age
    /// "3" when there is no age selector.
    /// </summary>
    public void InitObjects()
    {
      if (!this.isNewLangScene || !this._loaded)
        return;
      this.SetButtonLgImage();
      if (this.headerText != null)
        this.headerText.text = Localization.Translate("AgeQuestionText");
      if (AppConfig.isActivationCode && !CyvibexController.IsDemoMode && (string.IsNullOrEmpty(Settings.ActivationCode) && Settings.ActivationTryCount < 1) && !Settings.ActivationWasShown)
        this.StartCoroutine(this.ShowActivationCodeScreen());
      else if (AppConfig.EnableAgeSelector)
      {
        // An existing wheel means the age view is already built, so a second one is not created.
        if (!((UnityEngine.Object) this.wheel3d == (UnityEngine.Object) null))
          return;
        this.SetAgeControl();
      }
      else
      {
        CyvibexController.mainScript.OnAccountSceneDone();
        Settings.UserAgeString = "3";
        CyvibexController.LoadHome(false);
        UnityEngine.Object.Destroy((UnityEngine.Object) this.gameObject);
      }
    }

    private void SetLanguagesControl()
    {
      if (this.isNewLangScene)
      {
        // The separate language scene is parented to this object, and this object is hidden while
        // it is active.
        LangSelectionScene.CreateSceneInstance(this.gameObject);
        // The callback keeps the "can't read" note text in the current language after a switch,
        // but only if the panel was already built.
        LangSelectionScene.Instance.OnSwitchLanguage(new Action(() =>
        {
          if (!((UnityEngine.Object) this.cantReadPanel != (UnityEngine.Object) null))
            return;
          ISunText component = this.cantReadPanel.GetComponentInChildren<ISunText>();
          if (component != null)
            component.text = Localization.Translate(Settings.HasFlag("cant_read") ? "CantReadNote" : "CanReadNote");
        }));
        this.gameObject.SetActive(false);
      }
      else
      {
        // In demo mode, when no Home scene object exists, HomeScene.Instance is accessed and its
        // scene hidden, so Home stays out of view behind the wheel.
        if (CyvibexController.IsDemoMode && !(bool) (UnityEngine.Object) HomeScene.isGameObject)
          HomeScene.Instance.HideSceneInternal(true);
        this.viewMode = UserInfoScript.ViewMode.Language;
        // The "can't read" panel belongs to the age view and is destroyed here; SetAgeControl
        // rebuilds it when it returns.
        if ((UnityEngine.Object) this.cantReadPanel != (UnityEngine.Object) null)
          UnityEngine.Object.Destroy((UnityEngine.Object) this.cantReadPanel.gameObject);
        this.buttonOk.ButtonType = CyvibexController.ButtonTypes.CheckMark;
        this.buttonOk.transform.DOMoveX(0.0f, 0.3f, false);
        this.languages = Localization.GetAvailableLangShortCodes();
        this.languagesNames = Localization.GetAvailableTranslatedLangNames();
        string language = Settings.Language;
        // Finds the index of the current language code; the matching translated name becomes the
        // wheel's starting selection and the value SaveData compares against.
        for (int index = 0; index < this.languages.Length; ++index)
        {
          if (language == this.languages[index])
            this.currentLanguageIdx = index;
        }
        this.languageNameSelected = this.languagesNames[this.currentLanguageIdx];
        this.languageNameSelectedCurrent = this.languageNameSelected;
        this.headerText.text = Localization.Translate("Language");
        // The wheel gets 12 slots when there are more than 6 languages, otherwise 8.
        int wheelPointsCount = this.languages.Length > 6 ? 12 : 8;
        string[] strArray1 = new string[this.languages.Length];
        string[] strArray2 = new string[this.languages.Length];
        // When there are fewer languages than slots, the lists are repeated to fill the wheel. For
        // example, 5 languages on 8 slots gives ceil(8/5) = 2 copies, that is 10 entries cycled
        // with index % 5.
        if (this.languages.Length < wheelPointsCount)
        {
          int num = Mathf.CeilToInt((float) wheelPointsCount / (float) this.languages.Length);
          int length = this.languages.Length * num;
          strArray1 = new string[length];
          strArray2 = new string[length];
          for (int index = 0; index < length; ++index)
          {
            strArray1[index] = this.languages[index % this.languages.Length];
            strArray2[index] = this.languagesNames[index % this.languages.Length];
          }
        }
        else
        {
          strArray1 = this.languages;
          strArray2 = this.languagesNames;
        }
        // Names become the point labels and short codes the images names; viewMode is already
        // Language, so SetWheel uses the 0.9 label scale.
        this.SetWheel(new Vector3(500f, 140f, 500f), wheelPointsCount, 26, strArray2, strArray1);
        this.buttonOk.EnableButtonUI(true);
        this.wheel3d.SetPoint(this.languageNameSelected);
        // The close button is created once at the top-right corner and reused; it grows to full
        // scale and becomes clickable only when that tween ends.
        if ((UnityEngine.Object) this.lngSelectionCancel == (UnityEngine.Object) null)
          this.lngSelectionCancel = ButtonS_UI.CreateButtonS(this.transform, new Vector3(CyvibexController.ScreenWidth / 2f - CyvibexController.padding * 7f / 3f, (float) ((double) CyvibexController.ScreenHeight / 2.0 - (double) CyvibexController.padding * 7.0 / 3.0), -50f), CyvibexController.ButtonTypes.Close, CyvibexController.ButtonColors.Blue);
        this.lngSelectionCancel.enabled = false;
        this.lngSelectionCancel.transform.DOScale(Vector3.one, 0.3f).OnComplete(new DG.Tweening.TweenCallback(() => this.lngSelectionCancel.enabled = true));
        // Cancelling skips the language save and goes straight to the step after language
        // selection.
        this.lngSelectionCancel.SubscribeOnButtonClick(new Action<int>((buttonIdx) => this.CloseLanguageSelectionView()));
        if (PlayerPrefs.GetInt("IsLanguageConfirmed") > 0 && HandHelper.isInAutoTest && !CyvibexController.IsDemoMode)
          this.AnimHelper();
        this.handShowCount = 0;
      }
    }

    /// <summary>
    /// Shows the current language's flag on the language button as a centred sprite at 100 pixels
    /// per unit, and turns the button's collider back on.
    /// </summary>
    public void SetButtonLgImage()
    {
      if ((UnityEngine.Object) this.buttonLg == (UnityEngine.Object) null)
        return;
      this.buttonLg.enabled = true;
      Texture2D langFlagTexture = TaskUtils.GetLangFlagTexture(Settings.Language);
      Sprite sprite = Sprite.Create(langFlagTexture, new Rect(0.0f, 0.0f, (float) langFlagTexture.width, (float) langFlagTexture.height), new Vector2(0.5f, 0.5f), 100f);
      UnityEngine.UI.Image componentInChildren = this.buttonLgObj.GetComponentInChildren<UnityEngine.UI.Image>();
      componentInChildren.enabled = true;
      componentInChildren.sprite = sprite;
      // Override sorting on the flag's canvas keeps the flag drawn above the other scene objects.
      componentInChildren.GetComponent<Canvas>().overrideSorting = true;
      this.buttonLg.GetComponent<BoxCollider>().enabled = true;
    }

    /// <summary>
    /// Builds the age wheel, the OK/forward button, the optional hand hint and the "can't read"
    /// panel, and subscribes to wheel selection changes. viewMode is set first because SetWheel
    /// reads it to pick the larger 1.6 label scale.
    /// </summary>
    private void SetAgeControl()
    {
      this.viewMode = UserInfoScript.ViewMode.Age;
      this.buttonOk.EnableButtonUI(true);
      this.buttonOk.ButtonType = CyvibexController.ButtonTypes.Forward;
      this.buttonOk.transform.DOMoveX(-this.buttonLgObj.transform.localPosition.x, 0.3f, false);
      this.headerText.text = Localization.Translate("AgeQuestionText");
      this.sAgeLast = this.sAge;
      // The 50 labels are laid out on 18 visible slots. Indices 0–9 hold 3–12, index 10 is "-",
      // indices 11–47 hold 13–49, index 48 is "50+" and index 49 is another "-".
      int wheelPointsCount = 18;
      int num1 = 50;
      string[] pointsText = new string[num1];
      for (int index = 0; index < 10; ++index)
        pointsText[index] = (index + 3).ToString();
      pointsText[10] = "-";
      for (int index = 11; index < num1; ++index)
        pointsText[index] = (index + 2).ToString();
      pointsText[48] = "50+";
      pointsText[49] = "-";
      this.SetWheel(new Vector3(this.ageWheelHeight, 80f, this.ageWheelHeight), wheelPointsCount, 30, pointsText, (string[]) null);
      this.wheel3d.SetPoint(this.sAge);
      this.wheel3d.transform.localPosition = new Vector3(0.0f, -20f, -10f);
      if (HandHelper.isInAutoTest)
        this.AnimHelper();
      // With no age yet and no earlier interaction, the hand hint plays and OK stays disabled
      // until a real age is chosen.
      if (this.sAge == "-" && this.handShowCount == 0)
      {
        this.ShowHandHelperCo = this.StartCoroutine(this.wheel3d.ShowHandHelper());
        this.buttonOk.EnableButtonUI(false);
      }
      this.SetButtonLgImage();
      // The panel is built only once per age view, since CloseLanguageSelectionView and LateUpdate
      // destroy it when leaving.
      if ((UnityEngine.Object) this.cantReadPanel == (UnityEngine.Object) null)
      {
        Vector2 size_1 = new Vector2(164f, 200f);
        Vector2 size_2 = new Vector2(65f, 36f);
        // The hidden position tucks the panel behind the top of the wheel: 390/2 − 200/2 = 95
        // above the wheel centre and 9 units further forward on z.
        this.cantReadPanelHiddenPos = this.wheel3d.transform.localPosition + new Vector3(0.0f, (float) ((double) this.ageWheelHeight / 2.0 - (double) size_1.y / 2.0), -9f);
        this.cantReadPanel = TaskUtils.CreatePanel(this.transform, this.cantReadPanelHiddenPos, size_1, 0.45f, CyvibexController.CyvibexColors.ShadeWhite, 0, CyvibexController.CyvibexColors.Red).transform;
        Texture2D texture2D = Resources.Load("Textures/rookie") as Texture2D;
        if ((UnityEngine.Object) texture2D != (UnityEngine.Object) null)
        {
          Vector2 size_3 = new Vector2(80f, 80f);
          this.cantReadIcon = TaskUtils.CreateSpriteQuad(texture2D, size_3, null, "").transform;
          this.cantReadIcon.transform.SetParent(this.cantReadPanel);
          this.cantReadIcon.localPosition = new Vector3(0.0f, (float) ((double) size_1.y / 2.0 - (double) CyvibexController.padding), -1f);
          // The icon starts at near-zero scale and grows when the panel slides out.
          this.cantReadIcon.localScale = CyvibexController.nearZeroVector;
        }
        ISunText sunText = UTextCreate.CreateUiTextGO(this.cantReadPanel.gameObject, "Note", true);
        sunText.TextContainerSize = new Vector2(size_1.x - CyvibexController.padding, 40f);
        bool flag = Settings.HasFlag("cant_read");
        this.cantRead = flag;
        sunText.color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TextDefault];
        sunText.FontSize(22f, 16f);
        sunText.text = Localization.Translate(flag ? "CantReadNote" : "CanReadNote");
        sunText.transf.localPosition = new Vector3(0.0f, (float) ((double) size_1.y / 2.0 - ((double) sunText.preferredHeight + (double) CyvibexController.padding) / 2.0), -0.1f);
        if ((UnityEngine.Object) this.cantReadIcon != (UnityEngine.Object) null)
          sunText.transf.localPosition += new Vector3(0.0f, -40f, 0.0f);
        // In the toggle, On means the child can read; it starts Off when the "cant_read" flag is
        // already set.
        ToggleS toggleS = ToggleS.Create(this.cantReadPanel, new Vector3(0.0f, (float) ((double) sunText.transf.localPosition.y - (double) sunText.preferredHeight / 2.0 - (double) size_2.y / 2.0 - (double) CyvibexController.padding), -0.1f), size_2, flag ? ToggleS.States.Off : ToggleS.States.On);
        toggleS.DefineColors(ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.ColdBrown], ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Blue]);
        toggleS.SubscribeOnToggling(new Action(() =>
        {
          // Switching the toggle to Off marks "can't read"; SaveData keeps that only for ages up
          // to the threshold.
          this.cantRead = toggleS.State == ToggleS.States.Off;
          sunText.text = Localization.Translate(this.cantRead ? "CantReadNote" : "CanReadNote");
        }));
        this.cantReadPanelShownPos = this.cantReadPanelHiddenPos;
        // The shown position raises the panel by the toggle height, the note height and three
        // paddings, plus 40 when the icon exists, so the whole panel shows above the wheel.
        this.cantReadPanelShownPos.y += (float) ((double) size_2.y + ((double) sunText.preferredHeight + 3.0 * (double) CyvibexController.padding) + ((UnityEngine.Object) this.cantReadIcon != (UnityEngine.Object) null ? 40.0 : 0.0));
        // A stored age between 1 and the threshold slides the panel out at once without setting
        // cantReadPanelIsShown, so the first qualifying wheel selection tweens it again.
        if ((long) Settings.UserAge <= (long) this.cantReadTresholdAge && Settings.UserAge > 0 && !this.cantReadPanelIsShown)
        {
          this.cantReadPanel.transform.DOLocalMove(this.cantReadPanelShownPos, 0.3f, false).SetEase<Tweener>(Ease.OutSine);
          if ((UnityEngine.Object) this.cantReadIcon != (UnityEngine.Object) null)
            this.cantReadIcon.DOScale(Vector3.one, 0.3f);
        }
      }
      // Labels that parse to an age from 1 up to the threshold show the panel. Any other label,
      // such as "-", "50+" or an older age, hides it.
      this.wheel3d.SubscribeOnSelectItem(new Action<int>((itemIdx) =>
      {
        int result = 0;
        if (int.TryParse(pointsText[this.wheel3d.SelectedItemIndex], out result) && result > 0 && (long) result <= (long) this.cantReadTresholdAge)
        {
          if (this.cantReadPanelIsShown)
            return;
          this.cantReadPanel.transform.DOLocalMove(this.cantReadPanelShownPos, 0.3f, false).SetEase<Tweener>(Ease.OutSine);
          if ((UnityEngine.Object) this.cantReadIcon != (UnityEngine.Object) null)
            this.cantReadIcon.DOScale(Vector3.one, 0.3f);
          this.cantReadPanelIsShown = true;
        }
        else
        {
          this.cantReadPanel.transform.DOLocalMove(this.cantReadPanelHiddenPos, 0.3f, false).SetEase<Tweener>(Ease.InSine);
          if ((UnityEngine.Object) this.cantReadIcon != (UnityEngine.Object) null)
            this.cantReadIcon.DOScale(CyvibexController.nearZeroVector, 0.2f);
          this.cantReadPanelIsShown = false;
        }
      }));
    }

    /// <summary>
    /// Creates a new wheel under the scene root, fills its points, slightly enlarges its frame and
    /// caches its point buttons for LateUpdate's click checks; earlier wheels are destroyed by the
    /// callers before they switch views.
    /// </summary>
    private void SetWheel(Vector3 wheelSize, int wheelPointsCount, int fontSize, string[] pointsText, string[] imagesNames)
    {
      Material material = Resources.Load("Materials/LineMeter3") as Material;
      this.wheel3d = WheelAiming.CreateNewInstance("WheelMesh", this.sceneBackgroundTrfm, wheelSize, new Vector3(0.0f, 0.0f, 90f), true, true, material, false);
      this.wheel3d.transform.localPosition = new Vector3(0.0f, -21f, -10f);
      this.wheel3d.CreatePointsW(wheelPointsCount, pointsText, new Color(0.0f, 0.0f, 0.0f, 0.7f), fontSize, false, imagesNames, this.viewMode == UserInfoScript.ViewMode.Age ? 1.6f : 0.9f, true);
      this.wheel3d.WheelFrameBorder = new Vector4(0.37f, 0.37f, 0.25f, 0.25f);
      this.wheel3d.WheelFrameSize *= 1.04f;
      this.pointsButtonS = this.wheel3d.PointButtons;
    }

    /// <summary>
    /// Stops the age hand hint once the user drags the wheel, or releases the mouse while a real
    /// age is selected.
    /// </summary>
    private void Update()
    {
      if (!this._loaded)
        return;
      this.UpdateHelper();
      if (this.viewMode != UserInfoScript.ViewMode.Age || this.ShowHandHelperCo == null || !(Input.GetMouseButtonUp(0) && this.wheel3d.strSelected != "-" || Input.GetMouseButton(0) && this.wheel3d.IsWheelDrag))
        return;
      this.StopCoroutine(this.ShowHandHelperCo);
      this.ShowHandHelperCo = (Coroutine) null;
      ++this.handShowCount;
      HandHelper.AnimHelperStop(false);
    }

    private void UpdateHelper()
    {
    }

    /// <summary>
    /// Handles all clicks and selection syncing once the scene is loaded. Tapping a wheel point
    /// saves directly, except on an age "-" point. The language button reopens the language view,
    /// and otherwise the OK button saves.
    /// </summary>
    private void LateUpdate()
    {
      if (!this._loaded)
        return;
      if ((UnityEngine.Object) this.wheel3d != (UnityEngine.Object) null && !this.wheel3d.IsWheelDrag)
      {
        for (int index = 0; this.pointsButtonS != null && index < this.pointsButtonS.Length; ++index)
        {
          // Only children whose names contain "point_" count as wheel points; IsUpCheckOnce is
          // read once per button per frame.
          if ((UnityEngine.Object) this.pointsButtonS[index] != (UnityEngine.Object) null && this.pointsButtonS[index].IsUpCheckOnce && this.pointsButtonS[index].name.IndexOf("point_") > -1)
          {
            if (this.viewMode == UserInfoScript.ViewMode.Age)
            {
              if (this.wheel3d.strSelected != "-")
                this.SaveData();
            }
            else
              this.SaveData();
          }
        }
      }
      if ((UnityEngine.Object) this.buttonLg != (UnityEngine.Object) null && this.buttonLg.IsUpCheckOnce)
      {
        // With the in-scene language wheel, the age wheel, the panel and the flag button's image
        // and collider are removed first, so that SetLanguagesControl builds a fresh wheel.
        if (!this.isNewLangScene)
        {
          if ((UnityEngine.Object) this.wheel3d != (UnityEngine.Object) null && (UnityEngine.Object) this.wheel3d.gameObject != (UnityEngine.Object) null)
            UnityEngine.Object.Destroy((UnityEngine.Object) this.wheel3d.gameObject);
          if ((UnityEngine.Object) this.cantReadPanel != (UnityEngine.Object) null && (UnityEngine.Object) this.cantReadPanel.gameObject != (UnityEngine.Object) null)
            UnityEngine.Object.Destroy((UnityEngine.Object) this.cantReadPanel.gameObject);
          this.buttonLg.GetComponentInChildren<UnityEngine.UI.Image>().enabled = false;
          this.buttonLg.GetComponent<BoxCollider>().enabled = false;
          this.buttonLg.enabled = true;
        }
        this.SetLanguagesControl();
      }
      else if ((UnityEngine.Object) this.buttonOk != (UnityEngine.Object) null && this.buttonOk.IsUpCheckOnce)
      {
        this.SaveData();
      }
      if (!((UnityEngine.Object) this.wheel3d != (UnityEngine.Object) null))
        return;
      // Age changes are handled only after the wheel stops animating. "+" is removed before
      // parsing, so "50+" gives 50 and "-" gives 0. The derived difficulty is written to Settings
      // at once, before the user confirms.
      if (this.viewMode == UserInfoScript.ViewMode.Age)
      {
        this.sAge = this.wheel3d.strSelected;
        if (this.wheel3d.isAnimating || !(this.sAge != this.sAgeLast) || this.sAge == null)
          return;
        int result = 0;
        int.TryParse(this.sAge.Replace("+", string.Empty), out result);
        this.levelOfDifficultySelected = Settings.GetLevelOfDifficultyFromAge(result);
        Settings.LevelOfDifficulty = this.levelOfDifficultySelected;
        this.sAgeLast = this.sAge;
        if (!((UnityEngine.Object) this.buttonOk != (UnityEngine.Object) null))
          return;
        // OK is enabled only for a real age, never for "-" or empty.
        if (this.sAge != "" && this.sAge != "-")
        {
          this.buttonOk.EnableButtonUI(true);
        }
        else
        {
          this.buttonOk.EnableButtonUI(false);
        }
      }
      else
      {
        if (this.viewMode != UserInfoScript.ViewMode.Language || !((UnityEngine.Object) this.wheel3d != (UnityEngine.Object) null))
          return;
        this.languageNameSelected = this.wheel3d.strSelected;
        if (this.wheel3d.isAnimating || this.headerText == null)
          return;
        // The header is re-translated into the language under the wheel pointer, which previews
        // that language's word for "Language".
        this.headerText.text = Localization.Translate("Language", this.languages[this.wheel3d.SelectedItemIndex]);
      }
    }

    /// <summary>
    /// Commits the current view's choice. viewMode is reset to None first, so further calls, such
    /// as several point clicks in one LateUpdate pass, return without doing anything.
    /// </summary>
    private void SaveData()
    {
      if (this.viewMode == UserInfoScript.ViewMode.Age)
      {
        this.viewMode = UserInfoScript.ViewMode.None;
        this.sAge = this.wheel3d.strSelected;
        Settings.UserAgeString = this.sAge;
        UnityEngine.Debug.Log((object) ("Age = " + this.sAge));
        int result = 0;
        // An unparsed age such as "-" leaves result at 0, so the account is not updated, but the
        // threshold test below still passes.
        int.TryParse(this.sAge.Replace("+", string.Empty), out result);
        if (result > 0)
        {
          Account current = Account.Current;
          current.age = result;
          // The backend sync only logs success or failure; the scene moves on to Home without
          // waiting for it.
          current.Synchronize(new VoidCallback(() => UnityEngine.Debug.Log((object) ("age = " + this.sAge + " successful save on backend!"))), new ErrorCallback((errorCode, errorMessage) => UnityEngine.Debug.Log((object) ("Age don't save on beckend : errorCode = " + errorCode.ToString() + "  errorMessage: " + errorMessage))));
        }
        // "Can't read" is kept only when the toggle says so and the age is at most the threshold;
        // the header text is hidden under the same flag.
        bool flag = this.cantRead && (long) result <= (long) this.cantReadTresholdAge;
        Settings.SetFlag("cant_read", flag);
        Settings.SetFlag("hideHeaderText", flag);
        if (this.levelOfDifficultyCurrent != this.levelOfDifficultySelected)
          HomeScene.Instance.RefreshIconsUponLevelChanged();
        if (this.showDifficultySelectorIntro && DifficultySelector.IsInstance)
          DifficultySelector.Instance.ShowInfoBubble(this.levelOfDifficultySelected, true);
        Main.UpdateUserProps(true);
        // The analytics event always carries the age string and adds "cantRead" only when it is
        // true.
        Dictionary<string, object> properties = new Dictionary<string, object>();
        properties.Add("age", (object) this.sAge);
        if (flag)
          properties.Add("cantRead", (object) flag);
        Main.SendEvent("WizardAge", properties);
        CyvibexController.mainScript.OnAccountSceneDone();
        CyvibexController.LoadHome(false);
        UnityEngine.Object.Destroy((UnityEngine.Object) this.gameObject);
      }
      else
      {
        if (this.viewMode != UserInfoScript.ViewMode.Language)
          return;
        this.viewMode = UserInfoScript.ViewMode.None;
        // The selected wheel name is matched back to its index to get the language code. The
        // language is switched only when the name differs from the one at entry.
        for (int index = 0; index < this.languagesNames.Length; ++index)
        {
          if (!(this.languageNameSelected != this.languagesNames[index]))
          {
            if (this.languageNameSelectedCurrent != this.languageNameSelected)
            {
              Settings.switchToLanguage(this.languages[index], true);
              // After the switch, the threshold is read again, the back stack is reset to this
              // scene and Home is refreshed in the new language.
              this.cantReadTresholdAge = Features.GetInt("cantReadMaxAge", 5);
              BackController.Clear();
              BackController.Push(BackController.SceneType.UserInfo, -1, -1);
              HomeScene.Instance.RefreshScene(true, false);
            }
            // Marks the language as confirmed, which lets InitScene open the age view directly
            // next time.
            PlayerPrefs.SetInt("IsLanguageConfirmed", 1);
            this.CloseLanguageSelectionView();
            break;
          }
        }
      }
    }

    /// <summary>
    /// Leaves the language view. Without an age selector it ends the wizard with age "3" and loads
    /// Home. Otherwise it removes the wheel, shrinks the close button and opens the activation-code
    /// or age view.
    /// </summary>
    private void CloseLanguageSelectionView()
    {
      if (!AppConfig.EnableAgeSelector)
      {
        CyvibexController.mainScript.OnAccountSceneDone();
        Settings.UserAgeString = "3";
        CyvibexController.LoadHome(false);
        UnityEngine.Object.Destroy((UnityEngine.Object) this.gameObject);
      }
      else
      {
        if ((UnityEngine.Object) this.wheel3d != (UnityEngine.Object) null)
          UnityEngine.Object.Destroy((UnityEngine.Object) this.wheel3d.gameObject);
        this.buttonOk.EnableButtonUI(false);
        if ((UnityEngine.Object) this.lngSelectionCancel != (UnityEngine.Object) null)
        {
          this.lngSelectionCancel.enabled = false;
          this.lngSelectionCancel.transform.DOScale(CyvibexController.nearZeroVector, 0.3f);
        }
        if (!CyvibexController.IsDemoMode && string.IsNullOrEmpty(Settings.ActivationCode) && Settings.ActivationTryCount < 1 && !Settings.ActivationWasShown)
          this.StartCoroutine(this.ShowActivationCodeScreen());
        else
          this.SetAgeControl();
      }
    }

    /// <summary>
    /// Hides the header, OK and close buttons behind a loading indicator. Every frame it checks the
    /// "L1CacheTsMin" setting for the current language, for at most about 5 seconds, until the
    /// value rises above -1.
    /// </summary>
    private IEnumerator ShowActivationCodeScreen()
    {
      this.buttonOk.isVisible = false;
      this.headerText.Visible = false;
      if ((UnityEngine.Object) this.lngSelectionCancel != (UnityEngine.Object) null)
        this.lngSelectionCancel.isVisible = false;
      float elapsedTime = 0.0f;
      bool isShowActCode = false;
      CyvibexController.ShowLoadingIndicatorSimple();
      do
      {
        elapsedTime += Time.deltaTime;
        yield return (object) null;
      }
      while (Settings.IntValueForKey("L1CacheTsMin", Settings.Language) <= -1 && (double) elapsedTime < 5.0);
      // The activation-code screen is allowed only when the feature timestamp is non-zero, already
      // passed in epoch seconds, and activation codes are not disabled.
      if (Features.timeToEnableActivationCode > 0U && TimeUtils.EpochSeconds > (long) Features.timeToEnableActivationCode && !CyvibexController.disableActivationCode)
        isShowActCode = true;
      CyvibexController.HideLoadingIndicatorSimple();
      this.headerText.Visible = true;
      this.buttonOk.isVisible = true;
      if ((UnityEngine.Object) this.lngSelectionCancel != (UnityEngine.Object) null)
        this.lngSelectionCancel.isVisible = true;
      // With gift codes enabled, it loads the activation-code scene, passing 1 when no install
      // reward is given and 0 otherwise. Otherwise it opens the language view when there is no age
      // selector, or the age view.
      if (isShowActCode && AppConfig.EnableGiftCodes)
        CyvibexController.LoadActivationCode(true, !CyvibexController.giveRewardForInstall ? 1 : 0);
      else if (!AppConfig.EnableAgeSelector)
        this.SetLanguagesControl();
      else
        this.SetAgeControl();
    }

    /// <summary>
    /// Runs the scripted hand animation only during automated tests.
    /// </summary>
    protected void AnimHelper()
    {
      if (!HandHelper.isInAutoTest)
        return;
      this.StartCoroutine(this.AnimHelperIe());
    }

    private IEnumerator AnimHelperIe()
    {
      // After half a second it shows the hand. In the age view it animates between the language
      // button and OK, with "move2" when the language has changed. In the language view it
      // animates around the wheel, and its "count" command advances the wheel by one point.
      yield return (object) new WaitForSeconds(0.5f);
      if (HandHelper.isInAutoTest)
      {
        HandHelper.Instance.Show(new Vector3(0.0f, 0.0f, CyvibexController.handPosZ), Quaternion.identity);
        Vector3 origin = this.buttonOk.transform.position;
        if (this.viewMode == UserInfoScript.ViewMode.Age)
        {
          Vector3 position = this.buttonLg.transform.position;
          Vector3 pointF = new Vector3(position.x, position.y, 0.0f);
          string str = "move1(1.5);clreal(0.5);";
          if (this.languageNameSelectedCurrent != this.languageNameSelected)
            str = "move2(1.5);clreal(0.5);";
          HandHelper.Instance.AnimHelper(pointF, origin, Vector3.zero, str, false, (HandHelper.StringCallback) null);
        }
        else if (this.viewMode == UserInfoScript.ViewMode.Language && (UnityEngine.Object) this.wheel3d != (UnityEngine.Object) null)
        {
          Vector3 position = this.wheel3d.transform.position;
          Vector3 targetPoint = position;
          targetPoint.y -= 80f;
          HandHelper.Instance.AnimHelper(position, targetPoint, origin, "move1(1.5);call(count);move2(1);move3(1);click(0.5);pause(1);click(0.1)", false, new HandHelper.StringCallback((command) =>
          {
            if (command == "count")
              this.wheel3d.NextPoint();
          }));
        }
        else
          HandHelper.AnimHelperStop(false);
      }
    }

    /// <summary>
    /// None is the state after a save; LateUpdate and SaveData ignore it, so no further choice is
    /// saved.
    /// </summary>
    private enum ViewMode
    {
      None,
      Language,
      Age,
    }
  }
}
