// Stands in for Unity (UnityEngine.UI): Graphic, the base of UI components that show something; keeps its color, draws nothing.
namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public partial class Graphic : Behaviour
	{
		Color m_Color = Color.white;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }

		/// <summary>The RectTransform of the object (added when the object has none yet, as Unity's RequireComponent does).</summary>
		public RectTransform rectTransform
		{
			get
			{
				RectTransform rt = GetComponent<RectTransform>();
				return rt != null ? rt : gameObject.AddComponent<RectTransform>();
			}
		}
	}
}
