// Stand-in for the engine's asset types: Texture, Texture2D, RenderTexture, Sprite, Material,
// Shader, Mesh, AudioClip, Font and TextAsset. Nothing is rendered or played here: they hold
// what the code gives them. Art that the game loads or that a scene would hold is a blank
// placeholder (Assets.Blank).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public class Texture : Object
	{
		internal int m_Width;
		internal int m_Height;

		public int width { get { return m_Width; } }
		public int height { get { return m_Height; } }
	}

	public sealed class Texture2D : Texture
	{
		Color32[] m_Pixels;

		public Texture2D(int width, int height)
		{
			Resize(width, height);
		}

		/// <summary>
		/// The format and mipmap arguments are ignored in this stub, unlike Unity, where they set
		/// how the pixels are stored and whether mip levels are made.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

		void Resize(int width, int height)
		{
			m_Width = Math.Max(0, width);
			m_Height = Math.Max(0, height);
			m_Pixels = new Color32[m_Width * m_Height];
		}

		public void SetPixels(Color[] colors)
		{
			if (colors.Length != m_Pixels.Length) throw new UnityException("SetPixels: the array has " + colors.Length + " colours for " + m_Pixels.Length + " pixels");
			for (int i = 0; i < colors.Length; i++) m_Pixels[i] = colors[i];
		}

		/// <summary>
		/// Does nothing in this stub, unlike Unity, where Apply uploads the pixel changes made on
		/// the CPU to the GPU.
		/// </summary>
		public void Apply() { }

		/// <summary>There is no screen to read here: the pixels read are black.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
			{
				for (int x = 0; x < (int)source.width; x++)
				{
					int px = destX + x, py = destY + y;
					if (px < m_Width && py < m_Height) m_Pixels[py * m_Width + px] = new Color32(0, 0, 0, 255);
				}
			}
		}

		/// <summary>Takes the size of a PNG or JPEG image (its pixels are not decoded here).</summary>
		public bool LoadImage(byte[] data)
		{
			int w, h;
			if (!ImageSize(data, out w, out h)) return false;
			// Resize leaves every pixel at Color32 zero, which is transparent black, whereas
			// Unity's LoadImage fills the texture with the decoded image.
			Resize(w, h);
			return true;
		}

		static bool ImageSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null) return false;
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return true;
			}
			if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return false;
			int i = 2;
			while (i + 9 < d.Length && d[i] == 0xFF)
			{
				byte marker = d[i + 1];
				int length = (d[i + 2] << 8) | d[i + 3];
				if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
				{
					h = (d[i + 5] << 8) | d[i + 6];
					w = (d[i + 7] << 8) | d[i + 8];
					return true;
				}
				i += 2 + length;
			}
			return false;
		}

		/// <summary>The pixels as a PNG file (8-bit RGBA).</summary>
		public byte[] EncodeToPNG()
		{
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
			{
				// PNG rows run top to bottom; the engine's pixel rows run bottom to top.
				for (int y = m_Height - 1; y >= 0; y--)
				{
					z.WriteByte(0);
					for (int x = 0; x < m_Width; x++)
					{
						Color32 c = m_Pixels[y * m_Width + x];
						z.WriteByte(c.r);
						z.WriteByte(c.g);
						z.WriteByte(c.b);
						z.WriteByte(c.a);
					}
				}
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			WriteInt(header, 0, m_Width);
			WriteInt(header, 4, m_Height);
			header[8] = 8;
			header[9] = 6;
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", raw.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void WriteInt(byte[] b, int at, int v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		static uint[] s_Crc;

		static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] head = new byte[8];
			WriteInt(head, 0, data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
			s.Write(head, 0, 8);
			s.Write(data, 0, data.Length);
			if (s_Crc == null)
			{
				s_Crc = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					s_Crc[n] = c;
				}
			}
			uint crc = 0xFFFFFFFFu;
			for (int i = 4; i < 8; i++) crc = s_Crc[(crc ^ head[i]) & 0xFF] ^ (crc >> 8);
			foreach (byte b in data) crc = s_Crc[(crc ^ b) & 0xFF] ^ (crc >> 8);
			byte[] tail = new byte[4];
			WriteInt(tail, 0, (int)(crc ^ 0xFFFFFFFFu));
			s.Write(tail, 0, 4);
		}
	}

	public sealed class RenderTexture : Texture
	{
		/// <summary>
		/// The depth argument is ignored in this stub, unlike Unity, which keeps it as the bit
		/// count of the texture's depth buffer.
		/// </summary>
		public RenderTexture(int width, int height, int depth)
		{
			m_Width = width;
			m_Height = height;
		}

		public static RenderTexture active { get; set; }
	}

	public sealed class Sprite : Object
	{
		internal Texture2D m_Texture;
		internal Rect m_Rect;

		internal Sprite() { }

		public Rect textureRect { get { return m_Rect; } }

		/// <summary>
		/// The pivot and pixelsPerUnit arguments are ignored in this stub, unlike Unity, which
		/// keeps them to place and scale the sprite.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			Sprite sprite = new Sprite();
			sprite.m_Texture = texture;
			sprite.m_Rect = rect;
			return sprite;
		}
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

		internal Shader() { }

		/// <summary>Every shader name is known here: a blank shader of that name.</summary>
		public static Shader Find(string name)
		{
			Shader shader;
			// Unlike Unity, where Find gives null for a shader name it does not have, an unknown
			// name here makes a blank shader, cached by name so that later calls give the same
			// object.
			if (!s_Shaders.TryGetValue(name, out shader))
			{
				shader = new Shader();
				shader.name = name;
				shader.m_IsAsset = true;
				s_Shaders[name] = shader;
			}
			return shader;
		}
	}

	public class Material : Object
	{
		Shader m_Shader;
		readonly Dictionary<string, object> m_Properties = new Dictionary<string, object>();

		public Material(Shader shader) { m_Shader = shader; }

		public Material(Material source)
		{
			if (source == null) throw new ArgumentNullException("source");
			m_Shader = source.m_Shader;
			m_Properties = new Dictionary<string, object>(source.m_Properties);
			name = source.name;
			renderQueue = source.renderQueue;
		}

		public Shader shader
		{
			get { return m_Shader; }
			set { m_Shader = value; }
		}

		public int renderQueue { get; set; }

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return Get("_MainTex", (Texture)null); }
			set { SetTexture("_MainTex", value); }
		}

		T Get<T>(string property, T defaultValue)
		{
			object value;
			return m_Properties.TryGetValue(property, out value) && value is T ? (T)value : defaultValue;
		}

		public Color GetColor(string propertyName) { return Get(propertyName, Color.white); }
		public void SetColor(string propertyName, Color color) { m_Properties[propertyName] = color; }
		public void SetFloat(string propertyName, float value) { m_Properties[propertyName] = value; }
		public void SetTexture(string propertyName, Texture texture) { m_Properties[propertyName] = texture; }
		public void SetTextureOffset(string propertyName, Vector2 offset) { m_Properties[propertyName + "_ST.offset"] = offset; }
		public void SetTextureScale(string propertyName, Vector2 scale) { m_Properties[propertyName + "_ST.scale"] = scale; }
	}

	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		int[] m_Triangles = new int[0];
		Color[] m_Colors = new Color[0];
		Vector3[] m_Normals = new Vector3[0];
		Vector2[] m_Uv = new Vector2[0];

		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set { m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}

		public int[] triangles
		{
			get { return (int[])m_Triangles.Clone(); }
			set { m_Triangles = value == null ? new int[0] : (int[])value.Clone(); }
		}

		public Color[] colors
		{
			get { return (Color[])m_Colors.Clone(); }
			set { m_Colors = value == null ? new Color[0] : (Color[])value.Clone(); }
		}

		public Vector3[] normals
		{
			get { return (Vector3[])m_Normals.Clone(); }
			set { m_Normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])m_Uv.Clone(); }
			set { m_Uv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
		}

		/// <summary>The triangles of the one sub-mesh.</summary>
		public int[] GetTriangles(int submesh) { return triangles; }

		internal Mesh Copy()
		{
			Mesh m = new Mesh();
			m.name = name + " Instance";
			m.m_Vertices = m_Vertices;
			m.m_Triangles = m_Triangles;
			m.m_Colors = m_Colors;
			m.m_Normals = m_Normals;
			m.m_Uv = m_Uv;
			return m;
		}

		internal Bounds LocalBounds()
		{
			if (m_Vertices.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
			Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
			foreach (Vector3 v in m_Vertices) b.Encapsulate(new Bounds(v, Vector3.zero));
			return b;
		}
	}

	public sealed class AudioClip : Object
	{
		internal AudioClip() { }

		/// <summary>Blank clips hold no sound: their length is zero.</summary>
		public float length { get { return 0f; } }
	}

	public sealed class Font : Object
	{
		internal Font() { }
	}

	public sealed class TextAsset : Object
	{
		readonly byte[] m_Bytes;

		internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

		public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
		public byte[] bytes { get { return (byte[])m_Bytes.Clone(); } }
	}

	/// <summary>Stand-in internals: blank placeholder assets.</summary>
	internal static class Assets
	{
		/// <summary>A blank asset of the type (for a scene field or a Resources.Load of art), or
		/// null when the type cannot be made blank.</summary>
		internal static Object Blank(Type type, string name)
		{
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) return null;
			if (type.IsAbstract)
			{
				if (type == typeof(Texture) || type == typeof(Object)) type = typeof(Texture2D);
				else return null;
			}
			Object asset;
			if (type == typeof(Texture2D)) asset = new Texture2D(8, 8);
			else if (type == typeof(Material)) asset = new Material(Shader.Find("Standard"));
			else if (type == typeof(Mesh)) asset = Quad();
			else if (type == typeof(Sprite)) asset = Sprite.Create(new Texture2D(8, 8), new Rect(0f, 0f, 8f, 8f), new Vector2(0.5f, 0.5f), 100f);
			else if (type == typeof(RenderTexture)) asset = new RenderTexture(8, 8, 24);
			else if (type == typeof(Shader)) return Shader.Find(name);
			else if (type == typeof(TextAsset)) asset = new TextAsset(new byte[0]);
			else asset = Serialization.New(type) as Object;
			if (asset == null) return null;
			asset.name = name;
			asset.m_IsAsset = true;
			return asset;
		}

		// A unit quad, so that vertex data can be read and written.
		internal static Mesh Quad()
		{
			Mesh mesh = new Mesh();
			mesh.vertices = new Vector3[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, 0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f) };
			mesh.triangles = new int[] { 0, 1, 2, 1, 0, 3 };
			return mesh;
		}
	}
}
