// The adventure's content in the "Level" scene, as the level's WQuatadexSceneLevel names it: the
// missions (a one-part "Warm Up" that unlocks Anne, a two-part "Two Step" that needs it, a race
// against the world's AI rider, and the boss mission with its WQuatadexBoss and WQuatadexBossEnemy),
// two more free-roam graffiti spots and a song pickup. The level's own switch points, spot and
// hazards serve as they are. The whole tree is shown only in adventure mode (WModeTogglable). Built
// after the world (World.Build), whose AI rider the race uses. Blank placeholders stand for the art.
using UnityEngine;

public static class Adventure
{
  /// <summary>The playlist song the pickup unlocks (StartScenes.Songs: the locked "Night Tags").</summary>
  public const int PickupSong = 2;
  /// <summary>The rider "Warm Up" unlocks when first cleared ("ul_4": Anne).</summary>
  public const int WarmUpUnlocks = 4;

  /// <summary>
  /// The layout (metres; the level's start is at the origin facing +z): the missions' interactables
  /// at z = -20 with their gates ahead (the race's at z = -50, its finish to the right), the boss's
  /// drone to the left, two spots facing -x at x = 70 and the song pickup behind the start.
  /// </summary>
  public static void Build(WQuatadexSceneLevel level)
  {
    GameObject root = global::Build.Go("Adventure", level.transform);
    root.AddComponent<WModeTogglable>().appearIn = new[] { WGame.WGameMode.adventure };
    Transform r = root.transform;

    // "Warm Up": launched as the adventure starts (launchAtStart); reach the gate ahead. Its first
    // clear unlocks Anne.
    WQuatadexMission warmUp = Mission("Mission 1 Warm Up", r, new Vector3(30f, 0, -20f), "mission_warmup", 0, 50);
    warmUp.launchAtStart = true;
    warmUp.onClear = "ul_" + WarmUpUnlocks;
    WQuatadexSubMission w1 = Part<WQuatadexSubMission>("Reach The Gate", warmUp, "mission_warmup_1");
    w1.triggers.Add(LevelScene.Objective("Gate", r, new Vector3(30f, 1.5f, 0)));
    warmUp.parts = new[] { w1 };

    // "Two Step": needs Warm Up cleared and 50 points. First reach a second gate within 10 s of a
    // 1 s start countdown, then score 500 points within 20 s without being hurt.
    WQuatadexMission twoStep = Mission("Mission 2 Two Step", r, new Vector3(45f, 0, -20f), "mission_twostep", 50, 100);
    twoStep.require = new[] { warmUp };
    WQuatadexSubMission t1 = Part<WQuatadexSubMission>("Beat The Clock", twoStep, "mission_twostep_1");
    t1.triggers.Add(LevelScene.Objective("Far Gate", r, new Vector3(45f, 1.5f, 20f)));
    t1.properties.startCountdown = 1f;
    t1.failIf.timeLimit = 10f;
    WQuatadexSubMission t2 = Part<WQuatadexSubMission>("Score Run", twoStep, "mission_twostep_2");
    t2.winIf.scoreThreshold = 500;
    t2.failIf.timeLimit = 20f;
    t2.failIf.wasDamaged = true;
    twoStep.parts = new[] { t1, t2 };

    // "Rival Race": open from the start; reach the finish before the level's AI rider (World's, on
    // its path along x = -92) rides into its own trigger at the end of its run.
    WQuatadexMission rival = Mission("Mission 3 Rival Race", r, new Vector3(-10f, 0, -50f), "mission_rival", 0, 50);
    WQuatadexSubMission race = Part<WQuatadexSubMission>("Beat The Rival", rival, "mission_rival_1");
    race.triggers.Add(LevelScene.Objective("Finish", r, new Vector3(10f, 1.5f, -60f)));
    race.ai.Add(World.parts.aiRider);
    race.failIf.aiHits = LevelScene.Objective("Rival Finish", r, new Vector3(-92f, 1.5f, 26f));
    rival.parts = new[] { race };

    // The boss: a drone with a sign on it to spray within 8 s; it has its own theme.
    WQuatadexMission bossMission = Mission("Boss Mission", r, new Vector3(-40f, 0, -20f), "mission_boss", 0, 200, true);
    WQuatadexBoss fight = Part<WQuatadexBoss>("Boss Fight", bossMission, "mission_boss_1");
    fight.failIf.timeLimit = 8f;
    fight.theme = new WSong { clip = global::Build.Clip("Boss Theme", 90f), title = "Drone Attack", artist = "Quatadex" };
    WQuatadexBossEnemy drone = global::Build.Add<WQuatadexBossEnemy>("Drone Boss", r);
    drone.transform.localPosition = new Vector3(-40f, 0, 10f);
    WSprayable droneSign = LevelScene.Sprayable("Drone Sign", drone.transform, new Vector3(0, 1f, 0));
    drone.sprayables = new[] { droneSign };
    fight.boss = drone;
    fight.sprayables.Add(droneSign);
    bossMission.parts = new WQuatadexSubMission[] { fight };
    bossMission.boss = fight;

    level.missions = new[] { warmUp, twoStep, rival };
    level.bossMission = bossMission;

    // Free-roam spots (the level has one more) and the song pickup.
    LevelScene.Spot("Spot Alley", r, new Vector3(70f, 2f, -40f), facesMinusX: true);
    LevelScene.Spot("Spot Bridge", r, new Vector3(70f, 2f, -60f), facesMinusX: true);
    level.songs = new[] { SongPickup(r, new Vector3(-30f, 1f, -40f)) };
  }

