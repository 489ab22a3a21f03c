// DG
using DG.Tweening;

// System
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

// Unity
using UnityEngine;

// CyvibexPlayer
using Cyvibex.Common;
using Cyvibex.Controllers;
using Cyvibex.Handlers;
using Cyvibex.IO;
using Cyvibex.Models.Tasks;
using Cyvibex.Models.TaskParts;
using Cyvibex.Models.Results;
using Cyvibex.Utils;
using Cyvibex.TaskScripts.Common;
using Cyvibex.TaskScripts.FillBlanksWithImages;
using Dbg = Cyvibex.Utils.Dbg;

namespace Cyvibex.TaskScripts
{
    using static TaskUtils;
    using static ColorUtils;
    using static UTextCreate;
    using static Settings;
    using static CyvibexController;
    using static Cyvibex.Common.Features;
    using static TextUtils;
    using static Models.Results.LessonResult;


    public class TaskFillBlanksScript : TaskScript
    {
        private TaskMode taskMode;
        private TaskFillBlanks task;        
        /// <summary>
        /// Default colours for silhouettes, task text and blanks. SetAreas replaces each one with
        /// the area's own colour unless that colour is Color.clear.
        /// </summary>
        private Color iconSilhouettesColor = cyvibexColors[CyvibexColors.White];
        private string taskText = "";
        private Color taskTextColor = cyvibexColors[CyvibexColors.Black];
        private Color blankTextureColor = cyvibexColors[CyvibexColors.White];
        /// <summary>
        /// Unity multiplies all four colour components by 3, alpha included. SetAreas can replace
        /// this value with the "work2" area's item font colour.
        /// </summary>
        private Color blankTextColor = cyvibexColors[CyvibexColors.Black] * 3;
        /// <summary>
        /// Opening tag that shows the parenthesised hint letters inside a blank. SetAreas rebuilds
        /// it from blankTextColor, and ParseTaskText reads it when it builds the replacement
        /// strings, so SetAreas must run first.
        /// </summary>
        private string blankTextColorTag = ColorOpenTag + "#00000000>";
        /// <summary>
        /// Wraps the whole masked blank in the rendered text. SaveResult treats any currentText
        /// that still contains this tag as unfilled. UpdateText and SetPosHideBoxes remove it when
        /// they count character positions.
        /// </summary>
        private readonly string clearColorTag = ColorOpenTag + "#00000000>";
        private readonly Color itemTextColor = ColorUtils.HexToColor("#AD3C1E", "");
        /// <summary>
        /// Starting number of diamonds for each blank. Start overwrites it from settings, with a
        /// default of 3. A box whose score still equals this value earned full marks, which picks
        /// the bonus sound and the red score colour.
        /// </summary>
        private int scoreForRightAnswer = 1;
        /// <summary>
        /// Icon currently held by the pointer, or null when nothing is dragged. Update moves it to
        /// the pointer every frame, and several branches test it to block scrolling and the hint
        /// animation while a drag is in progress.
        /// </summary>
        private GameObject dragObj;
        /// <summary>
        /// Hide box that the current drop or lift acts on. It is set either by the nearest-box
        /// search on release or by clicking a filled box.
        /// </summary>
        private HideTextScript hbObj;
        private float dragPosZ;
        private Vector2 itemsSpacing = Vector2.zero;
        private Vector2 itemsPadding = Vector2.zero;
        private CustomParticles pEmitter;
        private ISunText taskTextMesh;
        private HideTextScript[] hideBoxes;
        private string bibleLinkColorStr = string.Empty;
        /// <summary>
        /// Icon that sat in a blank before a new drop replaced it, or -1 for none. OnDropAnswer
        /// shows it again and gives its counter back in AllowWrongAnswers mode.
        /// </summary>
        private int prevIcon = -1;
        private ItemAnim itemScrt;
        /// <summary>
        /// Task text split on '[' with each bracket's content removed. Segment i is the text in
        /// front of hide box i, and the last segment is the text after the final blank.
        /// </summary>
        private string[] textParts;
        private GameObject[] oIcons;
        /// <summary>
        /// Holds one entry for each entry of oIcons, at the same index. Each entry is the
        /// silhouette left in the icon's slot, and it carries the answer word, its accepted forms
        /// and the merged image index used for matching.
        /// </summary>
        private AnswerItem[] iconSilhouettes;
        private Vector2 workArea2Size;
        private bool bFlagStart;
        private bool bFlagHide;
        public Anchor itemsAlignment;
        private ScrollingHandler scroller;
        private bool isTextScrollable;
        private bool areaScrollable;
        /// <summary>
        /// Permutation from display position to index in mergedImages. Position i shows merged
        /// entry randomIndexes[i].
        /// </summary>
        private int[] randomIndexes;
        private FbImage[] mergedImages;
        private Vector3 iconsScale;
        private ISunText[] counters;
        /// <summary>
        /// A counter is shown only while its value is above this threshold.
        /// </summary>
        private int counterThreshold;
        private BubbleUI_Script helpBubble;
        /// <summary>
        /// Stays true for the frame after scrolling stops, through prevScrolling, so a press that
        /// ends a scroll does not also start a drag.
        /// </summary>
        private bool scrolling;
        private bool prevScrolling;

        private void Start()
        {
            // A null result stops setup here, before any area or texture loading is started.
            task = (TaskFillBlanks)InitCurrentTask();
            if(task == null) return;

            // Missing text only logs a warning. taskText then stays empty, so no bracket pairs are
            // found later and the task starts with no blanks.
            if (!string.IsNullOrEmpty(task.text)) taskText = task.text;
            else Debug.LogWarning("No task text!");

            if (task.fbImages == null)
            {
                Debug.LogWarning("task.fbImages == null");
                Quit();
                return;
            }

            if (task.fbImages.Length == 0)
            {
                Debug.LogWarning("No images!  task.fbImages.Length = 0");
                Quit();
                return;
            }

            pEmitter = CustomParticles.CreateInstance(transform, "Textures/Particle_smoke");
            pEmitter.PresetSmoke();

            // Low difficulty levels and the universal level use OnlyRightAnswers, where wrong
            // drops bounce back. Every other case keeps the enum default, AllowWrongAnswers, where
            // a wrong word stays in the blank.
            if (LevelOfDifficulty <= task.onlyRightAnswersLevelUpTo || IsUniversalLevel)
            {
                taskMode = TaskMode.OnlyRightAnswers;
            }

            counterThreshold = GetInt("fillblanksCounterTreshold", 1);
            scoreForRightAnswer = GetInt("fillblanksScore", 3);

            // Setup continues through callbacks: the areas go to SetAreas, SetAreas requests
            // textures, and the texture callback builds icons, blanks and text. Nothing in Update
            // runs until the base class reports the task ready.
            LoadTaskAreas(new TaskAreas(SetAreas));
        }

        private void SetAreas(Task.Area[] areasData, BoxCollider bkgCollider)
        {
            // The area named "work" holds the draggable icons and "work2" holds the text with
            // blanks. Other names are ignored.
            for (int i = 0; i < areasData.Length; i++)
            {
                if (areasData[i].name == "work")
                {
                    iconSilhouettesColor = areasData[i].itemsBgColor != Color.clear ?
                        areasData[i].itemsBgColor :
                        iconSilhouettesColor;

                    // Spacing is a percentage of screen size; for example, a value of 2 on a
                    // screen 1000 units wide gives 20 units.
                    itemsSpacing = new Vector2(
                        ScreenWidth / 100f * areasData[i].itemsSpacing.x,
                        ScreenHeight / 100f * areasData[i].itemsSpacing.y);
                    itemsPadding = new Vector2(
                        ScreenWidth / 100f * areasData[i].itemsPadding.x,
                        ScreenWidth / 100f * areasData[i].itemsPadding.y);
                    itemsAlignment = areasData[i].itemsAlignment;
                    // Zero values fall back to the shared padding, with half of it used as the
                    // inner padding.
                    if (itemsSpacing == Vector2.zero) itemsSpacing = padding * Vector2.one;
                    if (itemsPadding == Vector2.zero) itemsPadding = padding * Vector2.one / 2;
                }
                else if (areasData[i].name == "work2")
                {
                    taskTextColor = areasData[i].fontColor != Color.clear ?
                        areasData[i].fontColor :
                        taskTextColor;

                    blankTextureColor = areasData[i].itemsBgColor != Color.clear ?
                        areasData[i].itemsBgColor :
                        blankTextureColor;

                    blankTextColor = areasData[i].itemsFontColor != Color.clear ?
                        areasData[i].itemsFontColor :
                        blankTextColor;

                    blankTextColorTag = ColorOpenTag + ColorToHex(
                        blankTextColor, true) + ">";

                    bibleLinkColorStr = areasData[i].itemsFontEffectColor != Color.clear ?
                        ColorToHex(areasData[i].itemsFontEffectColor, true) :
                        string.Empty;

                    areaScrollable = areasData[i].isScrollable;

                    // The text object must be created after taskTextColor is set in this same
                    // branch, because CreateTextWithBlank applies that colour at creation.
                    CreateTextWithBlank(oWorkArea2,
                        AnhorToTextUiAnhor(areasData[i].itemsAlignment));
                }
            }

            // Paths keep the order of task.fbImages, so textures[i] in the callback belongs to
            // fbImages[i].
            string[] fbImagesPaths = new string[task.fbImages.Length];
            for (int i = 0; i < task.fbImages.Length; i++)
            {
                fbImagesPaths[i] = task.fbImages[i].imagePath;
            }
            Storage.GetTextures(fbImagesPaths, TexturesLoaded);
        }
        
