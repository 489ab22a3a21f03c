using SimpleJSON;

namespace Cyvibex.Models.TaskParts
{
    /// <summary>
    /// Holds one animation frame for a skeleton: its index and name, a list of animation names, and
    /// an optional crystal with flags and delays, all read from JSON. Everything is read only when
    /// skeleton_inx is present; otherwise skeleton_inx stays -1 and the other fields keep their
    /// defaults, so -1 marks a frame without that data. anim_names stays null unless
    /// animation_names is an array.
    /// </summary>
    public class animFrame : TaskPart
    {
        /// <summary>
        /// Stays -1 when the JSON has no skeleton_inx.
        /// </summary>
        public int      skeleton_inx = -1;

        public string   skeleton_name;
        
        public string[] anim_names;
        public struct cCrystal
        {
            public string   name;
            public bool     after_frame;
            public bool     after_anim;
            public float    appearance_delay;
            public float    disappearance_delay;
            public float    blinking_delay;
            public float    blinking_time;
            public bool     do_pause;
        }
        /// <summary>
        /// A struct, so without a crystal node its flags stay false, its delays 0 and its name
        /// null.
        /// </summary>
        public cCrystal oCrystal;

        public animFrame() { }

        public animFrame(JSONNode obj)
        {
            if (obj["skeleton_inx"] != null)
            {
                // Read as a float and truncated, so 2.7 becomes 2.
                skeleton_inx = (int)obj["skeleton_inx"].AsFloat;

                skeleton_name = obj["skeleton_name"].Value;

                //Crystal:
                JSONNode crystal = obj["crystal"];
                if (crystal != null)
                {
                    oCrystal = new cCrystal();

                    JSONNode tmp = crystal["name"];
                    // Without a crystal name only the name is set, to an empty string, and every
                    // other crystal field keeps its default.
                    if (tmp != null)
                    {
                        oCrystal.name = tmp.Value;
                        // The bool flags are overwritten only when their key is present, while the
                        // delays are read unconditionally, so an absent delay becomes 0.
                        if (crystal["after_frame"] != null)
                        {
                            oCrystal.after_frame = crystal["after_frame"].AsBool;
                        }
                        if (crystal["after_anim"] != null)
                        {
                            oCrystal.after_anim = crystal["after_anim"].AsBool;
                        }
                        oCrystal.appearance_delay = crystal["app_delay"].AsFloat;
                        oCrystal.disappearance_delay = crystal["dis_delay"].AsFloat;

                        oCrystal.blinking_delay = crystal["blinking_delay"].AsFloat;
                        oCrystal.blinking_time = crystal["blinking_time"].AsFloat;
                        if (crystal["do_pause"] != null)
                        {
                            oCrystal.do_pause = crystal["do_pause"].AsBool;
                        }
                    }
                    else
                    {
                        oCrystal.name = string.Empty;
                    }

                }

                JSONNode names = obj["animation_names"];
                // anim_names stays null when animation_names is absent or is not an array.
                if (names != null && names.IsArray)
                {
                    anim_names = new string[names.AsArray.Count];
                    for (int i = 0; i < anim_names.Length; i++)
                    {
                        anim_names[i] = names.AsArray[i].Value;
                    }
                }
            }
        }
    }
}
