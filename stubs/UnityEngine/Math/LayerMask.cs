// Stands in for Unity (UnityEngine): LayerMask, layer names to numbers for Unity's built-in layers.
namespace UnityEngine
{
	public partial struct LayerMask
	{
		static readonly string[] s_LayerNames = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

		public static int NameToLayer(string layerName)
		{
			for (int i = 0; i < s_LayerNames.Length; i++)
			{
				if (s_LayerNames[i] != null && s_LayerNames[i] == layerName)
				{
					return i;
				}
			}
			return -1;
		}

	}
}
