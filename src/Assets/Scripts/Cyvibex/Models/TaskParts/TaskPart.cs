/*
 * Base for parsed lesson parts, holding the task each part belongs to.
 */
using Cyvibex.Models.Tasks;

namespace Cyvibex.Models.TaskParts
{
    public class TaskPart
    {
        public Task task;

        public TaskPart()
        {
        }
    }
}
