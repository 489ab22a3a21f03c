/*
 * Builds the language picker. CreateSceneInstance stores the new component in a static instance
 * and creates the base scene. InitScene lays out one flag tile per available language in a grid
 * fitted between the title and the bottom area. Pressing a tile moves the selector frame, a click
 * scrolls the tile into view, a double click acts like OK and a super long press applies the
 * language at once. OK on a language still in development offers release notification instead of
 * switching. Otherwise SetNewLanguage switches the language if it changed, rebuilds the back stack
 * and home scene, then returns to the previous scene after a delay.
 */
using System;
using System.Collections;
using UnityEngine;
using DG.Tweening;
using Cyvibex.Controllers;
using Cyvibex.L10n;
using Cyvibex.Utils;
using Cyvibex.Handlers;
using Cyvibex.TaskScripts;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Common;

namespace Cyvibex.Scenes
{
	/// <summary>
	/// Класс, который создает игровую сцену "Выбора языка"
	/// </summary>
	public class LangSelectionScene : ScrollArea
	{

		/// <summary>
		/// Static and always true here. It selects the texture background, white labels and a brown
		/// selector, and the false branches hold the other styling.
		/// </summary>
		private static bool isOldBgrd = true;
		/// <summary>
		/// Name of the language active when the tiles were built. SetNewLanguage compares it with
		/// languageNameSelected to decide whether anything changes.
		/// </summary>
		private string languageNameSelectedCurrent = "";
		/// <summary>
		/// Static so TryRefreshScene can rebuild with the size computed at creation.
		/// </summary>
		private static Vector2 areaSize = new Vector2();
		/// <summary>
		/// Tile size in padding units: 8 wide and 9.5 high, e.g. 160 × 190 for padding 20.
		/// </summary>
		private static Vector2 flagItemSize = new Vector2(padding * 8, padding * 9.5f);
		/// <summary>
		/// The selector frame is 30% larger than a tile.
		/// </summary>
		private Vector2 selectorSize = flagItemSize * 1.3f;

		private SunSprite imageForSelect;
		private GameObject[] flagObjs;
		private ButtonS[] flagBtnScrts;
		/// <summary>
		/// True for a development language when developer mode is off. Its flag is dimmed, and OK
		/// shows the notification dialog instead of switching.
		/// </summary>
		private bool[] flagsDevMode;
		private string[] langShortCode;
		private string[] transLangsNames;
		/// <summary>
		/// Index shared by the parallel arrays langShortCode, transLangsNames, flagObjs,
		/// flagBtnScrts and flagsDevMode.
		/// </summary>
		private int currentLanguageIdx;
		private string languageNameSelected;
		private static LangSelectionScene instance;
		/// <summary>
		/// Tile whose label was last turned white, starting at 0.
		/// </summary>
		private int lastLanguageIdx;

		public GameObject prevSceneObj = null;
		/// <summary>
		/// Single callback that each OnSwitchLanguage call replaces. SetNewLanguage invokes it.
		/// </summary>
		private Action onSwitchLanguage = null;

		/// <summary>
		/// Экземпляр класса предметной игровой сцены LangSelectionScene.
		/// </summary>
		public static LangSelectionScene Instance { get => instance; }

		/// <summary>
		/// Метод создает игровую сцену LangSelectionScene.
		/// </summary>
		public static GameObject CreateSceneInstance(GameObject lastSceneGo = null)
		{
			// Only one padding is taken off in total here, unlike the two used by other scenes.
			areaSize = new Vector2(ScreenWidth - padding, ScreenHeight - padding);

			Transform parentTrf = CyvibexController.oObjects.transform;
			Vector3 basePos = new Vector3(0, 0, -200f);

			GameObject goComponent = new GameObject();
			goComponent.transform.SetParent(parentTrf);
			goComponent.transform.localPosition = basePos;

			instance = goComponent.AddComponent<LangSelectionScene>();
			string sceneTitle = Localization.Translate("Language");
			if (isOldBgrd || AppConfig.EnableHomeSceneBorder)
				instance.titleColor = Color.white;
			// The last two flags are off when the home border is enabled.
			instance.CreateBaseObj("SelectLangScene", parentTrf, basePos, areaSize, sceneTitle, false, false, false, !AppConfig.EnableHomeSceneBorder, !AppConfig.EnableHomeSceneBorder);
			instance.InitScene(areaSize);

			// Assigned after InitScene because it is read only when leaving the scene.
			instance.prevSceneObj = lastSceneGo;

			return instance.gameObject;
		}

