/*
 * Builds the level selector on the home screen: a header and a row of numbered labels, one per
 * difficulty level, on a panel. Tapping a label opens an info bubble over a dimming overlay. The
 * bubble has previous and next arrows to browse levels, a close button, and a confirm button that
 * writes Settings.LevelOfDifficulty and asks HomeScene to refresh its icons. Init must run before
 * Width, HilightLevel, Refresh or the bubble, because it creates the panel, the labels and the
 * shared DOTween sequence they use. Bubble tweens join that one sequence. The allowDestroy flag
 * turns true only when the bubble's grow animation finishes, and DestroyBubble waits for it. Intro
 * mode reuses the bubble with the arrows hidden and an "OK" button.
 */
using System;
using DG.Tweening;
using Cyvibex.Common;
using Cyvibex.Handlers;
using Cyvibex.IO;
using Cyvibex.L10n;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using UnityEngine;

namespace Cyvibex.Scenes
{
    /// <summary>
    /// This script is used exclusively in "Home" scene. It is attachable in any parent transform.
    /// The idea is that the user can not choose the level by changing the "settings-level" but by browsing the icon and 
    /// searching for colorful button with their level.
    /// </summary>

    public class DifficultySelector : CyvibexController
    {
        /// <summary>
        /// One button per level; each index equals both the level number and the button's Id.
        /// </summary>
        ButtonS[] levelButtons;
        tk2dSlicedSprite buttonsPanel;
        tk2dSlicedSprite buttonsPanelBorder;
        GameObject infoBubble;
        SunSprite overlaySprite;
        GameObject infoBubbleTail;
        ISunText infoBubbleTxt;
        ISunText progressStatsTxt;
        ButtonS_UI infoBubbleConfirmBtn;
        ButtonS prevBtn;
        ButtonS nextBtn;

        /// <summary>
        /// The width is kept between 50 and 45 units per level, and the height is taken from Init
        /// unchanged.
        /// </summary>
        private float _selectorWidth, _selectorHeight;
        private int _selectedLevel;
        /// <summary>
        /// The offset is added to each label's y position and subtracted from its collider centre.
        /// </summary>
        private float yShift = 3f; // To fix the bug that the collider is slighly moved from the center
        /// <summary>
        /// This value is captured when the component is created; Refresh compares it with the
        /// feature setting and rebuilds the row when they differ.
        /// </summary>
        private int levelCount = Features.difficultyLevelsWithUniversal;
        /// <summary>
        /// Resizes the width of Difficulty Selector.
        /// </summary>
        /// <value>The width.</value>
        public float Width
        {
            set
            {
                // With 5 levels the upper limit is 225, so a value of 300 becomes 225 and a value
                // of 30 becomes 50.
                _selectorWidth = Mathf.Clamp(value, 50f, levelCount * 45);
                RefreshWidth(_selectorWidth);
            }
            get { return _selectorWidth; }
        }

        /// <summary>
        /// Gets the currently selected level.
        /// </summary>
        /// <value>The level of DS.</value>
        public int SelectedLevel
        {
            get
            {
                return _selectedLevel;
            }
        }

        /// <summary>
        /// Get the instance of this DifficultySelector script.
        /// </summary>
        /// <value>The instance.</value>
        public static DifficultySelector Instance
        {
            get
            {
                // AddComponent runs Awake at once, and Awake registers the new component as the
                // instance.
                if (instance == null)
                {
                    instance = new GameObject("DifficultySelector").AddComponent<DifficultySelector>();
                }
                return instance;
            }
        }

        //Singleton: Avoid multiple instances
        void Awake()
        {
            // Any later copy destroys its own GameObject, so only the first registered selector
            // survives.
            if (instance)
            {
                Destroy(gameObject);
                return;
            }
		    instance = this;
        }

