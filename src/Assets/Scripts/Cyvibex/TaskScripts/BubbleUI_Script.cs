/*
 * Builds a speech-bubble UI element from a prefab: a background sprite, an optional top or bottom
 * tail, a title text, and subtitle and answer texts that are created on demand. Create
 * instantiates the prefab and hands off to BubbleInit, which sets up the sprite, tail and title
 * text, then either lays out the given text through BubbleAllUpdate or gives an empty bubble a
 * blank height. BubbleAllUpdate splits a bracketed subtitle from the title and sizes the sprite.
 * It then relies on ScaleAllToFitHeight to shrink fonts until everything fits and to stack the
 * texts vertically. BubbleAnswersUpdate instead stacks one cloned sprite per answer and shrinks
 * their fonts recursively through SetAnswerTexts. Shared fields such as textWidth, trSprBubble and
 * the tail state carry results between these calls, so BubbleInit must run before any update
 * method.
 */
using UnityEngine;
using UnityEngine.UI;
using Cyvibex;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using DG.Tweening;
using System;

namespace Cyvibex.TaskScripts
{
    public class BubbleUI_Script : CyvibexController
    {
        /// <summary>
        /// Last answer text passed to BubbleAllUpdate; GetAnswerText returns it and
        /// ScaleAllToFitHeight writes it back into the answer text after resizing.
        /// </summary>
        string _answerText = "";
        /// <summary>
        /// Height given to a bubble with no text, both in BubbleInit and for empty answer slots in
        /// SetAnswerTexts.
        /// </summary>
        const float _bubbleBlankHeight = 115f;
        /// <summary>
        /// Color.clear means no highlight was chosen, and BubbleInit then falls back to the yellow
        /// link color.
        /// </summary>
        Color _fontHighLightColor = Color.clear;

        /// <summary>
        /// Hex color for links in the subtitle and in BubbleUpdateFitText; an empty string keeps
        /// the title's link color. Create sets it to the same value as the subtitle color.
        /// </summary>
        [HideInInspector]
        public string linkColorStr = string.Empty;
        /// <summary>
        /// The subtitle font is the title font divided by this, e.g. a 45 title gives (int)(45 /
        /// 1.2) = 37.
        /// </summary>
        private float subFontScaleDef = 1.2f;
        /// <summary>
        /// The answer font is the title font divided by this, e.g. a 45 title gives (int)(45 /
        /// 1.15) = 39.
        /// </summary>
        private float answerFontScaleDef = 1.15f;

        /// <summary>
        /// Loads the BubbleUI prefab from Resources, instantiates it and runs BubbleInit with no
        /// highlight color. Omitted colors arrive as default(Color), which equals Color.clear.
        /// BubbleInit treats that as unset for the text and shadow colors, but applies it directly
        /// to the background, which makes the background fully transparent.
        /// </summary>
        public static BubbleUI_Script Create(string sText, Vector2 fitSize, string nameBubble, Transform parent, float posZ, 
            bool tileRightOrient, float tailYpos, float tailXpos, Vector4 padding, string spriteResurcePath = "", 
            Color bgColor = default, Color textColor = default, Color textShadowColor = default, 
            Boolean boxCollider = false, TaskUtils.Anchor textAlignment = TaskUtils.Anchor.UpperCenter, string subTitleColorStr = "")
        {
            BubbleUI_Script blackLTextBubl = Instantiate((GameObject)Resources.Load("Prefabs/Tasks/Common/BubbleUI")).GetComponent<BubbleUI_Script>();
            // The subtitle color is also used as the subtitle's link color.
            blackLTextBubl.linkColorStr = blackLTextBubl.subTitleColorStr = subTitleColorStr;

            blackLTextBubl.BubbleInit(sText, fitSize, nameBubble, parent, posZ, tileRightOrient, tailYpos, tailXpos, padding, spriteResurcePath, 
                bgColor, textColor, textShadowColor, boxCollider, textAlignment, Color.clear);

            return blackLTextBubl;
        }

        /// <summary>
        /// The bubble's own GameObject, set in BubbleInit and used by every layout method.
        /// </summary>
        GameObject oBubble;
        /// <summary>
        /// defSizeFontA stays 0 until SetAnswerTexts captures the title font size; defFontSizeMax
        /// is the size every full layout in BubbleAllUpdate starts shrinking from.
        /// </summary>
        int defSizeFontA =  0,defFontSizeMax;
        /// <summary>
        /// Inner text area width after padding (or 90% of the width for answers), recomputed by
        /// each update and read by the fitting helpers.
        /// </summary>
        float textWidth;
        float textHeight;

        public ISunText scptTextUI;
        /// <summary>
        /// RectTransform of the background sprite; SetAnswerTexts also uses its GameObject as the
        /// first answer bubble.
        /// </summary>
        RectTransform trSprBubble;
        Transform oBubbleSprite;
        /// <summary>
        /// Exists only when requested; it is resized to match the sprite each time the sprite size
        /// changes.
        /// </summary>
        BoxCollider bubbleBoxCollider;

