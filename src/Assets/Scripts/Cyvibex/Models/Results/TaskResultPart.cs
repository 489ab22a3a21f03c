/*
 * Base for task result pieces, linking each piece back to its TaskResult.
 */
namespace Cyvibex.Models.Results {
    public class TaskResultPart {
        public TaskResult result;
        
        public TaskResultPart() {}
    }
}
