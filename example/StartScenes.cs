// The host's registrations (GameBuilder) and the two scenes the game starts with: "Start", which holds
// the WGame and every shared object it references, and "Loading", the loading screen DoLoadScene
// puts up between scenes. Made with blank placeholders for art; only what the game's code reads.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Registers every scene and prefab builder the game loads by name, and loads the first scene, as
/// Unity does for a built game. Tests reuse it: UnityHost.Reset(), Register(), Boot(), then run frames.
/// </summary>
public static class GameBuilder
{
  // Scene names (WQuatadexScene.sceneName) and the scene string files (Locales/(dir)/(file).txt).
  public const string StartName = "Start";
  public const string LoadingName = "Loading";
  public const string MainMenuName = "MainMenu";
  public const string IntroName = "Intro";
  public const string LevelName = "Level";
  public const string TutorialName = "Tutorial";
  public const string EndingName = "Ending";

  // Resources paths of the prefabs (WGameStuffResources, WQuatadexRiderDataRider.prefab).
  public const string SystemPrefabPath = "Systems/System";
  public const string MultiplayerPrefabPath = "Systems/Multiplayer";
  public static readonly string[] RiderPrefabPaths =
  {
    "Riders/Nat", "Riders/Zinnie", "Riders/Jae", "Riders/NNS",
    "Riders/Anne", "Riders/Rodrat1", "Riders/Rodrat2", "Riders/Rodrat3",
  };

  /// <summary>Registers the scene builders and the Resources prefabs.</summary>
  public static void Register()
  {
    StartScenes.Register();   // "Start", "Loading"
    MenuScenes.Register();    // "MainMenu", "Intro", "Ending"

    // example-level's part (example/LevelScene.cs, SystemPrefab.cs, RiderPrefab.cs):
    // LevelScene.Register() registers the scenes named LevelName ("Level") and TutorialName
    // ("Tutorial"); SystemPrefab.Register(path) builds the WQuatadexSystem prefab and serves it under
    // that Resources path; RiderPrefab.Register(paths) builds one WRider prefab per path (in the order
    // of WQuatadexRiderData.riders) and serves each under its path.
    LevelScene.Register();
    SystemPrefab.Register(SystemPrefabPath);
    RiderPrefab.Register(RiderPrefabPaths);
    MultiplayerPrefab.Register(MultiplayerPrefabPath);
  }

  /// <summary>Loads the first scene, as Unity does when the game starts.</summary>
  public static void Boot()
  {
    SceneManager.LoadScene(StartName);
  }
}

/// <summary>The "Start" and "Loading" scenes.</summary>
public static class StartScenes
{
  /// <summary>The languages: WTranslation.dir names the folder under Resources/Locales.</summary>
  public static readonly (string name, string key, string dir)[] Languages =
  {
    ("English", "lang_en", "en"),
    ("Español", "lang_es", "es"),
  };

  /// <summary>The riders, in the order WQuatadexMainMenu.Call's "r_..." strings index them.</summary>
  public static readonly (string call, string key, string specialty, bool locked, Color colour, float speed, float power, float tricks, float graffiti)[] Riders =
  {
    ("r_nat",     "rider_nat",     "spec_allround", false, new Color(1f, 0.45f, 0.2f), 0.6f, 0.6f, 0.6f, 0.6f),
    ("r_zinnie",  "rider_zinnie",  "spec_tricks",   false, new Color(0.9f, 0.3f, 0.8f), 0.5f, 0.4f, 0.9f, 0.6f),
    ("r_jae",     "rider_jae",     "spec_speed",    false, new Color(0.2f, 0.6f, 1f), 0.9f, 0.5f, 0.5f, 0.4f),
    ("r_nns",     "rider_nns",     "spec_graffiti", false, new Color(0.3f, 0.9f, 0.4f), 0.5f, 0.5f, 0.5f, 0.9f),
    ("r_anne",    "rider_anne",    "spec_power",    true,  new Color(0.95f, 0.9f, 0.3f), 0.6f, 0.9f, 0.4f, 0.5f),
    ("r_rodrat1", "rider_rodrat1", "spec_power",    true,  new Color(0.5f, 0.5f, 0.5f), 0.7f, 0.8f, 0.3f, 0.3f),
    ("r_rodrat2", "rider_rodrat2", "spec_speed",    true,  new Color(0.6f, 0.4f, 0.3f), 0.8f, 0.6f, 0.3f, 0.3f),
    ("r_rodrat3", "rider_rodrat3", "spec_tricks",   true,  new Color(0.4f, 0.3f, 0.6f), 0.6f, 0.6f, 0.7f, 0.3f),
  };

  /// <summary>The playlist: title, artist, length in seconds, locked.</summary>
  public static readonly (string title, string artist, float seconds, bool locked)[] Songs =
  {
    ("Kickflip Sunrise", "Quatadex", 95f, false),
    ("Rail Grind", "Quatadex", 120f, false),
    ("Night Tags", "Quatadex", 80f, true),
  };

