/*
 * HSV colour picker built from a prefab. On the wheel, the angle sets hue and the distance from
 * the centre sets saturation; a horizontal gradient line sets value, and five swatches show nearby
 * shades. Show instantiates the prefab, and its ColorPicker component wires up children and
 * animates in. Update turns presses and drags into HSV changes each frame. DestroyPanel saves HSV
 * to PlayerPrefs, animates out and calls the callback set by SubscribeToColorSelect. Almost all
 * state is static, so only one picker exists at a time.
 */
using UnityEngine;
using Cyvibex.Handlers;
using Cyvibex.TaskScripts.Common;
using System;
using Cyvibex.Utils;
using DG.Tweening;

namespace Cyvibex.Utils {

public class ColorPicker : CyvibexController {
    // call ColorPicker.show(); for display
    // subscribe to ColorPicker.SubscribeToColorSelect(callback) to get selected color

    static GameObject pickerObject;
    static Transform pickerParentTrfm;
    static Color selectedColor;
    static Vector3 initPos;
    static SunSprite _srOverlay;

	/// <summary>
	/// Becomes true only when the open animation finishes, so Update ignores input until then.
	/// </summary>
	static bool shown = false;
	static float zPos = -500;

	private static ButtonS buttonBack;
	private static ButtonS buttonOk;
	static Transform colorWheel;
	static Transform gradientLine;
	static Transform colorWheelPicker;
	static Transform gradientLinePicker;

	static tk2dSprite wheelColor;
	static tk2dSprite wheelPickerColor;
	static tk2dSprite gradientLineColor;
	static tk2dSprite gradientPickerColor;

    static tk2dSprite[] samples = new tk2dSprite[5];

	/// <summary>
	/// Per-instance sizes read from the prefab's colliders in InitInstance.
	/// </summary>
	float gradientLineWidth;
	float colorWheelRadius;

	/// <summary>
	/// Current colour as HSV components in the 0–1 range that Color.HSVToRGB uses.
	/// </summary>
	static float hue;
	static float sature;
	static float value;

    bool goingToDestroy;
    bool hitToColorWheel;
    bool hitToGradientLine;
    static Action callbackColorSelect;

    /// <summary>
    /// goingToDestroy blocks a second close from later frames. Passing doInvoke false (the back
    /// button) skips the selection callback, though HSV is still saved.
    /// </summary>
    void DestroyPanel(bool doInvoke = true) {
		if (!goingToDestroy && pickerObject != null && shown) {
			goingToDestroy = true;
			PlayerPrefs.SetFloat("SelectedColorHue", hue);
			PlayerPrefs.SetFloat("SelectedColorSature", sature);
			PlayerPrefs.SetFloat("SelectedColorValue", value);
            pickerObject.transform.DOMove(initPos, .41f).OnComplete(
                () => {
                    shown = false;
                    Destroy(pickerObject);
                    if (callbackColorSelect != null & doInvoke) {
                        callbackColorSelect();
                    }
                });

			pickerObject.transform.DOScale(Vector3.zero, .4f);
			_srOverlay.DoFade(0, .4f, () => {
				Destroy(_srOverlay.gameObject);
			});
		}
	}

    /// <summary>
    /// startPos is the point the picker grows from and later shrinks back to.
    /// </summary>
    public static void Show(Transform parent, Vector2 startPos, Color initColor = new Color()) {
        initPos = new Vector3(startPos.x, startPos.y, zPos);
        if (pickerObject == null) {
			shown = false;
			pickerParentTrfm = parent;
			InitPicker(initColor);
		}
	}

	public static bool IsShown {
		get { 
			return shown && pickerObject != null;
		}
	}

	static void InitPicker(Color initColor = new Color()) {

		// The prefab must carry a ColorPicker component and the named children that InitInstance
		// looks up.
		pickerObject = Instantiate((GameObject)Resources.Load("Prefabs/Common/ColorPicker"));
		pickerObject.GetComponent<ColorPicker>().InitInstance(initColor);
		pickerObject.name = "ColorPicker";
		pickerObject.transform.SetParent(pickerParentTrfm);
    }

