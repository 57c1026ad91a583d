// The single-player system prefab (WGameStuffResources.systemPrefab), as Unity keeps it in a
// Resources folder: a WQuatadexSystem with the cameras, sound banks, graffiti bar, HUD, menus and the
// three mode objects (adventure, challenge, race) that its start and play paths read. WGame.LoadSP
// loads it through WGameStuff.LoadController; WGame.RiderInit instantiates it at the start point.
// Blank placeholders stand for the art; every sound is a silent clip of a real length.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.OnScreen;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using TMPro;

public static class SystemPrefab
{
  /// <summary>Builds the system prefab and serves it under <paramref name="path"/>.</summary>
  public static void Register(string path)
  {
    WQuatadexSystem system = UnityHost.Asset(Make);
    UnityHost.RegisterResource(path, system.gameObject);
  }

  /// <summary>The riders the adventure's rider icons cover: the registered riders, at least the main menu's eight.</summary>
  static int RiderCount => System.Math.Max(8, RiderPrefab.names.Length);

  public static WQuatadexSystem Make()
  {
    GameObject root = Build.Go("System");
    WQuatadexSystem system = root.AddComponent<WQuatadexSystem>();
    system.anim = new WQuatadexSystemAnim { anim = Build.Animator(root, "Base Layer") };
    system.state = new WQuatadexGameState { playerNum = 0, pause = false, canPause = true, canScore = true };

    system.cameras = Cameras(root.transform);
    system.sound = new WQuatadexSystemAudio { physics = PhysicsAudio(root.transform) };
    system.graffiti = Graffiti(root.transform);

    Canvas ui = Build.Canvas("UI", root.transform);
    system.HUD = Hud(ui.transform);
    List<WTranslatable> labels = new List<WTranslatable>();
    system.ui = Menus(ui.transform, system, labels);

    system.scoring = new WQuatadexScoring
    {
      pointValues = new WQuatadexPointValues
      {
        airTrick1 = 100, airTrick2 = 250, airTrick3 = 1000,
        grind = 50, wallride = 50,
        tag = 500, throwup = 1000, piece = 2500,
        tag2 = 250, throwup2 = 500, piece2 = 1250,
        unfinishedSpotPenalty = 100,
        mission = 5000,
        healthBonus = 10,
      },
      // The defaults of WQuatadexTimeValues, as its comments give them.
      timeBonuses = new WQuatadexTimeValues(),
    };
    // Index 1 is utr_180 (its name is left empty: the prefix "180 to Fakie" or "Half-Cab" names it),
    // index 2 utr_wallride.
    system.universalTricks = new[]
    {
      new WRiderTrick { name = "Trick" },
      new WRiderTrick { name = "" },
      new WRiderTrick { name = "Wallride" },
    };
    // fx_leaves is 3: four effects.
    system.effects = new[] { Effect("Dash Burst"), Effect("Landing Dust"), Effect("Sparks"), Effect("Leaves") };
    system.time = 60f;
    system.remainingTime = 60f;

    system.adventure = Adventure(root.transform, ui.transform, system, labels);
    system.challenge = Challenge(root.transform, ui.transform, system);
    system.race = Race(root.transform, ui.transform, system);
    Story.DialogueWindow(system, ui.transform);
    ChallengeRace.Modes(system);

    // The labels the options' language change translates again (WQuatadexOptionsMisc); each one
    // also translates itself when its menu opens.
    WTranslatables translatables = root.AddComponent<WTranslatables>();
    translatables.translatables = labels.ToArray();
    translatables.translateOnEnable = false;
    system.translatables = translatables;
    return system;
  }

  // ---- cameras ----

