/*
 * Runs a letter-unjumble task: each word group gets a row area on the right 70% of the screen,
 * filled with words made of draggable letters, and a spine character is placed on the left 30%,
 * level with its group. Start checks the task, builds the letter template and loads the saved
 * result, which fills wordsResult with each word's current letter order or with null once a word
 * is solved. It then loads the areas, and the chain runs CreateUnjambleGroups, LoadSpine,
 * SetSpineGO and SetTask. During play, UpdateUnjamble lets the user drag a letter sideways within
 * its word while ProcessCollision shifts the other letters. On release Check tests the word, plays
 * a character animation and, once the word is correct, saves the left-to-right letter order of
 * every word.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyvibex.Events;
using Cyvibex.Models;
using Cyvibex.Models.Results;
using Cyvibex.Models.TaskParts;
using Cyvibex.Models.Tasks;
using Cyvibex.TaskScripts.Common;
using Cyvibex.TaskScripts.UnjumbleLetters;
using Cyvibex.Utils;
using TaskUtils = Cyvibex.TaskScripts.Common.TaskUtils;
using UnityEngine;

namespace Cyvibex.TaskScripts {
    // SCRIPT FOR TASK UNJUMBLE
    public class TaskUnjumbleLettersTrafficScript : TaskScript {

        /// <summary>
        /// Template letter that WordRowScript.CreateLetters copies; its BoxCollider height sets the
        /// letter size.
        /// </summary>
        GameObject prefLetter;
        private TaskUnjumble task;
        private GameObject dragObj;
        private LetterScript m_letterScript;
        private float letterHeight;
        private Rect[] rectWorkAreas;
        private GameObject bgHeaderArea;
        private GameObject oFooterArea;
        private GameObject[] oWordGroupsAreas;
        private Transform backgrdArea;
        /// <summary>
        /// inxWord and inxWordGroup come from the dragged letter's LetterScript; iRowSelected comes
        /// from the digit in its name. Check uses inxWordGroup and iRowSelected to find the word to
        /// test.
        /// </summary>
        private int inxWord = -1;
        private int inxWordGroup = -1;
        private float wordSelPosY;
        private float wordSelHeight;
        private int iRowSelected = -1;
        /// <summary>
        /// Z depth given to every word row and its letters.
        /// </summary>
        private float rowPosZ = -100f;
        private ItemAnim itemScrt;
        private ItemAnim picScrt;
        private TaskUnjumbleResult result;
        private float workAreaHeight;
        private float workAreaWidthPrecent;
        private Vector2 lettersPadding;
        private Vector2 letterSize;
        private Vector2 wordSpacing;
        private Vector2 paddingInArea;
        private SpineTask spineTask;
        private GameObject[] skeletonObjs;

        private List<prSpine> lstSpines = new List<prSpine> ();

        /// <summary>
        /// One flag per word group. Start sets them all true and LoadResult clears a group's flag
        /// when any of its words is unsolved. SetSpineGO uses skeleton indexes into it, so there
        /// must be no more skeletons than groups.
        /// </summary>
        bool[] have_results;

        /// <summary>
        /// have_results must exist before LoadResult clears entries in it, and LoadResult must fill
        /// wordsResult before the areas build letters from it.
        /// </summary>
        void Start() {

            task = (TaskUnjumble)InitCurrentTask ();

            if(task == null) {
                return;
            }

            if(task.text == null || task.text.Length == 0) {
                Debug.LogWarning ("task.text is empty. Exit");
                Quit ();
                return;
            }

            if(task.wordGroups == null || task.wordGroups.Length == 0) {
                Debug.LogWarning ("task.wordsGroup is empty. Exit");
                Quit ();
                return;
            }

            prefLetter = TaskUtils.CreateRotatingLetterPrefab ();

            have_results = new bool[task.wordGroups.Length];
            for(int i=0; i < task.wordGroups.Length; i++) {
                have_results [i] = true;
            }

            LoadResult();

            LoadTaskAreas (SetAreas);
        }

        /// <summary>
        /// Only the area named "work" is used. Spine loading follows it because SetPositionSpine
        /// reads the row areas built here.
        /// </summary>
        private void SetAreas(Task.Area[] areasData, BoxCollider bkgCollider) {

            //handle task areas
            for(int i=areasData.Length-1; i>=0; i--) {
                switch(areasData[i].name) {
                case "work":
                    CreateUnjambleGroups (areasData[i].oArea);
                    break;
                }
            }
            // spine characters
            LoadSpine();
        }

        private void CreateUnjambleGroups(GameObject parentArea) {
            
            // screenHeightWorldSize is the area's height as a percentage of the screen height. For
            // example, an area 600 high on a 1000 screen gives 60; with 3 groups each row gets
            // 60/3 - 1 = 19%, that is 190 units, with a gap of 10.
            Vector2 parentSize = (Vector2)parentArea.GetComponent<BoxCollider>().size;
            float screenHeightWorldSize = parentSize.y / (CyvibexController.ScreenHeight / 100);

            workAreaWidthPrecent = 70f;
            float workAreaWidth = workAreaWidthPrecent * CyvibexController.ScreenWidth / 100;
            // The rows are centred at x = 0.15 × ScreenWidth, so a row 70% wide ends at the right
            // screen edge; the left 30% is kept for the characters.
            float workAreaOffsetLeft = (CyvibexController.ScreenWidth - workAreaWidth) / 2;
            float workAreaYOffsetPrecent = 1;
            float workAreaYOffset = workAreaYOffsetPrecent * CyvibexController.ScreenHeight / 100;
            float workAreaScreenHeightWorldSize = screenHeightWorldSize / task.wordGroups.Length - workAreaYOffsetPrecent;
            workAreaHeight = workAreaScreenHeightWorldSize * CyvibexController.ScreenHeight / 100;

            float parentAreaUpY = parentArea.transform.localPosition.y + parentSize.y/2;
            // Half a percent of the screen height between letters and one percent vertically.
            lettersPadding = new Vector2(CyvibexController.ScreenHeight / 100 / 2, CyvibexController.ScreenHeight / 100 * 1); 
            BoxCollider letterBCollider = prefLetter.GetComponent<BoxCollider>();
            letterHeight = letterBCollider.size.y;
            letterSize = new Vector2(letterHeight,letterHeight);
            wordSpacing = new Vector2(letterHeight * 0.6f, letterHeight / 10 );
            paddingInArea = new Vector2(letterHeight/20, letterHeight/8);
            oWordGroupsAreas = new GameObject[task.wordGroups.Length];

            float posY = 0;
            rectWorkAreas = new Rect[task.wordGroups.Length];
            GameObject backgrdAreaPref = (GameObject)Instantiate(Resources.Load("Prefabs/Tasks/Common/prefArea1"));
            backgrdAreaPref.GetComponent<tk2dSlicedSprite>().anchor = tk2dBaseSprite.Anchor.MiddleCenter;
            // Starts at 2 and ends as the smallest fitting scale over all groups, so every group
            // shows letters at the same size.
            float scaleMin = 2;

            for (int i = 0; i < task.wordGroups.Length; i++) {
                rectWorkAreas[i] = new Rect (0, 0, 0, 0);
                // Rows are stacked down from the top of the parent area, row i centred one row
                // height plus one gap below row i-1.
                posY = parentAreaUpY - workAreaHeight/2 - (workAreaHeight + workAreaYOffset) * i; 
                oWordGroupsAreas[i] = TaskUtils.CreateArea(backgrdAreaPref, "WordGrAreas_"+i, this.gameObject, posY, workAreaScreenHeightWorldSize, workAreaWidthPrecent, 
                    out rectWorkAreas[i], Vector3.zero, Vector3.zero, 
                    new Color(0.9f,0.9f,0.9f,0),
                    false);
                Destroy(backgrdAreaPref);
                oWordGroupsAreas[i].transform.localPosition = new Vector3(workAreaOffsetLeft, posY, -20);                
                rectWorkAreas[i].x = workAreaOffsetLeft - workAreaWidth/2;

                float scale = GetScaleMin (task.wordGroups [i].words, rectWorkAreas [i]);
                if (scale < scaleMin)
                    scaleMin = scale;
            }

            // Built in a second pass because the shared scaleMin is known only after the first
            // pass.
            for (int i = 0; i < task.wordGroups.Length; i++) {
                // create unjamble words in group
                task.wordGroups[i].wordObjs = CreateUnjambleLetterWords (oWordGroupsAreas[i], rectWorkAreas[i], i, 
                    task.wordGroups[i].words, task.wordGroups[i].wordsResult, task.wordGroups[i].colors, lettersPadding, scaleMin);
            }
           
        }

        // LOAD TASK SPINE
        private void LoadSpine() {

            // Every "spine" task object is copied into a prSpine; an id that is not a number
            // becomes 0. A task with no task objects quits.
            if(task.taskObjects != null && task.taskObjects.Length != 0) {
                
                for (int i = 0; i < task.taskObjects.Length; i++) {
                    if(task.taskObjects[i].type == "spine") {
                        prSpine skeleton = new prSpine();

                        TEventObjectSpine skeletonData = (TEventObjectSpine)task.taskObjects[i];
                        skeleton.jsonPath = skeletonData.jsonPath;
                        skeleton.referenceHeight = skeletonData.referenceHeight;
                        skeleton.texturePaths = skeletonData.texturePaths;
                        skeleton.animationNames = skeletonData.animationNames;
                        skeleton.dataPath = skeletonData.dataPath;

                        int _id;
                        Int32.TryParse (skeletonData.id, out _id);
                        skeleton.id = _id;

                        lstSpines.Add (skeleton);
                    }
                }

            }else {

                Debug.LogWarning ("No taskObjects Spine, quitting");
                Quit();
                return;
            }

            if(lstSpines != null && lstSpines.Count > 0) {
                spineTask = gameObject.AddComponent<SpineTask>();
                spineTask.LoadSpineSkeletons(lstSpines.ToArray(), null, null, new Vector2(1024, 1024), SetSpineGO);
            }

        }

        /// <summary>
        /// Every skeleton is parented here and, unless notScaleSpine is set, scaled by
        /// safeAspect/0.5625 (1 at 0.5625, about 1.33 at 0.75). A null skeleton quits the task.
        /// </summary>
        void SetSpineGO(GameObject[] oSceletons, SpineLoader.cSkeleton[] skeletons) {

            skeletonObjs = oSceletons;
            
            if(skeletonObjs != null && skeletonObjs.Length != 0) {

                for(int i=0; i < skeletonObjs.Length; i++) {
                    if(skeletonObjs[i] != null) {

                        skeletonObjs[i].transform.parent = transform;

                        if(!task.notScaleSpine)
                            skeletonObjs[i].transform.localScale = skeletonObjs[i].transform.localScale * (CyvibexController.safeAspect / 0.5625f);
                    } 
                    else {
                        Quit();
                        return;
                    }
                }
            }
            float spineAreaWidth = (100 - workAreaWidthPrecent) * CyvibexController.ScreenWidth / 100;
            // The spine area is the left 30% of the screen, and the skeletons are shrunk to 70%.
            SetPositionSpine(spineAreaWidth, 0.7f);
            SetTask(); 
            // Groups whose flag is still set get animation 1, the one Check plays for a fully
            // correct group.
            for (int i = 0; i < skeletonObjs.Length; i++) {
                if (have_results [i]) {
                    PlayAnimSpine (i, 1);
                }
            }
        }

        private void SetPositionSpine(float spineAreaWidth, float scale) {
            for(int i=0; i < skeletonObjs.Length; i++) {
                if(skeletonObjs[i] != null) {
                    skeletonObjs[i].transform.localScale = skeletonObjs[i].transform.localScale * scale;
                    // Skeleton i sits at the centre of the left strip, at row i's height and 100
                    // units nearer the camera. For example, with width 1000 the strip is 300 wide
                    // and the x is -500+150 = -350.
                    skeletonObjs[i].transform.localPosition = new Vector3(
                        - CyvibexController.ScreenWidth / 2 + spineAreaWidth/2, 
                        oWordGroupsAreas[i].transform.localPosition.y,
                        oWordGroupsAreas[i].transform.localPosition.z - 100);
                }
            }
        }

        /// <summary>
        /// idxSk selects the animFrames entry, which names the skeleton to animate; idxAnimName is
        /// 1 after a fully correct group and 0 otherwise.
        /// </summary>
        private void PlayAnimSpine(int idxSk, int idxAnimName) {

            if(task.animFrames != null && skeletonObjs != null && 
                task.animFrames.Length != 0 && task.animFrames[idxSk].skeleton_inx > -1 &&
                task.animFrames[idxSk].anim_names.Length != 0) {

                string animName = skeletonObjs[task.animFrames[idxSk].skeleton_inx].GetComponent<SpineAnimControl>().GetAnimsFromSkeleton(idxAnimName);  
                skeletonObjs[task.animFrames[idxSk].skeleton_inx].GetComponent<SpineAnimControl>().PlayAnim(0, animName, false, 0,0);
            }
        }

        // get scale for one WordGropu with words[] array
        float GetScaleMin(string[] words, Rect parentAreaRect) {

            // Get Words collider sizes
            Vector2[] wordsSize = new Vector2[words.Length];
            // Width is (letterHeight + padding) per letter plus one padding. For example,
            // letterHeight 1 and padding 0.05 give "CAT" = 1.05×3 + 0.05 = 3.2. Empty words keep a
            // zero size and only the returned scale is used.
            for (int j = 0; j < words.Length; j++) {
                if (words[j] != "")
                    wordsSize [j] = new Vector2 ((letterHeight + lettersPadding.x) * words [j].Length + lettersPadding.x, letterHeight);
            }

            Vector2[] posObj = new Vector2[words.Length];

            // Calc max scale and array with pos for all words in Group
            return CalcScaleIcon.GetObjsScaleToFitArea(wordsSize, wordSpacing, parentAreaRect, 
                ref posObj, paddingInArea, 2, TaskUtils.Anchor.MiddleCenter);
        }

        // create Unjamble Words from letters
        private GameObject[] CreateUnjambleLetterWords(GameObject parentArea, Rect parentAreaRect,
            int inxWordGroup, string[] words, string[] wordsU, string[] wordsColor, Vector2 lettersPadding, float scaleForce = -1) {

            // With scaleForce at -1 the fitting scale and the positions are computed together.
            // Otherwise sizes and spacing are pre-multiplied by scaleForce and only the positions
            // are taken, anchored middle-left.
            GameObject[] hWordObjs = new GameObject[words.Length];
 
            Vector2 wordSpacingLocal = Vector2.zero;

            // Get Words collider sizes
            Vector2[] wordsSize = new Vector2[words.Length];
            for (int j = 0; j < words.Length; j++) {
                if (words[j] != "")
                    wordsSize [j] = new Vector2 ((letterHeight + lettersPadding.x) * words [j].Length + lettersPadding.x, letterHeight);
            }

            Vector2[] posObj = new Vector2[hWordObjs.Length];

            // if not ForceScale - calc it
            if (scaleForce == -1) {
                // Calc max scale and array with pos for all words in Group
                scaleForce = CalcScaleIcon.GetObjsScaleToFitArea(wordsSize, wordSpacing, parentAreaRect, 
                    ref posObj, paddingInArea, 2, TaskUtils.Anchor.MiddleCenter);
            } else {

                for (int j = 0; j < words.Length; j++)
                    wordsSize[j] = wordsSize[j] * scaleForce;

                wordSpacingLocal.x = wordSpacing.x * scaleForce;
                wordSpacingLocal.y = wordSpacing.y * scaleForce;

                CalcScaleIcon.GetObjsScaleToFitArea(wordsSize, wordSpacingLocal, parentAreaRect, 
                    ref posObj, paddingInArea, 1, TaskUtils.Anchor.MiddleLeft, null, true);

            }

            for (int i = 0; i < hWordObjs.Length; i++) {

                hWordObjs[i] = new GameObject ("h_word_" + i);
                hWordObjs[i].tag = "item";

                Vector3 v3 = hWordObjs[i].transform.position;
                v3.z = parentArea.transform.position.z;
                hWordObjs[i].transform.position = v3;
                hWordObjs[i].transform.parent = parentArea.transform;

                // The collider gets the unscaled size again, because the localScale set below
                // applies scaleForce to it.
                if ((words [i] != "") && (words [i].Length > 0)) {
                    
                    // calc original size
                    wordsSize[i] = new Vector2 ((letterHeight + lettersPadding.x) * words [i].Length + lettersPadding.x, letterHeight);
                }

                BoxCollider wordBCollider = hWordObjs[i].AddComponent<BoxCollider>();
                wordBCollider.size = wordsSize[i];
            }

            for (int i = 0; i < hWordObjs.Length; i++) {

                hWordObjs [i].transform.localScale = new Vector3 (scaleForce, scaleForce, scaleForce);
                hWordObjs [i].transform.localPosition = new Vector3 (posObj [i].x, posObj [i].y,  rowPosZ);

                // Letter area centred on the word object, in its local, unscaled units.
                Rect rectWordActiveArea = new Rect (-hWordObjs[i].GetComponent<BoxCollider>().size.x/2, -hWordObjs[i].GetComponent<BoxCollider>().size.y/2, 
                    hWordObjs[i].GetComponent<BoxCollider>().size.x, hWordObjs[i].GetComponent<BoxCollider>().size.y);

                WordRowScript wordScript =  hWordObjs[i].AddComponent<WordRowScript>();
                // The letters are laid out from wordsU[i], the arrangement loaded for that word,
                // and all groups' words use their first colour entry.
                wordScript.CreateLetters(rectWordActiveArea, prefLetter, words [i], 
                    wordsU [i], wordsColor[0], 0, lettersPadding, letterSize.y,  rowPosZ, i, inxWordGroup, scaleForce);
              
            }

            Destroy (prefLetter);

            return hWordObjs;

        }
            
        /// <summary>
        /// Clears the collision flags of the word's letters when a drag starts, so that old
        /// overlaps do not shift letters straight away.
        /// </summary>
        private void ResolveCollisions(int inxW, int inxWG) {
            LetterScript[] lsComponents = task.wordGroups [inxWG].wordObjs[inxW].GetComponentsInChildren<LetterScript>();
            
            foreach (LetterScript script in lsComponents) {
                script.bCollision = false;
            }
        }

        /// <summary>
        /// The first non-dragged letter flagged as colliding gives its slot to the dragged letter.
        /// Letters between the old and new slots then move one stepLetter towards the old slot. For
        /// example, with slots 0 to 3 and step 1, dragging from 0 onto 2 moves the letters at 1 and
        /// 2 to 0 and 1, and the dragged letter ends at 2.
        /// </summary>
        private void ProcessCollision(int inxW, int inxWG) {
            LetterScript[] lsComponents = task.wordGroups [inxWG].wordObjs [inxW].GetComponentsInChildren<LetterScript> ();

            int collIdx = -1;
            float prevDragStartXpos = -1;
            bool collisionDetected = false;
            
            for (int i = 0; i < lsComponents.Length; i++) {
                if (lsComponents[i].bCollision) {
                    if (!(lsComponents[i].Dragged) && collIdx != i) {
                        collIdx = i;
                        
                        prevDragStartXpos = dragObj.GetComponent<LetterScript>().StartXpos;
                        dragObj.GetComponent<LetterScript>().StartXpos = lsComponents[i].StartXpos;
                        
                        lsComponents[i].bCollision = false;
                        collisionDetected = true;
                        break;
                    }
                }
            }
            
            if (collisionDetected == true) {
                for (int i = 0; i < lsComponents.Length; i++) {
                    if (!(lsComponents[i].Dragged)) {
                        if (dragObj.GetComponent<LetterScript>().StartXpos <= lsComponents[i].StartXpos && lsComponents[i].StartXpos < prevDragStartXpos) {
                            lsComponents[i].StartXpos += lsComponents[i].stepLetter;
                        } else if (dragObj.GetComponent<LetterScript>().StartXpos >= lsComponents[i].StartXpos && lsComponents[i].StartXpos > prevDragStartXpos) {
                            lsComponents[i].StartXpos -= lsComponents[i].stepLetter;
                        }
                        
                        lsComponents[i].transform.localPosition = new Vector3(lsComponents[i].StartXpos, lsComponents[i].transform.localPosition.y, lsComponents[i].transform.localPosition.z);
                    }
                }
            }
        }

        

        /// <summary>
        /// If the helper interrupts a drag, the letter goes back to its slot and the word is
        /// checked as on release.
        /// </summary>
        protected override void OnInterruptHelper() {
            
            if (dragObj != null) {
                m_letterScript = dragObj.GetComponent<LetterScript>();
                m_letterScript.Dragged = false;
                dragObj.transform.localPosition = new Vector3(m_letterScript.StartXpos, m_letterScript.StartYpos, m_letterScript.StartZpos);
                dragObj.GetComponent<ItemAnim> ().ScaleObjToDefault (3);
                dragObj = null;
                Check();
            }
        }

      
        void Update() {

            
            if (!InitBaseTaskUpdate(false)) { return; }
            // The hint hand may animate only while no letter is being held.
            isCanAnimHelper = (dragObj == null);
            
            UpdateUnjamble();
        }

        void UpdateUnjamble() {
            
            if (InputS.GetMouseButtonDown(0)) {

                if (dragObj == null) {

                    RaycastHit[] hits;
                    hits = Physics.RaycastAll(MainCamera.ScreenPointToRay(posMouse), 1000);

                    if (hits.Length != 0) {
                        foreach (RaycastHit hit in hits) {
                            
                            string tt = hit.collider.transform.name;
                            // Letter colliders are named "ltr" followed by the row digit at index
                            // 3, so only row indexes 0 to 9 can be read.
                            if (tt.Substring(0, 3) == "ltr") {
                                
                                CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.buttonClickDown);

                                iRowSelected = Int32.Parse(tt.Substring(3, 1));

                                dragObj = hit.collider.gameObject;
                                 
                                wordSelPosY = dragObj.transform.position.y;
                                wordSelHeight = dragObj.GetComponent<BoxCollider>().bounds.size.y;

                                // The picked letter is raised by half its height, moved towards
                                // the camera and scaled up to 1.3, so it shows above its row while
                                // held.
                                dragObj.transform.localPosition = new Vector3(dragObj.transform.localPosition.x, dragObj.transform.localPosition.y + wordSelHeight/2, dragObj.transform.localPosition.z - letterHeight/10);

                                dragObj.GetComponent<ItemAnim> ().ScaleObjDefaultTo (1.3f, 3);
                                 
                                inxWord = dragObj.GetComponent<LetterScript>().inxWord;
                                inxWordGroup = dragObj.GetComponent<LetterScript>().inxWordGroup;
                                
                                ResolveCollisions(inxWord, inxWordGroup);  
                                dragObj.GetComponent<LetterScript>().Dragged = true;
                            }
                        }
                    }
                }
            }          

            if (InputS.GetMouseButtonUp(0)) {
                if (dragObj == null) {
                    return;
                }

                m_letterScript = dragObj.GetComponent<LetterScript>();
                m_letterScript.Dragged = false;

                dragObj.GetComponent<ItemAnim> ().ScaleObjToDefault (3);

                // On release the letter snaps to its slot (StartXpos, which ProcessCollision may
                // have changed), and Check runs on the word it belongs to.
                dragObj.transform.localPosition = new Vector3(m_letterScript.StartXpos, m_letterScript.StartYpos, m_letterScript.StartZpos);
                CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.buttonClickUp);
                Check();
                dragObj = null;
            }
            
            if (dragObj != null) {

                // Keeps the held letter's y between wordSelPosY - 2/3 h and wordSelPosY, then
                // lifts it by h/2. For example, with h = 1 and a row at 0, a drag at 0.5 shows at
                // 0.5, one at -1 at -0.167 and one at -0.3 at 0.2.
                if (posDrag.y > wordSelPosY) {
                    dragObj.transform.position = new Vector3(posDrag.x, wordSelPosY + wordSelHeight/2, dragObj.transform.position.z);
                } else
                if (posDrag.y < wordSelPosY - wordSelHeight*2/3 ) {
                    dragObj.transform.position = new Vector3(posDrag.x, wordSelPosY - wordSelHeight*2/3 + wordSelHeight/2, dragObj.transform.position.z);
                    
                } else {
                     dragObj.transform.position = new Vector3(posDrag.x, posDrag.y + wordSelHeight/2, dragObj.transform.position.z);
                }
                 
                ProcessCollision(inxWord, inxWordGroup);

            }

        }

        private void Check() {

            // A correct word is saved and stops the hint helper. If every word in the group is now
            // correct, the word shows an effect, the character plays animation 1 and the success
            // sound plays; otherwise the character plays animation 0.
            if (task.wordGroups [inxWordGroup].wordObjs [iRowSelected].GetComponent<WordRowScript> ().CheckCorrect ()) {
                SetViewed ();
                SaveResult ();
                StopHintHelper();

                bool bCorrect = true;
                foreach (GameObject goWord in task.wordGroups [inxWordGroup].wordObjs) {
                    if (goWord.GetComponent<WordRowScript> ().isCorrect == false) {
                        bCorrect = false;
                        break;
                    }
                }

                if (bCorrect) {

                    task.wordGroups [inxWordGroup].wordObjs [iRowSelected].GetComponent<WordRowScript> ().EffectShow ();
                    PlayAnimSpine(inxWordGroup, 1);
                    CyvibexController.soundControl.PlayNewAudioOnce(CyvibexController.soundControl.successClip);

                }else {
                    PlayAnimSpine(inxWordGroup, 0);
                }

            }else {
                PlayAnimSpine(inxWordGroup, 0);
            }


            // Runs on every release, so the star count follows every move.
            CheckAllCorrect ();
        }

        public override void DoEffectsOnDoneTask(bool isResultLoading) {
            base.DoEffectsOnDoneTask (isResultLoading);
            StartCoroutine(EffectWordCorrect());
        }

        protected override bool AnimHelper() {
            if (!base.AnimHelper()) { return false; }
            int inWordGroup = -1; int inWord = -1;

            for (int i = 0; i < task.wordGroups.Length; i++) {
                
                for (int j = 0; j < task.wordGroups [i].words.Length; j++) {
                    // A null wordsResult marks a word that is already solved, so it is skipped.
                    if (task.wordGroups [i].wordsResult [j] != null) {
                        if(task.wordGroups[i].words[j] != task.wordGroups[i].wordsResult[j]) {
                            
                            inWordGroup = i;
                            inWord = j;
                            break;
                        }
                    }
                    if(inWordGroup != -1) { break; }
                }
            }

            if(inWordGroup == -1) {
                HandHelper.AnimHelperStop (); return false;
            }    

            int inP1 = -1;
            int rPos = 0;

            Transform hWord = task.wordGroups [inWordGroup].wordObjs [inWord].transform;
            // The word's current text is read from its letters ordered left to right.
            GameObject [] lettersSorted = SortLettersObj (hWord);

            string word1 = "";
            for(int i=0; i < lettersSorted.Length; i++) {
                
                word1+= lettersSorted[i].GetComponentInChildren<ISunText>().text;
            }

            if(string.IsNullOrEmpty(word1)) { HandHelper.AnimHelperStop (); return false; }

            string sWord2 = task.wordGroups[inWordGroup].words [inWord];

            // For each target position i, the first letter that already has the matching character
            // at position i is marked selected and left there. Otherwise the first unselected
            // letter with that character becomes the one to move, from j to slot i. For example,
            // target "CAT" and current "ACT": 'C' is found at j = 1, which differs from i = 0, so
            // the letter at 1 is moved to slot 0.
            for (int i = 0; i < sWord2.Length; i++) {
                for (int j = 0; j < word1.Length; j++)
                    if (word1 [j] == sWord2 [i]) {
                        if (j == i) {
                            lettersSorted [j].GetComponent<ItemAnim> ().isSelected = true;
                            break;
                        }else
                        if (!lettersSorted [j].GetComponent<ItemAnim> ().isSelected) {
                            lettersSorted [j].GetComponent<ItemAnim> ().isSelected = false;
                            inP1 = j;
                            rPos = i;
                            break;
                        }
                    }
                if (inP1 != -1) { break; }
            }

            if(inP1 == -1) {
                HandHelper.AnimHelperStop ();
            } else {
                Vector3 v3P1 = lettersSorted [inP1].transform.position;
                Vector3 v3P2 = lettersSorted [rPos].transform.position;
                Vector3 v3Offset;
                v3Offset = v3P1;
                v3Offset.y -= HandHelper.size.y / 2;
               
                // The hand goes from the letter to move to the letter now in the target slot,
                // starting half a hand below the first.
                HandHelper.Instance.AnimHelper(v3P1, v3P2, v3Offset, "move1(1.0);down(0.5);move2(1.0);upreal(0.5);move1(1.0);upfake(0.5);move3(0.2)", true); 
            }
                    
            return true;
        }

        public override void SetPause(bool value) {
            base.SetPause(value);
            // Disabling the component stops Update, and with it all dragging, while paused.
            enabled = !value ;
        }

        void LoadResult() {

            result = (TaskUnjumbleResult)LessonResult.GetTaskResult(task);

            // if no result - probably task was not finished
            if (result == null || result.wordGroups == null || result.wordGroups.Length != task.wordGroups.Length) { // regenerate new letters position

                for (int i = 0; i < task.wordGroups.Length; i++) {
                    if (task.wordGroups [i].wordsUnjuble != null) {
                        for (int j = 0; j < task.wordGroups [i].wordsUnjuble.Length; j++) {
                            task.wordGroups [i].wordsResult [j] = task.wordGroups [i].wordsUnjuble [j];
                        }
                    } else {
                        return;
                    }
                    have_results [i] = false;
                }

            } else { // add results

                for (int i = 0; i < result.wordGroups.Length; i++) {
                    if (result.wordGroups [i].wordsResult == null) {
                        return;
                    }
                         
                    if (result.wordGroups [i].wordsResult.Length == task.wordGroups [i].wordsUnjuble.Length) {
                        for (int j = 0; j < task.wordGroups [i].wordsResult.Length; j++) {
                            
                            // A saved word equal to its target becomes null, meaning solved; any
                            // other word takes the saved letter order and clears the group's
                            // have_results flag.
                            if (task.wordGroups [i].words [j] == result.wordGroups [i].wordsResult [j]) {
                                task.wordGroups [i].wordsResult [j] = null;
                                continue;
                            }

                            task.wordGroups [i].wordsResult [j] = result.wordGroups [i].wordsResult [j];
                            have_results [i] = false;
                        }
                    }

                }
                
            }
          

            // if childs are played - check what task is done
            if (result != null && result.wordGroups.Length != 0) {
                CheckAllCorrect (true);
            }
        }

        // Save result
        public override void SaveResult() {

            // Nothing is saved in preview mode or before the task has loaded.
            if (PreviewMode || !_loaded) { return; }

            if (task == null) {
                Debug.LogWarning ("no task init, can't save result!");
                return;
            }

            TaskUnjumbleResult result = new TaskUnjumbleResult(task.taskId, task.view);

            result.wordGroups = new wordGroup[task.wordGroups.Length];

            for (int v = 0; v < task.wordGroups.Length; v++ ) {

                if (task.wordGroups[v].wordObjs == null) {
                    Debug.LogWarning ("wordObjs is null, thus no result saved.");
                    return;
                }

                result.wordGroups [v] = new wordGroup ();
                result.wordGroups [v].wordsResult = new string[task.wordGroups[v].wordObjs.Length];

                for (int i = 0; i < task.wordGroups[v].wordObjs.Length; i++) {
                    // World string sorting
                    Transform parentObjTransform = task.wordGroups [v].wordObjs [i].transform;
                    GameObject[] fLettersSorted = SortLettersObj (parentObjTransform);

                    string answ = "";
                    for (int j = 0; j < fLettersSorted.Length; j++) {
                        answ += fLettersSorted [j].GetComponentInChildren<ISunText> ().text;
                    }

                    // The full letter order is written into task.wordsResult too, so solved words
                    // are stored there as strings from now on rather than null.
                    result.wordGroups [v].wordsResult [i] = answ;
                    task.wordGroups [v].wordsResult [i] = answ;
                }
            }
            SaveCurrentResult(result);
            
            
        }

              
        /// <summary>
        /// Orders the letter children left to right by local x; the comparison never returns 0, so
        /// letters at the same x come out in no fixed order.
        /// </summary>
        GameObject[] SortLettersObj(Transform LettersParentTransform) {
            List<GameObject> lt = new List<GameObject> ();
            for(int i=0; i < LettersParentTransform.childCount; i++) {
                lt.Add (LettersParentTransform.GetChild (i).gameObject);
            }
            lt.Sort((obj1, obj2) => obj1.transform.localPosition.x >= obj2.transform.localPosition.x ? 1 : -1);


            return lt.ToArray();
        }

        IEnumerator EffectWordCorrect() {
            yield return new WaitForSeconds(0.5f);
            EffectStarsFly(transform);
        }

        public void OnVoiceoverFinished() {			
            // Starts a 60-second timer on the forward button.
            frwButtonTScript.SetCircleTimer(60, false, CyvibexController.ButtonTypes.NoIcon);
        }

        bool CheckAllCorrect(bool isLoad = false) {

            bool bCorrect = true;

            int incorrCount = 0;
            for (int i=0; i<task.wordGroups.Length; i++) {
                for(int j=0; j < task.wordGroups[i].words.Length; j++) {
                    if (task.wordGroups[i].wordsResult[j] != null) {
                        if(task.wordGroups[i].words[j] != task.wordGroups[i].wordsResult[j]) {
                            bCorrect = false;
                            incorrCount ++;
                        }
                    }
                }
            }

            // Stars are the task's star count minus the wrong words. For example, 5 stars with 2
            // wrong words give 3; solved words are null and are not counted.
            SelectedAnswCount = task.AnswerStarsCount - incorrCount;

            NotifyOnNewAnswerGiven(bCorrect, isLoad);
            return bCorrect;
        }

    }
}
