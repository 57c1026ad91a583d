// A plain stand-in for Unity's scene loading, Resources, PlayerPrefs and Application (not Unity
// itself). Scenes are built by builders the host registers; Resources serves registered objects and
// the text files of the build's Resources folder; PlayerPrefs keeps its keys in a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
  public class AsyncOperation : YieldInstruction
  {
    internal bool ready;
    internal Action activate;
    public bool isDone { get; internal set; }
    public float progress { get; internal set; }
    public bool allowSceneActivation { get; set; } = true;
    /// <summary>
    /// Handlers added after the operation has finished are never called here; Unity calls a handler
    /// added to an already completed operation at once.
    /// </summary>
    public event Action<AsyncOperation> completed;
    internal void Finish()
    {
      activate?.Invoke();
      progress = 1f;
      isDone = true;
      completed?.Invoke(this);
    }
  }

  public class ResourceRequest : AsyncOperation
  {
    internal Object loaded;
    public Object asset => loaded;
  }

  public static class Resources
  {
    internal static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
    static readonly string[] extensions = { ".txt", ".json", ".bytes", ".inputactions" };

    public static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

    public static Object Load(string path) => Load(path, typeof(Object));
    public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
    public static Object Load(string path, Type type)
    {
      if (registered.TryGetValue(path, out Object o)) return FromObject(o, type);
      // Only text-like files in the build's folder load, and only as a TextAsset; any other
      // requested type gives null here, while Unity loads every kind of asset placed in a
      // Resources folder.
      foreach (string ext in extensions)
      {
        string file = Path.Combine(Folder, path + ext);
        if (File.Exists(file))
          return type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) } : null;
      }
      return null;
    }

    static Object FromObject(Object o, Type type)
    {
      if (type.IsInstanceOfType(o)) return o;
      if (o is GameObject g && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type);
      return null;
    }

    public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
    public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
    public static ResourceRequest LoadAsync(string path, Type type)
    {
      ResourceRequest r = new ResourceRequest();
      r.activate = () => r.loaded = Load(path, type);
      SceneManagement.SceneManager.Queue(r);
      return r;
    }
  }

  public static class PlayerPrefs
  {
    static Dictionary<string, string> values;
    static string loadedFrom;

    static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

    static Dictionary<string, string> Values
    {
      get
      {
        if (values != null && loadedFrom == FilePath) return values;
        loadedFrom = FilePath;
        values = new Dictionary<string, string>();
        if (File.Exists(loadedFrom))
          foreach (string line in File.ReadAllLines(loadedFrom))
          {
            int tab = line.IndexOf('\t');
            if (tab > 0) values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
          }
        return values;
      }
    }

    static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");
    static string Unescape(string s)
    {
      StringBuilder b = new StringBuilder();
      for (int i = 0; i < s.Length; i++)
      {
        if (s[i] == '\\' && i + 1 < s.Length) { char n = s[++i]; b.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n); }
        else b.Append(s[i]);
      }
      return b.ToString();
    }

    /// <summary>
    /// Every set rewrites the whole file at once, unlike Unity, which keeps changes in memory until
    /// Save or quitting.
    /// </summary>
    static void Set(string key, string typed) { Values[key] = typed; Save(); }
    static string Get(string key, char type) => Values.TryGetValue(key, out string v) && v.Length > 0 && v[0] == type ? v.Substring(1) : null;

    public static void SetInt(string key, int value) => Set(key, "i" + value.ToString(System.Globalization.CultureInfo.InvariantCulture));
    public static void SetFloat(string key, float value) => Set(key, "f" + value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
    public static void SetString(string key, string value) => Set(key, "s" + value);
    public static int GetInt(string key, int defaultValue = 0) => Get(key, 'i') is string v ? int.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : defaultValue;
    public static float GetFloat(string key, float defaultValue = 0f) => Get(key, 'f') is string v ? float.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : defaultValue;
    public static string GetString(string key, string defaultValue = "") => Get(key, 's') ?? defaultValue;
    public static bool HasKey(string key) => Values.ContainsKey(key);
    public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
    public static void Save()
    {
      Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
      File.WriteAllLines(FilePath, Values.Select(kv => Escape(kv.Key) + "\t" + Escape(kv.Value)));
    }
  }

  public enum RuntimePlatform { WindowsPlayer, OSXPlayer, LinuxPlayer, LinuxEditor, Android, IPhonePlayer }

  public static class Application
  {
    static string dataPath;
    /// <summary>Where PlayerPrefs live: the UNITY_PERSISTENT_DATA_PATH environment variable, else a folder in the user's home.</summary>
    public static string persistentDataPath
    {
      get => dataPath ?? Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH")
        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "game");
      // Unity's persistentDataPath is read-only; here it can be set, and a set path wins over the
      // environment variable.
      set => dataPath = value;
    }
    /// <summary>
    /// Fixed to LinuxPlayer whatever the machine, unlike Unity, which reports the platform it runs
    /// on.
    /// </summary>
    public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
    public static int targetFrameRate { get; set; } = -1;
    /// <summary>
    /// Always true here; in the Unity editor it is false outside play mode.
    /// </summary>
    public static bool isPlaying => true;
    public static bool isQuitting { get; internal set; }
    public static void Quit() { isQuitting = true; }
  }
}

