using UnityEngine;
using DG.Tweening;

namespace Cyvibex.Controllers {
	/// <summary>
	/// The thumbnails in a row that is dragged sideways; it settles with the nearest thumb in the middle, which is the selected one
	/// (zoomed when isZoomOnSelect). A tap on a thumb brings it to the middle.
	/// </summary>
	public class ThumbnailsScrollingWidget: ThumbnailsWidgetBase {

		private		float				step;							// distance between the thumbs' centres
		private		bool				isZoomOnSelect;
		private		float				dragStartAreaX;
		private		const float			animDuration				= .3f;

		public static ThumbnailsScrollingWidget	CreateInstance		(Transform parentTrf, int currentTaskIdx, bool isAnswerItems, float spacing, bool isZoomOnSelect, string dragAreaName) {
			GameObject go				= new GameObject("ThumbnailsScrollingWidget");
			go.transform.SetParent		(parentTrf);
			go.transform.localPosition	= Vector3.zero;
			go.transform.localScale		= Vector3.one;

			var widget					= go.AddComponent<ThumbnailsScrollingWidget>();
			widget.isAnswerItems		= isAnswerItems;
			widget.isZoomOnSelect		= isZoomOnSelect;
			widget.CreateObj			(spacing, dragAreaName);
			widget.SetToTaskIdx			(currentTaskIdx);
			return widget;
		}

		private void					CreateObj					(float spacing, string dragAreaName) {
			// Thumb width is 16% of the screen in landscape and 24% in portrait; height is 1.15
			// times the width.
			float thumbW				= ScreenWidth * (landscape ? .16f : .24f);
			Vector2 size				= new Vector2(thumbW, thumbW * 1.15f);
			// E.g. a screen 1000 wide in portrait with spacing 20 gives 240 + 20 = 260.
			step						= size.x + spacing;

			// the row that is dragged; its collider catches drags over the whole width
			GameObject dragArea			= new GameObject(dragAreaName);
			itemsTrf					= dragArea.transform;
			itemsTrf.SetParent			(transform);
			itemsTrf.localPosition		= Vector3.zero;

			CreateThumbnails			(itemsTrf, size);

			for(int i = 0; i < thumbControllers.Length; i++) {
				// Thumb i sits at i * step, so a row at x = -idx * step puts thumb idx at the
				// widget's origin.
				thumbControllers[i].transform.localPosition	= new Vector3(i * step, 0f, 0f);
			}
			float rowWidth				= (thumbControllers.Length - 1) * step + size.x;
			BoxCollider coll			= dragArea.AddComponent<BoxCollider>();
			// Twice the wider of row and screen, so drags are still caught after the row has moved
			// sideways.
			coll.size					= new Vector3(Mathf.Max(rowWidth, ScreenWidth) * 2f, size.y * 1.5f, 1f);
			coll.center					= new Vector3(rowWidth / 2f - size.x / 2f, -size.y / 2f, 1f);
		}

		protected override void			MoveToItem					(int idx, bool isAnim) {
			float x						= -idx * step;
			if(isAnim) {
				// Zoom is updated on each tween step so it follows the motion.
				animTween				= DOTween.To(() => itemsTrf.localPosition.x, v => { itemsTrf.localPosition = new Vector3(v, itemsTrf.localPosition.y, itemsTrf.localPosition.z); ZoomThumbs(); }, x, animDuration).SetEase(Ease.OutQuad);
			} else {
				itemsTrf.localPosition	= new Vector3(x, itemsTrf.localPosition.y, itemsTrf.localPosition.z);
				ZoomThumbs				();
			}
		}

		protected override void			BeginDrag					() {
			dragStartAreaX				= itemsTrf.localPosition.x;
		}

		protected override void			DragBy						(float dx) {
			// The row can go half a step past the first and last thumbs. E.g. 5 thumbs with step
			// 260 give -1170 to 130.
			float minX					= -(thumbControllers.Length - 1) * step - step / 2f;
			Vector3 pos					= itemsTrf.localPosition;
			pos.x						= Mathf.Clamp(dragStartAreaX + dx, minX, step / 2f);
			itemsTrf.localPosition		= pos;
			ZoomThumbs					();
		}

		protected override int			NearestItemIdx				() {
			return Mathf.RoundToInt(-itemsTrf.localPosition.x / step);
		}

		/// <summary> The thumb nearest the middle grows (ZoomOnSelect), the others go back. </summary>
		private void					ZoomThumbs					() {
			if(!isZoomOnSelect || thumbControllers == null) { return; }
			float centre				= -itemsTrf.localPosition.x / step;
			for(int i = 0; i < thumbControllers.Length; i++) {
				// 0.15 at the centre, falling to 0 one step away. E.g. centre 2.4 gives thumb 2
				// .09 and thumb 3 .06.
				thumbControllers[i].ZoomOnSelect((1f - Mathf.Clamp01(Mathf.Abs(centre - i))) * .15f);
			}
		}
	}
}
