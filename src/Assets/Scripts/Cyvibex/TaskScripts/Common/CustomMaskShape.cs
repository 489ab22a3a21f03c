using UnityEngine;

namespace Cyvibex.TaskScripts.Common
{
    /// <summary>
    /// A rounded quad drawn into the depth buffer only: it hides what lies behind it (the lips of a puzzle piece).
    /// </summary>
    public class CustomMaskShape : MonoBehaviour
    {
        public bool isVertical;
        public Vector2 size;
        public float roundness;

        public void Build(Vector2 size, float roundness)
        {
            this.size = size;
            this.roundness = roundness;
            var mf = GetComponent<MeshFilter>();
            if (mf == null) mf = gameObject.AddComponent<MeshFilter>();
            mf.mesh = TaskUtils.BuildRoundedQuad(size.x, size.y, roundness);
            var mr = GetComponent<MeshRenderer>();
            if (mr == null) mr = gameObject.AddComponent<MeshRenderer>();
            // A new Material is created on every call; when the Masked/Mask shader is absent from
            // the build, Unlit/Transparent is used so the renderer still gets a material.
            Shader shader = Shader.Find("Masked/Mask");
            mr.material = new Material(shader != null ? shader : Shader.Find("Unlit/Transparent"));
        }
    }
}
