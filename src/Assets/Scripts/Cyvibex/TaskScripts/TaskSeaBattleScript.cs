/*
 * Runs a sea-battle style verse memorization task. The uppercased verse becomes a grid of hidden
 * letter cells; the player aims at a cell, picks a letter on a wheel and fires, and a matching
 * letter reveals the cell and scores. SetAreas builds the grid from the "work" area, then builds
 * the footer controls from the "work2" area: fire button, aim, letter wheel, row and column
 * wheels, and a hint wheel of "letter(col,row)" entries. Update turns taps, drags and wheel
 * changes into the shared target index iLetterSel, which the firing, hint and aiming routines all
 * read. When the countdown timer reaches zero, a bot shot reveals a random hidden cell. Progress
 * is saved as one character per letter cell and restored by LoadResult.
 */
using System.Collections;
using UnityEngine;
using Cyvibex.Common;
using Cyvibex.Models.Tasks;
using Cyvibex.Models.Results;
using Cyvibex.TaskScripts.Common;
using System.Collections.Generic;
using System;
using Cyvibex.Handlers;
using Cyvibex.Utils;
using DG.Tweening;

namespace Cyvibex.TaskScripts
{
    public class TaskSeaBattleScript : TaskScript
    {
        #region Data

        /// <summary>
        /// Current task. Its verse is the text laid out in the grid, and its AnswerStarsCount feeds
        /// the star count in CheckAllCorrect. Start stops when this is null, so nothing else gets
        /// built.
        /// </summary>
        private Models.Tasks.TaskMemorizeKeyVerse task;
        /// <summary>
        /// Letter columns per grid row. CreateLettersGrid replaces the default before any index
        /// math uses it. Each grid row holds columnCount + 1 cells, so every index formula uses
        /// columnCount + 1 as the row stride.
        /// </summary>
        private int columnCount = 10;
        /// <summary>
        /// Letter wheel. Its selected string is the letter loaded onto the projectile when the
        /// player fires.
        /// </summary>
        private WheelAiming oWheelLetters;
        /// <summary>
        /// Column wheel with values "1".."columnCount". Its blue color matches the column number in
        /// the hint entries.
        /// </summary>
        private WheelAiming oWheelCoorG;
        /// <summary>
        /// Row wheel with one value per letter row. Its red color matches the row number in the
        /// hint entries.
        /// </summary>
        private WheelAiming oWheelCoorV;
        /// <summary>
        /// Hint wheel. Each entry is a letter followed by its colored "(col,row)" position, and
        /// changing the selection also moves the letter wheel to that letter.
        /// </summary>
        private WheelAiming oWheelHelp;
        private GameObject oStars3;

        /// <summary>
        /// Current row (V), column (G) and hint (H) wheel selections. The *Prev fields below hold
        /// the last handled values, so Update reacts only when a wheel actually changes.
        /// </summary>
        private string strPointSelV = "";
        private string strPointSelG = "";
        private string strPointSelH = "";
        private string strLetterWheelSel = "";

        /// <summary>
        /// When a tap or aim move sets a selection, the matching Prev field is set to the same
        /// value. This stops the wheel-following code in Update from moving the aim again on the
        /// next frame.
        /// </summary>
        private string strPointSelVPrev = "";
        private string strPointSelGPrev = "";
        private string strPointSelHPrev = "";

        private CustomParticles customParticles;

        private GameObject prefGridLetter;

        /// <summary>
        /// Bubble area transform. The timer slides down to the bubble's default y on the first hit,
        /// and the bubble moves back there when the task is finished.
        /// </summary>
        private Transform bubbleAreaTrf;
        private Vector2 bubbleAreaPosDef;
        private Vector2 workAreaSize;

        private GameObject oFooterArea;

        private GameObject prefWaterSplash;
        private GameObject oWaterSplash;

        private AudioClip fireSound;
        private AudioClip beepSound;

        private GameObject selLtrObj;

        private GameObject oHitLetter;
        private float windowScrollAreaHeight;
        private bool isHitLetter = false;
        /// <summary>
        /// Grid cells in row order, with columnCount + 1 cells per row. Index 0, every multiple of
        /// columnCount + 1, and the whole last row are not letter cells. The letter at row r,
        /// column c sits at r + (r - 1) * columnCount + (c - 1).
        /// </summary>
        private GameObject[] lettersGrid;
        private Transform trAim;
        /// <summary>
        /// Index in lettersGrid of the targeted cell. It stays -1 until SetAimOnNextLetter first
        /// runs.
        /// </summary>
        private int iLetterSel = -1;
        private ItemAnim fireAnimScrt;
        private Transform trTimer;
        private Transform selLetterObj;
        private GameObject dragObj;
        private ButtonS buttonFireScrt;
        /// <summary>
        /// Set while a bot shot is running. The timer reads "00:00" over several frames, and this
        /// flag makes only one botFire start.
        /// </summary>
        private bool isBotFire = false;
        /// <summary>
        /// Becomes true after a press on a coordinate wheel. It stays true until a later press
        /// lands on another recognized collider, so every change on those wheels keeps steering the
        /// aim.
        /// </summary>
        private bool dragWheel = false;
        /// <summary>
        /// Marks that the current press started on the hint wheel, so the letter wheel is synced
        /// after release.
        /// </summary>
        private bool dragWheelHelper = false;
        /// <summary>
        /// Verse with punctuation removed, in upper case. Its length bounds the hint search in
        /// SetNextPoint.
        /// </summary>
        private string verseStringP = "";
        /// <summary>
        /// Five countdown marks, each beeping at most once per timer round. botFire clears the
        /// flags for the next round.
        /// </summary>
        private BeepPr[] beepsPr;

        private TaskMemorizeKeyVerseResult result;
        private int wordLengthMax;
        private string verseString;
        private ItemAnim itemAnimSpt;
        /// <summary>
        /// One hint entry: the letter, and the colored "(col,row)" text placed after it on the hint
        /// wheel.
        /// </summary>
        private struct LetterHelp
        {
            public string sLetter;
            public string sPoint;
        }
        /// <summary>
        /// One countdown beep mark. isBeep records that it has already sounded this round.
        /// </summary>
        private struct BeepPr
        {
            public bool isBeep;
            public string beepTime;

        }
        private AudioSource subm;
        /// <summary>
        /// Non-null while fireAnim runs. Update starts no new shot until fireAnim clears it.
        /// </summary>
        private Coroutine fireAnimCo;

        #endregion

