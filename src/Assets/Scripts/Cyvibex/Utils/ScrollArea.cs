/*
 * Lays out a rectangular panel inside a parent: an optional title at the top, a scroll view region
 * under it, optional divider lines, and back/home buttons along the bottom. A subclass first calls
 * CreateBaseObj, which computes the scroll view size and centre, the title bottom and the
 * bottom-band top into protected fields. The subclass then builds content in that region, attaches
 * scrolling with AddScroller and may add labelled, about or audio buttons. Update drives the
 * scroller each frame and then calls OnUpdate. Back and home clicks reach the virtual
 * OnBackBtnClick and OnClickHomeBtn.
 */
using System.Collections.Generic;
using UnityEngine;
using Cyvibex.Handlers;
using Cyvibex.L10n;
using Cyvibex.TaskScripts;
using Cyvibex.TaskScripts.Common;

namespace Cyvibex.Utils
{
    public class ScrollArea : CyvibexController
    {
        /// <summary>
        /// Side of the square audio play button; CreateBaseObj also keeps this much room beside the
        /// title when isPlayButton is set.
        /// </summary>
        float audioButtonHeight = 40;
        protected static readonly float baseZ = 0f;   // z the parts of a scroll area are placed from (toward the camera is negative)

        string titleStr = string.Empty;
        float titleWidth;

        /// <summary>
        /// Square navigation button size, padding × 4.9 × 1.1 ≈ padding × 5.39 per side; with
        /// padding 10 that is about 53.9.
        /// </summary>
        protected Vector2 buttonSize = new Vector2(padding * 4.9f, padding * 4.9f) * 1.1f;

        Transform _trf;

        /// <summary>
        /// Size of the scroll view and the y of its centre, both written by CreateBaseObj in this
        /// object's local space.
        /// </summary>
        protected Vector2    scrollViewSize;
        protected float      scrollViewYpos;
        Vector2              size;
        /// <summary>
        /// Top edge of the scroll view (scrollViewYpos plus half its height); the title divider is
        /// drawn here.
        /// </summary>
        protected float      titleBottomYPos;
        /// <summary>
        /// Extra gap put above each labelled button by CreateButtonWithLabel; stays 0 unless a
        /// subclass sets it.
        /// </summary>
        protected float      buttonShiftYpos;

        protected List<ISunText> buttonTexts = new List<ISunText>();
        /// <summary>
        /// Starts at 100, so only a labelled button whose font is below 100 lowers it.
        /// </summary>
        protected int minFontSize            = 100;

        /// <summary>
        /// Parent of labelled buttons; a subclass must set it before CreateButtonWithLabel.
        /// </summary>
        protected Transform scrollAreaTrf;
        protected Vector2 btnWithLabelSize = new Vector2(ScreenWidth / 1.4f, padding * 6.5f);

        /// <summary>
        /// Y of the top of the bottom band that holds the navigation buttons; content above it
        /// stays clear of them.
        /// </summary>
        protected float bottomAreaTopYPos;
        protected int textIdx = 0;
        /// <summary>
        /// CreateBaseObj sets this to 0.095 × half the width, e.g. width 800 gives 38.
        /// </summary>
        protected float sliderOffset = 0f;
        public string Title
        {
            get { return titleStr; }
        }


        protected Vector2 Size
        {
            get { return size; }
        }

        private float shiftTitlePosY;
        /// <summary>
        /// CreateBaseObj reads this when it builds the title, so set it before that call; left at
        /// default, the default text colour is used.
        /// </summary>
        protected Color titleColor;

        /// <summary>
        /// Needs a title made by CreateBaseObj; null or empty text leaves the current title.
        /// </summary>
        protected void SetTitleText(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                textUIScpt.text =   text;
            }
        }

        #region title

        private ISunText textUIScpt;