        public static void DestroyInstance()
        {
            if (instance != null && instance.transform != null)
            {
                // The static reference is cleared even when the transform is already gone, so the
                // next Instance call builds a fresh selector.
                TaskUtils.DestroyTrf(instance.transform);
            }
            instance = null;
        }
        /// <summary>
        /// Determines if static instance of this script is active.
        /// </summary>
        /// <value><c>true</c> if is instance; otherwise, <c>false</c>.</value>
        public static bool IsInstance
        {
            get { return instance != null && instance.transform != null; }
        }

        /// <summary>
        /// Creates a DifficultySelector with selector buttons, text and levels. 
        /// </summary>
        /// <param name="parentTrf">Parent trf.</param>
        /// <param name="lPos">L position respective to parentTrf.</param>
        /// <param name="size">Size.</param>
        public void Init(Transform parentTrf, Vector3 lPos, Vector2 size)
        {
            // Every call re-parents, moves the selector and sizes its 2D collider; only the first
            // call builds the visuals.
            transform.SetParent(parentTrf);
            transform.localPosition = lPos;
            var collider = gameObject.GetComponent<BoxCollider2D>();
            _selectorWidth = Mathf.Clamp(size.x, 50f, levelCount * 45);

            if (collider == null)
                collider = gameObject.AddComponent<BoxCollider2D>();
            _selectorHeight = size.y;
            collider.size = new Vector2(_selectorWidth, _selectorHeight);

            // headerTxt is the marker for a selector that is already built, so repeated Init calls
            // create no duplicate panels or labels.
            if (headerTxt == null)
            {
                // The sequence is created here, and SelectLevel and ShowInfoBubble later join
                // tweens to it.
                tweenSequence = DOTween.Sequence();

                // The panel is 0.76 padding shorter than the selector so the labels sit on it with
                // a margin.
                buttonsPanel = TaskUtils.CreatePanel(transform, new Vector3(0, 0, -0.1f), new Vector2(_selectorWidth, _selectorHeight - 0.76f * CyvibexController.padding), 0.3f, CyvibexColors.ShadeWhite, 0, CyvibexColors.Red).GetComponent<tk2dSlicedSprite>();
                buttonsPanel.color = ColorUtils.dsColors[DifficultySelectorColors.LevelBack];

                // Create header text. At the moment, we use same string for all difficulty levels
                headerTxt = UTextCreate.CreateUiTextGO(gameObject, "Title", true);
                // The header uses the upper half: a container half the height tall, centred a
                // quarter of the height above the middle.
                headerTxt.TextContainerSize = new Vector2(_selectorWidth, _selectorHeight / 2);
                headerTxt.transf.localPosition = new Vector3(0, _selectorHeight / 4, -0.4f);
                headerTxt.FontSize(45, 10);
                // Level -1 matches no index, so the header always gets the unselected text colour.
                headerTxt.color = GetTextColor(-1, 0);
                // HeaderText also recolours buttonsPanel, so the panel must exist before this
                // line.
                headerTxt.text = HeaderText;

                levelButtons = CreateLevelButtons(levelCount);
            }
            
        }

        /// <summary>
        /// Creates the buttons according to number of difficulty levels.
        /// </summary>
        /// <param name="cnt">Number of buttons to create</param>
        private ButtonS[] CreateLevelButtons(int cnt)
        {
            ButtonS[] btns = new ButtonS[cnt];

            // The width is split evenly among the levels, so 225 across 5 levels gives 45 per
            // button.
            var btnWidth = _selectorWidth / cnt;
            
            for (int i = 0; i < cnt; i++)
            {
                var txt = UTextCreate.CreateUiTextGO(gameObject, "LevelLabel_" + i, true);
                SetupLevelButton(txt, txt.gameObj.AddComponent<BoxCollider>(), btnWidth, i);

                // The Id is the loop index, so OnLevelButton receives the level number.
                btns[i] = txt.gameObj.AddComponent<ButtonS>();
                btns[i].Id = i;
                btns[i].SubscribeOnButtonClick(OnLevelButton);                
            }
            return btns;
        }

