/*
 * Draws a story playback progress bar at the bottom of the screen and turns clicks and drags on it
 * into seek events. CreateInstance loads the overlay prefab, hooks up a closed-caption toggle and
 * a speaker button, and precomputes three vertical positions. Show picks one of those positions
 * and calls Init, which sizes the bar and then lays out the end star and the clickable markers
 * through AddStarsAndDimonds. Update raycasts mouse input against the bar's collider, and
 * SetProgressPct converts the hit into a percentage, redraws the fill and reports it to the single
 * OnProgress subscriber. Marker counts and positions must be set before Show, because Init lays
 * markers out from them.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Cyvibex.L10n;
using Cyvibex.Utils;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Common;
using UnityEngine;
using static Cyvibex.TaskScripts.Common.TaskUtils;

namespace Cyvibex.Handlers
{
	public class AnimStoryProgress : CyvibexController
	{
		/// <summary>
		/// Grey level for the end star until the fill reaches it; SetProgress then switches the
		/// star to full white.
		/// </summary>
		private float brightItem = 0.6f;
		public bool isShowScoreOnClick = true;
		private float overlayWidth;
		private float overlayHeight;
		/// <summary>
		/// Part of the overlay that stays above the bottom screen edge when shown; showPos, upPos
		/// and hidePos are all offsets from it.
		/// </summary>
		private float overlayVisibleHeight = AppConfig.animProgressVisibleHeight;
		private tk2dSlicedSprite overlaySprite;
		/// <summary>
		/// Static, so every instance shares one CC button: a later InitInstance replaces it, and
		/// disableCCBtn sets it to null for all instances.
		/// </summary>
		private static ButtonS ccBtn;
		public ButtonS buttonSpeaker;
		private float speakerButtonWidth = 50;
		private Transform ccBtnUnderline;
		private Vector3 showPos;
		private Vector3 upPos;
		private Vector3 hidePos;
		/// <summary>
		/// def sits at the bottom edge, up is raised by the navigation bar height, and hidden is
		/// pushed below the screen.
		/// </summary>
		public enum ShowMode { def, up, hidden };
		private ShowMode state = ShowMode.hidden;
		public ShowMode showMode;
		public tk2dSlicedSprite sprIndicator, indBorderSpr;
		private BoxCollider indBorderCollider;
		private float sprIndicatorMaxWidth;
		private GameObject animStoryProgressPref;
		private Vector2 ccBtnSize;
		private float indBorderDefHeight;
		private Vector3 distButtonAudioPos;
		private Action<bool> OnCCBtnUnderline;
		private float onePercentWidth;
		/// <summary>
		/// Written only through DiamondCount; the default of 3 applies when nothing sets a count
		/// before Init.
		/// </summary>
		private int _diamondCount = 3;
		private CrystalScrt[] diamondScrts;
		private SunSprite[] pausePointsSprs;
		private Transform starTrf;
		/// <summary>
		/// Marker positions as percentages of the bar width, from 0 to 100.
		/// </summary>
		private float[] diamondPositionsPc;
		private Texture2D[] diamondCustomTextures;
		private float starPos;
		private bool isMuteAllPrev = false;
		public bool isTimeStampPointerIcon;
		bool isDimondsShow = true, isStarShow = true;

		public ButtonS CCButton => ccBtn;
		/// <summary>
		/// Setup lives in InitInstance, which only this factory calls, so a component added any
		/// other way has no bar, star or collider.
		/// </summary>
		public static AnimStoryProgress CreateInstance(Transform parentTrf, bool disableCCBtn = false) {
			var inst = new GameObject("AnimStoryProgressInst").AddComponent<AnimStoryProgress>();
			inst.transform.SetParent(parentTrf);
			inst.InitInstance(disableCCBtn);
			return inst;
		}
		
		private void InitInstance(bool disableCCBtn) {
			// The overlay is 15.3% of screen height, and the prefab is shifted down by half of
			// that so its top edge sits at the root's origin.
			overlayHeight = ScreenHeight * 0.153f;
			overlayWidth = CyvibexController.ScreenWidth;
			animStoryProgressPref = (GameObject)Instantiate(Resources.Load("Prefabs/Common/AnimStoryProgress"));
			animStoryProgressPref.transform.SetParent(transform);
			animStoryProgressPref.transform.localPosition = new Vector3(0, -overlayHeight / 2, 0);
			crystalScoreAll = 0;
			indBorderSpr = animStoryProgressPref.transform.Find("IndBorder").GetComponent<tk2dSlicedSprite>();
			sprIndicator = indBorderSpr.transform.Find("Indicator").GetComponent<tk2dSlicedSprite>();
			starTrf = indBorderSpr.transform.Find("StarTL");
			indBorderDefHeight = indBorderSpr.dimensions.y;
			indBorderCollider = indBorderSpr.gameObject.AddComponent<BoxCollider>();
			overlaySprite = animStoryProgressPref.GetComponent<tk2dSlicedSprite>();
			SetOverlaySize();
			// Example: ScreenHeight 1000, visible height 60 and padding 10 give showPos y = -440
			// and hidePos y = -534.
			showPos = new Vector3(0, -ScreenHeight / 2 + overlayVisibleHeight, -padding * 5);
			upPos = new Vector3(0, -ScreenHeight / 2 + overlayVisibleHeight + GetNaviBarHeight() - 4, -padding * 5);
			hidePos = new Vector3(0, -ScreenHeight / 2 - overlayVisibleHeight * 0.4f - padding, -padding * 5);
			// Matches the initial state, which is hidden.
			gameObject.transform.localPosition = hidePos;
			ccBtn = animStoryProgressPref.transform.Find("CCButton").GetComponent<ButtonS>();
			// With the CC button disabled, the getter of CCBtnBright reports true and ccBtnSize
			// stays zero, so Init reserves no width for it.
			if (disableCCBtn) {
				ccBtn.gameObject.SetActive(false);
				ccBtn = null;
			} else {
				ccBtnSize = ccBtn.GetComponent<BoxCollider>().size;
				ccBtn.transform.localPosition = new Vector3(ScreenWidth / 2 - ccBtnSize.x / 2, overlayHeight / 2 - overlayVisibleHeight / 2, -3);
				ccBtnUnderline = ccBtn.transform.Find("CCButtonUnderline");
				ccBtn.SubscribeOnButtonClick(OnCCBtnClick);
				// Restores the underline from the persisted flag: the underline shows while header
				// text is not hidden.
				CCBtnBright = !Settings.HasFlag("hideHeaderText");
			}
			// A speaker button assigned beforehand is reused; otherwise one is created under the
			// bar, and clicking it only shows a localized message.
			if (buttonSpeaker == null) {
				var go = Instantiate(Resources.Load<GameObject>("Prefabs/Tasks/Common/buttonSpeaker"), indBorderSpr.transform);
				buttonSpeaker = go.GetComponent<ButtonS>();
				buttonSpeaker.SubscribeOnButtonClick((int idx) => MessageBox.Show(Localization.Translate("VolumeTooLow")));
			}
			buttonSpeaker.transform.localPosition = new Vector3(GetBtnSpeakerPosX(), 0, -padding * 0.83f);
			var but = buttonSpeaker.GetComponent<ButtonAudioVisual>();
			if (but != null) {
				but.InitVisual(true);
				but.SoundOnVisual = true;
			}
			// Passing true deactivates the speaker button, so it starts hidden until Show decides
			// otherwise.
			SetStorySpeakerButtonPos(true);
        }

        /// <summary>
        /// Sizes the overlay to screen width plus padding and overlayHeight, keeping its
        /// BoxCollider2D the same size and adding one if it is missing.
        /// </summary>
        private void SetOverlaySize() {
			overlayWidth = CyvibexController.ScreenWidth;

			Vector2 overlaySpriteDimensions = this.overlaySprite.dimensions;
			var firstLayerCollider = this.overlaySprite.gameObject.GetComponent<BoxCollider2D>();
			if(firstLayerCollider == null) {
				firstLayerCollider = this.overlaySprite.gameObject.AddComponent<BoxCollider2D>();
			}
			overlaySpriteDimensions.x = overlayWidth + padding;
			overlaySpriteDimensions.y = overlayHeight;

			this.overlaySprite.dimensions = overlaySpriteDimensions;
			firstLayerCollider.size = overlaySpriteDimensions;
		}

		/// <summary>
		/// true realigns and hides an active button; false shows it at lposY. delay only chooses a
		/// tween over a jump, and the tween always lasts 0.2 s.
		/// </summary>
		public void SetStorySpeakerButtonPos(bool isDefaultPos, float lposY = 0, float delay = 0) {
			if(isDefaultPos) {
				if(buttonSpeaker != null && buttonSpeaker.gameObject.activeSelf) {
					Vector3 posbtn = buttonSpeaker.transform.localPosition;
					posbtn.x = GetBtnSpeakerPosX();
					buttonSpeaker.transform.localPosition = posbtn;
					buttonSpeaker.gameObject.SetActive(false);
				}
            } else {
				buttonSpeaker.gameObject.SetActive(true);
				Vector3 posbtn = buttonSpeaker.transform.localPosition;
				posbtn.x = GetBtnSpeakerPosX();
				posbtn.y = lposY;
				if(delay > 0) {
					buttonSpeaker.transform.DOLocalMove(posbtn, 0.2f);

				}else
					buttonSpeaker.transform.localPosition = posbtn;
            }
        }

        private float GetBtnSpeakerPosX() {
			// Puts the button's left edge half a padding past the star, which AddStarsAndDimonds
			// places at the bar's end.
			return starTrf.localPosition.x + padding * 0.5f + buttonSpeaker.GetComponent<BoxCollider>().size.x * 0.5f;
        }

		/// <summary>
		/// Replaces any earlier callback and calls the new one at once with the current state, so a
		/// null callback throws here.
		/// </summary>
		public void SubscribeOnOnCCBtnUnderline(Action<bool> callback) {
			OnCCBtnUnderline = callback;
			OnCCBtnUnderline(CCBtnBright);
		}

		void Init(bool isSpeakerButton, int crystalScore = 10) {
			if(indBorderSpr != null) {
				// Example: ScreenWidth 1000 in portrait without the timestamp coefficient gives
				// fullWidth 950; in landscape it becomes 902.5.
				float fullWidth = ScreenWidth * 0.95f * (isTimeStampPointerIcon ? AppConfig.animProgressWidthCoef : 1) * (landscape ? 0.95f : 1);
				if(ccBtn != null) {
					ccBtn.transform.localPosition = new Vector3(fullWidth / 2 - ccBtnSize.x / 2, overlayHeight / 2 - overlayVisibleHeight / 2, -padding * 0.1f);
				}
				if(isSpeakerButton) {
					// The speaker width is subtracted so the button fits to the right of the bar.
					// The result is divided by scale.x because dimensions are in unscaled sprite
					// units.
					indBorderSpr.dimensions = new Vector2((fullWidth - padding * 3 - speakerButtonWidth - ccBtnSize.x) / indBorderSpr.scale.x, indBorderDefHeight * (landscape ? 2 : 1));
                } else {
					indBorderSpr.dimensions = new Vector2((fullWidth - padding * 3 - ccBtnSize.x) / indBorderSpr.scale.x, indBorderDefHeight * (landscape ? 2 : 1));
				}
				// Bar positions are measured from the border's local origin, which counts as 0%.
				// That is why the collider centre is moved right by half its width.
				indBorderSpr.transform.localPosition = new Vector3(-fullWidth / 2 + padding, overlayHeight / 2 - overlayVisibleHeight / 2, -padding * 0.2f);
				Vector2 siDimensions = sprIndicator.dimensions;
				siDimensions.y = indBorderSpr.dimensions.y;
				sprIndicator.dimensions = siDimensions;
				Vector2 indDimensions = indBorderSpr.dimensions * indBorderSpr.scale.x;
				// The collider is four times taller than the bar, so clicks slightly above or
				// below it still seek.
				indDimensions.y *= 4;
				if(indBorderCollider != null) {
					indBorderCollider.size = indDimensions;
					indBorderCollider.center = new Vector3(indDimensions.x * 0.5f, 0, 0);
				}
				sprIndicatorMaxWidth = indBorderSpr.dimensions.x;
				// This is in unscaled units; anything comparing against local positions multiplies
				// by sprIndicator.scale.x.
				onePercentWidth = sprIndicatorMaxWidth / 100;
			}
			// On repeat calls diamondScrts already exists, so existing markers are only
			// repositioned. The null list leaves newly built pause markers invisible.
			AddStarsAndDimonds(null);
		}
		public void DisableClickOnIndicator() {
			indBorderCollider.enabled = false;
        }

		private void OnCCBtnClick(string name) {
			CCBtnBright = !CCBtnBright;
		}
		/// <summary>
		/// The setter shows the underline, notifies the subscriber, and writes the inverse to
		/// hideHeaderText only when the stored flag disagrees.
		/// </summary>
		public bool CCBtnBright {
			get { return ccBtn == null || ccBtnUnderline.gameObject.activeSelf; }
			set {
				if(ccBtn != null) {
					ccBtnUnderline.gameObject.SetActive(value);
				}
				if(OnCCBtnUnderline != null) {
					OnCCBtnUnderline(value);
				}
				if(Settings.HasFlag("hideHeaderText") == value) {
					Settings.SetFlag("hideHeaderText", !value);
				}
			}
		}
		/// <summary>
		/// Marker count follows the texture count; the textures are drawn only when
		/// isTimeStampPointerIcon is set.
		/// </summary>
		public void SetDiamondCustomTextures(Texture2D[] textures) {
			this.diamondCustomTextures = textures;
			this.DiamondCount = diamondCustomTextures.Length;
        }
		/// <summary>
		/// An empty list returns early and keeps the old markers. Otherwise timestamps become
		/// percentages, e.g. 30 s of 120 s gives 25, and old markers are destroyed before
		/// rebuilding.
		/// </summary>
		public void InitCrystallCountAndPosition(List<float> timestamps, float timeLength, List<int> framesWithClickAmim) {
			if(timestamps.Count == 0) {
				return;
			}
			DiamondCount = timestamps.Count;
			diamondPositionsPc = new float[this._diamondCount];
			if(timestamps != null && timestamps.Count > 0) {
				for(int i = 0; i < _diamondCount; i++) {
					if(isTimeStampPointerIcon) {
						// In timestamp-icon mode marker 0 sits at 0% and marker i uses timestamp
						// i-1, so each marker marks the start of a segment.
						diamondPositionsPc[i] = i == 0 ? 0f : timestamps[i - 1] / (timeLength / 100f);
					} else {
						diamondPositionsPc[i] = (timestamps[i]) / (timeLength / 100f);
					}
				} 
			}
			if(diamondScrts != null) {
				foreach(var dmScrt in diamondScrts) {
					if(dmScrt != null) {
						Destroy(dmScrt.gameObject);
					}
				}
				diamondScrts = null;
			}
			if(pausePointsSprs != null) {
				foreach(var spr in pausePointsSprs) {
					if(spr != null) {
						Destroy(spr.gameObject);
					}
				}
				pausePointsSprs = null;
			}
			AddStarsAndDimonds(framesWithClickAmim);
		}
		private void AddStarsAndDimonds(List<int> framesWithClickAmim) {
			if(starTrf != null) {
				if(isStarShow) {
					// The star goes at 100% of the bar, i.e. its right end.
					starPos = onePercentWidth * sprIndicator.scale.x * 100f;
					starTrf.localPosition = new Vector3(starPos, 0, -2f);
				} else {
					starTrf.gameObject.SetActive(false);
				}
			}
			if(_diamondCount == 0 || !isDimondsShow) { 
				return;
			}
			if(diamondPositionsPc == null) {
				// Default spacing when no positions were given: 3 markers give 25, 50 and 75, or
				// 0, 25 and 50 in timestamp-icon mode.
				float pos = 100f / (_diamondCount + 1);
				diamondPositionsPc = new float[_diamondCount];
				for(int i = 0; i < _diamondCount; i++) {
					diamondPositionsPc[i] = pos * (i + (isTimeStampPointerIcon? 0 : 1));
				}
			}
			if(diamondScrts == null && indBorderSpr != null) {
				diamondScrts = new CrystalScrt[_diamondCount];
				if(!isTimeStampPointerIcon || diamondCustomTextures == null) {
					pausePointsSprs = new SunSprite[_diamondCount];
				}
				for(int i = 0; i < _diamondCount; i++) {
					// Custom icons are round textures with a circle border sprite slightly larger
					// than the icon.
					if(isTimeStampPointerIcon && diamondCustomTextures != null) {
						Vector2 dimonSize = Vector2.one * padding * 3f;
						SunSprite diamondSprite = SunSprite.CreateSpriteFromTexture("pr_almaz", starTrf.parent, 
							dimonSize, diamondCustomTextures[i], false, true);
						var border = SunSprite.CreateSpriteFromCollection("bgrd", diamondSprite.transform, dimonSize * 1.07f, 
							"ButtonIconCollection", "circleR40", false, sprScale: 0.5f);
						border.transform.localPosition = new Vector3(0, 0, padding * 0.05f);
						diamondScrts[i] = diamondSprite.gameObject.AddComponent<CrystalScrt>();
					} else {
						// Otherwise each marker is a thin grey tick plus a cyan back sprite that
						// loops its fade toward 0.6 alpha. A random start delay keeps the pulses
						// out of step.
						Texture2D texture_t = TaskUtils.CreateTexture2x2(Color.white);
						Vector2 pausePointSize = new Vector2(sprIndicator.dimensions.y * sprIndicator.scale.y * 0.3f, sprIndicator.dimensions.y * sprIndicator.scale.y);
						pausePointsSprs[i] = SunSprite.CreateSpriteFromTexture($"pointTst_{diamondPositionsPc[i]}", starTrf.parent, pausePointSize, texture_t, false);
						pausePointsSprs[i].Color = new Color(0.4f, 0.4f, 0.4f, 1.0f);

						Vector2 pausePointBackSize = Vector2.one * sprIndicator.dimensions.y * sprIndicator.scale.y * 1.7f;
						SunSprite pausePointBackSprite = SunSprite.CreateSpriteFromTexture("point_btn", starTrf.parent, pausePointBackSize, Resources.Load<Texture2D>("Textures/point_btnA"), false);
						pausePointBackSprite.Color = Color.cyan;
						pausePointBackSprite.SprRenderer.material.DOFade(0.6f, 0.3f).SetEase(Ease.InOutQuad).SetLoops(-1, LoopType.Yoyo).SetDelay(UnityEngine.Random.Range(0.0f, 0.3f));
						diamondScrts[i] = pausePointBackSprite.gameObject.AddComponent<CrystalScrt>();
						diamondScrts[i].blinking_delay = 0;
						diamondScrts[i].blinking_time = 777f;
						diamondScrts[i].isBlinkingStep = false;
						// Visibility compares the marker index i, not a frame number, against
						// framesWithClickAmim.
						diamondScrts[i].isVisible = framesWithClickAmim != null && framesWithClickAmim.Count > 0 ? framesWithClickAmim.Contains(i) : false;
					}
					if(diamondScrts[i] != null) {
						diamondScrts[i].DisableParticleEffect = true;
						diamondScrts[i].isDefEffectOnClick = false;
						diamondScrts[i].SubscribeOnCristalClick(OnCrystalClick);
						diamondScrts[i].idx = i;
						diamondScrts[i].SetVisibleDarkened(false);
						diamondScrts[i].isSetEvent = true;
						diamondScrts[i].isShowScoreOnClick = isShowScoreOnClick;
					}
				}
			}
			if(starTrf != null) {
				var starSpr = starTrf.GetComponent<tk2dSlicedSprite>();
				if(starSpr != null) {
					starSpr.color = new Color(brightItem, brightItem, brightItem, 0.95f);
				}
			}
			if(sprIndicator != null) {
				// Custom icons sit at their own percentage. Other clickable markers sit midway to
				// the next one, and the last sits midway to 100. With 25, 50 and 75 they land at
				// 37.5, 62.5 and 87.5, while the ticks stay at 25, 50 and 75.
				for(int i = 0; diamondScrts != null && i < diamondScrts.Length; i++) {
					if(diamondScrts[i] != null) {
						float xpos;
						float onePercentWidthScale = onePercentWidth * sprIndicator.scale.x;
						if(isTimeStampPointerIcon && diamondCustomTextures != null) {
							xpos = onePercentWidthScale * diamondPositionsPc[i];
						}else if(i < _diamondCount - 1) {
							xpos = onePercentWidthScale * (diamondPositionsPc[i] + (diamondPositionsPc[i + 1] - diamondPositionsPc[i]) * 0.5f);
						} else
							xpos = onePercentWidthScale * (diamondPositionsPc[i] + (100f - diamondPositionsPc[i]) * 0.5f);

						diamondScrts[i].transform.localPosition = new Vector3(xpos, 0, -2f);
					}
				}
				for(int i = 0; pausePointsSprs != null && i < pausePointsSprs.Length; i++) {
					float xpos = onePercentWidth * sprIndicator.scale.x * (diamondPositionsPc[i]);
					pausePointsSprs[i].transform.localPosition = new Vector3(xpos, 0, -2f);
				}
			}
		}

		/// <summary>
		/// Seeks to the clicked marker, then adds a positive score to the current task when a
		/// lesson scene exists.
		/// </summary>
		void OnCrystalClick(int crystalScore, float locXpos, int idx) {
			SetProgressPct(locXpos, idx);
			if(crystalScore > 0 && _LessonScene != null) {
				var ts = _LessonScene.GetCurrentTaskScript();
				if(ts != null) {
					ts.AddTaskAdditionalScore(crystalScore);
				}
			}
        }

		public void SetProgressByCrystal(int idx) {
			if(diamondScrts != null && idx < diamondScrts.Length && idx >= 0) {
				// The marker's local x is already in scaled units, which is the same space
				// SetProgressPct divides by the collider width.
				SetProgressPct(diamondScrts[idx].transform.localPosition.x, idx);
			}
		}
		public ShowMode State => state;
		public int DiamondCount {
			set { this._diamondCount = value; }
		}
		public bool IsDimondsShow { get => isDimondsShow; set => isDimondsShow = value; }
		public bool IsStarShow { get => isStarShow; set => isStarShow = value; }

		public void Show(ShowMode showM) {
			// The this == null check catches a Unity object that has already been destroyed.
			if(this == null || transform == null) {
				return;
			}
			state = showM;
			// The speaker button appears when audio is muted, output volume is too low, or the
			// test flag is set.
			bool isSpeakerButton = voiceOverAudio.isMuteAll || PlatformAPIs.isOutputVolumeTooLow() || isVolumeTooLowTest;
			if(showM == ShowMode.def) {
				// Stored so Update can notice when mute is later switched off.
				isMuteAllPrev = voiceOverAudio.isMuteAll;
				Init(isSpeakerButton);
				transform.localPosition = showPos;
				SetStorySpeakerButtonPos(!isSpeakerButton);
			} else if(showM == ShowMode.up) {
				Init(isSpeakerButton);
				transform.localPosition = upPos;
				SetStorySpeakerButtonPos(!isSpeakerButton);
			} else {
				// When hiding, the bar is re-laid out without the speaker gap, and the speaker
				// button slides up to 1.8 times the visible height.
				Init(false);
				transform.localPosition = hidePos;
				SetStorySpeakerButtonPos(!isSpeakerButton, overlayVisibleHeight * 1.8f, 0.2f);
			}
        }

		public void DestroyGO() {
			SetStorySpeakerButtonPos(true);
			Destroy(gameObject);
        }

		public void SetProgress(float iPercent)
		{
			if(sprIndicator == null) {
				return;
			}
			// Only the top is clamped; negative percentages fall through to the minimum width
			// below.
			if(iPercent > 100)
				iPercent = 100;

			Vector2 pb_dim = sprIndicator.dimensions;
			float pbw = iPercent * onePercentWidth;
			// Width never drops below the bar height. For example, height 20 with onePercentWidth
			// 9.5 at 1% gives 20 instead of 9.5.
			pb_dim.x = (pbw < pb_dim.y) ? pb_dim.y : pbw;
			sprIndicator.dimensions = pb_dim;

			if(diamondScrts == null || diamondPositionsPc == null) {
				return;
			}
			for(int i = 0; i < diamondScrts.Length; i++) {
				if(diamondScrts[i] != null) {
					float xPos = onePercentWidth * sprIndicator.scale.x * diamondPositionsPc[i];
					// Markers the fill has reached are undarkened, unless they are already white
					// or marked done.
					if(pb_dim.x * sprIndicator.scale.x >= xPos) {
						var spr = diamondScrts[i].GetComponent<tk2dSlicedSprite>();
						if(spr != null && spr.color != new Color(1f, 1f, 1f, 1.0f) && !diamondScrts[i].isDone) {
							diamondScrts[i].SetVisibleDarkened(false);
						}
					}
				}
			}
			// The star turns white once the fill comes within one padding of it.
			if(pb_dim.x * sprIndicator.scale.x >= starPos - padding) {
				starTrf.GetComponent<tk2dSlicedSprite>().color = new Color(1f, 1f, 1f, 1.0f);
			}
		}

		public void SetCrystalsPause(bool value) {
			if(diamondScrts != null) {
				for(int i = 0; i < diamondScrts.Length; i++) {
					if(diamondScrts[i] != null) {
						diamondScrts[i].SetPause(value);
					}
				}
			}
		}

		public void SetCrystalsDone() {
			if(diamondScrts == null) {
				return;
			}
			for(int i = 0; i < diamondScrts.Length; i++) {
				if(diamondScrts[i] != null) {
					diamondScrts[i].isDone = true;
				}
			}
		}

		public int crystalScoreAll;
		bool isClickDown = false;
		Vector2 mousePosLast;
		private void Update()
		{
			// When mute turns off after the bar was shown muted, the speaker button is hidden and
			// the bar is widened again.
			if(!voiceOverAudio.isMuteAll && isMuteAllPrev) {
				isMuteAllPrev = false;
				SetStorySpeakerButtonPos(true);
				Init(false);
			}
			var mousePos = (Vector2)InputS.mousePosition;
			if(InputS.GetMouseButtonDown(0)) {
				isClickDown = false;
				RaycastHit hit;
				Physics.Raycast(mainCamera.ScreenPointToRay(mousePos), out hit, RayDistance);
				// Only a hit on the collider named IndBorder starts seeking; isClickDown then
				// allows drag updates.
				if(hit.collider != null && hit.collider.name == "IndBorder") {
					Vector2 wsPosCl = mainCamera.ScreenToWorldPoint(mousePos);
					Vector2 posClick = indBorderSpr.transform.InverseTransformPoint(wsPosCl);
					SetProgressPct(posClick.x);
					if(OnSeekModeSet != null) {
						OnSeekModeSet(true);
					}
					mousePosLast = mousePos;
					isClickDown = true; ;
				}
			} else if(InputS.GetMouseButtonUp(0)) {
				isClickDown = false;
				if(OnSeekModeSet != null) {
					OnSeekModeSet(false);
				}
			} else if(InputS.GetMouseButton(0) && isClickDown && Mathf.Abs(mousePos.x - mousePosLast.x) > 0.1f) { 
                Vector2 wsPosCl = mainCamera.ScreenToWorldPoint(mousePos);
				Vector2 posClick = indBorderSpr.transform.InverseTransformPoint(wsPosCl);
				Dbg.Log($"MouseButtonDown!!!  posX = {posClick.x}", Color.magenta, false);
                SetProgressPct(posClick.x, -1, true);
				mousePosLast = mousePos;
			}
		}

		void SetProgressPct(float lposX, int idx = -1, bool isDrag = false) {
			// Nothing happens without an OnProgress subscriber or on the web platform.
			if(OnProgress != null && !Cyvibex.Utils.CommonUtils.IsWebPlatform()) {
				// Collider width is the bar width times scale, so an 800-unit collider and lposX
				// 200 give 25%; positions past either end give values outside 0 to 100.
				float pct = lposX / (indBorderCollider.size.x / 100);
				SetProgress(pct);
				if(OnProgress != null) {
					OnProgress(pct, idx, isDrag);
				}
			}
		}
		/// <summary>
		/// Each subscribe method replaces the previous callback; only one listener is kept.
		/// </summary>
		private Action<bool> OnSeekModeSet;
		public void SubscribeOnSeekSet(Action<bool> callback) {
			OnSeekModeSet = callback;
		}
		private Action<float, int, bool> OnProgress;
		public void SubscribeOnProgress(Action<float, int, bool> callback) {
			OnProgress = callback;
        }
	}
}
