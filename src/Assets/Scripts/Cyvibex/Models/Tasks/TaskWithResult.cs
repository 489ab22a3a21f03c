/*
 * Base for tasks that report a result: HasResult always returns true.
 */
using Cyvibex.Models;

namespace Cyvibex.Models.Tasks
{
    public class TaskWithResult : Task
    {
        public override bool HasResult
        {
            get
            {
                return true;
            }
        }
    }
}
