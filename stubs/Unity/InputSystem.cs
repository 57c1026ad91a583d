// A plain stand-in for Unity's Input System package (not Unity itself): devices (Keyboard, Mouse,
// Gamepad, Touchscreen) and their controls, control paths, and the input update. Nothing reads real
// hardware: the host (or an on-screen control) queues values for controls, and each frame's input update
// (before Update) writes them into the devices and drives the actions bound to those controls, as
// Unity's input events do.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem.Utilities
{
  /// <summary>A read-only view of an array, as the Input System hands out its lists.</summary>
  public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
  {
    readonly TValue[] array;
    public ReadOnlyArray(TValue[] array) { this.array = array; }
    public int Count => array?.Length ?? 0;
    public TValue this[int index]
    {
      get
      {
        if (index < 0 || index >= Count) throw new ArgumentOutOfRangeException(nameof(index));
        return array[index];
      }
    }
    public TValue[] ToArray() => array == null ? new TValue[0] : (TValue[])array.Clone();
    public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)(array ?? new TValue[0])).GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public static implicit operator ReadOnlyArray<TValue>(TValue[] array) => new ReadOnlyArray<TValue>(array);
  }
}

namespace UnityEngine.InputSystem
{
  /// <summary>A control of a device (a key, a button, a stick, an axis). Devices are controls too.</summary>
  public abstract class InputControl
  {
    internal string m_Name;
    internal string m_DisplayName;
    internal string[] m_Layouts = { "Control" };
    internal string[] m_Aliases = new string[0];
    internal string[] m_Usages = new string[0];
    internal bool m_Synthetic;
    internal InputDevice m_Device;
    internal InputControl m_Parent;
    internal readonly List<InputControl> m_Children = new List<InputControl>();
    internal int m_PressedUpdate = -1, m_ReleasedUpdate = -1;

    public string name => m_Name;
    public string displayName => m_DisplayName;
    public string layout => m_Layouts[0];
    /// <summary>The absolute path, for example "/Keyboard/space".</summary>
    public string path => m_Parent == null ? "/" + m_Name : m_Parent.path + "/" + m_Name;
    public InputDevice device => m_Device;
    public InputControl parent => m_Parent;
    public ReadOnlyArray<InputControl> children => m_Children.ToArray();
    public ReadOnlyArray<string> usages => m_Usages;
    /// <summary>A control whose value is computed from other controls (anyKey, a stick's up).</summary>
    public bool synthetic => m_Synthetic;

    /// <summary>The child at the relative path ("leftStick/up").</summary>
    public InputControl this[string path]
    {
      get
      {
        InputControl c = this;
        foreach (string part in path.Split('/'))
        {
          c = c.m_Children.FirstOrDefault(x => ControlPaths.NameMatches(x, part));
          if (c == null) throw new KeyNotFoundException("Cannot find control '" + path + "' as child of '" + this.path + "'");
        }
        return c;
      }
    }

    public abstract object ReadValueAsObject();
    /// <summary>How far the control is actuated (0 at rest).</summary>
    public virtual float EvaluateMagnitude() => 0f;
    public override string ToString() => layout + ":" + path;

    /// <summary>The path below the device ("leftStick/up").</summary>
    internal string localPath => m_Parent == null ? "" : m_Parent.m_Parent == null ? m_Name : m_Parent.localPath + "/" + m_Name;
    internal bool IsLayout(string name) => m_Layouts.Any(l => string.Equals(l, name, StringComparison.OrdinalIgnoreCase));
    /// <summary>Writes a state value (a float or a Vector2) into the control.</summary>
    internal virtual void Write(object value) => throw new NotSupportedException("Control '" + path + "' cannot be written to");
    internal virtual object DefaultValue => 0f;
    internal virtual bool CanWrite => false;

    internal T Add<T>(T child, string name, params string[] aliases) where T : InputControl
    {
      child.m_Name = name;
      // Display names are built from the control's own name by ControlPaths.Nice. In Unity they
      // come from the layout, and a key's name follows the current keyboard layout, so "space"
      // reads "Space" here whatever that layout is.
      child.m_DisplayName = ControlPaths.Nice(name);
      child.m_Aliases = aliases;
      child.m_Parent = this;
      child.m_Device = m_Device ?? (InputDevice)this;
      m_Children.Add(child);
      return child;
    }

    internal IEnumerable<InputControl> Descendants()
    {
      foreach (InputControl c in m_Children)
      {
        yield return c;
        foreach (InputControl d in c.Descendants()) yield return d;
      }
    }
  }

