// The example's levels, as scene builders: the "Level" scene (WGame.scenes.level) and the tutorial
// (WGame.scenes.additional[0]). Each holds what the game's jobs read: the WQuatadexSceneLevel with
// its start, spawn and switch points, a ground to ride on, a rail of GrindableWaypoints, a wall to
// wallride, a graffiti spot, a sprayable sign and the race's objective triggers. Blank placeholders
// stand for the art.
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public static class LevelScene
{
  /// <summary>The scene names StartScenes gives WGame.scenes.level and scenes.additional[0].</summary>
  public const string LevelName = "Level";
  public const string TutorialName = "Tutorial";

  public static void Register()
  {
    UnityHost.RegisterScene(LevelName, () => Make(false));
    UnityHost.RegisterScene(TutorialName, () => Make(true));
  }

  /// <summary>
  /// The layout (metres; the start faces +z): flat ground 200 m square with its top at y = 0; a
  /// rail 0.8 m up, 6 m to the right, from z = 10 to 40 in three segments; a wall 6 m high on the
  /// left (x = -8) from z = 10 to 40 with a graffiti spot on it; a sign to spray at the right; two
  /// objective triggers ahead (the race's checkpoints); two switch points (adventure only).
  /// </summary>
  public static WQuatadexSceneLevel Make(bool tutorial)
  {
    GameObject root = Build.Go(tutorial ? "Tutorial" : "Level");
    WQuatadexSceneLevel level = root.AddComponent<WQuatadexSceneLevel>();

    // ---- ground: Default is the rider's landableLayers ----
    BoxCollider ground = Build.Add<BoxCollider>("Ground", root.transform);
    ground.center = new Vector3(0, -0.5f, 0);
    ground.size = new Vector3(200f, 1f, 200f);
    Build.Add<MeshRenderer>(ground.gameObject).sharedMaterial = Build.Material("Ground");

    // ---- start and spawn points ----
    level.spStartPoint = StartPoint("Start Point", root.transform, Vector3.zero, 0f);
    level.mpSpawnPoints = new WQuatadexStartPoint[4];
    level.mpStartPoints = new WQuatadexStartPoint[4];
    for (int i = 0; i < 4; i++)
    {
      level.mpSpawnPoints[i] = StartPoint("MP Spawn Point " + (i + 1), root.transform, new Vector3(-6f + 4f * i, 0, -8f), 0f);
      level.mpStartPoints[i] = StartPoint("MP Start Point " + (i + 1), root.transform, new Vector3(-6f + 4f * i, 0, 2f), 0f);
    }

    // ---- switch points: only in adventure (the rider switch goes through the adventure) ----
    level.switchPoints = new[]
    {
      SwitchPoint("Switch Point 1", root.transform, new Vector3(20f, 0, 0), 0),
      SwitchPoint("Switch Point 2", root.transform, new Vector3(-20f, 0, 0), 1),
    };

    // ---- a rail ----
    Rail(root.transform, new Vector3(6f, 0.8f, 10f), 3, 10f);

    // ---- a wall, on the layer the rider's canWallride mask holds ----
    BoxCollider wall = Build.Add<BoxCollider>("Wall", root.transform);
    wall.transform.localPosition = new Vector3(-8.5f, 3f, 25f);
    wall.size = new Vector3(1f, 6f, 30f);
    Build.Add<MeshRenderer>(wall.gameObject).sharedMaterial = Build.Material("Wall");

    // ---- graffiti: a spot on the wall's face and a sign to spray ----
    Spot("Graffiti Spot", root.transform, new Vector3(-7.95f, 2f, 16f));
    Sprayable("Sign", root.transform, new Vector3(12f, 1f, 6f), solid: true);

    // ---- objective triggers: the race's checkpoints ----
    WQuatadexStartPoint respawn = StartPoint("Checkpoint Respawn", root.transform, new Vector3(0, 0, 30f), 0f);
    WRace race = Build.Add<WRace>("Race Track", root.transform);
    race.triggers = new List<WObjectiveTrigger>
    {
      Objective("Checkpoint 1", race.transform, new Vector3(0, 1.5f, 50f), respawn),
      Objective("Checkpoint 2", race.transform, new Vector3(-20f, 1.5f, 70f), respawn),
    };

    if (tutorial)
    {
      Hint(root.transform, new Vector3(0, 1f, 8f), "tut_move");
      Hint(root.transform, new Vector3(6f, 1f, 6f), "tut_grind");
      Hint(root.transform, new Vector3(-5f, 1f, 12f), "tut_wallride");
    }

    Story.Level(root.transform);
    level.missions = new WQuatadexMission[0];
    level.songs = new WQuatadexSongPickup[0];
    if (!tutorial) World.Build(root.transform);
    if (!tutorial) Adventure.Build(level);
    RidingCourse.Build(root.transform);
    if (!tutorial) GraffitiSpots.Build(root.transform);
    return level;
  }

  // ---- parts (the graffiti spot, sign, interactable and objective are also Adventure's, World's, Story's and GraffitiSpots') ----

  static WQuatadexStartPoint StartPoint(string name, Transform parent, Vector3 position, float yaw)
  {
    WQuatadexStartPoint p = Build.Add<WQuatadexStartPoint>(name, parent);
    p.transform.localPosition = position;
    p.transform.localRotation = Quaternion.Euler(0, yaw, 0);
    p.startVelocity = Vector3.zero;
    // The camera starts behind and above, looking slightly down, as the rider camera's orbit sits.
    p.camPoint = Build.Go("Cam Point", p.transform).transform;
    p.camPoint.localPosition = new Vector3(0, 2.5f, -5.5f);
    p.camPoint.localRotation = Quaternion.Euler(12f, 0, 0);
    return p;
  }

  static WQuatadexSwitchPoint SwitchPoint(string name, Transform parent, Vector3 position, int num)
  {
    WQuatadexSwitchPoint s = Build.Add<WQuatadexSwitchPoint>(name, parent);
    s.transform.localPosition = position;
    s.gameObject.AddComponent<WModeTogglable>().appearIn = new[] { WGame.WGameMode.adventure };
    s.pointNum = num;
    s.camPoint = Build.Go("Cam Point", s.transform).transform;
    s.camPoint.localPosition = new Vector3(0, 3f, 6f);
    s.camPoint.localRotation = Quaternion.Euler(15f, 180f, 0);
    s.exitPoint = StartPoint("Exit Point", s.transform, new Vector3(0, 0, 3f), 0f);
    WQuatadexInteractable i = Interactable("Switch", s.transform, new Vector3(0, 1f, 0), new Vector3(2f, 2f, 2f));
    i.switchPoint = s;
    return s;
  }

  /// <summary>
  /// A straight rail of <paramref name="segments"/> GrindableWaypoints, each starting at its own
  /// transform and running <paramref name="length"/> along its forward, linked next and previous.
  /// WRider.GrindCheck sweeps for non-trigger colliders on the "Grindable" layer tagged "Grindable",
  /// with the waypoint on the collider's object.
  /// </summary>
  static void Rail(Transform parent, Vector3 start, int segments, float length)
  {
    GameObject rail = Build.Go("Rail", parent);
    rail.transform.localPosition = start;
    rail.AddComponent<Grindable>();
    int layer = LayerMask.NameToLayer("Grindable");
    GrindableWaypoint previous = null;
    for (int i = 0; i < segments; i++)
    {
      GrindableWaypoint wp = Build.Add<GrindableWaypoint>("Waypoint " + (i + 1), rail.transform);
      wp.transform.localPosition = new Vector3(0, 0, length * i);
      wp.gameObject.layer = layer;
      wp.gameObject.tag = "Grindable";
      wp.length = length;
      wp.bias = 0f;
      wp.gravity = 1f;
      wp.friction = 1f;
      wp.material = GrindableWaypoint.SurfaceMaterial.metal;
      BoxCollider c = wp.gameObject.AddComponent<BoxCollider>();
      c.center = new Vector3(0, 0, length * 0.5f);
      c.size = new Vector3(0.1f, 0.1f, length);
      Build.Add<MeshRenderer>(wp.gameObject).sharedMaterial = Build.Material("Rail");
      wp.previous = previous;
      if (previous != null) previous.next = wp;
      previous = wp;
    }
  }

  /// <summary>
  /// A spot on a wall facing +x (-x when <paramref name="facesMinusX"/>): two decals and two
  /// sprites for the stage fade, three markers (the third with the particles RotInit scales), the
  /// point the rider is locked to (1.5 m out from the wall on the ground, facing it), and, when
  /// <paramref name="interactable"/>, its interactable (an "Interactable" trigger, which is also the
  /// spot's hitbox). The bar's <paramref name="segments"/> default to three segments of two presses.
  /// </summary>
  internal static WGraffitiSpot Spot(string name, Transform parent, Vector3 position, bool facesMinusX = false, GraffitiSpotSegment[] segments = null, bool interactable = true)
  {
    float side = facesMinusX ? -1f : 1f;
    GameObject g = Build.Go(name, parent);
    g.transform.localPosition = position;
    g.transform.localRotation = Quaternion.Euler(0, 90f * side, 0);
    WGraffitiSpot spot = g.AddComponent<WGraffitiSpot>();
    spot.colour = Color.white;
    spot.decals = new[] { Decal("Decal A", g.transform), Decal("Decal B", g.transform) };
    spot.sprites = new[] { Build.Add<SpriteRenderer>("Sprite A", g.transform), Build.Add<SpriteRenderer>("Sprite B", g.transform) };
    Transform marker2 = Build.Add<ParticleSystem>("Marker 3", g.transform).transform;
    marker2.localPosition = new Vector3(0, 0, 0.05f);
    spot.markers = new[] { Build.Go("Marker 1", g.transform).transform, Build.Go("Marker 2", g.transform).transform, marker2 };
    spot.lockPoint = Build.Go("Lock Point", g.transform).transform;
    spot.lockPoint.position = new Vector3(position.x + 1.5f * side, 0, position.z);
    spot.lockPoint.rotation = Quaternion.Euler(0, -90f * side, 0);
    spot.markManually = false;
    spot.overrideSprites = false;
    spot.stages = new Sprite[0];
    spot.linkedTo = new List<WGraffitiSpot>();
    spot.pattern = new GraffitiSpotBar
    {
      value = 0f,
      random = false,
      randomDensity = 3,
      state = GraffitiSpotBar.GraffitiState.blank,
      segments = segments ?? new[] { Segment(0.1f, 0.3f, 0.5f, 0.7f), Segment(0.2f, 0.4f, 0.6f, 0.8f), Segment(0.15f, 0.45f, 0.65f, 0.9f) },
    };
    if (!interactable) return spot;

    WQuatadexInteractable i = Interactable(name + " Interactable", g.transform, new Vector3(0, -1f, 1.5f), new Vector3(3f, 2.5f, 3f));
    i.graffitiSpot = spot;
    spot.interactable = i;
    spot.hitbox = i.collider;
    return spot;
  }

  static GraffitiSpotSegment Segment(float a0, float a1, float b0, float b1) => new GraffitiSpotSegment
  {
    time = 1f,
    pattern = new GraffitiSpotPattern { presses = new List<GraffitiRhythmPress> { new GraffitiRhythmPress(a0, a1), new GraffitiRhythmPress(b0, b1) } },
  };

  static MeshRenderer Decal(string name, Transform parent)
  {
    MeshRenderer r = Build.Add<MeshRenderer>(name, parent);
    r.sharedMaterial = Build.Material(name);
    r.transform.localScale = new Vector3(2f, 0.01f, 2f);
    return r;
  }

  /// <summary>A sign (with a box on Default when <paramref name="solid"/>) with a WSprayable and the interactable that sprays it; its trigger is among the colliders a tag turns off.</summary>
  internal static WSprayable Sprayable(string name, Transform parent, Vector3 position, bool solid = false)
  {
    GameObject g = Build.Go(name, parent);
    g.transform.localPosition = position;
    if (solid) g.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 0.2f);
    MeshRenderer mesh = g.AddComponent<MeshRenderer>();
    mesh.sharedMaterial = Build.Material(name);
    WSprayable s = g.AddComponent<WSprayable>();
    s.mesh = mesh;
    s.matIndex = 0;
    s.sprayRate = 0f;
    s.sprayTime = 1f;
    s.sprayColour = Color.white;
    s.linkedTo = new WSprayable[0];
    WQuatadexInteractable i = Interactable(name + " Interactable", g.transform, new Vector3(0, 0, -1.5f), new Vector3(3f, 3f, 3f));
    i.sprayable = s;
    s.colliders = new Collider[] { i.collider };
    return s;
  }

  /// <summary>An interactable: an "Interactable"-tagged trigger box (of that size and centre) and the icon it shows while the rider is in reach.</summary>
  internal static WQuatadexInteractable Interactable(string name, Transform parent, Vector3 localPosition, Vector3 size, Vector3 center = default)
  {
    GameObject g = Build.Go(name, parent);
    g.transform.localPosition = localPosition;
    g.tag = "Interactable";
    BoxCollider c = g.AddComponent<BoxCollider>();
    c.isTrigger = true;
    c.center = center;
    c.size = size;
    WQuatadexInteractable i = g.AddComponent<WQuatadexInteractable>();
    i.collider = c;
    i.icon = Build.Add<ParticleSystem>("Icon", g.transform);
    i.icon.transform.localPosition = new Vector3(0, 1.5f, 0);
    i.icon.gameObject.SetActive(false);
    i.grounded = true;
    i.autoInteract = false;
    return i;
  }

  /// <summary>An "Objective"-tagged trigger with its marker and sound; as a race checkpoint it names where to respawn (none elsewhere).</summary>
  internal static WObjectiveTrigger Objective(string name, Transform parent, Vector3 position, WQuatadexStartPoint respawn = null)
  {
    GameObject g = Build.Go(name, parent);
    g.transform.localPosition = position;
    g.tag = "Objective";
    BoxCollider c = g.AddComponent<BoxCollider>();
    c.isTrigger = true;
    c.size = new Vector3(6f, 3f, 2f);
    WObjectiveTrigger o = g.AddComponent<WObjectiveTrigger>();
    o.trigger = c;
    o.marker = Build.Go("Marker", g.transform);
    Build.Add<MeshRenderer>(o.marker).sharedMaterial = Build.Material(name + " Marker");
    o.sound = Build.Source(g);
    o.sound.clip = Build.Clip(name, 0.5f);
    o.race = new WRaceTrigger { playerNum = 0, respawnPoint = respawn };
    return o;
  }

  /// <summary>A tutorial hint: an interactable that shows its scene string as the rider rides in (autoInteract).</summary>
  static void Hint(Transform parent, Vector3 position, string key)
  {
    WQuatadexInteractable i = Interactable("Hint " + key, parent, position, new Vector3(4f, 2f, 4f));
    i.autoInteract = true;
    WQuatadexTutorialHint hint = i.gameObject.AddComponent<WQuatadexTutorialHint>();
    hint.tutorialText = HintText(parent);
    hint.text = Build.Key(key);
    hint.hintSound = Build.Sound("Hint " + key, 0.5f);
    hint.audioSource = Build.Source(i.gameObject);
    i.hint = hint;
  }

  static TextMeshProUGUI hintText;
  static Transform hintTextScene;

  /// <summary>The tutorial's one hint label, on a canvas of its own.</summary>
  static TextMeshProUGUI HintText(Transform level)
  {
    if (hintText != null && hintTextScene == level) return hintText;
    Canvas c = Build.Canvas("Tutorial Canvas", level);
    hintText = Build.Text("Tutorial Text", c.transform);
    hintTextScene = level;
    return hintText;
  }
}
