/*
 * Runs a grid snake word game: the snake steps one cell per timer tick, and the player steers it
 * by swipe or arrow keys to eat letter stones that spell each answer of the task in turn. Start
 * checks the task and hands setup to SetAreas, which builds the grid, the snake, the bomb and the
 * start button. Pressing the button sets userCanPlay, and from then on Update handles movement,
 * input and eating every frame. Cell occupancy is shared through gridEmptyIdx and each stone's
 * localScale, which is Vector3.one while a letter is showing; MoveSnake, UpdateGridContent and
 * CutWorm keep that list in step. Completed words and eaten letters add diamonds, and a collision
 * or a stuck snake ends the run through StopPlay, which pays out the score.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Cyvibex.Common;
using Cyvibex.Handlers;
using Cyvibex.L10n;
using Cyvibex.Models;
using Cyvibex.Models.Results;
using Cyvibex.Models.Tasks;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using UnityEngine;
using Random = UnityEngine.Random;
using Resources = UnityEngine.Resources;

namespace Cyvibex.TaskScripts
{
    /// <summary>
    /// Word-collecting snake task; the answers of the TaskChooseAnswers data are the words to
    /// spell, and the session score is kept in diamondsReward.
    /// </summary>
    public class TaskSnakeScript : TaskScript
    {
        /// <summary>
        /// Set in Start from InitCurrentTask. SetAreas rewrites its colNum, rowNum, alphabet and
        /// answers (resized grid, upper-cased text), so later code must read them after that point.
        /// </summary>
        private TaskChooseAnswers task;
        /// <summary>
        /// Only the left button index is used, passed to InputS as an int.
        /// </summary>
        enum MouseButton { Left = 0 }
        private const Ease ANIM_APP = Ease.OutBack; // letters and bombs pop up on the grid

        /// <summary>
        /// Grid headings as CheckDirection and MoveSnake apply them: N decreases the row index, S
        /// increases it, E increases the column and W decreases it. Z matches none of the reversal
        /// checks and is the starting prevDirection, so the first turn is never treated as a
        /// reversal.
        /// </summary>
        enum Direction
        {
            Z = 0,
            N = 1,
            S = 2,
            W = 3,
            E = 4
        }

        /// <summary>
        /// Held by value in the snake field and changed in place through that field, so a statement
        /// such as snake.headIdx.x++ updates the stored state directly; changing a local copy would
        /// lose the write.
        /// </summary>
        struct Snake
        {
            public int length;
            /// <summary>
            /// Count of steps taken; once past 50 it lets UpdateGridContent re-arm the bomb.
            /// </summary>
            public int lifeLength;
            /// <summary>
            /// Step-rate multiplier: the step interval is delay / speed, and each correct letter
            /// multiplies it by 1.01.
            /// </summary>
            public float speed;

            public Direction direction;
            /// <summary>
            /// Heading of the last completed step. UpdateDirection checks reversals against this,
            /// not against the pending heading, so a turn followed by a reversal within one tick is
            /// still refused.
            /// </summary>
            public Direction prevDirection;

            /// <summary>
            /// Every letter eaten, newest first because Update prepends. MoveSnake labels the body
            /// segments from this string.
            /// </summary>
            public string eatenLetters;
            public GameObject head;
            /// <summary>
            /// Cell collider size times 1.04, used to scale the head, the bomb and the body
            /// segments.
            /// </summary>
            public Vector2 headSize;
            public Vector2Int headIdx;
            /// <summary>
            /// Segment objects and their cells share one order, with the tail at the front.
            /// MoveSnake enqueues the cell the head just left and dequeues the tail, and both
            /// queues must always be changed together.
            /// </summary>
            public Queue<GameObject> bodySegments;
            public Queue<Vector2Int> bodyIdxs;
        }

        private Snake snake;
        private GameObject bomb;
        private GameObject grid;
        /// <summary>
        /// Indexed [column][row]. A stone whose localScale is exactly Vector3.one is showing a
        /// letter, while nearZeroVector marks it empty or eaten.
        /// </summary>
        private GameObject[][] gridItems;
        /// <summary>
        /// Cells free for a new letter or the bomb, meaning not holding a letter, the head, a body
        /// segment or the bomb.
        /// </summary>
        private List<Vector2Int> gridEmptyIdx = new List<Vector2Int>();
        /// <summary>
        /// colNum * rowNum after the grid shape is adjusted; the bomb thresholds are fractions of
        /// it.
        /// </summary>
        private int gridItemsCount;
        private ButtonS_UI startButton;
        private tk2dSlicedSprite buttonOverlay;
        /// <summary>
        /// Remaining letters of the active answer. Its first character is the next letter to eat,
        /// and an empty string means every answer is done.
        /// </summary>
        private string currentWord;
        private ISunText wordForCollect;
        private BestResult bestResult;
        /// <summary>
        /// Opening tag with a fixed colour; HighlightCurrentWord strips and reinserts it around the
        /// collected prefix.
        /// </summary>
        private string colorOpenTag = UTextCreate.ColorOpenTag + "#E22100>";
        private string colorCloseTag = UTextCreate.ColorCloseTag;
        /// <summary>
        /// Session score, added by ScoreCount and paid out in RewardIE.
        /// </summary>
        private int diamondsReward;
        private string bestResString = "";
        private CustomParticles pEmitter;
        private TaskChooseAnswersResult result;
        private Vector2 cellSize;
        private tk2dSlicedSprite wordBorder;
        private Color snakeBodyColor = ColorUtils.HexToColor("9D5593");
        private Color snakeBodySdwColor = ColorUtils.HexToColor("CF8A27");
        private Color snakeBodyTextColor = ColorUtils.HexToColor("FFB8F6");
        /// <summary>
        /// Arms the next bomb. It is cleared when a bomb is placed and re-armed only while fewer
        /// than three have been placed and none is on the grid.
        /// </summary>
        private bool canDoBomb = true;
        /// <summary>
        /// (-1,-1) means no bomb is on the grid.
        /// </summary>
        private Vector2Int bombIdx = new Vector2Int(-1, -1);
        private int bombCount = 0;
        /// <summary>
        /// Compared with squared pointer movement, so a drag must exceed about 63 units (63.2
        /// squared is 4000) before it counts as a swipe.
        /// </summary>
        private float moveTreshold = 4000f;
        /// <summary>
        /// Seconds per step at speed 1, set in SetAreas from the difficulty level.
        /// </summary>
        private float delay;
        /// <summary>
        /// Time since the last step; setting it to 10 makes the next frame step at once.
        /// </summary>
        private float time;
        private bool userCanPlay;
        /// <summary>
        /// Set when a letter is eaten and consumed by the next MoveSnake, which then keeps the tail
        /// so the body grows by one segment.
        /// </summary>
        private bool eatSomething;
        /// <summary>
        /// Requests one extra letter in the next refill.
        /// </summary>
        private bool addExtra;
        /// <summary>
        /// Index of the answer being spelled; it is also copied into SelectedAnswCount.
        /// </summary>
        private int currentWordIdx;
        /// <summary>
        /// Point the swipe is measured from. It is reset after each step while the button stays
        /// down, so one long drag can steer again.
        /// </summary>
        private Vector2 firstPos;
        private bool haveTap;
        /// <summary>
        /// True from a press until the next step, letting a release after a long enough drag force
        /// an immediate step.
        /// </summary>
        private bool canSpeedUp;
        private Vector2 deltaPos;

        /// <summary>
        /// Stops before any setup when the task is missing or has no answers or no alphabet,
        /// because later code indexes answers[0] and picks random alphabet letters. Otherwise it
        /// prepares the smoke emitter and lets LoadTaskAreas call SetAreas.
        /// </summary>
        private void Start()
        {
            task = (TaskChooseAnswers) InitCurrentTask();
            if (task == null)
                return;

            if (task.answers.Length == 0)
            {
                Debug.LogWarning("No Answers! , quiting");
                Quit();
                return;
            }

            if (task.alphabet.Length == 0)
            {
                Debug.LogWarning("No alphabet! , quiting");
                Quit();
                return;
            }

            pEmitter = CustomParticles.CreateInstance(transform, "Textures/Particle_smoke");
            pEmitter.PresetSmoke();
            pEmitter.SetColors(ColorUtils.HexToColor("F5CA6B35"), ColorUtils.HexToColor("F4AB3700"));
            LoadTaskAreas(SetAreas);
        }

        /// <summary>
        /// Handles two named areas: "work" gets the best-result counter and sets currentWord, and
        /// "work2" builds the whole game. The work2 branch reads currentWord[0], so it relies on
        /// the "work" entry coming earlier in areasData.
        /// </summary>
        private void SetAreas(Task.Area[] areasData, BoxCollider bkgCollider)
        {
            for (int i = 0; i < areasData.Length; i++)
            {
                if (areasData[i].name == "work")
                {
                    currentWord = task.answers[0].text;
                    bestResString = Localization.Translate("BestResult").Replace(" ", "\n").Replace("_", " ");

                    bestResult = BestResult.Init("0", bestResString,
                        BestResult.Flag.BestResultAtSide | BestResult.Flag.CounterDefault);

                    bestResult.transform.SetParent(oWorkArea.transform);
                    bestResult.transform.localPosition =
                        new Vector3(0, areasData[i].rect.size.y / 2 - bestResult.Size.y / 2 - 2.3f * CyvibexController.padding, -1);
                    bestResult.BackColor = ColorUtils.HexToColor("5B3727");
                }
                else if (areasData[i].name == "work2")
                {
                    // The second area's own sprite is made transparent, leaving only the grid
                    // drawn inside it visible.
                    oWorkArea2.GetComponent<tk2dSlicedSprite>().color = Color.clear;
                    Vector2 areaSize = areasData[i].oArea.GetComponent<BoxCollider>().size;
                    task.alphabet = task.alphabet.ToUpper();

                    // Reshapes the grid toward the area's aspect ratio by at most one step, while
                    // keeping row and column counts within two of each other. For example, 6 by 6
                    // in a 300 by 450 area (ratio 0.67) becomes 5 columns by 7 rows.
                    float areaRatio = areaSize.x / areaSize.y;
                    if (areaRatio < 0.83f && task.rowNum - task.colNum < 2)
                    {
                        task.colNum--;
                        task.rowNum++;
                    }
                    else if (areaRatio > 1.12f && task.colNum - task.rowNum < 2)
                    {
                        task.colNum++;
                        task.rowNum--;
                    }
                    gridItemsCount = task.colNum * task.rowNum;
                    gridItems = CreateGrid(task.colNum, task.rowNum, areasData[i].oArea, areaSize);
                    CreateSnake();

                    // The grid is seeded with the first letter of currentWord plus four random
                    // alphabet letters.
                    string letters = currentWord[0].ToString();
                    for (int j = 0; j < 4; j++)
                    {
                        letters += task.alphabet[Random.Range(0, task.alphabet.Length)].ToString();
                    }

                    UpdateGridContent(letters);

                    // Start buton

                    startButton = ButtonS_UI.CreateButtonS(oWorkArea2.transform, new Vector3(0f, 0f, -50f),
                        CyvibexController.ButtonTypes.NoIcon, new Vector2(100, 100), CyvibexController.ButtonColors.Red,
                        Localization.Translate("Play"), 15, 45);
                    startButton.gameObject.GetComponentInChildren<ISunText>().TextContainerSize = new Vector2(90, 90);
                    // Full-screen dark panel just behind the button (z -49 against -50) that
                    // covers the grid until StartPlay fades it out.
                    buttonOverlay = TaskUtils.CreatePanel(oWorkArea2.transform, new Vector3(0, 0, -49),
                        new Vector2(CyvibexController.ScreenWidth * 1.1f,
                            CyvibexController.ScreenHeight * 2), 1f, CyvibexController.CyvibexColors.BlackTransp).GetComponent<tk2dSlicedSprite>();

                    // Each answer is upper-cased and trimmed to match the upper-cased alphabet,
                    // because eaten letters are compared with it as exact strings.
                    task.AnswerStarsCount = task.answers.Length;
                    for (int j = 0; j < task.answers.Length; j++)
                    {
                        task.answers[j].text = task.answers[j].text.ToUpper().Trim();
                        task.answers[j].isCorrect = true;
                    }

                    if (task.shuffleAnswers)
                        TaskUtils.ShuffleArray(task.answers);

                    // For example, difficulty 3 gives 0.9 seconds per step at base speed.
                    delay = 1.2f - (0.1f * Settings.LevelOfDifficulty);
                    // Keeps only the HelpText and BibleHint hints.
                    task.hintsProp.RemoveAll(p =>
                        p.name != HintsPanel.HintButtonName.HelpText &&
                        p.name != HintsPanel.HintButtonName.BibleHint);
                    
                    result = LessonResult.GetTaskResult(task) as TaskChooseAnswersResult;
                    LoadResult();
                    SetTask();
                }
            }
        }

        /// <summary>
        /// Adds to the score and animates the counter from the old total to the new one over the
        /// given duration.
        /// </summary>
        private void ScoreCount(int addScore, float duration)
        {
            int oldReward = diamondsReward;
            diamondsReward += addScore;
            bestResult.IncreaseCounter(oldReward, diamondsReward, duration);
        }

        /// <summary>
        /// h is the column count and v the row count. Cells are square: the width that fits h
        /// columns is used unless v rows of it would overflow the height. For example, a 400 by 300
        /// area with 5 by 4 cells gives 80, which needs 320 of height, so 75 is used.
        /// </summary>
        private GameObject[][] CreateGrid(int h, int v, GameObject parent, Vector3 sizeToFit)
        {
            Vector2 cellSize = Vector2.zero;
            cellSize.x = sizeToFit.x / h;
            if (cellSize.x * v > sizeToFit.y)
                cellSize.x = sizeToFit.y / v;

            cellSize.y = cellSize.x;
            this.cellSize = cellSize;

            grid = (GameObject) Instantiate(Resources.Load("Prefabs/Tasks/Snake/snakeGameGrid"), parent.transform);

            // The frame grows by the padding on both axes and by the top bar height, and is
            // shifted up by half the bar so the bar sits above the cells.
            float topBarHeight = 52;
            float padding = 2f * CyvibexController.padding;
            Vector2 frameSize = new Vector2(cellSize.x * h + padding, cellSize.y * v + padding + topBarHeight);
            Transform frameT = grid.transform.Find("border");
            frameT.GetComponent<tk2dSlicedSprite>().dimensions = frameSize;
            frameT.localPosition = new Vector3(0, topBarHeight / 2, -5.2f);
            Transform grassT = grid.transform.Find("grass");
            grassT.localPosition = new Vector3(0, frameSize.y / 2 + CyvibexController.padding * 1.65f, -5.5f);
            tk2dSlicedSprite grass = grassT.GetComponent<tk2dSlicedSprite>();
            grass.dimensions = new Vector2(frameSize.x, grass.dimensions.y);

            wordBorder = grid.transform.Find("wordBorder").GetComponent<tk2dSlicedSprite>();
            wordBorder.transform.localPosition = new Vector3(0, frameSize.y / 2, -6);
            wordBorder.dimensions = new Vector2(200, wordBorder.dimensions.y);

            wordForCollect = UTextCreate.CreateUiTextGO(wordBorder.gameObject, "Word");
            wordForCollect.TextContainerSize = new Vector2(0.75f * sizeToFit.x, 60f);
            wordForCollect.FontSize(50f, 30f);
            wordForCollect.color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.White];
            wordForCollect.alignment = TextAnchor.MiddleCenter;
            wordForCollect.transf.localPosition = new Vector3(0f, 0f, -0.5f);

            grid.transform.Find("stones").GetComponent<tk2dTiledSprite>().dimensions =
                new Vector2(cellSize.x * h, cellSize.y * v);

            // Jagged array built by column, so indexes read [x][y].
            GameObject[][] res = new GameObject[h][];
            for (int i = 0; i < h; i++)
            {
                res[i] = new GameObject[v];
            }

            int c = 0;
            // Centre of the top-left cell; rows run downward from it because y is subtracted for
            // each row.
            Vector3 firstCellPos = new Vector3(-cellSize.x * h / 2 + cellSize.x / 2,
                cellSize.y * v / 2 - cellSize.y / 2, -1);
            for (int j = 0; j < v; j++)
            {
                for (int i = 0; i < h; i++)
                {
                    res[i][j] = (GameObject) Instantiate(Resources.Load("Prefabs/Tasks/Snake/stone"), grid.transform);
                    res[i][j].transform.localPosition = new Vector3(cellSize.x * i, -cellSize.y * j, 0f) + firstCellPos;
                    res[i][j].GetComponent<tk2dSlicedSprite>().scale =
                        new Vector3(0.9f * cellSize.x / 80, 0.9f * cellSize.y / 80, 1);
                    res[i][j].name = "item" + c;
                    c++;

                    ISunText letter = UTextCreate.CreateUiTextGO(res[i][j], "letter");
                    letter.TextContainerSize = 0.72f * cellSize;
                    // Every cell gets a random letter but starts at near-zero scale and is listed
                    // as empty, so nothing is visible or edible until UpdateGridContent grows it.
                    letter.text = task.alphabet[Random.Range(0, task.alphabet.Length)].ToString();
                    letter.FontSize(40f, 18f);
                    letter.color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.DarkBrown];
                    res[i][j].transform.localScale = CyvibexController.nearZeroVector;
                    gridEmptyIdx.Add(new Vector2Int(i, j));
                }
            }

            return res;
        }

        /// <summary>
        /// Starts the snake one cell long with no body, facing east, at column colNum/5 and row
        /// rowNum/2 in integer division (column 1, row 3 on a 5 by 7 grid), and takes the head cell
        /// out of the free list. The bomb is created hidden and shrunk, ready for UpdateGridContent
        /// to place.
        /// </summary>
        private void CreateSnake()
        {
            snake.length = 1;
            snake.lifeLength = 0;
            snake.speed = 1;
            snake.eatenLetters = "";
            snake.bodyIdxs = new Queue<Vector2Int>();
            snake.bodySegments = new Queue<GameObject>();
            snake.headIdx = new Vector2Int(Mathf.FloorToInt(task.colNum / 5), Mathf.FloorToInt(task.rowNum / 2));
            gridEmptyIdx.Remove(snake.headIdx);
            Vector2 size = gridItems[snake.headIdx.x][snake.headIdx.y].GetComponent<BoxCollider>().size;
            Vector3 pos = gridItems[snake.headIdx.x][snake.headIdx.y].transform.localPosition;
            snake.headSize = size * 1.04f;

            snake.head = (GameObject) Instantiate(Resources.Load("Prefabs/Tasks/Snake/head"), grid.transform);
            snake.head.transform.localPosition = new Vector3(pos.x, pos.y, -5f);
            snake.head.transform.localScale = new Vector3(snake.headSize.x / 80, snake.headSize.y / 80, 1f);
            snake.direction = Direction.E;
            snake.prevDirection = Direction.Z;
            snake.head.name = "Head";

            bomb = (GameObject) Instantiate(Resources.Load("Prefabs/Tasks/Snake/bomb"), grid.transform);
            bomb.name = "Bomb";
            bomb.GetComponent<tk2dSlicedSprite>().scale = new Vector3(snake.headSize.x / 80, snake.headSize.y / 80, 1);
            bomb.transform.localScale = CyvibexController.nearZeroVector;
            bomb.SetActive(false);
        }

        protected override void OnInterruptHelper()
        {
        }

        /// <summary>
        /// Advances the head one cell per call. If the current heading is blocked, it turns to one
        /// side or the other and retries, and after five attempts it ends the run. The old head
        /// cell goes back to the free list first and is removed again if a body segment fills it.
        /// </summary>
        private void MoveSnake()
        {
            Vector3 cellPos = gridItems[snake.headIdx.x][snake.headIdx.y].transform.localPosition;
            Vector2Int currentHeadIdx = snake.headIdx;
            gridEmptyIdx.Add(currentHeadIdx);
            int iterNum = 0;
            while (true)
            {
                iterNum++;
                // When every option stays blocked for five attempts, the run stops.
                if (iterNum > 5)
                {
                    StopPlay();
                    Debug.Log("SNAKE CAN'T MOVE!!!");
                    return;
                }

                switch (snake.direction)
                {
                    case Direction.E:
                        if (CheckDirection(snake.direction))
                            snake.headIdx.x++;
                        else
                        {
                            // Blocked to the east, it tries south first, then north.
                            // UpdateDirection changes the heading only when that way is open and
                            // is not a reversal, and the loop retries with whatever heading
                            // results.
                            if (!UpdateDirection(Vector2.down))
                                UpdateDirection(Vector2.up);

                            continue;
                        }

                        break;

                    case Direction.W:
                        if (CheckDirection(snake.direction))
                            snake.headIdx.x--;
                        else
                        {
                            // Blocked to the west, it tries north, then south.
                            if (!UpdateDirection(Vector2.up))
                                UpdateDirection(Vector2.down);

                            continue;
                        }

                        break;

                    case Direction.N:
                        if (CheckDirection(snake.direction))
                            snake.headIdx.y--;
                        else
                        {
                            // Blocked to the north, it tries east, then west.
                            if (!UpdateDirection(Vector2.right))
                                UpdateDirection(Vector2.left);

                            continue;
                        }

                        break;

                    case Direction.S:
                        if (CheckDirection(snake.direction))
                            snake.headIdx.y++;
                        else
                        {
                            // Blocked to the south, it tries west, then east.
                            if (!UpdateDirection(Vector2.left))
                                UpdateDirection(Vector2.right);

                            continue;
                        }

                        break;
                }

                break;
            }

            // Recorded only after a real step, so reversal checks use the heading actually
            // travelled.
            snake.prevDirection = snake.direction;
            cellPos = gridItems[snake.headIdx.x][snake.headIdx.y].transform.localPosition;
            Vector2Int newHeadIdx = snake.headIdx;
            gridEmptyIdx.Remove(snake.headIdx);
            snake.lifeLength++;
            snake.head.transform.localPosition = new Vector3(cellPos.x, cellPos.y, -5f);
            var pos = snake.head.transform.position;
            pos.z -= 3f;
            pEmitter.transform.position = pos;
            // A body exists only after the first letter is eaten. The cell just vacated becomes
            // the newest segment; with no pending meal the tail is dropped, so the segment count
            // equals the letters eaten minus any bomb cuts.
            if (snake.eatenLetters.Length > 0)
            {
                snake.bodySegments.Enqueue(CreateSnakeSegment(currentHeadIdx, newHeadIdx));
                snake.bodyIdxs.Enqueue(currentHeadIdx);
                gridEmptyIdx.Remove(currentHeadIdx);
                if (!eatSomething)
                {
                    Destroy(snake.bodySegments.Dequeue(), 0.001f);
                    gridEmptyIdx.Add(snake.bodyIdxs.Dequeue());
                }
                else
                {
                    snake.length++;
                    eatSomething = false;
                }

                // Segments are relabelled on every step, walking the queue from the tail and
                // reading eatenLetters from its start.
                int i = 0;
                foreach (GameObject segment in snake.bodySegments)
                {
                    segment.GetComponentInChildren<ISunText>().text = snake.eatenLetters[i].ToString();
                    i++;
                }
            }

            CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.toggling);
            // CheckFail returns false when the head shares a cell with the body, and that ends the
            // run.
            if (!CheckFail())
                StopPlay();
        }

        /// <summary>
        /// Builds a segment that bridges two neighbouring cells. It is centred halfway between them
        /// and stretched to nearly two cells along the axis of travel, vertically when the column
        /// is unchanged. A darker shadow panel is parented under it, and the label is placed at the
        /// from-cell position before being reparented.
        /// </summary>
        private GameObject CreateSnakeSegment(Vector2Int from, Vector2Int to)
        {
            Vector2 posFrom = gridItems[from.x][from.y].transform.localPosition;
            Vector2 posTo = gridItems[to.x][to.y].transform.localPosition;
            Vector2 pos = Vector3.Lerp(posFrom, posTo, 0.5f);
            Vector2 size = (from.x == to.x)
                ? new Vector2(snake.headSize.x, snake.headSize.y * 2 - 4)
                : new Vector2(snake.headSize.x * 2 - 4, snake.headSize.y);
            GameObject res = TaskUtils.CreatePanel(grid.transform, new Vector3(pos.x - 2, pos.y + 2, -3f), size,
                1, CyvibexController.CyvibexColors.ShadeWhite, 0, CyvibexController.CyvibexColors.Red);
            res.GetComponent<tk2dSlicedSprite>().color = snakeBodyColor;
            res.name = "segment";
            TaskUtils.CreatePanel(res.transform, new Vector3(4f, -5f, 1f), size, 1,
                CyvibexController.CyvibexColors.ShadeWhite, 0, CyvibexController.CyvibexColors.Red).GetComponent<tk2dSlicedSprite>().color = snakeBodySdwColor;

            ISunText letter = UTextCreate.CreateUiTextGO(grid, "letter");
            letter.TextContainerSize = 0.72f * cellSize;
            letter.text = "";
            letter.FontSize(40f, 18f);
            letter.color = snakeBodyTextColor;
            letter.transf.localPosition = new Vector3(posFrom.x - 1, posFrom.y + 1, -4f);
            letter.transf.SetParent(res.transform);
            return res;
        }

        /// <summary>
        /// Shows each given letter on a random free cell, or ends the run when no free cell is
        /// left. When the bomb is armed and the body is long enough, that cell takes the bomb
        /// instead, and i is stepped back so the same letter is still placed on another cell.
        /// </summary>
        private void UpdateGridContent(string lettersToShow)
        {
            Vector2Int idx = new Vector2Int(0, 0);
            for (int i = 0; i < lettersToShow.Length; i++)
            {
                if (gridEmptyIdx.Count == 0)
                {
                    StopPlay();
                    return;
                }

                idx = gridEmptyIdx[Random.Range(0, gridEmptyIdx.Count)];

                gridEmptyIdx.Remove(idx);
                // With 35 cells the body must exceed (int)7.7 = 7 segments. At 8 segments the roll
                // must be above 92, a chance of 7 in 100, and each further segment adds 1 in 100.
                if (canDoBomb && snake.bodyIdxs.Count > (int) (0.22f * gridItemsCount) &&
                    Random.Range(0, 100) > 100 - snake.bodyIdxs.Count)
                {
                    canDoBomb = false;
                    bombIdx = idx;
                    i--;
                    Vector3 pos = gridItems[idx.x][idx.y].transform.localPosition;
                    bomb.transform.localPosition = new Vector3(pos.x + 2, pos.y + 2, -10f);
                    bomb.SetActive(true);
                    bomb.transform.DOScale(Vector3.one, PERCENT_WIDTH_TO_MOVE_IN).SetEase(ANIM_APP);
                    CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.bubbleApear);
                    bombCount++;
                }
                else
                {
                    gridItems[idx.x][idx.y].GetComponentInChildren<ISunText>().text = lettersToShow[i].ToString();
                    // Random.Range(0,5) - 2 clamped to 0..2 picks variant 0 with chance 3 in 5,
                    // and variants 1 and 2 with 1 in 5 each.
                    gridItems[idx.x][idx.y].GetComponent<tk2dSlicedSprite>().SetSprite("letterStone" +
                                                                                       Mathf.Clamp(
                                                                                           Random.Range(0, 5) - 2, 0,
                                                                                           2));

                    gridItems[idx.x][idx.y].transform.DOScale(Vector3.one, PERCENT_WIDTH_TO_MOVE_IN).SetEase(ANIM_APP);

                    CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.bubbleApear);
                }

                // Re-arms the bomb once the body passes (int)(0.41 * cell count) or after 50
                // steps. This happens only with no bomb on the grid and fewer than three placed,
                // so at most three bombs appear in a run.
                if (snake.bodyIdxs.Count > (int) (0.41f * gridItemsCount) || snake.lifeLength > 50)
                {
                    if (bombIdx == new Vector2Int(-1, -1) && bombCount < 3)
                    {
                        canDoBomb = true;
                    }
                }
            }
        }

        /// <summary>
        /// Counts showing cells whose text starts with the letter. Cells at near-zero scale are
        /// skipped, so the cell just eaten is not counted.
        /// </summary>
        private int GetNumberOfRequaredLetter(char letter)
        {
            int res = 0;
            for (int x = 0; x < task.colNum; x++)
            {
                for (int y = 0; y < task.rowNum; y++)
                {
                    if (gridItems[x][y].transform.localScale == Vector3.one &&
                        gridItems[x][y].GetComponentInChildren<ISunText>().text[0] == letter)
                        res++;
                }
            }

            return res;
        }

        /// <summary>
        /// Turns the head toward the larger axis of delta, with positive y meaning north, unless
        /// that is the reverse of the last step or CheckDirection rejects the target cell. Facing
        /// uses sprite scale x (-1 for east, 1 for west) plus a 60-degree tilt for north and south
        /// that keeps the current flip. With doMove set, the next frame steps at once. Returns
        /// whether the heading changed.
        /// </summary>
        private bool UpdateDirection(Vector2 delta, bool doMove = false)
        {
            Direction newDir = Direction.Z;
            if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                newDir = delta.x > 0 ? Direction.E : Direction.W;
            else
                newDir = delta.y > 0 ? Direction.N : Direction.S;

            float rotAng = 0;
            float scale = snake.head.GetComponent<tk2dSlicedSprite>().scale.x;
            bool valid = false;

            switch (newDir)
            {
                case Direction.N:
                    if (snake.prevDirection != Direction.S)
                    {
                        rotAng = 60;
                        valid = true;
                    }

                    break;

                case Direction.S:
                    if (snake.prevDirection != Direction.N)
                    {
                        rotAng = -60;
                        valid = true;
                    }

                    break;

                case Direction.E:
                    if (snake.prevDirection != Direction.W)
                    {
                        rotAng = 0;
                        scale = -1;
                        valid = true;
                    }

                    break;

                case Direction.W:
                    if (snake.prevDirection != Direction.E)
                    {
                        rotAng = 0;
                        scale = 1;
                        valid = true;
                    }

                    break;
            }

            if (valid && CheckDirection(newDir))
            {
                snake.direction = newDir;

                snake.head.transform.localEulerAngles = new Vector3(0, 0, -scale * rotAng);
                snake.head.GetComponent<tk2dSlicedSprite>().scale = new Vector3(scale, 1, 1);
                if (doMove)
                {
                    time = 10f;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// True when the cell distance steps ahead is on the grid and free of body. The tail cell
        /// at the front of bodyIdxs is allowed, because the tail moves away on the same step unless
        /// the snake is growing. Contains runs first, so Peek is never called on an empty queue.
        /// </summary>
        private bool CheckDirection(Direction direction, int distance = 1)
        {
            bool res = true;
            Vector2Int idx = snake.headIdx;
            switch (direction)
            {
                case Direction.N:
                    idx.y = snake.headIdx.y - distance;
                    if (idx.y < 0)
                        res = false;
                    break;

                case Direction.S:
                    idx.y = snake.headIdx.y + distance;
                    if (idx.y > task.rowNum - 1)
                        res = false;
                    break;

                case Direction.E:
                    idx.x = snake.headIdx.x + distance;
                    if (idx.x > task.colNum - 1)
                        res = false;
                    break;

                case Direction.W:
                    idx.x = snake.headIdx.x - distance;
                    if (idx.x < 0)
                        res = false;
                    break;
            }

            if (snake.bodyIdxs.Contains(idx) && idx != snake.bodyIdxs.Peek())
                res = false;

            return res;
        }

        /// <summary>
        /// Returns false, meaning failure, when the head is on any body cell, and true otherwise.
        /// </summary>
        private bool CheckFail()
        {
            foreach (var bodyItem in snake.bodyIdxs)
            {
                if (snake.headIdx == bodyItem)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the colour tags so the collected prefix of the answer is coloured; the close
        /// tag goes at the stripped text length minus the remaining word length. For the answer CAT
        /// with AT left, it goes after C; after a reset to the full word it goes at index 0 and
        /// nothing is coloured.
        /// </summary>
        private void HighlightCurrentWord()
        {
            if (snake.eatenLetters.Length > 0 && wordForCollect.text.Length > 0)
            {
                string str = wordForCollect.text.Replace(colorOpenTag, "").Replace(colorCloseTag, "");
                int insDepth = str.Length - currentWord.Length;
                str = str.Insert(insDepth, colorCloseTag);
                wordForCollect.text = colorOpenTag + str;
            }
        }

        /// <summary>
        /// Removes floor(count * percent) segments from the tail, with percent clamped to 0.1..0.9,
        /// so 9 segments at 0.5 lose 4. Their cells return to the free list, while eatenLetters and
        /// length are left unchanged.
        /// </summary>
        private void CutWorm(float percent)
        {
            if (snake.bodyIdxs.Count > 0)
            {
                int cutId = Mathf.FloorToInt(snake.bodyIdxs.Count * Mathf.Clamp(percent, 0.1f, 0.9f));
                CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.magicMallet);
                for (int i = 0; i < cutId; i++)
                {
                    Destroy(snake.bodySegments.Dequeue(), 0.001f);
                    gridEmptyIdx.Add(snake.bodyIdxs.Dequeue());
                }
            }
        }

        /// <summary>
        /// Short smoke puff at the head, where MoveSnake keeps the emitter.
        /// </summary>
        private IEnumerator SmokeStart()
        {
            pEmitter.Play();
            yield return new WaitForSeconds(0.1f);
            pEmitter.Stop();
        }

        /// <summary>
        /// Each frame while playing, it steps the snake once the time since the last step exceeds
        /// delay / speed, otherwise it reads one input; then it checks the head cell for a letter
        /// or the bomb. A frame with a step returns early, so eating is checked from the next frame
        /// on. Before play starts, only the start button is watched.
        /// </summary>
        private void Update()
        {
            if (!InitBaseTaskUpdate())
                return;

            if (userCanPlay)
            {
                time += Time.deltaTime;
                if (time > delay / snake.speed)
                {
                    time = 0f;
                    MoveSnake();

                    // A roll above 995 out of 0..999, a chance of 4 in 1000 per step, adds one
                    // random letter.
                    if (Random.Range(0, 1000) > 995)
                    {
                        UpdateGridContent(task.alphabet[Random.Range(0, task.alphabet.Length)].ToString());
                    }

                    if (haveTap)
                    {
                        firstPos = InputS.mousePosition;
                    }

                    canSpeedUp = false;
                    return;
                }
                else
                {
                    // Only one input is handled per frame, because the branches are chained with
                    // else.
                    if (InputS.GetMouseButtonDown((int) MouseButton.Left))
                    {
                        haveTap = true;
                        canSpeedUp = true;
                        firstPos = InputS.mousePosition;
                    }
                    else if (InputS.GetMouseButtonUp((int) MouseButton.Left))
                    {
                        haveTap = false;
                        // A release after a long drag, with no step since the press, forces an
                        // immediate step as a speed-up.
                        if (deltaPos.sqrMagnitude > moveTreshold && canSpeedUp)
                            time = 10f;
                    }
                    else if (InputS.GetMouseButton((int) MouseButton.Left) && haveTap)
                    {
                        deltaPos = (Vector2)InputS.mousePosition - firstPos;
                        if (deltaPos.sqrMagnitude > moveTreshold)
                            UpdateDirection(deltaPos);
                    }
                    else if (Input.GetKeyDown(KeyCode.UpArrow))
                        UpdateDirection(Vector2.up, true);
                    else if (Input.GetKeyDown(KeyCode.DownArrow))
                        UpdateDirection(Vector2.down, true);
                    else if (Input.GetKeyDown(KeyCode.LeftArrow))
                        UpdateDirection(Vector2.left, true);
                    else if (Input.GetKeyDown(KeyCode.RightArrow))
                        UpdateDirection(Vector2.right, true);
                }

                Vector2Int headIdx = snake.headIdx;
                // A full-scale stone under the head means a letter not yet eaten.
                if (gridItems[headIdx.x][headIdx.y].transform.localScale == Vector3.one)
                {
                    int reward = 1;
                    string letters = gridItems[headIdx.x][headIdx.y].GetComponentInChildren<ISunText>().text;
                    snake.eatenLetters = letters + snake.eatenLetters;
                    // On every third eaten letter, a roll above 40 (59 in 100) queues an extra
                    // letter, so the grid fills up over time.
                    if (snake.eatenLetters.Length % 3 == 0 && Random.Range(0, 100) > 40)
                        addExtra = true;

                    if (currentWord.Length > 0)
                    {
                        // Matching the next needed letter advances the word. Matching the answer's
                        // first letter instead restarts it from the second letter. Anything else
                        // resets it to the full answer, with a failure sound only when progress
                        // was lost.
                        if (letters == currentWord[0].ToString())
                        {
                            currentWord = currentWord.Substring(1);
                            snake.speed *= 1.01f;
                        }
                        else if (letters == task.answers[currentWordIdx].text[0].ToString())
                        {
                            currentWord = task.answers[currentWordIdx].text.Substring(1);
                            snake.speed *= 1.01f;
                        }
                        else
                        {
                            //onFail
                            if (currentWord.Length < task.answers[currentWordIdx].text.Length)
                                CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.failureClip);
                            
                            currentWord = task.answers[currentWordIdx].text;
                        }

                        HighlightCurrentWord();
                    }

                    // When the whole answer is spelled, the reward is 1 plus its length (4 for
                    // CAT) and the next answer becomes current. After the last answer,
                    // currentWordIdx equals answers.Length, currentWord stays empty and this block
                    // no longer runs.
                    if (currentWord.Length == 0 && currentWordIdx < task.answers.Length)
                    {
                        CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.successClip);
                        reward = 1 + task.answers[currentWordIdx].text.Length;
                        UpdateCurrentWord(++currentWordIdx);
                        // SelectedAnswCount is updated before the base class is notified of the
                        // new answer.
                        SelectedAnswCount = currentWordIdx;
                        NotifyOnNewAnswerGiven();
                    }

                    ScoreCount(reward, 0.5f);
                    StartCoroutine(SmokeStart());
                    eatSomething = true;
                    // Shrinking the stone marks it eaten, so it is not eaten twice and is not
                    // counted by GetNumberOfRequaredLetter.
                    gridItems[headIdx.x][headIdx.y].transform.localScale = CyvibexController.nearZeroVector;
                    // Refills with the next needed letter when fewer than two copies are showing,
                    // otherwise with a random one.
                    letters = (currentWord.Length > 0 && GetNumberOfRequaredLetter(currentWord[0]) < 2)
                        ? currentWord[0].ToString()
                        : task.alphabet[Random.Range(0, task.alphabet.Length)].ToString();
                    if (addExtra)
                    {
                        letters += task.alphabet[Random.Range(0, task.alphabet.Length)].ToString();
                        addExtra = false;
                    }

                    UpdateGridContent(letters);
                }

                // Entering the bomb cell removes the bomb and cuts off half the body.
                if (bomb.activeSelf && headIdx == bombIdx)
                {
                    bomb.SetActive(false);
                    bombIdx = new Vector2Int(-1, -1);
                    CutWorm(0.5f);
                }
            }
            else if (startButton != null && startButton.IsUpCheckOnce)
            {
                StartPlay();
            }
        }

        /// <summary>
        /// Sets the word to the given answer and plays its voiceover if it has one, or clears the
        /// word when the index is out of range. The empty tag pair at the front lets
        /// HighlightCurrentWord strip and reinsert the tags. The border widens to the text width,
        /// at least 150, plus its height, so text 120 wide with height 60 gives 210.
        /// </summary>
        private void UpdateCurrentWord(int wordIdx = -1)
        {
            if (wordIdx > -1 && wordIdx < task.answers.Length)
            {
                currentWord = task.answers[wordIdx].text;
                if (!string.IsNullOrEmpty(task.answers[wordIdx].imageSoundPath))
                    playVoiceover4Answer(task.answers[wordIdx].imageSoundPath);
            }
            else
            {
                currentWord = string.Empty;
            }

            wordForCollect.text = colorOpenTag + colorCloseTag + currentWord;
            Vector2 newSize = new Vector2(((wordForCollect.preferredWidth > 150.0f) ? wordForCollect.preferredWidth : 150.0f) + wordBorder.dimensions.y, wordBorder.dimensions.y);
            DOTween.To(() => wordBorder.dimensions, x => wordBorder.dimensions = x, newSize, PERCENT_WIDTH_TO_MOVE_IN);
        }

        /// <summary>
        /// Shrinks the start button and fades the overlay; play and the first word begin only when
        /// the button tween completes. It also hides a shown done panel, moves the hand helper off
        /// screen and takes the navigation bar out of done-panel mode.
        /// </summary>
        private void StartPlay()
        {
            if (startButton != null)
            {
                startButton.transform.DOScale(CyvibexController.nearZeroVector, PERCENT_WIDTH_TO_MOVE_IN).OnComplete(
                    () =>
                    {
                        startButton.gameObject.SetActive(false);
                        userCanPlay = true;
                        UpdateCurrentWord(currentWordIdx);
                    });
                Color col = buttonOverlay.color;
                col.a = 0;
                DOTween.To(() => buttonOverlay.color, x => buttonOverlay.color = x, col, PERCENT_WIDTH_TO_MOVE_IN)
                    .OnComplete(
                        () => { buttonOverlay.gameObject.SetActive(false); });
            }

            if (DonePanel.IsInstance && DonePanel.Instance.IsPanelShown)
            {
                DonePanel.Instance.HidePanel(0.2f);
                HandHelper.Instance.Show(new Vector3(-CyvibexController.ScreenWidth* 2, 0), Quaternion.identity);
            }

            if (NaviBar.IsInstance)
                NaviBar.Instance.SetDonePanelMode(false);
        }

        /// <summary>
        /// Stops stepping and compares the score with the stored best; a higher score replaces the
        /// counter with a new-record label. The payout runs in RewardIE.
        /// </summary>
        private void StopPlay()
        {
            userCanPlay = false;
            // This local shadows the bestResult field, which is why the lines below use this.
            int bestResult = LessonResult.currentLessonResult.GetTaskBestResult(task.taskId);
            if (diamondsReward > bestResult)
            {
                this.bestResult.transform.localScale = CyvibexController.nearZeroVector;
                this.bestResult.transform.DOScale(Vector3.one * 0.65f, PERCENT_WIDTH_TO_MOVE_IN);
                this.bestResult.Flags = BestResult.Flag.CounterDefault;
                this.bestResult.CounterText = Localization.Translate("newrecord") + "! " + diamondsReward;
                CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.newRecord);
            }

            StartCoroutine(RewardIE());
        }

        /// <summary>
        /// After 0.1 seconds it adds the score to the current language totals and the diamond
        /// panel, then waits 1.5 seconds before reporting the task as answered.
        /// </summary>
        private IEnumerator RewardIE()
        {
            yield return new WaitForSeconds(0.1f);
            Scores.currLangScores.CurrentLangTotalAdditionalScore += diamondsReward;
            DiamondScorePanel.Instance.AddAdditionalScore(diamondsReward);
            yield return new WaitForSeconds(1.5f);
            NotifyOnNewAnswerGiven(true);
            yield return null;
        }

        protected override bool AnimHelper()
        {
            if (!base.AnimHelper())
                return false;

            return true;
        }

        /// <summary>
        /// Stops the smoke and reward coroutines together with the task.
        /// </summary>
        protected override void OnDestroyTask()
        {
            base.OnDestroyTask();
            StopAllCoroutines();
        }

        /// <summary>
        /// Skipped in preview mode or before loading. A run that completed no answer is marked
        /// FullyViewed unless it is already Completed, and the session score is stored as
        /// currentBestResult.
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

            var currResult = LessonResult.GetTaskResult(task) as TaskChooseAnswersResult;
            if (currResult == null)
                currResult = new TaskChooseAnswersResult(task.taskId);

            if (task.answers == null)
                return;

            if (currentWordIdx == 0 && currStatus < Models.Results.TaskResult.Status.Completed)
            {
                currStatus = Models.Results.TaskResult.Status.FullyViewed;
            }

            currResult.currentBestResult = diamondsReward;

            SaveCurrentResult(currResult);
        }

        /// <summary>
        /// Appends the stored best score to the label; SetAreas calls this after the counter has
        /// been created.
        /// </summary>
        private void LoadResult()
        {
            if (bestResult != null)
                bestResult.BestResultText = bestResString + ": " +
                                            LessonResult.currentLessonResult.GetTaskBestResult(task.taskId);
        }
    }
}
