using SimpleJSON;

namespace Cyvibex.Models.TaskParts
{
    /// <summary>
    /// Holds one animation's timing window, with start and end timestamps, type, track index and a
    /// no-timestamp flag, read from JSON.
    /// </summary>
    public class AnimTS : TaskPart
    {
        public string   animName;
        public int      id;
        public float    startTS;
        public float    endTS;
        public string   type;
        /// <summary>
        /// The -1 default survives only with the parameterless constructor; the JSON constructor
        /// overwrites it, so a missing track_idx becomes 0.
        /// </summary>
        public int      trackIdx = -1;
        public int      isPlayed;
        public bool     isNoTs;

        public AnimTS() { }

        public AnimTS(JSONNode obj)
        {
            id = obj["id"].AsInt;
            animName = obj["anim_name"].Value;
            startTS = obj["ts_start"].AsFloat;
            endTS = obj["ts_end"].AsFloat;
            type = obj["type"].Value;
            trackIdx = obj["track_idx"].AsInt;
            isNoTs = obj["no_ts"].AsBool;
        }
    }
}