  static WQuatadexSystemCameras Cameras(Transform root)
  {
    GameObject camGo = Build.Go("Rider Cam", root);
    camGo.transform.localPosition = new Vector3(0, 2.5f, -5.5f);
    camGo.transform.localRotation = Quaternion.Euler(12f, 0, 0);
    Camera cam = camGo.AddComponent<Camera>();
    cam.fieldOfView = 60f;
    WCam wcam = camGo.AddComponent<WCam>();
    World.CullField(camGo.transform);
    Camera trailRef = Build.Add<Camera>("Trail Reference Cam", camGo.transform);
    Transform eyeTarget = Build.Go("Eye Target", camGo.transform).transform;
    AudioSource wind = Build.Source(Build.Go("Wind", camGo.transform));
    wind.clip = Build.Clip("Wind", 4f);
    wind.loop = true;

    wcam.collide = true;
    wcam.collideWith = LayerMask.GetMask("Default");
    wcam.radius = 0.3f;
    // Stick turns: degrees per 60th of a second at full tilt; the follow eases a quarter of the way each step.
    wcam.speed = 2f;
    wcam.stiffness = 0.25f;
    wcam._fixed = false;
    wcam.orbit = new CamOrbit
    {
      radius = 2f,
      // Pitch from 30 up to 60 down.
      clamp = new Vector2(-30f, 60f),
      offset = new Vector3(0, 1.2f, -5f),
      closeOffset = new Vector3(0, 0.5f, 0),
      widening = new Vector3(0, 1f, -1.5f),
      chaseFactor = new Vector2(0.08f, 0.04f),
      roll = 0f,
      selfDetach = true,
    };
    wcam.effects = new CamEffects
    {
      // The example values of WCam.FOVUpdate's comment.
      FOV = true,
      baseFOV = 60f,
      FOVSensitivity = 0.5f,
      FOVRange = 20f,
      FOVSpeed = 0.2f,
      FOVAlsoAffecting = new[] { trailRef },
      speedWind = true,
      wind = wind,
      windVolume = 1f,
      // The target's motion per fixed step: from 0.1 m (5 m/s) up to 0.6 m (30 m/s).
      windThreshold = new Vector2(0.1f, 0.6f),
    };

    return new WQuatadexSystemCameras
    {
      riderCam = wcam,
      uiCam = Build.Add<Camera>("UI Cam", root),
      taggingCam = Build.Add<Camera>("Tagging Cam", root),
      trailCam = Build.Add<Camera>("Trail Cam", root),
      trailRef = trailRef,
      eyeTarget = eyeTarget,
    };
  }

  // ---- sound banks ----

  static readonly string[] materials = { "Concrete", "Metal", "Dirt", "Water" };

  /// <summary>
  /// WRiderAudio's banks: sfx by the s_ indices (0 step … 9 whoosh2), loops by the l_ indices (0 grind,
  /// 1 wallride, 2 brake, 3 stairs), each with one entry per surface (m_concrete … m_water).
  /// </summary>
  static WRiderAudio PhysicsAudio(Transform root)
  {
    WRiderAudio audio = Build.Add<WRiderAudio>("Physics Audio", root);
    string[] sfx = { "Step", "Ride", "Dash", "Jump", "Land", "Spin", "Bonk", "Thud", "Whoosh 1", "Whoosh 2" };
    string[] loops = { "Grind", "Wallride", "Brake", "Stairs" };
    audio.sfx = new WSoundBank[sfx.Length];
    for (int i = 0; i < sfx.Length; i++)
    {
      WSoundEffect[] sounds = new WSoundEffect[materials.Length];
      for (int m = 0; m < materials.Length; m++) sounds[m] = Build.Sound(sfx[i] + " " + materials[m], 0.3f);
      audio.sfx[i] = new WSoundBank { name = sfx[i], sounds = sounds };
    }
    audio.loops = new WLoopableBank[loops.Length];
    for (int i = 0; i < loops.Length; i++)
    {
      WLoopable[] l = new WLoopable[materials.Length];
      for (int m = 0; m < materials.Length; m++) l[m] = Loop(loops[i] + " " + materials[m]);
      audio.loops[i] = new WLoopableBank { name = loops[i], loops = l };
    }
    return audio;
  }

  static WLoopable Loop(string name) => new WLoopable { intro = Build.Sound(name + " Intro", 0.3f), loop = Build.Sound(name + " Loop", 2f) };

  // ---- graffiti ----

