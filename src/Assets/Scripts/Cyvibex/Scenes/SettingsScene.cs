/*
 * Builds and runs the settings panel. A static factory creates the bordered panel sprite, attaches
 * this component and calls InitScene. InitScene lays out the music and sound switches, a vertical
 * list of action buttons chosen by app config and platform flags, an optional teacher-mode toggle
 * and checkbox, and a navigation button. Most controls write their choice straight to Settings, or
 * leave by loading another scene and destroying this object. Update watches raycast taps on the
 * Music and Sound labels and on Home to detect a hidden gesture that switches developer mode or
 * auto test. OnClickHomeBtn reads flags set along the way to decide whether the home scene must be
 * refreshed on return.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Cyvibex.Common;
using Cyvibex.L10n;
using Cyvibex.Utils;
using Cyvibex.Handlers;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Controllers;
using Cyvibex.Models;
using Cyvibex.Models.Results;
using TaskUtils = Cyvibex.TaskScripts.Common.TaskUtils;


namespace Cyvibex.Scenes
{
    public class SettingsScene: ScrollArea
    {

        /// <summary>
        /// The panel fills the screen less one padding on each side; a 1080×1920 screen with
        /// padding 20 gives a 1040×1880 panel. naviBtnPosY is set before CreateBaseObj and
        /// InitScene because InitScene places the navigation button and the btLabel checkbox from
        /// it.
        /// </summary>
        public static new GameObject CreateSceneInstance(string sTitle= "Settings")
        { 

            Vector2 panelSize= new Vector2(CyvibexController.ScreenWidth - 2f*CyvibexController.padding, CyvibexController.ScreenHeight - 2f*CyvibexController.padding);
            Transform oParent= CyvibexController.oObjects.transform;
            Vector3 panelPos= new Vector3(0f, 0f, CyvibexController.settingsScenePosZ);


            var b= SunSprite.CreateSpriteFromCollection("SettingsPanel", oParent, panelSize, "ButtonIconCollection", "panelBorder", true, true, 0.5f, 1f);

            SettingsScene oPS= b.gameObject.AddComponent<SettingsScene>();

            // When config turns the background off, only the renderer is disabled; the object and
            // its children stay active.
            if(!AppConfig.isSettingsSceneBackGrd)
                oPS.gameObject.GetComponent<Renderer>().enabled= false;

            // Measured from the panel's bottom edge: down half the panel height, then up by two
            // paddings and half a button, so the button row sits inside the border.
            oPS.naviBtnPosY= -panelSize.y/2f + CyvibexController.padding*2f + oPS.buttonSize.y/2f - oPS.allObjShiftPosY;

            oPS.CreateBaseObj("SettingsScene", oParent, panelPos, panelSize, sTitle, false, false, true, true, false);

            // InitScene runs only after CreateBaseObj, and places its first row relative to
            // titleBottomYPos.
            oPS.InitScene();

            return oPS.gameObject;
        }

        /// <summary>
        /// Builds every control from top to bottom, lowering buttonPos for each row. It also resets
        /// isWasResetResults and copies the stored sound setting, so the sound button starts out
        /// matching Settings.
        /// </summary>
        protected void InitScene()
        {
            soundOn= Settings.SoundOn;
            isWasResetResults= false;

            // With ScreenWidth 1080 this is -540 + 300 = -240, so the music button sits left of
            // centre and the sound button, placed at the negated x, sits at +240.
            buttonXpos= -CyvibexController.ScreenWidth/2 + CyvibexController.ScreenWidth/3.6f;
            buttonShiftYpos= CyvibexController.padding*4f + allObjShiftPosY;

            labelXpos= buttonXpos + buttonSize.x / 2 + CyvibexController.padding*1.5f;
            Vector2 labelSize= new Vector2(CyvibexController.ScreenWidth/2 - labelXpos - CyvibexController.padding*2f, CyvibexController.padding*6.5f);

            // List rows are parented to this child transform. The teacher-mode toggle and its
            // label are the exceptions and are created directly under the panel.
            scrollAreaTrf= (new GameObject("Buttons")).transform;
            scrollAreaTrf.SetParent(transform);
            scrollAreaTrf.localPosition= Vector2.zero;

            Vector3 buttonPos= new Vector3( buttonXpos, titleBottomYPos-buttonSize.y-CyvibexController.padding*2f - allObjShiftPosY, -1f );

            musicButtonCtrl= MusicButtonController.CreateInstance(scrollAreaTrf, buttonSize, buttonPos);
            // State changes of the music switch go to OnSwitchMusicButton, which passes them on to
            // playback.
            musicButtonCtrl.SubscribeOnSwitchState(OnSwitchMusicButton);
            musicButtTrf= musicButtonCtrl.transform;

            int fdMusicLabel= 28;
            // Update matches raycast hits by the object name "MusicLabel", so renaming it breaks
            // the hidden developer-mode gesture.
            musicTextMesh= UTextCreate.CreateUiTextGO(scrollAreaTrf.gameObject, "MusicLabel");
            musicTextMesh.color= ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TextDefault];
            musicTextMesh.TextContainerSize= new Vector2(CyvibexController.ScreenWidth/2 - 2*CyvibexController.padding, 35f);
            musicTextMesh.text= Localization.Translate("Music");
            musicTextMesh.FontSize(fdMusicLabel);
            // The label goes below the music button, offset by half the button, half the label box
            // and one padding.
            musicTextMesh.transf.localPosition= new Vector3(musicButtonCtrl.transform.localPosition.x, 
                                                        musicButtTrf.localPosition.y - (buttonSize.y/2) - (musicTextMesh.TextContainerSize.y/2) - CyvibexController.padding,
                                                        -10f);
            // The collider is needed because Update detects label taps with Physics.Raycast. Its
            // size is divided by the label's local scale so that, in the label's own space, it
            // covers the text's preferred width plus two paddings and its preferred height.
            var c1= musicTextMesh.gameObj.AddComponent<BoxCollider>();
            var scale1= 1f / musicTextMesh.transf.localScale.x;
            c1.size= new Vector3( musicTextMesh.preferredWidth + 2f*CyvibexController.padding, musicTextMesh.preferredHeight, 1f) * scale1;
            c1.center= new Vector2(0f, 0f);

            // The sound button mirrors the music button across the centre line by negating its x,
            // and stays on the same row.
            soundBtn= ButtonS_UI.CreateButtonS(scrollAreaTrf, new Vector3(-buttonPos.x, buttonPos.y, -1f), CyvibexController.ButtonTypes.SoundOn, buttonSize);
            // Each click flips the local flag, stores it in Settings and redraws the button
            // through UpdateButtons.
            soundBtn.SubscribeOnButtonClick( (int id)=> { soundOn= !soundOn; Settings.SoundOn= soundOn; UpdateButtons(); } );

            soundTextMesh= UTextCreate.CreateUiTextGO(scrollAreaTrf.gameObject, "SoundLabel");
            soundTextMesh.color= ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TextDefault];
            soundTextMesh.TextContainerSize= new Vector2(CyvibexController.ScreenWidth/2 - 2*CyvibexController.padding, 35f);
            soundTextMesh.text= Localization.Translate("Sound");
            soundTextMesh.FontSize(fdMusicLabel);
            // This uses the music button's y, so both labels share one row.
            soundTextMesh.transf.localPosition= new Vector3(soundBtn.transform.localPosition.x, 
                                                        musicButtTrf.localPosition.y - (buttonSize.y/2) - (musicTextMesh.TextContainerSize.y/2) - CyvibexController.padding,
                                                        -10f);
            var c2= soundTextMesh.gameObj.AddComponent<BoxCollider>();
            c2.size= new Vector3( soundTextMesh.preferredWidth + 2f*CyvibexController.padding, soundTextMesh.preferredHeight, 1f) * scale1;
            c2.center= new Vector2(0f, 0f);

            buttonPos.y-= CyvibexController.padding*2;

            buttonShiftYpos= CyvibexController.padding*(CyvibexController.isStandalone ? 1.2f : 1.2f);

          // From this point on, list buttons are centred horizontally.
          buttonPos.x= 0f;
            buttonPos.y-= CyvibexController.padding*(CyvibexController.isStandalone ? 0.25f: 0.5f) + 0.3f*buttonSize.y;

            if (AppConfig.EnableLocalNotification)
            {
                // Each CreateButtonWithLabel call receives buttonPos by reference, so the next row
                // starts from wherever the previous call leaves it, and the order of these blocks
                // sets the on-screen order. Leaving through this button destroys the panel, so
                // OnClickHomeBtn and its refresh check do not run on that path.
                butNotify= CreateButtonWithLabel(CyvibexController.ButtonTypes.Notify, "Notify", ref buttonPos, id=>
                                                {
                                                    CyvibexController.LoadNotifyScene();
                                                    Destroy(gameObject);
                }, btnListColor);
            }

            // Cleared so EnableSysSceneButtons can tell whether this button was created.
            butActCode= null;

            if(!CyvibexController.hideActivationCodeButton && AppConfig.EnableGiftCodes)
            {
                string buttonTitle= CyvibexController.giveRewardForInstall ? "ActivationCode" : "GiftCode";
                butActCode= CreateButtonWithLabel(CyvibexController.ButtonTypes.Lock, buttonTitle, ref buttonPos, id=>
                                                {
                                                  // LoadActivationCode receives 0 or 2, chosen by the
                                                  // same flag that picks the button title.
                                                  CyvibexController.LoadActivationCode(false, CyvibexController.giveRewardForInstall ? 0 : 2);
                                                  Destroy(gameObject);
                                                }, btnListColor);
                // When gift codes are stored, the button title is squeezed into the upper 66% of
                // its box and a 14-point line showing the codes is added beneath it.
                if (!string.IsNullOrEmpty(Settings.GiftCodes))
                {
                    Vector2 containerSize= butActCode.ButtonTextObj.TextContainerSize;
                    var giftCodesTextField= UTextCreate.CreateUiTextGO(butActCode.gameObject, "GiftCodes", true);
                    butActCode.ButtonTextObj.TextContainerSize= new Vector2(containerSize.x, 0.66f*containerSize.y);
                    giftCodesTextField.TextContainerSize= new Vector2(containerSize.x, 20f);
                    giftCodesTextField.color= butActCode.ButtonTextObj.color;
                    giftCodesTextField.FontSize(14f);
                    butActCode.ButtonTextObj.lineSpacing= CyvibexController.customFontLineSpacing;
                    Vector3 p1= butActCode.ButtonTextObj.transf.localPosition;
                    // Shifts the title up by 0.34 × half the container height, which is the space
                    // freed by shrinking its box.
                    butActCode.ButtonTextObj.transf.localPosition= new Vector3(p1.x, 0.34f*containerSize.y/2f, p1.z);
                    float posY2= butActCode.ButtonTextObj.transf.localPosition.y - containerSize.y/2f - giftCodesTextField.preferredHeight/4f;
                    giftCodesTextField.transf.localPosition= new Vector3(p1.x, posY2, p1.z);
                    giftCodesTextField.text= Settings.GiftCodes;
                    // Each pass drops the last two characters and appends an ellipsis. Once the
                    // ellipsis is present, this removes one character per pass, e.g. "ABCDEFG" →
                    // "ABCDE…" → "ABCD…", until the text fits the title width.
                    while(giftCodesTextField.preferredWidth > butActCode.ButtonTextObj.TextContainerSize.x)
                        giftCodesTextField.text= giftCodesTextField.text.Substring(0, giftCodesTextField.text.Length - 2) + TextUtils.ellipsisHorizontal;
                }
            }

            if(AppConfig.EnablePaperCourseButton)
            {
                butPaper= CreateButtonWithLabel(CyvibexController.ButtonTypes.Paper, "Paper", ref buttonPos, id=>{
                                                    // ByButtonMode is already set when LoadPaperScene
                                                    // runs.
                                                    PaperScene.ByButtonMode= true;
                                                    CyvibexController.LoadPaperScene();
                                                    Destroy(gameObject);
                }, btnListColor);
            }
            else
                butPaper= null;

            CreateButtonWithLabel(CyvibexController.ButtonTypes.Bug, "ReportBug", ref buttonPos, id=>
            {
                                  // Nothing opens while an InputDialog instance exists, so
                                  // repeated taps do not stack report dialogs. The dialog takes
                                  // 90% of the screen width and 70% of its height.
                                  if(!InputDialog.isInstance)
                                  {
                                       ReportDialog.Instance.CreateObj(null, 
                                           new Vector2(CyvibexController.ScreenWidth*0.9f, CyvibexController.ScreenHeight*0.7f), 
                                           new Vector3(0f, 0f, CyvibexController.inputDialogPosZ), 
                                           Localization.Translate("DescribeBug"), 
                                           Localization.Translate("Send"), 
                                           string.Empty, 
                                           "BugReport");
                                  }
            }, btnListColor);

            // Disk cleaning is offered only when not standalone. Its dialog is parented to the
            // panel's parent rather than to this panel.
            if(!CyvibexController.isStandalone)
            {
                CreateButtonWithLabel(CyvibexController.ButtonTypes.Clean, "ClearDiskTitle", ref buttonPos, id=>
                                                {
                                                  ClearAssets.CreateInstance(transform.parent).ShowClearCacheDialog();
                                                }, btnListColor);
            }

            if (AppConfig.flavor == AppConfig.Flavor.God4Kids)
            {
                // Records the stored unlock flag so OnChangeUnlockStatus can compare later changes
                // against it.
                isUnlockStatusLast = Settings.HasFlag(Settings.UnlockAllLessons);
                buttonPos.y -= CyvibexController.padding * 1.5f;
                var boxSize= new Vector2(btnWithLabelSize.x, btnWithLabelSize.y*1f);
                Color checkboxColor= ColorUtils.buttonColors[CyvibexController.ButtonColors.Green];
                CheckBoxWithLabel.AddSomeCheckBox(Settings.UnlockAllLessons, scrollAreaTrf.gameObject, ref buttonPos, OnChangeUnlockStatus, boxSize, checkboxColor, Localization.Translate(Settings.UnlockAllLessons));

                supportUsBtn = CreateButtonWithLabel(CyvibexController.ButtonTypes.Donate, "Donate", ref buttonPos, id =>
                {
                    OnClickDonateBtn();
                }, CyvibexController.ButtonColors.Yellow);
            }

            if(CyvibexController.isStandalone)
            {
                buttonPos.y-= CyvibexController.padding*0.25f;
                string rsBtnTitle= Localization.Translate("ResetAllResults");
                CreateButtonWithLabel(CyvibexController.ButtonTypes.Clean, rsBtnTitle, ref buttonPos, id=>{
                                                    // In the confirmation dialog, index 0 is "OK".
                                                    DialogM.Show("warning", rsBtnTitle, 
                                                                 Localization.Translate("ResultsWillBeDeleted"), new string[]{"OK", "Cancel"});
                                                    // Any answer unsubscribes, so no handler stays
                                                    // attached to DialogM for later dialogs. Only OK
                                                    // wipes total scores and local lesson results, and
                                                    // it sets isWasResetResults, which makes
                                                    // OnClickHomeBtn refresh Home.
                                                    DialogM.SubscribeToButtonClick(idx=>{
                                                        if(idx==0)
                                                        {
                                                           Scores.InitTotalScores(true, true);
                                                           LessonResult.RemoveAllFromLocal();
                                                           isWasResetResults= true;
                                                        }
                                                        DialogM.UnSubscribeToButtonClick();
                                                    });
                                                }, btnListColor);

                buttonPos.y-= CyvibexController.padding*0.25f;
                CreateButtonWithLabel(CyvibexController.ButtonTypes.CloseApp, "ExitFromApp", ref buttonPos, id=>{
                                                    PlatformAPIs.ExitFromApp();
                                                }, btnListColor);
            }

            // This runs after every list button exists and gives all their texts the one size
            // minFontSize, so the rows match.
            foreach(var obj in buttonTexts)
                obj.FontSize(minFontSize);

            // Teacher mode starts on exactly when the stored role string equals the teacher role's
            // name.
            bool togglerMode= Settings.PlayerRole==Account.Role.teacher.ToString();

            // A stored teacher role keeps the toggle available even when the feature flag disables
            // it. In every case, AppConfig must also enable teacher mode.
            if(!Features.HasFlag("disableTeacherMode") || togglerMode)
            if(AppConfig.EnableTeacherMode)
            {
                Vector2 sizeTg= new Vector2(80f, 45f);
                // The toggle sits in the left column, below the last row by half a row, half the
                // toggle and three paddings.
                teacherModeTg= ToggleS.Create(transform, new Vector3(buttonXpos, buttonPos.y-btnWithLabelSize.y/2f-sizeTg.y/2f-3*CyvibexController.padding, -1f), sizeTg,
                                              togglerMode ? ToggleS.States.On : ToggleS.States.Off);
                var tgLabel= UTextCreate.CreateUiTextGO(gameObject, "TeacherModeLabel");
                                // The label has full alpha when the toggle is on and 0.55 when it
                                // is off. The toggle callback reapplies the same formula.
                                tgLabel.color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TextDefault] * new Vector4(1f, 1f, 1f, teacherModeTg.State==ToggleS.States.On ? 1.0f : 0.55f);
                tgLabel.TextContainerSize= new Vector2(CyvibexController.ScreenWidth/2 - 2*CyvibexController.padding, 70f);
                tgLabel.text= Localization.Translate("TeacherMode");
                tgLabel.alignment= TextAnchor.MiddleLeft;
                tgLabel.FontSize(fdMusicLabel);
                tgLabel.transf.localPosition= new Vector3(teacherModeTg.transform.localPosition.x + sizeTg.x/2f + tgLabel.TextContainerSize.x/2f + CyvibexController.padding,
                                                        teacherModeTg.transform.localPosition.y,
                                                        -1f);
                // Named "TeacherModeLabel" so that Update also flips the toggle when the label is
                // tapped.
                var collider= tgLabel.gameObj.AddComponent<BoxCollider>();
                collider.size= new Vector3(tgLabel.TextContainerSize.x, tgLabel.TextContainerSize.y, 1f) / tgLabel.transf.localScale.x;
                // Each toggle sets the in-memory account role, dims or brightens the label, stores
                // the role string and sets the TeacherMode flag. The role must be assigned before
                // Settings.PlayerRole reads it back.
                teacherModeTg.SubscribeOnToggling(()=>{
                    Account.Current.role= teacherModeTg.State==ToggleS.States.On ? Account.Role.teacher : Account.Role.child;
                    tgLabel.color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TextDefault] * new Vector4(1f, 1f, 1f, teacherModeTg.State==ToggleS.States.On ? 1.0f : 0.55f);
                    Settings.PlayerRole= Account.Current.role.ToString();
                    Settings.SetFlag(Settings.TeacherMode, teacherModeTg.State==ToggleS.States.On);
                });
            }

            // Shown only when the feature flag does not hide it, PlayerPrefs reports HaveBTLesson
            // above zero, and the notify button exists, because that button's width sizes the
            // checkbox.
            if(!Features.HasFlag("hideBTCheckboxInSettings") && PlayerPrefs.GetInt("HaveBTLesson") > 0 && butNotify != null)
            {
                Vector2 checkBoxAreaSize= new Vector2(butNotify.ButtonWidth, 45f);
                var toggle= CheckBoxWithLabel.CreateObj("btLabelCheckBox", scrollAreaTrf, checkBoxAreaSize, Localization.Translate("BTLabels"));
                // Placed vertically halfway between the last list row and the navigation button
                // row.
                toggle.Transf.localPosition= new Vector3(0f, buttonPos.y + (naviBtnPosY - buttonPos.y)/2f, -1f);
                toggle.SubscribeToToggleCheck(OnToggleSomeCheckBox, "btLabel");
                // The initial state comes from the TeacherMode flag and is kept for comparison in
                // OnToggleSomeCheckBox.
                btCheckBoxState= Settings.HasFlag(Settings.TeacherMode);
                if(btCheckBoxState)
                    toggle.Check();
            }

            // This button calls LoadSettings(true). It is visible only in developer mode, and is
            // kept in buttonExSettings so LongClickOnMusic can show or hide it.
            var naviButt= ButtonS_UI.CreateButtonS(scrollAreaTrf, new Vector3(naviBtnPosX - 2f*CyvibexController.padding, naviBtnPosY, -CyvibexController.padding), CyvibexController.ButtonTypes.Settings, Vector2.zero, CyvibexController.ButtonColors.Yellow);
            naviButt.SubscribeOnButtonClick((int id)=> { CyvibexController.LoadSettings(true); } );

            // Runs after the notify, paper and activation-code buttons exist, because it can only
            // adjust buttons that were created.
            EnableSysSceneButtons();

            buttonExSettings= naviButt.gameObject;

            if(Settings.DeveloperMode)
                buttonExSettings.SetActive(true);
            else
                buttonExSettings.SetActive(false);

            // Sets the sound button's look from the soundOn value read at the start.
            UpdateButtons();

            // Asks Unity to release loaded assets that are no longer referenced, once the panel is
            // fully built.
            Resources.UnloadUnusedAssets();
            BackController.isBackPrevent= false;
        }

        /// <summary>
        /// A call whose value differs from the previous one sets isChangeUnlockStatus true, and a
        /// call repeating it sets false. Starting from false, toggling to true and then back to
        /// false leaves it true after both calls. The flag is persisted immediately.
        /// </summary>
        private void OnChangeUnlockStatus(bool value)
        {
            isChangeUnlockStatus = value == isUnlockStatusLast ? false : true;
            isUnlockStatusLast = value;
            Settings.SetFlag(Settings.UnlockAllLessons, value);
        }

        /// <summary>
        /// Opens the donate screen and destroys the panel, so leaving this way skips
        /// OnClickHomeBtn.
        /// </summary>
        private void OnClickDonateBtn()
        {
            G4kDonateOrGift.ShowDonateOrGiftScreen(true);
            Destroy(gameObject);
        }

        bool btCheckBoxState;

        /// <summary>
        /// NeedIconsLabelUpdate becomes true when the new state differs from the state the panel
        /// opened with. The check writes both the persisted TeacherMode flag and the controller's
        /// runtime flag.
        /// </summary>
        private void OnToggleSomeCheckBox(bool isCheck, string flag)
        {
            CyvibexController.NeedIconsLabelUpdate= !(btCheckBoxState == isCheck);
            Settings.SetFlag(Settings.TeacherMode, isCheck);
            CyvibexController.IsTeacherMode = isCheck;
        }

        private void OnSwitchMusicButton(bool isSWOn)
        {
           CyvibexController.SwitchMusicPlayback(isSWOn);
        }

        /// <summary>
        /// Notify and paper are enabled only when their system scenes are downloaded. The
        /// activation-code button is disabled once a code is stored and gift codes are off;
        /// otherwise it keeps its created state.
        /// </summary>
        void EnableSysSceneButtons()
        {
            if(butNotify != null)
                butNotify.EnableButtonUI(Lesson.IsSystemSceneDownloaded(CyvibexController.SystemLesson.NotifyScene));
            if(butPaper != null)
                butPaper.EnableButtonUI(Lesson.IsSystemSceneDownloaded(CyvibexController.SystemLesson.PaperScene));
            if(butActCode != null)
            {
                if(!string.IsNullOrEmpty(Settings.ActivationCode) && !(CyvibexController.enableGiftCodes))
                    butActCode.EnableButtonUI(false);
            }
        }
        /// <summary>
        /// Fired by the hidden Music-then-Home gesture. It flips developer mode, shows or hides the
        /// navigation button, re-localizes texts and refreshes Home if it exists. It then creates
        /// the dev panel, or destroys it unless auto test is running.
        /// </summary>
        private void LongClickOnMusic()
        {
            Settings.DeveloperMode= !Settings.DeveloperMode;
            buttonExSettings.gameObject.SetActive(Settings.DeveloperMode);
            CyvibexController.mainScript.UpdateLocalizableTexts();
            if(HomeScene.isGameObject)
            {
                HomeScene.Instance.RefreshScene(true, true);
            }
            if(Settings.DeveloperMode)
                DevPanel.Instance.CreatePanel();
            else
                if(!Settings.AutoTest) DevPanel.DestroyInstance();
        }

        /// <summary>
        /// Fired by the Sound-then-Home gesture. AccelerateTest is computed from AutoTest before
        /// SwitchAutoTest receives the opposite value. The dev panel is created only if AutoTest
        /// reads true afterwards.
        /// </summary>
        private void LongClickOnSound()
        {
            Settings.AccelerateTest= !Settings.AutoTest;
            AutoTest.SwitchAutoTest(!Settings.AutoTest);
            if(Settings.AutoTest)
                DevPanel.Instance.CreatePanel();
        }

        /// <summary>
        /// List buttons are green in the God4Kids flavor and blue otherwise.
        /// </summary>
        private CyvibexController.ButtonColors btnListColor = AppConfig.flavor == AppConfig.Flavor.God4Kids ? CyvibexController.ButtonColors.Green : CyvibexController.ButtonColors.Blue;

        /// <summary>
        /// Seconds Home must be held after three label taps before the long click fires.
        /// </summary>
        float pressTimeout= 2.0f;
        /// <summary>
        /// The longest allowed gap, in seconds, between label taps. Update raises it to 2.0 after
        /// the third tap, and sets it to 1.0 on a Home press or a tap on any other collider.
        /// </summary>
        float clickTimeout= 0.5f;

        /// <summary>
        /// Saves the scale before enlarging the label by 10% in x and y. It restores only when the
        /// saved x exceeds 0.01, because the field starts as the zero vector and a restore before
        /// any enlarge would otherwise shrink the label to nothing.
        /// </summary>
        void scaleMusicLabel(bool doScale)
        {
            if(doScale)
            {
                musicLabelScale= musicTextMesh.transf.localScale;
                musicTextMesh.transf.localScale= new Vector3(musicLabelScale.x*1.1f, musicLabelScale.y*1.1f, musicLabelScale.z);
            }
            else
            {
                if(musicLabelScale.x > 0.01f)
                    musicTextMesh.transf.localScale= musicLabelScale;
            }
        }

        /// <summary>
        /// Same enlarge and restore rule as scaleMusicLabel, applied to the sound label.
        /// </summary>
        void scaleSoundLabel(bool doScale)
        {
            if(doScale)
            {
                soundLabelScale= soundTextMesh.transf.localScale;
                soundTextMesh.transf.localScale= new Vector3(soundLabelScale.x*1.1f, soundLabelScale.y*1.1f, soundLabelScale.z);
            }
            else
            {
                if(soundLabelScale.x > 0.01f)
                    soundTextMesh.transf.localScale= soundLabelScale;
            }
        }

        /// <summary>
        /// If a long click has just fired, this click is consumed and the panel stays open;
        /// bLongClick is cleared so the next click works. IfLangNotAcceptableSwitchToDefault is
        /// first in the || chain, so it runs on every Home click.
        /// </summary>
        protected override void OnClickHomeBtn(string id)
        {
            if(bLongClick)
            {
                bLongClick= false;
                return;
            }

            if(Settings.IfLangNotAcceptableSwitchToDefault() || isWasResetResults || isChangeUnlockStatus)
            {
                HomeScene.Instance.RefreshScene();
            }
            CyvibexController.LoadHome();
            Destroy(gameObject);
        }

        /// <summary>
        /// Local copy of Settings.SoundOn that drives the sound button's look.
        /// </summary>
        bool soundOn;
        GameObject buttonExSettings;

        /// <summary>
        /// Counts consecutive taps on each label; reaching 3 arms the gesture that Home completes.
        /// </summary>
        int numberMusicClick= 0;
        int numberSoundClick= 0;

        ButtonS_UI butNotify, butPaper, butActCode;
        ToggleS teacherModeTg;

        Transform musicButtTrf;

        float labelXpos, allObjShiftPosY;

        ButtonS_UI supportUsBtn;

        bool isChangeUnlockStatus;
        bool isUnlockStatusLast;

        /// <summary>
        /// Time the armed Home press began, compared against pressTimeout.
        /// </summary>
        float timestamp= 0f;
        float timestampS= 0f;
        /// <summary>
        /// Time of the last tap on each label, compared against clickTimeout.
        /// </summary>
        float musicClickTime= 0;
        float soundClickTime= 0;
        /// <summary>
        /// clickedHome stays true while an armed Home press is held. clickedMusic and clickedSound
        /// stay true while a tap sequence on that label is open.
        /// </summary>
        bool clickedHome= false;
        bool clickedMusic= false;
        bool clickedSound= false;
        /// <summary>
        /// Set when the gesture fires, so OnClickHomeBtn ignores the Home click that comes from the
        /// same press.
        /// </summary>
        bool bLongClick= false;

        /// <summary>
        /// Scales saved before enlarging; they stay zero until the first enlarge.
        /// </summary>
        Vector3 musicLabelScale;
        Vector3 soundLabelScale;

        /// <summary>
        /// Set only by confirming the results reset; it tells OnClickHomeBtn to refresh Home.
        /// </summary>
        bool isWasResetResults;

        ISunText musicTextMesh;
        ISunText soundTextMesh;
        ButtonS_UI soundBtn;

        float buttonXpos;

        MusicButtonController musicButtonCtrl;

        /// <summary>
        /// On mouse down, casts a ray from the main camera through InputS.mousePosition and reacts
        /// to the collider name it hits. Taps that hit nothing change no state.
        /// </summary>
        void Update()
        {
            if(Input.GetMouseButtonDown(0))
            {
                var ray = CyvibexController.mainCamera.ScreenPointToRay(InputS.mousePosition);
                var hit= new RaycastHit();
            if (Physics.Raycast(ray, out hit, CyvibexController.RayDistance))
            {
                // A Home press counts only when a label has exactly three taps, and music is
                // checked first. Clearing clickedMusic or clickedSound stops the tap timeout below
                // from cancelling the sequence during the hold.
                if(hit.collider.name == "Home")
                {
                    Debug.Log("numberMusicClick = "+numberMusicClick.ToString());
                    if(numberMusicClick == 3)
                    {
                        timestamp= timestampS= Time.time;
                        clickedHome= true;
                        clickedMusic= false;
                        clickTimeout= 1.0f;
                    }
                    else
                        if(numberSoundClick == 3)
                        {
                            timestamp= timestampS= Time.time;
                            clickedHome= true;
                            clickedSound= false;
                            clickTimeout= 1.0f;
                        }
                }
                else
                    if(hit.collider.name == "MusicLabel")
                    {
                        musicClickTime= Time.time;
                        clickedMusic= true;
                        clickedSound= false;
                        numberMusicClick++;
                        // The third tap enlarges the label and gives 2 seconds to reach Home.
                        if(numberMusicClick == 3)
                        {
                            clickTimeout= 2.0f;
                            scaleMusicLabel(true);
                        }
                    }
                    else
                        if(hit.collider.name == "SoundLabel")
                        {
                            soundClickTime= Time.time;
                            clickedSound= true;
                            clickedMusic= false;
                            numberSoundClick++;
                            if(numberSoundClick == 3)
                            {
                                clickTimeout= 2.0f;
                                scaleSoundLabel(true);
                            }
                        }
                        else if(hit.collider.name == "TeacherModeLabel")
                        {
                            // The label with this name is created only together with the toggle,
                            // so a tap flips whatever state the toggle currently has.
                            if(teacherModeTg.State==ToggleS.States.Off)
                                teacherModeTg.SetState(ToggleS.States.On);
                            else
                                teacherModeTg.SetState(ToggleS.States.Off);
                        }
                        else
                        {
                            // A tap on any other collider cancels both sequences. Labels stay
                            // enlarged while Home is held.
                            numberMusicClick= 0;
                            numberSoundClick= 0;
                            clickTimeout= 1.0f;
                            if(!clickedHome)
                            {
                                scaleMusicLabel(false);
                                scaleSoundLabel(false);
                            }
                        }
            }
            }
            // Example: music taps at 0, 0.3 and 0.6 s, then Home pressed at 1.5 s (within 2.0 s of
            // the last tap); if Home is still held after 3.5 s, the music long click fires. The
            // early return skips the checks below for this frame.
            if(clickedHome && Time.time - timestamp > pressTimeout)
                if(numberMusicClick > 0)
                {
                    clickedHome= false;
                    LongClickOnMusic();
                    bLongClick= true;
                    scaleMusicLabel(false);
                    numberMusicClick= 0;
                    return;
                }
                else
                    if(numberSoundClick > 0)
                    {
                        clickedHome= false;
                        LongClickOnSound();
                        bLongClick= true;
                        scaleSoundLabel(false);
                        return;
                    }

            // A sequence expires when the time since its last tap exceeds clickTimeout, which
            // resets the count and the label's scale.
            if(clickedMusic && Time.time - musicClickTime > clickTimeout)
            {
                clickedMusic= false;
                numberMusicClick= 0;
                scaleMusicLabel(false);
                return;
            }

            if(clickedSound && Time.time - soundClickTime > clickTimeout)
            {
                clickedSound= false;
                numberSoundClick= 0;
                scaleSoundLabel(false);
                return;
            }

            // Releasing Home before pressTimeout cancels the gesture: both labels are restored and
            // the music count is cleared.
            if(Input.GetMouseButtonUp(0))
            {
                if(clickedHome)
                {
                    scaleMusicLabel(false);
                    scaleSoundLabel(false);
                    numberMusicClick= 0;
                }
                clickedHome= false;

            }
        }

        /// <summary>
        /// Shows the sound button as on or off to match soundOn.
        /// </summary>
        void UpdateButtons()
        {
            if(soundOn)
            {
                soundBtn.SetButtonOn();
                return;
            }

            soundBtn.SetButtonOff();
        }
    }
}