        /// <summary>
        /// Setups the level button.
        /// </summary>
        /// <param name="btnWidth">Button width.</param>
        /// <param name="idx">Index of the button</param>
        private void SetupLevelButton(ISunText txtObj, BoxCollider collider, float btnWidth, int idx)
        {    
            // The text box is 20% larger than its slot, so the labels can overlap their neighbours
            // slightly.
            txtObj.TextContainerSize = new Vector2(btnWidth * 1.2f, _selectorHeight / 2 * 1.2f);
            // The x value is the centre of slot idx. With width 225 and slot 45, idx 2 gives
            // -112.5 + 22.5 + 90 = 0, the middle slot. All labels sit in the lower half of the
            // selector.
            txtObj.transf.localPosition = new Vector3(-_selectorWidth / 2 + btnWidth / 2 + btnWidth * idx, -_selectorHeight / 4 + yShift, -0.5f);
            txtObj.FontSize(38, 20);
            // The label colour comes from the saved difficulty, not from the level being browsed.
            txtObj.color = GetTextColor(Settings.LevelOfDifficulty, idx);
            // Labels are shown 1-based while indexes are 0-based.
            txtObj.text = (idx + 1).ToString();

            // collider.size and collider.center have to be divided by lscale of this transform, because
            // the collider size assignment is into local-local coordinate!
            var lscale = txtObj.gameObj.transform.localScale.x;
            // With a label scale of 0.5, a 45-wide slot becomes a local collider width of 90,
            // which covers the slot again after scaling.
            collider.size = new Vector3(btnWidth / lscale, _selectorHeight / lscale, 0);
            collider.center = new Vector3(0, _selectorHeight / 4 / lscale - yShift, 0);
        }

        /// <summary>
        /// Called when level is selected by user.
        /// </summary>
        /// <param name="id">Id.</param>
        void OnLevelButton(int id)
        {
            // Show bubble tip about the level.
            ShowInfoBubble(id);
        }

        /// <summary>
        /// Gets the color of the text.
        /// </summary>
        /// <returns>The text color.</returns>
        /// <param name="level">Level.</param>
        /// <param name="idx">Index.</param>
        Color GetTextColor(int level, int idx)
        {
            // Only two colours exist: the selected colour when the index equals the level, the
            // unselected colour otherwise.
            return ColorUtils.dsColors[idx == level ? DifficultySelectorColors.TextSelected : DifficultySelectorColors.TextUnselected];
        }

        /// <summary>
        /// Hilights the specified level.
        /// </summary>
        /// <param name="level">Level.</param>
        public void HilightLevel(int level)
        {
            // Only the label colours change; _selectedLevel and the saved setting are left alone.
            level = Mathf.Clamp(level, 0, levelCount - 1);
            for (int i = 0; i < levelCount; i++)
                levelButtons[i].GetComponent<ISunText>().color = GetTextColor(level, i);
        }

