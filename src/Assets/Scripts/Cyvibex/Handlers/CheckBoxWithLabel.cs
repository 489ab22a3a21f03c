/*
 * Builds a rounded, semi-transparent row holding a checkbox icon and a text label. Clicking
 * anywhere on the row flips its state. AddSomeCheckBox ties the row to a named Settings flag: it
 * stacks the row below a running position, restores the saved state, and writes each change back
 * to Settings. Only one toggle callback is kept at a time, so each new subscription replaces the
 * previous one.
 */
using System;
using UnityEngine;
using Cyvibex.Common;
using Cyvibex.Utils;

namespace Cyvibex.Handlers
{
    public class CheckBoxWithLabel : MonoBehaviour
    {
        private Transform _tr;
        private Transform checkboxTrf;
        private tk2dSlicedSprite checkBoxSprite;
        private bool isChecked = false;
        private Vector2 _size;
        private ButtonS checkBoxButtonScrt;
        private float spriteScale;
        private Action<bool> action1;
        private Action<bool, string> action2;
        private string action2Flag;

        /// <summary>
        /// lpos is passed by ref so that repeated calls stack rows downward, each below the last.
        /// </summary>
        public static CheckBoxWithLabel AddSomeCheckBox(string flag, GameObject actionsObj, 
            ref Vector3 lpos, Action<bool> action = null, 
            Vector2 cbSize = default(Vector2), Color bgColor = default(Color), string labelText = null)
        {
            // A default Vector2 means no size was given. It falls back to three quarters of the
            // screen width and four paddings of height.
            cbSize = cbSize == default(Vector2) ? new Vector2(CyvibexController.ScreenWidth * 0.75f, CyvibexController.padding * 4) : cbSize;
            CheckBoxWithLabel scb = CheckBoxWithLabel.CreateObj(flag + "CheckBox",
                                actionsObj.transform,
                                cbSize,
                                labelText == null ? flag : labelText,
                                bgColor);
            // Shifts down by the gap plus half the row height, because the sprite is
            // centre-anchored.
            lpos.y -= CyvibexController.padding * 3 + cbSize.y / 2;
            scb.Transf.localPosition = lpos;

            scb.SubscribeToToggleCheck(OnToggleSomeCheckBox, flag);
            if (action != null)
            {
                // This subscription replaces the one above, so the lambda must call
                // OnToggleSomeCheckBox itself to keep the Settings write.
                scb.SubscribeToToggleCheck((bool isCheck, string f) => { OnToggleSomeCheckBox(isCheck, f); action(isCheck); }, flag);
            }
            if (Settings.HasFlag(flag))
            {
                // Check fires the subscribed callback. This rewrites the already-set flag and can
                // reapply the colour theme.
                scb.Check();
            }
            return scb;
        }

        private static void OnToggleSomeCheckBox(bool isCheck, string flag)
        {
            Settings.SetFlag(flag, isCheck);
            if (flag == Settings.NaviDarkTheme)
            {
                ColorUtils.UpdateColorTheme();
            }
        }

        public static CheckBoxWithLabel CreateObj(string name, Transform parentTrf, Vector2 size, string labelText, Color bgColor = default(Color))
        {
            GameObject go = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Tasks/Common/prefArea1"), parentTrf, true);
            go.name = name;
            CheckBoxWithLabel gm = go.AddComponent<CheckBoxWithLabel>();
            gm.CreatePrefab(size, labelText, bgColor);
            return gm;
        }

