/*
 * Runs a colouring task over one or more images: a vector layout when the first image has a vector
 * path, otherwise raster pictures painted pixel by pixel. In raster mode Start requests backend
 * areas, SetTaskArea lays out one work area per image, Load_Png_ToArea chooses saved results,
 * blank canvases or source textures, and preparePngTextures turns each into a raw pixel buffer, an
 * optional region mask and a colour table. mobilePainter is bound to the selected slide's buffers
 * and rebound on each slide change, with the draw panel's choices pushed into it every frame.
 * SaveResult and LoadResult persist painted PNGs per image id, and sharing passes through a
 * captcha and a privacy dialog before DoSharePic.
 */
using UnityEngine;
using System;
using System.Collections;
using ICSharpCode.SharpZipLib.Zip;
using System.Collections.Generic;
using System.IO;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Models;
using Cyvibex.Models.Results;
using Cyvibex.Models.Tasks;
using DG.Tweening;
using Cyvibex.L10n;
using Cyvibex.Handlers;
using Cyvibex.Utils;
using Cyvibex.Common;
using Cyvibex.IO;
using Cyvibex.Scenes;


namespace Cyvibex.TaskScripts
{
	public class TaskColorizeImageScript : TaskScript
	{
		/// <summary>
		/// The task model cast from InitCurrentTask; its images array sets how many slides, work
		/// areas and pixel buffers are allocated below.
		/// </summary>
		private TaskColorizeImage task;
		/// <summary>
		/// Current paint colour, refreshed from the draw panel on every FixedUpdate and on mouse
		/// release.
		/// </summary>
		private Color selColor = Color.white;
		private GameObject DrawMenuPref;
		private GameObject descrTextMeshObj;
		private GameObject descr2TextObj;

		/// <summary>
		/// One sprite quad per image, named "goPic_&lt;index&gt;"; Update raycasts for that prefix
		/// to detect taps on a picture.
		/// </summary>
		private GameObject[] goPics;

		private GameObject[] svgPics;

		/// <summary>
		/// Image ids copied from task.images in the same order, used as keys for saved PNG files
		/// and result entries.
		/// </summary>
		private int[] imageIds;

		/// <summary>
		/// Index of the slide now shown; every per-image array is indexed by it when binding the
		/// painter, saving or sharing.
		/// </summary>
		private int selectedSlide;

		private GameObject[] buttsToolBar;

		/// <summary>
		/// True while the draw panel's magic colour is chosen; in drawing-only tasks it keeps
		/// SetMagicColorsForDrawOnlyIe cycling random colours.
		/// </summary>
		private bool selColorMagic;

		private GameObject hitObj;

		private int countSVG;

		private Rect rectHeaderArea = new Rect(0, 0, 0, 0);
		private Rect rectFooterArea = new Rect(0, 0, 0, 0);
		private bool isZoomEnable = true;

		private GameObject bgHeaderArea;
		private GameObject bgToolsArea;
		private GameObject bgDragArea;
		private GameObject oFooterArea;
		private GameObject _bgPaletteArea;
		private GameObject[] bgWorkAreas;

		/// <summary>
		/// Set in Start when the first image has no vector path; every image is then handled as a
		/// raster picture and the vector layout branch is skipped.
		/// </summary>
		private bool rasterMode;


		/// <summary>
		/// Palette colours restored by LoadResult and handed to the draw panel in InstantDrawMenu,
		/// which runs after loading, so the saved palette reaches the panel.
		/// </summary>
		private string drawMenuPaints = "";
		/// <summary>
		/// Brush multiplier set to texture height / 1024 in preparePngTextures, so a
		/// 2048-pixel-high image doubles the panel's brush size.
		/// </summary>
		private float brushScale = 1.0f;

		private Transform tDrawMenu;
		private DrawPanel sctDrawMenu;
		private ColorUtils.DrawMode drawMode;

		/// <summary>
		/// Wraps a byte array so that per-image buffers can live in an array of structs; a default
		/// entry has a null Pixels array.
		/// </summary>
		struct ArrPixels 
		{
			public byte[] Pixels;
		}

		/// <summary>
		/// Per-image paint buffers with four bytes per pixel in A, R, G, B order, the layout
		/// LoadRawTextureData expects for the ARGB32 textures; the painter edits these bytes.
		/// </summary>
		private ArrPixels[] TexsPixels;
		/// <summary>
		/// Per-image colour-region masks, one byte per pixel holding an index into the colour
		/// table; filled only in newMaskMode, otherwise Pixels stays null.
		/// </summary>
		private ArrPixels[] TexsPixelsA;

		/// <summary>
		/// Per-image colour table, scale and painted flag; isWasPaint feeds the Done check and
		/// colors is saved with the result.
		/// </summary>
		private pngAlfaSr[] pngsAlfa;

		/// <summary>
		/// Textures shown and painted for each image; after preparation each one is loaded from the
		/// matching TexsPixels buffer.
		/// </summary>
		private Texture2D[] texsPaint;

		/// <summary>
		/// Per-image title and text for the raster title bubble, built in SetTaskArea only when the
		/// backend sends a Title area.
		/// </summary>
		private string[] titlesRaster;
		private string[] textsRaster;

		private PinchZoom pinchZoomScript;

		private GameObject prefAreaScroll;

		private string[] buttonNames;

		private float drawMenuHeight;

		/// <summary>
		/// Time the current preparation pass began; GetColorMask logs its duration against it, so
		/// the logged time includes all earlier images of the pass.
		/// </summary>
		private float startTime;
		private bool isFromFile;

		private mobilePainter _mobilePainter;

		/// <summary>
		/// When true, preparation and result loading stop after the first image.
		/// </summary>
		private bool PreviewModeStrict = false;
		/// <summary>
		/// Selects which flow the captcha OK button continues: true for sharing the picture, false
		/// for sending it to the backend.
		/// </summary>
		private bool captchaSuccesSharePic = true;

		/// <summary>
		/// Tap timing: timeOnDown is set when a press lands on a picture, and startTap marks that
		/// the following release should be counted.
		/// </summary>
		private float timeOnDown;
		private bool startTap;
		/// <summary>
		/// Toggled each time the panel's zoom button is handled, so the next press zooms the other
		/// way.
		/// </summary>
		private bool zoomedIn = false;
		/// <summary>
		/// Handle of the random-colour coroutine; non-null means it is running, which keeps
		/// SetMagicMode from starting a second one.
		/// </summary>
		private Coroutine SetMagicColorsForDrawOnlyCo;

		/// <summary>
		/// Pending ShowDoneBar coroutine, stopped by OnDoneBarEvent before it handles a result.
		/// </summary>
		Coroutine ShowDoneBarCo = null;

		/// <summary>
		/// Voiceover path last loaded, so PlayNewVoiceOver reloads audio only when the slide's path
		/// differs.
		/// </summary>
		private string currentVoPath;
		private string capQuestionTxt;
		private string capAnswerTxt;
		private Captcha cap;

		/// <summary>
		/// Taps and seconds of painting on the current slide; reset whenever the slide changes, the
		/// done button is pressed or the done bar reports not done.
		/// </summary>
		private int tapCount;
		private float paintTime;

		#region - AnswerCounter fields -

		// Lisenners
		private void OnEnable()
		{
			// Subscribes to the sharing dialog's static events only while this component is
			// enabled; OnDisable removes the same three handlers, so a disabled or destroyed
			// component stops receiving them.
			SharingDialog.OnShareCancel += OnShareCancel;
			SharingDialog.OnShareFile += OnSharePic;
			SharingDialog.OnSendFile += OnSendPic;
		}

		private void OnDisable()
		{
			SharingDialog.OnShareCancel -= OnShareCancel;
			SharingDialog.OnShareFile -= OnSharePic;
			SharingDialog.OnSendFile -= OnSendPic;
		}

		private void ClosePrintView()
		{
		}
		#endregion


