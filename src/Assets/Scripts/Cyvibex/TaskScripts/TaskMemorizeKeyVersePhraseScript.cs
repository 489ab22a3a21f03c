/*
 * Runs a word-search style memorization task. The verse is split into uppercase words, a grid of
 * letter tiles is filled with shuffled verse letters, and words are then written into free tiles
 * one at a time, along a straight line or a line with one right-angle bend. The player drags
 * across rows and columns, and on release the traced letters are compared with the words; a match
 * for the current verse word, or for the next word while an earlier match is still animating, is
 * queued in groupCells. EffectSetLetter drains that queue: it flies tile clones into the verse,
 * refreshes the used tiles, reveals nearby punctuation and places one new word per completed word.
 * Tile ownership is shared through ItemAnim.idMark, which holds the placed word's index or -1 for
 * a free tile, and helperPathMap keeps each placed word's first, bend and last tile for the hand
 * hint. Progress is saved as one character per visible verse letter, with '_' for missing ones,
 * and LoadResult reads that format back.
 */
namespace Cyvibex.TaskScripts
{
    using DG.Tweening;
    using Cyvibex;
    using Cyvibex.Models.Results;
    using Cyvibex.TaskScripts.Common;
    using Cyvibex.Utils;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using TaskUtils = Cyvibex.TaskScripts.Common.TaskUtils;
    using UnityEngine;

    public class TaskMemorizeKeyVersePhraseScript : TaskMemorizeBaseScript
    {
        /// <summary>
        /// Distinct letters of the formatted verse: the filler pool for the grid and the source of
        /// replacement letters for tiles that have been used.
        /// </summary>
        private string strABC = "";
        /// <summary>
        /// Word index → character positions of that word in the verse text after parentheses are
        /// removed, used as indices into verseLettersObjs; "In the" gives 0→[0,1] and 1→[3,4,5].
        /// </summary>
        private Dictionary<int, List<int>> wordIdxVerseGrid = new Dictionary<int, List<int>>();
        /// <summary>
        /// Formatted, uppercased words; their indices are the word ids stored in tile idMark values
        /// and used as helperPathMap keys.
        /// </summary>
        private string[] words;
        /// <summary>
        /// Running totals of word lengths; for "IN", "THE", "LORD" it holds 2, 5, 9.
        /// </summary>
        private int[] iIdxWords;
        private int letterRowCount;
        /// <summary>
        /// gridMap[column, row] gives the tile index in coloredLettersObjs; it is filled row by
        /// row, so gridMap[c, r] = r * letterColumCount + c.
        /// </summary>
        private int[,] gridMap;
        /// <summary>
        /// Orientation the next placement tries first: true scans rows, false scans columns. It is
        /// flipped after each placement, so consecutive words alternate.
        /// </summary>
        private bool isRowCheck = true;
        /// <summary>
        /// Word index → tile indices for the hand hint: the first tile, the bend tile when the path
        /// turns, and the last tile.
        /// </summary>
        private Dictionary<int, List<int>> helperPathMap = new Dictionary<int, List<int>>();
        /// <summary>
        /// Index of the next word to place. It only moves forward, and LoadResult sets it to the
        /// number of restored words.
        /// </summary>
        private int idxFillWord;
        private int wordLengthMax = 1;
        /// <summary>
        /// Drag anchor: the tile where the current straight segment of the selection starts; it
        /// moves to pointIdLast after each segment.
        /// </summary>
        private int pointIdFirst;
        private int pointIdLast;
        /// <summary>
        /// Tiles selected in the current drag, in traced order, plus the verse index the group
        /// writes to once it has been matched.
        /// </summary>
        private GroupCells itemGCells;
        /// <summary>
        /// Local position of the last tile handled during the drag, so hovering one tile over many
        /// frames adds nothing.
        /// </summary>
        private Vector3 posLetterLast;
        /// <summary>
        /// Blink coroutine started by a failed word; it clears itself when done and is stopped by a
        /// new press or by EffectSetLetter.
        /// </summary>
        private Coroutine effectCoroutine;
        private Coroutine ShowFirstHelpEffectCo;

        /// <summary>
        /// Places the first three words so the grid starts with three words to find; each
        /// successful unforced call advances idxFillWord.
        /// </summary>
        protected override void OnRunTask()
        {
            base.OnRunTask();
            this.FillNewWordInGrid(-1);
            this.FillNewWordInGrid(-1);
            this.FillNewWordInGrid(-1);
        }

        /// <summary>
        /// Builds the letter grid inside parentArea and returns its tiles, or returns null when
        /// there is no parent area. Sizing starts from TaskUtils for about 30 cells in 95% of the
        /// collider width, and tiles begin with shuffled verse letters that words are later written
        /// over.
        /// </summary>
        protected override GameObject[] SetColoredButtonArea(GameObject parentArea, string verseStrFormated, string missingLetters)
        {
            if (parentArea == null)
            {
                return null;
            }
            base.SetColoredButtonArea(parentArea, verseStrFormated, missingLetters);
            Vector2 big = new Vector2(parentArea.GetComponent<BoxCollider>().size.x * 0.95f, parentArea.GetComponent<BoxCollider>().size.y);
            Rect rect = new Rect(0f, 0f, big.x, big.y);
            string str = verseStrFormated;
            this.words = str.Split(TextUtils.spaceChars, StringSplitOptions.RemoveEmptyEntries);
            this.wordLengthMax = 1;
            for (int i = 0; i < this.words.Length; i++)
            {
                if (this.words[i].Length > this.wordLengthMax)
                {
                    this.wordLengthMax = this.words[i].Length;
                }
            }
            List<string> list = new List<string>();
            for (int j = 0; j < this.words.Length; j++)
            {
                // Both the words and the whole verse go through GetFormatedString; the words are
                // also uppercased, and CheckWord compares traced tile text against these uppercase
                // forms.
                this.words[j] = this.GetFormatedString(this.words[j]).ToUpperS();
                list.Add(this.words[j]);
            }
            this.words = list.ToArray();
            this.iIdxWords = new int[this.words.Length];
            for (int k = 0; k < this.words.Length; k++)
            {
                if (k == 0)
                {
                    this.iIdxWords[k] = this.words[k].Length;
                }
                else
                {
                    this.iIdxWords[k] = this.iIdxWords[k - 1] + this.words[k].Length;
                }
            }
            str = this.GetFormatedString(str);
            int num2 = 30;
            int count = 0;
            this.strABC = TextUtils.GetNotDuplicateLetters(str);
            Vector2 simpleOptColRowCount = TaskUtils.GetSimpleOptColRowCount(new Vector2(rect.width, rect.height), num2);
            this.letterColumCount = (int) simpleOptColRowCount.x;
            this.letterRowCount = (int) simpleOptColRowCount.y;
            num2 = this.letterColumCount * this.letterRowCount;
            // Both counts grow together while wordLengthMax + 2 exceeds rows + columns; with a
            // 10-letter word, a 6×5 grid (11) becomes 7×6 (13).
            while ((this.wordLengthMax + 2) > (this.letterRowCount + this.letterColumCount))
            {
                this.letterRowCount++;
                this.letterColumCount++;
            }
            num2 = this.letterColumCount * this.letterRowCount;
            // The pool is the formatted verse followed by enough copies of strABC to reach num2
            // characters; for num2 = 42 and 10 distinct letters, 42 / 10 + 1 = 5 copies are added,
            // then the first 42 characters are kept and shuffled.
            for (int m = 0; m < (((num2 - count) / this.strABC.Length) + 1); m++)
            {
                str = str + this.strABC;
            }
            str = str.Substring(0, num2 - count);
            str = TaskUtils.RandomString(str);
            // With count at 0 the inserted run of spaces is empty, so the string is rejoined
            // unchanged.
            str = str.Substring(0, this.letterColumCount - count) + new string(' ', count) + str.Substring(this.letterColumCount - count);
            GameObject obj2 = (GameObject) Resources.Load("Prefabs/Tasks/Common/prefLetter3");
            this.coloredLettersObjs = TaskUtils.CreateLettersToArea(obj2, "coloredLetters", parentArea, rect, str.ToCharArray(), true, this.letterColumCount, new Vector2((CyvibexController.ScreenWidth / 100f) * 2f, (CyvibexController.ScreenHeight / 100f) * 2f), -10f, true, false, 0.8f, false, -1, ItemAnim.ScoreObjType.Gem, true, false);
            int num3 = 0;
            this.gridMap = new int[this.letterColumCount, this.letterRowCount];
            for (int n = 0; n < this.letterRowCount; n++)
            {
                for (int num5 = 0; num5 < this.letterColumCount; num5++)
                {
                    this.gridMap[num5, n] = num3;
                    num3++;
                }
            }
            // idMark -1 marks a tile as free; FillNewWordInGrid writes only into tiles that still
            // hold -1.
            for (int num6 = 0; num6 < this.coloredLettersObjs.Length; num6++)
            {
                this.coloredLettersObjs[num6].GetComponent<ItemAnim>().idMark = -1;
            }
            this.AddWordLettersIdxs(verseStrFormated);
            return this.coloredLettersObjs;
        }

