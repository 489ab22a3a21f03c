/*
 * Builds and runs a matching task in which each word in the task's character list becomes a row of
 * picture cells, and shuffled letter cubes must be dragged onto the cells whose letter matches; a
 * picture can also be dragged onto a matching letter. Setup runs as a callback chain: Start, an
 * optional alphabet JSON download, SetAreas, CreatePicWords, LoadLetterTextures, the asynchronous
 * texture load, LetterTexturesLoaded, CreateDraggableLetters, then LoadResult and SetTask. Both
 * sides are matched by comparing ItemAnim.text. On a picture cell, tag1 holds the placed letter or
 * "_" when the cell is empty, and isSelected marks a letter cube as placed. Update handles
 * dragging, dropping and double-click hints, while AnimLetters bounces the unplaced letters until
 * every answer is correct. Progress is saved as one string per row and replayed on load.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using SimpleJSON;
using Cyvibex.Common;
using Cyvibex.IO;
using Cyvibex.Models;
using Cyvibex.Models.Results;
using Cyvibex.Models.Tasks;
using Cyvibex.TaskScripts.Common;
using Cyvibex.TaskScripts.UnjumbleLetters;
using Cyvibex.Utils;

namespace Cyvibex.TaskScripts
{
    /// <summary>
    /// oWorkArea, oWorkArea2, MainCamera, posMouse, posDrag and the helper flags are not declared
    /// here and come from the TaskScript base.
    /// </summary>
    public class TaskFirstLetterScript : TaskScript
    {
        public GameObject prefWorkArea;
        public GameObject titleTextMeshObj;
        public GameObject letterObj;
        private TaskFirstLetter task;
        private Models.Alphabet alphabet;
        private GameObject dragObj;
        private LetterScript m_letterScript;
        /// <summary>
        /// Letter runs taken from task.flChars; any non-letter character acts as a word break.
        /// </summary>
        private string[] words;
        /// <summary>
        /// Number of picture rows, equal to p_words.Length.
        /// </summary>
        private int countWords;
        /// <summary>
        /// Number of picture cells that received a letter image, which is also the number of letter
        /// cubes created; zero makes the task quit.
        /// </summary>
        private int letterCount = 0;
        /// <summary>
        /// Cell height after the fitting scale; it also sets the icon size, the spacing of the drop
        /// probes and the height of the letter bounce.
        /// </summary>
        private float letterPicHeight;
        private float rowPosZ = -5f;
        /// <summary>
        /// Scale given to a letter cube while it is dragged or placed, so that its height matches a
        /// cell.
        /// </summary>
        private float scaleL = 1f;
        Vector3 picLocalScale;
        int maxWordLength = 0;
        /// <summary>
        /// Gap between cells (x) and between rows (y), scaled together with the cells.
        /// </summary>
        Vector2 paddingForIcon;
        private GameObject[] wordObjs;
        private string[] p_words;
        /// <summary>
        /// All letters of all words concatenated and then shuffled; character i labels letter cube
        /// i.
        /// </summary>
        private string sLetters = "";
        private GameObject[] lettersDrag;
        private float dragPosZ;
        private ItemAnim dragItemScpt;
        private ItemAnim picScrt;
        private string[] nameTextures;
        RaycastHit hit;
        private string dragObjTag;
        /// <summary>
        /// Tag that a drop must land on: "ltrspr" when a letter is dragged and "item" when a
        /// picture is dragged.
        /// </summary>
        private string destinationObjTag = "item";
        bool dragIsLetter = true;
        bool zoomPictures = true;
        /// <summary>
        /// Count of letter releases used for double-click detection, reset to 0 or 1 after each
        /// second release.
        /// </summary>
        private float clicked = 0;
        private float clicktime = 0;
        /// <summary>
        /// Enlarged copy of a picture shown above the cell while that picture is dragged.
        /// </summary>
        private tk2dSlicedSprite zoomObj = null;
        /// <summary>
        /// Set when a drag starts or a hint runs; AnimLetters stops its current bounce pass when it
        /// sees the flag and clears it.
        /// </summary>
        private bool animInterrupt;
        /// <summary>
        /// Seconds AnimLetters waits between passes: 5 normally, and 20 after an interruption.
        /// </summary>
        private float letterAnimDelay = 5;


        private void Start()
        {
            // A null task means the base could not initialise the task, so setup stops without
            // quitting.
            task = (TaskFirstLetter)InitCurrentTask();

            if (task == null)
                return;

            if(task.flChars == null)
            {
                Debug.LogWarning("No chars found, quitting.");
                Quit("");
                return;
            }

            // The alphabet supplies the random image paths for each letter, so the task cannot run
            // without one.
            alphabet = Alphabet.GetByLanguage(Settings.Language);
            if(alphabet == null)
            {
                Debug.LogWarning("Alphabet for language “" + Settings.Language + "” not found, quitting.");
                Quit("");
                return;
            }

            // Cell gaps are derived from screen height: with a height of 1080, x = 5.4 and y =
            // 21.6 before scaling.
            paddingForIcon = new Vector2(CyvibexController.ScreenHeight / 100f / 2, CyvibexController.ScreenHeight / 100f * 2f);

            string toWords = string.Empty;
            // Letters are appended and every other kind becomes "\n", so consecutive separators
            // produce empty entries that the split below drops; C,A,T, space, D,O,G gives
            // "CAT\nDOG" and then ["CAT","DOG"].
            for (int i = 0; task.flChars != null && i < task.flChars.Length; i++)
            {
                if(task.flChars[i].kind == Models.TaskParts.FlChar.Kind.Letter)
                    toWords += task.flChars[i].letter;
                else
                    toWords += "\n";
            }

            words = toWords.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

            int j = 0;
            string toStringWords = "";


            if (words.Length == 0)
            {
                Debug.LogError("No words found, quitting.");
                Quit("");
                return;
            }

            // Records the longest word, which sets the grid width, and rejoins the words with ';'
            // so they can be split again into p_words.
            foreach (string entry in words)
            {
                if (entry != "")
                {
                    if (entry.Length > maxWordLength)
                        maxWordLength = entry.Length;
                    toStringWords += entry + ";";
                    j++;
                }
            }

            p_words = toStringWords.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            countWords = p_words.Length;

            // Joins every letter into one string and shuffles it, so the cubes come out in random
            // order with exactly one cube per letter occurrence.
            foreach (string l in p_words)
            {
                sLetters += l;
            }

            sLetters = TextUtils.Shuffle(sLetters);

            // Image paths are picked from the alphabet data, so the alphabet JSON must be loaded
            // before the areas and rows are built.
            if (alphabet.UpdatedFromJson)
                LoadTaskAreas(SetAreas);
            else
                LoadAlphabetJson();
        }

        private void LoadAlphabetJson()
        {
            Storage.GetStringWithTs(Storage.GetAlphabetJsonPath(task.lesson.language), Alphabet.remoteTs, AlphabetJsonDownloaded);
        }


        private void AlphabetJsonDownloaded(string alphabetJson)
        {
            // An empty download only shows a network message, and setup still continues with
            // whatever alphabet data is already present.
            if (string.IsNullOrEmpty(alphabetJson))
            {
                DownloadScript.DownloadFailedCheckNetworkMessage("no alphabets json");
            }
            else
            {

                alphabet.UpdateFromJson(alphabetJson);

            }

            LoadTaskAreas(SetAreas);
        }


        private void SetAreas(Task.Area[] areasData, BoxCollider bkgCollider)
        {
            // Only the area named "work2" is adjusted: the local z of the letter area oWorkArea2
            // is set to -1.3 × padding.
            for (int i = 0; i < areasData.Length; i++)
            {
                if (areasData[i].name == "work2")
                {
                    var pos = oWorkArea2.transform.localPosition;
                    pos.z = -CyvibexController.padding * 1.3f;
                    oWorkArea2.transform.localPosition = pos;
                }
            }
            SetTaskPrimitives();
        }


        private void SetTaskPrimitives()
        {
            // wordObjs must be sized before CreatePicWords fills it with one row object per word.
            wordObjs = new GameObject[countWords];
            CreatePicWords(oWorkArea);
        }

        void CreatePicWords(GameObject areaParent)
        {
            // Each row is laid out inside the collider size of the picture area.
            var areaSize = (Vector2)areaParent.GetComponent<BoxCollider>().size;
            // The template is instantiated only to read the cell size and to hand to each row; it
            // is destroyed once the rows are built.
            var newPicLetterGObj = (GameObject)Instantiate(Resources.Load("Prefabs/Tasks/Common/imageFolder"));
            var colP = newPicLetterGObj.GetComponent<BoxCollider>();

            letterPicHeight = colP.size.y;

            // Finds one scale that fits a grid maxWordLength cells wide by countWords rows high
            // into the area, and then applies it to both the cell height and the gaps.
            var scale = CalcScaleIcon.GetObjsScaleToFitArea(
                    new Vector2 { x = letterPicHeight, y = letterPicHeight },
                    maxWordLength,
                    countWords,
                    paddingForIcon,
                    new Rect(0, 0, areaSize.x, areaSize.y),
                    2f
                    );
            letterPicHeight *= scale;
            paddingForIcon.x *= scale;
            paddingForIcon.y *= scale;

            // Half the height of the stacked rows, used to centre them vertically; with 3 words, a
            // height of 10 and a gap of 2, it is 2 × 12 / 2 = 12.
            float addPosY = (countWords - 1) * (letterPicHeight + paddingForIcon.y) / 2;

            string textWord = string.Empty;

            for (int i = 0; i < p_words.Length; i++)
            {
                textWord = "";
                wordObjs[i] = new GameObject("h_word_" + i);
                wordObjs[i].transform.parent = areaParent.transform;
                wordObjs[i].transform.localPosition = Vector3.zero;

                // WordPicRowScript builds the cells of row i from the template, placed by the row
                // index and the offset addPosY.
                var wsript = wordObjs[i].AddComponent<WordPicRowScript>();
                wsript.CreatePicLetters(areaParent, areaSize, newPicLetterGObj, p_words[i], textWord, addPosY, paddingForIcon, letterPicHeight, rowPosZ, i, scale);
            }

            Destroy(newPicLetterGObj);

            LoadLetterTextures();
        }

        void LoadLetterTextures()
        {
            // loading letter shapes

            // count number of chars
            int charsCount = 0;
            // The number of image paths equals the total number of letters, matching the number of
            // cells expected.
            for (int i = 0; i < words.Length; i++)
            {
                charsCount += words[i].Length;
            }

            // generate random textures list with no doubles
            var randAllTexturePaths = new string[charsCount];
            int cnt = 0;
            for (int i = 0; i < words.Length; i++)
            {
                for (int j = 0; j < words[i].Length; j++)
                {
                    var letter = words[i].Substring(j, 1).ToUpperInvariant();

                    // Makes up to three attempts to draw an image path not used yet, so the same
                    // image rarely appears twice.
                    for (int k = 0; k < 3; k++) // to avoid forever cycle
                    {
                        string texturePath = alphabet.GetRandomTexturePathForLetter(letter);

                        bool foundSimilar = false;
                        for (int x = 0; x < randAllTexturePaths.Length; x++)
                        {
                            // The array fills in order, so the first null marks the end of the
                            // paths chosen so far.
                            if (randAllTexturePaths[x] == null)
                                break;
                            if (texturePath == randAllTexturePaths[x])
                            {
                                foundSimilar = true;
                                break;
                            }
                        }

                        if (!foundSimilar)
                        {
                            randAllTexturePaths[cnt] = texturePath;
                            break;
                        }
                    }

                    // If all three draws were duplicates, a fourth draw is accepted even if it
                    // repeats, so every slot gets a path.
                    if(randAllTexturePaths[cnt] == null) // again to avoid forever cycle
                    {
                        randAllTexturePaths[cnt] = alphabet.GetRandomTexturePathForLetter(letter);
                    }

                    cnt++;
                }
            }


            // Paths are ordered word by word and letter by letter, and LetterTexturesLoaded relies
            // on that order when it assigns sprite indices.
            Storage.GetTextures(randAllTexturePaths, LetterTexturesLoaded);
        }


        void LetterTexturesLoaded(Texture2D[] textures)
        {
            // A failed load leaves letterCount at 0, which triggers the quit below.
            if (textures == null || textures.Length == 0)
                Debug.LogWarning("Textures not loaded for some reason.");
            else
            {
                var collNames = new String[textures.Length];
                for (int i = 0; i < collNames.Length; i++)
                {
                    // Sprite names "letter-0", "letter-1" and so on follow the texture order, so
                    // sprite index k is texture k.
                    collNames[i] = "letter-" + Convert.ToString(i);
                }


                var iconCollection = SpriteCollectionUtils.CreateCollection(textures, collNames, false, true);
                // Registers this game object so the created collection is released when the task
                // is destroyed.
                SpriteCollectionUtils.SetCreatedCollection(gameObject); // for notifying on task destroy

                if (iconCollection == null) // creation failed for some reason
                {
                    Debug.LogWarning("Not all textures letter set -> exit");
                    return;
                }
                else
                {
                    var pos = iconCollection.transform.localPosition;
                    // The icon collection template gets its z set to 2 × padding.
                    pos.z = CyvibexController.padding * 2f;
                    iconCollection.transform.localPosition = pos;
                    iconCollection.name = "IconPrefab";

                    int k = 0;

                    // The running index k pairs the k-th cell found, row by row, with the k-th
                    // loaded texture.
                    for (int i = 0; i < wordObjs.Length; i++)
                    {
                        var wordPics = wordObjs[i].GetComponentsInChildren<tk2dSlicedSprite>();

                        for (int l = 0; l < wordPics.Length; l++)
                        {
                            var icon = Instantiate(iconCollection);
                            icon.name = "IconPicture";

                            icon.transform.parent = wordPics[l].transform;
                            icon.transform.localPosition = new Vector3(0, 0, -1f);
                            icon.GetComponent<tk2dSprite>().SetSprite(k);
                            // Fits the icon to 90% of the cell height; a cell height of 60 and
                            // sprite bounds of 200 give 60 / 200 × 0.9 = 0.27.
                            var scale = letterPicHeight / icon.GetComponent<tk2dSprite>().GetBounds().size.y * 0.9f;
                            icon.GetComponent<tk2dSprite>().scale = new Vector3(scale, scale, scale);

                            // With the icon collider disabled, raycasts reach the cell underneath
                            // rather than the image.
                            icon.GetComponent<BoxCollider>().enabled = false;
                            // The tag "ltrspr" makes the cell draggable and a drop target, and
                            // tag1 "_" marks the cell as empty.
                            wordPics[l].gameObject.tag = "ltrspr";
                            wordPics[l].GetComponent<ItemAnim>().tag1 = "_";

                            k++;
                        }
                    }

                    // Each cell holds its own copy, so the template collection is no longer
                    // needed.
                    Destroy(iconCollection);

                    letterCount = k;
                }
            }
                       
            if (letterCount == 0)
            {
                // just to make sure that it doesn't fail
                Debug.LogWarning("No textures to load, quiting");
                Quit("");
                return;
            }

            CreateDraggableLetters(oWorkArea2);

        }

        void CreateDraggableLetters(GameObject areaParent)
        {
            // One cube template is tagged "item" so that the created copies are recognised as
            // draggable letters.
            var letterPref = TaskUtils.CreateCustomLetterPrefab("WoodenCube128", 45f).gameObject;
            letterPref.tag = "item";

            string[] materialPaths = new string[0];

            lettersDrag = TaskUtils.CreatePrefabsInArea(letterPref, materialPaths,
                                                    areaParent, letterCount, 0, 0, new Vector2(10, 10), -5f,
                                                    false, new Vector3(0, 0, 0),
                                                    TaskUtils.Anchor.MiddleCenter, true);

            for (int i = 0; i < lettersDrag.Length; i++)
            {
                var sunText = lettersDrag[i].GetComponentInChildren<ISunText>();
                sunText.TextContainerSize = (Vector2)lettersDrag[i].GetComponent<BoxCollider>().size;
                // Cube i shows and carries the shuffled letter sLetters[i], and matching compares
                // against this ItemAnim.text.
                lettersDrag[i].GetComponent<ItemAnim>().text = sunText.text = sLetters[i].ToString();
                sunText.canvasOverrideSorting = true;
            }

            picLocalScale = lettersDrag[0].transform.localScale;

            // Scale at which a cube becomes 2% taller than a cell; a cell of 60, a collider height
            // of 128 and a local scale of 0.5 give 60 / 64 × 1.02 ≈ 0.956.
            scaleL = letterPicHeight / (lettersDrag[0].GetComponent<BoxCollider>().size.y * picLocalScale.y) * 1.02f; //// размах слов
            Destroy(letterPref);

            // LoadResult needs the cubes and scaleL in place, so it runs only after they are
            // created.
            LoadResult();
            SetTask();
        }

        protected override void OnInterruptHelper()
        {
            // When the hint takes over, any object being dragged is deselected, scaled back to 1
            // and sent back to its start.
            if (dragObj != null)
            {
                dragItemScpt = dragObj.GetComponent<ItemAnim>();
                dragItemScpt.isSelected = false;
                dragObj.transform.DOScale(1f, PERCENT_WIDTH_TO_MOVE_IN);
                dragItemScpt.animToStart = true;
                dragObj = null;
            }
        }


        private void Update()
        {
            if (!InitBaseTaskUpdate(false))
                return;

            // The hint hand may animate only while nothing is being dragged.
            isCanAnimHelper = dragObj == null;

            if (InputS.GetMouseButtonDown(0) && dragObj == null)
            {
                Physics.Raycast(MainCamera.ScreenPointToRay(posMouse), out hit, CyvibexController.RayDistance);
                // Only letter cubes ("item") and picture cells ("ltrspr") can be picked up.
                if (hit.collider != null && (hit.collider.tag == "item" || hit.collider.tag == "ltrspr"))
                {
                    dragObjTag = hit.collider.tag; // without grey
                    dragIsLetter = dragObjTag == "item"; //  drag letter
                    // Whichever kind is picked up, the drop target must be the other kind.
                    destinationObjTag = dragIsLetter ? "ltrspr" : "item"; // else drag pic

                    // Stops the letter bounce so it does not fight the drag.
                    animInterrupt = true; // to interrup hint

                    dragObj = hit.collider.gameObject;
                    dragItemScpt = dragObj.GetComponent<ItemAnim>();

                    if (zoomPictures && !dragIsLetter)
                    {
                        // dragged picture -> enlarge
                        if (zoomObj != null)
                        {
                            if (DOTween.IsTweening(zoomObj))
                                DOTween.Kill(zoomObj);
                            Destroy(zoomObj.gameObject);
                        }

                        var picsIcon = dragObj.GetComponent<tk2dSlicedSprite>();

                        zoomObj = Instantiate(picsIcon);
                        zoomObj.name = "zoomedPic";
                        zoomObj.tag = "Untagged";
                        zoomObj.SetSprite("texture_stroke1");
                        zoomObj.color = new Color(1f, 1f, 1f, 1f);
                        zoomObj.transform.SetParent(dragObj.transform.parent);

                        zoomObj.dimensions = new Vector2(64f, 64f);
                        zoomObj.gameObject.transform.localScale = Vector3.one * 2f;

                        var zoomObjPos = zoomObj.transform.localPosition = dragObj.transform.localPosition;

                        var zoomRadius = zoomObj.GetBounds().size.x * 1.5f;
                        // Keeps the zoom inside the screen; with a width of 1000, a radius of 200
                        // and x = 450, the sum 550 exceeds 500, so x becomes 500 − 80 = 420.
                        if (Mathf.Abs(zoomObjPos.x) + zoomRadius / 2 > CyvibexController.ScreenWidth / 2f)
                            zoomObjPos.x = Mathf.Sign(zoomObjPos.x) * (CyvibexController.ScreenWidth / 2f - zoomRadius / 2.5f);
                        // Places the zoom above the cell by the cell width times its scale, plus
                        // two paddings, and 100 units forward in z.
                        zoomObjPos.y += picsIcon.dimensions.x * dragObj.transform.localScale.x + CyvibexController.padding * 2f;
                        zoomObjPos.z -= 100;

                        zoomObj.transform.DOLocalMove(zoomObjPos, 0.2f);
                    }
                    else if (dragIsLetter)
                    {
                        // Stops any running bounce or return tween on the letter before it follows
                        // the pointer.
                        dragObj.transform.DOKill();
                        dragItemScpt.animToStart = false;
                    }

                    if (!dragItemScpt.isSelected)
                    {
                        dragItemScpt.animToStart = false;

                        // The dragged object is moved 15 units in z, and this depth is held for
                        // the whole drag.
                        dragPosZ = dragObj.transform.position.z - 15;
                        dragObj.transform.position = new Vector3(dragObj.transform.position.x, dragObj.transform.position.y, dragPosZ);

                        if (dragIsLetter)
                        {
                            dragObj.transform.DOComplete();
                            dragObj.transform.DOScale(scaleL, PERCENT_WIDTH_TO_MOVE_IN);
                        }
                        CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.buttonClickDown);
                    }
                    else
                    {
                        // A letter that is already placed cannot be picked up again, so the press
                        // is ignored.
                        dragObj = null;
                        dragItemScpt = null;
                    }
                }
            }
            else if (InputS.GetMouseButtonUp(0))
            {
                // v НЕ ИГРОВЫЕ ОБЪЕКТЫ v
                if (dragObj == null)
                    return;
                // ^ НЕ ИГРОВЫЕ ОБЪЕКТЫ ^

                if (zoomObj != null)
                {
                    // picture opacity to zero
                    var sprite = zoomObj.GetComponent<tk2dSlicedSprite>();
                    var spriteLetter = zoomObj.GetComponentInChildren<tk2dSprite>();

                    DOTween.To(() => spriteLetter.color, x => spriteLetter.color = x, new Color(1f, 1f, 1f, 0f), 0.45f);
                    DOTween.To(() => sprite.color, x => sprite.color = x, new Color(1f, 1f, 1f, 0f), 0.5f).
                               OnComplete(() =>
                               {
                                   Destroy(zoomObj.gameObject);
                               });
                }


                bool correctDropLetter = false;

                // Double-click applies only to letter cubes; two releases within 0.5 s show the
                // letter's place, so releases at 10.0 s and 10.3 s count as a double-click.
                if (dragObjTag == "item")
                {
                    clicked++;

                    if (clicked == 1)
                        clicktime = Time.realtimeSinceStartup;
                    if (clicked >= 2)
                    {
                        if (Time.realtimeSinceStartup - clicktime < 0.5f) //дабл-клик
                        {
                            CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.buttonClickUp);
                            StopHintHelper();
                            for (int i = 0; i < wordObjs.Length; i++)
                            {
                                var wordPics = wordObjs[i].GetComponentsInChildren<tk2dSlicedSprite>();

                                for (int k = 0; k < wordPics.Length; k++)
                                {
                                    var wordPic = wordPics[k];
                                    var wordPicItem = wordPic.GetComponent<ItemAnim>();

                                    // The first empty cell with the same letter is the target.
                                    if (wordPicItem.text == dragItemScpt.text && wordPicItem.tag1 == "_")
                                    {
                                        Vector3 dragTargetPos = wordPicItem.transform.position;
                                        dragTargetPos.z += -6;

                                        // The letter is sent just below the matching cell and, on
                                        // arrival, returns to its start, so a double-click shows
                                        // the place without filling it.
                                        dragTargetPos.y -= wordPics[k].dimensions.y * wordPic.transform.localScale.y + CyvibexController.padding / 2f;
                                        dragObj = null;

                                        // The letter's itemId is used as its index into
                                        // lettersDrag.
                                        var localDragScpt = lettersDrag[dragItemScpt.itemId].GetComponent<ItemAnim>();

                                        lettersDrag[dragItemScpt.itemId].transform.DOMove(dragTargetPos, 0.5f)
                                                                                  .OnComplete(() => ReturnDragObjToStartPos(localDragScpt));

                                        dragObj = null;
                                        correctDropLetter = true;
                                        break;
                                    }
                                }

                                if (correctDropLetter)
                                    break;
                            }


                            clicked = 0;
                            clicktime = 0;
                        }
                        else
                        {
                            // The second release came too late, so it becomes the first click of a
                            // new pair.
                            clicked = 1;
                            clicktime = Time.realtimeSinceStartup;
                        }
                    }
                }

                if (!correctDropLetter)
                {
                    Vector3 mDrag = MainCamera.ScreenToWorldPoint(posMouse);

                    // Rays start two units past the dragged object in z and run along +z, so they
                    // reach the objects under it.
                    mDrag.z = dragObj.transform.position.z + 2;
                    var hits = new RaycastHit[7];
                    float minDistance = CyvibexController.ScreenHeight;
                    int itemHitNum = -1;

                    // Probes seven points around the pointer: the centre, then ±h/2 to the sides,
                    // and the four corners of an h × h box, where h is the cell height.
                    for (int i = 0; i < hits.Length; i++)
                    {
                        if (i == 1)
                            mDrag.x -= letterPicHeight / 2f;
                        else if (i == 2)
                            mDrag.x += letterPicHeight;
                        else if (i == 3)
                            mDrag.y += letterPicHeight / 2f;
                        else if (i == 4)
                            mDrag.x -= letterPicHeight;
                        else if (i == 5)
                            mDrag.y -= letterPicHeight;
                        else if (i == 6)
                            mDrag.x += letterPicHeight;


                        Physics.Raycast(mDrag, new Vector3(0, 0, 1), out hits[i], CyvibexController.RayDistance);
                        // A probe counts only if it hits the target kind and that target carries
                        // the same letter as the dragged object.
                        if (hits[i].collider != null && hits[i].collider.tag == destinationObjTag && hits[i].collider.GetComponent<ItemAnim>().text == dragItemScpt.text)
                        {
                            Vector3 posPicItem = hit.collider.transform.position;

                            var distance = Vector3.Distance(dragObj.transform.position, posPicItem);
                            if (distance < minDistance)
                            {
                                minDistance = distance;
                                itemHitNum = i;
                            }
                        }
                    }

                    dragItemScpt.isSelected = false;

                    if (itemHitNum > -1)
                    {
                        var dragItemScriptCollider = hits[itemHitNum].collider.GetComponent<ItemAnim>();

                        if (dragItemScriptCollider.text == dragItemScpt.text)
                        {
                            // A cell that already holds a letter turns the new letter away.
                            if (dragIsLetter && !string.IsNullOrEmpty(dragItemScriptCollider.tag1) && dragItemScriptCollider.tag1 != "_")
                            {
                                ReturnDragObjToStartPos();
                            }
                            else if (dragIsLetter)
                            {
                                // Snaps the letter in front of the cell and records its letter in
                                // the cell's tag1, which is what SaveResult and the hint read.
                                picScrt = dragItemScriptCollider;

                                Vector3 posObjItem = picScrt.transform.position;
                                posObjItem.z += -6;

                                dragItemScpt.transform.DOMove(posObjItem, 0.2f);

                                picScrt.tag1 = dragItemScpt.text;
                                dragItemScpt.isSelected = true;
                            }
                            else
                            {
                                // A picture dragged onto a free letter pulls that letter to the
                                // picture's start position, because the picture itself returns
                                // there.
                                if (!dragItemScriptCollider.isSelected && (string.IsNullOrEmpty(dragItemScpt.tag1) || dragItemScpt.tag1 == "_"))
                                {
                                    picScrt = dragItemScpt; // ассоц

                                    Vector3 posObjItem = picScrt.targetPosition;
                                    posObjItem.z += -6;

                                    dragItemScriptCollider.transform.DOComplete();

                                    dragItemScriptCollider.transform.DOScale(scaleL, 0.2f);
                                    dragItemScriptCollider.transform.DOMove(posObjItem, 0.5f);

                                    picScrt.tag1 = dragItemScriptCollider.text;
                                    dragItemScriptCollider.isSelected = true;
                                }

                                ReturnDragObjToStartPos();
                                dragObj = null;
                            }

                            CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.buttonClickUp);

                            dragObj = null;
                            StopHintHelper();

                            // Every accepted drop re-checks completion, which also reports the
                            // answer count to the base.
                            CheckAllCorrect();
                        }
                        else
                        {
                            if (dragIsLetter)
                            {
                                // %% больше асоц
                                dragItemScriptCollider.tag1 = "_";
                            }

                            ReturnDragObjToStartPos();
                            dragObj = null;
                        }
                    }
                    else
                    {
                        ReturnDragObjToStartPos();
                        dragObj = null;
                    }

                    dragItemScpt = null;
                }

                // The bounce can resume once the pointer is released.
                animInterrupt = false;
            }

            if (dragObj != null)
            {
                // While dragging, the object follows the pointer at the fixed drag depth.
                dragObj.transform.position = new Vector3(posDrag.x, posDrag.y, dragPosZ);
            }
        }


        void ReturnDragObjToStartPos(ItemAnim itemScpt = null)
        {
            // With no argument, the object being dragged is returned; the double-click tween
            // passes its own letter instead.
            if (itemScpt == null)
                itemScpt = dragItemScpt;
            itemScpt.animToStart = true;
            itemScpt.transform.DOComplete();

            // Only letters were scaled up when picked, so only letters are scaled back to 1.
            if (dragIsLetter)
                itemScpt.transform.DOScale(1f, PERCENT_WIDTH_TO_MOVE_IN);

            CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.dragSound);
        }

        protected override bool AnimHelper()
        {
            // The base check (preview and similar states) must pass before a hint is chosen.
            if (!base.AnimHelper()) // for checking preview and other stuff in Base
                return false;

            // AnimHelper of Hint function
            int letterNum = -1;
            int wordNum = -1;
            ItemAnim[] picLetterFolders = null;

            if (wordObjs == null)
                return false;

            // Cycle on pic_name_0 - pic_name_3
            for (int i = 0; i < wordObjs.Length; i++)
            {
                picLetterFolders = wordObjs[i].GetComponentsInChildren<ItemAnim>();

                // Cycle on pic_name_0_0 - pic_name_0_5
                for (int j = 0; j < picLetterFolders.Length; j++)
                {
                    // Searches for the first empty cell, row by row, that has an unplaced letter
                    // cube with the same letter.
                    if (string.IsNullOrEmpty(picLetterFolders[j].tag1) || picLetterFolders[j].tag1 == "_")
                    {
                        // Cycle on letter_0_0 - letter_0_6
                        for (int k = 0; k < lettersDrag.Length; k++)
                        {
                            if (lettersDrag[k].GetComponent<ItemAnim>().text == picLetterFolders[j].text
                                && !lettersDrag[k].GetComponent<ItemAnim>().isSelected)
                            {
                                letterNum = k;
                                // wordNum is the cell index within the row, and picLetterFolders
                                // still holds that row's cells because the loops stop as soon as a
                                // match is found.
                                wordNum = j;
                                break;
                            }

                            if (letterNum != -1)
                                break;
                        }
                    }

                    if (letterNum != -1)
                        break;
                }

                if (letterNum != -1)
                    break;
            }

            if (letterNum == -1 || wordNum == -1)
            {
                // With nothing left to match, the hand stops and no hint is shown.
                HandHelper.AnimHelperStop();
                return false;
            }
            else
            {
                // Stops the letter bounce while the hand demonstrates moving letterNum onto its
                // cell.
                animInterrupt = true;

                var posDrag = lettersDrag[letterNum].transform.position;
                var posLetter = picLetterFolders[wordNum].transform.position;
                var fingerStartPos = posDrag;
                fingerStartPos.y -= HandHelper.size.y / 2;
                HandHelper.Instance.AnimHelper(
                    posDrag,
                    posLetter,
                    fingerStartPos,
                    "move1(1.0);down(0.5);move2(1.0);upreal(0.5);move1(1.0);upfake(0.5);move3(0.2)",
                    true
                    );

                return true;
            }
        }

        public override void SetPause(bool value)
        {
            base.SetPause(value);
            // Disabling the component stops Unity from calling Update while the task is paused.
            enabled = !value;
        }

        void CheckAllCorrect(bool isLoad = false)
        {
            bool calcResult = true;
            var selAnsCount = 0;

            // The task counts as correct only when every letter cube is placed; an empty letter
            // list counts as correct with 0 answers.
            for (int i = 0; i < lettersDrag.Length; i++)
            {
                if (!lettersDrag[i].GetComponent<ItemAnim>().isSelected)
                {
                    calcResult = false;
                }
                else
                {
                    selAnsCount++;
                }
            }

            SelectedAnswCount = selAnsCount;
            NotifyOnNewAnswerGiven(calcResult, isLoad);
        }

        /// <summary>
        /// Save for checkout result.
        /// </summary>
        public override void SaveResult()
        {
            // Nothing is saved in preview mode or before the task has finished loading.
            if (PreviewMode || !_loaded)
                return;
            
            if (task == null)
            {
                Debug.LogWarning("no current task init, can't save result!");
                return;
            }

            var TaskData = new TaskFirstLetterResult(task.taskId);

            var grid = oWorkArea.transform;

            if (grid != null)
            {

                // One string for each child of the picture area, which are the word rows.
                TaskData.words = new string[grid.childCount];

                if (TaskData.words == null)
                    return;

                // Loop on pic_name_0 - pic_name_3
                for (int i = 0; i < TaskData.words.Length; i++)
                {
                    var letters = new List<GameObject>();
                    var word = grid.GetChild(i);

                    // Loop on pic_name_0_0 - pic_name_0_5
                    for (int j = 0; j < word.childCount; j++)
                        letters.Add(word.GetChild(j).gameObject);


                    var wordText = "";

                    // Sorts the cells left to right by x so each string reads in word order.
                    letters.Sort((obj1, obj2) => { return obj1.transform.localPosition.x >= obj2.transform.localPosition.x ? 1 : -1; });

                    for (int j = 0; j < letters.Count; j++)
                    {
                        // Any filled cell marks the task as viewed.
                        if (letters[j].GetComponent<ItemAnim>().tag1 != "_")
                        {
                            SetViewed();
                        }
                        // An empty cell contributes "_", so a row C,A,T with only A filled saves
                        // as "_A_".
                        wordText += letters[j].GetComponent<ItemAnim>().tag1;
                    }

                    TaskData.words[i] = wordText;
                }
            }

            SaveCurrentResult(TaskData);
        }

        void LoadResult()
        {
            var taskResult = (TaskFirstLetterResult)LessonResult.GetTaskResult(task);
            if (taskResult != null && taskResult.words.Length > 0)
            {
                for (int i = 0; i < taskResult.words.Length; i++)
                {

                    for (int j = 0; j < wordObjs[i].transform.childCount; j++)
                    {
                        // A saved word is applied only if its length equals the row's cell count;
                        // character j goes to child j, and "_" leaves that cell empty.
                        if ((i < taskResult.words.Length) && (taskResult.words[i].Length == wordObjs[i].transform.childCount))
                        {
                            var tmpLetter = taskResult.words[i].Substring(j, 1);
                            if (tmpLetter != "_")
                            {
                                var picTr = wordObjs[i].transform.GetChild(j);
                                picTr.GetComponent<ItemAnim>().tag1 = tmpLetter;
                                // Moves a free letter cube with that letter onto the restored
                                // cell.
                                SetLetterPos(tmpLetter, picTr.position);
                            }
                        }
                    }
                }

                CurrStatus = taskResult.status;
                // Passes isLoad as true so the restored answers are reported as loaded rather than
                // as new.
                CheckAllCorrect(true);
            }
        }

        void SetLetterPos(string letter, Vector3 pic_pos)
        {
            for (int i = 0; i < lettersDrag.Length; i++)
            {
                // Takes the first unplaced cube with this letter; if every such cube is already
                // placed, nothing moves.
                if (lettersDrag[i].GetComponent<ItemAnim>().text == letter)
                {
                    var scpt = lettersDrag[i].GetComponent<ItemAnim>();
                    if (!scpt.isSelected)
                    {
                        pic_pos.z += -6;
                        lettersDrag[i].transform.DOMove(pic_pos, 0.1f);
                        scpt.isSelected = true;

                        // A placed cube takes the cell-sized scale scaleL.
                        scpt.ScaleObjDefaultTo(scaleL, 1);
                        return;
                    }
                }
            }
        }

        protected override void RunAnimOnStart()
        {
            base.RunAnimOnStart();
            // Starts the bounce of the unplaced letters once the base start animation is launched.
            StartCoroutine(AnimLetters());
        }

        IEnumerator AnimLetters()
        {
            while (lettersDrag != null && !isCorrectAllAnswers) // anim until all not correct answered
            {
                var i = 0;
                while (i < lettersDrag.Length)
                {
                    var itemScript = lettersDrag[i].GetComponent<ItemAnim>();
                    var lTrf = lettersDrag[i].transform;

                    if (!itemScript.isSelected)
                    {

                        // Finishes any earlier tween first, so posY is the resting height; with
                        // posY 0 and a cell height of 60, the cube rises to 30, then 60, then
                        // returns to 0.
                        lTrf.DOComplete();

                        float posY = lTrf.localPosition.y;

                        if (!animInterrupt)
                        {
                            lTrf.DOLocalMoveY(posY + letterPicHeight / 2, 0.2f);
                            yield return new WaitForSeconds(0.1f);
                        }
                        if (!animInterrupt)
                        {
                            lTrf.DOLocalMoveY(posY + letterPicHeight, 0.2f);
                            yield return new WaitForSeconds(0.1f);
                        }
                        if (!animInterrupt)
                        {
                            lTrf.DOLocalMoveY(posY, 0.4f);
                        }

                        // When a drag or hint interrupts, the cube snaps back to posY, the next
                        // pass waits 20 s instead of 5, and the rest of this pass is skipped.
                        if(animInterrupt)
                        {
                            lTrf.DOComplete();
                            lTrf.DOLocalMoveY(posY, 0.1f);
                            letterAnimDelay = 20;
                            animInterrupt = false;
                            break;
                        }

                        letterAnimDelay = 5;
                        // Cubes bounce one after another, one second apart.
                        yield return new WaitForSeconds(1f);
                    }

                    i++;
                }

                // The loop ends once isCorrectAllAnswers is set.
                yield return new WaitForSeconds(letterAnimDelay);
            }
        }

        public void OnVoiceoverFinished()
        {
            // After the voiceover, the forward button starts a 60-second circle timer with no
            // icon.
            frwButtonTScript.SetCircleTimer(60, false, CyvibexController.ButtonTypes.NoIcon);
        }
    }
}
