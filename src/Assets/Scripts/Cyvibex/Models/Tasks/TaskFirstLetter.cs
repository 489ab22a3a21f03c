/*
 * Parses a task built from a character sequence and an optional word list in the current language.
 * UpdateFromJson turns each entry of data.chars into an FlChar from its JSON text and counts the
 * letter entries as the star total. It also reads additional_data[Settings.Language].words through
 * text preprocessing. CharsToString and CharsToWords rebuild the characters as one string or as
 * separate words.
 */
using System;
using Cyvibex.Models.TaskParts;
using Cyvibex.Utils;
using Cyvibex.Common;

namespace Cyvibex.Models.Tasks
{
    using JSONClass = SimpleJSON.JSONNode;

    /// <summary>
    /// Type: 0004
    /// </summary>
    [Serializable]
    public class TaskFirstLetter : TaskWithResult
    {       
        public string[] words;
        public FlChar[] flChars;
        public override string ThumbnailAlias
        {
            get
            {
                return "tn_unjumble_pic";
            }
        }

        public override void UpdateFromJson(JSONClass obj)
        {
            base.UpdateFromJson(obj);          
            JSONClass charsObj = obj["data"]["chars"];
            int starCount;
            if ((charsObj != null) && charsObj.IsArray)
            {
                flChars = new FlChar[charsObj.AsArray.Count];              
                
                for (int i = 0; i < charsObj.AsArray.Count; i++)
                {                  
                    // Each element is passed as its serialized JSON text rather than its Value.
                    flChars[i] = new FlChar(charsObj.AsArray[i].ToString());
                }                
            }

            starCount = 0;            
            // One star per Letter entry; spaces and newlines do not count. For example, A, B,
            // space, C gives 3.
            foreach (var ch in flChars)
            {
                if (ch.kind == FlChar.Kind.Letter)
                {
                    starCount++;
                }
            }
          
            AnswerStarsCount = starCount;       
            isAnswersItemAlwaysCorrect = true;

            // Words come only from the block keyed by Settings.Language.
            JSONClass wordsObj = obj["additional_data"][Settings.Language]["words"];
            if ((wordsObj != null) && wordsObj.IsArray)
            {
                words = new string[wordsObj.AsArray.Count];

                for (int i = 0; i < wordsObj.AsArray.Count; i++)
                {
                    words[i] = TextUtils.PreprocessText(wordsObj.AsArray[i].Value);
                }
            }
        }

        public string CharsToString()
        {
            string res = string.Empty;
            if (flChars != null)
            {
                for (int i = 0; i < flChars.Length; i++)
                {
                    // Kinds other than Newline, Space and Letter add nothing to the result.
                    switch(flChars[i].kind)
                    {
                        case FlChar.Kind.Newline:
                            res += '\n';
                            break;
                        case FlChar.Kind.Space:
                            res += ' ';
                            break;
                        case FlChar.Kind.Letter:
                            res += flChars[i].letter;
                            break;
                    }
                    
                }
            }
            return res;
        }

        public string[] CharsToWords()
        {
            // Split keeps empty strings, so consecutive separators or a leading space produce
            // empty entries. For example, A, B, space, C gives "AB C" and then ["AB", "C"].
            return CharsToString().Split(new char[] {' ', '\n'});
        }
    }
}