		/// <summary>
		/// Destroys only the flag container and rebuilds it with isRefresh set, so the background
		/// and OK button made on the first build are kept.
		/// </summary>
		public static void TryRefreshScene()
		{
			if (instance != null && instance.gameObject != null && instance.scrollAreaTrf != null)
			{
				TaskUtils.DestroyTrf(instance.scrollAreaTrf);

				instance.InitScene(areaSize, true);
			}
		}

		protected void InitScene(Vector2 sizeA, bool isRefresh = false)
		{

			buttonShiftYpos = CyvibexController.padding * 2;
			scrollAreaTrf = new GameObject("ScrollAreaObj").transform;
			scrollAreaTrf.SetParent(transform);
			scrollAreaTrf.localPosition = new Vector3(0, titleBottomYPos, -2f);

			// Background and OK button are created on the first build only.
			if (!isRefresh)
			{
				if (!AppConfig.EnableHomeSceneBorder)
					if (isOldBgrd)
						gameObject.CreateSpriteInScreen(Resources.Load<Texture2D>("Textures/fon"), TaskUtils.Anchor.MiddleCenter);
					else
					{
						GameObject panelObj = TaskUtils.CreateCustomPanel(transform, Vector3.zero, sizeA, "panelBorder");
						CyvibexController.LoadHomeBackground();
					}

				// With the home border, the OK button's z is taken from the border frame depth
				// relative to this object, minus a padding.
				float backBtnOffsetZ = AppConfig.EnableHomeSceneBorder ? CyvibexController.borderFramePosZ - transform.position.z - padding : -padding;
				Vector3 okBtnPos = new Vector3(0, -sizeA.y / 2 + padding * (AppConfig.EnableHomeSceneBorder ? 0.5f : 1.5f) + buttonSize.y / 2, backBtnOffsetZ);
				ButtonS_UI btnOk = ButtonS_UI.CreateButtonS(transform, okBtnPos, ButtonTypes.CheckMark, ButtonColors.Red);
				btnOk.gameObject.name = "ButtonOk";
				btnOk.SubscribeOnButtonClick(OnOkBtnClick);
			}

			// Short codes and translated names are paired by index.
			string[] langsShortDataArray = Localization.GetAvailableLangShortCodes();
			string[] langsTranslatedDataArray = Localization.GetAvailableTranslatedLangNames();

			int langItemsNum = langsShortDataArray.Length;
			langShortCode = new string[langItemsNum];
			transLangsNames = new string[langItemsNum];

			for (int i = 0; i < langItemsNum; i++)
			{
				langShortCode[i] = langsShortDataArray[i];
				transLangsNames[i] = langsTranslatedDataArray[i];
			}
			string currLANg = Common.Settings.Language;

			// If no code matches the current setting, currentLanguageIdx keeps its previous value,
			// 0 on the first build.
			for (int i = 0; i < langShortCode.Length; i++)
			{
				if (currLANg == langShortCode[i])
					currentLanguageIdx = i;
			}

			languageNameSelected = transLangsNames[currentLanguageIdx];

			languageNameSelectedCurrent = languageNameSelected;

			int flagNum = langShortCode.Length;
			int rowsNum = 0;
			int shiftCellDir = 0;
			float itemsZoneHeight = titleBottomYPos - bottomAreaTopYPos + CyvibexController.padding * 0.1f;

			Vector2[] flagSizeArray = new Vector2[flagNum];
			for (int i = 0; i < flagNum; i++)
				flagSizeArray[i] = flagItemSize;
			float itemDeviation = 0;
			Vector2 itemAreaSize = new Vector2();
			Vector2 itemAreaDeviation = new Vector2();
			float spacingX = flagSizeArray[0].x;

			// More than eight languages use either a fixed row count with a 10000-high area or the
			// zone height with no row count. For example, 12 languages at aspect 0.75 get the zone
			// height and no row count, while 25 at aspect 0.5 get 3 rows and a spacing height of
			// 0.51 of a tile width.
			if (flagNum > 2 * 4)
			{
				shiftCellDir = 0;
				itemDeviation = 10000;
				if (CyvibexController.safeAspect > 0.67f)
				{
					rowsNum = 4;
					if (flagNum <= 5 * 4)
					{
						itemDeviation = itemsZoneHeight;
						rowsNum = 0;
					}
					itemAreaDeviation = new Vector2(spacingX * 0.4f, spacingX * 0.3f);
					itemAreaSize = new Vector2(spacingX * 0.5f, spacingX * (flagNum <= 5 * 4 ? 0.4f : 0.54f));
				}
				else
				{
					rowsNum = 3;
					if (flagNum <= 5 * 3)
					{
						itemDeviation = itemsZoneHeight;
						rowsNum = 0;
					}
					itemAreaDeviation = new Vector2(spacingX * (isOldBgrd ? 0.2f : 0.4f), spacingX * 0.3f);
					itemAreaSize = new Vector2(spacingX * 0.4f, spacingX * (flagNum <= 5 * 3 || isOldBgrd ? 0.51f : 0.59f));
				}
			}
			else
			{
				// Eight or fewer languages always fit in the zone height, and four or fewer get
				// wider gaps.
				rowsNum = 0;
				shiftCellDir = 0;
				itemDeviation = itemsZoneHeight;

				if (CyvibexController.safeAspect > 0.67f)
				{
					itemAreaDeviation = new Vector2(spacingX * (flagNum <= 4 ? 1.7f : 0.4f), spacingX * (flagNum <= 4 ? 0.7f : 0.4f));
					itemAreaSize = new Vector2(spacingX * 0.8f, spacingX * 0.9f);
				}
				else
				{
					itemAreaDeviation = new Vector2(spacingX * (flagNum <= 4 ? 0.7f : 0.4f), spacingX * (flagNum <= 4 ? 0.7f : 0.3f));
					itemAreaSize = new Vector2(spacingX * 0.6f, spacingX * (flagNum < 4 ? 0.9f : 0.6f));
				}
			}

			Vector2[] flagPosArray;
			// Returns the scale applied to each tile and fills flagPosArray with tile centres
			// anchored at the upper centre.
			float scale = TaskUtils.SetGridFitInArea(flagSizeArray, new Vector2(sizeA.x, itemDeviation), flagNum,
													shiftCellDir, rowsNum, out flagPosArray,
													itemAreaDeviation, itemAreaSize,
													TaskUtils.Anchor.UpperCenter, true);

			//------------------------------

			flagObjs = new GameObject[langShortCode.Length];
			flagBtnScrts = new ButtonS[langShortCode.Length];
			flagsDevMode = new bool[langShortCode.Length];

			Texture2D testLangSprite = TaskUtils.GetLangFlagTexture(Localization.DefaultLanguage);
			// The default language's flag sets the aspect for every flag image, or 0.625 if it is
			// missing. With padding 20 a tile is 160 × 190 and a flag 160 × 100. The image is then
			// shifted up by 45, and the label strip is 90 high and centred at -50.
			float spriteSizeK = testLangSprite != null ? ((float)testLangSprite.height / (float)testLangSprite.width) : (250 / 400f);//250 /400 = 0,625
			float flagSizeX = flagItemSize.x;
			float flagSizeY = flagSizeX * spriteSizeK;
			Vector2 imgSize = new Vector2(flagItemSize.x, flagSizeY);
			float imgShiftY = flagItemSize.y / 2 - flagSizeY / 2;
			float lineAreaH = flagItemSize.y - flagSizeY;
			Vector2 fontAreaSize = new Vector2(flagItemSize.x * 1.25f, lineAreaH);
			float lineCentreGapY = -flagItemSize.y / 2 + lineAreaH / 2;

			for (int i = 0; i < langShortCode.Length; i++)
			{
				flagObjs[i] = new GameObject(langShortCode[i]);
				flagObjs[i].transform.SetParent(scrollAreaTrf);

				// Reuses the texture already loaded for the default language.
				Texture2D langFlagTxt = langShortCode[i] == Localization.DefaultLanguage ? testLangSprite : TaskUtils.GetLangFlagTexture(langShortCode[i]);

				SunSprite imgObj = SunSprite.CreateSpriteFromTexture("flagImg", flagObjs[i].transform, imgSize,
					langFlagTxt, false, false, 0f, 0f, TaskUtils.Anchor.MiddleCenter);
				imgObj.transform.localPosition = new Vector3(0, imgShiftY, -1f);

				ISunText langNameTxt = UTextCreate.CreateUiTextGO(flagObjs[i], "Text", false);
				langNameTxt.transf.localPosition = new Vector3(0, lineCentreGapY, -0.2f);
				langNameTxt.color = (isOldBgrd) ? Color.white : ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TextDefault];
				langNameTxt.TextContainerSize = fontAreaSize;
				langNameTxt.FontSize(20, 15);
				langNameTxt.text = transLangsNames[i];

				BoxCollider collider = flagObjs[i].AddComponent<BoxCollider>();
				collider.size = flagItemSize;
				ButtonS btnScr = flagObjs[i].AddComponent<ButtonS>();
				btnScr.SubscribeOnButtonClick(OnClickFlag);
				// Pressing down moves the selector at once. The click handler decides whether to
				// confirm, apply or scroll.
				btnScr.SubscribeOnDown(name =>
				{
					for (int j = 0; j < langShortCode.Length; j++)
					{
						if (name == langShortCode[j])
						{
							currentLanguageIdx = j;
						}
					}
					SetImgForSelect();
				});
				flagBtnScrts[i] = btnScr;
				flagObjs[i].transform.localScale *= scale;
				Vector3 flagPos = flagPosArray[i];
				flagPos.z = -0.5f;
				flagObjs[i].transform.localPosition = flagPos;

				// Development languages are dimmed to 35% alpha unless developer mode is on.
				flagsDevMode[i] = !Common.Settings.DeveloperMode && IsDevFlag(langShortCode[i]);

				if (flagsDevMode[i])
					imgObj.Color = new Color(1, 1, 1, 0.35f);
			}
			AddScroller(scrollAreaTrf.gameObject, new Vector2(ScreenWidth, itemsZoneHeight), true, true, padding * 4);

