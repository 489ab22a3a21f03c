/*
 * Runs a letter-unjumbling exercise. The task text is split into rows and each row into entries:
 * text inside braces stays as one fixed entry, and every other space-separated word gets a
 * shuffled letter order for the player to restore. Start parses the rows, LoadResult restores
 * saved orders or shuffles new ones, and SetAreas lays out one word object per entry, whose
 * letters WordRowScript creates. While the player drags a letter sideways within its word,
 * ProcessCollision shifts the other letters to make room. On release, Check tests that word, saves
 * every word's current order when it is correct, and reports progress through CheckAllCorrect,
 * while AnimHelper uses the saved state to animate a hand moving one misplaced letter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Cyvibex.Models.Tasks;
using Cyvibex.Models.Results;
using Cyvibex.Utils;
using Cyvibex.TaskScripts.Common;
using Cyvibex.TaskScripts.UnjumbleLetters;

namespace Cyvibex.TaskScripts
{
    public class TaskUnjumbleLettersScript : TaskScript
    {
        /// <summary>
        /// Letter prefab instance that supplies letter size and the template for CreateLetters;
        /// CreateUnjambleLetterWords destroys it when layout ends.
        /// </summary>
        GameObject letterObj;
        TaskUnjumble task;
        /// <summary>
        /// Letter currently being dragged, or null; UpdateUnjamble, OnInterruptHelper and the hint
        /// gating all branch on it.
        /// </summary>
        GameObject dragObj;
        int rowCount;
        /// <summary>
        /// Starts as the prefab collider height and is replaced by the scaled letter height, which
        /// is used for row spacing, entry gaps and the drag lift.
        /// </summary>
        float letterHeight;
        /// <summary>
        /// Longest row after removing braces and trimming, with spaces counted; "ab {cd}" counts 5.
        /// It is one input to the letter-size fit.
        /// </summary>
        int wordLengthMax;
        /// <summary>
        /// One object per WordInfo entry rather than per text row, indexed the same way as
        /// wordsInfo.
        /// </summary>
        GameObject[] wordObjs;
        string[] words;
        /// <summary>
        /// World y and height of the grabbed letter at pickup, which bound its vertical movement
        /// while it is dragged.
        /// </summary>
        float wordSelPosY;
        float wordSelHeight;
        private TaskUnjumbleResult result;

        /// <summary>
        /// Per-entry state. A null wordRes marks an entry taken from braces, or a word that
        /// LoadResult restored as already correct; otherwise wordRes holds the order shown or last
        /// saved.
        /// </summary>
        private struct WordInfo
        {
            public string word;
            public int rowIdx;
            public string wordRes; //word result if empty it should be word i.e. correct word
            /// <summary>
            /// Cumulative width of the entry's row up to and including this entry; for the row's
            /// last entry it is the full row width, which the centering pass needs.
            /// </summary>
            public float rowWidth;
        }
        /// <summary>
        /// Value copies of wordsInfoLst. LoadResult and SaveResult change wordRes here, while the
        /// list keeps the parse-time values that CheckAllCorrect uses to tell puzzle entries from
        /// fixed ones.
        /// </summary>
        WordInfo[] wordsInfo;

        /// <summary>
        /// Index of the word object that holds the dragged letter, taken from its LetterScript and
        /// used for collisions; iRowSelected holds the same kind of index parsed from the letter's
        /// name and is used by Check.
        /// </summary>
        int inxWord = -1;        //selected word
        int iRowSelected = -1;
        float rowPosZ = -100f;
        List<WordInfo> wordsInfoLst = new List<WordInfo>();

        // Use this for initialization
        void Start()
        {
            // Nothing else runs without a task, so wordsInfo and wordObjs stay null in that case.
            task = (TaskUnjumble)InitCurrentTask();
            if (task == null) return;

            if (!string.IsNullOrEmpty(task.text))
            {
                // Given text, each non-empty line becomes a row; otherwise task.words supplies the
                // rows.
                words = task.text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                if (task.words == null)
                {
                    // A missing list becomes a single placeholder row, and empty entries below are
                    // also replaced, so every row has text to parse.
                    task.words = new string[] { "----" };
                    Debug.LogError("task.words is null!");
                }
                for (int i = 0; i < task.words.Length; i++)
                {
                    if (task.words[i] == "")
                    {
                        task.words[i] = "----";
                        Debug.LogError("word is empty!");
                    }
                }
                // Copied into a separate array so the trimming below reassigns words elements
                // without touching task.words.
                words = new string[task.words.Length];
                for (int i = 0; i < words.Length; i++)
                {
                    words[i] = task.words[i];
                }
            }
            // Not reset between rows, so a group left open at the end of a row continues into the
            // next row's pieces.
            bool hasGroup = false;
            for (int j = 0; j < words.Length; j++)
            {
                words[j] = words[j].Replace("\r", "").Trim();//remove \r cause if replace space then \r headed to the end
                var wordClean = words[j].Replace("{", string.Empty).Replace("}", string.Empty).Trim();
                if (words[j] != "" && wordClean.Length > wordLengthMax)
                {
                    wordLengthMax = wordClean.Length;
                }

                // The lookbehind splits right after each brace and keeps the brace at the end of
                // its piece: "ab {cd} ef" gives "ab {", "cd}" and " ef".
                var lineStrings = Regex.Split(words[j], "(?<=[{}])");
                for (int k = 0; k < lineStrings.Length; k++)
                {
                    // A bare "{" piece only opens a group and adds no entry.
                    if (lineStrings[k] == "{")
                    {
                        hasGroup = true;
                        continue;
                    }
                    else if (hasGroup == true)
                    {
                        // A piece inside a group becomes one entry with its spaces kept and
                        // wordRes null, so it is never shuffled; "cd}" gives entry "cd", and its
                        // '}' closes the group.
                        WordInfo wordInfo = new WordInfo();
                        if (lineStrings[k].IndexOf('}') > -1) hasGroup = false;
                        wordInfo.word = lineStrings[k].Replace("}", string.Empty).Trim();
                        wordInfo.rowIdx = j;
                        wordInfo.wordRes = null;
                        wordsInfoLst.Add(wordInfo);
                    }
                    else
                    {
                        // Outside a group, a trailing '{' opens a group for the following pieces,
                        // and the rest is split on spaces. "ab {" gives entry "ab" with wordRes
                        // "ab", which LoadResult may later shuffle.
                        if (lineStrings[k].IndexOf('{') > -1) hasGroup = true;
                        var strArr = lineStrings[k].Replace("{", string.Empty).Replace("}", string.Empty).Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < strArr.Length; i++)
                        {
                            WordInfo wordInfo = new WordInfo();
                            wordInfo.word = strArr[i].Trim();
                            wordInfo.rowIdx = j;
                            wordInfo.wordRes = wordInfo.word;
                            wordsInfoLst.Add(wordInfo);
                        }
                    }
                }
            }
            // ToArray copies the structs, so later writes to wordsInfo leave wordsInfoLst
            // unchanged.
            wordsInfo = wordsInfoLst.ToArray();

            letterObj = TaskUtils.CreateRotatingLetterPrefab();
            rowCount = words.Length;
            // Runs after parsing and before layout, so the letter orders placed by SetAreas
            // already reflect saved or shuffled state.
            LoadResult();
            LoadTaskAreas(SetAreas);
        }

        void SetAreas(Task.Area[] areasData, BoxCollider bkgCollider)
        {
            for (int k = 0; k < areasData.Length; k++)
            {
                if (areasData[k].name == "work")
                {
                    // Horizontal padding is half a percent of screen height and vertical padding
                    // three percent; a 1000-high screen gives 5 and 30 before scaling.
                    Vector2 lettersPadding = new Vector2(CyvibexController.ScreenHeight / 100f / 2f, CyvibexController.ScreenHeight / 100f * 3);
                    wordObjs = CreateUnjambleLetterWords(areasData[k].oArea, wordsInfo, lettersPadding);
                }
            }
            // Base task setup runs only after the work-area rows exist.
            SetTask();
        }

        /// <summary>
        /// Lays out entries left to right within rows, stacks the rows as a vertically centered
        /// block, then centers each row horizontally unless alignLeft is set; the returned array
        /// lines up with wordsInfo.
        /// </summary>
        GameObject[] CreateUnjambleLetterWords(GameObject areaParent, WordInfo[] wordsInfo, Vector2 lettersPadding, bool alignLeft = false)
        {
            var areaSize = (Vector2)areaParent.GetComponent<BoxCollider>().size;
            var areaRct = new Rect(0, 0, areaSize.x, areaSize.y);
            GameObject[] wordObjsLst = new GameObject[wordsInfo.Length];

            var collider = letterObj.GetComponent<BoxCollider>();
            var itemSize = new Vector2();
            letterHeight = collider.size.y;
            itemSize.x = letterHeight;
            itemSize.y = letterHeight;
            // One scale fits wordLengthMax letters by rowCount rows into the area, and the same
            // factor is then applied to the letter size and the padding.
            float scaleOl = CalcScaleIcon.GetObjsScaleToFitArea(itemSize, wordLengthMax, rowCount, lettersPadding, areaRct, 2f, false);
            itemSize.x *= scaleOl;
            itemSize.y *= scaleOl;
            lettersPadding.x *= scaleOl;
            lettersPadding.y *= scaleOl;
            letterHeight = itemSize.y;

            // Leftover height after the rows: with area height 600, letter 50 and padding 30 for 3
            // rows, 600 - (30 + 80*3) = 330, giving startPosY 300 - 165 - 30 - 25 = 80 and rows at
            // 80, 0 and -80.
            var gHeight = areaRct.height - (lettersPadding.y + (itemSize.y + lettersPadding.y) * rowCount);
            float startPosY = areaRct.height / 2 - gHeight / 2 - lettersPadding.y - itemSize.y / 2;
            int prevRowIdx = -1;
            float lineSize = 0;
            for (int i = 0; i < wordsInfo.Length; i++)
            {
                var wordRes = wordsInfo[i].wordRes != null ? wordsInfo[i].wordRes : string.Empty;
                wordObjsLst[i] = new GameObject("h_word_" + i.ToString());
                wordObjsLst[i].tag = "item";
                wordObjsLst[i].transform.SetParent(areaParent.transform);
                // Each letter takes letterHeight plus padding, with one extra padding at the end:
                // with 50 and 5, "cat" is 55*3 + 5 = 170 wide.
                Vector2 rowSize = new Vector2((letterHeight + lettersPadding.x) * wordsInfo[i].word.Length + lettersPadding.x, letterHeight);
                var boxCol = wordObjsLst[i].AddComponent<BoxCollider>();
                boxCol.size = rowSize; //necessary for calculate row size for align right
                var ltrPosition = wordObjsLst[i].transform.localPosition;
                ltrPosition.z = -itemSize.y;
                // Detecting a new row this way relies on entries arriving in increasing row order,
                // which the parse loop produces.
                if (wordsInfo[i].rowIdx > prevRowIdx)
                {
                    ltrPosition.x = ((-areaRct.width / 2) + rowSize.x / 2);
                    lineSize = rowSize.x;
                }
                else
                {
                    // Later entries in a row follow the previous one after a gap of one letter
                    // height. On a 1000-wide area, widths 170 and 115 give centers -415 and
                    // -222.5, and the line width becomes 335.
                    ltrPosition.x = ((-areaRct.width / 2) + lineSize + letterHeight + rowSize.x / 2);
                    lineSize = lineSize + letterHeight + rowSize.x;
                }
                wordsInfo[i].rowWidth = lineSize;
                prevRowIdx = wordsInfo[i].rowIdx;
                ltrPosition.y = startPosY - ((letterHeight + lettersPadding.y) * wordsInfo[i].rowIdx);
                wordObjsLst[i].transform.localPosition = ltrPosition;

                var objSize = (Vector2)wordObjsLst[i].GetComponent<BoxCollider>().size;
                var objRct = new Rect(-objSize.x / 2, -objSize.y / 2, objSize.x, objSize.y);
                // The correct word, the order to display (empty for fixed entries), the entry
                // index and the scale all pass to the row's letter builder.
                wordObjsLst[i].AddComponent<WordRowScript>().CreateLetters(objRct, letterObj, wordsInfo[i].word, wordRes, string.Empty, 0f, lettersPadding, itemSize.y, rowPosZ, i, 0,scaleOl);
            }


            if (alignLeft == false)
            {
                //line size calc and align right, second loop cause must have line width
                prevRowIdx = -1;
                lineSize = 0;
                // Walking backward meets each row's last entry first, whose rowWidth is the full
                // row width. Every entry of that row is then shifted by half the free space: width
                // 1000 with row width 600 shifts by 200, which centers the row.
                for (int i = wordObjsLst.Length - 1; i >= 0; i--)
                {
                    float lineWidth = areaRct.width - wordsInfo[i].rowWidth;
                    var ltrPosition = wordObjsLst[i].transform.localPosition;
                    if (wordsInfo[i].rowIdx != prevRowIdx)
                    {
                        ltrPosition.x += (lineWidth / 2);
                        lineSize = lineWidth;
                    }
                    else
                    {
                        ltrPosition.x += (lineSize / 2);
                    }
                    prevRowIdx = wordsInfo[i].rowIdx;
                    wordObjsLst[i].transform.localPosition = ltrPosition;
                }
            }

            // The template is destroyed here, so a second layout would need a new letterObj.
            Destroy(letterObj);
            return wordObjsLst;
        }

        /// <summary>
        /// Puts any dragged letter of one word back at its slot at normal scale and clears every
        /// letter's collision and drag flags so no swap fires from stale state.
        /// </summary>
        void ResetCollisions(int inxW, bool isForce = false)
        {
            LetterScript[] letters = wordObjs[inxW].GetComponentsInChildren<LetterScript>();
            for (int i = 0; i < letters.Length; i++)
            {
                if (letters[i].Dragged)
                {
                    letters[i].GetComponent<ItemAnim>().ScaleObjToDefault(0);
                    letters[i].transform.localPosition = new Vector3(letters[i].StartXpos, letters[i].StartYpos, letters[i].StartZpos);
                }
                letters[i].bCollision = false;
                letters[i].Dragged = false;
            }
        }

        /// <summary>
        /// Moves the dragged letter into the slot of the first undragged letter flagged as
        /// colliding. The letters between the old and new slots slide one step toward the old slot:
        /// with slots 0, 10, 20 and 30, dragging the letter from 30 onto 10 moves the letters at 10
        /// and 20 to 20 and 30.
        /// </summary>
        void ProcessCollision(int inxW)
        {
            LetterScript[] letters = wordObjs[inxW].GetComponentsInChildren<LetterScript>();
            int iIntersect = -1;
            float s = -1;
            bool bIntersect = false;
            for (int i = 0; i < letters.Length; i++)
            {
                if (letters[i].bCollision && !letters[i].Dragged && iIntersect != i)
                {
                    iIntersect = i;
                    s = dragObj.GetComponent<LetterScript>().StartXpos;
                    dragObj.GetComponent<LetterScript>().StartXpos = letters[i].StartXpos;
                    // Clearing the flag stops the same contact from triggering another swap on the
                    // next frame.
                    letters[i].bCollision = false;
                    bIntersect = true;
                    break;
                }
            }
            if (bIntersect == true)
            {
                for (int i = 0; i < letters.Length; i++)
                {
                    if (!letters[i].Dragged)
                    {
                        if (dragObj.GetComponent<LetterScript>().StartXpos <= letters[i].StartXpos && letters[i].StartXpos < s)
                        {
                            letters[i].StartXpos += letters[i].stepLetter;
                        }
                        else if (dragObj.GetComponent<LetterScript>().StartXpos >= letters[i].StartXpos && letters[i].StartXpos > s)
                        {
                            letters[i].StartXpos -= letters[i].stepLetter;
                        }
                        letters[i].transform.localPosition = new Vector3(letters[i].StartXpos, letters[i].transform.localPosition.y, letters[i].transform.localPosition.z);
                    }
                }
            }
        }

        protected override void OnInterruptHelper()
        {
            // An interrupted drag is finished like a release: the letter drops into its slot, the
            // drag clears, and the word is checked.
            if (dragObj != null)
            {
                var ltrScript = dragObj.GetComponent<LetterScript>();
                ltrScript.Dragged = false;
                dragObj.transform.localPosition = new Vector3(ltrScript.StartXpos, ltrScript.StartYpos, ltrScript.StartZpos);
                dragObj.GetComponent<ItemAnim>().ScaleObjToDefault(3);
                dragObj = null;
                Check();
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (!InitBaseTaskUpdate()) return;

            // The hint hand may animate only while no letter is being dragged.
            isCanAnimHelper = dragObj == null;
            UpdateUnjamble();
        }

        void UpdateUnjamble()
        {
            if (InputS.GetMouseButtonDown(0) && dragObj == null)
            {
                RaycastHit hit;
                Physics.Raycast(CyvibexController.mainCamera.ScreenPointToRay(posMouse), out hit, CyvibexController.RayDistance);
                if (hit.collider != null)
                {
                    string strName = hit.collider.transform.name;
                    // Only colliders named with the "ltr" prefix can start a drag.
                    if (strName.Length > 3 && strName.Substring(0, 3) == "ltr")
                    {
                        CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.buttonClickDown);
                        // Reads the single character after the prefix as the word index; "ltr2"
                        // gives 2.
                        iRowSelected = int.Parse(strName.Substring(3, 1));
                        dragObj = hit.collider.gameObject;
                        wordSelPosY = dragObj.transform.position.y;
                        wordSelHeight = dragObj.GetComponent<BoxCollider>().bounds.size.y;
                        // Lifts the grabbed letter by half its height and moves it slightly toward
                        // the camera, above its neighbours.
                        dragObj.transform.localPosition = new Vector3(dragObj.transform.localPosition.x, dragObj.transform.localPosition.y + wordSelHeight / 2, dragObj.transform.localPosition.z - letterHeight / 10);
                        dragObj.GetComponent<ItemAnim>().ScaleObjDefaultTo(1.3f, 3);
                        inxWord = dragObj.GetComponent<LetterScript>().inxWord;
                        // Clears the word's flags before marking the new drag, so leftover
                        // collisions can't cause an immediate swap.
                        ResetCollisions(inxWord, false);
                        dragObj.GetComponent<LetterScript>().Dragged = true;
                    }
                }
            }
            if (InputS.GetMouseButtonUp(0))
            {
                if (dragObj == null)
                {
                    // A release with nothing dragged resets every word's letters.
                    for (int i = 0; i < wordsInfo.Length; i++)
                    {
                        ResetCollisions(i, true);
                    }
                    return;
                }
                LetterScript letter = dragObj.GetComponent<LetterScript>();
                dragObj.GetComponent<ItemAnim>().ScaleObjToDefault(3);
                // The letter snaps to StartXpos, which ProcessCollision may have changed to a new
                // slot.
                dragObj.transform.localPosition = new Vector3(letter.StartXpos, letter.StartYpos, letter.StartZpos);
                letter.Dragged = false;
                CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.buttonClickUp);

                // Check runs before dragObj is cleared; it relies on iRowSelected from pickup.
                Check();
                dragObj = null;
            }
            if (dragObj != null)
            {
                // Clamps the letter center between wordSelPosY - h/6 and wordSelPosY + h/2; with h
                // 60 and y 100 it stays within 90 to 130, while x follows the pointer.
                if (posDrag.y > wordSelPosY)
                {
                    dragObj.transform.position = new Vector3(posDrag.x, wordSelPosY + wordSelHeight / 2, dragObj.transform.position.z);
                }
                else if (posDrag.y < wordSelPosY - wordSelHeight * 2 / 3)
                {
                    dragObj.transform.position = new Vector3(posDrag.x, (wordSelPosY - wordSelHeight * 2 / 3) + wordSelHeight / 2, dragObj.transform.position.z);
                }
                else
                {
                    dragObj.transform.position = new Vector3(posDrag.x, posDrag.y + wordSelHeight / 2, dragObj.transform.position.z);
                }
                ProcessCollision(inxWord);

            }
        }

        /// <summary>
        /// Only a correctly solved word triggers the success sound and a save, but progress is
        /// reported after every drop.
        /// </summary>
        void Check()
        {
            bool isWordCorrect = wordObjs[iRowSelected].GetComponent<WordRowScript>().CheckCorrect(true);
            if (isWordCorrect)
            {
                StopHintHelper();
                StartCoroutine(EffectWordCorrect());
                SaveResult();
            }
            CheckAllCorrect(false);
        }

        /// <summary>
        /// Returns a row's letters ordered by local x, which is the order the player sees and the
        /// one saved and hinted.
        /// </summary>
        GameObject[] SortLettersObj(Transform LettersParentTransform)
        {
            List<GameObject> response = new List<GameObject>();
            for (int i = 0; i < LettersParentTransform.childCount; i++)
            {
                response.Add(LettersParentTransform.GetChild(i).gameObject);
            }
            response.Sort((obj1, obj2) => ((obj1.transform.localPosition.x >= obj2.transform.localPosition.x) ? 1 : -1));
            return response.ToArray();
        }

        /// <summary>
        /// Picks the first entry whose saved order differs from its word, then finds one letter to
        /// move. It returns false when there is nothing to hint, or when the row's letters show no
        /// text.
        /// </summary>
        protected override bool AnimHelper()
        {
            if (!base.AnimHelper()) return false;

            var iWordScrIdWrong = -1;
            for (int i = 0; i < wordObjs.Length; i++)
            {
                if (wordsInfo[i].wordRes != null && wordsInfo[i].word != wordsInfo[i].wordRes)
                {
                    iWordScrIdWrong = i;
                    break;
                }
                else if (iWordScrIdWrong != -1 && wordsInfo[i].wordRes != null)
                {
                    break;
                }
            }
            if (iWordScrIdWrong == -1)
            {
                HandHelper.AnimHelperStop();
                return false;
            }

            int fromIdx = -1;
            int toIdx = 0;
            var rowTrans = wordObjs[iWordScrIdWrong].transform;
            var letters = SortLettersObj(rowTrans);
            var curWord = "";
            for (int i = 0; i < letters.Length; i++)
            {
                curWord += letters[i].GetComponentInChildren<ISunText>().text;
            }
            if (string.IsNullOrEmpty(curWord))
            {
                HandHelper.AnimHelperStop();
                return false;
            }
            var curWordSrc = wordsInfo[iWordScrIdWrong].word;
            // Goes through each target position in turn; a matching letter already in place is
            // marked selected, and the first unselected match elsewhere becomes the move. With
            // target "cat" and current "act", 'c' at index 1 moves to index 0.
            for (int i = 0; i < curWordSrc.Length; i++)
            {
                for (int j = 0; j < curWord.Length; j++)
                {
                    if (curWord[j] == curWordSrc[i])
                    {
                        if (j == i)
                        {
                            letters[j].GetComponent<ItemAnim>().isSelected = true;
                            break;
                        }

                        if (!letters[j].GetComponent<ItemAnim>().isSelected)
                        {
                            letters[j].GetComponent<ItemAnim>().isSelected = false;
                            fromIdx = j;
                            toIdx = i;
                            break;
                        }
                    }
                }
                if (fromIdx != -1)
                {
                    break;
                }
            }
            // When no move is found the hand stops, but the method still returns true.
            if(fromIdx == -1)
            {
                HandHelper.AnimHelperStop();
            }
            else
            {
                var fromPosition = letters[fromIdx].transform.position;
                var toPosition = letters[toIdx].transform.position;
                var offset = fromPosition;
                // The hand starts half its own height below the letter to move.
                offset.y -= HandHelper.size.y / 2;
                HandHelper.Instance.AnimHelper(fromPosition, toPosition, offset, "move1(1.0);down(0.5);move2(1.0);upreal(0.5);move1(1.0);upfake(0.5);move3(0.2)");
            }

            return true;
        }

        public override void SetPause(bool value)
        {
            base.SetPause(value);
            // Disabling the component stops Update, so input is ignored while paused.
            enabled = !value;
        }

        /// <summary>
        /// Without a saved result, or when its length differs from the entry count, every puzzle
        /// entry gets a fresh shuffle. Otherwise each saved word that equals the correct word sets
        /// wordRes to null, and any other saved word becomes the order to show.
        /// </summary>
        private void LoadResult()
        {
            result = (TaskUnjumbleResult)LessonResult.GetTaskResult(task);
            if (result == null || result.words == null || result.words.Length != wordsInfo.Length)
            {
                for (int i = 0; i < wordsInfo.Length; i++)
                {
                    if (wordsInfo[i].wordRes != null)
                    {
                        wordsInfo[i].wordRes = TextUtils.Shuffle(wordsInfo[i].word);
                    }
                }
            }
            else if (result.words.Length >= wordsInfo.Length)
            {
                for (int i = 0; i < result.words.Length; i++)
                {
                    if (i < wordsInfo.Length)
                    {
                        if (result.words[i] == wordsInfo[i].word)
                        {
                            wordsInfo[i].wordRes = null;
                        }
                        else
                        {
                            wordsInfo[i].wordRes = result.words[i];
                        }
                    }
                }
            }
            if(result != null && result.words != null && result.words.Length > 0)
            {
                // A restored result is reported with isLoad set; this runs before any word objects
                // exist.
                CheckAllCorrect(true);
            }
        }

        /// <summary>
        /// Records the current on-screen order of every entry, fixed ones included, and also writes
        /// it back into wordsInfo so AnimHelper and CheckAllCorrect see the saved state.
        /// </summary>
        public override void SaveResult()
        {
            if (PreviewMode || !_loaded) return;

            if (task == null)
            {
                Debug.LogWarning("no task init, can't save result!");
                return;
            }
            if (wordObjs == null)
            {
                Debug.LogWarning("wordObjs is null, thus no result saved.");
                return;
            }
            var result = new TaskUnjumbleResult(task.taskId, task.view);
            result.words = new string[wordObjs.Length];
            for (int i = 0; i < wordObjs.Length; i++)
            {
                var rowTrans = wordObjs[i].transform;
                var letters = SortLettersObj(rowTrans);
                var curWord = "";
                for (int ltrInx = 0; ltrInx < letters.Length; ltrInx++)
                {
                    curWord += letters[ltrInx].GetComponentInChildren<ISunText>().text;
                }
                wordsInfo[i].wordRes = curWord;
                result.words[i] = curWord;
            }

            SaveCurrentResult(result);
        }

        /// <summary>
        /// Plays the success sound and waits half a second; nothing follows the wait.
        /// </summary>
        IEnumerator EffectWordCorrect()
        {
            CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.successClip);
            yield return new WaitForSeconds(0.5f);
        }

        public void OnVoiceoverFinished()
        {
            // Starts the forward button's circle timer with a value of 60 and no icon.
            frwButtonTScript.SetCircleTimer(60, false, CyvibexController.ButtonTypes.NoIcon);
        }

        /// <summary>
        /// Counts puzzle entries, those whose wordRes was non-null at parse time, that are solved,
        /// meaning their wordRes is null or equal to the word. Any unsolved one makes the result
        /// false; fixed entries count toward neither, so a task with no puzzle entries reports all
        /// correct.
        /// </summary>
        bool CheckAllCorrect(bool isLoad = false)
        {
            bool isAllCorrect = true;
            int selectAnswCount = 0;
            for (int i = 0; i < wordsInfo.Length; i++)
            {
                if (wordsInfoLst[i].wordRes != null)
                {
                    if (wordsInfo[i].wordRes == null || wordsInfo[i].word == wordsInfo[i].wordRes)
                    {
                        selectAnswCount++;
                        continue;
                    }
                    isAllCorrect = false;
                }
            }
            SelectedAnswCount = selectAnswCount;
            NotifyOnNewAnswerGiven(isAllCorrect, isLoad);
            return isAllCorrect;
        }
    }
}
