/*
 * Lays out one word of an unjumble puzzle as a row of letter objects cloned from a prefab and
 * checks whether their current x positions spell the expected word. CreateLetters must run first:
 * it fills letterObjects and records the first letter's position and the per-letter step, which
 * CheckCorrect uses to turn each letter's x back into a slot index. On a correct check a coroutine
 * spawns a star particle emitter and sets flags that Update reads to tilt the letters and sweep
 * the stars across the row, and Update clears those flags when the sweep ends. Letter names double
 * as state: "ltr" plus the word index while playable, "lt_" once the row is solved.
 */
using DG.Tweening;
using Cyvibex.Common;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;
using System.Collections;
using UnityEngine;

namespace Cyvibex.TaskScripts.UnjumbleLetters
{
    public class WordRowScript : CyvibexController
    {
        private GameObject[] letterObjects;

        LetterScript m_LetterScript;
        float m_letterHeight;
        string m_wordText = string.Empty;
        bool bStartRotate = false;
        float iStarX;
        float m_rowPosZ;
        float wordPosY;
        bool bStartEffect = false;
        /// <summary>
        /// World x where each star sweep starts.
        /// </summary>
        float startStarX = -500;
        float fTimeRot;
        float minAngle = 0;
        float maxAngle = -90;
        GameObject oStarsEnd;
        Vector2 _lettersPadding;

        public bool isCorrect;

        /// <summary>
        /// Reference point for CheckCorrect's slot calculation, set in CreateLetters.
        /// </summary>
        private Vector3 FirsLetterLocalPos;

        private CustomParticles customParticles;

        /// <summary>
        /// word is the expected answer and wordU the letters as displayed; an empty wordU builds
        /// the row already solved from word itself.
        /// </summary>
        public void CreateLetters(Rect rectAreaForIcons, GameObject letterObj, string word, string wordU, string wordColor, float firstWordPosY, Vector2 lettersPadding, float letterHeight, float rowPosZ, int inxWord, int inxWordGroup, float m_scale, bool alignRight = false)
        {            
            isCorrect = string.IsNullOrEmpty(wordU);

            m_wordText = word;
            _lettersPadding = lettersPadding;

            m_letterHeight = letterHeight;
            m_rowPosZ = -2;

            float letterPosX = 0;
            int wordLength = word.Length;
            char[] iLetters = new char[wordLength];

            int minWordLength = wordLength;
            if (!string.IsNullOrEmpty(wordU))
            {
                iLetters = wordU.ToCharArray();

                //Checking if the question word's length is the same as the answer word's length.
                if (word.Length != wordU.Length)
                {
                    Debug.LogWarning("TaskUnjumble: The length of the question word is not equal to the length of the answer word !!!");                    
                    if (Settings.DeveloperMode && !Settings.AutoTest)
                    {
                        Consolation.Console.ShowConsole(false, false);
                    }
                    // With differing lengths only the shorter count of letter objects is built.
                    minWordLength = Mathf.Min(minWordLength, wordU.Length);
                }
            }
            else
                iLetters = word.ToCharArray();
                        
            letterObjects = new GameObject[minWordLength];            

            wordPosY = firstWordPosY;
            // Centres the row: rect x -300, width 600, 5 letters, letterHeight 80, padding 20
            // gives step 100 and startX -300 + 300 - 400/2 = -200, so letters sit at -200 through
            // 200.
            float startX = rectAreaForIcons.x + rectAreaForIcons.width / 2 - (wordLength - 1) * (letterHeight + lettersPadding.x) / 2;            
            if (alignRight)
            {
                // Places the first letter half a step inside the rect's x edge.
                startX = rectAreaForIcons.x + (letterHeight + lettersPadding.x) / 2;
            }
            FirsLetterLocalPos = new Vector3(startX, wordPosY, 0);

            for (int i = 0; i < minWordLength; i++)
            {
                letterObjects[i] = Instantiate(letterObj, Vector3.zero, Quaternion.identity);
                letterObjects[i].transform.localScale = new Vector3(m_scale, m_scale, m_scale);
                letterObjects[i].transform.SetParent(gameObject.transform);
                letterObjects[i].AddComponent<ItemAnim>();

                letterObjects[i].GetComponentInChildren<scheck>().gameObject.name = "check" + inxWord;
                
                //Sprite
                Transform letter = letterObjects[i].transform.Find("letterSprW");

                ISunText spriteW = letter.Find("letterMesh").GetComponent<ISunText>();
                spriteW.text = iLetters[i].ToString();
                spriteW.canvasOverrideSorting = true;
                Transform oLetterSprC = letter.transform.Find("letterSprC");

                ISunText spriteC = oLetterSprC.GetComponentInChildren<ISunText>();
                spriteC.text = iLetters[i].ToString();
                spriteC.canvasOverrideSorting = true;
                if (string.IsNullOrEmpty(wordColor) == false)
                    oLetterSprC.GetComponent<tk2dSprite>().color = ColorUtils.HexToColor(wordColor);
                
                m_LetterScript = letterObjects[i].GetComponent<LetterScript>();

                if (isCorrect) {
                    // In a pre-solved row a space character hides its coloured sprite.
                    if (spriteC.text == " ") {
                        oLetterSprC.GetComponent<Renderer>().enabled = false;
                    }
                    m_LetterScript.MarkDone();
                }
                else
                    letterObjects[i].name = "ltr" + inxWord;

                float stepLetter = (letterHeight + lettersPadding.x);
                m_LetterScript.stepLetter = stepLetter;
                letterPosX = startX + i * stepLetter;
                letterObjects[i].transform.localPosition = new Vector3(letterPosX, wordPosY, m_rowPosZ);                

                //Save 
                m_LetterScript.inxLetter = i;
                m_LetterScript.inxWord = inxWord;
                m_LetterScript.inxWordGroup = inxWordGroup;
                m_LetterScript.StartXpos = letterObjects[i].transform.localPosition.x;
                m_LetterScript.StartYpos = letterObjects[i].transform.localPosition.y;
                m_LetterScript.StartZpos = letterObjects[i].transform.localPosition.z;
            }
        }