        private void CreateTextWithBlank(GameObject parentObj, TextAnchor textAnchor)
        {
            BoxCollider bC = parentObj.GetComponent<BoxCollider>();
            if (bC == null)
            {
                Debug.LogWarning("Parent must have BoxCollider!, quitting.");
                Quit();
                return;
            }
            // The collider's size is kept as the text layout area for UpdateText and scrolling.
            // The collider is then removed so it does not catch raycasts meant for blanks.
            // UpdateText adds a BoxCollider2D if the text needs scrolling.
            workArea2Size = new Vector2(bC.size.x, bC.size.y);
            DestroyImmediate(parentObj.GetComponent<BoxCollider>());

            taskTextMesh = CreateUiTextGO(oWorkArea2, "textWithBlanks", true);
            taskTextMesh.color = taskTextColor;
            taskTextMesh.FontSize(40, 30);
            taskTextMesh.lineSpacing = defaultFontLineSpacing * 1f;
            taskTextMesh.Pivot = new Vector2(0.5f, 0.5f);
            // In Unity's TextAnchor the row changes every three values, so the remainder keeps the
            // horizontal part and forces the upper row. For example, MiddleRight (5) becomes
            // UpperRight (2).
            taskTextMesh.alignment = (TextAnchor)((int)textAnchor % 3);
            taskTextMesh.transf.SetParent(oWorkArea2.transform);
            taskTextMesh.transf.localPosition = new Vector3(0, 0, -2);

            // Under STM the container is narrowed to 95 percent of the padded width. UpdateText
            // applies the same rule when it resizes the container.
            if (isSTM)
            {
                taskTextMesh.TextContainerSize = new Vector2(
                    (int)(workArea2Size.x - padding * 2) * 0.95f,
                    (int)(workArea2Size.y - padding * 2));
            }
            else
            {
                taskTextMesh.TextContainerSize = new Vector2(
                    (int)(workArea2Size.x - padding * 2),
                    (int)(workArea2Size.y - padding * 2));
            }
        }

        private void TexturesLoaded(Texture2D[] textures)
        {
            SetTaskIconsInArea(oWorkArea, textures);
        }

