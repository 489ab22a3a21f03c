/*
 * Builds the "about the app" panel and its buttons. CreateSceneInstance sizes a bordered panel to
 * the screen minus padding and attaches an InfoScene component. It then builds the base scene and
 * calls InitScene. InitScene stacks labelled buttons inside a child "Buttons" transform. The
 * share, rate, teacher stats and support buttons and the row of social icons appear only when
 * AppConfig.EnableShareButtons is on. EnableSysSceneButtons then enables the share, rate and
 * support buttons according to whether their system scenes are downloaded, and a social icon opens
 * its page only after a captcha is passed.
 */
using System;
using UnityEngine;
using Cyvibex.Controllers;
using Cyvibex.Common;
using Cyvibex.Utils;
using Cyvibex.Handlers;
using Cyvibex.L10n;
using Cyvibex.TaskScripts.Common;
using Dbg = Cyvibex.Utils.Dbg;

namespace Cyvibex.Scenes
{
    /// <summary>
    /// Класс, который создает игровую сцену "О приложении"
    /// </summary>
    public class InfoScene : ScrollArea
    {
        private GameObject buttonExSettings;
        /// <summary>
        /// Share, rate and support buttons are kept so EnableSysSceneButtons can toggle them. Each
        /// stays null when its creation branch is skipped, and that method checks for null.
        /// CreateSocialButtons also reads the share button's width.
        /// </summary>
        private ButtonS_UI butShare, butRate, supportUsBtn = null;

        /// <summary>
        /// Filled by CreateSocialButtons and read again by OnClickSocialBtns to match the name of a
        /// clicked icon.
        /// </summary>
        private string[] socialNames = null;

        /// <summary>
        /// Hides the base static creator. The panel is the screen minus one padding on each side,
        /// e.g. width 1080 with padding 20 gives 1040.
        /// </summary>
        public static new GameObject CreateSceneInstance(string sTitle)
        {

            float sceneWidth, sceneHeight;
            sceneWidth = CyvibexController.ScreenWidth - CyvibexController.padding * 2;
            sceneHeight = CyvibexController.ScreenHeight - CyvibexController.padding * 2;
            Vector2 sceneSize = new Vector2(sceneWidth, sceneHeight);

            Transform parentTrf = CyvibexController.oObjects.transform;
            // The same base position is passed to the panel sprite and to CreateBaseObj.
            Vector3 basePos = new Vector3(0, 0, -200f);

            Component goComponent = SunSprite.CreateSpriteFromCollection("InfoPanel", parentTrf, sceneSize,
                                                "ButtonIconCollection", "panelBorder", false, false, 0.5f, 1,
                                                TaskUtils.Anchor.MiddleCenter);
            goComponent.transform.localPosition = basePos;

            InfoScene scr = goComponent.gameObject.AddComponent<InfoScene>();
            // Navigation button centre sits two paddings plus half a button above the bottom edge,
            // e.g. height 1880, padding 20, button height 100 gives -940 + 40 + 50 = -850. It is
            // set before CreateBaseObj runs.
            scr.naviBtnPosY = -sceneSize.y / 2 + CyvibexController.padding * 2 + scr.buttonSize.y / 2;
            scr.CreateBaseObj("InfoScene", parentTrf, basePos, sceneSize, sTitle);

            // InitScene places content from the title and bottom area positions, so it runs after
            // CreateBaseObj has built the base scene.
            scr.InitScene();

            return scr.gameObject;
        }