namespace UnityEngine.SceneManagement
{
  public enum LoadSceneMode { Single, Additive }

  public struct Scene
  {
    internal readonly int handle;
    internal Scene(int handle) { this.handle = handle; }
    public string name => SceneManager.NameOf(handle);
    public bool isLoaded => SceneManager.loaded.Contains(handle);
    public bool IsValid() => handle != 0 && SceneManager.names.ContainsKey(handle);
    public GameObject[] GetRootGameObjects() { int h = handle; return Engine.gameObjects.Where(g => !Object.IsNull(g) && !g.isAsset && g.transform.parent == null && g.sceneHandle == h).ToArray(); }
    public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
    public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
    public override bool Equals(object o) => o is Scene s && s.handle == handle;
    public override int GetHashCode() => handle;
  }

  public static class SceneManager
  {
    internal const int DontDestroyHandle = -1;
    internal static readonly Dictionary<int, string> names = new Dictionary<int, string> { { DontDestroyHandle, "DontDestroyOnLoad" }, { 1, "Untitled" } };
    internal static readonly List<int> loaded = new List<int> { 1 };
    internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
    static readonly List<AsyncOperation> queue = new List<AsyncOperation>();
    static int active = 1, nextHandle = 2, building;

    internal static int CurrentHandleForNewObjects => building != 0 ? building : active;
    internal static string NameOf(int h) => names.TryGetValue(h, out string n) ? n : "";

    public static int sceneCount => loaded.Count;
    public static event Action<Scene, LoadSceneMode> sceneLoaded;
    public static Scene GetActiveScene() => new Scene(active);
    public static bool SetActiveScene(Scene s) { if (!loaded.Contains(s.handle)) return false; active = s.handle; return true; }
    public static Scene GetSceneByName(string n) => new Scene(loaded.FirstOrDefault(h => names[h] == n));
    public static Scene GetSceneAt(int i) => new Scene(loaded[i]);

    internal static void ResetAll()
    {
      queue.Clear(); builders.Clear(); loaded.Clear(); loaded.Add(1);
      names.Clear(); names[DontDestroyHandle] = "DontDestroyOnLoad"; names[1] = "Untitled";
      active = 1; building = 0;
    }

    internal static void Queue(AsyncOperation op) => queue.Add(op);

    /// <summary>
    /// The scene is built and sceneLoaded raised before this returns, unlike Unity, which finishes
    /// LoadScene in the next frame.
    /// </summary>
    public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Build(sceneName, mode);

    public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
    {
      AsyncOperation op = new AsyncOperation();
      op.activate = () => Build(sceneName, mode);
      queue.Add(op);
      return op;
    }

    public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
    public static AsyncOperation UnloadSceneAsync(Scene scene)
    {
      if (!loaded.Contains(scene.handle) || loaded.Count == 1) return null;
      AsyncOperation op = new AsyncOperation();
      op.activate = () => Unload(scene.handle);
      queue.Add(op);
      return op;
    }

    /// <summary>One operation a frame: it is ready on the frame after it was asked for, and finishes
    /// then, or holds at 0.9 while allowSceneActivation is false. Later ones wait for it.</summary>
    internal static void Progress()
    {
      if (queue.Count == 0) return;
      AsyncOperation op = queue[0];
      if (!op.ready) { op.ready = true; op.progress = 0.9f; return; }
      if (!op.allowSceneActivation) return;
      queue.RemoveAt(0);
      op.Finish();
    }

    static void Unload(int handle)
    {
      foreach (GameObject g in new Scene(handle).GetRootGameObjects()) Engine.DestroyNow(g);
      loaded.Remove(handle);
      if (active == handle) active = loaded.FirstOrDefault(h => h != DontDestroyHandle);
    }

    static void Build(string sceneName, LoadSceneMode mode)
    {
      if (mode == LoadSceneMode.Single)
        foreach (int h in loaded.ToArray()) Unload(h);
      int handle = nextHandle++;
      names[handle] = sceneName;
      loaded.Add(handle);
      if (mode == LoadSceneMode.Single) active = handle;
      int outer = building;
      building = handle;
      Engine.deferAwake++;
      try
      {
        // A name without a builder still gives an empty loaded scene, unlike Unity, which logs an
        // error and loads nothing for a scene not in the build.
        if (builders.TryGetValue(sceneName, out Action b)) b();
      }
      finally
      {
        building = outer;
        Engine.EndDeferred();
      }
      sceneLoaded?.Invoke(new Scene(handle), mode);
    }
  }
}
