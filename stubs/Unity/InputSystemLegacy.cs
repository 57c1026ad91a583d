// A plain stand-in for Unity's old Input class, Cursor and the IMGUI Event (not Unity itself). The
// old Input reads the same devices as the Input System stand-in (Keyboard, Mouse, Gamepad), through
// the axes and buttons of Unity's default Input Manager settings. There is no touchscreen, so there
// are no touches, and no IMGUI, so there is no current Event.
using System;
using System.Linq;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
  /// <summary>A touch of the old Input API.</summary>
  public struct Touch
  {
    public Vector2 position;
  }

  /// <summary>The old Input API over the default Input Manager axes (Horizontal, Vertical, Fire1-3,
  /// Jump, Mouse X/Y, Mouse ScrollWheel, Submit, Cancel).</summary>
  public static class Input
  {
    /// <summary>One entry of the Input Manager: buttons (control paths) for each side, or a device axis.</summary>
    sealed class Axis
    {
      public string name;
      public string[] negative = new string[0];
      public string[] positive = new string[0];
      public string axis;
      public float dead;
      public float scale = 1f;
    }

    static readonly Axis[] axes =
    {
      new Axis { name = "Horizontal", negative = new[] { "<Keyboard>/leftArrow", "<Keyboard>/a" }, positive = new[] { "<Keyboard>/rightArrow", "<Keyboard>/d" } },
      new Axis { name = "Horizontal", axis = "<Gamepad>/leftStick/x", dead = 0.19f },
      new Axis { name = "Vertical", negative = new[] { "<Keyboard>/downArrow", "<Keyboard>/s" }, positive = new[] { "<Keyboard>/upArrow", "<Keyboard>/w" } },
      new Axis { name = "Vertical", axis = "<Gamepad>/leftStick/y", dead = 0.19f },
      new Axis { name = "Fire1", positive = new[] { "<Keyboard>/leftCtrl", "<Mouse>/leftButton" } },
      new Axis { name = "Fire1", positive = new[] { "<Gamepad>/buttonSouth" } },
      new Axis { name = "Fire2", positive = new[] { "<Keyboard>/leftAlt", "<Mouse>/rightButton" } },
      new Axis { name = "Fire2", positive = new[] { "<Gamepad>/buttonEast" } },
      new Axis { name = "Fire3", positive = new[] { "<Keyboard>/leftShift", "<Mouse>/middleButton" } },
      new Axis { name = "Fire3", positive = new[] { "<Gamepad>/buttonWest" } },
      new Axis { name = "Jump", positive = new[] { "<Keyboard>/space" } },
      new Axis { name = "Jump", positive = new[] { "<Gamepad>/buttonNorth" } },
      new Axis { name = "Mouse X", axis = "<Mouse>/delta/x", scale = 0.1f },
      new Axis { name = "Mouse Y", axis = "<Mouse>/delta/y", scale = 0.1f },
      new Axis { name = "Mouse ScrollWheel", axis = "<Mouse>/scroll/y", scale = 0.1f },
      new Axis { name = "Submit", positive = new[] { "<Keyboard>/enter", "<Gamepad>/buttonSouth" } },
      new Axis { name = "Submit", positive = new[] { "<Keyboard>/numpadEnter", "<Keyboard>/space" } },
      new Axis { name = "Cancel", positive = new[] { "<Keyboard>/escape", "<Gamepad>/buttonEast" } },
    };

    public static bool simulateMouseWithTouches { get; set; } = true;
    public static bool multiTouchEnabled { get; set; } = true;
    /// <summary>The touches of this frame (none: there is no touchscreen).</summary>
    public static Touch[] touches => new Touch[0];

    static Axis[] Find(string name)
    {
      Axis[] found = axes.Where(a => a.name == name).ToArray();
      if (found.Length == 0) throw new ArgumentException("Input Axis " + name + " is not setup.\n To change the input settings use: Edit -> Settings -> Input");
      return found;
    }

    static ButtonControl[] Buttons(string[] paths) => paths.SelectMany(p => ControlPaths.Resolve(p, InputState.devices)).OfType<ButtonControl>().ToArray();

    /// <summary>The axis without smoothing: -1, 0 or 1 from buttons, the device value (past its dead zone) from an axis.</summary>
    public static float GetAxisRaw(string axisName)
    {
      float result = 0;
      foreach (Axis a in Find(axisName))
      {
        float v;
        if (a.axis != null)
        {
          v = ControlPaths.Resolve(a.axis, InputState.devices).OfType<AxisControl>().Select(c => c.ReadValue()).OrderByDescending(Math.Abs).FirstOrDefault() * a.scale;
          if (Math.Abs(v) < a.dead) v = 0;
        }
        else v = (Buttons(a.positive).Any(b => b.isPressed) ? 1 : 0) - (Buttons(a.negative).Any(b => b.isPressed) ? 1 : 0);
        if (Math.Abs(v) > Math.Abs(result)) result = v;
      }
      return result;
    }

    /// <summary>True in the frame one of the virtual button's buttons went down.</summary>
    public static bool GetButtonDown(string buttonName) => Find(buttonName).Any(a => Buttons(a.positive.Concat(a.negative).ToArray()).Any(b => b.wasPressedThisFrame));

    internal static void ResetAll()
    {
      simulateMouseWithTouches = true;
      multiTouchEnabled = true;
    }
  }

  public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8 }

  /// <summary>An IMGUI event. The stand-in has no IMGUI (no OnGUI), so there is never a current one.</summary>
  public sealed class Event
  {
    public static Event current => null;
    public EventType type { get; set; }
  }

  public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

  /// <summary>The cursor's settings (value holders: there is no screen).</summary>
  public static class Cursor
  {
    public static CursorLockMode lockState { get; set; }
    public static bool visible { get; set; } = true;

    internal static void ResetAll()
    {
      lockState = CursorLockMode.None;
      visible = true;
    }
  }
}
