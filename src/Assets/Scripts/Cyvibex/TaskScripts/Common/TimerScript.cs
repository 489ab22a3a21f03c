using UnityEngine;
using UnityEngine.UI;

namespace Cyvibex.TaskScripts.Common
{
    public class TimerScript : MonoBehaviour {

        private float timeToComplete = 50f; //Anim duration to complete
        private float rate;
        private float i = 1;

        private float currentProgress = -1f; // current progress value
        private bool timerEnable = false;    // anim Is enable
        private bool bStarted = false;       // changes when recived any progress value, start timer 
        public bool timerIsUsed = false;     // check use-case

        private void TimerStart()
        {
            bStarted = true;
            rate = 1 / timeToComplete;
            gameObject.GetComponent<Image>().fillAmount = 1;
            i = 0;
            timerEnable = true;
        }

        // Update is called once per frame
        void Update () {
            if (i < 1 && timerEnable && timerIsUsed) {

                i += Time.deltaTime * rate;  // timer flow 
                // Rate shrinks by 0.001 per frame, not per second. From 0.02 (1/50) it falls to
                // about 0.002 within about 18 frames, so the countdown slows sharply and depends
                // on frame rate.
                if (i > (0.01f) && rate > 0.002f)
                {
                    rate -= 0.001f;
                }
                // Stops at 0.05 so a sliver of the image stays visible.
                if (gameObject.GetComponent<Image>().fillAmount > 0.05f) {
                    gameObject.GetComponent<Image>().fillAmount = gameObject.GetComponent<Image>().fillAmount - Time.deltaTime * rate;  // decrease img mask
                }

            }

        }

        private void TimerStop()
        {
            timerEnable = false;
            rate = 1 / timeToComplete;
            gameObject.GetComponent<Image>().fillAmount = 0f;
        }

        /// <summary>
        /// Applies a progress value (0..100) to the timer image
        /// </summary>
        public void UpdateProgress(float progress)
        {
            // check progress
            if(progress >= 0f && progress <= 100)
            {
                // if it is different from the last value
                if (currentProgress != progress)
                {
                    // currentProgress starts at -1, so the first valid value always counts as a
                    // change.
                    currentProgress = progress;
                    // if the timer is off, then show it
                    if (!gameObject.activeSelf)
                    {
                        gameObject.SetActive(true);
                    }
                    // apply progress
                    gameObject.GetComponent<Image>().fillAmount = 1f - (progress / 100);
                    // if the current progress is at least ten, the anim is reset
                    if (progress >= 10f)
                    {
                        i = 0;
                        timerEnable = true;
                    }
                }
                // start if timer is not started
                if (!bStarted && timerIsUsed)
                {
                    // TimerStart resets the fill to 1, overwriting the fill just set from this
                    // first progress value.
                    TimerStart();
                }
            }
            else
            {
                // Any out-of-range value empties the fill and halts the countdown. bStarted stays
                // true, so TimerStart does not run again.
                TimerStop();
            }
        }
    }

}
