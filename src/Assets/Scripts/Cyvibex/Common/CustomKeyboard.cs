/*
 * Builds an on-screen letter keyboard under a parent transform, lays out its key buttons and a
 * backspace button, and turns taps on keys into animated letter swaps plus callbacks. The static
 * factories create the GameObject and call one of two builders: one fills a grid from a verse's
 * letters (random or in order), the other follows a row layout with newlines. Both builders set
 * the shared fields (button array, column count, backspace width, rest scale) that SetBackSpcBtn,
 * the swap animations and UpdateThis read later. Callers must poll UpdateThis every frame with the
 * pointer position, after registering handlers through SupscribeOnInputEvents.
 */
using UnityEngine;
using System.Collections.Generic;
using Cyvibex.Utils;
using Cyvibex.TaskScripts.Common;
using DG.Tweening;
using System;
using Cyvibex.Handlers;

namespace Cyvibex.Common
{
    public class CustomKeyboard : CyvibexController
    {
        #region public

        public enum KeybType { None, ColoredCircle, WoodenSquare }
        public enum BackSpcPos { Default, InEnd, Separate }

        /// <summary>
        /// Creates the keyboard GameObject, parents it under parentTrf (or under oObjects when
        /// parentTrf is null), centres it locally and builds the grid keyboard; the layout depends
        /// on that parent, so it is set before the build.
        /// </summary>
        public static CustomKeyboard CreateInstance(
            Transform parentTrf,
            KeybType keybType,
            string verseString,
            bool isNewLetterRandom,
            Vector2 boxColliderSize = default,
            BackSpcPos backSpcPos = BackSpcPos.Default,
            bool isFitExactly = false,
            Vector2 btnsPadding = default,
            int colorSprIdx = -1,
            bool topAlignment = false)
        {
            var oNew                 = new GameObject("CustomKeyboard");

            CustomKeyboard cusKeyb = oNew.AddComponent<CustomKeyboard>();
            cusKeyb.transform.SetParent(parentTrf == null ? oObjects.transform : parentTrf);
            cusKeyb.transform.localPosition = Vector3.zero;
            cusKeyb.CreateButtonsObjs(verseString, isNewLetterRandom, keybType, boxColliderSize, backSpcPos, isFitExactly, btnsPadding, colorSprIdx, topAlignment);
            return cusKeyb;
        }
        /// <summary>
        /// Same as CreateInstance but builds the row-based layout, where rows come from newlines,
        /// and buttons are never randomly re-lettered.
        /// </summary>
        public static CustomKeyboard CreateInstanceWithNewLine(
            Transform parentTrf,
            KeybType keybType,
            string verseString,
            Vector2 boxColliderSize = default,
            BackSpcPos backSpcPos = BackSpcPos.Default,
            bool isFitExactly = false,
            Vector2 btnsSpacing = default,
            Vector2 btnsPadding = default,
            int colorSprIdx = -1)
        {
            var oNew                 = new GameObject("CustomKeyboard");

            CustomKeyboard cusKeyb = oNew.AddComponent<CustomKeyboard>();
            cusKeyb.transform.SetParent(parentTrf == null ? oObjects.transform : parentTrf);
            cusKeyb.transform.localPosition = Vector3.zero;
            cusKeyb.CreateQwertyButtonsObjs(verseString, keybType, boxColliderSize, backSpcPos, isFitExactly, btnsSpacing, btnsPadding, colorSprIdx);
            return cusKeyb;
        }
        /// <summary>
        /// get gameObject array with letters flow in Keyboard
        /// </summary>
        public GameObject[] GetButtonsObjs()
        {
            return coloredLettersObjs;
        }
        /// <summary>
        /// When true, a released key shuffles the letters of its whole row and column instead of
        /// changing only itself.
        /// </summary>
        public bool UpdateRowColumn { set { updateRowColumn = value; } }

        /// <summary>
        /// Area size taken from the collider before any wide-screen narrowing.
        /// </summary>
        public Vector2 Size { get { return _size; } }

        #endregion

        #region private
        /// <summary>
        /// True for ColoredCircle keys; each letter swap then also recolours the key.
        /// </summary>
        bool isKeyColorIndexing;
        /// <summary>
        /// -1 means each recolour picks a random colour from 0 to 7; any other value is used as a
        /// fixed colour.
        /// </summary>
        private int colorIdx = -1;

        private BoxCollider bc;

        ///<summary>little hack for managing keys with bubble running color</summary>
        private bool updateRowColumn;

