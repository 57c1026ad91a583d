// Graffiti pieces of the example's level beyond its one spot and one sign: a spot whose press
// pattern is random (GraffitiSpotBar.random) and that is linked to a second spot (which takes its
// value and stages), and a sign linked to a second sign (spraying the first sprays both). Free ride
// only (WModeTogglable), so the challenge's spot count and the adventure's spot list keep the
// level's own spot. Blank placeholders stand for the art.
using System.Collections.Generic;
using UnityEngine;

public static class GraffitiSpots
{
  /// <summary>Adds the pieces under <paramref name="level"/>: the linked spots on the left wall (x = -8), the linked signs on the right.</summary>
  public static void Build(Transform level)
  {
    GameObject root = global::Build.Go("Graffiti Extras", level);
    root.AddComponent<WModeTogglable>().appearIn = new[] { WGame.WGameMode.free };

    WGraffitiSpot child = Spot("Linked Spot Child", root.transform, new Vector3(-7.95f, 2f, 37f));
    child.hitbox = child.gameObject.AddComponent<BoxCollider>();
    WGraffitiSpot parent = Spot("Linked Spot", root.transform, new Vector3(-7.95f, 2f, 31f));
    parent.linkedTo.Add(child);
    parent.pattern.random = true;
    parent.pattern.randomDensity = 3;
    WQuatadexInteractable i = Interactable("Linked Spot Interactable", parent.transform, new Vector3(0, -1f, 1.5f), new Vector3(3f, 2.5f, 3f));
    i.graffitiSpot = parent;
    parent.interactable = i;
    parent.hitbox = i.collider;

    WSprayable second = Sign("Linked Sign 2", root.transform, new Vector3(22f, 1f, 6f));
    WSprayable first = Sign("Linked Sign", root.transform, new Vector3(17f, 1f, 6f));
    first.linkedTo = new[] { second };
  }

  /// <summary>A spot on the wall facing +x, as the level's: two decals, two sprites, three markers (the third with particles), its lock point and three one-second segments.</summary>
  static WGraffitiSpot Spot(string name, Transform parent, Vector3 position)
  {
    GameObject g = global::Build.Go(name, parent);
    g.transform.localPosition = position;
    g.transform.localRotation = Quaternion.Euler(0, 90f, 0);
    WGraffitiSpot spot = g.AddComponent<WGraffitiSpot>();
    spot.decals = new[] { Decal("Decal A", g.transform), Decal("Decal B", g.transform) };
    spot.sprites = new[] { global::Build.Add<SpriteRenderer>("Sprite A", g.transform), global::Build.Add<SpriteRenderer>("Sprite B", g.transform) };
    spot.markers = new[] { global::Build.Go("Marker 1", g.transform).transform, global::Build.Go("Marker 2", g.transform).transform, global::Build.Add<ParticleSystem>("Marker 3", g.transform).transform };
    spot.lockPoint = global::Build.Go("Lock Point", g.transform).transform;
    spot.lockPoint.position = new Vector3(position.x + 1.5f, 0, position.z);
    spot.lockPoint.rotation = Quaternion.Euler(0, -90f, 0);
    spot.stages = new Sprite[0];
    spot.linkedTo = new List<WGraffitiSpot>();
    spot.pattern = new GraffitiSpotBar { segments = new GraffitiSpotSegment[3] };
    for (int s = 0; s < 3; s++)
      spot.pattern.segments[s] = new GraffitiSpotSegment { time = 1f, pattern = new GraffitiSpotPattern { presses = new List<GraffitiRhythmPress>() } };
    return spot;
  }

  static MeshRenderer Decal(string name, Transform parent)
  {
    MeshRenderer r = global::Build.Add<MeshRenderer>(name, parent);
    r.sharedMaterial = global::Build.Material(name);
    r.transform.localScale = new Vector3(2f, 0.01f, 2f);
    return r;
  }

  /// <summary>A sign with a WSprayable and the interactable that sprays it; the interactable's trigger is the collider a spray turns off.</summary>
  static WSprayable Sign(string name, Transform parent, Vector3 position)
  {
    GameObject g = global::Build.Go(name, parent);
    g.transform.localPosition = position;
    MeshRenderer mesh = g.AddComponent<MeshRenderer>();
    mesh.sharedMaterial = global::Build.Material(name);
    WSprayable s = g.AddComponent<WSprayable>();
    s.mesh = mesh;
    s.sprayColour = Color.white;
    s.linkedTo = new WSprayable[0];
    WQuatadexInteractable i = Interactable(name + " Interactable", g.transform, new Vector3(0, 0, -1.5f), new Vector3(3f, 3f, 3f));
    i.sprayable = s;
    s.colliders = new Collider[] { i.collider };
    return s;
  }

  /// <summary>An "Interactable"-tagged trigger box with its icon (shown while the rider is in reach).</summary>
  static WQuatadexInteractable Interactable(string name, Transform parent, Vector3 localPosition, Vector3 size)
  {
    GameObject g = global::Build.Go(name, parent);
    g.transform.localPosition = localPosition;
    g.tag = "Interactable";
    BoxCollider c = g.AddComponent<BoxCollider>();
    c.isTrigger = true;
    c.size = size;
    WQuatadexInteractable i = g.AddComponent<WQuatadexInteractable>();
    i.collider = c;
    i.icon = global::Build.Add<ParticleSystem>("Icon", g.transform);
    i.icon.gameObject.SetActive(false);
    return i;
  }
}
