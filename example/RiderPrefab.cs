// The rider prefabs the rider data names (WQuatadexRiderDataRider.prefab), as Unity keeps them in a
// Resources folder: a WRider with its Rigidbody, colliders, animator, sounds and effects, blank
// placeholders for the art, handling values a player can ride with, and the animation events the
// rider's clips carry. WGameStuff.LoadCharacter loads them with Resources.LoadAsync<WRider>.
using UnityEngine;

public static class RiderPrefab
{
  /// <summary>The animator layers the rider's code looks up by name ("Action" is layer 1: ActionCancel(true) clears layer 1).</summary>
  public static readonly string[] layers = { "Base Layer", "Action", "FaceAction", "Eyes", "Can", "Spray" };

  /// <summary>Spray colours, by the rider's place in the list.</summary>
  static readonly Color[] colours =
  {
    new Color(1f, 0.45f, 0.2f), new Color(0.3f, 0.8f, 1f), new Color(0.6f, 1f, 0.3f), new Color(1f, 0.3f, 0.7f),
    new Color(1f, 0.9f, 0.2f), new Color(0.7f, 0.4f, 1f), new Color(0.9f, 0.9f, 0.9f), new Color(0.4f, 0.4f, 0.4f),
  };

  /// <summary>The names registered, in order (a rider's artistNum is its place here, as the rider data's list).</summary>
  public static string[] names = new string[0];

  /// <summary>
  /// Builds one rider prefab per name and serves it under that Resources path. A rider's artistNum is
  /// its index here, which must be its index in the rider data (the game saves artistNum as the
  /// adventure's current rider and loads riderData.riders[that] back).
  /// </summary>
  public static void Register(string[] prefabNames)
  {
    names = (string[])prefabNames.Clone();
    for (int i = 0; i < prefabNames.Length; i++)
    {
      int index = i;
      WRider rider = UnityHost.Asset(() => Make(prefabNames[index], index));
      UnityHost.RegisterResource(prefabNames[index], rider.gameObject);
    }
  }

