/*
 * Runs a crossword task. It builds a letter grid from the task's horizontal and vertical word
 * data, lets the player tap a cell to pick one of the words through it, and fills that word from
 * the device keyboard, an on-screen keyboard or hint effects. Start loads the task and passes
 * SetAreas to LoadTaskAreas; SetAreas lays out the areas and grid, then LoadResult restores saved
 * letters before SetTask runs. Update turns taps and characters into cell edits, completes words
 * through CheckWordCorrect and SetWordCompleted, and saves progress. Selecting a word raises the
 * panels and zooms the grid onto it; solving it or tapping the work area puts everything back.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Cyvibex.Models.Tasks;
using Cyvibex.Utils;
using Cyvibex.Handlers;
using Cyvibex.Models.TaskParts;
using Cyvibex.Common;
using Cyvibex.TaskScripts.Common;

namespace Cyvibex.TaskScripts
{
  public class TaskCrosswordScript : TaskScript
  {
    /// <summary>
    /// Maps each word index to its grid cell indices in letter order. Horizontal words take indices
    /// 0 to hcwData.Length - 1 and vertical words follow, so vertical word i is stored under
    /// hcwData.Length + i; a crossing cell appears in two lists.
    /// </summary>
    private Dictionary<int, List<int>> wordsIdxGrid = new Dictionary<int, List<int>>();
    // distinguish words by numbers
    private List<WordNumEx> wordNums = new List<WordNumEx>();

    private TaskCrossword task;

    // selected touchscreen letter
   	private string inputStr = string.Empty;
   	/// <summary>
   	/// Text from the on-screen keyboard callbacks and the find-button hint, with "\b" meaning
   	/// backspace; Update appends it to inputStr and clears it at the end of a handled frame, so a
   	/// callback's value is used once.
   	/// </summary>
   	private string inputStrTouch = string.Empty;

    private GameObject oTitleBubbleArea;
    /// <summary>
    /// Word currently painted in the selection color, or -1; it is repainted with the default
    /// background before another word is highlighted.
    /// </summary>
    private int inxLastSelectedWord = -1;

    private Vector2 workAreaSize;
    private Vector2 descriptionPanelSize;
    private Vector2 descrBubbleSize;

    private GameObject letterPrefab;
    private CwData[] m_vWordsData;
    private CwData[] m_hWordsData;
    private string descriptionText = string.Empty;
    private string newdescrText = string.Empty;

    /// <summary>
    /// Letter tapped last when a word was picked; tapping the same crossing letter again switches
    /// to the other word through it.
    /// </summary>
    private Transform lastSelectedLetter;
    /// <summary>
    /// Sprite of the cell that takes the next character. For the rotating prefab this is the
    /// letterSprW child sprite, for the flat prefab the letter root's sliced sprite, which is why
    /// the code checks for a letterMesh child before deciding where the LetterScript is.
    /// </summary>
    private tk2dBaseSprite selectedLetter;
    /// <summary>
    /// Index of the selected word in wordsIdxGrid, or -1 when none; typed input is applied only
    /// while it is zero or more.
    /// </summary>
    private int inxWordSel = -1;
    private Vector3 wordsPosStart = Vector3.zero;
    private Vector3 wordsScaleStart = Vector3.zero;

    private CustomParticles pEmitter;
    private float keybPosY_top;
    /// <summary>
    /// Keyboard top saved when a word was selected; -1000 marks the default layout, and a work-area
    /// tap only zooms out while this is above the bottom screen edge plus 50.
    /// </summary>
    private float keybPosY_top_prev = -1000;

    private GameObject descriptionPanelObj;
    private BubbleUI_Script descriptionBubbleScrt;
    /// <summary>
    /// Clue text per word, indexed like wordsIdxGrid.
    /// </summary>
    private string[] descriptTexts;

    private float moveDuration = 0.3f;
    /// <summary>
    /// True while the raised, zoomed layout is in place; setZoomAnim sets it and SetAreasToDefPos
    /// clears it.
    /// </summary>
    private bool isAreasOnTop = false;
    private Color correctColor;
    private Color letterColorDef;
    private Color letterBgColorDef;
    private Color wordSelectedColor;
    private Color customKeybBgColor = new Color(0.3f, 0.3f, 0.3f, 0.7f);
    /// <summary>
    /// True for the flat custom letter prefab, which is not rotated away when every word is solved.
    /// </summary>
    private bool isSimplePref = false;

    private Transform gridTrf;
    private float titleAreaDefPosY;
    private bool isIgnoringInput = false; // when the area animate to other positions, no input events are necessary to ignore
    
    private bool isCustomKeyboard = false;
    private bool isQwertyKeyb = true;
    private bool isZoomMode = false;
    /// <summary>
    /// While true, letters typed by the simulated hand are shown but not stored in
    /// lettersGridInput, and a correctly typed cell keeps its "ltr" name, so HideLetter can put
    /// back what the player had typed.
    /// </summary>
    private bool isRestoreLetterAfterHint = true;
    private Vector2 titleAreaSize;
    // bottom      
    private float topBarPosBottom;
    private float descrPosBottom;

    private float custKeybHiddenPosY;
    private float custKeybShownPosY;

    private Vector3 findBtnPos;
    private float workAreaDefPosY;
    private float workAreaDefHeight;
    private float workAreaHeightNew;
    private float workAreaNewPosY;
    /// <summary>
    /// Word chosen by AnimHelper; while the hand animation runs, a tap selects this word instead of
    /// applying the choice rules of SelectWordByLetter.
    /// </summary>
    private int wordIdxForAnimHelper = -1;
    /// <summary>
    /// Y of the description panel while hidden; SetAreasToDefPos slides the panel back here.
    /// </summary>
    private float descrHiddenPozY;
    private ButtonS_UI findBtnScrt;
    /// <summary>
    /// One cell object per grid position in row-major order; a cell holding a letter has the letter
    /// object as its first child, named "ltr" while editable and "lt_" once locked.
    /// </summary>
    private GameObject[] lettersGrid;
    /// <summary>
    /// Letter stored for each cell, null or empty when blank. CheckWordCorrect, SaveResult and
    /// RestoreLetterAfterHint read this rather than the displayed text.
    /// </summary>
    private string[] lettersGridInput;
    private bool isDescripOnTop = false;
    private float customKeybHeight;
    private CustomKeyboard customKeyboard;
    private Transform keybTrf;
    private Vector2 keybAreaSize;
    private GameObject[] keybLettersObjs;
    private string strGuiTest = "";
    private Transform tLetterSel;
    /// <summary>
    /// Click state: a mouse-down sets 1, or 2 if the ray hit a collider that is neither a letter
    /// nor the work area; a handled mouse-up sets 2; a frame with neither event resets it to 0. A
    /// mouse-up is ignored while it is 2, a repeated mouse-down while it is 1.
    /// </summary>
    private int mouseDoubleClickProtection = 0;
    /// <summary>
    /// First cell of each word, filled by ShowWordsFirstLetters and read by HideFirstLetters.
    /// </summary>
    private int[] firstLettersIdxs;
    /// <summary>
    /// StartTaskHintsEffect stops and replaces this reveal, so only one runs at a time.
    /// </summary>
    private Coroutine showWordsCoroutine;
    /// <summary>
    /// Pending delayed restore after the hand helper's fake delete; OnInterruptHelper stops it and
    /// restores at once.
    /// </summary>
    private Coroutine HideWordLettersCo;
    private CustomParticles customParticles;
    /// <summary>
    /// Non-null while a star-flight hint runs; OpenSelectedLetterInWord returns early until the
    /// coroutine clears it.
    /// </summary>
    private Coroutine OpenSelectedLetterEffectCo;
    /// <summary>
    /// Non-null while a keyboard-hand hint runs; same guard as the star-flight handle.
    /// </summary>
    private Coroutine AnimHelperLetterCo;

    private void Start()
    {
      // Without a crossword task the method returns before any layout is built.
      task = (TaskCrossword)InitCurrentTask();
      if (task == null) return;
      isCustomKeyboard = task.keyboardType != CustomKeyboard.KeybType.None;
      isZoomMode = task.isZoomMode;

      isCustomKeyboard = false;

      // Reports the task opening, with the keyboard flag, through Main.SendEvent.
      string action = "TaskCrossword";
      Dictionary<string, object> parameters = new Dictionary<string, object>();
      parameters.Add("CustomKeyboard", isCustomKeyboard);
      Main.SendEvent(action, parameters);

      // Starting keyboard top: bottom screen edge plus the navigation bar height, in coordinates
      // centred on the screen.
      keybPosY_top = -CyvibexController.ScreenHeight / 2 + CyvibexController.GetNaviBarHeight();

      if (task.vcwData.Length < 1)
        Debug.LogWarning("No vcwData found!");
      m_vWordsData = task.vcwData;
      m_hWordsData = task.hcwData;
      // A missing title is replaced by an empty string so later code can read it.
      if (task.title == null || task.title.Length <= 0)
      {
        Debug.LogWarning("No title text!");
        task.title = string.Empty;
      }

      // Bottom of the top bar, taken as 35% of its height below the top screen edge; the raised
      // layout hangs the work area from this line.
      topBarPosBottom = CyvibexController.ScreenHeight / 2 - ScorePanel.topbarHeight * 0.35f;

      // SetAreas is the callback that receives the loaded areas and does the remaining setup.
      LoadTaskAreas(new TaskAreas(SetAreas));
    }

    /// <summary>
    /// Lays out the title bubble, the work area, the description panel with its find button and, on
    /// the custom keyboard path, the keyboard, then builds the grid. This must finish before
    /// LoadResult, which writes into grid cells, and before SetTask.
    /// </summary>
    private void SetAreas(Task.Area[] areasData, BoxCollider bkgCollider)
    {
      for (int i = 0; i < areasData.Length; i++)
      {
        if (areasData[i].name == "bubble")
        {
          // A z of -100 keeps the title bubble in front; its default y and collider size feed
          // SetAreasToDefPos and the layout maths.
          oTitleBubbleArea = areasData[i].oArea;
          Vector3 titlePos = oTitleBubbleArea.transform.localPosition;
          titlePos.z = -100;
          oTitleBubbleArea.transform.localPosition = titlePos;

          titleAreaDefPosY = titlePos.y;
          titleAreaSize = oTitleBubbleArea.GetComponent<BoxCollider>().size;
        }
        else if (areasData[i].name == "work" && oWorkArea != null)
        {
          workAreaSize = oWorkArea.GetComponent<BoxCollider>().size; // СТАРТОВЫЙ РАЗМЕР зоны заданий

          // The description panel spans the screen width and is seven paddings tall.
          descriptionPanelSize = new Vector2(CyvibexController.ScreenWidth, CyvibexController.padding * 7);
          descriptionPanelObj = SunSprite.CreateSpriteFromTexture("DescriptionPanel", base.transform, descriptionPanelSize, "Textures/bg-option", false, false, 0f, 0f, TaskUtils.Anchor.MiddleCenter, false).gameObject;
          Vector3 descrPos = descriptionPanelObj.transform.localPosition;
          // Hidden position: centred just under the work area's bottom edge with a one-padding
          // gap, and pushed back in z by the base move constant times the screen height.
          descrPos.y = descrHiddenPozY = oWorkArea.transform.localPosition.y - oWorkArea.GetComponent<BoxCollider>().size.y / 2 - descriptionPanelSize.y / 2 - CyvibexController.padding;
          descrPos.z = -CyvibexController.ScreenHeight * PERCENT_WIDTH_TO_MOVE_IN;

          descrBubbleSize = new Vector2(descriptionPanelSize.x * 0.85f, descriptionPanelSize.y);
          // The bubble is 85% of the panel width; its left text padding is four paddings on the
          // custom keyboard path and one otherwise.
          descriptionBubbleScrt = TaskUtils.CreateBubble(" ", descrBubbleSize, "DescriptionBubble", descriptionPanelObj.transform, -CyvibexController.padding, false, 0.0f, 0.0f, new Vector4(CyvibexController.padding * (isCustomKeyboard ? 4 : 1), 0, 0, CyvibexController.padding * 1.2f), "Textures/bg-option",
                                    new Color(1f, 1f, 1f, 0.93f), areasData[i].fontColor, areasData[i].itemsFontEffectColor, false, TaskUtils.Anchor.UpperCenter).
                                    GetComponentInChildren<BubbleUI_Script>();

          // смещаем окошко с описанием чуть влево, чтобы осталась справа лупа и позволить окошку расширяться
          float newBblLocalPosX = 0 - descriptionPanelSize.x * 0.5f + descrBubbleSize.x * 0.5f;
          descriptionBubbleScrt.transform.localPosition = new Vector3(newBblLocalPosX, 0, -1);

          Vector2 finBtnBgrSize = new Vector2(CyvibexController.padding * 4, CyvibexController.padding * 4);
          // Puts the find button right of the bubble. With a screen width of 1000 the bubble is
          // 850 wide and centred at -75, so its right edge is at 350 and the button's centre is
          // 350 plus half the button width.
          float findBtnLocalPosX = newBblLocalPosX + descrBubbleSize.x * 0.5f + finBtnBgrSize.x * 0.5f;
          Texture2D trFindIcon = Resources.Load<Texture2D>( "Textures/find_btn1");
          findBtnScrt = ButtonS_UI.CreateButtonS(descriptionPanelObj.transform, new Vector3(findBtnLocalPosX, 0, -1), trFindIcon, false, finBtnBgrSize, default(Color), "", 0);
          // A click opens the next wrong letter of the selected word through
          // OpenSelectedLetterInWord.
          findBtnScrt.SubscribeOnButtonClick(OnClickFindBtn);

          if (isCustomKeyboard)
          {
            // With the on-screen keyboard the panel hides just below the bottom screen edge
            // instead of under the work area.
            descrPos.y = descrHiddenPozY = -(CyvibexController.ScreenHeight * 0.5f + descriptionPanelSize.y * 0.5f + CyvibexController.padding * 0.5f);
            customKeybHeight = CreateCustomKeybObj();

            // The new work-area height is the distance from the title bubble's bottom edge down to
            // the keyboard top (bottom edge plus navigation bar plus keyboard height); sprite,
            // collider and workAreaSize all take it.
            float titleBubbleY = titleAreaDefPosY - titleAreaSize.y * 0.5f + (CyvibexController.ScreenHeight * 0.5f - CyvibexController.GetNaviBarHeight() - customKeybHeight); // СТАРТОВЫЙ КРАЙ ЗОНЫ ЗАДАНИЯ
            Vector3 workPos = oWorkArea.transform.localPosition;
            BoxCollider workArCollider = oWorkArea.GetComponent<BoxCollider>();
            Vector2 dimensions;
            oWorkArea.GetComponent<tk2dSlicedSprite>().dimensions = dimensions = workAreaSize = new Vector2(workAreaSize.x, titleBubbleY);
            workArCollider.size = dimensions;
            float titleOffset = titleAreaDefPosY - titleAreaSize.y * 0.5f + (CyvibexController.ScreenHeight * 0.5f - CyvibexController.GetNaviBarHeight()); // Задел под TitleBar
            // Centres the work area halfway across titleOffset, the span from the title bottom
            // down to the navigation bar.
            workPos.y = titleAreaDefPosY - titleAreaSize.y * 0.5f - titleOffset * 0.5f;
            oWorkArea.transform.localPosition = workPos;
          }
          descriptionPanelObj.transform.localPosition = descrPos;
          // The panel stays inactive until SetAreasToTopPos shows it.
          descriptionPanelObj.SetActive(false);

          // A default item background color selects the rotating letter prefab with built-in
          // colors; any other value sends the area's colors to a flat custom prefab.
          if (areasData[i].itemsBgColor == default(Color))
          {
            letterPrefab = TaskUtils.CreateRotatingLetterPrefab();
            Transform letterSprWTrf = letterPrefab.transform.Find("letterSprW");
            letterColorDef = new Color32(110, 30, 0, 255);
            letterSprWTrf.Find("letterMesh").GetComponent<ISunText>().color = letterColorDef;
            letterBgColorDef = letterSprWTrf.GetComponent<tk2dSprite>().color = new Color(0.9f, 0.7f, 0.9f, 1);

            // Selection and correct colors fall back to built-in values when the area leaves them
            // at default.
            this.wordSelectedColor = areasData[i].selectedItemsBgColor == default(Color) ? new Color(0.6f, 0.8f, 0.99f, 1f) : areasData[i].selectedItemsBgColor;
            this.correctColor = areasData[i].selectedItemsFontColor == default(Color) ? Color.white : areasData[i].selectedItemsFontColor;
          }
          else
          {
            letterColorDef = areasData[i].itemsFontColor;
            letterBgColorDef = areasData[i].itemsBgColor;

            wordSelectedColor = areasData[i].selectedItemsBgColor;
            correctColor = areasData[i].selectedItemsFontColor;
            letterPrefab = TaskUtils.CreateCustomLetterPrefab("texture_stroke", 55, 0.5f, letterBgColorDef, letterColorDef).gameObject;
            // The custom prefab gets its LetterScript here, so every letter object carries one.
            letterPrefab.AddComponent<LetterScript>();

            isSimplePref = true;
          }
          // Default height and y are read after any resize above, so SetAreasToDefPos restores the
          // laid-out size rather than the scene size.
          CreateWordsGrid(oWorkArea);
          workAreaDefHeight = workAreaSize.y;
          workAreaDefPosY = oWorkArea.transform.localPosition.y;
        }
      }

      // LoadResult writes into grid cells, which exist only after the work-area branch has run.
      LoadResult();
      SetTask();
    }

    //==========================================================================================
    private void SetAreasToTopPos(float keybTopPos) {
      // смещаю панель вверх
      Vector3 titlePos = oTitleBubbleArea.transform.localPosition;
      // Moves the title bubble fully above the screen: its bottom edge ends 10 units over the top
      // edge.
      titlePos.y = CyvibexController.ScreenHeight * 0.5f + titleAreaSize.y * 0.5f + 10;
      oTitleBubbleArea.transform.DOLocalMove(titlePos, moveDuration);

      Vector3 workPos = oWorkArea.transform.localPosition;
      descriptionPanelObj.SetActive(true);
      Vector3 descrPos = descriptionPanelObj.transform.localPosition;

      // On the custom keyboard path the panel goes either above the keyboard or under the top bar,
      // chosen by isDescripOnTop, and the keyboard slides up.
      if (isCustomKeyboard) {
        if (!isDescripOnTop) {
          workAreaHeightNew = workAreaDefHeight - descriptionPanelSize.y;
          oWorkArea.GetComponent<tk2dSlicedSprite>().dimensions = workAreaSize = new Vector2(oWorkArea.GetComponent<tk2dSlicedSprite>().dimensions.x, workAreaHeightNew);
          // Stacks upward from the keyboard: keyboard top, then the panel, then the shortened work
          // area, whose centre is half its height higher.
          workAreaNewPosY = custKeybShownPosY + keybAreaSize.y * 0.5f + descriptionPanelSize.y + workAreaHeightNew * 0.5f;
          descrPos.y = workAreaNewPosY - workAreaHeightNew * 0.5f - descriptionPanelSize.y * 0.5f;
        } else {
          // Panel hangs half a padding under the top bar; the work area keeps its default height
          // and is centred in the space from the panel's bottom down to the keyboard top.
          descrPos.y = topBarPosBottom - CyvibexController.padding * 0.5f - descriptionPanelSize.y * 0.5f;
          workAreaHeightNew = workAreaDefHeight;
          descrPosBottom = topBarPosBottom - CyvibexController.padding * 0.5f - descriptionPanelSize.y;
          float workLocalcoordSpaceBottomY = descrPosBottom + (CyvibexController.ScreenHeight * 0.5f - CyvibexController.GetNaviBarHeight() - customKeybHeight);
          workAreaNewPosY = descrPosBottom - workLocalcoordSpaceBottomY * 0.5f;
        }
        keybTrf.DOLocalMoveY(custKeybShownPosY, PERCENT_WIDTH_TO_MOVE_IN);
      } else {
        // The work area fills from the top bar down to keybTopPos and the panel sits one padding
        // below it. Example: top bar bottom 500 and keybTopPos -200 give height 700 and centre y
        // 150.
        workAreaHeightNew = topBarPosBottom - (isCustomKeyboard ? customKeybHeight : keybTopPos);
        oWorkArea.GetComponent<tk2dSlicedSprite>().dimensions = workAreaSize = new Vector2(oWorkArea.GetComponent<tk2dSlicedSprite>().dimensions.x, workAreaHeightNew);
        workAreaNewPosY = topBarPosBottom - workAreaHeightNew / 2;
        descrPos.y = workAreaNewPosY - workAreaHeightNew / 2 - descriptionPanelSize.y / 2 - CyvibexController.padding;
      }
      // The panel and keyboard use the base class constant as tween time, while the title and work
      // area use moveDuration.
      descriptionPanelObj.transform.DOLocalMove(descrPos, PERCENT_WIDTH_TO_MOVE_IN);  

      workPos.y = workAreaNewPosY;
      
      oWorkArea.transform.DOLocalMove(workPos, moveDuration);
    }

    private void SetAreasToDefPos() 
    {
      // смещаю панель на место
      Vector3 titlePos = oTitleBubbleArea.transform.localPosition;
      titlePos.y = titleAreaDefPosY;
      oTitleBubbleArea.transform.DOLocalMove(titlePos, PERCENT_WIDTH_TO_MOVE_IN);

      // Size is restored at once while the position tweens.
      oWorkArea.GetComponent<tk2dSlicedSprite>().dimensions = workAreaSize = new Vector2(oWorkArea.GetComponent<tk2dSlicedSprite>().dimensions.x, workAreaDefHeight);
      Vector3 workPos = oWorkArea.transform.localPosition;
      workPos.y = workAreaDefPosY;
      oWorkArea.transform.DOLocalMove(workPos, PERCENT_WIDTH_TO_MOVE_IN);

      Vector3 descrPos = descriptionPanelObj.transform.localPosition;
      descrPos.y = descrHiddenPozY;
      // The panel is deactivated only after its tween ends, so it stays visible while sliding out.
      descriptionPanelObj.transform.DOLocalMove(descrPos, PERCENT_WIDTH_TO_MOVE_IN).OnComplete(() => descriptionPanelObj.SetActive(false));

      // keybTrf exists only once CreateCustomKeybObj has run.
      if (keybTrf != null)
        keybTrf.DOLocalMoveY(custKeybHiddenPosY, PERCENT_WIDTH_TO_MOVE_IN);

      isAreasOnTop = false;
    }

    /// <summary>
    /// Builds the cells and letter objects and fills wordsIdxGrid, descriptTexts and wordNums; rows
    /// and columns in the task data are 1-based.
    /// </summary>
    private void CreateWordsGrid(GameObject parentArea)
    {
      // Column count is the furthest column reached by a horizontal word: a 3-letter word starting
      // at column 3 ends at column 5. Rows come only from vertical words the same way, and both
      // counts start at 1.
      int kolCell = 1;
      for (int i = 0; i < m_hWordsData.Length; i++)
        if (m_hWordsData[i].word.Length + m_hWordsData[i].iCol - 1 > kolCell)
          kolCell = m_hWordsData[i].word.Length + m_hWordsData[i].iCol - 1;
      int kolRow = 1;
      for (int i = 0; i < m_vWordsData.Length; i++)
        if (m_vWordsData[i].word.Length + m_vWordsData[i].iRow - 1 > kolRow)
          kolRow = m_vWordsData[i].word.Length + m_vWordsData[i].iRow - 1;

      // Cell aspect and fill factor differ between keyboard modes; the index maths below treats
      // the returned array as row-major with kolCell columns.
      lettersGrid = TaskUtils.CreateObjsGrid(kolRow, kolCell, parentArea, isCustomKeyboard ? new Vector2(1f, 0.5f) : new Vector2(1f, 1f / 0.5f), TaskUtils.Anchor.UpperCenter, isCustomKeyboard ? 1f : 0.95f);
      lettersGridInput = new string[lettersGrid.Length];

      // Start position and scale are what wordsScaleReset tweens back to; the grid's own collider
      // is disabled, leaving the letter colliders for the raycast in Update.
      gridTrf = parentArea.transform.Find("GridArea");
      wordsPosStart = gridTrf.localPosition;
      wordsScaleStart = gridTrf.localScale;
      gridTrf.GetComponent<BoxCollider>().enabled = false;

      int gridKolCell = kolCell;
      descriptTexts = new string[m_hWordsData.Length + m_vWordsData.Length];

      // iHWordGrids collects every cell of every horizontal word, so vertical words can detect
      // crossings.
      List<int> iWordGrids = new List<int>();
      List<int> iHWordGrids = new List<int>();
      for (int i = 0; i < m_hWordsData.Length; i++)
      {
        int iRow = m_hWordsData[i].iRow - 1;

        for (int j = 0; j < m_hWordsData[i].word.Length; j++)
        {
          // Row-major index of letter j: with 5 columns, a word at row 2, column 3 puts j = 0 at
          // 5*1 - 1 + 3 = 7, which is row 1, column 2 counting from 0.
          int iCell = gridKolCell * iRow - 1 + m_hWordsData[i].iCol + j;
          iWordGrids.Add(iCell);
          iHWordGrids.Add(iCell);
          // A positive number from the task is shown; otherwise the word index is used as the
          // number.
          int number = m_hWordsData[i].number > 0 ? m_hWordsData[i].number : i;
          CreateLetterObj(iCell, i, j, m_hWordsData[i].word[j].ToString(), number);
        }
        this.descriptTexts[i] = m_hWordsData[i].description;

        // A fresh list is created after adding, so each word owns its own list.
        wordsIdxGrid.Add(i, iWordGrids);
        iWordGrids = new List<int>();
      }
      for (int i = 0; i < m_vWordsData.Length; i++)
      {
        int iRow = m_vWordsData[i].iRow - 1;
        int iWord = m_hWordsData.Length + i;
        int number = m_vWordsData[i].number > 0 ? m_vWordsData[i].number : iWord;
        for (int j = 0; j < m_vWordsData[i].word.Length; j++)
        {
          // Vertical letter j lies j rows below the start, in the same column.
          int iCell = gridKolCell * (iRow + j) + m_vWordsData[i].iCol - 1;
          iWordGrids.Add(iCell);
          // A cell already used by a horizontal word keeps its letter object and records this
          // vertical word as its second word and position; if it is this word's first letter, a
          // second number goes on the right.
          if (iHWordGrids.Contains(iCell))
          {
            LetterScript letterScript = lettersGrid[iCell].GetComponentInChildren<LetterScript>();
            letterScript.inxLetter2 = j;
            letterScript.inxWord2 = iWord;

            if (j == 0)
              CreateLetterNum(letterScript, iWord, number, true);
          }
          else
          {
            CreateLetterObj(iCell, iWord, j, m_vWordsData[i].word[j].ToString(), number);
          }
        }
        this.descriptTexts[iWord] = m_vWordsData[i].description;
        wordsIdxGrid.Add(iWord, iWordGrids);
        iWordGrids = new List<int>();
      }

      // Orders the numbers ascending for AutoSelectNextWordNumber; List.Sort is not stable, so
      // words sharing a number may come in either order.
      wordNums.Sort((wn1, wn2) => wn1.wordNum < wn2.wordNum ? -1 : (wn1.wordNum == wn2.wordNum ? 0 : 1));

      // Words flagged shown in the data start completed, which also stores their letters as input.
      for (int i = 0; i < descriptTexts.Length; i++)
        if (i < m_hWordsData.Length && m_hWordsData[i].shown || i >= m_hWordsData.Length && m_vWordsData[i - m_hWordsData.Length].shown)
          SetWordCompleted(i);
      // The prefab served only as the template for Instantiate.
      Destroy(letterPrefab);
    }

    private void CreateLetterObj(int iCell, int iWord, int idxLetterInWord, string letterStr, int number)
    {
      GameObject letter = Instantiate(letterPrefab);
      LetterScript letterScript = letter.GetComponent<LetterScript>();
      // inxWord2 and inxLetter2 of -1 mean no second word; CreateWordsGrid sets them for crossing
      // cells.
      letterScript.inxLetter2 = -1;
      letterScript.inxLetter = idxLetterInWord;
      letterScript.correctLetter = letterStr;
      // Scales the letter to the cell width: a cell 80 wide and a letter 100 wide give 0.8 on all
      // axes.
      float krLetterZise = lettersGrid[iCell].GetComponent<BoxCollider>().size.x / letter.GetComponent<BoxCollider>().size.x;
      letter.transform.localScale = new Vector3(krLetterZise, krLetterZise, krLetterZise);
      letter.transform.parent = lettersGrid[iCell].transform;
      letter.transform.localPosition = Vector3.zero;
      letterScript.inxWord = iWord;
      letterScript.inxWord2 = -1;

      // "ltr" marks an editable letter; the raycast in Update, UnSelectWord and the input code
      // test this name, and locking renames it "lt_".
      letter.name = "ltr";
      // A check child identifies the rotating prefab: the check is hidden, the blink helper goes
      // on letterSprW, both text meshes override canvas sorting, and the shown letter starts
      // blank.
      Transform trChek = letter.transform.Find("check");
      if (trChek != null) {
        trChek.gameObject.SetActive(false);
        Transform trLetterSprW = letter.transform.Find("letterSprW");
        trLetterSprW.gameObject.AddComponent<TweenHelper>();
        ISunText isnTextMesh = trLetterSprW.Find("letterMesh").GetComponent<ISunText>();
        isnTextMesh.canvasOverrideSorting = true;
        trLetterSprW.Find("letterSprC/letterMeshC").GetComponent<ISunText>().canvasOverrideSorting = true;
        isnTextMesh.text = " ";
      } else {
        // The flat prefab keeps its sprite on the root, so the blink helper goes there; BlinkColor
        // and UnSelectWord look for it on the sprite.
        letter.AddComponent<TweenHelper>();
        letter.GetComponentInChildren<ISunText>().canvasOverrideSorting = true;
      }

      // Only the first letter of a word carries the word's number.
      if (idxLetterInWord == 0)
        CreateLetterNum(letterScript, iWord, number);
    }

    /// <summary>
    /// Records the word's number for ordering and clones the letter's text mesh as a small number
    /// label on that cell.
    /// </summary>
    private void CreateLetterNum(LetterScript letterScript, int iWord, int number, bool is2nd = false)
    {
      WordNumEx wordNumEx = new WordNumEx();
      wordNumEx.wordIdx = iWord;
      wordNumEx.wordNum = number;
      wordNums.Add(wordNumEx);
      
      Transform trLetterSprW = letterScript.transform.Find("letterSprW");
      Vector2 boxSize = trLetterSprW != null ? trLetterSprW.GetComponent<BoxCollider>().size : letterScript.GetComponent<BoxCollider>().size;
      Transform trLetterMesh = trLetterSprW != null ? trLetterSprW.Find("letterMesh") : letterScript.transform.GetChild(0);
      var objNumText = Instantiate(trLetterMesh.gameObject);
      objNumText.name = "numLetterMesh";
      objNumText.transform.SetParent(trLetterSprW != null ? trLetterSprW : letterScript.transform);
      // The label sits at the top-left corner for the first word and top-right for a crossing
      // second word, with offsets per prefab type, at 0.4 scale.
      objNumText.transform.localPosition = trLetterSprW != null ? new Vector3(is2nd ? 21 : -21, 23, -1) : new Vector3(is2nd ? 31 : -31, 31, -1);
      objNumText.transform.localScale = new Vector3(0.4f, 0.4f, 1);
      ISunText isnText = objNumText.GetComponent<ISunText>();
      // The label's text box is 36% of the letter box each way.
      isnText.TextContainerSize = new Vector2(boxSize.x * 0.36f, boxSize.y * 0.36f);
      isnText.FontSize(30f, 5);
      isnText.text = number.ToString();
      isnText.canvasOverrideSorting = true;
    }

    /// <summary>
    /// Builds the on-screen keyboard from the letters the words use, parks it below the screen, and
    /// returns its height for the layout.
    /// </summary>
    private float CreateCustomKeybObj() {
      // The alphabet is every word uppercased and joined, then reduced by
      // TextUtils.GetNotDuplicateLetters; null entries are skipped.
      string alphabet = string.Empty;
      for (int i = 0; i < m_vWordsData.Length; i++)
        if (m_vWordsData[i] != null)
          alphabet += m_vWordsData[i].word.ToUpper();
      for (int i = 0; i < m_hWordsData.Length; i++)
        if (m_hWordsData[i] != null)
          alphabet += m_hWordsData[i].word.ToUpper();
      alphabet = TextUtils.GetNotDuplicateLetters(alphabet);

      // Screens with aspect below 0.57 get a full-width keyboard 20% of the screen tall with
      // narrower keys; others get 90% width and 15% height.
      keybAreaSize = new Vector2(CyvibexController.ScreenWidth * (CyvibexController.mainCamera.aspect < 0.57f ? 1f : 0.9f),
                                 CyvibexController.ScreenHeight * (CyvibexController.mainCamera.aspect < 0.57f ? 0.2f : 0.15f));
      Vector2 keyboardBtnSize = new Vector2(CyvibexController.padding * (CyvibexController.mainCamera.aspect < 0.57f ? 0.6f : 1f),
                                            CyvibexController.padding * 0.7f);
      if (isQwertyKeyb) {
        customKeyboard = CustomKeyboard.CreateInstanceWithNewLine(base.transform, task.keyboardType, alphabet, keybAreaSize, CustomKeyboard.BackSpcPos.Default, true, 
                                                      keyboardBtnSize, new Vector2(CyvibexController.padding * 0.01f, CyvibexController.padding * 0.01f), 
                                                      task.keybTextBgColorIndex);
      } else {
        customKeyboard = CustomKeyboard.CreateInstance(base.transform, task.keyboardType, alphabet, true, keybAreaSize, 
          CustomKeyboard.BackSpcPos.Default, true, Vector2.one * CyvibexController.padding * 1.9f, task.keybTextBgColorIndex, false);
      }
      // Key presses arrive in OnMouseUpButton and backspace in OnMouseUpBackSpBtn; both only store
      // text for the next Update.
      customKeyboard.SupscribeOnInputEvents(null, OnMouseUpBackSpBtn, OnMouseUpButton);
      keybLettersObjs = customKeyboard.GetButtonsObjs();
      keybTrf = customKeyboard.transform;

      // Hidden y puts the keyboard's top at the navigation bar's bottom; shown y puts its bottom
      // on the navigation bar's top.
      custKeybHiddenPosY = CyvibexController.NaviBarTopYPos - CyvibexController.NaviBarHeight - keybAreaSize.y * 0.5f;
      keybTrf.localPosition = new Vector3(0, custKeybHiddenPosY, -CyvibexController.ScreenHeight * PERCENT_WIDTH_TO_MOVE_IN);

      custKeybShownPosY = CyvibexController.NaviBarTopYPos + keybAreaSize.y * 0.5f;

      // The backdrop covers keyboard, navigation bar and one padding, shifted down by half the
      // extra height so its top lines up with the keyboard top.
      Vector2 subtitleBgrSize = new Vector2(CyvibexController.ScreenWidth, keybAreaSize.y + CyvibexController.padding + CyvibexController.NaviBarHeight);
      SunSprite subtitleBgrTring = SunSprite.CreateSpriteFromTexture("subtitleBgd", customKeyboard.transform, subtitleBgrSize, TaskUtils.CreateTexture2x2(customKeybBgColor), false, false, 0f, 0f, TaskUtils.Anchor.MiddleCenter, false);
      subtitleBgrTring.transform.localPosition = new Vector3(0, (-(subtitleBgrSize.y - keybAreaSize.y) * 0.5f) * subtitleBgrTring.transform.localScale.y, 1);

      return keybAreaSize.y;
    }

    /// <summary>
    /// Stores the backspace marker; Update turns it into clearing the previous editable letter.
    /// </summary>
    public void OnMouseUpBackSpBtn() {
      inputStrTouch = "\b";
    }

    /// <summary>
    /// The key's text becomes the next character handled by Update.
    /// </summary>
    public void OnMouseUpButton(string btnText, int btnIdx = -1) {
      inputStrTouch = btnText;
    }
    
    /// <summary>
    /// Makes the sprite pulse to the color and back with a 1000-loop yoyo tween; the tween is kept
    /// on the sprite's TweenHelper so UnSelectWord can kill it, which means the sprite must carry
    /// one.
    /// </summary>
    public void BlinkColor(tk2dBaseSprite sprite, Color color)
    {
      Tweener blinkTween = DOTween.To(() => sprite.color, x => sprite.color = x, color, PERCENT_WIDTH_TO_MOVE_IN).SetLoops(1000, LoopType.Yoyo).SetEase(Ease.InOutQuad);
      sprite.GetComponent<TweenHelper>().tweener = blinkTween;
    }

    /// <summary>
    /// Selects the word through a tapped letter, or wordIdx when given, highlights it, blinks the
    /// tapped letter and updates the clue; returns true once a word is selected.
    /// </summary>
    private bool SelectWordByLetter(Transform tLetterSel, int wordIdx = -1)
    {
      bool result = false;
      if (wordIdx < 0) {
        LetterScript letterScrt = tLetterSel.GetComponent<LetterScript>();
        // A cell with no second word counts that side as solved, so a plain cell always picks its
        // only word.
        bool isCurLetterCorrect = CheckWordCorrect(letterScrt.inxWord);
        bool isSecLetterCorrect = letterScrt.inxLetter2 >= 0 ? CheckWordCorrect(letterScrt.inxWord2) : true; // т.к. слово может отсутствовать, то считаем, что оно всегда верно
        // Choice order: the word this letter starts, if unsolved; else the second word it starts,
        // if unsolved; else the second word when only it is unsolved; else the first word.
        // Example: a cell that starts unsolved vertical word 5 but is the third letter of solved
        // word 1 picks 5.
        wordIdx = letterScrt.inxLetter == 0 && !isCurLetterCorrect ? letterScrt.inxWord : (letterScrt.inxLetter2 == 0 && !isSecLetterCorrect ? letterScrt.inxWord2 : 
          (isCurLetterCorrect && !isSecLetterCorrect ? letterScrt.inxWord2 : letterScrt.inxWord));
        // A second tap on the same crossing letter while both words are unsolved toggles to the
        // other word.
        if (inxLastSelectedWord == wordIdx && lastSelectedLetter == tLetterSel && !isCurLetterCorrect && !isSecLetterCorrect)
          wordIdx = wordIdx == letterScrt.inxWord ? letterScrt.inxWord2 : letterScrt.inxWord;

        lastSelectedLetter = tLetterSel;
      }

      inxWordSel = wordIdx;
      if (tLetterSel != null) {
        if (inxWordSel >= 0) {
          tk2dBaseSprite sprLastSelSprite = tLetterSel.GetComponentInChildren<tk2dSprite>();
          if (sprLastSelSprite == null) 
            sprLastSelSprite = tLetterSel.GetComponentInChildren<tk2dSlicedSprite>();

          // The old word goes back to the default background before the new one is painted in the
          // selection color.
          if (inxLastSelectedWord > -1 && inxLastSelectedWord != inxWordSel) {
            UnSelectWord(inxLastSelectedWord, letterBgColorDef);
            inxLastSelectedWord = -1;
          }
          // UnSelectWord returns false only for -1, so this branch runs for any selected word;
          // here it paints the selection color.
          if (UnSelectWord(inxWordSel, wordSelectedColor)) {
            BlinkColor(sprLastSelSprite, Color.cyan);
            selectedLetter = sprLastSelSprite;
            inxLastSelectedWord = inxWordSel;
            newdescrText = descriptTexts[inxWordSel];
            // The bubble is rebuilt only when the clue text changes.
            if (this.descriptionText != newdescrText) {
              descriptionBubbleScrt.BubbleAllUpdate(newdescrText, string.Empty, descrBubbleSize, true);
              descriptionText = newdescrText;
              string parseText = string.Empty;

              // With a Bible hint panel present, the text between the first { and the next } is
              // passed to it, taken from the clue if it has a brace, else from the title's
              // subtitle; for example "see {X} now" passes "X".
              if (BibleHintPanel.IsInstance) {
                // если в тексте подсказки есть скобки с уточнениями, то они должны быть выведены. Они, м.б., выводятся с разметкой на базовом тексте, а м.б., в описании подсказки
                if (newdescrText.IndexOf("{") > -1)
                  parseText = newdescrText;
                else
                  parseText = oTitleBubbleArea.GetComponentInChildren<BubbleUI_Script>().SubTitleText;

                if (! string.IsNullOrEmpty(parseText)) {
                  int idxBrStart = parseText.IndexOf("{") + 1;
                  if (idxBrStart > 0) {
                    int idxEnd = parseText.IndexOf("}", idxBrStart);
                    parseText = parseText.Substring(idxBrStart, idxEnd - idxBrStart);
                    BibleHintPanel.Instance.SetBibleTexts(CyvibexController._LessonScene.lesson.bibleTexts, string.Empty, parseText);
                  }
                }
              }
            }
            result = true;
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Moves on to another unsolved word after one is solved; input is ignored for the whole
    /// sequence so taps during the tweens cannot change the selection.
    /// </summary>
    private IEnumerator<WaitForSeconds> AnimateAutoSelection(int doneIdx, Vector3 donePos)
    {
      this.isIgnoringInput = true;
      // The next word is chosen before waiting: by number order when the task asks for it,
      // otherwise by distance.
      int nearestIdx = task.followNsequenceNumber ? this.AutoSelectNextWordNumber(doneIdx) : this.AutoSelectNextWord(doneIdx, donePos);
      yield return new WaitForSeconds(0.5f);

      // When the grid is zoomed (system keyboard or zoom mode) it zooms out first; after another
      // 0.5 s it zooms onto the new word.
      if (!isCustomKeyboard || isZoomMode) {
        wordsScaleReset();
        yield return new WaitForSeconds(0.5f);
      }

      // -1 means no unsolved word remains, so nothing is selected.
      if (nearestIdx >= 0) {
        if (SelectWordByLetter(lettersGrid[wordsIdxGrid[nearestIdx][0]].transform, nearestIdx))
          SelectingNewWord(true);
      }

      this.isIgnoringInput = false;
    }

    /// <summary>
    /// Returns the unsolved word, other than doneIdx, whose first cell is nearest in world space to
    /// donePos, or -1; 77777 only seeds the minimum.
    /// </summary>
    private int AutoSelectNextWord(int doneIdx, Vector3 donePos)
    {
      int result = -1; // -1 means: all words completed
      float minDist = 77777;
      for (int i = 0; i < wordsIdxGrid.Count; i++)
      {
        if (i != doneIdx && !CheckWordCorrect(i))
        {
          float dist = Vector3.Distance(lettersGrid[wordsIdxGrid[i][0]].transform.position, donePos);
          if (minDist > dist)
          {
            minDist = dist;
            result = i;
          }
        }
      }
      return result;
    }
    
    /// <summary>
    /// Scans the number-sorted list from the finished word's position onward, then from the start,
    /// and returns the first unsolved word. Example: numbers 1 to 5 with 3 just done and 4 and 5
    /// solved returns word 1 if it is unsolved. The first scan includes doneIdx itself, so
    /// AnimHelper gets the current word back while it is unsolved; a doneIdx not in the list, such
    /// as -1, starts at 0.
    /// </summary>
    private int AutoSelectNextWordNumber(int doneIdx) {
      int idxInWordNums = 0;
      int result = -1; // -1 означает, что все слова собрано

      // исходим из номера, который назначен только что собранному слову
      for (int i = 0; i < wordNums.Count; i++) {
        if (wordNums[i].wordIdx == doneIdx) {
          idxInWordNums = i;
          break;
        }
      }

      // проверяем последующие номера в отсортированном списке
      for (int i = idxInWordNums; i < wordNums.Count; i++) {
        int idxWord = wordNums[i].wordIdx;
        if (!CheckWordCorrect(idxWord))
          return idxWord;
      }

      // проверяем предыдущие номера в отсортированном списке
      for (int i = 0; i < wordNums.Count; i++) {
        int idxWord = wordNums[i].wordIdx;
        if (!CheckWordCorrect(idxWord))
          return idxWord;
      }

      return result;
    }

    /// <summary>
    /// When the hand helper is interrupted, the delayed restore is cancelled and the selected
    /// word's cells get their stored letters back at once.
    /// </summary>
    protected override void OnInterruptHelper() {
      if (inxWordSel > -1) {
        if (HideWordLettersCo != null) {
          StopCoroutine(HideWordLettersCo);
          HideWordLettersCo = null;
        }
        InterruptHideWordLetters(inxWordSel, true);
      }
    }

    //-------------------------------------------------------------- UPDATE
    private void Update()
    {
      // Nothing runs until the base task update allows it.
      if (!InitBaseTaskUpdate(false, true)) 
        return;

      // While auto-selection animates, pending text is dropped and the click state reset, so
      // nothing typed or tapped then reaches the grid.
      if (isIgnoringInput) {
        // В режиме эмуляции вода в поле необходимо выдавать по блокам (например по слогу), чтобы дать время страницам выполнить необходимую анимацию
        if (InputS.inputString.Length > 0) {
          string fInpStr = InputS.inputString;
          for (int i = 0; i < fInpStr.Length; i++)
          {
            char ch = fInpStr[i];
            inputStr += ch;
          }
        }
        inputStr = "";
        inputStrTouch = "";
        mouseDoubleClickProtection = 0;
        return;
      }

      isCanAnimHelper = true;
      bool isInputSimulated = false;
      posMouse = InputS.mousePosition; 

      // The on-screen keyboard follows the pointer from here; its key callbacks fill
      // inputStrTouch.
      if (customKeyboard != null) {
        customKeyboard.UpdateThis(posMouse);
      }
      if (InputS.GetMouseButtonDown(0) && mouseDoubleClickProtection != 1)
      {
        mouseDoubleClickProtection = 1;
        isInputSimulated = true;
        RaycastHit hit;

        tLetterSel = null;
        Ray ray = MainCamera.ScreenPointToRay(posMouse);
        if (Physics.Raycast(ray, out hit, CyvibexController.RayDistance))
        {
          string colName = hit.collider.transform.name;
          // Editable ("ltr") and locked ("lt_") letters can both be tapped; the word is selected
          // on mouse-up.
          if (colName.Substring(0, 3) == "ltr" || colName.Substring(0, 3) == "lt_")
          {
            tLetterSel = hit.collider.transform;
            inxWordSel = -1;
            
          }
          else if (colName == "workArea")
          {
            // A tap on empty work area drops the selection, closes the system keyboard and zooms
            // out if a word had raised the layout.
            inxWordSel = -1;
            TouchScreenKeyb.Active = false;
            strGuiTest += "Try CLOSE Keyb\n";
            if (keybPosY_top_prev > -CyvibexController.ScreenHeight / 2 + 50f)
            {
              wordsScaleReset();
            }
          }
          else
          {
            // Any other collider sets 2 so the matching mouse-up is ignored.
            mouseDoubleClickProtection = 2;
          }
        }
      }
      else if (InputS.GetMouseButtonUp(0) && mouseDoubleClickProtection != 2) {
        mouseDoubleClickProtection = 2;
        // While the hand animation runs, its word is forced instead of the rules in
        // SelectWordByLetter.
        int inxWord = HandHelper.isAnimation ? wordIdxForAnimHelper : -1;
        if (tLetterSel != null && SelectWordByLetter(tLetterSel, inxWord)) {
          // Drops on-screen key text from this frame so a selection tap cannot also type.
          if (isCustomKeyboard)
            inputStrTouch = string.Empty;

          // Raised keyboard top: 15% of the screen height above the navigation bar, measured from
          // the bottom edge.
          keybPosY_top = -CyvibexController.ScreenHeight / 2 + CyvibexController.GetNaviBarHeight() + CyvibexController.ScreenHeight * 0.15f;
          keybPosY_top_prev = keybPosY_top;
          SelectingNewWord(!isAreasOnTop);
          
          CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.buttonClickUp);
        }
      }
      else
      {
        mouseDoubleClickProtection = 0;
      }
      // Device keyboard characters and on-screen text are merged into one buffer.
      if (InputS.inputString.Length > 0) {
        string fInpStr = InputS.inputString;
        for (int i = 0; i < fInpStr.Length; i++)
        {
          char ch = fInpStr[i];
          inputStr += ch;
        }
      }
      if (!string.IsNullOrEmpty(inputStrTouch))
        inputStr += inputStrTouch;

      // Input counts as simulated when the input layer is in simulation mode, not run by
      // auto-testing, and not from the on-screen keyboard or a hint; such letters are only
      // displayed while isRestoreLetterAfterHint is set.
      bool isInputViaSimul = InputS.IsSimulationMode && !isAutoTestingByHelper && string.IsNullOrEmpty(inputStrTouch);
      // Typing needs both a selected word and a target letter.
      if (inputStr.Length > 0 && selectedLetter != null && inxWordSel >= 0)
      {
        isInputSimulated = true;
        selectedLetter.color = wordSelectedColor;
        Transform trChild = selectedLetter.transform.Find("letterMesh");
        ISunText isText = trChild != null ? trChild.GetComponent<ISunText>() : selectedLetter.GetComponentInChildren<ISunText>();
        // The rotating prefab keeps LetterScript on the letter root, the parent of letterSprW; the
        // flat prefab keeps it on the sprite object.
        LetterScript letterScript = trChild != null ? selectedLetter.transform.parent.GetComponent<LetterScript>() : selectedLetter.GetComponent<LetterScript>();

        // Position of the target letter in the selected word; the second-word position is used
        // when the selected word is the cell's second word.
        int idxWordLast = inxWordSel == letterScript.inxWord2 ? letterScript.inxLetter2 : letterScript.inxLetter;
        // Indices that don't fit the word end the frame with a warning.
        if (inxWordSel >= wordsIdxGrid.Count || idxWordLast < 0 || idxWordLast >= wordsIdxGrid[inxWordSel].Count) {
          Dbg.LogWarning("Index out of range! inxWordSel = " + inxWordSel + " wordsIdxGrid.Count = " + wordsIdxGrid.Count + 
            (inxWordSel >= wordsIdxGrid.Count ? "" : (" inxLetter = " + idxWordLast + " wordsIdxGrid[inxWordSel].Count = " + wordsIdxGrid[inxWordSel].Count)));
          return;
        }
        int idxLetterOut = wordsIdxGrid[inxWordSel][idxWordLast];
        tk2dBaseSprite letterSprOut = null;

        // ограничиваю ввод текста только первым символом            
        if (inputStr.Length > 1) inputStr = string.Empty;

        // ввод текста
        inputStr = inputStr.ToUpperS();
        
        bool isKeyForInputMatch = true;
        bool isBackSpace = false;

        // True when every word through the target cell is already solved; then backspace does
        // nothing, the target does not advance and no reward plays.
        bool isCurCrossedSelected = false; // верно выбранное слово, но ни одна из выбранных букв не верна 
        if (selectedLetter != null) {
          LetterScript curLetterScrt = GetSelectedLetterScrt();
          if (curLetterScrt != null) {
            // т.к. слово может отсутствовать, то считаем, что оно всегда верно
            bool isCurLetterCorrect = CheckWordCorrect(curLetterScrt.inxWord);
            bool isSecLetterCorrect = curLetterScrt.inxLetter2 >= 0 ? CheckWordCorrect(curLetterScrt.inxWord2) : true; 
            if (isCurLetterCorrect && isSecLetterCorrect)
              isCurCrossedSelected = true;
          }
        }

        if (inputStr != "\b") {
          // ввод буквы
          string lettCor = "";
          // Only a still-editable cell takes the letter; a locked cell keeps its text.
          if (lettersGrid[idxLetterOut].transform.GetChild(0).name == "ltr") {
            // A character that TextUtils.MakeSimilar maps to the same value as the correct letter
            // is replaced by the correct letter before it is shown and stored.
            lettCor = selectedLetter.transform.parent.GetComponentInChildren<LetterScript>().correctLetter;

            // replace similars 
            if (lettCor != inputStr && TextUtils.MakeSimilar(lettCor) == TextUtils.MakeSimilar(inputStr))
              inputStr = lettCor;  


            isText.text = inputStr;
            if (selectedLetter.transform.Find("letterSprC") != null) {
              selectedLetter.transform.Find("letterSprC").GetComponentInChildren<ISunText>().text = inputStr;
            }
            
            letterScript.letterStr = inputStr;
            // Simulated hint typing is shown but not stored while isRestoreLetterAfterHint is set,
            // so HideLetter can later restore the player's letter.
            if (! isRestoreLetterAfterHint || !isInputViaSimul)
              lettersGridInput[idxLetterOut] = inputStr;
            if (lettCor != inputStr)
              isKeyForInputMatch = false;            
          }
          // A match on an editable cell gives one diamond unless it is the word's last letter or
          // the hand helper is animating, and paints the cell correct; the cell stays editable
          // while isRestoreLetterAfterHint is set.
          if (isKeyForInputMatch) {
            if (lettersGrid[idxLetterOut].transform.GetChild(0).name == "ltr") {
              Vector3 posCorrectLetter = lettersGrid[idxLetterOut].transform.position;
              if (idxWordLast < wordsIdxGrid[inxWordSel].Count - 1 && !HandHelper.isAnimation)
                DoDiamondScoreFlyEffect(1, posCorrectLetter);
              
              Transform trLetterChild = lettersGrid[idxLetterOut].transform.GetChild(0);
              if (! isRestoreLetterAfterHint)
                trLetterChild.name = "lt_";
              Transform trLetterSprW = trLetterChild.Find("letterSprW");
              if (trLetterSprW != null)
                trLetterSprW.GetComponent<tk2dSprite>().color = correctColor;
              else
                trLetterChild.GetComponent<tk2dSlicedSprite>().color = correctColor;
              if (!isCurCrossedSelected)
                  CyvibexController.soundControl.PlayRandomAudio(CyvibexController.soundControl.notes, "xylophone_");
            }
          } else {
            // A wrong letter stays displayed and stored; only the failure sound marks it.
            CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.failureClip);
          }
        } else if (!isCurCrossedSelected) {
          // ввод backspace
          isBackSpace = true;
          // Backspace walks backwards from the letter before the target, wrapping to the end, and
          // stops on the first editable cell; for a 4-letter word at position 0 it checks 3, 2, 1,
          // then 0. If none is editable, the last checked, the target itself, is used.
          int idxLetteNext = 0;
          int idxWord = inxWordSel;
          int iLtrW = wordsIdxGrid[idxWord].Count;
          for (int i = 0; i < iLtrW; i++) {
            int iLtrN = idxWordLast - (i + 1);
            iLtrN = iLtrN < 0 ? wordsIdxGrid[idxWord].Count + iLtrN : iLtrN;
            idxLetteNext = wordsIdxGrid[idxWord][iLtrN];
              
            // пропускаем букву слова, если оно верное
            if (lettersGrid[idxLetteNext].transform.name == "ltr" || lettersGrid[idxLetteNext].transform.GetChild(0).name == "ltr") {
              break;
            }
          }
          // The target moves to that cell, which is cleared on screen and in stored input when
          // still editable.
          tk2dBaseSprite letterSprRef = lettersGrid[idxLetteNext].GetComponentInChildren<tk2dSprite>();
          selectedLetter = letterSprRef != null ? letterSprRef : lettersGrid[idxLetteNext].GetComponentInChildren<tk2dSlicedSprite>();
          if (selectedLetter.transform.parent.name == "ltr")
          {
            selectedLetter.transform.Find("letterMesh").GetComponent<ISunText>().text = " ";
            selectedLetter.transform.Find("letterSprC").GetComponentInChildren<ISunText>().text = " ";
            selectedLetter.transform.parent.GetComponentInChildren<LetterScript>().letterStr = " ";
            lettersGridInput[idxLetteNext] = null;
          }
          else if (selectedLetter.transform.name == "ltr")
          {
            selectedLetter.GetComponentInChildren<ISunText>().text = " ";
            selectedLetter.GetComponent<LetterScript>().letterStr = " ";
            lettersGridInput[idxLetteNext] = null;
          }

          // воспроизведение звука абуферного очищения
          CyvibexController.soundControl.PlayRandomAudio(CyvibexController.soundControl.swipes, "swipe_");
        }
        // After a typed letter the target moves to the next letter, wrapping to the first.
        if (!isBackSpace && !isCurCrossedSelected)
          letterSprOut = GetNextLetterSprByIdx(idxWordLast);
        if (letterSprOut != null) {
          selectedLetter = letterSprOut;
        }
        // bWrongWordsLast flags that the selected word is now solved; bCorrWordsLast that any
        // checked word is solved, which is what triggers saving.
        bool bWrongWordsLast = false;
        bool bCorrWordsLast = false;
        for (int i = 0; i < wordsIdxGrid.Count; i++) {
          // Checks the selected word and, when the edited letter is still editable, every other
          // word through that cell, so one crossing letter can complete both words.
          if (i == inxWordSel || (letterScript.transform.name == "ltr" && wordsIdxGrid[i].Contains(idxLetterOut))) {
            if (CheckWordCorrect(i)) {
              bCorrWordsLast = true;
              if (i == inxWordSel) {
                bWrongWordsLast = true;

                // Stars and five diamonds are given only when the word was not already solved
                // before this input.
                if (!isCurCrossedSelected) {
                  Vector3 fireFlyPos3d = lettersGrid[wordsIdxGrid[inxWordSel][idxWordLast]].transform.position;
                  if (pEmitter == null) {
                    pEmitter = CustomParticles.CreateInstance(transform, "Textures/star");
                    pEmitter.PresetFlyingStars();
                  }
                  pEmitter.transform.position = new Vector3(fireFlyPos3d.x, fireFlyPos3d.y, fireFlyPos3d.z - 50);
                  StartCoroutine(StarsEffect());
                  DoDiamondScoreFlyEffect(5, fireFlyPos3d);
                }
              }
              SetWordCompleted(i);
            }
          }
        }
        // A solved selected word moves on to the next unsolved one, or just zooms out while the
        // hand helper plays; otherwise the word is repainted and the new target blinks.
        if (bWrongWordsLast) {
          if (! HandHelper.isAnimation)
            StartCoroutine(AnimateAutoSelection(inxWordSel, lettersGrid[wordsIdxGrid[inxWordSel][0]].transform.position));
          else
            wordsScaleReset();
        } else if (UnSelectWord(inxLastSelectedWord, wordSelectedColor)){
          BlinkColor(selectedLetter, Color.cyan);
        }

        // Completion is checked after every handled input, so it is reported as soon as the last
        // word is solved.
        CheckAllCorrect();
        if (bCorrWordsLast ) 
          SaveResult();
      }
      // Real, non-simulated taps or typing stop the hint helper.
      if (isInputSimulated && !InputS.IsSimulationMode)
      {
        StopHintHelper();
      }
      // Buffers are cleared at the end of a handled frame so text is not applied twice.
      inputStr = string.Empty;
      inputStrTouch = string.Empty;
      
    }

    /// <summary>
    /// Raises the panels, zooms onto the selected word and passes its current letters to the system
    /// keyboard.
    /// </summary>
    private void SelectingNewWord(bool bWait = false)
    {
      // Новая позиция окна ввода
      float fTargetPosKeybY = keybPosY_top + descriptionPanelSize.y;
      keybPosY_top_prev = keybPosY_top;

      SetAreasToTopPos(fTargetPosKeybY);

      setZoomAnim(fTargetPosKeybY);
      
      string textForInput = "";
      // Joins each cell's displayed text into the string given to the keyboard's field.
      for (int i = 0; i < wordsIdxGrid[inxWordSel].Count; i++)
        textForInput += lettersGrid[wordsIdxGrid[inxWordSel][i]].GetComponentInChildren<ISunText>().text;

      // A failing TouchScreenKeyb.setText is caught and only noted in the strGuiTest trace.
      try
      {
        strGuiTest += "Try Set TEXT = " + textForInput + "\n";
        strGuiTest += TouchScreenKeyb.setText(textForInput) + "\n";
      }
      catch (System.Exception ex)
      {
        strGuiTest += "NO Set TEXT!!! = " + ex.Message + "\n";
      }

      // An open Bible hint panel is hidden over 0.5 s.
      if (BibleHintPanel.IsInstance && !BibleHintPanel.Instance.IsPanelHidden)
        BibleHintPanel.Instance.HidePanel(0.5f);
    }

    /// <summary>
    /// Returns areas, grid position and grid scale to their start values and clears the word
    /// highlight; -1000 marks the keyboard as lowered for the work-area tap check in Update.
    /// </summary>
    private void wordsScaleReset()
    {
      strGuiTest += "wordsScaleReset()\n";
      SetAreasToDefPos();
      keybPosY_top_prev = -1000;

      gridTrf.DOLocalMove(wordsPosStart, 0.4f);
      gridTrf.DOScaleX(wordsScaleStart.x, 0.4f);
      gridTrf.DOScaleY(wordsScaleStart.y, 0.4f);
      if (inxLastSelectedWord > -1) {
        UnSelectWord(inxLastSelectedWord, letterBgColorDef);
        inxLastSelectedWord = -1;
      }
    }

    /// <summary>
    /// Zooms and centres the grid on the selected word. The word spans h by w: the distance between
    /// its first and last cell centres plus one cell.
    /// </summary>
    private void setZoomAnim(float keybPosYtop)
    {
      Vector2 areaSizeV2 = workAreaSize * 0.95f;
      int inxLast = wordsIdxGrid[inxWordSel][0];
      int inxFinish = wordsIdxGrid[inxWordSel][wordsIdxGrid[inxWordSel].Count - 1];
      float h = Mathf.Abs(lettersGrid[inxLast].transform.localPosition.y - lettersGrid[inxFinish].transform.localPosition.y) +
                lettersGrid[inxLast].GetComponent<BoxCollider>().size.y; // высота ячейки буквы
      float w = Mathf.Abs(lettersGrid[inxLast].transform.localPosition.x - lettersGrid[inxFinish].transform.localPosition.x) +
                lettersGrid[inxLast].GetComponent<BoxCollider>().size.x; // ширина ячейки буквы
      // Scale fits the longer side into 95% of the work area and is capped at 2.5; e.g. a 4-cell
      // horizontal word of 50-unit cells gives w = 200, and 570 / 200 = 2.85 becomes 2.5. The
      // custom keyboard without zoom mode keeps scale 1.
      float k = h > w ? areaSizeV2.y / h : areaSizeV2.x / w;
      if (isCustomKeyboard && !isZoomMode) {
        k = 1;
      } else {
        k = Mathf.Min(k, 2.5f);
      }

      // Centre of the word span: half the extra width right of and half the extra height below the
      // first cell, as words run right and downward.
      float lCellLocalPosX = lettersGrid[inxLast].transform.localPosition.x + (w - lettersGrid[inxLast].GetComponent<BoxCollider>().size.x) / 2;
      float lCellLocalPosY = lettersGrid[inxLast].transform.localPosition.y - (h - lettersGrid[inxLast].GetComponent<BoxCollider>().size.y) / 2;
      // Moving the grid to minus the centre times the scale brings the word's centre to the work
      // area's origin.
      float hOut_LGridZero = 0 - lCellLocalPosX * k;
      float vOut_LGridZero = 0 - lCellLocalPosY * k;

      Vector3 goalPos = gridTrf.localPosition;
      // On the custom keyboard without zoom mode the grid stays put, though the layout is still
      // flagged as raised.
      if (!isCustomKeyboard || isZoomMode) {
        goalPos.x = hOut_LGridZero;
        goalPos.y = vOut_LGridZero;
        gridTrf.DOLocalMove(goalPos, PERCENT_WIDTH_TO_MOVE_IN);
      
        gridTrf.DOScaleX(k, PERCENT_WIDTH_TO_MOVE_IN);
        gridTrf.DOScaleY(k, PERCENT_WIDTH_TO_MOVE_IN);
      }
      
      isAreasOnTop = true;
      strGuiTest += "Start ZOOM Word\n";
    }

    /// <summary>
    /// Locks every cell of the word as "lt_", paints it correct, marks its LetterScript selected so
    /// hints skip it, and writes the correct letter wherever shown and stored text differ; returns
    /// false only for -1.
    /// </summary>
    private bool SetWordCompleted(int inxWord)
    {
      if (inxWord == -1) return false;
      string wordStr = inxWord < m_hWordsData.Length ? 
        m_hWordsData[inxWord].word : m_vWordsData[inxWord - m_hWordsData.Length].word;
      for (int i = 0; i < wordsIdxGrid[inxWord].Count; i++) {
        Transform letterTrif = lettersGrid[wordsIdxGrid[inxWord][i]].transform.GetChild(0);
        letterTrif.name = "lt_";
        Transform trLetterSprW = letterTrif.Find("letterSprW");
        if (trLetterSprW != null)
          trLetterSprW.GetComponent<tk2dSprite>().color = correctColor;
        else
          letterTrif.GetComponent<tk2dSlicedSprite>().color = correctColor;
        LetterScript letterScript = lettersGrid[wordsIdxGrid[inxWord][i]].GetComponentInChildren<LetterScript>();
        letterScript.isSelected = true;
        string correctStr = wordStr[i].ToString();
        if (letterScript.letterStr != correctStr) {
          letterScript.letterStr = correctStr;
          lettersGridInput[wordsIdxGrid[inxWord][i]] = correctStr;
          if (trLetterSprW != null) {
            trLetterSprW.Find("letterMesh").GetComponent<ISunText>().text = correctStr;
            trLetterSprW.Find("letterSprC/letterMeshC").GetComponent<ISunText>().text = correctStr;
          } else {
            letterTrif.GetComponentInChildren<ISunText>().text = correctStr;
          }
        }
      }
      // SetCorrectnessTimer and StopHintHelper run on each completion, including words shown from
      // the start.
      SetCorrectnessTimer();
      StopHintHelper();
      return true;
    }

    /// <summary>
    /// Stops blinking on each cell of the word and repaints it: editable cells get colr, locked
    /// cells the correct color. It returns false only for -1, which callers use as their guard.
    /// </summary>
    private bool UnSelectWord(int inxWord, Color colr)
    {
      if (inxWord == -1) return false;
      for (int i = 0; i < wordsIdxGrid[inxWord].Count; i++)
      {
        Transform letterTrif = lettersGrid[wordsIdxGrid[inxWord][i]].transform.GetChild(0);
        tk2dBaseSprite sprite = letterTrif.GetComponentInChildren<tk2dSprite>();
        if (sprite == null) 
          sprite = letterTrif.GetComponent<tk2dSlicedSprite>();
        
        // Each sprite needs the TweenHelper that CreateLetterObj adds.
        TweenHelper tweenHlp = sprite.GetComponent<TweenHelper>();
        if (tweenHlp.tweener != null)
          tweenHlp.tweener.Kill();
        switch (letterTrif.name)
        {
        case "ltr":
          sprite.color = colr;
          break;
        case "lt_":
          sprite.color = correctColor;
          break;
        }
      }
      return true;
    }

    protected override void OnDestroyTask() {
      base.OnDestroyTask();
    }

    /// <summary>
    /// First cell of each word by word index; two words starting on one cell give the same index
    /// twice.
    /// </summary>
    private int[] FindWordsFirstLetters() {
      int[] wordsFirstLettersIdxs = new int[this.wordsIdxGrid.Count];
      for (int iWord = 0; iWord < this.wordsIdxGrid.Count; iWord++) {
        wordsFirstLettersIdxs[iWord] = wordsIdxGrid[iWord][0];
      }
      return wordsFirstLettersIdxs;
    }

    /// <summary>
    /// A new request cancels a running reveal and starts it over.
    /// </summary>
    public override void StartTaskHintsEffect(float time = 0f)
    {
      if (showWordsCoroutine != null) {
        StopCoroutine(showWordsCoroutine);
        showWordsCoroutine = null;
      }
      showWordsCoroutine = StartCoroutine(ShowWordsFirstLetters());
    }

    /// <summary>
    /// After 0.5 s reveals the first letter of each unsolved word, fading it in from transparent,
    /// locking it and storing it as input, so it counts toward correctness and saving. The handle
    /// stays set for 5 s more.
    /// </summary>
    private IEnumerator<WaitForSeconds> ShowWordsFirstLetters() {
      float showTime = 0.5f;
      float hideTime = 5f;
      var showColor = letterColorDef;
      var hideColor = letterColorDef;
      hideColor.a = 0;

      this.firstLettersIdxs = FindWordsFirstLetters();
      yield return new WaitForSeconds(showTime);
      for (int iL = 0; iL < firstLettersIdxs.Length; iL++) {
        bool isShow = true;
        // Cells already marked by SetWordCompleted are skipped.
        if (lettersGrid[firstLettersIdxs[iL]].GetComponentInChildren<LetterScript>().isSelected)
          isShow = false;
        if (isShow) {
          GameObject letObj = lettersGrid[firstLettersIdxs[iL]];
          string letStr = letObj.GetComponentInChildren<LetterScript>().correctLetter;
          // Only rotating-prefab cells whose letter is still named "ltr" are found, so locked and
          // flat cells are left as they are.
          Transform trLttr = letObj.transform.Find("ltr");
          Transform trFstLetter = trLttr != null ? trLttr.Find("letterSprW/letterMesh") : null;
          if (trFstLetter != null) {
            ISunText lettersText = trFstLetter.GetComponent<ISunText>();
            lettersText.color = hideColor;
            lettersText.text = letStr;
            lettersText.DoColor(showColor, 0.5f, null);
            trLttr.Find("letterSprW/letterSprC/letterMeshC").GetComponent<ISunText>().text = letStr;
            tk2dSprite trSprLetSelfCol = letObj.GetComponentInChildren<tk2dSprite>();
            if (trSprLetSelfCol != null)
              trSprLetSelfCol.color = correctColor;
            else
              letObj.GetComponentInChildren<tk2dSlicedSprite>().color = correctColor;
            trLttr.name = "lt_";
            lettersGridInput[firstLettersIdxs[iL]] = letStr;
            letObj.GetComponentInChildren<LetterScript>().letterStr = letStr;
            CyvibexController.soundControl.PlayRandomAudio(CyvibexController.soundControl.notes, "xylophone_");
          }
        }
      }
      yield return new WaitForSeconds(hideTime);
      showWordsCoroutine = null;
    }

    /// <summary>
    /// Restores each recorded first-letter cell through HideLetter; firstLettersIdxs must have been
    /// filled by ShowWordsFirstLetters.
    /// </summary>
    private void HideFirstLetters(Color hideColor, Color showColor, float dur) {
      for (int iHid = 0; iHid < firstLettersIdxs.Length; iHid++) {
        HideLetter(firstLettersIdxs[iHid], hideColor, showColor, dur);
      }
    }

    /// <summary>
    /// Stored letter of the cell, or a single space when blank.
    /// </summary>
    private string RestoreLetterAfterHint(int idx) {
      string letter = " ";
      if (! string.IsNullOrEmpty(lettersGridInput[idx]))
        letter = lettersGridInput[idx];
      return letter;
    }

    /// <summary>
    /// Puts a cell's stored letter back over whatever a hint displayed, for unsolved
    /// rotating-prefab cells still named "ltr". Duration 0 swaps at once; any other value fades out
    /// over 1 s, then swaps the text and sets showColor.
    /// </summary>
    private void HideLetter(int idx, Color hideColor, Color showColor, float duration = 1f) {

      LetterScript ltrScpt = lettersGrid[idx].GetComponentInChildren<LetterScript>();
      if (ltrScpt.isSelected == false) {            
        Transform trFstLetter = lettersGrid[idx].transform.Find("ltr/letterSprW/letterMesh");
        // A cell whose text is empty is left alone.
        if (trFstLetter != null && trFstLetter.GetComponent<ISunText>().text != "") {
          ISunText lettersText = trFstLetter.GetComponent<ISunText>();
          ltrScpt.letterStr = RestoreLetterAfterHint(idx);

          if (duration == 0f) {
            lettersText.text = RestoreLetterAfterHint(idx);
            lettersText.color = letterColorDef;
          } else {
            lettersText.DoColor(hideColor, 1f, () => {
              if (lettersText != null) {
                lettersText.text = RestoreLetterAfterHint(idx);
                lettersText.color = showColor;
              }
            });
          }
        }
      }
    }

    /// <summary>
    /// Gives the hand helper 0.2 s before the word's letters are restored with a fade.
    /// </summary>
    private IEnumerator<WaitForSeconds> HideWordLettersIe(int idx) {
      yield return new WaitForSeconds(0.2f);

      InterruptHideWordLetters(idx);
      HideWordLettersCo = null;
    }

    /// <summary>
    /// Restores every cell of word idx, at once when im is true and with a fade otherwise; does
    /// nothing while isRestoreLetterAfterHint is off.
    /// </summary>
    private void InterruptHideWordLetters(int idx, bool im = false) {
      var hideColor = letterColorDef;
      hideColor.a = 0;
      if (isRestoreLetterAfterHint) {
        for (int iWL = 0; iWL < wordsIdxGrid[idx].Count; iWL++) {
          HideLetter(wordsIdxGrid[idx][iWL], hideColor, letterColorDef, im? 0 : 1);
        }
      }
    }

    //========================================= SAVE_RESULT =============================================
    public override void SaveResult()
    {
      // Nothing is saved in preview mode or before the base class marks the task loaded.
      if (PreviewMode || !_loaded)
        return; 
      if (task == null)
      {
        Debug.LogWarning("no current task init, can't save result!");
        return;
      }
      var result = new Cyvibex.Models.Results.TaskCrosswordResult(task.taskId);

      // Each word becomes a string of its stored letters, blanks as spaces; a 4-letter word with A
      // at 0 and C at 2 is saved as "A C ". Words without any letter are left out.
      for (int i = 0; i < wordsIdxGrid.Count; i++)
      {
        var wordIdx = i;
        string str = "";
        bool notEmpty = false;
        for (int j = 0; j < wordsIdxGrid[i].Count; j++)
        {
          var s = this.lettersGridInput[wordsIdxGrid[i][j]];
          if (string.IsNullOrEmpty(s))
            s = " ";
          else
            notEmpty = true;
          str += s;
        }
        if (notEmpty)
          result.AddWord(wordIdx, str);
      }
        
      SaveCurrentResult(result);
    }

    /// <summary>
    /// Restores saved words by word index into display text, LetterScript and stored input, so the
    /// saved indices must follow the wordsIdxGrid order.
    /// </summary>
    private void LoadResult()
    {
      var savedResult = (Cyvibex.Models.Results.TaskCrosswordResult)Cyvibex.Models.Results.LessonResult.GetTaskResult(task);
      if (savedResult == null)
        return;
      for (int i = 0; i < wordsIdxGrid.Count; i++)
      {
        var cw = savedResult.GetWord(i);
        string wordStr = i < m_hWordsData.Length ? 
         m_hWordsData[i].word : m_vWordsData[i - m_hWordsData.Length].word;
        if (cw != null)
        {
          // A fully matching word locks all its cells; otherwise only matching letters are locked
          // and wrong ones stay editable.
          var fullWordMatch = wordStr == cw.word;

          var newWordStr = cw.word.ToCharArray();

          for (int k = 0; k < wordsIdxGrid[i].Count; k++)
          {
            // Positions past the end of the saved string, and saved spaces, are skipped and stay
            // blank.
            if (k >= newWordStr.Length)
              continue;
            if (newWordStr[k] == ' ')
              continue;

            ISunText lettersText;

            var letterTrif = lettersGrid[wordsIdxGrid[i][k]].transform.GetChild(0);

            var letterMesh = letterTrif.Find("letterSprW/letterMesh");
            if (letterMesh != null)
            {
              lettersText = letterMesh.GetComponent<ISunText>();
              lettersText.text = newWordStr[k].ToString();
              lettersText = letterTrif.Find("letterSprW/letterSprC/letterMeshC").GetComponent<ISunText>();
              lettersText.text = newWordStr[k].ToString();
            }
            else
            {
              lettersText = letterTrif.GetComponentInChildren<ISunText>();
            }
            lettersText.text = newWordStr[k].ToString();

            bool isLettersMatch = false;
            if (wordStr[k].ToString() == lettersText.text)
              isLettersMatch = true;

            GameObject objlt = lettersGrid[wordsIdxGrid[i][k]];
            if (fullWordMatch || isLettersMatch) {
              var lettSprOut = objlt.GetComponentInChildren<tk2dSprite>();
              if (lettSprOut != null)
                lettSprOut.color = correctColor;
              else
                objlt.GetComponentInChildren<tk2dSlicedSprite>().color = correctColor;
              letterTrif.name = "lt_";
            }
            objlt.GetComponentInChildren<LetterScript>().letterStr = newWordStr[k].ToString();
            // строку присваиваю всегда, т.к. в случае выполнения ДЗ все буквы окрашены в цвет "правильно"
            lettersGridInput[wordsIdxGrid[i][k]] = newWordStr[k].ToString();
          }
        }
      }

      // When every word is correct after loading, each cell gets MarkDone once, with findDoubleIdx
      // preventing a second call on crossing cells; isLoad keeps CheckAllCorrect from animating or
      // zooming out.
      if (CheckAllCorrect(true)) {
        List<int> findDoubleIdx = new List<int>();
        for (int iWord = 0; iWord < wordsIdxGrid.Count; iWord++)
        {
          for (int iLtr = 0; iLtr < wordsIdxGrid[iWord].Count; iLtr++)
          {
            int idxLtr = wordsIdxGrid[iWord][iLtr];
            if (! findDoubleIdx.Contains(idxLtr)) {
              findDoubleIdx.Add(idxLtr);
              lettersGrid[idxLtr].GetComponentInChildren<LetterScript>().MarkDone();
            }
          }
        }
      }
    }

    /// <summary>
    /// Plays the star burst at pEmitter's position for 0.35 s, then the success sound.
    /// </summary>
    private IEnumerator<WaitForSeconds> StarsEffect()
    {
      pEmitter.Play();
      yield return new WaitForSeconds(0.35f);
      pEmitter.Stop();
      CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.successClip);
    }

    /// <summary>
    /// Starts the forward button's circle timer for DELAY_TILL_FWD_XL with no icon.
    /// </summary>
    public void OnVoiceoverFinished()
    {
      frwButtonTScript.SetCircleTimer(DELAY_TILL_FWD_XL, false, CyvibexController.ButtonTypes.NoIcon);
    }

    /// <summary>
    /// A word counts as correct once every cell has a stored letter and either all letters match or
    /// at least three quarters do. Example: 4 letters with 3 matching pass, since 3 is not below
    /// 3.0; 5 letters with 3 matching fail, since 3 &lt; 3.75. Only the first character of each
    /// stored letter is compared.
    /// </summary>
    private bool CheckWordCorrect(int idxW)
    {
      bool isCorrectWord = true;
      int countIn = 0;
      int cntLetSame = 0;
      string wordStr = idxW >= m_hWordsData.Length ? m_vWordsData[idxW - m_hWordsData.Length].word : m_hWordsData[idxW].word;
      for (int i = 0; i < wordStr.Length; i++)
      {
        string letInWord = lettersGridInput[wordsIdxGrid[idxW][i]];
        if (string.IsNullOrEmpty(letInWord))
        {
          isCorrectWord = false;
          break;
        }
        countIn++;
        if (letInWord[0] == wordStr[i])
          cntLetSame++;
      }
      if (cntLetSame < wordStr.Length && cntLetSame < 3.0f * countIn / 4.0f)
      {
        isCorrectWord = false;
      }

      // A correct result also stops the hint helper, so every check that finds a solved word has
      // this side effect, including the scans in GetNextWrongWordIdx.
      if (isCorrectWord) {
        StopHintHelper();
      }

      return isCorrectWord;
    }

    /// <summary>
    /// Reports to NotifyOnNewAnswerGiven whether every word is correct and, on a live completion
    /// (not preview, not load), turns the rotating letters away, closes the system keyboard and
    /// zooms out.
    /// </summary>
    public bool CheckAllCorrect(bool isLoad = false)
    {
      bool allCorrect = GetNextWrongWordIdx() == -1;
      NotifyOnNewAnswerGiven(allCorrect, isLoad);
      if (allCorrect && !PreviewMode && !isLoad)
      {
        // разлетание букв в вертикальной плоскости
        for (int i = 0; i < wordsIdxGrid.Count; i++)
        {
          for (int j = 0; j < wordsIdxGrid[i].Count; j++)
          {
            if (! isSimplePref) {
              // Each cell rotates once for each word containing it, so crossing cells get two
              // tweens to the same angle.
              lettersGrid[wordsIdxGrid[i][j]].transform.DOLocalRotate(new Vector3(-90, 0, 0), 1f, RotateMode.Fast);
            }
          }     
        }

        if (TouchScreenKeyb.visible) {
          TouchScreenKeyb.Active = false;
          strGuiTest += "Try CLOSE Keyb\n";
        }

        // переводим таблицу слов в исходное состояние, при выполнении все кроме буквы
        wordsScaleReset();
      }
      return allCorrect;
    }

    /// <summary>
    /// Returns the lowest unsolved word index, or -1, and stores the count of solved words in
    /// SelectedAnswCount.
    /// </summary>
    private int GetNextWrongWordIdx()
    {
      int selecCntWords = 0;
      int res = -1;
      for (int i = 0; i < wordsIdxGrid.Count; i++)
      {
        if (! CheckWordCorrect(i)) {
          if (res == -1) {
            res = i;
          }
        } else {
          selecCntWords++;
        }
      }
      this.SelectedAnswCount = selecCntWords;
      return res;
    }

    //-------------------------------------------------------------------------------------------------------- on find letter button
    private void OnClickFindBtn(int idx) {
      // The find button opens the next wrong letter of the selected word.
      OpenSelectedLetterInWord();
    }

    /// <summary>
    /// A letterMesh child means selectedLetter is the rotating prefab's letterSprW, whose parent
    /// holds the LetterScript.
    /// </summary>
    private LetterScript GetSelectedLetterScrt() {
      return selectedLetter.transform.Find("letterMesh") != null ? selectedLetter.transform.parent.GetComponent<LetterScript>() : selectedLetter.GetComponent<LetterScript>();
    }

    /// <summary>
    /// Sprite of the letter after position inxLetter in the selected word, wrapping from the last
    /// letter to the first; tk2dSprite is tried before tk2dSlicedSprite.
    /// </summary>
    private tk2dBaseSprite GetNextLetterSprByIdx(int inxLetter) {
      int iLtrN = 0;
      if (inxLetter < wordsIdxGrid[inxWordSel].Count - 1) {
        iLtrN = wordsIdxGrid[inxWordSel][inxLetter + 1];
      } else {
        iLtrN = wordsIdxGrid[inxWordSel][0];
      }
      tk2dBaseSprite letterSprRef = lettersGrid[iLtrN].GetComponentInChildren<tk2dSprite>();
      return letterSprRef != null ? letterSprRef : lettersGrid[iLtrN].GetComponentInChildren<tk2dSlicedSprite>();
    }

    /// <summary>
    /// Compares the target cell's letter, trimmed so a blank space counts as empty, with its
    /// correct letter.
    /// </summary>
    private string GetCorrectSelectedLtr(out bool isCurrentLtrCorrect, out LetterScript letterScpt) {
      letterScpt = GetSelectedLetterScrt();
      string lettCor = letterScpt.correctLetter;
      string lettOut = letterScpt.letterStr.Trim();
      Dbg.Log("  letterStr = " + letterScpt.letterStr + "  correctLetter = " + lettCor, Color.magenta, false);
      isCurrentLtrCorrect = lettOut == lettCor;
      return lettCor;
    }

    /// <summary>
    /// Reveals one letter of the selected unsolved word: the on-screen keyboard path points the
    /// hand at the right key, the other path flies stars to the cell and types the letter. A hint
    /// still running blocks a new one.
    /// </summary>
    private void OpenSelectedLetterInWord() {
      if (inxWordSel < 0 || CheckWordCorrect(inxWordSel)) return;

      if (isCustomKeyboard) {
        if (AnimHelperLetterCo != null) return;
        // Показать верную букву
        string correctLetter;
        tk2dBaseSprite nextLetter;
        // ------------------------------- GET SORRECT LETTER
        int ltrIdxInput = GetNextIncorrectLetter(out correctLetter, out nextLetter);

        if (ltrIdxInput > -1) {
          Vector3 flyScorePos = lettersGrid[wordsIdxGrid[inxWordSel][ltrIdxInput]].transform.position;
          AnimHelperLetterCo = StartCoroutine(AnimHelperLetter(correctLetter, flyScorePos));
        }
      } else {
        if (OpenSelectedLetterEffectCo != null) return;
        // Показать верную букву
        string correctLetter;
        tk2dBaseSprite nextLetter;
        // ------------------------------- GET SORRECT LETTER
        int ltrIdxInput = GetNextIncorrectLetter(out correctLetter, out nextLetter);

        if (ltrIdxInput > -1) {
          Vector3 flyScorePos = lettersGrid[wordsIdxGrid[inxWordSel][ltrIdxInput]].transform.position;
          OpenSelectedLetterEffectCo = StartCoroutine(OpenSelectedLetterEffectIe(correctLetter, flyScorePos));
        }
      }
    }

    /// <summary>
    /// Walks from the current target through the word, at most one pass, moving the target and its
    /// blink past each correct letter; returns the position of the first wrong letter, with its
    /// correct letter, or -1 if all are right. The target is left on the returned letter.
    /// </summary>
    private int GetNextIncorrectLetter(out string correctLetter, out tk2dBaseSprite nextLetter) {
      int ltrIdxInput = -1;
      correctLetter = string.Empty;
      nextLetter = null;
      for (int iLtrNow = 0; iLtrNow < wordsIdxGrid[inxWordSel].Count; iLtrNow++) {
        bool isCurrentLtrCorrect;
        LetterScript letterScpt;
        correctLetter = GetCorrectSelectedLtr(out isCurrentLtrCorrect, out letterScpt);
        // Position of the target within the selected word, as in Update.
        int ltrInWrd = inxWordSel == letterScpt.inxWord2 ? letterScpt.inxLetter2 : letterScpt.inxLetter;

        if (! isCurrentLtrCorrect) {
          ltrIdxInput = ltrInWrd;
          break;
        }

        nextLetter = GetNextLetterSprByIdx(ltrInWrd);
        if (nextLetter != null) {
          selectedLetter = nextLetter;
        }

        if (UnSelectWord(inxLastSelectedWord, wordSelectedColor)) {
          BlinkColor(selectedLetter, Color.cyan);
        }
      }

      return ltrIdxInput;
    }

    /// <summary>
    /// Spends five diamonds, flies stars from the find button to targetPos and, on arrival, sets
    /// the correct letter as on-screen input, so the next Update stores it like a typed key; the
    /// handle is released after 1 s.
    /// </summary>
    private IEnumerator<WaitForSeconds> OpenSelectedLetterEffectIe(string correctLetter, Vector3 targetPos) {
        customParticles = CustomParticles.CreateInstance(transform, "Textures/star");
        customParticles.PresetFlyStars();
        customParticles.Play();
        findBtnPos = findBtnScrt.transform.position;
        // Particles start at the button, at the Bible panel's z.
        customParticles.transform.position = new Vector3(findBtnPos.x, findBtnPos.y, CyvibexController.biblePanelPosZ);
        Vector3 hintIconPos = findBtnScrt.transform.position;
        hintIconPos.x -= CyvibexController.padding * 2;
        // The -5 label floats two paddings left of the button.
        DoDiamondScoreFlyEffect(-5, hintIconPos);

        customParticles.transform.DOMove(targetPos, PERCENT_WIDTH_TO_MOVE_IN).OnComplete(() => {
          if (customParticles != null) {
            customParticles.Stop();
          }
          inputStrTouch = correctLetter;
          CyvibexController.soundControl.PlayRandomAudio(CyvibexController.soundControl.notes, "xylophone_");
        });

        yield return new WaitForSeconds(1f);
        OpenSelectedLetterEffectCo = null;
    }

    /// <summary>
    /// Shows a floating score at firePos, with a + for positive values while negative ones carry
    /// their own sign, adds it to the diamond panel unless it is zero, and always adds it to the
    /// task's extra score.
    /// </summary>
    private void DoDiamondScoreFlyEffect(int score, Vector3 firePos) {

		ScoreFly.Show(transform.parent, (score > 0? "+" : "") + score, firePos, -1, Color.cyan, true);

		  if (score != 0) {
		  	DiamondScorePanel.Instance.AddAdditionalScore(score);
		  }
		AddTaskAdditionalScore(score);
    }

    //-------------------------------------------------------------------------------------------------------- Anim helper
    protected override bool AnimHelper()
    {
      // The base helper decides whether a hint may run at all.
      if (!base.AnimHelper())
        return false;

      // Target word: in number order from the current selection when the task asks for it;
      // otherwise the selected word if unsolved, else the lowest unsolved word.
      int wordIdx = task.followNsequenceNumber ? AutoSelectNextWordNumber(inxWordSel) : (inxWordSel >= 0 && ! CheckWordCorrect(inxWordSel) ? inxWordSel : GetNextWrongWordIdx());
      // With no unsolved word the hand stops, and true is still returned.
      if (wordIdx == -1) {
        HandHelper.AnimHelperStop(false);
        return true;
      }
      wordIdxForAnimHelper = wordIdx;
      // The correct letters are joined for the hand script's string step.
      string lettersStr = "";
      for (int i = 0; i < wordsIdxGrid[wordIdx].Count; i++)
      {
        LetterScript letScript = lettersGrid[wordsIdxGrid[wordIdx][i]].GetComponentInChildren<LetterScript>();
        lettersStr += letScript.correctLetter;
      }

      // позиционирую руку
      Vector3 posFrom = lettersGrid[wordsIdxGrid[wordIdx][0]].transform.position;
      // The hand moves from the word's first cell to the description panel.
      Vector3 posTo = descriptionPanelObj.transform.position;

      // anim helper
      HandHelper.Instance.AnimHelper(posFrom, posTo, Vector3.zero, "move1(1.0);click(1);string(" + lettersStr + ");call(keyb);cafake(del);pause(0.5);", true,  
        (s) => {
          // The del step schedules restoring the word's stored letters after 0.2 s, undoing the
          // shown typing; the keyb step zooms out on the system keyboard path.
          if (s == "del") {
            HideWordLettersCo = StartCoroutine(HideWordLettersIe(wordIdx));
          } else if (s == "keyb" && !isCustomKeyboard) {
            CloseTouchScreenKeyb();
          }
        });
      return true;
    }

    /// <summary>
    /// Keyboard-hand hint: after 0.1 s it rechecks the word, shows the hand near the find button,
    /// moves it to the key labelled with the correct letter and floats a -3 score above that key;
    /// without such a key the hand stops at once. The handle is cleared after another 1.5 s.
    /// </summary>
    private IEnumerator<WaitForSeconds> AnimHelperLetter(string correctLetter, Vector3 flyScorePos) {
      yield return new WaitForSeconds(0.1f);

      if (inxWordSel < 0 || CheckWordCorrect(inxWordSel)) yield break;
      if (!base.AnimHelper())
        yield break;

      Vector3 hintIconPos = findBtnScrt.transform.position;
      hintIconPos.x -= CyvibexController.padding * 2;
      HandHelper.Instance.Show(new Vector3(hintIconPos.x + CyvibexController.padding * 3, hintIconPos.y - CyvibexController.padding * 6, CyvibexController.handPosZ), Quaternion.identity);
      HandHelper.IsTaskHelper = false;
      isHelperAnimated = true;

      Vector3 move1 = Vector3.zero;
      wordIdxForAnimHelper = this.inxWordSel;
      bool isAtoZ = true;
      // Scans the keys in order for an exact label match; the first match wins.
      for (int i = isAtoZ ? 0 : keybLettersObjs.Length - 1; isAtoZ ? i < keybLettersObjs.Length : i >= 0 ; i += isAtoZ ? 1 : -1) {
        if (keybLettersObjs[i].GetComponentInChildren<ISunText>().text == correctLetter) {
          move1 = keybLettersObjs[i].transform.position;
          break;
        }
      }
      // Vector3.zero stands for no matching key.
      if (move1 == Vector3.zero) {
        HandHelper.AnimHelperStop(false);
      } else {
        HandHelper.Instance.AnimHelper(move1, move1, Vector3.zero, "move1(0.5);call(score);click(0.2f);move2(0.2);call(stop);pause(0.2)", false, c => {
          if (c == "stop") {
            HandHelper.AnimHelperStop(false);
          }
        });
      }

      yield return new WaitForSeconds(0.49f);

      Vector3 flyPos = move1;
      flyPos.y += CyvibexController.padding * 3;
      DoDiamondScoreFlyEffect(-3, flyPos);

      yield return new WaitForSeconds(1.5f);
      AnimHelperLetterCo = null;
    }

    /// <summary>
    /// Pairs a word index with its displayed number; wordNums holds one per word, sorted by number.
    /// </summary>
    private struct WordNumEx {
      public int wordIdx;
      public int wordNum;
    }

    /// <summary>
    /// Called from the hand helper's keyb step on the system keyboard path; returns the layout and
    /// zoom to default.
    /// </summary>
    private void CloseTouchScreenKeyb() {
      if (! isCustomKeyboard) {
        wordsScaleReset();
      } else {
        wordsScaleReset();
      }
    }
  }
}
