/*
 * Extension that destroys every child GameObject of a transform and returns the transform.
 */
using UnityEngine;

namespace Cyvibex.TaskScripts
{
    public static class TransformEx
    {
        public static Transform Clear(this Transform transform)
        {
            foreach (Transform child in transform)
                Object.Destroy(child.gameObject);
            return transform;
        }
    }
}
