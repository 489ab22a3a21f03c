/*
 * Runs a word-search task: Start collects the task's non-empty words into wordsLeft and asks for
 * the task areas, and SetAreas builds the letter grid and the optional words text, restores
 * earlier finds and marks the task loaded. Each finished drag comes to OnEndSelection, which moves
 * a matched word from wordsLeft to foundWords, refreshes the text, updates the status and saves.
 * The saved result is the found words joined by ';', and LoadResult replays them on the grid when
 * the task opens again.
 */
using System;
using System.Collections.Generic;
using Cyvibex.Models.Results;
using Cyvibex.Models.Tasks;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using UnityEngine;

namespace Cyvibex.TaskScripts
{
    /// <summary>
    /// Find-words task: the task's words are hidden in a grid of letters and found by dragging over them
    /// (along rows and columns, or also the diagonals in the angled view). The found words are kept in the result.
    /// </summary>
    public class TaskFindWordsScript : TaskScript
    {
        private const char wordsSeparator = ';';

        private TaskFindWords task;
        private TaskFindWordsResult result;
        private FindWordsLetterGrid findWordsLetterGrid;
        /// <summary>
        /// Words still to find; a word listed twice in the task stays here until it is found twice,
        /// since Remove takes out one copy at a time.
        /// </summary>
        private readonly List<string> wordsLeft = new List<string>();
        private readonly List<string> foundWords = new List<string>();
        private ISunText wordsText;

        void Start()
        {
            task = (TaskFindWords)InitCurrentTask();
            if (task == null) return;

            if (task.words != null)
            {
                foreach (var fw in task.words)
                    if (fw != null && !string.IsNullOrEmpty(fw.word)) wordsLeft.Add(fw.word);
            }

            // SetAreas is the callback that receives the areas, so everything that needs the grid
            // or the text happens there.
            LoadTaskAreas(SetAreas);
        }

