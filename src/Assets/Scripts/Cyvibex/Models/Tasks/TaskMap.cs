using System;

namespace Cyvibex.Models.Tasks
{
    using JSONClass = SimpleJSON.JSONNode;

    /// <summary>
    /// Type: 0006, View: map
    /// </summary>
    [Serializable]
    public class TaskMap : TaskAnimatedStory
    {
    
    }
}
