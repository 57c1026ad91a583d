// The story's parts of the system prefab and the level: the in-game dialogue window (the adventure's
// WInGameDialogueWindow) and, in the level, a character to talk to (a WDialogueSequence reached
// through its WQuatadexInteractable), a sign whose talk leads to the ending, and an animal to pet
// (the tutorial's hints are LevelScene's). Blank placeholders for art; only what the game's code
// reads. The texts are the level's scene strings (Resources/Locales/(dir)/Level.txt).
using UnityEngine;
using UnityEngine.UI;

public static class Story
{
  /// <summary>Where the story objects stand: behind the start point, clear of the level's other parts.</summary>
  public static readonly Vector3 TalkerPosition = new Vector3(15, 0, -20);
  public static readonly Vector3 EndingSignPosition = new Vector3(-15, 0, -20);
  public static readonly Vector3 AnimalPosition = new Vector3(0, 0, -30);

  // ---- the system prefab ----

  /// <summary>
  /// The in-game dialogue window on the system's UI canvas (closed until a dialogue opens it), made
  /// the adventure's dialogue window. While it plays it takes over the rider camera (its cam), and
  /// End puts the camera back. Call after the system's cameras and adventure are made.
  /// </summary>
  public static WInGameDialogueWindow DialogueWindow(WQuatadexSystem system, Transform ui)
  {
    Canvas canvas = Build.Canvas("Dialogue Window", ui);
    WInGameDialogueWindow w = canvas.gameObject.AddComponent<WInGameDialogueWindow>();
    w.system = system;
    w.gameCam = system.cameras.riderCam;
    w.cam = system.cameras.riderCam.GetComponent<Camera>();
    w.raycaster = canvas.GetComponent<GraphicRaycaster>();
    w.raycaster.enabled = false;
    w.bg = Build.Image("Background", canvas.transform).gameObject;
    w.characterName = Build.Text("Name", w.bg.transform);
    w.window = Build.Text("Text", w.bg.transform);
    w.sound = Build.Source(canvas.gameObject);
    w.nextButton = Build.Button("Next", canvas.transform, Build.Call(w, "NextClicked"));
    canvas.gameObject.SetActive(false);
    system.adventure.ui.dialogueWindow = w;
    return w;
  }

  // ---- the level ----

  /// <summary>The level's story objects, under <paramref name="root"/>.</summary>
  public static void Level(Transform root)
  {
    Talker(root);
    EndingSign(root);
    Animal(root);
  }

  /// <summary>
  /// Someone to talk to: a greeting of two paragraphs seen from a camera angle, then one line for
  /// each of two riders (onlyIf names the rider's object): Nat hears hers, Zinnie's is skipped.
  /// Repeatable.
  /// </summary>
  static WDialogueSequence Talker(Transform root)
  {
    GameObject g = AdventureOnly(Build.Go("Talker", root));
    g.transform.position = TalkerPosition;
    WDialogueCharacter character = g.AddComponent<WDialogueCharacter>();
    character.anim = Build.Animator(g);

    Camera angle = Build.Add<Camera>("Talk Camera", g.transform);
    angle.transform.localPosition = new Vector3(0, 1.6f, 3f);
    angle.transform.localRotation = Quaternion.Euler(0, 180f, 0);
    angle.fieldOfView = 40f;

    WDialogue greeting = Line("name_talker", "dlg_greeting");
    greeting.camera = new WDialogueCamera { camera = angle, movementTime = 0.5f, movementCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)) };
    greeting.characters = new[] { new WDialogueCharacterAction { character = character, action = "wave", transform = new WDialogueTransform() } };
    WDialogue forZinnie = Line("name_talker", "dlg_zinnie");
    forZinnie.onlyIf = "Zinnie";
    WDialogue forNat = Line("name_talker", "dlg_nat");
    forNat.onlyIf = "Nat";

    return Sequence(g, new[] { greeting, forZinnie, forNat }, true);
  }

  /// <summary>A sign whose one line fades the music (onStart) and goes to the ending (onFinish).</summary>
  static WDialogueSequence EndingSign(Transform root)
  {
    GameObject g = AdventureOnly(Build.Go("Ending Sign", root));
    g.transform.position = EndingSignPosition;
    return Sequence(g, new[] { Line("name_sign", "dlg_ending", "bgm_fade", "ending") }, false);
  }

  /// <summary>Talk goes through the adventure (WQuatadexAdventure.PlayDialogue): the object shows in adventure only.</summary>
  static GameObject AdventureOnly(GameObject g)
  {
    g.AddComponent<WModeTogglable>().appearIn = new[] { WGame.WGameMode.adventure };
    return g;
  }

  /// <summary>
  /// A dialogue line as a scene holds it: who speaks and what (scene-string keys), the calls around it,
  /// no camera move, and every list empty, as Unity's deserializer leaves an unset one.
  /// </summary>
  public static WDialogue Line(string nameKey, string textKey, string onStart = "", string onFinish = "") => new WDialogue
  {
    onlyIf = "",
    characterName = Build.Key(nameKey),
    text = Build.Key(textKey),
    onStart = onStart,
    onFinish = onFinish,
    camera = new WDialogueCamera { movementCurve = new AnimationCurve() },
    enableDuring = new GameObject[0],
    characters = new WDialogueCharacterAction[0],
    speakers = new WSpeechAnim[0],
    sounds = new[] { Build.Sound("Talk") },
    paragraphSounds = new WParagraphSounds[0],
    paragraphs = new string[0],
  };

  /// <summary>A dialogue sequence on <paramref name="g"/> with its interactable (its trigger is the sequence's start trigger).</summary>
  static WDialogueSequence Sequence(GameObject g, WDialogue[] lines, bool repeatable)
  {
    WDialogueSequence s = g.AddComponent<WDialogueSequence>();
    s.dialogue = lines;
    s.repeatable = repeatable;
    s.interactable = LevelScene.Interactable("Interactable", g.transform, Vector3.zero, new Vector3(3f, 2f, 3f), new Vector3(0, 1f, 0));
    s.interactable.dialogue = s;
    s.startTrigger = s.interactable.collider;
    return s;
  }

  /// <summary>A cat to pet: its animator takes the "Pet" trigger; it does not fly off.</summary>
  static WPedAnimal Animal(Transform root)
  {
    GameObject g = Build.Go("Stray Cat", root);
    g.transform.position = AnimalPosition;
    WPedAnimal cat = g.AddComponent<WPedAnimal>();
    cat.model = Build.Animator(Build.Go("Model", g.transform));
    cat.voice = Build.Source(g);
    cat.dodgeSound = Build.Sound("Meow");
    WQuatadexInteractable i = LevelScene.Interactable("Interactable", g.transform, Vector3.zero, new Vector3(6f, 2f, 6f), new Vector3(0, 1f, 0));
    i.pettable = cat;
    return cat;
  }
}
