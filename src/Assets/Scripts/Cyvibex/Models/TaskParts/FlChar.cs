using Cyvibex.Utils;
using SimpleJSON;

namespace Cyvibex.Models.TaskParts
{
    /// <summary>
    /// Holds one character slot, which is a letter, a space or a newline. The letter id is resolved
    /// against the current language's Alphabet to get the letter text and its image paths. One
    /// constructor takes only a letter id; the other parses a JSON string for id, letter id, letter
    /// and kind. Both look the letter up only when the alphabet has its images downloaded and its
    /// letters loaded, and checking that may scan local storage. On a match the alphabet's letter
    /// replaces any letter read from JSON.
    /// </summary>
    public class FlChar : TaskPart
    {
        /// <summary>
        /// Defaults to Letter, the first enum member, when no kind is given.
        /// </summary>
        public Kind kind;
        
        public int      id;
        public int      letterId;
        public string   letter;
        public string[] imagePaths;

        public FlChar(int letterId_)
        {
            letterId     = letterId_;

            Alphabet alphabet = Alphabet.GetByLanguage(Common.Settings.Language);
            if (alphabet != null && alphabet.ImagesDownloaded && alphabet.letters != null)
            {
                for (int i = 0; i < alphabet.letters.Length; i++)
                {
                    // There is no break, so if several letters share the id, the last one wins.
                    if (alphabet.letters[i].letterId == letterId)
                    {
                        letter = alphabet.letters[i].letter;
                        imagePaths = new string[alphabet.letters[i].images.Length];
                        for (int j = 0; j < alphabet.letters[i].images.Length; j++)
                        {
                            imagePaths[j] = alphabet.letters[i].images[j].imagePath;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// FL part can be passed as text (index, letter, letterId and additional spaces).
        /// </summary>
        /// <param name="json"></param>
        public FlChar(string json)
        {
            JSONNode obj = JSONNode.Parse(json);
            id          = obj["id"].AsInt;
            letterId    = obj["letter_id"].AsInt;
            letter      = TextUtils.PreprocessText(obj["letter"].Value);
            
            if (obj["kind"].IsString)
            {
                // Unknown kind strings map to Letter; a kind that is not a string keeps the
                // default Letter.
                switch (obj["kind"].Value)
                {
                    case "space":
                        kind = FlChar.Kind.Space;
                        break;
                    case "newline":
                        kind = FlChar.Kind.Newline;
                        break;
                    default:
                        kind = FlChar.Kind.Letter;
                        break;
                }
            }

            Alphabet alphabet = Alphabet.GetByLanguage(Common.Settings.Language);
            // If the alphabet is not ready, imagePaths stays null and letter keeps the value from
            // JSON.
            if (alphabet != null && alphabet.ImagesDownloaded && alphabet.letters != null)
            {
                for (int i = 0; i < alphabet.letters.Length; i++)
                {
                    if (alphabet.letters[i].letterId == letterId)
                    {
                        letter = alphabet.letters[i].letter;
                        imagePaths = new string[alphabet.letters[i].images.Length];
                        for (int j = 0; j < alphabet.letters[i].images.Length; j++)
                        {
                            imagePaths[j] = alphabet.letters[i].images[j].imagePath;
                        }
                    }
                }
            }
        }

        public enum Kind
        {
            Letter,
            Newline,
            Space
        }
    }
}
