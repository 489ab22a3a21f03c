/*
 * Runs a memorize-verse task in which the verse's letters fill a grid of colored cells along a
 * snake path, down one column and up the next, with an arrow drawn over that path. The player
 * drags across the cells of each word in turn. FormatStringforColoredLetters,
 * ConvertStringToArrowGrid and SetColoredExtension build the grid and tag each cell with its word.
 * OnCreateVerseLetters then links each cell to its verse letter. UpdateThis turns press, drag and
 * release into a stroke that SetColorLetters grows or trims, and CheckWord accepts it only if it
 * spells the next word. Accepted strokes queue in groupCells, which EffectSetLetter writes into
 * the verse through setLetter, and SaveResult and LoadResult store and restore the filled letters.
 */
using DG.Tweening;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Handlers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyvibex.Utils;
using System.Linq;
using System;
using Cyvibex.Models.Results;

namespace Cyvibex.TaskScripts
{
    /// <summary>
    /// TaskMemorizeKeyVerseArrowScript class
    /// Script for  Memorize key verse  task with arrow structure
    /// User moves mouse ower colored letters and then enter the Bible verse in the correct order
    /// </summary>
    public class TaskMemorizeKeyVerseArrowScript : TaskMemorizeBaseScript
    {
        private string strABC = "";
        /// <summary>
        /// Upper-cased words of the verse in reading order; a word's position in this list is the
        /// idMark its cells carry, and CheckWord compares a stroke's letters with words[idMark].
        /// </summary>
        private List<string> words = new List<string>();
        /// <summary>
        /// startIdMark is the word of the cell where the current stroke began, or -1 when the press
        /// did not land on a free cell, which blocks drag marking and the release check.
        /// iLastIdMark is the last word entered correctly, so iLastIdMark + 1 is the word expected
        /// next and -1 means none yet. wordScore is the stroke score shown on the counter.
        /// </summary>
        private int startIdMark = -1, iLastIdMark = -1, wordScore = 1;
        private UnityEngine.GameObject prefArrow, magnifierObj;
        /// <summary>
        /// While true, presses on colored cells are ignored.
        /// </summary>
        private bool isHitW = false;
        /// <summary>
        /// Default scale of a verse letter's text child, captured on first use by
        /// SetCharacterMagnifier; Vector3.zero means it has not been captured yet.
        /// </summary>
        private Vector3 textVerseScaleDef = Vector3.zero;
        /// <summary>
        /// Running end offsets of the words along the path: for words GOD, IS, LOVE it holds 3, 5,
        /// 9, so path positions 0–2 belong to word 0, 3–4 to word 1 and 5–8 to word 2.
        /// </summary>
        private int[] iIdxWords;
        private Handlers.BestResult counter;
        /// <summary>
        /// Letters written into the verse through setLetter since the last CheckWord; compared with
        /// words[startIdMark].
        /// </summary>
        private string wordCheck = "";
        /// <summary>
        /// pointIdFirst is the anchor cell of the current straight segment of the stroke and
        /// pointIdLast the cell just reached. coloredLetterVisibleCount is the number of verse
        /// letters on the grid before space padding, used to size the arrow head.
        /// </summary>
        private int pointIdFirst, pointIdLast, coloredLetterVisibleCount;
        /// <summary>
        /// The stroke being drawn: tmpCells lists cell indices in the order they were entered,
        /// starting with the pressed cell.
        /// </summary>
        private GroupCells itemGCells;
        /// <summary>
        /// Local position of the last cell entered, so a drag that stays on one cell is not
        /// processed twice.
        /// </summary>
        private Vector3 posLetterLast;
        /// <summary>
        /// Position, within a queued group's cell array, of the last letter written into the verse;
        /// BeforeSaveTask resumes after it, and EffectSetLetter sets it to -1 once the queue is
        /// empty.
        /// </summary>
        private int cellIdxLast;
        /// <summary>
        /// Inits the custom prefabs.
        /// </summary>
        protected override void InitCustomPrefabs()
        {
            base.InitCustomPrefabs();
            // Only loaded here; SetArrow instantiates the arrow pieces from it.
            prefArrow = (GameObject)Resources.Load("Prefabs/Tasks/Common/prefArrow");
            // The magnifier is created once, parented to this object, shown at half scale and kept
            // hidden until a colored cell is pressed.
            magnifierObj = (GameObject)Instantiate(Resources.Load("Prefabs/Tasks/Common/prefMagnifier"));
            magnifierObj.transform.SetParent(transform);
            magnifierObj.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            magnifierObj.GetComponent<Renderer>().enabled = false;
            LetterZoom.CreateGObj(transform);
        }

        /// <summary>
        /// Formats the string for colored letters.
        /// </summary>
        /// <param name="taskVerse">Task verse.</param>
        /// <param name="areaSize">Area size.</param>
        /// <param name="iconPaddings">Icon paddings.</param>
        /// <param name="coloredLetterSize">Colored letter size.</param>
        /// <returns>The string for colored letters.</returns>
        protected override string FormatStringforColoredLetters(string taskVerse, Vector2 areaSize, Vector2 iconPaddings, Vector2 coloredLetterSize)
        {
            // Splits on the space characters, dropping empty pieces, then formats and upper-cases
            // each piece; pieces that format to empty are left out, so every entry in words has at
            // least one letter.
            var verseResArr = taskVerse.Split(TextUtils.spaceChars, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < verseResArr.Length; i++)
            {
                var formatedStr = GetFormatedString(verseResArr[i]);
                verseResArr[i] = formatedStr.ToUpperS();
                if (verseResArr[i] != string.Empty)
                {
                    words.Add(verseResArr[i]);
                }
            }
            // Each entry is the total length of this word and all earlier ones, which is the path
            // position just past the word's last letter.
            iIdxWords = new int[words.Count];
            for (int i = 0; i < words.Count; i++)
            {
                if (words[i] != string.Empty)
                {

                    if (i == 0)
                    {
                        iIdxWords[i] = words[i].Length;
                    }
                    else
                    {
                        iIdxWords[i] = iIdxWords[i - 1] + words[i].Length;
                    }
                }
            }
            // The whole verse is formatted once more as a single string; its length sets how many
            // cells are needed, and SetColoredExtension's tagging assumes these letters are the
            // words' letters in the same order.
            var verse = GetFormatedString(taskVerse);

            // Each cell takes the letter size plus the padding on both axes.
            var realLtrSize = new Vector2(coloredLetterSize.x + iconPaddings.x, coloredLetterSize.y + iconPaddings.y);
            var ltrColoredCount = verse.Length;
            // The helper returns a column and row count for that many cells in the area, with
            // columns in x and rows in y.
            var optmStrArr = TaskUtils.GetOptimalColRowCount(areaSize, realLtrSize, ltrColoredCount, true);

            letterColumCount = (int)optmStrArr.x;
            iRowCount = (int)optmStrArr.y;
            // The grid size fields are set first because the rearrangement and the later layout
            // both read them.
            verse = ConvertStringToArrowGrid(verse, letterColumCount, iRowCount);

            return verse;
        }

        /// <summary>
        /// Converts a string to arrow grid.
        /// </summary>
        /// <param name="verseStr">Verse string.</param>
        /// <param name="letterColumCount">Letter colum count.</param>
        /// <param name="letterRowCount">Letter row count.</param>
        /// <returns>The string to arrow grid.</returns>
        private string ConvertStringToArrowGrid(string verseStr, int letterColumCount, int letterRowCount)
        {
            // Builds arrowIndxs, the map from path position to row-major cell index. The path runs
            // down even columns and up odd ones; currRow + i + (columns − 1) * currRow is row *
            // columns + column. With 3 columns and 2 rows it gives 0, 3, 4, 1, 2, 5.
            var letterCount = letterRowCount * letterColumCount;
            arrowIndxs = new int[letterCount];
            int n = 0;
            for (int i = 0; i < letterColumCount; i++)
            {
                for (int j = 0; j < letterRowCount; j++)
                {
                    var currRow = (i % 2 == 0) ? j : letterRowCount - j - 1;
                    arrowIndxs[n] = currRow + i + (letterColumCount - 1) * currRow;
                    n++;
                }
            }
            // Length before padding, i.e. the letters the arrow must cover.
            coloredLetterVisibleCount = verseStr.Length;
            // Pads to the full grid so every cell gets a character; the grid must hold at least as
            // many cells as letters, since a negative count makes the string constructor throw.
            verseStr += new string(' ', letterCount - verseStr.Length);
            // Scatters the path-ordered characters into row-major order, so the string read row by
            // row puts each letter in its cell on the snake and trailing cells get spaces.
            var resChars = new char[verseStr.Length];
            for (int i = 0; i < verseStr.Length; i++)
            {
                resChars[arrowIndxs[i]] += verseStr[i];//вливаем целую строку из букв с пробелами 

            }
            return new string(resChars);
        }

