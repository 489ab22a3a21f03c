/*
 * Parses a video task: the URL comes from the top-level video_url, while the fit-width and
 * landscape-on-start flags come from the data section. It then disables background music, marks
 * the answer always correct and awards no stars.
 */
using SimpleJSON;
using UnityEngine;

namespace Cyvibex.Models.Tasks
{
    public class TaskVideo : TaskWithResult
    {
        public string videoPath = string.Empty;
        public bool toFitWidth;
        public bool forceLandscapeOnStart;
        public override string ThumbnailAlias
        {
            get { return "tn_video"; }
        }

        public override void UpdateFromJson(JSONNode obj)
        {
            base.UpdateFromJson(obj);

            var video = obj["video_url"];
            if (!video.IsNull && video.IsString)
            {
                videoPath = video.Value;
            }
            toFitWidth = obj["data"]["fit_width"].AsBool;
            forceLandscapeOnStart = obj["data"]["landscape_on_start"].AsBool;
            isAllowBgMusic = false;
			isAnswersItemAlwaysCorrect = true;
			AnswerStarsCount = 0;
		}
    }
}
