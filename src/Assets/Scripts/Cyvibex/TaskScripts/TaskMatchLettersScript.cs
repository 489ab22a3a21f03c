/*
 * Runs a matching task: the player drags image stickers from a bottom tray onto placeholders, one
 * row per match item, each row labelled with its first-part text. Start lays out the title, the
 * framed rows and the tray, then requests the part-two textures. TexturesLoaded builds the
 * stickers from them, restores saved matches and calls SetTask. Update handles press, drag and
 * release through mouse raycasts, and each drop onto a placeholder triggers CheckAllCorrect. The
 * placeholders' stickerSticked references are the shared state that checking, loading and
 * SaveResult all read.
 */
using Cyvibex.IO;
using Cyvibex.Models.Results;
using Cyvibex.Models.Tasks;
using Cyvibex.TaskScripts.Common;
using UnityEngine;

namespace Cyvibex.TaskScripts {
    public class TaskMatchLettersScript : TaskScript {

        public GameObject whiteFramePrefab;

        private TaskMatch task;

        /// <summary>
        /// Sticker currently being dragged; while it is non-null a new press cannot start another
        /// drag.
        /// </summary>
        private GameObject dragObj = null;
        /// <summary>
        /// Script of the dragged sticker, set on press and read every frame for its home depth.
        /// </summary>
        private StickerScript dragScript;
        private bool bFlagHide = false;
        /// <summary>
        /// Height of the title bubble, set in Start and used to size the frame and the tray.
        /// </summary>
        private float contentHeight = 0f;
        private GameObject particlesObj;
        /// <summary>
        /// Both are computed in Start and read by TexturesLoaded, so Start must finish before the
        /// textures arrive.
        /// </summary>
        private float stickerMargin;
        private float stickerHeight;
        private TaskMatchResult result;
        /// <summary>
        /// Filled in matchItemsOrderedByPart2 order, the same order as the tray slots.
        /// </summary>
        private StickerScript[] stickerScripts;
        /// <summary>
        /// Placeholder under the pointer at the last release, or null if none; CheckAllCorrect
        /// walks up from it.
        /// </summary>
        private GameObject placeholderHit;
        /// <summary>
        /// Container whose children are the row clones, each with a "Placeholder" and a "Text"
        /// child.
        /// </summary>
        private GameObject placeholodersObj;

