/*
 * A sorting task built on the choose-answers base: items are dragged to reorder a vertical list.
 * It counts as correct when the items, read top to bottom, carry itemIds 0, 1, 2 and so on. Items
 * start in a random order or in the saved order. Dropping onto another item swaps their home
 * positions. On release the dragged item settles, and CheckAllCorrect ranks all items by y. The
 * hand helper demonstrates the swap for the first misplaced slot. SaveResult stores the top-down
 * itemIds.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Cyvibex.Models.Results;
using Cyvibex.Models.Tasks;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using UnityEngine;

namespace Cyvibex.TaskScripts
{
    public class TaskSortScript : TaskChooseAnswersScript
    {
        GameObject[] sortedObjs;

        protected override void SetOnStart()
        {
            // Turns on drag handling in the base class.
            doDrag = true;
        }

        protected override GameObject GetAreaPrefabs()
        {
            var areaPref = new GameObject("ItemSize");
            // Each cell is 90% of the work area's width and 10% of its height; for an 800×1000
            // collider that gives 720×100.
            areaPref.AddComponent<RectTransform>().sizeDelta = new Vector2(oWorkArea.GetComponent<BoxCollider>().size.x * 0.9f, oWorkArea.GetComponent<BoxCollider>().size.y * 0.1f);
            return areaPref;
        }

        protected override void SetAreasGridProperty(out Vector2 areaPadding, out Vector2 areaSpacing, out Color areasColor)
        {
            // A zero itemsSpacing counts as unset and falls back to one padding on each axis.
            areaSpacing = itemsSpacing != Vector2.zero ? itemsSpacing : new Vector2(CyvibexController.padding, CyvibexController.padding);
            areaPadding = new Vector2(CyvibexController.padding, CyvibexController.padding);
            areasColor = new Color(1, 1, 1, 0.8f);
        }

        protected override void SetItemsToAreas(GameObject prefObj, Texture2D[] textures, Color[] areasColors, string[] texts, bool isBgTextures = false)
        {
            CreateItemObjs(answerObjects, textures, areasColors, texts, isBgTextures);
        }

        void CreateItemObjs(GameObject[] gridCellObjs, Texture2D[] textures, Color[] areasColors, string[] texts, bool isBgTextures)
        {
            if (textures == null)
            {
                return;
            }
            // Starts from a random permutation of answer indices. A saved order overwrites its
            // leading entries, which restores the previous arrangement.
            int[] randIds = TaskUtils.RandomInt(task.answers.Length);
            if (result != null && result.answerIds != null && result.answerIds.Length > 0)
            {
                for (int i = 0; i < result.answerIds.Length; i++)
                {
                    randIds[i] = result.answerIds[i];
                }
            }
            // Stays true only when every texture is null or at most 1 pixel in some dimension; its
            // negation is passed to CreateImageTextPlholder.
            bool isSmallTextures = true;
            for (int i = 0; i < textures.Length; i++)
            {
                if (textures[i] != null && textures[i].width > 1 && textures[i].height > 1)
                {
                    isSmallTextures = false;
                    break;
                }
            }
            // A font colour left at its default value falls back to white.
            itemFontColorDef = itemFontColorDef == default ? Color.white : itemFontColorDef;
            TaskUtils.CreateImageTextPlholder(gridCellObjs, textures, texts, areasColors, itemFontColorDef, CyvibexController.padding,
                randIds, isBgTextures, false, !isSmallTextures, false, TaskChooseAnswers.ItemType.Rect, false, false);
        }

        protected override void OnInterruptHelper()
        {
            // Sends an item that is still being dragged back to its home position and normal
            // scale, and clears the drag.
            if (dragObj != null)
            {
                ItemAnim dragItemAnimSt = dragObj.GetComponent<ItemAnim>();
                dragObj.transform.DOLocalMove(dragItemAnimSt.startPosition, 0.2f);
                dragObj.transform.DOScale(1f, 0.2f);
                dragObj = null;
            }
        }

        protected override void SelectButton(int idx, bool isLoad = false)
        {
            if (dragObj == null)
            {
                return;
            }
            // Enlarges the picked-up item to 1.05 to show that it is held.
            dragObj.transform.DOScale(1.05f, 0.2f);
            CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.buttonClickDown);
        }

        /// <summary>
        /// Swaps home slots: itemAnimSt slides to itemAnimSel's slot and takes it over, then the
        /// dragged object takes itemAnimSt's former slot at z -1. The dragged item stays under the
        /// pointer until release. dragAnim stays set through the two-step 0.9 squash.
        /// </summary>
        protected override void DragItemEffect(ItemAnim itemAnimSt, ItemAnim itemAnimSel)
        {
            dragAnim = true;
            var oldPos = itemAnimSt.startPosition;
            itemAnimSt.transform.DOLocalMove(itemAnimSel.startPosition, 0.2f).OnComplete(() =>
            {
                isItemAnimated = false;
            });

            itemAnimSt.startPosition = itemAnimSel.startPosition;
            itemAnimSt.transform.DOScale(0.9f, 0.1f).SetEase(Ease.InOutQuad).SetLoops(2, LoopType.Yoyo).OnComplete(
                   () => { dragAnim = false; });
            itemAnimSel = dragObj.GetComponent<ItemAnim>();
            oldPos.z = -1f;
            itemAnimSel.startPosition = oldPos;
            CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.dragSound);
        }

        protected override void ClickUpItemEffect(int selIdx, bool isClickOutsideButton = false)
        {
            if (dragObj == null)
            {
                return;
            }
            dragAnim = true;
            ItemAnim itemAnimSel = dragObj.GetComponent<ItemAnim>();
            // On release the dragged item moves to its home slot, which may be new after a swap.
            // Only after that does it play its sound and check the order, so the check sees final
            // positions.
            dragObj.transform.DOLocalMove(itemAnimSel.startPosition, 0.2f).OnComplete(() => {
                PlayImageSound(itemAnimSel);
                dragAnim = false;
                if (CheckAllCorrect(false))
                {
                    DoneEffect();
                }
            });
            dragObj.transform.DOScale(1f, 0.2f);
            CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.buttonClickUp);
        }

        /// <summary>
        /// Runs TaskUtils.DoFade on the tk2d sprite of each answer object.
        /// </summary>
        void DoneEffect()
        {
            // done
            for (int i = 0; i < answerObjects.Length; i++)
            {
                TaskUtils.DoFade(answerObjects[i].GetComponent<tk2dBaseSprite>(), 0f, 1f, 0f, null);
            }
        }

        /// <summary>
        /// Orders items from top to bottom by descending local y. The comparator never returns 0,
        /// so items at equal height keep no defined order.
        /// </summary>
        GameObject[] SortObjByYPos(GameObject [] objs)
        {
            var lst = new List<GameObject>();
            for (int i = 0; i < objs.Length; i++)
            {
                lst.Add(objs[i]);
            }
            lst.Sort((GameObject obj1, GameObject obj2) =>
            {
                return obj1.transform.localPosition.y < obj2.transform.localPosition.y ? 1: -1;
            });
            return lst.ToArray();
        }

        /// <summary>
        /// Items read top to bottom as [0, 2, 1] fail at index 1. The ranked list is kept in the
        /// field for SaveResult, and the observer is notified whether or not the order is correct.
        /// </summary>
        public override bool CheckAllCorrect(bool isLoad = false)
        {
            bool isAllCorrect = true;
            sortedObjs = SortObjByYPos(answerObjects);
            for (int i = 0; i < sortedObjs.Length; i++)
            {
                int cellIdx = sortedObjs[i].GetComponent<ItemAnim>().itemId;
                if (cellIdx != i)
                {
                    isAllCorrect = false;
                }
            }
            if (isAllCorrect)
            {
                SelectedAnswCount = 1;
            }
            NotifyOnNewAnswerGiven(isAllCorrect, isLoad);
            return isAllCorrect;
        }

        /// <summary>
        /// The target slot is targetAnswerIdx, or else the first slot whose item is out of place.
        /// The item that belongs there is searched for only below that slot. For [0, 2, 1], slot 1
        /// is wrong and item 1 sits at index 2, so the hand moves from index 2 to index 1. Returns
        /// false only when no slot is out of place.
        /// </summary>
        protected override bool AnimHelperT(int targetAnswerIdx)
        {
            int objUpIdx = -1;
            int objDownIdx = targetAnswerIdx;
            // This local copy shadows the field, so the cached order used by SaveResult is left
            // unchanged.
            var sortedObjs = SortObjByYPos(answerObjects);
            if (objDownIdx < 0)
            {
                for (int i = 0; i < sortedObjs.Length; i++)
                {
                    int itemId = sortedObjs[i].GetComponent<ItemAnim>().itemId;
                    if ( itemId != i)
                    {
                        objDownIdx = i;
                        break;
                    }
                }
            }
            if (objDownIdx == -1)
            {
                return false;
            }
            for (int i = objDownIdx + 1; i < sortedObjs.Length; i++)
            {
                int itemId = sortedObjs[i].GetComponent<ItemAnim>().itemId;
                if (itemId == objDownIdx)
                {
                    objUpIdx = i;
                    break;
                }
            }
            int objDragIdx = objDownIdx;
            if (objDragIdx > -1 && objUpIdx > -1)
            {
                var objDownPos = sortedObjs[objUpIdx].transform.position;
                var objDragPos = sortedObjs[objDownIdx].transform.position;
                var middlePos = objDownPos;
                // The middle point lies half a hand height below the item being moved.
                middlePos.y -= HandHelper.size.y / 2f;
                HandHelper.Instance.AnimHelper(objDownPos, objDragPos, middlePos, "move1(1.0);down(0.5);move2(1.0);upreal(0.5);move1(1.0);upfake(0.5);move3(0.2)", true);
            } else
            {
                // When the matching item is not found below the target slot, the helper animation
                // is stopped, but the method still returns true.
                HandHelper.AnimHelperStop(false);
            }
            return true;
        }

        public override void LoadResult()
        {
            base.LoadResult();
            // A task already marked Done gets its finished look right after the base restores the
            // items.
            if (currStatus == TaskResult.Status.Done)
            {
                DoneEffect();
            }
        }

        public override void SaveResult()
        {
            if (PreviewMode || !_loaded)
            {
                return;
            }
            if (task == null)
            {
                Debug.LogWarning("no current task init, can't save result!");
                return;
            }
            
            // Updates any stored result or starts a new one.
            var result = (TaskChooseAnswersResult)LessonResult.GetTaskResult(task);
            if (result == null)
            {
                result = new TaskChooseAnswersResult(task.taskId);
            }
            // Reuses the order cached by the last CheckAllCorrect; it is computed now only if no
            // check has run.
            if (sortedObjs == null)
            {
                sortedObjs = SortObjByYPos(answerObjects);
            }
            // The order is written only when the item count matches the answer count; the result
            // is saved either way.
            if (answerObjects != null && answerObjects.Length == task.answers.Length)
            {
                result.answerIds = new int[answerObjects.Length];
                for (int i = 0; i < answerObjects.Length; i++)
                {
                    result.answerIds[i] = sortedObjs[i].GetComponent<ItemAnim>().itemId;
                }
            }
            SaveCurrentResult(result);
        }
    }
}
