/*
 * Builds and runs a draggable panel that slides in from the right edge to show Bible verses as a
 * hint for the current lesson task, with a pull-tab icon, a resize handle, font zoom buttons and
 * voiceover playback per group of verses. CreateObj must run first to build the sprites, buttons
 * and drag limits. SetBibleTexts then assembles the marked-up text from key verses, the given
 * verses and possibly an extra hint fragment, records each verse as a BiblePart with its paragraph
 * index and audio path, and passes the text to UpdateText, which rebuilds the TextViewer.
 * Voiceover state lives in the static CyvibexController.voiceOverAudio4BibleHint player, and
 * biblePartIdx selects which part's audio is loaded. Show and hide states reported by the drag
 * base class pause or resume per-frame work, move the icon and send one analytics event per
 * showing through SendStat.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvibex.Common;
using Cyvibex.Handlers;
using Cyvibex.L10n;
using Cyvibex.IO;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Controllers;
using Cyvibex.Models.Tasks;
using System.Text.RegularExpressions;
using DG.Tweening;
using Bible = Cyvibex.Models.Bible;

namespace Cyvibex.Utils
{
    /// <summary>
    /// Kept as a single instance through the static instance field. Members used here but not
    /// declared in this class, such as _size, shownPos, hiddenPos, padding and MouseDragShift, are
    /// inherited from DraggablePanel.
    /// </summary>
    public class BibleHintPanel : DraggablePanel
    {

        // ImageItem defines an individual image item within the BibleHintPanel.

        public struct ImageItem
        {
            /// <summary>
            /// AddImagesToText also uses the key as the name of the sprite it creates for this
            /// image.
            /// </summary>
            public string imagePath;  // The path to the image.
            public string key;         // The key associated with the image.
        }

        // BiblePart defines a part of the bible text (meaning a verse or a group of verses) in the BibleHintPanel.
        private struct BiblePart
        {
            /// <summary>
            /// Copied from the verse id; OnStatePanel searches parts by this id to honour
            /// lesson.ForceShowBibleTextId.
            /// </summary>
            public int id;                // The ID of the bible part.
            /// <summary>
            /// Index into TextViewer.ParagraphsList where this part's text begins;
            /// ScrollToBiblePart reads the first word's bounds from that paragraph.
            /// </summary>
            public int paragraphIdx;      // The paragraph index for this bible part.
            /// <summary>
            /// Relative to lesson.audiosPath. An empty value means the part has no audio, and
            /// previous/next navigation skips over it.
            /// </summary>
            public string voiceoverPath;  // The path to the voiceover audio file for this bible part.
            /// <summary>
            /// Empty for the extra hint part only when its reference text is empty;
            /// GetBiblePartIdxFromSelection ignores parts whose reference is "".
            /// </summary>
            public string reference;      // The reference for this bible part.
        }

        /// <summary>
        /// Bit values are combined with | and tested with HasFlag; CreateObj stores the chosen set
        /// in _flags.
        /// </summary>
        [Flags]
        public enum Flag
        {
            None = 0,
            LessonTitle = 1,
            ShowImages = 4,
            ScrollToPart = 8, // Scroll right on opening to forced bible text
            PlayAllParts = 16, // Play whole Bible texts with bible-part switcher
        }

        /// <summary>
        /// Reported as openReason by SendStat. OnClickBibleIcon sets it to "pullTab", and the
        /// Hidden state clears it again.
        /// </summary>
        public string openReasonTag = "";

        /// <summary>
        /// Set by CreateObj and never changed afterwards in this class, apart from the public Flags
        /// setter.
        /// </summary>
        private Flag _flags;
        /// <summary>
        /// True from the moment the panel is shown until the first SendStat call, so each showing
        /// yields at most one analytics event.
        /// </summary>
        private bool _sendStat;
        /// <summary>
        /// realtimeSinceStartup at the last Shown state; stays 0 until then, so displayTime is only
        /// reported after a real showing.
        /// </summary>
        private float _showTime;
        private int _wordsCount;
        /// <summary>
        /// Set once an audio source has loaded; SendStat adds listen time only when this is true.
        /// </summary>
        private bool _hasVoiceover;
        /// <summary>
        /// Seconds of voiceover heard, accumulated whenever playback pauses, ends or is reported
        /// while still playing.
        /// </summary>
        private float _voListenTime;

        public enum SizeState
        {
            Compact,
            Extend
        }
        /// <summary>
        /// Starts as Compact, the enum's first value, which matches defaultSize set in CreateObj.
        /// </summary>
        private SizeState sizeState;
        private ButtonS_UI playBtn;
        private ButtonS_UI prevBtn;
        private ButtonS_UI nextBtn;
        private GameObject buttonsPanel;
        private ButtonS_UI closeBtn;

        /// <summary>
        /// Height of the strip at the panel bottom reserved for the resize handle; it is subtracted
        /// from the panel collider and the text viewer heights.
        /// </summary>
        private const float resizeBtnHeight = 22f;
        private Cyvibex.Handlers.ButtonS resizeBtn;

        private ButtonS_UI fontInBtn;
        private ButtonS_UI fontOutBtn;
        private GameObject fontSizePanel;
        /// <summary>
        /// Fraction of the icon width by which the icon moves between its hidden and shown x
        /// positions.
        /// </summary>
        private Single bibleIconShiftXpos = 0.21f;
        private Vector2 bibleIconSize = new Vector2(padding * 4.5f, padding * 4.5f);
        private ButtonS bibleIconBtn;
        /// <summary>
        /// Set when playback starts; Update uses it to switch the play button back to Play once the
        /// player stops on its own.
        /// </summary>
        private bool isPlayingBv;
        /// <summary>
        /// Keeps the previous part's path when the selected part has no voiceover, because
        /// LoadVoicoverForBiblePart only assigns it for non-empty paths.
        /// </summary>
        private string audioPath;
        /// <summary>
        /// Path of the currently loaded audio; matching it prevents reloading the same file.
        /// </summary>
        private string audioPathLast = string.Empty;

        private tk2dSlicedSprite bibleIconSpr;
        private SunSprite panelSpr;

        /// <summary>
        /// 3D box placed behind the panel (z = 1) and sized to the panel, so clicks on the panel
        /// are caught by it.
        /// </summary>
        private BoxCollider clickProtect3d;
        private BoxCollider2D panelCollider2d;
        /// <summary>
        /// Sprites built by AddImagesToText; every TextViewer rebuild in UpdateText receives them
        /// again.
        /// </summary>
        private List<GameObject> imageItems = new List<GameObject>();

        public Task currTask;
        public static BibleHintPanel instance;
        /// <summary>
        /// Index into bibleParts of the part whose voiceover is loaded, or -1 when none is
        /// selected.
        /// </summary>
        private int biblePartIdx = -1;
        private List<BiblePart> bibleParts = new List<BiblePart>();

        /// <summary>
        /// While true, Update skips text viewer updates and play-state checks; SetPause also
        /// deactivates the panel sprite.
        /// </summary>
        private bool isPause;

        /// <summary>
        /// Click handler on the panel sprite, used only to detect double clicks.
        /// </summary>
        private ButtonS panelAsButton;
        private TextViewer textViewer;

        private Vector2 closeButtonSize;
        private Vector2 extendedSize;
        private Vector2 defaultSize;

        private float defaultPanelPosY;
        private float extendPanelPosY;

        private float bibleIconHiddenPos;
        private float bibleIconShownPos;

        private GameObject titleObj;
        private SunSprite lessonIcon;
        private const float titleHeight = 70f;

        private GameObject line1;
        private GameObject line2;
        private GameObject bottomBar;

        /// <summary>
        /// -1 means not yet read; UpdateText then loads it from PlayerPrefs or an age-based default
        /// and clamps it to 0.62–1.5.
        /// </summary>
        private Single fontSizeMultiplyer = -1;

        /// <summary>
        /// Used as the fade length when stopping at voEnd, as the lead time before voEnd, and as
        /// the rewind step after a pause.
        /// </summary>
        private Single pauseFadeDuration = 0.3f;

        /// <summary>
        /// Guards against starting a zoom button animation while another is still running; cleared
        /// in the tween's OnComplete.
        /// </summary>
        private bool showZoom;
        /// <summary>
        /// True while the zoom buttons are open; Update closes them after 2 seconds without a size
        /// change.
        /// </summary>
        private bool fontZoom;

        /// <summary>
        /// txt is the full marked-up text given to the viewer; txtForHighlight is the phrase
        /// searched and highlighted in it.
        /// </summary>
        private string txt, txtForHighlight;
        private float fontZoomTime;
        /// <summary>
        /// Start and end times in seconds of the hint's segment in the audio; voEnd of 0 means
        /// playback runs without a forced stop.
        /// </summary>
        private float voStart, voEnd;
        /// <summary>
        /// Time.time when playback last started; listen time is measured from it.
        /// </summary>
        private float startTime;
        /// <summary>
        /// Lets Flag.ScrollToPart scroll only on the first Shown state after the panel was hidden.
        /// </summary>
        private bool wasHidden = true;

        /// <summary>
        /// Running icon fade, kept so EnableBibleIcon can stop it before starting another one.
        /// </summary>
        Coroutine dofadeCo;

        /// <summary>
        /// Invoked each time the panel reaches the Shown state, if set.
        /// </summary>
        System.Action onPanelShownCallback;

        public Flag Flags
        { get { return _flags; } set { _flags = value; } }

        /// <summary>
        /// Counts the words of all text paragraphs in the viewer and sends a "biblePanel" event
        /// with lesson data plus optional fields. Does nothing without a lesson scene and lesson.
        /// It reads textViewer directly, so the text must have been built. Example: shown at
        /// realtime 100 and closed at 112.5 gives displayTime 12.5.
        /// </summary>
        void SendStat(string exitReason)
        {
            if (CyvibexController._LessonScene != null && CyvibexController._LessonScene.lesson != null)
            {
                var lesson = CyvibexController._LessonScene.lesson;
                _wordsCount = 0;
                foreach (TextViewer.Paragraph par in textViewer.ParagraphsList)
                {
                    if (par.type == TextViewer.ParagraphType.Text)
                    {
                        _wordsCount += par.words.Count;
                    }
                }
                // lesson.number + "" turns the number into a string before it is sent.
                var props = new Dictionary<string, object>() { { "lessonID", lesson.number + "" }, { "themeTag", Lesson.currentTag }, { "wordsCount", _wordsCount } };
                if (!string.IsNullOrEmpty(lesson.GetBTIdString))
                { props.Add("btLessonID", lesson.GetBTIdString); }
                if (!string.IsNullOrEmpty(openReasonTag))
                { props.Add("openReason", openReasonTag); }
                if (!string.IsNullOrEmpty(exitReason))
                { props.Add("exitReason", exitReason); }
                if (lesson.ForceShowBibleTextId >= 0)
                { props.Add("biblePartID", lesson.ForceShowBibleTextId); }
                if (_showTime > 0f)
                { props.Add("displayTime", Time.realtimeSinceStartup - _showTime); }
                if (_hasVoiceover)
                {
                    // Playback still running is not yet counted in _voListenTime, because
                    // PlayVoiceoverBv adds time only on pause, so the current span is added here.
                    if (CyvibexController.voiceOverAudio4BibleHint.audioSource != null && CyvibexController.voiceOverAudio4BibleHint.audioSource.isPlaying)
                    {
                        props.Add("voPlaying", true);
                        _voListenTime += Time.time - startTime;
                    }
                    // Formatted to one decimal, e.g. 12.34 seconds is sent as "12.3".
                    props.Add("voListenTime", _voListenTime.ToString("F1"));
                }
                Main.SendEvent("biblePanel", props);
            }
        }

        public bool Extended { get { return sizeState == SizeState.Extend; } }

        /// <summary>
        /// Hides the handle by shrinking it to near-zero scale instead of deactivating it, so its
        /// tweens and handlers stay intact.
        /// </summary>
        public bool EnableResizeBtn
        {
            set
            {
                resizeBtn.Enabled = value;
                resizeBtn.transform.localScale = value ? Vector3.one : CyvibexController.nearZeroVector;
            }
        }

        /// <summary>
        /// Loads all textures in one request and, in the callback, builds one sprite per texture,
        /// scaled down to fit the panel but never enlarged. Near-square images (aspect between 0.98
        /// and 1.04) are limited to half the panel width, others to the width minus three paddings.
        /// Example: a 400×400 image in a 600-wide panel gets maxWidth 300 and scale 0.75, giving
        /// 300×300. Textures are matched to keys by position. The sprites appear in the text only
        /// when UpdateText next rebuilds the viewer.
        /// </summary>
        public void AddImagesToText(ImageItem[] images)
        {
            int count = images.Length;
            string[] imagePaths = new string[count];
            string[] keys = new string[count];
            for (int i = 0; i < count; i++)
            {
                imagePaths[i] = images[i].imagePath;
                keys[i] = images[i].key;
            }

            Storage.GetTextures(imagePaths, (Texture2D[] textures) =>
            {
                for (int i = 0; i < textures.Length; i++)
                {
                    var aspect = (Single)textures[i].height / textures[i].width;
                    float maxWidth = aspect > 0.98f && aspect < 1.04f ? 0.5f * _size.x : _size.x - 3f * CyvibexController.padding;
                    float scale = textures[i].width > maxWidth ? maxWidth / textures[i].width : 1;
                    string key = keys[i];
                    imageItems.Add(SunSprite.CreateSpriteFromTexture(key, transform, new Vector2(textures[i].width, textures[i].height) * scale, textures[i], false, true, 0f, 0f, TaskUtils.Anchor.MiddleCenter).gameObject);
                }
            });
        }

        /// <summary>
        /// A second component destroys its own GameObject, so only the first one stays registered
        /// in instance.
        /// </summary>
        private void Awake()
        {
            if (instance)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
        }

        /// <summary>
        /// Clears the static reference as well, so the Instance getter will build a fresh panel
        /// next time.
        /// </summary>
        public static void DestroyInstance()
        {
            if (instance != null)
            {
                Destroy(instance.gameObject);
                instance = null;
            }
        }

        public static bool IsInstance
        { get { return instance != null; } }

        /// <summary>
        /// Creates a new GameObject with the component on first access; AddComponent runs Awake
        /// right away, which also registers the instance.
        /// </summary>
        public static BibleHintPanel Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("BibleHintPanel");
                    instance = go.AddComponent<BibleHintPanel>();
                }

                return instance;
            }
        }

        /// <summary>
        /// Returns zero until CreateObj has built the icon.
        /// </summary>
        public Vector3 BibleIconPos { get { return bibleIconSpr != null ? bibleIconSpr.transform.position : Vector3.zero; } }

        /// <summary>
        /// Builds the panel once; later calls return early because panelSpr already exists. It
        /// starts at hiddenPos, whose x of ScreenWidth/2 + width/2 puts the panel's left edge at
        /// the right screen edge. The shown position is centred at x = 0. All buttons, the bottom
        /// bar, the resize handle, divider lines and the optional title are created here. Every
        /// other method assumes these objects exist.
        /// </summary>
        public void CreateObj(Transform parentTrf, Single posY, Single panelHeight, Color backgrdColor, Flag flags = Flag.None)
        {
            if (panelSpr != null)
            { return; }
            _flags = flags;
            defaultPanelPosY = posY;
            _size = defaultSize = new Vector2(CyvibexController.ScreenWidth - padding * 2f, panelHeight);
            transform.SetParent(parentTrf);
            clickProtect3d = gameObject.AddComponent<BoxCollider>();
            clickProtect3d.size = _size;
            clickProtect3d.center = new Vector3(0, 0, 1);

            var posZ = CyvibexController.biblePanelPosZ;
            hiddenPos = new Vector3(CyvibexController.ScreenWidth / 2f + _size.x / 2f, posY, posZ);
            shownPos = new Vector3(0, posY, posZ);
            // The last argument gives the drag limits (up, down, left, right). Left is a share of
            // ScreenWidth: with safeAspect 0.5, 1 − 0.75 = 0.25 is clamped to 0.2, allowing 0.2 ×
            // ScreenWidth.
            SetDragProperties(shownPos, hiddenPos, CyvibexController.DirectionMode.Horizontal, CyvibexController.padding * 8f, CyvibexController.padding / 2f, new Vector4(padding * 12, 0, Mathf.Clamp(1f - 1.5f * CyvibexController.safeAspect, 0.15f, 0.2f) * CyvibexController.ScreenWidth, 0)); // up, down, left, right
            SetAnimProp(0.5f, Ease.OutQuart);
            panelSpr = SunSprite.CreateSpriteFromCollection("biblePanelSpr", transform, _size, null, "circleR40", false, true, 0.5f, 0.3f, TaskUtils.Anchor.MiddleCenter);
            panelSpr.transform.localPosition = Vector3.zero;
            panelSpr.Color = backgrdColor;
            panelCollider2d = panelSpr.GetComponent<BoxCollider2D>();
            panelAsButton = panelSpr.gameObject.AddComponent<ButtonS>();
            panelAsButton.SetNotScaleOnClick = true;
            panelAsButton.SubscribeOnButtonClick(OnClickPanel);
            transform.localPosition = hiddenPos;

            // Height of the current task's answer area, or 200 when no scene or task script is
            // available.
            var naviBarH = CyvibexController._LessonScene?.GetCurrentTaskScript()?.AnswerAreaSize.y ?? 200f;
            extendedSize = panelSpr.Size;
            // The extended height fills the screen minus the navigation bar, one padding and the
            // answer area.
            extendedSize.y = CyvibexController.ScreenHeight - CyvibexController.GetNaviBarHeight() - padding - naviBarH;
            extendPanelPosY = CyvibexController.GetNaviBarHeight() * 0.5f;

            var sprPref = (GameObject)Instantiate(Resources.Load("Prefabs/Tasks/Common/prefFrameW"));
            bibleIconSpr = sprPref.GetComponent<tk2dSlicedSprite>();
            bibleIconSpr.name = "buttonBibleSpr";
            bibleIconSpr.transform.SetParent(transform);
            // Hidden x places the icon left of the panel's left edge by shift × icon width; shown
            // x adds that back, centring the icon on the left edge (−_size.x/2).
            bibleIconHiddenPos = -_size.x / 2 - bibleIconShiftXpos * bibleIconSize.x;
            bibleIconShownPos = bibleIconHiddenPos + bibleIconShiftXpos * bibleIconSize.x;
            bibleIconSpr.transform.localPosition = new Vector3(bibleIconHiddenPos, 0f, -5f);
            bibleIconSpr.transform.eulerAngles = new Vector3(0, 0, 24);
            bibleIconSpr.SetSprite("bible_hint");
            bibleIconSpr.anchor = tk2dBaseSprite.Anchor.MiddleCenter;
            bibleIconSpr.dimensions = bibleIconSize;
            bibleIconSpr.borderRight = 0;
            bibleIconSpr.borderTop = 0;
            bibleIconSpr.borderLeft = 0;
            bibleIconSpr.borderBottom = 0;
            // The sprite gets a 2D collider, while clicks go through a child 3D box placed just
            // behind it that carries the button.
            bibleIconSpr.gameObject.AddComponent<BoxCollider2D>();
            var tBBox = new GameObject("bibleIconProt");
            tBBox.transform.SetParent(bibleIconSpr.transform);
            tBBox.transform.localPosition = new Vector3(0, 0f, 1f);
            tBBox.AddComponent<BoxCollider>().size = new Vector3(bibleIconSize.x, bibleIconSize.y, 0.5f);
            bibleIconBtn = tBBox.AddComponent<ButtonS>();
            bibleIconBtn.SetNotScaleOnClick = true;
            bibleIconBtn.SubscribeOnButtonClick(OnClickBibleIcon);
            bibleIconBtn.muteClickSound = true;
            bibleIconSpr.Build();

            closeButtonSize = new Vector2(padding * 2.5f, padding * 2.5f);
            closeBtn = ButtonS_UI.CreateButtonS(panelSpr.transform, new Vector3(_size.x / 2f - closeButtonSize.x / 3f, _size.y / 2f - 0.33f * closeButtonSize.y, -padding), CyvibexController.ButtonTypes.Close, closeButtonSize * 1.16f, CyvibexController.ButtonColors.Blue);

            // Sends the close event only if no event was sent for this showing yet, then slides
            // the panel out.
            closeBtn.SubscribeOnButtonClick((int idx) =>
            {
                if (_sendStat)
                    SendStat("panelClose");
                _sendStat = false;
                HidePanel(0.5f);
            });

            ClickProtection2d.Set2DProtection(closeBtn.transform, closeButtonSize * 1.5f);

            // Bottom Bar

            bottomBar = new GameObject("BottomBar");
            bottomBar.transform.SetParent(panelSpr.transform);
            bottomBar.transform.localPosition = new Vector3(0, -_size.y / 2 + 0.45f * closeButtonSize.y, 0);

            buttonsPanel = new GameObject("ButtonsPanel");
            buttonsPanel.transform.SetParent(bottomBar.transform);
            // Right group for playback buttons, aligned with the close button's x.
            buttonsPanel.transform.localPosition = new Vector3(_size.x / 2f - closeButtonSize.x / 3f, 0f, -padding - 1);

            playBtn = ButtonS_UI.CreateButtonS(buttonsPanel.transform, new Vector3(0, 0, -1), CyvibexController.ButtonTypes.Play, closeButtonSize * 1.16f, CyvibexController.ButtonColors.Yellow);
            // Button Ids are 0 for play/pause, -1 for previous and 1 for next, and all three go
            // through OnClickPlayBtn.
            playBtn.Id = 0;
            playBtn.SubscribeOnButtonClick(OnClickPlayBtn);

            prevBtn = ButtonS_UI.CreateButtonS(buttonsPanel.transform, new Vector3(-closeButtonSize.x - padding, 0, 0), CyvibexController.ButtonTypes.RewindBack, closeButtonSize * 1.16f, CyvibexController.ButtonColors.Yellow);
            prevBtn.Id = -1;
            prevBtn.SubscribeOnButtonClick(OnClickPlayBtn);

            nextBtn = ButtonS_UI.CreateButtonS(buttonsPanel.transform, new Vector3(0, 0, 0), CyvibexController.ButtonTypes.Rewind, closeButtonSize * 1.16f, CyvibexController.ButtonColors.Yellow);
            nextBtn.Id = 1;
            nextBtn.SubscribeOnButtonClick(OnClickPlayBtn);

            ClickProtection2d.Set2DProtection(playBtn.transform, closeButtonSize * 1.5f);
            ClickProtection2d.Set2DProtection(prevBtn.transform, closeButtonSize * 1.5f);
            ClickProtection2d.Set2DProtection(nextBtn.transform, closeButtonSize * 1.5f);

            // Previous and next stay at near-zero scale until ShowPlayerButtons reveals them
            // during playback.
            prevBtn.transform.localScale = CyvibexController.nearZeroVector;
            nextBtn.transform.localScale = CyvibexController.nearZeroVector;

            fontSizePanel = new GameObject("FontSizePanel");
            fontSizePanel.transform.SetParent(bottomBar.transform);
            fontSizePanel.transform.localPosition = new Vector3(-_size.x / 2f + closeButtonSize.x / 3f, 0f, -padding - 1);

            // Id 0 means the first click only opens the zoom controls. ShowZoomButtons then turns
            // this button into "+" with Id 1, paired with fontOutBtn at -1.
            fontInBtn = ButtonS_UI.CreateButtonS(fontSizePanel.transform, new Vector3(0, 0, -2), CyvibexController.ButtonTypes.FontSize, closeButtonSize * 1.16f, CyvibexController.ButtonColors.Brown);
            fontInBtn.Id = 0;
            fontInBtn.SubscribeOnButtonClick(OnFontSizeBtn);

            fontOutBtn = ButtonS_UI.CreateButtonS(fontSizePanel.transform, new Vector3(0, 0, 0), CyvibexController.ButtonTypes.Minus, closeButtonSize * 1.16f, CyvibexController.ButtonColors.Yellow);
            fontOutBtn.Id = -1;
            fontOutBtn.SubscribeOnButtonClick(OnFontSizeBtn);

            ClickProtection2d.Set2DProtection(fontInBtn.transform, closeButtonSize * 1.5f);
            ClickProtection2d.Set2DProtection(fontOutBtn.transform, closeButtonSize * 1.5f);

            fontOutBtn.transform.localScale = CyvibexController.nearZeroVector;

            // The handle is cloned from the play button's icon sprite and rotated −90°. Because of
            // the rotation, the collider's local y size of width − 4·padding spans the panel
            // horizontally.
            var resBtnPref = (GameObject)Instantiate(playBtn.IconSprite.gameObject);
            resBtnPref.name = "ResizeButton";
            var resBtnSpr = resBtnPref.GetComponent<tk2dSprite>();
            resBtnSpr.SetSprite("angleBracketIcon");
            resBtnSpr.color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.DragHandle];
            resBtnSpr.scale = new Vector3(0.6f, 0.6f, 1f);
            resBtnPref.transform.SetParent(bottomBar.transform);
            resBtnPref.transform.localPosition = new Vector3(0, 0f, -padding);
            resBtnPref.transform.eulerAngles = new Vector3(0, 0, -90);
            var resBBox = resBtnPref.AddComponent<BoxCollider>();
            resBBox.size = new Vector3(resizeBtnHeight, _size.x - 4f * padding, 1f);

            resizeBtn = resBtnPref.AddComponent<ButtonS>();
            // A tap toggles the size. A mostly vertical swipe picks it directly: upward means
            // Compact, downward means Extend.
            resizeBtn.SubscribeOnButtonClick((int idx) =>
            {
                ResizePanel(sizeState == SizeState.Extend ? SizeState.Compact : SizeState.Extend);
            });
            resizeBtn.SubscribeOnSwipe((Vector2 swipe) =>
            {
                if (Mathf.Abs(swipe.y) > Mathf.Abs(swipe.x))
                    ResizePanel(swipe.y > 0 ? SizeState.Compact : SizeState.Extend);
            });
            // The collider is 22 shorter and shifted up by 11, half of resizeBtnHeight, so the
            // bottom strip is left to the resize handle.
            panelCollider2d.size = new Vector2(_size.x, _size.y - resizeBtnHeight);
            panelCollider2d.offset = new Vector2(0, 11f);

            // Passes the panel sprite and icon object names, joined with ';', to the drag base
            // class.
            SetDragTransfNames(panelSpr.name + ";" + sprPref.name);
            SubscribeOnChangeStatePanelEvent(OnStatePanel);
            SubscribeOnDragBeganEvent(OnDragBegan);

            // Starts disabled; LoadVoiceoverBv enables the UI only once an audio source has
            // loaded.
            playBtn.Enabled = false;

            // The z of the top line depends on the title flag, and CreateTitle later moves it
            // below the title strip.
            line1 = TaskUtils.CreatePanel(panelSpr.transform, new Vector3(0, (_size.y - padding) / 2, (_flags.HasFlag(Flag.LessonTitle) ? -1 : 1)),
                                          new Vector2(_size.x - 2 * padding, padding * 0.1f), 0, CyvibexController.CyvibexColors.DragHandle,
                                          0, CyvibexController.CyvibexColors.Red);
            // The bottom line is a copy of the top one, placed just above the resize strip.
            line2 = Instantiate(line1, panelSpr.transform);
            line2.transform.localPosition = new Vector3(0, (-_size.y + padding) / 2 + resizeBtnHeight - padding / 24f, -1);

            if (_flags.HasFlag(Flag.LessonTitle) && Lesson.GetCurrent() != null)
            {
                titleObj = CreateTitle(Lesson.GetCurrent().title);
            }
        }

        /// <summary>
        /// Opens or closes the zoom pair with 0.3 s tweens. While showZoom is set, further calls
        /// are ignored until the running tween completes. Opening turns fontInBtn into a yellow "+"
        /// (Id 1) moved right by one button step and grows fontOutBtn. Closing restores the brown
        /// font icon with Id 0.
        /// </summary>
        void ShowZoomButtons(bool show)
        {
            if (showZoom)
                return;
            float dist = closeButtonSize.x + padding;
            showZoom = true;
            if (show)
            {
                fontInBtn.ButtonType = CyvibexController.ButtonTypes.PlusBold;
                fontInBtn.FadeButtonColor(CyvibexController.ButtonColors.Yellow, 0.3f);
                fontInBtn.Id = 1;
                fontInBtn.transform.DOLocalMoveX(dist, 0.3f, false);
                fontOutBtn.transform.DOScale(Vector3.one, 0.3f).OnComplete(() => showZoom = false);
            }
            else
            {
                fontInBtn.ButtonType = CyvibexController.ButtonTypes.FontSize;
                fontInBtn.FadeButtonColor(CyvibexController.ButtonColors.Brown, 0.3f);
                fontInBtn.Id = 0;
                fontOutBtn.transform.DOScale(CyvibexController.nearZeroVector, 0.15f);
                fontInBtn.transform.DOLocalMoveX(0, 0.3f, false).OnComplete(() => showZoom = false);
            }
        }

        /// <summary>
        /// Id 0 opens the zoom controls. Ids ±1 change the multiplier by 0.05 per click (0.83 →
        /// 0.88), rebuild the text and save the value. UpdateText clamps first, so at 1.5 a further
        /// "+" saves 1.5. Resetting fontZoomTime keeps the controls open for another 2 seconds.
        /// </summary>
        void OnFontSizeBtn(int id)
        {
            if (id == 0)
            {
                fontZoom = true;
                ShowZoomButtons(true);
            }
            else
            {
                fontZoomTime = 0f;
                fontSizeMultiplyer += id / 20f;
                UpdateText(txt, txtForHighlight);
                PlayerPrefs.SetFloat("bibleFontSizeMul", fontSizeMultiplyer);
            }
        }

        /// <summary>
        /// Only a double click toggles the size; single clicks on the panel do nothing here.
        /// </summary>
        void OnClickPanel(int idx)
        {
            if (panelAsButton.IsDoubleClick)
            {
                ResizePanel(sizeState == SizeState.Extend ? SizeState.Compact : SizeState.Extend);
            }
        }

        /// <summary>
        /// Stops any running fade first so two fades never run at once; showing fades over 0.5 s,
        /// hiding is immediate.
        /// </summary>
        public void EnableBibleIcon(bool enable)
        {
            if (dofadeCo != null)
            {
                StopCoroutine(dofadeCo);
                dofadeCo = null;
            }
            dofadeCo = StartCoroutine(TaskUtils.DoFadeIe(bibleIconSpr, enable ? 1f : 0f, enable ? 0.5f : 0f, 0f, () => { dofadeCo = null; }));
        }

        /// <summary>
        /// Adds a title strip at the top of the panel and moves line1 below it. When the lesson has
        /// an icon, the text is narrowed by the icon and four paddings and left-aligned. The icon
        /// texture loads asynchronously, and the callback checks title again because the strip may
        /// be destroyed before the texture arrives.
        /// </summary>
        GameObject CreateTitle(string caption)
        {
            GameObject title = new GameObject("Title");
            title.transform.SetParent(panelSpr.transform);
            title.transform.localPosition = new Vector3(0f, (_size.y - titleHeight) / 2f, -10f);
            line1.transform.localPosition = new Vector3(0, (_size.y - padding) / 2 - titleHeight, -1);

            var lesson = Lesson.GetCurrent();
            var iconPath = lesson != null ? LessonIconController.GetIconPathForLesson(lesson) : string.Empty;
            var hasIcon = !String.IsNullOrEmpty(iconPath);
            float titleWidth = _size.x - 2 * padding;
            var iconSize = new Vector2(titleHeight, titleHeight) * 0.9f;
            var uiText = UTextCreate.CreateUiTextGO(title, "TitleText");
            uiText.TextContainerSize = new Vector2(hasIcon ? titleWidth - iconSize.x - 4f * padding : titleWidth, titleHeight);
            uiText.FontSize(35f, 26f);
            uiText.color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TextDefault];
            uiText.alignment = (hasIcon ? TextAnchor.MiddleLeft : TextAnchor.MiddleCenter);
            uiText.text = caption;
            uiText.transf.localPosition = new Vector3(hasIcon ? iconSize.x / 2f + 2f * padding : 0f, -padding / 4, -1);

            if (hasIcon)
            {
                Storage.GetTexture(iconPath, (Texture2D texture) =>
                {
                    if (title != null)
                    {
                        lessonIcon = SunSprite.CreateSpriteFromTexture("icon", title.transform, iconSize, texture, false, true, 0f, 0.27f, TaskUtils.Anchor.MiddleCenter);
                        lessonIcon.transform.localPosition = new Vector3((-titleWidth + iconSize.x) / 2f + 2f * padding, -padding / 4, -2);
                    }
                });
            }


            return title;
        }

        /// <summary>
        /// Returns early when the state is unchanged; otherwise it applies the matching size and
        /// points the handle up or down.
        /// </summary>
        public void ResizePanel(SizeState newState)
        {
            if (newState == sizeState)
            {
                return;
            }
            sizeState = newState;
            bool extended = sizeState == SizeState.Extend;
            SetSize(extended ? extendedSize : defaultSize);
            resizeBtn.transform.eulerAngles = new Vector3(0, 0, extended ? 90 : -90);
        }

        /// <summary>
        /// Applies a new size to the sprite, colliders and children. It recomputes y so the panel's
        /// top edge sits naviBarH + 0.1·padding below the screen top, or 0.5·padding when that
        /// height is 0. Example: ScreenHeight 1280, naviBarH 200, height 600 gives y = 640 − 200 −
        /// 0.1·padding − 300. shownPos and hiddenPos share this y, and the drag limits are re-sent
        /// so dragging keeps it.
        /// </summary>
        public void SetSize(Vector2 size)
        {
            _size = size;
            panelSpr.Size = _size;
            panelCollider2d.size = new Vector2(_size.x, _size.y - resizeBtnHeight);
            clickProtect3d.size = _size;
            Vector3 pos = transform.localPosition;

            var naviBarH = CyvibexController._LessonScene?.GetCurrentTaskScript()?.AnswerAreaSize.y ?? 200f;
            pos.y = shownPos.y = hiddenPos.y = CyvibexController.ScreenHeight / 2 - (naviBarH > 0 ? naviBarH + 0.1f * padding : 0.5f * padding) - _size.y / 2;
            SetDragProperties(shownPos, hiddenPos, CyvibexController.DirectionMode.Horizontal, CyvibexController.padding * 8f, CyvibexController.padding / 2f, new Vector4(padding * 12, 0, Mathf.Clamp(1f - 1.5f * CyvibexController.safeAspect, 0.15f, 0.2f) * CyvibexController.ScreenWidth, 0)); // up, down, left, right
            transform.localPosition = pos;

            pos = closeBtn.transform.localPosition;
            pos.y = _size.y / 2 - 0.33f * closeButtonSize.y;
            closeBtn.transform.localPosition = pos;

            pos = bibleIconSpr.transform.localPosition;
            pos.y = _size.y / 2 - bibleIconSize.y / 2 - padding;
            bibleIconSpr.transform.localPosition = pos;

            pos = bottomBar.transform.localPosition;
            pos.y = -_size.y / 2 + 0.45f * closeButtonSize.y;
            bottomBar.transform.localPosition = pos;

            var testBit = _flags.HasFlag(Flag.LessonTitle);
            line1.transform.localPosition = new Vector3(0, (_size.y - padding) / 2f - (testBit ? titleHeight : 0f), testBit ? -1 : 1);
            line2.transform.localPosition = new Vector3(0, (-_size.y + padding) / 2f + resizeBtnHeight - padding / 24f, -1);

            if (titleObj != null)
            {
                titleObj.transform.localPosition = new Vector3(0f, (_size.y - titleHeight) / 2f, -10f);
            }

            if (textViewer != null)
            {
                // Same height rule as UpdateText: panel height minus one padding, the resize strip
                // and the title strip if present.
                var textViewerSize = new Vector2(_size.x, _size.y - padding - resizeBtnHeight - (_flags.HasFlag(Flag.LessonTitle) ? titleHeight : 0));
                textViewer.Resize(textViewerSize);
            }
        }

        /// <summary>
        /// Returns a rect of the icon's size. Its x is half the screen width minus half an icon and
        /// one shift step, and its y is the icon's world height.
        /// </summary>
        public Rect GetBibleIconLeftEdgePos()
        {
            float height = transform.TransformPoint(bibleIconSpr.transform.localPosition).y;
            return new Rect(new Vector2(CyvibexController.ScreenWidth * 0.5f - (bibleIconSize.x * 0.5f + bibleIconShiftXpos * bibleIconSize.x), height), bibleIconSize);
        }

        /// <summary>
        /// Opens the panel from the pull tab. The icon button stays paused until the Hidden state
        /// re-enables it, so repeated taps do nothing while open.
        /// </summary>
        private void OnClickBibleIcon(string name)
        {
            CyvibexController._LessonScene.GetCurrentTaskScript().bibleHintHelpsCount = 10;
            openReasonTag = "pullTab";
            AnimToShowPanel(0.5f, false);
            bibleIconBtn.IsPaused = true;
        }

        /// <summary>
        /// The sprite is deactivated by SetPause(true) while hidden, so it is reactivated here as
        /// soon as a drag starts.
        /// </summary>
        private void OnDragBegan()
        {
            if (!panelSpr.gameObject.activeSelf)
            {
                panelSpr.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Returns the part of the preprocessed text before the first '{', trimmed; without a '{'
        /// the whole preprocessed text is returned. Example: a preprocessed "A B\n{ref}" yields "A
        /// B".
        /// </summary>
        string GetTextForSeach(string searchText)
        {
            if (string.IsNullOrEmpty(searchText)) return string.Empty;

            searchText = TextUtils.PreprocessText(searchText);
            var idx = searchText.IndexOf('{');
            if (idx > 0 && searchText[idx - 1] == '\n')
                idx--;
            searchText = idx < 0 ? searchText : searchText.Substring(0, idx).Trim();
            return searchText;
        }

        /// <summary>
        /// Takes the text of the current task's first BibleHint entry and extracts the first {…}
        /// content as the reference, e.g. "text {John 3:16}" gives "John 3:16". The whole hint text
        /// becomes the search text.
        /// </summary>
        public void SetBibleTexts(Bible.BibleVerse[] bibleTexts)
        {
            string hintText = string.Empty;
            if (string.IsNullOrEmpty(hintText))
            {
                var task = CyvibexController._LessonScene.GetCurrentTaskScript().CurrentTask;
                if (task != null)
                {
                    var hintsProp = task.hintsProp.ToArray();
                    for (int i = 0; i < hintsProp.Length; i++)
                    {
                        if (hintsProp[i].name == HintsPanel.HintButtonName.BibleHint)
                        {
                            hintText = hintsProp[i].text;
                            break;
                        }
                    }
                }
            }
            var forSearch = string.IsNullOrEmpty(hintText) ? string.Empty : Regex.Match(hintText, @"(?<=\{).*?(?=\})").Groups[0].Value;
            SetBibleTexts(bibleTexts, hintText, forSearch);
        }

        /// <summary>
        /// Appends each non-blank verse as an optional "&gt;##reference" line plus its text. A
        /// BiblePart is recorded starting at the current paragraphIdx. Then paragraphIdx moves on
        /// by the number of non-empty segments split on spaceNewLine, so a verse with two such
        /// segments advances it by 2. Blank verses create no part. Both ref counters carry across
        /// calls so key verses and story verses share one numbering.
        /// </summary>
        private string ProcessVerses(Bible.BibleVerse[] verses, ref int paragraphIdx, ref int notEmptyCount)
        {
            int count = 0;
            string str = string.Empty;
            foreach (var verse in verses)
            {
                if (string.IsNullOrEmpty(verse.text) || string.IsNullOrEmpty(verse.text.Trim()))
                {
                    count++;
                    continue;
                }
                count++; notEmptyCount++;

                if (!string.IsNullOrEmpty(verse.reference))
                { str += ">##" + verse.reference + "\n"; }

                str += verse.text + "\n";
                var part = new BiblePart();
                part.id = verse.id;
                part.paragraphIdx = paragraphIdx;
                part.voiceoverPath = verse.audioPath;
                part.reference = verse.reference;
                bibleParts.Add(part);

                paragraphIdx += verse.text.Split(new char[] { TextUtils.spaceNewLine }, StringSplitOptions.RemoveEmptyEntries).Length;
            }

            return str;
        }

        /// <summary>
        /// Rebuilds the panel text and parts from scratch. An empty input becomes one blank verse
        /// so the later steps still run. Any current voiceover is stopped and unsubscribed first.
        /// Key verses come first under a translated heading. The story verses get their own heading
        /// only when key verses exist. If the hint phrase is not found well enough, it is appended
        /// as an extra part. Finally the viewer is rebuilt and a starting part's audio is loaded.
        /// </summary>
        public void SetBibleTexts(Bible.BibleVerse[] bibleTexts, string textForSearch, string refForSearch = "")
        {
            txt = string.Empty;
            txtForHighlight = string.Empty;
            if (bibleTexts == null || bibleTexts.Length == 0)
            {
                bibleTexts = new Bible.BibleVerse[1];
                bibleTexts[0] = new Bible.BibleVerse { text = "", reference = "" };
            }

            int cnt = 0;
            var paragraphIdx = 0;
            bibleParts.Clear();
            if (CyvibexController.voiceOverAudio4BibleHint != null)
            {
                CyvibexController.voiceOverAudio4BibleHint.UnsubscribeOnEndPlay();
                CyvibexController.voiceOverAudio4BibleHint.StopAudio();
            }
            var color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TextDefault];
            color.a = 0.75f;
            // Colour markup built from the default text colour at 75% alpha, written between '~'
            // marks ahead of each heading.
            var refColor = $"~{ColorUtils.ColorToHex(color)}~";

            var notEmptyCount = 0;
            bool haveKeyVerse = false;

            Bible.BibleVerse[] keyVerses = CyvibexController._LessonScene.lesson.keyVerses;
            if (keyVerses != null && keyVerses.Length > 0)
            {
                haveKeyVerse = true;
                txt += "***" + refColor + Localization.Translate("KeyVerse") + ":\n";
                cnt++;
                txt += ProcessVerses(keyVerses, ref paragraphIdx, ref notEmptyCount);
            }
            if (bibleTexts != null && bibleTexts.Length > 0)
            {
                var processed = ProcessVerses(bibleTexts, ref paragraphIdx, ref notEmptyCount);
                if (processed.Trim().Length > 0)
                {
                    if (haveKeyVerse)
                    { txt += "***" + refColor + Localization.Translate("BibleStory2") + ":\n"; }
                    txt += processed;
                }
            }

            int tId = currTask != null ? currTask.taskId : 0;
            var lessonNum = CyvibexController._LessonScene != null && CyvibexController._LessonScene.lesson != null ? CyvibexController._LessonScene.lesson.number : 0;
            // For lesson-level texts (taskId 0), warns when the count of non-blank verses differs
            // from the lesson's expected biblVersesCount.
            if (tId == 0 && lessonNum > 0 && notEmptyCount != CyvibexController._LessonScene.lesson.biblVersesCount)
            {
                Dbg.LogDevWarning("Bible texts number not match source lang", "Bible texts number not match", lessonNum + "", true);
            }

            txtForHighlight = textForSearch;

            var text = string.Empty;
            var searchText = string.Empty;
            if (currTask != null && !string.IsNullOrEmpty(refForSearch))
            {
                // References are compared after replacing non-breaking spaces with plain spaces
                // and the hyphen character with hyphen-minus. The loop does not break, so the last
                // matching hint wins.
                var cleanRef = refForSearch.Replace(TextUtils.spaceNoBreake, TextUtils.spaceChar).Replace(TextUtils.hyphen, TextUtils.hyphenMinus);
                foreach (HintsPanel.HintProp hp in currTask.hintsProp)
                {
                    var hpCleanRef = !string.IsNullOrEmpty(hp.bibleReference) ? hp.bibleReference.Replace(TextUtils.spaceNoBreake, TextUtils.spaceChar).Replace(TextUtils.hyphen, TextUtils.hyphenMinus) : "";
                    if (hp.name == HintsPanel.HintButtonName.BibleHint && !string.IsNullOrEmpty(hp.text) && hpCleanRef == cleanRef)
                    {
                        text = hp.bibleReference;
                        searchText = hp.text;
                        txtForHighlight = GetTextForSeach(searchText);
                        voStart = hp.voStart;
                        voEnd = hp.voEnd;
                    }
                }
            }

            // Checks whether the hint phrase really occurs in the text: only letters, separators
            // and apostrophes are kept, it is split into words, and each word is searched from the
            // position of the previous hit onward.
            txtForHighlight = txtForHighlight.Trim();
            if (!string.IsNullOrEmpty(txtForHighlight))
            {
                var clearStrForHig = string.Empty;
                for (int i = 0; i < txtForHighlight.Length; i++)
                {
                    if (Char.IsLetter(txtForHighlight[i]) || Char.IsSeparator(txtForHighlight[i]) || TextUtils.IsApostropheMark(txtForHighlight[i]))
                        clearStrForHig += txtForHighlight[i];
                }
                string[] highlighted = clearStrForHig.Split(new char[] { TextUtils.spaceChar, TextUtils.spaceNoBreake, TextUtils.spaceHair }, StringSplitOptions.RemoveEmptyEntries);

                int matches = 0, lastAt = 0;
                for (int i = 0; i < highlighted.Length; i++)
                {
                    var at = txt.IndexOf(highlighted[i], lastAt);
                    if (at >= 0)
                    {
                        lastAt = at;
                        matches++;
                    }
                }

                var hasRef = false;
                var cleanRef = text.ToCharArray();
                var tmpRef = string.Empty;
                // Keeps only letters and spaces of the reference, e.g. "John 3:16" becomes "John
                // ", trimmed to "John". hasRef is true if any part's reference contains it; an
                // empty result is contained in every non-empty reference.
                for (int i = 0; i < cleanRef.Length; i++)
                {
                    if (Char.IsLetter(cleanRef[i]) || cleanRef[i] == ' ')
                        tmpRef += cleanRef[i];
                }
                foreach (var part in bibleParts)
                {
                    if (!string.IsNullOrEmpty(part.reference) && part.reference.Contains(tmpRef.Trim()))
                    { hasRef = true; }
                }
                // Appends the hint as its own "##" section, without audio, when under 70% of its
                // words were found or its reference matches no part. Example: 6 of 10 words found
                // gives 0.6 and the section is added.
                if ((matches / (Single)highlighted.Length < 0.7f) || !hasRef)
                {
                    txt += "##" + text + "\n" + GetTextForSeach(searchText) + "\n";
                    var part = new BiblePart();
                    part.paragraphIdx = paragraphIdx;
                    part.voiceoverPath = "";
                    part.reference = text;
                    bibleParts.Add(part);
                    paragraphIdx += searchText.Split(new char[] { TextUtils.spaceNewLine }, StringSplitOptions.RemoveEmptyEntries).Length;
                }
            }

            UpdateText(txt, txtForHighlight);

            // Hides the play button at once until audio loads. With PlayAllParts playback starts
            // at part 0; otherwise at the part holding the highlight. The view scrolls to the
            // part's audio only when nothing is highlighted.
            if (!string.IsNullOrEmpty(txt))
            {
                playBtn.EnableButtonUI(false);
                playBtn.transform.DOScale(CyvibexController.nearZeroVector, 0f);
                if (_flags.HasFlag(Flag.PlayAllParts))
                { biblePartIdx = 0; }
                else
                { biblePartIdx = GetBiblePartIdxFromSelection(); }
                LoadVoicoverForBiblePart(biblePartIdx, false, string.IsNullOrEmpty(txtForHighlight));
            }
            // Content set while hidden must not run per-frame work or stay visible, so the panel
            // is paused.
            if (IsPanelHidden)
            {
                SetPause(true);
            }
        }

        /// <summary>
        /// Destroys and recreates the TextViewer for every change, keeping the previous scroll
        /// position and content height. On first use the font multiplier defaults by age: under 7
        /// gives 0.92, over 12 gives 0.75, otherwise 0.83. With a highlight phrase it searches and
        /// logs missing words. Otherwise the first build scrolls to part 0, and later builds
        /// restore the scroll.
        /// </summary>
        void UpdateText(string txt, string txtForHighlight = "")
        {
            if (fontSizeMultiplyer < 0)
            {
                fontSizeMultiplyer = PlayerPrefs.GetFloat("bibleFontSizeMul", Settings.UserAge < 7 ? 0.92f : (Settings.UserAge > 12 ? 0.75f : 0.83f));
            }

            Single lastScrollPos = 0f;
            Single lastContentH = 0f;

            if (textViewer != null)
            {
                lastScrollPos = textViewer.ScrollPosition;
                lastContentH = textViewer.ContenSize.y;

                Destroy(textViewer.gameObject);
                textViewer = null;
            }

            if (textViewer == null)
            {
                var textViewerSize = new Vector2(_size.x, _size.y - 1f * padding - resizeBtnHeight);
                if (_flags.HasFlag(Flag.LessonTitle))
                {
                    textViewerSize.y -= titleHeight;
                }
                var viewerFlags = TextViewer.Flag.ConvertToSuperscript | TextViewer.Flag.DisableSelection | TextViewer.Flag.MultiSearch;
                // Word spacing is enabled for every language except Chinese ("zh"), which is
                // written without spaces between words.
                if (Settings.Language != "zh")
                {
                    viewerFlags |= TextViewer.Flag.WithSpaces;
                }
                fontSizeMultiplyer = Mathf.Clamp(fontSizeMultiplyer, 0.62f, 1.5f);
                // The viewer is shifted up by 11 (half the resize strip) and down by 35 (half the
                // title height) when a title exists. Its text width is 90% of the panel width.
                textViewer = TextViewer.Create(transform, new Vector3(0f, 11f - (_flags.HasFlag(Flag.LessonTitle) ? 35f : 0f), 50f), textViewerSize, txt, 0.9f * _size.x, imageItems.ToArray(), new Vector2(-4f * padding, 3f * padding), viewerFlags, fontSizeMultiplyer, new Color(1, 1, 1, 0f), default(Color));

                // Reaching the end of the text unlocks the read-the-Bible achievement, when an
                // achievement handler exists.
                textViewer.SubscribeOnBottomReached(() =>
                {
                    if (CyvibexController.achievementHandler != null)
                    {
                        if (PlayGamesScript.signedIn) PlayGamesScript.UnlockAchievement("YOUR_READ_BIBLE_ACHIEVEMENT_ID");
                        CyvibexController.achievementHandler.UnlockAchievement(CyvibexController.AchievementsIds.ReadBible, PlayGamesScript.signedIn);
                    }
                });
            }

            if (!string.IsNullOrEmpty(txtForHighlight))
            {
                var res = textViewer.Search(txtForHighlight, true);
                if (!string.IsNullOrEmpty(textViewer.MissingWords) || !res)
                {
                    int tId = currTask != null ? currTask.taskId : 0;
                    var more = !res ? "Not a single word not found!" : $"Word not found = '{textViewer.MissingWords}'";
                    Dbg.LogDevWarning($"Bible hint panel: {more} taskId = {tId}", "NoMatchInBibleText", tId + "", true);
                }
            }
            else
            {
                if (lastScrollPos == 0)
                {
                    ScrollToBiblePart(0);
                }
                else
                {
                    // Keeps the reader's place after a font change by scaling with growth.
                    // Example: scroll 300 with content going from 1000 to 1200 gives 300 +
                    // 0.75·200 = 450.
                    float newH = textViewer.ContenSize.y - lastContentH;
                    textViewer.SetScrollPos = lastScrollPos + 0.75f * newH;
                }
            }
        }

        /// <summary>
        /// Out-of-range indices, including -1, are ignored. A part without audio keeps the previous
        /// audioPath. Audio is reloaded, after stopping and destroying the old source, only when
        /// the path changed, is empty or no source exists. With PlayAllParts, previous is enabled
        /// if an earlier voiced part exists. Next is enabled only if the search does not wrap back
        /// to index 0.
        /// </summary>
        private void LoadVoicoverForBiblePart(int partIdx, bool playAfterLoad, bool scrollToVoiceover)
        {
            if (partIdx > -1 && bibleParts.Count > partIdx)
            {
                if (bibleParts[partIdx].voiceoverPath != "")
                { audioPath = CyvibexController._LessonScene.lesson.audiosPath + bibleParts[partIdx].voiceoverPath; }

                if (audioPath != audioPathLast || string.IsNullOrEmpty(audioPath) || CyvibexController.voiceOverAudio4BibleHint.audioSource == null)
                {
                    audioPathLast = audioPath;
                    CyvibexController.voiceOverAudio4BibleHint.StopAudio();
                    if (CyvibexController.voiceOverAudio4BibleHint.audioSource != null)
                    {
                        CyvibexController.voiceOverAudio4BibleHint.audioSource.Destroy();
                    }
                    LoadVoiceoverBv(audioPath, playAfterLoad);
                    if (scrollToVoiceover && !string.IsNullOrEmpty(audioPath))
                        ScrollToBiblePart(partIdx);
                }
                if (_flags.HasFlag(Flag.PlayAllParts))
                {
                    prevBtn.EnableButtonUI(GetPrevVoiceoverIdx(partIdx) >= 0);
                    nextBtn.EnableButtonUI(GetNextVoiceoverIdx(partIdx) > 0);
                }
            }
        }

        /// <summary>
        /// Scrolls only when the content is taller than the view by more than about 5%
        /// (0.95·content &gt; view). The target is the top of the part's first word, negated, with
        /// a two-padding margin. Example: content 1000 and view 960 gives 950 &lt; 960, so no
        /// scroll.
        /// </summary>
        private void ScrollToBiblePart(int partIdx)
        {
            if (bibleParts.Count == 0 || partIdx >= bibleParts.Count)
                return;
            if (textViewer != null && 0.95f * textViewer.ContenSize.y > textViewer.ViewSize.y && partIdx >= 0)
            {
                textViewer.ScrollPosition = -textViewer.ParagraphsList[bibleParts[partIdx].paragraphIdx].words[0].boundsList[0].max.y - 2f * padding;
            }
        }

        /// <summary>
        /// Loads the source asynchronously and stores it in the shared player even when it comes
        /// back null. Only a non-null source enables the play button, optionally starts playback
        /// with a 0.3 s fade and marks that a voiceover exists.
        /// </summary>
        private void LoadVoiceoverBv(string audioPath, bool playAfterLoad = false)
        {
            if (!string.IsNullOrEmpty(audioPath))
            {
                Storage.GetAudioSource(audioPath, (StreamingAudioSourceInterop source) =>
                {
                    CyvibexController.voiceOverAudio4BibleHint.audioSource = source;
                    if (source != null)
                    {
                        CyvibexController.voiceOverAudio4BibleHint.audioSource.outputGroup = CyvibexController.soundControl.voiceGroup2;
                        playBtn.EnableButtonUI(true);
                        if (playAfterLoad)
                        {
                            PlayVoiceoverBv(true, 0.3f);
                        }
                        _hasVoiceover = true;
                    }
                });
            }
        }

        /// <summary>
        /// Finds the first text paragraph that holds highlight marks, then the last part that
        /// starts at or before it and has a non-empty reference. Example: parts starting at
        /// paragraphs 0, 3 and 7 with a highlight in paragraph 5 give index 1. Returns -1 when
        /// nothing is highlighted.
        /// </summary>
        private Int32 GetBiblePartIdxFromSelection()
        {
            int result = -1;
            if (textViewer != null)
            {
                foreach (TextViewer.Paragraph par in textViewer.ParagraphsList)
                {
                    if (par.type == TextViewer.ParagraphType.Text && par.markSelections.Count > 0)
                    {
                        result = bibleParts.FindLastIndex(p => p.paragraphIdx <= par.id && p.reference != "");
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Dragging is processed every frame, even while paused. Zoom controls close after 2 s
        /// idle. Playback is stopped pauseFadeDuration before voEnd so the fade ends at voEnd; with
        /// voEnd 12 the pause starts once time passes 11.7. The text viewer scrolls only when the
        /// drag is not more horizontal than vertical, and it can block panel dragging.
        /// </summary>
        private void Update()
        {
            if (fontZoom)
            {
                fontZoomTime += Time.deltaTime;
                if (fontZoomTime > 2f)
                {
                    fontZoomTime = 0f;
                    fontZoom = false;
                    ShowZoomButtons(false);
                }
            }

            DragController(CyvibexController.mainCamera.ScreenToWorldPoint(InputS.mousePosition));
            if (voEnd > 0f && CyvibexController.voiceOverAudio4BibleHint.IsPlaying() && CyvibexController.voiceOverAudio4BibleHint.audioSource.time > voEnd - pauseFadeDuration)
            {
                PlayVoiceoverBv(false, pauseFadeDuration);
            }
            if (isPause)
            {
                return;
            }

            if (Mathf.Abs(MouseDragShift.x) <= Mathf.Abs(MouseDragShift.y) && textViewer != null)
            {
                bool shouldBlock = textViewer.UpdateTextViewer();
                enableDragController = !shouldBlock;
            }

            if (isPlayingBv && !CyvibexController.voiceOverAudio4BibleHint.IsPlaying())
            {
                playBtn.ButtonType = CyvibexController.ButtonTypes.Play;
                isPlayingBv = false;
            }
        }

        /// <summary>
        /// Ignored while paused. Id 0 starts or pauses depending on the current icon. Ids ±1 move
        /// to the previous or next voiced part, then load and play it and scroll to it.
        /// </summary>
        private void OnClickPlayBtn(int id)
        {
            if (playBtn == null || isPause)
            {
                return;
            }
            if (id == 0)
            {
                PlayVoiceoverBv(playBtn.ButtonType == CyvibexController.ButtonTypes.Play);
            }
            else
            {
                if (id < 0)
                {
                    biblePartIdx = GetPrevVoiceoverIdx(biblePartIdx);
                }
                else
                {
                    biblePartIdx = GetNextVoiceoverIdx(biblePartIdx);
                }
                LoadVoicoverForBiblePart(biblePartIdx, true, true);
            }
        }

        /// <summary>
        /// Starting resumes a paused player, or plays a loaded source from its current time; with
        /// PlayAllParts it subscribes PlayNextVoiceover to chain the parts. When this player does
        /// play, the main lesson voiceover is paused. Playback also jumps forward to voStart if it
        /// is earlier in the audio.
        /// </summary>
        private void PlayVoiceoverBv(bool play, Single fadeDuration = 0.3f)
        {
            if (play)
            {
                isPlayingBv = false;
                playBtn.ButtonType = CyvibexController.ButtonTypes.Pause;
                if (CyvibexController.voiceOverAudio4BibleHint.IsPausing())
                {
                    CyvibexController.voiceOverAudio4BibleHint.UnPauseAudio();
                    isPlayingBv = true;
                }
                else if (CyvibexController.voiceOverAudio4BibleHint.IsPlaying())
                {
                    CyvibexController.voiceOverAudio4BibleHint.PauseAudio();
                }
                else if (CyvibexController.voiceOverAudio4BibleHint.audioSource != null)
                {
                    CyvibexController.voiceOverAudio4BibleHint.audioSource.Play();
                    if (_flags.HasFlag(Flag.PlayAllParts))
                    {
                        CyvibexController.voiceOverAudio4BibleHint.SubscribeOnEndPlay(PlayNextVoiceover);
                    }
                    isPlayingBv = true;
                }

                if (isPlayingBv && CyvibexController.voiceOverAudio.IsPlaying())
                { CyvibexController.voiceOverAudio.PauseAudio(); }
                ShowPlayerButtons(true);
                startTime = Time.time;

                if (CyvibexController.voiceOverAudio4BibleHint.audioSource.time < voStart && voStart < CyvibexController.voiceOverAudio4BibleHint.audioSource.duration)
                {
                    CyvibexController.voiceOverAudio4BibleHint.audioSource.time = voStart;
                }
            }
            else if (CyvibexController.voiceOverAudio4BibleHint.IsPlaying())
            {
                _voListenTime += Time.time - startTime;
                playBtn.ButtonType = CyvibexController.ButtonTypes.Play;
                CyvibexController.voiceOverAudio4BibleHint.PauseAudio(fadeDuration, () =>
                {
                    if (voEnd > 0f && CyvibexController.voiceOverAudio4BibleHint.audioSource.time > voEnd - pauseFadeDuration && voStart < CyvibexController.voiceOverAudio4BibleHint.audioSource.duration)
                    {
                        CyvibexController.voiceOverAudio4BibleHint.audioSource.time = voStart;
                    }
                    else if (CyvibexController.voiceOverAudio4BibleHint.audioSource.time > pauseFadeDuration)
                    {
                        CyvibexController.voiceOverAudio4BibleHint.audioSource.time -= pauseFadeDuration;
                    }
                });

                ShowPlayerButtons(false);
            }
        }

        /// <summary>
        /// show all three player buttons or only play (the button move left or right)
        /// </summary>
        private void ShowPlayerButtons(bool show)
        {
            // Only with PlayAllParts. Showing moves play one button step left and previous two
            // steps left, and grows previous and next; hiding reverses this.
            if (_flags.HasFlag(Flag.PlayAllParts) && playBtn != null && prevBtn != null && nextBtn != null)
            {
                var btnDist = closeButtonSize.x + padding;
                if (show)
                {
                    playBtn.transform.DOLocalMoveX(-btnDist, 0.3f, false);
                    prevBtn.transform.DOLocalMoveX(-2 * btnDist, 0.3f, false);
                    prevBtn.transform.DOScale(Vector3.one, 0.3f);
                    nextBtn.transform.DOScale(Vector3.one, 0.3f);
                }
                else
                {
                    playBtn.transform.DOLocalMoveX(0, 0.3f, false);
                    prevBtn.transform.DOLocalMoveX(-btnDist, 0.3f, false);
                    prevBtn.transform.DOScale(CyvibexController.nearZeroVector, 0.3f);
                    nextBtn.transform.DOScale(CyvibexController.nearZeroVector, 0.3f);
                }
            }
        }

        /// <summary>
        /// End-of-play handler for PlayAllParts. It counts the listened span and advances to the
        /// next voiced part, auto-playing only when the new index is above 0. Wrapping back to the
        /// first part therefore stops the chain.
        /// </summary>
        void PlayNextVoiceover(string s)
        {
            _voListenTime += Time.time - startTime;
            if (biblePartIdx > -1)
            { biblePartIdx = GetNextVoiceoverIdx(biblePartIdx); }
            LoadVoicoverForBiblePart(biblePartIdx, _flags.HasFlag(Flag.PlayAllParts) && biblePartIdx > 0, true);
        }

        /// <summary>
        /// Steps backward until a part with a voiceover path is found, returning -1 when none
        /// exists before idx.
        /// </summary>
        int GetPrevVoiceoverIdx(int idx)
        {
            do
            {
                idx--;
            } while (idx >= 0 && string.IsNullOrEmpty(bibleParts[idx].voiceoverPath));
            return idx;
        }
        /// <summary>
        /// Steps forward, wrapping past the end to 0, and stops at the first part with a voiceover
        /// path or at index 0. Example: voiced parts 0 and 2, with part 1 unvoiced; from 0 it
        /// returns 2, and from 2 it wraps to 0.
        /// </summary>
        int GetNextVoiceoverIdx(int idx)
        {
            do
            {
                idx++;
                if (idx >= bibleParts.Count)
                {
                    idx = 0;
                }
            } while (string.IsNullOrEmpty(bibleParts[idx].voiceoverPath) && idx > 0);
            return idx;
        }

        public override Vector2 Size
        {
            get { return base.Size; }
            set { base.Size = value; }
        }

        /// <summary>
        /// Stops the shared hint player and drops the navigation button subscription made in the
        /// Shown state.
        /// </summary>
        void OnDestroy()
        {
            CyvibexController.voiceOverAudio4BibleHint.StopAudio();
            NaviBar.Instance.UnsubscribeOnNaviButtons();
        }

        /// <summary>
        /// Sends the stat once per showing when a navigation button is used while the panel is
        /// shown.
        /// </summary>
        void OnNavigationButton(CyvibexController.ButtonTypes bType)
        {
            if (_sendStat)
            {
                SendStat("navigation:" + bType.ToString());
            }
            _sendStat = false;
        }

        /// <summary>
        /// Shown resumes work, pops in the play button if audio is ready, starts the display timer,
        /// and on the first showing after a hide may scroll to the lesson's forced part. Hidden
        /// pauses, hides the player buttons and sends a swipe-out stat if none was sent. Showing
        /// and Hiding move the icon and play a page-flip sound, and Hiding also returns to compact
        /// size.
        /// </summary>
        private void OnStatePanel(DraggingHandler.StateOfShow state)
        {
            if (state == DraggingHandler.StateOfShow.Shown)
            {
                SetPause(false);
                if (onPanelShownCallback != null)
                { onPanelShownCallback(); }
                if (playBtn.Enabled)
                {
                    playBtn.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBounce, 1.9f);
                    if (CyvibexController.voiceOverAudio4BibleHint.IsPlaying())
                    {
                        ShowPlayerButtons(true);
                    }
                }
                _showTime = Time.realtimeSinceStartup;
                var lesson = CyvibexController._LessonScene.lesson;
                if (lesson != null && lesson.ForceShowBibleTextId >= 0 && _flags.HasFlag(Flag.ScrollToPart) && wasHidden)
                {
                    var idx = bibleParts.FindIndex(b => b.id == lesson.ForceShowBibleTextId);
                    if (idx >= 0)
                        ScrollToBiblePart(idx);
                }
                _sendStat = true;
                wasHidden = false;

                // Navigation buttons are watched only after the panel is shown, so
                // OnNavigationButton reports exits from a visible panel.
                NaviBar.Instance.SubscribeOnNaviButtons(OnNavigationButton, false);
            }
            else if (state == DraggingHandler.StateOfShow.Hidden)
            {
                bibleIconBtn.IsPaused = false;
                SetPause(true);
                playBtn.transform.DOScale(CyvibexController.nearZeroVector, 0f);
                ShowPlayerButtons(false);

                if (_sendStat)
                {
                    SendStat("panelSwipeOut");
                }
                _sendStat = false;
                openReasonTag = "";
                wasHidden = true;
            }
            else if (state == DraggingHandler.StateOfShow.Showing)
            {
                HandHelper.AnimHelperStop();
                SetPause(false);
                var newPos = new Vector3(bibleIconShownPos, _size.y / 2 - bibleIconSize.y / 2 - padding, bibleIconSpr.transform.localPosition.z);
                bibleIconSpr.transform.DOLocalMove(newPos, 0.3f, false);

                CyvibexController.soundControl.PlayRandomAudio(CyvibexController.soundControl.pageFlip, "pageFlip_", 0.75f);
            }
            else if (state == DraggingHandler.StateOfShow.Hiding)
            {
                ResizePanel(SizeState.Compact);
                var newPos = new Vector3(bibleIconHiddenPos, 0f, bibleIconSpr.transform.localPosition.z);
                bibleIconSpr.transform.DOLocalMove(newPos, 0.3f, false);

                CyvibexController.soundControl.PlayRandomAudio(CyvibexController.soundControl.pageFlip, "pageFlip_", 0.75f);
            }
        }

        /// <summary>
        /// Deactivates the panel sprite when pausing and reactivates it when resuming. SetActive is
        /// called only when the active state actually differs.
        /// </summary>
        void SetPause(bool value)
        {
            isPause = value;
            if ((panelSpr.gameObject.activeSelf && value) || (!panelSpr.gameObject.activeSelf && !value))
            {
                panelSpr.gameObject.SetActive(!value);
            }
        }
    }

}
