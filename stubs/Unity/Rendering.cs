// Stand-in for Unity's rendering types as plain data (nothing is drawn): Renderer, SpriteRenderer, Sprite, Texture(2D), Material, Shader,
// MeshRenderer, Light, Camera, Screen, RenderSettings, GUI/GUIStyle, UnityEngine.Rendering and UnityEngine.UI.Image, after Unity's public docs.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();
		/// <summary>
		/// Any name gives a shader here, made once and then reused for that name, whereas Unity's
		/// Shader.Find returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name)
		{
			if (!_shaders.TryGetValue(name, out Shader s)) _shaders[name] = s = new Shader { name = name };
			return s;
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> _props = new Dictionary<string, object>();
		public Shader shader { get; set; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
		public Material(Material source) { shader = source.shader; name = source.name; foreach (var kv in source._props) _props[kv.Key] = kv.Value; }
		internal Material() { }
		public void SetColor(string n, Color c) { _props[n] = c; }
		public Color GetColor(string n) => _props.TryGetValue(n, out object v) && v is Color c ? c : Color.white;
		public void SetTexture(string n, Texture t) { _props[n] = t; }
		public Texture GetTexture(string n) => _props.TryGetValue(n, out object v) ? v as Texture : null;
		public void SetTextureOffset(string n, Vector2 v) { _props[n + "_ST_offset"] = v; }
		public Vector2 GetTextureOffset(string n) => _props.TryGetValue(n + "_ST_offset", out object v) ? (Vector2)v : Vector2.zero;
		public void SetTextureScale(string n, Vector2 v) { _props[n + "_ST_scale"] = v; }
	}

	public class Texture : Object
	{
		internal int _width, _height;
		public virtual int width { get { return _width; } set { _width = value; } }
		public virtual int height { get { return _height; } set { _height = value; } }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	// Pixels kept in memory (SetPixel/GetPixel/Apply are real on that buffer).
	public class Texture2D : Texture
	{
		Color[] _pixels;
		public TextureFormat format { get; private set; }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		/// <summary>
		/// The mipChain argument is ignored: only the one full-size pixel buffer exists, while
		/// Unity also builds the smaller mipmap levels when it is true.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipChain)
		{
			_width = width; _height = height; this.format = format;
			_pixels = new Color[Math.Max(0, width * height)];
		}
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < _width && y < _height) _pixels[y * _width + x] = c; }
		public Color32[] GetPixels32() { Color32[] r = new Color32[_pixels.Length]; for (int i = 0; i < r.Length; i++) r[i] = _pixels[i]; return r; }
		public void SetPixels32(Color32[] colors) { for (int i = 0; i < Math.Min(colors.Length, _pixels.Length); i++) _pixels[i] = colors[i]; }
		/// <summary>
		/// Does nothing here, since SetPixel and GetPixels32 already share the same in-memory
		/// buffer; in Unity, Apply uploads the changed pixels to the GPU.
		/// </summary>
		public void Apply() { }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; internal set; }
		public Rect rect { get; internal set; }
		public Vector2 pivot { get; internal set; }
		public float pixelsPerUnit { get; internal set; } = 100f;
		public Bounds bounds => new Bounds(new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0f), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
			=> new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
	}

	public class Renderer : Component
	{
		internal bool _enabled = true;
		Material _material;
		public bool enabled { get { return _enabled; } set { _enabled = value; } }
		// .material hands out this renderer's own copy of the shared material, as in Unity.
		public Material sharedMaterial { get; set; }
		public Material material
		{
			get
			{
				if (_material == null) { _material = sharedMaterial != null ? new Material(sharedMaterial) : new Material(Shader.Find("Sprites/Default")); sharedMaterial = _material; }
				return _material;
			}
			set { _material = value; sharedMaterial = value; }
		}
		public string sortingLayerName { get { return SortingLayer.IDToName(sortingLayerID); } set { sortingLayerID = SortingLayer.NameToID(value); } }
		public int sortingLayerID { get; set; }
		public int sortingOrder { get; set; }
		public UnityEngine.Rendering.ShadowCastingMode shadowCastingMode { get; set; } = UnityEngine.Rendering.ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;
		public UnityEngine.Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; } = UnityEngine.Rendering.ReflectionProbeUsage.BlendProbes;
		public UnityEngine.Rendering.LightProbeUsage lightProbeUsage { get; set; } = UnityEngine.Rendering.LightProbeUsage.BlendProbes;
		public bool useLightProbes { get { return lightProbeUsage != UnityEngine.Rendering.LightProbeUsage.Off; } set { lightProbeUsage = value ? UnityEngine.Rendering.LightProbeUsage.BlendProbes : UnityEngine.Rendering.LightProbeUsage.Off; } }
		// World bounds from the transform (unit square scaled), or the sprite's size for sprite renderers.
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.Scale(transform.lossyScale, Vector3.one));
	}

	// Sorting layers by name; ids are handed out as names are first seen ("Default" is 0).
	public struct SortingLayer
	{
		static readonly List<string> _names = new List<string> { "Default" };
		public static int NameToID(string name)
		{
			if (string.IsNullOrEmpty(name)) return 0;
			int i = _names.IndexOf(name);
			// A name not seen before is added as a new layer with the next id, while in Unity
			// sorting layers come only from the project settings and are never added by this call.
			if (i < 0) { _names.Add(name); i = _names.Count - 1; }
			return i;
		}
		public static string IDToName(int id) => id >= 0 && id < _names.Count ? _names[id] : "";
	}

	public class SpriteRenderer : Renderer
	{
		Vector2 _size = Vector2.one;
		bool _sizeSet;
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public Vector2 size
		{
			get { return _sizeSet || sprite == null ? _size : new Vector2(sprite.rect.width / sprite.pixelsPerUnit, sprite.rect.height / sprite.pixelsPerUnit); }
			set { _size = value; _sizeSet = true; }
		}
		public override Bounds bounds { get { Vector2 s = size; return new Bounds(transform.position, Vector3.Scale(transform.lossyScale, new Vector3(s.x, s.y, 0f))); } }
	}

	public class MeshRenderer : Renderer { }

	public class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
		public float spotAngle { get; set; } = 30f;
		public int cullingMask { get; set; } = -1;
	}

	// Orthographic camera maths over the Screen size.
	public class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				foreach (GameObject go in Engine.SceneObjects())
					if (go.activeInHierarchy && go.CompareTag("MainCamera")) { Camera c = go.GetComponent<Camera>(); if (c != null && c.enabled) return c; }
				return null;
			}
		}
		public float orthographicSize { get; set; } = 5f;
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float u = Screen.height == 0 ? 0f : 2f * orthographicSize / Screen.height;
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * u, c.y + (p.y - Screen.height / 2f) * u, c.z + p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			float u = orthographicSize == 0f ? 0f : Screen.height / (2f * orthographicSize);
			Vector3 c = transform.position;
			return new Vector3((p.x - c.x) * u + Screen.width / 2f, (p.y - c.y) * u + Screen.height / 2f, p.z - c.z);
		}
	}

	public struct Resolution
	{
		public int width, height, refreshRate;
		public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static bool fullScreen { get; set; }
		/// <summary>
		/// Always 1920 x 1080 at 60 Hz here, whatever SetResolution was given, while Unity reports
		/// the display's actual current mode.
		/// </summary>
		public static Resolution currentResolution => new Resolution { width = 1920, height = 1080, refreshRate = 60 };
		// The display modes offered, smallest first (the last is the display's own).
		public static Resolution[] resolutions => new[]
		{
			new Resolution { width = 1280, height = 720, refreshRate = 60 },
			new Resolution { width = 1600, height = 900, refreshRate = 60 },
			new Resolution { width = 1920, height = 1080, refreshRate = 60 },
		};
		/// <summary>
		/// The new size shows in width and height at once here, while Unity applies a resolution
		/// change only at the end of the current frame.
		/// </summary>
		public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
		internal static void Reset() { width = 1920; height = 1080; fullScreen = false; }
	}

	public static class RenderSettings
	{
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
	}

	public class GUIStyle
	{
		public int fontSize { get; set; }
		public TextAnchor alignment { get; set; }
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public GUIStyle() { }
	}
	public class GUIStyleState { public Color textColor { get; set; } = Color.black; }

	// Immediate-mode GUI: nothing is drawn; the labels this frame's OnGUI calls drew are kept (the player loop empties
	// the list before them).
	public static class GUI
	{
		public static readonly List<string> labels = new List<string>();
		public static void Label(Rect position, string text, GUIStyle style) { labels.Add(text); }
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
	public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1, BlendProbesAndSkybox = 2, Simple = 3 }
	public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2 }
}

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		public Color color { get; set; } = Color.white;
		public RectTransform rectTransform => transform as RectTransform;
	}
	public class Image : Graphic
	{
		public float fillAmount { get; set; } = 1f;
	}
}

namespace UnityEngine.Tilemaps { internal static class NamespaceMarker { } }
namespace UnityEngine.Events { internal static class NamespaceMarker { } }
namespace UnityEngine.Assertions { internal static class NamespaceMarker { } }
