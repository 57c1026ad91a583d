// The start: does the host's part of a Unity game (register the scenes and prefabs, load the first
// scene, run the loop, drive the input), then plays as a player would and prints what the game does:
// boot to the main menu, free ride with Nat, ride and jump, pause and continue, quit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
  /// <summary>
  /// One frame at 60 frames per second, the step every RunFrames and RunSeconds call here advances
  /// by; Run also counts its timeout in steps of it, so a 30 s limit allows about 1800 frames.
  /// </summary>
  const float Frame = 1f / 60f;

  public static int Main(string[] args)
  {
    // PlayerPrefs live under Application.persistentDataPath: the folder UNITY_PERSISTENT_DATA_PATH
    // names, else a fresh folder of this run's own.
    string data = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
    // The run gets a folder of its own only when the variable is unset or empty, and only that
    // folder is deleted afterwards; a folder the variable names is left in place.
    bool ownFolder = string.IsNullOrEmpty(data);
    if (ownFolder) data = Directory.CreateTempSubdirectory("game-example-").FullName;
    Application.persistentDataPath = data;
    Print("saved settings (PlayerPrefs) go to " + data);

    bool ok;
    try { ok = Play(); }
    finally
    {
      // An IOException while deleting is swallowed so the exit code still reflects Play's result.
      if (ownFolder) try { Directory.Delete(data, true); } catch (IOException) { }
    }
    // The process exits with 0 only when Play returned true.
    return ok ? 0 : 1;
  }

  static bool Play()
  {
    // Subscribed before Boot so that the Start scene's own load is printed too.
    SceneManager.sceneLoaded += (scene, mode) => Print("scene loaded: " + scene.name + " (" + mode + ")");

    // ---- boot ----
    GameBuilder.Register();
    Print("boot: loading the first scene, " + GameBuilder.StartName);
    GameBuilder.Boot();
    WGame game = WGame.game;
    // Fail prints any pending exceptions and returns false, so Main exits with 1.
    if (game == null) return Fail("the start scene made no WGame");
    Print("WGame.DoAwake ran: startup " + game.startup + ", loading " + game.loading + " (DoLoadScene → " + game.scenes.mainMenu.sceneName + ")");

    WQuatadexMainMenu menu = null;
    bool atMenu = Run("boot → loading screen → main menu", () =>
    {
      menu = UnityEngine.Object.FindObjectOfType<WQuatadexMainMenu>();
      // The game is at the menu only when all of these hold at once: the title page is current,
      // WGame has stopped loading, and the Loading scene has been unloaded. WGame's flag alone can
      // clear while the loading screen is still up.
      return menu != null && menu.menus.title != null && WMenu.currentMenu == menu.menus.title && !game.loading
        && !SceneManager.GetSceneByName(GameBuilder.LoadingName).IsValid();
    }, 30f);
    if (!atMenu) return Fail("the main menu did not open");
    Print("main menu: WQuatadexMainMenu.Call(\"start\") ran; WMenu.currentMenu = " + WMenu.currentMenu.name
      + ", selected = " + Name(WMenu.eventSystem.currentSelectedGameObject));
    WQuatadexOptionsMenu options = game.stuff.optionsMenu;
    Print("settings loaded: " + options.optionsLoaded + "; language " + WLanguage.gameLanguage + " ("
      + string.Join(", ", options.menus.misc.language.options.Select(o => o.text)) + "), music volume " + game.sound.music.volume
      + ", resolution " + options.menus.graphical.resolution.captionText.text + ", " + options.menus.sound.songButtons.Count + " song buttons");
    Print("title menu: " + string.Join(", ", menu.menus.title.GetComponentsInChildren<WTranslatable>().Select(t => t.textField.text)));
    // Substring(5) drops the first five characters of each active icon's name, so every such name
    // must be at least five characters long.
    Print("riders offered: " + string.Join(", ", menu.riderDataVisuals.icons.Where(i => i.activeSelf).Select(i => i.name.Substring(5))));
    Print("music: " + (game.sound.music.source.isPlaying ? "playing " + options.menus.sound.songTitle.text : "stopped"));

    // ---- free ride with Nat ----
    Press(Find(menu.menus.title, "Free Ride"));   // sends "mode_free", then "toRiders"
    // The result is ignored: this only gives the rider page up to two seconds to select something,
    // and the script goes on either way.
    Run("menu opens", () => WMenu.eventSystem.currentSelectedGameObject != null, 2f);
    Print("game mode " + game.gameMode + ", WMenu.currentMenu = " + Name(WMenu.currentMenu) + ", selected = " + Name(WMenu.eventSystem.currentSelectedGameObject));
    Press(menu.riderDataVisuals.icons[0].GetComponent<Button>());   // sends "r_nat"
    var details = menu.riderDataVisuals.details;
    Print("rider shown: " + details.name.text + " — " + details.specialty.text + " (speed " + details.speed.fillAmount + ", tricks " + details.tricks.fillAmount + ")");
    Press(Build.First(menu.menus.riders));   // "Ride" sends "r_select"
    Print("r_select: loading the rider " + game.stuff.riderData.riders[0].prefab + " and the level " + game.scenes.level.sceneName);

    WQuatadexSystem system = null;
    bool spawned = Run("rider and level load behind the loading screen", () =>
    {
      system = game.stuff.system;
      // This waits on the same signals as the menu wait, with a longer limit because the rider
      // prefab and the level load behind the loading screen.
      return system != null && system.rider != null && !game.loading && !SceneManager.GetSceneByName(GameBuilder.LoadingName).IsValid();
    }, 40f);
    if (!spawned) return Fail("the rider did not spawn");
    WRider rider = system.rider;
    // The start point is optional and is printed only when the game has a scene controller.
    WQuatadexStartPoint start = game.sceneController != null ? game.sceneController.spStartPoint : null;
    Print("rider spawned (WGame.GetSceneLevel → RiderInit → WQuatadexSystem.PreInit/PlayerInit): " + rider.name
      + " at " + rider.transform.position + (start != null ? ", start point " + start.transform.position : "") + ", system allOK " + system.allOK);

    // ---- ride and jump ----
    Print("driving Rider/Move forward" + (UnityHost.Drive("Rider/Move", new Vector2(0f, 1f)) ? "" : " (no such action or control!)"));
    // There are eight half-second steps, four seconds of riding in all. Jump is tapped before the
    // third step, so the reports at t+1.5s and later show the jump.
    for (int i = 1; i <= 8; i++)
    {
      if (i == 3) Print("pressing Rider/Jump" + (UnityHost.Tap("Rider/Jump") ? "" : " (no such action or control!)"));
      UnityHost.RunSeconds(0.5f, Frame);
      // If the game asks to quit mid-ride, the loop stops without reporting that step.
      if (UnityHost.QuitRequested) break;
      ReportErrors();
      Print("  t+" + (i * 0.5f).ToString("0.0") + "s  position " + rider.transform.position + "  speed " + Speed(rider).ToString("0.00")
        + "  state " + State(rider) + "  score " + system.score);
    }
    // The forward stick is let go so the rider is no longer pushing when the game pauses.
    UnityHost.Release("Rider/Move");

    // ---- pause and continue ----
    UnityHost.Tap("UI/Pause");
    // Half a second lets the pause take effect before the paused flag, time scale and menu are
    // printed.
    UnityHost.RunSeconds(0.5f, Frame);
    Print("UI/Pause: paused " + system.state.pause + ", Time.timeScale " + Time.timeScale + ", WMenu.currentMenu = " + Name(WMenu.currentMenu));
    Button resume = system.ui.pauseMenu != null ? Find(system.ui.pauseMenu, "Continue") : null;
    // A visible Continue button is used when the pause menu has one. Otherwise pause_continue is
    // sent straight to the system.
    if (resume != null) Press(resume);
    else system.Call("pause_continue");
    UnityHost.RunSeconds(0.5f, Frame);
    Print("pause_continue: paused " + system.state.pause + ", Time.timeScale " + Time.timeScale + ", rider at " + rider.transform.position);

    // ---- quit ----
    Print("quitting through WGame.QuitGame");
    WGame.QuitGame();
    bool quit = Run("quit", () => UnityHost.QuitRequested, 10f);
    Print(quit ? "Application.Quit was called" : "the game did not quit");
    ReportErrors();
    Print(UnityHost.Errors.Count == 0 ? "no exceptions" : UnityHost.Errors.Count + " exception(s)");
    // Success needs both the quit request and no exception at any point in the run.
    return quit && UnityHost.Errors.Count == 0;
  }

  // ---- running and watching ----

  static readonly List<string> seenScenes = new List<string>();
  /// <summary>
  /// These hold the last values Watch printed, so each change is printed once rather than every
  /// frame.
  /// </summary>
  static string seenMenu, seenActive;
  static bool seenLoading;
  /// <summary>
  /// These track loading screen instances, so each new screen prints "up" once and "opens" once.
  /// </summary>
  static WQuatadexLoadingScreen seenScreen, seenOpen;
  /// <summary>
  /// This is the index of the first error in UnityHost.Errors not yet printed; it only grows.
  /// </summary>
  static int reportedErrors;

  /// <summary>Runs frames until the condition holds, printing what changes on the way.</summary>
  static bool Run(string what, Func<bool> until, float maxSeconds)
  {
    Print(what + " …");
    // The condition is checked before each frame, so a condition that already holds returns
    // without advancing time.
    for (float t = 0; t < maxSeconds; t += Frame)
    {
      Watch();
      if (until()) return true;
      // After a quit request no further frames are run, and the condition is answered as it
      // stands.
      if (UnityHost.QuitRequested) return until();
      UnityHost.RunFrames(1, Frame);
    }
    Watch();
    return until();
  }

  static void Watch()
  {
    ReportErrors();
    List<string> scenes = new List<string>();
    for (int i = 0; i < SceneManager.sceneCount; i++) scenes.Add(SceneManager.GetSceneAt(i).name);
    // Names in the previous list but missing now are reported as unloaded. Loaded scenes are
    // printed by the sceneLoaded handler instead.
    foreach (string s in seenScenes.Except(scenes)) Print("scene unloaded: " + s);
    seenScenes.Clear();
    seenScenes.AddRange(scenes);
    string active = SceneManager.GetActiveScene().name;
    if (active != seenActive) { seenActive = active; Print("active scene: " + active); }
    string menu = Name(WMenu.currentMenu);
    if (menu != seenMenu) { seenMenu = menu; Print("WMenu.currentMenu = " + menu); }
    WQuatadexLoadingScreen screen = WQuatadexLoadingScreen.loadingScreen;
    if (screen != null && screen != seenScreen)
    {
      seenScreen = screen;
      Print("loading screen up (WQuatadexLoadingScreen started)");
    }
    // Only layer 0's current state is checked for "open".
    if (screen != null && screen != seenOpen && screen.anim.GetCurrentAnimatorStateInfo(0).IsName("open"))
    {
      seenOpen = screen;
      Print("loading screen opens: OpenScene played \"open\" (load bar at " + (screen.loadBar.fillAmount * 100f).ToString("0") + "%), whose event calls Unload");
    }
    // When there is no WGame, this counts as not loading.
    bool loading = WGame.game != null && WGame.game.loading;
    if (loading != seenLoading)
    {
      seenLoading = loading;
      Print(loading ? "WGame: loading" : "WGame: loading done");
    }
  }

  static void ReportErrors()
  {
    // Printing starts from reportedErrors, so each exception is printed once, whether Watch, Fail
    // or Play calls this.
    for (; reportedErrors < UnityHost.Errors.Count; reportedErrors++)
      Print("EXCEPTION: " + UnityHost.Errors[reportedErrors].GetType().Name + ": " + UnityHost.Errors[reportedErrors].Message
        + Environment.NewLine + UnityHost.Errors[reportedErrors].StackTrace);
  }

  // ---- the player's hands ----

  /// <summary>
  /// Walks the menu's selection up or down to the button with the arrow keys and presses Enter on it,
  /// as a player with a keyboard does: the event system's input module sends the moves and the submit.
  /// </summary>
  static void Press(Button b)
  {
    if (b == null) { Print("(no such button)"); return; }
    EventSystem es = WMenu.eventSystem;
    // The direction is chosen once: up when the target sits higher than the current selection,
    // otherwise down, which includes when nothing is selected.
    string arrow = es.currentSelectedGameObject != null && b.transform.position.y > es.currentSelectedGameObject.transform.position.y ? "<Keyboard>/upArrow" : "<Keyboard>/downArrow";
    // The loop stops when the target is selected or when a key press leaves the selection
    // unchanged, such as at the end of the menu, so it cannot loop forever.
    for (GameObject last = null; es.currentSelectedGameObject != b.gameObject && es.currentSelectedGameObject != last; )
    {
      last = es.currentSelectedGameObject;
      Key(arrow);
    }
    Print("press " + b.name + (es.currentSelectedGameObject == b.gameObject ? " (Enter)" : " (not reached: selected " + Name(es.currentSelectedGameObject) + ")"));
    // Enter is pressed even when the target was not reached, so it acts on whatever is selected.
    Key("<Keyboard>/enter");
    Watch();
  }

  /// <summary>A key pressed for a frame, then let go for longer than the UI's repeat time.</summary>
  static void Key(string control)
  {
    UnityHost.PressControl(control);
    UnityHost.RunFrames(1, Frame);
    UnityHost.ReleaseControl(control);
    // The key is held for one frame, then released for 0.15 s, so consecutive presses register as
    // separate presses instead of a held key.
    UnityHost.RunSeconds(0.15f, Frame);
  }

  /// <summary>
  /// The search includes inactive buttons and returns the first name match. It returns null when
  /// nothing matches, which Press reports.
  /// </summary>
  static Button Find(Component under, string name) =>
    under.GetComponentsInChildren<Button>(true).FirstOrDefault(b => b.name == name);

  // ---- printing ----

  static void Print(string message)
  {
    // Unscaled time keeps the stamps moving while Time.timeScale is 0 during the pause; 3.5 s
    // prints as "  3.50s".
    Console.WriteLine("[" + Time.unscaledTime.ToString("0.00").PadLeft(6) + "s] " + message);
  }

  static bool Fail(string why)
  {
    ReportErrors();
    Print("FAILED: " + why);
    return false;
  }

  /// <summary>
  /// UnityEngine.Object's == treats destroyed objects as null, so they print as "none".
  /// </summary>
  static string Name(UnityEngine.Object o) => o == null ? "none" : o.name;

  /// <summary>
  /// A rider without a rigidbody reads as speed 0.
  /// </summary>
  static float Speed(WRider r) => r.rigidBody != null ? r.rigidBody.velocity.magnitude : 0f;

  static string State(WRider r)
  {
    switch (r.state.state)
    {
      case WRider.s_inAir: return "air";
      case WRider.s_onGround: return "ground";
      case WRider.s_onRail: return "grind";
      case WRider.s_onWall: return "wallride";
      // Any state not named above prints its raw value.
      default: return r.state.state.ToString();
    }
  }
}