        /// <summary>
        /// Selects the given level. Also, refresh the info bubble if its active.
        /// </summary>
        /// <param name="level">New level.</param>
        void SelectLevel(int level)
        {
            // Clamping means the previous arrow at level 0 asks for -1 and stays at 0.
            _selectedLevel = Mathf.Clamp(level, 0, levelCount - 1);

            // The tail exists only while the bubble is open; it is moved to the world x of the
            // selected label so it points at that label.
            if (infoBubbleTail)
            {
                var v = infoBubbleTail.transform.position;
                v.x = levelButtons[_selectedLevel].transform.position.x;
                infoBubbleTail.transform.position = v;
                
                // In intro mode a generic text is shown, and every "|" in a translation becomes a
                // blank line.
                if (showIntro)
                {
                    infoBubbleTxt.text = Localization.Translate("LevelIntroInfo").Replace("|", "\n\n");
                    progressStatsTxt.text = Localization.Translate("Level")+ ": " + (level+1);
                }
                else if (Scores.lessonsDoneCountByLevel != null && Scores.lessonsDoneCountByLevel != null)
                {
                    // The translation key is built from the index, so the third label reads
                    // "Level2Info".
                    infoBubbleTxt.text = Localization.Translate("Level" + _selectedLevel + "Info").Replace("|", "\n\n");
                    // Builds "Complete: done/total", with total in the highlight colour. The done
                    // count falls back to "0" when the array has no entry for this level.
                    progressStatsTxt.text = Localization.Translate("Complete") + ": " +
                                            (Scores.lessonsDoneCountByLevel.Length > _selectedLevel ? Scores.lessonsDoneCountByLevel[_selectedLevel].ToString() : "0") + 
                                            "/" + UTextCreate.ColorOpenTag + ColorUtils.ColorToHex(ColorUtils.dsColors[DifficultySelectorColors.PanelTextHighlighted], true) + ">" + 
                                        Lesson.GetPublishedCountByLevel(_selectedLevel).ToString() + UTextCreate.ColorCloseTag;
                }
            }

            if (prevBtn != null)
            {
                // Each arrow shrinks to almost nothing at its end of the range: previous at level
                // 0, next at the last level.
                var t = prevBtn.transform.DOScale(_selectedLevel == 0 ? nearZeroVector : Vector3.one, 0.2f);
                tweenSequence.Join(t);
            }
            if (nextBtn != null)
            {
                var t = nextBtn.transform.DOScale(_selectedLevel == (levelCount - 1) ? nearZeroVector : Vector3.one, 0.2f);
                tweenSequence.Join(t);
            }

            // SelectLevel is only reached once the bubble's confirm button exists. Confirm is
            // enabled only when the browsed level differs from the saved one, or in intro mode.
            infoBubbleConfirmBtn.EnableButtonUI(level != Settings.LevelOfDifficulty || showIntro);
        }

        /// <summary>
        /// X-position of ipanel with respect to its parent.
        /// </summary>
        /// <value>The x position of the panel.</value>
        public float PanelXPos
        {
            set
            {
                // Moves only the selector's local x position.
                var v = transform.localPosition;
                v.x = value;
                transform.localPosition = v;

                if (infoBubble)
                {
                    // The bubble keeps the world x of objectsTrf, so it stays centred on screen
                    // while the selector slides.
                    v = infoBubble.transform.position;
                    v.x = CyvibexController.objectsTrf.position.x;
                    infoBubble.transform.position = v;

                    if (overlaySprite)
                    {
                        // The overlay follows objectsTrf on x and y but keeps its own depth.
                        v = CyvibexController.objectsTrf.position;
                        v.z = overlaySprite.transform.position.z;
                        overlaySprite.transform.position = v;
                    }
                }
            }
            get { return transform.localPosition.x; }
        }

        void RefreshWidth(float newWidth)
        {
            // Relies on the header object named "Title" that Init creates.
            var t = transform.Find("Title").GetComponent<ISunText>();
            t.TextContainerSize = new Vector2(newWidth, t.TextContainerSize.y);

            // Every label and collider is laid out again for the new width; for example, 200
            // across 5 levels gives 40 per slot.
            var newLevelWidth = newWidth / levelCount;
            for (var i = 0; i < levelCount; i++)
            {
                t = levelButtons[i].GetComponent<ISunText>();
                SetupLevelButton(t, levelButtons[i].GetComponent<BoxCollider>(), newLevelWidth, i);

                // Need to update the infoBubble position, if necessary
                if (infoBubbleTail && _selectedLevel == i)
                {
                    var lPos = infoBubbleTail.transform.localPosition;
                    lPos.x = levelButtons[i].transform.localPosition.x;
                    infoBubbleTail.transform.localPosition = lPos;
                }
            }

            // Sprite dimensions are in unscaled units, so the new width is divided by the panel's
            // scale.
            var s = buttonsPanel.scale.x;
            buttonsPanel.dimensions = new Vector2(newWidth / s, buttonsPanel.dimensions.y);
        }


