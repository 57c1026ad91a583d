// The riding course: the level pieces the rider's jobs need beyond the ground, rail and wall that
// LevelScene builds: a "Hazard" trigger that hurts the rider who rides into it, and a ledge to
// vault. Blank placeholders stand for the art.
using UnityEngine;

public static class RidingCourse
{
  /// <summary>The hazard and the ledge, as the level makes them.</summary>
  public static Collider hazard, ledge;

  /// <summary>
  /// A "Hazard"-tagged trigger, 2 m cube, at (20, 1, 30) (WRider.OnTriggerEnter/Stay damage the
  /// rider in it); a ledge on Default (the rider's canWallride layers) 2.6 m high, 6 m wide and
  /// 0.5 m deep, its face at z = 30, at x = -25: the top a jumping rider reaches at the top of its
  /// jump, which WRider.GeomCol takes for a ledge to vault.
  /// </summary>
  public static void Build(Transform level)
  {
    GameObject h = global::Build.Go("Hazard", level);
    h.tag = "Hazard";
    h.transform.localPosition = new Vector3(20f, 1f, 30f);
    BoxCollider hc = h.AddComponent<BoxCollider>();
    hc.isTrigger = true;
    hc.size = new Vector3(2f, 2f, 2f);
    global::Build.Add<MeshRenderer>(h).sharedMaterial = global::Build.Material("Hazard");
    hazard = hc;

    BoxCollider l = global::Build.Add<BoxCollider>("Ledge", level);
    l.transform.localPosition = new Vector3(-25f, 1.3f, 30.25f);
    l.size = new Vector3(6f, 2.6f, 0.5f);
    global::Build.Add<MeshRenderer>(l.gameObject).sharedMaterial = global::Build.Material("Ledge");
    ledge = l;
  }
}