        #region Override methods
        /// <summary>
        /// Loads the task and sets up the beep marks. The scene itself is built later in SetAreas,
        /// through the LoadTaskAreas callback.
        /// </summary>
        void Start()
        {
            task = (Models.Tasks.TaskMemorizeKeyVerse)InitCurrentTask();
            if (task == null)
                return;
            // Beep marks are compared to the timer text as exact strings, so they must use the
            // same "mm:ss" form as sTime.
            beepsPr = new BeepPr[5];
            beepsPr[0].beepTime = "00:10";
            beepsPr[1].beepTime = "00:05";
            beepsPr[2].beepTime = "00:03";
            beepsPr[3].beepTime = "00:02";
            beepsPr[4].beepTime = "00:01";


            LoadTaskAreas(SetAreas);
        }
        /// <summary>
        /// Dispatches each task area by name. The "work2" footer needs lettersGrid and verseString,
        /// which only the "work" branch creates. So the footer is built only when "work" comes
        /// earlier in areasData; otherwise it is skipped.
        /// </summary>
        private void SetAreas(Task.Area[] areasData, BoxCollider bkgCollider)
        {
            for (int a = 0; a < areasData.Length; a++)
            {
                if (areasData[a].name == "bubble")
                {
                    bubbleAreaTrf = areasData[a].oArea.transform;
                    bubbleAreaPosDef = bubbleAreaTrf.localPosition;
                }
                else if (areasData[a].name == "work")
                {
                    // workAreaSize must be set here, before CreateLettersGrid sizes the grid from
                    // it.
                    workAreaSize = oWorkArea.GetComponent<BoxCollider>().size;

                    Rect rWindowArea = new Rect(0, 0, 0, 0);

                    GameObject prefFrame = (GameObject)Resources.Load("Prefabs/Tasks/Common/prefSeaBattlelFrame");
                    // Work area height as a percentage of screen height; for example, height 600
                    // on a 1200 screen gives 50.
                    float scaleY = workAreaSize.y / (CyvibexController.ScreenHeight / 100f);

                    GameObject frame = TaskUtils.CreateArea(prefFrame, "frame", gameObject, 0, scaleY, 100, out rWindowArea, new Vector3(0, 0, -95), new Vector3(0, 0, -95), new Color(1, 1, 1, 1), false);
                    frame.transform.SetParent(oWorkArea.transform);
                    Vector3 frTrf = frame.transform.localPosition;
                    // Centers the frame vertically inside the work area, whatever y CreateArea
                    // gave it.
                    frTrf.y = 0;
                    frame.transform.localPosition = frTrf;

                    CreateLettersGrid(task.verse);

                    trTimer = ((GameObject)Instantiate(Resources.Load("Prefabs/Tasks/Common/prefTimerScope"), Vector3.zero, Quaternion.identity)).transform;
                    trTimer.SetParent(transform);
                    trTimer.GetComponent<CircleTimerScript>().SetShowMode(true, true, 1, 16, new Color(), 35);
                    // The first round lasts 20 seconds. fireFlyAnim and botFire restart later
                    // rounds at 21.
                    trTimer.GetComponent<CircleTimerScript>().SetStartTime("00:20", 3);
                    trTimer.transform.SetParent(transform);
                    // Places the timer 70 units above the screen's top edge, out of view.
                    // fireFlyAnim brings it down on the first hit.
                    trTimer.localPosition = new Vector3(0, CyvibexController.ScreenHeight / 2 + 70, -150);
                }
                else if (areasData[a].name == "work2")
                {
                    oFooterArea = areasData[a].oArea;
                    if (lettersGrid != null)
                    {
                        CreateFooterArea(verseString);
                    }
                }


            }

        }
        /// <summary>
        /// Builds the letter grid for the verse, sets verseString, wordLengthMax and columnCount,
        /// and returns the grid size. Brackets are removed from verseString, which is used for
        /// sizing; the cells themselves are made from verseUp.
        /// </summary>
        private Vector2 CreateLettersGrid(String verse)
        {
            // The appended space is part of both strings, so it counts as one more grid character.
            String verseUp = verse.ToUpperS() + " ";
            verseString = verseUp.Replace("[", "").Replace("]", "");

            prefGridLetter = (GameObject)Resources.Load("Prefabs/Tasks/Common/prefLetter5");
            Vector2 prefLetterGridSize = prefGridLetter.GetComponentInChildren<BoxCollider>().size;

            //Find biggest word in verseString: wordLengthMax:
            String[] splitted = verseString.Split(TextUtils.punctuationMarks, StringSplitOptions.RemoveEmptyEntries);
            // wordLengthMax is the length of the longest piece between punctuation marks. It
            // changes only when a strictly longer piece appears.
            String maxWord = string.Empty;
            foreach (var s in splitted)
            {
                if (s.Length > maxWord.Length)
                {
                    wordLengthMax = s.Length;
                    maxWord = s;
                }
            }

            // heightDown is 3.25% of screen height, kept free above and below the grid.
            float heightDown = (CyvibexController.ScreenHeight / 100) * 3.25f;
            // Longer verses ask the layout for extra cells: over 30 characters adds 22%, over 20
            // adds 10%. For example, a 25-character verse asks for 25 + 2 = 27 cells.
            float gapLetterRows = verseString.Length > 30 ? 0.22f : verseString.Length > 20 ? 0.1f : 0;
            Vector2 countLettersOfGrid = TaskUtils.GetOptimalColRowCount(new Vector2(workAreaSize.x, workAreaSize.y - (heightDown * 2)), prefLetterGridSize, verseString.Length + (int)(verseString.Length * gapLetterRows));

            // columnCount is the larger of the suggested column count and wordLengthMax. For
            // example, 8 suggested columns and a 9-letter word give 9.
            columnCount = countLettersOfGrid.x <= wordLengthMax ? wordLengthMax : (int)countLettersOfGrid.x;

            Rect gridAreaLetter = new Rect(oWorkArea.transform.localPosition.x - workAreaSize.x / 2, oWorkArea.transform.localPosition.y + workAreaSize.y / 2, workAreaSize.x, workAreaSize.y);
            Vector2 gridSize;
            lettersGrid = TaskUtils.CreateLettersGrid(prefGridLetter, "gridLetter", oWorkArea, gridAreaLetter, verseUp.ToCharArray(), columnCount, new Vector2(0, 0), new Vector2(0, heightDown * 1.4f), -50, 0.6f, -gridAreaLetter.height * 0.01f, out gridSize, false);

            return gridSize;
        }
        /// <summary>
        /// Builds the footer controls, the miss splash and the hint list from the grid, then
        /// restores any saved result and calls SetTask. It reads lettersGrid and columnCount, so it
        /// must run after CreateLettersGrid.
        /// </summary>
        private void CreateFooterArea(String verseString)
        {
            verseStringP = verseString;
            foreach (var c in TextUtils.punctuationMarks)
            {
                verseStringP = verseStringP.Replace(c.ToString(), "");
            }
            verseStringP = verseStringP.ToUpperS();

            // Sorted letters with duplicates removed. They become the choices on the letter wheel.
            string allLetters = TextUtils.GetSortedNotDuplicateLetter(verseStringP);

            string allLettersTmp = "";
            allLetters = allLettersTmp.Length >= 4 ? allLettersTmp : allLetters;

            // On narrow screens, controls scale by safeAspect / 0.5625; for example, 0.45 gives
            // 0.8. Otherwise they stay at 1.
            float scaleY = CyvibexController.safeAspect <= 0.5f ? 1 * (CyvibexController.safeAspect / 0.5625f) : 1f;

            // Splash shown where a shot misses. Its collider is disabled so it does not catch the
            // raycasts in Update.
            oWaterSplash = (GameObject)Instantiate(Resources.Load("Prefabs/Tasks/Common/WaterSplash"), new Vector3(0, 0, 100), Quaternion.identity);
            oWaterSplash.transform.SetParent(transform);
            oWaterSplash.GetComponent<BoxCollider>().enabled = false;
            GameObject itemButton = (GameObject)Resources.Load("Prefabs/Tasks/Common/itemButton");
            GameObject goButton = Instantiate(itemButton, new Vector3(0, -369, -100), Quaternion.identity);
            goButton.GetComponent<tk2dSlicedSprite>().SetSprite("button_red");
            goButton.GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(120 * scaleY, 120 * scaleY);
            buttonFireScrt = goButton.GetComponentInChildren<ButtonS>();
            buttonFireScrt.transform.parent = oFooterArea.transform;

            // The aim reuses the button prefab. It is named "aim", which is the name Update's
            // collider test looks for when the aim is pressed.
            GameObject goAim = Instantiate(itemButton, new Vector3(0, 0, -200), Quaternion.identity);
            trAim = goAim.transform;
            trAim.SetParent(transform);
            trAim.name = "aim";
            // This ItemAnim moves the aim with GOTargetLerp. While animToTarget is true, Update
            // ignores taps and releases.
            itemAnimSpt = trAim.gameObject.AddComponent<ItemAnim>();

            trAim.GetComponent<tk2dSlicedSprite>().SetSprite("aim");

            fireSound = Resources.Load<AudioClip>("Sounds/pshshsh_sound_2");
            beepSound = Resources.Load<AudioClip>("Sounds/beep8c");

            GameObject prefFire = Resources.Load("Prefabs/Tasks/Common/fire") as GameObject;
            GameObject oFire = Instantiate(prefFire, new Vector3(0, -335, -90), Quaternion.identity);
            oFire.transform.SetParent(transform);
			// The projectile. fireAnim sends it to the targeted cell, and it shows the fired
			// letter.
			fireAnimScrt = oFire.GetComponent<ItemAnim>();

            ISunText textOFire = UTextCreate.CreateUiTextGO(oFire, "TextMesh");
            textOFire.FontSize(30f, 15f);
            textOFire.TextContainerSize = oFire.GetComponent<tk2dSlicedSprite>().dimensions * 0.95f;
            int iRow = 1;
            int iCol = 0;
            string verseSort = "";

            //fill hiden word:
            for (int i = 0; i < lettersGrid.Length; i++)
            {
                var ltr = lettersGrid[i].GetComponentInChildren<ISunText>();
                ltr.canvasOverrideSorting = true;
                // Row tracking for the grid layout. With columnCount 10, i = 0 is skipped, 1..10
                // are row 1, 11 is skipped, 12 moves iRow to 2, and so on. The last row is
                // excluded by the Length / (columnCount + 1) test.
                if (i > columnCount * iRow + iRow)
                    iRow++;
                if (iRow < lettersGrid.Length / (columnCount + 1) && i != columnCount * iRow + iRow && i > 0)
                {
                    // verseSort gathers only letter cells, in grid order, so position iCh in the
                    // next loop matches the cell being visited.
                    verseSort += ltr.text;
                    if (lettersGrid[i].GetComponent<ItemAnim>().selItem == 1)
                    {
                        // Cells already flagged as solved get the solved look again.
                        MarkLetterAsCorrect(i);
                    }
                }
            }
            iRow = 1;
            iCol = 0;
            List<LetterHelp> letterHelp = new List<LetterHelp>();
            int iCh = 0;
            int iRowCur = 1;
            for (int i = 0; i < lettersGrid.Length; i++)
            {
                if (i > columnCount * iRow + iRow)
                    iRow++;
                if (iRow < lettersGrid.Length / (columnCount + 1) && i != columnCount * iRow + iRow && i > 0)
                {
                    iCol++;
                    // iCh counts letter cells. Once it reaches columnCount * iRowCur, a new row
                    // starts and iCol returns to 1. With columnCount 10, the eleventh letter cell
                    // (iCh 10) becomes column 1.
                    if (iCh >= columnCount * iRowCur)
                    {
                        iRowCur++;
                        iCol = 1;
                    }
                    // Hints are made only for letters that are not punctuation and not yet solved.
                    if (!verseSort[iCh].IsPunctuationMark() && lettersGrid[i].GetComponent<ItemAnim>().selItem != 1)
                    {
                        LetterHelp ltrHelp = new LetterHelp();
                        ltrHelp.sLetter = verseSort[iCh].ToString();
                        // The column is wrapped in blue and the row in red, matching the two
                        // coordinate wheels. With the tags removed, letter A at column 3, row 2
                        // reads "A(3,2)", the form AnimHelper parses.
                        ltrHelp.sPoint = "(" + UTextCreate.ColorOpenTag + "#00ADEFFF>" + iCol.ToString() + UTextCreate.ColorCloseTag + "," + UTextCreate.ColorOpenTag + "#EF4036FF>" + iRow.ToString() + UTextCreate.ColorCloseTag + ")";
                        letterHelp.Add(ltrHelp);
                    }
                    iCh++;
                }
            }
            // Сортировка List<LetterHelp> letterHelp:
            int letterHelpCount = letterHelp.Count;
            // Exchange sort by the first character, so hints appear in letter order. Entries with
            // the same letter keep no guaranteed order.
            for (int i = 0; i < letterHelpCount - 1; i++)
            {
                for (int j = i + 1; j < letterHelpCount; j++)
                {
                    if (letterHelp[i].sLetter[0] > letterHelp[j].sLetter[0])
                    {
                        var w = letterHelp[i];
                        letterHelp[i] = letterHelp[j];
                        letterHelp[j] = w;
                    }
                }
            }
            // Конец сортировки List<LetterHelp> letterHelp


            string[] strsHelpLetter = new string[letterHelp.Count];
            for (int i = 0; i < letterHelp.Count; i++)
                strsHelpLetter[i] = letterHelp[i].sLetter + letterHelp[i].sPoint;

            // After the loops, iRow is the excluded last row, so letter rows are 1..iRow-1. For
            // example, 44 cells with columnCount 10 end with iRow 4, giving rows "1".."3".
            string[] strRow = new string[iRow - 1];
            for (int i = 1; i < iRow; i++)
                strRow[i - 1] = i.ToString();
            string[] strCol = new string[columnCount];
            for (int i = 1; i < columnCount + 1; i++)
                strCol[i - 1] = i.ToString();

            // The projectile starts on the fire button with z raised by 5. Its screen-width target
            // is temporary; fireAnim replaces it.
            buttonFireScrt.transform.localPosition = new Vector3(0, -80, -50);
            fireAnimScrt.transform.position = new Vector3(buttonFireScrt.transform.position.x, buttonFireScrt.transform.position.y, 5);
			fireAnimScrt.targetPosition = new Vector3(CyvibexController.ScreenWidth, buttonFireScrt.transform.position.y, buttonFireScrt.transform.position.z + 5);
			fireAnimScrt.startPosition = new Vector3(buttonFireScrt.transform.position.x, buttonFireScrt.transform.position.y, buttonFireScrt.transform.position.z + 5);
			fireAnimScrt.setToStartPos();
            fireAnimScrt.GetComponentInChildren<ISunText>().canvasOverrideSorting = true;

            oWheelLetters = WheelAiming.CreateNewInstance("LettersAdj", oFooterArea.transform, new Vector3(180 * scaleY, 45, 180 * scaleY), Vector3.zero, true, false, (Material)Resources.Load("Materials/LineMeter"), false);
            oWheelLetters.transform.localPosition = new Vector3(-170 * scaleY, -80, 0);
            oWheelLetters.CreatePointsW(8,  Array.ConvertAll(allLetters.ToCharArray(), c => c.ToString()), new Color(0.95f, 0.95f, 0.95f, 0.99f), strSize: 40);
            oWheelLetters.WheelFrameSpriteName = "frame_small_wheel";

            oWheelCoorV = WheelAiming.CreateNewInstance("CoorVAdj", oFooterArea.transform, new Vector3(90f, 40 * scaleY, 90), new Vector3(0, 0, 90), false, false, (Material)Resources.Load("Materials/LineMeter"), false);
            oWheelCoorV.transform.localPosition = new Vector3(220 * scaleY, -80, 0);
            oWheelCoorV.CreatePointsW(6, strRow, ColorUtils.HexToColor("EF4036", ""), strSize: 35);
            oWheelCoorV.WheelFrameSpriteName = "frame_small_wheel";

            oWheelCoorG = WheelAiming.CreateNewInstance("CoorGAdj", oFooterArea.transform, new Vector3(90 * scaleY, 45, 90 * scaleY), Vector3.zero, false, false, (Material)Resources.Load("Materials/LineMeter"), false);
            oWheelCoorG.transform.localPosition = new Vector3(115 * scaleY, -80, 0);
            oWheelCoorG.CreatePointsW(6, strCol, ColorUtils.HexToColor("00ADEF", ""), strSize: 35);
            oWheelCoorG.WheelFrameSpriteName = "frame_small_wheel";

            // Hint wheel entries contain color tags, so HTML markup is enabled for them.
            oWheelHelp = WheelAiming.CreateNewInstance("HelpAdj", oFooterArea.transform, new Vector3(520 * scaleY, 45, 520 * scaleY), Vector3.zero, false, true, (Material)Resources.Load("Materials/LineMeter1"), false);
            oWheelHelp.transform.localPosition = new Vector3(0, 60, 0);
            oWheelHelp.CreatePointsW(8, strsHelpLetter, new Color(0, 0, 0, 0.8f), strSize: 35, isHtmlMarkup: true);
            oWheelHelp.WheelFrameSpriteName = "frame_main_circle_o";
            oWheelHelp.WheelFrameSize = new Vector2(oWheelHelp.WheelFrameSize.x + CyvibexController.padding * 0.5f, oWheelHelp.WheelFrameSize.y + CyvibexController.padding * 0.5f);
            oWheelHelp.AimSpriteName = "triangle_main_circle";
            oWheelHelp.Aim1SpriteName = "triangle_main_circle";
            oWheelHelp.AimSize = new Vector2(15, 23);

            // Seeding the Prev value stops Update from treating the first hint as a change. The
            // first character of a hint entry is its letter.
            strPointSelHPrev = oWheelHelp.strSelected;
            strLetterWheelSel = oWheelLetters.strSelected;
            fireAnimScrt.GetComponentInChildren<ISunText>().text = strLetterWheelSel;
            // With no saved result, the letter wheel starts on the first hint's letter. LoadResult
            // restores the wheels itself when a result exists.
            if (!LoadResult())
            {
                String strStartPoint = strPointSelHPrev.Substring(0, 1);
                oWheelLetters.SetPoint(strStartPoint);
            }

            SetTask();
        }
        /// <summary>
        /// Aims at the first unsolved cell, then reports the start animation as finished after 0.1
        /// seconds.
        /// </summary>
        protected override void RunAnimOnStart()
        {
            StartCoroutine(RunAnimOnStartIe());
        }
        private IEnumerator RunAnimOnStartIe()
        {
            SetAimOnNextLetter();
            yield return new WaitForSeconds(0.1f);
            OnEndAnimOfStart();
        }
        /// <summary>
        /// Pauses or resumes the timer and all four wheels. Disabling the component stops Update
        /// while paused.
        /// </summary>
        public override void SetPause(bool value)
        {
			base.SetPause(value);
            if (trTimer != null)
            {
                var tim = trTimer.GetComponent<CircleTimerScript>();
                if (tim != null)
                    tim.timPaused = value;

            }
            else
                Debug.LogError("trTime is null !");

            oWheelHelp.GetComponent<WheelAiming>().SetPauseWheel(value);
            oWheelCoorG.GetComponent<WheelAiming>().SetPauseWheel(value);
            oWheelCoorV.GetComponent<WheelAiming>().SetPauseWheel(value);
            oWheelLetters.GetComponent<WheelAiming>().SetPauseWheel(value);
            enabled = !value;
            if (subm != null)
            {
                if (value)
                    subm.Pause();
                else
                    subm.UnPause();
            }

        }
        private void Update()
        {
            if (!InitBaseTaskUpdate())
                return;
            if (isStatusDone)
                return;
            // The hint hand may animate only while nothing is being dragged.
            isCanAnimHelper = (dragObj == null);

            // A result already marked Done stops all input handling for the rest of the session.
            if (currStatusFromResult == TaskResult.Status.Done)
            {
                isStatusDone = true;
                return;
            }
			// Presses count only while the aim is not moving to a target.
			if (InputS.GetMouseButtonDown(0) && dragObj == null && itemAnimSpt != null && !itemAnimSpt.animToTarget)
            {
                RaycastHit hit;
                Physics.Raycast(CyvibexController.mainCamera.ScreenPointToRay(posMouse), out hit, CyvibexController.RayDistance);

                if (hit.collider != null)
                {
                    if (HandHelper.isGameObject && !HandHelper.isAnimation)
                        HandHelper.AnimHelperStop();
                    string sName = hit.collider.name;
                    if (!string.IsNullOrEmpty(sName))
                    {
                        // Names are tested in this order, so a collider whose name contains "aim"
                        // wins over the other checks.
                        if (sName.IndexOf("aim") > -1)
                        {
                            dragObj = hit.collider.gameObject;
                            dragWheel = false;
                        }
                        else if (hit.collider.transform.parent != null && hit.collider.transform.parent.name.IndexOf("Letter") > -1)
                        {
                            // A press on a letter only ends wheel steering; the cell is selected
                            // on release.
                            dragWheel = false;
                        }
                        else if (sName.IndexOf("Coor") > -1)
                        {
                            // A press on a coordinate wheel turns on the per-frame wheel following
                            // further down.
                            dragWheel = true;
                        }
                        else if (sName.IndexOf("Help") > -1)
                        {
                            dragWheel = false;
                            dragWheelHelper = true;
                        }

                    }
                }
            }
			else if (InputS.GetMouseButtonUp(0))
            {
                RaycastHit hitDrag;
                if (dragObj != null)
                {
                    // The ray starts 2 units past the dragged aim's z and is cast toward +z, so
                    // the aim's own collider is behind its origin and cannot be hit.
                    var posR = posDrag;
                    posR.z = dragObj.transform.position.z + 2f;
                    Physics.Raycast(posR, new Vector3(0, 0, 1), out hitDrag, CyvibexController.RayDistance);
                }
                else
                    Physics.Raycast(CyvibexController.mainCamera.ScreenPointToRay(posMouse), out hitDrag, CyvibexController.RayDistance);


                if (itemAnimSpt != null && !itemAnimSpt.animToTarget)
                {
                    // A release that ends a coordinate-wheel drag does not retarget here; the
                    // wheel-following code handles it.
                    if (!dragWheel && hitDrag.collider != null && hitDrag.collider.transform.parent != null)
                    {
                        isHitLetter = false;
                        if (hitDrag.collider.transform.parent != null && hitDrag.collider.transform.parent.name.IndexOf("Letter") > -1)
                        {
                            selLetterObj = hitDrag.collider.gameObject.transform.parent;
                            isHitLetter = true;
                        }
                        GameObject goLetter = lettersGrid[iLetterSel];

                        // An aim dropped anywhere but on a letter slides back to the current
                        // target at speed 7.
                        if (!isHitLetter && dragObj != null && goLetter != null)
                        {
                            itemAnimSpt.GOTargetLerp(new Vector3(goLetter.transform.position.x, goLetter.transform.position.y, trAim.position.z), 7f);
                        }
                        else if (isHitLetter)
                        {
                            ItemAnim selLtrScrpt = selLetterObj != null ? selLetterObj.GetComponent<ItemAnim>() : null;
                            if (selLtrScrpt != null)
                            {
                                // itemId is the cell's index in lettersGrid. tag1 and tag2 are the
                                // values the row and column wheels use for that cell.
                                iLetterSel = selLtrScrpt.itemId;
                                itemAnimSpt.GOTargetLerp(new Vector3(selLetterObj.transform.position.x, selLetterObj.transform.position.y, trAim.position.z), 7f);

                                oWheelCoorV.SetPoint(selLtrScrpt.tag1);
                                oWheelCoorG.SetPoint(selLtrScrpt.tag2);
                                strPointSelVPrev = strPointSelV = selLtrScrpt.tag1;
                                strPointSelGPrev = strPointSelG = selLtrScrpt.tag2;
                            }
                        }
                    }
                }

                dragObj = null;
                if (dragWheelHelper)
                    StartCoroutine(SetPointOnWheelLetters());

                dragWheelHelper = false;

            }
            // Steers the aim from the wheels. For example, row 2, column 3 with columnCount 10
            // gives 2 + 10 + 2 = 14. Wheel values must parse as integers.
            if (dragWheel && oWheelCoorV != null && oWheelCoorG != null)
            {
                strPointSelV = oWheelCoorV.strSelected;
                strPointSelG = oWheelCoorG.strSelected;
                if (strPointSelV != strPointSelVPrev || strPointSelG != strPointSelGPrev)
                {
                    strPointSelVPrev = strPointSelV;
                    strPointSelGPrev = strPointSelG;
                    int i = int.Parse(strPointSelV);
                    int j = int.Parse(strPointSelG);
                    iLetterSel = i + (i - 1) * columnCount + (j - 1);
                    var letter = lettersGrid[iLetterSel];
                    if (letter != null)
                    {
                        itemAnimSpt.GOTargetLerp(new Vector3(letter.transform.position.x, letter.transform.position.y, trAim.position.z), 7f);
                    }
                }
            }

            if (oWheelHelp != null)
            {
                strPointSelH = oWheelHelp.strSelected;
                // A new hint selection moves the letter wheel to that hint's letter.
                if (strPointSelH != strPointSelHPrev)
                {
                    strPointSelHPrev = strPointSelH;
                    string strStartPoint = strPointSelH.Substring(0, 1);
                    oWheelLetters.SetPoint(strStartPoint);

                }
            }

            // At most one fireAnim runs at a time; further button releases are ignored until it
            // clears fireAnimCo.
            if (buttonFireScrt != null && buttonFireScrt.IsUpCheckOnce && fireAnimCo == null)
            {
                fireAnimCo = StartCoroutine(fireAnim());
            }

            if (trTimer != null)
            {
                string strTim = trTimer.GetComponent<CircleTimerScript>().sTime;
                // When time runs out, one bot shot starts. botFire resets isBotFire when it
                // finishes.
                if (strTim == "00:00")
                {
                    if (!isBotFire)
                    {
                        isBotFire = true;
                        StartCoroutine(botFire());
                    }
                }
                else
                    for (int i = 0; i < beepsPr.Length; i++)
                        if (strTim == beepsPr[i].beepTime && !beepsPr[i].isBeep)
                        {
                            CyvibexController.soundControl.PlayNewAudioOnce(beepSound);
                            beepsPr[i].isBeep = true;
                        }
            }

            if (dragObj != null)
            {
                // The dragged aim follows the pointer, 10 units below it, at its own z.
                dragObj.transform.position = new Vector3(posDrag.x, posDrag.y - 10, dragObj.transform.position.z);
            }

        }
        /// <summary>
        /// Shows the hint hand moving from the aim to the cell named by the current hint, then to
        /// the fire button. If that cell is already solved, it uses the next unsolved hint from
        /// SetNextPoint. If none is left, the hand stops.
        /// </summary>
        protected override bool AnimHelper()
        {
            if (!base.AnimHelper())
                return false;
            int nLetterSel = -1;
            // Removing the color tags leaves the "A(3,2)" form: letter, '(', column, ',', row,
            // ')'.
            String replacedText = strPointSelHPrev.Replace(UTextCreate.ColorOpenTag + "#00ADEFFF>", "").Replace(UTextCreate.ColorCloseTag, "").Replace(UTextCreate.ColorOpenTag + "#EF4036FF>", "");
            int colIndex = replacedText.IndexOf(',');
            // The column starts at index 2, after the letter and '('. In "A(3,2)", colIndex is 3,
            // so col is "3"; the row length is 5 - 3 - 1 = 1, so row is "2".
            int col = int.Parse(replacedText.Substring(2, colIndex - 2));
            int rowIndex = replacedText.IndexOf(')') - colIndex - 1;
            int row = int.Parse(replacedText.Substring(colIndex + 1, rowIndex));

            int nIndex = row + (row - 1) * columnCount + (col - 1);

            if (lettersGrid[nIndex].GetComponent<ItemAnim>().selItem == 0)
                nLetterSel = nIndex;
            else
                nLetterSel = SetNextPoint("");
            if (nLetterSel > -1)
            {
                Vector3 pointer1 = trAim.transform.position;
                Vector3 pointer2 = lettersGrid[nLetterSel].transform.position;
                Vector3 pointerS = fireAnimScrt.transform.position;

                HandHelper.Instance.AnimHelper(pointer1, pointer2, pointerS, "move2(1.0);click(0.5);move3(1.0);clreal(0.1);pause(0.8);", true);
            }
            else
                HandHelper.AnimHelperStop();
            return true;
        }
        #endregion Override methods

