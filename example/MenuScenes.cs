// The menu scenes the game loads by name: "MainMenu" (title, adventure files, challenge, riders,
// multiplayer, with the strings their buttons send to WQuatadexMainMenu.Call), and the cutscenes
// "Intro" and "Ending" (WCutscene, with the ending's credits). Made with blank placeholders for art;
// only what the game's code reads.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;

public static class MenuScenes
{
  // Prefab assets the main menu references (built once by Register).
  static WScoreboard scoreboardPrefab;
  static GameObject trackItemPrefab;
  static WQuatadexMinimapPoint minimapStart, minimapPoint, minimapFinish;

  /// <summary>The multiplayer modes: the call its button sends and the key of its flavour text.</summary>
  static readonly (string call, string flavour)[] MpModes =
  {
    ("mode_mp_race", "mp_ft_race"), ("mode_mp_tag", "mp_ft_tag"), ("mode_mp_free", "mp_ft_free"), ("mode_mp_survival", "mp_ft_survival"),
  };

  public static void Register()
  {
    scoreboardPrefab = UnityHost.Asset(BuildScoreboard);
    trackItemPrefab = UnityHost.Asset(BuildTrackItem);
    minimapStart = UnityHost.Asset(() => BuildMinimapPoint("Minimap Start", true));
    minimapPoint = UnityHost.Asset(() => BuildMinimapPoint("Minimap Point", true));
    minimapFinish = UnityHost.Asset(() => BuildMinimapPoint("Minimap Finish", false));

    UnityHost.RegisterScene(GameBuilder.MainMenuName, BuildMainMenu);
    UnityHost.RegisterScene(GameBuilder.IntroName, () => BuildCutscene("Intro", IntroDialogue(), false));
    UnityHost.RegisterScene(GameBuilder.EndingName, () => BuildCutscene("Ending", EndingDialogue(), true));
  }

  /// <summary>A menu label translated from the scene's strings when it shows.</summary>
  static WTranslatable Label(string name, Transform parent, string key) => Build.Translated(name, parent, key, true);

  // ---- MainMenu ----

  static void BuildMainMenu()
  {
    GameObject root = Build.Go("Main Menu");
    WQuatadexMainMenu menu = root.AddComponent<WQuatadexMainMenu>();
    menu.scoreboardPrefab = scoreboardPrefab;

    // The menu's 3D stage: its camera and the animator whose layers show the level select (1), the
    // riders (2) and the multiplayer tracks ("MP").
    menu.anim.camera = Build.Add<Camera>("Menu Camera", root.transform);
    menu.anim.animator = Build.Animator(Build.Go("Stage", root.transform), "Base Layer", "Levels", "Riders", "MP");

    Canvas canvas = Build.Canvas("Canvas", root.transform);
    Transform c = canvas.transform;
    WQuatadexMainMenuElements m = menu.menus;

    // Title.
    m.title = Build.Menu("Title", c, "Adventure", Build.Call(menu, "Call", "mode_adventure"));
    Label("Label", Build.First(m.title).transform, "menu_adventure");
    TitleButton(menu, m.title, "Challenge", "menu_challenge", "mode_challenge");
    TitleButton(menu, m.title, "Free Ride", "menu_free", "mode_free", "toRiders");
    TitleButton(menu, m.title, "Tutorial", "menu_tutorial", "mode_tutorial");
    TitleButton(menu, m.title, "Multiplayer", "menu_mp", "mode_mp");
    TitleButton(menu, m.title, "Options", "menu_options", "options");
    TitleButton(menu, m.title, "Quit", "menu_quit", "quit");

    // Adventure: the player's save files 1 to 3, side by side (load, or start a new game on the
    // slot). File 0 is the game's own (DataCheck skips it, a new game reads its rider there).
    m.adventure = Build.Menu("Adventure", c, "Back", Build.Call(menu, "Call", "backToMain"));
    m.files = new WQuatadexFile[4];
    m.files[0] = new WQuatadexFile();
    for (int i = 1; i < m.files.Length; i++)
    {
      GameObject slot = Build.Ui("File " + i, m.adventure.transform);
      slot.transform.localPosition = new Vector3(120f * i, 0, 0);
      Label("Label", slot.transform, "menu_file");
      m.files[i] = new WQuatadexFile
      {
        loadButton = Build.Button("Load", slot.transform, Build.Call(menu, "LoadGame", i)),
        clearIndicator = Build.Image("Clear", slot.transform),
      };
      Build.Button("New Game", slot.transform, Build.Call(menu, "NewGame", i));
    }

    // Challenge: the levels, each selecting its level by a listener added in code (as the game's
    // list items add theirs: a UI event can't pass a WQuatadexScene), then on to the riders.
    m.challenge = Build.Menu("Challenge", c, "Challenge 1", Build.Call(menu, "Call", "toRiders"));
    Build.First(m.challenge).onClick.AddListener(() => menu.SelectLevel(WGame.game.scenes.level));
    Build.Button("Race", m.challenge.transform).onClick.AddListener(() =>
    {
      menu.SelectLevel(WGame.game.scenes.additional.First(s => s.sceneName == ChallengeRace.RaceName));
      menu.Call("toRiders");
    });
    Build.Button("Back", m.challenge.transform, Build.Call(menu, "Call", "backToMain"));

    // Riders: one icon per rider (selecting it shows the rider), then ride.
    m.riders = Build.Menu("Riders", c, "Ride", Build.Call(menu, "Call", "r_select"));
    Label("Label", Build.First(m.riders).transform, "menu_ride");
    menu.riderDataVisuals = BuildRiderVisuals(menu, m.riders.transform, root.transform);
    Build.Button("Next", m.riders.transform, Build.Call(menu, "Call", "r_next"));
    Build.Button("Previous", m.riders.transform, Build.Call(menu, "Call", "r_prev"));
    Build.Button("Back", m.riders.transform, Build.Call(menu, "Call", "backToLevel"));

    m.multiplayer = BuildMultiplayer(menu, c);
  }