			SetImgForSelect(flagItemSize);

			// Scrolls so the current language's tile is visible when the scene opens.
			ScroolToPos(flagObjs[currentLanguageIdx].transform.localPosition.y);

			BackController.isBackPrevent = false;

		}

		/// <summary>
		/// A super long press calls SetNewLanguage directly, which skips the development-language
		/// check in OnOkBtnClick. A plain click scrolls only when the selector plus a 0.8 padding
		/// margin crosses the view's top or bottom. For example, top 500, tile y 420, selector
		/// height 247 and padding 20 give 500 - 420 - 123.5 - 16 = -59.5, which is animated over
		/// 0.2 s.
		/// </summary>
		private void OnClickFlag(string name)
		{
			int i = 0;
			for (i = 0; i < langShortCode.Length; i++)
			{
				if (name == langShortCode[i])
				{
					currentLanguageIdx = i;
				}
			}

			if (flagBtnScrts[currentLanguageIdx].IsDoubleClick)
			{
				OnOkBtnClick(string.Empty);
				return;
			}

			if (flagBtnScrts[currentLanguageIdx].isSuperLongPress)
			{
				SetNewLanguage();
				return;
			}

			Vector3 itemPos = flagObjs[currentLanguageIdx].transform.position;
			float areaTop = scrollAreaTrf.position.y;
			float areaBottom = areaTop - scrollViewSize.y;
			float fixTopDelta = areaTop - itemPos.y - selectorSize.y / 2 - 0.8f * padding;
			float fixBottomDelta = itemPos.y - areaBottom - selectorSize.y / 2 - 0.8f * padding;

			float animTime = 0.2f;
			if (fixTopDelta < 0)
			{
				scrollingHelper.AnimToPos(scrollingHelper.Position += new Vector2(0, fixTopDelta), animTime);
				return;
			}
			else if (fixBottomDelta < 0)
			{
				scrollingHelper.AnimToPos(scrollingHelper.Position -= new Vector2(0, fixBottomDelta), animTime);
				return;
			}
		}