        /// <summary>
        /// Buttons are named with this text, and UpdateThis only reacts to raycast hits whose
        /// collider name contains it.
        /// </summary>
        private string keyNameForCollider = "KeyBtn";
        private BackSpcPos backSpcPos;

        // defauble area size for alphabet array creation
        private Vector2 _size;   // return the size of keybord in gamespace units

        private bool isNewLetterRandom = true;

        private float lettersRealHeight;
        private int letterColumCount;
        /// <summary>
        /// Number of grid cells (1 or 2) the backspace button covers.
        /// </summary>
        private int backspaceLetterCount;
        /// <summary>
        /// Pool of letters that random replacements are drawn from.
        /// </summary>
        private string strABC = "";

        private int clickIdxLast = -1;
        private GameObject oButtonBackSp;

        private GameObject[] coloredLettersObjs;

        private float animDuration = 0.6f;
        private float scaleOnPress = 1.35f;
        /// <summary>
        /// Rest scale of a key, read from the first button after layout; every press and swap
        /// animation returns to it.
        /// </summary>
        private float scaleColoredButton;

        private GameObject prefButtonBackSp;
        /// <summary>
        /// Key held between pointer down and pointer up; null when no key is pressed.
        /// </summary>
        private GameObject selColorObj;

        private bool _enabled = true;

        /// <summary>
        /// True while a swap animation runs; presses and releases on keys are ignored until it is
        /// cleared.
        /// </summary>
        private bool isHitW;

        private RaycastHit hit;

        private Action OnMouseDown = null;
        private Action OnMouseUpBackSpBtn = null;
        private Action<string, int> OnMouseUpOnColoredBtn = null;

