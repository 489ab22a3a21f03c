/*
 * Parses a matching task into items kept both in JSON order and sorted by each item's part2
 * position. The view comes from data.view unless additional_data.view names puzzle or images, and
 * it is copied to viewStr. Stars count the items with a non-empty part1 text, or every item for
 * the puzzle and images views. Only the puzzle view counts every answer item as correct.
 */
using System;
using Cyvibex.Models.TaskParts;
using Cyvibex.Utils;

namespace Cyvibex.Models.Tasks
{
    using JSONClass = SimpleJSON.JSONNode;

    /// <summary>
    /// Type: 0007
    /// </summary>
    [Serializable]
    public class TaskMatch : TaskWithResult
    {
        public string view;
        public MatchItem[] matchItems;
        /// <summary>
        /// Separate MatchItem objects built from the same JSON as matchItems, ordered by
        /// part2Position.
        /// </summary>
        public MatchItem[] matchItemsOrderedByPart2;

        public override string ThumbnailAlias
        {
            get
            {
                return "tn_match";
            }
        }

        public override void UpdateFromJson(JSONClass obj)
        {
            base.UpdateFromJson(obj);

            JSONClass dataArea = obj["data"];
            if (dataArea != null)
            {
                view = dataArea["view"].Value;

                JSONClass additionalView = obj["additional_data"];
                if (additionalView != null)
                {
                    if (additionalView["view"].Value == "puzzle")
                    {
                        view = "puzzle";
                    }
                    if (additionalView["view"].Value == "images")
                    {
                        view = "images";
                    }
                }

                matchItems = new MatchItem[dataArea["items"].AsArray.Count];
                matchItemsOrderedByPart2 = new MatchItem[dataArea["items"].AsArray.Count];

                int[] ikeys = new int[dataArea["items"].AsArray.Count];

                for (int i = 0; i < matchItems.Length; i++)
                {
                    matchItems[i] = new MatchItem(this, dataArea["items"].AsArray[i]);
                    // A second constructor call gives the sorted array its own objects, so
                    // reordering it leaves matchItems untouched.
                    matchItemsOrderedByPart2[i] = new MatchItem(this, dataArea["items"].AsArray[i]);
                    ikeys[i] = matchItems[i].part2Position;
                }

                // Sorts the items by their keys in ascending order; for example, positions 2, 0, 1
                // order them as the second, third, then first entry. Array.Sort is not stable, so
                // items with equal positions may end in any order.
                Array.Sort(ikeys, matchItemsOrderedByPart2);

                viewStr = view;

                int subtaskNum = 0;
                for (int i = 0; i < matchItems.Length; i++)
                {
                    // Example: three items where one has an empty part1 text give 2 stars in the
                    // default view but 3 in the puzzle or images view.
                    if (!string.IsNullOrEmpty(matchItems[i].part1Text) || view == "puzzle" || view == "images")
                    {
                        subtaskNum++;
                    }
                }

                AnswerStarsCount = subtaskNum;
                isAnswersItemAlwaysCorrect = view == "puzzle";
            }
        }
    }
}
