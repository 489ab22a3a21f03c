/*
 * Runs a verse-memorizing task in which the player fills missing letters by tapping a keyboard of
 * colored circles. The keyboard holds the missing letters plus optional decoy letters taken from
 * the verse. Above it sit a best-result counter and an eight-bubble score legend. TextByLetters
 * reports each placement to OnSetLetterSuccess, which scores the tapped button, or takes one
 * diamond off in hard mode, and animates the counter. Its all-correct callback sets taskDone, and
 * SaveResult stores diamondsReward as the best result only once that flag is set. UpdateThis
 * refreshes selColorObj every frame, and the scoring and helper code read it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

using Cyvibex.Utils;
using Cyvibex.Common;
using Cyvibex.Handlers;
using Cyvibex.Models;
using Cyvibex.Models.Results;
using Cyvibex.TaskScripts.Common;
using Cyvibex.L10n;

namespace Cyvibex.TaskScripts
{
    public class TaskMemorizeKeyVerseScript : TaskMemorizeBaseScript
    {

        //Start area
        private GameObject selColorObj; //selected btn object
        /// <summary>
        /// Number of verse letters the player must set. It becomes AnswerStarsCount and the base
        /// from which SelectedAnswCount is derived.
        /// </summary>
        private int notSetLetterDefCount = 0;

        // Settings
        private float brScale = .65f;
        /// <summary>
        /// When true, a wrong letter costs one diamond, and the counter also animates after
        /// failures.
        /// </summary>
        private bool hardMode = true;

        // Current
        private int diamondsReward = 0;
        private BestResult bestResult = null;
        /// <summary>
        /// Streak value. It goes up after each score above 10 and resets to 1 otherwise. When it
        /// reaches 3, the next positive score is tripled and the value resets to 1.
        /// </summary>
        private int multiplier = 1;
        private Vector2 topInfoPanelSize;

        private SunSprite panelKb;
        private int bestResValue = 0;
        /// <summary>
        /// World position of the best-result panel at rest. IncreaseCounter lifts the panel from
        /// here and brings it back.
        /// </summary>
        private Vector3 brPos = Vector3.zero;
        private bool taskDone = false;
        /// <summary>
        /// Flipped on each AnimHelper call so the button search alternates between forward and
        /// backward.
        /// </summary>
        private bool isOdd = false;

        #region new code

        protected override GameObject[] SetColoredButtonArea(GameObject parentArea, string verseStrFormated, string missingLetters)
        {
            if (parentArea == null)
                return null;

            //clean sign
            string key_keyFormated = TextUtils.RemovePunctuationMark(verseStrFormated);
            // Builds the decoy pool from the verse with punctuation, repeated characters, spaces
            // and new lines stripped, so each character appears once.
            key_keyFormated = TextUtils.RemoveDuplicateChars(key_keyFormated);
            key_keyFormated = TextUtils.RemoveSpaceMark(key_keyFormated);
            key_keyFormated = key_keyFormated.Replace(TextUtils.spaceNewLine.ToString(), "");

            string s = missingLetters + new string(TextUtils.apostrophesChars) +
                new string(TextUtils.dashesChars);

            // Drops the real missing letters, apostrophes and dashes from the pool, so decoys
            // never duplicate an answer letter.
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                key_keyFormated = key_keyFormated.Replace(c.ToString(), "");
            }
            // If no missing letters are given, the whole cleaned pool becomes the keyboard.
            string regster = string.IsNullOrEmpty(missingLetters) ? key_keyFormated : missingLetters;
            if (task.addRandomLetter)
            {
                int count = 0;

                if (!string.IsNullOrEmpty(key_keyFormated))
                {
                    // Pads the keyboard to eight keys. For example, 5 missing letters give 3
                    // decoys; more than 8 give a negative count and no decoys.
                    count = 8 - missingLetters.Length;
                }

                for (int i = 0; i < count; i++)
                {
                    // The int Random.Range excludes its upper bound, so the pool's last character
                    // is never picked here.
                    char c = key_keyFormated[Random.Range(0, key_keyFormated.Length - 1)];

                    // Decoys are prepended, so they come before the real letters in the keyboard
                    // string.
                    regster = c.ToString() + regster;

                    //remove the used fake letter from the pool
                    key_keyFormated = key_keyFormated.Length > 2 ? key_keyFormated.Replace(c.ToString(), "") : key_keyFormated;
                }
            }

            customKeyboard = CustomKeyboard
                .CreateInstance(parentArea.transform, CustomKeyboard.KeybType.ColoredCircle, regster,true);

            coloredLettersObjs = customKeyboard.GetButtonsObjs();
            // Resting button scale, which OnInterruptHelper uses to restore a button after its
            // tween is cut short.
            scaleColoredButton = coloredLettersObjs[0].transform.localScale.x;

            //assign event for keyboard input
            customKeyboard.SupscribeOnInputEvents(TextByLetters.OnMouseDownBtn,
                TextByLetters.OnMouseUpBackSpBtn, TextByLetters.OnMouseUpButton);
            customKeyboard.UpdateRowColumn = true;

            int indentTop = 25;
            // Panel height is the keyboard height plus the navigation bar and the top indent.
            Vector2 panelSize = customKeyboard.Size + new Vector2(0, CyvibexController.NaviBarHeight + indentTop);

            panelKb = SunSprite.CreateSpriteFromCollection("KeybPanel", parentArea.transform, panelSize,
                "", "128xPanel", false, false, 0.5f, 1f, TaskUtils.Anchor.UpperCenter);

            panelKb.transform.localPosition = new Vector3(0, customKeyboard.Size.y / 2 + indentTop + CyvibexController.padding / 3, -1);

            // The info strip spans the panel width minus padding on both sides and is 30 units
            // high.
            topInfoPanelSize = new Vector2(panelSize.x - 2 * CyvibexController.padding, 30);
            var topInfoPanel = SunSprite.CreateSpriteFromCollection("TopInfoPanel", panelKb.transform,
                topInfoPanelSize, "ButtonIconCollection", "circleR40", false, false, 0.5f, 0.37f,
                TaskUtils.Anchor.MiddleCenter);
            topInfoPanel.Color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.BrownTransp];

            topInfoPanel.transform.localPosition = new Vector3(0, -topInfoPanelSize.y / 2 - CyvibexController.padding / 2, -.1f);

            showCounter = true;
            float bestResWX = 0;
            if (showCounter)
            {
                if (bestResult == null)
                {
                    // Created only once; later calls reuse the existing panel because the field is
                    // no longer null.
                    bestResult = BestResult.Init("999", Localization.Translate("BestResult").Replace("_", " ") + ": 999",
                                                  BestResult.Flag.CounterDefault | BestResult.Flag.Inline);
                }

                bestResult.transform.localScale = Vector3.one * brScale;
                // Width is read here before the real best-result text is set, and the legend
                // layout below uses it.
                bestResWX = bestResult.Size.x; //width of best result panel

                // Stored best score for this task, compared in IncreaseCounter to detect a new
                // record.
                bestResValue = LessonResult.currentLessonResult.GetTaskBestResult(task.taskId);
                bestResult.BestResultText = Localization.Translate("BestResult").Replace("_", " ") + ": " + bestResValue.ToString();

                bestResult.CounterText = "0";
                bestResult.Flags = BestResult.Flag.Inline;
                bestResult.transform.SetParent(topInfoPanel.transform);
                bestResult.transform.localPosition = new Vector3(-topInfoPanel.Size.x / 2 + PERCENT_WIDTH_TO_MOVE_IN * CyvibexController.padding, 0, -1);
                brPos = bestResult.transform.position;

                bestResult.BackColor = Color.clear;
                bestResult.CounterColor = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TextDark];
                bestResult.BestResultColor = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TextDark];
            }

            // The legend is eight bubbles drawn at scale k. Its width is eight spacings plus one
            // scaled bubble width.
            int countBubbles = 8;
            Vector2 sizeOfBubbleBtn = new Vector2(50f, 50f);
            float k = 0.44f;
            float PERCENT_WITWH_OF_KB = PERCENT_WIDTH_TO_MOVE_IN * CyvibexController.padding;
            float distanceBubblesX = (sizeOfBubbleBtn.x + PERCENT_WITWH_OF_KB) * k;
            float legendPanelXOfSize = distanceBubblesX * countBubbles + (k * sizeOfBubbleBtn.x);

            // diff is how far the best-result width plus the legend width exceeds the strip;
            // percInf is the fraction of the legend width left after that overflow.
            float diff = bestResWX + legendPanelXOfSize - topInfoPanelSize.x;
            float percInf = 1 - diff / legendPanelXOfSize;

            int iterator = 0;
            // While percInf stays above 0.4, each pass shrinks the best-result scale and width by
            // 2% and recomputes. There are at most five passes.
            while ((percInf) > 0.4f && iterator < 5)
            {
                brScale *= 0.98f;
                bestResult.transform.localScale = Vector3.one * brScale;
                bestResWX *= 0.98f;

                diff = bestResWX + legendPanelXOfSize - topInfoPanelSize.x;
                percInf = 1 - diff / legendPanelXOfSize;
                iterator++;
            }

            // Bubble spacing is compressed by percInf only when the layout still overflows.
            distanceBubblesX *= diff > 0 ? percInf : 1;

            for (int i = 0; i < countBubbles; i++)
            {
                // Clones the first keyboard button as a look-alike bubble; removing its collider
                // keeps it from taking input.
                var rObj = Instantiate(customKeyboard.GetButtonsObjs()[0]);
                Destroy(rObj.GetComponent<BoxCollider>());
                rObj.name = "LegendScore_" + i;
                rObj.transform.SetParent(topInfoPanel.transform);

                rObj.transform.localScale = Vector3.one * k / 2;
                // Bubbles are placed right to left from the strip's right edge. Bubble 0 gets z
                // -0.8 and bubble 7 gets -0.1, so z differs per bubble and no two overlap at the
                // same depth.
                rObj.transform.localPosition = new Vector3(topInfoPanel.Size.x / 2 - PERCENT_WIDTH_TO_MOVE_IN * CyvibexController.padding - (k * sizeOfBubbleBtn.x / 2 + i * distanceBubblesX), 0, -.1f - .1f * (countBubbles - 1 - i));

                ItemAnim item = rObj.GetComponent<ItemAnim>();
                item.SetColorScore_8(i, ItemAnim.ScoreObjType.Bubble);
                // The label is the item's itemScore plus one, the same +1 that OnSetLetterSuccess
                // adds when scoring.
                item.SetTextScore_8((item.itemScore + 1).ToString(), Color.white);
            }

            return coloredLettersObjs;
        }

        protected override void OnCreateVerseLetters()
        {
            //check btn count
            for (int i = 0; i < verseLettersObjs.Length; i++)
            {
                ItemAnim texui = verseLettersObjs[i].GetComponent<ItemAnim>();
                // Only letter slots whose renderer is enabled are counted.
                if (verseLettersObjs[i].GetComponent<MeshRenderer>().enabled)
                {
                    int count = TextByLetters.missingLetters.Length;
                    int countRem = TextByLetters.remainingLetters.Length;

                    // With missing words, the missing letters are rebuilt from the concatenated
                    // words without punctuation and spaces. The count is set to that length, not
                    // incremented, so repeated passes give the same value.
                    if (TextByLetters.missingWords.Count > 0)
                    {
                        string missingLts = "";
                        foreach (var item in TextByLetters.missingWords)
                        {
                            missingLts += item.word;
                        }

                        //clean sign
                        missingLts = TextUtils.RemovePunctuationMark(missingLts);
                        //clean space
                        missingLts = TextUtils.RemoveSpaceMark(missingLts);

                        TextByLetters.missingLetters = missingLts;
                        notSetLetterDefCount = missingLts.Length;

                    }
                    else if ((count <= 0 && countRem <= 0)
                        || (count > 0 && TextByLetters.missingLetters.IndexOf(texui.text) > -1)
                        || (countRem > 0 && TextByLetters.remainingLetters.IndexOf(texui.text) == -1))
                        notSetLetterDefCount++;
                }
            }

            CurrentTask.AnswerStarsCount = notSetLetterDefCount;

            TextByLetters.SubscribeOnSetLetter(OnSetLetterSuccess);

            TextByLetters.SubscribeOnCheckAllCorrect((isAllCorrect, isLoad, notSelectedCount) =>
            {
                // Letters placed so far. For example, 10 required and 3 not selected gives 7.
                SelectedAnswCount = notSetLetterDefCount - notSelectedCount;

                // During a load, a notification is sent only if at least one letter has already
                // been placed.
                if (SelectedAnswCount > 0 || !isLoad)
                    NotifyOnNewAnswerGiven(isAllCorrect, isLoad);

                taskDone = isAllCorrect;
                if (isAllCorrect)
                {
                    // Adds the accumulated diamonds each time the callback reports all letters
                    // correct.
                    AddScore(diamondsReward);
                }
            });
        }

        protected override void OnInterruptHelper()
        {
            customKeyboard.InterruptHelper();

            if (selColorObj != null)
            {
                // Finishes any running tween first, so the scale reset below is not overridden by
                // it.
                selColorObj.transform.DOComplete();

                selColorObj.transform.localScale = new Vector2(scaleColoredButton, scaleColoredButton);
                selColorObj = null;
            }
        }

        protected override void UpdateThis()
        {
            // Uses the previous frame's selection, so the helper may animate only when no button
            // was held before this update.
            isCanAnimHelper = selColorObj == null;
            selColorObj = customKeyboard.UpdateThis(posMouse);
        }

        /// <summary>
        /// Finds the keyboard button whose label matches the letter of the currently selected verse
        /// slot. It then plays the hand animation from slightly below that button, or stops the
        /// hand if there is no match.
        /// </summary>
        protected override bool AnimHelper()
        {
            if (!base.AnimHelper())
                return false;

            int id = -1;

            string text = string.Empty;
            selLtrObj = TextByLetters.selLtrObj;
            if (selLtrObj != null)
                text = selLtrObj.GetComponent<ItemAnim>().text;

            // Scans forward on odd calls and backward on even ones, so when labels repeat,
            // successive hints alternate between the first and last matching button.
            int i = isOdd ? 0 : coloredLettersObjs.Length - 1;
            while (isOdd ? i < coloredLettersObjs.Length : i >= 0)
            {
                if (coloredLettersObjs[i].GetComponentInChildren<ISunText>().text == text)
                {
                    id = i;
                    break;
                }
                i += isOdd ? 1 : -1;
            }
            isOdd = !isOdd;

            if (id > -1)
            {
                Vector3 ltrObj = coloredLettersObjs[id].transform.position;
                // Offset is 0.7 of the first button's scaled height, placing the finger start
                // below the bubble's center.
                float yOffsetFromCenterBubbleToFinger = coloredLettersObjs[0].GetComponent<tk2dSlicedSprite>().dimensions.y *
                    coloredLettersObjs[0].transform.localScale.y * 1.4f / 2;

                Vector3 fromPos = ltrObj;
                fromPos.y -= yOffsetFromCenterBubbleToFinger;

                HandHelper.Instance.AnimHelper(ltrObj, Vector3.zero, fromPos, "move1(1.0);down(0.5);upreal(0.5);move3(0.5);upfake(0.1);", true);
            }
            else
            {
                HandHelper.AnimHelperStop(false);
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Shows floating score text on a button. The text grows to 1.5x while moving to 30 units
        /// below the counter, fades to transparent in half the time, then is destroyed. pObj needs
        /// a BoxCollider, and bestResult must exist.
        /// </summary>
        private void ShowItemScore(string scoreText, GameObject pObj, Color color)
        {
            float animSpeed = .5f;

            ISunText texUI = UTextCreate.CreateUiTextGO(pObj, "ItemScore", false);

            texUI.TextContainerSize = new Vector2(500, 200);
            texUI.alignment = TextAnchor.MiddleCenter;
            texUI.FontSize(200);
            texUI.SetOutline(Color.black);
            texUI.color = color;
            texUI.text = scoreText;

            texUI.transf.localPosition = new Vector3(0, pObj.GetComponent<BoxCollider>().size.y / 2, -100);
            texUI.transf.localScale = Vector3.one * PERCENT_WIDTH_TO_MOVE_IN;

            Vector3 toPos = texUI.transf.position;
            toPos.y = bestResult.transform.position.y - 30;
            toPos.z = bestResult.transform.position.z - 100;
            Sequence s = DOTween.Sequence();
            s.Append(texUI.transf.DOScale(Vector3.one * 1.5f, animSpeed).SetEase(Ease.OutQuad));
            s.Join(texUI.transf.DOMove(toPos, animSpeed));
            s.Append(DOTween.To(() => { return texUI.color; }, c => texUI.color = c, color * new Vector4(1, 1, 1, 0), animSpeed / 2));
            s.OnComplete(() =>
            {
                Destroy(texUI.gameObj);
            });
        }

        void OnSetLetterSuccess(bool value)
        {
            ItemAnim itemAnim = selColorObj != null ? selColorObj.GetComponent<ItemAnim>() : null;
            // Score is the tapped button's itemScore plus one, or 0 when no button is selected,
            // which skips scoring.
            int itemScore = selColorObj != null ? itemAnim.itemScore + 1 : 0;

            // Previous total, so the counter can animate from the old value to the new one.
            int diamondsBest = diamondsReward;
            if (value)
            {
                if (itemScore > 0)
                {
                    string txt = itemScore.ToString();
                    // Example: with multiplier 3 and a score of 5, the award is 15 and the text
                    // reads "3X5". Because 15 is above 10, multiplier then becomes 2.
                    if (multiplier == 3)
                    {
                        itemScore = itemScore * multiplier;
                        multiplier = 1;
                        txt = "3X" + txt;
                    }

                    diamondsReward += itemScore;
                    if (itemScore > 10)
                    {
                        CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.bonusEarned);
                        multiplier++;
                    }
                    else
                        multiplier = 1;

                    ShowItemScore(txt, selColorObj, itemAnim.itemColor);
                }
                StopHintHelper();
            }
            else
            {
                // The penalty applies only while diamondsReward is positive, so the total never
                // goes below zero.
                if (diamondsReward > 0 && hardMode)
                {
                    diamondsReward--;
                    ShowItemScore("-1", selColorObj, Color.black);
                    multiplier = 1;
                }
            }

            if (bestResult != null)
            {
                // The counter animates after a correct letter, or after any letter in hard mode.
                if (value || hardMode)
                {
                    if (diamondsReward > 0)
                    {
                        bestResult.IncreaseCounter(diamondsBest, diamondsReward, 1.7f);

                        // Stops a previous run so only one counter animation holds the panel at a
                        // time.
                        if (incCo != null)
                            StopCoroutine(incCo);

                        incCo = StartCoroutine(IncreaseCounter(1.7f));
                    }
                    else
                    {
                        if (incCo != null)
                            StopCoroutine(incCo);

                        bestResult.Flags = BestResult.Flag.Inline;
                    }
                }
            }
        }

        Coroutine incCo;
        /// <summary>
        /// Pops the counter to full scale, raised 20 units and moved 40 units toward the camera,
        /// with a light background. After the delay it returns to brScale at brPos. If the task is
        /// done and the total beats the stored best, it shows the new-record text and plays its
        /// sound.
        /// </summary>
        IEnumerator IncreaseCounter(float delay)
        {
            if (bestResult != null)
            {
                bestResult.transform.DOScale(Vector3.one, .2f);
                bestResult.transform.DOMove(new Vector3(brPos.x, brPos.y + 20, brPos.z - 40), .2f);
                bestResult.BackColor = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.ShadeWhite];
                bestResult.Flags = BestResult.Flag.CounterDefault | BestResult.Flag.Inline;

                yield return new WaitForSeconds(delay);

                bestResult.transform.DOScale(Vector3.one * brScale, .2f).OnComplete(() =>
                {
                    bestResult.BackColor = Color.clear;
                });
                bestResult.transform.DOMove(brPos, .2f);

                if (taskDone)
                {
                    if (diamondsReward > bestResValue)
                    {
                        bestResult.Flags = BestResult.Flag.CounterDefault | BestResult.Flag.Inline;
                        bestResult.CounterText = Localization.Translate("newrecord") + "! " + diamondsReward.ToString();
                        CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.newRecord);
                    }
                    else
                        bestResult.Flags = BestResult.Flag.CounterDefault | BestResult.Flag.Inline;
                }
                else
                    bestResult.Flags = BestResult.Flag.CounterDefault | BestResult.Flag.Inline;
            }

            yield return null;

            // Clears the handle so later calls know no animation is running.
            incCo = null;

        }

        protected override void LoadResult()
        {
            if (result != null && !string.IsNullOrEmpty(result.text))
            {
                // Spaces are stripped before the saved text is split into characters.
                string verseCleared = result.text.Replace(" ", "");
                resultChars = verseCleared.ToCharArray();
            }
        }

        public override void SaveResult()
        {
            // Nothing is saved in preview mode, before loading finishes, or while letter
            // animations run.
            if (PreviewMode || !_loaded || TextByLetters.isAnimationRun)
                return;

            if (task == null)
            {
                Debug.LogWarning("no current task init, can't save result!");
                return;
            }

            var str = TextByLetters.CreateResultStr();
            var res = new TaskMemorizeKeyVerseResult(task.taskId);
            res.text = str;
            // The best result is recorded only after the task is completed.
            if (taskDone)
                res.currentBestResult = diamondsReward;

            SaveCurrentResult(res);
        }
    }
}
