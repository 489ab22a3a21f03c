/*
 * Builds and drives an on-screen text input box on a tk2d sliced sprite. CreateNewObj makes the
 * background area, attaches this component and lays out a text mesh, an optional vertical scroller
 * and a cursor, which is either a pen prefab or a blinking sprite. Typed input is read only inside
 * UpdateInputText, which no Unity message in this class calls. It folds characters and backspaces
 * into a working copy at cursorPosIdx, commits that to allText, then calls SetCursorStatus.
 * SetCursorStatus reassigns Text to refresh the mesh or placeholder, grows and scrolls the
 * content, and moves the cursor. Select and UnSelect toggle the highlight, cursor and touch
 * keyboard.
 */
using System;
using UnityEngine;
using DG.Tweening;
using Cyvibex.Utils;
using Cyvibex.TaskScripts.Common;

public class SunInputText : CyvibexController
{
    /// <summary>
    /// When true, Select and UnSelect swap the background sprite between the selected and normal
    /// colours; otherwise the background colour is left untouched.
    /// </summary>
    public bool selectEffect = false;
    public SunInputText.Flag Flags {
        get { 
            return _flags;
        } set {
            _flags = value;
        }
    }
    /// <summary>
    /// Bits are combined with |; ChatDefault is Multiline | DisableScrolling | Insert (1 + 2 + 4),
    /// while OutsideTap and Password are separate bits.
    /// </summary>
    [Flags]
    public enum Flag {
        None = 0,
        Multiline = 1,
        DisableScrolling = 2,
        Insert = 4,
        ChatDefault = 7,
        OutsideTap = 8,
        Password = 16,
    }


    /// <summary>
    /// The stored _textColor keeps the alpha passed in, while the mesh shows it at full alpha only
    /// while selected and at 0.3 otherwise. The new background is applied at once, picking the
    /// selected or normal colour by current state.
    /// </summary>
    public void SetColorScheme(Color text, Color bg = default(Color), Color bgSelected = default(Color)) {
        _textColor = text;
        text.a = (IsSelected) ? 1 : 0.3f;
        allTextMesh.color = text;
        if (cursor != null) {
            cursor.Color = _textColor;
        }
        // default(Color) is transparent black and acts as "not given" here, so that exact colour
        // can never be set as a background through this method.
        if (bgSelected != default(Color)) {
            _bgSelectedColor = bgSelected;
        }
        if (bg != default(Color)) {
            _bgColor = bg;
            gameObject.GetComponent<tk2dSlicedSprite>().color = ((IsSelected) ? _bgSelectedColor : _bgColor);
        }
    }

    /// <summary>
    /// Reassigning Text to itself re-runs the Text setter, so an empty box shows the new
    /// placeholder immediately.
    /// </summary>
    public string DummyText { set { _dummyText = value; Text = Text; } }

    public bool Pause { get { return _pause; } set { _pause = value; } }

    Color _textColor = ColorUtils.cyvibexColors[CyvibexColors.TextDefault];
    Color _bgColor = ColorUtils.cyvibexColors[CyvibexColors.InputTextDefaultBack];
    Color _bgSelectedColor = ColorUtils.HexToColor("D6D6D6");

    /// <summary>
    /// Committed text as typed, never the placeholder or the password mask; the Text getter returns
    /// it.
    /// </summary>
    string allText = "";
    /// <summary>
    /// Upper limit on committed length; single-line boxes overwrite it in CreatePrefab from the
    /// measured width.
    /// </summary>
    int charCountMax = 5000;

    private string cursorObjName = "cursor";
    public string scrollAreaName = "scrollArea";

    /// <summary>
    /// Index of the character the cursor sits after; -1 means before the first character. For "abc"
    /// with the cursor after 'b' the value is 1.
    /// </summary>
    private int cursorPosIdx = -1;
    /// <summary>
    /// Characters gathered from Input.inputString and drained in the same UpdateInputText call.
    /// </summary>
    private string inputStr = String.Empty; //For platformendent input 

    SunInputText.Flag _flags = SunInputText.Flag.Multiline;
    Vector2 _size, _defaultSize;
    ISunText allTextMesh;
    private float windowScrollAreaHeightDefault, windowScrollAreaHeight;
    private ScrollingHelper scrollingHelper;
    private bool is_scrolling = false;
    private bool _isSelected = false;
    // Cursor
    private Cyvibex.Utils.SunSprite cursor;
    private DG.Tweening.Tweener cursorBlink;
    private DG.Tweening.Tweener cursorMoveTw;
    private string _dummyText;
    private GameObject cursorObj;
    float bottomYposDef;
    private float lastHeightOfAllText = 0;