        void StopRowSelect()
        {
            // Renaming every letter "lt_" marks the row solved, which CheckCorrect reads as a
            // recheck.
            for (int i = 0; i < letterObjects.Length; i++)
            {
                letterObjects[i].name = "lt_";
            }
        }

        /// <summary>
        /// Rebuilds the string in slot order from letter positions and compares it with the answer
        /// word, starting the solve animation only on the first success.
        /// </summary>
        public bool CheckCorrect(bool effectShow = true)
        {            
            int res = 1;
            string strCur = "";
            bool bRes = false;
            bool recheck = true;

            if (letterObjects == null)
                return false;
            string[] strAr = new string[letterObjects.Length];

            for (int i = 0; i < letterObjects.Length; i++)
            {
                //Position 
                res = Mathf.Abs((int)((letterObjects[i].transform.localPosition.x - FirsLetterLocalPos.x) / (m_letterHeight + _lettersPadding.x) + 0.1f));
                // A letter writes into its slot, so two letters in one slot overwrite each other
                // and the empty slot adds nothing to the string.
                strAr[res] = letterObjects[i].GetComponentInChildren<ISunText>().text;
            }

            for (int i = 0; i < letterObjects.Length; i++)
            {
                strCur += strAr[i];
                // recheck stays true only when every letter is already named "lt_", i.e. the row
                // was solved before.
                if (letterObjects[i].name != "lt_")
                    recheck = false;
            }

            if (strCur == m_wordText)
                bRes = true;
            else
                bRes = false;

            if (bRes)
            {
                // isCorrect is only ever raised here, never cleared.
                isCorrect = true;
                if (!recheck){
                    StartCoroutine(StartRotateRow(0.1f, effectShow));
                }

            }
            return bRes;
        }

        IEnumerator StartRotateRow(float waitTime, bool effectShow)
        {
            // An existing star object means the effect was already built, so each row gets one
            // emitter.
            if (oStarsEnd != null)
                yield break;

            customParticles = CustomParticles.CreateInstance(transform, "Textures/star");
            oStarsEnd = customParticles.gameObject;
            customParticles.PresetFlyingStars();
            // The emitter is reparented to the row's grandparent and placed at world z -450.
            oStarsEnd.transform.parent = this.gameObject.transform.parent.parent;            
            oStarsEnd.transform.position = new Vector3(0, 0, -450);
            yield return new WaitForSeconds(waitTime);

            iStarX = startStarX;
            if (effectShow)
                bStartEffect = true;
            bStartRotate = true;

            StopRowSelect();
        }

        /// <summary>
        /// Replays the star sweep without restarting the tilt.
        /// </summary>
        public void EffectShow()
        {            
            iStarX = startStarX;
            bStartEffect = true;
        }

        void Update()
        {
            if (bStartRotate)
                fTimeRot += Time.deltaTime * 2;

            if (bStartRotate){
                for (int i = 0; i < letterObjects.Length; i++)
                {
                    letterObjects[i].transform.eulerAngles = new Vector3(Mathf.LerpAngle(minAngle, maxAngle, fTimeRot), 0, 0);
                }

            }

            if (bStartEffect)
            {
                customParticles.Play();

                Vector3 wordPos = transform.TransformPoint(new Vector3(0, wordPosY, 0));
                // Stars advance 400 units per second from world x -500 while their local x is
                // under 500.
                if(oStarsEnd.transform.localPosition.x < 500)
                {
                    iStarX += Time.deltaTime * 400;
                    oStarsEnd.transform.position = new Vector3(iStarX, wordPos.y, oStarsEnd.transform.position.z);
                }
                else{
                    // Ending the sweep also clears the rotation flags, so letters stop being
                    // updated and keep their last angle.
                    customParticles.Stop();
                    iStarX = startStarX;
                    oStarsEnd.transform.position = new Vector3(iStarX, wordPos.y, oStarsEnd.transform.position.z);             
                    bStartEffect = false;
                    fTimeRot = 0;
                    bStartRotate = false;
                }  
                
            }


        }

    }

}
