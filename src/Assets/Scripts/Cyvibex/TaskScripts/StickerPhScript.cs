/*
 * Holds a sticker id and name, a nested struct with the same pair, and item and id values that
 * default to -1.
 */
using UnityEngine;

namespace Cyvibex.TaskScripts {
    public class StickerPhScript: MonoBehaviour {
        public struct StickerSpt {
            public int stickerId;
            public string stickerName;
        }

        public int stickerId;
        public string stickerName;

        public StickerSpt stickerSticked;
        public int itemId = -1;
        public int id = -1;
    }
}
