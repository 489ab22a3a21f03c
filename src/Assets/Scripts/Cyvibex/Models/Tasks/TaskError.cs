using UnityEngine;
using System;

namespace Cyvibex.Models.Tasks
{

    using JSONClass = SimpleJSON.JSONNode;

    /// <summary>
    /// Special task object for showing an error screen.
    /// </summary>
    [Serializable]
    public class TaskError : Task
    {
        /// <summary>
        /// This class overrides no parsing, so these fields are filled by the base class or by
        /// other code.
        /// </summary>
        public string title;
        public string description;
    }
}
