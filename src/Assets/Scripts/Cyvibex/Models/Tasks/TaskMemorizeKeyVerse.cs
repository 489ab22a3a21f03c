/*
 * Reads a key-verse memorization task from lesson JSON. After the base parse it takes the verse
 * and letter strings from the data section, settles a view string, counts answer stars from the
 * verse, and maps the view string onto the View enum. The inherited viewStr is shared state:
 * UpdateFromJson writes it and ThumbnailAlias reads it, so the thumbnail follows the last parse.
 * Star counting runs before the "phrase" type is renamed to "gems", and both names take the same
 * counting branch.
 */
using SimpleJSON;
using Cyvibex.Models;
using UnityEngine;

namespace Cyvibex.Models.Tasks
{
    public class TaskMemorizeKeyVerse : TaskWithResult
    {
        public enum View { Default, Seabattle, FollowArrows, Phrase };
        public string verse;
        public bool addRandomLetter = true;
        public string missingLetters;
        public string remainingLetters;
        public View view;
        /// <summary>
        /// Maps viewStr to a thumbnail alias; an empty or unlisted viewStr falls back to
        /// tn_memorize.
        /// </summary>
        public override string ThumbnailAlias
        {
            get
            {
                string alias = "tn_memorize";
                if (!string.IsNullOrEmpty(viewStr))
                {
                    switch (viewStr)
                    {
                        case "default":     alias = "tn_memorize";      break;
                        case "sea_battle":  alias = "tn_seabattle";     break;
                        case "arrows":      alias = "tn_zigzag";        break;
                        case "gems":        alias = "tn_memorize_phrase";        break;
                        default:            alias = "tn_memorize";      break;
                    }
                }
                return alias;
            }
        }

        public override void UpdateFromJson(JSONNode obj)
        {
            base.UpdateFromJson(obj);

            var data = obj["data"];
            // Without a data section the method stops here, so viewStr, the stars and view keep
            // whatever values they had before.
            if (data.IsNull)
            {
                Debug.LogWarning("No \"data\" section in JSON, quitting.");
                return;
            }

            if (data["verse"].IsString)
            {
                verse = Utils.TextUtils.PreprocessText(data["verse"].Value);
            }
            if (data["missing_letters"].IsString)
            {
                missingLetters = Utils.TextUtils.PreprocessText(data["missing_letters"].Value);
            }
            if (data["remaining_letters"].IsString)
            {
                remainingLetters = Utils.TextUtils.PreprocessText(data["remaining_letters"].Value);
            }
            // The node is converted to a string here, so a missing or empty random_letter turns
            // addRandomLetter off, while any non-empty value leaves it at its true default.
            if (string.IsNullOrEmpty(data["random_letter"]))
            {
                addRandomLetter = false;
            }
            viewStr = data["view"].Value;
            viewStr = !string.IsNullOrEmpty(viewStr) ? viewStr : "default";

            // A non-empty additional_data type overrides the view named in data; for example, a
            // data view of "default" with type "arrows" ends as "arrows".
            var additionalType = obj["additional_data"]["type"].Value;
            if (additionalType != "")
            {
                viewStr = additionalType;
            }

            // Double spaces are collapsed in a single pass and the ends are trimmed, so a run of
            // three spaces still leaves two.
            string cleanVerse = Utils.TextUtils.PreprocessText(verse).Replace("  ", " ").Trim();
            if (viewStr != "sea_battle" && viewStr != "default")
            {
                char letter;
                int lastWordIndex = -1;
                int wordsCount = 0;
                // Counts maximal runs of characters that IsPunctuationMark rejects. A mark resets
                // lastWordIndex to -1, so the next other character starts a new run. If the marks
                // include the comma and the space, "Let there, be" gives 3.
                for (int i = 0; i < cleanVerse.Length; i++)
                {
                    letter = cleanVerse[i];

                    if (Utils.TextUtils.IsPunctuationMark(letter))
                    {
                        lastWordIndex = -1;
                        continue;
                    }
                    else
                    {
                        if (wordsCount != lastWordIndex)
                        {
                            wordsCount++;
                        }
                        lastWordIndex = wordsCount;
                    }
                }
                AnswerStarsCount = wordsCount;
            }
            else
            {
                int wordsCount = 0;
                bool dontCalculate = false;

                // Counts single characters, not words, outside square brackets. '[' and ']' and
                // everything between them are skipped, as are marks. Where letters are not marks,
                // "ab[cd]e" gives 3.
                for (int i = 0; i < cleanVerse.Length; i++)
                {
                    char letter = cleanVerse[i];
                    if (letter == '[')
                    {
                        dontCalculate = true;
                    }
                    else if (letter == ']')
                    {
                        dontCalculate = false;
                    }

                    if (!dontCalculate && !Utils.TextUtils.IsPunctuationMark(letter) && letter != ']')
                    {
                        wordsCount++;
                    }
                }
                AnswerStarsCount = wordsCount;
            }

            isAnswersItemAlwaysCorrect = true;

            // The "phrase" type is renamed after star counting, so the enum switch below and
            // ThumbnailAlias both see "gems".
            if (!string.IsNullOrEmpty(additionalType))
            {
                if (additionalType == "phrase")
                {
                    viewStr = "gems";
                }
            }
            switch (viewStr)
            {
                case "sea_battle": view = View.Seabattle; break;
                case "arrows": view = View.FollowArrows; break;
                case "gems": view = View.Phrase; break;
                default: view = View.Default; break;
            }
        }
    }
}
