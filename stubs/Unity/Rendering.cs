// A plain stand-in for Unity's rendering side (not Unity itself): renderers, materials, textures,
// sprites, particle systems, cameras, Screen, QualitySettings and RenderSettings are value holders.
// Nothing is drawn; a camera's projection between world and screen is computed as Unity computes it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
  public class Shader : Object
  {
    /// <summary>The shader of that name (every name is found: the stand-in draws nothing).</summary>
    public static Shader Find(string name) => new Shader { name = name };
  }

  public class Texture : Object
  {
    [SerializeField] internal int texWidth, texHeight;
    public virtual int width { get => texWidth; set => texWidth = value; }
    public virtual int height { get => texHeight; set => texHeight = value; }
  }

  public class Texture2D : Texture
  {
    public Texture2D(int width, int height) { texWidth = width; texHeight = height; }
  }

  public class Sprite : Object
  {
    [SerializeField] Texture2D tex;
    [SerializeField] Rect area;
    [SerializeField] Vector2 pivotPoint;
    [SerializeField] float unitPixels = 100f;

    public Texture2D texture => tex;
    public Rect rect => area;
    /// <summary>The pivot in pixels from the rect's corner.</summary>
    public Vector2 pivot => pivotPoint;
    /// <summary>The area on the texture; the stand-in packs no atlases, so it is the rect.</summary>
    public Rect textureRect => area;
    /// <summary>Pixels per world unit.</summary>
    public float pixelsPerUnit => unitPixels;

    /// <summary>A sprite on a part of a texture; <paramref name="pivot"/> is relative (0..1) to the rect, as in Unity.</summary>
    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
    {
      return new Sprite { tex = texture, area = rect, pivotPoint = new Vector2(pivot.x * rect.width, pivot.y * rect.height), unitPixels = pixelsPerUnit, name = texture != null ? texture.name : "" };
    }
  }

  /// <summary>A material: its shader and its named colour, float, texture and offset properties.</summary>
  public class Material : Object
  {
    readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
    readonly Dictionary<string, float> floats = new Dictionary<string, float>();
    readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
    readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

    public Shader shader { get; set; }

    /// <summary>A new material; its main colour starts white, as shaders' "_Color" does.</summary>
    public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; colors["_Color"] = Color.white; }
    /// <summary>A copy of the material with all its properties.</summary>
    public Material(Material source)
    {
      shader = source.shader;
      name = source.name;
      foreach (var p in source.colors) colors[p.Key] = p.Value;
      foreach (var p in source.floats) floats[p.Key] = p.Value;
      foreach (var p in source.textures) textures[p.Key] = p.Value;
      foreach (var p in source.offsets) offsets[p.Key] = p.Value;
    }

    /// <summary>The "_Color" property.</summary>
    public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
    /// <summary>The "_MainTex" texture.</summary>
    public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
    /// <summary>The "_MainTex" texture's offset.</summary>
    public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }

    public void SetColor(string name, Color value) => colors[name] = value;
    public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : new Color(0, 0, 0, 0);
    public void SetFloat(string name, float value) => floats[name] = value;
    public float GetFloat(string name) => floats.TryGetValue(name, out float f) ? f : 0f;
    public void SetTexture(string name, Texture value) => textures[name] = value;
    public Texture GetTexture(string name) => textures.TryGetValue(name, out Texture t) ? t : null;
    public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
    public Vector2 GetTextureOffset(string name) => offsets.TryGetValue(name, out Vector2 v) ? v : default;
  }

  /// <summary>
  /// Draws nothing; keeps whether it is enabled, its materials and its sorting layer. As in Unity,
  /// material/materials give this renderer its own copies of shared materials on first access.
  /// </summary>
  public class Renderer : Component
  {
    [SerializeField] bool m_Enabled = true;
    [SerializeField] Material[] m_Materials = new Material[0];
    [SerializeField] string m_SortingLayerName = "Default";
    readonly HashSet<Material> owned = new HashSet<Material>();

    public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    public string sortingLayerName { get => m_SortingLayerName; set => m_SortingLayerName = value; }

    public Material sharedMaterial
    {
      get => m_Materials.Length > 0 ? m_Materials[0] : null;
      set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
    }
    public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])(value ?? new Material[0]).Clone(); }

    public Material material
    {
      get { Own(); return sharedMaterial; }
      set { sharedMaterial = value; if (value != null) owned.Add(value); }
    }
    public Material[] materials
    {
      get { Own(); return sharedMaterials; }
      set { sharedMaterials = value; foreach (Material m in m_Materials) if (m != null) owned.Add(m); }
    }

    void Own()
    {
      for (int i = 0; i < m_Materials.Length; i++)
      {
        Material m = m_Materials[i];
        if (m == null || owned.Contains(m)) continue;
        Material copy = new Material(m) { name = m.name + " (Instance)" };
        owned.Add(copy);
        m_Materials[i] = copy;
      }
    }
  }

  public class MeshRenderer : Renderer { }
  public class SkinnedMeshRenderer : Renderer { }

  public class SpriteRenderer : Renderer
  {
    public Sprite sprite;
    public Color color = Color.white;
    public bool flipX;
  }

  public class TrailRenderer : Renderer
  {
    /// <summary>How long a point of the trail lasts, in seconds.</summary>
    public float time = 5f;
    public float startWidth = 1f;
  }

  // ---- particles ----

  public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
  public enum ParticleSystemGradientMode { Color, Gradient, TwoGradients, TwoColors, RandomColor }

  /// <summary>A particle system: its module values are kept; no particle is simulated or drawn.</summary>
  public class ParticleSystem : Component
  {
    [SerializeField] MinMaxCurve m_StartSize = 1f;
    [SerializeField] MinMaxCurve m_StartSpeed = 5f;
    [SerializeField] MinMaxGradient m_StartColor = Color.white;
    [SerializeField] bool m_EmissionEnabled = true;
    [SerializeField] MinMaxCurve m_RateOverTime = 10f;

    public MainModule main => new MainModule(this);
    public EmissionModule emission => new EmissionModule(this);

    /// <summary>Starts the system (and its children's when <paramref name="withChildren"/>); nothing is simulated.</summary>
    public void Play(bool withChildren = true) { }
    public void Stop(bool withChildren = true) { }
    /// <summary>Emits <paramref name="count"/> particles at once; the stand-in keeps no particles.</summary>
    public void Emit(int count) { }

    [Serializable]
    public struct MinMaxCurve
    {
      [SerializeField] ParticleSystemCurveMode m_Mode;
      [SerializeField] float m_ConstantMin, m_ConstantMax;

      public MinMaxCurve(float constant) { m_Mode = ParticleSystemCurveMode.Constant; m_ConstantMin = 0f; m_ConstantMax = constant; }
      public MinMaxCurve(float min, float max) { m_Mode = ParticleSystemCurveMode.TwoConstants; m_ConstantMin = min; m_ConstantMax = max; }
      public ParticleSystemCurveMode mode { get => m_Mode; set => m_Mode = value; }
      public float constant { get => m_ConstantMax; set => m_ConstantMax = value; }
      public float constantMax { get => m_ConstantMax; set => m_ConstantMax = value; }
      public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
    }

    [Serializable]
    public struct MinMaxGradient
    {
      [SerializeField] ParticleSystemGradientMode m_Mode;
      [SerializeField] Color m_ColorMin, m_ColorMax;

      public MinMaxGradient(Color color) { m_Mode = ParticleSystemGradientMode.Color; m_ColorMin = Color.black; m_ColorMax = color; }
      public ParticleSystemGradientMode mode { get => m_Mode; set => m_Mode = value; }
      public Color color { get => m_ColorMax; set => m_ColorMax = value; }
      public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
    }

    /// <summary>The main module: a view on the system's values, as in Unity (setting a copy sets the system).</summary>
    public struct MainModule
    {
      readonly ParticleSystem ps;
      internal MainModule(ParticleSystem ps) { this.ps = ps; }
      public MinMaxGradient startColor { get => ps.m_StartColor; set => ps.m_StartColor = value; }
      public MinMaxCurve startSpeed { get => ps.m_StartSpeed; set => ps.m_StartSpeed = value; }
      /// <summary>For a constant start size, the constant itself.</summary>
      public float startSizeMultiplier { get => ps.m_StartSize.constantMax; set => ps.m_StartSize.constantMax = value; }
      /// <summary>For a constant start speed, the constant itself.</summary>
      public float startSpeedMultiplier { get => ps.m_StartSpeed.constantMax; set => ps.m_StartSpeed.constantMax = value; }
    }

    /// <summary>The emission module: a view on the system's values.</summary>
    public struct EmissionModule
    {
      readonly ParticleSystem ps;
      internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
      public bool enabled { get => ps.m_EmissionEnabled; set => ps.m_EmissionEnabled = value; }
      public MinMaxCurve rateOverTime { get => ps.m_RateOverTime; set => ps.m_RateOverTime = value; }
    }
  }

  // ---- cameras and the screen ----

  /// <summary>A camera: keeps its settings; projects between world and screen with a standard perspective (or orthographic) projection.</summary>
  public class Camera : Behaviour
  {
    public float fieldOfView = 60f;
    public bool orthographic;
    public float orthographicSize = 5f;
    public float depth;
    /// <summary>The viewport rect, normalised (0..1) on the screen.</summary>
    public Rect rect = new Rect(0f, 0f, 1f, 1f);

    /// <summary>The first enabled camera tagged "MainCamera" on an active object.</summary>
    public static Camera main => Engine.components.OfType<Camera>().FirstOrDefault(c => !IsNull(c) && !c.gameObject.isAsset
      && c.enabled && c.gameObject.activeInHierarchy && c.CompareTag("MainCamera"));

    public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);
    public float aspect => pixelRect.height > 0 ? pixelRect.width / pixelRect.height : 1f;

    /// <summary>Screen pixels (x, y) and the distance in front of the camera (z).</summary>
    public Vector3 WorldToScreenPoint(Vector3 position)
    {
      Vector3 v = WorldToViewportPoint(position);
      Rect p = pixelRect;
      return new Vector3(p.x + v.x * p.width, p.y + v.y * p.height, v.z);
    }

    /// <summary>The world point at screen pixels (x, y), z units in front of the camera.</summary>
    public Vector3 ScreenToWorldPoint(Vector3 position)
    {
      Rect p = pixelRect;
      return ViewportToWorldPoint(new Vector3(p.width > 0 ? (position.x - p.x) / p.width : 0f, p.height > 0 ? (position.y - p.y) / p.height : 0f, position.z));
    }

    /// <summary>Viewport coordinates (0..1 across the camera's rect) and the distance in front of the camera (z).</summary>
    public Vector3 WorldToViewportPoint(Vector3 position)
    {
      Vector3 local = transform.InverseTransformPoint(position);
      float halfH = HalfHeight(local.z), halfW = halfH * aspect;
      if (halfH == 0f) return new Vector3(0.5f, 0.5f, local.z);
      return new Vector3(0.5f + 0.5f * local.x / halfW, 0.5f + 0.5f * local.y / halfH, local.z);
    }

    public Vector3 ViewportToWorldPoint(Vector3 position)
    {
      float halfH = HalfHeight(position.z), halfW = halfH * aspect;
      return transform.TransformPoint(new Vector3((position.x * 2f - 1f) * halfW, (position.y * 2f - 1f) * halfH, position.z));
    }

    /// <summary>Half the view's height at distance z: tan(fov / 2) · z in perspective, the size in orthographic.</summary>
    float HalfHeight(float z) => orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
  }

  public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

  /// <summary>The values Screen.sleepTimeout takes besides a number of seconds.</summary>
  public static class SleepTimeout
  {
    public const int NeverSleep = -1;
  }

  /// <summary>The screen: its size and mode are plain values the host or SetResolution change.</summary>
  public static class Screen
  {
    static readonly Resolution desktop = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
    static FullScreenMode mode;

    public static int width { get; set; }
    public static int height { get; set; }
    public static float dpi { get; set; }
    public static int sleepTimeout { get; set; }
    public static bool fullScreen { get => mode != FullScreenMode.Windowed; set => mode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
    /// <summary>The display's own mode (the desktop's).</summary>
    public static Resolution currentResolution => desktop;
    /// <summary>The full-screen modes the display supports.</summary>
    public static Resolution[] resolutions => new[] { (1280, 720), (1366, 768), (1600, 900), (1920, 1080) }
      .Select(r => new Resolution { width = r.Item1, height = r.Item2, refreshRate = 60 }).ToArray();

    public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
    public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
    {
      Screen.width = width;
      Screen.height = height;
      mode = fullscreenMode;
    }

    internal static void Clear()
    {
      width = desktop.width; height = desktop.height; dpi = 96f; sleepTimeout = -2; mode = FullScreenMode.FullScreenWindow;
    }

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Hook()
    {
      Clear();
      UnityHost.ResetParts += Clear;
      UnityHost.ResetParts += QualitySettings.Clear;
      UnityHost.ResetParts += RenderSettings.Clear;
    }
  }

  public static class QualitySettings
  {
    public static int vSyncCount { get; set; } = 1;
    public static int antiAliasing { get; set; }
    internal static void Clear() { vSyncCount = 1; antiAliasing = 0; }
  }

  public static class RenderSettings
  {
    public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
    internal static void Clear() { fogColor = new Color(0.5f, 0.5f, 0.5f, 1f); }
  }
}
