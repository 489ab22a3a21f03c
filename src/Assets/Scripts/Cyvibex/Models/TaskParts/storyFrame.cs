/*
 * Describes one viewport step of a story: a size and position at a start timestamp and at an end
 * timestamp. It also holds optional tags, an optional phrase with highlight times, a pause flag
 * and a text fit mode. The frame index and macro audio time fields are not set by the constructor
 * and stay -1.
 */
using Cyvibex.Utils;
using SimpleJSON;
using UnityEngine;

namespace Cyvibex.Models.TaskParts
{
    public class storyFrame : TaskPart
    {
        public Vector2 start_size;
        public Vector2 start_position;
        public float start_timestamp;

        public Vector2 end_size;
        public Vector2 end_position;
        public float end_timestamp;

        public string phraseText;

        public float[] highlight_ts;

        public bool pauseAtEnd;
        public SunTextBase.TextFitMode fitMode;

        public int startFrIdx = -1;
        public int endFrIdx = -1;

        public float macroStartAudioTime = -1;
        public float macroEndAudioTime = -1;

        public string[] frTags;

        public storyFrame()
        {

        }

        public storyFrame(JSONNode obj)
        {
            // The start and end blocks share one layout: timestamp, viewport.size width and
            // height, and viewport.position x and y.
            JSONNode start = obj["start"];
            start_timestamp = start["timestamp"].AsFloat;
            JSONNode viewp = start["viewport"];
            JSONNode v2j = viewp["size"];
            start_size = new Vector2(v2j["width"].AsFloat, v2j["height"].AsFloat);
            v2j = viewp["position"];
            start_position = new Vector2(v2j["x"].AsFloat, v2j["y"].AsFloat);

            JSONNode end = obj["end"];
            end_timestamp = end["timestamp"].AsFloat;
            viewp = end["viewport"];
            v2j = viewp["size"];
            end_size = new Vector2(v2j["width"].AsFloat, v2j["height"].AsFloat);
            v2j = viewp["position"];
            end_position = new Vector2(v2j["x"].AsFloat, v2j["y"].AsFloat);

            JSONNode frTagJson = obj["tag"];
            if (frTagJson != null)
            {
                // frTags stays null when the tag key is missing or holds only whitespace.
                string tagStr = frTagJson.Value.Trim();
                if (!string.IsNullOrEmpty(tagStr))
                {
                    // Empty pieces are dropped by the split, but a piece of only spaces survives
                    // and becomes an empty string after trimming. E.g. "a;;b" gives "a", "b",
                    // while "a; ;b" gives "a", "", "b".
                    frTags = tagStr.Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < frTags.Length; ++i)
                    {
                        frTags[i] = frTags[i].Trim();
                    }
                }
            }

            JSONNode phraseObj = obj["phrase"];
            if (phraseObj != null)
            {
                // Missing or empty text gives string.Empty and skips preprocessing; highlight_ts
                // stays null without a timestamp array.
                phraseText = string.IsNullOrEmpty(phraseObj["text"].Value) ? string.Empty : TextUtils.PreprocessText(phraseObj["text"].Value);
                JSONNode strJNode = phraseObj["highlight_timestamps"];

                if (strJNode != null && strJNode.IsArray)
                {
                    highlight_ts = new float[strJNode.AsArray.Count];
                    for (int i = 0; i < highlight_ts.Length; ++i)
                    {
                        highlight_ts[i] = strJNode.AsArray[i].AsFloat;
                    }
                }
            }

            pauseAtEnd = obj["pause_at_end"].AsBool;

            // As with slides, only the exact value "fit_each_line" changes fitMode from its
            // default.
            if (obj["fit_mode"].IsString && obj["fit_mode"].Value == "fit_each_line")
            {
                fitMode = SunTextBase.TextFitMode.FitEachLine;
            }
        }
    }
}