        /// <summary>
        /// Configures the instantiated prefab and returns its GameObject. The tail is set up before
        /// the title text is created, and the text layout runs last so it can reposition the tail
        /// against the final sprite height.
        /// </summary>
        public GameObject BubbleInit(string titleText, Vector2 fitSize, string name, Transform parent, float posZ, bool bRightOrient,
            float tailYpos, float tailXpos, Vector4 padding, string spriteResurcePath, Color bgColor, 
            Color textColor, Color textShadowColor, Boolean boxCollider, TaskUtils.Anchor textAlignment, Color fontHighLightColor)
        {
            _textAlignment = TaskUtils.AnhorToTextUiAnhor(textAlignment);
            _padding = padding;
            _fontHighLightColor = fontHighLightColor;

            oBubble = this.gameObject;
            oBubble.name = name;
            oBubble.transform.SetParent(parent);
            // A Canvas with overrideSorting lets the bubble draw with its own sort order instead
            // of its parent canvas's.
            oBubble.AddComponent<Canvas>().overrideSorting = true;

            oBubbleSprite = oBubble.transform.Find("bubbleSprite");

            if (boxCollider)
            {
                bubbleBoxCollider = oBubble.AddComponent<BoxCollider>();
            }

            if (spriteResurcePath != "")
            {
                Texture2D t = (Texture2D)Resources.Load(spriteResurcePath);
                // The 16-pixel border on every side makes the sprite nine-sliced, so its corners
                // keep their shape when the sprite is resized.
                Sprite s = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f), 100f, 1, SpriteMeshType.FullRect, new Vector4(16, 16, 16, 16));
                oBubbleSprite.GetComponent<Image>().sprite = s;
            }