        protected void InitScene()
        {
            // The role is stored as text, so it is compared with the enum member's name.
            bool isTeacher = Common.Settings.PlayerRole == Models.Account.Role.teacher.ToString();

            //Создаем ScrollArea для кнопок
            buttonShiftYpos = CyvibexController.padding * 2;
            // Container for all buttons, placed at the bottom of the title and slightly in front
            // of the panel.
            scrollAreaTrf = new GameObject("Buttons").transform;
            scrollAreaTrf.SetParent(transform);
            scrollAreaTrf.localPosition = new Vector3(0, titleBottomYPos, -2f);

            //Создаем кнопки
            Vector3 btnShift = new Vector3(0, btnWithLabelSize.y / 2 - CyvibexController.padding, -1f);
            CreateButtonWithLabel(CyvibexController.ButtonTypes.About, "About", ref btnShift, (id) => CyvibexController.LoadAbout(), CyvibexController.ButtonColors.Blue);
            CreateButtonWithLabel(CyvibexController.ButtonTypes.Rules, "HowToPlay", ref btnShift, (id) => CyvibexController.LoadHowToPlay(), CyvibexController.ButtonColors.Blue);
            CyvibexController.ButtonTypes shareBtnType = Application.platform == RuntimePlatform.Android ? CyvibexController.ButtonTypes.Share2 : CyvibexController.ButtonTypes.Share;
            // Cleared so buttons whose branches are skipped stay null for EnableSysSceneButtons.
            butShare = null; butRate = null; supportUsBtn = null;
            if (AppConfig.EnableShareButtons)
            {
                // The share and rate handlers load their own scene and destroy this panel. The
                // teacher stats handler opens a configured link and keeps the panel.
                butShare = CreateButtonWithLabel(shareBtnType, "ShareWithFriends", ref btnShift, (id) => { CyvibexController.LoadShareScene(); Destroy(gameObject); }, CyvibexController.ButtonColors.Blue);
                if (!Features.HasFlag("hideRateButton"))
                {
                    butRate = CreateButtonWithLabel(CyvibexController.ButtonTypes.Rate, "RateApp", ref btnShift, (id) => { CyvibexController.LoadRateScene(); Destroy(gameObject); }, CyvibexController.ButtonColors.Blue);
                }
                if (isTeacher) //Кнопка teacher Stat.
                    CreateButtonWithLabel(CyvibexController.ButtonTypes.Stat, "TeacherStats", ref btnShift, (id) => { Application.OpenURL(Features.GetString("urlTeachersStat", "https://cyvibex.example")); }, CyvibexController.ButtonColors.Blue);

                if (!Features.HasFlag("hideSupportUsBtn"))
                {
                    supportUsBtn = CreateButtonWithLabel(CyvibexController.ButtonTypes.Donate, "SupportUs", ref btnShift, (id) => { OnClickDonateBtn(); }, CyvibexController.ButtonColors.Yellow);
                }

                //Добавляем ссылки на соц. страницы
                CreateSocialButtons(bottomAreaTopYPos + 155);
            }

            // Every label gets the same minimum font size so the texts stay uniform.
            foreach (ISunText ut in buttonTexts)
                ut.FontSize(minFontSize);

            // Only the teacher layout gets a scroller. Visible height runs from the title bottom
            // down to the social row, and content height is the btnShift travel plus one button.
            // For example, btnShift.y of -900 with a button height of 150 gives a panel height of
            // 1050.
            if (isTeacher)
            {
                float panelHeight = Mathf.Abs(btnShift.y) + btnWithLabelSize.y;
                float scrollerWebSize = titleBottomYPos - (bottomAreaTopYPos + 155);
                AddScroller(scrollAreaTrf.gameObject, new Vector2(CyvibexController.ScreenWidth, scrollerWebSize), true);
                scrollingHelper.UpdateContentSize(new Vector2(scrollViewSize.x, panelHeight));
            }
            // Runs after creation because it only touches buttons that exist.
            EnableSysSceneButtons();

            Resources.UnloadUnusedAssets();
            // Allows the back action again once the scene is built.
            BackController.isBackPrevent = false;
        }

