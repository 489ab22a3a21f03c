/*
 * Video task result that adds only a task-id constructor to TaskResult.
 */
namespace Cyvibex.Models.Results {
    public class TaskVideoResult : TaskResult {
        public TaskVideoResult() {}
        public TaskVideoResult(int taskId_) {
            taskId = taskId_;
        }
    }
}
