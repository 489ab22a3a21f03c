/*
 * Keeps one shared zoom-lens UI object, built from the "Prefabs/Tasks/Common/prefLetterZoom"
 * resource, that shows a single text label and can also hold a counter. All state is static, so
 * every caller works on the same lens. CreateGObj must run first: until then, and again after
 * DestroyInstance, the accessors return empty defaults and the other methods do nothing. The lens
 * is built hidden; Activate and Deactivate toggle whether it is shown, and setBgdColor and
 * AttachCounter restyle it.
 */
using Cyvibex.Handlers;
using Cyvibex.TaskScripts.Common;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Cyvibex.Utils
{
    public class LetterZoom : MonoBehaviour
    {
        /// <summary>
        /// Uniform local scale given to a counter by AttachCounter, so it shows at half size inside
        /// the lens.
        /// </summary>
        private static float counterScale = .5f;
        public static bool isEnabled = false;
        public static Vector2 size;
        public static Image image;
        static GameObject oZoomLens;
        static ISunText sunText;
        /// <summary>
        /// Null until CreateGObj has created the text object.
        /// </summary>
        public static Transform sunTextTrfm { get { return sunText == null ? null : sunText.transf; } }
        /// <summary>
        /// Reads and writes go through the text object only while a lens exists; otherwise reads
        /// give an empty string and writes are dropped.
        /// </summary>
        public static string text
        { get
            {
                if (oZoomLens != null)
                    return sunText.text;
                else return string.Empty;
            }  
          set
            {
                if (oZoomLens != null)
                    sunText.text = value;
            }
        }
        /// <summary>
        /// Clearing the reference makes Position, text and the other guarded members fall back to
        /// their no-lens behaviour.
        /// </summary>
        public static void DestroyInstance()
        {
            if (oZoomLens != null)
            {
                TaskUtils.DestroyTrf(oZoomLens.transform);
                oZoomLens = null;
            }
        }
        public static Vector3 Position
        {
            get
            {
                if (oZoomLens != null)
                    return oZoomLens.transform.position;
                else return Vector3.zero;
            }
            set
            {
                if (oZoomLens != null)
                    oZoomLens.transform.position = value;
            }
        }
        public static void SetAsLastSibling()
        {
            if (oZoomLens != null)
                oZoomLens.transform.SetAsLastSibling();
        }
        /// <summary>
        /// Any existing lens is destroyed first, so at most one is kept. The lens side is
        /// ScreenHeight / 9.6; for a 960-pixel screen that is 100 by 100.
        /// </summary>
        public static void CreateGObj(Transform parentTrf)
        {
            if (oZoomLens != null)
            {
                Debug.Log("LETTERZOOM != NULL, but we try create new one. Parent=" + oZoomLens.transform.parent.name);
                Destroy(oZoomLens);
            }
            size = new Vector2(CyvibexController.ScreenHeight / 9.6f, CyvibexController.ScreenHeight / 9.6f);
            oZoomLens = Instantiate(Resources.Load("Prefabs/Tasks/Common/prefLetterZoom")) as GameObject;
            oZoomLens.name = "LetterZoom";
            oZoomLens.transform.SetParent(parentTrf);
            // Places the lens by its prefab size: x is half the screen width minus its width, y is
            // its height plus 50 below zero, and z is -400.
            oZoomLens.transform.position = new Vector3(CyvibexController.ScreenWidth / 2 - oZoomLens.GetComponent<RectTransform>().sizeDelta.x, -oZoomLens.GetComponent<RectTransform>().sizeDelta.y - 50, -400);
            oZoomLens.transform.SetAsLastSibling();
            Canvas canv = oZoomLens.GetComponent<Canvas>();
            // Lets the lens canvas use its own sorting order instead of inheriting its parent's.
            canv.overrideSorting = true;
            sunText = UTextCreate.CreateUiTextGO(oZoomLens, "letterText");
            sunText.color = CyvibexController.defaultBlackColor;
            sunText.TextContainerSize = size;
            sunText.FontSize(50);
            oZoomLens.GetComponentInChildren<ISunText>().color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Black];
            image = oZoomLens.GetComponent<Image>();
            // The lens is left inactive after creation; Activate makes it visible.
            if (oZoomLens.activeSelf)
                oZoomLens.SetActive(false);
            isEnabled = true;
        }
        /// <summary>
        /// Moves the counter into the lens under the letter. The letter shrinks to font 45 and
        /// moves up to y=12, and the counter sits at y=-16, scaled by counterScale, with a clear
        /// background and black digits. Any BoxCollider on the counter is removed.
        /// </summary>
        public static void AttachCounter(BestResult counter)
        {
            if (oZoomLens != null)
            {
                if (sunText != null)
                {
                    sunText.FontSize(45);
                    sunText.transf.localPosition = new Vector3(0, 12, -1);
                }
                counter.BackColor = Color.clear;
                counter.CounterColor = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Black];
                counter.transform.SetParent(oZoomLens.transform);
                counter.transform.localScale = Vector3.one * counterScale;
                counter.transform.localPosition = new Vector3(0, -16, -1);
                BoxCollider col = counter.GetComponent<BoxCollider>();
                if (col != null)
                    Destroy(col);
            }
        }
        /// <summary>
        /// Doubles each RGB channel, capped at 1, and sets alpha to 0.9 to brighten the lens
        /// background. For example, (0.3, 0.6, 0.1) becomes (0.6, 1, 0.2, 0.9). It does nothing if
        /// no Image was found.
        /// </summary>
        public static void setBgdColor(Color color)
        {
            if (image != null)
            {
                var coeff = color.r * 2;
                color.r = coeff > 1 ? 1 : coeff;
                coeff = color.g * 2;
                color.g = coeff > 1 ? 1 : coeff;
                coeff = color.b * 2;
                color.b = coeff > 1 ? 1 : coeff;
                color.a = .9f;
                image.color = color;
            }
            // The letter is reset to opaque black whatever the background colour is.
            if (oZoomLens != null)
                oZoomLens.GetComponentInChildren<ISunText>().color = new Color(0, 0, 0, 1);
        }
        public static void Deactivate()
        {
            isEnabled = false;
            if (oZoomLens != null && oZoomLens.activeSelf)
                oZoomLens.SetActive(false);
        }
        public static void Activate()
        {
            isEnabled = false;
            if (oZoomLens != null && !oZoomLens.activeSelf)
                oZoomLens.SetActive(true);
        }
    }
}