    /// <summary>
    /// World position the pen returns to when idle, set by SetCursorIdlePos and used by
    /// AnimCursorToIdlePos.
    /// </summary>
    private Vector3 cursorIdelPos;
    /// <summary>
    /// Working copy of the text for the current frame; "\0" in it marks that the text was fully
    /// erased.
    /// </summary>
    private string newTextStr = "";
    private float cursorMoveDur = 0.1f;
    private bool backspace = false;
    private bool _pause = false;

    private Vector3 posMouse;
    bool bMouseD = false;

    private bool isKeyboardClosed = false;

    /// <summary>
    /// Points to the most recently created box, since every CreateNewObj call overwrites it.
    /// </summary>
    private static SunInputText instance;
    public static bool IsInstance {
        get { return instance != null; }
    }

    Color inputAreaBGColor;
    /// <summary>
    /// Creates the area from a prefab, gives it a nine-slice white sprite with 1/8 borders, adds
    /// this component and calls CreatePrefab. A non-empty name replaces "scrollArea" on both the
    /// field and the GameObject, which matters because UpdateInputText compares raycast collider
    /// names against scrollAreaName.
    /// </summary>
    public static SunInputText CreateNewObj(string name, Transform parentTrf, Vector2 size, Vector3 pos, TextAnchor textAlignment = TextAnchor.UpperLeft, bool pen = true, float fontSize = 40, SunInputText.Flag flags = SunInputText.Flag.Multiline   ) 
    {
        var IAreaGO = TaskUtils.CreateArea((GameObject)Resources.Load("Prefabs/Tasks/Common/prefArea1"), "scrollArea", parentTrf.gameObject, pos.y, size, Color.clear);
        IAreaGO.GetComponent<tk2dSlicedSprite>().SetSprite("primitiv_9s_white");
        var slicedSprite = IAreaGO.GetComponent<tk2dSlicedSprite>();
        slicedSprite.borderRight = 1f / 8;
        slicedSprite.borderTop = 1f / 8;
        slicedSprite.borderLeft = 1f / 8;
        slicedSprite.borderBottom = 1f / 8;
        slicedSprite.Build();
        instance = IAreaGO.AddComponent<SunInputText>();
        if (!string.IsNullOrEmpty(name))
            instance.scrollAreaName = name;
        IAreaGO.name = instance.scrollAreaName;
        instance._dummyText = Cyvibex.L10n.Localization.Translate("InputDummyText");
        instance.CreatePrefab(size, pos, textAlignment, pen, fontSize, flags);
        return instance;
    }