        #endregion
        /// <summary>
        /// titleHeight 0 selects a default height; titleExtAreaHeight is extra space kept between
        /// the title and the scroll view.
        /// </summary>
        protected struct TitleProp
        {
            public float titleHeight;
            public float titleExtAreaHeight;
        }
        protected void CreateBaseObj(string scrollName, Transform parentTrf, Vector3 posA, Vector2 sizeA, string sTitle, bool isPlayButton = false, bool isBackButton = false,
                                     bool isHomeButton = false, bool isLine = true, bool isBottomLine = false, TitleProp titleProp = new TitleProp())
        {
            this.gameObject.name = scrollName;
            _trf = this.transform;
            _trf.SetParent(parentTrf);
            _trf.localPosition = posA;

            size     = sizeA;
            titleStr = sTitle;

            // Height of the bottom band: with padding 10 and any bottom element it is 53.9 + 30 =
            // 83.9, otherwise just 10.
            var hightBottom = (isBackButton || isHomeButton || isBottomLine) ? buttonSize.y + 3 * padding : padding;
            bottomAreaTopYPos = -sizeA.y / 2f + hightBottom;

            if (sTitle != "")
            {
                textUIScpt = UTextCreate.CreateUiTextGO(_trf.gameObject, "titleText", true);
                // Default title height: 40 + padding with a play button, else padding × 5.8.
                if (titleProp.titleHeight == 0)
                    titleProp.titleHeight = isPlayButton ? audioButtonHeight + padding : padding * 5.8f;


                // With a play button the title loses room for a button plus padding on both sides
                // and one more padding.
                if (isPlayButton)
                    textUIScpt.TextContainerSize = new Vector2(sizeA.x - (audioButtonHeight + padding) * 2 - padding, titleProp.titleHeight);
                else
                    textUIScpt.TextContainerSize = new Vector2(sizeA.x * 0.9f, titleProp.titleHeight);

                shiftTitlePosY = AppConfig.EnableHomeSceneBorder ? padding*2 : 0;

                // Centres the title below the top edge; e.g. height 600, padding 10, title 58, no
                // border: 300 − 5 − 29 = 266.
                float titlePosY = sizeA.y / 2 - padding / 2 - textUIScpt.TextContainerSize.y / 2  - shiftTitlePosY;
                textUIScpt.transf.localPosition = new Vector3(0, titlePosY, -1);
                titleWidth = textUIScpt.TextContainerSize.x;

                textUIScpt.SetShadow(Color.clear, new Vector2());

                textUIScpt.FontSize(46, 15);
                textUIScpt.text = sTitle;

                titleStr = sTitle;

                // A titleColor still at its default value selects the default text colour.
                textUIScpt.color = titleColor == default(Color)? ColorUtils.cyvibexColors [CyvibexColors.TextDefault] : titleColor;
                textUIScpt.alignment = TextAnchor.MiddleCenter;

                // Scroll view fills what is left under the title: 600 − 10 − 58 − 0 − 83.9 = 448.1
                // high, centre 300 − 10 − 58 − 224.05 = 17.95.
                scrollViewSize.y = sizeA.y - padding - textUIScpt.TextContainerSize.y -
                                   titleProp.titleExtAreaHeight - hightBottom;
                scrollViewYpos =
                    sizeA.y / 2 - padding - textUIScpt.TextContainerSize.y -
                    titleProp.titleExtAreaHeight - scrollViewSize.y / 2;
            }
            else
            {
                // Without a title the view starts 1.5 padding below the top and ends 0.3 padding
                // above the bottom band.
                scrollViewSize.y = sizeA.y - 1.8f * padding - hightBottom;
                scrollViewYpos = 0f + sizeA.y / 2 - padding * 1.5f - scrollViewSize.y / 2;
            }

            titleBottomYPos = scrollViewYpos + scrollViewSize.y / 2;

            scrollViewSize.x = sizeA.x * 0.9f;
            sliderOffset = 0.095f * sizeA.x/2; 

            if (isLine)
            {
                var line = TaskUtils.CreatePanel(_trf, new Vector3(0, titleBottomYPos  + 0.5f - shiftTitlePosY, -2), new Vector2(sizeA.x - 6 * padding, 1),
                                                 0, CyvibexColors.BrownTransp, 0, CyvibexColors.Red);
                line.name = "line";
            }

            // A subclass may preset naviBtnPosY before this call; only 0 gets the default of half
            // a button plus padding above the bottom edge.
            if (naviBtnPosY == 0)
            {
                naviBtnPosY
                    = -size.y * 0.5f
                      + buttonSize.y * 0.5f
                      + padding;
            }

            // These nudges apply to a preset value as well as to the default.
            naviBtnPosY += (padding / 6);

            if (AppConfig.EnableHomeSceneBorder)
                naviBtnPosY -= padding * 2;

            // Right-edge slot for a navigation button; the back button uses its negation to sit on
            // the left.
            naviBtnPosX = size.x * 0.5f - padding - buttonSize.x * 0.5f;

            // Back and home force the bottom line; hightBottom already counted their band above.
            if (isBackButton)
            {
                AddBackButton();
                isBottomLine = true;
            }

            if (isHomeButton)
            {
                AddHomeButton();
                isBottomLine = true;
            }


            if (isBottomLine)
                AddBootomLine(hightBottom);
        }