  /// <summary>A control with a value of type <typeparamref name="TValue"/>.</summary>
  public abstract class InputControl<TValue> : InputControl where TValue : struct
  {
    public abstract TValue ReadValue();
    public override object ReadValueAsObject() => ReadValue();
  }
}

namespace UnityEngine.InputSystem.Controls
{
  /// <summary>A float control. Its value is either stored or computed from its parent (a stick's x).</summary>
  public class AxisControl : InputControl<float>
  {
    internal float m_Value;
    internal Func<float> m_Read;
    internal Action<float> m_Write;
    public AxisControl() { m_Layouts = new[] { "Axis" }; }
    public override float ReadValue() => m_Read != null ? m_Read() : m_Value;
    public override float EvaluateMagnitude() => Math.Abs(ReadValue());
    internal override bool CanWrite => m_Read == null || m_Write != null;
    internal override void Write(object value)
    {
      float v = Convert.ToSingle(value);
      if (m_Write != null) m_Write(v);
      else if (m_Read != null) throw new NotSupportedException("Control '" + path + "' is computed from other controls");
      else m_Value = v;
    }
  }

  /// <summary>A button: pressed at or above its press point (0.5).</summary>
  public class ButtonControl : AxisControl
  {
    public float pressPoint = -1f;
    public ButtonControl() { m_Layouts = new[] { "Button", "Axis" }; }
    internal float pressPointOrDefault => pressPoint > 0 ? pressPoint : InputSystem.DefaultButtonPressPoint;
    public bool isPressed => ReadValue() >= pressPointOrDefault;
    /// <summary>The button went down during this frame's input update.</summary>
    public bool wasPressedThisFrame => m_PressedUpdate == InputState.updateCount;
    /// <summary>The button went up during this frame's input update.</summary>
    public bool wasReleasedThisFrame => m_ReleasedUpdate == InputState.updateCount;
  }

  /// <summary>A key of the keyboard.</summary>
  public class KeyControl : ButtonControl
  {
    public Key keyCode { get; internal set; }
    public KeyControl() { m_Layouts = new[] { "Key", "Button", "Axis" }; }
  }

  /// <summary>The keyboard's anyKey: pressed while any key is.</summary>
  public class AnyKeyControl : ButtonControl
  {
    public AnyKeyControl() { m_Layouts = new[] { "AnyKey", "Button", "Axis" }; m_Synthetic = true; }
  }

  /// <summary>A two-dimensional control with x and y axes.</summary>
  public class Vector2Control : InputControl<Vector2>
  {
    internal Vector2 m_Value;
    public AxisControl x { get; internal set; }
    public AxisControl y { get; internal set; }
    public Vector2Control() { m_Layouts = new[] { "Vector2" }; }
    public override Vector2 ReadValue() => m_Value;
    public override float EvaluateMagnitude() => ReadValue().magnitude;
    internal override object DefaultValue => new Vector2(0, 0);
    internal override bool CanWrite => true;
    internal override void Write(object value) => m_Value = (Vector2)value;

    internal void AddAxes()
    {
      x = Add(new AxisControl { m_Read = () => ReadValue().x, m_Write = v => Write(new Vector2(v, ReadValue().y)) }, "x");
      y = Add(new AxisControl { m_Read = () => ReadValue().y, m_Write = v => Write(new Vector2(ReadValue().x, v)) }, "y");
      // In Unity a Vector2 control's x and y are ordinary controls, not synthetic. Here they are
      // marked synthetic, so InputState.Remove skips them when it returns controls to rest.
      x.m_Synthetic = y.m_Synthetic = true;
    }
  }

  /// <summary>A thumbstick: a Vector2 with up/down/left/right buttons computed from it.</summary>
  public class StickControl : Vector2Control
  {
    public ButtonControl up { get; internal set; }
    public ButtonControl down { get; internal set; }
    public ButtonControl left { get; internal set; }
    public ButtonControl right { get; internal set; }
    public StickControl() { m_Layouts = new[] { "Stick", "Vector2" }; }

    internal void Build()
    {
      AddAxes();
      up = Add(Half(() => Math.Max(0, m_Value.y), v => m_Value.y = v > 0 ? v : Math.Min(m_Value.y, 0)), "up");
      down = Add(Half(() => Math.Max(0, -m_Value.y), v => m_Value.y = v > 0 ? -v : Math.Max(m_Value.y, 0)), "down");
      left = Add(Half(() => Math.Max(0, -m_Value.x), v => m_Value.x = v > 0 ? -v : Math.Max(m_Value.x, 0)), "left");
      right = Add(Half(() => Math.Max(0, m_Value.x), v => m_Value.x = v > 0 ? v : Math.Min(m_Value.x, 0)), "right");
    }

