/*
 * Runs a word-ordering exercise: the task text is split into tokens, shown as tiles in a shuffled
 * or previously saved order, and the player drags tiles until the joined tile texts equal the
 * verse text. Start loads the prefabs and feature flags, then LoadTaskAreas calls SetAreas, which
 * calls CreateUnjamble. CreateUnjamble parses the text, restores or shuffles the order, builds the
 * tiles and a grey placeholder tile, and calls SetTask. While a tile is dragged, Update casts
 * horizontal rays through ProcessCollision into ReinitWords, which edits the display order
 * iListWord and lays every tile out again. On release the order is checked for partial and full
 * correctness; AnimHelper shows the hand hint and can rebuild the area, and SaveResult and
 * LoadResult persist the order as a string.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Cyvibex.Models.Results;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Models.Tasks;
using Cyvibex.Utils;
using Cyvibex.Common;

namespace Cyvibex.TaskScripts
{

    public class TaskUnjumbleWordsScript : TaskScript
    {
        /// <summary>
        /// Word index (not display position) of the tile being dragged; ProcessCollision passes it
        /// to ReinitWords as the word to move.
        /// </summary>
        private int inxWord = -1;
        /// <summary>
        /// Tile prefabs for work area type 0 and for any other type; the type also picks the text
        /// colour.
        /// </summary>
        private GameObject unjumObj, unjum1Obj;

        /// <summary>
        /// Raw task text; it keeps this placeholder when the task has no text, so parsing still has
        /// something to split.
        /// </summary>
        private string sText = "No text!";
        /// <summary>
        /// Z of tiles at rest; a dragged tile is moved in front of it by half a word height and
        /// returned to it on release.
        /// </summary>
        private float rowPosZ = -100f;
        /// <summary>
        /// List positions of the neighbours used in the last reorder; ReinitWords acts only when
        /// one of them changes, and mouse-down resets both to -1 so the first probe of a new drag
        /// always counts.
        /// </summary>
        private int inxColisL_prev = -1, inxColisR_prev = -1;
        TaskUnjumble task;
        /// <summary>
        /// Expected answer: the text with braces removed, compared by CheckAllCorrect against the
        /// tile texts joined by single spaces.
        /// </summary>
        private string verseText = "";

        private GameObject dragObj;
        private WordScript m_wordScript;

        private int countWords;
        private float scaleMax = 1.6f;
        private float currentDefScale = 1f;
        private float wordHeight;

        private Rect rectWorkArea;
        /// <summary>
        /// Tiles indexed by word index; this array is never reordered, and display order lives only
        /// in iListWord.
        /// </summary>
        private GameObject[] wordObjs;
        /// <summary>
        /// Display order: entry n is the word index of the tile shown in slot n.
        /// </summary>
        List<int> iListWord;
        private bool improvingUX_moveYellow = true;
        private bool improvingUX_moveUpSel = true;
        private Vector2 _wordsPaddingDef = Vector2.zero;

        private bool bLoadResult;
        private TaskUnjumbleResult result;
        private int workAreaType;
        bool bNoRef;
        public TaskUtils.Anchor itemsAlignment;
        /// <summary>
        /// Neighbour indices from the previous ProcessCollision call; x is the left word and y the
        /// right word, with -1 meaning none.
        /// </summary>
        Vector2[] idxsLeftRightLast = new Vector2[2];
        /// <summary>
        /// Offset from the pointer to the tile position, captured on mouse-down so the tile does
        /// not jump under the cursor.
        /// </summary>
        Vector2 shiftDrag = new Vector2();
        /// <summary>
        /// Tokens in correct order, fixed tokens still carrying their "^" prefix; AnimHelper
        /// compares slot n against entry n.
        /// </summary>
        List<string> wordsDef;
        /// <summary>
        /// Tokens in the order the tiles are created; CreateUnjumbleWords strips "^" from the fixed
        /// ones in place.
        /// </summary>
        List<string> words;

        /// <summary>
        /// True while a fixed (isMarkDef) tile is being dragged; it blocks reordering and makes
        /// release play the failure clip.
        /// </summary>
        bool hitToStaticWord = false;
        /// <summary>
        /// Lift applied to the sprites by the last MoveWordSprite call; ProcessCollision also reads
        /// it to raise its probe when the collider-shift flag is on.
        /// </summary>
        float vShift = 0;
        /// <summary>
        /// Local position at the last reorder check; the next check waits until the tile has moved
        /// far enough from it.
        /// </summary>
        Vector3 dragPosLast = new Vector3();
        /// <summary>
        /// Grey placeholder tile that marks the dragged word's slot; ReinitWords also uses its text
        /// to measure word widths.
        /// </summary>
        GameObject tmpUObj;
        /// <summary>
        /// Slot of the last hinted wrong word, and how many times in a row the same slot was
        /// hinted; AnimHelper uses these to decide when to rebuild the area.
        /// </summary>
        int firstIncorrectIdxLast = -1;
        int indexRepetitionsCount = 0, attemptsCount = 0;
        /// <summary>
        /// When true, ProcessCollision and ProcessCollisionNew do not reorder; the hand hint sets
        /// it during its fake drag.
        /// </summary>
        bool fixReinit = false;
        /// <summary>
        /// Number of tiles in their correct slot, and the count from the previous check, so the
        /// hint stops only when progress is made.
        /// </summary>
        int wordCorrectCount = 0, wordCorrectCountLast = 0;

        void Start()
        {
            // With no task there is nothing to build, so the areas are never requested.
            task = (TaskUnjumble)InitCurrentTask();
            if (task == null) return;

            if (!string.IsNullOrEmpty(task.text)) sText = task.text; else Debug.LogWarning("No text!");
            TaskUnjumble.View tView = task.view;

            unjumObj = (GameObject)Resources.Load("Prefabs/Tasks/Common/prefUnjumble");
            unjum1Obj = (GameObject)Resources.Load("Prefabs/Tasks/Common/prefUnjumble1");

            if (Features.HasFlag("disableUnjumbleWordImprovingUX_moveYellow"))
                improvingUX_moveYellow = false;
            if (Features.HasFlag("disableUnjumbleWordImprovingUX_upSelected"))
                improvingUX_moveUpSel = false;

            // Building is deferred until the task areas are loaded; SetAreas receives them.
            LoadTaskAreas(SetAreas);
        }



        /// <summary>
        /// Handles every area named "work"; tiles are always built in oWorkArea, and that area's
        /// alignment and type number are stored for the later layouts.
        /// </summary>
        private void SetAreas(Task.Area[] areasData, BoxCollider bkgCollider)
        {
            for (int a = 0; a < areasData.Length; a++)
            {

                if (areasData[a].name == "work")
                {
                    itemsAlignment = areasData[a].itemsAlignment;
                    workAreaType = areasData[a].typeNum;

                    CreateUnjamble(oWorkArea, workAreaType);
                }
            }
        }



        private void CreateUnjamble(GameObject areaParent, int workAreaType = 0)
        {
            // Newlines, hair spaces and a single pass of double spaces become single spaces before
            // splitting, so the word list and the verse text split the same way.
            sText = sText.Replace('\n', ' ');
            sText = sText.Replace(("  "), " ");
            sText = sText.Replace(TextUtils.hairSpaceChar,' ');

            //преобразуем строку
            verseText = PreProcessVerse(sText);
            // Correct token order, taken before LoadResult replaces words with the shuffled or
            // saved order.
            wordsDef = PreProcessWords(sText);

            LoadResult();

            // The work area's collider size sets the layout rectangle; AnimHelper changes this
            // collider to force a different layout on rebuild.
            Vector2 sizeAreaParent = (Vector2)areaParent.GetComponent<BoxCollider>().size;
            rectWorkArea = new Rect(0f, 0f, sizeAreaParent.x, sizeAreaParent.y);
            CreateUnjumbleWords(areaParent,
                                 rectWorkArea,
                                 new Vector2(CyvibexController.padding, CyvibexController.padding),
                                 workAreaType
                                );
            CreateTmpUObj(workAreaType);

            SetTask();
        }

        /// <summary>
        /// Splits the text into tokens. A "&lt;...&gt;" reference gets wrapped in braces, and each
        /// braced part becomes a fixed token prefixed with "^". Plain words are shuffled, when
        /// bRandom is set, only within the run between two braced parts. For example, "a b {c d} e"
        /// becomes "a b |^c d| e", giving a, b, ^c, ^d and e; only a and b can swap with each
        /// other, and e stays on its own.
        /// </summary>
        private List<string> PreProcessWords(string strVerse, bool bRandom = false)
        {
            //разделяем посл двум признакам
            List<string> result = new List<string>();

            string[] verseArr = null;

            //подготавливаем строку
            strVerse = strVerse.Trim();
            // A reference found after position 0 and not already preceded by "{" is wrapped,
            // turning "<x>" into "{<x>}" so it becomes a single fixed token; every "<" and ">" in
            // the text is wrapped this way.
            int posRefLeftBracket = strVerse.IndexOf("<");
            if (posRefLeftBracket > 0 && strVerse[posRefLeftBracket - 1] != '{')
                strVerse = strVerse.Replace("<", "{<").Replace(">", ">}");

            // Each braced part becomes "|^...|", so splitting on '|' isolates it with a leading
            // "^" marker.
            if (strVerse.IndexOf("}") > -1)
                strVerse = strVerse.Replace("{", "|^").Replace("}", "|");

            verseArr = strVerse.Split(new char[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries);


            for (int a = 0; a < verseArr.Length; a++)
            {
                verseArr[a] = verseArr[a].Trim();
                if (verseArr[a] == string.Empty) continue;

                if (verseArr[a][0] != '^')
                {
                    string[] strHelper1 = verseArr[a].Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                    string[] strWords = new string[strHelper1.Length];
                    // Copy that is shuffled for the random case; strHelper1 keeps the original
                    // order for the non-random case.
                    for (int i = 0; i < strWords.Length; i++) strWords[i] = "" + strHelper1[i];

                    //рандомно выбираем элемент 
                    string[] sRandomWords = TaskUtils.RandomString(strWords);

                    //сохраняем строку слов назад
                    for (int i = 0; i < strHelper1.Length; i++)
                    {
                        if (bRandom)
                        { //словарем(рандомно) или задачей
                            if (sRandomWords[i].Trim().Length > 0)
                                result.Add(sRandomWords[i]);
                        }
                        else
                        {
                            if (strHelper1[i].Trim().Length > 0)
                                result.Add(strHelper1[i]);
                        }
                    }

                }
                else
                {  //ничего не выбираем а для ссылок
                    // A braced reference stays one token, spaces included, instead of being split
                    // into words.
                    if (verseArr[a][1] == '<')
                    {
                        result.Add(verseArr[a]);
                    }
                    else
                    {
                        // Other braced text is split into words, and each word keeps the "^"
                        // marker that makes it a fixed tile.
                        verseArr[a] = verseArr[a].Replace("^", "");
                        string[] strHelper1 = verseArr[a].Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < strHelper1.Length; i++)
                            if (strHelper1[i].Trim().Length > 0) result.Add("^" + strHelper1[i]);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Creates one tile per token with a face sprite and a top sprite, both carrying the same
        /// text. It sizes each tile from its text, then fits all tiles into the area with one
        /// common scale and records each position as the ItemAnim start position.
        /// </summary>
        private void CreateUnjumbleWords(GameObject parentArea,
                                            Rect parentAreaRect,
                                            Vector2 wordsPaddingDef,
                                            int workAreaType = 0
                                            )
        {
            // Tiles are created in the order of words, so the display order starts as the
            // identity: iListWord = 0..count-1.
            countWords = words.Count;

            iListWord = new List<int>();

            wordObjs = new GameObject[countWords];
            Vector2[] wordSizes = new Vector2[countWords];

            _wordsPaddingDef = wordsPaddingDef;
            Vector2 wordsPadding = _wordsPaddingDef;
            Vector2 padding = _wordsPaddingDef;

            float wordWidth = 0;
            float wordHeight = 0;

            //======= порядковые элементы

            //перебираем все слова и делаем их размер и прямоугольники ограничения
            GameObject parentGO = (workAreaType == 0) ? unjumObj : unjum1Obj;
            // Group counter: it rises at each fixed token, so the words between two fixed tiles
            // share a group. For example, a, ^b, c gives a group 0 and c group 1; ProcessCollision
            // reorders only within one group, so a and c cannot swap across b.
            int idMarkGroup = 0;
            for (int a = 0; a < countWords; a++)
            {
                iListWord.Add(a);

                wordObjs[a] = Instantiate(parentGO, Vector3.zero, Quaternion.identity);
                // The "word_" name is what ProcessCollision's sideways rays look for on a hit
                // collider.
                wordObjs[a].name = "word_" + a;
                wordObjs[a].transform.parent = parentArea.transform;
                wordObjs[a].AddComponent<WordScript>().inxWord = a;
                Transform faceSpr = wordObjs[a].transform.Find("faceSpr");
                tk2dSlicedSprite wordSlicedSpr = faceSpr.GetComponent<tk2dSlicedSprite>();
                ISunText wordText = UTextCreate.CreateUiTextGO(faceSpr.gameObject, "tMesh", true);
                wordText.transf.localPosition = new Vector3(0, 0, -2);
                wordText.color = (workAreaType == 0) ? ColorUtils.HexToColor("#6E3000FF") : ColorUtils.HexToColor("#281E37FF");
                wordText.TextContainerSize = wordSlicedSpr.dimensions;
                wordText.horizontalOverflow = HorizontalWrapMode.Overflow;
                wordText.FontSize(40);
                WordScript wordScript = wordObjs[a].GetComponent<WordScript>();
                bool isReference = false;

                if (words[a][0] == '^')
                {
                    words[a] = words[a].Replace("^", "");
                    isReference = true;
                    idMarkGroup++;
                }
                else wordScript.iMarkGroup = idMarkGroup;

                wordText.text = words[a];

                // Tile width is the text width plus padding on both sides; height is the text
                // height plus one padding.
                wordWidth = wordText.preferredWidth + CyvibexController.padding * 2;
                wordHeight = wordText.preferredHeight + CyvibexController.padding;
                wordSizes[a] = new Vector2(wordWidth, wordHeight);

                float heightScale = wordSlicedSpr.dimensions.y;

                wordSlicedSpr.dimensions = new Vector2(wordWidth, heightScale);
                Vector3 posFaceText = wordText.transf.localPosition;
                posFaceText.y = 3;
                wordText.transf.localPosition = posFaceText;

                Transform topSpr = wordObjs[a].transform.Find("topSpr");
                topSpr.GetComponent<tk2dSlicedSprite>().dimensions = wordSlicedSpr.dimensions;

                
                // Fixed tile: the face collider is replaced by one on the top sprite, whose parent
                // is the tile root, so a mouse-down ray still finds the WordScript. It gets no
                // root collider, so sideways rays never report it as a "word_" neighbour.
                if (isReference)
                {
                    wordScript.MarkDone();
                    wordSlicedSpr.CreateBoxCollider = false;
                    Destroy(faceSpr.gameObject.GetComponent<BoxCollider>());
                    topSpr.gameObject.AddComponent<BoxCollider>().size = wordSlicedSpr.dimensions;
                }               
                else
                {
                    // Movable tile: a narrow root collider, 2 units wide and raised by a quarter
                    // of the sprite height. It is what the sideways rays of other tiles hit, so
                    // the neighbour changes when the dragged tile crosses a tile's centre.
                    BoxCollider bc = wordObjs[a].AddComponent<BoxCollider>();
                    bc.size = new Vector3(2, heightScale * 1.5f, heightScale);
                    Vector3 cs = bc.center;
                    cs.y += 0.25f * heightScale;
                    cs.z += 1;
                    bc.center = cs;
                    bc.enabled = true;
                }

                //work text upper
                ISunText topText = UTextCreate.CreateUiTextGO(topSpr.gameObject, "tMesh", true);
                topText.transf.localPosition = new Vector3(0, 0, -2);
                topText.transf.localRotation = Quaternion.identity;
                topText.color = (workAreaType == 0) ? ColorUtils.HexToColor("#6E3000FF") : ColorUtils.HexToColor("#281E37FF");
                topText.TextContainerSize = topSpr.GetComponent<tk2dSlicedSprite>().dimensions;
                topText.horizontalOverflow = HorizontalWrapMode.Overflow;
                topText.FontSize(40);
                topText.canvasOverrideSorting = true;

                topText.text = wordText.text;
                posFaceText = topText.transf.localPosition;
                posFaceText.y = 3;
                topText.transf.localPosition = posFaceText;
            }
            Vector2[] objPosHolder = new Vector2[countWords];

            // Computes one scale so that all tiles fit the area, capped at scaleMax, and fills
            // objPosHolder with each tile's local position.
            currentDefScale = CalcScaleIcon.GetObjsScaleToFitArea(wordSizes,
                                                                  wordsPadding,
                                                                  new Rect(0, 0, parentAreaRect.width, parentAreaRect.height),
                                                                  ref objPosHolder,
                                                                  padding,
                                                                  scaleMax,
                                                                  itemsAlignment,
                                                                  null,
                                                                  false,
                                                                  false
                                                                  );
            // Assigns the field (the local wordHeight shadows it): half of the first tile's height
            // at the chosen scale, used for the drag z offset.
            this.wordHeight = wordSizes[0].y / 2 * currentDefScale;
            wordsPadding.x *= currentDefScale;
            wordsPadding.y *= currentDefScale;

            for (int a = 0; a < countWords; a++)
            {
                wordObjs[a].transform.localScale = Vector3.one * currentDefScale;
                wordObjs[a].transform.localPosition = new Vector3(objPosHolder[a].x, objPosHolder[a].y, rowPosZ);
                // ItemAnim returns the tile to this position on release; ReinitWords overwrites it
                // after each reorder.
                wordObjs[a].AddComponent<ItemAnim>().startPosition = wordObjs[a].transform.localPosition;
            }

            //если результат есть и отгадано всё верно - тренд прекрасному! :)
            if (bLoadResult)
                if (CheckAllCorrect(bLoadResult)) StartCoroutine(EffectWordRotate());
        }

        private void ResetCollisions()
        {
        }

        public override void SetPause(bool enable)
        {
            _pause = enable;
            // Disabling the component stops Update, so no drag or hint input is processed while
            // paused.
            this.enabled = !enable;
        }
        /// <summary>
        /// If the hint interrupts a drag, the tile goes back to its start position and size and its
        /// sprites are lowered before the drag reference is cleared.
        /// </summary>
        protected override void OnInterruptHelper()
        {
            fixReinit = false;
            if (dragObj != null)
            {
                dragObj.GetComponent<ItemAnim>().setToStartPos();
                dragObj.GetComponent<ItemAnim>().ScaleObjToDefault(3);

                MoveWordSprite(dragObj);
                dragObj = null;
            }
        }

        void Update()
        {
            // The base hint animation is allowed only while nothing is being dragged.
            isCanAnimHelper = dragObj == null;

            if (!InitBaseTaskUpdate(false, true)) return;

            if (InputS.GetMouseButtonDown(0) && dragObj == null)
            {
                fixReinit = false;
                RaycastHit hit;

                if (Physics.Raycast(MainCamera.ScreenPointToRay(posMouse), out hit, CyvibexController.RayDistance))
                {
                    // The ray hits a sprite collider, so the WordScript is taken from that
                    // collider's parent, the tile root.
                    m_wordScript = hit.collider.transform.parent != null ? hit.collider.transform.parent.GetComponent<WordScript>() : null;

                    // Fixed tiles can be picked up only when the move-yellow behaviour is enabled;
                    // otherwise the click is ignored.
                    if (m_wordScript != null && (!m_wordScript.isMarkDef || improvingUX_moveYellow))
                    {
                        dragObj = m_wordScript.gameObject;
                        

                        //если кликнули по ссылке то подсветим
                        if (!m_wordScript.isMarkDef)
                        {
                            hitToStaticWord = false;
                            CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.buttonClickDown);
                            // Pointer-to-tile offset kept for the whole drag.
                            shiftDrag = new Vector2(dragObj.transform.position.x - posDrag.x, dragObj.transform.position.y - posDrag.y);
                        
                            Vector3 newPosLocal = dragObj.transform.localPosition;
                            // Brings the tile half a word height in front of the resting row.
                            newPosLocal.z = rowPosZ - wordHeight/2;
                            dragObj.transform.localPosition = new Vector3(newPosLocal.x + shiftDrag.x, newPosLocal.y + shiftDrag.y, newPosLocal.z);
                            inxWord = m_wordScript.inxWord;
                            inxColisL_prev = -1; inxColisR_prev = -1;
                            m_wordScript.Dragged = true;

                            dragPosLast = dragObj.transform.localPosition;

                            // Shows the grey placeholder in the tile's current slot.
                            SetTmpUObj(dragObj, newPosLocal); //включаем рамку   
                            // Turns off its own root collider so the sideways rays cast from the
                            // dragged tile do not hit the tile itself.
                            dragObj.GetComponent<BoxCollider>().enabled = false;
                        }
                        else if (improvingUX_moveYellow)
                        {
                            // A fixed tile only follows the pointer; it never reorders and
                            // animates back on release.
                            hitToStaticWord = true;
                            shiftDrag = new Vector2(dragObj.transform.position.x - posDrag.x, dragObj.transform.position.y - posDrag.y);
                        }

                        dragObj.transform.DOScale(currentDefScale * 1.2f, 0.2f);//increase scale obj on 20%
                        MoveWordSprite(dragObj, true);

                    }
            }

            }
            else if (InputS.GetMouseButtonUp(0))
            {
                // A release with nothing dragged is ignored.
                if (dragObj == null) return;
                
                m_wordScript.Dragged = false;
                m_wordScript.ClearListColl();

                if (!m_wordScript.isMarkDef)
                {
                    dragObj.GetComponent<BoxCollider>().enabled = true;
                }

                dragObj.transform.localPosition = new Vector3(dragObj.transform.localPosition.x, dragObj.transform.localPosition.y, rowPosZ);

                CyvibexController.soundControl.PlayNewAudioOnce(
                                hitToStaticWord? CyvibexController.soundControl.failureClip
                                : CyvibexController.soundControl.buttonClickUp);
                // ItemAnim moves the tile to its start position, which ReinitWords has already set
                // to its new slot.
                dragObj.GetComponent<ItemAnim>().animToStart = true;
                dragObj.transform.DOScale(currentDefScale, 0.2f);
                MoveWordSprite(dragObj);
                // Counts the correct slots first, so the hint can stop on progress before the
                // full-answer check is reported.
                CheckCorrectWords();

                CheckAllCorrect(false);
                dragObj = null;
            }

            if (dragObj != null)
            {
                // A fixed tile is pulled to z -220; a movable tile keeps the z it was given on
                // mouse-down.
                dragObj.transform.position = new Vector3(posDrag.x + shiftDrag.x, posDrag.y + shiftDrag.y, (hitToStaticWord ? -220 : dragObj.transform.position.z));
                // Compares squared magnitudes, not the distance moved, so sensitivity depends on
                // how far the tile is from the area origin. For example, going from x = 100 to x =
                // 101 gives 10201 - 10000 = 201 and triggers a check, while going from x = 0 to x
                // = 10 gives only 100 and does not.
                if ((Mathf.Abs(dragObj.transform.localPosition.sqrMagnitude - dragPosLast.sqrMagnitude) > 200)&&!hitToStaticWord) 
                {
                    
                    // Direction is +1 for rightward motion, -1 for leftward and 0 for none; it
                    // picks the side of the leading-edge probe in ProcessCollision.
                    int dragDirection = (dragObj.transform.localPosition.x > dragPosLast.x) ? 1 : ((dragObj.transform.localPosition.x == dragPosLast.x) ? 0 : -1);
                    ProcessCollision(inxWord, m_wordScript, dragDirection);
                    dragPosLast = dragObj.transform.localPosition;
                }
                
            }
        }
        public override void DoEffectsOnDoneTask(bool isResultLoading)
        {
            base.DoEffectsOnDoneTask(isResultLoading);
            StartCoroutine(EffectWordRotate());
        }

        /// <summary>
        /// Lifts every sliced sprite of a tile by 0.6 of its height, or returns it to 0, tweened
        /// over 0.15 s. It does nothing when the up-selected behaviour is disabled.
        /// </summary>
        void MoveWordSprite(GameObject word, bool up = false)
        {
            if (!improvingUX_moveUpSel) return;

            // Compares only the quaternion's x component: with x zero the sprites move along local
            // Y, otherwise along local Z.
            bool R90 = word.transform.localRotation.x == 0;
            tk2dSlicedSprite[] sprs = word.GetComponentsInChildren<tk2dSlicedSprite>();
            foreach (tk2dSlicedSprite s in sprs)
            {
                vShift = up ? s.dimensions.y * 0.6f : 0;
                if (R90) s.transform.DOLocalMoveY(vShift, 0.15f);
                else s.transform.DOLocalMoveZ(vShift, 0.15f);
            }
            // With this flag set, a movable tile's root collider follows the lifted sprites.
            if (Features.HasFlag("UnjumbleWordsShiftColliderWithSprite") && !hitToStaticWord)
                word.GetComponent<BoxCollider>().center = new Vector3(0, vShift, 1);
        }

        /// <summary>
        /// Finds the dragged tile's left and right neighbours and, when they are two different
        /// words from its own group, passes them to ReinitWords. Two probes are used, one from the
        /// tile's centre and one from its leading edge.
        /// </summary>
        private void ProcessCollision(int inxWDrag, WordScript wordScript, int dragDirection)
        {
            int mgroup = wordScript.iMarkGroup;

            int inxLeft = -1, inxRight = -1;

            // Roughly 90% of the tile's scaled width; half of it shifts the second probe to the
            // leading edge.
            float scaleSpr = dragObj.GetComponentInChildren<tk2dSlicedSprite>().dimensions.x * dragObj.transform.localScale.x * 0.9f;

            Vector2[] idxLeftRight = new Vector2[] { new Vector2(-1, -1), new Vector2(-1, -1) };
            int inxWGroup = 0;
            for (int n = 0; n < idxLeftRight.Length; n++)
            {
                idxLeftRight[n].x = -1;
                idxLeftRight[n].y = -1;
                Vector3 pos = dragObj.transform.position;
                if (Features.HasFlag("UnjumbleWordsShiftColliderWithSprite"))
                    pos.y += vShift;

                // Probe 1 starts half that width ahead in the drag direction; probe 0 stays at the
                // centre.
                if (n == 1) { if (dragDirection > 0) pos.x += scaleSpr / 2; else if (dragDirection < 0) pos.x -= scaleSpr / 2; }

                RaycastHit hit, hit_;
                //right
                if (Physics.Raycast(pos, Vector3.right, out hit, CyvibexController.ScreenWidth))
                if (hit.collider.name.IndexOf("word_") > -1)
                {               
                    WordScript wordScript_ = hit.collider.transform.GetComponent<WordScript>();
                    // The group is overwritten on every hit, so the last hit in probe order
                    // decides it, and it stays 0 if nothing is hit.
                    inxWGroup = wordScript_.iMarkGroup;
                    idxLeftRight[n].y = wordScript_.inxWord;
                }
                //left
                if (Physics.Raycast(pos, Vector3.left, out hit_, CyvibexController.ScreenWidth))
                if (hit_.collider.name.IndexOf("word_") > -1)
                {
                    WordScript wordScript_ = hit_.collider.transform.GetComponent<WordScript>();
                    inxWGroup = wordScript_.iMarkGroup;
                    idxLeftRight[n].x = wordScript_.inxWord;
                }

            }
            // The leading-edge probe is used by default; the centre probe wins whenever its
            // neighbours differ from the previous call's centre neighbours.
            inxLeft = (int)idxLeftRight[1].x;
            inxRight = (int)idxLeftRight[1].y;

            if (idxsLeftRightLast[0] != idxLeftRight[0])
            {
                inxLeft = (int)idxLeftRight[0].x;
                inxRight = (int)idxLeftRight[0].y;
            }


            idxsLeftRightLast = idxLeftRight;
            // With both sides -1 there is nothing to insert next to, and with fixReinit set the
            // hint's fake drag must not reorder.
            if ((inxLeft != inxRight) && (!fixReinit) && inxWGroup == mgroup)
            {
                ReinitWords(inxWDrag, inxLeft, inxRight);
            }
        }

        /// <summary>
        /// Alternative neighbour finder that uses the overlap list kept by WordScript instead of
        /// rays. It acts only when exactly one tile overlaps the dragged one.
        /// </summary>
        void ProcessCollisionNew(int inxWDrag, WordScript wordScript)
        {
            string strColl = "";
            float dragObjX = dragObj.transform.position.x;

            float width = dragObj.GetComponent<BoxCollider>().size.x;
            float dragObjXLeft = dragObjX - width / 2;
            float dragObjXRight = dragObjX + width / 2;

            int inxLeft = -1, inxRight = -1;

            int mgroup = 0;

            for (int a = 0; a < wordScript.listCollisionObjs.Count; a++)
            {
                GameObject colObj = wordScript.listCollisionObjs[a];
                strColl += colObj.transform.parent.name + "   ";
                float wordObjX = colObj.transform.parent.position.x;
                float widthWord = colObj.GetComponent<BoxCollider>().size.x;
                float wordObjXLeft = colObj.transform.parent.position.x - widthWord / 2;
                float wordObjXRight = colObj.transform.parent.position.x + widthWord / 2;
                if (wordScript.listCollisionObjs.Count == 1)
                {
                    WordScript colScript = colObj.transform.parent.GetComponent<WordScript>();
                    mgroup = colScript.iMarkGroup;
                    // If the dragged tile's right edge is between the other tile's centre and its
                    // right edge, the dragged tile goes after it; if an edge of the dragged tile
                    // is in the other tile's left half, it goes before it.
                    if ((dragObjXRight > wordObjX) && (dragObjXRight < wordObjXRight)) inxLeft = colScript.inxWord;
                    else if ((dragObjXLeft < wordObjX) && (dragObjXLeft > wordObjXLeft) || ((dragObjXRight > wordObjXLeft) && (dragObjXRight < wordObjX))) inxRight = colScript.inxWord;
                    Debug.Log("inxLeft = " + inxLeft + "   inxRight = " + inxRight);

                }
            }

            if ((inxLeft != inxRight) && (!fixReinit && mgroup == wordScript.iMarkGroup)) ReinitWords(inxWDrag, inxLeft, inxRight);
        }


        /// <summary>
        /// Moves the dragged word in iListWord next to the given neighbours, then rebuilds the
        /// layout in the new order. For example, with order [0,1,2,3] and word 3 dragged between 0
        /// and 1, removing it gives [0,1,2] and inserting at 1 gives [0,3,1,2].
        /// </summary>
        private void ReinitWords(int inxWDrag, int inxWColisL, int inxWColisR)
        {
            //находим индекс в списке перетаскиваемого объекта
            int inxListCollisionWordL = inxWColisL > -1 ? iListWord.IndexOf(inxWColisL) : -1;
            // Word indices are converted to display slots, since inserts and removals work on
            // slots.
            int inxListCollisionWordR = inxWColisR > -1 ? iListWord.IndexOf(inxWColisR) : -1;
            int inxNewIWord = -1;

            // The same pair of slots as last time means the tile is still in the same gap, so no
            // reorder is done.
            if ((inxListCollisionWordL != inxColisL_prev) || (inxListCollisionWordR != inxColisR_prev))
            {
                inxColisL_prev = inxListCollisionWordL;
                inxColisR_prev = inxListCollisionWordR;

                if ((inxListCollisionWordL > -1) && (inxListCollisionWordR > -1))
                {
                    // Insert after the left neighbour. When the word comes from the left of it,
                    // removing it moves the neighbour down one slot, so the neighbour's old slot
                    // is already the place right after it. For example, [0,1,2,3] with 0 dragged
                    // between 2 and 3 gives [1,2,3], and inserting at 2 gives [1,2,0,3].
                    inxNewIWord = inxListCollisionWordL;
                    //теперь переставляем
                    int iOldWord = iListWord.IndexOf(inxWDrag); //старый индекс в списке перетаскиваемого слова

                    iListWord.RemoveAt(iOldWord);
                    if (iOldWord > inxNewIWord)
                        iListWord.Insert(inxNewIWord + 1, inxWDrag);
                    else if (iOldWord < inxNewIWord) iListWord.Insert(inxNewIWord, inxWDrag);
                }
                else if ((inxListCollisionWordL == -1) && (inxListCollisionWordR > -1))
                {
                    // Only a right neighbour: insert before it. For example, [0,1,2,3] with 3
                    // dragged before 0 gives [3,0,1,2]; coming from the left, the slot is one
                    // lower after the removal.
                    inxNewIWord = inxListCollisionWordR;
                    //теперь переставляем
                    int iOldWord = iListWord.IndexOf(inxWDrag); //старый индекс в списке перетаскиваемого слова
                    if (iOldWord > -1 && iOldWord < iListWord.Count) iListWord.RemoveAt(iOldWord);
                    if (iOldWord > inxNewIWord)
                        iListWord.Insert(inxNewIWord, inxWDrag);
                    else if (iOldWord < inxNewIWord) iListWord.Insert(inxNewIWord - 1, inxWDrag);
                }
                else if ((inxListCollisionWordL > -1) && (inxListCollisionWordR == -1))
                {
                    // Only a left neighbour: the same rule as when both neighbours exist,
                    // inserting right after the left neighbour.
                    inxNewIWord = inxListCollisionWordL;
                    //теперь переставляем
                    int iOldWord = iListWord.IndexOf(inxWDrag); //старый индекс в списке перетаскиваемого слова
                    iListWord.RemoveAt(iOldWord);
                    if (iOldWord > inxNewIWord)
                        iListWord.Insert(inxNewIWord + 1, inxWDrag);
                    else if (iOldWord < inxNewIWord) iListWord.Insert(inxNewIWord, inxWDrag);
                }

            }

            if (inxNewIWord == -1) return; //нет перестановок

            //надо перестроить иконки друг вслед за другом
            string[] arrStrText = new string[countWords];
            // Collects the texts in the new display order to size the layout.
            for (int n = 0; n < wordObjs.Length; n++)
            {
                if (n >= iListWord.Count) continue;
                Transform t = wordObjs[iListWord[n]].transform.Find("faceSpr");
                ISunText tC = (t.GetComponentInChildren<ISunText>());
                arrStrText[n] = tC.text;                
            }


            //create temp var holding final size
            ISunText tmpUObjSprText = (tmpUObj.transform.Find("tmpSpr").GetComponentInChildren<ISunText>());
            float textWidth = 0, textHeight = 0;
            Vector2[] wordSizes = new Vector2[countWords];
            //позаботимся о нужном количестве элементов в строке по горизонтали, если шрифт += 1 становится больше чем область, уменьшаем в пределах целого
            #region calc collider
            Vector2 wordsPadding = _wordsPaddingDef;
            Vector2 padding = _wordsPaddingDef;
            // Each word is measured by placing its text in the placeholder's text and reading the
            // preferred size, with the same padding as at creation.
            for (int a = 0; a < countWords; a++)
            {
                if (arrStrText[a] != null)
                {
                    tmpUObjSprText.text = arrStrText[a];
                    textWidth = tmpUObjSprText.preferredWidth + CyvibexController.GetPadding() * 2;
                    textHeight = tmpUObjSprText.preferredHeight + CyvibexController.GetPadding();
                    wordSizes[a] = new Vector2(textWidth, textHeight);
                }
            }
            //если шрифта хватает умещаем всё в 1-у строку

            Vector2[] sizes = new Vector2[countWords];
            // Same fit as at creation, but with the area rectangle shifted left by half its width.
            currentDefScale = CalcScaleIcon.GetObjsScaleToFitArea(wordSizes, wordsPadding,
                                                    new Rect(-rectWorkArea.width / 2f, 0, rectWorkArea.width, rectWorkArea.height), ref sizes, padding,
                                                    scaleMax, itemsAlignment, null, false, false);

            wordHeight = wordSizes[0].y / 2 * currentDefScale;
            wordsPadding.x *= currentDefScale;
            wordsPadding.y *= currentDefScale;
            #endregion
            Vector3 newPos = Vector3.zero;
            for (int n = 0; n < countWords; n++)
            {
                if (n >= iListWord.Count) continue;

                newPos = new Vector3(sizes[n].x, sizes[n].y, rowPosZ);
                wordObjs[iListWord[n]].transform.localScale = Vector3.one * currentDefScale;
                // Other tiles jump straight to their slots. The dragged tile stays under the
                // pointer; only the placeholder moves to its new slot, and the tile keeps its 1.2x
                // size.
                if (iListWord[n] != inxWDrag)
                {
                    wordObjs[iListWord[n]].transform.localPosition = newPos;
                }
                else
                {
                    SetTmpUObj(wordObjs[iListWord[n]], newPos);
                    wordObjs[iListWord[n]].transform.localScale = Vector3.one * currentDefScale * 1.2f;
                }
                // Every start position is updated, so the dragged tile animates to its new slot on
                // release.
                wordObjs[iListWord[n]].GetComponent<ItemAnim>().startPosition = newPos;
            }
            
        }

        /// <summary>
        /// Builds the placeholder from the same prefab as the tiles. Its face is renamed "tmpSpr"
        /// so lookups for "faceSpr" never find it, and its root is not named "word_" so sideways
        /// rays ignore it.
        /// </summary>
        void CreateTmpUObj(int workAreaType = 0)
        {
            GameObject objPrefab = (workAreaType == 0) ? unjumObj : unjum1Obj;

            tmpUObj = Instantiate(objPrefab, Vector3.zero, Quaternion.identity);
            tmpUObj.transform.parent = oWorkArea.transform;
            tmpUObj.name = "tmpUObj";

            Transform face = tmpUObj.transform.Find("faceSpr");
            face.name = "tmpSpr";

            Vector3 p = tmpUObj.transform.position;
            // Placed 50 units behind this object's z.
            p.z = transform.position.z + 50; //move background tmpUObj
            tmpUObj.transform.position = p;
            ISunText face_text = UTextCreate.CreateUiTextGO(face.gameObject, "tMesh", true);
            face_text.TextContainerSize = face.GetComponent<tk2dSlicedSprite>().dimensions;
            face_text.horizontalOverflow = HorizontalWrapMode.Overflow;
            face_text.FontSize(40);
            face_text.canvasOverrideSorting = true;
        }
        /// <summary>
        /// Sizes the placeholder to the word's face at the word's current scale, tints it grey and
        /// translucent, clears its text so it shows only an outline-like box, and moves it to the
        /// given slot at z 10.
        /// </summary>
        void SetTmpUObj(GameObject wordObj, Vector3 pos)
        {
            ISunText f = (tmpUObj.transform.Find("tmpSpr").GetComponentInChildren<ISunText>());
            f.horizontalOverflow = HorizontalWrapMode.Overflow;
            f.text = "";

            Transform face = wordObj.transform.Find("faceSpr");
            f.transf.parent.GetComponent<tk2dSlicedSprite>().dimensions = face.GetComponent<tk2dSlicedSprite>().dimensions * wordObj.transform.localScale.x;
            f.transf.parent.GetComponent<tk2dSlicedSprite>().color = new Color(0.7f, 0.7f, 0.7f, 0.35f);
            
            pos.z = 10;
            tmpUObj.transform.localPosition = pos;
        }

        /// <summary>
        /// Hint step: finds the first slot whose movable tile does not hold the expected word, then
        /// animates the hand from the tile that does hold it to that slot. After repeated hints on
        /// the same slot, it may first rebuild the area at a different size.
        /// </summary>
        protected override bool AnimHelper()
        {
            if (!base.AnimHelper()) return false;

            int firstIncorrect = 0, firstRef = -1, firstNotWasFullIdx=-1;
            //находим неверно введённое слово и указываем на него
            for (int i = 0; i < wordObjs.Length; i++)
            {
                // Fixed tiles are skipped; they never move, so their slot is never a wrong answer.
                if (!wordObjs[iListWord[i]].GetComponent<WordScript>().isMarkDef)//если не link - проверяем правильность сортировки
                {
                    if (wordObjs[iListWord[i]].GetComponentInChildren<ISunText>().text != wordsDef[i])
                    {
                        firstNotWasFullIdx = i;
                        break;
                    }
                }
            }
            // Every movable slot is right, so there is nothing to hint.
            if (firstNotWasFullIdx == -1) return false;

            //#regen text variant
            if (firstNotWasFullIdx == firstIncorrectIdxLast) indexRepetitionsCount++;
            else indexRepetitionsCount = 0;
            firstIncorrectIdxLast = firstNotWasFullIdx;
            
            // The counter starts at 0 on a new slot, so the fourth hint in a row on the same slot
            // triggers a rebuild, at most twice per task.
            if (indexRepetitionsCount>2 && attemptsCount < 2)
            {
                // Removes every tile and the placeholder, then saves the current order so that
                // CreateUnjamble can reload it instead of reshuffling, provided the save is not
                // skipped by its guards.
                foreach (Transform child in oWorkArea.transform) { Destroy(child.gameObject); } //чисто элементы тестов     
                SaveResult();
                // Changes the area size to force a new layout: the first rebuild adds 2 paddings
                // of width and removes 2 of height, the second does the reverse with 4. For
                // example, with padding 10 and an area of 1000x200, this gives 1020x180 and then
                // 980x220.
                oWorkArea.GetComponent<BoxCollider>().size = new Vector3(
                                                        rectWorkArea.width + (attemptsCount == 0 ? 2 : -4) * CyvibexController.padding,
                                                        rectWorkArea.height - (attemptsCount == 0 ? 2 : -4) * CyvibexController.padding, 0);
                CreateUnjamble(oWorkArea, workAreaType);
                attemptsCount++;
            }

            firstIncorrect = iListWord[firstNotWasFullIdx];
            for (int i = firstNotWasFullIdx + 1; i < wordObjs.Length; i++)
            {
                // Looks only at later slots for the expected word; if it is not found, the hand is
                // stopped.
                if (wordObjs[iListWord[i]].GetComponentInChildren<ISunText>().text == wordsDef[firstNotWasFullIdx])
                {
                    firstRef = iListWord[i];
                    break;
                }
            }
            if (firstRef > -1)
            {
                Vector3 posRef = wordObjs[firstRef].transform.position;
                Vector2 dimensFaceFirstRef = wordObjs[firstRef].GetComponentInChildren<tk2dSlicedSprite>().dimensions;
                Vector3 posIncor = wordObjs[firstIncorrect].transform.position;
                Vector2 dimensFaceIncorrect = wordObjs[firstIncorrect].GetComponentInChildren<tk2dSlicedSprite>().dimensions;
                
                // The hand's target is moved left from the wrong slot's centre: by 45% of the
                // wrong tile's width when that tile is wider, otherwise by a third of the
                // reference tile's height.
                if (dimensFaceIncorrect.x > dimensFaceFirstRef.x) posIncor.x -= dimensFaceIncorrect.x * 0.45f;
                else posIncor.x -= dimensFaceFirstRef.y / 3;

                Vector3 destHand = posRef;
                // Normally the hand starts half its height below the reference tile; during
                // auto-testing it targets the wrong slot, 20 units to the right.
                if (!isAutoTestingByHelper)
                    destHand.y -= HandHelper.size.y / 2;
                else
                {
                   destHand = posIncor;
                   destHand.x += 20;
                }

                HandHelper.Instance.AnimHelper(posRef, posIncor, destHand,
                    "move1(1.0);down(0.5);cafake(fix);move2(1.0);upreal(0.5);mofake(1.0);upfake(0.5);cafake(unfix);mofake3(0.2)", true,
                     delegate (string s) {
                        // The script's "fix" and "unfix" marks block and re-enable reordering
                        // around the hand's fake drag, so the demonstration does not rearrange the
                        // tiles.
                        if (s == "fix")
                            fixReinit = true;
                        else if (s == "unfix")
                            fixReinit = false;
                    }
                );
            }
            else HandHelper.AnimHelperStop(false);

            return true;
        }
        /// <summary>
        /// Blocks reordering for 4 seconds.
        /// </summary>
        IEnumerator FixUntilAnim()
        {

            fixReinit = true;
            yield return new WaitForSeconds(4);
            fixReinit = false;
        }

        protected override void OnDestroyTask()
        {
            base.OnDestroyTask();
            // Stops the rotation delay and any other coroutine, so none runs on a destroyed task.
            StopAllCoroutines();
        }

        /// <summary>
        /// Builds the expected verse by removing the braces. A "{" that directly follows a
        /// non-space character is turned into a space so the words stay separate. For example, "a{b
        /// c} d" becomes "a b c d" and "a {b} c" becomes "a b c".
        /// </summary>
        private string PreProcessVerse(string sText)
        {
            string resultPreProcessVerse = sText.Replace("}", "");
            //вычленим слова из фигурных скобок, необходимо в задаче построить отдельно, с сортировкой
            int inxLeft=0, inxPos=0;
            while (inxLeft > -1)
            {
                inxLeft = resultPreProcessVerse.IndexOf('{', inxPos);
                if (inxLeft < 0) break;//закончили вычленять

                inxPos = inxLeft + 1; //проверяем после скобки слово
                if ((inxLeft > 0) && (resultPreProcessVerse.Substring(inxLeft-1,1) != " "))//если перед скобкой нет пробела пробелим
                {
                    // The replacement keeps the string length, so searching from inxLeft + 1 stays
                    // valid.
                    resultPreProcessVerse = resultPreProcessVerse.Substring(0,inxLeft) + " " + resultPreProcessVerse.Substring(inxLeft+1);
                }
            }
            
            resultPreProcessVerse = resultPreProcessVerse.Replace("{", "").Replace("}", "").Trim();

            return resultPreProcessVerse;
        }//private string PreProcessVerse(..
        
        /// <summary>
        /// Counts the slots whose tile text equals the verse word at the same position, using only
        /// the verse text before the first "&lt;". Reference tiles never count. For example, with
        /// the verse "a b c &lt;r&gt;" and the order b, a, c, &lt;r&gt;, the count is 1.
        /// </summary>
        private void CheckCorrectWords(){
            wordCorrectCount = 0;
            string data = verseText;
            int n = verseText.IndexOf("<");
            if (n > -1)
                data = verseText.Substring(0, n);
            string[] arrv = data.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < wordObjs.Length; i++)
            {
                string cell_str = wordObjs[iListWord[i]].GetComponentInChildren<ISunText>().text;
                if ((cell_str.IndexOf('<') == -1) && (i < arrv.Length) && arrv[i] == cell_str)
                {
                    wordCorrectCount++;
                }
            }
            // The hint stops only when the count grows, so moving a word away from a correct slot
            // does not stop it.
            if (wordCorrectCount > wordCorrectCountLast)
                StopHintHelper();
            wordCorrectCountLast = wordCorrectCount;
        }

		private bool CheckAllCorrect(bool isLoad = false)
		{
			

			// Joins the tile texts in display order; for example, tiles a, b, c give "a b c " and,
			// after Trim, match the verse "a b c".
			string strT = "";
			for (int i = 0; i < wordObjs.Length; i++)
				strT += ((wordObjs[iListWord[i]]).GetComponentInChildren<ISunText>()).text + " ";
            bool bCorrect = verseText == strT.Trim();
            SelectedAnswCount = bCorrect ? 1 : 0;
            NotifyOnNewAnswerGiven(bCorrect, isLoad);
            return bCorrect;
		}

        public override void SaveResult()
        {
            // Nothing is saved in preview mode or before the task has finished loading.
            if (PreviewMode || !_loaded) return;
            if (task == null) { Debug.LogWarning("no current task init, can't save result!"); return; }
            if (oWorkArea == null) { Debug.LogWarning("No working area found, thus no result saved."); return; }

            TaskUnjumbleResult curTaskResult = new TaskUnjumbleResult(task.taskId, task.view);


            string k = "";
            // Tiles with empty text are left out. A text goes inside braces when the isMarkDef
            // check passes, so that on reload PreProcessWords turns it back into a fixed "^" token
            // instead of treating it as a plain word.
            for (int i = 0; i < wordObjs.Length; i++)
            {
                if (wordObjs[iListWord[i]].GetComponentInChildren<ISunText>().text.Length > 0)
                {
                    if (wordObjs[i].GetComponent<WordScript>().isMarkDef)
                        k += "{" + wordObjs[iListWord[i]].GetComponentInChildren<ISunText>().text + "} ";
                    else k += wordObjs[iListWord[i]].GetComponentInChildren<ISunText>().text + " ";
                }
            }

            curTaskResult.verse = k.Trim();

            SaveCurrentResult(curTaskResult);
        }//public override void SaveResult()..

        void LoadResult()
        {
            // A saved status is restored even when the saved verse is empty; only a non-empty
            // verse counts as a saved order.
            bLoadResult = false;
            TaskUnjumbleResult tSavedResult = (TaskUnjumbleResult)LessonResult.GetTaskResult(task);
            if (tSavedResult != null)
            {
                bLoadResult = !string.IsNullOrEmpty(tSavedResult.verse);
                currStatus = tSavedResult.status;
            }

            if (bLoadResult)
            {
                result = tSavedResult;
                //восстанавливаем состояние, строка с состояниме
                words = PreProcessWords(result.verse);
            }
            else
            {
                //формируем случайным образом расположение слов в строке
                words = PreProcessWords(sText, true);
            }
        }//void LoadResult()
        //---------------------------------------------------------------
        IEnumerator EffectWordRotate()
        {

            // A short delay before every tile's WordScript starts its rotation.
            yield return (new WaitForSeconds(0.2f));

            for (int n = 0; n < wordObjs.Length; n++)
                wordObjs[n].GetComponent<WordScript>().bStartRotate = true;

        }

        /// <summary>
        /// Turns the tiles 270 degrees about X; the last tile is left out unless bNoRef is set.
        /// </summary>
        void SetDone()
        {
            int wordCount = bNoRef ? wordObjs.Length : wordObjs.Length - 1;
            for (int a = 0; a < wordCount; a++)
            {
                wordObjs[a].transform.Rotate(270, 0, 0);
            }
        }
        public void OnVoiceoverFinished()
        {
            // Starts a 15-unit circle timer on the forward button, with no icon.
            frwButtonTScript.SetCircleTimer(15, false, CyvibexController.ButtonTypes.NoIcon);
        }//public void OnVoiceoverFinished()..

    }//public class TaskUnjumbleWordsScript : TaskScript

}//namespace Cyvibex.TaskScripts..
