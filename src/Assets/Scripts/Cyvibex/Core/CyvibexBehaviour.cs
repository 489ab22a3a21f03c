using UnityEngine;

namespace Cyvibex.Core {
    /// <summary>
    /// Unity's Start and Update hooks here are empty, so attaching this component adds no per-frame
    /// work.
    /// </summary>
    public class CyvibexBehaviour : MonoBehaviour {
        // Use this for initialization
        void Start() {
        }

        // Update is called once per frame
        void Update() {
        }
    }
}