        private void SetTaskIconsInArea(GameObject parentArea, Texture2D[] textures)
        {
            BoxCollider bCArea = parentArea.GetComponent<BoxCollider>();
            if (bCArea == null)
            {
                Debug.LogWarning("Parent must have BoxCollider!, quitting.");
                Quit();
                return;
            }
            Vector2 upAreaSize = bCArea.size;

            /////////////////////////
            var aFbImages = new List<FbImage>();
            var aoTextures = new List<Texture2D>();
            int i = 0;
            // Merges entries that name the same answer: the words are equal ignoring case, or
            // either entry's forms list contains the other's word. Only the first entry of a group
            // keeps its texture and becomes an icon.
            while (i < task.fbImages.Length)
            {
                int idx = aFbImages.FindIndex(im => string.Equals(im.word, task.fbImages[i].word,
                    StringComparison.OrdinalIgnoreCase) ||
                    CheckForms(im.wordForms, task.fbImages[i].word) ||
                    CheckForms(task.fbImages[i].wordForms, im.word));
                if (idx < 0 && !string.IsNullOrEmpty(task.fbImages[i].word))
                {
                    aFbImages.Add(task.fbImages[i]);
                    aoTextures.Add(textures[i]);
                }
                //merge repeating images
                else if (task.fbImages[i].wordForms != null)
                {
                    // A later duplicate's forms are joined onto the first entry's forms with
                    // Union, which drops repeats. For example, {cat, cats} with {cats, kitty}
                    // gives {cat, cats, kitty}.
                    FbImage prevFbImage = aFbImages[idx];
                    if (prevFbImage.wordForms == null)
                        prevFbImage.wordForms = new string[0];
                    aFbImages[idx].wordForms =
                        aFbImages[idx].wordForms.Union(task.fbImages[i].wordForms).ToArray();
                }
                ++i;
            }
            /////////////////////////
            mergedImages = aFbImages.ToArray();

            //--- INIT GLOBAL TASK DATA ---

            int iconsCount = aFbImages.Count;
            oIcons = new GameObject[iconsCount];
            var vToFit = new Vector2[iconsCount];
            var oTexturesTemp = new Texture2D[iconsCount];
            string[] strWordsTemp = new string[iconsCount];

            randomIndexes = RandomInt(iconsCount);
            string[] allFoundWords = new string[iconsCount];

            for (int i1 = 0; i1 < iconsCount; i1++)
            {
                allFoundWords[i1] = aFbImages[randomIndexes[i1]].word;
                // Spaces become non-breaking spaces, the same change ParseTaskText makes to
                // bracket contents. This keeps sprite names and item text comparable with blank
                // text.
                strWordsTemp[i1] = allFoundWords[i1].Replace(' ', '\u00A0');
                oTexturesTemp[i1] = aoTextures[randomIndexes[i1]];
            }

            iconSilhouettes = new AnswerItem[iconsCount];

            //--- CREATE ICON OBJECTS ---

            var aTexForFBCollection = new List<Texture2D>();
            var aNamesForFBCollection = new List<string>();
            // Each icon adds two sprites to the collection: a silhouette named with "_sil" and the
            // picture under the plain word. UpdateSilhouette later switches between these names.
            for (i = 0; i < iconsCount; i++)
            {
                strWordsTemp[i] = strWordsTemp[i].Replace(hyphenSoft.ToString(), "");
                var sil = GenerateSilhouette(oTexturesTemp[i]);
                aTexForFBCollection.Add(sil);
                aNamesForFBCollection.Add(strWordsTemp[i] + "_sil");

                aTexForFBCollection.Add(oTexturesTemp[i]);
                aNamesForFBCollection.Add(strWordsTemp[i]);
            }
            var frameCollection = SpriteCollectionUtils.CreateCollection(
                aTexForFBCollection.ToArray(),
                aNamesForFBCollection.ToArray(),
                false, true);
            frameCollection.AddComponent<Rigidbody>().isKinematic = true;
            SpriteCollectionUtils.SetCreatedCollection(parentArea);

            SunSprite sampleIconObj = SunSprite.CreateSpriteFromCollection("Item",
                transform, new Vector2(200, 100), "FrameCollection", "WoodenCube128", true);
            Rigidbody rIgS = sampleIconObj.gameObject.AddComponent<Rigidbody>();
            rIgS.useGravity = false;
            rIgS.isKinematic = true;

            // The last icon of each kind reuses its template instead of a clone. These flags
            // record whether that happened, so an unused template is destroyed afterwards.
            bool bComparingWhole = false;
            bool bComparingHalf = false;
            float fMaxHeight=0;
            ///--------
            for (i = 0; i < iconsCount; i++)
            {
                vToFit[i] = oTexturesTemp[i] != null
                    ? new Vector2(oTexturesTemp[i].width, oTexturesTemp[i].height)
                    : Vector2.zero;
                // A missing texture or one at most 4 pixels wide turns the icon into a text tile:
                // the word is drawn on the wooden cube sprite instead of a picture.
                if (oTexturesTemp[i] == null || oTexturesTemp[i].width <= 4)
                {
                    if (i == iconsCount - 1)
                    {
                        bComparingWhole = true;
                        oIcons[i] = sampleIconObj.gameObject;
                    }
                    else
                    {
                        oIcons[i] = Instantiate(sampleIconObj.gameObject);
                    }
                    ISunText textObj = CreateUiTextGO(oIcons[i], "letterT", true);
                    textObj.color = itemTextColor;
                    // The container is first given a generous bound so preferredWidth and
                    // preferredHeight can be measured, then shrunk to the measured size plus
                    // padding.
                    textObj.TextContainerSize = new Vector2(upAreaSize.x / 1.9f - padding,
                        upAreaSize.y / 2.4f);
                    textObj.FontSize(40, 10);
                    textObj.text = allFoundWords[i];
                    textObj.TextContainerSize = new Vector2(textObj.preferredWidth + padding,
                        textObj.preferredHeight + padding);
                    textObj.transf.localPosition = new Vector3(0, 0, -0.1f);
                    // This texture only records the tile's size, plus the "_text" name, which
                    // later marks the icon as text-only.
                    oTexturesTemp[i] = new Texture2D(
                        (int)(textObj.TextContainerSize.x + padding),
                        (int)(textObj.TextContainerSize.y + padding));

                    vToFit[i].y = oTexturesTemp[i].height;
                    // The width is at least the height, so short words still get a square-ish
                    // tile. For example, text 30 wide plus padding 10 gives 40, which is under a
                    // height of 60, so the width becomes 60 and then gains two paddings.
                    vToFit[i].x = (textObj.preferredWidth + padding < oTexturesTemp[i].height)
                        ? oTexturesTemp[i].height
                        : textObj.preferredWidth + padding;
                    vToFit[i].x += padding * 2;
                    oIcons[i].GetComponent<SunSprite>().Size = new Vector2(
                        vToFit[i].x - padding, textObj.TextContainerSize.y * 1.25f);
                    oIcons[i].GetComponent<BoxCollider>().size = new Vector3(vToFit[i].x,
                        textObj.TextContainerSize.y * 1.25f, 1);
                    oTexturesTemp[i].name = "_text";
                }
                else
                {
                    if (i == oIcons.Length - 1)
                    {
                        bComparingHalf = true;
                        oIcons[i] = frameCollection;
                    }
                    else
                        oIcons[i] = Instantiate(frameCollection);

                    oIcons[i].transform.SetParent(transform);
                    oIcons[i].transform.localPosition = Vector3.zero;

                    oIcons[i].GetComponent<tk2dBaseSprite>().SetSprite(strWordsTemp[i]);
                    Vector3 defaultSizeFrame =
                        oIcons[i].GetComponent<tk2dBaseSprite>().GetBounds().size;
                    Vector3 sizeFrame = new Vector3(vToFit[i].x, vToFit[i].y, 1);

                    // One uniform scale fits the sprite's default bound width to the texture
                    // width, and the collider takes the texture's full size.
                    float scaleF = vToFit[i].x / defaultSizeFrame.x;
                    oIcons[i].GetComponent<tk2dBaseSprite>().scale = new Vector3(scaleF, scaleF, 1);
                    oIcons[i].GetComponent<BoxCollider>().size = sizeFrame;
                }

                // vToFit is set back to the texture size here, and fMaxHeight tracks the tallest
                // icon for the uniform row height below.
                vToFit[i] = new Vector2(oTexturesTemp[i].width, oTexturesTemp[i].height);
                if (vToFit[i].y > fMaxHeight) fMaxHeight = vToFit[i].y;

                // Trigger box named "check", 30 deep and shifted forward along z, attached to each
                // icon.
                var icoColl = new GameObject("check").AddComponent<BoxCollider>();
                icoColl.size = new Vector3(vToFit[i].x, vToFit[i].y, 30);
                icoColl.center = new Vector3(0, 0, icoColl.size.z / 2f);
                icoColl.isTrigger = true;
                icoColl.transform.SetParent(oIcons[i].transform);
                icoColl.transform.localPosition = Vector3.zero;

                ItemAnim iAoI = oIcons[i].AddComponent<ItemAnim>();
                // isMarked is true for picture icons and false for text tiles. UpdateSilhouette
                // and the hint bubble choose their behaviour from it.
                iAoI.isMarked = oTexturesTemp[i].name != "_text";
                iAoI.text = strWordsTemp[i].Replace(hyphenSoft.ToString(), "");
            }
            if (!bComparingWhole) Destroy(sampleIconObj.gameObject);
            if (!bComparingHalf) Destroy(frameCollection);

            ///------------
            for (int i1 = 0; i1 < iconsCount; i1++)
            {
                // Every slot gets the height of the tallest icon, so icons line up in even rows
                // when SetObjsInArea places them.
                vToFit[i1].y = fMaxHeight;
            }

            // Icons are laid out under the name "Item". Update only starts a drag when the hit
            // collider's name begins with "Item".
            SetObjsInArea(
                oIcons,
                "Item",
                vToFit,
                parentArea,
                itemsSpacing,
                itemsPadding,
                itemsAlignment);

            for (int i1 = 0; i1 < iconsCount; i1++)
            {
                if (oTexturesTemp[i1].name != "_text")
                {
                    // Picture icons get a clone that shows the "_sil" sprite at the same scale,
                    // tinted with iconSilhouettesColor.
                    iconSilhouettes[i1] =
                    Instantiate(oIcons[i1]).AddComponent<AnswerItem>();
                    iconSilhouettes[i1].transform.SetParent(oIcons[i1].transform.parent);
                    iconSilhouettes[i1].transform.localPosition = new Vector3(0, 0, -0.1f);
                    iconSilhouettes[i1].transform.localScale = oIcons[i1].transform.localScale;

                    tk2dBaseSprite sprite = iconSilhouettes[i1].GetComponent<tk2dBaseSprite>();
                    sprite.SetSprite(strWordsTemp[i1] + "_sil");
                    sprite.scale = oIcons[i1].GetComponent<tk2dBaseSprite>().scale;
                    sprite.color = iconSilhouettesColor;
                }
                else
                {
                    // Text tiles get a translucent grey clone with faded text. Sorting overrides
                    // are set on both clone and icon so their canvases layer correctly.
                    iconSilhouettes[i1] =
                    Instantiate(oIcons[i1]).AddComponent<AnswerItem>();
                    iconSilhouettes[i1].transform.SetParent(oIcons[i1].transform.parent);
                    iconSilhouettes[i1].GetComponent<tk2dBaseSprite>().color =
                        new Color(0.5f, 0.5f, 0.5f, 0.25f);
                    iconSilhouettes[i1].GetComponentInChildren<ISunText>().color =
                        new Color(1, 1, 1, 0.25f);
                    iconSilhouettes[i1].GetComponentInChildren<ISunText>().canvasOverrideSorting =
                        true;
                    oIcons[i1].GetComponentInChildren<ISunText>().canvasOverrideSorting = true;
                }
                iconSilhouettes[i1].name = "silhouette_" + i1;
                // The silhouette records its icon, the merged word and forms, and the merged
                // index. Every later answer check reads the word and forms from here.
                iconSilhouettes[i1].targetTrfm = oIcons[i1].transform;
                iconSilhouettes[i1].word = aFbImages[randomIndexes[i1]].word;
                iconSilhouettes[i1].wordForms = aFbImages[randomIndexes[i1]].wordForms;
                iconSilhouettes[i1].idx = randomIndexes[i1];

                // The silhouette loses its collider so raycasts reach the icon above it. The z
                // offset of +2 places it behind the icon.
                Destroy(iconSilhouettes[i1].GetComponent<BoxCollider>());

                Vector3 silPos = oIcons[i1].transform.localPosition;
                silPos.z += 2;
                iconSilhouettes[i1].transform.localPosition = silPos;
            }

            ///--
            var regex = new Regex(@"\[[^\]]+\]");
            int hideBoxCount = regex.Matches(taskText).Count;
            CurrentTask.AnswerStarsCount = hideBoxCount;

            var hbSize = new Vector2(100, 50);
            SunSprite hideBoxObj = SunSprite.CreateSpriteFromCollection("HideboxSprite", transform, hbSize, "ButtonIconCollection", "circleR40",
                true, false, 0.5f, hbSize.y / 240f);
            hideBoxObj.transform.localPosition = Vector3.zero;
            hideBoxObj.Color = blankTextureColor;
            hideBoxes = new HideTextScript[hideBoxCount];

            if (hideBoxes != null && hideBoxes.Length > 0)
            {
                for (i = 0; i < hideBoxCount; i++)
                {
                    // The last hide box reuses the template object and the others are clones, all
                    // parented to the text area.
                    hideBoxes[i] = i == hideBoxCount - 1
                        ? hideBoxObj.gameObject.AddComponent<HideTextScript>()
                        : Instantiate(hideBoxObj.gameObject, new Vector3(1, 0, 0), Quaternion.identity)
                        .AddComponent<HideTextScript>();
                    hideBoxes[i].transform.SetParent(oWorkArea2.transform);
                    hideBoxes[i].name = "HideBox";
                }
                // Text parsing and layout run only when at least one blank exists. SetTask runs in
                // both cases.
                InitTaskText();
            }
            else
            {
                Dbg.LogDevWarning("Bracket pairs count  is null, the Task not init!",
                    "No paired brackets", CurrentTask.taskId.ToString(), true);
            }
            SetTask();
        }

        private void InitTaskText()
        {
            foreach (var item in oIcons)
            {
                itemScrt = item.GetComponent<ItemAnim>();
                // Every icon returns to its start position and is shown. iconsScale ends up
                // holding the last icon's scale, which CreateCounters uses to place every counter.
                item.transform.localPosition = itemScrt.startPosition;
                item.GetComponent<Renderer>().enabled = true;

                iconsScale = item.transform.localScale;
                Transform childObj = item.transform.GetChild(0);
                if (childObj != null && childObj.GetComponent<ISunText>() != null)
                    childObj.GetComponent<ISunText>().Visible = true;
            }

            ParseTaskText();
        }

