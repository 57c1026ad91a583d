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

    WGraffitiSpot child = LevelScene.Spot("Linked Spot Child", root.transform, new Vector3(-7.95f, 2f, 37f), segments: BlankSegments(), interactable: false);
    child.hitbox = child.gameObject.AddComponent<BoxCollider>();
    WGraffitiSpot parent = LevelScene.Spot("Linked Spot", root.transform, new Vector3(-7.95f, 2f, 31f), segments: BlankSegments());
    parent.linkedTo.Add(child);
    parent.pattern.random = true;
    parent.pattern.randomDensity = 3;

    WSprayable second = LevelScene.Sprayable("Linked Sign 2", root.transform, new Vector3(22f, 1f, 6f));
    WSprayable first = LevelScene.Sprayable("Linked Sign", root.transform, new Vector3(17f, 1f, 6f));
    first.linkedTo = new[] { second };
  }

  /// <summary>Three one-second segments with no presses (the linked spot's random pattern fills its own).</summary>
  static GraffitiSpotSegment[] BlankSegments()
  {
    GraffitiSpotSegment[] segments = new GraffitiSpotSegment[3];
    for (int s = 0; s < 3; s++)
      segments[s] = new GraffitiSpotSegment { time = 1f, pattern = new GraffitiSpotPattern { presses = new List<GraffitiRhythmPress>() } };
    return segments;
  }
}
