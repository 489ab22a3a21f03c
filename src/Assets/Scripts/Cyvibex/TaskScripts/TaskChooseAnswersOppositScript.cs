/*
 * Shows choose-answers items as two-sided cards that turn 180 degrees about Y when tapped. The
 * front label comes from texShortNames and the back label from each answer's second image text.
 * SetOnStart prepares the back labels, SetAreas finds the "bubble" area, and CreateAnswersButtons
 * builds the cards and tags each ItemAnim with its index and answer id. Releasing a tap turns the
 * card, plays the answer's voiceover or a random bell when it becomes selected, marks an answer as
 * given and refreshes the bubble. SaveResult stores the ids of the selected cards, and LoadResult
 * reselects cards by those ids.
 */
using UnityEngine;
using DG.Tweening;

using Cyvibex.TaskScripts.Common;
using Cyvibex.Models.Tasks;
using Cyvibex.Models.Results;
using Cyvibex.Utils;

namespace Cyvibex.TaskScripts
{
	public class TaskChooseAnswersOppositScript : TaskChooseAnswersScript 
	{
        /// <summary>
        /// Holds one back-side label per answer, filled in SetOnStart and read when the cards are
        /// built.
        /// </summary>
        private string[] textShortOpposit;
       
        protected override void SetOnStart()
        {
            // Any tailOrient other than empty or "left" sets the right orientation.
            if (!string.IsNullOrEmpty(task.tailOrient) && task.tailOrient != "left") { tailRightOrient = true; }
            textShortOpposit = new string[task.answers.Length];
            for (int i = 0; i < task.answers.Length; i++)
            {
               // The second imageTexts entry becomes the back label. Without one, a placeholder is
               // built from the index, so answer 2 gets "opposit2".
               if(task.answers[i].imageTexts != null && task.answers[i].imageTexts.Length > 1)
                  textShortOpposit[i] = task.answers[i].imageTexts[1];
               else
                  textShortOpposit[i] = "opposit" + i;
            }
        }

        protected override void SetAreas(Task.Area[] areasData, BoxCollider bkgCollider)
        {
            base.SetAreas(areasData, bkgCollider);

            for (int i = 0; i < areasData.Length; i++)
            {
                // The area named "bubble" supplies the speech bubble's size and object. If several
                // areas share that name, the last one wins.
                if (areasData[i].name == "bubble")
                {
                    bubbleAreaSize = new Vector2(areasData[i].rect.width, areasData[i].rect.height);
                    oBubbleUI = areasData[i].oArea;
                }
            }
        }

        /// <summary>
        /// Возвращает prefab для выбора ответа
        /// </summary>
        protected override GameObject GetAreaPrefabs()
        {
            // Returns the loaded prefab itself, not an instance, and CreateAnswersButtons uses it
            // as the template.
            return (GameObject)Resources.Load("Prefabs/Tasks/Common/prefOpposit");
        }

