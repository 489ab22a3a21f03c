/*
 * Tells a tap from a drag on its object: OnMouseDown clears the drag flag, OnDrag sets it, and
 * OnMouseUp raises the static OnClickScroll with this GameObject only if no drag came in between.
 */
using UnityEngine.EventSystems;
using UnityEngine;

namespace Cyvibex.Utils
{
	public class ScrollUIEv : MonoBehaviour , IDragHandler, IBeginDragHandler
	{
        public delegate void ClickScroll(GameObject go);
        /// <summary>
        /// Static, so one subscriber hears clicks from every instance.
        /// </summary>
        public static event ClickScroll OnClickScroll;

        bool bDrag;

        #region IBeginDragHandler implementation

        public void OnBeginDrag (PointerEventData data)
        {
        }

        #endregion

        #region IDragHandler implementation

        public void OnDrag(PointerEventData data)
        {
            bDrag = true;
        }

        #endregion

        public void OnEndDrag(PointerEventData data)
        {
        }

        public void OnScroll(PointerEventData eventData)
        {
        }

        void OnMouseDown()
        {
            bDrag = false;
        }

        void OnMouseUp()
        {
            if (bDrag == false)
            {
                if (OnClickScroll != null)
                    OnClickScroll(this.gameObject);
            }
        }
	}
}
