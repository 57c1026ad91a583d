// The host's part of the Unity stand-in (not Unity's API): what Unity itself does for a game, in one
// place: run frames of a given length, register scene builders, prefab assets and Resources objects,
// register animation events, drive input (a finger on the screen too), and see whether the game asked
// to quit.
using System;
using System.Linq;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
  public static class UnityHost
  {
    /// <summary>Runs <paramref name="count"/> frames of <paramref name="frameLength"/> seconds each.</summary>
    public static void RunFrames(int count, float frameLength = 1f / 60f)
    {
      for (int i = 0; i < count && !Application.isQuitting; i++) Engine.Frame(frameLength);
    }

    /// <summary>Runs frames until <paramref name="seconds"/> of real (unscaled) time have passed.</summary>
    public static void RunSeconds(float seconds, float frameLength = 1f / 60f) => RunFrames(Mathf.CeilToInt(seconds / frameLength - 1e-4f), frameLength);

    /// <summary>Runs frames until the condition holds or <paramref name="maxSeconds"/> have passed; returns whether it held.</summary>
    public static bool RunUntil(Func<bool> condition, float maxSeconds, float frameLength = 1f / 60f)
    {
      for (float t = 0; t < maxSeconds && !Application.isQuitting; t += frameLength)
      {
        if (condition()) return true;
        Engine.Frame(frameLength);
      }
      return condition();
    }

    /// <summary>The builder makes the scene's objects when the scene is loaded by name.</summary>
    public static void RegisterScene(string sceneName, Action builder) => SceneManager.builders[sceneName] = builder;

    /// <summary>Builds a prefab asset: its objects belong to no scene, get no messages and are found by no search.</summary>
    public static T Asset<T>(Func<T> build)
    {
      bool was = Engine.buildingAsset;
      Engine.buildingAsset = true;
      try { return build(); }
      finally { Engine.buildingAsset = was; }
    }

    /// <summary>Resources.Load(path) returns this object.</summary>
    public static void RegisterResource(string path, Object obj) => Resources.registered[path] = obj;

    /// <summary>Whether the game called Application.Quit.</summary>
    public static bool QuitRequested => Application.isQuitting;

    /// <summary>The exceptions the game's messages and coroutines threw (Unity logs them and goes on).</summary>
    public static System.Collections.Generic.IReadOnlyList<Exception> Errors => Engine.errors;

    /// <summary>Ends the running game: every object is destroyed, scenes, registrations and time start anew.</summary>
    public static void Reset()
    {
      foreach (GameObject g in Engine.gameObjects.ToArray()) if (g.transform.parent == null) Engine.DestroyNow(g);
      Engine.gameObjects.Clear();
      Engine.components.Clear();
      Engine.errors.Clear();
      SceneManager.ResetAll();
      Resources.registered.Clear();
      Time.ResetAll();
      Application.isQuitting = false;
      ResetParts?.Invoke();
    }

    internal static event Action ResetParts;

    // ---- Input: values are queued like device events and take effect in the next frame's input
    // update (before Update), where they fire the bound actions and feed a waiting rebinding. ----

    /// <summary>Drives the action "Map/Action" (on every asset that has it enabled, or only on
    /// <paramref name="asset"/>) through a control it is bound to: the first plain binding to a button or
    /// axis, else a 1DAxis composite. Returns whether such an action and control were found.</summary>
    public static bool Drive(string actionPath, float value, InputActionAsset asset = null) => InputState.DriveAction(actionPath, value, asset);

    /// <summary>Drives a Vector2 action through the first plain binding to a stick or other Vector2
    /// control, else a 2DVector composite (whose keys are only pressed or not: add a gamepad,
    /// InputSystem.AddDevice&lt;Gamepad&gt;(), for in-between values).</summary>
    public static bool Drive(string actionPath, Vector2 value, InputActionAsset asset = null) => InputState.DriveAction(actionPath, value, asset);

    /// <summary>Returns every control the action is bound to to rest (enabled or not).</summary>
    public static bool Release(string actionPath, InputActionAsset asset = null) => InputState.DriveAction(actionPath, null, asset);

    /// <summary>Presses and releases the action's control within the next input update.</summary>
    public static bool Tap(string actionPath, InputActionAsset asset = null) => Drive(actionPath, 1f, asset) && Release(actionPath, asset);

    /// <summary>Sets a control by path ("&lt;Keyboard&gt;/space", "&lt;Gamepad&gt;/leftStick", "/Gamepad1/buttonSouth"): the first device that has it.</summary>
    public static void DriveControl(string controlPath, float value) => InputState.DriveControl(controlPath, value);
    public static void DriveControl(string controlPath, Vector2 value) => InputState.DriveControl(controlPath, value);
    public static void PressControl(string controlPath) => InputState.DriveControl(controlPath, 1f);
    public static void ReleaseControl(string controlPath) => InputState.DriveControl(controlPath, null);

    /// <summary>Puts a finger on the screen at <paramref name="position"/> (pixels from the bottom left), or moves
    /// it there, in the next input update. The first touch adds a touchscreen.</summary>
    public static void TouchDown(Vector2 position)
    {
      Touchscreen t = Touchscreen.current ?? (Touchscreen)InputState.Add(new Touchscreen(), null);
      InputState.Queue(t.position, position);
      InputState.Queue(t.press, 1f);
    }

    /// <summary>Lifts the finger in the next input update.</summary>
    public static void TouchUp() { if (Touchscreen.current != null) InputState.Queue(Touchscreen.current.press, 0f); }

    // ---- Animation: the clip data an editor would author (controllers' layers, animation events). ----

    /// <summary>An animator controller asset with these layers (the first is the base layer).</summary>
    public static RuntimeAnimatorController AnimatorController(string name, params string[] layers)
    {
      RuntimeAnimatorController c = new RuntimeAnimatorController { name = name };
      if (layers != null && layers.Length > 0) c.layerNames = (string[])layers.Clone();
      return c;
    }

    /// <summary>
    /// After trigger or state <paramref name="afterTriggerOrState"/> ("State" or "Layer.State"; "" is the
    /// default state, entered when the animator first runs), once
    /// <paramref name="time"/> seconds of the animator's time have passed, the Animator sends
    /// <paramref name="message"/> to its GameObject, as a clip's event would. A re-trigger restarts it.
    /// The event is part of the Animator's data, so Instantiate copies it.
    /// </summary>
    public static void RegisterAnimationEvent(Animator animator, string afterTriggerOrState, float time, string message) =>
      animator.AddHostEvent(Event(afterTriggerOrState, time, message, null));

    /// <summary>As above, with one argument (a string, int or float) passed to the message.</summary>
    public static void RegisterAnimationEvent(Animator animator, string afterTriggerOrState, float time, string message, object argument) =>
      animator.AddHostEvent(Event(afterTriggerOrState, time, message, argument));

    /// <summary>A legacy Animation's event: <paramref name="time"/> seconds into clip <paramref name="clipName"/> (null: any clip), send the message.</summary>
    public static void RegisterAnimationEvent(Animation animation, string clipName, float time, string message) =>
      animation.AddHostEvent(Event(clipName, time, message, null));

    /// <summary>As above, with one argument (a string, int or float) passed to the message.</summary>
    public static void RegisterAnimationEvent(Animation animation, string clipName, float time, string message, object argument) =>
      animation.AddHostEvent(Event(clipName, time, message, argument));

    static HostAnimationEvent Event(string after, float time, string message, object argument)
    {
      HostAnimationEvent e = new HostAnimationEvent { after = after ?? "", time = time, functionName = message };
      switch (argument)
      {
        case null: break;
        case string s: e.argumentKind = 1; e.stringParameter = s; break;
        case int i: e.argumentKind = 2; e.intParameter = i; break;
        case float f: e.argumentKind = 3; e.floatParameter = f; break;
        default: throw new System.ArgumentException("An animation event's argument is a string, int or float.", nameof(argument));
      }
      return e;
    }
  }
}