        void Start() {
            // A null task or an empty item list stops Start before anything is built, so
            // TexturesLoaded is never requested.
            task = (TaskMatch)InitCurrentTask();
            
            if (null == task) {
                return;
            }

            if (task.matchItems.Length == 0) {
                Debug.LogWarning("Match items for this task not found.");
                return;
            }    
            
            Rect rcTitleBubble = new Rect(0f, 0f, 0f, 0f);
            // The second term is multiplied by zero, so yPos is half the screen height, the top
            // edge.
            float yPos = CyvibexController.ScreenHeight / 2f - CyvibexController.ScreenHeight / 100f * 0f;
            GameObject headerArea = TaskUtils.CreateAreaUI("headerArea", this.gameObject, yPos, 12f, 100f, out rcTitleBubble, -50f, false);
            
            TaskUtils.CreateBubble(sTitle, new Vector2(rcTitleBubble.width, rcTitleBubble.height), "BubbleTitle", headerArea.transform,
                                   -10f, false, 0f, 0f, new Vector4(CyvibexController.GetPadding(), CyvibexController.GetPadding(), CyvibexController.GetPadding(), 0f),
                                   string.Empty, new Color(1f, 1f, 1f, 0f),
                                   default(Color), default(Color), false, TaskUtils.Anchor.UpperCenter);

            contentHeight = rcTitleBubble.height;

            // Top of the frame sits just below the header; cell1X is the top of the first row, one
            // padding lower.
            float frameTop = CyvibexController.ScreenHeight / 2f - contentHeight;
            float cell1X = frameTop - CyvibexController.padding;
            float fWidth = CyvibexController.ScreenWidth - (CyvibexController.padding * 2f);
            // Frame is 45% of screen height plus 2.5% of that per item: with 4 items, 0.45H plus
            // 0.045H gives 0.495H.
            float frameHeight = CyvibexController.ScreenHeight / 2f * 2 * 0.45f;
            float additionalH = task.matchItems.Length * 0.025f * frameHeight;
            frameHeight += additionalH;
            float fHeight = frameHeight - (CyvibexController.padding * 2f);

            GameObject horizontalFrame = Instantiate(whiteFramePrefab);
            horizontalFrame.name = "Frame";
            horizontalFrame.transform.parent = this.transform;
            horizontalFrame.transform.localPosition = new Vector3(0f, frameTop - frameHeight / 2f, -1f);
            horizontalFrame.GetComponent<Handlers.WhiteFrame>().SetDimensions(new Vector2(fWidth, frameHeight), CyvibexController.padding);

            // Scene templates are looked up by name, cloned once per row and destroyed after the
            // loop.
            GameObject curPlaceholder = gameObject.transform.Find("PlaceholderArea").gameObject;
            GameObject itemHorLine = transform.Find("HorizontalLinePrefab").gameObject;

            placeholodersObj = new GameObject();
            placeholodersObj.name = "Placeholders";
            placeholodersObj.transform.parent = transform;
            placeholodersObj.transform.localPosition = new Vector3(0f, 0f, -1f);
            
            // Each row gets an equal share of the inner height. The placeholder is 90% of a row,
            // capped near a third of the width: with fWidth 900 and a 400-unit candidate, it
            // becomes 300 minus two paddings.
            float cellHeight = fHeight / task.matchItems.Length;
            float plHeight =  cellHeight * 0.9f;

            if (plHeight > fWidth / 3f) {
                plHeight = fWidth / 3f - CyvibexController.padding * 2f;
            }

            ISunText[] textParts1 = new ISunText[task.matchItems.Length];
            
            for (int i = 0; i < task.matchItems.Length; i++) {
                GameObject placeholderObj = GameObject.Instantiate(curPlaceholder);
                placeholderObj.transform.parent = placeholodersObj.transform;
                placeholderObj.transform.localPosition = new Vector3(0f, 0f, -1f);
                
                GameObject placeholder = placeholderObj.transform.Find("Placeholder").gameObject;
                Vector3 pos = placeholder.transform.localPosition;
                // Placeholder sits at the left edge of the frame, its center half its size plus 30
                // units in.
                pos.x = -fWidth / 2f + plHeight / 2f + 30f;
                // Centers the placeholder vertically in row i: the row top is cell1X minus i row
                // heights, and half a row lower is its middle.
                pos.y = cell1X - cellHeight * (i + 0.5f);
                placeholder.transform.localPosition = pos;
                // The expected id is the item's own id; CheckAllCorrect compares it with the
                // placed sticker's id.
                placeholder.AddComponent<StickerPlaceholderScript>().stickerId = task.matchItems[i].id;
                // Scales the sprite by the ratio of the target size to the collider's width.
                float scale = plHeight / placeholder.GetComponent<BoxCollider>().size.x;
                Vector3 tmpScale = placeholder.GetComponent<tk2dSprite>().scale;
                placeholder.GetComponent<tk2dSprite>().scale = new Vector3(tmpScale.x * scale, tmpScale.y * scale, 1f);

                GameObject textPart1 = placeholderObj.transform.Find("Text").gameObject;
                ISunText textUI = textPart1.GetComponent<ISunText>();
                textUI.text = task.matchItems[i].part1Text;
                Vector3 posT = textPart1.transform.localPosition;
                // Label starts right of center by about half the placeholder size, leaving the
                // left side to the placeholder.
                posT.x = plHeight / 1.95f;
                posT.y = cell1X - cellHeight * (i + 0.5f);
                textPart1.transform.localPosition = posT;
                textParts1[i] = textUI;

                // A separator goes between rows, so n items get n-1 lines, each on the boundary
                // above row i and lowered by half its thickness.
                if (i > 0) {
                    GameObject newHLine = Instantiate(itemHorLine);
                    newHLine.transform.parent = this.transform;

                    tk2dSlicedSprite sptHorLine = newHLine.GetComponent<tk2dSlicedSprite>();
                    float fWidthLine = CyvibexController.ScreenWidth - CyvibexController.padding * 6f;

                    Vector2 tmpSize1 = sptHorLine.dimensions;
                    tmpSize1.x = fWidthLine;
                    sptHorLine.dimensions = tmpSize1;

                    Vector3 newPos = newHLine.transform.localPosition;
                    newPos.y = cell1X - cellHeight * i - sptHorLine.boxCollider.size.y / 2f ;
                    newPos.z = -2f;

                    newHLine.transform.localPosition = newPos;
                }                
            }
            
            // The templates are removed only after every clone has been made from them.
            Destroy(itemHorLine);
            Destroy(curPlaceholder);

            // Paths follow matchItems order; TexturesLoaded pairs the textures with names in this
            // same order.
            string[] path_part2_images= new string[task.matchItems.Length]; 

            for (int i = 0; i < task.matchItems.Length; i++) {
                path_part2_images[i] = task.matchItems[i].part2ImagePath;
            }
            
            GameObject stickersArea = gameObject.transform.Find("StickersArea").gameObject;
            tk2dSprite spStickersArea = stickersArea.GetComponent<tk2dSprite>();
            BoxCollider colArea = stickersArea.GetComponent<BoxCollider>();
            Vector3 scaleTmp = spStickersArea.scale;
            // Tray spans the full width, and its height is what remains under the header and frame
            // minus three paddings.
            scaleTmp.x *= CyvibexController.ScreenWidth / colArea.size.x;
            scaleTmp.y *= (CyvibexController.ScreenHeight - contentHeight - frameHeight - (CyvibexController.padding * 3f)) / colArea.size.y;
            spStickersArea.scale = scaleTmp;
            Vector3 posStickersArea = stickersArea.transform.localPosition;
            posStickersArea.y = -CyvibexController.ScreenHeight / 2 +  colArea.size.y;
            stickersArea.transform.localPosition = posStickersArea;
            // Margin is 2% of the screen height (half height times 0.04).
            stickerMargin = CyvibexController.ScreenHeight / 2f * 0.04f;
            float frameSizeH = horizontalFrame.GetComponent<BoxCollider>().size.y;
            // Sticker size is the gap between the frame's bottom edge and the screen's bottom
            // edge, minus two margins.
            stickerHeight = (CyvibexController.ScreenHeight / 2) - frameSizeH / 2 + horizontalFrame.transform.localPosition.y - stickerMargin * 2;
            
            // If n stickers and n+1 margins overflow the width, the size shrinks to fit: width
            // 1000, n 5, margin 20 gives (1000 - 120) / 5 = 176.
            if (stickerHeight * task.matchItems.Length + stickerMargin * (task.matchItems.Length + 1) > CyvibexController.ScreenWidth) {
                stickerHeight = (CyvibexController.ScreenWidth - stickerMargin * (task.matchItems.Length + 1)) / task.matchItems.Length;
            }

            // Tray height needed: one sticker, two and a half margins and the navigation bar.
            float upperEdge = stickerHeight + stickerMargin * 2.5f + CyvibexController.GetNaviBarHeight();
            
            // Only shrinks the tray when it is taller than needed, then repositions it the same
            // way as above.
            if (colArea.size.y > upperEdge) {
                scaleTmp.y *= upperEdge / colArea.size.y;
                spStickersArea.scale = scaleTmp;
                posStickersArea = stickersArea.transform.localPosition;
                posStickersArea.y = -CyvibexController.ScreenHeight / 2 +  colArea.size.y;
                stickersArea.transform.localPosition = posStickersArea;
            }
            
            // Stickers are built in TexturesLoaded, the callback given with the paths.
            Storage.GetTextures(path_part2_images, TexturesLoaded);
        }

