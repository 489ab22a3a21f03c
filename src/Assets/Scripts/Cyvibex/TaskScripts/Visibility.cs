using System;
using UnityEngine;

namespace Cyvibex.TaskScripts
{
    /// <summary> Put on a clickable image (or a spine bounding box) of an animated story: a click on it tells the
    /// story script which story item was clicked. </summary>
    public class Visibility : MonoBehaviour
    {
        /// <summary>
        /// The bool returned by handlers is not used here.
        /// </summary>
        public static event Func<int, bool> OnClickVisibility;

        /// <summary>
        /// Stays -1 unless it is set on the object.
        /// </summary>
        public int storyItemIdx = -1;

        /// <summary>
        /// Unity calls this only when the button is released over the same collider it was pressed
        /// on.
        /// </summary>
        void OnMouseUpAsButton()
        {
            if (OnClickVisibility != null)
            {
                OnClickVisibility(storyItemIdx);
            }
        }
    }
}