		/// <summary>
		/// Linear search through the development language codes.
		/// </summary>
		bool IsDevFlag(string langShortName)
		{
			foreach (string devFlag in Localization.availableDevLangShortCodes)
				if (devFlag == langShortName)
					return true;
			return false;
		}

		/// <summary>
		/// The selector is created once and later reparented to the chosen tile. Any running tween
		/// is killed before a new 0.15 s move to the tile centre, so rapid presses don't stack.
		/// </summary>
		private void SetImgForSelect(Vector2 objSize = new Vector2())
		{
			Transform imgParent = flagObjs[currentLanguageIdx].transform;
			if (imageForSelect == null)
			{
				imageForSelect = SunSprite.CreateSpriteFromCollection("selImg", imgParent, selectorSize, "FrameCollection", "texture_stroke",
					false, false, 0.5f, 1, TaskUtils.Anchor.MiddleCenter);
				Color colorSelec = ColorUtils.cyvibexColors[isOldBgrd ? CyvibexController.CyvibexColors.BrownCell : CyvibexController.CyvibexColors.White];
				colorSelec.a = isOldBgrd ? 0.3f : 0.73f;
				imageForSelect.Color = colorSelec;
			}
			else
			{
				imageForSelect.transform.SetParent(imgParent);
			}

			languageNameSelected = transLangsNames[currentLanguageIdx];

			imageForSelect.transform.localScale = Vector3.one;
			if (DOTween.IsTweening(imageForSelect.transform))
				DOTween.Kill(imageForSelect.transform);

			imageForSelect.transform.DOLocalMove(Vector3.zero, 0.15f).OnComplete(() =>
			{
				// The title is translated into the selected language, so it previews the choice.
				SetTitleText(Localization.Translate("Language", langShortCode[currentLanguageIdx]));

				if (!isOldBgrd)
				{
					// Swaps label colours so only the selected tile's label is white.
					flagObjs[lastLanguageIdx].GetComponentInChildren<ISunText>().color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TextDefault];
					flagObjs[currentLanguageIdx].GetComponentInChildren<ISunText>().color = Color.white;
					lastLanguageIdx = currentLanguageIdx;
				}
			});
		}

		public void OnSwitchLanguage(Action action)
		{
			onSwitchLanguage = action;
		}

		/// <summary>
		/// For a development language, YES adds the code and ";" to the "lang_notif" preference
		/// once, shows a second dialog and returns while still subscribed. Any other button removes
		/// that code, unsubscribes and moves the selection back to the active language through
		/// OnClickFlag.
		/// </summary>
		protected void OnOkBtnClick(string id)
		{
			if (flagsDevMode[currentLanguageIdx])
			{
				bool userConfirm = false;
				DialogM.Show("info", Localization.Translate("LanguageUnderDev"),
							 Localization.Translate("YouCanNotifiAboutLangRelease"),
							 new string[] { Localization.Translate("NO"), Localization.Translate("YES") },
							 true, false, false);

				DialogM.SubscribeToButtonClick((idx) =>
				{
					if (idx == 1)
					{
						userConfirm = true;
						string notifiedLangs = PlayerPrefs.GetString("lang_notif", string.Empty);
						if (notifiedLangs.IndexOf(langShortCode[currentLanguageIdx] + ";") == -1)
						{
							PlayerPrefs.SetString("lang_notif", notifiedLangs + langShortCode[currentLanguageIdx] + ";");
						}
						DialogM.Show("info", Localization.Translate("LanguageUnderDev"),
							 Localization.Translate("DontDeleteApp"),
							 new string[] { Localization.Translate("OK") },
							 true, false, false);
						return;
					}

					// userConfirm is local and is set only just before the YES branch returns, so
					// this branch runs on every other button.
					if (!userConfirm)
					{
						string notifiedLangs = PlayerPrefs.GetString("lang_notif", string.Empty);
						string curLang = langShortCode[currentLanguageIdx] + ";";
						// The length check skips an empty code, whose entry would be only ";".
						if (curLang.Length > 1)
							PlayerPrefs.SetString("lang_notif", notifiedLangs.Replace(curLang, ""));
					}

					DialogM.UnSubscribeToButtonClick();
					OnClickFlag(Common.Settings.Language);
				});
				return;
			}

			ScroolToPos(flagObjs[currentLanguageIdx].transform.localPosition.y);
			PlatformAPIs.ResetLangNotifIfNeed("");
			SetNewLanguage();
		}

		/// <summary>
		/// The language, back stack, home scene and shop lists change only when the selected name
		/// differs. The confirmation flag, callback and return to the previous scene happen every
		/// time.
		/// </summary>
		private void SetNewLanguage()
		{

			if (languageNameSelectedCurrent != languageNameSelected)
			{
				Common.Settings.switchToLanguage(langShortCode[currentLanguageIdx]);
				BackController.Clear();
				// After a switch the back stack holds only the user info entry.
				BackController.Push(BackController.SceneType.UserInfo, -1, -1);
				HomeScene.Instance.RefreshScene(true);
				TaskScripts.ShopScene.ResetMediaLists();
			}

			PlayerPrefs.SetInt("IsLanguageConfirmed", 1);
			onSwitchLanguage?.Invoke();
			ReturnToPreviousScene(0.3f);
		}

		public void ReturnToPreviousScene(float delay = 0)
		{
			StartCoroutine(ReturnToPreviousSceneIe(delay));	
		}

        /// <summary>
        /// Destroy takes effect after the current frame, so the rest of this coroutine still runs.
        /// The avatar scene is chosen when no age is set, avatars are enabled and the age selector
        /// is off. Otherwise the previous scene is reactivated and its UserInfoScript, if any,
        /// reinitialised.
        /// </summary>
        IEnumerator ReturnToPreviousSceneIe(float delay){
			
			yield return new WaitForSeconds(delay);
			Destroy(gameObject);
			if (string.IsNullOrEmpty(Common.Settings.UserAgeString) && AppConfig.isAvatarsScene && !AppConfig.EnableAgeSelector)
			{
				CyvibexController.LoadAvatars();
			}
			else if (prevSceneObj != null)
			{
				prevSceneObj.SetActive(true);
				UserInfoScript infoScr = prevSceneObj.GetComponent<UserInfoScript>();
				if (infoScr != null)
				{
					infoScr.InitObjects();
				}
			}
		}

		private void OnDestroy()
		{
			// Clears the static reference so Instance and TryRefreshScene don't reach a destroyed
			// scene.
			instance = null;
		}

	}
}