        /// <summary>
        /// User has changed debug settings. Need to change the header text
        /// </summary>
        public void Refresh()
        {
            // The flag makes Update ignore taps while the header and labels are being rebuilt.
            isRefresh = true;
            var t = transform.Find("Title").GetComponent<ISunText>(); // Refreshing instantly while two texts overlapping can cause to Unity to crash.
            t.text = HeaderText;

            // When the feature's level count changes, the old labels are destroyed and a new row
            // is built across the current _selectorWidth.
            if (levelCount != Features.difficultyLevelsWithUniversal)
            {
                for (var i = 0; i < levelCount; i++)
                {
                    Destroy(levelButtons[i].gameObject);
                }

                levelCount = Features.difficultyLevelsWithUniversal;
                levelButtons = CreateLevelButtons(levelCount);
            }
            isRefresh = false;
        }

        /// <summary>
        /// Gets the text of the selector.
        /// </summary>
        /// <value>The text.</value>
        string HeaderText
        {
            get
            {
                // Normal mode needs all three conditions: production server, published API mode
                // and no temporary server from a deep link.
                var s = "";
                bool isTempServer = Storage.isTempServerFromDeepLink();
                if (Settings.ApiServer == Settings.ApiServerEnum.Production && Settings.ApiMode == Settings.ApiModeEnum.Published && !isTempServer)
                {
                    // Normal mode
                    s = Localization.Translate("Level");
                    buttonsPanel.color = ColorUtils.dsColors[DifficultySelectorColors.LevelBack];
                }
                else
                {
                    // Service mode
                    string apiString;
                    // A server named by a deep link is shown as given; otherwise the configured
                    // server becomes a three-letter code.
                    var serverName = Storage.tempServerFromDeepLink;
                    if (!isTempServer)
                    {
                        switch (Settings.ApiServer)
                        {
                            case Settings.ApiServerEnum.Production:
                                serverName = "PRD";
                                break;
                            case Settings.ApiServerEnum.Staging:
                                serverName = "STG";
                                break;
                            case Settings.ApiServerEnum.Testing:
                                serverName = "TST";
                                break;
                            case Settings.ApiServerEnum.Temp:
                                serverName = "TMP";
                                break;
                            case Settings.ApiServerEnum.Local:
                                serverName = "LOC";
                                break;
                            default:
                                serverName = "UNK";
                                break;
                        }
                    }

                    switch (Settings.ApiMode)
                    {
                        case Settings.ApiModeEnum.Published:
                            apiString = "PRD";
                            break;
                        case Settings.ApiModeEnum.Development:
                            apiString = "DEV";
                            break;
                        default:
                            apiString = "UNK";
                            break;
                    }
                    // For example, a staging server in development mode gives "Server:STG,
                    // API:DEV", and the panel turns red to mark service mode.
                    s = "Server:" + serverName + ", API:" + apiString;
                    buttonsPanel.color = ColorUtils.cyvibexColors[CyvibexColors.Red];
                }

                return s;
            }
        }

        #region InfoBubble

        public bool IsShowBubble
        {
            get { return _isShowBubble; }
        }

