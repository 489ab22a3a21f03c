/*
 * Texts-map task result that adds only a task-id constructor to TaskResult.
 */
namespace Cyvibex.Models.Results {
    public class TaskTextsMapResult : TaskResult {
        public TaskTextsMapResult() {}

        public TaskTextsMapResult(int taskId_) {
            taskId = taskId_;
        }
    }
}
