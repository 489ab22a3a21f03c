/*
 * Task behaviour that overrides Init with an empty body, so this type adds no initialization of
 * its own.
 */
using UnityEngine;

using DG.Tweening;
using SimpleJSON;
using Cyvibex.Utils;

using Cyvibex.Events;
using Cyvibex.Handlers;
using Cyvibex.L10n;
using Task = Cyvibex.Models.Tasks.Task;

namespace Cyvibex.TaskBehaviours
{
    public class TaskWriteFirstLetterBehaviour : TaskBehaviour
    {
        protected override void Init()
        {

        }
    }
}