  public static WQuatadexScene Scene(string sceneName, string stringFile = "", bool isLevel = false, bool noMusic = false)
    => new WQuatadexScene { sceneName = sceneName, stringFile = stringFile, isLevel = isLevel, noMusic = noMusic, level = new WQuatadexLevel() };

  public static void Register()
  {
    UnityHost.RegisterScene(GameBuilder.StartName, BuildStart);
    UnityHost.RegisterScene(GameBuilder.LoadingName, BuildLoading);
  }

  // ---- Start ----

  /// <summary>
  /// The WGame (startup set) and what it and WGameStuff reference, under one root tagged
  /// "GameController". The start scene stays loaded: every later scene is added to it.
  /// </summary>
  static void BuildStart()
  {
    GameObject root = Build.Go("Game");
    root.tag = "GameController";   // WGraffiti.Init finds the WGame by this tag
    WGame game = root.AddComponent<WGame>();
    WGameStuff stuff = root.AddComponent<WGameStuff>();
    game.stuff = stuff;
    game.startup = true;
    game.gameMode = WGame.WGameMode.free;

    game.scenes.start = Scene(GameBuilder.StartName);
    game.scenes.loading = Scene(GameBuilder.LoadingName);
    game.scenes.mainMenu = Scene(GameBuilder.MainMenuName, "MainMenu");
    game.scenes.intro = Scene(GameBuilder.IntroName, "Intro", noMusic: true);
    game.scenes.level = Scene(GameBuilder.LevelName, "Level", isLevel: true);
    game.scenes.ending = Scene(GameBuilder.EndingName, "Ending", noMusic: true);
    game.scenes.additional = new[] { Scene(GameBuilder.TutorialName, "Level", isLevel: true) };
    ChallengeRace.RaceLevel(game);

    game.poolManager = Build.Add<WPoolManager>("Pool", root.transform);
    game.sound = BuildAudio(root.transform);

    // Event systems: the menus' (WMenu.eventSystem), whose module takes the keys and pads through
    // the Input Manager's axes and Submit/Cancel (UI.inputactions has no submit), and the touch controls'.
    stuff.eventSystem = Build.Add<EventSystem>("EventSystem", root.transform);
    stuff.eventSystem.gameObject.AddComponent<StandaloneInputModule>();
    stuff.touchEventSystem = SystemPrefab.TouchEventSystem(root.transform);

    stuff.uiInput = Build.Actions("UI");
    stuff.riderInput = Build.Actions("Rider");
    stuff.resources.systemPrefab = GameBuilder.SystemPrefabPath;
    stuff.resources.mpPrefab = GameBuilder.MultiplayerPrefabPath;

    stuff.translations = Build.Add<WTranslations>("Translations", root.transform);
    stuff.translations.translations = new WTranslation[Languages.Length];
    for (int i = 0; i < Languages.Length; i++)
      stuff.translations.translations[i] = new WTranslation { name = Languages[i].name, displayName = Build.Key(Languages[i].key), dir = Languages[i].dir };

    stuff.riderData = BuildRiderData(root.transform);
    game.spCharacterAsset = stuff.riderData.riders[0];

    // The fader covers the screen between scenes: its animator takes "Triggers/Not", "Triggers/Fade/In", "Triggers/Fade/Out".
    Canvas faderCanvas = Build.Canvas("Fader", root.transform);
    stuff.fader = faderCanvas.gameObject.AddComponent<WFader>();
    stuff.fader.anim = Build.Animator(faderCanvas.gameObject);
    Build.Image("Black", faderCanvas.transform);

    stuff.optionsMenu = OptionsMenu.Build(game, root.transform);
  }

  /// <summary>WAudio: the listener, the menus' universal sounds and the music with its playlist.</summary>
  static WAudio BuildAudio(Transform parent)
  {
    GameObject g = Build.Go("Audio", parent);
    WAudio audio = g.AddComponent<WAudio>();
    audio.listener = Build.Add<AudioListener>("Listener", g.transform);
    audio.universalSource = Build.Source(Build.Go("Universal", g.transform));
    audio.universalSounds = new[] { Build.Sound("Select"), Build.Sound("Confirm"), Build.Sound("Back"), Build.Sound("Start", 1f) };

    audio.music.source = Build.Source(Build.Go("Music", g.transform));
    audio.music.inputActions = Build.Actions("Music");
    audio.music.playlist = Build.Add<WQuatadexPlaylist>("Playlist", g.transform);
    foreach (var s in Songs)
      audio.music.playlist.playlist.Add(new WSong { clip = Build.Clip(s.title, s.seconds), title = s.title, artist = s.artist, locked = s.locked });
    return audio;
  }