  /// <summary>The rider's GameObject is named after the last part of its path ("Riders/Nat" is "Nat").</summary>
  public static WRider Make(string prefabName, int artistNum)
  {
    string name = prefabName.Substring(prefabName.LastIndexOf('/') + 1);
    GameObject root = Build.Go(name);
    root.tag = "Player";

    // ---- body: rigidbody and colliders ----
    Rigidbody body = root.AddComponent<Rigidbody>();
    // The rider applies its own gravity per state (RiderPhysics.gravity), so the engine's is off;
    // rotation is set by MoveRotation only.
    body.useGravity = false;
    body.mass = 1f;
    body.constraints = RigidbodyConstraints.FreezeRotation;

    WRider rider = root.AddComponent<WRider>();
    WRiderAudio sound = root.AddComponent<WRiderAudio>();
    Animator model = Build.Animator(root, layers);
    UVEyes eyes = root.AddComponent<UVEyes>();

    rider.rigidBody = body;
    rider.sound = sound;

    // GroundCheck casts from the body collider's transform, half its height plus its local y down,
    // so the body sits on its own child one metre up, its bottom clear of the ground.
    CapsuleCollider bodyCol = Capsule("Body", root.transform, new Vector3(0, 1f, 0), 0.4f, 1.6f);
    CapsuleCollider headCol = Capsule("Head Collider", root.transform, new Vector3(0, 1.65f, 0), 0.25f, 0.6f);
    CapsuleCollider crouchCol = Capsule("Crouch", root.transform, new Vector3(0, 0.7f, 0), 0.4f, 1.0f);
    crouchCol.enabled = false;
    // The hurtbox sits inside the body, so a wall meets the body first (OnCollisionEnter skips the hurtbox's contacts).
    CapsuleCollider hurtbox = Capsule("Hurtbox", root.transform, new Vector3(0, 1f, 0), 0.35f, 1.5f);

    SphereCollider grindTrigger = Build.Add<SphereCollider>("Grind Trigger", root.transform);
    grindTrigger.transform.localPosition = new Vector3(0, 0.1f, 0);
    grindTrigger.radius = 1f;
    grindTrigger.isTrigger = true;

    SphereCollider wallTrigger = Build.Add<SphereCollider>("Wallride Trigger", root.transform);
    wallTrigger.transform.localPosition = new Vector3(0, 1f, 0);
    wallTrigger.radius = 1f;
    wallTrigger.isTrigger = true;

    // ---- model ----
    GameObject modelRoot = Build.Go("Model", root.transform);
    SkinnedMeshRenderer mesh = Build.Add<SkinnedMeshRenderer>("Mesh", modelRoot.transform);
    mesh.sharedMaterials = new[] { Build.Material(name + " Body"), Build.Material(name + " Wheels"), Build.Material(name + " Eyes") };
    // The outline colour the rider's shader draws (RiderAnimController.Shade tints it while hurt).
    foreach (Material m in mesh.sharedMaterials) m.SetColor("_OutlineColour", new Color(0.2f, 0.15f, 0.1f));

    Transform spine = Child("Spine", modelRoot.transform, new Vector3(0, 1.1f, 0)).transform;
    Transform head = Child("Head", spine, new Vector3(0, 0.55f, 0.05f)).transform;
    GameObject hand = Child("Hand R", spine, new Vector3(0.35f, 0.1f, 0.3f));
    GameObject can = Build.Go("Spray Can", hand.transform);
    Animator canAnim = Build.Animator(can, "Base Layer");
    Build.Add<MeshRenderer>(can).sharedMaterial = Build.Material("Spray Can");
    ParticleSystem canPress = Particles("Can Press", can.transform, Vector3.zero, 30f);
    can.SetActive(false);

    GameObject orbitTarget = Child("Orbit Target", root.transform, new Vector3(0, 1.3f, 0));

    eyes.anim = model;
    eyes.eyeRenderer = mesh;
    eyes.eyeMaterial = 2;
    eyes.head = head;

    // ---- effects ----
    RiderEffects fx = new RiderEffects
    {
      dash = Particles("Dash", modelRoot.transform, new Vector3(0, 0.5f, -0.3f), 20f),
      dashable = Particles("Dashable", modelRoot.transform, new Vector3(0, 0.05f, 0), 10f),
      grindL = Particles("Grind Sparks L", modelRoot.transform, new Vector3(-0.15f, 0.05f, 0), 40f),
      grindR = Particles("Grind Sparks R", modelRoot.transform, new Vector3(0.15f, 0.05f, 0), 40f),
      grindLightL = Light("Grind Light L", modelRoot.transform, new Vector3(-0.15f, 0.05f, 0)),
      grindLightR = Light("Grind Light R", modelRoot.transform, new Vector3(0.15f, 0.05f, 0)),
      dust = Particles("Dust", modelRoot.transform, Vector3.zero, 15f),
      speedLines = Particles("Speed Lines", modelRoot.transform, new Vector3(0, 1f, 1f), 25f),
      trails = new[]
      {
        // A screen-space trail: Init clones it under the system's trail camera.
        Trail("Trail Hand L", spine, new Vector3(-0.35f, 0.1f, 0), true, false),
        Trail("Trail Hand R", hand.transform, Vector3.zero, false, true),
      },
    };

    rider.anim = new RiderAnimController
    {
      parent = modelRoot.transform,
      hitbox = hurtbox,
      model = model,
      sprayCan = canAnim,
      canPress = canPress,
      spine = spine,
      orbitTarget = orbitTarget,
      jumpLandTime = 1f,
      jumpLandTransitionSpeed = 10f,
      airTransitionTime = 0.3f,
      actionTransitionTime = 0.4f,
      // Inline wheels: 4 cm radius; blur from 50 to 400 radians per second.
      wheelRadius = 0.04f,
      mesh = mesh,
      wheelMatNum = 1,
      wheelBlurThreshold = new Vector2(50f, 400f),
      uveyes = eyes,
      baseShade = Color.white,
      stride = 1,
      effects = fx,
    };

    // ---- sound ----
    sound.sources = new RiderAudioSources
    {
      body = Source("Body Audio", root.transform),
      body2 = Source("Body Audio 2", root.transform),
      footL = Source("Foot L Audio", root.transform),
      footR = Source("Foot R Audio", root.transform),
      can = Source("Can Audio", can.transform.parent),
    };
    sound.voice = new RiderAudioVoice
    {
      source = Source("Voice", head),
      jump = Voice(name + " jump", 0.3f),
      trick = Voice(name + " trick", 0.5f),
      damage = Voice(name + " damage", 0.8f),
      bigAir = Voice(name + " big air", 1f),
      bigCombo = Voice(name + " big combo", 1f),
      tag = Voice(name + " tag", 0.5f),
      evade = Voice(name + " evade", 1f),
      caught = Voice(name + " caught", 1f),
      spotted = Voice(name + " spotted", 0.5f),
      pet = Voice(name + " pet", 1f),
    };
    // The sound banks themselves are the system's (WRider.PlayerInit takes system.sound.physics').
    sound.sfx = new WSoundBank[0];
    sound.loops = new WLoopableBank[0];

    // ---- handling ----
    rider.handling = Handling(name, artistNum, bodyCol, headCol, crouchCol, grindTrigger, wallTrigger);
    // The live state starts as a new component's (its lists and physics set filled in).
    rider.state.health = 100f;
    rider.state.trickTimer = -1f;

    RegisterEvents(model);
    MultiplayerPrefab.Touchable(hurtbox);

    // The rider's own colliders stay out of its ground, wall and camera casts (landableLayers,
    // canWallride and the camera's collideWith are Default).
    SetLayer(root, LayerMask.NameToLayer("Ignore Raycast"));
    return rider;
  }

