/*
 * Runs a mark-the-words exercise. A verse is shown in a work area, and each bracketed segment in
 * it becomes a clickable ink mark laid over the text, which the learner taps or swipes across.
 * Start waits for the task areas to load, then builds the text and marks: VersePreProcessing calls
 * task.CreateMarkWordsObj, which calls back CreateMarkWordObj for each segment. Start then adds
 * the optional count wheel, restores a saved result and calls SetTask. Update sends pointer hits
 * on "ink_" colliders to SetMarkWords, which toggles marks and, in single-select mode, auto-marks
 * the other options of a segment. CheckAllCorrect compares the marked text with strAnswer and
 * reports the outcome. Marks refer to each other by index in wordMarkObjs, and SaveResult and
 * LoadResult must walk that array in the same order.
 */
using Firebase.Auth;
using Cyvibex;
using Cyvibex.Common;
using Cyvibex.Handlers;
using Cyvibex.Models.Results;
using Cyvibex.Models.Tasks;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Cyvibex.TaskScripts
{
    public class TaskMarkWordsScript : TaskScript
    {
        /// <summary>
        /// Hides the base task field with the typed task, so members such as verse, mode, strikeOut
        /// and CreateMarkWordsObj can be reached directly.
        /// </summary>
        protected new TaskMarkWords task;
        /// <summary>
        /// Verse reference text. When it is non-empty, 60 units are reserved under the verse and
        /// VerseLinkFormat draws it there.
        /// </summary>
        string sVerceNum = "";
        /// <summary>
        /// Reference answer built from every segment's text, whether it starts with '[' or '{'.
        /// After parsing it is upper-cased and passed through StripNonAlphaNum, the same
        /// normalisation CheckAllCorrect applies to the user's answer.
        /// </summary>
        string strAnswer = "";
        /// <summary>
        /// Base particle rateOverDistance while drawing. In strike-out mode Update multiplies it by
        /// 1.5.
        /// </summary>
        float emmissionRate = 0.2f;
        /// <summary>
        /// When true, AddDrawMenu creates the particle emitter and Update moves it to the pointer
        /// every frame.
        /// </summary>
        bool particleTail = true;
        protected GameObject bgWord;
        /// <summary>
        /// Exists only when the task has a "work2" area, strike-out is off and the count mode is
        /// ask. Every other use checks it for null.
        /// </summary>
        WheelAiming wheel3d;
        /// <summary>
        /// Frozen copy of wordMarkList, made once parsing ends. The parentIdx and childIdxs values
        /// stored on marks are indices into this array.
        /// </summary>
        GameObject[] wordMarkObjs; // Массив возможных вариантов объкта
        /// <summary>
        /// Filled in creation order by CreateMarkWordObj. Its Count at creation time gives each new
        /// mark its index and its "ink_" name suffix.
        /// </summary>
        List<GameObject> wordMarkList = new List<GameObject>();
        protected Vector2 workAreaSize;

        Color verseTextColor;
        Color verseTextBackgrounColor;
        Color hilightedVerseTextColor;
        /// <summary>
        /// Number of segments that start with '['. It is the correct wheel value, the star count,
        /// and the range AddWheel builds its numbers around.
        /// </summary>
        int iCountCorrect = 0;
        /// <summary>
        /// Counts CheckAllCorrect calls while isLoadRes is set. When it passes 1, isLoadRes is
        /// cleared.
        /// </summary>
        int checkCount;

        CountMode countMode;
        /// <summary>
        /// Chosen in Start from task.mode: "no_count" or empty gives no, "auto_count" gives auto,
        /// and any other value gives ask.
        /// </summary>
        enum CountMode { no, auto, ask };

        ISunText verseTextMesh;

        /// <summary>
        /// Result saved from an earlier attempt. It may be null; LoadResult and AddWheel both check
        /// for that.
        /// </summary>
        TaskMarkWordsResult result;
     
        GameObject dragObj;          // Объект, который извлекаем
        /// <summary>
        /// Pointer position from the previous frame. Update uses the per-frame difference to tell a
        /// horizontal swipe from a scroll.
        /// </summary>
        Vector3 prevMousePos = Vector3.zero;
        /// <summary>
        /// Mark being processed by SetMarkWords. When a child piece is hit, this is replaced by the
        /// child's parent.
        /// </summary>
        WordMark wordScrt = null;            // Скрипт активного объекта
        /// <summary>
        /// Last mark hit. While the button is held, a mark is toggled only when the ray hits a
        /// different mark than this one, so resting on a word does not flip it every frame.
        /// </summary>
        GameObject hiddenObj;

        bool isClickOnObj = false;

        /// <summary>
        /// Wheel value read on the last button release. It is compared with iCountCorrect as a
        /// string in ask mode.
        /// </summary>
        string strPointSelV = "0";
        /// <summary>
        /// Wheel value for which a check was last triggered. A release re-checks only when the
        /// wheel now shows something else.
        /// </summary>
        string strPointSelVlast = "";

        /// <summary>
        /// Switched on by CreateMarkWordObj as soon as any segment does not start with '['. In this
        /// mode a segment's options are exclusive, and the remaining ones get auto-marked.
        /// </summary>
        bool isSingleSelMode = false;

        /// <summary>
        /// Keyed by segmentIdx. Holds how many correct parent marks share that segment, counted
        /// only for '[' segments.
        /// </summary>
        Dictionary<int, int> correctAnswersPerSegment;
        /// <summary>
        /// Keyed by segmentIdx. Holds how many marks in the segment the user marked, leaving out
        /// auto-marks. It is reset to 0 when a correct segment is created.
        /// </summary>
        Dictionary<int, int> answersPerSegmentMarked;

        protected DrawPanel sctDrawMenu = null;
        protected Transform tDrawMenu = null;
        Color selColor = new Color();

        CustomParticles pEmitter;
        ParticleSystem ps;
        ParticleSystem.MainModule pMain;
        ParticleSystem.EmissionModule pEmmission;

        bool splitAnswerOnSingleWords;
        bool markOnlyOnTap;

        /// <summary>
        /// Created only for scrollable work areas. While it is null, Update skips scrolling.
        /// </summary>
        ScrollingHandler scroller = null;

        /// <summary>
        /// Number of bracket characters consumed so far while walking the bracketed verse.
        /// Subtracting it turns positions in that string into character indices in the displayed
        /// text.
        /// </summary>
        int indexShift = 0;

        /// <summary>
        /// isDrawing and isScrolling exclude each other. The scroller is not driven while drawing,
        /// and a swipe does not start drawing while scrolling.
        /// </summary>
        bool isDrawing = false;
        bool isScrolling = false;

        /// <summary>
        /// Set once the hand helper has shown the wheel. From then on AnimHelper stops the hand.
        /// </summary>
        bool isWheelDone;
        /// <summary>
        /// True from the start of LoadResult until the second CheckAllCorrect call after it. While
        /// it is set, count-mode checks report not correct.
        /// </summary>
        bool isLoadRes;

        void Start()
        {
            // If no task can be set up, Start returns and builds nothing.
            task = (TaskMarkWords)this.InitCurrentTask();
            if (task == null) { return; }

            this.correctAnswersPerSegment = new Dictionary<int, int>();
            this.answersPerSegmentMarked = new Dictionary<int, int>();

            // Sets the anchor on the loaded prefab asset itself, so any object created from it
            // later in this session is anchored at its upper centre.
            GameObject tmAreaObj = (GameObject)Resources.Load("Prefabs/Tasks/Common/prefArea1");
            tmAreaObj.GetComponent<tk2dSlicedSprite>().anchor = tk2dBaseSprite.Anchor.UpperCenter;

            bgWord = (GameObject)Resources.Load("Prefabs/Tasks/Common/prefInkmark");

            // Without a verse, Start returns before LoadTaskAreas, so no marks, wheel or result
            // are created.
            if (string.IsNullOrEmpty(task.verse))
            {
                Debug.LogWarning("No verse text!");
                return;
            }
            
            if (string.IsNullOrEmpty(task.mode))
            {
                Debug.LogWarning("No mode text!");
                this.countMode = CountMode.no;
            }

            else if(task.mode == "no_count")
            {
                this.countMode = CountMode.no;
            }
            else if (task.mode == "auto_count")
            {
                this.countMode = CountMode.auto;
            }
            else
            {
                this.countMode = CountMode.ask;
            }

            // Null when nothing was saved for this task. Later code treats null as a fresh start.
            this.result = (TaskMarkWordsResult)LessonResult.GetTaskResult(task);

            // Everything below runs only after the areas exist. The draw menu is added first, so
            // ExtendWorkAreaSizeToBottom can use its panel height.
            LoadTaskAreas(delegate (Task.Area[] areasData, BoxCollider bkgCollider)
            {
                if (task.isDrawMenu)
                {
                    this.AddDrawMenu(task.strikeOut ? DrawPanel.PanelMode.StrikeOut : DrawPanel.PanelMode.MarkerSelection, this.particleTail);
                }

                // The scan for "work2" must finish before "work" is handled. Whether the text area
                // may grow to the bottom depends on it.
                bool isWork2Present = false;
                foreach (Task.Area area in areasData)
                {
                    if (area.name == "work2")
                    {
                        isWork2Present = true;
                    }
                }

                for (int i = 0; i < areasData.Length; ++i)
                {
                    if(areasData[i].name == "work")
                    {
                        // With a "work2" area present, the space below is left for the wheel, so
                        // the text area is not stretched.
                        if (!isWork2Present)
                        {
                            this.ExtendWorkAreaSizeToBottom(this.oWorkArea);
                        }

                        // A colour equal to default(Color) is taken as not set, and the default
                        // from the palette or Color.clear is used instead.
                        verseTextColor = (areasData[i].fontColor == default(Color)) ? ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Black] : areasData[i].fontColor;
                        verseTextBackgrounColor = (areasData[i].bgColor == default(Color)) ? Color.clear : areasData[i].bgColor;
                        hilightedVerseTextColor = (areasData[i].selectedItemsBgColor == default(Color)) ? ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Yellow] : areasData[i].selectedItemsBgColor;

                        // On failure, the callback returns before LoadResult and SetTask, and the
                        // task stays unstarted.
                        if (!this.CreateVerseTextMeshAndMark(areasData[i]))  // Создание области текста задания
                        {
                            return;
                        }
                    }
                    else if (areasData[i].name == "work2")
                    {
                        // The "work2" area holds the wheel. A height under 100 is only logged, and
                        // the wheel is still added.
                        var workingArea2Size = ExtendWorkAreaSizeToBottom(oWorkArea2);
                        if (workingArea2Size.size.y < 100)
                        {
                            Debug.Log("Warning! WorkArea2 to small to place the wheel counter!");
                        }

                        // AddWheel reads iCountCorrect, which the "work" branch fills. The wheel
                        // gets the right numbers only if "work" comes before "work2" in areasData.
                        AddWheel(oWorkArea2.transform);
                    }
                }

                // Runs after marks and wheel exist, because it restores mark states and may move
                // the wheel.
                this.LoadResult(); // Загрузка сохраненного результата, если таковой имеется 

                // In ask mode the answer needs the wheel, and without "work2" there is no wheel,
                // so the task is closed.
                if (this.countMode == CountMode.ask && !isWork2Present)
                {
                    Dbg.LogWarning("The Task is impassable!!! Add a second workspace for the counter!");
                    Quit("");
                }

                this.SetTask();
            });
        }

        /// <summary>
        /// Returns the area's bounds in local coordinates. A BoxCollider is added when the area has
        /// none, so it always has a size to work from.
        /// </summary>
        protected Bounds ExtendWorkAreaSizeToBottom(GameObject areaObj)
        {
            var boxCollider = areaObj.GetComponent<BoxCollider>();
            if (boxCollider == null)
            {
                boxCollider = areaObj.AddComponent<BoxCollider>();
            }
            Bounds bounds = new Bounds(areaObj.transform.localPosition, boxCollider.size);
            // The test uses the world position of the bottom edge, while the resize below works in
            // local coordinates.
            if (areaObj.transform.position.y - boxCollider.size.y / 2 < -CyvibexController.ScreenHeight / 4)  // Если WorkArea заходит в нижнюю 1/4 экрана, то расширяем ее вниз до верхнего края панельки с кнопками 
            {
                float top = areaObj.transform.localPosition.y + boxCollider.size.y / 2;
                // New bottom edge is the top of the button bar: -ScreenHeight/2 + NaviBarHeight +
                // menu panel height, or 90 when there is no menu. For example, ScreenHeight 1000
                // and NaviBarHeight 60 with no menu give -500 + 60 + 90 = -350.
                float bottom = -CyvibexController.ScreenHeight / 2 + CyvibexController.NaviBarHeight + (sctDrawMenu != null ? sctDrawMenu.PanelHeight : 90f);
                // The top edge stays fixed and only the bottom moves. With the top at 200 and the
                // bottom at -350, the new height is 550.
                bounds.size = boxCollider.size = new Vector2(boxCollider.size.x, top - bottom);

                var areaPos = areaObj.transform.localPosition;
                // Re-centres the area under its fixed top edge. With top 200 and height 550, the
                // centre is 200 - 275 = -75.
                areaPos.y = top - bounds.size.y / 2;
                bounds.center = areaObj.transform.localPosition = areaPos;
            }
            return bounds;
        }

        void AddWheel(Transform parentTrf)
        {
            // The wheel always shows 6 consecutive numbers, and the correct count is always among
            // them.
            int countPoints = 6;
            if (!task.strikeOut && this.countMode == CountMode.ask)
            {
                System.Random sysRnd = new System.Random((int)DateTime.Now.Ticks);
                // Lowest start that still keeps iCountCorrect inside 6 numbers. For example, a
                // count of 8 gives 8 + 1 - 6 = 3.
                int startPoint = (iCountCorrect + 1) - countPoints;
                // Raises a negative start to 0. For example, a count of 3 gives a start of -2,
                // which becomes 0.
                int biasToLower0 = (startPoint < 0) ? startPoint * -1 : 0;
                // Next's upper bound is exclusive, so the start lies between the lower bound and
                // iCountCorrect - 1. For a count of 8 the start is 3 to 7, so 7..12 still contains
                // 8. For a count of 0, Next(0, 0) returns 0 and the wheel shows 0..5.
                int startValue = sysRnd.Next(startPoint + biasToLower0, iCountCorrect);
                int endValue = startValue + countPoints;

                string[] numbersArray = new string[countPoints];
                for (int i = startValue; i < endValue; ++i)
                {
                    numbersArray[i - startValue] = i.ToString();
                }

                Material material = Resources.Load("Materials/LineMeter2") as Material;
                Vector3 scale = new Vector3(100, 50, 100);
                this.wheel3d = WheelAiming.CreateNewInstance("WheelMesh", parentTrf, scale, new Vector3(0, 0, -90f), true, false, material, false); // Создание колеса
                this.wheel3d.transform.localPosition = new Vector3(0, 0, -100);
                this.wheel3d.CreatePointsW(countPoints, numbersArray, new Color(0, 0, 0, 0.99f), 40f, false, null, 1f, false); // Создание элментов-отметок для колеса

                this.wheel3d.WheelFrameSpriteName = "frame_main_circle_o";
                this.wheel3d.WheelFrameSize *= 1.04f;

                string actualCorrectPoints = this.wheel3d.strSelected;
                // With no saved result, or a saved count that differs from the correct one, the
                // wheel must not open on the right number.
                if (result == null || (result != null && iCountCorrect.ToString() != result.selCount.ToString()))
                {
                    if (iCountCorrect.ToString() == actualCorrectPoints)
                    {
                        // Range with integer bounds excludes the maximum, so the wheel turns 1 to
                        // 5 steps and always lands away from the correct value among the 6.
                        int randPointsToScroll = UnityEngine.Random.Range(1, countPoints);
                        for (int p = 0; p < randPointsToScroll; ++p)
                        {
                            this.wheel3d.NextPoint();
                        }
                    }
                }
                else
                {
                    // A saved count equal to the correct one is restored by setting the wheel to
                    // it.
                    this.wheel3d.SetPoint(iCountCorrect.ToString());
                }
                // Records the starting value, so a release that leaves the wheel unchanged does
                // not trigger a check.
                this.strPointSelVlast = wheel3d.strSelected;
            }
        }

        protected void AddDrawMenu(DrawPanel.PanelMode mode, bool createParticles = false)
        {
            GameObject objDarwPanel = (GameObject)Resources.Load("Prefabs/Tasks/Common/DrawPanelNew");
            if (objDarwPanel == null){ Debug.LogWarning("No DrawPanel prefab!");return;}

            // The menu is parented to this task, so it is part of the task's hierarchy.
            this.tDrawMenu = Instantiate(objDarwPanel, Vector3.zero, Quaternion.identity).transform;
            this.tDrawMenu.name = "DrawMenu";
            this.tDrawMenu.transform.parent = this.transform;
            this.sctDrawMenu = this.tDrawMenu.GetComponent<DrawPanel>();
            this.sctDrawMenu.Init(mode);
            // Keeps the menu's selected colour as it is at creation. Update and
            // EnableWhiteBackground read the live value from the menu instead.
            this.selColor = this.sctDrawMenu.selectedColor;
            
            if (createParticles)
            {
                this.pEmitter = CustomParticles.CreateInstance(this.transform, "Textures/Particle_spot");

                // The emitter is stopped while its modules are changed and started again at the
                // end.
                this.pEmitter.Stop();

                this.pEmitter.SetProperties(2f, 45, 10f, -10f, 15);

                this.ps = this.pEmitter.GetComponent<ParticleSystem>();

                ParticleSystem.RotationOverLifetimeModule psRot = this.ps.rotationOverLifetime;
                psRot.enabled = false;

                this.pMain = this.ps.main;
                // Update overwrites startColor every frame while the emitter exists, so this is
                // only the colour used until then.
                this.pMain.startColor = task.strikeOut ? verseTextColor : hilightedVerseTextColor;
                this.pMain.startSpeed = 0f;
                this.pMain.startLifetime = 0.55f;

                ParticleSystem.ShapeModule psShape = this.ps.shape;
                psShape.shapeType = ParticleSystemShapeType.Circle;
                psShape.radius = 0;
                psShape.radiusThickness = 0;

                ParticleSystem.MinMaxCurve psSize = this.pMain.startSize;
                psSize.mode = ParticleSystemCurveMode.Constant;
                // Strike-out uses a thin stroke of size 8, and the marker uses a broad blob of 52.
                // The texture scale and tint alpha below differ between the two modes in the same
                // way.
                psSize.constantMax = task.strikeOut ? 8 : 52;
                this.pMain.startSize = psSize;

                this.pMain.duration = 1f;

                ParticleSystem.VelocityOverLifetimeModule psVel = this.ps.velocityOverLifetime;
                psVel.speedModifier = 0f;
                psVel.y = 0;

                ParticleSystemRenderer psRend = this.ps.GetComponent<ParticleSystemRenderer>();
                psRend.sortMode = ParticleSystemSortMode.YoungestInFront;
                Material psMaterial = psRend.material;
                psMaterial.SetTextureScale("_MainTex", new Vector2(task.strikeOut ? 1 : 2, 1));
                Color tintColor = psMaterial.GetColor("_TintColor");
                tintColor.a = task.strikeOut ? 0.9f : 0.2f;
                psMaterial.SetColor("_TintColor", tintColor);
                psRend.material = psMaterial;


                this.pEmmission = this.ps.emission;
                // With rateOverTime at 0, particles come only from rateOverDistance, which Update
                // raises while drawing and sets back to 0 otherwise.
                this.pEmmission.rateOverTime = 0f;

                this.pEmitter.Play(); // Система частиц выпускает частицы только когда эмитер включен
            }
        }

        /// <summary>
        /// Создание области с текстом задания и отметок
        /// </summary>
        bool CreateVerseTextMeshAndMark(Task.Area areasData)
        {
            // Reads the collider size after ExtendWorkAreaSizeToBottom, so a stretched area is
            // laid out at its new height.
            this.workAreaSize = this.oWorkArea.GetComponent<BoxCollider>().size;

            // Добавление пустого объекта - помощника для расширения области отображения объекта задания
            GameObject scrollObj = new GameObject("scrollObj");
            scrollObj.transform.SetParent(this.oWorkArea.transform);
            // The helper sits at the top edge of the work area, and the panel hangs below it.
            // Longer text therefore grows downward, and scrolling moves this object.
            scrollObj.transform.localPosition = new Vector2(0, this.workAreaSize.y / 2);

            string strBase = task.verse;
            this.sVerceNum = task.verseNum;

            // Reserves 60 units under the verse for the reference line, or nothing when there is
            // no reference.
            float verseLinkTextMeshHeight = (this.sVerceNum.Length > 0) ? 60 /*при наличии ссылки на текст*/ : 0;

            // Removes the work area's own sprite, so only the panel created below is drawn as
            // background.
            UnityEngine.Object.Destroy(this.oWorkArea.GetComponent<tk2dSlicedSprite>());

            // Создание панели-основы
            Vector2 panelSize = new Vector2(this.workAreaSize.x, this.workAreaSize.y);
            Vector3 panelPos = new Vector3(0, -this.workAreaSize.y / 2, -0.5f);
            GameObject panelMarkWord = TaskUtils.CreatePanel(scrollObj.transform, panelPos, panelSize, 1, CyvibexController.CyvibexColors.ShadeWhite, 0, CyvibexController.CyvibexColors.Red);
            panelMarkWord.GetComponent<tk2dSlicedSprite>().color = verseTextBackgrounColor;

            // Создание области с текстом
            this.verseTextMesh = UTextCreate.CreateUiTextGO(panelMarkWord, "Verse", true);

            this.verseTextMesh.color = verseTextColor;
            // The text box takes 93% of the area width and 95% of its height, minus the reference
            // line.
            this.verseTextMesh.TextContainerSize = new Vector2(0.93f * this.workAreaSize.x, 0.95f * this.workAreaSize.y - verseLinkTextMeshHeight);
            this.verseTextMesh.Pivot = new Vector2(0.5f, 0.5f);
            this.verseTextMesh.verticalOverflow = VerticalWrapMode.Overflow;
            // An item font size of 0 falls back to the task's height-based size. The result is
            // written back into the area data.
            areasData.itemsFontSize = areasData.itemsFontSize == 0f ? task.fontSizeFromHeight : areasData.itemsFontSize;
            if (areasData.itemsFontSize > 0f && areasData.isScrollable)
            {
                // The size is a percentage of screen height, so 5 on a 1000-high screen gives 50.
                // An explicit size is used only when the area is scrollable.
                this.verseTextMesh.FontSize((int)(areasData.itemsFontSize * CyvibexController.ScreenHeight / 100f)); // Определение указанного размера шрифта
            }
            else
            {
                this.verseTextMesh.FontSize(40, 15);
            }
            this.verseTextMesh.transf.localPosition = new Vector3(0, 0, -1);

            // Builds all marks as a side effect, and returns the plain text that is then
            // displayed.
            strBase = VersePreProcessing(strBase);
            this.verseTextMesh.text = strBase; // Установка текста во всю освобожденную визуальную область

            if (wordMarkObjs == null || wordMarkObjs.Length == 0)
            {
                Debug.LogWarning("Task has no answers!"); // Совпадений в тексте не найдено
                return false;
            }

            // Изменяем размер панели в соответсвии с размером всего текста
            float upSpacing = 50; // Верхний отступ
            float downSpacing = 50; // Нижний отступ
            // Preferred height of the whole wrapped text. The panel is resized to it below.
            float preferedTextHeight = this.verseTextMesh.preferredHeight;            
            // For example, 400 units of text with a reference line give 50 + 400 + 60 + 50 = 560.
            Vector2 newPanelSize = new Vector2(0.95f * this.workAreaSize.x, upSpacing + preferedTextHeight + verseLinkTextMeshHeight + downSpacing);
            panelMarkWord.GetComponent<tk2dSlicedSprite>().dimensions = newPanelSize;

            // Изменение позиции панели для той же цели, что и предыдущие действия
            panelMarkWord.transform.localPosition = new Vector3(0, -newPanelSize.y / 2, -0.5f);
            // A scrollable panel hangs from the top edge by its new height. A fixed panel keeps
            // its original position, which overrides the assignment just above.
            if (areasData.itemsFontSize > 0f && areasData.isScrollable)
            {
                panelMarkWord.transform.localPosition = new Vector3(panelPos.x, -newPanelSize.y / 2, panelPos.z);
            }
            else
            {
                panelMarkWord.transform.localPosition = new Vector3(0, -this.workAreaSize.y / 2, -0.5f);
            }

            // Holds the font size. It sets the vertical offset of the marks, at 0.6 of the font
            // size.
            int maxLength = (int)this.verseTextMesh.fontSize;

            for (int i = 0; i < wordMarkObjs.Length; ++i)
            {
                WordMark scrMarkWord = wordMarkObjs[i].GetComponent<WordMark>();
                int sh = scrMarkWord.firstCharacterIndex;
                int sf = scrMarkWord.lastCharacterIndex;
                // When the mark's text has a newline at offset lastCharacterIndex -
                // firstCharacterIndex - 1, the end index is pulled back by one, so the phrase
                // bounds do not reach into the line break.
                if (!this.splitAnswerOnSingleWords && scrMarkWord.Text.Length > 1 &&  scrMarkWord.Text.ToArray()[scrMarkWord.lastCharacterIndex - scrMarkWord.firstCharacterIndex - 1] == '\n')
                {
                    sf--;
                }

                Bounds bounds = this.verseTextMesh.GetPhraseBounds(sh, sf); // Возвращает сумму boundов букв текста между sh,sf
                // The mark's left edge is placed at the left edge of the phrase.
                float xPos = this.verseTextMesh.transf.localPosition.x + bounds.center.x - (bounds.size.x / 2);
                float yPos = bounds.center.y + maxLength * 0.6f;

                wordMarkObjs[i].transform.localPosition = new Vector3(xPos, yPos, -1);

                // параметры маркера
                tk2dSlicedSprite MarkWordSpriteScr = wordMarkObjs[i].GetComponent<tk2dSlicedSprite>();

                // Gives each mark its unmarked look. Whether it shows at all depends on the rules
                // in EnableWhiteBackground.
                EnableWhiteBackground(scrMarkWord, false, task.strikeOut, scrMarkWord.bMark);

                // The mark is as wide as the phrase and 1.3 times its height, then shifted 3 units
                // left.
                MarkWordSpriteScr.dimensions = new Vector2(bounds.size.x, bounds.size.y * 1.3f);
                Vector3 pos = wordMarkObjs[i].transform.localPosition;
                pos.x -= 3;
                wordMarkObjs[i].transform.localPosition = pos;
            }

            if (this.sVerceNum.Length > 0)
            {
                this.VerseLinkFormat(verseLinkTextMeshHeight);
            }


            // --- Добавление "прокручиваемости" задания, если это необходимо, в  случае если итоговый размер области отображения задания слишком велик
            if (areasData.isScrollable)
            {
                ScrollingHelper sHelper = scrollObj.AddComponent<ScrollingHelper>();

                Vector2 startbackgroundPanelSize = new Vector2(this.workAreaSize.x, this.workAreaSize.y);
                this.scroller = sHelper.SetScrollController(CyvibexController.DirectionMode.Vertical, startbackgroundPanelSize, true, true, 0, 0, null, false, false);
                // Content height is the final panel height plus 3 paddings, so the last line can
                // scroll fully into view.
                sHelper.UpdateContentSize(newPanelSize + new Vector2(0, 3 * CyvibexController.padding), true, 0, 0);
                sHelper.DemonstrateScrolling();
            }
            // ---

            return true;
        }

        /// <summary>
        /// Создание отметок и запись эталонной строки в [strAnswer]
        /// </summary>
        private void CreateMarkWordObj(string word, int charFirstIdx, int segmentIdx, int maxLength)
        {
            // Segments starting with '[' are correct answers, and any other segment uses '{' as
            // its marker. Meeting one '{' segment switches the whole task into single-select mode.
            string firstSym = word[0].ToString();
            bool correctSegment = word.IndexOf("[") == 0;
            if (!correctSegment)
            {
                this.isSingleSelMode = true;
            }
            string markerSym = correctSegment ? "[" : "{";

            string strNew = word.Replace(markerSym, "");
            strNew = ReplaceRichTags(strNew);

            // Every segment, correct or not, adds its text without the opening marker and
            // rich-text tags, followed by a space.
            this.strAnswer = this.strAnswer + strNew + " "; // Добавляем слово к итоговой строке

            string[] subSegmentsInSegment = new[] { word };
            // A segment that spans lines is split into pieces, and each piece gets its own mark
            // object, so highlights follow each line.
            bool containsNewLineChar = word.IndexOf('\n') > -1;
            if (containsNewLineChar)
            {                
                if (this.splitAnswerOnSingleWords)
                {                    
                    // The lookbehind keeps each whitespace or newline on the piece before it, so
                    // every word becomes a piece and the endLineSymbol check still sees its
                    // newline.
                    subSegmentsInSegment = Regex.Split(word, @"(?<=[\s\n])");
                }
                else
                {
                    // Splitting on '\n' removes the newline, so these pieces are whole lines
                    // without it.
                    subSegmentsInSegment = Regex.Split(word, @"\n");
                }

                subSegmentsInSegment = subSegmentsInSegment.Where(s => s != string.Empty).ToArray();
            }
            int charLastIdx = -1;
            int markParentIdx = -1;
            int[] subSegmentIdxs = null;
            int subsIdx = 0;
            for (int i = 0; i < subSegmentsInSegment.Length; ++i)
            {
                GameObject markWordObj = UnityEngine.Object.Instantiate(bgWord, verseTextMesh.transf.parent); // Создаем объект игрового мира для данного слова

                WordMark slotScr = markWordObj.GetComponent<WordMark>();

                int MarkWordCount = this.wordMarkList.Count;
                markWordObj.name = "ink_" + MarkWordCount.ToString();
                markWordObj.GetComponent<tk2dSlicedSprite>().color = hilightedVerseTextColor;
                bool endLineSymbol = subSegmentsInSegment[i].IndexOf('\n') > -1;
                bool containsSpace = subSegmentsInSegment[i].IndexOf(' ') > -1;
                // Start index in the displayed text, found by subtracting the brackets consumed so
                // far from the position in the bracketed string.
                slotScr.firstCharacterIndex = charFirstIdx - this.indexShift;

                subSegmentsInSegment[i] = subSegmentsInSegment[i].Trim();
                // End position in the bracketed string. A trailing newline counted in the piece is
                // excluded.
                charLastIdx = (charFirstIdx + subSegmentsInSegment[i].Length) - (endLineSymbol ? 1 : 0);

                // Child indices are collected only for a multi-piece segment. There is one slot
                // for every piece after the first.
                if (containsNewLineChar && subSegmentsInSegment.Length > 1 && i == 0)
                {
                    subSegmentIdxs = new int[subSegmentsInSegment.Length - 1];
                }

                // Only the piece carrying the marker becomes the parent mark. The other pieces of
                // the segment become its children.
                if (subSegmentsInSegment[i].IndexOf(markerSym) > -1)   // Если подслово правильное, то нужно убрать из него закрывающую квадратную скобку
                {
                    // Arithmetic trace: for "[bc]" at charFirstIdx 2 with indexShift 0,
                    // firstCharacterIndex is 2 and charLastIdx is 6. indexShift becomes 1 and
                    // lastCharacterIndex 5. The next charFirstIdx is 8, and indexShift ends at 2,
                    // one for each bracket.
                    this.indexShift++;
                    slotScr.lastCharacterIndex = charLastIdx - this.indexShift;

                    if (slotScr.lastCharacterIndex < maxLength - 1 && containsSpace && subSegmentsInSegment.Length > 1)
                        slotScr.lastCharacterIndex++;

                    // maxLength is the plain text length passed from VersePreProcessing, so the
                    // end index is kept below it.
                    if (slotScr.lastCharacterIndex >= maxLength)
                    {
                        slotScr.lastCharacterIndex--;
                    }
                    charFirstIdx = charLastIdx + (endLineSymbol ? 3 : 2);
                    this.indexShift++;
                    slotScr.segmentIdx = segmentIdx;
                    slotScr.parentIdx = -1;
                    // Later pieces of this segment record this index as their parentIdx.
                    markParentIdx = MarkWordCount;

                    if (correctSegment)
                    {
                        // Counts correct parent marks sharing a segmentIdx. In single-select mode
                        // this many user marks complete a segment.
                        if (this.correctAnswersPerSegment.ContainsKey(segmentIdx))
                        {
                            this.correctAnswersPerSegment[segmentIdx]++;
                        }
                        else
                        {
                            this.correctAnswersPerSegment[segmentIdx] = 1;
                        }

                        // Resets the user-marked count whenever a correct segment with this index
                        // is created.
                        this.answersPerSegmentMarked[segmentIdx] = 0;
                    }
                    slotScr.isCorrect = correctSegment;
                    slotScr.isStrikeOut = false;
                    slotScr.bMark = true;
                    // The parent carries the whole segment's cleaned text, which CheckAllCorrect
                    // joins into the user's answer.
                    slotScr.Text = strNew;
                }
                else // Иначе ставим последнюю букву без сдвига, сдвиг применяется ко всем последующим
                {
                    // Child end index. The bracket shift is applied, one more is removed when the
                    // piece has no space, and one is added back after a newline.
                    slotScr.lastCharacterIndex = charLastIdx - this.indexShift - (containsSpace ? 0 : 1) + (endLineSymbol ? 1 : 0);
                    charFirstIdx = charLastIdx + (endLineSymbol ? 2 : 1);
                    // segmentIdx -1 marks a child. SetMarkWords redirects clicks on children to
                    // the parent found through parentIdx.
                    slotScr.segmentIdx = - 1;
                    slotScr.parentIdx = markParentIdx;

                    if (subSegmentIdxs != null)
                    {
                        subSegmentIdxs[subsIdx] = MarkWordCount;
                    }

                    ++subsIdx;
                    slotScr.bMark = true;
                }

                this.wordMarkList.Add(markWordObj);
            }

            // Children are attached to the parent only if a parent piece was found, and only after
            // all pieces exist.
            if (subSegmentIdxs != null && markParentIdx > -1)
            {
                this.wordMarkList[markParentIdx].GetComponent<WordMark>().childIdxs = subSegmentIdxs;
            }

            // Counted once per '[' segment, however many pieces it was split into.
            if (firstSym == "[")
            {
                this.iCountCorrect++;
            }
        }

        string VersePreProcessing(string sVerseIn)
        {
            string _verse = sVerseIn;
            string sVerseOut = "";

            // The bracket characters are swapped for these control characters so the hyphenation
            // pass does not see them. They are restored afterwards.
            char startChar = '\u0014';
            char endChar = '\u0011';
            char startChar1 = '\u0012';
            char endChar1 = '\u0013';

            string verse0 = _verse.Replace('[', startChar).Replace(']', endChar).Replace('{', startChar1).Replace('}', endChar1);
            this.verseTextMesh.text = verse0;
            // Hyphenation is done by the text mesh on the bracketed text. The marks are then
            // created from this hyphenated, bracketed string.
            sVerseOut = this.verseTextMesh.SetHyphenedText().Replace(startChar, '[').Replace(endChar, ']').Replace(startChar1, '{').Replace(endChar1, '}');

            // With the STM text component, the displayed text is the hyphenated one. Otherwise it
            // is the original verse. In both cases the brackets are removed.
            if (UTextCreate.isSTM)
            {
                _verse = sVerseOut.Replace("[", "").Replace("]", "").Replace("{", "").Replace("}", "");
            }
            else
            {
                _verse = _verse.Replace("[", "").Replace("]", "").Replace("{", "").Replace("}", "");
            }

            // Each segment found in the bracketed text is handed to CreateMarkWordObj. The plain
            // text length is passed as the upper limit for character indices.
            task.CreateMarkWordsObj(sVerseOut, false, _verse.Length, CreateMarkWordObj);

            // One star for each correct segment.
            this.CurrentTask.AnswerStarsCount = iCountCorrect;

            // From here on, marks are addressed through this array, and the indices in parentIdx
            // and childIdxs refer to it.
            this.wordMarkObjs = wordMarkList.ToArray();
            this.strAnswer = TextUtils.StripNonAlphaNum(strAnswer.ToUpperS());
            return _verse;
        }

        private string ReplaceRichTags(string text)
        {
            // Removes every tag between angle brackets, matching as little as possible, so
            // "<b>word</b>" becomes "word".
            return Regex.Replace(text, @"\<(.*?)\>", string.Empty);
        }

        void VerseLinkFormat(float verseLinkTextMeshHeight)
        {
            // Если необходимо показвать ссылку на текст, то создаем ссылку на стих
            GameObject nObj = Instantiate(this.verseTextMesh.gameObj, Vector3.zero, Quaternion.identity);
            nObj.name = "verseLink";
            nObj.transform.SetParent(this.verseTextMesh.transf.parent);
            ISunText slotText = nObj.GetComponent<ISunText>();

            slotText.TextContainerSize = new Vector2(oWorkArea.GetComponent<BoxCollider>().size.x * 0.9f, verseLinkTextMeshHeight);
            slotText.alignment = TextAnchor.MiddleRight;
            slotText.FontSize(30, 15);
            slotText.color = this.verseTextColor;
            slotText.text = this.sVerceNum;
            // Placed under the verse: the verse's y, minus the text's preferred height, minus half
            // the reference line's height.
            nObj.transform.localPosition = new Vector3(0, this.verseTextMesh.rectTransform.localPosition.y - verseTextMesh.preferredHeight - (slotText.TextContainerSize.y / 2), this.verseTextMesh.transf.localPosition.z);
        }


        public override void SetPause(bool value)
        {
            base.SetPause(value);

            // The wheel has its own pause state, so pausing must reach it as well.
            if (this.wheel3d != null)
            {
                this.wheel3d.SetPauseWheel(value);
            }
        }

        protected override void OnInterruptHelper()
        {
            if (this.dragObj != null)
                dragObj = null;
        }

        void Update()
        {
            // Scrolling runs before the base update gate, so it is processed even on frames that
            // gate stops. It is suppressed only while drawing.
            if (this.scroller != null && !isDrawing)
            {                
                this.scroller.ScrollController();                
                this.isScrolling = this.scroller.didScrolling || this.scroller.isAnimating;
            }

            if (!this.InitBaseTaskUpdate(false)) return;

            // The hint animation is held back while the user is drawing.
            this.isCanAnimHelper = !this.isDrawing;

            // A task already saved as done accepts no further input.
            if (currStatusFromResult == TaskResult.Status.Done)
            {
                isStatusDone = true;
                return;
            }

            Vector3 mPos = InputS.mousePosition;
            if (this.pEmitter != null)
            {
                if (this.particleTail)
                {
                    Vector3 wp = MainCamera.ScreenToWorldPoint(mPos);
                    // Keeps the emitter at a fixed depth of -100 under the pointer, so the trail
                    // is drawn in front of the text.
                    this.pEmitter.transform.localPosition = new Vector3(wp.x, wp.y, -100);
                }

                if (task.strikeOut)
                {
                    this.pMain.startColor = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.Black];
                }
                else if (this.sctDrawMenu != null)
                {
                    // The trail uses the menu colour at 0.65 alpha. When the magic colour is
                    // chosen, it uses the highlight colour instead.
                    Color selColorAlpha = this.sctDrawMenu.selectedColor;
                    selColorAlpha.a = 0.65f;
                    this.pMain.startColor = this.sctDrawMenu.isMagicColor ? this.hilightedVerseTextColor : selColorAlpha;
                }
                else
                {                    
                    this.pMain.startColor = this.hilightedVerseTextColor;
                }
            }

            // Нажатие мыши(или пальца по экрану телефона)
            if (InputS.GetMouseButtonDown(0) && this.dragObj == null)
            {
                this.prevMousePos = mPos;

                Ray ray = MainCamera.ScreenPointToRay(mPos);
                RaycastHit hit;
                // This cast has no distance limit, unlike the one used while dragging.
                if (Physics.Raycast(ray, out hit))
                {
                    // Если выделили объкт
                    if (hit.collider.name.IndexOf("ink_") > -1)
                    {
                        // Remembering the hit mark stops the drag branch from toggling it again
                        // while the button stays down.
                        this.hiddenObj = hit.collider.gameObject;
                        this.SetMarkWords(this.hiddenObj);

                        this.isClickOnObj = true;

                        CyvibexController.soundControl.PlayAudio(CyvibexController.soundControl.scratchingClip, true, AudioControlBase.AudioKind.Sound);
                    }
                    // A check runs after toggling a mark, and also after a press on the area, pen
                    // or background.
                    if (this.isClickOnObj || hit.collider.name.IndexOf("Area") > -1 || hit.collider.name.IndexOf("pen") > -1 || hit.collider.name.IndexOf("background") > -1)
                    {
                        this.isClickOnObj = true;

                        CyvibexController.soundControl.PlayAudio(CyvibexController.soundControl.scratchingClip, true, AudioControlBase.AudioKind.Sound);

                        this.CheckAllCorrect();
                    }
                }
            }
            // Следующие два условия отрабатывают, когда клавиша мыши нажата и срабатывают вместо Update() для соответствующего объекта
            else if (!this.markOnlyOnTap && InputS.GetMouseButton(0))
            {
                // Holding the button may start a drawn stroke. Marks toggled while dragging are
                // not checked here; the next press or wheel change runs the check.
                if (particleTail && !HandHelper.isAnimation)
                {
                    float motionY = Mathf.Abs(mPos.y - this.prevMousePos.y); // abs dY

                    // A stroke needs more than 10 pixels of horizontal movement per frame while
                    // not scrolling. It becomes drawing only if the vertical movement stays under
                    // 30.
                    if (Mathf.Abs(mPos.x - this.prevMousePos.x) > 10 && !this.isScrolling)
                    {
                        if (motionY < 30)
                        {
                            this.isDrawing = true;
                        }
                        if (this.isDrawing && this.pEmitter != null)
                        {
                            this.pEmmission.rateOverDistance = emmissionRate * (task.strikeOut ? 1.5f : 1f);
                        }
                    }
                    else
                    {
                        if (this.pEmitter != null)
                        {
                            this.pEmmission.rateOverDistance = 0f;
                        }
                    }
                }

                Ray ray = MainCamera.ScreenPointToRay(mPos);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, CyvibexController.RayDistance))
                {
                    // Toggles a mark only when the ray enters a different "ink_" object. Moving
                    // off a mark and back onto it without touching another mark does not toggle it
                    // again.
                    if (hit.collider.name.IndexOf("ink_") > -1 && this.hiddenObj != hit.collider.gameObject)
                    {
                        this.hiddenObj = hit.collider.gameObject;
                        this.SetMarkWords(this.hiddenObj);

                        this.isClickOnObj = true;
                    }
                }

                this.prevMousePos = mPos;
            }
            else if (InputS.GetMouseButtonUp(0))
            {
                this.isDrawing = false;

                if (this.particleTail && this.pEmitter != null)
                {
                    this.pEmmission.rateOverDistance = 0f;
                }

                CyvibexController.soundControl.StopAudio();

                // On release, a changed non-empty wheel value triggers a check. That is how the
                // count answer is submitted.
                if (this.wheel3d != null)
                {
                    strPointSelV = this.wheel3d.strSelected;
                    if (strPointSelV != strPointSelVlast && strPointSelV != "")
                    {
                        strPointSelVlast = strPointSelV;
                        this.CheckAllCorrect();
                    }
                }

                this.isClickOnObj = false;
                if (this.dragObj != null)
                    dragObj = null;
            }
        }

        /// <summary>
        /// Returns whether the mark has a sliced sprite. Callers use this to decide whether an
        /// option counts as auto-marked.
        /// </summary>
        bool EnableWhiteBackground(WordMark wordMark, bool enableHighlight, bool strikeOut = false, bool bMark = true)
        {
            tk2dSlicedSprite markWordSpriteScr = wordMark.GetComponent<tk2dSlicedSprite>();

            // Unless a highlight colour or the feature flag is set, or the mark is being
            // highlighted, or it is not markable, the else branch gives the mark a visible white
            // backing. Otherwise the mark is visible only while highlighted.
            if ((task.highlightColorPresent || Features.HasFlag("markWordsDisableWhite")) | enableHighlight || !bMark)
            {
                wordMark.GetComponent<MeshRenderer>().enabled = enableHighlight;

                if (markWordSpriteScr != null)
                {
                    // Callers pass the opposite of task.strikeOut for auto-marks. Auto-marked
                    // options therefore get the strike-out style in marker tasks and the ink style
                    // in strike-out tasks.
                    markWordSpriteScr.SetSprite(strikeOut ? "strike-out" : "inkMark");
                    if (!strikeOut)
                    {
                        if (this.sctDrawMenu != null)
                        {
                            Color selColorAlpha = this.sctDrawMenu.selectedColor;
                            selColorAlpha.a = 0.6f;
                            // Marks take the menu colour at 0.6 alpha, or the highlight colour
                            // when the magic colour is chosen.
                            markWordSpriteScr.color = this.sctDrawMenu.isMagicColor ? this.hilightedVerseTextColor : selColorAlpha;
                        }
                        else
                        {
                            markWordSpriteScr.color = this.hilightedVerseTextColor;
                        }
                    }
                    else
                    {
                        markWordSpriteScr.color = this.verseTextColor;
                    }
                }
            }
            else
            {
                wordMark.GetComponent<MeshRenderer>().enabled = true;
                if (markWordSpriteScr != null)
                {
                    markWordSpriteScr.SetSprite("inkMark");
                }
                // White at 0.75 alpha is the unmarked backing used when no highlight colour is
                // set.
                markWordSpriteScr.color = new Color(1, 1, 1, 0.75f);
            }

            return markWordSpriteScr != null;
        }

        /// <summary>
        /// Реагирует на клик по слову
        /// </summary>
        void SetMarkWords(GameObject objToChange)
        {
            // Marks with bStopMark set, or with bMark cleared, are ignored.
            this.wordScrt = objToChange.GetComponent<WordMark>();

            if (!this.wordScrt.bStopMark && this.wordScrt.bMark)
            {
                int segmentId = this.wordScrt.segmentIdx;
                int correctAnswsPerSegment = 0;

                // Support multiple select
                if (segmentId == -1 || this.wordScrt.childIdxs != null)
                {
                    if (segmentId == -1)
                    {
                        this.wordScrt = this.wordMarkObjs[this.wordScrt.parentIdx].GetComponent<WordMark>();
                        segmentId = this.wordScrt.segmentIdx;
                    }                    

                    if (!this.correctAnswersPerSegment.ContainsKey(segmentId))
                    {
                        Dbg.Log("!!! --- correctAnswersPerSegment not contains key = " + segmentId.ToString() + " objToChange=" + objToChange.name, Color.yellow);
                    }
                    else
                    {
                        correctAnswsPerSegment = this.correctAnswersPerSegment[segmentId];
                    }

                    for (int i = 0; i < this.wordScrt.childIdxs.Length; ++i)
                    {
                        WordMark wordScrtChild = this.wordMarkObjs[this.wordScrt.childIdxs[i]].GetComponent<WordMark>();

                        // This tests the parent's state before it is toggled. If it is about to be
                        // unmarked, the children are cleared; otherwise they are highlighted.
                        if (this.wordScrt.isMarked && (!this.wordScrt.isAutoMarked || correctAnswsPerSegment > 1))
                        {
                            this.EnableWhiteBackground(wordScrtChild, false, false, true);
                        }
                        else
                        {
                            this.EnableWhiteBackground(wordScrtChild, true, task.strikeOut, true);
                        }
                    }
                }
                else
                {
                    if (this.correctAnswersPerSegment.ContainsKey(segmentId))
                    {
                        correctAnswsPerSegment = this.correctAnswersPerSegment[segmentId];
                    }
                }

                // A mark is unmarked when the user marked it, or when its segment has more than
                // one correct answer. An auto-mark in a single-answer segment instead becomes the
                // user's choice in the else branch.
                if (this.wordScrt.isMarked && (!this.wordScrt.isAutoMarked || correctAnswsPerSegment > 1))
                {
                    // Auto-marks were never counted, so only user marks decrease the count.
                    if (!this.wordScrt.isAutoMarked)
                    {
                        this.answersPerSegmentMarked[segmentId]--;
                    }
                    bool isAutoMarked = this.wordScrt.isAutoMarked;
                    this.wordScrt.isMarked = false;

                    this.EnableWhiteBackground(this.wordScrt, false, false, true);
                    // Inside this loop and the one below, the local wordScrt is the scanned mark
                    // and this.wordScrt is the tapped one. Auto-marks are removed when the segment
                    // drops below its needed count. If the tapped mark was itself auto, every mark
                    // in the segment is cleared.
                    if (this.isSingleSelMode && (this.answersPerSegmentMarked[segmentId] < correctAnswsPerSegment || isAutoMarked))
                    {
                        foreach (GameObject obj in this.wordMarkObjs)
                        {
                            WordMark wordScrt = obj.GetComponent<WordMark>();

                            if (wordScrt != null && wordScrt.segmentIdx == segmentId && wordScrt.bMark && (wordScrt.isAutoMarked || isAutoMarked))
                            {
                                if (wordScrt.isMarked && !wordScrt.isAutoMarked)
                                {
                                    this.answersPerSegmentMarked[segmentId]--;
                                }
                                this.EnableWhiteBackground(wordScrt, false, false, true);

                                if (wordScrt.childIdxs != null)
                                {
                                    for (int i = 0; i < wordScrt.childIdxs.Length; ++i)
                                    {
                                        WordMark wordScrtChild = this.wordMarkObjs[wordScrt.childIdxs[i]].GetComponent<WordMark>();
                                        this.EnableWhiteBackground(wordScrtChild, false, false, true);
                                    }
                                }

                                wordScrt.isAutoMarked = false;
                                wordScrt.isMarked = false;
                            }
                        }
                    }
                }
                else
                {
                    // Taking over an auto-mark does not raise the count, because it already
                    // counted as marked.
                    if (!this.wordScrt.isMarked)
                    {
                        this.answersPerSegmentMarked[segmentId]++;
                    }

                    this.wordScrt.isMarked = true;
                    this.wordScrt.isAutoMarked = false;
                    this.EnableWhiteBackground(this.wordScrt, true, task.strikeOut, true);
                    // Example for a segment with one correct option A and others B and C. Tapping
                    // B raises the count to 1, so A and C become auto-marked. Tapping A then makes
                    // A the user's pick with the count still 1, and B is auto-marked.
                    if (this.isSingleSelMode && this.answersPerSegmentMarked[segmentId] >= correctAnswsPerSegment)
                    {
                        foreach (GameObject obj in this.wordMarkObjs)
                        {
                            WordMark wordScrt = obj.GetComponent<WordMark>();

                            // Options not yet marked are auto-marked. In a single-answer segment,
                            // any other marked option is too, which moves the choice to the tapped
                            // one.
                            if (wordScrt != null && wordScrt.bMark && wordScrt.segmentIdx == segmentId && (!wordScrt.isMarked || correctAnswsPerSegment <= 1 && wordScrt != this.wordScrt))
                            {
                                if (this.EnableWhiteBackground(wordScrt, true, !task.strikeOut, true))
                                {
                                    wordScrt.isAutoMarked = true;
                                }

                                if (wordScrt.childIdxs != null)
                                {
                                    for (int i = 0; i < wordScrt.childIdxs.Length; ++i)
                                    {
                                        WordMark wordScrtChild = this.wordMarkObjs[wordScrt.childIdxs[i]].GetComponent<WordMark>();
                                        this.EnableWhiteBackground(wordScrtChild, true, !task.strikeOut, true);
                                    }
                                }

                                wordScrt.isMarked = true;
                            }
                        }
                    }
                }

                // Marking a correct answer stops the hint hand.
                if (this.wordScrt.isCorrect && this.wordScrt.isMarked)
                {
                    this.StopHintHelper();
                }
            }
        }

        public void OnVoiceoverFinished()
        {
            // Starts the forward button's circle timer with a value of 60.
            this.frwButtonTScript.SetCircleTimer(60, false, CyvibexController.ButtonTypes.NoIcon);
        }

        // Проверка на то, что все выделеные слова верные
        int CheckAllCorrect(bool isLoadTask = false)
        {
            bool areAllCorrect = true;
            // Child pieces are WordMark components too, so they are counted and collected here
            // like parents.
            var wordMarkScripts = this.GetComponentsInChildren<WordMark>();
            string userAnswer = "";
            int rightAnswersCount = 0;
            int correctSelectedAnswers = 0;
            int totalSelectedWordAmount = 0;
            int selectedAnswersLocal = 0;
            for (int i = 0; i < wordMarkScripts.Length; ++i)
            {
                if (wordMarkScripts[i].isCorrect)
                    rightAnswersCount++;
                if (wordMarkScripts[i].isMarked)
                {
                    totalSelectedWordAmount++;
                    // In single-select mode, auto-marked correct options do not count as chosen.
                    // The user must have marked them.
                    if (wordMarkScripts[i].isCorrect && !(this.isSingleSelMode && wordMarkScripts[i].isAutoMarked))
                    {
                        selectedAnswersLocal++;

                        correctSelectedAnswers++;
                    }
                    else if(!wordMarkScripts[i].isAutoMarked)
                    {
                        selectedAnswersLocal++;
                    }

                    // Every marked mark adds its text, auto-marks included, so auto-marked options
                    // also enter the text comparison.
                    userAnswer += wordMarkScripts[i].Text + " ";
                }
            }

            // Number of picks the user made: correct marks not auto-marked in single-select mode,
            // plus wrong marks that are not auto-marked.
            SelectedAnswCount = selectedAnswersLocal;

            // In single-select mode, every correct mark must be marked by the user.
            if (this.isSingleSelMode && rightAnswersCount != correctSelectedAnswers)
            {
                areAllCorrect = false;
            }

            userAnswer = TextUtils.StripNonAlphaNum(userAnswer.ToUpperS());
            string[] parsedAnswerList = userAnswer.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string[] gtAnswerList = this.strAnswer.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // Word counts must match first. Each reference word is then removed at its first
            // ordinal occurrence, so word order does not matter: "GOD LOVE" passes against "LOVE
            // GOD".
            if (parsedAnswerList.Length == gtAnswerList.Length)
            {
                for (int i = 0; i < gtAnswerList.Length; ++i)
                {
                    int startReplace = userAnswer.IndexOf(gtAnswerList[i], StringComparison.Ordinal);
                    if (startReplace < 0)
                    {
                        areAllCorrect = false;
                        break; // Чтобы небыло ошибок, если в выделенной строке меньше слов, чем в полном варианте
                    }
                    userAnswer = userAnswer.Substring(0, startReplace) + userAnswer.Substring(startReplace + gtAnswerList[i].Length);
                }
            }
            else
            {
                areAllCorrect = false;
            }

            // In count modes, a check during result loading is never correct. In ask mode the
            // wheel must also show iCountCorrect.
            if (this.countMode != CountMode.no)
            {
                if (areAllCorrect && !this.isLoadRes)
                {
                    if (this.countMode == CountMode.ask && this.strPointSelV != this.iCountCorrect.ToString())
                    {
                        areAllCorrect = false;
                    }
                }
                else
                {
                    areAllCorrect = false;
                }

                // LoadResult sets isLoadRes and resets checkCount. Its own check makes checkCount
                // 1, and the next check makes it 2 and clears the flag, so both of these report
                // not correct.
                if (this.isLoadRes)
                {
                    checkCount++;
                }
                if (checkCount > 1)
                {
                    this.isLoadRes = false;
                }
            }

            showDonePanelDelayedForOldNav = true;
            this.NotifyOnNewAnswerGiven(areAllCorrect, isLoadTask);
            // Returns the number of correct marks. LoadResult sets the wheel to this count.
            return rightAnswersCount;
        }

        protected override void OnDestroyTask()
        {
            base.OnDestroyTask();
            if (this.particleTail && this.pEmitter != null)
            {
                this.pEmitter.Stop();
            }
        }
                
        protected override bool AnimHelper()
        {
            if (!base.AnimHelper()) { return false; }

            // Finds the first mark the hint should show. In single-select mode that is a correct
            // mark not chosen by the user. Otherwise it is an unmarked mark with text.
            WordMark[] wordScripts = this.GetComponentsInChildren<WordMark>();
            
            int wordMarkIdx = -1;
            for (int i = 0; i < wordScripts.Length; ++i)
            {
                bool condition = wordScripts[i].bMark;
                if (isSingleSelMode)
                {
                    condition = condition && wordScripts[i].isCorrect &&  (!wordScripts[i].isMarked || wordScripts[i].isMarked && wordScripts[i].isAutoMarked);
                }
                else
                {
                    condition = condition && !wordScripts[i].isMarked && !string.IsNullOrEmpty(wordScripts[i].Text);
                }

                if (condition)
                {
                    wordMarkIdx = i;
                    break;
                }
            }

            if (isWheelDone)
            {
                HandHelper.AnimHelperStop();
            }

            if (wordMarkIdx > -1)
            {
                // The hand starts near the lower left of the mark, is offset by font-size
                // fractions, and moves right by half the mark's width.
                Vector3 p1 = wordScripts[wordMarkIdx].transform.position;
                p1.x += verseTextMesh.fontSize * 0.2f;
                p1.y -= wordScripts[wordMarkIdx].GetComponent<BoxCollider>().size.y - verseTextMesh.fontSize * 0.5f;
                Vector3 p2 = p1;
                p2.x += wordScripts[wordMarkIdx].GetComponent<BoxCollider>().size.x / 2;

                Vector3 p3 = p1;
                p3.y -= HandHelper.size.y / 2; // половина размера        

                HandHelper.Instance.AnimHelper(p1, p2, p3,
                    "move1(1.0);down(0.2);move2(0.2);move1(0.2);up(0);clfake(0.1)",
                    true
                    );
            }
            else if (!isWheelDone)
            {
                if (this.wheel3d != null)
                {
                    Vector3 p1 = this.wheel3d.transform.position;
                    Vector3 p2 = p1;
                    p2.y += 50;
                    Vector3 p3 = p1;
                    p3.x -= HandHelper.size.x;

                    HandHelper.Instance.AnimHelper(p1, p2, p3,
                        "move1(1.0);call(count);move2(0.5);move1(0.5);dor(0.1);upr(0.1);pause(1.0)", false,
                        (string s)=> {
                            // When the script reaches call(count), the wheel is set to the number
                            // of correct marks. The previous value is kept in strPointSelVlast, so
                            // the next release sees a change and runs a check.
                            if (s == "count")
                            {
                                this.strPointSelVlast = this.wheel3d.strSelected;
                                int countCorrectAmount = 0;
                                for (int i = 0; i < wordScripts.Length; ++i)
                                {
                                    if (wordScripts[i].isCorrect) countCorrectAmount++;
                                }
                                this.wheel3d.SetPoint(countCorrectAmount.ToString());

                                this.isWheelDone = true;
                            }
                        });
                }
                else
                {
                    HandHelper.AnimHelperStop();
                }
            }

            return true;
        }

      
        public override void SaveResult()
        {
            // Nothing is saved in preview mode or before the task has loaded.
            if (PreviewMode || !this._loaded) return;
            
            if (task == null)
            {
                Debug.LogWarning("no current task init, can't save result!");
                return;
            }
            TaskMarkWordsResult result = new TaskMarkWordsResult(task.taskId);
            
            if (this.wordMarkObjs == null)
            {
                return;
            }
            // Writes one entry per mark without bStopMark, in array order, and stops at the first
            // null. LoadResult reads the entries back in this order.
            for (int i = 0; i < this.wordMarkObjs.Length; ++i)
            {
                if (this.wordMarkObjs[i] == null) break;
                WordMark slotScr = wordMarkObjs[i].GetComponent<WordMark>();
                if (!slotScr.bStopMark)
                {
                    // Only the user's own marks are saved. Auto-marks are rebuilt by LoadResult.
                    result.selects.Add(slotScr.isMarked && !slotScr.isAutoMarked);
                    // The mark's current colour, stored as an RGBA hex string at the same index as
                    // its flag.
                    result.selectsColors.Add(ColorUtility.ToHtmlStringRGBA(this.wordMarkObjs[i].GetComponent<tk2dSlicedSprite>().color));
                }
            }

            this.SaveCurrentResult(result);
        }

        void LoadResult() // Загрузка резуьтатов прошлой попытки выполнения задания
        {
            // The load state is reset even when there is nothing to restore.
            this.isLoadRes = true;
            this.checkCount = 0;
            if (this.result == null || this.result.selects.Count == 0) { return; }

            int markIdx = 0;
            int markerSegmId = 0;
            int prevTextEndArracyIdx = 0;
            if (this.wordMarkObjs.Length != 0)
            {
                markerSegmId = this.wordMarkObjs[0].GetComponent<WordMark>().segmentIdx;
                // Starts the marked count of the first segment at 0, before any marks are
                // restored.
                this.answersPerSegmentMarked[markerSegmId] = 0;
            }
            bool ok = true;
            // First pass, validation only. The saved data is rejected if it has fewer entries than
            // there are marks without bStopMark, or if it marks one that cannot be marked.
            for (int i = 0; i < this.wordMarkObjs.Length; ++i)
            {
                if (this.wordMarkObjs[i] == null) break;

                WordMark wordScrt = this.wordMarkObjs[i].GetComponent<WordMark>();
                if (!wordScrt.bStopMark)
                {
                    bool sel = markIdx < result.selects.Count && result.selects[markIdx];
                    if (markIdx >= result.selects.Count || (sel && !wordScrt.bMark))
                    {
                        Dbg.Log("MarkWords: word #" + (i) + " = " + wordScrt.Text + "  select=" + sel + " is out of order in results", Color.yellow);
                        ok = false;
                        break;
                    }
                    markIdx++;
                }
            }
            if (!ok) { return; }

            // Second pass, which applies the saved flags and colours in the same order SaveResult
            // used.
            markIdx = 0;
            for (int i = 0; i < this.wordMarkObjs.Length; ++i)
            {
                if (this.wordMarkObjs[i] == null) break;
                WordMark wordScrt = this.wordMarkObjs[i].GetComponent<WordMark>();
                tk2dSlicedSprite markWordSpriteScr = this.wordMarkObjs[i].GetComponent<tk2dSlicedSprite>();

                if (!wordScrt.bStopMark)
                {
                    if (markIdx >= result.selects.Count)
                    {
                        Debug.LogWarning("result is not consistent with text count !!!");
                        // Saved data that does not match the text drops the status to FullyViewed.
                        result.status = TaskResult.Status.FullyViewed;
                        break;
                    }
                    bool sel = result.selects[markIdx];

                    // Without a saved colour at this index, the colour is Color.clear. Otherwise
                    // the saved hex colour is decoded.
                    Color color = markIdx >= result.selectsColors.Count ? Color.clear : result.selectsColors != null ? ColorUtils.HexToColor(result.selectsColors[markIdx]) : this.hilightedVerseTextColor;


                    if (wordScrt.bMark)
                    {
                        wordScrt.isMarked = sel;
                        this.EnableWhiteBackground(wordScrt, sel, task.strikeOut, true);
                        if (sel)
                        {
                            this.answersPerSegmentMarked[wordScrt.segmentIdx]++;
                            markWordSpriteScr.color = color;
                        }
                        if (wordScrt.childIdxs != null)
                        {
                            // Children take the parent's flag and colour. Their own saved entries
                            // are skipped by advancing both i and markIdx.
                            for (int j = 0; j < wordScrt.childIdxs.Length; ++j)
                            {
                                WordMark wordScrtChild = this.wordMarkObjs[wordScrt.childIdxs[j]].GetComponent<WordMark>();
                                wordScrtChild.isMarked = sel;
                                this.EnableWhiteBackground(wordScrtChild, sel, task.strikeOut, true);
                                this.wordMarkObjs[wordScrt.childIdxs[j]].GetComponent<tk2dSlicedSprite>().color = color;
                                if (sel)
                                {
                                    this.answersPerSegmentMarked[wordScrt.segmentIdx]++;
                                }
                                i++;
                                markIdx++;
                            }
                        }
                    }

                    bool isLast = i == this.wordMarkObjs.Length - 1;
                    // The end of a segment, or the last mark, closes the previous segment. That
                    // segment's auto-marks are then rebuilt the way SetMarkWords would create
                    // them.
                    if (!(markerSegmId == wordScrt.segmentIdx) || isLast)
                    {
                        // For the last mark the range is extended by one, so the mark is included.
                        int prevTextEndIdx = isLast ? markIdx + 1 : markIdx;
                        if (this.isSingleSelMode && this.correctAnswersPerSegment.ContainsKey(markerSegmId) && this.answersPerSegmentMarked[markerSegmId] >= this.correctAnswersPerSegment[markerSegmId])
                        {
                            if (wordScrt.childIdxs != null && wordScrt.childIdxs.Length > 0)
                            {
                                // markIdx has already moved past the current parent's children, so
                                // subtracting their count ends the range just before that parent.
                                prevTextEndIdx -= wordScrt.childIdxs.Length;
                            }

                            // Every markable, unmarked mark in the closed segment's range is
                            // auto-marked, together with its children, when the user marks already
                            // reach the segment's correct count.
                            for (int j = prevTextEndArracyIdx; j < prevTextEndIdx; ++j)
                            {
                                WordMark prevTextEndWordScrt = this.wordMarkObjs[j].GetComponent<WordMark>();
                                if (prevTextEndWordScrt != null && prevTextEndWordScrt.bMark && !prevTextEndWordScrt.isMarked)
                                {
                                    if (this.EnableWhiteBackground(prevTextEndWordScrt, true, !task.strikeOut, true))
                                    {
                                        prevTextEndWordScrt.isAutoMarked = true;
                                    }

                                    prevTextEndWordScrt.isMarked = true;

                                    if (prevTextEndWordScrt.childIdxs != null)
                                    {
                                        for (int k = 0; k < prevTextEndWordScrt.childIdxs.Length; ++k)
                                        {
                                            WordMark wordScrtChild = this.wordMarkObjs[prevTextEndWordScrt.childIdxs[k]].GetComponent<WordMark>();

                                            if (this.EnableWhiteBackground(wordScrtChild, true, !task.strikeOut, true))
                                            {
                                                wordScrtChild.isAutoMarked = true;
                                            }

                                            wordScrtChild.isMarked = true;

                                            j++;
                                        }
                                    }
                                }
                            }
                        }

                        markerSegmId = wordScrt.segmentIdx;
                        prevTextEndArracyIdx = prevTextEndIdx;
                    }
                    markIdx++;
                }
            }

            // Re-evaluates the restored answer. Because isLoadRes is set, count modes report this
            // check as not correct.
            int countCorrectAmount = this.CheckAllCorrect(true); // Conform with GENERAL SOLUTION

            bool isDone = result.status == TaskResult.Status.Done;
            if (this.wheel3d != null && isDone)
            {
                this.strPointSelVlast = this.wheel3d.strSelected;
                // A saved done result sets the wheel to the number of correct marks, so the wheel
                // matches the completed answer.
                this.wheel3d.SetPoint(countCorrectAmount.ToString()); // Чтобы нормализовать положение стрелочки в случае перевыполнения упражнения
            }
        }
    }
}