        /// <summary>
        /// 1) Parse task text; 
        /// 2) Add HideTask scripts to hideBoxes.
        /// </summary>
        private void ParseTaskText()
        {
            // For example, "A [b(c)] d [e]" splits into "A ", "b(c)] d " and "e]". The first
            // segment has no ']' and yields no box. Each later segment yields box k and is reduced
            // to its text after the ']'.
            textParts = taskText.Split('[');
            int k = 0;
            for (int i = 0; i < textParts.Length; i++)
            {
                int j = textParts[i].IndexOf("]");
                if (j > -1)
                {
                    HideTextScript hts = hideBoxes[k];

                    //Correct and mask text
                    string maskedText = textParts[i].Substring(0, j)
                        .Replace(' ', '\u00A0').Replace(hyphenSoft.ToString(), "");
                    string leftText, rightText;
                    rightText = textParts[i].Substring(j + 1, textParts[i].Length - j - 1);
                    leftText = textParts[i].Substring(0, j);
                    textParts[i] = textParts[i].Replace(leftText + "]", "");

                    int pos1 = maskedText.IndexOf("(");
                    int pos2 = maskedText.IndexOf(")");
                    // With a parenthesised part, maskText keeps the parentheses and correctText
                    // drops them, so "b(c)" gives mask "b(c)" and answer "bc". Without parentheses
                    // the mask is empty and the whole content is the answer.
                    if (pos1 >= 0 && pos2 > pos1)
                    {
                        hts.maskText = leftText.Replace(' ', '\u00A0')
                            .Replace(hyphenSoft.ToString(), "");
                        hts.correctText = hts.maskText.Replace("(", "").Replace(")", "");
                    }
                    else
                    {
                        hts.maskText = string.Empty;
                        hts.correctText = leftText.Replace(' ', '\u00A0')
                            .Replace(hyphenSoft.ToString(), "");
                    }

                    // The masked blank is wrapped in the clear tag. Each "(" opens the blank text
                    // colour and each ")" closes it, so only parenthesised letters show as a hint.
                    // "b(c)" becomes clear tag, "b", blank tag, "c", then two closing tags.
                    string replaceStr = clearColorTag + maskedText
                        .Replace("(", blankTextColorTag).Replace(")", ColorCloseTag) + ColorCloseTag;

                    // replacementText is kept so a blank can be emptied again after a wrong or
                    // lifted answer. currentText changes as answers are dropped.
                    hts.replacementText = replaceStr;
                    hts.currentText = replaceStr;
                    hts.selfIdx = k;
                    hts.textFromLeft = textParts[k];
                    hts.textFromRight = rightText;
                    hts.score = scoreForRightAnswer;
                    ++k;
                }
            }//end of for (i)...

            // LoadResult must follow parsing, because it compares saved fills with correctText.
            // CreateCounters comes last so its counts include the restored answers.
            LoadResult();
            UpdateText();
            CreateCounters();

            // Scrolls to the first blank that is not done, if it lies outside the visible area.
            foreach (var hb in hideBoxes)
            {
                if (!hb.isDone)
                {
                    ScrollToHideBox(hb.selfIdx);
                    break;
                }
            }
        }

        private void CreateCounters()
        {
            // One counter per icon. Only an empty icon set makes this return early.
            counters = new ISunText[oIcons.Length];
            if (counters == null || counters.Length == 0) return;
            var counterSize = new Vector2(30, 30);
            SunSprite sampleSS = SunSprite.CreateSpriteFromCollection("Counter", oWorkArea.transform, counterSize, "ButtonIconCollection", "circleR40",
                false, false, 0, counterSize.x / 80f);
            SunSprite sampleBG = Instantiate(sampleSS.gameObject, sampleSS.transform.position + new Vector3(0, 0, -0.1f), new Quaternion(), sampleSS.transform).GetComponent<SunSprite>();
            sampleBG.Color = cyvibexColors[CyvibexColors.Red];
            sampleBG.transform.localScale *= 0.85f;
            ISunText sampleCounter = CreateUiTextGO(sampleSS.gameObject, "Text", true);
            sampleCounter.TextContainerSize = counterSize;
            sampleCounter.FontSize(30, 15);
            sampleCounter.transf.localPosition = new Vector3(0, 0, -1.5f);
            for (int i = 0; i < oIcons.Length; i++)
            {
                Vector2 upAreaSize = oIcons[i].GetComponent<BoxCollider>().size;
                // The last counter reuses the template and the others are clones.
                GameObject counter = i != oIcons.Length - 1 ? Instantiate(sampleSS.gameObject) : sampleSS.gameObject;
                counter.transform.SetParent(oWorkArea.transform);
                Vector3 pos = oIcons[i].transform.localPosition;
                pos.z -= 3;
                // Places the counter at the icon's lower-right corner. For example, a scale of 1
                // with an icon 130 wide moves it right by (130 - 30) / 2 = 50.
                pos.x += (iconsScale.x * upAreaSize.x - counterSize.x) / 2;
                pos.y -= (iconsScale.y * upAreaSize.y - counterSize.y) / 2;
                counter.transform.localPosition = pos;
                counter.name = "Counter_" + i;
                counters[i] = counter.GetComponentInChildren<ISunText>();
                counters[i].transf.localPosition = new Vector3(0, 0, -1.5f);
                // The counter shows how many blanks still need this icon. An icon that matches no
                // blank at all still shows 1, and negative values are clamped to 0.
                HowManyAnswersLeft(iconSilhouettes[i], out int used, out int total);
                int wordsLeft = total - used;

                if (used == 0 && wordsLeft == 0) wordsLeft = 1;
                if (wordsLeft < 0) wordsLeft = 0;

                counters[i].text = wordsLeft.ToString();
                // Counters at or below the threshold start hidden at zero scale. With a threshold
                // of 1, only icons that still have two or more uses left show their number.
                if (wordsLeft > counterThreshold)
                {
                    counters[i].transf.parent.localScale = Vector3.one;
                }
                else
                {
                    counters[i].transf.parent.localScale = Vector3.zero;
                }
            }
        }

        private int IncrementCounter(int index, int increment)
        {
            // This method returns 1 when there are no counters. If the text does not parse,
            // TryParse sets the value to 0 and the text is left unchanged.
            int counterValue = 1;
            if (counters == null || counters.Length == 0) return counterValue;
            if (int.TryParse(counters[index].text, out counterValue))
            {
                counters[index].text = (counterValue + increment).ToString();
            }

            // Crossing the threshold upward, for example from 1 to 2 with a threshold of 1, pops
            // the counter in with an elastic tween. Crossing it downward plays a short tween and
            // then shrinks the counter to zero.
            if (counterValue == counterThreshold && counterValue + increment > counterThreshold)
            {
                if (DOTween.IsTweening(counters[index].transf.parent))
                    DOTween.Kill(counters[index].transf.parent);
                counters[index].transf.parent.DOScale(Vector3.one, 0.35f).SetEase(Ease.OutElastic);
            }
            else if (counterValue > counterThreshold && counterValue + increment == counterThreshold)
            {
                if (DOTween.IsTweening(counters[index].transf.parent))
                    DOTween.Kill(counters[index].transf.parent);
                counters[index].transf.parent.DOScale(Vector3.one, 0.5f).
                    OnComplete(()=>counters[index].transf.parent.DOScale(Vector3.zero, PERCENT_WIDTH_TO_MOVE_IN));
            }

            // The new value goes back to the caller, and Update passes it to UpdateSilhouette to
            // choose picture or silhouette.
            return counterValue + increment;
        }