  static Button TitleButton(WQuatadexMainMenu menu, WMenu title, string name, string key, params string[] calls)
  {
    Button b = Build.Button(name, title.transform);
    foreach (string call in calls) Build.Send(b.onClick, menu, "Call", call);
    Label("Label", b.transform, key);
    return b;
  }

  /// <summary>
  /// WQuatadexRiderDataIcons: the rider icons (buttons in the riders menu, one per rider in
  /// WQuatadexRiderData order), the riders' models on the stage with their voice sources, and the
  /// details panel.
  /// </summary>
  static WQuatadexRiderDataIcons BuildRiderVisuals(WQuatadexMainMenu menu, Transform ridersMenu, Transform stage)
  {
    WQuatadexRiderDataIcons v = Build.Add<WQuatadexRiderDataIcons>("Rider Visuals", stage);
    v.mainMenu = menu;
    v.animator = Build.Animator(v.gameObject);
    int n = StartScenes.Riders.Length;
    v.icons = new GameObject[n];
    v.models = new GameObject[n];
    v.audioSources = new AudioSource[n];
    for (int i = 0; i < n; i++)
    {
      string call = StartScenes.Riders[i].call;
      v.icons[i] = Build.Button("Icon " + call.Substring(2), ridersMenu, Build.Call(v, "Call", call)).gameObject;
      Build.OnEvent(v.icons[i], EventTriggerType.Select, v, "Call", call);   // Next/Previous select it
      v.models[i] = Build.Go("Model " + call.Substring(2), v.transform);
      v.audioSources[i] = Build.Source(v.models[i]);
    }

    GameObject panel = Build.Ui("Rider Details", ridersMenu);
    Transform p = panel.transform;
    v.details.parent = panel;
    v.details.name = Build.Text("Name", p);
    v.details.specialty = Build.Text("Specialty", p);
    v.details.symbol = Build.Image("Symbol", p);
    v.details.speed = Bar("Speed", p);
    v.details.power = Bar("Power", p);
    v.details.tricks = Bar("Tricks", p);
    v.details.graffiti = Bar("Graffiti", p);
    return v;
  }

  static Image Bar(string name, Transform parent)
  {
    Image i = Build.Image(name, parent);
    i.type = Image.Type.Filled;
    return i;
  }