        /// <summary>
        /// The first call builds the whole bubble; later calls only update the confirm button's
        /// mode and the selected level. showIntro is set first because the building code reads it.
        /// </summary>
        public void ShowInfoBubble(int level, bool introMode=false)
        {
            showIntro = introMode;
            _isShowBubble = true;
            if (infoBubble == null)
            {
                float infoWidth;
                // The bubble is 60% of screen width in landscape, 92% on tall narrow screens
                // (safeAspect up to 0.51), and 80% otherwise.
                if (landscape)
                {
                    infoWidth = 0.6f * ScreenWidth;
                } else if (safeAspect <= 0.51f) {
                    infoWidth = 0.92f * ScreenWidth;
                } else {
                    infoWidth = 0.8f * ScreenWidth;
                }

                // In portrait the height is the width times |1.18 - safeAspect|, so a width of 400
                // at aspect 0.5 gives 272. In landscape it is ScreenHeight times |1.18 -
                // 1/safeAspect|.
                var infoBubbleSize = new Vector2(infoWidth, landscape ? ScreenHeight*Mathf.Abs(1.18f - 1f/safeAspect) : infoWidth*Mathf.Abs(1.18f - safeAspect));
                var btnSize = new Vector2(40, 40);
                // The bubble's top sits two paddings below the bottom edge of the selector.
                var ypos = -_selectorHeight / 2 - CyvibexController.padding * 2;
                var overlaySize = new Vector2(ScreenWidth, ScreenHeight);

                // The full-screen overlay starts clear, centred on objectsTrf, and fades to 0.4
                // over 0.3; Update closes the bubble when a tap hits it by its name "Overlay".
                overlaySprite = TaskUtils.CreateOverlay(transform, overlaySize, Color.clear, "Overlay", true, true);
                overlaySprite.transform.position = new Vector3(objectsTrf.position.x, objectsTrf.position.y, overlaySprite.transform.position.z);
                var v = overlaySprite.transform.localPosition;
                v.z = -0.3f;
                overlaySprite.transform.localPosition = v;
                overlaySprite.DoFade(0.4f, 0.3f);

                infoBubble = TaskUtils.CreateCustomPanel(transform, new Vector3(0, ypos, -10), infoBubbleSize, "panelCircle", 0.7f);
                // The tail sits 8 units below the bubble's top edge.
                infoBubbleTail = TaskUtils.CreateCustomPanel(transform, new Vector3(0, ypos - 8, -10), new Vector2(32, 37), "bubbleTail");
                infoBubbleTail.name = "Tail";
                var sliced = infoBubbleTail.GetComponent<tk2dSlicedSprite>();
                sliced.anchor = tk2dBaseSprite.Anchor.LowerCenter;
                sliced.SetBorder(0f, 0f, 0f, 0f);
                sliced.color = ColorUtils.cyvibexColors[CyvibexColors.ShadeWhite];

                // Create left/right level browse buttons               
                var bbarrow = Instantiate(infoBubbleTail);
                bbarrow.name = "Next";
                sliced = bbarrow.GetComponent<tk2dSlicedSprite>();
                sliced.SetSprite("angleBracketIcon");
                var col = ColorUtils.dsColors[DifficultySelectorColors.SwipeButton];
                var sprite = sliced.GetComponent<tk2dSlicedSprite>();
                sprite.color = col;

                // Landscape arrows are 1.5 times the size of portrait arrows.
                var sz = landscape ? new Vector2(36, 75) : new Vector2(24, 50);
                sliced.dimensions = sz;
                sliced.anchor = tk2dBaseSprite.Anchor.MiddleCenter; 

                // Browse level: right button
                bbarrow.transform.SetParent(infoBubble.transform);
                // The right arrow sits 1.2 padding inside the right edge, halfway down the bubble,
                // which hangs down from its top once it is anchored UpperCenter.
                var buttonPos = new Vector3(infoBubbleSize.x / 2 - 1.2f*padding, -infoBubbleSize.y / 2, -2);
                bbarrow.transform.localPosition = buttonPos;

                // The tap area is wider than the arrow and reaches into the side margin outside
                // the bubble, covering 80% of the bubble's height.
                var tapAreaSize = new Vector3((ScreenWidth-infoWidth)/2 + sz.x*2, 0.8f*infoBubbleSize.y, 1);
                var tapAreaCenter = new Vector3(tapAreaSize.x/2 - 1.3f*padding, 0, 0);
                var c = bbarrow.GetComponent<BoxCollider>();
                c.size = tapAreaSize;
                c.center = tapAreaCenter;

                // Browse level: left button
                var bbarrow2 = Instantiate(bbarrow);
                bbarrow2.name = "Prev";
                bbarrow2.transform.SetParent(infoBubble.transform);
                // The left arrow mirrors the right one's x position. The 180-degree turn flips
                // both the bracket and its offset tap area to the left.
                buttonPos.x *= -1;
                bbarrow2.transform.localPosition = buttonPos;
                bbarrow2.transform.eulerAngles = new Vector3(0, 0, 180);

                c = bbarrow2.GetComponent<BoxCollider>();
                c.size = tapAreaSize;
                c.center = tapAreaCenter;

                // Ids +1 and -1 are added to the selected level by OnPrevNextBtn.
                nextBtn = bbarrow.AddComponent<ButtonS>();
                nextBtn.Id = 1;
                nextBtn.SubscribeOnButtonClick(OnPrevNextBtn);

                prevBtn = bbarrow2.AddComponent<ButtonS>();
                prevBtn.Id = -1;
                prevBtn.SubscribeOnButtonClick(OnPrevNextBtn);

                // Intro mode hides both arrows, so only one level is shown.
                if (showIntro)
                {
                    bbarrow.SetActive(false);
                    bbarrow2.SetActive(false);
                }

                // Removed only after the arrows were cloned, so the arrows keep their copies and
                // the tail itself stops catching taps.
                Destroy(infoBubbleTail.GetComponent<BoxCollider>());


                // Close x button
                btnSize = new Vector2(40, 40);
                // The close button sits one padding inside the bubble's top-right corner.
                ButtonS_UI closeBtn = ButtonS_UI.CreateButtonS(infoBubble.transform, new Vector3(infoBubbleSize.x/2 - CyvibexController.padding, -CyvibexController.padding, -3), ButtonTypes.Close, btnSize, ButtonColors.Blue, "", 0, 45);
                closeBtn.SubscribeOnButtonClick(delegate (string s) { DestroyBubble(); });

                // Confirm Ok/select button
                btnSize = new Vector2(170, 40);
                // Id 0 marks the intro "OK" button and Id 1 the "Select" button; OnConfirmBtn
                // branches on this.
                infoBubbleConfirmBtn = ButtonS_UI.CreateButtonS(infoBubble.transform, new Vector3(0, -infoBubbleSize.y + btnSize.y/2 + CyvibexController.padding*1.1f, -1), ButtonTypes.NoIcon, btnSize, ButtonColors.Yellow, showIntro? "OK":Localization.Translate("Select"));
                infoBubbleConfirmBtn.Id = showIntro ? 0 : 1;
                infoBubbleConfirmBtn.SubscribeOnButtonClick(OnConfirmBtn); 

                ISunText bTxt = null;
                // progress statistic text
                var progressTxtYSize = landscape ? 40 : 40f;
                progressStatsTxt = bTxt = UTextCreate.CreateUiTextGO(infoBubble, "ProgressStats", true);
                bTxt.TextContainerSize = new Vector2(infoBubbleSize.x - 6f * CyvibexController.padding, progressTxtYSize);
                bTxt.transf.localPosition = new Vector3(0, -1.3f*padding - progressTxtYSize / 2, -0.5f);
                if (!landscape) bTxt.FontSize(27, 16); else bTxt.FontSize(34, 22);
                bTxt.color = ColorUtils.dsColors[DifficultySelectorColors.PanelText];

                // Initial values for prog stat text
                bTxt.text = "Statistics";

                // The level text starts below the statistics line with a further 1.1 padding gap.
                var levelTxtYPos = -1.3f*padding - progressTxtYSize - 1.1f*padding;
                // Need a bit tricks with the bubble's height. Title needs the height without extra canvas, but progresstext and  the level info text overflow that.
                var levelTxtYSize = infoBubbleSize.y - progressTxtYSize - btnSize.y - padding*4;
                infoBubbleTxt = bTxt = UTextCreate.CreateUiTextGO(infoBubble, "LevelInfo", true);
                bTxt.TextContainerSize = new Vector2(infoBubbleSize.x - 6f * CyvibexController.padding, levelTxtYSize);
                bTxt.Pivot = new Vector2(0.5f, 1);
                bTxt.alignment = TextAnchor.UpperCenter;
                bTxt.transf.localPosition = new Vector3(0, levelTxtYPos, -0.5f);
                if (!landscape) bTxt.FontSize(20, 10); else bTxt.FontSize(26, 18);
                bTxt.color = ColorUtils.dsColors[DifficultySelectorColors.PanelText];

                // Must come after the texts and the confirm button exist, because SelectLevel
                // writes to them.
                SelectLevel(level);

                // The UpperCenter anchor makes the bubble hang down from ypos.
                infoBubble.GetComponent<tk2dSlicedSprite>().anchor = tk2dBaseSprite.Anchor.UpperCenter;

                // Animation
                v = infoBubble.transform.position;
                // The bubble starts at 0.1 scale and grows to full size in 0.15; only when the
                // tween completes can it be closed.
                v.x = 0;
                infoBubble.transform.position = v;
                infoBubble.transform.localScale = Vector3.one * 0.1f;
                var t = infoBubble.transform.DOScale(Vector3.one, 0.15f).OnComplete(() => { allowDestroy = true; });
                tweenSequence.Join(t);
            } else
            {
                // The bubble already exists, so only the button mode and the selected level are
                // updated.
                infoBubbleConfirmBtn.Id = showIntro ? 0 : 1;
                SelectLevel(level);
            }
        }