		void Start ()
		{
			// InitCurrentTask returning null leaves the task unset, and Start stops before
			// building anything.
			task = (TaskColorizeImage) InitCurrentTask();
			if (task == null) {
				return;
			}
			// A task without images cannot lay out slides, so it is closed.
			if (task.images == null || task.images.Length == 0) {
				Debug.LogWarning("No images, exit!");
				Quit ();
				return;
			}

			imageIds = new int[task.images.Length];
			if (task.images != null && task.images.Length != 0) {
				for (int idx = 0; idx < imageIds.Length; idx++) {
					imageIds [idx] = task.images [idx].imageId;
				}
			}

			// The first image decides the mode for the whole task: an empty vector path switches
			// everything to raster.
			if (string.IsNullOrEmpty (task.images [0].vectorImagePath)) {
				rasterMode = true;
			}

			if (!rasterMode &&string.IsNullOrEmpty (task.images [0].vectorImagePath)) {
				Debug.LogWarning ("No imagePath found!");
				if (!PreviewMode)
					HideLoadingIndicator ();
				return;
			}

			// When the task has no main voiceover, the first image's clip is loaded now without
			// playing, so it is ready when painting starts.
			if (string.IsNullOrEmpty(CurrentTask.voiceoverAudioPath) && task.images != null && 
			    task.images.Length > 0 && task.images[0].voiceoverAudioPath != null)
			{
				PlayNewVoiceOver(false);
			}
		
			// init meshobj for svg

			buttonNames = new string[] {Localization.Translate("Read"), "Ok"};
			
			// This local prefab is used for the vector-mode areas; the field of the same name
			// holds a different prefab, used for the raster drag area.
			GameObject prefAreaScroll = (GameObject)Resources.Load ("Prefabs/Tasks/Common/prefArea1");
			
			this.prefAreaScroll = (GameObject)Resources.Load ("Prefabs/Tasks/Common/BlankBackground");

			float areaStart = 0f;
			if (!rasterMode) {
				rectHeaderArea = new Rect (0, 0, 0, 0);
	
				var height = 100f;
				// The subtracted term is multiplied by zero, so this is half the screen height and
				// the header sits at the top edge.
				float startPosY = CyvibexController.ScreenHeight / 2f - ((CyvibexController.ScreenHeight) / 100 * 0f);
				bgHeaderArea = TaskUtils.CreateAreaUI ("headerArea ", gameObject,
				   8,
				   height, out rectHeaderArea, new Vector3 (-CyvibexController.ScreenWidth, startPosY, -50f), new Vector3 (0f, startPosY, -50f), false);
				TaskUtils.CreateBubble(sTitle, new Vector2 (rectHeaderArea.width, rectHeaderArea.height),  "BubbleObjUI", bgHeaderArea.transform, -10f, followAspect: false, lSpacing: 0f, per: 0f, padding: new Vector4(CyvibexController.GetPadding(), CyvibexController.GetPadding(), CyvibexController.GetPadding(),CyvibexController.GetPadding()), audioPath: string.Empty, colorBg: new Color(1f, 1f, 1f, 0f));

				bgHeaderArea.GetComponent<ItemAnim> ().setToTargetPos ();

				Rect rect1ToolsArea = new Rect (0, 0, 0, 0);
				float areaHeight = 8f;
				float posYToolArea = CyvibexController.ScreenHeight / 2f - ((CyvibexController.ScreenHeight) / 100 * 0.5f);
				bgToolsArea = TaskUtils.CreateArea (prefAreaScroll, "toolBarArea", gameObject, posYToolArea, areaHeight, 100, out rect1ToolsArea, new Vector3 (-CyvibexController.ScreenWidth, posYToolArea, -50f), new Vector3 (0f, posYToolArea, -50f), new Color(0.9f, 0.9f, 0.9f, 0.0f), false);

				string[] names = new string[] {"buttToolBar_00","buttToolBar_01","buttToolBar_02","buttToolBar_03",  "buttToolBar_04", "buttToolBar_05"};
				GameObject prefButtOvr = (GameObject)Resources.Load ("Prefabs/Tasks/Common/prefButtOverlay");

				// Six toolbar buttons in a single row, each a fifth of the screen wide.
				buttsToolBar = TaskUtils.CreatePrefabsInArea (prefButtOvr, names, this.bgToolsArea,
					6, 6, 1, new Vector2 ( (CyvibexController.ScreenWidth / 100) * 20, CyvibexController.ScreenHeight / 100 * 0.1f), -5f);

				countSVG = task.images.Length; // images count
				this.bgWorkAreas = new GameObject[countSVG];
				Rect[] rect2WorkArea = new Rect[countSVG];

				// Work areas start 2% of screen height below the bottom edge of the header.
				areaStart = this.rectHeaderArea.y - this.rectHeaderArea.height - (CyvibexController.ScreenHeight / 100 * 2f);
				float areaWidth = 70;
				float areaOffset = 10;
				for (int lp = 0; lp < this.bgWorkAreas.Length; lp++) {
					rect2WorkArea [lp] = new Rect (0, 0, 0, 0);


					// Each work area starts offset to the right by its index times 80% of the
					// screen width (70% width plus a 10% gap) and animates to x = 0.
					this.bgWorkAreas [lp] = TaskUtils.CreateArea (prefAreaScroll, "workArea", gameObject,
				        areaStart, 60f,  areaWidth, out rect2WorkArea [lp], new Vector3 (lp * (CyvibexController.ScreenWidth / 100 * (areaWidth + areaOffset)), areaStart, -2f), new Vector3 (0f, areaStart, -2f), new Color(1f, 1f, 1f, 1f), false);
					bgWorkAreas [lp].GetComponent<tk2dSlicedSprite>().CreateBoxCollider = true;
					this.bgWorkAreas [lp].GetComponent<ItemAnim> ().itemId = lp;
				}
				
				Rect rectPali = new Rect (0, 0, 0, 0);
				float palWidth = 50f;
				float palHeight = 40f;
				string[] namesPali = new string[0];

	
				// The palette area's width is divided by safeAspect; it starts off screen to the
				// right and targets the centre.
				_bgPaletteArea = TaskUtils.CreateArea (prefAreaScroll, "palleteArea", gameObject,  CyvibexController.ScreenHeight / 100 * palHeight / 2,

					 palHeight, palWidth / CyvibexController.safeAspect, out rectPali, new Vector3 (CyvibexController.ScreenWidth / 2 + CyvibexController.ScreenHeight / 100 * palWidth / 2, CyvibexController.ScreenHeight / 100 * palHeight / 2, -70f), new Vector3 (0f, CyvibexController.ScreenHeight / 100 * palHeight / 2, -70f), new Color(0.95f, 0.95f, 0.95f, 0.99f), false);

				TaskUtils.CreatePrefabsInArea ((GameObject)Resources.Load ("Prefabs/Tasks/Common/itemColor"), namesPali, _bgPaletteArea,
					12, 4, 3, new Vector2 (60f, 60f), -5f, true,
					new Vector3 (-300f, buttsToolBar[1].transform.localPosition.y, buttsToolBar[1].transform.localPosition.z));

				this.rectFooterArea = new Rect (0, 0, 0, 0);

				// The footer sits 2% of screen height below the first work area.
				float fAreaStart = rect2WorkArea [0].y - rect2WorkArea [0].height - (CyvibexController.ScreenHeight  / 100 * 2);
				oFooterArea = TaskUtils.CreateArea (prefAreaScroll, "footerArea", gameObject, fAreaStart, 14, 100, out this.rectFooterArea, new Vector3 (-CyvibexController.ScreenWidth, fAreaStart, -50f), new Vector3 (0f, fAreaStart, -50f), new  Color(0.9f, 0.9f,  0.9f,  0.4f), false);

				// The scene's Description text is moved into the footer as the first line, and a
				// copy is placed half a footer height lower as the second line.
				descrTextMeshObj = transform.Find ("Description").gameObject;
				ISunText U3DText = descrTextMeshObj.GetComponent<ISunText>();
				U3DText.Pivot = new Vector2(.5f, 1);
				U3DText.rectTransform.SetParent(oFooterArea.transform);
				U3DText.TextContainerSize = new Vector2 (rectFooterArea.width * 0.9f, rectFooterArea.height * 0.5f);
				U3DText.FontSize(40, 15);
				descr2TextObj = Instantiate (descrTextMeshObj, Vector3.zero, Quaternion.identity);
				ISunText text1U3D = descr2TextObj.GetComponent<ISunText>();
				text1U3D.rectTransform.SetParent(oFooterArea.transform);
				text1U3D.rectTransform.localPosition = new Vector3 (0, -rectFooterArea.height * .5f, -1);
				text1U3D.TextContainerSize = new Vector2 (rectFooterArea.width * 0.9f, rectFooterArea.height * 0.5f);
				text1U3D.FontSize(32, 15);

				// setToTargetPos returns the footer's final position, and the stored rectangle is
				// re-centred on that x.
				Vector3 pos3D =  oFooterArea.GetComponent<ItemAnim> ().setToTargetPos ();
				this.rectFooterArea = new Rect (pos3D.x - rectFooterArea.width / 2, rectFooterArea.y, rectFooterArea.width, rectFooterArea.height);
	           
				// Vector setup ends here; the raster path below runs only when rasterMode is set.
				return;
			}
			// raster
				
			LoadTaskAreas(SetTaskArea);
			
		}

		/// <summary>
		/// Callback for LoadTaskAreas in raster mode: uses the backend work and header areas to
		/// build one horizontal slide per image and a drag area to swipe between them, then starts
		/// loading the images and creates the draw panel.
		/// </summary>
		private void SetTaskArea(Task.Area[] areasData, BoxCollider bkgCollider)
		{
			
			for (int lp = 0; lp < areasData.Length; lp++) {
				if (areasData[lp].areaType == Task.AreaType.Title) {
					this.titlesRaster = new string[task.images.Length];
					this.textsRaster = new string[task.images.Length];
					for (int idx = 0; idx < task.images.Length; idx++) {
						this.titlesRaster [idx] = task.images [idx].title != null ? task.images [idx].title : string.Empty;
                        this.textsRaster[idx] = task.images[idx].text != null ? task.images[idx].text : string.Empty;
                    }
				}
			}
			
			// The backend must supply a work area with a sliced sprite and a header area;
			// otherwise the task is closed.
			if (this.oWorkArea == null || this.oHeaderArea == null || this.oWorkArea.GetComponent<tk2dSlicedSprite> () == null) {
				Debug.LogWarning ("Error while create Area from backend!");
				Quit ();
				return;
			}
			// Anchoring at the upper centre lets the work area's local y mark its top edge.
			this.oWorkArea.GetComponent<tk2dSlicedSprite> ().anchor = tk2dBaseSprite.Anchor.UpperCenter;
			this.rectHeaderArea.width = this.oHeaderArea.GetComponent<BoxCollider> ().size.x;
			this.rectHeaderArea.height = this.oHeaderArea.GetComponent<BoxCollider> ().size.y;

			// create work's areas
			countSVG = task.images.Length; // images count
			this.bgWorkAreas = new GameObject[countSVG];
			// The y of the work area's top edge, computed from its centre plus half its collider
			// height; every cloned slide uses it.
			float worHeaderArea = this.oWorkArea.transform.localPosition.y + this.oWorkArea.GetComponent<BoxCollider> ().size.y / 2;

			float worAreaWidth = CyvibexController.ScreenWidth;
			float worAreaHeigth =  this.oWorkArea.GetComponent<BoxCollider> ().size.y / (CyvibexController.ScreenHeight / 100);
			float offsetWorkArea = CyvibexController.ScreenWidth / 100;
			
			// Slide 0 reuses the backend work area and the rest are clones; with a screen width of
			// 1000 they sit at x = 0, 1010, 2020, since each one is offset by a screen width plus
			// 1%.
			for (int lp = 0; lp < this.bgWorkAreas.Length; lp++) {
				if (lp == 0) {
					this.bgWorkAreas [lp] = this.oWorkArea;
				} else {
					this.bgWorkAreas [lp] = Instantiate (this.oWorkArea);
				}
				this.bgWorkAreas [lp].name = "workArea_" + lp;
				this.bgWorkAreas [lp].transform.localPosition = new Vector3 (lp * (worAreaWidth + offsetWorkArea), worHeaderArea, -2f);
				this.bgWorkAreas [lp].GetComponent<tk2dSlicedSprite> ().CreateBoxCollider = true;  // the scroll condition
				this.bgWorkAreas [lp].GetComponent<ItemAnim> ().itemId = lp;
			}

			selectedSlide = 0;

			Rect rectDragArea = new Rect (0, 0, 0, 0);
			// The drag area spans all work areas and handles swiping; its renderer is hidden, so
			// it only receives input.
			this.bgDragArea = TaskUtils.CreateDragArea (this.prefAreaScroll, "dragArea", offsetWorkArea, out rectDragArea, new Color (0.1f, 0.9f, 0.1f, 0.5f),
				bgWorkAreas);
			this.bgDragArea.GetComponent<MeshRenderer> ().enabled = false;


			// open file
			Load_Png_ToArea (this.bgWorkAreas, task.images.Length);

			InstantDrawMenu();
		}

		/// <summary>
		/// Runs the base start-up without passing its argument on, then starts the coroutine that
		/// sequences the main voiceover and the first image's voiceover.
		/// </summary>
		public override void RunTask(bool isRunPlayVoiceover = true)
        {
            base.RunTask();
			StartCoroutine(WhileMainVoiceOverPlay());
        }

		/// <summary>
		/// True while WhileMainVoiceOverPlay waits on the main voiceover; slide changes then leave
		/// the audio alone.
		/// </summary>
		private bool isMainVoiceOverPlaying = false;
		/// <summary>
		/// Creates the draw panel from the prefab, in drawing-only mode when the task asks for it,
		/// seeds it with the saved palette and copies its initial colour, magic flag and draw mode.
		/// </summary>
		private void InstantDrawMenu()
		{
			DrawMenuPref = (GameObject)Resources.Load("Prefabs/Tasks/Common/DrawPanelNew");
			if (DrawMenuPref == null)
			{
				Debug.LogWarning("No DrawPanel prefab!");
				return;
			}
			tDrawMenu = Instantiate(DrawMenuPref, Vector3.zero, Quaternion.identity).transform;
			tDrawMenu.name = "DrawMenu";
			tDrawMenu.transform.parent = transform;

			sctDrawMenu = (tDrawMenu).GetComponent<DrawPanel>();
			DrawPanel.PanelMode panelMode = DrawPanel.PanelMode.basic;
			if (((TaskColorizeImage)CurrentTask).drawingOnly)
			{
				panelMode = DrawPanel.PanelMode.drawingOnly;
			}
			sctDrawMenu.Init(panelMode, drawMenuPaints);
			
			selColor = this.sctDrawMenu.selectedColor;
			selColorMagic = this.sctDrawMenu.isMagicColor;
			drawMode = this.sctDrawMenu.eDrawMode;
		}

