/*
 * Binds the music on/off button to the global Settings.MusicOn flag. CreateInstance builds the
 * button, attaches this controller to the same game object and draws the current flag. Update
 * polls for a release each frame, flips the flag, notifies the callback and redraws the button.
 * SetState sets the flag from code without calling the callback.
 */
using UnityEngine;
using Cyvibex.Common;
using System;
using Cyvibex.Handlers;

namespace Cyvibex.Controllers {
	public class MusicButtonController: CyvibexController {
		private		ButtonS_UI			buttonScpt;
		/// <summary>
		/// Holds only one callback; each SubscribeOnSwitchState call replaces the previous one.
		/// </summary>
		private		Action<bool>		OnSwitchOn;

		public static MusicButtonController CreateInstance	(Transform parentTrf, Vector2 Size, Vector3 lpos, bool isContour=true) {

			ButtonS_UI	buttonScpt	= ButtonS_UI.CreateButtonS(parentTrf, lpos, ButtonTypes.Music, Size, ButtonColors.Red);

			buttonScpt.gameObject.name				= "Music";

			var 		musicContr						= buttonScpt.gameObject.AddComponent<MusicButtonController>();
			if(!Settings.MusicOn) {
				buttonScpt.SetButtonOff();
			} else {
				buttonScpt.SetButtonOn();
			}

			musicContr.buttonScpt	= buttonScpt;

			return musicContr;
		}

		void Update() {
			if(buttonScpt.IsUpCheckOnce) {
				Settings.MusicOn = !Settings.MusicOn;
				// The callback runs before the button is redrawn and receives the already flipped
				// value.
				if(OnSwitchOn != null) {
					OnSwitchOn(Settings.MusicOn);
				}
				if(Settings.MusicOn) {
					buttonScpt.SetButtonOn();
				} else {
					buttonScpt.SetButtonOff();
				}
			}
		}



		public void SubscribeOnSwitchState(Action<bool> callback) {
			OnSwitchOn	= callback;
		}

		public void SetState(bool isOn) {
			Settings.MusicOn		= isOn;

			

			// Guards against calls made before CreateInstance has assigned the button.
			if(buttonScpt != null) {
				if(Settings.MusicOn) {
					buttonScpt.SetButtonOn();
				} else {
					buttonScpt.SetButtonOff();
				}
			}
		}
	}
}
