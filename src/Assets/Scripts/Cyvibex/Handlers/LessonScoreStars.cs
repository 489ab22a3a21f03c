/*
 * Builds and runs the lesson's task navigation strip. It shows one round marker for each
 * star-bearing task, lays the markers out in rows joined by coloured lines, and can add a slide-in
 * panel of bonus-task markers. CreateInstance adds the component and runs CreateObj once;
 * CreateObj lays out the markers and then calls SetScoreStar, which paints each marker from its
 * task result and decides which markers can be clicked, and RefreshStars repeats that painting
 * later. Marker clicks go through ButtonS callbacks into lesson navigation, while Update handles
 * dragging of the bonus panel and a timed hand hint that points at the next unfinished task.
 * Marker indices and lesson task indices are linked through tasksHasStars and the taskIdxs table,
 * which every highlighting method relies on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Cyvibex.Common;
using Cyvibex.L10n;
using Cyvibex.Utils;
using Cyvibex.Models.Tasks;
using Cyvibex.Models.Results;
using Cyvibex.TaskScripts.Common;


namespace Cyvibex.Handlers{
    
    public class LessonScoreStars : CyvibexController {
        #region VIEW

        /// <summary>
        /// Template marker made from the navigation item prefab. It is passed to
        /// CreatePrefabsInArea for the strip, cloned for the bonus markers, and destroyed at the
        /// end of CreateObj.
        /// </summary>
        GameObject prefScoreStar = null;
        Lesson lesson = null;
        /// <summary>
        /// Marker objects in left-to-right, row-by-row order. Marker i belongs to the lesson task
        /// whose index is tasksHasStars[i]. Null until CreateObj builds them.
        /// </summary>
        public GameObject[] scoreStars = null;
        /// <summary>
        /// Round highlight shown behind a marker. It is kept at near-zero scale while hidden and
        /// grown to full scale by SetZoomEffectForStar.
        /// </summary>
        GameObject selector;
        /// <summary>
        /// Markers of the bonus panel. This array is non-null only after the panel is built, and
        /// that is what switches on drag handling in Update.
        /// </summary>
        GameObject[] optStars;
        
        private Vector3 posMouse;
        private bool isLoaded;
        private bool _pause;
        private GameObject scoreResults; //контейнер для всех оценок
        /// <summary>
        /// Filled by UpdateTaskMarkerWithTask with the strip markers whose task is done, in strip
        /// order. It is cleared at the start of every SetScoreStar pass.
        /// </summary>
        List<GameObject> lstStarsWithScore = new List<GameObject>();

        private Vector2 _size;
        /// <summary>
        /// Local x targets of the bonus panel tweens, both set in CreateOptionalTasksPanel.
        /// </summary>
        private float shownPanelXpos;
        private float hiddenPanelXpos;
        private bool dragBegan;
        private bool isDragging;
        private float dragObjShiftPosX;
        /// <summary>
        /// Pointer travel from the press point, positive when the pointer moved left. Its sign on
        /// release decides whether the panel opens or closes.
        /// </summary>
        private float mouseDragShiftX;
        private float mouseDragStartedPosX;
        /// <summary>
        /// Lesson task indices of the tasks that get a marker, in marker order, so it runs parallel
        /// to scoreStars.
        /// </summary>
        private int[] tasksHasStars;
        private GameObject optionalTasksPanel;
        
        /// <summary>
        /// Easing used by both the open and the close tween of the bonus panel.
        /// </summary>
        public DG.Tweening.Ease easeTest = DG.Tweening.Ease.InOutSine;

        public int scoreStarsCount{
            get {
                if (scoreStars != null) {
                    return scoreStars.Length;
                }else {
                    return 0;
                }                
            }
        }

        /// <summary>
        /// Area size after the 93% width trim, set when the strip is first built.
        /// </summary>
        public Vector2 Size {
            get {
                return _size;
            }
        }

        /// <summary>
        /// Position state of the bonus panel: the moving values are set when a tween starts, and
        /// the resting values in that tween's completion callback.
        /// </summary>
        public enum State
        {
            Hidden,
            Showing,
            Shown,
            Hiding
        }

        [HideInInspector]
        public State state = State.Hidden;

        public bool isDisplayLessonInfo;

        /// <summary>
        /// Trims the width to 93% before layout, so a 1000 x 200 area becomes 930 x 200 for both
        /// the layout and Size. isDisplayLessonInfo is assigned after CreateObj, so only code that
        /// runs later, such as the hint logic, sees it.
        /// </summary>
        public static LessonScoreStars CreateInstance(Transform parentTrf, bool isDisplayLessonInfo, bool pause, bool isOptPanel, Vector2 starsAreaSize, Vector3 localPos)
        {
            GameObject go = new GameObject("LessonScoreStars");
            go.transform.SetParent(parentTrf);
            go.transform.localPosition = localPos;
            LessonScoreStars los = go.AddComponent<LessonScoreStars>();
            los.CreateObj(pause, isOptPanel, starsAreaSize * new Vector2(0.93f, 1));
            los.isDisplayLessonInfo = isDisplayLessonInfo;
            return los;
        }

        /// <summary>
        /// Icon names stored in ItemAnim.tag1. Gold marks a done task, gray a task that can be
        /// opened, and frame a task that stays locked until the marker before it is done.
        /// </summary>
        private string iconGray = "icon-star-gray";
        private string iconFrame = "icon-star-frame";
        private string iconGold = "icon-star-gold";

        /// <summary>
        /// Lesson task index last opened or highlighted from the strip, -1 for none. Clicking that
        /// same marker again zooms the selector instead of navigating.
        /// </summary>
        private int taskIdxLast = -1;

        /// <summary>
        /// Local z of the selector, used both when it is parked and when it zooms to a marker.
        /// </summary>
        public float selectorZPos = -0.5f;
        
        /// <summary>
        /// One drawn row: the first marker index, how many markers it holds, and the line joining
        /// them, which SetScoreStar recolours.
        /// </summary>
        private struct RowInfo {
            public int startFromIdx;
            public int count;
            public LineRenderer lineRenderer;
        }
        
        List<RowInfo> rowInfo = new List<RowInfo>();

        /// <summary>
        /// Marker of the current task, set by SetEffectForCurrentTaskStar; the hand hint avoids
        /// pointing at it.
        /// </summary>
        private int selectedIdx = -1;
        private int iFirstNotDoneTaskIdLast = -1;
        
        /// <summary>
        /// Maps a lesson task index to its marker index. It is rebuilt on every SetScoreStar pass
        /// and is used by every lookup that starts from a task index.
        /// </summary>
        Hashtable taskIdxs = new Hashtable();
                
        public bool IsLoaded(){
            return isLoaded;
        }

        public List<GameObject> GetStarsObjWithScore () {
            return lstStarsWithScore;
        }

        /// <summary>
        /// Stores the flag, and pushes it to each marker button only once the strip is loaded. The
        /// call made inside CreateObj happens while isLoaded is still false, so there it only sets
        /// the flag that SetScoreStar then reads to decide on the ping-pong.
        /// </summary>
        public void SetPauseStar(bool enable){
            _pause = enable;
            if(scoreStars != null && isLoaded){
                for(int i = 0; i < scoreStars.Length; i++){
                    scoreStars[i].GetComponent<ButtonS>().IsPaused = enable;
                }
            }
        }

        void Update(){
            // Nothing runs while the loading indicator is up, before SetScoreStar has finished, or
            // while paused; this also holds back the hand hint.
            if(mainScript.IsLoadingIndicatorActive() || !isLoaded || _pause) return;
              if(optStars != null){
                  optionalTaskPanelDrag();
              }
              AnimHelperUpdate();
        }

        /// <summary>
        /// Drags the bonus panel horizontally with the pointer. On release it tweens the panel
        /// fully open or fully closed, depending on the direction of the last movement.
        /// </summary>
        private void optionalTaskPanelDrag(){
            posMouse = InputS.mousePosition;
            if (Input.GetMouseButtonDown(0)) {
                // All hits are scanned, so a press on the panel or its tab icon counts even when
                // another collider lies in front. Any running panel tween is killed so it does not
                // fight the drag.
                RaycastHit[] hit = Physics.RaycastAll(Camera.main.ScreenPointToRay(posMouse), 1000f);
                if (hit.Length != 0) {
                    foreach (RaycastHit h in hit) {
                        if (h.collider.name.IndexOf("optionalTasksPanel") > -1 || h.collider.name.IndexOf("optIcon") > -1) {
                            mouseDragStartedPosX = posMouse.x;
                            dragObjShiftPosX = posMouse.x - optionalTasksPanel.transform.position.x;
                            dragBegan = true;
                            optionalTasksPanel.transform.DOKill();
                            break;
                        }
                    }
                }
            } 
            
            // On release, a positive shift (pointer moved left) tweens the panel to shownPanelXpos
            // and a negative shift tweens it to hiddenPanelXpos, each over 0.3 s. A zero shift
            // leaves the panel where it is.
            if (Input.GetMouseButtonUp(0)) {
                if (dragBegan) {
                    if (mouseDragShiftX > 0) {
                        //the panel opens
                        state = State.Showing;
                        optionalTasksPanel.transform.DOLocalMoveX(shownPanelXpos, 0.3f).SetEase(easeTest).OnComplete(()=> { state = State.Shown; });
                    }
                    if (mouseDragShiftX < 0) {
                        //the panel closes
                        state = State.Hiding;
                        optionalTasksPanel.transform.DOLocalMoveX(hiddenPanelXpos, 0.3f).SetEase(easeTest).OnComplete(()=> { state = State.Hidden; });
                    }
                    mouseDragStartedPosX = posMouse.x;
                    dragBegan = false;
                    if (isDragging)                    
                        isDragging = false;
                }
            } else {
                if (dragBegan) { 
                    // Example: pressed at x = 800 and now at 700 gives a shift of 100, so
                    // releasing at this point opens the panel.
                    mouseDragShiftX = mouseDragStartedPosX - posMouse.x;
                    // Movement under a tenth of padding is ignored, so a plain tap does not move
                    // the panel. The panel follows the pointer only while its local x is right of
                    // minus half a screen width, and it keeps the grab offset taken on press.
                    if (Mathf.Abs(mouseDragShiftX) > padding * 0.1f) {
                        if (optionalTasksPanel.transform.localPosition.x > -ScreenWidth / 2) {
                            isDragging = true;
                            optionalTasksPanel.transform.position = new Vector3(posMouse.x - dragObjShiftPosX, optionalTasksPanel.transform.position.y, optionalTasksPanel.transform.position.z);
                        }
                    }
                } 
            }
        }

        /// <summary>
        /// Builds the strip. A stored jump target that is not in this lesson is dropped first. With
        /// no star-bearing tasks it returns before SetScoreStar, leaving isLoaded false, so Update
        /// stays idle for this component.
        /// </summary>
        private void CreateObj(bool pause, bool isOptPanel, Vector2 starsAreaSize){
            jumpingToTask = false;
            isLoaded = false;
            lesson = _LessonScene.lesson;
            if (jumpToTaskId > 0 && lesson.GetTaskIdxByTaskId(jumpToTaskId) == -1) {
                jumpToTaskId = 0;
            }
            int starsCount = 0;
            Transform trf = null;
            GameObject scoreStarsArea = null;
            if (scoreResults == null) {
                //генерация звезд в первый раз
                scoreResults = new GameObject("oScoreStars");
                scoreResults.transform.parent = base.gameObject.transform;
                scoreResults.transform.localPosition = Vector3.zero;

                tasksHasStars = Task.GetTaskHasStarIdxs(this.lesson.showCantReadHiddenTasks);
                starsCount = tasksHasStars.Length;
                if (starsCount == 0) {
                    return;
                }
                // Example: 7 stars are laid out as 8 cells, but only starsCount markers are
                // created, so the spare cell stays empty.
                int tempStarsCount = starsCount % 2 != 0 ? starsCount + 1 : starsCount; //добавляем один, чтобы получилось четное число
                Color spriteColor = Color.clear;
                                
                GameObject objPref = (GameObject)Resources.Load("Prefabs/Common/Panel");

                scoreStarsArea = Cyvibex.TaskScripts.Common.TaskUtils.CreateArea(objPref, "scoreStarsArea", base.gameObject, 0f, starsAreaSize, spriteColor);
                _size = starsAreaSize;
                scoreStarsArea.GetComponent<tk2dSlicedSprite>().SetSprite("panelCircle");

                Vector2 size = new Vector2(0.44f / safeAspect * ScreenWidth * 0.01f * 15, ScreenHeight * 0.01f * 10); //15*10 мерял фотошопом для ipad 3

                Vector2 starsMatrix = Cyvibex.TaskScripts.Common.TaskUtils.GetOptimalColRowCount(scoreStarsArea.GetComponent<BoxCollider>().size, size, tempStarsCount, false, false);

                int rows = (int)starsMatrix.y;
                int columns = (int)starsMatrix.x;

                // Up to 12 cells (10 on narrower aspect ratios) go in a single row. Above that,
                // the row count from GetOptimalColRowCount is kept and the columns are recomputed
                // from it: 16 cells in 3 rows give 16/3 + 16%3 = 5 + 1 = 6 columns, and in 2 rows
                // give 8 + 0 = 8.
                int maxColumnsForAR = safeAspect > 0.55f ? 12 : 10;

                if(tempStarsCount <= maxColumnsForAR){
                    rows = 1;
                    columns = tempStarsCount;
                }else{
                    columns = (tempStarsCount / rows) + (tempStarsCount % rows);
                }
                prefScoreStar = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Common/TaskLineNavigationItem"));
                // The selector starts at near-zero scale, which keeps it out of sight until a
                // zoom.
                selector = Cyvibex.TaskScripts.Common.TaskUtils.CreateCustomPanel(base.transform, Vector3.zero, new Vector2(100, 100), "circleR40", 1f);
                selector.name = "Selector";
                var spr = selector.GetComponent<tk2dSlicedSprite>();
                spr.SetBorder(0f, 0f, 0f, 0f);
                spr.color = ColorUtils.cyvibexColors[CyvibexColors.TaskUncovered];
                selector.transform.localScale = nearZeroVector;
                prefScoreStar.AddComponent<ButtonS>();
                // Each marker's button id is its marker index, which is what OnScoreStarClick
                // receives.
                scoreStars = Cyvibex.TaskScripts.Common.TaskUtils.CreatePrefabsInArea(prefScoreStar, null, scoreStarsArea, starsCount, columns, rows, size, -5f, false, Vector3.zero, Cyvibex.TaskScripts.Common.TaskUtils.Anchor.MiddleCenter, false, true);
                for (int i = 0; i < scoreStars.Length; i++) {
                    var bs = scoreStars[i].GetComponent<ButtonS>();
                    bs.Id = i;
                    bs.SubscribeOnButtonClick(OnScoreStarClick);
                }
                scoreStarsArea.transform.SetParent(scoreResults.transform);
                scoreStarsArea.transform.localPosition = Vector3.zero;
                trf = scoreStarsArea.transform;
            } else {
                if (!scoreResults.activeSelf) {
                    scoreResults.SetActive(true);
                }
            }
            
            //рисование звезд в контейнере
            bool oneStarsLine = false;
            if (scoreStars.Length != 0) {

                // Strips with more than 20 markers get thinner outlines.
                var outlineWidth = scoreStars.Length > 20 ? 4 : 5;
                
                float xOffsetBetweenLines = scoreStars[0].GetComponent<tk2dSlicedSprite>().dimensions.x;
                // The selector is made twice the size of a marker.
                selector.GetComponent<tk2dSlicedSprite>().dimensions = 2f * scoreStars[0].GetComponent<tk2dSlicedSprite>().dimensions;
                Lesson lesson = _LessonScene != null ? _LessonScene.lesson : null;
                
                List<Vector3> points = new List<Vector3>();
                int currRow = 1;
                int toShiftRowNum;
                int fromIdx;
                int countToHereFromIdx = 0;
                RowInfo rowInfoItem;
                Vector3 p;
                float ypos = scoreStars[0].transform.localPosition.y;

                // Highest point value among the star tasks. Markers whose task reaches it get the
                // half-scale star icon, except in the ElriRa flavor; animated stories get the play
                // icon instead. A maximum of 0 gives no marker the star icon.
                float maxPoints = 0;//max from DoneTasks
                if (lesson != null) {
                    for (int i = 0; i < tasksHasStars.Length; i++) {
                        Task t = lesson.GetTaskByIndex(tasksHasStars[i]);
                        if (t != null) {
                            if (t.points > maxPoints) {
                                maxPoints = t.points;
                            }
                        }
                    }
                }

                for (int i = 0; i < scoreStars.Length; i++) {
                    
                    var starIcon = scoreStars[i].transform.Find("icon");
                    
                    // Each marker's own width sets its outline radius, which is half that width.
                    xOffsetBetweenLines = scoreStars[i].GetComponent<tk2dSlicedSprite>().dimensions.x;
                    
                    Task task = null;
                    
                    if (lesson != null) {
                        task = lesson.GetTaskByIndex(tasksHasStars[i]);
                    }

                    if (task != null){
                        if (task.isAnimatedStory) {
                            var spr = starIcon.GetComponent<tk2dSprite>();
                            spr.SetSprite("playIcon");
                            spr.color = ColorUtils.cyvibexColors[CyvibexColors.ThumbBorder];
                        } else if (AppConfig.flavor != AppConfig.Flavor.ElriRa) {
                            if (maxPoints > 0 && task.points == maxPoints) {
                                var spr = starIcon.GetComponent<tk2dSprite>();
                                spr.SetSprite("starIcon");
                                spr.color = ColorUtils.cyvibexColors[CyvibexColors.ThumbBorder];
                                spr.scale *= 0.5f;
                            }
                        }
                        
                    }
                    
                    DrawingUtils.DrawCircle(scoreStars[i], xOffsetBetweenLines * 0.5f, ColorUtils.cyvibexColors[CyvibexColors.TaskUncovered], outlineWidth);
                    // A change of local y means this marker starts a new row, so the points
                    // gathered so far are closed off as the previous row. Example: with two rows
                    // of 5, the first row closes at i = 5 with startFromIdx 0 and count 5, and the
                    // last row is recorded after the loop with startFromIdx 10 - 5 = 5 and count
                    // 5.
                    if (scoreStars[i].transform.localPosition.y != ypos) {
                        //рисуем линнию
                        GameObject line = new GameObject("LineRow" + currRow.ToString());
                        line.transform.SetParent(scoreStarsArea != null ? scoreStarsArea.transform : base.gameObject.transform);
                        line.transform.localPosition = Vector3.zero;
                        if (oneStarsLine) {
                            //сдвиг первой или последней станции в зависимости от того в каком ряду станок больше
                            toShiftRowNum = currRow % 2 == 0 ? 0 : points.Count - 1;
                            p = points[toShiftRowNum];
                            p.x += 0.9f * (toShiftRowNum > 0 ? xOffsetBetweenLines : - xOffsetBetweenLines);
                            points[toShiftRowNum] = p;
                        }
                        rowInfoItem.startFromIdx = i - countToHereFromIdx;
                        rowInfoItem.count = countToHereFromIdx;
                        rowInfoItem.lineRenderer = DrawingUtils.DrawLine(line, points, ColorUtils.cyvibexColors[CyvibexColors.TaskUncovered], outlineWidth);
                        rowInfo.Add(rowInfoItem);
                        countToHereFromIdx = 0;
                        points.Clear();
                        currRow++;
                        ypos = scoreStars[i].transform.localPosition.y;
                    }
                    countToHereFromIdx++;
                    if (oneStarsLine) {
                        //сдвиг станции на пол радиуса в случае, если количество станций на линии нечетное число
                        p = scoreStars[i].transform.localPosition;
                        p.x += scoreStars.Length % 2 == 0 ? currRow % 2 == 0 ? xOffsetBetweenLines / 2 : -xOffsetBetweenLines / 2 : 0;
                        scoreStars[i].transform.localPosition = p;
                    }
                    points.Add(new Vector3(scoreStars[i].transform.localPosition.x, scoreStars[i].transform.localPosition.y, -0.1f));
                }
                if (oneStarsLine && currRow > 1) {
                    //сдвиг первой или последней станции в зависимости от того в каком ряду станок больше
                    toShiftRowNum = currRow % 2 == 0 ? 0 : points.Count - 1;
                    p = points[toShiftRowNum];
                    p.x += 0.9f * (toShiftRowNum > 0 ? xOffsetBetweenLines : - xOffsetBetweenLines);
                    points[toShiftRowNum] = p;
                }
                rowInfoItem.startFromIdx = scoreStars.Length - countToHereFromIdx;
                rowInfoItem.count = countToHereFromIdx;
                // The last row's line is drawn on the area itself rather than on a separate
                // LineRow object.
                rowInfoItem.lineRenderer = DrawingUtils.DrawLine(scoreStarsArea != null ? scoreStarsArea : base.gameObject, points, ColorUtils.cyvibexColors[CyvibexColors.TaskUncovered], outlineWidth);
                rowInfo.Add(rowInfoItem);
                selector.transform.SetParent(scoreStarsArea.transform);
                // The selector is parked on the first marker.
                selector.transform.localPosition = new Vector3(scoreStars[0].transform.localPosition.x, scoreStars[0].transform.localPosition.y, selectorZPos);
            }

            SetPauseStar(pause);
            SetScoreStar(tasksHasStars);
            // trf is set only when the strip was built in this call, so the bonus panel is created
            // only together with that build.
            if (trf != null && isOptPanel) {
                SetOptionalTasksPanel(trf.GetComponent<BoxCollider>().size.y);
            }
            // The template is destroyed only after CreateOptionalTasksPanel has run, because that
            // method clones it for the bonus markers.
            UnityEngine.Object.Destroy(prefScoreStar);
        }
        
        /// <summary>
        /// Appends a click record to the current task's history string when the given index is not
        /// the current task. It records the task id if a task exists at that index, and the raw
        /// index otherwise. Nothing happens when no task script is running.
        /// </summary>
        private void SetEvent (int taskIdx) {
            Task curTask = lesson.CurrentTaskScript?.CurrentTask;
            if (curTask != null) {
                Task historyTask = lesson.GetTaskByIndex(taskIdx);
                if (lesson.GetCurrentTaskIndex() != taskIdx) {
                    if (historyTask != null) {
                        curTask.historyStr += "PointClick_id_" + historyTask.taskId + ";";
                    } else {
                        curTask.historyStr += "PointClick_idx_" + taskIdx + ";";
                    }
                }
            }
        }
        
        /// <summary>
        /// A marker opens its task if it is selectable and does not carry the locked frame icon, or
        /// in developer mode. Clicking a different task navigates, highlights the marker and logs
        /// the click; clicking the last opened one again moves the selector onto it. Locked markers
        /// shake instead.
        /// </summary>
        private void OnScoreStarClick(int starIdx) {
            var anim = scoreStars[starIdx].GetComponent<ItemAnim>();
            if (anim.tag1 != iconFrame && anim.isSelected || Settings.DeveloperMode) {
                int taskIdx = anim.itemId;
                if (taskIdx != taskIdxLast) {
                    _LessonNavigation.GoToTask(taskIdx, true, true);
                    taskIdxLast = taskIdx;
                    SetOutlineOfStarByIdx(starIdx);
                    SetEvent(starIdx);
                } else {
                    SetZoomEffectForStar(taskIdx);
                }
             } else {
                // DOComplete finishes any running shake first, so repeated taps start from the
                // rest scale; the completion callback then restores a scale of exactly one.
                scoreStars[starIdx].transform.DOComplete();
                scoreStars[starIdx].transform.DOShakeScale(0.6f, 1, 10, 90, true).OnComplete(() => { scoreStars[starIdx].transform.localScale = Vector3.one; });
            }
        }

        /// <summary>
        /// Bonus markers check only the icon tag. itemId holds the lesson task index that was set
        /// when the panel was built.
        /// </summary>
        private void OnOptionalScoreStarClick(int starIdx) {
            var anim = optStars[starIdx].GetComponent<ItemAnim>();
            if (anim.tag1 != iconFrame || Settings.DeveloperMode) {
                _LessonNavigation.GoToTask(anim.itemId, true, true);
            } else {
                optStars[starIdx].transform.DOComplete();
                optStars[starIdx].transform.DOShakeScale(0.6f, 1, 10, 90, true).OnComplete(() => { optStars[starIdx].transform.localScale = Vector3.one; });
            }
        }

        /// <summary>
        /// Из-за объединения первого экрана урока с панелью заданий для оптимизации загрузки
        /// необходимо создавать панель с заданиями в ожидании лоадинга, иначе панель может не появиться вовсе
        /// а времени на её ленивую инициалицазию будет тратиться лишнее
        /// </summary>
        public void RefreshStars(Transform parentTrf, Vector3 starsAreaLocalPos, bool isPause) {
            // Reparents the existing strip and repaints it from current results. Resetting
            // taskIdxLast lets the next click on any marker navigate.
            base.transform.SetParent(parentTrf);
            base.transform.localPosition = starsAreaLocalPos;
            SetPauseStar(isPause);
            SetScoreStar(tasksHasStars);
            taskIdxLast = -1;
        }

        private void SetOptionalTasksPanel(float scoreStarsAreaHeight){
            optionalTasksPanel = CreateOptionalTasksPanel(scoreStarsAreaHeight);
        }

        public bool isFadeColor = false;
        public bool isOutlineFadeColor = false;

        /// <summary>
        /// Builds the bonus panel: a translucent strip above the navigation bar, as tall as the
        /// marker area plus the tab icon. It holds a small marker for each visible optional task
        /// and is then parked off screen to the right.
        /// </summary>
        private GameObject CreateOptionalTasksPanel(float scoreStarsAreaHeight){
            var t = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Tasks/Common/prefOptTaskIcon"));
            t.name = "optIcon";            
            var size = t.GetComponent<tk2dSlicedSprite>().dimensions;
            // A 4 x 4 texture of black at 60% alpha, point-filtered, stretched over the panel
            // quad.
            Texture2D tex = new Texture2D(4, 4);
            tex.filterMode = FilterMode.Point;
            Color[] pixels = new Color[4 * 4];
            for (int i = 0; i < pixels.Length; i++) {
                pixels[i] = new Color(0f, 0f, 0f, 0.6f);
            }
            tex.SetPixels(pixels);
            tex.Apply();
            float pw = scoreStarsAreaHeight + padding + size.y;
            var optionalTasksPanelSize = new Vector2(ScreenWidth + padding, pw);
            var optionalTasksPanel = TaskUtils.CreateSpriteQuad(tex, optionalTasksPanelSize);
            optionalTasksPanel.name = "optionalTasksPanel";
            optionalTasksPanel.transform.SetParent(scoreResults.transform);

            // Puts the panel's bottom edge on the navigation bar: the centre y is minus half the
            // screen height, plus the bar height, plus half the panel height.
            var yPos = - ScreenHeight / 2 + GetNaviBarHeight() + pw / 2;
            optionalTasksPanel.transform.localPosition = new Vector3(0, yPos,  -10);
            optionalTasksPanel.AddComponent<BoxCollider>().size = optionalTasksPanelSize;
            t.transform.SetParent(optionalTasksPanel.transform);
            // The tab icon is centred on the panel's left edge at its top. Its name, like the
            // panel's, is what the drag raycast looks for.
            t.transform.localPosition = new Vector3(- optionalTasksPanelSize.x / 2, optionalTasksPanelSize.y / 2 - size.y / 2, -10);

            ISunText panelText = UTextCreate.CreateUiTextGO(optionalTasksPanel, "panelText", true);
            panelText.alignment = TextAnchor.MiddleCenter;
            panelText.TextContainerSize = new Vector2(ScreenWidth - size.x, size.y * 0.5f);
            panelText.rectTransform.localPosition = new Vector3(0f + padding, t.transform.localPosition.y, -1);
            panelText.FontSize(40, 15);
            panelText.SetShadow(ColorUtils.cyvibexColors[CyvibexColors.Black], new Vector2(0f, 0f));
            panelText.color = ColorUtils.cyvibexColors[CyvibexColors.White];
            panelText.text = Localization.Translate("BonusGame");

            // Counted first so that optStars can be sized exactly.
            int optStarsQty = 0;
            for (int i = 0; i < lesson.TaskCount; i++) {
                Task taskItem = lesson.GetTaskByIndex(i);
                if (taskItem.isOptional && taskItem.isVisible) {
                    optStarsQty++;
                }
            }

            optStars = new GameObject[optStarsQty];
            int epsShift = -1;
            int lastStarIdx = -1;
            int optIdx = 0;
            float optScale = 0.4f;

            for (int i = 0; i < lesson.TaskCount; i++) {
                
                Task taskItem = lesson.GetTaskByIndex(i);

                // lastStarIdx is the marker index of the most recent star task seen. Each bonus
                // marker is therefore placed half a collider height plus padding above the strip
                // marker that precedes it, at 40% of that marker's scale.
                if (taskItem.HasStar) {
                    lastStarIdx++;
                } else if (taskItem.isOptional && taskItem.isVisible) {
                    optStars[optIdx] = GameObject.Instantiate(prefScoreStar);
                    optStars[optIdx].transform.SetParent(optionalTasksPanel.transform);

                    var refStarScale = scoreStars[lastStarIdx].GetComponent<tk2dBaseSprite>().scale.x;
                    optStars[optIdx].GetComponent<tk2dBaseSprite>().scale = Vector3.one * refStarScale * optScale;

                    BoxCollider bc = optStars[optIdx].GetComponent<BoxCollider>();
                    bc.size = scoreStars[lastStarIdx].GetComponent<BoxCollider>().size;
                    Vector3 pos = scoreStars[lastStarIdx].transform.position;
                    pos.y += scoreStars[lastStarIdx].GetComponent<BoxCollider>().size.y / 2 + padding;
                    optStars[optIdx].transform.position = pos;

                    var zPos = optStars[optIdx].transform.localPosition;
                    zPos.z = -1;

                    // When the previous bonus marker sat above the same strip marker, this one is
                    // shifted right by one scaled collider width plus padding.
                    if (lastStarIdx == epsShift) {
                        zPos.x += bc.size.x * optScale + padding;
                    }

                    optStars[optIdx].transform.localPosition = zPos;
                    epsShift = lastStarIdx;

                    //анимации
                    var star = optStars[optIdx].GetComponent<ButtonS>();
                    star.Id = optIdx;
                    star.SubscribeOnButtonClick(OnOptionalScoreStarClick);
                    star.DoPingPong(1.2f, -1);

                    // Painted with the default marker index -1, so no points are written to their
                    // labels and they are not added to lstStarsWithScore.
                    UpdateTaskMarkerWithTask(optStars[optIdx], taskItem);
                    var asa = optStars[optIdx].GetComponent<ItemAnim>();
                    asa.itemId = i;
                    optIdx++;
                }
            }
            
            //убирается за экран
            hiddenPanelXpos = ScreenWidth / 2 + optionalTasksPanelSize.x / 2;
            // Example: with a screen width of 1024 and padding of 20, the panel is 1044 wide, so
            // the hidden x is 512 + 522 = 1034 and the panel's left edge lies 512 from the parent
            // origin.
            shownPanelXpos = 0;
            optionalTasksPanel.transform.localPosition = new Vector3(hiddenPanelXpos, yPos, -10);
            return optionalTasksPanel;
        }
        
        /// <summary>
        /// Restores each marker's background to the resting colour cached in ItemAnim.itemColor.
        /// </summary>
        public void ResetEffectsForStars() {
            if (scoreStars == null) {
                return;
            }
            
            for (int i = 0; i < scoreStars.Length; i++) {
                if (scoreStars[i] != null) {
                    scoreStars[i].GetComponent<tk2dBaseSprite>().color = scoreStars[i].GetComponent<ItemAnim>().itemColor;
                }
            }
        }

        /// <summary>
        /// Task indices that have no marker are ignored.
        /// </summary>
        public void SetOutlineOfStarByTaskIdx(int taskIdx){
            if(taskIdxs.Contains(taskIdx)){
                int trueIdx = (int)taskIdxs[taskIdx];
                SetOutlineOfStarByIdx(trueIdx);
            }
        }

        /// <summary>
        /// Paints the chosen marker in the selected-border colour and returns all other markers to
        /// their resting colours. The index must lie within scoreStars.
        /// </summary>
        private void SetOutlineOfStarByIdx(int selectIdx){
            if(scoreStars != null){
                if(scoreStars[selectIdx] != null){
                    scoreStars[selectIdx].GetComponent<tk2dBaseSprite>().color = ColorUtils.cyvibexColors[CyvibexColors.ThumbSelectedBorder];
                }
                for (int i = 0; i < scoreStars.Length; i++) {
                    if (scoreStars[i] != null) {
                        if (i != selectIdx) {
                            scoreStars[i].GetComponent<tk2dBaseSprite>().color = scoreStars[i].GetComponent<ItemAnim>().itemColor;
                        }
                    }
                }
            } 
        }

        /// <summary>
        /// For a task that has a marker, the selector grows to full size and slides to that marker
        /// over 0.3 s, keeping selectorZPos. Otherwise the selector shrinks away and every marker
        /// outline is recoloured from its selectable flag.
        /// </summary>
        public void SetZoomEffectForStar(int taskIdx) {            
            if (scoreStars == null) {
                return;
            }
            if (taskIdxs.Contains(taskIdx)) {
                var starIdx = (int)taskIdxs[taskIdx];
                
                var lp = scoreStars[starIdx].transform.localPosition;
                lp.z = selectorZPos;
                selector.transform.DOScale(Vector3.one, 0.3f);
                selector.transform.DOLocalMove(lp, 0.3f);

            } else {
                selector.transform.DOScale(nearZeroVector, 0.3f);
                for (int i = 0; i < scoreStars.Length; i++) {
                    if (scoreStars[i] != null) {
                        var lr = scoreStars[i].GetComponent<LineRenderer>();
                        var sa = scoreStars[i].GetComponent<ItemAnim>();
                        lr.startColor = lr.endColor = ColorUtils.cyvibexColors[sa.isSelected
                            ? CyvibexColors.Step2
                            : CyvibexColors.Step1];
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns all markers to their resting colours. Then, if the task has a marker, it records
        /// that marker as selected and as last used, and paints it in the highlight colour.
        /// </summary>
        public void SetEffectForCurrentTaskStar(int taskIdx, bool isScoreAnim = true, bool isScaleOnSelect = false){
            
            Task task = lesson.GetTaskByIndex(taskIdx);
            ResetEffectsForStars();
            if (taskIdxs.Contains(taskIdx)) {
                int starIdx = (int) taskIdxs[taskIdx];
                selectedIdx = starIdx;
                taskIdxLast = taskIdx;
                if (scoreStars[starIdx] != null){
                    scoreStars[starIdx].GetComponent<tk2dBaseSprite>().color = ColorUtils.cyvibexColors[CyvibexColors.TaskHighlight];
                }
            }
        }
        
        /// <summary>
        /// Shortens waits under accelerated auto-testing to 24%, with a 0.12 s floor: 0.4 s becomes
        /// 0.12 s and 2 s becomes 0.48 s.
        /// </summary>
        static float LessIfTest(float x) {
            if (Settings.AutoTest && Settings.AccelerateTest) {
                return Mathf.Max(0.12f, x * 0.24f);
            }
            return x;
        }
        
		/// <summary>
		/// Coroutine that counts a marker's label up in five equal steps and then waits 0.4 s.
		/// Example: a score of 10 over 1 s shows 2, 4, 6, 8, 10, one value every 0.2 s.
		/// </summary>
		private IEnumerator _SetIncreaseScore(int starIdx, int score, float duration, bool isScoreAnim, bool isScaleOnSelect) {
			const int step = 5;
            float stepDur = duration / step;
			float stepValue = (float)score / step;
			for (int i = 0; i < step; ++i) {
				if (isScoreAnim) {
                    var txt = scoreStars[starIdx].GetComponentInChildren<ISunText>();
                    if (txt != null) {
                        txt.text = ((int)(stepValue * (i + 1))).ToString();
                    }
                }
				yield return new WaitForSeconds(LessIfTest(stepDur));
			}
			yield return new WaitForSeconds(LessIfTest(0.4f));
		}

		#endregion

        #region CONTROLLER

		/// <summary>
		/// Counts the strip markers whose task has a done result. It recomputes on every read and
		/// also stores the count in doneTasksCount.
		/// </summary>
		public int DoneTasksCount {
			get {
                doneTasksCount = 0;
                for(int i = 0; i < scoreStars.Length; i++) {
                    int taskIdx = tasksHasStars[i];
                    Task task = lesson.GetTaskByIndex(taskIdx);
                    if(task != null){
                        TaskResult result = LessonResult.GetTaskResult(task);
                        if (result != null) {
                            if(result.IsDone()) {
                                doneTasksCount++;
                            }
                        }
                    }
                }
                return doneTasksCount;
			}
		}

		int doneTasksCount;
        int iFirstNotDoneLast;
		/// <summary>
		/// Hold Time.time values: the moment of the last input, and the moment of the last hint or
		/// reset.
		/// </summary>
		float timeSinceLastTouch = 0;
        float timeSinceLastHelper = 0;
        bool helperShown = false;
        int helperShowDelaysIdx = 0;
        /// <summary>
        /// Wait in seconds before each successive hand hint. The index advances after each shown
        /// hint and stops at the last entry, so hints settle at one every 20 s.
        /// </summary>
        static readonly float[] helperShowDelays = new float[]{ 3, 5, 7, 10, 20 };
        /// <summary>
        /// Static, so it outlives any single instance. It is cleared once a hint has pointed, when
        /// it names a task outside the lesson, and in OnDestroy.
        /// </summary>
        public static int jumpToTaskId = 0;
        bool jumpingToTask = false;
            
        /// <summary>
        /// Обновление состояния подсветки заданий и их звезд на панели навигации
        /// </summary>
        private void UpdateTaskMarkerWithTask(GameObject taskMarkerObj, Task t, bool prevTaskDone = false, int markerIdx = -1) {
            string icon;
            var taskMarkerBgColor = ColorUtils.cyvibexColors[CyvibexColors.TaskClosed];
            var taskNumberColor = Color.clear;

            var iAnim = taskMarkerObj.GetComponent<ItemAnim>();
            iAnim.isSelected = true;
            iAnim.isMarked = false;
            var taskMarkerLabel = taskMarkerObj.GetComponentInChildren<ISunText>();

            TaskResult result = LessonResult.GetTaskResult(t);
            taskMarkerObj.SetActive(true);
            if (result != null) {
                if (result.IsDone()) {
                    icon = iconGold;
                    taskMarkerBgColor = ColorUtils.cyvibexColors[CyvibexColors.TaskDone];
                    taskNumberColor = ColorUtils.cyvibexColors[CyvibexColors.Brown];
                    if (markerIdx > -1) {
                        if (taskMarkerLabel != null) {
                            taskMarkerLabel.text = t.points.ToString();
                        }
                        lstStarsWithScore.Add(taskMarkerObj);
                    }
                    iAnim.itemScore = t.points;
                    iAnim.isMarked = true;
                    
                } else {
                    icon = iconGray;
                    
                    if (markerIdx > -1 && taskMarkerLabel != null) {
                        taskMarkerLabel.text = "0";
                    }
                    iAnim.itemScore = 0;
                }
                // Completes any running tween on the marker so it rests at its final pose before
                // repainting.
                taskMarkerObj.transform.DOComplete();
            } else {
                if (markerIdx == 0) {
                    icon = iconGray;
                    taskMarkerBgColor = ColorUtils.cyvibexColors[CyvibexColors.TaskHighlight];
                    if (taskMarkerLabel != null) {
                        taskMarkerLabel.text = "0";
                    }
                } else {
                    icon = prevTaskDone? iconGray: iconFrame;
                    if (taskMarkerLabel != null) {
                        taskMarkerLabel.text = "";
                    }
                    iAnim.isSelected = prevTaskDone; //Dont rotate if task is not done yet
                }
                iAnim.itemScore = 0;
            }

            taskMarkerObj.GetComponent<tk2dBaseSprite>().color = taskMarkerBgColor;
            var lr = taskMarkerObj.GetComponent<LineRenderer>();
            var sa = taskMarkerObj.GetComponent<ItemAnim>();
            // The marker's outline uses Step2 when the marker can be clicked and Step1 when it is
            // locked.
            lr.startColor = lr.endColor = ColorUtils.cyvibexColors[sa.isSelected
                ? CyvibexColors.Step2
                : CyvibexColors.Step1];

            var starIcon = taskMarkerObj.transform.Find("icon");
            
            var starSpr = starIcon.GetComponent<tk2dBaseSprite>();
            // Play and star icons take the step colour. Other icons take taskNumberColor, which
            // stays transparent unless the task is done.
            starSpr.color = t.isAnimatedStory || starSpr.CurrentSprite.name == "starIcon"
                ? ColorUtils.cyvibexColors[sa.isSelected
                    ? CyvibexColors.Step2
                    : CyvibexColors.Step1]
                : taskNumberColor;

            iAnim.tag1 = icon;
            // The highlight colour is never cached as a resting colour, so ResetEffectsForStars
            // returns the first marker to the closed colour.
            iAnim.itemColor = taskMarkerBgColor == ColorUtils.cyvibexColors[CyvibexColors.TaskHighlight] ? ColorUtils.cyvibexColors[CyvibexColors.TaskClosed] : taskMarkerBgColor;            
        }

		/// <summary>
		/// Установка звезд на панели выбора заданий
		/// </summary>
		private void SetScoreStar(int[] tasksHasStars) {
			// Repaints every marker from current results, rebuilds taskIdxs, recolours the row
			// lines and moves the ping-pong to the first unfinished marker. It finishes by setting
			// isLoaded and restarting the hint timers.
			int iFirstNotDone = -1;
            int iFirstNotDoneTaskId = -1;

            int n = 0;

            taskIdxs.Clear();
            lstStarsWithScore.Clear();

            for (int i = 0; i < this.scoreStars.Length; i++) {
                // Each marker is hidden first and UpdateTaskMarkerWithTask shows it again, so
                // markers whose task is missing stay hidden.
                this.scoreStars[i].SetActive(false);

                int taskIdx = tasksHasStars[i];
                Task task = lesson.GetTaskByIndex(taskIdx);

                if (task != null) {
                    bool prevTaskDone = false;
                    // prevTaskDone comes from the marker painted just before in this same pass,
                    // and it decides whether an untouched task is unlocked.
                    if (n > 0) {
                        if(this.scoreStars[n - 1].GetComponent<ItemAnim>().isMarked) {
                            prevTaskDone = true;
                        }
                    }
                    UpdateTaskMarkerWithTask(this.scoreStars[n], task, prevTaskDone, n);
                    // Hashtable.Add throws on a repeated key, so tasksHasStars must not contain
                    // any task index twice.
                    taskIdxs.Add(taskIdx, i);
                    var ia = this.scoreStars[n].GetComponent<ItemAnim>();
                    ia.itemId = taskIdx;
                    ia.taskId = task.taskId;

                    this.scoreStars[n].GetComponent<MeshRenderer>().enabled = true;
                    // The first unfinished marker is the first one in order that is selectable (or
                    // is the very first marker) and not done. It gets the label "0" and later the
                    // ping-pong.
                    if (ia.isSelected || n == 0) {
                        if (!ia.isMarked) {
                            if (iFirstNotDone == -1) {
                                iFirstNotDone = n;
                            }
                            if(iFirstNotDoneTaskId == -1){
                                iFirstNotDoneTaskId = task.taskId;
                            }
                            var num = this.scoreStars[n].GetComponentInChildren<ISunText>();
                            if(num != null)
                                num.text = "0";
                        }
                    }
                    n++;
                }
            }
            if(rowInfo.Count > 0){
                foreach(RowInfo ri in rowInfo){
                    List<Color> colors = new List<Color>();
                    List<float> percentage = new List<float>();
                    
                    // Each row line gets a gradient of at most 8 keys, sampled from its markers
                    // with an integer stride of count / keys. A row of 10 uses stride 1 with keys
                    // at 0, 0.1 ... 0.7; a row of 16 uses stride 2 with keys at 0, 0.125 ...
                    // 0.875. Each key is Step2 for a selectable marker and Step1 otherwise.
                    int count = Mathf.Clamp(ri.count, 1, 8);

                    for (int j = 0; j < count; j++){
                        var ia = scoreStars[ri.startFromIdx + j * (ri.count / count)].GetComponent<ItemAnim>();                        
                        percentage.Add((float)j * (ri.count / count) / ri.count);
                        colors.Add(ColorUtils.cyvibexColors[ia.isSelected? CyvibexColors.Step2: CyvibexColors.Step1]);
                    }
                    DrawingUtils.SetLineColors(ri.lineRenderer, colors, percentage);
                }
            }

			if (this.scoreStars != null && scoreStars.Length > 0) {
				// While paused, the new first unfinished marker stops ping-ponging. Otherwise the
				// previous one stops and the new one starts.
				if (_pause) {
                    if (iFirstNotDone >= 0) {
                        this.scoreStars[iFirstNotDone].GetComponent<ButtonS>().StopPingPong();
                    }
                } else {
                    if (iFirstNotDoneLast >= 0) {
                        this.scoreStars[iFirstNotDoneLast].GetComponent<ButtonS>().StopPingPong();
                    }
                    if (iFirstNotDone >= 0) {
                        this.scoreStars[iFirstNotDone].GetComponent<ButtonS>().DoPingPong(1.2f, -1);
                    }
				}
			}
            iFirstNotDoneLast = iFirstNotDone;
            iFirstNotDoneTaskIdLast = iFirstNotDoneTaskId;
            isLoaded = true;
            AnimHelperInit();
        }

        /// <summary>
        /// Clears the static jump request so it does not carry over into the next strip.
        /// </summary>
        void OnDestroy() {
            jumpToTaskId = 0;
        }

        int suggestedTaskId() {
            return iFirstNotDoneTaskIdLast;
        }

        int suggestedStar() {
            // Returns the first marker with a gray icon (open but not done) whose task id is not
            // in the scene's notDoneTasksAutoTestList, or -1 if there is none.
            int iFirstNotDone = -1;
            for (int i = 0; i < scoreStars.Length; i++) {
                var ia = scoreStars[i].GetComponent<ItemAnim>();
                if (ia.tag1 == iconGray) {
                    int taskIdx = ia.itemId;
                    Task task = lesson.GetTaskByIndex(taskIdx);
                    int taskId = task != null ? task.taskId : -1;
                    if (!_LessonScene.notDoneTasksAutoTestList.Contains(taskId)) {
                        iFirstNotDone = i;
                        break;
                    }
                }
            }
            return iFirstNotDone;
        }

        /// <summary>
        /// Returns the marker of the given task id if one matches, and the general suggestion
        /// otherwise.
        /// </summary>
        int suggestedStarFromTaskId(int taskId) {
            var ret = suggestedStar();
            for (int i = 0; i < scoreStars.Length; i++) {
                if (scoreStars[i].GetComponent<ItemAnim>().taskId == taskId) {
                    ret = i;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Resets the hint: hides it, arms an immediate jump hint when jumpToTaskId is set, and
        /// restarts the delay sequence at 3 s.
        /// </summary>
        void AnimHelperInit() {
            AnimHelperHide();
            jumpingToTask = jumpToTaskId > 0;
            helperShowDelaysIdx = 0;
        }

        /// <summary>
        /// Both timers restart from now, so the next hint waits out the full idle delay and the
        /// full repeat delay.
        /// </summary>
        void AnimHelperHide() {
            helperShown = false;
            var curTime = Time.time;
            timeSinceLastHelper = curTime;
            timeSinceLastTouch = curTime;
            HandHelper.AnimHelperStop(false);
        }

        void AnimHelperUpdate() {
            // Any touch, held key or mouse button restarts the idle timer and hides a visible
            // hint.
            if(Input.touchCount > 0 || Input.anyKey) {
                timeSinceLastTouch = Time.time;
                if(helperShown) {
                    AnimHelperHide();
                }
            }
            bool inactiveScene = _LessonScene.ShowingLessonInfo() || _LessonScene.ShowingResult() || (NaviPanel.IsInstance && NaviPanel.Instance.IsPanelShown);
            bool bibleHintPanelNotShown = !BibleHintPanel.IsInstance || BibleHintPanel.Instance.IsPanelHidden;
            var curTime = Time.time;
            // A hint is shown only in the lesson scene while lesson info, the result or the
            // navigation panel is up, the hint panel is hidden and no dialog is open. On top of
            // that, either a jump must be pending, or there must be 3 s of idle time plus the
            // current repeat delay since the last hint.
            if(!helperShown && Main.lastActiveScene == "LessonScene" && inactiveScene && bibleHintPanelNotShown) {
                if(!DialogM.isShown() &&
                    (jumpingToTask ||
                    (curTime > timeSinceLastTouch + helperShowDelays[0] && curTime > timeSinceLastHelper + helperShowDelays[helperShowDelaysIdx]))
                ) {
                    var suggestedTaskIdx = suggestedStarFromTaskId(jumpToTaskId);
                    // Skipped when it would point at the already selected marker; -1 for both
                    // still passes, so the home-button hint can run in auto-tests. Trace with no
                    // input: the first hint comes at 3 s and is hidden at 7 s, when the timers
                    // reset; the next comes at 12 s, is hidden at 16 s, and the one after comes at
                    // 23 s.
                    if(suggestedTaskIdx != selectedIdx || (suggestedTaskIdx == -1 && selectedIdx == -1)) {
                        if(suggestedTaskIdx >= 0) {
                            timeSinceLastHelper = curTime;
                            AnimHelperShow(suggestedTaskIdx);
                            if(helperShowDelaysIdx < helperShowDelays.Length - 1) {
                                helperShowDelaysIdx++;
                            }
                        } else {
                            timeSinceLastHelper = curTime;
                            AnimHelperShow(suggestedTaskIdx);
                        }
                        jumpToTaskId = 0;
                    }
                }
            } else {
                // While a hint is up, or the conditions fail, it is hidden 4 s after the last hint
                // or reset, which also restarts both timers.
                if(curTime > timeSinceLastHelper + 4) {
                    AnimHelperHide();
                }
            }
        }

        /// <summary>
        /// Starts the hand animation over a marker, or over the home button when id is -1 during
        /// auto-tests with lesson info shown. It returns false without showing anything for -1 in
        /// other cases, or while the developer panel is open.
        /// </summary>
        bool AnimHelperShow(int id) {
            if(id == -1 && (!Settings.AutoTest || !isDisplayLessonInfo)) return false;
            if(DevPanel.IsShown) return false;
            helperShown = true;
            // The hand first appears at (-100, -100). pos is the target with z set to zero, and
            // posT lies half the hand's height below it.
            HandHelper.Instance.Show(new Vector3(-100, -100, handPosZ), Quaternion.identity);
            bool isHomeBtn = Settings.AutoTest && (id == -1) && isDisplayLessonInfo;
            var button = isHomeBtn? null: scoreStars[id].GetComponent<ButtonS>();
            var pos1 = isHomeBtn? CyvibexController._NavigationBar.HomeButtonDefPos: button.transform.position;
            var pos = new Vector3(pos1.x, pos1.y, 0);
            var posT = pos;
            posT.y += -HandHelper.size.y / 2;
            string animHelperMode = jumpingToTask? "move1(0.5);call(ping);cli(0.2);": "move1(0.5);clreal(0.1);" + (isHomeBtn? "": "call(ping);pause(0.2);move2(0.2);call(pong)");
            // The callback ping-pongs the marker button when the script raises "ping". The
            // home-button case has no button, so it skips this.
            HandHelper.Instance.AnimHelper(pos, posT, Vector3.zero, animHelperMode, false, s => {if(s == "ping" && button != null) button.DoPingPong(1.5f, 2);});
            return true;
        }
        #endregion
    }
}
