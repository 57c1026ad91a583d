// A plain stand-in for Unity's player loop (not Unity itself): the frame order of the messages,
// coroutines, Invoke, Time, end-of-frame Destroy and the deep copy of Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
  internal static class Engine
  {
    public static readonly List<GameObject> gameObjects = new List<GameObject>();
    public static readonly List<Component> components = new List<Component>();
    static readonly List<(Object obj, float at)> toDestroy = new List<(Object, float)>();
    internal static bool buildingAsset;
    internal static int deferAwake;
    static readonly List<Component> deferred = new List<Component>();

    /// <summary>Runs before the Update messages (the input devices' part).</summary>
    public static event Action FrameStart;
    /// <summary>Runs after each step's FixedUpdate messages (the physics step).</summary>
    public static event Action FixedStep;
    /// <summary>Runs after Update and the coroutines, before LateUpdate (the animators).</summary>
    public static event Action AfterUpdate;
    /// <summary>Runs at the end of each frame (scene operations).</summary>
    public static event Action FrameEnd;

    public static readonly List<Exception> errors = new List<Exception>();
    public static void Report(Exception e)
    {
      errors.Add(e);
      Debug.LogException(e);
    }

    static IEnumerable<MonoBehaviour> Live() => components.OfType<MonoBehaviour>().Where(m => !Object.IsNull(m) && m.awoken && !m.gameObject.isAsset).ToArray();

    // ---- Awake / OnEnable / OnDisable ----

    public static void Awaken(Component c)
    {
      if (deferAwake > 0 || c.gameObject.isAsset) { if (!c.gameObject.isAsset) deferred.Add(c); return; }
      if (c is Behaviour b && !b.awoken)
      {
        b.awoken = true;
        if (b is MonoBehaviour mb)
        {
          Messages.Invoke(mb, "Awake", null, false);
          if (!Object.IsNull(mb) && mb.enabled && mb.gameObject.activeInHierarchy) Messages.Invoke(mb, "OnEnable", null, false);
        }
      }
    }

    public static void EndDeferred()
    {
      if (--deferAwake > 0) return;
      Component[] list = deferred.ToArray();
      deferred.Clear();
      foreach (Component c in list) if (!Object.IsNull(c) && c.gameObject.activeInHierarchy) Awaken(c);
    }

    public static void HierarchyActiveChanged(GameObject go, bool active)
    {
      if (go.isAsset) return;
      List<GameObject> all = new List<GameObject>();
      Walk(go, all);
      foreach (GameObject g in all)
      {
        if (active && !g.activeInHierarchy) continue;
        if (!active && !g.selfActive && g != go) continue;
        foreach (Component c in g.comps.ToArray())
        {
          if (Object.IsNull(c) || !(c is Behaviour b)) continue;
          if (active)
          {
            if (!b.awoken) Awaken(b);
            else if (b.enabled && b is MonoBehaviour mb) Messages.Invoke(mb, "OnEnable", null, false);
          }
          else if (b.awoken && b is MonoBehaviour mb)
          {
            if (b.enabled) Messages.Invoke(mb, "OnDisable", null, false);
            mb.StopAllCoroutines();
          }
        }
      }
    }

    static void Walk(GameObject g, List<GameObject> all)
    {
      all.Add(g);
      foreach (Transform c in g.transform.children.ToArray()) Walk(c.gameObject, all);
    }

    // ---- Destroy ----

    public static void QueueDestroy(Object o, float t)
    {
      if (o.destroyQueued && t <= 0) return;
      toDestroy.Add((o, Time.time + t));
      if (t <= 0) o.destroyQueued = true;
    }

    public static void DestroyNow(Object o)
    {
      if (Object.IsNull(o)) return;
      if (o is GameObject go)
      {
        bool wasActive = go.activeInHierarchy;
        foreach (Transform c in go.transform.children.ToArray()) DestroyNow(c.gameObject);
        foreach (Component c in go.comps.ToArray())
          if (c is MonoBehaviour mb && mb.awoken && !go.isAsset)
          {
            if (wasActive && mb.enabled) Messages.Invoke(mb, "OnDisable", null, false);
            Messages.Invoke(mb, "OnDestroy", null, false);
          }
        go.transform.parent?.children.Remove(go.transform);
        foreach (Component c in go.comps) { c.destroyed = true; components.Remove(c); if (c is MonoBehaviour m) m.running.Clear(); }
        go.destroyed = true;
        gameObjects.Remove(go);
      }
      else if (o is Component c)
      {
        // Destroying a Transform is silently ignored in this stub; Unity refuses it too, but logs
        // an error telling the caller to destroy the GameObject instead.
        if (c is Transform) return;
        if (c is MonoBehaviour mb && mb.awoken && !c.gameObject.isAsset)
        {
          if (c.gameObject.activeInHierarchy && mb.enabled) Messages.Invoke(mb, "OnDisable", null, false);
          Messages.Invoke(mb, "OnDestroy", null, false);
          mb.running.Clear();
        }
        c.gameObject.comps.Remove(c);
        components.Remove(c);
        c.destroyed = true;
      }
      else o.destroyed = true;
    }

    internal static void ResetQueues() { toDestroy.Clear(); deferred.Clear(); deferAwake = 0; buildingAsset = false; }

    static void DestroyDue()
    {
      var due = toDestroy.Where(d => d.at <= Time.time).ToList();
      foreach (var d in due) toDestroy.Remove(d);
      foreach (var d in due) DestroyNow(d.obj);
    }

    // ---- Instantiate ----

    public static Object Clone(Object original, Transform parent, Vector3? pos, Quaternion? rot, bool worldStays)
    {
      if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
      GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
      if (srcRoot == null)
      {
        Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
        Serialization.CopyFields(original, copy, x => x, 0);
        copy.name = original.name + "(Clone)";
        return copy;
      }
      Dictionary<Object, Object> map = new Dictionary<Object, Object>();
      List<GameObject> src = new List<GameObject>();
      Walk(srcRoot, src);
      deferAwake++;
      try
      {
        bool wasAsset = buildingAsset;
        buildingAsset = false;
        foreach (GameObject g in src)
        {
          GameObject n = new GameObject(g.name) { layer = g.layer, tag = g.tag };
          n.selfActive = g.selfActive;
          map[g] = n;
          if (g.transform is RectTransform) n.AddComponent<RectTransform>();
          map[g.transform] = n.transform;
          foreach (Component c in g.comps)
          {
            if (c is Transform) continue;
            Component k = (Component)Activator.CreateInstance(c.GetType(), true);
            k.Attach(n);
            n.comps.Add(k);
            components.Add(k);
            map[c] = k;
          }
        }
        buildingAsset = wasAsset;
        Func<Object, Object> remap = x => x != null && map.TryGetValue(x, out Object y) ? y : x;
        foreach (GameObject g in src)
        {
          GameObject n = (GameObject)map[g];
          Transform nt = n.transform, st = g.transform;
          if (g != srcRoot) { nt.SetParent((Transform)map[st.parent], false); }
          nt.localPosition = st.localPosition; nt.localRotation = st.localRotation; nt.localScale = st.localScale;
          Serialization.CopyFields(st, nt, remap, 0);
          foreach (Component c in g.comps)
          {
            if (c is Transform) continue;
            Component k = (Component)map[c];
            Serialization.CopyFields(c, k, remap, 0);
            Serialization.FillDefaults(k, 0);
            if (c is Behaviour b) ((Behaviour)k).SetEnabledSilently(b.enabled);
          }
        }
        GameObject root = (GameObject)map[srcRoot];
        root.name = srcRoot.name + "(Clone)";
        if (parent != null) root.transform.SetParent(parent, false);
        if (pos.HasValue) { root.transform.position = pos.Value; root.transform.rotation = rot.Value; }
        else if (parent != null && worldStays) { root.transform.position = srcRoot.transform.position; root.transform.rotation = srcRoot.transform.rotation; }
        foreach (GameObject g in src)
        {
          GameObject n = (GameObject)map[g];
          if (n.activeInHierarchy) foreach (Component c in n.comps) if (c is Behaviour) deferred.Add(c);
        }
        return map[original];
      }
      finally { EndDeferred(); }
    }

    // ---- The frame ----

    internal static float fixedAccum;

    public static void Frame(float dt)
    {
      // The frame's dt is taken as given. Unlike Unity, it is not clamped by a maximum delta time,
      // so one long frame runs every fixed step the accumulator owes: dt 1 at the default 0.02
      // step gives 50 FixedUpdate passes.
      Time.unscaledDeltaTime = dt;
      Time.deltaTimeScaled = dt * Time.timeScale;
      Time.unscaledTime += dt;
      // realtimeSinceStartup advances only by the dt handed to Frame, unlike Unity, where it
      // follows the real clock, so WaitForSecondsRealtime here waits on the summed dt of the
      // frames.
      Time.realtimeSinceStartup += dt;
      Time.time += Time.deltaTimeScaled;

      CallStarts();
      fixedAccum += Time.deltaTimeScaled;
      while (fixedAccum >= Time.fixedDeltaTime - 1e-6f && Time.timeScale > 0)
      {
        fixedAccum -= Time.fixedDeltaTime;
        Time.fixedTime += Time.fixedDeltaTime;
        Time.inFixed = true;
        foreach (MonoBehaviour m in Live()) if (Active(m)) Messages.Invoke(m, "FixedUpdate", null, false);
        FixedStep?.Invoke();
        Time.inFixed = false;
        Resume(Coroutine.Wait.Fixed);
        CallStarts();
      }

      FrameStart?.Invoke();
      foreach (MonoBehaviour m in Live()) if (Active(m)) Messages.Invoke(m, "Update", null, false);
      Resume(Coroutine.Wait.Frame);
      RunInvokes();
      AfterUpdate?.Invoke();
      foreach (MonoBehaviour m in Live()) if (Active(m)) Messages.Invoke(m, "LateUpdate", null, false);
      Resume(Coroutine.Wait.EndOfFrame);
      DestroyDue();
      SceneManager.Progress();
      FrameEnd?.Invoke();
      Time.frameCount++;
    }

    static bool Active(MonoBehaviour m) => !Object.IsNull(m) && m.enabled && m.gameObject.activeInHierarchy && m.started;

    static void CallStarts()
    {
      foreach (MonoBehaviour m in Live())
        if (!m.started && !Object.IsNull(m) && m.enabled && m.gameObject.activeInHierarchy)
        {
          m.started = true;
          Messages.Invoke(m, "Start", null, false);
        }
    }

    static void Resume(Coroutine.Wait kind)
    {
      foreach (MonoBehaviour m in Live())
        foreach (Coroutine c in m.running.ToArray())
          if (!Object.IsNull(m) && m.gameObject.activeInHierarchy && m.running.Contains(c)) c.Tick(kind);
    }

    static void RunInvokes()
    {
      foreach (MonoBehaviour m in Live())
        foreach (var inv in m.invokes.ToArray())
          if (inv.at <= Time.time && m.invokes.Remove(inv) && !Object.IsNull(m))
          {
            // A method name that Find does not resolve gives null and is skipped without any
            // message here, whereas Unity logs an error for an Invoke of a method that cannot be
            // called.
            System.Reflection.MethodInfo mi = Messages.Find(m.GetType(), inv.method, 0);
            try { mi?.Invoke(m, null); }
            catch (System.Reflection.TargetInvocationException e) { Report(e.InnerException); }
          }
    }
  }

  public class YieldInstruction { }
  public sealed class WaitForFixedUpdate : YieldInstruction { }
  public sealed class WaitForEndOfFrame : YieldInstruction { }
  public sealed class WaitForSeconds : YieldInstruction
  {
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
  }

  public abstract class CustomYieldInstruction : IEnumerator
  {
    public abstract bool keepWaiting { get; }
    public object Current => null;
    public bool MoveNext() => keepWaiting;
    public void Reset() { }
  }

  public class WaitForSecondsRealtime : CustomYieldInstruction
  {
    readonly float until;
    public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
    public override bool keepWaiting => Time.realtimeSinceStartup < until - 1e-5f;
  }

  public sealed class WaitUntil : CustomYieldInstruction
  {
    readonly Func<bool> predicate;
    public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
    public override bool keepWaiting => !predicate();
  }

  public sealed class WaitWhile : CustomYieldInstruction
  {
    readonly Func<bool> predicate;
    public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
    public override bool keepWaiting => predicate();
  }

  public sealed class Coroutine : YieldInstruction
  {
    internal enum Wait { Frame, Fixed, EndOfFrame }
    readonly MonoBehaviour owner;
    readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    internal readonly IEnumerator root;
    internal string methodName;
    internal bool done;
    object waitingOn;
    Wait kind = Wait.Frame;
    float resumeAt;

    internal Coroutine(MonoBehaviour owner, IEnumerator routine)
    {
      this.owner = owner;
      root = routine;
      stack.Push(routine);
    }

    internal void Stop()
    {
      done = true;
      owner.running.Remove(this);
    }

    bool Ready()
    {
      switch (waitingOn)
      {
        case WaitForSeconds _: return Time.time >= resumeAt - 1e-5f;
        case Coroutine c: return c.done;
        case AsyncOperation op: return op.isDone;
        case CustomYieldInstruction y: return !y.keepWaiting;
        default: return true;
      }
    }

    internal void Tick(Wait now)
    {
      if (done || now != kind || !Ready()) return;
      Step();
    }

    internal void Step()
    {
      waitingOn = null;
      kind = Wait.Frame;
      while (!done)
      {
        IEnumerator top = stack.Peek();
        bool more;
        try { more = top.MoveNext(); }
        catch (Exception e) { Engine.Report(e); Stop(); return; }
        if (done) return;
        if (!more)
        {
          stack.Pop();
          if (stack.Count == 0) { Stop(); return; }
          continue;
        }
        object y = top.Current;
        switch (y)
        {
          case CustomYieldInstruction cy:
            if (!cy.keepWaiting) continue;
            waitingOn = cy; return;
          case IEnumerator nested: stack.Push(nested); continue;
          case WaitForSeconds w: waitingOn = w; resumeAt = Time.time + w.seconds; return;
          case WaitForFixedUpdate _: kind = Wait.Fixed; return;
          case WaitForEndOfFrame _: kind = Wait.EndOfFrame; return;
          case Coroutine c: if (c.done) { waitingOn = null; return; } waitingOn = c; return;
          case AsyncOperation op: waitingOn = op; return;
          default: return;
        }
      }
    }
  }

  public static class Time
  {
    internal static bool inFixed;
    internal static float deltaTimeScaled;
    static float fixedStep = 0.02f;
    public static float time { get; internal set; }
    public static float unscaledTime { get; internal set; }
    public static float realtimeSinceStartup { get; internal set; }
    public static float fixedTime { get; internal set; }
    public static float unscaledDeltaTime { get; internal set; }
    public static int frameCount { get; internal set; }
    public static float timeScale { get; set; } = 1f;
    public static float deltaTime => inFixed ? fixedStep : deltaTimeScaled;
    public static float fixedDeltaTime { get => fixedStep; set => fixedStep = value; }
    public static float fixedUnscaledDeltaTime => timeScale > 0 ? fixedStep / timeScale : fixedStep;
    internal static void ResetAll()
    {
      time = unscaledTime = realtimeSinceStartup = fixedTime = unscaledDeltaTime = deltaTimeScaled = 0;
      Engine.fixedAccum = 0; Engine.ResetQueues();
      frameCount = 0; timeScale = 1f; fixedStep = 0.02f; inFixed = false;
    }
  }
}