        private void OnPrevNextBtn(int id)
        {
            // For example, level 2 with next becomes 3, and SelectLevel clamps any step past
            // either end.
            SelectLevel(_selectedLevel + id);
        }

        private void OnConfirmBtn(int id)
        {
            // OK ends intro mode, returns the selection to the saved level and closes the bubble.
            if (id == 0)
            {
                // ok button
                showIntro = false;
                infoBubbleConfirmBtn.Id = 1; // next time its " select" mode.
                SelectLevel(Settings.LevelOfDifficulty);
                DestroyBubble();
            } else 
            {
                // select btn
                HilightLevel(_selectedLevel);
                if (Settings.LevelOfDifficulty != _selectedLevel)
                {
                    Settings.LevelOfDifficulty = _selectedLevel;
                    HomeScene.Instance.RefreshIconsUponLevelChanged();
                }
                
                DestroyBubble();
            }
        }
        #endregion

        //-------------------------------------------------------------

        /// <summary>
        /// Update this instance. Catch the background tap and destroy the info bubble in that case
        /// </summary>
        void Update()
        {
            // Taps are ignored while Refresh is rebuilding the labels.
            if (this.gameObject == null || isRefresh)
                return;
            if (InputS.GetMouseButtonDown(0))
            {
                RaycastHit hit;
                // A tap only on the dimming overlay, not on the bubble above it, closes the
                // bubble.
                Physics.Raycast(mainCamera.ScreenPointToRay(InputS.mousePosition), out hit, CyvibexController.RayDistance);
                if (hit.collider!=null && hit.collider.gameObject.name == "Overlay")
                    DestroyBubble();
            }
        }

