/*
 * Makes a draggable sticker that remembers its home position and collider width. When returning is
 * set, Update slides it back home at 1000 units per second. ResetSize rescales it to its original
 * width, and PlaceTo rescales it to fit a placeholder. Both methods multiply sprite scale,
 * collider size and collider center by one factor, so the three stay in proportion.
 */
using UnityEngine;

namespace Cyvibex.TaskScripts {
    public class StickerScript : CyvibexController {

        public float origX;
        public float origY;
        public float origZ;
        public float origW;
        public float origH;

        public int stickerId;
        public string stickerName;

        public bool returning;

        public GameObject blankObj;

        void Update() {
            float curSpeed = 1000f;
            
            if (returning) {
                Vector3 curPos = this.gameObject.transform.localPosition;
                float dist = Mathf.Sqrt((curPos.x - origX) * (curPos.x - origX) +
                                        (curPos.y - origY) * (curPos.y - origY));

                // Snaps home once the gap is under 1.2 frames of travel (at 60 fps a step is about
                // 16.7 units, so the threshold is about 20), so the sticker never overshoots, and
                // the division below never sees a zero distance while frame time is positive.
                if (dist < curSpeed * 1.2f * Time.deltaTime) {
                    ResetPosition();
                    blankObj.SetActive(false);
                    returning = false;
                    return;
                }

                // Unit direction toward home times speed times frame time, for x and y only; depth
                // is not moved.
                var tmpX = Time.deltaTime * (curSpeed * (origX - curPos.x)) / dist;
                var tmpY = Time.deltaTime * (curSpeed * (origY - curPos.y)) / dist;

                this.transform.Translate(tmpX, tmpY, 0);
            }
        }

        public void ResetPosition() {
            this.gameObject.transform.localPosition = new Vector3(origX, origY, origZ);
        }

        public void ResetSize() {
            var spr = this.gameObject.GetComponent<tk2dSprite>();
            var col = this.gameObject.GetComponent<BoxCollider>();
            // The factor restores the collider to its recorded width: if origW is 200 and the
            // collider is now 100 wide, every dimension doubles.
            var scale = origW / col.size.x;
            spr.scale = new Vector3(spr.scale.x * scale, spr.scale.y * scale, 1f);
            col.size = new Vector3(col.size.x * scale, col.size.y * scale, 1f);
            col.center = new Vector3(col.center.x * scale, col.center.y * scale, col.center.z);
        }

        public void PlaceTo(GameObject placeholder) {
            var spr = this.gameObject.GetComponent<tk2dSprite>();
            var colPlaceholder = placeholder.GetComponent<BoxCollider>();
            var col = this.gameObject.GetComponent<BoxCollider>();
            var pos = placeholder.transform.localPosition;
            var placeholderScript = placeholder.GetComponent<StickerPlaceholderScript>();

            // Raw collider widths are compared, so the sticker ends as wide as the placeholder's
            // collider.
            var scale = colPlaceholder.size.x / col.size.x;
            spr.scale = new Vector3(spr.scale.x * scale, spr.scale.y * scale, 1f);
            col.size = new Vector3(col.size.x * scale, col.size.y * scale, 1f);
            col.center = new Vector3(col.center.x * scale, col.center.y * scale, col.center.z);

            // Offsets by the scaled collider center so the collider's middle, not the pivot, lands
            // on the placeholder position.
            pos.x -= col.center.x;
            pos.y -= col.center.y;
            pos.z = origZ - 2f;

            this.gameObject.transform.localPosition = pos;

            // Registering on the placeholder lets checking and saving see the match; any other
            // placeholder holding this sticker is not cleared here.
            placeholderScript.stickerSticked = this;
        }
    }
}