        /// <summary>
        /// Attaches a vertical ScrollingHelper to scrollObj and keeps its view height for
        /// ScroolToPos; until this runs, Update and ScroolToPos skip scrolling.
        /// </summary>
        protected void AddScroller(GameObject scrollObj, Vector2 viewSize, bool isBotProtect = false, bool isTopProtect = false, float contentExt = 0)
        {
            scrollingHelper = scrollObj.AddComponent<ScrollingHelper>();

            // The scroller's base is scrollObj's grandparent, or null when scrollObj has no
            // parent.
            var parent = scrollObj.transform.parent != null ? scrollObj.transform.parent.parent : null;

            scroller
                = scrollingHelper
                    .SetScrollController(DirectionMode.Vertical, viewSize, true, true, contentExt, parentBaseTrf: parent, isBotProtect: isBotProtect, isTopProtect: isTopProtect);

            viewHeight = viewSize.y;
        }

        /// <summary>
        /// Takes a content y (downward is negative), centres it in the view and clamps it. E.g.
        /// view 400, content 1000: −700 → 700 − 200 = 500, under max 600, so 500; −100 → −100,
        /// raised to 0. Only input at or below 0 moves the scroller.
        /// </summary>
        protected void ScroolToPos(float posY)
        {
            posY *= -1;
            if (scroller != null && posY >= 0)
            {
                var maxUpPos = scrollingHelper.ContentSize.y - viewHeight;
                posY -= viewHeight * 0.5f;

                if (posY > maxUpPos) posY = maxUpPos;
                else if(posY < 0) posY = 0;
                var pos = new Vector2(0, posY);
                scroller.Position = pos;
            }
        }

        protected ScrollingHelper scrollingHelper;
        Cyvibex.Handlers.ScrollingHandler scroller;
        float viewHeight;

        protected float naviBtnPosY;
        protected float naviBtnPosX;

        protected bool scrolling;

        /// <summary>
        /// Advances the scroller first, so OnUpdate in subclasses sees this frame's scrolling flag.
        /// </summary>
        void Update()
        {
            if(scrollingHelper!= null)
                scrolling =scrollingHelper.UpdateScrolling();
            OnUpdate();
        }

        protected virtual void OnUpdate()
        {
        }

        public Handlers.ButtonS_UI AddAudioPlayButton()
        {
            // Places the button just right of the title, in the room CreateBaseObj leaves when
            // isPlayButton is set; titleWidth is 0 when there is no title.
            Vector3 pos = new Vector3(titleWidth / 2 + audioButtonHeight / 2 + padding / 2, size.y / 2 - 30, -2);
            var play_button = ButtonS_UI.CreateButtonS(_trf, pos, ButtonTypes.Play,
                                                        new Vector2(audioButtonHeight, audioButtonHeight), ButtonColors.Blue, "", 0, fontMaxSize: 45);

            return play_button;
        }

