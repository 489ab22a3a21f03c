/*
 * Draws a bar centred on its object from a back sprite and an indicator sprite, both anchored at
 * their left ends on the bar's left edge. Progress is kept as a value from 0 to 1 and is set from
 * a percent or from done parts, either at once or by a short tween. ShowProgress turns that value
 * into the indicator's width.
 */
using DG.Tweening;
using UnityEngine;

namespace Cyvibex.TaskScripts.Common
{
    /// <summary>
    /// A progress bar: its back, and the indicator that fills it from the left by percent or by done parts.
    /// </summary>
    public class ProgressIndicator : CyvibexController
    {
        private tk2dSlicedSprite backSpr;
        private tk2dSlicedSprite indSpr;
        private Vector2 size;
        private bool isPartsMode;
        private int partsCount = 1;
        private float progress;     // 0..1
        private Tweener progressTw;

        public static ProgressIndicator CreateNewObj(Transform parentTrf, Vector2 size, Vector3 lpos, Color indicatorColor, Color backColor, bool isPartsMode = false)
        {
            GameObject go = new GameObject("ProgressIndicatorObj");
            go.transform.SetParent(parentTrf);
            go.transform.localPosition = lpos;
            ProgressIndicator scrt = go.AddComponent<ProgressIndicator>();
            scrt.CreatePrefab(size, indicatorColor, backColor, isPartsMode);
            return scrt;
        }

        private void CreatePrefab(Vector2 size, Color indicatorColor, Color backColor, bool isPartsMode)
        {
            this.size = size;
            this.isPartsMode = isPartsMode;
            float border = 0.5f;

            backSpr = TaskUtils.CreateSpriteFromCollection("ProgressBack", transform, size, null, "circleR40", border, tk2dBaseSprite.Anchor.MiddleLeft, false, false).GetComponent<tk2dSlicedSprite>();
            backSpr.anchor = tk2dBaseSprite.Anchor.MiddleLeft;
            backSpr.color = backColor;

            indSpr = TaskUtils.CreateSpriteFromCollection("ProgressIndicator", transform, size, null, "circleR40", border, tk2dBaseSprite.Anchor.MiddleLeft, false, false).GetComponent<tk2dSlicedSprite>();
            indSpr.anchor = tk2dBaseSprite.Anchor.MiddleLeft;
            indSpr.color = indicatorColor;

            // UpdateSizes sizes only the back; the indicator's width comes from ShowProgress,
            // which starts at 0 and so hides it.
            UpdateSizes();
            ShowProgress(0f);
        }

        /// <summary>The width of the whole bar; it stays centered</summary>
        public float Width
        {
            get { return size.x; }
            set
            {
                size.x = value;
                UpdateSizes();
                // After a new width, the indicator is redrawn at the current progress.
                ShowProgress(progress);
            }
        }

        /// <summary>How many parts the bar has in parts mode</summary>
        public int SetPartsCount
        {
            // Kept at 1 or more, so SetProgressInPart never divides by zero.
            set { partsCount = Mathf.Max(1, value); }
        }

        /// <summary>Percent 0..100</summary>
        public void SetProgress(float percent, bool isAnim = false)
        {
            SetProgressValue(Mathf.Clamp01(percent / 100f), isAnim);
        }

        public void SetProgressInPart(int doneParts, bool isAnim = false)
        {
            // In parts mode, 3 of 4 parts give 0.75; outside parts mode the count is read as a
            // percent, so 75 gives 0.75.
            SetProgressValue(Mathf.Clamp01((float)doneParts / (isPartsMode ? partsCount : 100)), isAnim);
        }

        private void SetProgressValue(float value, bool isAnim)
        {
            if (progressTw != null)
            {
                progressTw.Kill(false);
                progressTw = null;
            }
            if (isAnim)
            {
                // The tween writes through ShowProgress, so progress follows each step. A tween
                // killed by the next call leaves progress where it stopped, and the next tween
                // starts from there.
                progressTw = DOTween.To(() => progress, ShowProgress, value, 0.3f).SetEase(Ease.OutCubic);
            }
            else
            {
                ShowProgress(value);
            }
        }

        private void UpdateSizes()
        {
            backSpr.dimensions = size;
            backSpr.transform.localPosition = new Vector3(-size.x / 2f, 0f, 0f);
            // The indicator shares the back's left edge and is offset by -0.1 in z from it.
            indSpr.transform.localPosition = new Vector3(-size.x / 2f, 0f, -0.1f);
        }

        private void ShowProgress(float value)
        {
            progress = value;
            // a rounded indicator is not narrower than it is high
            float width = value <= 0f ? 0f : Mathf.Max(size.y, size.x * value);
            indSpr.dimensions = new Vector2(width, size.y);
            indSpr.gameObject.SetActive(width > 0f);
        }
    }
}
