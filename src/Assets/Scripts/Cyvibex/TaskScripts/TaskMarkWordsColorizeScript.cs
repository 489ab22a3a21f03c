using Cyvibex;
using Cyvibex.Handlers;
using Cyvibex.TaskScripts;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Models.Results;
using Cyvibex.Models.Tasks;
using Cyvibex.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Cyvibex.TaskScripts
{
    /// <summary>
    /// This class is to select(mark/colorize) specific words in the text(verse)
    /// </summary>
    public class TaskMarkWordsColorizeScript : TaskMarkWordsScript
    {
        //An enum to set all the sub tasks options.
        public enum TaskMarkWordsColorSubTypes { MarkWord, MarkWordWithAppearingWrongWord };

        /// <summary>
        /// what part of result should have 100% colorized part of text
        /// </summary>
        private float percentColorizedLettersForDone = 100f;
        //verse number of the task.
        private string sVerceNum = "";
        //List of all letters that we can colorize.
        private List<ISunText> colorizeLettersTextMesh = new List<ISunText>();
        //color of the letters that still not colorize.
        private Color verseTextColor;
        //colr of the letters after colorizied.
        private Color verseTextBackgrounColor;
        //the text mesh of the all verse text.
        private ISunText verseTextMesh;
        //How many parts will be answer.
        private int answersCount = 0;
        //Int arrey of the start index of a word that needs to colorize.
        private int[] answerPartStartIdx;
        //bool arrey that contain if answer award was given.
        private bool[] answerHasAward;
        //The value of the award of each true colorized word.
        private readonly int answerAwardValue = 10;
        //The color that all other words change to if needed.
        private Color startFromColor = Color.clear;
        //Current tasks results if there are any.
        private TaskMarkWordsResult result;
        //If user click down on letter to colorize it.
        private bool isClickOnObj = false;
        //Only if user release the mouse that word will be colorize(no drag is needed).
        private readonly bool markOnlyOnTap = false;
        //What scroller is. To scroll if text is to big and scrolling is allowed.
        private ScrollingHandler scroller;
        //To check if the user currently in a draw mode(pen draw mode that only mark live effect and not do any task changes).
        private bool isDrawing = false;

        private void Start()
        {
            //Getting the data and set answer item to only correct one.
            //(There is no wrong answers, there is only no selected word and not all words selected((true || false) equals to (false)))
            task = (TaskMarkWords)InitCurrentTask();

            if (task == null)
            {
                return;
            }

            ((GameObject)Resources.Load("Prefabs/Tasks/Common/prefArea1")).GetComponent<tk2dSlicedSprite>().anchor =
                tk2dBaseSprite.Anchor.UpperCenter;
            if (string.IsNullOrEmpty(task.verse))
            {
                Debug.LogWarning("No verse text!");
                return;
            }

            LoadTaskAreas(SetAreas);
        }

        /// <summary>
        /// Set all areas from the task to the window.
        /// </summary>
        private void SetAreas(Task.Area[] areasData, BoxCollider bkgCollider)
        {
            AddDrawMenu(DrawPanel.PanelMode.markWordsColorize, false);

            for (int iAreaIdx = 0; iAreaIdx < areasData.Length; iAreaIdx++)
            {
                if (areasData[iAreaIdx].name == "work")
                {
                    // The work area is extended first, since every size below derives from
                    // workAreaSize.
                    workAreaSize = ExtendWorkAreaSizeToBottom(oWorkArea).size;

                    // default(Color) is transparent black and means "not set" for both colours; a
                    // colour deliberately set to transparent black is also treated as unset.
                    verseTextColor = areasData[iAreaIdx].fontColor == default ? ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Black] : areasData[iAreaIdx].fontColor;
                    verseTextBackgrounColor = areasData[iAreaIdx].bgColor == default ? Color.clear : areasData[iAreaIdx].bgColor;

                    // On failure no result is loaded and SetTask is not called.
                    if (!CreateVerseTextMesh(areasData[iAreaIdx]))
                        return;
                }
            }
            // The result is read after the letters exist because LoadResult matches saved entries
            // to colorizeLettersTextMesh by position.
            result = (TaskMarkWordsResult)LessonResult.GetTaskResult(task);
            LoadResult();
            SetTask();
        }

        /// <summary>
        /// Creating all the verse as it's own mesh and creating the unndar word lite effect of the words that need to be colorized after.
        /// </summary>
        private bool CreateVerseTextMesh(Task.Area areasData)
        {
            // Content hangs down from the top edge of the work area, so all row positions below
            // use negative y.
            GameObject scrollObj = new GameObject("scrollObj");
            scrollObj.transform.SetParent(oWorkArea.transform);
            scrollObj.transform.localPosition = new Vector2(0, workAreaSize.y / 2);

            sVerceNum = task.verseNum;
            // Height reserved at the bottom for the verse number, or 0 when there is none.
            float height = (sVerceNum.Length > 0) ? 60 : 0; //if it has verse number, allow some space at the bottom

            Object.Destroy(oWorkArea.GetComponent<tk2dSlicedSprite>());

            Vector2 sizePanels = new Vector2(workAreaSize.x, workAreaSize.y);
            SunSprite panelSprite = SunSprite.CreateSpriteFromCollection("Panel", scrollObj.transform, sizePanels,
                "ButtonIconCollection", "circleR40", false, false, 0.5f, 0.6f, TaskUtils.Anchor.MiddleCenter);

            panelSprite.Color = verseTextBackgrounColor;

            verseTextMesh = UTextCreate.CreateUiTextGO(panelSprite.gameObject, "Verse", true);
            verseTextMesh.color = verseTextColor;

            verseTextMesh.TextContainerSize = new Vector2(0.93f * workAreaSize.x, 0.95f * workAreaSize.y - height);
            verseTextMesh.Pivot = new Vector2(0.5f, 0.5f);

            // An itemsFontSize of 0 falls back to task.fontSizeFromHeight. The value is a
            // percentage of screen height, so 5 on a 1000-unit screen gives 50. It applies only to
            // scrollable areas.
            areasData.itemsFontSize = (areasData.itemsFontSize == 0) ? task.fontSizeFromHeight : areasData.itemsFontSize;

            if (areasData.itemsFontSize > 0 && areasData.isScrollable)
                verseTextMesh.FontSize((int)(areasData.itemsFontSize*CyvibexController.ScreenHeight/100));
            else
                verseTextMesh.FontSize(40, 15);

            // This call fills answersCount, which the check below and the array sizes depend on.
            // answersCount starts at 0 and only grows, so this runs once per task.
            string wordsWithMarks = VersePreProcessing(task.verse);

            if (answersCount <= 0)
            {
                Debug.LogWarning("Task has no answers!");
                return false;
            }

            answerPartStartIdx = new int[answersCount];
            answerHasAward = new bool[answersCount];

            List<string> verseParts = new List<string>();

            // A newline before '[' is dropped so each answer starts its own piece. For "a [bc] d"
            // the split gives "a " and "bc] d", which become the parts "a", "bc]" and "d". Each
            // part is laid out as its own row below the previous one.
            string[] mainVerseParts = wordsWithMarks.Replace("\n[", "[").Split('[');
            for (int iMainVersePartIdx = 0; iMainVersePartIdx < mainVerseParts.Length; iMainVersePartIdx++)
            {
                mainVerseParts[iMainVersePartIdx] = mainVerseParts[iMainVersePartIdx].Trim();
                if (!string.IsNullOrEmpty(mainVerseParts[iMainVersePartIdx]))
                {
                    int versePartEndIdx = mainVerseParts[iMainVersePartIdx].IndexOf(']');
                    int versePartLength = mainVerseParts[iMainVersePartIdx].Length;

                    // A piece that starts with ']' (an empty "[]") is skipped entirely, including
                    // any text after it.
                    if (versePartEndIdx > 0)
                    {
                        verseParts.Add(mainVerseParts[iMainVersePartIdx].Substring(0, versePartEndIdx + 1).Trim());

                        if (versePartEndIdx < versePartLength - 1)
                        {
                            verseParts.Add(mainVerseParts[iMainVersePartIdx].Substring(versePartEndIdx + 1, versePartLength - versePartEndIdx - 1).Trim());
                        }
                    }
                    else if (versePartEndIdx < 0)//No answers verse section.
                    {
                        verseParts.Add(mainVerseParts[iMainVersePartIdx]);
                    }
                }
            }

            //creating all the part verse text as logoic words by mark
            int linesCount = 0;
            int versePartCounter = 0;
            int colorizePartCounter = 0;
            float lastPartXOffset = 50;
            float marginVertical = lastPartXOffset;
            float offSetY = lastPartXOffset;
            float nextOffset = 0;
            int verseTextMeshFontSize = (int)verseTextMesh.fontSize;
            foreach (string s in verseParts)
            {
                ISunText verceText = UTextCreate.CreateUiTextGO(scrollObj, "VersePart#" + versePartCounter, true);

                // Laid out first at full work-area height to measure preferredHeight, then shrunk
                // to that height.
                verceText.TextContainerSize = new Vector2(0.93f * workAreaSize.x, workAreaSize.y);
                verceText.text = s;

                verceText.TextContainerSize = new Vector2(0.93f * workAreaSize.x, verceText.preferredHeight);
                verceText.FontSize(verseTextMeshFontSize);

                verceText.transf.localPosition = new Vector3(0, -offSetY - verceText.preferredHeight / 2, -1);

                if (s.IndexOf(']') > 0)
                {
                    verceText.gameObj.name = "VerseColorPart#" + versePartCounter;

                    // Triple height and wrapping give the enlarged answer font room before
                    // preferredHeight is read for positioning.
                    verceText.TextContainerSize = new Vector2(0.93f * workAreaSize.x, 3* verceText.preferredHeight);
                    verceText.horizontalOverflow = HorizontalWrapMode.Wrap;
                    verceText.FontSize(120, 30);

                    // The closing bracket is removed before display so the letter indices match
                    // the shown text.
                    string colorizePart = s.TrimEnd(']');

                    verceText.text = colorizePart;
                    // Raises the answer part by fontSize * padding / 90; with font size 90 and
                    // padding 10 that is 10 units.
                    verceText.transf.localPosition = new Vector3(
                        0,
                        -offSetY - verceText.preferredHeight / 2 + verceText.fontSize * CyvibexController.padding / 90,
                        -1
                        );

                    // The letters of answer part x run from answerPartStartIdx[x] up to the next
                    // part's start, or to the list end for the last part. CheckAllCorrect depends
                    // on this layout.
                    answerPartStartIdx[colorizePartCounter] = colorizeLettersTextMesh.Count;
                    colorizePartCounter++;
                    int colorizePartLetterCounter = 0;
                    float oldFontSize = verceText.fontSize;
                    foreach (TextUtils.LangLetterSymbol l in TextUtils.SplitWordByLangSymbols(colorizePart))
                    {
                        // Spaces get no letter object, so they never count toward an answer.
                        if (!TextUtils.IsSpaceMark(l.value[0]))
                        {
                            Bounds letterBoundsInOuterText = verceText.GetPhraseBounds(l.firstIdx, l.lastIdx);

                            float letterMarkPosX = verceText.transf.localPosition.x + letterBoundsInOuterText.center.x;
                            float letterMarkPoxY = letterBoundsInOuterText.center.y - verseTextMeshFontSize * 0.01f;

                            // The name must contain "Letter", because Update recognises a hit
                            // letter by that substring.
                            ISunText letterTextmesh = UTextCreate.CreateUiTextGO(scrollObj,
                                "ink_VersePart#" + versePartCounter + "Letter" + l.value, true);

                            letterTextmesh.TextContainerSize = letterBoundsInOuterText.size;
                            letterTextmesh.text = l.value;
                            letterTextmesh.FontSize(oldFontSize);

                            // The unfilled colour is the panel background colour, or white when
                            // none is set. CheckAllCorrect, AnimHelper and SaveResult treat a
                            // letter as uncoloured only when its colour equals this same value, so
                            // all four places must use the same expression.
                            letterTextmesh.color = verseTextBackgrounColor == default ? Color.white : verseTextBackgrounColor;
                            letterTextmesh.SetOutline(verseTextColor);

                            letterTextmesh.transf.localPosition = new Vector3(letterMarkPosX, letterMarkPoxY, -2);

                            BoxCollider letterCollider = letterTextmesh.AddBoxCollider();
                            Bounds colliderBounds = letterTextmesh.GetPhraseBoundsFromVertex(0, l.lastIdx - l.firstIdx);
                            letterCollider.size = new Vector3(colliderBounds.size.x, colliderBounds.size.y, 1);
                            letterCollider.center = colliderBounds.center;

                            colorizeLettersTextMesh.Add(letterTextmesh);
                        }
                        //increasing the letter counter in the given part
                        colorizePartLetterCounter++;
                    }
                    // Only the per-letter objects remain, since the part's own text is destroyed.
                    // The next part starts below this one, less the upward shift applied to it.
                    nextOffset = verceText.preferredHeight - verceText.fontSize * CyvibexController.padding / 90;
                    Object.Destroy(verceText.gameObj);
                }
                else
                {
                    verceText.color = verseTextColor;

                    verceText.TextContainerSize = new Vector2(0.93f * workAreaSize.x, verceText.preferredHeight);
                    nextOffset = verceText.preferredHeight;
                }
                //increasing the word counter in the given verse
                versePartCounter++;

                offSetY += nextOffset;
            }

            // Panel height is the stacked rows, plus the verse-number band, plus a bottom margin
            // equal to the 50-unit top margin.
            sizePanels = new Vector2(0.95f * workAreaSize.x, offSetY + height + marginVertical);
            panelSprite.Size = sizePanels;

            panelSprite.transform.localPosition = new Vector3(0, -sizePanels.y / 2, -0.5f);

            if (sVerceNum.Length > 0)
            {
                VerseLinkFormat(verseTextMeshFontSize - 5, panelSprite, height);
            }

            // Content taller than the work area always gets a scroller, whatever the area setting
            // says.
            if (workAreaSize.y < sizePanels.y)
            {
                areasData.isScrollable = true;  //if task is from older version, need to create scroll
            }

            if (areasData.isScrollable)
            {
                ScrollingHelper scrollHelper = scrollObj.AddComponent<ScrollingHelper>();
                Vector2 viewPortSize = new Vector2(workAreaSize.x, workAreaSize.y);
                scroller = scrollHelper.SetScrollController(
                    CyvibexController.DirectionMode.Vertical,
                    viewPortSize,
                    true,
                    true,
                    0,
                    0
                    );
                scrollHelper.UpdateContentSize(sizePanels + new Vector2(0, 3 * CyvibexController.padding), true, 0, 0);

                scrollHelper.DemonstrateScrolling();
            }

            // The full-verse text mesh only supplied the font size and the preprocessing, and must
            // not be used after this.
            Object.Destroy(verseTextMesh.gameObj);
            return true;
        }

        /// <summary>
        /// Pre formatting the string of the given verse before running it through the creation of it's separate mesh with the colorzable text.
        /// </summary>
        private string VersePreProcessing(string sVerseIn)
        {
            string sVerse = sVerseIn;
            char startMark = '\x0014'; //DC4
            char endMark = '\x0011'; //DC1

            // Braces map to the same control characters as brackets, so "{...}" comes back as
            // "[...]" and counts as an answer in this task.
            string sVerseReplaced = sVerse
                .Replace('[', startMark)
                .Replace(']', endMark)
                .Replace('{', startMark)
                .Replace('}', endMark);

            verseTextMesh.text = sVerseReplaced;
            string sVerseMarked = verseTextMesh.text.Replace(startMark, '[').Replace(endMark, ']');

            // Only a ']' that follows an open '[' closes an answer. A stray ']' is ignored and an
            // unclosed '[' is not counted, so "[a] b] [c" gives one answer.
            bool isMarked = false;
            foreach (char c in sVerseMarked)
            {
                if (c == '[')
                {
                    isMarked = true;
                }
                else if (isMarked && c == ']')
                {
                    isMarked = false;
                    answersCount++;
                }
            }

            CurrentTask.AnswerStarsCount = answersCount;
            CurrentTask.isAnswersItemAlwaysCorrect = true;

            return sVerseMarked;
        }

        /// <summary>
        /// Adding the verse number to the mesh.
        /// </summary>
        private void VerseLinkFormat(int fontSize, SunSprite panelSprite, float verseLinkTextMeshHeight)
        {
            ISunText sVerceLinkText = UTextCreate.CreateUiTextGO(panelSprite.gameObject, "VerseLink", true);

            sVerceLinkText.TextContainerSize = new Vector2(
            0.9f * oWorkArea.GetComponent<BoxCollider>().size.x, verseLinkTextMeshHeight);

            // The verse number font never goes below 12.
            sVerceLinkText.FontSize(fontSize < 12 ? 12 : fontSize);
            sVerceLinkText.text = sVerceNum;

            // Uses the verse colour at 75% of its alpha.
            sVerceLinkText.color = verseTextColor * new Vector4(1, 1, 1, 0.75f);

            sVerceLinkText.transf.localPosition =
                new Vector3(0, -panelSprite.Size.y / 2 + sVerceLinkText.preferredHeight + CyvibexController.padding, -1);
        }

        /// <summary>
        /// pausing task
        /// </summary>
        public override void SetPause(bool value)
        {
            base.SetPause(value);
        }

        /// <summary>
        /// Running update by frame.
        /// </summary>
        private void Update()
        {
            // Scrolling pauses during a colouring stroke so that a drag colours letters instead.
            if (scroller != null && !isDrawing)
            {
                scroller.ScrollController();
            }

            //Update base task settings
            if (!InitBaseTaskUpdate(false, true))
                return;

            isCanAnimHelper = !isDrawing;

            // With the 100% threshold, a finished task takes no further input.
            if (currStatusFromResult == TaskResult.Status.Done)
            {
                isStatusDone = true;
                if (percentColorizedLettersForDone >= 100)
                    return;
            }

            Vector3 mousePos = InputS.mousePosition;

            //if user click down colorize wanted word
            if (InputS.GetMouseButtonDown(0))
            {
                RaycastHit hit;

                if (Physics.Raycast(MainCamera.ScreenPointToRay(mousePos), out hit) &&
                    hit.collider.name.IndexOf("Letter") > -1)
                {
                    SetMarkWords(hit.collider.gameObject);
                    // Drawing starts only when the press lands on a letter; a press elsewhere
                    // leaves the drag to the scroller.
                    isDrawing = true;
                }
            }
            //Adding the ability to work by draging if needed(not only click to colorize a single word)
            else if (!markOnlyOnTap && InputS.GetMouseButton(0))
            {
                RaycastHit hit;

                if (Physics.Raycast(
                        MainCamera.ScreenPointToRay(mousePos), out hit, CyvibexController.RayDistance) &&
                    hit.collider.name.IndexOf("Letter") > -1)
                {
                    SetMarkWords(hit.collider.gameObject);
                }
            }
            //if user realse mouse check for done and let the user see next button.
            else if (InputS.GetMouseButtonUp(0))
            {
                isDrawing = false;
                bool isWin = false;
                CyvibexController.soundControl.StopAudio();
                // The check runs only if at least one letter was coloured since the press.
                if (isClickOnObj && !isWin)
                {
                    CheckAllCorrect();
                }

                isClickOnObj = false;
            }
        }

        /// <summary>
        /// Colorize letter to color that user selected.
        /// </summary>
        private void ColorizeLetter(ISunText t)
        {
            // Color.clear equals default, so the first colouring picks a random start. In magic
            // mode each letter takes the next rainbow colour after the previous one.
            startFromColor = startFromColor == default ? ColorUtils.RandomColor() : startFromColor;
            Color c = sctDrawMenu.isMagicColor ? ColorUtils.RainbowColor(startFromColor) : sctDrawMenu.selectedColor;
            startFromColor = c;
            t.color = c;
        }

        /// <summary>
        /// Colorize letter and play sound of coloring when user click on it.
        /// </summary>
        private void SetMarkWords(GameObject objToChange)
        {
            ColorizeLetter(objToChange.GetComponent<ISunText>());

            //Sounds
            CyvibexController.soundControl.
                PlayAudio(CyvibexController.soundControl.scratchingClip, true, AudioControlBase.AudioKind.Sound);

            isClickOnObj = true;
        }

        /// <summary>
        /// Checking abd updating the stars that are created on complited colorized words.
        /// </summary>
        /// <returns>Number of selected answers</returns>
        private int CheckAllCorrect(bool isLoadTask = false)
        {
            bool isWin = true;
            // wrongLetters ends up as the number of coloured letters. isWin is tested on the
            // running value, so with the 100% threshold a single uncoloured letter clears it; 10
            // letters need all 10 coloured. An empty letter list leaves isWin true.
            int wrongLetters = colorizeLettersTextMesh.Count;

            foreach (ISunText t in colorizeLettersTextMesh)
            {
                if (t.color == (verseTextBackgrounColor == default ? Color.white : verseTextBackgrounColor))
                    wrongLetters--;

                if (wrongLetters < percentColorizedLettersForDone * colorizeLettersTextMesh.Count / 100)
                    isWin = false;
            }

            int selectedAnsw = 0;
            for (int x = 0; x < answerPartStartIdx.Length; x++)
            {
                bool isAnswerHasAward = true;
                int _start = answerPartStartIdx[x];
                int _end = (x + 1) < answerPartStartIdx.Length ? answerPartStartIdx[x + 1] : colorizeLettersTextMesh.Count;
                for (int i = _start; i < _end; i++)
                {
                    if (colorizeLettersTextMesh[i].color ==
                        (verseTextBackgrounColor == default ? Color.white : verseTextBackgrounColor))
                    {
                        isAnswerHasAward = false;
                    }
                }
                // An answer is complete once all its letters are coloured; an answer with no
                // letters always counts as complete. Score is added only the first time and never
                // while loading. answerHasAward is only ever set to true here, so uncolouring a
                // word later does not take the award back.
                if (isAnswerHasAward)
                {
                    if (!isLoadTask && !answerHasAward[x])
                    {
                        AddScore(answerAwardValue, oWorkArea.transform, new Vector3(0, 0, -10));
                    }
                    answerHasAward[x] = isAnswerHasAward;
                    selectedAnsw++;
                }
            }
            SelectedAnswCount = selectedAnsw;
            showDonePanelDelayedForOldNav = true;
            NotifyOnNewAnswerGiven(isWin, isLoadTask);
            return SelectedAnswCount;
        }

        /// <summary>
        /// Adding score for words that colorized correctly.
        /// </summary>
        private void AddScore(int itemScore, Transform trfm, Vector3 offset)
        {
            AddTaskAdditionalScore(itemScore);
            DiamondScorePanel.Instance.AddAdditionalScore(itemScore);
            ScoreFly.Show(trfm, "+" + itemScore, offset, -1, ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Yellow],false);
        }

        /// <summary>
        /// Overridden animation between text for that marks user where to look when task is loaded.
        /// </summary>
        protected override bool AnimHelper()
        {
            Bounds vertexToSelectBounds = new Bounds();
            Vector3 vertexToSelectPos = new Vector3();

            // Points the hand at the first uncoloured letter. A zero position means none was
            // found, so a letter exactly at the world origin is also treated as none.
            foreach (ISunText t in colorizeLettersTextMesh)
            {
                if (t.color ==
                    (verseTextBackgrounColor == default ? Color.white : verseTextBackgrounColor))
                {
                    vertexToSelectBounds = t.GetPhraseBoundsFromVertex(0, 0);
                    vertexToSelectPos = t.transf.TransformPoint(vertexToSelectBounds.center);
                    break; //no mark -> helper
                }
            }

            // find not marked and describe mark on hand on it.
            if (vertexToSelectPos != default)
            {
                // A target within 200 units of the screen bottom gets an upward swipe at the
                // bottom centre instead, and the scroller moves up 100 units.
                if (vertexToSelectPos.y < -CyvibexController.ScreenHeight / 2 + 200)
                {
                    Vector3 posBelow = new Vector3(0, -CyvibexController.ScreenHeight / 2 + 300, vertexToSelectPos.z);
                    Vector3 posMiddle = new Vector3(0, -CyvibexController.ScreenHeight / 2 + 400, vertexToSelectPos.z);
                    Vector3 posUp = posMiddle;
                    HandHelper.Instance.AnimHelper(posBelow, posMiddle, posUp, "move1(1.0);down(0.2);move2(0.2);up(0);");
                    if (scroller != null)
                        scroller.Position = new Vector2(0, (scroller.Position.y + 100));
                }
                else
                {
                    Vector3 posFirst = vertexToSelectPos;
                    Vector3 posSecond = posFirst;
                    posSecond.x += vertexToSelectBounds.size.x / 2;
                    Vector3 posCheck = posFirst;
                    posCheck.y -= HandHelper.size.y / 2;
                    HandHelper.Instance.AnimHelper(posFirst, posSecond, posCheck, "move1(1.0);down(0.2);move2(0.2);move1(0.2);up(0);clfake(0.1)");
                }
            }
            return true;
        }

        /// <summary>
        /// Saving the results to the DB.
        /// </summary>
        public override void SaveResult()
        {
            //If in preview or not yet loaded task - no need to save.
            if (PreviewMode || !_loaded)
                return;

            //Making sure that we actulay have a task.
            if (task == null)
            {
                Debug.LogWarning("no current task init, can't save result!");
                return;
            }

            TaskMarkWordsResult markWordsResult = new TaskMarkWordsResult(task.taskId);

            //Adding all of the colorized words option results.
            foreach (ISunText t in colorizeLettersTextMesh)
            {
                // One entry per letter in list order. LoadResult restores by the same index, so
                // letter order must stay stable between save and load. Colours are stored as RGBA
                // hex.
                markWordsResult.selects.Add(t.color != (verseTextBackgrounColor == default ? Color.white : verseTextBackgrounColor));
                markWordsResult.selectsColors.Add(ColorUtility.ToHtmlStringRGBA(t.color));
            }
            SaveCurrentResult(markWordsResult);
        }

        /// <summary>
        /// Loading the result by marking it on the verse and then checking for all answers correct.
        /// </summary>
        private void LoadResult()
        {
            if (result == null || result.selects.Count == 0)
                return;

            for (int i = 0; i < colorizeLettersTextMesh.Count; i++)
            {
                // Extra saved entries are ignored, and letters without an entry stay uncoloured.
                if (result.selects.Count > i)
                {
                    if (result.selects[i])
                        colorizeLettersTextMesh[i].color = ColorUtils.HexToColor(result.selectsColors[i], "");
                }
            }

            // isLoadTask suppresses score during the restore.
            CheckAllCorrect(isLoadTask: true);
        }
    }
}
