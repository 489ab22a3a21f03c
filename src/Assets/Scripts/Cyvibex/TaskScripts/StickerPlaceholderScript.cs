/*
 * Marks a drop slot with the id of the sticker it expects and a reference to the sticker now
 * placed on it.
 */
using UnityEngine;

namespace Cyvibex.TaskScripts {
    public class StickerPlaceholderScript : MonoBehaviour {

        public int stickerId;
        public string stickerName;

        public StickerScript stickerSticked;
    }
}
