/*
 * Specializes a choose-answers task: it builds the text prefab and grid settings for answer areas,
 * lays out answer placeholders, and gives press and release feedback by scaling items, playing
 * click sounds and recoloring each item's plate sprite and text. When a scroller exists, the task
 * opens with a short scroll bounce before the base start animation, and the hint scrolls the
 * target answer into the work area before the helper hand moves over it. The base class calls
 * these overrides; SetColorTextPlate is shared by the release path and by the press path when it
 * is loading.
 */
using DG.Tweening;
using Cyvibex.Models.Tasks;
using Cyvibex.Utils;
using System;
using UnityEngine;
using System.Collections.Generic;
using Cyvibex.TaskScripts.Common;

namespace Cyvibex.TaskScripts
{
    public class TaskChooseAnswersDefaultScript : TaskChooseAnswersScript
    {
        /// <summary>
        /// Each SetItemsToAreas call appends the incoming area colors, so repeated calls add them
        /// again.
        /// </summary>
        List<Color> itemColorDef = new List<Color>();

        protected override GameObject GetAreaPrefabs()
        {
            var txtObj = UTextCreate.CreateUiTextGO(gameObject, "oTextUI");
            // The text object is sized 200 by 100 and gets a white shadow with a zero offset.
            txtObj.TextContainerSize = new Vector2(200, 100);
            txtObj.FontSize(42f, 15f);
            txtObj.SetShadow(Color.white, default(Vector2));
            return txtObj.gameObj;
        }

        protected override void SetAreasGridProperty(out Vector2 areaPadding, out Vector2 areaSpacing, out Color areasColor)
        {
            // A zero vector counts as unset and falls back to 5 by 5, so zero padding or spacing
            // cannot be requested here.
            areaPadding = itemsPadding != Vector2.zero ? itemsPadding : new Vector2(5f, 5f);
            areaSpacing = itemsSpacing != Vector2.zero ? itemsSpacing : new Vector2(5f, 5f);
            areasColor = new Color(1f, 1f, 1f, 0.8f);
        }

        protected override void SetItemsToAreas(GameObject prefObj, Texture2D[] textures, Color[] areasColors, string[] texts, bool isBgTextures = false)
        {
            for (int i = 0; areasColors != null && i < areasColors.Length; i++)
            {
                if (areasColors != null)
                {
                    this.itemColorDef.Add(areasColors[i]);
                }
            }
            // Selection is applied on button release, and this flag is set before any placeholders
            // are built.
            this.isSelectOnUpButton = true;
            // Scrollable items get no placeholders from this method.
            if (!isItemsScrollable)
            {
                TaskUtils.CreateImageTextPlholder(answerObjects, textures, texts, areasColors, Color.white, CyvibexController.padding, null,
                                   isBgTextures, itemType: TaskChooseAnswers.ItemType.Rect, isResizeParent: false);
            }
        }

        /// <summary>
        /// Builds one text per area. Extra areas get empty text, and texts beyond the area count
        /// are ignored. Each container is the area's collider size minus padding on both axes, for
        /// example 200x100 with padding 10 gives 190x90.
        /// </summary>
        GameObject[] CreateTextObjs(GameObject prefTextObj, GameObject[] areasParent, string[] texts)
        {
            var textsGO = new GameObject[areasParent.Length];
            for (int i = 0; i < areasParent.Length; i++)
            {
                textsGO[i] = Instantiate(prefTextObj);
                textsGO[i].transform.SetParent(areasParent[i].transform);
                Vector2 size = areasParent[i].GetComponent<BoxCollider>().size;
                size.x -= CyvibexController.padding;
                size.y -= CyvibexController.padding;
                var textMesh = textsGO[i].GetComponent<ISunText>();
                textMesh.TextContainerSize = size;
                textMesh.FontSize(42f, 15f);
                // A local z of -1 places the text in front of its area.
                textMesh.transf.localPosition = new Vector3(0f, 0f, -1f);
                if (i < texts.Length)
                {
                    textMesh.text = texts[i];
                }
            }
            return textsGO;
        }