    static ButtonControl Half(Func<float> read, Action<float> write) => new ButtonControl { m_Read = read, m_Write = write, m_Synthetic = true };
  }

  /// <summary>A d-pad: four buttons, read together as a Vector2.</summary>
  public class DpadControl : Vector2Control
  {
    public ButtonControl up { get; internal set; }
    public ButtonControl down { get; internal set; }
    public ButtonControl left { get; internal set; }
    public ButtonControl right { get; internal set; }
    public DpadControl() { m_Layouts = new[] { "Dpad", "Vector2" }; }
    /// <summary>
    /// A diagonal is not normalized here. With up and right pressed this gives (1, 1), of length
    /// about 1.41, whereas Unity's d-pad normalizes it to about (0.71, 0.71).
    /// </summary>
    public override Vector2 ReadValue() => new Vector2((right.isPressed ? 1 : 0) - (left.isPressed ? 1 : 0), (up.isPressed ? 1 : 0) - (down.isPressed ? 1 : 0));
    internal override void Write(object value)
    {
      Vector2 v = (Vector2)value;
      up.m_Value = v.y > 0 ? 1 : 0; down.m_Value = v.y < 0 ? 1 : 0;
      right.m_Value = v.x > 0 ? 1 : 0; left.m_Value = v.x < 0 ? 1 : 0;
    }

    internal void Build()
    {
      up = Add(new ButtonControl(), "up");
      down = Add(new ButtonControl(), "down");
      left = Add(new ButtonControl(), "left");
      right = Add(new ButtonControl(), "right");
      x = Add(new AxisControl { m_Read = () => ReadValue().x, m_Synthetic = true }, "x");
      y = Add(new AxisControl { m_Read = () => ReadValue().y, m_Synthetic = true }, "y");
    }
  }
}

namespace UnityEngine.InputSystem
{
  /// <summary>What an input device reports about itself.</summary>
  [Serializable]
  public struct InputDeviceDescription
  {
    /// <summary>
    /// Unity's description also carries manufacturer, serial and capabilities. This stub has only
    /// these four fields, and empty checks three of them.
    /// </summary>
    public string interfaceName { get; set; }
    public string deviceClass { get; set; }
    public string product { get; set; }
    public string version { get; set; }
    public bool empty => string.IsNullOrEmpty(interfaceName) && string.IsNullOrEmpty(deviceClass) && string.IsNullOrEmpty(product);
  }

  public enum InputDeviceChange { Added, Removed, Disconnected, Reconnected, Enabled, Disabled, UsageChanged, ConfigurationChanged, SoftReset, HardReset }

  /// <summary>An input device. Its controls keep the values the input updates wrote.</summary>
  public class InputDevice : InputControl
  {
    internal List<InputControl> m_All = new List<InputControl>();
    public InputDeviceDescription description { get; internal set; }
    public bool added => InputState.devices.Contains(this);
    /// <summary>
    /// In Unity an added device can be disabled (InputSystem.DisableDevice). Here enabled only
    /// mirrors added, so every added device reads as enabled.
    /// </summary>
    public bool enabled => added;
    public ReadOnlyArray<InputControl> allControls => m_All.ToArray();
    public override object ReadValueAsObject() => throw new NotSupportedException("A device has no single value; read its controls");
    /// <summary>Makes this the device that Keyboard.current / Gamepad.current / Mouse.current return.</summary>
    public virtual void MakeCurrent() { }
    internal virtual void OnRemoved() { }

    internal void Finish(string layout, params string[] baseLayouts)
    {
      m_Layouts = new[] { layout }.Concat(baseLayouts).ToArray();
      m_Name = layout;
      m_DisplayName = layout;
      m_Device = this;
      description = new InputDeviceDescription { deviceClass = layout, product = layout };
      m_All = Descendants().ToList();
    }
  }

  /// <summary>The keys of a keyboard, as Unity names them.</summary>
  public enum Key
  {
    /// <summary>
    /// A subset of Unity's Key enum in the same order. The OEM keys and the alias members
    /// (LeftWindows, AltGr and the like) are missing, so those names do not compile against this
    /// stub.
    /// </summary>
    None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
    A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
    LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
    LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
    NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
    Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
    F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
  }