        /// <summary>
        /// Sets the colored extension.
        /// </summary>
        /// <param name="parentArea">Parent area.</param>
        /// <param name="coloredLetterSize">Colored letter size.</param>
        /// <param name="iconPaddings">Icon paddings.</param>
        protected override void SetColoredExtension(GameObject parentArea, Vector2 coloredLetterSize, Vector2 iconPaddings)
        {
            // Walks path positions in order and advances the word index when the position reaches
            // the current word's end offset; after the last word it becomes -1 and stays there for
            // padding cells. With offsets 3, 5, 9, positions 0–2 get 0, 3–4 get 1, 5–8 get 2 and 9
            // onward get -1.
            var idxWord = 0;
            for (int i = 0; i < coloredLettersObjs.Length; i++)
            {
                
                if (idxWord >= 0 && i >= iIdxWords[idxWord])
                {
                    if (idxWord < iIdxWords.Length - 1)
                    {
                        idxWord++;
                    }
                    else
                    {
                        idxWord = -1;
                    }
                }
                // idMark is written to the cell at this path position, not to cell i.
                coloredLettersObjs[arrowIndxs[i]].GetComponent<ItemAnim>().idMark = idxWord;


                // Colliders cover the letter plus 90% of the padding, so neighbouring hit areas
                // leave only small gaps for a drag to cross.
                var letterColliderSizeW = new Vector2(coloredLetterSize.x + iconPaddings.x * 0.9f, coloredLetterSize.y + iconPaddings.y * 0.9f);
                coloredLettersObjs[i].GetComponent<BoxCollider>().size = letterColliderSizeW;
            }
            // Runs after the cells exist, since the arrow is placed from their positions.
            SetArrow();
        }

        /// <summary>
        /// Sets the colored button area.
        /// </summary>
        /// <param name="parentArea">Parent area.</param>
        /// <param name="verseStrFormated">Verse string formated.</param>
        /// <param name="missingLetters">Missing letters.</param>
        protected override GameObject[] SetColoredButtonArea(GameObject parentArea, string verseStrFormated, string missingLetters)
        {

            // Nothing is built without a parent area.
            if (parentArea == null) return null;

            base.SetColoredButtonArea(parentArea, verseStrFormated, missingLetters);

            //compute letters constraint area
            var parentAreaSize = (Vector2)parentArea.GetComponent<BoxCollider>().size;
            parentAreaSize.x *= 0.95f;//це щоб задіяти 5 відстання праворуч, бо інакше колонки будуть торкати краї
            var areaSize = new Rect(0, 0, parentAreaSize.x, parentAreaSize.y);
            //compute the letters box and pading between them
            var iconPaddings = new Vector2(CyvibexController.ScreenWidth / 100f * 10f, CyvibexController.ScreenHeight / 100f * 2f);

            //calculate the space each letter takes and the optimized amount of rows and cols
            var lblPrefab = (GameObject)Resources.Load("Prefabs/Tasks/Common/prefLetter3");
            // Letter size comes from the prefab's sliced sprite dimensions, before any scaling.
            var letterSize = lblPrefab.GetComponent<tk2dSlicedSprite>().dimensions;
          
            var verseStr = verseStrFormated.Replace(TextUtils.dashEn.ToString(), "").Replace(TextUtils.dashEm.ToString(), "");//замінюємо символи разділювача слів
            var coloredStr = FormatStringforColoredLetters(verseStr, parentAreaSize, iconPaddings, letterSize);//створюємо стрічку з потрібного фонта з фоновими літерами  
            var verseColoredResChars = coloredStr.ToCharArray();

            // Cells are laid out row by row with letterColumCount per row, so a cell's index is
            // row * columns + column, the same numbering arrowIndxs produces.
            coloredLettersObjs = TaskUtils.CreateLettersToArea(lblPrefab, "coloredLetters", parentArea, areaSize, verseColoredResChars, srtAlignX: true, rowLength: letterColumCount, padding: iconPaddings, paddingZ: -4, useCollider: true, addRigidBody: false, scaleModif: 1, center: false, nSpriteIdxTxt: 7, colorMode: ItemAnim.ScoreObjType.Bubble, addTextOnLetters: false, parentAsLocal: false);
            // The first cell's scale is taken as the scale of all cells.
            scaleColoredButton = coloredLettersObjs[0].transform.localScale.x;
            // Must follow cell creation, because it reads the cells and arrowIndxs.
            SetColoredExtension(parentArea, letterSize, iconPaddings);

            //init
            showCounter = true;
            // The counter is created once and kept when the area is rebuilt.
            if (showCounter && counter == null)
            {
                counter = BestResult.Init("0", "", BestResult.Flag.CounterDefault, null);
                LetterZoom.AttachCounter(counter);
            }
            return coloredLettersObjs;
        }

        /// <summary>
        /// Sets the character magnifier.
        /// </summary>
        /// <param name="idx">Index.</param>
        /// <param name="scale">Scale.</param>
        private void SetCharacterMagnifier(int idx, float scale)
        {
            // Captures the text child's default scale from the first letter magnified and applies
            // factors to it for every letter, so repeated calls do not compound; scale 1 restores
            // the default and 1.3 enlarges by 30%.
            if (textVerseScaleDef == Vector3.zero)
            {
                textVerseScaleDef = verseLettersObjs[idx].transform.GetChild(0).localScale;
            }

            verseLettersObjs[idx].transform.GetChild(0).localScale = textVerseScaleDef * scale;
        }

        /// <summary>
        /// Raises the create verse letters event.
        /// </summary>
        protected override void OnCreateVerseLetters()
        {
            // The verse text is not clickable here; letters are entered only by dragging over the
            // cells.
            TextByLetters.isClickable = false;
            // idxArrow counts word letters in verse order; the k-th such letter is linked to the
            // cell at path position k, so following the snake reads the verse. Letters with idMark
            // -1 and punctuation get no cell.
            int idxArrow = 0;
            for (int i = 0; i < verseLettersObjs.Length; i++)
            {
                var verLtrScrt = verseLettersObjs[i].GetComponent<ItemAnim>();
                //пропустити букви які  idMark==-1 і зчитати тільки корректні букви чорного тексву
                if (verLtrScrt.idMark != -1 && idxArrow < arrowIndxs.Length && !verLtrScrt.isPunctuation)
                {
                    // selItem on a cell holds its verse letter's itemId, which later code uses
                    // directly as an index into verseLettersObjs.
                    coloredLettersObjs[arrowIndxs[idxArrow]].GetComponent<ItemAnim>().selItem = verLtrScrt.itemId;
                    idxArrow++;
                }
            }
            ColorizeLetterbyWord();
        }

        /// <summary>
        /// Colorizes the letterby word.
        /// </summary>
        private void ColorizeLetterbyWord()
        {
            // Only rendered verse letters are tinted.
            for (int i = 0; i < verseLettersObjs.Length; i++)
            {
                if (verseLettersObjs[i].GetComponent<MeshRenderer>().enabled)
                {
                    var ltrScrt = verseLettersObjs[i].GetComponent<ItemAnim>();
                    // Reduces idMark to 0–6 by subtracting whole multiples of 7, so word 9 takes
                    // colour 2 and words cycle through seven colours; idMark -1 stays -1 and is
                    // skipped.
                    var n = ltrScrt.idMark < 7 ? ltrScrt.idMark : ltrScrt.idMark - Mathf.FloorToInt((float)ltrScrt.idMark / (float)7) * 7;
                    if (n >= 0) MarkLetterAsWord(verseLettersObjs[i], ltrScrt.GetColorPalette8(n, ItemAnim.ScoreObjType.Bubble));
                }
            }
        }

        /// <summary>
        /// Marks the letter as word.
        /// </summary>
        /// <param name="letterObj">Letter object.</param>
        /// <param name="color">Color.</param>
        private void MarkLetterAsWord(GameObject letterObj, Color color)
        {
            // Each channel is multiplied by 5 and capped at 1, with full alpha: 0.1 becomes 0.5
            // and 0.3 becomes 1.
            var redC = color.r * 5;
            color.r = redC > 1 ? 1 : redC;
            var greenC = color.g * 5;
            color.g = greenC > 1 ? 1 : greenC;
            var blueC = color.b * 5;
            color.b = blueC > 1 ? 1 : blueC;
            color.a = 1;

            letterObj.GetComponent<tk2dSlicedSprite>().color = color;
        }

        /// <summary>
        /// Sets the character visible.
        /// </summary>
        /// <param name="lettersObj">Letters object.</param>
        /// <param name="value">If set to <c>true</c> value.</param>
        /// <param name="text">Text.</param>
        /// <param name="charColor">Character color.</param>
        protected override void SetCharacterVisible(GameObject lettersObj, bool value, string text = "", Color charColor = default(Color))
        {
            // Punctuation is always shown, whatever value is passed.
            if (lettersObj.GetComponent<ItemAnim>().isPunctuation)
            {
                value = true;
            }
            lettersObj.GetComponentInChildren<ISunText>().Visible = value;
            // The colour changes only when one is passed; default(Color) keeps the current colour.
            if (charColor != default(Color))
            {
                lettersObj.GetComponentInChildren<ISunText>().color = charColor;
            }
        }

        /// <summary>
        /// Shows the first help effect.
        /// </summary>
        /// <param name="delay">Delay.</param>
        public override void ShowFirstHelpEffect(float delay = 0)
        {
            // Compares with Unity's overloaded null, so nothing runs on a destroyed object.
            if (this == null || gameObject == null) return;
            FlyStarsToPath();

        }

