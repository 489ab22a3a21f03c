// Stands in for Unity (UnityEngine.UI): Image and RawImage; keep the sprite or texture and the fill amount, draw nothing.
namespace UnityEngine.UI
{
	public partial class Image : Graphic
	{
		float m_FillAmount = 1f;

		public Sprite sprite { get; set; }

		/// <summary>How much of the image shows, kept between 0 and 1.</summary>
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
	}

	public partial class RawImage : Graphic
	{
		public Texture texture { get; set; }
	}
}