  /// <summary>
  /// The spray bar: three segments on a canvas, a cursor and the two press templates (plain and
  /// repress). Its animator sits on the WGraffiti's object, so the "Bar/In" clip's event reaches
  /// WGraffiti.Run, which starts the cursor.
  /// </summary>
  static WGraffiti Graffiti(Transform root)
  {
    GameObject g = Build.Go("Graffiti", root);
    WGraffiti graffiti = g.AddComponent<WGraffiti>();
    Animator barAnim = Build.Animator(g, "Base Layer");
    UnityHost.RegisterAnimationEvent(barAnim, "Bar/In", 0.5f, "Run");
    AudioSource barSource = Build.Source(g);

    Canvas canvas = Build.Ui("Graffiti Bar", g.transform).AddComponent<Canvas>();   // shown only: no raycaster to take a finger
    GraffitiRhythmSegment[] segments = new GraffitiRhythmSegment[3];
    for (int i = 0; i < segments.Length; i++)
    {
      GameObject seg = Build.Ui("Segment " + (i + 1), canvas.transform);
      ((RectTransform)seg.transform).anchoredPosition = new Vector2(80f * i, 0);
      RectTransform start = (RectTransform)Build.Ui("Start", seg.transform).transform;
      RectTransform end = (RectTransform)Build.Ui("End", seg.transform).transform;
      start.anchoredPosition = new Vector2(0, 0);
      end.anchoredPosition = new Vector2(0, 200f);
      segments[i] = new GraffitiRhythmSegment
      {
        pattern = new GraffitiRhythmPattern { presses = new List<GraffitiRhythmPress> { new GraffitiRhythmPress(0.2f, 0.4f), new GraffitiRhythmPress(0.6f, 0.8f) } },
        start = start,
        end = end,
        pressValues = new List<GBarPressValue>(),
        time = 1f,
      };
    }
    RectTransform cursor = Build.Image("Cursor", segments[0].start.parent).rectTransform;
    RectTransform press = Build.Image("Press Template", canvas.transform).rectTransform;
    RectTransform repress = Build.Image("Repress Template", canvas.transform).rectTransform;

    graffiti.anim = new GraffitiBarAnim
    {
      bar = barAnim,
      pressEffect = Particles("Press Effect", g.transform, 20f),
      perfectEffect = Particles("Perfect Effect", g.transform, 40f),
      armLength = 0.6f,
    };
    graffiti.sound = new GraffitiBarAudio
    {
      bar = barSource,
      spray = Loop("Spray"),
      shake = Loop("Can Shake"),
      levelDone = Build.Sound("Graffiti Level", 0.5f),
      barDone = Build.Sound("Graffiti Done", 1f),
    };
    graffiti.bar = new GraffitiRhythmBar
    {
      cursor = cursor,
      pressTemplates = new[] { press, repress },
      random = false,
      randomDensity = 3,
      segments = segments,
    };
    graffiti.spotsDone = new List<WGraffitiSpot>();
    graffiti.baseSpeed = 1f;
    return graffiti;
  }

  // ---- HUD ----

  static WRiderHUD Hud(Transform ui)
  {
    GameObject g = Build.Ui("HUD", ui);
    WRiderHUD hud = g.AddComponent<WRiderHUD>();
    Animator controller = Build.Animator(g, "Base Layer");
    GameObject parent = Build.Ui("HUD Elements", g.transform);

    GameObject life = Build.Ui("Life Bar", parent.transform);
    GameObject score = Build.Ui("Score Counter", parent.transform);
    GameObject time = Build.Ui("Time Counter", parent.transform);
    GameObject sve = Build.Ui("SVE Gauge", parent.transform);
    GameObject trick = Build.Ui("Trick Text", parent.transform);

    hud.parent = parent;
    hud.elements = new WRiderHUDElements { lifeBar = life, scoreCounter = score, timeCounter = time, sveGauge = sve, trickText = trick };
    hud.anim = new WRiderHUDAnim { controller = controller, mission = Build.Animator(Build.Ui("Mission", parent.transform), "Base Layer") };
    hud.sound = new WRiderHUDAudio
    {
      source = Build.Source(g),
      sounds = new[] { Build.Sound("HUD 1"), Build.Sound("HUD 2"), Build.Sound("HUD 3"), Build.Sound("HUD 4") },
    };

    hud.lifeBG = Filled("Life Background", life.transform);
    hud.lifeBar = Filled("Life", life.transform);
    hud.voltageBar = Filled("Voltage", sve.transform);
    hud.energyBar = Filled("Energy", sve.transform);
    hud.speedometre = Build.LegacyText("Speedometre", sve.transform, "0");
    hud.trick = Build.Text("Trick", trick.transform);
    hud.score = Build.Text("Score", score.transform, "0");
    hud.addedScore = Build.Text("Added Score", score.transform);
    hud.time = Build.Text("Time", time.transform);
    hud.addedTime = Build.Text("Added Time", time.transform);
    // "+XXXX" in the locale files; XXXX is the seconds added.
    hud.addedTimeString = Build.Key("hud_addedTime");
    return hud;
  }

