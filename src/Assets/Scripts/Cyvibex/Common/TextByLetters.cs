/*
 * Lays out a text as a grid of per-letter objects inside a framed background, hides some letters
 * as blanks for the player to fill with letter buttons, and tracks which blanks are filled
 * correctly. CreateInstance builds the background and runs InitObjs, which stores colours, sizes
 * the area, draws an optional tail toward a tile and turns the raw text into an uppercase string
 * plus missing-letter and bracketed missing-word data. The owner then calls InitLettersObjs to
 * create and fit the letter objects, PreProcessingLetterObjects to restore saved answers and hide
 * the blanks, and optionally runs the AnimLettersToColor coroutine. During play, UpdateThis and
 * the button handlers drive setLetter, SelectNextLetter and CheckAllCorrect, which share
 * currentLetterIndex and selLtrObj as the current selection. Host code plugs in through the
 * Subscribe methods, and in the non-default view marking and hiding are handed to those callbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using DG.Tweening;

using UnityEngine;

namespace Cyvibex.Common
{
    using Cyvibex.Handlers;
    using Cyvibex.TaskScripts;
    using Cyvibex.TaskScripts.Common;
    using Cyvibex.Utils;
    using System.Linq;
    using Models.Tasks;

    /// <summary>
    /// Members used here without a declaration, such as mainCamera, padding, ScreenHeight,
    /// RayDistance and _LessonScene, come from the CyvibexController base type.
    /// </summary>
    public class TextByLetters : CyvibexController
    {
        /// <summary>
        /// Every letter object gets this value as text in ItemAnim.tag1, and clicks act only on
        /// letters whose tag matches, so several instances can share the screen; the default is -1.
        /// </summary>
        public int id = -1;
        /// <summary>
        /// Missing letters
        /// "missingLetters" = "AittlJsuJemsJirts"
        /// Formated horizontally to allow exluded punctuation marks
        /// "missingLetters" = "AittlJsuJem.sJeir:ts"
        /// </summary>
        public string missingLetters = "";
        /// <summary>
        /// Letters that stay visible and start out marked correct; when this is empty, every letter
        /// that is not missing is kept.
        /// </summary>
        public string remainingLetters = "";
        /// <summary>
        /// One entry per bracketed word found by PreprossesVerseStr; while it is non-empty, the
        /// word ranges decide which letters are blanks instead of missingLetters.
        /// </summary>
        public List<MissingWord> missingWords = new List<MissingWord>();

        /// <summary>
        /// word is the text between the brackets, and beginIdx and endIdx are inclusive letter
        /// positions counted as if every bracket before them were removed.
        /// </summary>
        public struct MissingWord
        {
            public string word;
            public int beginIdx;
            public int endIdx;
        }

        /// <summary>
        /// Fill used by MarkLetterAsCorrectDef when verseColor is clear.
        /// </summary>
        private Color correctLetterColor = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Yellow];
        /// <summary>
        /// Highlight for the selected letter when verseHighlightedColor is clear.
        /// </summary>
        private Color hilightLetterColor = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.White];
        /// <summary>
        /// Recomputed in PreProcessingLetterObjects from the first letter's font size times its x
        /// scale, and used as the size of the flying letters.
        /// </summary>
        private int verseFontSize = 30; //init default font size
        /// <summary>
        /// Animation helper variable
        /// </summary>
        public bool isAnimationRun = true;
        /// <summary>
        /// Gates the mouse raycast in UpdateThis; scrolling still runs while this is false.
        /// </summary>
        public bool isClickable = true;
        /// <summary>
        /// Holds the value passed at creation; InitLettersObjs clears it when the letters fit
        /// inside the view height.
        /// </summary>
        private bool isScrollable;

        /// <summary>
        /// MKV scroller
        /// </summary>
        private ScrollingHandler scroller;
        
        /// <summary>
        /// Equals areaSize.y; it is used both as the fitting limit and as the visible window for
        /// scrolling.
        /// </summary>
        private float viewAreaHeight; // low letters + upper letters area
        /// <summary>
        /// Top and bottom of the area in the parent's local y; the bottom is compared in
        /// PreProcessingLetterObjects to decide which hidden letters are animated.
        /// </summary>
        private float viewAreaUpperPosY;
        private float viewAreaLowerPosY;
        /// <summary>
        /// The colour fields below come from the VColors passed to InitObjs; Color.clear in several
        /// of them means "use a built-in default".
        /// </summary>
        private Color verseColor;
        private Color verseBlankColor;
        private Color verseHighlightedColor;
        private Color verseTextColor;
        private Color verseHighlightedTextColor;
        private Color bgColor;

        /// <summary>
        /// All letter objects array
        /// </summary>
        public GameObject[] verseLettersObjs;
        protected float letterHeight;

        /// <summary>
        /// Results characters array
        /// </summary>
        public char[] resultChars;
        /// <summary>
        /// Range size (x = width, y = height)
        /// </summary>
        private Vector2 areaSize;
        private Vector2 textPadding;

        /// <summary>
        /// Current letter Selected
        /// </summary>
        public int currentLetterIndex;
        /// <summary>
        /// Current task script from the lesson scene; it stays null when there is no lesson scene,
        /// and scoring and SetViewed then skip it.
        /// </summary>
        private TaskScript taskScript;
        /// <summary>
        /// The letter that receives the next typed character; it is null when nothing is selected,
        /// for example after the last blank is filled.
        /// </summary>
        public GameObject selLtrObj;
        /// <summary>
        /// Container with its own sorting Canvas that holds the temporary flying letters created by
        /// AnimLettersToColor.
        /// </summary>
        private GameObject oLettersAnimated;
        private bool isLettersAnimated; // a check to decide if we want animation involved or not


        /// <summary>
        /// Read by AnimLettersToColor; set through SetPause.
        /// </summary>
        private bool _pause;
        
        private string verseString; //Memory Keys - a multiple line string you are learning

        /// <summary>
        /// Child transform with its own sorting Canvas under which flying score texts are shown.
        /// </summary>
        protected Transform forFlyScoreTrf;
        
        //Variables for default view

        private bool isViewDefault;//motivation for model:TaskMemoryKeyVerse, view Values: FollowArrows, Default
        private TaskUtils.Anchor textAlignment;

        private VColors areaColors;
        /// <summary>
        /// Chooses the Default or FollowArrows behaviour; it is set by CreateInstance before
        /// InitObjs reads it.
        /// </summary>
        private TaskMemorizeKeyVerse.View view;
        /// <summary>
        /// Background frame sprite; the component lives on its GameObject, so moving this
        /// component's transform moves the frame.
        /// </summary>
        private SunSprite bkgrdSpr;
        /// <summary>
        /// Created only when CreateInstance gets a non-zero tilePosition.
        /// </summary>
        private SunSprite tailSpr;
        /// <summary>
        /// To add fancy blinking cursor motivation:MemoryKeyVerse  new simple/hard mode
        /// </summary>
        private bool isBlinkCursor;

        /// <summary>
        /// Exposes the preprocessed uppercase string that InitLettersObjs lays out; setting it
        /// before that call changes what gets built.
        /// </summary>
        public string VerseFormattedStr
        {
            get { return verseString; }
            set { verseString = value; }
        }

        #region Delegates 

        /// <summary>
        /// When there is a button with letters on the textByLetters area. This function is scrolling the area to current letter and
        /// enables delegate for scroling only current or current button set of letters
        /// </summary>
        private System.Action DoRunTask;

        /// <summary>
        /// Fired by AnimLettersToColor with true when the current letter still shows the blank
        /// colour.
        /// </summary>
        private System.Action<bool> OnMarkCurrentItem;
        /// <summary>
        /// Receives the idMark of the current letter from AnimLettersToColor; it is invoked without
        /// a null check, so it must be subscribed before the animation runs with a current letter
        /// set.
        /// </summary>
        private System.Action<int> OnMarkId;
        /// <summary>
        /// Receives the current letter index (-1 for none) and this instance's id whenever the
        /// selection is initialised or changed by a click.
        /// </summary>
        private System.Action<int, int> OnCurrLetterIdx;
        /// <summary>
        /// Used instead of SetCharacterVisible to hide animated letters when the view is not
        /// Default.
        /// </summary>
        private System.Action<GameObject, bool, string, Color> OnSetCharacterVisible;
        /// <summary>
        /// Receives marking requests from MarkLetterAsCorrect when the view is not Default; without
        /// a subscriber, such marks do nothing.
        /// </summary>
        private System.Action<GameObject, Color, bool> OnMarkLetterAsCorrect;

        /// <summary>
        /// Non-null while AutoMarkWord runs; this blocks clicks on letters and blocks a second
        /// auto-mark from starting.
        /// </summary>
        Coroutine autoMarkWordCoroutine = null;
        /// <summary>
        /// Gets the character AutoMarkWord is about to fill, just before it fills it.
        /// </summary>
        private System.Action<char> OnSetLetterEffect;
        /// <summary>
        /// Gets whether each entered character matched its letter.
        /// </summary>
        private System.Action<bool> OnSetLetterSuccess;
        /// <summary>
        /// Holds the result of the last CheckAllCorrect call: true when no unmarked markable letter
        /// remains.
        /// </summary>
        public bool isAllCorrectDef;
        /// <summary>
        /// Gets the done flag, whether the check came from loading, and the count of rendered
        /// letters not yet marked.
        /// </summary>
        private System.Action<bool, bool, int> OnCheckAllCorrect;

        #endregion

        #region public methods

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <returns>The instance.</returns>
        /// <param name="parentTrf">Parent trf.</param>
        /// <param name="text">Text.</param>
        /// <param name="isScrollable">If set to <c>true</c> is scrollable.</param>
        /// <param name="size">Size.</param>
        /// <param name="textPadding">Text padding.</param>
        /// <param name="textAlignment">Text alignment.</param>
        /// <param name="areaColors">Area colors.</param>
        /// <param name="taskMissingLetters">Task missing letters.</param>
        /// <param name="taskRemainingLetters">Task remaining letters.</param>
        /// <param name="view">View. Motivation from model:TaskMemoryKeyVerse, view Values: FollowArrows, Default</param>
        /// <param name="currIdxCb">Curr index cb.</param>
        /// <param name="tilePosition">Tile position.</param>
        public static TextByLetters CreateInstance(Transform parentTrf, string text, bool isScrollable, Vector2 size, Vector2 textPadding, TaskUtils.Anchor textAlignment, VColors areaColors, string taskMissingLetters = "", string taskRemainingLetters = "", TaskMemorizeKeyVerse.View view = TaskMemorizeKeyVerse.View.Default, System.Action<int, int> currIdxCb = null, Vector2 tilePosition = new Vector2())
        {
            SunSprite bkgr = null;
            string areaName = "TextByLetters";
            Transform areaParTrf = parentTrf;
            Vector2 areaPos = new Vector2();

            // The frame is created at the parent's origin with an upper-centre anchor; InitObjs
            // later sizes it and moves it so the area is centred on the parent.
            bkgr = SunSprite.CreateSpriteFromCollection(areaName, areaParTrf, areaPos, "FrameCollection", "texture_stroke", false, false, 0.5f, 1f, TaskUtils.Anchor.UpperCenter);
            var textByLettersScript = bkgr.gameObject.AddComponent<TextByLetters>();
            // A Canvas with overrideSorting gives this area its own sorting, separate from its
            // parents.
            var canvas = bkgr.gameObject.AddComponent<Canvas>();
            canvas.overrideSorting = true;
            textByLettersScript.bkgrdSpr = bkgr;

            // A tile exactly at (0,0) counts as "no tile", so no tail is drawn for it.
            if (tilePosition != new Vector2())
            {
                textByLettersScript.tailSpr = SunSprite.CreateSpriteFromCollection("areaTail", parentTrf, new Vector2(), "ButtonIconCollection", "bubbleTail", false, false, 0f, 1f, TaskUtils.Anchor.LowerCenter);
            }

            // temporary store some parameters for further actions
            textByLettersScript.isScrollable = isScrollable;
            // view must be set before InitObjs, which derives isViewDefault from it; isScrollable
            // is read only later, in InitLettersObjs.
            textByLettersScript.view = view;

            textByLettersScript.InitObjs(parentTrf, text, size, textPadding, textAlignment, areaColors, taskMissingLetters, taskRemainingLetters, currIdxCb, tilePosition);

            return textByLettersScript;
        }

        /// <summary>
        /// Initializes the objects.
        /// </summary>
        /// <param name="parentTrf">Parent trf.</param>
        /// <param name="text">Text.</param>
        /// <param name="size">Size.</param>
        /// <param name="textPadding">Text padding.</param>
        /// <param name="textAlignment">Text alignment.</param>
        /// <param name="areaColors">Area colors.</param>
        /// <param name="taskMissingLetters">Task missing letters.</param>
        /// <param name="taskRemainingLetters">Task remaining letters.</param>
        /// <param name="currIdxCb">Curr index cb.</param>
        /// <param name="tilePosition">Tile position.</param>
        private void InitObjs(Transform parentTrf, string text, Vector2 size, Vector2 textPadding, TaskUtils.Anchor textAlignment, VColors areaColors, string taskMissingLetters, string taskRemainingLetters, System.Action<int, int> currIdxCb, Vector2 tilePosition)
        {
            this.textAlignment = textAlignment;
            this.textPadding = textPadding;

            bgColor = areaColors.bubbleColor;
            verseColor = areaColors.textPhCorrectHex;
            verseBlankColor = areaColors.textPhIncorrectHex;
            verseHighlightedColor = areaColors.verseHighlightedColor;
            // A clear text colour falls back to black.
            verseTextColor = areaColors.verseTextColor != Color.clear ? areaColors.verseTextColor : ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Black];
            verseHighlightedTextColor = areaColors.verseHighlightedTextColor;

            areaSize = size;
            // A zero size means "take the size from the parent's collider": first a BoxCollider,
            // otherwise a BoxCollider2D, one of which must exist.
            if (areaSize == new Vector2())
            {
                var boxCollider = parentTrf.GetComponent<BoxCollider>();
                areaSize = (boxCollider == null) ? parentTrf.GetComponent<BoxCollider2D>().size : (Vector2)boxCollider.size;
            }

            float viewAreaHeight;

            // The local copy and the field hold the same height; the tail and bounds calculations
            // below use both.
            viewAreaHeight = this.viewAreaHeight = areaSize.y;

            // Essential to controll the position of the text after it has been filled
            bkgrdSpr.Size = areaSize;
            bkgrdSpr.Color = bgColor;
            var vTransform = transform;

            // With the frame anchored at its top edge, raising it by half its height centres the
            // area on the parent, and z -1 draws it in front.
            vTransform.localPosition = new Vector3(0, viewAreaHeight * 0.5f, -1);

            if (tailSpr != null)
            {
                tailSpr.Color = bkgrdSpr.Color;

                // The tail starts just inside the top edge when the tile lies above the area's
                // top, otherwise just inside the bottom edge, then stretches to the tile's centre
                // with the width of three paddings.
                Vector3 tilePos = tilePosition;
                float sizeX = CyvibexController.padding * 3;
                Vector3 tailPos = vTransform.position;
                tailPos.y = vTransform.position.y + ((tilePos.y > vTransform.position.y) ? (-sizeX * 0.5f) : (-areaSize.y + sizeX * 0.5f));
                tailSpr.transform.position = tailPos;
                tilePos.z = tailPos.z;

                float dist = Vector2.Distance(tailPos, tilePos);
                tailSpr.Size = new Vector2(sizeX, dist);

                // Atan2 gives the direction to the tile, and subtracting 90 degrees turns the
                // tail's upward axis toward it; a tile straight above gives 0 degrees, and a tile
                // straight to the right gives -90.
                float angle = -90 + (Mathf.Rad2Deg * Mathf.Atan2(tilePos.y - tailPos.y, tilePos.x - tailPos.x));
                tailSpr.transform.rotation = Quaternion.Euler(0, 0, angle);
            }

            // The bounds are taken in the parent's local space, so the area spans half its height
            // above and below the parent's local y.
            viewAreaUpperPosY = parentTrf.localPosition.y + viewAreaHeight * 0.5f;
            viewAreaLowerPosY = viewAreaUpperPosY - this.viewAreaHeight;

            if (_LessonScene != null)
            {
                taskScript = _LessonScene.GetCurrentTaskScript();
            }
            // Created here so that AddScore always has a parent for flying scores, even before
            // letters exist.
            forFlyScoreTrf = CreateFlyScoreObj();

            isViewDefault = (view == TaskMemorizeKeyVerse.View.Default);
            OnCurrLetterIdx = currIdxCb;

            // With an empty text, verseString stays unset and the missing data keeps its field
            // defaults; VerseFormattedStr can provide the string later.
            if (!string.IsNullOrEmpty(text))
            {
                verseString = PreprossesVerseStr(text, taskMissingLetters, taskRemainingLetters, isViewDefault, out missingLetters, out remainingLetters, out missingWords);
            }
        }

        /// <summary>
        /// Gets the size of the area by max font.
        /// </summary>
        /// <returns>The area size by max font size.</returns>
        /// <param name="parentObj">Parent object.</param>
        /// <param name="text">Text.</param>
        /// <param name="textPadding">Text padding.</param>
        /// <param name="areaSize">Area size.</param>
        /// <param name="fontSizeMax">Font size max.</param>
        /// <param name="spacingPc">Spacing pc.</param>
        /// <param name="scaleFactorDef">Scale factor def.</param>
        /// <param name="verseFormated">Verse formated.</param>
        /// <param name="missingLetters">Missing letters.</param>
        /// <param name="remainingLetters">Remaining letters.</param>
        /// <param name="missingWords">Missing words.</param>
        public static GameObject[] GetAreaSizeByMaxFontSize(GameObject parentObj, string text, Vector2 textPadding, ref Vector2 areaSize, float fontSizeMaxPc, Vector2 spacingPc, float scaleFactorDef, out string verseFormated, out string missingLetters, out string remainingLetters, out List<MissingWord> missingWords)
        {
            // Static measuring pass: it builds letters under parentObj at decreasing scales to
            // find the largest one that fits the height and an optional font-height cap, then
            // returns those letters for InitLettersObjs to adopt.
            verseFormated = PreprossesVerseStr(text, string.Empty, string.Empty, true, out missingLetters, out remainingLetters, out missingWords);

            var prefVerseLetter = (GameObject)Resources.Load("Prefabs/Tasks/Common/prefLetterU");
            GameObject[] tempVerseLettersObjs = null;

            var scaleLettersFactor = scaleFactorDef;

            var letterAreaHeight = 0f;
            // The cap is a percentage of the camera's visible height; with fontSizeMaxPc 5 and
            // orthographicSize 5 it is 5 × 10 / 100 = 0.5 world units, and a non-positive
            // percentage gives -1, meaning no cap.
            var fontMaxSize = fontSizeMaxPc > 0 ? fontSizeMaxPc * (mainCamera.orthographicSize * 2) / 100f : -1f;
            bool isScaleLettersFitError = false;
            float letterHeight; // real height
            float stepFontSize = 0;
            float nextFontSize = 0f;
            float lastFontSize = 0f;

            do
            {
                // Each pass rebuilds all letters at the current factor and then lowers the factor
                // by 0.05, so after a break the factor is 0.05 below the one the current letters
                // were built with.
                letterAreaHeight = CreateLettersFit(prefVerseLetter, parentObj, areaSize, verseFormated, textPadding, spacingPc, scaleLettersFactor, false, ref tempVerseLettersObjs, out letterHeight);
                scaleLettersFactor -= 0.05f;
                // On the first pass lastFontSize is 0, so stepFontSize is negative; it becomes
                // positive once letters have actually shrunk between passes.
                stepFontSize = lastFontSize - letterHeight;
                nextFontSize = letterHeight - fontMaxSize;
                lastFontSize = letterHeight;

                // only one line
                if ((stepFontSize > 0 && letterAreaHeight < areaSize.y) && nextFontSize <= 0)
                {
                    // After at least one shrink, stop as soon as the block fits the height and the
                    // letter height is within the cap.
                    break;
                }

                // scaling to max font size
                if ((letterAreaHeight <= areaSize.y && (fontMaxSize <= 1 || letterHeight <= fontMaxSize)))
                {
                    // Also stop when the block fits and the cap is absent or satisfied; a cap of 1
                    // unit or less is treated like no cap.
                    break;
                }
            }
            while (!isScaleLettersFitError && scaleLettersFactor > 0.1f);

            if (nextFontSize < 0 && letterAreaHeight < areaSize.y)
            {
                // Refinement pass: step back to the factor the current letters were built with,
                // then grow by 0.01 per try, up to ten tries and never reaching scaleFactorDef.
                // For example, letters built at 0.75 are retried at 0.76, 0.77 and so on.
                scaleLettersFactor += 0.05f;
                bool isMinAreaError = false;
                for (int ii = 0; ii < 10; ii++)
                {
                    scaleLettersFactor += 0.01f;
                    if (scaleLettersFactor >= scaleFactorDef)
                    {
                        break;
                    }
                    letterAreaHeight = CreateLettersFit(prefVerseLetter, parentObj, areaSize, verseFormated, textPadding, spacingPc, scaleLettersFactor, false, ref tempVerseLettersObjs, out letterHeight);
                    
                    if (isMinAreaError)
                    {
                        break;
                    }

                    // When the build exceeds the cap or fills the area: an overflow of more than 1
                    // unit backs the factor off by 0.02 and forces one final rebuild on the next
                    // try, while a smaller overflow or a cap overrun stops the loop and keeps that
                    // build.
                    if (letterHeight - fontMaxSize > 0 || letterAreaHeight >= areaSize.y)
                    {
                        if (letterAreaHeight - areaSize.y > 1)
                        {
                            scaleLettersFactor -= 0.02f;
                            isMinAreaError = true;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }

            // to build shuffle btns array 
            if (fontMaxSize > 1)
            {
                // to set font size close to Maxs
                areaSize.y = letterAreaHeight + CyvibexController.padding * 0.1f;
            }

            // When a cap above 1 unit is active, areaSize has been shrunk through ref to the
            // letter block height plus a tenth of a padding; the returned letters stay parented to
            // parentObj until InitLettersObjs adopts them.
            return tempVerseLettersObjs;
        }

        /// <summary>
        /// Initializes the letters objs.
        /// </summary>
        /// <returns>The letters objs.</returns>
        /// <param name="btnsObjs">Buttons objs.</param>
        /// <param name="isLettersAnimated">If set to <c>true</c> is letters animated.</param>
        /// <param name="spacingPc">Spacing pc.</param>
        /// <param name="scaleFactorDef">Scale factor def.</param>
        /// <param name="isBlinkCursor">If set to <c>true</c> is blink cursor.</param>
        /// <param name="lettersObjs">Letters objs.</param>
        public GameObject[] InitLettersObjs(GameObject[] btnsObjs, bool isLettersAnimated = true, Vector2 spacingPc = new Vector2(), float scaleFactorDef = 1f, bool isBlinkCursor = false, GameObject[] lettersObjs = null)
        {
            // The animation flag decides in PreProcessingLetterObjects whether hidden letters are
            // kept for the flying animation or hidden at once.
            this.isLettersAnimated = isLettersAnimated;
            this.isBlinkCursor = isBlinkCursor;

            // In the FollowArrows view, dashes are laid out as punctuation.
            var isFollowArrows = (view == TaskMemorizeKeyVerse.View.FollowArrows);

            if (lettersObjs == null)
            {
                var prefVerseLetter = (GameObject)Resources.Load("Prefabs/Tasks/Common/prefLetterU");
                var scaleLettersFactor = scaleFactorDef;
                var letterAreaHeight = 0f;
               
                do
                {
                    float letterHeight;
                    letterAreaHeight = CreateLettersFit(prefVerseLetter, gameObject, areaSize, verseString, textPadding, spacingPc, scaleLettersFactor, isFollowArrows, ref verseLettersObjs, out letterHeight);
                    scaleLettersFactor -= 0.05f;
                }
                while (letterAreaHeight > viewAreaHeight && (!isScrollable && scaleLettersFactor > 0.1f));

                // z -1 keeps every letter in front of the background frame.
                for (int i = 0; i < verseLettersObjs.Length; i++)
                {
                    var p1 = verseLettersObjs[i].transform.localPosition;
                    p1.z = -1;
                    verseLettersObjs[i].transform.localPosition = p1;
                }

                // deside Scrolling
                if (letterAreaHeight < viewAreaHeight)
                {
                    // When the text fits, scrolling is switched off even if it was requested.
                    isScrollable = false;
                }
            }
            else
            {
                // Adopted letters, for example from GetAreaSizeByMaxFontSize, keep their local
                // coordinates but are re-parented here, so the layout follows this area.
                verseLettersObjs = lettersObjs;

                Vector3[] oldPos = new Vector3[verseLettersObjs.Length];

                for (int i = 0; i < verseLettersObjs.Length; i++)
                {
                    oldPos[i] = verseLettersObjs[i].transform.localPosition;
                    oldPos[i].z = -1f;
                    verseLettersObjs[i].transform.SetParent(transform);
                    verseLettersObjs[i].transform.localPosition = oldPos[i];
                }
            }

            if (isScrollable)
            {
                Vector2 scrViewRange = new Vector2(areaSize.x, viewAreaHeight);

                var scrollingHelper = gameObject.AddComponent<ScrollingHelper>();

                // The scroller covers the area's width and the view height; its returned handler
                // is what UpdateThis and ScrollToLetterVerse drive.
                scroller = scrollingHelper.SetScrollController(DirectionMode.Vertical, scrViewRange, true, true, 3f * padding, 0f, null, false, false, new Color());

                scrollingHelper.DemonstrateScrolling();
            }

            // Target positions are looked up per character of verseString and assigned to the
            // letter object at the same index, so both must line up one to one.
            var letterVersePos = btnsObjs != null ? GetVerseLettersPos(verseString, btnsObjs) : null;

            for (int i = 0; i < verseLettersObjs.Length; i++)
            {
                // The tag ties each letter to this instance for OnHitLetterCollider.
                verseLettersObjs[i].GetComponent<ItemAnim>().tag1 = id.ToString();
                if (letterVersePos != null && verseLettersObjs[i].GetComponent<MeshRenderer>().enabled)
                {
                    verseLettersObjs[i].GetComponent<ItemAnim>().targetPosition = letterVersePos[i];
                }
            }

            return verseLettersObjs;
        }

        /// <summary>
        /// Creates the letters fit to one page.
        /// </summary>
        /// <returns>The height of the letters area.</returns>
        /// <param name="prefVerseLetter">Pref verse letter.</param>
        /// <param name="parentObj">Parent object.</param>
        /// <param name="areaSize">Area size.</param>
        /// <param name="verseString">Verse string.</param>
        /// <param name="textPadding">Text padding.</param>
        /// <param name="spacingPc">Spacing pc.</param>
        /// <param name="scaleFactor">Scale factor.</param>
        /// <param name="isMarkDashAsPunctuation">If set to <c>true</c> is mark dash as punctuation.</param>
        /// <param name="verseLetObjs">Verse let objs.</param>
        /// <param name="letterHeight">Letter height.</param>
        private static float CreateLettersFit(GameObject prefVerseLetter, GameObject parentObj, Vector2 areaSize, string verseString, Vector2 textPadding, Vector2 spacingPc, float scaleFactor, bool isMarkDashAsPunctuation, ref GameObject[] verseLetObjs, out float letterHeight)
        {
            // To spped-up the process, first destroy previous objs after scalling
            if (verseLetObjs != null && verseLetObjs.Length > 0)
            {
                // Letters from the previous attempt are destroyed first so that repeated fitting
                // passes do not pile up objects.
                TaskUtils.DestroyObjs(verseLetObjs);
            }

            // At least one letter object must be created, because the measurements read the first
            // and last entries. Letter height is the first letter's collider height times its y
            // scale, and the block height runs from the first letter's y down to the last one's,
            // plus one letter height and one padding. For example, 2.0 − (−1.0) + 0.5 + 0.2 = 3.7.
            verseLetObjs = TaskUtils.CreateLettersFitToWidth(prefVerseLetter, parentObj, areaSize, verseString, spacingPc, textPadding, scaleFactor, isMarkDashAsPunctuation, ScreenHeight);

            // text height, not areaSize
            letterHeight = verseLetObjs[0].GetComponentInChildren<BoxCollider>().size.y * verseLetObjs[0].transform.localScale.y;

            // find area height
            return verseLetObjs[0].transform.localPosition.y - verseLetObjs[verseLetObjs.Length - 1].transform.localPosition.y + letterHeight + padding;
        }

        /// <summary>
        /// Creates the result string.
        /// </summary>
        /// <returns>The result string.</returns>
        public string CreateResultStr()
        {
            // Builds the saved-answer string in the format that resultChars is read back in: one
            // character per rendered letter, the entered text if the letter was chosen, otherwise
            // "_". For example, A, B, C with B untouched gives "A_C". Letters with a disabled
            // MeshRenderer are skipped.
            string res = string.Empty;
            for (int i = 0; i < verseLettersObjs.Length; i++)
            {
                var curLetObj = verseLettersObjs[i];
                if (curLetObj.GetComponent<MeshRenderer>().enabled)
                {
                    var str = curLetObj.GetComponentInChildren<ISunText>().text;

                    if (curLetObj.GetComponent<MKVLetterScript>().chosen)
                    {
                        if (!string.IsNullOrEmpty(str))
                        {
                            res += str;
                        }
                    }
                    else
                    {
                        res += "_";
                    }   
                }
            }
            return res;
        }

        /// <summary>
        /// Inits the result char.
        /// </summary>
        private void InitResultChar()
        {
            // idx advances only on rendered letters, so resultChars[idx] is the saved character of
            // the idx-th rendered letter. The MKVLetterScript added to every letter is the
            // component that setLetter, remLetter and CreateResultStr read later.
            int idx = 0;
            for (int i = 0; i < verseLettersObjs.Length; i++)
            {
                var curLetObj = verseLettersObjs[i];
                var curLetSprite = curLetObj.GetComponent<tk2dSlicedSprite>();
                // Letters still carrying the transparent white placeholder colour get the blank
                // colour.
                if (curLetSprite.color == ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.WhiteTransp])
                {
                    curLetSprite.color = verseBlankColor;
                }
                var tagLet = curLetObj.AddComponent<MKVLetterScript>();

                // set rendered
                if (curLetObj.GetComponent<MeshRenderer>().enabled)
                {
                    // set chosen for loaded data
                    if (resultChars != null && resultChars.Length > idx && resultChars[idx] != '_')
                    {
                        tagLet.chosen = true;
                    }
                    idx++;
                }   
            }
        }

        // Markup text after init: colors, letters
        /// <summary>
        /// Pres the processing letter objects.
        /// </summary>
        /// <param name="missLetters">Miss letters.</param>
        /// <param name="remainLetters">Remain letters.</param>
        /// <param name="missWords">Miss words.</param>
        public void PreProcessingLetterObjects(string missLetters = "", string remainLetters = "", List<MissingWord> missWords = null)
        {
            // Empty strings and a null list fall back to the data parsed by PreprossesVerseStr. In
            // the Default view, InitResultChar runs first so that every letter has its
            // MKVLetterScript before loading.
            missWords = missWords ?? this.missingWords;
            missLetters = (missLetters == string.Empty) ? missingLetters : missLetters;
            remainLetters = (remainLetters == string.Empty) ? remainingLetters : remainLetters;

            if (isViewDefault)
            {
                InitResultChar();
            }

            // Letters are walked from last to first, so saved characters are consumed from the end
            // of resultChars as well.
            int idx = resultChars != null ? resultChars.Length - 1 : 0;
            float scrollLeAreaUPPERpos = 0f;
            currentLetterIndex = -1;
            int noFillIdx = -1;

            // Records the on-screen font size before the flying letters copy it.
            verseFontSize = (int)(verseLettersObjs[0].GetComponentInChildren<ISunText>().fontSize * verseLettersObjs[0].transform.localScale.x);

            // reverse order
            for (int i = verseLettersObjs.Length - 1; i >= 0; i--)
            {
                ItemAnim letterItemAnim = verseLettersObjs[i].GetComponent<ItemAnim>();
                var letterText = verseLettersObjs[i].GetComponentInChildren<ISunText>();

                // Every letter that is not a space gets the verse text colour, or black when that
                // colour is clear.
                if (!string.IsNullOrEmpty(letterText.text) && !TextUtils.IsSpaceMark(letterText.text[0]))
                {
                    letterText.color = verseTextColor != Color.clear ? verseTextColor : ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Black];
                }

                if (verseLettersObjs[i].GetComponent<MeshRenderer>().enabled)
                {
                    string verChar = null;
                    // A saved entry is consumed only for rendered letters; once the saved
                    // characters run out, verChar stays null and the letter is treated as fresh.
                    if (resultChars != null && resultChars.Length > idx && idx >= 0)
                    {
                        verChar = (resultChars[idx] == '_') ? null : resultChars[idx].ToString();
                        idx--;
                    }

                    if (verChar != null) 
                    {
                        if (letterItemAnim.text == verChar)
                        {
                            // The palette index is idMark reduced below 7; for example, idMark 15
                            // gives 15 − 2 × 7 = 1.
                            int idMark = letterItemAnim.idMark < 7 ? letterItemAnim.idMark : letterItemAnim.idMark - (Mathf.FloorToInt(letterItemAnim.idMark / 7f) * 7);
                            Color color = verseColor != Color.clear ? verseColor : letterItemAnim.GetColorPalette8(idMark, ItemAnim.ScoreObjType.Bubble); // 8 colors
                            MarkLetterAsCorrect(verseLettersObjs[i], color, false);
                            verseLettersObjs[i].GetComponentInChildren<ISunText>().color = verseTextColor; //Bug fix, after mark black text on white block
                        }
                        else
                        {
                            // A wrong saved character is shown as typed and the letter stays open.
                            // The first such letter met, which is the highest index, becomes
                            // current unless a later step overrides it.
                            verseLettersObjs[i].GetComponentInChildren<ISunText>().text = verChar;
                            noFillIdx = i;
                        }

                        if (currentLetterIndex == -1 && noFillIdx != -1)
                        {
                            currentLetterIndex = noFillIdx;
                        }
                    }
                    else
                    {
                        // The letter's top edge, lowered by one percent of ScreenHeight, is
                        // compared with the view's lower bound; a result of zero or below marks
                        // the letter as eligible for the flying animation.
                        scrollLeAreaUPPERpos = letterItemAnim.transform.position.y + verseLettersObjs[0].GetComponent<BoxCollider>().bounds.size.y / 2 - ScreenHeight / 100f * 1f;
                        var leaUpperPos = viewAreaLowerPosY - scrollLeAreaUPPERpos;
                        
                        // A letter is a blank when its character appears in missLetters. When
                        // bracketed words exist, it is a blank only if its index lies in a word's
                        // range and it is neither an apostrophe nor punctuation.
                        var markLetter = missLetters.IndexOf(letterItemAnim.text, StringComparison.Ordinal) < 0 ? false : true;
                        if (missWords.Count > 0)
                        {
                            markLetter = false;
                            foreach (MissingWord w in missWords)
                            {
                                var firstIdx = w.beginIdx;
                                var lastIdx = w.endIdx;
                                if (i >= firstIdx && i <= lastIdx && !TextUtils.IsApostropheMark(letterItemAnim.text[0]) && !TextUtils.IsPunctuationMark(letterItemAnim.text[0]))
                                {
                                    markLetter = true;
                                }
                            }
                        }

                        // The && binds first: hide when both letter lists are empty, or when the
                        // letter is a blank.
                        if (missLetters.Length <= 0 && remainLetters.Length <= 0 || markLetter)
                        {
                            if (leaUpperPos <= 0 && isLettersAnimated)
                            {
                                // tag2 "1" leaves the letter visible for AnimLettersToColor to
                                // hide and fly later; otherwise it is hidden now.
                                letterItemAnim.tag2 = "1"; // set for animation
                            }
                            else
                            {
                                SetCharacterVisible(verseLettersObjs[i], false);
                            }
                            letterItemAnim.isSelected = false;
                            noFillIdx = i;
                        }
                        else if (remainLetters.IndexOf(letterItemAnim.text, StringComparison.Ordinal) > -1 || remainLetters.Length <= 0)
                        {
                            // additional: to set selected letters By default
                            letterItemAnim.isSelected = true;
                            // Kept letters start selected and coloured as correct, using yellow
                            // when verseColor is clear.
                            MarkLetterAsCorrect(letterItemAnim.gameObject, (verseColor == Color.clear) ? ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Yellow] : verseColor, false);
                        }
                        else
                        {
                            if (leaUpperPos <= 0 && isLettersAnimated)
                            {
                                letterItemAnim.tag2 = "1"; // set for animation
                            }
                            else
                            {
                                SetCharacterVisible(verseLettersObjs[i], false);
                            }
                            letterItemAnim.isSelected = false;
                            noFillIdx = i;
                        }

                        if (noFillIdx != -1)
                        {
                            // Because the walk runs backwards, each fresh blank overwrites the
                            // index, so the lowest blank index ends up as current.
                            currentLetterIndex = noFillIdx;
                        }
                    }
                }
            }

            // Char 0 - needs to be initialized in either case!!!
            if (noFillIdx == 0)
            {
                // A blank at index 0 always wins, even over a wrong saved letter found earlier in
                // the walk.
                currentLetterIndex = 0;
            }

            if (OnCurrLetterIdx != null)
            {
                // Reports the selection chosen during loading; -1 means nothing is left to fill.
                OnCurrLetterIdx(currentLetterIndex, id);
            }


            if (isViewDefault)
            {
                // Loading pass: marks letters whose saved character is correct and reports whether
                // the whole verse is done.
                CheckAllCorrect(true);
            }
        }

        /// <summary>
        /// Enable the focus marker on currentLetter after animation is over
        /// </summary>
        public void EnableCursor(bool value)
        {
            // Restores the current letter to the blank colour, which also stops any blink, and
            // re-highlights it only when value is true.
            if (currentLetterIndex > -1)
            {
                selLtrObj = verseLettersObjs[currentLetterIndex];
                SetSprColor(selLtrObj, verseBlankColor);
                if (value)
                {
                    SetLetterBgColor(selLtrObj);
                }
            }
        }

        /// <summary>
        /// Updates scrolling and handles clicks on the letters.
        /// </summary>
        public void UpdateThis()
        {
            // Must be called every frame by the owner; it advances scrolling and turns a mouse
            // press into a 3D physics raycast, so letters need 3D colliders.
            if (scroller != null)
            {
                scroller.ScrollController();
            }

            if (isClickable && InputS.GetMouseButtonDown(0))
            {
                RaycastHit hit;
                Physics.Raycast(mainCamera.ScreenPointToRay(InputS.mousePosition), out hit, RayDistance);
                // When nothing is hit, hit keeps its default with a null collider, and nothing
                // happens.
                if (hit.collider != null)
                {
                    OnHitLetterCollider(hit.collider.gameObject);
                }
            }
        }

        /// <summary>
        /// Tries to choose a letter object depending depending of the actual motivation
        /// </summary>
        /// <param name="hitObj"></param>
        public void OnHitLetterCollider(GameObject hitObj)
        {
            // Only objects named with "letterObj" count, and clicks are ignored while AutoMarkWord
            // runs.
            if (hitObj != null && hitObj.name.IndexOf("letterObj") > -1 && !isAutoMarkWordInProgress())
            {
                var letterItemAnim = hitObj.GetComponent<ItemAnim>();
                if (letterItemAnim.tag1 == id.ToString())
                {
                    // An unmarked letter becomes the selection: the old one goes back to blank,
                    // and currentLetterIndex takes the letter's itemId, which must equal its
                    // position in verseLettersObjs.
                    if (!letterItemAnim.isMarked)
                    {
                        selLtrObj = hitObj;
                        if (currentLetterIndex > -1)
                        {
                            SetSprColor(verseLettersObjs[currentLetterIndex], verseBlankColor);
                        }
                        currentLetterIndex = letterItemAnim.itemId;
                        if (OnCurrLetterIdx != null)
                        {
                            OnCurrLetterIdx(currentLetterIndex, id);
                        }
                        SetLetterBgColor(selLtrObj);
                    }
                    else
                    {
                        // Clicking a marked letter only restores the cursor when nothing is
                        // selected.
                        if (selLtrObj == null)
                        {
                            EnableCursor(true);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Sets the letter background color.
        /// </summary>
        /// <param name="letterObj">Letter object.</param>
        private void SetLetterBgColor(GameObject letterObj)
        {
            // With isBlinkCursor, the highlight then yo-yos toward the blank colour; the tween is
            // stored on ItemAnim so that SetSprColor or FadeColor can stop it.
            letterObj.GetComponent<tk2dSlicedSprite>().color = (verseHighlightedColor == Color.clear) ? hilightLetterColor : verseHighlightedColor;
            if (isBlinkCursor)
            {
                BlinkColor(letterObj.GetComponent<tk2dSlicedSprite>(), verseBlankColor);
            }
        }

        /// <summary>
        /// Scrolls to letter verse.
        /// </summary>
        /// <param name="letterVerseObj">Letter verse object.</param>
        public void ScrollToLetterVerse(GameObject letterVerseObj)
        {
            // motivation: M/O, without scrolling
            if (scroller == null)
            {
                // Without a scroller the area does not scroll, so there is nothing to move.
                return;
            }

            float letterHeight = letterVerseObj.GetComponent<BoxCollider>().size.y;
            // The window spans viewAreaHeight centred on scrollAreaPosY, and the outer third at
            // each end is the margin band that triggers a scroll.
            var scrollAreaPosY = scroller.transform.parent.position.y - viewAreaHeight / 2f;
            float scrollAreaMaxLetterPos = scrollAreaPosY + viewAreaHeight / 2f;
            float scrollAreaMinLetterPos = scrollAreaPosY - viewAreaHeight / 2f;

            float scrollerUpPos = scroller.transform.localPosition.y;
            float scrollerDownPos = scrollerUpPos;
            float scrollAreaBottomMargin = scroller.contentHeight - viewAreaHeight - scrollerUpPos;

            float itemPosY = letterVerseObj.transform.position.y;
            var scrollMarginEpsilon = viewAreaHeight / 3f;

            float sign = Mathf.Sign(itemPosY - scrollAreaPosY);

            // Scroll up only when the letter is in the top band and the content is already
            // scrolled, and scroll down only when it is in the bottom band and content remains
            // below.
            if (((itemPosY > scrollAreaMaxLetterPos - scrollMarginEpsilon && scrollerDownPos > 0))
             || ((itemPosY < scrollAreaMinLetterPos + scrollMarginEpsilon && scrollAreaBottomMargin > 0)))
            {
                // The shift is how far the letter sits inside the band plus half a letter. For
                // example, with a window height of 9, a window from 0 down to −9, a letter at −7.5
                // and a letter height of 0.5, the shift is −6 − (−7.5) + 0.25 = 1.75.
                var diff = sign > 0 ?
                                (itemPosY - (scrollAreaMaxLetterPos - scrollMarginEpsilon) + letterHeight / 2f) :
                                (scrollAreaMinLetterPos + scrollMarginEpsilon - itemPosY + letterHeight / 2f);
                var maxPos = scroller.contentHeight - viewAreaHeight;
                // The new position is clamped between 0 and the content height minus the view
                // height, then animated over 0.3 s.
                var newPos = Mathf.Clamp(scroller.Position.y - diff * sign, 0, maxPos);
                scroller.AnimToPos(newPos, 0.3f);
            }
        }

        /// <summary>
        /// Gets the verse letters pos.
        /// </summary>
        /// <returns>The verse letters position.</returns>
        /// <param name="verseText">Verse text.</param>
        /// <param name="coloredLettersObjs">Colored letters objs.</param>
        protected Vector3[] GetVerseLettersPos(string verseText, GameObject[] coloredLettersObjs)
        {
            //To set the target positions of flying letters
            Vector3[] verseLettersPos = new Vector3[verseText.Length];

            // For each verse character, the button with the same character and the highest
            // itemScore wins, with ties going to the first such button; characters with no button
            // keep a zero position. Every button must have non-empty text.
            int idx = 0; int tc = -1;
            //We search for the same letter that originally exist in button
            for (int i = 0; i < verseLettersPos.Length; i++)
            {
                idx = -1;

                for (int j = 0; j < coloredLettersObjs.Length; j++)
                {
                    var itemAnim = coloredLettersObjs[j].GetComponent<ItemAnim>();
                    var itemText = coloredLettersObjs[j].GetComponentInChildren<ISunText>().text[0];
                    if (itemText != ' ' && itemText != 0 && itemText == verseText[i] && itemAnim.itemScore > tc)
                    {
                        tc = itemAnim.itemScore;
                        idx = j;
                    }
                }
                tc = -1;
                if (idx > -1)
                {
                    verseLettersPos[i] = coloredLettersObjs[idx].transform.position;
                    // Moving 50 units toward the camera keeps flying letters in front of the
                    // letter grid.
                    verseLettersPos[i].z -= 50f;
                }
            }
            return verseLettersPos;
        }

        /// <summary>
        /// Method ##OnMouseDownBtn## update or auto mark words, when user select NextCharacter
        /// </summary>
        public void OnMouseDownBtn()
        {
            // A button press cancels any pending or running auto-fill, so the player's input takes
            // over.
            StopCoroutine_AutoMarkWord();
        }

        /// <summary>
        /// Called from Buttons scripts, when user click inside of the buttons area.
        /// </summary>
        /// <param name="btnText">Button Text.</param>
        /// <param name="btnIdx">Button Index.</param>
        public void OnMouseUpButton(string btnText, int btnIdx = -1)
        {
            StopCoroutine_AutoMarkWord();

            // setLetter returns true only when a correct letter starts a new word; past index 12,
            // the rest of that word is then filled automatically.
            if (selLtrObj != null && setLetter(btnText))
            {
                if (!isAutoMarkWordInProgress())
                {
                    if (currentLetterIndex > 12)
                    {
                        StartCoroutine_AutoMarkWord(currentLetterIndex - 1);
                    }
                }
            }
        }

        public void OnMouseUpBackSpBtn()
        {
            remLetter();
        }

        public int GetNextLetterIdx(int currentIdx = 0, int searchedStep = 1)
        {
            // Finds the next letter that can be marked (idMark not -1) and is not yet marked.
            // Forward searches after currentIdx and then wraps from 0 through currentIdx; backward
            // searches before it and then wraps from the end down to currentIdx. It returns -1
            // when none is found, or when the step is anything other than 1 or -1.
            int nextIdx = -1;

            if (searchedStep == 1)
            {
                for (int i = currentIdx + 1; i < verseLettersObjs.Length; i++)
                {
                    var letterScript = verseLettersObjs[i].GetComponent<ItemAnim>();
                    if (letterScript.idMark != -1 && !letterScript.isMarked)
                    {
                        nextIdx = i;
                        break;
                    }
                }

                // Wrap example: with unmarked letters at 1 and 4 and currentIdx 4, nothing lies
                // after 4, so the wrap from 0 finds 1.
                if (nextIdx == -1)
                {
                    for (int i = 0; i < currentIdx + 1; i++)
                    {
                        var letterScript = verseLettersObjs[i].GetComponent<ItemAnim>();
                        if (letterScript.idMark != -1 && !letterScript.isMarked)
                        {
                            nextIdx = i;
                            break;
                        }
                    }
                }
            }
            else if (searchedStep == -1)
            {
                for (int i = currentIdx - 1; i >= 0; i--)
                {
                    var letterScript = verseLettersObjs[i].GetComponent<ItemAnim>();
                    if (letterScript.idMark != -1 && !letterScript.isMarked)
                    {
                        nextIdx = i;
                        break;
                    }
                }

                if (nextIdx == -1)
                {
                    for (int i = verseLettersObjs.Length - 1; i >= currentIdx; i--)
                    {
                        var letterScript = verseLettersObjs[i].GetComponent<ItemAnim>();
                        if (letterScript.idMark != -1 && !letterScript.isMarked)
                        {
                            nextIdx = i;
                            break;
                        }
                    }
                }
            }

            return nextIdx;
        }

        #endregion

        #region private methods

        #region Letters functions

        /// <summary>
        /// Marks the letter as incorrect.
        /// </summary>
        /// <param name="oSprite">Game object.</param>
        public void MarkLetterAsIncorrect(GameObject oSprite)
        {
            // Setting the blank colour also stops a running blink, so a wrong entry stays visibly
            // unfilled.
            SetSprColor(oSprite, verseBlankColor);
        }

        private void SetSprColor(GameObject letterObj,Color color)
        {
            // Kill(false) stops the stored tween without jumping it to its end, so the colour set
            // next stays in place.
            if (letterObj == null)
                return;
            var slicedSprite = letterObj.GetComponent<tk2dSlicedSprite>();
            if (slicedSprite.GetComponent<ItemAnim>().tweener != null)
            {
                slicedSprite.GetComponent<ItemAnim>().tweener.Kill(false);
            }
            slicedSprite.color = color;
        }

        /// <summary>
        /// Fades the color of the sprite.
        /// </summary>
        /// <param name="sprite">Sprite.</param>
        /// <param name="color">Color.</param>
        public void FadeColor(tk2dSlicedSprite sprite, Color color)
        {
            // The 0.3 s fade is not stored on ItemAnim, so a later SetSprColor cannot stop it.
            if (sprite.GetComponent<ItemAnim>().tweener != null)
            {
                sprite.GetComponent<ItemAnim>().tweener.Kill(false);
            }
            DOTween.To(() => sprite.color, x => sprite.color = x, color, 0.3f);
        }

        /// <summary>
        /// Blinks the color.
        /// </summary>
        /// <param name="sprite">Sprite.</param>
        /// <param name="color">Color.</param>
        public void BlinkColor(tk2dSlicedSprite sprite, Color color)
        {
            Tweener tweener;
            // 1000 yo-yo loops of 0.3 s keep the highlight blinking for about five minutes unless
            // it is killed earlier.
            tweener = DOTween.To(() => sprite.color, x => sprite.color = x, color, 0.3f).SetLoops(1000, LoopType.Yoyo);
            sprite.GetComponent<ItemAnim>().tweener = tweener;
        }

        #endregion

        #region Score functions

        /// <summary>
        /// Adds the score.
        /// </summary>
        /// <param name="itemScore">Item score.</param>
        /// <param name="isFlyShow">If set to <c>true</c> is fly show.</param>
        /// <param name="pos">Position.</param>
        public void AddScore(int itemScore, bool isFlyShow, Vector3 pos)
        {
            // Points go to the current task when there is one, and always to the global diamond
            // panel.
            if (taskScript != null)
            {
                taskScript.AddAdditionalPointsScore(itemScore);
            }

            DiamondScorePanel.Instance.AddAdditionalScore(itemScore);

            if (isFlyShow)
            {
                // Positive scores get a "+" prefix; for example 5 shows "+5", while 0 shows "0"
                // and negative values keep their minus sign.
                ScoreFly.Show(forFlyScoreTrf, ((itemScore > 0) ? "+" : "") + itemScore, pos, -1, Color.yellow);
            }
        }

        /// <summary>
        /// Creates the fly score object.
        /// </summary>
        /// <returns>The fly score object.</returns>
        private Transform CreateFlyScoreObj()
        {
            /* отдельный обьект для ScoreFly, чтобы нормально отрабатывала сортировка Z-index */
            var forFlyScoreObj = new GameObject("forFlyScoreObj");
            // The child is placed at z -1 with its own sorting Canvas, in front of the frame.
            forFlyScoreObj.transform.SetParent(transform);
            forFlyScoreObj.transform.localPosition = new Vector3(0, 0, -1);
            var canvas = forFlyScoreObj.AddComponent<Canvas>();
            canvas.overrideSorting = true;

            return forFlyScoreObj.transform;
        }

        #endregion

        /// <summary>
        /// Prepares the verses string.
        /// </summary>
        /// <returns>The verses string.</returns>
        /// <param name="text">Text.</param>
        /// <param name="taskMissingLetters">Task missing letters.</param>
        /// <param name="taskRemainingLetters">Task remaining letters.</param>
        /// <param name="isViewDefault">If set to <c>true</c> is view default.</param>
        /// <param name="missingLetters">Missing letters.</param>
        /// <param name="remainingLetters">Remaining letters.</param>
        /// <param name="missingWords">Missing words.</param>
        private static string PreprossesVerseStr(string text, string taskMissingLetters, string taskRemainingLetters, bool isViewDefault, out string missingLetters, out string remainingLetters, out List<MissingWord> missingWords)
        {
            // A null text becomes empty, so every output is always assigned.
            text = text == null ? string.Empty : text;
            missingWords = new List<MissingWord>();
            string verseStr, remaining, missing;
            remainingLetters = remaining = string.Empty;
            missingLetters = missing = string.Empty;
            verseStr = text;

            // chines space support
            if (Settings.Language == "zh")
            {
                // Under the "zh" language setting, regular spaces become hair spaces.
                verseStr = verseStr.Replace(TextUtils.spaceChar, TextUtils.spaceHair);
            }

            if (verseStr.Contains(TextUtils.quotationRightSinglePaw.ToString()))
            {
                // replace any quotation to apostrophe except end text letter
                char[] testCharr = verseStr.ToCharArray();
                // The first and last characters are never changed. A right single quote inside the
                // text that is followed by a non-space, non-punctuation character becomes an
                // apostrophe modifier letter.
                for (int ii = 1; ii < testCharr.Length - 1; ii++)
                {
                    if (testCharr[ii] == TextUtils.quotationRightSinglePaw && !TextUtils.IsSpaceMark(testCharr[ii + 1]) && !TextUtils.IsPunctuationMark(testCharr[ii + 1]))
                    {
                        testCharr[ii] = TextUtils.apostropheModLetter;
                    }
                }
                verseStr = new string(testCharr);
            }

            // hyphen
            verseStr = verseStr.Replace(TextUtils.hyphenSoft.ToString(), isViewDefault ? TextUtils.hyphen.ToString() + TextUtils.spaceNewLine.ToString() : string.Empty);
            // Angle brackets become angle quotation marks, and the soft hyphen above becomes a
            // hyphen plus a line break in the Default view or is removed otherwise.
            verseStr = verseStr.Replace('<', TextUtils.quotationLeftAngle);
            verseStr = verseStr.Replace('>', TextUtils.quotationRightAngle);

            verseStr = verseStr.ToUpperS();

            // set initial data
            if (!string.IsNullOrEmpty(taskMissingLetters))
            {
                // An explicit missing-letter list wins; otherwise the Default view makes every
                // distinct non-punctuation character missing, and other views start with none.
                missingLetters = taskMissingLetters.ToUpperS();
            }
            else if (isViewDefault)
            {
                missingLetters = TextUtils.RemoveDuplicateChars(TextUtils.RemovePunctuationMark(verseStr));
            }

            if (!string.IsNullOrEmpty(taskRemainingLetters))
            {
                remainingLetters = taskRemainingLetters.ToUpperS();
            }

            // parse missed words
            if (verseStr.IndexOf("(") >= 0)
            {
                // Check missingWords and generate missingLetters
                int charCount = 0; // number of (, ) in string
                // The last character is not examined, and each '(' must have a later ')', because
                // the word is cut up to that bracket.
                for (int i = 0; i < verseStr.Length - 1; i++) // without last punctuation mark
                {
                    var tChar = verseStr[i];

                    if (tChar == '(' || tChar == ')')
                    {
                        charCount++;
                    }
                        
                    // Example: "A (BC) D." has '(' at 2 and ')' at 5; charCount is 1, so the word
                    // is "BC", beginIdx is 3 − 1 = 2 and endIdx is 5 − 2 = 3, which are the
                    // positions of B and C in "A BC D.".
                    if (tChar == '(' && !TextUtils.IsPunctuationMark(verseStr[i + 1]))
                    {
                        MissingWord m = new MissingWord();
                        m.word = verseStr.Substring(i + 1, verseStr.IndexOf(')', i) - (i + 1));
                        m.beginIdx = i + 1 - charCount;
                        m.endIdx = verseStr.IndexOf(')', i) - (charCount + 1);
                        missingWords.Add(m);
                    }
                }

                // When words were found, they replace any missing-letter list with their distinct
                // characters, leaving out punctuation, spaces and apostrophes.
                if (missingWords.Count > 0)
                {
                    missingLetters = "";
                    foreach (MissingWord m in missingWords)
                    {
                        missingLetters += m.word;
                    }

                    // format
                    missingLetters = TextUtils.RemoveDuplicateChars(missingLetters);
                    missingLetters = TextUtils.RemovePunctuationMark(missingLetters);
                    missingLetters = TextUtils.RemoveSpaceMark(missingLetters);

                    string outString = "";
                    foreach (char c in missingLetters)
                    {
                        // remove apostrophe from missingLetters list on Coloring pictures game
                        if (!TextUtils.IsApostropheMark(c))
                        {
                            outString += c.ToString();
                        }
                    }
                    missingLetters = outString;
                }
            }

            return verseStr;
        }

        /// <summary>
        /// textPhCorrectHex becomes the fill of correct letters, textPhIncorrectHex the blank
        /// colour and bubbleColor the frame; clear values fall back to defaults where the code
        /// checks for them.
        /// </summary>
        public struct VColors
        {
            public Color textPhCorrectHex;
            public Color textPhIncorrectHex;
            public Color verseHighlightedColor;
            public Color verseTextColor;
            public Color verseHighlightedTextColor;
            public Color bubbleColor;
        }

        /// <summary>
        /// If set to <c>true</c> _pause
        /// Set pause in translating letters
        /// </summary>
        /// <param name="value">Value.</param>
        public void SetPause(bool value)
        {
            // While set, each pass of the AnimLettersToColor loop waits one extra frame, which
            // slows the flying letters without stopping them.
            _pause = value;
        }

        /// <summary>
        /// Main animation of translating letters
        /// </summary>
        /// <returns>The letters to color.</returns>
        public IEnumerator AnimLettersToColor()
        {
            // Runs after PreProcessingLetterObjects: it waits a frame and 0.05 s, sets up the
            // selection, starts the task callback, then flies each letter tagged for animation in
            // random order.
            yield return null;
            float moveDur = 0.6f;
            yield return new WaitForSeconds(0.05f);
            isAnimationRun = false;
            oLettersAnimated = new GameObject("LettersAnimated");
            oLettersAnimated.transform.parent = transform;
            var canvas = oLettersAnimated.AddComponent<Canvas>();
            canvas.overrideSorting = true;

            if (currentLetterIndex != -1)
            {
                selLtrObj = verseLettersObjs[currentLetterIndex];
                // An existing current letter is re-announced; otherwise the first enabled letter
                // still in the blank colour is selected and highlighted.
                if (selLtrObj.GetComponent<tk2dSlicedSprite>().color == verseBlankColor && OnMarkCurrentItem != null)
                {
                    OnMarkCurrentItem(true);
                }
                OnMarkId(verseLettersObjs[currentLetterIndex].GetComponent<ItemAnim>().idMark);
            }
            else
            {
                for (int i = 0; i < verseLettersObjs.Length; i++)
                {
                    var spriteLet = verseLettersObjs[i].GetComponent<tk2dSlicedSprite>();
                    if (spriteLet.enabled && spriteLet.color == verseBlankColor)
                    {
                        selLtrObj = verseLettersObjs[i];
                        SetLetterBgColor(selLtrObj);
                        currentLetterIndex = i;
                        break;
                    }
                }
            }
            if (OnCurrLetterIdx != null)
            {
                OnCurrLetterIdx(currentLetterIndex, id);
            }

            // Other letters
            yield return null;
            if (DoRunTask != null)
            {
                DoRunTask();
            }

            // Walking a shuffled index list makes the letters leave in random order, even though
            // the loop counts down.
            int[] shuffleIndex = new int[verseLettersObjs.Length];
            for (int index = 0; index < verseLettersObjs.Length; index++)
            {
                shuffleIndex[index] = index;
            }
            TaskUtils.ShuffleArray(shuffleIndex);

            for (int i = verseLettersObjs.Length - 1; i >= 0; i--)
            {
                int idx = shuffleIndex[i];
                ItemAnim letterItemAnim = verseLettersObjs[idx].GetComponent<ItemAnim>();

                if (_pause)
                {
                    yield return null;
                }

                // Only letters tagged "1" that are not punctuation, not marked and not dashes fly.
                if (letterItemAnim.tag2 == "1" && !letterItemAnim.isPunctuation && !letterItemAnim.isMarked && !TextUtils.IsDashMark(letterItemAnim.text[0]))
                {
                    if (isViewDefault)
                    {
                        SetCharacterVisible(verseLettersObjs[idx], false);
                    }
                    else if (OnSetCharacterVisible != null)
                    {
                        OnSetCharacterVisible(verseLettersObjs[idx], false, string.Empty, new Color());
                    }

                    // The flying copy starts 80 units toward the camera, fades to transparent and
                    // moves to the target found by GetVerseLettersPos over 0.6 s, then destroys
                    // itself.
                    var textFlyScript = UTextCreate.CreateUiTextGO(oLettersAnimated, "newCharFly", false);
                    textFlyScript.TextContainerSize = new Vector2(textFlyScript.fontSize, textFlyScript.fontSize);
                    textFlyScript.FontSize(verseFontSize); // default 11
                    textFlyScript.text = letterItemAnim.text;
                    textFlyScript.color = (verseHighlightedTextColor == Color.clear) ? ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Black] : verseHighlightedTextColor;
                    var pos = verseLettersObjs[idx].transform.position;
                    textFlyScript.transf.position = new Vector3(pos.x, pos.y, pos.z - 80f);
                    textFlyScript.DoColor(new Color(textFlyScript.color.r, textFlyScript.color.g, textFlyScript.color.b, 0), moveDur);
                    textFlyScript.transf.DOMove(letterItemAnim.targetPosition, moveDur).OnComplete(() => {
                        Destroy(textFlyScript.gameObj);
                    });

                    // The tiny wait still yields, so letters are launched across successive
                    // frames.
                    yield return new WaitForSeconds(0.001f);
                }
            }
        }

        /// <summary>
        /// Subscribes the do run task.
        /// </summary>
        /// <param name="callback">Callback.</param>
        public void SubscribeDoRunTask(System.Action callback)
        {
            // Each Subscribe method replaces any earlier callback instead of adding to it.
            DoRunTask = callback;
        }

        /// <summary>
        /// Subscribes the on mark current item.
        /// </summary>
        /// <param name="callback">Callback.</param>
        public void SubscribeOnMarkCurrentItem(System.Action<bool> callback)
        {
            OnMarkCurrentItem = callback;
        }

        /// <summary>
        /// Subscribes the on mark identifier.
        /// </summary>
        /// <param name="callback">Callback.</param>
        public void SubscribeOnMarkId(System.Action<int> callback)
        {
            OnMarkId = callback;
        }

        /// <summary>
        /// Subscribes the on curr letter index.
        /// </summary>
        /// <param name="callback">Callback.</param>
        public void SubscribeOnCurrLetterIdx(System.Action<int, int> callback)
        {
            OnCurrLetterIdx = callback;
        }

        /// <summary>
        /// Subscribes the on set character visible.
        /// </summary>
        /// <param name="callback">Callback.</param>
        public void SubscribeOnSetCharacterVisible(System.Action<GameObject, bool, string, Color> callback)
        {
            OnSetCharacterVisible = callback;
        }

        /// <summary>
        /// Method ##SetCharacterVisible## sets visibility for specific letter in verse
        /// </summary>
        /// <param name="lettersObj">Letters object.</param>
        /// <param name="value">If set to <c>true</c> value.</param>
        /// <param name="text">Text.</param>
        /// <param name="charColor">Char color.</param>
        public void SetCharacterVisible(GameObject lettersObj, bool value, string text = "", Color charColor = new Color())
        {
            lettersObj.GetComponentInChildren<ISunText>().Visible = value;
            // A default colour equals Color.clear, which leaves the text colour unchanged; text is
            // written only when the letter is made visible.
            if (charColor != new Color())
            {
                lettersObj.GetComponentInChildren<ISunText>().color = charColor;
            }

            if (value)
            {
                lettersObj.GetComponentInChildren<ISunText>().text = text;
            }
        }

        /// <summary>
        /// Marks the letter as correct.
        /// </summary>
        /// <param name="letterObj">Letter object.</param>
        /// <param name="color">Color.</param>
        /// <param name="isSetViewed">If set to <c>true</c> is set viewed.</param>
        protected void MarkLetterAsCorrect(GameObject letterObj, Color color, bool isSetViewed = true)
        {
            // The Default view marks the letter here; other views hand the request to the
            // subscriber, and the request is dropped if there is none.
            if (isViewDefault)
            {
                MarkLetterAsCorrectDef(letterObj, color, isSetViewed);
            }
            else if (OnMarkLetterAsCorrect != null)
            {
                OnMarkLetterAsCorrect(letterObj, color, isSetViewed);
            }
        }

        /// <summary>
        /// Marks the letter as correct def.
        /// </summary>
        /// <param name="letterObj">Letter object.</param>
        /// <param name="color">Color.</param>
        /// <param name="isSetViewed">If set to <c>true</c> is set viewed.</param>
        protected void MarkLetterAsCorrectDef(GameObject letterObj, Color color, bool isSetViewed = true)
        {
            // The fill is verseColor, or correctLetterColor when verseColor is clear, faded in
            // over 0.3 s.
            color = (verseColor == Color.clear) ? correctLetterColor : verseColor;
            FadeColor(letterObj.GetComponent<tk2dSlicedSprite>(), color);

            // The first correct mark on an opened task marks the task as viewed.
            if (isSetViewed && taskScript != null && taskScript.CurrStatus == Models.Results.TaskResult.Status.Opened)
            {
                taskScript.SetViewed();
            }

            // isMarked set to true makes GetNextLetterIdx, remLetter and CheckAllCorrect treat the
            // letter as done.
            letterObj.GetComponent<ItemAnim>().idMark = 1;
            letterObj.GetComponent<ItemAnim>().isMarked = true;

            if (verseHighlightedTextColor != Color.clear)
            {
                letterObj.GetComponentInChildren<ISunText>().color = verseTextColor;
            }
        }

        /// <summary>
        /// Subscribes the on mark letter as correct.
        /// </summary>
        /// <param name="callback">Callback.</param>
        public void SubscribeOnMarkLetterAsCorrect(System.Action<GameObject, Color, bool> callback)
        {
            OnMarkLetterAsCorrect = callback;
        }

        #region autoMarkWord

        private bool isAutoMarkWordInProgress()
        {
            return autoMarkWordCoroutine != null;
        }

        private void StartCoroutine_AutoMarkWord(int numLetter)
        {
            // Only one auto-fill runs at a time; it always starts at the letter before the current
            // selection.
            if (!isAutoMarkWordInProgress())
            {
                autoMarkWordCoroutine = StartCoroutine(AutoMarkWord(currentLetterIndex - 1));
            }
        }

        private void StopCoroutine_AutoMarkWord()
        {
            // The handle is cleared in every case, so a finished or stopped run never blocks the
            // next one.
            if (isAutoMarkWordInProgress())
            {
                StopCoroutine(autoMarkWordCoroutine);
            }

            autoMarkWordCoroutine = null;
        }
        
        /// <summary>
        /// Auto marking letters in term of a printed word until finding a punctuation or mistake mark letter
        /// </summary>
        /// <param name="numLetter">Num letter.</param>
        IEnumerator AutoMarkWord(int numLetter)
        {
            Debug.Log("!!! Start AutoMarkWord");

            // The 2 s delay gives a button press time to cancel the auto-fill before anything is
            // filled.
            yield return new WaitForSeconds(2f);

            for (int i = 0; i < verseLettersObjs.Length; i++)
            {
                if (currentLetterIndex == -1)
                {
                    break;
                }

                // Walks the letters after numLetter in array order. It stops once the verse is
                // finished, when currentLetterIndex turns -1, or at the first punctuation letter,
                // which ends the word.
                if (i <= numLetter) continue;

                var item = verseLettersObjs[i].GetComponent<ItemAnim>();
                var cLetter = item.text[0];
                if (item.isPunctuation)
                {
                    break;
                }

                // Each letter waits 0.6 s, then gets the effect callback, becomes the selection
                // and is filled with its own character, so each entry is counted as correct.
                yield return new WaitForSeconds(0.6f);

                if (OnSetLetterEffect != null)
                {
                    OnSetLetterEffect(cLetter);
                }

                selLtrObj = verseLettersObjs[i];
                currentLetterIndex = selLtrObj.GetComponent<ItemAnim>().itemId;
                
                if (currentLetterIndex > -1)
                {
                    SetSprColor(verseLettersObjs[currentLetterIndex], verseBlankColor);
                }
                
                setLetter(cLetter.ToString());
            }

            // Reached only when the walk completes; StopCoroutine_AutoMarkWord clears the handle
            // when a run is cancelled.
            autoMarkWordCoroutine = null;
        }

        /// <summary>
        /// Subscribes the on set letter effect.
        /// </summary>
        /// <param name="callback">Callback.</param>
        public void SubscribeOnSetLetterEffect(System.Action<char> callback)
        {
            OnSetLetterEffect = callback;
        }
        #endregion

        #region letters marking

        /// <summary>
        /// Subscribes the on set letter.
        /// </summary>
        /// <param name="callback">Callback.</param>
        public void SubscribeOnSetLetter(System.Action<bool> callback)
        {
            OnSetLetterSuccess = callback;
        }
        
        /// <summary>
        /// Sets the input letter into the selected letter object
        /// </summary>
        /// <param name="inputLetter">Input letter.</param>
        private bool setLetter(string inputLetter)
        {
            // The input matches when its first character equals the letter's first character,
            // using the case the letters were built in.
            var ch = inputLetter[0];
            var itemAnim = selLtrObj.GetComponent<ItemAnim>();
            var charAnim = itemAnim == null ? '\0' : itemAnim.text[0];
            var isLetterCorrect = (ch == charAnim);

            if (OnSetLetterSuccess != null)
            {
                OnSetLetterSuccess(isLetterCorrect);
            }
            // A correct letter gets a random xylophone note and the correct fill; a wrong one gets
            // the failure sound and stays unmarked, so the search can come back to it.
            if (isLetterCorrect)
            {
                CyvibexController.soundControl.PlayRandomAudio(CyvibexController.soundControl.notes, "xylophone_");
                MarkLetterAsCorrect(selLtrObj, Color.clear);
            }
            else
            {
                CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.failureClip);
                MarkLetterAsIncorrect(selLtrObj);
            }
            // The typed character is shown in the text colour whether right or wrong, and chosen
            // makes CreateResultStr save it.
            SetCharacterVisible(selLtrObj, true, inputLetter, verseTextColor);
            selLtrObj.GetComponent<MKVLetterScript>().chosen = true;

            // set success metrics
            bool isFoundFullWord = false;
            // A word start is detected when the letter before the current one is punctuation, the
            // entry is correct and the next selected letter is not punctuation.
            bool prevLetterIsPunctuation = false;

            if (currentLetterIndex > 0)
            {
                prevLetterIsPunctuation = verseLettersObjs[currentLetterIndex - 1].GetComponent<ItemAnim>().isPunctuation;
            }

            // Moving the selection forward wraps around, so earlier blanks or wrong letters are
            // revisited.
            var nextLetterItemAnim = SelectNextLetter(currentLetterIndex);

            if (nextLetterItemAnim != null)
            {
                if (!nextLetterItemAnim.isPunctuation && prevLetterIsPunctuation && isLetterCorrect)
                {
                    isFoundFullWord = true;
                }

                CheckAllCorrect(false);
            }
            else
            {
                // With no letter left, the selection is cleared and the view scrolls to the last
                // letter.
                CheckAllCorrect(false);
                currentLetterIndex = -1;
                selLtrObj = null;
                var lastLettersObj = verseLettersObjs[verseLettersObjs.Length - 1];
                ScrollToLetterVerse(lastLettersObj);
            }

            return isFoundFullWord;
        }

        /// <summary>
        /// Selects the next unmarked letter.
        /// </summary>
        /// <returns>The next letter.</returns>
        /// <param name="currLetIndex">Curr let index.</param>
        public ItemAnim SelectNextLetter(int currLetIndex = -1)
        {
            // Highlights and scrolls to the next open letter and makes it current; the previous
            // letter keeps whatever colour it was given.
            int idx = GetNextLetterIdx(currLetIndex);
            if (idx > -1)
            {
                GameObject verLetter = verseLettersObjs[idx];
                ItemAnim verItemAnim = verLetter.GetComponent<ItemAnim>();
                var verItemTxt = verItemAnim.text[0];

                SetLetterBgColor(verLetter);

                ScrollToLetterVerse(verLetter);

                currentLetterIndex = idx;
                selLtrObj = verLetter;
                return verItemAnim;
            }
            return null;
        }

        /// <summary>
        /// Checks if all is coorect
        /// </summary>
        /// <returns><c>true</c>, if all correct was checked, <c>false</c> otherwise.</returns>
        /// <param name="isLoad">If set to <c>true</c> is load.</param>
        private bool CheckAllCorrect(bool isLoad = false)
        {
            // When loading, rendered letters whose saved character matches are marked, so restored
            // progress counts toward completion.
            if (isLoad)
            {
                int cTextLetter = 0;
                if (resultChars != null && resultChars.Length > 0)
                {
                    for (int i = 0; i < verseLettersObjs.Length; i++)
                    {
                        var curLetObj = verseLettersObjs[i];
                        if (curLetObj.GetComponent<MeshRenderer>().enabled && cTextLetter < resultChars.Length)
                        {
                            if (resultChars[cTextLetter] != '_' && resultChars[cTextLetter] == curLetObj.GetComponent<ItemAnim>().text[0])
                            {
                                curLetObj.GetComponent<ItemAnim>().isMarked = true;
                            }
                            cTextLetter++;
                        }
                    }
                }
            }

            // Done means no markable letter is left unmarked, whether searching from the start or
            // after wrapping.
            var isDoneCorrect = GetNextLetterIdx(0) == -1;
            // kol counts rendered letters that are still unmarked, including those whose idMark is
            // -1.
            var kol = 0;
            for (int i = 0; i < verseLettersObjs.Length; i++)
            {
                ItemAnim curItemAmin = verseLettersObjs[i].GetComponent<ItemAnim>();
                if (verseLettersObjs[i].GetComponent<MeshRenderer>().enabled && !curItemAmin.isMarked)
                {
                    kol++;
                }
            }

            isAllCorrectDef = isDoneCorrect;
            if (OnCheckAllCorrect != null)
            {
                OnCheckAllCorrect(isDoneCorrect, isLoad, kol);
            }
            return isDoneCorrect;
        }

        /// <summary>
        /// Subscribes the on check all correct.
        /// </summary>
        /// <param name="callback">Callback.</param>
        public void SubscribeOnCheckAllCorrect(System.Action<bool, bool, int> callback)
        {
            OnCheckAllCorrect = callback;
        }

        /// <summary>
        /// Reset by one letter
        /// </summary>
        private void remLetter()
        {
            // Backspace moves to the nearest earlier open letter, wrapping to the end, and clears
            // its text and chosen flag. Marked correct letters are skipped, so they are never
            // erased.
            if (currentLetterIndex > -1)
            {
                
                if (selLtrObj != null)
                {
                    var nextIdx = GetNextLetterIdx(currentLetterIndex, -1);
                    if (nextIdx > -1)
                    {
                        // The letter being left goes back to the blank colour before the selection
                        // moves.
                        SetSprColor(verseLettersObjs[currentLetterIndex], verseBlankColor);
                        currentLetterIndex = nextIdx;
                        selLtrObj = verseLettersObjs[currentLetterIndex];
                        selLtrObj.GetComponent<MKVLetterScript>().chosen = false;
                        selLtrObj.GetComponentInChildren<ISunText>().text = string.Empty;
                        selLtrObj.GetComponentInChildren<ISunText>().ForceMeshUpdate();
                        selLtrObj.GetComponent<ItemAnim>().isMarked = false;
                        SetLetterBgColor(selLtrObj);
                        ScrollToLetterVerse(selLtrObj);
                    }
                }
            }
        }
        #endregion

        #endregion
    }
}
