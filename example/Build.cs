// Small builders the example's scenes and prefabs share: plain GameObjects and components, UI pieces
// (menus, buttons, texts, images), the calls a scene serializes on its UI events, and blank
// placeholders for art (empty sprites, silent clips of a real length, plain materials). They make
// only what the game's code reads; nothing here is the game's own.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;

public static class Build
{
  // ---- objects ----

  /// <summary>A GameObject, under <paramref name="parent"/> when one is given (local pose zero).</summary>
  public static GameObject Go(string name, Transform parent = null)
  {
    GameObject g = new GameObject(name);
    if (parent != null) g.transform.SetParent(parent, false);
    return g;
  }

  /// <summary>A UI GameObject (with a RectTransform).</summary>
  public static GameObject Ui(string name, Transform parent = null)
  {
    GameObject g = new GameObject(name, typeof(RectTransform));
    if (parent != null) g.transform.SetParent(parent, false);
    return g;
  }

  public static T Add<T>(GameObject g) where T : Component => g.AddComponent<T>();

  /// <summary>A new GameObject with one component of type T.</summary>
  public static T Add<T>(string name, Transform parent = null) where T : Component => Go(name, parent).AddComponent<T>();

  /// <summary>A GameObject that starts inactive.</summary>
  public static GameObject Off(GameObject g) { g.SetActive(false); return g; }

  // ---- UI ----

  /// <summary>A screen-space canvas with its raycaster.</summary>
  public static Canvas Canvas(string name, Transform parent = null)
  {
    GameObject g = Ui(name, parent);
    g.AddComponent<GraphicRaycaster>();
    return g.AddComponent<Canvas>();
  }

  /// <summary>
  /// A menu (WMenu), closed (inactive) as menus are until opened, with a first button (the one it
  /// selects when it opens) that sends <paramref name="onClick"/>. Put more buttons under it with
  /// Button(..., menu.transform, ...); First(menu) is the first one.
  /// </summary>
  public static WMenu Menu(string name, Transform parent, string firstButton = "Back", params (UnityEngine.Object target, string method, object arg)[] onClick)
  {
    GameObject g = Ui(name, parent);
    WMenu m = g.AddComponent<WMenu>();
    m.firstSelected = Button(firstButton, g.transform, onClick).gameObject;
    g.SetActive(false);
    return m;
  }

  /// <summary>The menu's first button.</summary>
  public static Button First(WMenu menu) => menu.firstSelected.GetComponent<Button>();

  /// <summary>A button with an image; <paramref name="onClick"/>'s calls are serialized (see Send).</summary>
  public static Button Button(string name, Transform parent, params (UnityEngine.Object target, string method, object arg)[] onClick)
  {
    GameObject g = Ui(name, parent);
    Image image = g.AddComponent<Image>();
    image.sprite = Sprite(name);
    Button b = Placed(g.AddComponent<Button>());
    b.targetGraphic = image;
    foreach (var c in onClick) Send(b.onClick, c.target, c.method, c.arg);
    return b;
  }

  /// <summary>Places a selectable below those before it under its parent, so keys and pads navigate them in order.</summary>
  static T Placed<T>(T s) where T : Selectable
  {
    s.transform.localPosition = new Vector3(0, -110f * s.transform.GetSiblingIndex(), 0);
    return s;
  }

  /// <summary>A TextMesh Pro text showing <paramref name="text"/>.</summary>
  public static TextMeshProUGUI Text(string name, Transform parent, string text = "")
  {
    TextMeshProUGUI t = Ui(name, parent).AddComponent<TextMeshProUGUI>();
    t.text = text;
    return t;
  }

  /// <summary>A text the game translates when it is enabled (WTranslatable with translateOnEnable).</summary>
  public static WTranslatable Translated(string name, Transform parent, string stringKey, bool sceneStrings = false)
  {
    TextMeshProUGUI t = Text(name, parent);
    WTranslatable w = t.gameObject.AddComponent<WTranslatable>();
    w.textField = t;
    w.stringKey = stringKey;
    w.useSceneStrings = sceneStrings;
    w.translateOnEnable = true;
    return w;
  }

  /// <summary>A translatable field naming a key of the locale files.</summary>
  public static WTranslatableField Key(string stringKey) => new WTranslatableField { stringKey = stringKey };

  /// <summary>A legacy UI text (UnityEngine.UI.Text).</summary>
  public static Text LegacyText(string name, Transform parent, string text = "")
  {
    Text t = Ui(name, parent).AddComponent<Text>();
    t.text = text;
    return t;
  }