        protected override void CreateAnswersButtons(GameObject prefObj, GameObject parentArea, Texture2D[] textures, Texture2D[] texturesOpp)
        {
            // Lays the cards out in a columnCount × rowCount grid inside parentArea, with front
            // and back textures on each card.
            answerObjects = TaskUtils.CreateCircleSpriteInArea(
                          prefObj, prefSize, textures, texturesOpp, parentArea, columnCount, rowCount, new Vector2(20, 20), -65);

            for (int ia = 0; ia < answerObjects.Length; ia++)
            {
                Transform shortBubbleTr = answerObjects[ia].transform.Find("shortBubble");

                // An empty short name hides the bubble renderer and skips both labels.
                if (string.IsNullOrEmpty(texShortNames[ia]))
                {
                    shortBubbleTr.GetComponent<Renderer>().enabled = false;
                }
                else
                {
                    ISunText textBoxObj = UTextCreate.CreateUiTextGO(shortBubbleTr.gameObject);
                    textBoxObj.transf.localPosition = new Vector3(0, 6, -1f);
                    textBoxObj.color = CyvibexController.defaultBlackColor;
                    textBoxObj.FontSize(40, 15);
                    textBoxObj.TextContainerSize = textBoxObj.rectTransform.parent.GetComponent<BoxCollider>().size;
                    textBoxObj.text = texShortNames[ia];

                    // The back label sits at z 2, behind the card face, and is pre-rotated 180°.
                    ISunText textOppBoxObj = UTextCreate.CreateUiTextGO(shortBubbleTr.gameObject, "TextMeshO");
                    textOppBoxObj.transf.localPosition = new Vector3(0, 6, 2);
                    textOppBoxObj.transf.localRotation = Quaternion.Euler(0, 180, 0);//разворот текста в обратную сторону - для выворачивания при перевороте объекта на 180 градусов
                    textOppBoxObj.color = CyvibexController.defaultBlackColor;
                    textOppBoxObj.FontSize(40, 15);
                    textOppBoxObj.TextContainerSize = textBoxObj.rectTransform.parent.GetComponent<BoxCollider>().size;
                    textOppBoxObj.text = textShortOpposit[ia];
                }
                //назначение текста  itemAnim
                answerObjects[ia].GetComponentInChildren<ItemAnim>().text = answerTxts[ia];
                answerObjects[ia].GetComponentInChildren<ItemAnim>().itemId = ia;
                answerObjects[ia].GetComponentInChildren<ItemAnim>().idMark = task.answers[ia].id;
            }

            // Selection is applied on release, the same as the base flow expects for these cards.
            base.isSelectOnUpButton = true;
        }


        public override void SetPause(bool value)
        {
            base.SetPause(value);
            // Disabling the component stops Unity from calling its per-frame callbacks while
            // paused.
            this.enabled = !value;
        }

        #region click events
        protected override void ClickDownItemEffect(int idx, bool isSelect, bool isLoad = false)
		{
			ItemAnim itemAnimSel = answerObjects[idx].GetComponentInChildren<ItemAnim>();
			// On press, only the highlight follows isSelect. The card turns on press only when a
			// selected saved result is being restored.
			itemAnimSel.gameObject.GetComponentInChildren<CircleSprite> ().SelectEffect (isSelect);

            
            if (isLoad & isSelect)
            {
                // Toggles the facing. Euler(0,180,0) has a y component of 1 and Euler(0,0,0) has
                // 0, so a y of 0 means the card faces front and is sent to 180. The contour side
                // is flipped to match.
                int rotY = itemAnimSel.targetRotation.y == 0? 180 : 0;
                itemAnimSel.gameObject.GetComponentInChildren<CircleSprite>().SetCounturPos(itemAnimSel.targetRotation.y == 0 ? true : false);
                itemAnimSel.targetRotation = Quaternion.Euler(0f, rotY, 0f);
                itemAnimSel.animToRotation = true;
            }
        }

        protected override void ClickUpItemEffect(int idx, bool isClickOutsideButton = false)
		{
			ItemAnim itemAnimSel = answerObjects [idx].GetComponentInChildren<ItemAnim> ();
            
            itemAnimSel.gameObject.GetComponentInChildren<CircleSprite>().SelectEffect(itemAnimSel.isSelected);

            // A release outside the button neither turns the card nor plays a sound nor updates
            // the bubble.
            if (!isClickOutsideButton)
            {
                int rotY = itemAnimSel.targetRotation.y == 0 ? 180 : 0;
                itemAnimSel.gameObject.GetComponentInChildren<CircleSprite>().SetCounturPos(itemAnimSel.targetRotation.y == 0? true : false);
                itemAnimSel.targetRotation = Quaternion.Euler(0f, rotY, 0f);
                itemAnimSel.animToRotation = true;

                if (itemAnimSel.isSelected)
                {
                    // Voiceover plays only when the answer has a sound path. Otherwise a random
                    // bell clip is played.
                    if (idx > -1 && !string.IsNullOrEmpty(task.answers[idx].imageSoundPath))
                    {
                        playVoiceover4Answer(task.answers[idx].imageSoundPath);
                    }
                    else
                    {
                        CyvibexController.soundControl.PlayRandomAudio(CyvibexController.soundControl.bells, "bell_");
                    }
                }

                // Any release on a card counts as an answer given, whether it selected or
                // deselected the card.
                isAnswerGiven = true;

                // The bubble is refreshed only when a bubble area exists and answerText is
                // non-empty.
                if (oBubbleUI != null && !string.IsNullOrEmpty(answerText))
                {
                    oBubbleUI.GetComponentInChildren<BubbleUI_Script>().BubbleAllUpdate(sTitle, answerText, bubbleAreaSize);
                }
            }
        }

