/*
 * A Task subclass that adds nothing beyond an empty parameterless constructor.
 */
using SimpleJSON;
using UnityEngine;

namespace Cyvibex.Models.Tasks
{
public class TaskAudio : Task {
    
    public TaskAudio() 
    {
    }


}
}