  public class Keyboard : InputDevice
  {
    readonly KeyControl[] keyControls;
    public static Keyboard current { get; internal set; }
    public AnyKeyControl anyKey { get; }
    public ReadOnlyArray<KeyControl> allKeys => keyControls.Where(k => k != null).ToArray();
    public KeyControl this[Key key] => key > Key.None && (int)key < keyControls.Length ? keyControls[(int)key] : throw new ArgumentOutOfRangeException(nameof(key));

    /// <summary>
    /// The only per-key property here. Unity's Keyboard also has spaceKey, enterKey, shiftKey and
    /// the rest; here every other key is reached through this[Key], and shift, ctrl and alt only by
    /// control path.
    /// </summary>
    public KeyControl escapeKey => this[Key.Escape];

    public Keyboard()
    {
      anyKey = Add(new AnyKeyControl(), "anyKey");
      Key[] keys = (Key[])Enum.GetValues(typeof(Key));
      keyControls = new KeyControl[keys.Max(k => (int)k) + 1];
      foreach (Key k in keys)
      {
        if (k == Key.None) continue;
        string n = k.ToString();
        string name = n.StartsWith("Digit") ? n.Substring(5) : char.ToLowerInvariant(n[0]) + n.Substring(1);
        string[] aliases = k == Key.LeftMeta ? new[] { "leftWindows", "leftCommand", "leftApple" }
          : k == Key.RightMeta ? new[] { "rightWindows", "rightCommand", "rightApple" } : k == Key.RightAlt ? new[] { "altGr" } : new string[0];
        keyControls[(int)k] = Add(new KeyControl { keyCode = k }, name, aliases);
      }
      keyControls[(int)Key.Enter].m_Usages = new[] { "Submit" };
      keyControls[(int)Key.Escape].m_Usages = new[] { "Back", "Cancel" };
      anyKey.m_Read = () => keyControls.Any(c => c != null && c.isPressed) ? 1f : 0f;
      foreach (var (name, a, b) in new[] { ("shift", Key.LeftShift, Key.RightShift), ("ctrl", Key.LeftCtrl, Key.RightCtrl), ("alt", Key.LeftAlt, Key.RightAlt) })
      {
        KeyControl l = keyControls[(int)a], r = keyControls[(int)b];
        Add(new ButtonControl { m_Read = () => Math.Max(l.ReadValue(), r.ReadValue()), m_Synthetic = true }, name);
      }
      Finish("Keyboard");
    }

    public override void MakeCurrent() => current = this;
    internal override void OnRemoved() { if (current == this) current = InputState.devices.OfType<Keyboard>().LastOrDefault(d => d != this); }
  }

  public class Mouse : InputDevice
  {
    public static Mouse current { get; internal set; }
    public Vector2Control position { get; }
    public Vector2Control delta { get; }
    public Vector2Control scroll { get; }
    public ButtonControl leftButton { get; }
    public ButtonControl rightButton { get; }
    public ButtonControl middleButton { get; }

    public Mouse()
    {
      position = Add(new Vector2Control(), "position");
      position.AddAxes();
      delta = Add(new Vector2Control(), "delta");
      delta.AddAxes();
      scroll = Add(new Vector2Control(), "scroll");
      scroll.AddAxes();
      leftButton = Add(new ButtonControl(), "leftButton");
      rightButton = Add(new ButtonControl(), "rightButton");
      middleButton = Add(new ButtonControl(), "middleButton");
      Add(new ButtonControl { m_Read = () => leftButton.ReadValue(), m_Synthetic = true }, "press");
      Finish("Mouse", "Pointer");
    }

    public override void MakeCurrent() => current = this;
    internal override void OnRemoved() { if (current == this) current = InputState.devices.OfType<Mouse>().LastOrDefault(d => d != this); }
  }

  public class Gamepad : InputDevice
  {
    public static Gamepad current { get; internal set; }
    public static ReadOnlyArray<Gamepad> all => InputState.devices.OfType<Gamepad>().ToArray();
    public ButtonControl buttonSouth { get; }
    public ButtonControl buttonEast { get; }
    public ButtonControl buttonWest { get; }
    public ButtonControl buttonNorth { get; }
    public ButtonControl leftShoulder { get; }
    public ButtonControl rightShoulder { get; }
    public ButtonControl leftTrigger { get; }
    public ButtonControl rightTrigger { get; }
    public ButtonControl startButton { get; }
    public ButtonControl selectButton { get; }
    public ButtonControl leftStickButton { get; }
    public ButtonControl rightStickButton { get; }
    public StickControl leftStick { get; }
    public StickControl rightStick { get; }
    public DpadControl dpad { get; }