        private void TexturesLoaded(Texture2D[] textures) {
            GameObject stickersArea = gameObject.transform.Find("StickersArea").gameObject;
            BoxCollider colArea = stickersArea.GetComponent<BoxCollider>();
            
            // Stickers are centered half a sticker below this line, which is the tray position
            // lowered by half the tray height left after the navigation bar and one sticker.
            float bottomEdge = stickersArea.transform.localPosition.y - (colArea.size.y - CyvibexController.GetNaviBarHeight() - stickerHeight) * 0.5f;
            
            // Sprite names are part2Text in matchItems order, matching the texture order from
            // Start, so SetSprite below can find each image by its text.
            string[] textParts2 = new string[task.matchItems.Length];

            for (int i = 0; i < task.matchItems.Length; i++) {
                textParts2[i] = task.matchItems[i].part2Text;
            }

            GameObject stickersParent = new GameObject();
            stickersParent.transform.parent = base.transform;
            stickersParent.transform.localPosition = new Vector3(0f, 0f, -1f);
            stickersParent.name = "Stickers";

            GameObject colBlank = gameObject.transform.Find("Blank").gameObject;
            GameObject spriteCol = SpriteCollectionUtils.CreateCollection(textures, textParts2, false, true);
            GameObject[] stickers = new GameObject[task.matchItems.Length];

            stickerScripts = new StickerScript[task.matchItems.Length];

            // Slot i uses matchItemsOrderedByPart2[i], so the tray order is not the row order.
            for (int i = 0; i < stickers.Length; i++) {
                GameObject blank = GameObject.Instantiate(colBlank);
                blank.transform.parent = stickersParent.transform;
                blank.name = "Blank";

                ISunText textUI = blank.transform.Find("Text").gameObject.GetComponent<ISunText>();

                // The blank carries the part-two text when there is one; with none, its label is
                // hidden.
                if (task.matchItemsOrderedByPart2[i].part2Text == null) {
                    textUI.gameObj.SetActive(false);
                }
                else {
                    textUI.text = task.matchItemsOrderedByPart2[i].part2Text;
                }

                float scale = stickerHeight / blank.GetComponent<BoxCollider>().bounds.size.x;
                // Centers the row of n stickers and n-1 margins on zero, then steps slot by slot:
                // with n 3, size 100 and margin 20, the row is 340 wide and the centers fall at
                // -120, 0 and 120.
                blank.transform.localPosition = new Vector3(-((stickers.Length) * stickerHeight + stickerMargin * (stickers.Length - 1)) / 2f + ((stickerHeight + stickerMargin) * i + stickerHeight * 0.5f), bottomEdge - stickerHeight * 0.5f, -1.4f);
                blank.GetComponent<tk2dSprite>().scale = new Vector3(scale, scale, 1f);

                stickers[i] = GameObject.Instantiate(spriteCol);
                // Picks the image from the generated collection by its part-two text name.
                stickers[i].GetComponent<tk2dSprite>().SetSprite(task.matchItemsOrderedByPart2[i].part2Text);
                stickers[i].name = "Sticker";
                stickers[i].transform.parent = stickersParent.transform;

                
                Vector3 tmp = stickers[i].transform.localPosition;
                tmp.x = -((stickers.Length) * stickerHeight + stickerMargin * (stickers.Length - 1)) / 2f + ((stickerHeight + stickerMargin) * i + stickerHeight * 0.5f);
                tmp.y = bottomEdge - stickerHeight * 0.5f;
                // Sticker sits in front of its blank, which is at -1.4.
                tmp.z = - 3.5f;
                stickers[i].transform.localPosition = tmp;

                Bounds tmpB = stickers[i].GetComponent<BoxCollider>().bounds;
                // Scales the sprite so its bounds width equals stickerHeight, then makes the
                // collider a square of that size.
                scale = stickerHeight / tmpB.size.x;

                stickers[i].GetComponent<tk2dSprite>().scale = new Vector3(scale, scale, 1f);
                stickers[i].GetComponent<BoxCollider>().size = new Vector3(stickerHeight, stickerHeight, 0f);

                StickerScript st = stickers[i].AddComponent<StickerScript>();
                st.blankObj = blank;
                // The blank stays hidden while the sticker is home; it is shown when the sticker
                // leaves its slot and hidden again when it slides back.
                st.blankObj.SetActive(false);
                // Home position and size are recorded here for ResetPosition, ResetSize and the
                // return slide.
                st.origX = stickers[i].transform.localPosition.x;
                st.origY = stickers[i].transform.localPosition.y;
                st.origW = stickers[i].GetComponent<BoxCollider>().size.x;
                st.origH = stickers[i].GetComponent<BoxCollider>().size.y;
                st.origZ = tmp.z;
                // Same id space as the placeholders' expected ids, so a correct match means equal
                // ids.
                st.stickerId = task.matchItemsOrderedByPart2[i].id;
                stickerScripts[i] = st;
            }

            Destroy(spriteCol);
            Destroy(colBlank);

            SpriteCollectionUtils.SetCreatedCollection(this.gameObject, "");

            // Needs stickerScripts filled, so it must follow the build loop.
            LoadResult();

            Vector3 taskPos = base.transform.localPosition;
            taskPos.z = -10;
            base.transform.localPosition = taskPos;

            // SetTask runs only after the stickers exist and saved matches are restored.
            SetTask();
        }
 