  /// <summary>An image with a blank sprite.</summary>
  public static Image Image(string name, Transform parent)
  {
    Image i = Ui(name, parent).AddComponent<Image>();
    i.sprite = Sprite(name);
    return i;
  }

  public static Slider Slider(string name, Transform parent, float value = 1f)
  {
    Slider s = Placed(Ui(name, parent).AddComponent<Slider>());
    s.minValue = 0f;
    s.maxValue = 1f;
    s.value = value;
    return s;
  }

  public static Toggle Toggle(string name, Transform parent, bool isOn = false)
  {
    Toggle t = Placed(Ui(name, parent).AddComponent<Toggle>());
    t.isOn = isOn;
    return t;
  }

  /// <summary>A dropdown with a caption text and these options.</summary>
  public static TMP_Dropdown Dropdown(string name, Transform parent, params string[] options)
  {
    TMP_Dropdown d = Placed(Ui(name, parent).AddComponent<TMP_Dropdown>());
    d.captionText = Text("Label", d.transform);
    d.AddOptions(new System.Collections.Generic.List<string>(options));
    return d;
  }

  /// <summary>An event trigger with one entry that serializes a call.</summary>
  public static EventTrigger OnEvent(GameObject g, EventTriggerType type, UnityEngine.Object target, string method, object arg = null)
  {
    EventTrigger t = g.GetComponent<EventTrigger>() ?? g.AddComponent<EventTrigger>();
    EventTrigger.Entry e = new EventTrigger.Entry { eventID = type };
    Send(e.callback, target, method, arg);
    t.triggers.Add(e);
    return t;
  }

  /// <summary>
  /// A call the scene serializes on a UI event (as set in the Inspector): <paramref name="method"/> of
  /// <paramref name="target"/>, with a fixed argument, or with the event's own value when arg is null.
  /// </summary>
  public static void Send(UnityEventBase e, UnityEngine.Object target, string method, object arg = null)
  {
    if (arg == null) e.AddPersistentListener(target, method);
    else e.AddPersistentListener(target, method, arg);
  }

  /// <summary>A call for Button(...): (target, method, argument).</summary>
  public static (UnityEngine.Object, string, object) Call(UnityEngine.Object target, string method, object arg = null) => (target, method, arg);

  // ---- animation ----

  /// <summary>An Animator with a controller of these layers (the first is the base layer).</summary>
  public static Animator Animator(GameObject g, params string[] layers)
  {
    Animator a = g.AddComponent<Animator>();
    a.runtimeAnimatorController = UnityHost.AnimatorController(g.name, layers.Length > 0 ? layers : new[] { "Base Layer" });
    return a;
  }

  // ---- blank art ----

  /// <summary>A blank sprite on an empty texture of that size.</summary>
  public static Sprite Sprite(string name, int width = 64, int height = 64)
  {
    Texture2D tex = new Texture2D(width, height) { name = name };
    return UnityEngine.Sprite.Create(tex, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
  }

  /// <summary>A silent clip of a real length.</summary>
  public static AudioClip Clip(string name, float seconds)
  {
    const int frequency = 44100;
    return AudioClip.Create(name, (int)System.Math.Round(seconds * frequency), 2, frequency, false);
  }

  /// <summary>A sound effect with one silent clip.</summary>
  public static WSoundEffect Sound(string name, float seconds = 0.25f) => new WSoundEffect { clips = new[] { Clip(name, seconds) }, volume = 1f, pitch = 1f };

  /// <summary>A plain material.</summary>
  public static Material Material(string name) => new Material(Shader.Find("Standard")) { name = name };

  /// <summary>An AudioSource that does not play by itself.</summary>
  public static AudioSource Source(GameObject g)
  {
    AudioSource s = g.AddComponent<AudioSource>();
    s.playOnAwake = false;
    return s;
  }

  // ---- data ----

  /// <summary>An input action asset read from src/Resources/Input/(name).inputactions, as the game's assets are.</summary>
  public static InputActionAsset Actions(string name)
  {
    TextAsset json = Resources.Load<TextAsset>("Input/" + name);
    if (json == null) throw new InvalidOperationException("Resources/Input/" + name + ".inputactions is missing from the build output.");
    InputActionAsset a = InputActionAsset.FromJson(json.text);
    a.name = name;
    return a;
  }
}
