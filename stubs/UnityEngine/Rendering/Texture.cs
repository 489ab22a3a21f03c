// Stands in for Unity (UnityEngine): Texture, Texture2D and RenderTexture; a Texture2D holds real pixels (PNG/JPG through StbImageSharp/StbImageWriteSharp).
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		PVRTC_RGBA2 = 31,
		PVRTC_RGBA4 = 33,
		ETC2_RGB = 45,
		ETC2_RGBA8 = 47,
	}

	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2,
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1,
		Mirror = 2,
		MirrorOnce = 3,
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Depth = 1,
		ARGBHalf = 2,
		Default = 7,
	}

	public partial class Texture : Object
	{
		protected int m_Width;
		protected int m_Height;

		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
		public int anisoLevel { get; set; } = 1;
		public Vector2 texelSize { get { return new Vector2(m_Width > 0 ? 1f / m_Width : 0f, m_Height > 0 ? 1f / m_Height : 0f); } }
	}

	public partial class Texture2D : Texture
	{
		// Rows from the bottom up, as Unity numbers them (y = 0 is the lowest row).
		Color32[] m_Pixels;
		byte[] m_RawData;
		TextureFormat m_Format;
		bool m_MipChain;
		bool m_Linear;

		// Blank placeholder (missing art): a 2x2 white texture.
		Texture2D() : this(2, 2, TextureFormat.RGBA32, false)
		{
			for (int i = 0; i < m_Pixels.Length; i++)
			{
				m_Pixels[i] = new Color32(255, 255, 255, 255);
			}
		}

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			if (width < 0 || height < 0)
			{
				throw new ArgumentException("Texture2D: width and height must not be negative");
			}
			m_Format = textureFormat;
			m_MipChain = mipChain;
			m_Linear = linear;
			Reinit(width, height);
			name = "";
		}

		public TextureFormat format { get { return m_Format; } }
		/// <summary>
		/// Always true in this stub; in Unity a texture imported without Read/Write enabled, or one
		/// after Apply with makeNoLongerReadable, is not readable and reading its pixels throws.
		/// </summary>
		public bool isReadable { get { return true; } }
		public int mipmapCount { get { return m_MipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(m_Width, m_Height)), 2)) : 1; } }

		public override int width { get { return m_Width; } set { throw new NotSupportedException("Texture2D.width cannot be set; use Resize"); } }
		public override int height { get { return m_Height; } set { throw new NotSupportedException("Texture2D.height cannot be set; use Resize"); } }

		void Reinit(int w, int h)
		{
			m_Width = w;
			m_Height = h;
			m_Pixels = new Color32[w * h];
			m_RawData = null;
		}

		static bool IsCompressed(TextureFormat f)
		{
			return f == TextureFormat.PVRTC_RGBA2 || f == TextureFormat.PVRTC_RGBA4 || f == TextureFormat.ETC2_RGB || f == TextureFormat.ETC2_RGBA8;
		}

		void CheckReadable()
		{
			if (IsCompressed(m_Format))
			{
				throw new InvalidOperationException("Unsupported texture format - needs to be ARGB32, RGBA32, RGB24 or Alpha8 (" + m_Format + ")");
			}
		}

		// Keeps what a texture of this format can hold: RGB24 has no alpha, Alpha8 no colour.
		Color32 Stored(Color32 c)
		{
			switch (m_Format)
			{
				case TextureFormat.RGB24:
					return new Color32(c.r, c.g, c.b, 255);
				case TextureFormat.Alpha8:
					return new Color32(0, 0, 0, c.a);
				default:
					return c;
			}
		}

		int Index(int x, int y)
		{
			// Repeat wraps the coordinates, Clamp clamps them, as GetPixel/SetPixel do in Unity.
			if (wrapMode == TextureWrapMode.Repeat)
			{
				x = ((x % m_Width) + m_Width) % m_Width;
				y = ((y % m_Height) + m_Height) % m_Height;
			}
			else
			{
				x = Math.Clamp(x, 0, m_Width - 1);
				y = Math.Clamp(y, 0, m_Height - 1);
			}
			return y * m_Width + x;
		}

		public Color GetPixel(int x, int y)
		{
			CheckReadable();
			if (m_Pixels.Length == 0)
			{
				return default(Color);
			}
			return m_Pixels[Index(x, y)];
		}

		public void SetPixel(int x, int y, Color color)
		{
			CheckReadable();
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
			{
				return;
			}
			m_Pixels[y * m_Width + x] = Stored(color);
		}

		public Color[] GetPixels()
		{
			return GetPixels(0);
		}

		/// <summary>
		/// The mip level is ignored here: only full-size pixels are kept, so any level gives level
		/// 0's pixels, whereas Unity returns that mip level's smaller image.
		/// </summary>
		public Color[] GetPixels(int miplevel)
		{
			return GetPixels(0, 0, m_Width, m_Height, miplevel);
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			return GetPixels(x, y, blockWidth, blockHeight, 0);
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel)
		{
			CheckReadable();
			if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > m_Width || y + blockHeight > m_Height)
			{
				throw new ArgumentException("Texture2D.GetPixels: the block is outside the texture");
			}
			var result = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
			{
				for (int i = 0; i < blockWidth; i++)
				{
					result[j * blockWidth + i] = m_Pixels[(y + j) * m_Width + x + i];
				}
			}
			return result;
		}

		public Color32[] GetPixels32()
		{
			return GetPixels32(0);
		}

		/// <summary>
		/// As with GetPixels, miplevel is ignored in this stub and the full-size pixels come back,
		/// where Unity gives the pixels of that mip level.
		/// </summary>
		public Color32[] GetPixels32(int miplevel)
		{
			CheckReadable();
			return (Color32[])m_Pixels.Clone();
		}

		public void SetPixels(Color[] colors)
		{
			SetPixels(colors, 0);
		}

		/// <summary>
		/// miplevel is ignored here: the colours must cover the full texture and always go to level
		/// 0, whereas Unity writes them to the given mip level.
		/// </summary>
		public void SetPixels(Color[] colors, int miplevel)
		{
			SetPixels(0, 0, m_Width, m_Height, colors, miplevel);
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			SetPixels(x, y, blockWidth, blockHeight, colors, 0);
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel)
		{
			CheckReadable();
			if (colors == null)
			{
				throw new ArgumentNullException("colors");
			}
			if (colors.Length < blockWidth * blockHeight || x < 0 || y < 0 || x + blockWidth > m_Width || y + blockHeight > m_Height)
			{
				throw new ArgumentException("Texture2D.SetPixels: array size or block outside the texture");
			}
			for (int j = 0; j < blockHeight; j++)
			{
				for (int i = 0; i < blockWidth; i++)
				{
					m_Pixels[(y + j) * m_Width + x + i] = Stored(colors[j * blockWidth + i]);
				}
			}
		}

		public void SetPixels32(Color32[] colors)
		{
			SetPixels32(colors, 0);
		}

		public void SetPixels32(Color32[] colors, int miplevel)
		{
			CheckReadable();
			if (colors == null)
			{
				throw new ArgumentNullException("colors");
			}
			if (colors.Length < m_Pixels.Length)
			{
				throw new ArgumentException("Texture2D.SetPixels32: array size is smaller than the texture");
			}
			for (int i = 0; i < m_Pixels.Length; i++)
			{
				m_Pixels[i] = Stored(colors[i]);
			}
		}

		public void Apply()
		{
			Apply(true, false);
		}

		public void Apply(bool updateMipmaps)
		{
			Apply(updateMipmaps, false);
		}

		// Uploading to the graphics card: nothing to do, the pixels stay readable.
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
		}

		public bool Resize(int width, int height)
		{
			Reinit(width, height);
			return true;
		}

		public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
		{
			m_Format = format;
			m_MipChain = hasMipMap;
			Reinit(width, height);
			return true;
		}

		public bool LoadImage(byte[] data)
		{
			return LoadImage(data, false);
		}

		// Decodes PNG or JPG data into the texture, which takes the image's size; on data it cannot read it becomes
		// Unity's 8x8 error image and answers false.
		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			// markNonReadable is not used in this stub, so the texture stays readable after
			// loading; in Unity passing true frees the readable copy of the pixels.
			ImageResult img = null;
			try
			{
				if (data != null && data.Length > 0)
				{
					img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
				}
			}
			catch (Exception)
			{
				img = null;
			}
			if (img == null)
			{
				Reinit(8, 8);
				for (int i = 0; i < m_Pixels.Length; i++)
				{
					m_Pixels[i] = new Color32(255, 0, 0, 255);
				}
				return false;
			}
			bool isJpg = data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8;
			if (m_Format != TextureFormat.ARGB32 && m_Format != TextureFormat.RGBA32 && m_Format != TextureFormat.RGB24)
			{
				m_Format = TextureFormat.RGBA32;
			}
			if (isJpg && m_Format != TextureFormat.ARGB32)
			{
				m_Format = TextureFormat.RGB24;
			}
			Reinit(img.Width, img.Height);
			for (int y = 0; y < m_Height; y++)
			{
				int src = (m_Height - 1 - y) * m_Width * 4;
				for (int x = 0; x < m_Width; x++)
				{
					int s = src + x * 4;
					m_Pixels[y * m_Width + x] = Stored(new Color32(img.Data[s], img.Data[s + 1], img.Data[s + 2], img.Data[s + 3]));
				}
			}
			return true;
		}

		// Raw bytes in the texture's format (ARGB32, RGBA32, RGB24, Alpha8), rows from the bottom up. Compressed
		// formats (PVRTC, ETC2) are kept as given and cannot be read back as pixels.
		public void LoadRawTextureData(byte[] data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			if (IsCompressed(m_Format))
			{
				m_RawData = (byte[])data.Clone();
				return;
			}
			int bpp = BytesPerPixel(m_Format);
			if (data.Length < m_Pixels.Length * bpp)
			{
				throw new InvalidOperationException("LoadRawTextureData: not enough data provided (will result in overread).");
			}
			for (int i = 0; i < m_Pixels.Length; i++)
			{
				int s = i * bpp;
				switch (m_Format)
				{
					case TextureFormat.ARGB32:
						m_Pixels[i] = new Color32(data[s + 1], data[s + 2], data[s + 3], data[s]);
						break;
					case TextureFormat.RGBA32:
						m_Pixels[i] = new Color32(data[s], data[s + 1], data[s + 2], data[s + 3]);
						break;
					case TextureFormat.RGB24:
						m_Pixels[i] = new Color32(data[s], data[s + 1], data[s + 2], 255);
						break;
					case TextureFormat.Alpha8:
						m_Pixels[i] = new Color32(0, 0, 0, data[s]);
						break;
				}
			}
		}

		public byte[] GetRawTextureData()
		{
			if (IsCompressed(m_Format))
			{
				return m_RawData == null ? new byte[0] : (byte[])m_RawData.Clone();
			}
			int bpp = BytesPerPixel(m_Format);
			var data = new byte[m_Pixels.Length * bpp];
			for (int i = 0; i < m_Pixels.Length; i++)
			{
				Color32 c = m_Pixels[i];
				int s = i * bpp;
				switch (m_Format)
				{
					case TextureFormat.ARGB32:
						data[s] = c.a; data[s + 1] = c.r; data[s + 2] = c.g; data[s + 3] = c.b;
						break;
					case TextureFormat.RGBA32:
						data[s] = c.r; data[s + 1] = c.g; data[s + 2] = c.b; data[s + 3] = c.a;
						break;
					case TextureFormat.RGB24:
						data[s] = c.r; data[s + 1] = c.g; data[s + 2] = c.b;
						break;
					case TextureFormat.Alpha8:
						data[s] = c.a;
						break;
				}
			}
			return data;
		}

		static int BytesPerPixel(TextureFormat f)
		{
			switch (f)
			{
				case TextureFormat.RGB24:
					return 3;
				case TextureFormat.Alpha8:
					return 1;
				default:
					return 4;
			}
		}

		// Pixels top row first, 4 bytes each, for the image writers.
		byte[] TopDownRgba()
		{
			var data = new byte[m_Width * m_Height * 4];
			for (int y = 0; y < m_Height; y++)
			{
				int dst = (m_Height - 1 - y) * m_Width * 4;
				for (int x = 0; x < m_Width; x++)
				{
					Color32 c = m_Pixels[y * m_Width + x];
					int d = dst + x * 4;
					data[d] = c.r; data[d + 1] = c.g; data[d + 2] = c.b; data[d + 3] = c.a;
				}
			}
			return data;
		}

		public byte[] EncodeToPNG()
		{
			CheckReadable();
			using (var ms = new MemoryStream())
			{
				new ImageWriter().WritePng(TopDownRgba(), m_Width, m_Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
				return ms.ToArray();
			}
		}

		public byte[] EncodeToJPG()
		{
			return EncodeToJPG(75);
		}

		public byte[] EncodeToJPG(int quality)
		{
			CheckReadable();
			using (var ms = new MemoryStream())
			{
				new ImageWriter().WriteJpg(TopDownRgba(), m_Width, m_Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, Math.Clamp(quality, 1, 100));
				return ms.ToArray();
			}
		}

		public void ReadPixels(Rect source, int destX, int destY)
		{
			ReadPixels(source, destX, destY, true);
		}

		// Copies from the active RenderTexture; with none active it reads the screen, where nothing is drawn (black).
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			CheckReadable();
			RenderTexture rt = RenderTexture.active;
			int w = (int)source.width;
			int h = (int)source.height;
			int sx = (int)source.x;
			int sy = (int)source.y;
			for (int j = 0; j < h; j++)
			{
				for (int i = 0; i < w; i++)
				{
					int dx = destX + i;
					int dy = destY + j;
					if (dx < 0 || dy < 0 || dx >= m_Width || dy >= m_Height)
					{
						continue;
					}
					Color32 c = new Color32(0, 0, 0, 255);
					if (rt != null)
					{
						c = rt.PixelAt(sx + i, sy + j);
					}
					m_Pixels[dy * m_Width + dx] = Stored(c);
				}
			}
		}

		internal Color32 PixelAtClamped(int x, int y)
		{
			if (m_Pixels.Length == 0 || IsCompressed(m_Format))
			{
				return default(Color32);
			}
			x = Math.Clamp(x, 0, m_Width - 1);
			y = Math.Clamp(y, 0, m_Height - 1);
			return m_Pixels[y * m_Width + x];
		}
	}

	public partial class RenderTexture : Texture
	{
		static RenderTexture s_Active;
		Color32[] m_Pixels;
		bool m_Created;

		RenderTexture() : this(2, 2, 0, RenderTextureFormat.ARGB32)
		{
		}

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
		{
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_Width = width;
			m_Height = height;
			this.depth = depth;
			this.format = format;
			name = "";
		}

		public static RenderTexture active { get { return s_Active; } set { s_Active = value; } }
		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }

		public bool IsCreated()
		{
			return m_Created;
		}

		public bool Create()
		{
			if (m_Pixels == null || m_Pixels.Length != m_Width * m_Height)
			{
				m_Pixels = new Color32[m_Width * m_Height];
			}
			m_Created = true;
			return true;
		}

		public void Release()
		{
			m_Pixels = null;
			m_Created = false;
		}

		internal Color32 PixelAt(int x, int y)
		{
			if (m_Pixels == null || x < 0 || y < 0 || x >= m_Width || y >= m_Height)
			{
				return default(Color32);
			}
			return m_Pixels[y * m_Width + x];
		}
	}
}