        /// <summary>
        /// Resets the current selection when the hint helper is interrupted.
        /// </summary>
        protected override void OnInterruptHelper()
        {
            // Presses are re-enabled, then the stroke in progress is undone.
            isHitW = false;
            if (selColorItemScrt != null)
            {
                if (hit.collider != null && selColorItemScrt.gameObject == hit.collider.gameObject)
                {
                    selColorItemScrt.ScaleObjToDefault(3);
                    selColorItemScrt = null;
                }
                else
                {
                    selColorItemScrt.ScaleObjToDefault(3);
                    selColorItemScrt = null;
                }
                // Every cell of the unfinished stroke returns to colour index 7, outside the 0–6
                // range word colours use, and its verse letter is hidden again; the list is then
                // dropped so a later release finds no stroke to check.
                if (itemGCells.tmpCells != null)
                {
                    for (int i = 0; i < itemGCells.tmpCells.Count; i++)
                    {
                        coloredLettersObjs[itemGCells.tmpCells[i]].GetComponent<ItemAnim>().SetColorScore_8(7, ItemAnim.ScoreObjType.Bubble);
                        var idb = coloredLettersObjs[itemGCells.tmpCells[i]].GetComponent<ItemAnim>().selItem;
                        SetCharacterVisible(verseLettersObjs[idb], false);
                    }
                    itemGCells.tmpCells.Clear();
                    itemGCells.tmpCells = null;
                }
            }
        }

        /// <summary>
        /// Overide of Update for this task
        /// Check input events and manage score
        /// </summary>
        protected override void UpdateThis()
        {
            // The hint may animate only while no drag is in progress.
            isCanAnimHelper = !dragBegan;
            posMouseWorld = new Vector2(posDrag.x, posDrag.y);
            #region mouse down
            //mouse down
            if (InputS.GetMouseButtonDown(0) && selColorItemScrt == null)
            {
                // A stroke starts only when nothing is held; the press is tested against colliders
                // under the pointer.
                Physics.Raycast(MainCamera.ScreenPointToRay(posMouse), out hit, CyvibexController.RayDistance);
                if (hit.collider != null)
                {
                    // Only cells whose name marks them as colored letters count, and not while
                    // isHitW holds presses off.
                    if (hit.collider.name.IndexOf("coloredLetter") > -1 && !isHitW)
                    {
                        selColorItemScrt = hit.collider.GetComponent<ItemAnim>();
                        // Cells of an accepted word are locked; pressing one sets startIdMark to
                        // -1, so the drag and the release do nothing.
                        if (!selColorItemScrt.isSelected)
                        {
                            selColorItemScrt.ScaleObjDefaultTo(1.35f, 3);
                            // A new GroupCells is made for each stroke; its first entry is the
                            // pressed cell's itemId, which also serves as its index in
                            // coloredLettersObjs.
                            itemGCells = new GroupCells();
                            itemGCells.tmpCells = new List<int>();
                            //для подсчета ошибок в записи прямо пути
                            itemGCells.tmpCells.Add(selColorItemScrt.itemId);

                            // Same reduction of idMark to a 0–6 colour index as in
                            // ColorizeLetterbyWord.
                            var n = selColorItemScrt.idMark < 7 ? selColorItemScrt.idMark : selColorItemScrt.idMark - Mathf.FloorToInt((float)selColorItemScrt.idMark / (float)7) * 7;
                            selColorItemScrt.SetColorScore_8(n, ItemAnim.ScoreObjType.Bubble);
                            // The stroke is bound to the word of its first cell; later cells score
                            // only if they carry the same idMark.
                            startIdMark = selColorItemScrt.idMark;
                            var idb = selColorItemScrt.selItem;
                            // The linked verse letter is shown in black and enlarged, and the
                            // magnifier is moved over it, 10 units lower in z.
                            SetCharacterVisible(verseLettersObjs[idb], true, "", Utils.ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Black]);
                            SetCharacterMagnifier(idb, 1.3f);

                            magnifierObj.GetComponent<Renderer>().enabled = true;
                            Vector3 position = magnifierObj.transform.position;
                            position = verseLettersObjs[idb].transform.position;
                            position.z -= 10;
                            magnifierObj.transform.position = position;

                            // The pressed cell is the first anchor for straight-line marking.
                            pointIdFirst = selColorItemScrt.itemId;
                            ColorLetterPressEffect(selColorItemScrt);
                            dragBegan = true;
                            // Drag handling starts once the pointer is more than 4 units from this
                            // point.
                            posMouseWorldLast = posMouseWorld;
                            var posLtr = hit.collider.transform.localPosition;
                            posLetterLast = posLtr;//перелічуємо букви в одному напрямку
                            //wardScore - сбрасывается до нуля при начале написания слова и считается попадание
                            // в область - начало написания слова буква iLastIdMark + 1 == selColorItemScrt.idMark
                            //а также попадание на выбраную область
                            if (iLastIdMark + 1 == selColorItemScrt.idMark && counter != null)
                            {
                                // A stroke begun on the word expected next shows 1 at once, since
                                // its first cell already counts.
                                counter.CounterText = "1";
                            }
                        }
                        else
                        {
                            startIdMark = -1;
                        }
                    }
                    else
                    {
                        startIdMark = -1;
                    }
                }

            }
            #endregion

            #region mouse drag
            // Drag steps within 4 units of the press point are ignored.
            if (dragBegan && Vector2.Distance(posMouseWorld, posMouseWorldLast) > 4)
            {
                Physics.Raycast(MainCamera.ScreenPointToRay(posMouse), out hit, CyvibexController.RayDistance);
                if (hit.collider != null && hit.collider.name.IndexOf("coloredLetter") > -1)
                {
                    var posLtr = hit.collider.transform.localPosition;
                    var itemScrt = hit.collider.GetComponent<ItemAnim>();
                    // A cell is taken only if it is not in an accepted word, the stroke began on a
                    // free cell and the cell differs from the last one entered.
                    if (!itemScrt.isSelected && startIdMark >= 0 && posLtr != posLetterLast)
                    {
                        posLetterLast = posLtr;
                        if (selColorItemScrt != null)
                        {
                            // Only the newest cell stays enlarged.
                            selColorItemScrt.ScaleObjToDefault(3);
                        }
                        selColorItemScrt = itemScrt;
                        selColorItemScrt.ScaleObjDefaultTo(1.35f, 3);
                        pointIdLast = selColorItemScrt.itemId;
                        //перелічуємо букви вгорі вниз або ліва праворуч
                        CheckPointsByDirection(pointIdFirst, pointIdLast);
                        ColorLetterPressEffect(selColorItemScrt);
                        // The score is recomputed from scratch over the whole stroke each time a
                        // cell is entered.
                        wordScore = 0;

                        //подраховуємо скільки правильно напрвлених букв
                        if (itemGCells.tmpCells != null)
                        {
                            // Each cell of the start word adds 1 when that word is the one
                            // expected next; any other cell takes 1 off, never going below 0. For
                            // cells of words 2, 2, 3 with word 2 expected, the score goes 1, 2, 1.
                            // If the start word is not expected, every step subtracts and the
                            // score stays 0.
                            foreach (int idx in itemGCells.tmpCells)
                            {
                                var scrt = coloredLettersObjs[idx].GetComponent<ItemAnim>();
                                if (scrt.idMark == startIdMark && iLastIdMark + 1 == scrt.idMark)
                                {
                                    wordScore++;
                                }
                                else
                                {
                                    wordScore = wordScore > 0 ? wordScore - 1 : 0;
                                }
                            }
                        }

                        if (counter != null)
                        {
                            counter.CounterText = wordScore.ToString();
                        }

                    }
                }
            }
            #endregion

            #region mouse up
            if (InputS.GetMouseButtonUp(0))
            {
                // dragBegan is cleared before the check, so its earlier value is kept to know
                // whether this release ends a stroke.
                var wasDragging = dragBegan;
                dragBegan = false;
                if (selColorItemScrt != null)
                {
                    selColorItemScrt.ScaleObjToDefault(3);
                }
                selColorItemScrt = null;
                // Zoom and magnifier are hidden on every release.
                LetterZoom.Deactivate();
                magnifierObj.GetComponent<Renderer>().enabled = false;
                // Checked only for a stroke that began on a free cell and holds at least one cell;
                // a press without movement also qualifies, its one-cell stroke matching a
                // one-letter word.
                if (wasDragging && startIdMark >= 0)
                {
                    if (itemGCells.tmpCells != null && itemGCells.tmpCells.Count > 0)
                    {
                        CheckWord(startIdMark);
                    }
                }

            }
            #endregion
            // Outside a drag the zoom is hidden every frame, except while the hand hint animates.
            if (!dragBegan && !Utils.HandHelper.isAnimation)
            {
                LetterZoom.Deactivate();
            }
        }

