/*
 * Adds an isLastSlide flag to the base result but overrides no serialization, so the flag is not
 * saved and only the base fields are saved and loaded.
 */
using SimpleJSON;

namespace Cyvibex.Models.Results
{

    public class TaskSlideshowResult : TaskResult
    {
		public bool isLastSlide;

        public TaskSlideshowResult()
        {
        }

        public TaskSlideshowResult(int taskId_)
        {
            taskId = taskId_;
        }
    }
}