    public Gamepad()
    {
      dpad = Add(new DpadControl(), "dpad");
      dpad.Build();
      buttonSouth = Add(new ButtonControl { m_Usages = new[] { "PrimaryAction", "Submit" } }, "buttonSouth", "a", "cross");
      buttonEast = Add(new ButtonControl { m_Usages = new[] { "Back", "Cancel" } }, "buttonEast", "b", "circle");
      buttonWest = Add(new ButtonControl { m_Usages = new[] { "SecondaryAction" } }, "buttonWest", "x", "square");
      buttonNorth = Add(new ButtonControl(), "buttonNorth", "y", "triangle");
      leftStickButton = Add(new ButtonControl(), "leftStickPress");
      rightStickButton = Add(new ButtonControl(), "rightStickPress");
      leftShoulder = Add(new ButtonControl(), "leftShoulder");
      rightShoulder = Add(new ButtonControl(), "rightShoulder");
      startButton = Add(new ButtonControl { m_Usages = new[] { "Menu" } }, "start");
      selectButton = Add(new ButtonControl(), "select");
      // Unity gives a gamepad's sticks a stickDeadzone processor, so small deflections read as
      // zero. These sticks have no processors: a written value is read back unchanged.
      leftStick = Add(new StickControl { m_Usages = new[] { "Primary2DMotion" } }, "leftStick");
      leftStick.Build();
      rightStick = Add(new StickControl { m_Usages = new[] { "Secondary2DMotion" } }, "rightStick");
      rightStick.Build();
      leftTrigger = Add(new ButtonControl(), "leftTrigger");
      rightTrigger = Add(new ButtonControl(), "rightTrigger");
      Finish("Gamepad");
    }

    public override void MakeCurrent() => current = this;
    internal override void OnRemoved() { if (current == this) current = InputState.devices.OfType<Gamepad>().LastOrDefault(d => d != this); }
  }

  /// <summary>A touchscreen as a pointer: where its finger is (in pixels) and whether it is down.
  /// There is none unless the host puts a finger on the screen (UnityHost.TouchDown).</summary>
  public class Touchscreen : InputDevice
  {
    /// <summary>
    /// Only one finger is modeled, through the Pointer-style position and press. Unity's
    /// Touchscreen also has primaryTouch and a touches array for several fingers.
    /// </summary>
    public static Touchscreen current { get; internal set; }
    public Vector2Control position { get; }
    public ButtonControl press { get; }

    public Touchscreen()
    {
      position = Add(new Vector2Control(), "position");
      position.AddAxes();
      press = Add(new ButtonControl(), "press");
      Finish("Touchscreen", "Pointer");
    }

    public override void MakeCurrent() => current = this;
    internal override void OnRemoved() { if (current == this) current = InputState.devices.OfType<Touchscreen>().LastOrDefault(d => d != this); }
  }

  /// <summary>The Input System's device list and device events.</summary>
  public static class InputSystem
  {
    /// <summary>
    /// A fixed press point. In Unity the fallback for a button whose pressPoint is unset is
    /// InputSystem.settings.defaultButtonPressPoint, which can be changed; here it is always 0.5.
    /// </summary>
    internal const float DefaultButtonPressPoint = 0.5f;

    public static ReadOnlyArray<InputDevice> devices => InputState.devices.ToArray();
    public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

    public static TDevice AddDevice<TDevice>(string name = null) where TDevice : InputDevice, new() => (TDevice)InputState.Add(new TDevice(), name);
    public static InputDevice AddDevice(string layout, string name = null) => InputState.Add(InputState.Create(layout), name);
    public static void RemoveDevice(InputDevice device) => InputState.Remove(device);

    internal static void Notify(InputDevice device, InputDeviceChange change)
    {
      if (onDeviceChange == null) return;
      foreach (Action<InputDevice, InputDeviceChange> h in onDeviceChange.GetInvocationList())
      {
        try { h(device, change); }
        catch (Exception e) { Engine.Report(e); }
      }
    }
    internal static void ClearListeners() { onDeviceChange = null; }
  }

  /// <summary>The devices' state and the input update that runs at the start of each frame.</summary>
  internal static class InputState
  {
    internal static readonly List<InputDevice> devices = new List<InputDevice>();
    static readonly List<(InputControl control, object value)> queue = new List<(InputControl, object)>();
    /// <summary>Counts the input updates (one per frame); "this frame" means the latest one.</summary>
    internal static int updateCount;
    /// <summary>Bumped whenever what bindings resolve to may have changed (devices, overrides, masks).</summary>
    internal static int version;

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Hook()
    {
      Engine.FrameStart += Update;
      UnityHost.ResetParts += Reset;
      AddDefaults();
    }

