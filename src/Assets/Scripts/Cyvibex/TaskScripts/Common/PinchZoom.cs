/*
 * Zooms and pans its own transform relative to the scale and position it had when first
 * remembered; Init, Start, ZoomIn or ZoomOut capture these once. Update turns a two-finger pinch
 * into SetZoom around the fingers' midpoint plus a Move by how far that midpoint went. It turns
 * the mouse wheel into SetZoom around the pointer. ZoomIn and ZoomOut animate the zoom with a
 * tween that any gesture kills. SetZoom and Move both end in ClampPos, which keeps the picture
 * near its first position.
 */
using UnityEngine;
using DG.Tweening;

namespace Cyvibex.TaskScripts.Common
{
    /// <summary>
    /// Zooms and moves the picture it is on: two fingers pinch and drag it, the mouse wheel zooms it;
    /// never smaller than it was, not pushed away from the screen. Gestures below the bottom limit (menus) are left alone.
    /// </summary>
    public class PinchZoom : CyvibexController
    {
        public float maxZoom = 4f;

        private Vector3 initScale = Vector3.one;
        private Vector3 initPos;
        private float bottomLimitY = float.MinValue;
        private bool isInit;

        private bool isPinching;
        private float prevDist;
        private Vector3 prevMid;
        private Tweener zoomTw;

        /// <summary>The zoom now: 1 is the picture's own size</summary>
        public float zoom
        {
            get { return initScale.x != 0f ? transform.localScale.x / initScale.x : 1f; }
        }

        /// <summary>bottomLimitY: world y under which a gesture does not zoom (the menus are there)</summary>
        public void Init(float bottomLimitY)
        {
            this.bottomLimitY = bottomLimitY;
            Remember();
        }

        private void Remember()
        {
            // Only the first call captures the start and later calls keep it, so zoom 1 always
            // means the first size.
            if (isInit)
            {
                return;
            }
            isInit = true;
            initScale = transform.localScale;
            initPos = transform.localPosition;
        }

        private void Start()
        {
            Remember();
        }

        private void Update()
        {
            if (mainCamera == null)
            {
                return;
            }

            if (Input.touchCount >= 2)
            {
                Touch t0 = Input.GetTouch(0);
                Touch t1 = Input.GetTouch(1);
                Vector3 p0 = mainCamera.ScreenToWorldPoint(t0.position);
                Vector3 p1 = mainCamera.ScreenToWorldPoint(t1.position);
                Vector3 mid = (p0 + p1) / 2f;
                float dist = Vector2.Distance(p0, p1);
                // A pinch starts only if the fingers' midpoint is at or above bottomLimitY. Below
                // it the frame is ignored and the check repeats on the next frame. The starting
                // frame only records the distance and midpoint.
                if (!isPinching)
                {
                    if (mid.y < bottomLimitY)
                    {
                        return;
                    }
                    isPinching = true;
                    KillTween();
                }
                else if (prevDist > 0f)
                {
                    // Zoom follows the change in finger distance: fingers going from 100 to 150
                    // apart at zoom 1 give zoom 1.5.
                    SetZoom(zoom * dist / prevDist, mid);
                    Move(mid - prevMid);
                }
                prevDist = dist;
                prevMid = mid;
                return;
            }
            // Fewer than two touches end the pinch, so the next pinch starts fresh.
            isPinching = false;

            float wheel = Input.GetAxis("Mouse ScrollWheel");
            if (wheel != 0f)
            {
                Vector3 pivot = mainCamera.ScreenToWorldPoint(Input.mousePosition);
                if (pivot.y >= bottomLimitY)
                {
                    KillTween();
                    // A wheel step of 0.1 at zoom 2 gives zoom 2.2.
                    SetZoom(zoom * (1f + wheel), pivot);
                }
            }
        }

