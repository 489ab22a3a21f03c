/*
 * Adds no fields of its own, so only the base task fields are saved and loaded.
 */
namespace Cyvibex.Models.Results
{
    public class TaskBubbleResult : TaskResult
    {
        public TaskBubbleResult()
        {
        }

        public TaskBubbleResult(int taskId_)
        {
            taskId = taskId_;
        }
    }
}