  /// <summary>Tuning a player can ride with: forces are velocity changes per fixed step (0.02 s), as PhysUpdate applies them.</summary>
  static RiderProperties Handling(string name, int artistNum, CapsuleCollider body, CapsuleCollider head, CapsuleCollider crouch,
    SphereCollider grindTrigger, SphereCollider wallTrigger)
  {
    int ground = LayerMask.GetMask("Default");
    RiderProperties h = new RiderProperties
    {
      head = head,
      body = body,
      crouch = crouch,
      physics = new RiderPhysicsProperties
      {
        global = Phys(1f, 1f, 1f, 1f, 1f, 1f),
        // Full stick: about 0.47 m/s per step against 2.5% friction, so ground speed settles near
        // 19 m/s within a second or two (cap 24, as WRider's speed comment has it); dash pushes to
        // about 32 (cap 40).
        ground = Phys(0.5f, 1f, 24f, 1f, 0.025f, 1f),
        dash = Phys(0.8f, 1.2f, 40f, 1f, 0.025f, 0.8f),
        // In the air gravity is per step: 0.4 (20 m/s^2) while jump is held, 0.6 (30 m/s^2) after.
        jump = Phys(0.2f, 1f, 40f, 0.4f, 0.002f, 0.05f),
        air = Phys(0.2f, 1f, 40f, 0.6f, 0.002f, 0.05f),
        grind = Phys(1f, 1f, 40f, 1f, 0.005f, 0.05f),
        wallride = Phys(1f, 1f, 40f, 0.3f, 0.01f, 0.05f),
      },
      tricks = new WRiderTricks
      {
        grabs = new[] { Air("Mute Grab"), Air("Stale Fish"), Air("Method") },
        flips = new[] { Air("360 Flip"), Air("Misty Flip") },
        special = Air("Tornado Spin"),
        grinds = new[]
        {
          new WRiderGrind { name = "Frontside", fakie = "Fakie Frontside", alleyOop = "Backside", footing = 0 },
          new WRiderGrind { name = "Soul", fakie = "Fakie Soul", alleyOop = "Top Soul", footing = 1 },
          new WRiderGrind { name = "Makio", fakie = "Fakie Makio", alleyOop = "Fishbrain", footing = -1 },
        },
      },
      tagging = new RiderGraffitiProperties
      {
        sprayColour = colours[artistNum % colours.Length],
        speedFactor = 1f,
        stages = Stages(name),
        artistNum = artistNum,
      },
      misc = new RiderMiscProperties
      {
        hitInvulTime = 2f,
        crashLandTime = 1.3f,
        comboHealFactor = 1f,
        landableLayers = ground,
        moving = RigidbodyConstraints.FreezeRotation,
        tagging = RigidbodyConstraints.FreezeAll,
        ai = RigidbodyConstraints.FreezeAll,
        ground = new RiderMiscGround
        {
          // Half a metre of stick below the body's reach: the rider follows the ground, and a wall
          // met in the air more than about 1.3 m up is a wall, not a floor corner (OnCollisionEnter
          // asks GroundCheck with this padding first).
          groundStickDistance = 0.5f,
          groundStickDelta = 0.15f,
          // x and y bound the local normal's z (up and down the slope), z and w are the upper and
          // lower bounds of |x|: the lower one is 0, else flat ground (|x| = 0) would not count.
          landingAngleTolerance = new Vector4(0.5f, 0.5f, 0.5f, 0f),
          groundStickAngleTolerance = new Vector4(0.5f, 0.5f, 0.5f, 0f),
          groundStickVertTolerance = new Vector4(1f, 1f, 1f, 0f),
          groundStickStairsTolerance = new Vector4(1f, 1f, 1f, 0f),
          driftControl = 0.5f,
          reverseFactor = 0.75f,
          upstairsSpeedFactor = 0.25f,
          grabbedSpeedFactor = 0.5f,
          vertJumpThreshold = 0.5f,
          collisionLandThreshold = 0.5f,
          easyDash = false,
          turnTime = 0.5f,
          slopeTransitionSpeed = 10f,
          // With the stick let go, 1% of the speed goes per step: a glide of a few seconds.
          rollFriction = 0.01f,
        },
        dash = new RiderMiscDash
        {
          // Dash decays a unit in five seconds, so pushes in each dash window build it up.
          ground = Dash(0.25f, 1f, 0.2f),
          air = Dash(0.25f, 1f, 0.2f),
          grind = Dash(0.25f, 1f, 0f),
          wallride = Dash(0.25f, 1f, 0f),
          gainFactor = 1f,
          trickThreshold = 0.35f,
          cleanTrickBonus = 0.5f,
          dashCap = 1.5f,
          autoDashSeconds = 2f,
        },
        air = new RiderMiscAir
        {
          groundCheckDistance = 1f,
          // 12 m/s up: about 0.6 s and 3 m up while jump is held.
          baseJump = 12f,
          jumpInfluence = 0.5f,
          trickTime = 1f,
          trickForce = new Vector2(4f, 6f),
          grabTimeFactor = 0.35f,
          // The example thresholds of WRider.Land's comment.
          bailThreshold = new Vector2(0.8f, 0.2f),
          cameraOffset = 1.5f,
        },
        grind = new RiderMiscGrind
        {
          trigger = grindTrigger,
          boost = 3f,
          minExitSpeed = 10f,
          cameraOffset = 1.2f,
        },
        wallride = new RiderMiscWallride
        {
          canWallride = ground,
          trigger = wallTrigger,
          boost = 2f,
          time = 0.5f,
          minSpeed = 6f,
          // At most 20 degrees off vertical; falling no faster than 12 m/s.
          tolerance = new Vector2(20f, 12f),
          vaultMinSpeed = 4f,
          vaultHeight = 1f,
          vaultCone = 30f,
          crashCone = 30f,
          jumpKickback = 5f,
          cameraOffset = 1.2f,
        },
      },
    };
    return h;
  }

