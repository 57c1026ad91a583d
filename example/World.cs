// The level's world (issue #13): pedestrians on their paths and a crowd, animals, traffic on its
// path and a police car, a drone, a mook, a turret and a homing shooter with their pooled projectiles,
// an AI rider on its path, a prop, objects present only in some game modes and the sun, plus the
// camera's cull field (the "Cull Field" trigger WCullable listens for). Blank placeholders for art;
// only what the game's code reads. The world is built inactive and switched on at the end, so every
// Awake sees its fields filled, as Unity's scene loading gives them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public static class World
{
  /// <summary>The parts the last Build made, for the tests.</summary>
  public class Parts
  {
    public WPedestrian pedLoop, pedBackAndForth, pedTeleport, pedStill;
    public Transform[] loopPath, backAndForthPath, teleportPath;
    public Transform hazard;
    public WQuatadexCrowd crowd;
    public WPedAnimal bird, cat;
    public WPathedVehicle traffic;
    public WKeisatsuCar police;
    public WQuatadexDrone drone;
    public WMook mook;
    public WTurretCam turret;
    public WShooter homingShooter;
    public WRiderAI aiRider;
    public WProp prop;
    public GameObject adventureOnly, freeRideOnly;
  }

  public static Parts parts;

  /// <summary>Layers: the rider prefab's colliders sit on "Ignore Raycast"; the world's solids on Default.</summary>
  static int RiderMask => LayerMask.GetMask("Ignore Raycast");
  static int Solid => LayerMask.GetMask("Default");

  /// <summary>Builds the world under the level's root (LevelScene.Make calls this).</summary>
  public static Parts Build(Transform level)
  {
    GameObject world = global::Build.Off(global::Build.Go("World", level));
    Transform w = world.transform;
    Parts p = new Parts();

    // ---- pedestrians (x 25..45, z -25..-48) ----
    p.loopPath = Path("Loop Path", w, new Vector3(25, 0, -25), new Vector3(35, 0, -25), new Vector3(30, 0, -33));
    p.pedLoop = Ped("Ped Loop", w, p.loopPath);
    p.backAndForthPath = Path("Back and Forth Path", w, new Vector3(25, 0, -40), new Vector3(30, 0, -40), new Vector3(35, 0, -40));
    p.pedBackAndForth = Ped("Ped Back and Forth", w, p.backAndForthPath);
    p.pedBackAndForth.properties.backAndForth = true;
    p.teleportPath = Path("Teleport Path", w, new Vector3(25, 0, -48), new Vector3(35, 0, -48));
    p.pedTeleport = Ped("Ped Teleport", w, p.teleportPath);
    p.pedTeleport.properties.teleport = true;
    // A path of one waypoint: the ped stands where it is put.
    p.pedStill = Ped("Ped Still", w, Path("Still Path", w, new Vector3(45, 0, -30)));
    p.pedStill.transform.position = new Vector3(45, 0, -30);
    p.hazard = global::Build.Add<BoxCollider>("Hazard", w).transform;
    p.hazard.position = new Vector3(55, 0.5f, -30);
    p.hazard.gameObject.tag = "Hazard";

    // ---- a crowd: its box is the crowd's local x and y, turned to lie flat ----
    p.crowd = global::Build.Add<WQuatadexCrowd>("Crowd", w);
    p.crowd.transform.SetPositionAndRotation(new Vector3(50, 0, -80), Quaternion.Euler(90, 0, 0));
    p.crowd.volume = p.crowd.gameObject.AddComponent<BoxCollider>();
    p.crowd.volume.isTrigger = true;
    p.crowd.volume.size = new Vector3(10, 10, 0.1f);
    p.crowd.copies = 3;
    p.crowd.models = new[] { UnityHost.Asset(() => Ped("Crowd Ped A", null, new Transform[0])), UnityHost.Asset(() => Ped("Crowd Ped B", null, new Transform[0])) };

    // ---- animals: a bird that flies off (culled by distance), a cat to pet ----
    p.bird = Animal("Bird", w, new Vector3(-60, 0, -60), true);
    p.cat = Animal("Cat", w, new Vector3(-40, 0, -80), false);
    WQuatadexInteractable pet = LevelScene.Interactable("Pet Cat", p.cat.transform, new Vector3(0, 1, 0), new Vector3(4, 3, 4));
    pet.pettable = p.cat;

    // ---- traffic: a square loop, pausing at its third waypoint (the stop named for the fourth) ----
    WVehiclePath path = global::Build.Add<WVehiclePath>("Traffic Path", w);
    path.waypoints = Loop(path.transform, new Vector3(-70, 0, 40), new Vector3(-50, 0, 40), new Vector3(-50, 0, 60), new Vector3(-70, 0, 60));
    WVehicle car = Vehicle("Traffic Car", w, path.waypoints[0].position, path.waypoints[0].rotation);
    p.traffic = car.gameObject.AddComponent<WPathedVehicle>();
    p.traffic.vehicle = car;
    p.traffic.path = path;
    p.traffic.properties.speed = 8f;
    p.traffic.properties.stopAt = new[] { new Vector2Int(3, 2) };

    // ---- a police car: spots the rider within 18 m ----
    WVehicle police = Vehicle("Police Car", w, new Vector3(70, 0, 70), Quaternion.Euler(0, 180, 0));
    SphereCollider siren = police.gameObject.AddComponent<SphereCollider>();
    siren.isTrigger = true;
    siren.radius = 18f;
    NavMeshAgent nav = police.gameObject.AddComponent<NavMeshAgent>();
    NavMeshAgent route = global::Build.Add<NavMeshAgent>("Route", police.transform);
    route.speed = 40f;
    p.police = police.gameObject.AddComponent<WKeisatsuCar>();
    p.police.car = police;
    p.police.nav = nav;
    p.police.secondaryNav = route;
    p.police.speed = 15f;
    p.police.steering = 4f;
    p.police.collideWith = Solid;

    // ---- a drone patrolling 10 m at 4 m up ----
    p.drone = Drone(w, new Vector3(-30, 4, 70), new Vector3(-20, 4, 70));

    // ---- a mook ----
    p.mook = Mook(w, new Vector3(30, 0, 70));

    // ---- a turret that tracks and fires, and a fixed shooter facing away with homing shots ----
    WProjectile bolt = UnityHost.Asset(Projectile);
    WEffect flash = UnityHost.Asset(() => Effect("Flash", 0.2f));
    p.turret = Turret(w, new Vector3(-70, 0, 0), bolt, flash);
    p.homingShooter = Shooter("Homing Shooter", w, bolt, flash);
    p.homingShooter.transform.SetPositionAndRotation(new Vector3(-70, 2, -25), Quaternion.Euler(0, 90, 0));
    WShooterHoming homing = global::Build.Add<WShooterHoming>("Lock-on", p.homingShooter.transform);
    Sphere(homing.gameObject, 12f);
    homing.attachedTo = p.homingShooter;
    homing.homingPower = 8f;
    p.homingShooter.attachments.homing = homing;
    // A wall that hides a rider behind it from the homing sight.
    BoxCollider wall = global::Build.Add<BoxCollider>("Wall", w);
    wall.transform.position = new Vector3(-74, 1.5f, -31);
    wall.size = new Vector3(4, 3, 0.5f);

    // ---- an AI rider on its path (off until something starts it, as a sub-mission does) ----
    p.aiRider = AIRider(w);

    // ---- a prop the rider bumps into ----
    p.prop = global::Build.Add<WProp>("Crate", w);
    p.prop.transform.position = new Vector3(85, 1, -10);
    p.prop.gameObject.AddComponent<BoxCollider>().size = new Vector3(2, 2, 2);

    // ---- objects in some modes only, and the sun ----
    p.adventureOnly = global::Build.Go("Adventure Only", w);
    p.adventureOnly.AddComponent<WModeTogglable>().appearIn = new[] { WGame.WGameMode.adventure };
    p.freeRideOnly = global::Build.Go("Free Ride Only", w);
    p.freeRideOnly.AddComponent<WModeTogglable>().appearIn = new[] { WGame.WGameMode.free, WGame.WGameMode.adventure };
    global::Build.Add<WSun>("Sun", w).transform.rotation = Quaternion.Euler(50, -30, 0);

    parts = p;
    world.SetActive(true);
    return p;
  }

  /// <summary>The camera's cull field: a trigger on "Cull Field" (with a kinematic body, so it meets the cullables' triggers).</summary>
  public static void CullField(Transform cam)
  {
    GameObject g = global::Build.Go("Cull Field", cam);
    g.layer = LayerMask.NameToLayer("Cull Field");
    g.AddComponent<Rigidbody>().isKinematic = true;
    Sphere(g, 30f);
  }

  // ---- pedestrians ----

  static Transform[] Path(string name, Transform parent, params Vector3[] points)
  {
    Transform holder = global::Build.Go(name, parent).transform;
    Transform[] path = new Transform[points.Length];
    for (int i = 0; i < points.Length; i++)
    {
      path[i] = global::Build.Go("Waypoint " + (i + 1), holder).transform;
      path[i].position = points[i];
    }
    return path;
  }

  /// <summary>A ped: a kinematic body, a 2.5 m trigger to notice riders and hazards, a 2 m capsule for its ground check, a model.</summary>
  static WPedestrian Ped(string name, Transform parent, Transform[] path)
  {
    GameObject g = global::Build.Go(name, parent);
    g.AddComponent<Rigidbody>().isKinematic = true;
    Sphere(g, 2.5f).center = new Vector3(0, 1, 0);
    CapsuleCollider body = global::Build.Add<CapsuleCollider>("Body", g.transform);
    body.transform.localPosition = new Vector3(0, 1, 0);
    body.radius = 0.4f;
    WPedestrian ped = g.AddComponent<WPedestrian>();
    ped.path = path;
    ped.properties.walkSpeed = 3f;
    ped.properties.dodgeSpeed = 4f;
    ped.properties.collider = body;
    ped.properties.collideWith = Solid;
    ped.properties.voice = global::Build.Sound(name + " Voice", 0.5f);
    ped.properties.audio = global::Build.Source(g);
    ped.anim.model = global::Build.Animator(global::Build.Go("Model", g.transform));
    return ped;
  }

  static WPedAnimal Animal(string name, Transform parent, Vector3 position, bool flyAway)
  {
    GameObject g = global::Build.Go(name, parent);
    g.transform.position = position;
    g.AddComponent<Rigidbody>().isKinematic = true;
    SphereCollider near = Sphere(g, 5f);
    WPedAnimal a = g.AddComponent<WPedAnimal>();
    a.model = global::Build.Animator(global::Build.Go("Model", g.transform));
    a.flyAway = flyAway;
    a.voice = global::Build.Source(g);
    a.dodgeSound = global::Build.Sound(name + " Flap", 0.5f);
    WCullable c = g.AddComponent<WCullable>();
    c.cullSphere = near;
    c.users = new[] { a.model.gameObject };
    c.scripts = new MonoBehaviour[] { a };
    c.renderers = new Renderer[] { global::Build.Add<MeshRenderer>("Shadow", g.transform) };
    a.cullable = c;
    return a;
  }

  // ---- vehicles ----

  /// <summary>Waypoints facing along the loop (each toward the next), so the Bézier legs leave and arrive straight.</summary>
  static Transform[] Loop(Transform parent, params Vector3[] points)
  {
    Transform[] t = new Transform[points.Length];
    for (int i = 0; i < points.Length; i++)
    {
      t[i] = global::Build.Go("Waypoint " + (i + 1), parent).transform;
      t[i].position = points[i];
      t[i].rotation = Quaternion.LookRotation(points[(i + 1) % points.Length] - points[(i + points.Length - 1) % points.Length]);
    }
    return t;
  }

  /// <summary>A car: body, front capsule, hazard trigger, engine sound, four wheels on wheel colliders (the front two steer).</summary>
  static WVehicle Vehicle(string name, Transform parent, Vector3 position, Quaternion rotation)
  {
    GameObject g = global::Build.Go(name, parent);
    g.transform.SetPositionAndRotation(position, rotation);
    WVehicle v = g.AddComponent<WVehicle>();
    WPVehProperties p = v.properties;
    p.speed = 8f;
    p.enginePitch = 1.5f;
    p.body = global::Build.Go("Body", g.transform).transform;
    global::Build.Add<MeshRenderer>(p.body.gameObject).sharedMaterial = global::Build.Material(name);
    p.capsule = global::Build.Add<CapsuleCollider>("Front", g.transform);
    p.capsule.transform.localPosition = new Vector3(0, 0.8f, 1.5f);
    p.capsule.direction = 2;
    p.capsule.radius = 0.6f;
    p.capsule.height = 2f;
    p.brakeAt = RiderMask;
    p.hazardCollider = global::Build.Add<BoxCollider>("Hazard", g.transform);
    p.hazardCollider.isTrigger = true;
    p.hazardCollider.gameObject.tag = "Hazard";
    ((BoxCollider)p.hazardCollider).center = new Vector3(0, 0.8f, 0);
    ((BoxCollider)p.hazardCollider).size = new Vector3(2, 1.5f, 4.5f);
    p.engine = global::Build.Source(global::Build.Go("Engine", g.transform));
    p.engine.clip = global::Build.Clip(name + " Engine", 2f);
    p.engine.loop = true;
    p.engine.volume = 0f;
    Vector3[] at = { new Vector3(-0.9f, 0.7f, 1.4f), new Vector3(0.9f, 0.7f, 1.4f), new Vector3(-0.9f, 0.7f, -1.4f), new Vector3(0.9f, 0.7f, -1.4f) };
    p.wheels = new Transform[4];
    p.wheelCols = new WheelCollider[4];
    p.steerable = new[] { true, true, false, false };
    for (int i = 0; i < 4; i++)
    {
      p.wheelCols[i] = global::Build.Add<WheelCollider>("Wheel Collider " + (i + 1), g.transform);
      p.wheelCols[i].transform.localPosition = at[i];
      p.wheelCols[i].radius = 0.4f;
      p.wheels[i] = global::Build.Go("Wheel " + (i + 1), p.body).transform;
      p.wheels[i].localPosition = at[i];
    }
    return v;
  }

  // ---- the drone ----

  static WQuatadexDrone Drone(Transform parent, Vector3 position, Vector3 patrolTo)
  {
    GameObject g = global::Build.Go("Drone", parent);
    g.transform.position = position;
    WQuatadexDrone d = g.AddComponent<WQuatadexDrone>();
    d.hitbox = Sphere(g, 6f);
    d.avoidanceSphere = Radius(g.transform, "Avoidance", 2f);
    d.cullingSphere = Radius(g.transform, "Culling", 30f);
    d.chase = RiderMask;
    d.avoid = Solid;
    // Per fixed step: 0.05 m patrolling, 0.2 m chasing, 5 degrees of turn; a patrol leg takes 2 s.
    d.speed = new Vector4(0.05f, 0.2f, 5f, 0.5f);
    d.accel = new Vector2(0.05f, 0.1f);
    d.rotLerp = 0.1f;
    d.patrolPath = Path("Drone Patrol", parent, position, patrolTo);
    d.patrolTolerance = 0.5f;
    d.visual = global::Build.Go("Visual", g.transform).transform;
    MeshRenderer mesh = d.visual.gameObject.AddComponent<MeshRenderer>();
    mesh.sharedMaterial = global::Build.Material("Drone");
    d.propeller.rotor = global::Build.Go("Rotor", d.visual).transform;
    d.propeller.sound = global::Build.Source(d.propeller.rotor.gameObject);
    d.propeller.baseRotSpeed = 30f;
    d.propeller.basePitch = 1f;
    d.taser.sound = global::Build.Source(global::Build.Go("Taser", g.transform));
    d.taser.particles = global::Build.Off(global::Build.Go("Taser Sparks", g.transform)).AddComponent<ParticleSystem>();
    d.taser.range = 3f;
    d.sightLight = global::Build.Go("Sight Light", g.transform);
    d.beeper = global::Build.Source(g);
    d.spotted = global::Build.Sound("Drone Spotted", 0.5f);
    d.lost = global::Build.Sound("Drone Lost", 0.5f);
    // Sprayed through its interactable, the drone is told by DoSpray.
    d.sprayable = g.AddComponent<WSprayable>();
    d.sprayable.mesh = mesh;
    d.sprayable.user = g;
    d.sprayable.linkedTo = new WSprayable[0];
    WQuatadexInteractable spray = LevelScene.Interactable("Spray Drone", g.transform, Vector3.zero, new Vector3(4, 8, 4));
    spray.sprayable = d.sprayable;
    d.sprayable.colliders = new Collider[] { spray.collider };
    return d;
  }

  /// <summary>A disabled sphere that only holds a radius the code reads.</summary>
  static SphereCollider Radius(Transform parent, string name, float radius)
  {
    SphereCollider s = global::Build.Add<SphereCollider>(name, parent);
    s.radius = radius;
    s.isTrigger = true;
    s.enabled = false;
    return s;
  }

  // ---- the mook ----

  static WMook Mook(Transform parent, Vector3 position)
  {
    GameObject g = global::Build.Go("Mook", parent);
    g.transform.position = position;
    g.AddComponent<Rigidbody>().isKinematic = true;
    WMook m = g.AddComponent<WMook>();
    m.col = g.AddComponent<CapsuleCollider>();
    m.col.center = new Vector3(0, 1, 0);
    m.col.radius = 0.4f;
    m.sight = Sphere(g, 5f);
    m.nav = g.AddComponent<NavMeshAgent>();
    m.nav.speed = 8f;
    m.speed = 8f;
    // A second of full chase tires it; it gets its breath back at 2 a second.
    m.baseEnergy = m.energy = 2f;
    m.recoveryMul = 2f;
    m.anim = global::Build.Animator(global::Build.Go("Model", g.transform));
    m.mouth = global::Build.Source(g);
    m.yells = global::Build.Sound("Mook Yell", 0.6f);
    return m;
  }

  // ---- shooters ----

  static SphereCollider Sphere(GameObject g, float radius)
  {
    SphereCollider s = g.AddComponent<SphereCollider>();
    s.isTrigger = true;
    s.radius = radius;
    return s;
  }

  /// <summary>The projectile prefab: a body without gravity, a trigger that hits riders (a "Hazard", which hurts them), an impact effect.</summary>
  static WProjectile Projectile()
  {
    GameObject g = global::Build.Go("Bolt");
    g.tag = "Hazard";
    Rigidbody body = g.AddComponent<Rigidbody>();
    body.useGravity = false;
    WProjectile p = g.AddComponent<WProjectile>();
    p.rigidBody = body;
    p.physical = Sphere(g, 0.25f);
    p.impact = Effect("Impact", 0.5f);
    p.speed = 25f;
    p.range = 30f;
    p.properties.collideWith = RiderMask;
    p.properties.stayAfterExploding = 0.2f;
    return p;
  }

  static WEffect Effect(string name, float lifetime)
  {
    GameObject g = global::Build.Go(name);
    WEffect e = g.AddComponent<WEffect>();
    e.lifetime = lifetime;
    e.particles = global::Build.Add<ParticleSystem>("Particles", g.transform);
    e.audioSource = global::Build.Source(g);
    e.sounds = new[] { global::Build.Sound(name, 0.3f) };
    return e;
  }

  static WShooter Shooter(string name, Transform parent, WProjectile projectile, WEffect flash)
  {
    GameObject g = global::Build.Go(name, parent);
    WShooter s = g.AddComponent<WShooter>();
    s.sight = Sphere(g, 12f);
    s.see = RiderMask;
    s.projectile = projectile;
    s.flash = flash;
    s.speed = 25f;
    s.range = 30f;
    s.cooldown = 0.5f;
    s.properties.chargeTime = 0.3f;
    return s;
  }

  /// <summary>A turret: its detection field, an eye that turns to the lock and a muzzle (the shooter) on the eye.</summary>
  static WTurretCam Turret(Transform parent, Vector3 position, WProjectile projectile, WEffect flash)
  {
    GameObject g = global::Build.Go("Turret", parent);
    g.transform.position = position;
    WTurretCam t = g.AddComponent<WTurretCam>();
    t.detectionField = Sphere(g, 12f);
    ((SphereCollider)t.detectionField).center = new Vector3(0, 2, 0);
    t.see = RiderMask;
    t.trackingPower = 10f;
    t.eye = global::Build.Go("Eye", g.transform).transform;
    t.eye.localPosition = new Vector3(0, 2, 0);
    t.eye.rotation = Quaternion.Euler(0, 180, 0);
    t.sightLight = global::Build.Go("Sight Light", t.eye);
    t.shooter = Shooter("Muzzle", t.eye, projectile, flash);
    t.shooter.transform.localPosition = new Vector3(0, 0, 0.8f);
    return t;
  }

  // ---- the AI rider ----

  /// <summary>
  /// A rider from the example's rider builder with a WRiderAI (its path, behaviour, graffiti and
  /// camera), left off: WRider.OnEnable starts an AI rider, as a sub-mission's EnableStuff does. The
  /// path runs 60 m along x = -92: ground, a jump, a rail (grind) and down to a stop.
  /// </summary>
  static WRiderAI AIRider(Transform parent)
  {
    WRider prefab = UnityHost.Asset(() => RiderPrefab.Make("Riders/AI Rider", 1));
    WRider rider = Object.Instantiate(prefab, parent);
    rider.gameObject.SetActive(false);

    WQuatadexRiderAIPath path = global::Build.Add<WQuatadexRiderAIPath>("AI Path", parent);
    Transform rail = global::Build.Go("AI Rail", parent).transform;
    rail.gameObject.AddComponent<Grindable>();
    GrindableWaypoint r1 = RailSegment(rail, new Vector3(-92, 0.8f, -2)), r2 = RailSegment(rail, new Vector3(-92, 0.8f, 8));
    r1.next = r2;
    r2.previous = r1;
    var types = new[]
    {
      (new Vector3(-92, 0, -30), WQuatadexRiderAIPathNode.NodeType.ground),
      (new Vector3(-92, 0, -20), WQuatadexRiderAIPathNode.NodeType.ground),
      (new Vector3(-92, 0, -12), WQuatadexRiderAIPathNode.NodeType.jump),
      (new Vector3(-92, 0.8f, -2), WQuatadexRiderAIPathNode.NodeType.grind),
      (new Vector3(-92, 0, 22), WQuatadexRiderAIPathNode.NodeType.ground),
      (new Vector3(-92, 0, 30), WQuatadexRiderAIPathNode.NodeType.stop),
    };
    path.nodes = new WQuatadexRiderAIPathNode[types.Length];
    for (int i = 0; i < types.Length; i++)
    {
      WQuatadexRiderAIPathNode n = global::Build.Add<WQuatadexRiderAIPathNode>("Node " + (i + 1), path.transform);
      n.transform.position = types[i].Item1;
      n.path = path;
      n.type = types[i].Item2;
      if (n.type == WQuatadexRiderAIPathNode.NodeType.grind) n.grindableWaypoint = r1;
      if (i > 0) { n.previous = path.nodes[i - 1]; path.nodes[i - 1].next = n; }
      path.nodes[i] = n;
    }
    rider.transform.position = path.nodes[0].transform.position;

    WRiderAI ai = rider.gameObject.AddComponent<WRiderAI>();
    ai.rider = rider;
    ai.currentPath = path;
    ai.behaviour.accelCurve = new AnimationCurve(new Keyframe(0, 0, 0, 0), new Keyframe(1, 1, 0, 0));
    ai.behaviour.stopCurve = new AnimationCurve(new Keyframe(0, 0, 2, 2), new Keyframe(1, 1, 0, 0));
    ai.behaviour.jumpCurve = new AnimationCurve(new Keyframe(0, 0, 4, 4), new Keyframe(0.5f, 1, 0, 0), new Keyframe(1, 0, -4, -4));
    ai.graffiti = AIGraffiti(rider.transform);
    rider.state.aiController = ai;

    // Its own camera (WRider.Init starts one for every rider).
    GameObject cam = global::Build.Go("AI Cam", rider.transform);
    cam.AddComponent<Camera>();
    rider.cam = cam.AddComponent<WCam>();
    return ai;
  }

  static GrindableWaypoint RailSegment(Transform rail, Vector3 position)
  {
    GrindableWaypoint wp = global::Build.Add<GrindableWaypoint>("Rail Segment", rail);
    wp.transform.position = position;
    wp.length = 10f;
    wp.material = GrindableWaypoint.SurfaceMaterial.metal;
    wp.gameObject.layer = LayerMask.NameToLayer("Grindable");
    wp.gameObject.tag = "Grindable";
    BoxCollider c = wp.gameObject.AddComponent<BoxCollider>();
    c.center = new Vector3(0, 0, 5f);
    c.size = new Vector3(0.1f, 0.1f, 10f);
    return wp;
  }

  /// <summary>The AI's own spray bar (no segments: it never tags), with its sources.</summary>
  static WGraffiti AIGraffiti(Transform rider)
  {
    GameObject g = global::Build.Go("AI Graffiti", rider);
    WGraffiti graffiti = g.AddComponent<WGraffiti>();
    graffiti.anim.bar = global::Build.Animator(g);
    graffiti.sound.bar = global::Build.Source(g);
    graffiti.sound.can = global::Build.Source(g);
    graffiti.bar.segments = new GraffitiRhythmSegment[0];
    graffiti.bar.pressTemplates = new RectTransform[0];
    graffiti.spotsDone = new List<WGraffitiSpot>();
    return graffiti;
  }
}