  // ---- parts ----

  /// <summary>A mission: its marker and the interactable that launches it (the boss's through its own field).</summary>
  static WQuatadexMission Mission(string name, Transform parent, Vector3 position, string title, int price, int clearPoints, bool boss = false)
  {
    WQuatadexMission m = global::Build.Add<WQuatadexMission>(name, parent);
    m.transform.localPosition = position;
    m.title = global::Build.Key(title);
    m.price = price;
    m.clearPoints = clearPoints;
    m.require = new WQuatadexMission[0];
    m.onClear = "";
    m.marker = global::Build.Go("Marker", m.transform);
    m.interactable = LevelScene.Interactable("Mission Interactable", m.transform, new Vector3(0, 1f, 0), new Vector3(2f, 2f, 2f));
    if (boss) m.interactable.boss = m;
    else m.interactable.mission = m;
    return m;
  }

  /// <summary>A sub-mission under its mission, starting from a pad beside the mission's interactable.</summary>
  static T Part<T>(string name, WQuatadexMission mission, string flavour) where T : WQuatadexSubMission
  {
    T part = global::Build.Add<T>(name, mission.transform);
    part.parentMission = mission;
    part.flavourText = global::Build.Key(flavour);
    part.startPoint = global::Build.Add<WQuatadexStartPoint>("Start", part.transform);
    part.startPoint.transform.localPosition = new Vector3(0, 0, -4f);
    return part;
  }

  /// <summary>The song pickup: a trigger sphere the rider's colliders (layer "Ignore Raycast") get, its visual and its effect.</summary>
  static WQuatadexSongPickup SongPickup(Transform parent, Vector3 position)
  {
    GameObject g = global::Build.Go("Song Pickup", parent);
    g.transform.localPosition = position;
    WQuatadexSongPickup p = g.AddComponent<WQuatadexSongPickup>();
    p.hitbox = g.AddComponent<SphereCollider>();
    p.hitbox.isTrigger = true;
    p.hitbox.radius = 1.5f;
    p.visual = global::Build.Go("Visual", g.transform);
    p.gettableBy = LayerMask.GetMask("Ignore Raycast");
    p.pickupSound = global::Build.Sound("Song Pickup");
    p.pickupEffect = UnityHost.Asset(() => global::Build.Go("Song Pickup Effect"));
    p.songNum = PickupSong;
    return p;
  }
}