        #region Local helper methods
        /// <summary>
        /// Waits one frame, then up to 200 frames each for the hint wheel and the letter wheel to
        /// stop animating. Then it sets the letter wheel to the hint's letter if it shows something
        /// else.
        /// </summary>
        private IEnumerator SetPointOnWheelLetters()
        {
            yield return null;//needed for avoid any hang up in update method;
            int counter = 0;
            while (oWheelHelp.isAnimating && counter++ < 200)
            {
                yield return null;
            }
            counter = 0;
            while (oWheelLetters.isAnimating && counter++ < 200)
            {
                yield return null;
            }
            string strLetterWheel = oWheelLetters.strSelected;
            String strStartPoint = oWheelHelp.strSelected.Substring(0, 1);

            if (strLetterWheel != strStartPoint)
                oWheelLetters.SetPoint(strStartPoint);

        }

        /// <summary>
        /// If the letter matches the current target cell's text, or is empty, it walks the hint
        /// wheel with GetNextPoint. It selects the first hint whose cell is unsolved and returns
        /// that cell's index. It returns -1 if the letter differs or nothing is found.
        /// </summary>
        private int SetNextPoint(string strLetterWheel)
        {
            int nLetterSel = -1;
            if (strLetterWheel == lettersGrid[iLetterSel].GetComponentInChildren<ISunText>().text || strLetterWheel == "")
            {
                for (int i = 0; i < verseStringP.Length - 1; i++)
                {
                    string strPointSelH = oWheelHelp.GetNextPoint(i + 1);
                    //(<color=#00ADEFFF>1</color>,<color=#EF4036FF>2</color>)
                    int col = 0;
                    int row = 0;
                    try
                    {
                        // The skip of 10 covers '#', eight hex digits and '>', so colIndex lands
                        // on the column's first digit.
                        int colIndex = strPointSelH.IndexOf("#") + 10;
                        int closeIndex = strPointSelH.IndexOf("<", colIndex);
                        col = int.Parse(strPointSelH.Substring(colIndex, closeIndex - colIndex));
                        // It searches for the second '#' from past the closing tag after the
                        // column, as in the sample above, and skips 10 again to reach the row
                        // digits.
                        int rowIndex = strPointSelH.IndexOf("#", closeIndex + 8) + 10;
                        int closeIndexR = strPointSelH.IndexOf("<", rowIndex);
                        row = int.Parse(strPointSelH.Substring(rowIndex, closeIndexR - rowIndex));
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.Message);
                        // A hint that fails to parse is logged and rethrown, which aborts the
                        // caller.
                        throw;
                    }

                    int nIndex = row + (row - 1) * columnCount + (col - 1);


                    // The first hint whose cell is still unsolved becomes the hint wheel's
                    // selection.
                    if (lettersGrid[nIndex].GetComponent<ItemAnim>().selItem == 0)
                    {
                        oWheelHelp.SetPoint(strPointSelH);
                        nLetterSel = nIndex;
                        break;
                    }

                }
            }
            return nLetterSel;
        }
        /// <summary>
        /// Moves iLetterSel forward to the next cell with selItem 0. If none exists, it searches
        /// backward from the end. If either search finds one, the aim and the coordinate wheels
        /// move to it. When iLetterSel is already the last index, nothing changes.
        /// </summary>
        private void SetAimOnNextLetter()
        {
            var bNext = true;
            var bPrev = false;
            if (iLetterSel < lettersGrid.Length - 1)
            {
                //Next letter
                iLetterSel++;
                while (lettersGrid[iLetterSel].GetComponent<ItemAnim>().selItem != 0)
                {
                    iLetterSel++;
                    if (iLetterSel >= lettersGrid.Length)
                    {
                        bNext = false;
                        break;
                    }
                }
                if (!bNext)
                {
                    bPrev = true;
                    iLetterSel--;
                    while (lettersGrid[iLetterSel].GetComponent<ItemAnim>().selItem != 0)
                    {
                        iLetterSel--;
                        // The backward search stops at index 0 and reports nothing found; index 0
                        // itself is never tested.
                        if (iLetterSel <= 0)
                        {
                            bPrev = false;
                            break;
                        }
                    }
                }
                if (bNext || bPrev)
                {
                    selLetterObj = lettersGrid[iLetterSel].transform;
                    itemAnimSpt.GOTargetLerp(new Vector3(lettersGrid[iLetterSel].transform.position.x, lettersGrid[iLetterSel].transform.position.y, trAim.position.z), 7f);

                    ItemAnim selLtrScrpt = selLetterObj.GetComponent<ItemAnim>();
                    oWheelCoorV.SetPoint(selLtrScrpt.tag1);
                    oWheelCoorG.SetPoint(selLtrScrpt.tag2);
                    strPointSelVPrev = strPointSelV = selLtrScrpt.tag1;
                    strPointSelGPrev = strPointSelG = selLtrScrpt.tag2;
                }
            }
        }
        #endregion Local helper methods