    bool isDebug = false;
    /// <summary>
    /// Must run before Size, Text or the cursor methods are used, since they rely on allTextMesh
    /// and cursorObj created here.
    /// </summary>
    private void CreatePrefab(Vector2 size, Vector3 pos, TextAnchor textAlignment, bool pen, float fontSize, SunInputText.Flag flags) {
        gameObject.GetComponent<tk2dSlicedSprite>().color = _bgColor;
        _size = _defaultSize = size;
        _flags = flags;

        allTextMesh = UTextCreate.CreateUiTextGO(this.gameObject, "prefTextMesh", true);
        Color col = _textColor; col.a = 0.3f;
        allTextMesh.color = col;
        allTextMesh.FontSize(fontSize);
        allTextMesh.alignment = textAlignment;
        allTextMesh.text = _dummyText;
        allTextMesh.Pivot = new Vector2(0.5f, 1f);
        allTextMesh.TextContainerSize = new Vector2(_size.x - padding / 2, _size.y);

        // Single-line boxes allow as many characters as "j" widths fit the container; for example,
        // a 400-wide container and a 10-wide "j" give CharCountMax 40.
        if (!_flags.HasFlag(SunInputText.Flag.Multiline)) {
            allTextMesh.lineSpacing = 2f;
            float charW = allTextMesh.GetPreferredValues("j").x;
            CharCountMax = (int)(allTextMesh.TextContainerSize.x / charW);
        }
        windowScrollAreaHeightDefault = Size.y;
        windowScrollAreaHeight = windowScrollAreaHeightDefault;

        transform.localPosition = pos;

        bottomYposDef = pos.y - size.y;
        // The scroller is created before the sprite cursor so the cursor can be parented to its
        // content object and scroll with the text.
        if (_flags.HasFlag(SunInputText.Flag.Multiline)) {
            scrollingHelper = this.gameObject.AddComponent<ScrollingHelper>();
            scrollingHelper.SetScrollController(CyvibexController.DirectionMode.Vertical, new Vector2(Size.x, windowScrollAreaHeight), true, true, 0, 0);
        }
        _isPen = pen;
        if (_isPen) {
            cursorObj = (GameObject)Instantiate(Resources.Load("Prefabs/Tasks/Common/prefPen"), this.transform, true);
            cursorObj.name = cursorObjName;
            cursorObj.transform.localPosition = new Vector3(0, 0, -2);
        
        } else 
        {
            // The text is briefly set to "." so one character's bounds can be measured, giving a
            // cursor 1.35 times as tall and half as wide, then the placeholder is restored.
            allTextMesh.text = ".";
            Bounds b = allTextMesh.GetPhraseBounds(0, 0);
            Vector2 size1 = (Vector2)b.size;
            size1.y *= 1.35f;
            size1.x *= 0.5f;
            cursor = Cyvibex.Utils.SunSprite.CreateSpriteFromCollection(cursorObjName, scrollingHelper != null ? scrollingHelper.ContentObject.transform : transform, size1, "ButtonIconCollection", "square16x16");
            cursor.Color = _textColor;
            cursorObj = cursor.gameObject;

            allTextMesh.text = _dummyText;
            // Fades to zero over 0.5 seconds and back, looping without end; the cursor stays
            // hidden until Select.
            cursorBlink = cursor.DoFade(0, 0.5f).SetLoops(-1, LoopType.Yoyo);
            cursorObj.SetActive(false);
            cursorObj.transform.localPosition = new Vector3(b.min.x, b.center.y, -1);
        }
    }
    private bool _isPen = false;
    private bool hitToInput = false;
    
    private Vector2 worldPoint;
    private Action OnAnimStart, OnAnimNext;
    private Action<float, bool> OnKeybStatus;
    private Action<float> OnTextHeightChange;
 