  static Image Filled(string name, Transform parent)
  {
    Image i = Build.Image(name, parent);
    i.type = Image.Type.Filled;
    i.fillAmount = 1f;
    return i;
  }

  // ---- menus ----

  static WQuatadexSystemUI Menus(Transform ui, WQuatadexSystem system, List<WTranslatable> labels)
  {
    WMenu pauseBG = Build.Menu("Pause Background", ui, "Background");
    pauseBG.isMenu = false;
    pauseBG.noAutoSelect = true;
    Build.First(pauseBG).navigation = new Navigation { mode = Navigation.Mode.None };   // a backdrop: keys and pads pass it by

    WMenu pause = Menu("Pause Menu", ui, system, labels,
      ("Continue", "pause_continue"), ("Retry", "pause_retry"), ("Options", "pause_options"), ("Main Menu", "pause_menu"), ("Quit", "pause_quit"));
    WMenu timeUp = Menu("Time Up", ui, system, labels, ("Retry", "timeo_retry"), ("Main Menu", "timeo_menu"));
    WMenu gameOver = Menu("Game Over", ui, system, labels, ("Retry", "gameo_retry"), ("Main Menu", "gameo_menu"));

    return TouchControls(ui, new WQuatadexSystemUI { pauseBG = pauseBG, pauseMenu = pause, timeUp = timeUp, gameOver = gameOver });
  }

  /// <summary>The on-screen buttons: the rider action each presses, through the control the rider's actions bind, and its centre on the 1920×1080 screen.</summary>
  public static readonly (string action, string control, Vector2 centre)[] TouchButtons =
  {
    ("Jump", "<Gamepad>/buttonSouth", new Vector2(1760, 200)),
    ("Dash", "<Gamepad>/buttonWest", new Vector2(1580, 200)),
    ("Turn", "<Gamepad>/buttonEast", new Vector2(1760, 380)),
    ("Tag", "<Gamepad>/buttonNorth", new Vector2(1580, 380)),
  };

  /// <summary>The on-screen stick, on the pad's left stick that Rider/Move binds: its centre and how far (pixels) a finger moves it to full tilt.</summary>
  public static readonly Vector2 TouchStick = new Vector2(240, 240);
  public const float TouchStickRange = 100;

  /// <summary>
  /// The touch controls, hidden until EnableTouchInput shows them (touchInput): a screen-sized canvas of
  /// WTouchButtons and a stick, whose raycaster (touchRaycaster) finds the one under a finger, and the touch
  /// actions (touch) that the touch event system's module points and clicks with.
  /// </summary>
  static WQuatadexSystemUI TouchControls(Transform parent, WQuatadexSystemUI ui)
  {
    Canvas canvas = Build.Canvas("Touch Input", parent);
    ((RectTransform)canvas.transform).sizeDelta = new Vector2(1920, 1080);
    foreach (var (action, control, centre) in TouchButtons)
      TouchImage(action, canvas, centre).AddComponent<WTouchButton>().controlPath = control;
    OnScreenStick stick = TouchImage("Stick", canvas, TouchStick).AddComponent<OnScreenStick>();
    stick.movementRange = TouchStickRange;
    stick.controlPath = "<Gamepad>/leftStick";
    ui.touchInput = Build.Off(canvas.gameObject);
    ui.touchRaycaster = canvas.GetComponent<GraphicRaycaster>();
    ui.touch = Build.Actions("Touch");
    return ui;
  }

