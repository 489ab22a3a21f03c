/*
 * Parses a visibility entry: an id, an optional correctness flag, and a start and an end action.
 * Each action is a time plus a list of effects with type, delay, speed, track index and optional
 * animation names. Both actions are value-type structs filled in place, so a skipped section
 * leaves ts at 0 and effects null.
 */
using SimpleJSON;

namespace Cyvibex.Models.TaskParts
{
    public class objVisibility : TaskPart
    {
        public string id;
        public stAction sActionOnStart;
        public stAction sActionOnEnd;
        public bool isCorrect;

        public objVisibility()
        {
        }

        /// <summary>
        /// No task is passed in here, so the inherited task field stays null.
        /// </summary>
        public objVisibility(JSONNode visiObj)
        {
            id = visiObj["id"].Value;
            if(visiObj["is_correct"] != null)
            {
                isCorrect = visiObj["is_correct"].AsBool;
            }

            JSONNode startJ = visiObj["start"];

            // A start section that is JSON null leaves sActionOnStart at its default, with ts 0
            // and effects null.
            if (!startJ.IsNull)
            {
                // ts is read as a float and truncated toward zero before being stored, so 2.7
                // becomes 2.
                sActionOnStart.ts = (int)(startJ["ts"].AsFloat);
                JSONNode effectJArray = startJ["effects"];

                if (effectJArray != null && effectJArray.IsArray)
                {
                    sActionOnStart.effects = new stEffect[effectJArray.AsArray.Count];
                    // Effects are struct elements, so each field is written straight into its
                    // array slot and no element needs constructing.
                    for (int i = 0; i < sActionOnStart.effects.Length; ++i)
                    {
                        sActionOnStart.effects[i].type = effectJArray.AsArray[i]["type"].Value;
                        sActionOnStart.effects[i].delay = effectJArray.AsArray[i]["delay"].AsFloat;
                        sActionOnStart.effects[i].speed = effectJArray.AsArray[i]["speed"].AsFloat;

                        JSONNode animNamesJArray = effectJArray.AsArray[i]["anim_names"];
                        // animNames stays null for a missing or empty list, never a zero-length
                        // array.
                        if (animNamesJArray != null && animNamesJArray.IsArray && animNamesJArray.AsArray.Count > 0)
                        {
                            sActionOnStart.effects[i].animNames = new string[animNamesJArray.AsArray.Count];
                            for (int a = 0; a < animNamesJArray.AsArray.Count; a++)
                            {
                                sActionOnStart.effects[i].animNames[a] = animNamesJArray.AsArray[a].Value;
                            }
                        }

                        sActionOnStart.effects[i].trackIdx = effectJArray.AsArray[i]["track_idx"].AsInt;
                    }
                }
            }

            // The end action is parsed the same way as the start, with ts likewise truncated
            // toward zero.
            sActionOnEnd.ts = (int)(visiObj["end"]["ts"].AsFloat);

            JSONNode etj = visiObj["end"]["effects"];
            if (etj != null && etj.IsArray)
            {
                sActionOnEnd.effects = new stEffect[etj.AsArray.Count];
                for (int i = 0; i < sActionOnEnd.effects.Length; ++i)
                {
                    sActionOnEnd.effects[i].type = etj.AsArray[i]["type"].Value;
                    sActionOnEnd.effects[i].delay = etj.AsArray[i]["delay"].AsFloat;
                    sActionOnEnd.effects[i].speed = etj.AsArray[i]["speed"].AsFloat;

                    JSONNode animNamesJArray = etj.AsArray[i]["anim_names"];
                    if (animNamesJArray != null && animNamesJArray.IsArray && animNamesJArray.AsArray.Count > 0)
                    {
                        sActionOnEnd.effects[i].animNames = new string[animNamesJArray.AsArray.Count];
                        for (int a = 0; a < animNamesJArray.AsArray.Count; a++)
                        {
                            sActionOnEnd.effects[i].animNames[a] = animNamesJArray.AsArray[a].Value;
                        }
                    }
                    sActionOnEnd.effects[i].trackIdx = etj.AsArray[i]["track_idx"].AsInt;
                }
            }
        }

        /// <summary>
        /// Plain structs: copying an stAction copies ts and a reference to the same effects array,
        /// not the effects themselves.
        /// </summary>
        public struct stAction
        {
            public float ts;
            public stEffect[] effects;
        }

        public struct stEffect
        {
            public string type;
            public float speed;
            public float delay;
            public int trackIdx;
            public string[] animNames;
        }
    }
}
