/*
 * Text buttons built in code. Each has a 2D box collider, an optional translucent back sprite and
 * a text child, and Unity's mouse events on the collider drive it. A press colours the text and
 * reports the button's name, any release restores the colour, and a release over the same button
 * calls onClick. Every live button is listed in btnsList from creation until it is destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Friends2d
{
    /// <summary>
    /// A text button of the mini game's menus: lights up while pressed, calls back on a click.
    /// </summary>
    public class BtnHelper : MonoBehaviour
    {
        public static List<BtnHelper> btnsList = new List<BtnHelper>();

        /// <summary>
        /// These colours are shared by all buttons; ResetColor and a press read them each time.
        /// </summary>
        public static Color normalColor = new Color(0.1f, 0.45f, 0.95f, 1f);
        public static Color overColor = new Color(1f, 0.8f, 0.1f, 1f);

        static readonly Vector2 btnSize = new Vector2(8f, 2.5f);

        ISunText btnText;
        SpriteRenderer backSpr;
        Action<string> onOver;
        Action onClick;

        public static BtnHelper CreateBtn(Transform parentTrf, string name, Vector3 lpos, bool withBackground)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parentTrf);
            go.transform.localPosition = lpos;
            go.AddComponent<BoxCollider2D>().size = btnSize;

            BtnHelper btn = go.AddComponent<BtnHelper>();
            if (withBackground)
            {
                Texture2D tex = new Texture2D(4, 4);
                btn.backSpr = go.AddComponent<SpriteRenderer>();
                // At 4 / 2.5 = 1.6 pixels per unit the 4-pixel texture spans 2.5 × 2.5 units, as
                // tall as the collider but narrower than its 8.
                btn.backSpr.sprite = Sprite.Create(tex, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 4f / btnSize.y);
                btn.backSpr.color = new Color(1f, 1f, 1f, 0.3f);
            }
            btn.btnText = UTextCreate.CreateUiTextGO(go, "Text", true);
            // The font size fits between 0.75 and 1.5 (0.3 and 0.6 of the 2.5 height).
            btn.btnText.Init(btnSize, btnSize.y * 0.3f, btnSize.y * 0.6f, normalColor, "", TextAnchor.MiddleCenter);
            // A z of -0.1 keeps the text in front of the back sprite.
            btn.btnText.transf.localPosition = new Vector3(0f, 0f, -0.1f);
            btnsList.Add(btn);
            return btn;
        }

        public string Text
        {
            get { return btnText.text; }
            set { btnText.text = value; }
        }

        /// <summary>onOver(name of the button) when it is pressed, onClick when it is clicked</summary>
        public void SubscriberOnMouse(Action<string> onOver, Action onClick)
        {
            // Each call replaces the previous pair.
            this.onOver = onOver;
            this.onClick = onClick;
        }

        public void ResetColor()
        {
            if (btnText != null)
            {
                btnText.color = normalColor;
            }
        }

        void OnMouseDown()
        {
            btnText.color = overColor;
            if (onOver != null)
            {
                onOver(name);
            }
        }

        /// <summary>
        /// Unity calls this only when the release happens over the same collider as the press.
        /// </summary>
        void OnMouseUpAsButton()
        {
            if (onClick != null)
            {
                onClick();
            }
        }

        /// <summary>
        /// This runs on any release, also one off the button, so the pressed colour never stays.
        /// </summary>
        void OnMouseUp()
        {
            ResetColor();
        }

        void OnDestroy()
        {
            btnsList.Remove(this);
        }
    }
}