        protected override void ClickDownItemEffect(int idx, bool isSelect, bool isLoad = false)
        {
            // When selected, square items scale to 0.94 of scaleDef, for example 1.1 gives 1.034.
            // Other item types use scaleDef itself, and deselecting returns the item to 1.
            var delta = ((task.itemType == TaskChooseAnswers.ItemType.Square) ? 0.94f : 1);
            answerObjects[idx].GetComponent<ItemAnim>().DoEffScale(isSelect ? scaleDef * delta : 1f, PERCENT_WIDTH_TO_MOVE_IN);
            CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.buttonClickDown);
            // The plate is recolored on press only while loading; otherwise ClickUpItemEffect
            // recolors it.
            if (isLoad) SetColorTextPlate(idx, isSelect);
        }
        void SetColorTextPlate(int idx, bool isSelect)
        {
            var textureName = "texture_stroke1";
            Color color;
            Color fromColor;
            // Three cases: with two or more colors, index 1 is the selected color and index 0 the
            // normal one. With one color, the selected color is derived from it. With no colors,
            // the stroke texture is swapped and the plate is tinted white.
            if (idx < itemsColors.Length && itemsColors[idx].colors != null)
            {
                if (itemsColors[idx].colors.Length > 1)
                {
                    color = isSelect ? itemsColors[idx].colors[1] : itemsColors[idx].colors[0];
                }
                else
                {
                    float h, s, v;
                    Color.RGBToHSV(itemsColors[idx].colors[0], out h, out s, out v);
                    // Worked example: HSV (0.98, 0.5, 0.6) becomes v 0.92 and h 1.03, and h wraps
                    // to 0.03. Saturation is raised by 0.01 only when v ends above 0.98.
                    v = Mathf.Clamp01(v + 0.32f);
                    h += 0.05f;
                    h = h > 1f ? h - 1f : h;
                    if (v > 0.98f)
                    {
                        s = Mathf.Clamp01(s + 0.01f);
                    }
                    color = isSelect ? Color.HSVToRGB(h, s, v) : itemsColors[idx].colors[0];
                }
            }
            else
            {
                textureName = isSelect ? "texture_ylw_stroke1" : "texture_stroke1";
                // An unselected plate has alpha 200 of 255, about 0.78.
                color = isSelect ? new Color32(255, 255, 255, 255) : new Color32(255, 255, 255, 200);
            }
            if (isSelect)
            {
                // The default color (all zero) counts as unset, so a fully transparent black
                // cannot be chosen as the font color.
                fromColor = (selectedItemFontColor == default) ? new Color(0.9f, 0.9f, 0.9f) : selectedItemFontColor;
            }
            else
            {
                // The unselected fallback uses PERCENT_WIDTH_TO_MOVE_IN for all three gray
                // components.
                fromColor = (itemFontColorDef == default) ? new Color(PERCENT_WIDTH_TO_MOVE_IN, PERCENT_WIDTH_TO_MOVE_IN, PERCENT_WIDTH_TO_MOVE_IN) : itemFontColorDef;
            }
            var sprite = answerObjects[idx].GetComponent<tk2dBaseSprite>();
            // Without a tk2dBaseSprite, neither the plate nor the text colors change.
            if (sprite != null)
            {
                sprite.color = color;
                // The sprite is switched only if the collection contains the name; otherwise the
                // current sprite keeps the new tint.
                if (sprite.Collection.GetSpriteIdByName(textureName) > -1)
                    sprite.SetSprite(textureName);
                var txtTemp = answerObjects[idx].GetComponentInChildren<ISunText>();
                if (txtTemp != null)
                {
                    txtTemp.color = fromColor;
                }
                var bubbleTemp = answerObjects[idx].GetComponentInChildren<BubbleUI_Script>();
                if (bubbleTemp != null) bubbleTemp.TextColor = fromColor;
            }
        }