        void DestroyBubble()
        {
            // Calls before the grow tween finishes, or after a close has started, do nothing;
            // resetting the flag prevents a second destroy.
            if (!allowDestroy)
                return;

            allowDestroy = false;
            // The shared sequence is killed so its tweens stop before the bubble objects they
            // animate are destroyed.
            if (tweenSequence.IsActive())
                tweenSequence.Kill();
            Destroy(infoBubble);
            Destroy(infoBubbleTail);
            // The overlay fades out first and is destroyed when the fade finishes; IsShowBubble
            // stays true until then.
            if (overlaySprite != null)
                overlaySprite.DoFade(0, 0.3f, () => 
                {
                    if (overlaySprite != null)
                        Destroy(overlaySprite.gameObject);
                    _isShowBubble = false;
                });
        }

        /// <summary>
        /// The one registered selector, set in Awake and cleared by DestroyInstance.
        /// </summary>
        private static DifficultySelector instance;
        private bool isRefresh = false;
        private bool _isShowBubble;
        /// <summary>
        /// True only from the end of the bubble's grow tween until DestroyBubble starts closing it.
        /// </summary>
        private bool allowDestroy;
        /// <summary>
        /// Read when the bubble is built to choose the intro layout; the OK button clears it.
        /// </summary>
        public bool showIntro = false;
        /// <summary>
        /// Created in Init and shared by the arrow and bubble tweens; DestroyBubble kills it.
        /// </summary>
        private Sequence tweenSequence;
        /// <summary>
        /// Set on the first Init; Init builds the visuals only while it is null.
        /// </summary>
        private ISunText headerTxt;
    }
}