    /// <summary>
    /// The scroller is updated even while paused. A pen cursor is pulled back to its idle spot
    /// whenever the content is being dragged.
    /// </summary>
    public void UpdateInputText() {
        if (scrollingHelper != null && !_flags.HasFlag(SunInputText.Flag.DisableScrolling))
            is_scrolling = scrollingHelper.UpdateScrolling();
        if (is_scrolling && _isPen) {
            AnimCursorToIdlePos();       
        }
        if (Pause)
            return;

        //ВВОД ТЕКСТА 
        inputStr += Input.inputString.Replace("\r", "\n");
        // Each queued character is applied in order against newTextStr, and cursorPosIdx moves
        // with it.
        if (inputStr.Length > 0) {
            newTextStr = allText;
            for (int i = 0; i < inputStr.Length; i++) {
                if (inputStr[i] != '\b') {
                    // A "\0" left by an earlier full erase in the same batch is dropped before a
                    // new character is added.
                    if (newTextStr == "\0")
                        newTextStr = string.Empty;
                    // Inserts after the cursor when it is inside the text; for "abc" with index 0,
                    // 'x' gives "axbc" and index 1. A cursor at the end or at -1 appends instead.
                    if (cursorPosIdx >= 0 && cursorPosIdx < newTextStr.Length - 1) {
                        newTextStr = newTextStr.Insert(cursorPosIdx + 1, inputStr[i].ToString());
                    }
                    else {
                        newTextStr = newTextStr + inputStr[i];
                    }
                    cursorPosIdx++;
                }
                else if (newTextStr.Length > 1) {
                    if (cursorPosIdx >= 0 && cursorPosIdx < newTextStr.Length) {
                        newTextStr = newTextStr.Remove(cursorPosIdx, 1);
                    }
                    else {
                        newTextStr = newTextStr.Substring(0, newTextStr.Length - 1);
                    }
                    cursorPosIdx--;
                }
                else {
                    // Erasing the last remaining character, or erasing an empty text, yields the
                    // "\0" marker instead of an empty string, so the commit step below still sees
                    // a non-empty value and clears allText.
                    newTextStr = "\0";
                }
            }
            inputStr = String.Empty;
            soundControl.PlayNewAudioOnce(_isPen ? soundControl.penScratch : soundControl.toggling);
        }
        if (Pause)
            return;

        posMouse = InputS.mousePosition;
        // Снятие выделения текста по клику вне окна
        if (is_scrolling == false) {
            if (Input.GetMouseButtonDown(0)) {
                bMouseD = true;
                worldPoint = mainCamera.ScreenToWorldPoint(posMouse);
            }
            else if (Input.GetMouseButtonUp(0)) {
                // A release counts only after a press was seen in this component; a hit on the box
                // or its cursor can hide a shown DonePanel, while with OutsideTap a hit elsewhere
                // closes the keyboard via UnSelect.
                if (Physics.Raycast(mainCamera.ScreenPointToRay(posMouse), out RaycastHit Hit, RayDistance) && bMouseD) {
                    bMouseD = false;
                    if (Hit.collider.name == scrollAreaName || Hit.collider.name == cursorObjName) {
                        if (isDebug) {
                            LogConsoleLocal.Instance.Clear();
                            LogConsoleLocal.Instance.Color = Color.green;
                            LogConsoleLocal.Instance.AddLog(" Click collider = " + Hit.collider.name, false);
                        }
                        if (DonePanel.IsInstance && DonePanel.Instance.IsPanelShown &&
                        _LessonScene != null && !_LessonScene.GetCurrentTaskScript().IsPaused) {
                            DonePanel.Instance.HidePanel();
                        }
                    }
                    else if (_flags.HasFlag(SunInputText.Flag.OutsideTap)) {
                        if (Cyvibex.Handlers.TouchScreenKeyb.Active) {
                            CloseKeyb();
                        }
                    }
                    // Any release that hits a collider records the point and arms hitToInput,
                    // which the Insert branch below uses to place the cursor.
                    worldPoint = mainCamera.ScreenToWorldPoint(posMouse);
                    hitToInput = true;
                }
            }
        }

        if (allTextMesh != null) {
            if (!string.IsNullOrEmpty(newTextStr)) {
                if (!_flags.HasFlag(SunInputText.Flag.Multiline)) {
                    newTextStr = newTextStr.Replace("\r", "").Replace("\n", "");
                }
                if (newTextStr.Length > 0 && allText != null && allText != newTextStr && isKeyboardClosed == false) {
                    if (newTextStr.Length > allText.Length) {
                        if (newTextStr != "\0") {
                            backspace = false;
                            // Fires OnAnimNext each time a typed length reaches a multiple of 30,
                            // for example at 30 and 60 characters.
                            if (Mathf.Repeat(newTextStr.Length, 30) == 0) {
                                if (OnAnimNext != null) {
                                    OnAnimNext();
                                }
                            }
                        }
                        else {
                            backspace = true;
                            newTextStr = string.Empty;
                        }
                    }
                    else if (newTextStr.Length <= allText.Length || newTextStr == "\0") {
                        backspace = true;
                        if (newTextStr == "\0")
                            newTextStr = string.Empty;
                    }
                    // At or over CharCountMax, further typing is discarded for this frame, but
                    // deletions still go through.
                    if (allText.Length >= CharCountMax && !backspace) {
                        newTextStr = string.Empty;
                        return;
                    }
                    allText = newTextStr;
                    if (allText.Length <= 1 && OnAnimStart != null) {
                        OnAnimStart();
                    }
                    SetCursorStatus(false, 0, cursorPosIdx);
                }
            }
            else if (hitToInput && _flags.HasFlag(SunInputText.Flag.Insert)) {
                // The release point is shifted by the object's world position before being tested
                // against character bounds.
                Vector2 localPoint = worldPoint;
                localPoint.y += -transform.position.y;
                localPoint.x += -transform.position.x;


                bool findChar = false;
                for (int i = 0; i < allTextMesh.text.Length; i++) {
                    var b = allTextMesh.GetPhraseBounds(i, i);
                    if (b.Contains(localPoint)) {
                        cursorPosIdx = i;
                        // A tap on the left half of character i puts the cursor before it (index i
                        // - 1); the right half puts it after (index i).
                        if (localPoint.x <= b.center.x) {
                            cursorPosIdx--;
                        }
                        SetCursorStatus(false, 0, cursorPosIdx);
                        findChar = true;
                        break;
                    }
                }
                // A tap that hits no character goes to the last index if it lies right of all
                // text, or to 0 if it lies left of it.
                if (!findChar && allTextMesh.text.Length > 0) {
                    var b = allTextMesh.GetPhraseBounds(0, allTextMesh.text.Length - 1);
                    if (localPoint.x > b.max.x) {
                        cursorPosIdx = allTextMesh.text.Length - 1;
                    }
                    else if (localPoint.x < b.min.x) {
                        cursorPosIdx = 0;
                    }

                    SetCursorStatus(false, 0, cursorPosIdx);
                }
                hitToInput = false;
            }
        }
        // Clearing the working copy here makes each batch commit only once.
        newTextStr = string.Empty;
    }
    /// <summary>
    /// The blink tween loops forever, so it is killed together with the component.
    /// </summary>
    private void OnDestroy() {
        if (cursorBlink != null) {
            cursorBlink.Kill(false);
        }
    }