        //анимация руки, задержка 0.2 сек в начале и 1 секунда всего анимации
        protected override bool AnimHelperT(int targetAnswerIdx)
        {
            Vector3 touchPosCirc = answerObjects[targetAnswerIdx].transform.position;
            // The hand hint drops by half the height of item 0's contourSprite from the target
            // card's center.
            float dy = (answerObjects[0].transform.Find("contourSprite").GetComponent<tk2dSlicedSprite>().dimensions.y)/2f;
            Vector3 touchPos = touchPosCirc;
            touchPos.y -= dy;
            HandHelper.Instance.AnimHelper(touchPosCirc, touchPos, Vector3.zero, "pause(0.2);move1(1.0);clreal(0.9);move2(0.5)");
            return true;
        }
        #endregion //click events

        public override void SaveResult()
        {
            // Nothing is saved in preview mode or before the result has finished loading.
            if (PreviewMode || !_loaded)
                return;

            if (task == null)
            {
                Debug.LogWarning("no current task init, can't save result!");
                return;
            }
            if (answerObjects == null || answerObjects.Length == 0)
            {
                Debug.LogWarning("no set buttonsCirc, can't save result!");
                return;
            }
            
            // Selected idMarks are packed into the front of a full-length buffer, then copied into
            // an array of the exact count. For example, five cards with the second and fourth
            // selected give a two-element array of their ids.
            int [] aObjIds = new int[answerObjects.Length];
            int newidsCount = 0;
            for (int i = 0; i < answerObjects.Length; i++)
            {
                ItemAnim itemAnimSel = answerObjects[i].GetComponentInChildren<ItemAnim>();
            
                if (itemAnimSel.isSelected)
                {
                    aObjIds[newidsCount] = itemAnimSel.idMark;
                    newidsCount++;
                }                  
            }

            int[] ids = new int[newidsCount];
            for (int ia = 0; ia < newidsCount; ia++)
            {
                ids[ia] = aObjIds[ia]; 
            }

            Models.Results.TaskChooseAnswersResult res = new Models.Results.TaskChooseAnswersResult(task.taskId);
          
            // An empty selection is saved as null rather than as an empty array.
            if (ids.Length > 0)
                res.answerIds = ids;
            else
                res.answerIds = null;

            SaveCurrentResult(res); 
        }

        public override void LoadResult()
        {
			TaskChooseAnswersResult result = Models.Results.LessonResult.GetTaskResult(task) as TaskChooseAnswersResult;
			if (result != null) 
			{
				// The saved status is restored even when no answer ids were stored.
				currStatus = result.status;
			}

            if (result != null && result.answerIds != null && result.answerIds.Length > 0)
			{
                for (int i = 0; i < result.answerIds.Length; i++)
                {
                    // Each saved id reselects every card whose idMark matches it.
                    for (int j = 0; j < answerObjects.Length; j++)
                    {
                        if (answerObjects[j].GetComponent<ItemAnim>().idMark == result.answerIds[i])
                        {
                            SelectButton(j, true);
                        }
                    }
                }
                // The correctness check runs only when at least one id was restored.
                CheckAllCorrect(true);
            }
		}

    }
}