        /// <summary>
        /// Update the task text and shift HideBox positions
        /// </summary>
        private void UpdateText()
        {
            string finalString = string.Empty;

            // This loop assumes every '[' segment produced one hide box, so textParts has one more
            // entry than hideBoxes. Each box's firstCharPosIdx is the visible length before it,
            // counted without colour tags and braces.
            for (int i = 0; i < textParts.Length; i++)
            {
                if (i < textParts.Length - 1)
                {
                    finalString += textParts[i];
                    string strWithoutTags = finalString
                        .Replace(blankTextColorTag, string.Empty)
                        .Replace(clearColorTag, string.Empty)
                        .Replace(ColorCloseTag, string.Empty)
                        .Replace("{", string.Empty)
                        .Replace("}", string.Empty);
                    hideBoxes[i].firstCharPosIdx = strWithoutTags.Length;
                    // A finished box always shows its correct text, and any other box shows its
                    // current text.
                    finalString += hideBoxes[i].isDone ?
                        hideBoxes[i].correctText : hideBoxes[i].currentText;
                }
                else if(textParts[i] != " ")
                {
                    finalString += textParts[i];
                }
            }

            taskTextMesh.TextLinkColor = bibleLinkColorStr;
            taskTextMesh.NotBoxColliderForAllTextOnTextLink = true;
            taskTextMesh.text = finalString;
            // The mesh must update before preferredHeight is read, because the container height
            // and scroll decision below depend on it.
            taskTextMesh.ForceMeshUpdate();

            int minFontSize = 15;

            int availableSpace = (int)(workArea2Size.y - padding * 2);
            if (isSTM)
            {
                taskTextMesh.TextContainerSize = new Vector2(
                    (int)(workArea2Size.x - padding * 2) * 0.95f,
                    taskTextMesh.preferredHeight);
            }
            else
            {
                taskTextMesh.TextContainerSize = new Vector2(
                    (int)(workArea2Size.x - padding * 2), taskTextMesh.preferredHeight);
            }
            taskTextMesh.Pivot = new Vector2(0.5f, 1);
            taskTextMesh.transf.localPosition = new Vector3(
                0, workArea2Size.y / 2f, -2);

            // The text scrolls when it overflows by more than six paddings, or by any amount when
            // the area is marked scrollable. For example, with padding 10, an area 500 tall and
            // text 530 tall, delta is -50, which is within -60, so the font shrinks instead.
            var minDelta = 6 * padding;
            float delta = workArea2Size.y - padding*2 - taskTextMesh.preferredHeight;
            isTextScrollable = (delta < -minDelta) || (areaScrollable && delta < 0);

            if (!isTextScrollable && delta < 0)
            {
                // The font shrinks one size per pass until the text fits or the size reaches 15.
                // The f counter limits the loop to the starting font size.
                for (float f = taskTextMesh.fontSize; taskTextMesh.preferredHeight > availableSpace && f > minFontSize; f--)
                {
                    taskTextMesh.FontSize((int)taskTextMesh.fontSize - 1);
                    taskTextMesh.ForceMeshUpdate();
                }
            }
            else if (isTextScrollable && scroller == null)
            {
                var trPos = oWorkArea2.transform.position;
                trPos.z = -5; // the scroll controller must be higher than the hideBox and the letter
                oWorkArea2.transform.position = trPos;
                var boxCollider = oWorkArea2.AddComponent<BoxCollider2D>();
                boxCollider.size = workArea2Size;

                var scrollingHelper = oWorkArea2.AddComponent<ScrollingHelper>();
                scroller = scrollingHelper.SetScrollController(DirectionMode.Vertical, workArea2Size,
                    true, false, padding);
                scrollingHelper.ShowLines(true, false, taskTextColor * new Vector4(1, 1, 1, 0.6f));
            }
            // Hide boxes are positioned only after the final text and font size are set, since
            // their bounds come from the rendered characters.
            SetPosHideBoxes();
        }

        /// <summary>
        /// Set the HideBox position to the position of the skip (blank space)
        /// </summary>
        private void SetPosHideBoxes()
        {
            // wasPos is the running character index of the current blank. STM searches the
            // hyphenated text for each blank's visible text. Otherwise the index is built from
            // text lengths, with tags included.
            string parsedText = isSTM
                ? taskTextMesh.GetHyphenedText()
                : taskTextMesh.GetParsedText();
            taskTextMesh.SetCharsInfo();

            int wasPos = 0;
            int clearColorTagLen = clearColorTag.Length;
            int colorCloseTagLen = ColorCloseTag.Length;
            foreach (var hb in hideBoxes)
            {
                var strToFind = hb.currentText
                    .Replace(blankTextColorTag, "")
                    .Replace(clearColorTag, "")
                    .Replace(ColorCloseTag, "");
                // Outside STM the clear tag's characters count in the index, so the blank's first
                // visible character lies one tag length further on.
                bool isClear = hb.currentText.IndexOf(clearColorTag) >= 0 && !isSTM;

                if (isSTM)
                    wasPos = parsedText.IndexOf(strToFind, wasPos, StringComparison.Ordinal);
                else
                {
                    if (hb.textFromLeft.IndexOf('{') > -1)
                    {
                        wasPos += hb.textFromLeft.Length - 2 + Controllers.TextLinkObjsController.linkTagLength;
                    }
                    else
                    {
                        wasPos += hb.textFromLeft.Length;
                    }
                }

                if (!hb.isDone)
                {
                    float hitAreaWidth = 0;
                    int hbWordStartPos = wasPos;
                    if (isClear)
                        hbWordStartPos += clearColorTagLen;
                    int hbWordEndPos = hbWordStartPos;
                    // Without a mask the box spans the visible text. With a mask, each '(' and ')'
                    // advances the end by a tag length and every other character by one.
                    if (string.IsNullOrEmpty(hb.maskText))
                    {
                        hbWordEndPos = hbWordStartPos + strToFind.Length;
                    }
                    else
                    {
                        if (hb.maskText.IndexOf('(') == 0)
                            hbWordStartPos += clearColorTagLen;
                        foreach (char chr in hb.maskText)
                        {
                            if (chr == '(') hbWordEndPos += clearColorTagLen;
                            else if (chr == ')') hbWordEndPos += colorCloseTagLen;
                            else ++hbWordEndPos;
                        }
                    }

                    var hbBounds = taskTextMesh.GetPhraseBounds(hbWordStartPos, hbWordEndPos);
                    // The box is sized and centred on the rendered span, slightly wider and 15
                    // percent taller than the text.
                    hb.Size = new Vector2(hitAreaWidth + hbBounds.size.x + padding * PERCENT_WIDTH_TO_MOVE_IN,
                        hbBounds.size.y * 1.15f);
                    hb.Color = blankTextureColor;

                    hb.transform.localPosition = new Vector3(hbBounds.center.x, hbBounds.center.y,
                        taskTextMesh.transf.localPosition.z + 0.01f);

                    //dot-bar
                    if (!hb.isDotsReady && taskMode == TaskMode.OnlyRightAnswers)
                    {
                        int tagOpenPos = clearColorTagLen;
                        int tagClosePos = hb.currentText.IndexOf(blankTextColorTag, tagOpenPos);
                        Vector2 dotSize = new Vector2(1, 1) * hb.Size.y * 0.25f;
                        int hasLen;
                        do
                        {
                            int hasPos = tagOpenPos;
                            hasLen = tagClosePos < 0
                                ? hb.currentText.Length - colorCloseTagLen
                                : tagClosePos;
                            var wordBounds = taskTextMesh.GetPhraseBounds(wasPos + hasPos, wasPos + hasLen);
                            float deltaX = wordBounds.center.x - hbBounds.center.x;
                            int lenX = hasLen - hasPos;
                            // Each run is split into equal steps. Dot i sits at the run's left
                            // edge plus (i + 0.5) steps, offset by the run centre's distance from
                            // the box centre.
                            float stepX = wordBounds.size.x / lenX;
                            var dotObjects = new SunSprite[lenX];
                            for (int i = 0; i < lenX; i++)
                            {
                                if (!IsSpaceMark(hb.correctText[i]))
                                {
                                    dotObjects[i] = SunSprite.CreateSpriteFromCollection("Dot",
                                    transform, dotSize, "ButtonIconCollection", "circleR40",
                                    false, false, 0, dotSize.x / 80f);
                                    dotObjects[i].Color = blankTextColor;
                                    dotObjects[i].transform.SetParent(hb.transform);
                                    dotObjects[i].transform.localPosition =
                                        new Vector3(-wordBounds.size.x / 2 + deltaX + stepX / 2 + i * stepX,
                                    -dotSize.y / 4, -0.05f);
                                }
                            }

                            tagOpenPos = hb.currentText.IndexOf(ColorCloseTag, tagClosePos + clearColorTagLen) + colorCloseTagLen;
                            tagClosePos = hb.currentText.IndexOf(blankTextColorTag, tagOpenPos);

                        } while (hasLen < hb.currentText.Length - colorCloseTagLen);
                    }

                    // The score diamond is created once per box and moved above the box after
                    // every layout.
                    FBScoreDiamond fBScoreDiamond = hb.GetComponent<FBScoreDiamond>();
                    if (fBScoreDiamond == null)
                    {
                        fBScoreDiamond = hb.gameObject.AddComponent<FBScoreDiamond>();
                        fBScoreDiamond.Init(new Vector2(hb.Size.y*2.4f, hb.Size.y*0.8f), hb.score);
                    }
                    fBScoreDiamond.bg.transform.localPosition = new Vector3(0, hb.Size.y/2, -5);

                    hb.isDotsReady = true;
                }
                else
                {
                    // Finished boxes are hidden, but their text still advances wasPos.
                    hb.gameObject.SetActive(false);
                }

                wasPos += hb.currentText.Length;
            }//end foreach
        }

