// A plain stand-in for Unity's animation (not Unity itself): the Animator keeps its parameters,
// triggers, layer weights, IK goals and the current state of each layer, whose normalized time
// advances with the animator's time; no curves are evaluated and no bones move. Animation events
// (clip data) are registered by the host and sent as a clip's events would be.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
  public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }
  public enum AvatarIKHint { LeftKnee, RightKnee, LeftElbow, RightElbow }
  public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

  /// <summary>An animator controller asset. The stand-in's controllers only name their layers (made by UnityHost.AnimatorController).</summary>
  public class RuntimeAnimatorController : Object
  {
    internal string[] layerNames = { "Base Layer" };
  }

  /// <summary>An animation clip. It has no curves: like the Animator's states, it lasts 1 s.</summary>
  public class AnimationClip : Object
  {
    public float length => 1f;
  }

  /// <summary>Information about a layer's current state.</summary>
  public struct AnimatorStateInfo
  {
    internal string layerName, stateName;
    /// <summary>Time in loops of the state: 0 at its start, 1 after one pass.</summary>
    public float normalizedTime { get; internal set; }
    /// <summary>The state's length in seconds (1 s in the stand-in).</summary>
    public float length => 1f;
    public float speed => 1f;
    /// <summary>True for the state's short name ("open") or its full path ("Base Layer.open").</summary>
    public bool IsName(string name) => !string.IsNullOrEmpty(stateName) && (name == stateName || name == layerName + "." + stateName);
  }

  /// <summary>An animation event the host registered: clip data, so it is serialized with its Animator or Animation.</summary>
  [Serializable]
  internal class HostAnimationEvent
  {
    public string after = "";
    public float time;
    public string functionName = "";
    public int argumentKind; // 0 none, 1 string, 2 int, 3 float
    public string stringParameter = "";
    public int intParameter;
    public float floatParameter;

    internal object Argument => argumentKind switch { 1 => stringParameter, 2 => intParameter, 3 => (object)floatParameter, _ => null };

    internal void Send(GameObject go)
    {
      if (argumentKind == 0) go.SendMessage(functionName, SendMessageOptions.DontRequireReceiver);
      else go.SendMessage(functionName, Argument, SendMessageOptions.DontRequireReceiver);
    }
  }

  public class Animator : Behaviour
  {
    [SerializeField] RuntimeAnimatorController controller;
    [SerializeField] AnimatorUpdateMode mode;
    [SerializeField] internal List<HostAnimationEvent> hostEvents = new List<HostAnimationEvent>();

    readonly Dictionary<string, float> floats = new Dictionary<string, float>();
    readonly Dictionary<string, int> ints = new Dictionary<string, int>();
    readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
    readonly Dictionary<AvatarIKGoal, (Vector3 pos, float posWeight)> goals = new Dictionary<AvatarIKGoal, (Vector3, float)>();
    readonly Dictionary<AvatarIKHint, (Vector3 pos, float weight)> hints = new Dictionary<AvatarIKHint, (Vector3, float)>();
    readonly List<(HostAnimationEvent ev, float elapsed)> timers = new List<(HostAnimationEvent, float)>();
    AnimatorStateInfo[] states;
    float[] weights;
    Vector3? body;
    Vector3 lookAt;
    float[] lookAtWeights = new float[5];
    bool entered;

    public float speed { get; set; } = 1f;
    /// <summary>Normal and AnimatePhysics step with scaled time, UnscaledTime with real time (a paused game's menus).</summary>
    public AnimatorUpdateMode updateMode { get => mode; set => mode = value; }
    public RuntimeAnimatorController runtimeAnimatorController
    {
      get => controller;
      set { controller = value; states = null; weights = null; }
    }

    string[] LayerNames => controller != null ? controller.layerNames : new[] { "Base Layer" };
    public int layerCount => LayerNames.Length;
    /// <summary>The index of the layer of that name, -1 if there is none.</summary>
    public int GetLayerIndex(string layerName) => Array.IndexOf(LayerNames, layerName);

    void EnsureLayers()
    {
      if (states != null && states.Length == layerCount) return;
      string[] names = LayerNames;
      states = names.Select(n => new AnimatorStateInfo { layerName = n, stateName = "" }).ToArray();
      weights = names.Select((n, i) => i == 0 ? 1f : 0f).ToArray();
    }

    bool ValidLayer(int layer)
    {
      EnsureLayers();
      if (layer >= 0 && layer < states.Length) return true;
      Debug.LogError("Invalid Layer Index '" + layer + "'");
      return false;
    }

    public void SetLayerWeight(int layerIndex, float weight) { if (ValidLayer(layerIndex)) weights[layerIndex] = weight; }
    public float GetLayerWeight(int layerIndex) => ValidLayer(layerIndex) ? weights[layerIndex] : 0f;

    // ---- parameters ----

    public void SetFloat(string name, float value) => floats[name] = value;
    public void SetFloat(string name, float value, float dampTime, float deltaTime)
    {
      // A first-order damper: each call moves deltaTime / (dampTime + deltaTime) of the way to the value.
      float current = GetFloat(name);
      floats[name] = dampTime + deltaTime <= 0 ? value : current + (value - current) * (deltaTime / (dampTime + deltaTime));
    }
    public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;
    public void SetInteger(string name, int value) => ints[name] = value;
    public int GetInteger(string name) => ints.TryGetValue(name, out int v) ? v : 0;
    public void SetBool(string name, bool value) => bools[name] = value;
    public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;

    /// <summary>Sets the trigger (it stays set until ResetTrigger: no transitions consume it) and starts the events registered after it.</summary>
    public void SetTrigger(string name)
    {
      bools[name] = true;
      StartEvents(name, null);
    }
    public void ResetTrigger(string name) => bools[name] = false;

    // ---- states ----

    /// <summary>Makes <paramref name="stateName"/> the layer's current state ("State" or "Layer.State"); layer -1 is the named layer or the base layer.</summary>
    public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
    {
      EnsureLayers();
      string state = stateName ?? "";
      int dot = state.IndexOf('.');
      if (dot > 0)
      {
        int named = GetLayerIndex(state.Substring(0, dot));
        if (named >= 0 && (layer < 0 || layer == named)) { layer = named; state = state.Substring(dot + 1); }
      }
      if (layer < 0) layer = 0;
      if (!ValidLayer(layer)) return;
      AnimatorStateInfo s = states[layer];
      bool same = s.stateName == state;
      if (float.IsNegativeInfinity(normalizedTime)) normalizedTime = same ? s.normalizedTime : 0f;
      s.stateName = state;
      s.normalizedTime = normalizedTime;
      states[layer] = s;
      StartEvents(state, states[layer].layerName + "." + state);
    }

    public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => ValidLayer(layerIndex) ? states[layerIndex] : default;

    // ---- IK ----

    public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { var g = Goal(goal); g.pos = goalPosition; goals[goal] = g; }
    public void SetIKPositionWeight(AvatarIKGoal goal, float value) { var g = Goal(goal); g.posWeight = value; goals[goal] = g; }
    (Vector3 pos, float posWeight) Goal(AvatarIKGoal goal) => goals.TryGetValue(goal, out var g) ? g : (Vector3.zero, 0f);

    public void SetIKHintPosition(AvatarIKHint hint, Vector3 hintPosition) => hints[hint] = (hintPosition, GetIKHintPositionWeight(hint));
    public void SetIKHintPositionWeight(AvatarIKHint hint, float value) => hints[hint] = (GetIKHintPosition(hint), value);
    /// <summary>The look-at weights, kept: overall, body, head, eyes and clamp.</summary>
    public void SetLookAtWeight(float weight, float bodyWeight = 0f, float headWeight = 1f, float eyesWeight = 0f, float clampWeight = 0.5f) =>
      lookAtWeights = new[] { weight, bodyWeight, headWeight, eyesWeight, clampWeight };
    public void SetLookAtPosition(Vector3 lookAtPosition) => lookAt = lookAtPosition;

    public Vector3 GetIKHintPosition(AvatarIKHint hint) => hints.TryGetValue(hint, out var h) ? h.pos : Vector3.zero;
    public float GetIKHintPositionWeight(AvatarIKHint hint) => hints.TryGetValue(hint, out var h) ? h.weight : 0f;

    /// <summary>The body's position: no bones move in the stand-in, so the object's position unless it was set.</summary>
    public Vector3 bodyPosition { get => body ?? transform.position; set => body = value; }

    // ---- hashes ----

    /// <summary>Unity's hash of a parameter or state name: the CRC-32 of its UTF-8 text.</summary>
    public static int StringToHash(string name)
    {
      uint crc = 0xFFFFFFFFu;
      foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
      {
        crc ^= b;
        for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
      }
      return unchecked((int)~crc);
    }

    // ---- the step and the events ----

    void StartEvents(string name, string fullName)
    {
      foreach (HostAnimationEvent e in hostEvents)
        if (e.after == name || (fullName != null && e.after == fullName))
        {
          timers.RemoveAll(t => t.ev == e);
          timers.Add((e, 0f));
        }
    }

    /// <summary>Advances the states and the event timers by <paramref name="deltaTime"/> seconds of scaled time.</summary>
    internal void Step(float deltaTime)
    {
      EnsureLayers();
      // The first step enters the default state: the events registered after "" start.
      if (!entered) { entered = true; StartEvents("", null); }
      float dt = deltaTime * speed;
      for (int i = 0; i < states.Length; i++) states[i].normalizedTime += dt / states[i].length;
      for (int i = 0; i < timers.Count; i++) timers[i] = (timers[i].ev, timers[i].elapsed + dt);
      foreach (var t in timers.ToArray())
      {
        if (t.elapsed + 1e-5f < t.ev.time || !timers.Contains(t)) continue;
        timers.Remove(t);
        if (IsNull(this)) return;
        t.ev.Send(gameObject);
      }
    }

    internal void AddHostEvent(HostAnimationEvent e) => hostEvents.Add(e);

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Hook() { Engine.AfterUpdate += StepAll; }

    static void StepAll()
    {
      foreach (Component c in Engine.components.ToArray())
      {
        if (IsNull(c) || c.gameObject.isAsset || !c.gameObject.activeInHierarchy) continue;
        if (c is Animator a && a.enabled)
        {
          a.Step(a.mode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
          if (IsNull(a) || !a.gameObject.activeInHierarchy) continue;
          foreach (Component k in a.gameObject.comps.ToArray())
            if (k is MonoBehaviour mb && !IsNull(mb) && mb.awoken && mb.enabled) Messages.Invoke(mb, "OnAnimatorIK", 0, true);
        }
        else if (c is Animation an && an.enabled) an.Step(Time.deltaTime);
      }
    }
  }

  /// <summary>The legacy Animation component: plays its clip (1 s long, once) and sends the events registered for it.</summary>
  public class Animation : Behaviour
  {
    public AnimationClip clip;
    [SerializeField] internal List<HostAnimationEvent> hostEvents = new List<HostAnimationEvent>();
    float time;
    bool playing;

    public bool isPlaying => playing;
    /// <summary>Plays the default clip; a clip that is already playing goes on from its time (Rewind restarts it).</summary>
    public bool Play()
    {
      if (clip == null) return false;
      playing = true;
      return true;
    }
    public void Rewind() { time = 0f; }
    public void Stop() { playing = false; time = 0f; }

    internal void AddHostEvent(HostAnimationEvent e) => hostEvents.Add(e);

    internal void Step(float deltaTime)
    {
      if (!playing) return;
      float from = time;
      time += deltaTime;
      foreach (HostAnimationEvent e in hostEvents.ToArray())
        if ((string.IsNullOrEmpty(e.after) || e.after == clip?.name) && e.time >= from && e.time < time && e.time <= (clip?.length ?? 0))
        {
          if (IsNull(this)) return;
          e.Send(gameObject);
        }
      if (clip == null || time >= clip.length) Stop();
    }
  }
}
