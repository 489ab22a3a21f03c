/*
 * Shows a choose-answers task whose image answers are drawn as circles, wide rectangles or
 * squares, depending on task.itemType. The base class asks for an item prefab, then grid padding,
 * spacing and color, then fills the areas, and each of these overrides branches on the same three
 * item types. Selection is applied when the button is released. On press and release the item
 * scales, its checkbox sprite or fill color toggles, and any TextPanel caption fades in. A
 * coroutine then fades and slides the caption away after a delay that grows with the text length,
 * and one shared handle lets a new press cancel a pending caption.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System.Collections;

using Cyvibex.TaskScripts.Common;
using Cyvibex.Models.Tasks;
using Cyvibex.Models.Results;

using Cyvibex.Utils;

namespace Cyvibex.TaskScripts
{
	public class TaskChooseAnswersImagesScript : TaskChooseAnswersScript 
	{
        /// <summary>
        /// Handle of the running caption-hide coroutine, or null when none is pending.
        /// ClickUpItemEffect starts one only while this is null, ClickDownItemEffect stops and
        /// clears it, and the move tween in ShowTextWithDelayIe sets it back to null when the move
        /// completes.
        /// </summary>
        private UnityEngine.Coroutine ShowTextWithDelayCo;

        protected override void SetOnStart()
        {
            // Tells the base class to apply selection on button release rather than on press.
            base.isSelectOnUpButton = true;
        }
        
        protected override GameObject GetAreaPrefabs()
        {
            GameObject areaPrefab = null;
            // Circle items use an instantiated Circle prefab. Rect and Square items use a bare
            // GameObject whose RectTransform size carries the item size, taken from the work
            // area's BoxCollider. Any other item type returns null.
            if (task.itemType == TaskChooseAnswers.ItemType.Circle)
                areaPrefab = (GameObject)Instantiate(Resources.Load("Prefabs/Tasks/Common/Circle"));
            else if (task.itemType == TaskChooseAnswers.ItemType.Rect)
            {
                areaPrefab = new GameObject ("ItemSize");
                // Rect items are 90% of the work area's width by 10% of its height, so a 1000×800
                // collider gives 900×80.
                areaPrefab.AddComponent<RectTransform>().sizeDelta = new Vector2(oWorkArea.GetComponent<BoxCollider>().size.x * 0.9f, oWorkArea.GetComponent<BoxCollider> ().size.y * 0.1f);
            }
            else if (task.itemType == TaskChooseAnswers.ItemType.Square)
                {
                    areaPrefab = new GameObject ("ItemSize");
                    // Square items take both sides from the height, 8% wide and 10% tall, so an
                    // 800-high collider gives 64×80.
                    areaPrefab.AddComponent<RectTransform>().sizeDelta = new Vector2(oWorkArea.GetComponent<BoxCollider> ().size.y * 0.08f, oWorkArea.GetComponent<BoxCollider> ().size.y * 0.1f);
                }

            return areaPrefab;
        }

        protected override void SetAreasGridProperty(out Vector2 areaPadding, out Vector2 areaSpacing, out Color areasColor)
        {
            areaPadding = new Vector2(0, 0);
            // Spacing comes from itemsSpacing or is zero for every type. Only padding and
            // background color depend on the item type below.
            areaSpacing = itemsSpacing != Vector2.zero ? itemsSpacing : new Vector2(0, 0);

            // If the item type matches none of the branches, the color stays all-zero and the
            // padding stays zero.
            areasColor = new Color();
            if (task.itemType == TaskChooseAnswers.ItemType.Circle)
            {
                areaPadding = itemsPadding != Vector2.zero ? itemsPadding : Vector2.zero;
                areasColor = new Color(1f, 1f, 1f, 0f);
            }
            else if (task.itemType == TaskChooseAnswers.ItemType.Rect)
                {
                   // A non-zero itemsPadding overrides the default. Otherwise the default scales
                   // from CyvibexController.padding, e.g. a padding of 10 gives 30×15 here and
                   // 15×15 for squares.
                   areaPadding = itemsPadding != Vector2.zero ? itemsPadding : new Vector2(CyvibexController.padding * 3f, CyvibexController.padding * 1.5f);
                   areasColor = new Color(1f, 1f, 1f, 0.5f);
                }
                else if (task.itemType == TaskChooseAnswers.ItemType.Square)
                    {
                        areaPadding = itemsPadding != Vector2.zero ? itemsPadding : new Vector2(CyvibexController.padding * 1.5f, CyvibexController.padding * 1.5f);
                        areasColor = new Color(1f, 1f, 1f, 0.5f);
                    }
        }

        protected override void SetItemsToAreas(GameObject prefObj, Texture2D[] textures, Color[] areasColors, string[] texts, bool isBgTextures = false)
        {
            // Color.clear in itemFontColorDef means the font color is unset, so the text falls
            // back to white.
            Color textColor = itemFontColorDef == Color.clear ? Color.white : itemFontColorDef;
            if (task.itemType == TaskChooseAnswers.ItemType.Circle)
            {
                // Circle items get circle sprites built over answerObjects, then their short
                // labels are added.
                GameObject [] sprts = TaskUtils.CreateCircleSprites(answerObjects, prefObj, textures, null, Vector3.zero);
                SetImageTexts (sprts, texts);
            }
            else if (task.itemType == TaskChooseAnswers.ItemType.Rect) 
            {
                     TaskUtils.CreateImageTextPlholder(answerObjects, textures, texts, areasColors, textColor
                                               , CyvibexController.padding, null, isBgTextures, false, true, true, task.itemType, task.sharedAnswersBackground, task.isFillShape);
            }
                 else if (task.itemType == TaskChooseAnswers.ItemType.Square)
                      {
                         // Square differs from the Rect call only in two flags after isBgTextures:
                         // the first follows !task.checkMarkDisable instead of false, and the
                         // second is false instead of true.
                         TaskUtils.CreateImageTextPlholder(answerObjects, textures, texts, areasColors, textColor
                                               , CyvibexController.padding, null, isBgTextures, !task.checkMarkDisable, false, true, task.itemType, task.sharedAnswersBackground, task.isFillShape);
                      }
        }

        //печать коротких обозначений на блоках, если они есть
        private void SetImageTexts(GameObject[] itemsObjs, string[] texts)
        {
            // texShortNames is indexed by item position, so it must hold at least as many entries
            // as itemsObjs.
            for (int ia = 0; ia < itemsObjs.Length; ia++)
            {
                // даже если надписей нет - создаем текст с пустой строкой
                if (texShortNames[ia] == null)
                    texShortNames[ia] = "";

                // Each item must have a "shortBubble" child. If it does not, Find returns null and
                // .gameObject throws.
                ISunText textBoxObj = UTextCreate.CreateUiTextGO(itemsObjs[ia].transform.Find ("shortBubble").gameObject, "TextMesh", true);
                textBoxObj.transf.localPosition = new Vector3(0, 6 + 0.6f, -1f);
                textBoxObj.color = CyvibexController.defaultBlackColor;
                textBoxObj.FontSize(40, 15);
                // The text box is sized to the bubble's BoxCollider so long labels wrap or shrink
                // inside it.
                textBoxObj.TextContainerSize = textBoxObj.rectTransform.parent.GetComponent<BoxCollider>().size;
               
                textBoxObj.text = texShortNames[ia];
            
                if(imageMode == 1)//если через параметр imageMode сказано вешать на блок с картинками специальную подложку с полупрозрачной закруглённой подложкой, делаем это
                    itemsObjs[ia].transform.Find("circlebg").GetComponent<tk2dSprite>().color = new Color32(0,0,0,125);
            }
        }


        //эффект при нажатии
        protected override void ClickDownItemEffect(int idx, bool isSelect, bool isLoad = false)
        {
            // Selected items grow to 110% of scaleDef. When restoring (isLoad), no caption is
            // shown, the scale stays at scaleDef and the checkbox is set directly instead.
            float scaleMultiplier = scaleDef * 1.1f;
            
            if (!isLoad)
            {
                TextPanel textPanel = answerObjects[idx].GetComponentInChildren<TextPanel>();
                if (textPanel != null)
                {
                    Vector2 itemSize = answerObjects[idx].GetComponent<BoxCollider>().size;

                    // A pending hide coroutine means another caption is still on screen. It is
                    // stopped, and every caption is faded out quickly, so only this item's caption
                    // appears.
                    if (ShowTextWithDelayCo != null)
                    {
                            StopCoroutine(ShowTextWithDelayCo);
                            ShowTextWithDelayCo = null;
                           
                            for (int ia=0; ia < answerObjects.Length; ia ++)
                            {
                              TextPanel _dtextPanel = answerObjects[ia].GetComponentInChildren<TextPanel>();
                              if (_dtextPanel != null)
                              {
                                // Running tweens are killed first so the pending move and fade do
                                // not fight the new fade.
                                _dtextPanel.transform.DOKill();
                                _dtextPanel.DoFadeKill();
                                _dtextPanel.DoFade(0f, 0.1f);
                              }
                            }
                    }
                    
                    // Places the caption just above the item, at half the item height plus half
                    // the panel height. For example, an item 200 tall with a panel 40 tall gives y
                    // = 120, at z −10 in front of the item.
                    textPanel.transform.localPosition = new Vector3(0, itemSize.y / 2f + textPanel.Size.y / 2, -10);
                    textPanel.DoFade(isSelect ? 1 : 0, 0.1f);
                } 
            }
            else
            {
                scaleMultiplier = scaleDef;

                Transform ckechbox = answerObjects[idx].transform.Find("Checkbox");
                if (ckechbox != null)
                {
                    // Filled squares show the check as a tint over the shape: checkMarkColor if
                    // set, otherwise white at 65% alpha. Other shapes swap between the checkbox-on
                    // and checkbox-off sprites.
                    if (task.itemType == TaskChooseAnswers.ItemType.Square && task.isFillShape)
                    {
                        Color colorCheckon = checkMarkColor != Color.clear ? checkMarkColor : new Color(1, 1, 1, 0.65f);
                        ckechbox.GetComponent<tk2dSlicedSprite>().color = isSelect ? colorCheckon : Color.clear;
                    }
                    else
                        ckechbox.GetComponent<tk2dSlicedSprite>().SetSprite(isSelect ? "checkbox-on" : "checkbox-off");
                }
            }

            if (isSelect)
            {
                // Squares are scaled down by a further 0.94, so with scaleDef 1 a selected square
                // reaches 1.1 × 0.94 = 1.034.
                float k = task.itemType == TaskChooseAnswers.ItemType.Square? 0.94f : 1f;
                answerObjects[idx].GetComponent<ItemAnim>().DoEffScale(scaleMultiplier * k, PERCENT_WIDTH_TO_MOVE_IN);  //эффект увеличения
            }
            else
                answerObjects[idx].GetComponent<ItemAnim>().DoEffScale(1f, PERCENT_WIDTH_TO_MOVE_IN);  //эффект уменьшения - возврат к исходному размеру

            // The highlight effect lives on a different child component per shape: CircleSprite
            // for circles, AreaHelper for rectangles and squares.
            if (task.itemType == TaskChooseAnswers.ItemType.Circle)
            {
                CircleSprite circleSprite = answerObjects[idx].GetComponentInChildren<CircleSprite>();
                if (circleSprite != null)
                {
                    circleSprite.SelectEffect(isSelect);
                }
            }
            else if (task.itemType == TaskChooseAnswers.ItemType.Rect || task.itemType == TaskChooseAnswers.ItemType.Square)
            {
                AreaHelper areaHelper = answerObjects[idx].GetComponentInChildren<AreaHelper>();
                if (areaHelper != null)
                {
                    areaHelper.SelectEffect(isSelect);
                }
            }
        }

        protected override void ClickUpItemEffect(int idx, bool isClickOutsideButton = false)
        {
            ItemAnim itemAnimSel = answerObjects[idx].GetComponent<ItemAnim>();
            Transform ckechbox = itemAnimSel.transform.Find("Checkbox");
            TextPanel textPanel = answerObjects[idx].GetComponentInChildren<TextPanel>();
            Dbg.LogDebug("ClickUpItemEffect idx = " + idx + " itemAnimSel.isSelected= " + itemAnimSel.isSelected, Color.magenta);
            // Branches on the item's isSelected flag as it stands at release.
            if (itemAnimSel.isSelected)
            {
                if (textPanel != null)
                {
                    Vector2 itemSize = answerObjects[idx].GetComponent<BoxCollider>().size;

                    // Only one hide coroutine runs at a time. While one is pending, this caption
                    // gets no hide timer of its own.
                    if (ShowTextWithDelayCo == null )
                    {    
                        ShowTextWithDelayCo = StartCoroutine(ShowTextWithDelayIe(textPanel, itemSize.y));
                    }
                }


                if (ckechbox != null)
                {
                    if (task.itemType == TaskChooseAnswers.ItemType.Square && task.isFillShape)
                    {
                        Color colorCheckon = checkMarkColor != Color.clear ? checkMarkColor : new Color(1, 1, 1, 0.65f);
                        ckechbox.GetComponent<tk2dSlicedSprite>().color = colorCheckon;
                    }
                    else
                        ckechbox.GetComponent<tk2dSlicedSprite>().SetSprite("checkbox-on");
                }
            }
            else
            {
                // A release outside the button leaves the checkbox as it was.
                if (!isClickOutsideButton && ckechbox != null)
                {
                    if (task.itemType == TaskChooseAnswers.ItemType.Square && task.isFillShape)
                        ckechbox.GetComponent<tk2dSlicedSprite>().color = new Color(1, 1, 1, 0f);
                    else
                        ckechbox.GetComponent<tk2dSlicedSprite>().SetSprite("checkbox-off");
                }

                if (textPanel != null)
                {
                    Vector2 itemSize = answerObjects[idx].GetComponent<BoxCollider>().size;
                    // The caption is placed above the item at z −3 and faded out.
                    textPanel.transform.localPosition = new Vector3(0, itemSize.y / 2f + textPanel.Size.y / 2, -3);
                    textPanel.DoFade(0f, 0.1f);
                }
            }
        
            // The base handling runs after the visual updates above.
            base.ClickUpItemEffect(idx, isClickOutsideButton);
        }
      
        IEnumerator ShowTextWithDelayIe(TextPanel textPanel, float posY)
        {
            Dbg.Log("StartCOroutine ShowTextWithDelayIe ", Color.yellow);
            // Waits 0.08 s per caption character, with a 0.5 s minimum. A 20-character text waits
            // 1.6 s and a 3-character one waits 0.5 s. The caption then fades over 0.9 s while
            // moving to posY over 1 s, and the handle is cleared only when the move finishes.
            float delay1 = Mathf.Max(textPanel.SunText.text.Length*0.08f, 0.5f); 
            yield return new WaitForSeconds(delay1);
            textPanel.DoFade(0f, 0.9f);
            textPanel.transform.DOLocalMoveY(posY, 1f).OnComplete( () => {  ShowTextWithDelayCo = null;});
     
        }
       
        //анимация руки, задержка 0.2 сек в начале и 1 секунда всего анимации
        protected override bool  AnimHelperT(int targetAnswerIdx)
		{
            Vector3 touchPosCirc = answerObjects[targetAnswerIdx].transform.position;
            // The hand hint moves from the target's center down by half the height of item 0's
            // collider, so every item is treated as having item 0's size.
            float dy = answerObjects[0].GetComponent<BoxCollider>().size.y / 2f;
            Vector3 touchPos = touchPosCirc;
            touchPos.y -= dy ;
            HandHelper.Instance.AnimHelper(touchPosCirc, touchPos, Vector3.zero, "pause(0.2);move1(1.0);clreal(0.5);move2(0.5)");
            return true;
        }

   
    }
}