		/// <summary>
		/// Starts the header slide-in after half a second and waits for the animation flag to
		/// clear, giving up after ten seconds.
		/// </summary>
		IEnumerator StartAnim()
		{
			yield return new WaitForSeconds(0.5f);  // small delay before animate this scene

			this.bgHeaderArea.GetComponent<ItemAnim>().animToTarget = true;
			float elapsedTime = 0;
			while (this.bgHeaderArea.GetComponent<ItemAnim>().animToTarget)
			{
				elapsedTime += Time.deltaTime;
				if (elapsedTime >= 10) break;  // if for somereason didnt callback to false, exit
				yield return null;
			}
		}

		/// <summary>
		/// Allocates all per-image arrays, then chooses the texture source: saved results from
		/// LoadResult, white canvases for drawing-only images without a raster path, or textures
		/// fetched by raster path. needsConversion is true only when no saved result was loaded, so
		/// fresh sources get their colourable pixels whitened.
		/// </summary>
		private void Load_Png_ToArea(GameObject[] parentAreas, int pngCount)
		{
			// These arrays must exist before LoadResult runs, because it writes into texsPaint and
			// pngsAlfa.
			this.goPics = new GameObject[pngCount];
			texsPaint = new Texture2D[pngCount];
			TexsPixels = new ArrPixels[pngCount];
			pngsAlfa = new pngAlfaSr[goPics.Length];
			TexsPixelsA = new ArrPixels[pngCount];
			string[] imageIdsStr = new string[pngCount];

			Texture2D[] newPaintImages = new Texture2D[pngCount];

			bool needCreateNewPaintImage = false;
			for (int lp = 0; lp < pngCount; lp++)
			{
				imageIdsStr[lp] = task.images[lp].rasterImagePath;
				if (imageIdsStr[lp] == null)
				{
					if (task.drawingOnly)
					{
						// Blank canvases are 1024 square when the best resolution is 768 or less,
						// otherwise 2048 square, and are filled with white.
						int size = int.Parse(Settings.BestResolution) <= 768 ? 1024 : 2048;
						Texture2D newPaintImage = new Texture2D(size, size, TextureFormat.ARGB32, false);
						Color32[] pix = new Color32[size * size];
						for (int i = 0; i < pix.Length; i++)
						{
							pix[i] = Color.white;
						}
						newPaintImage.SetPixels32(pix);
						newPaintImage.Apply(false);

						newPaintImages[lp] = newPaintImage;
						needCreateNewPaintImage = true;
					}
					else
					{
						// An image without a raster path is only allowed in drawing-only tasks;
						// any other case closes the task.
						Quit();
						return;
					}
				}
			}

			if (LoadResult())
			{
				if (needCreateNewPaintImage)
				{
					StartCoroutine(preparePngTextures(parentAreas, pngCount, false, newPaintImages));
				}
				else
				{
					// With a saved painted texture, newMaskMode still needs the original textures
					// to rebuild the region masks, so they are fetched and passed as
					// texturesOrigin.
					if (task.newMaskMode)
					{
						Storage.GetTextures(imageIdsStr, (textures) =>
						{
							Resources.UnloadUnusedAssets();
							StartCoroutine(preparePngTextures(parentAreas, pngCount, false, textures));
						});
					}
					else
					{
						StartCoroutine(preparePngTextures(parentAreas, pngCount, false, null));
					}
				}
			}
			else
			{
				if (needCreateNewPaintImage)
				{
					// With no saved result, the blank canvases become the paint textures directly.
					texsPaint = newPaintImages;
					StartCoroutine(preparePngTextures(parentAreas, pngCount, true));
				}
				else
				{
					Storage.GetTextures(imageIdsStr, (textures) =>
					{
						texsPaint = textures;
						Resources.UnloadUnusedAssets();
						StartCoroutine(preparePngTextures(parentAreas, pngCount, true));
					});
				}
			}
		}

		/// <summary>
		/// Builds a one-byte-per-pixel region index for the texture and a table of up to 50
		/// distinct RGB colours; pixels matching a nonColorableColors entry keep index 0. New
		/// colours are numbered from 1, so the first new colour goes to slot 1 and the 50th
		/// distinct colour sets the overflow flag, leaving 49 usable slots.
		/// </summary>
		private byte[] GetColorMask(Texture2D texture, out Color32[] colorList, int picIdx)
		{
			int width = texture.width;
			int height = texture.height;
			byte[] mask = new byte[width * height];
			colorList = new Color32[50];

			int ii = 0;
			int numcolors = 0;
			bool isMaxNumColorsExceeds = false;

			Color32[] srcColors = texture.GetPixels32();
			// Start value for the run cache; a prevIdx of -1 keeps the cache off until a
			// colourable pixel has been indexed.
			Color32 prevColor = new Color32(1, 2, 3, 4);
			int prevIdx = -1;
			for (int y = 0; y < height; y++)
			{
				for(int x = 0; x < width; x++)
				{
					var checkColor = srcColors[ii];
					// Consecutive pixels with the same RGB reuse the previous index and skip the
					// non-colourable and table searches; alpha is not compared.
					if (checkColor.r == prevColor.r && checkColor.b == prevColor.b && checkColor.g == prevColor.g && prevIdx >= 0)
					{
						mask[ii] = (byte)prevIdx;
						ii++;
						continue;
					}

					// The table search runs only on the last pass of this loop, that is after no
					// non-colourable colour matched; with an empty nonColorableColors array no
					// pass runs and the pixel keeps index 0.
					for (int nonIdx = 0; nonIdx < task.nonColorableColors.Length; nonIdx++)
					{
						if (checkColor.r == task.nonColorableColors[nonIdx].r && checkColor.g == task.nonColorableColors[nonIdx].g && checkColor.b == task.nonColorableColors[nonIdx].b)
							break;
						if (nonIdx == task.nonColorableColors.Length - 1)
						{
							int colorIdx = -1;

							for (int i = 0; i < colorList.Length; i++)
							{
								if (colorList[i].r == checkColor.r && colorList[i].g == checkColor.g && colorList[i].b == checkColor.b)
								{
									colorIdx = i;
									break;
								}
							}
							if (colorIdx == -1)
							{
								numcolors++;
								// Once the table is full, the break leaves this pixel at index 0
								// and the scan goes on, so every later new colour also gets 0.
								if (numcolors >= colorList.Length)
								{
									isMaxNumColorsExceeds = true;
									break;
								}
								colorList[numcolors] = checkColor;
								colorIdx = numcolors;
							}
							mask[ii] = (byte)colorIdx;
							prevColor = checkColor;
							prevIdx = colorIdx;
						}
					}

					ii++;
				}
			}

			// Overflow is reported after the scan, as a message box in developer mode and always
			// as a developer warning.
			if (isMaxNumColorsExceeds)
			{
				if (Settings.DeveloperMode)
				{
					MessageBox.Show("!!! The number of different colors exceeds the threshold of 50", "TaskColorize");
				}
				Dbg.LogDevWarning("The number of different colors exceeds the threshold of 50", "colors exceeds the threshold", "picIdx=" + picIdx);
			}
			
			
			Debug.Log("--------- create colorMask of texture("+width+"*"+height+")  took "+(1000f * (Time.realtimeSinceStartup - startTime)).ToString("f3")+"ms");
			return mask;
		}

