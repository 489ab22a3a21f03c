/*
 * Declares a TaskScript subclass whose only member is an empty constructor, so all its behavior
 * comes from TaskScript.
 */
using DG.Tweening;
using Spine.Unity;
using Cyvibex.Models.Results;
using Cyvibex.Models.TaskParts;
using Cyvibex.Models.Tasks;
using Cyvibex.TaskScripts.Common;
using Cyvibex.TaskScripts.UnjumbleLetters;
using Cyvibex.Utils;
using UnityEngine;

namespace Cyvibex.TaskScripts
{
    public class TaskWriteFirstLetterScript : TaskScript
    {


        public TaskWriteFirstLetterScript()
        {
        }
    }
}