  /// <summary>
  /// The multiplayer menus: the mode choice, and the race's track list and minimaps, which the main
  /// menu builds from the tracks when it starts.
  /// </summary>
  static WQuatadexMainMenuMultiplayer BuildMultiplayer(WQuatadexMainMenu menu, Transform canvas)
  {
    GameObject g = Build.Ui("Multiplayer", canvas);
    WQuatadexMainMenuMultiplayer mp = g.AddComponent<WQuatadexMainMenuMultiplayer>();
    mp.main = menu;
    WQuatadexMainMenuMultiplayerElements e = mp.menu;

    e.mode = Build.Menu("Mode", g.transform, "Race", Build.Call(mp, "Call", MpModes[0].call));
    e.modeFlavourText = Build.Text("Flavour", e.mode.transform);
    e.modeFlavourTexts = new WTranslatableField[MpModes.Length];
    for (int i = 0; i < MpModes.Length; i++)
    {
      e.modeFlavourTexts[i] = Build.Key(MpModes[i].flavour);
      Button b = i == 0 ? Build.First(e.mode) : Build.Button(MpModes[i].call.Substring(8), e.mode.transform, Build.Call(mp, "Call", MpModes[i].call));
      Build.OnEvent(b.gameObject, EventTriggerType.Select, mp, "Call", "ft_" + i);
    }
    Build.Button("Back", e.mode.transform, Build.Call(mp, "Call", "back"));

    e.race = Build.Menu("Race", g.transform, "Back", Build.Call(mp, "Call", "back"));
    ScrollRect scroller = Build.Ui("Tracks", e.race.transform).AddComponent<ScrollRect>();
    scroller.content = (RectTransform)Build.Ui("Content", scroller.transform).transform;
    scroller.verticalScrollbar = Build.Ui("Scrollbar", scroller.transform).AddComponent<Scrollbar>();
    e.raceScroller = scroller;
    e.trackItemPrefab = trackItemPrefab;
    e.trackItemOffset = new Vector2(0, -20);
    GameObject minimaps = Build.Ui("Minimaps", e.race.transform);
    e.minimap = Build.Ui("Minimap", minimaps.transform).transform;
    e.minimap.localScale = new Vector3(0.5f, 0.5f, 0.5f);
    e.minimapStartPrefab = minimapStart;
    e.minimapPointPrefab = minimapPoint;
    e.minimapFinishPrefab = minimapFinish;

    mp.tracks = g.AddComponent<WQuatadexMainMenuTracks>();
    MultiplayerPrefab.MenuTracks(mp.tracks);
    return mp;
  }

  /// <summary>One entry of the race's track list, as MakeListItem fills it.</summary>
  static GameObject BuildTrackItem()
  {
    GameObject g = Build.Ui("Track Item");
    TextMeshProUGUI text = g.AddComponent<TextMeshProUGUI>();
    WTranslatable t = g.AddComponent<WTranslatable>();
    t.textField = text;
    g.AddComponent<Button>();
    g.AddComponent<EventTrigger>();
    return g;
  }

  static WQuatadexMinimapPoint BuildMinimapPoint(string name, bool line)
  {
    WQuatadexMinimapPoint p = Build.Ui(name).AddComponent<WQuatadexMinimapPoint>();
    Build.Image("Dot", p.transform);
    if (line) p.line = Build.Image("Line", p.transform).transform;
    return p;
  }

  /// <summary>The scoreboard results screens instantiate: ten score lines and the menu that shows them.</summary>
  static WScoreboard BuildScoreboard()
  {
    Canvas canvas = Build.Canvas("Scoreboard");
    WScoreboard s = canvas.gameObject.AddComponent<WScoreboard>();
    s.newScoreColour = new Color(1f, 0.8f, 0.2f);
    s.endMenu = Build.Menu("Scores", canvas.transform, "Retry", Build.Call(s, "Retry"));
    Build.Button("Menu", s.endMenu.transform, Build.Call(s, "End"));
    for (int i = 0; i < 10; i++) s.scoreParams.scoreText.Add(Build.LegacyText("Score " + (i + 1), s.endMenu.transform));
    return s;
  }

  // ---- Intro and Ending ----

