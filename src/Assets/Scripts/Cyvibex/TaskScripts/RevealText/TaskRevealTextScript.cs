/*
 * Runs a reveal-the-picture grid task. The player drags across a grid of hidden boxes to switch on
 * the cells that the task matrix marks as required, while a scaled minimap with a moving viewport
 * frame shows the whole grid and can be tapped to scroll. Start fetches the task and hands
 * SetAreas to LoadTaskAreas as the area callback. SetAreas builds the grid, then the minimap,
 * which links each grid cell to its mini copy as ChildBox, then the frame, and then restores any
 * saved selection. Each Update moves the frame to follow the grid's scroll and routes pointer
 * input through HandleMouse and CheckAllCorrect. AnimHelper steers the hand helper along a
 * depth-first path through the required cells that are still off.
 */
using DG.Tweening;
using Cyvibex.Common;
using Cyvibex.Models.Results;
using Cyvibex.Models.Tasks;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cyvibex.TaskScripts.RevealText
{
    public class TaskRevealTextScript : TaskScript
    {
        /// <summary>
        /// Saved result read in SetAreas; it is null when nothing has been stored for this task
        /// yet.
        /// </summary>
        private TaskFindWordsResult result;
        private TaskFindWords task;

        /// <summary>
        /// Parent of every main grid cell. Scrolling moves it, CalculateScale sizes it, and Update
        /// reads its local position to place the minimap frame.
        /// </summary>
        private GameObject gridTransformHelper;
        /// <summary>
        /// Main grid cell objects indexed x + y * cols, where row y = 0 is laid out at the lowest
        /// local y.
        /// </summary>
        private GameObject[] grid;
        /// <summary>
        /// Viewport frame built by CreateMask under the minimap; Update repositions it every frame
        /// until the task is finished.
        /// </summary>
        private GameObject mask;
        /// <summary>
        /// Minimap root whose BoxCollider is named "map", the name UpdateInput checks to tell
        /// minimap taps from drawing.
        /// </summary>
        private GameObject map;

        /// <summary>
        /// Unscaled grid extent in local units: cellSize times the column and row counts.
        /// </summary>
        private Vector2 gridSize;
        /// <summary>
        /// Spacing between cells, measured from the first built sprite plus 5 units of gap.
        /// </summary>
        private Vector2 cellSize;

        private Vector3 gridOffset;

        private Vector3 mapSize;
        private Vector3 mapPosition;

        /// <summary>
        /// Pointer position sampled on the previous pressed frame; it is null between presses, so
        /// the first frame of a press tests only one point.
        /// </summary>
        private Vector3? previousMousePosition = null;

        /// <summary>
        /// True while the button is held; a false-to-true change marks the start of a new stroke.
        /// </summary>
        private bool dragging = false;
        private bool hasHitBox = false;
        private bool dragFilling = false;
        private bool manualScrolling = false;
        /// <summary>
        /// Set once CheckAllCorrect accepts the grid; from then on Update ignores input.
        /// </summary>
        private bool finishedTask = false;
        /// <summary>
        /// Factor that shrinks grid units down to minimap units.
        /// </summary>
        private float mapScale;

        /// <summary>
        /// How many wrongly lit cells CheckAllCorrect still accepts.
        /// </summary>
        private int allowedMistakesNumber;
        private int difficulty;

        void Start()
        {
            task = (TaskFindWords)InitCurrentTask();

            // set areas asynchronously
            LoadTaskAreas(SetAreas);

            difficulty = Settings.LevelOfDifficulty;
            // Tolerance falls as difficulty rises: difficulty 0 gives 3, 1 gives 2, 2 gives 1, and
            // 3 or more gives 0. A negative difficulty is clamped to 3.
            allowedMistakesNumber = Mathf.Clamp(3 - difficulty, 0, 3);
        }

        /// <summary>
        /// Destroys only the main grid cells; the minimap cells are not stored in this array.
        /// </summary>
        private void OnDestroy()
        {
            foreach (GameObject go in grid)
            {
                Destroy(go);
            }
        }

        /// <summary>
        /// Picks the largest scale, capped at 1, at which the grid, plus the minimap when
        /// requested, fits the area along the scrolling direction's cross axis. For example, with
        /// horizontal scrolling, height 450, cellSize.y 45, 9 rows and mapSize.y 0: 450 / (45 * 10)
        /// gives 1.0; with 11 rows it gives 450 / 540, about 0.83.
        /// </summary>
        private float CalculateScale(Task.Area workingArea, bool takeIntoAccountMapSize = true)
        {
            float scale = task.verticalScrolling ? workingArea.rect.width / (cellSize.x * (task.fieldColNum + 2) + mapSize.x) : workingArea.rect.height / (cellSize.y * (task.fieldRowNum + 1) + (takeIntoAccountMapSize ? mapSize.y : 0));

            return Math.Min(1, scale);

        }

        /// <summary>
        /// Area callback that builds the whole scene. It sorts areas by name: "work" holds the
        /// minimap, "work2" (optional) holds the grid, and "bubble" sizes the text mask.
        /// </summary>
        private void SetAreas(Task.Area[] areas, BoxCollider collider)
        {
            Task.Area? workArea1 = null;
            Task.Area? workArea2 = null;
            Task.Area? bgArea = null;

            foreach (var area in areas)
            {
                if (area.name == "work")
                {
                    workArea1 = area;
                }
                else if (area.name == "work2")
                {
                    workArea2 = area;
                }
                else if (area.name == "bubble")
                {
                    bgArea = area;
                }
            }

            // Both "work" and "bubble" are required; without them nothing is built and grid stays
            // null.
            if (!workArea1.HasValue || !bgArea.HasValue)
            {
                Debug.LogError("Missing title/work areas");
                return;
            }

            // The grid must be built before the minimap. CreateMinimap reads gridSize, cellSize,
            // gridTransformHelper and the grid array to link each ChildBox.
            grid = CreateGrid(workArea2 == null ? workArea1.Value : workArea2.Value);

            // When a separate grid area exists, the minimap is centred in its own area.
            CreateMinimap(workArea1.Value, workArea2 != null);

            // With a separate "work2" area, the minimap no longer shares the grid's space, so its
            // height is left out of the fit.
            var scale = CalculateScale(workArea2 == null ? workArea1.Value : workArea2.Value, workArea2 == null);
            var vect = new Vector3(scale, scale, 1);

            gridTransformHelper.transform.localScale = vect;
            if (task.verticalScrolling)
            {
                // create mask
                Vector3 maskSize = bgArea.Value.oArea.GetComponent<BoxCollider>().size;
                // Enlarges the bubble's height by 10 % before it is used for the mask's size and
                // its vertical placement under the top edge of the screen.
                maskSize.y *= 1.1F;
                var mask = TaskUtils.CreateTK2DMask("textMask", transform, new Vector2(maskSize.x, maskSize.y),
                    new Vector3(0, CyvibexController.ScreenHeight * 0.5F - maskSize.y, -100),
                    CyvibexController.padding / 2, tk2dBaseSprite.Anchor.LowerCenter, true, default(Color), TaskUtils.Anchor.UpperCenter);
            }
            else
            {
                // Horizontal mode places the grid a quarter screen width left of centre and
                // vertically centres the scaled grid, nudged up by a quarter cell.
                gridTransformHelper.transform.localPosition = new Vector3(CyvibexController.ScreenWidth * -0.25F, -vect.y * gridSize.y / 2 + cellSize.y / 4, 0);
            }

            // Restores the saved cells only after the grid, the minimap and the frame exist,
            // because LoadResult may call CheckAllCorrect, which animates the mask and the map.
            result = (TaskFindWordsResult)LessonResult.GetTaskResult(task);
            LoadResult();

            // A task already completed shows no minimap.
            if (result != null && result.status == TaskResult.Status.Done)
            {
                map.transform.localScale = CyvibexController.nearZeroVector;
            }

            SetTask();
        }

        /// <summary>
        /// Initializes grid to base position with specified size in col and rows.
        /// </summary>
        private GameObject[] CreateGrid(Task.Area area)
        {
            // sets the color of the boxes according to inputed colors if any
            HiddenBoxController.disabledColor = area.itemsBgColor == default(Color) ? ColorUtils.HexToColor("#303030") : area.itemsBgColor;
            // These colours are static, so every HiddenBoxController, including the minimap
            // copies, shares them. The fallback colours apply when the area leaves a colour at its
            // default.
            HiddenBoxController.activeColor = area.selectedItemsBgColor == default(Color) ? ColorUtils.HexToColor("#FF4500") : area.selectedItemsBgColor;
            HiddenBoxController.dotColor = area.itemsFontColor == default(Color) ? HiddenBoxController.activeColor : area.itemsFontColor;



            int cols = task.fieldColNum;
            int rows = task.fieldRowNum;
            GameObject[] grid = new GameObject[cols * rows];

            bool isFirstTime = false;
            // The tint is set on the loaded prefab itself before instantiating, so each cell
            // starts in the disabled colour.
            UnityEngine.Object prefab = Resources.Load("Prefabs/Tasks/FindWords/gridLetter");
            ((GameObject)prefab).GetComponent<tk2dBaseSprite>().color = HiddenBoxController.disabledColor;

            gridTransformHelper = new GameObject("Grid");
            gridTransformHelper.transform.parent = area.oArea.transform;

            for (int y = 0; y < rows; y ++)
            {
                for (int x = 0; x < cols; x++)
                {
                    GameObject gridGameObject = Instantiate((GameObject)prefab, default(Vector3), Quaternion.identity);
                    var controller = gridGameObject.AddComponent<HiddenBoxController>();
                    grid[x + y * cols] = gridGameObject;
                    gridGameObject.name = $"gridLetter_{x}:{y}";


                    tk2dSlicedSprite sprite = gridGameObject.GetComponent<tk2dSlicedSprite>();
                    sprite.SetBorder(0, 0, 0, 0);
                    sprite.Build();


                    // Only the first built sprite is measured. For example, a 40×40 sprite gives a
                    // 45×45 cell, and 10 columns by 6 rows gives a 450×270 grid.
                    if (!isFirstTime)
                    {
                        // update grid positions if its first time
                        isFirstTime = true;
                        cellSize = new Vector2(sprite.dimensions.x + 5, sprite.dimensions.y + 5);
                        gridSize = new Vector2(cellSize.x * cols, cellSize.y * rows);
                        if (task.verticalScrolling)
                        {
                            
                            // Vertical scrolling centres the grid horizontally; horizontal
                            // scrolling centres it vertically.
                            gridOffset = new Vector3(-gridSize.x * 0.5F, 0, 0);
                        }
                        else
                        {
                            gridOffset = new Vector3(0, -gridSize.y * 0.5F, 0);
                        }
                    }

                    

                    gridGameObject.transform.localScale = new Vector3(1, 1, 1);
                    // The position is set before parenting. The helper still sits where it was
                    // created, so these coordinates become the cell's layout inside the helper.
                    gridGameObject.transform.localPosition = new Vector3(x * cellSize.x, y * cellSize.y, -100);
                    gridGameObject.transform.parent = gridTransformHelper.transform;

                    // grids should be upside down
                    controller.MustBeOn = task.matrix[x + (rows - (y + 1)) * cols];


                    HiddenBoxController.AnimationType animation = task.animation;

                    // Random is resolved per difficulty: 0 gives Static, 1 gives Wave and 2 gives
                    // Snake. Any other difficulty keeps Random.
                    if (animation == HiddenBoxController.AnimationType.Random)
                    {
                        switch (difficulty)
                        {
                            case 0:
                                animation = HiddenBoxController.AnimationType.Static;
                                break;
                            case 1:
                                animation = HiddenBoxController.AnimationType.Wave;
                                break;
                            case 2:
                                animation = HiddenBoxController.AnimationType.Snake;
                                break;
                        }
                    }

                    controller.Animation = animation;
                    controller.IndexX = x;
                }
            }

            // Final placement. In vertical mode x is cellSize.x / 2 − gridSize.x / 2 and y is
            // −gridSize.y / 2. In horizontal mode x is −ScreenWidth / 4 and y is cellSize.y / 2 −
            // gridSize.y / 2.
            gridTransformHelper.transform.position = (task.verticalScrolling ?
                new Vector3(cellSize.x * 0.5F, -gridSize.y * 0.5F, 0) : new Vector3(CyvibexController.ScreenWidth * -0.25F, cellSize.y * 0.5F, 0)) + gridOffset;

            return grid;
        }

        /// <summary>
        /// Creates minimap with all of the grid.
        /// </summary>
        private void CreateMinimap(Task.Area area, bool posToCenter = false)
        {
            HiddenBoxController.minimapColor = area.itemsFontEffectColor == default(Color) ? HiddenBoxController.activeColor : area.itemsFontEffectColor;
            Color bgColor = area.bgColor;

            // Fits the grid into the area with a 10 % margin and never enlarges it. For example, a
            // 200×100 area and an 800×200 grid give min(0.25, 0.5, 1) * 0.9 = 0.225, so mapSize is
            // 180×45.
            mapScale = Mathf.Min(area.rect.width / gridSize.x, area.rect.height / gridSize.y, 1) * 0.9F;
            mapSize = new Vector3(gridSize.x, gridSize.y, 0) * mapScale;


            // mapSize has to be set first, because CalculateScale reads it.
            float scale = CalculateScale(area);

            if (task.verticalScrolling)
            {
                var wth = gridSize.x * scale + mapSize.x;
                // In vertical mode the grid is pushed right by the minimap's width, and the
                // minimap sits at the left of the combined width.
                gridTransformHelper.transform.position += new Vector3(mapSize.x, 0);
                mapPosition = new Vector3(-wth * 0.5F, -mapSize.y * 0.5F + cellSize.y * 0.5F * mapScale, 0);
            }
            else if (posToCenter)
            {
                mapPosition = new Vector3(0, 0, 0);
            } else
            {
                mapPosition = new Vector3(-mapSize.x * 0.5F + cellSize.x * 0.5F * mapScale, gridSize.y * 0.5F, 0);
            }

            // Sets the map's depth just in front of the grid cells at −100.
            mapPosition.z = -110;

            map = new GameObject();

            // World position is set before parenting, which keeps it, so the map's top-left aligns
            // with the area's corner offset. The centred case sets a local position after
            // parenting instead.
            if (!posToCenter)
            {
                // sets position to top left corner of the area
                map.transform.position = mapPosition + new Vector3(mapSize.x, mapSize.y, 0) * 0.5F - new Vector3(cellSize.x, cellSize.y, 0) * 0.5F * mapScale;
            }

            map.transform.parent = area.oArea.transform;


            if (posToCenter)
            {
                map.transform.localPosition = mapPosition;
            }

            
            map.name = "map";

            // The collider spans the whole minimap, so a tap anywhere on it reaches the scroll
            // branch in UpdateInput.
            var mc = map.AddComponent<BoxCollider>();
            mc.size = mapSize;
            int cols = task.fieldColNum;
            int rows = task.fieldRowNum;

            UnityEngine.Object prefab = Resources.Load("Prefabs/Tasks/FindWords/gridLetter");
            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < cols; x++)
                {
                    GameObject gridGameObject = Instantiate((GameObject)prefab, default(Vector3), Quaternion.identity);
                    // Mini cells lose their colliders, so raycasts on the minimap hit the map
                    // collider rather than individual cells.
                    Destroy(gridGameObject.GetComponent<BoxCollider>());

                    var controller = gridGameObject.AddComponent<HiddenBoxController>();

                    gridGameObject.name = $"mapLetter_{x}:{y}";
                    tk2dSlicedSprite sprite = gridGameObject.GetComponent<tk2dSlicedSprite>();
                    sprite.SetBorder(0, 0, 0, 0);
                    sprite.Build();

                    gridGameObject.transform.localScale = new Vector3(mapScale, mapScale, mapScale);
                    gridGameObject.transform.SetParent(map.transform);

                    // Lays the mini cells out around the map's origin. The first cell's centre
                    // sits half a scaled cell inside the lower-left corner.
                    gridGameObject.transform.localPosition = new Vector3(x * cellSize.x * mapScale, y * cellSize.y * mapScale, 10)
                        + new Vector3(-mapSize.x / 2 + cellSize.x * mapScale / 2, -mapSize.y / 2 + cellSize.y * mapScale / 2);


                    // add child item reference to actual grid item 
                    grid[x + y * cols].GetComponent<HiddenBoxController>().ChildBox = controller;
                }
            }

            // A background colour swaps the area's own sliced sprite for a panel that is one
            // padding larger on every side.
            if (bgColor != default(Color))
            {
                var bgPanel = TaskUtils.CreatePanel(map.transform, new Vector3(0, 0, 10), (Vector2)mapSize + new Vector2(2 * CyvibexController.padding, 2 * CyvibexController.padding), 0.4F, CyvibexController.CyvibexColors.ShadeWhite, border: CyvibexController.CyvibexColors.Red);
                bgPanel.GetComponent<tk2dSlicedSprite>().color = bgColor;
                UnityEngine.Object.Destroy(area.oArea.GetComponent<tk2dSlicedSprite>());
            }

            CreateMask(area, map.transform);
        }

        private void CreateMask(Task.Area area, Transform parent)
        {
            // The frame prefab must contain children named "border" and "flare".
            mask = Instantiate((GameObject)Resources.Load("Prefabs/Tasks/RevealText/mask"), default(Vector3), Quaternion.identity);
            mask.name = "mask";
            tk2dSlicedSprite sprite = mask.GetComponent<tk2dSlicedSprite>();
            tk2dSlicedSprite border = mask.transform.Find("border").GetComponent<tk2dSlicedSprite>();
            tk2dSlicedSprite flare = mask.transform.Find("flare").GetComponent<tk2dSlicedSprite>();
            var maskDims = sprite.dimensions;
            mask.transform.parent = parent;
            float width = 0;
            float height = 0;
            if (task.verticalScrolling)
            {
                width = mapSize.x + cellSize.x * 2 * mapScale;
                height = (mapSize.y - 5) * (CyvibexController.ScreenHeight / gridSize.y);
                // bgScale is the share of the grid that is visible. For example, ScreenHeight
                // 1000, a 200-high first area and a 1600-high grid at scale 1 give 0.5, so the
                // frame covers half the minimap's height.
                var bgScale = (CyvibexController.ScreenHeight - task.areas[0].rect.height) / (gridSize.y * gridTransformHelper.transform.localScale.y);
                sprite.dimensions = new Vector2(mapSize.x + 2 * CyvibexController.padding, mapSize.y * bgScale + 2 * CyvibexController.padding);
                mask.transform.localPosition = new Vector3(0, cellSize.y - mapSize.y) * mapScale + new Vector3(0, 0, -120);
            }
            else
            {
                width = (mapSize.x - 5) * (CyvibexController.ScreenWidth / gridSize.x);
                height = mapSize.y + cellSize.y * 2 * mapScale;
                // For example, ScreenWidth 1000 and a 2000-wide grid at helper scale 1 give 0.5,
                // so the frame is half the minimap wide plus two paddings.
                var bgScale = CyvibexController.ScreenWidth / (gridSize.x * gridTransformHelper.transform.localScale.x);
                sprite.dimensions = new Vector2(mapSize.x * bgScale + 2 * CyvibexController.padding, mapSize.y + 2 * CyvibexController.padding);
                mask.transform.localPosition = new Vector3(cellSize.x, 0F, 0) * mapScale + new Vector3(gridTransformHelper.transform.position.x, 0, 1);
            }



            // The border is the minimap colour darkened to 60 % with its alpha kept, and it
            // reaches 10 units past the frame on each side.
            border.color = HiddenBoxController.minimapColor * new Vector4(0.6f, 0.6f, 0.6f, 1);
            border.dimensions = sprite.dimensions + new Vector2(20, 20);

            // The flare width is given in unscaled sprite units, hence the division by its scale.
            // It sits just under the frame's top edge.
            flare.dimensions = new Vector2(sprite.dimensions.x / flare.scale.x - 3 * CyvibexController.padding, flare.dimensions.y);
            flare.transform.localPosition = new Vector3(0, sprite.dimensions.y / 2 - 2.1F * CyvibexController.padding, -0.1F);
        }


        /// <summary>
        /// Release-then-press steps that AnimHelper inserts into the middle of the hand path,
        /// outside auto-test runs.
        /// </summary>
        private static readonly Utils.HandHelper.PointAction[] program = new Utils.HandHelper.PointAction[]
        {
            HandHelper.PointAction.clickUp, HandHelper.PointAction.clickDown
        };

        public void Update()
        {
            if (!InitBaseTaskUpdate())
            {
                return;
            }

            if (finishedTask)
            {
                previousMousePosition = null;
                return;
            }

            // Only the axis that scrolls is recomputed; the other keeps the frame's current value.
            var x = mask.transform.localPosition.x;
            var y = mask.transform.localPosition.y;

            if (task.verticalScrolling)
            {
                // Converts the helper's scroll into minimap units. For example, helper local x
                // −500 at scale 0.5 is 1000 grid units; with mapScale 0.2 that is 200, minus half
                // a 180-wide map, giving 110.
                y = -gridTransformHelper.transform.localPosition.y / gridTransformHelper.transform.localScale.y * mapScale - mapSize.y * 0.5f;
            } else
            {
                x = -gridTransformHelper.transform.localPosition.x / gridTransformHelper.transform.localScale.x * mapScale - mapSize.x * 0.5f;
            }

            mask.transform.localPosition = new Vector3(x, y, mask.transform.localPosition.z);

            UpdateInput();
        }

        private void UpdateInput()
        {
            var mousePosition = InputS.mousePosition;

            var isSimMode = InputS.IsSimulationMode;
            // Drawing is allowed only in simulation mode or when no hints panel is showing.
            // Otherwise the code falls through to the release handling.
            if (isSimMode || HintsPanel.Instance == null || HintsPanel.Instance.IsPanelHidden)
            {
                if (InputS.GetMouseButton(0))
                {
                    if (isSimMode || InputS.IsMouseInsideOfView())
                    {
                        RaycastHit hit = Raycast(InputS.mousePosition);
                        // clicking on the minimap scrolls whole grid there
                        if (hit.collider != null && hit.collider.name == "map")
                        {
                            // Stops any running scroll tween so the new target replaces it.
                            gridTransformHelper.transform.DOKill();
                            if (task.verticalScrolling)
                            {
                                var yPos = map.transform.position.y - hit.point.y - mapSize.y * 0.5f;
                                // −yPos is the tap's height above the map's lower edge. Dividing
                                // by mapScale turns it into grid units, which are clamped between
                                // 0.4 and gridSize.y − 0.2 screen heights and then mapped to the
                                // helper's world y. For example, with mapScale 0.1, a tap 30 units
                                // up is 300, which is raised to 400 on a 1000-high screen.
                                yPos = -Mathf.Clamp(-yPos / mapScale, CyvibexController.ScreenHeight * 0.4f, gridSize.y - CyvibexController.ScreenHeight * 0.2f);
                                gridTransformHelper.transform.DOMoveY(yPos * gridTransformHelper.transform.localScale.y, PERCENT_WIDTH_TO_MOVE_IN);
                            }
                            else
                            {
                                var xPos = map.transform.position.x - hit.point.x - mapSize.x * 0.5f;
                                // The same conversion measured from the map's left edge, clamped
                                // to 0.4 screen widths from both ends of the grid.
                                xPos = -Mathf.Clamp(-xPos / mapScale, CyvibexController.ScreenWidth * 0.4f, gridSize.x - CyvibexController.ScreenWidth * 0.4f);

                                gridTransformHelper.transform.DOMoveX(xPos * gridTransformHelper.transform.localScale.x, PERCENT_WIDTH_TO_MOVE_IN);
                            }
                            // Marking the press as dragging means that if the pointer later slides
                            // onto the grid, the stroke is not treated as a new one.
                            dragging = true;
                            return;
                        }

                        var wasDragging = dragging;
                        dragging = true;
                        // A new stroke resets hasHitBox, so HandleMouse re-arms filling on its
                        // first cell.
                        if (!wasDragging)
                        {
                            dragFilling = true;
                            hasHitBox = false;
                        }

                        var currentMousePosition = mousePosition;

                        if (previousMousePosition != null)
                        {
                            var diff = previousMousePosition.Value - currentMousePosition;
                            var dist = diff.magnitude;
                            var ang = Mathf.Atan2(diff.y, diff.x);

                            // Samples points from the current position back toward the previous
                            // one so that fast moves don't skip cells. For example, a 100-pixel
                            // move with a 30-pixel step tests offsets 0, 30, 60 and 90.
                            float i = 0;
                            while (i <= dist)
                            {
                                HandleMouse(currentMousePosition + new Vector3(Mathf.Cos(ang) * i, Mathf.Sin(ang) * i));
                                i += cellSize.x * PERCENT_WIDTH_TO_MOVE_IN;
                            }
                        }
                        else
                        {
                            HandleMouse(currentMousePosition);
                        }

                        previousMousePosition = mousePosition;
                        return;
                    }
                }
            }


            // On release, every lit cell that is not required is switched off, so stray marks last
            // only while the button is held.
            if (InputS.GetMouseButtonUp(0))
            {
                foreach (GameObject cell in grid)
                {
                    HiddenBoxController hiddenBoxController = cell.GetComponent<HiddenBoxController>();
                    if (hiddenBoxController != null && hiddenBoxController.On)
                    {
                        if (!hiddenBoxController.MustBeOn)
                        {
                            hiddenBoxController.On = false;
                        }
                    }
                }
            }

            previousMousePosition = null;
            dragging = false;
        }

        /// <summary>
        /// When nothing is hit within RayDistance, the returned hit has a null collider, which
        /// callers test.
        /// </summary>
        private RaycastHit Raycast(Vector3 position)
        {
            Physics.Raycast(MainCamera.ScreenPointToRay(position), out RaycastHit hit, CyvibexController.RayDistance);

            return hit;
        }

        private HiddenBoxController CheckForController(Vector3 mouse)
        {
            RaycastHit hit = Raycast(mouse);

            if (hit.collider == null)
            {
                return null;
            }

            GameObject go = hit.collider.gameObject;

            // A hit on a child named "mark" is redirected to its parent cell.
            if (go.name == "mark")
            {
                go = go.transform.parent.gameObject;
            }

            var controller = go.GetComponent<HiddenBoxController>();

            // Only main grid cells have a ChildBox, so this rejects anything else carrying a
            // controller.
            if (controller?.ChildBox == null)
            {
                return null;
            }

            return controller;
        }

        private void HandleMouse(Vector3 mouse)
        {

            HiddenBoxController hiddenBoxController = CheckForController(mouse);
            if (hiddenBoxController != null)
            {
                // The first cell reached in a stroke sets the fill mode.
                if (!hasHitBox)
                {
                    dragFilling = true;
                    hasHitBox = true;
                }

                // dragFilling is only ever set to true in this class, so a cell that is already on
                // is skipped and any other cell is switched on.
                if (hiddenBoxController.On == dragFilling)
                {
                    return;
                }

                hiddenBoxController.On = dragFilling || hiddenBoxController.MustBeOn;

                // The sound follows the new state; given the rule above, that is the press sound.
                CyvibexController.soundControl.PlayNewAudioOnce(hiddenBoxController.On ? CyvibexController.soundControl.buttonClickDown : CyvibexController.soundControl.buttonClickUp);
                // Every change re-evaluates completion, so the task can finish in the middle of a
                // stroke.
                CheckAllCorrect();
            }
        }

        private void CheckAllCorrect(bool loading = false)
        {
            bool allCorrect = true;
            int numFilled = 0;

            foreach (GameObject go in grid)
            {
                HiddenBoxController hiddenBoxController = go.GetComponent<HiddenBoxController>();

                // One required cell still off fails the check at once, and the scan stops there.
                if (hiddenBoxController.MustBeOn && !hiddenBoxController.On)
                {
                    allCorrect = false;
                    break;
                }
                else if (!hiddenBoxController.MustBeOn && hiddenBoxController.On)
                {
                    numFilled++;
                }
            }

            // Counts wrongly lit cells against the tolerance. For example, at difficulty 1 (2
            // allowed), three extra cells fail the check even when every required cell is on.
            if (numFilled > allowedMistakesNumber)
            {
                allCorrect = false;
            }

            // Captures the verdict and the loading flag so the notification can wait until the
            // finishing animation ends.
            TweenCallback callback = () => NotifyOnNewAnswerGiven(allCorrect, loading);

            if (allCorrect)
            {
                finishedTask = true;
                mask.transform.DOScale(CyvibexController.nearZeroVector, PERCENT_WIDTH_TO_MOVE_IN);
                map.transform.DOScale(CyvibexController.nearZeroVector, PERCENT_WIDTH_TO_MOVE_IN);

                // Every cell that is not required fades to transparent over 2 seconds and is then
                // deactivated, leaving only the revealed picture.
                foreach (GameObject cell in grid)
                {
                    float duration = 2;
                    if (!cell.GetComponent<HiddenBoxController>().MustBeOn)
                    {
                        tk2dSlicedSprite bSprite = cell.GetComponent<tk2dSlicedSprite>();

                        Color endValue = bSprite.color;
                        endValue.a = 0;
                        DOTween.To(() => bSprite.color, x => bSprite.color = x, endValue, duration).OnComplete(() =>
                        {
                            cell.SetActive(false);
                        });

                        cell.GetComponent<HiddenBoxController>().On = false;
                    }
                }

                // Zooms the grid out to fit with margins of 4 columns and 16 rows. For example,
                // ScreenWidth 1000, cellSize.x 45 and 16 columns give 1000 / 900; the smaller of
                // the two ratios wins.
                var scale = Math.Min(CyvibexController.ScreenWidth / (cellSize.x * (task.fieldColNum + 4)), CyvibexController.ScreenHeight / (cellSize.y * (task.fieldRowNum + 16)));
                Vector3 endPos = new Vector3(-gridSize.x * scale * 0.5F, 0, -100);
                gridTransformHelper.transform.DOScale(new Vector3(scale, scale, scale),1F);
                // The second move targets the same position, so it adds a 0.5-second pause before
                // the answer is reported.
                gridTransformHelper.transform.DOLocalMove(endPos, 1F).OnComplete(() => gridTransformHelper.transform.DOLocalMove(endPos, 0.5F).OnComplete(callback));
            }
            else
            {
                NotifyOnNewAnswerGiven(allCorrect, loading);
            }
        }



        public override void SaveResult()
        {
            // Nothing is stored in preview mode or before the task has loaded.
            if (PreviewMode || !_loaded) return;

            if (task == null || grid == null)
            {
                Debug.LogWarning($"No current task, can't save result");
                return;
            }

            TaskFindWordsResult newResult = (TaskFindWordsResult)LessonResult.GetTaskResult(task);

            if (newResult == null)
            {
                newResult = new TaskFindWordsResult(task.taskId);
            }

            // One character per cell in grid index order. For example, cells on, off, on give
            // "x.x".
            string selection = "";
            foreach (GameObject go in grid)
            {
                selection += go.GetComponent<HiddenBoxController>().On ? "x" : ".";
            }
            newResult.selections = selection;
            SaveCurrentResult(newResult);
        }

        private void LoadResult()
        {
            // With nothing to restore, the cells only play their appear animation.
            if (result == null || string.IsNullOrEmpty(result.selections) || grid == null)
            {
                foreach (GameObject go in grid)
                {
                    go.GetComponent<HiddenBoxController>().AnimateScale();
                }
                return;
            }

            // A stored string longer or shorter than the grid is applied only as far as both
            // reach; the remaining cells keep their state.
            int l = Math.Min(grid.Length, result.selections.Length);
            for (int i = 0; i < l; i++)
            {
                GameObject cell = grid[i];
                bool state = result.selections[i] == 'x';
                HiddenBoxController controller = cell.GetComponent<HiddenBoxController>();
                controller.On = state;
                controller.AnimateScale();

            }

            // A restored grid is checked at once, and the loading flag is passed along to the
            // answer notification.
            CheckAllCorrect(true);
        }

        public override void StartTaskHintsEffect(float time = 0)
        {
            foreach(GameObject g in grid)
            {
                // Each cell's animation timer is reset.
                g.GetComponent<HiddenBoxController>().ResetTime();
            }
        }

        /// <summary>
        /// Returns the first required cell that is still off, scanning row 0 upward and left to
        /// right, or −1 when none is left.
        /// </summary>
        private int FindNextBoxToTest()
        {
            for (int i = 0; i < grid.Length; i++)
            {
                var hb = grid[i].GetComponent<HiddenBoxController>();
                if (hb.MustBeOn && !hb.On)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Node in AnimHelper's path search; parent lets a dead end walk back to an earlier cell.
        /// </summary>
        private class BoxEntry
        {
            public Vector2 position;
            public BoxEntry parent;
        }

        /// <summary>
        /// Coordinates are truncated to integers before the bounds test.
        /// </summary>
        private bool IsInsideOfTheGrid(Vector2 position)
        {
            int x = (int)position.x, y = (int)position.y;
            return x >= 0 && y >= 0 && x < task.fieldColNum && y < task.fieldRowNum;
        }

        /// <summary>
        /// No bounds check here; callers test IsInsideOfTheGrid or the column and row limits first.
        /// </summary>
        private HiddenBoxController GetBoxAt(Vector2 position)
        {
            return grid[(int)position.x + (int)position.y * task.fieldColNum].GetComponent<HiddenBoxController>();
        }

        /// <summary>
        /// A cell is a path candidate while it is required, still off and not yet visited by the
        /// current search.
        /// </summary>
        private bool ShouldCheckBoxAt(Vector2 position)
        {
            var hb = GetBoxAt(position);
            return !hb.CheckedByHelper && hb.MustBeOn && !hb.On;
        }

        private Vector3 AdjustScroll(Vector3 from, Vector3 to, bool instant = false)
        {
            
            if (task.verticalScrolling)
            {
                // Places the helper so the target cell lands a quarter screen from the centre. For
                // example, ScreenHeight 1000, to.y 400 and scale 0.5 give a y of −250 − 200 =
                // −450.
                float desired = -CyvibexController.ScreenHeight * 0.25F - to.y * gridTransformHelper.transform.localScale.y;
                from = new Vector3(from.x, desired, from.x);
                if (instant)
                {
                    gridTransformHelper.transform.position = new Vector3(gridTransformHelper.transform.position.x, desired, gridTransformHelper.transform.position.z);
                } else
                {
                    gridTransformHelper.transform.DOMoveY(desired, 0.1f);
                }
            } else
            {
                float desired = -CyvibexController.ScreenWidth * 0.25F - to.x * gridTransformHelper.transform.localScale.x;
                from = new Vector3(desired, from.y, from.x);
                if (instant)
                {
                    gridTransformHelper.transform.position = new Vector3(desired, gridTransformHelper.transform.position.y, gridTransformHelper.transform.position.z);
                }
                else
                {
                    gridTransformHelper.transform.DOMoveX(desired, 0.1f);

                }
            }
            return from;
        }

        /// <summary>
        /// Plans one hand-helper demonstration: either a tap on a wrongly lit cell or a traced path
        /// through the required cells that are still off.
        /// </summary>
        protected override bool AnimHelper()
        {
            if (!base.AnimHelper())
            {
                return false;
            }

            // Clears each visited cell's helper flag while scanning. A wrongly lit cell ends the
            // scan at once: the grid jumps to it and the hand taps there, a gesture that matches
            // the release rule in UpdateInput.
            foreach (GameObject dt in grid)
            {
                var hb = dt.GetComponent<HiddenBoxController>();
                hb.CheckedByHelper = false;
                if (!hb.MustBeOn && hb.On)
                {
                    AdjustScroll(gridTransformHelper.transform.position, dt.transform.localPosition, true);
                    HandHelper.Instance.AnimHelper(dt.transform.position, default(Vector3), default(Vector3), "move1(0.3);down(0.3);upreal(0.3);upfake(0.1);", true);
                    return false;
                }
            }

            var boxToTest = FindNextBoxToTest();

            // Nothing is left to fill, so the helper stops.
            if (boxToTest == -1)
            {
                HandHelper.AnimHelperStop();
                return false;
            }

            int cols = task.fieldColNum;
            int rows = task.fieldRowNum;

            List<GameObject> path = new List<GameObject>();
            List<BoxEntry> toBeChecked = new List<BoxEntry>();
            // Index-to-cell conversion. For example, index 23 with 10 columns is column 3, row 2.
            toBeChecked.Add(new BoxEntry() { position = new Vector2(boxToTest % task.fieldColNum, boxToTest / cols) });

            // Each pass pushes at most one entry, so this list holds at most one cell and the
            // search is a single depth-first walk over connected unfilled required cells.
            while (toBeChecked.Count > 0)
            {
                var index = toBeChecked.Count - 1;
                var box = toBeChecked[index];
                var position = box.position;
                toBeChecked.RemoveAt(index);
                var x = (int)position.x;
                var y = (int)position.y;
                if (x >= 0 && y >= 0 && x < cols && y < rows)
                {

                    if (ShouldCheckBoxAt(position))
                    {
                        var b = GetBoxAt(position);
                        path.Add(b.gameObject);
                        b.CheckedByHelper = true;
                        var hasAddedNeighbour = false;
                        // Takes the first eligible neighbour in TaskUtils.directions order.
                        for(int i = 0; i < TaskUtils.directions.Length; i++)
                        {
                            var dir = position + TaskUtils.directions[i];
                            if (IsInsideOfTheGrid(dir) && ShouldCheckBoxAt(dir))
                            {
                                toBeChecked.Add(new BoxEntry() { position = dir, parent = box });
                                hasAddedNeighbour = true;
                                break;
                            }
                        }

                        if (!hasAddedNeighbour)
                        {
                            
                            // At a dead end, the walk backs up through parents and adds each one
                            // to the path so the hand retraces its steps. For example, A→B→C with
                            // C stuck gives A, B, C, B and then continues from B's next free
                            // neighbour.
                            while(box != null)
                            {
                                var hasAdded = false;
                                foreach (var d in TaskUtils.directions)
                                {
                                    var dir = box.position + d;
                                    if (IsInsideOfTheGrid(dir) && ShouldCheckBoxAt(dir))
                                    {
                                        toBeChecked.Add(new BoxEntry() { position = dir, parent = box });
                                        hasAdded = true;
                                        break;
                                    }
                                }

                                if (hasAdded)
                                {
                                    break;
                                }

                                box = box.parent;


                                if (box != null)
                                {
                                    path.Add(GetBoxAt(box.position).gameObject);
                                }
                            }
                        }
                    }
                }
            }

            // Nothing eligible was reached, for example when every candidate was already visited.
            if (path.Count == 0)
            {
                HandHelper.AnimHelperStop();
                return false;
            }

            Vector3? minPosition = null;
            foreach (GameObject p in path)
            {
                var localPosition = p.transform.localPosition;
                // Keeps a position whenever its x or its y is smaller than the current pick; that
                // pick decides where the grid scrolls.
                if (minPosition == null || localPosition.x < minPosition.Value.x || localPosition.y < minPosition.Value.y)
                {
                    minPosition = localPosition;
                }
            }

            var currentPosition = gridTransformHelper.transform.position;

            bool resetAfter = !HandHelper.isInAutoTest;

            Vector3[] ptharr = new Vector3[path.Count];
            if (minPosition != null)
            {
                // Scrolls instantly so the path's world positions are read at the grid's final
                // placement.
                AdjustScroll(currentPosition, minPosition.Value, true);
            }
            
            for(int i = 0; i < path.Count; i++)
            {
                ptharr[i] = path[i].transform.position;
            }

            var adjustedpos = gridTransformHelper.transform.position;
            // The grid is put back and then tweened to the adjusted placement, so the hand path
            // matches where the cells will be.
            gridTransformHelper.transform.position = currentPosition;

            gridTransformHelper.transform.DOMove(adjustedpos, 0.1f);

            // The hand path runs with 0.1-second steps. Outside auto-tests, the release and press
            // steps are spliced into the middle of the simulated points.
            HandHelper.Instance.AnimHelperPath(ptharr, true, 0.1f, points =>
            {
                if (!resetAfter)
                {
                    return;
                }
                var idx = points.Count / 2;
                foreach (var t in program)
                {
                    points.Insert(idx++, new HandHelper.SimPoint() { moveDuraton = 0.1F, afterActionDelay = 0.1F, action = t });
                }
            });
            return true;
        }
    }
}