        /// <summary>
        /// Writes one word into free tiles. Without a forced index it places words[idxFillWord] and
        /// advances idxFillWord on success; with a forced index it re-places that word without
        /// advancing. Lines are tried from a random start, first straight (i = 0) and then with one
        /// bend (i = 1), each in both orientations. The whole search repeats up to rows + columns
        /// rounds before the word is given up.
        /// </summary>
        private void FillNewWordInGrid(int idxWordForce = -1)
        {
            // When the forced word is also the next unplaced one, the normal path places it and
            // advances idxFillWord; this call then continues unforced, so the following word is
            // placed as well.
            if (idxWordForce == this.idxFillWord)
            {
                this.FillNewWordInGrid(-1);
                idxWordForce = -1;
            }
            int index = (idxWordForce == -1) ? this.idxFillWord : idxWordForce;
            // Every word has been handled, so there is nothing to place.
            if (index >= this.words.Length)
            {
                return;
            }
            string str = this.words[index];
            // A word starting with a dash mark is never written to the grid; idxFillWord just
            // moves past it.
            if (str[0].IsDashMark())
            {
                this.idxFillWord++;
                return;
            }
            int num2 = str.Length;
            bool flag = false;
            bool flag2 = false;
            // num3 = 1 gives two passes of i: 0 allows only straight paths, and 1 allows one bend.
            int num3 = 1;
            List<int> list = new List<int>();
            int num4 = -1;
            int num5 = -1;
            int num6 = 0;
            bool flag3 = true;
            while (!flag)
            {
                for (int i = 0; i <= num3; i++)
                {
                    // Two passes per value of i; the second pass flips isRowCheck so the other
                    // orientation is tried, and that flip stays in effect.
                    int num8 = 2;
                    int num9 = 0;
                    int num10 = 0;
                    int num12 = 0;
                    while (num12 < num8)
                    {
                        if (num12 == 1)
                        {
                            this.isRowCheck = !this.isRowCheck;
                        }
                        // num9 is the number of lines and num10 the number of cells in each: rows
                        // of letterColumCount cells when scanning rows, otherwise columns of
                        // letterRowCount cells.
                        num9 = this.isRowCheck ? this.letterRowCount : this.letterColumCount;
                        num10 = this.isRowCheck ? this.letterColumCount : this.letterRowCount;
                        // Lines are visited from a random one with wrap-around; with 5 lines and a
                        // start of 3, the order is 3, 4, 0, 1, 2.
                        int num13 = UnityEngine.Random.Range(0, num9);
                        for (int j = 0; j < num9; j++)
                        {
                            int num15;
                            if ((num13 + j) < num9)
                            {
                                num15 = num13 + j;
                            }
                            else
                            {
                                num15 = j - (num9 - num13);
                            }
                            bool flag4 = false;
                            int num16 = 0;
                            // The first leg always starts at cell 0 of the line and takes the
                            // word's letters in order while cells are free; num5 remembers the
                            // last cell of that leg as the possible bend.
                            for (int k = 0; k < num2; k++)
                            {
                                if (list.Count == num2)
                                {
                                    break;
                                }
                                if (k < num10)
                                {
                                    int num18 = this.isRowCheck ? this.gridMap[k, num15] : this.gridMap[num15, k];
                                    if (this.coloredLettersObjs[num18].GetComponent<ItemAnim>().idMark == -1)
                                    {
                                        list.Add(num18);
                                        if (list.Count == num2)
                                        {
                                            break;
                                        }
                                        num5 = num18;
                                    }
                                    else
                                    {
                                        flag4 = true;
                                    }
                                }
                                else
                                {
                                    flag4 = true;
                                }
                                // Position k is past the end of the line or holds a tile owned by
                                // another word.
                                if (flag4)
                                {
                                    bool flag5 = false;
                                    // On the straight-only pass, or when the very first cell is
                                    // blocked, this line is rejected.
                                    if ((i == 0) || (k == 0))
                                    {
                                        flag5 = true;
                                        list.Clear();
                                        break;
                                    }
                                    if (i > 0)
                                    {
                                        num16 = k;
                                        if (k == 0)
                                        {
                                            flag5 = true;
                                            break;
                                        }
                                        // num19 is the line position of the last free cell, where
                                        // the path turns to run across the lines.
                                        int num19 = k - 1;
                                        if (num19 >= num10)
                                        {
                                            flag5 = true;
                                            break;
                                        }
                                        int num20 = 0;
                                        // Forward leg: steps to higher line indices at position
                                        // num19, adding free tiles until the word is complete;
                                        // leaving the grid or meeting an owned tile fails the leg.
                                        // With a 5-letter word in row 2 where column 3 is owned,
                                        // columns 0–2 take three letters and rows 3 and 4 of
                                        // column 2 take the rest.
                                        for (int m = 0; m <= (num2 - num16); m++)
                                        {
                                            num20++;
                                            int num22 = num15 + num20;
                                            if (num22 >= num9)
                                            {
                                                flag5 = true;
                                                break;
                                            }
                                            int num23 = this.isRowCheck ? this.gridMap[num19, num22] : this.gridMap[num22, num19];
                                            if ((num22 < num9) && (this.coloredLettersObjs[num23].GetComponent<ItemAnim>().idMark == -1))
                                            {
                                                list.Add(num23);
                                                if (m == 0)
                                                {
                                                    num4 = num5;
                                                }
                                                if (list.Count != num2)
                                                {
                                                    continue;
                                                }
                                                flag5 = false;
                                            }
                                            else
                                            {
                                                flag5 = true;
                                            }
                                            break;
                                        }
                                        if (flag5)
                                        {
                                            // Removes the tiles added by the failed forward leg
                                            // (num20 also counts the failing step), then tries the
                                            // same turn toward lower line indices.
                                            list.RemoveRange(list.Count - (num20 - 1), num20 - 1);
                                            num20 = 0;
                                            for (int num25 = 0; num25 <= (num2 - num16); num25++)
                                            {
                                                num20++;
                                                int num26 = num15 - num20;
                                                if (num26 < 0)
                                                {
                                                    flag5 = true;
                                                    break;
                                                }
                                                int num27 = this.isRowCheck ? this.gridMap[num19, num26] : this.gridMap[num26, num19];
                                                if ((num26 >= 0) && (this.coloredLettersObjs[num27].GetComponent<ItemAnim>().idMark == -1))
                                                {
                                                    list.Add(num27);
                                                    if (num25 == 0)
                                                    {
                                                        num4 = num5;
                                                    }
                                                    if (list.Count != num2)
                                                    {
                                                        continue;
                                                    }
                                                    flag5 = false;
                                                }
                                                else
                                                {
                                                    flag5 = true;
                                                }
                                                break;
                                            }
                                            // A completed backward leg ends the letter loop with a
                                            // full list.
                                            if (list.Count == num2)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    // Both legs failed, so the line is abandoned with an empty
                                    // list.
                                    if (flag5)
                                    {
                                        list.Clear();
                                        break;
                                    }
                                }
                            }
                            // A non-empty list is always complete here, because every failure
                            // clears it.
                            if (list.Count > 0)
                            {
                                break;
                            }
                        }
                        if (list.Count > 0)
                        {
                            flag = true;
                            break;
                        }
                        num12++;
                    }
                    if (flag)
                    {
                        break;
                    }
                }
                // num6 counts full search rounds; each round picks new random starting lines.
                num6++;
                // After more than rows + columns rounds the word stays unplaced, and flag2 stops
                // idxFillWord from advancing. A "fillNewWordInGrid" event is sent with the grid
                // and word sizes.
                if (num6 > (this.letterRowCount + this.letterColumCount))
                {
                    flag = true;
                    flag2 = true;
                    list.Clear();
                    num4 = -1;
                    num5 = -1;
                    Dbg.Log("Don't find path for fill word!!!");
                    string str2 = "fillNewWordInGrid";
                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    parameters.Add("tryCount", num6);
                    parameters.Add("letterRowCount", this.letterRowCount);
                    parameters.Add("letterColumCount", this.letterColumCount);
                    parameters.Add("wordLengthMax", this.wordLengthMax);
                    parameters.Add("wordsCount", this.words.Length);
                    Main.SendEvent(str2, parameters);
                }
            }
            if (list.Count > 0)
            {
                // One random colour from 0–7 (the int form of Random.Range excludes its upper
                // bound) is used for every tile of the word. Each tile gets its letter and idMark
                // = index, which marks it as owned.
                int colorNum = UnityEngine.Random.Range(0, 8);
                for (int k = 0; k < str.Length; k++)
                {
                    char letter = str[k];
                    this.MarkColoredLetterAsSelect(list[k], index, letter.ToString(), colorNum, flag3);
                }
                // Hint path: the first tile, the bend tile if the path turned, and the last tile;
                // re-placing a word replaces its old entry.
                List<int> list3 = new List<int> {
                    list[0]
                };
                if (num4 > -1)
                {
                    list3.Add(num4);
                }
                list3.Add(list[list.Count - 1]);
                if (this.helperPathMap.ContainsKey(index))
                {
                    this.helperPathMap.Remove(index);
                }
                this.helperPathMap.Add(index, list3);
            }
            // Flips orientation so the next word starts with the other direction.
            if (this.isRowCheck)
            {
                this.isRowCheck = false;
            }
            else
            {
                this.isRowCheck = true;
            }
            // idxFillWord advances only after a successful unforced placement.
            if (!flag2 && (idxWordForce == -1))
            {
                this.idxFillWord++;
            }
        }

        /// <summary>
        /// Writes a word letter into a tile: the visible text, the ItemAnim.text that CheckWord
        /// reads, idMark set to the owning word, and the colour.
        /// </summary>
        private void MarkColoredLetterAsSelect(int idxCell, int idxWord, string sLetter, int colorNum, bool setColorDef = false)
        {
            this.coloredLettersObjs[idxCell].GetComponentInChildren<ISunText>().text = sLetter;
            this.coloredLettersObjs[idxCell].GetComponent<ItemAnim>().text = sLetter;
            this.coloredLettersObjs[idxCell].GetComponent<ItemAnim>().idMark = idxWord;
            this.coloredLettersObjs[idxCell].GetComponent<ItemAnim>().selItem = colorNum;
            this.coloredLettersObjs[idxCell].GetComponent<ItemAnim>().SetColorScore_8(colorNum, ItemAnim.ScoreObjType.Gem, setColorDef, null);
        }

        /// <summary>
        /// Groups runs of non-space characters into words keyed 0, 1, 2 and so on, using positions
        /// taken after parentheses are removed; repeated spaces create no empty key, so "  a  bc"
        /// gives 0→[2] and 1→[5,6].
        /// </summary>
        private void AddWordLettersIdxs(string textverse)
        {
            textverse = textverse.Replace("(", "").Replace(")", "");
            bool flag = false;
            int key = 0;
            List<int> list = new List<int>();
            for (int i = 0; i < textverse.Length; i++)
            {
                if (!textverse[i].IsSpaceMark())
                {
                    if (!flag)
                    {
                        flag = true;
                    }
                    list.Add(i);
                }
                else
                {
                    if (flag)
                    {
                        this.wordIdxVerseGrid.Add(key, list);
                        key++;
                        list = new List<int>();
                    }
                    flag = false;
                }
            }
            // A word that runs to the end of the text has no trailing space, so it is stored here.
            if (flag)
            {
                this.wordIdxVerseGrid.Add(key, list);
                key++;
            }
        }

        /// <summary>
        /// Verse letters can't be tapped; they are filled only by matched grid words.
        /// </summary>
        protected override void OnCreateVerseLetters()
        {
            this.TextByLetters.isClickable = false;
        }

        /// <summary>
        /// Shows or hides a verse letter's text and sets that text; the colour changes only when
        /// charColor differs from TaskUtils.colorZero.
        /// </summary>
        protected override void SetCharacterVisible(GameObject lettersObj, bool value, string text = "", Color charColor = new Color())
        {
            lettersObj.GetComponentInChildren<ISunText>().Visible = value;
            if (charColor != TaskUtils.colorZero)
            {
                lettersObj.GetComponentInChildren<ISunText>().color = charColor;
            }
            lettersObj.GetComponentInChildren<ISunText>().text = text;
        }

        /// <summary>
        /// When the hint is interrupted while a tile is held: if the pointer is still on that tile,
        /// the reference is dropped and the tile keeps its scale; otherwise the tile is scaled back
        /// first.
        /// </summary>
        protected override void OnInterruptHelper()
        {
            if (this.selColorItemScrt != null)
            {
                RaycastHit hit;
                Physics.Raycast(this.MainCamera.ScreenPointToRay(InputS.mousePosition), out hit, CyvibexController.RayDistance);
                if ((hit.collider != null) && (this.selColorItemScrt.gameObject == hit.collider.gameObject))
                {
                    this.selColorItemScrt = null;
                    return;
                }
                this.selColorItemScrt.ScaleObjToDefault(3, -1f);
                this.selColorItemScrt = null;
            }
        }

        /// <summary>
        /// Per-frame drag selection. A press on a tile starts a group anchored there. Once the
        /// pointer is more than 4 world units from the press point, hovered tiles extend the group
        /// along the anchor's row or column. Release checks the traced word.
        /// </summary>
        protected override void UpdateThis()
        {
            // The hand hint may animate only while no drag is in progress.
            this.isCanAnimHelper = !this.dragBegan;
            this.posMouseWorld = this.posDrag;
            if (InputS.GetMouseButtonDown(0) && (this.selColorItemScrt == null))
            {
                RaycastHit hit;
                Physics.Raycast(this.MainCamera.ScreenPointToRay(this.posMouse), out hit, CyvibexController.RayDistance);
                if ((hit.collider != null) && (hit.collider.name.IndexOf("coloredLetter") > -1))
                {
                    // A hand hint that is shown but idle is stopped, and tiles still highlighted
                    // from the previous group are restored.
                    if (HandHelper.isGameObject && !HandHelper.isAnimation)
                    {
                        HandHelper.AnimHelperStop(false);
                        if (this.itemGCells.tmpCells != null)
                        {
                            for (int j = 0; j < this.itemGCells.tmpCells.Count; j++)
                            {
                                this.itemDeselect(this.itemGCells.tmpCells[j]);
                            }
                            this.itemGCells.tmpCells.Clear();
                        }
                    }
                    // A running failure blink is stopped and the current verse word is left
                    // yellow.
                    if ((this.effectCoroutine != null) && (this.currentLetterIndex > -1))
                    {
                        if (this.effectCoroutine != null)
                        {
                            base.StopCoroutine(this.effectCoroutine);
                        }
                        this.MarkCurrentItem(false);
                        Dbg.Log("*** InputS.GetMouseButtonDown(0) if click on coloredLetter, Set color = CyvibexColors.Yellow", Color.magenta, false);
                    }
                    this.selColorItemScrt = hit.collider.GetComponent<ItemAnim>();
                    // A new group begins only on a tile whose isSelected is false.
                    if (!this.selColorItemScrt.isSelected)
                    {
                        this.itemGCells = new GroupCells();
                        this.itemGCells.tmpCells = new List<int>();
                        this.itemGCells.tmpCells.Add(this.selColorItemScrt.itemId);
                        this.SetHighlight(this.selColorItemScrt.transform, true);
                        this.pointIdFirst = this.selColorItemScrt.itemId;
                        this.selColorItemScrt.ScaleObjDefaultTo(1.35f, 3);
                        base.StartCoroutine(this.ColorLetterPressEffect(this.selColorItemScrt));
                        this.dragBegan = true;
                        this.posMouseWorldLast = this.posMouseWorld;
                        this.posLetterLast = hit.collider.transform.localPosition;
                    }
                }
            }
            // posMouseWorldLast is set only at the press, so the 4-unit threshold is measured from
            // the press point.
            if (this.dragBegan && (Vector2.Distance(this.posMouseWorld, this.posMouseWorldLast) > 4f))
            {
                RaycastHit hit2;
                Physics.Raycast(this.MainCamera.ScreenPointToRay(this.posMouse), out hit2, CyvibexController.RayDistance);
                if ((hit2.collider != null) && (hit2.collider.name.IndexOf("coloredLetter") > -1))
                {
                    Vector3 vector2 = hit2.collider.transform.localPosition;
                    ItemAnim component = hit2.collider.GetComponent<ItemAnim>();
                    // Comparing local positions skips the tile already handled, so staying on one
                    // tile adds nothing.
                    if (!component.isSelected && (vector2 != this.posLetterLast))
                    {
                        this.posLetterLast = vector2;
                        if (this.selColorItemScrt != null)
                        {
                            this.selColorItemScrt.ScaleObjToDefault(3, -1f);
                        }
                        this.selColorItemScrt = component;
                        this.selColorItemScrt.ScaleObjDefaultTo(1.35f, 3);
                        base.StartCoroutine(this.ColorLetterPressEffect(this.selColorItemScrt));
                        this.pointIdLast = this.selColorItemScrt.itemId;
                        this.CheckPointsByDirection(this.pointIdFirst, this.pointIdLast);
                    }
                }
            }
            if (InputS.GetMouseButtonUp(0))
            {
                // dragBegan is copied before it is cleared, so the release can tell whether this
                // press started a group.
                bool wasDragging = this.dragBegan;
                this.dragBegan = false;
                if (this.selColorItemScrt != null)
                {
                    this.selColorItemScrt.ScaleObjToDefault(1, -1f);
                }
                this.selColorItemScrt = null;
                LetterZoom.Deactivate();
                // A single tap also reaches CheckWord, because the press already put one tile in
                // the group.
                if (wasDragging && (this.itemGCells.tmpCells != null) && (this.itemGCells.tmpCells.Count > 0))
                {
                    this.CheckWord();
                }
            }
            // Hides the zoom bubble whenever nothing is dragged and the hint isn't animating.
            if (!this.dragBegan && !HandHelper.isAnimation)
            {
                LetterZoom.Deactivate();
            }
        }

        /// <summary>
        /// Extends the selection only when the new tile has exactly the anchor's x (same column) or
        /// y (same row); a diagonal move adds nothing and leaves the anchor where it is.
        /// </summary>
        private void CheckPointsByDirection(int idxStart, int idxEnd)
        {
            Vector3 pos = this.coloredLettersObjs[idxStart].transform.position;
            Vector3 vector2 = this.coloredLettersObjs[idxEnd].transform.position;
            if (pos.x == vector2.x)
            {
                this.MarkColoredLettersByDirection(pos.x, this.pointIdFirst, this.pointIdLast, false);
            }
            else if (pos.y == vector2.y)
            {
                this.MarkColoredLettersByDirection(pos.y, this.pointIdFirst, this.pointIdLast, true);
            }
        }

        /// <summary>
        /// Adds each tile on the anchor's row (directY true, matching y) or column (matching x)
        /// whose index lies between the two ids, walking in the drag's direction so the group stays
        /// in traced order. SetColorLetters cuts the group at a tile it already holds, so dragging
        /// back shortens it: for [12,13,14,15], a drag from 15 to 13 visits 15, 14 and 13 and
        /// leaves [12,13].
        /// </summary>
        private void MarkColoredLettersByDirection(float pos, int idStart, int idEnd, bool directY = true)
        {
            if (idEnd > idStart)
            {
                for (int i = 0; i < this.coloredLettersObjs.Length; i++)
                {
                    if ((((directY ? this.coloredLettersObjs[i].transform.position.y : this.coloredLettersObjs[i].transform.position.x) == pos) && (i >= idStart)) && (i <= idEnd))
                    {
                        this.SetColorLetters(i);
                    }
                }
            }
            else if (idEnd < idStart)
            {
                for (int j = this.coloredLettersObjs.Length - 1; j >= 0; j--)
                {
                    if ((((directY ? this.coloredLettersObjs[j].transform.position.y : this.coloredLettersObjs[j].transform.position.x) == pos) && (j >= idEnd)) && (j <= idStart))
                    {
                        this.SetColorLetters(j);
                    }
                }
            }
            // The reached tile becomes the new anchor, so the next segment may turn at a right
            // angle, as placed words can.
            this.pointIdFirst = this.pointIdLast;
        }

        /// <summary>
        /// Highlights a tile and appends it to the group; if the tile is already in the group,
        /// every tile after it is deselected and removed.
        /// </summary>
        private void SetColorLetters(int idx)
        {
            ItemAnim colorItemScrt = this.coloredLettersObjs[idx].GetComponent<ItemAnim>();
            this.SetHighlight(colorItemScrt.transform, true);
            if (!this.itemGCells.tmpCells.Exists(element => element == colorItemScrt.itemId))
            {
                this.itemGCells.tmpCells.Add(colorItemScrt.itemId);
            }
            else
            {
                int num = this.itemGCells.tmpCells.IndexOf(colorItemScrt.itemId) + 1;
                for (int i = num; i < this.itemGCells.tmpCells.Count; i++)
                {
                    this.itemDeselect(this.itemGCells.tmpCells[i]);
                }
                if ((this.itemGCells.tmpCells.Count - num) > 0)
                {
                    this.itemGCells.tmpCells.RemoveRange(num, this.itemGCells.tmpCells.Count - num);
                }
            }
        }

        private bool isLetterIdxFromNextWord(int idx)
        {
            return true;
        }

        /// <summary>
        /// Joins the ItemAnim.text of the group's tiles in order and looks for an equal word.
        /// Identical words are told apart by whether the first letter of their verse slot is
        /// already chosen, so a repeated word matches its next unfilled occurrence.
        /// </summary>
        private void CheckWord()
        {
            string str = string.Empty;
            bool flag = false;
            for (int i = 0; i < this.itemGCells.tmpCells.Count; i++)
            {
                str = str + this.coloredLettersObjs[this.itemGCells.tmpCells[i]].GetComponent<ItemAnim>().text;
            }
            for (int j = 0; j < this.words.Length; j++)
            {
                if (str == this.words[j])
                {
                    List<int> list = this.wordIdxVerseGrid[j];
                    // Skips up to two leading punctuation characters to reach the word's first
                    // letter in the verse.
                    int index = 0;
                    if (this.verseLettersObjs[list[index]].GetComponent<ItemAnim>().isPunctuation)
                    {
                        index++;
                    }
                    if (this.verseLettersObjs[list[index]].GetComponent<ItemAnim>().isPunctuation)
                    {
                        index++;
                    }
                    if (!this.verseLettersObjs[list[index]].GetComponent<MKVLetterScript>().chosen)
                    {
                        // The match is accepted when j equals the idMark of the current verse
                        // letter, or equals the next index while EffectSetLetter is still running.
                        int idMark = this.verseLettersObjs[this.currentLetterIndex].GetComponent<ItemAnim>().idMark;
                        if (!((idMark == j) || (((idMark + 1) == j) && (this.EffectSetLetterCo != null))))
                        {
                            // Any other word shakes the traced tiles, removes their highlight and
                            // clears the group.
                            for (int m = 0; m < this.itemGCells.tmpCells.Count; m++)
                            {
                                this.coloredLettersObjs[this.itemGCells.tmpCells[m]].transform.DOShakeRotation(1f, new Vector3(35f, 35f, 90f), 10, 90f, true);
                                ItemAnim component = this.coloredLettersObjs[this.itemGCells.tmpCells[m]].GetComponent<ItemAnim>();
                                this.SetHighlight(component.transform, false);
                            }
                            this.itemGCells.tmpCells.Clear();
                            flag = false;
                            break;
                        }
                        else
                        {
                            if ((this.currentLetterIndex > -1) && !this.verseLettersObjs[this.currentLetterIndex].GetComponent<MKVLetterScript>().chosen)
                            {
                                this.MarkCurrentItem(true);
                            }
                            // The group is queued with the verse index its first letter goes to;
                            // EffectSetLetter drains the queue in order, so a match made during
                            // its animation is handled by the same coroutine run.
                            this.currentLetterIndex = list[index];
                            this.itemGCells.idMark = list[index];
                            this.groupCells.Add(this.itemGCells);
                            if (this.EffectSetLetterCo == null)
                            {
                                this.EffectSetLetterCo = base.StartCoroutine(this.EffectSetLetter());
                            }
                            // Every tile owned by word j becomes free, including any the player
                            // didn't trace, so later placements can write over them.
                            for (int k = 0; k < this.coloredLettersObjs.Length; k++)
                            {
                                if (this.coloredLettersObjs[k].GetComponent<ItemAnim>().idMark == j)
                                {
                                    this.coloredLettersObjs[k].GetComponent<ItemAnim>().idMark = -1;
                                }
                            }
                            flag = true;
                            break;
                        }
                    }
                }
            }
            // With no acceptable match, the current word blinks unless letters are being set, the
            // tiles are restored, the failure sound plays and stars fly along the current word's
            // hint path.
            if (!flag)
            {
                if (this.EffectSetLetterCo == null)
                {
                    this.effectCoroutine = base.StartCoroutine(this.EffectBlinkColor());
                }
                for (int n = 0; n < this.itemGCells.tmpCells.Count; n++)
                {
                    this.itemDeselect(this.itemGCells.tmpCells[n]);
                }
                CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.failureClip);
                this.itemGCells.tmpCells.Clear();
                this.FlyStarsToPath();
            }
            else if (this.ShowFirstHelpEffectCo != null)
            {
                base.StopCoroutine(this.ShowFirstHelpEffectCo);
                this.ShowFirstHelpEffectCo = null;
            }
        }

        /// <summary>
        /// Restores a tile's default colour (idxColorDef) and removes its highlight; its letter and
        /// idMark stay unchanged.
        /// </summary>
        private void itemDeselect(int idx)
        {
            ItemAnim component = this.coloredLettersObjs[idx].GetComponent<ItemAnim>();
            component.SetColorScore_8(component.idxColorDef, ItemAnim.ScoreObjType.Gem, false, null);
            this.SetHighlight(component.transform, false);
        }

        /// <summary>
        /// Toggles the renderer of the child named "flash"; a tile without that child is left as it
        /// is.
        /// </summary>
        private void SetHighlight(Transform flashTr, bool value)
        {
            flashTr = flashTr.Find("flash");
            if (flashTr != null)
            {
                MeshRenderer component = flashTr.GetComponent<MeshRenderer>();
                if (component != null)
                {
                    component.enabled = value;
                }
            }
        }

        /// <summary>
        /// Scrolls to the current verse letter and blinks its word four times, 0.1 s per phase,
        /// ending yellow; with no current letter it only clears its handle.
        /// </summary>
        private IEnumerator EffectBlinkColor()
        {
            if (this.currentLetterIndex >= 0)
            {
                this.TextByLetters.ScrollToLetterVerse(this.verseLettersObjs[this.currentLetterIndex]);
                for (int i = 0; i < 4; i++)
                {
                    yield return new WaitForSeconds(0.1f);
                    this.MarkCurrentItem(true);
                    yield return new WaitForSeconds(0.1f);
                    this.MarkCurrentItem(false);
                }
            }
            this.effectCoroutine = null;
            yield break;
        }

        /// <summary>
        /// Drains groupCells in order. Each group's letters fly as clones from the grid to
        /// consecutive verse letters starting at the group's idMark; the used tiles are refreshed
        /// and scored, and the verse letters are then filled through SetLetterVerseGrid. Afterwards
        /// the current word is placed again if the grid no longer holds all of its tiles, and one
        /// new word is placed for each group processed.
        /// </summary>
        private IEnumerator EffectSetLetter()
        {
            if (this.effectCoroutine != null)
            {
                base.StopCoroutine(this.effectCoroutine);
            }
            this.MarkCurrentItem(true);
            int addNewWords = 0;
            while (this.groupCells.Count > 0)
            {
                // Cells and letters are copied before the group is removed and before the tiles
                // get new letters below.
                int[] setCells = this.groupCells[0].tmpCells.ToArray();
                string[] inputLetters = new string[setCells.Length];
                int i;
                for (i = 0; i < setCells.Length; i++)
                {
                    if (setCells[i] < this.coloredLettersObjs.Length)
                    {
                        inputLetters[i] = this.coloredLettersObjs[setCells[i]].GetComponent<ItemAnim>().text;
                    }
                }
                GameObject[] NewCloneColoredObjs = new GameObject[setCells.Length];
                int startLetterIndex = this.groupCells[0].idMark;
                this.TextByLetters.ScrollToLetterVerse(this.verseLettersObjs[startLetterIndex]);
                this.groupCells.RemoveAt(0);
                for (i = 0; i < NewCloneColoredObjs.Length; i++)
                {
                    if (setCells[i] < this.coloredLettersObjs.Length)
                    {
                        ItemAnim anim = this.coloredLettersObjs[setCells[i]].GetComponent<ItemAnim>();
                        NewCloneColoredObjs[i] = UnityEngine.Object.Instantiate(this.coloredLettersObjs[setCells[i]]);
                        NewCloneColoredObjs[i].transform.SetParent(this.transform);
                        Vector3 position = this.coloredLettersObjs[setCells[i]].transform.position;
                        position.z += -350f;
                        NewCloneColoredObjs[i].transform.position = position;
                        Transform targetTransform = this.verseLettersObjs[startLetterIndex + i].transform;
                        NewCloneColoredObjs[i].GetComponentInChildren<ISunText>().canvasOverrideSorting = true;
                        NewCloneColoredObjs[i].GetComponent<ItemAnim>().MathMoveToTransform(targetTransform, 1f);
                        anim.ScaleObjToDefault(3, PERCENT_WIDTH_TO_MOVE_IN);
                        string str2 = anim.GetComponentInChildren<ISunText>().text;
                        int idxColor = -1;
                        // idxColor starts at -1, so it ends as the number of other tiles showing
                        // the same letter; three tiles with 'A' give 2.
                        foreach (GameObject obj2 in this.coloredLettersObjs)
                        {
                            if (obj2.GetComponentInChildren<ISunText>().text == str2)
                            {
                                idxColor++;
                            }
                        }
                        // A letter also shown on another tile is replaced by a random strABC
                        // letter (a dash mark becomes the first letter) and the tile is freed; a
                        // letter found only on this tile is kept.
                        if (idxColor > 0)
                        {
                            char ch = this.strABC[UnityEngine.Random.Range(0, this.strABC.Length - 1)];
                            if (ch.IsDashMark())
                            {
                                ch = this.strABC[0];
                            }
                            anim.text = ch.ToString();
                            anim.GetComponentInChildren<ISunText>().text = anim.text;
                            anim.GetComponentInChildren<ISunText>().Visible = true;
                            anim.idMark = -1;
                        }
                        // Every used tile gets a new random colour from 0–6 and scores one point
                        // at its position.
                        anim.SetColorScore_8(UnityEngine.Random.Range(0, 7), ItemAnim.ScoreObjType.Gem, true, null);
                        this.SetHighlight(anim.transform, false);
                        base.AddScore(1, true, anim.transform.position);
                    }
                }
                float elapsedTime = 0f;
                // Waits until the first clone object is gone, polling every 0.05 s plus a frame;
                // it also stops once the summed Time.deltaTime reaches 10.
                while (NewCloneColoredObjs[0] != null)
                {
                    yield return new WaitForSeconds(0.05f);
                    elapsedTime += Time.deltaTime;
                    if (elapsedTime >= 10f)
                    {
                        break;
                    }
                    yield return null;
                }
                for (i = 0; i < setCells.Length; i++)
                {
                    // Only the group's last letter passes isLast, which moves the current position
                    // past the word.
                    if (i < inputLetters.Length)
                    {
                        this.SetLetterVerseGrid(startLetterIndex + i, inputLetters[i], i == (setCells.Length - 1), true);
                    }
                }
                NewCloneColoredObjs = null;
                addNewWords++;
            }
            // If the count of tiles owned by the current word differs from its length, those tiles
            // are freed and the word is placed again with a forced index.
            if ((this.currentLetterIndex > -1) && (this.currentLetterIndex < this.verseLettersObjs.Length))
            {
                List<int> list = new List<int>();
                int num4 = this.verseLettersObjs[this.currentLetterIndex].GetComponent<ItemAnim>().idMark;
                int num3 = 0;
                for (int m = 0; m < this.coloredLettersObjs.Length; m++)
                {
                    if (this.coloredLettersObjs[m].GetComponent<ItemAnim>().idMark == num4)
                    {
                        list.Add(m);
                        num3++;
                    }
                }
                if ((num4 < this.words.Length) && (num3 != this.words[num4].Length))
                {
                    for (int num7 = 0; num7 < list.Count; num7++)
                    {
                        if (list[num7] < this.coloredLettersObjs.Length)
                        {
                            this.coloredLettersObjs[list[num7]].GetComponent<ItemAnim>().idMark = -1;
                        }
                    }
                    this.FillNewWordInGrid(num4);
                }
            }
            // Places one new word for each group handled by this run.
            for (int i = 0; i < addNewWords; i++)
            {
                this.FillNewWordInGrid(-1);
            }
            this.EffectSetLetterCo = null;
            yield break;
        }

        /// <summary>
        /// Ignores delay. The star hint starts after 0.1 s and its handle is cleared a second
        /// later, so CheckWord can stop it early on a correct word.
        /// </summary>
        public override void ShowFirstHelpEffect(float delay = 0f)
        {
            this.ShowFirstHelpEffectCo = base.StartCoroutine(this.ShowFirstHelpEffectIe());
        }

        private IEnumerator ShowFirstHelpEffectIe()
        {
            yield return new WaitForSeconds(0.1f);
            this.FlyStarsToPath();
            yield return new WaitForSeconds(1f);
            this.ShowFirstHelpEffectCo = null;
            yield break;
        }

        /// <summary>
        /// Finds the first visible verse letter not yet chosen and returns its word's hint path
        /// from helperPathMap. Returns null when every letter is chosen, while paused, or when that
        /// word has no path, since TryGetValue sets the out value to null.
        /// </summary>
        protected override List<int> GetHelperPoints(bool isStarsFly = false)
        {
            int idMark = -1;
            for (int i = 0; i < this.verseLettersObjs.Length; i++)
            {
                if (this.verseLettersObjs[i].GetComponent<MeshRenderer>().enabled && !this.verseLettersObjs[i].GetComponent<MKVLetterScript>().chosen)
                {
                    idMark = this.verseLettersObjs[i].GetComponent<ItemAnim>().idMark;
                    break;
                }
            }
            if ((idMark == -1) || this._pause)
            {
                return null;
            }
            List<int> list = new List<int>();
            this.helperPathMap.TryGetValue(idMark, out list);
            return list;
        }

        /// <summary>
        /// Plays the hand gesture along the current word's path: two points give a straight press,
        /// drag and release, and three points drag through the bend; an empty or missing path stops
        /// the hand.
        /// </summary>
        protected override bool AnimHelper()
        {
            if (!base.AnimHelper())
            {
                return false;
            }
            List<int> helperPoints = this.GetHelperPoints(false);
            if (helperPoints == null)
            {
                HandHelper.AnimHelperStop(false);
                return false;
            }
            // Straight-path script: move to the first tile, press, move to the last tile, release,
            // pause and return; the three-point script inserts the bend between them.
            string strAnim = "move1(1.0);down(0.5);move2(1.0);upreal(0.5);pause(0.5);move1(1.0);pause(0.3);upfake(0.1);";
            if ((helperPoints != null) && (helperPoints.Count > 1))
            {
                Vector3 zero = this.coloredLettersObjs[helperPoints[0]].transform.position;
                Vector3 move2 = this.coloredLettersObjs[helperPoints[1]].transform.position;
                Vector3 move3 = Vector3.zero;
                if (helperPoints.Count > 2)
                {
                    move3 = this.coloredLettersObjs[helperPoints[2]].transform.position;
                    strAnim = "move1(1.0);down(0.5);move2(0.5);move3(0.3);upreal(0.5);pause(0.5);move2(0.3);move1(0.5);pause(0.3);upfake(0.1);";
                }
                HandHelper.Instance.AnimHelper(zero, move2, move3, strAnim, true, null);
            }
            else
            {
                HandHelper.AnimHelperStop(false);
            }
            return true;
        }

        /// <summary>
        /// Fills one verse letter with a matched letter, marks it correct and reveals punctuation
        /// around it. For a word's last letter it also moves the current position to the next
        /// letter that needs input, or runs the completion steps when none follows.
        /// </summary>
        private void SetLetterVerseGrid(int letterIndex, string inLetter, bool isLast, bool bScore = false)
        {
            ItemAnim letterItemAnim = this.verseLettersObjs[letterIndex].GetComponent<ItemAnim>();
            int key = 0;
            Color color = Color.clear;
            int num2 = this.verseLettersObjs.Length;
            if (letterItemAnim != null)
            {
                letterItemAnim.tag1 = inLetter;
                // key is idMark modulo 7 and picks a palette colour; idMark 9 gives 9 − 1 × 7 = 2.
                key = (letterItemAnim.idMark < 7) ? letterItemAnim.idMark : letterItemAnim.idMark - (Mathf.FloorToInt((float) (letterItemAnim.idMark / 7)) * 7);
                color = (verseHighlightedColor != Color.clear) ? verseHighlightedColor : letterItemAnim.GetColorPalette8(key, ItemAnim.ScoreObjType.Bubble);
            }
            // Offsets checked for punctuation before the letter. The else branch skips −2 once −1
            // isn't unselected punctuation, so only an unbroken run directly before the letter is
            // revealed.
            int[] numArray = new int[] { -1, -2 };
            Color black = (verseHighlightedTextColor != Color.clear) ? verseHighlightedTextColor : ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Black];
            ISunText component = this.verseLettersObjs[letterIndex].GetComponentInChildren<ISunText>();
            component.text = inLetter;
            component.color = black;
            component.Visible = true;
            this.verseLettersObjs[letterIndex].GetComponent<MKVLetterScript>().chosen = true;
            CyvibexController.soundControl.PlayRandomAudio(CyvibexController.soundControl.notes, "xylophone_");
            this.MarkLetterAsCorrect(this.verseLettersObjs[letterIndex], color, true);
            for (int i = 0; i < numArray.Length; i++)
            {
                if (((letterIndex + numArray[i]) >= 0) && ((letterIndex + numArray[i]) < num2))
                {
                    if (numArray[i] == 0)
                    {
                        continue;
                    }
                    letterItemAnim = this.verseLettersObjs[letterIndex + numArray[i]].GetComponent<ItemAnim>();
                    if ((letterItemAnim != null) && (letterItemAnim.isPunctuation && !letterItemAnim.isSelected))
                    {
                        letterItemAnim.tag1 = letterItemAnim.text;
                        letterItemAnim.isSelected = true;
                        ISunText text2 = this.verseLettersObjs[letterIndex + numArray[i]].GetComponentInChildren<ISunText>();
                        text2.text = letterItemAnim.text;
                        text2.color = black;
                        text2.Visible = true;
                        this.verseLettersObjs[letterIndex + numArray[i]].GetComponent<MKVLetterScript>().chosen = true;
                        this.MarkLetterAsCorrect(this.verseLettersObjs[letterIndex + numArray[i]], color, true);
                    }
                    else
                    {
                        i++;
                    }
                }
            }
            // Scans forward over non-letters up to the next letter, revealing each non-space
            // character whose following character is not a letter. In "word, next" the comma after
            // "d" is revealed; an apostrophe followed by a letter is not.
            if ((letterIndex + 1) < num2)
            {
                int num4 = 1;
                letterItemAnim = this.verseLettersObjs[letterIndex + num4].GetComponent<ItemAnim>();
                char ch = letterItemAnim.text[0];
                while (!char.IsLetter(ch) && ((letterIndex + num4) < num2))
                {
                    char ch2;
                    int num5 = (letterIndex + num4) + 1;
                    // The look-ahead index is clamped to the last verse letter.
                    ch2 = this.verseLettersObjs[(num5 <= (num2 - 1)) ? num5 : (num2 - 1)].GetComponent<ItemAnim>().text[0];
                    if (!ch.IsSpaceMark() && !char.IsLetter(ch2))
                    {
                        letterItemAnim.tag1 = letterItemAnim.text;
                        letterItemAnim.isSelected = true;
                        ISunText text3 = this.verseLettersObjs[letterIndex + num4].GetComponentInChildren<ISunText>();
                        text3.text = letterItemAnim.text;
                        text3.color = black;
                        text3.Visible = true;
                        this.verseLettersObjs[letterIndex + num4].GetComponent<MKVLetterScript>().chosen = true;
                        this.MarkLetterAsCorrect(this.verseLettersObjs[letterIndex + num4], color, true);
                    }
                    num4++;
                    if ((letterIndex + num4) < num2)
                    {
                        letterItemAnim = this.verseLettersObjs[letterIndex + num4].GetComponent<ItemAnim>();
                        ch = letterItemAnim.text[0];
                    }
                }
            }
            bool flag = true;
            // For a word's last letter, the character right after it must be punctuation, already
            // entered, a newline or a space; the scan then skips all of those. flag stays true
            // when no letter needing input is found before the final index.
            if (isLast)
            {
                if (letterIndex < (num2 - 1))
                {
                    letterIndex++;
                    letterItemAnim = this.verseLettersObjs[letterIndex].GetComponent<ItemAnim>();
                    string text = letterItemAnim.text;
                    string tag = letterItemAnim.tag1;
                    if (((text != string.Empty) && letterItemAnim.isPunctuation) || ((text == tag) || letterItemAnim.isNewLine) || text[0].IsSpaceMark())
                    {
                        if (letterIndex < (num2 - 1))
                        {
                            flag = true;
                            for (int j = letterIndex + 1; j < num2; j++)
                            {
                                if (j >= (num2 - 1))
                                {
                                    flag = true;
                                    break;
                                }
                                letterItemAnim = this.verseLettersObjs[j].GetComponent<ItemAnim>();
                                text = letterItemAnim.text;
                                string str3 = letterItemAnim.tag1;
                                if ((((text == string.Empty) || letterItemAnim.isPunctuation) || ((text == str3) || letterItemAnim.isNewLine)) || text[0].IsSpaceMark())
                                {
                                    continue;
                                }
                                letterIndex = j;
                                flag = false;
                                break;
                            }
                        }
                        else
                        {
                            flag = true;
                        }
                    }
                }
                // A later letter exists, so it becomes current and its word gets the default mark
                // colour. CheckAllCorrect then recomputes currentLetterIndex as the first visible
                // letter not yet entered, and the verse scrolls there.
                if (!flag)
                {
                    this.currentLetterIndex = letterIndex;
                    if ((this.currentLetterIndex > -1) && !this.verseLettersObjs[this.currentLetterIndex].GetComponent<MKVLetterScript>().chosen)
                    {
                        this.MarkCurrentItem(true);
                    }
                    this.CheckAllCorrect(false);
                    this.TextByLetters.ScrollToLetterVerse(this.verseLettersObjs[this.currentLetterIndex]);
                    return;
                }
                // No later letter: the hint stops, progress is reported, and the first visible
                // unchosen letter from here onward is painted yellow.
                this.StopHintHelper();
                this.CheckAllCorrect(false);
                if (letterIndex < num2)
                {
                    for (int k = letterIndex; k < num2; k++)
                    {
                        tk2dSlicedSprite sprite = this.verseLettersObjs[k].GetComponent<tk2dSlicedSprite>();
                        if (this.verseLettersObjs[k].GetComponent<MeshRenderer>().enabled && !this.verseLettersObjs[k].GetComponent<MKVLetterScript>().chosen)
                        {
                            sprite.color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Yellow];
                            break;
                        }
                    }
                }
                if (this.currentLetterIndex > -1)
                {
                    this.TextByLetters.ScrollToLetterVerse(this.verseLettersObjs[this.currentLetterIndex]);
                }
            }
        }