		/// <summary>
		/// Prepares each image in turn, one per frame: fills the colour table, converts the pixels
		/// to the A,R,G,B buffer, builds or loads the region mask, loads the buffer back into the
		/// texture and creates a scaled, zoomable sprite in its work area. After the last image it
		/// binds mobilePainter to the selected slide.
		/// </summary>
		private IEnumerator preparePngTextures(GameObject[] parentAreas, int pngCount, bool needsConversion, Texture2D[] texturesOrigin = null)
		{
			int loadedCnt = 0;
			startTime = Time.realtimeSinceStartup;
			for (int lp = 0; lp < goPics.Length; lp++) {
				// A missing texture stops the loop, so later images stay unprepared, loadedCnt
				// falls short and the painter is not initialised.
				if ((PreviewModeStrict && lp > 0) || texsPaint[lp] == null)
				{
					break;
				}

				// The alpha-indexed table is built only when LoadResult did not already restore
				// one.
				if (pngsAlfa[lp].colors == null)
					getAlfaTex (lp, texsPaint[lp]);
				
				int width = texsPaint[lp].width;
				int height = texsPaint[lp].height;
				brushScale = height / 1024f; 
				TexsPixels[lp].Pixels = new byte[width * height * 4];

				Color32[] mask = null;
				if (task.newMaskMode)
				{
					TexsPixelsA[lp].Pixels = new byte[width * height];
					// From-file masks are read from "<rasterImagePath>.map"; a mask whose length
					// differs from width*height is ignored, leaving a zero-filled mask.
					if (isFromFile)
					{
						string savedMask = this.task.images[lp].rasterImagePath + ".map";
						byte[] colorMask = Cyvibex.IO.Storage.ReadBytes (savedMask);
						if (colorMask == null)
						{
							Destroy (bgDragArea);
							Quit ();
							Debug.LogError ("File " + savedMask + " not found!");
							yield break;
						}
						
						if (colorMask.Length == TexsPixelsA[lp].Pixels.Length)
						{
							TexsPixelsA[lp].Pixels = colorMask;
						}


						// The ".col" file holds four bytes per table entry in A, R, G, B order, so
						// 8 bytes give two colours.
						string savedColors = this.task.images[lp].rasterImagePath + ".col";
						byte[] rgbaColors = Cyvibex.IO.Storage.ReadBytes(savedColors);
						mask = new Color32[rgbaColors.Length/4];

						int a = 0;
						for (int j = 0; j < mask.Length; j++) {
							mask [j].a = rgbaColors [a];
							mask [j].r = rgbaColors [a + 1];
							mask [j].g = rgbaColors [a + 2];
							mask [j].b = rgbaColors [a + 3];
							a += 4;
						}
						
					}
					else
					{
						byte[] colorMask;
						if (texturesOrigin != null && texturesOrigin[lp] != null) {
							colorMask = GetColorMask (texturesOrigin [lp], out mask, lp);
						} else {
							colorMask = GetColorMask (texsPaint [lp], out mask, lp);
						}
						TexsPixelsA[lp].Pixels = colorMask;
					}
				}

				int arrIdx = 0;
				int offs = 0;
				Color32[] srcPaintPixels = texsPaint[lp].GetPixels32();

				// For fresh sources each colourable pixel becomes white with its alpha kept, while
				// non-colourable pixels keep their RGB; a saved result or strict preview copies
				// the pixels unchanged.
				if (needsConversion && !PreviewModeStrict)
				{
					arrIdx = 0;
					if (task.newMaskMode)
					{
						for (int y = 0; y < height; y++)
						{
							for(int x = 0; x < width; x++)
							{
								// In newMaskMode a pixel is non-colourable only when its R, G, B
								// and A all equal one listed colour.
								bool isNonColorable = false;
								for (int nonIdx = 0; nonIdx < task.nonColorableColors.Length; nonIdx++)
								{
									if (srcPaintPixels[offs].r == task.nonColorableColors[nonIdx].r &&
									    srcPaintPixels[offs].g == task.nonColorableColors[nonIdx].g &&
									    srcPaintPixels[offs].b == task.nonColorableColors[nonIdx].b &&
									    srcPaintPixels[offs].a == task.nonColorableColors[nonIdx].a)
									{
										isNonColorable = true;
										break;
									}
								}
								TexsPixels[lp].Pixels[arrIdx + 0] = srcPaintPixels[offs].a;
								if (!isNonColorable)
								{
									TexsPixels[lp].Pixels[arrIdx + 1] = 255;
									TexsPixels[lp].Pixels[arrIdx + 2] = 255;
									TexsPixels[lp].Pixels[arrIdx + 3] = 255;
								}
								else
								{
			                        TexsPixels[lp].Pixels[arrIdx + 1] = srcPaintPixels[offs].r;
			                        TexsPixels[lp].Pixels[arrIdx + 2] = srcPaintPixels[offs].g;
			                        TexsPixels[lp].Pixels[arrIdx + 3] = srcPaintPixels[offs].b;
		                        }

								arrIdx += 4;
								offs++;
							}
						}
					}
					else
					{
						for (int y = 0; y < height; y++)
						{
							for(int x = 0; x < width; x++)
							{
								bool isNonColorable = false;
								// Without a mask, fully opaque pixels (alpha 255) are kept as
								// drawn and every other pixel is whitened.
								if (srcPaintPixels[offs].a == 255)
								{
									isNonColorable = true;
								}
								TexsPixels[lp].Pixels[arrIdx + 0] = srcPaintPixels[offs].a;
								if (!isNonColorable)
								{
									TexsPixels[lp].Pixels[arrIdx + 1] = 255;
									TexsPixels[lp].Pixels[arrIdx + 2] = 255;
									TexsPixels[lp].Pixels[arrIdx + 3] = 255;
								}
								else
								{
			                        TexsPixels[lp].Pixels[arrIdx + 1] = srcPaintPixels[offs].r;
			                        TexsPixels[lp].Pixels[arrIdx + 2] = srcPaintPixels[offs].g;
			                        TexsPixels[lp].Pixels[arrIdx + 3] = srcPaintPixels[offs].b;
		                        }

								arrIdx += 4;
								offs++;
							}
						}
					}
				}
				else
				{
					arrIdx = 0;
					for (int y = 0; y < height; y++)
					{
						for(int x = 0; x < width; x++)
						{
							TexsPixels[lp].Pixels[arrIdx + 0] = srcPaintPixels[offs].a;
							TexsPixels[lp].Pixels[arrIdx + 1] = srcPaintPixels[offs].r;
							TexsPixels[lp].Pixels[arrIdx + 2] = srcPaintPixels[offs].g;
							TexsPixels[lp].Pixels[arrIdx + 3] = srcPaintPixels[offs].b;

							arrIdx += 4;
							offs++;
						}
					}
				}
				// In newMaskMode the region colour table replaces the alpha-indexed table built by
				// getAlfaTex.
				if (task.newMaskMode)
				{
					pngsAlfa[lp].colors = mask;
				}

				texsPaint[lp].filterMode = FilterMode.Bilinear;
				texsPaint[lp].wrapMode = TextureWrapMode.Clamp;

				// A texture named "web" is replaced by a new ARGB32 texture of the same size, so
				// the four-byte-per-pixel buffer matches its format before loading.
				if (texsPaint[lp].name == "web")
				{
					Debug.Log(texsPaint[lp].width + " x " + texsPaint[lp].height);
					texsPaint[lp] = new Texture2D(texsPaint[lp].width, texsPaint[lp].height, TextureFormat.ARGB32, false, false);
					texsPaint[lp].filterMode = FilterMode.Bilinear;
					texsPaint[lp].wrapMode = TextureWrapMode.Clamp;
				}

				texsPaint[lp].LoadRawTextureData(TexsPixels[lp].Pixels);
				texsPaint[lp].Apply(false);

				goPics[lp] =  TaskUtils.CreateSpriteQuad (texsPaint[lp], new Vector2 (width, height), null, "");
				goPics[lp].transform.parent = parentAreas[lp].transform;
                Vector3 pos3D = goPics[lp].transform.localPosition;
				pos3D.z = -100;
                goPics[lp].transform.localPosition = pos3D;
				

				goPics [lp].AddComponent<MeshCollider> ();
				goPics [lp].name = "goPic_" + lp;

				// scaling image

				float scaleParent = CyvibexController.ScreenWidth / texsPaint[lp].width;

				if ((goPics[lp].GetComponent<MeshCollider> ().bounds.size.y * scaleParent) > parentAreas[lp].GetComponent<BoxCollider> ().size.y) {
					scaleParent = parentAreas[lp].GetComponent<BoxCollider> ().size.y / texsPaint[lp].height;
				}

				goPics [lp].transform.localScale = new Vector3 (scaleParent, scaleParent, 1);
				Vector3 p = goPics [lp].transform.localPosition;
				p.x = 0;
				// The sprite is placed at the top of its work area, half the sliced sprite's
				// height below its centre.
				p.y = - parentAreas [lp].GetComponent<tk2dSlicedSprite> ().dimensions.y / 2;

				pngsAlfa[lp].scaleTex = scaleParent;
				goPics [lp].transform.localPosition = p;

				goPics [lp].AddComponent<PinchZoom>();
			
				loadedCnt++;
				// The task UI and title are set up as soon as the first image is ready, without
				// waiting for the rest.
				if (loadedCnt == 1)
				{
					// on first load
					SetThisTask();
				}
				
				Resources.UnloadUnusedAssets();
				
				// Yielding after each image spreads the heavy pixel loops over frames.
				yield return null;

			}// lp

			
			if (loadedCnt != goPics.Length)
			{
				Debug.LogWarning("Some of Png were not loaded (loadedCnt " + loadedCnt + "!=" + goPics.Length + "), needsConversion is " + needsConversion);
			}
			else
			{
				// In non-mask mode the TexsPixelsA entries were never filled, so the painter
				// receives a null mask.
				_mobilePainter = GetComponent<mobilePainter>();
				_mobilePainter.InitializePixels(goPics[selectedSlide].name, texsPaint[selectedSlide], TexsPixels[selectedSlide].Pixels, TexsPixelsA[selectedSlide].Pixels,
				                                task.nonColorableColors, pngsAlfa[selectedSlide], selectedSlide);
				_mobilePainter.paintColor = (Color32)selColor;
				_mobilePainter.isDrawingOnly = task.drawingOnly;
				_mobilePainter.paintColorMagic = selColorMagic;
				SetZoomEnable(selectedSlide);

				drawMode = sctDrawMenu.eDrawMode;
				_mobilePainter.drawMode = drawMode;

				if (task.drawingOnly)
				{
					SetMagicMode();
				}
			}
		}

		/// <summary>
		/// Sets up the base task and shows the first slide's title text.
		/// </summary>
		private void SetThisTask()
		{
			SetTask ();
			UpdateTitleTextRaster(0);
		}

		/// <summary>
		/// Records whether the current slide has been painted and re-evaluates the task state
		/// across all images.
		/// </summary>
		public void MarkImageAsPainted(bool value)
		{
			pngsAlfa[selectedSlide].isWasPaint = value;
			CheckIsAllImagesPainted();
		}

        private bool isAllPaintedStatus = false;
		/// <summary>
		/// Sets isAllPaintedStatus true only when every image is marked painted; during loading it
		/// skips SetState and just suppresses the star score on exit.
		/// </summary>
		private void CheckIsAllImagesPainted(bool isLoading = false)
		{
			isAllPaintedStatus = true;
			for (int i = 0; i < pngsAlfa.Length; i++)
			{
				if (!pngsAlfa[i].isWasPaint)
				{
					isAllPaintedStatus = false;
					break;
				}
			}
			if (!isLoading)
			{
				SetState(isAllPaintedStatus);
			}
            else bShowStarScoreOnExit = false;
		}

		/// <summary>
		/// Reads a whole file into memory, returning null when it does not exist.
		/// </summary>
		private byte[] ReadBytes (string path)
		{
			if (File.Exists (path)) {
				FileStream fs = File.OpenRead (path);
				byte[] buffer = new byte[fs.Length];
				fs.Read (buffer, 0, buffer.Length);
				fs.Close ();
				return buffer;
			} else {
				return null;
			}
		}

		/// <summary>
		/// Builds a 256-entry table indexed by alpha value from the texture's pixels; for each
		/// alpha below 254 the last pixel with that alpha wins, and entries for unseen alphas stay
		/// zeroed.
		/// </summary>
		private void getAlfaTex(int inxTex, Texture2D tex)
		{
			Color32[] _colors = tex.GetPixels32();
			pngsAlfa[inxTex].colors = new Color32[256];

			for (int i = 0; i < _colors.Length; i++) {
				Color32 t = _colors [i];

                if (t.a < 254)
                    pngsAlfa[inxTex].colors[t.a] = t;
			}
		}

		/// <summary>
		/// Besides the base pause, drawing on the panel is paused, and the done bar is hidden when
		/// pausing.
		/// </summary>
		public override void SetPause (bool value)
		{
			base.SetPause (value);
			if (sctDrawMenu != null)
			{
				sctDrawMenu.SetPauseDraw (value);
			}
			if (value && DoneBar.IsInstance)
			{
				DoneBar.Instance.Hide();
			}

		}

		/// <summary>
		/// Runs once SetZoomEnable has set pinchZoomScript: re-enables zoom, handles the panel's
		/// zoom button and copies draw mode, colour, brush size and magic flag into the painter on
		/// every physics step.
		/// </summary>
		void FixedUpdate()
		{
			if (pinchZoomScript == null)
				return;

			// enable zoom after limit clog update
			pinchZoomScript.enabled = true;

			// sets move flag, and motion chek
			if (sctDrawMenu.zoomPressed)
			{
				sctDrawMenu.zoomPressed = false;

				// The zoom button toggles between zooming in and out; its flag is cleared first,
				// so one press is handled once.
				if (zoomedIn)
				{
					pinchZoomScript.ZoomOut(PERCENT_WIDTH_TO_MOVE_IN);
				}
				else
				{
					pinchZoomScript.ZoomIn(PERCENT_WIDTH_TO_MOVE_IN);
				}
				zoomedIn = !zoomedIn;
			}

			if (_mobilePainter != null)
			{
				_mobilePainter.drawMode = drawMode;
				selColor = sctDrawMenu.selectedColor;
				_mobilePainter.paintColor = (Color32)selColor;
				// Brush size is scaled by image resolution and divided by zoom, which keeps the
				// stroke steady on screen: a panel size of 20, brushScale 2 and zoom 2 give 20.
				_mobilePainter.SetBrushSize((int)((sctDrawMenu.BrushSize * this.brushScale) / pinchZoomScript.zoom));
				_mobilePainter.paintColorMagic = selColorMagic;
			}
		}

