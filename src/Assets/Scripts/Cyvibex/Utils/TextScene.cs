/*
 * Builds screen-sized scrolling panels over the current scene: a searchable list of lessons under
 * group headers, a single verse with its reference, or a column of image buttons. The list and
 * verse factories create the panel and attach a TextScene, whose Awake saves and hides the diamond
 * and star score panels. They then let the ScrollArea base build the frame, fill the content, and
 * call InitScene to hide the lesson navigation bar and the home scene. In search mode OnUpdate
 * watches the input box and starts SearchTextIe, which filters the stored full list through
 * FilterLessonsList and rebuilds the rows with AddTextInfoObjects; the static lastSearchText
 * carries the query into the next list scene. Row clicks go to the one callback set by
 * SubscribeOnTextItemClick, and the back button runs ReturnToPreviousScene, which restores the
 * score panels and the hidden scene before destroying the panel.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Cyvibex.Controllers;
using Cyvibex.Handlers;
using Cyvibex.TaskScripts.Common;
using static CyvibexController;
using Cyvibex.Scenes;
using DG.Tweening;
using Cyvibex.Common;


namespace Cyvibex.Utils
{
    public class TextScene : ScrollArea
    {
        /// <summary>
        /// Both properties return the strings stored by AddTextVerseObjects, and stay empty for
        /// list scenes.
        /// </summary>
        public string Verse { get { return verseStr; } }
        public string Refer { get { return referStr; } }

        /// <summary>
        /// Visibility modes the score panels had before this scene opened. They hold NEVER_VISIBLE
        /// until Awake overwrites them, and ReturnToPreviousSceneIe writes them back.
        /// </summary>
        int ScoreBoardVisibilityMode = DiamondScorePanel.NEVER_VISIBLE;
        int StarBoardVisibilityMode = StarScorePanel.NEVER_VISIBLE;

        ScrollArea.TitleProp titleProp;

        SunInputText sunInputText;
        Coroutine SearchTextCo;
        GameObject oTextsScrolled;

        string verseStr = string.Empty;
        string referStr = string.Empty;

        /// <summary>
        /// Static, so the last query is shared by every instance and outlives this scene;
        /// CreateTextScene uses it to prefill the search box and prefilter the next search list.
        /// </summary>
        public static string lastSearchText = "";
        /// <summary>
        /// Unfiltered source list, kept so each new query filters the full set rather than the
        /// previous result. It mixes plain string entries with HomeScene.LessonInfo entries.
        /// </summary>
        ArrayList alllessonsInfoList;

        int fontSize;
        float verticalStep;

        void Awake()
        {
            // Unity runs Awake inside AddComponent on an active object, so the modes are saved and
            // the panels hidden before any factory builds the frame.
            ScoreBoardVisibilityMode = DiamondScorePanel.Instance.CurrentVisibilityMode;
            DiamondScorePanel.Instance.SetVisibilityMode(DiamondScorePanel.NEVER_VISIBLE);

            StarBoardVisibilityMode = StarScorePanel.Instance.CurrentVisibilityMode;
            StarScorePanel.Instance.SetVisibilityMode(StarScorePanel.NEVER_VISIBLE);
        }

        public static TextScene CreateCustomArea(string scrollName, Transform parentTrf, Vector3 lpos, Vector2 sizeA, string sTitle = "", bool isPlayButton = false)
        {
            // A zero size means screen size minus one padding on each side.
            sizeA = sizeA == Vector2.zero ? new Vector2(ScreenWidth - padding * 2, ScreenHeight - padding * 2) : sizeA;
            // Only the panel and base frame are built here; no content is added and InitScene is
            // not called, so the lesson navigation and home scene stay as they are.
            GameObject oArea = TaskUtils.CreatePanel(parentTrf, lpos, sizeA, 0.8f, CyvibexColors.White, 0, CyvibexColors.Red);

            TextScene oScene = oArea.AddComponent<TextScene>();
            oScene.CreateBaseObj(scrollName, parentTrf, lpos, sizeA, sTitle, isPlayButton, false, false, true);

            return oScene;
        }

        public static TextScene CreateTextScene(string name, string sTitle, ArrayList infoItems, int fontSize = 36, float verticalStep = 0f, bool isSearch = false)
        {
            // A null list yields no scene at all, and nothing is created.
            if(infoItems == null)
            {
                return null;
            }

            Vector2 sizeA = new Vector2(ScreenWidth - padding * 1.6f, ScreenHeight - padding * 1.6f);
            Transform parent = CyvibexController.oObjects.transform;
            Vector3 lpos = new Vector3(0, 0, baseZ - 300);
            GameObject panel = TaskUtils.CreateCustomPanel(parent, lpos, sizeA, "panelCircle", 1f);
            TextScene jt = panel.AddComponent<TextScene>();
            // The taller title and extension areas are only handed to CreateBaseObj in search
            // mode, where CreateSearchPanel places the input box in that extension area; other
            // lists get a default TitleProp.
            jt.titleProp.titleHeight = padding * 4;
            jt.titleProp.titleExtAreaHeight = padding * 4;

            jt.CreateBaseObj(
                name,
                parent,
                lpos,
                sizeA,
                sTitle,
                false,
                true,
                false,
                true,
                true,
                isSearch ? jt.titleProp : new ScrollArea.TitleProp()
            );

            if (isSearch)
            {
                // Restores the previous query into the box so the list below matches it.
                jt.CreateSearchPanel(null, lastSearchText);
            }

            // Stored for SearchTextIe, which rebuilds rows with the same font size and step.
            jt.alllessonsInfoList = infoItems;
            jt.fontSize = fontSize;
            jt.verticalStep = verticalStep;
            // Filtering runs only with search on and a non-empty stored query; otherwise every
            // entry, including plain string entries, is shown.
            ArrayList filteredLessons = !isSearch || String.IsNullOrEmpty(lastSearchText) ? infoItems : jt.FilterLessonsList(infoItems, lastSearchText);
            jt.AddTextInfoObjects(filteredLessons, fontSize, verticalStep);
            jt.SetBoxColliders(sizeA);
            // Must come after the content is built; it hides the lesson navigation and home scene
            // behind this panel.
            jt.InitScene();

            return jt;
        }

        public static TextScene CreateBibleTextScene(string nameScene, string sTitle, string sVerse, string sReference)
        {
            Vector2 size = new Vector2(ScreenWidth - padding * 2, ScreenHeight - padding * 2);
            Transform parent = CyvibexController.oObjects.transform;
            // Same setup as the list scene, but with a plain bordered panel, a different depth,
            // default title properties and no search box.
            Vector3 lpos = new Vector3(0, 0, baseZ - 410);
            GameObject panel = TaskUtils.CreatePanel(parent, lpos, size, 0.8f, CyvibexColors.White, 0, CyvibexColors.Red);
            TextScene jt = panel.AddComponent<TextScene>();

            jt.CreateBaseObj(
                nameScene,
                parent,
                lpos,
                size,
                sTitle,
                false,
                true,
                false,
                true
            );

            jt.AddTextVerseObjects(sVerse, sReference);
            jt.SetBoxColliders(size);
            jt.InitScene();

            return jt;
        }

        /// <summary>
        /// The short delay lets the back click finish before the panel is destroyed.
        /// </summary>
        protected override void OnBackBtnClick(string id)
        {
            ReturnToPreviousScene(0.1f);
        }

        protected void InitScene()
        {
            ShowLessonObj(false);
        }

        /// <summary>
        /// Passing false hides the objects behind this panel and passing true shows them again. The
        /// navigation bar is touched only while a lesson scene exists, and the home scene only when
        /// it exists and no InfoScene child is open under oObjects.
        /// </summary>
        void ShowLessonObj(bool value)
        {
            if (CyvibexController._LessonScene != null)
            {
                CyvibexController._NavigationBar.gameObject.SetActive(value);
            }
            // Find returns null when no child has that name, and Unity's object-to-bool conversion
            // makes the null compare equal to false.
            if (HomeScene.isGameObject && CyvibexController.oObjects.transform.Find("InfoScene") == false)
            {
                HomeScene.HideScene(!value);
            }
            // Only the hiding path clears the back-prevention flag, so the back control can close
            // this panel.
            if (!value)
            {
                BackController.isBackPrevent = false;
            }
        }

        public void ReturnToPreviousScene(float delay = 0f)
        {
            StartCoroutine(ReturnToPreviousSceneIe(delay));
        }

        /// <summary>
        /// Order matters: score panel modes and the hidden objects are restored first, then the
        /// panel is destroyed. Unity's Destroy takes effect at the end of the frame, so
        /// UnloadTopScene still runs with this object present.
        /// </summary>
        IEnumerator ReturnToPreviousSceneIe(float delay)
        {
            yield return new WaitForSeconds(delay);

            DiamondScorePanel.Instance.SetVisibilityMode(ScoreBoardVisibilityMode);
            StarScorePanel.Instance.SetVisibilityMode(StarBoardVisibilityMode);

            ShowLessonObj(true);
            Destroy(this.gameObject);
            CyvibexController.UnloadTopScene();
        }

        /// <summary>
        /// Lays out the verse text with its reference underneath and sizes the scroll content to
        /// fit both. It also stores the strings for the Verse and Refer properties.
        /// </summary>
        public void AddTextVerseObjects(string text, string reference)
        {
            verseStr = text;
            referStr = reference;

            GameObject oTextsScrolled = new GameObject("oTextsScrolled");
            Canvas textCanvas = oTextsScrolled.AddComponent<Canvas>();
            oTextsScrolled.transform.SetParent(transform);
            // The container's origin is the top edge of the scroll view, so children are placed at
            // negative y going down.
            oTextsScrolled.transform.localPosition = new Vector3(0, scrollViewYpos + (scrollViewSize.y / 2), baseZ - 4);
            float vOffset = 0;

            ISunText hTextUI = UTextCreate.CreateUiTextGO(oTextsScrolled, "oVerseTextUI");
            hTextUI.Pivot = new Vector2(0.5f, 1);
            hTextUI.TextContainerSize = new Vector2(scrollViewSize.x * 0.9f, scrollViewSize.y);
            hTextUI.FontSize(24);
            hTextUI.lineSpacing = 1.2f;
            hTextUI.text = text.Trim();
            hTextUI.color = ColorUtils.cyvibexColors[CyvibexColors.Black];
            hTextUI.alignment = TextAnchor.UpperLeft;

            ISunText refTextUI = UTextCreate.CreateUiTextGO(oTextsScrolled, "oVerseTextRef");
            refTextUI.TextContainerSize = new Vector2(scrollViewSize.x * 0.9f, scrollViewSize.y);
            refTextUI.color = new Color(0.6f, 0.6f, 0.6f, 1);
            refTextUI.alignment = TextAnchor.LowerRight;
            // This second assignment replaces the one above, leaving a 50-unit-tall box for the
            // reference.
            refTextUI.TextContainerSize = new Vector2(scrollViewSize.x * 0.9f, 50);
            // Places the reference one padding below the bottom of the verse as rendered, so the
            // verse text must be set before this line.
            refTextUI.transf.localPosition = new Vector3(0, -hTextUI.renderedHeight - padding, baseZ - 1);
            refTextUI.FontSize(20, 15);
            refTextUI.text = reference;

            // Content height is the two rendered heights plus four paddings; with a 300-unit
            // verse, a 40-unit reference and padding 10 the scroll content is 380 high.
            vOffset = hTextUI.renderedHeight + refTextUI.renderedHeight + padding * 4;

            AddScroller(oTextsScrolled, scrollViewSize, true);
            scrollingHelper.UpdateContentSize(new Vector2(scrollViewSize.x, vOffset));
            scrollingHelper.SliderBtnOffset = sliderOffset;
            BoxCollider2D scrollerCollider = scrollingHelper.ScrollerCollider;
            // Widening by sliderOffset while moving the centre by half of it keeps the left edge
            // fixed and stretches the right edge over the slider. For example, a 600-wide collider
            // with sliderOffset 40 becomes 640 wide, centred 20 to the right.
            scrollerCollider.size = new Vector3(scrollerCollider.size.x + sliderOffset, scrollerCollider.size.y);
            scrollerCollider.offset = new Vector3(sliderOffset / 2, scrollerCollider.offset.y);
            textCanvas.overrideSorting = true;
        }

        /// <summary>
        /// Builds the query box in the title extension area and keeps it in sunInputText, which
        /// OnUpdate polls. Without a parent it goes under this panel.
        /// </summary>
        SunInputText CreateSearchPanel(Transform parentTrf = null, string defText = "", string labelText = "")
        {
            if (parentTrf == null)
            {
                parentTrf = transform;
            }

            Vector2 sSize = new Vector2(scrollViewSize.x - padding * 4, titleProp.titleExtAreaHeight - padding);
            // x puts the box's left edge on the scroll view's left edge; y puts it one padding
            // plus the title height below the panel top.
            Vector3 lpos = new Vector3(-scrollViewSize.x * 0.5f + sSize.x * 0.5f, Size.y / 2 - padding - titleProp.titleHeight, -padding);
            float fontSize = 24f;
            sunInputText = SunInputText.CreateNewObj("SunInputText", parentTrf, sSize, lpos, TextAnchor.UpperCenter, false, fontSize);
            // Queries are limited to 15 characters.
            sunInputText.CharCountMax = 15;
            sunInputText.Text = defText;
            sunInputText.SetColorScheme(CyvibexController.defaultBlackColor, new Color(0.8f, 1, 0.8f), Color.cyan);

            // With no prefilled text the cursor is parked in its idle place; with a restored query
            // it is turned off.
            if (String.IsNullOrEmpty(defText))
            {
                sunInputText.SetCursorIdlePos();
            }
            else
            {
                sunInputText.SetCursorStatus(false);
            }

            sunInputText.InitCursor();

            return sunInputText;
        }

        void OnClickFindBtn(string goName)
        {
            // SearchTextCo is non-null while a search is running, so repeated triggers from
            // OnUpdate during the wait cannot start overlapping rebuilds.
            if (SearchTextCo == null)
            {
                SearchTextCo = StartCoroutine(SearchTextIe());
            }
        }

        IEnumerator SearchTextIe()
        {

            if (oTextsScrolled != null)
            {
                TaskUtils.DestroyTrf(oTextsScrolled.transform);
            }

            // An emptied box waits 0.01 s and a real query 0.1 s before the list is rebuilt.
            yield return new WaitForSeconds(String.IsNullOrEmpty(sunInputText.Text) ? 0.01f : 0.1f);

            AddTextInfoObjects(FilterLessonsList(alllessonsInfoList, sunInputText.Text), fontSize, verticalStep);

            // Recording the query after the rebuild makes the trigger in OnUpdate false until the
            // text changes again.
            lastSearchText = sunInputText.Text;
            SearchTextCo = null;
        }

        protected override void OnUpdate()
        {
            if (sunInputText != null)
            {
                sunInputText.UpdateInputText();
                // A search starts when the text has at least three characters and differs from the
                // last query, or when the box was emptied after a non-empty query, which restores
                // the full list. Typing "ab" does nothing, and "abc" starts a search.
                if (!string.IsNullOrEmpty(sunInputText.Text) && sunInputText.Text.Length > 2 && sunInputText.Text != lastSearchText
                    || string.IsNullOrEmpty(sunInputText.Text) && !string.IsNullOrEmpty(lastSearchText))
                {
                    OnClickFindBtn(null);
                }

                RaycastHit hit;
                // Mouse-up ends are ignored while the list is scrolling.
                if (scrolling == false)
                {
                    Ray ray;
                    if (Input.GetMouseButtonUp(0))
                    {
                        ray = mainCamera.ScreenPointToRay(InputS.mousePosition);
                        // Physics.Raycast only meets 3D colliders such as the row BoxColliders.
                        // Releasing over any named one closes an open on-screen keyboard.
                        if (Physics.Raycast(ray, out hit, RayDistance))
                        {
                            if (!String.IsNullOrEmpty(hit.collider.name) && sunInputText.IsKeybActive == true)
                            {
                                sunInputText.CloseKeyb();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns only LessonInfo entries whose title, button label, group title or bible
        /// references contain searchText, compared with the current culture and ignoring case.
        /// Plain string entries are always dropped, so filtered lists have no string rows.
        /// </summary>
        protected ArrayList FilterLessonsList(ArrayList lessonInfo, string searchText)
        {
            ArrayList lessonInfoFiltered = new ArrayList();

            StringComparison comparison = StringComparison.CurrentCultureIgnoreCase;

            string lessName = "";
            string lessBt = "";
            string lessGroup = "";
            string lessDesc = "";

            for (int i = 0; i < lessonInfo.Count; ++i)
            {
                if (lessonInfo[i].GetType() != typeof(string))
                {
                    HomeScene.LessonInfo li = (HomeScene.LessonInfo)lessonInfo[i];

#pragma warning disable 0162
                    // For Russian the ё letters are replaced in the fields and in the query, so a
                    // query typed with either letter finds the other. For example, "ёлка" matches
                    // a title spelled "елка".
                    if (Settings.Language == "ru")
                    {
                        lessName = li.title.Replace('ё', 'е').Replace('Ё', 'E');
                        lessBt = li.btLabel.Replace('ё', 'е').Replace('Ё', 'E');
                        lessGroup = li.groupTitle.Replace('ё', 'е').Replace('Ё', 'E');
                        lessDesc = li.bibleRefs.Replace('ё', 'е').Replace('Ё', 'E');
                        searchText = searchText.Replace('ё', 'е').Replace('Ё', 'E');
                    }
                    else
                    {
                        lessName = li.title;
                        lessBt = li.btLabel;
                        lessGroup = li.groupTitle;
                        lessDesc = li.bibleRefs;
                    }
#pragma warning restore 0162

                    if (lessName.IndexOf(searchText, comparison) > -1 ||
                        (!String.IsNullOrEmpty(lessBt) && lessBt.IndexOf(searchText, comparison) > -1) ||
                        lessGroup.IndexOf(searchText, comparison) > -1 ||
                        lessDesc.IndexOf(searchText, comparison) > -1)
                    {
                        lessonInfoFiltered.Add(li);
                    }
                }
            }

            return lessonInfoFiltered;
        }

        /// <summary>
        /// Rebuilds the whole row list from scratch, replacing any earlier content. vOffset is the
        /// running distance down from the top of the container and ends up as the scroll content
        /// height.
        /// </summary>
        void AddTextInfoObjects(ArrayList lessonInfo, int fontSize = 36, float verticalStep = 0f)
        {
            if (lessonInfo == null)
            {
                return;
            }
            if (oTextsScrolled != null)
            {
                TaskUtils.DestroyTrf(oTextsScrolled.transform);
            }

            oTextsScrolled = new GameObject("oTextsScrolled");
            oTextsScrolled.transform.SetParent(transform);
            oTextsScrolled.transform.localPosition = new Vector3(0, scrollViewYpos + (scrollViewSize.y / 2), baseZ - 4);
            Canvas textCanvas = oTextsScrolled.AddComponent<Canvas>();
            float vOffset = 0;

            Vector2 itemImgSize = new Vector2(padding * 2, padding * 2);
            float itemTextWidth = scrollViewSize.x - padding * 3;
            // A header is added whenever a LessonInfo's group title differs from the previous one.
            // Lists therefore need entries sorted by group; interleaved groups repeat their
            // headers.
            string groupTitle = string.Empty;

            for (int i = 0; i < lessonInfo.Count; ++i)
            {
                if (lessonInfo[i].GetType() != typeof(string))
                {
                    HomeScene.LessonInfo li = (HomeScene.LessonInfo)lessonInfo[i];
                    if (li.groupTitle != groupTitle)
                    {
                        groupTitle = li.groupTitle;
                        ISunText groupText = UTextCreate.CreateUiTextGO(oTextsScrolled, "groupText");
                        groupText.alignByGeometry = false;
                        groupText.color = ColorUtils.cyvibexColors[CyvibexColors.TextDefault];
                        groupText.Pivot = new Vector2(0f, 1f);
                        groupText.alignment = TextAnchor.UpperLeft;
                        groupText.TextContainerSize = new Vector2((int)itemTextWidth, 30);
                        groupText.FontSize((int)(1.3f * fontSize));
                        groupText.text = groupTitle;
                        groupText.transf.localPosition = new Vector3(-scrollViewSize.x / 2 + 0.5f * padding, padding * 2 - vOffset - fontSize - 4 * padding, -2);
                        float currGroupVOffset = groupText.preferredHeight + 5 * padding;
                        // The header takes whichever is larger: its own height plus five paddings,
                        // or the row step plus three paddings. With padding 10, verticalStep 80
                        // and a 40-high header that is max(90, 110) = 110.
                        vOffset += currGroupVOffset > verticalStep + 3 * padding ? currGroupVOffset : verticalStep + 3 * padding;
                    }
                }

                // Each entry, plain string or lesson, gets a star icon that carries its text.
                GameObject itemImgObj = TaskUtils.CreateSpriteFromCollection("textItemContainer", oTextsScrolled.transform, itemImgSize, "Icon1Collection", "icon-star-gold");
                Vector3 itemImgObjPos = itemImgObj.transform.localPosition;
                itemImgObjPos.x = -scrollViewSize.x / 2 + padding * 1;
                itemImgObjPos.y = -padding * 2 - vOffset;
                itemImgObjPos.z = -1;
                itemImgObj.transform.localPosition = itemImgObjPos;

                ISunText itemText = UTextCreate.CreateUiTextGO(itemImgObj, "itemText");
                itemText.alignByGeometry = false;
                itemText.color = ColorUtils.cyvibexColors[CyvibexColors.TextDefault];
                itemText.Pivot = new Vector2(0f, 1f);
                itemText.alignment = TextAnchor.UpperLeft;
                itemText.TextContainerSize = new Vector2((int)itemTextWidth, 30);
                itemText.FontSize(fontSize);

                string sText = string.Empty;
                string txdesc = string.Empty;
                int lessIdx = -1;

                // Plain string entries show their text as is and get no collider or button, so
                // they cannot be clicked.
                if (lessonInfo[i].GetType() == typeof(string))
                {
                    sText = (string)lessonInfo[i];
                    itemText.text = sText;
                    itemText.transf.localPosition = new Vector3(padding * 1.9f, fontSize / 2f + padding * 0.4f, -2);
                }
                else
                {
                    HomeScene.LessonInfo li = (HomeScene.LessonInfo)lessonInfo[i];
                    // Joins the lines of a title into a single line, and shows the button label in
                    // front when there is one.
                    sText = li.title.Replace(TextUtils.spaceNewLine.ToString(), " " + TextUtils.dashEn + " ");
                    if (!String.IsNullOrEmpty(li.btLabel))
                    {
                        sText = li.btLabel + " : " + sText;
                    }
                    lessIdx = li.idx;
                    txdesc = li.bibleRefs;

                    itemText.text = sText;
                    itemText.horizontalOverflow = HorizontalWrapMode.Overflow;
                    // With overflow on, preferredWidth is the unwrapped width. Each pass cuts the
                    // last two characters and appends the ellipsis until the line fits within
                    // 97.5% of the text width.
                    while (itemText.preferredWidth > 0.975f * itemTextWidth)
                    {
                        itemText.text = itemText.text.Substring(0, itemText.text.Length - (2)) + TextUtils.ellipsisHorizontal;
                    }

                    itemText.transf.localPosition = new Vector3(padding * 1.9f, fontSize / 2f + padding * 0.4f, -2);

                    if (!String.IsNullOrEmpty(txdesc))
                    {
                        ISunText itemTextDesc = UTextCreate.CreateUiTextGO(itemImgObj, "itemDesc", true);
                        itemTextDesc.alignByGeometry = false;
                        itemTextDesc.color = ColorUtils.cyvibexColors[CyvibexColors.TextAlternative];
                        itemTextDesc.Pivot = new Vector2(0, 1);
                        itemTextDesc.alignment = TextAnchor.UpperLeft;
                        itemTextDesc.TextContainerSize = new Vector2((int)itemTextWidth, 30);
                        itemTextDesc.FontSize((int)(0.76f * fontSize));
                        itemTextDesc.text = "<i>" + txdesc + "</i>";
                        itemTextDesc.transf.localPosition = new Vector3(padding * 1.9f, -fontSize / 2f, -2);
                        itemTextDesc.horizontalOverflow = HorizontalWrapMode.Overflow;
                        while (itemTextDesc.preferredWidth > 0.975f * itemTextWidth)
                        {
                            // The first pass removes the four-character closing tag and two more
                            // characters; each pass then adds the ellipsis and the tag back,
                            // keeping the italic markup balanced.
                            itemTextDesc.text = itemTextDesc.text.Substring(0, itemTextDesc.text.Length - (6)) + TextUtils.ellipsisHorizontal + "</i>";
                        }
                    }

                    BoxCollider boxCol = itemImgObj.AddComponent<BoxCollider>();
                    // The hit box spans the row width plus two paddings and verticalStep in
                    // height. With verticalStep 0 it has no height, so the row cannot be clicked.
                    boxCol.size = new Vector3(scrollViewSize.x + 2 * padding, verticalStep, 1);
                    boxCol.center = new Vector3(scrollViewSize.x / 2, -verticalStep / 2 + 1.5f * padding, 0);

                    ButtonS cmp = itemImgObj.AddComponent<ButtonS>();
                    // The button id is the lesson's idx, which OnClick passes on to the
                    // subscriber.
                    cmp.Id = lessIdx;

                    cmp.SubscribeOnButtonClick(OnClickTextAsBtn);
                }

                // A positive verticalStep gives every row a fixed height; otherwise each row takes
                // its text height plus one padding.
                vOffset += verticalStep > 0 ? verticalStep : itemText.preferredHeight + padding;
            }

            // Five paddings of slack at the bottom let the last row scroll fully into view.
            vOffset += padding * 5;

            AddScroller(oTextsScrolled, scrollViewSize, true, true);
            scrollingHelper.UpdateContentSize(new Vector2(scrollViewSize.x, vOffset));
            scrollingHelper.SliderBtnOffset = sliderOffset;
            BoxCollider2D scrollerCollider = scrollingHelper.ScrollerCollider;
            scrollerCollider.size = new Vector3(scrollerCollider.size.x + sliderOffset, scrollerCollider.size.y);
            scrollerCollider.offset = new Vector3(sliderOffset / 2, scrollerCollider.offset.y);
            textCanvas.overrideSorting = true;
        }

        Action<int> OnClick;
        void OnClickTextAsBtn(int btnId)
        {
            // Clicks are dropped while the list is scrolling, so a drag that ends on a row does
            // not open it, and they are also dropped when no callback is set.
            if (OnClick != null && scrolling == false)
            {
                OnClick(btnId);
            }
        }
        
        /// <summary>
        /// Holds a single callback, so a new subscription replaces the previous one.
        /// </summary>
        public void SubscribeOnTextItemClick(Action<int> callback)
        {
            OnClick = callback;
        }

        /// <summary>
        /// Stacks one button per sprite from the top of the panel down, each labelled from imgNames
        /// at the same index; imgNames needs at least as many entries as buttonsImgs. The returned
        /// array is parallel to buttonsImgs and holds the ButtonS found on each instantiated
        /// prefab.
        /// </summary>
        public ButtonS[] AddButtonImgObjects(Sprite[] buttonsImgs, string[] imgNames)
        {
            GameObject oButtonImgScrolled = new GameObject("oButtonImgScrolled");

            RectTransform rcTrf = oButtonImgScrolled.AddComponent<RectTransform>();
            rcTrf.anchorMax = new Vector2(0.5f, 1);
            rcTrf.anchorMin = new Vector2(0.5f, 1);
            rcTrf.pivot = new Vector2(0.5f, 1);
            rcTrf.anchoredPosition = new Vector2(0.5f, 1);
            rcTrf.SetParent(transform);
            rcTrf.localPosition = new Vector3(scrollViewSize.x / 2, 0, baseZ - 1);
            float vOffset = 0;

            ButtonS[] buttonsComponents = new ButtonS[buttonsImgs.Length];

            GameObject buttonPrefab = (GameObject)Resources.Load("Prefabs/Tasks/Common/buttonUI");
            float itemTextWidth = scrollViewSize.x - padding * 2;

            for (int i = 0; i < buttonsImgs.Length; ++i)
            {
                GameObject itemImgObj = Instantiate(buttonPrefab);
                itemImgObj.name = "imgItem";
                itemImgObj.transform.SetParent(oButtonImgScrolled.transform);

                UnityEngine.UI.Image img = itemImgObj.GetComponent<UnityEngine.UI.Image>();
                img.sprite = buttonsImgs[i];
                Vector2 imgSize = itemImgObj.GetComponent<RectTransform>().sizeDelta;

                Vector3 itemImgObjPos = itemImgObj.transform.localPosition;
                itemImgObjPos.x = 0;
                itemImgObjPos.y = -padding - imgSize.y / 2 - vOffset;
                itemImgObjPos.z = -1;
                itemImgObj.transform.localPosition = itemImgObjPos;

                // The hit area is 20% larger than the image in each direction.
                itemImgObj.AddComponent<BoxCollider2D>().size = imgSize * 1.2f;
                buttonsComponents[i] = itemImgObj.GetComponent<ButtonS>();

                ISunText itemText = UTextCreate.CreateUiTextGO(itemImgObj, "Text");
                itemText.transf.localPosition = new Vector3(0,-55,-1);
                itemText.TextContainerSize = new Vector2((int)itemTextWidth, 40);
                itemText.FontSize(45, 25);
                itemText.SetShadow(Color.white, new Vector2());
                itemText.color = new Color(0.1f, 0.1f, 0.1f, 0.9f);
                itemText.text = imgNames[i];

                // Each button advances the next one by its image height plus 50 units for the
                // label below it plus one padding.
                vOffset += imgSize.y + 50 + padding;
            }
            return buttonsComponents;
        }
    }
}
