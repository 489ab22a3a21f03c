/*
 * Builds a grid of square letter cells under a new GameObject and lets the user pick a straight
 * run of letters by pressing on one cell and dragging. Update turns pointer positions into cell
 * indexes with CellUnderPointer, LineTo snaps the drag to an allowed direction, and
 * SetCurrentSelection replaces the one unkept selection and repaints. On release the selected
 * letters go to the subscribed callbacks; the caller then keeps them with StoreLastSelectionAsWord
 * or drops them with ClearLastSelection. Exist and SelectWord search the same lines from code, so
 * words found that way and dragged words share one list of selections.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Cyvibex.Common;
using Cyvibex.Utils;
using UnityEngine;

namespace Cyvibex.TaskScripts
{
    /// <summary> A grid of letters where words are found by dragging over them along a line (find-words tasks). </summary>
    public class FindWordsLetterGrid : MonoBehaviour
    {
        /// <summary> Straight: along rows and columns only; Angled: also along the diagonals. </summary>
        public enum SelectionMode { Straight, Angled }

        //===============================[/-----/ VARIABLES /-----/]===============================
        public GameObject[] LetterGrid { get { return letterGrid; } }
        /// <summary>
        /// Counts the kept selections; it is also the index in selections of the current one, if
        /// there is one.
        /// </summary>
        public int SelectedWordsNum { get { return storedSelections; } }

        /// <summary>
        /// Cells in row-major order, index = row * columns + col with row 0 at the top; cellBgs and
        /// cellTexts use the same indexes.
        /// </summary>
        GameObject[] letterGrid;
        SunSprite[] cellBgs;
        ISunText[] cellTexts;
        string letters;
        /// <summary>
        /// x is the number of columns and y the number of rows, each at least 1 after Build.
        /// </summary>
        Vector2Int colRow;
        Vector2 cellSize;
        SelectionMode selectionMode;
        Color fontColor, bgColor, selBgColor, selFontColor;

        // selections[i] - letter indexes of the i-th selection; the stored (found) words come first, then the current one
        readonly List<int[]> selections = new List<int[]>();
        /// <summary>
        /// Invariant: selections[0..storedSelections) are kept words, and at most one more entry,
        /// the current selection, follows them.
        /// </summary>
        int storedSelections;
        /// <summary>
        /// The cell where the current drag began; LineTo measures from it.
        /// </summary>
        int startIdx = -1;
        /// <summary>
        /// True only between a press on a cell and the release, so a press off the grid starts no
        /// drag.
        /// </summary>
        bool selecting;
        Action<string> onEndSelection;

        /// <summary>
        /// x is a column step and y a row step, with +y going down the grid; the order decides
        /// which match Exist returns first and which direction LineTo picks on a tie.
        /// </summary>
        static readonly Vector2Int[] straightDirs = { new Vector2Int(1, 0), new Vector2Int(0, 1), new Vector2Int(-1, 0), new Vector2Int(0, -1) };
        static readonly Vector2Int[] angledDirs = {
            new Vector2Int(1, 0), new Vector2Int(1, 1), new Vector2Int(0, 1), new Vector2Int(-1, 1),
            new Vector2Int(-1, 0), new Vector2Int(-1, -1), new Vector2Int(0, -1), new Vector2Int(1, -1) };

        //===============================[/-----/ CREATION /-----/]===============================
        /// <summary> Creates the grid of colRow.x columns and colRow.y rows (letters row by row from the top) filling gridSize. </summary>
        public static FindWordsLetterGrid CreateGrid(Transform parent, Vector2 gridSize, Vector2Int colRow, string letters, SelectionMode mode,
            Color fontColor, Color bgColor, Color selBgColor, Color selFontColor)
        {
            GameObject go = new GameObject("FindWordsLetterGrid");
            go.transform.SetParent(parent, false);
            FindWordsLetterGrid grid = go.AddComponent<FindWordsLetterGrid>();
            grid.Build(gridSize, colRow, letters, mode, fontColor, bgColor, selBgColor, selFontColor);
            return grid;
        }

        void Build(Vector2 gridSize, Vector2Int colRow, string letters, SelectionMode mode, Color fontColor, Color bgColor, Color selBgColor, Color selFontColor)
        {
            // Clamping to 1 keeps the divisions and modulo in the index maths away from zero; a
            // null letters string becomes empty, so every cell gets blank text.
            this.colRow = new Vector2Int(Mathf.Max(1, colRow.x), Mathf.Max(1, colRow.y));
            this.letters = letters ?? "";
            selectionMode = mode;
            this.fontColor = fontColor;
            this.bgColor = bgColor;
            this.selBgColor = selBgColor;
            this.selFontColor = selFontColor;

            // Cells stay square, sized by the tighter axis: gridSize (600, 400) with 6 columns and
            // 5 rows gives min(100, 80) = 80, and gap = max(1, 4) = 4, so each background is 76
            // wide.
            float side = Mathf.Min(gridSize.x / this.colRow.x, gridSize.y / this.colRow.y);
            cellSize = new Vector2(side, side);
            float gap = Mathf.Max(1f, side * 0.05f);

            int count = this.colRow.x * this.colRow.y;
            letterGrid = new GameObject[count];
            cellBgs = new SunSprite[count];
            cellTexts = new ISunText[count];
            for (int i = 0; i < count; i++) {
                int col = i % this.colRow.x, row = i / this.colRow.x;
                GameObject cell = new GameObject("Letter_" + i);
                cell.transform.SetParent(transform, false);
                cell.transform.localPosition = CellLocalPos(col, row);
                BoxCollider box = cell.AddComponent<BoxCollider>();
                box.size = new Vector3(side, side, 1f);

                cellBgs[i] = SunSprite.CreateSpriteFromCollection("Bg", cell.transform, new Vector2(side - gap, side - gap), "ButtonIconCollection", "square16x16");
                cellBgs[i].transform.localPosition = new Vector3(0f, 0f, 0.1f);
                cellBgs[i].Color = bgColor;

                ISunText text = UTextCreate.CreateUiTextGO(cell, "Text");
                text.TextContainerSize = new Vector2(side - gap, side - gap);
                text.FontSize(side * 0.7f, side * 0.3f);
                text.alignment = TextAnchor.MiddleCenter;
                text.color = fontColor;
                // Cells past the end of letters stay blank; LettersOf skips them too.
                text.text = i < this.letters.Length ? this.letters[i].ToString() : "";
                text.transf.localPosition = Vector3.zero;
                cellTexts[i] = text;

                letterGrid[i] = cell;
            }
        }

        Vector3 CellLocalPos(int col, int row)
        {
            // Centres the grid on the object and runs rows downward: with 6 columns and 5 rows of
            // 80, cell (0, 0) sits at (-2.5 * 80, 2 * 80) = (-200, 160).
            return new Vector3((col - (colRow.x - 1) / 2f) * cellSize.x, ((colRow.y - 1) / 2f - row) * cellSize.y, 0f);
        }

        //===============================[/-----/ PUBLIC /-----/]===============================
        public void SubscribeOnEndSelection(Action<string> callback)
        {
            // Callbacks get the selected letters on each release, or an empty string when nothing
            // is selected.
            onEndSelection += callback;
        }

        /// <summary> Finds word (or the word read backwards) along the allowed lines; idxs - its letters from the first one. </summary>
        public bool Exist(string word, out int[] idxs)
        {
            // A miss leaves idxs as an empty array rather than null.
            idxs = new int[0];
            if (string.IsNullOrEmpty(word)) {
                return false;
            }
            // Both sides are upper-cased, so case is ignored; a word read backwards matches
            // because each direction set holds opposite directions.
            string w = word.ToUpperInvariant();
            Vector2Int[] dirs = selectionMode == SelectionMode.Angled ? angledDirs : straightDirs;
            // The first hit in cell order, then direction order, wins; letterGrid is read here, so
            // Build must have run.
            for (int i = 0; i < letterGrid.Length; i++) {
                foreach (Vector2Int d in dirs) {
                    int[] line = LineFrom(i, d, w.Length);
                    if (line != null && LettersOf(line).ToUpperInvariant() == w) {
                        idxs = line;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary> Makes the letters of word the current selection (as if the user dragged over them). </summary>
        public void SelectWord(string word)
        {
            int[] idxs;
            if (Exist(word, out idxs)) {
                // Replaces any unkept selection; a word not on the grid leaves the selection as it
                // was.
                SetCurrentSelection(idxs);
            }
        }

        /// <summary> Keeps the current selection as a found word. </summary>
        public void StoreLastSelectionAsWord()
        {
            // Does nothing without a current selection, so a second call cannot store twice; the
            // current entry simply becomes the last kept one.
            if (selections.Count > storedSelections) {
                storedSelections++;
                while (selections.Count > storedSelections) {
                    selections.RemoveAt(selections.Count - 1);
                }
                Repaint();
            }
        }

        /// <summary> Drops the selection number selectionIdx (the current one is number SelectedWordsNum). </summary>
        public void ClearLastSelection(int selectionIdx)
        {
            if (selectionIdx >= 0 && selectionIdx < selections.Count) {
                selections.RemoveAt(selectionIdx);
                // Dropping a kept entry lowers the count so the current selection still sits at
                // index storedSelections: with 2 kept of 3 entries, removing index 0 leaves 1 kept
                // and the current one at index 1.
                if (selectionIdx < storedSelections) {
                    storedSelections--;
                }
                Repaint();
            }
        }

        //===============================[/-----/ INPUT /-----/]===============================
        void Update()
        {
            // A press off the grid starts nothing and leaves the earlier selection as it is.
            if (InputS.GetMouseButtonDown(0)) {
                int idx = CellUnderPointer();
                if (idx >= 0) {
                    selecting = true;
                    startIdx = idx;
                    SetCurrentSelection(new int[] { idx });
                }
            } else if (selecting && InputS.GetMouseButton(0)) {
                // While the pointer is outside the grid, the last line stays selected.
                int idx = CellUnderPointer();
                if (idx >= 0) {
                    SetCurrentSelection(LineTo(startIdx, idx));
                }
            }
            // Checked apart from the branches above, so a release in the same frame as the press
            // still ends the drag.
            if (selecting && InputS.GetMouseButtonUp(0)) {
                selecting = false;
                // Only the current selection is reported; it is not kept until
                // StoreLastSelectionAsWord is called.
                string word = selections.Count > storedSelections ? LettersOf(selections[storedSelections]) : "";
                if (onEndSelection != null) {
                    onEndSelection(word);
                }
            }
        }

        int CellUnderPointer()
        {
            Camera cam = CyvibexController.mainCamera != null ? CyvibexController.mainCamera : Camera.main;
            if (cam == null) {
                return -1;
            }
            Vector3 screen = InputS.mousePosition;
            // The depth for ScreenToWorldPoint is taken as the z distance from camera to grid, so
            // the point lands on the grid's plane.
            screen.z = transform.position.z - cam.transform.position.z;
            Vector3 local = transform.InverseTransformPoint(cam.ScreenToWorldPoint(screen));
            // Undoes CellLocalPos: for the centre of cell (0, 0) above, -200 / 80 + 3 = 0.5 and
            // 2.5 - 160 / 80 = 0.5, and both floor to 0.
            int col = Mathf.FloorToInt(local.x / cellSize.x + colRow.x / 2f);
            int row = Mathf.FloorToInt(colRow.y / 2f - local.y / cellSize.y);
            if (col < 0 || col >= colRow.x || row < 0 || row >= colRow.y) {
                return -1;
            }
            return row * colRow.x + col;
        }

        // the letters from start toward end along the allowed direction nearest to it
        int[] LineTo(int start, int end)
        {
            // dx and dy are counted in cells, with dy growing downward.
            int dx = end % colRow.x - start % colRow.x, dy = end / colRow.x - start / colRow.x;
            if (dx == 0 && dy == 0) {
                return new int[] { start };
            }
            Vector2Int[] dirs = selectionMode == SelectionMode.Angled ? angledDirs : straightDirs;
            Vector2Int best = dirs[0];
            float bestDot = float.MinValue;
            float vLen = Mathf.Sqrt(dx * dx + dy * dy);
            foreach (Vector2Int d in dirs) {
                // The cosine between the drag and each direction; the largest wins, and the
                // earliest in order wins a tie. Angled, with dx 3 and dy 2: (1,0) gives 0.83 and
                // (1,1) gives 0.98, so the line runs diagonally.
                float dot = (dx * d.x + dy * d.y) / (vLen * Mathf.Sqrt(d.x * d.x + d.y * d.y));
                if (dot > bestDot) {
                    bestDot = dot;
                    best = d;
                }
            }
            // The length is the larger step count along the chosen direction plus one, so 3
            // columns and 2 rows on a diagonal give 4.
            int len = Mathf.Max(best.x != 0 ? Mathf.Abs(dx) : 0, best.y != 0 ? Mathf.Abs(dy) : 0) + 1;
            int[] line = null;
            // If the full length runs off the grid, it is shortened until it fits; length 1 fits
            // because start is a grid cell.
            for (; len > 0 && line == null; len--) {
                line = LineFrom(start, best, len);
            }
            return line ?? new int[] { start };
        }

        int[] LineFrom(int start, Vector2Int dir, int length)
        {
            int col = start % colRow.x, row = start / colRow.x;
            int endCol = col + dir.x * (length - 1), endRow = row + dir.y * (length - 1);
            // Only the end cell is checked: the start is in the grid and the line is straight, so
            // every cell between also is. Start 7 with 6 columns is (1, 1); direction (1, 1) and
            // length 3 give 7, 14, 21.
            if (endCol < 0 || endCol >= colRow.x || endRow < 0 || endRow >= colRow.y) {
                return null;
            }
            int[] line = new int[length];
            for (int k = 0; k < length; k++) {
                line[k] = (row + dir.y * k) * colRow.x + col + dir.x * k;
            }
            return line;
        }

        string LettersOf(int[] idxs)
        {
            StringBuilder sb = new StringBuilder();
            foreach (int i in idxs) {
                // Indexes past the letters add nothing, so the string can be shorter than the
                // line.
                if (i < letters.Length) {
                    sb.Append(letters[i]);
                }
            }
            return sb.ToString();
        }

        //===============================[/-----/ VIEW /-----/]===============================
        void SetCurrentSelection(int[] idxs)
        {
            // Drops the old unkept selection, so only one current entry follows the kept ones.
            while (selections.Count > storedSelections) {
                selections.RemoveAt(selections.Count - 1);
            }
            selections.Add(idxs);
            Repaint();
        }

        void Repaint()
        {
            // A cell in several selections stays highlighted until every selection holding it is
            // gone; every cell is recoloured on each call.
            bool[] selected = new bool[letterGrid.Length];
            foreach (int[] sel in selections) {
                foreach (int i in sel) {
                    selected[i] = true;
                }
            }
            for (int i = 0; i < letterGrid.Length; i++) {
                cellBgs[i].Color = selected[i] ? selBgColor : bgColor;
                cellTexts[i].color = selected[i] ? selFontColor : fontColor;
            }
        }
    }
}
