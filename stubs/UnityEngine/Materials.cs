// Stand-in for the Unity engine: materials, textures, render textures and sprites, kept as plain values; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat
	{
		RGB24 = 3,
		ARGB32 = 5
	}

	public enum RenderTextureFormat
	{
		Default = 7
	}

	public enum RenderTextureReadWrite
	{
		Default = 0
	}

	// One named property of a material; a class so that Instantiate copies it with the material.
	[Serializable]
	class MaterialProperty
	{
		public string name;
		public Color color;
		public Texture texture;
		public Vector2 offset;
	}

	public class Material : Object
	{
		List<MaterialProperty> m_Properties = new List<MaterialProperty>();

		public Material()
		{
		}

		public Material(Material source)
		{
			name = source.name;
			for (int i = 0; i < source.m_Properties.Count; i++)
			{
				MaterialProperty p = source.m_Properties[i];
				MaterialProperty c = new MaterialProperty();
				c.name = p.name;
				c.color = p.color;
				c.texture = p.texture;
				c.offset = p.offset;
				m_Properties.Add(c);
			}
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
	}

	public class Texture : Object
	{
		internal int m_Width;
		internal int m_Height;
		float m_MipMapBias;

		public virtual int width
		{
			get { return m_Width; }
		}

		public virtual int height
		{
			get { return m_Height; }
		}

		public float mipMapBias
		{
			get { return m_MipMapBias; }
			set { m_MipMapBias = value; }
		}
	}

	public class Texture2D : Texture
	{
		Color32[] m_Pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_Width = width;
			m_Height = height;
			m_Pixels = new Color32[width * height];
		}

		// Reads a block of RenderTexture.active (or of the screen) into the texture: what a camera cleared it to.
		public void ReadPixels(Rect source, int destX, int destY)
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

		// What the last camera rendered into it cleared it to.
		internal Color m_ClearColor = new Color(0f, 0f, 0f, 1f);

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_Width = width;
			m_Height = height;
		}

		public static RenderTexture active
		{
			get { return s_Active; }
			set { s_Active = value; }
		}

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			RenderTexture rt = new RenderTexture(width, height, depthBuffer, format);
			rt.name = "TempBuffer";
			return rt;
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp != null && s_Active == temp)
			{
				s_Active = null;
			}
		}
	}

	public class Sprite : Object
	{
		Rect m_Rect = new Rect(0f, 0f, 100f, 100f);
		// In pixels from the rect's corner.
		Vector2 m_Pivot = new Vector2(50f, 50f);
		float m_PixelsPerUnit = 100f;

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