  /// <summary>The eight riders (WQuatadexRiderDataRider), each naming its rider prefab.</summary>
  static WQuatadexRiderData BuildRiderData(Transform parent)
  {
    WQuatadexRiderData data = Build.Add<WQuatadexRiderData>("Rider Data", parent);
    data.lockedString = Build.Key("rider_locked");
    for (int i = 0; i < Riders.Length; i++)
    {
      var r = Riders[i];
      WQuatadexRiderDataRider rider = Build.Add<WQuatadexRiderDataRider>(r.call.Substring(2), data.transform);
      rider.locked = r.locked;
      rider.prefab = GameBuilder.RiderPrefabPaths[i];
      rider.charName = Build.Key(r.key);
      rider.specialty = Build.Key(r.specialty);
      rider.colour = r.colour;
      rider.symbol = Build.Sprite(r.key + " symbol", 128, 64);
      rider.graffitiStages = new[] { Build.Sprite(r.key + " tag 1"), Build.Sprite(r.key + " tag 2"), Build.Sprite(r.key + " tag 3") };
      rider.speed = r.speed;
      rider.power = r.power;
      rider.tricks = r.tricks;
      rider.graffiti = r.graffiti;
      rider.selectSound = Build.Sound(r.key + " voice", 1f);
      data.riders.Add(rider);
    }
    return data;
  }

  // ---- Loading ----

  /// <summary>
  /// The loading screen: its bar and its animator. The "open" clip (WQuatadexLoadingScreen.OpenScene
  /// plays it) ends with the event that calls Unload, which unloads this scene.
  /// </summary>
  static void BuildLoading()
  {
    Canvas canvas = Build.Canvas("Loading Screen");
    WQuatadexLoadingScreen screen = canvas.gameObject.AddComponent<WQuatadexLoadingScreen>();
    screen.anim = Build.Animator(canvas.gameObject);
    screen.loadBar = Build.Image("Load Bar", canvas.transform);
    screen.loadBar.type = Image.Type.Filled;
    screen.loadBar.fillAmount = 0f;
    UnityHost.RegisterAnimationEvent(screen.anim, "open", 0.5f, "Unload");
  }
}

/// <summary>
/// The options menu (WGameStuff.optionsMenu), part of the start scene: its main page and the
/// graphics, controls, sound and credits pages, with the calls their buttons, toggles, sliders and
/// dropdowns send, as the scene serializes them.
/// </summary>
public static class OptionsMenu
{
  /// <summary>The rider actions the controls page rebinds (WQuatadexOptionsInput's a_ names).</summary>
  public static readonly (string button, string action)[] Rebindable =
  {
    ("Jump", "Rider/Jump"), ("Dash", "Rider/Dash/Trick/Spray"), ("Turn", "Rider/Turn"), ("Tag", "Rider/Tag"),
  };

