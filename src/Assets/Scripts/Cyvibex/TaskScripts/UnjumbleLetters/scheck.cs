/*
 * Unity component that stores a row index, iRow.
 */
using UnityEngine;

namespace Cyvibex.TaskScripts.UnjumbleLetters
{
    public class scheck : MonoBehaviour {
        public int iRow;
    }
}
