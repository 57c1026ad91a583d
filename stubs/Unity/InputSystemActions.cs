// A plain stand-in for the Input System's actions (not Unity itself): InputActionAsset read from the
// JSON of a .inputactions file, its maps, actions and bindings (with 2DVector, 1DAxis and
// OneModifier composites and the common processors), binding overrides and interactive rebinding.
// Actions fire started/performed/canceled when the controls they are bound to change in the input
// update. Interactions (hold, tap, ...) are not modelled: every action behaves as with its default.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
  public enum InputActionType { Value, Button, PassThrough }
  public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

  /// <summary>A binding of an action to a control path, or a composite and its parts.</summary>
  [Serializable]
  public struct InputBinding
  {
    public string name { get; set; }
    public string id { get; set; }
    public string path { get; set; }
    /// <summary>Replaces <see cref="path"/> while set (an empty string disables the binding).</summary>
    public string overridePath { get; set; }
    public string interactions { get; set; }
    public string processors { get; set; }
    /// <summary>The binding groups (control schemes), separated by ';'.</summary>
    public string groups { get; set; }
    public string action { get; set; }
    public bool isComposite { get; set; }
    public bool isPartOfComposite { get; set; }
    public string effectivePath => overridePath ?? path;

    public InputBinding(string path, string action = null, string groups = null, string processors = null, string interactions = null, string name = null)
    {
      this.path = path; this.action = action; this.groups = groups; this.processors = processors; this.interactions = interactions; this.name = name;
      id = Guid.NewGuid().ToString(); overridePath = null; isComposite = false; isPartOfComposite = false;
    }

    /// <summary>A mask that keeps the bindings of one group.</summary>
    public static InputBinding MaskByGroup(string group) => new InputBinding { groups = group };

    /// <summary>As a mask: whether <paramref name="binding"/> has every property this one sets.</summary>
    public bool Matches(InputBinding binding)
    {
      if (name != null && !string.Equals(name, binding.name, StringComparison.OrdinalIgnoreCase)) return false;
      if (path != null && !string.Equals(path, binding.path, StringComparison.OrdinalIgnoreCase) && !string.Equals(path, binding.effectivePath, StringComparison.OrdinalIgnoreCase)) return false;
      if (action != null && !string.Equals(action, binding.action, StringComparison.OrdinalIgnoreCase)) return false;
      if (id != null && !string.Equals(id, binding.id, StringComparison.OrdinalIgnoreCase)) return false;
      if (groups != null)
      {
        string[] theirs = (binding.groups ?? "").Split(';').Select(g => g.Trim()).ToArray();
        if (!groups.Split(';').Any(g => theirs.Contains(g.Trim(), StringComparer.OrdinalIgnoreCase))) return false;
      }
      return true;
    }

    public override string ToString() => (action != null ? action + ":" : "") + (effectivePath ?? "") + (groups != null ? " [" + groups + "]" : "");
  }

  /// <summary>A control scheme: a binding group and the devices it needs.</summary>
  public struct InputControlScheme
  {
    public string name { get; internal set; }
    public string bindingGroup { get; internal set; }
    public ReadOnlyArray<DeviceRequirement> deviceRequirements { get; internal set; }

    public struct DeviceRequirement
    {
      public string controlPath { get; set; }
      public bool isOptional { get; set; }
      public bool isOR { get; set; }
    }

    internal bool SupportsDevice(InputDevice d) => deviceRequirements.Any(r => ControlPaths.DeviceMatches(d, r.controlPath));

    /// <summary>Picks devices for the requirements from <paramref name="available"/>, including
    /// <paramref name="mustInclude"/>; null when a required device is missing.</summary>
    internal List<InputDevice> PickDevices(InputDevice mustInclude, IEnumerable<InputDevice> available)
    {
      List<InputDevice> picked = new List<InputDevice>();
      DeviceRequirement[] reqs = deviceRequirements.ToArray();
      for (int i = 0; i < reqs.Length;)
      {
        int end = i + 1;
        while (end < reqs.Length && reqs[end].isOR) end++;
        InputDevice found = null;
        bool optional = true;
        for (int k = i; k < end && found == null; k++)
        {
          optional &= reqs[k].isOptional;
          if (mustInclude != null && !picked.Contains(mustInclude) && ControlPaths.DeviceMatches(mustInclude, reqs[k].controlPath)) found = mustInclude;
          else found = available.FirstOrDefault(d => d != mustInclude && !picked.Contains(d) && ControlPaths.DeviceMatches(d, reqs[k].controlPath));
        }
        if (found != null) picked.Add(found);
        else if (!optional) return null;
        i = end;
      }
      if (mustInclude != null && !picked.Contains(mustInclude)) return null;
      return picked;
    }
  }

  /// <summary>A set of action maps, read from the JSON of a .inputactions file.</summary>
  public class InputActionAsset : ScriptableObject, IEnumerable<InputAction>
  {
    internal static readonly List<InputActionAsset> s_All = new List<InputActionAsset>();
    internal InputActionMap[] m_ActionMaps = new InputActionMap[0];
    internal InputControlScheme[] m_ControlSchemes = new InputControlScheme[0];
    internal InputDevice[] m_Devices;
    internal InputBinding? m_BindingMask;

    public ReadOnlyArray<InputActionMap> actionMaps => m_ActionMaps;
    public ReadOnlyArray<InputControlScheme> controlSchemes => m_ControlSchemes;
    public bool enabled => m_ActionMaps.Any(m => m.enabled);
    /// <summary>The devices the actions may bind to (null: all devices).</summary>
    public ReadOnlyArray<InputDevice>? devices
    {
      get => m_Devices == null ? (ReadOnlyArray<InputDevice>?)null : m_Devices;
      set { m_Devices = value?.ToArray(); InputState.version++; }
    }
    /// <summary>Only the bindings matching the mask are used (null: all).</summary>
    public InputBinding? bindingMask
    {
      get => m_BindingMask;
      set { m_BindingMask = value; InputState.version++; }
    }

    /// <summary>Reads an asset from the JSON format of Unity's .inputactions files.</summary>
    public static InputActionAsset FromJson(string json)
    {
      if (json == null) throw new ArgumentNullException(nameof(json));
      InputActionAsset asset = CreateInstance<InputActionAsset>();
      var options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
      using (JsonDocument doc = JsonDocument.Parse(json, options))
      {
        JsonElement root = doc.RootElement;
        asset.name = Json.Str(root, "name") ?? "";
        List<InputActionMap> maps = new List<InputActionMap>();
        foreach (JsonElement m in Json.Array(root, "maps")) maps.Add(InputActionMap.FromJson(m, asset));
        asset.m_ActionMaps = maps.ToArray();
        List<InputControlScheme> schemes = new List<InputControlScheme>();
        foreach (JsonElement s in Json.Array(root, "controlSchemes"))
        {
          string schemeName = Json.Str(s, "name");
          schemes.Add(new InputControlScheme
          {
            name = schemeName,
            bindingGroup = Json.Str(s, "bindingGroup") ?? schemeName,
            deviceRequirements = Json.Array(s, "devices").Select(d => new InputControlScheme.DeviceRequirement
            {
              controlPath = Json.Str(d, "devicePath"),
              isOptional = Json.Bool(d, "isOptional"),
              isOR = Json.Bool(d, "isOR"),
            }).ToArray(),
          });
        }
        asset.m_ControlSchemes = schemes.ToArray();
      }
      s_All.Add(asset);
      return asset;
    }

    public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
    {
      InputActionMap map = m_ActionMaps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase) || m.IsId(nameOrId));
      if (map == null && throwIfNotFound) throw new ArgumentException("Cannot find action map '" + nameOrId + "' in '" + this + "'", nameof(nameOrId));
      return map;
    }

    /// <summary>Finds "Map/Action", or an action by name in any map (an enabled one first).</summary>
    public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
    {
      if (actionNameOrId == null) throw new ArgumentNullException(nameof(actionNameOrId));
      InputAction found = null;
      int slash = actionNameOrId.IndexOf('/');
      if (slash > 0) found = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
      if (found == null)
      {
        InputAction first = null;
        foreach (InputActionMap m in m_ActionMaps)
        {
          InputAction a = m.FindAction(actionNameOrId);
          if (a == null) continue;
          if (a.enabled || a.IsId(actionNameOrId)) { found = a; break; }
          if (first == null) first = a;
        }
        found = found ?? first;
      }
      if (found == null && throwIfNotFound) throw new ArgumentException("No action '" + actionNameOrId + "' in '" + this + "'", nameof(actionNameOrId));
      return found;
    }

    public InputAction this[string actionNameOrId] => FindAction(actionNameOrId)
      ?? throw new KeyNotFoundException("Cannot find action '" + actionNameOrId + "' in '" + this + "'");

    public void Enable() { foreach (InputActionMap m in m_ActionMaps) m.Enable(); }
    public void Disable() { foreach (InputActionMap m in m_ActionMaps) m.Disable(); }

    public IEnumerator<InputAction> GetEnumerator() => m_ActionMaps.SelectMany(m => m.m_Actions).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public override string ToString() => name;

    /// <summary>A copy with its own maps and actions (the binding overrides copied too), as PlayerInput makes for a second player.</summary>
    internal InputActionAsset Clone()
    {
      InputActionAsset a = CreateInstance<InputActionAsset>();
      a.name = name + "(Clone)";
      a.m_ControlSchemes = (InputControlScheme[])m_ControlSchemes.Clone();
      a.m_ActionMaps = m_ActionMaps.Select(m => m.Clone(a)).ToArray();
      s_All.Add(a);
      return a;
    }
  }

  /// <summary>A named set of actions and their bindings.</summary>
  public sealed class InputActionMap : IEnumerable<InputAction>
  {
    internal string m_Name;
    internal Guid m_Id;
    internal InputActionAsset m_Asset;
    internal InputAction[] m_Actions = new InputAction[0];
    internal InputBinding[] m_Bindings = new InputBinding[0];
    internal InputDevice[] m_Devices;
    internal InputBinding? m_BindingMask;

    public InputActionMap(string name = null) { m_Name = name; m_Id = Guid.NewGuid(); }

    public string name => m_Name;
    public Guid id => m_Id;
    public InputActionAsset asset => m_Asset;
    public ReadOnlyArray<InputAction> actions => m_Actions;
    public ReadOnlyArray<InputBinding> bindings => m_Bindings;
    public bool enabled => m_Actions.Any(a => a.enabled);
    public ReadOnlyArray<InputDevice>? devices
    {
      get { InputDevice[] d = m_Devices ?? m_Asset?.m_Devices; return d == null ? (ReadOnlyArray<InputDevice>?)null : d; }
      set { m_Devices = value?.ToArray(); InputState.version++; }
    }
    public InputBinding? bindingMask
    {
      get => m_BindingMask;
      set { m_BindingMask = value; InputState.version++; }
    }

    public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
    {
      InputAction a = m_Actions.FirstOrDefault(x => string.Equals(x.name, actionNameOrId, StringComparison.OrdinalIgnoreCase)) ?? m_Actions.FirstOrDefault(x => x.IsId(actionNameOrId));
      if (a == null && throwIfNotFound) throw new ArgumentException("No action '" + actionNameOrId + "' in '" + this + "'", nameof(actionNameOrId));
      return a;
    }
    public InputAction this[string actionNameOrId] => FindAction(actionNameOrId)
      ?? throw new KeyNotFoundException("Cannot find action '" + actionNameOrId + "' in '" + this + "'");

    public void Enable() { foreach (InputAction a in m_Actions) a.Enable(); }
    public void Disable() { foreach (InputAction a in m_Actions) a.Disable(); }

    public IEnumerator<InputAction> GetEnumerator() => ((IEnumerable<InputAction>)m_Actions).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public override string ToString() => m_Asset != null ? m_Asset.name + ":" + m_Name : m_Name;

    internal bool IsId(string s) => Guid.TryParse(s?.Trim('{', '}'), out Guid g) && g == m_Id;
    internal InputDevice[] EffectiveDevices => m_Devices ?? m_Asset?.m_Devices;
    internal InputBinding? EffectiveMask => m_BindingMask ?? m_Asset?.m_BindingMask;

    internal static InputActionMap FromJson(JsonElement m, InputActionAsset asset)
    {
      InputActionMap map = new InputActionMap(Json.Str(m, "name")) { m_Asset = asset };
      if (Guid.TryParse(Json.Str(m, "id"), out Guid id)) map.m_Id = id;
      List<InputAction> actions = new List<InputAction>();
      foreach (JsonElement a in Json.Array(m, "actions"))
      {
        InputAction action = new InputAction(Json.Str(a, "name"), ParseType(Json.Str(a, "type")), null, Json.Str(a, "interactions"), Json.Str(a, "processors"), Json.Str(a, "expectedControlType"));
        if (Guid.TryParse(Json.Str(a, "id"), out Guid aid)) action.m_Id = aid;
        action.m_InitialStateCheck = Json.Bool(a, "initialStateCheck");
        action.m_ActionMap = map;
        action.m_Singleton = false;
        actions.Add(action);
      }
      map.m_Actions = actions.ToArray();
      map.m_Bindings = Json.Array(m, "bindings").Select(b => new InputBinding
      {
        name = Json.Str(b, "name"),
        id = Json.Str(b, "id") ?? Guid.NewGuid().ToString(),
        path = Json.Str(b, "path"),
        interactions = Json.Str(b, "interactions"),
        processors = Json.Str(b, "processors"),
        groups = Json.Str(b, "groups"),
        action = Json.Str(b, "action"),
        isComposite = Json.Bool(b, "isComposite"),
        isPartOfComposite = Json.Bool(b, "isPartOfComposite"),
      }).ToArray();
      foreach (InputAction action in map.m_Actions)
        if (!string.IsNullOrEmpty(action.m_Interactions) || map.m_Bindings.Any(b => !string.IsNullOrEmpty(b.interactions) && action.Owns(b)))
          Debug.LogWarning("Input stand-in: the interactions of action '" + action + "' are not modelled; it behaves as with its default interaction");
      return map;
    }

    static InputActionType ParseType(string s) => Enum.TryParse(s, true, out InputActionType t) ? t : InputActionType.Value;

    internal InputActionMap Clone(InputActionAsset asset)
    {
      InputActionMap map = new InputActionMap(m_Name) { m_Id = m_Id, m_Asset = asset, m_Bindings = (InputBinding[])m_Bindings.Clone(), m_BindingMask = m_BindingMask };
      map.m_Actions = m_Actions.Select(a => a.CopyDefinition(map)).ToArray();
      return map;
    }
  }

  /// <summary>An action: fires started/performed/canceled as the controls of its bindings change.</summary>
  [Serializable]
  public sealed class InputAction : ICloneRemap
  {
    static readonly List<InputAction> s_Enabled = new List<InputAction>();
    static readonly List<InputAction> s_PendingInitialCheck = new List<InputAction>();

    internal string m_Name;
    internal InputActionType m_Type;
    internal string m_ExpectedControlType;
    internal string m_Processors;
    internal string m_Interactions;
    internal Guid m_Id = Guid.NewGuid();
    internal bool m_InitialStateCheck;
    internal InputActionMap m_ActionMap;
    internal bool m_Singleton;

    bool m_Enabled;
    InputActionPhase m_Phase = InputActionPhase.Disabled;
    object m_Value;
    InputControl m_ActiveControl;
    double m_StartTime;
    int m_PerformedUpdate = -1;
    int m_ResolvedVersion = -1;
    List<Entry> m_Resolved;

    public event Action<CallbackContext> started;
    public event Action<CallbackContext> performed;
    public event Action<CallbackContext> canceled;

    public InputAction() : this(null) { }

    /// <summary>A stand-alone action (not in an asset), with an optional first binding.</summary>
    public InputAction(string name = null, InputActionType type = default, string binding = null, string interactions = null, string processors = null, string expectedControlType = null)
    {
      m_Name = name;
      m_Type = type;
      m_Interactions = interactions;
      m_Processors = processors;
      m_ExpectedControlType = expectedControlType;
      m_Singleton = true;
      m_ActionMap = new InputActionMap(name) { m_Actions = new[] { this } };
      if (binding != null) m_ActionMap.m_Bindings = new[] { new InputBinding(binding, name) };
    }

    public string name => m_Name;
    public Guid id => m_Id;
    public InputActionType type => m_Type;
    public string expectedControlType => m_ExpectedControlType;
    public string processors => m_Processors;
    public string interactions => m_Interactions;
    /// <summary>The map of an action from an asset (null for a stand-alone action).</summary>
    public InputActionMap actionMap => m_Singleton ? null : m_ActionMap;
    public bool enabled => m_Enabled;
    public InputActionPhase phase => m_Phase;

    /// <summary>The action's bindings, composites and their parts included, in the map's order.</summary>
    public ReadOnlyArray<InputBinding> bindings => BindingIndices().Select(i => m_ActionMap.m_Bindings[i]).ToArray();
    /// <summary>The controls the bindings resolve to on the devices present.</summary>
    public ReadOnlyArray<InputControl> controls => Resolved().Select(e => e.control).Distinct().ToArray();

    public void Enable()
    {
      if (m_Enabled) return;
      m_Enabled = true;
      m_Phase = InputActionPhase.Waiting;
      s_Enabled.Add(this);
      // A value action picks up a control that is already actuated (Unity's initial state check).
      if (m_Type == InputActionType.Value || m_InitialStateCheck) s_PendingInitialCheck.Add(this);
    }

    public void Disable()
    {
      if (!m_Enabled) return;
      bool inProgress = m_Phase == InputActionPhase.Started || m_Phase == InputActionPhase.Performed;
      m_Enabled = false;
      s_Enabled.Remove(this);
      s_PendingInitialCheck.Remove(this);
      if (inProgress) Fire(InputActionPhase.Canceled, m_ActiveControl, Zero(m_Value), 0f);
      m_Phase = InputActionPhase.Disabled;
      m_Value = null;
    }

    /// <summary>The current value (default when the action is not in progress).</summary>
    public TValue ReadValue<TValue>() where TValue : struct
      => m_Phase == InputActionPhase.Started || m_Phase == InputActionPhase.Performed ? Convert<TValue>(m_Value, m_ActiveControl, this) : default;
    public object ReadValueAsObject() => m_Phase == InputActionPhase.Started || m_Phase == InputActionPhase.Performed ? m_Value : null;

    public override string ToString() => m_ActionMap != null && !m_Singleton ? m_ActionMap.name + "/" + m_Name : m_Name ?? "<Unnamed>";

    internal bool IsId(string s) => Guid.TryParse(s?.Trim('{', '}'), out Guid g) && g == m_Id;
    /// <summary>Performed during this frame's input update (what the UI module reads for submit and cancel).</summary>
    internal bool PerformedThisFrame => m_Enabled && m_PerformedUpdate == InputState.updateCount;
    internal bool Owns(InputBinding b) => m_Singleton || string.Equals(b.action, m_Name, StringComparison.OrdinalIgnoreCase) || IsId(b.action);

    internal int[] BindingIndices()
    {
      List<int> list = new List<int>();
      InputBinding[] all = m_ActionMap.m_Bindings;
      bool compositeOwned = false;
      for (int i = 0; i < all.Length; i++)
      {
        if (all[i].isComposite) compositeOwned = Owns(all[i]);
        if (all[i].isPartOfComposite ? compositeOwned : Owns(all[i])) list.Add(i);
      }
      return list.ToArray();
    }

    internal InputAction CopyDefinition(InputActionMap map) => new InputAction(m_Name, m_Type, null, m_Interactions, m_Processors, m_ExpectedControlType)
    {
      m_Id = m_Id, m_InitialStateCheck = m_InitialStateCheck, m_ActionMap = map, m_Singleton = false,
    };

    object ICloneRemap.CloneRemapped(Func<Object, Object> remap)
    {
      InputAction a = new InputAction(m_Name, m_Type, null, m_Interactions, m_Processors, m_ExpectedControlType) { m_InitialStateCheck = m_InitialStateCheck };
      a.m_ActionMap.m_Bindings = (InputBinding[])m_ActionMap.m_Bindings.Clone();
      return a;
    }

    // ---- Resolution: which controls the bindings name ----

    internal struct Entry
    {
      public InputControl control;
      public int binding;
      public int composite;
      public string part;
    }

    internal List<Entry> Resolved()
    {
      if (m_ResolvedVersion == InputState.version && m_Resolved != null) return m_Resolved;
      List<Entry> list = new List<Entry>();
      InputBinding[] all = m_ActionMap.m_Bindings;
      InputDevice[] restricted = m_ActionMap.EffectiveDevices;
      List<InputDevice> devs = InputState.devices.Where(d => restricted == null || restricted.Contains(d)).ToList();
      InputBinding? mask = m_ActionMap.EffectiveMask;
      int composite = -1;
      foreach (int i in BindingIndices())
      {
        InputBinding b = all[i];
        if (b.isComposite) { composite = i; continue; }
        if (!b.isPartOfComposite) composite = -1;
        if (mask.HasValue && !mask.Value.Matches(b)) continue;
        foreach (InputControl c in ControlPaths.Resolve(b.effectivePath, devs))
          if (!(c is InputDevice)) list.Add(new Entry { control = c, binding = i, composite = b.isPartOfComposite ? composite : -1, part = b.name });
      }
      m_Resolved = list;
      m_ResolvedVersion = InputState.version;
      return list;
    }

    // ---- Driving: the input update tells the enabled actions of the controls that changed ----

    internal static void OnControlsChanged(List<InputControl> changed)
    {
      foreach (InputAction a in s_Enabled.ToArray())
      {
        if (!a.m_Enabled) continue;
        List<Entry> res = a.Resolved();
        InputControl trigger = changed.FirstOrDefault(c => res.Any(e => e.control == c));
        if (trigger != null) a.Evaluate(trigger);
      }
    }

    internal static void RunInitialStateChecks()
    {
      InputAction[] list = s_PendingInitialCheck.ToArray();
      s_PendingInitialCheck.Clear();
      foreach (InputAction a in list)
        if (a.m_Enabled && a.m_Phase == InputActionPhase.Waiting && a.Resolved().Any(e => e.control.EvaluateMagnitude() > 0)) a.Evaluate(null);
    }

    internal static IEnumerable<InputAction> EnabledActions => s_Enabled;

    internal static void ResetAll()
    {
      foreach (InputAction a in s_Enabled) { a.m_Enabled = false; a.m_Phase = InputActionPhase.Disabled; a.m_Value = null; }
      s_Enabled.Clear();
      s_PendingInitialCheck.Clear();
      InputActionAsset.s_All.Clear();
    }

    void Evaluate(InputControl trigger)
    {
      List<Entry> res = Resolved();
      InputControl best = null;
      object bestValue = null;
      float bestMag = -1f;
      int bestRank = 0;
      for (int i = 0; i < res.Count;)
      {
        Entry e = res[i];
        InputControl ctl;
        object value;
        float mag;
        if (e.composite < 0)
        {
          ctl = e.control;
          value = Processors.Apply(m_ActionMap.m_Bindings[e.binding].processors, ctl.ReadValueAsObject());
          mag = ctl.EvaluateMagnitude();
          i++;
        }
        else
        {
          int end = i;
          while (end < res.Count && res[end].composite == e.composite) end++;
          List<Entry> parts = res.GetRange(i, end - i);
          InputBinding comp = m_ActionMap.m_Bindings[e.composite];
          value = Composites.Evaluate(comp.effectivePath, parts, out mag);
          value = Processors.Apply(comp.processors, value);
          ctl = parts.Any(p => p.control == trigger) ? trigger
            : parts.Select(p => p.control).FirstOrDefault(c => c.EvaluateMagnitude() > 0) ?? parts[0].control;
          i = end;
        }
        // The most actuated binding drives the action; on a tie the one already driving it keeps it.
        int rank = ctl == m_ActiveControl ? 2 : ctl == trigger ? 1 : 0;
        if (mag > bestMag || (mag == bestMag && rank > bestRank)) { best = ctl; bestValue = value; bestMag = mag; bestRank = rank; }
      }
      if (best == null) return;
      bestValue = Processors.Apply(m_Processors, bestValue);
      if (bestMag <= 0 && trigger != null && res.Any(e => e.control == trigger)) best = trigger;

      switch (m_Type)
      {
        case InputActionType.Button:
        {
          float press = (best as ButtonControl)?.pressPointOrDefault ?? InputSystem.DefaultButtonPressPoint;
          if (bestMag >= press)
          {
            if (m_Phase == InputActionPhase.Waiting) { m_StartTime = Now; Fire(InputActionPhase.Started, best, bestValue, bestMag); }
            if (m_Phase != InputActionPhase.Performed) Fire(InputActionPhase.Performed, best, bestValue, bestMag);
          }
          else if (bestMag > 0)
          {
            if (m_Phase == InputActionPhase.Waiting) { m_StartTime = Now; Fire(InputActionPhase.Started, best, bestValue, bestMag); }
            else if (m_Phase == InputActionPhase.Performed && bestMag < press * 0.75f) m_Phase = InputActionPhase.Started;
            else m_Value = bestValue;
          }
          else if (m_Phase != InputActionPhase.Waiting) Fire(InputActionPhase.Canceled, best, bestValue, bestMag);
          break;
        }
        case InputActionType.Value:
          if (bestMag > 0)
          {
            bool first = m_Phase == InputActionPhase.Waiting;
            if (first) { m_StartTime = Now; Fire(InputActionPhase.Started, best, bestValue, bestMag); }
            if (first || !Equals(bestValue, m_Value)) Fire(InputActionPhase.Performed, best, bestValue, bestMag);
          }
          else if (m_Phase != InputActionPhase.Waiting) Fire(InputActionPhase.Canceled, best, bestValue, bestMag);
          break;
        case InputActionType.PassThrough:
          if (!Equals(bestValue, m_Value) || m_Phase == InputActionPhase.Waiting) { m_StartTime = Now; Fire(InputActionPhase.Performed, best, bestValue, bestMag); }
          break;
      }
    }

    static double Now => Time.realtimeSinceStartup;

    void Fire(InputActionPhase phase, InputControl control, object value, float magnitude)
    {
      m_ActiveControl = control;
      m_Value = value;
      m_Phase = phase;
      if (phase == InputActionPhase.Performed) m_PerformedUpdate = InputState.updateCount;
      CallbackContext ctx = new CallbackContext { m_Action = this, m_Control = control, m_Phase = phase, m_Value = value, m_Time = Now, m_StartTime = m_StartTime };
      Action<CallbackContext> handlers = phase == InputActionPhase.Started ? started : phase == InputActionPhase.Performed ? performed : canceled;
      // The phase the action stays in after the callbacks.
      InputActionPhase after = phase == InputActionPhase.Canceled ? InputActionPhase.Waiting
        : phase == InputActionPhase.Performed && m_Type == InputActionType.Value ? InputActionPhase.Started : phase;
      if (phase == InputActionPhase.Canceled) m_Value = null;
      m_Phase = after;
      if (handlers == null) return;
      foreach (Action<CallbackContext> h in handlers.GetInvocationList())
      {
        try { h(ctx); }
        catch (Exception e) { Engine.Report(e); }
      }
    }

    static object Zero(object v) => v is Vector2 ? (object)new Vector2(0, 0) : 0f;

    internal static TValue Convert<TValue>(object value, InputControl control, InputAction action) where TValue : struct
    {
      if (value == null) return default;
      if (value is TValue t) return t;
      throw new InvalidOperationException("Cannot read value of type '" + typeof(TValue).Name + "' from control '" + control?.path + "' bound to action '" + action
        + "' (control is a '" + control?.GetType().Name + "' with value type '" + value.GetType().Name + "')");
    }

    /// <summary>What an action's callback gets: the action, the control that drove it, the phase and the value.</summary>
    public struct CallbackContext
    {
      internal InputAction m_Action;
      internal InputControl m_Control;
      internal InputActionPhase m_Phase;
      internal object m_Value;
      internal double m_Time, m_StartTime;

      public InputAction action => m_Action;
      public InputControl control => m_Control;
      public InputActionPhase phase => m_Phase;
      public bool started => m_Phase == InputActionPhase.Started;
      public bool performed => m_Phase == InputActionPhase.Performed;
      public bool canceled => m_Phase == InputActionPhase.Canceled;
      public double time => m_Time;
      public double duration => m_Time - m_StartTime;
      public TValue ReadValue<TValue>() where TValue : struct => Convert<TValue>(m_Value, m_Control, m_Action);
      public object ReadValueAsObject() => m_Value;
      public override string ToString() => "{ action=" + m_Action + " phase=" + m_Phase + " control=" + m_Control + " value=" + m_Value + " }";
    }
  }

  /// <summary>Setting up stand-alone actions in code.</summary>
  public static class InputActionSetupExtensions
  {
    /// <summary>Adds a binding to a stand-alone action.</summary>
    public static void AddBinding(this InputAction action, string path, string interactions = null, string processors = null, string groups = null)
    {
      // Unity's AddBinding also adds a binding to an action that belongs to a map, and returns a
      // BindingSyntax for chaining further calls. This stub throws for such actions and returns
      // nothing.
      if (!action.m_Singleton) throw new InvalidOperationException("This stand-in adds bindings to stand-alone actions only; bindings of an asset come from its JSON");
      InputActionMap map = action.m_ActionMap;
      map.m_Bindings = map.m_Bindings.Concat(new[] { new InputBinding(path, action.name, groups, processors, interactions) }).ToArray();
      InputState.version++;
    }
  }

  /// <summary>Binding overrides and interactive rebinding.</summary>
  public static class InputActionRebindingExtensions
  {
    /// <summary>Overrides the path of the action's binding at <paramref name="bindingIndex"/> (in action.bindings); null removes the override.</summary>
    public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
    {
      int[] indices = action.BindingIndices();
      if (bindingIndex < 0 || bindingIndex >= indices.Length) throw new ArgumentOutOfRangeException(nameof(bindingIndex), "Binding index " + bindingIndex + " is out of range for action '" + action + "' with " + indices.Length + " bindings");
      action.m_ActionMap.m_Bindings[indices[bindingIndex]].overridePath = path;
      InputState.version++;
    }

    public static void RemoveAllBindingOverrides(this InputAction action)
    {
      foreach (int i in action.BindingIndices()) action.m_ActionMap.m_Bindings[i].overridePath = null;
      InputState.version++;
    }

    /// <summary>Starts setting up a rebinding: the next control actuated becomes the binding's override path.</summary>
    public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1)
    {
      RebindingOperation op = new RebindingOperation().WithAction(action).OnMatchWaitForAnother(0.05f)
        .WithControlsExcluding("<Pointer>/delta").WithControlsExcluding("<Pointer>/position")
        .WithControlsExcluding("<Touchscreen>/touch*/position").WithControlsExcluding("<Touchscreen>/touch*/delta");
      if (bindingIndex >= 0) op.WithTargetBinding(bindingIndex);
      return op;
    }

    /// <summary>Waits, once started, for a control to be actuated, then applies it as a binding override
    /// (or cancels, on the canceling control or the timeout). Checked at each input update.</summary>
    public sealed class RebindingOperation : IDisposable
    {
      static readonly List<RebindingOperation> s_Active = new List<RebindingOperation>();

      InputAction m_Action;
      int m_TargetBindingIndex = -1;
      InputBinding? m_BindingMask;
      string m_ExpectedLayout;
      readonly List<string> m_Excluded = new List<string>();
      string m_CancelPath;
      float m_Timeout;
      float m_WaitAfterMatch;
      float m_Threshold = 0.2f;
      Action<RebindingOperation> m_OnCancel;
      readonly List<(InputControl control, float score)> m_Candidates = new List<(InputControl, float)>();
      double m_StartTime = -1, m_LastMatchTime = -1;

      public InputAction action => m_Action;
      public InputBinding? bindingMask => m_BindingMask;
      public string expectedControlType => m_ExpectedLayout;
      public ReadOnlyArray<InputControl> candidates => m_Candidates.Select(c => c.control).ToArray();
      public InputControl selectedControl { get; private set; }
      public bool started { get; private set; }
      public bool completed { get; private set; }
      public bool canceled { get; private set; }

      public RebindingOperation WithAction(InputAction action)
      {
        if (action == null) throw new ArgumentNullException(nameof(action));
        if (action.enabled) throw new InvalidOperationException("Cannot rebind action '" + action + "' while it is enabled");
        m_Action = action;
        if (!string.IsNullOrEmpty(action.expectedControlType)) m_ExpectedLayout = action.expectedControlType;
        else if (action.type == InputActionType.Button) m_ExpectedLayout = "Button";
        return this;
      }
      public RebindingOperation WithTargetBinding(int bindingIndex) { m_TargetBindingIndex = bindingIndex; return this; }
      public RebindingOperation WithBindingMask(InputBinding? bindingMask) { m_BindingMask = bindingMask; return this; }
      /// <summary>The override goes to the first binding of this group (the last group given counts).</summary>
      public RebindingOperation WithBindingGroup(string group) => WithBindingMask(InputBinding.MaskByGroup(group));
      public RebindingOperation WithControlsExcluding(string path) { if (!string.IsNullOrEmpty(path)) m_Excluded.Add(path); return this; }
      /// <summary>Actuating a control on this path cancels the operation (the last path given counts).</summary>
      public RebindingOperation WithCancelingThrough(string binding) { m_CancelPath = binding; return this; }
      /// <summary>Cancels when no control was actuated within this many (real) seconds.</summary>
      public RebindingOperation WithTimeout(float timeInSeconds) { m_Timeout = timeInSeconds; return this; }
      /// <summary>After a match, waits this many (real) seconds for a better one before completing.</summary>
      public RebindingOperation OnMatchWaitForAnother(float seconds) { m_WaitAfterMatch = seconds; return this; }
      public RebindingOperation OnCancel(Action<RebindingOperation> callback) { m_OnCancel = callback; return this; }

      public RebindingOperation Start()
      {
        if (started && !completed && !canceled) throw new InvalidOperationException("The rebinding operation has already been started");
        if (m_Action == null) throw new InvalidOperationException("Must have an action (call WithAction()) to rebind");
        if (m_Action.bindings.Count == 0) throw new InvalidOperationException("Action '" + m_Action + "' must have at least one existing binding");
        started = true;
        completed = canceled = false;
        selectedControl = null;
        m_Candidates.Clear();
        m_StartTime = Time.realtimeSinceStartup;
        m_LastMatchTime = -1;
        if (!s_Active.Contains(this)) s_Active.Add(this);
        return this;
      }

      public void Cancel()
      {
        if (!started || completed || canceled) return;
        canceled = true;
        s_Active.Remove(this);
        if (m_OnCancel != null)
        {
          try { m_OnCancel(this); }
          catch (Exception e) { Engine.Report(e); }
        }
      }

      public void Dispose()
      {
        Cancel();
        s_Active.Remove(this);
        m_Candidates.Clear();
      }

      void Complete()
      {
        completed = true;
        s_Active.Remove(this);
        selectedControl = m_Candidates.OrderByDescending(c => c.score).First().control;
        // Unity then invokes the callback passed to OnComplete. This stub has no such callback, so
        // callers can see completion only through the completed flag.
        try
        {
          ApplyRebind();
        }
        catch (Exception e) { Engine.Report(e); }
      }

      void ApplyRebind()
      {
        ReadOnlyArray<InputBinding> bindings = m_Action.bindings;
        int index = m_TargetBindingIndex;
        if (index >= bindings.Count) throw new InvalidOperationException("Target binding index " + index + " is out of range for action '" + m_Action + "'");
        if (index < 0)
        {
          for (int i = 0; i < bindings.Count && index < 0; i++)
            if (!bindings[i].isComposite && (m_BindingMask == null || m_BindingMask.Value.Matches(bindings[i]))) index = i;
          if (index < 0) throw new InvalidOperationException("Cannot find a binding on action '" + m_Action + "' matching mask '" + m_BindingMask + "'");
        }
        m_Action.ApplyBindingOverride(index, ControlPaths.Generalized(selectedControl));
      }

      bool OnChanged(List<InputControl> changed)
      {
        if (m_CancelPath != null)
          foreach (InputControl c in changed)
            if (ControlPaths.Matches(m_CancelPath, c) && c.EvaluateMagnitude() >= ((c as ButtonControl)?.pressPointOrDefault ?? m_Threshold))
            {
              Cancel();
              return true;
            }
        bool matched = false;
        foreach (InputControl c in changed)
        {
          if (c.m_Synthetic || c is InputDevice) continue;
          float mag = c.EvaluateMagnitude();
          if (mag < m_Threshold || mag <= 0) continue;
          if (m_ExpectedLayout != null && !c.IsLayout(m_ExpectedLayout)) continue;
          if (m_Excluded.Any(p => ControlPaths.Matches(p, c))) continue;
          m_Candidates.RemoveAll(x => x.control == c);
          m_Candidates.Add((c, mag));
          matched = true;
        }
        if (!matched) return false;
        m_LastMatchTime = Time.realtimeSinceStartup;
        if (m_WaitAfterMatch <= 0) Complete();
        return true;
      }

      internal static bool Intercept(List<InputControl> changed)
      {
        bool consumed = false;
        foreach (RebindingOperation op in s_Active.ToArray()) consumed |= op.OnChanged(changed);
        return consumed;
      }

      internal static void CheckTimers()
      {
        double now = Time.realtimeSinceStartup;
        foreach (RebindingOperation op in s_Active.ToArray())
        {
          if (op.m_LastMatchTime < 0 && op.m_Timeout > 0 && now - op.m_StartTime > op.m_Timeout) op.Cancel();
          else if (op.m_LastMatchTime >= 0 && now >= op.m_LastMatchTime + op.m_WaitAfterMatch - 1e-6) op.Complete();
        }
      }

      internal static void ResetAll() => s_Active.Clear();
    }
  }

  /// <summary>Composite bindings: 2DVector (Dpad), 1DAxis (Axis), OneModifier (ButtonWithOneModifier).</summary>
  internal static class Composites
  {
    public static object Evaluate(string path, List<InputAction.Entry> parts, out float magnitude)
    {
      var (kind, args) = Processors.Parse(path ?? "").FirstOrDefault();
      float Part(string name, bool digital)
      {
        float v = 0;
        foreach (InputAction.Entry p in parts)
          if (string.Equals(p.part, name, StringComparison.OrdinalIgnoreCase))
            v = Math.Max(v, digital ? (p.control is ButtonControl b ? (b.isPressed ? 1 : 0) : (p.control.EvaluateMagnitude() >= InputSystem.DefaultButtonPressPoint ? 1 : 0)) : p.control.EvaluateMagnitude());
        return v;
      }
      switch ((kind ?? "").ToLowerInvariant())
      {
        case "2dvector":
        case "dpad":
        {
          int mode = (int)Processors.Arg(args, "mode", 0);
          bool digital = mode != 2;
          Vector2 v = new Vector2(Part("right", digital) - Part("left", digital), Part("up", digital) - Part("down", digital));
          if (mode == 0 && v.magnitude > 0) v = v / v.magnitude;
          magnitude = v.magnitude;
          return v;
        }
        case "1daxis":
        case "axis":
        {
          float min = Processors.Arg(args, "minValue", -1), max = Processors.Arg(args, "maxValue", 1), mid = (min + max) / 2;
          int wins = (int)Processors.Arg(args, "whichSideWins", 0);
          float neg = Part("negative", false), pos = Part("positive", false);
          if (neg > 0 && pos > 0) { if (wins == 1) neg = 0; else if (wins == 2) pos = 0; else { magnitude = 0; return mid; } }
          float value = pos > 0 ? mid + (max - mid) * pos : neg > 0 ? mid - (mid - min) * neg : mid;
          magnitude = Math.Max(pos, neg);
          return value;
        }
        case "onemodifier":
        case "buttonwithonemodifier":
        {
          float value = Part("modifier", true) > 0 ? Part("button", false) : 0;
          magnitude = value;
          return value;
        }
        default:
          // Other composites that Unity provides, such as 3DVector and TwoModifiers, are not
          // supported here and throw instead of giving a value.
          throw new NotSupportedException("Composite '" + kind + "' is not modelled by this stand-in");
      }
    }
  }

  /// <summary>The processors of bindings and actions: invert, invertVector2, scale, scaleVector2, normalizeVector2, clamp.</summary>
  internal static class Processors
  {
    static readonly HashSet<string> warned = new HashSet<string>();

    public static object Apply(string processors, object value)
    {
      if (string.IsNullOrEmpty(processors) || value == null) return value;
      foreach (var (name, args) in Parse(processors))
      {
        switch (name.ToLowerInvariant())
        {
          case "invert": if (value is float f) value = -f; break;
          case "invertvector2":
            if (value is Vector2 iv) value = new Vector2(Arg(args, "invertX", 1) != 0 ? -iv.x : iv.x, Arg(args, "invertY", 1) != 0 ? -iv.y : iv.y);
            break;
          case "scale": if (value is float sf) value = sf * Arg(args, "factor", 1); break;
          case "scalevector2": if (value is Vector2 sv) value = new Vector2(sv.x * Arg(args, "x", 1), sv.y * Arg(args, "y", 1)); break;
          case "normalizevector2": if (value is Vector2 nv && nv.magnitude > 0) value = nv / nv.magnitude; break;
          case "clamp": if (value is float cf) value = Math.Min(Math.Max(cf, Arg(args, "min", 0)), Arg(args, "max", 0)); break;
          default:
            // Processors that Unity applies, such as stickDeadzone, axisDeadzone and normalize,
            // are skipped here after a single warning per name. The value passes through them
            // unchanged.
            if (warned.Add(name)) Debug.LogWarning("Input stand-in: processor '" + name + "' is not modelled and is skipped");
            break;
        }
      }
      return value;
    }

    /// <summary>"name(a=1,b=2),other" → [(name, {a:1, b:2}), (other, {})].</summary>
    public static List<(string name, Dictionary<string, string> args)> Parse(string list)
    {
      var result = new List<(string, Dictionary<string, string>)>();
      int i = 0;
      while (i < list.Length)
      {
        int open = list.IndexOf('(', i), comma = list.IndexOf(',', i);
        if (comma >= 0 && (open < 0 || comma < open))
        {
          if (comma > i) result.Add((list.Substring(i, comma - i).Trim(), new Dictionary<string, string>()));
          i = comma + 1;
          continue;
        }
        if (open < 0)
        {
          string rest = list.Substring(i).Trim();
          if (rest.Length > 0) result.Add((rest, new Dictionary<string, string>()));
          break;
        }
        int close = list.IndexOf(')', open);
        if (close < 0) close = list.Length;
        var args = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (string kv in list.Substring(open + 1, close - open - 1).Split(','))
        {
          int eq = kv.IndexOf('=');
          if (eq > 0) args[kv.Substring(0, eq).Trim()] = kv.Substring(eq + 1).Trim();
        }
        result.Add((list.Substring(i, open - i).Trim(), args));
        i = close + 1;
        while (i < list.Length && (list[i] == ',' || list[i] == ' ')) i++;
      }
      return result;
    }

    public static float Arg(Dictionary<string, string> args, string name, float fallback)
    {
      if (args == null || !args.TryGetValue(name, out string s)) return fallback;
      if (bool.TryParse(s, out bool b)) return b ? 1 : 0;
      return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : fallback;
    }
  }

  internal static class Json
  {
    public static string Str(JsonElement e, string prop) => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(prop, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
    public static bool Bool(JsonElement e, string prop) => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(prop, out JsonElement v) && v.ValueKind == JsonValueKind.True;
    public static IEnumerable<JsonElement> Array(JsonElement e, string prop)
      => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(prop, out JsonElement v) && v.ValueKind == JsonValueKind.Array ? v.EnumerateArray().ToArray() : new JsonElement[0];
  }
}
