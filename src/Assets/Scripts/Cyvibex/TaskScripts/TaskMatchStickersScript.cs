/*
 * Runs a drag-and-drop matching task: each sticker is built from an item's second part and must be
 * dropped on the placeholder built from its first part. Depending on the task view, placeholders
 * appear as interlocking puzzle pieces, image slots or text bubbles. Start reads the task and
 * passes area setup to SetAreas, which builds placeholders in the "work" area and, once textures
 * arrive, stickers in the "work2" area; CreateStickers then restores saved matches and calls
 * SetTask. Update moves the held sticker and on release pairs it with a placeholder through
 * SetSticker, and CheckAllCorrect reports the answer once every placeholder is filled. phScripts,
 * stickersObj and stickerBlank are the shared state read by placement, hints, loading and
 * SaveResult.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;
using Cyvibex.Models.Tasks;
using Cyvibex.Models.Results;
using Cyvibex.Common;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using Cyvibex.IO;

namespace Cyvibex.TaskScripts
{
    public class TaskMatchStickersScript : TaskScript
    {
        /// <summary>
        /// Both view flags are overwritten in Start from task.view; when neither is set the task
        /// runs in text view, where placeholders come with bubbles of the first-part text.
        /// </summary>
        private bool isPuzzleView = true;
        private bool isImagesView = true;
        private TaskMatch task;
        /// <summary>
        /// Sticker currently held, or null; Update starts a new drag only while this is null, and
        /// the hint hand may animate only then.
        /// </summary>
        private GameObject dragObj;
        private float paddingHalf;
        private TaskMatchResult result;
        /// <summary>
        /// Unscaled size of one puzzle piece, 300 by 210; the grid fitting derives one common scale
        /// from it for placeholders and stickers.
        /// </summary>
        private Vector2 _puzzleSize = new Vector2(100, 70) * 3;
        /// <summary>
        /// Negative depth offset added in SetSticker, so a placed sticker sits three paddings lower
        /// in z than its placeholder.
        /// </summary>
        private float stickShiftY = -CyvibexController.padding * 3;
        /// <summary>
        /// Stickers in display order; an ItemAnim's itemId indexes this array and stickerBlank, and
        /// a placeholder's itemId points back into it.
        /// </summary>
        private GameObject[] stickersObj;
        /// <summary>
        /// One blank per sticker at the same index, left at the sticker's start position and shown,
        /// with its label outside puzzle view, while the sticker is away.
        /// </summary>
        private GameObject[] stickerBlank;
        private ItemAnim itemScrt;
        /// <summary>
        /// World z of the held sticker, 100 below its z at pick-up, so it draws in front and the
        /// release ray can start right behind it.
        /// </summary>
        private float dragPosZ;
        /// <summary>
        /// Target height used by SetStickerScale; set from the first puzzle placeholder, or from
        /// the last image or text placeholder built.
        /// </summary>
        private float placeholderHeight, placeholderWidth;
        /// <summary>
        /// Placeholders indexed by their id; itemId -1 means empty, and stickerSticked holds the id
        /// and label of the sticker placed there.
        /// </summary>
        private StickerPhScript[] phScripts;
        /// <summary>
        /// Grid cells built inside the work area in image and text view, filled in order by
        /// CreateImagesPlaceholders.
        /// </summary>
        private GameObject[] oAreasGrid;
        private RaycastHit hit;

        private TaskUtils.Anchor itemsAlignment;
        private Color itemTextColor;
        private Color itemTextEffectColor;
        private Vector2 work2Size;

        /// <summary>
        /// Edge pattern per puzzle cell, four characters in West, East, North, South order: '-' for
        /// no neighbour, '1' for a lip sprite, '0' for a mask edge. The stickers replay the
        /// placeholders' pattern, so each piece has the outline of its slot.
        /// </summary>
        private string[] _preloadedPoints;
        /// <summary>
        /// Item count at first, then reset to the full grid cell count, so that CreatePuzzles
        /// accepts _preloadedPoints when the stickers are built.
        /// </summary>
        int _puzzleCount = 0;

        private CustomParticles pEmitter;

        /// <summary>
        /// Values match the loop index in CreatePuzzles and the character position inside each edge
        /// pattern string.
        /// </summary>
        private enum Dir
        {
            West = 0, East = 1, North = 2, South = 3
        }


        /// <summary>
        /// Quits when the task has no match items; otherwise it fetches the saved result for
        /// LoadResult and sets the view flags before area loading, because SetAreas branches on
        /// them.
        /// </summary>
        void Start()
        {
            task = (TaskMatch)InitCurrentTask();
            if (task == null) return;
            if (task.matchItems.Length == 0)
            {
                Debug.LogWarning("Match items for this task not found.");
                Quit();
                return;
            }

            paddingHalf = CyvibexController.padding / 2;
            result = (TaskMatchResult)LessonResult.GetTaskResult(task);
            isPuzzleView = task.view == "puzzle";
            isImagesView = task.view == "images";
            LoadTaskAreas(SetAreas);
        }

        /// <summary>
        /// Create puzzles
        /// </summary>
        /// <param name="puzzleTexture"></param>
        /// <param name="puzzleSize"></param>
        /// <param name="colCount"></param>
        /// <param name="rowCount"></param>
        /// <param name="parentTrf"></param>
        /// <param name="preloadedPoints"></param>
        /// <returns></returns>
        private SunSprite[] CreatePuzzles(Texture2D puzzleTexture, Vector2 puzzleSize, int colCount, int rowCount, ref string[] preloadedPoints, Transform parentTrf = null)
        {
            // Every cell gets the same texture, as the placeholder grid needs; the array overload
            // does the work.
            Texture2D[] texts = new Texture2D[colCount * rowCount];
            for (int i = 0; i < texts.Length; i++)
            {
                texts[i] = puzzleTexture;
            }

            return CreatePuzzles(texts, puzzleSize, colCount, rowCount, ref preloadedPoints, parentTrf);
        }


        /// <summary>
        /// Builds colCount*rowCount pieces in row-major order, idx = r*colCount + c. The first cell
        /// to reach a shared edge picks lip or mask at random and the neighbour takes the opposite,
        /// so adjoining pieces interlock. When preloadedPoints is non-null and its length equals
        /// _puzzleCount, each cell's stored pattern is replayed instead; only a newly generated
        /// pattern is written back through the ref argument.
        /// </summary>
        private SunSprite[] CreatePuzzles(Texture2D[] puzzleTextures, Vector2 puzzleSize, int colCount,
            int rowCount, ref string[] preloadedPoints, Transform parentTrf = null)
        {
            int idx = 0;
            SunSprite[] ret = new SunSprite[colCount * rowCount];
            string[] lipsForAll = new string[colCount * rowCount];
            Dictionary<string, bool> lips = new Dictionary<string, bool>();

            for (int r = 0; r < rowCount; r++)
            {
                for (int c = 0; c < colCount; c++)
                {
                    string qAllDir = null;
                    if (preloadedPoints != null && _puzzleCount == preloadedPoints.Length)
                    {
                        qAllDir = preloadedPoints[idx];
                    }

                    Dbg.Log("-----------------puzzleIdx = " + idx + " ---------------------", Color.green);

                    SunSprite spr = SunSprite.CreateSpriteFromTexture("puzzleTexture", parentTrf, puzzleSize,
                                                                      puzzleTextures[idx], isCollider3d: true);
                    spr.name = "puzzleTexture_" + idx;


                    Vector3 sPos2 = Vector3.zero;
                    // Each piece gets its own depth, two units lower per index, so overlapping
                    // pieces draw in a fixed order.
                    sPos2.z = -2 * idx;
                    spr.transform.localPosition = sPos2;

                    // Lips and mask edges are squares a fifth of the piece width, 60 by 60 for the
                    // 300-wide piece.
                    Vector2 ll = Vector2.one * puzzleSize.x * 0.2f; // lipSize
                    string nm;
                    bool lipIn;


                    if (qAllDir == null)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            Dir d = (Dir)i;
                            int nextIdx = -1;

                            // Neighbour index in the row-major grid, or -1 on the border; in a 3
                            // by 3 grid cell 4 has West 3, East 5, North 1 and South 7.
                            if (d == Dir.West) nextIdx = ((c - 1) >= 0) ? idx - 1 : -1;
                            else if (d == Dir.East) nextIdx = ((c + 1) < colCount) ? idx + 1 : -1;
                            else if (d == Dir.North) nextIdx = ((r - 1) >= 0) ? (r - 1) * colCount + c : -1;
                            else if (d == Dir.South) nextIdx = ((r + 1) < rowCount) ? (r + 1) * colCount + c : -1;

                            // A border side records '-' so the pattern keeps exactly four
                            // characters per cell and positions stay aligned with Dir.
                            if (nextIdx == -1) { lipsForAll[idx] += "-"; continue; }

                            // The key always puts the higher index first, so both sides of an edge
                            // build the same key: cell 1's West edge and cell 0's East edge both
                            // give "1,0".
                            if (d == Dir.West || d == Dir.North) nm = idx + "," + nextIdx;
                            else nm = nextIdx + "," + idx;

                            // The random pick splits roughly evenly between lip and mask; the
                            // second visit of the same key stores nothing and takes the inverse.
                            if (!lips.ContainsKey(nm))
                            {
                                lipIn = (Random.Range(0, 1000) > 500 ? 0 : 1) == 1 ? true : false;
                                lips.Add(nm, lipIn);
                            }
                            else
                            {
                                lipIn = !lips[nm];
                            }

                            Dbg.Log("dir = " + d + "  lip = " + lipIn, Color.white);

                            Vector3 ppp2 = Vector3.zero;
                            // Anchor at the middle of the side being decorated, half the piece
                            // size away from its centre.
                            if (d == Dir.West) ppp2.x = -spr.Size.x * 0.5f;
                            else if (d == Dir.East) ppp2.x = spr.Size.x * 0.5f;
                            else if (d == Dir.North) ppp2.y = spr.Size.y * 0.5f;
                            else if (d == Dir.South) ppp2.y = -spr.Size.y * 0.5f;

                            // Lip sides get a textured sprite; other sides get a rounded mask
                            // oriented along the side.
                            if (lipIn)
                            {
                                CreateLip(puzzleTextures[idx], spr, ppp2, ll);
                            }
                            else { CreateALip(spr, ppp2, ll, isVert: d == Dir.West || d == Dir.East); }
                            lipsForAll[idx] += lipIn ? "1" : "0";
                        }
                    }
                    else
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            Dir d = (Dir)i;
                            // Replays one character of the stored pattern: '-' skips the side, '0'
                            // gives a mask edge, any other character a lip.
                            string sDir = qAllDir.Substring(i, 1);

                            if (sDir == "-") continue;

                            lipIn = (sDir == "0" ? 0 : 1) == 1 ? true : false;

                            Vector3 ppp2 = Vector3.zero;
                            if (d == Dir.West) ppp2.x = -spr.Size.x * 0.5f;
                            else if (d == Dir.East) ppp2.x = spr.Size.x * 0.5f;
                            else if (d == Dir.North) ppp2.y = spr.Size.y * 0.5f;
                            else if (d == Dir.South) ppp2.y = -spr.Size.y * 0.5f;

                            if (lipIn)
                            {
                                CreateLip(puzzleTextures[idx], spr, ppp2, ll);
                            }
                            else { CreateALip(spr, ppp2, ll, isVert: d == Dir.West || d == Dir.East); }
                        }
                    }

                    ret[idx] = spr;
                    idx++;
                }
            }

            // lipsForAll is filled only when the pattern was generated here, so a replayed pattern
            // leaves the caller's array unchanged.
            if (lipsForAll[0] != null)
            {
                preloadedPoints = lipsForAll;
            }

            return ret;
        }



        private void CreateLip(Texture2D puzzelTexture, SunSprite pazlSpr, Vector3 lpos, Vector2 lipSize)
        {
            // Lip-sized sprite cut from the piece's own texture, parented to the piece at the side
            // anchor with a depth of one hundredth of the padding.
            SunSprite lip = SunSprite.CreateSpriteFromTexture("lip", null, lipSize, puzzelTexture, false, false, 0f, 0.9f);

            lip.transform.SetParent(pazlSpr.transform);
            lpos.z = CyvibexController.padding * 0.01f;
            lip.transform.localPosition = lpos;
        }

        private void CreateALip(SunSprite puzzleSpr, Vector3 lpos, Vector2 lipSize, bool isVert)
        {
            // Mask padding is 9% of the controller padding; isVertical tells later scaling which
            // axis runs along the side.
            float mskPadding = CyvibexController.padding * 0.09f;
            CustomMaskShape lip = TaskUtils.CreateQuadRoundedMask(lipSize, 0.9f, mskPadding);
            lip.isVertical = isVert;
            lip.transform.SetParent(puzzleSpr.transform);
            // Shifted half the mask padding along z relative to the side anchor.
            lpos.z += mskPadding * 0.5f;
            lip.transform.localPosition = lpos;
        }


        /// <summary>
        /// Only areas named "work" (placeholders) and "work2" (stickers) are used; any other area
        /// is passed over.
        /// </summary>
        private void SetAreas(Task.Area[] areasData, BoxCollider bkgCollider)
        {
            for (int i = 0; i < areasData.Length; i++)
            {
                if (areasData[i].name == "work")
                {
                    itemsAlignment = areasData[i].itemsAlignment;
                    itemTextColor = areasData[i].itemsFontColor;
                    itemTextEffectColor = areasData[i].itemsFontEffectColor;
                    if (isPuzzleView)
                    {
                        // Puzzle view: one placeholder per match item, in a grid chosen from the
                        // area's rect and the piece size.
                        _puzzleCount = task.matchItems.Length;

                        Vector2 colRowCount = TaskUtils.GetOptimalColRowCount(new Vector2(areasData[i].rect.width,
                                areasData[i].rect.height), _puzzleSize, _puzzleCount);

                        int colCount = (int)colRowCount.x;
                        int rowCount = (int)colRowCount.y;

                        phScripts = new StickerPhScript[_puzzleCount];

                        Vector2[] maxSizes = new Vector2[_puzzleCount];
                        for (int j = 0; j < _puzzleCount; j++)
                        {
                            maxSizes[j] = _puzzleSize;
                        }
                        // Returns one scale for all cells and fills positions with the cell
                        // centres inside the area.
                        float spScl = TaskUtils.SetGridFitInArea(maxSizes, areasData[i].oArea, _puzzleCount, colCount,
                                        rowCount, out Vector2[] positions, areasData[i].itemsPadding);

                        // Passing null makes CreatePuzzles generate a fresh edge pattern, which
                        // comes back through preloaded.
                        string[] preloaded = null;
                        SunSprite[] puzzlesSprs = CreatePuzzles(Resources.Load<Texture2D>("Textures/stickers-placeholder"),
                                                                   _puzzleSize, colCount, rowCount, ref preloaded, null);

                        _preloadedPoints = preloaded;
                        // Now equals the pattern array length, which lets the stickers'
                        // CreatePuzzles call replay the same outlines.
                        _puzzleCount = colCount * rowCount;
                        CreatePuzzlePlaceholders(puzzlesSprs, positions, colCount, rowCount, spScl, areasData[i].oArea.transform);
                    }
                    else if (isImagesView)
                    {
                        // Image view builds the grid and placeholders only inside the texture
                        // callback, so phScripts stays unset until the first-part images are
                        // loaded.
                        string[] images = new string[task.matchItems.Length];
                        for (int j = 0; j < task.matchItems.Length; j++)
                        {
                            images[j] = task.matchItems[j].part1ImagePath;
                        }
                        // Copies the loop index, because the callback captures variables and may
                        // run after the loop has moved on.
                        int workIdx = i;
                        Storage.GetTextures(images, (Texture2D[] textures) =>
                        {
                            // Sized by AnswerStarsCount; CreateImagesPlaceholders fills it from
                            // index 0, one entry per item with first-part text.
                            phScripts = new StickerPhScript[task.AnswerStarsCount];

                            // Both arguments are the area height, so the ratio inside
                            // CalculateGridDim equals the item count and a second column appears
                            // only with more than five items.
                            Vector2 colRowCount = CalculateGridDim(areasData[workIdx].rect.height, areasData[workIdx].rect.height);

                            var xf = areasData[workIdx].oArea.transform.localPosition;
                            // Moves the work area a tenth of a unit toward negative z before the
                            // grid is built on it.
                            xf.z = -0.1f;
                            areasData[workIdx].oArea.transform.localPosition = xf;
                            oAreasGrid = TaskUtils.CreateAreasGrid((int)colRowCount.x, (int)colRowCount.y, areasData[workIdx].oArea,
                                                     Vector2.one * paddingHalf, Vector2.one * paddingHalf,
                                                     itemsShape: TaskChooseAnswers.ItemType.Rect, bgColor: areasData[workIdx].itemsBgColor);

                            CreateImagesPlaceholders(textures, oAreasGrid);
                        });
                    }
                    else // Text
                    {
                        // Text view builds the same grid immediately and uses the shared
                        // placeholder texture instead of item images.
                        phScripts = new StickerPhScript[task.AnswerStarsCount];

                        Vector2 colRowCount = CalculateGridDim(areasData[i].rect.height, areasData[i].rect.height);

                        var xf = areasData[i].oArea.transform.localPosition;
                        xf.z = -0.1f;
                        areasData[i].oArea.transform.localPosition = xf;
                        oAreasGrid = TaskUtils.CreateAreasGrid((int)colRowCount.x, (int)colRowCount.y, areasData[i].oArea,
                                                 Vector2.one * paddingHalf, Vector2.one * paddingHalf,
                                                 itemsShape: TaskChooseAnswers.ItemType.Rect, bgColor: areasData[i].itemsBgColor);

                        CreateImagesPlaceholders(null, oAreasGrid);
                    }
                }
                else if (areasData[i].name == "work2")
                {
                    GameObject oWork2 = areasData[i].oArea;
					// work2 receives stickers built from each item's second-part image; in puzzle
					// view CreateStickers reads the pattern and cell count set by the work branch.
					work2Size = new Vector2(areasData[i].rect.width, areasData[i].rect.height);

                    // Create stickers
                    string[] puzzlesSrcs = new string[task.matchItems.Length];
                    for (int j = 0; j < task.matchItems.Length; j++)
                    {
                        puzzlesSrcs[j] = task.matchItems[j].part2ImagePath;
                    }

                    Storage.GetTextures(puzzlesSrcs, (Texture2D[] textures) =>
                    {
                        CreateStickers(oWork2, textures);
                    }); // Load all the textures (downloaded or cached)
                }
            }
        }





        /// <summary>
        /// Returns (items per column, column count): one column unless the area is more than five
        /// item-heights wide. Example: 7 items, height 700, width 1000 give item height 100, ratio
        /// 10, two columns, and (4, 2).
        /// </summary>
        private Vector2 CalculateGridDim(float areaHeight, float areaWidth)
        {
            int itemCount = task.AnswerStarsCount;
            float maxItemHeight = areaHeight / (float)itemCount;

            int colCount = areaWidth / maxItemHeight > 5.0f ? 2 : 1;

            return new Vector2(Mathf.CeilToInt((float)itemCount / colCount), colCount);
        }


        /// <summary>
        /// Parents each piece to the work area at its grid position and adds a StickerPhScript;
        /// cells beyond the item count keep the script but get no id, name or phScripts entry.
        /// </summary>
        private void CreatePuzzlePlaceholders(SunSprite[] puzzlesSprs, Vector2[] objsPos, int colCount,
                                              int rowCount, float puzScale, Transform parentTrf, string[] preloadedPoints = null)
        {
            for (int i = 0; i < puzzlesSprs.Length; i++)
            {
                GameObject obj = puzzlesSprs[i].gameObject;
                obj.transform.SetParent(parentTrf);
                obj.name = "Placeholder";
                Vector3 opos = objsPos[i];
                // Depth -2, -4 and so on by index, replacing the depth set in CreatePuzzles.
                opos.z = -2 * (i + 1);
                obj.transform.localPosition = opos;

                float brdTickness = 0.02f;
                // Pieces draw at 98% of the grid scale, and their mask edges are then stretched 8%
                // along the side they run on.
                obj.transform.localScale = Vector3.one * (1 - brdTickness) * puzScale;

                CustomMaskShape[] lips = obj.transform.GetComponentsInChildren<CustomMaskShape>();
                if (lips != null && lips.Length > 0)
                {
                    foreach (CustomMaskShape lip in lips)
                    {
                        Vector3 ls = lip.transform.localScale;
                        if (lip.isVertical) ls.y *= 1 + brdTickness * 4;
                        else ls.x *= 1 + brdTickness * 4;
                        lip.transform.localScale = ls;
                    }
                }


                StickerPhScript stickerPhScrt = obj.AddComponent<StickerPhScript>();
                if (i < task.matchItems.Length)
                {
                    // stickerName is the second-part text this slot expects; matching later
                    // compares labels, not ids.
                    stickerPhScrt.stickerId = task.matchItems[i].id;
                    stickerPhScrt.stickerName = task.matchItems[i].part2Text;

                    phScripts[i] = stickerPhScrt;
                    phScripts[i].id = i;
                }

                // Recomputed on each pass from piece 0, so the result is the scaled height of the
                // first piece.
                placeholderHeight = puzzlesSprs[0].Size.y * puzzlesSprs[0].transform.localScale.y;
                placeholderWidth = puzzlesSprs[0].Size.x * puzzlesSprs[0].transform.localScale.x;
            }
        }

        /// <summary>
        /// Builds one placeholder per item with non-empty first-part text; txtCunt fills grid cells
        /// and phScripts in order, so skipped items leave no gaps. In text view each cell also gets
        /// a bubble with that text to the right of the placeholder. Afterwards, all bubbles are
        /// forced to the smallest font size any of them chose.
        /// </summary>
        private void CreateImagesPlaceholders(Texture2D[] textures, GameObject[] oPlaceholdersAreas)
        {
            if (oPlaceholdersAreas == null || oPlaceholdersAreas.Length == 0)
            {
                Debug.LogWarning("Placeholders area is NULL or empty.");
                return;
            }
            // Sizes come from the first cell's collider: placeholder up to 90% of its height or
            // 40% of its width, bubble 60% of its width and the full height.
            float maxPzHeight = oPlaceholdersAreas[0].GetComponent<BoxCollider>().size.y * 0.9f;
            float maxPzWidth = oPlaceholdersAreas[0].GetComponent<BoxCollider>().size.x * 0.4f;
            float bubblesW = oPlaceholdersAreas[0].GetComponent<BoxCollider>().size.x * 0.6f;
            float bubblesHeight = oPlaceholdersAreas[0].GetComponent<BoxCollider>().size.y;

            GameObject[] oB = null;

            // Starts above any expected font size, so the first bubble sets the minimum.
            int maxJ = 1000;
            if (!isImagesView) oB = new GameObject[task.matchItems.Length];

            int txtCunt = 0;

            for (int i = 0; i < task.matchItems.Length; i++)
            {
                if (!string.IsNullOrEmpty(task.matchItems[i].part1Text))
                {

                    float biggestSide = 0;

                    Texture2D txt = isImagesView ? textures[i] : (Texture2D)Resources.Load("Textures/stickers-placeholder");
                    #region Aligning texture
                    // Height-to-width ratio of the texture; the max sizes are reassigned below and
                    // their values carry over to later items.
                    float txtSide = (float)txt.height / (float)txt.width;

                    if (isImagesView)
                    {
                        // Image view derives the width from the current height; text view derives
                        // the height from the width.
                        maxPzWidth = maxPzHeight * txtSide;
                    }
                    else
                    {
                        maxPzHeight = maxPzWidth / txtSide;
                    }

                    biggestSide = maxPzWidth;
                    // A height above the cell height less half a padding is clamped, and the width
                    // is recomputed from the ratio; with ratio 0.5, cell height 100 and half
                    // padding 5, a height of 120 becomes 95 and the width 47.5.
                    if (maxPzHeight > bubblesHeight - paddingHalf) 
                    {
                        maxPzHeight = bubblesHeight - paddingHalf;
                        biggestSide = maxPzHeight * txtSide;
                    }
                    #endregion

                    GameObject oQuad = TaskUtils.CreateSpriteQuad(txt, new Vector2(biggestSide, maxPzHeight), null, "");
                    oQuad.AddComponent<BoxCollider>().size = new Vector3(biggestSide, maxPzHeight, 0.1f);
                    oQuad.transform.SetParent(oPlaceholdersAreas[txtCunt].transform);
                    oQuad.name = "Placeholder";

                    Vector3 pos = new Vector3(0, 0, -2.0f);
                    // Image placeholders stay centred in the cell; text placeholders sit against
                    // the cell's left edge, plus half a padding.
                    pos.x = isImagesView ? 0 : (-oPlaceholdersAreas[txtCunt].GetComponent<BoxCollider>().size.x * 0.5f) +
                                                (biggestSide * 0.5f) + CyvibexController.GetPadding() * 0.5f;
                    
                    oQuad.transform.localPosition = pos;

                    placeholderHeight = maxPzHeight;

                    StickerPhScript stickerPhScrt = oQuad.AddComponent<StickerPhScript>();
                    stickerPhScrt.stickerId = task.matchItems[i].id;
                    stickerPhScrt.stickerName = task.matchItems[i].part2Text;

                    phScripts[txtCunt] = stickerPhScrt;
                    phScripts[txtCunt].id = txtCunt;

                    if (!isImagesView)
                    {
                        oB[txtCunt] = TaskUtils.CreateBubble(task.matchItems[i].part1Text, new Vector2(bubblesW, bubblesHeight), "BubblePlaceholder_" + txtCunt,
                                                            oPlaceholdersAreas[txtCunt].transform, -5,
                                                            padding: new Vector4(CyvibexController.padding, CyvibexController.padding, CyvibexController.padding, CyvibexController.padding),
                                                            colorBg: new Color(1, 1, 1, 0), textColor: itemTextColor, textEffectColor: itemTextEffectColor,
                                                            isSetSpriteCanvasSorting: true, alignment: itemsAlignment
                                                           );
                        // The bubble sprite gets its own canvas with overrideSorting, so it is
                        // drawn by its own sorting order.
                        oB[txtCunt].transform.Find("bubbleSprite").gameObject.AddComponent<Canvas>().overrideSorting = true;

                        Vector3 shift = oB[txtCunt].transform.localPosition;
                        // The bubble starts one placeholder width plus half a padding from the
                        // cell's left edge.
                        shift.x = -oPlaceholdersAreas[txtCunt].GetComponent<BoxCollider>().size.x * 0.5f + oQuad.GetComponent<BoxCollider>().size.x +
                            oB[txtCunt].GetComponent<BoxCollider>().size.x * 0.5f + CyvibexController.padding*0.5f;
                        shift.y = 0;
                        shift.z = 0;
                        oB[txtCunt].transform.localPosition = shift;

                        int fntSz = oB[txtCunt].GetComponent<BubbleUI_Script>().GetFontSize();
                        if (fntSz < maxJ) maxJ = fntSz;
                    }

                    txtCunt++;
                }
            }

            if (!isImagesView)
            {
                for (int i = 0; i < oB.Length; i++)
                {
                    if (oB[i] != null && oB[i].GetComponent<BubbleUI_Script>() != null)
                    {
                        oB[i].GetComponent<BubbleUI_Script>().ForceSetFontSize(maxJ);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one sticker per second-part texture in random order, then a hidden blank behind
        /// each, restores saved matches and starts the task. marks, lables, ids and randTxtr all
        /// take the same shuffled index, so position i describes one item throughout. Without a
        /// BoxCollider on the area the task quits.
        /// </summary>
        private void CreateStickers(GameObject areaParent, Texture2D[] textures)
        {
            var parentBox = areaParent.GetComponent<BoxCollider>();
            if (parentBox == null)
            {
                Debug.LogWarning("Parent must have BoxCollider!, quitting.");
                Quit();
                return;
            }
            Vector2 colliderSize = parentBox.size;

            // Randomize textures and marks collection
            string[] marks = new string[task.matchItems.Length];
            string[] lables = new string[task.matchItems.Length];
            Texture2D[] randTxtr = new Texture2D[textures.Length];
            // Index mapping from TaskUtils.RandomInt; output position i takes item shuffle[i].
            int[] shuffle = TaskUtils.RandomInt(textures.Length);
            int[] ids = new int[textures.Length];
            for (int i = 0; i < textures.Length; i++)
            {
                marks[i] = "sticker-" + task.matchItems[shuffle[i]].id;
                randTxtr[i] = textures[shuffle[i]];
                lables[i] = task.matchItems[shuffle[i]].part2Text;
                ids[i] = task.matchItems[shuffle[i]].id;
            }
            int maxJ = 1000;
            int listLength = randTxtr.Length;



            // Rows for the non-puzzle layout follow the area's aspect in first-texture units: an
            // 800 by 400 area with 100 by 100 textures gives ratios 8 and 4, screenRatio 2, and 8
            // stickers get round(sqrt(4)) = 2 rows.
            Vector2 oneSize = new Vector2(randTxtr[0].width, randTxtr[0].height);
            float wHratio = colliderSize.x / oneSize.x;
            float hWratio = colliderSize.y / oneSize.y;
            float screenRatio = wHratio / hWratio;
            int rowCount = (int)Mathf.Round(Mathf.Sqrt((float)listLength / screenRatio));

            // Puzzle view uses the cell count in _puzzleCount and replays _preloadedPoints, so
            // piece k here has the outline of placeholder k.
            if (isPuzzleView)
            {
                Vector2 colRowCount = TaskUtils.GetOptimalColRowCount((Vector2)areaParent.GetComponent<BoxCollider>().size, _puzzleSize, _puzzleCount);

                int colCount = (int)colRowCount.x;
                int rowCount2 = (int)colRowCount.y;

                Vector2[] maxSizes = new Vector2[_puzzleCount];
                for (int j = 0; j < _puzzleCount; j++)
                {
                    maxSizes[j] = _puzzleSize;
                }
                float spScl = TaskUtils.SetGridFitInArea(maxSizes, areaParent, _puzzleCount, colCount,
                                                         rowCount2, out Vector2[] positions, Vector2.one * CyvibexController.padding * 3,
                                                         new Vector2(CyvibexController.padding * 5, CyvibexController.padding * 6));

                SunSprite[] puzzlesSprs = CreatePuzzles(textures, _puzzleSize, colCount, rowCount2, ref _preloadedPoints, null);

                stickersObj = new GameObject[puzzlesSprs.Length];

                for (int i = 0; i < puzzlesSprs.Length; i++)
                {
                    // Sticker i is the piece for cell shuffle[i], carrying the texture, label and
                    // outline of item shuffle[i], but it is displayed at cell i.
                    stickersObj[i] = puzzlesSprs[shuffle[i]].gameObject;
                    stickersObj[i].transform.SetParent(areaParent.transform);
                    stickersObj[i].transform.localPosition = new Vector3(positions[i].x, positions[i].y,
                                                             -2 * (i + 1));

                    ItemAnim iAnim = stickersObj[i].AddComponent<ItemAnim>();
                    // The "item" tag is what Update's pick-up raycast accepts as draggable.
                    iAnim.tag = "item";
                    iAnim.itemId = i;
                    iAnim.startPosition = stickersObj[i].transform.localPosition;


                    float txtScl = 1;
                    float boxTxtOffsetX = 0;
                    // Text width follows the West and East characters of the piece's pattern: two
                    // mask sides give 80% width, one mask side gives 90% shifted 5% of the width
                    // away from it, and no mask side keeps full width.
                    string puzzleMap = _preloadedPoints[shuffle[i]];

                    if (puzzleMap.Substring(0, 1) == "0")
                    {
                        if (puzzleMap.Substring(1, 1) == "0")
                        {
                            txtScl = 0.8f;
                        }
                        else
                        {
                            txtScl = 0.9f;
                            boxTxtOffsetX = 0.05f;
                        }
                    }
                    else if (puzzleMap.Substring(1, 1) == "0")
                    {
                        txtScl = 0.9f;
                        boxTxtOffsetX = -0.05f;
                    }

                    ISunText iTxt = UTextCreate.CreateUiTextGO(stickersObj[i], "Text", true);
                    iTxt.color = CyvibexController.defaultBlackColor;
                    iTxt.TextContainerSize = new Vector2(stickersObj[i].GetComponent<BoxCollider>().size.x * txtScl, stickersObj[i].GetComponent<BoxCollider>().size.y * 0.7f);
                    iTxt.FontSize(70, 10);
                    iTxt.text = lables[i];
                    iTxt.transf.localPosition = new Vector3(0 + stickersObj[i].GetComponent<BoxCollider>().size.x * boxTxtOffsetX, 0, -1);

                    // Tracks the smallest auto-sized font; every sticker text is set to it after
                    // the loop so the labels match.
                    float fntSzc = iTxt.fontSize;
                    if (fntSzc < maxJ) maxJ = (int)fntSzc;

                    float brdTickness = 0.02f;
                    CustomMaskShape[] lips = stickersObj[i].transform.GetComponentsInChildren<CustomMaskShape>();
                    if (lips != null && lips.Length > 0)
                    {
                        foreach (CustomMaskShape lip in lips)
                        {
                            Vector3 ls = lip.transform.localScale;
                            if (lip.isVertical) ls.y *= 1 + brdTickness * 4;
                            else ls.x *= 1 + brdTickness * 4;
                            lip.transform.localScale = ls;
                        }
                    }


                    // Scaled last; the resulting y scale is stored as the size to restore when a
                    // drop is rejected.
                    stickersObj[i].transform.localScale *= spScl;
                    iAnim.defaultScale = stickersObj[i].transform.localScale.y;

                }
                for (int i = 0; i < stickersObj.Length; i++)
                {
                    stickersObj[i].GetComponentInChildren<ISunText>().FontSize(maxJ);
                }
            }
            else
            {
                // Other views build a sprite collection from the shuffled textures named by marks.
                // One tagged template creates listLength stickers in rowCount rows inside the
                // area, and the template is then destroyed.
                GameObject oCol = SpriteCollectionUtils.CreateCollection(randTxtr, marks);
                oCol.AddComponent<ItemAnim>().tag = "item";

                SpriteCollectionUtils.SetCreatedCollection(areaParent);

                stickersObj = TaskUtils.CreatePrefabsInArea(oCol, marks, areaParent, listLength, 0,
                                                            rowCount, new Vector2(3, 3));
                Destroy(oCol);
            }

            // Create paired blank stickers to gameObjects
            maxJ = 1000;


            // Each blank takes its sticker's local position, 4 units deeper, in the same parent,
            // sized to the sticker's collider.
            GameObject pfbBlank = (GameObject)Resources.Load("Prefabs/Tasks/Common/MatchBlank");
            stickerBlank = new GameObject[stickersObj.Length];
            for (int i = 0; i < stickersObj.Length; i++)
            {
                stickerBlank[i] = Instantiate(pfbBlank);
                stickerBlank[i].transform.SetParent(isPuzzleView ? stickersObj[i].transform.parent : areaParent.transform);
                Vector3 stckrPos = stickersObj[i].transform.localPosition;
                stickerBlank[i].transform.localPosition = new Vector3(stckrPos.x, stckrPos.y, stckrPos.z + 4);

                stickerBlank[i].GetComponent<tk2dSlicedSprite>().dimensions = stickersObj[i].GetComponent<BoxCollider>().size;

                // Outside puzzle view the blank carries the sticker's label, hidden until a drag
                // starts.
                if (!isPuzzleView)
                {
                    ISunText iTxt = UTextCreate.CreateUiTextGO(stickerBlank[i], "Text", true);
                    iTxt.color = CyvibexController.defaultBlackColor;
                    iTxt.TextContainerSize = stickerBlank[i].GetComponent<tk2dSlicedSprite>().dimensions * 0.95f;
                    iTxt.FontSize(40, 4);
                    iTxt.text = lables[i];
                    float fntSzc = iTxt.fontSize;
                    if (fntSzc < maxJ) maxJ = (int)fntSzc;
                    iTxt.Visible = false;
                    iTxt.canvasOverrideSorting = true;
                }

                


                // Blanks start hidden; Update shows them on pick-up and the return tweens hide
                // them again.
                stickerBlank[i].GetComponent<Renderer>().enabled = false;

                // idMark is the match item id used by LoadResult and MarkAsCorrect, text is the
                // label compared with slot names, and selItem -1 means not placed.
                ItemAnim iAnim = stickersObj[i].GetComponent<ItemAnim>();
                iAnim.idMark = ids[i];
                iAnim.text = lables[i];
                iAnim.selItem = -1;
            }

            if (!isPuzzleView)
            {
                for (int i = 0; i < stickerBlank.Length; i++)
                {
                    if (stickerBlank[i] != null) stickerBlank[i].GetComponentInChildren<ISunText>().FontSize(maxJ);
                }
            }

            // Saved matches are placed before SetTask runs; the component's own z is set to -10 in
            // between.
            LoadResult();

            Vector3 tlp = transform.localPosition;
            tlp.z = -10.0f;
            transform.localPosition = tlp;

            SetTask();
        }

        /// <summary>
        /// While a sticker is held: if the pointer is still over it, only its animToStart and
        /// selection flags are cleared; otherwise its collider is re-enabled and it is deselected.
        /// </summary>
        protected override void OnInterruptHelper()
        {
            if (dragObj != null)
            {
                itemScrt = dragObj.GetComponent<ItemAnim>();
                Physics.Raycast(CyvibexController.mainCamera.ScreenPointToRay(InputS.mousePosition), out hit, CyvibexController.RayDistance);
                if (hit.collider != null)
                {
                    if (dragObj == hit.collider.gameObject)
                    {
                        itemScrt.animToStart = false;
                        itemScrt.isSelected = false;
                        return;
                    }
                }
                itemScrt.GetComponent<BoxCollider>().enabled = true;
                itemScrt.isSelected = false;
            }
        }

        void Update()
        {
            // Nothing runs until the base update allows it, and once done status is seen the flag
            // keeps later frames out.
            if (!InitBaseTaskUpdate(false, true) || isStatusDone)
                return;

            // Can animate helper or not
            isCanAnimHelper = dragObj == null;

            if (currStatusFromResult == TaskResult.Status.Done)
            {
                isStatusDone = true;
                return;
            }

            if (InputS.GetMouseButtonDown(0) && dragObj == null)
            {
                if (Physics.Raycast(MainCamera.ScreenPointToRay(posMouse), out hit, CyvibexController.RayDistance))
                {
                    if (hit.collider.tag == "item")
                    {
                        // Stops running tweens without completing them, so a return or placement
                        // tween cannot pull the sticker away during the drag.
                        hit.collider.transform.DOKill(false);
                        dragObj = hit.collider.gameObject;
                        itemScrt = dragObj.GetComponent<ItemAnim>();
                        SetStickerScale(itemScrt);

                        // The 100-unit move toward negative z keeps the held sticker in front; the
                        // release ray starts one unit behind it.
                        dragPosZ = dragObj.transform.position.z - 100;
                        dragObj.transform.position = new Vector3(dragObj.transform.position.x,
                                                                 dragObj.transform.position.y, dragPosZ);
                        CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.buttonClickDown);

                        if (!isPuzzleView)
                        {
                            // Show blank item and its text - if text view
                            stickerBlank[itemScrt.itemId].GetComponent<Renderer>().enabled = true;
                            stickerBlank[itemScrt.itemId].transform.Find("Text").GetComponent<ISunText>().Visible = true;
                        }

                        // Picking up a placed sticker frees its placeholder first, so the
                        // all-filled check on release sees that slot as empty.
                        if (itemScrt.selItem > -1)
                        {
                            phScripts[itemScrt.selItem].itemId = -1;
                            phScripts[itemScrt.selItem].stickerSticked.stickerName = null;

                            if (isImagesView)
                            {
                                // Move back stiched item
                                Vector3 destPhScrt = phScripts[itemScrt.selItem].transform.position;
                                // World x 0 re-centres the image placeholder that SetSticker had
                                // slid left.
                                destPhScrt.x = 0;
                                phScripts[itemScrt.selItem].transform.DOMove(destPhScrt, 0.1f);
                            }
                        }
                    }
                }
            }
            else if (InputS.GetMouseButtonUp(0))
            {
                if (dragObj == null) return;
                bool makeEffect = false;
                RaycastHit hitInfo;

                // The ray starts one unit behind the held sticker and points along +z for 200
                // units, so the first collider behind it is the drop target.
                Vector3 mousePointer = MainCamera.ScreenToWorldPoint(posMouse);
                mousePointer.z = dragObj.transform.position.z + 1;
                Physics.Raycast(mousePointer, new Vector3(0, 0, 1), out hitInfo, 200);
                StickerPhScript phScrtInfo = null;

                if (hitInfo.collider != null)
                {
                    // Valid targets are placeholders or, outside puzzle view, another sticker,
                    // which stands for the placeholder it occupies.
                    if (hitInfo.collider.name == "Placeholder" ||
                        (!isPuzzleView && hitInfo.collider.tag == "item"))
                    {
                        if (hitInfo.collider.tag == "item") // If is sticker
                        {
                            // A sticker target maps to its placeholder through selItem; an
                            // unplaced sticker yields no placeholder and the drop is rejected.
                            int temp = hitInfo.collider.GetComponent<ItemAnim>().selItem;
                            if (temp > -1)
                            {
                                phScrtInfo = phScripts[temp];
                            }
                        }
                        else
                        {
                            phScrtInfo = hitInfo.collider.GetComponent<StickerPhScript>();
                        }

                        if (phScrtInfo != null)
                        {
                            // If there is sticker placed
                            ItemAnim animScrt = phScrtInfo.itemId != -1
                                                ? stickersObj[phScrtInfo.itemId].GetComponent<ItemAnim>() : null;

                            // In image view an occupied slot is always replaceable: the occupant
                            // is marked selected so the swap branch below accepts it.
                            if (isImagesView && animScrt != null)
                            {
                                animScrt.isSelected = true;
                            }

                            // Set sticker
                            if (animScrt == null || (animScrt != null && animScrt.isSelected && !isPuzzleView))
                            {
                                itemScrt = dragObj.GetComponent<ItemAnim>();

                                // Check the puzzle loc matching
                                if (isPuzzleView && itemScrt != null && itemScrt.text != phScrtInfo.stickerName)
                                {
                                    // Puzzle view rejects a piece whose label differs from the
                                    // slot's expected name; other views accept wrong answers and
                                    // leave judging to CheckAllCorrect.
                                    makeEffect = true;
                                }
                                else
                                {
                                    SetSticker(phScrtInfo, itemScrt);
                                    CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.buttonClickUp);

                                    dragObj = null;

                                    if (itemScrt != null && itemScrt.text == phScrtInfo.stickerName)
                                    {
                                        // isMarked excludes the sticker from hints; the stars
                                        // effect plays only in puzzle view.
                                        itemScrt.isMarked = true;

                                        StopHintHelper();

                                        if (isPuzzleView)
                                        {
                                            StartCoroutine(StarsEffect(phScrtInfo.transform.position));
                                        }
                                    }


                                    // A displaced occupant returns to its start at scale 1 with
                                    // its collider on, and its blank is hidden once the move
                                    // finishes.
                                    if (animScrt != null)
                                    {
                                        animScrt.isSelected = false;
                                        animScrt.selItem = -1;
                                        animScrt.transform.DOScale(1, 0.2f);
                                        animScrt.GetComponent<BoxCollider>().enabled = true;

                                        GameObject stickBlankS = stickerBlank[animScrt.itemId];
                                        animScrt.isMarked = false;
                                        animScrt.transform.DOLocalMove(animScrt.startPosition, 0.2f).OnComplete(() =>
                                        {
                                            if (!isPuzzleView)
                                            {
                                                stickBlankS.GetComponent<Renderer>().enabled = false;
                                                stickBlankS.transform.Find("Text").GetComponent<ISunText>().Visible = false;
                                            }
                                        });
                                    }

                                    // Every placeholder must hold a sticker before answers are
                                    // checked, unless the config forces finalizing.
                                    bool allStickersChecked = true;
                                    for (int j = 0; j < phScripts.Length; j++)
                                    {
                                        if (phScripts[j].itemId == -1)
                                        {
                                            allStickersChecked = false;
                                            break;
                                        }
                                    }
                                    if (allStickersChecked || AppConfig.forceFinalizingTask)
                                    {
                                        CheckAllCorrect();
                                    }

                                    Dbg.Log("SetStiker...", Color.magenta);
                                }
                            }
                            else
                            {
                                makeEffect = true;
                            }

                        }
                        else
                        {
                            makeEffect = true;
                        }
                    }
                    else
                    {
                        makeEffect = true;
                    }
                }
                else
                {
                    makeEffect = true;
                }

                // Rejected drop: the sticker tweens back to its start and to defaultScale, or to 1
                // when that is not positive, and its blank is hidden once it arrives.
                if (makeEffect)
                {
                    // Error button effect --------------------------
                    Dbg.Log("Returning...", Color.cyan);

                    itemScrt = dragObj.GetComponent<ItemAnim>();
                    itemScrt.GetComponent<BoxCollider>().enabled = true;

                    GameObject stickBlankS = stickerBlank[itemScrt.itemId];
                    itemScrt.transform.DOLocalMove(itemScrt.startPosition, 0.2f).OnComplete(() =>
                    {
                        if (!isPuzzleView)
                        {
                            stickBlankS.GetComponent<Renderer>().enabled = false;
                            stickBlankS.transform.Find("Text").GetComponent<ISunText>().Visible = false;
                        }
                    });
                    itemScrt.transform.DOScale(itemScrt.defaultScale > 0 ? itemScrt.defaultScale : 1, 0.2f);

                    itemScrt.isSelected = false;
                    itemScrt.isMarked = false;
                    itemScrt.selItem = -1;

                    // Frees the slot only if it is recorded as holding this same sticker.
                    if (phScrtInfo != null && phScrtInfo.itemId == itemScrt.itemId)
                    {
                        phScrtInfo.itemId = -1;
                    }

                    CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.dragSound);
                    dragObj = null;
                }
            }

            if (dragObj != null)
            {
                // While dragging, the sticker follows the pointer every frame at the fixed drag
                // depth.
                dragObj.transform.position = new Vector3(posDrag.x, posDrag.y, dragPosZ);
            }
        }

        /// <summary>
        /// Emits stars 50 units in front of the placed piece for 0.15 seconds, then stops them and
        /// plays the success sound.
        /// </summary>
        IEnumerator StarsEffect(Vector3 pos)
        {
            pEmitter = CustomParticles.CreateInstance(transform, "Textures/star");
            pEmitter.PresetFlyingStars();
            pEmitter.transform.position = new Vector3(pos.x, pos.y, pos.z - 50);
            pEmitter.Play();

            yield return new WaitForSeconds(0.15f);
            pEmitter.Stop();

            CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.successClip);
        }

        protected override bool AnimHelper()
        {
            // Finds the first unmarked sticker, in stickersObj order, for which some placeholder
            // expects its label and does not already hold that label. The hand then animates from
            // that sticker to the placeholder; with no such pair the hand is stopped. Both loops
            // break on a find, so sd is the matched sticker whenever indSticker is set.
            if (!base.AnimHelper()) return false;

            int indSticker = -1;
            ItemAnim sd = null;

            for (int i = 0; i < stickersObj.Length; i++)
            {
                sd = stickersObj[i].GetComponent<ItemAnim>();
                if (!sd.isMarked)
                {
                    for (int j = 0; j < phScripts.Length; j++)
                    {
                        if (phScripts[j].stickerName == sd.text && phScripts[j].stickerName != phScripts[j].stickerSticked.stickerName)
                        {
                            indSticker = j;
                            break;
                        }
                    }
                }
                if (indSticker != -1) break;
            }

            if (indSticker > -1 && sd != null)
            {
                Vector3 from = sd.transform.position;
                Vector3 to = phScripts[indSticker].transform.position;

                Vector3 fromClick = from;
                // The press point is half a hand height below the sticker centre.
                fromClick.y -= HandHelper.size.y * 0.5f;

                HandHelper.Instance.AnimHelper(from, to, fromClick, "move1(1.0);down(0.5);move2(1.0);upreal(0.5);move1(1.0);upfake(0.5);move3(0.2)");
            }
            else
            {
                HandHelper.AnimHelperStop();
            }

            return true;
        }

        /// <summary>
        /// Correct needs every placeholder to hold a sticker whose label equals its expected name,
        /// so items sharing the same second-part text are interchangeable. The number of filled
        /// placeholders goes to SelectedAnswCount before the base class is notified. Placed
        /// stickers are locked through MarkAsCorrect only when a loaded result is fully correct.
        /// </summary>
        private bool CheckAllCorrect(bool isLoad=false)
        {
            // Check if all stickers have the right items
            bool correct = true;
            int _SelectedAnswCount = 0;
            for (int i = 0; i < phScripts.Length; i++)
            {
                if (phScripts[i].stickerSticked.stickerName == null ||
                    phScripts[i].stickerName != phScripts[i].stickerSticked.stickerName)
                {
                    correct = false;
                }
                if (!string.IsNullOrEmpty(phScripts[i].stickerSticked.stickerName)) _SelectedAnswCount++;
            }
            SelectedAnswCount = _SelectedAnswCount;
            NotifyOnNewAnswerGiven(correct, isLoad);
            if (correct && isLoad)
            {
                MarkAsCorrect();
            }
            return correct;
        }

        /// <summary>
        /// For each filled placeholder, disables the collider of every sticker whose idMark equals
        /// the slot's expected id, so Update's raycast can no longer pick it up.
        /// </summary>
        private void MarkAsCorrect()
        {
            // Disable the stickers that are already placed
            for (int i = 0; i < phScripts.Length; i++)
            {
                if (phScripts[i].stickerSticked.stickerName != null && phScripts[i].stickerSticked.stickerName != "")
                {
                    // mark corresponding sticker
                    for (int j = 0; j < stickersObj.Length; j++)
                    {
                        ItemAnim itemAnimScrt = stickersObj[j].GetComponent<ItemAnim>();
                        if (itemAnimScrt.idMark == phScripts[i].stickerId)
                        {
                            itemAnimScrt.GetComponent<BoxCollider>().enabled = false;
                            itemAnimScrt.isSelected = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads result from previous playings of lesson
        /// </summary>
        private void LoadResult()
        {
            // For each saved pair, takes the last sticker whose idMark equals part2Id and places
            // it on every placeholder whose stickerId equals part1Id, showing its blank outside
            // puzzle view. Pairs without a matching sticker are skipped. A null or empty result
            // places nothing and skips the check.
            if (result != null && result.matches.Count > 0)
            {
                for (int i = 0; i < result.matches.Count; i++)
                {
                    // a sticker that will be replaced to his spot            
                    int part1Id = result.matches[i].part1Id;
                    int part2Id = result.matches[i].part2Id;

                    // Search sticker to place, according to part2Id
                    ItemAnim animScr = null;
                    for (int j = 0; j < stickersObj.Length; j++)
                    {
                        ItemAnim itemAnimScrt = stickersObj[j].GetComponent<ItemAnim>();
                        if (itemAnimScrt.idMark == part2Id)
                        {
                            animScr = itemAnimScrt;
                        }
                    }

                    if (null != animScr)
                    {
                        // Search phScript to place to (with part1Id)
                        // animScr - sticker to be placed
                        for (int j = 0; j < phScripts.Length; j++)
                        {
                            if (phScripts[j].stickerId == part1Id)
                            {
                                SetSticker(phScripts[j], animScr);
                                if (!isPuzzleView)
                                {
                                    stickerBlank[animScr.itemId].GetComponent<Renderer>().enabled = true;
                                    stickerBlank[animScr.itemId].transform.Find("Text").GetComponent<ISunText>().Visible = true;
                                }
                            }
                        }
                    }
                }
                // Called with isLoad true, so a fully correct restored result also locks its
                // stickers.
                CheckAllCorrect(true);
            }
        }

        private void SetSticker(StickerPhScript stickerPhScrt, ItemAnim stickerAnimScrt)
        {
            Vector3 destPosSticker = stickerPhScrt.transform.position;

            // Image view slides the placeholder left and puts the sticker to its right within a
            // combined width; with placeholder 100, sticker 80 and padding 10 the width is 190,
            // the placeholder goes to x -45 and the sticker to x 55.
            if (isImagesView)
            {
                float biggestSide = stickerPhScrt.GetComponent<BoxCollider>().size.x;
                float widthAnim = stickerAnimScrt.GetComponent<BoxCollider>().size.x;
                float maxWd = biggestSide + widthAnim + CyvibexController.padding;
                // Move back stiched item to the left
                Vector3 destPhScrt = stickerPhScrt.transform.localPosition;
                destPhScrt.x = -maxWd * 0.5f + biggestSide * 0.5f;

                stickerPhScrt.transform.DOLocalMove(destPhScrt, 0.1f);
                
                destPosSticker.x = -maxWd * 0.5f + biggestSide + CyvibexController.padding + widthAnim * 0.5f;
            }

            // Moves the sticker three paddings lower in z than the placeholder so it draws over
            // it.
            destPosSticker.z += stickShiftY;

            stickerAnimScrt.transform.DOMove(destPosSticker, 0.1f);
            SetStickerScale(stickerAnimScrt);
            // Links both sides: the sticker records the slot id, and the slot records the
            // sticker's id, label and index.
            stickerAnimScrt.isSelected = true;
            stickerAnimScrt.selItem = stickerPhScrt.id;
            stickerPhScrt.stickerSticked.stickerId = stickerAnimScrt.idMark;
            stickerPhScrt.stickerSticked.stickerName = stickerAnimScrt.text;
            stickerPhScrt.itemId = stickerAnimScrt.itemId;

            if (isPuzzleView)
            {
                // Placed puzzle pieces lose their collider and cannot be picked up again.
                stickerAnimScrt.GetComponent<BoxCollider>().enabled = false;
            }
        }

        /// <summary>
        /// Both ratios divide placeholderHeight, one by the sticker collider's height and one by
        /// its width; puzzle view always uses the height ratio, other views the smaller one.
        /// Example: placeholderHeight 150 and a 300 by 200 collider give 0.75 and 0.5, so 0.5
        /// outside puzzle view.
        /// </summary>
        private void SetStickerScale(ItemAnim stickerScript)
        {
            Vector2 textureCF = (Vector2)stickerScript.GetComponent<BoxCollider>().size;
            float scaleH = placeholderHeight / textureCF.y;
            float scaleW = placeholderHeight / textureCF.x;
            float scale = scaleH < scaleW ? scaleH : scaleW;
            stickerScript.transform.DOScale(isPuzzleView? scaleH : scale, 0.2f);
        }

		/// <summary>
		/// Skipped in preview mode, before loading, or when placeholders were never built;
		/// otherwise writes a fresh result with one match per filled placeholder, pairing its
		/// expected id and name with the placed sticker's id and name.
		/// </summary>
		public override void SaveResult()
		{
            if (PreviewMode || !_loaded) return;
            if (task == null) { Debug.LogWarning("no current task init, can't save result!"); return; }
            if (phScripts == null) return;
            // This local result shadows the field loaded in Start, so the save starts from empty
            // rather than from the loaded matches.
            TaskMatchResult result = new TaskMatchResult(task.taskId);

            result.Clear();
			int sc = 0;
			for (int i = 0; i < phScripts.Length; i++) {
				if (phScripts [i].stickerSticked.stickerName != null && phScripts [i].stickerSticked.stickerName != "") {
					result.AddMatch (phScripts [i].stickerId, phScripts [i].stickerName, 
                                     phScripts [i].stickerSticked.stickerId, phScripts [i].stickerSticked.stickerName);
					sc++;
				}
			}

            SaveCurrentResult(result);
        }

        #region Widget callbacks

        public void OnVoiceoverFinished()
        {
            // Starts the forward button's circle timer with 30 once the voiceover ends.
            frwButtonTScript.SetCircleTimer(30);
        }

        #endregion

    }
}