  /// <summary>
  /// The clips' animation events. The ground state ("Triggers/Land", ChangeState's trigger for
  /// s_onGround) loops the ride cycle, whose steps open the dash window, set the stride and play the
  /// push sound, one foot each half second; the stand-in's events are one-shot after a trigger, so
  /// the loop is written out for the first minute of each ride. PetEnd ends the "Pet" action clip
  /// (WRider.Pet plays it on the Action layer).
  /// </summary>
  static void RegisterEvents(Animator model)
  {
    const float cycle = 1f;
    for (int k = 0; k < 60; k++)
    {
      float t = k * cycle;
      Step(model, t + 0.25f, -1);
      Step(model, t + 0.75f, 1);
    }
    UnityHost.RegisterAnimationEvent(model, "Action.Pet", 2.5f, "PetEnd");
  }

  static void Step(Animator model, float time, int side)
  {
    UnityHost.RegisterAnimationEvent(model, "Triggers/Land", time, "Stride", side);
    UnityHost.RegisterAnimationEvent(model, "Triggers/Land", time, "S_Ride", side);
    // The push gives a quarter-second window to dash in.
    UnityHost.RegisterAnimationEvent(model, "Triggers/Land", time, "DashWindow", 0.25f);
  }

  // ---- small parts ----

  static RiderPhysics Phys(float speed, float decel, float speedCap, float gravity, float friction, float control) =>
    new RiderPhysics { speed = speed, decel = decel, speedCap = speedCap, gravity = gravity, friction = friction, control = control };