  /// <summary>A 160-pixel image on the touch canvas, centred there.</summary>
  static GameObject TouchImage(string name, Canvas canvas, Vector2 centre)
  {
    RectTransform image = Build.Image(name, canvas.transform).rectTransform;
    image.anchorMin = image.anchorMax = new Vector2(0, 0);
    image.sizeDelta = new Vector2(160, 160);
    image.anchoredPosition = centre;
    return image.gameObject;
  }

  /// <summary>
  /// The start scene's touch event system (WGameStuff.touchEventSystem), a MultiplayerEventSystem so that it
  /// runs beside the menus' one. Its module points and clicks with the touch actions of the system prefab
  /// (the asset both share), so the level's EnableTouchInput turns them on and off.
  /// </summary>
  public static EventSystem TouchEventSystem(Transform parent)
  {
    MultiplayerEventSystem events = Build.Add<MultiplayerEventSystem>("Touch EventSystem", parent);
    InputSystemUIInputModule module = events.gameObject.AddComponent<InputSystemUIInputModule>();
    InputActionAsset touch = Resources.Load<WQuatadexSystem>(GameBuilder.SystemPrefabPath).ui.touch;
    module.actionsAsset = touch;
    module.point = InputActionReference.Create(touch["UI/Point"]);
    module.leftClick = InputActionReference.Create(touch["UI/Click"]);
    return events;
  }

  /// <summary>A menu whose buttons send WQuatadexSystem.Call (or another target's Call) their strings; each label translates on open from a key "menu_(call)".</summary>
  static WMenu Menu(string name, Transform parent, Object target, List<WTranslatable> labels, params (string label, string call)[] buttons)
  {
    WMenu menu = Build.Menu(name, parent, buttons[0].label);
    Button first = menu.firstSelected.GetComponent<Button>();
    Build.Send(first.onClick, target, "Call", buttons[0].call);
    labels.Add(Build.Translated(buttons[0].label + " Text", first.transform, "menu_" + buttons[0].call));
    for (int i = 1; i < buttons.Length; i++)
    {
      Button b = Build.Button(buttons[i].label, menu.transform, Build.Call(target, "Call", buttons[i].call));
      labels.Add(Build.Translated(buttons[i].label + " Text", b.transform, "menu_" + buttons[i].call));
    }
    menu.interactionDelay = 0.1f;
    return menu;
  }

  // ---- effects (separate prefab assets: Instantiate does not remap them) ----

  static GameObject Effect(string name)
  {
    GameObject g = Build.Go(name);
    WEffect e = g.AddComponent<WEffect>();
    e.lifetime = 1.5f;
    e.sounds = new[] { Build.Sound(name, 0.5f) };
    e.anim = g.AddComponent<Animation>();
    e.anim.clip = new AnimationClip { name = name };
    // The effect's clip plays its sound at its start (WEffect.Sound is reached only by this event).
    UnityHost.RegisterAnimationEvent(e.anim, name, 0f, "Sound", 0);
    e.particles = g.AddComponent<ParticleSystem>();
    e.audioSource = Build.Source(g);
    e.properties = new WEffectProperties { stick = false, offset = Vector3.zero };
    return g;
  }

  // ---- the modes ----

