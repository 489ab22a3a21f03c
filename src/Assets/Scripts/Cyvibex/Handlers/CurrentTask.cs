/*
 * A component that attaches a Task reference to a GameObject.
 */
using UnityEngine;
using Cyvibex.Models.Tasks;

namespace Cyvibex.Handlers
{
    public class CurrentTask : MonoBehaviour
    {
        public Task task;
    }
}