        public void CreateQwertyButtonsObjs(string keysString, KeybType keybType, Vector2 boxColliderSize, BackSpcPos backSpcPos, bool isFitExactly,
            Vector2 btnsSpacing, Vector2 btnPaddings, int colorIdx)
        {
            isNewLetterRandom = false;
            this.backSpcPos = backSpcPos;
            this.colorIdx = colorIdx;

            if (transform.parent == null)
            {
                Dbg.LogWarning("SetColoredButtonArea   parentArea = null!!");
                return;
            }
            if (gameObject == null)
            {
                Dbg.LogWarning("SetColoredButtonArea   gameObject = null!!");
                return;
            }

            // Sets up the zoom popup under the parent before any key can be pressed.
            LetterZoom.CreateGObj(transform.parent);

            // A non-zero boxColliderSize gives the keyboard its own collider, which then defines
            // the layout area.
            if (boxColliderSize != Vector2.zero)
            {
                bc = gameObject.AddComponent<BoxCollider>();
                bc.size = boxColliderSize;
            }

            // Gives the keyboard its own Canvas with sorting override, so its draw order is set
            // apart from parent canvases.
            Canvas cnvss = gameObject.AddComponent<Canvas>();
            cnvss.overrideSorting = true;

            Vector2 areaSize = Vector2.zero;
            if (bc == null)
            {
                // Without its own collider, the area comes from the parent's BoxCollider, or from
                // its BoxCollider2D when no 3D collider is present.
                BoxCollider bcPrt = transform.parent.GetComponent<BoxCollider>();
                BoxCollider2D bc2DPrt = transform.parent.GetComponent<BoxCollider2D>();

                areaSize = bcPrt == null && bc2DPrt != null ? bc2DPrt.size : (Vector2)bcPrt.size;

            }
            else
            {
                areaSize = bc.size;
            }
            _size = areaSize;

            // On wider aspects, unless an exact fit is asked for, the usable width is cut to 90%;
            // _size keeps the full width.
            if (safeAspect > 0.55 && !isFitExactly)
            {
                areaSize = new Vector2(0.9f * areaSize.x, areaSize.y);
            }

            // Vector2.zero counts as "not given", so zero padding or spacing is replaced by 3% and
            // 1% of the screen size.
            btnPaddings = btnPaddings == default(Vector2) ? new Vector2(ScreenWidth * 0.03f, ScreenHeight * 0.03f) : btnPaddings;
            btnsSpacing = btnsSpacing == default(Vector2) ? new Vector2(ScreenWidth * 0.01f, ScreenHeight * 0.01f) : btnsSpacing;

            GameObject prefLetter3D = null;
            if (keybType == KeybType.WoodenSquare)
                prefLetter3D = TaskUtils.CreateCustomLetterPrefab("WoodenCube128").gameObject;
            else
                prefLetter3D = Instantiate((GameObject)Resources.Load("Prefabs/Tasks/Common/prefLetter3"));

            Vector2 coloredLetterSize = prefLetter3D.GetComponent<tk2dSlicedSprite>().dimensions;
            isKeyColorIndexing = keybType == KeybType.ColoredCircle;

            // A language layout, when present, is used as the base and any keysString letters
            // missing from it are added at the end.
            string verseFlowingLetters = TextUtils.GetKeboardLetters();
            if (string.IsNullOrEmpty(verseFlowingLetters))
            {
                verseFlowingLetters = keysString;
                // Without a layout, keys are split into three rows. Example with 26 keys: nCapsPos
                // is 8, giving 8 letters plus the backspace marker, then 9 letters, then 9
                // letters.
                int nCapsPos = (int)(verseFlowingLetters.Length / 3f);
                verseFlowingLetters = verseFlowingLetters.Insert(nCapsPos, "\u0008");
                verseFlowingLetters = verseFlowingLetters.Insert(nCapsPos + 1, "\n");
                verseFlowingLetters = verseFlowingLetters.Insert(nCapsPos * 2 + 3, "\n");

            }
            else
            {
                for (int i = 0; i < keysString.Length; i++)
                {
                    string letter = keysString[i].ToString();
                    if (!verseFlowingLetters.Contains(letter))
                    {
                        verseFlowingLetters += letter;
                    }
                }
            }

            int iLet = verseFlowingLetters.Length;
            var linkerActiveIndex = -1;
            if (iLet == 0)
            {
                Dbg.LogWarning("CustomKeyboard: qwertyKey = null ,  need set letters in TextUtils.GetKeboardLetters! for lg = " + Settings.Language);
                return;
            }

            var list = new List<GameObject>();
            List<int> rows = new List<int>();
            int i1 = 0;

            // Makes one button per non-newline character; the first one reuses the prefab instance
            // itself rather than a clone. For each newline, the index of the last button in the
            // row just ended is stored in rows.
            for (int i = 0; i < iLet; i++)
            {
                if (verseFlowingLetters[i] != '\n')
                {
                    list.Add(i == 0 ? prefLetter3D : Instantiate(prefLetter3D));
                    i1++;
                    continue;
                }
                rows.Add(i1 - 1);
            }
            // With newlines removed, character i lines up with button i.
            verseFlowingLetters = verseFlowingLetters.Replace("\n", string.Empty);
            iLet = list.Count;

            Vector2[] collSize = new Vector2[iLet];
            bool[] rowEnd = new bool[iLet];

            for (int i = 0; i < iLet; i++)
            {
                string symb = verseFlowingLetters[i].ToString();
                // Marks row ends for SetObjsInArea; the last row has no trailing newline, so it is
                // not marked.
                rowEnd[i] = rows.Contains(i);
                // Buttons that already carry an ISunText get no label, size or ItemAnim here, and
                // their collSize stays zero.
                if (list[i].GetComponentInChildren<ISunText>() == null)
                {
                    ISunText  oLetter3D = UTextCreate.CreateUiTextGO(list[i], "letterMesh", true);
                    oLetter3D.color = ColorUtils.HexToColor("#853900FF");
                    oLetter3D.SetShadow(new Color(0, 0, 0, 0.5f), Vector2.zero);
                    bool letterFit = keysString.Contains(symb); // fitted only key letters in buttons objecs

                    // Layout characters that are not keys are hidden and lose their collider.
                    // Fillers shrink to 20% width so they act as narrow gaps, while the backspace
                    // marker keeps full size and records its index.
                    if (letterFit)
                        collSize[i] = coloredLetterSize;
                    else
                    {
                        if (symb != "\u0008")
                        {
                            collSize[i] = new Vector2(coloredLetterSize.x * 0.2f, coloredLetterSize.y * 0.4f);
                            BoxCollider findCol = list[i].GetComponentInChildren<BoxCollider>();
                            findCol.size = (Vector2)findCol.size * new Vector2(0.2f, 1f);
                            list[i].GetComponent<tk2dSlicedSprite>().dimensions *= new Vector2(0.2f, 1f);
                        }
                        else
                        {
                            collSize[i] = coloredLetterSize;
                            linkerActiveIndex = i;
                        }

                        list[i].GetComponentInChildren<MeshRenderer>().enabled = false;
                        list[i].GetComponentInChildren<BoxCollider>().enabled = false;

                    }

                    oLetter3D.TextContainerSize = collSize[i];

                    oLetter3D.transf.localPosition = new Vector3(0, 0, -padding * 0.5f);
                    // Keys get the larger font arguments; hidden filler labels get the smaller
                    // ones.
                    oLetter3D.FontSize(letterFit ? 70 : 40, letterFit ? 30 : 10);
                    oLetter3D.text = symb;
                    var itemAnimCmp = list[i].AddComponent<ItemAnim>();
                    itemAnimCmp.text = symb;
                }
            }

            coloredLettersObjs = list.ToArray();
            TaskUtils.SetObjsInArea(coloredLettersObjs, keyNameForCollider, collSize, gameObject,
                btnsSpacing, btnPaddings, TaskUtils.Anchor.MiddleCenter, rowEnd, colorIdx);

            // Layout sets the buttons' scale, so the rest scale is read only after SetObjsInArea.
            scaleColoredButton = coloredLettersObjs[0].transform.localScale.x;

            // The backspace button is placed at the hidden marker's local position when the layout
            // has one.
            SetBackSpcBtn(gameObject,  coloredLetterSize, btnsSpacing, linkerActiveIndex > -1 ? coloredLettersObjs[linkerActiveIndex].transform.localPosition : default);
        }

