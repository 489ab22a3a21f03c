/*
 * Runs a code-lock unjumble task. The task text holds one answer per line, made of bracketed
 * blocks, and each block position becomes one wheel of a CodeLock; the player turns the wheels
 * until a row spells a correct line. Start hands off to LoadTaskAreas, whose SetAreas callback
 * builds the answer text area for "work" and the lock for "work2". CreateUnjumble parses the text,
 * builds the lock, replays any saved result and, in game mode, adds the best-result panel. In
 * Update, releasing a press on a lock item schedules CheckDelayed, which compares the cleaned
 * selection with the answers still open. A match animates into the text area, where ShowAnswerText
 * blanks that answer, redraws the list and calls CheckAllCorrect; SaveResult stores the indices of
 * blanked answers and LoadResult replays them.
 */
namespace Cyvibex.TaskScripts
{
    using DG.Tweening;
    using Handlers;
    using L10n;
    using Models.Results;
    using Models.Tasks;
    using Cyvibex.TaskScripts.Common;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using Utils;
    using static CyvibexController;
    /// <summary>
    /// Task script whose parsed answers, wheel data and found-answer state live in the fields below
    /// and are shared by the parsing, input, hint and save paths.
    /// </summary>
    public class TaskUnjumbleCodelockScript : TaskScript
    {
        TaskUnjumble task;
        string sText = "No text!";
        /// <summary>
        /// Replaced in CreateUnjumble by the number of non-empty text lines, one ItemPoint per line
        /// on each wheel.
        /// </summary>
        int itemPointsCount = 4;
        /// <summary>
        /// Scale of the best-result panel once visible; it starts near zero when there is no best
        /// result yet and grows to this on the first reward.
        /// </summary>
        readonly float brScale = 0.65f;
        /// <summary>
        /// Set in CreateAnswersTextContainer; Update and ShowAnswerText scroll only when the answer
        /// text is taller than this.
        /// </summary>
        float workAreaHeight;

        TaskUnjumbleResult result;
        bool bLoadResult;
        /// <summary>
        /// Number of wheels, equal to the largest block count found on any line.
        /// </summary>
        int codeLockItemsCount;
        private CodeLock codeLock;
        /// <summary>
        /// Current lock selection with soft hyphens, spaceNewLine characters and trailing
        /// whitespace removed, so it compares directly with answersTextList entries.
        /// </summary>
        string codeLockSelection = "";
        /// <summary>
        /// Unshuffled blocks as [wheel][line]; AnimHelper reads the target block for a wheel from
        /// here.
        /// </summary>
        string[][] answersTextBlocks;

        bool keepAnswersOrder;
        ISunText answersTextContainer;
        /// <summary>
        /// Correct answers; a found answer is replaced by string.Empty instead of removed, so
        /// indices stay stable for numbered slots, saving and the hint.
        /// </summary>
        private List<string> answersTextList = new List<string>();
        /// <summary>
        /// Found answers in display order; with keepAnswersOrder it is pre-filled with one empty
        /// slot per answer, otherwise it grows as answers are found.
        /// </summary>
        private List<string> givenAnswersList = new List<string>();
        private Color codeLockTextColor;
        private Color codeLockFrameColor;
        private Color bestResultFontColor;
        private Color bestResultBgColor;

        /// <summary>
        /// Diamonds earned this session; saved as currentBestResult and compared with bestResValue
        /// for the new-record state.
        /// </summary>
        int diamondsReward;
        BestResult bestResult;
        int bestResValue;
        ScrollingHelper scroller;

        bool animateAnswer;
        /// <summary>
        /// SelectedAnswCount right after saved answers are replayed, so the reward table counts
        /// only answers found in this session.
        /// </summary>
        int answersCountAtStart;
        /// <summary>
        /// Wheel and answer targeted by the running hint; -1 means no hint has chosen a target.
        /// </summary>
        int itemIdx = -1, answerIdx = -1;

        /// <summary>
        /// True between a press on a CodeLockItem collider and its release; it also blocks the hint
        /// helper while held.
        /// </summary>
        bool hitToTarget;
        Coroutine delayCo;