        /// <summary>
        /// The support button depends on the lab scene because OnClickDonateBtn opens that scene in
        /// donation mode.
        /// </summary>
        public void EnableSysSceneButtons()
        {
            if (butShare != null)
                butShare.EnableButtonUI(Lesson.IsSystemSceneDownloaded(CyvibexController.SystemLesson.ShareScene));
            if (butRate != null)
                butRate.EnableButtonUI(Lesson.IsSystemSceneDownloaded(CyvibexController.SystemLesson.RateScene));

            if (supportUsBtn != null)
                supportUsBtn.EnableButtonUI(Lesson.IsSystemSceneDownloaded(CyvibexController.SystemLesson.LabScene));
        }
        /// <summary>
        /// Builds the social row: a collider area, separator lines above and below, a "follow us"
        /// caption and evenly spaced icons. Any exception is only logged, which can leave a partly
        /// built row.
        /// </summary>
        private void CreateSocialButtons(float posY)
        {
            try
            {

                // Russian reads the list from a key with a ".ru" suffix, and other languages use
                // the plain key.
                string locSuffix = Common.Settings.Language != "ru" ? "" : ".ru";
                socialNames = Features.GetString("socialPagesList" + locSuffix, string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                // An empty feature string splits into an empty array, which selects the four
                // built-in names.
                if (socialNames == null || socialNames.Length == 0)
                {
                    socialNames = new string[] { "facebook", "instagram", "youtube", "vk" };
                }

                GameObject socialAreaGo = new GameObject("socialArea", typeof(BoxCollider));
                socialAreaGo.transform.SetParent(transform);
                // Width is the share button's width, times 0.75 when there are fewer than four
                // icons, scaled by Clamp01(0.5 / safeAspect). Height is five paddings. For
                // example, width 600 with four icons and aspect 0.5625 gives 600 × 0.889 ≈ 533.
                Vector2 socialWorkArea = new Vector2(butShare.Size.x * (socialNames.Length < 4 ? 0.75f : 1f) * Mathf.Clamp01(0.5f / safeAspect), padding * 5);
                socialAreaGo.GetComponent<BoxCollider>().size = socialWorkArea;
                socialAreaGo.transform.localPosition = new Vector3(0, posY - socialWorkArea.y / 2 - padding * 4.5f, -padding);

                GameObject lineGo = TaskUtils.CreatePanel(socialAreaGo.transform, new Vector3(0, socialWorkArea.y / 2 + padding * 4.5f, -5),
                                                          new Vector2(Size.x - padding * 6, padding * 0.1f), 0, CyvibexController.CyvibexColors.BrownTransp, 0, CyvibexController.CyvibexColors.Red);
                lineGo.name = "line";
                // The duplicate line is moved below the icons, so the row sits between two
                // separators.
                GameObject lineDuplGo = GameObject.Instantiate(lineGo, socialAreaGo.transform);
                lineDuplGo.transform.localPosition = new Vector3(0, -socialWorkArea.y / 2 - padding * 2, -5);

                ISunText followTxt = UTextCreate.CreateUiTextGO(socialAreaGo, "Socials", true);
                followTxt.TextContainerSize = new Vector2(Size.x * 0.9f, 45f);
                followTxt.canvasOverrideSorting = true;
                followTxt.FontSize(30);
                followTxt.color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TextDefault];
                followTxt.transf.localPosition = new Vector3(0, socialWorkArea.y / 2 + padding * 2.5f, -1f);
                followTxt.alignment = TextAnchor.LowerCenter;
                followTxt.text = Localization.Translate("follow_us");


                int iconsNum = socialNames.Length;
                GameObject framePrefab = Resources.Load("Prefabs/Collections/FrameCollection") as GameObject;
                tk2dSlicedSprite[] socIcons = new tk2dSlicedSprite[iconsNum];
                if (framePrefab != null)
                {
                    for (int i = 0; i < iconsNum; i++)
                    {
                        GameObject frameObj = GameObject.Instantiate(framePrefab, socialAreaGo.transform);
                        if (frameObj != null)
                        {
                            socIcons[i] = frameObj.GetComponent<tk2dSlicedSprite>();
                            socIcons[i].anchor = tk2dBaseSprite.Anchor.MiddleCenter;
                            socIcons[i].borderBottom = socIcons[i].borderLeft = socIcons[i].borderRight = socIcons[i].borderTop = 0;

                            // The object is named after the social name so the click handler can
                            // match it against socialNames. The sprite changes only when the
                            // collection has a sprite with that name, otherwise the prefab's
                            // default stays.
                            frameObj.name = socialNames[i];
                            if (socIcons[i].GetSpriteIdByName(socialNames[i]) > -1)
                            {
                                socIcons[i].SetSprite(socialNames[i]);
                            }
                            Vector2 socSpriteSize = new Vector2(socialWorkArea.y, socialWorkArea.y);
                            socIcons[i].dimensions = socSpriteSize;
                            socIcons[i].color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TextDefault];
                            socIcons[i].scale = Vector3.one * 0.8f;
                            socIcons[i].gameObject.AddComponent<BoxCollider>();
                            // Leftover width is shared out between the icons. For example, a width
                            // of 533 with four icons of 100 gives a gap of 44.3, which puts the
                            // centres at -216.5, -72.2, 72.2 and 216.5, symmetric about zero.
                            float spacing = (socialWorkArea.x - iconsNum * socSpriteSize.x) / (iconsNum - 1);
                            socIcons[i].transform.localPosition = new Vector3(-socialWorkArea.x / 2 + socSpriteSize.x / 2 + (spacing + socSpriteSize.x) * i, -4f, -1f);

                            socIcons[i].gameObject.AddComponent<ButtonS>().SubscribeOnButtonClick(OnClickSocialBtns);
                        }
                        else
                        {
                            Dbg.LogWarning("Create social buttons --- imageObj = null !");
                        }
                    }
                }
                else
                {
                    Dbg.LogWarning("Create social buttons --- imagePref = null !");
                }

            }

