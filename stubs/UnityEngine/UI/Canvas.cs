// Stands in for Unity (UnityEngine): Canvas, the root of UI drawing; keeps its settings, draws nothing.
using System;
namespace UnityEngine
{
	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		WorldSpace = 2,
	}

	[Flags]
	public enum AdditionalCanvasShaderChannels
	{
		None = 0,
		TexCoord1 = 1,
		Normal = 8,
		Tangent = 16,
	}

	[RequireComponent(typeof(RectTransform))]
	public partial class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
		public Camera worldCamera { get; set; }
		public bool overrideSorting { get; set; }
		public bool pixelPerfect { get; set; }
		public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }

		/// <summary>Brings every live UI text's generator up to date with its text and rectangle (Unity's canvas rebuild; no drawing).</summary>
		public static void ForceUpdateCanvases()
		{
			foreach (UI.Text text in Object.FindObjectsOfType<UI.Text>())
			{
				text.Rebuild();
			}
		}
	}
}