		/// <summary>
		/// On mouse release, reads the panel's colour, magic flag and mode, performs a pending undo
		/// and, in drawing-only tasks, starts or stops magic colour cycling.
		/// </summary>
		void LateUpdate()
		{
			if (PreviewMode || _pause || !_loaded)
			{
				return;
			}

			if (InputS.GetMouseButtonUp(0) && tDrawMenu != null && sctDrawMenu != null)
			{
				selColor = sctDrawMenu.selectedColor;
				selColorMagic = sctDrawMenu.isMagicColor;
				drawMode = sctDrawMenu.eDrawMode;
				if (_mobilePainter != null && sctDrawMenu.undoPressed)
				{
					sctDrawMenu.undoPressed = false;
					_mobilePainter.DoUndo();
				}

				if (task.drawingOnly)
				{
					SetMagicMode();
				}
			}
		}

		/// <summary>
		/// Starts the random-colour coroutine once when magic colour is on, and stops it when magic
		/// colour is turned off.
		/// </summary>
		private void SetMagicMode()
		{
			if (_mobilePainter == null)
			{
				return;
			}
			if (selColorMagic)
			{
                if (SetMagicColorsForDrawOnlyCo == null)
                {
					SetMagicColorsForDrawOnlyCo = StartCoroutine(SetMagicColorsForDrawOnlyIe());
				}
			}
			else if (SetMagicColorsForDrawOnlyCo != null)
            {
                StopCoroutine(SetMagicColorsForDrawOnlyCo);
                SetMagicColorsForDrawOnlyCo = null;
            }
		}
		
		/// <summary>
		/// Gives the painter a new random colour on each physics step while magic colour stays
		/// selected, and clears its handle on exit. Random.Range with int bounds excludes the upper
		/// one, so each channel ranges from 0 to 254.
		/// </summary>
		IEnumerator SetMagicColorsForDrawOnlyIe()
		{
			while (selColorMagic)
			{
				_mobilePainter.paintColor = new Color32((byte)UnityEngine.Random.Range(0, 255), (byte)UnityEngine.Random.Range(0, 255), (byte)UnityEngine.Random.Range(0, 255), 1);
				yield return new WaitForFixedUpdate();
			}
			SetMagicColorsForDrawOnlyCo = null;
		}

		/// <summary>
		/// Shows the done bar after a 0.1 second delay unless it is already shown, then clears its
		/// handle.
		/// </summary>
		IEnumerator ShowDoneBar()
		{
			yield return new WaitForSeconds(0.1f);
			if (!DoneBar.Instance.isShown)
				DoneBar.Instance.Show ();
			ShowDoneBarCo = null;
		}
		
		/// <summary>
		/// In raster mode, a press on a picture starts tap timing, hides the hint and done panels
		/// and sets the status to FullyViewed; the matching release adds the tap and its duration
		/// and switches the navigation bar to check-mark mode.
		/// </summary>
		void Update ()
		{
			updateForceIfDone = true;

			if (!InitBaseTaskUpdate(false))
			{
				return;
			}

			if (rasterMode)
			{
				if (InputS.GetMouseButtonDown(0))
				{
					RaycastHit hit;
					if (Physics.Raycast(MainCamera.ScreenPointToRay(InputS.mousePosition), out hit))
					{
						string nm = hit.collider.name;
						if (!string.IsNullOrEmpty(nm) && nm.IndexOf ("goPic") > -1)
						{
							// start time of tap
							timeOnDown = Time.time;

							startTap = true;
							if (HintsPanel.IsInstance && HintsPanel.Instance.IsPanelShown)
							{
								HintsPanel.Instance.HidePanel(0.5f);
							}
							if (DonePanel.IsInstance && DonePanel.Instance.IsPanelShown)
							{
								DonePanel.Instance.HidePanel(0.5f);
							}

							currStatus = TaskResult.Status.FullyViewed;
						}
					}
				}
				else if (InputS.GetMouseButtonUp(0) && startTap)
				{
					startTap = false;

					tapCount++;
					paintTime += Time.time - timeOnDown;

					if (tapCount > 0 || paintTime > 1)
					{
						CyvibexController._NavigationBar.SetCheckMarkMode();
						StopForwardNextTask();
					}
				}
			}

			// The privacy dialog is requested on every frame while this flag is set;
			// ReplayDialogClick clears it.
			if (isShowPicSharingPrivacyDialog)
			{
				DialogM.Show("info", Localization.Translate("PicSharePrivacyTitle"), Localization.Translate("PicSharePrivacyText"), buttonNames, false, false, false);
				DialogM.SubscribeToButtonClick(ReplayDialogClick);
			}
		}

        // When attempting to share user shall present with info dialog: 
        // "We'd like to store your pictures. We store only painted pictures, so we won't process your data without your final approval."
        // Read button => opens privacy policy, Dismiss button => just close dialog.
        // When closing the privacy policy, the Request action should resume. There is no need to return to the dialog again.

        private void ReplayDialogClick(int buttonId)
		{
			// Button 0 opens the privacy page and waits for its accept or reject result; button 1
			// accepts sharing and sends the picture at once. The click subscription is removed
			// after any button.
			switch (buttonId) 
			{
			case 0:
				isShowPicSharingPrivacyDialog = false;
				// go privacy scene
				PrivacyScene.Instance.ShowWebView("privacy");
				PrivacyScene.Instance.SubscribeToDoneEvent((result) => {
					OnPrivacyEvent(result);
				});
				break;
			case 1:
				OnSharePrivacyOk ();
				isShowPicSharingPrivacyDialog = false;
				break;
			}
			DialogM.UnSubscribeToButtonClick();
		}

#region nedded methods

		/// <summary>
		/// Builds the title bubble text for a slide. Example: title "Cat" with text "Paint it"
		/// gives "Cat[Paint it]", the text alone gives "Paint it", and with neither the task title
		/// is used, followed by "[subtitle]" when one exists.
		/// </summary>
		void UpdateTitleTextRaster(int selSlide)
		{
			if (titleBubbleScript == null) {
				return;
			}

			var topBubble = task.title + (!string.IsNullOrEmpty (task.subtitle) ? "[" + task.subtitle + "]" : string.Empty);
			var botBubble = !string.IsNullOrEmpty (textsRaster [selSlide]) ? textsRaster [selSlide] : string.Empty;
			var allText = !string.IsNullOrEmpty (titlesRaster [selSlide]) 
				? titlesRaster [selSlide] + (botBubble != string.Empty ? "[" + botBubble + "]" : string.Empty)  // (title_text[description_text])
				: (botBubble != string.Empty ? botBubble :  topBubble);   // description_text or topBubble

			titleBubbleScript.BubbleAllUpdate(allText, "", bubleAreaSize, false);
			TitleBubbleWidthUpdate (allText);
		}

		/// <summary>
		/// Waits for the main voiceover to finish and for any pause to end, then plays the selected
		/// slide's voiceover, immediately only while the task is not yet Done.
		/// </summary>
		IEnumerator WhileMainVoiceOverPlay()
		{
			if (!string.IsNullOrEmpty(CurrentTask.voiceoverAudioPath))
			{
				isMainVoiceOverPlaying = true;
				yield return new WaitForSeconds(1f);//ждем что бы наверняка началось проигрывание

				while (CyvibexController.voiceOverAudio.IsPlaying() || _pause)
				{
					yield return null;
				}

				if (CyvibexController.voiceOverAudio)
				{
					CyvibexController.voiceOverAudio.StopAudio();
				}
				isMainVoiceOverPlaying = false;

				yield return new WaitForSeconds(1f);//пауза перед началом озвучки с изображения
			}

			while (_pause)
			{
				yield return null;
			}
			if (task.images[selectedSlide].voiceoverAudioPath != null)
			{
				PlayNewVoiceOver(currStatus < TaskResult.Status.Done);
			}
		}

		/// <summary>
		/// Moves to the next slide: updates the painted count, animates the drag area and, in
		/// raster mode, rebinds the painter, title and zoom to the new slide. Returns false when
		/// there is no next slide.
		/// </summary>
		public override bool NextSlide()
		{
			if (HandHelper.isInAutoTest)
			{
				ShowHelper(false);
			}

			CheckAllCorrect();
			CyvibexController.soundControl.PlayRandomAudio(CyvibexController.soundControl.pageFlip, "pageFlip_");

			selectedSlide = bgDragArea.GetComponent<ItemAnim>().animToNextItemDrag();

			// On the last slide the forward button becomes active when the task is Done, runs a
			// short timer that calls SetViewed when it is New, and stays off otherwise.
			if (selectedSlide == bgWorkAreas.Length - 1)
			{
				if (currStatus == TaskResult.Status.Done)
				{
                    frwButtonTScript.SetCircleTimer(0, true, CyvibexController.ButtonTypes.NoIcon);
				} 
				else if (currStatus == TaskResult.Status.New)
				{
                    frwButtonTScript.SetCircleTimer(DELAY_TILL_FWD_SHORT, false, CyvibexController.ButtonTypes.NoIcon).OnEndTimer(()=>{
						SetViewed();
					});
				}
				else
				{
					frwButtonTScript.SetCircleTimer(-1, false, CyvibexController.ButtonTypes.NoIcon);
				}
			}

			// A -1 from the drag area means there is no further slide, so the index stays on the
			// last one.
			if (selectedSlide == -1)
			{
				selectedSlide = bgWorkAreas.Length - 1;
				return false;
			}

			if (DonePanel.IsInstance && CurrStatus == Cyvibex.Models.Results.TaskResult.Status.Done)
			{
				DonePanel.Instance.HidePanel(.5f);
				StartCoroutine(SetDoneDisable());
			}

			if (rasterMode)
			{
				_mobilePainter = GetComponent<mobilePainter>();
				// These arrays may still be null before preparation has run, and then the painter
				// is not rebound.
				if (goPics == null || texsPaint == null || TexsPixels == null || TexsPixelsA == null ||
				    pngsAlfa == null || task.nonColorableColors == null)
				{
					return false;
				}
				_mobilePainter.InitializePixels(goPics[selectedSlide].name, texsPaint[selectedSlide], TexsPixels[selectedSlide].Pixels, TexsPixelsA[selectedSlide].Pixels,
				                                task.nonColorableColors, pngsAlfa[selectedSlide], selectedSlide);
				UpdateTitleTextRaster(selectedSlide);
				SetZoomEnable(selectedSlide);
			}

			// A slide change replaces the playing voiceover unless the main voiceover is still
			// running.
			if (task.images[selectedSlide].voiceoverAudioPath != null && !isMainVoiceOverPlaying)
			{
				CyvibexController.voiceOverAudio.StopAudio();
				PlayNewVoiceOver(true);
			}

			ResetShareCounters();

			return true;
		}

