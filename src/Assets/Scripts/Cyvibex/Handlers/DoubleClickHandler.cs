/*
 * Detects double left clicks on this object: while a mouse ray hits a collider named like it, a
 * first mouse-up starts a timer, and a second one before expiry sets a flag that DoubleClicked
 * reads and clears.
 */
using UnityEngine;

namespace Cyvibex.Handlers {
    public class DoubleClickHandler : MonoBehaviour {
        protected int delayMilliseconds = 400;
        protected bool singleClick = false;
        protected bool doubleClick = false;
        protected bool timerRunning = false;
        protected System.DateTime timerForDoubleClick;

        // Start is called before the first frame update
        void Start() {

        }

        // Update is called once per frame
        protected void Update() {
            RaycastHit[] hits;
            hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(InputS.mousePosition), 1000);
            for (int i = 0; i < hits.Length; i++) {
                // Matching is by name, and the expiry check below only runs while the cursor is
                // over such an object.
                if (this.name == hits[i].collider.gameObject.name) {
                    if (Input.GetMouseButtonUp(0)) {
                        if (singleClick == true) {
                            doubleClick = true;
                        } else {
                            singleClick = true;
                            timerForDoubleClick = System.DateTime.Now;
                        }
                    }
                    if (singleClick == true) {
                        // Convert.ToInt32 rounds the elapsed time, so 400.4 ms stays in the
                        // window, while 400.6 ms becomes 401 and resets both flags.
                        if (System.Convert.ToInt32((System.DateTime.Now - timerForDoubleClick).TotalMilliseconds) > delayMilliseconds) {
                            singleClick = false;
                            doubleClick = false;
                        }
                    }
                }
            }
        }

        protected bool DoubleClicked() {
            bool result = doubleClick;
            doubleClick = false;
            return result;
        }
    }
}
