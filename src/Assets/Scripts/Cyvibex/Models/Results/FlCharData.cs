/*
 * Result part mapping one character id to a letter id. It reads from and writes to a small JSON
 * object with the same keys, so ToJson round-trips the constructor's input.
 */
using SimpleJSON;
using Cyvibex.Utils;

namespace Cyvibex.Models.Results {    
    public class FlCharData : TaskResultPart {
        public TaskFirstLetterResult taskResult;
        public int charId;
        public int letterId;
        
        /**
         * {"char_id":,"letter_id":}
         */
        public FlCharData(string json) {
            var root = JSONNode.Parse(json);
            // Numbers are read as floats and truncated to int.
            charId = (int)(root["char_id"].AsFloat);
            letterId = (int)(root["letter_id"].AsFloat);
        }

        /**
         * {"char_id":,"letter_id":}
         */
        public string ToJson() {
            var objJson = new JSONObject();
            objJson["char_id"] = charId;
            objJson["letter_id"] = letterId;
            return objJson.ToString();
        }
    }
}