		/// <summary>
		/// Loads the selected slide's voiceover when its path differs from the last one, destroying
		/// the previous audio source and routing the new one to the voice mixer group; an unchanged
		/// path only replays the existing source.
		/// </summary>
		private void PlayNewVoiceOver(bool isPlayImmediately = true)
        {
            // play voice
            if (currentVoPath != task.images[selectedSlide].voiceoverAudioPath)
            {
                currentVoPath = task.images[selectedSlide].voiceoverAudioPath;

                Storage.GetAudioSource(task.images[selectedSlide].voiceoverAudioPath, (source) =>
                {
                    if (CyvibexController.voiceOverAudio.audioSource != null)
                    {
                        CyvibexController.voiceOverAudio.audioSource.Destroy();
                    }
                    CyvibexController.voiceOverAudio.audioSource = source;
                    if (source != null)
                    {
                        CyvibexController.voiceOverAudio.audioSource.outputGroup = CyvibexController.soundControl.voiceGroup;
                        if (isPlayImmediately)
                        {
                            CyvibexController.voiceOverAudio.PlayAudio();
                        }
                    }
                });
            }
            else if (CyvibexController.voiceOverAudio.audioSource != null & isPlayImmediately)
            {
                CyvibexController.voiceOverAudio.PlayAudio();
            }
        }

        /// <summary>
        /// A confirmed done button marks all answers correct and sets the status to Done.
        /// </summary>
        protected override void OnDoneButtonClick(bool isDone)
        {
			if (isDone)
            {
                isCorrectAllAnswers = true;
                CurrStatus = TaskResult.Status.Done;
            }
			ResetShareCounters();
		}

		private void ResetShareCounters()
		{
			tapCount = 0;
			paintTime = 0;
		}

		/// <summary>
		/// Re-initialises every picture's PinchZoom with the same lower limit and disables them
		/// all, then enables only the selected one when zoom is allowed, so only the visible slide
		/// reacts to pinches.
		/// </summary>
		private void SetZoomEnable(int idx)
		{
			for (int i = 0; i < goPics.Length; i++) {
				if (goPics [i] != null && goPics [i].GetComponent<PinchZoom> () != null) {
					goPics [i].GetComponent<PinchZoom>().Init(-CyvibexController.ScreenHeight / 2 + CyvibexController.GetNaviBarHeight() + drawMenuHeight);
					goPics [i].GetComponent<PinchZoom>().enabled = false;
				}
			}
			this.pinchZoomScript = goPics[idx].GetComponent<PinchZoom> ();
			if (isZoomEnable && pinchZoomScript != null) {
				this.pinchZoomScript.enabled = true;
			}
		}

		private IEnumerator SetDoneDisable()
		{
			yield return new WaitForSeconds(0.2f);
		}

		/// <summary>
		/// Moves to the previous slide; a -1 from the drag area keeps the index at 0 and returns
		/// false. Otherwise it rebinds the painter, title, zoom and voiceover in the same way as
		/// NextSlide.
		/// </summary>
		public override bool PrevSlide ()
		{
			if (selectedSlide <= bgWorkAreas.Length - 1)
			{
				if (currStatus == TaskResult.Status.Done)
				{
                    frwButtonTScript.SetCircleTimer(0, true, CyvibexController.ButtonTypes.NoIcon);
				} 
				else
				{
					frwButtonTScript.SetCircleTimer(-1, false, CyvibexController.ButtonTypes.NoIcon);
				}
			}

			CyvibexController.soundControl.PlayRandomAudio (CyvibexController.soundControl.pageFlip, "pageFlip_");
			selectedSlide = bgDragArea.GetComponent<ItemAnim>().animToPrevItemDrag();

			if (selectedSlide == -1) {
				selectedSlide = 0;
				return false;
			}

			if (rasterMode)
			{
				_mobilePainter = GetComponent<mobilePainter>();
				_mobilePainter.InitializePixels(goPics[selectedSlide].name, texsPaint[selectedSlide], TexsPixels[selectedSlide].Pixels, TexsPixelsA[selectedSlide].Pixels,
				                                task.nonColorableColors, pngsAlfa[selectedSlide], selectedSlide);
				UpdateTitleTextRaster(selectedSlide);
				SetZoomEnable(selectedSlide);
			}

			if (task.images[selectedSlide].voiceoverAudioPath != null && !isMainVoiceOverPlaying)
			{
				CyvibexController.voiceOverAudio.StopAudio();
				PlayNewVoiceOver(true);
			}

			ResetShareCounters();

			return true;
		}

		bool captchaDone = false;
		/// <summary>
		/// Shows a captcha over the sharing dialog; its OK button continues the share or send flow
		/// only when the answer was right, and cancelling closes the sharing dialog in the send
		/// flow.
		/// </summary>
		void ShowCaptcha()
		{
			captchaDone = false;
			string allert_message = Localization.Translate("captcha_share_title");
			string allert_note = Localization.Translate("captcha_share_note");

			cap = Captcha.CreateCaptcha(
				"Captcha", CyvibexController.oObjects.transform,
				new Vector3(0, 0, CyvibexController.SharingDialogPosZ - CyvibexController.padding),
				new Vector3(0, -1.1f * CyvibexController.ScreenHeight, CyvibexController.naviBarPosZ - CyvibexController.padding),
				new Vector2(0.9f * CyvibexController.ScreenWidth, 0.8f * CyvibexController.ScreenHeight),
				allert_message, allert_note,
				"OK", "123456789.0<"
			);
			cap.SubscribeToOkButtonClick((koef) => 
				{
					if (koef)
					{
                        OnCaptchaOkButtonClick();
                    }
				});
            cap.SubscribeToCancelButtonClick(OnCaptchaCancelButtonClick);
		}

        /// <summary>
        /// Sharing encodes the current slide and opens the system share. Sending first needs the
        /// privacy consent: without it the privacy dialog is raised and captchaDone is set, so
        /// OnSendPic after acceptance skips the captcha; with it the PNG is uploaded.
        /// </summary>
        void OnCaptchaOkButtonClick()
        {
            byte[] bytes;
            if (captchaSuccesSharePic)
            {
                picSharingPrivacyDialogDestination = shareType.OS_Specific_Sharing;
                bytes = texsPaint[selectedSlide].EncodeToPNG();
                DoSharePic(shareType.OS_Specific_Sharing, bytes);
            }
            else
            {
                if (!Settings.isPictureSharingAllowed)
                {
                    isShowPicSharingPrivacyDialog = true;
                    picSharingPrivacyDialogDestination = shareType.Email;
                    this.captchaDone = true;
                }
                else
                {
                    bytes = texsPaint[selectedSlide].EncodeToPNG();
                    DoSharePic(shareType.BackendOnly, bytes);
                }
            }
        }

        void OnCaptchaCancelButtonClick()
        {
            if (!captchaSuccesSharePic){
                SharingDialog.Hide();
            }
        }

		/// <summary>
		/// Waits up to 200 frames for the palette animation to finish, resets the privacy state and
		/// opens the sharing dialog with a copy of the current slide.
		/// </summary>
		IEnumerator ShowShareDialog()
		{
            yield return null;
            
            if (_bgPaletteArea != null)
            {
                int delayCount = 0;
                ItemAnim itemScpt = _bgPaletteArea.GetComponent<ItemAnim>();
                while (itemScpt.animToStart)
                {
                    if (delayCount++ >= 200)
                    {
                        break;
                    }
                    yield return null;
                }
            }
			Vector2 halfSize = bgWorkAreas [selectedSlide].GetComponent<BoxCollider> ().size;
			halfSize *= 0.5f;
			picSharingPrivacyDialogDestination = shareType.Unknown;
            didRejectPrivacy = false;
            SharingDialog.Show (GetTextureForDialog (halfSize), false);
		}

		/// <summary>
		/// Remembers whether closing the share should advance the lesson, hides the score panel and
		/// opens the dialog in a coroutine.
		/// </summary>
		public override void ShowShareDialogForPicture(bool isAfterGoFwd = true)
		{
			isAfterShareGoForward = isAfterGoFwd;

			if (DiamondScorePanel.Instance != null)
			{
				DiamondScorePanel.Instance.HidePanel();
			}

			StartCoroutine (ShowShareDialog ());
		}

        /// <summary>
        /// Reports a cancelled share unless a privacy rejection was already reported, and moves the
        /// lesson forward when the share was opened with that request.
        /// </summary>
        void OnShareCancel()
        {
			Dbg.Log("OnShareCancel", Color.cyan);
            if (!didRejectPrivacy)
            {
                OnSharePicSendEvent(picSharingPrivacyDialogDestination, isCancelled: true);
            }
            if (isAfterShareGoForward)
            {
				CyvibexController._LessonNavigation.GoForward(false);
			}
        }

        /// <summary>
        /// Unsubscribes itself first, so each subscription made in DoSharePic rewards at most once,
        /// then adds the sharing score, shows it flying and plays the success sound.
        /// </summary>
        private void OnSharePicEnd()
        {
            if (SharingDialog.instance != null)
            {
                SharingDialog.instance.OnShareEnd();
            }

            PlatformAPIs.Instance.UnSubscribeToShareFileEnd(OnSharePicEnd);

            int scoreToAdd = Features.scoreToShareColoring;
            AddTaskAdditionalScore(scoreToAdd);
            ScoreFly.Show(transform, $"+{scoreToAdd}", Vector3.zero);
            CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.successClip);
            if (DiamondScorePanel.Instance != null)
            {
                DiamondScorePanel.Instance.AddAdditionalScore(scoreToAdd);
            }

            Dbg.Log("OnSharePicEnd()", Color.cyan);
        }

        /// <summary>
        /// Stores the consent and sends the picture; captchaDone is already set in this flow, so
        /// OnSendPic uploads without a second captcha.
        /// </summary>
        private void OnSharePrivacyOk()
        {
            Settings.isPictureSharingAllowed = true;
            OnSendPic();
            Dbg.Log("OnSharePrivacyOk()", Color.cyan);
        }
        private void OnSharePrivacyReject()
        {
            didRejectPrivacy = true;
            // compose send event
            OnSharePicSendEvent(picSharingPrivacyDialogDestination, isCancelled: true, isDueToPrivacy: true);
        }

        // show_picture_share event
        // request property of this event will have two values:
        // - sendPictureToEmail
        // - sharePicture

        // response property of this event will have three values:
        // - cancel
        // - rejectPrivacy
        // - willShare

        // destination property of this event will have the following values:
        // - contest_email if task is part of a contest. the request was sendPictureToEmail
        // - unknown
        private void OnSharePicSendEvent(shareType type, bool isCancelled, bool isDueToPrivacy = false)
        {
            // Example: an Email request cancelled by a privacy rejection reports request
            // sendPictureToContest, response rejectPrivacy and destination contest_email.
            const string eventName = "shareShown";
			var values = new Dictionary<string, object>();
            values.Add("request", type == shareType.Email ? "sendPictureToContest" : "sharePicture");
			values.Add("response", isCancelled ? (isDueToPrivacy ? "rejectPrivacy" : "cancel") : "willShare");
			values.Add("destination", type == shareType.Email ? "contest_email" : "unknown");
			values.Add("timesShown", 0);
			values.Add("timesShared", 0);
            Main.SendEvent(eventName, values);
        }

		/// <summary>
		/// Share flow: sets the flag that the captcha OK handler reads, then shows the captcha.
		/// </summary>
		void OnSharePic()
		{
            captchaSuccesSharePic = true;
			ShowCaptcha();
		}

