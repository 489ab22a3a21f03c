using UnityEngine;
using Cyvibex.TaskScripts.Common;

namespace Cyvibex.Handlers
{
    /// <summary>
    /// A panel that slides in from the right edge of the screen: a round tab ("Circle") stays on the screen while
    /// the panel is hidden, the strip behind it holds the panel's content.
    /// </summary>
    public class PanelBase : DraggablePanel
    {
        protected tk2dSlicedSprite circleSpr;
        protected tk2dSlicedSprite stripSpr;

        /// <summary>
        /// The collider spans the full screen width and is centred at half that width, so it
        /// reaches rightwards from the object's origin; z = 1 places it behind the sprites.
        /// </summary>
        public static GameObject CreateGO(string name, Transform parentTrf, float height)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parentTrf);
            go.transform.localPosition = Vector3.zero;
            BoxCollider coll = go.AddComponent<BoxCollider>();
            coll.size = new Vector3(ScreenWidth, height, 1f);
            coll.center = new Vector3(ScreenWidth / 2f, 0f, 1f);
            return go;
        }

        /// <summary>The panel's origin is its left edge: the tab from there, the strip behind the rest.</summary>
        protected void CreatePrefab(float panelHeight)
        {
            // The panel is always one screen wide; only its height comes from the caller.
            _size = new Vector2(ScreenWidth, panelHeight);

            GameObject circle = TaskUtils.CreateSpriteFromCollection("Circle", transform, new Vector2(panelHeight, panelHeight),
                "ButtonIconCollection", "circleR40", 0.5f, tk2dBaseSprite.Anchor.MiddleCenter, false, false);
            circleSpr = circle.GetComponent<tk2dSlicedSprite>();
            circleSpr.anchor = tk2dBaseSprite.Anchor.MiddleCenter;
            circleSpr.dimensions = new Vector2(panelHeight, panelHeight);
            circleSpr.color = Color.white;
            // Centring the circle at half its size puts its left edge on the origin; z = -0.5
            // keeps it in front of the strip.
            circle.transform.localPosition = new Vector3(panelHeight / 2f, 0f, -0.5f);

            GameObject strip = TaskUtils.CreateSpriteFromCollection("Strip", transform, _size,
                "ButtonIconCollection", "128xPanel", 0f, tk2dBaseSprite.Anchor.MiddleLeft, false, false);
            stripSpr = strip.GetComponent<tk2dSlicedSprite>();
            stripSpr.anchor = tk2dBaseSprite.Anchor.MiddleLeft;
            stripSpr.dimensions = _size;
            stripSpr.color = Color.white;
            // The strip starts at the circle's centre, so the right half of the circle overlaps
            // the strip.
            strip.transform.localPosition = new Vector3(panelHeight / 2f, 0f, 0f);

            BoxCollider coll = GetComponent<BoxCollider>();
            // The collider is resized only if this object already has one, such as one added by
            // CreateGO.
            if (coll != null)
            {
                coll.size = new Vector3(_size.x, _size.y, 1f);
                coll.center = new Vector3(_size.x / 2f, 0f, 1f);
            }
            SetAnimProp(0.5f, DG.Tweening.Ease.OutQuart);
        }
    }
}
