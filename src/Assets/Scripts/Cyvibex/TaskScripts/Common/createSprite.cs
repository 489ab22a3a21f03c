/*
 * Turns this game object into a textured quad of the given size by adding a mesh filter and a
 * renderer that uses a per-object copy of cusMat.
 */
using Cyvibex.Utils;
using UnityEngine;

namespace Cyvibex.TaskScripts.Common
{
    public class createSprite : MonoBehaviour
    {
        public void setCircSprite(Vector2 Size, Texture2D texIn, Material cusMat)
        {
            Mesh meshIn = TaskUtils.BuildQuad(Size.x, Size.y);
            gameObject.AddComponent<MeshFilter>().mesh = meshIn;

            Material cusMatt = Instantiate(cusMat);

            cusMatt.mainTexture = texIn;
            gameObject.AddComponent<MeshRenderer>().material = cusMatt;
        }
    }
}
