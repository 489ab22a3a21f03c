/*
 * A MonoBehaviour that holds one public chosen flag, false by default.
 */
using UnityEngine;

namespace Cyvibex.TaskScripts
{
    public class MKVLetterScript : MonoBehaviour
    {
        public bool chosen = false;
    }
}
