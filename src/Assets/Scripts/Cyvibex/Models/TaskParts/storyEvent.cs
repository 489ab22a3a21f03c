/*
 * Parses an event binding from JSON: an id, whether it is active on start, and the event name and
 * source id it reacts to. It also reads a handler with a type and a target object id.
 */
using Cyvibex.Models.Tasks;
using SimpleJSON;

namespace Cyvibex.Models.TaskParts
{
    public class storyEvent : TaskPart
    {
        public int id;

        public bool activeOnStart;
        public string onEvent;
        public string onId = "";
        public stHandler sHendler;

        public storyEvent()
        {

        }

        public storyEvent(Task t, JSONNode obj)
        {
            task = t;
            // The id is read as a float and truncated to an int, so 3.9 gives 3.
            id = (int)(obj["id"].AsFloat);

            if(obj["active_on_start"] != null)
            {
                activeOnStart = obj["active_on_start"].AsBool;
            }
            onEvent = obj["on_event"].Value;
            onId = obj["on_id"].Value;
            // sHendler is a struct field, so its members are assigned in place without allocating.
            sHendler.type = obj["handler"]["type"].Value;
            sHendler.objId = obj["handler"]["obj_id"].Value;
        }

        public struct stHandler
        {
            public string type;
            public string objId;
        }
    }
}
