/*
 * Reads a phrase's motion between two keyframes, each with top and bottom 3D points and a
 * timestamp. It also reads the phrase text and the times at which highlights occur. No task is
 * attached by this constructor.
 */
using SimpleJSON;
using UnityEngine;

namespace Cyvibex.Models.TaskParts
{
    public class phrasesData : TaskPart
    {
        public Vector3 start_keyTop;
        public Vector3 start_keyBottom;
        public float start_timestamp;
        public Vector3 end_keyTop;
        public Vector3 end_keyBottom;
        public float end_timestamp;
        public string phrasesText;

        public float[] highlight_ts;

        public phrasesData()
        {

        }

        public phrasesData(JSONNode obj)
        {
            JSONNode start_keyframe = obj["start_keyframe"];
            JSONNode topJNode = start_keyframe["top"];
            // A point is set only when its array holds exactly three entries; otherwise it stays
            // Vector3.zero. E.g. [1, 2] leaves start_keyTop at (0, 0, 0).
            if(topJNode.AsArray.Count == 3)
            {
                start_keyTop = new Vector3(topJNode.AsArray[0].AsFloat, topJNode.AsArray[1].AsFloat, topJNode.AsArray[2].AsFloat);
            }

            JSONNode bottomJNode = start_keyframe["bottom"];
            if (bottomJNode.AsArray.Count == 3)
            {
                start_keyBottom = new Vector3(bottomJNode.AsArray[0].AsFloat, bottomJNode.AsArray[1].AsFloat, bottomJNode.AsArray[2].AsFloat);
            }
            start_timestamp = start_keyframe["timestamp"].AsFloat;

            // The end keyframe reuses the same two node variables and the same three-entry rule as
            // the start keyframe.
            JSONNode end_keyframe = obj["end_keyframe"];
            topJNode = end_keyframe["top"];
            if (topJNode.AsArray.Count == 3)
            {
                end_keyTop = new Vector3(topJNode.AsArray[0].AsFloat, topJNode.AsArray[1].AsFloat, topJNode.AsArray[2].AsFloat);
            }
            bottomJNode = end_keyframe["bottom"];
            if (bottomJNode.AsArray.Count == 3)
            {
                end_keyBottom = new Vector3(bottomJNode.AsArray[0].AsFloat, bottomJNode.AsArray[1].AsFloat, bottomJNode.AsArray[2].AsFloat);
            }
            end_timestamp = end_keyframe["timestamp"].AsFloat;

            JSONNode strJNode = obj["string"];
            phrasesText = strJNode["text"].Value;

            JSONNode hlTsJNode = strJNode["highlight_timestamps"];

            // One float per entry in string.highlight_timestamps, kept in source order, so the
            // array length equals the entry count.
            highlight_ts = new float[hlTsJNode.AsArray.Count];
            for (int i = 0; i < highlight_ts.Length; ++i)
            {
                highlight_ts[i] = hlTsJNode.AsArray[i].AsFloat;
            }
        }
    }
}
