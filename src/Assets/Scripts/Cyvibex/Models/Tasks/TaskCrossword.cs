/*
 * Parses crossword task data from JSON into grid size, keyboard and zoom options, and two arrays
 * of word entries: one vertical, one horizontal. UpdateFromJson first lets the base task parse the
 * common fields. It then reads the options, builds the CwData entries and records which clue
 * numbers they already carry. Entries still numbered 0 are then given the lowest free number,
 * vertical entries first. The star count equals the total number of words, and every answer item
 * counts as correct.
 */
using System;
using Cyvibex.Common;
using static Cyvibex.Common.CustomKeyboard;
using Cyvibex.Models.TaskParts;
using DG.Tweening;

namespace Cyvibex.Models.Tasks
{
    using JSONClass = SimpleJSON.JSONNode;
    using UnityEngine;

    [Serializable]
    public class TaskCrossword : TaskWithResult
    {
        public string view;
        public float width;
        public float height;
        /// <summary>
        /// Vertical and horizontal word entries; after UpdateFromJson each array is empty, not
        /// null, when its JSON list is absent.
        /// </summary>
        public CwData[] vcwData;
        public CwData[] hcwData;
        public bool followNsequenceNumber;

        /// <summary>
        /// Taken from data.zoom when present, and forced to true by the disableCrosswordQwertyKeyb
        /// feature flag.
        /// </summary>
        public bool isZoomMode;
        public override string ThumbnailAlias
        {
            get
            {
                return "tn_crossword";
            }
        }

        /// <summary>
        /// Default 7, replaced by data.keyb_color_idx when that key exists.
        /// </summary>
        internal int keybTextBgColorIndex = 7;
        public CustomKeyboard.KeybType keyboardType = CustomKeyboard.KeybType.ColoredCircle;

        public override void UpdateFromJson(JSONClass obj)
        {
            base.UpdateFromJson(obj);

            JSONClass dataObj = obj["data"];

            if (dataObj["keyboard"] != null)
            {
                string keyboardTypeStr = dataObj["keyboard"].Value;
                // Only the value "system" turns the custom keyboard off; any other string,
                // including an empty one, selects the colored circle keyboard.
                switch (keyboardTypeStr)
                {
                    case "system":
                        keyboardType = CustomKeyboard.KeybType.None;
                        break;
                    default:
                        keyboardType = CustomKeyboard.KeybType.ColoredCircle;
                        break;
                }
            }

            if (dataObj["zoom"] != null)
            {
                isZoomMode = dataObj["zoom"].AsBool;
            }

            if (dataObj["keyb_color_idx"] != null)
            {
                keybTextBgColorIndex = dataObj["keyb_color_idx"].AsInt;
            }

            // Checked after the JSON options, so the feature flag overrides both the keyboard and
            // the zoom setting read above.
            if (Features.HasFlag("disableCrosswordQwertyKeyb"))
            {
                keyboardType = CustomKeyboard.KeybType.None;
                isZoomMode = true;
            }

            width = dataObj["geometry"]["width"].AsFloat;
            height = dataObj["geometry"]["height"].AsFloat;

            followNsequenceNumber = dataObj["follow_number"].AsBool;

            JSONClass vcw = dataObj["words"]["vertical"];
            JSONClass hcw = dataObj["words"]["horizontal"];

            // Counts fall back to 0 when a word list is missing or is not an array, which keeps
            // the arrays below empty instead of null.
            int vcwCount = (vcw != null && vcw.IsArray) ? vcw.AsArray.Count : 0;
            int hcwCount = (hcw != null && hcw.IsArray) ? hcw.AsArray.Count : 0;
            vcwData = new CwData[vcwCount];
            hcwData = new CwData[hcwCount];

            // One slot per word plus an unused index 0, so slots 1 to the word count hold the
            // numbers that can be handed out. For example, 3 words give length 4.
            bool[] usedNumbers = new bool[vcwCount + hcwCount + 1];

            if (vcw != null && vcw.IsArray)
            {
                vcwData = new CwData[vcw.AsArray.Count];
                for (int i = 0; i < vcw.AsArray.Count; i++)
                {
                    var cwData = new CwData(this, vcw.AsArray[i]);
                    vcwData[i] = cwData;
                    // Only numbers from 1 to the word count are marked. 0 means unnumbered, and
                    // negative or larger values are kept but not recorded.
                    if (cwData.number > 0 && cwData.number < usedNumbers.Length)
                    {
                        usedNumbers[cwData.number] = true;
                    }
                }
            }
            if (hcw != null && hcw.IsArray)
            {
                hcwData = new CwData[hcw.AsArray.Count];
                for (int i = 0; i < hcw.AsArray.Count; i++)
                {
                    var cwData = new CwData(this, hcw.AsArray[i]);
                    hcwData[i] = cwData;
                    if (cwData.number > 0 && cwData.number < usedNumbers.Length)
                    {
                        usedNumbers[cwData.number] = true;
                    }
                }
            }

            AnswerStarsCount = vcwCount + hcwCount;
            isAnswersItemAlwaysCorrect = true;

            //try to fix broken number funcionality for crossword puzzles with already used numbers - first try, do not judge too strict
            FinderDelegate findNextUnusedNumber = new FinderDelegate(delegate ()
            {
                // Returns the smallest free number and marks it taken, so successive calls hand
                // out distinct values. There are always at least as many free slots as entries
                // numbered 0, so every such entry receives a number from 1 upward.
                int res = 0;
                for (int i = 1; i < usedNumbers.Length; i++)
                {
                    if (!usedNumbers[i])
                    {
                        res = i;
                        usedNumbers[i] = true;
                        break;
                    }
                }
                return res;
            });

            // Example: vertical numbers [1, 0] and horizontal [3, 0] mark slots 1 and 3 of a
            // length-5 table; the vertical blank gets 2, then the horizontal blank gets 4.
            for (int i = 0; i < vcwData.Length; i++)
            {
                var cwData = vcwData[i];
                if (cwData.number == 0)
                {
                    cwData.number = findNextUnusedNumber();
                }
            }

            for (int i = 0; i < hcwData.Length; i++)
            {
                var cwData = hcwData[i];
                if (cwData.number == 0)
                {
                    cwData.number = findNextUnusedNumber();
                }
            }
        }

        /// <summary>
        /// Signature of the local number finder: takes no arguments and returns the chosen number.
        /// </summary>
        private delegate int FinderDelegate();
    }
}