        /// <summary>
        /// Определяем в каком направлении движется указатель мыши
        /// </summary>
        /// <param name="idxStart">Index start.</param>
        /// <param name="idxEnd">Index end.</param>
        private void CheckPointsByDirection(int idxStart, int idxEnd)
        {
            // Uses world positions: equal x means the new cell is in the anchor's column, equal y
            // means its row, compared exactly. A diagonal move marks nothing and keeps the anchor,
            // so the next straight move is measured from the old anchor.
            var posStartLtr = coloredLettersObjs[idxStart].transform.position;
            var posEndLtr = coloredLettersObjs[idxEnd].transform.position;
            if (posStartLtr.x == posEndLtr.x)//визначаємо напрямок відповідно за координатою заданої кольорової букви
            {
                MarkColoredLettersByDirection(posStartLtr.x, pointIdFirst, pointIdLast, false);
            }
            else if (posStartLtr.y == posEndLtr.y)
            {
                MarkColoredLettersByDirection(posStartLtr.y, pointIdFirst, pointIdLast);
            }
        }

        /// <summary>
        /// визначаємо нативний порядок букв і визначаємо їх
        /// </summary>
        /// <param name="pos">Position.</param>
        /// <param name="idStart">Identifier start.</param>
        /// <param name="idEnd">Identifier end.</param>
        /// <param name="directY">If set to <c>true</c> direct y.</param>
        private void MarkColoredLettersByDirection(float pos, int idStart, int idEnd, bool directY = true)
        {
            // Because cells are numbered row-major, the cells of that row or column between the
            // two indices are the cells between anchor and new cell. The loop runs forward toward
            // a higher index and backward otherwise, so cells join the stroke in the order passed.
            // With 3 columns, 1 to 7 marks 1, 4, 7 and 7 to 1 marks 7, 4, 1; equal indices mark
            // nothing.
            if (idEnd > idStart)
            {
                for (int i = 0; i < coloredLettersObjs.Length; i++)
                {
                    var posLtr = directY ? coloredLettersObjs[i].transform.position.y : coloredLettersObjs[i].transform.position.x;
                    if (posLtr == pos && i >= idStart && i <= idEnd)
                    {
                        SetColorLetters(i);
                    }
                }
            }
            else if (idEnd < idStart)
            {
                for (int i = coloredLettersObjs.Length - 1; i >= 0; i--)
                {
                    var posLtr = directY ? coloredLettersObjs[i].transform.position.y : coloredLettersObjs[i].transform.position.x;
                    if (posLtr == pos && i >= idEnd && i <= idStart)
                    {
                        SetColorLetters(i);
                    }
                }
            }
            // The reached cell becomes the anchor for the next straight segment, so a drag that
            // turns along the snake is marked leg by leg.
            pointIdFirst = pointIdLast;
        }

        /// <summary>
        /// Sets the colors of the letters.
        /// </summary>
        /// <param name="idx">Index.</param>
        private void SetColorLetters(int idx)
        {
            // Does nothing once the stroke has been cleared.
            if (itemGCells.tmpCells == null) return;

            var colorItemScrt = coloredLettersObjs[idx].GetComponent<ItemAnim>();
            var n = colorItemScrt.idMark < 7 ? colorItemScrt.idMark : colorItemScrt.idMark - Mathf.FloorToInt((float)colorItemScrt.idMark / (float)7) * 7;
            colorItemScrt.SetColorScore_8(n, ItemAnim.ScoreObjType.Bubble);
            //показуємо всі обрані букви чорного тексту 
            var idb = coloredLettersObjs[idx].GetComponent<ItemAnim>().selItem;
            // The verse letter is shown and magnified only if it belongs to currMarkId, so
            // dragging over a later word does not reveal it. The previous verse letter returns to
            // normal size, so only one stays enlarged.
            if (verseLettersObjs[idb].GetComponent<ItemAnim>().idMark == currMarkId)
            {//показываем букву черного текста и увеличиваем ее
                SetCharacterVisible(verseLettersObjs[idb], true, "", Utils.ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Black]);
                Vector3 position = magnifierObj.transform.position;
                position = verseLettersObjs[idb].transform.position;
                position.z -= 10;
                magnifierObj.transform.position = position;

                if (idb - 1 >= 0)
                {
                    int idbLast = idb - 1;
                    SetCharacterMagnifier(idbLast, 1);
                }
                SetCharacterMagnifier(idb, 1.3f);
            }

