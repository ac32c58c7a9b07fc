// Stand-in for the Unity engine: materials, shaders, textures, render textures, sprites and meshes, kept as plain values; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		RGB565 = 7
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Depth = 1,
		ARGBHalf = 2,
		RGB565 = 4,
		ARGB4444 = 5,
		ARGB1555 = 6,
		Default = 7
	}

	public enum RenderTextureReadWrite
	{
		Default = 0,
		Linear = 1,
		sRGB = 2
	}

	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1
	}

	public class Shader : Object
	{
		static Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

		public Shader()
		{
		}

		public static Shader Find(string name)
		{
			Shader s;
			if (!s_Shaders.TryGetValue(name, out s) || s == null)
			{
				s = new Shader();
				s.name = name;
				s_Shaders[name] = s;
			}
			return s;
		}
	}

	// One named property of a material; a class so that Instantiate copies it with the material.
	[Serializable]
	class MaterialProperty
	{
		public string name;
		public Color color;
		public float value;
		public Vector4 vector;
		public Texture texture;
		public Vector2 offset;
		public Vector2 scale = new Vector2(1f, 1f);
	}

	public class Material : Object
	{
		Shader m_Shader;
		List<MaterialProperty> m_Properties = new List<MaterialProperty>();
		int m_RenderQueue = -1;

		public Material()
		{
		}

		public Material(Shader shader)
		{
			m_Shader = shader;
		}

		public Material(Material source)
		{
			m_Shader = source.m_Shader;
			m_RenderQueue = source.m_RenderQueue;
			name = source.name;
			for (int i = 0; i < source.m_Properties.Count; i++)
			{
				MaterialProperty p = source.m_Properties[i];
				MaterialProperty c = new MaterialProperty();
				c.name = p.name;
				c.color = p.color;
				c.value = p.value;
				c.vector = p.vector;
				c.texture = p.texture;
				c.offset = p.offset;
				c.scale = p.scale;
				m_Properties.Add(c);
			}
		}

		public Shader shader
		{
			get { return m_Shader; }
			set { m_Shader = value; }
		}

		public int renderQueue
		{
			get { return m_RenderQueue; }
			set { m_RenderQueue = value; }
		}

		MaterialProperty Find(string propertyName, bool create)
		{
			for (int i = 0; i < m_Properties.Count; i++)
			{
				if (m_Properties[i].name == propertyName)
				{
					return m_Properties[i];
				}
			}
			if (!create)
			{
				return null;
			}
			MaterialProperty p = new MaterialProperty();
			p.name = propertyName;
			if (propertyName == "_Color")
			{
				p.color = Color.white;
			}
			m_Properties.Add(p);
			return p;
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public Vector2 mainTextureOffset
		{
			get { return GetTextureOffset("_MainTex"); }
			set { SetTextureOffset("_MainTex", value); }
		}

		public Vector2 mainTextureScale
		{
			get { return GetTextureScale("_MainTex"); }
			set { SetTextureScale("_MainTex", value); }
		}

		// The standard colour and texture exist on every material here, as on Unity's default shaders.
		public bool HasProperty(string propertyName)
		{
			return propertyName == "_Color" || propertyName == "_MainTex" || Find(propertyName, false) != null;
		}

		public void SetColor(string propertyName, Color value)
		{
			Find(propertyName, true).color = value;
		}

		public Color GetColor(string propertyName)
		{
			MaterialProperty p = Find(propertyName, false);
			if (p == null)
			{
				return propertyName == "_Color" ? Color.white : new Color(0f, 0f, 0f, 0f);
			}
			return p.color;
		}

		public void SetFloat(string propertyName, float value)
		{
			Find(propertyName, true).value = value;
		}

		public float GetFloat(string propertyName)
		{
			MaterialProperty p = Find(propertyName, false);
			return p == null ? 0f : p.value;
		}

		public void SetVector(string propertyName, Vector4 value)
		{
			Find(propertyName, true).vector = value;
		}

		public Vector4 GetVector(string propertyName)
		{
			MaterialProperty p = Find(propertyName, false);
			return p == null ? Vector4.zero : p.vector;
		}

		public void SetTexture(string propertyName, Texture value)
		{
			Find(propertyName, true).texture = value;
		}

		public Texture GetTexture(string propertyName)
		{
			MaterialProperty p = Find(propertyName, false);
			return p == null ? null : p.texture;
		}

		public void SetTextureOffset(string propertyName, Vector2 offset)
		{
			Find(propertyName, true).offset = offset;
		}

		public Vector2 GetTextureOffset(string propertyName)
		{
			MaterialProperty p = Find(propertyName, false);
			return p == null ? Vector2.zero : p.offset;
		}

		public void SetTextureScale(string propertyName, Vector2 scale)
		{
			Find(propertyName, true).scale = scale;
		}

		public Vector2 GetTextureScale(string propertyName)
		{
			MaterialProperty p = Find(propertyName, false);
			return p == null ? new Vector2(1f, 1f) : p.scale;
		}
	}

	public class Texture : Object
	{
		internal int m_Width;
		internal int m_Height;
		float m_MipMapBias;
		FilterMode m_FilterMode = FilterMode.Bilinear;
		TextureWrapMode m_WrapMode = TextureWrapMode.Repeat;
		int m_AnisoLevel = 1;

		public virtual int width
		{
			get { return m_Width; }
			set { m_Width = value; }
		}

		public virtual int height
		{
			get { return m_Height; }
			set { m_Height = value; }
		}

		public float mipMapBias
		{
			get { return m_MipMapBias; }
			set { m_MipMapBias = value; }
		}

		public FilterMode filterMode
		{
			get { return m_FilterMode; }
			set { m_FilterMode = value; }
		}

		public TextureWrapMode wrapMode
		{
			get { return m_WrapMode; }
			set { m_WrapMode = value; }
		}

		public int anisoLevel
		{
			get { return m_AnisoLevel; }
			set { m_AnisoLevel = value; }
		}
	}

	public class Texture2D : Texture
	{
		TextureFormat m_Format = TextureFormat.ARGB32;
		bool m_MipMap;
		Color32[] m_Pixels;

		public Texture2D() : this(2, 2)
		{
		}

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_Width = width;
			m_Height = height;
			m_Format = format;
			m_MipMap = mipmap;
			m_Pixels = new Color32[width * height];
		}

		public TextureFormat format
		{
			get { return m_Format; }
		}

		public int mipmapCount
		{
			get { return m_MipMap ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(m_Width, m_Height)), 2)) : 1; }
		}

		public Color GetPixel(int x, int y)
		{
			x = Mathf.Clamp(x, 0, m_Width - 1);
			y = Mathf.Clamp(y, 0, m_Height - 1);
			return m_Pixels[y * m_Width + x];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < m_Width && y < m_Height)
			{
				m_Pixels[y * m_Width + x] = color;
			}
		}

		// Reads a block of RenderTexture.active (or of the screen) into the texture: what a camera cleared it to.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			ReadPixels(source, destX, destY, true);
		}

		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			RenderTexture rt = RenderTexture.active;
			Color32 c = rt != null ? (Color32)rt.m_ClearColor : new Color32(0, 0, 0, 255);
			int w = (int)source.width;
			int h = (int)source.height;
			for (int y = 0; y < h; y++)
			{
				for (int x = 0; x < w; x++)
				{
					int px = destX + x;
					int py = destY + y;
					if (px >= 0 && py >= 0 && px < m_Width && py < m_Height)
					{
						m_Pixels[py * m_Width + px] = c;
					}
				}
			}
		}

		public void Apply()
		{
		}

		public void Apply(bool updateMipmaps)
		{
		}

		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
		}

		// A real PNG of the pixels (RGBA, 8 bits a channel, bottom row last as Unity stores them).
		public byte[] EncodeToPNG()
		{
			MemoryStream raw = new MemoryStream();
			for (int y = m_Height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < m_Width; x++)
				{
					Color32 c = m_Pixels[y * m_Width + x];
					raw.WriteByte(c.r);
					raw.WriteByte(c.g);
					raw.WriteByte(c.b);
					raw.WriteByte(c.a);
				}
			}
			MemoryStream packed = new MemoryStream();
			using (ZLibStream z = new ZLibStream(packed, CompressionLevel.Optimal, true))
			{
				raw.Position = 0;
				raw.CopyTo(z);
			}

			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			PutInt(header, 0, m_Width);
			PutInt(header, 4, m_Height);
			header[8] = 8;
			header[9] = 6;
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", packed.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void PutInt(byte[] b, int at, int v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] head = new byte[8];
			PutInt(head, 0, data.Length);
			for (int i = 0; i < 4; i++)
			{
				head[4 + i] = (byte)type[i];
			}
			s.Write(head, 0, 8);
			s.Write(data, 0, data.Length);
			uint crc = Crc32.Update(0xFFFFFFFFu, head, 4, 4);
			crc = Crc32.Update(crc, data, 0, data.Length) ^ 0xFFFFFFFFu;
			byte[] tail = new byte[4];
			PutInt(tail, 0, (int)crc);
			s.Write(tail, 0, 4);
		}
	}

	public class RenderTexture : Texture
	{
		static RenderTexture s_Active;

		int m_Depth;
		RenderTextureFormat m_Format;
		bool m_Created;
		// What the last camera rendered into it cleared it to.
		internal Color m_ClearColor = new Color(0f, 0f, 0f, 1f);

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
		{
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_Width = width;
			m_Height = height;
			m_Depth = depth;
			m_Format = format;
		}

		public static RenderTexture active
		{
			get { return s_Active; }
			set { s_Active = value; }
		}

		public int depth
		{
			get { return m_Depth; }
			set { m_Depth = value; }
		}

		public RenderTextureFormat format
		{
			get { return m_Format; }
			set { m_Format = value; }
		}

		public bool Create()
		{
			m_Created = true;
			return true;
		}

		public void Release()
		{
			m_Created = false;
		}

		public bool IsCreated()
		{
			return m_Created;
		}

		public static RenderTexture GetTemporary(int width, int height)
		{
			return GetTemporary(width, height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default);
		}

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
		{
			return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default, RenderTextureReadWrite.Default);
		}

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			return GetTemporary(width, height, depthBuffer, format, RenderTextureReadWrite.Default);
		}

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			RenderTexture rt = new RenderTexture(width, height, depthBuffer, format);
			rt.name = "TempBuffer";
			rt.m_Created = true;
			return rt;
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp != null)
			{
				temp.m_Created = false;
				if (s_Active == temp)
				{
					s_Active = null;
				}
			}
		}
	}

	public class Sprite : Object
	{
		Texture2D m_Texture;
		Rect m_Rect = new Rect(0f, 0f, 100f, 100f);
		// In pixels from the rect's corner.
		Vector2 m_Pivot = new Vector2(50f, 50f);
		float m_PixelsPerUnit = 100f;

		public Sprite()
		{
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return Create(texture, rect, pivot, 100f);
		}

		// pivot is relative to the rect (0..1), as Unity takes it.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			Sprite s = new Sprite();
			s.m_Texture = texture;
			s.m_Rect = rect;
			s.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			s.m_PixelsPerUnit = pixelsPerUnit;
			return s;
		}

		public Texture2D texture
		{
			get { return m_Texture; }
		}

		public Rect rect
		{
			get { return m_Rect; }
		}

		public Rect textureRect
		{
			get { return m_Rect; }
		}

		public Vector2 pivot
		{
			get { return m_Pivot; }
		}

		public float pixelsPerUnit
		{
			get { return m_PixelsPerUnit; }
		}

		// In the sprite's local space, around its pivot.
		public Bounds bounds
		{
			get
			{
				Vector3 size = new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0.2f);
				Vector3 center = new Vector3((m_Rect.width * 0.5f - m_Pivot.x) / m_PixelsPerUnit, (m_Rect.height * 0.5f - m_Pivot.y) / m_PixelsPerUnit, 0f);
				return new Bounds(center, size);
			}
		}
	}

	public class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals = new Vector3[0];
		Vector2[] m_UV = new Vector2[0];
		Color[] m_Colors = new Color[0];
		int[] m_Triangles = new int[0];
		Bounds m_Bounds;

		public Mesh()
		{
		}

		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set { m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); RecalculateBounds(); }
		}

		public Vector3[] normals
		{
			get { return (Vector3[])m_Normals.Clone(); }
			set { m_Normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])m_UV.Clone(); }
			set { m_UV = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
		}

		public Color[] colors
		{
			get { return (Color[])m_Colors.Clone(); }
			set { m_Colors = value == null ? new Color[0] : (Color[])value.Clone(); }
		}

		public int[] triangles
		{
			get { return (int[])m_Triangles.Clone(); }
			set { m_Triangles = value == null ? new int[0] : (int[])value.Clone(); }
		}

		public int vertexCount
		{
			get { return m_Vertices.Length; }
		}

		public Bounds bounds
		{
			get { return m_Bounds; }
			set { m_Bounds = value; }
		}

		public void Clear()
		{
			m_Vertices = new Vector3[0];
			m_Normals = new Vector3[0];
			m_UV = new Vector2[0];
			m_Colors = new Color[0];
			m_Triangles = new int[0];
			m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
		}

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0)
			{
				m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Vector3 min = m_Vertices[0];
			Vector3 max = m_Vertices[0];
			for (int i = 1; i < m_Vertices.Length; i++)
			{
				min = Vector3.Min(min, m_Vertices[i]);
				max = Vector3.Max(max, m_Vertices[i]);
			}
			m_Bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[m_Vertices.Length];
			for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
			{
				int a = m_Triangles[i];
				int b = m_Triangles[i + 1];
				int c = m_Triangles[i + 2];
				Vector3 f = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
				n[a] += f;
				n[b] += f;
				n[c] += f;
			}
			for (int i = 0; i < n.Length; i++)
			{
				n[i] = n[i].normalized;
			}
			m_Normals = n;
		}

		public void MarkDynamic()
		{
		}
	}

	// The CRC-32 of PNG chunks and of Animator.StringToHash.
	internal static class Crc32
	{
		static uint[] s_Table;

		internal static uint Update(uint crc, byte[] data, int offset, int count)
		{
			if (s_Table == null)
			{
				uint[] t = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
					{
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					}
					t[n] = c;
				}
				s_Table = t;
			}
			for (int i = offset; i < offset + count; i++)
			{
				crc = s_Table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
			}
			return crc;
		}

		internal static uint Compute(byte[] data)
		{
			return Update(0xFFFFFFFFu, data, 0, data.Length) ^ 0xFFFFFFFFu;
		}
	}
}
