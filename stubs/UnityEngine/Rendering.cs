// Stands in for the Unity engine: cameras, lights, renderers, materials, meshes and effects hold their values; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
	public enum LightShadows { None, Hard, Soft }
	public enum RenderTextureFormat { ARGB32, Default = 7 }

	public partial class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public int cullingMask { get; set; } = -1;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture { get; set; }

		public static Camera[] allCameras => System.Array.FindAll(FindObjectsOfType<Camera>(), c => c.enabled);

		// The first enabled camera tagged MainCamera, else the first enabled camera.
		public static Camera main
		{
			get
			{
				Camera[] all = allCameras;
				foreach (Camera c in all) if (c.CompareTag("MainCamera")) return c;
				// Falling back to the first enabled camera differs from Unity, where main is null
				// when no enabled camera is tagged MainCamera.
				return all.Length > 0 ? all[0] : null;
			}
		}

		public Rect pixelRect
		{
			get
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
				Rect r = rect;
				return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
			}
		}

		public float aspect => pixelRect.height > 0f ? pixelRect.width / pixelRect.height : 1f;

		// Half the view's height and width at distance 1 (perspective) or in world units (orthographic).
		Vector2 half
		{
			get
			{
				float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
				return new Vector2(h * aspect, h);
			}
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 d = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 hv = half;
			float k = orthographic ? 1f : d.z;
			Rect p = pixelRect;
			return new Vector3(p.x + (d.x / (hv.x * k) + 1f) * 0.5f * p.width, p.y + (d.y / (hv.y * k) + 1f) * 0.5f * p.height, d.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Rect p = pixelRect;
			Vector2 hv = half;
			float k = orthographic ? 1f : position.z;
			Vector3 d = new Vector3(((position.x - p.x) / p.width * 2f - 1f) * hv.x * k, ((position.y - p.y) / p.height * 2f - 1f) * hv.y * k, position.z);
			return transform.position + transform.rotation * d;
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 o = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(o, orthographic ? transform.forward : o - transform.position);
		}

		public void RenderDontRestore() { }
	}

	public partial class Light : Behaviour
	{
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
		public LightShadows shadows { get; set; }
		public float shadowStrength { get; set; } = 1f;
		public int cullingMask { get; set; } = -1;
	}

	public static partial class RenderSettings
	{
		public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
	}

	public partial class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_found = new Dictionary<string, Shader>();

		// The same name always gives the same shader.
		public static Shader Find(string name)
		{
			// An unknown name still gives a new shader in this stub, unlike Unity, which returns
			// null for a shader it cannot find.
			if (!s_found.TryGetValue(name, out Shader s)) s_found[name] = s = new Shader { name = name };
			return s;
		}
	}

	public partial class Material : Object
	{
		readonly Dictionary<string, object> m_props;
		public Shader shader { get; set; }

		public Material(Shader shader) { this.shader = shader; m_props = new Dictionary<string, object>(); name = shader != null ? shader.name : ""; }
		public Material(Material source) { shader = source.shader; m_props = new Dictionary<string, object>(source.m_props); name = source.name; }

		T Get<T>(string n, T def) => m_props.TryGetValue(n, out object v) ? (T)v : def;
		public Color GetColor(string name) => Get(name, default(Color));
		public void SetColor(string name, Color value) => m_props[name] = value;
		public void SetFloat(string name, float value) => m_props[name] = value;
		public Texture GetTexture(string name) => Get<Texture>(name, null);
		public void SetTexture(string name, Texture value) => m_props[name] = value;
		/// <summary>
		/// Nothing in this class writes the offset or scale keys, so these always give zero offset
		/// and unit scale, unlike Unity, which returns the values set for the texture.
		/// </summary>
		public Vector2 GetTextureOffset(string name) => Get(name + "_ST.offset", Vector2.zero);
		public Vector2 GetTextureScale(string name) => Get(name + "_ST.scale", Vector2.one);
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
	}

	public partial class Renderer : Component
	{
		Material[] m_mats = new Material[0];
		[System.NonSerialized] bool m_own;
		public bool enabled { get; set; } = true;
		public bool receiveShadows { get; set; } = true;
		public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

		// As in the engine, the first read of material(s) gives this renderer its own copies of the shared ones (a copy made by Instantiate shares them again).
		void Own()
		{
			if (m_own) return;
			for (int i = 0; i < m_mats.Length; i++) if (m_mats[i] != null) m_mats[i] = new Material(m_mats[i]);
			m_own = true;
		}

		public Material[] materials { get { Own(); return (Material[])m_mats.Clone(); } set { m_mats = value ?? new Material[0]; m_own = true; } }
		public Material material { get { Own(); return m_mats.Length > 0 ? m_mats[0] : null; } set { m_mats = new[] { value }; m_own = true; } }
	}

	public partial class MeshRenderer : Renderer { }

	public partial class LineRenderer : Renderer
	{
		Vector3[] m_points = new Vector3[0];
		public int positionCount { get => m_points.Length; set => System.Array.Resize(ref m_points, value); }
		public void SetVertexCount(int count) => positionCount = count;
		public void SetPosition(int index, Vector3 position) => m_points[index] = position;
		/// <summary>
		/// Both widths are dropped here, unlike Unity, which sets the line's start and end widths.
		/// </summary>
		public void SetWidth(float start, float end) { }
	}

	public partial class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public int[] triangles { get; set; } = new int[0];
		public Color32[] colors32 { get; set; } = new Color32[0];

		public void Clear() { vertices = normals = new Vector3[0]; triangles = new int[0]; colors32 = new Color32[0]; }

		// Each vertex normal is the normalized sum of its triangles' area-weighted face normals.
		public void RecalculateNormals()
		{
			Vector3[] v = vertices, n = new Vector3[v.Length];
			int[] t = triangles;
			for (int i = 0; i + 2 < t.Length; i += 3)
			{
				Vector3 f = Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]);
				n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			normals = n;
		}
	}

	public partial class MeshFilter : Component
	{
		Mesh m_mesh;
		public Mesh mesh { get => m_mesh ??= new Mesh(); set => m_mesh = value; }
	}

	public partial class RenderTexture : Texture
	{
		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public bool useMipMap { get; set; }

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default)
		{
			this.width = width; this.height = height; this.depth = depth; this.format = format;
		}
	}

	public partial class MovieTexture : Texture
	{
		float m_at;
		bool m_playing;
		public bool loop { get; set; }
		public float duration { get; set; }
		public bool isPlaying => m_playing && (loop || Time.time - m_at < duration);
		public void Play() { if (!isPlaying) m_at = Time.time; m_playing = true; }
	}

	public static partial class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}

	public static partial class GUILayout
	{
		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		public static void Label(string text) { }
		public static void Space(float pixels) { }
		/// <summary>
		/// Always false in this stub, unlike Unity, which returns true on the frame the button is
		/// clicked.
		/// </summary>
		public static bool Button(string text) => false;
	}

	public partial class ParticleEmitter : Component
	{
		public void ClearParticles() { }
	}

	// Particles are counted, not simulated: emissionRate per second for as long as the system emits, each living startLifetime.
	public partial class ParticleSystem : Component
	{
		[System.NonSerialized] float m_play = float.NaN, m_stop = float.NaN, m_clear = float.NegativeInfinity;
		public float duration { get; set; } = 5f;
		public bool loop { get; set; } = true;
		public float startLifetime { get; set; } = 5f;
		public int maxParticles { get; set; } = 1000;
		public float emissionRate { get; set; } = 10f;
		public bool enableEmission { get; set; } = true;

		float now => Time.time;
		public bool isPlaying => !float.IsNaN(m_play) && float.IsNaN(m_stop) && (loop || now - m_play < duration);
		public bool isStopped => !isPlaying && particleCount == 0;
		public float time => float.IsNaN(m_play) ? 0f : loop ? (now - m_play) % duration : Mathf.Min(now - m_play, duration);

		public int particleCount
		{
			get
			{
				if (float.IsNaN(m_play) || !enableEmission) return 0;
				float end = float.IsNaN(m_stop) ? now : m_stop;
				if (!loop) end = Mathf.Min(end, m_play + duration);
				float from = Mathf.Max(m_play, m_clear, now - startLifetime);
				return Mathf.Min(maxParticles, Mathf.FloorToInt(Mathf.Max(0f, end - from) * emissionRate));
			}
		}

		public void Play() { if (!isPlaying) { m_play = now; m_stop = float.NaN; } }
		public void Stop() { if (isPlaying) m_stop = now; }
		public void Clear() => m_clear = now;
	}
}
