using UnityEngine;
using DG.Tweening;

namespace Cyvibex.Controllers {
	/// <summary>
	/// The thumbnails on a wheel (the carousel navigation): they stand round a circle below, the selected one on top;
	/// dragging sideways turns the wheel, a tap on a thumb turns it to the top.
	/// </summary>
	public class ThumbnailsWheelWidget: ThumbnailsWidgetBase {

		/// <summary>
		/// Set in CreateObj from the screen width; thumbs sit on a circle of this radius below the
		/// widget's origin.
		/// </summary>
		private		float				radius;
		private		float				stepAngle;						// degrees between two thumbs
		private		float				wheelAngle;					// the wheel's turn: thumb i is on top when wheelAngle == i * stepAngle
		private		float				dragStartAngle;
		private		const float			animDuration				= .35f;

		public static ThumbnailsWheelWidget	CreateInstance			(Transform parentTrf, int currentTaskIdx, bool isAnswerItems) {
			GameObject go				= new GameObject("ThumbnailsWheelWidget");
			go.transform.SetParent		(parentTrf);
			go.transform.localPosition	= Vector3.zero;
			go.transform.localScale		= Vector3.one;

			var widget					= go.AddComponent<ThumbnailsWheelWidget>();
			widget.isAnswerItems		= isAnswerItems;
			widget.CreateObj			();
			widget.SetToTaskIdx			(currentTaskIdx);
			return widget;
		}

		private void					CreateObj					() {
			float thumbW				= ScreenWidth * (landscape ? .14f : .2f);
			Vector2 size				= new Vector2(thumbW, thumbW * 1.15f);

			GameObject wheel			= new GameObject("thumbWheel");
			itemsTrf					= wheel.transform;
			itemsTrf.SetParent			(transform);
			itemsTrf.localPosition		= Vector3.zero;

			CreateThumbnails			(itemsTrf, size);

			radius						= ScreenWidth * .9f;
			// The arc between two thumbs is 1.15 thumb widths, turned into degrees. For example,
			// ScreenWidth 1000 in portrait gives thumbW 200, arc 230 and radius 900, so stepAngle
			// ≈ 14.6°.
			stepAngle					= Mathf.Rad2Deg * (size.x * 1.15f) / radius;

			BoxCollider coll			= wheel.AddComponent<BoxCollider>();
			// The collider spans the full screen width and is centred half a thumb lower, so a
			// press anywhere on the strip starts a drag.
			coll.size					= new Vector3(ScreenWidth, size.y * 1.5f, 1f);
			coll.center					= new Vector3(0f, -size.y / 2f, 1f);
			PlaceThumbs					();
		}

		/// <summary> Each thumb on the circle by the wheel's turn; the ones far from the top fade out. </summary>
		private void					PlaceThumbs					() {
			for(int i = 0; i < thumbControllers.Length; i++) {
				float a					= (i * stepAngle - wheelAngle) * Mathf.Deg2Rad;
				Transform trf			= thumbControllers[i].transform;
				// y is 0 at the top and falls along the circle. z grows with the angle from the
				// top, so the thumbs further out get a larger depth.
				trf.localPosition		= new Vector3(Mathf.Sin(a) * radius, (Mathf.Cos(a) - 1f) * radius, Mathf.Abs(a));
				trf.localEulerAngles	= new Vector3(0f, 0f, -a * Mathf.Rad2Deg);
				// Only thumbs within 3.5 steps of the top stay active, which is three on each
				// side. With stepAngle 14.6° that is about ±51°.
				bool isVisible			= Mathf.Abs(a * Mathf.Rad2Deg) < stepAngle * 3.5f;
				if(trf.gameObject.activeSelf != isVisible) {
					trf.gameObject.SetActive(isVisible);
				}
			}
		}

		protected override void			MoveToItem					(int idx, bool isAnim) {
			float endAngle				= idx * stepAngle;
			if(isAnim) {
				animTween				= DOTween.To(() => wheelAngle, x => { wheelAngle = x; PlaceThumbs(); }, endAngle, animDuration).SetEase(Ease.OutQuad);
			} else {
				wheelAngle				= endAngle;
				PlaceThumbs				();
			}
		}

		protected override void			BeginDrag					() {
			dragStartAngle				= wheelAngle;
		}

		protected override void			DragBy						(float dx) {
			// Dragging right lowers the turn and brings earlier thumbs to the top. The clamp
			// allows half a step past the first and last thumb. SelectItem clamps whatever
			// NearestItemIdx rounds to.
			wheelAngle					= Mathf.Clamp(dragStartAngle - dx / radius * Mathf.Rad2Deg, -stepAngle / 2f, (thumbControllers.Length - .5f) * stepAngle);
			PlaceThumbs					();
		}

		protected override int			NearestItemIdx				() {
			// Rounds the turn to the nearest whole step.
			return Mathf.RoundToInt(wheelAngle / stepAngle);
		}
	}
}
