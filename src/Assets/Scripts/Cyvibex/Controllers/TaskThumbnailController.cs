/*
 * Classic thumbnail variant that shows task state through a "status" child sprite and a "shadow"
 * overlay. SetExtenObjs runs during the base initialization, finds both children by name and tints
 * the root sprite. The other overrides restyle these children. GetStatus reads the state back from
 * the status sprite's name. DOTween drives the lock animation.
 */
using Cyvibex.Utils;
using UnityEngine;
using Cyvibex.L10n;
using Cyvibex.Models.Results;
using Cyvibex.Common;
using Cyvibex.IO;
using DG.Tweening;

namespace Cyvibex.Controllers {
	public class TaskThumbnailController: TaskThumbnailControllerBase {

		protected	tk2dSlicedSprite	slSprs;
		protected	tk2dSlicedSprite	statusSpr;
		protected	tk2dSlicedSprite	shadowSpr;

		private 	Transform			shadowTrf;
		private 	Transform			statusTrf;

		
		public 	override void 		SetItem							(Vector2 sizeImg, bool isVisible=true) {

			Vector2 iconCollisionSpr_dimensions						= statusTrf.GetComponent<tk2dSlicedSprite>().dimensions; 

			// Places the status icon at the bottom edge of the image, at z -3.
			statusTrf.localPosition									= new Vector3(0f, -sizeImg.y, -3f);

			shadowSpr.dimensions									= sizeImg;

			// A hidden item gets its renderer disabled but still switches to the gold star, so
			// GetStatus then reports Done.
			if(!isVisible) {
				statusTrf.GetComponent<Renderer>().enabled			= false;
				statusSpr.SetSprite									("icon-star-gold");
			} else {
				statusSpr.SetSprite									("icon-lock");
			}
		}

		protected override void		SetActiveObjs					(bool value) {

			if(statusTrf != null) { statusTrf.gameObject.SetActive(value); }
		}

		protected override void		SetExtenObjs					() {
			
			slSprs													= GetComponent<tk2dSlicedSprite>();
			
			// Both children must exist under these exact names, or the following GetComponent
			// calls fail.
			statusTrf												= transform.Find("status");
			statusSpr												= statusTrf.GetComponent<tk2dSlicedSprite>();

			shadowTrf												= transform.Find("shadow");
			shadowSpr												= shadowTrf.GetComponent<tk2dSlicedSprite>();


			slSprs.color											= ColorUtils.HexToColor("#7ac3d5");
		}

		public 	override void		LockEffect						() {

			// DOComplete finishes any running tween first, so repeated taps do not stack punches
			// or leave the scale off.
			statusTrf.DOComplete									();
			statusTrf.DOPunchScale									(new Vector3(.5f, .5f, .5f), .5f, 10, 1);
		}

		public 	override void		SetColorEffect					(Color color) {

			slSprs.color											= color;

			if(statusSpr													!= null) { statusSpr.color					= color;			}
			// Only the alpha is copied to the title, so the text keeps its own hue.
			if(titleTextMesh												!= null) { var titleColor  = titleTextMesh.color;  titleColor.a  = color.a;					titleTextMesh.color	= titleColor;	}
			if(iconTrf														!= null) { iconTrf.GetComponent<Renderer>().material.color	= color;			}
		}

		public	override void		SetDarkenedEffect				(bool enable) {

			if(enable) {
				// Darkened mode gives the shadow a translucent gray and dims the status icon.
				// Otherwise the shadow becomes fully transparent and the icon opaque white.
				shadowSpr.color						= new Color(.5f, .5f, .5f, .6f);
				statusSpr.color						= new Color(.5f, .5f, .5f, .6f);
			} else {
				shadowSpr.color						= new Color(1f, 1f, 1f, 0f);
				statusSpr.color						= new Color(1f, 1f, 1f, 1f);
			}
		}

		public 	override void		SetStatus						(DoneStatus doneStatus) {

			// Only Locked sets a sprite. Other statuses just hide the child, so the old sprite
			// name stays and GetStatus keeps returning the earlier value.
			if(doneStatus == DoneStatus.Locked) {

				statusTrf.gameObject.SetActive	(true);
				
				statusSpr.SetSprite				("icon-lock");
			} else {

				statusTrf.gameObject.SetActive	(false);
			}
		}

		public override DoneStatus		GetStatus						() {

			string spriteName		= statusTrf.GetComponent<tk2dSlicedSprite>().CurrentSprite.name;
			if(spriteName == "icon-lock") {
				return DoneStatus.Locked;
			}
			if(spriteName == "icon-star-gray") {
				return DoneStatus.Viewed;
			}
			if(spriteName == "icon-star-gold") {
				return DoneStatus.Done;
			}
			// Any other sprite name maps to Open.
			return DoneStatus.Open;
		}
	}
}