        /// <summary>
        /// Builds keys as a grid in localArea. In random mode, the verse's unique letters are
        /// repeated and shuffled to fill the grid; otherwise the verse is laid out as is.
        /// FormatString* sets letterColumCount and backspaceLetterCount, which the grid creation
        /// and backspace placement then use.
        /// </summary>
        public void CreateButtonsObjs(string verseString, bool isNewLetterRandom, KeybType keybType, Vector2 boxColliderSize, BackSpcPos backSpcPos, bool isFitExactly, Vector2 iconPaddings, int colorIdx, bool topAlignment = false)
        {
            this.isNewLetterRandom = isNewLetterRandom;
            this.backSpcPos = backSpcPos;
            this.colorIdx = colorIdx;

            if (transform.parent == null)
            {
                Dbg.LogWarning("SetColoredButtonArea   parentArea = null!!");
                return;
            }
            if (gameObject == null)
            {
                Dbg.LogWarning("SetColoredButtonArea   gameObject = null!!");
                return;
            }

            LetterZoom.CreateGObj(transform.parent);

            if (boxColliderSize != Vector2.zero)
            {
                bc = gameObject.AddComponent<BoxCollider>();
                bc.size = boxColliderSize;
            }

            Canvas cnvss = gameObject.AddComponent<Canvas>();
            cnvss.overrideSorting = true;

            Vector2 areaSize = Vector2.zero;
            if (bc == null)
            {
                BoxCollider bcPrt = transform.parent.GetComponent<BoxCollider>();
                BoxCollider2D bc2DPrt = transform.parent.GetComponent<BoxCollider2D>();

                areaSize = bcPrt == null && bc2DPrt != null ? bc2DPrt.size : (Vector2)bcPrt.size;

            }
            else
            {
                areaSize = bc.size;
            }
            _size = areaSize;

            if (safeAspect > 0.55 && !isFitExactly)
            {
                areaSize = new Vector2(0.9f * areaSize.x, areaSize.y);
            }
            Rect localArea = new Rect(0, 0, areaSize.x, areaSize.y);

            iconPaddings = iconPaddings == default(Vector2) ? new Vector2(ScreenWidth * 0.03f, ScreenHeight * 0.03f) : iconPaddings;

            GameObject prefLetter3D = null;
            if (keybType == KeybType.WoodenSquare)
                prefLetter3D = TaskUtils.CreateCustomLetterPrefab("WoodenCube128").gameObject;
            else
                prefLetter3D = Instantiate((GameObject)Resources.Load("Prefabs/Tasks/Common/prefLetter3"));

            Vector2 coloredLetterSize = prefLetter3D.GetComponent<tk2dSlicedSprite>().dimensions;

            // Random mode leaves blank cells at the end of the first row for backspace; simple
            // mode uses the verse unchanged.
            char[] gridSymbols = isNewLetterRandom ? FormatStringforColoredLetters(verseString, areaSize,
                iconPaddings, coloredLetterSize, isFitExactly).ToCharArray() : FormatStringSimple(verseString, areaSize,
                iconPaddings, coloredLetterSize).ToCharArray();

            isKeyColorIndexing = keybType == KeybType.ColoredCircle;
            coloredLettersObjs = TaskUtils.CreateLettersToArea(prefLetter3D, keyNameForCollider, gameObject, localArea,
                gridSymbols, isNewLetterRandom, letterColumCount, iconPaddings, -4f, isKeyColorIndexing, false, colorIdx: colorIdx, topAlignment: topAlignment);

            scaleColoredButton = coloredLettersObjs[0].transform.localScale.x;
            // Height of the block: vertical distance from the first to the last button, plus one
            // scaled button height, plus padding above and below. Example: y 200 to -100, button
            // 80, padding 10 at scale 1 gives 300 + 80 + 20 = 400.
            var buttonSize = coloredLettersObjs[0].GetComponent<tk2dSlicedSprite>().dimensions.y * coloredLettersObjs[0].transform.localScale.y;
            lettersRealHeight = coloredLettersObjs[0].transform.localPosition.y - coloredLettersObjs[coloredLettersObjs.Length - 1].transform.localPosition.y + buttonSize +  iconPaddings.y * scaleColoredButton * 2;
            // The prefab is only a template here, so it is destroyed once the buttons are created.
            Destroy(prefLetter3D);
            SetBackSpcBtn(gameObject, coloredLetterSize, iconPaddings);
        }

