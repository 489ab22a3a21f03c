/*
 * Runs a drag-and-drop choose-answers task: each answer becomes a bubble with a collider, text and
 * optional icon, and the player drags the correct ones onto an image placeholder.
 * CreateAnswersButtons builds every bubble, counts the correct answers and starts the FillWorkArea
 * coroutine, which shows a limited number of bubbles in vertical slots through SetupAnswer.
 * UpdateThis handles pick-up, dragging and release, and reads the DropScript on the dragged bubble
 * to tell whether it rests over the placeholder. A correct drop lowers correctAnswersLeft, and
 * CheckAllCorrect and LoadResult derive the selected count and completion from that counter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using Cyvibex.Models.Tasks;
using Cyvibex.Models.TaskParts;
using Cyvibex.Utils;
using Cyvibex.Common;
using Cyvibex.TaskScripts.ChooseAnswerDrop;

namespace Cyvibex.TaskScripts
{
    /// <summary>
    /// Drag&Drop task - Choose answers - RU - Выбрать правильные ответы - Drag&Drop
    /// </summary>
    public class TaskChooseAnswersDropScript : TaskChooseAnswersScript
    {
        /// <summary>
        /// True for portrait screens. It is cleared in CreateAnswersButtons when the screen is
        /// wider than it is tall, and it switches slot sizes, horizontal offsets and where the
        /// placeholder goes.
        /// </summary>
        private bool verticalLayout = true;
        /// <summary>
        /// Multiplier for icon-only bubbles, taken from task.itemOverlaps when that value is
        /// positive.
        /// </summary>
        private float iconScale  = 1;

        /// <summary>
        /// Drop target the answers are dragged onto. It is built by SetupPlaceHolder, either from
        /// the task image or as an empty object when the task has no image.
        /// </summary>
        private GameObject       imagePlaceholder;
        /// <summary>
        /// DropScript of the bubble being released. Its isStay flag decides whether the release
        /// counts as a drop on the placeholder.
        /// </summary>
        private DropScript       placeholderScript;
        private int answersOnTable;
        /// <summary>
        /// Number of correct answers not yet dropped. It is counted up while the bubbles are built,
        /// lowered on each correct drop or restored answer, and subtracted from AnswerStarsCount to
        /// get the selected count.
        /// </summary>
        private int correctAnswersLeft;

        /// <summary>
        /// When set, correct answers are moved to the front so they are shown first, and a
        /// correctly dropped bubble is replaced in its own slot by the next queued answer instead
        /// of the whole table being refilled.
        /// </summary>
        public bool easyMode;

        /// <summary>
        /// Handle of the running FillWorkArea coroutine, kept so a new fill can stop the old one
        /// and two fills never place bubbles at the same time.
        /// </summary>
        private Coroutine fillCo;

        /// <summary>
        /// Distance between the pointer and the bubble centre at pick-up, so the bubble does not
        /// jump to centre itself under the pointer.
        /// </summary>
        private Vector2 dragObjOffset;

        protected override void CreateAnswersButtons(GameObject prefObj, GameObject parentArea,
            Texture2D[] textures, Texture2D[] bgTextures)
        {
            // Landscape is detected by comparing screen dimensions; a square screen keeps the
            // vertical layout.
            if (CyvibexController.ScreenHeight <  CyvibexController.ScreenWidth)
                verticalLayout = false;

            if (Settings.LevelOfDifficulty <= task.easyModeLevelUpTo || Settings.IsUniversalLevel) {
                easyMode = true;
            }

            // The result is saved even when it is wrong.
            forceSaveWrongResult = true;

            if (task.itemOverlaps > 0) {
                iconScale = task.itemOverlaps;
            }
            
            answerObjects = new GameObject[answers.Count];
            var parentAreaSize = parentArea.GetComponent<BoxCollider>().size;
            for (var i = 0; i < answers.Count; i++)
            {
                // The "AnswerText" prefix is required: UpdateThis only picks up colliders whose
                // name contains it.
                answerObjects[i] = new GameObject("AnswerText_" + i);
                var answCol = answerObjects[i].AddComponent<BoxCollider2D>();
                // Trigger collider, so bubbles overlap the placeholder without a physical push and
                // can still be hit by the 2D raycast.
                answCol.isTrigger = true;

                var itemAnim = answerObjects[i].AddComponent<Common.ItemAnim>();
                ISunText ti = null;
                if (!string.IsNullOrEmpty(answers[i].text)) {
                    ti = UTextCreate.CreateUiTextGO(answerObjects[i], "oTextUI");
                    ti.color = itemFontColorDef == default 
                        ? Color.white 
                        : itemFontColorDef;
                    ti.SetShadow(itemFontShadowColorDef == default 
                            ? Color.white * new Vector4(0.1f, 0.1f, 0.1f, 0.6f)
                            : itemFontShadowColorDef, new Vector2(4, -6));
                    ti.alignment = TextAnchor.MiddleCenter;
                    // The text box is 85% of the short screen side on narrow aspects below 0.56
                    // and 70% otherwise. For example, a portrait width of 1000 gives a box 700
                    // wide at a 0.6 aspect.
                    ti.TextContainerSize = new Vector2((CyvibexController.safeAspect<0.56f? 0.85f : 0.7f) * (verticalLayout
                        ? CyvibexController.ScreenWidth
                        : CyvibexController.ScreenHeight), 60);
                    ti.horizontalOverflow = HorizontalWrapMode.Wrap;
                    ti.FontSize(60, 30);
                    ti.text = answers[i].text;
                    // The collider width is the text width plus padding on both sides, capped at
                    // the box width; its height follows the wrapped text.
                    answCol.size = new Vector2(Mathf.Min(ti.preferredWidth + 2 * CyvibexController.padding, ti.TextContainerSize.x), ti.preferredHeight);
                }
                itemAnim.idMark = answers[i].id;
                // The id-plus-text key that FillWorkArea and SetupAnswer use to find this bubble
                // again, so two answers with equal text still differ by id.
                itemAnim.text = answers[i].id + answers[i].text;
                itemAnim.itemId = i;
                itemAnim.isMarked = answers[i].isCorrect;
                if (!string.IsNullOrEmpty(answers[i].imageSoundPath))
                    itemAnim.tag1 = answers[i].imageSoundPath;

                // Each correct answer adds one to the remaining count, and that total becomes
                // AnswerStarsCount further down.
                if (itemAnim.isMarked) correctAnswersLeft++;
                answerObjects[i].transform.SetParent(oWorkArea.transform);

                var colorStr = answers[i].itemBgColor;
                if (!string.IsNullOrEmpty(answers[i].text) && !string.IsNullOrEmpty(colorStr)) {
                    var clr = !string.IsNullOrEmpty(colorStr) ? new Color() : default;
                    // A background colour string may hold several entries separated by ";"; only
                    // the first entry is used then.
                    var arr = colorStr.Split(new[] {";"}, StringSplitOptions.RemoveEmptyEntries);
                    if (arr.Length > 1)
                    {
                        clr = ColorUtils.GetColorFromRGBAstr(arr[0]);
                    }
                    else
                    {
                        clr = ColorUtils.GetColorFromRGBAstr(colorStr);
                    }

                    // A background quad is added only when the parsed colour differs from default.
                    // It is 5% larger than the collider and is created after the text is measured.
                    if (clr != default) {
                        var bg = Common.TaskUtils.CreateSpriteQuadRounded(Common.TaskUtils.CreateTexture2x2(clr), 
                            answCol.size * 1.05f);
                        bg.transform.SetParent(answerObjects[i].transform);
                        bg.transform.localPosition = Vector3.zero;
                    }
                }

                // Textures of height 1 or less are skipped, so a 1-pixel placeholder texture adds
                // no icon.
                if (textures != null && textures[i] != null && textures[i].height > 1)
                {
                    float aspect = (float) textures[i].width / textures[i].height;

                    var iconSize = new Vector2();
                    if (ti == null) {
                        // With no text, the icon height is the work area length minus padding,
                        // split evenly among the shown answers. For example, a length of 1000,
                        // padding 20 and 4 answers give an icon height of 240, which is then
                        // multiplied by iconScale.
                        float iconY = ((verticalLayout
                                           ? parentAreaSize.y
                                           : parentAreaSize.x) - 2 * CyvibexController.padding) / task.answersToShow;
                        iconSize = new Vector2(iconY * aspect, iconY) * iconScale;
                        answCol.size = iconSize * 1.12f;
                    }
                    else {
                        // With text, the icon is as high as the text collider plus 10%. The
                        // collider grows by the icon width, and the text moves right by half of it
                        // so the icon fits on the left.
                        iconSize = new Vector2(answCol.size.y * aspect, answCol.size.y) * 1.1f;
                        answCol.size = new Vector2(answCol.size.x + iconSize.x, answCol.size.y > iconSize.y ? answCol.size.y : iconSize.y);
                        var move = ti.transf.localPosition;
                        move.x += iconSize.x / 2;
                        ti.transf.localPosition = move;
                    }

                    var icon = SunSprite.CreateSpriteFromTexture("Icon", answerObjects[i].transform, iconSize, textures[i]);
                    // A text bubble places its icon flush with the collider's left edge; an
                    // icon-only bubble centres it. A z of -1 draws it in front.
                    icon.transform.localPosition = new Vector3(
                        ti == null ? 0 : -answCol.size.x / 2 + iconSize.x / 2, 0, -1);
                }
            }

            if (easyMode) {
                List<GameObject> l = new List<GameObject>(answerObjects);
                // Sorting on a bool with OrderByDescending puts correct entries first. Being a
                // stable sort, it keeps the bubbles and the answers list in the same order, so the
                // same index refers to the same answer in both.
                answerObjects = l.OrderByDescending(x => x.GetComponent<Common.ItemAnim>().isMarked).ToArray();
                answers = answers.OrderByDescending(x => x.isCorrect).ToList();
            }

            // The number of correct answers becomes the star total, and CheckAllCorrect subtracts
            // correctAnswersLeft from it.
            task.AnswerStarsCount = correctAnswersLeft;

            if (string.IsNullOrEmpty(task.imagePath)) {
                // Without a task image an invisible placeholder is still created, because drops
                // need its collider.
                imagePlaceholder = SetupPlaceHolder(null);
            }


            // A fill that is still running is stopped before a new one starts, so bubbles are not
            // placed twice.
            if (fillCo != null) {
                StopCoroutine(fillCo);
            }

            fillCo = StartCoroutine(FillWorkArea());
        }

        protected override void LoadTextures (Texture2D imageTexture, string itemsBgImagePath) {
            // The task image becomes the drop target. The base gets null in place of the image and
            // receives only the items background path.
            if (imageTexture != null)
                imagePlaceholder = SetupPlaceHolder (imageTexture);

            base.LoadTextures (null, itemsBgImagePath);
        }



        /// <summary>
        /// Hides every bubble, then shows up to answersToShow of them in slots from top to bottom,
        /// alternating left and right, with a short delay between appearances.
        /// </summary>
        IEnumerator FillWorkArea() {
            foreach (var answerObject in answerObjects) {
                answerObject.transform.localScale = new Vector3(0.01f, 0.01f, 1);
                answerObject.SetActive(false);
            }
            var answersTexts = new List<string>();
            foreach (var answer in answers) {
                answersTexts.Add(answer.id + answer.text);
            }
            float areaHeight = oWorkArea.GetComponent<BoxCollider>().size.y;
            // Slot height is the work area height divided by answersToShow, with a guard against
            // dividing by zero. For example, a height of 1000 with 4 answers gives 250 per slot.
            float answerVerticalStep = areaHeight / (task.answersToShow>0 ? task.answersToShow : 1);
            int idx = 1; float horOffs = 0;
            int sign = 1;
            int correctAnswersOnTable = 0;
            // Because of the condition, this equals the smaller of answers.Count and
            // answersToShow. For example, 6 answers with 4 to show give 4, and 3 answers give 3.
            int[] shuffledIdxs = new int[answers.Count > task.answersToShow - 1 ? task.answersToShow : answers.Count];
            for (int i = 0; i < (answers.Count > task.answersToShow - 1 ? task.answersToShow : answers.Count); i++) {
                shuffledIdxs[i] = i;
            }
            Common.TaskUtils.ShuffleArray(shuffledIdxs);
            if (easyMode) {
                for (int i = 0; i < (answers.Count > task.answersToShow - 1 ? task.answersToShow : answers.Count); i++) {
                    // Slots run in order while the answer for each slot comes from the shuffled
                    // indices. In easy mode those are the first entries, which hold the correct
                    // answers after sorting.
                    horOffs = sign * GetHorizontalOffset(answerObjects[shuffledIdxs[i]], string.IsNullOrWhiteSpace(answers[shuffledIdxs[i]].text));
                    if (!verticalLayout) horOffs -= 0.17f * CyvibexController.ScreenWidth;
                    // The slot centre is areaHeight/2 - idx*step + step/2. With a height of 1000
                    // and a step of 250, idx 1 to 4 give y = 375, 125, -125 and -375.
                    SetupAnswer(answersTexts[shuffledIdxs[i]], new Vector3(horOffs, areaHeight / 2 - idx * answerVerticalStep + answerVerticalStep / 2, -2));
                    answersOnTable++;
                    sign = -sign; idx++;
                    yield return new WaitForSeconds(0.25f / task.answersToShow);
                }
                // The shown answers are taken off the list, leaving the rest as a queue that
                // UpdateThis uses to refill a slot after a correct drop.
                answers.RemoveRange(0, (answers.Count > task.answersToShow - 1 ? task.answersToShow : answers.Count ));
            } else {
                int randomIndex = 0;
                float delay = 0.25f / task.answersToShow;
                // All slots except the last are filled with random picks. Each placed key is
                // removed from answersTexts so it is not chosen again.
                for (int i = 0; i < Mathf.Max(0, task.answersToShow-1); i++) {
                    if (answers.Count <= 0 || answersTexts.Count <= 0)
                        break;
                    
                    randomIndex = UnityEngine.Random.Range(0, answersTexts.Count);
                    horOffs = sign * GetHorizontalOffset(answerObjects[randomIndex], string.IsNullOrWhiteSpace(answers[randomIndex].text));
                    if (!verticalLayout) horOffs -= 0.17f * CyvibexController.ScreenWidth;
                    if (SetupAnswer(answersTexts[randomIndex], new Vector3(horOffs, areaHeight / 2 - idx * answerVerticalStep + answerVerticalStep / 2, -2)).isMarked)
                        correctAnswersOnTable++;
                    answersOnTable++;
                    answersTexts.RemoveAt(randomIndex);
                    sign = -sign; idx++;
                    yield return new WaitForSeconds(delay);
                }
                if (answersTexts.Count > 0) {
                    // the last one and be sure it is correct
                    do {
                        // The last slot keeps drawing random keys while no correct answer is on
                        // the table and correct answers remain. If a correct one is already shown,
                        // the first draw is used.
                        randomIndex = UnityEngine.Random.Range(0, answersTexts.Count);
                        foreach (var answer in answerObjects) {
                            var answerComponent = answer.GetComponent<Common.ItemAnim>();
                            if (answerComponent.text == answersTexts[randomIndex] && answerComponent.isMarked) {
                                correctAnswersOnTable++;
                                break;
                            }
                        }
                    } while (correctAnswersOnTable == 0 && correctAnswersLeft > 0);
                    horOffs = sign * GetHorizontalOffset(answerObjects[randomIndex], string.IsNullOrEmpty(answers[randomIndex].text));
                    if (!verticalLayout) horOffs -= 0.17f * CyvibexController.ScreenWidth;
                    SetupAnswer(answersTexts[randomIndex], new Vector3(horOffs, areaHeight / 2 - idx * answerVerticalStep + answerVerticalStep / 2, -2));
                }
            }

            answersTexts.Clear();
            // Bumped once more at the end of each fill, on top of the per-answer increments.
            answersOnTable++;
            yield return null;
        }

        private float GetHorizontalOffset(GameObject obj, bool withText) {
            int unit = 50;
            float borderRight = PERCENT_WIDTH_TO_MOVE_IN * CyvibexController.ScreenWidth / 2;
            float borderLeft = 0.8f * CyvibexController.ScreenWidth / 2;
            // Returns a random multiple of 50 within the border range, divided by twice
            // safeAspect. With a screen width of 1000 the upper bound is 400/50 = 8, and because
            // the int Random.Range excludes its maximum, the largest raw value is 350.
            return unit * UnityEngine.Random.Range((int)(borderRight/unit), (int)(borderLeft/unit)) / (2 * CyvibexController.safeAspect);
        }

        /// <summary>
        /// Finds the bubble whose ItemAnim key matches text, then places, tilts, shows and grows
        /// it. It returns that bubble's ItemAnim, or null if no bubble matches.
        /// </summary>
        private Common.ItemAnim SetupAnswer(string text, Vector3 lPos) {
            foreach (var answerObject in answerObjects) {
                var answer = answerObject.GetComponent<Common.ItemAnim>();
                if (answer.text == text) {
                    // Overflow is how far the bubble's outer edge passes the screen half-width
                    // minus padding. For example, a width of 1000, padding 20, x=400 and a bubble
                    // 300 wide give 400+150-480 = 70, so x moves in to 330.
                    float size = (Mathf.Abs(lPos.x) + answerObject.GetComponent<BoxCollider2D>().size.x / 2) - (CyvibexController.ScreenWidth / 2 - CyvibexController.padding);
                    if (size > 0)
                        lPos.x -= Mathf.Sign(lPos.x) * size;
                    CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.bubbleApear);
                    // startPosition is where UpdateThis sends the bubble back after a drop that
                    // does not count, and where easy mode places the replacement bubble.
                    answer.startPosition = answerObject.transform.localPosition = lPos;
                    answerObject.SetActive(true);
                    // The int Random.Range excludes its maximum, so the tilt is a whole number of
                    // degrees from -6 to 7.
                    answerObject.transform.eulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(-6, 8));
                    answerObject.transform.DOScale(Vector3.one, PERCENT_WIDTH_TO_MOVE_IN).SetEase(Ease.OutBounce);
                    // A DropScript is added on each call, and UpdateThis reads it when the bubble
                    // is released.
                    answerObject.AddComponent<ChooseAnswerDrop.DropScript>();
                    return answer;
                }
            }
            return null;
        }

        private GameObject SetupPlaceHolder(Texture2D texture)
        {
            GameObject placeholder;
            // World y of the bottom edge of the work area.
            float borderBottom = oWorkArea.transform.position.y - oWorkArea.GetComponent<BoxCollider>().size.y / 2;
            // Height of the strip between the bottom of the work area and the screen bottom, with
            // the navigation bar height added.
            float areaSize = Mathf.Abs(-CyvibexController.ScreenHeight / 2 - borderBottom + CyvibexController.GetNaviBarHeight());
            if (texture != null) {
                float aspect = (float)texture.width / texture.height;
                // Portrait fits the image to 95% of the strip height while keeping its aspect.
                // Landscape makes it 0.38 of the screen height wide.
                var size = verticalLayout ? new Vector2(aspect * areaSize * 0.95f, areaSize * 0.95f)
                    : new Vector2(0.38f * CyvibexController.ScreenHeight, 0.38f * CyvibexController.ScreenHeight / aspect);
                // A fitted size larger than the texture in either dimension is replaced by the
                // texture's own pixel size, so the image is never enlarged.
                if (size.x > texture.width || size.y > texture.height) {
                    size = new Vector2(texture.width, texture.height);
                }
                placeholder = SunSprite.CreateSpriteFromTexture ("imagePlaceholder", transform, size, texture).gameObject;
            } else {
                placeholder = new GameObject("imagePlaceholder");
            }
            CircleCollider2D phCollider = placeholder.AddComponent<CircleCollider2D>();
            phCollider.isTrigger = true;
            // The trigger radius is raised to 100 when smaller, otherwise the padding is added, so
            // even the empty placeholder has a usable drop zone.
            phCollider.radius = phCollider.radius < 100 ? 100 : phCollider.radius + CyvibexController.padding;
            // Unity reports 2D trigger contacts only when at least one of the two objects has a
            // Rigidbody2D. Gravity is zero so the placeholder does not fall.
            Rigidbody2D rb = placeholder.AddComponent<Rigidbody2D>();
            rb.gravityScale = 0f;
            
            placeholder.transform.SetParent(transform);
            if (verticalLayout) {
                placeholder.transform.localPosition = new Vector3(0, borderBottom - areaSize / 2, -1);
            } else {
                // In landscape the placeholder sits a quarter of the screen width right of centre,
                // and the horizontal offsets shift the answers left to make room.
                placeholder.transform.localPosition = new Vector3(0.25f * CyvibexController.ScreenWidth, (bubbleAreaSize.y - CyvibexController.GetNaviBarHeight()) / 2, -1);
            }
            return placeholder;
        }

        /// <summary>
        /// Both click effects are overridden with empty bodies; here answers are chosen only by
        /// dropping them in UpdateThis.
        /// </summary>
        protected override void ClickDownItemEffect(int idx, bool isSelect, bool isLoad = false) {
        }
        protected override void ClickUpItemEffect(int idx, bool isClickOutsideButton = false) {
        }

        protected override void UpdateThis() {
            Ray ray = CyvibexController.mainCamera.ScreenPointToRay(posMouse);
            // The hand hint may run only while nothing is being dragged.
            isCanAnimHelper = (dragObj == null);

            if (InputS.GetMouseButtonDown(0) && dragObj == null)
            {
                RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction);
                // Only colliders named with the "AnswerText" prefix can be picked up, so the
                // placeholder and other colliders are ignored.
                if (hit.collider != null && hit.collider.name.IndexOf("AnswerText") > -1) {
                    dragObj = hit.collider.gameObject;
                    dragObjOffset = (Vector2) (ray.origin - dragObj.transform.position);
                    var itemAnim = dragObj.GetComponent<Common.ItemAnim>();
                    itemAnim.ScaleObjDefaultTo(1.25f, 5);
                    if (!string.IsNullOrEmpty(itemAnim.tag1))
                        playVoiceover4Answer(itemAnim.tag1);
                }
            }
            else if (InputS.GetMouseButtonUp(0) && dragObj != null)
            {
                var item = dragObj.GetComponent<Common.ItemAnim>();

                placeholderScript = dragObj.GetComponent<DropScript>();

                // isStay on the bubble's DropScript marks a release over the placeholder; any
                // other release falls through to the return animation below.
                if (placeholderScript != null && placeholderScript.isStay)
                {
                    if (item.isMarked) {
                        var tmpObj = dragObj;
                        // The bubble glides into the placeholder and is hidden when it arrives.
                        // isStay is cleared only then.
                        dragObj.transform.DOMove(imagePlaceholder.transform.position, 0.2f)
                            .OnComplete(() => {
                                tmpObj.SetActive(false);
                                placeholderScript.isStay = false;
                            });
                        // Setting isSelected keeps the bubble from being sent back by the check
                        // below and counts it as found in CheckAllCorrect.
                        item.isSelected = true;
                        correctAnswersLeft--;
                        var placeholderScale = imagePlaceholder.transform.localScale;
                        imagePlaceholder.transform
                            .DOScale(placeholderScale * 1.3f, 0.15f)
                            .OnComplete(() => {
                                imagePlaceholder.transform.DOScale(placeholderScale, 0.15f);
                            });
                        if (easyMode) {
                            if (answers.Count > 0) {
                                // Easy mode shows the next queued answer at the start position of
                                // the dropped bubble.
                                SetupAnswer(answers[0].id + answers[0].text, item.startPosition);
                                answers.RemoveAt(0);
                            }
                        } else {
                            // Outside easy mode the found answer leaves the list and the table is
                            // rebuilt from what remains, so the bubbles shown are reshuffled.
                            if (answers.Exists(a => a.id == item.idMark))
                                answers.Remove(answers.Find(a => a.id == item.idMark));
                            if (fillCo != null) StopCoroutine(fillCo);
                            fillCo = StartCoroutine(FillWorkArea());
                        }

                        AddScore(5, true, imagePlaceholder.transform.position);
                        CheckAllCorrect();
                    }
                    else
                    {
                        // A wrong answer shakes the placeholder and plays the failure sound; the
                        // bubble is then sent back because it is not selected.
                        imagePlaceholder.transform.DOShakePosition(0.7f, new Vector3(20, 20, 0),
                            10, 90f, false);
                        CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.failureClip);
                    }
                }
                if (!item.isSelected)
                {
                    item.transform
                        .DOLocalMove(item.startPosition, PERCENT_WIDTH_TO_MOVE_IN)
                        .SetEase(Ease.OutSine);
                    item.ScaleObjToDefault(5);
                }
                dragObj = null;
            }

            // drag object by pointer
            if (dragObj != null) {
                // The z of -50 draws the dragged bubble in front of the others and the
                // placeholder.
                dragObj.transform.position = new Vector3(ray.origin.x-dragObjOffset.x, ray.origin.y-dragObjOffset.y, -50);
                var t = dragObj.GetComponentInChildren<ISunText>();
                if (t != null) t.canvasOverrideSorting = true;
            }
        }

        /// <summary>
        /// Waits, then sends each visible bubble flying outward one after another with spin, as the
        /// ending animation for a finished task.
        /// </summary>
        IEnumerator TaskDoneAnim() {
            yield return new WaitForSeconds(0.6f);
            foreach (var answerObject in answerObjects) {
                if (answerObject.activeSelf) {
                    CyvibexController.soundControl.PlayRandomAudio(CyvibexController.soundControl.swipes, "swipe_");
                    var pos = answerObject.transform.localPosition;
                    // A bubble at x = 0 goes straight up. Otherwise it goes out along its own
                    // direction to whichever screen side it is nearer. For example, local (100,
                    // 50) with a width of 1000 goes to (700, 350).
                    if (pos.x == 0) {
                        answerObject.transform.DOMove(new Vector3(0, CyvibexController.ScreenWidth / 2, pos.z), 1f);
                    } else if (Mathf.Abs(pos.x) > Mathf.Abs(pos.y))
                    {
                        answerObject.transform.DOMove(new Vector3((Mathf.Sign(pos.x) * 0.7f * CyvibexController.ScreenWidth), 
                            (pos.y * 0.7f * CyvibexController.ScreenWidth / Mathf.Abs(pos.x)), pos.z), 1f);
                    } else {
                        answerObject.transform.DOMove(new Vector3((pos.x * 0.7f * CyvibexController.ScreenHeight / Mathf.Abs(pos.y)), 
                            (Mathf.Sign(pos.y) * 0.7f * CyvibexController.ScreenHeight), pos.z), 1f);
                    }
                    answerObject.transform.DOLocalRotate(answerObject.transform.localEulerAngles * 10, 1f, RotateMode.Fast);
                    yield return new WaitForSeconds(0.02f);
                }
            }
            yield return null;
        }

        /// <summary>
        /// Restores a saved result: each saved id is taken out of the answers list, lowers the
        /// remaining count and marks its bubble as selected before the table is refilled.
        /// </summary>
        public override void LoadResult()
        {
            if (result != null) CurrStatus = result.status;
            if (result != null && result.answerIds != null && result.answerIds.Length > 0) {
                for (int j = 0; j < result.answerIds.Length; j++) {

                    answers.Remove(answers.Find(a => a.id == result.answerIds[j]));
                    // The remaining count drops once for each saved id, whether or not that answer
                    // is correct.
                    correctAnswersLeft--;
                    for (int i = 0; i < answerObjects.Length; i++) {
                        var item = answerObjects[i].GetComponent<Common.ItemAnim>();
                        if (item.idMark == result.answerIds[j]) {
                            item.isSelected = true;
                        }
                    }
                }

                if (fillCo != null) StopCoroutine(fillCo);
                fillCo = StartCoroutine(FillWorkArea());

                // The check runs only when the task id differs from its group id, and isLoad is
                // passed as true.
                if (task.taskId != task.belongsToGroupId)
                    CheckAllCorrect(true);
            }
            else
            {
                // Without a saved selection the selected count is reset to zero.
                SelectedAnswCount = 0;
            }
        }

        public override bool CheckAllCorrect(bool isLoad = false) {
            bool isAllCorrect = true;
            int correctSelected;
            // Selected count = total correct minus those left. For example, 3 correct with 1 left
            // gives 2.
            SelectedAnswCount = correctSelected = task.AnswerStarsCount - correctAnswersLeft;
            foreach (var answObj in answerObjects) {
                var answer = answObj.GetComponent<Common.ItemAnim>();
                if (answer.isMarked && !answer.isSelected) isAllCorrect = false; // no requirements for wrongly-selected
            }
            // Multiple choice hides the done panel when enough answers are found but not all of
            // them, or when the task sets allAnswersCorrect. For example, with a minimum of 2 and
            // a total of 3, two found answers set the flag.
            forceHideDonePanelForOldNav = task.choice == TaskChooseAnswers.Choice.Multiple &&
                ((correctSelected >= task.minCorrectAnswers && correctSelected < task.AnswerStarsCount && task.minCorrectAnswers > 0) || task.allAnswersCorrect);
            // The fly-out animation depends only on the real all-found result, which is checked
            // before the OR below, so a partial result that reaches the minimum does not trigger
            // it.
            if (isAllCorrect && !task.keepAnswersOnDone)
                StartCoroutine (TaskDoneAnim ());
                
            // From here on, the reported result also counts as correct when the done panel is
            // hidden for a partial result.
            isAllCorrect |= forceHideDonePanelForOldNav;
            showDonePanelDelayedForOldNav = true;
            NotifyOnNewAnswerGiven(isAllCorrect, isLoad);
            return isAllCorrect;
        }

        /// <summary>
        /// Plays a hand hint that drags answer targetAnswerIdx to the placeholder. The answer
        /// bubble itself moves along with the hand through the callback, and it always returns
        /// true.
        /// </summary>
        protected override bool AnimHelperT(int targetAnswerIdx) {
            int answIdx = targetAnswerIdx;
            
            var posStart = answerObjects[answIdx].transform.position;
            // The press point lies half a collider height below the answer's centre, using the
            // first bubble's collider.
            float height = answerObjects[0].GetComponent<BoxCollider2D>().size.y / 2;
            var move2 = posStart;
            move2.y -= height;
            var move3 = imagePlaceholder.transform.position;

            // In auto test the steps are shorter and there is no "back" step, so the answer is
            // left at the placeholder. Otherwise the hand drags it there and brings it back.
            string motionStr = HandHelper.isInAutoTest
                ? "pause(0.1);move1(0.5);down(0.1);call(drag);move3(0.2);upreal(0.1);up(0.1);" 
                : "pause(0.2);move1(1.0);down(0.1);call(drag);move3(0.5);call(back);move1(0.6);up(0.1);";
            HandHelper.Instance.AnimHelper (posStart, move2, move3, motionStr, true,
                delegate (string s) {
                    // Setting dragObj blocks further hints through isCanAnimHelper while the hint
                    // is running.
                    dragObj = answerObjects[answIdx];
                    var selectAnim = dragObj.GetComponent<Common.ItemAnim>();
                    if (s == "drag") {
                        selectAnim.ScaleObjDefaultTo(1.25f, 5);
                        answerObjects[answIdx].transform.DOMove(move3, HandHelper.isInAutoTest ? 0.2f : 0.5f);
                    } else {
                        // Any callback other than "drag" returns the bubble to its start and then
                        // restores its scale.
                        answerObjects[answIdx].transform.DOMove(posStart, 0.5f).OnComplete(() => selectAnim.ScaleObjToDefault(5));
                    }
                }
            );
            return true;
        }
    }
}
