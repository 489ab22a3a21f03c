/*
 * Gives each object its own copy of a shared material, swaps textures on that copy, and toggles a
 * selection outline.
 */
using UnityEngine;
namespace Cyvibex.TaskScripts.Common
{
    public class roundedSprite : MonoBehaviour
    {
        public Material customMaterial;
        public GameObject contur;
        public GameObject conturSel;
        public string short_text;
        public string answer_text;
        Material cusMaterial;
        public bool isSelect = false;

        void Awake()
        {
            // Cloning keeps texture changes on this object from reaching other users of
            // customMaterial.
            cusMaterial = Object.Instantiate(customMaterial);
            gameObject.GetComponent<MeshRenderer>().material = cusMaterial;
        }
        /// <summary>
        /// Size is not used; only the texture is applied to the copy.
        /// </summary>
        public void setTexture(Vector2 Size, Texture2D texIn)
        {
            cusMaterial.mainTexture = texIn;
            gameObject.GetComponent<MeshRenderer>().material = cusMaterial;
        }
        public void SelectButton(bool enabled)
        {
            conturSel.GetComponent<MeshRenderer>().enabled = enabled;
            isSelect = enabled;
        }

        public Vector2 GetSize()
        {
            return Vector2.zero;
        }
    }
}
