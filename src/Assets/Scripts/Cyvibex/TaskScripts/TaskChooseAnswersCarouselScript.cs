/*
 * Runs a choose-answers task whose answers sit on a carousel, either flat or 3D, built by
 * CarouselHelper. SetAreas finds the "bubble" and "work" areas and then builds the carousel, whose
 * ready callback stores the answer objects, restores any saved selection and calls SetTask.
 * Pressing a cloud shows its text in a bubble, and releasing it selects that cloud through
 * CarouselHelper, which reports back to OnSelectCloud. SaveResult stores the idMark of every
 * selected item, and AnimHelperT animates a hint hand toward the target answer.
 */
using System;
using Cyvibex.TaskScripts.Common;
using Cyvibex.IO;
using Cyvibex.Controllers;
using Cyvibex.Models.Results;
using Cyvibex.Models.TaskParts;
using Cyvibex.Models.Tasks;
using Cyvibex.Utils;
using UnityEngine;

namespace Cyvibex.TaskScripts
{
    public class TaskChooseAnswersCarouselScript : TaskChooseAnswersScript
    {
        /// <summary>
        /// The 3D answer bubble is 85% of the screen width and 10% of its height. It is sized only
        /// in 3D mode.
        /// </summary>
        private Vector2 answerBubbleAreaSize;
        private string bubbleTitle = "No bubbleText found";
        private GameObject clouds;
        private GameObject oAnswerBubbleUI;
        private CloudsByCircle cloudsByCircle;
        private Vector2 workAreaSize;
        private float _itemHeight;

        private CarouselHelper carouselHelper;
        /// <summary>
        /// A tailOrient value that is not empty and not "left" puts the bubble tail on the right. A
        /// task image loads asynchronously and is added at the lower centre when it arrives.
        /// </summary>
        protected override void SetOnStart()
        {
            bubbleTitle = sTitle;
            if (!string.IsNullOrEmpty(task.tailOrient) && task.tailOrient != "left")
            {
                tailRightOrient = true;
            }

            if (!string.IsNullOrEmpty(task.imagePath))
            {
                Storage.GetTexture(task.imagePath, (Texture2D texture) =>
                {
                    TaskUtils.CreateSpriteInScreen(gameObject, texture, TaskUtils.Anchor.LowerCenter, false);
                });
            }
        }
        
        /// <summary>
        /// Areas are matched by name. Names other than "bubble" and "work" are ignored.
        /// </summary>
        protected override void SetAreas(Task.Area[] areasData, BoxCollider bkgCollider)
        {
            for (int i = 0; i < areasData.Length; i++)
            {
                if (areasData[i].name == "bubble")
                {
                    Vector3 pos = areasData[i].oArea.transform.localPosition;
                    // A z of -250 lifts the bubble in front of the work area content.
                    pos.z = -250;
                    areasData[i].oArea.transform.localPosition = pos;
                    bubbleAreaSize = new Vector2(areasData[i].rect.width, areasData[i].rect.height);
                    oBubbleUI = areasData[i].oArea;
                    float bubbleWidth = 95f;
                    // task.tailLeft is a percentage of the bubble width, with 50 as the centre,
                    // and the bubble is taken as 95% of the screen width. For tailLeft 75 on a
                    // 1000-wide screen: (75-50) * (95*1000/100) / 100 = 25 * 950 / 100 = 237.5. A
                    // value of 0 or less gives 0.
                    float tailLeft = task.tailLeft > 0 ? (task.tailLeft - 50) * (bubbleWidth * CyvibexController.ScreenWidth / 100f) / 100f : 0;
                    oBubbleUI.GetComponentInChildren<BubbleUI_Script>().SetTail(tailRightOrient, task.tailTop, tailLeft, areasData[i].bgColor);
                }

                else if (areasData[i].name == "work")
                {
                    oWorkArea = areasData[i].oArea;
                    workAreaSize = (Vector2) oWorkArea.GetComponent<BoxCollider>().size;
                    if (task.isCarousel3d)
                    {
                        answerBubbleAreaSize = new Vector2(CyvibexController.ScreenWidth * 0.85f, CyvibexController.ScreenHeight*0.1f);
                        oAnswerBubbleUI = TaskUtils.CreateBubble("", answerBubbleAreaSize, "AnswerBubbleUI", oWorkArea.transform,
                        -10, false, 0, 0, new Vector4(CyvibexController.padding, CyvibexController.padding, CyvibexController.padding, CyvibexController.padding/3), "Textures/white_bubble",
                        areasData[i].itemsBgColor, areasData[i].fontColor, areasData[i].itemsFontEffectColor, false, TaskUtils.Anchor.UpperCenter);
                        Vector3 pos = oAnswerBubbleUI.transform.localPosition;
                        // The answer bubble is raised by half the work area height plus half its
                        // own height.
                        pos.y = workAreaSize.y/2 + answerBubbleAreaSize.y / 2;
                        pos.z = -250;
                        oAnswerBubbleUI.transform.localPosition = pos;

                        // c3dHeight is a percentage of the work area height, clamped to 0..100.
                        // For example, 40 with a work area height of 500 gives 200.
                        float itemHeight = Mathf.Clamp(task.c3dHeight, 0, 100) * workAreaSize.y / 100;

                        CreateClouds(true, itemHeight);
                    }
                    else
                    {
                        CreateClouds(false);
                    }
                }
            }
        }