        public float RealHeight { get => lettersRealHeight; }

        /// <summary>
        /// Loads and places the backspace button. When customLocPos is given, it sits there at one
        /// key's size. Otherwise it starts on the first-row cell at letterColumCount -
        /// backspaceLetterCount, the blank slot left by the grid string.
        /// </summary>
        private void SetBackSpcBtn(GameObject parentArea, Vector2 coloredLetterSize, Vector2 iconPaddings, Vector3 customLocPos = default)
        {
            prefButtonBackSp = (GameObject)Resources.Load("Prefabs/Tasks/Common/itemButton");
            oButtonBackSp = Instantiate(prefButtonBackSp, Vector3.zero, Quaternion.identity);

            Vector3 backBtnPosition = coloredLettersObjs[letterColumCount - backspaceLetterCount].transform.position;
            string backBtnType = "backspace_round";
            float sizeCorrection = 0;
            // A two-cell backspace is centred between its two cells and widened by the gap between
            // them. Example: cells 100 wide at scale 1 with centres 110 apart move x by 55, leave
            // sizeCorrection 10, and give a width of 2 × 100 + 10 = 210.
            if (backspaceLetterCount == 2)
            {
                sizeCorrection = Mathf.Abs(coloredLettersObjs[letterColumCount - backspaceLetterCount].transform.position.x - coloredLettersObjs[letterColumCount - (backspaceLetterCount - 1)].transform.position.x);
                backBtnPosition.x += sizeCorrection * 0.5f;
                sizeCorrection -= coloredLetterSize.x * coloredLettersObjs[0].transform.localScale.x;
                backBtnType = "backspace_button";
            }

            Vector2 backBtnSize = coloredLetterSize;
            tk2dSlicedSprite oSliceSpriteBackBtn = oButtonBackSp.GetComponent<tk2dSlicedSprite>();

            oSliceSpriteBackBtn.SetSprite(backBtnType);

            if (customLocPos != default)
            {
                oButtonBackSp.transform.SetParent(parentArea.transform);
                oButtonBackSp.transform.localPosition = customLocPos;
                oSliceSpriteBackBtn.dimensions = backBtnSize * coloredLettersObjs[0].transform.localScale.y;
            }
            else
            {
                // InEnd, used only when letters are not random, hides the last key and takes its
                // place.
                if (backSpcPos == BackSpcPos.InEnd && !isNewLetterRandom)
                {
                    coloredLettersObjs[coloredLettersObjs.Length - 1].SetActive(false);
                    backBtnPosition = coloredLettersObjs[coloredLettersObjs.Length - 1].transform.position;
                }
                else if (backSpcPos == BackSpcPos.Separate)
                {
                    backBtnPosition = coloredLettersObjs[coloredLettersObjs.Length - 1].transform.position;
                    // Separate puts backspace one row below the last key. The row pitch is the y
                    // distance between key 0 and key letterColumCount + 1 (a second-row key) or,
                    // with too few keys, a scaled key height plus padding.
                    float backPosOffsetY = (letterColumCount + 1 < coloredLettersObjs.Length) ? Mathf.Abs(coloredLettersObjs[0].transform.position.y - coloredLettersObjs[letterColumCount + 1].transform.position.y) :
                        backBtnSize.y * coloredLettersObjs[0].transform.localScale.y + padding;
                    backBtnPosition.y -= backPosOffsetY;
                }
                backBtnPosition.y -= backBtnSize.y * coloredLettersObjs[0].transform.localScale.y * 0.005f; // Backspace need to be +0.5% lower position.
                oButtonBackSp.transform.position = backBtnPosition;
                oButtonBackSp.transform.SetParent(parentArea.transform);
                // Width spans backspaceLetterCount scaled cells plus any inter-cell gap; height is
                // one scaled key.
                oSliceSpriteBackBtn.dimensions = new Vector2(backBtnSize.x * coloredLettersObjs[0].transform.localScale.x * backspaceLetterCount + sizeCorrection, backBtnSize.y * coloredLettersObjs[0].transform.localScale.y);
            }
        }

