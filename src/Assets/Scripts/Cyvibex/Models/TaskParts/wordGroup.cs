/*
 * Reads only the word colour strings from JSON; the word arrays and game objects are not set by
 * this constructor and no task is attached.
 */
using SimpleJSON;
using UnityEngine;

namespace Cyvibex.Models.TaskParts
{
    public class wordGroup : TaskPart
    {
        public GameObject[] wordObjs;
        public string[] words;
        public string[] wordsUnjuble;
        public string[] wordsResult;
        public string[] colors;

        public wordGroup()
        {
        }

        public wordGroup(JSONNode obj)
        {
            // colors stays null when words_color is missing or not an array; otherwise the entries
            // keep their source order.
            JSONNode colorsJNode = obj["words_color"];
            if (colorsJNode != null && colorsJNode.IsArray)
            {
                colors = new string[colorsJNode.AsArray.Count];
                for (int i = 0; i < colors.Length; ++i)
                {
                    colors[i] = colorsJNode.AsArray[i].Value;
                }
            }
        }
    }
}