    public void CloseKeyb() {
        UnSelect();
    }
    public bool IsKeybActive { get { return Cyvibex.Handlers.TouchScreenKeyb.Active; } }

    /// <summary>
    /// Also re-runs SetCursorStatus with -1, which places the visible cursor at the last character
    /// when text exists.
    /// </summary>
    public void ShowKeybord() {
        Cyvibex.Handlers.TouchScreenKeyb.Open(TouchScreenKeyboardType.Default, false, false, _flags.HasFlag(SunInputText.Flag.Multiline));
        SetCursorStatus(false, 0, -1);
    }

    public void SubscribeOnAnimStartEvent(System.Action callback) {
        OnAnimStart = callback;
    }
    public void SubscribeOnAnimNextEvent(System.Action callback) {
        OnAnimNext = callback;
    }
    public void SubscribeOnKeybStatusEvent(System.Action<float, bool> callback) {
        OnKeybStatus = callback;
    }
    public void SubscribeOnTextHeight(System.Action<float> callback) {
        OnTextHeightChange = callback;
    }

    /// <summary>
    /// Resizes the sprite, the text container (width minus half the padding) and the scroller view
    /// together; allTextMesh must already exist.
    /// </summary>
    public Vector2 Size {
        get { return _size; }
        set {
            _size = value;
            gameObject.GetComponent<tk2dSlicedSprite>().dimensions = _size;
            allTextMesh.TextContainerSize = new Vector2(_size.x - padding / 2, _size.y);
            if (scrollingHelper != null) {
                scrollingHelper.UpdateViewSize(_size);
            }
        }
    }

    /// <summary>
    /// Also replaces _defaultSize, which the Text setter falls back to when the text becomes empty.
    /// </summary>
    public Vector2 SetSize { set { Size = _defaultSize = value; } }
    public string Text {
        get { return allText; }
        // An empty value shows the faded placeholder and resets the container and scroller to the
        // default size at position zero.
        set {
            allText = value;
            Color col = _textColor;
            if (string.IsNullOrEmpty(value)) {
                allTextMesh.text = _dummyText;
                col.a = 0.3f;
                allTextMesh.TextContainerSize = new Vector2(_defaultSize.x - padding / 2, _defaultSize.y);
                if (_flags.HasFlag(SunInputText.Flag.Multiline) && scrollingHelper != null) {
                    scrollingHelper.UpdateContentSize(_size, true, 0, 0);
                    scrollingHelper.Position = Vector2.zero;
                }
            }
            else {
                // Height is read before and after the new text is set; only a change triggers
                // resizing.
                float prefHeight = allTextMesh.preferredHeight;
                if (_flags.HasFlag(SunInputText.Flag.Password)) {
                    allTextMesh.text = new string('*', value.Length);
                }
                else {
                    allTextMesh.text = value;
                }
                if (allTextMesh.preferredHeight != prefHeight) {
                    // The container never shrinks below the default height; with a default of 100,
                    // a preferred height of 140 gives 140 and 60 gives 100.
                    var newHeight = ((allTextMesh.preferredHeight >= _defaultSize.y) ? allTextMesh.preferredHeight : _defaultSize.y);
                    if (OnTextHeightChange != null) {
                        OnTextHeightChange(newHeight);
                    }
                    allTextMesh.TextContainerSize = new Vector2(allTextMesh.TextContainerSize.x, newHeight);
                }
            }
            allTextMesh.color = col;
        }
    }
    public int CharCountMax { get { return charCountMax; } set { charCountMax = value; } }
    public bool IsSelected { get { return _isSelected; } }

