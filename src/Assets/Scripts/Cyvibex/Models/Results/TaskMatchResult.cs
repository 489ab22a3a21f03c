/*
 * Keeps the pairs a user has matched, each linking a part1 id and name to a part2 id and name, and
 * saves them as a "matches" array inside "result". AddMatch lets each part1 id and each part2 id
 * appear in at most one pair, as long as pairs come through it. The two Check methods look up the
 * partner of a given side. The JSON constructor runs the full UpdateFromJson, including the base
 * fields.
 */
using Cyvibex.Utils.Configs;
using Cyvibex.Utils;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

namespace Cyvibex.Models.Results
{
    public class TaskMatchResult : TaskResult
    {
        public List<MatchResultPart> matches = new List<MatchResultPart>();

        public TaskMatchResult()
        {
        }

        public TaskMatchResult(int taskId_)
        {
            taskId = taskId_;
        }

        public TaskMatchResult(string json)
        {
            // Field initializers have already run, so matches exists when the virtual
            // UpdateFromJson is called here.
            UpdateFromJson(json);
        }

        public void AddMatch(int part1Id, string part1Name, int part2Id, string part2Name)
        {
            // Iterating backward lets items be removed without shifting the ones still to be
            // checked. For example, with pairs (1→5) and (2→6), AddMatch(1, …, 6, …) drops both
            // and leaves only (1→6).
            for (int i = matches.Count - 1; i >= 0; i--)
            {
                MatchResultPart pair = matches[i];
                if (part1Id == pair.part1Id || part2Id == pair.part2Id)
                {
                    matches.Remove(pair);
                }
            }
            MatchResultPart newPair = new MatchResultPart(part1Id, part1Name, part2Id, part2Name);
            matches.Add(newPair);
        }

        public void Clear()
        {
            // Empties only the pairs; base fields such as status stay as they are.
            matches.Clear();
        }

        /// <summary>
        /// If part1 was set, return id of selected part2. If not set, return -1.
        /// </summary>
        /// <param name="part1Id_"></param>
        /// <returns></returns>
        public int CheckForPart1(int part1Id_)
        {
            for (int i = 0; i < matches.Count; i++)
            {
                if (matches[i].part1Id == part1Id_)
                {
                    return matches[i].part2Id;
                }
            }
            return -1;
        }

        /// <summary>
        /// If part2 was set, return id of selected part1. If not set, return -1.
        /// </summary>
        /// <param name="part2Id_"></param>
        /// <returns></returns>
        public int CheckForPart2(int part2Id_)
        {
            for (int i = 0; i < matches.Count; i++)
            {
                if (matches[i].part2Id == part2Id_)
                {
                    return matches[i].part1Id;
                }
            }
            return -1;
        }

        public override void UpdateFromJson(string json)
        {
            base.UpdateFromJson(json);

            JSONNode dataJSON = JSONNode.Parse(json);

            var resultJsonNode = dataJSON["result"];
            if (resultJsonNode != null)
            {
                var matchesJson = resultJsonNode["matches"];
                // Cleared only inside the result check, so JSON without "result" keeps the current
                // pairs.
                matches.Clear();
                if (matchesJson != null && matchesJson.IsArray)
                {
                    for (var i = 0; i < matchesJson.AsArray.Count; i++)
                    {
                        // Ids are read as floats and truncated, and pairs from JSON are added
                        // without the removal AddMatch performs.
                        int part1Id = (int)matchesJson.AsArray[i]["part1_id"].AsFloat;
                        string part1Name = matchesJson.AsArray[i]["part1_name"].Value;
                        int part2Id = (int)matchesJson.AsArray[i]["part2_id"].AsFloat;
                        string part2Name = matchesJson.AsArray[i]["part2_name"].Value;
                        MatchResultPart newPair = new MatchResultPart(part1Id, part1Name, part2Id, part2Name);
                        matches.Add(newPair);
                    }
                }
            }

        }

        public override string ToJson()
        {
            JSONNode dataJSON = JSONNode.Parse(base.ToJson());
            var resultJSONNode = dataJSON["result"];

            var matchesJSON = new JSONArray();
            // Always written, and empty when there are no pairs.
            resultJSONNode["matches"] = matchesJSON;
            if (matches != null)
            {
                for (int i = 0; i < matches.Count; i++)
                {
                    JSONNode item = new JSONObject();
                    item["part1_id"] = matches[i].part1Id;
                    item["part1_name"] = matches[i].part1Name;
                    item["part2_id"] = matches[i].part2Id;
                    item["part2_name"] = matches[i].part2Name;
                    matchesJSON.Add(item);
                }
            }

            return dataJSON.ToString();

        }

    }
}
