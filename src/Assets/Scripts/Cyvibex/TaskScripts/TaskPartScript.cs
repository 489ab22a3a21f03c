/*
 * TaskPartScript adds no members of its own; all of its behaviour comes from TaskScript.
 */
using UnityEngine;
using Cyvibex.Utils;
using Cyvibex.Controllers;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Models.Tasks;
using Cyvibex.Models.Results;
using Cyvibex.L10n;
using Cyvibex.IO;
using DG.Tweening;
using UnityEngine.UI;

namespace Cyvibex.TaskScripts
{
    public class TaskPartScript : TaskScript
    {
    }
}
