/*
 * On Start, casts the initialised current task to TaskDummy and only logs a warning that
 * 'task_type' is missing from the backend's additional JSON; it sets up nothing else.
 */
using UnityEngine;
using Cyvibex.Models.Tasks;
using Cyvibex.TaskScripts.Common;
using DG.Tweening;
using Cyvibex.Utils;
using Cyvibex.IO;
using Cyvibex.Handlers;
using Cyvibex.Controllers;
using Cyvibex.Models.Results;
using Friends2d;
using Cyvibex.L10n;
using Cyvibex.Common;

namespace Cyvibex.TaskScripts
{
    public class TaskDummyScript : TaskScript
    {
        private void Start()
        {
            TaskDummy task = (TaskDummy)InitCurrentTask();
            Utils.Dbg.LogWarning("TaskDummy: Not set 'task_type' in additional Json on backend!");
        }
    }
}
