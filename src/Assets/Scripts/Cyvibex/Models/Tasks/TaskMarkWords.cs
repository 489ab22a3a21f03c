/*
 * Parses a mark-words task whose text encloses markable words in square or curly brackets.
 * UpdateFromJson normalizes line breaks and spaces and trims spaces just inside brackets. It then
 * turns the first angle-bracket pair into an italic tag, moves the text from that tag onward into
 * verseNum, and scans the rest once in segment mode. That scan fills segmentList with one segment
 * number per bracketed word, and the star count equals that word count. A later CreateMarkWordsObj
 * call without segment mode reports each word with its segment through a callback, so it needs the
 * segment pass to have run on the same text first.
 */
using System;
using System.Collections.Generic;
using Cyvibex.Utils;
using DG.Tweening;

namespace Cyvibex.Models.Tasks
{
    using JSONClass = SimpleJSON.JSONNode;

    /// <summary>
    /// Type: 0009
    /// </summary>
    [Serializable]
    public class TaskMarkWords : TaskWithResult
    {
        public enum View
        {
            Default,
            Colorize
        }

        /// <summary>
        /// Default "no_count"; replaced by data.mode only when strike-out is off.
        /// </summary>
        public string mode = "no_count";
        public string verse;
        public string verseNum = String.Empty;
        public bool strikeOut;
        public bool isDrawMenu = true;
        public bool highlightColorPresent;
        /// <summary>
        /// Segment number of each bracketed word in text order, written by the segment-mode pass
        /// and read by the callback pass.
        /// </summary>
        List<int> segmentList = new List<int>();
        public TaskMarkWords.View view;

        public override string ThumbnailAlias
        {
            get
            {
                return "tn_mark";
            }
        }

        public override void UpdateFromJson(JSONClass obj)
        {
            base.UpdateFromJson(obj);

            JSONClass dataArea = obj["data"];

            if (dataArea != null)
            {
                JSONClass verseArea = dataArea["text"];
                if (!verseArea.IsNull)
                {
                    // The JSON text may contain the four characters backslash, r, backslash, n;
                    // each such group becomes a real newline.
                    verse = verseArea.Value.Replace("\\r\\n", "\n");
                    verse = TextUtils.PreprocessText(verse);
                    // A single Replace pass shrinks runs of spaces without fully collapsing them:
                    // three or four spaces both become two.
                    verse = verse.Replace("  ", " ").Trim();
                    verse = verse.Replace(" \n", "\n");
                    verse = VerseNumPreProcessing(verse);
                    CreateMarkWordsObj(verse, true, verse.Length);
                }

                if (dataArea["strike_out"] != null)
                {
                    strikeOut = dataArea["strike_out"].AsBool;
                }

                //temporary we not know color info needs or not, so we keep track on it.
                if (dataArea["highlight_options"] != null)
                {
                    highlightColorPresent = true;
                }

                if (!strikeOut && !dataArea["mode"].IsNull)
                {
                    mode = dataArea["mode"].Value;
                }

                if (dataArea["view"] != null)
                {
                    viewStr = dataArea["view"].Value;
                    // An empty view value becomes "default"; only "colorize" selects the Colorize
                    // view.
                    viewStr = !string.IsNullOrEmpty(viewStr) ? viewStr : "default";
                    if (viewStr == "colorize")
                    {
                        view = View.Colorize;
                    }
                    else
                    {
                        view = View.Default;
                    }
                }

                // A missing or empty draw_menu keeps the default of true.
                if (!string.IsNullOrEmpty(dataArea["draw_menu"].Value))
                {
                    isDrawMenu = dataArea["draw_menu"].AsBool;
                }

                AnswerStarsCount = segmentList.Count;
            }
        }