        #region Anim
        /// <summary>
        /// Pulses each letter cell's text in turn, spending 0.08 seconds on every cell, skipped
        /// ones included. For example, 44 cells take about 3.5 seconds. Then it clears
        /// isAnswerAnimationPlaying, which CheckAllCorrect set.
        /// </summary>
        private IEnumerator LettersConsecutiveZoom()
        {
            int iRow = 1;
            for (int i = 0; i < lettersGrid.Length; i++)
            {
                Transform tr = lettersGrid[i].transform.Find("frLetter/bgLetter/letterMesh");
                if (i > columnCount * iRow + iRow)
                    iRow++;
                if (iRow < lettersGrid.Length / (columnCount + 1) && i != columnCount * iRow + iRow && i > 0)
                {
                    tr.DOScale(1.5f, 0.2f).SetLoops(2, LoopType.Yoyo);
                }
                yield return new WaitForSeconds(0.08f);
            }
            isAnswerAnimationPlaying = false;
        }
        /// <summary>
        /// Lowers alpha by the frame time until it reaches 0.5, about half a second, with a cap of
        /// 200 frames. Non-letter cells get light-gray text at that alpha, and the aim is hidden at
        /// the end.
        /// </summary>
        private IEnumerator FadeOutGridBackgraund()
        {
            int counter = 0;
            float alpha = 1f;
            while (alpha > 0.5f && counter++ < 200)
            {
                alpha -= Time.deltaTime;
                int iRow = 1;
                for (int i = 0; i < lettersGrid.Length; i++)
                {
                    Transform tr = lettersGrid[i].transform.Find("frLetter/bgLetter");
                    if (i > columnCount * iRow + iRow)
                        iRow++;
                    bool isLetterLeft = false;
                    if (iRow < lettersGrid.Length / (columnCount + 1) && i != columnCount * iRow + iRow && i > 0)
                    {
                        isLetterLeft = true;
                    }
                    if (!isLetterLeft)
                    {
                        Color c = tr.GetComponentInChildren<ISunText>().color;
                        c.r = 0.9f;
                        c.g = 0.9f;
                        c.b = 0.9f;
                        c.a = alpha;
                        tr.GetComponentInChildren<ISunText>().color = c;
                    }
                }
                if (alpha <= 0.5f)
                    break;
                yield return null;
            }
            trAim.GetComponent<Renderer>().enabled = false;
        }
        /// <summary>
        /// Launches the projectile at the targeted cell with smoke particles. Once the letter wheel
        /// settles, it loads the selected letter, advances the hint wheel, and hands the flight
        /// result to fireFlyAnim.
        /// </summary>
        private IEnumerator fireAnim()
        {
            CyvibexController.soundControl.PlayNewAudioOnce(fireSound);
            fireAnimScrt.targetPosition = new Vector3(lettersGrid[iLetterSel].transform.position.x, lettersGrid[iLetterSel].transform.position.y, -400);
            // Waits about ten frames' worth of time before the projectile starts moving.
            yield return new WaitForSeconds(Time.deltaTime * 10);
            fireAnimScrt.anim_speedLine = 850;
            fireAnimScrt.animToTargetLine = true;
            if (customParticles != null)
                customParticles.Stop();
            // Any earlier smoke is stopped first, because only the latest instance is kept in
            // customParticles.
            customParticles = CustomParticles.CreateInstance(fireAnimScrt.transform, "Textures/Particle_smoke");


            customParticles.PresetSeaBattle(); customParticles.Play();
            yield return new WaitForSeconds(0.1f);
            int counter = 0;
            fireAnimScrt.transform.position = new Vector3(fireAnimScrt.transform.position.x, fireAnimScrt.transform.position.y, -400);
            // Waits up to 200 frames for the letter wheel to stop, so the fired letter is the one
            // it lands on.
            while (oWheelLetters.isAnimating && counter++ < 200)
            {
                yield return null;
            }
            strLetterWheelSel = oWheelLetters.strSelected;
            fireAnimScrt.transform.GetComponentInChildren<ISunText>().text = strLetterWheelSel;
            fireAnimScrt.transform.GetComponentInChildren<ISunText>().canvasOverrideSorting = true;

            // Moves the hint wheel to the next unsolved hint only when the fired letter matches
            // the target.
            SetNextPoint(strLetterWheelSel);
            StartCoroutine(fireFlyAnim());
            // Cleared before the flight ends, so the next shot can start while this projectile is
            // still flying.
            fireAnimCo = null;
        }
        /// <summary>
        /// Waits until the projectile arrives, or 10 seconds at most, then returns it to the
        /// button. A matching letter on an unsolved cell counts as a hit; anything else plays the
        /// splash on that cell.
        /// </summary>
        private IEnumerator fireFlyAnim()
        {
            float elapsedTime = 0;
            const float MAX_ANIM_TIME_IN_SECONDS = 10;
            while (fireAnimScrt.animToTargetLine)
            {
                elapsedTime += Time.deltaTime;
                if (elapsedTime >= MAX_ANIM_TIME_IN_SECONDS)
                {
                    break;
                }
                yield return null;
            }
            if (customParticles != null)
                customParticles.Stop();

            fireAnimScrt.setToStartPos();
            var letter = lettersGrid[iLetterSel].GetComponentInChildren<ISunText>();

            if (strLetterWheelSel == letter.text && lettersGrid[iLetterSel].GetComponent<ItemAnim>().selItem == 0)
            {

                #region Animation

                // On the first hit the timer is still off screen. It slides down to the bubble's y
                // while the bubble slides above the screen.
                if (trTimer.localPosition.y > CyvibexController.ScreenHeight / 2)
                {
                    trTimer.DOLocalMoveY(bubbleAreaPosDef.y, 2f).SetEase(Ease.OutQuad);
                    bubbleAreaTrf.DOLocalMoveY(CyvibexController.ScreenHeight / 2 + bubbleAreaTrf.GetComponent<BoxCollider>().size.y / 2 + CyvibexController.padding * 2, 2f).SetEase(Ease.OutQuad);
                }

                #endregion Animation
                // Each hit restarts the countdown at 21 seconds and adds 5 to both the task and
                // the diamond score.
                trTimer.GetComponent<CircleTimerScript>().SetStartTime("00:21", 3);
                trTimer.GetComponent<CircleTimerScript>().timStart();
                int hitRightMove = 5;
                AddTaskAdditionalScore(hitRightMove);
                DiamondScorePanel.Instance.AddAdditionalScore(hitRightMove);
                ScoreFly.Show(transform, "+" + hitRightMove.ToString(), new Vector3(lettersGrid[iLetterSel].transform.position.x, lettersGrid[iLetterSel].transform.position.y, -250));
                if (lettersGrid[iLetterSel].GetComponent<ItemAnim>().selItem == 0)
                {
                    MarkLetterAsCorrect(iLetterSel);
                }
                StopHintHelper();
                // The completion check comes before moving the aim, so a finished grid triggers
                // the end animation at once.
                CheckAllCorrect();
                SetAimOnNextLetter();
            }
            else
            {
                oWaterSplash.GetComponent<tk2dSpriteAnimator>().ClipFps = 20;
                oWaterSplash.transform.position = new Vector3(lettersGrid[iLetterSel].transform.position.x, lettersGrid[iLetterSel].transform.position.y, -200);
                oWaterSplash.GetComponent<tk2dSpriteAnimator>().Play("watersplash");
            }
        }
        /// <summary>
        /// Bot shot at timeout. It resets the beep marks, picks a hidden cell, flies a copy of the
        /// projectile from the timer to it carrying that cell's own letter, and then marks the cell
        /// solved.
        /// </summary>
        private IEnumerator botFire()
        {
            for (int i = 0; i < beepsPr.Length; i++)
                beepsPr[i].isBeep = false;
            CyvibexController.soundControl.PlayNewAudioOnce(fireSound);
            yield return new WaitForSeconds(0.1f);
            List<int> letterIdxCovered = new List<int>();
            for (int i = 0; i < lettersGrid.Length; i++)
            {
                if (lettersGrid[i].GetComponent<ItemAnim>().selItem == 0)
                {
                    letterIdxCovered.Add(i);
                }
            }
            if (letterIdxCovered.Count > 0)
            {
                int rndLetIdx = UnityEngine.Random.Range(0, letterIdxCovered.Count - 1);
                int iLetterSelBot = letterIdxCovered[rndLetIdx];
                var letterBot = lettersGrid[iLetterSelBot].GetComponentInChildren<ISunText>();
                string strLetterWheel = letterBot.text;

                // The clone carries the player projectile's look and text. It is destroyed when it
                // lands.
                GameObject fireBot = Instantiate(fireAnimScrt.gameObject, Vector3.zero, Quaternion.identity);
                fireBot.transform.SetParent(transform);
                ItemAnim fireBotAnimScrt = fireBot.AddComponent<ItemAnim>();
                fireBot.transform.position = new Vector3(trTimer.transform.position.x, trTimer.transform.position.y, -400);
                fireBotAnimScrt.targetPosition = new Vector3(lettersGrid[iLetterSelBot].transform.position.x, lettersGrid[iLetterSelBot].transform.position.y, -400);
                fireBotAnimScrt.GetComponentInChildren<ISunText>().text = strLetterWheel;
                fireBotAnimScrt.GetComponentInChildren<ISunText>().canvasOverrideSorting = true;

                yield return new WaitForSeconds(0.01f);
                fireBotAnimScrt.anim_speedLine = 500;
                fireBotAnimScrt.animToTargetLine = true;

                customParticles = CustomParticles.CreateInstance(fireBotAnimScrt.transform, "Textures/Particle_smoke");

                customParticles.PresetSeaBattle(); customParticles.Play();
                yield return new WaitForSeconds(0.1f);
                float elapsedTime = 0;
                const float MAX_ANIM_TIME_IN_SECONDS = 10;
                // Waits for the clone to arrive, 10 seconds at most.
                while (fireBotAnimScrt.animToTargetLine)
                {
                    elapsedTime += Time.deltaTime;
                    if (elapsedTime >= MAX_ANIM_TIME_IN_SECONDS)
                    {
                        break;
                    }
                    yield return null;
                }
                customParticles.Stop();
                Destroy(fireBot);

                // The countdown is reset to 21 seconds for the next round.
                trTimer.GetComponent<CircleTimerScript>().SetStartTime("00:21", 3);

                // Clearing the flag lets the next timeout fire again. When no hidden cell exists,
                // nothing is fired and the flag stays set.
                isBotFire = false;
                if (lettersGrid[iLetterSelBot].GetComponent<ItemAnim>().selItem == 0)
                {
                    MarkLetterAsCorrect(iLetterSelBot);
                }
                CheckAllCorrect();
            }
        }
        #endregion Anim
        /// <summary>
        /// Gives a cell the solved look: a white backing, dark text, and a one-second turn to 90
        /// degrees on x. selItem 1 is the solved flag that every check in this class reads.
        /// </summary>
        private void MarkLetterAsCorrect(int letterIdx)
        {
            var letter = lettersGrid[letterIdx].GetComponentInChildren<ISunText>();
            letter.transf.parent.GetComponent<tk2dSlicedSprite>().color = new Color(1, 1, 1, 1);
            letter.color = new Color(0, 0, 0, 0.7f);
            lettersGrid[letterIdx].transform.DOLocalRotate(new Vector3(90, 0, 0), 1);
            lettersGrid[letterIdx].GetComponent<ItemAnim>().selItem = 1;
        }
        /// <summary>
        /// Counts cells with selItem 0 across the whole grid, so only cells with another selItem
        /// count as done. It reports the answer, and when nothing is left it runs the finish
        /// animation. isLoad is passed through to NotifyOnNewAnswerGiven.
        /// </summary>
        private bool CheckAllCorrect(bool isLoad = false)
        {
            int cntErrTmp = 0;
            bool isCorrect = true;
            for (int i = 0; i < lettersGrid.Length; i++)
            {
                if (lettersGrid[i].GetComponent<ItemAnim>().selItem == 0)
                {
                    isCorrect = false;
                    cntErrTmp++;
                }
            }
            // For example, AnswerStarsCount 5 with 2 hidden cells gives 3.
            SelectedAnswCount = task.AnswerStarsCount - cntErrTmp;
            NotifyOnNewAnswerGiven(isCorrect, isLoad);
            if (isCorrect)
            {
                isAnswerAnimationPlaying = true;
                #region Finish Animation
                trTimer.GetComponent<CircleTimerScript>().SetStartTime("00:00", 3);
                // The timer moves back up and stops only while it is not paused; the bubble
                // returns to its default position.
                if (!trTimer.GetComponent<CircleTimerScript>().timPaused)
                {
                    trTimer.DOLocalMoveY(CyvibexController.ScreenHeight / 2 + 70, 2f).SetEase(Ease.OutQuad);
                    trTimer.GetComponent<CircleTimerScript>().timStop();
                    bubbleAreaTrf.DOLocalMoveY(bubbleAreaPosDef.y, 2f).SetEase(Ease.OutQuad);
                }
                StartCoroutine(FadeOutGridBackgraund());
                StartCoroutine(LettersConsecutiveZoom());
                CyvibexController.soundControl.StopAudio();


                #endregion Finish Animation
            }
            return isCorrect;
        }