  static WQuatadexAdventure Adventure(Transform root, Transform ui, WQuatadexSystem system, List<WTranslatable> labels)
  {
    GameObject g = Build.Go("Adventure", root);
    WQuatadexAdventure adv = g.AddComponent<WQuatadexAdventure>();
    adv.system = system;
    GameObject hud = Build.Ui("Adventure HUD", ui);
    adv.HUD = new WQuatadexAdventureHUD
    {
      anim = Build.Animator(hud, "Base Layer"),
      missionText = Build.Text("Mission Text", hud.transform),
      missionArrow = Build.Off(Build.Go("Mission Arrow", root)).transform,
      joinedText = Build.Key("adv_joined"),
      joinedMessage = Build.Text("Joined", hud.transform),
      missionTime = Build.Text("Mission Time", hud.transform),
      spotCounter = Build.Text("Spot Counter", hud.transform),
      audioSource = Build.Source(hud),
      // s_missionStart … s_allClear: five.
      sounds = new[] { Build.Sound("Mission Start"), Build.Sound("Mission Clear"), Build.Sound("Mission Failed"), Build.Sound("New Missions"), Build.Sound("All Clear") },
    };

    WMenu missions = Menu("Missions Menu", ui, system, labels, ("Back", "missions_back"));
    GameObject list = Build.Ui("Mission List", missions.transform);
    Scrollbar scroll = Build.Ui("Mission Scrollbar", missions.transform).AddComponent<Scrollbar>();
    adv.missionInterface = new WQuatadexAdventureMissions
    {
      missionListParent = list,
      missionListScrollbar = scroll,
      listItemPrefab = UnityHost.Asset(ListItem),
      missionCounter = Build.Text("Mission Counter", missions.transform),
      clearPointCounter = Build.Text("Clear Point Counter", missions.transform),
      spotCounter = Build.Text("Spot Counter", missions.transform),
      listItems = new List<WQuatadexListMission>(),
      scrollSpeed = 0.2f,
      unlockAt = Build.Key("adv_unlockAt"),
      lockedString = Build.Key("adv_locked"),
    };

    WMenu pause = Menu("Adventure Pause Menu", ui, system, labels,
      ("Continue", "pause_continue"), ("Missions", "pause_missions"), ("Retry Mission", "pause_retryMission"), ("Options", "pause_options"),
      ("Save", "pause_savemenu1"), ("Quit", "pause_savemenu2"));
    WMenu save1 = Menu("Save Menu 1", ui, system, labels, ("Save", "savemenu1_save"), ("Main Menu", "pause_menu"), ("Back", "back"));
    WMenu save2 = Menu("Save Menu 2", ui, system, labels, ("Save", "savemenu2_save"), ("Quit", "pause_quit"), ("Back", "back"));
    adv.ui = new WQuatadexAdventureUI
    {
      pauseMenu = pause,
      missionsMenu = missions,
      saveMenu1 = save1,
      saveMenu2 = save2,
      saveButton = save1.firstSelected.GetComponent<Button>(),
    };

    // The rider switch menu and its icons, one per rider of the rider data.
    WMenu riderMenu = Menu("Rider Menu", ui, adv, labels, ("Select", "r_select"), ("Next", "r_next"), ("Previous", "r_prev"));
    WQuatadexRiderDataIcons icons = Build.Add<WQuatadexRiderDataIcons>("Rider Icons", riderMenu.transform);
    icons.adventure = adv;
    int n = RiderCount;
    icons.icons = new GameObject[n];
    icons.models = new GameObject[n];
    icons.audioSources = new AudioSource[n];
    for (int i = 0; i < n; i++)
    {
      icons.icons[i] = Build.Button("Rider " + i, icons.transform, Build.Call(adv, "Call", "r_" + i)).gameObject;
      Build.OnEvent(icons.icons[i], EventTriggerType.Select, adv, "Call", "r_" + i);   // Next/Previous select it
      icons.models[i] = Build.Go("Rider Model " + i, icons.transform);
      icons.audioSources[i] = Build.Source(icons.models[i]);
    }
    GameObject details = Build.Ui("Rider Details", icons.transform);
    icons.details = new WQuatadexRiderDataAnim
    {
      parent = details,
      name = Build.Text("Name", details.transform),
      specialty = Build.Text("Specialty", details.transform),
      symbol = Build.Image("Symbol", details.transform),
      speed = Filled("Speed", details.transform),
      power = Filled("Power", details.transform),
      tricks = Filled("Tricks", details.transform),
      graffiti = Filled("Graffiti", details.transform),
    };
    icons.animator = Build.Animator(icons.gameObject, "Base Layer");
    GameObject hider = Build.Ui("Hider", ui);
    adv.riderInterface = new WQuatadexAdventureRiderInterface
    {
      riderIcons = icons,
      availableRiders = new List<WQuatadexRiderDataRider>(),
      riderMenu = riderMenu,
      hider = Build.Animator(hider, "Base Layer"),
      hiderSymbol = Build.Image("Hider Symbol", hider.transform),
    };
    adv.missions = new List<WQuatadexMission>();
    adv.spots = new List<WGraffitiSpot>();
    adv.clearedSpots = new List<WGraffitiSpot>();
    return adv;
  }