        /// <summary>
        /// Returns the first visible verse letter whose text differs from tag1, meaning it is not
        /// yet entered, or -1 when all are entered.
        /// </summary>
        private int GetInxLetter()
        {
            int num = -1;
            for (int i = 0; i < this.verseLettersObjs.Length; i++)
            {
                string text = this.verseLettersObjs[i].GetComponent<ItemAnim>().text;
                string tag1 = this.verseLettersObjs[i].GetComponent<ItemAnim>().tag1;
                if (this.verseLettersObjs[i].GetComponent<MeshRenderer>().enabled && (text != tag1))
                {
                    num = i;
                    break;
                }
            }
            return num;
        }

        /// <summary>
        /// After 0.01 s, shows the zoom bubble at the pressed tile offset by +80 in y and −50 in z,
        /// with the tile's letter.
        /// </summary>
        private IEnumerator ColorLetterPressEffect(ItemAnim selItemScrt)
        {
            ISunText letterMesh = selItemScrt.GetComponentInChildren<ISunText>();
            yield return new WaitForSeconds(0.01f);
            LetterZoom.Activate();
            LetterZoom.Position = new Vector3(letterMesh.transf.position.x, letterMesh.transf.position.y + 80f, letterMesh.transf.position.z - 50f);
            LetterZoom.text = letterMesh.rectTransform.GetComponentInChildren<ISunText>().text;
            yield break;
        }

