/*
 * Builds and drives the app's standard rounded button: a tk2d sliced sprite from a prefab, with an
 * optional icon sprite, custom texture quad, white outline, caption and offline marker. A static
 * table maps each button type to an icon name, default size, icon scale, flip and quarter-turn
 * rotation, and the CreateButtonS overloads read it to size and decorate a fresh prefab instance.
 * After creation, the properties resize the button, swap icons with a shrink-and-grow tween,
 * change captions, and fade colours between normal and disabled palettes. Tween handles are stored
 * per instance, so each new fade or swap finishes or kills the previous one, and OnDestroy kills
 * them. Timer and rotation helpers hand off to CircleTimerScript and RotateHandler components on
 * the same object.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using Cyvibex.Utils;
using Cyvibex.TaskScripts.Common;

namespace Cyvibex.Handlers
{
    public class ButtonS_UI : ButtonS
    {
        #region button types available
        /// <summary>
        /// Font size shared by all buttons. Every call of the full CreateButtonS overload
        /// overwrites it, and CreateCaptionText reads it whenever a caption is made. A caption
        /// added later through ButtonCaptionText therefore uses the size of the most recently
        /// created button, not of this one.
        /// </summary>
        private static int _fontMaxSize = 45;
        /// <summary>
        /// Built once in the static initializer, and every lookup by type in this class indexes it
        /// directly, so a type missing here throws KeyNotFoundException at that lookup. Several
        /// types share one icon and differ only by scale, flip or rotation: Prev is nextIcon
        /// mirrored, and Upload is arrowIcon turned by one quarter.
        /// </summary>
        public static Dictionary<CyvibexController.ButtonTypes, Button_Type> buttonTypes = new Dictionary<CyvibexController.ButtonTypes,Button_Type>()
        {
            {CyvibexController.ButtonTypes.NoIcon, SetButtonType()},	//Кнопка без иконки
            {CyvibexController.ButtonTypes.CustomIcon, SetButtonType("customIcon")},//"Кнопка с кастомной иконкой"
            {CyvibexController.ButtonTypes.Forward,     SetButtonType("arrowIcon")},//"Кнопка бежать вперед"
            {CyvibexController.ButtonTypes.ForwardBigBlu,SetButtonType(iconName: "arrowIcon", key: "ForwardBigBlu")},//"Кнопка вперед большая синяя"
            {CyvibexController.ButtonTypes.Backward,    SetButtonType(iconName: "arrowIcon", key: "Backward", flip: true)},//"Кнопка бежать назад"
            {CyvibexController.ButtonTypes.Bible,       SetButtonType("bibleIcon")},//"Кнопка Библия"
            {CyvibexController.ButtonTypes.Bug,         SetButtonType("bugIcon")},//"Кнопка баг-репорт"	
            {CyvibexController.ButtonTypes.Bin,         SetButtonType("binIcon")},//"Кнопка удалить" 
            {CyvibexController.ButtonTypes.EditPen,     SetButtonType("editPenIcon")},//"Иконка кнопки перо"
            {CyvibexController.ButtonTypes.Chat,        SetButtonType("chatIcon")},//"Кнопка чат"
            {CyvibexController.ButtonTypes.CheckMark,   SetButtonType("checkMarkIcon")},//"Кнопка галочка"
            {CyvibexController.ButtonTypes.Clean,       SetButtonType("cleanIcon")},//"Кнопка очистить экран"
            {CyvibexController.ButtonTypes.Close,       SetButtonType("closeIcon", key: "Close", btnSize: new Vector2(45,45), iconScale: 1.2f)},//"Кнопка закрыть"
            {CyvibexController.ButtonTypes.CloseApp,    SetButtonType("closeAppIcon")},//"Кнопка закрыть приложение"
            {CyvibexController.ButtonTypes.Feedback,    SetButtonType("feedbackIcon")},//"Кнопка отзыв"
            {CyvibexController.ButtonTypes.Flag,        SetButtonType(iconName:"flagIcon", iconScale: 0.9f)},//"Кнопка флаг-страна"
            {CyvibexController.ButtonTypes.FlagSolid,   SetButtonType(iconName:"flagSolidIcon", iconScale: 0.9f)},//"Кнопка флаг-бодрствование"
            {CyvibexController.ButtonTypes.FontSize,     SetButtonType("fontSizeIcon", key: "FontSize", iconScale: 1.1f)},//"Кнопка изменить шрифт"
            {CyvibexController.ButtonTypes.Group,       SetButtonType("groupIcon")},//"Кнопка группа"
            {CyvibexController.ButtonTypes.GroupV,      SetButtonType("groupIcon", rotate:1)},//"Кнопка группа вертикально"
            {CyvibexController.ButtonTypes.Hint,        SetButtonType("hintIcon")},//"Кнопка подсказка Встрой.Браузера"
            {CyvibexController.ButtonTypes.About,       SetButtonType("aboutIcon")},//"Кнопка об авторе"
            {CyvibexController.ButtonTypes.Shop,        SetButtonType("storeIcon")},//"Магазин"
            {CyvibexController.ButtonTypes.Donate,      SetButtonType("donateIcon")},//"Кнопка пожертвовать"
            {CyvibexController.ButtonTypes.Gift,        SetButtonType("giftIcon")},//"Кнопка подарок"
            {CyvibexController.ButtonTypes.Rules,       SetButtonType("rulesIcon")},//"Кнопка правила"
            {CyvibexController.ButtonTypes.Home,        SetButtonType("homeIcon")},//"Кнопка домой"
            {CyvibexController.ButtonTypes.Heart,       SetButtonType("heartIcon")},//"Кнопка медкнижка"
            {CyvibexController.ButtonTypes.Info,        SetButtonType("infoIcon")},//"Кнопка инно"
            {CyvibexController.ButtonTypes.Key,         SetButtonType("keyIcon")},//"Кнопка ключ"
            {CyvibexController.ButtonTypes.ListSearch,  SetButtonType("listSearchIcon")},//"Кнопка поиск-штч"
            {CyvibexController.ButtonTypes.Lock,        SetButtonType("lockIcon")},//"Кнопка замок"
            {CyvibexController.ButtonTypes.Lock2,       SetButtonType("lockIcon2")},//"Кнопка замочек"
            {CyvibexController.ButtonTypes.Music,       SetButtonType("musicIcon")},//"Кнопка музыка"
            {CyvibexController.ButtonTypes.MusicStore,  SetButtonType("musicStoreIcon")},//"Кнопка музыкальный магазин"
            {CyvibexController.ButtonTypes.Notify,      SetButtonType("notifyIcon")},//"Кнопка уведомления"
            {CyvibexController.ButtonTypes.Paper,       SetButtonType("paperIcon")},//"Кнопка бумага"
            {CyvibexController.ButtonTypes.Pause,       SetButtonType("pauseIcon")},//"Кнопка пауза"
            {CyvibexController.ButtonTypes.Play,        SetButtonType("playIcon")},//"Кнопка плей"
            {CyvibexController.ButtonTypes.Stop,        SetButtonType("stopIcon")},//"Кнопка стоп"
            {CyvibexController.ButtonTypes.Shuffle,     SetButtonType("shuffleIcon")},//"Кнопка перемешать"
            {CyvibexController.ButtonTypes.Loop,        SetButtonType("loopIcon")},//"Кнопка повтор"
            {CyvibexController.ButtonTypes.LoopOne,     SetButtonType("loopOneIcon")},//"Кнопка повтор одного"
            {CyvibexController.ButtonTypes.Next,        SetButtonType(iconName: "nextIcon", iconScale: 0.9f, key: "Next")},//"Кнопка след"
            {CyvibexController.ButtonTypes.Prev,        SetButtonType(iconName: "nextIcon", iconScale: 0.9f, key: "Prev", flip:true)},//"Кнопка пред"
            {CyvibexController.ButtonTypes.Rewind,      SetButtonType(iconName: "rewindIcon", iconScale: 0.9f, key: "Next")},//" перемотать "
            {CyvibexController.ButtonTypes.RewindBack,  SetButtonType(iconName: "rewindIcon", iconScale: 0.9f, key: "Prev", flip:true)},//" назад "
            {CyvibexController.ButtonTypes.Question,    SetButtonType("questionIcon")},//"Кнопка вопрос"
            {CyvibexController.ButtonTypes.Ru,          SetButtonType("ruIcon")},//"Кнопка выбор языка"
            {CyvibexController.ButtonTypes.Rate,        SetButtonType("rateIcon")},//"Кнопка рейтинг"
            {CyvibexController.ButtonTypes.Replay,      SetButtonType("replayIcon")},//"Кнопка на перехват"
            {CyvibexController.ButtonTypes.Reply,       SetButtonType("replyIcon")},//"Кнопка ответить"
            {CyvibexController.ButtonTypes.Send,        SetButtonType("sendIcon")},//"Кнопка отправить"
            {CyvibexController.ButtonTypes.Settings,    SetButtonType("gearIcon")},//"Кнопка настройки"
            {CyvibexController.ButtonTypes.ShareAndroid,SetButtonType("shareAndroidIcon")},//"Кнопка поделиться Android"
            {CyvibexController.ButtonTypes.ShareiOS,    SetButtonType("shareiOSIcon")},//"Кнопка поделиться iOS"
            {CyvibexController.ButtonTypes.Download,    SetButtonType("arrowIcon", flip:true, rotate:1)},//"Кнопка сохранение файлов"
            {CyvibexController.ButtonTypes.SoundOff,    SetButtonType("soundOffIcon")},//"Кнопка звук выкл"
            {CyvibexController.ButtonTypes.SoundOn,     SetButtonType("soundOnIcon")},//"Кнопка звук вкл"
            {CyvibexController.ButtonTypes.Stat,        SetButtonType("statIcon")},//"Кнопка стат"
            {CyvibexController.ButtonTypes.StoryStore,  SetButtonType("storiesStoreIcon")},//"Кнопка сторисы"
            {CyvibexController.ButtonTypes.Up,          SetButtonType("upIcon")},//"Кнопкаup"
            {CyvibexController.ButtonTypes.UpArrow,     SetButtonType("upArrowIcon")},//"Кнопка up arrow"
            {CyvibexController.ButtonTypes.UserBoy,     SetButtonType("userBoyIcon")},//"Кнопка страничка пользователя"
            {CyvibexController.ButtonTypes.UserGirl,     SetButtonType("userGirlIcon")},//"Кнопка страничка пользователя"
            {CyvibexController.ButtonTypes.BibleHint,   SetButtonType("bibleHintIcon")},//подсказка к Библии

            {CyvibexController.ButtonTypes.Achievement, SetButtonType("achievementIcon")},//"Кнопка Достижения"	
            {CyvibexController.ButtonTypes.Plus,        SetButtonType("plusIcon")},//"Добавить к желаниям"	
            {CyvibexController.ButtonTypes.PlusBold,    SetButtonType("plusBoldIcon")},//"Добавить к желаниям"	
            {CyvibexController.ButtonTypes.Minus,       SetButtonType("minusIcon")},//"Убрать из желаний"	
            {CyvibexController.ButtonTypes.Asterisk,    SetButtonType("asteriskIcon")},//"Звездочка"	
            {CyvibexController.ButtonTypes.Google,      SetButtonType("googleIcon", key:"SignIn", btnSize: new Vector2(45,45), iconScale: 1.2f)},//"Зарегистрироваться"	
            {CyvibexController.ButtonTypes.Zoom,        SetButtonType("zoomIcon", iconScale: 0.8f)},//"Лупа"	
            {CyvibexController.ButtonTypes.Star,        SetButtonType("starIcon", iconScale: 0.5f)},//"Звездочка"	
            {CyvibexController.ButtonTypes.Share,       SetButtonType("shareAndroidIcon")},
            {CyvibexController.ButtonTypes.Share2,      SetButtonType("shareAndroidIcon", key: "Share")},
            {CyvibexController.ButtonTypes.ShareForiOS, SetButtonType("shareiOSIcon")},
            {CyvibexController.ButtonTypes.SendT,       SetButtonType("sendIcon", key: "Send")},
            {CyvibexController.ButtonTypes.SendFile,    SetButtonType("sendIcon")},
            {CyvibexController.ButtonTypes.Upload,      SetButtonType("arrowIcon", rotate:1)},
            {CyvibexController.ButtonTypes.FileList,    SetButtonType("listSearchIcon")},
            {CyvibexController.ButtonTypes.PDF,         SetButtonType("paperIcon")},
            {CyvibexController.ButtonTypes.Facebook,    SetButtonType("facebookIcon")},
            {CyvibexController.ButtonTypes.Sound,       SetButtonType("soundOnIcon")},
            {CyvibexController.ButtonTypes.SmallStop,   SetButtonType("stopIcon", iconScale: 0.7f)},
        };

        /// <summary>
        /// Per-type layout recipe. btnSize is in the same units as the button's rendered size,
        /// iconScale multiplies the icon sprite scale, flip mirrors the icon horizontally, and
        /// rotate counts 90-degree turns about Z.
        /// </summary>
        public struct Button_Type
        {
            public Vector2 btnSize;
            public string iconName;
            public bool flip;
            public float iconScale;
            public string key;
            public int rotate;
        }

        /// <summary>
        /// default(Vector2) is zero, so an omitted size becomes 64x64, and a zero size cannot be
        /// requested through this helper.
        /// </summary>
        private static Button_Type SetButtonType(string iconName = "", string key = "", Vector2 btnSize = default(Vector2), float iconScale = 1f, bool flip = false, int rotate = 0)
        {
            Button_Type t;
            Vector2 size = new Vector2(64, 64);
            t.btnSize = btnSize == Vector2.zero ? size : btnSize;
            t.iconName = iconName;
            t.iconScale = iconScale;
            t.flip = flip;
            t.key = key;
            t.rotate = rotate;
            return t;
        }
        #endregion

        #region fields

        /// <summary>
        /// Current palette entry. EnableButtonEffect reads it to pick the paired normal or disabled
        /// colour, and FadeButtonColor updates it before tweening.
        /// </summary>
        public CyvibexController.ButtonColors buttonColor;
        /// <summary>
        /// Drop shadow object; the texture overload destroys it when the requested background
        /// colour is translucent.
        /// </summary>
        public GameObject shadow;
        /// <summary>
        /// Set only for buttons created with a border width above zero; BorderColor writes through
        /// it.
        /// </summary>
        public LineRenderer border;
        private tk2dSlicedSprite _buttonSprite;
        private tk2dSprite _iconSprite;
        /// <summary>
        /// Offline marker child named "offLine". SetButtonOff shows it, and SetButtonOn and any
        /// icon change through ButtonType hide it.
        /// </summary>
        private Transform _offLineTrfm;
        /// <summary>
        /// Set only by the texture overload; SetCustomIcon changes the texture through it.
        /// </summary>
        public MeshRenderer customIconRenderer;
        private ISunText _captionText;
        /// <summary>
        /// Handle of the running icon shrink or grow tween from ButtonType, kept so the next type
        /// change can kill it.
        /// </summary>
        private Tweener setTypeTw;
        /// <summary>
        /// Handles for the background colour fade, the icon alpha fade and the caption alpha fade.
        /// Each new fade completes the previous one of its kind first, so rapid toggling lands on
        /// the last requested state.
        /// </summary>
        private Tweener fadeColorTw;
        private Tweener fadeIconColorTw;
        private Tweener fadeCaptionColorTw;

        #endregion

        #region Create new button instance

        /// <summary>
        /// Creates a CustomIcon button through the full overload, then puts the texture on a quad
        /// in the left cap. The icon keeps its aspect and fits a btnSize.y square. For a 256x128
        /// texture on a 64x64 button, 128 &gt; 64 gives k = 0.5, then 256*0.5 = 128 &gt; 64 gives k
        /// = 0.25, so the quad is 64x32. A non-default background colour scales that by 0.72
        /// (46.08x23.04) and lifts the icon by a quarter of CyvibexController.padding.
        /// </summary>
        public static ButtonS_UI CreateButtonS(Transform pTrfm, Vector3 lPos,Texture2D customIconTexture, bool fitCustomIconSize = false, Vector2 btnSize = default(Vector2),Color customBtnColor = default(Color), string btnCaption = "", int borderWidth = 0)
        {
            ButtonS_UI b = CreateButtonS(pTrfm, lPos, CyvibexController.ButtonTypes.CustomIcon, btnSize, CyvibexController.ButtonColors.Blue,btnCaption, borderWidth);
            // Without a texture, the plain blue CustomIcon button is returned with no tint and no
            // quad.
            if (customIconTexture == null)
                return b;
            
            // default(Color) is (0,0,0,0), so omitting customBtnColor leaves the background fully
            // transparent, and the check below also removes the shadow.
            b.gameObject.GetComponent<tk2dSlicedSprite>().color = customBtnColor;

            if (customBtnColor.a < 1)
                if(b.shadow != null)
                    Destroy(b.shadow);

            
            var buttonSpriteSize = b.gameObject.GetComponent<tk2dSlicedSprite>().dimensions;
           
            float k = 1;

            // Resolved again because the overload above resolved only its own copy; zero falls
            // back to the CustomIcon table size of 64x64.
            btnSize = btnSize == Vector2.zero ? buttonTypes[CyvibexController.ButtonTypes.CustomIcon].btnSize : btnSize;
            if (customIconTexture.height > btnSize.y)
                k = btnSize.y / customIconTexture.height;
            // Width is compared against the height too, so the icon fits a square of side
            // btnSize.y (the left cap) rather than the full width.
            if (customIconTexture.width * k > btnSize.y)
                k = btnSize.y / customIconTexture.width;

            var nSize = new Vector2(customIconTexture.width * k, customIconTexture.height * k) * (customBtnColor == default(Color)?1 : 0.72f);

            // Fit mode ignores aspect and fills the whole btnSize rectangle.
            if(fitCustomIconSize)
                nSize = new Vector2(btnSize.x, btnSize.y);

            GameObject iGO = new GameObject("CustomIcon");
            b._trIcon = iGO.transform;
            b._trIcon.SetParent(b.transform);

            
            // Without fitting, dividing by the button's X scale cancels the button's scaling, so
            // nSize is kept in the parent's units. With fitting, the quad inherits the button
            // scale.
            if (fitCustomIconSize)
                b._trIcon.localScale = Vector3.one;
            else
                b._trIcon.localScale = Vector3.one / b.gameObject.transform.localScale.x;

            // X = -(width - height)/2 is the centre of the left cap: 0 for a square button and -32
            // for 128x64. Z -1 places it in front of the background.
            b._trIcon.localPosition = new Vector3(-(btnSize.x - btnSize.y) / 2, customBtnColor == default(Color) ? 0: CyvibexController.padding / 4, -1f);
            
            // The MeshRenderer read next comes from the quad built here. If iGO ends up without
            // one, customIconRenderer is null and SetCustomIcon does nothing.
            Cyvibex.TaskScripts.Common.TaskUtils.CreateSpriteQuad(customIconTexture, nSize, iGO);

            b.customIconRenderer = iGO.GetComponent<MeshRenderer>();

            return b;
        }

        /// <summary>
        /// Convenience overload using the table size and font size 45. It still resets the shared
        /// font size to 45.
        /// </summary>
        public static ButtonS_UI CreateButtonS(Transform pTrfm, Vector3 lPos, CyvibexController.ButtonTypes type = CyvibexController.ButtonTypes.NoIcon, CyvibexController.ButtonColors btnColor = CyvibexController.ButtonColors.Blue, string btnCaption = "", int borderWidth = 0)
        {
            return CreateButtonS(pTrfm, lPos, type, Vector2.zero, btnColor, btnCaption, borderWidth,45);
        }


        
        /// <summary>
        /// Instantiates the Button prefab under pTrfm and shapes it. k = btnSize.y / the prefab's
        /// rendered height, and the sprite scale is multiplied by k so the height matches. For a
        /// non-square size, the sliced width becomes height * ratio, so 128x64 (ratio 2) gets twice
        /// the sliced height. The same k later scales the icon, so icons grow with button height.
        /// </summary>
        public static ButtonS_UI CreateButtonS(Transform pTrfm, Vector3 lPos, CyvibexController.ButtonTypes type = CyvibexController.ButtonTypes.NoIcon, 
            Vector2 btnSize = default(Vector2), 
            CyvibexController.ButtonColors btnColor = CyvibexController.ButtonColors.Blue, string btnCaption = "", int borderWidth = 0, int fontMaxSize = 45)
        {
			// Written first, so the caption created at the end of this call uses fontMaxSize.
			_fontMaxSize = fontMaxSize;
            Object ob = Resources.Load("Prefabs/Common/Button");
            // For an active prefab, Unity runs Awake inside Instantiate, before the type, sprites
            // and offline marker below are assigned. The references Awake cached are therefore
            // overwritten here.
            GameObject instance = (GameObject)Object.Instantiate(ob, pTrfm);
            instance.name = "Button";
            instance.transform.localPosition = lPos;

            ButtonS_UI script = instance.GetComponent<ButtonS_UI>();
            script.buttonColor = btnColor;
            btnSize = btnSize == Vector2.zero ? buttonTypes[type].btnSize : btnSize;
            script._currentType = type;

            float bSizeRatio = btnSize.x / btnSize.y;

            // Bounds are read before SetSprite swaps the sprite, so k is relative to the prefab's
            // original sprite size.
            Vector2 instanceSize = instance.GetComponent<MeshRenderer>().bounds.size;
            tk2dSlicedSprite buttonSprite = instance.GetComponent<tk2dSlicedSprite>();
            buttonSprite.SetSprite("button2");
            float k = btnSize.y / instanceSize.y;
            buttonSprite.scale = buttonSprite.scale * k;

            if (bSizeRatio != 1)
                buttonSprite.dimensions = new Vector2(buttonSprite.dimensions.y * bSizeRatio,buttonSprite.dimensions.y);

            script.ButtonSprite = buttonSprite;

            Transform offLineTrfm = instance.transform.Find("offLine");
            // The offline marker gets the background's scale so it covers the resized button.
            offLineTrfm.GetComponent<tk2dSprite>().scale = buttonSprite.scale;

            script.OfflineTrfm = offLineTrfm;
            
            // Outline of a stadium shape: two half circles of radius height/2 centred at ±(width -
            // height)/2, joined by straight edges. Each half has 24 points at 7.5-degree steps.
            // For a 64x64 button both centres are 0, and the result is a circle of radius 32 at Z
            // 0.2.
            if (borderWidth > 0)
            {
                List<Vector3> points = new List<Vector3>();

                float angle;
                int pointsCount = 24;
                float side = btnSize.y / 2;
                for (int i = 0; i < pointsCount; i++)
                {
                    // Right half: angle 0 starts at the top (sin 0, cos 1) and runs down the right
                    // side to 172.5 degrees.
                    angle = Mathf.Deg2Rad * (i * 180f / pointsCount);
                    points.Add(new Vector3(btnSize.x / 2 - btnSize.y / 2 + Mathf.Sin(angle) * side, Mathf.Cos(angle) * side, 0.2f));
                }

                // Bottom end of the left half, which closes the lower straight edge.
                points.Add(new Vector3(-(btnSize.x / 2) + btnSize.y / 2, -btnSize.y / 2, 0.2f));

                for (int i = 0; i < pointsCount; i++)
                {
                    // Left half: 180 degrees starts at the bottom and runs up the left side.
                    angle = Mathf.Deg2Rad * (i * 180f / pointsCount + 180f);
                    points.Add(new Vector3(-(btnSize.x / 2) + btnSize.y / 2 + Mathf.Sin(angle) * side, Mathf.Cos(angle) * side, 0.2f));
                }

                // Top end of the right half, closing the upper edge back towards the first point.
                points.Add(new Vector3(btnSize.x / 2 - btnSize.y / 2, btnSize.y / 2, 0.2f));

                script.border = DrawingUtils.DrawLine(instance, points, ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.White], borderWidth, borderWidth);
            }

            // Added after resizing, so Unity fits the new collider to the current mesh bounds.
            instance.AddComponent<BoxCollider>();
            
            // colorize button sprite
            buttonSprite.color = ColorUtils.buttonColors[btnColor];

            tk2dSprite iconSprite = instance.GetComponentInChildren<tk2dSprite>();
            // NoIcon and CustomIcon keep no sprite icon. The prefab's icon child is destroyed and
            // IconSprite is not assigned here.
            if (type == CyvibexController.ButtonTypes.NoIcon || type == CyvibexController.ButtonTypes.CustomIcon)
                Destroy(iconSprite.gameObject);
            else
            {
                instance.name += "_" + buttonTypes[type].iconName;

                // change icon sprite
                iconSprite.SetSprite(buttonTypes[type].iconName);
                iconSprite.FlipX = buttonTypes[type].flip;

                // Same left-cap centre as the custom icon, raised by 4% of the height.
                iconSprite.transform.localPosition = new Vector3(-(btnSize.x / 2) + btnSize.y / 2, 0.04f * btnSize.y, -1f);

                iconSprite.transform.localEulerAngles = new Vector3(0, 0, 90 * buttonTypes[type].rotate);
                // Multiplying by k ties the icon to the button height: iconScale 0.9 with k 2
                // gives 1.8 times the prefab icon scale.
                iconSprite.scale *= buttonTypes[type].iconScale * k;

                iconSprite.gameObject.name = "icon";

                script.IconSprite = iconSprite;
                // _trIcon is the transform that ButtonType's tweens scale and that ButtonWidth and
                // ButtonCaptionText reposition.
                script._trIcon = script.IconSprite.transform;

                script.ScaleDef = 1f;
            }

            if (!string.IsNullOrEmpty(btnCaption))
                script._captionText = script.CreateCaptionText(btnSize, btnCaption);

            return script;
        }


        /// <summary>
        /// The caption box is 0.9 of the height tall. Without an icon it is width - 0.9*height wide
        /// and centred. With an icon it is width - 1.5*height wide and shifted right by
        /// 0.375*height. For 192x64 that gives a 96-wide box centred at x = 24, clear of the icon
        /// cap.
        /// </summary>
        private ISunText CreateCaptionText(Vector2 btnSize,string caption = "")
        {
            var text = UTextCreate.CreateUiTextGO(gameObject, "caption");

            text.rectTransform.localPosition = new Vector3(0, 0.04f, -1);
            text.TextContainerSize = new Vector2(btnSize.x - btnSize.y * 0.9f, 0.9f * btnSize.y);
            text.FontSize(_fontMaxSize);
            text.color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TextInverse];
            text.text = caption;

            if (_currentType != CyvibexController.ButtonTypes.NoIcon)
            {
                text.TextContainerSize = new Vector2(btnSize.x - btnSize.y * 1.5f, text.TextContainerSize.y);

                text.rectTransform.localPosition = new Vector3(btnSize.y * 0.75f / 2, 0.04f * btnSize.y, -1);
                text.alignment = TextAnchor.MiddleCenter;
            }


            return text;
        }
        #endregion

        #region buttonShadow
        /// <summary>
        /// Clones the button to make a darkened copy. Every object carrying a tk2dSprite in the
        /// clone, inactive ones included, is destroyed. The background switches to the "shadow"
        /// sprite at 22% black, is parented to the button, and sits 1.8 right and 3 down in
        /// sprite-scale units at Z 0.1.
        /// </summary>
        private static GameObject CreateShadow(GameObject instance)
        {
            GameObject shadow = (GameObject)Instantiate(instance);
            // Removing the script keeps the clone from acting as a second button.
            Destroy(shadow.GetComponent<ButtonS_UI>());

            foreach (var ch in shadow.GetComponentsInChildren<tk2dSprite>(true))
                Destroy(ch.gameObject);

            shadow.name = "shadow";
            tk2dSlicedSprite shadowSprite = shadow.GetComponent<tk2dSlicedSprite>();

            shadowSprite.SetSprite("shadow");
            shadowSprite.color = new Color(0, 0, 0, 0.22f);

            shadow.transform.SetParent(instance.transform);
            shadow.transform.localPosition = new Vector3(1.8f * shadowSprite.scale.x, -3 * shadowSprite.scale.y, 0.1f);
            return shadow;
        }

        #endregion

        #region basic functions

        /// <summary>
        /// Restores cached references for buttons that come from a scene or prefab rather than
        /// CreateButtonS. The icon lookup is skipped when the type is NoIcon or the icon is already
        /// set.
        /// </summary>
        void Awake()
        {
            _tr = gameObject.transform;

            if (_currentType != CyvibexController.ButtonTypes.NoIcon)
                if (_iconSprite == null)
                {
                    GameObject icons = gameObject.GetChildByName("icon");
                    if (icons != null)
                        _iconSprite = icons.GetComponent<tk2dSprite>();
                }
            if (_offLineTrfm == null)
                _offLineTrfm = transform.Find("offLine");
        }

        void Start()
        {

        }
        /// <summary>
        /// Reads or sets the sprite name of the first tk2dBaseSprite found, searching children when
        /// there are any. Returns an empty string when none exists.
        /// </summary>
        public string SpriteName
        {
            get
            {
                if (_tr.childCount > 0)
                    return GetComponentInChildren<tk2dBaseSprite>() != null ? GetComponentInChildren<tk2dBaseSprite>().CurrentSprite.name : "";
                return GetComponent<tk2dBaseSprite>() != null ? GetComponent<tk2dBaseSprite>().CurrentSprite.name : "";
            }
            set
            {
                if (_tr.childCount > 0)
                {
                    if (GetComponentInChildren<tk2dBaseSprite>() != null)
                        GetComponentInChildren<tk2dBaseSprite>().SetSprite(value);
                }
                else if (GetComponent<tk2dBaseSprite>() != null)
                    GetComponent<tk2dBaseSprite>().SetSprite(value);
            }
        }

        /// <summary>
        /// Writes both ends of the outline. Needs border, which exists only for buttons created
        /// with a border width above zero.
        /// </summary>
        public Color BorderColor
        {
            set { border.startColor = border.endColor = value; }
        }

       public tk2dSlicedSprite ButtonSprite
        {
            get { return _buttonSprite; }
            set
            {
                _buttonSprite = value;
            }
        }

        public tk2dSprite IconSprite
        {
            get { return _iconSprite; }
            set
            {
                _iconSprite = value;
            }
        }

        public Transform OfflineTrfm
        {
            set { _offLineTrfm = value; }
        }
        /// <summary>
        /// Goes through Renderer.material, which gives this renderer its own material instance, so
        /// other buttons keep their texture.
        /// </summary>
        public Texture2D SetCustomIcon
        {
            set
            {
                if (customIconRenderer != null)
                    customIconRenderer.material.mainTexture = value;
            }
        }
        public ISunText ButtonTextObj
        {
            get { return _captionText; }
            set { _captionText = value; }
        }

        /// <summary>
        /// The getter returns an empty string when there is no caption. A non-empty value updates
        /// the caption, or creates one at the current Size. An empty value clears an existing
        /// caption and moves the icon back to the left-cap position used at creation. An empty
        /// value with no caption does nothing.
        /// </summary>
        public string ButtonCaptionText
        {
            get
            {
                string result = string.Empty;
                if (_captionText != null)
                    result = _captionText.text;

                return result;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                    if (_captionText != null)
                        _captionText.text = value;
                    else
                        _captionText = CreateCaptionText(Size, value);
                else if (_captionText != null)
                {
                    _captionText.text = value;
                    _trIcon.localPosition = new Vector3(-(Size.x / 2) + Size.y / 2, 0.04f * Size.y, -1f);
                }
            }
        }
        
        /// <summary>
        /// Has no effect when the button has no caption.
        /// </summary>
        public CyvibexController.CyvibexColors ButtonCaptionTextColor
        {
            set
            {
                if (_captionText != null)
                    _captionText.color = ColorUtils.cyvibexColors[value];
            }
        }

        #endregion

        #region Swap dimensions

        /// <summary>
        /// Rendered size: width from ButtonWidth, and height as sliced height times Y scale, or 0
        /// when the object has no sliced sprite.
        /// </summary>
        public Vector2 Size
        {
            get
            {
                var uiSprite = gameObject.GetComponent<tk2dSlicedSprite>();
                var height = uiSprite != null ? uiSprite.dimensions.y * uiSprite.scale.y : 0;

                return new Vector2(ButtonWidth, height);
            }
        }

        /// <summary>
        /// Width in the same units as btnSize: sliced width times X scale.
        /// </summary>
        public float ButtonWidth
        {
            get
            {
                if (_buttonSprite == null)
                    _buttonSprite = gameObject.GetComponent<tk2dSlicedSprite>();
                return _buttonSprite.scale.x * _buttonSprite.dimensions.x;
            }
            // Sets the rendered width to value for every sliced sprite under the button, root and
            // shadow included. Each sprite keeps its relative scale offset from the root, reduced
            // by kh. For the root d is 0, so only its sliced width changes, to value / scale.x.
            // The collider is then resized, and the icon and caption are laid out again.
            set
            {
                if(_buttonSprite == null)
                    _buttonSprite = gameObject.GetComponent<tk2dSlicedSprite>();

                // kh is the new width over the sliced height: 256 / 64 = 4. A sprite whose Y scale
                // is 10% above the root's (d = 0.1) gets an X scale of 1 + 0.1/4 = 1.025 times the
                // root's.
                float kh = value / _buttonSprite.dimensions.y;
               
                foreach (var sp in gameObject.GetComponentsInChildren<tk2dSlicedSprite>())
                {
                    var d = (sp.scale.y - _buttonSprite.scale.y) / _buttonSprite.scale.y;
                    sp.dimensions = new Vector2(value / _buttonSprite.scale.x, sp.dimensions.y);
                    sp.scale = new Vector2(_buttonSprite.scale.x * (1f + d / kh), sp.scale.y);
                }

                var boxCollider = gameObject.GetComponent<BoxCollider>();
                // Z size is set to 0, giving a flat collider at the new width.
                boxCollider.size = new Vector3(_buttonSprite.dimensions.x * _buttonSprite.scale.x, boxCollider.size.y, 0);


                var lText = gameObject.GetComponentInChildren<ISunText>();
                // The icon moves to the left-cap centre, (height - width)/2. For a rendered height
                // of 64 and width 192 that is -64. This happens only when a caption exists.
                if (_currentType != CyvibexController.ButtonTypes.NoIcon && _trIcon!= null && lText != null)
                    _trIcon.localPosition = new Vector3((_buttonSprite.dimensions.y * _buttonSprite.scale.y - value) / 2, _trIcon.localPosition.y, _trIcon.localPosition.z);

                // Если кнопка без иконки
                if (lText != null)
                    if (_currentType == CyvibexController.ButtonTypes.NoIcon)
                    {
                        // Without an icon, the text box spans the width minus 20% of the unscaled
                        // sliced height and is centred at the origin.
                        lText.TextContainerSize = new Vector2(value - _buttonSprite.dimensions.y * 0.2f, lText.TextContainerSize.y);
                        lText.rectTransform.localPosition = new Vector3(0f, 0f, -1);
                    }
                    else
                    {
                        // With an icon, the text box loses 1.1 rendered heights and is shifted
                        // right by 0.45 of the height, clear of the icon.
                        lText.TextContainerSize = new Vector2(value - _buttonSprite.dimensions.y * _buttonSprite.scale.y * 1.1f, lText.TextContainerSize.y);
                        lText.rectTransform.localPosition = new Vector3(((_buttonSprite.dimensions.y * _buttonSprite.scale.y) * 0.9f) / 2f, 0, -1);
                    }
            }
        }

        #endregion

        #region atualizeButton

        /// <summary>
        /// Records the type without touching sprites or tweens, for buttons whose visuals already
        /// match.
        /// </summary>
        public void SetButtonTypeOnInit(CyvibexController.ButtonTypes type)
        {
            _currentType = type;
        }
        public CyvibexController.ButtonTypes ButtonType
        {
            get { return _currentType; }
            // Only buttons with an icon sprite react, and NoIcon or CustomIcon targets are
            // ignored. While the ping-pong flag is set, the icon is swapped at once. Otherwise the
            // running swap tween (or else any tween on the icon transform) is killed. A differing
            // icon then shrinks to near zero in 0.2 s, is swapped, and grows back to scale one in
            // 0.2 s. Setting the current type again just tweens back to scale one, which recovers
            // an icon left small by a killed shrink.
            set
            {
                if (_iconSprite != null && (value != CyvibexController.ButtonTypes.NoIcon && value != CyvibexController.ButtonTypes.CustomIcon))
                {
                    if (pingpongStatusLast)
                        ApplyButtonType(_iconSprite, value);
                    else
                    {
                        if (setTypeTw != null)
                        {
                            setTypeTw.Kill();
                            setTypeTw = null;
                        }
                        else
                            _trIcon.DOKill();

                        if (_currentType == value)
                        {
                            setTypeTw = _trIcon.DOScale(Vector3.one, 0.2f);
                            return;
                        }

                        // When neither the sprite nor this flip check differs, the type is applied
                        // at once without animation.
                        if (_iconSprite.spriteId != _iconSprite.GetSpriteIdByName(buttonTypes[value].iconName) || _iconSprite.FlipX != buttonTypes[_currentType].flip)
                            setTypeTw = _trIcon.DOScale(CyvibexController.nearZeroVector,0.2f).OnComplete( () =>
                            {
                                ApplyButtonType(_iconSprite, value);
                                setTypeTw = _trIcon.DOScale(Vector3.one, 0.2f);
                            });
                        else
                            ApplyButtonType(_iconSprite, value);
                    }

                    // Hides the offline marker immediately, even while the swap tween is still
                    // running.
                    if (_offLineTrfm != null)
                        _offLineTrfm.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Sets the icon scale to the background sprite scale times the type's iconScale, so
        /// repeated swaps do not stack. Only without a background sprite is the current scale
        /// multiplied, and then repeated calls accumulate.
        /// </summary>
        private void ApplyButtonType(tk2dSprite sprite, CyvibexController.ButtonTypes type)
        {
            sprite.SetSprite(buttonTypes[type].iconName);
            if (_buttonSprite!= null)
                sprite.scale = _buttonSprite.scale * buttonTypes[type].iconScale;
            else
                sprite.scale = sprite.scale * buttonTypes[type].iconScale;
            sprite.FlipX = buttonTypes[type].flip;

            // _currentType changes here, so during an animated swap the old type is reported until
            // the shrink finishes.
            _currentType = type;
        }

        /// <summary>
        /// Tweens the background to the palette colour over duration and runs callback when it
        /// completes. Without a sliced sprite, callback runs at once. A previous fade is completed
        /// first, jumping it to its end colour. Fading to the current colour uses zero duration,
        /// and the callback still arrives through OnComplete.
        /// </summary>
        public void FadeButtonColor(CyvibexController.ButtonColors btnColor, float duration, System.Action callback = null)
        {
            if (_buttonSprite == null)
            {
                _buttonSprite = gameObject.GetComponent<tk2dSlicedSprite>();
                if (_buttonSprite == null)
                {
                    if (callback!= null)
                        callback();
                    return;
                }
            }

            if (fadeColorTw != null)
            {
                fadeColorTw.Complete();
                fadeColorTw = null;
            }
            else
                DOTween.Complete(_buttonSprite.color);

            // buttonColor is compared before it is overwritten below.
            if (buttonColor == btnColor)
                duration = 0f;

            buttonColor = btnColor;
            fadeColorTw = DOTween.To(() => _buttonSprite.color, x => _buttonSprite.color = x, ColorUtils.buttonColors[btnColor], duration).OnComplete(() =>
            {
                if (callback != null)
                    callback();
            });
        }

        /// <summary>
        /// Returns early for a destroyed object (Unity's overloaded null check) or one whose Awake
        /// has not cached _tr. Disabling also stops a running ping-pong before the visual fade.
        /// </summary>
        public void EnableButtonUI(bool enable, System.Action callback = null)
        {
            if (this == null || _tr == null)
                return;

            Enabled = enable;

            if (!enable)
                if (pingpongStatusLast)
                    StopPingPong(true);
            EnableButtonEffect(enable, callback);
        }

        /// <summary>
        /// Fades over 0.3 s. The background swaps between each base colour and its Disabled pair,
        /// and icon and caption alpha go to 1 or 0.4. callback reaches only FadeButtonColor, so
        /// when buttonColor is not one of the four colours mapped for that direction, no background
        /// fade starts and callback is never invoked.
        /// </summary>
        private void EnableButtonEffect(bool enable, System.Action callback = null)
        {
            float duration = 0.3f;
            float alpha = enable ? 1f : 0.4f;

            var buttonCaptionText = gameObject.GetComponentInChildren<ISunText>();
            // Waves on an attached ButtonAudioVisual are turned off together with the button.
            var particls = gameObject.GetComponent<ButtonAudioVisual>();
            if (particls != null)
                particls.SetWaveDisable(!enable);

            if (enable)
                switch (buttonColor)
                {
                    case CyvibexController.ButtonColors.BlueDisabled: FadeButtonColor(CyvibexController.ButtonColors.Blue, duration, callback); break;
                    case CyvibexController.ButtonColors.RedDisabled: FadeButtonColor(CyvibexController.ButtonColors.Red, duration, callback); break;
                    case CyvibexController.ButtonColors.YellowDisabled: FadeButtonColor(CyvibexController.ButtonColors.Yellow, duration, callback); break;
                    case CyvibexController.ButtonColors.GreenDisabled: FadeButtonColor(CyvibexController.ButtonColors.Green, duration, callback); break;
                }
            else

                switch (buttonColor)
                {
                    case CyvibexController.ButtonColors.Blue: FadeButtonColor(CyvibexController.ButtonColors.BlueDisabled, duration, callback); break;
                    case CyvibexController.ButtonColors.Red:
                        FadeButtonColor(CyvibexController.ButtonColors.RedDisabled, duration, callback);
                        break;
                    case CyvibexController.ButtonColors.Yellow: FadeButtonColor(CyvibexController.ButtonColors.YellowDisabled, duration, callback); break;
                    case CyvibexController.ButtonColors.Green: FadeButtonColor(CyvibexController.ButtonColors.GreenDisabled, duration, callback); break;
                }


            if (_currentType != CyvibexController.ButtonTypes.NoIcon)
                if (_iconSprite != null)
                {
                    // Completing the previous icon fade first means rapid toggles end on the
                    // latest alpha.
                    if (fadeIconColorTw != null)
                    {
                        fadeIconColorTw.Complete();
                        fadeIconColorTw = null;
                    }
                    else
                        DOTween.Complete(_iconSprite.color);
                    fadeIconColorTw = DOTween.ToAlpha(() => _iconSprite.color, x => _iconSprite.color = x, alpha, duration);
                }

            // Fades any ISunText under the button, found by GetComponentInChildren, rather than
            // _captionText itself.
            if (buttonCaptionText != null)
            {
                if (fadeCaptionColorTw != null)
                {
                    fadeCaptionColorTw.Complete();
                    fadeCaptionColorTw = null;
                }
                else
                    DOTween.Complete(buttonCaptionText.color);
                fadeCaptionColorTw = DOTween.ToAlpha(() => buttonCaptionText.color, x => buttonCaptionText.color = x, alpha, duration);
            }
        }


        /// <summary>
        /// Dims the button and shows the offline marker. Unlike EnableButtonUI, it leaves Enabled
        /// and the ping-pong untouched.
        /// </summary>
        public void SetButtonOff(bool disabled = false)
        {
            EnableButtonEffect(false);
            if (_offLineTrfm != null)
            {
                _offLineTrfm.gameObject.SetActive(true);
                // The marker's renderer mirrors the button's own renderer, so a hidden button does
                // not show the marker.
                _offLineTrfm.GetComponent<Renderer>().enabled = _offLineTrfm.parent.GetComponent<Renderer>().enabled;
            }
        }

        /// <summary>
        /// Reverse of SetButtonOff: restores colours and hides the marker without touching Enabled.
        /// </summary>
        public void SetButtonOn(bool enabled = true)
        {
            EnableButtonEffect(true);
            if (_offLineTrfm != null)
                _offLineTrfm.gameObject.SetActive(false);
        }
        #endregion

        #region Button Timer Script Link

        /// <summary>
        /// Adds a new CircleTimerScript to this object on each call and configures its ring, so
        /// calling twice gives two timers.
        /// </summary>
        public CircleTimerScript AttachTimer(float parentScale = 1f, float radiusMaxShift = 16, CyvibexController.CyvibexColors color = CyvibexController.CyvibexColors.Red, float radiusMinShift = 35)
        {
            CircleTimerScript timer = gameObject.AddComponent<CircleTimerScript>();
            timer.SetShowMode(_radiusMaxShift: radiusMaxShift, color: ColorUtils.cyvibexColors[color],_radiusMinShift: radiusMinShift, parentScale: parentScale);

            return timer;
        }

        /// <summary>
        /// Looks for the timer on this object first, then in children. Nothing happens when the
        /// button has no child transforms, even if the timer sits on the root.
        /// </summary>
        public void SetWithTimer(int timeSec)
        {
            if (_tr.childCount > 0)
            {
                var timer = GetComponent<CircleTimerScript>();
                if (timer == null)
                    timer = GetComponentInChildren<CircleTimerScript>();
                if (timer)
                    timer.SetCircleTimer(timeSec, false);
            }
        }

        /// <summary>
        /// timStop is sent to the timer found by GetComponentInChildren, and only when the button
        /// has child transforms.
        /// </summary>
        public void SetStopTimer()
        {
            if (_tr.childCount > 0)
            {
                var script = GetComponentInChildren<CircleTimerScript>();
                if (script)
                    script.timStop();
            }
        }

        /// <summary>
        /// False when there are no child transforms or no timer.
        /// </summary>
        public bool IsTimerRun
        {
            get
            {
                if (_tr.childCount > 0)
                {
                    var script = GetComponent<CircleTimerScript>();
                    if (script == null)
                        script = GetComponentInChildren<CircleTimerScript>();
                    return script != null && script.IsTimerRun;
                }
                else
                    return false;
            }
        }
        /// <summary>
        /// Sets the timer's pause flag; skipped under the same conditions as SetWithTimer.
        /// </summary>
        public void SetPauseTimer(bool value)
        {
            if (_tr.childCount > 0)
            {
                var script = GetComponent<CircleTimerScript>();
                if (script == null)
                    script = GetComponentInChildren<CircleTimerScript>();
                if (script)
                    script.timPaused = value;
            }
        }
        #endregion

        #region clean stage


        /// <summary>
        /// Kills this button's tweens so none writes to destroyed sprites, but only when the
        /// background sprite reference was set.
        /// </summary>
        void OnDestroy()
        {
            if (_buttonSprite != null)
            {
                if (DOTween.IsTweening(_buttonSprite.color))
                    DOTween.Kill(_buttonSprite.color);
                if (fadeIconColorTw != null) fadeIconColorTw.Kill();
                if (fadeCaptionColorTw != null) fadeCaptionColorTw.Kill();
                if (setTypeTw != null) setTypeTw.Kill();
            }
        }
        #endregion

        #region rotate

        /// <summary>
        /// Adds a RotateHandler that animates the icon transform between two positions. If there is
        /// no icon, it falls back to the child named "icon" and then to the button itself.
        /// </summary>
        public RotateHandler SetRotateble(Vector3 firstPos, Vector3 secondPos, Ease easeType = Ease.InOutSine)
        {
            RotateHandler script = gameObject.AddComponent<RotateHandler>();
            var iconTrfm = _iconSprite != null ? _iconSprite.gameObject.transform : transform.Find("icon");
            script.SetProp(iconTrfm != null ? iconTrfm : transform, firstPos, secondPos, easeType);
            return script;
        }

        /// <summary>
        /// Logs a warning instead of failing when SetRotateble was never called.
        /// </summary>
        public void RotateToFirst(float duration = 0.5f, bool toSecondAfterFirst = false)
        {
            var script = gameObject.GetComponent<RotateHandler>();
            if (script != null)
                script.AnimToFirst(duration, toSecondAfterFirst);
            else
                Debug.LogWarning("Try rotate button " + ButtonType + ", but rotateHandler=null!");
        }

        /// <summary>
        /// Same warning fallback as RotateToFirst when no RotateHandler is attached.
        /// </summary>
        public void AnimToSecond(float duration = 0.5f)
        {
            var script = gameObject.GetComponent<RotateHandler>();
            if (script != null)
                script.AnimToSecond(duration);
            else
                Debug.LogWarning("Try rotate button " + ButtonType + ", but rotateHandler=null!");
        }
        #endregion
    }
}