            // A new cell is appended. A cell already in the stroke means the pointer came back:
            // each cell after it is reset to colour 7, its verse letter hidden and unscaled, then
            // removed. A stroke 0, 3, 6 that returns to 3 becomes 0, 3.
            if (!itemGCells.tmpCells.Exists(element => { return element == colorItemScrt.itemId; }))
            {
                itemGCells.tmpCells.Add(colorItemScrt.itemId);
            }
            else
            {
                //если указатель передвинулся назад, то убираем ненужные жестко перезаписанные ячейки
                int startIdx = itemGCells.tmpCells.IndexOf(colorItemScrt.itemId) + 1;
                for (int i = startIdx; i < itemGCells.tmpCells.Count; i++)
                {
                    var idxFanotherColor = itemGCells.tmpCells[i];
                    coloredLettersObjs[idxFanotherColor].GetComponent<ItemAnim>().SetColorScore_8(7, ItemAnim.ScoreObjType.Bubble);
                    idb = coloredLettersObjs[idxFanotherColor].GetComponent<ItemAnim>().selItem;
                    SetCharacterVisible(verseLettersObjs[idb], false);
                    SetCharacterMagnifier(idb, 1);
                }
                if (itemGCells.tmpCells.Count - startIdx > 0)
                {
                    itemGCells.tmpCells.RemoveRange(startIdx, itemGCells.tmpCells.Count - startIdx);
                }
            }
        }

        /// <summary>
        /// Checks the word entry, марковать буквы при ошибках в записи колор буквами (по другому не правильно)
        /// </summary>
        /// <param name="idMark">Identifier mark.</param>
        private void CheckWord(int idMark)
        {
            // Checks a finished stroke against word idMark; cellsRef counts the grid cells tagged
            // with that word, which is its letter count.
            string wordChr = string.Empty;
            wordCheck = string.Empty;
            int cellsRef = 0;
            for (int i = 0; i < coloredLettersObjs.Length; i++)
            {//Кол-во букв чорного текста в раннее выбраном слове, тру колор буквы по индексам(idMark) которых не надо будет убирать 
             //при ошибочной записи словр индекс которого на единицу больше раннее записанного правильно 
             //(т.е. iLastIdMark + 1 == idMark). Также этот же метод вызывается при мышинхм драге который окрашивает буквы в тру колор для записи
             //последующего слова
                if (idMark == coloredLettersObjs[i].GetComponent<ItemAnim>().idMark)
                {
                    cellsRef++;
                }
            }
            //если кол-во переписаных колор букв (в том числе кнопка записи слова где первая буква)  больше как кол-во
            //букв слова, значит окрашенны не с той стороны, или не той буквы, поэтому лишние ячейки надо сбросить
            if (itemGCells.tmpCells.Count > cellsRef)
            {
                var idxLtrTmp = new int[itemGCells.tmpCells.Count - cellsRef];
                for (int i = 0; i < idxLtrTmp.Length; i++)
                {
                    idxLtrTmp[i] = itemGCells.tmpCells[cellsRef + i];
                }
                for (int i = 0; i < idxLtrTmp.Length; i++)
                {
                    coloredLettersObjs[idxLtrTmp[i]].GetComponent<ItemAnim>().SetColorScore_8(7, ItemAnim.ScoreObjType.Bubble);
                }
            }
            //проверка слова из букв
            for (int i = 0; i < itemGCells.tmpCells.Count; i++)
            {
                var itemScl = coloredLettersObjs[itemGCells.tmpCells[i]].GetComponent<ItemAnim>();
                if (itemScl.idMark != idMark)
                {
                    break;
                }
                else
                {
                    wordChr += itemScl.text;
                }
            }
            // Accepted only when the letters spell words[idMark] and idMark is one past the last
            // accepted word, so words go in verse order. With words GOD, IS and iLastIdMark 0, a
            // stroke spelling IS over word 1 passes; with iLastIdMark -1 it fails.
            if (wordChr == words[idMark] && idMark == iLastIdMark + 1)//проверяем на очередность написания
            {
                iLastIdMark = idMark;
                itemGCells.tmpCells.RemoveRange(cellsRef, itemGCells.tmpCells.Count - cellsRef);//убираем лишние ячейки после последней буквы слова
                // The accepted cells are locked through isSelected, so later presses and drags
                // skip them.
                for (int i = 0; i < cellsRef; i++)
                {//помечаем ячейки верного слова как выбранные
                    coloredLettersObjs[itemGCells.tmpCells[i]].GetComponent<ItemAnim>().isSelected = true;
                }
                var itemScrt = coloredLettersObjs[itemGCells.tmpCells[0]].GetComponent<ItemAnim>();
                var n = itemScrt.idMark < 7 ? itemScrt.idMark : itemScrt.idMark - Mathf.FloorToInt((float)itemScrt.idMark / (float)7) * 7;//колорим первую клетку 
                itemScrt.SetColorScore_8(n, ItemAnim.ScoreObjType.Bubble);

                itemGCells.idMark = idMark;
                // The stroke object itself is queued; the next press makes a new one, so this one
                // is not reused.
                groupCells.Add(itemGCells);//запомнили ячейки верного слова

                // One coroutine drains groupCells; a word accepted while it runs is picked up by
                // the same loop.
                if (EffectSetLetterCo == null)
                {
                    EffectSetLetterCo = StartCoroutine(EffectSetLetter(itemScrt.itemColor));//дропаем буквы тру колорз
                }
                // currMarkId moves to the word of the first visible, non-punctuation verse letter
                // after this word's last letter; if none follows, it keeps its value.
                var selItem = coloredLettersObjs[itemGCells.tmpCells[itemGCells.tmpCells.Count - 1]].GetComponent<ItemAnim>().selItem;//буква черного текста последней ячейки слова
                for (int i = 1; selItem + i < verseLettersObjs.Length; i++)
                {//находим следующее слово черного текста
                    if (verseLettersObjs[selItem + i].GetComponent<MeshRenderer>().enabled && !verseLettersObjs[selItem + i].GetComponent<ItemAnim>().isPunctuation)
                    {
                        currMarkId = verseLettersObjs[selItem + i].GetComponent<ItemAnim>().idMark;
                        break;
                    }
                }

                //сбрасываем увеличение последней буквы слова
                SetCharacterMagnifier(selItem, 1);

                //начисляем очки и анимируем счетчик
                if (wordScore != 0)
                {
                    AddScore(wordScore);
                    if (counter != null)
                    {
                        float flyTime = 1f;

                        BestResult scorePrefab = Instantiate(counter, transform);
                        scorePrefab.transform.position = counter.transform.position; //StartPos
                        scorePrefab.transform.localScale = Vector3.one * 1.2f;
                        scorePrefab.transform.DOMove(DiamondScorePanel.Instance.transform.position, flyTime).SetEase(Ease.OutCubic);
                        scorePrefab.transform.DOScale(PERCENT_WIDTH_TO_MOVE_IN, flyTime).OnComplete(() =>
                        {
                            Destroy(scorePrefab.gameObject);
                            wordScore = 0;
                        });
                    }
                }
            }
            else
            {
                //снимаем колор с клеток на следующих букв с ошибками, и отдаем буквы чорного текста и убираем счетчика
                for (int i = 0; i < itemGCells.tmpCells.Count; i++)
                {
                    var scrt = coloredLettersObjs[itemGCells.tmpCells[i]].GetComponent<ItemAnim>();
                    scrt.SetColorScore_8(7, ItemAnim.ScoreObjType.Bubble);
                    // The verse letter's itemId is used as its index into verseLettersObjs.
                    var idb = verseLettersObjs[scrt.selItem].GetComponent<ItemAnim>().itemId;
                    verseLettersObjs[idb].GetComponentInChildren<ISunText>().Visible = false;
                    SetCharacterVisible(verseLettersObjs[idb], false);
                    SetCharacterMagnifier(idb, 1);
                }
                CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.failureClip);
                FlyStarsToPath();
                itemGCells.tmpCells.Clear();
                wordScore = 0;

                if (counter != null)
                {
                    counter.CounterText = wordScore.ToString();
                }
            }
        }

        /// <summary>
        /// Before saving the result, stops the letter effect and sets the remaining letters of the pending words.
        /// </summary>
        public void BeforeSaveTask()
        {
            // The letter animation is stopped so the remaining letters can be written at once
            // before the result is built.
            if (EffectSetLetterCo != null)
            {
                StopCoroutine(EffectSetLetterCo);
            }
            EffectSetLetterCo = null;
            // The first queued group resumes after cellIdxLast, the last letter the coroutine
            // wrote; later groups start at 0, all without the fly effect. cointainerSave caps the
            // loop at the starting group count.
            if (cellIdxLast > -1)
            {
                int cointainerSave = 0;
                int groupSize = groupCells.Count;
                int startCellIdx = cellIdxLast + 1;
                while (groupCells.Count > 0 && cointainerSave++ < groupSize)
                {
                    var cellsIdxs = groupCells[0].tmpCells.ToArray();
                    for (int i = startCellIdx; i < cellsIdxs.Length; i++)
                    {
                        SetLetterAndScore(cellsIdxs, i, false);
                    }
                    startCellIdx = 0;
                    if (groupCells.Count > 0)
                    {
                        groupCells.RemoveAt(0);
                    }
                }
                // Reset to show that no group is partly written.
                cellIdxLast = -1;
            }
        }

        /// <summary>
        /// Sets the verse letter for the given cell in ARROW schema.
        /// </summary>
        /// <param name="cellsIdxs">Selected cells;index the array of colored letters</param>
        /// <param name="i">Index of the cell.</param>
        /// <param name="isFlyShow">индикатор наличия вылетающей звездочки</param>
        private void SetLetterAndScore(int[] cellsIdxs, int i, bool isFlyShow = true)
        {
            // Writes the cell's letter into the verse through setLetter in the cell's colour, then
            // records i so BeforeSaveTask can resume after it.
            var itemScrt = coloredLettersObjs[cellsIdxs[i]].GetComponent<ItemAnim>();
            setLetter(itemScrt.text, true, itemScrt.itemColor);
            cellIdxLast = i;
        }

        /// <summary>
        ///  Effects to set the letters in ARROW schema, когда при написании слово потом дропается колор буквами слева направо
        /// </summary>
        /// <returns>The set letter.</returns>
        /// <param name="color">Color.</param>
        private IEnumerator EffectSetLetter(Color color)
        {
            // Queued words are written oldest first, one letter every 0.1 s; a group is removed
            // only after all its letters are written, so an interrupted group stays at the front
            // with cellIdxLast marking its progress.
            while (groupCells.Count > 0)
            {
                var cellsIdxs = groupCells[0].tmpCells.ToArray();
                for (int i = 0; i < cellsIdxs.Length; i++)
                {
                    SetLetterAndScore(cellsIdxs, i, true);
                    yield return new WaitForSeconds(0.1f);
                }
                if (groupCells.Count > 0)
                {
                    groupCells.RemoveAt(0);
                }
            }
            // Clearing EffectSetLetterCo lets CheckWord start a new run for the next accepted
            // word.
            cellIdxLast = -1;
            EffectSetLetterCo = null;
        }

        /// <summary>
        /// Shows the zoomed letter for the pressed colored letter.
        /// </summary>
        /// <param name="selItemScrt">Selected item script.</param>
        private void ColorLetterPressEffect(ItemAnim selItemScrt)
        {
            // The zoom takes the cell's colour and letter and sits 80 units above the cell's text
            // and 60 units lower in z.
            var ltrScrt = selItemScrt.GetComponentInChildren<ISunText>();
            LetterZoom.Activate();
            LetterZoom.setBgdColor(selItemScrt.itemColor);
            LetterZoom.Position = new Vector3(ltrScrt.transf.position.x, ltrScrt.transf.position.y + 80, ltrScrt.transf.position.z - 60);
            LetterZoom.text = ltrScrt.text;
            LetterZoom.SetAsLastSibling();
        }

        /// <summary>
        /// Sets the letter обираем букву черного текста ввиде одиночных уже проставленных букв
        /// </summary>
        /// <returns><c>true</c>, if letter was set, <c>false</c> otherwise.</returns>
        /// <param name="inputLtr">Input ltr.</param>
        /// <param name="bScore">If set to <c>true</c> b score.</param>
        /// <param name="color">Color.</param>
        bool setLetter(string inputLtr, bool bScore, Color color)
        {
            // selLtrObj is the verse letter waiting for input; with none, nothing is written and
            // false is returned.
            if (selLtrObj == null)
            {
                return false;
            }

            var vrsLen = verseLettersObjs.Length;
            GameObject colorG = selLtrObj;
            bool isTrue = false;
            var itemShcrt = selLtrObj.GetComponent<ItemAnim>();
            var itemId = itemShcrt.itemId;
            var char0 = itemShcrt.text[0];
            // If the waiting slot is punctuation or has idMark -1, the write moves forward one
            // slot, and one more if that one is punctuation too; selLtrObj follows.
            if (itemShcrt.isPunctuation || itemShcrt.idMark == -1)
            {
                itemId++;
                var punctScrt = verseLettersObjs[itemId].GetComponent<ItemAnim>();
                char0 = punctScrt.text[0];
                if (punctScrt.isPunctuation)
                {
                    itemId++;
                    char0 = verseLettersObjs[itemId].GetComponent<ItemAnim>().text[0];
                }
                colorG = selLtrObj = verseLettersObjs[itemId];
            }
            // Only the first character of the input is compared with the slot's letter.
            if (inputLtr[0] == char0)
            {
                isTrue = true;
            }

            else
            {
                isTrue = false;
            }
            // Kept to see later whether the cursor moved; sound and marking happen only then.
            var nPrevChr = currentLetterIndex;
            // tag1 keeps the entered letter; elsewhere a slot counts as filled when its text
            // equals tag1, and SaveResult writes tag1.
            selLtrObj.GetComponent<ItemAnim>().tag1 = inputLtr;
            SetCharacterVisible(verseLettersObjs[itemId], true, inputLtr);
            //сделал для двух символов правила пунктуации за 1 заход
            var vctMarks = new int[2] { -1, -2 };
            bool isDoubbledPunctuation = false;
            for (int i = 0; i < vctMarks.Length; i++)
            {
                if (itemId + vctMarks[i] >= 0 && itemId + vctMarks[i] < vrsLen && vctMarks[i] != 0)//если это знак препинания, то берем следующую букву
                {
                    itemShcrt = verseLettersObjs[itemId + vctMarks[i]].GetComponent<ItemAnim>();
                    if (itemShcrt != null && itemShcrt.isPunctuation && !itemShcrt.isSelected)
                    {
                        SetCharacterVisible(verseLettersObjs[itemId + vctMarks[i]], true, itemShcrt.text);
                        MarkLetterAsCorrect(verseLettersObjs[itemId + vctMarks[i]], color, true);
                        itemShcrt.isSelected = true;
                        itemShcrt.tag1 = itemShcrt.text;
                    }
                    else
                    {
                        i++;
                    }
                }
            }


            // Steps over punctuation and spaces after the letter, advancing currentLetterIndex
            // once per slot. A mark is revealed now only if the slot after it is not a letter; one
            // followed directly by a letter is left for that letter's before-check. For e, a
            // comma, a space, then a: the comma is revealed, the space skipped, and the cursor
            // advances twice.
            if (itemId + 1 < vrsLen)//если след. за выбраным словом буква блок то пропускаем его
            {
                int j = 1;
                itemShcrt = verseLettersObjs[itemId + j].GetComponent<ItemAnim>();
                char charLtr = itemShcrt.text[0];
                while (itemShcrt.isPunctuation || TextUtils.IsSpaceMark(charLtr))
                {
                    if (itemId + j < vrsLen)
                    {
                        currentLetterIndex++;
                        // The look-ahead index is capped at the last slot.
                        var charLtrNext = verseLettersObjs[itemId + j + 1 > vrsLen - 1 ? vrsLen - 1 : itemId + j + 1].GetComponent<ItemAnim>().text[0];
                        if (!TextUtils.IsSpaceMark(charLtr) && !char.IsLetter(charLtrNext))//ставил тру цвета знаков препинания если перед ним нет или не должно быть букв и нет пробела
                        {
                            SetCharacterVisible(verseLettersObjs[itemId + j], true, itemShcrt.text);
                            MarkLetterAsCorrect(verseLettersObjs[itemId + j], color, true);
                            itemShcrt.isSelected = true;
                            itemShcrt.tag1 = itemShcrt.text;
                        }
                        ++j;
                        if (itemId + j < vrsLen)
                        {
                            itemShcrt = verseLettersObjs[itemId + j].GetComponent<ItemAnim>();
                            charLtr = itemShcrt.text[0];
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }

            selLtrObj.GetComponent<ItemAnim>().isSelected = true;

            // Looks forward from the cursor for the next letter with text that is not punctuation
            // and whose text differs from tag1, i.e. still unfilled. When one is found, the cursor
            // and selLtrObj move there and the letter is added to wordCheck.
            bool getNextLtr = false;
            if (currentLetterIndex < vrsLen - 1)
            {
                getNextLtr = true;
                if (currentLetterIndex < vrsLen)
                {
                    for (int i = currentLetterIndex + 1; i < vrsLen; i++)
                    {
                        if (i < vrsLen)
                        {
                            var itmScrt = verseLettersObjs[i].GetComponent<ItemAnim>();
                            var txt = itmScrt.text;
                            var tag = itmScrt.tag1;
                            if (txt != string.Empty && !itmScrt.isPunctuation && txt != tag)
                            {
                                currentLetterIndex = i;
                                getNextLtr = false;
                                break;
                            }
                        }
                    }
                }
                if (!getNextLtr)
                {
                    selLtrObj = verseLettersObjs[currentLetterIndex];
                    wordCheck += inputLtr;
                    if (startIdMark >= 0 && wordCheck == words[startIdMark] && CurrStatus != TaskResult.Status.Done)//CurrStatus != TaskResult.Status.Done обязательно иначе цикл может закрутить
                    {
                        CheckAllCorrect();
                    }
                }
                else
                {
                    // With no unfilled letter ahead, a cursor on the last slot is reset to -1 and
                    // progress is checked; CheckAllCorrect then searches again from the start.
                    if (currentLetterIndex == vrsLen - 1)
                    {
                        currentLetterIndex = -1;
                    }
                    CheckAllCorrect();
                }
            }
            else
            {
                CheckAllCorrect();
            }
            // Feedback is given only when the cursor moved: a matching letter plays a note, is
            // marked correct in the cell colour and stops the hint, while a mismatch plays the
            // failure sound and is marked incorrect. The view then scrolls to the slot now
            // waiting.
            if (currentLetterIndex != nPrevChr)
            {
                if (isTrue)
                {
                    CyvibexController.soundControl.PlayRandomAudio(CyvibexController.soundControl.notes, "xylophone_");
                    MarkLetterAsCorrect(colorG, color, true);
                    StopHintHelper();
                }
                else
                {
                    CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.failureClip);
                    TextByLetters.MarkLetterAsIncorrect(colorG);
                }
                if (selLtrObj != null)
                {
                    TextByLetters.ScrollToLetterVerse(selLtrObj);
                }
            }
            return isDoubbledPunctuation;
        }

        /// <summary>
        /// Marks the letter as correct.
        /// </summary>
        /// <param name="letterObj">Letter object.</param>
        /// <param name="color">Color.</param>
        /// <param name="isSetViewed">If set to <c>true</c> is set viewed.</param>
        protected override void MarkLetterAsCorrect(GameObject letterObj, Color color, bool isSetViewed = true)
        {

            // Each channel is doubled and capped at 1 with alpha 0.9, a milder lift than the ×5 in
            // MarkLetterAsWord: 0.4 becomes 0.8 and 0.7 becomes 1. The colour is faded in.
            var redC = color.r * 2;
            color.r = redC > 1 ? 1 : redC;
            var greenC = color.g * 2;
            color.g = greenC > 1 ? 1 : greenC;
            var blueC = color.b * 2;
            color.b = blueC > 1 ? 1 : blueC;
            color.a = 0.9f;
            FadeColor(letterObj.GetComponent<tk2dSlicedSprite>(), color);
            letterObj.GetComponent<ItemAnim>().isMarked = true;
            // The task is flagged as viewed only from the Default status.
            if (isSetViewed && CurrStatus == TaskResult.Status.Default)
            {
                SetViewed();
            }
        }

        /// <summary>
        /// Sets the arrow.
        /// </summary>
        private void SetArrow()
        {
            // Builds the arrow from three sprites: a line per column except the last, a bend
            // joining each pair of neighbouring columns, and a head on the last column. Spacing is
            // measured from placed cells: width from cells 0 and 1, height from cell 0 and the
            // first cell of row two, so the grid needs at least two columns and two rows.
            var scaleLtr = coloredLettersObjs[0].transform.localScale.x;
            var widthLtrs = Mathf.Abs(coloredLettersObjs[1].transform.position.x - coloredLettersObjs[0].transform.position.x);//первая и вторая букви размер = ширина буквы
            var heighLtrs = Mathf.Abs(coloredLettersObjs[letterColumCount].transform.position.y - coloredLettersObjs[0].transform.position.y);//высота буквы насколько считаем количество столбцов
            var slicedSpriteArrowPart1 = Instantiate(prefArrow).GetComponent<tk2dSlicedSprite>();//лінія - прямой путь
            var slicedSpriteArrowPart2 = Instantiate(prefArrow).GetComponent<tk2dSlicedSprite>();//дуга - обратный путь
            var slicedSpriteArrowPart3 = Instantiate(prefArrow).GetComponent<tk2dSlicedSprite>();//пика - возможное вершина стрелы
            var arrowPairColorsLine = new tk2dSlicedSprite[] { slicedSpriteArrowPart1, slicedSpriteArrowPart2, slicedSpriteArrowPart3 };

            // Uses the shared play-area colour, or white when none is set.
            var arrowColor = (TaskMemorizeBaseScript.playAreaElementColor == default(Color)) ? Color.white : TaskMemorizeBaseScript.playAreaElementColor;
            foreach (var item in arrowPairColorsLine)
            {
                item.color = arrowColor;
            }

            #region line arrow 
            slicedSpriteArrowPart1.name = "Arrow_line";
            slicedSpriteArrowPart1.SetSprite("Arrow_line");
            var widthSprite = 35;//ширина линии
            // The line spans from the first to the last row of a column; dividing by the cell
            // scale cancels the y scale applied later.
            slicedSpriteArrowPart1.dimensions = new Vector2(widthSprite, heighLtrs * (iRowCount - 1) / scaleLtr);
            slicedSpriteArrowPart1.SetBorder(0, 0.12f, 0, 0.12f);
            slicedSpriteArrowPart1.transform.SetParent(coloredLettersObjs[0].transform.parent);
            var positionArrowPart1 = coloredLettersObjs[0].transform.localPosition;
            // Two units further along z than the cell, as for every arrow piece.
            positionArrowPart1.z += 2;
            slicedSpriteArrowPart1.transform.localPosition = positionArrowPart1;
            #endregion

            #region bend
            slicedSpriteArrowPart2.name = "Arrow_bend";
            slicedSpriteArrowPart2.SetSprite("Arrow_bend");
            var widthBend = 185; var heightBend = 103;//дуга                                                                                                                                                                                                        
            slicedSpriteArrowPart2.dimensions = new Vector2(widthBend, heightBend);
            slicedSpriteArrowPart2.SetBorder(0, 0, 0, 0);
            slicedSpriteArrowPart2.transform.SetParent(coloredLettersObjs[0].transform.parent);

            var rotateQt = slicedSpriteArrowPart2.transform.localRotation.eulerAngles;
            // The first bend is flipped about the x axis and is later placed below the bottom row.
            rotateQt = new Vector3(180, 0, 0);
            slicedSpriteArrowPart2.transform.localRotation = Quaternion.Euler(rotateQt);
            #endregion

            #region pike arrow
            //самый последний луч 
            slicedSpriteArrowPart3.name = "Arrow_pike";
            slicedSpriteArrowPart3.SetSprite("Arrow_pike");
            var widthLine = 113; var heightPike = 120f;//пика
            slicedSpriteArrowPart3.dimensions = new Vector2(widthLine, heightPike);
            slicedSpriteArrowPart3.SetBorder(0, 0.92f, 0, 0);
            slicedSpriteArrowPart3.transform.SetParent(coloredLettersObjs[0].transform.parent);


            var offsetPike = heighLtrs * (iRowCount - 1);
            // Head length is a full column by default. lastArrowRow is the letter count of the
            // last column: visible count modulo the cells of all earlier columns. If that column
            // is not full, the head covers only those letters: with 4 rows, 3 columns and 10
            // letters, 10 % 8 = 2, so it spans one row gap.
            var lastArrowRow = coloredLetterVisibleCount % (iRowCount * (letterColumCount - 1));
            if (iRowCount - lastArrowRow != 0)
            {
                offsetPike = heighLtrs * (coloredLetterVisibleCount % (iRowCount * (letterColumCount - 1)) - 1);
            }




            // The head starts at the last column's top cell. With an even column count the last
            // column has an odd index, so the path climbs it; the head then starts at the bottom
            // row and is flipped vertically.
            var position = coloredLettersObjs[letterColumCount - 1].transform.localPosition;
            if (letterColumCount % 2 == 0)
            {

                position.y -= heighLtrs * (iRowCount - 1);
                slicedSpriteArrowPart3.transform.localScale = new Vector3(1, -1, 1);
            }
            position.z += 2;
            slicedSpriteArrowPart3.transform.localPosition = position;
            // Height is the covered span without scale, plus 120 for the head, 33 for its tip,
            // plus 5% of rows times row height.
            slicedSpriteArrowPart3.dimensions = new Vector2(widthLine, offsetPike / scaleLtr + heightPike + 33f + iRowCount * heighLtrs * 0.05f);//высота прямой + высота пики 120 + длина острого наконечника 33
            #endregion

            // One horizontal factor sizes the bend to 1.146 times the column spacing; lines and
            // head use it for width and the cell scale for height, while the bend uses it on both
            // axes.
            var scaleY = 1.146f * widthLtrs / slicedSpriteArrowPart2.GetBounds().size.x;
            slicedSpriteArrowPart1.scale = new Vector3(scaleY, scaleLtr, 1);
            slicedSpriteArrowPart2.scale = Vector3.one * scaleY;
            slicedSpriteArrowPart3.scale = new Vector3(scaleY, scaleLtr, 1);
            // offsetHeight sets how far below the bottom row the bend sits, in bend heights: area
            // height over twice cell 0's local y, minus 0.21, clamped to 0.9–1.2.
            var offsetHeight = coloredLettersObjs[0].transform.parent.GetComponent<BoxCollider>().size.y / (coloredLettersObjs[0].transform.localPosition.y * 2) - 0.21f;//с возможностями девайса связан
            offsetHeight = Mathf.Clamp(offsetHeight, 0.9f, 1.2f);
            // The first bend is centred between columns 0 and 1, below column 0's bottom cell.
            var positionBend = coloredLettersObjs[0].transform.localPosition;
            positionBend.x += (widthLtrs) / 2;
            positionBend.y -= heighLtrs * (iRowCount - 1);
            positionBend.y -= (slicedSpriteArrowPart2.GetBounds().size.y) * offsetHeight;
            positionBend.z += 2;
            slicedSpriteArrowPart2.transform.localPosition = positionBend;


            // Columns 1 to columns − 2 get a line and a bend cloned from the first. Even columns:
            // line from the top row, unrotated, bend below, as for column 0. Odd columns: line
            // from the bottom row flipped to point up, bend flipped above the top row. Each bend
            // is shifted i column widths right, joining column i to i + 1; the last column has the
            // head instead.
            for (int i = 1; i < (letterColumCount - 1); i++)
            {
                var slicedSpriteArrowPart1Cln = Instantiate(slicedSpriteArrowPart1);
                var slicedSpriteArrowPart2Cln = Instantiate(slicedSpriteArrowPart2);

                slicedSpriteArrowPart1Cln.transform.SetParent(coloredLettersObjs[0].transform.parent);
                slicedSpriteArrowPart2Cln.transform.SetParent(coloredLettersObjs[0].transform.parent);
                var lineLocalPos = coloredLettersObjs[i].transform.localPosition;
                lineLocalPos.z += 2;
                var posBendClone = slicedSpriteArrowPart2.transform.localPosition;
                var rotateQtLine = slicedSpriteArrowPart1Cln.transform.localRotation.eulerAngles;
                if (i % 2 == 0)
                {
                    lineLocalPos.y = coloredLettersObjs[0].transform.localPosition.y;
                    rotateQtLine = new Vector3(0, 0, 0);
                }
                else
                {
                    lineLocalPos.y = coloredLettersObjs[0].transform.localPosition.y - heighLtrs * (iRowCount - 1);
                    rotateQtLine = new Vector3(180, 0, 0);
                    slicedSpriteArrowPart2Cln.transform.localScale = new Vector3(1, -1, 1);
                    posBendClone.y = (coloredLettersObjs[0].transform.localPosition.y) + (slicedSpriteArrowPart2.GetBounds().size.y) * offsetHeight;
                }
                posBendClone.x += widthLtrs * i;
                slicedSpriteArrowPart2Cln.transform.localPosition = posBendClone;
                slicedSpriteArrowPart1Cln.transform.localRotation = Quaternion.Euler(rotateQtLine);
                slicedSpriteArrowPart1Cln.transform.localPosition = lineLocalPos;
                slicedSpriteArrowPart1Cln.dimensions = new Vector2(widthSprite, heighLtrs * (iRowCount - 1) / scaleLtr);
                slicedSpriteArrowPart1Cln.scale = new Vector3(scaleY, scaleLtr, 1);
            }

            //регулировка первой линии стрелы 
            var correctLinel = slicedSpriteArrowPart1.transform.localPosition;
            correctLinel.y += 0.9f * slicedSpriteArrowPart2.GetBounds().size.y;
            slicedSpriteArrowPart1.transform.localPosition = correctLinel;
            slicedSpriteArrowPart1.dimensions = new Vector2(widthSprite, (heighLtrs * (iRowCount - 1) + 0.9f * slicedSpriteArrowPart2.GetBounds().size.y) / scaleLtr);
        }

        /// <summary>
        /// Gets the index letter for writing first in vearse of Text By Letters.
        /// </summary>
        /// <returns>The inx letter.</returns>
        int GetInxLetter()
        {
            // Index of the first visible, non-punctuation verse letter still unfilled (text
            // differs from tag1), or -1 when all are filled.
            int nIdx = -1;
            for (int i = 0; i < verseLettersObjs.Length; i++)
            {
                if (verseLettersObjs[i].GetComponent<MeshRenderer>().enabled && verseLettersObjs[i].GetComponent<ItemAnim>().text != verseLettersObjs[i].GetComponent<ItemAnim>().tag1
                    && !verseLettersObjs[i].GetComponent<ItemAnim>().isPunctuation)
                {
                    nIdx = i;
                    break;
                }
            }
            return nIdx;
        }

        /// <summary>
        /// Coroutine to postpone the next hit
        /// </summary>
        /// <returns>The next hit.</returns>
        IEnumerator DelayNextHit()
        {
            isHitW = true;
            yield return new WaitForSeconds(0.01f);
            selColorItemScrt.ScaleObjCurrentTo(0.001f, 5);
            selColorItemScrt.ScaleObjToDefault(5, 3f);
            StartCoroutine(SetNewColorLetter(selColorItemScrt));
            selColorItemScrt = null;
            yield return new WaitForSeconds(0.1f);
            isHitW = false;
        }

        /// <summary>
        /// Coroutine to set new color letter (set all same before and after propagate new colors)
        /// </summary>
        /// <returns>The new color letter.</returns>
        /// <param name="colorItemScrt">Color item script.</param>
        IEnumerator SetNewColorLetter(ItemAnim colorItemScrt)
        {
            var selCh = colorItemScrt.GetComponentInChildren<ISunText>().text;
            int iCountLetter = -1;
            foreach (var item in coloredLettersObjs)
            {
                if (item.GetComponentInChildren<UiText>().text == selCh)
                {
                    iCountLetter++;
                }
            }
            yield return new WaitForSeconds(0.2f);
            var newCh = strABC[UnityEngine.Random.Range(0, strABC.Length - 1)];
            colorItemScrt.text = newCh.ToString();
            if (iCountLetter > 0)
            {
                colorItemScrt.GetComponentInChildren<UiText>().text = newCh.ToString();
            }
            var colorId = UnityEngine.Random.Range(0, 7);
            colorItemScrt.SetColorScore_8(colorId, ItemAnim.ScoreObjType.Bubble);
            yield return new WaitForSeconds(0.01f);
            LetterZoom.Deactivate();
        }

        /// <summary>
        /// Gets the helper points for show pitch.
        /// </summary>
        /// <returns>The helper points.</returns>
        /// <param name="isStarsFly">If set to <c>true</c> is stars fly.</param>
        protected override List<int> GetHelperPoints(bool isStarsFly = false)
        {
            // Builds the hint path for the first unfilled word, or null when every word is filled.
            var idMark = GetNextNotMarkWord();
            if (idMark == -1) return null;


            // Top-row cells except cell 0, plus the whole bottom row: the rows where the snake
            // turns.
            var pointsAtBend = new List<int>();//все крайние горизонтальные верхние и нижние бигуди 
            var coloredLtrIdx = letterColumCount * iRowCount - letterColumCount;
            for (int i = 0; i < letterColumCount; i++)
            {
                if (i != 0)//кроме первого
                {
                    pointsAtBend.Add(i);
                }
                var n = coloredLtrIdx + i;
                if (n < letterColumCount * iRowCount)
                {
                    pointsAtBend.Add(n);
                }
            }
            // The word's cells in path order, via arrowIndxs.
            var arrow = new List<int>();//все буквы chr которые связаны со стрелой 
            for (int i = 0; i < arrowIndxs.Length; i++)
            {
                if (coloredLettersObjs[arrowIndxs[i]].GetComponent<ItemAnim>().idMark == idMark)
                {
                    arrow.Add(arrowIndxs[i]);
                }
            }
            //список оставляем только углы бигуди
            List<int> arrowFrn = null;
            // Keeps the first cell, each cell on a turn row and the last cell, so the hand moves
            // straight between turns. With 4 rows and 3 columns the path runs 0, 3, 6, 9, 10, 7,
            // 4, 1, 2…; a word on path positions 2–5 covers 6, 9, 10, 7 and yields 6, 9, 10, 7.
            if (arrow.Count > 0)
            {
                arrowFrn = new List<int>();
                arrowFrn.Add(arrow[0]);
                for (int i = 0; i < arrow.Count; i++)
                {
                    if (pointsAtBend.Contains(arrow[i]))
                    {
                        arrowFrn.Add(arrow[i]);
                    }
                }
                if (!arrowFrn.Contains(arrow[arrow.Count - 1]))
                {
                    arrowFrn.Add(arrow[arrow.Count - 1]);
                }
            }
            // Null when the word has no cells.
            return arrowFrn;
        }

        /// <summary>
        /// Gets the next not mark word.
        /// </summary>
        /// <returns>The next not mark word.</returns>
        int GetNextNotMarkWord()
        {
            // Word of the first visible verse letter not yet filled, or -1.
            int idMark = -1;
            for (int i = 0; verseLettersObjs != null && i < verseLettersObjs.Length; i++)
            {
                if (verseLettersObjs[i] == null) continue;
                var isc = verseLettersObjs[i].GetComponent<ItemAnim>();
                var mrsd = verseLettersObjs[i].GetComponent<MeshRenderer>();
                if (isc != null && mrsd != null && mrsd.enabled && (isc.text != isc.tag1))
                {
                    if (!(isc != null)) break;
                    idMark = isc.idMark;
                    break;
                }
            }
            return idMark;
        }

        /// <summary>
        /// Overides the anim helper.
        /// </summary>
        /// <returns><c>true</c>, if helper was animed, <c>false</c> otherwise.</returns>
        protected override bool AnimHelper()
        {
            if (!base.AnimHelper())
            {
                return false;
            }
            // A null path means nothing is left, and a pause also stops the hand; both return
            // false. Cell indices become world positions for the hand animation, and an empty list
            // stops it but still returns true.
            var points = GetHelperPoints();
            if (points == null || _pause)
            {
                Utils.HandHelper.AnimHelperStop();
                return false;
            }

            if (points.Count > 0)
            {
                var posPoints = new Vector3[points.Count];
                for (int i = 0; i < points.Count; i++)
                {
                    posPoints[i] = coloredLettersObjs[points[i]].transform.position;
                }
                Utils.HandHelper.Instance.AnimHelperPath(posPoints, true, 0.5f);
            }
            else
            {
                Utils.HandHelper.AnimHelperStop();
            }
            return true;
        }

        /// <summary>
        /// Checks if all were correct.
        /// </summary>
        /// <returns><c>true</c>, if all correct was checked, <c>false</c> otherwize.</returns>
        /// <param name="isLoad">Load</param>
        bool CheckAllCorrect(bool isLoad = false)
        {
            // Re-seats the cursor on the first unfilled letter, points selLtrObj at it or null,
            // refreshes the answered count and notifies listeners; the task is finished when no
            // letter is left.
            StopHintHelper();
            bool isFinish = true;
            currentLetterIndex = GetInxLetter();
            if (currentLetterIndex > -1)
            {
                selLtrObj = verseLettersObjs[currentLetterIndex];
                isFinish = false;
            }
            else
            {
                selLtrObj = null;
            }
            SelectedAnswCount = GetSelectedWordCount(false);
            NotifyOnNewAnswerGiven(isFinish, isLoad);
            return isFinish;
        }


        /// <summary>
        /// Loads the result.
        /// </summary>
        protected override void LoadResult()
        {
            // Spaces are removed, then each visible verse letter consumes one character: anything
            // but '_' marks it filled with tag1 and tags it with the current word number. A hidden
            // letter ends a word, and the number advances only if that word restored a non-dash
            // letter. If the gap between words is hidden, 'GOD __' restores GOD as word 0 and ends
            // with idShow 1.
            var i = 0;
            var idShow = 0;
            bool isWNext = false;
            if (result != null && !string.IsNullOrEmpty(result.text))
            {
                resultChars = result.text.Replace(" ", "").ToCharArray();
                if (resultChars != null && i < resultChars.Length)
                {
                    for (int j = 0; j < verseLettersObjs.Length; j++)
                    {
                        var scrt = verseLettersObjs[j].GetComponent<ItemAnim>();
                        if (verseLettersObjs[j].GetComponent<MeshRenderer>().enabled && i < resultChars.Length)
                        {
                            if (resultChars[i] != '_')
                            {
                                scrt.isSelected = true;
                                scrt.tag1 = resultChars[i].ToString();
                                scrt.idMark = idShow;
                                if (!TextUtils.IsDashMark(scrt.text[0]))
                                {
                                    isWNext = true;
                                }
                            }
                            i++;
                        }
                        else
                        {
                            if (isWNext)
                            {
                                idShow++;
                            }
                            isWNext = false;
                        }
                    }
                    if (isWNext)
                    {
                        idShow++;
                    }
                }
            }
            // Cells of each restored word get their word colour and are locked.
            for (int k = 0; k < idShow; k++)
            {
                for (int j = 0; j < coloredLettersObjs.Length; j++)
                {
                    var scrt = coloredLettersObjs[j].GetComponent<ItemAnim>();
                    if (scrt.idMark == k)
                    {
                        var n = scrt.idMark < 7 ? scrt.idMark : scrt.idMark - Mathf.FloorToInt((float)scrt.idMark / (float)7) * 7;
                        scrt.SetColorScore_8(n, ItemAnim.ScoreObjType.Bubble);
                        scrt.isSelected = true;
                    }
                }
            }
            // The next expected word follows the last restored one.
            iLastIdMark = idShow - 1;
            if (idShow > 0)
            {
                // Progress is re-evaluated only when at least one word was restored.
                CheckAllCorrect(true);
            }
            if (selLtrObj != null)
            {
                TextByLetters.ScrollToLetterVerse(selLtrObj);
            }
        }

        /// <summary>
        /// Saves the result.
        /// </summary>
        public override void SaveResult()
        {

            // Nothing is saved in preview mode or before loading finishes.
            if (PreviewMode || !_loaded)
            {
                return; //don't save result in preview mode
            }

            if (task == null)
            {
                Debug.LogWarning("no current task init, can't save result!");
                return;
            }
            // Queued letters are written first, so words still animating appear in the saved text.
            BeforeSaveTask();
            //create result string
            string verseStr = "";
            // One character per verse letter: tag1 for a filled slot, a space for idMark -1 and
            // '_' for an empty one; LoadResult reads this back after stripping the spaces.
            if (verseLettersObjs != null)
            {
                for (int i = 0; i < verseLettersObjs.Length; i++)
                {
                    var letterScr = verseLettersObjs[i].GetComponent<ItemAnim>();
                    var value = letterScr.tag1;
                    if (letterScr.isSelected)
                    {
                        verseStr += value;
                    }
                    else if (letterScr.idMark == -1)
                    {
                        verseStr += " ";
                    }
                    else
                    {
                        verseStr += "_";
                    }
                }
            }

            TaskMemorizeKeyVerseResult result = new TaskMemorizeKeyVerseResult(task.taskId);
            result.text = verseStr;
            SaveCurrentResult(result);
        }
    }
}
