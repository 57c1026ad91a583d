// A plain stand-in for Unity's UnityEngine.Events (not Unity itself): UnityEvent and UnityAction.
// An event holds persistent calls (the ones a scene or prefab serializes: target, method name,
// optional argument; Instantiate copies them with the target remapped into the clone) and runtime
// listeners (AddListener; not copied, as in Unity). Invoke runs the persistent calls, then the
// listeners, each on a snapshot taken when Invoke starts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
  public delegate void UnityAction();
  public delegate void UnityAction<T0>(T0 arg0);

  /// <summary>The common part of UnityEvent and UnityEvent&lt;T0&gt;: the persistent calls and the runtime listeners.</summary>
  [Serializable]
  public abstract class UnityEventBase : ICloneRemap
  {
    /// <summary>A serialized call: a method of <see cref="target"/> found by name when the event is invoked.</summary>
    sealed class PersistentCall
    {
      public Object target;
      public string methodName;
      public bool hasArgument;
      public object argument;
      public Type argumentType;
      public MethodInfo method;
      public bool dynamic;
      public bool resolved;
    }

    List<PersistentCall> persistentCalls = new List<PersistentCall>();
    readonly List<Delegate> runtimeCalls = new List<Delegate>();

    /// <summary>The event's own argument types (none for UnityEvent).</summary>
    internal abstract Type[] EventArgumentTypes { get; }

    /// <summary>
    /// Adds a persistent call, as the Inspector does: <paramref name="methodName"/> of <paramref name="target"/>
    /// (public or not). With no argument, a method whose parameters are the event's own argument types gets the
    /// event's value (a dynamic call); otherwise a method without parameters is called.
    /// </summary>
    public void AddPersistentListener(Object target, string methodName)
    {
      persistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
    }

    /// <summary>
    /// Adds a persistent call with a fixed argument (an Object, int, float, string or bool), as the Inspector
    /// does: <paramref name="methodName"/> of <paramref name="target"/> with one parameter that takes it.
    /// </summary>
    public void AddPersistentListener(Object target, string methodName, object argument)
    {
      persistentCalls.Add(new PersistentCall
      {
        target = target, methodName = methodName, hasArgument = true, argument = argument,
        argumentType = argument?.GetType() ?? typeof(Object)
      });
    }

    internal void AddCall(Delegate d) { if (d != null) runtimeCalls.Add(d); }
    internal void RemoveCall(Delegate d) { runtimeCalls.RemoveAll(x => x.Equals(d)); }

    static MethodInfo FindMethod(Type type, string name, Func<ParameterInfo[], bool> fits)
    {
      const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
      for (Type t = type; t != null; t = t.BaseType)
      {
        MethodInfo m = t.GetMethods(flags).FirstOrDefault(x => x.Name == name && x.ReturnType == typeof(void) && fits(x.GetParameters()));
        if (m != null) return m;
      }
      return null;
    }

    void Resolve(PersistentCall c)
    {
      c.resolved = true;
      Type type = c.target.GetType();
      if (c.hasArgument)
      {
        c.method = FindMethod(type, c.methodName, p => p.Length == 1 && p[0].ParameterType.IsAssignableFrom(c.argumentType)
          && (c.argument != null || !p[0].ParameterType.IsValueType));
        return;
      }
      Type[] eventTypes = EventArgumentTypes;
      if (eventTypes.Length > 0)
      {
        c.method = FindMethod(type, c.methodName, p => p.Length == eventTypes.Length && p.Select(x => x.ParameterType).SequenceEqual(eventTypes));
        c.dynamic = c.method != null;
      }
      if (c.method == null) c.method = FindMethod(type, c.methodName, p => p.Length == 0);
    }

    static bool AllowInvoke(Delegate d) => !(d.Target is Object o) || !Object.IsNull(o);

    /// <summary>Runs the persistent calls, then the runtime listeners (<paramref name="run"/> calls one).</summary>
    internal void InvokeAll(object[] eventArgs, Action<Delegate> run)
    {
      PersistentCall[] persistent = persistentCalls.ToArray();
      Delegate[] runtime = runtimeCalls.ToArray();
      foreach (PersistentCall c in persistent)
      {
        if (Object.IsNull(c.target) || string.IsNullOrEmpty(c.methodName)) continue;
        if (!c.resolved) Resolve(c);
        if (c.method == null)
        {
          Debug.LogWarning("Persistent call " + c.target.GetType().Name + "." + c.methodName + " was not found.");
          continue;
        }
        object[] args = c.hasArgument ? new[] { c.argument } : c.dynamic ? eventArgs : null;
        try { c.method.Invoke(c.method.IsStatic ? null : c.target, args); }
        catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw(); }
      }
      foreach (Delegate d in runtime) if (AllowInvoke(d)) run(d);
    }

    object ICloneRemap.CloneRemapped(Func<Object, Object> remap)
    {
      UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
      copy.persistentCalls = persistentCalls.Select(c => new PersistentCall
      {
        target = remap(c.target), methodName = c.methodName, hasArgument = c.hasArgument,
        argument = c.argument is Object o ? remap(o) : c.argument, argumentType = c.argumentType
      }).ToList();
      return copy;
    }
  }

  /// <summary>An event without arguments.</summary>
  [Serializable]
  public class UnityEvent : UnityEventBase
  {
    internal override Type[] EventArgumentTypes => Type.EmptyTypes;
    public void AddListener(UnityAction call) => AddCall(call);
    public void RemoveListener(UnityAction call) => RemoveCall(call);
    public void Invoke() => InvokeAll(Array.Empty<object>(), d => ((UnityAction)d)());
  }

  /// <summary>An event with one argument.</summary>
  [Serializable]
  public class UnityEvent<T0> : UnityEventBase
  {
    internal override Type[] EventArgumentTypes => new[] { typeof(T0) };
    public void AddListener(UnityAction<T0> call) => AddCall(call);
    public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
    public void Invoke(T0 arg0) => InvokeAll(new object[] { arg0 }, d => ((UnityAction<T0>)d)(arg0));
  }
}