    void InitInstance(Color initColor = new Color()) {

        // A default Color() argument means no colour was given, so the last saved HSV, or fixed
        // defaults, is used instead.
        if (initColor == new Color()) {
            hue = PlayerPrefs.GetFloat("SelectedColorHue", 0.9540483f);
            sature = PlayerPrefs.GetFloat("SelectedColorSature", 0.6715336f);
            value = PlayerPrefs.GetFloat("SelectedColorValue", 0.883868f);
        } else {
            Color.RGBToHSV(initColor, out hue, out sature, out value);
        }

        pickerObject.transform.localScale = Vector3.zero;
        pickerObject.transform.position = initPos;

        var overlaySize = new Vector2(ScreenWidth, ScreenHeight);
        _srOverlay = TaskUtils.CreateOverlay(pickerParentTrfm, overlaySize, Color.clear, "PickerOverlay");
        _srOverlay.transform.position = new Vector3(0, 0, zPos + 1);

        colorWheel = pickerObject.transform.Find("ColorWheel");
        wheelColor = colorWheel.GetComponent<tk2dSprite>();
        colorWheelPicker = colorWheel.Find("WheelPicker");
        wheelPickerColor = colorWheelPicker.Find("Color").GetComponent<tk2dSprite>();

        gradientLine = pickerObject.transform.Find("GradientLine");
        gradientLineColor = gradientLine.GetComponent<tk2dSprite>();
        gradientLinePicker = gradientLine.Find("GradientPicker");
        gradientPickerColor = gradientLinePicker.Find("Color").GetComponent<tk2dSprite>();

        // Removing the handle's colliders lets a press on the handle reach the GradientLine
        // collider, which is what Update checks for.
        Destroy(gradientLinePicker.Find("Color").GetComponent<BoxCollider>());
        Destroy(gradientLinePicker.GetComponent<BoxCollider>());
        buttonBack = transform.Find("closeBtn").GetComponent<ButtonS>();
        buttonOk = transform.Find("okBtn").GetComponent<ButtonS>();

        for(int i = 0; i < 5; i++) {
			samples[i] = pickerObject.transform.Find("Sample" + (i+1)).GetComponent<tk2dSprite>();
		}

		gradientLineWidth = gradientLine.GetComponent<BoxCollider>().size.x;
		colorWheelRadius = colorWheel.GetComponent<SphereCollider>().radius;

		// Value 1 maps to the left end and 0 to the right; for example, value 0.25 gives x = -w/2
		// + 0.75w = 0.25w.
		gradientLinePicker.localPosition = new Vector3(-gradientLineWidth/ 2 + gradientLineWidth * (1 - value), 0, -1);
		// The hue angle is measured clockwise from up (sin for x, cos for y) and saturation scales
		// the radius; for example, hue 0.25 with full saturation puts the handle on the right rim.
		colorWheelPicker.localPosition = new Vector3(colorWheelRadius * sature * Mathf.Sin(Mathf.Deg2Rad * hue * 360),
														colorWheelRadius * sature * Mathf.Cos(Mathf.Deg2Rad * hue * 360), -1);
        Colorize();
        transform.DOMove(new Vector3(0, 0, zPos), .5f).SetEase(Ease.OutSine);
		transform.DOScale(Vector3.one, .5f).SetEase(Ease.OutSine).OnComplete(
			() => {
				shown = true;
			});
		_srOverlay.DoFade(.5f);
	}

	static void Colorize () {
		Color c = Color.HSVToRGB(hue, sature, value);
		wheelPickerColor.color = c;
		gradientPickerColor.color = c;
		// The gradient line shows the current hue and saturation at full brightness, and the wheel
		// is tinted a grey taken from the current value.
		gradientLineColor.color = Color.HSVToRGB(hue, sature, 1f);
		wheelColor.color = Color.HSVToRGB(0, 0, value);
		samples[0].color = c;
		// Samples 1 and 3 shift hue forward by .07 or .14, and samples 2 and 4 shift it back,
		// wrapping around 1; for example, hue .95 gives sample 1 hue .02. Saturation and value are
		// nudged and held within 0 and 1.
		samples[1].color = Color.HSVToRGB(hue < .93f ? hue + .07f : hue - .93f,
			sature > .05 ? sature - .05f : 0,
			value > .01f ?  value - .01f : 0);
		samples[3].color = Color.HSVToRGB(hue < .86f ? hue + .14f : hue - .86f,
			sature > .1 ? sature - .01f : 0,
			value > .02f ?  value - .02f : 0);
		samples[2].color = Color.HSVToRGB(hue > .07f ? hue - .07f : hue + .93f,
			sature < .95 ? sature + .05f : 1,
			value < .99f ? value + .01f : 1);
		samples[4].color = Color.HSVToRGB(hue > .14f ? hue - .14f : hue + .86f,
			sature < .9 ? sature + .1f : 1,
			value < .98f ? value + .02f : 1);
	}