        Cyvibex.Handlers.ButtonS_UI AddBackButton()
        {
            // Bottom-left slot, at z −20 toward the camera.
            var backBtn = ButtonS_UI.CreateButtonS(_trf, new Vector3(-naviBtnPosX + padding / 12, naviBtnPosY, -20), ButtonTypes.Backward,
                buttonSize, ButtonColors.Red, "", 0, fontMaxSize: 45);
            backBtn.SubscribeOnButtonClick(OnBackBtnClick);
            return backBtn;
        }

        protected virtual void OnBackBtnClick(string id)
        {            
        }

        Cyvibex.Handlers.ButtonS_UI AddHomeButton()
        {
            // Home sits at the horizontal centre of the bottom band.
            var homeBtn = ButtonS_UI.CreateButtonS(_trf, new Vector3(0, naviBtnPosY, -padding), ButtonTypes.Home,
                                  buttonSize, ButtonColors.Red, "", 0, fontMaxSize: 45);

            homeBtn.name = "Home";

            homeBtn.SubscribeOnButtonClick(OnClickHomeBtn);

            return homeBtn;
        }

        void AddBootomLine(float bottomHeight)
        {
            // Drawn at the top of the bottom band, matching bottomAreaTopYPos.
            var bottomLine = TaskUtils.CreatePanel(_trf, new Vector3(0, -size.y / 2f + bottomHeight - 0.25f, -2), new Vector2(size.x - 6 * padding, 1),
                                                   0, CyvibexColors.BrownTransp, 0, CyvibexColors.Red);
            bottomLine.name = "line";
        }

        protected virtual void OnClickHomeBtn(string id)
        {
        }


        public Handlers.ButtonS_UI AddAboutButton()
        {
            // This local size hides the field; this.size is the panel. The button sits in the
            // bottom-right corner, 2 padding from both edges.
            var size = new Vector2(padding * 22, padding * 5);
            var pos = Vector3.zero;
            pos.x = this.size.x/2f - 2*padding - size.x/2;
            pos.y = -this.size.y/2 + 2*padding + size.y/2;
            pos.z = -5;
            var btn = ButtonS_UI.CreateButtonS(transform, pos, ButtonTypes.NoIcon, size, ButtonColors.Blue, Localization.Translate("AboutLessonsButton"), fontMaxSize: 45);
            return btn;
        }

        /// <summary>
        /// Reuses or adds a BoxCollider of this size. Each call also adds a new ClickProtection2d
        /// child.
        /// </summary>
        public void SetBoxColliders(Vector2 size)
        {
            var collider = gameObject.GetComponent<BoxCollider>();
            if (collider == null)
                collider = gameObject.AddComponent<BoxCollider>();

            collider.size = size;

            var colliderGo = new GameObject("ClickProtection2d");
            colliderGo.transform.SetParent(gameObject.transform);
            var clickProt = colliderGo.AddComponent<ClickProtection2d>();
            clickProt.SetSize(size);
        }

        #region LabelButtons

        /// <summary>
        /// Lays labelled buttons out downward: lpos is moved down by the gap plus one button height
        /// before use. Because it is passed by ref, the caller's position advances, so repeated
        /// calls stack buttons.
        /// </summary>
        protected ButtonS_UI CreateButtonWithLabel(ButtonTypes btnType, string keyForLocalization, ref Vector3 lpos,
                                                System.Action<string> OnClick, ButtonColors btnColor = ButtonColors.Blue)
        {
			lpos.y = lpos.y - buttonShiftYpos - btnWithLabelSize.y;

            var annotationBtn = ButtonS_UI.CreateButtonS(scrollAreaTrf, lpos, btnType,
                                                         btnWithLabelSize, btnColor,
                                                         Localization.Translate(keyForLocalization), fontMaxSize: 45);

            var textScpt = annotationBtn.gameObject.GetComponentInChildren<ISunText>();
            annotationBtn.name = btnType.ToString();

            annotationBtn.SubscribeOnButtonClick(OnClick);
            buttonTexts.Add(textScpt);

            // Reads the font size right after creation to update the smallest label size.
            int textFontSize = (int) textScpt.fontSize;
            minFontSize = textFontSize < minFontSize ? textFontSize : minFontSize;

            textIdx++;

            return annotationBtn;
        }

        #endregion
    }
}