        private bool OnDropAnswer(int hbIdx, bool isCorrect)
        {
            // In AllowWrongAnswers mode the icon pushed out of this blank is shown again and gets
            // its counter back.
            if (taskMode == TaskMode.AllowWrongAnswers)
            {
                if (prevIcon > -1)
                {
                    SetAnswerIconVisibility(oIcons[prevIcon], true, 0.5f);
                    IncrementCounter(prevIcon, 1);
                    prevIcon = -1;
                }
            }
            if (isCorrect)
            {
                // A full-score answer plays the bonus sound, and a reduced score plays a random
                // bell.
                if (hideBoxes[hbIdx].score == scoreForRightAnswer)
                    soundControl.PlayNewAudioOnce(soundControl.bonusEarned);
                else soundControl.PlayRandomAudio(soundControl.bells, "bell_");
                StopHintHelper();
                UpdateText();
                StartCoroutine(SmokeStart());
                // The dragged icon's itemId, mapped through randomIndexes, selects the merged
                // image whose voiceover plays.
                int iconId = dragObj.GetComponent<ItemAnim>().itemId;
                string voiceOverPath = mergedImages[randomIndexes[iconId]].voiceOverPath;
                if (!string.IsNullOrEmpty(voiceOverPath))
                {
                    playVoiceover4Answer(voiceOverPath);
                }
                CheckAllCorrect();
                return true;
            }
            else
            {
                // In OnlyRightAnswers mode a wrong drop sends the icon back and empties the blank.
                // In the other mode the wrong word stays in place.
                if (taskMode == TaskMode.OnlyRightAnswers)
                {
                    soundControl.PlayNewAudioOnce(soundControl.failureClip);
                    itemScrt = dragObj.GetComponent<ItemAnim>();
                    ReturnItemToStartPos(itemScrt);
                    hideBoxes[hbIdx].currentText = hideBoxes[hbIdx].replacementText;
                }
                else
                {
                    soundControl.PlayNewAudioOnce(soundControl.smallHit);
                    UpdateText();
                    if (AppConfig.forceFinalizingTask) CheckAllCorrect();
                }
            }
            // Returns true only for a correct answer.
            return false;
        }

        private void ReturnItemToStartPos(ItemAnim item)
        {
            // The counter is given back only when the return tween finishes, so it never shows the
            // icon as available while it is still moving.
            item.transform.DOLocalMove(item.startPosition, PERCENT_WIDTH_TO_MOVE_IN).SetEase(Ease.OutSine).
                OnComplete(() =>
                {
                    item.transform.localPosition = item.startPosition;
                    IncrementCounter(item.itemId, 1);
                });
            item.ScaleObjToDefault(0);
        }

        /// <param name="wForms">Буква/слово, которое проверяем, что оно есть в массиве</param>
        /// <param name="word">Слово из массива вариантов ответов</param>
        private bool CheckForms(string[] wForms, string word)
        {
            // A null list matches nothing. Otherwise the word must equal one form exactly,
            // ignoring case.
            return wForms != null &&
                Array.FindIndex(wForms, 0,
                (wf) => string.Equals(wf, word, StringComparison.OrdinalIgnoreCase)) >= 0;
        }

        /// <summary>
        /// Проверяет, а сколько букв/слов всего нужно поставить; сколько осталось
        /// </summary>
        private void HowManyAnswersLeft(AnswerItem answerItem, out int used, out int total)
        {
            // used counts blanks whose current text is this answer, and total counts blanks whose
            // correct text is this answer. For example, "cat" needed in 3 blanks with one filled
            // gives 1 of 3, so 2 are left. Empty blanks still hold tags and never count as used.
            used = 0;
            total = 0;
            foreach (var hb in hideBoxes)
            {
                if (CheckForms(answerItem.wordForms, hb.currentText) ||
                    string.Equals(answerItem.word, hb.currentText,
                    StringComparison.OrdinalIgnoreCase))
                {
                    ++used;
                }
                if (CheckForms(answerItem.wordForms, hb.correctText) ||
                    string.Equals(answerItem.word, hb.correctText,
                    StringComparison.OrdinalIgnoreCase))
                {
                    ++total;
                }
            }
        }

        private void SetAnswerIconVisibility(GameObject answerIcon, bool visible = false, float duration = 0)
        {
            // When shown, the sprite and text fade in from transparent white over the given
            // duration. Position and scale reset in both cases.
            Color init_bg_c = new Color(1, 1, 1, 0);
            if (visible)
            {
                tk2dBaseSprite sp = answerIcon.GetComponent<tk2dBaseSprite>();
                sp.color = init_bg_c;
                DOTween.To(
                    () => sp.color,
                    (x) => sp.color = x,
                    Color.white,
                    duration);
            }
            answerIcon.GetComponent<Renderer>().enabled = visible;
            answerIcon.transform.localPosition = answerIcon.GetComponent<ItemAnim>().startPosition;
            answerIcon.GetComponent<ItemAnim>().ScaleObjToDefault(0);
            ISunText textObj = answerIcon.GetComponentInChildren<ISunText>();
            if (textObj != null)
            {
                textObj.color = init_bg_c;
                textObj.Visible = visible;
                if (visible)
                {
                    DOTween.To(
                        () => textObj.color,
                        (x) => textObj.color = x,
                        itemTextColor,
                        duration);
                }
            }
        }

        private IEnumerator SmokeStart()
        {
            // Smoke plays for 0.1 seconds at the position Update set before the drop was handled.
            pEmitter.Play();
            yield return new WaitForSeconds(0.1f);
            pEmitter.Stop();
        }

        private bool SwitchCurrentTextToReplacement(int answerId, int hideBoxIdx)
        {
            // Empties the blank only when both the icon and the box index match. Returns false
            // when no blank matches.
            foreach (var hb in hideBoxes)
            {
                int iconId = hb.iconIdx;
                if (answerId == iconId && hideBoxIdx == hb.selfIdx)
                {
                    hb.currentText = hb.replacementText;
                    return true;
                }
            }
            return false;
        }

        private void UpdateSilhouette(ItemAnim item, int currentCount)
        {
            AnswerItem answerItem = iconSilhouettes[item.itemId];
            // Picture icons swap between the full picture while uses remain and the silhouette
            // when none remain. Text tiles switch between opaque and translucent colours.
            if (item.isMarked)
            {
                string itText = item.text;
                tk2dBaseSprite sprite = iconSilhouettes[item.itemId].GetComponent<tk2dBaseSprite>();
                if (currentCount > 0)
                {
                    sprite.SetSprite(itText);
                    answerItem.BaseColor = Color.white;
                }
                else
                {
                    sprite.SetSprite(itText + "_sil");
                    answerItem.BaseColor = iconSilhouettesColor;
                }
            }
            else
            {
                if (currentCount > 0)
                {
                    answerItem.BaseColor = Color.white;
                    answerItem.TextBaseColor = itemTextColor;
                }
                else
                {
                    answerItem.BaseColor = new Color(0.5f, 0.5f, 0.5f, 0.25f);
                    answerItem.TextBaseColor = new Color(1, 1, 1, 0.25f);
                }
            }
        }

        protected override void OnInterruptHelper()
        {
            // If the pointer is still over the dragged object, the drag is kept. Otherwise the
            // object is released and animated back to its start.
            if (dragObj != null)
            {
                Physics.Raycast(mainCamera.ScreenPointToRay(InputS.mousePosition), out RaycastHit hit, RayDistance);
                if (hit.collider != null && dragObj == hit.collider.gameObject)
                {
                    itemScrt.animToStart = false;
                    itemScrt.isSelected = false;
                }
                else
                {
                    itemScrt = dragObj.GetComponent<ItemAnim>();
                    itemScrt.isSelected = false;
                    itemScrt.ScaleObjToDefault(3);
                    itemScrt.animToStart = true;
                    dragObj = null;
                }
            }
        }

