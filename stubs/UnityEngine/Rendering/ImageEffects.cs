// Stands in for Unity Standard Assets (UnityStandardAssets.ImageEffects): the Blur camera effect, keeping its settings (nothing is drawn).
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public partial class Blur : MonoBehaviour
	{
		public int iterations = 3;
		public float blurSpread = 0.6f;
	}
}