  /// <summary>A dialogue line: who speaks (scene-string keys) and what, with the calls around it.</summary>
  static WDialogue Line(string nameKey, string textKey, string onStart = "", string onFinish = "")
    => Story.Line(nameKey, textKey, onStart, onFinish);

  /// <summary>The intro ends by starting the game ("gameStart" loads the level).</summary>
  static WDialogue[] IntroDialogue() => new[]
  {
    Line("name_nat", "intro_1"),
    Line("name_zinnie", "intro_2", onFinish: "gameStart"),
  };

  /// <summary>The ending fades the music, then rolls the credits.</summary>
  static WDialogue[] EndingDialogue() => new[]
  {
    Line("name_nat", "ending_1", onStart: "bgm_fade"),
    Line("name_zinnie", "ending_2", onStart: "credits_music", onFinish: "credits"),
  };

  /// <summary>
  /// A cutscene (WCutscene): the dialogue window with its camera, texts, background, sound and next
  /// button, and the dialogue sequence it plays when the scene starts; with credits for the ending.
  /// </summary>
  static void BuildCutscene(string name, WDialogue[] lines, bool credits)
  {
    GameObject root = Build.Go(name);
    WCutscene cutscene = root.AddComponent<WCutscene>();

    Canvas canvas = Build.Canvas("Dialogue Window", root.transform);
    WDialogueWindow w = canvas.gameObject.AddComponent<WDialogueWindow>();
    w.cam = Build.Add<Camera>("Dialogue Camera", root.transform);
    w.raycaster = canvas.GetComponent<GraphicRaycaster>();
    w.bg = Build.Image("Background", canvas.transform).gameObject;
    w.characterName = Build.Text("Name", w.bg.transform);
    w.window = Build.Text("Text", w.bg.transform);
    w.sound = Build.Source(canvas.gameObject);
    w.nextButton = Build.Button("Next", canvas.transform, Build.Call(w, "NextClicked"));
    if (credits) w.credits = BuildCredits(root.transform);
    canvas.gameObject.SetActive(false);

    cutscene.dialogueWindow = w;
    cutscene.dialogue = Build.Add<WDialogueSequence>("Sequence", root.transform);
    foreach (WDialogue d in lines) d.sounds = new[] { Build.Sound("Line") };
    cutscene.dialogue.dialogue = lines;
  }

  /// <summary>
  /// The credits: a card set stepping through their cards, the final card, and the action that
  /// ends them. Each card's clip ends with the event that calls NextCard.
  /// </summary>
  static WQuatadexCredits BuildCredits(Transform parent)
  {
    Canvas canvas = Build.Canvas("Credits", parent);
    WQuatadexCredits c = canvas.gameObject.AddComponent<WQuatadexCredits>();
    c.anim = Build.Animator(canvas.gameObject);
    UnityHost.RegisterAnimationEvent(c.anim, "Triggers/Card", 4f, "NextCard");
    c.finalCardText = Build.Key("credits_final");
    c.finalCardDisplay = Build.Text("Final Card", canvas.transform);
    c.anyToEnd = new InputAction("Any To End", InputActionType.Button);
    c.anyToEnd.AddBinding("<Keyboard>/anyKey");
    c.anyToEnd.AddBinding("<Gamepad>/start");
    c.anyToEnd.AddBinding("<Gamepad>/buttonSouth");

    string[][] sets = { new[] { "credits_code", "credits_art", "credits_music" }, new[] { "credits_code_names", "credits_art_names", "credits_music_names" } };
    c.cards = new WQuatadexCreditsCardSet[1];
    List<WQuatadexCreditsCardData> cards = new List<WQuatadexCreditsCardData>();
    for (int i = 0; i < sets[0].Length; i++)
      cards.Add(new WQuatadexCreditsCardData { title = Build.Key(sets[0][i]), credits = Build.Key(sets[1][i]) });
    WQuatadexCreditsCard display = Build.Add<WQuatadexCreditsCard>("Card", canvas.transform);
    display.title = Build.Text("Title", display.transform);
    display.credits = Build.Text("Names", display.transform);
    c.cards[0] = new WQuatadexCreditsCardSet { cardDisplay = display, cards = cards.ToArray() };
    return c;
  }
}