        /// <summary>
        /// Applies the same duplicate-letter rule as EffectSetLetter: after 0.2 s the tile takes a
        /// random strABC letter only if another tile shows the same letter, always gets a random
        /// colour from 0–7, and the zoom bubble is hidden.
        /// </summary>
        private IEnumerator SetNewColorLetter(ItemAnim colorItemScrt)
        {
            string nameChar = colorItemScrt.GetComponentInChildren<ISunText>().text;
            int iCountLetter = -1;
            foreach (GameObject obj in this.coloredLettersObjs)
            {
                if (obj.GetComponentInChildren<ISunText>().text == nameChar)
                {
                    iCountLetter++;
                }
            }
            yield return new WaitForSeconds(0.2f);
            char ch = this.strABC[UnityEngine.Random.Range(0, this.strABC.Length - 1)];
            if (iCountLetter > 0)
            {
                colorItemScrt.text = ch.ToString();
                colorItemScrt.GetComponentInChildren<ISunText>().text = colorItemScrt.text;
            }
            colorItemScrt.SetColorScore_8(UnityEngine.Random.Range(0, 8), ItemAnim.ScoreObjType.Gem, true, null);
            yield return new WaitForSeconds(0.01f);
            LetterZoom.Deactivate();
            yield break;
        }

        /// <summary>
        /// Colours every verse letter that shares the current letter's idMark, which is the whole
        /// current word: WhiteTransp when isDefColor, yellow otherwise.
        /// </summary>
        protected override void MarkCurrentItem(bool isDefColor)
        {
            if ((this.currentLetterIndex > -1) && (this.currentLetterIndex < this.verseLettersObjs.Length))
            {
                int id = this.verseLettersObjs[this.currentLetterIndex].GetComponent<ItemAnim>().idMark;
                for (int i = 0; i < this.verseLettersObjs.Length; i++)
                {
                    if (this.verseLettersObjs[i].GetComponent<ItemAnim>().idMark == id)
                    {
                        this.verseLettersObjs[i].GetComponent<tk2dSlicedSprite>().color = ColorUtils.cyvibexColors[isDefColor ? CyvibexController.CyvibexColors.WhiteTransp : CyvibexController.CyvibexColors.Yellow];
                    }
                }
            }
        }

