// Stand-in for the Unity engine API: meshes, renderers, materials, textures (PNG in and out), cameras and lights; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine {
	public class Mesh : Object {
		Vector3[] m_vertices = new Vector3[0], m_normals;
		int[] m_triangles = new int[0];
		Vector2[] m_uv;
		Color[] m_colors;
		internal Component m_owner;
		public Bounds bounds { get; set; }

		static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();
		internal Vector3[] verts => m_vertices;
		internal int[] tris => m_triangles;
		// As in Unity, bounds follow the vertices only on their first assignment, and every triangles assignment.
		public Vector3[] vertices { get => Copy(m_vertices); set { bool first = m_vertices.Length == 0; m_vertices = Copy(value); if (first) RecalculateBounds(); } }
		public int[] triangles { get => Copy(m_triangles); set { m_triangles = Copy(value); RecalculateBounds(); } }
		public Vector3[] normals { get => Copy(m_normals); set => m_normals = Copy(value); }
		public Vector2[] uv { get => Copy(m_uv); set => m_uv = Copy(value); }
		public Color[] colors { get => Copy(m_colors); set => m_colors = Copy(value); }
		public int vertexCount => m_vertices.Length;

		public void RecalculateBounds() {
			if (m_vertices.Length == 0) { bounds = new Bounds(); return; }
			var b = new Bounds(m_vertices[0], Vector3.zero);
			foreach (var v in m_vertices) b.Encapsulate(v);
			bounds = b;
		}

		// Area-weighted vertex normals; a triangle's normal is Cross(b - a, c - a), Unity's clockwise front.
		public void RecalculateNormals() {
			var n = new Vector3[m_vertices.Length];
			for (int i = 0; i + 2 < m_triangles.Length; i += 3) {
				int a = m_triangles[i], b = m_triangles[i + 1], c = m_triangles[i + 2];
				var f = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
				n[a] += f; n[b] += f; n[c] += f;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			m_normals = n;
		}
	}

	public class MeshFilter : Component {
		Mesh m_mesh;
		public Mesh sharedMesh { get => m_mesh; set => m_mesh = value; }
		// Like Unity, the first read after an assignment makes this filter's own copy.
		public Mesh mesh {
			get {
				if (m_mesh == null || m_mesh.m_owner != this) {
					var m = m_mesh == null ? new Mesh() : (Mesh)m_mesh.ShallowCopy();
					m.name = m_mesh == null ? "" : m_mesh.name + " Instance";
					m.m_owner = this;
					m_mesh = m;
				}
				return m_mesh;
			}
			set => m_mesh = value;
		}
	}

	public class Renderer : Component {
		Material m_material;
		public bool enabled { get; set; } = true;
		public bool receiveShadows { get; set; } = true;
		public Material sharedMaterial { get => m_material; set => m_material = value; }
		public Material material {
			get {
				if (m_material == null || m_material.m_owner != this) {
					var src = m_material ?? new Material(Shader.Find("Diffuse")) { name = "Default-Material" };
					m_material = new Material(src) { name = src.name + " (Instance)", m_owner = this };
				}
				return m_material;
			}
			set => m_material = value;
		}
		public Bounds bounds {
			get {
				var m = this is SkinnedMeshRenderer s ? s.sharedMesh : GetComponent<MeshFilter>()?.sharedMesh;
				return Engine.WorldBounds(transform, m);
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer {
		public Mesh sharedMesh { get; set; }
		/// <summary>
		/// The weight is ignored in this stub; Unity stores it and deforms the skinned mesh by it.
		/// </summary>
		public void SetBlendShapeWeight(int index, float value) { }
	}

	public class Shader : Object {
		static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
		/// <summary>
		/// Any name gives a shader in this stub, made on first request and reused after that; Unity
		/// returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) {
			if (!s_shaders.TryGetValue(name, out var s)) s_shaders[name] = s = new Shader { name = name };
			return s;
		}
	}

	public class Material : Object {
		internal Renderer m_owner;
		Dictionary<string, float> m_floats = new Dictionary<string, float>();
		Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }
		public Vector2 mainTextureOffset { get; set; }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) {
			shader = source.shader; mainTexture = source.mainTexture; mainTextureOffset = source.mainTextureOffset;
			m_floats = new Dictionary<string, float>(source.m_floats);
			m_colors = new Dictionary<string, Color>(source.m_colors);
			name = source.name;
		}
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public void SetFloat(string propertyName, float value) => m_floats[propertyName] = value;
		public float GetFloat(string propertyName) => m_floats.TryGetValue(propertyName, out var v) ? v : 0;
		public void SetColor(string propertyName, Color value) => m_colors[propertyName] = value;
		public Color GetColor(string propertyName) => m_colors.TryGetValue(propertyName, out var v) ? v : Color.white;
	}

	public class Texture : Object {
		public int width { get; internal set; }
		public int height { get; internal set; }
	}

	public class RenderTexture : Texture {
		internal Color[] m_pixels;
		public static RenderTexture active { get; set; }
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; m_pixels = new Color[width * height]; }
	}

	public class Texture2D : Texture {
		Color[] m_pixels;
		public Texture2D(int width, int height) { this.width = width; this.height = height; m_pixels = new Color[width * height]; }

		public Color GetPixel(int x, int y) => m_pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) m_pixels[y * width + x] = color; }
		public Color[] GetPixels() => (Color[])m_pixels.Clone();
		public void SetPixels(Color[] colors) => Array.Copy(colors, m_pixels, m_pixels.Length);
		/// <summary>
		/// Does nothing here, as pixels are read straight from the array; Unity uploads the changed
		/// pixels to the GPU.
		/// </summary>
		public void Apply() { }
		public Color GetPixelBilinear(float u, float v) {
			float x = u * width - 0.5f, y = v * height - 0.5f, fx = Mathf.Floor(x), fy = Mathf.Floor(y);
			int ix = (int)fx, iy = (int)fy;
			float tx = x - fx, ty = y - fy;
			return Color.Lerp(Color.Lerp(GetPixel(ix, iy), GetPixel(ix + 1, iy), tx), Color.Lerp(GetPixel(ix, iy + 1), GetPixel(ix + 1, iy + 1), tx), ty);
		}
		/// <summary>
		/// Pixels outside the active render texture, or all pixels when none is active, come out
		/// black in this stub; Unity reads from the screen when no render texture is active.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) {
			var rt = RenderTexture.active;
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++) {
					int sx = (int)source.x + x, sy = (int)source.y + y;
					bool inside = rt != null && sx >= 0 && sy >= 0 && sx < rt.width && sy < rt.height;
					SetPixel(destX + x, destY + y, inside ? rt.m_pixels[sy * rt.width + sx] : Color.black);
				}
		}

		// PNG rows run top to bottom; texture rows run bottom to top.
		public byte[] EncodeToPNG() {
			var raw = new byte[(width * 4 + 1) * height];
			for (int y = 0, o = 0; y < height; y++) {
				raw[o++] = 0;
				for (int x = 0; x < width; x++) {
					var c = m_pixels[(height - 1 - y) * width + x];
					raw[o++] = B(c.r); raw[o++] = B(c.g); raw[o++] = B(c.b); raw[o++] = B(c.a);
				}
			}
			var z = new MemoryStream();
			using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) zs.Write(raw, 0, raw.Length);
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			var ihdr = new byte[13];
			BE(ihdr, 0, width); BE(ihdr, 4, height);
			ihdr[8] = 8; ihdr[9] = 6;
			Chunk(png, "IHDR", ihdr);
			Chunk(png, "IDAT", z.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		// Reads 8-bit RGB or RGBA PNGs without interlacing, and takes their size.
		public bool LoadImage(byte[] data) {
			if (data == null || data.Length < 8 || data[0] != 137 || data[1] != 80) return false;
			int w = 0, h = 0, type = 0, pos = 8;
			var idat = new MemoryStream();
			while (pos + 8 <= data.Length) {
				int len = (data[pos] << 24) | (data[pos + 1] << 16) | (data[pos + 2] << 8) | data[pos + 3];
				string kind = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
				if (kind == "IHDR") {
					w = RBE(data, pos + 8); h = RBE(data, pos + 12); type = data[pos + 17];
					if (data[pos + 16] != 8 || (type != 2 && type != 6) || data[pos + 20] != 0) return false;
				} else if (kind == "IDAT") idat.Write(data, pos + 8, len);
				else if (kind == "IEND") break;
				pos += 12 + len;
			}
			if (w == 0) return false;
			int bpp = type == 6 ? 4 : 3, stride = w * bpp;
			var raw = new MemoryStream();
			idat.Position = 0;
			using (var zs = new ZLibStream(idat, CompressionMode.Decompress)) zs.CopyTo(raw);
			var src = raw.ToArray();
			if (src.Length < (stride + 1) * h) return false;
			var prev = new byte[stride];
			var pixels = new Color[w * h];
			for (int y = 0; y < h; y++) {
				int f = src[y * (stride + 1)], o = y * (stride + 1) + 1;
				var cur = new byte[stride];
				for (int i = 0; i < stride; i++) {
					int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
					int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
					int pred = f == 1 ? a : f == 2 ? b : f == 3 ? (a + b) / 2 : f == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0;
					cur[i] = (byte)(src[o + i] + pred);
				}
				for (int x = 0; x < w; x++)
					pixels[(h - 1 - y) * w + x] = new Color(cur[x * bpp] / 255f, cur[x * bpp + 1] / 255f, cur[x * bpp + 2] / 255f, bpp == 4 ? cur[x * bpp + 3] / 255f : 1);
				prev = cur;
			}
			width = w; height = h; m_pixels = pixels;
			return true;
		}

		static byte B(float f) => (byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255);
		static void BE(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
		static int RBE(byte[] b, int o) => (b[o] << 24) | (b[o + 1] << 16) | (b[o + 2] << 8) | b[o + 3];
		static uint[] s_crc;
		static void Chunk(Stream s, string type, byte[] data) {
			if (s_crc == null) {
				s_crc = new uint[256];
				for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1; s_crc[n] = c; }
			}
			var body = new byte[data.Length + 4];
			System.Text.Encoding.ASCII.GetBytes(type, 0, 4, body, 0);
			data.CopyTo(body, 4);
			uint crc = 0xFFFFFFFF;
			foreach (var x in body) crc = s_crc[(crc ^ x) & 0xFF] ^ (crc >> 8);
			var len = new byte[4]; BE(len, 0, data.Length); s.Write(len);
			s.Write(body);
			var cb = new byte[4]; BE(cb, 0, (int)~crc); s.Write(cb);
		}
	}

	public class Camera : Behaviour {
		public Color backgroundColor { get; set; }
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5;
		/// <summary>
		/// Fixed at 60 in this stub; Unity's field of view can also be set.
		/// </summary>
		public float fieldOfView { get; } = 60;
		public float farClipPlane { get; set; } = 1000;
		/// <summary>
		/// Always follows the screen here; Unity also lets the aspect be set.
		/// </summary>
		public float aspect => (float)Screen.width / Screen.height;
		public RenderTexture targetTexture { get; set; }
		/// <summary>
		/// Only clears the target texture to the background colour, and does nothing with no
		/// target; Unity draws the scene into the target or onto the screen.
		/// </summary>
		public void Render() { if (targetTexture != null) Array.Fill(targetTexture.m_pixels, backgroundColor); }

		float HalfHeight(float z) => orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
		public Vector3 ViewportToWorldPoint(Vector3 v) {
			float hh = HalfHeight(v.z), hw = hh * aspect;
			return transform.position + transform.rotation * new Vector3((v.x * 2 - 1) * hw, (v.y * 2 - 1) * hh, v.z);
		}
	}

	public class Light : Behaviour { }

	public static class RenderSettings {
		/// <summary>
		/// Fog is always off and its colour always grey here; in Unity both can be set.
		/// </summary>
		public static bool fog { get; }
		public static Color fogColor { get; } = Color.gray;
		public static float fogDensity { get; set; } = 0.01f;
	}

	public class Font : Object { }
}
