/*
 * Runs a jigsaw puzzle task. The area image, optionally loaded from storage and overlaid with the
 * task text, is captured from the screen into a texture and cut into a grid of pieces: flat
 * stickers or 3D tile prefabs with matching tab and blank edges. Shuffled pieces start in a
 * horizontal scroll strip below a divider line, and the player drags them onto the board above it.
 * On each drop, pieces flagged as touching a neighbour with the same rotation are merged into one
 * hierarchy, and the task is complete when the board's root piece holds every piece. Setup runs
 * Start, then LoadTaskAreas with SetAreas, then SetupJigsawGeometryAndSetTask, whose SetTask
 * subscription starts CreateJigsaw.
 */
using DG.Tweening;
using Cyvibex.Common;
using Cyvibex.IO;
using Cyvibex.L10n;
using Cyvibex.Models.Results;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Cyvibex.TaskScripts
{
public class TaskUnjumbleJigsawScript : TaskScript
{
	/// <summary>
	/// Thickness unit for the edge trigger colliders. Each trigger is twice this thick and sits
	/// half of it outside the piece edge.
	/// </summary>
	private static readonly float ItemBorderWidth = 1.5f * CyvibexController.padding;

	private Models.Tasks.TaskUnjumble task;
	private Models.Results.TaskUnjumbleResult result;

	public enum JigsawMode { STICKER, TILE };
	public JigsawMode mode = JigsawMode.TILE;

	// appearance
	private bool showHelperImage;
	private bool enableRotation;
	private bool snapToImage;
	/// <summary>
	/// When snapping is on and a piece is unrotated, a drop within this distance of homePos on both
	/// axes puts the piece exactly at homePos.
	/// </summary>
	private readonly float snapDistance = (4f * CyvibexController.padding);
	private SunSprite jigsawImage;
	private Texture2D jigsawTexture;
	private Color textColor;

	// geometry
	private Vector2 gameboardSize;
	/// <summary>
	/// Defaults only. SetupJigsawGeometryAndSetTask always overwrites both before any piece is
	/// built.
	/// </summary>
	private int colNum = 4, rowNum = 4;
	/// <summary>
	/// Pieces in the strip are scaled so their height becomes this height. The strip step is 1.4
	/// times this width plus padding.
	/// </summary>
	private static Vector2 _scrollerItemSize = new Vector2(100f, 100f);
	private static float _scrollItemStep = _scrollerItemSize.x * 1.4f + CyvibexController.padding;

	/// <summary>
	/// Edge shape per side. 1 and -1 are the two complementary shapes ("A" and "B" in prefab
	/// names), and 0 is a flat outer border.
	/// </summary>
	private struct TileGeom { public int t, r, b, l; }
	private enum Aspects { Quad = 1, Rect2X3 = 2, Rect3X4 = 3 }

	// state
	private readonly List<JigsawItem> jigsawItems = new List<JigsawItem>();

	// game controller
	private GameObject scrollerObj;
	private ScrollingHelper scroller;
	private bool scrollerInit;
	private float scrollerItemScale = 1.0f;
	private SunSprite line, slider;

	/// <summary>
	/// Grid (columns, rows) per image aspect and difficulty level 0 to 3, used only when the task
	/// forces the level difficulty.
	/// </summary>
	private readonly Dictionary<Tuple<Aspects, int>, Vector2Int> levelGeom = new Dictionary<Tuple<Aspects, int>, Vector2Int>
	{
		{ Tuple.Create(Aspects.Quad,    0), new Vector2Int(2, 2) },
		{ Tuple.Create(Aspects.Quad,    1), new Vector2Int(3, 3) },
		{ Tuple.Create(Aspects.Quad,    2), new Vector2Int(4, 4) },
		{ Tuple.Create(Aspects.Quad,    3), new Vector2Int(5, 5) },
		{ Tuple.Create(Aspects.Rect2X3, 0), new Vector2Int(2, 3) },
		{ Tuple.Create(Aspects.Rect2X3, 1), new Vector2Int(2, 3) },
		{ Tuple.Create(Aspects.Rect2X3, 2), new Vector2Int(2, 3) },
		{ Tuple.Create(Aspects.Rect2X3, 3), new Vector2Int(4, 6) },
		{ Tuple.Create(Aspects.Rect3X4, 0), new Vector2Int(3, 4) },
		{ Tuple.Create(Aspects.Rect3X4, 1), new Vector2Int(3, 4) },
		{ Tuple.Create(Aspects.Rect3X4, 2), new Vector2Int(3, 4) },
		{ Tuple.Create(Aspects.Rect3X4, 3), new Vector2Int(3, 4) }
	};
	/// <summary>
	/// Maps an aspect and a requested column count from 2 to 6 to a grid whose proportions suit
	/// that aspect. For example, (Rect2X3, 4) gives 4x6. Keys outside 2 to 6 are absent, and
	/// callers then keep their own values.
	/// </summary>
	private readonly Dictionary<Tuple<Aspects, int>, Vector2Int> aspectGeom = new Dictionary<Tuple<Aspects, int>, Vector2Int>
	{
		{ Tuple.Create(Aspects.Quad,    2), new Vector2Int(2, 2) },
		{ Tuple.Create(Aspects.Quad,    3), new Vector2Int(3, 3) },
		{ Tuple.Create(Aspects.Quad,    4), new Vector2Int(4, 4) },
		{ Tuple.Create(Aspects.Quad,    5), new Vector2Int(5, 5) },
		{ Tuple.Create(Aspects.Quad,    6), new Vector2Int(6, 6) },
		{ Tuple.Create(Aspects.Rect2X3, 2), new Vector2Int(2, 3) },
		{ Tuple.Create(Aspects.Rect2X3, 3), new Vector2Int(2, 3) },
		{ Tuple.Create(Aspects.Rect2X3, 4), new Vector2Int(4, 6) },
		{ Tuple.Create(Aspects.Rect2X3, 5), new Vector2Int(4, 6) },
		{ Tuple.Create(Aspects.Rect2X3, 6), new Vector2Int(6, 9) },
		{ Tuple.Create(Aspects.Rect3X4, 2), new Vector2Int(3, 4) },
		{ Tuple.Create(Aspects.Rect3X4, 3), new Vector2Int(3, 4) },
		{ Tuple.Create(Aspects.Rect3X4, 4), new Vector2Int(3, 4) },
		{ Tuple.Create(Aspects.Rect3X4, 5), new Vector2Int(6, 8) },
		{ Tuple.Create(Aspects.Rect3X4, 6), new Vector2Int(6, 8) },
	};
	// param
	private Coroutine putToScrollerCo;
	/// <summary>
	/// IsScrolling from the previous frame, so `scrolling` stays true for one extra frame after the
	/// scroller stops.
	/// </summary>
	private bool prevScrolling;

	private Transform dragObjTrfm;
	private float itemZPos;
	private Vector2 deltaPos;
	private bool scrolling;

	/// <summary>
	/// A drop within this many seconds of the grab, and close to the start point, counts as a tap
	/// that rotates the piece.
	/// </summary>
	private readonly float doubleTapTimeLimit = PERCENT_WIDTH_TO_MOVE_IN;
	/// <summary>
	/// Maximum distance between grab and drop for the drop to count as a tap, for rotation or for
	/// the bob feedback in the strip.
	/// </summary>
	private readonly float touchRotateThreshold = CyvibexController.padding;
	private Vector3 dragStartPos;
	private float dragStartTime;
	/// <summary>
	/// Sum of per-frame movement during a drag. It separates a real drag from a tap that ends where
	/// it began.
	/// </summary>
	private float dragPathLen;

	/// <summary>
	/// Entry point. It reads the task and hands the area data to SetAreas.
	/// </summary>
	private void Start()
	{
		task = (Models.Tasks.TaskUnjumble)InitCurrentTask();
		// Anything other than a TaskUnjumble task leaves the component inert.
		if (task == null) { return; }

		LoadTaskAreas(SetAreas);
	}

	/// <summary>
	/// The "work" area becomes the game board and decides the piece mode. The "work2" area becomes
	/// the scroll strip and gets an empty container for the pieces.
	/// </summary>
	private void SetAreas(Models.Tasks.Task.Area[] areasData, BoxCollider bkgCollider)
	{
		for (int i = 0; i < areasData.Length; i++)
		{
			if (areasData[i].name == "work")
			{
				oWorkArea.name = "GameBoard";
				gameboardSize = oWorkArea.GetComponent<BoxCollider>().size;
				// Moves the board 5 units toward negative z, ahead of the rest of the task layout.
				oWorkArea.transform.localPosition += new Vector3(0f, 0f, -5f);
				// A font colour left at its default (all zero) falls back to white for the text
				// drawn on the image.
				textColor = areasData[i].fontColor == default(Color) ? Color.white : areasData[i].fontColor;
				if (areasData[i].areaImage != null) { jigsawImage = areasData[i].areaImage; }

				// Both singular and plural spellings are accepted. Any other value, including
				// none, gives tiles.
				switch (task.mode)
				{
					case "sticker":
					case "stickers":
						mode = JigsawMode.STICKER;
						break;
					case "tile":
					case "tiles":
						mode = JigsawMode.TILE;
						break;
					default:
						mode = JigsawMode.TILE;
						break;
				}
			}
			else if(areasData[i].name == "work2")
			{
				oWorkArea2.name = "ScrollArea";
				// Pieces are parented here first. The ScrollingHelper is added to this object only
				// after they are laid out in CreateJigsawIE.
				scrollerObj = new GameObject("ScrollerObj");
				scrollerObj.transform.SetParent(oWorkArea2.transform);
				scrollerObj.transform.localPosition = Vector3.zero;
			}
		}

		// A task image replaces the area image, fitted inside the board with its aspect kept. For
		// example, a 800x600 board and a 400x400 texture give ratio min(2, 1.5) = 1.5, so the
		// image is 600x600.
		if (task.imagePath != string.Empty)
		{
			// Loading is asynchronous, so geometry setup waits for the callback. Without an image
			// path it runs at once on the area image.
			Storage.GetTexture(task.imagePath, texture =>
				{
					Vector2 imageSize = new Vector2(texture.width, texture.height);
					float ratio = Mathf.Min(gameboardSize.x / imageSize.x, gameboardSize.y / imageSize.y);
					Vector2 gbImageSize = imageSize * ratio;
					jigsawImage = SunSprite.CreateSpriteFromTexture("JigsawImage", oWorkArea.transform, gbImageSize, texture);
					SetupJigsawGeometryAndSetTask();
				});
		}
		else
		{
			SetupJigsawGeometryAndSetTask();
		}
	}

	private void SetupJigsawGeometryAndSetTask()
	{
		// With no image at all, the task is never set and no pieces are built.
		if (jigsawImage == null)
		{
			Debug.LogWarning("UNJUMBLE JIGSAW: image is null");
			return;
		}

		// Classifies the height/width ratio into one of three grid families. For example, a
		// 600x900 image (ratio 1.5) gives Rect2X3, a square gives Quad, and 900x600 (ratio 0.67)
		// also gives Rect2X3, to be transposed below.
		var imageAspectRatio = jigsawImage.Size.y / jigsawImage.Size.x;
		var aspect = imageAspectRatio >= 1.44f ? Aspects.Rect2X3 : // 2x3 <= portrait
					(imageAspectRatio >= 1.24f ? Aspects.Rect3X4 : // 3x4 <= portrait
						(imageAspectRatio > 0.89f ? Aspects.Quad :  // 1x1 <= square
						(imageAspectRatio > 0.71f ? Aspects.Rect3X4 :  // landscape <= 3x4
														Aspects.Rect2X3)));  // landscape < 2x3
		// Starts from the geometry the task asks for. The lookups below may replace it.
		colNum = task.geometry.x; rowNum = task.geometry.y;
		// по уровню сложности
		Vector2Int levelGeom;
		// Forced difficulty: the level grid caps the column count, and that capped count is
		// snapped through aspectGeom. For example, Quad at level 2 gives 4x4. A request of 3
		// columns then gives min(3, 4) = 3, so the grid is 3x3. A missing key falls back to the
		// level grid.
		if (task.forceLevelDifficulty &&
			this.levelGeom.TryGetValue(Tuple.Create(aspect, Settings.LevelOfDifficulty), out levelGeom))
		{
			Vector2Int aspectGeom;
			if (this.aspectGeom.TryGetValue(Tuple.Create(aspect, Mathf.Min(colNum, levelGeom.x)), out aspectGeom))
			{
				colNum = aspectGeom.x; rowNum = aspectGeom.y;
			}
			else
			{
				colNum = levelGeom.x; rowNum = levelGeom.y;
			}
		}
		else
		{
			Vector2Int aspectGeom;
			// Without forced difficulty, the requested column count is snapped through aspectGeom.
			// A missing key keeps the task geometry unchanged.
			if (this.aspectGeom.TryGetValue(Tuple.Create(aspect, colNum), out aspectGeom))
			{
				colNum = aspectGeom.x; rowNum = aspectGeom.y;
			}
		}
		// Landscape images swap columns and rows so the longer grid side follows the longer image
		// side. For example, 900x600 with 4 requested columns gives Rect2X3 4x6, which becomes 6
		// columns by 4 rows.
		if (imageAspectRatio < 0.95f) { (colNum, rowNum) = (rowNum, colNum); }

		// Subscribes before SetTask, so the pieces are built once the base class has set the task.
		SubscribeOnTaskSet(() => { CreateJigsaw(); });
		SetTask();
	}

	private void CreateJigsaw()
	{
		if (jigsawImage == null && scroller == null) { return; }

		StartCoroutine(CreateJigsawIE());
	}

	/// <summary>
	/// Projects the four corners of the bounds' XY face at its centre depth to screen space and
	/// returns their enclosing rectangle, so it stays correct under perspective.
	/// </summary>
	private Rect BoundsToScreenRect(Bounds bounds)
	{
		Vector3 center = bounds.center, extents = bounds.extents;
		Vector3[] vertices = new Vector3[4];
		vertices[0] = center + new Vector3(-extents.x, extents.y, 0);
		vertices[1] = center + new Vector3(extents.x, extents.y, 0);
		vertices[2] = center + new Vector3(extents.x, -extents.y, 0);
		vertices[3] = center + new Vector3(-extents.x, -extents.y, 0);

		for (var i = 0; i < vertices.Length; i++)
		{
			vertices[i] = CyvibexController.mainCamera.WorldToScreenPoint(vertices[i]);
		}
		Vector3 min = vertices[0], max = vertices[0];
		for (var i = 1; i < vertices.Length; i++)
		{
			min = Vector3.Min(min, vertices[i]);
			max = Vector3.Max(max, vertices[i]);
		}

		return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
	}

	/// <summary>
	/// Builds the puzzle. It renders the text onto the image, captures that frame as the piece
	/// texture, creates pieces with edge triggers, restores saved state, and fills the scroll
	/// strip.
	/// </summary>
	private IEnumerator CreateJigsawIE()
	{
		// The text is drawn over the image so that the screenshot below bakes it into the piece
		// texture.
		var textObj = UTextCreate.CreateUiTextGO(jigsawImage.gameObject, "Text");
		textObj.TextContainerSize = new Vector2(jigsawImage.Size.x - 4 * (CyvibexController.padding), jigsawImage.Size.y);
		textObj.FontSize(80, 35); textObj.alignment = TextAnchor.MiddleCenter; textObj.color = textColor; textObj.text = task.text;
		jigsawImage.transform.localPosition = new Vector3(0f, 0f, 4f);

		// The screen rect is taken before the image is moved forward, and the capture reuses it
		// after the move.
		Rect screenPosRect = BoundsToScreenRect(jigsawImage.SprRenderer.bounds);

		// A finished task skips building, so the image with its text simply stays visible.
		if (currStatus != TaskResult.Status.Done)
		{
			// Pulls the image 900 units toward the camera so nothing covers it. Waiting for the
			// end of the frame lets the screenshot see the rendered result. Afterwards the text is
			// removed and the image returns to its place.
			jigsawImage.transform.position += new Vector3(0f, 0f, -900f);
			yield return new WaitForEndOfFrame();

			jigsawTexture = TextureUtils.GetScreenshot(screenPosRect);

			Destroy(jigsawImage.GetComponentInChildren<ISunText>().gameObj);
			jigsawImage.transform.position += new Vector3(0f, 0f, 900f);

			// Each cell is the image size divided by the grid, shrunk by 5% to match the 5% shrink
			// of the helper image below, so home positions line up with it.
			Vector2 tileSize = new Vector2(jigsawImage.Size.x / colNum, jigsawImage.Size.y / rowNum);
			tileSize *= 0.95f;

			// The helper image becomes a faint, nearly grayscale copy of the captured texture that
			// hints where pieces go.
			Renderer imageRenderer = jigsawImage.GetComponent<Renderer>();
			if (imageRenderer != null)
			{
				var imageMaterial = imageRenderer.material;
				imageMaterial.mainTexture = jigsawTexture;
				imageMaterial.shader = Shader.Find("Sprites/GrayScale");
				imageMaterial.SetFloat("_EffectAmount", 0.95f);
				imageMaterial.color = new Color(1, 1, 1, 0.25f);
			}
			jigsawImage.transform.localScale *= 0.95f;

			// Snapping needs the helper image to be shown. Rotation is never enabled at difficulty
			// level 0.
			showHelperImage = Settings.HasFlag("jigsaw_helper_image");
			snapToImage = Settings.HasFlag("jigsaw_snap") && showHelperImage;

			enableRotation = Settings.HasFlag("jigsaw_tile_rotation") && Settings.LevelOfDifficulty > 0;

			jigsawImage.gameObject.SetActive(showHelperImage);
			// Picks edge shapes in row-major order so touching edges are complementary. For a 2x2
			// grid the first tile is random, say {t0,r1,b-1,l0}. Tile 1 gets {0,0,1,-1}, tile 2
			// gets {1,-1,0,0}, and tile 3 gets {-1,0,0,1}. In each pair of touching edges one is 1
			// and the other is -1, and outer edges are 0.
			TileGeom[] tileGeom = new TileGeom[colNum * rowNum];
			var i = 0;
			for (int k = 0; k < colNum * rowNum; k++)
			{
				int j = k / colNum;
				int col = k % colNum;
				tileGeom[i] = new TileGeom();

				if (col == 0 && j == 0)
				{
					tileGeom[i] = UnityEngine.Random.value > 0.5f ? new TileGeom { t = 0, r = 1, b = -1, l = 0 } : new TileGeom { t = 0, r = -1, b = 1, l = 0 };
				}
				else
				{
					// A tile's top is the opposite of its upper neighbour's bottom, and its left
					// is the opposite of its left neighbour's right. In the first column, left
					// temporarily copies the upper bottom, which sets this row's pattern before
					// left is zeroed.
					if (j > 0) { tileGeom[i].t = (tileGeom[i - colNum].b == 1) ? -1 : 1; }
					if (col > 0) { tileGeom[i].l = (tileGeom[i - 1].r == 1) ? -1 : 1; }
					else { tileGeom[i].l = tileGeom[i - colNum].b; }
					tileGeom[i].r = tileGeom[i].l;
					tileGeom[i].b = (tileGeom[i].l == 1) ? -1 : 1;
					if (j == rowNum - 1) { tileGeom[i].b = 0; }
					if (col == colNum - 1) { tileGeom[i].r = 0; }
					if (col == 0) { tileGeom[i].l = 0; }
				}

				++i;
			}

			// Home positions use the same 95% scale as the helper image. startPos is the centre of
			// the top-left cell, 4 units nearer in z.
			Vector2 geometry = jigsawImage.Size * 0.95f;
			Vector3 startPos = jigsawImage.transform.position + new Vector3(-geometry.x / 2f + tileSize.x / 2f, geometry.y / 2f - tileSize.y / 2f, -4f);

			i = 0;
			for (int j = 0; j < rowNum; j++)
			{
				for (int col = 0; col < colNum; col++)
				{
					// Prefab name lists the sides top, right, bottom and left, with A for 1, B for
					// -1 and 0 for flat. For example, {0,1,-1,0} gives "Tile0AB0". Sticker mode
					// ignores it.
					string texName = "Tile" + (tileGeom[i].t == 1 ? "A" : (tileGeom[i].t == -1 ? "B" : "0")) + (tileGeom[i].r == 1 ? "A" : (tileGeom[i].r == -1 ? "B" : "0")) + (tileGeom[i].b == 1 ? "A" : (tileGeom[i].b == -1 ? "B" : "0")) + (tileGeom[i].l == 1 ? "A" : (tileGeom[i].l == -1 ? "B" : "0"));

					++i;
					JigsawItem jigItem = mode == JigsawMode.STICKER ? CreateSticker(col, j, tileSize) : CreateTile(col, j, tileSize, texName);

					// Four edge triggers in the order top, right, bottom, left. CheckConnection
					// relies on these indices. A Rigidbody2D with zero gravity lets the 2D
					// triggers report overlaps without falling.
					GameObject[] borders = new GameObject[4];
					for (var b = 0; b < borders.Length; b++)
					{
						borders[b] = new GameObject("jigsawBorder");
						borders[b].transform.SetParent(jigItem.image.transform);
						borders[b].transform.localPosition = Vector3Int.zero;
						borders[b].AddComponent<Rigidbody2D>().gravityScale = 0f;
						borders[b].AddComponent<BoxCollider2D>().isTrigger = true;
						var border = borders[b].AddComponent<JigsawIntersection>();
						border.selfId = jigItem.id;
						jigItem.borders[b] = border;
					}
					BoxCollider2D borderCollider = borders[0].GetComponent<BoxCollider2D>();
					// Each trigger is half a cell long and sits just outside its edge, centred
					// (size + width/2)/2 from the piece centre. A side without a neighbour (target
					// -1) loses its trigger.
					if (jigItem.ConnectTarget.top == -1) { Destroy(borders[0]); }
					else
					{
						borderCollider.size = new Vector2(tileSize.x / 2f, ItemBorderWidth * 2f);
						borderCollider.offset = new Vector2(0, (tileSize.y + ItemBorderWidth / 2f) / 2f);
						borders[0].GetComponent<JigsawIntersection>().targetId = jigItem.ConnectTarget.top;
					}

					borderCollider = borders[1].GetComponent<BoxCollider2D>();
					if (jigItem.ConnectTarget.right == -1) { Destroy(borders[1]); }
					else
					{
						borderCollider.size = new Vector2(ItemBorderWidth * 2f, tileSize.y / 2f);
						borderCollider.offset = new Vector2((tileSize.x + ItemBorderWidth / 2f) / 2f, 0);
						borders[1].GetComponent<JigsawIntersection>().targetId = jigItem.ConnectTarget.right;
					}

					borderCollider = borders[2].GetComponent<BoxCollider2D>();
					if (jigItem.ConnectTarget.bottom == -1) { Destroy(borders[2]); }
					else
					{
						borderCollider.size = new Vector2(tileSize.x / 2f, ItemBorderWidth * 2f);
						borderCollider.offset = new Vector2(0, -(tileSize.y + ItemBorderWidth / 2f) / 2f);
						borders[2].GetComponent<JigsawIntersection>().targetId = jigItem.ConnectTarget.bottom;
					}

					borderCollider = borders[3].GetComponent<BoxCollider2D>();
					if (jigItem.ConnectTarget.left == -1) { Destroy(borders[3]); }
					else
					{
						borderCollider.size = new Vector2(ItemBorderWidth * 2f, tileSize.y / 2f);
						borderCollider.offset = new Vector2(-(tileSize.x + ItemBorderWidth / 2f) / 2f, 0);
						borders[3].GetComponent<JigsawIntersection>().targetId = jigItem.ConnectTarget.left;
					}

					if (enableRotation)
					{
						// Range(0, 3) on integers gives 0, 1 or 2, so the start angle is 0, 90 or
						// 180 degrees.
						jigItem.transform.eulerAngles = new Vector3(0f, 0f, UnityEngine.Random.Range(0, 3) * 90);
					}

					// The piece id is used as a row-major index into the grid to find its home
					// cell.
					jigItem.homePos = startPos + new Vector3(tileSize.x * (jigItem.id % colNum), -tileSize.y * (jigItem.id / colNum), 0);
					jigsawItems.Add(jigItem);
				}
			}
			// Saved pieces are moved onto the board before the strip is laid out, so only pieces
			// still under the strip container are shuffled into it.
			LoadResult();
			// For example, a cell 200 units high gives scale 0.5 in the strip.
			scrollerItemScale = _scrollerItemSize.y / tileSize.y;

			// scrolling area configure!
			float startPosX = -CyvibexController.ScreenWidth / 2f + _scrollerItemSize.x * 1.4f / 2f + CyvibexController.padding;
			// Remaining pieces are shuffled and laid out left to right from the left screen edge,
			// one step apart.
			var thisTileSet = jigsawItems.FindAll(a => a.transform.parent.name == scrollerObj.name).ToArray();
			TaskUtils.ShuffleArray(thisTileSet);
			foreach(var jigsaw in thisTileSet)
			{
				var tr = jigsaw.transform;
				tr.localPosition = new Vector3(startPosX, 0f, 1f);
				tr.localScale = Vector3.one * scrollerItemScale;
				startPosX += _scrollItemStep;
			}

			// The strip's box collider only supplies the scroller's view size, and it is then
			// removed.
			Vector2 scrollAreaSize = oWorkArea2.GetComponent<BoxCollider>().size;
			Destroy(oWorkArea2.GetComponent<BoxCollider>());
			scroller = scrollerObj.AddComponent<ScrollingHelper>();
			scroller.SetScrollController(CyvibexController.DirectionMode.Horizontal,
							viewSize: scrollAreaSize,
							isSetMasks: false);
				
			scroller.DoCheckIsScrollArea = false;
			scrollerInit = true;
			
			// The divider line runs along the top edge of the strip. Drops above it land on the
			// board and drops below it return to the strip. The slider dot shows only when the
			// content is wider than the screen.
			line = SunSprite.CreateSpriteFromCollection("line", oWorkArea2.transform,
							new Vector2(CyvibexController.ScreenWidth * 0.9f, 2f), "ButtonIconCollection", "square16x16");
			line.Color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.BrownTransp];
			line.transform.localPosition = new Vector3(0f, scrollAreaSize.y / 2f, 0f);
			slider = SunSprite.CreateSpriteFromCollection("Slider", line.transform,
							new Vector2(10f, 10f), "ButtonIconCollection", "circleR40", false, false, 1f, 0.125f);
			slider.Color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.WarmBrown];
			if (slider.SprRenderer != null)
			{
				slider.SprRenderer.enabled = scroller.ContentSize.x > CyvibexController.ScreenWidth;
			}
			slider.transform.localPosition = new Vector3(-line.Size.x / 2f + slider.Size.x / 2f, 0f, -0.1f);

			// For a restored result, one frame plus end-of-frame pass so restored positions and
			// triggers settle before each board piece is reconnected. Rotations are cleared when
			// rotation is off.
			if (result != null)
			{
				yield return null;      // skip if one frame for initialize corrent positions of puzzle parts
				yield return new WaitForEndOfFrame();

				foreach (var item in jigsawItems.FindAll(a => a.transform.parent.name == oWorkArea.name))
				{
					CheckConnection(item);
				}
				if(!enableRotation) { SetItemRotated(false); }
			}
		}

		yield return null;
	}

	/// <summary>
	/// Flat piece showing its cell of the captured texture through UV scale and offset. For 4
	/// columns and 3 rows, cell (1,0) gets scale (0.25, 0.333) and offset (0.25, 0.667). V counts
	/// from the bottom, so row 0 is the top strip.
	/// </summary>
	private JigsawItem CreateSticker(int i, int j, Vector2 itemSize)
	{
		SunSprite itemSprite = SunSprite.CreateSpriteFromTexture("jigSprite_" + (j * colNum + i).ToString(), scrollerObj.transform, itemSize, jigsawTexture, true);

		JigsawItem item = JigsawItem.Init(itemSprite.transform, new Vector2Int(colNum, rowNum), i, j);
		MeshRenderer renderer = itemSprite.SprRenderer;
		Material texMaterial = renderer.material;

		float xTileScale = 1f / colNum, yTileScale = 1f / rowNum;
		texMaterial.SetTextureScale("_MainTex", new Vector2(xTileScale, yTileScale));
		texMaterial.SetTextureOffset("_MainTex", new Vector2(xTileScale * i, 1f - yTileScale * (j + 1)));
		renderer.material = texMaterial;

		// A black backing 6 units larger and slightly behind gives the sticker a visible frame.
		SunSprite back = SunSprite.CreateSpriteFromCollection("back", itemSprite.transform, new Vector2(itemSize.x + 6, itemSize.y + 6), "ButtonIconCollection", "square16x16");
		back.Color = Color.black;
		back.transform.localPosition = new Vector3(0f, 0f, 0.05f);

		item.image = itemSprite;

		return item;
	}

	/// <summary>
	/// 3D piece loaded by its edge name. Its SunSprite size is rescaled so the central 200-unit
	/// cell maps to tileSize and tabs keep their proportion. For example, a 260x200 prefab with a
	/// 100x100 cell becomes 130x100. The collider covers only the cell.
	/// </summary>
	private JigsawItem CreateTile(int i, int j, Vector2 tileSize, string tileAssetName)
	{
		GameObject tilePrefab = Instantiate(Resources.Load("Prefabs/Fbx/" + tileAssetName) as GameObject);
		JigsawItem item = JigsawItem.Init(tilePrefab.transform, new Vector2Int(colNum, rowNum), i, j);

		var smartItem = item.GetComponent<SunSprite>();
		var smartItemSize = smartItem.Size;

		//treat texture size as 200x200x200 cube (width x height x depth)
		var newItemSize = new Vector2(smartItemSize.x / 200f, smartItemSize.y / 200f);
		var newTexSize = new Vector2(tileSize.x * newItemSize.x, tileSize.y * newItemSize.y);
		smartItem.Size = newTexSize;

		var itemCollider = item.GetComponent<BoxCollider>();
		itemCollider.size = new Vector3(tileSize.x, tileSize.y, 0.5f);
		itemCollider.center = Vector3.zero;

		MeshRenderer renderer = smartItem.SprRenderer;
		var newMat = new Material(Shader.Find("UI/Default"));
		newMat.mainTexture = jigsawTexture;
		
		float xTileScale = 1f / colNum, yTileScale = 1f / rowNum;
		newMat.SetTextureScale("_MainTex", new Vector2(xTileScale, yTileScale));
		newMat.SetTextureOffset("_MainTex", new Vector2(xTileScale * i, 1f - yTileScale * (j + 1)));
		renderer.material = newMat;

		item.image = smartItem;
		item.name = "jigSprite_" + item.id;
		item.transform.SetParent(scrollerObj.transform);

		return item;
	}

	/// <summary>
	/// Takes a piece out of the strip. Items to its right slide one step left, the content width
	/// shrinks by one step, and the piece returns to full scale on the board.
	/// </summary>
	private void GetFromScroller(Transform item)
	{
		foreach (var scrolledItem in scroller.ContentObject.GetComponentsInChildren<JigsawItem>())
		{
			Vector3 localPos = scrolledItem.transform.localPosition;
			if (localPos.x > item.transform.localPosition.x)
			{
				scrolledItem.transform.DOLocalMoveX(localPos.x - _scrollItemStep, 0.05f);
			}
		}
		item.SetParent(oWorkArea.transform);
		item.transform.localScale = Vector3.one;

		scroller.UpdateContentSize(scroller.ContentSize - new Vector2(_scrollItemStep, 0f));
		if (slider.SprRenderer != null)
		{
			slider.SprRenderer.enabled = scroller.ContentSize.x > CyvibexController.ScreenWidth;
		}
		CyvibexController.soundControl.PlayRandomAudio(CyvibexController.soundControl.swipes, "swipe_");
	}

	/// <summary>
	/// Groups, with bounds more than 1.5 times a single piece, are never put back in the strip.
	/// They are pushed up until their bottom is padding/2 above the divider line.
	/// </summary>
	private void PutToScroller(Transform item)
	{
		JigsawItem jigItem = item.GetComponent<JigsawItem>();

		Bounds bounds = jigItem.Bounds;
		if (bounds.size.x > jigItem.Size.x * 1.5f || bounds.size.y > jigItem.Size.y * 1.5f)
		{
			Vector3 pos = item.transform.position;
			float posYOffset = line.transform.position.y - bounds.min.y;
			pos.y += posYOffset + CyvibexController.padding / 2f;
			jigItem.SetPositionById(pos);
			return;
		}

		// Only one insertion runs at a time. A pending one is stopped before the next starts.
		if (putToScrollerCo != null)
		{
			StopCoroutine(putToScrollerCo);
			putToScrollerCo = null;
		}

		putToScrollerCo = StartCoroutine(PutToScrollerIE(item));
	}

	/// <summary>
	/// Inserts a piece into the strip by x position. Strip items are sorted by world x, and the
	/// first one at or right of the piece gives the slot. It and all items after it shift right one
	/// step. With no such item, the piece goes one step after the last.
	/// </summary>
	private IEnumerator PutToScrollerIE(Transform item)
	{
		if (item.parent.name != scroller.ContentTrfName)
		{
			var scrollItems = scroller.ContentObject.GetComponentsInChildren<JigsawItem>();

			// put to scroller
			item.SetParent(scroller.ContentObject.transform);
			Vector3 putPosition = scroller.ContentObject.transform.localPosition;
			putPosition = new Vector3(putPosition.x, putPosition.y, putPosition.z + 1f);

			if (scrollItems != null && scrollItems.Length > 0)
			{
				// Waits frame by frame while the strip scrolls, so the positions read next are
				// stable.
				while (scrolling) { yield return -1; }

				Array.Sort(scrollItems, (a, b) =>
				{
					Vector3 pa = a.transform.position, pb = b.transform.position;
					return pa.x.CompareTo(pb.x);
				});
				putPosition = scrollItems[scrollItems.Length - 1].transform.localPosition + new Vector3(_scrollItemStep, 0f, 0f);
				bool isFound = false;
				foreach (var scrollItem in scrollItems)
				{
					Vector3 itemPos = scrollItem.transform.localPosition;
					if (itemPos.x >= item.transform.localPosition.x)
					{
						if (!isFound)
						{
							putPosition = itemPos;
							isFound = true;
						}
						scrollItem.transform.DOLocalMoveX(itemPos.x + _scrollItemStep, 0.05f);
					}
				}
				if (isFound)
				{
					CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.dragSound);
				}
			}

			// Strip items all sit at y 0 and at strip scale, and the content grows by one step.
			putPosition.y = 0f;
			item.localPosition = putPosition;
			item.localScale = Vector3.one * scrollerItemScale;

			scroller.UpdateContentSize(scroller.ContentSize + new Vector2(_scrollItemStep, 0f));
			if (slider.SprRenderer != null)
			{
				slider.SprRenderer.enabled = scroller.ContentSize.x > CyvibexController.ScreenWidth;
			}
		}

		// A tap that barely moved makes the piece bob: it comes 100 units forward, moves 6 yoyo
		// loops (3 up-and-down cycles), and then its z is restored.
		if (Vector2.Distance(dragStartPos, item.position) < touchRotateThreshold && dragPathLen < CyvibexController.padding)
		{
			item.transform.localPosition += new Vector3(0f, 0f, -100f);
			item.transform.DOLocalMoveY(100f, 0.25f).SetEase(Ease.InOutSine).SetLoops(6, LoopType.Yoyo).OnComplete(() => { item.transform.localPosition += new Vector3(0f, 0f, 100f); });

		}

		yield return null;
	}

	/// <summary>
	/// Each frame this advances the scroller and its slider, starts a drag on press, drops on
	/// release, and moves the dragged piece.
	/// </summary>
	private void Update()
	{
		if (!InitBaseTaskUpdate(false, true)) { return; }

		if (scroller != null && scrollerInit)
		{
			isCanAnimHelper = true;

			bool isScrolling = scroller.IsScrolling;
			// The extra frame from prevScrolling and sliding keeps PutToScrollerIE waiting until
			// the strip is fully still.
			scrolling = isScrolling || prevScrolling || scroller.isSliding;
			prevScrolling = isScrolling;

			if (scrolling)
			{
				// Maps scroll position to a slider offset clamped to the ends of the line.
				float sliderPos = scroller.Position.x / (scroller.ContentSize.x - CyvibexController.ScreenWidth / 4f);
				slider.transform.localPosition = new Vector3(Mathf.Clamp(-line.Size.x / 2f - line.Size.x * sliderPos, -line.Size.x / 2f, line.Size.x / 2f), 0f, -0.1f);
			}

			scroller.UpdateScrolling();
		}

		if (InputS.GetMouseButtonDown(0))
		{
			// Hits are sorted by ascending z, and the first collider whose name contains
			// "jigSprite" is grabbed. Edge triggers named "jigsawBorder" never match.
			RaycastHit[] hls = Physics.RaycastAll(CyvibexController.mainCamera.ScreenPointToRay(posMouse), CyvibexController.RayDistance);

			Array.Sort(hls, (a, b) =>
			{
				Vector3 pa = a.transform.position;
				Vector3 pb = b.transform.position;
				return pa.z.CompareTo(pb.z);
			});
			foreach (var hl in hls)
			{
				if (hl.collider != null && hl.collider.name.Contains("jigSprite"))
				{
					dragObjTrfm = hl.collider.transform;
					// если кусочек на месте, то он неподвижен
					if (snapToImage &&
						Mathf.Abs(dragObjTrfm.position.x - dragObjTrfm.GetComponent<JigsawItem>().homePos.x) < 0.1f &&
						Mathf.Abs(dragObjTrfm.position.y - dragObjTrfm.GetComponent<JigsawItem>().homePos.y) < 0.1f)
					{
						dragObjTrfm = null;
						break;
					}

					// Running tweens are completed instantly so the piece starts the drag from its
					// final position.
					if (DOTween.IsTweening(dragObjTrfm))
					{
						DOTween.Kill(dragObjTrfm, true);
					}

					if (dragObjTrfm.parent.name == scroller.ContentTrfName)
					{
						GetFromScroller(dragObjTrfm);
					}
					else
					{
						CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.buttonClickUp);
					}

					dragObjTrfm.GetComponent<JigsawItem>().SetParent(oWorkArea.transform);
					dragPathLen = 0f;
					dragStartTime = Time.time;
					dragStartPos = dragObjTrfm.position;
					itemZPos = dragStartPos.z;

					// Offset from the pointer to the piece, kept through the drag so the piece
					// doesn't jump to the pointer.
					deltaPos = dragStartPos - posDrag;
					break;
				}
			}
		}
		else if (InputS.GetMouseButtonUp(0) && dragObjTrfm != null)
		{
			OnDropDragObj();
			dragObjTrfm = null;
		}

		if (dragObjTrfm != null)
		{
			// The dragged piece is lifted 60 units in z above its grab depth so it draws over
			// other pieces.
			dragPathLen += Vector2.Distance(dragObjTrfm.position, (Vector2)posDrag + deltaPos);
			dragObjTrfm.position = new Vector3(posDrag.x, posDrag.y, itemZPos - 60f) + (Vector3)deltaPos;
		}
	}

	/// <summary>
	/// Handles a release. Above the line, or for a group, it snaps or clamps the piece and then
	/// tries connections. Otherwise the piece goes back into the strip. A quick tap also rotates
	/// the piece.
	/// </summary>
	private void OnDropDragObj()
	{
		float timeDelta = Time.time - dragStartTime;
		JigsawItem jigsaw = dragObjTrfm.GetComponent<JigsawItem>();

		posDrag.z = -1f;

		Vector3 dropPos = posDrag + (Vector3)deltaPos;

		// drop check!
		if (dropPos.y > line.transform.position.y || jigsaw.ChildCount > 0)
		{
			// Both offsets stay zero in the snap branch, so connections are always checked there.
			// A clamp below skips the checks for this drop.
			float drawOutScreenOffsetX = 0f, heightPosOffset = 0f;

			// Snapping applies only to unrotated pieces (under 1 degree).
			if (snapToImage && Mathf.Abs(jigsaw.transform.eulerAngles.z) < 1f)
			{
				Vector3 imageOffset = jigsaw.transform.position - jigsaw.homePos;
				if (Mathf.Abs(imageOffset.x) < snapDistance && Mathf.Abs(imageOffset.y) < snapDistance)
				{
					jigsaw.transform.position = jigsaw.homePos;
				}
			}
			else
			{
				Bounds bounds = jigsaw.Bounds;

				// If the piece's bottom is below the line, it is raised. For example, line y 100
				// and bounds min 80 give +20+padding/2.
				heightPosOffset = line.transform.position.y - bounds.min.y;
				dropPos.y += heightPosOffset > 0 ? heightPosOffset + CyvibexController.padding / 2f : 0f;

				// A centre further than half the board width from x 0 is pulled back inside. A top
				// edge above the screen is pulled down.
				drawOutScreenOffsetX = Mathf.Abs(bounds.center.x) - gameboardSize.x / 2f;
				dropPos.x += drawOutScreenOffsetX > 0 ? -Mathf.Sign(bounds.center.x) * drawOutScreenOffsetX : 0f;

				float drawOutUpScreenOffset = bounds.max.y - CyvibexController.ScreenHeight / 2f;
				dropPos.y -= drawOutUpScreenOffset > 0 ? drawOutUpScreenOffset : 0f;

				jigsaw.SetPositionById(dropPos);
			}

			if (heightPosOffset <= 0f && drawOutScreenOffsetX <= 0f)
			{
				// Every piece in the dragged hierarchy is checked, because a whole group moves
				// together.
				JigsawItem[] intersections = jigsaw.GetComponentsInChildren<JigsawItem>();
				for (int i = 0; i < intersections.Length; ++i)
				{
					CheckConnection(intersections[i]);
				}
			}
		}
		else
		{
			// Early return: pieces returned to the strip get no rotation and no drop sound here.
			PutToScroller(dragObjTrfm);
			return;
		}

		// Rotation is 90 degrees about the bounds centre, so a group turns in place.
		if (enableRotation && timeDelta < doubleTapTimeLimit && Vector2.Distance(dragStartPos, dragObjTrfm.position) < touchRotateThreshold)
		{
			dragObjTrfm.transform.RotateAround(dragObjTrfm.GetComponent<JigsawItem>().Bounds.center, Vector3.forward, 90f);
			CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.toggling);
		}
		else
		{
			CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.buttonClickDown);
		}
	}

	/// <summary>
	/// Tries each side whose CanConnect flag is set. moveValue is this piece's offset from that
	/// neighbour; for example, its top neighbour sits above, so the offset is (0, -height). After a
	/// successful attach, both facing triggers are destroyed so the pair is never joined again.
	/// </summary>
	private void CheckConnection(JigsawItem jsi)
	{
		JigsawItem target;
		Vector3 moveValue;

		if (jsi.CanConnect.top)
		{
			target = jigsawItems.Find(i => i.id == jsi.ConnectTarget.top);
			moveValue = new Vector3(0f, -jsi.Size.y);
			if (AttachTiles(jsi, target, moveValue))
			{
				Destroy(jsi.borders[0].gameObject); Destroy(target.borders[2].gameObject);
			}
		}
		if (jsi.CanConnect.bottom)
		{
			target = jigsawItems.Find(i => i.id == jsi.ConnectTarget.bottom);
			moveValue = new Vector3(0f, jsi.Size.y);
			if (AttachTiles(jsi, target, moveValue))
			{
				Destroy(jsi.borders[2].gameObject); Destroy(target.borders[0].gameObject);
			}
		}
		if (jsi.CanConnect.right)
		{
			target = jigsawItems.Find(i => i.id == jsi.ConnectTarget.right);
			moveValue = new Vector3(-jsi.Size.x, 0f);
			if (AttachTiles(jsi, target, moveValue))
			{
				Destroy(jsi.borders[1].gameObject); Destroy(target.borders[3].gameObject);
			}
		}
		if (jsi.CanConnect.left)
		{
			target = jigsawItems.Find(i => i.id == jsi.ConnectTarget.left);
			moveValue = new Vector3(jsi.Size.x, 0f);
			if (AttachTiles(jsi, target, moveValue))
			{
				Destroy(jsi.borders[3].gameObject); Destroy(target.borders[1].gameObject);
			}
		}
	}

	/// <summary>
	/// Joins two pieces only if their angles differ by at most 10 degrees. Sounds play only after
	/// loading, so restoring a saved result stays silent. The offset is rotated by the target's
	/// angle, and the local z is zeroed.
	/// </summary>
	private bool AttachTiles(JigsawItem parent, JigsawItem target, Vector2 moveValue)
	{
		if (target == null) { return false; }

		if (Mathf.Abs(target.transform.eulerAngles.z - parent.transform.eulerAngles.z) > 10f)
		{
			if (_loaded) { CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.failureClip); }
			return false;
		}
		if (_loaded) { CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.smallHit); }

		parent.SetParent(target.transform);
		parent.transform.position = target.transform.position + (Vector3)TaskUtils.RotateVector(moveValue, target.transform.eulerAngles.z);
		target.SetParent(parent.transform);

		Vector3 parentPos = parent.transform.localPosition;
		parentPos.z = 0f; parent.transform.localPosition = parentPos;


		CheckAllCorrect();

		return true;
	}

	/// <summary>
	/// Done when the first piece under the board has every other piece below it (ChildCount + 1
	/// equals the grid size). With no piece, the null comparison is false. On completion the group
	/// is hidden and the full-colour image is shown.
	/// </summary>
	private void CheckAllCorrect()
	{
		bool answerIsCorrect = oWorkArea.GetComponentInChildren<JigsawItem>()?.ChildCount + 1 == rowNum * colNum;

		if (answerIsCorrect)
		{
			JigsawItem root = oWorkArea.GetComponentInChildren<JigsawItem>();
			root.gameObject.SetActive(false);

			jigsawImage.gameObject.SetActive(true);
			jigsawImage.transform.localScale = Vector3.one;

			var imageRenderer = jigsawImage.GetComponent<Renderer>();
			if (imageRenderer != null)
			{
				var imageMaterial = imageRenderer.material;
				imageMaterial.mainTexture = jigsawTexture;
				imageMaterial.shader = Shader.Find("Sprites/GrayScale");
				imageMaterial.SetFloat("_EffectAmount", 0f);
				imageMaterial.color = new Color(1, 1, 1, 1);
			}
		}

		// Reported after every successful attach, with either outcome.
		NotifyOnNewAnswerGiven(answerIsCorrect);
	}

	/// <summary>
	/// Saves each board piece as "id;(x,y);angle", with x and y in rounded hundredths. For example,
	/// position (1.234, -2.5) at 90 degrees for id 7 gives "7;(123,-250);90". Progress uses integer
	/// division: 16 pieces with a root of 7 children give 100*8/16 = 50.
	/// </summary>
	public override void SaveResult()
	{
		// Preview mode, or a call before loading completes, saves nothing.
		if (PreviewMode || !_loaded) { return; }

		if (task == null)
		{
			Debug.LogWarning("no current task init, can't save result!");
			return;
		}

		var resultPart = new Models.Results.TaskUnjumbleResult(task.taskId, task.view);

		List<string> jigsawState = new List<string>();
		var jigsawItems = oWorkArea.GetComponentsInChildren<JigsawItem>();
		foreach (var jigItem in jigsawItems)
		{
			string itemState = jigItem.id.ToString() + ";";
			Vector3 itemPosition = jigItem.transform.position;
			itemPosition.x = Mathf.Round(itemPosition.x * 100);
			itemPosition.y = Mathf.Round(itemPosition.y * 100);
			itemState += $"({itemPosition.x},{itemPosition.y});";
			itemState += ((int)jigItem.transform.eulerAngles.z).ToString();

			jigsawState.Add(itemState);
		}

		if (jigsawItems.Length > 0 && jigsawItems[0] != null)
		{
			resultPart.taskProgressPc = currStatus == TaskResult.Status.Done ? 100 : 100 * (jigsawItems[0].ChildCount + 1) / (rowNum * colNum);
		}

		resultPart.words = jigsawState.ToArray();

		SaveCurrentResult(resultPart);
    }

	/// <summary>
	/// Loads the stored result. A Done status only sets currStatus. Otherwise each saved entry with
	/// a parsable, known id is moved onto the board with its saved position and angle and a local z
	/// of -1.
	/// </summary>
	private void LoadResult()
	{
		result = (Models.Results.TaskUnjumbleResult)Models.Results.LessonResult.GetTaskResult(task);
		if (result != null)
		{
			currStatus = result.status;
			if (currStatus != TaskResult.Status.Done && result.words != null)
			{
				foreach (string item in result.words)
				{
					string[] strItem = item.Split(';');
					int id;
					if (int.TryParse(strItem[0], out id))
					{
						var itemIdx = jigsawItems.FindIndex(a => a.id == id);
						if (itemIdx >= 0)
						{
							var jig = jigsawItems[itemIdx];
							jig.transform.SetParent(oWorkArea.transform);
							jig.transform.position = ParseVector2(strItem[1]);
							jig.transform.eulerAngles = new Vector3(0f, 0f, int.Parse(strItem[2]));
							Vector3 po = jig.transform.localPosition; po.z = -1f; jig.transform.localPosition = po;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Reverses the save format: "(123,-250)" gives (1.23, -2.5). Non-integer parts make int.Parse
	/// throw.
	/// </summary>
	private Vector2 ParseVector2(string s)
	{
		string[] items = s.TrimStart('(').TrimEnd(')').Split(',');
		return new Vector2(int.Parse(items[0]) / 100f, int.Parse(items[1]) / 100f);
	}

	/// <summary>
	/// Pauses the task and shows checkboxes mirroring the current flags. The rotation option is
	/// offered only above difficulty level 0. OK unpauses, and the flag button opens the bug report
	/// dialog over this one.
	/// </summary>
	public void SettingsDialog()
	{
		if (!DialogM.isShown())
		{
			SetPause(true);
			string[] checkBoxItems = null;
			if (Settings.LevelOfDifficulty == 0)
			{
				checkBoxItems = new string[] { "JigsawHelperImage", "JigsawSnap" };
			}
			else
			{
				checkBoxItems = new string[] { "JigsawHelperImage", "JigsawSnap", "JigsawTileRotation" };
			}

			DialogM.CbDialogItem[] dialogItem = new DialogM.CbDialogItem[checkBoxItems.Length];
			for (int i = 0; i < checkBoxItems.Length; i++)
			{
				dialogItem[i].id = checkBoxItems[i];
				dialogItem[i].text = string.IsNullOrEmpty(checkBoxItems[i]) ? "checkbox_" + (i + 1) : Localization.Translate(checkBoxItems[i]);
			}

			if (showHelperImage)
			{
				dialogItem[0].state = true;
			}
			if (snapToImage)
			{
				dialogItem[1].state = true;
			}
			if (dialogItem.Length > 2 && enableRotation)
			{
				dialogItem[2].state = true;
			}

			DialogM.CreateCheckBoxDialog(transform, dialogItem,
												onCheckbox: OnToggleJigsawCheckBox,
												onOkBtn: (name) => { SetPause(false); },
												onFlagBtn: (name) =>
												{
													DialogM.SetDialogZPos(100f);
													BugSelectDialog.CreateObj(task.lesson);
													BugSelectDialog.Instance.transform.position = new Vector3(0, 0, CyvibexController.dialogPosZ);
													BugSelectDialog.Instance.SubscribeOnClose(() =>
													{
														DialogM.ResetDialogZPos();
													});
													BugSelectDialog.Instance.SubscribeOnReportSent(() =>
													{
														DialogM.Destroy();
													});
												}, onCloseBtn: (name) => { DialogM.Destroy(); });
		}
	}

	/// <summary>
	/// Applies a toggle at once and stores it as a setting flag. Turning rotation on or off
	/// re-randomises or clears piece angles.
	/// </summary>
	private void OnToggleJigsawCheckBox(bool isCheck, string flag)
	{
		if (flag == "JigsawHelperImage")
		{
			showHelperImage = isCheck;
			jigsawImage.gameObject.SetActive(showHelperImage);
			Settings.SetFlag("jigsaw_helper_image", showHelperImage); return;
		}
		if (flag == "JigsawSnap")
		{
			snapToImage = isCheck;
			Settings.SetFlag("jigsaw_snap", snapToImage); return;
		}
		if (flag == "JigsawTileRotation")
		{
			enableRotation = isCheck;
			Settings.SetFlag("jigsaw_tile_rotation", enableRotation);
			SetItemRotated(enableRotation);
		}
	}

	/// <summary>
	/// Turning rotation off sets every piece to 0 degrees. Turning it on only randomises lone
	/// master pieces at least padding away from home.
	/// </summary>
	private void SetItemRotated(bool rotate)
	{
		foreach (var item in jigsawItems)
		{
			if (!rotate || (item.IsMaster && item.ChildCount <= 0 && Vector2.Distance(item.transform.position, item.homePos) >= CyvibexController.padding))
			{
				item.transform.eulerAngles = new Vector3(0f, 0f, rotate ? UnityEngine.Random.Range(0, 3) * 90 : 0);
			}
		}
	}

	/// <summary>
	/// Hint: finds the first piece more than 1 unit from home, clears its rotation, and scrolls the
	/// strip to bring it on screen. The hand animation then carries it home. This reuses the shared
	/// deltaPos field.
	/// </summary>
	protected override bool AnimHelper()
	{
		if (!base.AnimHelper()) { return false; }

		Vector3 move1 = Vector3.zero, move2 = move1, pos0 = move1;
		if (scroller != null)
		{
			foreach (var item in jigsawItems)
			{
				deltaPos = item.transform.position - item.homePos;
				if (Mathf.Abs(deltaPos.x) > 1f || Mathf.Abs(deltaPos.y) > 1f)
				{
					item.transform.eulerAngles = Vector3.zero;
					if (Mathf.Abs(item.transform.position.x) > CyvibexController.ScreenWidth / 2f)
					{
						// The strip shifts so the piece's right edge sits padding inside the right
						// screen edge.
						float scrollMove = CyvibexController.ScreenWidth / 2f - item.Size.x / 2f - CyvibexController.padding - item.transform.position.x;

						scroller.Position += new Vector2(scrollMove, 0f);
					}

					move1 = item.transform.position;
					move2 = item.homePos;

					// The hand moves to the piece, presses, carries it home, releases, and calls
					// back "check" to connect it.
					string animKey = "move1(0.5);down(0.1);move2(0.3);up(0.1);call(check);";
					HandHelper.Instance.AnimHelper(move1, move2, pos0, animKey,
														cb: s =>
														{
															if (s == "check")
															{
																CheckConnection(item);
															}
															if (s == "touchmove")
															{
																GetFromScroller(item.transform);
																item.transform.DOMove(move2, PERCENT_WIDTH_TO_MOVE_IN);
															}
														});
					break;
				}
			}
		}

		return true;
	}
}
}