        /// <summary>
        /// Without a configured highlight colour, the palette colour is brightened by doubling each
        /// channel with a cap of 1 and alpha set to 0.9; (0.3, 0.6, 0.2) becomes (0.6, 1, 0.4,
        /// 0.9). A correct letter in a NotDone task calls SetViewed.
        /// </summary>
        protected override void MarkLetterAsCorrect(GameObject letterObj, Color color, bool isSetViewed = true)
        {
            if (verseHighlightedColor == Color.clear)
            {
                float num = color.r * 2f;
                color.r = (num > 1f) ? 1f : num;
                num = color.g * 2f;
                color.g = (num > 1f) ? 1f : num;
                num = color.b * 2f;
                color.b = (num > 1f) ? 1f : num;
                color.a = 0.9f;
            }
            letterObj.GetComponent<ItemAnim>().isMarked = true;
            letterObj.GetComponent<tk2dSlicedSprite>().color = color;
            if ((isSetViewed == true) && (this.CurrStatus == TaskResult.Status.NotDone))
            {
                this.SetViewed();
            }
        }

        /// <summary>
        /// Recomputes currentLetterIndex from GetInxLetter, and the task is finished when that is
        /// -1; the selected word count and the finished flag go out through NotifyOnNewAnswerGiven.
        /// </summary>
        private bool CheckAllCorrect(bool isLoad = false)
        {
            bool finished = true;
            this.currentLetterIndex = this.GetInxLetter();
            if (this.currentLetterIndex > -1)
            {
                finished = false;
            }
            base.SelectedAnswCount = this.GetSelectedWordCount(true);
            this.NotifyOnNewAnswerGiven(finished, isLoad);
            return finished;
        }

