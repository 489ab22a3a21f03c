/*
 * Builds one row of letter objects for a word. Each character of the word gets a copy of letterObj
 * with an ItemAnim holding that letter and its start and target positions. The row is centred
 * horizontally, and its height is set by the word's row index.
 */
using UnityEngine;
using System;
using Cyvibex.Utils;
using Cyvibex.TaskScripts.Common;

namespace Cyvibex.TaskScripts.UnjumbleLetters
{
    public class WordPicRowScript : MonoBehaviour 
    {
        private string m_wordText = String.Empty;
       
        public void CreatePicLetters(GameObject areaParent, Vector2 AreaSize, GameObject letterObj, string word, string wordRes, float firstWordPosY, Vector2 paddingForIcon, float letterHeight, float rowPosZ, int inxWord, float m_scale)
        {
            m_wordText = word;
            // letterHeight - height in cell_j layout

            m_rowPosZ = rowPosZ;

            float letterPosX = 0f;
            float letterDist = 0f;
            
            int m_textLength = m_wordText.Length;
            char[] M_CharText = new char[m_textLength];

            // The letter array matches the word's length in every branch.
            if (wordRes == null)
            {
                M_CharText = m_wordText.Shuffle().ToCharArray();
            }
            else if (wordRes.Length != m_textLength)
            {
                M_CharText = m_wordText.Shuffle().ToCharArray();
            }
            else
            {
                M_CharText = wordRes.ToCharArray();
            }
            letterObjects = new GameObject[M_CharText.Length];

            // Rows step downward by letter height plus vertical padding: with height 1 and padding
            // 0.5, row 2 sits 3 units below firstWordPosY.
            wordPosY = firstWordPosY - (letterHeight + paddingForIcon.y) * inxWord;

            //horizontal position  for each of icons
            firstLetterPosX = 0 - (m_textLength - 1) * (letterHeight+paddingForIcon.x) / 2;

            for (int i = 0; i < m_textLength; i++)
            {
                letterObjects[i] = Instantiate(letterObj, new Vector3(0, 0, m_rowPosZ), Quaternion.identity);
                letterObjects[i].transform.localScale = new Vector3(m_scale, m_scale, m_scale);
                // Parenting first makes the localPosition set below relative to this row.
                letterObjects[i].transform.parent = transform;

                ItemAnim script = letterObjects[i].AddComponent<ItemAnim>();
                script.text = m_wordText.Substring(i, 1);

                letterDist = letterHeight+ paddingForIcon.x;
                letterPosX = firstLetterPosX + i *letterDist ;

                letterObjects[i].transform.localPosition = new Vector3(letterPosX, wordPosY, m_rowPosZ);
                
                //  call of specific script for some effects
                script.startPosition = letterObjects[i].transform.localPosition;
                // The start position is local and the target is in world space, both taken after
                // placement.
                script.targetPosition = letterObjects[i].transform.position;
                // Every letter in a row gets the same name, "pic_" plus the row index.
                letterObjects[i].name = "pic_" + inxWord.ToString();
            }
        }

        public bool isCorrect;
        private GameObject[] letterObjects;

        private float m_rowPosZ;

        private float wordPosY;
        private float firstLetterPosX;
    }

}