        /// <summary>
        /// Scans verseStr once. A word starts at '[' or '{' and ends at the next ']' or '}',
        /// whichever pair opened it. In segment mode it appends the current segment number per
        /// word. Otherwise it calls callback with the word, its start index, the segment recorded
        /// for the same word position, and maxLength.
        /// </summary>
        public void CreateMarkWordsObj(string verseStr, bool isSigmentMode, int maxLength, Action<string, int, int, int> callback = null)
        {         
            bool isWordSection = false;
            bool readyToPush = false;
            int wordStartPos = 0;
            string wordStr = "";
            int seqNum = 0;
            bool insideBrackets = false;
            int wordIndex = 0;

            for (int i = 0; i < verseStr.Length; ++i)
            {
                char currChar = (verseStr[i]);

                // The bracket flags change before the character is handled, so the opening bracket
                // becomes part of the word and the closing bracket does not.
                if (currChar == '[' || currChar == '{')
                {
                    insideBrackets = true;
                }
                if (currChar == ']' || currChar == '}')
                {
                    insideBrackets = false;
                }

                // Example: in "[cat] ran." indexes 0 to 3 build "[cat" starting at 0, and the ']'
                // at index 4 pushes it with segment 0.
                if (insideBrackets == false)
                {
                    if (isWordSection == true && wordStr.Length > 0)
                    {
                        //reach the word and push to collection
                        readyToPush = true;
                        isWordSection = false;
                    }
                }
                else
                {
                    if (isWordSection == false)
                    {
                        wordStartPos = i;
                    }

                    isWordSection = true;
                    wordStr += verseStr[i].ToString();

                    if (i == verseStr.Length - 1)
                    {
                        // the most last word case, we should reach and push because cycle ends
                        readyToPush = true;
                        isWordSection = false; //after this we do not need it.
                    }
                }

                if (readyToPush == true && wordStr.Length > 0)
                {
                    if (isSigmentMode)
                    {
                        segmentList.Add(seqNum);
                    }
                    else
                    {
                        if (callback != null)
                        {
                            // segmentList[wordIndex] needs a previous segment-mode scan that found
                            // at least as many words, or the index is out of range.
                            callback(wordStr, wordStartPos, segmentList[wordIndex], maxLength);
                        }
                        wordIndex++;
                    }

                    wordStr = "";
                    readyToPush = false;
                }

                // counting sequences
                if (isSigmentMode)
                {
                    // A newline always starts a new segment, but a period does so only outside
                    // brackets, so periods inside a word do not split segments.
                    if (currChar == '\n' || (!insideBrackets && currChar =='.'))
                    {
                        seqNum++;
                    }
                }
            } //end of cycle           
        }

       
        /// <summary>
        /// Removes spaces just inside brackets and turns the first '&lt;' and the first '&gt;' into
        /// &lt;i&gt; and &lt;/i&gt;. It then splits everything from the last &lt;i&gt; onward into
        /// verseNum and returns the rest.
        /// </summary>
        private string VerseNumPreProcessing(string sVerseIn)
        {
            string outStr = sVerseIn;

            bool hasBrackets = false;
            int correctionAttempt = 0; //there may be more than one bracket in incorrect positions, we try 5 times.
            // Each Replace removes all current occurrences. A first pass with no change ends the
            // loop; once any replacement happens, hasBrackets stays true and the body runs six
            // times in all.
            do
            {
                if (sVerseIn.IndexOf("[ ") > -1) //if there is a space after bracket
                {
                    sVerseIn = sVerseIn.Replace("[ ", "[");
                    Dbg.LogDevWarning("taskId=" + taskId + " found unnecessary space after the bracket ''['' ", "unnecessary space", "MarkWords verse");
                    hasBrackets = true;
                }
                if (sVerseIn.IndexOf(" ]") > -1)
                {
                    sVerseIn = sVerseIn.Replace(" ]", "]");
                    Dbg.LogDevWarning("taskId=" + taskId + " found unnecessary space before the bracket '']'' ", "unnecessary space", "MarkWords verse");
                    hasBrackets = true;
                }
                if (sVerseIn.IndexOf("{ ") > -1)
                {
                    sVerseIn = sVerseIn.Replace("{ ", "{");
                    Dbg.LogDevWarning("taskId=" + taskId + " found unnecessary space after the bracket ''{'' ", "unnecessary space", "MarkWords verse");
                    hasBrackets = true;
                }
                if (sVerseIn.IndexOf(" }") > -1)
                {
                    sVerseIn = sVerseIn.Replace(" }", "}");
                    Dbg.LogDevWarning("taskId=" + taskId + " found unnecessary space before the bracket ''}'' ", "unnecessary space", "MarkWords verse");
                    hasBrackets = true;
                }

                if (!hasBrackets)
                {
                    break;
                }

            } while (correctionAttempt++ < 5);

            outStr = sVerseIn;

            // i tag replacer
            int indexItager1 = outStr.IndexOf("<");

            // '>' is handled before '<' so that, when '<' comes first, its saved index is not
            // shifted by the longer closing tag. An index of 0 is treated as not found, so a
            // marker at the very start is left as it is.
            int indexItager2 = outStr.IndexOf(">");
            if (indexItager2 > 0)
            {
                outStr = outStr.Remove(indexItager2, 1);
                outStr = outStr.Insert(indexItager2, "</i>");
            }
            if (indexItager1 > 0)
            {
                outStr = outStr.Remove(indexItager1, 1);
                outStr = outStr.Insert(indexItager1, "<i>");
            }
            
            // Example: "Text <12>" becomes "Text <i>12</i>", verseNum gets "<i>12</i>", and the
            // returned verse is "Text ".
            int indexVerse = outStr.LastIndexOf("<i>");

            if (indexVerse > -1)
            {
                verseNum = outStr.Substring(indexVerse);
                outStr = outStr.Substring(0, indexVerse);
            }

            return outStr;
        }
    }
}
