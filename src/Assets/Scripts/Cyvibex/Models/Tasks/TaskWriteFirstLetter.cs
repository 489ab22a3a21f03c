/*
 * Declares a write-first-letter task inheriting only TaskWithResult's behavior.
 */
using SimpleJSON;
using UnityEngine;

namespace Cyvibex.Models.Tasks
{
    public class TaskWriteFirstLetter : TaskWithResult
    {
    }
}
