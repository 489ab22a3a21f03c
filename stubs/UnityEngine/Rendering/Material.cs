// Stands in for Unity (UnityEngine): Material, Shader and MaterialPropertyBlock; they keep the values set on them (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

		Shader()
		{
			name = "";
		}

		// Shaders are built into the player: every name is found, the same object each time.
		public static Shader Find(string name)
		{
			// Unity answers null for a shader name not in the build; here any name gets a shader
			// made on its first call.
			if (name == null)
			{
				return null;
			}
			Shader shader;
			if (!s_Shaders.TryGetValue(name, out shader) || shader == null)
			{
				shader = new Shader();
				shader.name = name;
				s_Shaders[name] = shader;
			}
			return shader;
		}
	}

	// The named values of a material or property block. The dictionaries belong to the material or block (as its own
	// fields, so that Instantiate copies them); this only gathers them.
	internal class MaterialProperties
	{
		public readonly Dictionary<string, Color> colors;
		public readonly Dictionary<string, float> floats;
		public readonly Dictionary<string, Texture> textures;
		public readonly Dictionary<string, Vector2> scales;
		public readonly Dictionary<string, Vector2> offsets;
		public readonly Dictionary<string, Vector4> vectors;

		public MaterialProperties(Dictionary<string, Color> colors, Dictionary<string, float> floats, Dictionary<string, Texture> textures,
			Dictionary<string, Vector2> scales, Dictionary<string, Vector2> offsets, Dictionary<string, Vector4> vectors)
		{
			this.colors = colors;
			this.floats = floats;
			this.textures = textures;
			this.scales = scales;
			this.offsets = offsets;
			this.vectors = vectors;
		}

		public void CopyFrom(MaterialProperties other)
		{
			Clear();
			foreach (var kv in other.colors) colors[kv.Key] = kv.Value;
			foreach (var kv in other.floats) floats[kv.Key] = kv.Value;
			foreach (var kv in other.textures) textures[kv.Key] = kv.Value;
			foreach (var kv in other.scales) scales[kv.Key] = kv.Value;
			foreach (var kv in other.offsets) offsets[kv.Key] = kv.Value;
			foreach (var kv in other.vectors) vectors[kv.Key] = kv.Value;
		}

		public void Clear()
		{
			colors.Clear();
			floats.Clear();
			textures.Clear();
			scales.Clear();
			offsets.Clear();
			vectors.Clear();
		}

		public bool IsEmpty
		{
			get { return colors.Count + floats.Count + textures.Count + scales.Count + offsets.Count + vectors.Count == 0; }
		}
	}

	public partial class Material : Object
	{
		readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();
		readonly Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
		readonly Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();

		internal MaterialProperties m_Props { get { return new MaterialProperties(m_Colors, m_Floats, m_Textures, m_Scales, m_Offsets, m_Vectors); } }
		Shader m_Shader;
		// The renderer whose own copy this is (see Renderer.material).
		internal Renderer m_Owner;

		// Blank placeholder (missing art): a material of the default shader.
		Material() : this(Shader.Find("Standard"))
		{
		}

		public Material(Shader shader)
		{
			m_Shader = shader;
			name = "";
		}

		public Material(Material source)
		{
			m_Shader = source.m_Shader;
			m_Props.CopyFrom(source.m_Props);
			renderQueue = source.renderQueue;
			name = source.name;
		}

		public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
		/// <summary>
		/// Reading it gives -1 until it is set here; Unity's getter answers the shader's own queue
		/// when none is set.
		/// </summary>
		public int renderQueue { get; set; } = -1;

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

		public bool HasProperty(string name)
		{
			// Only names set on this material count, and texture scales or offsets set alone do
			// not; Unity answers by the properties the shader declares, so an unset _Color on a
			// shader that has one is true there but false here.
			return m_Props.colors.ContainsKey(name) || m_Props.floats.ContainsKey(name) || m_Props.textures.ContainsKey(name) || m_Props.vectors.ContainsKey(name);
		}

		public void SetColor(string name, Color value)
		{
			m_Props.colors[name] = value;
		}

		// Unset colours answer the usual shader defaults: _Color white, _TintColor the particle shaders' grey.
		public Color GetColor(string name)
		{
			Color c;
			if (m_Props.colors.TryGetValue(name, out c))
			{
				return c;
			}
			if (name == "_Color")
			{
				return new Color(1, 1, 1, 1);
			}
			if (name == "_TintColor")
			{
				return new Color(0.5f, 0.5f, 0.5f, 0.5f);
			}
			return new Color(0, 0, 0, 0);
		}

		public void SetFloat(string name, float value)
		{
			m_Props.floats[name] = value;
		}

		/// <summary>
		/// An unset name gives 0 here; Unity gives the default value the shader declares for it.
		/// </summary>
		public float GetFloat(string name)
		{
			float f;
			return m_Props.floats.TryGetValue(name, out f) ? f : 0f;
		}

		public void SetInt(string name, int value)
		{
			m_Props.floats[name] = value;
		}

		public int GetInt(string name)
		{
			return (int)GetFloat(name);
		}

		public void SetVector(string name, Vector4 value)
		{
			m_Props.vectors[name] = value;
		}

		public Vector4 GetVector(string name)
		{
			Vector4 v;
			return m_Props.vectors.TryGetValue(name, out v) ? v : Vector4.zero;
		}

		public void SetTexture(string name, Texture value)
		{
			m_Props.textures[name] = value;
		}

		public Texture GetTexture(string name)
		{
			Texture t;
			return m_Props.textures.TryGetValue(name, out t) ? t : null;
		}

		public void SetTextureScale(string name, Vector2 value)
		{
			m_Props.scales[name] = value;
		}

		public Vector2 GetTextureScale(string name)
		{
			Vector2 v;
			return m_Props.scales.TryGetValue(name, out v) ? v : new Vector2(1, 1);
		}

		public void SetTextureOffset(string name, Vector2 value)
		{
			m_Props.offsets[name] = value;
		}

		public Vector2 GetTextureOffset(string name)
		{
			Vector2 v;
			return m_Props.offsets.TryGetValue(name, out v) ? v : Vector2.zero;
		}
	}

	public partial class MaterialPropertyBlock
	{
		readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();
		readonly Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
		readonly Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();

		internal MaterialProperties m_Props { get { return new MaterialProperties(m_Colors, m_Floats, m_Textures, m_Scales, m_Offsets, m_Vectors); } }

		public bool isEmpty { get { return m_Props.IsEmpty; } }

		public void Clear()
		{
			m_Props.Clear();
		}

		public void SetFloat(string name, float value)
		{
			m_Props.floats[name] = value;
		}

		public float GetFloat(string name)
		{
			float f;
			return m_Props.floats.TryGetValue(name, out f) ? f : 0f;
		}

		public void SetColor(string name, Color value)
		{
			m_Props.colors[name] = value;
		}

		public Color GetColor(string name)
		{
			Color c;
			return m_Props.colors.TryGetValue(name, out c) ? c : new Color(0, 0, 0, 0);
		}

		public void SetTexture(string name, Texture value)
		{
			m_Props.textures[name] = value;
		}

		public Texture GetTexture(string name)
		{
			Texture t;
			return m_Props.textures.TryGetValue(name, out t) ? t : null;
		}
	}
}
