/*
 * Builds a choose-answers task whose answer buttons slide in from the left or right screen edge at
 * a vertical offset set per answer. SetAreas reads the work area's vertical bounds and then calls
 * SetButtonPositions. That method clones the two button prefabs into an "AwButtons" container,
 * sizes each clone to its text, stores start and target positions on its AwButtonAnim and restores
 * saved answers. RunAnimOnStart plays the buttons' effects after a delay. SaveResult walks the
 * same container and writes a selected answer's id as positive and an unselected one as negative,
 * which SetButtonPositions decodes on reload.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyvibex.Models.Tasks;
using Cyvibex.Models.Results;
using Cyvibex.Utils;
using Cyvibex.TaskScripts.Common;
using Cyvibex.IO;

namespace Cyvibex.TaskScripts
{
    public class TaskChooseAnswersPositionedButtonsScript : TaskChooseAnswersScript
    {
        /// <summary>
        /// Screen height, used as the base for each answer's percentage offset.
        /// </summary>
        float unclippedHeight;

        Transform trAwButtons;
        /// <summary>
        /// Local y of the work area collider's top and bottom edges; buttons are clamped between
        /// them.
        /// </summary>
        float buttonPosYtop, buttonPosYbottom;

        AnswerButtonsInput answerButtonsScript;

        /// <summary>
        /// Handle of the running start animation; null means it may be started again.
        /// </summary>
        Coroutine RunAnimOnStartCo;

        #region extend base private methods



        /// <summary>
        /// The image loads asynchronously, and the callback places it at the middle center.
        /// </summary>
        protected override void SetOnStart()
        {
            if (!string.IsNullOrEmpty(task.imagePath))
            {
                Storage.GetTexture(task.imagePath, new Storage.TextureCallback(delegate (Texture2D texture)
                {
                    TextureLoaded(texture);
                }));
            }
        }

        void TextureLoaded(Texture2D texture)
        {
            TaskUtils.CreateSpriteInScreen(gameObject, texture, TaskUtils.Anchor.MiddleCenter);
        }

        /// <summary>
        /// Only itemsBgImagePath is forwarded to the base call, with null in place of the image
        /// placed here at lower center.
        /// </summary>
        protected override void LoadTextures(Texture2D imageTexture, string itemsBgImagePath)
        {
            if (imageTexture != null)
            {
                imageTexture.name = "TaskCAImages";
                TaskUtils.CreateSpriteInScreen(gameObject, imageTexture, TaskUtils.Anchor.LowerCenter);
            }

            base.LoadTextures(null, itemsBgImagePath);
        }

        protected override void SetAreas(Task.Area[] areasData, BoxCollider bkgCollider)
        {
            // If several areas are named "work", the last one wins.
            for (int i = 0; i < areasData.Length; i++)
            {
                if (areasData[i].name == "work")
                {
                    oWorkArea = areasData[i].oArea;
                }
            }

            // For example, a work area at y=100 with collider height 400 gives a top of 300 and a
            // bottom of -100.
            buttonPosYtop = oWorkArea.transform.localPosition.y + oWorkArea.GetComponent<BoxCollider>().size.y / 2f;
            buttonPosYbottom = oWorkArea.transform.localPosition.y - oWorkArea.GetComponent<BoxCollider>().size.y / 2f;
            unclippedHeight = CyvibexController.ScreenHeight;

            // The bounds and unclippedHeight must be set before this call, and the "AwButtons"
            // child it creates is what Find retrieves next.
            SetButtonPositions();
            trAwButtons = transform.Find("AwButtons");
            Vector3 pos = transform.localPosition;
            pos.z = -10f;
            transform.localPosition = pos;
            
            SetTask();
        }

        protected override void RunAnimOnStart()
        {
            // A running coroutine is never restarted, and statuses after Running skip straight to
            // the end state.
            if (currStatus <= TaskResult.Status.Running && RunAnimOnStartCo == null)
                RunAnimOnStartCo = StartCoroutine(RunAnimOnStartIe());
            else
                OnEndAnimOfStart(); //если уже выполняли, то тут - задача в состоянии как будто бы ее сделали
        }
        IEnumerator RunAnimOnStartIe()
        {
            // After the delay, every button's effect starts in the same frame.
            yield return new WaitForSeconds(0.6f);

            for(int i=0; i < trAwButtons.childCount; i++)
            {
                AwButtonAnim anim = trAwButtons.GetChild(i).GetComponent<AwButtonAnim>();
                // True only for the last child, so OnEndAnimOfStart runs once, when its effect
                // ends; with no children it is not called here.
                if (i >= trAwButtons.childCount - 1)
                {
                    anim.DoAnimEffect( () =>
                    {
                        OnEndAnimOfStart();
                    });
                }
                else
                {
                    anim.DoAnimEffect();
                }
            }

            RunAnimOnStartCo = null;
        }

        /// <summary>
        /// вызывать при закрытии урока, чтобы прервать анимцию
        /// </summary>
        public void StopAnimOnStartCo()
        {
            // Stops only the coroutine; effects it has already started keep playing.
            if (RunAnimOnStartCo != null) {
                StopCoroutine(RunAnimOnStartCo);
                RunAnimOnStartCo = null; // готово к повторному запуску
            }
        }

        /// <summary>
        /// при нажатии на хелпер прекращается запущенная анимация
        /// </summary>
        void StopAnimOnStart()
        {
            // Each effect is killed and each button is returned to its start position, so the
            // helper begins from a known layout.
            StopAnimOnStartCo();
            for (int i = 0; i < trAwButtons.childCount; i++)
            {
                AwButtonAnim anim = trAwButtons.GetChild(i).GetComponent<AwButtonAnim>();
                anim.DoKillAnimEffect();
                anim.setToStartPos();
            }
        }

        #endregion

        void SetButtonPositions()
        {
            GameObject prefabLeft = transform.Find("ButtonLeftPrefab").gameObject;
            GameObject prefabRight = transform.Find("ButtonRightPrefab").gameObject;

            GameObject go = new GameObject("AwButtons");
            answerButtonsScript = go.AddComponent<AnswerButtonsInput>();
            answerButtonsScript.SetTaskScript(this);

            go.transform.parent = transform;
            Vector3 pos = go.transform.localPosition;
            pos.z = -5f;
            go.transform.localPosition = pos;

            // кнопка как бы включает круг-Radio в свои размеры. И поэтому вычитаем его из всех расчетов
            float buttonLeftPadding = prefabLeft.transform.Find("Radio").gameObject.GetComponent<BoxCollider>().size.y + 10f;
            // Text may take the screen width minus the radio part and four paddings.
            float maxTextWidth = CyvibexController.ScreenWidth - buttonLeftPadding - CyvibexController.padding * 4f;
            float offsetY = 0f;

            // The saved result is read before the loop so it can be applied to each button.
            result = (TaskChooseAnswersResult)LessonResult.GetTaskResult(task);
            // Sized to all answers; an answer without buttonPosition gets no button and leaves a
            // null entry at its index.
            answerObjects = new GameObject[task.answers.Length];


            for (int i = 0; i < task.answers.Length; i++)
            {
                if (string.IsNullOrEmpty(task.answers[i].buttonPosition)) continue;
                GameObject goButton;
                // Any value other than "right" uses the left prefab.
                if ("right" == task.answers[i].buttonPosition)
                {
                    goButton = Instantiate(prefabRight);
                } 
                else
                {
                    goButton = Instantiate(prefabLeft);
                }
                goButton.name = "AwButton";
                goButton.transform.parent = go.transform;
                answerObjects[i] = goButton;

                tk2dSlicedSprite bg = goButton.GetComponent<tk2dSlicedSprite>();
                bg.CreateBoxCollider = true;
                var bgDimensions = bg.dimensions;

                bg.SetBorder(0.5f, 0.5f, 0.5f, 0.5f); //шоб углы белого не заходили
                float limitHeight = bgDimensions.y - CyvibexController.padding;

                var decorText = UTextCreate.CreateUiTextGO(goButton, "Text", true);

                // The returned preferred width gets one padding added but is capped at the
                // container width: preferred 300 with padding 20 and container 600 gives 320, and
                // 590 gives 600.
                float textWidth = ScaleTextUIToFitWidth(decorText, TextUtils.ToTwoLines(task.answers[i].text), maxTextWidth, limitHeight, 1f);
                textWidth = textWidth + CyvibexController.padding < decorText.TextContainerSize.x ? textWidth + CyvibexController.padding : decorText.TextContainerSize.x;
                decorText.TextContainerSize = new Vector2(textWidth, decorText.TextContainerSize.y);

                GameObject goO = goButton.transform.Find("Radio").gameObject;
                
                pos = goO.transform.localPosition;

                // The radio moves outward by half its padding, toward the side it was placed on.
                if (task.answers[i].buttonPosition == "right")
                {
                    pos.x += buttonLeftPadding / 2f;
                }
                else
                {
                    pos.x -= buttonLeftPadding / 2f;
                }
                goO.transform.localPosition = pos;


                // For example, text 320 + radio 90 + 2×20 padding gives a background width of 450.
                bgDimensions.x = textWidth + buttonLeftPadding + CyvibexController.padding * 2f; //ширина текста + сама кнопка + отступы
                pos = decorText.rectTransform.localPosition;
                pos.y = 1f;
                // The text center is moved past the radio, by +textOffset for right buttons and
                // -textOffset for left ones.
                float textOffset = buttonLeftPadding + CyvibexController.padding + textWidth / 2f;
                pos.x += task.answers[i].buttonPosition == "right" ? textOffset : -textOffset;
                decorText.rectTransform.localPosition = pos;

                bg.dimensions = bgDimensions;
                bg.scale *= 1.15f;

                AwButtonAnim anim = goButton.GetComponent<AwButtonAnim>();
                anim.isPreventSelect = true;
                anim.itemId = task.answers[i].id;
                // idMark keeps the answer's index, and text keeps the side string.
                anim.idMark = i;
                anim.text = task.answers[i].buttonPosition;

                pos = goButton.transform.localPosition;

                // buttonOffset is a percentage of screen height measured down from the top: height
                // 1000 and offset 25 give 500 - 250 = 250.
                pos.y = offsetY + unclippedHeight * 0.5f - unclippedHeight * task.answers[i].buttonOffset * 0.01f;
                // The bottom clamp runs second, so it wins when a button is taller than the work
                // area.
                if (pos.y + bg.dimensions.y / 2 > buttonPosYtop)
                    pos.y = buttonPosYtop - bg.dimensions.y / 2;
                if (pos.y - bg.dimensions.y / 2 < buttonPosYbottom)
                    pos.y = buttonPosYbottom + bg.dimensions.y / 2;

                pos.z = -5f;

                Vector3 targetPos = pos;

                // The start x sits one radio width inside the screen edge, and the target moves
                // inward by the text width plus two paddings. For example, width 1920, radio 90,
                // text 320 and padding 20 give a start of 870 and a target of 510.
                if (task.answers[i].buttonPosition == "right")
                {
                    pos.x = CyvibexController.ScreenWidth / 2 - buttonLeftPadding;
                    targetPos.x = pos.x - textWidth - 2f * CyvibexController.padding;
                }
                else
                {
                    pos.x = -CyvibexController.ScreenWidth / 2 + buttonLeftPadding;
                    targetPos.x = pos.x + textWidth + 2f * CyvibexController.padding;
                }

                anim.buttonWidth = buttonLeftPadding;
                // The collider width is captured before the widening below.
                anim.buttonBkgWidth = bg.GetComponent<Collider>().bounds.size.x;
                anim.startPosition = pos;
                anim.targetPosition = targetPos;
                goButton.transform.localPosition = pos;

                // Buttons start disabled and are enabled here only when a saved answer matches.
                anim.IsEnabled = false;
                // The background widens by a third of the screen after its positions are computed.
                bg.dimensions += new Vector2(CyvibexController.ScreenWidth / 3f, 0); //hard code

                // View result if exists
                if (result != null && result.answerIds != null)
                {
                    for (int ai = 0; ai < result.answerIds.Length; ai++)
                    {
                        // Abs is used because the sign stores whether the answer was selected.
                        if (task.answers[i].id == Mathf.Abs(result.answerIds[ai]))
                        {
                            anim.IsEnabled = true;
                            if (result.answerIds[ai] > 0)
                                anim.Check();
                            else
                                anim.Uncheck();
                            break;
                        }
                    }
                }
            }

            if (result != null)
            {
                CheckAllCorrect(true);
            }

            // The prefabs are destroyed only after every clone is made.
            Destroy(prefabLeft);
            Destroy(prefabRight);
        }

        /// <summary>
        /// настраивает текст кнопки под заданные размеры и возвращает его предпочтительную ширину
        /// </summary>
        public float ScaleTextUIToFitWidth(ISunText scptTextUI, string sText, float maxWidth, float maxHeight, float scaleMax)
        {
            // A null text returns 0, and the caller then pads and caps that value.
            if (scptTextUI == null)
            {
                Debug.LogWarning("! ISunText scptTextUI = null");
                return 0;
            }

            scptTextUI.color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TextDefault];
            scptTextUI.lineSpacing = CyvibexController.defaultFontLineSpacing * 0.85f;
            scptTextUI.alignment = TextAnchor.MiddleCenter;

            // The text is laid out in a box of the maximum size, and preferredWidth is read after
            // the text and font size are set.
            scptTextUI.TextContainerSize = new Vector2(maxWidth, maxHeight);

            scptTextUI.FontSize(40, 15);
            scptTextUI.text = sText;
            scptTextUI.rectTransform.localPosition = new Vector3(0, 0, 0);
            return scptTextUI.preferredWidth;
        }

        public override void SaveResult()
        {
            // Nothing is saved in preview or before loading finishes.
            if (PreviewMode || !_loaded) return;

            if (task == null)
            {
                Debug.LogWarning("no task init, can't save result!");
                return;
            }

            int count = 0;
            // The buffer is sized to all answers, and count tracks how much is filled. Disabled
            // buttons are left out, so ids 4 (selected), 7 (disabled) and 9 (unselected) give [4,
            // -9].
            int[] answerIds = new int[task.answers.Length];

            for (int i = 0; i < trAwButtons.childCount; i++)
            {
                AwButtonAnim anim = trAwButtons.GetChild(i).gameObject.GetComponent<AwButtonAnim>();
                if (!anim.IsEnabled)
                {
                    continue;
                }

                answerIds[count] = anim.isSelected ? anim.itemId : -anim.itemId;
                count++;
            }

            TaskChooseAnswersResult result = new TaskChooseAnswersResult(task.taskId);
            // With no enabled buttons, answerIds is left unset.
            if (count > 0)
            {
                int[] resultAnswers = new int[count];
                for (int i = 0; i < count; i++)
                {
                    resultAnswers[i] = answerIds[i];
                }
                result.answerIds = resultAnswers;
            }

            // The status is raised to Done only once, when all answers are correct, and the star
            // score is flagged for exit.
            if (currStatus < TaskResult.Status.Done && isCorrectAllAnswers)
            {
                bShowStarScoreOnExit = true;
                currStatus = TaskResult.Status.Done;
            }

            SaveCurrentResult(result);
        }

        public override void SetPause(bool value)
        {
            base.SetPause(value);

            // trAwButtons is null before SetAreas, so an earlier pause affects only the base state
            // and leaves enabled unchanged.
            if (trAwButtons != null)
            {
                foreach (AwButtonAnim anim in trAwButtons.GetComponentsInChildren<AwButtonAnim>())
                {
                    anim.freeze = value;
                }
                enabled = !value;
            }
        }

        public override void ShowHelper(bool isHint = false)
        {
            // The start animation is stopped before the helper runs.
            StopAnimOnStart();
            base.ShowHelper(isHint);
        }

        protected override void UpdateThis()
        {
            // Answers clicking
            if (answerButtonsScript != null)
            {
                // The return value of UpdateAnswers decides whether the helper animation may run.
                isCanAnimHelper = answerButtonsScript.UpdateAnswers(posMouse, posDrag);
            }
        }

        public int[] GetCorrectAnswIdxs()
        {
            return task.GetCorrectAnswerIds();
        }
        #region Extended public methods from TaskScript
        public void OnVoiceoverFinished()
        {
            // Starts the forward button's circle timer with 15, false and NoIcon.
            frwButtonTScript.SetCircleTimer(15, false, CyvibexController.ButtonTypes.NoIcon);
        }

        protected override bool AnimHelperT(int targetAnswerIdx)
        {
            // Delegates the helper animation for one answer index to the buttons' input script.
            return answerButtonsScript.AnimHelper(targetAnswerIdx);
        }

        #endregion
    }
}
