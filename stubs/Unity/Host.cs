// The host's part of the Unity stand-in (not Unity's API): what Unity itself does for a game, in one
// place: run frames of a given length, register scene builders, prefab assets and Resources objects,
// register animation events, drive input, and see whether the game asked to quit.
using System;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
  public static partial class UnityHost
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
  }
}