        void Update() {
            // Does nothing until the base task update reports it is ready.
            if (!InitBaseTaskUpdate()) {
                return;
            }

            // A press starts a drag only when none is in progress.
            if (Input.GetMouseButtonDown(0) && null == dragObj) {
                RaycastHit[] hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(posMouse), 1000);

                if (hits.Length != 0) {
                    foreach (RaycastHit hit in hits) {
                        // RaycastAll returns hits in no set order, so among overlapping stickers
                        // the first one listed is taken.
                        if (null != hit.collider.gameObject && "Sticker" == hit.collider.gameObject.name) {
                            CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.buttonClickDown);
                            dragObj = hit.collider.gameObject;
                            Vector3 tmp = dragObj.transform.localPosition;
                            // Lifts the picked sticker toward the camera so it draws above the
                            // others.
                            tmp.z -= 2f;
                            dragObj.transform.localPosition = tmp;

                            StickerScript st = dragObj.GetComponent<StickerScript>();
                            // Back to tray size before dragging; the blank shows that the slot is
                            // empty.
                            st.ResetSize();
                            st.blankObj.SetActive(true);
                            dragScript = st;
                            break;
                        }
                        else {
                            dragObj = null;
                        }
                    }
                }

                if (null != dragObj) {
                    StickerScript stScript = dragObj.GetComponent<StickerScript>();
                    // Frees any placeholder that held this sticker, so one sticker is never
                    // recorded in two rows.
                    GameObject placeholders = GameObject.Find("Placeholders");

                    for (int i = 0; i < placeholders.transform.childCount; i++) {
                        GameObject blankObj = placeholders.transform.GetChild(i).gameObject;

                        if (null != blankObj) {
                            StickerPlaceholderScript plScript = blankObj.GetComponentInChildren<StickerPlaceholderScript>();

                            if (stScript == plScript.stickerSticked) {
                                plScript.stickerSticked = null;
                            }
                        }
                    }
                }
            }
            else if (Input.GetMouseButtonUp(0)) {
                // A release with no drag in progress is ignored.
                if (null == dragObj) {
                    return;
                }

                // Cleared first so a release over no placeholder can be detected below.
                placeholderHit = null;
                RaycastHit[] hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(posMouse), 1000);

