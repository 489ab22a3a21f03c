/*
 * Manages one modal dialog at a time, with all of its state kept in static fields so that any
 * caller can open, update, poll or close it. The Show overloads store custom objects or an icon
 * texture and then hand off to the string Show. That method either builds a fresh dialog
 * (InitDialog, then InitInstance, then UpdateContent) or lays out the current default dialog again
 * in place. CreatePopup, CreateCheckBoxDialog and CreateRating build their own panels from a
 * sprite collection and mark _type, which stops Show from reusing them. Button presses are polled
 * in each instance's Update, or by ButtonsUpdate, and sent to the callback set by
 * SubscribeToButtonClick. Destroy and DestroyInstance clear those callbacks, so subscribe after
 * showing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Cyvibex.Controllers;
using Cyvibex.Handlers;
using Cyvibex.TaskScripts.Common;
using UnityEngine;

namespace Cyvibex.Utils
{
    /// <summary>
    /// A DialogM component sits on each dialog object: the prefab's own copy for default dialogs,
    /// or one added at runtime for popup, checkbox and rating dialogs. Its Update does the
    /// per-frame polling, while the static members hold the one shared dialog.
    /// </summary>
    public class DialogM : CyvibexController
    {
        /// <summary>
        /// Set when a dialog is created and cleared on teardown; isShown also requires isHidding to
        /// be false and oDialog to be non-null.
        /// </summary>
        static bool shown = false;
        static bool showFromTop = false;
        /// <summary>
        /// Set by Destroy as soon as the exit animation starts, so isShown turns false at once and
        /// a new Show can start before the old dialog has finished sliding out.
        /// </summary>
        static bool isHidding = false; // animation of hiding dialog
        /// <summary>
        /// Only assigned by ArrangeObjs when more than one custom object is laid out, and set to
        /// null for a single object; Update drives it every frame.
        /// </summary>
        static ScrollingHandler iconsScroller = null;

        // type = "question"|"bubble"|"success"|"sadness"
        static GameObject oDialog;
        /// <summary>
        /// In default dialogs each element's Id equals its index, and that index is the value the
        /// click callbacks receive.
        /// </summary>
        static ButtonS_UI[] buttons;
        Vector2 dialogSize;

        /// <summary>
        /// While true, Destroy returns at once and leaves the dialog, its callbacks and the lesson
        /// pause as they are.
        /// </summary>
        public static bool isPreventDestroy = false;

        /// <summary>
        /// The off-screen start point of the slide-in. Destroy slides a top dialog back to it, and
        /// sends a side dialog to the mirrored x: with initPos.x = -2*ScreenWidth, it exits toward
        /// +2*ScreenWidth.
        /// </summary>
        static Vector3 initPos;

        /// <summary>
        /// Halves the slide-in and overlay durations in InitInstance, for example 0.5s to 0.25s;
        /// DestroyInstance resets it to false.
        /// </summary>
        public static bool acceleratedAnim = false;
        /// <summary>
        /// The overlay fade started by Destroy; DestroyIfHidding completes it early so its
        /// DestroyOverlay runs before a new dialog is built.
        /// </summary>
        static Tweener overlayTw = null;

        /// <summary>
        /// At most one of callback and listCallback is set at a time, because each subscribe
        /// overload clears the other.
        /// </summary>
        static Action<int> callback;
        static Action<int, int> listCallback;
        static SunSprite dialogOverlay;
        
        /// <summary>
        /// Only Default dialogs can be updated in place by Show; the other kinds are built once by
        /// their Create methods.
        /// </summary>
        enum Type 
        { 
            Default,
            Popup,
            Checkbox,
            Rating 
        }
        static Type _type = Type.Default;

        /// <summary>
        /// Set on every string Show call. When true it raises the default height from 0.65 to 0.9
        /// of the screen, forces a side slide-in and stacks custom objects vertically.
        /// </summary>
        static bool isVerticalScroll = false;

        static List<GameObject> customObjs = null;
        static Texture2D customIcon = null;

        /// <summary>
        /// When true, buttons are always stacked, even short pairs that would otherwise sit side by
        /// side.
        /// </summary>
        static bool _verticalAlignment = false;

        /// <summary>
        /// A non-empty value selects the sprite "icon-" + iconType and takes precedence over
        /// customIcon and customObjs in UpdateContent.
        /// </summary>
        static string iconType = String.Empty;
        /// <summary>
        /// Example: a 150-character description gets font size 25 and upper-left alignment, while
        /// an 80-character one stays centered at size 35.
        /// </summary>
        public static int charCountTr = 100; // after this number of characters descr text will be left aligned

        /// <summary>
        /// Horizontal spacing between custom objects; ArrangeObjs recomputes it, and both the
        /// SelectedItemNum getter and its setter depend on it.
        /// </summary>
        static float customObjsStep = 180f;

        static int _selectedItemNum = -1;

        /// <summary>
        /// The getter returns the first custom object whose world x lies within one step of zero,
        /// which is the item scrolled near the center, or -1 if there is none. The setter scrolls
        /// to value*step, for example item 2 at step 180 goes to x 360, but only when the list has
        /// more than value entries.
        /// </summary>
        public static int SelectedItemNum
        { 
            get
            {
                if (customObjs != null && customObjs.Count > 0)
                {
                    for(int i = 0; i < customObjs.Count; ++i)
                    {
                        if (Mathf.Abs(customObjs[i].transform.position.x) < customObjsStep)
                            return i;
                    }
                }
                return -1;
            }
            set 
            {
                if (customObjs != null && customObjs.Count > value)
                {
                    _selectedItemNum = value;
                    iconsScroller.AnimToPos(new Vector2(value * customObjsStep,0), 0.3f);
                }
            }
        } 

        /// <summary>
        /// Closes the dialog with animation: it clears callbacks, unpauses the lesson, slides the
        /// panel out and fades the overlay. The real teardown happens in the tween completions
        /// through DestroyInstance and DestroyOverlay.
        /// </summary>
        public static void Destroy()
        {
            if (isPreventDestroy)
                return;

            callback = null;
            listCallback = null;
            _selectedItemNum = -1;

            if (_LessonScene != null)
                 _LessonScene.SetPauseTaskAndNavi(false);
            if (isShown())
            {
                // A top dialog leaves upward to its start point; a side dialog leaves to the
                // opposite side from the one it came in on.
                var endPos = showFromTop ? initPos : new Vector3(-initPos.x, initPos.y, initPos.z);
                oDialog.transform.DOLocalMove(endPos, 0.35f)
                    .OnComplete(() =>
                    {
                        DestroyInstance();
                    });
                if (dialogOverlay != null)
                {
                    overlayTw = dialogOverlay.DoFade(0, 0.3f, () =>
                    {
                        DestroyOverlay();
                    });
                }
            }
            // Set even when nothing is shown, which also makes isShown false until the next dialog
            // is created.
            isHidding = true;
        }

        /// <summary>
        /// Tears the dialog down at once, without animation, and resets every static field that
        /// describes the content, so the next Show starts from a default state.
        /// </summary>
        public static void DestroyInstance()
        {
            if (oDialog != null)
            {
                callback = null;
                listCallback = null;
                _selectedItemNum = -1;

                TaskUtils.DestroyTrf(oDialog.transform);
                shown = false;
                isHidding = false;
                
                buttons = null;
                oDialog = null;
                acceleratedAnim = false;
                customIcon = null;
                customObjs = null;
                _type = Type.Default;
                isHidding = true;
            }
            DestroyOverlay();
        }

        /// <summary>
        /// The BackController.isBackPrevent flag is reset here, together with the overlay, and not
        /// in DestroyInstance.
        /// </summary>
        static void DestroyOverlay()
        {
            if (dialogOverlay != null && dialogOverlay.transform != null)
            {
                BackController.isBackPrevent = false;
                TaskUtils.DestroyTrf(dialogOverlay.transform);
                dialogOverlay = null;
            }
        }

        /// <summary>
        /// Forces any running exit tweens to finish now, so their OnComplete handlers
        /// (DestroyInstance, DestroyOverlay) run before oDialog is replaced. If they ran later,
        /// they would tear down the newly created dialog through the shared static fields.
        /// </summary>
        static void DestroyIfHidding()
        {
            if (isHidding)
            {
                if (oDialog != null)
                    oDialog.transform.DOComplete();
                if (overlayTw != null)
				    overlayTw.Complete();
            }
        }

        /// <summary>
        /// False during the exit animation, which lets a new dialog be requested while the old one
        /// is still leaving.
        /// </summary>
        public static bool isShown()
        {
			return !isHidding && shown && oDialog != null;
        }

        /// <summary>
        /// If a popup, checkbox or rating dialog is the current one, it is removed at once so that
        /// the following string Show can build a default dialog.
        /// </summary>
        public static bool Show(List<GameObject> customObjList, string title, string description, string[] buttonTitles, bool fromTop = false, bool verticalAlignment = false, bool isVertScroll = false)
        {
            if (_type != Type.Default)
                DestroyInstance();
            // The list is used as given: ArrangeObjs reparents and rescales its objects under the
            // dialog.
            customObjs = customObjList;
            return Show(string.Empty, title, description, buttonTitles, fromTop, verticalAlignment, isVertScroll);
        }


        /// <summary>
        /// Wraps the single object in a new list and follows the same path as the list overload.
        /// </summary>
        public static bool Show(GameObject customObj, string title, string description, string[] buttonTitles, bool fromTop = false, bool verticalAlignment = false)
        {
            if (_type != Type.Default)
                DestroyInstance();
            customObjs = new List<GameObject>();
            customObjs.Add(customObj);

            return Show(string.Empty, title, description, buttonTitles, fromTop, verticalAlignment);
        }

        /// <summary>
        /// Passes an empty type so that the texture, not a named sprite, becomes the dialog icon.
        /// </summary>
        public static bool Show(Texture2D iconTexture, string title, string description, string[] buttonTitles, bool fromTop = false, bool verticalAlignment = false)
        {
            if (_type != Type.Default)
                DestroyInstance();

            customIcon = iconTexture;
            return Show(string.Empty, title, description, buttonTitles, fromTop, verticalAlignment);
        }

        /// <summary>
        /// Returns false, changing nothing, when a non-default dialog is still visible. Otherwise
        /// it builds a new dialog, or lays out the visible default dialog again, and in both cases
        /// pauses the lesson.
        /// </summary>
        public static bool Show(string type, string title, string description, string[] buttonTitles, bool fromTop = false, bool verticalAlignment = false, bool isVertScroll = false)
        {
            isVerticalScroll = isVertScroll;
            if (!isShown())
            {
                // Finishes any pending exit first, so the old dialog's completion callbacks cannot
                // destroy the one InitDialog creates.
                DestroyIfHidding();
                InitDialog(type, title, description, buttonTitles, fromTop, verticalAlignment);
            } 
            else if (_type == Type.Default)
            {
                // Keeps the current panel and only rebuilds its contents, animating the resize.
                UpdateContentConditions(type, title, description, buttonTitles, fromTop, verticalAlignment);
            }
            else
                return false;
            _type = Type.Default;

            OnShow();
            HandHelper.AnimHelperStop();

            return true;
        }

        private static void OnShow()
        {
            if (_LessonScene != null)
                _LessonScene.SetPauseTaskAndNavi(true);
        }

        /// <summary>
        /// Picks the content source in the order custom objects, then icon texture, then icon type.
        /// Each UpdateContent overload first calls CleanDialog, which resets iconType and
        /// customIcon.
        /// </summary>
        static void UpdateContentConditions(string type, string title, string description, string[] buttonTitles, bool fromTop, bool verticalAlignment)
        {
            if (customObjs != null)
            {
                UpdateContent(customObjs, title, description, buttonTitles);
            }
            else if (customIcon != null)
            {
                UpdateContent(customIcon, title, description, buttonTitles);
            }
            else
            {
                iconType = type;
                UpdateContent(title, description, buttonTitles);
            }
        }

        /// <summary>
        /// Replaces any list callback; the action receives the pressed button's Id and keeps the
        /// dialog open unless it closes it itself.
        /// </summary>
        public static void SubscribeToButtonClick(Action<int> action)
        {
            listCallback = null;
            callback = action;
        }

        /// <summary>
        /// The action receives the button Id and the current SelectedItemNum, for example (1, 2)
        /// when the second button is pressed while the third custom object is centered.
        /// </summary>
        public static void SubscribeToButtonClick(Action<int, int> action)
        {
            callback = null;
            listCallback = action;
        }

        /// <summary>
        /// Closing through Destroy is what drops both callbacks here.
        /// </summary>
        public static void UnSubscribeToButtonClick()
        {
            Destroy();
        }

        /// <summary>
        /// Runs on every DialogM instance. It advances the custom-object scroller, lets a tap on
        /// the popup dismiss it early, and polls the shared buttons array for presses.
        /// </summary>
        void Update()
        {
            if (iconsScroller != null)
                iconsScroller.ScrollController();

            if (Input.GetMouseButtonDown(0))
            {
                RaycastHit hit;
                // Only a hit on a collider named "Popup" matters, which is the object CreatePopup
                // creates.
                if (Physics.Raycast(mainCamera.ScreenPointToRay(InputS.mousePosition), out hit, RayDistance) && hit.collider != null)
                {
                    if (hit.collider.name == "Popup") 
                    {
                        TaskUtils.OverlayFadeOut(popupOverlay, 0.2f);

                        // A tap closes the popup before its timer and reports false to the popup
                        // callback, whereas the timed close in PopupIe reports true.
                        transform.DOLocalMoveY(ScreenHeight, 0.4f)
                            .OnComplete(() => 
                            {
                                ClosePopupState();
                                if (popupAction != null)
                                    popupAction.Invoke(false);
                                if (gameObject != null)
                                    Destroy(gameObject);
                            });
                        return;
                    }
                }
            }
            
            // With a subscribed callback, every released button fires it and the dialog stays
            // open. With neither callback set, the first press closes the dialog and the loop
            // stops.
            for (int i = 0; buttons != null && i < buttons.Length; i++)
            {
                if (buttons[i] != null && buttons[i].IsUpCheckOnce)
                {
                    if (callback != null)
                    {
                        callback.Invoke(buttons[i].Id);
                    }
                    else if (listCallback != null)
                    {
                        listCallback.Invoke(buttons[i].Id, SelectedItemNum);
                    }
                    else
                    {
                        Destroy();
                        break;
                    }
                }
            }
        }

        
        /// <summary>
        /// A polling alternative to subscribing: it returns the Id of the first released button and
        /// closes the dialog, or returns -1 when nothing was pressed or no buttons exist.
        /// </summary>
        public static int ButtonsUpdate()
        {
			return Modal_Update();
        }

		private static int Modal_Update()
		{
			for (int i = 0; buttons != null && i < buttons.Length; i++)
			{
				if (buttons [i].IsUpCheckOnce)
				{
					int Button_ID = buttons [i].Id;
					Destroy();
					return Button_ID;
				}
			}
			return -1;
		}
		
		/// <summary>
		/// oDialog and showFromTop are assigned before InitInstance runs because InitInstance and
		/// UpdateContent read both through the static fields.
		/// </summary>
		static void InitDialog(string type, string title, string explanation, string[] options, bool fromTop = false, bool verticalAlignment = false)
		{
			shown = true;
			isHidding = false;
            oDialog = Instantiate((GameObject)Resources.Load("Prefabs/Common/DialogM")) as GameObject;
            showFromTop = fromTop;
            oDialog.GetComponent<DialogM>().InitInstance(type, title, explanation, options, verticalAlignment);
			oDialog.name = "DialogM";
			// Gives the prefab's sliced sprite a fixed border, a white tint and the "panelBorder"
			// sprite after content layout.
			oDialog.GetComponent<tk2dSlicedSprite>().SetBorder(0.5f, 0.5f, 0.5f, 0.5f);
			oDialog.GetComponent<tk2dSlicedSprite>().color = Color.white;
            oDialog.GetComponent<tk2dSlicedSprite>().SetSprite("panelBorder");
		}

		/// <summary>
		/// Sizes the panel, lays out its content with an immediate resize, picks the start point
		/// from the direction and slides the panel to its resting place while the overlay fades in
		/// behind it.
		/// </summary>
		void InitInstance(string type, string title, string description, string[] buttonTitles, bool verticalAlignment = false)
		{
            iconType = type;
            _verticalAlignment = verticalAlignment;
			
			tk2dSlicedSprite ss = gameObject.GetComponent<tk2dSlicedSprite>();
            // Example: on a 1000x1600 screen this gives 800x1040, or 800x1440 with vertical
            // scrolling.
            Vector2 dlgSize = new Vector2(0.8f * ScreenWidth, (isVerticalScroll ? 0.9f : 0.65f) * ScreenHeight);
			ss.dimensions = dlgSize;

            Vector2 size = dlgSize;
            oDialog.transform.localPosition = new Vector3(0, size.y * 0.5f, 500f);

            // Passing false applies the computed size directly, because the entry position below
            // depends on the final height.
            size = UpdateContent(title, description, buttonTitles, false);

            if (isVerticalScroll)
                showFromTop = false;

            if (showFromTop)
            {
                // Example: with ScreenHeight 1600 and a 600-high dialog, it starts at y = 3000,
                // well above the screen.
                initPos = new Vector3(0, 1.5f * ScreenHeight + size.y, dialogPosZ);
            }
            else
            {
                // Side entry starts two screen widths to the left, at the same height as the
                // resting position.
                initPos = new Vector3(-ScreenWidth * 2, size.y / 2f, dialogPosZ);
            }

            oDialog.transform.localPosition = initPos;
            var endPos = new Vector3(0, size.y / 2f, initPos.z);

            // The resting y is half the content height, the same place UpdateContent moves the
            // dialog to after later updates.
            oDialog.transform.DOLocalMove(endPos, 0.5f * (acceleratedAnim ? 0.5f : 1f))
                .SetEase(Ease.OutSine);

            // The overlay sits one unit behind the dialog in z; its fade times are halved together
            // with the slide.
            dialogOverlay = TaskUtils.OverlayFadeIn(transform.parent, transform.localPosition.z + 1, 0.52f * (acceleratedAnim ? 0.5f : 1f), 0.3f * (acceleratedAnim ? 0.5f : 1f));
        }

        /// <summary>
        /// CleanDialog removes the previous object list and its masks before the new list is stored
        /// and arranged.
        /// </summary>
        public static Vector2 UpdateContent(List<GameObject> customObjList, string title, string description, string[] buttonTitles, bool updateDialogPosition = true)
        {
            CleanDialog();
            customObjs = customObjList;
            return UpdateContent(title, description, buttonTitles, updateDialogPosition);
        }

        /// <summary>
        /// Same as the list overload, with one object.
        /// </summary>
        public static Vector2 UpdateContent(GameObject customObj, string title, string description, string[] buttonTitles, bool updateDialogPosition = true)
        {
            CleanDialog();
            customObjs = new List<GameObject>();
            customObjs.Add(customObj);
            return UpdateContent(title, description, buttonTitles, updateDialogPosition);
        }

        /// <summary>
        /// Clears any previous icon sprite type or custom objects' list container before storing
        /// the texture.
        /// </summary>
        public static Vector2 UpdateContent(Texture2D iconTexture, string title, string description, string[] buttonTitles, bool updateDialogPosition = true)
        {
            CleanDialog();
            customIcon = iconTexture;
            return UpdateContent(title, description, buttonTitles, updateDialogPosition);
        }

        /// <summary>
        /// Lays out the content from the top downward using iconDynBottomY as a running cursor that
        /// starts at 0 and only goes negative. Each section is placed at the cursor, and then the
        /// cursor moves down by that section's height plus padding. The panel height becomes
        /// -cursor. Returns Vector2.zero when no dialog exists.
        /// </summary>
        public static Vector2 UpdateContent(string title, string description, string[] buttonTitles, bool updateDialogPosition = true)
		{
            if (oDialog == null)
                return Vector2.zero;

            var iconDynBottomY = 0.0f;
            var sSize = oDialog.GetComponent<tk2dSlicedSprite>().dimensions;
            var padding = CyvibexController.padding;

            // ICON
            var iconGO = oDialog.transform.Find("Icon").gameObject;
            var iconSprite = iconGO.GetComponent<tk2dSprite>();
            var iconPos = iconGO.transform.localPosition;
            // z -1 keeps content in front of the panel; iconPos is reused below as a scratch
            // vector for title, description and buttons.
            iconPos.z = -1.0f;

            if (iconType != String.Empty && iconSprite != null)
            {
                // The sprite icon's bottom is its local y minus half its rendered height, so the
                // title starts just below it.
                iconGO.SetActive(true);
                iconSprite.SetSprite("icon-" + iconType);
                // This multiplies the scale each time UpdateContent takes this branch.
                iconSprite.scale *= 1.1f;
                float iconHalfH = iconGO.transform.localPosition.y;
                Bounds iconTwBds = iconSprite.GetBounds();
                iconDynBottomY = (iconHalfH - iconTwBds.size.y * 0.5f);
            }
            else if (customIcon != null)
            {
                iconGO.SetActive(true);
                // A fixed 128x128 rounded quad placed 3 paddings below the top. Example with
                // padding 10: center y = -64 - 30 = -94, bottom = -158.
                Vector2 customIconSize = new Vector2(128f, 128f);
                TaskUtils.CreateSpriteQuadRounded(customIcon, customIconSize, iconGO, "", 0.3f);
                iconGO.GetComponent<BoxCollider>().size = customIconSize;
                iconPos.y = - customIconSize.y * 0.5f - 3f * CyvibexController.padding;
                iconGO.transform.localPosition = iconPos;
                iconDynBottomY = iconPos.y - customIconSize.y * 0.5f;
            }
            else if (customObjs != null && customObjs.Count > 0)
            {
                // The prefab icon is hidden, and the arranged objects take its place; their height
                // plus 3 paddings moves the cursor down.
                iconGO.SetActive(false);
                if (isVerticalScroll)
                {
                    var sSlice = oDialog.GetComponent<tk2dSlicedSprite>();
                    // Vertical lists widen the panel to 95% of the screen; sSize is updated so the
                    // text widths below follow.
                    var dlgSize = new Vector2(CyvibexController.ScreenWidth * 0.95f, sSize.y);
                    sSlice.dimensions = dlgSize;
                    sSize  = dlgSize;
                }
                iconDynBottomY = -ArrangeObjs(customObjs) - 3f * CyvibexController.padding;
                // Scrolls to the third object, but the setter ignores this when fewer than three
                // objects exist.
                SelectedItemNum = 2;
            }
            iconDynBottomY -= CyvibexController.padding;

            // Text areas leave two paddings on each side of the panel.
            var descrWidth = sSize.x - 4 * CyvibexController.padding;

            // TITLE
            var titleGO = oDialog.transform.Find("Title");
            // An existing Title child is reused when content is updated in place; a new one is
            // created only the first time.
            if (!String.IsNullOrEmpty(title))
            {
                ISunText titleTxt;
                if (titleGO == null)
                {
                    titleTxt = UTextCreate.CreateUiTextGO(oDialog, "Title");
                    titleTxt.alignment = TextAnchor.UpperCenter;
                    titleTxt.Pivot = new Vector2(0.5f, 1.0f);
                    var titleTr = titleTxt.gameObj.transform;

                    titleTxt.color = ColorUtils.cyvibexColors[CyvibexColors.TextDefault];

                    titleTxt.TextContainerSize = new Vector2(descrWidth, CyvibexController.padding * 5);
                    titleTxt.FontSize(40f);
                }
                else
                {
                    titleTxt = titleGO.GetComponent<ISunText>();
                }
                iconPos = titleTxt.transf.localPosition;
                iconPos.y = iconDynBottomY;
                iconPos.z = -1.0f;
                titleTxt.transf.localPosition = iconPos;

                // Trailing newlines and spaces are trimmed so they don't add to preferredHeight,
                // which moves the cursor next.
                titleTxt.text = title.TrimEnd('\n', ' ');

                iconDynBottomY -= titleTxt.preferredHeight;
                iconDynBottomY -= CyvibexController.padding * 2;
            }
            else if (titleGO != null)
            {
                // Without a title, a Title left from an earlier layout is removed so it doesn't
                // show over the new content.
                Destroy(titleGO.gameObject);
            }

            string longestWord = "";
            // Splits on ordinary and hair spaces to find the longest unbreakable word, which
            // limits the description font size below.
            string[] words = (description ?? string.Empty).Split(new char[]{' ', TextUtils.hairSpaceChar}, StringSplitOptions.RemoveEmptyEntries);
            string maxWord = String.Empty;
            foreach (var word in words)
            {
                if (word.Length > maxWord.Length) {
                    longestWord = word;
                    maxWord = word;
                }
            }


            // DESCRIPTION
            ISunText descrTxt = null;
            var descGO = oDialog.transform.Find("Description");
            if (!String.IsNullOrEmpty(description))
            {
                if (descGO == null)
                {
                    descrTxt = UTextCreate.CreateUiTextGO(oDialog, "Description");
                    descrTxt.Pivot = new Vector2(0.5f, 1.0f);
                    var descrTr = descrTxt.gameObj.transform;
                    descrTxt.color = ColorUtils.cyvibexColors[CyvibexColors.TextDefault];
                }
                else
                {
                    descrTxt = descGO.GetComponent<ISunText>();
                }

                descrTxt.TextContainerSize = new Vector2(descrWidth, CyvibexController.padding * 5);
                // Long texts get a smaller, left-aligned font; short ones stay large and centered.
                descrTxt.FontSize(description.Length > charCountTr ? 25 : 35);
                descrTxt.alignment = description.Length > charCountTr ? TextAnchor.UpperLeft : TextAnchor.UpperCenter;
                
                iconPos = descrTxt.transf.localPosition;
                iconPos.y = iconDynBottomY;
                iconPos.z = -1.0f;
                descrTxt.transf.localPosition = iconPos;

                // Shrinks the font by 5 points per step, for at most 6 steps, until the longest
                // word fits the width. Example: a word 700 wide in a 640-wide box at size 35 goes
                // to 30, is measured again, and stops once it fits.
                for (int i = 0 ; i < 6; i++) 
                {
                    float txtW = descrTxt.GetPreferredValues(longestWord).x;
                    if (txtW <= descrWidth) break;
                    if (txtW > descrWidth)
                    {
                        var size = (int)descrTxt.fontSize;
                        descrTxt.FontSize(size - 5);
                    }
                }

                // Hair spaces were treated as word breaks for measuring only; they are shown as
                // ordinary spaces.
                description = description.Replace(TextUtils.hairSpaceChar, ' ');
                descrTxt.text = description.TrimEnd('\n', ' ');
                
                // Uses the height actually rendered after the font change, plus 1.5 paddings of
                // gap.
                iconDynBottomY -= descrTxt.renderedHeight + (1.5f*CyvibexController.padding);
            }
            else
            {
                // With no description, this gives back one of the paddings subtracted after the
                // icon section.
                iconDynBottomY += CyvibexController.padding;
            }

            // BUTTONS
            if (buttons != null)
            {
                for (var i = 0; i < buttons.Length; i++)
                {
                    Destroy(buttons[i].gameObject);
                }
            }
            
            var buttonSize = new Vector2(230f, 60f);
            var containerSizeX = 0f;
            var containerSizeY = 0f;


            Transform buttonsContainerTr = null;

            if (buttonTitles != null)
            {
                buttons = buttonTitles != null ? new ButtonS_UI[buttonTitles.Length] : null;
                // The cursor moves down by half a button so the container's y lines up with the
                // centers of the first row.
                iconDynBottomY -= (buttonSize.y * 0.5f);

                int maxCharsTextInButtons = 0;
                // Find max title lenght to calculate text size
                for (int i = 0; buttonTitles != null && i < buttonTitles.Length; i++)
                {
                    string title_ = buttonTitles[i];
                    if (!string.IsNullOrEmpty(title_) && title_.Length > maxCharsTextInButtons)
                        maxCharsTextInButtons = title_.Length;
                }

                // Up to two titles of at most 12 characters go side by side, for example
                // ["Yes","No"]. A title like "Try again later" (15 characters), or three buttons,
                // makes a stacked column.
                bool oneStrButtons = buttonTitles.Length <= 2 && maxCharsTextInButtons <= 12 && !_verticalAlignment;
                
                // Buttons container
                buttonsContainerTr = oDialog.transform.Find("Buttons Container");
                if (buttonsContainerTr == null)
                {
                    var buttonsContainerGO = new GameObject("Buttons Container");
                    buttonsContainerTr = buttonsContainerGO.transform;
                    buttonsContainerTr.SetParent(oDialog.transform);
                }
                buttonsContainerTr.localScale = Vector3.one;
                // The container is placed further forward in z when custom objects are shown,
                // rather than the usual -1.
                buttonsContainerTr.localPosition = new Vector3(0, iconDynBottomY, (customObjs != null && customObjs.Count > 0) ? -15f : -1.0f);

                ISunText[] texts = new ISunText[buttonTitles.Length];
                var maxFontSize = 100;
                for (int i = 0; i < buttonTitles.Length; i++)
                {
                    // Empty titles are replaced in the caller's array with "Button " + index.
                    if (buttonTitles[i] == string.Empty)
                        buttonTitles[i] = "Button " + i;
                    // The start position is replaced below by the layout branches once the button
                    // is moved into the container.
                    buttons[i] = ButtonS_UI.CreateButtonS(oDialog.transform, new Vector3(0, -sSize.y / 2f + buttonSize.y, -1f), CyvibexController.ButtonTypes.NoIcon, buttonSize, CyvibexController.ButtonColors.Blue, buttonTitles[i], 0, 45);

                    buttons[i].name = "Button_" + i;
                    buttons[i].transform.SetParent(buttonsContainerTr);

                    // The Id is the index in buttonTitles, and both callbacks and ButtonsUpdate
                    // report it.
                    buttons[i].Id = i;

                    texts[i] = buttons[i].GetComponentInChildren<ISunText>();
                    if (texts[i].fontSize < maxFontSize)
                        maxFontSize = (int)texts[i].fontSize;

                    // Side by side, button 0 is centered at w/2 and button 1 at w + padding + w/2.
                    // Example with w = 230 and padding 10: centers at 115 and 355, containerSizeX
                    // = 2*235 = 470, and moving the container by -235 gives -120 and +120.
                    if (oneStrButtons && buttonTitles.Length > 1)
                    {
                        if (i == 0)
                        {
                            iconPos = buttons[i].transform.localPosition;
                            iconPos.x = buttonSize.x / 2f;
                            iconPos.y = iconPos.z = 0.0f;
                            buttons[i].transform.localPosition = iconPos;
                        }
                        else if (i == 1)
                        {
                            iconPos = buttons[i].transform.localPosition;
                            iconPos.x = buttonSize.x * i + padding + buttonSize.x / 2f;
                            iconPos.y = iconPos.z = 0.0f;
                            buttons[i].transform.localPosition = iconPos;
                        }
                        containerSizeX += buttonSize.x + padding / 2f;
                    }
                    else
                    {
                        // A stacked button with a long title stretches to the panel width minus
                        // two paddings and is 80 high; its text area is 90% of the slice, and its
                        // collider matches the slice.
                        var buttonSlice = buttons[i].GetComponent<tk2dSlicedSprite>();
                        if (maxCharsTextInButtons > 12) 
                        {
                            buttonSlice.dimensions = new Vector2(sSize.x - padding * 2, 80);
                        }
                        buttons[i].GetComponentInChildren<ISunText>().TextContainerSize = buttonSlice.dimensions * buttonSlice.scale * 0.9f;
                        buttons[i].GetComponent<BoxCollider>().size = buttonSlice.dimensions * buttonSlice.scale;

                        texts[i].FontSize(30f, 10f);

                        iconPos = buttons[i].transform.localPosition;
                        iconPos.x = iconPos.z = 0.0f;
                        iconPos.y = iconDynBottomY * i;
                        // Each stacked button sits one button height plus padding below the
                        // previous one; that step uses the 60-unit height even when the slice was
                        // set to 80.
                        buttons[i].transform.localPosition = new Vector3(0, -containerSizeY, 0);
                        containerSizeY = containerSizeY + buttonSize.y + padding;
                    }

                    if (texts[i].fontSize < maxFontSize)
                        maxFontSize = (int)texts[i].fontSize;
                }

                // All button labels are set to the smallest size found, so they match.
                foreach (var txt_ in texts)
                    txt_.FontSize(maxFontSize);

                // A side-by-side row wider than the panel minus 5 paddings is scaled down evenly.
                // Example: 900 wide in a 750 limit gives scale 0.833 and width 750.
                var maxSizeBorder = sSize.x - 5 * padding;
                if (containerSizeX > maxSizeBorder)
                {
                    var scale = maxSizeBorder / containerSizeX;
                    buttonsContainerTr.localScale = new Vector3(scale, scale, 1.0f);
                    containerSizeX *= scale;
                }

                // A row adds the other half of a button plus 2 paddings to the height; a column
                // adds its full stacked height.
                if (containerSizeY == 0f)
                {
                    iconDynBottomY -= buttonSize.y * 0.5f;
                    iconDynBottomY -= CyvibexController.padding * 2;
                }
                else
                    iconDynBottomY -= containerSizeY;

                iconPos = buttonsContainerTr.localPosition;
                // The container is shifted left by half the row width so the row is centered; a
                // stacked column has width 0 and stays at x = 0.
                buttonsContainerTr.localPosition = new Vector3(-containerSizeX * 0.5f, iconPos.y, iconPos.z);
            }
            else if (descrTxt != null)
            {
                // With no buttons, the cursor drops further by the description's scaled height,
                // less 1.2 paddings.
                iconDynBottomY -= (descrTxt.preferredHeight * descrTxt.transf.localScale.y - CyvibexController.padding*1.2f);
            }
            // Only the height changes; the width stays as set above.
            sSize.y = -iconDynBottomY;
            if (updateDialogPosition)
            {
                // Both the size and the position are tweened over 0.2s so that an in-place update
                // resizes smoothly; the resting y is half the new height.
                DOTween.To(() => oDialog.GetComponent<tk2dSlicedSprite>().dimensions, (x) => oDialog.GetComponent<tk2dSlicedSprite>().dimensions = x, sSize, 0.2f);
                var endPos = new Vector3(0, sSize.y / 2f, dialogPosZ);
                oDialog.transform.DOLocalMove(endPos, 0.2f);
            }
            else
            {
                oDialog.GetComponent<tk2dSlicedSprite>().dimensions = sSize;
            }
			return sSize;
        }

        /// <summary>
        /// Resets the icon sources and, if a custom list was shown, removes the ObjsList container
        /// and its two masks that ArrangeObjs created. It needs oDialog in that case.
        /// </summary>
        static void CleanDialog()
        {
            iconType = string.Empty;
            customIcon = null;
            if (customObjs != null)
            {
                var customObjsTrf = oDialog.transform.Find("ObjsList");
                if (customObjsTrf != null)
                    Destroy(customObjsTrf.gameObject);

                var leftMaskTrf = oDialog.transform.Find("leftMask");
                if (leftMaskTrf != null)
                    Destroy(leftMaskTrf.gameObject);

                var rightMaskTrf = oDialog.transform.Find("rightMask");
                if (rightMaskTrf != null)
                    Destroy(rightMaskTrf.gameObject);
            }
        }

        /// <summary>
        /// Moves the objects under a new ObjsList child of the dialog. It lays them out as a
        /// horizontal row one step apart, or as a vertical column, sets up scrolling for two or
        /// more, and returns the height the list takes.
        /// </summary>
        static float ArrangeObjs(List<GameObject> ol, int selNum = 0)
        {
            var dlgSize = oDialog.GetComponent<tk2dSlicedSprite>().dimensions;
            // Example: a 400-wide dialog gives 176; an 800-wide one gives 352, clamped to 190.
            customObjsStep = Mathf.Clamp(0.44f * dlgSize.x, 165, 190);

            var customObjsTr = new GameObject("ObjsList").transform;
            selNum = Mathf.Clamp(selNum, 0, ol.Count - 1);
            float maxHeight = 1.0f; // minimum
            for (int i = 0; i < ol.Count; i++) 
            {
                ol[i].transform.SetParent(customObjsTr);
                if (!isVerticalScroll)
                {
                    ol[i].transform.localScale = Vector3.one;
                }

                // An object's size is taken from the largest of its child box colliders,
                // multiplied by the object's scale.
                var maxBounds = new Vector2(0,0);
                var iconSpriteCo = ol[i].GetComponentsInChildren<BoxCollider>();
                foreach (var collider_ in iconSpriteCo) 
                {
                    var objHeight = collider_.size.y * ol[i].transform.localScale.y;
                    var objWidth = collider_.size.x * ol[i].transform.localScale.x;
                    if (objHeight > maxBounds.y)
                        maxBounds.y = objHeight;
                    if (objWidth > maxBounds.x)
                        maxBounds.x = objWidth;
                }

                if (isVerticalScroll)
                {
                    // In a column, object i is centered at -(i+1)*1.1 times its height; the
                    // visible height is fixed at 70% of the screen.
                    ol[i].transform.localPosition = new Vector3(0, -(i + 1) * maxBounds.y * 1.10f, -1.0f);
                    maxHeight = ScreenHeight * 0.7f;
                }
                else
                {
                    // Shrinks the smaller side to at most 152. Example: a 300x200 object uses its
                    // height, 200, so its scale is 0.76; a 100x400 object uses its width, 100, and
                    // keeps scale 1.
                    var freeSpaceScaleY = maxBounds.y > maxBounds.x ? 
                            (maxBounds.x > 152 ? 152f/maxBounds.x : 1) : 
                            (maxBounds.y > 152 ? 152f/maxBounds.y : 1);

                    ol[i].transform.localScale *= freeSpaceScaleY;
                    // maxHeight ends as the tallest scaled object, with 1 as the floor when no
                    // collider is found.
                    maxHeight = (maxBounds.y * freeSpaceScaleY) > maxHeight ? (maxBounds.y * freeSpaceScaleY) : maxHeight;
                    ol[i].transform.localPosition = new Vector3(i * customObjsStep, 0, 0);
                }
            }

            customObjsTr.SetParent(oDialog.transform);
            // The row's center line sits half the tallest object plus 2.3 paddings below the panel
            // top.
            customObjsTr.localPosition = new Vector3(0, isVerticalScroll ? 0 : -maxHeight/2f - 2.3f*CyvibexController.padding, -CyvibexController.padding * 0.7f);

            // Scrolling and edge masks are set up only for two or more objects; a single object is
            // shown without a scroller.
            if (ol.Count > 1)
            {
                var customObjsHelper = customObjsTr.gameObject.AddComponent<ScrollingHelper>();
                if (isVerticalScroll)
                {
                    iconsScroller = customObjsHelper.SetScrollController(DirectionMode.Vertical, new Vector2(dlgSize.x, maxHeight), true, true, padding);
                }
                else
                { 
                    iconsScroller = customObjsHelper.SetScrollController(DirectionMode.Horizontal, new Vector2(dlgSize.x, 200), false, true, dlgSize.x/2, customObjsStep);

                    // The masks are three screen widths wide and sit just outside the left and
                    // right edges of the panel, inset by 1.2 paddings, hiding items scrolled past
                    // those edges.
                    var maskSize = new Vector2(3 * ScreenWidth, 200);
				    Vector3 posTmp = customObjsTr.localPosition;
                    posTmp.x = -dlgSize.x / 2f + padding*1.2f - maskSize.x / 2;
                    posTmp.z = 0;
				    TaskUtils.CreateTK2DMask("leftMask", oDialog.transform, maskSize, posTmp, 15f, tk2dSprite.Anchor.MiddleCenter);
				    posTmp.x = -posTmp.x;
				    TaskUtils.CreateTK2DMask("rightMask", oDialog.transform, maskSize, posTmp, 15f, tk2dSprite.Anchor.MiddleCenter);
                }
            }
            else
            {
                iconsScroller = null;
            }
            return maxHeight;
        }

        /// <summary>
        /// One checkbox row: id names the checkbox object and is passed to the toggle callback,
        /// text is its label, and state true checks it on creation.
        /// </summary>
        public struct CbDialogItem
        {
            public string id;
            public string text;
            public bool state;
        }

        /// <summary>
        /// Shows a short message panel that starts just above the screen, slides down, and closes
        /// itself after duration seconds. The callback receives true for the timed close and false
        /// when tapped; nothing happens if a dialog is already shown.
        /// </summary>
        public static void CreatePopup(Transform parentTrf, Vector2 size, string msg, float duration, Action<bool> callback = null)
        {
            if (!isShown())
            {
                DestroyIfHidding();

                oDialog = SunSprite.CreateSpriteFromCollection("Popup", parentTrf, size, "ButtonIconCollection", "panelCircle").gameObject;
                oDialog.transform.localPosition = new Vector3(0, ScreenHeight / 2f + size.y / 2f, dialogPosZ);
                _type = Type.Popup;

                shown = true;
                isHidding = false;
                oDialog.AddComponent<DialogM>().PopupWindow(size, msg, duration, callback);
                OnShow();
            }
        }

        /// <summary>
        /// The caption fills 75% of the panel and is centered on it, in front of the panel in z.
        /// </summary>
        private void PopupWindow(Vector2 size, string msg, float duration, Action<bool> callback)
        {
            var cap = UTextCreate.CreateUiTextGO(transform.gameObject, "Caption", false);
            cap.TextContainerSize = new Vector2(0.75f * size.x, 0.75f * size.y);
            cap.EnableCanvas = true;
            cap.canvasOverrideSorting = true;
            cap.FontSize(45.0f, 10.0f);
            cap.color = ColorUtils.cyvibexColors[CyvibexColors.TextDefault];
            cap.transf.localPosition = new Vector3(0f, 0f, -1.0f);
            cap.alignment = TextAnchor.MiddleCenter;

            cap.text = msg;

            popupAction = callback;

            // The close timer starts only after the slide-in ends. The this == null check guards
            // against the object having been destroyed by Unity during the tween.
            transform.DOLocalMoveY(0.14f * ScreenHeight, 0.25f)
                .SetEase(Ease.OutSine)
                .OnComplete(() => 
                {
                    if (this == null)
                        return;
                    if (PopupCoroutine != null)
                        StopCoroutine(PopupCoroutine);
                    StartCoroutine(PopupIe(duration));
                });

            popupOverlay = TaskUtils.OverlayFadeIn(transform.parent, transform.localPosition.z + 1, 0.4f, 0.5f);
        }
        Coroutine PopupCoroutine;
        static SunSprite popupOverlay;
        Action<bool> popupAction;

        /// <summary>
        /// Resets the shared state only when this popup is still the current dialog, so a popup
        /// that finishes late does not clear a newer dialog.
        /// </summary>
        private void ClosePopupState()
        {
            if (oDialog != gameObject)
                return;
            if (_LessonScene != null)
                _LessonScene.SetPauseTaskAndNavi(false);
            shown = false;
            oDialog = null;
            buttons = null;
            _type = Type.Default;
        }

        /// <summary>
        /// Waits for the given delay, then fades the overlay and slides the popup up off screen. It
        /// stops if the overlay is gone or the object was destroyed.
        /// </summary>
        IEnumerator PopupIe(float delay)
        {
            yield return new WaitForSeconds(delay);

            if (popupOverlay == null || this == null)
                yield break;

            TaskUtils.OverlayFadeOut(popupOverlay, 0.2f);

            var move = transform.DOLocalMoveY(ScreenHeight, 0.4f)
                .OnComplete(() => 
                {
                    if (this != null && gameObject != null)
                    {
                        ClosePopupState();
                        if (popupAction != null)
                            popupAction.Invoke(true);
                        if (gameObject != null)
                            Destroy(gameObject);
                    }
                });
        }

        /// <summary>
        /// Builds a checkbox list dialog when nothing is shown. The starting height is 0.4 of the
        /// screen plus 4 paddings for each item beyond two, and CheckboxWindow then replaces it
        /// with its own layout height.
        /// </summary>
        public static void CreateCheckBoxDialog(Transform parentTrf, 
            CbDialogItem[] cbItems, 
            Action<bool, string> onCheckbox, 
            Action<string> onOkBtn = null, 
            Action<string> onFlagBtn = null, 
            Action<string> onCloseBtn = null
        )
        {
            if (!isShown())
            {
                DestroyIfHidding();
                shown = true;
                isHidding = false;

                var dialogSz = new Vector2(0.8f * ScreenWidth,  0.4f * ScreenHeight + (cbItems.Length > 2 ? padding * 4f * (cbItems.Length - 2) : 0));
                // The start point is set in world space, a screen height up, and CheckboxWindow
                // then slides the panel to local y 0.
                initPos = new Vector3(0, ScreenHeight, dialogPosZ);
                oDialog = SunSprite.CreateSpriteFromCollection("CheckboxDialog", parentTrf, dialogSz, "ButtonIconCollection", "panelCircle").gameObject;
                oDialog.transform.position = initPos;
                _type = Type.Checkbox;
                oDialog.AddComponent<DialogM>().CheckboxWindow(cbItems, onCheckbox, onOkBtn, onFlagBtn, onCloseBtn);
                OnShow();
            }
        }

        /// <summary>
        /// Lays out the checkboxes from the top with a cursor, then an OK button under them, then
        /// optional close and flag icons in the top-right corner.
        /// </summary>
        private void CheckboxWindow(CbDialogItem[] cbItems, 
            Action<bool, string> onCheckbox, 
            Action<string> onOkBtn, 
            Action<string> onFlagBtn, 
            Action<string> onCloseBtn
        )
        {
            int cbCount = cbItems.Length;

            // Example with padding 10 and 3 items: 40 + 3*(40 + 10) + 50 + 40 = 280 high.
            oDialog.GetComponent<SunSprite>().Size = new Vector2(0.8f * ScreenWidth,  4*padding + cbCount * (CyvibexController.padding * 4f + padding) + 50f + 4f*padding);
            var dialogRect = oDialog.GetComponent<SunSprite>().Size;

            var cbSize = new Vector2(0.75f * dialogRect.x, CyvibexController.padding * 4);
            var btnSize = new Vector2(cbSize.x, 50f);

            // The cursor starts 4 paddings plus half a checkbox below the top edge, dialogRect.y /
            // 2; each row then moves it down by one checkbox height plus padding.
            var containerSizeY = 4f * padding + cbSize.y/2f;

            for (int i = 0; i < cbCount; i++)
            {
                var cb = CheckBoxWithLabel.CreateObj(cbItems[i].id + "Checkbox", transform, cbSize, cbItems[i].text);
                cb.Transf.localPosition = new Vector3(0, dialogRect.y / 2f - (containerSizeY), -1f);
                cb.SubscribeToToggleCheck(onCheckbox, cbItems[i].id);

                if (cbItems[i].state)
                    cb.Check();

                containerSizeY = containerSizeY + cbSize.y + padding;
            }

            containerSizeY += btnSize.y/2f;

            // The OK button is also stored in the static buttons array, so the polling in Update
            // applies to it as well as its own click subscription.
            buttons = new ButtonS_UI[1];
            buttons[0] = ButtonS_UI.CreateButtonS(transform, new Vector3(0, dialogRect.y / 2f - (containerSizeY), -1f), CyvibexController.ButtonTypes.NoIcon, btnSize, CyvibexController.ButtonColors.Blue, "OK", 0, 45);
            buttons[0].SubscribeOnButtonClick(onOkBtn);

            transform.DOLocalMoveY(0f, 0.4f);
            dialogOverlay = TaskUtils.OverlayFadeIn(transform.parent, transform.localPosition.z + 1.0f, 0.4f, 0.5f);

            // Corner buttons are placed from right to left: close takes the rightmost slot, and
            // flag moves left by one button width plus padding when close exists.
            var additionalX = 0f;
            Vector2 buttonSz = new Vector2(45, 45);
            if (onCloseBtn != null)
            {
                var closeBtn = ButtonS_UI.CreateButtonS(transform, new Vector3(dialogRect.x / 2f - 2 * CyvibexController.padding - additionalX, dialogRect.y / 2f - CyvibexController.padding / 2f, -1), CyvibexController.ButtonTypes.Close, buttonSz, CyvibexController.ButtonColors.Blue, "", 10, 45);
                // The close icon is rotated by -90 degrees about z.
                closeBtn.IconSprite.transform.localEulerAngles = new Vector3(0, 0, -90);
                closeBtn.BorderColor = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.ShadeWhite];
                closeBtn.SubscribeOnButtonClick(s => 
                {
                    onCloseBtn(s);
                });
                additionalX += buttonSz.x + padding;
            }
            if (onFlagBtn != null)
            {
                var flagBtn = ButtonS_UI.CreateButtonS(transform, new Vector3(dialogRect.x / 2f - 2 * CyvibexController.padding - additionalX, dialogRect.y / 2f - CyvibexController.padding / 2f, -1), CyvibexController.ButtonTypes.FlagSolid, buttonSz, CyvibexController.ButtonColors.Red, "", 10, 45);
                flagBtn.BorderColor = ColorUtils.cyvibexColors[CyvibexController.CyvibexColors.ShadeWhite];
                flagBtn.SubscribeOnButtonClick(s => 
                {
                    onFlagBtn(s);
                });
                additionalX += buttonSz.x + padding;
            }
        }

        /// <summary>
        /// Builds a rating dialog when nothing is shown and returns whether it did. A customZpos of
        /// 0 means the default dialogPosZ, so 0 itself cannot be chosen.
        /// </summary>
        public static bool CreateRating(Transform parentTrf, Rating[] ratings, string[] ratingTitles, string title = "", bool hideFeedbackBtn = false, float customZpos = 0.0f)
        {
            if (!isShown())
            {
                DestroyIfHidding();
                if (customZpos == 0.0f)
                {
                    customZpos = dialogPosZ;
                }
                initPos = new Vector3(0, 1.5f * ScreenHeight, customZpos);
                oDialog = SunSprite.CreateSpriteFromCollection("Ratings", parentTrf, new Vector2(0.8f * ScreenWidth, 0.65f * ScreenHeight), "ButtonIconCollection", "panelBorder", false, true, 0.5f, 1f, TaskUtils.Anchor.UpperCenter, false).gameObject;
                oDialog.transform.localPosition = initPos;
                _type = Type.Rating;
                oDialog.AddComponent<DialogM>().RatingDlg(ratings, ratingTitles, title, hideFeedbackBtn);
                OnShow();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stacks the optional title, per-rating labels and the supplied rating objects from the
        /// top downward with a cursor. It places three round buttons in a row below them, resizes
        /// the panel to fit and slides it in.
        /// </summary>
        private void RatingDlg(Rating[] ratings, string[] ratingTitles, string title, bool hideFeedbackBtn)
        {
            shown = true;
            isHidding = false;
            
            var oDlg = gameObject.GetComponent<SunSprite>();
            var dlgSize = oDlg.Size;

            // TITLE
            ISunText tmpTxt;
            var dlgDescrWidth = dlgSize.x - 4 * padding;
            var containerSizeY = 0f;

            if (!string.IsNullOrEmpty(title))
            {
                tmpTxt = UTextCreate.CreateUiTextGO(oDialog, "Title");
                tmpTxt.Pivot = new Vector2(0.5f, 1f);
                tmpTxt.color = ColorUtils.cyvibexColors[CyvibexColors.TextDefault];

                tmpTxt.TextContainerSize = new Vector2(dlgDescrWidth, CyvibexController.padding * 5);
                tmpTxt.alignment = TextAnchor.UpperCenter;
                tmpTxt.FontSize(40);

                tmpTxt.text = title;
                containerSizeY -= padding * 3;
                tmpTxt.transf.localPosition = new Vector3(0, containerSizeY, -1.0f);
                containerSizeY -= tmpTxt.preferredHeight + padding;
            }
            containerSizeY -= padding * 1.5f;

            // ratings is indexed by the title index, so it needs at least as many entries as
            // ratingTitles; with more than one title, ratings[0] also sets the label width.
            for(int i=0;i<ratingTitles.Length;i++){
                if(ratingTitles.Length > 1)
                {
                        tmpTxt = UTextCreate.CreateUiTextGO(oDialog, "RatingTitle_" + i);
                        tmpTxt.Pivot = new Vector2(0.5f, 1f);
                        tmpTxt.color = ColorUtils.cyvibexColors[CyvibexColors.TextDefault];

                        // An empty label gets a 1-unit-high box, so it takes almost no vertical
                        // space.
                        tmpTxt.TextContainerSize = new Vector2(ratings[0].Size.x, (ratingTitles[i].Length > 0) ? (CyvibexController.padding * 3) : 1);
                        tmpTxt.alignment = TextAnchor.MiddleLeft;
                        tmpTxt.FontSize(25, 20);

                        tmpTxt.text = ratingTitles[i];
                        tmpTxt.transf.localPosition = new Vector3(0, containerSizeY, -1.0f);
                        containerSizeY -= tmpTxt.TextContainerSize.y;
                }
                // A null rating entry is skipped, but its label, if any, is still drawn.
                if(ratings[i] != null)
				{
					ratings[i].transform.SetParent(transform);
                    // The cursor moves down half the rating height to its center, then by the full
                    // height plus padding. Example: height 100, padding 10, cursor -50 gives
                    // center -50 and next cursor -160.
                    containerSizeY -= ratings[i].Size.y/2f;
				    ratings[i].transform.localPosition = new Vector3(0, containerSizeY, -1.0f);
                    containerSizeY -= ratings[i].Size.y + padding;
				}
            }

            var btnSize = new Vector2(60f, 60f);

            // BUTTONS
            containerSizeY -= btnSize.y/2f + (padding/2f);
            // Left close, middle feedback (Id 1), right check mark (Id 2); the close button is not
            // given an Id here.
            buttons = new ButtonS_UI[3];

            // Example with padding 10: 60 + 10 + 18 = 88 from center; when feedback is hidden, 70,
            // bringing the outer buttons closer together.
            float btnPosX = btnSize.x + 1.0f * padding + (hideFeedbackBtn ? 0f : 1.8f * padding);

            buttons[0] = ButtonS_UI.CreateButtonS(transform, new Vector3(-btnPosX, containerSizeY, -1.0f), CyvibexController.ButtonTypes.Close, btnSize, CyvibexController.ButtonColors.Red, "", 0, 45);

            buttons[1] = ButtonS_UI.CreateButtonS(transform, new Vector3(0, containerSizeY, -1.0f), CyvibexController.ButtonTypes.Feedback, btnSize, CyvibexController.ButtonColors.Yellow, "", 0, 45);
            buttons[1].Id = 1;
            if (hideFeedbackBtn)
            {
                buttons[1].Enabled = false;
                // The hidden feedback button is disabled and shrunk rather than removed, so
                // buttons keeps three entries and fixed positions.
                buttons[1].transform.localScale = nearZeroVector;
            }

            buttons[2] = ButtonS_UI.CreateButtonS(transform, new Vector3(btnPosX, containerSizeY, -1f), CyvibexController.ButtonTypes.CheckMark, btnSize, CyvibexController.ButtonColors.Blue, "", 0, 45);
            buttons[2].Id = 2;

            containerSizeY -= (btnSize.y/2) + padding;

            // The panel height is the cursor depth plus two paddings of margin.
            oDlg.Size = new Vector2(dlgSize.x, -containerSizeY + 2 * padding);
            dlgSize = oDlg.Size;

            // The panel slides from 1.5 screen heights to half its new height.
            oDialog.transform.DOLocalMoveY(dlgSize.y / 2f, 0.3f)
                .SetEase(Ease.OutSine);

            dialogOverlay = TaskUtils.OverlayFadeIn(transform.parent, transform.localPosition.z + 1, 0.4f, 0.5f);
        }

        /// <summary>
        /// Moves the dialog to the given world z and keeps the overlay one unit behind it.
        /// </summary>
        public static void SetDialogZPos(float customZPos)
        {
            if (oDialog != null)
            {
                var oDlgPos = oDialog.transform.position;
                oDlgPos.z = customZPos;
                oDialog.transform.position = oDlgPos;

                if (dialogOverlay != null)
                {
                    oDlgPos = dialogOverlay.transform.position;
                    oDlgPos.z = customZPos + 1;
                    dialogOverlay.transform.position = oDlgPos;
                }
            }
        }

        /// <summary>
        /// Restores the default depth for the dialog, with the overlay again one unit behind.
        /// </summary>
        public static void ResetDialogZPos()
        {
            if (oDialog != null)
            {
                var oDlgPos = oDialog.transform.position;
                oDlgPos.z = dialogPosZ;
                oDialog.transform.position = oDlgPos;

                if (dialogOverlay != null)
                {
                    oDlgPos = dialogOverlay.transform.position;
                    oDlgPos.z = dialogPosZ + 1;
                    dialogOverlay.transform.position = oDlgPos;
                }
            }
        }

    }
}
