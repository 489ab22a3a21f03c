/*
 * Animates the renderer's main texture by lowering its horizontal offset by offsetSpeed per
 * second, with the texture tiled eight times across.
 */
using UnityEngine;

namespace Cyvibex.Handlers {
    public class HandleLoadingIndicator : MonoBehaviour {
        private float offset = 0;
        private float offsetSpeed = 1;
        void Update() {
            offset = offset - Time.deltaTime * offsetSpeed;
            GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(offset, 0));
            GetComponent<Renderer>().material.SetTextureScale("_MainTex", new Vector2(8, 1));
        }
    }
}
