/*
 * Holds word, letter and start-position fields for one letter object and tracks whether a dragged
 * letter overlaps it. The trigger callbacks match only colliders named "check" plus this object's
 * inxWord, find the LetterScript on that collider's parents, and set bCollision while that script
 * is Dragged; MarkDone turns and renames the object.
 */
using UnityEngine;
using DG.Tweening;

namespace Cyvibex.TaskScripts.Common
{
    public class LetterScript : MonoBehaviour
    {
        [HideInInspector] public int inxWord = 0;
        [HideInInspector] public int inxWord2 = 0;
        [HideInInspector] public int inxWordGroup = 0;

        [HideInInspector] public int inxLetter = 0;
        [HideInInspector] public int inxLetter2 = 0;

        [HideInInspector] public float StartXpos = 0;
        [HideInInspector] public float StartYpos = 0;
        [HideInInspector] public float StartZpos = 0;

        LetterScript m_LetterScriptOther;

        Transform otherTrans;

        public bool bCollision = false;

        [HideInInspector] public string correctLetter = "";
        [HideInInspector] public string letterStr = "";

        [HideInInspector] public float stepLetter;

        [HideInInspector] public int moveDirection = 0;

        [HideInInspector] public bool Dragged = false;

        [HideInInspector] public bool isSelected = false;

        /// <summary>
        /// Only colliders for the same word index count: with inxWord 3, a collider named "check3"
        /// matches and "check4" is ignored.
        /// </summary>
        void OnTriggerEnter(Collider other)
        {
            if (other.name == "check" + inxWord.ToString())
            {
                m_LetterScriptOther = other.GetComponentInParent<LetterScript>();
                if (m_LetterScriptOther.Dragged)
                    bCollision = true;
            }
        }

        /// <summary>
        /// Repeats the enter check on every physics step, so bCollision is raised again if it was
        /// cleared while the overlap continues.
        /// </summary>
        void OnTriggerStay(Collider other)
        {
            if (other.name == "check" + inxWord.ToString())
            {
                m_LetterScriptOther = other.GetComponentInParent<LetterScript>();
                if (m_LetterScriptOther.Dragged)
                    bCollision = true;
            }
        }

        void OnTriggerExit(Collider other)
        {
            if (other.name == "check" + inxWord.ToString())
            {
                m_LetterScriptOther = other.GetComponentInParent<LetterScript>();
                m_LetterScriptOther.bCollision = false;
            }
        }

        /// <summary>
        /// Turns the object 270 degrees about its local X axis and renames it "lt_"; calling it
        /// twice rotates it again.
        /// </summary>
        public void MarkDone()
        {
            transform.Rotate(270, 0, 0);
            gameObject.name = "lt_";
        }
    }
}