    static void AddDefaults()
    {
      // At start and after every reset there is one keyboard and one mouse and no gamepad,
      // whatever hardware the machine has, unlike Unity, which adds the devices it detects.
      Add(new Keyboard(), null);
      Add(new Mouse(), null);
    }

    internal static InputDevice Create(string layout)
    {
      switch (layout?.ToLowerInvariant())
      {
        case "keyboard": return new Keyboard();
        case "mouse": return new Mouse();
        case "gamepad": return new Gamepad();
        // Unity creates a device for any registered layout name, Touchscreen included. Here only
        // these three layouts work; any other name, and null, throws.
        default: throw new ArgumentException("Cannot create a device of layout '" + layout + "'; this stand-in has Keyboard, Mouse and Gamepad");
      }
    }

    internal static InputDevice Add(InputDevice device, string name)
    {
      string baseName = name ?? device.m_Name;
      string unique = baseName;
      for (int i = 1; devices.Any(d => string.Equals(d.m_Name, unique, StringComparison.OrdinalIgnoreCase)); i++) unique = baseName + i;
      device.m_Name = unique;
      devices.Add(device);
      version++;
      device.MakeCurrent();
      InputSystem.Notify(device, InputDeviceChange.Added);
      return device;
    }

    internal static void Remove(InputDevice device)
    {
      if (device == null || !devices.Contains(device)) return;
      // Its controls return to rest first, so the actions they drive are canceled.
      foreach (InputControl c in device.m_All.ToArray())
        if (!c.m_Synthetic && c.EvaluateMagnitude() > 0) Apply(c, c.DefaultValue);
      devices.Remove(device);
      queue.RemoveAll(e => e.control.m_Device == device);
      version++;
      device.OnRemoved();
      Users.InputUser.OnDeviceRemoved(device);
      InputSystem.Notify(device, InputDeviceChange.Removed);
    }

    /// <summary>Queues a value for a control; the next input update writes it.</summary>
    internal static void Queue(InputControl control, object value)
    {
      if (control == null) throw new ArgumentNullException(nameof(control));
      if (!devices.Contains(control.m_Device)) throw new InvalidOperationException("Device '" + control.m_Device?.name + "' has not been added");
      if (control is Vector2Control) value = value is Vector2 ? value : throw new ArgumentException("Control '" + control.path + "' takes a Vector2", nameof(value));
      else value = value is Vector2 v ? v.magnitude : Convert.ToSingle(value);
      queue.Add((control, value));
    }

    /// <summary>Queues values for the controls an action is bound to (the host's Drive / Release):
    /// on every asset that has the action enabled, or on <paramref name="only"/>. Returns whether one had it.</summary>
    internal static bool DriveAction(string actionPath, object value, InputActionAsset only)
    {
      bool any = false;
      HashSet<InputControl> done = new HashSet<InputControl>();
      foreach (InputActionAsset asset in only != null ? new[] { only } : InputActionAsset.s_All.ToArray())
      {
        InputAction action = asset.FindAction(actionPath);
        if (action == null) continue;
        if (value == null)
        {
          // Release: every bound control that is actuated, or about to be.
          foreach (InputAction.Entry e in action.Resolved())
            if ((e.control.EvaluateMagnitude() > 0 || queue.Any(q => q.control == e.control)) && done.Add(e.control)) Queue(e.control, e.control.DefaultValue);
          any = true;
          continue;
        }
        if (!action.enabled) continue;
        var writes = Pick(action.Resolved(), value);
        foreach (var (control, v) in writes) if (done.Add(control)) Queue(control, v);
        any |= writes.Count > 0;
      }
      return any;
    }