		/// <summary>
		/// Send flow: the captcha is required once; after captchaDone the current slide is encoded
		/// and uploaded.
		/// </summary>
		void OnSendPic()
		{
			captchaSuccesSharePic = false;
			if (!captchaDone)
			{
				ShowCaptcha();
				return;
			}
			var bytes = texsPaint[selectedSlide].EncodeToPNG();
            DoSharePic(shareType.BackendOnly, bytes);
		}
#endregion
        
		/// <summary>
		/// Cancels a pending done bar. A done result zooms out, marks the task FullyViewed and
		/// reports the answer; a not-done result resets the tap and paint-time counters.
		/// </summary>
		void OnDoneBarEvent(bool isDone)
		{
			if (ShowDoneBarCo != null)
			{
				StopCoroutine(ShowDoneBarCo);
				ShowDoneBarCo = null;
			}

			if (isDone)
			{
				if (pinchZoomScript != null)
				{
					pinchZoomScript.ZoomOut(.55f);
				}

				currStatus = TaskResult.Status.FullyViewed;
				showDonePanelDelayedForOldNav = false;
				NotifyOnNewAnswerGiven(isDone);
			}
			else
			{
				tapCount = 0;
				paintTime = 0;
			}
		}

		/// <summary>
		/// Hides the done panel when the done bar appears.
		/// </summary>
		void OnDoneBarShownEvent()
		{
			if (DonePanel.IsInstance && !DonePanel.Instance.IsPanelHidden)
            {
                DonePanel.Instance.HidePanel(.5f);
            }
		}

        void OnPrivacyEvent(bool isAccept)
        {
			if (isAccept)
            {
				OnSharePrivacyOk();
			}
			else
			{
                OnSharePrivacyReject();
            }
		}

		/// <summary>
		/// Waits up to ten seconds for the palette animation and then for the end of the frame, so
		/// the screen capture shows the finished frame; then shares the capture and resets the work
		/// area sprite.
		/// </summary>
		IEnumerator PrintPerson(shareType currentSharingType)
		{
			float elapsedTime = 0;
			ItemAnim itemScpt = _bgPaletteArea.GetComponent<ItemAnim>();
			while (itemScpt.animToStart)
			{
				elapsedTime += Time.deltaTime;
				if (elapsedTime >= 10) break;
				yield return null;
			}

			yield return new WaitForEndOfFrame();
			
			byte[] bytes = GetPrintTextureBytes();

			DoSharePic(currentSharingType, bytes);

			bgWorkAreas[selectedSlide].GetComponent<tk2dSlicedSprite>().SetSprite("primitiv_9s");
		}

		/// <summary>
		/// Writes the PNG to storage, uploads it as an attachment for email or backend requests
		/// when a session exists, builds the share text, then either opens the platform share or,
		/// for backend-only, calls OnSharePicEnd directly. Null bytes do nothing.
		/// </summary>
		void DoSharePic (shareType currentSharingType, byte[] bytes)
		{
			bool isEmail = currentSharingType == shareType.Email;
			if(bytes == null)
				return;			
			Storage.WriteBytes("/PrintScreen.png", bytes);		
			
			string screenShortAbsPath = Storage.GetAbsolutePath("/PrintScreen.png");
			print("Saved screen to " + screenShortAbsPath);
			
			if (isEmail || currentSharingType == shareType.BackendOnly)
			{
				var account = Account.Current;
				if (account.SessionKey != null)
				{
					account.SendAttachment(bytes, "screenshot.png");
				}
			}
			
			var toAddress = isEmail ? "pictures@coloring-app.example" : "";
			var txt = "";
			// The share text starts with the slide's raster text, or the vector description, when
			// one is present.
			var textToShare = rasterMode ? textsRaster[selectedSlide] : (descrTextMeshObj != null ? descrTextMeshObj.GetComponent<ISunText>().text : "");
			if (!string.IsNullOrEmpty(textToShare))
			{
				txt += "<< " + textToShare + " >>\n\n";
			}

			txt += Localization.Translate("ThisIsFromLesson") + "  << " + CyvibexController._LessonScene.lesson.title + " >>\n\n";

			// Only non-email shares get the app invitation and link, with a suffix chosen by the
			// interface language.
			if (!isEmail)
			{
				txt += Localization.Translate("TryThisInApp") + "\n";
				txt += Localization.Translate("AppName") + " ";
				txt += "http://app-link.example/app";
				txt += Settings.Language.Equals("ru") ? ".ru" : ".en";
			}

			String subjMailKey = Localization.Translate(isEmail ? "sendPictureSubjText" : "sharePictureSubjText");
			// Subscribed before sharing, so the platform's end callback reaches OnSharePicEnd.
			PlatformAPIs.Instance.SubscribeToShareFileEnd(OnSharePicEnd);
			if (currentSharingType != shareType.BackendOnly)
				PlatformAPIs.ShareFile(txt, subjMailKey, screenShortAbsPath, toAddress, PlatformAPIs.ShareFileType.Picture);
			else
                OnSharePicEnd();

			OnSharePicSendEvent(currentSharingType, isCancelled: false);

			// Achievements are unlocked only for shares that leave the app.
			if (currentSharingType != shareType.BackendOnly){
				if (PlayGamesScript.signedIn)
				{
					PlayGamesScript.UnlockAchievement("ACHIEVEMENT_ID_PLACEHOLDER");
				}
				CyvibexController.achievementHandler.UnlockAchievement(CyvibexController.AchievementsIds.Painter, PlayGamesScript.signedIn);
			}
		}
		  
		/// <summary>
		/// After the frame is drawn, captures the screen and stores it base64-encoded as the PNG of
		/// the current image's result.
		/// </summary>
		IEnumerator SavePrintScreenToResult(float scale)
		{
			yield return new WaitForEndOfFrame();

			int imageId = imageIds[selectedSlide];

			byte[] bytes = GetPrintTextureBytes(scale);

			TaskColorizeImageResult result = (TaskColorizeImageResult) LessonResult.GetTaskResult(this.task);

			if (result == null) {
				result = new TaskColorizeImageResult(task.taskId);
			}
			
			result.AddImageData(imageId, svg:null, colors: null, png: Convert.ToBase64String(bytes), isPainted: false);
			
			LessonResult.AddTaskResult(this.task, result);
		}

		private byte[] GetPrintTextureBytes()
		{
			return GetPrintTextureBytes (1.0f);
		}

		/// <summary>
		/// Captures the screen below the top of the drag area. splitHeight is the pixel count from
		/// the screen top down to the drag area: with a half height of 500, a drag area y of 300
		/// and 1 unit per pixel it is 201 rows, cut from the top since ReadPixels counts rows from
		/// the bottom. The temporary texture is destroyed after encoding.
		/// </summary>
		private byte[] GetPrintTextureBytes(float scale)
		{
			int splitHeight = Mathf.RoundToInt(((CyvibexController.ScreenHeight / 2) - bgDragArea.transform.position.y) / UnitsPerPixel + 1);
			Rect bgDragAreaRect = new Rect(0, 0, Screen.width, Screen.height - splitHeight);
			int width = (int)(bgDragAreaRect.width);
			int height = (int)(bgDragAreaRect.height);
			Texture2D tmp = new Texture2D(width, height, TextureFormat.RGB24, false);
			tmp.ReadPixels(bgDragAreaRect, 0, 0);
			tmp.Apply();
			byte[] bytes = tmp.EncodeToPNG();
			Destroy(tmp);
			return bytes;
		}

        // get tex for dialog
		private Texture2D GetTextureForDialog(Vector2 size)
		{
			
			// Copies the current slide into a new RGB24 texture without alpha; the caller owns the
			// returned texture.
			int width = texsPaint[selectedSlide].width;
			int height = texsPaint[selectedSlide].height;
			Color32[] pix = texsPaint [selectedSlide].GetPixels32 ();
			Texture2D tmp  = new Texture2D(width, height, TextureFormat.RGB24, false);
			tmp.SetPixels32 (pix);
			tmp.Apply(false);

			return tmp;
		}
		
		/// <summary>
		/// Removes each picture's texture, hides the sharing dialog and destroys the done bar when
		/// the task goes away.
		/// </summary>
		protected override void OnDestroyTask()
		{
			base.OnDestroyTask();

			for (int lp = 0; goPics != null && lp < goPics.Length; lp++) {
				TaskUtils.RemoveTexture(goPics [lp]);
			}
			SharingDialog.Hide();
			DoneBar.DestroyGO();
		}

		/// <summary>
		/// Passes the low-memory signal on to the painter when it exists.
		/// </summary>
		protected override void OnLowMemory()
		{
			base.OnLowMemory();
			
			if (_mobilePainter != null)
			{
				_mobilePainter.OnLowMemory();
			}
		}

		/// <summary>
		/// Counts the painted images and reports the count to the answer area against
		/// minAnswerCount.
		/// </summary>
		private void CheckAllCorrect()
		{
			int counter = 0;
			for (int lp = 0; lp < pngsAlfa.Length; lp++) {
				if (pngsAlfa [lp].isWasPaint) {
					counter++;
				}
			}

			SelectedAnswCount = counter;
			if (answerItemsAreaScrt != null) {
				answerItemsAreaScrt.SetAnswerSelected (SelectedAnswCount, minAnswerCount, true);
			}
		}

		/// <summary>
		/// In raster mode stores, for each image, its painted PNG under a path keyed by image id
		/// and its colour table, then the panel's palette and the completion percentage of the
		/// current slide. Nothing is saved in preview mode or before loading finishes.
		/// </summary>
		public override void SaveResult()
		{
			if (PreviewMode || !_loaded)
				return;
			
			if (task == null)
			{
				Debug.LogWarning("no current task init, can't save result!");
				return;
			}
			
			TaskColorizeImageResult result = (TaskColorizeImageResult) LessonResult.GetTaskResult(this.task);
			if (result == null) {
				result = new TaskColorizeImageResult(task.taskId);
			}

			if (rasterMode && texsPaint != null)
			{

				if (pngsAlfa == null) {
					Debug.LogWarning ("SaveResult():  pngsAlfa is null! , exit ");
				}

				for (int lp = 0; lp < imageIds.Length; lp++) {
					int id = imageIds[lp];
					if (texsPaint[lp] != null)
					{
						byte[] bytes = texsPaint[lp].EncodeToPNG();

						Storage.WriteBinaryBytes("/results/images/ColoringSaveResults" + id + ".png", bytes);

						// Each table colour becomes its four bytes in R, G, B, A order encoded as
						// base64, and the entries are joined with commas; (255,0,0,255) becomes
						// one 8-character entry. LoadResult decodes the same order.
						byte[] bytesC = new byte[4];
						string[] aClr = new string[0];
						if (pngsAlfa[lp].colors != null)
						{
							aClr = new string[pngsAlfa[lp].colors.Length];
							for (int j = 0; j < aClr.Length; j++)
							{
								bytesC[0] = pngsAlfa[lp].colors[j].r;  
								bytesC[1] = pngsAlfa[lp].colors[j].g;
								bytesC[2] = pngsAlfa[lp].colors[j].b;
								bytesC[3] = pngsAlfa[lp].colors[j].a;

								aClr[j] = Convert.ToBase64String(bytesC);
							}
						}

						result.AddImageData(id, String.Join(",", aClr), null, null, pngsAlfa[lp].isWasPaint);

					} else
					{
						Debug.Log("SaveResult(): Texture texsPaint[" + lp + "] is null !");
					}
				}

				result.paintColors = string.Empty;
				// Palette colours are stored as hex strings, each followed by ';'.
				foreach (Color c in sctDrawMenu.PaintColors)
				{
					result.paintColors += ColorUtils.ColorToHex(c) + ";";
				}

				completionInPercent = CheckPercentPixelsPainted(selectedSlide);
				
			}
			
			SaveCurrentResult(result);
		}