                if (hits.Length != 0) {
                    foreach (RaycastHit hit in hits) {
                        if (null != hit.collider.gameObject && "Sticker" == hit.collider.gameObject.name) {
                            CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.buttonClickUp);
                        }

                        if (null != hit.collider.gameObject && "Placeholder" == hit.collider.gameObject.name) {
                            CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.buttonClickUp);

                            placeholderHit = hit.collider.gameObject;                           
                            StickerPlaceholderScript ph = placeholderHit.GetComponent<StickerPlaceholderScript>();

                            // An occupied placeholder sends its current sticker home at its
                            // original size before the new one is placed.
                            if (null != ph.stickerSticked) {
                                ph.stickerSticked.ResetPosition();
                                ph.stickerSticked.ResetSize();
                            }

                            StickerScript st = dragObj.GetComponent<StickerScript>();
                            // PlaceTo sets depth two units in front of home; the next lines
                            // restore the home depth.
                            st.PlaceTo(placeholderHit);

                            Vector3 tmp = dragObj.transform.localPosition;
                            tmp.z = st.origZ;
                            dragObj.transform.localPosition = tmp;
                            dragObj = null;
                            
                            CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.dragSound);

                            // Every drop is reported, right or wrong; the returned flag is not
                            // used here.
                            CheckAllCorrect();

