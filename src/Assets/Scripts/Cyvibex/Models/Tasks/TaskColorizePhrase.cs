/*
 * Declares a colorize-phrase task with no members beyond its Task base.
 */
namespace Cyvibex.Models.Tasks
{
    public class TaskColorizePhrase : Task
    {
    }
}