  public static WQuatadexOptionsMenu Build(WGame game, Transform parent)
  {
    Canvas canvas = global::Build.Canvas("Options", parent);
    WQuatadexOptionsMenu o = canvas.gameObject.AddComponent<WQuatadexOptionsMenu>();
    o.game = game;
    WTranslatables labels = canvas.gameObject.AddComponent<WTranslatables>();
    System.Collections.Generic.List<WTranslatable> texts = new System.Collections.Generic.List<WTranslatable>();
    System.Func<string, Transform, string, WTranslatable> label = (n, p, key) => { WTranslatable t = global::Build.Translated(n, p, key); texts.Add(t); return t; };

    // Main page.
    o.menu = global::Build.Menu("Options Menu", canvas.transform, "Graphics", global::Build.Call(o, "Call", "graphical"));
    Transform m = o.menu.transform;
    label("Title", m, "opt_title");
    global::Build.Button("Sound", m, global::Build.Call(o, "Call", "sound"));
    global::Build.Button("Controls", m, global::Build.Call(o, "Call", "bindings"));
    global::Build.Button("Credits", m, global::Build.Call(o, "Call", "credits"));
    global::Build.Button("Save", m, global::Build.Call(o, "Call", "save"));
    global::Build.Button("Back", m, global::Build.Call(o, "Call", "back"));
    label("Language Label", m, "opt_language");
    o.menus.misc.language = global::Build.Dropdown("Language", m);
    global::Build.Send(o.menus.misc.language.onValueChanged, o, "ChangeLanguage", o.menus.misc.language);
    o.menus.misc.translatables = labels;

    // Graphics.
    WQuatadexOptionsGraphical g = o.menus.graphical;
    g.menu = global::Build.Menu("Graphics", canvas.transform, "Save", global::Build.Call(o, "Call", "graphical_save"));
    Transform gm = g.menu.transform;
    label("Title", gm, "opt_graphics");
    g.resolution = global::Build.Dropdown("Resolution", gm);
    global::Build.Send(g.resolution.onValueChanged, o, "ChangeResolution", g.resolution);
    g.resScale = global::Build.Slider("Resolution Scale", gm, 1f);
    global::Build.Send(g.resScale.onValueChanged, o, "ChangeResScale", g.resScale);
    g.targetFramerate = global::Build.Dropdown("Target Framerate", gm, "Unlimited", "60", "30");
    global::Build.Send(g.targetFramerate.onValueChanged, o, "ChangeFramerate", g.targetFramerate);
    g.fullscreenToggle = global::Build.Toggle("Fullscreen", gm, true);
    global::Build.Send(g.fullscreenToggle.onValueChanged, o, "Fullscreen", g.fullscreenToggle);
    g.vsyncToggle = global::Build.Toggle("VSync", gm, true);
    global::Build.Send(g.vsyncToggle.onValueChanged, o, "VSync", g.vsyncToggle);
    g.aa = global::Build.Dropdown("Anti-aliasing", gm, "Off", "2x", "4x", "8x", "16x");
    global::Build.Send(g.aa.onValueChanged, o, "ChangeAA", g.aa);
    global::Build.Button("Back", gm, global::Build.Call(o, "Call", "back"));

    // Controls, and the window shown while a rebinding waits for a key.
    WQuatadexOptionsInput b = o.menus.bindings;
    b.menu = global::Build.Menu("Controls", canvas.transform, "Save", global::Build.Call(o, "Call", "bindings_save"));
    Transform bm = b.menu.transform;
    label("Title", bm, "opt_controls");
    foreach (var r in Rebindable)
    {
      Button rebind = global::Build.Button(r.button, bm);
      global::Build.Send(rebind.onClick, o, "SetBindingButton", rebind);
      global::Build.Send(rebind.onClick, o, "ChangeBinding", r.action);
    }
    b.b_invertx = global::Build.Toggle("Invert X", bm);
    global::Build.Send(b.b_invertx.onValueChanged, o, "InvertCameraX", b.b_invertx);
    b.b_inverty = global::Build.Toggle("Invert Y", bm);
    global::Build.Send(b.b_inverty.onValueChanged, o, "InvertCameraY", b.b_inverty);
    b.b_touchControls = global::Build.Toggle("Touch Controls", bm);
    global::Build.Send(b.b_touchControls.onValueChanged, o, "EnableTouch", b.b_touchControls);
    b.b_oldControls = global::Build.Toggle("Old Controls", bm);
    global::Build.Send(b.b_oldControls.onValueChanged, o, "OldControls", b.b_oldControls);
    global::Build.Button("Reset", bm, global::Build.Call(o, "ResetBindings"));
    global::Build.Button("Back", bm, global::Build.Call(o, "Call", "back"));
    b.bindingWindow = global::Build.Menu("Binding", canvas.transform, "Waiting");
    label("Title", b.bindingWindow.transform, "opt_press_key");
    b.actionInfo = global::Build.Text("Action", b.bindingWindow.transform);
    b.bindingInfo = global::Build.Text("Bindings", b.bindingWindow.transform);

    // Sound: the volume, the song grid (MakeSongButtons clones the templates) and the song shown.
    WQuatadexOptionsAudio s = o.menus.sound;
    s.menu = global::Build.Menu("Sound", canvas.transform, "Save", global::Build.Call(o, "Call", "sound_save"));
    Transform sm = s.menu.transform;
    label("Title", sm, "opt_sound");
    s.bgmVolume = global::Build.Slider("Music Volume", sm, 1f);
    global::Build.Send(s.bgmVolume.onValueChanged, o, "ChangeVolume", s.bgmVolume);
    Button back = global::Build.Button("Back", sm, global::Build.Call(o, "Call", "back"));
    s.songButtonTemplate = SongTemplate("Song", sm, back);
    s.lockedSongButtonTemplate = SongTemplate("Locked Song", sm, back);
    s.songTitle = global::Build.Text("Song Title", sm);
    s.songArtist = global::Build.Text("Song Artist", sm);
    global::Build.Button("Next Song", sm, global::Build.Call(o, "NextSong"));
    global::Build.Button("Previous Song", sm, global::Build.Call(o, "PreviousSong"));

    o.menus.credits = global::Build.Menu("Credits", canvas.transform, "Back", global::Build.Call(o, "Call", "back"));
    label("Title", o.menus.credits.transform, "opt_credits");

    labels.translatables = texts.ToArray();
    return o;
  }

  /// <summary>A song button template: inactive, with the EventTrigger MakeSongButtons adds its Select entry to.</summary>
  static Button SongTemplate(string name, Transform parent, Selectable below)
  {
    Button t = global::Build.Button(name, parent);
    t.gameObject.AddComponent<EventTrigger>();
    t.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnDown = below };
    t.gameObject.SetActive(false);
    return t;
  }
}
