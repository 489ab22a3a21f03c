/*
 * Drives one answer button in a choose-answers task, adding to ItemAnim a yoyo move effect, a
 * checked state with matching sprite colours, an enabled state shown by the icon sprite, and
 * trigger handlers. DoAnimEffect keeps its tween in animTw so DoKillAnimEffect can stop it early.
 * Check and Uncheck update both isChecked and the inherited isSelected, so selection code reading
 * ItemAnim sees the same state. The trigger handlers set the inherited animToStartLine whenever
 * this button overlaps another object named "AwButton" whose isShown is true.
 */
using UnityEngine;
using Cyvibex.Utils;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Controllers;
using DG.Tweening;

namespace Cyvibex.TaskScripts
{
    public class AwButtonAnim : ItemAnim
    {
        [HideInInspector]
        public float buttonWidth;
        [HideInInspector]
        public float buttonBkgWidth;

        bool isChecked = false;
        bool isEnabled = false;

        [HideInInspector]
        public bool isShown = false;

        Tweener animTw;
        
        [HideInInspector]
        public bool isStay = false;

        Transform parentTrans;

        /// <summary>
        /// Two Yoyo loops take the button to targetPosition and back to where it started, 0.8 s
        /// each way and 1.6 s in total. The callback runs before animTw is cleared, so inside it
        /// DoKillAnimEffect still sees a live tween.
        /// </summary>
        public void DoAnimEffect(System.Action OnComplete = null)
        {
            animTw = transform.DOLocalMove(targetPosition, 0.8f).SetLoops(2, LoopType.Yoyo).OnComplete(() => 
            {
                if (OnComplete != null)
                {
                    OnComplete();
                }
                animTw = null;           
            });
        }

        /// <summary>
        /// Kill(false) stops the tween without completing it, so the OnComplete passed to
        /// DoAnimEffect is not run and the button stays where it stopped.
        /// </summary>
        public void DoKillAnimEffect()
        {
            if(animTw != null)
            {
                animTw.Kill(false);
                animTw = null;
            }
        }

        public bool IsChecked()
        {
            return isChecked;
        }

        /// <summary>
        /// The child "Radio" and its child "icon" must exist, because Find results are used without
        /// a null check.
        /// </summary>
        public void Check()
        {
            isChecked = true;
            isSelected = true;
            // The Radio sprite turns full red and the icon turns fully opaque white, which
            // reverses the 0.4 alpha that Uncheck sets.
            var tkSprite = transform.Find("Radio").gameObject.GetComponent(typeof(tk2dSprite)) as tk2dSprite;
            tkSprite.color = ColorUtils.buttonColors[CyvibexController.ButtonColors.Red];
            var iconSprite = tkSprite.transform.Find("icon").gameObject.GetComponent(typeof(tk2dSprite)) as tk2dSprite;
            iconSprite.color = Color.white;
        }

        public void Uncheck()
        {
            isChecked = false;
            isSelected = false;
            var tkSprite = transform.Find("Radio").gameObject.GetComponent(typeof(tk2dSprite)) as tk2dSprite;
            tkSprite.color = ColorUtils.buttonColors[CyvibexController.ButtonColors.RedDisabled];
            var iconSprite = tkSprite.transform.Find("icon").gameObject.GetComponent(typeof(tk2dSprite)) as tk2dSprite;

            // Only the alpha changes, so the icon keeps its RGB colour but is dimmed to 40%.
            Color iconColor = iconSprite.color;
            iconColor.a = 0.4f;
            iconSprite.color = iconColor;
        }

        public void ToggleCheck()
        {
            if (isChecked) { Uncheck(); }
            else { Check(); }
        }

        /// <summary>
        /// The setter stores the flag and swaps the icon sprite between the check mark and the
        /// question mark. It does not change colours or isChecked.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }

            set
            {
                isEnabled = value;
                var tkSprite = transform.Find("Radio").Find("icon").gameObject.GetComponent(typeof(tk2dSprite)) as tk2dSprite;
                if (null != tkSprite)
                {
                    tkSprite.SetSprite(isEnabled ? "checkMarkIcon" : "questionIcon");
                }
            }
        }

        /// <summary>
        /// All three trigger phases use the same test. Overlapping a shown AwButton only ever sets
        /// animToStartLine to true, and nothing here sets it back to false.
        /// </summary>
        void OnTriggerEnter(UnityEngine.Collider other)
        {
            if (other.name == "AwButton")
            {
                bool shown = other.GetComponent<AwButtonAnim>().isShown;
                if (shown == true)
                   animToStartLine = true;
            }
        }
        void OnTriggerStay(UnityEngine.Collider other)
        {
            if (other.name == "AwButton")
            {
                bool shown = other.GetComponent<AwButtonAnim>().isShown;
                if (shown == true)
                {
                    animToStartLine = true;
                }
            }
        }
        void OnTriggerExit(UnityEngine.Collider other)
        {
            if (other.name == "AwButton")
            {
                bool shown = other.GetComponent<AwButtonAnim>().isShown;
                if (shown == true)
                    animToStartLine = true;
            }
        }
    }
}