	public static Color SelectedColor {
		get {
			return Color.HSVToRGB(hue, sature, value);
		}
	}

	void Update () {
		if (!IsShown) {
			return;
		}

		if (goingToDestroy) {
			return;
		}
		// input controll
		if (InputS.GetMouseButtonDown(0)) {
			RaycastHit hit;
			Physics.Raycast(mainCamera.ScreenPointToRay(InputS.mousePosition), out hit, RayDistance);
			if (hit.collider != null) {
				if (hit.collider.gameObject.name == "ColorWheel") {
					hitToColorWheel = true;
				} else if (hit.collider.gameObject.name == "GradientLine") {
					hitToGradientLine = true;
				}
				// A press on the overlay outside the picker closes it and invokes the callback.
				if (hit.collider.gameObject.name == "PickerOverlay") {
					DestroyPanel();
				}
			}
		}
		if (InputS.GetMouseButton(0)) {
			// color wheele picker
			if (hitToColorWheel && colorWheelPicker != null) {
				var dirCam = mainCamera.ScreenToWorldPoint(InputS.mousePosition);
				// Atan2 of centre minus pointer, plus 180, gives the pointer's clockwise angle
				// from up in 0–360. For example, a pointer straight to the right gives atan2(-d,
				// 0) = -90, plus 180, which is 90.
				var angle = Mathf.Rad2Deg * (float)Math.Atan2(colorWheel.position.x - dirCam.x,
						colorWheel.position.y - dirCam.y) + 180;
				var origPos = colorWheelPicker.position;

				// Outside the wheel the handle is clamped to the rim, so saturation tops out at 1.
				if (Vector2.Distance(colorWheel.position, dirCam) >= colorWheelRadius) {
					colorWheelPicker.position = new Vector3(colorWheel.position.x + Mathf.Sin(Mathf.Deg2Rad * angle) * colorWheelRadius,
						colorWheel.position.y + Mathf.Cos(Mathf.Deg2Rad * angle) * colorWheelRadius,
						origPos.z);
				} else {
					colorWheelPicker.position = new Vector3(dirCam.x, dirCam.y, origPos.z);
				}
				hue = angle/360;
				sature = Vector2.Distance(colorWheel.position, colorWheelPicker.position)/colorWheelRadius;

				Colorize();
			}

			if (hitToGradientLine && gradientLinePicker != null) {
				var dirCam = mainCamera.ScreenToWorldPoint(InputS.mousePosition);
				// Drags beyond half the line width leave the handle and value unchanged; the value
				// formula inverts the one in InitInstance.
				if (Mathf.Abs(dirCam.x) < gradientLineWidth/2) {
					gradientLinePicker.localPosition = new Vector3(dirCam.x, 0, -1);
					value = 1 - (gradientLinePicker.localPosition.x + gradientLineWidth/2) / gradientLineWidth;
					Colorize();
				}
			}
		}
		// Releasing the button ends any drag, so the next press must hit the wheel or line again.
		if (InputS.GetMouseButtonUp(0)) {
			hitToColorWheel = false;
			hitToGradientLine = false;
		}
		// button sample controll
		if (buttonBack != null && buttonBack.IsUpCheckOnce)
		{
			DestroyPanel(false);
        } else if (buttonOk != null && buttonOk.IsUpCheckOnce)
		{
			DestroyPanel();
		}
		// Only samples 1–4 are clickable; sample 0 shows the current colour. Picking one reloads
		// HSV and repositions both handles, and the early return skips the remaining swatches this
		// frame.
		for(int i = 1; i < 5; i++) {
			if (samples[i] != null && samples[i].GetComponent<ButtonS>().IsUpCheckOnce) {
				Color.RGBToHSV(samples[i].color, out hue, out sature, out value);
				gradientLinePicker.localPosition = new Vector3(-gradientLineWidth/ 2 + gradientLineWidth * (1 - value), 0, -1);
				colorWheelPicker.localPosition = new Vector3(colorWheelRadius * sature * Mathf.Sin(Mathf.Deg2Rad * hue * 360),
					colorWheelRadius * sature * Mathf.Cos(Mathf.Deg2Rad * hue * 360), -1);
				Colorize();

				return;

			}
		}

	}

	/// <summary>
	/// Only one callback is kept; each call replaces the previous one.
	/// </summary>
	public static void SubscribeToColorSelect(Action action) {
		callbackColorSelect = action;
	}

}
}