    /// <summary>The controls (and values) that give an action this value: the first plain binding to a
    /// control of that kind, else a composite's parts (keys of a 2DVector are pressed or not).</summary>
    static List<(InputControl, object)> Pick(List<InputAction.Entry> res, object value)
    {
      var writes = new List<(InputControl, object)>();
      bool vector = value is Vector2;
      foreach (InputAction.Entry e in res)
        if (e.composite < 0 && e.control.CanWrite && (vector ? e.control is Vector2Control : e.control is AxisControl))
        {
          writes.Add((e.control, value));
          return writes;
        }
      foreach (var group in res.Where(e => e.composite >= 0).GroupBy(e => e.composite))
      {
        InputControl Part(string name) => group.FirstOrDefault(e => string.Equals(e.part, name, StringComparison.OrdinalIgnoreCase) && e.control.CanWrite).control;
        void Set(string name, float v)
        {
          InputControl c = Part(name);
          if (c != null) writes.Add((c, c is KeyControl ? (v > 0 ? 1f : 0f) : v));
        }
        if (vector && Part("up") != null)
        {
          Vector2 v = (Vector2)value;
          Set("up", Math.Max(0, v.y)); Set("down", Math.Max(0, -v.y)); Set("left", Math.Max(0, -v.x)); Set("right", Math.Max(0, v.x));
          return writes;
        }
        if (!vector && Part("positive") != null)
        {
          float f = (float)value;
          Set("positive", Math.Max(0, f)); Set("negative", Math.Max(0, -f));
          return writes;
        }
        if (!vector && Part("button") != null)
        {
          Set("modifier", (float)value); Set("button", (float)value);
          return writes;
        }
      }
      return writes;
    }

    /// <summary>Queues a value for the first control on <paramref name="controlPath"/> (the host's DriveControl).</summary>
    internal static void DriveControl(string controlPath, object value)
    {
      InputControl c = ControlPaths.Resolve(controlPath, devices).FirstOrDefault(x => x.CanWrite)
        ?? throw new ArgumentException("No device has a control at '" + controlPath + "'", nameof(controlPath));
      Queue(c, value ?? c.DefaultValue);
    }

    internal static void Update()
    {
      updateCount++;
      // A mouse's delta and scroll are per-frame motion: they return to rest at each update.
      foreach (Mouse m in devices.OfType<Mouse>().ToArray())
      {
        if (m.delta.ReadValue() != new Vector2(0, 0)) Apply(m.delta, new Vector2(0, 0));
        if (m.scroll.ReadValue() != new Vector2(0, 0)) Apply(m.scroll, new Vector2(0, 0));
      }
      InputAction.RunInitialStateChecks();
      var batch = queue.ToArray();
      queue.Clear();
      foreach (var e in batch) if (devices.Contains(e.control.m_Device)) Apply(e.control, e.value);
      InputActionRebindingExtensions.RebindingOperation.CheckTimers();
    }

    /// <summary>Writes one value into a control and drives what listens to the controls it changed.</summary>
    static void Apply(InputControl control, object value)
    {
      InputDevice dev = control.m_Device;
      List<InputControl> all = dev.m_All;
      object[] before = new object[all.Count];
      bool[] pressedBefore = new bool[all.Count];
      for (int i = 0; i < all.Count; i++)
      {
        before[i] = all[i].ReadValueAsObject();
        pressedBefore[i] = all[i] is ButtonControl b && b.isPressed;
      }
      try { control.Write(value); }
      catch (Exception e) { Engine.Report(e); return; }
      dev.MakeCurrent();
      List<InputControl> changedControls = new List<InputControl>();
      for (int i = 0; i < all.Count; i++)
      {
        if (!Equals(before[i], all[i].ReadValueAsObject())) changedControls.Add(all[i]);
        if (all[i] is ButtonControl b)
        {
          bool now = b.isPressed;
          if (now && !pressedBefore[i]) b.m_PressedUpdate = updateCount;
          if (!now && pressedBefore[i]) b.m_ReleasedUpdate = updateCount;
        }
      }
      if (changedControls.Count == 0) return;
      // The written control leads, so an action bound to it reports it rather than a computed one.
      if (changedControls.Remove(control)) changedControls.Insert(0, control);
      // A waiting interactive rebinding takes the controls it matches; the actions do not see them.
      if (InputActionRebindingExtensions.RebindingOperation.Intercept(changedControls)) return;
      InputAction.OnControlsChanged(changedControls);
      PlayerInputManager.OnControlsChanged(changedControls);
    }

    internal static void Reset()
    {
      InputAction.ResetAll();
      InputActionRebindingExtensions.RebindingOperation.ResetAll();
      Users.InputUser.ResetAll();
      PlayerInput.ResetAll();
      PlayerInputManager.ResetAll();
      OnScreen.OnScreenControl.ResetAll();
      EnhancedTouch.EnhancedTouchSupport.ResetAll();
      Input.ResetAll();
      Cursor.ResetAll();
      InputSystem.ClearListeners();
      queue.Clear();
      devices.Clear();
      Keyboard.current = null; Mouse.current = null; Gamepad.current = null; Touchscreen.current = null;
      updateCount = 0;
      version++;
      AddDefaults();
    }
  }