        /// <summary>
        /// Builds the random-mode grid string. It takes the verse's unique letters (alphabetised
        /// for an exact fit), repeats them to fill every cell except the backspace ones, shuffles
        /// them unless an exact fit is asked for, and inserts blanks where backspace will sit.
        /// Column count and backspace width are saved in fields for later layout.
        /// </summary>
        private string FormatStringforColoredLetters(string taskVerse, Vector2 areaSize, Vector2 iconPaddings, Vector2 coloredLetterSize, bool isFitExactly = false)
        {
            string strWANotDuplicate = TextUtils.GetNotDuplicateLetters(taskVerse);
            strWANotDuplicate = isFitExactly ? TextUtils.Alphabetize(strWANotDuplicate) : strWANotDuplicate;

            strABC = strWANotDuplicate;

            backspaceLetterCount = strABC.Length <= 12 ? 1 : 2; // for 24 buttons, that wouldn't work
            // Short alphabets (under 13) get at least 15 cells unless an exact fit is asked for;
            // otherwise there is one cell per letter plus the backspace cells.
            int n = strABC.Length < 13 && !isFitExactly ? 15 : strABC.Length + backspaceLetterCount;

            Vector2 cellSize = isFitExactly ? TaskUtils.GetOptimalColRowCount(areaSize,
                    new Vector2(padding, padding), n, false, true) : TaskUtils.GetSimpleOptColRowCount(areaSize, n);
            letterColumCount = (int)cellSize.x;
            var letterRowCount = (int)cellSize.y;

            // Cell count is rounded to the full columns × rows grid returned.
            n = letterColumCount * letterRowCount;

            letterRowCount = n / letterColumCount;

            // Example: 10 unique letters with an assumed 5×3 grid give n 15 and 14 letter cells.
            // Two copies (20 letters) are cut to 14, shuffled, then split after 4 with one blank,
            // for 15 characters.
            string gridString = strABC;
            int strABCCurLen = n - backspaceLetterCount;

            int loopVal = Mathf.CeilToInt(strABCCurLen / strABC.Length);

            for (int i = 0; i < loopVal; i++)
                gridString += strABC;

            if (gridString.Length < strABCCurLen)
                gridString += strABC;

            string rndGridString = "";
            try
            {
                gridString = gridString.Substring(0, strABCCurLen);

                rndGridString = isFitExactly ? gridString : TaskUtils.RandomString(gridString);

                int val = letterColumCount - backspaceLetterCount;
                gridString = rndGridString.Substring(0, val) + new string(' ', backspaceLetterCount) + rndGridString.Substring(val);
            }
            catch (Exception e)
            {
                Dbg.LogWarning("CustomKeyboard.FormatStringforColoredLetters exception:" + e.Message +
                    "\n rndGridString = " + rndGridString + " gridString = " + gridString
                    + " strABC = " + strABC + " backspaceLetterCount = " + backspaceLetterCount
                    + " letterCountInGrid = " + n + " letterColumCount = " + letterColumCount);
                // On any failure, the grid falls back to n copies of 'A' so layout can still
                // proceed.
                gridString = new string('A', n);
            }

            return gridString;
        }

        /// <summary>
        /// Takes the verse as is for a non-random layout; it only sets the column count from the
        /// optimal grid and a one-cell backspace.
        /// </summary>
        private string FormatStringSimple(string taskVerse, Vector2 areaSize, Vector2 iconPaddings, Vector2 coloredLetterSize)
        {
            strABC = taskVerse;

            int n = strABC.Length;

            Vector2 cellSize = TaskUtils.GetOptimalColRowCount(areaSize,
                    new Vector2(padding, padding), n, false, true);

            letterColumCount = (int)cellSize.x;
            var letterRowCount = (int)cellSize.y;
            n = letterColumCount * letterRowCount;

            letterRowCount = n / letterColumCount;

            backspaceLetterCount = 1;

            return taskVerse;
        }
        #endregion