        private void Update()
        {
            // Nothing below runs until the base update reports the task ready.
            if (!InitBaseTaskUpdate(false, true)) return;

            //Scroll
            if (scroller != null && isTextScrollable && dragObj == null)
            {
                scroller.ScrollController();
                var didScrolling = scroller.didScrolling || scroller.isAnimating;
                scrolling = didScrolling || prevScrolling;
                prevScrolling = didScrolling;

                foreach (var hb in hideBoxes)
                {
                    var bC = hb.GetComponent<BoxCollider>();
                    if (hb.transform.position.y + (hb.Size.y / 2) >
                        oWorkArea2.transform.position.y + workArea2Size.y / 2) // scroll checking by height
                    {
                        bC.enabled = false;
                    }
                    else
                    {
                        bC.enabled = true;
                    }
                }
            }

            // The hint animation may run only when nothing is being dragged.
            isCanAnimHelper = dragObj == null;

            bFlagStart = false;
            bFlagHide = false;
            //If the mouse button is pressed and the initial letter is selected(index = -1).
            if (InputS.GetMouseButtonDown(0) && dragObj == null && !scrolling)
            {
                //Create RAY
                if (Physics.Raycast(MainCamera.ScreenPointToRay(posMouse), out RaycastHit hit, RayDistance))
                {
                    //If the letter is selected
                    if (hit.collider.name.IndexOf("Item") == 0)
                    {
                        dragObj = hit.collider.gameObject;
                        itemScrt = dragObj.GetComponent<ItemAnim>();
                        iconSilhouettes[itemScrt.itemId].Enable = true;
                        // Only an icon resting in its slot and visible starts a drag from the
                        // tray. Taking it lowers its counter by one and updates its silhouette.
                        if (dragObj.transform.localPosition == itemScrt.startPosition &&
                            dragObj.GetComponent<Renderer>().enabled)
                        {
                            bFlagStart = true;
                            UpdateSilhouette(itemScrt, IncrementCounter(itemScrt.itemId, -1));
                        }
                    }
                    else if (taskMode == TaskMode.AllowWrongAnswers &&
                        hit.collider.name == "HideBox" &&
                        !hit.collider.GetComponent<HideTextScript>().isDone)
                    {
                        hbObj = hit.collider.gameObject.GetComponent<HideTextScript>();
                        if (hbObj.iconIdx > -1)
                        {
                            dragObj = oIcons[hbObj.iconIdx];
                            itemScrt = dragObj.GetComponent<ItemAnim>();
                            iconSilhouettes[itemScrt.itemId].Enable = true;
                            int counterValue = 1;
                            int.TryParse(counters[itemScrt.itemId].text, out counterValue);
                            UpdateSilhouette(itemScrt, counterValue);
                            SwitchCurrentTextToReplacement(hbObj.iconIdx, hbObj.selfIdx);
                            bFlagHide = true;
                            hbObj.iconIdx = -1;
                            hbObj.isStay = false;
                            UpdateText();
                        }
                    }
                    else if (hit.collider.name == "HideBox" &&
                        !hit.collider.GetComponent<HideTextScript>().isDone) {
                        HideTextScript hts = hit.collider.gameObject.GetComponent<HideTextScript>();
                        hts.GetComponent<FBScoreDiamond>().Show(1.5f, hts.score);
                    }
                    else dragObj = null;
                }

                if (bFlagStart || bFlagHide)
                {
                    if (dragObj != null)
                    {
                        SetAnswerIconVisibility(dragObj, true);
                        // The dragged icon moves 5 units nearer the camera. Wide icons, at a third
                        // of screen width or more, shrink to 0.8, and the rest grow to 1.3.
                        dragPosZ = dragObj.transform.position.z - 5;
                        //Scale DRAGGED LETTER IMAGE
                        Vector2 scaledSize = dragObj.GetComponent<BoxCollider>().size * dragObj.transform.localScale.x;
                        if (scaledSize.x >= ScreenWidth / 3.5f) itemScrt.ScaleObjDefaultTo(0.8f, 3);
                        else itemScrt.ScaleObjDefaultTo(1.3f, 3);
                        soundControl.PlayNewAudioOnce(soundControl.buttonClickDown);

                        AnswerItem answerItem = iconSilhouettes[itemScrt.itemId];
                        string hintStr = string.Empty;
                        int extraLinesCount = 0;
                        int formsCount = answerItem.wordForms == null ? 0 : answerItem.wordForms.Length;
                        // A picture icon hints its word. A text tile hints up to three forms, one
                        // per line, with an ellipsis when it has more than three.
                        if (itemScrt.isMarked)
                        {
                            hintStr = answerItem.word;
                        }
                        else if (formsCount > 0)
                        {
                            hintStr = answerItem.wordForms[0];
                            for (int i = 1; i < Math.Min(formsCount, 3); i++)
                            {
                                hintStr += "\n" + answerItem.wordForms[i];
                                ++extraLinesCount;
                            }
                        }
                        if (hintStr != string.Empty && formsCount > 3)
                        {
                            hintStr += ellipsisHorizontal;
                        }
                        if (hintStr != string.Empty)
                        {
                            if (helpBubble != null)
                            {
                                helpBubble.StopFadeEffect();
                                Destroy(helpBubble.gameObject);
                            }
                            // The bubble gives 22 units per character, capped at 40 percent of
                            // screen width, and is 45 tall plus 40 per extra line. For example,
                            // "apple" gives 110 by 45.
                            Vector2 bubbleSize = new Vector2(
                                (hintStr.Length * 22) > ScreenWidth * 0.4f ? ScreenWidth * 0.4f : hintStr.Length * 22,
                                45 + 40 * extraLinesCount);
                            helpBubble = BubbleUI_Script.Create(hintStr, bubbleSize, "HelpBubble",
                                dragObj.transform.parent, -100, false, 0, 0, Vector4.one * padding * 0.5f);

                            Vector3 locPos = new Vector3(
                                answerItem.transform.localPosition.x,
                                answerItem.transform.localPosition.y + scaledSize.y / 2 + 2 * padding,
                                answerItem.transform.localPosition.z - 100);

                            float width = helpBubble.GetComponentInChildren<ISunText>().preferredWidth;
                            // A bubble that would cross the screen edge is shifted inward by
                            // exactly the overflow.
                            if (Mathf.Abs(locPos.x) + width / 2 + padding * 2.5f > ScreenWidth / 2)
                            {
                                locPos.x = locPos.x - Mathf.Sign(locPos.x) * (Mathf.Abs(locPos.x) +
                                    width / 2 + padding * 2.5f - ScreenWidth / 2);
                            }

                            helpBubble.transform.localPosition = locPos;
                        }
                    }
                }
                else dragObj = null;
            }

            //If release the mouse button (but the drop-down location is not determined yet)
            if (InputS.GetMouseButtonUp(0))
            {
                if(helpBubble != null)
                {
                    // On release the hint bubble fades out and is destroyed.
                    helpBubble.DoFade(0, PERCENT_WIDTH_TO_MOVE_IN, () => { Destroy(helpBubble.gameObject); });
                }

                if (dragObj == null) return;

                float minDist = 1000;
                float currDist = 0;
                bool hasCloseHideBox = false;
                int hbIdx = -1;
                itemScrt = dragObj.GetComponent<ItemAnim>();
                // Picks the nearest box that is flagged isStay and not done, within 1000 units.
                for (int i = 0; i < hideBoxes.Length; i++)
                {
                    if (hideBoxes[i].isStay && !hideBoxes[i].isDone)
                    {
                        currDist = Vector3.Distance(new Vector3(
                            hideBoxes[i].transform.position.x,
                            hideBoxes[i].transform.position.y,
                            hideBoxes[i].transform.position.z), dragObj.transform.position);
                        if (currDist < minDist)
                        {
                            hbObj = hideBoxes[i];
                            hasCloseHideBox = true;
                            minDist = currDist;
                            hbIdx = i;
                        }
                    }
                }

                if (hasCloseHideBox)
                {
                    bFlagHide = true;
                    // The box's previous icon is remembered for OnDropAnswer, and the box now
                    // belongs to the dropped icon.
                    prevIcon = hbObj.iconIdx;
                    hbObj.iconIdx = itemScrt.itemId;
                    hbObj.isStay = false;
                }
                if (bFlagHide)
                {
                    //set particles position
                    Vector3 particlePos = hbObj.transform.position;
                    particlePos.z -= 10;
                    pEmitter.transform.position = particlePos;

                    hbObj.currentText = itemScrt.text;
                    AnswerItem answerItem = iconSilhouettes[itemScrt.itemId];
                    bool isRightByForms = CheckForms(answerItem.wordForms, hbObj.correctText);
                    // A dropped word accepted through the icon's forms is shown as the blank's
                    // correct text, so the finished sentence reads as expected.
                    hbObj.currentText = isRightByForms ? hbObj.correctText : itemScrt.text;
                    // CheckIfCurrentIsCorrect runs whenever a box was found, and it awards
                    // diamonds or lowers the score as a side effect.
                    bool findRightAnswer = (hbIdx > -1 && CheckIfCurrentIsCorrect(hbIdx)) ||
                        isRightByForms;

                    HowManyAnswersLeft(answerItem, out int iconUsed, out int iconTotal);
                    answerItem.Enable = false;

                    int wordsLeft = iconTotal - iconUsed;

                    if (findRightAnswer || taskMode == TaskMode.AllowWrongAnswers)
                    {
                        // The dropped icon stays visible in the tray only while blanks still need
                        // it.
                        SetAnswerIconVisibility(dragObj, wordsLeft > 0);
                        OnDropAnswer(hbIdx, findRightAnswer);
                    }
                    else if (taskMode == TaskMode.OnlyRightAnswers)
                    {
                        OnDropAnswer(hbIdx, false);
                    }
                    dragObj = null;
                }
                else
                {
                    // A release away from any blank returns the icon and plays the drag sound.
                    ReturnItemToStartPos(itemScrt);
                    soundControl.PlayNewAudioOnce(soundControl.dragSound);
                    dragObj = null;
                }
            }// end  Input.GetMouseButton(0)

            // ============================================ Drag START
            if (dragObj != null)
            {
                // The dragged icon follows the pointer at the depth fixed when the drag started.
                dragObj.transform.position = new Vector3(posDrag.x, posDrag.y, dragPosZ);
            }
            // ============================================ Drag END
        }//end of Update

