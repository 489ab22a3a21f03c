/*
 * Adds no fields of its own, so only the base task fields are saved and loaded.
 */
namespace Cyvibex.Models.Results
{
    public class TaskChatResult : TaskResult
    {
        public TaskChatResult()
        {
        }

        public TaskChatResult(int taskId_)
        {
            taskId = taskId_;
        }
    }
}