    int idx = 0;
    public int Idx { get { return idx; } set { idx = value; } }

    /// <summary>
    /// Order matters: colour and state first, then the sprite cursor is shown and OnSelect receives
    /// Idx, and finally the keyboard opens.
    /// </summary>
    public void Select() {
        if (selectEffect) {
            gameObject.GetComponent<tk2dSlicedSprite>().color = _bgSelectedColor;
        }
        _isSelected = true;
        if (allText.Length == 0)
            SetCursorStatus(false, 0, -1);

        if (!_isPen) {
            cursorObj.SetActive(true);
        }

        if (OnSelect != null) {
            OnSelect(Idx);
        }
        ShowKeybord();

    }

    public void InitCursor() {
        // Puts the cursor after the last character; on empty text this yields -1.
        cursorPosIdx = allText.Length - 1;
        SetCursorStatus(false, 0, cursorPosIdx);
    }

    Action<int> OnSelect;
    public void SubscribeOnSelect(System.Action<int> callback) {
        OnSelect = callback;
    }

    private void OnKeyboardCloseEvent() {
        Dbg.LogShowOnScreen("OnKeyboardCloseEvent()");
        UnSelect();
    }
    public void UnSelect() {
        if (selectEffect) {
            gameObject.GetComponent<tk2dSlicedSprite>().color = _bgColor;
        }
        _isSelected = false;
        if (_isPen) {
            AnimCursorToIdlePos();
        } else {
            cursorObj.SetActive(false);
        }
    }

    /// <summary>
    /// Returns the first index where the strings differ when their lengths differ, for example
    /// "abc" and "abxd" give 2. If one is a prefix of the other it returns the shorter length plus
    /// one, so "ab" and "abc" give 3. Equal lengths skip the comparison and return 1.
    /// </summary>
    private int FindDiffrCharIdx(string str1, string str2) {
        int minLenStr = 0;
        if (str1.Length > str2.Length) {
            minLenStr = str2.Length;
        }
        else if (str2.Length > str1.Length) {
            minLenStr = str1.Length;
        }
        int diffCharIdx = minLenStr + 1;
        
        if (str1.Length - str2.Length != 0)
        {
            for (int i = 0; i < (minLenStr); i++)
            {
                if (str1[i] != str2[i])
                {
                    diffCharIdx = i;
                    break;
                }
            }
        }

        return diffCharIdx;
    }

    /// <summary>
    /// With no argument the idle spot is x = -Size.x and y = 0 in world space, and the cursor is
    /// not moved. A custom position moves the cursor there at once.
    /// </summary>
    public void SetCursorIdlePos(Vector3 customPos = default(Vector3)) {
        if (customPos == default(Vector3)) {
            SetCursorStatus(false, 0, -1);
            cursorIdelPos = new Vector3(-Size.x, customPos.y, cursorObj.transform.position.z);
        }
        else {
            cursorIdelPos = new Vector3(customPos.x, customPos.y, cursorObj.transform.position.z);
            cursorObj.transform.position = cursorIdelPos;
        }
    }

