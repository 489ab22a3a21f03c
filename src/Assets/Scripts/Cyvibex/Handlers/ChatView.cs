/*
 * Builds and lays out a Unity chat screen with a header holding a title and optional icon, a
 * vertically scrolling message view, and a bottom input strip with a confirm button. Optional
 * emoji-sticker and item-choice panels slide in under the input. Init<T> creates the background
 * sprite, attaches the subclass component and sets size, id and position, and a subclass then
 * calls CreateView to build the contents. Header growth, bottom-panel toggling and hiding the
 * input strip each recompute the scroll view from the chat height minus header and bottom heights,
 * then reposition the children. Update drives both scrollers every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using Cyvibex.Utils;
using System.Linq;
using static Cyvibex.TaskScripts.Common.TaskUtils;
using System;

namespace Cyvibex.Handlers
{
    class ChatView : CyvibexController
    {
        /// <summary>
        /// Default strip heights used to lay out the chat; BottomHeight and ShowBottomPanel measure
        /// every bottom-strip height from defaultBottomHeight.
        /// </summary>
        public static readonly float defaultHeaderHeight = 60f;
        public static readonly float defaultHeaderZPos = -25f;
        public static readonly float defaultBottomHeight = 80f;
        /// <summary>
        /// Static, so one header height is shared by every ChatView instance; SetHeaderHeight
        /// updates it, and BottomHeight and SetChatHeight subtract it when sizing the scroll view.
        /// </summary>
        protected static float currentHeaderHeight = defaultHeaderHeight;
        private static readonly float stickerPanelHeight = 160f;
        /// <summary>
        /// Bound used when saving recently picked emojis; the click handler in EnableStickerPanel
        /// shows how many keys actually get stored.
        /// </summary>
        private static readonly int maxFavEmojiCount = 5;

        protected string _chatId;
        /// <summary>
        /// unique user identity
        /// </summary>
        protected string _userUUID;
        public string ChatId { get { return _chatId; } }

        /// <summary>
        /// Init replaces this only when a non-zero size is passed, and SetChatHeight never changes
        /// it, which is what lets ResetChatHeight restore the original height.
        /// </summary>
        protected Vector2 _chatSize = new Vector2(ScreenWidth, ScreenHeight); //swap x and y when chat is widget
        public Vector2 TopAreaSize { get { return headerSize; } }
        public Vector2 BottomAreaSize { get { return bottomAreaSize; } }
        protected Vector2 headerSize = new Vector2(ScreenWidth, defaultHeaderHeight);
        protected Vector2 bottomAreaSize = new Vector2(ScreenWidth, defaultBottomHeight);
        /// <summary>
        /// Starting value only; CreateView recomputes it from the chat width, leaving 100 units for
        /// the buttons and inputBoxMargin for vertical spacing.
        /// </summary>
        Vector2 inputSize = new Vector2(ScreenWidth - 100, defaultBottomHeight - 1.5f * padding);
        readonly float inputBoxMargin = 3 * padding;
        /// <summary>
        /// Recomputed in CreateView and SetChatHeight as the bottom strip height plus a quarter of
        /// the scroll view, e.g. 80 + 0.25 * 860 = 295 for a 1000-high chat.
        /// </summary>
        float bottomAreaMaxHeight = 120;
        Vector2 buttonSize = new Vector2(60, 60);
        protected ButtonS_UI confirmBtn;
        ButtonS stickerBtn;
        /// <summary>
        /// Set in CreateView; the sticker button copies its y and z so both buttons sit on the
        /// input row.
        /// </summary>
        Vector3 confirmBtnPos = Vector3.zero;

        protected ButtonS backBtn;
        public void SubscribeOnScrollToEdges(Action<bool> callback)
        {
            // Delegates to the chat scroller, so it can only be called after CreateView has
            // created chatScroller.
            chatScroller.Handler.SubscribeOnScrollToEdges(callback);
        }


        public Color BottomAreaColor
        {
            get
            {
                // Returns the all-zero default colour when the bottom strip has not been built
                // yet.
                Color col = new Color();
                if (bottomArea != null) col = bottomArea.Color;
                return col;
            }
            set
            {
                if (bottomArea != null) bottomArea.Color = value;
            }
        }

        public Color BackgroundColor
        {
            set
            {
                if (_bg != null) _bg.Color = value;
            }
        }

        public bool EnableBackButton
        {
            set
            {
                // Does nothing until both view and topArea exist; CreateView builds topArea but
                // does not assign view, so its returned object has to be stored in view first.
                if (view != null && topArea != null)
                {
                    Vector2 btnSize = new Vector2(15, 30);

                    // The button is built on first use and then reused; later calls only toggle
                    // and move it.
                    if (backBtn == null)
                    {
                        var btn = SunSprite.CreateSpriteFromCollection("BackButton", topArea.transform, btnSize,
                            "ButtonIconCollection", "angleBracketIcon",
                            true, false, 0, 1f, Cyvibex.TaskScripts.Common.TaskUtils.Anchor.MiddleCenter);
                        btn.Color = ColorUtils.cyvibexColors[CyvibexColors.TextDefault] * new Color(1, 1, 1, .65f);
                        // The collider is wider than the 15-unit icon and as tall as the header,
                        // giving a larger tap area.
                        btn.Collider3d.size = new Vector3(padding * 4, headerSize.y, 1);
                        btn.FlipX = true;
                        btn.transform.localPosition = new Vector3(-headerSize.x / 2 + btnSize.x / 2 + 1.5f * CyvibexController.padding, 0, -15);

                        backBtn = btn.gameObject.AddComponent<ButtonS>();
                        // Uses whatever callback SubscribeOnBackButton stored earlier; if none was
                        // set yet, SubscribeOnBackButton subscribes it once it is called.
                        backBtn.SubscribeOnButtonClick(onBackButton);
                    }

                    // Disabling also shifts the button two screen widths to the left, so it leaves
                    // the visible header instead of being destroyed.
                    backBtn.enabled = value;
                    backBtn.transform.localPosition = new Vector3(-headerSize.x / 2 + btnSize.x / 2 + 1.5f * CyvibexController.padding - (value ? 0 : 2 * CyvibexController.ScreenWidth), 0, 0);
                }
            }
        }

        protected GameObject view;
        protected Vector3 initPosition;
        protected Vector2 _scrollViewSize;
        Action<int> onBackButton;

        /// <summary>
        /// bottomPanelScroller is replaced each time a sticker or choose panel is built on a fresh
        /// bottomPanel.
        /// </summary>
        protected ScrollingHelper chatScroller, bottomPanelScroller;
        /// <summary>
        /// summary of all flags and other objects heights
        /// </summary>
        protected float contentHeight = padding / 2;
        protected SunInputText sunInputText;

        protected GameObject topArea;
        /// <summary>
        /// title
        /// </summary>
        protected ISunText title;
        /// <summary>
        /// separator between top area and viewport
        /// </summary>
        GameObject line1;
        /// <summary>
        /// separator between bottom area and viewport
        /// </summary>
        GameObject line2;
        SunSprite bottomArea;
        SunSprite bottomPanel;
        private float bottomPanelHeight = stickerPanelHeight;
        SunSprite _bg;



        public bool EnableBottomPanel
        {
            set
            {
                // Any existing panel is destroyed first, so every set recreates an empty panel and
                // its old children go with it.
                if (bottomPanel != null)
                {
                    Destroy(bottomPanel.gameObject);
                    bottomPanel = null;
                }

                if (value)
                {
                    // Parented to bottomArea with an upper-centre anchor and top pivot, so the
                    // panel hangs below the input row.
                    bottomPanel = SunSprite.CreateSpriteFromCollection("BottomPanel", bottomArea.transform, bottomAreaSize,
                           "ButtonIconCollection", "square16x16",
                           false, true, 0, 1, Cyvibex.TaskScripts.Common.TaskUtils.Anchor.UpperCenter);
                    bottomPanel.Color = Color.clear;
                    bottomPanel.gameObject.AddComponent<RectTransform>().pivot = new Vector2(.5f, 1);
                    // Starts pushed back to z 100; ShowBottomPanel moves it to z -1 when shown and
                    // back to 100 when hidden.
                    bottomPanel.transform.localPosition = new Vector3(0f, 0, 100);
                }
            }
        }
        /// <summary>
        /// Keys are Unicode code points in hex and double as sprite names in ChatEmojiCollection;
        /// dictionary order is the default icon order before favourites are applied.
        /// </summary>
        Dictionary<string, string> emojiNames = new Dictionary<string, string> {
            {"1F603", "grinning face with big eyes"},
            {"1F604", "grinning face with smiling eyes"},
            {"1F601", "beaming face with smiling eyes"},
            {"1F606", "grinning squinting face"},
            {"1F605", "grinning face with sweat"},
            {"1F923", "rolling on the floor laughing"},
            {"1F602", "face with tears of joy"},
            {"1F642", "slightly smiling face"},
            {"1F643", "upside-down face"},
            {"1F609", "winking face"},
            {"1F610", "neutral face" },
            {"1F631", "face screaming in fear"},
            {"1F621", "pouting face" },
            {"1F644", "face with rolling eyes" },
            { "1F60A", "smiling face with smiling eyes" },
            {"1F607", "smiling face with halo"},

            {"1F60D","smiling face with heart-eyes"},{ "1F929",  "star-struck"}, { "263A", "smiling face"}, { "1F62F", "hushed face"},
            {"1F618", "face blowing a kiss" },{ "1F917", "hugging face"},{ "1F971", "yawning face"},{ "1F972", "smiling face with tear"},
             {  "1F973", "partying face"},{ "1F60B", "face savoring food"},{ "1F648", "see-no-evil monkey"},{ "1F649", "hear-no-evil monkey"},
             {"1F64A", "speak-no-evil monkey"},{ "1F634", "sleeping face"},{ "1F61D", "squinting face with tongue"},{  "1F62C","grimacing face"},
             {  "1F62D", "loudly crying face"},{  "1F60E", "smiling face with sunglasses"},{ "1F9D0", "face with monocle"},{ "1F912", "face with thermometer"},
             {"1F915", "face with head-bandage" },
            {"1F493","beating heart" },{ "1F494", "broken heart"},{ "1F4AB","dizzy" },{ "1F4AF", "hundred points" },
   };
        /// <summary>
        /// Kept in layout order so that UpdateEmojies can reassign sprites by index when the
        /// favourites change.
        /// </summary>
        List<SunSprite> emojiIcons = new List<SunSprite>();

        public bool EnableStickerPanel
        {
            set
            {
                EnableBottomPanel = value;
                // The previous icons were children of the panel that EnableBottomPanel just
                // destroyed, so only the references are dropped here.
                emojiIcons.Clear();

                if (value)
                {
                    float xPos = 0;
                    float yPos = 0;

                    var emojiSize = new Vector2(80, 80);

                    foreach (var emoji in emojiNames)
                    {
                        var emo = SunSprite.CreateSpriteFromCollection(emoji.Key, bottomPanel.transform, emojiSize,
                           "ChatEmojiCollection", emoji.Key,
                           true, false, 0, .5f, Cyvibex.TaskScripts.Common.TaskUtils.Anchor.MiddleCenter);

                        // Grid cell from the panel's top-left corner, one padding in from the
                        // edges, e.g. the first icon is centred at x = -ScreenWidth/2 + 40 +
                        // padding and y = -40 - padding.
                        emo.transform.localPosition = new Vector3(-ScreenWidth / 2 + emojiSize.y / 2 + padding + xPos, -emojiSize.y / 2 - padding - yPos, -.1f);
                        var emoButton = emo.gameObject.AddComponent<ButtonS>();
                        emoButton.SubscribeOnButtonClick((string s) =>
                        {
                            OnStickerSelect(s);

                            List<string> favEmojis = new List<string>(maxFavEmojiCount);
                            // Favourites are stored in PlayerPrefs as one string of keys, each
                            // followed by ';'; RemoveEmptyEntries drops the empty piece after the
                            // trailing separator.
                            var lastFavEmoji = PlayerPrefs.GetString("fav_emoji", "").Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);

                            bool alreadyIn = false;

                            for (int z = 0; z < lastFavEmoji.Length; z++)
                                if (s == lastFavEmoji[z])
                                {
                                    // Already a favourite: the stored array is reordered in place
                                    // through ShiftElement, and the key is not added a second
                                    // time.
                                    ShiftElement(lastFavEmoji, z, 0);
                                    alreadyIn = true;
                                    break;
                                }

                            if (!alreadyIn)
                                favEmojis.Add(s);

                            // Appends stored favourites while the list holds at most
                            // maxFavEmojiCount entries, so up to maxFavEmojiCount + 1 keys are
                            // written; e.g. stored "A;B;C" and picking D writes "D;A;B;C;".
                            for (int z = 0; favEmojis.Count <= maxFavEmojiCount && z < lastFavEmoji.Length; z++)
                                favEmojis.Add(lastFavEmoji[z]);

                            var str = "";
                            foreach (var fav in favEmojis) str += fav + ";";

                            PlayerPrefs.SetString("fav_emoji", str);

                        });

                        emojiIcons.Add(emo);

                        xPos += emojiSize.x;
                        // Starts a new row once the next icon would not fit; with a screen width
                        // of 640 the check passes through xPos 560 and wraps after the eighth
                        // icon.
                        if (xPos > ScreenWidth - emojiSize.x)
                        {
                            xPos = 0;
                            yPos += emojiSize.y;
                        }
                    }

                    bottomPanelScroller = bottomPanel.gameObject.AddComponent<ScrollingHelper>();
                    bottomPanelScroller.SetScrollController(DirectionMode.Vertical, new Vector2(ScreenWidth, bottomPanelHeight), true, true,
                        padding * 2, 0, null, true, true);
                    bottomPanelScroller.ShowSlider = false;
                    bottomPanelScroller.TopMask.depth = 1;
                    bottomPanelScroller.BottomMask.depth = 1;

                    // Makes room for the sticker button on the left: the input loses 70 units of
                    // width and its centre moves 35 to the right, which keeps its right edge in
                    // place.
                    sunInputText.SetSize = sunInputText.Size + new Vector2(-70, 0);
                    sunInputText.transform.localPosition += new Vector3(35, 0);

                    var stickerBtnPos = confirmBtnPos;
                    // Mirrors the confirm button with the same y and z, but one padding from the
                    // left edge instead of the right.
                    stickerBtnPos.x = -_chatSize.x / 2 + buttonSize.x / 2 + padding;
                    var stick = SunSprite.CreateSpriteFromTexture("StickerIconButton", bottomArea.transform, buttonSize * .8f,
                        "Textures/emojiIcon",
                        true, false, 0, 0, Cyvibex.TaskScripts.Common.TaskUtils.Anchor.MiddleCenter);

                    stick.transform.localPosition = stickerBtnPos;
                    stick.Color = ColorUtils.cyvibexColors[CyvibexColors.TextDefault] * new Color(1, 1, 1, .65f);

                    stickerBtn = stick.gameObject.AddComponent<ButtonS>();

                    stickerBtn.SubscribeOnButtonClick((int n) =>
                    {
                        // Favourite order is read again only when the panel is about to open, so
                        // picks made while it is open show up the next time it opens.
                        if (!bottomPanelShown)
                            UpdateEmojies();//if we open panel then update emojies

                        ShowBottomPanel(!bottomPanelShown, bottomPanelHeight);
                    });

                    // The panel is built hidden; ShowBottomPanel also sets the scroller mask and
                    // bottom strip height for that state.
                    ShowBottomPanel(false, bottomPanelHeight);
                }
                else
                {
                    // Only the sticker button needs removing here; the panel and its icons went
                    // with EnableBottomPanel(false).
                    if (stickerBtn != null) Destroy(stickerBtn.gameObject);
                }
            }
        }

        //choose panel
        public float EnableChoosePanel(bool enable, SunSprite[] chooseItems, bool shuffle = false)
        {
            // Rebuilds the bottom panel, so items reparented into it by an earlier call are
            // destroyed along with the old panel.
            EnableBottomPanel = enable;

            float xPos = 0;
            float yPos = 0;
            if (enable && chooseItems != null)
            {
                if (shuffle) chooseItems.ShuffleArray();

                int itemsCount = chooseItems.Length;
                bool centerFirstIcon = false;

                for (int i = 0; i < itemsCount; i++)
                {
                    if (chooseItems[i] != null)
                    {
                        // Wraps before placing an item that would overrun the scroll view width;
                        // once any wrap happens, the rows stay left-aligned.
                        if (xPos > _scrollViewSize.x - (chooseItems[i].Size.x + padding))
                        {
                            xPos = 0;
                            yPos += chooseItems[i].Size.y + padding;
                            centerFirstIcon = true;
                        }

                        chooseItems[i].transform.SetParent(bottomPanel.transform);

                        chooseItems[i].transform.localPosition = new Vector3(-ScreenWidth / 2 + chooseItems[i].Size.x / 2 + padding + xPos, -chooseItems[i].Size.y / 2 - padding - yPos, -1);
                        // Items in a row are spaced by half a padding, while rows are separated by
                        // a full padding.
                        xPos += chooseItems[i].Size.x + padding / 2;
                    }
                }
                // Single row: every item shifts by the midpoint of the first and last x, which
                // centres the row; e.g. items at -200, -90 and 20 have midpoint -90 and end at
                // -110, 0 and 110.
                if (!centerFirstIcon)
                {
                    var centerOfIcons = (chooseItems.Last().transform.localPosition.x + chooseItems.First().transform.localPosition.x) / 2;
                    for (int i = 0; i < itemsCount; i++)
                    {
                        chooseItems[i].transform.localPosition -= new Vector3(centerOfIcons, 0, 0);
                    }
                }
                bottomPanelScroller = bottomPanel.gameObject.AddComponent<ScrollingHelper>();
                bottomPanelScroller.SetScrollController(DirectionMode.Vertical, new Vector2(ScreenWidth, bottomPanelHeight), true, true,
                    padding * 2, 0, null, true, true);
                bottomPanelScroller.ShowSlider = false;
                bottomPanelScroller.TopMask.depth = 1;
                bottomPanelScroller.BottomMask.depth = 1;
                // Adds the first item's height so the return value is the total height of the
                // rows; it stays 0 when the panel is disabled or no items are given.
                yPos += chooseItems[0].Size.y;
            }

            return yPos;
        }


        /// <summary>
        /// Builds the display order from the stored favourites first, then every other emoji key in
        /// dictionary order, and gives the icon at each index that sprite and object name; e.g.
        /// favourites "1F602;1F609" put those two first, followed by the rest starting at 1F603.
        /// </summary>
        private void UpdateEmojies()
        {
            List<string> favEmoji = new List<string>(PlayerPrefs.GetString("fav_emoji", "").Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries));

            foreach (var emoji in emojiNames)
            {
                if (!favEmoji.Contains(emoji.Key)) favEmoji.Add(emoji.Key);
            }

            if(emojiIcons != null)
                for (int i = 0; i < emojiIcons.Count; i++)
                {
                    emojiIcons[i].SetSprite(favEmoji[i]);
                    emojiIcons[i].name = favEmoji[i];
                }       
        }

        private void OnDestroy()
        {
            // Runs when the component is destroyed; besides DBChat.HideWaitingSprite, it destroys
            // the object held in view and clears the reference.
            DBChat.HideWaitingSprite();

            Destroy(view);
            view = null;
        }

        public void SubscribeOnBackButton(Action<int> callback)
        {
            // Replaces any earlier callback; if the back button already exists it is subscribed
            // right away, otherwise EnableBackButton subscribes it when it creates the button.
            onBackButton = callback;

            if (backBtn != null)
                backBtn.SubscribeOnButtonClick(onBackButton);
        }

        /// <summary>
        /// Factory for a chat of subclass T: creates a 100x100 background sprite under objectsTrf,
        /// adds T to it and resizes it to the chat size. A zero size keeps the full-screen default,
        /// the device unique identifier becomes the user id, and lPos is stored as initPosition for
        /// HideBottomArea. The subclass still has to call CreateView to build the contents.
        /// </summary>
        public static T Init<T>(string chatId, Vector2 size = new Vector2(), Transform pTrfm = null, Vector3 lPos = new Vector3(),
           Color background = new Color()) where T : ChatView
        {
            var bgObject = SunSprite.CreateSpriteFromTexture("Chat", CyvibexController.objectsTrf, new Vector2(100, 100),
                    "", false, true, 0, 0, Cyvibex.TaskScripts.Common.TaskUtils.Anchor.MiddleCenter);
            bgObject.Color = background;

            var chat = bgObject.gameObject.AddComponent<T>();

            if (size != new Vector2())
                chat._chatSize = size;

            bgObject.Size = chat._chatSize;
            chat._chatId = chatId; chat._userUUID = SystemInfo.deviceUniqueIdentifier;
            chat._bg = bgObject;

            chat.transform.SetParent(pTrfm);
            chat.transform.localPosition = chat.initPosition = lPos;

            return chat;
        }

        /// <summary>
        /// Builds the header, bottom input strip, separators and chat scroller in local space
        /// centred on this object, using _chatSize as set by Init. With height 1000 the header is
        /// centred at y 470, the view's top is at 440 and the bottom strip's top edge is at -420,
        /// which leaves an 860-high scroll view.
        /// </summary>
        protected GameObject CreateView(string title, Texture2D iconTexture, CyvibexController.ButtonTypes confirmBtnType = ButtonTypes.UpArrow,
            Action<string> onConfirmClick = null)
        {
            // Header and bottom strips take the chat width, which can differ from the screen width
            // used by the field initialisers.
            headerSize = new Vector2(_chatSize.x, headerSize.y);
            bottomAreaSize = new Vector2(_chatSize.x, bottomAreaSize.y);

            var viewGo = new GameObject("View");
            viewGo.transform.SetParent(transform);
            viewGo.transform.localPosition = new Vector3(0, _chatSize.y / 2 - headerSize.y, -1);

            //top area
            topArea = new GameObject("Header");
            topArea.transform.SetParent(transform);
            topArea.transform.localPosition = new Vector3(0, _chatSize.y / 2 - headerSize.y / 2, defaultHeaderZPos);

            {
                this.title = UTextCreate.CreateUiTextGO(topArea, "Title");
                this.title.TextContainerSize = headerSize;
                this.title.FontSize(30);
                this.title.alignment = TextAnchor.MiddleCenter;
                this.title.text = title;
                this.title.color = ColorUtils.cyvibexColors[CyvibexColors.TextDefault];
                this.title.transf.localPosition = Vector3.zero;

                // With an icon, the title is left-aligned and narrowed by the icon width plus 6
                // paddings; the icon is 85% of the header height (51 for 60) and sits 5 paddings
                // from the left edge.
                if (iconTexture != null)
                {            
                    var chatIcon = SunSprite.CreateSpriteFromTexture("Icon", topArea.transform, new Vector2(headerSize.y, headerSize.y) * .85f, iconTexture,
                       false, false, 0, 1, Cyvibex.TaskScripts.Common.TaskUtils.Anchor.MiddleCenter);

                    this.title.TextContainerSize = new Vector2(headerSize.x - chatIcon.Size.x - 6 * padding, headerSize.y);
                    this.title.alignment = TextAnchor.MiddleLeft;
                    this.title.transf.localPosition += new Vector3(chatIcon.Size.x / 2 + 3 * padding, 0, 0);

                    chatIcon.transform.localPosition = new Vector3(-headerSize.x / 2 + 5 * padding + chatIcon.Size.x / 2, 0, 0);
                }
            }

            bottomArea = SunSprite.CreateSpriteFromCollection("InputArea", transform, bottomAreaSize,
                "ButtonIconCollection", "square16x16",
                true, false, 0, 1, Cyvibex.TaskScripts.Common.TaskUtils.Anchor.UpperCenter);
            // Top pivot, so the localPosition y below is the strip's upper edge, placed
            // bottomAreaSize.y above the chat bottom.
            bottomArea.gameObject.AddComponent<RectTransform>().pivot = new Vector2(.5f, 1);
            bottomArea.transform.localPosition = new Vector3(0, -_chatSize.y / 2 + bottomAreaSize.y, -6f);

            inputSize = new Vector2(bottomAreaSize.x - 100, bottomAreaSize.y - inputBoxMargin);

            SunInputText.Flag flag = SunInputText.Flag.ChatDefault;

            // Sits 40 left of centre to leave the right side to the confirm button, and 1.5
            // paddings below the strip's top edge; its height changes reach
            // OnInputTextHeightChange.
            sunInputText = SunInputText.CreateNewObj("SunInputText", bottomArea.transform, inputSize, 
                new Vector3(-40, -1.5f * padding, -20), TextAnchor.MiddleLeft, false, 24, flag);
            sunInputText.CharCountMax = 4000;
            sunInputText.Idx = 0;
            sunInputText.selectEffect = true;
            sunInputText.Text = "";
            sunInputText.SubscribeOnTextHeight(OnInputTextHeightChange);

            // One padding in from the right edge and vertically centred in the default-height
            // strip.
            confirmBtnPos = new Vector3(_chatSize.x / 2 - buttonSize.x / 2 - padding, -bottomAreaSize.y / 2, -15f);
            confirmBtn = ButtonS_UI.CreateButtonS(bottomArea.transform, confirmBtnPos, confirmBtnType, buttonSize,
                CyvibexController.ButtonColors.Blue);

            confirmBtn.SubscribeOnButtonClick(s =>
            {
                // The wrapper lets onConfirmClick be null.
                if (onConfirmClick != null)
                    onConfirmClick(s);
            });

            line1 = CreatePanel(topArea.transform, new Vector3(0, -headerSize.y / 2, -1), new Vector2(_chatSize.x - 2 * padding, padding * 0.1f), 0, CyvibexColors.DragHandle, 0);
            // Cloned from line1 and placed at local y 0, which is the top edge of bottomArea
            // because of its top pivot.
            line2 = Instantiate(line1, bottomArea.transform);
            line2.transform.localPosition = new Vector3(0, 0, -1);

            _scrollViewSize = new Vector2(_chatSize.x, _chatSize.y - headerSize.y - bottomAreaSize.y);

            chatScroller = viewGo.AddComponent<ScrollingHelper>();
            chatScroller.SetScrollController(DirectionMode.Vertical, _scrollViewSize, true, true, padding * 2, 0);
            chatScroller.ShowSlider = false;

            contentHeight = _scrollViewSize.y - padding / 2;
            bottomAreaMaxHeight = bottomAreaSize.y + .25f * _scrollViewSize.y;

            return viewGo;
        }

        /// <summary>
        /// Needs a panel built by EnableStickerPanel or EnableChoosePanel, because it uses
        /// bottomPanelScroller; without a panel it does nothing. Showing grows the bottom strip to
        /// defaultBottomHeight + panelHeight (80 + 160 = 240 for stickers), animates the chat
        /// scroll position by panelHeight over 0.18 s and shrinks _scrollViewSize by the same
        /// amount, while hiding reverses each step.
        /// </summary>
        public void ShowBottomPanel(bool show, float panelHeight)
        {
            if (bottomPanel != null)
            {
                bottomPanel.transform.localPosition = new Vector3(0, 0, show ? -1 : 100);
                bottomPanelScroller.UpdateMask(new Vector2(ScreenWidth, panelHeight));

                float newBottomAreaHeight = defaultBottomHeight +
                    (show ? panelHeight : 0);
                BottomHeight(newBottomAreaHeight);

                Vector2 pos = chatScroller.Position;
                chatScroller.AnimToPos(new Vector2(0, pos.y + (show ? panelHeight : -panelHeight)), .18f);
                _scrollViewSize = new Vector2(_scrollViewSize.x, _scrollViewSize.y + (show ? -panelHeight : panelHeight));

                bottomPanelShown = show;
            }
        }

        #region StickerPanel



        /// <summary>
        /// Override this to handle a picked emoji; the click handler calls it with its string
        /// before the favourites are saved.
        /// </summary>
        protected virtual void OnStickerSelect(string unicode)
        {

        }

        #endregion

        /// <summary>
        /// Only grows the header: requests below headerSize.y, or made before CreateView, are
        /// ignored. The delta is taken against the static currentHeaderHeight, e.g. h 90 from 60
        /// extends the top mask by 30 and moves it and line1 down 30 world units; the title and
        /// header stay where they are.
        /// </summary>
        public void SetHeaderHeight(float h = 60)
        {
            if (chatScroller != null && h >= headerSize.y)
            {
                float delta = h - currentHeaderHeight;
                Vector3 dlt = new Vector3(0, delta, 0);
                var mask = chatScroller.TopMask.size;
                chatScroller.TopMask.size = new Vector2(mask.x, mask.y + delta);
                chatScroller.TopMask.transform.position -= dlt;

                line1.transform.position -= dlt;

                currentHeaderHeight = h;
            }
        }

        bool keyboardHidden = true;
        public bool KeyboardHidden { get { return keyboardHidden; } }
        Action<float, bool> onKeybStatus;
        public void SubscribeOnKeyboardStatus(Action<float, bool> callback)
        {
            // Stores a single callback, replacing any earlier one.
            onKeybStatus = callback;
        }

        private void OnInputTextHeightChange(float h)
        {
            // Adds inputBoxMargin back so the strip keeps the same spacing around the text that
            // CreateView used.
            SetBottomAreaHeight(h + inputBoxMargin);
        }

        protected void SetBottomAreaHeight(float height, bool holdScroll = false)
        {
        }

        /// <summary>
        /// Lays out the bottom strip for a height measured up from the chat bottom and returns the
        /// resulting scroll view size. The input and buttons keep their offsets from the strip's
        /// top edge: at the default height 80 the input lands at -1.5 paddings and the buttons at
        /// -40, the same as in CreateView.
        /// </summary>
        Vector2 BottomHeight(float height)
        {
            bottomArea.transform.localPosition = new Vector3(0, -_chatSize.y / 2 + (height), -10);

            var yOffset = bottomArea.transform.position.y + ScreenHeight / 2 - bottomAreaSize.y;

            bottomArea.Size = new Vector3(_chatSize.x, height + yOffset);

            var pos = sunInputText.transform.localPosition;
            pos.y = -height - 1.5f * padding + defaultBottomHeight;
            sunInputText.transform.localPosition = pos;

            pos = confirmBtn.transform.localPosition;
            pos.y = -height + bottomAreaSize.y / 2;
            confirmBtn.transform.localPosition = pos;

            if (stickerBtn != null)
            {
                pos = stickerBtn.transform.localPosition;
                pos.y = -height + bottomAreaSize.y / 2;
                stickerBtn.transform.localPosition = pos;
            }

            // Uses the shared header height, so a header grown by SetHeaderHeight also shrinks the
            // view.
            Vector2 viewSize = new Vector2(_chatSize.x, _chatSize.y - currentHeaderHeight - height);

            chatScroller.UpdateViewSize(viewSize);
            chatScroller.transform.localPosition = new Vector3(0, _chatSize.y / 2 - currentHeaderHeight, -1f);

            return viewSize;
        }

        // When topic closed
        public void HideBottomArea(bool hide)
        {
            float newY;

            // Hiding grows the chat by the strip height and lowers its centre by half of that, so
            // the top edge stays put and the strip lands just below the original frame; e.g.
            // height 1000 and strip 80 give height 1080, a centre 40 lower and a scroll view 80
            // taller.
            if (hide)
            {
                var trfmY = initPosition.y + _chatSize.y / 2;
                var bottomY = initPosition.y - _chatSize.y / 2 - bottomAreaSize.y;
                float distance = trfmY - bottomY;
                newY = initPosition.y - bottomAreaSize.y / 2;

                sunInputText.gameObject.SetActive(false);
                confirmBtn.gameObject.SetActive(false);

                bottomArea.GetComponent<BoxCollider>().enabled = false;

                SetChatHeight(distance);
            }
            else
            {
                bottomArea.GetComponent<BoxCollider>().enabled = true;

                sunInputText.gameObject.SetActive(true);
                confirmBtn.gameObject.SetActive(true);

                ResetChatHeight();
                newY = initPosition.y;
            }


            // Only y changes; x and z of the chat's local position stay as they were.
            var trfm = transform.localPosition;
            trfm.y = newY;
            transform.localPosition = trfm;
        }

        /// <summary>
        /// Resizes the background sprite created by Init to the new height and lays the header,
        /// scroller and bottom strip out against it. It then animates the scroller to ContentSize.y
        /// minus the view height, the end of the content, and leaves _chatSize unchanged.
        /// </summary>
        public void SetChatHeight(float newHeight)
        {
            var newSize = _chatSize;
            newSize.y = newHeight;
            GetComponent<SunSprite>().Size = newSize;
            topArea.transform.localPosition = new Vector3(0, newSize.y / 2 - headerSize.y / 2, defaultHeaderZPos);

            _scrollViewSize = new Vector2(newSize.x, newSize.y - currentHeaderHeight - bottomAreaSize.y);
            chatScroller.UpdateViewSize(_scrollViewSize);

            chatScroller.gameObject.transform.localPosition = new Vector3(0, newSize.y / 2 - currentHeaderHeight, -1f);
            bottomArea.transform.localPosition = new Vector3(0, -newSize.y / 2 + bottomAreaSize.y, -10);

            bottomAreaMaxHeight = bottomAreaSize.y + .25f * _scrollViewSize.y;

            chatScroller.AnimToPos(new Vector2(0, chatScroller.ContentSize.y - _scrollViewSize.y), .18f);
        }

        public void ResetChatHeight()
        {
            SetChatHeight(_chatSize.y);
        }

        protected void ScrollTo(float posY, float height)
        {
            // With a view of 860, header 60 and padding 10, posY 500 and height 100 give 500 + 860
            // - 50 - 60 + 10 - 200 = 1060, so Position becomes (0, -1060).
            var newPos = posY + _scrollViewSize.y - height / 2 - headerSize.y + padding - 200;
            chatScroller.Position = new Vector2(0, -newPos);
        }

        /// <summary>
        /// Set each frame by Update from UpdateScrolling's result, for subclasses to read.
        /// </summary>
        protected bool didScrolling;
        bool enableScrolling = true;
        bool bottomPanelShown;
        /// <summary>
        /// The chat scroller is driven every frame while enableScrolling is set; the panel scroller
        /// runs only while the bottom panel is shown.
        /// </summary>
        protected virtual void Update()
        {
            if (enableScrolling && chatScroller != null)
            {
                didScrolling = chatScroller.UpdateScrolling();
            }

            if (bottomPanelScroller != null)
            {
                if (bottomPanelShown)
                    bottomPanelScroller.UpdateScrolling();
            }
        }
    }
}