  /// <summary>A mission list entry: texts and scores for locked, unlocked and cleared, its button, and the event trigger MakeListItem adds to.</summary>
  static WQuatadexListMission ListItem()
  {
    GameObject g = Build.Ui("Mission List Item");
    WQuatadexListMission item = g.AddComponent<WQuatadexListMission>();
    string[] modes = { "Locked", "Unlocked", "Cleared" };
    item.modes = new GameObject[3];
    item.text = new TextMeshProUGUI[3];
    item.score = new TextMeshProUGUI[3];
    for (int i = 0; i < 3; i++)
    {
      item.modes[i] = Build.Ui(modes[i], g.transform);
      item.text[i] = Build.Text(modes[i] + " Title", item.modes[i].transform);
      item.score[i] = Build.Text(modes[i] + " Score", item.modes[i].transform);
    }
    item.modes[1].SetActive(false);
    item.modes[2].SetActive(false);
    item.button = g.AddComponent<Button>();
    item.button.targetGraphic = item.text[0];
    g.AddComponent<EventTrigger>();
    return item;
  }

  static WQuatadexChallenge Challenge(Transform root, Transform ui, WQuatadexSystem system)
  {
    WQuatadexChallenge c = Build.Add<WQuatadexChallenge>("Challenge", root);
    Canvas canvas = Build.Canvas("Challenge UI", ui);
    c.system = system;
    c.state = new WQuatadexChallengeStatus();
    c.rules = new WQuatadexChallengeRules { challengeTarget = WQuatadexChallengeRules.challengeTargetStatic, baseTime = 60f };
    c.prefabs = new WQuatadexChallengePrefabs
    {
      // The results screen is ChallengeRace.Modes'.
      cleared = UnityHost.Asset(() => Cleared(system)),
    };
    c.ui = new WQuatadexChallengeUI
    {
      spotCounter = Build.Text("Spot Counter", canvas.transform),
      hudTimer = Build.Text("Timer", canvas.transform),
      canvas = canvas,
    };
    c.sounds = new[] { Build.Sound("Challenge Start"), Build.Sound("Challenge Clear") };
    c.sound = Build.Source(c.gameObject);
    return c;
  }

  /// <summary>The "cleared" banner the challenge puts on its canvas.</summary>
  static WMenu Cleared(WQuatadexSystem system)
  {
    GameObject g = Build.Ui("Cleared");
    WMenu m = g.AddComponent<WMenu>();
    m.isMenu = false;
    m.noAutoSelect = true;
    Build.Text("Cleared Text", g.transform, "CLEAR!");
    return m;
  }

  static WQuatadexRace Race(Transform root, Transform ui, WQuatadexSystem system)
  {
    WQuatadexRace r = Build.Add<WQuatadexRace>("Race", root);
    Canvas canvas = Build.Canvas("Race UI", ui);
    r.system = system;
    r.rules = new WQuatadexRaceRules { baseTime = 20f };
    r.state = new WQuatadexRaceStatus();
    r.ui = new WQuatadexRaceUI
    {
      arrow = Build.Go("Race Arrow", root).transform,
      hudTimer = Build.Text("Timer", canvas.transform),
      canvas = canvas,
      pauseMenu = system.ui.pauseMenu,
    };
    // The results screen is ChallengeRace.Modes'.
    r.prefabs = new WQuatadexRacePrefabs();
    return r;
  }

  static ParticleSystem Particles(string name, Transform parent, float rate)
  {
    ParticleSystem p = Build.Add<ParticleSystem>(name, parent);
    ParticleSystem.EmissionModule e = p.emission;
    e.rateOverTime = rate;
    return p;
  }
}