                            break;
                        }
                    }
                }

                // A drop off any placeholder starts the return slide; the size was already reset
                // at press.
                if (null == placeholderHit) {
                    dragObj.GetComponent<StickerScript>().returning = true;
                    CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.dragSound);
                    dragObj = null;
                }
            }

            // While dragging, the sticker follows the pointer, held three units in front of its
            // home depth; this also runs in the frame of the press.
            if (null != dragObj) {
                Vector3 tmp = dragObj.transform.localPosition;
                tmp.x = posDrag.x;
                tmp.y = posDrag.y;
                tmp.z = dragScript.origZ - 3f;
                dragObj.transform.localPosition = tmp;
            }
        }

        bool CheckAllCorrect() {
            // The hit placeholder's grandparent is the row container, so this needs placeholderHit
            // set and is only called after a drop.
            GameObject placeholdersGroup = placeholderHit.transform.parent.parent.gameObject;
            bool bRes = true;

            for (int i = 0; i < placeholdersGroup.transform.childCount; i++) {
                GameObject pl = placeholdersGroup.transform.GetChild(i).gameObject.transform.Find("Placeholder").gameObject;
                StickerPlaceholderScript plScript = pl.GetComponent<StickerPlaceholderScript>();

                // The task counts as correct only if every row holds a sticker whose id equals the
                // row's expected id; one empty or wrong row makes it false.
                if (null == plScript.stickerSticked || plScript.stickerId != plScript.stickerSticked.stickerId) {
                    bRes = false;
                }
            }

            NotifyOnNewAnswerGiven(bRes, false);
            return bRes;
        }

        private void LoadResult() {
            // Each saved match pairs a placeholder's expected id (part1Id) with a sticker id
            // (part2Id).
            result = (TaskMatchResult)LessonResult.GetTaskResult(task);
            
            if (result != null) {
                for (int nCurResult = 0; nCurResult < result.matches.Count; nCurResult ++) {
                    int nPl = result.matches[nCurResult].part1Id;
                    int nSt = result.matches[nCurResult].part2Id;
                    StickerScript stScript = null;

                    // If stickers share an id, the last one found is used.
                    for (int i = 0; i < stickerScripts.Length; i++) {
                        if (stickerScripts[i].stickerId == nSt) {
                            stScript = stickerScripts[i];
                        }
                    }

                    if (null != stScript) {
                        // The sticker is placed onto every placeholder with the saved id, and its
                        // blank is shown because it has left the tray.
                        for (int j = 0; j < base.transform.Find("Placeholders").childCount; j ++) {
                            GameObject go = base.transform.Find("Placeholders").GetChild(j).Find("Placeholder").gameObject;

                            if (go.GetComponent<StickerPlaceholderScript>().stickerId == nPl) {
                                stScript.PlaceTo(go);
                                stScript.blankObj.SetActive(true);
                            }
                        }
                    }
                }
            }
        }

        public override void SaveResult() {
            // Nothing is saved in preview mode, before loading finishes, or without a task.
            if (PreviewMode)
                return;

            if (!_loaded)
                return;
            
            if (null == task) {
                Debug.LogWarning("no current task init, can't save result!");
                return;
            }

            // The result is rebuilt from the current board each time instead of updating the
            // loaded one; this local hides the field.
            TaskMatchResult result = new TaskMatchResult(task.taskId);
            result.Clear();
            
            int j = 0;
            
            // One match is written per occupied placeholder, and empty rows are left out.
            for (int i = 0; i < placeholodersObj.transform.childCount; i++) {
                GameObject cell = placeholodersObj.transform.GetChild(i).Find("Placeholder").gameObject;
                StickerPlaceholderScript placeholder = cell.GetComponent<StickerPlaceholderScript>();
                StickerScript st = placeholder.stickerSticked;

                if (null != placeholder.stickerSticked) {
                    result.AddMatch(placeholder.stickerId, placeholder.stickerName, st.stickerId, st.stickerName);
                    j ++;
                }
            }
            
            SaveCurrentResult(result);
        }
        
        public void OnVoiceoverFinished() {
            // Starts the forward button's circle timer with 30 and no icon once the voiceover
            // ends.
            frwButtonTScript.SetCircleTimer(30, false, CyvibexController.ButtonTypes.NoIcon);
        }
    }
}
