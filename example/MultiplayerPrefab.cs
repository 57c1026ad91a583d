// The multiplayer prefab (WGameStuffResources.mpPrefab), as Unity keeps it in a Resources folder: the
// WQuatadexMultiplayer with its PlayerInputManager (a button on a free device joins a player, as
// Unity's does), the four lobby windows (each with its own event system and UI input module), the
// start menu, the hider, the match interface (countdown and results) and the 1P / 2P / 4P system
// prefabs it spawns players with. Also the race tracks the main menu lists and the collider a
// rider is tagged by. Blank placeholders stand for the art; only what the game's code reads.
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using TMPro;

public static class MultiplayerPrefab
{
  /// <summary>The race tracks (name key, checkpoints), in the order of the main menu's list.</summary>
  public static readonly (string key, Vector3[] checkpoints)[] Tracks =
  {
    ("track_park", new[] { new Vector3(24f, 0, 0), new Vector3(24f, 0, 50f), new Vector3(-24f, 0, 50f), new Vector3(-24f, 0, -10f) }),
    ("track_sprint", new[] { new Vector3(-20f, 0, 40f), new Vector3(20f, 0, 80f) }),
  };

  /// <summary>The track prefabs (built by Register), in the order of Tracks.</summary>
  public static WQuatadexRaceTrack[] trackPrefabs;

  /// <summary>Builds the multiplayer prefab and the tracks, and serves the prefab under <paramref name="path"/>.</summary>
  public static void Register(string path)
  {
    trackPrefabs = new WQuatadexRaceTrack[Tracks.Length];
    for (int i = 0; i < Tracks.Length; i++)
    {
      int index = i;
      trackPrefabs[i] = UnityHost.Asset(() => Track(Tracks[index].key, Tracks[index].checkpoints));
    }
    WQuatadexMultiplayer mp = UnityHost.Asset(Make);
    UnityHost.RegisterResource(path, mp.gameObject);
  }

  /// <summary>The main menu's race list: these tracks, with their names (game strings).</summary>
  public static void MenuTracks(WQuatadexMainMenuTracks tracks)
  {
    tracks.tracks = new WQuatadexMainMenuTrack[Tracks.Length];
    for (int i = 0; i < Tracks.Length; i++)
      tracks.tracks[i] = new WQuatadexMainMenuTrack { name = Build.Key(Tracks[i].key), trackPrefab = trackPrefabs[i] };
  }

  /// <summary>
  /// What another rider touches in tag: WRiderMP reads a "Player"-tagged collider whose Rigidbody
  /// has the touched player's WRiderMP, met by the toucher's triggers (its grind and wallride
  /// spheres). The rider's hurtbox is that collider.
  /// </summary>
  public static void Touchable(Collider hurtbox) => hurtbox.gameObject.tag = "Player";

  // ---- the controller ----

  public static WQuatadexMultiplayer Make()
  {
    GameObject root = Build.Go("Multiplayer");
    WQuatadexMultiplayer mp = root.AddComponent<WQuatadexMultiplayer>();
    InputActionAsset actions = Build.Actions("Player");

    // Joins: a button pressed on a device no player has makes a player from this prefab and sends
    // OnPlayerJoined to the controller.
    PlayerInputManager manager = root.AddComponent<PlayerInputManager>();
    manager.playerPrefab = PlayerInputPrefab(actions);
    manager.joinBehavior = PlayerJoinBehavior.JoinPlayersWhenButtonIsPressed;
    manager.notificationBehavior = PlayerNotifications.SendMessages;
    manager.SetMaximumPlayerCount(WQuatadexMultiplayer.maxPlayers);

    // RiderInit picks the system prefab by the number of players (its screen share is the art's part).
    mp.systemPrefab1P = UnityHost.Asset(() => MpSystem("MP System 1P"));
    mp.systemPrefab2P = UnityHost.Asset(() => MpSystem("MP System 2P"));
    mp.systemPrefab4P = UnityHost.Asset(() => MpSystem("MP System 4P"));

    // The camera AI riders draw their trails with in a match (WRider.AIInit).
    mp.trailCam = Build.Add<Camera>("Trail Cam", root.transform);
    mp.settings.respawnTime = 3f;
    mp.settings.tagTime = 20f;
    mp.settings.survivalTime = 20f;

    // The lobby: four windows on the select canvas (kept active: the windows' menus open before
    // OnLoaded shows it), the start menu and the hider that covers the switch to the match.
    Canvas select = Build.Canvas("Select", root.transform);
    mp.menus.main = select.gameObject;
    Transform eventSystems = Build.Go("Event Systems", root.transform).transform;
    mp.players = new WQuatadexMPSelectWindow[WQuatadexMultiplayer.maxPlayers];
    for (int p = 0; p < mp.players.Length; p++) mp.players[p] = Window(mp, p, select.transform, eventSystems, actions);
    mp.menus.canStart = Build.Menu("Can Start", select.transform, "Start", Build.Call(mp, "TryGameStart"));
    mp.hider = Build.Animator(Build.Ui("Hider", root.transform), "Base Layer");

    mp.ui = Interface(mp, root.transform);
    return mp;
  }

