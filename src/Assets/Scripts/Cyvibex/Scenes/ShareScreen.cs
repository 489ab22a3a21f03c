/*
 * Runs the share scene, where the player drags an app icon up off a phone screen and is then
 * rewarded. The base scene feeds in text, the bubble, the images and the Spine character.
 * InitScene builds the phone hierarchy and starts SlidePhone, which raises the phone and then
 * unlocks input. LateUpdate turns a long enough upward drag into a send: MoveIcon flies the icon
 * away and opens a captcha. Passing the captcha switches the character to "1_jump", which awards
 * score once, shows the thanks text and closes the scene. The flags SendingIcon, DraggedIcon and
 * ShowGlitter are shared by the update loop and the coroutines and gate what each of them does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyvibex.Models;
using Cyvibex.Models.Tasks;
using Cyvibex.Models.TaskParts;
using Cyvibex.Handlers;
using Cyvibex.L10n;
using Cyvibex.TaskScripts;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Spine;
using Spine.Unity;

namespace Cyvibex.Scenes
{
	public class ShareScreen : SystemScene
	{
		private AudioSoundControl share_sounds;

		private Transform PhoneTrf;

		private Transform BubbleTrf;

		private tk2dSlicedSprite GlitterSprite;

		public string titleTxt;

		public string subtitleTxt;

		private string thanksTxt;

		/// <summary>
		/// Story frames of the current task, used only to look up voice-over clips by key when
		/// voice is enabled.
		/// </summary>
		private storyFrame[] movCamFrames;

		/// <summary>
		/// Seconds since the phone finished sliding in; after 5 the glitter can appear, and it is
		/// never reset after that.
		/// </summary>
		private float idle_time;

		/// <summary>
		/// Seconds since the hand hint was last shown; at 7 the hint repeats unless the icon is
		/// being dragged or sent.
		/// </summary>
		private float helper_time;

		private GameObject btn_back;

		public static ButtonS_UI btn_bcks;

		/// <summary>
		/// Set in InitScene to 22% of screen height, e.g. 281.6 for a 1280-high screen. Dragging
		/// the bubble farther than this from its start sends the icon.
		/// </summary>
		private float dragDistance;

		/// <summary>
		/// Extra world-space upward nudge applied each MoveIcon step. It is set from the release
		/// gap, capped at 28, and decays at 80 per second.
		/// </summary>
		private float IconImpulse;

		private bool DraggedIcon;

		private bool is_slidephone;

		private bool SendingIcon;

		private bool go_share;

		private bool ShowGlitter;

		private bool IsShownGlitter;

		/// <summary>
		/// Bubble local position once the phone has settled; drags, returns and the transparency
		/// fade are all measured from it.
		/// </summary>
		private Vector3 IconInitPos;

		private Vector3 IconTargetPos = new Vector3(158f, 568f, -2f);

		private Coroutine MoveIconCo;

		private Coroutine SayThanksCoroutine;

		/// <summary>
		/// Scale applied to every size and offset; SetImage and SetSpineGO lower it to 0.89 on
		/// screens with width/height of 0.5 or less.
		/// </summary>
		private float aspectScale = 0.95f;

		/// <summary>
		/// Guards AddScoreAndSave so the 20 points are granted once, even though LateUpdate sees
		/// "1_jump" on many frames.
		/// </summary>
		private bool isAdded;

		private string captchaTitle = "Title";

		private string captchaNote = "description";

		private string capQuestionTxt;

		private string capAnswerTxt;

		private Captcha cap;

		/// <summary>
		/// Set before ShowCaptcha so a second MoveIcon finishing while sending cannot open a second
		/// captcha.
		/// </summary>
		private bool captchaShow;
		
        /// <summary>
        /// Routes a story text to a field by its key: "THANKS" goes to thanksTxt, keyTitle to
        /// titleTxt, keySubtitle to subtitleTxt, and any other key is ignored.
        /// </summary>
        protected override void SetText(storyImage storyImg)
        {
            string key = storyImg.key;
            if (!(key == "THANKS"))
            {
                if (!(key == keyTitle))
                {
                    if (!(key == keySubtitle))
                    {
                        return;
                    }
                    subtitleTxt = storyImg.textContent;
                }
                else
                {
                    titleTxt = storyImg.textContent;
                }
            }
            else
            {
                thanksTxt = storyImg.textContent;
            }
        }
        protected override void SetBubbles(Task.Area areaData, int i)
        {
            titleBubbleObj = areaData.oArea;

            Vector2 bbSize = new Vector2(areaData.rect.width, areaData.rect.height);
            // Tail offset scaled from a 0–100 value centred on 50 across 95% of the bubble width.
            // For tailLeft 75 and width 200: (25 × 190) / 100 = 47.5; a value of 0 or below gives
            // 0.
            float tailLeft = ((task.tailLeft > 0f) ? ((task.tailLeft - 50f) * (95f * bbSize.x / 100f)) : 0f) / 100f;

            titleBubbleObj.GetComponentInChildren<BubbleUI_Script>().SetTail(true, task.tailTop, tailLeft, areaData.bgColor);
            titleBubbleObj.SetActive(false);
        }

        /// <summary>
        /// Creates a quad per index in the order used by InitScene: 0 phone, 1 hand, 2 app icon, 3
        /// signal bubble; any other index gets a 100-unit square.
        /// </summary>
        protected override void SetImage(Texture2D texture, storyImage storyImg, int i)
        {
            if (MainCamera.aspect <= 0.5f)
            {
                aspectScale = 0.89f;
            }
            Vector2 imageSize;
            switch (i)
            {
                case 0:
                    imageSize = new Vector2(460f * aspectScale, 853f * aspectScale);
                    break;
                case 1:
                    imageSize = new Vector2(1047f * aspectScale, 1077f * aspectScale);
                    break;
                case 2:
                    imageSize = new Vector2(150f * aspectScale, 150f * aspectScale);
                    break;
                case 3:
                    imageSize = new Vector2(200f * aspectScale, 200f * aspectScale);
                    break;
                default:
                    imageSize = new Vector2(100f * aspectScale, 100f * aspectScale);
                    break;
            }

            taskAnswerImageObjs[i] = TaskUtils.CreateSpriteQuad(texture, imageSize, null, "");
            // The collider matches the quad size. Raycasts in LateUpdate find the icon through it,
            // and InitScene reads the phone's collider to place the back button.
            taskAnswerImageObjs[i].AddComponent<BoxCollider>().size = imageSize;
            // Starts each image just below the bottom screen edge by half its height plus padding,
            // so it stays hidden until reparented onto the phone.
            taskAnswerImageObjs[i].transform.localPosition = new Vector3(0f, -CyvibexController.ScreenHeight / 2f - imageSize.y / 2f - CyvibexController.padding);
        }

        protected override void SetSpineGO(GameObject[] oSceletons, SpineLoader.cSkeleton[] skeletons)
        {
            if (MainCamera.aspect <= 0.5f)
            {
                aspectScale = 0.89f;
            }
            skeletonObjs = oSceletons;
            // Shrinks the character to 47.5% of its size, times aspectScale, and plays the
            // "3_seephone" loop at 0.8 speed until the captcha is passed.
            float spineScale = 0.475f * aspectScale;
            if (skeletonObjs != null && skeletonObjs.Length > 0)
            {
                skeletonObjs[0].name = "SpineGO";
                skeletonObjs[0].transform.SetParent(base.transform);
                skeletonObjs[0].transform.localScale *= spineScale;
                skeletonObjs[0].transform.localPosition = new Vector3(139f * aspectScale, -58f * aspectScale, -1f);
                skeletonAnimation = skeletonObjs[0].GetComponent<SkeletonAnimation>();
                skeletonAnimation.timeScale = 0.8f;
                skeletonAnimation.state.SetAnimation(0, "3_seephone", true);
            }
            else
            {
                UnityEngine.Debug.LogWarning("! skeletonObjs = null , Spine not loaded!");
            }
            base.SetSpineGO(oSceletons, skeletons);
        }


		/// <summary>
		/// Raises the phone in two tweens, to -0.2 then -0.532 of screen height. The first tween's
		/// completion pops in the title bubble and starts the title voice clip.
		/// </summary>
		private IEnumerator SlidePhone()
		{
			float len = 0f;
			PhoneTrf.DOLocalMoveY(-0.2f * CyvibexController.ScreenHeight, 0.65f).OnComplete(delegate
			{
				PhoneTrf.DOLocalMoveY(-0.532f * CyvibexController.ScreenHeight, 0.55f).OnComplete(delegate
				{
					// Runs only after both tweens finish, about 1.2 s in. Only here is IconInitPos
					// recorded and is_slidephone cleared, which lets LateUpdate accept input.
					IconInitPos = BubbleTrf.transform.localPosition;
					btn_back.SetActive(value: true);
					btn_back.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);
					idle_time = 0f;
					is_slidephone = false;
					ShowHelper();
					StartCoroutine(BubbleTransparency());
					StartCoroutine(PhoneMotion());
				});
				titleBubbleObj.transform.localScale = CyvibexController.nearZeroVector;
				if (share_sounds)
				{
					share_sounds.PlayNewAudioOnce(share_sounds.bubbleApear);
				}
				titleBubbleObj.SetActive(value: true);
				titleBubbleObj.transform.DOScale(new Vector3(1f, 1f, 1f), 0.6f).SetEase(Ease.OutBack);
				len = CyvibexController.voiceOverAudio.PlayKeyAudio(movCamFrames, keyTitle);
			});
			// 1.2 s matches the two tweens (0.65 + 0.55). By then the first callback has stored
			// the title clip length in len, so the subtitle clip plays right after the title clip.
			yield return new WaitForSeconds(1.2f);
			if (isVoiceSystemScenes)
			{
				if (len > 0f)
				{
					yield return new WaitForSeconds(len);
				}
				CyvibexController.voiceOverAudio.PlayKeyAudio(movCamFrames, keySubtitle);
			}
			yield return null;
		}

		/// <summary>
		/// Moves the bubble toward Target until within 0.001 or after 150 steps. When SendingIcon
		/// is set it also shrinks the bubble and, at the end, opens the captcha.
		/// </summary>
		private IEnumerator MoveIcon(Vector3 Target)
		{
			if (!(BubbleTrf != null))
			{
				yield break;
			}
			float start_distance = Vector3.Distance(BubbleTrf.transform.localPosition, Target);
			float distance = start_distance;
			float sin = 0f;
			float scale = 1f;
			int i = 0;
			// The loop only runs when start_distance exceeds 0.001, so the division by
			// start_distance below never divides by zero.
			while (distance > 0.001f && i++ < 150)
			{
				if (BubbleTrf == null)
				{
					yield break;
				}
				// Speed falls with the fraction covered: 707 per second at the start, and about
				// 357 halfway along a 400-unit trip. It never drops below 7, so the bubble keeps
				// moving.
				BubbleTrf.transform.localPosition = Vector3.MoveTowards(BubbleTrf.transform.localPosition, Target, 700f * (1.01f - sin) * Time.deltaTime);
				BubbleTrf.transform.position = new Vector3(BubbleTrf.transform.position.x, BubbleTrf.transform.position.y + IconImpulse, BubbleTrf.transform.position.z);
				if (IconImpulse > 0f)
				{
					IconImpulse -= 80f * Time.deltaTime;
				}
				else
				{
					IconImpulse = 0f;
				}
				distance = Vector3.Distance(BubbleTrf.transform.localPosition, Target);
				// Fraction of the trip already covered, from 0 to 1; it drives the slowdown above.
				sin = (start_distance - distance) / start_distance;
				if (SendingIcon)
				{
					// Scale equals the remaining fraction, so halfway it is 0.5. The epsilon keeps
					// it from reaching exactly zero.
					scale = Mathf.Abs(distance / start_distance) + Mathf.Epsilon;
					BubbleTrf.transform.localScale = new Vector3(scale, scale, 1f);
				}
				yield return new WaitForFixedUpdate();
			}
			// Runs even when the 150-step cap ends the loop short of the target.
			if (!captchaShow && SendingIcon)
			{
				captchaShow = true;
				ShowCaptcha();
			}
			yield return null;
		}

		/// <summary>
		/// Fades the glitter in at 0.9 alpha per second and spins it 10 degrees per second. When
		/// ShowGlitter turns false on an icon press, it fades out at 2 per second and ends fully
		/// transparent.
		/// </summary>
		private IEnumerator GlitterAnim()
		{
			float alpha = 0f;
			while (ShowGlitter)
			{
				if (alpha <= 1f)
				{
					alpha += 0.9f * Time.deltaTime;
					GlitterSprite.color = new Color(1f, 1f, 1f, alpha);
				}
				GlitterSprite.gameObject.transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, GlitterSprite.gameObject.transform.rotation.eulerAngles.z + 10f * Time.deltaTime));
				yield return null;
			}
			while (alpha > 0f)
			{
				alpha -= 2f * Time.deltaTime;
				GlitterSprite.color = new Color(1f, 1f, 1f, alpha);
				yield return null;
			}
			GlitterSprite.color = new Color(1f, 1f, 1f, 0f);
			yield return null;
		}

		/// <summary>
		/// While the icon is not sent, the bubble's opacity tracks how far it sits above its start:
		/// 100 units above gives alpha 0.5.
		/// </summary>
		private IEnumerator BubbleTransparency()
		{
			Color color = BubbleTrf.GetComponent<MeshRenderer>().material.color;
			while (!SendingIcon)
			{
				// At or below the start height the alpha is not recomputed, so the last value
				// stays applied.
				if (IconInitPos.y < BubbleTrf.transform.localPosition.y)
				{
					color.a = Vector3.Distance(IconInitPos, BubbleTrf.transform.localPosition) / 200f;
				}
				BubbleTrf.GetComponent<MeshRenderer>().material.color = color;
				yield return null;
			}
			yield return null;
		}

		/// <summary>
		/// Swings the phone sideways at 30 units per second and reverses once |x| passes 70. The y
		/// step is always minus a tenth of the x step, and the tilt in degrees is x/10, so x = 70
		/// gives 7°. The loop never exits by itself.
		/// </summary>
		private IEnumerator PhoneMotion()
		{
			float dir = 1f;
			while (true)
			{
				if (System.Math.Abs(PhoneTrf.localPosition.x) > 70f)
				{
					dir = 0f - dir;
				}
				PhoneTrf.localPosition = new Vector3(PhoneTrf.localPosition.x + dir * 30f * Time.deltaTime, PhoneTrf.localPosition.y - dir * 3f * Time.deltaTime, PhoneTrf.localPosition.z);
				PhoneTrf.rotation = Quaternion.Euler(new Vector3(0f, 0f, PhoneTrf.localPosition.x / 10f));
				yield return null;
			}
		}

		protected override string sceneName()
		{
			return "share";
		}

		/// <summary>
		/// Builds the phone: an empty "Phone" root holds the phone sprite and hand, and the bubble
		/// holds the app icon and glitter. It then resets the interaction flags, creates the hidden
		/// back button and starts the slide-in.
		/// </summary>
		protected override void InitScene()
		{
			is_slidephone = true;
			if (isVoiceSystemScenes)
			{
				TaskAnimatedStory currentTask = (TaskAnimatedStory)CurrentTask;
				if (currentTask != null)
				{
					movCamFrames = new storyFrame[(currentTask).FramesData.Length];
					movCamFrames = (currentTask).FramesData;
				}
			}
            // Fills the bubble with title and subtitle at once, the subtitle wrapped in square
            // brackets.
            titleBubbleObj.GetComponentInChildren<BubbleUI_Script>(true).BubbleAllUpdate(titleTxt + "[" + subtitleTxt + "]", "");
            PhoneTrf = new GameObject("Phone").transform;
			PhoneTrf.SetParent(base.transform);
			// Starts the phone 0.97 screen heights below centre, scaled, so SlidePhone can bring
			// it up.
			PhoneTrf.localPosition = new Vector3(0f, -0.97f * CyvibexController.ScreenHeight * aspectScale, -10f);
			Transform PhoneSprTrf = null;
			if (taskAnswerImageObjs[0] != null && taskAnswerImageObjs[1] != null)
			{
				PhoneSprTrf = taskAnswerImageObjs[0].transform;
				PhoneSprTrf.name = "PhoneSprite";
				PhoneSprTrf.SetParent(PhoneTrf);
				PhoneSprTrf.localPosition = new Vector3(0f, 0f, -1f);
				Transform HandTrf = taskAnswerImageObjs[1].transform;
				HandTrf.name = "Hand";
				HandTrf.SetParent(PhoneTrf);
				HandTrf.localPosition = new Vector3(160.32f * aspectScale, -189.12f * aspectScale, -1f);
			}
			if (taskAnswerImageObjs[2] != null && taskAnswerImageObjs[3] != null)
			{
				BubbleTrf = taskAnswerImageObjs[3].transform;
				BubbleTrf.name = "Signal_bubble";
				BubbleTrf.SetParent(PhoneTrf);
				BubbleTrf.localPosition = new Vector3(-120.9f * aspectScale, 257.4f * aspectScale, -4f);
				// The bubble starts fully transparent; BubbleTransparency reveals it as it is
				// dragged up.
				BubbleTrf.GetComponent<MeshRenderer>().material.color = new Color(1f, 1f, 1f, 0f);
				Transform Phone_App_IconTrf = taskAnswerImageObjs[2].transform;
				Phone_App_IconTrf.name = "Phone_App_Icon";
				// The icon is a child of the bubble, so moving or scaling the bubble carries the
				// icon. LateUpdate detects presses by the name "Phone_App_Icon".
				Phone_App_IconTrf.SetParent(BubbleTrf);
				Phone_App_IconTrf.localPosition = new Vector3(0f, 0f, -8f);
				GameObject glitterSprGO = UnityEngine.Object.Instantiate((GameObject)UnityEngine.Resources.Load("Prefabs/Tasks/Common/prefStar"));
				GlitterSprite = glitterSprGO.GetComponent<tk2dSlicedSprite>();
				GlitterSprite.SetSprite("glitter");
				GlitterSprite.color = new Color(1f, 1f, 1f, 0f);
				glitterSprGO.name = "GlitterSprite";
				glitterSprGO.transform.SetParent(BubbleTrf);
				glitterSprGO.transform.localPosition = new Vector3(-2f * aspectScale, 0f, -7f);
				glitterSprGO.transform.localScale *= 1.8f;
			}
			SendingIcon = false;
			DraggedIcon = false;
			ShowGlitter = true;
			IsShownGlitter = false;
			go_share = false;
			share_sounds = CyvibexController.soundControl;
			if (PhoneSprTrf != null)
			{
				Vector2 backBtnPos = PhoneSprTrf.GetComponent<BoxCollider>().size;
				// Places the close button at the phone sprite's top-right corner, inset by 2 ×
				// padding on each axis (padding × 6 / 3), in front of the phone.
				btn_bcks = ButtonS_UI.CreateButtonS(PhoneTrf, new Vector3(backBtnPos.x / 2f - CyvibexController.padding * 6f / 3f, backBtnPos.y / 2f - CyvibexController.padding * 6f / 3f, -CyvibexController.padding), CyvibexController.ButtonTypes.Close, CyvibexController.ButtonColors.Blue);
				btn_back = btn_bcks.gameObject;
				btn_back.SetActive(value: false);
				btn_back.transform.localScale = CyvibexController.nearZeroVector;
			}
			// Derived from current screen height, so the send threshold scales with the display.
			dragDistance = CyvibexController.ScreenHeight * 22f / 100f;
			StartCoroutine(SlidePhone());
			_loaded = true;
		}

		/// <summary>
		/// Swaps the bubble text to the thanks message, then closes the scene after the given
		/// delay.
		/// </summary>
		private IEnumerator SayThanksIe(float delay)
		{
            titleBubbleObj.GetComponentInChildren<BubbleUI_Script>().BubbleAllUpdate(thanksTxt, "");
            yield return new WaitForSeconds(delay);
			CloseSceneNoAction();
		}

		private void OnEnable()
		{
			AppStateController.OnAppStateChangeEvent += OnApplicationStateChange;
		}

		private void OnDisable()
		{
			AppStateController.OnAppStateChangeEvent -= OnApplicationStateChange;
		}

		/// <summary>
		/// Going to background stops any pending thanks and closing. On return, if the jump already
		/// finished, the animation jumps to 1.9 s and a shorter 1.3 s thanks countdown starts.
		/// </summary>
		private void OnApplicationStateChange(bool isBackground, string flavor)
		{
			if (isBackground)
			{
				if (SayThanksCoroutine != null)
				{
					StopCoroutine(SayThanksCoroutine);
					SayThanksCoroutine = null;
				}
			}
			else if (skeletonAnimation != null && go_share)
			{
				skeletonAnimation.timeScale = 0.9f;
				ti = skeletonAnimation.state.GetCurrent(0);
				ti.TrackTime = 1.9f;
				SayThanksCoroutine = StartCoroutine(SayThanksIe(1.3f));
			}
		}

		/// <summary>
		/// Does nothing until the scene is loaded and the phone has slid in. After that it handles
		/// the icon press, drag, release, back button, jump progress, glitter and hint timers in
		/// turn.
		/// </summary>
		private void LateUpdate()
		{
			if (!_loaded)
			{
				return;
			}
			if (is_slidephone)
			{
				return;
			}
			idle_time += Time.deltaTime;
			helper_time += Time.deltaTime;
			Vector3 InputWPos = CyvibexController.mainCamera.ScreenToWorldPoint(InputS.mousePosition);
			// A drag starts only when the press ray hits the icon's collider; this also stops the
			// glitter, the hint and any return motion in progress.
			if (Input.GetMouseButtonDown(0))
			{
				RaycastHit hit;
				Physics.Raycast(CyvibexController.mainCamera.ScreenPointToRay(InputS.mousePosition), out hit, CyvibexController.RayDistance);
				if (hit.collider != null && hit.collider.gameObject.name == "Phone_App_Icon")
				{
					DraggedIcon = true;
					ShowGlitter = false;
					HandHelper.AnimHelperStop();
					if (MoveIconCo != null)
					{
						StopCoroutine(MoveIconCo);
					}
				}
			}
			if (Input.GetMouseButton(0) && DraggedIcon)
			{
				if (BubbleTrf == null)
				{
					return;
				}
				// Past the threshold the drag becomes a send. The impulse comes from the gap
				// between pointer and bubble, capped at 28, and the back button is destroyed so
				// the scene can no longer be left that way.
				if (Vector3.Distance(BubbleTrf.localPosition, IconInitPos) > dragDistance)
				{
					IconImpulse = System.Math.Abs(InputWPos.y - BubbleTrf.position.y);
					if (IconImpulse > 28f)
					{
						IconImpulse = 28f;
					}
					DraggedIcon = false;
					SendingIcon = true;
					MoveIconCo = StartCoroutine(MoveIcon(IconTargetPos));
					UnityEngine.Object.Destroy(btn_back);
				}
				else if (BubbleTrf.localPosition.y - (BubbleTrf.position.y - InputWPos.y) >= IconInitPos.y - 10f)
				{
					// Moves the bubble vertically by the pointer's world-space gap. The condition
					// above refuses moves that would put it more than 10 units below its start.
					if (BubbleTrf.transform.position.y < InputWPos.y)
					{
						BubbleTrf.localPosition += Vector3.up * (InputWPos.y - BubbleTrf.position.y);
					}
					else
					{
						BubbleTrf.localPosition += Vector3.down * (BubbleTrf.position.y - InputWPos.y);
					}
				}
			}
			// Releasing before the threshold glides the bubble back; after a send, DraggedIcon is
			// already false, so this is skipped.
			if (Input.GetMouseButtonUp(0) && DraggedIcon)
			{
				MoveIconCo = StartCoroutine(MoveIcon(IconInitPos));
				DraggedIcon = false;
			}
			// The back button returns the scene with the "back" action.
			if (btn_bcks.IsUpCheckOnce)
			{
				HandHelper.AnimHelperStop();
				if (MoveIconCo != null)
				{
					StopCoroutine(MoveIconCo);
				}
				CloseScene(false, "back");
			}
			// "1_jump" is set only after a passed captcha. Its track time drives the one-time
			// reward, the thanks countdown from 0.2 s, and "go_share" once the animation passes
			// its end.
			if (skeletonAnimation != null && skeletonAnimation.AnimationName == "1_jump")
			{
				if (!isAdded)
				{
					AddScoreAndSave(20);
					isAdded = true;
				}
				ti = skeletonAnimation.state.GetCurrent(0);
				if (ti.TrackTime > 0.2f && SayThanksCoroutine == null)
				{
					SayThanksCoroutine = StartCoroutine(SayThanksIe(4.5f));
				}
				if (ti.TrackTime > ti.AnimationEnd && !go_share)
				{
					go_share = true;
					ActionOnScene(true, "go_share");
				}
			}
			// Shown once, and only if the icon was not pressed in the first 5 s.
			if (idle_time > 5f && ShowGlitter && !IsShownGlitter)
			{
				IsShownGlitter = true;
				StartCoroutine(GlitterAnim());
			}
			// Returns early unless 7 s have passed with the icon idle; then the timer resets and
			// the hint repeats.
			if (!(helper_time > 7f) || DraggedIcon || SendingIcon)
			{
				return;
			}
			helper_time = 0f;
			ShowHelper();
		}

		private void ShowCaptcha()
		{
			this.captchaTitle = Localization.Translate("captcha_share_title");
			this.captchaNote = Localization.Translate("captcha_share_note");
			// Creates the captcha panel at 90% × 80% of the screen with translated texts. Only a
			// passed OK continues the flow; cancel closes the scene.
			this.cap = Captcha.CreateCaptcha("Captcha", CyvibexController.oObjects.transform, new Vector3(0f, 0f, -200f), new Vector3(0f, -1.1f * CyvibexController.ScreenHeight, -200f), new Vector2(0.9f * CyvibexController.ScreenWidth, 0.8f * CyvibexController.ScreenHeight), this.captchaTitle, this.captchaNote, "OK", "123456789.0<");
			this.cap.SubscribeToOkButtonClick(delegate(bool passed)
			{
				if (passed)
				{
					this.OnInputDialogOkButtonClick();
				}
			});
			this.cap.SubscribeToCancelButtonClick(new System.Action(this.OnInputDialogCancelButtonClick));
		}

		/// <summary>
		/// Acts only after a send: it replaces the looping idle with a one-shot "1_jump" at 1.2
		/// speed and plays the thanks voice.
		/// </summary>
		private void OnInputDialogOkButtonClick()
		{
			if (skeletonAnimation != null && SendingIcon)
			{
				ti = skeletonAnimation.state.GetCurrent(0);
				// If the idle loop is between 0.66 s and 1.66 s, the jump starts at 0.33 s instead
				// of 0.
				if (ti != null && ti.TrackTime > 0.66f && ti.TrackTime < 1.66f)
				{
					skeletonAnimation.state.ClearTracks();
					skeletonAnimation.AnimationName = "1_jump";
					ti = skeletonAnimation.state.GetCurrent(0);
					if (ti != null)
					{
						ti.TrackTime = 0.33f;
					}
				}
				else
				{
					skeletonAnimation.state.ClearTracks();
					skeletonAnimation.AnimationName = "1_jump";
					ti = skeletonAnimation.state.GetCurrent(0);
					if (ti != null)
					{
						ti.TrackTime = 0f;
					}
				}
				skeletonAnimation.timeScale = 1.2f;
				skeletonAnimation.loop = false;
				if (isVoiceSystemScenes)
				{
					CyvibexController.voiceOverAudio.PlayKeyAudio(movCamFrames, "THANKS");
				}
			}
		}

		private void OnInputDialogCancelButtonClick()
		{
			CloseSceneNoAction();
		}

		/// <summary>
		/// Skipped in auto-test or before the phone settles. The hand starts 10 units below the
		/// bubble and drags 150 units up; its "drag" callback lifts the icon the same 150 units and
		/// "back" returns it.
		/// </summary>
		public override void ShowHelper(bool isHint = false)
		{
            if (HandHelper.isInAutoTest) {
                HandHelper.AnimHelperStop(false);
                return;
            }

            if (!BubbleTrf || is_slidephone)
				return;

			Vector3 startPos = BubbleTrf.position + new Vector3(0, -10, -100);
			Vector3 endPos = startPos + new Vector3(0, 150, 0);

			HandHelper.Instance.Show(new Vector3(0f, 0f, -100f), Quaternion.identity);
            HandHelper.Instance.AnimHelper(startPos, endPos, Vector3.zero, "pause(0.2);move1(1.0);down(0.1);call(drag);move2(0.5);up(0.5);call(back);", true, delegate (string s)
            {
                if (s == "drag") {
                    MoveIconCo = StartCoroutine(MoveIcon(IconInitPos + new Vector3(0, 150, 0)));
                } else {
                    MoveIconCo = StartCoroutine(MoveIcon(IconInitPos));
                }
            });
        }
    }
}