    /// <summary>
    /// Kills any running move, reapplies Text to refresh the mesh and height, and forces a mesh
    /// update so the character bounds used below are current.
    /// </summary>
    public void SetCursorStatus(bool toIdlePos, float forcePosY = 0,  int toCharNumIdx = -1)
    {
        if (cursorMoveTw != null) {
            cursorMoveTw.Kill(false);
        }
        Text = allText;
        if (allText.Length > 0) {
            allTextMesh.ForceMeshUpdate();
        }

        bool isHeightChanged = false;
        if (allText.Length > 0) {
            // -1 or an index past the end is mapped to the last character while text exists.
            if(toCharNumIdx == - 1 || toCharNumIdx > allText.Length - 1) {
                toCharNumIdx = allText.Length - 1;
            }
        }
        // The first measured height only seeds lastHeightOfAllText, so the scroller is resized
        // starting with the next change in height.
        float heightOfAllText = (allTextMesh.text.Length > 0) ? allTextMesh.preferredHeight : 0;
        if (lastHeightOfAllText == 0) lastHeightOfAllText = heightOfAllText;
        if (lastHeightOfAllText != heightOfAllText) {
            isHeightChanged = true;
        }
        Vector3 newCursorPos;
        if (scrollingHelper != null)
        if (isHeightChanged) {
            scrollingHelper.UpdateContentSize(new Vector2(Size.x, Mathf.Abs(heightOfAllText)), true, 0, 0);
        }
        if (scrollingHelper != null) {
            // gobY is the local bottom of the text; a positive offset means the text runs below
            // the visible area, so the view is moved up by that amount. toIdlePos instead resets
            // it to the top and parks the cursor.
            float gobY = allTextMesh.transf.parent.localPosition.y + allTextMesh.transf.localPosition.y - Mathf.Abs(heightOfAllText);
            float offset = scrollingHelper.GetBottomPosY() - gobY;
            Vector3 pos = scrollingHelper.Position;
            if (offset > 0) {
                pos.y += offset;
                if (toIdlePos) {
                    pos.y = 0;
                    scrollingHelper.Position = pos;
                    cursorObj.transform.position = cursorIdelPos;
                }
            }
            scrollingHelper.Position = pos;
        }

        // The pen points at the character's centre, while the sprite cursor sits at its right
        // edge, both offset by the parent's position.
        if (toCharNumIdx > -1) {
            Bounds b = allTextMesh.GetPhraseBounds(toCharNumIdx, toCharNumIdx);
            if (_isPen) {
                newCursorPos = new Vector3(b.center.x, allTextMesh.transf.parent.position.y + b.center.y, cursorObj.transform.position.z);
            }
            else {
                newCursorPos = new Vector3(allTextMesh.transf.parent.position.x + b.max.x, allTextMesh.transf.parent.position.y + b.center.y, cursorObj.transform.position.z);
            }
        }
        else {
            // Reached only when there is no text. The pen goes near the top-left corner, inset by
            // a third and a half of the font size; the sprite cursor goes to the left edge of a
            // measured ".". This is the only case that tweens over cursorMoveDur.
            if (_isPen) {
                newCursorPos = new Vector3(gameObject.transform.position.x - Size.x / 2 + allTextMesh.fontSize / 3, transform.position.y - allTextMesh.fontSize / 2, cursorObj.transform.position.z);
            }
            else {
                Bounds b;
                if (allTextMesh.text.Length > 0) {
                    b = allTextMesh.GetPhraseBounds(0, 0);
                }
                else {
                    // "." gives the bounds of one character when the mesh is empty; the text is
                    // cleared again right after.
                    allTextMesh.text = ".";
                    b = allTextMesh.GetPhraseBounds(0, 0);
                    allTextMesh.text = "";
                }

                newCursorPos = new Vector3(allTextMesh.transf.parent.position.x + b.min.x,
                    allTextMesh.transf.parent.position.y + b.center.y, cursorObj.transform.position.z);

            }
            cursorMoveTw = cursorObj.transform.DOMove(newCursorPos, cursorMoveDur);
        }
        newCursorPos.z = cursorObj.transform.position.z;
        // With text present or after a height change, the cursor snaps straight to its target
        // instead of waiting for the tween.
        if (toIdlePos == false) {
            if (isHeightChanged || allText.Length > 0) {
                cursorObj.transform.position = newCursorPos;
                if (isHeightChanged) {
                    isHeightChanged = false;
                }
            }
        }

        lastHeightOfAllText = heightOfAllText;
    }
    /// <summary>
    /// Replaces any running move with a tween to cursorIdelPos lasting cursorMoveDur (0.1 seconds).
    /// </summary>
    public void AnimCursorToIdlePos() {
        if (cursorMoveTw != null) {
            cursorMoveTw.Kill(false);
        }
        cursorMoveTw = cursorObj.transform.DOMove(cursorIdelPos, cursorMoveDur);
    }

    public void UpdateMask(Vector2 viewSize) {
        if(scrollingHelper != null) {
            scrollingHelper.UpdateMask(viewSize);
        }
    }

    /// <summary>
    /// Unity calls this when a press and release both land on this collider; it is ignored while
    /// the content is being dragged.
    /// </summary>
    protected void OnMouseUpAsButton() {
        if (is_scrolling == false) {
            Select();
        }
        
    }

}
