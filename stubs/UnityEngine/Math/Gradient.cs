// Stands in for Unity (UnityEngine): Gradient with its colour and alpha keys; Evaluate blends linearly between the keys.
namespace UnityEngine
{
	public partial struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time)
		{
			color = col;
			this.time = time;
		}
	}

	public partial struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time)
		{
			this.alpha = alpha;
			this.time = time;
		}
	}

	public partial class Gradient
	{
		GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			m_ColorKeys = (GradientColorKey[])colorKeys.Clone();
			m_AlphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
			System.Array.Sort(m_ColorKeys, (p, q) => p.time.CompareTo(q.time));
			System.Array.Sort(m_AlphaKeys, (p, q) => p.time.CompareTo(q.time));
		}

		/// <summary>
		/// This stub always blends linearly between neighbouring keys and has no blend mode, unlike
		/// Unity's Gradient, whose GradientMode.Fixed steps from key colour to key colour without
		/// blending.
		/// </summary>
		public Color Evaluate(float time)
		{
			Color c = Color.white;
			int n = m_ColorKeys.Length;
			if (n > 0)
			{
				c = m_ColorKeys[n - 1].color;
				if (time <= m_ColorKeys[0].time)
				{
					c = m_ColorKeys[0].color;
				}
				else
				{
					for (int i = 1; i < n; i++)
					{
						if (time <= m_ColorKeys[i].time)
						{
							float span = m_ColorKeys[i].time - m_ColorKeys[i - 1].time;
							float t = span > 0f ? (time - m_ColorKeys[i - 1].time) / span : 1f;
							c = Color.Lerp(m_ColorKeys[i - 1].color, m_ColorKeys[i].color, t);
							break;
						}
					}
				}
			}
			float a = 1f;
			n = m_AlphaKeys.Length;
			if (n > 0)
			{
				a = m_AlphaKeys[n - 1].alpha;
				if (time <= m_AlphaKeys[0].time)
				{
					a = m_AlphaKeys[0].alpha;
				}
				else
				{
					for (int i = 1; i < n; i++)
					{
						if (time <= m_AlphaKeys[i].time)
						{
							float span = m_AlphaKeys[i].time - m_AlphaKeys[i - 1].time;
							float t = span > 0f ? (time - m_AlphaKeys[i - 1].time) / span : 1f;
							a = Mathf.Lerp(m_AlphaKeys[i - 1].alpha, m_AlphaKeys[i].alpha, t);
							break;
						}
					}
				}
			}
			c.a = a;
			return c;
		}
	}
}