        protected override bool AnimHelper()
        {
            Vector3 move1;
            if (!base.AnimHelper()) return false;
            if (hideBoxes == null || hideBoxes.Length == 0) return false;

            int iconIdx = -1, idxMovedEnd = -1;
            string wordToHint = "";
            // The hint targets the first box that has no icon or is not done, and the word to hint
            // is that box's correct text.
            foreach (var hb in hideBoxes)
            {
                if (hb.iconIdx == -1 || !hb.isDone)
                {
                    wordToHint = hb.correctText;
                    idxMovedEnd = hb.selfIdx;
                    break;
                }
            }
            //While there are empty hideBoxes...
            move1 = Vector3.zero;
            // The hint first looks for a visible tray icon with that word. Otherwise it starts
            // from a blank that holds this word in the wrong place and shows that icon again.
            for (int i = 0; i < oIcons.Length; i++)
            {
                //Find the icon number with the required word in it
                if (string.Equals(iconSilhouettes[i].word, wordToHint,
                       StringComparison.OrdinalIgnoreCase) ||
                    CheckForms(iconSilhouettes[i].wordForms, wordToHint))
                {
                    if (oIcons[i].GetComponent<Renderer>().enabled)
                    {
                        iconIdx = i;
                        move1 = oIcons[iconIdx].transform.position;
                        break;
                    }
                }
            }
            //If not found then...
            if (iconIdx == -1)
            {
                //Find the hideBox with the incorrect word in it
                foreach (var hb in hideBoxes)
                {
                    if (hb.iconIdx > -1 && hb.currentText != hb.correctText)
                    {
                        //Find the icon number of the word in the wrong place
                        if (string.Equals(iconSilhouettes[hb.iconIdx].word, wordToHint,
                            StringComparison.OrdinalIgnoreCase) ||
                            CheckForms(iconSilhouettes[hb.iconIdx].wordForms, wordToHint))
                        {
                            iconIdx = hb.selfIdx;
                            move1 = hideBoxes[iconIdx].transform.position;
                            SetAnswerIconVisibility(oIcons[hb.iconIdx], true);
                            break;
                        }
                    }
                }
            }
            if (iconIdx > -1)
            {
                // If the target blank is off-screen, the hand animation starts once scrolling
                // ends. Otherwise it starts at once.
                if (!ScrollToHideBox(idxMovedEnd, () =>
                {
                    Vector3 move2 = hideBoxes[idxMovedEnd].transform.position;
                    Cyvibex.Utils.HandHelper.Instance.AnimHelper(move1, move2, Vector3.zero,
                        "move1(0.5);down(0.5);move2(0.5); upreal(0.1);pause(0.3); move1(0.5);upfake(0.1);", true);
                }))
                {
                    Vector3 move2 = hideBoxes[idxMovedEnd].transform.position;
                    Cyvibex.Utils.HandHelper.Instance.AnimHelper(move1, move2, Vector3.zero,
                        "move1(0.5);down(0.5);move2(0.5); upreal(0.1);pause(0.3); move1(0.5);upfake(0.1);", true);
                }
                
            }
            else Cyvibex.Utils.HandHelper.AnimHelperStop(false);

            return true;
        }

        /// <summary>
        /// Scroll to hide box if it invisible due to scroll area
        /// </summary>
        private bool ScrollToHideBox(int idx, Action callback = null)
        {
            // If the box lies more than half the area's height from the centre, the view scrolls
            // by the overshoot plus the box height. For example, an area 400 tall, an offset of
            // 260 and a box 40 tall scroll by 100. Returns true only when a scroll started, and
            // then the callback runs when it ends.
            float deltaY = hideBoxes[idx].transform.position.y - oWorkArea2.transform.position.y;
            if (scroller != null && Mathf.Abs(deltaY) > workArea2Size.y / 2)
            {
                float deltaScrollY = Mathf.Sign(deltaY) *
                    (Mathf.Abs(deltaY) - workArea2Size.y / 2 + hideBoxes[idx].Size.y);
                scroller.AnimToPos(new Vector2(scroller.Position.x,
                    scroller.Position.y - deltaScrollY), 0.2f, true, Ease.Linear, () =>
                {
                    callback?.Invoke();
                });
                return true;
            }
            return false;
        }

        public override void SetPause(bool value)
        {
            base.SetPause(value);
            // Disabling the component stops Update, and so all input, while the task is paused.
            enabled = !value;
        }

        public override void SaveResult()
        {
            if (PreviewMode || !_loaded) return;
            if (task == null)
            {
                Debug.LogWarning("no current task init, can't save result!");
                return;
            }

            var taskResult =
                new TaskFillBlanksResult(task.taskId);
            // Saves one fill and one reward per box, in the order of hideBoxes. Unfilled blanks,
            // which still contain the clear tag, are saved as null.
            foreach (var hideText in hideBoxes)
            {
                if (hideText.currentText.IndexOf(clearColorTag) >= 0)
                {
                    taskResult.fills.Add(null);
                }
                else
                {
                    taskResult.fills.Add(hideText.currentText);
                }
                taskResult.rewards.Add(hideText.score);
            }

            SaveCurrentResult(taskResult);
        }

        private void LoadResult()
        {
            var result = GetTaskResult(task) as TaskFillBlanksResult;
            // A saved result is applied only if it has exactly one fill per current blank.
            if (result == null || result.fills.Count != hideBoxes.Length) return;
            for (int i = 0; i < result.fills.Count; i++)
            {
                if (!string.IsNullOrEmpty(result.fills[i]))
                {
                    // A box is done only when the saved text equals its correct text exactly.
                    // Wrong saved fills are restored only in AllowWrongAnswers mode.
                    hideBoxes[i].isDone = result.fills[i] == hideBoxes[i].correctText;
                    if (taskMode == TaskMode.AllowWrongAnswers || hideBoxes[i].isDone)
                    {
                        hideBoxes[i].currentText = result.fills[i];
                        // The icon is found by word or form. It stays visible only while blanks
                        // still need it.
                        int idx = Array.FindIndex(iconSilhouettes,
                            o => string.Equals(o.word, result.fills[i], StringComparison.OrdinalIgnoreCase) ||
                            CheckForms(o.wordForms, result.fills[i]));
                        if (idx >= 0)
                        {
                            hideBoxes[i].iconIdx = idx;
                            HowManyAnswersLeft(iconSilhouettes[idx], out int hbUsed, out int hbTotal);
                            SetAnswerIconVisibility(oIcons[idx], hbUsed < hbTotal, 0.5f);
                        }
                    }
                }
            }
            // A task saved as done hides every blank.
            if (result.status == TaskResult.Status.Done)
            {
                foreach (var hb in hideBoxes)
                {
                    hb.gameObject.SetActive(false);
                }
            }
            CheckAllCorrect(true);
        }

        public void OnVoiceoverFinished()
        {
            // Starts a 120-unit timer on the forward button once the voiceover finishes.
            frwButtonTScript.SetCircleTimer(120, false, ButtonTypes.NoIcon);
        }

        private bool CheckIfCurrentIsCorrect(int idx)
        {
            var hts = hideBoxes[idx];
            // Matches ignoring case, or through the forms of the icon assigned to the box, so the
            // box's iconIdx must be set before this is called.
            if (string.Equals(hts.currentText, hts.correctText, StringComparison.OrdinalIgnoreCase)
                || CheckForms(iconSilhouettes[hts.iconIdx].wordForms, hts.currentText))
            {
                // The box's remaining diamonds are awarded and shown. The box hides when its
                // diamond animation ends, or at once when its score is zero.
                int diamondsCount = hts.score;
                if (diamondsCount > 0)
                {
                    hts.GetComponent<FBScoreDiamond>().Show(1.5f, hts.score, () => { hts.gameObject.SetActive(false); });
                    AddTaskAdditionalScore(diamondsCount);
                    if (DiamondScorePanel.Instance != null)
                    {
                        DiamondScorePanel.Instance.AddAdditionalScore(diamondsCount);
                    }
                    ScoreFly.Show(transform, "+" + diamondsCount, hts.transform.position, -1,
                        hts.score == scoreForRightAnswer ? Color.red : default,true);
                }
                else
                {
                    hts.gameObject.SetActive(false);
                }
                hts.isDone = true;
                return true;
            }
            else if (taskMode == TaskMode.OnlyRightAnswers)
            {
                // Each wrong drop in OnlyRightAnswers mode costs one diamond, down to 0, for
                // example 3, 2, 1, 0. In the other mode a single wrong drop sets the score to 0.
                hts.score = hts.score > 1 ? hts.score - 1 : 0;
                hts.GetComponent<FBScoreDiamond>().Show(
                    hts.score == 0 ? 0.65f : 2, hts.score);
            }
            else hts.score = 0;
            return false;
        }

        private bool CheckAllCorrect(bool isLoad = false)
        {
            bool findRight = true;
            int nonColoredHB = 0;
            foreach (var hb in hideBoxes)
            {
                // Non-breaking spaces are compared as plain spaces. Correct blanks without colour
                // tags are counted as answered.
                var currText = hb.currentText.Replace(noBreakSpace, ' ');
                var answerText = hb.correctText.Replace(noBreakSpace, ' ');
                if (!string.Equals(currText, answerText,
                    StringComparison.OrdinalIgnoreCase))
                {
                    findRight = false;
                }
                else if(currText.IndexOf(ColorOpenTag) < 0) ++nonColoredHB;
            }
            SelectedAnswCount = nonColoredHB;
            NotifyOnNewAnswerGiven(findRight, isLoad);
            return findRight;
        }

        /// <summary>
        /// AllowWrongAnswers is the default value, so taskMode starts there unless Start selects
        /// OnlyRightAnswers.
        /// </summary>
        private enum TaskMode
        {
            AllowWrongAnswers,
            OnlyRightAnswers
        }
    }
}