            catch (Exception e) { Dbg.LogWarning("Create social buttons --- error: " + e.Message); }

        }
        private void OnClickDonateBtn()
        {
            // The static flag is set before loading so the lab scene opens in donation mode.
            LabScene.DonationMode = true;
            CyvibexController.LoadLabScene();
        }

        /// <summary>
        /// Opens a captcha covering 90% × 80% of the screen. It is created at the centre, and its
        /// second position is 1.1 screen heights lower. The social page is opened only when the OK
        /// callback reports a pass.
        /// </summary>
        private void OnClickSocialBtns(string name)
        {
            string passTxt = Localization.Translate("captcha_social_title");
            string clarTxt = Localization.Translate("captcha_social_note");

            Captcha captcha = Captcha.CreateCaptcha("Captcha", CyvibexController.oObjects.transform,
                new Vector3(0, 0, CyvibexController.naviBarPosZ - CyvibexController.padding),
                new Vector3(0, -CyvibexController.ScreenHeight * 1.1f, CyvibexController.naviBarPosZ - CyvibexController.padding),
                new Vector2(CyvibexController.ScreenWidth * 0.9f, CyvibexController.ScreenHeight * 0.8f),
                passTxt,
                clarTxt,
                "OK", "123456789.0<");
            captcha.SubscribeToOkButtonClick((passed) =>
            {

                if (passed)
                {
                    string url = string.Empty;
                    // A name not found in socialNames leaves the link empty, so nothing is opened.
                    for (int i = 0; i < socialNames.Length; i++)
                    {
                        if (name == socialNames[i])
                        {
                            url = "https://cyvibex.example/to/" + name;
                            break;
                        }
                    }

                    if (!string.IsNullOrEmpty(url))
                    {
                        Application.OpenURL(url);
                    }
                }
            });
        }

        /// <summary>
        /// Коллбэк на нажатие на кнопку "Назад" на навигационной панели
        /// </summary>
        /// <param name="id"></param>
        protected override void OnClickHomeBtn(string id)
        {
            CyvibexController.LoadHome(false);
            // The home scene is loaded first, then this panel is removed.
            Destroy(gameObject);        // Уничтожим текущую сцену.
        }
    }
}
