/*
 * Wraps a Unity UI Text behind the ISunText interface and emulates any font size by laying text
 * out at a fixed base size of 60, then scaling the transform by size/60 and dividing the rect size
 * by the same factor. Assigning text first turns special characters into rich-text size tags. It
 * then either searches the font range downward for the largest size that fits the container, or
 * breaks soft hyphens at a fixed size. TextContainerSize, both FontSize overloads and text all
 * feed that layout through shared state (textTmpPre, _fontScale, _enableAutoSizing), and Init sets
 * container, size and text in that order. Geometry helpers read character positions from the
 * TextGenerator to give bounds and colliders. UTextCreate instantiates the prefab named by the
 * controller and can give it its own sorting Canvas.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DG.Tweening;
    using System.Collections.Generic;
    using UnityEngine;
    #region SunText UI
    /// <summary>
    /// Awake must run before any member that touches textUI, since it is the only place that field
    /// is assigned from the Text on the same GameObject.
    /// </summary>
    public class UiText : SunTextBase, ISunText
    {
        /// <summary>
        /// Basic struct for each character holder.
        /// </summary>
        public struct CharacterInfo
        {
            public char character;
            public float width;
        }

        /// <summary>
        /// Basic struct for each word of text.
        /// </summary>
        public struct WordInfo
        {
            public string word;
            public int firstCharacterIndex;
            public int lastCharacterIndex;
        }
        /// <summary>
        /// Filled by SetCharsInfo.
        /// </summary>
        public struct TextInfoS
        {
            public CharacterInfo[] characterInfo;
            public WordInfo[] wordInfo;
            public int characterCount;
        }

        /// <summary>
        /// TextInfo returns a copy of this struct, but the arrays inside are shared references, so
        /// writes into their elements reach this field.
        /// </summary>
        public TextInfoS textInfo;

        private UnityEngine.UI.Text textUI;

        [SerializeField]
        private float _fontScale = 1;
        /// <summary>
        /// _fontSizePrev is only compared and updated in the TextContainerSize setter.
        /// </summary>
        private float _fontSize = 1, _fontSizePrev = 1;

        private char charSoftHyphen;
        private Canvas canvas;

        /// <summary>
        /// Every layout is generated at this base size; visible size comes only from the transform
        /// scale.
        /// </summary>
        private const int _defUiFontSize = 60, _defMinSize = 15;

        /// <summary>
        /// Upper bound of the auto-size search; TryAutoSize starts here and steps down to
        /// _fitMinSize.
        /// </summary>
        [SerializeField]
        private float _fitMaxSize = _defUiFontSize;
        /// <summary>
        /// Kept so DoColorKill can stop the running tween.
        /// </summary>
        private Tweener DoColorTw;

        public void DoColor(Color hideColor, float duration, Action callback = null)
        {
            // A running tween is not killed before this one starts, so overlapping calls run
            // together and only the latest one can be stopped through DoColorKill.
            DoColorTw = textUI.DOColor(hideColor, duration).OnComplete(() =>
            {
                if (callback != null)
                    callback();
            });
        }

        public void SetFont(string name)
        {
            // The cast yields null when the loaded resource is not a Font.
            textUI.font = Resources.GetBuiltinResource(typeof(Font), name) as Font;
        }

        public void DoColorKill()
        {
            if (DoColorTw != null)
                DoColorTw.Kill();
        }

        private void OnDestroy()
        {
            // Kills every tween whose target is textUI, including one started by DoColor.
            textUI.DOKill();
        }

        void Awake()
        {
            // Starting at the base size keeps _fontScale consistent with an unscaled transform
            // until a FontSize call.
            _fontSize = _defUiFontSize;
            _fontSizePrev = _defUiFontSize;
            textUI = gameObject.GetComponent<UnityEngine.UI.Text>();
            charSoftHyphen = Cyvibex.Utils.TextUtils.charSoftHyphen;
            // Line spacing is set from the controller default, not from the prefab.
            textUI.lineSpacing = CyvibexController.defaultFontLineSpacing * 0.85f;
        }

        /// <summary>
        /// The container is set before the range so FontSize(max, min) can auto-size against it,
        /// and text is assigned last to trigger the final layout; a range with max &lt;= min or min
        /// &lt;= 0 is ignored and the previous sizing mode stays.
        /// </summary>
        public void Init(Vector2 textContainerSize, float FontSizeMin, float FontSizeMax, Color fontColor, string textStr, TextAnchor textAlignment = TextAnchor.MiddleCenter, Vector2 pivot = new Vector2())
        {
            TextContainerSize = textContainerSize;
            FontSize(FontSizeMax, FontSizeMin);
            color = fontColor;
            alignment = textAlignment;
            Pivot = pivot;
            text = textStr;
        }

        /// <summary>
        /// FontSize(size) turns auto-sizing off, so the text assigned last is laid out at this
        /// fixed size.
        /// </summary>
        public void Init(Vector2 textContainerSize, float fontSize, Color fontColor, string text, TextAnchor textAlignment = TextAnchor.MiddleCenter, Vector2 pivot = new Vector2())
        {
            TextContainerSize = textContainerSize;
            FontSize(fontSize);
            color = fontColor;
            alignment = textAlignment;
            Pivot = pivot;
            this.text = text;
        }

        public TextInfoS TextInfo
        {
            get
            {
                return textInfo;
            }
        }
        public bool Visible
        {
            get
            {
                return textUI.enabled;
            }
            set
            {
                textUI.enabled = value;
            }
        }

        public bool richText
        {
            get
            {
                return textUI.supportRichText;
            }
            set
            {
                textUI.supportRichText = value;
            }
        }

        public HorizontalWrapMode horizontalOverflow
        {
            get
            {
                return textUI.horizontalOverflow;
            }
            set
            {
                textUI.horizontalOverflow = value;
            }
        }

        public VerticalWrapMode verticalOverflow
        {
            get
            {
                return textUI.verticalOverflow;
            }
            set
            {
                textUI.verticalOverflow = value;
            }
        }

        public bool alignByGeometry
        {
            get
            {
                return textUI.alignByGeometry;
            }
            set
            {
                textUI.alignByGeometry = value;
            }
        }

        public TextAnchor alignment
        {
            get
            {
                return textUI.alignment;
            }
            set
            {
                textUI.alignment = value;
            }
        }

        public Color color
        {
            get
            {
                return textUI.color;
            }
            set
            {
                textUI.color = value;
            }
        }

        /// <summary>
        /// Logical size, not textUI.fontSize, which stays at the base size.
        /// </summary>
        public float fontSize
        {
            get
            {
                return _fontSize;
            }
        }

        /// <summary>
        /// Returns the logical size; the Text component's own best-fit result is not consulted
        /// here.
        /// </summary>
        public float fontSizeUsedForBestFit
        {
            get
            {
                return fontSize;
            }
        }
        public float lineSpacing
        {
            get
            {
                return textUI.lineSpacing;
            }
            set
            {
                textUI.lineSpacing = value;
            }
        }

        public Transform rectTransform
        {
            get
            {
                return textUI.transform;
            }
        }
        public Vector2 Pivot
        {
            get
            {
                return textUI.rectTransform.pivot;
            }
            set
            {
                textUI.rectTransform.pivot = value;
            }
        }

        public GameObject gameObj
        {
            get
            {
                return textUI.gameObject;
            }
        }
        public Transform transf
        {
            get
            {
                return textUI.transform;
            }
        }

        [SerializeField]
        private Vector2 _textContainerSize;
        private Vector2 _textContainerSizePrev;
        /// <summary>
        /// Given in on-screen units; the RectTransform receives this value divided by _fontScale.
        /// </summary>
        public Vector2 TextContainerSize
        {
            get
            {
                return _textContainerSize;
            }
            set
            {
                _textContainerSize = value;
                // Assigning the same size again does nothing, so no re-layout happens.
                if (_textContainerSize != _textContainerSizePrev)
                {
                    _textContainerSizePrev = _textContainerSize;
                    // With text and a valid range the auto-size search runs again; otherwise the
                    // fixed size is reapplied.
                    if (!string.IsNullOrEmpty(textTmpPre) && _enableAutoSizing && _fitMinSize > 0)
                    {
                        TryAutoSize();
                    }
                    else
                    {
                        // Reapplying the fixed size recomputes sizeDelta from the new container.
                        // When the size is 60 and equals _fontSizePrev this branch is skipped.
                        // FontSize(fontSize) also sets _enableAutoSizing to false.
                        if (fontSize != _defUiFontSize || fontSize != _fontSizePrev)
                        {
                            _fontSizePrev = fontSize;
                            FontSize(fontSize);
                            // Assigns the stored tag-processed text directly rather than through
                            // the text setter.
                            textUI.text = textTmpPre;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shadow Effect
        /// </summary>
        /// <param name="color"></param>
        /// <param name="offset"></param>
        public void SetShadow(Color color, Vector2 offset = default)
        {
            // Needs a Shadow component on the object; a default (zero) offset leaves the existing
            // effect distance as it is.
            GetComponent<UnityEngine.UI.Shadow>().enabled = true;
            GetComponent<UnityEngine.UI.Shadow>().effectColor = color;
            if (offset != default)
                GetComponent<UnityEngine.UI.Shadow>().effectDistance = offset;
        }

        /// <summary>
        /// Outline Effect
        /// </summary>
        /// <param name="color"></param>
        public void SetOutline(Color color)
        {
            // Needs an Outline component on the object.
            GetComponent<UnityEngine.UI.Outline>().enabled = true;
            GetComponent<UnityEngine.UI.Outline>().effectColor = color;
        }

        public void ForceMeshUpdate()
        {
            // Rebuilds all canvases so that the text generator reflects the current text before it
            // is read.
            Canvas.ForceUpdateCanvases();
        }
        
        /// <summary>
        /// Lower bound of the auto-size search; zero keeps TryAutoSize and the container setter
        /// from auto-sizing.
        /// </summary>
        [SerializeField]
        private float _fitMinSize;

        /// <summary>
        /// Set true only by FontSize(max, min) and false only by FontSize(size).
        /// </summary>
        [SerializeField]
        private bool _enableAutoSizing;

        /// <summary>
        /// Text preferred sizes are measured at the base size, so multiplying by _fontScale gives
        /// on-screen units; for example a preferred height of 120 at scale 0.5 gives 60.
        /// </summary>
        public float renderedHeight
        {
            get
            {
                return textUI.preferredHeight * _fontScale;
            }
        }
        public float renderedWidth
        {
            get
            {
                return textUI.preferredWidth * _fontScale;
            }
        }
        public float preferredHeight
        {
            get
            {
                return textUI.preferredHeight * _fontScale;
            }
        }
        public float preferredWidth
        {
            get
            {
                return textUI.preferredWidth * _fontScale;
            }
        }

        public FontStyle fontStyle
        {
            get
            {
                return textUI.fontStyle;
            }
            set
            {
                textUI.fontStyle = value;
            }
        }
        /// <summary>
        /// Reads and writes a LetterSpacing component when present; without one the getter returns
        /// 0 and the setter does nothing.
        /// </summary>
        public float characterSpacing
        {
            get
            {
                UnityEngine.UI.LetterSpacing LetterSpacingComp = GetComponent<UnityEngine.UI.LetterSpacing>();
                if (LetterSpacingComp != null)
                    return LetterSpacingComp.spacing;
                else
                    return 0;
            }
            set
            {
                UnityEngine.UI.LetterSpacing LetterSpacingComp = GetComponent<UnityEngine.UI.LetterSpacing>();
                if (LetterSpacingComp)
                    LetterSpacingComp.spacing = value;
            }
        }

        /// <summary>
        /// The getter reports whether this wrapper holds a Canvas reference, not whether a Canvas
        /// component is on the object.
        /// </summary>
        public bool EnableCanvas
        {
            get
            {
                return canvas != null;
            }
            set
            {
                if (value)
                {
                    // Reuses an existing Canvas before adding a new one.
                    canvas = textUI.GetComponent<Canvas>();
                    if (canvas == null)
                        canvas = textUI.gameObject.AddComponent<Canvas>();
                }
                else
                {
                    if (canvas != null)
                        Destroy(canvas);
                }
            }
        }

        /// <summary>
        /// Auto-sizing is turned off even when size is not positive, in which case nothing else
        /// changes. Example: size 30 gives scale 0.5, and a 400x100 container gives a sizeDelta of
        /// 800x200.
        /// </summary>
        public void FontSize(float size)
        {
            _enableAutoSizing = false;
            if (size > 0)
            {
                _fontSize = size;
                _fontScale = _fontSize / _defUiFontSize;
                // Sets a positive uniform scale, unlike TryAutoSize, which keeps each axis sign.
                textUI.transform.localScale = Vector3.one * _fontScale;
                // A zero container leaves sizeDelta untouched.
                if (_textContainerSize != Vector2.zero)
                    textUI.rectTransform.sizeDelta = _textContainerSize / _fontScale;
            }
        }

        /// <summary>
        /// Passing the stored range again is a no-op, even after FontSize(size) has turned
        /// auto-sizing off.
        /// </summary>
        public void FontSize(float fontSizeMax, float fontSizeMin)
        {
            if (fontSizeMin != _fitMinSize || fontSizeMax != _fitMaxSize)
            {
                if (fontSizeMax > fontSizeMin && fontSizeMin > 0)
                {
                    // The fit search measures wrapped height, so wrapping is forced on.
                    textUI.horizontalOverflow = HorizontalWrapMode.Wrap;
                    _fitMinSize = fontSizeMin;
                    _fitMaxSize = fontSizeMax;
                    _enableAutoSizing = true;
                    // Without text or a container the search is deferred until the text or
                    // container setter runs it.
                    if (!string.IsNullOrEmpty(textTmpPre) && _textContainerSize != Vector2.zero)
                    {
                        TryAutoSize();
                    }
                }
            }
        }

        /// <summary>
        /// Needs a Canvas on the object, for example after EnableCanvas = true.
        /// </summary>
        public bool canvasOverrideSorting
        {
            get
            {
                return textUI.GetComponent<Canvas>().overrideSorting;
            }
            set
            {
                textUI.GetComponent<Canvas>().overrideSorting = value;
            }
        }

        /// <summary>
        /// With FitEachLine, TryAutoSize rejects any size at which wrapping produces more lines
        /// than the text's explicit newlines allow.
        /// </summary>
        private TextFitMode fitMode;

        public TextFitMode FitMode
        {
            get
            {
                return fitMode;
            }
            set
            {
                fitMode = value;
            }
        }
        
        /// <summary>
        /// Temporary string with current text for SetText method.
        /// </summary>
        private string textTmpPre;
        /// <summary>
        /// Flag for updating text.
        /// </summary>
        private bool _enableAutoSizingPrev;

        /// <summary>
        /// Main string text holder.
        /// </summary>
        public string text
        {
            // Returns the displayed string, which can differ from what was assigned because of
            // size tags and soft-hyphen line breaks.
            get
            {
                return textUI.text;
            }

            set
            {
                string textTmp = value ?? string.Empty;
                // textTmpPre holds the processed string, so this early return only fires when
                // processing would leave the raw value unchanged, or when the auto-size mode also
                // matches.
                if (textTmp == textTmpPre && _enableAutoSizing == _enableAutoSizingPrev)
                    return;
                
                _enableAutoSizingPrev = _enableAutoSizing;

                if (_enableAutoSizing)
                {
                    textUI.horizontalOverflow = HorizontalWrapMode.Wrap;
                }
                // Detected on the raw value and kept for TryAutoSize and ProcessHairSpace, which
                // reprocess soft hyphens for each candidate width.
                isProcessSoftHyphen = textTmp.IndexOf(charSoftHyphen) > -1;
                // textTmpPre keeps the tag-processed text before hyphen breaking, so later
                // re-layouts start again from the unbroken string.
                textTmpPre = textTmp = ProcessSpecialTags(textTmp);
                if (_enableAutoSizing)
                {
                    TryAutoSize();
                }
                else
                {
                    // Hyphen breaking needs a line width, so it is skipped until a container is
                    // set; extents are in base-size layout units.
                    if (isProcessSoftHyphen && _textContainerSize != Vector2.zero)
                    {
                        var textGen = textUI.cachedTextGenerator;
                        var extents = _textContainerSize / _fontScale;
                        textTmp = ProcessSoftHyphen(textTmpPre, textGen, extents);
                    }
                    textUI.text = textTmp;
                }
                // Runs after textUI.text is set, in both branches.
                ProcessTextLinkTags(this);
            }
        }

        private bool isProcessSoftHyphen = false;
        /// <summary>
        /// Replaces TextUtils.newLineNS with '\n' and three private-use characters with rich-text
        /// size tags. Because layout happens at the base size and the whole transform is scaled,
        /// these fixed tag sizes scale along with _fontScale.
        /// </summary>
        string ProcessSpecialTags(string textTmp)
        {
            if (textTmp.IndexOf(Cyvibex.Utils.TextUtils.newLineNS) > -1)
            {
                textTmp = textTmp.Replace(Cyvibex.Utils.TextUtils.newLineNS, '\n');
            }

            if (textTmp.IndexOf('\uE001') > -1)
            {
                string sizeUp = "<size=" + 72.ToString() + ">";
                textTmp = textTmp.Replace('\uE001'.ToString(), sizeUp);
            }

            if (textTmp.IndexOf('\uE002') > -1)
            {
                string sizeDown = "<size=" + 78.ToString() + ">";
                textTmp = textTmp.Replace('\uE002'.ToString(), sizeDown);
            }
            if (textTmp.IndexOf('\uE000') > -1)
            {
                string sizeEnd = "</size>";
                textTmp = textTmp.Replace('\uE000'.ToString(), sizeEnd);
            }
            return textTmp;
        }

        /// <summary>
        /// Tries sizes from _fitMaxSize down to _fitMinSize and keeps the first one whose wrapped
        /// text fits the container and whose longest word fits on a single line. It then applies
        /// that size's scale, rect size and processed text.
        /// </summary>
        void TryAutoSize()
        {
            if (_enableAutoSizing && _textContainerSize != Vector2.zero && _fitMinSize > 0)
            {
                var textTmp = textTmpPre;

                int nonEmptyLines = 0;
                if (FitMode == TextFitMode.FitEachLine)
                {
                    // Counts explicit lines as one plus each '\n' found after index 0; for example
                    // "a\nb\nc" gives 3.
                    nonEmptyLines = 1;
                    int i = 0;
                    for (int Index = 0; Index < textTmp.Length; Index++)
                    {
                        i = textTmp.IndexOf('\n', i + 1);

                        if (i == -1) break;
                        nonEmptyLines++;
                    }
                }
                TextGenerator textGen = textUI.cachedTextGenerator;

                var heirSpacesIdxs = GetHairSpacesIdxs(textTmp);

                float textHeight = 0;
                // Uses whole-point steps unless the maximum is 5 or less; for example max 40 and
                // min 20 tries 40, 39, down to 20, which is at most 21 layouts.
                float fontStep = _fitMaxSize > 5 ? 1 : 0.1f;
                for (float fontSize = _fitMaxSize; fontSize >= _fitMinSize; fontSize -= fontStep)
                {
                    // Each candidate converts the container to base-size units; a 400-wide
                    // container at size 30 (scale 0.5) gives 800 layout units.
                    _fontScale = fontSize / _defUiFontSize;
                    Vector2 extents = _textContainerSize / _fontScale;
                    var t = textTmp;
                    // When wrapping, hair spaces become ordinary spaces so the layout can break
                    // lines at them.
                    if (heirSpacesIdxs.Length > 0 && textUI.horizontalOverflow == HorizontalWrapMode.Wrap)
                    {
                        t = t.Replace(Cyvibex.Utils.TextUtils.hairSpaceChar, ' ').Trim();
                    }

                    // Soft-hyphen breaks depend on line width, so they are recomputed for each
                    // candidate size.
                    t = isProcessSoftHyphen ? ProcessSoftHyphen(t, textGen, extents) : t;

                    bool fits = false;

                    textHeight = textGen.GetPreferredHeight(t, textUI.GetGenerationSettings(extents));
                    // The longest word is measured in a box ten times wider so that it cannot
                    // wrap. A word wider than the line would otherwise be split across lines and
                    // could still pass the height test.
                    if (textUI.horizontalOverflow == HorizontalWrapMode.Wrap && t.IndexOf(' ') > -1)
                    {
                        var longestWord = Cyvibex.Utils.TextUtils.GetLongestWordFromString(t);

                        var wordWidth = textGen.GetPreferredWidth(longestWord, textUI.GetGenerationSettings(new Vector2(extents.x * 10, extents.y)));
                        if (textHeight <= extents.y && wordWidth <= extents.x)
                        {
                            fits = true;
                            // Once the text fits, ProcessHairSpace tries to join the pieces back
                            // at the hair-space positions as long as the text still fits.
                            if(heirSpacesIdxs.Length > 0)
                                t = ProcessHairSpace(t, textGen, extents, heirSpacesIdxs);
                        }
                    }
                    else
                    {
                        // A single word or non-wrapping text must fit strictly in both dimensions.
                        var strWidth = textGen.GetPreferredWidth(t, textUI.GetGenerationSettings(extents));
                        if (textHeight < (extents.y) && strWidth < (extents.x))
                        {
                            fits = true;
                        }
                    }
                    if (fits)
                    {
                        bool continueFlag = true;
                        if (FitMode == TextFitMode.FitEachLine)
                        {
                            // nonEmptyLines is at least 1 in FitEachLine mode, so this check
                            // always runs there.
                            if (nonEmptyLines > 0)
                            {
                                textGen.Populate(t, textUI.GetGenerationSettings(extents));
                                if (textGen.GetLinesArray().Length > nonEmptyLines)
                                {
                                    continueFlag = false;
                                }
                            }
                        }

                        if (continueFlag)
                        {
                            var longestWord = Cyvibex.Utils.TextUtils.GetLongestWordFromString(t);

                            var wordWidth = textGen.GetPreferredWidth(longestWord, textUI.GetGenerationSettings(new Vector2(extents.x * 10, extents.y)));
                            if (wordWidth < extents.x)
                            {
                                // If no size fits, the loop ends with _fontScale at the smallest
                                // size tried, _fontSize unchanged and textTmp still the
                                // unprocessed textTmpPre, and that is what is applied below.
                                _fontSize = fontSize;
                                textTmp = t;
                                break;
                            }
                        }
                    }
                }
                var vertOverflow = verticalOverflow;
                textUI.rectTransform.sizeDelta = _textContainerSize / _fontScale;
                // Each axis keeps its sign, so a mirrored transform stays mirrored while taking
                // the new magnitude.
                textUI.transform.localScale = new Vector3(Mathf.Sign(textUI.transform.localScale.x) * _fontScale,
                    Mathf.Sign(textUI.transform.localScale.y) * _fontScale, Mathf.Sign(textUI.transform.localScale.z) * _fontScale);
                textUI.text = textTmp;
            }
        }

        #region SoftHypens
        /// <summary>
        /// Positions of every hair-space character, in ascending order.
        /// </summary>
        int[] GetHairSpacesIdxs(string textStr)
        {
            var spacesList = new List<int>();

            for (int i = 0; i < textStr.Length; i++)
            {
                if (textStr[i] == Cyvibex.Utils.TextUtils.hairSpaceChar)
                {
                    spacesList.Add(i);
                }
            }
            return spacesList.ToArray();
        }
        /// <summary>
        /// Removes the character at each recorded position in turn, keeping each removal while the
        /// text still fits. It stops at the first removal that breaks the fit, so earlier joins are
        /// kept and later positions stay as spaces. A position at the last character is left as it
        /// is.
        /// </summary>
        string ProcessHairSpace(string textStr, TextGenerator textGen, Vector2 extents, int[] heirSpasesIdxs)
        {
            if (string.IsNullOrEmpty(textStr))
                return string.Empty;

            if (heirSpasesIdxs.Length > 0)
            {
                for (int heirSpaceIdx = 0; heirSpaceIdx < heirSpasesIdxs.Length; heirSpaceIdx++)
                {
                    var t = (heirSpasesIdxs[heirSpaceIdx] + 1 < textStr.Length) ? (textStr.Substring(0, heirSpasesIdxs[heirSpaceIdx]) + textStr.Substring(heirSpasesIdxs[heirSpaceIdx] + 1)) : textStr;
                    t = isProcessSoftHyphen ? ProcessSoftHyphen(t, textGen, extents) : t;
                    var longestWord = Cyvibex.Utils.TextUtils.GetLongestWordFromString(t);
                    var strHeight = textGen.GetPreferredHeight(t, textUI.GetGenerationSettings(extents));
                    var wordWidth = textGen.GetPreferredWidth(longestWord, textUI.GetGenerationSettings(new Vector2(extents.x * 10, extents.y)));
                    // Height must stay strictly below the container here, while TryAutoSize
                    // accepts a height equal to it.
                    if (strHeight >= extents.y || wordWidth > extents.x)
                    {
                        break;
                    }
                    else
                    {
                        textStr = t;
                    }
                }
            }

            return textStr;
        }
       
        /// <summary>
        /// Lays the string out at the given extents, then walks it word by word, with spaces and
        /// the final character as delimiters. For each delimiter that follows a soft hyphen, it
        /// compares the line (cursorPos.y) of characters around the delimiters. If they differ, the
        /// word wrapped, and '\n' is inserted after the soft hyphen; otherwise the soft hyphen is
        /// removed.
        /// </summary>
        string ProcessSoftHyphen(string textStr, TextGenerator textGen, Vector2 extents)
        {
            if (string.IsNullOrEmpty(textStr))
                return string.Empty;

            textGen.Populate(textStr, textUI.GetGenerationSettings(extents));
            // Indexed with positions from textStr, so it expects one generator character per
            // string character.
            var charsArr = textGen.GetCharactersArray();
            var textRes = textStr;
            // Tracks how far textRes indices have drifted from textStr indices: +1 per inserted
            // newline and -1 per removed hyphen.
            int itrAdd = 0;
            int startPos = 0, finishPos = 0, softIdx = 0;
            bool foundStart = false;
            int lastSoftHyphen = -1;
            for (int i = 0; i < textStr.Length; i++)
            {
                bool endOfStr = i == textStr.Length - 1;
                if (textStr[i] == ' ' | endOfStr)
                {
                    if (!foundStart)
                    {
                        startPos = i;
                        foundStart = true;
                    }
                    else
                    {
                        finishPos = i;
                        foundStart = false;
                    }
                    // Only the most recent soft hyphen before a delimiter is handled;
                    // lastSoftHyphen is reset afterwards.
                    if (lastSoftHyphen > -1)
                    {
                        if (charsArr[finishPos + (foundStart ? 1 : -1)].cursorPos.y != charsArr[startPos + (foundStart ? (endOfStr ? 0 : -1) : 1)].cursorPos.y)
                        {
                            textRes = textRes.Substring(0, lastSoftHyphen + itrAdd + 1) + '\n' + textRes.Substring(lastSoftHyphen + itrAdd + 1);
                            itrAdd++;
                        }
                        else
                        {
                            textRes = textRes.Substring(0, lastSoftHyphen + itrAdd) + textRes.Substring(lastSoftHyphen + itrAdd + 1);
                            itrAdd--;
                        }
                        lastSoftHyphen = -1;
                    }
                }
                if (textStr[i] == charSoftHyphen)
                {
                    lastSoftHyphen = i;
                }
            }
            return textRes;
        }
        #endregion
        /// <summary>
        /// Compare texts and return one with biggest fit value.
        /// </summary>
        /// <param name="textStr0"></param>
        /// <param name="textStr1"></param>
        /// <returns>string which fits better</returns>
        string GetStringWithFontSizeMax(string textStr0, string textStr1)
        {
            if (string.IsNullOrEmpty(textStr0))
                return textStr1;
            if (string.IsNullOrEmpty(textStr1))
                return textStr0;
            // Lays out each string in the shared cached generator with the current rect size and
            // compares the best-fit sizes; on a tie the first string wins.
            var generator = textUI.cachedTextGenerator;
            var extents = GetComponent<RectTransform>().rect.size;
            generator.Populate(textStr0, textUI.GetGenerationSettings(extents));
            var fontSize0 = textUI.cachedTextGenerator.fontSizeUsedForBestFit;

            generator.Populate(textStr1, textUI.GetGenerationSettings(extents));
            var fontSize1 = textUI.cachedTextGenerator.fontSizeUsedForBestFit;
            if (fontSize1 <= fontSize0) return textStr0;

            return textStr1;
        }

        public string GetParsedText()
        {
            var proString = textUI.text;
            // Non-greedily strips every span from '<' to the next '>' in the displayed text; for
            // example "<size=72>Hi</size>" becomes "Hi".
            var outputString = Regex.Replace(text, @"\<(.*?)\>", string.Empty);
            return outputString;
        }

        /// <summary>
        /// Refreshes the canvas, then sizes characterInfo to one fewer than the generator's
        /// character count and copies the matching characters of the displayed text into it.
        /// </summary>
        public void SetCharsInfo()
        {
            Canvas.ForceUpdateCanvases();
            var characters = textUI.cachedTextGenerator.GetCharactersArray(); //Получем позиции не ректов буков а координаты их origins

            if (characters.Length > 0)
            {
                textInfo.characterInfo = new CharacterInfo[characters.Length - 1];
                var textLength = textUI.text.Length;

                for (int i = 0; i < textInfo.characterInfo.Length; i++)
                {
                    textInfo.characterInfo[i].character = textUI.text[i];
                }

                textInfo.characterCount = characters.Length - 1;
            }
        }

        /// <summary>
        /// Measures any string with the current unscaled rect size and converts the result to
        /// on-screen units; a preferred width of 200 at scale 0.5 returns 100.
        /// </summary>
        public Vector2 GetPreferredValues(string textStr)
        {
            var textGen = textUI.cachedTextGenerator;
            var extents = GetComponent<RectTransform>().rect.size;
            var height = textGen.GetPreferredHeight(textStr, textUI.GetGenerationSettings(extents));

            var width = textGen.GetPreferredWidth(textStr, textUI.GetGenerationSettings(extents));

            return new Vector2(width, height) * _fontScale;
        }

        /// <summary>
        /// Returns the displayed text with every automatic wrap made explicit, without changing
        /// textUI. Lines are processed from last to first, so insertions never shift the start
        /// index of a line still to be handled.
        /// </summary>
        public string SetHyphenedText()
        {
            Canvas.ForceUpdateCanvases();

            var textStr = textUI.text;
            var allLines = textUI.cachedTextGenerator.GetLinesArray();
            for (int i = allLines.Length - 1; i >= 0; i--)
            {
                var startIdx = allLines[i].startCharIdx;
                if (i > 0)
                {
                    // The character before a wrapped line is usually the space the line broke at;
                    // it is removed after the newline is inserted. For example, "one two" wrapped
                    // before "two" becomes "one\ntwo".
                    int curIndex = startIdx - 1;
                    if (textStr[curIndex] != '\n')
                    {
                        // When the line starts right after a closing '>', the newline goes before
                        // the color open tag. The space before that tag is removed if there is
                        // one; otherwise nothing is removed.
                        if (textStr[curIndex] != ' ' && textStr[curIndex] == '>')
                        {
                            var newIdx = textStr.LastIndexOf(UTextCreate.ColorOpenTag, curIndex);
                            if (newIdx > 0 && textStr[newIdx - 1] == ' ')
                            {
                                curIndex = newIdx - 1;
                            }
                            else
                            {
                                curIndex = -1;
                            }
                            if (newIdx >= 0)
                                startIdx = newIdx;
                        }
                        // curIndex is below startIdx, so inserting first does not move the
                        // character to be removed.
                        textStr = textStr.Insert(startIdx, "\n");
                        if (curIndex >= 0)
                            textStr = textStr.Remove(curIndex, 1);
                    }
                }
            }
            return textStr;
        }
        /// <summary>
        /// The displayed text already holds any newlines added at soft hyphens.
        /// </summary>
        public string GetHyphenedText()
        {
            return textUI.text;
        }
        /// <summary>
        /// Centre of a one-character phrase, lowered by 0.4 of the logical font size; for example
        /// size 30 moves it down by 12. The z component becomes 0.
        /// </summary>
        public Vector3 GetCharPosition(int charIndex)
        {
            var charPos = GetPhraseBounds(charIndex, charIndex).center;
            charPos = new Vector3(charPos.x, charPos.y - fontSize * 0.4f); //Выравниваем
            return charPos;
        }
        public Bounds GetWordBounds(int wordIdx)
        {
            Bounds newBounds = new Bounds();

            if (textUI == null)
                return newBounds;

            return newBounds;
        }
        /// <summary>
		/// Returns a Bounds object with calculated sizes and world coordinates of the first and last characters of the phrase
		/// </summary>
		/// <param name="firstCharacterIndex"></param>
		/// <param name="lastCharacterIndex"></param>
        /// <returns></returns>
        public Bounds GetPhraseBounds(int firstCharacterIndex, int lastCharacterIndex)
        {
            Canvas canvas = GetComponent<Canvas>();
            return GetPhraseBounds(canvas, firstCharacterIndex, lastCharacterIndex);
        }
        /// <summary>
        /// Lays out the displayed text at the container extents and builds a one-line-high box from
        /// the first character's cursor to the end of the last character. It returns empty bounds
        /// when the generator has fewer characters than the string or an index is out of range.
        /// </summary>
        Bounds GetPhraseBounds(Canvas canvas, int firstCharacterIndex, int lastCharacterIndex)
        {
            Bounds newBounds = new Bounds();

            if (textUI == null)
                return newBounds;

            Canvas.ForceUpdateCanvases();

            string textStr = textUI.text;
            var textGen = textUI.cachedTextGenerator;
            Vector2 extents = _textContainerSize / _fontScale;
            textGen.Populate(textStr, textUI.GetGenerationSettings(extents));
            var charList = textGen.GetCharactersArray();
            if (charList.Length < 1 || charList.Length < textStr.Length)
                return newBounds;
            if (firstCharacterIndex >= charList.Length || firstCharacterIndex < 0)
            {
                Debug.LogWarning("GetPhraseBounds: firstCharacterIndex = " + firstCharacterIndex.ToString() + " out of range !");
                return newBounds;
            }
            if (lastCharacterIndex >= charList.Length || lastCharacterIndex < 0)
            {
                Debug.LogWarning("GetPhraseBounds: lastCharacterIndex  = " + lastCharacterIndex.ToString() + " out of range !");
                return newBounds;
            }

            var offset = transf.localPosition;
            // Uses the Text component's size, which is the base size unless best fit is enabled on
            // the component.
            float fontSize = textUI.resizeTextForBestFit ? textGen.fontSizeUsedForBestFit : textUI.fontSize;
            var scaleFactorToPixl = _fontScale;

            //*** Calculate Sizes of Phrase ***
            var width = scaleFactorToPixl * (Mathf.Abs(charList[firstCharacterIndex].cursorPos.x - charList[lastCharacterIndex].cursorPos.x) + charList[lastCharacterIndex].charWidth);
            var height = scaleFactorToPixl * fontSize;

            newBounds.size = new Vector3(width, height);

            //*** Calculate the world coordinates of the area to be returned.
            //--- Center position calculation ---
            var yCenter = scaleFactorToPixl * (charList[firstCharacterIndex].cursorPos.y - fontSize / 1.5f) + offset.y;
            var xCenter = scaleFactorToPixl * charList[firstCharacterIndex].cursorPos.x + newBounds.size.x / 2 + offset.x;
            newBounds.center = new Vector2(xCenter, yCenter);
            //*** Allocation of the returned Bounds object
            return newBounds;
        }
        /// <summary>
        /// Reuses or adds a BoxCollider on the scaled object, so sizes are in unscaled layout
        /// units.
        /// </summary>
        public BoxCollider AddBoxCollider()
        {
            var boxCollider = gameObj.GetComponent<BoxCollider>();
            if (boxCollider == null)
                boxCollider = gameObj.AddComponent<BoxCollider>();

            var extents = _textContainerSize / _fontScale;
            // Width is the narrower of the text and the container, and height the taller of the
            // two; a container of zero or less falls back to the text's preferred size.
            extents.x = extents.x <= 0 ? textUI.preferredWidth : Mathf.Min(textUI.preferredWidth, extents.x);
            extents.y = extents.y <= 0 ? textUI.preferredHeight : Mathf.Max(textUI.preferredHeight, extents.y);
            boxCollider.size = extents;
            // Shifts the centre so the box starts at the pivot; for extents 800x200 and pivot (0,
            // 1) the centre is (400, -100).
            var collYOffset = extents.y * (0.5f - Pivot.y);
            var collXOffset = extents.x * (0.5f - Pivot.x);
            boxCollider.center = new Vector3(collXOffset, collYOffset, 0);
            return boxCollider;
        }
        public Bounds GetPhraseBoundsFromVertex(int firstCharacterIndex, int lastCharacterIndex)
        {
            return GetPhraseBoundsFromVertex(textUI, firstCharacterIndex, lastCharacterIndex);
        }
        /// <summary>
        /// Lays the text out in a fresh generator at the rect size and reads the quads of the first
        /// and last characters. Vertex 3 is used as the bottom-left corner and vertex 1 as the
        /// top-right. The result is the box that spans both quads.
        /// </summary>
        Bounds GetPhraseBoundsFromVertex(UnityEngine.UI.Text textUiComp, int firstCharacterIndex, int lastCharacterIndex)
        {
            Bounds newBounds = new Bounds();

            if (textUiComp == null || string.IsNullOrEmpty(textUiComp.text))
                return newBounds;

            string textCopy = textUiComp.text;

            Vector2 firstBottomLeft = Vector3.zero;
            Vector2 firstTopRight = Vector3.zero;
            Vector2 lastBottomLeft = Vector3.zero;
            Vector2 lastTopRight = Vector3.zero;

            // Empty text or an index at or past the text length gives empty bounds.
            if (firstCharacterIndex >= textCopy.Length || lastCharacterIndex >= textCopy.Length)
                return newBounds;

            var textGen = new TextGenerator(textCopy.Length);
            Vector2 extents = textUiComp.gameObject.GetComponent<RectTransform>().rect.size;
            textGen.Populate(textCopy, textUiComp.GetGenerationSettings(extents));

            int letterOffset = 4; // 4 - коэффициэнт для буквы
                                  // Let's get the first character's vertex position.
            int numberOfLines = textCopy.Substring(0, firstCharacterIndex > 0 ? firstCharacterIndex : 1).Split('\n').Length - 1;
            // Vertex start index is 4 per character plus 3 per preceding newline; for example
            // index 5 with one newline before it starts at 23.
            int lnOffset = (firstCharacterIndex * letterOffset) + (numberOfLines * letterOffset) - numberOfLines;
            int index = lnOffset > 0 ? lnOffset : 0;

            // When the vertices are out of range the corners stay at zero, so the box stretches to
            // the origin.
            if (index + 3 < textGen.vertexCount)
            {
                var center = (textGen.verts[index + 0].position +
                textGen.verts[index + 1].position +
                textGen.verts[index + 2].position +
                textGen.verts[index + 3].position) / 4;

                firstBottomLeft = textGen.verts[index + 3].position;
                firstTopRight = textGen.verts[index + 1].position;
            }

            numberOfLines = textCopy.Substring(0, lastCharacterIndex > 0 ? lastCharacterIndex : 1).Split('\n').Length - 1;
            lnOffset = lastCharacterIndex * letterOffset + numberOfLines * letterOffset - numberOfLines;

            index = lnOffset > 0 ? lnOffset : 0;
            if (index + 3 < textGen.vertexCount)
            {

                // Get the last character's vertex position.
                var center = (textGen.verts[index + 0].position +
                    textGen.verts[index + 1].position +
                    textGen.verts[index + 2].position +
                    textGen.verts[index + 3].position) / 4;

                lastBottomLeft = textGen.verts[index + 3].position;
                lastTopRight = textGen.verts[index + 1].position;
            }
            newBounds.size = new Vector3(Mathf.Abs(Mathf.Min(firstBottomLeft.x, lastBottomLeft.x) - Mathf.Max(firstTopRight.x, lastTopRight.x)), Mathf.Abs(Mathf.Min(firstBottomLeft.y, lastBottomLeft.y) - Mathf.Max(firstTopRight.y, lastTopRight.y)), 0);
            newBounds.center = new Vector3((Mathf.Min(firstBottomLeft.x, lastBottomLeft.x) + Mathf.Max(firstTopRight.x, lastTopRight.x)) / 2, (Mathf.Min(firstBottomLeft.y, lastBottomLeft.y) + Mathf.Max(firstTopRight.y, lastTopRight.y)) / 2, 0);
            return newBounds;
        }

        private void TestFeature()
        {
        }

        Mesh TextGenToMesh(TextGenerator generator, Mesh mesh = null)
        {
            return mesh;
        }
    }
    #endregion

    #region SunText UI BASE
    #endregion

    #region SunText MeshTextMeshPro
    #endregion
    /// <summary>
    /// Factory for text objects; loads the text prefab and picks the component that implements
    /// ISunText.
    /// </summary>
    public class UTextCreate : MonoBehaviour
    {
        /// <summary>
        /// Name of the cached prefab; it starts empty so the first call loads one.
        /// </summary>
        static string textPrefName = string.Empty;
        /// <summary>
        /// Selects both the component CreateUiTextGO returns and the color tag syntax that
        /// SetHyphenedText searches for.
        /// </summary>
        public static bool isSTM = false;
        static GameObject textPref;
        public static string ColorOpenTag
        {
            get
            {
                if (!isSTM)
                {
                    return "<color=";
                }
                return "<c=";
            }
        }
        public static string ColorCloseTag
        {
            get
            {
                if (!isSTM)
                {
                    return "</color>";
                }
                return "</c>";
            }
        }
        public static ISunText CreateUiTextGO(GameObject parent = null, string name = "ISunText", bool isCanvas = true)
        {
            ISunText isunTextInstance = null;
            string fontPrefName = CyvibexController.FontPrefabName;
            // The prefab is reloaded from Resources only when the controller's font prefab name
            // changes.
            if (fontPrefName != textPrefName)
            {
                textPref = Resources.Load<GameObject>("Prefabs/Common/" + fontPrefName);
            }
            textPrefName = fontPrefName;
            var resGO = GameObject.Instantiate<GameObject>(textPref);
            resGO.name = name;
            if (parent != null)
            {
                // Parenting happens before localPosition is set, so the (0, 0, -1) position is
                // relative to the parent.
                resGO.transform.SetParent(parent.transform);
            }
            if (!isSTM)
            {
                isunTextInstance = resGO.GetComponent<UiText>();
                if (isCanvas)
                {
                    // Gives the new object its own Canvas with overrideSorting, so its draw order
                    // can be set apart from the parent canvas.
                    isunTextInstance.EnableCanvas = true;
                    resGO.GetComponent<UnityEngine.Canvas>().overrideSorting = true;
                }
            }
            else
            {
                // Returns whichever component on the instance implements ISunText.
                isunTextInstance = resGO.GetComponent<ISunText>();
            }
            resGO.transform.localPosition = new Vector3(0, 0, -1);
            return isunTextInstance;
        }
    }
