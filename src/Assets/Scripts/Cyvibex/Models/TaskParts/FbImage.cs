using Cyvibex.Models.Tasks;
using Cyvibex.Utils;
using UnityEngine;
using SimpleJSON;

namespace Cyvibex.Models.TaskParts
{
    /// <summary>
    /// Holds one picture item read from JSON: id, a normalized key, a preprocessed word,
    /// comma-separated word forms, a raster path prefixed with the lesson raster directory, and a
    /// voice-over file name for the current audio format. A missing word with no key logs a
    /// developer warning and sets the word to "".
    /// </summary>
    public class FbImage : TaskPart
    {
        public int id;
        public string word;
        public string[] wordForms = null;
        public string key;

        public string imagePath;
        public string voiceOverPath;

        public FbImage() { }

        public FbImage(Task t, JSONNode obj)
        {
            task = t;

            JSONNode idNode = obj["id"];
            if (idNode != null)
            {
                id = idNode.AsInt;
            }
            
            JSONNode keyNode = obj["key"];
            if (keyNode != null)
            {
                key = keyNode.Value;
                // Example: " abc " becomes "ABC".
                key = key.Trim().ToUpperInvariant();
            }

            JSONNode wordNode = obj["word"];
            if (wordNode != null)
            {
                word = TextUtils.PreprocessText(wordNode.Value);

                // Only spaces are trimmed here, not tabs or line breaks.
                word = word.TrimStart(' ').TrimEnd(' ');
            }
            else if (string.IsNullOrEmpty(key))
            {
                // When a key exists but the word is missing, the word stays null.
                Dbg.LogDevWarning("Task: " + task.type + "   image word fild = null !!!", "word = null", task.type, true);
                word = "";
            }

            JSONNode wordFormsNode = obj["word_forms"];

            if (wordFormsNode != null && wordForms == null)
            {
                string text = TextUtils.PreprocessText(wordFormsNode.Value);
                // Empty entries are dropped before trimming. Example: "cat, cats,,kitty " gives
                // cat, cats and kitty, while "a, ,b" keeps a middle entry that trims to "".
                wordForms = text.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < wordForms.Length; i++)
                {
                    // Trim whiteSpaces:
                    wordForms[i] = wordForms[i].Trim();
                }
            }

            JSONNode imgNode = obj["image"];

            if (imgNode != null)
            {
                if ((bool)imgNode["raster"])
                {
                    imagePath = task.lesson.rasterImagesPath + imgNode["raster"].Value;
                }
            }
            else
            {
                Debug.LogWarning(" field image = null");
            }

            string audioFormat = CommonUtils.GetAudioFormatExtension();
            // Stored as given, without the lesson directory prefix that the image path gets.
            voiceOverPath = obj["vo_" + audioFormat].Value;
        }
    }
}