		/// <summary>
		/// Restores painted textures, colour tables and painted flags per image from stored
		/// results, plus the palette. Returns true only when every checked image had both a stored
		/// PNG and result data; once it turns false, later images still load their PNG but skip
		/// their colour data.
		/// </summary>
		bool LoadResult()
		{
			bool isLoadBase = true;
			if (rasterMode)
			{
				TaskColorizeImageResult result = (TaskColorizeImageResult) LessonResult.GetTaskResult(this.task);
				if (result != null)
				{
					for (int lp = 0; lp < imageIds.Length; lp++) {
						if (PreviewModeStrict && lp > 0)
						{
							break;
						}
						int id = imageIds [lp];
						string savedPath = "/results/images/ColoringSaveResults" + id + ".png";
						byte[] bytesImg = Storage.ReadBinaryBytes (savedPath);

						if (bytesImg != null && bytesImg.Length > 0)
						{
							// When the three bytes at offset 28 read "PNG", the stored data is
							// passed through Storage.DeserializeBytes before loading.
							var typeBytes = new byte[3];
							Buffer.BlockCopy(bytesImg, 28, typeBytes, 0, 3);
							string imageType = "";
							foreach (byte t in typeBytes) imageType += Convert.ToChar(t).ToString();
							if (imageType == "PNG") bytesImg = Storage.DeserializeBytes(savedPath);

							if (bytesImg != null && bytesImg.Length > 0)
							{
								texsPaint[lp] = new Texture2D (4, 4, TextureFormat.ARGB32, false);
								texsPaint[lp].LoadImage (bytesImg);
							} else
							{
								isLoadBase = false;
								Debug.LogWarning ("LoadResult() bytes == null !!!");
								if (Cyvibex.Common.Settings.DeveloperMode && !Cyvibex.Common.Settings.AutoTest)
								{
									Consolation.Console.ShowConsole();
								}
							}
						} else
						{
							isLoadBase = false;
						}

						if (isLoadBase)
						{
							ColorizedImageData imageData = result.GetImageData(imageIds[lp]);
							if (imageData != null)
							{
								byte[] bytes = new byte[4];
								string[] aClr = imageData.colors.Split (new char[] {','});
								
								pngsAlfa [lp].colors = new Color32[aClr.Length];
								for (int j = 0; j < aClr.Length; j++)
								{
									bytes = Convert.FromBase64String(aClr[j]);

									pngsAlfa [lp].colors [j] = new Color32(bytes[0],bytes[1],bytes[2],bytes[3]);
								}
								pngsAlfa[lp].isWasPaint = imageData.isPainted;
							} else
							{
								isLoadBase = false;
							}
						}
					}

					drawMenuPaints = result.paintColors;
					CheckIsAllImagesPainted(isLoading:true);
					CheckAllCorrect();
				} else
				{
					isLoadBase = false;
				}
			}
			return isLoadBase;
		}

		/// <summary>
		/// True marks the task Done, enables the forward button and shows the star score on exit
		/// only the first time, and only when the task has points; false returns it to FullyViewed
		/// with no star and answers marked not correct.
		/// </summary>
		void SetState(bool state)
		{
			if (state)
			{
				if (currStatus < TaskResult.Status.Done && this.task.points > 0)
				{
					bShowStarScoreOnExit = true;
				}
				isCorrectAllAnswers = true;
                frwButtonTScript.SetCircleTimer(0, true, CyvibexController.ButtonTypes.NoIcon);
				currStatus = TaskResult.Status.Done;
			}
			else
			{
                frwButtonTScript.SetCircleTimer(0, false, CyvibexController.ButtonTypes.NoIcon);
				currStatus  = TaskResult.Status.FullyViewed;
				bShowStarScoreOnExit = false;
				isCorrectAllAnswers = false;
			}
		}

		/// <summary>
		/// Scans every texture; a pixel is skipped when it matches a non-colourable colour in mask
		/// mode, or has alpha 254 or more otherwise. Any other pixel whose R, G and B are all 254
		/// or more makes the result false.
		/// </summary>
		private bool CheckAllPixelsPainted()
		{
			bool isAllMarked = true;
			for (int j = 0;  j < texsPaint.Length; j++)
			{
				if (texsPaint[j] != null)
				{
					Color32[] allPixelsCheck = texsPaint[j].GetPixels32 ();

					for (int i = 0; i < allPixelsCheck.Length; i++)
					{
						bool skipChecks = false;
						if (task.newMaskMode)
						{
							for (int nonIdx = 0; nonIdx < task.nonColorableColors.Length; nonIdx++)
							{
								if (allPixelsCheck[i].r == task.nonColorableColors[nonIdx].r &&
									allPixelsCheck[i].g == task.nonColorableColors[nonIdx].g &&
									allPixelsCheck[i].b == task.nonColorableColors[nonIdx].b &&
									allPixelsCheck[i].a == task.nonColorableColors[nonIdx].a)
								{
									skipChecks = true;
									break;
								}
							}
						} else {
							if (allPixelsCheck [i].a >= 254) {
								// white
								skipChecks = true;
							}
						}
						
						if (!skipChecks)
						{
							if ( allPixelsCheck [i].r < 254 || allPixelsCheck [i].g < 254 || allPixelsCheck [i].b < 254)
							{
								//  grays, skip
							} else
							{
								isAllMarked = isAllMarked ? false : false;
							}
						}
					}
				}
			}
			
			return isAllMarked;
		}
		
		/// <summary>
		/// Percentage of pixels counted as done: non-colourable pixels plus pixels with any channel
		/// below 254. Example: 1024x1024 has 1,048,576 pixels, so clogPix is 10485.76 and 524,288
		/// counted pixels give 50. A missing texture returns 0.
		/// </summary>
		private int CheckPercentPixelsPainted(int picIdx)
		{
			bool isAllMarked = true;
			int counter = 0;
			float clogPix = 1;


			if (texsPaint[picIdx] != null)
			{
				Color32[] allPixelsCheck = texsPaint [picIdx].GetPixels32 ();

				clogPix = allPixelsCheck.Length / 100f;
				for (int i = 0; i < allPixelsCheck.Length; i++)
				{
					bool skipChecks = false;
					if (task.newMaskMode)
					{

						for (int nonIdx = 0; nonIdx < task.nonColorableColors.Length; nonIdx++)
						{
							if (allPixelsCheck[i].r == task.nonColorableColors[nonIdx].r &&
							    allPixelsCheck[i].g == task.nonColorableColors[nonIdx].g &&
							    allPixelsCheck[i].b == task.nonColorableColors[nonIdx].b &&
							    allPixelsCheck[i].a == task.nonColorableColors[nonIdx].a)
							{
								skipChecks = true;
								counter ++;
								break;
							}
						}
					} else {
						skipChecks = allPixelsCheck [i].a >= 254;
						if (skipChecks) counter ++;
					}

					if (!skipChecks)
					{
						if ( allPixelsCheck [i].r < 254 || allPixelsCheck [i].g < 254 || allPixelsCheck [i].b < 254)
						{
							//  grays, skip
							isAllMarked = isAllMarked;
							counter ++;
						} else
						{
							isAllMarked = isAllMarked ? false : false;
						}
					}
				}
			}

			return (int)(counter / clogPix);
		}

		/// <summary>
		/// In auto-test, plays a scripted hand gesture over the picture when the task is not yet
		/// Done, then waits for the voiceover and marks the slide painted; once Done, or outside
		/// auto-test when the base allows it, it points to the forward button.
		/// </summary>
		protected override bool AnimHelper ()
		{
			if (!HandHelper.isInAutoTest && !base.AnimHelper ())
			{
				return false;
			}
			
			if (HandHelper.isInAutoTest)
			{
				// While the post-gesture coroutine runs, no new gesture starts.
				if (waitPlayVoiceOverCo != null)
				{
					return false;
				}
				
				if (currStatus != TaskResult.Status.Done) {
					Vector3 fromPos = new Vector3 (-CyvibexController.ScreenWidth / 2 + 10, 10);
					Vector3 toPos =  new Vector3 (CyvibexController.ScreenWidth / 2 -23, -52);
                    Vector3 offsetPos = new Vector3(-20, -80);
					HandHelper.Instance.AnimHelper(fromPos, toPos, offsetPos, "move1(0.3);down(0.3);move2(0.3);up(0.3);down(0.3);move3(0.3);up(0.3);down(0.3);move1(0.3);up(0.3);call(end)",
					                              false, (s) => {
						                              if (s == "end")
							                              {
								                              waitPlayVoiceOverCo = StartCoroutine(waitPlayVoiceOverIe());
							                              }
					                              });
				} else
                {
                    CyvibexController._LessonNavigation.AnimHelperToFwd(1.5f);
                }
			
			}
			else
			{
				CyvibexController._LessonNavigation.AnimHelperToFwd(1);
			}
			return true;
		}
		
		private Coroutine waitPlayVoiceOverCo;
		
		/// <summary>
		/// Waits for the slide's voiceover unless tests are accelerated, marks the slide painted
		/// and reports done once the auto-test count equals the number of images.
		/// </summary>
		private IEnumerator waitPlayVoiceOverIe()
		{
			if (!string.IsNullOrEmpty(task.images[selectedSlide].voiceoverAudioPath) && !Settings.AccelerateTest)
			{
				while (CyvibexController.voiceOverAudio.IsPlaying())
				{
					yield return null;
				}
			}
			
			pngsAlfa[selectedSlide].isWasPaint = true;
			answCountForAutoTest++;
			CheckAllCorrect();

			NotifyOnNewAnswerGiven(answCountForAutoTest == pngsAlfa.Length);
			CyvibexController._LessonNavigation.AnimHelperToFwd();
			waitPlayVoiceOverCo = null;
		}



        // Share picture related fields
        private bool isAfterShareGoForward = false;
        /// <summary>
        /// Set when sending needs privacy consent; Update keeps showing the dialog until a button
        /// clears it.
        /// </summary>
        private bool isShowPicSharingPrivacyDialog = false;

        /// <summary>
        /// Destination reported in share analytics; Email selects the contest values in
        /// OnSharePicSendEvent.
        /// </summary>
        private shareType picSharingPrivacyDialogDestination = shareType.OS_Specific_Sharing;

        /// <summary>
        /// Share targets: BackendOnly uploads without the platform share, Email both uploads and
        /// addresses the picture, and the others only open the system share.
        /// </summary>
        enum shareType
        {
            OS_Specific_Sharing = 0,
            Printer,
            Email,
            Unknown,
            BackendOnly
        }

        /// <summary>
        /// Set when privacy was rejected, so the later cancel does not report a second event.
        /// </summary>
        private bool didRejectPrivacy = false;

        /// <summary>
        /// Number of slides that auto-test has marked painted.
        /// </summary>
        private int answCountForAutoTest = 0;
	}
}