        /// <summary>
        /// Restores saved text, which holds one character per visible verse letter with '_' for
        /// missing ones and spaces between groups. Each visible letter consumes the next saved
        /// character; a non-'_' one marks it chosen and sets tag1 to its text, so it counts as
        /// entered.
        /// </summary>
        protected override void LoadResult()
        {
            int num = 0;
            int num2 = 0;
            if ((this.result != null) && !string.IsNullOrEmpty(this.result.text))
            {
                // Counts saved words not starting with '_'; "IN THE ____" gives 2, so grid filling
                // resumes at word 2.
                string[] strArray = this.result.text.Split(TextUtils.spaceChars, StringSplitOptions.RemoveEmptyEntries);
                foreach (string str in strArray)
                {
                    if (!string.IsNullOrEmpty(str) && (str[0] != '_'))
                    {
                        num2++;
                    }
                }
                // Spaces are dropped so the characters line up with the visible verse letters
                // only.
                this.resultChars = this.result.text.Replace(" ", "").ToCharArray();
            }
            for (int i = 0; i < this.verseLettersObjs.Length; i++)
            {
                tk2dSlicedSprite sprite = this.verseLettersObjs[i].GetComponent<tk2dSlicedSprite>();
                // Letters still in the WhiteTransp mark colour take verseBlankColor.
                if (sprite.color == ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.WhiteTransp])
                {
                    sprite.color = verseBlankColor;
                }
                // Each verse letter gets its MKVLetterScript here; CheckWord, GetHelperPoints,
                // SetLetterVerseGrid and SaveResult read its chosen flag.
                MKVLetterScript script = this.verseLettersObjs[i].AddComponent<MKVLetterScript>();
                if (this.verseLettersObjs[i].GetComponent<MeshRenderer>().enabled)
                {
                    if (this.resultChars != null)
                    {
                        if ((num < this.resultChars.Length) && (this.resultChars[num] != '_'))
                        {
                            script.chosen = true;
                            this.verseLettersObjs[i].GetComponent<ItemAnim>().tag1 = this.verseLettersObjs[i].GetComponent<ItemAnim>().text;
                        }
                        num++;
                    }
                }
            }
            this.idxFillWord = num2;
            base.SelectedAnswCount = num2;
            // Restored progress is reported only when at least one saved word is complete.
            if (num2 > 0)
            {
                this.NotifyOnNewAnswerGiven(this.CurrStatus == TaskResult.Status.Done, true);
            }
        }

        /// <summary>
        /// Skipped in preview mode, before loading and while the verse text animates. Visible
        /// letters write the first character of tag1 when chosen, otherwise '_'; each run of hidden
        /// letters writes a single space. For "IN THE" with only "IN" filled this gives "IN ___",
        /// which LoadResult reads back.
        /// </summary>
        public override void SaveResult()
        {
            if (!this.PreviewMode && (this._loaded && !this.TextByLetters.isAnimationRun))
            {
                if (this.task == null)
                {
                    Debug.LogWarning("no current task init, can't save result!");
                }
                else
                {
                    string str = "";
                    bool flag = false;
                    for (int i = 0; i < this.verseLettersObjs.Length; i++)
                    {
                        GameObject obj2 = this.verseLettersObjs[i];
                        if (obj2.GetComponent<MeshRenderer>().enabled)
                        {
                            // flag is reset on each visible letter so the next run of hidden
                            // letters writes exactly one space.
                            flag = false;
                            string tag1 = obj2.GetComponent<ItemAnim>().tag1;
                            if (obj2.GetComponent<MKVLetterScript>().chosen && (tag1 != ""))
                            {
                                str = str + tag1[0];
                            }
                            else
                            {
                                str = str + "_";
                            }
                        }
                        else if (flag == false)
                        {
                            str = str + " ";
                            flag = true;
                        }
                    }
                    TaskMemorizeKeyVerseResult result = new TaskMemorizeKeyVerseResult(this.task.taskId);
                    result.text = str;
                    this.SaveCurrentResult(result);
                }
            }
        }
    }
}