  static RiderDashProperties Dash(float increment, float gain, float decay) => new RiderDashProperties { increment = increment, gain = gain, decay = decay };

  static WRiderAirTrick Air(string name) => new WRiderAirTrick { name = name };

  static RiderAudioVoiceClip Voice(string name, float probability) => new RiderAudioVoiceClip { clip = Build.Sound(name, 0.8f), probability = probability };

  static Sprite[] Stages(string name)
  {
    Sprite[] s = new Sprite[5];
    for (int i = 0; i < s.Length; i++) s[i] = Build.Sprite(name + " Graffiti " + i, 256, 256);
    return s;
  }

  static GameObject Child(string name, Transform parent, Vector3 localPosition)
  {
    GameObject g = Build.Go(name, parent);
    g.transform.localPosition = localPosition;
    return g;
  }

  static CapsuleCollider Capsule(string name, Transform parent, Vector3 localPosition, float radius, float height)
  {
    CapsuleCollider c = Child(name, parent, localPosition).AddComponent<CapsuleCollider>();
    c.radius = radius;
    c.height = height;
    return c;
  }

  static ParticleSystem Particles(string name, Transform parent, Vector3 localPosition, float rate)
  {
    ParticleSystem p = Child(name, parent, localPosition).AddComponent<ParticleSystem>();
    ParticleSystem.EmissionModule e = p.emission;
    e.rateOverTime = rate;
    return p;
  }

  static MeshRenderer Light(string name, Transform parent, Vector3 localPosition)
  {
    MeshRenderer r = Child(name, parent, localPosition).AddComponent<MeshRenderer>();
    r.sharedMaterial = Build.Material(name);
    // The authored scale is the largest light Spark makes.
    r.transform.localScale = Vector3.one * 0.5f;
    r.gameObject.SetActive(false);
    return r;
  }

  static RiderTrail Trail(string name, Transform parent, Vector3 localPosition, bool screenSpace, bool foreground)
  {
    TrailRenderer t = Child(name, parent, localPosition).AddComponent<TrailRenderer>();
    t.sharedMaterial = Build.Material(name);
    return new RiderTrail
    {
      trail = t,
      screenSpace = screenSpace,
      foreground = foreground,
      startSpeed = 0.2f,
      fullSpeed = 1f,
      length = 0.3f,
      thickness = 0.08f,
      lightRadius = 0.5f,
      lightColour = Color.white,
    };
  }

  static AudioSource Source(string name, Transform parent) => Build.Source(Build.Go(name, parent));

  static void SetLayer(GameObject g, int layer)
  {
    g.layer = layer;
    foreach (Transform c in g.transform) SetLayer(c.gameObject, layer);
  }
}
