using System.Collections;
using UnityEngine;
using Cyvibex.TaskScripts.Common;

namespace Cyvibex.Handlers
{
    /// <summary>
    /// A panel that slides between its hidden and its shown position (animated, or dragged by the user)
    /// and tells its state of show to whoever subscribed.
    /// </summary>
    public class DraggablePanel : DraggingHandler
    {
        protected Vector2 _size;

        /// <summary>The height of a panel at the bottom of the screen (above the navigation bar).</summary>
        public static float panelHeight
        {
            // Scales with the screen: a screen 1920 units high gives a panel 460.8 high.
            get { return ScreenHeight * 0.24f; }
        }

        public virtual Vector2 Size
        {
            get { return _size; }
            set { _size = value; }
        }

        public bool IsPanelShown
        {
            get { return State == StateOfShow.Shown; }
        }

        public bool IsPanelHidden
        {
            get { return State == StateOfShow.Hidden; }
        }

        public BoxCollider Collider3d
        {
            get { return GetComponent<BoxCollider>(); }
        }

        public BoxCollider2D Collider2d
        {
            get { return GetComponent<BoxCollider2D>(); }
        }

        public virtual void ShowPanel(float duration = 0.5f)
        {
            // Both checks are needed. A panel in state Shown but moved off shownPos (e.g. left
            // mid-drag) is animated back, starting from its current position rather than from
            // hiddenPos.
            if (State == StateOfShow.Shown && transform.localPosition == shownPos)
            {
                return;
            }
            AnimToShowPanel(duration, false);
        }

        public virtual void HidePanel(float duration = 0.5f)
        {
            // Skipped only when already Hidden and resting at hiddenPos; otherwise it slides back
            // from where it is.
            if (State == StateOfShow.Hidden && transform.localPosition == hiddenPos)
            {
                return;
            }
            AnimToHidePanel(duration);
        }

        /// <summary>Shows the panel and waits until it is shown.</summary>
        public IEnumerator ShowPanelIe(float duration = 0.5f)
        {
            ShowPanel(duration);
            // The this != null check is Unity's, so the loop ends if the panel is destroyed while
            // waiting. It also ends at once after an instant show, or when a hide interrupts the
            // show.
            while (this != null && State == StateOfShow.Showing)
            {
                yield return null;
            }
        }

        /// <summary>Hides the panel and waits until it is hidden.</summary>
        public IEnumerator HidePanelIe(float duration = 0.5f)
        {
            HidePanel(duration);
            while (this != null && State == StateOfShow.Hiding)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Puts the panel under parentTrf and gives it a sliced sprite of the button collection as its background.
        /// </summary>
        protected tk2dSlicedSprite CreateBaseTk2dObj(string spriteName, Vector2 size, Color color, Transform parentTrf, string name,
            bool isCollider3d = true, bool isCollider2d = false, tk2dBaseSprite.Anchor anchor = tk2dBaseSprite.Anchor.MiddleCenter, float border = 0f)
        {
            if (parentTrf != null)
            {
                transform.SetParent(parentTrf);
            }

            // An empty name falls back to the sprite name for the created object.
            GameObject go = TaskUtils.CreateSpriteFromCollection(string.IsNullOrEmpty(name) ? spriteName : name, transform, size,
                "ButtonIconCollection", spriteName, border, anchor, false, isCollider3d);
            go.transform.localPosition = Vector3.zero;
            tk2dSlicedSprite spr = go.GetComponent<tk2dSlicedSprite>();
            spr.anchor = anchor;
            spr.dimensions = size;
            spr.color = color;

            // center of the sprite from its anchor
            Vector2 center = Vector2.zero;
            // This relies on anchor names beginning with Upper or Lower and ending with Left or
            // Right; Middle and Center leave that axis at 0. For a 200x100 sprite anchored
            // UpperLeft the center is (100, -50).
            string anchorName = anchor.ToString();
            if (anchorName.StartsWith("Upper")) center.y = -size.y / 2f;
            else if (anchorName.StartsWith("Lower")) center.y = size.y / 2f;
            if (anchorName.EndsWith("Left")) center.x = size.x / 2f;
            else if (anchorName.EndsWith("Right")) center.x = -size.x / 2f;

            // The collider covers the whole sprite whatever the anchor, and is added only if the
            // sprite creation did not already give one.
            if (isCollider3d)
            {
                BoxCollider coll = go.GetComponent<BoxCollider>();
                if (coll == null)
                {
                    coll = go.AddComponent<BoxCollider>();
                }
                coll.size = new Vector3(size.x, size.y, 1f);
                coll.center = new Vector3(center.x, center.y, 0f);
            }
            if (isCollider2d)
            {
                BoxCollider2D coll2d = go.GetComponent<BoxCollider2D>();
                if (coll2d == null)
                {
                    coll2d = go.AddComponent<BoxCollider2D>();
                }
                coll2d.size = size;
                coll2d.offset = center;
            }
            return spr;
        }

        protected tk2dSlicedSprite CreateBaseObj(Vector2 size, Color color, Transform parentTrf)
        {
            // The size is recorded before the sprite is built; only a 3D collider is made.
            _size = size;
            return CreateBaseTk2dObj("128xPanel", size, color, parentTrf, "panelSpr", true, false, tk2dBaseSprite.Anchor.MiddleCenter, 0f);
        }
    }
}