        /// <summary>
        /// Clears the animation lock so keys react again without waiting for the swap to finish.
        /// </summary>
        public void InterruptHelper()
        {
            isHitW = false;
        }
        /// <summary>
        /// Triggers a swap on the first key whose shown letter starts with cLetter; later matches
        /// are not touched.
        /// </summary>
        public void BurstLetterColor(char cLetter)
        {
            for (int i = 0; i < coloredLettersObjs.Length; i++)
            {
                if (coloredLettersObjs[i].GetComponentInChildren<ISunText>().text[0] == cLetter)
                {
                    SetNewColorLetter(coloredLettersObjs[i], i);
                    return;
                }
            }
        }

        /// <summary>
        /// Collects the key at idx plus every key with a visible renderer at exactly the same local
        /// y (its row) or x (its column), along with their letters in collection order. Shuffling
        /// only the object array then hands each key a letter from another key in that cross.
        /// </summary>
        private void ShuffleLetterRowColumn(int idx)
        {
            Vector3 t = coloredLettersObjs[idx].transform.localPosition;

            List<GameObject> loColumn = new List<GameObject>();
            List<string> txColumn = new List<string>();
            GameObject curObj = coloredLettersObjs[idx];
            loColumn.Add(curObj);
            txColumn.Add(curObj.GetComponent<ItemAnim>().text);

            // find row
            for (int i = idx - 1; i >= 0; i--)
            {
                curObj = coloredLettersObjs[i];

                if ((curObj.transform.localPosition.y == t.y || curObj.transform.localPosition.x == t.x) && curObj.GetComponent<MeshRenderer>().enabled)
                {
                    loColumn.Add(curObj);
                    txColumn.Add(curObj.GetComponent<ItemAnim>().text);
                }
            }


            for (int i = idx + 1; i < coloredLettersObjs.Length; i++)
            {
                curObj = coloredLettersObjs[i];
                if ((curObj.transform.localPosition.y == t.y || curObj.transform.localPosition.x == t.x) && curObj.GetComponent<MeshRenderer>().enabled)
                {
                    loColumn.Add(curObj);
                    txColumn.Add(curObj.GetComponent<ItemAnim>().text);
                }
            }

            GameObject[] arrColumn = loColumn.ToArray();
            string[] arrText = txColumn.ToArray();

            TaskUtils.ShuffleArray<GameObject>(arrColumn);
            for (int i = 0; i < arrColumn.Length; i++)
                SetNewColorLetter(arrColumn[i], arrColumn[i].GetComponent<ItemAnim>().itemId, arrText[i]);
        }

        /// <summary>
        /// Shows the zoom popup with the key's letter, 90 units above the key and 50 units lower in
        /// z.
        /// </summary>
        private void ColorLetterPressEffect(ISunText colorMesh)
        {
            LetterZoom.Activate();
            LetterZoom.Position = new Vector3(colorMesh.transf.position.x, colorMesh.transf.position.y + 90f, colorMesh.transf.position.z - 50f);
            LetterZoom.text = colorMesh.text;
        }

        /// <summary>
        /// Swaps a key's letter with a shrink-and-grow animation. With newLetter given, that letter
        /// is used. Otherwise, in random mode, a letter that appears on more than one key is
        /// replaced by a random pool letter, and a unique letter is kept, so no letter disappears
        /// from the board.
        /// </summary>
        private void SetNewColorLetter(GameObject colorObj, int idx, string newLetter = "")
        {
            if (idx == clickIdxLast)
                isHitW = true;

            ISunText colorObjText = colorObj.GetComponentInChildren<ISunText>();
            ItemAnim item = colorObj.GetComponent<ItemAnim>();

            if (string.IsNullOrEmpty(newLetter))
            {
                string loopLetter = colorObjText.text;
                // c starts at -1, so it ends at the count of other keys with the same letter; c >
                // 0 means at least one duplicate.
                int c = -1;
                foreach (GameObject g in coloredLettersObjs)
                {
                    if (g.GetComponent<ItemAnim>().text == loopLetter)
                        c++;
                }

                if (c > 0 && isNewLetterRandom) // chance to out random letter from existing values if we have duplicates
                {
                    char newL = strABC[UnityEngine.Random.Range(0, strABC.Length)];
                    item.text = newL.ToString();
                }
            }
            else
            {
                item.text = newLetter;
            }

            // Stops any running scale tween on the key first, so the press-scale tween does not
            // fight the swap.
            colorObj.transform.DOKill();
            Sequence seq = DOTween.Sequence();
            // The key shrinks to 1% over half the duration, and its text and colour change while
            // it is invisible. It then grows back, with a bouncing ease when the duration is over
            // 0.15 s, and the lock is cleared when the whole sequence completes.
            seq.Append(colorObj.transform.DOScale(scaleColoredButton * 0.01f, animDuration / 2)
                .OnComplete(() =>
                {
                    colorObjText.text = item.text;

                    if (isKeyColorIndexing)
                    {
                        item.SetColorScore_8(colorIdx > -1? colorIdx: UnityEngine.Random.Range(0, 8), ItemAnim.ScoreObjType.Bubble);
                    }
                })
            );
            seq.Append(colorObj.transform.DOScale(scaleColoredButton, animDuration / 2)).SetEase(animDuration > 0.15f ? Ease.OutBounce : Ease.Linear)
                .OnComplete(() =>
                {
                    isHitW = false;
                });
        }