        void Start()
        {
            // InitCurrentTask supplies the task data; without a TaskUnjumble nothing else is set
            // up.
            task = (TaskUnjumble)InitCurrentTask();
            if (task == null) { return; }

            // init text
            if (!string.IsNullOrEmpty(task.text))
            {
                sText = task.text;
            }
            else
            {
                Debug.LogWarning("TaskUnjumble - codelock - No text!");
            }

            // Read before LoadTaskAreas, because CreateUnjumble uses it to decide whether to build
            // numbered placeholders.
            keepAnswersOrder = task.keepAnswersOrder;

            // init areas
            LoadTaskAreas(SetAreas);
        }

        void SetAreas(Task.Area[] areasData, BoxCollider bkgCollider)
        {
            // CreateUnjumble writes into answersTextContainer, so the "work" entry has to come
            // before "work2" in areasData.
            for (int i = 0; i < areasData.Length; i++)
            {
                if (areasData[i].name == "work")
                {
                    answersTextContainer = CreateAnswersTextContainer(oWorkArea, areasData[i].fontColor, areasData[i].itemsAlignment, areasData[i].itemsFontSize);
                    // Moves the answer area 5 units toward negative z, in front of its siblings.
                    oWorkArea.transform.localPosition += new Vector3(0, 0, -5);

                    bestResultFontColor = areasData[i].itemsFontColor;
                    bestResultBgColor = areasData[i].itemsBgColor;
                }
                else if (areasData[i].name == "work2")
                {
                    codeLockTextColor = areasData[i].itemsFontColor;
                    // default(Color) is taken as "not set", which falls back to the brown palette
                    // colour.
                    codeLockFrameColor = areasData[i].bgColor == default(Color)
                        ? ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Brown]
                        : areasData[i].bgColor;

                    CreateUnjumble(oWorkArea2);
                }
            }

            if (oWorkArea2 == null)
            {
                Debug.LogWarning("TaskUnjumble - codelock - WorkArea2 is NULL!");
            }
        }

        ISunText CreateAnswersTextContainer(GameObject areaParent, Color textColor, TaskUtils.Anchor anchor, float fontSize)
        {
            Vector2 workAreaSize = areaParent.GetComponent<BoxCollider>().size;

            // update area width
            if (workAreaSize.x > 0.95f * ScreenWidth)
            {
                // Only the width is reduced, to 95% of the area: with ScreenWidth 10 and width 12
                // it becomes 11.4, which can still exceed the screen.
                workAreaSize = new Vector2(0.95f, 1) * workAreaSize;
            }

            workAreaHeight = workAreaSize.y;

            // Create root text transf
            GameObject textContainer = new GameObject("AnswerTexts");
            textContainer.transform.SetParent(areaParent.transform);
            textContainer.transform.localPosition = new Vector3(0, 0, -0.1f);

            // Scroller Helper
            scroller = textContainer.AddComponent<ScrollingHelper>();
            // The text is created under the scroller's content transform so that vertical
            // scrolling moves it within workAreaSize.
            scroller.SetScrollController(CyvibexController.DirectionMode.Vertical, workAreaSize);

            // Create textContainer
            ISunText answTextContainer = UTextCreate.CreateUiTextGO(
                textContainer.transform.Find(scroller.ContentTrfName).gameObject, "AnswersTextContainer");
            answTextContainer.TextContainerSize = workAreaSize;
            // Overflow lets the text grow past the box; the scroller handles what does not fit.
            answTextContainer.verticalOverflow = VerticalWrapMode.Overflow;
            answTextContainer.color = textColor == default(Color)
                ? ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TextDefault]
                : textColor;
            // A font size of zero or less falls back to 30.
            answTextContainer.FontSize(fontSize > 0 ? (int)fontSize : 30);
            // The modulo keeps the value in 0–2, which are UpperLeft, UpperCenter and UpperRight
            // in Unity's TextAnchor, so the text always starts in the top row.
            answTextContainer.alignment = (TextAnchor)((int)anchor % 3);

