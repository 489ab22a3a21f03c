/*
 * Holding the left mouse button on this button's rectangle for more than 5 seconds toggles
 * Settings.DeveloperMode and swaps the Image sprite for one held by Main. Releasing the button
 * earlier cancels the hold.
 */
using Cyvibex.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Cyvibex.Handlers
{
	public class SettingsButton : MonoBehaviour
	{
		private float timestamp;
		private bool clicked;
		private float pressTimeout = 5.0f;

		private void Update()
		{
			// The press has to start over the button, but moving off it afterwards does not cancel
			// the hold; only release does.
			if (Input.GetMouseButtonDown(0) && IsPointerOverButton())
			{
				timestamp = Time.time; // Started clicking
				clicked = true;
			}

			if (clicked && Time.time - timestamp > pressTimeout)
			{
				clicked = false;
				LongClick();
			}

			if (Input.GetMouseButtonUp(0))
				clicked = false;
		}

		private bool IsPointerOverButton()
		{
			var canvas = GetComponentInParent<Canvas>();
			// Screen-space overlay canvases need a null camera for the hit test.
			var cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
			return RectTransformUtility.RectangleContainsScreenPoint(transform as RectTransform, Input.mousePosition, cam);
		}

		private void LongClick()
		{
			var img = gameObject.GetComponent<Image>();
			if (img == null)
			{
				Debug.LogWarning("Settings button sprite not found, doing nothing.");
				return;
			}

			// The sprite is chosen from the mode before it flips, so leaving developer mode shows
			// settingSprite.
			if (Common.Settings.DeveloperMode)
				img.sprite = Main.GetInstance().settingSprite;
			else
				img.sprite = Main.GetInstance().settingDev;

			Common.Settings.DeveloperMode = !Common.Settings.DeveloperMode;
		}
	}
}
