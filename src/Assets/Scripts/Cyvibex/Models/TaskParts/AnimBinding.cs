/*
 * Holds a link between an animation on one skeleton, the caller, and an animation on another, the
 * called, each found by skeleton index and animation name with its own delay. The JSON constructor
 * reads all six fields; missing numeric keys read as 0 in SimpleJSON.
 */
using SimpleJSON;

namespace Cyvibex.Models.TaskParts
{
    public class animBinding : TaskPart
    {
        public int skeleton_inx_caller;
        public string anim_caller;
        public float caller_delay;
        public float called_delay;
        public int skeleton_inx_called;
        public string anim_called;

        public animBinding() { }

        public animBinding(JSONNode obj)
        {
            skeleton_inx_caller = obj["skeleton_inx_caller"].AsInt;
            anim_caller         = obj["anim_caller"].Value;
            caller_delay        = obj["caller_delay"].AsFloat;
            called_delay        = obj["called_delay"].AsFloat;
            skeleton_inx_called = obj["skeleton_inx_called"].AsInt;
            anim_called         = obj["anim_called"].Value;
        }
    }
}
