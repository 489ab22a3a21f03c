/*
 * Parses a slideshow task. After the base parse it reads the autoplay flag and builds one Slide
 * per entry of data.slides, passing the task itself and that slide's JSON. It then marks the
 * answer always correct, awards no stars and suppresses the congratulations.
 */
using SimpleJSON;
using Cyvibex.Models.TaskParts;
using Cyvibex.Models.Tasks;
using UnityEngine;

namespace Cyvibex.Models.Tasks
{
    public class TaskSlideshow : TaskWithResult
    {
        public Slide[] slides;
        public bool isAutoPlayEnabled = false;
        public override string ThumbnailAlias
        {
            get
            {
                return "tn_slideshow";
            }
        }

        public override void UpdateFromJson(JSONNode obj)
        {
            base.UpdateFromJson(obj);

            var data = obj["data"];
            if (data == null || data.IsNull)
            {
                // Returning early here also leaves the correctness, star and congratulation
                // settings below unset.
                Debug.LogWarning("Slideshow data is NULL, returning.");
                return;
            }

            if (data["autoplay"] != null)
            {
                isAutoPlayEnabled = data["autoplay"].AsBool;
            }

            if (data["slides"] != null && data["slides"].IsArray)
            {
                slides = new Slide[data["slides"].AsArray.Count];
                for (int i = 0; i < data["slides"].AsArray.Count; i++)
                {
                    slides[i] = new Slide(this, data["slides"].AsArray[i]);
                }
            }
            isAnswersItemAlwaysCorrect = true;
            AnswerStarsCount = 0;
            noCongrats = true;
        }
    }
}
