/*
 * Builds and drives a draggable bottom panel of hint buttons for one task, reached through a
 * lazily created singleton. CreatePanelObj drops disabled hints, lays out one button per remaining
 * hint in a scrollable group, and sets the panel's shown and hidden positions. Each frame, Update
 * polls the buttons and routes a release by hint kind to ShowHintDescription. That method either
 * applies a free hint at once or opens a message box asking the player to spend points. Confirming
 * runs OnClickOkTaskMessageBox, which performs the hint, charges the discounted cost and notifies
 * the task, while the close callbacks switch the button highlight off. Every handler indexes
 * _hintsProp and buttonScripts with selectedButtonId, so the two arrays must stay parallel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Cyvibex.Common;
using Cyvibex.Handlers;
using Cyvibex.L10n;
using Cyvibex.Models.Results;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using UnityEngine;
using SimpleJSON;
using Cyvibex.TaskScripts;

public class HintsPanel : DraggablePanel {
    /// <summary>
    /// Kinds of hint a button can offer; the kind picks the icon, the caption, the click routing in
    /// Update and the mode string handled on confirmation.
    /// </summary>
    public enum HintButtonName {
        HelpText,
        HelpHand,
        FirstLetter,
        BibleHint,
        FriendHelp
    }

    /// <summary>
    /// One hint's settings: score is its point cost (0 or less opens the hint without a dialog),
    /// timer above 0 adds a cooldown circle, text is the content shown, and isDisable keeps the
    /// hint off the panel.
    /// </summary>
    public struct HintProp {
        public HintButtonName name; public int  score; public int timer; public string text; public string bibleReference;
        public bool isDisable; public float voStart; public float voEnd;
    }

    /// <summary>
    /// The single live panel; Awake, Instance and DestroyInstance keep at most one.
    /// </summary>
    static HintsPanel instance;
    /// <summary>
    /// Index of the hint being handled, or -1; the message-box callbacks read it later, so it must
    /// still point at the clicked button when they fire.
    /// </summary>
    int selectedButtonId = -1;

    /// <summary>
    /// groupObj holds the buttons and is moved by the scroller; _hintsProp holds only enabled
    /// hints, in the same order as buttonScripts.
    /// </summary>
    GameObject groupObj; BoxCollider2D groupBoxColl; ScrollingHandler scroller; HintProp[] _hintsProp;
    /// <summary>
    /// needScore keeps the cost of the hint last passed to ShowHintDescription.
    /// </summary>
    string[] hintIconsNames; GameObject prefDiomond; ButtonS[] buttonScripts; tk2dSlicedSprite panelScrt; int needScore;
    MessageBox messageBox; TaskScript taskScript;

    /// <summary>
    /// A second panel component destroys its own object at once, so the static instance stays the
    /// first one.
    /// </summary>
    private void Awake() {
        if (instance != null) {
            DestroyImmediate(this.gameObject);
            return;
        }
        instance = this;
    }

    /// <summary>
    /// Creates the panel on first use together with a child group object carrying the
    /// ScrollingHandler; CreatePanelObj needs groupObj and scroller to exist, so the panel should
    /// be obtained here.
    /// </summary>
    public static HintsPanel Instance {
        get {
            if (instance == null) {
                GameObject go = new GameObject("HintsPanelObj");
                instance = go.AddComponent<HintsPanel>(); 

                instance.groupObj = new GameObject("hintsGroupObj");
                instance.groupObj.transform.SetParent(go.transform);
                instance.scroller = instance.groupObj.AddComponent<ScrollingHandler>();
            }

            return instance;
        }
    }

    /// <summary>
    /// Runs only once per panel: once panelScrt is set, later calls return immediately.
    /// </summary>
    public void CreatePanelObj(Transform parentTrf, HintProp [] hintPr, TaskScript taskScript, float panelHeightPc = 0.24f) {
        if(panelScrt != null)
            return;

        this.taskScript = taskScript;
        // The panel spans the screen width plus padding and 24% of the screen height; a 1000-unit
        // tall screen gives a 240-unit tall panel.
        Vector2 size = new Vector2(CyvibexController.ScreenWidth + CyvibexController.padding, CyvibexController.ScreenHeight * 0.24f);
        panelScrt = CreateBaseObj(size, new Color(0f, 0f, 0f, 0.02f), parentTrf);
        // The group collider first takes the base panel's size and is resized below once the row
        // width is known.
        if(groupObj != null) {
            groupBoxColl = groupObj.AddComponent<BoxCollider2D>();
            groupBoxColl.size = _size;
            groupObj.transform.SetParent(this.transform);
            groupObj.transform.localPosition = new Vector3(0f, 0f, -1f);
        }

        // The diamond animation is created now but stays inactive.
        prefDiomond = (GameObject) Instantiate(Resources.Load("Prefabs/Tasks/Common/diamondAnimation"));
        prefDiomond.transform.SetParent(this.transform);
        prefDiomond.SetActive(false);

        float panelWidth = CyvibexController.ScreenWidth * 0.8f;
        List<HintProp> enabledHintProps = new List<HintProp>();

        // Disabled hints are dropped here, so every later index refers to this filtered list, not
        // to hintPr.
        for(int i = 0; i < hintPr.Length; i++) {
            if (hintPr[i].isDisable == false) {
                enabledHintProps.Add(hintPr[i]);
            }
        }
        _hintsProp = enabledHintProps.ToArray();

        hintIconsNames = new string[_hintsProp.Length];
        string[] descriptions = new string[_hintsProp.Length];

        // Maps each hint kind to its icon sprite name and a localized caption.
        for (int i = 0; i < _hintsProp.Length; i++) {
            if (_hintsProp[i].isDisable == false) {
                if (_hintsProp[i].name == HintButtonName.FriendHelp) {
                    hintIconsNames[i] = "hint_friend_help";
                    descriptions[i] = Localization.Translate("ShowBibleHint");
                }
                else {
                    if (_hintsProp[i].name == HintButtonName.BibleHint) {
                        hintIconsNames[i] = "bible_hint";
                        descriptions[i] = Localization.Translate("ShowBibleHint");
                    }
                    else {
                        if (_hintsProp[i].name == HintButtonName.HelpText) {
                            hintIconsNames[i] = "hints_help";
                            descriptions[i] = Localization.Translate("ShowHelpText");
                        }
                        else {
                            if (_hintsProp[i].name == HintButtonName.HelpHand) {
                                hintIconsNames[i] = "hints_hand_help";
                                descriptions[i] = Localization.Translate("ShowOneAnswer");
                            }
                            else {
                                if (_hintsProp[i].name == HintButtonName.FirstLetter) {
                                    hintIconsNames[i] = "hints_first_letter";
                                    descriptions[i] = Localization.Translate("ShowOneHint");
                                }
                            }
                        }
                    }
                }
            }
        }

        buttonScripts = new ButtonS[hintIconsNames.Length];
        GameObject[] hints = new GameObject[hintIconsNames.Length];

        // Button centres are mainIconSize.x + posStep apart and the row is centred on 0. With
        // padding 10: posStep = 86.5, centres are 176.5 apart, three hints give groupWidth = 3 ×
        // 176.5 − 86.5 = 443, posXst = −221.5, and centres at −176.5, 0 and 176.5.
        Vector2 mainIconSize = new Vector2(90f, 90f);
        float posStep = mainIconSize.x * 0.85f + CyvibexController.padding;
        float groupWidth = (mainIconSize.x + posStep) * hintIconsNames.Length - posStep;
                              
        // The collider is at least the visible width (80% of the screen), so a short row still
        // fills the panel, and it grows with a longer row so that row can be scrolled.
        groupBoxColl.size = new Vector2(groupWidth > panelWidth ? groupWidth : panelWidth, size.y);
        GameObject prefHint = (GameObject)Resources.Load("Prefabs/Tasks/Common/prefHintItem");
        float posXst = -groupWidth / 2;
        float naviBarHigh = CyvibexController.GetNaviBarHeight();
        // The colour is set on the loaded prefab before instancing, so each hint item created
        // below starts with it.
        prefHint.GetComponent<tk2dSlicedSprite>().color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.ShadeWhite];

        for (int i = 0; i < hints.Length; i++) {
            hints[i] = Instantiate(prefHint);
            tk2dSlicedSprite iconSrt = hints[i].transform.Find("buttonIcon").GetComponent<tk2dSlicedSprite>();
            iconSrt.SetSprite(hintIconsNames[i]);
            iconSrt.dimensions = mainIconSize;

            hints[i].transform.SetParent(groupObj.transform);
            hints[i].transform.localPosition = new Vector3(posXst + ((mainIconSize.x + posStep) * i) + mainIconSize.x / 2, 0f, -1f);
            // Update reads clicks from this ButtonS; buttonScripts[i] matches _hintsProp[i].
            buttonScripts[i] = iconSrt.gameObject.AddComponent<ButtonS>();
            
            ISunText hintDescr = UTextCreate.CreateUiTextGO(hints[i], "Description");
            hintDescr.Pivot = new Vector2(0.5f, 0f);
            // The caption box is 90% of the item width wide and half the item width tall, anchored
            // at its bottom centre.
            hintDescr.TextContainerSize = new Vector2(hints[i].GetComponent<tk2dSlicedSprite>().dimensions.x * 0.9f, hints[i].GetComponent<tk2dSlicedSprite>().dimensions.x * 0.5f);
            hintDescr.color = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.TextDefault];
            hintDescr.SetShadow(Color.clear, new Vector2());
            // The item grows by the navigation bar height and moves down by half of it, while the
            // icon moves up by half, so the icon keeps its world position and the background
            // extends downward by the bar height.
            Vector2 dimens = hints[i].GetComponent<tk2dSlicedSprite>().dimensions;
            hints[i].GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(dimens.x, dimens.y + naviBarHigh);
            
            Vector3 olPos = hints[i].transform.localPosition;
            hints[i].transform.localPosition = new Vector3(olPos.x, olPos.y - naviBarHigh / 2f, olPos.z);
            olPos = iconSrt.transform.localPosition;
            iconSrt.transform.localPosition = new Vector3(olPos.x, olPos.y + naviBarHigh / 2f, olPos.z);
            hintDescr.transf.localPosition = new Vector3(0f, 13f + naviBarHigh / 2f, -2.1f);

            hintDescr.FontSize(20f);
            hintDescr.text = descriptions[i];

            // The highlight child starts hidden; it is switched on when the hint is clicked or
            // used.
            HintButtonHelper bButtonHelper = iconSrt.gameObject.AddComponent<HintButtonHelper>();
            bButtonHelper.hlTrf = iconSrt.transform.Find("hl");
            bButtonHelper.hlTrf.GetComponent<Renderer>().enabled = false;

            Transform scoreTrf = iconSrt.transform.Find("Score");
            // A non-zero cost shows the score badge with its number; when a discount is available,
            // a slightly tilted discount label is added to the badge's right.
            if (_hintsProp[i].score != 0) {
                ISunText scoreText = UTextCreate.CreateUiTextGO(scoreTrf.gameObject, "Text"); 
                scoreText.transf.localPosition = new Vector3(10.4f, 0.9f, -0.1f);
                scoreText.TextContainerSize = new Vector2(36f, 26f);
                scoreText.SetShadow(CyvibexController.defaultBlackColor, new Vector2());
                scoreText.FontSize(18f);
                scoreText.text = _hintsProp[i].score.ToString();
                bButtonHelper.isScoreSet = true;
                scoreTrf.gameObject.SetActive(true);
                if(Settings.IsDiscountAvailable != false) {
                    GameObject scAnnounce = TaskUtils.CreateSpriteFromCollection("DiscountLabel", scoreTrf, new Vector2(50f, 25f), "ButtonIconCollection", "discount_50");
                    scAnnounce.transform.localPosition = new Vector3(scoreTrf.GetComponent<tk2dSlicedSprite>().dimensions.x / 2f + 20f, 1f, -1f);
                    scAnnounce.transform.eulerAngles = new Vector3(0f, 0f, 4.3f);
                }
            }
            else {
                bButtonHelper.isScoreSet = false;
                scoreTrf.gameObject.SetActive(false);
            }

            // Every button gets a circle timer, but it is only shown and started with a length
            // when the hint's timer is above 0.
            Transform timerTrf = iconSrt.transform.Find("Timer");
            CircleTimerScript circTimer = timerTrf.gameObject.AddComponent<CircleTimerScript>();
            circTimer.SetShowMode(false, true, 1f, 16f);
            if(_hintsProp[i].timer > 0) {
                bButtonHelper.isTimerSet = true;
                circTimer.SetStartTime(_hintsProp[i].timer, 0, "#ffffff");
                if(_hintsProp[i].score == 0 ) {
                    scoreTrf.gameObject.SetActive(false);
                }
            }
            else {
                bButtonHelper.isTimerSet = false;
                timerTrf.gameObject.SetActive(false);
            }
        }

        // The scroller moves groupObj; clipSize carries the full collider width, and the end size
        // is the visible panel width.
        Vector2 endScrollSize = new Vector2(panelWidth, groupBoxColl.size.y);
        Vector2 localPos = new Vector2(0, shownPos.y);
        Vector2 clipSize = new Vector2(groupBoxColl.size.x, 0);
        scroller.InitScroll(true, groupObj.transform); 
        scroller.UpdateScroll( clipSize, endScrollSize, localPos); 

        // Hidden: the panel's top edge sits below the screen bottom by padding plus the bar
        // height. Shown: its bottom edge sits the bar height above the screen bottom. With screen
        // height 1000, panel 240 and bar 50, the shown y is −500 + 120 + 50 = −330.
        hiddenPos = new Vector3(0f , -CyvibexController.ScreenHeight / 2f - size.y / 2f - CyvibexController.padding - naviBarHigh, -400f);
        shownPos = new Vector3(0f, -CyvibexController.ScreenHeight / 2f + size.y / 2f + CyvibexController.GetNaviBarHeight(), -400f);

        // Registers vertical dragging between the shown and hidden positions with the base panel,
        // then an animation of 0.5 with an OutQuart ease.
        SetDragProperties(shownPos, hiddenPos, CyvibexController.DirectionMode.Vertical, 0f, 0f, new Vector4(0f, 0.4f * size.y, 0f, CyvibexController.padding));
        SetAnimProp(0.5f, DG.Tweening.Ease.OutQuart);
        // The panel starts in the hidden position.
        this.transform.localPosition = new Vector3(0f, hiddenPos.y, -400f);
    }

    /// <summary>
    /// Clears the static reference at once, so IsInstance reports false and the next Instance call
    /// builds a fresh panel.
    /// </summary>
    public static void DestroyInstance() {
        if(instance != null) {
            Destroy(instance.gameObject);
            instance = null;
        }
    }

    public static bool IsInstance {
        get {
            return instance != null;
        }
    }

    /// <summary>
    /// Sets both subscriptions of the last message box to null before the panel goes away.
    /// </summary>
    private void OnDestroy() {
        if (messageBox != null) {
            messageBox.SubscribeOnClickOkEvent(null);
            messageBox.SubscribeOnCloseEvent(null);
        }
    }

    /// <summary>
    /// Each frame it scrolls, then drags, then checks every hint button.
    /// </summary>
    private void Update() {
        if (scroller != null) {
            scroller.ScrollController();
        }

        // The pointer is converted to world space for the base panel's drag handling, keyed by the
        // group object's name.
        Vector3 mouseOS = CyvibexController.mainCamera.ScreenToWorldPoint(InputS.mousePosition);
        DragController(mouseOS, groupObj.name, "");

        for (int i = 0; buttonScripts != null && i < buttonScripts.Length; i++) {
            CircleTimerScript timScript = buttonScripts[i].GetComponentInChildren<CircleTimerScript>();
            HintButtonHelper hTimScript = buttonScripts[i].GetComponent<HintButtonHelper>();

            // timVal is −1 when a button has no circle timer.
            float timVal = timScript != null ? timScript.GetCurrentTime() : -1f;
            Transform scoreTr = buttonScripts[i].transform.Find("Score");

            // On a button release the highlight turns on, and the hint kind decides what opens
            // next.
            if (buttonScripts[i].IsUpCheckOnce) {
                // Reset first and set to i after the switch; free hints set it themselves inside
                // ShowHintDescription, because they are applied before the switch ends.
                selectedButtonId = -1;
                if (taskScript != null) {
                    hTimScript.hlTrf.GetComponent<Renderer>().enabled = true;
                    switch (_hintsProp[i].name) {
                        case HintButtonName.FriendHelp: {
                            // FriendHelp, BibleHint and HelpText stop the hand animation and open
                            // nothing while the task shows its own message box.
                            HandHelper.AnimHelperStop(); 
                            if(taskScript.TaskMessageBox == null)
                                ShowHintDescription(i, "FriendHelp");
                            break;
                        }

                        case HintButtonName.BibleHint: {
                            HandHelper.AnimHelperStop();
                            if(taskScript.TaskMessageBox == null)
                                ShowHintDescription(i, "BibleHint");
                            break;
                        }

                        case HintButtonName.HelpText: {
                            HandHelper.AnimHelperStop();
                            if(taskScript.TaskMessageBox == null)
                                ShowHintDescription(i, "HintText");
                            break;
                        }

                        case HintButtonName.HelpHand: {
                            // The hand hint is offered only while the task is unfinished;
                            // otherwise the forward-navigation helper animates after a 0.2 delay.
                            if (taskScript.CurrStatus != TaskResult.Status.Done && taskScript.isCorrectAllAnswers == false) {
                                ShowHintDescription(i, "Hand");
                            }
                            else {
                                StartCoroutine(StarAnimHelper());
                            }
                            break;
                        }

                        case HintButtonName.FirstLetter: {
                            if (taskScript.CurrStatus != TaskResult.Status.Done && taskScript.isCorrectAllAnswers == false) {
                                if (_hintsProp[i].timer > 0) {
                                    // The letter hint is offered normally when its cooldown is
                                    // under 1 or still at its full length (not ticking). For a
                                    // 30-long timer, 30 or 0.5 offers it and 12.4 shows the
                                    // cool-down message.
                                    if (timVal < 1f || ((int)timVal) == _hintsProp[i].timer) {
                                        ShowHintDescription(i, "Letters");
                                    }
                                    else {
                                        ShowHintDescription(i, "Letters", Localization.Translate("HoldOn") + "\n" + Localization.Translate("CoolDownNeed"));
                                    }
                                }
                                else {
                                    ShowHintDescription(i, "Letters", Localization.Translate("HoldOn") + "\n" + Localization.Translate("CoolDownNeed"));
                                }
                            }
                            else {
                                // On a finished task the dialog shows the "Done" text instead.
                                ShowHintDescription(i, "Letters", Localization.Translate("Done"));
                            }
                            break;
                        }
                    }
                    selectedButtonId = i;
                }
            }

            // When a running cooldown reaches 0, the badge returns if the hint has a cost and the
            // highlight goes off; clearing isTimerRunning makes this happen once per run.
            if (timScript != null && (int)timVal == 0 && hTimScript.isTimerRunning == true) {
                if (hTimScript.isScoreSet) {
                    scoreTr.gameObject.SetActive(true);
                }
                hTimScript.isTimerRunning = false;
                hTimScript.hlTrf.GetComponent<Renderer>().enabled = false;
            }
        }
    }

    /// <summary>
    /// Waits 0.2 before starting the navigation helper's forward animation.
    /// </summary>
    IEnumerator StarAnimHelper() {
        yield return new WaitForSeconds(0.2f);
        CyvibexController._LessonNavigation.AnimHelperToFwd();
    }

    /// <summary>
    /// Applies the Bible hint with no dialog and no points check, while still charging its cost. It
    /// returns if no enabled Bible hint exists, and it needs CreatePanelObj to have filled
    /// _hintsProp.
    /// </summary>
    public void ShowBibleHintForce() {
        selectedButtonId = Array.FindIndex(_hintsProp, h => h.name == HintButtonName.BibleHint);
        if (selectedButtonId < 0) {
            return;
        }
        OnClickOkTaskMessageBox("BibleHint");
    }

    /// <summary>
    /// A passed description replaces the default "open for N" text and drops the Open button label.
    /// </summary>
    void ShowHintDescription(int i, string modeStr = "", string description = "") {
        Vector2 hiddenMessBoxPos = new Vector2(0f, -CyvibexController.ScreenHeight / 2f - CyvibexController.padding);
        // The dialog shows just above the navigation bar plus the draggable panel's height.
        Vector2 shownMessBoxPos = new Vector2(0f, -CyvibexController.ScreenHeight / 2f + CyvibexController.GetNaviBarHeight() + DraggablePanel.panelHeight);
        needScore = _hintsProp[i].score;

        // Free hints skip the dialog and are applied at once.
        if (needScore <= 0) {
            selectedButtonId = i;
            OnClickOkTaskMessageBox(modeStr);
            return;
        }

        // The player can pay when global extra points plus the task's own points reach the cost: 5
        // + 3 against a cost of 8 is enough, and against 9 it is not.
        if (Scores.TotalAdditionalScores + taskScript.TaskAdditionalScoreForGlobal >= needScore) {
            string text = description != "" ? description : Localization.Translate("OpenHintFor") + "\n" + _hintsProp[i].score.ToString() + "#d#";

            messageBox = MessageBox.ShowAsPanel(text, hiddenMessBoxPos, shownMessBoxPos, "", modeStr, (description == "") ? Localization.Translate("Open") : "");
            messageBox.SubscribeOnClickOkEvent(new Action<string>(OnClickOkTaskMessageBox));
            messageBox.SubscribeOnCloseEvent(new Action<string>(OnCloseTaskMessageBox));
        }
        else {
            // Without enough points, a NotEnoughPoints dialog with Cancel is shown, subscribed to
            // the same handlers.
            messageBox = MessageBox.ShowAsPanel(Localization.Translate("NotEnoughPoints"), hiddenMessBoxPos, shownMessBoxPos, "", Localization.Translate("Cancel"));
            messageBox.SubscribeOnClickOkEvent(new Action<string>(OnClickOkTaskMessageBox));
            messageBox.SubscribeOnCloseEvent(new Action<string>(OnCloseTaskMessageBox));
        }

        // Both dialog paths then switch the diamond score panel to mode 2 and pass it a zero score
        // change.
        DiamondScorePanel.Instance.SetVisibilityMode(2);
        DiamondScorePanel.Instance.AddAdditionalScore(0);
    }

    /// <summary>
    /// Performs the hint at selectedButtonId, which must be a valid index. The mode string selects
    /// the action, and any mode, including one matching no case, is then charged and reported to
    /// the task.
    /// </summary>
    public void OnClickOkTaskMessageBox(string _modeStr) {
        HintButtonHelper bHB = buttonScripts[selectedButtonId].GetComponent<HintButtonHelper>();

        Transform scoreTr = buttonScripts[selectedButtonId].transform.Find("Score");
        Vector2 hiddenMessBoxPos = new Vector2(0f, -CyvibexController.ScreenHeight / 2f - CyvibexController.padding);
        Vector2 shownMessBoxPos = new Vector2(0f, -CyvibexController.ScreenHeight / 2f + CyvibexController.GetNaviBarHeight() + CyvibexController.padding);

        // The panel hides fully except for HintText, which leaves ChildShown so that
        // OnMessageBoxShowEnd finishes the hide when that text box closes.
        DraggingHandler.StateOfShow state = DraggingHandler.StateOfShow.Hidden;
        switch (_modeStr) {
            case "FriendHelp": {
                messageBox = MessageBox.ShowAsPanel(_hintsProp[selectedButtonId].text, hiddenMessBoxPos, shownMessBoxPos, "", "FriendHelp");
                messageBox.SubscribeOnCloseEvent(new Action<string>(OnMessageBoxShowEnd));
                break;
            }

            case "BibleHint": {
                // The Bible panel opens only if one exists and a lesson scene is loaded.
                if (BibleHintPanel.IsInstance && CyvibexController._LessonScene != null) {
                    BibleHintPanel.Instance.openReasonTag = "hint";
                    BibleHintPanel.Instance.AnimToShowPanel();

                    string text = _hintsProp[selectedButtonId].text;
                    string textFromInput = "";
                    // Takes the first text between braces, without the braces: "a {X} b" gives
                    // "X", and text without braces gives an empty string.
                    string refbible = System.Text.RegularExpressions.Regex.Match(text, "(?<=\\{).*?(?=\\})").Groups[0].Value;

                    BibleHintPanel.Instance.SetBibleTexts(CyvibexController._LessonScene.lesson.bibleTexts, textFromInput, refbible);}
                break;
            }

            case "HintText": {
                messageBox = MessageBox.ShowAsPanel(_hintsProp[selectedButtonId].text, hiddenMessBoxPos, shownMessBoxPos, "", "FirstHelp");
                messageBox.SubscribeOnCloseEvent(new Action<string>(OnMessageBoxShowEnd));
                state = DraggingHandler.StateOfShow.ChildShown;
                break;
            }

            case "Hand": {
                // The hand helper starts from the clicked button's world position.
                taskScript.SetHandHelperDefPos(buttonScripts[selectedButtonId].transform.position);
                taskScript.ShowHelper();
                break;
            }

            case "Letters": {
                // Starts the cooldown and the task's hint effect for the timer length; the badge
                // stays hidden and isTimerRunning stays true until Update sees 0.
                buttonScripts[selectedButtonId].GetComponentInChildren<CircleTimerScript>().timStart();
                taskScript.StartTaskHintsEffect(_hintsProp[selectedButtonId].timer);
                if (bHB.isScoreSet) {
                    scoreTr.gameObject.SetActive(false);
                }
                bHB.isTimerRunning = true;
                break;
            }
        }

        bHB.hlTrf.GetComponent<Renderer>().enabled = true;
        int defScorePoint = _hintsProp[selectedButtonId].score;

        // Учет скидки на доп балы.
        Settings.ApplyAdditionalScoreDiscount(ref defScorePoint);
        
        AnimToHidePanel(0.5f, state);

        // A positive cost hides the diamond panel; a free Hand hint switches its highlight
        // straight back off.
        if (defScorePoint > 0) {
            DiamondScorePanel.Instance.HidePanel();
        }
        else {
            if (_modeStr == "Hand") {
                bHB.hlTrf.GetComponent<Renderer>().enabled = false;
            }
        }

        // If the discount leaves 5, a "-5" label flies from the button, and both the task and the
        // diamond panel get −5; a cost of 0 changes nothing.
        if (defScorePoint > 0) {
            ScoreFly.Show(this.transform.parent, "-" + defScorePoint.ToString(), buttonScripts[selectedButtonId].transform.position);
        }

        taskScript.AddTaskAdditionalScore(-defScorePoint);

        if (defScorePoint != 0) {
            DiamondScorePanel.Instance.AddAdditionalScore(-defScorePoint);
        }

        // The platform achievement is sent only when signed in; the local handler is always called
        // with the sign-in flag, and the task then learns the mode used.
        if (PlayGamesScript.signedIn) {
            PlayGamesScript.UnlockAchievement("ACHIEVEMENT_FIRST_HINT_USED_ID");
        }
        CyvibexController.achievementHandler.UnlockAchievement(CyvibexController.AchievementsIds.FirstHintUsed, PlayGamesScript.signedIn);
        taskScript.HintRequested(_modeStr);
    }

    /// <summary>
    /// On dialog close, the highlight goes off by mode. "FirstHelp" also plays the task's
    /// first-help effect, and "Letters" keeps the highlight while its cooldown runs, since Update
    /// clears it at 0.
    /// </summary>
    public void OnCloseTaskMessageBox(string _modeStr) {
        if (buttonScripts != null) {
            ButtonS bb = buttonScripts[selectedButtonId];
            if (bb == null) {
                return;
            }

            HintButtonHelper hTimScript = bb.GetComponent<HintButtonHelper>();
            if (hTimScript == null) {
                return;
            }

            if (_modeStr == "HintText" || _modeStr == "BibleHint") {
                hTimScript.hlTrf.GetComponent<Renderer>().enabled = false;
                return;
            }

            if (_modeStr == "FirstHelp") {
                taskScript.ShowFirstHelpEffect();
                hTimScript.hlTrf.GetComponent<Renderer>().enabled = false;
                return;
            }
            
            if (_modeStr == "Hand") {
                hTimScript.hlTrf.GetComponent<Renderer>().enabled = false;
                return;
            }
            
            if (_modeStr == "Letters") {
                if (hTimScript.isTimerRunning == false) {
                    hTimScript.hlTrf.GetComponent<Renderer>().enabled = false;
                }
            }
        }
    }

    private void OnMessageBoxShowEnd(string mode) {
        // Unity's overloaded comparison makes this true once the panel is destroyed, so a late
        // callback does nothing.
        if ( this == null || this.gameObject == null ) {
            return;
        }

        if (selectedButtonId != -1 && _hintsProp != null) {
            HintProp currHint = _hintsProp[selectedButtonId];

            // FriendHelp, HelpText and HelpHand clear the highlight of the selected button when
            // their text box closes.
            if ((buttonScripts != null && currHint.name == HintButtonName.FriendHelp) || (currHint.name == HintButtonName.HelpText || currHint.name == HintButtonName.HelpHand)) {
                ButtonS bb = buttonScripts[selectedButtonId];
                if (bb != null) {
                    HintButtonHelper hTimScript = bb.GetComponent<HintButtonHelper>();
                    if (hTimScript != null) {
                        if (hTimScript.hlTrf != null) {
                            Renderer render = hTimScript.hlTrf.GetComponent<Renderer>();
                            if (render != null) {
                                render.enabled = false;
                            }
                        }
                    }
                }
            }
        }


        // Completes the hide that HintText left in ChildShown.
        if (this.State == StateOfShow.ChildShown) {
            AnimToHidePanel(0f, StateOfShow.Hidden);
        }
    }
}
