// Stand-in for the Unity engine (UnityEngine): plain replacement so the game's scripts run without Unity.
// Rendering: renderers, materials, shaders, textures, sprites, meshes, the orthographic camera and
// particle systems. Nothing is drawn; the state is kept so scripts and the start program can read it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		bool m_Enabled = true;
		Material m_Material;
		[NonSerialized] bool ownsMaterial;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		// As in Unity: set assigns the (shared) material; the first get after that gives this renderer
		// its own copy of it, and later gets return that copy. A clone shares the original's material
		// until it reads .material itself.
		public Material material
		{
			get
			{
				if (!ownsMaterial)
				{
					m_Material = m_Material != null ? new Material(m_Material) : new Material((Shader)null);
					ownsMaterial = true;
				}
				return m_Material;
			}
			set
			{
				m_Material = value;
				ownsMaterial = false;
			}
		}

		public Bounds bounds
		{
			get
			{
				Vector3 s = Vector3.Mul(LocalSize(), transform.lossyScale);
				return new Bounds(transform.position, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
			}
		}

		internal virtual Vector3 LocalSize() { return Vector3.zero; }
	}

	public class SpriteRenderer : Renderer
	{
		Sprite m_Sprite;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		// 100 pixels per unit.
		internal override Vector3 LocalSize()
		{
			if (m_Sprite == null)
				return Vector3.zero;
			return new Vector3(m_Sprite.rect.width / 100f, m_Sprite.rect.height / 100f, 0f);
		}
	}

	public class MeshRenderer : Renderer
	{
		internal override Vector3 LocalSize()
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			if (filter == null || filter.mesh == null || filter.mesh.vertices == null || filter.mesh.vertices.Length == 0)
				return Vector3.zero;
			Vector3[] v = filter.mesh.vertices;
			Vector3 min = v[0], max = v[0];
			foreach (Vector3 p in v)
			{
				min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
				max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
			}
			return max - min;
		}
	}

	public class MeshFilter : Component
	{
		Mesh m_Mesh;

		public Mesh mesh
		{
			get { return m_Mesh; }
			set { m_Mesh = value; }
		}
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; }
		public int[] triangles { get; set; }
		public Vector2[] uv { get; set; }
		public Vector2[] uv2 { get; set; }

		public void RecalculateNormals() { }
	}

	public class Material : Object
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			name = source.name + " (Instance)";
			shader = source.shader;
			colors = new Dictionary<string, Color>(source.colors);
			floats = new Dictionary<string, float>(source.floats);
			textures = new Dictionary<string, Texture>(source.textures);
		}

		public Shader shader { get; set; }

		public Texture mainTexture
		{
			get { return textures.TryGetValue("_MainTex", out Texture t) ? t : null; }
			set { textures["_MainTex"] = value; }
		}

		public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
		public Color GetColor(string propertyName) { Color c; return colors.TryGetValue(propertyName, out c) ? c : Color.black; }
		public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
		public void SetTexture(string propertyName, Texture texture) { textures[propertyName] = texture; }
	}

	public class Shader : Object
	{
		internal static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

		internal Shader() { }

		public bool isSupported { get { return true; } }

		// One shader per name.
		public static Shader Find(string name)
		{
			if (!found.TryGetValue(name, out Shader s))
			{
				s = new Shader();
				s.name = name;
				found[name] = s;
			}
			return s;
		}
	}

	public class Texture : Object
	{
		internal int w, h;

		public int width { get { return w; } }
		public int height { get { return h; } }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			w = width;
			h = height;
		}
	}

	public class Sprite : Object
	{
		Rect m_Rect;
		Texture2D m_Texture;

		Sprite() { }

		public Rect rect { get { return m_Rect; } }
		public Texture2D texture { get { return m_Texture; } }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { m_Texture = texture, m_Rect = rect };
		}
	}

	// Orthographic only; the screen is Screen.width x Screen.height pixels.
	public class Camera : Behaviour
	{
		float m_OrthographicSize = 5f;

		public float orthographicSize
		{
			get { return m_OrthographicSize; }
			set { m_OrthographicSize = value; }
		}

		float UnitsPerPixel { get { return 2f * m_OrthographicSize / Screen.height; } }

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector3 cam = transform.position;
			return new Vector3(cam.x + (position.x - Screen.width / 2f) * UnitsPerPixel,
				cam.y + (position.y - Screen.height / 2f) * UnitsPerPixel,
				cam.z + position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 cam = transform.position;
			return new Vector3((position.x - cam.x) / UnitsPerPixel + Screen.width / 2f,
				(position.y - cam.y) / UnitsPerPixel + Screen.height / 2f,
				position.z - cam.z);
		}
	}

	// Clear removes particles but does not stop the system, as in Unity.
	// A system that does not loop stops playing once its duration has passed.
	public class ParticleSystem : Component
	{
		public float duration = 1f;
		public bool loop;
		[NonSerialized] bool playing;
		[NonSerialized] double playStart;

		public bool isPlaying { get { return playing && (loop || Engine.Now - playStart < duration); } }

		public void Play() { playing = true; playStart = Engine.Now; }
		public void Stop() { playing = false; }
		public void Clear() { }
	}
}
