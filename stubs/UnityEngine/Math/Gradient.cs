// Stands in for Unity (UnityEngine): Gradient with its colour and alpha keys; Evaluate blends between the keys.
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
			m_ColorKeys = Sorted(colorKeys);
			m_AlphaKeys = Sorted(alphaKeys);
		}

		public Color Evaluate(float time)
		{
			Color c = EvaluateColor(time);
			c.a = EvaluateAlpha(time);
			return c;
		}

		Color EvaluateColor(float time)
		{
			if (m_ColorKeys.Length == 0)
			{
				return Color.white;
			}
			if (time <= m_ColorKeys[0].time)
			{
				return m_ColorKeys[0].color;
			}
			for (int i = 1; i < m_ColorKeys.Length; i++)
			{
				if (time <= m_ColorKeys[i].time)
				{
					GradientColorKey k0 = m_ColorKeys[i - 1];
					GradientColorKey k1 = m_ColorKeys[i];
					float span = k1.time - k0.time;
					float t = span > 0f ? (time - k0.time) / span : 1f;
					return Color.Lerp(k0.color, k1.color, t);
				}
			}
			return m_ColorKeys[m_ColorKeys.Length - 1].color;
		}

		float EvaluateAlpha(float time)
		{
			if (m_AlphaKeys.Length == 0)
			{
				return 1f;
			}
			if (time <= m_AlphaKeys[0].time)
			{
				return m_AlphaKeys[0].alpha;
			}
			for (int i = 1; i < m_AlphaKeys.Length; i++)
			{
				if (time <= m_AlphaKeys[i].time)
				{
					GradientAlphaKey k0 = m_AlphaKeys[i - 1];
					GradientAlphaKey k1 = m_AlphaKeys[i];
					float span = k1.time - k0.time;
					float t = span > 0f ? (time - k0.time) / span : 1f;
					return Mathf.Lerp(k0.alpha, k1.alpha, t);
				}
			}
			return m_AlphaKeys[m_AlphaKeys.Length - 1].alpha;
		}

		static GradientColorKey[] Sorted(GradientColorKey[] keys)
		{
			GradientColorKey[] copy = keys == null ? new GradientColorKey[0] : (GradientColorKey[])keys.Clone();
			System.Array.Sort(copy, (p, q) => p.time.CompareTo(q.time));
			return copy;
		}

		static GradientAlphaKey[] Sorted(GradientAlphaKey[] keys)
		{
			GradientAlphaKey[] copy = keys == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])keys.Clone();
			System.Array.Sort(copy, (p, q) => p.time.CompareTo(q.time));
			return copy;
		}
	}
}
