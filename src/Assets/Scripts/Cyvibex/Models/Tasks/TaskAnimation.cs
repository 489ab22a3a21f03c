/*
 * A Task subclass that adds nothing beyond an empty parameterless constructor.
 */
using UnityEngine;
using SimpleJSON;

namespace Cyvibex.Models.Tasks
{
public class TaskAnimation : Task {


    public TaskAnimation()
    {
    }

}
}