        protected override void ClickUpItemEffect(int idx, bool isClickOutsideButton = false)
        {
            // The item's ItemAnim selection state, read before the base call, decides which colors
            // apply.
            if (answerObjects[idx].GetComponent<ItemAnim>().isSelected) SetColorTextPlate(idx, true);
            else SetColorTextPlate(idx, false);
            base.ClickUpItemEffect(idx, isClickOutsideButton);
            CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.buttonClickUp);
        }


        protected override void RunAnimOnStart()
        {
            // The bounce runs only with a scroller and an Opened status; otherwise the base
            // animation starts at once.
            if (scroller != null && currStatus == Models.Results.TaskResult.Status.Opened)
            {
                ScrollAnimOnStart(() => base.RunAnimOnStart());
            }
            else
            {
                base.RunAnimOnStart();
            }
        }

        protected void ScrollAnimOnStart(Action callback)
        {
            if (scroller != null)
            {
                Vector3 sclPos = scroller.Position;
                // The scroller moves up by a tenth of the screen height, then back to its start
                // minus padding, each move taking 0.2 s. The callback runs after the second move,
                // and only if a scroller exists.
                var height = CyvibexController.ScreenHeight / 10f;
                scroller.AnimToPos(new Vector3(sclPos.x, sclPos.y + height, sclPos.z), 0.2f, false, Ease.Linear, () =>
                {
                    scroller.AnimToPos(new Vector3(sclPos.x, sclPos.y - CyvibexController.padding, sclPos.z), 0.2f, true, Ease.Linear, () =>
                    {
                        callback?.Invoke();
                    });
                });
            }
        }

        protected override bool AnimHelperT(int targetAnswerIdx)
        {
            var answIdx = targetAnswerIdx;
            if (scroller != null)//scroll
            {
                float moveUp = 0f;
                var workAreaH = oWorkArea.GetComponent<BoxCollider>().size.y;
                float workAreaTop = oWorkArea.transform.position.y + workAreaH / 2f;
                float workAreaBottom = oWorkArea.transform.position.y - workAreaH / 2f;
                var answPointY = answerObjects[answIdx].transform.position.y;
                var answH = answerObjects[answIdx].GetComponent<BoxCollider>().size.y;
                float anwerAreaTop = answPointY + answH / 2f;
                float anwerAreaBottom = answPointY - answH / 2f;
                // Example: a work area centered at 0 with height 10 spans -5 to 5. An answer at 6
                // with height 2 has its top at 7, so moveUp is 2 and the scroller target y drops
                // by 2. Overshooting the bottom gives a negative moveUp, which raises the target
                // instead.
                if (anwerAreaTop > workAreaTop) moveUp = anwerAreaTop - workAreaTop;
                else if (anwerAreaBottom < workAreaBottom) moveUp = - workAreaBottom + anwerAreaBottom;
                Vector3 sclPos = scroller.Position;
                scroller.AnimToPos(new Vector3(sclPos.x, sclPos.y - moveUp, sclPos.z), 0.2f, true, Ease.OutQuad,
                                             () => AnimHelperNew(answIdx));
                // Returns true at once, and the hand hint starts only after the scroll finishes.
                return true;
            }
            return AnimHelperNew(answIdx);
        }
        bool AnimHelperNew(int answIdx)
        {
            var startPos = answerObjects[answIdx].transform.position;
            // The downward offset is half the first answer's collider height, whichever answer is
            // the target.
            var dy = answerObjects[0].GetComponent<BoxCollider>().size.y / 2f;
            var endPos = startPos;
            endPos.y -= dy;
            HandHelper.Instance.AnimHelper(startPos, endPos, Vector3.zero, "pause(0.2);move1(1.0);clreal(0.9);move2(0.5)");
            return true;
        }


    }
}