        public override void SaveResult()
        {
			if (PreviewMode || !_loaded)
                return;
            if (task == null)
            {
                Debug.LogWarning("no current task init, can't save result!");
                return;
            }
            string strResult = "";
            int iRow = 1;
            for (int i = 0; i < lettersGrid.Length; i++)
            {
                if (i > columnCount * iRow + iRow)
                    iRow++;
                if (iRow < lettersGrid.Length / (columnCount + 1) && i != columnCount * iRow + iRow && i > 0)
                {
                    string s = lettersGrid[i].GetComponentInChildren<ISunText>().text;
                    if (!s[0].IsPunctuationMark())
                    {
                        if (lettersGrid[i].GetComponent<ItemAnim>().selItem == 1)
                            strResult += s;
                        else
                            strResult += "_";
                    }
                    else
                        strResult += "_";
                }
            }
            TaskMemorizeKeyVerseResult resultTask = new TaskMemorizeKeyVerseResult(task.taskId);
            resultTask.text = strResult;
            resultTask.selected = oWheelHelp.strSelected;
            SaveCurrentResult(resultTask);
        }
        /// <summary>
        /// Reads the saved result. Each letter cell takes the next saved character, and any
        /// character other than '_' marks the cell solved, so the order matches SaveResult. It
        /// returns true only when saved text exists.
        /// </summary>
        private bool LoadResult()
        {
            result = (TaskMemorizeKeyVerseResult)LessonResult.GetTaskResult(task);
            bool isResult = false;
            if (result != null && !string.IsNullOrEmpty(result.text))
            {
                char[] resultChars = result.text.ToCharArray();
                int iCh = 0;
                int iRow = 1;
                for (int i = 0; i < lettersGrid.Length; i++)
                {
                    if (i > columnCount * iRow + iRow)
                        iRow++;
                    if (iRow < lettersGrid.Length / (columnCount + 1) && i != columnCount * iRow + iRow && i > 0)
                    {
                        // A saved text shorter than the grid leaves the remaining cells hidden.
                        if (iCh < resultChars.Length && resultChars[iCh] != '_' && lettersGrid[i].GetComponent<ItemAnim>().selItem == 0)
                        {
                            MarkLetterAsCorrect(i);
                        }
                        iCh++;
                    }
                }
                CheckAllCorrect(true);
                if (!result.IsDone())
                {
                    // A hint selection is restored only if it is longer than 8 characters; null or
                    // shorter values are ignored.
                    if (result.selected != null && result.selected.Length > 8)
                    {
                        oWheelHelp.SetPoint(result.selected);
                        String strStartPoint = result.selected.Substring(0, 1);
                        oWheelLetters.SetPoint(strStartPoint);
                    }

                }
                else
                {
                    // A finished result hides the aim and fades the grid.
                    trAim.GetComponent<Renderer>().enabled = false;
                    StartCoroutine(FadeOutGridBackgraund());
                }
                isResult = true;
            }
            return isResult;
        }
    }

}
