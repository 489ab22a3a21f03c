/*
 * Holds per-word state as public fields on a Unity component: the word's text, its first and last
 * character indices, its segment, parent and child indices, and flags for marking, correctness and
 * strike-out.
 */
using UnityEngine;

namespace Cyvibex.TaskScripts
{
    public class WordMark : MonoBehaviour
    {
        /// <summary>
        /// переменная для того чтобы можно было переключить слово
        /// </summary>
        public bool bMark;
        public bool isMarked;
        public bool isAutoMarked;
        public bool bStopMark;
        public string Text;
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public bool isCorrect;
        public int segmentIdx;
        public bool isStrikeOut;
        public int parentIdx;
        public int[] childIdxs;
    }
}
