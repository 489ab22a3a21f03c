using System;
using UnityEngine;

namespace Cyvibex.TaskScripts.Common
{
    /// <summary>
    /// On the top bar's collider: a swipe down on it asks to show the bar, a swipe up to hide it, a tap toggles.
    /// </summary>
    public class TopBarHelper : MonoBehaviourS
    {
        private Action<bool> onEvent;
        private Vector3 pressPos;
        private bool isShown = true;

        public void SubscribeOnEvent(Action<bool> callback)
        {
            // Only one callback is kept: subscribing again replaces it.
            onEvent = callback;
        }

        protected override void OnMouseDownS()
        {
            pressPos = InputS.mousePosition;
        }

        protected override void OnMouseUpS()
        {
            // Mouse y grows upward, so a negative dy is a swipe down; a move within 3% of the
            // screen height (32.4 px at 1080) counts as a tap.
            float dy = InputS.mousePosition.y - pressPos.y;
            float minSwipe = Screen.height * 0.03f;
            if (dy < -minSwipe)
            {
                SetShown(true);
            }
            else if (dy > minSwipe)
            {
                SetShown(false);
            }
            else
            {
                SetShown(!isShown);
            }
        }

        private void SetShown(bool show)
        {
            isShown = show;
            if (onEvent != null)
            {
                onEvent(show);
            }
        }
    }
}