        /// <summary>
        /// An itemHeight of -1 is passed through when the carousel is not 3D.
        /// </summary>
        private void CreateClouds(bool is3D, float itemHeight = -1)
        {
            carouselHelper = gameObject.AddComponent<CarouselHelper>();
            float posXPc = -200f;

            float posYPc = task.c3dposYPc;

            var answers = task.answers;

            // The callback order matters. LoadResult matches saved ids against answerObjects, so
            // answerObjects has to be set first, and SetTask runs only after the saved selection
            // is restored.
            cloudsByCircle = carouselHelper.CreateTaskCarousel(oWorkArea.transform, is3D, choiceSingle, posXPc, posYPc, itemHeight,
                50f, 160f, answers, null, null, (answObjs) =>
                {
                    answerObjects = answObjs;
                    
                    LoadResult();
                    SetTask();
                });
            // A null carousel ends the task with the helper's error message, and no events are
            // subscribed.
            if (cloudsByCircle == null)
            {
                Quit(carouselHelper.debugErrMsg);
                return;
            }
            cloudsByCircle.SubscribeOnOnCloudDownEvent(OnCloudDown);
            cloudsByCircle.SubscribeOnOnCloudUpEvent(OnCloudUp);

            carouselHelper.SubscribeOnClickUpItemEffectEvent(ClickUpItemEffect);
        }

        /// <summary>
        /// The value from UpdateAnswers, driven by the current mouse and drag positions, becomes
        /// isCanAnimHelper, which controls whether the hint hand may run.
        /// </summary>
        protected override void UpdateThis()
        {
            isCanAnimHelper = cloudsByCircle.UpdateAnswers(posMouse, posDrag);
            OnUpdateThis();
        }

        public override void SetPause(bool value)
        {
            base.SetPause(value);

            // Disabling the component also stops Unity's per-frame callbacks on this script while
            // the task is paused.
            enabled = !value;
        }

        /// <summary>
        /// In 3D the pressed cloud's text becomes the title of the answer bubble. In flat mode it
        /// appears under the task title in the main bubble, but only if it is not empty.
        /// </summary>
        public void OnCloudDown(string answText)
        {
            answerText = answText;
            showDonePanelDelayedForOldNav = true;
            NotifyOnNewAnswerGiven();

            if (task.isCarousel3d)
            {
                oAnswerBubbleUI.GetComponentInChildren<BubbleUI_Script>().BubbleAllUpdate(answerText, "", answerBubbleAreaSize, true);
            }
            else if (!string.IsNullOrEmpty(answerText) && oBubbleUI != null)
            {
                oBubbleUI.GetComponentInChildren<BubbleUI_Script>().BubbleAllUpdate(bubbleTitle, answerText, bubbleAreaSize, false);
            }
        }

        /// <summary>
        /// The release plays a random swipe sound and passes the index to CarouselHelper.
        /// CarouselHelper then calls OnSelectCloud.
        /// </summary>
        public void OnCloudUp(int selIdx)
        {
            soundControl.PlayRandomAudio(soundControl.swipes,"swipe_");
            carouselHelper.SelectCloud(choiceSingle, false, selIdx, OnSelectCloud);
        }


        /// <summary>
        /// isEffectOnLoadResult is true when the selection comes from restoring a saved result. In
        /// that case CheckAllCorrect(true) re-evaluates correctness.
        /// </summary>
        private void OnSelectCloud(string answerText, bool isAnswerGiven, bool isEffectOnLoadResult)
        {
            if (task.isCarousel3d)
            {
                oAnswerBubbleUI.GetComponentInChildren<BubbleUI_Script>().BubbleAllUpdate(answerText, String.Empty, answerBubbleAreaSize, true);
            }
            else if (oBubbleUI != null)
            {
                oBubbleUI.GetComponentInChildren<BubbleUI_Script>().BubbleAllUpdate(bubbleTitle, answerText, bubbleAreaSize, false);
            }

            this.isAnswerGiven = isAnswerGiven;
            
            if (isEffectOnLoadResult)
            {
                CheckAllCorrect(true);    
            }
        }
        
        public override void SaveResult()
        {
            if (PreviewMode || !_loaded) return;
            if (task == null) { Debug.LogWarning("no task init, can't save result!"); return; }
            // Selected idMarks are packed at the front of a full-length array in answer-object
            // order and then copied into an array of exact size. For example, if 5 objects have
            // items 1 and 3 selected with idMarks 7 and 9, the result is [7, 9].
            int[] allSelIdxs = new int[answerObjects.Length];
            int selCount = 0;

            for (int i = 0; i < answerObjects.Length; i++)
            {
                ItemAnim itemAnimScript = answerObjects[i].GetComponent<ItemAnim>();
                if (itemAnimScript.isSelected)
                {
                    allSelIdxs[selCount] = itemAnimScript.idMark;
                    selCount++;
                }
            }

            int[] selIdxs = new int[selCount];
            for (int i = 0; i < selCount; i++)
            {
                selIdxs[i] = allSelIdxs[i];
            }
            
            TaskChooseAnswersResult result;

            result = new TaskChooseAnswersResult(task.taskId);

            // If not all answers are correct, the status is downgraded to FullyViewed before
            // saving.
            if (!isCorrectAllAnswers)
            {
                 currStatus = TaskResult.Status.FullyViewed;
            }

            result.answerIds = selIdxs;
            SaveCurrentResult(result);
        }

