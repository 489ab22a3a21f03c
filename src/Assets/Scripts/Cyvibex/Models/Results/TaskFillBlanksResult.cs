/*
 * Saves a list of fill-in strings, a list of integer rewards and a scroll position under the
 * "result" object of the task JSON. In each direction the base class handles the shared fields
 * first.
 */
using System.Collections.Generic;
using SimpleJSON;

// result example: {'fills': ['слова', '...']}

namespace Cyvibex.Models.Results
{

    public class TaskFillBlanksResult : TaskResult
    {
        public List<string> fills = new List<string>();
		public List<int> rewards = new List<int>();
		public float scrollPos = 0.0f; //scroll position of recognizing text, range is 0..1

        public TaskFillBlanksResult()
        {
        }

        public TaskFillBlanksResult(int taskId_)
        {
            taskId = taskId_;
        }

        public override void UpdateFromJson(string json)
        {
            base.UpdateFromJson(json);
	        JSONNode dataJson = JSONNode.Parse(json);
	        // Both lists are emptied before the "result" check, so JSON without a result yields
	        // empty lists while scrollPos keeps its old value.
	        fills.Clear();
	        rewards.Clear();
	        var resultJson = dataJson["result"];
	        if (resultJson != null)
	        {
	            var resultFillsJson = resultJson["fills"];
	            if (resultFillsJson != null && resultFillsJson.IsArray)
	            {
	                for (var i = 0; i < resultFillsJson.AsArray.Count; i++)
	                {
	                    fills.Add(resultFillsJson.AsArray[i].Value);
	                }
	            }
			
				var resultRewardsJson = resultJson["rewards"];
	            if (resultRewardsJson != null && resultRewardsJson.IsArray)
	            {
	                for (var i = 0; i < resultRewardsJson.AsArray.Count; i++)
	                {
	                    // The array node is indexed directly, and AsInt converts each element.
	                    rewards.Add(resultRewardsJson[i].AsInt);
	                }
	            }
				
				var resultScrollPosJson = resultJson["scroll_pos"];			
				// An absent or non-numeric scroll_pos keeps the current scrollPos.
				if (!resultScrollPosJson.IsNull && resultScrollPosJson.IsNumber)
				{
					scrollPos = resultScrollPosJson.AsFloat;
				}				
			}
        }

        public override string ToJson()
        {
            JSONNode dataJSON = JSONNode.Parse(base.ToJson());
            var resultJSONNode = dataJSON["result"];
            JSONNode fillsJson = new JSONArray();
            JSONNode rewardsJson = new JSONArray();			
            resultJSONNode["fills"] = fillsJson;
            resultJSONNode["rewards"] = rewardsJson;
            for (int i = 0; i < fills.Count; i++)
            {
                // An index of -1 makes SimpleJSON append. A null entry is written as "", so the
                // array keeps one item per list entry.
                fillsJson[-1] = fills[i] == null ? "" : fills[i];
            }
            if (rewards.Count > 0)
            {
                for (int i = 0; i < rewards.Count; i++)
                {
                    rewardsJson[-1] = rewards[i];
                }
            }
            // scroll_pos is always written, and it is 0 if never set.
            resultJSONNode["scroll_pos"] = scrollPos;
            return dataJSON.ToString();
        }
    }
}
