/*
 * Runs a story-map task in which the learner selects answer images and types missing letters into
 * speech-bubble texts on an on-screen keyboard. CreateExObjs parses every story image's data
 * entries: it collects bubble tail positions, answer images and letter-insert texts gathered under
 * group names. It builds one TextByLetters per insert and one keyboard from their combined
 * uppercase text. Keyboard and letter clicks are routed to the selected TextByLetters, and each
 * change runs CheckAllCorrect, which updates the star count and notifies listeners. A saved result
 * restores selections and letters through the same checks with isLoad set, so restoring plays no
 * reward effects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyvibex.Models.Results;
using Cyvibex.Models.Tasks;
using Cyvibex.Common;
using Cyvibex.TaskScripts.Common;
using Cyvibex.TaskScripts;
using Cyvibex.Models.TaskParts;
using Cyvibex.Utils;
using ItemAnim = Cyvibex.TaskScripts.Common.ItemAnim;
using TaskUtils = Cyvibex.TaskScripts.Common.TaskUtils;

namespace Cyvibex.TaskScripts
{
    public class TaskMapScript : TaskAnimatedStoryScript
    {
        TaskAnimatedStory task;
        TaskAnimatedStoryResult result;
        List<TextByLetters> allTextsByLetters = new List<TextByLetters>();
        /// <summary>
        /// Maps a group name to the list of TextByLetters ids registered under it; the ids are also
        /// indexes into allTextsByLetters.
        /// </summary>
        Hashtable textsByLetersGroups = new Hashtable();
        /// <summary>
        /// Index of the TextByLetters that receives keyboard input; -1 while none is selected.
        /// </summary>
        int selectedTextByLetter = -1;
        /// <summary>
        /// Keyed by the full data entry that contains "tail_", holding that image's local position
        /// as the bubble tail point.
        /// </summary>
        Hashtable tailList = new Hashtable();

        /// <summary>
        /// Holds at most one entry, the type string "answ", because that is the only value ever
        /// added.
        /// </summary>
        List<string> answerGroup = new List<string>();
        Hashtable selectedImageIdxs = new Hashtable();
        Color verseHighlightedColor;

        CustomKeyboard customKeyboard;
        GameObject[] keybLettersObjs;

        /// <summary>
        /// Non-null while a click coroutine runs, so overlapping clicks are dropped for its 0.2
        /// second wait.
        /// </summary>
        Coroutine OnClickVisibilityCo;

        /// <summary>
        /// Unselected answer images and unfinished letter texts; both are subtracted from the star
        /// count in CheckAllCorrect.
        /// </summary>
        int notAnswerSelectCount = 0;
        int notInsertWordsCount = 0;
        /// <summary>
        /// Makes LoadAnswersResult run once, on the first frame in which playback has ended or is
        /// paused.
        /// </summary>
        bool isResultWasLoaded = false;
        /// <summary>
        /// Kept between AnimHelper calls, so the last selected letter object is reused when no text
        /// is selected.
        /// </summary>
        GameObject selLtrObj;

        /// <summary>
        /// Names of letter groups already completed, so each group triggers its reward only once.
        /// </summary>
        List<string> groupDoneList = new List<string>();
        bool isAnswersCorrect = true;
        /// <summary>
        /// Flips on every AnimHelper call to alternate the keyboard search direction.
        /// </summary>
        bool isOdd = false;
        /// <summary>
        /// Comma-terminated ids of the selected answer images, for example "3,7,", built by
        /// CheckAnswersCorrect and stored by SaveResult.
        /// </summary>
        string selectionRes = string.Empty;

        #region Unity method(s)

        void Start()
        {
            task = (TaskAnimatedStory)InitCurrentTask();
            if (task == null)
            {
                return;
            }

            IsBackGrdImg = true;

            // May be null when no result is stored; the loaders below treat null as nothing to
            // restore.
            result = (TaskAnimatedStoryResult)LessonResult.GetTaskResult(task);

            OnStart(task);

            EnableSubTitles(true);
        }

        protected override void OnRunTask()
        {
            RunAnimOnStart();
        }

        protected override void CreateExObjs()
        {
            // Sequential id for each TextByLetters created; it equals the object's index in
            // allTextsByLetters and in the saved textByLettersRes array.
            int textbyLettersId = 0;
            string textByLettersstr = string.Empty;

            //find all tails
            for (int i = 0; i < task.storyImages.Length; i++)
            {

                if (task.storyImages[i].dataArr != null)
                {
                    foreach (string strData in task.storyImages[i].dataArr)
                    {

                        // Tails must be collected in a separate first pass so an insert entry can
                        // find its tail even when the tail lives on a later image.
                        if (strData.IndexOf("tail_") > -1)
                        {
                            tailList.Add(strData, (Vector2)images[i].transform.localPosition);
                        }
                    }
                }
            }

            // The current group list. It is replaced only when a group name not yet registered
            // appears, so entries with no group or with an already registered group add to
            // whichever list was created last.
            List<int> textsByLettersGroup = new List<int>();

            //find other all
            for (int i = 0; i < task.storyImages.Length; i++)
            {
                if (task.storyImages[i].dataArr != null)
                {
                    foreach (string strData in task.storyImages[i].dataArr)
                    {
                        string type, param, group;
                        task.GetSubTaskData(strData, out type, out param, out group);

                        if (!string.IsNullOrEmpty(group) && !textsByLetersGroups.Contains(group))
                        {
                            textsByLettersGroup = new List<int>();
                        }

                        // Answer entries only register the "answ" type; the selection state itself
                        // stays on the image's data and isSelected.
                        if (type == "answ")
                        {
                            if (!string.IsNullOrEmpty(type) && !answerGroup.Contains(type))
                            {
                                answerGroup.Add(type);
                            }

                        }
                        else if (type == "insert")
                        {

                            // Only insert entries whose param contains "ltrs" become letter texts,
                            // and their tail is looked up as "tail_" plus the param, falling back
                            // to Vector2.zero.
                            if (param.IndexOf("ltrs") > -1)
                            {
                                //find tail
                                string tailParam = "tail_" + param;
                                Vector2 tailPos = !tailList.Contains(tailParam) ? Vector2.zero : (Vector2)tailList[tailParam];

                                TextByLetters textByLetters = CreateTextByLettersObj(images[i].transform, task.storyImages[i].textContent,
                                                                        task.storyImages[i].textColorHex, task.storyImages[i].textPhCorrectHex,
                                                                        task.storyImages[i].textPhIncorrectHex, task.storyImages[i].textPhHighlightHex,
                                                                        task.storyImages[i].textBubbleColorHex,
                                                                        textbyLettersId, tailPos, task.fontSizeMaxPc);
                                allTextsByLetters.Add(textByLetters);

                                textsByLettersGroup.Add(textbyLettersId);

                                // The keyboard is later built from this concatenation, so it
                                // offers the letters of every letter text in creation order.
                                textByLettersstr += task.storyImages[i].textContent.ToUpperS();

                                textbyLettersId++;
                            }

                        }

                        // Registration happens after the entry is processed, so a new group's list
                        // already holds this entry's id when stored.
                        if (!string.IsNullOrEmpty(group) && !textsByLetersGroups.Contains(group))
                        {
                            textsByLetersGroups.Add(group, textsByLettersGroup);
                        }

                    }
                }
            }

            // Runs in load mode so that groups already complete from a saved result advance the
            // slide without rewards.
            CheckAllCorrect(true);

            // Must follow CheckAllCorrect so that selection starts in the first text that still
            // has a letter to fill.
            SelectNextTextByLetters();

            Vector3 vPos;
            float scale = GetBgImageScaleAndPos(out vPos, 0, false);

            for (int i = 0; i < task.storyImages.Length; i++)
            {
                if (task.storyImages[i].dataArr != null)
                {
                    foreach (string strData in task.storyImages[i].dataArr)
                    {
                        // Only the first "keyb_" entry of an image is used because both branches
                        // break. A later image with another "keyb_" entry builds a second keyboard
                        // and replaces customKeyboard and keybLettersObjs.
                        if (strData.IndexOf("keyb_") > -1)
                        {

                            GameObject keybObj = images[i];
                            // A "_bottom" keyboard gets its own collider object under this script;
                            // otherwise the keyboard is built inside the image object.
                            if (strData.IndexOf("_bottom") > -1)
                            {
                                keybObj = new GameObject("customKeybObj", new System.Type[] { typeof(BoxCollider2D) });
                                keybObj.transform.SetParent(transform);

                                float imageSizeY = task.storyImages[i].size.y * scale;
                                float minHeith = CyvibexController.ScreenHeight * 0.12f;
                                float maxHeith = CyvibexController.ScreenHeight * 0.2f;
                                float maxWidth = CyvibexController.ScreenWidth * (CyvibexController.mainCamera.aspect < 0.57f ? 0.95f : 0.9f);
                                float minWidth = CyvibexController.ScreenHeight * (CyvibexController.mainCamera.aspect < 0.57f ? 0.12f : 0.1f);

                                // Height is the scaled image height clamped to the screen range.
                                // For example, with a screen height of 1000 and an aspect below
                                // 0.57 (min 120, max 200): an image of 80 gives 120, 150 stays 150
                                // and 250 gives 200. Below the minimum, the value taken is
                                // minWidth, which at an aspect of 0.57 or more is 100 rather than
                                // 120.
                                Vector2 keybSize = new Vector2(maxWidth, imageSizeY < minHeith ? minWidth : (imageSizeY > maxHeith ? maxHeith : imageSizeY));

                                keybObj.GetComponent<BoxCollider2D>().size = keybSize;

                                float keyBySize = CreateButtonsByLettersObj(keybObj, textByLettersstr, task.storyImages[i].textColorHex, strData.IndexOf("_circle") > -1);

                                // The difference between the reserved height and the keyboard's
                                // real height shifts it down so its bottom rests at the navigation
                                // bar. For example, reserved 150 and real 120 give a center 75 -
                                // 30 = 45 above NaviBarTopYPos.
                                float dif = keybSize.y - keyBySize;

                                keybObj.transform.localPosition = new Vector3(0f, (CyvibexController.NaviBarTopYPos + keybSize.y * 0.5f ) - dif,
                                                                        -CyvibexController.padding);
                                break;
                            }

                            CreateButtonsByLettersObj(keybObj, textByLettersstr, task.storyImages[i].textColorHex, strData.IndexOf("_circle") > -1);
                            break;
                        }

                    }
                }
            }

        }

        void Update()
        {

            bool init = InitBaseTaskUpdate(false, true);
            if (init == false)
            {
                return;
            }

            // Saved selections are applied only after playback has ended or is paused.
            if (endPlay || _PauseMoving)
            {
                 if (isResultWasLoaded == false)
                {
                    isResultWasLoaded = true;
                    LoadAnswersResult();
                }    
            }

            foreach (TextByLetters textByLetters in allTextsByLetters)
            {
                textByLetters.UpdateThis();
            }

            if (customKeyboard != null)
            {
                customKeyboard.UpdateThis(InputS.mousePosition);
            }
        }

        #endregion

        TextByLetters CreateTextByLettersObj(Transform parentTrf, string text, string textColorHex, string textPhCorrectHex, string textPhIncorrectHex,
                                                string verseHighlightedColor, string textBubbleColorHex, int id, Vector2 tailPos, float fontSizeMaxPc)
        {

            // Each bubble color is parsed from its hex string; the highlight falls back to cyan
            // when parsing yields Color.clear, but the highlighted text color keeps the raw parsed
            // value.
            TextByLetters.VColors vColors = default(TextByLetters.VColors);

            vColors.bubbleColor = ColorUtils.HexToColor(textBubbleColorHex);

            vColors.textPhCorrectHex = ColorUtils.HexToColor(textPhCorrectHex);
            vColors.textPhIncorrectHex = ColorUtils.HexToColor(textPhIncorrectHex);
            vColors.verseHighlightedColor = ColorUtils.HexToColor(verseHighlightedColor);

            if (vColors.verseHighlightedColor == Color.clear) {
               vColors.verseHighlightedColor = Color.cyan;
            }   

            vColors.verseTextColor = ColorUtils.HexToColor(textColorHex);
            vColors.verseHighlightedTextColor = ColorUtils.HexToColor(verseHighlightedColor);

            // The parent image needs a BoxCollider2D; its size is passed by ref and may be resized
            // by the font fitting before the instance uses it.
            Vector2 parentAreaSize = parentTrf.GetComponent<BoxCollider2D>().size;
            Vector2 maxCharsPerLine = new Vector2(2, 4);
            float lineSpace = 1;

            string verseFormattedStr, verseFormattedStrDbg, lettersTruncatedStr;
            List<TextByLetters.MissingWord> missingWords;
            GameObject[] lettersTruncatedObjs = TextByLetters.GetAreaSizeByMaxFontSize(gameObject, text, Vector2.zero, ref parentAreaSize, fontSizeMaxPc, maxCharsPerLine, lineSpace, out verseFormattedStr,
                                                                                        out verseFormattedStrDbg, out lettersTruncatedStr, out missingWords);

            TextByLetters textByLetters = TextByLetters.CreateInstance(parentTrf, string.Empty, false, parentAreaSize, Vector2.zero, TaskUtils.Anchor.MiddleCenter, vColors, 
                                                                         "", "", TaskMemorizeKeyVerse.View.Default, OnClickLetter, tailPos);
            

            textByLetters.VerseFormattedStr = verseFormattedStr;
            textByLetters.id = id;
            textByLetters.InitLettersObjs(null, false, maxCharsPerLine, lineSpace, true, lettersTruncatedObjs);

            // Saved characters must be assigned before PreProcessingLetterObjects so the restored
            // letters are in place when the letter objects are prepared.
            textByLetters.resultChars = LoadTextByLettersResult(id);
            textByLetters.PreProcessingLetterObjects(verseFormattedStrDbg, lettersTruncatedStr, missingWords);

            // Every letter change in any text re-runs the whole check, passing on the load flag
            // from the text.
            textByLetters.SubscribeOnCheckAllCorrect((isAllCorrect, isLoad, notSelectedCount) => { CheckAllCorrect(isLoad); });

            return textByLetters;
        }

        char[] LoadTextByLettersResult(int idx)
        {
            // Returns null unless the saved array has an entry at this id; ids match the saved
            // order because SaveResult writes the texts in list order.
            if (result != null && result.textByLettersRes != null && result.textByLettersRes.Length > 0 && idx < result.textByLettersRes.Length)
            {
                return result.textByLettersRes[idx].ToCharArray();
            }

            return null;
        }

        void OnClickLetter(int idx, int id)
        {
            // The letter index is ignored; only the text id is taken, and the other texts lose
            // their cursor so input has a single target.
            selectedTextByLetter = id;
            for (int i = 0; i < allTextsByLetters.Count; i++)
            {
                if (i != id) {
                    allTextsByLetters[i].EnableCursor(false);
                }
            }
        }

        #region keyboard
        float CreateButtonsByLettersObj(GameObject parentObj, string verseStrFormated, string textColorHex, bool isCircleBtn)
        {
            CustomKeyboard.KeybType keybType = isCircleBtn ? CustomKeyboard.KeybType.ColoredCircle : CustomKeyboard.KeybType.WoodenSquare;

            customKeyboard = CustomKeyboard.CreateInstance(parentObj.transform, keybType, verseStrFormated, true, Vector2.zero, CustomKeyboard.BackSpcPos.Default, true, Vector2.one * CyvibexController.padding * 0.9f);

            keybLettersObjs = customKeyboard.GetButtonsObjs();
            // The first handler slot is left null; only backspace and button releases are routed
            // here.
            customKeyboard.SupscribeOnInputEvents(null, OnMouseUpBackSpBtn, OnMouseUpButton);
            return customKeyboard.RealHeight;
        }

        void SelectNextTextByLetters()
        {
            if (allTextsByLetters.Count > 0)
            {
                for (int i = 0; i < allTextsByLetters.Count; i++)
                {
                    // The first text, in id order, for which SelectNextLetter returns a letter
                    // becomes the selected one.
                    if (allTextsByLetters[i].SelectNextLetter() != null)
                    {
                        OnClickLetter(0, i);
                        break;
                    }
                }
            }
        }

        //events
        public void OnMouseUpBackSpBtn()
        {
            // Keyboard input is ignored until a text has been selected.
            if (selectedTextByLetter > -1 && allTextsByLetters[selectedTextByLetter] != null)
            {
                allTextsByLetters[selectedTextByLetter].OnMouseUpBackSpBtn();
            }

        }

        public void OnMouseUpButton(string btnText, int btnIdx = -1)
        {
            if (!string.IsNullOrEmpty(btnText) && selectedTextByLetter > -1 && allTextsByLetters[selectedTextByLetter] != null)
            {
                allTextsByLetters[selectedTextByLetter].OnMouseUpButton(btnText);
            }
        }
        #endregion

        protected override bool OnClickVisibility(int itemIdx)
        {
            if (itemIdx < 0 || itemIdx >= task.storyImages.Length)
            {
                return false;
            }

            // A click while the coroutine still runs is dropped but still reports true.
            if (OnClickVisibilityCo == null)
            {
                OnClickVisibilityCo = StartCoroutine(OnClickVisibilityIe(itemIdx));
            }

            return true;
        }

        IEnumerator<YieldInstruction> OnClickVisibilityIe(int itemIdx)
        {

            storyImage image = task.storyImages[itemIdx];
            string data = image.data;
            string type, param, group;
            task.GetSubTaskData(data, out type, out param, out group);

            // Image clicks act only once playback has ended or is paused, and only until the
            // answers are correct.
            if (endPlay || _PauseMoving)
            {
                if (!isAnswersCorrect)
                {
                    if (!string.IsNullOrEmpty(data) && data.IndexOf("answ") > -1)
                    {
                        // In single-answer mode every other selected image whose data contains the
                        // same type is deselected with its animation first.
                        if (task.isSingleAnswer)
                        {
                            //deselect other
                            for (int i = 0; i < task.storyImages.Length; i++)
                            {
                                string dataI = task.storyImages[i].data;
                                if (itemIdx != i && task.storyImages[i].isSelected == true && !string.IsNullOrEmpty(dataI) && dataI.IndexOf(type) > -1)
                                {
                                    PlaySelectAnim(task.storyImages[i], false);
                                    task.storyImages[i].isSelected = false;
                                }
                            }
                        }


                        if (image.isSelected == false)
                        {
                            PlaySelectAnim(image, true);

                            CyvibexController.soundControl.PlayRandomAudio(CyvibexController.soundControl.notes, "xylophone_");
                        }
                        else
                        {
                            PlaySelectAnim(image, false);
                        }

                        // The toggle happens after the animation, which plays in the direction of
                        // the new state; a sound plays only when selecting.
                        image.isSelected = !image.isSelected;

                        // Runs in non-load mode, so a correct set of answers immediately triggers
                        // the reward.
                        CheckAllCorrect();
                    }
                    else
                    {
                        // Non-answer images fall back to the base visibility behaviour.
                        base.OnClickVisibility(itemIdx);
                    }
                }
            }

            yield return new WaitForSeconds(0.2f);
            OnClickVisibilityCo = null;

        }

        void OnAnswersCorrect() {
            EffectStarsFly();
            // Called after every reward, including each completed letter group.
            DoPause(false);
        }

        bool CheckAnswersCorrect()
        {
            bool correctAnswers = true;
            notAnswerSelectCount = 0;
            selectionRes = string.Empty;

            // Each image whose data contains the answer type is checked. A selected one fails
            // unless its param is "c", and an unselected one fails if its param is "c". For
            // example, with images A(c), B and C and only A selected, the result is correct and
            // notAnswerSelectCount is 2.
            for (int a = 0; a < answerGroup.Count; a++)
            {
                for (int i = 0; i < task.storyImages.Length; i++)
                {

                    if (!string.IsNullOrEmpty(task.storyImages[i].data) && task.storyImages[i].data.IndexOf(answerGroup[a]) > -1)
                    {
                        string type, param, group;
                        task.GetSubTaskData(task.storyImages[i].data, out type, out param, out group);
                        
                        if (task.storyImages[i].isSelected)
                        {
                            // The id is only appended if "id," is not already present, so rechecks
                            // do not duplicate entries.
                            if (selectionRes.IndexOf(task.storyImages[i].id + ",") == -1)
                            {
                                selectionRes += task.storyImages[i].id + ",";
                            }

                            if (param != "c")
                            {
                                correctAnswers = false;
                            }
                        }
                        else
                        {
                            if (param == "c")
                            {
                                correctAnswers = false;
                            }

                            // Every unselected answer image counts, whether or not it is the
                            // correct one.
                            notAnswerSelectCount++;
                        }
                    }
                }
            }

            isAnswersCorrect = correctAnswers;
            return correctAnswers;
        }

        bool CheckTextByLettersCorrect(bool isLoad)
        {
            bool correctTextByLetters = true;
            notInsertWordsCount = 0;
            int slideToLoad = 0;


            foreach (string groupKey in textsByLetersGroups.Keys)
            {
                List<int> group = (List<int>)textsByLetersGroups[groupKey];
                // A group counts as done only when every id in it reports isAllCorrectDef; empty
                // or already done groups are skipped.
                if (!groupDoneList.Contains(groupKey) && group.Count > 0)
                {
                    bool isCorrectGroup = true;
                    for (int i = 0; i < group.Count; i++)
                    {

                        if (!allTextsByLetters[group[i]].isAllCorrectDef)
                        {
                            isCorrectGroup = false;
                            break;
                        }
                    }

                    if (!isCorrectGroup)
                    {
                        continue;
                    }

                    groupDoneList.Add(groupKey);

                    // On load, each completed group adds one slide to skip. Live, the first newly
                    // completed group plays the reward and stops the group scan, so each change
                    // rewards at most one group.
                    if (isLoad)
                    {
                        slideToLoad++;
                    }
                    else
                    {
                        OnAnswersCorrect();
                        break;
                    }
                }
            }

            // Counts unfinished texts for the star total; live, a finished text that still holds
            // the selection passes it to the next text with a letter left.
            for (int i = 0; i < allTextsByLetters.Count; i++)
            {

                if (!allTextsByLetters[i].isAllCorrectDef)
                {
                    correctTextByLetters = false;
                    notInsertWordsCount++;
                }
                else
                {
                    if (isLoad == false)
                    {
                        if (selectedTextByLetter == i)
                        {
                            SelectNextTextByLetters();
                        }
                    }
                }
            }

            if (slideToLoad > 0)
            {
                // Advances by the number of groups found complete from saved data.
                SetSlide(slideToLoad);
            }

            return correctTextByLetters;
        }

        bool CheckAllCorrect(bool isLoad = false)
        {
            bool correct = true;
            // The answer check is skipped when the task has no answer images, leaving only the
            // letter texts to decide correctness.
            if (answerGroup.Count > 0)
            {
                isAnswersCorrect = CheckAnswersCorrect();

                if (isAnswersCorrect && isLoad == false)
                {
                    OnAnswersCorrect();
                }

                correct &= isAnswersCorrect;
            }


            correct &= CheckTextByLettersCorrect(isLoad);

            // Stars are the task's answer count minus unselected answers and unfinished texts; for
            // example, 5 - 2 - 1 = 2. forceFinalizingTask replaces the total with 1.
            SelectedAnswCount = AppConfig.forceFinalizingTask ? 1 : task.AnswerStarsCount - notAnswerSelectCount - notInsertWordsCount;
            NotifyOnNewAnswerGiven(correct, isLoad);

            return correct;

        }


        void LoadAnswersResult()
        {
            // Selections are cleared first, so only the saved ones remain selected.
            foreach (storyImage image in task.storyImages)
            {
                image.isSelected = false;
            }

            if (result != null && !string.IsNullOrEmpty(result.selections))
            {
                for (int i = 0; i < task.storyImages.Length; i++)
                {
                    // An image counts as saved when "id," appears anywhere in the selections
                    // string; it is restored only if animSpineId is above -1.
                    if (result.selections.IndexOf(task.storyImages[i].id + ",") > -1)
                    {
                        storyImage image = task.storyImages[i];
                        if (image.animSpineId > -1)
                        {
                            task.storyImages[i].isSelected = true;
                            PlaySelectAnim(image, true);
                        }
                    }
                }

                // Re-checks in load mode only when answers exist or there is more than one letter
                // group.
                if (answerGroup.Count > 0 || textsByLetersGroups.Count > 1)
                {
                    CheckAllCorrect(true);
                }
            }
        }

        protected override bool AnimHelper()
        {

            if (base.AnimHelper() == false)
            {
                return false;
            }

            
            int idxKbAnimHelper = -1;

            string selLtr = string.Empty;
            // The expected letter is read from the selected text's current letter object through
            // its ItemAnim text.
            if (allTextsByLetters != null && selectedTextByLetter > -1)
            {
                selLtrObj = allTextsByLetters[selectedTextByLetter].selLtrObj; 
            }

            if (selLtrObj != null)
            {
                selLtr = selLtrObj.GetComponent<ItemAnim>().text; 
            }

            if (keybLettersObjs != null)
            {
                // Searches forward on odd calls and backward on even ones, so with a letter on two
                // keys the hint alternates between the first and last match.
                for (int i = isOdd ? 0 : keybLettersObjs.Length - 1; isOdd ? i < keybLettersObjs.Length : i >= 0; i += isOdd ? 1 : -1)
                {
                    if (keybLettersObjs[i].GetComponentInChildren<ISunText>().text == selLtr)
                    {
                        idxKbAnimHelper = i;
                        break;
                    }
                }
            }

            isOdd = !isOdd;


            if (idxKbAnimHelper > -1)
            {
                Vector3 vPosKbSelected = keybLettersObjs[idxKbAnimHelper].transform.position;
                // The press offset is 0.7 times the scaled height of the first key, so all keys
                // are assumed to share that size.
                float kbAnimHelperYOffset = keybLettersObjs[0].GetComponent<tk2dSlicedSprite>().dimensions.y * keybLettersObjs[0].transform.localScale.y * 1.4f / 2;

                Vector3 vPosKbSelectedEnd = vPosKbSelected;
                vPosKbSelectedEnd.y -= kbAnimHelperYOffset;

                // The hand moves to the matching key and animates a press downward; when no key
                // matches, any running hint is stopped.
                HandHelper.Instance.AnimHelper(vPosKbSelected, Vector3.zero, vPosKbSelectedEnd, "move1(1.0);down(0.5);upreal(0.5);move3(0.5);upfake(0.1);", true);
            }
            else
            {
                HandHelper.AnimHelperStop();
            }
            return true;
        }


       
        public override void SaveResult()
        {
            // Nothing is saved in preview mode or before loading has finished.
            if (PreviewMode == true || !_loaded)
            {
                return;
            }

            if (task == null)
            {
                Debug.LogWarning("no current task init, can't save result!");
                return;
            }

            if (result == null)
            {
                result = new TaskAnimatedStoryResult(task.taskId);
            }

            // Only selections recorded by the latest CheckAnswersCorrect run are stored.
            result.selections = selectionRes;

            if (allTextsByLetters != null)
            {
                // One string per text in id order, read back by LoadTextByLettersResult using the
                // same index.
                result.textByLettersRes = new string[allTextsByLetters.Count];
                for (int i = 0; i < allTextsByLetters.Count; i++)
                {
                    result.textByLettersRes[i] = allTextsByLetters[i].CreateResultStr();
                }
            }

            SaveCurrentResult(result);
        }
    }
}
