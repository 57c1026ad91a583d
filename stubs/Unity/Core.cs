// A plain stand-in for Unity's object model (not Unity itself): Object, GameObject, Component,
// Behaviour, MonoBehaviour, ScriptableObject, the attributes the game uses, and Debug. It keeps
// Unity's null rules, serialized-field defaults, deep-clone Instantiate and end-of-frame Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
  /// <summary>
  /// Stands in for Unity's core object model. Objects count as null once destroyed, and new
  /// components and ScriptableObjects get Unity's serialized-field defaults through Serialization.
  /// Messages such as OnEnable are found by reflection and cached per type, name and argument
  /// count. Scene objects and components are listed in Engine, which also queues destruction, and
  /// the Debug log goes to the console.
  /// </summary>
  [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
  [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
  [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { }
  /// <summary>
  /// Tooltip, Space and Range drop their arguments in this stub, unlike Unity, whose attributes
  /// keep them as fields (tooltip, height, min and max).
  /// </summary>
  [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
  [AttributeUsage(AttributeTargets.Field)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
  [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }

  public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
  public enum Space { World, Self }

  public class Object
  {
    static int nextId = 1;
    readonly int id = nextId++;
    internal bool destroyed;
    internal bool destroyQueued;
    string objectName = "";

    public virtual string name { get => objectName; set => objectName = value; }
    public int GetInstanceID() => id;
    /// <summary>
    /// Gives the short type name, as "Player (GameObject)", where Unity gives the full one, as
    /// "Player (UnityEngine.GameObject)".
    /// </summary>
    public override string ToString() => name + " (" + GetType().Name + ")";
    public override int GetHashCode() => id;
    public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

    internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
    public static bool operator ==(Object a, Object b)
    {
      bool an = IsNull(a), bn = IsNull(b);
      if (an || bn) return an && bn;
      return ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !IsNull(o);

    public static void Destroy(Object obj, float t = 0f) { if (!IsNull(obj)) Engine.QueueDestroy(obj, t); }
    public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Engine.DestroyNow(obj); }
    public static void DontDestroyOnLoad(Object target)
    {
      GameObject go = target as GameObject ?? (target as Component)?.gameObject;
      // Moves the root of any object here, while Unity applies this only to root objects and warns
      // for a child instead of moving its root.
      if (go != null) go.transform.root.gameObject.sceneHandle = SceneManager.DontDestroyHandle;
    }

    public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
    public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
    public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
    public static Object[] FindObjectsOfType(Type type)
    {
      if (typeof(GameObject).IsAssignableFrom(type))
        return Engine.gameObjects.Where(g => !IsNull(g) && !g.isAsset && g.activeInHierarchy).ToArray();
      return Engine.components.Where(c => !IsNull(c) && type.IsInstanceOfType(c) && !c.gameObject.isAsset
        && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled)).ToArray();
    }

    public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, null, null, false);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Engine.Clone(original, parent, null, null, worldPositionStays);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.Clone(original, null, position, rotation, true);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Engine.Clone(original, parent, position, rotation, true);
  }

  public class ScriptableObject : Object
  {
    /// <summary>
    /// Calls no Awake or OnEnable in this stub, unlike Unity, which sends both to the new instance.
    /// </summary>
    public static T CreateInstance<T>() where T : ScriptableObject
    {
      T o = (T)Activator.CreateInstance(typeof(T), true);
      Serialization.FillDefaults(o, 0);
      return o;
    }
  }

  public class TextAsset : Object
  {
    readonly byte[] data;
    public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
    public TextAsset(byte[] bytes) { data = bytes; }
    public string text => System.Text.Encoding.UTF8.GetString(data);
    public byte[] bytes => data;
  }

  public class GameObject : Object
  {
    internal readonly List<Component> comps = new List<Component>();
    internal bool selfActive = true;
    internal bool isAsset;
    internal int sceneHandle;
    Transform tf;
    public int layer;
    string tagName = "Untagged";

    public GameObject() : this("New Game Object") { }
    public GameObject(string name, params Type[] components)
    {
      this.name = name;
      isAsset = Engine.buildingAsset;
      sceneHandle = SceneManager.CurrentHandleForNewObjects;
      Engine.gameObjects.Add(this);
      bool rect = components != null && components.Contains(typeof(RectTransform));
      tf = rect ? new RectTransform() : new Transform();
      tf.Attach(this);
      comps.Add(tf);
      Engine.components.Add(tf);
      if (components != null)
        foreach (Type t in components)
          if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
    }

    public Transform transform => tf;
    internal void ReplaceTransform(Transform t) { comps[comps.IndexOf(tf)] = t; tf = t; }
    public GameObject gameObject => this;
    /// <summary>
    /// Any tag is accepted here, while Unity throws when a tag that is not defined is set, and its
    /// CompareTag logs an error for one.
    /// </summary>
    public string tag { get => tagName; set => tagName = value; }
    public bool CompareTag(string t) => tagName == t;
    public Scene scene => new Scene(transform.root.gameObject.sceneHandle);

    public bool activeSelf => selfActive;
    public bool activeInHierarchy => !destroyed && selfActive && (tf.parent == null || tf.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
      if (selfActive == value || destroyed) return;
      bool was = activeInHierarchy;
      selfActive = value;
      bool now = activeInHierarchy;
      if (was != now) Engine.HierarchyActiveChanged(this, now);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type type)
    {
      if (type == typeof(Transform)) return tf;
      if (type == typeof(RectTransform))
      {
        if (tf is RectTransform r0) return r0;
        RectTransform r = new RectTransform();
        r.Attach(this);
        r.CopyPoseFrom(tf);
        Engine.components[Engine.components.IndexOf(tf)] = r;
        ReplaceTransform(r);
        return r;
      }
      Component c = (Component)Activator.CreateInstance(type, true);
      Serialization.FillDefaults(c, 0);
      c.Attach(this);
      comps.Add(c);
      Engine.components.Add(c);
      if (activeInHierarchy) Engine.Awaken(c);
      return c;
    }

    public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
    public Component GetComponent(Type type) => comps.FirstOrDefault(c => !IsNull(c) && type.IsInstanceOfType(c));
    public T[] GetComponents<T>() => comps.Where(c => !IsNull(c) && c is T).Cast<T>().ToArray();
    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
      List<T> list = new List<T>();
      Collect(this, includeInactive, list);
      return list.ToArray();
    }
    static void Collect<T>(GameObject g, bool inactive, List<T> list)
    {
      if (!inactive && !g.activeInHierarchy) return;
      list.AddRange(g.GetComponents<T>());
      foreach (Transform c in g.transform.children.ToArray()) Collect(c.gameObject, inactive, list);
    }
    public T GetComponentInParent<T>()
    {
      for (Transform t = tf; t != null; t = t.parent)
      {
        T c = t.gameObject.GetComponent<T>();
        if (c != null && !(c is Object o && IsNull(o))) return c;
      }
      return default;
    }

    public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
    {
      bool found = false;
      foreach (Component c in comps.ToArray())
        if (c is MonoBehaviour mb && !IsNull(mb)) found |= Messages.Invoke(mb, methodName, value, true);
      if (!found && options == SendMessageOptions.RequireReceiver)
        Debug.LogError("SendMessage " + methodName + " has no receiver!");
    }
    public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

    /// <summary>
    /// Compares the name alone, while Unity also takes a path with slashes and walks the hierarchy
    /// by it.
    /// </summary>
    public static GameObject Find(string name) => Engine.gameObjects.FirstOrDefault(g => !IsNull(g) && !g.isAsset && g.activeInHierarchy && g.name == name);
    public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
    public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.gameObjects.Where(g => !IsNull(g) && !g.isAsset && g.activeInHierarchy && g.tag == tag).ToArray();
  }

  public class Component : Object
  {
    GameObject owner;
    internal virtual void Attach(GameObject go) { owner = go; }
    public GameObject gameObject => owner;
    public Transform transform => owner?.transform;
    public override string name { get => owner?.name ?? ""; set { if (owner != null) owner.name = value; } }
    public string tag { get => owner.tag; set => owner.tag = value; }
    public bool CompareTag(string t) => owner.CompareTag(t);
    public T GetComponent<T>() => owner.GetComponent<T>();
    public Component GetComponent(Type type) => owner.GetComponent(type);
    public T[] GetComponents<T>() => owner.GetComponents<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
    public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => owner.SendMessage(methodName, value, options);
  }

  public class Behaviour : Component
  {
    bool isEnabled = true;
    internal bool awoken;
    public bool enabled
    {
      get => isEnabled;
      set
      {
        if (isEnabled == value) return;
        isEnabled = value;
        if (!awoken || IsNull(this) || !gameObject.activeInHierarchy) return;
        if (this is MonoBehaviour mb) Messages.Invoke(mb, value ? "OnEnable" : "OnDisable", null, false);
      }
    }
    internal void SetEnabledSilently(bool value) { isEnabled = value; }
    public bool isActiveAndEnabled => !IsNull(this) && isEnabled && gameObject.activeInHierarchy && !gameObject.isAsset;
  }

  public class MonoBehaviour : Behaviour
  {
    internal bool started;
    internal readonly List<Coroutine> running = new List<Coroutine>();
    internal readonly List<(string method, float at)> invokes = new List<(string, float)>();

    public Coroutine StartCoroutine(IEnumerator routine)
    {
      if (routine == null) throw new NullReferenceException("routine is null");
      if (!gameObject.activeInHierarchy)
      {
        Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
        return null;
      }
      Coroutine c = new Coroutine(this, routine);
      running.Add(c);
      c.Step();
      return c;
    }
    public Coroutine StartCoroutine(string methodName)
    {
      IEnumerator e = (IEnumerator)Messages.Find(GetType(), methodName, 0)?.Invoke(this, null);
      if (e == null) return null;
      Coroutine c = StartCoroutine(e);
      if (c != null) c.methodName = methodName;
      return c;
    }
    public void StopCoroutine(Coroutine routine) { routine?.Stop(); }
    public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in running.ToArray()) if (c.root == routine) c.Stop(); }
    public void StopCoroutine(string methodName) { foreach (Coroutine c in running.ToArray()) if (c.methodName == methodName) c.Stop(); }
    public void StopAllCoroutines() { foreach (Coroutine c in running.ToArray()) c.Stop(); }

    public void Invoke(string methodName, float time) => invokes.Add((methodName, Time.time + time));
    public void CancelInvoke() => invokes.Clear();
    public void CancelInvoke(string methodName) => invokes.RemoveAll(i => i.method == methodName);
  }

  /// <summary>Finds the message methods (Awake, Update, OnTriggerEnter, ...) by name, private ones too.</summary>
  internal static class Messages
  {
    static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

    public static MethodInfo Find(Type type, string name, int args)
    {
      if (cache.TryGetValue((type, name, args), out MethodInfo m)) return m;
      for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
        m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
          .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
      cache[(type, name, args)] = m;
      return m;
    }

    /// <summary>Calls the message; a method with one parameter gets the argument. Returns whether one was found.</summary>
    public static bool Invoke(MonoBehaviour mb, string name, object arg, bool withArg)
    {
      MethodInfo m = withArg ? Find(mb.GetType(), name, 1) : null;
      object[] args = null;
      if (m != null) args = new[] { arg };
      else if ((m = Find(mb.GetType(), name, 0)) == null) return false;
      object result;
      try { result = m.Invoke(mb, args); }
      catch (TargetInvocationException e) { Engine.Report(e.InnerException ?? e); return true; }
      if (result is IEnumerator routine && mb.gameObject != null && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
      return true;
    }
  }

  /// <summary>Unity's serialized-field rules: defaults for a new object, and the deep copy of Instantiate.</summary>
  internal static class Serialization
  {
    const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    public static IEnumerable<FieldInfo> Fields(Type type)
    {
      for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
        foreach (FieldInfo f in t.GetFields(Flags | BindingFlags.DeclaredOnly))
          if (!f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && !f.Name.Contains("<")
              && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && IsSerializable(f.FieldType))
            yield return f;
    }

    static bool IsSerializableClass(Type t) => t.IsClass && !t.IsAbstract && t != typeof(string) && !t.IsArray
      && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false)
      && (!t.IsGenericType || t.IsDefined(typeof(SerializableAttribute), false));

    static bool IsSerializable(Type t)
    {
      if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
      if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
      return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
        || (t.IsValueType && t.IsDefined(typeof(SerializableAttribute), false)) || IsSerializableClass(t);
    }

    /// <summary>As Unity's deserializer: the parameterless constructor where there is one, else no constructor.</summary>
    static object New(Type t) => t.GetConstructor(Flags, null, Type.EmptyTypes, null) != null
      ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);

    public static void FillDefaults(object o, int depth)
    {
      if (depth > 7) return;
      foreach (FieldInfo f in Fields(o.GetType()))
      {
        if (f.GetValue(o) != null) continue;
        Type t = f.FieldType;
        if (t == typeof(string)) f.SetValue(o, "");
        else if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
        else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(t));
        else if (IsSerializableClass(t))
        {
          object v = New(t);
          FillDefaults(v, depth + 1);
          f.SetValue(o, v);
        }
      }
    }

    /// <summary>Copies the serialized fields of <paramref name="from"/> into <paramref name="to"/>.</summary>
    public static void CopyFields(object from, object to, Func<Object, Object> remap, int depth)
    {
      foreach (FieldInfo f in Fields(from.GetType())) f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, remap, depth));
    }

    static object CopyValue(object v, Type t, Func<Object, Object> remap, int depth)
    {
      if (v == null) return null;
      if (v is Object uo) return remap(uo);
      if (v is ICloneRemap cr) return cr.CloneRemapped(remap);
      if (v is string || t.IsPrimitive || t.IsEnum) return v;
      if (v is Array a)
      {
        Type et = a.GetType().GetElementType();
        Array n = Array.CreateInstance(et, a.Length);
        for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), et, remap, depth), i);
        return n;
      }
      if (v is IList list && t.IsGenericType)
      {
        Type et = t.GetGenericArguments()[0];
        IList n = (IList)Activator.CreateInstance(t);
        foreach (object e in list) n.Add(CopyValue(e, et, remap, depth));
        return n;
      }
      if (t.IsValueType) return v;
      if (depth > 7) return null;
      object o = New(v.GetType());
      CopyFields(v, o, remap, depth + 1);
      return o;
    }
  }

  /// <summary>A serialized value that needs its own copy on Instantiate (UnityEvent's persistent calls).</summary>
  internal interface ICloneRemap { object CloneRemapped(Func<Object, Object> remap); }

  public static class Debug
  {
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    public static void LogException(Exception e) => Console.Error.WriteLine(e);
    /// <summary>
    /// The draw calls do nothing here, while Unity draws the lines in the Scene view, and in the
    /// Game view when gizmos are on.
    /// </summary>
    public static void DrawLine(Vector3 start, Vector3 end) { }
    public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
    public static void DrawRay(Vector3 start, Vector3 dir) { }
    public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
  }
}
