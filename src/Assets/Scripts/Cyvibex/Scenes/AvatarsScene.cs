/*
 * Runs the avatar-picker screen: avatar names are read from a text resource, each is shown as a
 * sprite on a 3D selection wheel, and the chosen one is confirmed with a forward button. The
 * wheel's selection callback updates a speech bubble and the global avatar string. A per-avatar
 * nickname, keyed by wheel index, is kept in a static dictionary and persisted to PlayerPrefs as
 * one semicolon-joined string. InitAvartarsList must fill the static list before InitScene builds
 * the wheel, or the scene quits.
 */
using Cyvibex.Common;
using Cyvibex.Controllers;
using Cyvibex.Handlers;
using Cyvibex.L10n;
using Cyvibex.Models.Tasks;
using Cyvibex.Models.TaskParts;
using Cyvibex.TaskScripts;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Cyvibex.Scenes
{
	public class AvatarsScene : TaskScript
	{
		/// <summary>
		/// Shared by every instance; an entry's position is the avatar's item id on the wheel and
		/// the key for its nickname.
		/// </summary>
		static public List<string>		 			avatarList 			= new List<string>();
		/// <summary>
		/// Keyed by avatar index, not by name, so it must stay aligned with the order of
		/// avatarList.
		/// </summary>
		public static Dictionary<int, string>			avatarNicksList 	= new Dictionary<int, string>();
		private List<Answer> 							answers 			= new List<Answer>();

		private ButtonS_UI		buttonOk				= null;
		private Transform		sceneBackgroundTrfm		= null;
		private ISunText 		titleText;
		private int 			avatarSelectedIdx 		= 0;
		private TaskChooseAnswers task;
		private bool 			showDifficultySelectorIntro;
		private static 			AvatarsScene instance;
		private SunInputText 	sunInputText;
		private SunSprite[] 	sunItems;
		private WheelAiming 	avatarsWheel;
		/// <summary>
		/// Last wheel index reported by the selection callback; also decides which avatar a
		/// committed nickname is saved for.
		/// </summary>
		private int				itemInxLast				= 0;
		private Vector2			answerBubbleAreaSize;
		private GameObject		answerBubble;
		private Vector2			workAreaSize;

		public static AvatarsScene Instance
		{
			get
			{
				// Built only on first access; after the object is destroyed, Unity's overloaded
				// null check makes this true again, so the next access rebuilds the scene.
				if (instance == null)
				{
					GameObject go = new GameObject("UserCharacterSelection");
					instance = go.AddComponent<AvatarsScene>();
					instance.transform.SetParent(CyvibexController.oObjects.transform);
					Vector3 pos = instance.transform.localPosition;
					pos.x = 0;
					pos.y = 0;
					pos.z = -1;
					instance.transform.localPosition = pos;

					// The home background is unloaded before the full-screen background texture is
					// placed on the new scene object.
					CyvibexController.UnloadHomeBackground();
					TaskUtils.CreateSpriteInScreen(instance.gameObject, Resources.Load<Texture2D>("Textures/fon"), TaskUtils.Anchor.MiddleCenter);
				}

				return instance;
			}
		}

		protected GameObject[]	answerObjects;
		protected GameObject 	TitleObj;
		protected Vector2		bubbleAreaSize;
		protected bool 			isAnswerGiven 			= false;
		protected bool			choiceSingle			= false;

		private void SetAreas(Task.Area[] areasData, BoxCollider bkgCollider)
		{
			// Рассчитываем автоматические размеры условий
			for(int i = 0; i < areasData.Length; i++)
			{
				// Only areas named "bubble" and "work" are used; any other name is ignored.
				if(areasData[i].name == "bubble")
				{
					TitleObj = areasData[i].oArea;
					bubbleAreaSize = new Vector2(areasData[i].rect.width, areasData[i].rect.height);
				}
				else if(areasData[i].name == "work")
				{
					workAreaSize = oWorkArea.GetComponent<BoxCollider>().size;

					answerBubbleAreaSize = new Vector2(CyvibexController.ScreenWidth * 0.85f, CyvibexController.ScreenHeight * 0.1f);
					answerBubble = TaskUtils.CreateBubble("", answerBubbleAreaSize,  "AnswerBubbleUI", oWorkArea.transform, -10f, false, 0, 0, new Vector4(CyvibexController.padding, CyvibexController.padding, CyvibexController.padding, CyvibexController.padding / 3), "Textures/white_bubble", areasData[i].itemsBgColor, areasData[i].fontColor, areasData[i].itemsFontEffectColor);
					Vector3 answerBubblePos = answerBubble.transform.localPosition;
					answerBubblePos.y = 0;
					answerBubblePos.z = -CyvibexController.padding * 10;
					answerBubble.transform.localPosition = answerBubblePos;
				}
			}
		}

		public override void RunTask(bool isRunPlayVoiceover = true)
		{
			forceHintHide = true;

			// Always passes false, so no voiceover plays whatever the caller asked for.
			base.RunTask(false);		// Override base method
		}

		public void InitScene()
		{
			HideLoadingIndicator(false);

			/* Workaream */
			oWorkArea = new GameObject("Work");
			oWorkArea.transform.SetParent(transform);
			BoxCollider workAreaCollider = oWorkArea.AddComponent<BoxCollider>();
			// The work area takes the full width and 80% of the height, and that height sizes the
			// wheel items later.
			workAreaCollider.size = workAreaSize = new Vector3(CyvibexController.ScreenWidth, CyvibexController.ScreenHeight * 0.8f, 1f);

			answerBubbleAreaSize = new Vector2(CyvibexController.ScreenWidth * 0.85f, CyvibexController.ScreenHeight * 0.1f);
			Color bubbleBgColor		= Color.white;
			Color bubbleFlangeColor	= CyvibexController.defaultBlackColor;
			Color bubbleOutlineColor= Color.gray;
			answerBubble = TaskUtils.CreateBubble("", answerBubbleAreaSize,  "AnswerBubble", oWorkArea.transform, -10f, false, 0, 0, new Vector4(CyvibexController.padding, CyvibexController.padding, CyvibexController.padding, CyvibexController.padding / 3), "Textures/white_bubble", bubbleBgColor, bubbleFlangeColor, bubbleOutlineColor, true);
			Vector3 answerBubblePos = answerBubble.transform.localPosition;
			// Lifts the name bubble 20% of the screen height above centre, in front of the wheel.
			answerBubblePos.y = CyvibexController.ScreenHeight * 0.2f;
			answerBubblePos.z = -250f;
			answerBubble.transform.localPosition = answerBubblePos;

			/* Show first hand help */
			if (!Settings.AutoTest)
			{
				HandHelper.AnimHelperStop(false);
			}

			// scene background
			sceneBackgroundTrfm = new GameObject("BackGrdObj").transform;
			sceneBackgroundTrfm.SetParent(transform);
			sceneBackgroundTrfm.localPosition = new Vector3(0, 0, -10);

			// U.I. text
			titleText = UTextCreate.CreateUiTextGO(gameObject, "Title", true);
			titleText.transf.SetParent(sceneBackgroundTrfm);
			Vector2 size = new Vector2 ((int)(CyvibexController.ScreenWidth - CyvibexController.padding * 4), 100.0f);

			// center it in screen
			titleText.TextContainerSize = size;
			// Top-aligns the title; with ScreenHeight 1000, a height of 100 and padding 10, y =
			// 500 - 50 - 30 = 420.
			titleText.transf.localPosition = new Vector3(0, CyvibexController.ScreenHeight / 2 - size.y / 2 - CyvibexController.padding * 3, -10f);
			titleText.FontSize(45, 15);
			titleText.color = Color.white;

			BackController.Clear();
			BackController.Push(BackController.SceneType.UserInfo);
			Settings.UserAgeString = "3";
			buttonOk = ButtonS_UI.CreateButtonS(sceneBackgroundTrfm, new Vector3(0, -CyvibexController.ScreenHeight * 0.5f + CyvibexController.NaviBarHeight * 0.5f, CyvibexController.naviBarPosZ), CyvibexController.ButtonTypes.CheckMark, CyvibexController.ButtonColors.Red);
			buttonOk.gameObject.name = "ButtonOk";
			buttonOk.EnableButtonUI(true);
			buttonOk.ButtonType = CyvibexController.ButtonTypes.Forward;
			// Confirmation goes through OnClickOkBtn, which saves the avatar and leaves the scene.
			buttonOk.SubscribeOnButtonClick(OnClickOkBtn);

			// A screen-sized 3D collider and a 2D one mean a raycast anywhere on screen hits an
			// object, so Update can spot a tap outside the bubble.
			GameObject clickProtection3d = new GameObject ("ClickProtection3d");
			clickProtection3d.transform.SetParent (transform);
			size = new Vector2 (CyvibexController.ScreenWidth, CyvibexController.ScreenHeight);
			clickProtection3d.AddComponent<BoxCollider> ().size = size;

			GameObject clickProtection2d = new GameObject ("ClickProtection2d");
			clickProtection2d.transform.SetParent (transform);
			clickProtection2d.AddComponent<BoxCollider2D> ();
			clickProtection2d.AddComponent<ClickProtection2d> ().SetSize (size);

			titleText.text = Localization.Translate("AvatarQuestionText");

			// Must run after the title and bubble exist, since wheel selection writes into the
			// bubble; if no avatars were loaded it quits the task.
			SetAvatarWheelCtrl();

			BackController.isBackPrevent = false;
		}

		void ShowSunInputText()
		{
			var textCtrl = answerBubble.GetComponentInChildren<BubbleUI_Script>();
			float fontSize = textCtrl.GetFontSize();
			Vector2 textContainerSize = textCtrl.TitleTextMesh.TextContainerSize;
			Vector3 localPos = new Vector3 (0, textContainerSize.y * 0.5f, -CyvibexController.padding * 0.2f);
			// Pinned to the upper centre of the bubble's text container, at half its height, and
			// uses the bubble's font size so the typed text lines up with the shown name.
			sunInputText = SunInputText.CreateNewObj ("SunInputText", textCtrl.transform, textContainerSize, localPos, TextAnchor.UpperCenter, false, fontSize, SunInputText.Flag.None);
			sunInputText.SetColorScheme(CyvibexController.defaultBlackColor, Color.cyan, Color.gray);
			sunInputText.Text = textCtrl.GetTitleText;
			sunInputText.DummyText = Localization.Translate("Type nick");
			// Nicknames are capped at 12 characters.
			sunInputText.CharCountMax = 12;
			sunInputText.SetCursorIdlePos (Vector3.zero);
			sunInputText.InitCursor ();
			sunInputText.ShowKeybord ();
		}

		public static void InitAvartarsList()
		{
			TextAsset textAsset = Resources.Load<TextAsset>("Avatars/avatars");
			if(textAsset != null && !string.IsNullOrEmpty(textAsset.text))
			{
				// Carriage returns are stripped so CRLF and LF files split the same;
				// StringSplitOptions.None keeps empty lines, so each line becomes one entry in
				// file order.
				string[] lines = textAsset.text.Replace("\r", string.Empty).Split(new[] { "\n" }, System.StringSplitOptions.None);
				for (int i = 0; i < lines.Length; i++)
				{
					avatarList.Add(lines[i]);
				}
			}
		}

		private void SetAvatarWheelCtrl()
		{
			// Items are 30% of the work-area height; with ScreenHeight 1000 the area is 800 high,
			// so items are 240 units tall.
			float itemScreenSize	= Mathf.Clamp(30, 0f, 100f) * workAreaSize.y / 100f;
			string itemName 		= "Avatar";
			Texture2D[] textures	= null;
			Texture2D[] textureHls	= null;
			if (avatarList.Count > 0)
			{
				textures 	= new Texture2D[avatarList.Count];
				textureHls = new Texture2D[avatarList.Count];
				sunItems = new SunSprite[textures.Length];

				for (int i = 0; i < textures.Length; i++)
				{
					textures[i] = (Texture2D)Resources.Load<Texture>("Avatars/" + avatarList[i]);
					textureHls[i] = 	(Texture2D)Resources.Load<Texture>("Avatars/" + avatarList[i] + "Hl");
					Answer answer = new Answer();
					answer.text = avatarList[i];
					answer.imageTexts = new string[]{Localization.Translate(avatarList[i])};
					answers.Add(answer);

					// An avatar whose texture fails to load gets no sprite, leaving a null slot in
					// sunItems at that index.
					if(textures[i] != null)
					{
						// Aspect ratio height over width; a 200x400 texture gives 2, so at 240
						// tall the item is 120 wide.
						float height = (float)textures[i].height / (float)textures[i].width;
						Vector2 areaItem = new Vector2(itemScreenSize / height, itemScreenSize);
						sunItems[i] = SunSprite.CreateSpriteFromTexture("Item_" + i.ToString(), transform, areaItem, textures[i], false, false, 0f, 0f, TaskUtils.Anchor.MiddleCenter, false);
						sunItems[i].ItemId = i;
					}
				}
				if(textureHls[0] == null)
				{
					textureHls = null;
				}

				_loaded = true;
			}
			else
			{
				Quit("Not set Avatars");
				return;
			}

			Vector3 newWheelSize = new Vector3 (CyvibexController.ScreenWidth*0.8f, itemScreenSize * 0.5f, CyvibexController.ScreenWidth*0.8f);
			avatarsWheel = WheelAiming.CreateNewInstance ("AvatarsWheel", transform, newWheelSize, new Vector3(0, 0, 0), false, false, null, true);
			avatarsWheel.CreatePointsObjW(textures.Length, sunItems, 1f, true, itemName, true, true);
			avatarsWheel.transform.localEulerAngles = new Vector3(-14, 0, 0);
			avatarsWheel.transform.localPosition = new Vector3(0, -CyvibexController.padding * 20, -CyvibexController.ScreenWidth*0.45f);
			avatarsWheel.SubscribeOnSelectItem(SetSelectionEffect);

			// Empty segments are skipped, so each nickname keeps the key of its position; ";Bob;;"
			// yields only key 1 = "Bob".
			string[] txtNicks					= PlayerPrefs.GetString("AvatarNicks", string.Empty).Split(';');
			avatarNicksList.Clear();
			for(int i = 0; i < txtNicks.Length; i++)
				if(!string.IsNullOrEmpty(txtNicks[i]))
					avatarNicksList.Add(i, txtNicks[i]);
			
			// IndexOf returns -1 when the saved avatar string is not in the list.
			avatarsWheel.SetToItemIdx(avatarList.IndexOf(CyvibexController.avatarStr));

			if(HandHelper.isInAutoTest)
			{
				bActivateHelper = true;
				isHelperAnimated = false;
			}
		}

		private void SetSelectionEffect(int itemInx)
		{
			var textCtrl = answerBubble.GetComponentInChildren<BubbleUI_Script>();
			// A saved nickname takes priority over the localized avatar name.
			var item = avatarNicksList.ContainsKey(itemInx) && !string.IsNullOrEmpty(avatarNicksList[itemInx]) ? avatarNicksList[itemInx] : Localization.Translate(answers[itemInx].imageTexts[0]);
			textCtrl.BubbleAllUpdate(item, string.Empty, answerBubbleAreaSize);

			// The swipe sound plays only when the index changes, not when the same item is
			// reported again.
			if(itemInxLast != itemInx)
			{
				CyvibexController.soundControl.PlayRandomAudio(CyvibexController.soundControl.swipes, "swipe_");
			}
			CyvibexController.avatarStr = avatarList[itemInx];
			itemInxLast = itemInx;
		}

		void Update()
		{
			if (!InitBaseTaskUpdate())
			{
				return;
			}

			// SunInputText update
			if (sunInputText != null)
			{
				sunInputText.UpdateInputText ();
			}

			// The hand helper may animate only when there is no wheel or while it is being
			// dragged.
			isCanAnimHelper = avatarsWheel == null || avatarsWheel.IsWheelDrag;

			#region check problem
			// Select Items
			RaycastHit hit;
			if(InputS.GetMouseButtonDown(0) && Physics.Raycast(MainCamera.ScreenPointToRay(posMouse), out hit, CyvibexController.RayDistance))
			{
				Transform hitTransform 		= hit.collider.transform;
				string hitTransformName 	= hitTransform.name;
				// Any tap that hits something other than the bubble or the input field commits the
				// input and closes it.
				if (sunInputText != null && hitTransformName != "AnswerBubble" && hitTransformName != "SunInputText")
				{
					// Empty input leaves any earlier nickname for that avatar unchanged.
					if(!string.IsNullOrEmpty(sunInputText.Text))
					{
						if (!avatarNicksList.ContainsKey(itemInxLast))
						{
							avatarNicksList.Add(itemInxLast, sunInputText.Text);
						}
						else
						{
							avatarNicksList[itemInxLast] = sunInputText.Text;
						}

						var textCtrl = answerBubble.GetComponentInChildren<BubbleUI_Script>();
						textCtrl.BubbleAllUpdate(avatarNicksList[itemInxLast], string.Empty, answerBubbleAreaSize);

						string txtNicks = string.Empty;
						// Writes one entry per avatar, with empty text for those with no nickname,
						// so positions match indices on reload; three avatars with only index 1
						// named give ";Bob;;".
						for(int i = 0; i < avatarList.Count; i++)
						{
							txtNicks = txtNicks + (avatarNicksList.ContainsKey(i) ? avatarNicksList[i] : string.Empty) + ";";
						}
						PlayerPrefs.SetString("AvatarNicks", txtNicks);
					}

					Destroy(sunInputText.gameObject);
					sunInputText		= null;
				}
			}
			#endregion problem

			isAnswerGiven		= false;
		}

		public override void SetPause(bool value)
		{
			base.SetPause(value);
			// Disabling the component stops Update, and with it wheel taps and input handling,
			// while paused.
			enabled = !value;
		}

		public virtual bool CheckAllCorrect(bool isLoad = false)
		{
			if(!choiceSingle)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// The callback's index argument is ignored; the avatar is whatever the wheel last
		/// selected.
		/// </summary>
		private void OnClickOkBtn(int idx)
		{
			Settings.Avatar = CyvibexController.avatarStr;
			Main.UpdateUserProps(true);
			string eventName = "WizardAvatar";
			Dictionary<string, object> eventParameters = new Dictionary<string, object>();
			eventParameters.Add("avatar", CyvibexController.avatarStr);
			Main.SendEvent(eventName, eventParameters);

			// Home is loaded and refreshed before this object is destroyed; Unity's Destroy takes
			// effect after the current frame.
			CyvibexController.mainScript.OnAccountSceneDone();
			CyvibexController.LoadHome(false);
			HomeScene.Instance.RefreshScene(false);
			Destroy(gameObject);
		}

		protected override bool AnimHelper()
		{
			// Outside auto-test no coroutine starts, but the method still returns true.
			if(HandHelper.isInAutoTest)
				StartCoroutine(AnimHelperIe());
			return true;
		}

		private IEnumerator AnimHelperIe()
		{
			yield return new WaitForSeconds (0.5f);

			// Checked again after the delay, since the auto-test flag may have changed while
			// waiting.
			if(HandHelper.isInAutoTest)
			{
				HandHelper.Instance.Show(new Vector3(0, 0, CyvibexController.handPosZ), Quaternion.identity);
			}
		}
	}
}