  /// <summary>The player prefab PlayerInputManager joins: a PlayerInput on the Player actions, starting in its UI map.</summary>
  static GameObject PlayerInputPrefab(InputActionAsset actions)
  {
    PlayerInput input = Build.Add<PlayerInput>("Player Input");
    input.actions = actions;
    input.defaultActionMap = "UI";
    input.notificationBehavior = PlayerNotifications.SendMessages;
    return input.gameObject;
  }

  /// <summary>
  /// A lobby window (player p): waiting for a device, the rider select (one button per rider of
  /// the rider data: selecting one sends "P(n) r_num_(k)", pressing it "P(n) r_select"; below them
  /// Main Menu sends "P(n) mp_mainMenu" and Leave frees the window), and ready (Back goes back,
  /// Start below it tries to start the match), each reached with the player's own device. Its
  /// event system and UI input module sit outside the select canvas, as the match still uses them.
  /// </summary>
  static WQuatadexMPSelectWindow Window(WQuatadexMultiplayer mp, int p, Transform canvas, Transform eventSystems, InputActionAsset actions)
  {
    string n = "P" + (p + 1);
    WQuatadexMPSelectWindow w = Build.Ui(n + " Window", canvas).AddComponent<WQuatadexMPSelectWindow>();
    GameObject es = Build.Go(n + " EventSystem", eventSystems);
    w.eventSystem = es.AddComponent<MultiplayerEventSystem>();
    w.eventSystem.playerRoot = w.gameObject;
    w.inputModule = es.AddComponent<InputSystemUIInputModule>();
    w.inputModule.actionsAsset = actions;
    w.inputModule.move = InputActionReference.Create(actions.FindAction("UI/Move"));
    w.inputModule.submit = InputActionReference.Create(actions.FindAction("UI/Submit"));
    w.inputModule.cancel = InputActionReference.Create(actions.FindAction("UI/Cancel"));

    w.deviceSelect = Build.Menu("Join", w.transform, "Press To Join");

    w.characterSelect = Build.Menu("Rider Select", w.transform, "Rider 0", Build.Call(mp, "Call", n + " r_select"));
    int riders = StartScenes.Riders.Length;
    w.charButtons = new Button[riders];
    for (int k = 0; k < riders; k++)
    {
      w.charButtons[k] = k == 0 ? Build.First(w.characterSelect) : Build.Button("Rider " + k, w.characterSelect.transform, Build.Call(mp, "Call", n + " r_select"));
      Build.OnEvent(w.charButtons[k].gameObject, EventTriggerType.Select, mp, "Call", n + " r_num_" + k);
    }
    Button leave = Build.Button("Main Menu", w.characterSelect.transform, Build.Call(mp, "Call", n + " mp_mainMenu"));
    for (int k = 0; k < riders; k++)
      w.charButtons[k].navigation = new Navigation
      {
        mode = Navigation.Mode.Explicit,
        selectOnLeft = k > 0 ? w.charButtons[k - 1] : null,
        selectOnRight = k < riders - 1 ? w.charButtons[k + 1] : null,
        selectOnDown = leave,
      };
    // Below it, Leave gives the window back to the next device that joins (RemovePlayer).
    Button free = Build.Button("Leave", w.characterSelect.transform, Build.Call(mp, "RemovePlayer", p));
    leave.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = w.charButtons[0], selectOnDown = free };
    free.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnUp = leave };
    w.charName = Build.Text("Name", w.characterSelect.transform);
    w.charSpecialty = Build.Text("Specialty", w.characterSelect.transform);

    w.ready = Build.Menu("Ready", w.transform, "Back", Build.Call(mp, "GotBack", p));
    Column(Build.First(w.ready), Build.Button("Start", w.ready.transform, Build.Call(mp, "TryGameStart")));
    return w;
  }

  /// <summary>Links the buttons top to bottom for a pad's up and down (explicit navigation).</summary>
  static void Column(params Button[] buttons)
  {
    for (int i = 0; i < buttons.Length; i++)
      buttons[i].navigation = new Navigation
      {
        mode = Navigation.Mode.Explicit,
        selectOnUp = i > 0 ? buttons[i - 1] : null,
        selectOnDown = i < buttons.Length - 1 ? buttons[i + 1] : null,
      };
  }

  /// <summary>The match interface: the countdown over every screen, and the results with retry and main menu.</summary>
  static WQuatadexMPInterface Interface(WQuatadexMultiplayer mp, Transform root)
  {
    Canvas canvas = Build.Canvas("Match UI", root);
    WQuatadexMPInterface ui = canvas.gameObject.AddComponent<WQuatadexMPInterface>();
    ui.countdown.parent = Build.Off(Build.Ui("Countdown", canvas.transform));
    ui.countdown.text = Build.Text("Count", ui.countdown.parent.transform);
    ui.countdown.go = Build.Key("mp_go");
    ui.countdown.seconds = 3;

    ui.results.menu = Build.Menu("Results", canvas.transform, "Retry", Build.Call(mp, "Call", "mp_retry"));
    Build.Button("Main Menu", ui.results.menu.transform, Build.Call(mp, "Call", "mp_mainMenu"));
    ui.results.title = Build.Text("Title", ui.results.menu.transform);
    ui.results.places = new TextMeshProUGUI[WQuatadexMultiplayer.maxPlayers];
    for (int i = 0; i < ui.results.places.Length; i++) ui.results.places[i] = Build.Text("Place " + (i + 1), ui.results.menu.transform);
    ui.results.winString = Build.Key("mp_win");
    ui.results.drawString = Build.Key("mp_draw");
    ui.results.soloString = Build.Key("mp_solo");
    return ui;
  }

  // ---- the systems ----

  /// <summary>
  /// A player's system: the single-player system prefab with its script swapped for
  /// WQuatadexMPSystem, as the Inspector swaps a script (the serialized fields carry over; the mode
  /// objects are pointed at the new script), and the match's arrow. Its menus are the match's own,
  /// as the single-player ones call the old script: pause (continue, retry, main menu, quit, a
  /// column for a pad) and time up / game over banners without buttons (the match goes on, and its
  /// results hold retry).
  /// </summary>
  static WQuatadexMPSystem MpSystem(string name)
  {
    WQuatadexSystem sp = SystemPrefab.Make();
    GameObject root = sp.gameObject;
    root.name = name;
    WQuatadexMPSystem mp = root.AddComponent<WQuatadexMPSystem>();
    foreach (FieldInfo f in typeof(WQuatadexSystem).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
      if (!f.IsInitOnly) f.SetValue(mp, f.GetValue(sp));
    Object.DestroyImmediate(sp);
    mp.adventure.system = mp;
    mp.challenge.system = mp;
    mp.race.system = mp;

    Transform ui = mp.HUD.transform.parent;
    foreach (WMenu old in new[] { mp.ui.pauseMenu, mp.ui.timeUp, mp.ui.gameOver }) Object.DestroyImmediate(old.gameObject);
    mp.ui.pauseMenu = Build.Menu("Pause Menu", ui, "Continue", Build.Call(mp, "Call", "pause_continue"));
    Column(Build.First(mp.ui.pauseMenu),
      Build.Button("Retry", mp.ui.pauseMenu.transform, Build.Call(mp, "Call", "pause_retry")),
      Build.Button("Main Menu", mp.ui.pauseMenu.transform, Build.Call(mp, "Call", "pause_menu")),
      Build.Button("Quit", mp.ui.pauseMenu.transform, Build.Call(mp, "Call", "pause_quit")));
    mp.ui.timeUp = Banner("Time Up", ui);
    mp.ui.gameOver = Banner("Game Over", ui);
    mp.race.ui.pauseMenu = mp.ui.pauseMenu;
    mp.translatables.translatables = mp.translatables.translatables.Where(t => t != null).ToArray();

    mp.mpUI.arrow = Build.Off(Build.Go("MP Arrow", root.transform)).transform;
    mp.mpUI.arrow.localPosition = new Vector3(0, 2.5f, 0);
    return mp;
  }

  static WMenu Banner(string name, Transform parent)
  {
    WMenu m = Build.Off(Build.Ui(name, parent)).AddComponent<WMenu>();
    m.isMenu = false;
    m.noAutoSelect = true;
    return m;
  }

  // ---- the tracks ----

  /// <summary>
  /// A race track: four start points side by side under its start marker, facing the first
  /// checkpoint, and its checkpoints in order (the last is the finish). Each checkpoint holds one
  /// "Objective" trigger per player slot (race.playerNum) and the point a fall respawns at.
  /// </summary>
  static WQuatadexRaceTrack Track(string key, Vector3[] checkpoints)
  {
    WQuatadexRaceTrack track = Build.Add<WQuatadexRaceTrack>(key);
    Transform start = Build.Go("Start", track.transform).transform;
    start.localPosition = new Vector3(0, 0, -30f);
    start.localRotation = Quaternion.LookRotation(checkpoints[0] - start.localPosition);
    track.startPoints = new WQuatadexStartPoint[WQuatadexMultiplayer.maxPlayers];
    for (int p = 0; p < track.startPoints.Length; p++)
    {
      track.startPoints[p] = Point("Start Point " + (p + 1), start, new Vector3(-6f + 4f * p, 0, 0));
    }

    track.triggers = new WQuatadexMPRaceTrigger[checkpoints.Length];
    for (int i = 0; i < checkpoints.Length; i++)
    {
      WQuatadexMPRaceTrigger cp = Build.Add<WQuatadexMPRaceTrigger>(i == checkpoints.Length - 1 ? "Finish" : "Checkpoint " + (i + 1), track.transform);
      cp.transform.localPosition = checkpoints[i];
      WQuatadexStartPoint respawn = Point("Respawn", cp.transform, Vector3.zero);
      cp.players = new WObjectiveTrigger[WQuatadexMultiplayer.maxPlayers];
      for (int p = 0; p < cp.players.Length; p++)
      {
        GameObject g = Build.Go("P" + (p + 1), cp.transform);
        g.tag = "Objective";
        BoxCollider c = g.AddComponent<BoxCollider>();
        c.isTrigger = true;
        c.center = new Vector3(0, 1.5f, 0);
        c.size = new Vector3(8f, 3f, 2f);
        WObjectiveTrigger o = g.AddComponent<WObjectiveTrigger>();
        o.trigger = c;
        o.marker = Build.Go("Marker", g.transform);
        Build.Add<MeshRenderer>(o.marker).sharedMaterial = Build.Material(cp.name + " Marker");
        o.sound = Build.Source(g);
        o.sound.clip = Build.Clip(cp.name, 0.5f);
        o.race = new WRaceTrigger { playerNum = p, respawnPoint = respawn };
        cp.players[p] = o;
      }
      track.triggers[i] = cp;
    }
    return track;
  }

  static WQuatadexStartPoint Point(string name, Transform parent, Vector3 localPosition)
  {
    WQuatadexStartPoint p = Build.Add<WQuatadexStartPoint>(name, parent);
    p.transform.localPosition = localPosition;
    p.startVelocity = Vector3.zero;
    p.camPoint = Build.Go("Cam Point", p.transform).transform;
    p.camPoint.localPosition = new Vector3(0, 2.5f, -5.5f);
    p.camPoint.localRotation = Quaternion.Euler(12f, 0, 0);
    return p;
  }
}
