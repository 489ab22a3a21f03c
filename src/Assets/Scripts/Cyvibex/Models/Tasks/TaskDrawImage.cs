/*
 * Serializable task type that adds nothing to the base Task.
 */
using System;

namespace Cyvibex.Models.Tasks
{
    [Serializable]
    public class TaskDrawImage : Task
    {
    }
}