        /// <summary>
        /// Each object whose idMark matches a saved id is marked selected, and foundId keeps the
        /// last matched object index. If no ids match, foundId stays 0 and cloud 0 is still
        /// selected. An empty or missing result changes nothing.
        /// </summary>
        public override void LoadResult()
        {
            result = (TaskChooseAnswersResult) LessonResult.GetTaskResult(task);
            int foundId = 0;
            if (result != null && result.answerIds != null && result.answerIds.Length != 0)
            {
                for (int i = 0; i < result.answerIds.Length; i++)
                {
                    for (int j = 0; j < answerObjects.Length; j++)
                    {
                        if (answerObjects[j].GetComponent<ItemAnim>().idMark == result.answerIds[i])
                        {
                            answerObjects[j].GetComponent<ItemAnim>().isSelected = true;
                            foundId = j;
                        }
                    }
                }
                carouselHelper.SelectCloud(choiceSingle, true, foundId, OnSelectCloud);
            }
        }

        public void OnVoiceoverFinished()
        {
            frwButtonTScript.SetCircleTimer(0, false, CyvibexController.ButtonTypes.NoIcon);
        }
        
        /// <summary>
        /// The front item is taken to be the answer object with the smallest world z. The scan
        /// starts from 9999 and defaults to index 0, so an item at z of 9999 or more is never
        /// chosen.
        /// </summary>
        protected override bool AnimHelperT(int targetAnswerIdx)
        {
            float maxZ = 9999f;
            int maxIdx = 0;
            for (int i = 0; i < answerObjects.Length; ++i)
            {
                var curZ = answerObjects[i].transform.position.z;
                if (maxZ > curZ)
                {
                    maxZ = curZ;
                    maxIdx = i;
                }
            }
            
            var currTurnIdx = maxIdx;

            int ansIdx = targetAnswerIdx;

            var dragYOS = HandHelper.size.y / 4;
            var mouseUpYOS = HandHelper.size.y / 2;

            // Multiple choice only moves the hand to the target item and clicks.
            if (task.choice == TaskChooseAnswers.Choice.Multiple)
            {
                var itemPos = answerObjects[ansIdx].transform.position;
                var mouseDownPos = itemPos;
                mouseDownPos.y -= mouseUpYOS;
                
                HandHelper.Instance.AnimHelper(itemPos, Vector3.zero, Vector3.zero,
                    $"move1(1.0);click(0.5);", true);
            }
            else
            {

                if (currTurnIdx != ansIdx)
                {
                    // The distances are circular. With 6 items, front 0 and target 5: leftDist =
                    // -5+6 = 1 and rightDist = 5, so the start steps left to index 5. With front 1
                    // and target 4 both distances are 3, and a tie steps right to index 2.
                    int leftDist = currTurnIdx - ansIdx;
                    if (leftDist < 0) leftDist += answerObjects.Length;
                    int rightDist = ansIdx - currTurnIdx;
                    if (rightDist < 0) rightDist += answerObjects.Length;

                    if (leftDist < rightDist)
                    {
                        currTurnIdx--;
                        if (currTurnIdx < 0) currTurnIdx += answerObjects.Length;
                    }
                    else
                    {
                        currTurnIdx++;
                        if (currTurnIdx >= answerObjects.Length) currTurnIdx -= answerObjects.Length;
                    }
                }
                else
                {
                    // When the target is already in front, the drag starts a full hand height
                    // above it instead of a quarter.
                    dragYOS *= 4;
                }

                
                var t1 = answerObjects[currTurnIdx].transform.position;
                t1.y += dragYOS;

                var t3 = answerObjects[maxIdx].transform.position;
                
                if (task.isCarousel3d)
                {
                    // In 3D the end point is raised by the padding and pushed sideways by three
                    // half-heights of the hand, away from the side where the drag starts.
                    t3.y += CyvibexController.padding;

                    t3.x += ((t3.x < t1.x ? -1 : 1)) * 3 * mouseUpYOS;
                }


                // t2 is one tenth of the way from t1 toward t3, giving a short first drag segment.
                // The script then moves through t1, t2 and t3 in order.
                var dX = (t1.x - t3.x) / 10;
                var dY = (t1.y - t3.y) / 10;
                var t2 = new Vector3(t1.x-dX, t1.y-dY, t1.z);
                
                HandHelper.Instance.AnimHelper(t1, t3, t2,
                    $"move1(1.0);down(0.5);move2(1.0);upreal(0.5);move3(1.0);upfake(0.5);");
            }

            
            return true;
        }
    }
}
