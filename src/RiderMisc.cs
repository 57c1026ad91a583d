/*
 * Serializable tuning tables and per-rider runtime state. RiderMiscProperties groups the general
 * values with one table each for ground, dash, air, grind and wallride movement. RiderMiscDash
 * holds one RiderDashProperties set per movement mode, and its accessors return a field of
 * whichever set the caller passes in. RiderStatus carries the mutable state of a single rider,
 * such as speed, dash meter, timers, combo and the rail or spot it is on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class RiderMiscProperties
{
    public float hitInvulTime = 2.0f;
    public float crashLandTime = 1.3f;
    public float comboHealFactor = 1.0f;
    public LayerMask landableLayers;
    /// <summary>
    /// Three constraint sets, one each for the moving, tagging and ai cases, for the rider's
    /// Rigidbody.
    /// </summary>
    public RigidbodyConstraints moving;
    public RigidbodyConstraints tagging;
    public RigidbodyConstraints ai;
    public RiderMiscGround ground;
    public RiderMiscDash dash;
    public RiderMiscAir air;
    public RiderMiscGrind grind;
    public RiderMiscWallride wallride;
}

[Serializable]
public class RiderMiscGround
{
    public float groundStickDistance = 2.5f;
    public float groundStickDelta = 0.15f;
    public Vector4 landingAngleTolerance = new Vector4(0.5f, 0.5f, 0.5f, 0.5f);
    public Vector4 groundStickAngleTolerance = new Vector4(0.5f, 0.5f, 0.5f, 0.5f);
    public Vector4 groundStickVertTolerance = new Vector4(0.5f, 0.5f, 0.5f, 0.5f);
    public Vector4 groundStickStairsTolerance = new Vector4(1, 1, 1, 1);
    public float driftControl = 0.5f;
    public float reverseFactor = 0.75f;
    public float upstairsSpeedFactor = 0.25f;
    public float grabbedSpeedFactor = 0.5f;
    public float vertJumpThreshold = 0.5f;
    public float collisionLandThreshold = 0.5f;
    public bool easyDash;
    public float turnTime = 0.5f;
    public float slopeTransitionSpeed;
    public float rollFriction;
}

[Serializable]
public class RiderMiscDash
{
    /// <summary>
    /// One set of dash values per movement mode; the caller picks which one to pass to Increment,
    /// Gain or Decay.
    /// </summary>
    public RiderDashProperties ground;
    public RiderDashProperties air;
    public RiderDashProperties grind;
    public RiderDashProperties wallride;

    public float gainFactor = 1;

    public float trickThreshold = 0.35f;
    public float cleanTrickBonus = 0.5f;
    public float dashCap = 1.5f;
    public float autoDashSeconds = 2.0f;

    /// <summary>
    /// Each accessor returns the given set's field unchanged; passing null throws a
    /// NullReferenceException.
    /// </summary>
    public float Increment(RiderDashProperties p)
    {
        return p.increment;
    }

    public float Gain(RiderDashProperties p)
    {
        return p.gain;
    }

    public float Decay(RiderDashProperties p)
    {
        return p.decay;
    }
}

[Serializable]
public class RiderDashProperties
{
    /// <summary>
    /// Defaults for a newly created set; values saved in the inspector replace them.
    /// </summary>
    public float increment = 0.25f;
    public float gain = 1.0f;
    public float decay = 1.0f;
}

[Serializable]
public class RiderMiscAir
{
    public float groundCheckDistance = 1.0f;
    public float baseJump;
    public float jumpInfluence;
    public float trickTime = 1.0f;
    public Vector2 trickForce;
    public float grabTimeFactor = 0.35f;
    public Vector2 bailThreshold;
    public float cameraOffset;
}

[Serializable]
public class RiderMiscGrind
{
    public SphereCollider trigger;
    public float boost = 0.2f;
    public float minExitSpeed = 10;
    public float cameraOffset;
}

[Serializable]
public class RiderMiscWallride
{
    public LayerMask canWallride;
    public SphereCollider trigger;
    public float boost = 0.1f;
    public float time = 0.5f;
    public float minSpeed;
    public Vector2 tolerance;
    public float vaultMinSpeed;
    public float vaultHeight;
    /// <summary>
    /// Range only limits the inspector slider to 0..90; code can still assign values outside it.
    /// </summary>
    [Range(0, 90)]
    public float vaultCone;
    [Range(0, 90)]
    public float crashCone;
    public float jumpKickback = 5f;
    public float cameraOffset;
}

[Serializable]
public class RiderStatus
{
    public bool ai;
    public WRiderAI aiController;

    /// <summary>
    /// Defaults to 0, and so does state; no other meaning is given to either number here.
    /// </summary>
    public int player = 0;

    public bool pause = false;
    public int state = 0;

    public RiderPhysics properties;
    /// <summary>
    /// Range limits only the inspector slider, not values assigned by code.
    /// </summary>
    [Range(0, 100)]
    public float health = 100;
    public bool invulnerable = false;

    public bool canInteract = true;

    public float speed = 0;
    public bool fakie = false;
    public bool drift = false;
    public bool crouch = false;

    public float dash = 0;
    /// <summary>
    /// Hidden from the inspector, next to dash, which is shown.
    /// </summary>
    [HideInInspector]
    public float cappedDash = 0;
    public float canDash = 0;
    public float autoDash = 0;

    public float trickTimer;
    public float wallrideTimer = 0;

    public float turnTimer;
    [HideInInspector]
    public float jumpLandTimer;

    public bool inCombo = false;
    public Vector3 comboStartPoint;
    public int comboScore;

    /// <summary>
    /// RaycastHit is a struct, so these hold copies of the last hits rather than live references.
    /// </summary>
    public RaycastHit ground;
    public RaycastHit slideHit;

    public GrindableWaypoint currentRail;
    public WGraffitiSpot currentSpot;
    /// <summary>
    /// These lists have no initializer here, so they must be assigned before use.
    /// </summary>
    public List<WQuatadexInteractable> canInteractWith;
    public List<WMook> grabbedBy;
}