        /// <summary>Zooms in so that that part of the picture's width fills it, around its middle</summary>
        public void ZoomIn(float widthPart)
        {
            Remember();
            // widthPart 0.5 gives zoom 2, and a part of 0 or less gives maxZoom. The result stays
            // within 1..maxZoom, and the current position is kept while scaling.
            float target = Mathf.Clamp(widthPart > 0f ? 1f / widthPart : maxZoom, 1f, maxZoom);
            AnimZoom(target, 0.4f);
        }

        /// <summary>Zooms back out to the whole picture</summary>
        public void ZoomOut(float duration)
        {
            Remember();
            AnimZoom(1f, Mathf.Max(0f, duration));
        }

        private void AnimZoom(float target, float duration)
        {
            KillTween();
            Vector3 endScale = initScale * target;
            // Zooming back to 1 or less also returns to the first position; zooming in keeps the
            // current one.
            Vector3 endPos = target <= 1f ? initPos : transform.localPosition;
            if (duration <= 0f)
            {
                transform.localScale = endScale;
                transform.localPosition = endPos;
                return;
            }
            Vector3 startScale = transform.localScale;
            Vector3 startPos = transform.localPosition;
            zoomTw = DOTween.To(() => 0f, t =>
            {
                transform.localScale = Vector3.Lerp(startScale, endScale, t);
                transform.localPosition = Vector3.Lerp(startPos, endPos, t);
            }, 1f, duration).SetEase(Ease.OutCubic).OnComplete(() => { zoomTw = null; ClampPos(); });
        }

        private void KillTween()
        {
            if (zoomTw != null)
            {
                // The tween is killed without completing, so its OnComplete and ClampPos do not
                // run.
                zoomTw.Kill(false);
                zoomTw = null;
            }
        }

        /// <summary>Scales the picture keeping the world point pivot where it is</summary>
        private void SetZoom(float newZoom, Vector3 pivot)
        {
            newZoom = Mathf.Clamp(newZoom, 1f, maxZoom);
            float oldZoom = zoom;
            if (Mathf.Approximately(newZoom, oldZoom))
            {
                return;
            }
            Vector3 pivotLocal = transform.parent != null ? transform.parent.InverseTransformPoint(pivot) : pivot;
            Vector3 pos = transform.localPosition;
            float k = newZoom / oldZoom;
            // Each coordinate's distance from the pivot grows by the zoom ratio, so the pivot
            // stays under the fingers. Pivot x 100, position x 0 and ratio 2 give x -100.
            pos.x = pivotLocal.x + (pos.x - pivotLocal.x) * k;
            pos.y = pivotLocal.y + (pos.y - pivotLocal.y) * k;
            transform.localScale = new Vector3(initScale.x * newZoom, initScale.y * newZoom, initScale.z);
            transform.localPosition = pos;
            ClampPos();
        }

        private void Move(Vector3 worldShift)
        {
            // Maps the world shift into the parent's space as a direction. Both the shift and the
            // origin are mapped, then subtracted, so the parent's position drops out.
            Vector3 shift = transform.parent != null
                ? transform.parent.InverseTransformPoint(worldShift) - transform.parent.InverseTransformPoint(Vector3.zero)
                : worldShift;
            Vector3 pos = transform.localPosition;
            pos.x += shift.x;
            pos.y += shift.y;
            transform.localPosition = pos;
            ClampPos();
        }

        /// <summary>The picture moves away from where it was at most as much as it grew</summary>
        private void ClampPos()
        {
            float grow = zoom - 1f;
            Vector3 pos = transform.localPosition;
            // The position may move away from the first one by half the screen per unit of growth.
            // At zoom 2 on a 1000-wide screen that is 500 each way; at zoom 1 it is held at the
            // first position.
            float maxX = grow * ScreenWidth / 2f;
            float maxY = grow * ScreenHeight / 2f;
            pos.x = Mathf.Clamp(pos.x, initPos.x - maxX, initPos.x + maxX);
            pos.y = Mathf.Clamp(pos.y, initPos.y - maxY, initPos.y + maxY);
            transform.localPosition = pos;
        }
    }
}
