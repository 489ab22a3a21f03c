/*
 * Parses a mini-game task: after the base parse it reads the game name from additional_data, logs
 * it and disables the Bible panel, then fixes the answer stars at 1 whether or not that section
 * exists.
 */
using SimpleJSON;
using Cyvibex.Utils;
using UnityEngine;
using Dbg = Cyvibex.Utils.Dbg;

namespace Cyvibex.Models.Tasks
{
    public class TaskMiniGame : TaskDummy
    {
        public string miniGameNameStr = string.Empty;

        public override string ThumbnailAlias
        {
            get { return "tn_minigame"; }
        }

        public override void UpdateFromJson(JSONNode obj)
        {
			base.UpdateFromJson(obj);

            var data = obj["additional_data"];
            if (data != null)
            {
                miniGameNameStr = data["game_name"].Value;
                Dbg.Log("TaskMiniGame game name: " + miniGameNameStr, Color.magenta);
                forceDisableBiblePanel = true;
            }
            AnswerStarsCount = 1;
        }
    }
}
