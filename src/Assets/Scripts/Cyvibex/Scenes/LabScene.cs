/*
 * Runs a laboratory screen in which a four-part animated machine (an icon box and three stages)
 * plays an intro chain, then lets the player tap parts to move them forward or back, with lamps
 * that follow each part's Spine track. The base scene feeds texts, images and skeletons through
 * the SetText, SetImage and SetSpineGO overrides before InitScene, which builds the buttons,
 * header and donation texts and starts the intro and lamp coroutines. Update handles taps, the
 * idle timer that shows the help digits and hand helper, and the button flow: continue opens a
 * captcha, a passed captcha shrinks the scene to show the donate and no buttons, and the donate or
 * close buttons end the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Cyvibex.Events;
using Cyvibex.Handlers;
using Cyvibex.IO;
using Cyvibex.L10n;
using Cyvibex.Models;
using Cyvibex.Models.Tasks;
using Cyvibex.Models.TaskParts;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using UnityEngine;
using Spine.Unity;
using Spine;


namespace Cyvibex.Scenes
{
    /// <summary>
	/// LabScene
	/// </summary>

	public class LabScene : SystemScene
	{
		#region implemented abstract members of AreaScene

		/// <summary>
		/// Scene key passed to the base class; it must stay as shown for this scene to be found.
		/// </summary>
		protected override string sceneName()
		{
			return "labScene";
		}

		private string headerTxt = "Laboratory";
		private string continueBtnTxt = "Continue";
		/// <summary>
		/// Each text field holds a default that SetText keeps when the matching localized entry is
		/// empty.
		/// </summary>
		private string donateConfirmTxt = "Want to";
		/// <summary>
		/// Three alternative donation explanations; InitScene shows one, picked by a rotating index
		/// kept in PlayerPrefs.
		/// </summary>
		private string[] donateExplainTxt = new string[3];
		private int donateExplainTxtIdx;


		/// <summary>
		/// Static, so the setting outlives any one scene instance; when false, InitScene hides the
		/// continue button.
		/// </summary>
		public static bool DonationMode { get => donationMode; set => donationMode = value; }
		private static bool donationMode = true;

		private MeshRenderer background, banner, scientist;
		private GameObject machineObj;
		private ButtonS_UI continueBtn, backBtn, donateConfirmBtn, noBtn;
		private SpineAnim iconBoxAnim;
		private SpineAnim stage1Anim;
		private SpineAnim stage2Anim;
		private SpineAnim stage3Anim;
		private storyFrame[] movCamFrames;
		private List<MeshRenderer> helpDigits = new List<MeshRenderer>();

		/// <summary>
		/// Factor the background shrinks to when the donate view opens, computed in SetImage and
		/// reused by InitScene to size the donation text.
		/// </summary>
		private float backgroundScaleTo;
		private string donateConfirmTxt_keyFrame = "DONATE_EXPLAIN";
		private string introTxt_keyFrame = "INTRO";
		/// <summary>
		/// Vertical offset shared by the background, the machine and the layout math in InitScene
		/// and ScaleScene, so they stay aligned.
		/// </summary>
		private float defaultYShift = -22f;
		/// <summary>
		/// Rest positions and scale recorded at creation; ScaleScene tweens back to them when the
		/// donate view closes.
		/// </summary>
		private Vector3 defaultBannerPos, defaultScientistPos, defaultMachinePos, defaultMachineScale;

		protected override void SetText(storyImage storyImg)
		{
			// Each case keeps the current default when the localized text is empty.
			switch (storyImg.key)
			{
				case keyTitle:
					headerTxt = string.IsNullOrEmpty(storyImg.textContent) ? headerTxt : storyImg.textContent;
					break;

				case "BUTTON_OK":
					continueBtnTxt = string.IsNullOrEmpty(storyImg.textContent) ? continueBtnTxt : storyImg.textContent;
					break;

				case "BUTTON_DONATE":
					donateConfirmTxt = string.IsNullOrEmpty(storyImg.textContent) ? donateConfirmTxt : storyImg.textContent;
					break;

				case "DONATE_INFO0":
					// The DONATE_INFO fallbacks chain: an empty INFO1 copies INFO0 and an empty
					// INFO2 copies INFO1, so the result is only as intended if the keys arrive in
					// order 0, 1, 2.
					donateExplainTxt[0] = string.IsNullOrEmpty(storyImg.textContent) ? "Explain of donation" : storyImg.textContent;
					break;

				case "DONATE_INFO1":
					donateExplainTxt[1] = string.IsNullOrEmpty(storyImg.textContent) ? donateExplainTxt[0] : storyImg.textContent;
					break;

				case "DONATE_INFO2":
					donateExplainTxt[2] = string.IsNullOrEmpty(storyImg.textContent) ? donateExplainTxt[1] : storyImg.textContent;
					break;

				default:
					break;
			}
		}

		protected override void SetBubbles(Task.Area areaData, int i)
		{
			// This scene uses no bubbles, so the area object handed in is destroyed at once.
			bubbleObj = areaData.oArea;
			Destroy(bubbleObj);
		}

		protected override void SetImage(Texture2D texture, storyImage storyImg, int i)
		{
			Vector2 size;
			// The image index picks the role: 7 is the background, 12 the banner, 13 the
			// scientist, and every other index becomes a help digit.
			if (i == 7)
			{
				#region set panel for background
				// Fits the background to screen height with 5 percent overscan; e.g. a 4:3 texture
				// on a 1280-high screen gives 1792 by 1344.
				size = new Vector2(CyvibexController.ScreenHeight * texture.width / texture.height, CyvibexController.ScreenHeight) * 1.05f;
				background = TaskUtils.CreateSpriteQuad(texture, size, null, "").GetComponent<MeshRenderer>();
				background.name = "Background";
				background.transform.SetParent(transform);
				background.transform.localPosition = new Vector3(0, defaultYShift, -1f);
				// Width ratio clamped to 0.57..1; with the 1792-wide background on a 720-wide
				// screen, 720/1792 is about 0.40, so the clamp yields 0.57.
				backgroundScaleTo = Mathf.Clamp(CyvibexController.ScreenWidth / background.bounds.size.x, 0.57f, 1);
				// The collider lets a tap on the background hit the raycast in Update, which
				// restores the full-size scene.
				background.gameObject.AddComponent<BoxCollider>();
				#endregion
			}
			else if (i == 12)
			{ //banner
				size = new Vector2(texture.width, texture.height) * 0.5f;
				banner = TaskUtils.CreateSpriteQuad(texture, size, null, "").GetComponent<MeshRenderer>();
				banner.name = "Banner";
				banner.transform.SetParent(transform);
				// Pins the banner's top edge 30 units below the top of the screen.
				defaultBannerPos = new Vector3(0f, (CyvibexController.ScreenHeight / 2) - (size.y / 2) - 30, -1.1f);
				banner.transform.localPosition = defaultBannerPos;
			}
			else if (i == 13)
			{ //scientist
				size = new Vector2(texture.width, texture.height) * 0.5f;
				scientist = TaskUtils.CreateSpriteQuad(texture, size, null, "").GetComponent<MeshRenderer>();
				scientist.name = "Scientist";
				scientist.transform.SetParent(transform);
				// Aligns the scientist's right edge with the right screen edge.
				defaultScientistPos = new Vector3((CyvibexController.ScreenWidth / 2) - (size.x / 2), -50f, -1.2f);
				scientist.transform.localPosition = defaultScientistPos;
			}
			else
			{ //texts
				size = new Vector2(200f, 200f);
				MeshRenderer mesh = TaskUtils.CreateSpriteQuad(texture, size, null, "").GetComponent<MeshRenderer>();
				mesh.name = "help" + i.ToString();
				mesh.transform.SetParent(transform);
				// Help digits start fully transparent; ShowHelpDigits fades them in one at a time.
				mesh.material.color = new Color(1f, 1f, 1f, 0f);
				helpDigits.Add(mesh);
			}
		}

		protected override void SetSpineGO(GameObject[] oSceletons, SpineLoader.cSkeleton[] skeletons)
		{
			skeletonObjs = oSceletons;

			// Parent for all skeletons and, later, the help digits, so ScaleScene can move and
			// scale the whole machine as one.
			machineObj = new GameObject("Machine");
			machineObj.transform.SetParent(transform);
			defaultMachinePos = new Vector3(0f, -125f + defaultYShift, -15f);
			machineObj.transform.localPosition = defaultMachinePos;

			string anim_name = "backward_idle";

			float scale = 0.52f;
			for (int j = 0; j < skeletonObjs.Length; j++)
			{
				skeletonObjs[j].transform.SetParent(machineObj.transform);
				// Colliders are added so taps on each part can be told apart by object name in
				// Update.
				skeletonObjs[j].transform.localScale *= scale;
				skeletonObjs[j].AddComponent<MeshCollider>();
			}

			if (skeletonObjs != null && skeletonObjs.Length > 0)
			{
				// Array slots 0 to 3 become icon_box, stage1, stage2, stage3; these names are what
				// Update and SwitchSpineState switch on.
				skeletonObjs[0].name = "icon_box";
				skeletonObjs[0].transform.localPosition = new Vector3(-111f, -190f, -1f);
				iconBoxAnim.anim = skeletonObjs[0].GetComponent<SkeletonAnimation>();
				// Unity's integer Random.Range excludes the upper bound, so with 4 skins this
				// picks skin1 to skin3.
				iconBoxAnim.anim.skeleton.SetSkin("skin" + UnityEngine.Random.Range(1, iconBoxAnim.anim.skeleton.data.skins.Count).ToString());
				iconBoxAnim.anim.skeleton.SetSlotsToSetupPose();
				iconBoxAnim.anim.state.SetAnimation(0, anim_name, true);
				// Track 1 carries the lamp, track 2 a looping extra effect; track 0 is the motion
				// that SwitchSpineState and LampLogic read.
				iconBoxAnim.anim.state.SetAnimation(1, "lamp_off", false).MixDuration = 0.1f;
				iconBoxAnim.anim.state.SetAnimation(2, "box_shake", true);
				iconBoxAnim.anim.timeScale = 1;
				iconBoxAnim.anim.state.Event += SpineSoundEvents;
				iconBoxAnim.animToConnect = null;
				iconBoxAnim.state = AnimStates.backwardIdle;

				if (skeletonObjs.Length > 1 && skeletonObjs[1] != null)
				{
					skeletonObjs[1].name = "stage1";
					skeletonObjs[1].transform.localPosition = new Vector3(-170f, -25f, -1f);
					stage1Anim.anim = skeletonObjs[1].GetComponent<SkeletonAnimation>();
					stage1Anim.anim.state.SetAnimation(0, anim_name, true);
					stage1Anim.anim.timeScale = 1;
					stage1Anim.anim.state.Event += SpineSoundEvents;
					// animToConnect links each stage to the part before it (stage1 to icon box,
					// stage2 to stage1, stage3 to stage2); a stage may only advance when that part
					// has arrived.
					stage1Anim.animToConnect = iconBoxAnim.anim;
					stage1Anim.state = AnimStates.backwardIdle;
				}

				if (skeletonObjs.Length > 2 && skeletonObjs[2] != null)
				{
					skeletonObjs[2].name = "stage2";
					skeletonObjs[2].transform.localPosition = new Vector3(137.5f, -33.5f, -0.9f);
					stage2Anim.anim = skeletonObjs[2].GetComponent<SkeletonAnimation>();
					stage2Anim.anim.state.SetAnimation(0, anim_name, true);
					stage2Anim.anim.state.SetAnimation(1, "lamp_off", false).MixDuration = 0.1f;
					stage2Anim.anim.state.SetAnimation(2, "smoke", true);
					stage2Anim.anim.timeScale = 1;
					stage2Anim.anim.state.Event += SpineSoundEvents;
					stage2Anim.animToConnect = stage1Anim.anim;
					stage2Anim.state = AnimStates.backwardIdle;
				}

				if (skeletonObjs.Length > 3 && skeletonObjs[3] != null)
				{
					skeletonObjs[3].name = "stage3";
					skeletonObjs[3].transform.localPosition = new Vector3(-171f, 217f, -1.1f);
					stage3Anim.anim = skeletonObjs[3].GetComponent<SkeletonAnimation>();
					stage3Anim.anim.skeleton.SetSkin("icon" + UnityEngine.Random.Range(1, stage3Anim.anim.skeleton.data.skins.Count).ToString());
					stage3Anim.anim.skeleton.SetSlotsToSetupPose();
					stage3Anim.anim.state.SetAnimation(0, anim_name, true);
					stage3Anim.anim.state.SetAnimation(1, "lamp_off", false).MixDuration = 0.1f;
					stage3Anim.anim.timeScale = 1;
					stage3Anim.anim.state.Event += SpineSoundEvents;
					stage3Anim.animToConnect = stage2Anim.anim;
					stage3Anim.state = AnimStates.backwardIdle;
				}
			}

			// Machine scale shrinks on narrower screens: with safeAspect 0.5625 it is 1 - 0.1875 *
			// 0.7, about 0.869; at 0.75 it is exactly 1.
			float mscale = 1f - ((0.75f - CyvibexController.safeAspect) * 0.7f);
			defaultMachineScale = new Vector3(mscale, mscale, 1f);
			machineObj.transform.localScale = defaultMachineScale;

			base.SetSpineGO(oSceletons, skeletons);
		}

		protected override void InitScene()
		{
			// Voice frames are read only for voiced system scenes; otherwise movCamFrames stays
			// null when passed to PlayKeyAudio.
			if (isVoiceSystemScenes)
			{
				var ts1 = (TaskAnimatedStory)CurrentTask;
				if (ts1 != null)
				{
					movCamFrames = new storyFrame[ts1.FramesData.Length];
					movCamFrames = ts1.FramesData;
				}
			}

			GameObject barBlack = TaskUtils.CreateSpriteQuad(new Texture2D(2, 2, TextureFormat.RGB24, false, false), new Vector2(CyvibexController.ScreenWidth, CyvibexController.ScreenHeight));
			barBlack.transform.SetParent(transform);
			barBlack.transform.localPosition = new Vector3(0f, 0f, -0.05f);

			#region delete loader
			if (oWorkArea != null)
			{
				Destroy(oWorkArea);
			}
			#endregion

			#region continueButton
			continueBtn = ButtonS_UI.CreateButtonS(transform, new Vector3(0f, -CyvibexController.ScreenHeight * 0.44f, -10), CyvibexController.ButtonTypes.NoIcon, new Vector2(270f, 60f), CyvibexController.ButtonColors.Blue,
												   continueBtnTxt, 0, 45);
			continueBtn.name = "buttonContinue";
			// Buttons are created with a near-zero Y scale so they stay hidden until a DOScale
			// tween grows them.
			continueBtn.transform.localScale = new Vector3(0.8f, CyvibexController.nearZeroVector.y, CyvibexController.nearZeroVector.z);
			if (!donationMode) continueBtn.gameObject.SetActive(false);
			#endregion

			#region donateConfirmButton
			// Each of the paired buttons takes up to half of 85 percent of the width, clamped to
			// 200..270; a 720-wide screen gives 306, clamped to 270.
			var sizeBtn = new Vector2(Mathf.Clamp((CyvibexController.ScreenWidth * 0.85f) / 2, 200f, 270f), 60f);
			donateConfirmBtn = ButtonS_UI.CreateButtonS(transform, new Vector3(CyvibexController.ScreenWidth / 4, -CyvibexController.ScreenHeight * 0.44f, -10f), CyvibexController.ButtonTypes.NoIcon, sizeBtn, CyvibexController.ButtonColors.Yellow,
												  donateConfirmTxt, 0, 45);
			donateConfirmBtn.name = "buttonConfirm";
			donateConfirmBtn.transform.localScale = new Vector3(0.8f, CyvibexController.nearZeroVector.y, CyvibexController.nearZeroVector.z);
			#endregion

			#region noButton
			noBtn = ButtonS_UI.CreateButtonS(transform, new Vector3(-CyvibexController.ScreenWidth / 4, -CyvibexController.ScreenHeight * 0.44f, -10f), CyvibexController.ButtonTypes.NoIcon, sizeBtn, CyvibexController.ButtonColors.Red,
												  L10n.Localization.Translate("No"), 0, 45);
			noBtn.name = "buttonNo";
			noBtn.transform.localScale = new Vector3(0.8f, CyvibexController.nearZeroVector.y, CyvibexController.nearZeroVector.z);
			#endregion

			#region backButton
			backBtn = ButtonS_UI.CreateButtonS(transform, new Vector3((CyvibexController.ScreenWidth / 2) - CyvibexController.padding * 7 / 3, (CyvibexController.ScreenHeight / 2) - CyvibexController.padding * 7 / 3, -50f), CyvibexController.ButtonTypes.Close, CyvibexController.ButtonColors.Blue, "", 0);
			backBtn.name = "buttonBack";
			backBtn.transform.localScale = CyvibexController.nearZeroVector;
			#endregion

			#region header text
			// The header is parented to the banner, so the banner must already exist; it comes
			// from SetImage index 12.
			ISunText headerText = UTextCreate.CreateUiTextGO(banner.gameObject, "HeaderText", true);
			var textSize = new Vector2(banner.bounds.size.x, 60f);
			headerText.TextContainerSize = textSize;
			headerText.canvasOverrideSorting = true;
			headerText.FontSize(28, 25);
			headerText.color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Black] * new Vector4(1f, 1f, 1f, 0.9f);
			headerText.transf.localPosition = new Vector3(0f, -banner.bounds.size.y / 2 * 0.92f + textSize.y / 2, -0.05f);
			headerText.text = headerTxt;
			#endregion

			#region donate text
			// The stored index rotates the explanation on each visit: a stored 2 shows text 2 and
			// saves 3, and the next visit reads 3, resets it to 0 and saves 1.
			donateExplainTxtIdx = PlayerPrefs.GetInt("donateExplainTxtIdx", UnityEngine.Random.Range(0, 3));
			if (donateExplainTxtIdx > 2) donateExplainTxtIdx = 0;
			ISunText donateText = UTextCreate.CreateUiTextGO(gameObject, "DonateText", true);
			// Height of the strip freed below the shrunken background, by the same formula
			// ScaleScene uses to raise it, so the text fits there.
			float backgroundDistY = (CyvibexController.ScreenHeight * (1 - backgroundScaleTo) / 2) + defaultYShift * backgroundScaleTo;
			float posY;
			textSize = new Vector2(CyvibexController.ScreenWidth * 0.91f, backgroundDistY * 2 - 60f - 0.03f * CyvibexController.ScreenHeight);
			donateText.TextContainerSize = textSize;
			donateText.canvasOverrideSorting = true;
			donateText.FontSize(24, 14);
			donateText.color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Black] * new Vector4(1f, 1f, 1f, 0.9f);
			donateText.alignment = TextAnchor.UpperLeft;
			posY = -CyvibexController.ScreenHeight / 2 + backgroundDistY + 60f - 0.015f * CyvibexController.ScreenHeight;
			donateText.transf.localPosition = new Vector3(0f, posY, -0.1f);
			donateText.text = donateExplainTxt[donateExplainTxtIdx];
			// On wider screens, a text longer than 150 characters is split into two side-by-side
			// columns at the word midpoint.
			if (CyvibexController.safeAspect > 0.68f && donateExplainTxt[donateExplainTxtIdx].Length > 150)
			{
				ISunText donateText2 = UTextCreate.CreateUiTextGO(gameObject, "DonateText2", true);
				textSize = new Vector2(donateText.TextContainerSize.x / 2, donateText.TextContainerSize.y);
				donateText.TextContainerSize = donateText2.TextContainerSize = textSize;
				donateText2.canvasOverrideSorting = true;
				donateText2.FontSize(24, 14);
				donateText2.color = donateText.color;
				donateText.alignment = donateText2.alignment = TextAnchor.UpperLeft;
				posY = donateText.transf.localPosition.y;
				donateText.transf.localPosition = new Vector3(-CyvibexController.ScreenWidth / 4, posY, donateText.transf.localPosition.z);
				donateText2.transf.localPosition = new Vector3(-donateText.transf.localPosition.x, posY, donateText.transf.localPosition.z);
				string[] array = donateExplainTxt[donateExplainTxtIdx].Split(TextUtils.spaceChar);
				string[] txtLines = new string[2];
				// Integer halving puts the smaller half first; 31 words give 15 in the left column
				// and 16 in the right.
				for (int i = 0; i < array.Length / 2; i++) txtLines[0] += array[i] + " ";
				for (int i = array.Length / 2; i < array.Length; i++) txtLines[1] += array[i] + " ";
				donateText.text = txtLines[0].TrimStart(TextUtils.spaceNewLine).TrimEnd(TextUtils.spaceNewLine);
				donateText2.text = txtLines[1].TrimStart(TextUtils.spaceNewLine);
				// Both columns take the smaller of the two font sizes so they read as one block.
				if (donateText.fontSize > donateText2.fontSize) donateText.FontSize(donateText2.fontSize);
				else donateText2.FontSize(donateText.fontSize);
			}

			// The pre-increment index stays in the field, now one higher than the text shown, and
			// this value is what the close events report.
			PlayerPrefs.SetInt("donateExplainTxtIdx", ++donateExplainTxtIdx);
			#endregion

			if (helpDigits.Count > 0)
			{
				// The first four digits move under the machine so they follow its scale and
				// position.
				for (int d = 0; d < 4; d++) helpDigits[d].transform.SetParent(machineObj.transform);
				helpDigits[0].transform.localPosition = new Vector3(101f, -115f, -10f);
				helpDigits[1].transform.localPosition = new Vector3(-175f, 67f, -10f);
				helpDigits[2].transform.localPosition = new Vector3(147f, 70f, -10f);
				helpDigits[3].transform.localPosition = new Vector3(-175f, 285f, -10f);
			}

			// The intro runs at 1.5 times speed; LampLogic runs every frame for the life of the
			// scene.
			StartCoroutine(InitSpineAnimIE(1.5f));
			StartCoroutine(LampLogic());

			#region Init ambient voice
			TEventObjectAudio sndUniversalObj = soundsList.Find(s => s.title == "ambient");
			if (!string.IsNullOrEmpty(sndUniversalObj.audioPath))
			{
				// The loaded ambient clip replaces any existing voiceOverAudio4BibleHint source
				// and loops on the second voice group.
				Storage.GetAudioSource(sndUniversalObj.audioPath, delegate (StreamingAudioSourceInterop source)
				{
					if (CyvibexController.voiceOverAudio4BibleHint.audioSource != null)
					{
						CyvibexController.voiceOverAudio4BibleHint.audioSource.Destroy();
					}
					CyvibexController.voiceOverAudio4BibleHint.audioSource = source;
					if (source != null)
					{
						CyvibexController.voiceOverAudio4BibleHint.audioSource.loop = true;
						CyvibexController.voiceOverAudio4BibleHint.audioSource.outputGroup = CyvibexController.soundControl.voiceGroup2;
						CyvibexController.voiceOverAudio4BibleHint.audioSource.Play();
					}
				});
			}
			#endregion

			_loaded = true;
		}

		private void SpineSoundEvents(TrackEntry trackEntry, Spine.Event e)
		{
			// Gives each Spine event the sound whose title matches the event name, or an empty
			// path when none matches, at full volume.
			var sndEvent = soundsList.Find(s => s.title == e.Data.Name);
			e.Data.AudioPath = (sndEvent != null) ? sndEvent.audioName : "";
			e.Data.Volume = 1f;
		}

		private void SwitchLamp(SkeletonAnimation animation, bool state = false, bool blink = false)
		{
			// The lamp lives on track 1; its current animation name tells whether it is on,
			// blinking or off.
			var te = animation.state.GetCurrent(1);
			bool lampState = (te != null) ? te.Animation.name == "lamp_on" : false;
			bool blinkState = (te != null) ? te.Animation.name == "lamp_blink" : false;
			// Returns early if the lamp already matches; e.g. asking for on with no blink while
			// lamp_on plays does nothing, and asking for blink while lamp_blink plays does
			// nothing.
			if (lampState == state && blink == blinkState) return;
			if (blink == blinkState && blink) return;
			if (state)
			{
				// Only the blink animation loops; lamp_on and lamp_off play once and hold.
				animation.state.SetAnimation(1, blink ? "lamp_blink" : "lamp_on", blink).MixDuration = 0.1f;
			}
			else
			{
				animation.state.SetAnimation(1, "lamp_off", false).MixDuration = 0.1f;
			}
		}

		private IEnumerator LampLogic()
		{
			// Polled every frame: each lamp follows the track-0 animation of the part it signals.
			while (true)
			{
				var te1 = iconBoxAnim.anim.state.GetCurrent(0);
				// The icon box lamp lights in the last 0.7 s of its forward move and goes out on
				// connect or backward.
				if (te1.Animation.name == "forward" && te1.TrackTime > te1.AnimationEnd - 0.7f)
				{
					SwitchLamp(iconBoxAnim.anim, true);
				}
				else if (te1.Animation.name == "connect" || te1.Animation.name == "backward")
				{
					SwitchLamp(iconBoxAnim.anim, false);
				}

				var te2 = stage1Anim.anim.state.GetCurrent(0);
				// The stage2 lamp mirrors stage1: on while stage1 is arrived or connecting, off
				// when it moves back or when both rest in backward_idle.
				if (te2.Animation.name == "forward_idle" || te2.Animation.name == "connect")
				{
					SwitchLamp(stage2Anim.anim, true);
				}
				else if (te2.Animation.name == "backward")
				{
					SwitchLamp(stage2Anim.anim, false);
				}
				else if (te2.Animation.name == "backward_idle" && stage2Anim.anim.state.GetCurrent(0).Animation.name == "backward_idle")
				{
					SwitchLamp(stage2Anim.anim, false);
				}

				var te3 = stage2Anim.anim.state.GetCurrent(0);
				var te4 = stage3Anim.anim.state.GetCurrent(0);
				// The stage3 lamp lights once stage2's forward_idle track time passes 1.3 s before
				// its end, and blinks if stage3 is itself already in forward_idle.
				if (te3.Animation.name == "forward_idle" && te3.TrackTime > te3.AnimationEnd - 1.3f)
				{
					SwitchLamp(stage3Anim.anim, true, te4.Animation.name == "forward_idle");
				}
				else if (te3.Animation.name == "backward")
				{
					SwitchLamp(stage3Anim.anim, false);
					SwitchLamp(stage2Anim.anim, false);
				}
				else if (te3.Animation.name == "backward_idle")
				{
					SwitchLamp(stage3Anim.anim, false);
				}
				yield return null;
			}
		}

		private IEnumerator SwitchSpineStateIE(SkeletonAnimation animation)
		{
			// Waits on the track entry current at the call, then switches to the idle loop that
			// matches the finished move.
			TrackEntry tE = animation.state.GetCurrent(0);
			while (tE.TrackTime < tE.AnimationEnd) yield return null;
			switch (tE.Animation.name)
			{
				case "forward":
					animation.state.SetAnimation(0, "forward_idle", true);
					break;
				case "backward":
				case "connect":
				case "dummy":
					animation.state.SetAnimation(0, "backward_idle", true);
					break;
				default:
					break;
			}
			yield return null;
		}

		/// <summary>
		/// Pairs a part's skeleton with the one it connects from, plus a coarse state label.
		/// </summary>
		struct SpineAnim
		{
			public SkeletonAnimation anim;
			public SkeletonAnimation animToConnect;
			public AnimStates state;
		}

		enum AnimStates
		{
			forward,
			backward,
			forwardIdle,
			backwardIdle,
			connect
		}

		private void SwitchSpineState(SpineAnim spineAnim)
		{
			var te = spineAnim.anim.state.GetCurrent(0);
			// A part that cannot advance plays dummy, but only if its skeleton has an animation
			// whose name starts with dummy.
			var existDummy = spineAnim.anim.state.Data.skeletonData.animations.Exists(a => a.name.StartsWith("dummy"));
			switch (te.Animation.name)
			{
				case "backward_idle":
					// A stage advances only when its predecessor has arrived; the predecessor then
					// plays connect and drops back to backward_idle through SwitchSpineStateIE.
					if (spineAnim.anim.name == "stage1")
					{
						TrackEntry te_conn = stage1Anim.animToConnect.state.GetCurrent(0);
						// stage1 also accepts an icon box still in forward if it is within 0.76 s
						// of the end, the same lead the intro uses.
						if (te_conn.Animation.name == "forward_idle" ||
							(te_conn.Animation.name == "forward" && te_conn.TrackTime > te_conn.AnimationEnd - 0.76f))
						{
							stage1Anim.animToConnect.state.SetAnimation(0, "connect", false);
							StartCoroutine(SwitchSpineStateIE(stage1Anim.animToConnect));
							spineAnim.anim.state.SetAnimation(0, "forward", false);
							spineAnim.state = AnimStates.forward;
						}
						else if (existDummy)
						{
							spineAnim.anim.state.SetAnimation(0, "dummy", false);
						}
					}
					else if (spineAnim.anim.name == "stage2")
					{
						if (stage2Anim.animToConnect.state.GetCurrent(0).Animation.name == "forward_idle")
						{
							stage2Anim.animToConnect.state.SetAnimation(0, "connect", false);
							StartCoroutine(SwitchSpineStateIE(stage2Anim.animToConnect));
							spineAnim.anim.state.SetAnimation(0, "forward", false);
							spineAnim.state = AnimStates.forward;
						}
						else if (existDummy)
						{
							spineAnim.anim.state.SetAnimation(0, "dummy", false);
						}
					}
					else if (spineAnim.anim.name == "stage3")
					{
						if (stage3Anim.animToConnect.state.GetCurrent(0).Animation.name == "forward_idle")
						{
							stage3Anim.animToConnect.state.SetAnimation(0, "connect", false);
							StartCoroutine(SwitchSpineStateIE(stage3Anim.animToConnect));
							// Each new delivery to stage3 takes a fresh random icon skin.
							stage3Anim.anim.skeleton.SetSkin("icon" + UnityEngine.Random.Range(1, stage3Anim.anim.skeleton.data.skins.Count).ToString());
							stage3Anim.anim.skeleton.SetSlotsToSetupPose();
							spineAnim.anim.state.SetAnimation(0, "forward", false);
							spineAnim.state = AnimStates.forward;
						}
						else if (existDummy)
						{
							spineAnim.anim.state.SetAnimation(0, "dummy", false);
						}
					}
					else if (spineAnim.anim.name == "icon_box")
					{
						// The icon box has no predecessor, so a tap always sends it forward with a
						// new random skin.
						iconBoxAnim.anim.skeleton.SetSkin("skin" + UnityEngine.Random.Range(1, iconBoxAnim.anim.skeleton.data.skins.Count).ToString());
						iconBoxAnim.anim.skeleton.SetSlotsToSetupPose();
						spineAnim.anim.state.SetAnimation(0, "forward", false);
						spineAnim.state = AnimStates.forward;
					}
					else
					{
						spineAnim.anim.state.SetAnimation(0, "forward", false);
						spineAnim.state = AnimStates.forward;
					}
					break;
				case "forward_idle":
					// A tap on an arrived part sends it back.
					spineAnim.anim.state.SetAnimation(0, "backward", false);
					spineAnim.state = AnimStates.backward;
					break;
				default:
					break;
			}
			// Queues the return to an idle loop once whatever is now on track 0 finishes.
			StartCoroutine(SwitchSpineStateIE(spineAnim.anim));
		}

		private IEnumerator InitSpineAnimIE(float scaleTime = 1f)
		{
			// Plays the intro voice line while the machine runs its start chain.
			CyvibexController.voiceOverAudio.PlayKeyAudio(movCamFrames, introTxt_keyFrame);

			iconBoxAnim.anim.timeScale = scaleTime;
			stage1Anim.anim.timeScale = scaleTime;
			stage2Anim.anim.timeScale = scaleTime;
			stage3Anim.anim.timeScale = scaleTime;

			iconBoxAnim.anim.state.SetAnimation(0, "forward", false);
			TrackEntry tE = iconBoxAnim.anim.state.GetCurrent(0);
			while (tE.TrackTime < (tE.AnimationEnd - 0.76f)) yield return null;
			stage1Anim.anim.state.SetAnimation(0, "forward", false);

			while (tE.TrackTime < tE.AnimationEnd) yield return null;
			iconBoxAnim.anim.state.SetAnimation(0, "connect", false);
			iconBoxAnim.anim.state.GetCurrent(0).Complete += delegate (TrackEntry tEntry)
			{
				iconBoxAnim.anim.state.SetAnimation(0, "backward_idle", true);
			};

			tE = stage1Anim.anim.state.GetCurrent(0);
			while (tE.TrackTime < (tE.AnimationEnd - 1.05f)) yield return null;
			stage2Anim.anim.state.SetAnimation(0, "forward", false);

			while (tE.TrackTime < tE.AnimationEnd) yield return null;
			stage1Anim.anim.state.SetAnimation(0, "connect", false);
			stage1Anim.anim.state.GetCurrent(0).Complete += delegate (TrackEntry tEntry)
			{
				stage1Anim.anim.state.SetAnimation(0, "backward_idle", true);
			};

			tE = stage2Anim.anim.state.GetCurrent(0);
			while (tE.TrackTime < tE.AnimationEnd) yield return null;
			stage2Anim.anim.state.SetAnimation(0, "connect", false);
			stage2Anim.anim.state.GetCurrent(0).Complete += delegate (TrackEntry tEntry)
			{
				stage2Anim.anim.state.SetAnimation(0, "backward_idle", true);
			};

			stage3Anim.anim.state.SetAnimation(0, "forward", false);
			tE = stage3Anim.anim.state.GetCurrent(0);
			while (tE.TrackTime < tE.AnimationEnd) yield return null;
			// stage3 ends the intro parked in forward_idle.
			stage3Anim.anim.state.SetAnimation(0, "forward_idle", true);

			backBtn.transform.DOScale(Vector3.one, PERCENT_WIDTH_TO_MOVE_IN);

			continueBtn.transform.DOScale(Vector3.one, 0.4f);

			iconBoxAnim.anim.timeScale = 1;
			stage1Anim.anim.timeScale = 1;
			stage2Anim.anim.timeScale = 1;
			stage3Anim.anim.timeScale = 1;

			// Clearing _init lets Update start counting idle time.
			_init = false;

			yield return null;
		}

		private Coroutine helpDigitsCo;

		private IEnumerator ShowHelpDigits()
		{
			// Each digit fades to 0.6 over 0.5 s, and the next starts 1.5 s later, so the cycle
			// takes about 6 s.
			float speedCoef = 0.5f;
			helpDigits[0].material.DOFade(0.6f, speedCoef);
			yield return new WaitForSeconds(1.5f);
			helpDigits[0].material.DOFade(0f, speedCoef);
			helpDigits[1].material.DOFade(0.6f, speedCoef);
			yield return new WaitForSeconds(1.5f);
			helpDigits[1].material.DOFade(0f, speedCoef);
			helpDigits[2].material.DOFade(0.6f, speedCoef);
			yield return new WaitForSeconds(1.5f);
			helpDigits[2].material.DOFade(0f, speedCoef);
			helpDigits[3].material.DOFade(0.6f, speedCoef);
			yield return new WaitForSeconds(1.5f);
			helpDigits[3].material.DOFade(0f, speedCoef);
			helpDelay = 5;
			// Clearing the handle lets Update count idle time again.
			yield return helpDigitsCo = null;
		}

		private void HideHelpDigits()
		{
			foreach (MeshRenderer mR in helpDigits)
			{
				// Kills running fades first so a half-finished fade-in cannot override the
				// fade-out.
				DOTween.Kill(mR.material);
				mR.material.DOFade(0f, PERCENT_WIDTH_TO_MOVE_IN);
			}
			// After the user interrupts the hint, the next one waits 14 s instead of 5.
			helpDelay = 14;
		}

		private void ScaleScene(bool doScale)
		{
			float speedCoef = 0.5f;
			// doScale true shrinks the background and raises it to open space for the donation
			// text and buttons; false restores the recorded defaults.
			var scale = doScale ? backgroundScaleTo : 1;

			background.transform.DOScale(Vector3.one * scale, speedCoef);
			// With screen height 1280 and scale 0.57: 1280 * 0.43 / 2 + -22 * 0.57, about 262.7
			// units up.
			background.transform.DOLocalMoveY(CyvibexController.ScreenHeight * (1 - scale) / 2 + defaultYShift * scale, speedCoef);
			banner.transform.DOLocalMoveY(defaultBannerPos.y + (doScale ? 30 : 0), speedCoef);
			// The lift grows as the aspect narrows: safeAspect 0.5625 gives 520 * 0.4375, about
			// 227.5; it is clamped so no lift exceeds 520 * 0.49.
			scientist.transform.DOLocalMoveY(defaultScientistPos.y + (doScale ? 520 * (1 - Mathf.Clamp(CyvibexController.safeAspect, 0.51f, 1)) : 0), speedCoef);
			scientist.transform.DOScale(Vector3.one * (doScale ? CyvibexController.safeAspect * 1.18f : 1), speedCoef);
			machineObj.transform.DOLocalMoveY(defaultMachinePos.y + (doScale ? 490 * (1 - Mathf.Clamp(CyvibexController.safeAspect, 0.51f, 1)) : 0), speedCoef);
			machineObj.transform.DOScale(Vector3.one * (doScale ? CyvibexController.safeAspect * 1.18f : defaultMachineScale.x), speedCoef);

			if (doScale)
			{
				if (CyvibexController.voiceOverAudio4BibleHint.audioSource != null)
				{
					CyvibexController.voiceOverAudio4BibleHint.audioSource.volume = 0.5f;
				}
				// The continue button shrinks away first; only when done do the donate and no
				// buttons appear and the donation voice line plays.
				continueBtn.transform.DOScale(new Vector3(0.8f, CyvibexController.nearZeroVector.y, CyvibexController.nearZeroVector.z), PERCENT_WIDTH_TO_MOVE_IN).OnComplete(delegate ()
				{
					donateConfirmBtn.transform.DOScale(Vector3.one, PERCENT_WIDTH_TO_MOVE_IN);
					noBtn.transform.DOScale(Vector3.one, PERCENT_WIDTH_TO_MOVE_IN);
					CyvibexController.voiceOverAudio.PlayKeyAudio(movCamFrames, donateConfirmTxt_keyFrame);
				});
			}
			else
			{
				if (CyvibexController.voiceOverAudio4BibleHint.audioSource != null)
				{
					CyvibexController.voiceOverAudio4BibleHint.audioSource.volume = 1f;
				}
				noBtn.transform.DOScale(new Vector3(0.8f, CyvibexController.nearZeroVector.y, CyvibexController.nearZeroVector.z), PERCENT_WIDTH_TO_MOVE_IN);
				// Reverse order: the paired buttons shrink, then continue returns and any voice
				// line still playing stops.
				donateConfirmBtn.transform.DOScale(new Vector3(0.8f, CyvibexController.nearZeroVector.y, CyvibexController.nearZeroVector.z), PERCENT_WIDTH_TO_MOVE_IN).OnComplete(delegate ()
				{
					continueBtn.transform.DOScale(Vector3.one, PERCENT_WIDTH_TO_MOVE_IN);
					if (CyvibexController.voiceOverAudio.IsPlaying())
					{
						CyvibexController.voiceOverAudio.StopAudio();
					}
				});
			}
		}

		Captcha cap;
		private void ShowCaptcha()
		{
			string captchaShareTitle = Localization.Translate("captcha_share_title");
			string captchaShareNote = Localization.Translate("captcha_share_note");
			// Opens a captcha dialog from below the screen, sized to 90 by 80 percent of it, with
			// the keypad characters given by the final string.
			cap = Captcha.CreateCaptcha("Captcha", transform, new Vector3(0f, 0f, -200f),
												 new Vector3(0, -1.1f * CyvibexController.ScreenHeight, -200f),
												 new Vector2(0.9f * CyvibexController.ScreenWidth, 0.8f * CyvibexController.ScreenHeight), captchaShareTitle, captchaShareNote, "OK", "123456789.0<");
			// Ambient volume is halved while the dialog is open; both the OK and cancel handlers
			// set it back to full.
			if (CyvibexController.voiceOverAudio4BibleHint.audioSource != null)
			{
				CyvibexController.voiceOverAudio4BibleHint.audioSource.volume = 0.5f;
			}
			cap.SubscribeToOkButtonClick(delegate (bool ok)
			{
				// Only a passed captcha opens the donate view.
				if (ok)
				{
					OnInputDialogButtonOKClick();
				}
			});
			cap.SubscribeToCancelButtonClick(OnInputDialogButtonCancelClick);
		}
		private void OnInputDialogButtonOKClick()
		{
			if (CyvibexController.voiceOverAudio4BibleHint.audioSource != null)
			{
				CyvibexController.voiceOverAudio4BibleHint.audioSource.volume = 1f;
			}
			ScaleScene(true);
		}

		private void OnInputDialogButtonCancelClick()
		{
			if (CyvibexController.voiceOverAudio4BibleHint.audioSource != null)
			{
				CyvibexController.voiceOverAudio4BibleHint.audioSource.volume = 1f;
			}
		}

		float idleTime;
		void Update()
		{
			// Nothing runs until the base task update reports the scene ready.
			if (!InitBaseTaskUpdate(false, true)) return;

			// Idle time counts only after the intro and while no hint is playing.
			if (!_init && helpDigitsCo == null)
			{
				idleTime += Time.deltaTime;
			}
			// Past helpDelay seconds of no taps, the digits light in turn and the hand helper
			// shows.
			if (idleTime > helpDelay)
			{
				idleTime = 0;
				helpDigitsCo = StartCoroutine(ShowHelpDigits());
				ShowHelper(false);
			}

			// Any tap resets the idle timer and cancels a running hint before the tap is resolved.
			if (InputS.GetMouseButtonDown(0))
			{
				idleTime = 0;
				if (helpDigitsCo != null)
				{
					StopCoroutine(helpDigitsCo);
					helpDigitsCo = null;
					HideHelpDigits();
				}
				HandHelper.AnimHelperStop();

				RaycastHit hit;
				// The raycast hits objects by their collider; names set in SetImage and SetSpineGO
				// decide the action.
				Physics.Raycast(CyvibexController.mainCamera.ScreenPointToRay(posMouse), out hit, CyvibexController.RayDistance);
				if (hit.transform != null)
				{
					switch (hit.transform.name)
					{
						case "icon_box":
							SwitchSpineState(iconBoxAnim);
							break;
						case "stage1":
							SwitchSpineState(stage1Anim);
							break;
						case "stage2":
							SwitchSpineState(stage2Anim);
							break;
						case "stage3":
							SwitchSpineState(stage3Anim);
							break;
						default:
							break;
					}
					// Tapping the machine or background also closes the donate view.
					if (hit.transform.name.Contains("stage") || hit.transform.name == "icon_box" || hit.transform.name == "Background")
					{
						ScaleScene(false);
					}
				}
			}
			else
			{
				// Buttons are polled only on frames without a new press, in priority order:
				// continue, donate, close, no.
				if (continueBtn.IsUpCheckOnce)
				{
					ShowCaptcha();
				}
				else if (donateConfirmBtn.IsUpCheckOnce)
				{
					Application.OpenURL("https://donations.example/donate");
					Main.SendEvent("DonatePage", new Dictionary<string, object>());
					// Stops all coroutines, including the endless LampLogic, before closing the
					// scene.
					StopAllCoroutines();
					CloseScene(false, "donate", donateExplainTxtIdx.ToString(), true);
				}
				else if (backBtn.IsUpCheckOnce)
				{
					StopAllCoroutines();
					CloseScene(false, "back", donateExplainTxtIdx.ToString(), true);
				}
				else if (noBtn.IsUpCheckOnce)
				{
					ScaleScene(false);
				}
			}
		}

		void OnDestroy()
		{
			// Stops the looping ambient sound so it does not outlast the scene.
			if (CyvibexController.voiceOverAudio4BibleHint.audioSource != null)
			{
				CyvibexController.voiceOverAudio4BibleHint.StopAudio();
			}
		}

		private bool _init = true;

		/// <summary>
		/// Seconds of idle before the help digits show; ShowHelpDigits resets it to 5 and
		/// HideHelpDigits raises it to 14.
		/// </summary>
		private float helpDelay = 5;
		public override void ShowHelper(bool isHint = false)
		{
			// Under automated testing the hand helper is stopped and never shown.
			if (HandHelper.isInAutoTest)
			{
				HandHelper.AnimHelperStop();
				return;
			}
			if (helpDigits != null && helpDigits.Count > 0)
			{
				var pos0 = helpDigits[0].transform.position;
				var pos1 = helpDigits[1].transform.position;
				var pos2 = helpDigits[2].transform.position;
				// The hand enters from the left at the height of the continue button row, then
				// traces digits 0 to 2; the callback moves it on to digit 3.
				HandHelper.Instance.Show(new Vector3(-CyvibexController.ScreenWidth / 2 + 10f * CyvibexController.padding, continueBtn.transform.position.y, -100f), Quaternion.identity);
				HandHelper.Instance.AnimHelper(pos0, pos1, pos2, "move1(0.6);pause(0.2);move2(0.5);pause(0.2);move3(0.5);call(four);", true,
					delegate (string s)
					{
						HandHelper.Instance.AnimHelper(helpDigits[3].transform.position, Vector3.zero, Vector3.zero, "pause(0.2);move1(0.6);", true, null);
					});
			}
		}
		#endregion
	}
}
