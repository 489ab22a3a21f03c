/*
 * Saves a snapshot of a game state: health, score, a player x/y position and four free-form
 * strings. Each is stored under its own key in "result", after the base task fields.
 */
using Cyvibex.Utils;
using SimpleJSON;

namespace Cyvibex.Models.Results
{
    public class TaskMiniGameResult : TaskResult
    {
        public int resultHealthPoints;
		public int resultScores;
		public float resultPlayerXpos;
		public float resultPlayerYpos;
		public string resultFriendsStr = string.Empty;
		public string resultPlayerKeyStr = string.Empty;
		public string resultAngelStr = string.Empty;
        public string resultMusicStr = string.Empty;

        public TaskMiniGameResult()
        {
        }

        public TaskMiniGameResult(int taskId_)
        {
            taskId = taskId_;
        }

        public override void UpdateFromJson(string json)
        {
            base.UpdateFromJson(json);
            JSONNode dataJSON = JSONNode.Parse(json);
            var resultJson = dataJSON["result"];
            // Whenever "result" exists every field is reassigned, so values from an earlier load
            // are never merged in.
            if (resultJson != null)
            {
                resultFriendsStr = resultJson["res_friends"].Value;
                resultPlayerKeyStr = resultJson["res_player"].Value;
				resultAngelStr = resultJson["res_angel"].Value;
                resultHealthPoints = resultJson["res_health"].AsInt;
                resultScores = resultJson["res_scores"].AsInt;
                resultPlayerXpos = resultJson["res_player_xpos"].AsFloat;
				resultPlayerYpos = resultJson["res_player_ypos"].AsFloat;
                resultMusicStr = resultJson["res_music"].Value;
            }
        }

        public override string ToJson()
        {
            JSONNode dataJSON = JSONNode.Parse(base.ToJson());
            var resultJSONNode = dataJSON["result"];
            // The three strings start empty and are skipped only when set to null; res_music and
            // the numeric fields are always written.
            if (resultFriendsStr != null)
            {
                resultJSONNode["res_friends"] = resultFriendsStr;
            }
            if (resultPlayerKeyStr != null)
            {
                resultJSONNode["res_player"] = resultPlayerKeyStr;
            }
            if (resultAngelStr != null)
            {
                resultJSONNode["res_angel"] = resultAngelStr;
            }
            resultJSONNode["res_health"] = resultHealthPoints;
            resultJSONNode["res_scores"] = resultScores;
            resultJSONNode["res_player_xpos"] = resultPlayerXpos;
            resultJSONNode["res_player_ypos"] = resultPlayerYpos;
            resultJSONNode["res_music"] = resultMusicStr;
            return dataJSON.ToString();
        }
    }
}