        /// <summary>
        /// Negative durations are stored as their absolute value.
        /// </summary>
        public float AnimDuration { set { animDuration = Mathf.Abs(value); } }
        /// <summary>
        /// Press scale is held to 0.7 to 1.4 times the rest scale.
        /// </summary>
        public float OnClickScaleValue { set { scaleOnPress = Mathf.Clamp(value, 0.7f, 1.4f); } }

        public bool Enable { set { _enabled = value; } get => _enabled; }


        /// <summary>
        /// Per-frame input poll; returns the key being held, or null. Pointer down raycasts and
        /// selects a key while no swap is running. Pointer up on that same key swaps its letter (or
        /// its row and column) and raises the key callback; releasing anywhere else scales the key
        /// back. Selection is cleared on every pointer up.
        /// </summary>
        public GameObject UpdateThis(Vector2 posMouse)
        {
            if (!_enabled)
                return null;

            if (InputS.GetMouseButtonDown(0))
            {
                // Fires on every press, whether or not a key is hit.
                OnMouseDown?.Invoke();

                if (selColorObj == null)
                {
                    Physics.Raycast(mainCamera.ScreenPointToRay(posMouse), out hit, RayDistance);
                    if (hit.collider != null && hit.collider.name.IndexOf(keyNameForCollider) > -1 && !isHitW)
                    {

                        selColorObj = hit.collider.gameObject;
                        selColorObj.transform.DOScale((scaleColoredButton) * scaleOnPress, 0.2f);
                        ColorLetterPressEffect(selColorObj.GetComponentInChildren<ISunText>());
                    }
                }
            }

            if (InputS.GetMouseButtonUp(0))
            {
                Physics.Raycast(mainCamera.ScreenPointToRay(posMouse), out hit, RayDistance);
                if (hit.collider != null && hit.collider.gameObject == selColorObj && !isHitW)
                {
                    ISunText b = selColorObj.GetComponentInChildren<ISunText>();
                    var idx = selColorObj.GetComponent<ItemAnim>().itemId;
                    // The new letter is only written when the shrink tween completes, so b.text
                    // read below still holds the pressed letter.
                    if (updateRowColumn)
                    {
                        ShuffleLetterRowColumn(idx);
                    }
                    else
                    {
                        SetNewColorLetter(selColorObj, idx);
                    }

                    OnMouseUpOnColoredBtn?.Invoke(b.text, idx);
                }
                else if (selColorObj != null)
                {
                    // Released over another collider: eases back in 0.2 s. Otherwise (nothing hit,
                    // or a swap running) it snaps back almost at once.
                    if (hit.collider != null && hit.collider.gameObject != selColorObj)
                        selColorObj.transform.DOScale(scaleColoredButton, 0.2f);
                    else selColorObj.transform.DOScale(scaleColoredButton, 0.01f);
                }

                LetterZoom.Deactivate();

                selColorObj = null;
            }

            // Backspace is reported through its own ButtonS component, separate from the key
            // raycasts.
            if (oButtonBackSp != null && oButtonBackSp.GetComponent<ButtonS>().IsUpCheckOnce)
            {
                OnMouseUpBackSpBtn?.Invoke();
            }

            return selColorObj;
        }

        /// <summary>
        /// Replaces all three handlers at once rather than adding to them; passing null removes a
        /// handler.
        /// </summary>
        public void SupscribeOnInputEvents(Action onMouseDown, Action onMouseUpBackSpBtn, Action<string, int> onMouseUpOnColoredBtn)
        {
            OnMouseDown = onMouseDown;
            OnMouseUpBackSpBtn = onMouseUpBackSpBtn;
            OnMouseUpOnColoredBtn = onMouseUpOnColoredBtn;
        }
    }
}