        private void SetAreas(Task.Area[] areas, BoxCollider bkgCollider)
        {
            Task.Area? workArea = null;
            Task.Area? bubbleArea = null;
            foreach (var area in areas)
            {
                if (area.name == "work") workArea = area;
                else if (area.name == "bubble") bubbleArea = area;
            }
            // Without an area named "work" the last area in the array holds the grid; an empty
            // array ends the task through Quit.
            if (!workArea.HasValue && areas.Length > 0) workArea = areas[areas.Length - 1];
            if (!workArea.HasValue)
            {
                Quit("Find words: no work area");
                return;
            }

            Task.Area work = workArea.Value;
            // new Color() is transparent black (0,0,0,0) and stands for a color the area leaves
            // unset, so each such color falls back to an app color.
            Color fontColor = work.fontColor != new Color() ? work.fontColor : ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.White];
            Color bgColor = work.itemsBgColor != new Color() ? work.itemsBgColor : ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Brown];
            Color selBgColor = work.selectedItemsBgColor != new Color() ? work.selectedItemsBgColor : ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Yellow];
            // The multiplication scales all four channels, alpha included: (0.5, 0.4, 0.1, 1)
            // gives (0.6, 0.48, 0.12, 1.2).
            Color selFontColor = work.selectedItemsFontColor != new Color() ? work.selectedItemsFontColor : selBgColor * 1.2f;

            Vector2 gridSize = new Vector2(work.rect.width, work.rect.height);
            var mode = task.view == TaskFindWords.View.FindWordsAngled ? FindWordsLetterGrid.SelectionMode.Angled : FindWordsLetterGrid.SelectionMode.Straight;
            findWordsLetterGrid = FindWordsLetterGrid.CreateGrid(work.oArea.transform, gridSize, new Vector2Int(task.fieldColNum, task.fieldRowNum), task.letters,
                mode, fontColor, bgColor, selBgColor, selFontColor);
            findWordsLetterGrid.transform.localPosition = new Vector3(0, 0, -3);

            // the words to find (or their description) in the bubble area, above the grid if there is none
            if (task.showWords || !string.IsNullOrEmpty(task.wordsDescription))
            {
                GameObject textParent = bubbleArea.HasValue ? bubbleArea.Value.oArea : work.oArea;
                Vector2 textSize = bubbleArea.HasValue ? new Vector2(bubbleArea.Value.rect.width, bubbleArea.Value.rect.height)
                    : new Vector2(gridSize.x, CyvibexController.padding * 6);
                wordsText = UTextCreate.CreateUiTextGO(textParent, "WordsToFind");
                wordsText.TextContainerSize = textSize * 0.95f;
                wordsText.alignment = TextAnchor.MiddleCenter;
                wordsText.FontSize(36, 15);
                wordsText.color = bubbleArea.HasValue && bubbleArea.Value.fontColor != new Color() ? bubbleArea.Value.fontColor : ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TextDefault];
                // Without a bubble area the text sits right above the grid: with grid height 600
                // and padding 20 the text is 120 high and centred at y = 300 + 60 = 360.
                wordsText.transf.localPosition = bubbleArea.HasValue ? new Vector3(0, 0, -2) : new Vector3(0, gridSize.y / 2 + textSize.y / 2, -2);
            }

            findWordsLetterGrid.SubscribeOnEndSelection(OnEndSelection);

            // The grid must exist before LoadResult replays finds on it, the text is refreshed
            // afterwards so restored words drop out of it, and _loaded is set last so SaveResult
            // does nothing until loading is over.
            LoadResult();
            RefreshWordsText();
            SetTask();
            _loaded = true;
        }

        private void OnEndSelection(string s)
        {
            // A drag may run from either end, so the reversed string is tried too: dragging TAC
            // from back to front matches the word CAT.
            string word = wordsLeft.Contains(s) ? s : wordsLeft.Contains(TextUtils.InverseString(s)) ? TextUtils.InverseString(s) : null;
            if (word == null)
            {
                // A miss removes the drawn selection from the grid and changes nothing else.
                findWordsLetterGrid.ClearLastSelection(findWordsLetterGrid.SelectedWordsNum);
                return;
            }

            findWordsLetterGrid.StoreLastSelectionAsWord();
            wordsLeft.Remove(word);
            foundWords.Add(word);
            RefreshWordsText();

            bool isAllFound = wordsLeft.Count == 0;
            // FullyViewed marks a partly solved task; the status is Done only when no word is
            // left.
            currStatus = isAllFound ? TaskResult.Status.Done : TaskResult.Status.FullyViewed;
            NotifyOnNewAnswerGiven(isAllFound);
            // Each find is saved at once, with the full list found so far.
            SaveResult();
        }

        private void RefreshWordsText()
        {
            if (wordsText == null) return;
            // Without showWords the text exists only because a description was set, so the
            // description is shown instead of the words.
            if (!task.showWords)
            {
                wordsText.text = task.wordsDescription;
                return;
            }
            var lines = new List<string>();
            foreach (var fw in task.words)
            {
                if (fw == null || string.IsNullOrEmpty(fw.word)) continue;
                if (foundWords.Contains(fw.word)) continue; // found ones are marked in the grid
                // With showFirstLetter a word shows as its first letter followed by underscores:
                // APPLE becomes A____.
                lines.Add(!task.showFirstLetter ? fw.word : fw.word.Substring(0, 1) + new string('_', fw.word.Length - 1));
            }
            wordsText.text = string.Join("  ", lines.ToArray());
        }

        public override void SaveResult()
        {
            if (PreviewMode || !_loaded) return;
            if (task == null) { Debug.LogWarning("no task init, can't save result!"); return; }

            // A stored result is reused when there is one, so its other fields stay; only
            // selections is rewritten.
            result = (TaskFindWordsResult)LessonResult.GetTaskResult(task);
            if (result == null)
            {
                result = new TaskFindWordsResult(task.taskId);
            }
            result.selections = string.Join(wordsSeparator.ToString(), foundWords.ToArray());
            SaveCurrentResult(result);
        }

        private void LoadResult()
        {
            result = (TaskFindWordsResult)LessonResult.GetTaskResult(task);
            if (result == null || string.IsNullOrEmpty(result.selections)) return;

            // Empty pieces from a leading, trailing or doubled ';' are dropped.
            foreach (string word in result.selections.Split(new[] { wordsSeparator }, StringSplitOptions.RemoveEmptyEntries))
            {
                // A stored word no longer in wordsLeft, because it was already restored or is not
                // among the task's words, is skipped.
                if (!wordsLeft.Contains(word)) continue;
                // Selecting the word and then storing it replays a drag, so restored words are
                // marked on the grid like found ones.
                findWordsLetterGrid.SelectWord(word);
                findWordsLetterGrid.StoreLastSelectionAsWord();
                wordsLeft.Remove(word);
                foundWords.Add(word);
            }
            // Status and the answer notice are set only when at least one word came back.
            if (foundWords.Count > 0)
            {
                currStatus = wordsLeft.Count == 0 ? TaskResult.Status.Done : TaskResult.Status.FullyViewed;
                NotifyOnNewAnswerGiven(wordsLeft.Count == 0, true);
            }
        }
    }
}