        /// <summary>
        /// Runs before any subscription exists, so the closing Uncheck fires no callback.
        /// </summary>
        void CreatePrefab(Vector2 size, string labelText, Color bgColor)
        {
            _tr = transform;
            tk2dSlicedSprite sSprite = GetComponent<tk2dSlicedSprite>();
            // Borders of 0.5 keep each half of the circle texture intact, giving the stretched row
            // rounded ends.
            sSprite.SetSprite("128x128_circle");
            sSprite.borderRight = 0.5f;
            sSprite.borderTop = 0.5f;
            sSprite.borderLeft = 0.5f;
            sSprite.borderBottom = 0.5f;
            sSprite.Build();
            sSprite.color = bgColor == default(Color) ? new Color(0, 0, 0, 0.3f) : bgColor;
            sSprite.anchor = tk2dBaseSprite.Anchor.MiddleCenter;
            // The sprite is built in 128-unit texture space and then scaled down. For example, a
            // size of (600, 40) gives a scale of 0.3125 and dimensions of (1920, 128), which
            // render at 600 by 40.
            spriteScale = size.y / 128;
            sSprite.dimensions = size / spriteScale;

            sSprite.scale *= spriteScale;
            _size = size;
            GameObject checkBoxGO = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Tasks/Common/itemButton"), _tr);
            checkboxTrf = checkBoxGO.transform;
            // The icon's own collider and button are removed, and a button is added to the root
            // instead, so the whole row takes the click.
            checkBoxGO.GetComponent<BoxCollider>().enabled = false;
            GameObject.Destroy(checkBoxGO.GetComponent<ButtonS>());
            checkBoxButtonScrt = gameObject.AddComponent<ButtonS>();
            checkBoxButtonScrt.SubscribeOnButtonClick((int idx) =>
            {
                ToggleCheck();
            });

            checkBoxSprite = checkBoxGO.GetComponent<tk2dSlicedSprite>();
            // Only rows taller than the default height of four paddings use the smaller 0.7 ratio.
            float ratio = _size.y > CyvibexController.padding * 4 ? 0.7f : 0.9f;
            checkBoxSprite.dimensions = new Vector2(size.y * ratio, size.y * ratio);
            Vector2 checkBoxSize = checkBoxSprite.dimensions;
            checkBoxSprite.anchor = tk2dBaseSprite.Anchor.MiddleLeft;
            // z = -1 draws the icon in front of the background.
            checkboxTrf.localPosition = new Vector3(-_size.x / 2 + CyvibexController.padding, 0, -1);

            var text = UTextCreate.CreateUiTextGO(_tr.gameObject, "Label", true);
            text.Pivot = new Vector2(0f, 0.5f);
            text.alignment = TextAnchor.MiddleLeft;
            // Size reads _size, so _size must be assigned before this line runs.
            float tWidth = Size.x - (CyvibexController.padding * 2) - checkBoxSize.x;
            text.TextContainerSize = new Vector2(tWidth, _size.y * 0.9f);
            text.rectTransform.localPosition = new Vector3(-_size.x / 2 + CyvibexController.padding * 1.5f + checkBoxSize.x, 0, -1);
            text.FontSize(30f, 15f);
            text.color = Color.white;
            text.text = labelText;
            Uncheck();
        }

        public Transform Transf { get { return _tr; } }
        public Vector2 Size { get { return _size; } }

        public void SubscribeToToggleCheck(Action<bool, string> action, string flag)
        {
            action1 = null;
            action2 = action;
            action2Flag = flag;
        }

        public void SubscribeToToggleCheck(Action<bool> action)
        {
            action1 = action;
            action2 = null;
        }

        /// <summary>
        /// Callbacks fire even when the box is already checked.
        /// </summary>
        public void Check()
        {
            isChecked = true;
            checkBoxSprite.SetSprite("checkbox-on");
            if (action1 != null)
            {
                action1(true);
            }
            if (action2 != null)
            {
                action2(true, action2Flag);
            }
        }

        public void Uncheck()
        {
            isChecked = false;
            checkBoxSprite.SetSprite("checkbox-off");
            if (action1 != null)
            {
                action1(false);
            }
            if (action2 != null)
            {
                action2(false, action2Flag);
            }
        }

        public void ToggleCheck()
        {
            if (isChecked)
            {
                Uncheck();
            }
            else
            {
                Check();
            }
        }

        public bool IsCkecked { get { return isChecked; } }
    }
}
