using UnityEngine;

namespace Cyvibex.TaskScripts.Common
{
	/// <summary>
	/// Produces predefined textures on its quad mesh
	/// </summary>
	public class CircleSprite : MonoBehaviour
	{
		public GameObject conturSel;					// game object thats represents circle sprite inner contur
		public GameObject conturObj;
		private Material cusMaterial;                   // custom material
		public bool isSelect;

		/// <summary>
		/// creates a new texture from texture2d base on radius and loads it on a sphereObj
		/// </summary>
		/// <param name="radius">radius of a circle texture</param>
		/// <param name="texIn">texture that loads in a new circle Quad obj in y=180 or other rot.angle</param>
		/// <param name="pos">позиция текстуры, zero - позиция контура</param>
		/// <param name="rotAngle">the angle of texture quad rotation</param>
		public void CreateTexture(float radius, Texture2D texIn, Vector2 pos, Vector3 rotAngle)
		{
			// Each call adds another "circleTex" child under this object; children from earlier
			// calls stay in place.
			GameObject circleTex = new GameObject { name = "circleTex" };
			circleTex.transform.parent = gameObject.transform;
			circleTex.AddComponent<MeshFilter>();
			circleTex.AddComponent<MeshRenderer>();
			circleTex.transform.eulerAngles = rotAngle;

			// A zero pos means "place on the selection contour": the quad sits 10 units in front
			// of or behind conturSel, so conturSel must be assigned before this call.
			if (pos == Vector2.zero)
			{                                //GAMEOBJ.transform.position not working - zero in real time
				// Exact float comparison: only a y rotation of exactly 180 counts as turned over,
				// and 179.9 takes the other branch.
				if (rotAngle.y == 180)		// повернут на спину
				{
					circleTex.transform.position = new Vector3(conturSel.transform.position.x, conturSel.transform.position.y, conturSel.transform.position.z + 10f);
				}
				else
				{
					circleTex.transform.position = new Vector3(conturSel.transform.position.x, conturSel.transform.position.y, conturSel.transform.position.z - 10f);
				}
			}
			else
			{
				// pos is used as a world position, with z 4 units nearer than conturSel.
				circleTex.transform.position = new Vector3(pos.x, pos.y, conturSel.transform.position.z - 4);
			}

			// Only textures more than 2 pixels taller than wide are cropped. E.g. 100x102 is kept,
			// and 100x103 becomes 100x100.
			if (texIn.height > texIn.width + 2)             //cut incorrect texture
			{
				texIn = cutTexture(texIn);
			}

			// Each call makes a new material, and cusMaterial holds only the last one.
			cusMaterial = new Material(Shader.Find("Unlit/Transparent"));
			circleTex.GetComponent<MeshRenderer>().material = cusMaterial;
			circleTex.GetComponent<MeshFilter>().mesh = TaskUtils.BuildCircle(60, 0, radius);
			circleTex.GetComponent<MeshRenderer>().material.mainTextureOffset = new Vector2(0.5f, 0.5f);
			circleTex.GetComponent<MeshRenderer>().material.mainTexture = texIn;
		}

		/// <summary>
		/// Creates texture quad
		/// </summary>
		/// <param name="Size"></param>
		/// <param name="texIn"></param>
		/// <param name="pos">позиция задается относидьно ParentGO</param>
		/// <param name="scale">scale for texture Quad</param>
		public void CreateTextureQuad(Vector2 Size, Texture2D texIn, Vector2 pos, float scale = 1f)
		{
			GameObject quadTex = new GameObject
			{
				name = "quadTex",
				transform =
				{
					parent = gameObject.transform
				}
			};
			quadTex.AddComponent<MeshFilter>();
			quadTex.AddComponent<MeshRenderer>();
			// pos is used as a world position here too, with z 4 units nearer than conturSel.
			quadTex.transform.position = new Vector3(pos.x, pos.y, conturSel.transform.position.z - 4);

			cusMaterial = new Material(Shader.Find("Unlit/Transparent"));
			quadTex.GetComponent<MeshRenderer>().material = cusMaterial;
			quadTex.GetComponent<MeshFilter>().mesh = TaskUtils.BuildQuad(Size.x * scale, Size.y * scale);
			quadTex.GetComponent<MeshRenderer>().material.mainTextureOffset = new Vector2(0, 0);
			quadTex.GetComponent<MeshRenderer>().material.mainTexture = texIn;
		}

		public void SetCounturPos(bool isOpposit)
		{
			Vector3 counturPos = conturObj.transform.localPosition;
			// Sets the outer contour's local z to +15 for the opposite side and -15 otherwise; x
			// and y are kept.
			counturPos.z = (isOpposit == true) ? 15 : -15;
			conturObj.transform.localPosition = counturPos;
		}

		/// <summary>
		/// Turn on renderer inner contur and set isSelect == true
		/// </summary>
		/// <param name="enabled">render troo and inner contur appears</param>
		public void SelectEffect(bool enabled)
		{
			// conturSel may be null here, but isSelect still follows the argument.
			if (conturSel != null)
			{
				conturSel.GetComponent<MeshRenderer>().enabled = enabled;
			}
			isSelect = enabled;
		}

		/// <summary>
		/// Clones a square texture2D object
		/// </summary>
		/// <param name="inTex"></param>
		private Texture2D cutTexture(Texture2D inTex)
		{
			// Keeps rows 0..width-1 of the source, counted from the bottom, so extra rows at the
			// top are dropped. GetPixel needs a readable source texture.
			Texture2D out_tex;
			out_tex = new Texture2D(inTex.width, inTex.width);
			for (int h = 0; h < out_tex.height; h++)
			{
				for (int w = 0; w < out_tex.width; w++)
				{
					out_tex.SetPixel(w, h, inTex.GetPixel(w, h));
				}
			}
			// Without Apply the SetPixel changes never reach the GPU.
			out_tex.Apply();
			return out_tex;
		}


	}
}