            oBubbleSprite.GetComponent<Image>().color = bgColor;
            oBubbleSprite.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 0.5f);
            oBubbleSprite.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 0.5f);
            oBubbleSprite.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);

            // The tail is placed against the prefab's current sprite size here; BubbleAllUpdate
            // places it again after resizing.
            SetTail(bRightOrient, tailYpos, tailXpos, bgColor);

            scptTextUI = UTextCreate.CreateUiTextGO(oBubbleSprite.gameObject, "titleText");
            scptTextUI.EnableCanvas = false;
            scptTextUI.alignment = _textAlignment;
            scptTextUI.FitMode = fitMode;
            scptTextUI.NotBoxColliderForAllTextOnTextLink = NotBoxColliderForAllTextOnTextLink;

            // Both BubbleAllUpdate and ScaleAllToFitHeight fall back to defFontSizeMax.
            defFontSizeMax = 45;
            scptTextUI.FontSize(defFontSizeMax, 15f);

            // An unset text color becomes dark gray (0.15, 0.15, 0.15).
            scptTextUI.color = (textColor == Color.clear) ? new Color(0.15f, 0.15f, 0.15f, 1f) : textColor;

            scptTextUI.TextLinkColor = (_fontHighLightColor != Color.clear) ? ColorUtils.ColorToHex(_fontHighLightColor) :
                ColorUtils.ColorToHex(ColorUtils.cyvibexColors[CyvibexColors.Yellow]);

            // An unset shadow is chosen for contrast: text with all three channels above 0.5 gets
            // a dark shadow, anything else gets white. The default dark-gray text therefore gets a
            // white shadow.
            if (textShadowColor == Color.clear)
            {
                if (textColor.r > 0.5f && textColor.g > 0.5f && textColor.b > 0.5f)
                    scptTextUI.SetShadow(CyvibexController.defaultBlackColor);
                else scptTextUI.SetShadow(Color.white);
            }
            else scptTextUI.SetShadow(textShadowColor);

            oBubble.transform.localPosition = new Vector3(0, 0, 0);

            // Stored so that later BubbleAllUpdate calls made without a size reuse this one.
            _fitSize = fitSize;
            if (!string.IsNullOrEmpty(titleText))
            {
                BubbleAllUpdate(titleText, "", fitSize);
            }
            else
            {
                // With no text, the sprite is fitSize.x wide and 115 high, and the collider
                // follows it.
                trSprBubble = oBubbleSprite.GetComponent<RectTransform>();
                trSprBubble.sizeDelta = new Vector2(fitSize.x, _bubbleBlankHeight);
                if (bubbleBoxCollider)
                {
                    bubbleBoxCollider.size = trSprBubble.sizeDelta;
                }
            }

            return oBubble;
        }

        /// <summary>
        /// Updates the stored alignment too, so later BubbleAllUpdate and ScaleAllToFitHeight calls
        /// keep it.
        /// </summary>
        public void SetTextAligement(TextAnchor textAlignment)
        {
            _textAlignment = textAlignment;
            scptTextUI.alignment = _textAlignment;
        }

        /// <summary>
        /// Reports or toggles the bubble's own Canvas. Re-adding a Canvas turns overrideSorting on
        /// again, and removing it lets the bubble draw within its parent canvas.
        /// </summary>
        public bool IsCanvas
        {
            get 
            { 
                return oBubble.GetComponent<Canvas>()!=null;
            }
            set {
                if (value==true)
                {
                    if (oBubble.GetComponent<Canvas>()==null)
                        oBubble.AddComponent<Canvas>().overrideSorting = true;
                }
                else if(oBubble.GetComponent<Canvas>() != null)
                {
                    Destroy(oBubble.GetComponent<Canvas>());
                }
            }
        }

        /// <summary>
        /// Tweens the alpha of the sprite, tail and every existing text toward endValue over
        /// duration. The callback is attached only to the title's color tween, so it runs once when
        /// that tween completes.
        /// </summary>
        public void DoFade(float endValue, float duration = 0, System.Action callback = null)
        {
            oBubbleSprite.GetComponent<Image>().DOFade(endValue, duration);
            // oBubbleTail is always assigned by SetTail, even when no tail is shown, so fading it
            // never hits a null reference.
            oBubbleTail.GetComponent<Image>().DOFade(endValue, duration);


            Color start = scptTextUI.color; start.a = endValue;
            scptTextUI.DoColor(start, duration, () => { callback?.Invoke(); });
            if (scrtSubTextUI!=null)
            {
                Color subStart = scrtSubTextUI.color; subStart.a = endValue;
                scrtSubTextUI.DoColor(subStart, duration);
            }
            if (scrtAnswTextUI != null)
                scrtAnswTextUI.DoColor(start, duration);
        }

        /// <summary>
        /// Stops fades started by DoFade: image tweens are killed by their Image target, and text
        /// color tweens are stopped through DoColorKill on each text that exists.
        /// </summary>
        public void StopFadeEffect()
        {
            Image img = oBubbleSprite.GetComponent<Image>();
            if (DOTween.IsTweening(img, false))
                DOTween.Kill(img);

            img = oBubbleTail.GetComponent<Image>();
            if (DOTween.IsTweening(img, false))
                DOTween.Kill(img);

            scptTextUI.DoColorKill();
            if (scrtSubTextUI != null)
                scrtSubTextUI.DoColorKill();
            if(scrtAnswTextUI != null)
                scrtAnswTextUI.DoColorKill();
        }

        public Color TextColor
        {
            get { return scptTextUI.color; }
            set { scptTextUI.color =value; }
        }

        /// <summary>
        /// The tail currently in use. It is tailT when the top tail is shown or when no tail is
        /// shown, and tailB when the bottom tail is shown.
        /// </summary>
        GameObject oBubbleTail;
        bool _isTailTop;
        float bubbleTailHeight;

        /// <summary>
        /// Picks and places the tail. tailXpos &gt; 0 with tailYpos &gt; 50 shows the top tail, and
        /// tailXpos &gt; 0 with tailYpos &lt;= 50 shows the bottom tail. tailYpos only chooses
        /// between them; tailXpos becomes the tail's x. For example, tailXpos 40 and tailYpos 80
        /// put tailT at x = 40 above the bubble. Any tailXpos &lt;= 0 leaves both tails hidden.
        /// </summary>
        public void SetTail(bool bRightOrient, float tailYpos, float tailXpos, Color bgColor=default)
        {
            tailBObj = oBubble.transform.Find("tailB").gameObject;
            tailTObj = oBubble.transform.Find("tailT").gameObject;
            oBubbleTail = tailTObj;

            tailBObj.SetActive(false);
            tailTObj.SetActive(false);

            if (tailXpos>0 && tailYpos >50f)
            {
                tailBObj.SetActive(false);
                oBubbleTail.SetActive(true);

                _isTailTop = true;
            }
            if (tailXpos > 0 && tailYpos<=50f)
            {
                oBubbleTail = tailBObj;
                oBubbleTail.SetActive(true);
                tailTObj.SetActive(false);

                _isTailTop =false;
            }

            if (tailXpos != 0)
            {
                // A left-oriented tail is mirrored by setting the x scale to -1.
                if (!bRightOrient)
                {
                    Vector3 s = oBubbleTail.GetComponent<RectTransform>().localScale;
                    s.x = -1;
                    oBubbleTail.GetComponent<RectTransform>().localScale = s;
                }

                trSprBubble = oBubbleSprite.GetComponent<RectTransform>();
                // The tail height is used to push the tail just outside the sprite edge.
                bubbleTailHeight = oBubbleTail.GetComponent<RectTransform>().sizeDelta.y;
                   oBubbleTail.transform.localPosition = new Vector3(tailXpos,
                       oBubbleTail.transform.localPosition.y, 0);
            }

            // The tail's center sits half the sprite height plus half the tail height from the
            // center, so it touches the edge. For example, a 200-high sprite and a 30-high tail
            // give y = 115 for the top tail or -115 for the bottom tail.
            if (oBubbleTail.activeSelf)
            {

                oBubbleTail.GetComponent<Image>().color = bgColor;
                if (_isTailTop)
                {
                    oBubbleTail.transform.localPosition = new Vector3(oBubbleTail.transform.localPosition.x, 
                        0 + trSprBubble.sizeDelta.y / 2f + bubbleTailHeight / 2f, 0);
                }
                else
                {
                    oBubbleTail.transform.localPosition = new Vector3(oBubbleTail.transform.localPosition.x,
                        0 - trSprBubble.sizeDelta.y / 2f - bubbleTailHeight / 2f, 0);
                }
            }

        }

        /// <summary>
        /// Lays out one bubble per answer. The text width is 90% of fitSize.x (500 gives 450). The
        /// array is sized on the first call and kept until DestroySpriteBubbles clears it. After
        /// stacking, each answer's font is shrunk so its longest word fits, and then its text is
        /// restored.
        /// </summary>
        public void BubbleAnswersUpdate(string[] answerTexts, Vector2 fitSize)
        {
            if (answerTexts == null) return;

            textWidth = fitSize.x - fitSize.x / 10f;

            if (spriteBubbles == null)
                spriteBubbles = new GameObject[answerTexts.Length];

            SetAnswerTexts(answerTexts, true, fitSize);

            for (int i = 0; i < spriteBubbles.Length; i++)
            {
                if (spriteBubbles[i] != null)
                {
                    ISunText textUI = spriteBubbles[i].GetComponentInChildren<ISunText>();

                    FitTextByWordLengthMax(textUI, answerTexts[i], textWidth);

                    // FitTextByWordLengthMax leaves its test word in the text, so the full answer
                    // is assigned again afterwards.
                    textUI.text = answerTexts[i];
                }
            }
        }

        /// <summary>
        /// Scale down font size while text width is greater than fit width
        /// </summary>
        int FitTextByWordLengthMax(ISunText sunTextObj, string textStr, float fitWidth)
        {
            // Measures the longest word and a run of 'N' characters of the same length, then
            // measures with whichever is wider. This way a short word of narrow letters still
            // reserves room for wide glyphs.
            var strTemp = TextUtils.GetLongestWordFromString(textStr);

            sunTextObj.text = strTemp;
            float pwOfSourceStr = sunTextObj.preferredWidth;

            sunTextObj.text = new string('N', strTemp.Length);
            float pwOfNsubsituteStr = sunTextObj.preferredWidth;

            if (pwOfSourceStr > pwOfNsubsituteStr)
                sunTextObj.text = strTemp;

            bool isBorderLenPassed = Mathf.Max(pwOfNsubsituteStr, pwOfSourceStr) > fitWidth;
            float fontSizeCalced = 0f;

            // The font shrinks only if either width exceeds fitWidth, one point per step, until
            // the text fits or the size reaches 8 or less.
            if (isBorderLenPassed)
            {
                while (sunTextObj.preferredWidth > fitWidth)
                {
                    fontSizeCalced = sunTextObj.fontSize - 1f;
                    sunTextObj.FontSize(fontSizeCalced);
                    if (sunTextObj.fontSize <= 8) break;
                }
            }

            // Returns 0 when no shrinking happened; ScaleAllToFitHeight treats 0 as keep
            // defFontSizeMax. The text is left holding the test string, so callers must set their
            // real text again.
            return (int)fontSizeCalced;
        }

        /// <summary>
        /// Destroy bubble game objects, set spriteBubbles = null
        /// </summary>
        public void DestroySpriteBubbles()
        {
            // The loop starts at 1 because index 0 is the bubble's own background sprite, which
            // SetAnswerTexts reuses and which must survive.
            if (spriteBubbles == null) return;
            for (int i = 1; i < spriteBubbles.Length; i++)
            {
                Destroy(spriteBubbles[i]);
            }
            spriteBubbles = null;
        }

        /// <summary>
        /// Index 0 is the main background sprite; the other entries are its clones, one per answer.
        /// The array is null until BubbleAnswersUpdate runs.
        /// </summary>
        GameObject[] spriteBubbles = null;

        /// <summary>
        /// Total height from the previous pass; recursion in SetAnswerTexts stops once shrinking no
        /// longer changes this value.
        /// </summary>
        float alltextHeightLast = 0;

        /// <summary>
        /// Stacks answer bubbles from the top of fitSize down. The bubble for index ir + 1 is
        /// cloned one step early, so it exists when the loop reaches it. The first pass sets every
        /// font to defSizeFontA; each recursive pass shrinks every font by one point while the
        /// stack is taller than fitSize.y and its height still changes.
        /// </summary>
        float SetAnswerTexts(string[] answerTexts, bool bFirst, Vector2 fitSize)
        {
            if (spriteBubbles[0] == null) spriteBubbles[0] = trSprBubble.gameObject;
            float alltextHeight = 0;
            if (defSizeFontA == 0) defSizeFontA = (int)scptTextUI.fontSize;

            float[] bubblesHeigth = new float[answerTexts.Length];
            float ypos = 0;

            for (int ir = 0; ir < answerTexts.Length; ir++)
            {
                // Clones are made from oBubbleSprite together with its title text child, so the
                // copied text is cleared and set to wrap.
                int i = ir + 1;
                if (i < answerTexts.Length && spriteBubbles[i] == null)
                {
                    spriteBubbles[i] = Instantiate(oBubbleSprite.gameObject);
                    spriteBubbles[i].GetComponent<RectTransform>().SetParent(oBubbleSprite.parent);

                    // Moving a clone to first sibling makes it draw behind the earlier bubbles.
                    spriteBubbles[i].transform.SetAsFirstSibling();
                    spriteBubbles[i].name = "bubbleSprite_" + i;

                    spriteBubbles[i].transform.localPosition = oBubbleSprite.transform.localPosition;

                    spriteBubbles[i].GetComponentInChildren<ISunText>().horizontalOverflow = HorizontalWrapMode.Wrap;
                    spriteBubbles[i].GetComponentInChildren<ISunText>().text = "";
                }

                if (!string.IsNullOrEmpty(answerTexts[ir]))
                {
                    ISunText textUI = spriteBubbles[ir].GetComponentInChildren<ISunText>();

                    textUI.alignment = TextAnchor.MiddleCenter;

                    textUI.TextContainerSize = new Vector2(textWidth, 0);
                    textUI.horizontalOverflow = HorizontalWrapMode.Wrap;

                    if (bFirst)
                    {
                        textUI.FontSize(defSizeFontA);
                        alltextHeightLast = 0;
                    }
                    else textUI.FontSize(textUI.fontSize - 1);

                    // A font below 4 ends this pass early and leaves the remaining answers
                    // unplaced.
                    if (textUI.fontSize < 4) break;
                    textUI.text = answerTexts[ir];

                    bubblesHeigth[ir] = textUI.preferredHeight;
                    // The bubble height is the text's preferred height plus padding above and
                    // below.
                    spriteBubbles[ir].GetComponent<RectTransform>().sizeDelta =
                        new Vector2(fitSize.x, bubblesHeigth[ir] + CyvibexController.padding * 2);

                    textUI.rectTransform.localPosition = new Vector3(0, 0, -1);

                    // Each answer with text gets the white_bubble texture, nine-sliced with
                    // 16-pixel borders like the main sprite.
                    Texture2D t = (Texture2D)Resources.Load("Textures/white_bubble");
                    Sprite s = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f), 100f, 1, SpriteMeshType.FullRect, new Vector4(16, 16, 16, 16));
                    spriteBubbles[ir].GetComponent<Image>().sprite = s;
                }
                else if(spriteBubbles[ir] != null)
                {
                    spriteBubbles[ir].GetComponent<RectTransform>().sizeDelta =
                        new Vector2(fitSize.x, _bubbleBlankHeight);
                }

                // ypos accumulates the heights of earlier bubbles, and a gap of ir * padding is
                // added. For example, with fitSize.y 600, padding 10 and heights 100 and 80,
                // bubble 0 lands at 300 - 50 = 250 and bubble 1 at 300 - 100 - 40 - 10 = 150,
                // giving alltextHeight 100 + 80 + 10 = 190.
                if (spriteBubbles[ir] != null)
                {
                    ypos += ir > 0 ? spriteBubbles[ir - 1].GetComponent<RectTransform>().sizeDelta.y : 0;
                    Vector3 pos = spriteBubbles[ir].transform.localPosition;
                    alltextHeight = ypos + spriteBubbles[ir].GetComponent<RectTransform>().sizeDelta.y + CyvibexController.padding;
                    pos.y = fitSize.y / 2 - ypos - spriteBubbles[ir].GetComponent<RectTransform>().sizeDelta.y / 2f - ir * CyvibexController.padding;
                    spriteBubbles[ir].transform.localPosition = pos;
                }
            }

            if (alltextHeight > 0 && alltextHeight > fitSize.y)
            {
                if (alltextHeight != alltextHeightLast)
                {
                    alltextHeightLast = alltextHeight;
                    return SetAnswerTexts(answerTexts, false, fitSize);
                }
            }

            return alltextHeight;
        }

        public string GetAnswerText { get { return _answerText; } }
        public string GetTitleText { get { return _titleText; } }
        public string SubTitleText { get { return _subTitleText; } }

        Vector2 _fitSize;
        [HideInInspector]
        public SunTextBase.TextFitMode fitMode;
        [HideInInspector]
        public Boolean NotBoxColliderForAllTextOnTextLink = false;

        /// <summary>
        /// Splits sText at its first '[' when that is past index 0. The part before becomes the
        /// title, and the rest, with every '[' and ']' removed, becomes the subtitle. For example,
        /// "Pick one [any]" gives the title "Pick one " and the subtitle "any"; a string starting
        /// with '[' stays entirely title. sText must not be null.
        /// </summary>
        public void BubbleAllUpdate(string sText, string answerText = "", Vector2 fitSize = default, bool bNotSetPos = false)
        {
            answerText = string.IsNullOrEmpty(answerText) ? string.Empty : answerText;
            Transform parTrans = scptTextUI.rectTransform.parent;

            trSprBubble = oBubbleSprite.GetComponent<RectTransform>();
            
            // A default (zero) size means reuse the size given to BubbleInit.
            if (fitSize == default)
            {
                fitSize = _fitSize;
            }

            trSprBubble.sizeDelta = fitSize;
            if (bubbleBoxCollider)
            {
                bubbleBoxCollider.size = trSprBubble.sizeDelta;
            }

            // Padding is read as x = left, y = top, z = right, w = bottom. For example, 500x300
            // with padding (20, 30, 20, 30) leaves a 460x240 text area.
            textWidth = fitSize.x - _padding.x - _padding.z;
            textHeight = fitSize.y - _padding.y - _padding.w;

            int subTitleStListIndFrom = sText.IndexOf("[");

            // Zero container height with vertical overflow lets preferredHeight report the full
            // wrapped height for the fitting below.
            scptTextUI.TextContainerSize = new Vector2(textWidth, 0);
            scptTextUI.verticalOverflow = VerticalWrapMode.Overflow;
            scptTextUI.alignment = _textAlignment;

            // The font is reset to the maximum on every call, so shrinking starts fresh instead of
            // from an earlier, smaller result.
            scptTextUI.FontSize(defFontSizeMax);
            scptTextUI.NotBoxColliderForAllTextOnTextLink = NotBoxColliderForAllTextOnTextLink;
            scptTextUI.FitMode = fitMode;

            _titleText = (subTitleStListIndFrom > 0)? sText.Substring(0, subTitleStListIndFrom) : sText;

            scptTextUI.text = _titleText;

            if (subTitleStListIndFrom > 0)
            {
                // The subtitle text is created once and then only shown or hidden; it is moved
                // under the same parent as the title.
                if(trSubText == null)
                    scrtSubTextUI = UTextCreate.CreateUiTextGO(oBubbleSprite.gameObject, "subTextUI");
                else scrtSubTextUI.Visible = true;
                trSubText = scrtSubTextUI.transf;

                trSubText.SetParent(parTrans);

                scrtSubTextUI = trSubText.GetComponent<ISunText>();
                scrtSubTextUI.TextContainerSize = new Vector2(textWidth, 0);
                scrtSubTextUI.verticalOverflow = VerticalWrapMode.Overflow;
                scrtSubTextUI.horizontalOverflow = HorizontalWrapMode.Wrap;
                scrtSubTextUI.alignment = TextAnchor.UpperCenter;

                scrtSubTextUI.FontSize((int)(scptTextUI.fontSize / subFontScaleDef));
                scrtSubTextUI.NotBoxColliderForAllTextOnTextLink = NotBoxColliderForAllTextOnTextLink;
                scrtSubTextUI.FitMode = fitMode;
                scrtSubTextUI.color = string.IsNullOrEmpty(subTitleColorStr) ? TextColor :
                    ColorUtils.HexToColor(subTitleColorStr);
                scrtSubTextUI.TextLinkColor = string.IsNullOrEmpty(linkColorStr) ? scptTextUI.TextLinkColor : linkColorStr;
                scrtSubTextUI.text = _subTitleText = sText.Substring(subTitleStListIndFrom).Replace("[", "")
                    .Replace("]", "");
            }
            else if(trSubText != null)
            {
                scrtSubTextUI.Visible = false;
            }

            // The answer text is found by name and cloned from the title text on first use, so it
            // starts with the title's settings; a leading newline is dropped.
            Transform an = parTrans.Find("answText");
            if (answerText.Length > 0)
            {
                if (answerText[0] == '\n')
                    answerText = answerText.Substring(1);

                if (an == null)
                    an = Instantiate(scptTextUI.gameObj).transform;
                else
                    scrtAnswTextUI.Visible = true;

                an.name = "answText";
                an.SetParent(parTrans);
                scrtAnswTextUI = an.GetComponent<ISunText>();

                scrtAnswTextUI.TextContainerSize = new Vector2(textWidth, 0);
                scrtAnswTextUI.verticalOverflow = VerticalWrapMode.Overflow;
                scrtAnswTextUI.horizontalOverflow = HorizontalWrapMode.Wrap;

                scrtAnswTextUI.alignment = TextAnchor.UpperCenter;

                scrtAnswTextUI.FontSize((int)(scptTextUI.fontSize / answerFontScaleDef));

                scrtAnswTextUI.text = _answerText = answerText;
            }
            else if(an != null)
            {
                scrtAnswTextUI.Visible = false;
            }

            // The top of the text area is fitSize.y / 2 - padding.y, e.g. 150 - 30 = 120 for a
            // 300-high bubble.
            ScaleAllToFitHeight(_titleText, scptTextUI, scrtSubTextUI, scrtAnswTextUI,
                textHeight, new Vector2(0, fitSize.y/2- _padding.y));

            // bNotSetPos keeps whatever position the caller gave the bubble.
            if (!bNotSetPos)
                oBubble.transform.localPosition = new Vector3(0, 0, oBubble.transform.localPosition.z);

            trSprBubble.localPosition = new Vector3(0, 0, 0);

            // The tail is placed again because the sprite height may have changed.
            if (oBubbleTail.activeSelf)
            {
                if (_isTailTop)
                {
                    oBubbleTail.transform.localPosition = new Vector3(oBubbleTail.transform.localPosition.x,
                        0 + trSprBubble.sizeDelta.y / 2f + bubbleTailHeight / 2f, 0);
                }
                else
                {
                    oBubbleTail.transform.localPosition = new Vector3(oBubbleTail.transform.localPosition.x,
                        0 - trSprBubble.sizeDelta.y / 2f - bubbleTailHeight / 2f, 0);
                }
            }
        }

        TextAnchor _textAlignment;
        string _titleText;
        string _subTitleText;
        /// <summary>
        /// Non-null once the subtitle text has been created.
        /// </summary>
        Transform trSubText;

        ISunText scrtSubTextUI, scrtAnswTextUI;
        string subTitleColorStr;

        Vector4 _padding;

        /// <summary>
        /// Shrinks the title until the title, subtitle and answer fit maxHeight, then stacks them.
        /// The parameters and the local textHeight hide the fields of the same names. The subtitle
        /// and answer sizes follow the title through the same ratios as in BubbleAllUpdate.
        /// </summary>
        float ScaleAllToFitHeight(string textStr, ISunText scptTextUI, ISunText scptSubTextUI, ISunText scrtAnswTextUI, float maxHeight, Vector2 pos)
        {
            float textHeight = scptTextUI.preferredHeight;
            float subtextHeight = scptSubTextUI!=null && scptSubTextUI.Visible ? scptSubTextUI.preferredHeight : 0;
            float subtextLine = scptSubTextUI != null && scptSubTextUI.Visible ? (_padding.y / 2f) : 0;

            float asnwtextHeight = scrtAnswTextUI != null && scrtAnswTextUI.Visible ? scrtAnswTextUI.preferredHeight : 0;
            float alltextHeight = textHeight + subtextHeight + asnwtextHeight;

            var trAnswer = scrtAnswTextUI != null && scrtAnswTextUI.Visible ? scrtAnswTextUI.rectTransform : null;

            // A very tall title first takes one large step. For example, text 600 against max 200
            // gives ratio 3 and scaleDiff (3 - 1) / 3 + 1 ≈ 1.667, so a 45 font becomes
            // CeilToInt(27) = 27.
            if ((textHeight / maxHeight) > 1.5f) // Calc diff scale factor for tall texts
            {
                float scaleDiff = ((textHeight / maxHeight) - 1f) / 3 + 1;
                scptTextUI.FontSize(Mathf.CeilToInt(scptTextUI.fontSize / scaleDiff));
                textHeight = scptTextUI.preferredHeight;
                alltextHeight = textHeight + subtextLine + subtextHeight + asnwtextHeight;
            }

            // After that the title shrinks one point at a time; the loop ends once everything fits
            // or the title reaches 8 or less.
            while (alltextHeight > maxHeight)
            {
                scptTextUI.FontSize(scptTextUI.fontSize - 1);

                textHeight = scptTextUI.preferredHeight;

                if (scptSubTextUI != null && scptSubTextUI.Visible)
                {
                    scptSubTextUI.FontSize((int)(scptTextUI.fontSize / subFontScaleDef));
                    subtextHeight = scptSubTextUI.preferredHeight;
                }
                if (trAnswer != null && scrtAnswTextUI.Visible)
                {
                    scrtAnswTextUI.FontSize((int)(scptTextUI.fontSize / answerFontScaleDef));
                    asnwtextHeight = scrtAnswTextUI.preferredHeight;
                }

                alltextHeight = textHeight + subtextLine + subtextHeight + asnwtextHeight;

                if (scptTextUI.fontSize <= 8)
                    break;
            }

            scptTextUI.alignment = _textAlignment;
            scptTextUI.TextContainerSize = new Vector2(textWidth, textHeight);

            // The longest word must also fit the width; a result of 0 means no shrinking was
            // needed, so defFontSizeMax is applied.
            int fontSize = FitTextByWordLengthMax(scptTextUI, textStr, textWidth);
            scptTextUI.FontSize((fontSize > 0) ? fontSize : defFontSizeMax, 8);

            scptTextUI.text = textStr;

            // Adds one sixth of the title font size below the text, so descenders on the last line
            // are not cut off.
            var bottomPaddingStub = scptTextUI.fontSize / 6; // Visual stub for lower Text symbols    
            alltextHeight += bottomPaddingStub;

            if (scptSubTextUI != null && scptSubTextUI.Visible)
            {
                scptSubTextUI.alignment = TextAnchor.MiddleCenter;
                scptSubTextUI.TextContainerSize = new Vector2(textWidth, subtextHeight);
                scptSubTextUI.FontSize(30, 8);
                scptSubTextUI.text = _subTitleText;
            }

            if (scrtAnswTextUI != null && scrtAnswTextUI.Visible)
            {
                scrtAnswTextUI.alignment = TextAnchor.MiddleCenter;
                scrtAnswTextUI.TextContainerSize = new Vector2(textWidth, asnwtextHeight);
                scrtAnswTextUI.FontSize(30, 8);
                scrtAnswTextUI.text = _answerText;
            }

            // Any spare height is split evenly above and below, centering the block. For example,
            // maxHeight 240 and total 180 give gap 30; with pos.y 120 and a 100-high title, the
            // title's center is at 120 - 30 - 50 = 40.
            float gap = (alltextHeight < maxHeight) ? (maxHeight - alltextHeight) / 2f : 0;
            if (scptTextUI != null)
                scptTextUI.rectTransform.localPosition = new Vector3(pos.x, pos.y - gap - textHeight / 2, scptTextUI.rectTransform.parent.localPosition.z - 1);

            // The subtitle goes below the title, separated by half the top padding; the answer
            // goes below both. Each text sits one unit in front of its parent along z.
            if (scptSubTextUI != null && scptSubTextUI.Visible)
                scptSubTextUI.rectTransform.localPosition = new Vector3(pos.x, pos.y - gap - textHeight - subtextLine - subtextHeight / 2, scptTextUI.rectTransform.parent.localPosition.z - 1);

            if (scrtAnswTextUI != null && scrtAnswTextUI.Visible)
                scrtAnswTextUI.rectTransform.localPosition = new Vector3(pos.x, pos.y - gap - bottomPaddingStub - textHeight - subtextLine - subtextHeight - asnwtextHeight / 2, scptTextUI.rectTransform.parent.localPosition.z - 1);

            return alltextHeight;
        }

        /// <summary>
        /// it can be change after BubbleAnswersUpdate
        /// </summary>
        public void ForceSetFontSize(int fontSize)
        {
            // Also stores the size as the starting size for the next BubbleAnswersUpdate;
            // BubbleAllUpdate still restarts from defFontSizeMax.
            if (scptTextUI != null)
            {
                scptTextUI.FontSize(fontSize);
                defSizeFontA = fontSize;
                scptTextUI.text = _titleText;
            }
        }

        /// <summary>
        /// it can be change after BubbleAnswersUpdate
        /// </summary>
        public void ForceSetFontSize(int fontSizeMax, int fontSizeMin)
        {
            // Changes the size BubbleAllUpdate starts shrinking from and falls back to.
            if (scptTextUI != null)
            {
                defFontSizeMax = fontSizeMax;
                scptTextUI.FontSize(defFontSizeMax, fontSizeMin);
            }
        }

        /// <summary>
        /// Only the text component changes; the stored alignment is untouched, so the next full
        /// layout restores it.
        /// </summary>
        public void SetTextToCenter()
        {
            if (scptTextUI != null)
            {
                scptTextUI.alignment = TextAnchor.MiddleCenter;
            }
        }

        /// <summary>
        /// Returns 0 when the title text has not been created yet.
        /// </summary>
        public int GetFontSize()
        {
            if (scptTextUI != null)
            {
                return (int)scptTextUI.fontSize;
            }
            return 0;
        }

        public ISunText TitleTextMesh
        {
            get { return scptTextUI; }
        }

        /// <summary>
        /// Null until a title with a bracketed subtitle has been laid out.
        /// </summary>
        public ISunText SubTitleTextMesh
        {
            get { return scrtSubTextUI; }
        }

        GameObject tailBObj;
        GameObject tailTObj;

        /// <summary>
        /// A simpler layout path: it preprocesses the text and sizes the sprite to fitSize. The
        /// text is given the padded area and left to fit itself through FitMode; subtitles and
        /// answers are not handled here.
        /// </summary>
        public void BubbleUpdateFitText(string sText, Vector2 fitSize)
        {

            sText = TextUtils.PreprocessText(sText);

            trSprBubble = oBubbleSprite.GetComponent<RectTransform>();

            textWidth = fitSize.x - _padding.x - _padding.z;
            textHeight = fitSize.y - _padding.y - _padding.w;
            trSprBubble.sizeDelta = new Vector2(fitSize.x, fitSize.y);
            if (bubbleBoxCollider)
            {
                bubbleBoxCollider.size = trSprBubble.sizeDelta;
            }

            scptTextUI.TextContainerSize = new Vector2(textWidth, textHeight);
            scptTextUI.FontSize(40, 8);
            scptTextUI.NotBoxColliderForAllTextOnTextLink = NotBoxColliderForAllTextOnTextLink;
        
            scptTextUI.FitMode = fitMode;
            // The link color is overridden only when one was set.
            if (!string.IsNullOrEmpty(linkColorStr))
            {
                scptTextUI.TextLinkColor = linkColorStr;
            }

            scptTextUI.text = sText;

            oBubble.transform.localPosition = new Vector3(0, 0, oBubble.transform.localPosition.z);

            trSprBubble.localPosition = new Vector3(0, 0, 0);

            // The text is centered in the bubble and drawn one unit in front.
            scptTextUI.transf.localPosition = new Vector3(0, 0, -1);

            // Unlike BubbleAllUpdate, the tail uses fixed offsets that overlap the edge instead of
            // the tail height. For example, fitSize.y 200 gives y = 95 for the top tail and -99
            // for the bottom tail.
            if (oBubbleTail.activeSelf)
            {
                if (_isTailTop)
                {
                    oBubbleTail.transform.localPosition = new Vector3(oBubbleTail.transform.localPosition.x,
                        0 + fitSize.y / 2.0f - 5f, 0);
                }
                else
                {
                    oBubbleTail.transform.localPosition = new Vector3(oBubbleTail.transform.localPosition.x,
                        0 - fitSize.y / 2 + 1, 0);
                }
            }
        }
    }
}