            return answTextContainer;
        }

        void CreateUnjumble(GameObject areaParent)
        {
            int i, j, k, a;
            // Splits the task into answer lines; blank lines between them are dropped and do not
            // count as lines.
            string[] itemPointsLines = sText.Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
            // Closing brackets are separators, so "[The] [cat]" after the "] [" replace becomes
            // "[The][cat]" and splits into "[The" and "[cat".
            char[] split = new[] { ']', '}' };
            // In Words view the blocks of a line are joined with a space; otherwise they join with
            // nothing, e.g. "[co][de]" reads "code".
            string selectionConnector = task.lineView == TaskUnjumble.LineView.Words ? TextUtils.spaceChar.ToString() : string.Empty;

            itemPointsCount = itemPointsLines.Length;
            if (itemPointsCount < 4)
            {
                Debug.Log("TaskUnjumble - codelock - itemPointsCount = " + itemPointsCount);
            }

            // Find max CodeLockItemsCount
            codeLockItemsCount = 0;
            string[] itemPointsLine = null;
            for (i = 0; i < itemPointsCount; i++)
            {
                itemPointsLine = itemPointsLines[i].Trim().Replace("] [", "][")
                                                  .Split(split, System.StringSplitOptions.RemoveEmptyEntries);

                if (itemPointsLine.Length > codeLockItemsCount)
                {
                    codeLockItemsCount = itemPointsLine.Length;
                }
            }

            // Out-of-range block counts only log a warning; building goes on with the counted
            // number of wheels.
            if (codeLockItemsCount < 2)
            {
                Debug.LogWarning("TaskUnjumble - codelock - Not enought text blocks!");
            }
            else if (codeLockItemsCount > 6)
            {
                Debug.LogWarning($"TaskUnjumble - codelock - Too mush text blocks! count={codeLockItemsCount}");
            }

            // Wheels are indexed first, then lines; a line with fewer blocks than the widest line
            // leaves its slots on the later wheels unset.
            CodeLock.ItemPoint[][] itemPoints = new CodeLock.ItemPoint[codeLockItemsCount][];
            answersTextBlocks = new string[codeLockItemsCount][];
            for (i = 0; i < codeLockItemsCount; i++)
            {
                itemPoints[i] = new CodeLock.ItemPoint[itemPointsCount];
                answersTextBlocks[i] = new string[itemPointsCount];
            }

            bool addToCorrect;
            string[] items;
            string itemsTotal;
            for (j = 0; j < itemPointsCount; j++)
            {
                addToCorrect = true;

                // A line containing '{' anywhere still puts its blocks on the wheels but is left
                // out of the correct answers, so it serves only as a wrong combination.
                if (itemPointsLines[j].IndexOf('{') >= 0)
                {
                    addToCorrect = false; // can add in bad answers
                }

                items = itemPointsLines[j].Trim().Replace("] [", "][")
                                          .Split(split, System.StringSplitOptions.RemoveEmptyEntries);
                itemsTotal = string.Empty; // for new correct answ

                for (k = 0; k < items.Length; k++)
                {
                    // Keeps the text after the first '['; IndexOf returning -1 gives Substring(0),
                    // the whole piece.
                    itemPoints[k][j].text = items[k].Substring(items[k].IndexOf('[') + 1);
                    // Trimming is skipped for one-character blocks, so a block that is a single
                    // space keeps that space.
                    if (itemPoints[k][j].text.Length > 1)
                    {
                        itemPoints[k][j].text = itemPoints[k][j].text.Trim();
                    }
                    // The line index is the id, which links the blocks of one line across wheels
                    // after shuffling.
                    itemPoints[k][j].id = j;
                    itemsTotal = itemsTotal + itemPoints[k][j].text + selectionConnector;

                    answersTextBlocks[k][j] = itemPoints[k][j].text;
                }

                if (addToCorrect)
                {
                    // Soft hyphens and the trailing connector are removed, e.g. Words view "The
                    // cat " becomes "The cat", matching how OnCodeLockSelected cleans the
                    // selection.
                    answersTextList.Add(itemsTotal.Replace(TextUtils.hyphenSoft.ToString(), "").TrimEnd());
                }
            }

            // A minimum between 1 and the answer count minus one switches the task to accept any
            // correct subset.
            if (task.minAnswerCount > 0 && task.minAnswerCount < answersTextList.Count)
            {
                task.answType = Task.AnswType.MultiAnyCorrect;
            }

            // shuffle all elements
            for (a = 0; a < codeLockItemsCount; a++)
            {
                // Each wheel is shuffled separately, so the same slot index on different wheels
                // usually comes from different lines.
                TaskUtils.ShuffleArray(itemPoints[a]);
            }

            // check if first and second elements are the same
            if (codeLockItemsCount > 1 && itemPoints[0][0].id == itemPoints[1][0].id)
            {
                CodeLock.ItemPoint tempItem = itemPoints[0][0];
                itemPoints[0][0] = itemPoints[0][1];
                itemPoints[0][1] = tempItem;
            }

            if (task.cleanDuplicates)
            {
                // Every wheel is later padded up to at least this size, or up to the largest
                // deduplicated wheel if that is bigger.
                int maxCount = 4;
                for (i = 0; i < codeLockItemsCount; i++)
                {
                    var cleanArray = new List<CodeLock.ItemPoint>();
                    for (j = 0; j < itemPoints[i].Length; j++)
                    {
                        // Keeps the first ItemPoint of each distinct text; a later duplicate with
                        // another line id is dropped.
                        if (!cleanArray.Exists(s => s.text == itemPoints[i][j].text))
                        {
                            cleanArray.Add(itemPoints[i][j]);
                        }
                    }

                    itemPoints[i] = cleanArray.ToArray();

                    if (cleanArray.Count > maxCount)
                    {
                        maxCount = cleanArray.Count;
                    }
                }

                // add more variants
                for (int r = 0; r < codeLockItemsCount; r++)
                {
                    int l = itemPoints[r].Length;
                    if (l < maxCount)
                    {
                        List<CodeLock.ItemPoint> tempNewItemPoints = itemPoints[r].ToList();
                        // Adds maxCount - l + 1 random copies of the wheel's own entries: with l =
                        // 3 and maxCount = 4 it adds 2, giving 5 slots.
                        for (int rr = l - 1; rr < maxCount; rr++)
                        {
                            tempNewItemPoints.Add(itemPoints[r][Random.Range(0, l)]);
                        }
                        itemPoints[r] = tempNewItemPoints.ToArray();
                    }
                }
            }

            Vector2 workAreaSize = areaParent.GetComponent<BoxCollider>().size;
            // Leaves 0.9 × padding on each side of the lock.
            workAreaSize = new Vector2(workAreaSize.x - 1.8f * CyvibexController.padding, workAreaSize.y);

            codeLock = CodeLock.Create(areaParent.transform, new Vector3(0, 0, -1.5f), itemPoints, workAreaSize, codeLockTextColor, codeLockFrameColor, task.verticalMode, true);
            if (task.lineView == TaskUnjumble.LineView.Words)
            {
                codeLock.selectionConnector = selectionConnector;
            }
            codeLock.EqualItemSizes = true;
            // From here on every wheel change refreshes codeLockSelection through
            // OnCodeLockSelected.
            codeLock.SubscribeOnSelection(OnCodeLockSelected);
            codeLockSelection = codeLock.Selection;

            // set score stars count
            task.AnswerStarsCount = answersTextList.Count;
            if (task.AnswerStarsCount == 1)
            {
                // Adding 3 moves the alignment from the top row to the middle row of TextAnchor,
                // centring a lone answer vertically.
                answersTextContainer.alignment += 3;
            }

            // Only single var needed to create a placeholder for text
            if (keepAnswersOrder)
            {
                if (answersTextList.Count > 1)
                {
                    for (i = 0; i < answersTextList.Count; i++)
                    {
                        givenAnswersList.Add("");
                        answersTextContainer.text += (i + 1) + ": " + TextUtils.spaceNewLine;
                    }
                }
                else
                {
                    givenAnswersList.Add("");
                    answersTextContainer.text = "";
                }
            }

            // with result
            LoadResult();
            // A wheel with fewer than two non-blank entries is set to its only entry (id 0 when it
            // has none) and disabled, since it cannot be turned meaningfully.
            for (j = 0; j < codeLockItemsCount; j++)
            {
                int notEmptyText = 0;
                int notEmptyIdx = 0;
                foreach (var item in itemPoints[j])
                {
                    if (!string.IsNullOrWhiteSpace(item.text))
                    {
                        ++notEmptyText;
                        notEmptyIdx = item.id;
                    }
                }

                if (notEmptyText < 2)
                {
                    codeLock.SelectItemPointById(j, notEmptyIdx);
                    codeLock.EnableItem(j, false);
                }
            }

            if (task.gameMode)
            {
                string bestResText = L10n.Localization.Translate("BestResult").Replace("_", " ") + ": " + bestResValue;

                // Create result corner info
                bestResult = BestResult.Init("0", bestResText, BestResult.Flag.ShowBestResult | BestResult.Flag.ShowCounter | BestResult.Flag.ShowDiamond);
                bestResult.BackColor = bestResultBgColor;
                bestResult.CounterColor = bestResultFontColor != default(Color) ? bestResultFontColor : ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TextInverse];
                bestResult.BestResultColor = bestResult.CounterColor * new Vector4(1, 1, 1, 0.8f);
                bestResult.transform.SetParent(oWorkArea.transform);

                // position
                float titleTopY = titleBubbleScript.SubTitleTextMesh != null
                                    ? titleBubbleScript.SubTitleTextMesh.transf.position.y - (titleBubbleScript.SubTitleTextMesh.preferredHeight / 2)
                                    : titleBubbleScript.TitleTextMesh.transf.position.y - (titleBubbleScript.TitleTextMesh.preferredHeight / 2);
                // Top edge of the answer area; the panel is centred in the gap between this edge
                // and the bottom of the title or subtitle.
                float vCenter = oWorkArea.transform.position.y + workAreaHeight / 2;
                float freeSpaceHeight = titleTopY - vCenter;
                if (freeSpaceHeight < bestResult.Size.y)
                {
                    Debug.Log("Warning: Not enough space for results counter!");
                }

                bestResult.transform.localPosition = new Vector3(0, 0, -10f);
                Vector3 pos = bestResult.transform.position;
                pos.y = vCenter + freeSpaceHeight / 2;
                bestResult.transform.position = pos;

                // Without a best result the panel stays hidden until the first diamonds are
                // awarded.
                bestResult.transform.localScale = bestResValue == 0 ? nearZeroVector : (Vector3.one * brScale);
                // The int overload of Random.Range excludes the maximum, so the tilt is -2, -1, 0
                // or 1 degrees.
                bestResult.transform.eulerAngles = new Vector3(0, 0, Random.Range(-2, 2));
            }

            SetTask();
        }

        /// <summary>
        /// The argument is ignored; the whole selection string is re-read from the lock each time.
        /// </summary>
        private void OnCodeLockSelected(int arg)
        {
            codeLockSelection = codeLock.Selection.Replace(TextUtils.hyphenSoft.ToString(), "").Replace(TextUtils.spaceNewLine.ToString(), "").TrimEnd();
        }

        public override void SetPause(bool enable)
        {
            _pause = enable;
            // Disabling the component stops Update, so no input is read while paused.
            enabled = !enable;
        }

        protected override void OnInterruptHelper()
        {
            // If the hint is interrupted after picking a target, the selection it was making is
            // completed at once.
            if (itemIdx >= 0 && answerIdx >= 0)
            {
                codeLock.SelectItemPointById(itemIdx, answerIdx);
            }
        }

        void AnimateOnGivenAnswer(string answerText)
        {
            // Only one answer animation runs at a time; a match found during it is ignored.
            if (animateAnswer) { return; }

            animateAnswer = true;

            ISunText answTxt = UTextCreate.CreateUiTextGO(codeLock.gameObject, "AnswersTextAnimation");
            answTxt.TextContainerSize = new Vector2(CyvibexController.ScreenWidth - 2 * padding, codeLock.Size.y);
            answTxt.color = Color.white;
            answTxt.SetShadow(Color.black, new Vector2(padding / 2, -1.2f * padding / 2));
            answTxt.text = answerText;
            answTxt.FontSize(70, 25);
            GameObject textObj = answTxt.gameObj;
            textObj.transform.localScale = nearZeroVector;
            textObj.transform.localPosition = new Vector3(0, 0, -codeLock.Size.y);

            // Animation
            soundControl.PlayNewAudioOnce(soundControl.bubbleApear);
            // Steps in order: scale in, rise by 0.6 of the lock height, a 0.8 s pulse, fly to the
            // answer list, then shrink and destroy.
            Sequence animSeq = DOTween.Sequence();
            animSeq.Append(textObj.transform.DOScale(Vector3.one, PERCENT_WIDTH_TO_MOVE_IN));
            animSeq.Append(textObj.transform.DOLocalMoveY(textObj.transform.localPosition.y + 0.6f * codeLock.Size.y, PERCENT_WIDTH_TO_MOVE_IN));
            animSeq.Append(textObj.transform.DOScale(Vector3.one * 1.05f, 0.8f).OnComplete(() => soundControl.PlayNewAudioOnce(soundControl.dragSound)));
            animSeq.Append(textObj.transform.DOMoveY(answersTextContainer.transf.position.y, PERCENT_WIDTH_TO_MOVE_IN).OnComplete(() =>
            {
                // The answer is written to the list only when the flying text arrives, so rewards
                // use the SelectedAnswCount that ShowAnswerText just updated.
                ShowAnswerText(answerText);

                // Stars
                if (bestResult != null)
                {
                    // Diamonds grow with the number of answers found this session: with none
                    // restored, the 1st, 2nd and 3rd finds give 1, 2 and 4 (total 7).
                    int[] starsCount = { 0, 1, 2, 4, 6, 9, 12, 16, 20, 25, 30, 36, 42, 49, 56, 64, 72, 81, 90, 100 };
                    int idx = (SelectedAnswCount > 21 ? 21 : SelectedAnswCount) - answersCountAtStart;

                    int oldRes = diamondsReward;
                    diamondsReward += starsCount[idx > 0 ? idx : 0];

                    // The counter animates at 0.25 s per diamond gained, then CheckNewRecord
                    // updates the panel.
                    bestResult.IncreaseCounter(oldRes, diamondsReward, (diamondsReward - oldRes) * 0.25f, () => { CheckNewRecord(); });

                    // Show if not
                    if (bestResult.transform.localScale.x < 0.1f)
                    {
                        bestResult.transform.DOScale(brScale, PERCENT_WIDTH_TO_MOVE_IN).SetEase(Ease.OutBack);
                    }
                }
            }));
            animSeq.Append(textObj.transform.DOScale(nearZeroVector, PERCENT_WIDTH_TO_MOVE_IN).OnComplete(() =>
            {
                Destroy(textObj);
                // Cleared only when the final step completes, which reopens AnimateOnGivenAnswer.
                animateAnswer = false;
            }));
        }

        void CheckNewRecord()
        {
            // counter new record color
            if (bestResult != null)
            {
                // Only a count above the stored best gives the new-record text and sound; an equal
                // count keeps the normal display.
                if (diamondsReward > bestResValue)
                {
                    bestResult.Flags = BestResult.Flag.CounterDefault;
                    bestResult.CounterText = L10n.Localization.Translate("newrecord") + "! " + diamondsReward;
                    soundControl.PlayNewAudioOnce(soundControl.newRecord);
                }
                else
                {
                    bestResult.Flags = BestResult.Flag.ShowBestResult | BestResult.Flag.ShowCounter | BestResult.Flag.ShowDiamond;
                }
            }
        }

        void ShowAnswerText(string answerText)
        {
            // search in text list
            int i = answersTextList.FindIndex(s => s == answerText);
            // An answer already found is blank in the list, so finding it again changes nothing.
            if (i < 0) { return; }

            string text = answersTextList[i];
            answersTextList[i] = string.Empty;
            if (keepAnswersOrder)
            {
                givenAnswersList[i] = text;
            }
            else
            {
                givenAnswersList.Add(text);
            }

            // The whole list is rebuilt: with found answers "A", "" and "C" it reads "1: A;", "2:
            // " and "3: C." on separate lines.
            answersTextContainer.text = string.Empty;
            // The list never shrinks, so this counts all answers, found or not.
            if (answersTextList.Count > 1)
            {
                // clear All placeholders
                for (i = 0; i < givenAnswersList.Count - 1; i++)
                {
                    answersTextContainer.text += (i + 1) + ": " + givenAnswersList[i] + (givenAnswersList[i].Length > 0 ? ";" : "") + TextUtils.spaceNewLine;
                }
                i = givenAnswersList.Count - 1;
                answersTextContainer.text += (i + 1) + ": " + givenAnswersList[i] + (givenAnswersList[i].Length > 0 ? "." : "");
            }
            else
            {
                answersTextContainer.text = givenAnswersList[0];
            }

            // Update scroller
            scroller.UpdateContentSize(new Vector2(answersTextContainer.TextContainerSize.x, answersTextContainer.preferredHeight), true);
            float diffMaxY = answersTextContainer.preferredHeight - workAreaHeight;
            scroller.Position = new Vector2(0, diffMaxY > 0 ? diffMaxY : 0);

            // Check All Correct
            CheckAllCorrect(!_loaded);
        }

        void Update()
        {
            // update scrolling
            if (scroller != null && answersTextContainer.preferredHeight > workAreaHeight)
            {
                scroller.UpdateScrolling();
            }

            // check if object is exists and game is not in pause
            if (!InitBaseTaskUpdate(false)) { return; }

            // The hint helper may only start while no lock item is being pressed.
            isCanAnimHelper = !hitToTarget;

            if (InputS.GetMouseButtonDown(0))
            {
                if (Physics.Raycast(MainCamera.ScreenPointToRay(InputS.mousePosition), out RaycastHit hit, RayDistance))
                {
                    if (hit.collider.name.Contains("CodeLockItem"))
                    {
                        hitToTarget = true;
                        return;
                    }
                }
            }
            else if (InputS.GetMouseButtonUp(0))
            {
                if (hitToTarget)
                {
                    if (delayCo != null)
                    {
                        StopCoroutine(delayCo);
                    }

                    // Any pending check is cancelled and a new one started, so the selection is
                    // compared 0.2 s after the last release.
                    delayCo = StartCoroutine(CheckDelayed(0.2f));
                    hitToTarget = false;
                }
            }
        }

        IEnumerator CheckDelayed(float delay)
        {
            yield return new WaitForSeconds(delay);

            int i;
            // Compares the cleaned selection with the unfound answers; blanked entries do not
            // match a non-empty selection.
            for (i = 0; i < answersTextList.Count; i++)
            {
                if (codeLockSelection == answersTextList[i])
                {
                    AnimateOnGivenAnswer(codeLockSelection);
                    break;
                }
            }
        }

        protected override bool AnimHelper()
        {
            if (!base.AnimHelper()) { return false; }

            // The hint targets the first answer not yet found.
            answerIdx = 0;
            while (answerIdx < answersTextList.Count)
            {
                if (answersTextList[answerIdx] != string.Empty)
                {
                    break;
                }
                answerIdx++;
            }

            int i;
            string t1, t2;
            // Picks the first wheel whose shown block differs from the target answer's block.
            for (i = 0; i < codeLockItemsCount; i++)
            {
                t1 = codeLock.GetItemSelectedText(i).Replace(TextUtils.hyphenSoft.ToString(), "").Replace(TextUtils.spaceNewLine.ToString(), "");
                t2 = answersTextBlocks[i][answerIdx].Replace(TextUtils.hyphenSoft.ToString(), "");
                if (t1 != t2)
                {
                    itemIdx = i;
                    break;
                }
            }

            Vector3 moveTarget = codeLock.transform.position;
            if (task.verticalMode)
            {
                moveTarget.x -= 0.8f * codeLock.Size.x / 2;
                moveTarget.y += codeLock.Size.y / 2;
                // Wheels split the lock evenly: with a height of 6 and 3 wheels the gap is 2, so
                // wheel 1 is aimed 3 units below the top edge.
                float gap = codeLock.Size.y / codeLockItemsCount;
                moveTarget.y -= (gap / 2) + itemIdx * gap;
            }
            else
            {
                moveTarget.x -= codeLock.Size.x / 2;
                moveTarget.y -= 0.8f * codeLock.Size.y / 2;
                float gap = codeLock.Size.x / codeLockItemsCount;
                moveTarget.x += (gap / 2) + itemIdx * gap;
            }

            var finishPos = moveTarget;
            if (task.verticalMode)
            {
                // The drag length shrinks with the number of lines: 4 lines give half the lock
                // size, 8 lines a quarter.
                finishPos.x += 0.5f * codeLock.Size.x / (itemPointsCount / 4f);
            }
            else
            {
                finishPos.y += 0.5f * codeLock.Size.y / (itemPointsCount / 4f);
            }

            // The script string fires the "select" callback after the drag and "check" after the
            // release, in that order.
            Utils.HandHelper.Instance.AnimHelper(moveTarget, finishPos, Vector3.zero, "move1(0.5);down(0.1);move2(0.3);up(0.1);call(select);up(0.1);call(check);", true, (string s) =>
            {
                if (s == "select")
                {
                    codeLock.SelectItemPointByText(itemIdx, answersTextBlocks[itemIdx][answerIdx]);
                }
                else if (s == "check")
                {
                    if (codeLockSelection == answersTextList[answerIdx])
                    {
                        AnimateOnGivenAnswer(codeLockSelection);
                    }
                }
            });

            return true;
        }

        protected override void OnDestroyTask()
        {
            base.OnDestroyTask();
            // Stops a pending CheckDelayed so it does not run after the task is torn down.
            StopAllCoroutines();
        }

        /// <summary>
        /// Check if all answers is correct
        /// </summary>
        /// <param name="isLoad">bool set to true while game is loading</param>
        /// <returns></returns>
        bool CheckAllCorrect(bool isLoad = false)
        {
            bool allBlocksCorrect = true;

            // SelectedAnswCount ends as the number of blanked (found) entries.
            SelectedAnswCount = answersTextList.Count;
            foreach (var taskText in answersTextList)
            {
                if (taskText != string.Empty)
                {
                    allBlocksCorrect = false;
                    --SelectedAnswCount;
                }
            }

            // With a positive minimum, reaching it counts as complete even if answers remain.
            if (task.minAnswerCount > 0 && SelectedAnswCount >= task.minAnswerCount)
            {
                allBlocksCorrect = true;
            }

            NotifyOnNewAnswerGiven(allBlocksCorrect, isLoad);

            return allBlocksCorrect;
        }

        public override void SaveResult()
        {
            if (PreviewMode || !_loaded)
                return;

            if (task == null)
            {
                Debug.LogWarning("no current task init, can't save result!");
                return;
            }

            TaskUnjumbleResult resultObj = new TaskUnjumbleResult(task.taskId, task.view);

            string ordersFalseBlock = string.Empty;
            for (int i = 0; i < answersTextList.Count; ++i)
            {
                if (answersTextList[i] == string.Empty)
                {
                    // Stores indices of found answers, e.g. found 0 and 2 gives "0;2;"; Trim
                    // removes only whitespace, so the trailing ';' stays and LoadResult drops the
                    // empty part.
                    ordersFalseBlock += i + ";";
                }
            }

            resultObj.verse = ordersFalseBlock.Trim();
            resultObj.currentBestResult = diamondsReward;

            SaveCurrentResult(resultObj);
        }

        void LoadResult()
        {
            // check if task answer is already exist and load it
            bLoadResult = false;
            result = (TaskUnjumbleResult)LessonResult.GetTaskResult(task);
            if (result != null)
            {
                // An empty verse means no answer was found, so there is nothing to replay.
                bLoadResult = !string.IsNullOrEmpty(result.verse);

                // load status
                currStatus = result.status;
            }

            if (bLoadResult)
            {
                string[] temp = result.verse.Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
                int tempInt;
                for (int i = 0; i < temp.Length; ++i)
                {
                    if (int.TryParse(temp[i], out tempInt))
                    {
                        // Indices outside the current answer list are skipped.
                        if (tempInt < answersTextList.Count)
                        {
                            ShowAnswerText(answersTextList[tempInt]);
                        }
                    }
                }
                // Set only after a replay; otherwise it stays 0 and all finds count toward the
                // reward table.
                answersCountAtStart = SelectedAnswCount;

                // res:
                bestResValue = result.currentBestResult;
            }
            else
            {
                // With no saved answers, the stored best comes from the lesson's best result for
                // this task.
                bestResValue = LessonResult.currentLessonResult.GetTaskBestResult(task.taskId);
            }
        }

        public void OnVoiceoverFinished()
        {
            // Starts a 15-second circle timer with no icon on the forward button.
            frwButtonTScript.SetCircleTimer(15, false, ButtonTypes.NoIcon);
        }
    }
}
