using System;

namespace Cyvibex.Models.Tasks
{
    /// <summary>
    /// Type: 0016
    /// </summary>
    [Serializable]
    public class TaskKeyPhrase : Task
    {
    }
}
