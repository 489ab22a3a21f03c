/*
 * Runs an answer-choosing task. Start keeps the task's answers that fit the current language; for
 * image pairs it shuffles them, caps their count and adds each one twice. Area setup, item texture
 * loading and background loading then pass control through callbacks into CreateItemsInAreas,
 * which builds the item objects, restores the saved selection and calls SetTask. Each frame
 * UpdateThis turns presses and releases on objects tagged "item" into selection changes, optional
 * dragging and click effects, and sets isAnswerGiven. OnUpdateThis consumes that flag to grade
 * through CheckAllCorrect and, when the chosen answer links to another task, to navigate there.
 * The empty virtual members are hooks that derived types override for prefabs, grid settings, item
 * placement and effects.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Cyvibex.Common;
using Cyvibex.Handlers;
using Cyvibex.IO;
using Cyvibex.Models.Results;
using Cyvibex.Models.Tasks;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using UnityEngine;

namespace Cyvibex.TaskScripts
{
	public class TaskChooseAnswersScript : TaskScript
	{
		protected TaskChooseAnswers task;
		protected TaskChooseAnswersResult result;
		/// <summary>
		/// Item objects built by CreateAnswersButtons, in the same order as answers; each one's
		/// ItemAnim.itemId is set to its index here.
		/// </summary>
		protected GameObject[] answerObjects;
		protected int effectMode, imageMode;
		/// <summary>
		/// Both arrays run parallel to answers; an answerTxts entry stays null when its answer has
		/// no text.
		/// </summary>
		protected string[] texShortNames, answerTxts;
		/// <summary>
		/// Item hit at press time; it is non-null from press until release, and while set it blocks
		/// the early return in UpdateThis for Done tasks.
		/// </summary>
		protected GameObject dragObj = null;
		private float dragPosZ;
		/// <summary>
		/// Offset from the drag pointer to the object, kept so the object does not jump under the
		/// pointer while dragged.
		/// </summary>
		private Vector2 shiftDrag;
		/// <summary>
		/// Position at the last hover check during a drag; a new check runs only after more than 3
		/// units of vertical movement.
		/// </summary>
		private Vector2 dragPosLast;
		protected bool isItemAnimated;
		private ItemAnim itemAnimSel;
		protected GameObject oBubbleUI;
		protected Vector2 bubbleAreaSize;
		protected bool tailRightOrient;
		protected bool doDrag;
		public bool isAnyAnswer;
		protected Color itemFontColorDef, itemFontShadowColorDef;
		protected bool isItemsScrollable;
		protected ItemColorList[] itemsColors;
		protected ScrollingHandler scroller;
		protected bool choiceSingle;
		protected Color checkMarkColor;
		protected int columnCount, rowCount;
		protected Vector2 parentSize, prefSize;
		protected bool dragAnim;

		/// <summary>
		/// Scale given on release to a selected item in multiple choice; CreateAnswersButtons
		/// recomputes it and caps it at 1.2.
		/// </summary>
		protected float scaleDef = 1f;
		/// <summary>
		/// Bubble text. Single choice holds one "- text" line. Multiple choice appends "\n- text"
		/// for each selected item, and removal strips that exact pattern.
		/// </summary>
		protected string answerText = "";
		protected Color selectedItemFontColor = Color.white;
		protected Vector2 itemsPadding = Vector2.zero, itemsSpacing = Vector2.zero, itemsSize = Vector2.zero;
		private TaskUtils.Anchor itemsAlignment = TaskUtils.Anchor.MiddleCenter;
		/// <summary>
		/// Set on a confirmed click in shop view when the answer is correct; OnUpdateThis turns it
		/// into the target task's shop tag.
		/// </summary>
		private bool isAllButThisLgForTaskByLink;
		private bool isItemClick;
		protected bool isSelectOnUpButton;
		/// <summary>
		/// scrolling is the OR of this frame's and last frame's scroller state, so input stays
		/// blocked for one extra frame after scrolling stops.
		/// </summary>
		private bool scrolling, prevScrolling;
		protected bool isAnswerGiven;
		/// <summary>
		/// Count of selected items in multiple choice, compared with task.maxCorrectAnswers in
		/// SelectButton.
		/// </summary>
		private int buttonsSelectedCount;
		/// <summary>
		/// Set by UnselectIncorrectButtons when selections remain after wrong ones are dropped;
		/// OnDonePanelHidden uses it to grade again.
		/// </summary>
		private bool isAllCorrectWhenUnselectIncorrect;
		protected bool forceSaveWrongResult;

		/// <summary>
		/// Answers actually shown, in display order; for image pairs every kept source answer
		/// appears twice.
		/// </summary>
		public List<Models.TaskParts.Answer> answers = new List<Models.TaskParts.Answer>();
		#region Init

		/// <summary>
		/// Builds the displayed answer list and text arrays, then hands control to area loading,
		/// which drives all later setup.
		/// </summary>
		private void Start()
		{
			// A null task stops setup here, so no items are built.
			task = (TaskChooseAnswers)InitCurrentTask();
			if (task == null) {
				return;
			}

			if (task.answers == null || task.answers.Length == 0) {
				Debug.LogWarning("task.answers is null, quitting.");
				Quit("");
				return;
			}

			imageMode = task.imageMode;

			// Example: image pairs with 12 answers at difficulty 1 keep the first 6 after
			// shuffling, which gives 12 tiles after duplication. The God4Kids flavor always caps
			// at 8; otherwise difficulty 0, 1 and 2 cap at 4, 6 and 8, and any other level caps at
			// 10.
			var iAnswerCount = task.answers.Length;
			if (task.view == TaskChooseAnswers.View.ImagePairs) {
				// Shuffling before the cap means a different subset of pairs can be chosen on each
				// run.
				task.answers.ShuffleArray();
				if (AppConfig.flavor == AppConfig.Flavor.God4Kids) {
					if (iAnswerCount > 8) {
						iAnswerCount = 8;
					}
				} else {
					switch (Settings.LevelOfDifficulty) {
						case 0:
							if (iAnswerCount > 4) {
								iAnswerCount = 4;
							}
							break;
						case 1:
							if (iAnswerCount > 6) {
								iAnswerCount = 6;
							}
							break;
						case 2:
							if (iAnswerCount > 8) {
								iAnswerCount = 8;
							}
							break;
						default:
							if (iAnswerCount > 10) {
								iAnswerCount = 10;
							}
							break;
					}
				}
			}
			// Answers that are not relevant for the language are skipped, so answers can be
			// shorter than iAnswerCount and its indices need not match task.answers.
			for (var i = 0; i < iAnswerCount; i++) {
				if (task.IsAnswRelevantByLang(i)) {
					answers.Add(task.answers[i]);
					if (task.view == TaskChooseAnswers.View.ImagePairs) {
						answers.Add(task.answers[i]);
					}
				}
			}

			// Reorders the duplicated list by random keys, so the two copies of an answer are no
			// longer placed back to back.
			if (task.view == TaskChooseAnswers.View.ImagePairs) {
				var rnd = new System.Random();
				answers = answers.OrderBy(item => rnd.Next()).ToList();
			}

			result = (TaskChooseAnswersResult)LessonResult.GetTaskResult(task);

			// Without an image text, a name is built from the index; for example index 3 gives
			// "ShortText3".
			texShortNames = new string[answers.Count];
			answerTxts = new string[answers.Count];
			for (var i = 0; i < answers.Count; i++) {
				if (answers[i].imageTexts != null && answers[i].imageTexts.Length > 0) {
					texShortNames[i] = answers[i].imageTexts[0];
				}
				else {
					texShortNames[i] = "ShortText"+i;
				}
				if (!string.IsNullOrEmpty(answers[i].text)) {
					answerTxts[i] = answers[i].text;
				}
			}

			// SetOnStart runs before choiceSingle is assigned, so overrides cannot rely on it yet.
			// LoadTaskAreas receives SetAreas as a callback.
			SetOnStart();

			choiceSingle = task.choice == TaskChooseAnswers.Choice.Single;

			LoadTaskAreas(SetAreas);
		}

		protected virtual void SetOnStart()
		{
		}

		/// <summary>
		/// Handles two named areas and ignores all others. "bubble" is moved forward in z and, when
		/// answers are shown in the title, becomes the speech bubble with its tail. "work" supplies
		/// item colors, sizes and alignment, and then starts texture loading.
		/// </summary>
		protected virtual void SetAreas(Task.Area[] areasData, BoxCollider bkgCollider)
		{
			for (int i = 0; i < areasData.Length; i++) {
				if (areasData[i].name == "bubble") {
					var pos = areasData[i].oArea.transform.localPosition;
					pos.z = -CyvibexController.padding * 1.5f;
					areasData[i].oArea.transform.localPosition = pos;
					if (task.isAnswersInTitle) {
						bubbleAreaSize = new Vector2(areasData[i].rect.width, areasData[i].rect.height);
						oBubbleUI = areasData[i].oArea;
						float bubbleWidth = 95f;
						// tailLeft is a percentage across the bubble with 50 as the center, scaled
						// to 95% of the area width. Example: tailLeft 75 and width 10 give
						// 25*(95*10/100)/100 = 2.375. A tailLeft of 0 or less gives 0.
						float tailAnch = task.tailLeft > 0
							? (task.tailLeft - 50f) * (bubbleWidth * bubbleAreaSize.x / 100f) / 100f
							: 0f;
						oBubbleUI.GetComponentInChildren<BubbleUI_Script>().SetTail(tailRightOrient, task.tailTop, tailAnch,
							areasData[i].bgColor);
					}
				} else if (areasData[i].name == "work") {
					if (areasData[i].itemsFontColor != TaskUtils.colorZero) {
						itemFontColorDef = areasData[i].itemsFontColor;
					}

					itemFontShadowColorDef = areasData[i].itemsFontEffectColor;
					if (areasData[i].selectedItemsFontColor != TaskUtils.colorZero)
						selectedItemFontColor = areasData[i].selectedItemsFontColor;
					if (areasData[i].itemsPadding != Vector2.zero)
						itemsPadding = CyvibexController.ScreenHeight / 100 * areasData[i].itemsPadding;
					if (areasData[i].itemsSpacing != Vector2.zero)
						itemsSpacing = CyvibexController.ScreenHeight / 100 * areasData[i].itemsSpacing;
					if (areasData[i].itemsSize != Vector2.zero)
						itemsSize = CyvibexController.ScreenHeight / 100 * areasData[i].itemsSize;
					checkMarkColor = areasData[i].selectedItemsBgColor;

					itemsAlignment = areasData[i].itemsAlignment;
					isItemsScrollable = areasData[i].isScrollable;
					// For positioned_buttons and drop views with a task image, item textures load
					// only after the task image arrives. imPath is copied to a local so the
					// callback sees this area's path.
					if (!string.IsNullOrEmpty(task.imagePath) && (task.viewStr == "positioned_buttons" || task.viewStr == "drop")) {
						string imPath = areasData[i].itemsBgImagePath;
						Storage.GetTexture(task.imagePath, (texture) => { LoadTextures(texture, imPath); });
					}
					else {
						LoadTextures(null, areasData[i].itemsBgImagePath);
					}
				}
			}
		}

		protected virtual void OnLoadTaskImageTexture(Texture2D texture)
		{
		}

		/// <summary>
		/// Collects each answer's first image path, leaving null where there is none. Text-only
		/// answers get 4x4 blank textures instead of downloads. The texture count always equals
		/// answers.Count, and later it sizes the grid.
		/// </summary>
		protected virtual void LoadTextures(Texture2D imageTexture, string itemsBgImagePath)
		{
			string[] urls = new string[answers.Count];
			for (int i = 0; i < answers.Count; i++) {
				if (answers[i].imagePaths != null && answers[i].imagePaths.Length != 0) {
					urls[i] = answers[i].imagePaths[0];
				}
			}
			if (task.onlyTextInAnswers) {
				Texture2D[] textures = new Texture2D[answers.Count];
				for (int i = 0; i < textures.Length; i++) {
					textures[i] = new Texture2D(4, 4);
				}
				LoadBackGrdTextures(textures, string.Empty);
			} else {
				Storage.GetTextures(urls, (Texture2D[] textures) => {
					LoadBackGrdTextures(textures, itemsBgImagePath);
				});
			}
		}

		/// <summary>
		/// Picks a background for each answer: its own bgImagePath, else the area's shared image,
		/// else its second image path. When no answer gets one, items are created with null
		/// backgrounds and the default area prefab is used.
		/// </summary>
		private void LoadBackGrdTextures(Texture2D[] textures, string itemsBgImagePath)
		{
			var urls = new string[answers.Count];
			bool isBgEmpty = true;
			for (var i = 0; i < answers.Count; i++) {
				if (!string.IsNullOrEmpty(answers[i].bgImagePath)) {
					urls[i] = answers[i].bgImagePath;
					isBgEmpty = false;
				} else if (!string.IsNullOrEmpty(itemsBgImagePath)) {
					urls[i] = itemsBgImagePath;
					isBgEmpty = false;
				} else if (answers[i].imagePaths != null && answers[i].imagePaths.Length > 1 && 
				           !string.IsNullOrEmpty(answers[i].imagePaths[1])) {
					urls[i] = answers[i].imagePaths[1];
					isBgEmpty = false;
				}
			}
			
			if (!isBgEmpty) {
				Storage.GetTextures(urls, (Texture2D[] bgTextures) => {
					CreateItemsInAreas(oWorkArea, textures, bgTextures);
				});
			} else {
				CreateItemsInAreas(oWorkArea, textures, null);
			}
		}

		/// <summary>
		/// Fits the grid to the work area's collider and the prefab's item size, then runs a fixed
		/// sequence: create buttons, OnCreateAnswers, clear selection, restore the result,
		/// OnAfterLoadResult, SetTask. LoadResult needs answerObjects, so it must come after
		/// creation.
		/// </summary>
		private void CreateItemsInAreas(GameObject parentArea, Texture2D[] textures, Texture2D[] bgTextures)
		{
			var prefObj = GetAreaPrefabs();
			if (prefObj != null) {
				// устанавливаем размеры области в которой следует разместить плитки
				var boxColliderParent = parentArea.GetComponent<BoxCollider>();
				// Image pairs use a square area: a landscape area is narrowed to its height, so
				// 16x9 becomes 9x9.
				if (task.view == TaskChooseAnswers.View.ImagePairs && boxColliderParent.size.x > boxColliderParent.size.y) {
					boxColliderParent.size = new Vector3(boxColliderParent.size.y, boxColliderParent.size.y, boxColliderParent.size.z);
				}

				parentSize = boxColliderParent.size;

				// Item size comes from the first one found: the prefab's BoxCollider, its
				// RectTransform sizeDelta, its ISunText container, or a padding-sized square.
				var boxColliderPref = prefObj.GetComponent<BoxCollider>();
				if (boxColliderPref == null) {
					var rt = prefObj.GetComponent<RectTransform>();
					if (rt == null) {
						var sunText = prefObj.GetComponent<ISunText>();
						// устанавливаем размеры одной из плиток
						if (sunText != null) {
							prefSize = sunText.TextContainerSize;
						}
						else {
							prefSize = new Vector2(CyvibexController.padding, CyvibexController.padding);
						}
					}
					else {
						prefSize = rt.sizeDelta;
					}
				}
				else {
					prefSize = boxColliderPref.size;
				}

				var optCountData = TaskUtils.GetOptimalColRowCount(parentSize, prefSize, textures.Length);
				columnCount = (int)optCountData.x;
				rowCount = (int)optCountData.y;
				// Image pairs with fewer than 3 columns and under 10 tiles get a 70%-height area
				// and swap rows with columns, so 2 columns by 3 rows becomes 3 columns by 2 rows.
				if (task.view == TaskChooseAnswers.View.ImagePairs &&
				    columnCount < 3 && textures.Length < 10) { //подгон по макету, когда пар не много
					boxColliderParent.size = new Vector3(boxColliderParent.size.x, 0.7f * boxColliderParent.size.y,
						boxColliderParent.size.z);
					int tmpCol = rowCount;
					rowCount = columnCount;
					columnCount = tmpCol;
				}
			}

			CreateAnswersButtons(prefObj, parentArea, textures, bgTextures);

			OnCreateAnswers();

			UnselectButtons();
			LoadResult();

			OnAfterLoadResult();

			SetTask();
		}

		public virtual void OnAfterLoadResult()
		{
		}

		public virtual void OnCreateAnswers()
		{
		}

		/// <summary>
		/// Builds the background template for items, works out each item's color, creates the item
		/// objects with one of three layout helpers, indexes and tags them, sets up scrolling and
		/// the press scale, and passes the content on to SetItemsToAreas.
		/// </summary>
		protected virtual void CreateAnswersButtons(GameObject prefObj, GameObject parentArea, Texture2D[] textures,
			Texture2D[] bgTextures)
		{
			prefObj.transform.SetParent(CyvibexController.objectsTrf);
			prefObj.transform.localPosition = new Vector3(0f, 0f, 50f);
			// окно фона для кнопок
			GameObject oPrefBg = null;

			// The default sliced area is drawn at quarter scale with 0.45 borders; a background
			// collection uses full scale and no border.
			float scaleAnsw = 0.25f;
			float borderSize = 0.45f;
			bool createSpriteColl = false;
			if (bgTextures != null) {
				var srtNames = new string[bgTextures.Length];
				for (var j = 0; j < bgTextures.Length; j++) {
					srtNames[j] = "bgimage_" + j;
				}

				oPrefBg = SpriteCollectionUtils.CreateCollection(bgTextures, srtNames);
				SpriteCollectionUtils.SetCreatedCollection(gameObject, "");
				// If the collection cannot be created, the method returns before any items are
				// made.
				if (oPrefBg == null) {
					Debug.LogWarning("Not create antlas from bgTextures!");
					return;
				}

				createSpriteColl = true;
				scaleAnsw = 1f;
				borderSize = 0f;
			}

			if (oPrefBg == null) {
				oPrefBg = Instantiate(Resources.Load("Prefabs/Tasks/Common/prefArea3")) as GameObject;
			}

			oPrefBg.transform.SetParent(transform);

			var slicedSprite = oPrefBg.GetComponent<tk2dSlicedSprite>();
			slicedSprite.GetComponent<tk2dSlicedSprite>().scale = new Vector3(scaleAnsw, scaleAnsw, 1f);
			var highlightSprite = slicedSprite.transform.Find("highlightSprite");
			if (highlightSprite != null) {
				highlightSprite.GetComponent<tk2dSlicedSprite>().scale = new Vector3(scaleAnsw, scaleAnsw, 1f);
			}

			slicedSprite.borderLeft = borderSize;
			slicedSprite.borderRight = borderSize;
			slicedSprite.borderTop = borderSize;
			slicedSprite.borderBottom = borderSize;

			Vector2 areaPadding, areaSpacing;
			Color areasColor;
			SetAreasGridProperty(out areaPadding, out areaSpacing, out areasColor);

			var areasColors = new Color[answers.Count];
			itemsColors = new ItemColorList[answers.Count];
			// itemBgColor is a ';'-separated color list. The area color is the third entry when
			// there are at least three, else the first, so "a;b;c" uses c and "a;b" uses a. A
			// missing or default color becomes white.
			for (var i = 0; i < answers.Count; i++) {
				string itemBgColors = answers[i].itemBgColor;
				// Every entry gets at least a one-element array, even when no colors are given.
				itemsColors[i].colors = new Color[1]; //для shop
				if (!string.IsNullOrEmpty(itemBgColors)) {
					var colorStrs = itemBgColors.Split(new char[] {';'},
						System.StringSplitOptions.RemoveEmptyEntries);
					var lt = new List<Color>();
					foreach (var colStr in colorStrs) {
						lt.Add(ColorUtils.GetColorFromRGBAstr(colStr));
					}

					itemsColors[i].colors = lt.ToArray();
					areasColors[i] = itemsColors[i].colors[itemsColors[i].colors.Length > 2 ? 2 : 0];
				}

				if (areasColors[i] == default(Color))
					areasColors[i] = Color.white;
			}

			// When SetAreasGridProperty supplies no color, the first answer's color is used for
			// the whole grid.
			if (areasColor == default(Color)) {
				areasColor = areasColors[0];
			}

			var scrollYshift = 0f;
			// !!! главное !!!
			if ((task.view == TaskChooseAnswers.View.Default && isItemsScrollable) || task.view == TaskChooseAnswers.View.Toggle) {
				answerObjects = TaskUtils.CreateTextPanels(oPrefBg, parentArea.transform, parentSize, areaPadding, answerTxts,
					areasColor, itemsAlignment, 3);
			} else if (task.view == TaskChooseAnswers.View.Shop ||
			           (isItemsScrollable && task.view == TaskChooseAnswers.View.Images)) {
				answerObjects = TaskUtils.CreateSquarePlaceholders(oPrefBg, textures.Length, itemsSize, parentArea.transform,
					parentSize, areaPadding, areaSpacing, areasColor, task.itemType);

				// Content height comes from the last placeholder's y offset. When the content is
				// shorter than the area, every item moves down by half the leftover height minus
				// the padding. Example: area 10, content 6, padding 0.5 give (10-6)/2-0.5 = 1.5.
				var objHeight = Mathf.Abs(answerObjects[answerObjects.Length - 1].transform.localPosition.y) +
				              itemsSize.y / 2 - areaPadding.y;
				var topShift = parentSize.y - objHeight;
				topShift = topShift / 2 - areaPadding.y;
				scrollYshift = topShift > 0 ? topShift : 0f;
			} else {
				bool TestHasText = !string.IsNullOrEmpty(answerTxts[0]);
				answerObjects = TaskUtils.CreateAreasGrid(rowCount, columnCount, parentArea, Vector2.one * CyvibexController.padding,
					Vector2.one * CyvibexController.padding, true, task.itemType, areasColor, oPrefBg, null, TestHasText);
			}

			// Each item stores its answer id, text and list index. startPosition holds the shifted
			// position, and the "item" tag is what the raycasts in UpdateThis look for. Items from
			// a background collection get a BoxCollider so physics raycasts can hit them.
			for (var i = 0; i < answers.Count; i++) {
				answerObjects[i].GetComponent<ItemAnim>().idMark = answers[i].id;
				answerObjects[i].GetComponent<ItemAnim>().text = answerTxts[i];
				answerObjects[i].GetComponent<ItemAnim>().itemId = i;
				var pos = answerObjects[i].transform.localPosition;
				if (scrollYshift > 0f) {
					pos.y -= scrollYshift;
					answerObjects[i].transform.localPosition = pos;
				}
				answerObjects[i].GetComponent<ItemAnim>().startPosition = pos;
				answerObjects[i].tag = "item";
				if (bgTextures != null) {
					answerObjects[i].AddComponent<BoxCollider>();
				}
			}

			Destroy(oPrefBg);

			if (answerObjects.Length > 0) {
				// в прокручиваемых задачах, если много элементов, активирует скролинг
				if (isItemsScrollable) {
					var go = answerObjects[0].transform.parent.gameObject;
					var sh = go.AddComponent<ScrollingHelper>();
					scroller = sh.SetScrollController(CyvibexController.DirectionMode.Vertical,
						new Vector2(parentSize.x, parentSize.y), true, true, areaPadding.y);
					isSelectOnUpButton = false;
					// если на фоне отображается навигационная панель то скрываем маску снизу 
					if (CyvibexController._NavigationBar.IsVisible && 
					    parentArea.transform.position.y - parentArea.GetComponent<BoxCollider>().size.y * 0.5f < 
					    -CyvibexController.ScreenHeight * 0.5f + 1.05f * CyvibexController.GetNaviBarHeight()) {
						Destroy(go.transform.Find("oMaskTk2dBot").gameObject);
					}
				}
				// устанавливает значение увеличения кнопок при нажатии
				float spriteWidth = answerObjects[0].GetComponent<tk2dSlicedSprite>().dimensions.x * scaleAnsw;
				scaleDef = (areaPadding.x * 1.3f + spriteWidth) / spriteWidth;
				scaleDef = scaleDef > 1.2f ? 1.2f : scaleDef;
				SetItemsToAreas(prefObj, textures, areasColors, answerTxts, createSpriteColl);
			}

			Destroy(prefObj);
		}

		/// <summary>
		/// Supplies the item prefab; the null returned here skips the layout size calculation.
		/// </summary>
		protected virtual GameObject GetAreaPrefabs()
		{
			return null;
		}

		/// <summary>
		/// All outputs default to zero; a zero color makes CreateAnswersButtons fall back to the
		/// first answer's color.
		/// </summary>
		protected virtual void SetAreasGridProperty(out Vector2 areaPadding, out Vector2 areaSpacing,
			out Color areasColor)
		{
			areaPadding = new Vector2();
			areaSpacing = new Vector2();
			areasColor = new Color();
		}

		protected virtual void SetItemsToAreas(GameObject prefObj, Texture2D[] textures, Color[] areasColors,
			string[] texts, bool isBgTextures = false)
		{
		}

		#endregion

		#region Update

		private void Update()
		{
			// When InitBaseTaskUpdate returns false, no input is handled this frame.
			if (!InitBaseTaskUpdate(true, true)) {
				return;
			}

			UpdateThis();
		}

		/// <summary>
		/// Per-frame input. A press selects the item, or only shows a press effect when selection
		/// waits for release, and may start a drag. A release on the same item confirms the choice,
		/// and a release elsewhere undoes a press-time selection. Scrolling cancels a held selected
		/// item. Once the status is Done and nothing is being dragged, input stops.
		/// </summary>
		protected virtual void UpdateThis()
		{
			if (scroller != null && isItemsScrollable) {
				scroller.ScrollController();
				bool st = scroller.didScrolling || scroller.isAnimating;
				scrolling = st || prevScrolling;
				prevScrolling = st;
			}

			if (currStatusFromResult == TaskResult.Status.Done && dragObj == null && !dragAnim) {
				// Toggles are disabled once; finding one already disabled ends the loop, so later
				// frames stop early.
				if (task.view == TaskChooseAnswers.View.Toggle) {
					foreach (var oAns in answerObjects) {
						var toggle = oAns.GetComponentInChildren<ToggleS>();
						if (toggle != null) {
							if (!toggle.enabled) break;
							toggle.enabled = false;
						}
					}
				}
				return;
			}

			isCanAnimHelper = dragObj == null;

			// Presses during scrolling, or in the frame right after it, are ignored.
			if (!scrolling && InputS.GetMouseButtonDown(0)) {
				RaycastHit hit;
				if (Physics.Raycast(MainCamera.ScreenPointToRay(posMouse), out hit,
					CyvibexController.RayDistance) && dragObj == null && !dragAnim) {
					if (hit.collider.tag == "item") {
						if (HintsPanel.IsInstance && HintsPanel.Instance.IsPanelShown) {
							HintsPanel.Instance.HidePanel(0.5f);
						}

						dragObj = hit.collider.gameObject;
						itemAnimSel = dragObj.GetComponent<ItemAnim>();
						isItemClick = true;
						showDonePanelDelayedForOldNav = true;

						if (!isSelectOnUpButton) {
							SelectButton(itemAnimSel.itemId);
						} else {
							ClickDownItemEffect(itemAnimSel.itemId, true);
						}

						if (doDrag) {
							// The drag object moves 10 units lower in z while dragged, and
							// shiftDrag keeps its offset from the pointer for the following
							// frames.
							dragPosZ = dragObj.transform.position.z - 10;
							shiftDrag = new Vector2(dragObj.transform.position.x - posDrag.x,
								dragObj.transform.position.y - posDrag.y);
							dragObj.transform.position = new Vector3(dragObj.transform.position.x + shiftDrag.x,
								dragObj.transform.position.y + shiftDrag.y, dragPosZ);
						}

						// Any earlier link target is cleared; only a confirmed release sets it
						// again.
						answerGotoTaskId = -1;
					}
				}
			}

			if (InputS.GetMouseButtonUp(0) || HandHelper.isClickUp) {
				// isClickUp lets the hint hand simulate a release; it is cleared here so it acts
				// only once.
				HandHelper.isClickUp = false;
				if (itemAnimSel == null || dragObj == null)
					return;
				// A release counts as outside unless the raycast hits the same item that was
				// pressed; a release while scrolling always counts as outside.
				var clickedOutsideButton = true;
				RaycastHit hit;
				var clikedOnAnySelfButton = false;
				if (!scrolling && Physics.Raycast(MainCamera.ScreenPointToRay(posMouse), out hit, CyvibexController.RayDistance)) {
					if (dragObj != null) {
						var ia = hit.collider.GetComponent<ItemAnim>();
						clikedOnAnySelfButton = hit.collider.tag == "item" && ia != null && ia.itemId == itemAnimSel.itemId;
						if (isItemClick && clikedOnAnySelfButton) {
							clickedOutsideButton = false;
							isItemClick = false;
							if(isSelectOnUpButton){
								SelectButton(itemAnimSel.itemId);
							}

							// A confirmed click stores the answer's gotoTaskId, which OnUpdateThis
							// uses to navigate.
							var answ = answers[itemAnimSel.itemId];
							if (answ != null) {
								answerGotoTaskId = answ.gotoTaskId;
								isAllButThisLgForTaskByLink =
									((TaskChooseAnswers)CurrentTask).view == TaskChooseAnswers.View.Shop && answ.isCorrect;
							}
						}
					}
				}
				// Releasing off the item undoes the selection that was made on press.
				if (isItemClick && !clikedOnAnySelfButton) {
					if(!isSelectOnUpButton){
						UnSelectButton(itemAnimSel.itemId);
					}
				}
				ClickUpItemEffect(itemAnimSel.itemId, clickedOutsideButton);
				dragObj = null;
				itemAnimSel = null;
			}

			if (dragObj != null && doDrag) {
				dragObj.transform.position = new Vector3(posDrag.x + shiftDrag.x,
					posDrag.y + shiftDrag.y, dragPosZ);
				// During a drag, each time the item has moved more than 3 units vertically, a ray
				// cast forward from 2 units behind it looks for an item underneath. isItemAnimated
				// stops DragItemEffect from firing again until it is cleared.
				if (Mathf.Abs(dragPosLast.y - dragObj.transform.position.y) > 3) {
					dragPosLast = dragObj.transform.position;
					RaycastHit hit;
					var scrPosOver = MainCamera.ScreenToWorldPoint(posMouse);
					scrPosOver.z = dragObj.transform.position.z + 2f;
					Physics.Raycast(scrPosOver, new Vector3(0f, 0f, 1f), out hit, 200);
					if (hit.collider != null && hit.collider.tag == "item") {
						var itemAnim = hit.collider.GetComponent<ItemAnim>();
						if (itemAnim != null && !isItemAnimated) {
							isItemAnimated = true;

							DragItemEffect(itemAnim, itemAnimSel);
						}
					}
				}
			}

			// If scrolling starts while a selected item is held, the press is ended as a release
			// outside the item.
			if (scrolling && itemAnimSel != null && itemAnimSel.isSelected) {
				ClickUpItemEffect(itemAnimSel.itemId, true);
				dragObj = null;
				itemAnimSel = null;
			}

			OnUpdateThis();
		}

		/// <summary>
		/// Grades once for each given answer. After CheckAllCorrect, a link to a task that exists
		/// in the lesson hides the star score, deletes the group's results unless the view is shop
		/// or music, tags the target task and navigates to it.
		/// </summary>
		protected void OnUpdateThis()
		{
			// если дан полный ответ сохраняем данные
			if (isAnswerGiven) {
				CheckAllCorrect();
				isAnswerGiven = false;

				if (answerGotoTaskId > -1) {
					var newTaskIdx = CurrentTask.lesson.GetTaskIdxByTaskId(answerGotoTaskId);
					if (newTaskIdx > -1) {
						bShowStarScoreOnExit = false;
						if (((TaskChooseAnswers) CurrentTask).view !=
						    TaskChooseAnswers.View.Shop &&
						    ((TaskChooseAnswers) CurrentTask).view !=
						    TaskChooseAnswers.View.Music) {
							LessonResult.DeleteTaskGroupResult(task);
						}

						// The tag is "allButThisLg" only after a correct shop click, otherwise
						// empty.
						CurrentTask.lesson.GetTaskById(answerGotoTaskId).shop_tag = isAllButThisLgForTaskByLink ? "allButThisLg" : "";
						CyvibexController._LessonNavigation.GoToTask(newTaskIdx, true, false,
							CyvibexController.TransitionMode.ForceOverlay, true);
					}
				}
			}
		}

		protected virtual void DragItemEffect(ItemAnim itemAnimSt, ItemAnim itemAnimSel)
		{
		}

		/// <summary>
		/// Adds the points to both the task's extra score and the diamond panel. The label gets "+"
		/// only for positive values: 15 shows "+15", -5 shows "-5" and 0 shows "0".
		/// </summary>
		public void AddScore(int itemScore, bool isFlyShow, Vector3 pos)
		{
			AddAdditionalPointsScore(itemScore);
			DiamondScorePanel.Instance.AddAdditionalScore(itemScore);
			if (isFlyShow) {
				ScoreFly.Show(transform, (itemScore > 0 ? "+" : "") + itemScore, pos, -1f, Color.yellow);
			}
		}

		/// <summary>
		/// Single choice kills running tweens and scales the item back to 1. Multiple choice scales
		/// a selected item to scaleDef, times 0.94 for squares (1.13 becomes 1.0622), and an
		/// unselected item to 1. Unselected items lose their highlight and selected ones play their
		/// sound. The isAnswerGiven flag makes the next OnUpdateThis grade.
		/// </summary>
		protected virtual void ClickUpItemEffect(int idx, bool isClickOutsideButton = false)
		{
			if (answerObjects == null || answerObjects[idx] == null) {
				return;
			}

			var itemAnim = answerObjects[idx].GetComponent<ItemAnim>();
			if (choiceSingle) {
				answerObjects[idx].transform.DOKill();
				answerObjects[idx].transform.DOScale(1f, 0.2f);
			} else {
				var koef = task.itemType == TaskChooseAnswers.ItemType.Square ? 0.94f : 1f;
				itemAnim.DoEffScale(itemAnim.isSelected ? scaleDef * koef : 1f, PERCENT_WIDTH_TO_MOVE_IN);
			}

			if (!itemAnim.isSelected) {
				if (task.itemType == TaskChooseAnswers.ItemType.Circle) {
					var circleSprite = answerObjects[idx].GetComponentInChildren<CircleSprite>();
					if (circleSprite != null) {
						circleSprite.SelectEffect(false);
					}
				} else {
					var areaHelper = answerObjects[idx].GetComponentInChildren<AreaHelper>();
					if (areaHelper != null) {
						areaHelper.SelectEffect(false);
					}
				}
			}

			if (itemAnim.isSelected) {
				PlayImageSound(itemAnim);
			}

			isAnswerGiven = true;
		}

		protected void PlayImageSound(ItemAnim itemAnim)
		{
			if (answers != null && itemAnim != null) {
				// itemId indexes answers, which matches because items are created in answers
				// order.
				var answOne = answers[itemAnim.itemId];
				if (answOne == null) {
					return;
				}
				if (!string.IsNullOrEmpty(answOne.imageSoundPath)) {
					playVoiceover4Answer(answOne.imageSoundPath);
				}
			}
		}
		
		protected virtual void ClickDownItemEffect(int idx, bool isSelect, bool isLoad = false)
		{
		}

		/// <summary>
		/// In single choice the item is always selected after every item is cleared, and the bubble
		/// shows only its line. In multiple choice a press toggles the item. Going over
		/// maxCorrectAnswers deselects the first other selected item in list order; for example,
		/// with a maximum of 2, a third selection drops one earlier item.
		/// </summary>
		protected virtual void SelectButton(int idx, bool isLoad = false)
		{
			var itemAnim = answerObjects[idx].GetComponent<ItemAnim>();
			var ansText = itemAnim.text;
			if (choiceSingle) {
				UnselectButtons();
				answerText = "- " + ansText;
				itemAnim.isSelected = true;
				ClickDownItemEffect(idx, itemAnim.isSelected, isLoad);
			} else {
				if (itemAnim.isSelected) {
					itemAnim.isSelected = false;
					ClickDownItemEffect(idx, itemAnim.isSelected, isLoad);
					answerText = answerText.Replace("\n- " + ansText, "");
					buttonsSelectedCount--;
				} else {
					itemAnim.isSelected = true;
					ClickDownItemEffect(idx, itemAnim.isSelected, isLoad);
					answerText = answerText + "\n- " + ansText;
					buttonsSelectedCount++;
					if (buttonsSelectedCount > task.maxCorrectAnswers) {
						UnselectAllotExceptOne(itemAnim.itemId);
					}
				}
			}

			if (oBubbleUI != null) {
				oBubbleUI.GetComponentInChildren<BubbleUI_Script>().BubbleAllUpdate(sTitle, answerText, bubbleAreaSize);
			}
		}

		/// <summary>
		/// Single choice clears every item and the bubble text. Multiple choice deselects only this
		/// item, and only if it is selected.
		/// </summary>
		protected virtual void UnSelectButton(int idx, bool isLoad = false)
		{
			var itemAnim = answerObjects[idx].GetComponent<ItemAnim>();
			var ansText = itemAnim.text;
			if (choiceSingle) {
				UnselectButtons();
				answerText = "";
				itemAnim.isSelected = false;
			} else {
				if (itemAnim.isSelected) {
					itemAnim.isSelected = false;
					answerText = answerText.Replace("\n- " + ansText, "");
					buttonsSelectedCount--;
				}
			}

			if (oBubbleUI != null) {
				oBubbleUI.GetComponentInChildren<BubbleUI_Script>().BubbleAllUpdate(sTitle, answerText, bubbleAreaSize);
			}
		}

		/// <summary>
		/// Resets every item and the count, with the load flag passed to the effects; answerText is
		/// left unchanged.
		/// </summary>
		private void UnselectButtons()
		{
			for (var i = 0; i < answerObjects.Length; i++) {
				answerObjects[i].GetComponent<ItemAnim>().isSelected = false;
				ClickDownItemEffect(i, false, true);
			}

			buttonsSelectedCount = 0;
		}

		/// <summary>
		/// Drops selected items whose answer is wrong. Because the count only decreases, the flag
		/// ends true exactly when at least one selection is left; for example, 3 selected with 1
		/// wrong leaves 2 and gives true.
		/// </summary>
		private void UnselectIncorrectButtons()
		{
			isAllCorrectWhenUnselectIncorrect = true;
			for (var i = 0; i < answerObjects.Length; i++) {
				var itemAnim = answerObjects[i].GetComponent<ItemAnim>();
				if (itemAnim.isSelected && i < answers.Count && !answers[i].isCorrect) {
					itemAnim.isSelected = false;
					ClickDownItemEffect(i, false, true);
					buttonsSelectedCount--;
				}
				if ((itemAnim.isSelected && i < answers.Count && !answers[i].isCorrect) ||
				    buttonsSelectedCount <= 0)
					isAllCorrectWhenUnselectIncorrect = false;
			}
		}

		/// <summary>
		/// A pending flag from UnselectIncorrectButtons triggers one more grading pass on the
		/// remaining selections once the done panel hides.
		/// </summary>
		protected override void OnDonePanelHidden()
		{
			if (isAllCorrectWhenUnselectIncorrect) {
				isAnswerGiven = true;
				isAllCorrectWhenUnselectIncorrect = false;
			}
		}

		private void UnselectAllotExceptOne(int idxButton)
		{
			// The break means at most one other item is deselected per call.
			for (var i = 0; i < answerObjects.Length; i++) {
				if (idxButton != answerObjects[i].GetComponent<ItemAnim>().itemId &&
				    answerObjects[i].GetComponent<ItemAnim>().isSelected) {
					string ansText = answerObjects[i].GetComponent<ItemAnim>().text;
					answerText = answerText.Replace("\n- " + ansText, "");
					answerObjects[i].GetComponent<ItemAnim>().isSelected = false;
					ClickDownItemEffect(i, false, true);
					buttonsSelectedCount--;
					break;
				}
			}

			if (oBubbleUI != null) {
				oBubbleUI.GetComponentInChildren<BubbleUI_Script>().BubbleAllUpdate(sTitle, answerText, bubbleAreaSize);
			}
		}

		/// <summary>
		/// the main logic of the task.
		/// </summary>
		/// <returns></returns>
		public virtual bool CheckAllCorrect(bool isLoad = false)
		{
			// Single choice starts false and becomes true when a selected item is correct and no
			// link target is pending; a link to a task the lesson lacks is cleared first. Multiple
			// choice starts true and is turned false by the rules below.
			var isAllCorrect = choiceSingle ? false : true;
			var selAnsCount = 0;
			var selCorAnsCount = 0;
			if (choiceSingle) {
				if (answerGotoTaskId != -1 &&
				    CyvibexController._LessonScene.lesson.GetTaskById(answerGotoTaskId) == null) {
					answerGotoTaskId = -1;
				}

				for (var i = 0; i < answerObjects.Length; i++) {
					var itemAnim = answerObjects[i].GetComponent<ItemAnim>();
					if (itemAnim.isSelected) {
						selAnsCount++;
						if (i < answers.Count &&
						    itemAnim.isSelected == answers[i].isCorrect &&
						    answerGotoTaskId == -1) {
							isAllCorrect = true;
							break;
						}
					}
				}
			} else {
				for (var i = 0; i < answerObjects.Length; i++) {
					var itemAnim = answerObjects[i].GetComponent<ItemAnim>();
					if (itemAnim.isSelected) {
						selAnsCount++;
						if (i < answers.Count && answers[i].isCorrect &&
						    itemAnim.isSelected == answers[i].isCorrect) {
							selCorAnsCount++;
						}
					} else if (itemAnim.unknownState) {
						isAllCorrect = false;
					}
				}
				
				// MultyLimitCorrect needs correct selections between min and max and no wrong
				// ones, so min 1, max 2 with 2 correct and 1 wrong fails. MultiOnlyCorrect fails
				// on any wrong selection. MultiAnyCorrect fails only when nothing correct is
				// chosen and min is above 0.
				if (task.answType == TaskChooseAnswers.AnswType.MultyLimitCorrect) {
					if (selCorAnsCount > task.maxCorrectAnswers || 
					    selCorAnsCount < task.minCorrectAnswers ||
					    selAnsCount > selCorAnsCount) {
						isAllCorrect = false;
					}	
				} else if (task.answType == TaskChooseAnswers.AnswType.MultiOnlyCorrect) {
					if (selAnsCount != selCorAnsCount) {
						isAllCorrect = false;
					}
				}
				else if (task.answType == TaskChooseAnswers.AnswType.MultiAnyCorrect &&
				         selCorAnsCount == 0 && task.minCorrectAnswers > 0) {
					isAllCorrect = false;
				}
			}

			// In multiple choice, fewer total selections than minCorrectAnswers fails under every
			// answer type.
			if (task.choice == TaskChooseAnswers.Choice.Multiple && isAllCorrect &&
			    selAnsCount < task.minCorrectAnswers) {
				isAllCorrect = false;
			}

			// A single-choice task that is its own group root and has a link, where the chosen
			// answer also links, is not counted correct until its status is Done.
			if (task.choice == TaskChooseAnswers.Choice.Single &&
			    task.taskId == task.belongsToGroupId &&
			    task.gotoTaskId > -1 &&
			    answerGotoTaskId > -1 &&
			    currStatus != TaskResult.Status.Done) {
				isAllCorrect = false;
			}

			// isLoad is passed on, so restored results are reported as loads rather than new
			// answers.
			SelectedAnswCount = selAnsCount;

			forceHideDonePanelForOldNav = task.choice == TaskChooseAnswers.Choice.Multiple && task.allAnswersCorrect;
			showDonePanelDelayedForOldNav = true;
			NotifyOnNewAnswerGiven(isAllCorrect, isLoad);

			return isAllCorrect;
		}

		public override void SetPause(bool value)
		{
			// Unity's overloaded == treats a destroyed component as null, so a pause call after
			// destruction is ignored.
			if (this == null) return;
			base.SetPause(value);
			// Disabling the component stops Update while paused.
			enabled = !value;
		}

		private bool IsNotSaveWrongResult
		{
			get
			{
				// True only when the app setting drops wrong answers, the task shows a check-mark
				// button, not all answers are correct, and forceSaveWrongResult is off.
				return AppConfig.isNotSaveWrongResultInChooseAnswers &&
				       CurrentTask != null && CurrentTask.isShowCheckMarkButton &&
				       !isCorrectAllAnswers && !forceSaveWrongResult;
			}
		}

		public override void OnClickCheckMarkBtn()
		{
			// A fully correct answer outside drop view awards 15 points, shown a quarter
			// screen-width to the right of and a fifth screen-height below the task.
			if (isCorrectAllAnswers && task.view != TaskChooseAnswers.View.Drop) {
				Vector3 pos = transform.position;
				pos.x += CyvibexController.ScreenWidth * 0.25f;
				pos.y -= CyvibexController.ScreenHeight * 0.2f;
				AddScore(15, true, pos);
			}

			if (IsNotSaveWrongResult) {
				UnselectIncorrectButtons();
			}
		}

		/// <summary>
		/// Toggle view saves On toggles as positive ids and Off toggles as negative ids, so id 7
		/// Off is stored as -7; other toggle states are skipped. Other views save the ids of
		/// selected items. Item indices are stored alongside the ids.
		/// </summary>
		public override void SaveResult()
		{
			if (PreviewMode || !_loaded) {
				return;
			}

			if (task == null) {
				Debug.LogWarning("no task init, can't save result!");
				return;
			}
			var answerIds = new List<int>();
			var answerInxs = new List<int>();

			if (answerObjects == null) {
				return;
			}

			for (var i = 0; i < answerObjects.Length; i++) {
				var itemAnim = answerObjects[i].GetComponent<ItemAnim>();
				if (task.view == TaskChooseAnswers.View.Toggle) {
					var toggle = answerObjects[i].GetComponentInChildren<ToggleS>();
					if (toggle != null) {
						if (toggle.State == ToggleS.States.On) {
							answerIds.Add(itemAnim.idMark);
							answerInxs.Add(i);
						} else if (toggle.State == ToggleS.States.Off) {
							answerIds.Add(-itemAnim.idMark);
							answerInxs.Add(i);
						}
					}
				} else {
					if (itemAnim.isSelected) {
						answerIds.Add(itemAnim.idMark);
						answerInxs.Add(i);
					}
				}
			}
			
			var newResult = new TaskChooseAnswersResult(task.taskId) {
				answerInxs = new int[answerInxs.Count],
				answerIds = new int[answerIds.Count]
			};
			if (answerIds.Count > 0) {
				// When wrong results are not saved, an entry whose selection does not match its
				// correctness becomes -1 in both arrays, so the array lengths stay the same.
				if (IsNotSaveWrongResult) {
					for (var i = 0; i < answerIds.Count; i++) {
						if (answerInxs[i] < answers.Count && 
						    answerObjects[answerInxs[i]].GetComponent<ItemAnim>().isSelected ==
						    answers[answerInxs[i]].isCorrect) {
							newResult.answerIds[i] = answerIds[i];
							newResult.answerInxs[i] = answerInxs[i];
						} else {
							newResult.answerIds[i] = newResult.answerInxs[i] = -1;
						}
					}
				} else {
					newResult.answerIds = answerIds.ToArray();
					newResult.answerInxs = answerInxs.ToArray();
				}
			}
			
			SaveCurrentResult(newResult);
		}

		/// <summary>
		/// Restores the status, then applies the saved ids. Toggles match on the absolute id and
		/// take their state from its sign; other views reselect matching items with isLoad set, and
		/// the link target comes from the last match.
		/// </summary>
		public virtual void LoadResult()
		{
			if (result != null) {
				CurrStatus = result.status;
			}

			if (result != null && result.answerIds != null && result.answerIds.Length != 0) {
				for (var i = 0; i < result.answerIds.Length; i++) {
					for (var j = 0; j < answerObjects.Length; j++) {
						if (task.view == TaskChooseAnswers.View.Toggle) {
							if (answerObjects[j].GetComponent<ItemAnim>().idMark ==
							    Mathf.Abs(result.answerIds[i])) {
								var toggle = answerObjects[j].GetComponentInChildren<ToggleS>();
								if (toggle != null) {
									toggle.SetState(result.answerIds[i] > 0 ? ToggleS.States.On : ToggleS.States.Off, 0f);
								}
							}
						} else {
							if (answerObjects[j].GetComponent<ItemAnim>().idMark ==
							    result.answerIds[i]) {
								SelectButton(j, true);
								int itemId = answerObjects[j].GetComponent<ItemAnim>().itemId;
								answerGotoTaskId = itemId < answers.Count ? answers[itemId].gotoTaskId : -1;
							}
						}
					}
				}

				// Non-root tasks are always graded on load. Group root tasks are graded only when
				// Done, with one selection assumed.
				if (task.taskId != task.belongsToGroupId) {
					CheckAllCorrect(true);
				} else {
					if (CurrStatus == TaskResult.Status.Done) {
						SelectedAnswCount = 1;
						CheckAllCorrect(true);
					}
				}
			} else {
				// Nothing saved means no selections are counted.
				SelectedAnswCount = 0;
			}
		}

		protected virtual bool AnimHelperT(int targetAnswerIdx)
		{
			return false;
		}

		/// <summary>
		/// Chooses the answer the hint hand points at: the preferred answer, else handAnswerTarget.
		/// In auto-test on tasks where not all answers are correct, or when isHandHint is set, it
		/// searches instead. The positioned_buttons and sort views pass the value on as it is,
		/// possibly -1.
		/// </summary>
		protected override bool AnimHelper()
		{
			if (!base.AnimHelper()) {
				return false;
			}

			int answTargIdx = task.GetPreferredAnswerId();
			if (answTargIdx == -1) {
				answTargIdx = task.handAnswerTarget;
			}

			int answIdx = HandHelper.isInAutoTest && !task.allAnswersCorrect || isHandHint ? -1 : answTargIdx;
			if (task.viewStr != "positioned_buttons" && task.viewStr != "sort") {
				if (answIdx < 0) {
					// The search takes the first active, unselected item that is correct (or
					// marked, in drop view); in image_pairs the first unmarked item also
					// qualifies. When nothing is found, the hand stops, except in toggle view.
					for (var i = 0; i < answerObjects.Length; i++) {
						var itemAnim = answerObjects[i].GetComponent<ItemAnim>();
						if ((task.viewStr == "drop" ? itemAnim.isMarked : answers[i].isCorrect) &&
						    !itemAnim.isSelected && answerObjects[i].activeSelf) {
							answIdx = i;
							break;
						}

						if (task.viewStr == "image_pairs" && !itemAnim.isMarked) {
							answIdx = i;
							break;
						}
					}
				}

				if (task.view != TaskChooseAnswers.View.Toggle && answIdx < 0) {
					HandHelper.AnimHelperStop(false);
					return false;
				}
			}

			AnimHelperT(answIdx);
			return true;
		}

		#endregion

		/// <summary>
		/// Holds an item's colors parsed from itemBgColor; as a struct its array entries exist
		/// without construction, so colors can be assigned directly.
		/// </summary>
		protected struct ItemColorList
		{
			public Color[] colors;
		}
	}
}
