/*
 * Records entered words keyed by an integer id, one id-and-word pair per entry, and stores them as
 * a "words" array inside "result". AddWord is an upsert built on GetWord's linear search, so
 * adding through it keeps one entry per id. UpdateFromJson takes entries from the JSON as they
 * are, without that check.
 */
using System.Collections.Generic;
using Cyvibex.Utils.Configs;
using Cyvibex.Utils;
using SimpleJSON;

namespace Cyvibex.Models.Results
{

    public class TaskCrosswordResult : TaskResult
    {
        public List<CrosswordWordResultPart> words = new List<CrosswordWordResultPart>();

        public TaskCrosswordResult()
        {
        }

        public TaskCrosswordResult(int taskId_)
        {
            taskId = taskId_;
        }

        public void AddWord(int wordId, string word)
        {
            // For example, AddWord(3, "cat") followed by AddWord(3, "dog") leaves one entry with
            // id 3 and word "dog".
            CrosswordWordResultPart wordResultPart = GetWord(wordId);
            if (wordResultPart == null)
            {
                wordResultPart = new CrosswordWordResultPart();
                wordResultPart.id = wordId;
                wordResultPart.word = word;
                words.Add(wordResultPart);
            }
            else
            {
                wordResultPart.word = word;
            }
        }

        public CrosswordWordResultPart GetWord(int wordId)
        {
            for (int i = 0; i < words.Count; i++)
            {
                if (words[i].id == wordId)
                {
                    return words[i];
                }
            }
            return null;
        }

        public int Count => words.Count;

        public override void UpdateFromJson(string json)
        {
            base.UpdateFromJson(json);

            // A new list instance replaces the old one, so code holding a reference to the
            // previous list keeps seeing the old entries.
            this.words = new List<CrosswordWordResultPart>();
            JSONNode dataJSON = JSONNode.Parse(json);
            var resultJson = dataJSON["result"];
            if (resultJson != null)
            {
                var resultJsonWordsJson = resultJson["words"];
                if (resultJsonWordsJson != null && resultJsonWordsJson.IsArray)
                {
                    for (var i = 0; i < resultJsonWordsJson.AsArray.Count; i++)
                    {
                        CrosswordWordResultPart word = new CrosswordWordResultPart();
                        // The id is read as a float and truncated to int.
                        word.id = (int)resultJsonWordsJson.AsArray[i]["id"].AsFloat;
                        word.word = resultJsonWordsJson.AsArray[i]["word"].Value;
                        this.words.Add(word);
                    }
                }
            }
        }

        public override string ToJson()
        {
            JSONNode dataJSON = JSONNode.Parse(base.ToJson());
            var resultJSONNode = dataJSON["result"];
            var wordsJson = new JSONArray();
            // The array is always written, and it is empty when there are no words.
            resultJSONNode["words"] = wordsJson;
            for (int i = 0; i < words.Count; i++)
            {
                JSONNode item = new JSONObject();
                item["id"] = words[i].id;
                item["word"] = words[i].word;
                wordsJson.Add(item);
            }
            return dataJSON.ToString();
        }

    }
}