  /// <summary>Control paths: "&lt;Keyboard&gt;/space", "&lt;Gamepad&gt;/leftStick/up", "*/{Submit}", "/Gamepad1/buttonSouth".</summary>
  internal static class ControlPaths
  {
    static readonly Dictionary<string, string[]> parsed = new Dictionary<string, string[]>();

    static string[] Parse(string path)
    {
      if (parsed.TryGetValue(path, out string[] parts)) return parts;
      parts = path.TrimStart('/').Split('/').Select(p => p.Trim()).ToArray();
      parsed[path] = parts;
      return parts;
    }

    /// <summary>The controls of <paramref name="devices"/> that <paramref name="path"/> names.</summary>
    public static IEnumerable<InputControl> Resolve(string path, IEnumerable<InputDevice> devices)
    {
      if (string.IsNullOrEmpty(path)) yield break;
      string[] parts = Parse(path);
      foreach (InputDevice d in devices)
      {
        if (!DeviceMatches(d, parts[0])) continue;
        if (parts.Length == 1) { yield return d; continue; }
        foreach (InputControl c in d.m_All)
          if (ControlMatches(c, parts)) yield return c;
      }
    }

    public static bool Matches(string path, InputControl control)
    {
      if (string.IsNullOrEmpty(path) || control == null) return false;
      string[] parts = Parse(path);
      if (!DeviceMatches(control.m_Device, parts[0])) return false;
      return parts.Length == 1 ? control is InputDevice : ControlMatches(control, parts);
    }

    /// <summary>Whether the path names a device this one could be ("&lt;Gamepad&gt;" for any gamepad).</summary>
    public static bool DeviceMatches(InputDevice d, string part)
    {
      if (part == "*") return true;
      int brace = part.IndexOf('{');
      if (brace >= 0) part = part.Substring(0, brace);
      if (part.StartsWith("<"))
        return d.IsLayout(part.Trim('<', '>'));
      return Wildcard(d.m_Name, part);
    }

    static bool ControlMatches(InputControl c, string[] parts)
    {
      InputControl at = c;
      for (int i = parts.Length - 1; i >= 1; i--, at = at.m_Parent)
      {
        if (at == null || at is InputDevice) return false;
        if (!NameMatches(at, parts[i])) return false;
      }
      return at is InputDevice;
    }

    public static bool NameMatches(InputControl c, string part)
    {
      if (part == "*") return true;
      if (part.StartsWith("{")) return c.m_Usages.Any(u => string.Equals(u, part.Trim('{', '}'), StringComparison.OrdinalIgnoreCase));
      if (part.StartsWith("<")) return c.IsLayout(part.Trim('<', '>'));
      if (part.StartsWith("#(")) return string.Equals(c.m_DisplayName, part.Substring(2).TrimEnd(')'), StringComparison.OrdinalIgnoreCase);
      return Wildcard(c.m_Name, part) || c.m_Aliases.Any(a => Wildcard(a, part));
    }

    static bool Wildcard(string name, string pattern)
    {
      if (!pattern.Contains('*')) return string.Equals(name, pattern, StringComparison.OrdinalIgnoreCase);
      string[] pieces = pattern.Split('*');
      int at = 0;
      for (int i = 0; i < pieces.Length; i++)
      {
        int found = name.IndexOf(pieces[i], at, StringComparison.OrdinalIgnoreCase);
        if (found < 0 || (i == 0 && found != 0)) return false;
        at = found + pieces[i].Length;
      }
      return pieces[pieces.Length - 1].Length == 0 || at == name.Length;
    }

    /// <summary>The path a rebinding records for a control: the device's layout and the control's place in it.</summary>
    public static string Generalized(InputControl c) => "<" + c.m_Device.layout + ">/" + c.localPath;

    /// <summary>"buttonSouth" → "Button South", "f1" → "F1".</summary>
    public static string Nice(string name)
    {
      var sb = new System.Text.StringBuilder();
      for (int i = 0; i < name.Length; i++)
      {
        char ch = name[i];
        if (i == 0) sb.Append(char.ToUpperInvariant(ch));
        else if (char.IsUpper(ch) || (char.IsDigit(ch) && !char.IsDigit(name[i - 1]) && name.Length > 3)) sb.Append(' ').Append(ch);
        else sb.Append(ch);
      }
      return sb.ToString();
    }
  }
}
