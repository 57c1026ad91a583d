/*
 * Drives a skating rider on a Unity Rigidbody. Each FixedUpdate reads player input, runs a state
 * machine over air, ground, rail grind, wallride, vault, tagging, petting and damage, and turns
 * state and input into velocity changes. It then updates animator blends, looped sounds and
 * trails. The current state is one int made of a base plus a modifier, so a check such as state >=
 * s_Damage selects a whole family, and 10000 + 100 means knocked down on the ground. PreInit must
 * run first; it calls Init, which builds the velocity views, trick control and a separate
 * camera-orbit point that later state code moves around. Input callbacks only write into a
 * virtual-input object, which the per-tick update reads, acts on and clears, while triggers,
 * collisions and button presses move the rider between states through Land, Grind, Wallride,
 * Vault, Crash and the jump methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.EnhancedTouch;

/// <summary>
/// Init takes the Rigidbody from this GameObject; handling, state, anim and sound must already be
/// assigned, since Init and the per-tick code read them directly.
/// </summary>
public class WRider : MonoBehaviour
{
    #region "Macro"

    /// <summary>
    /// Gate before Init: setup continues only if there is a system reference and its allOK flag is
    /// set. Either failure logs an error and deactivates the GameObject, and Init is never reached.
    /// </summary>
    public void PreInit()
    {
        bool ok = false;
        if (system != null)
        {
            if (system.allOK == true)
            {
                ok = true;
            }
            else
            {
                Debug.LogError("Game controller not properly initialised. Disabling.");
            }
        }
        else
        {
            Debug.LogError("Player not wired up to any game controller. Disabling.");
        }
        if (ok == false)
        {
            gameObject.SetActive(false);
        }
        else
        {
            Init();
        }
    }

    // references
    private WGame game;
    /// <summary>
    /// Overwritten in Init by GetComponent, so the body on this object replaces whatever the
    /// inspector holds.
    /// </summary>
    public Rigidbody rigidBody;
    public WQuatadexSystem system;
    /// <summary>
    /// For a player, PlayerInit swaps this for the system's rider camera before cam.Init runs.
    /// </summary>
    public WCam cam;
    public RiderProperties handling;
    public RiderStatus state;
    public RiderAnimController anim;
    public WRiderAudio sound;

    // constants

    public const int s_inAir = 0;
    /// <summary>
    /// Base states are 0, 100, 200 and 300; the larger constants are added on top by ChangeState.
    /// For example, 10000 + 0 is knocked down in the air and 10000 + 100 is lying on the ground.
    /// </summary>
    public const int s_onGround = 100;
    public const int s_onRail = 200;
    public const int s_onWall = 300;
    /// <summary>
    /// Used as a modifier on base 0, so tagging is exactly 1000.
    /// </summary>
    public const int s_Tagging = 1000;
    /// <summary>
    /// Vault and petting are stored as 350 and 450 (base 0 plus modifier), which keeps them below
    /// s_Damage and outside every base-state equality check.
    /// </summary>
    public const int s_Vault = 350;
    public const int s_Petting = 450;
    /// <summary>
    /// Every value at or above this counts as a damage state; physics subtracts it to recover which
    /// base, air or ground, the knockdown is in.
    /// </summary>
    public const int s_Damage = 10000;
    /// <summary>Names for the states above; Landing is the on-ground state a landing enters ("Land").</summary>
    public static class State { public const int air = s_inAir, ground = s_onGround, grind = s_onRail, wallride = s_onWall, Landing = s_onGround; }

    // input
    public RiderVirtualInputs vinput;
    public PlayerInput playerInput;
    /// <summary>
    /// Action asset that InputInit attaches its callbacks to. It stays null for AI riders and
    /// before Init, which is why OnEnable and OnDisable test it.
    /// </summary>
    InputActionAsset input;

    /// <summary>
    /// Parallel to stringStates: entry i is the animator trigger name, prefixed with "Triggers/",
    /// fired when the base state equals stringStates[i]. Reordering one array without the other
    /// fires the wrong trigger.
    /// </summary>
    private string[] stateStrings = { "Air", "Land", "Grind/Grind", "Wallride" };
    private int[] stringStates = { s_inAir, s_onGround, s_onRail, s_onWall };

    // such derivatives
    private WRiderTrickControl trickControl;
    /// <summary>
    /// Velocity views refreshed at the start of each physics step. vel is the Rigidbody velocity,
    /// rFlat and flat are that velocity flattened relative to the rider and to the world, and gVel
    /// is set after forces to the velocity minus this tick's gravity term.
    /// </summary>
    private WVelocity vel;
    private WVelocity gVel;
    private WVelocity flat;
    private WVelocity rFlat;
    /// <summary>
    /// Snapshot taken by StorePosRot and put back by RestorePosRot.
    /// </summary>
    private Vector3 storedPos;
    private Quaternion storedRot;
    private Vector3 storedVel;

    /// <summary>
    /// Movement input rotated by the camera, clamped to length 1 and flattened against the rider.
    /// Zero means no steering, and every control force scales with it.
    /// </summary>
    private Vector3 targetDir;
    private Vector3 fTarget;
    /// <summary>
    /// Holds targetDir on the ground, or the flat travel direction in other states, expressed in
    /// the animation parent's space. Its z sign feeds brake and its x feeds the Steer blend.
    /// </summary>
    private Vector3 steer;
    /// <summary>
    /// Rotation the body eases toward at the end of each tick. On rails only GrindUpdate or
    /// AIGrindUpdate set it; the general pass leaves it alone.
    /// </summary>
    private Quaternion targetRot;
    /// <summary>
    /// selfOrbit is the orbit target found on the rider; camOrbit is a sibling created in Init that
    /// the camera actually follows. camOrbit is moved to tag spots, rails, walls or the mid-air
    /// point, and snapped back to selfOrbit on the ground.
    /// </summary>
    private Transform camOrbit;
    private Transform selfOrbit;
    private WGraffiti graffiti;
    /// <summary>
    /// Set to 1 on leaving a rail and then counted down. Physics shrinks the grind trigger radius
    /// by it (0.5 leaves half the radius), so the rider cannot snap straight back onto the rail it
    /// left.
    /// </summary>
    private float grindTimer;
    /// <summary>
    /// Trigger radius captured once in Init and used as the full size that the shrinking is
    /// measured from.
    /// </summary>
    private float grindRadius;

    // blend variables
    private float brake;
    private float ride;
    private float rRide;
    /// <summary>
    /// brakeTurn drives the ground Turn blend after leaving fakie. dashAction is set to 1 by a
    /// sparked dash and fades, lifting ride meanwhile.
    /// </summary>
    private float brakeTurn;
    private float dashAction;
    /// <summary>
    /// Action-layer clock: -1 holds the action until cancelled, values above 1 are the timed part
    /// set by Action (1 + seconds), 0..1 is the fade-out, and 0 means idle.
    /// </summary>
    private float action;
    private float dust;

    // flags, controls, trigger looks
    private bool canStep;
    private bool canDash;
    /// <summary>
    /// Set by Jump and cleared once a special trick fires, so at most one special happens per
    /// airtime.
    /// </summary>
    private bool canSpecial;
    /// <summary>
    /// Request to finish a 180 when the rider next lands, grinds, wallrides or vaults. The old
    /// controls mirror the held turn button; the new ones toggle it on each press.
    /// </summary>
    private bool turnLand;
    private bool drawing;
    /// <summary>
    /// vert is true while inside a "Vert" trigger. vertAir marks a jump taken off steep vert ground
    /// and stays set until landing, grinding or a panic.
    /// </summary>
    private bool vert;
    private bool vertAir;
    private bool grabbed;
    /// <summary>
    /// stairs follows the ground collider's "Stairs" tag. terrain is set by GroundCheck on
    /// "Terrain" ground and adds landing and dash dust.
    /// </summary>
    private bool stairs;
    private bool terrain;

    // misc
    private float baseHealth;
    /// <summary>
    /// +1 or -1. It multiplies the rail direction when the grind rotation is built, so the rider
    /// faces the way it travels.
    /// </summary>
    private float grindDir = 1f;
    /// <summary>
    /// Last grounded position, refreshed every ground tick. On the first tick off the ground it
    /// measures how far a carrying platform moved the rider.
    /// </summary>
    private Vector3 oneFrameAgo;
    /// <summary>
    /// Extra trail length after a special trick, decayed in TrailUpdate.
    /// </summary>
    private float specialTrickTimer;
    /// <summary>
    /// Started at 1 by each Spray(true); BlendUpdate counts it down and turns spraying off when it
    /// reaches 0.
    /// </summary>
    private float sprayTimer;

    /// <summary>
    /// Only the single-player input path turns touch on; both input updates skip touch reading
    /// otherwise.
    /// </summary>
    private bool touchEnabled;

    /// <summary>
    /// Order matters here. vinput must exist before any callback can fire, grindRadius is read
    /// before anything shrinks the trigger, and cam.Init follows PlayerInit because PlayerInit
    /// replaces cam. The last block creates a new "Cam Orbit Point" beside the original orbit
    /// target, copies its local pose and points the camera at it, so state code can move the camera
    /// focus without moving the original target. It also replaces the orbit target that AIInit
    /// sets.
    /// </summary>
    private void Init()
    {
        vinput = new RiderVirtualInputs();
        vinput.Init();

        grindRadius = handling.misc.grind.trigger.radius;

        rigidBody = GetComponent<Rigidbody>();

        if (state.ai == true)
        {
            AIInit();
        }
        else
        {
            PlayerInit();
        }

        anim.Init(this);
        cam.Init();

        baseHealth = state.health;

        vel = new WVelocity(transform.forward);
        flat = new WVelocity(transform.forward);
        rFlat = new WVelocity(transform.forward);
        gVel = new WVelocity(transform.forward);
        // Interaction and grabber lists start empty here; every add and remove in this class
        // assumes they exist.
        state.canInteractWith = new List<WQuatadexInteractable>();
        state.grabbedBy = new List<WMook>();
        trickControl = new WRiderTrickControl();
        trickControl.system = system;
        trickControl.anim = anim;
        selfOrbit = cam.orbit.target.transform;
        var orbitTarget = new GameObject("Cam Orbit Point");
        camOrbit = orbitTarget.transform;
        camOrbit.SetParent(selfOrbit.parent);
        camOrbit.localPosition = selfOrbit.localPosition;
        camOrbit.localRotation = selfOrbit.localRotation;
        cam.orbit.target = camOrbit.gameObject;
    }

    /// <summary>
    /// Hooks the shared system objects to this rider: sound banks, the rider camera, graffiti,
    /// trail cameras and the HUD health bar. It then registers the rider with the system. Input
    /// goes through the multiplayer path whenever a multiplayer controller exists.
    /// </summary>
    private void PlayerInit()
    {
        sound.sfx = system.sound.physics.sfx;
        sound.loops = system.sound.physics.loops;
        cam = system.cameras.riderCam;
        graffiti = system.graffiti;
        graffiti.rider = this;
        anim.effects.trailCam = system.cameras.trailCam;
        anim.effects.trailReferenceCam = system.cameras.trailRef;
        // The HUD takes health as a fraction, so 100 health shows as 1 and 50 as 0.5.
        system.HUD.InitHealth(state.health / 100f, handling.tagging.sprayColour);
        system.rider = this;
        InputInit(WQuatadexMultiplayer.mpController != null);
    }

    /// <summary>
    /// AI riders keep their own camera object but aim its orbit at themselves. They use the
    /// graffiti component of their AI controller, and copy in the animator, can and spine
    /// references it needs before initialising it. Trail cameras come from the multiplayer
    /// controller or from the single-player system.
    /// </summary>
    private void AIInit()
    {
        cam.orbit.target = gameObject;
        sound.sfx = system.sound.physics.sfx;
        sound.loops = system.sound.physics.loops;
        if (WGame.game.multiplayer == true)
        {
            anim.effects.trailCam = WGame.game.mpController.trailCam;
            anim.effects.trailReferenceCam = cam.cam;
        }
        else
        {
            anim.effects.trailCam = WGame.game.stuff.system.cameras.trailCam;
            anim.effects.trailReferenceCam = WGame.game.stuff.system.cameras.trailRef;
        }
        graffiti = state.aiController.graffiti;
        graffiti.rider = this;
        graffiti.baseSpeed = handling.tagging.speedFactor;
        graffiti.anim.rider = anim.model;
        graffiti.anim.can = anim.sprayCan;
        graffiti.anim.spine = anim.spine;
        graffiti.anim.canPress = anim.canPress;
        graffiti.Init();
    }

    /// <summary>
    /// Places rider and camera at a start point, then clears all motion with ForceStop(false),
    /// which also re-enables virtual input and the moving constraints. startVelocity is converted
    /// by the rider's transform, which now carries the point's rotation. An upward result launches
    /// through Jump; otherwise a silent ground check tries to land without sound.
    /// </summary>
    public void StartPoint(WQuatadexStartPoint startPoint)
    {
        transform.position = startPoint.transform.position;
        transform.rotation = startPoint.transform.rotation;
        if (startPoint.camPoint != null)
        {
            CamOrbit.Teleport(cam, startPoint.camPoint.position, startPoint.camPoint.rotation, true);
        }
        else
        {
            CamOrbit.Teleport(cam, startPoint.transform.position, startPoint.transform.rotation, true);
        }

        ForceStop(false);

        // Example: startVelocity (0, 5, 10) on a point facing world +X becomes about (10, 5, 0)
        // with unit scale; y is 5, so the rider starts with a jump.
        Vector3 inheritedVel = transform.TransformVector(startPoint.startVelocity);

        if (inheritedVel.y > 0)
        {
            Jump(inheritedVel);
        }
        else
        {
            SilentGroundCheck();
        }
    }

    /// <summary>
    /// Uses every default tolerance (-1 each). On success it lands silently, with no land sound,
    /// emote cancel or landing timer.
    /// </summary>
    public void SilentGroundCheck()
    {
        if (GroundCheck(-1, -1, -1, -1, -1) == true)
        {
            Land(true, false);
        }
    }

    /// <summary>
    /// Each trail object, including the optional second trail, is destroyed before the rider object
    /// itself.
    /// </summary>
    public void Remove()
    {
        foreach (RiderTrail t in anim.effects.trails)
        {
            Destroy(t.trail.gameObject);
            if (t.trail2 != null)
            {
                Destroy(t.trail2.gameObject);
            }
        }
        Destroy(gameObject);
    }

    // collision section

    private void OnTriggerEnter(Collider other)
    {
        // Hazards hurt only outside damage states, with a knockdown and no invulnerability run.
        // The knockdown's Crash sets invulnerable itself, which stops OnTriggerStay from repeating
        // the hit every tick. Foliage only plays a leaf effect at the body, and objectives and
        // interactables are split by the AI flag below.
        if (state.state < s_Damage) // if not already dying
        {
            if (other.tag == "Hazard")
            {
                Damage(10f, true, true, false);
            }
        }

        switch(other.tag)
        {
            case "Foliage":
                system.Effect(system.fx_leaves, handling.body.transform.position, Quaternion.identity);
                break;
        }

        // AI riders only report objectives to an adventure, passing true; they never touch
        // interactables or races.
        if (state.ai == true)
        {
            switch (other.tag)
            {
                case "Objective":
                    WObjectiveTrigger o = other.GetComponent<WObjectiveTrigger>();
                    if (WQuatadexAdventure.adventure != null)
                    {
                        WQuatadexAdventure.adventure.Trigger(o, true);
                    }
                    break;
            }
        }
        else
        {

            switch (other.tag)
            {
                // Players report an objective to the adventure if one exists, otherwise to a race
                // if one exists.
                case "Objective":
                    WObjectiveTrigger o = other.GetComponent<WObjectiveTrigger>();
                    if (o != null)
                    {
                        if (WQuatadexAdventure.adventure != null)
                        {
                            WQuatadexAdventure.adventure.Trigger(o, false);
                        }
                        else if (system.race != null)
                        {
                            system.race.Trigger(o);
                        }
                    }
                    break;

                case "Interactable":
                    WQuatadexInteractable i = other.GetComponent<WQuatadexInteractable>();
                    if (i != null)
                    {
                        // Auto-interact objects fire at once and are never listed.
                        if (i.autoInteract == true)
                        {
                            Interact(i);
                            break;
                        }
                        // Only the last listed interactable shows its icon: the previous last one
                        // is hidden before the new one is added and shown. An interactable already
                        // in the list keeps its old position.
                        if (state.canInteractWith.Count > 0)
                        {
                            state.canInteractWith[state.canInteractWith.Count - 1].Icon(false, Color.clear);
                        }
                        AddInteractable(i);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Runs every physics tick while overlapping. A hazard therefore keeps trying to hurt until the
    /// rider is invulnerable, crouched or in a damage state. Any "Vert" overlap keeps vert set,
    /// including after a neighbouring vert trigger's exit cleared it.
    /// </summary>
    private void OnTriggerStay(Collider other)
    {
        if (state.state < s_Damage) // if not already dying
        {
            if (other.tag == "Hazard")
            {
                Damage(10f, true, true, false);
            }
        }

        if (other.tag == "Vert")
        {
            vert = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        switch (other.tag)
        {
            case "Vert":
                // Cleared on leaving any "Vert" trigger; another overlapping vert trigger sets it
                // again on its next stay call.
                vert = false;
                break;
        }

        if (state.ai == false)
        {
            switch (other.tag)
            {
                case "Objective":
                    // The race's inside reference is cleared only when it points at the trigger
                    // being left.
                    if (system.race != null && system.race.state.inside == other.GetComponent<WObjectiveTrigger>()) system.race.state.inside = null;
                    break;

                case "Interactable":
                    WQuatadexInteractable i = other.GetComponent<WQuatadexInteractable>();
                    if (i != null)
                    {
                        // After removal, the new last entry regains its icon in the spray colour,
                        // which keeps the newest-shown rule from OnTriggerEnter.
                        if (state.canInteractWith.Contains(i) == true)
                        {
                            RemoveInteractable(i);
                            if (state.canInteractWith.Count > 0)
                            {
                                state.canInteractWith[state.canInteractWith.Count - 1].Icon(true, handling.tagging.sprayColour);
                            }
                            if (i.sprayable != null)
                            {
                                if (i.sprayable == graffiti.sprayTarget) // cancel spray if the object is destroyed
                                {
                                    Spray(false, null, i);
                                }
                            }
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Adds only once, but shows the icon and calls Enter on every call, even for an entry already
    /// listed.
    /// </summary>
    public void AddInteractable(WQuatadexInteractable i)
    {
        if (state.canInteractWith.Contains(i) == false)
        {
            state.canInteractWith.Add(i);
        }
        i.Icon(true, handling.tagging.sprayColour);
        i.Enter(this);
    }

    /// <summary>
    /// Does nothing for an unlisted entry, so Exit fires at most once per listing.
    /// </summary>
    public void RemoveInteractable(WQuatadexInteractable i)
    {
        if (state.canInteractWith.Contains(i) == true)
        {
            i.Icon(false, Color.clear);
            i.Exit(this);
            state.canInteractWith.Remove(i);
        }
    }

    public void ClearInteractables()
    {
        // Unlike RemoveInteractable, this calls neither Exit nor Remove on the entries; it only
        // hides icons and empties the list.
        if (state.canInteractWith.Count > 0)
        {
            // Every entry's icon is hidden before the list is cleared.
            foreach (WQuatadexInteractable i in state.canInteractWith) i.Icon(false, Color.clear);
        }
        state.canInteractWith.Clear();
    }

    /// <summary>
    /// Forwards to graffiti. Turning on also drops the related interactable from the list and
    /// restarts sprayTimer, so BlendUpdate switches the spray off shortly after unless another
    /// Spray(true) arrives.
    /// </summary>
    public void Spray(bool on, WSprayable s, WQuatadexInteractable i = null)
    {
        graffiti.Spray(on, s, this);
        if (on == true)
        {
            if (i != null)
            {
                RemoveInteractable(i);
            }
            sprayTimer = 1f;
        }
    }

    /// <summary>
    /// Acts only when entering a spot different from the current one. It puts the rider into
    /// tagging (0 + 1000, no base triggers), hides the head and crouch hitboxes, and pulls the
    /// camera focus 30% of the way from the spot to its lock point. It also stamps the spot with
    /// this rider's stages, unless the spot overrides them, and with the artist number.
    /// </summary>
    private void GetSpot(WGraffitiSpot spot)
    {
        if (spot != state.currentSpot)
        {
            graffiti.bar.GetSpot(spot);

            state.currentSpot = spot;
            // The animator angle is the negated vertical part of the spot's facing: a spot facing
            // straight down gives 1, and one facing sideways gives 0.
            anim.model.SetFloat("Graffiti/Angle", -state.currentSpot.transform.forward.y);
            Action("Graffiti/Init", -2, false);
            camOrbit.position = Vector3.Lerp(spot.transform.position, spot.lockPoint.position, 0.3f);
            ChangeState(-1, s_Tagging);
            Hitbox(false, true, false);
            if (state.ai == false)
            {
                system.HUD.elements.Enable(true, true, false, false, true);
            }
            if (spot.overrideSprites == false)
            {
                spot.stages = handling.tagging.stages;
            }
            spot.taggedBy = handling.tagging.artistNum;
        }
    }

    /// <summary>
    /// Undoes GetSpot. The camera focus goes back to selfOrbit, the state becomes ground (100
    /// without triggers, since -1 skips them), and the full hitbox returns. The player's HUD layout
    /// depends on game mode and on whether an adventure mission is active.
    /// </summary>
    private void LeaveSpot()
    {
        graffiti.LeaveSpot();
        ActionCancel();
        state.currentSpot = null;
        camOrbit.position = selfOrbit.position;
        camOrbit.rotation = selfOrbit.rotation;
        ChangeState(-1, s_onGround);
        Hitbox(true, true, false);
        if (state.ai == false)
        {
            if (WGame.game.gameMode == WGame.WGameMode.adventure)
            {
                if (WQuatadexAdventure.adventure.currentMission != null)
                {
                    system.HUD.elements.Enable(true, false, true, true, true);
                }
                else
                {
                    system.HUD.elements.Enable(true, false, false, true, true);
                }
            }
            else
            {
                system.HUD.elements.Enable(true, true, true, true, true);
            }
        }
    }

    /// <summary>
    /// Comparison by squared distance from the rider, which orders the same as true distance
    /// without square roots. A negative result means s1 is nearer.
    /// </summary>
    private int ByDistance(WGraffitiSpot s1, WGraffitiSpot s2)
    {
        float f1 = (transform.position - s1.transform.position).sqrMagnitude;
        float f2 = (transform.position - s2.transform.position).sqrMagnitude;

        return f1.CompareTo(f2);
    }

    /// <summary>
    /// Same ordering for sprayable objects.
    /// </summary>
    private int ByDistance(WSprayable s1, WSprayable s2)
    {
        float f1 = (transform.position - s1.transform.position).sqrMagnitude;
        float f2 = (transform.position - s2.transform.position).sqrMagnitude;

        return f1.CompareTo(f2);
    }

    /// <summary>
    /// Locks the rider onto a spot. The tagging constraints make GameUpdate skip the physics step
    /// and make ApplyForce ignore every call until constraints return to the moving set. The rider
    /// is snapped to the lock point, the dash window and the ride and brake blends are zeroed, and
    /// the spot's icon and marker are hidden.
    /// </summary>
    public void Graffiti(WGraffitiSpot spot)
    {
        ChangeConstraints(handling.misc.tagging);
        transform.position = spot.lockPoint.position;
        transform.rotation = spot.lockPoint.rotation;
        state.canDash = 0;
        ride = 0f;
        brake = 0f;
        anim.model.SetFloat("Ride", 0f);
        spot.interactable.Icon(false, Color.clear);
        GetSpot(spot);
        spot.Marker(false);
        graffiti.EnableBar(true);
    }

    /// <summary>
    /// Finishing a spot leaves it the same way a manual exit does.
    /// </summary>
    public void SpotDone(WGraffitiSpot spot)
    {
        GraffitiLeave(spot);
    }

    /// <summary>
    /// An unfinished pattern (value below 1) restores marker and icon for another attempt. A done
    /// spot drops its interactable from the list, disables it and clears all other icons. A pattern
    /// at 1 that is not yet done gets neither. Constraints return to the moving set before
    /// LeaveSpot, so physics resumes on the next tick.
    /// </summary>
    public void GraffitiLeave(WGraffitiSpot spot)
    {
        if (spot.pattern.value < 1)
        {
            spot.Marker(true);
            spot.interactable.Icon(true, handling.tagging.sprayColour);
        }
        else if (spot.done == true)
        {
            // clear icon/s
            WQuatadexInteractable icon = spot.interactable;
            if (state.canInteractWith.Contains(icon) == true)
            {
                state.canInteractWith.Remove(icon);
            }
            icon.Enable(false);
            ClearInteractables();
        }
        ChangeConstraints(handling.misc.moving);
        LeaveSpot();
        graffiti.EnableBar(false);
    }

    /// <summary>
    /// The options flag is read every tick, so switching schemes takes effect immediately.
    /// </summary>
    private void GetInput()
    {
        if (WQuatadexOptionsInput.oldControls == true)
        {
            InputUpdateOld();
        }
        else
        {
            InputUpdate();
        }
    }

    /// <summary>
    /// Attaches performed and canceled handlers that only write to vinput or cam.input; the
    /// per-tick update reads those values. Single player uses the shared rider asset with
    /// "Rider/..." names, while multiplayer switches this player's PlayerInput to the "Rider" map
    /// and uses its short names. Buttons copy the control's press, hold and release flags; canceled
    /// only drops isDown and copies the release flag. The dash button also feeds tagPress, so the
    /// same button sprays while tagging.
    /// </summary>
    private void InputInit(bool mp = false)
    {
        if (mp == false)
        {
            input = WGame.game.stuff.riderInput;

            input["Rider/Move"].performed += delegate (InputAction.CallbackContext context)
            {
                var v = context.ReadValue<Vector2>();
                // The 2D stick value goes through WGameStuff.SwapYZ to become the 3D axes that the
                // update code rotates by the camera.
                vinput.movement.axes = WGameStuff.SwapYZ(v);
            };

            input["Rider/Move"].canceled += delegate (InputAction.CallbackContext context)
            {
                vinput.movement.axes = Vector3.zero;
            };

            input["Rider/Camera"].performed += delegate (InputAction.CallbackContext context)
            {
                var v = context.ReadValue<Vector2>();
                // The invert options are read on every camera event, so changing them applies
                // without rebinding.
                if (system.game.stuff.optionsMenu.menus.bindings.invertx == true)
                {
                    v.x *= -1;
                }
                if (system.game.stuff.optionsMenu.menus.bindings.inverty == true)
                {
                    v.y *= -1;
                }
                cam.input = WGameStuff.TurnXY(v);
            };

            input["Rider/Camera"].canceled += delegate (InputAction.CallbackContext context)
            {
                cam.input = Vector3.zero;
            };

            input["Rider/Jump"].performed += delegate (InputAction.CallbackContext context)
            {
                // The cast assumes the action is bound to button controls.
                var cont = (UnityEngine.InputSystem.Controls.ButtonControl)context.control;
                vinput.jump.wasPressed = cont.wasPressedThisFrame;
                vinput.jump.isDown = cont.isPressed;
                vinput.jump.wasReleased = cont.wasReleasedThisFrame;
            };

            input["Rider/Jump"].canceled += delegate (InputAction.CallbackContext context)
            {
                var cont = (UnityEngine.InputSystem.Controls.ButtonControl)context.control;
                vinput.jump.isDown = false;
                vinput.jump.wasReleased = cont.wasReleasedThisFrame;
            };

            input["Rider/Dash/Trick/Spray"].performed += delegate (InputAction.CallbackContext context)
            {
                var cont = (UnityEngine.InputSystem.Controls.ButtonControl)context.control;
                vinput.dash.wasPressed = cont.wasPressedThisFrame;
                vinput.dash.isDown = cont.isPressed;
                vinput.dash.wasReleased = cont.wasReleasedThisFrame;
                vinput.tagPress.wasPressed = cont.wasPressedThisFrame;
                vinput.tagPress.isDown = cont.isPressed;
                vinput.tagPress.wasReleased = cont.wasReleasedThisFrame;
            };

            input["Rider/Dash/Trick/Spray"].canceled += delegate (InputAction.CallbackContext context)
            {
                var cont = (UnityEngine.InputSystem.Controls.ButtonControl)context.control;
                vinput.dash.isDown = false;
                vinput.tagPress.isDown = false;
                vinput.dash.wasReleased = cont.wasReleasedThisFrame;
                vinput.tagPress.wasReleased = cont.wasReleasedThisFrame;
            };

            input["Rider/Turn"].performed += delegate (InputAction.CallbackContext context)
            {
                var cont = (UnityEngine.InputSystem.Controls.ButtonControl)context.control;
                vinput.turn.wasPressed = cont.wasPressedThisFrame;
                vinput.turn.isDown = cont.isPressed;
                vinput.turn.wasReleased = cont.wasReleasedThisFrame;
            };

            input["Rider/Turn"].canceled += delegate (InputAction.CallbackContext context)
            {
                var cont = (UnityEngine.InputSystem.Controls.ButtonControl)context.control;
                vinput.turn.isDown = false;
                vinput.turn.wasReleased = cont.wasReleasedThisFrame;
            };

            input["Rider/Tag"].performed += delegate (InputAction.CallbackContext context)
            {
                var cont = (UnityEngine.InputSystem.Controls.ButtonControl)context.control;
                vinput.tag.wasPressed = cont.wasPressedThisFrame;
                vinput.tag.isDown = cont.isPressed;
                vinput.tag.wasReleased = cont.wasReleasedThisFrame;
            };

            input["Rider/Tag"].canceled += delegate (InputAction.CallbackContext context)
            {
                var cont = (UnityEngine.InputSystem.Controls.ButtonControl)context.control;
                vinput.tag.isDown = false;
                vinput.tag.wasReleased = cont.wasReleasedThisFrame;
            };

            // Touch support is enabled only on this path.
            touchEnabled = true;
            EnhancedTouchSupport.Enable();

            // Enabled only after every handler is attached.
            input.Enable();
        }
        else // multiplayer
        {
            // Each player's own action copy keeps multiplayer inputs apart.
            WQuatadexMultiplayer.mpController.players[state.player].playerInput.SwitchCurrentActionMap("Rider");
            input = WQuatadexMultiplayer.mpController.players[state.player].playerInput.actions;

            input["Move"].performed += delegate (InputAction.CallbackContext context)
            {
                var v = context.ReadValue<Vector2>();
                vinput.movement.axes = WGameStuff.SwapYZ(v);
            };

            input["Move"].canceled += delegate (InputAction.CallbackContext context)
            {
                vinput.movement.axes = Vector3.zero;
            };

            input["Camera"].performed += delegate (InputAction.CallbackContext context)
            {
                var v = context.ReadValue<Vector2>();
                if (system.game.stuff.optionsMenu.menus.bindings.invertx == true)
                {
                    v.x *= -1;
                }
                if (system.game.stuff.optionsMenu.menus.bindings.inverty == true)
                {
                    v.y *= -1;
                }
                cam.input = WGameStuff.TurnXY(v);
            };

            input["Camera"].canceled += delegate (InputAction.CallbackContext context)
            {
                cam.input = Vector3.zero;
            };

            input["Jump"].performed += delegate (InputAction.CallbackContext context)
            {
                var cont = (UnityEngine.InputSystem.Controls.ButtonControl)context.control;
                vinput.jump.wasPressed = cont.wasPressedThisFrame;
                vinput.jump.isDown = cont.isPressed;
                vinput.jump.wasReleased = cont.wasReleasedThisFrame;
            };

            input["Jump"].canceled += delegate (InputAction.CallbackContext context)
            {
                var cont = (UnityEngine.InputSystem.Controls.ButtonControl)context.control;
                vinput.jump.isDown = false;
                vinput.jump.wasReleased = cont.wasReleasedThisFrame;
            };

            input["Dash"].performed += delegate (InputAction.CallbackContext context)
            {
                var cont = (UnityEngine.InputSystem.Controls.ButtonControl)context.control;
                vinput.dash.wasPressed = cont.wasPressedThisFrame;
                vinput.dash.isDown = cont.isPressed;
                vinput.dash.wasReleased = cont.wasReleasedThisFrame;
                vinput.tagPress.wasPressed = cont.wasPressedThisFrame;
                vinput.tagPress.isDown = cont.isPressed;
                vinput.tagPress.wasReleased = cont.wasReleasedThisFrame;
            };

            input["Dash"].canceled += delegate (InputAction.CallbackContext context)
            {
                var cont = (UnityEngine.InputSystem.Controls.ButtonControl)context.control;
                vinput.dash.isDown = false;
                vinput.tagPress.isDown = false;
                vinput.dash.wasReleased = cont.wasReleasedThisFrame;
                vinput.tagPress.wasReleased = cont.wasReleasedThisFrame;
            };

            input["Turn"].performed += delegate (InputAction.CallbackContext context)
            {
                var cont = (UnityEngine.InputSystem.Controls.ButtonControl)context.control;
                vinput.turn.wasPressed = cont.wasPressedThisFrame;
                vinput.turn.isDown = cont.isPressed;
                vinput.turn.wasReleased = cont.wasReleasedThisFrame;
            };

            input["Turn"].canceled += delegate (InputAction.CallbackContext context)
            {
                var cont = (UnityEngine.InputSystem.Controls.ButtonControl)context.control;
                vinput.turn.isDown = false;
                vinput.turn.wasReleased = cont.wasReleasedThisFrame;
            };

            input["Tag"].performed += delegate (InputAction.CallbackContext context)
            {
                var cont = (UnityEngine.InputSystem.Controls.ButtonControl)context.control;
                vinput.tag.wasPressed = cont.wasPressedThisFrame;
                vinput.tag.isDown = cont.isPressed;
                vinput.tag.wasReleased = cont.wasReleasedThisFrame;
            };

            input["Tag"].canceled += delegate (InputAction.CallbackContext context)
            {
                var cont = (UnityEngine.InputSystem.Controls.ButtonControl)context.control;
                vinput.tag.isDown = false;
                vinput.tag.wasReleased = cont.wasReleasedThisFrame;
            };

            input.Enable();
        }
    }

    /// <summary>
    /// Enabling is deferred by delay frames through a coroutine started on the system, and does
    /// nothing when system is null. Disabling is immediate and zeroes targetDir, so the rider
    /// coasts with no steering force.
    /// </summary>
    public void EnableInput(bool enable = true, int delay = 0)
    {
        if (enable == true)
        {
            if (system != null)
            {
                system.StartCoroutine(EnableInput(delay));
            }
        }
        if (enable == false)
        {
            targetDir = Vector3.zero;
            fTarget = targetDir;
            input.Disable();
        }
    }

    /// <summary>
    /// Each yield null waits one frame, so a delay of 1 enables input on the next frame. AI riders
    /// never get their input enabled here.
    /// </summary>
    private IEnumerator EnableInput(int delay)
    {
        for (int i = 0; i < delay; i++)
        {
            yield return null;
        }
        if (state.ai == false)
        {
            input.Enable();
        }
    }

    /// <summary>
    /// Old control scheme. Touch is read first so it can rewrite virtual buttons before they are
    /// consumed. While tagging, the spray button goes to graffiti and the tag button leaves the
    /// spot. Otherwise each state maps jump and turn, dash drives dash steps on the ground and
    /// tricks in the air, holding tag and dash centres the camera, and a tag press interacts. The
    /// clears at the end run even when vinput is disabled.
    /// </summary>
    private void InputUpdateOld()
    {
        if (vinput.enabled == true)
        {
            if (touchEnabled == true)
            {
                if (UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches.Count > 0)
                {
                    TouchInputUpdate(true);
                }
            }
            // Example: with the camera looking along world +Z, pushing the stick forward gives a
            // targetDir close to +Z, clamped to length 1 and flattened against the rider.
            targetDir = cam.transform.rotation * vinput.movement.axes; // position target dir according to camera
            targetDir = Vector3.ClampMagnitude(targetDir, 1f);
            targetDir = WGameStuff.Flatten(targetDir, transform);
            fTarget = WGameStuff.Flatten(cam.movement.flatRot * vinput.movement.axes);
            fTarget = Vector3.ClampMagnitude(fTarget, 1f);

            if (state.state == s_Tagging)
            {
                graffiti.wasPressed = vinput.tagPress.wasPressed;
                graffiti.isDown = vinput.tagPress.isDown;
                if (vinput.tag.wasPressed == true)
                {
                    GraffitiLeave(state.currentSpot);
                }
            }
            else
            {
                RiderVirtualInput jump = vinput.jump;
                RiderVirtualInput turn = vinput.turn;
                RiderVirtualInput dash = vinput.dash;

                if (state.state == s_onGround)
                {
                    if (jump.wasPressed == true)
                    {
                        GroundJump(false, false);
                    }
                    else if (turn.wasPressed == true)
                    {
                        TurnOld();
                    }

                    // With easyDash, holding dash dashes whenever the window is open. Otherwise a
                    // fresh press dashes and starts autoDash, a held button keeps dashing while
                    // autoDash lasts, and releasing resets it.
                    if (handling.misc.ground.easyDash == true)
                    {
                        if (dash.isDown == true)
                        {
                            if (state.canDash > 0)
                            {
                                DashIncrement(handling.misc.dash.ground.increment, true);
                            }
                        }
                    }
                    else
                    {
                        if (dash.wasPressed == true)
                        {
                            if (state.canDash > 0)
                            {
                                DashIncrement(handling.misc.dash.ground.increment, true);
                                state.autoDash = handling.misc.dash.autoDashSeconds;
                            }
                        }
                        else if (dash.isDown == true)
                        {
                            if ((state.canDash > 0) && (state.autoDash > 0))
                            {
                                DashIncrement(handling.misc.dash.ground.increment, true);
                            }
                        }
                        else
                        {
                            state.autoDash = 0f;
                        }
                    }
                }
                if (state.state == s_inAir)
                {
                    if (dash.wasPressed == true)
                    {
                        TrickOld(targetDir, true);
                    }
                    // Old scheme: whether the landing 180 happens follows whether turn is held at
                    // that moment.
                    turnLand = turn.isDown;
                }
                else
                {
                    // turnLand is dropped in every non-air state.
                    turnLand = false;
                }
                if (state.state == s_onRail)
                {
                    if (jump.wasPressed == true)
                    {
                        GrindJump();
                    }
                    else if (turn.wasPressed == true)
                    {
                        TurnOld();
                    }
                }
                if (state.state == s_onWall)
                {
                    if (jump.wasPressed == true)
                    {
                        WallJump();
                    }
                    else if (turn.wasPressed == true)
                    {
                        TurnOld();
                    }
                }
                // Runs in every non-tagging state.
                if ((vinput.tag.isDown == true) && (vinput.dash.isDown == true))
                {
                    CenterCamera();
                }

                if ((state.canInteractWith.Count > 0) && (vinput.tag.wasPressed == true)) 
                {
                    TryInteract();
                }
                
            }
        }
        vinput.movement.Clear(false, false, true, true);
        vinput.jump.Clear(true, false);
        vinput.dash.Clear(true, false);
        vinput.turn.Clear(true, false);
        vinput.tag.Clear(true, false);
        vinput.tagPress.Clear(true, false); // held until released (canceled clears it): the bar reads the hold
    }

    /// <summary>
    /// New control scheme, laid out like InputUpdateOld with these differences. A turn in the air
    /// toggles the landing 180, and a turn on the ground starts a ground turn or an evade. Jump
    /// with dash already held also tries a trick right after leaving ground, rail or wall. A dash
    /// press in the air tries a trick.
    /// </summary>
    private void InputUpdate()
    {
        if (vinput.enabled == true)
        {
            if (touchEnabled == true)
            {
                if (UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches.Count > 0)
                {
                    TouchInputUpdate(false);
                }
            }
            targetDir = cam.transform.rotation * vinput.movement.axes; // position target dir according to camera
            targetDir = Vector3.ClampMagnitude(targetDir, 1f);
            targetDir = WGameStuff.Flatten(targetDir, transform);
            fTarget = WGameStuff.Flatten(cam.movement.flatRot * vinput.movement.axes);
            fTarget = Vector3.ClampMagnitude(fTarget, 1f);

            if (state.state == s_Tagging)
            {
                graffiti.wasPressed = vinput.tagPress.wasPressed;
                graffiti.isDown = vinput.tagPress.isDown;
                if (vinput.tag.wasPressed == true)
                {
                    GraffitiLeave(state.currentSpot);
                }
            }
            else
            {
                RiderVirtualInput jump = vinput.jump;
                RiderVirtualInput turn = vinput.turn;
                RiderVirtualInput dash = vinput.dash;

                if (state.state == s_onGround)
                {
                    if (jump.wasPressed == true)
                    {
                        // GroundTurn sets turnTimer to 1 and it counts down. Above 0.5 the turn is
                        // in its first half, so the jump turns the rider round at once instead.
                        GroundJump(false, state.turnTimer > 0.5f);
                        if (dash.isDown == true)
                        {
                            TryTrick();
                        }
                    }
                    else if (turn.wasPressed == true)
                    {
                        Turn();
                    }

                    if (handling.misc.ground.easyDash == true)
                    {
                        if (dash.isDown == true)
                        {
                            if (state.canDash > 0)
                            {
                                DashIncrement(handling.misc.dash.ground.increment, true);
                            }
                        }
                    }
                    else
                    {
                        if (dash.wasPressed == true)
                        {
                            if (state.canDash > 0)
                            {
                                DashIncrement(handling.misc.dash.ground.increment, true);
                                state.autoDash = handling.misc.dash.autoDashSeconds;
                            }
                        }
                        else if (dash.isDown == true)
                        {
                            if ((state.canDash > 0) && (state.autoDash > 0))
                            {
                                DashIncrement(handling.misc.dash.ground.increment, true);
                            }
                        }
                        else
                        {
                            state.autoDash = 0f;
                        }
                    }
                }
                if (state.state == s_inAir)
                {
                    if (turn.wasPressed == true)
                    {
                        AirTurn();
                    }
                    if (dash.wasPressed == true)
                    {
                        TryTrick();
                    }
                }
                else
                {
                    turnLand = false;
                }
                if (state.state == s_onRail)
                {
                    if (jump.wasPressed == true)
                    {
                        GrindJump();                      
                        if (dash.isDown == true)
                        {
                            TryTrick();
                        }
                    }
                    else if (turn.wasPressed == true)
                    {
                        Turn();
                    }
                }
                if (state.state == s_onWall)
                {
                    if (jump.wasPressed == true)
                    {
                        WallJump();
                        if (dash.isDown == true)
                        {
                            TryTrick();
                        }
                    }
                    else if (turn.wasPressed == true)
                    {
                        Turn();
                    }
                }
                if ((vinput.tag.isDown == true) && (vinput.dash.isDown == true))
                {
                    CenterCamera();
                }

                if ((state.canInteractWith.Count > 0) && (vinput.tag.wasPressed == true))
                {
                    TryInteract();
                }
            }
        }
        vinput.movement.Clear(false, false, true, true);
        vinput.jump.Clear(true, false);
        vinput.dash.Clear(true, false);
        vinput.turn.Clear(true, false);
        vinput.tag.Clear(true, false);
        vinput.tagPress.Clear(true, false); // held until released (canceled clears it): the bar reads the hold
    }

    /// <summary>
    /// Touch remap, run before buttons are read. A fully pushed stick dashes whenever the window is
    /// open. While tagging, jump acts as the spray button. In the air, a jump press starts a trick
    /// while trickTimer is 1 or less (no grab), and a held jump keeps a grab going while it is
    /// above 1. Releasing jump always clears turn.
    /// </summary>
    private void TouchInputUpdate(bool old = false)
    {
        if (state.canDash > 0)
        {
            if (vinput.movement.axes.sqrMagnitude >= 1)
            {
                DashIncrement(handling.misc.dash.ground.increment, true);
            }
        }
        if (state.state == s_Tagging)
        {
            vinput.tagPress.isDown = vinput.jump.isDown;
        }
        else if (state.state == s_inAir)
        {
            vinput.dash.wasPressed = state.trickTimer <= 1f && vinput.jump.wasPressed;
            vinput.dash.isDown = state.trickTimer > 1f && vinput.jump.isDown;
            // Old scheme only. Turn follows the grab hold, or follows jump when a special is
            // available (TrickCheck gives 1 and speed times dash is above 0.9), so TrickOld takes
            // its turn branch.
            if (old == true)
            {
                if (state.trickTimer > 1f)
                {
                    vinput.turn.isDown = vinput.dash.isDown;
                }
                else
                {
                    if (TrickCheck() == 1 && SpecialCheck(0.9f) == true)
                    {
                        vinput.turn.isDown = vinput.jump.isDown;
                    }
                }
            }
        }
        if (vinput.jump.wasReleased == true)
        {
            vinput.turn.isDown = false;
        }
    }

    /// <summary>
    /// Resuming goes through EnableInput with a one-frame delay.
    /// </summary>
    public void Pause(bool pause)
    {
        cam.Pause(pause);
        EnableInput(!pause, 1);
    }

    /// <summary>
    /// All rider simulation, animation and sound run from the fixed step and stop while time is
    /// frozen.
    /// </summary>
    private void FixedUpdate()
    {
        if (Time.timeScale != 0)
        {
            GameUpdate();
        }
    }

    /// <summary>
    /// True while tag is held and the rider is not invulnerable.
    /// </summary>
    private bool GraffitiCheck()
    {
        return (vinput.tag.isDown && !state.invulnerable);
    }

    /// <summary>
    /// One tick runs in this order: player input, physics (only while constraints are the moving
    /// set, so tagging and petting skip it), graffiti press animation, combo distance score,
    /// autoDash countdown, then animation and sound.
    /// </summary>
    private void GameUpdate()
    {
        if (state.ai == false)
        {
            GetInput();
        }

        if (rigidBody.constraints == handling.misc.moving)
        {
            PhysUpdate();
        }

        if (graffiti.onscreen == true)
        {
            float pressValue = 0;
            // The press blend is 1 only while a running graffiti bar is in its zone and the spray
            // button is held. The draw action and emote start once per press, tracked by drawing.
            if ((graffiti.running == true) && (graffiti.inZone == true))
            {
                if (graffiti.isDown == true)
                {
                    anim.model.SetFloat("Random", UnityEngine.Random.Range(0f, 1f));
                    pressValue = 1;
                    if (drawing == false)
                    {
                        Action("Graffiti/Draw", -2, false);
                        anim.Emote("Draw", 1, false);
                        drawing = true;
                    }
                }
                else
                {
                    drawing = false;
                }
            }
            else
            {
                drawing = false;
            }
            anim.model.SetFloat("Graffiti/Press", pressValue);
        }

        if (state.ai == false && state.inCombo == true)
        {
            // Each tick adds 5% of the distance from comboStartPoint, truncated to an int, then
            // pulls the start point 1% toward the rider. Example: 40 units away adds 2 points,
            // while under 20 units adds 0, so a rider has to keep moving away to keep scoring.
            state.comboScore += (int)(Vector3.Distance(state.comboStartPoint, transform.position) * 0.05f);
            state.comboStartPoint = Vector3.Lerp(state.comboStartPoint, transform.position, 0.01f);
            if (system.state.canScore == true)
            {
                system.InCombo(state.comboScore);
            }
        }

        // autoDash is counted down every tick, whatever the state.
        state.autoDash = WGameStuff.Countdown(state.autoDash, 1f);

        AnimUpdate();
        SoundUpdate();
    }

    private void LateUpdate()
    {
        // Trails update after animation has posed the rider for the frame.
        TrailUpdate();
    }

    /// <summary>
    /// Drives the looped body and foot sources from speed, where speedPercent is ground speed over
    /// the current cap. On stairs a stairs loop plays on body2. On other ground, body2 plays a
    /// brake loop while braking or drifting, and foot pitches follow speed. In the air the loops
    /// stop; in the remaining states foot sources scale with speed, and rails also update the grind
    /// sound.
    /// </summary>
    private void SoundUpdate()
    {
        float speedPercent = gVel.speed / state.properties.speedCap;

        if (state.state == s_onGround) // on ground
        {
            if (stairs == true) // if stairs
            {
                // Dot of the raw flat velocity with the ground normal, so the result grows with
                // speed as well as with heading down the steps.
                float stairsAngle = Vector3.Dot(flat.raw, state.ground.normal);
                float soundFactor = handling.physics.NormByCap(state.speed, handling.physics.dash) / 0.5f;
                float volume = Mathf.Clamp01(soundFactor * stairsAngle) * 3;
                soundFactor *= stairsAngle;
                // Below 0.2 the stairs loop stops. Above it, the source gets 0.75 of the factor
                // and a volume value of clamp01(factor) times 3.
                if (soundFactor > 0.2f)
                {
                    if (sound.sources.body2.isPlaying == false)
                    {
                        sound.Loop(sound.l_stairs, sound.sources.body2, false);
                    }
                    sound.UpdateSource(sound.sources.body2, soundFactor * 0.75f, volume, 0.2f);
                    anim.Dust(soundFactor * 0.25f, gVel.dir);
                }
                else
                {
                    sound.Stop(sound.sources.body2);
                }
            }
            else // if not stairs
            {
                float brakeBlend = anim.model.GetFloat("Brake");
                if (brakeBlend > 0.5f || state.drift == true) // if brake blend over x or drifting
                {
                    float brakeSpeed = Mathf.Clamp01(brakeBlend);
                    if (state.drift == true)
                    {
                        // Drifting fixes the base at 0.75 whatever the blend. Example: drifting at
                        // 40% of the cap gives 0.3, which is above 0.2, so the brake loop runs
                        // with arguments 0.3 and 0.6.
                        brakeSpeed = 0.75f;
                    }
                    brakeSpeed *= speedPercent;
                    if (brakeSpeed > 0.2f)
                    {
                        if (sound.sources.body2.isPlaying == false)
                        {
                            sound.Loop(sound.l_brake, sound.sources.body2, false);
                        }
                        sound.UpdateSource(sound.sources.body2, Mathf.Clamp01(brakeSpeed), brakeSpeed / 0.5f, 0.1f);
                    }
                    else
                    {
                        sound.Stop(sound.sources.body2);
                    }
                }
                else // brakeblend lower
                {
                    sound.Stop(sound.sources.body2);
                }

                // still in if ground, outside of stairs and brakeblend checks
                // footsteps
                float stepPitch = Mathf.Clamp(speedPercent, 0.5f, 1.5f);
                // The step value is clamped to 0.5..1.5 and eased 10% per tick from the source's
                // current pitch, so changes in speed bend the steps gradually.
                float lPitch = Mathf.Lerp(sound.sources.footL.pitch, stepPitch, 0.1f);
                float rPitch = Mathf.Lerp(sound.sources.footR.pitch, stepPitch, 0.1f);
                sound.UpdateSource(sound.sources.footL, 1f, lPitch, 0.2f);
                sound.UpdateSource(sound.sources.footR, 1f, rPitch, 0.2f);
            }
        }
        else if (state.state == s_inAir) // in air
        {
            // we stop simple footsteps here, but riding sound is handled in physics update when jumping and landing (or whenever)
            sound.Stop(sound.sources.body2);
            sound.Stop(sound.sources.footL);
            sound.Stop(sound.sources.footR);
        }
        else // in other states
        {
            sound.Stop(sound.sources.body2);

            // In the remaining states the foot sources take the raw speed fraction, with the
            // second value clamped to 0.25..1.5.
            float stepPitch = speedPercent;
            if (state.state == s_onRail)
            {
                sound.Grind(anim.footing, false, false);
            }

            stepPitch = Mathf.Clamp(stepPitch, 0.25f, 1.5f);
            sound.UpdateSource(sound.sources.footL, speedPercent, stepPitch, 0.15f);
            sound.UpdateSource(sound.sources.footR, speedPercent, stepPitch, 0.15f);
            
        }
    }

    /// <summary>
    /// Trails are disabled while paused. Otherwise their length is clamp01(normalised speed times
    /// dash) plus specialTrickTimer, so a special trick can push it above 1.
    /// </summary>
    private void TrailUpdate()
    {
        foreach (RiderTrail t in anim.effects.trails)
        {
            t.trail.enabled = !system.state.pause;
            if (system.state.pause == false)
            {
                // handles trails
                float length = Mathf.Clamp01(handling.physics.NormByCap(state.speed, handling.physics.dash) * state.dash) + specialTrickTimer;
                t.Update(length);
            }
        }
        // The rate argument is 1 - trickTimer: 2 on the ground, where the clock sits at -1, and 0
        // at the moment a trick sets the clock to 1.
        specialTrickTimer = WGameStuff.Countdown(specialTrickTimer, (1f - state.trickTimer));
    }

    /// <summary>
    /// Writes every animator blend for the tick from state and the blend fields, then runs the
    /// spray auto-off and the action-layer clock. Ground blends come first, then the grind,
    /// wallride and air sections, each with an else branch that eases its parameters back out.
    /// Blends that apply in every state come last.
    /// </summary>
    private void BlendUpdate()
    {
        // GROUND
        if (state.state == s_onGround)
        {
            // When nearly stopped with no input, idle creeps toward 1 by fixedDeltaTime/10 per
            // tick (0.002 at 50 Hz); any movement resets it to 0.
            if (rFlat.speed + ride < 0.25f)
            {
                anim.idle = Mathf.Lerp(anim.idle, 1, Time.fixedDeltaTime / 10f);
            }
            else
            {
                anim.idle = 0f;
            }

            anim.EaseOutLerp("Dash", Mathf.Clamp01(state.dash + dashAction), 0.1f);
            anim.EaseOutLerp("Air/Jump", state.jumpLandTimer, 0.4f);
            anim.EaseOutLerp("Ride", ride, 0.05f);
            anim.EaseOutLerp("Steer", steer.x, 0.1f);
            anim.EaseOutLerp("Brake", brake, 0.02f);
            anim.EaseOutLerp("Idle", anim.idle, 0.3f);
            anim.Dash(state.dash, 0.8f);
            anim.model.SetBool("Bools/Stairs", stairs);
            if (state.drift == true)
            {
                // Drift dust uses full speed; braking dust appears once the Brake blend reaches
                // 0.5 and scales with brake.
                anim.Dust(gVel.speed, vel.dir);
            }
            else if (anim.model.GetFloat("Brake") >= 0.5f)
            {
                anim.Dust(brake * gVel.speed, vel.dir);
            }
            // An open dash window shows sparks and, on terrain, extra dust, both scaled by the
            // window's remaining value.
            if (state.canDash > 0)
            {
                if (terrain == true)
                {
                    anim.Dust(state.canDash * gVel.speed * 0.25f, gVel.dir);
                }
                
                anim.Dashable(state.canDash * gVel.speed, anim.stride);
            }

            anim.SpeedLines(Mathf.Clamp01(handling.physics.NormByCap(gVel.speed, handling.physics.dash) * state.cappedDash), 1, 0.75f);

            // On the ground the camera focus sits on the rider's own orbit target.
            camOrbit.position = selfOrbit.position;
            brakeTurn = WGameStuff.Countdown(brakeTurn, 1f);
            dashAction = WGameStuff.Countdown(dashAction, 2f);
        }
        else // AIR BLENDS
        {
            anim.model.SetBool("Bools/Stairs", false);
            if (state.state != s_onWall)
            {
                // Wheelspin decays 2% per tick in the air but keeps spinning on walls.
                anim.wheelspin *= 0.98f;
            }
            brakeTurn = 0f;
            dashAction = 0f;
            anim.Dash(0f, 0f);
        }
        // GRIND BLENDS
        if (state.state == s_onRail)
        {
            anim.EaseOutLerp("Grind/Grind", 1, 0.4f);
            // On a rail the camera focus sits above the rider, along the rail's up, by
            // cameraOffset.
            camOrbit.position = transform.position + state.currentRail.transform.up * handling.misc.grind.cameraOffset;
        }
        else
        {
            // Off the rail the grind lights shrink through Countdown, and the spark amount tapers
            // as dash rises.
            anim.effects.grindLightL.transform.localScale = Vector3.one * WGameStuff.Countdown(anim.effects.grindLightL.transform.localScale.x, 0.3f);
            anim.effects.grindLightR.transform.localScale = Vector3.one * WGameStuff.Countdown(anim.effects.grindLightR.transform.localScale.x, 0.3f);
            anim.Spark(1f, vel.dir, 15 - state.dash * 5, false);

        }

        // WALLRIDE BLENDS
        if (state.state == s_onWall)
        {
            state.jumpLandTimer = 0f;
            // The sign of the into-wall direction across the rider picks the Side blend: positive
            // x means the wall is on the rider's right in the animation parent's space.
            float wallDir = anim.parent.InverseTransformVector(-state.slideHit.normal).normalized.x;
            anim.EaseOutLerp("Grind/Grind", 1f, 0.4f);
            anim.EaseOutLerp("Grind/Wallride/Wallride", 1f, 0.4f);
            anim.EaseOutLerp("Grind/Wallride/Side", wallDir, 0.4f);
            camOrbit.position = transform.position + state.slideHit.normal * handling.misc.wallride.cameraOffset;
        }
        else
        {
            anim.EaseOutLerp("Grind/Wallride/Wallride", 0f, 0.1f);
            anim.EaseOutLerp("Grind/Wallride/Side", 0f, 0.05f);
        }

        // DEFAULT BLEND OUT
        if (state.state != s_onRail && state.state != s_onWall)
        {
            // Rail and wall both use the Grind/Grind blend, so it only eases out when neither
            // applies.
            anim.EaseOutLerp("Grind/Grind", 0f, 0.4f);
        }

        // AIR BLENDS
        if (state.state == s_inAir)
        {
            anim.EaseOutLerp("Air/Jump", state.jumpLandTimer, 0.4f);
            anim.EaseOutLerp("Air/Trick", state.trickTimer, 0.4f);
            anim.EaseOutLerp("Steer", steer.x, 0.2f);
            anim.air = 1f;
            float turn = 0f;
            if (turnLand == true)
            {
                // While a landing turn is pending, the Turn blend grows as the trick clock runs
                // down: trickTimer 0.25 gives 0.5, and 0 or below gives 1.
                turn = 1 - Mathf.Clamp01(state.trickTimer * 2f);
            }
            anim.EaseOutLerp("Turn", turn, 0.2f);
        }
        else
        {
            anim.air = 0f;
            anim.EaseOutLerp("Turn", brakeTurn, 0.2f);
        }

        // DEFAULT RIDE BLENDS
        float jumpLandBlend = gVel.raw.y / anim.jumpLandTransitionSpeed;
        // Vertical velocity over the transition speed: positive while rising, negative while
        // falling, eased 10% per tick.
        anim.EaseOutLerp("Vel/Y", jumpLandBlend, 0.1f);
        anim.EaseOutLerp("Vel/XZ", gVel.speed / state.properties.speedCap, 0.3f);
        // Reverse reaches 1 when travel is exactly opposite to facing.
        anim.EaseOutLerp("Reverse", -Vector3.Dot(transform.forward, rFlat.dir), 0.1f);
        anim.EaseOutLerp("Stride", anim.stride, 0.2f);
        anim.model.SetBool("Bools/Stride", anim.stride == -1);
        anim.model.SetBool("Bools/Air", state.state == s_inAir);
        anim.EaseOutLerpOverSeconds("Air/Air", anim.air, anim.airTransitionTime);

        state.jumpLandTimer = WGameStuff.Countdown(state.jumpLandTimer, anim.jumpLandTime);
        state.turnTimer = WGameStuff.Countdown(state.turnTimer, handling.misc.ground.turnTime);

        // The spray turns off when sprayTimer reaches 0.
        if (sprayTimer > 0)
        {
            sprayTimer = WGameStuff.Countdown(sprayTimer, 0.75f);
            if (sprayTimer <= 0)
            {
                Spray(false, null, null);
            }
        }

        // action

        float transitionSpeed = 0.3f;
        float actionWeight = 1f;
        // -1 holds the action layer at full weight; any other value uses clamp01(action).
        if (action != -1)
        {
            actionWeight = Mathf.Clamp01(action);
        }
        anim.EaseOutLerp(anim.actionLayer, actionWeight, transitionSpeed);
        
        // Above 1, the timed phase runs down toward 1. Between 0 and 1, the value follows
        // trickTimer while a trick clock runs (above -1), and otherwise fades over
        // actionTransitionTime. At 0 or below, apart from -1, ActionCancel resets it. Example:
        // Action("Vault", 0.5) sets 1.5, which holds full weight until it falls to 1 and then
        // fades.
        if (action > 1)
        {
            action = WGameStuff.Countdown(action, 1f);
        }
        else if (action > 0)
        {
            if (state.trickTimer > -1)
            {
                action = state.trickTimer;
            }
            else
            {
                action = WGameStuff.Countdown(action, anim.actionTransitionTime);
            }
        }
        else
        {
            if (action != -1)
            {
                ActionCancel();
            }
        }

        graffiti.anim.BlendUpdate();
    }

    /// <summary>
    /// Blends come first, then the wheels: they roll with speed on ground and wall, and turnDir is
    /// 1 when travelling forward and -1 when travelling backward.
    /// </summary>
    private void AnimUpdate()
    {
        if (Time.timeScale != 0)
        {
            BlendUpdate();
            bool shouldTurn = false;
            if (state.state == s_onGround || state.state == s_onWall)
            {
                shouldTurn = true;
            }
            float turnDir = Vector3.Dot(rFlat.dir, transform.forward);
            anim.WheelUpdate(shouldTurn, gVel.speed, turnDir);
            anim.Update();
        }
    }

    /// <summary>
    /// Core physics step, run from GameUpdate while constraints are the moving set. It refreshes
    /// the velocity views, derives steering and brake, then chooses physics properties, gravity,
    /// friction and dash decay per state and runs the landing, grinding and wall checks. It builds
    /// a control force, subtracts friction, adds everything to the Rigidbody velocity, and finally
    /// eases the rotation toward a target derived from the state.
    /// </summary>
    private void PhysUpdate()
    {
        vel.Update(rigidBody.velocity);
        rFlat.Update(WGameStuff.Flatten(vel.raw, transform));
        flat.Update(WGameStuff.Flatten(vel.raw));

        // Example: a half-tilted stick gives rRide 0.5; with dashAction at 0.8 right after a dash,
        // ride clamps to 1.
        rRide = (targetDir).magnitude;
        ride = Mathf.Clamp01(rRide + dashAction);

        // Per-state multipliers, later scaled by the chosen physics properties. States zero
        // gravity wherever they hold the rider on a surface.
        float friction = 1f;
        float gravity = 1f;
        float dashDecay = 0f;

        // direction stuff

        if (state.state == s_onGround)
        {
            steer = anim.parent.InverseTransformVector(targetDir);
        }
        else
        {
            steer = anim.parent.InverseTransformVector(rFlat.dir);
        }

        // Off the ground brake is 0. On it, brake is the share of input pointing backward; in
        // fakie the rider's back is the front, so the sign flips.
        if (state.state == s_inAir)
        {
            brake = 0f;
        }
        else
        {
            if (state.fakie == false)
            {
                brake = Mathf.Clamp01(-steer.z);
            }
            else
            {
                brake = Mathf.Clamp01(steer.z);
            }
        }
        
        // Stepping needs the ground, no grabbers, real input (ride above 0.25), a settled landing
        // (jumpLandTimer below 0.75) and no running action.
        canStep = state.state == s_onGround && state.grabbedBy.Count == 0 && ride > 0.25f && state.jumpLandTimer < 0.75f && action == 0;
        // Dash steps also need a speed of at least 30% of the ground cap.
        canDash = (canStep && gVel.speed >= (handling.physics.SpeedCap(handling.physics.ground) * 0.3f));

        // Previous tick's stairs flag.
        bool wasStairs = stairs;

        if (state.ground.collider != null)
        {
            Stairs(state.state == s_onGround && state.ground.collider.tag == "Stairs");
        }

        // gravity is now handled per state
        if (state.state == s_onGround) // on ground
        {
            // Stairs cancel gravity; GroundLerp below holds the rider on the steps.
            if (stairs == true)
            {
                gravity = 0f;
            }
            else
            {
                // Leaving stairs while dropping faster than 1 unit/s runs Land again to reset
                // ground state and animation.
                wasStairs &= gVel.raw.y < -1;
                if (wasStairs == true)
                {
                    Land(false, false);
                }
            }

            // Ground handling is blended toward dash handling by the dash amount.
            ApplyPhysics(RiderPhysics.Lerp(handling.physics.ground, handling.physics.dash, state.dash));

            // DASH DECAY
            bool decayDash = true;
            if (stairs == true)
            {
                // Going down stairs faster than a quarter of the dash cap stops dash from
                // decaying. Decay only applies when decayDash stays true.
                float stairsForce = Vector3.Dot(flat.raw, WGameStuff.Flatten(state.ground.normal));
                float cap = handling.physics.SpeedCap(handling.physics.dash) * 0.25f;
                if (stairsForce > cap)
                {
                    decayDash = false;
                }
            }
            if (decayDash == true)
            {
                dashDecay = handling.misc.dash.ground.decay;
            }
            // Stick tolerances for normal ground, stairs or vert; vert wins when both apply.
            Vector4 gravityTolerances = handling.misc.ground.groundStickAngleTolerance;
            if (stairs == true)
            {
                gravityTolerances = handling.misc.ground.groundStickStairsTolerance;
            }
            if (vert == true)
            {
                gravityTolerances = handling.misc.ground.groundStickVertTolerance;
                dashDecay = 0f;
                // launch is the upward part of the travel direction, and 0 when heading down.
                // Example: dir.y 0.6 adds 0.6 times the direction each tick, pushing the rider up
                // the ramp while jumpLandTimer is held at 1.
                float launch = Mathf.Clamp(vel.dir.y, 0, vel.dir.y);
                state.jumpLandTimer = 1f;
                ApplyForce(vel.dir * launch, false);
            }
            // Holds the rider to the ground, or drops it into the air if nothing is found.
            // rollDown adds downhill gravity everywhere except stairs.
            GroundLerp(
                handling.misc.ground.groundStickDistance, 
                gravityTolerances.x,
                gravityTolerances.y,
                gravityTolerances.z,
                gravityTolerances.w,
                handling.misc.ground.groundStickDelta,
                stairs == false);
            oneFrameAgo = transform.position;
        }
        else
        {
            // Any grabbers are thrown off as soon as the rider is out of the ground state.
            ThrowMooks();

            // When leaving a platform, half the velocity carried by its movement is added,
            // measured from the last grounded position. Example: 0.1 units in a 0.02 s tick adds
            // 2.5 units/s. The push is skipped in damage states.
            if (transform.parent != null)
            {
                Deparent();
                if (state.state < s_Damage)
                {
                    ApplyForce((transform.position - oneFrameAgo) / Time.fixedDeltaTime * 0.5f, false);
                }
            }           
            state.turnTimer = 0f;
        }
        // states

        if (state.state == s_onRail) // is grinding
        {
            // Rails cancel gravity; GrindUpdate applies its own slope force along the rail.
            gravity = 0f;
            dashDecay = handling.misc.dash.grind.decay;
        }
        if (state.state == s_onWall) // is wallriding
        {
            // A ray at vault height points into the wall. If it misses, the wall has ended and the
            // rider goes airborne.
            if (Physics.Raycast((transform.position + Vector3.up * handling.misc.wallride.vaultHeight), -state.slideHit.normal, out RaycastHit hit, handling.misc.wallride.trigger.radius) == false)
            {
                ChangeState(s_inAir);
            }
            // While the wallride timer runs, gravity is off and dash grows with speed. Once the
            // timer runs out, gravity returns and the rider slides down.
            if (state.wallrideTimer != 0)
            {
                gravity = 0f;
                anim.Dust(3f, vel.dir);
                float factor = handling.physics.NormByCap(gVel.speed, handling.physics.wallride);
                DashGain(Mathf.Clamp01(factor) * handling.misc.dash.wallride.gain);
                state.wallrideTimer = WGameStuff.Countdown(state.wallrideTimer, handling.misc.wallride.time);
            }
            dashDecay = handling.misc.dash.wallride.decay;
            // Touching ground while on the wall lands the rider.
            if (GroundCheck(0, -1f, -1f, -1f, -1f) == true)
            {
                Land(false, false);
            }
        }
        else
        {
            state.wallrideTimer = 0f;
        }
        
        
        if (state.state == s_inAir) // is in air
        {
            // physics
            bool runTrickTimer = true;
            // Holding jump uses the jump physics set instead of the air set.
            if (vinput.jump.isDown == true)
            {
                ApplyPhysics(handling.physics.jump);
            }
            else
            {
                ApplyPhysics(handling.physics.air);
            }

            // dash decay
            if (state.trickTimer >= 1.01f)
            {
                // A clock at or above 1.01 means a grab is running. Holding dash gains dash, and
                // at exactly 1.01 the clock is frozen while dash is held, so the grab lasts as
                // long as the button.
                if (vinput.dash.isDown == true)
                {
                    if (state.trickTimer == 1.01f)
                    {
                        runTrickTimer = false;
                    }
                    DashGain(handling.misc.dash.air.gain);
                }
                // Old scheme: holding turn during a grab lets TrickOld upgrade it to a flip.
                if (WQuatadexOptionsInput.oldControls == true && vinput.turn.isDown == true)
                {
                    TrickOld(Vector3.zero);
                }
            }
            else
            {
                dashDecay = handling.misc.dash.air.decay;
            }
            // -1 means no trick yet this airtime, and the clock stays there.
            if (state.trickTimer <= -1)
            {
                runTrickTimer = false;
            }

            // tricks
            if (runTrickTimer == true)
            {
                // timing
                float length = handling.misc.air.trickTime;
                // Non-grab phases are stretched by trickControl.length. During a grab the value is
                // kept at or above 1.01, so it runs down to 1.01 and, once dash is released,
                // continues below into the bail windows that TrickCheck reads. Example:
                // grabTimeFactor 0.4 starts the grab at 1.61.
                if (state.trickTimer < 1.01f)
                {
                    length *= trickControl.length;
                }
                float newTime = WGameStuff.Countdown(state.trickTimer, length);
                if (state.trickTimer > 1.01f)
                {
                    newTime = Mathf.Clamp(newTime, 1.01f, state.trickTimer);
                }
                state.trickTimer = newTime;
            }

            // stuff
            if (vertAir == true)
            { // if mid-air trigger, force a landing on this height
                // Vert jumps keep their dash and tilt the camera up while rising. The velocity
                // component along the flattened ramp normal is removed, so the rider stays over
                // the ramp it left.
                dashDecay = 0f;
                if (cam.orbit.degrees.x < 0)
                {
                    cam.orbit.degrees += Vector3.right * Mathf.Clamp01(vel.dir.y);
                }
                Vector3 flatTerrain = WGameStuff.Flatten(state.ground.normal);
                flatTerrain = Vector3.ProjectOnPlane(vel.raw, flatTerrain);
                ApplyForce(flatTerrain, true);
            }

            // Rails take priority: ground is only checked when no rail is caught.
            if (GrindCheck(0) == false)
            {
                if (GroundCheck(0, -1f, -1f, -1f, -1f, vertAir) == true)
                {
                    Land(false, vertAir);
                }
            }
        }
        else
        {
            // The trick clock resets to -1 in every non-air state.
            state.trickTimer = -1f;
        }

        // In the air (0) and knocked-down falling (exactly 10000), the camera focus moves halfway
        // to the ground below, eased 20% per tick. When nothing is within cameraOffset, it moves
        // down by half the offset instead.
        if (state.state == s_inAir || state.state == s_Damage)
        { // middle of model cam clasp for AIR and DAMAGE
            float camOrbitHeight = handling.misc.air.cameraOffset;
            Vector3 camPos = selfOrbit.position + Vector3.down * (camOrbitHeight * 0.5f);
            if (Physics.Raycast(selfOrbit.position, Vector3.down, out RaycastHit camcol, camOrbitHeight, handling.misc.landableLayers))
            {
                camPos = Vector3.Lerp(selfOrbit.position, camcol.point, 0.5f);
            }
            camOrbit.position = Vector3.Lerp(camOrbit.position, camPos, 0.2f);
        }

        // force calc

        friction *= state.properties.friction;
        // Both multipliers now include the current physics set's friction and gravity.
        gravity *= state.properties.gravity;

        Vector3 tForce = Vector3.zero;

        // 1 when input matches ground travel, -1 when it is opposite.
        float targetVel = Vector3.Dot(gVel.dir, targetDir);
        if (state.state == s_Vault) // no movement
        {
            // Vaulting keeps air gravity and gets no control force.
            gravity = handling.physics.Gravity(handling.physics.air);
        }
        else if (state.state >= s_Damage)
        {
            // damageState is the base part: 0 for falling, 100 for lying.
            int damageState = state.state - s_Damage;
            if (damageState == s_inAir) // knocked down falling
            {
                gravity = handling.physics.Gravity(handling.physics.air);
                // Crash sets jumpLandTimer to 0.25, so the knockdown bounce leaves the ground
                // before CrashLand can trigger.
                if (state.jumpLandTimer == 0 && GroundCheck(-1, -1f, -1f, -1f, -1f, true, false) == true)
                {
                    CrashLand();
                }
            }
            if (damageState == s_onGround) // lying knocked down
            {
                // Lying down, the rider is snapped to the ground with full delta and no gravity.
                GroundLerp(-1, -1f, -1f, -1f, -1f, 1);
                gravity = 0f;
            }
        }
        else // normal
        {
            // The force blends from speed toward decel as input turns against travel. With input
            // opposite, ctrlRev is 1 and decel is used; at right angles it is the midpoint.
            float ctrlRev = (-targetVel + 1) * 0.5f;
            float effDecel = Mathf.Lerp(state.properties.speed, state.properties.decel, ctrlRev);
            tForce = targetDir * effDecel;
        }

        // The dash window closes over time.
        state.canDash = WGameStuff.Countdown(state.canDash, 1f);

        // grind decay
        grindTimer = WGameStuff.Countdown(grindTimer, 0.2f);
        // Example: grindRadius 0.5 with grindTimer 0.4 gives a radius of 0.3.
        handling.misc.grind.trigger.radius = grindRadius - grindRadius * grindTimer;

        // special state stuff
        if (state.state == s_onRail)
        {
            // On rails input only brakes: the force opposes velocity by how much input points back
            // along travel, scaled by grind control.
            tForce = vel.raw * -Mathf.Clamp01(Vector3.Dot(rFlat.dir, -targetDir));
            tForce *= handling.physics.Control(handling.physics.grind);
        }
        else if (state.state == s_onWall)
        {
            // While the timer runs, pulling back pushes the rider down the wall, and a falling
            // rider is held up by -vel.y times (1 - ride), fully when there is no input. With the
            // timer spent, no control force applies.
            if (state.wallrideTimer > 0f)
            {
                tForce = Vector3.up * -Mathf.Clamp01(Vector3.Dot(rFlat.dir, -targetDir));
                tForce *= handling.physics.Control(handling.physics.wallride);
                if (vel.raw.y < 0f)
                {
                    tForce += Vector3.up * -vel.raw.y * Mathf.Clamp01(1f - ride);
                }
            }
            else
            {
                tForce = Vector3.zero;
            }
        }
        else if (state.state == s_inAir)
        {
            // Air control. targetDotNormalised is 1 with input along flat travel and 0 against it.
            // The main term turns flat travel toward input at the same speed, weighted by that
            // alignment squared, rRide and control. rftargetVel adds a push toward input only
            // below half the cap; at 0.2 of the cap it is 0.3.
            float targetDot = Vector3.Dot(rFlat.dir, targetDir);
            float targetDotNormalised = (targetDot + 1) * 0.5f;
            Vector3 rftargetVel = targetDir * Mathf.Clamp01(1f - (state.speed / state.properties.speedCap) - 0.5f);
            tForce += ((-rFlat.raw * targetDotNormalised) + (targetDir * rFlat.speed)) * targetDotNormalised * (rRide * state.properties.control);
            tForce += rftargetVel;
        }
        else if (state.state == s_onGround && stairs == true) // on stairs
        {
            // drift management
            if (state.drift == true)
            {
                // No drifting on stairs.
                Drift(false);
            }

            // force calc
            Vector3 stairForce = WGameStuff.Flatten(state.ground.normal).normalized;
            // stairForce points along the flattened ground normal; currentForce and targetForce
            // measure how much travel and input point that way.
            float currentForce = Vector3.Dot(flat.dir, stairForce);
            float targetForce = Vector3.Dot(targetDir, stairForce);
            float curFPred = Mathf.Clamp01(currentForce);
            float tarFPred = Mathf.Clamp01(targetForce);
            float uphillFactor = handling.misc.ground.upstairsSpeedFactor;
            float tarUphillFactor = tarFPred;
            // The input force is scaled between upstairsSpeedFactor, when not moving along
            // stairForce, and the input's own share, when moving along it fully. A push along
            // stairForce is then added that fades as flat speed nears the dash cap.
            tForce *= Mathf.Lerp(uphillFactor, tarUphillFactor, curFPred);
            float curUphillPred = 1 - handling.physics.NormByCap(flat.speed, handling.physics.dash);
            tForce += (stairForce * curFPred * curUphillPred);
        }
        else if (state.state == s_onGround) // on ground
        {
            // inverseControl reduces the force when input opposes fast travel: 1 - (speed fraction
            // × opposition)². Example: at half the cap with opposition 1 it is 0.75; at the full
            // cap with opposition of 1 or more it is 0.
            float inverseControl = Mathf.Clamp01(gVel.speed / state.properties.speedCap);
            inverseControl *= Mathf.Clamp01(-Vector3.Dot(tForce, gVel.raw));
            inverseControl = 1 - Mathf.Pow(inverseControl, 2);

            // Control drops to zero once the force points along travel with a dot of 1 or more;
            // the dot uses the unnormalised force.
            float controlDrop = 1 - Mathf.Clamp01(Vector3.Dot(gVel.dir, tForce));
            // Forward pitch scales ground gravity: a level facing gives 0, a forward with y 0.5
            // gives 1, and steeper slopes give more.
            float verticalFlatness = Mathf.Abs(transform.forward.y) / 0.5f;
            gravity *= verticalFlatness;
            float effectiveControl = state.properties.control * controlDrop * ride;
            Vector3 activeForce = gVel.dir * controlDrop * Mathf.Clamp01(state.dash);
            // Low effective control keeps the travel direction and only takes the force's size.
            // Full control uses the force plus a dash-scaled push along travel.
            tForce = Vector3.Lerp(gVel.dir * tForce.magnitude, tForce + activeForce, effectiveControl);

            if (state.fakie == false)
            {
                // Drift strength is the drift control divided by the dash decel and the dash
                // control.
                float driftRes = handling.misc.ground.driftControl / handling.physics.Decel(handling.physics.dash) / handling.physics.Control(handling.physics.dash);
                float driftFlatten = handling.physics.NormByCap(state.speed, handling.physics.dash);
                if (state.drift == true)
                {
                    // While drifting, input along the rider's right steers, the lateral part of
                    // the plain force is removed, and forward thrust scales with capped dash.
                    Vector3 driftForce = transform.right * Vector3.Dot(targetDir, transform.right);
                    Vector3 driftVel = transform.right * Vector3.Dot(tForce, transform.right);
                    Vector3 inputtedForce = Vector3.Lerp(transform.forward, driftForce, driftRes);
                    tForce += inputtedForce * driftRes * state.cappedDash;
                    tForce -= driftVel;
                    // The drift ends on forward input (steer.z of 0.8 or more), on speed below the
                    // trick threshold, or when dash is gone.
                    if (steer.z >= 0.8f || driftFlatten < handling.misc.dash.trickThreshold || state.dash <= 0)
                    {
                        Drift(false);
                    }
                }
                else if (brake > 0.55f && driftFlatten > handling.misc.dash.trickThreshold && state.dash > 0)
                {
                    // Braking hard (above 0.55) while fast enough and holding some dash starts a
                    // drift instead of braking.
                    if (state.drift == false)
                    {
                        Drift(true);
                    }
                }
                else
                {
                    // Plain braking pushes against travel with up to 0.75 of brake.
                    tForce += (-gVel.dir * brake) * 0.75f;
                }
            }
            else // if reverse
            {
                if (state.drift == true)
                {
                    Drift(false);
                }
                // Riding backward, input along facing (dot 1) scales the force by 1/reverseFactor.
                // Input at right angles or against facing (dot 0 or less, since Lerp clamps)
                // scales it by reverseFactor.
                tForce *= Mathf.Lerp(handling.misc.ground.reverseFactor, 1f / handling.misc.ground.reverseFactor, Vector3.Dot(transform.forward, targetDir));
            }
            // With no input (ride 0) there is no control force at all.
            tForce = tForce * inverseControl * ride;
        }
        else if (state.drift == true) // ensure drifting is false in not-ground state
        {
            // Drift is cleared in every non-ground state.
            Drift(false);
        }
        // final force stuff
        Vector3 gForce = Vector3.down * (gravity);
        // Falling weakens gravity in proportion to fall speed over the cap: half the cap gives
        // half gravity, and the full cap gives none.
        if (vel.raw.y < 0)
        {
            gForce *= 1f - (-vel.raw.y / state.properties.speedCap);
        }
        // Rails multiply friction by the rail's own value.
        if (state.state == s_onRail)
        {
            friction *= state.currentRail.friction;
        }
        if (state.state == s_onGround)
        {
            // Without input, ground friction falls back to rollFriction (0 on vert) and rises to
            // full as ride grows.
            friction = Mathf.Lerp(vert == true ? 0f : handling.misc.ground.rollFriction, friction, ride);
        }
        if (state.grabbedBy.Count > 0)
        {
            // Grabbed riders get a reduced control force.
            tForce *= handling.misc.ground.grabbedSpeedFactor;
        }
        // Friction subtracts a share of the current velocity, and the sum is added straight to
        // velocity, not scaled by time.
        Vector3 totalForce = gForce + tForce;
        totalForce -= vel.raw * friction;
        ApplyForce(totalForce, false);

        // Decay runs after forces; a value of 0 means no decay this tick.
        DashDecay(dashDecay);
        // gVel is velocity minus this tick's gravity term, so later speed reads exclude the
        // gravity just added.
        gVel.Update(vel.raw - gForce);
        state.speed = gVel.speed;

        // HUD stuff

        if (system.HUD != null)
        {
            // The HUD shows speed, capped dash, normalised speed and the trick threshold.
            system.Speed(state.speed);
            system.Dash(state.cappedDash, handling.physics.NormByCap(state.speed, handling.physics.dash), handling.misc.dash.trickThreshold);
        }

        // direction clap 
        Vector3 desireForward = transform.forward;
        Vector3 desireUp = transform.up;
        // Turn rate per tick, from 0.0225 when stopped up to 0.45 at the cap.
        float lerpWeight = 0.45f * (0.05f + (Mathf.Clamp01(rFlat.speed / state.properties.speedCap) * 0.95f));
        if (state.state == s_onRail)
        {
            // Right after catching a rail jumpLandTimer is 1, so the weight reaches 1 and the
            // rider snaps to the rail's rotation.
            lerpWeight += (1 - lerpWeight) * state.jumpLandTimer;
            GrindUpdate();
        }
        else if (state.state == s_onGround)
        {       
            if (stairs == true)
            {
                // Stairs keep the rider level, facing flat travel.
                desireForward = flat.dir;
                desireUp = Vector3.up;            
            }
            else
            {
                if (vert == true) // assume forward up
                {
                    // On vert the rider faces travel, with up along the ground normal.
                    desireForward = gVel.dir;
                    desireUp = state.ground.normal;
                }
                else
                {
                    // The ground's side tilt (local x of its normal) and the speed decide how far
                    // up follows the ground, so slow riders stay upright. Example: at
                    // slopeTransitionSpeed with a side tilt of 0.3, up moves 30% toward the
                    // normal.
                    float slopeAngle = Mathf.Abs(transform.InverseTransformVector(state.ground.normal).x);
                    float transitionLerpWeight = Mathf.Clamp01(gVel.speed / handling.misc.ground.slopeTransitionSpeed);
                    desireForward = Vector3.Lerp(flat.dir, gVel.dir, transitionLerpWeight);
                    desireUp = Vector3.Lerp(Vector3.up, state.ground.normal, transitionLerpWeight * slopeAngle);
                }
            }         
        }
        else
        {
            if (vertAir == true) // assume directional
            {
                // In vert air the rider's up lies along the flattened ramp normal, facing flat
                // travel.
                desireForward = rFlat.dir;
                desireUp = WGameStuff.Flatten(state.ground.normal);
            }
            else // assume terrain flat up
            {
                desireForward = flat.dir;
                desireUp = Vector3.up;
            }
            if (state.state == s_onWall)
            {
                // Wallriding stays upright.
                desireUp = Vector3.up;
            }
        }

        if (state.state == s_onGround)
        {
            // During a ground turn, forward rotates by turnTimer × 180 degrees: 1 gives a full
            // half-turn and 0.5 a quarter.
            desireForward = Quaternion.Euler(0f, state.turnTimer * 180, 0f) * desireForward;
        }

        // On rails the real velocity direction decides fakie.
        Vector3 refVel = desireForward;
        if(state.state == s_onRail)
        {
            refVel = vel.dir;
        }
        float dotNegativeForward = Vector3.Dot(refVel, transform.forward);
        float fakieException = 0;
        if (state.state == s_onGround)
        {
            // Just after landing the threshold is 0, so any backward travel counts as fakie; once
            // settled, the dot must drop below -0.7.
            fakieException = -0.7f * (1f - state.jumpLandTimer);
        }

        bool snapFakie = false;
        if (dotNegativeForward < fakieException)
        {
            // On stairs, fakie is taken only while descending.
            if (stairs == true)
            {
                if (gVel.raw.y < 0)
                {
                    snapFakie = true;
                }
            }
            else
            {
                snapFakie = true;
            }
        }
        else if(state.fakie == true && state.state == s_onGround)
        {
            // Leaving fakie on the ground plays the Turn blend.
            brakeTurn = 1f;
        }
        if(snapFakie == true)
        {
            // While fakie, facing stays backward to travel.
            desireForward = -desireForward;
        }
        state.fakie = snapFakie;
        if (state.state == s_Damage + s_onGround)
        {
            // Lying knocked down, the rider snaps straight to the rotation CrashLand set.
            lerpWeight = 1f;
        }
        else if(state.state != s_onRail)
        {
            // Rails keep the rotation GrindUpdate built.
            targetRot = Quaternion.LookRotation(desireForward, desireUp);
        }
        rigidBody.MoveRotation(Quaternion.Lerp(transform.rotation, targetRot, lerpWeight));
    }

    /// <summary>
    /// Scales the chosen physics set by the global one. Physics reads caps, control, friction and
    /// gravity from the result until the next call.
    /// </summary>
    private void ApplyPhysics(RiderPhysics properties)
    {
        state.properties = properties * handling.physics.global;
    }

    /// <summary>
    /// Raycast ground test used by landing, ground sticking and collision code. Passing -1 for
    /// padding or any tolerance means the landing default from handling. The ray starts at the body
    /// centre and points along the rider's down, or world down when absolute is set. A hit counts
    /// if it is not "Grindable" and its normal in rider space is within the side and fore-aft
    /// tolerances; stairs and vert replace the tolerances even when the caller passed values. A
    /// success stores the hit as ground and may parent the rider to a platform.
    /// </summary>
    public bool GroundCheck(float padding = -1, float upTol = -1, float downTol = -1, float sideUpTol = -1, float sideDownTol = -1, bool absolute = false, bool grind = true)
    {
        bool ret = false;

        Vector3 blPos = handling.body.transform.position;
        Vector3 direction = -transform.up;
        if (absolute == true)
        {
            direction = Vector3.down;
        }
        if (padding == -1)
        {
            padding = handling.misc.ground.groundStickDistance;
        }
        if (upTol == -1)
        {
            upTol = handling.misc.ground.landingAngleTolerance.x;
        }
        if (downTol == -1)
        {
            downTol = handling.misc.ground.landingAngleTolerance.y;
        }
        if (sideUpTol == -1)
        {
            sideUpTol = handling.misc.ground.landingAngleTolerance.z;
        }
        if (sideDownTol == -1)
        {
            sideDownTol = handling.misc.ground.landingAngleTolerance.w;
        }

        // Ray length is half the body height, plus the body offset times how far velocity points
        // along the ray, plus padding. Example: height 2, offset 1, falling straight and padding
        // 0.2 give 2.2; moving sideways gives 1.2.
        float ext = handling.body.height * 0.5f;
        ext += handling.body.transform.localPosition.y * Mathf.Clamp01(Vector3.Dot(direction, vel.dir));
        ext += padding;

        Debug.DrawRay(blPos, direction * ext, Color.yellow);

        RaycastHit contact;
        if (Physics.Raycast(blPos, direction, out contact, ext, handling.misc.landableLayers, QueryTriggerInteraction.Ignore))
        {
            if (contact.collider.gameObject.tag != "Grindable")
            {
                if (contact.collider.gameObject.tag == "Stairs")
                {
                    upTol = handling.misc.ground.groundStickStairsTolerance.x;
                    downTol = handling.misc.ground.groundStickStairsTolerance.y;
                    sideUpTol = handling.misc.ground.groundStickStairsTolerance.z;
                    sideDownTol = handling.misc.ground.groundStickStairsTolerance.w;
                }
                else if (vert == true || vertAir == true)
                {
                    upTol = handling.misc.ground.groundStickVertTolerance.x;
                    downTol = handling.misc.ground.groundStickVertTolerance.y;
                    sideUpTol = handling.misc.ground.groundStickVertTolerance.z;
                    sideDownTol = handling.misc.ground.groundStickVertTolerance.w;
                }
                Vector3 cont = transform.InverseTransformVector(contact.normal);
                float dot = Mathf.Abs(cont.x);
                // The side tilt |x| must lie in [sideDownTol, sideUpTol], and the fore-aft tilt z
                // in [-downTol, upTol].
                ret = dot <= sideUpTol && dot >= sideDownTol && cont.z <= upTol && cont.z >= -downTol;
            }
        }
        if (ret == true)
        {
            state.ground = contact;

            switch (state.ground.collider.tag)
            {
                case "Vehicle":
                case "Platform":
                    Rigidbody groundBody = state.ground.collider.attachedRigidbody;
                    // Vehicles carry the rider only when their body has a WPathedVehicle.
                    // Otherwise the check succeeds without parenting and terrain keeps its old
                    // value.
                    if (state.ground.collider.tag == "Vehicle" && (groundBody == null || groundBody.GetComponent<WPathedVehicle>() == null))
                    {
                        return ret;
                    }
                    // Parenting only happens to unit-scale bodies that are not already the parent,
                    // and keeps the world position.
                    if (groundBody != null && groundBody.transform.localScale == Vector3.one && transform.parent != groundBody.transform)
                    {
                        transform.SetParent(groundBody.transform, true);
                    }
                    break;

                case "Terrain":
                    // terrain is set on "Terrain" ground and cleared on any other accepted ground,
                    // except on the early vehicle return.
                    terrain = true;
                    return ret;
            }

            terrain = false;
        }
        return ret;
    }

    /// <summary>
    /// Keeps the rider on the ground. On a hit it moves delta of the way to the hit point and
    /// removes velocity into the surface, and rollDown adds a downhill pull. On a miss it detaches,
    /// resets the ground normal and enters the air while keeping the damage family, so a lying
    /// rider becomes knocked-down falling (10000).
    /// </summary>
    private void GroundLerp(float padding = -1, float upTol = -1, float downTol = -1, float sideUpTol = -1, float sideDownTol = -1, float delta = 1, bool rollDown = false)
    {
        if (GroundCheck(padding, upTol, downTol, sideUpTol, sideDownTol, false, false))
        {
            Vector3 liftPoint = Vector3.Lerp(transform.position, state.ground.point, delta);
            Vector3 normForce = state.ground.normal * -Vector3.Dot(state.ground.normal, vel.raw);

            if (rollDown == true)
            {
                Vector3 flatY = WGameStuff.Flatten(state.ground.normal);
                // On level ground the flattened normal is zero, so there is no pull. The steeper
                // the ground, the closer the pull gets to straight down, scaled by gravity.
                normForce += Vector3.Lerp(Vector3.down, flatY, Mathf.Clamp01(state.ground.normal.y)) * state.properties.gravity;
            }
            
            ApplyForce(normForce, false);
            transform.position = liftPoint;

            if (transform.parent != null && state.ground.collider.isTrigger == false)
            {
                Deparent();
            }
        }
        else
        {
            Deparent();
            state.ground.normal = Vector3.up;
            int alt = 0;
            if (state.state >= s_Damage)
            {
                alt = s_Damage;
            }
            ChangeState(s_inAir, alt);
        }
    }

    /// <summary>
    /// Sphere cast along velocity on the "Grindable" layer only. Its radius and range are
    /// grindRadius minus grindTimer plus padding, starting that far above the trigger. A hit tagged
    /// "Grindable" starts a grind at once and returns true.
    /// </summary>
    private bool GrindCheck(float padding = 0)
    {
        bool ret = false;

        SphereCollider trigger = handling.misc.grind.trigger;
        float ext = grindRadius - grindTimer;
        ext += padding;
        Vector3 botPos = trigger.transform.position + (trigger.transform.up * ext);
        Vector3 direction = vel.dir;
        Debug.DrawLine(botPos, botPos + direction * ext, Color.cyan);
        Debug.DrawLine(botPos + (-trigger.transform.right * ext), botPos + (trigger.transform.right * ext), Color.cyan);

        RaycastHit contact;

        if (Physics.SphereCast(botPos, ext, direction, out contact, ext, LayerMask.GetMask("Grindable"), QueryTriggerInteraction.Ignore))
        {
            if (contact.collider.gameObject.tag == "Grindable")
            {
                Grind(contact.collider);
                ret = true;
            }
        }

        return ret;
    }

    private void OnCollisionEnter(Collision other)
    {
        // Contacts on the hurtbox never count as wall hits.
        if (other.contacts[0].thisCollider != anim.hitbox)
        {
            if (state.state == s_inAir)
            {
                // In the air, a collision with no ground under the rider is treated as a wall or a
                // ledge.
                if (GroundCheck(-1, -1, -1, -1, -1, false, true) == false) // patch if grabbing floor corner
                {
                    GeomCol(other);
                }
            }
        }
    }

    /// <summary>
    /// Lands from a collision contact on a landable layer whose normal has a rider-space y above
    /// collisionLandThreshold. An airborne rider lands with a snap, and a knocked-down faller
    /// crash-lands. Any qualifying contact returns true, even with no state change.
    /// </summary>
    private bool LandCheck(ContactPoint point)
    {
        if (WGameStuff.IsInLayerMask(point.otherCollider.gameObject.layer, handling.misc.landableLayers))
        {
            if (transform.InverseTransformVector(point.normal).y > handling.misc.ground.collisionLandThreshold)
            {
                state.ground.point = point.point;
                state.ground.normal = point.normal;
                if (state.state == s_inAir)
                {
                    Land(false, true);
                }
                else if(state.state == s_Damage)
                {
                    CrashLand();
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Wall and ledge response outside damage states. A half-radius sphere cast along flat travel
    /// looks for the obstacle. A hit below the lower hemisphere centre of the body is a ledge to
    /// vault, and a near-vertical surface with no rail nearby starts a wallride check. With nothing
    /// ahead, a short cast from the grind trigger toward the contact still tries a vault.
    /// </summary>
    private void GeomCol(Collision other)
    {
        if (state.state < s_Damage)
        {
            Vector3 flatPos = WGameStuff.Flatten(other.contacts[0].point - handling.body.transform.position);
            if (Physics.SphereCast(handling.body.transform.position, handling.body.radius * 0.5f, flat.dir, out RaycastHit hit, (handling.body.radius * 1.5f), handling.misc.wallride.canWallride))
            {
                // Centre of the body's lower hemisphere.
                Vector3 bottom = handling.body.transform.position - handling.body.transform.up * (handling.body.height * 0.5f - handling.body.radius);
                if (hit.point.y < bottom.y)
                {
                    VaultCheck(hit);
                }
                else if (Mathf.Abs(hit.normal.y) * 90 <= handling.misc.wallride.tolerance.x && GrindCheck(0) == false)
                {
                    // Near-vertical test: a normal.y of 0.1 gives 9, which passes a tolerance.x of
                    // 10.
                    WallrideCheck(hit);
                }
            }
            else
            {
                if (Physics.SphereCast(handling.misc.grind.trigger.transform.position, handling.body.radius * 0.75f, flatPos, out RaycastHit thit, 0.25f, handling.misc.wallride.canWallride))
                {
                    VaultCheck(thit);
                }
            }
        }
    }

    /// <summary>
    /// Every contact tick tries to land; contacts that do not land throw dust scaled by falling
    /// speed.
    /// </summary>
    private void OnCollisionStay(Collision other)
    {
        if (LandCheck(other.contacts[0]) == false)
        {
            anim.Dust(other.contacts[0].point, Mathf.Clamp01(-gVel.raw.y), gVel.dir);
        }
    }

    /// <summary>
    /// Vaults only if a cast from the body toward the contact finds nothing within 0.5, meaning the
    /// obstacle is low enough to clear.
    /// </summary>
    private void VaultCheck(RaycastHit contact)
    {
        Vector3 flatPos = WGameStuff.Flatten(contact.point - handling.body.transform.position);
        if (Physics.SphereCast(handling.body.transform.position, handling.body.radius * 0.75f, flatPos, out RaycastHit thit, 0.5f, handling.misc.wallride.canWallride) == false)
        {
            Vault(contact);
        }
    }

    /// <summary>
    /// Never wallrides near vert. It needs no steep fall (vertical velocity of at least
    /// -tolerance.y) and enough flat speed; otherwise it tries a vault instead.
    /// </summary>
    private void WallrideCheck(RaycastHit contact)
    {
        if (vert == false && vertAir == false)
        {
            if (gVel.raw.y >= -handling.misc.wallride.tolerance.y && rFlat.speed >= handling.misc.wallride.minSpeed)
            {
                Wallride(contact.point, contact.normal);
            }
            else
            {
                VaultCheck(contact);
            }
        }
    }

    #endregion

    #region "Actions"

    /// <summary>
    /// Bounces the rider off a surface. It reflects 75% of the incoming velocity, adds half that
    /// magnitude upward and a small random sideways part, and replaces velocity. Example: Damage
    /// passes forward 40 against -forward, giving 30 backward plus 15 up. A knockdown enters the
    /// damage state with base 0 (10000), invulnerable and unable to interact; otherwise the rider
    /// returns to plain air with no state triggers.
    /// </summary>
    private void Crash(Vector3 vel, Vector3 normal, bool knockdown = false)
    {
        Hitbox(false, true, false);
        Vector3 reflect = Vector3.Reflect(vel, normal) * 0.75f;
        reflect += transform.up * reflect.magnitude * 0.5f;
        reflect += transform.right * UnityEngine.Random.Range(-0.2f, 0.2f);
        ApplyForce(reflect, true);
        state.trickTimer = 0f;
        Action("Grind/Done", -1f);
        if (knockdown == true)
        {
            state.jumpLandTimer = 0.25f;
            ChangeState(-1, s_Damage);
            Action("Crash/Knockdown", -1f);
            anim.Emote("Damage", -2f, true);

            state.invulnerable = true;
            state.canInteract = false;
        }
        else
        {
            ChangeState(-1, s_inAir);
            Action("Crash/Crash", 1);
            anim.Emote("Damage", 0f, true);
        }
        sound.Stop(sound.sources.footL);
        sound.Stop(sound.sources.footR);
        sound.Play(sound.s_bonk, sound.sources.body);
        state.ground.normal = Vector3.up;
    }

    /// <summary>
    /// Ends a knockdown fall. It stops the body, lowers dash by gainFactor times its value (clamped
    /// at 0), plays the crash-land action and emote, starts the timed get-up, and sets the state to
    /// 10100 (lying). Players end the combo as a crash, so nothing is paid out or healed. The rider
    /// is placed on the ground point, facing its forward projected onto the ground.
    /// </summary>
    private void CrashLand()
    {
        ApplyForce(Vector3.zero, true);
        state.trickTimer = handling.misc.air.bailThreshold.y;
        DashIncrement(-state.dash);
        Action("Crash/Land", handling.misc.crashLandTime);
        anim.Emote("Damage", handling.misc.crashLandTime, true);
        system.StartCoroutine(CrashLand(handling.misc.crashLandTime));
        ChangeState(s_onGround, s_Damage);
        if (state.ai == false)
        {
            system.Land(false);
            EndCombo(true);
        }
        Vector3 land = Vector3.ProjectOnPlane(transform.forward, state.ground.normal).normalized;
        // If the projection comes out vertical, the last flat travel direction is used instead.
        if (Mathf.Abs(land.y) >= 1)
        {
            land = rFlat.lDir * Mathf.Sign(land.y);
        }
        transform.position = state.ground.point;
        targetRot = Quaternion.LookRotation(land);
        sound.Play(sound.s_thud, sound.sources.body);
        camOrbit.position = selfOrbit.position;
    }

    /// <summary>
    /// Only acts if the rider is still in a damage state. After the wait, a living rider stands up
    /// into the ground state with a fresh invulnerability run, while a dead one stays down.
    /// </summary>
    private IEnumerator CrashLand(float seconds)
    {
        if (state.state >= s_Damage)
        {
            anim.Emote("Damage", seconds, true);
            yield return new WaitForSeconds(seconds);
            if (state.health > 0)
            {
                ChangeState(s_onGround);
                invulRun = system.StartCoroutine(Invul(true));
                state.canInteract = true;
            }
        }
    }

    private void Vault(RaycastHit contact)
    {
        // Proceeds only when fakie and turnLand agree, both false or both true, and skips while
        // already vaulting. Any pending landing turn is done first; then the rider pops up by 35
        // plus 1/60 of flat velocity and the vault coroutine runs.
        if ((state.fakie ^ turnLand) == false)  // not fakie xnor not turning
        {
            if (state.state != s_Vault)
            {
                if (turnLand == true)
                {
                    TurnLand(false);
                }
                ApplyForce((transform.up * 35f) + (flat.raw / 60f), true);
                system.StartCoroutine(Vault(0.5f, -contact.normal));
                Action("Vault", 0.5f);
                sound.Stop(sound.sources.footL);
                sound.Stop(sound.sources.footR);
            }
        }
    }

    /// <summary>
    /// The vault state is 0 + 350. The body collider grows from nothing back to full size over the
    /// duration, while the force into the wall is added every fixed step. Example: with seconds
    /// 0.5, at t 0.25 the radius and height are half. Afterwards the rider is in plain air with no
    /// triggers.
    /// </summary>
    private IEnumerator Vault(float seconds, Vector3 force)
    {
        ChangeState(s_inAir, s_Vault);
        Vector2 colBase = new Vector2(handling.body.radius, handling.body.height);
        float t = 0f;
        while (t < seconds)
        {

            handling.body.radius = colBase.x * (t / seconds);
            handling.body.height = colBase.y * (t / seconds);
            ApplyForce(force, false);
            yield return new WaitForFixedUpdate();
            t += Time.fixedDeltaTime;
        }
        handling.body.radius = colBase.x;
        handling.body.height = colBase.y;
        ChangeState(-1, s_inAir);
    }

    /// <summary>
    /// Ignored while already grinding or when the collider has no waypoint.
    /// </summary>
    private void Grind(Collider other)
    {
        if (state.state != s_onRail)
        {
            GrindableWaypoint waypoint = other.gameObject.GetComponent<GrindableWaypoint>();
            if (waypoint != null)
            {
                Grind(waypoint);
            }
        }
    }

    /// <summary>
    /// Attaches the rider to a rail segment. It clears the vert flags, picks a random grind trick
    /// with a prefix taken from the landing turn or fakie, snaps the rider onto the rail line and
    /// chooses the travel direction. It then replaces velocity with grind speed plus a boost, adds
    /// dash, and counts the grind in the combo.
    /// </summary>
    private void Grind(GrindableWaypoint waypoint)
    {
        Hitbox(false, true, false);
        vert = false;
        vertAir = false;
        state.currentRail = waypoint;

        ActionCancel();

        string add = "";
        // TurnLand flips fakie here because the rider is not in the ground state, so the prefix
        // reads the new facing.
        if (turnLand == true)
        {
            TurnLand(false);
            if (state.fakie == false)
            {
                add = WRiderTrickControl.p_halfCab;
            }
            else
            {
                add = WRiderTrickControl.p_alleyOop;
            }
        }
        else if (state.fakie == true)
        {
            add = WRiderTrickControl.p_zerospin;
        }
        int trickNum = UnityEngine.Random.Range(0, handling.tricks.grinds.Length);
        trickControl.Grind(handling.tricks.grinds[trickNum], trickNum, add, state.ai);
        sound.Grind(waypoint, handling.tricks.grinds[trickNum].footing, true);
        anim.Grind(true);
        ChangeState(s_onRail);

        // setting position

        Transform pointTransform = waypoint.transform;
        // The position along the rail is the rider's offset projected on the segment's forward,
        // kept 0.01 inside each end, with the sideways and vertical offsets removed.
        Vector3 pos = pointTransform.InverseTransformVector(transform.position - pointTransform.position);
        pos.x = 0;
        pos.y = 0;
        pos.z = Mathf.Clamp(pos.z, 0.01f, waypoint.length - 0.01f);
        pos = pointTransform.position + pointTransform.TransformVector(pos);
        //direction
        Vector3 dir = pointTransform.forward;

        // slant is how steep the rail is.
        float slant = Mathf.Abs(dir.y);
        float alignment = Mathf.Sign(Vector3.Dot(dir, gVel.dir));
        // A bias of magnitude 1 or more fixes the direction outright; a smaller bias is added to
        // the travel sign and clamped.
        if(Mathf.Abs(waypoint.bias) >= 1f)
        {
            alignment = waypoint.bias;
        }
        else
        {
            alignment = Mathf.Clamp(alignment + waypoint.bias, -1f, 1f);
        }
        // On steep rails (|y| above 0.6) facing follows the travel alignment; on flatter ones it
        // follows the way the rider already faces.
        if (slant > 0.6f)
        {
            grindDir = alignment;
        }
        else
        {
            grindDir = Mathf.Sign(Vector3.Dot(dir, transform.forward));
        }
        dir *= alignment;

        transform.position = pos;
        state.jumpLandTimer = 1f;

        targetRot = Quaternion.LookRotation(dir, pointTransform.up);

        // The boost is full from a standstill and fades to 0 at the speed cap.
        float boost = Mathf.Lerp(handling.misc.grind.boost, 0, gVel.speed / state.properties.speedCap);
        ApplyPhysics(handling.physics.grind);
        // Entry speed is the current speed scaled by the grind speed factor and clamped to the
        // grind cap.
        float speed = Mathf.Clamp(gVel.speed * handling.physics.Speed(handling.physics.grind), 0, handling.physics.SpeedCap(handling.physics.grind));
        ApplyForce(dir * (speed + boost), true);

        DashIncrement(handling.misc.dash.grind.increment);
        ThrowMooks();

        state.inCombo = true;
        state.comboScore += system.scoring.pointValues.grind;
    }

    /// <summary>
    /// Per-tick rail physics. Velocity off the rail line is removed, gravity along the slope is
    /// applied, dash grows with speed, and sparks play. Passing an end moves the rider to the
    /// linked segment or drops it into the air; otherwise the rotation is blended across segment
    /// joints.
    /// </summary>
    private void GrindUpdate()
    {
        GrindableWaypoint wp = state.currentRail;
        // Position along the current segment, with 0 at its start.
        float position = wp.transform.InverseTransformVector(transform.position - wp.transform.position).z;
        Transform wayTransform = wp.transform;

        float slant = Vector3.Dot(wayTransform.forward, Vector3.up);
        // railVel keeps only the sideways and vertical parts relative to the rail, which the next
        // force removes.
        Vector3 railVel = wayTransform.InverseTransformVector(vel.raw);
        railVel.z = 0f;
        railVel = wayTransform.TransformVector(railVel);
        // slant is the vertical part of the rail's forward, and the force pulls back down an
        // upward rail. Example: slant 0.5 with grind gravity 20 gives 5 per unit of the rail's
        // gravity value.
        float gForce = slant * (handling.physics.Gravity(handling.physics.grind) * 0.5f) * state.currentRail.gravity;
        ApplyForce(-(railVel + (wayTransform.forward * gForce)), false);
        float grindFlatten = handling.physics.NormByCap(gVel.speed, handling.physics.grind);
        DashGain(Mathf.Clamp01(grindFlatten) * handling.misc.dash.grind.gain);

        if (action != 0)
        {
            anim.Spark(gVel.speed, vel.dir, handling.physics.SpeedCap(handling.physics.grind), false);
        }
        else
        {
            anim.Grind(gVel.speed, vel.dir, handling.physics.SpeedCap(handling.physics.grind));
        }

        // The break ends each loop after one pass, so at most one segment is crossed per tick.
        if (position > wp.length)
        {
            while (position > wp.length)
            {
                position -= wp.length;

                if (wp.next == null)
                {
                    // exit crossing the end
                    float exitSpeed = handling.misc.grind.minExitSpeed;
                    // Exiting at the far end, the push toward minExitSpeed shrinks as speed
                    // approaches it and is zero above it. grindTimer 1 blocks an immediate regrab.
                    Vector3 modGForce = state.currentRail.transform.forward * exitSpeed * (1 - Mathf.Clamp01(gVel.speed / exitSpeed));
                    ApplyForce(modGForce, false);
                    grindTimer = 1f;
                    anim.Grind(false);
                    ChangeState(s_inAir);
                    state.currentRail = null;
                }
                else
                {
                    // The grind sound changes material only when the next segment's material
                    // differs.
                    if (wp.next.material != state.currentRail.material)
                    {
                        sound.GrindMaterialChange(wp.next, anim.footing, true);
                    }
                    state.currentRail = wp.next;
                    wp = state.currentRail;
                    position = wp.transform.InverseTransformVector(transform.position - wp.transform.position).z;
                    position = Mathf.Clamp(position, 0f, wp.length);
                    // The rider is placed on the new segment, and velocity is replaced along it at
                    // the current speed.
                    transform.position = wp.transform.position + wp.transform.forward * position;
                    ApplyForce(wp.transform.forward * gVel.speed, true);
                }
                break;
            }
        }
        else if (position < 0f)
        {
            while (position < 0f)
            {
                position += state.currentRail.length;

                if (wp.previous == null)
                {
                    // Leaving past the start uses a fixed exit speed of 10 instead of
                    // minExitSpeed.
                    Vector3 modGForce = state.currentRail.transform.forward * 10 * (1 - Mathf.Clamp01(gVel.speed / 10));
                    ApplyForce(-modGForce, false);
                    grindTimer = 1f;
                    anim.Grind(false);
                    ChangeState(s_inAir);
                    state.currentRail = null;
                }
                else
                {
                    if (wp.previous.material != state.currentRail.material)
                    {
                        sound.GrindMaterialChange(wp.previous, anim.footing, true);
                    }
                    state.currentRail = wp.previous;
                    wp = state.currentRail;
                    position = wp.transform.InverseTransformVector(transform.position - wp.transform.position).z;
                    position = Mathf.Clamp(position, 0f, wp.length);
                    transform.position = wp.transform.position + wp.transform.forward * position;
                    ApplyForce(-wp.transform.forward * gVel.speed, true);
                }
                break;
            }
        }

        // Once off the rail, the blending below is skipped.
        if(state.state == s_inAir) // if doing that, no tricks
        {
            grindTimer = 1f;
            return;
        }

        Vector3 desiredForward = state.currentRail.transform.forward;
        Vector3 desiredUp = state.currentRail.transform.up;

        // The last 30% of a segment blends toward the next one, and the first 30% blends from the
        // previous one, each reaching halfway at the joint. Example: length 10 gives a zone of 3;
        // at 10 the blend is 0.5, at 1.5 on the next segment it is fully the new direction, and
        // since Lerp clamps, before 8.5 it stays 0.
        float transitionBoth = wp.length * 0.3f;
        if(position > wp.length - transitionBoth && wp.next != null)
        {
            GrindableWaypoint nw = wp.next;
            float lerpWeight = (position - (wp.length - transitionBoth)) / transitionBoth;
            desiredForward = Vector3.Lerp(wp.transform.forward, nw.transform.forward, lerpWeight - 0.5f);
            desiredUp = Vector3.Lerp(wp.transform.up, nw.transform.up, lerpWeight - 0.5f);
        }
        else if(position < transitionBoth && wp.previous != null)
        {
            Component pw = wp.previous;
            float lerpWeight = position / transitionBoth;
            desiredForward = Vector3.Lerp(pw.transform.forward, wp.transform.forward, lerpWeight + 0.5f);
            desiredUp = Vector3.Lerp(pw.transform.up, wp.transform.up, lerpWeight + 0.5f);
        }

        targetRot = Quaternion.LookRotation(desiredForward * grindDir, desiredUp);
    }

    /// <summary>
    /// Changes velocity directly, not as a physics force, and only while constraints are the moving
    /// set. replace sets velocity outright; otherwise the force is added. Frozen states such as
    /// tagging and petting ignore every call.
    /// </summary>
    public void ApplyForce(Vector3 force, bool replace = false)
    {
        if (rigidBody.constraints == handling.misc.moving)
        {
            if (replace == true)
            {
                rigidBody.velocity = force;
            }
            else
            {
                rigidBody.velocity += force;
            }
        }
    }

    public void StorePosRot()
    {
        storedPos = transform.position;
        storedRot = transform.rotation;
    }

    /// <summary>
    /// Puts the rider back at the stored pose, moves the camera by the same amount so its offset is
    /// unchanged, and stops the body.
    /// </summary>
    public void RestorePosRot()
    {
        Vector3 diff = cam.transform.position - transform.position;
        cam.movement.targetPos = storedPos + diff;
        cam.transform.position = storedPos + diff;
        transform.position = storedPos;
        
        targetRot = storedRot;
        transform.rotation = storedRot;
        ApplyForce(Vector3.zero, true);
    }

    /// <summary>
    /// A grinding rider is dropped to air by setting the state field directly, without animator
    /// triggers.
    /// </summary>
    public void Teleport(Vector3 to)
    {
        if (state.state == s_onRail)
        {
            state.state = s_inAir;
        }
        transform.position = to;
        CamOrbit.Teleport(cam, to, transform.rotation, false);
        ApplyForce(Vector3.zero, true);
    }

    /// <summary>
    /// Sets the target and current rotation together so the physics ease has nothing left to turn,
    /// and moves the camera to match.
    /// </summary>
    public void Rotate(Quaternion rot)
    {
        targetRot = rot;
        transform.rotation = rot;
        CamOrbit.Teleport(cam, transform.position, transform.rotation, false);
    }

    /// <summary>
    /// In fakie the camera centres behind the rider's back.
    /// </summary>
    private void CenterCamera()
    {
        Vector3 facing = transform.forward;
        if (state.fakie == true)
        {
            facing = -transform.forward;
        }
        cam.orbit.Center(facing);
    }

    /// <summary>
    /// Opens a dash window of the given seconds when the rider is on the ground, dash-capable and
    /// not fakie. On the ground in any other case it closes the window; off the ground it leaves it
    /// unchanged.
    /// </summary>
    public void DashWindow(float seconds)
    {
        if (state.state == s_onGround)
        {
            if (canDash == true)
            {
                if (state.fakie == false)
                {
                    state.canDash = seconds;
                }
                else
                {
                    state.canDash = 0f;
                }
            }
            else
            {
                state.canDash = 0f;
            }
        }
    }

    /// <summary>
    /// Completes a 180. It cancels the action layer at once, rotates instantly about the rider's up
    /// and sets jumpLandTimer to 1. Fakie flips only when not on the ground; Land calls this after
    /// entering the ground state, so there fakie is left to the snap logic in the physics step.
    /// Plain turns score a 180 or half-cab trick for players.
    /// </summary>
    private void TurnLand(bool plain = false)
    {
        ActionCancel(true);
        state.jumpLandTimer = 1f;
        transform.Rotate(Vector3.up * 180f);
        anim.EaseOutLerp("Air/Air", 0f, 1f);
        if (state.state != s_onGround)
        { // copes with not being inAir just in case
            state.fakie = !state.fakie;
        }
        if (state.ai == false)
        {
            if (plain == true)
            {
                if (state.fakie == false)
                {
                    system.Trick(system.universalTricks[system.utr_180], WRiderTrickControl.p_180, true);
                }
                else
                {
                    system.Trick(system.universalTricks[system.utr_180], WRiderTrickControl.p_halfCab, true);
                }
            }
        }
    }

    /// <summary>
    /// Old-scheme turn: an evade when grounded, facing forward, off stairs, fast enough with dash
    /// and with no action running; otherwise a half-height turn jump.
    /// </summary>
    private void TurnOld()
    {
        bool evadeCheck = false;
        if(state.state == s_onGround && state.fakie == false && stairs == false && SpecialCheck() == true && action == 0f)
        {
            evadeCheck = true;
        }
        if(evadeCheck == true)
        {
            Evade();
        }
        else
        {
            GroundJump(true);
        }
    }

    /// <summary>
    /// New-scheme turn: the same evade test, then a turn jump off rails or walls, or a ground turn
    /// on the ground if none is already running.
    /// </summary>
    private void Turn()
    {
        bool evadeCheck = false;
        if (state.state == s_onGround && state.fakie == false && stairs == false && SpecialCheck() == true && action == 0f)
        {
            evadeCheck = true;
        }
        if (evadeCheck == true)
        {
            Evade();
        }
        else
        {
            if(state.state != s_onGround)
            {
                GroundJump(true);
            }
            else
            {
                if (state.turnTimer == 0)
                {
                    GroundTurn();
                }
            }
        }
    }

    /// <summary>
    /// Dust lasts for the turn's duration; turnTimer 1 makes the physics step rotate the rider
    /// round as it counts down.
    /// </summary>
    private void GroundTurn()
    {
        DustOverSeconds(handling.misc.ground.turnTime, 0);
        state.turnTimer = 1f;
    }

    /// <summary>
    /// Each press flips whether the rider will turn on landing.
    /// </summary>
    private void AirTurn()
    {
        turnLand = !turnLand;
    }

    public void Evade()
    {
        Action("Evade", 0.35f, false);
    }

    /// <summary>
    /// Crouching swaps the head and body colliders for the crouch collider and disables the
    /// hurtbox.
    /// </summary>
    public void Crouch(bool crouch)
    {
        Hitbox(!crouch, !crouch, crouch, !crouch);
        state.crouch = crouch;
    }

    public void Hitbox(bool head, bool body, bool crouch, bool hurtbox = true)
    {
        handling.head.enabled = head;
        handling.body.enabled = body;
        handling.crouch.enabled = crouch;
        anim.hitbox.enabled = hurtbox;
    }

    /// <summary>
    /// Adds gainFactor × strength, clamped to [0, dashCap]; cappedDash is its 0..1 version.
    /// Example: gainFactor 1, dash 0.8 and strength 0.5 give 1.3, capped to 1. Every call closes
    /// the dash window, and sparked dashes also play spark and sound and set dashAction.
    /// </summary>
    public void DashIncrement(float strength, bool sparks = false, bool landing = false)
    {
        state.dash += handling.misc.dash.gainFactor * strength;
        state.dash = Mathf.Clamp(state.dash, 0f, handling.misc.dash.dashCap);
        state.cappedDash = Mathf.Clamp01(state.dash);
        if (sparks == true)
        {
            anim.DashSparks();
            if (landing == true)
            {
                anim.Spark(0);
            }
            else
            {
                anim.Spark(anim.stride);
            }
            sound.Play(sound.s_dash, sound.sources.body);
            dashAction = 1f;
        }
        state.canDash = 0f;
    }

    private void DashGain(float gain)
    {
        // Per-tick gain divided by 60, so a gain of 1 spread over sixty calls matches one
        // increment of 1. It also closes the window.
        state.dash += handling.misc.dash.gainFactor * gain / 60f;
        state.dash = Mathf.Clamp(state.dash, 0f, handling.misc.dash.dashCap);
        state.cappedDash = Mathf.Clamp01(state.dash);
        state.canDash = 0f;
    }

    /// <summary>
    /// Zero or negative decay does nothing; otherwise dash counts down with rate 1/decay.
    /// </summary>
    private void DashDecay(float decay)
    {
        if (decay > 0)
        {
            state.dash = WGameStuff.Countdown(state.dash, 1 / decay);
            state.cappedDash = Mathf.Clamp01(state.dash);
        }
    }

    /// <summary>
    /// A trick is allowed while the clock is below the first bail threshold, and also at -1 (no
    /// trick yet) whatever the threshold.
    /// </summary>
    private void TryTrick()
    {
        if (state.trickTimer < handling.misc.air.bailThreshold.x)
        {
            Trick(targetDir);
        }
        else if(state.trickTimer == -1)
        {
            Trick(targetDir);
        }
    }

    /// <summary>
    /// New-scheme air trick, allowed only when TrickCheck gives 1 or -1. A special needs
    /// canSpecial, check 1 (a trick already running in the safe window) and speed times dash above
    /// 0.9, and it sets dash to 1. A flip needs speed times dash above 0.5; anything else is a
    /// grab. Each adds its scoring tier for players and sets the trick clock, then a force of input
    /// times trickForce.x times rRide, plus the vertical pop, is added.
    /// </summary>
    private void Trick(Vector3 force)
    {
        WRiderAirTrick trick = null;
        int num = 0;

        Vector3 jForce = Vector3.zero;

        int check = TrickCheck();

        ActionCancel("Jump");

            if (Mathf.Abs(check) == 1) // failsafe
            {
                if (canSpecial == true && check == 1 && SpecialCheck(0.9f) == true)
                {
                    jForce += Vector3.up * handling.misc.air.trickForce.y;
                    state.dash = 1f;
                    trick = handling.tricks.special;
                    trickControl.length = 1f;
                    trickControl.grab = false;
                    if (state.ai == false)
                    {
                        state.comboScore += system.scoring.pointValues.airTrick3;
                    }
                    Action("Trick/Special", 0.6f);
                    anim.Emote("Trick", 1f, false);
                    sound.voice.Voice(sound.voice.bigAir);
                    state.trickTimer = 1f;
                    canSpecial = false;
                }
                else if (SpecialCheck(0.5f) == true)
                {
                    jForce += Vector3.up * (handling.misc.air.trickForce.y * 0.5f);
                    DashIncrement(handling.misc.dash.air.increment);
                    ActionCancel("Trick/Trick");
                    num = UnityEngine.Random.Range(0, handling.tricks.flips.Length);
                    trick = handling.tricks.flips[num];
                    trickControl.length = 1f;
                    trickControl.grab = false;
                    if (state.ai == false)
                    {
                        state.comboScore += system.scoring.pointValues.airTrick2;
                    }
                    Action("Trick/360 Trick", 0.7f);
                    anim.Emote("Trick", 1f, false);
                    if (sound.voice.source.isPlaying == false)
                    {
                        sound.voice.Voice(sound.voice.trick);
                    }
                    state.trickTimer = 1f;
                }
                else
                {
                    num = UnityEngine.Random.Range(0, handling.tricks.grabs.Length);
                    trick = handling.tricks.grabs[num];
                    DashIncrement(handling.misc.dash.air.increment * 0.5f);
                    Action("Trick/Trick");
                    trickControl.length = handling.misc.air.grabTimeFactor;
                    trickControl.grab = true;
                    if (state.ai == false)
                    {
                        state.comboScore += system.scoring.pointValues.airTrick1;
                    }
                    // Grabs start above 1.01, so TrickCheck reads 3 during them; grabTimeFactor
                    // 0.4 gives 1.61.
                    state.trickTimer = 1.01f + (1 - trickControl.length);
                    jForce += Vector3.up * handling.misc.air.trickForce.y;
                }
            }
        
        if (trick != null)
        {
            state.inCombo = true;
            string variation = "";
            if (state.fakie == true)
            {
                variation = WRiderTrickControl.p_fakie;
            }
            trickControl.Trick(trick, num, variation, state.ai);
            Vector3 tForce = force * handling.misc.air.trickForce.x * rRide + jForce;
            ApplyForce(tForce);
        }
    }

    /// <summary>
    /// Old-scheme air trick. With turn held, it does a special when called with special and
    /// canSpecial and the checks pass, or a flip during a grab (check 3) when fast enough. Without
    /// turn, it grabs in check 1 or -1, or panics when pressed in the risky window (2) or mid-grab
    /// (3). Specials also set specialTrickTimer for the trail.
    /// </summary>
    private void TrickOld(Vector3 force, bool special = false)
    {
        WRiderAirTrick trick = null;
        int num = 0;
        bool panic = false;
        Vector3 jForce = Vector3.zero;

        int check = TrickCheck();

        ActionCancel("Jump");
        if (vinput.turn.isDown == true)
        {
            if (special == true && canSpecial == true)
            {
                if (check == 1 && SpecialCheck(0.9f) == true)
                {
                    jForce += Vector3.up * handling.misc.air.trickForce.y;
                    state.dash = 1f;
                    trick = handling.tricks.special;
                    trickControl.length = 1f;
                    trickControl.grab = false;
                    if (state.ai == false)
                    {
                        state.comboScore += system.scoring.pointValues.airTrick3;
                    }
                    Action("Trick/Special", 0.6f);
                    anim.Emote("Trick", 1f, false);
                    sound.voice.Voice(sound.voice.bigAir);
                    state.trickTimer = 1f;
                    specialTrickTimer = 1;
                    canSpecial = false;
                }
            }
            else if (check == 3 && SpecialCheck() == true)
            {
                jForce += Vector3.up * (handling.misc.air.trickForce.y * 0.5f);
                DashIncrement(handling.misc.dash.air.increment);
                ActionCancel("Trick/Trick");
                num = UnityEngine.Random.Range(0, handling.tricks.flips.Length);
                trick = handling.tricks.flips[num];
                trickControl.length = 1f;
                trickControl.grab = false;
                if (state.ai == false)
                {
                    state.comboScore += system.scoring.pointValues.airTrick2;
                }
                Action("Trick/360 Trick", 0.7f);
                anim.Emote("Trick", 1f, false);
                if (sound.voice.source.isPlaying == false)
                {
                    sound.voice.Voice(sound.voice.trick);
                }
                state.trickTimer = 1f;
            }
        }
        else if (Mathf.Abs(check) == 1) // failsafe
        {
            num = UnityEngine.Random.Range(0, handling.tricks.grabs.Length);
            trick = handling.tricks.grabs[num];
            DashIncrement(handling.misc.dash.air.increment * 0.5f);
            Action("Trick/Trick");
            trickControl.length = handling.misc.air.grabTimeFactor;
            trickControl.grab = true;
            if (state.ai == false)
            {
                state.comboScore += system.scoring.pointValues.airTrick1;
            }
            state.trickTimer = 1.01f + (1 - trickControl.length);
            jForce += Vector3.up * handling.misc.air.trickForce.y;
        }
        else
        {
            panic = check == 2 || check == 3;
        }
        if (panic == true)
        {
            Panic();
        }
        else if (trick != null)
        {
            state.inCombo = true;
            string variation = "";
            if (state.fakie == true)
            {
                variation = WRiderTrickControl.p_fakie;
            }
            trickControl.Trick(trick, num, variation, state.ai);
            Vector3 tForce = force * handling.misc.air.trickForce.x * rRide + jForce;
            ApplyForce(tForce);
        }
    }

    /// <summary>
    /// Classifies the trick clock. Example with thresholds (0.7, 0.2): 1.3 gives 3 (grab), 0.9
    /// gives 2, 0.5 gives 1, 0.1 gives 0, and -1 gives -1 and also clears the grab flag.
    /// </summary>
    private int TrickCheck()
    {
        int ret = 0;

        float timer = state.trickTimer;
        Vector2 thresh = handling.misc.air.bailThreshold;
        if (timer >= 1.01f)
        {
            ret = 3;
        }
        else if (timer > thresh.y)
        {
            if (timer > thresh.x)
            {
                ret = 2;
            }
            else
            {
                ret = 1;
            }
        }
        else if (timer == -1f)
        {
            ret = -1;
            trickControl.grab = false;
        }
        return ret;
    }

    private bool SpecialCheck(float threshold)
    {
        // Normalised speed times dash, compared with a threshold. Example: 0.8 with dash 1.2 gives
        // 0.96, which passes 0.9.
        return handling.physics.NormByCap(gVel.speed, handling.physics.dash) * state.dash > threshold;
    }

    private bool SpecialCheck()
    {
        // The default threshold is the dash trick threshold.
        return SpecialCheck(handling.misc.dash.trickThreshold);
    }

    /// <summary>
    /// Jump velocity is up (the rider's up if zero) times baseJump, plus horizontal travel turned
    /// toward the input. The turn weight is jumpInfluence × angle/180 × rRide, so full-tilt input
    /// opposite to travel redirects by the full influence. On steep vert ground the part along the
    /// flattened normal is removed, so the jump goes up the ramp.
    /// </summary>
    private Vector3 JumpForce(Vector3 up)
    {
        if(up == Vector3.zero)
        {
            up = transform.up;
        }
        Vector3 io = up * handling.misc.air.baseJump;
        float lerp = handling.misc.air.jumpInfluence * (Vector3.Angle(flat.raw, targetDir) / 180);
        io += Vector3.Lerp(rFlat.raw, targetDir * rFlat.speed, (lerp) * rRide);
        if (vert == true && Mathf.Abs(state.ground.normal.y) < handling.misc.ground.vertJumpThreshold)
        {
            Vector3 flatTerrain = WGameStuff.Flatten(state.ground.normal);
            io = Vector3.ProjectOnPlane(io, flatTerrain);
        }
        return io;
    }

    /// <summary>
    /// Enters the air with jump physics and replaces velocity with the given force; canSpecial
    /// allows one special this airtime. upright resets the ground normal to world up.
    /// </summary>
    private void Jump(Vector3 force, bool upright = true)
    {
        Crouch(false);
        Hitbox(false, true, false);
        ActionCancel();
        Action("Jump", 1f);
        anim.Emote("Jump", 1f, false);
        state.jumpLandTimer = 1f;
        anim.air = 1f;
        if (upright == true)
        {
            state.ground.normal = Vector3.up;
        }
        ChangeState(s_inAir);
        ApplyPhysics(handling.physics.jump);
        ApplyForce(force, true);
        anim.Spark();
        sound.Play(sound.s_jump);
        vert = false;
        canSpecial = true;
    }

    /// <summary>
    /// turning rotates the rider 180 before the jump and flips fakie. On steep vert ground the jump
    /// goes straight up and sets vertAir. A turn jump halves the up part and sets turnLand, so the
    /// landing finishes the 180. The jump position starts the combo distance.
    /// </summary>
    private void GroundJump(bool turnJump = false, bool turning = false)
    {
        Vector3 forceDir = transform.up;
        if(turning == true)
        {
            transform.Rotate(Vector3.up * 180f);
            state.fakie = !state.fakie;
        }
        vertAir = false;
        if (vert == true && Mathf.Abs(state.ground.normal.y) < handling.misc.ground.vertJumpThreshold)
        {
            forceDir = Vector3.up;
            vertAir = true;
        }
        else if (turnJump == true)
        {
            forceDir *= 0.5f;
            turnLand = true;
        }
        Vector3 jForce = JumpForce(forceDir);
        Jump(jForce, vert == false);
        state.comboStartPoint = transform.position;
        sound.voice.Voice(sound.voice.jump);
    }

    private void GrindJump()
    {
        anim.Grind(false);
        // grindTimer 1 keeps the rail from being regrabbed immediately.
        grindTimer = 1f;
        anim.air = 1f;
        anim.model.SetFloat("Grind/Grind", 0f);
        Jump(JumpForce(state.currentRail.transform.up));
        state.currentRail = null;
        sound.voice.Voice(sound.voice.jump);
    }

    /// <summary>
    /// Ends an airtime. teleport snaps position and rotation onto the ground hit. A knocked-down
    /// fall (10000) becomes a crash landing; otherwise the rider enters the ground state, may get a
    /// clean-landing dash bonus and completes any pending 180. silent skips the emote cancel, the
    /// landing timer and the sound. Players end the combo with payout.
    /// </summary>
    private void Land(bool silent = false, bool teleport = false)
    {
        Hitbox(true, true, false);
        ApplyPhysics(handling.physics.ground);
        ActionCancel();
        anim.Grind(false);
        if (teleport == true)
        {
            Vector3 terrainForw = Vector3.ProjectOnPlane(transform.forward, state.ground.normal);
            rigidBody.MoveRotation(Quaternion.LookRotation(terrainForw, state.ground.normal));
            rigidBody.MovePosition(state.ground.point);
            if (vertAir == true)
            {
                vertAir = false;
            }
        }
        if (state.state == s_Damage + s_inAir)
        {
            CrashLand();
        }
        else
        {
            ChangeState(s_onGround);
            // A clean landing needs the clock above x - y; with thresholds (0.7, 0.2) that is
            // above 0.5. A clock of -1 (no trick) never qualifies.
            if (state.trickTimer > (handling.misc.air.bailThreshold.x - handling.misc.air.bailThreshold.y))
            {
                DashIncrement(handling.misc.dash.cleanTrickBonus, true);
            }
            if (turnLand == true)
            {
                TurnLand(true);
            }
        }
        anim.air = 0;
        anim.model.SetFloat("Air/Air", 0f);
        if (silent == false)
        {
            anim.EmoteCancel();
            state.jumpLandTimer = 1f;
            sound.Play(sound.s_land, sound.sources.body);
        }
        sound.Stop(sound.sources.footL);
        sound.Stop(sound.sources.footR);
        if (state.ai == false)
        {
            system.Land(silent);
            EndCombo(false);
        }

        if (terrain == true)
        {
            anim.Dust(gVel.speed, gVel.raw);
        }
    }

    /// <summary>
    /// Starts or refreshes a wallride. The direction runs along the wall, signed by twice the flat
    /// travel plus input, and the speed is scaled and capped for wallriding, plus a boost, and
    /// replaces velocity. A new contact scores the trick, adds dash, sets the timer, starts the
    /// loops and fires the wall trigger. Hitting another face while already on the wall keeps the
    /// vertical speed and skips the triggers. Players add to the combo on every call.
    /// </summary>
    private void Wallride(Vector3 point, Vector3 normal)
    {
        Hitbox(false, true, false);

        string trickname = "";
        if (turnLand == true)
        {
            TurnLand(false);
            if (state.fakie == false)
            {
                trickname = WRiderTrickControl.p_halfCab;
            }
            else
            {
                trickname = WRiderTrickControl.p_alleyOop;
            }
        }
        else if (state.fakie == true)
        {
            trickname = WRiderTrickControl.p_fakie;
        }

        anim.Grind(false);
        ActionCancel();
        // The cross product of the flattened normal with up is horizontal and runs along the wall.
        Vector3 alongWall = Vector3.Cross(new Vector3(normal.x, 0f, normal.z).normalized, Vector3.up);
        alongWall *= Mathf.Sign(Vector3.Dot(((rFlat.dir * 2) + targetDir).normalized, alongWall));
        float speed = Mathf.Clamp(gVel.speed * handling.physics.Speed(handling.physics.wallride), 0, handling.physics.SpeedCap(handling.physics.wallride));
        Vector3 force = alongWall * (speed + handling.misc.wallride.boost);
        if (state.state == s_onWall)
        {
            if (state.slideHit.normal != normal)
            {
                force += Vector3.up * vel.raw.y;
            }
        }
        ApplyPhysics(handling.physics.wallride);
        ApplyForce(force, true);
        state.slideHit.point = point;
        state.slideHit.normal = normal;
        if (state.state != s_onWall)
        {
            if (state.ai == false)
            {
                system.Trick(system.universalTricks[system.utr_wallride], trickname, false);
            }
            DashIncrement(handling.misc.dash.wallride.increment);
            // The timer runs from 1 to 2, depending on dash.
            state.wallrideTimer = 1f + Mathf.Clamp01(state.dash);
            sound.Loop(sound.l_wallride, sound.sources.footL, false);
            sound.Loop(sound.l_wallride, sound.sources.footR, false);
            anim.Dust(point, gVel.speed, vel.dir);
            ChangeState(s_onWall);
        }
        else
        {
            // 0 + 300, with no animator triggers.
            ChangeState(-1, s_onWall);
        }
        if (state.ai == false)
        {
            state.inCombo = true;
            state.comboScore += system.scoring.pointValues.wallride;
        }
    }

    /// <summary>
    /// Pushes away from the wall by jumpKickback, plus a normal jump along the rider's up.
    /// </summary>
    private void WallJump()
    {
        Vector3 force = (state.slideHit.normal * handling.misc.wallride.jumpKickback);
        force += JumpForce(transform.up);
        Jump(force);
        sound.voice.Voice(sound.voice.jump);
    }

    /// <summary>
    /// Trick panic. The vertical velocity is cancelled, stopping a fall; on vert air the rider is
    /// instead pushed 10 into the ramp and vert air ends. The clock moves to the second threshold,
    /// and dash drops by 20% times gainFactor.
    /// </summary>
    private void Panic()
    {
        Vector3 popVector = Vector3.up * -vel.raw.y;
        if (vertAir == true)
        {
            popVector = -state.ground.normal * 10;
            state.ground.normal = Vector3.up;
            vertAir = false;
        }
        ApplyForce(popVector);
        state.trickTimer = handling.misc.air.bailThreshold.y;
        DashIncrement(-state.dash * 0.2f);
        Action("Trick/Cancel", 1f);
    }

    private void Bail()
    {
        // Dash drops by 80% times gainFactor and the rider is pushed against flat travel by half
        // the trick clock. Players end the combo as a landing, with payout.
        DashIncrement(-state.dash * 0.8f);
        ApplyForce(-rFlat.raw * state.trickTimer * 0.5f);
        Action("Trick/Bail");
        if (state.ai == false)
        {
            EndCombo(false);
        }
    }

    public void Deparent()
    {
        // World pose is kept and the scale is reset to one.
        transform.SetParent(null, true);
        transform.localScale = Vector3.one;
    }

    private void Drift(bool d)
    {
        state.drift = d;
        anim.model.SetBool("Bools/Drift", d);
    }

    /// <summary>
    /// Timed actions store 1 + time, so time 0 gives 1 and fades at once, while -1 holds. Example:
    /// Action("Evade", 0.35) stores 1.35. Random is rerolled on each call. direct plays the state
    /// on the Action layer; otherwise "Triggers/" + param is fired.
    /// </summary>
    private void Action(string param, float time = 0, bool direct = false)
    {
        if (time == -1)
        {
            action = -1f;
        }
        else
        {
            action = 1 + time;
        }
        anim.model.SetFloat("Random", UnityEngine.Random.Range(0f, 1f));
        if (direct == false)
        {
            anim.model.SetTrigger("Triggers/" + param);
        }
        else
        {
            anim.model.Play(param, anim.model.GetLayerIndex("Action"));
        }
    }

    /// <summary>
    /// Sets the state to base + modifier. A base of 0 or more fires its animator trigger and resets
    /// the other three; -1 fires nothing and uses base 0. Examples: (s_inAir, s_Damage) gives
    /// 10000, and (-1, s_onWall) gives 300 with no trigger. A base not listed in stringStates only
    /// resets triggers.
    /// </summary>
    private void ChangeState(int baseState, int modifier = 0)
    {
        if (baseState > -1)
        {
            for (int i = 0; i < stateStrings.Length; i++)
            {
                if (stateStrings[i] != "")
                {
                    if (baseState == stringStates[i])
                    {
                        anim.model.SetTrigger("Triggers/" + stateStrings[i]);
                    }
                    else
                    {
                        anim.model.ResetTrigger("Triggers/" + stateStrings[i]);
                    }
                }
            }
        }
        else
        {
            baseState = 0;
        }
        state.state = baseState + modifier;
    }

    private void Stairs(bool s)
    {
        // Only a change stops the body2 loop; entering stairs also resets both foot sources.
        if (s != stairs)
        {
            sound.Stop(sound.sources.body2);
            if (s == true)
            {
                sound.UpdateSource(sound.sources.footL, 1f, 1f, 1f);
                sound.UpdateSource(sound.sources.footR, 1f, 1f, 1f);
            }
        }

        stairs = s;
        anim.model.SetBool("Bools/Stairs", s);
    }

    private void ActionCancel(string param)
    {
        // Resets one trigger so an action that is still queued does not fire.
        anim.model.ResetTrigger("Triggers/" + param);
    }

    private void ActionCancel(bool killNow = false)
    {
        // Zeroes the action clock; killNow also drops animator layer 1 to zero weight at once.
        action = 0f;
        if (killNow == true)
        {
            anim.model.SetLayerWeight(1, 0);
        }
    }

    // actions start here

    public void Spotted()
    {
        sound.voice.Voice(sound.voice.spotted);
    }

    /// <summary>
    /// A crouching rider evades a grab and is not added. Otherwise the grabber is listed once, the
    /// rider takes crouchable damage and cannot interact. Releasing removes the grabber, points the
    /// eyes at the first remaining one and allows interaction again.
    /// </summary>
    public void Grabbed(bool grabbed, WMook byWhom)
    {
        if (grabbed == true)
        {
            if (state.crouch == true)
            {
                sound.voice.Voice(sound.voice.evade);
            }
            else
            {
                if (state.grabbedBy.Contains(byWhom) == false)
                {
                    state.grabbedBy.Add(byWhom);
                }
                Damage(10f, true);
                state.canInteract = false;
                sound.voice.Voice(sound.voice.caught);
            }
        }
        else
        {
            if (state.grabbedBy.Contains(byWhom) == true)
            {
                state.grabbedBy.Remove(byWhom);
            }
            if (state.grabbedBy.Count > 0)
            {
                anim.uveyes.overrideTarget = state.grabbedBy[0].transform;
            }
            else
            {
                anim.uveyes.overrideTarget = null;
            }

            state.canInteract = true;
        }
    }

    public void ThrowMooks()
    {
        // Each grabber gets ThrownOff, starting from the end of the list, and the list is then
        // emptied.
        if (state.grabbedBy.Count > 0)
        {
            for (int i = state.grabbedBy.Count - 1; i >= 0; i--)
            {
                state.grabbedBy[i].ThrownOff();
            }
            state.grabbedBy.Clear();
        }
    }

    /// <summary>
    /// A landing pays out and heals by score/500 × comboHealFactor, so 5000 points give 10 times
    /// the factor, and a score above 10000 also plays a voice line. A crash skips both. Either way
    /// the combo resets.
    /// </summary>
    public void EndCombo(bool crash = false)
    {
        if (crash == false)
        { // if land
            system.EndCombo(state.comboScore);
            Heal(state.comboScore / 500f * handling.misc.comboHealFactor);
            if (state.comboScore > 10000)
            {
                sound.voice.Voice(sound.voice.bigCombo);
            }
        }
        state.inCombo = false;
        state.comboScore = 0;
    }

    /// <summary>
    /// Blocked while invulnerable, and crouchable damage is also blocked while crouched. Tagging
    /// ends first. Health at or below 0 runs GameOver, but the rest of the method still runs. invul
    /// starts an invulnerability run, and knockdown crashes the rider backward.
    /// </summary>
    public void Damage(float damage, bool crouchable = true, bool knockdown = false, bool invul = true)
    {
        if (state.invulnerable == false)
        {
            if (crouchable == false || state.crouch == false)
            {
                if(state.state == s_Tagging)
                {
                    GraffitiLeave(state.currentSpot);
                }

                state.health -= damage;
                if (state.health <= 0)
                {
                    GameOver();
                }
                if (state.ai == false)
                {
                    system.Damage(state.health);
                }
                if (invul == true)
                {
                    invulRun = system.StartCoroutine(Invul(true));
                }
                anim.Emote("Damage", 0f, true);
                sound.voice.Voice(sound.voice.damage);
                if(knockdown == true)
                {
                    Crash(transform.forward * 40f, -transform.forward, true);
                }
            }
        }
    }

    public void Heal(float healthBonus)
    {
        // Clamped to [0, baseHealth] and reported to the system.
        state.health += healthBonus;
        state.health = Mathf.Clamp(state.health, 0, baseHealth);
        system.Heal(state.health);
    }

    /// <summary>The invulnerability run last started, which a new run stops.</summary>
    private Coroutine invulRun;

    /// <summary>
    /// Stops the previous run first. The new run's first steps execute inside StartCoroutine,
    /// before invulRun is reassigned, so invulRun still holds the old run at that point. seconds 0
    /// uses hitInvulTime.
    /// </summary>
    public IEnumerator Invul(bool flash = true, float seconds = 0)
    {
        if (invulRun != null) system.StopCoroutine(invulRun);
        if (seconds == 0)
        {
            seconds = handling.misc.hitInvulTime;
        }
        state.invulnerable = true;
        anim.Shade(new Color(0.8f, 0.1f, 0.1f, 0.75f), true);
        yield return new WaitForSeconds(seconds);
        state.invulnerable = false;
        anim.Shade(anim.baseShade, false);
    }

    public void EnableInvul(bool enable)
    {
        // Sets the flag with no timer and returns the shading to normal.
        state.invulnerable = enable;
        anim.Shade(anim.baseShade, false);
    }

    public void GameOver()
    {
        // Grabbers are thrown off, then comes a knockdown crash and the death animation, and for
        // players the system is told.
        ThrowMooks();
        Action("Dead");
        Crash(transform.forward * 20f, -transform.forward, true);
        anim.Die();
        if (state.ai == false)
        {
            system.Die();
        }
    }

    public void Respawn(WQuatadexStartPoint respawnPoint)
    {
        // Health is refilled before placement; input returns at once and a new invulnerability run
        // begins.
        Heal(baseHealth);
        anim.Respawn();
        ChangeState(s_onGround);
        StartPoint(respawnPoint);
        EnableInput(true, 0);
        invulRun = system.StartCoroutine(Invul(true));
    }

    public void Stride(int side)
    {
        // Side values other than ±1 are normalised before being stored: 0 switches to the other
        // foot. Stride only changes on the ground with no action playing.
        if ((side != 1) && (side != -1))
        {
            if (side == 0)
            {
                side = -anim.stride;
            }
            else
            {
                side = 1;
            }
        }
        if (state.state == s_onGround && action == 0f)
        {
            anim.stride = side;
        }
    }

    // EVENTS

    public void S_Ride(int side)
    {
        // Footstep events need canStep. A step sound replaces the ride sound on stairs or when too
        // slow to dash, and negative sides use the left source. A source that is already playing
        // is not restarted.
        if (canStep == true)
        {
            int s = sound.s_ride;
            if (stairs == true || canDash == false)
            {
                s = sound.s_step;
            }
            AudioSource foot = sound.sources.footR;
            if (side <= -1)
            {
                foot = sound.sources.footL;
            }
            if (foot.isPlaying == false)
            {
                sound.Play(s, foot);
            }
        }
    }

    public void DustOverSeconds(float seconds, int dummy)
    {
        // The int argument is not read; the dust runs as a coroutine on the system.
        system.StartCoroutine(DustOverSeconds(seconds));
    }

    private IEnumerator DustOverSeconds(float seconds)
    {
        float t = 0f;
        while (t < seconds)
        {
            // Dust stops as soon as the rider leaves the ground.
            if (state.state == s_onGround)
            {
                anim.Dust(1f, vel.dir);
            }
            else
            {
                t = seconds;
            }
            yield return new WaitForFixedUpdate();
            t += Time.fixedDeltaTime;
        }
    }

    // input events

    public void TryInteract()
    {
        // Only the newest listed interactable is used, and grounded ones also need the ground
        // state.
        if (state.canInteract == true && state.canInteractWith.Count > 0)
        {
            WQuatadexInteractable i = state.canInteractWith[state.canInteractWith.Count - 1];
            if (i.grounded == false || state.state == s_onGround)
            {
                Interact(i);
            }
        }
    }

    public void Interact(WQuatadexInteractable i)
    {
        i.Interact(this);
    }

    // AI

    private void OnEnable()
    {
        // A rider with an AI controller initialises itself on enable (a scene's AI rider takes the
        // running system, which nothing else hands it). A player rider only re-enables input
        // already set up.
        if (state.aiController != null)
        {
            state.ai = true;
            if (system == null) system = WGame.game.stuff.system;
            state.aiController.Init();
            Init();
        }
        else
        {
            if (input != null)
            {
                input.Enable();
            }
        }
    }

    private void ChangeConstraints(RigidbodyConstraints constraints)
    {
        // The physics step and ApplyForce run only while constraints equal handling.misc.moving.
        rigidBody.constraints = constraints;
    }

    /// <summary>
    /// Stops all motion and zeroes the velocity views. freeze disables vinput and applies the
    /// tagging constraints; otherwise input and the moving constraints return.
    /// </summary>
    public void ForceStop(bool freeze)
    {        
        ApplyForce(Vector3.zero, true);
        vinput.enabled = !freeze;
        targetDir = Vector3.zero;
        vel.Update(Vector3.zero);
        gVel.Update(Vector3.zero);
        rFlat.Update(Vector3.zero);
        flat.Update(Vector3.zero);
        fTarget = targetDir;
        rigidBody.constraints = freeze ? handling.misc.tagging : handling.misc.moving;
    }

    /// <summary>
    /// Physics step driven by explicit axes, treated as the rider's velocity and clamped to the
    /// cap. All velocity views and targetDir come from the axes, and apart from the vert launch
    /// this method adds no control force or gravity. It keeps the state bookkeeping, dash windows
    /// and decay, camera focus, knockdown handling and the rotation ease. A non-zero forceUp
    /// overrides the up direction.
    /// </summary>
    public void AIPhysUpdate(Vector3 axes, float nodeTime, bool dash, bool turn, Vector3 forceUp)
    {
        axes = Vector3.ClampMagnitude(axes, state.properties.speedCap);
        vel.Update(axes);
        gVel.Update(axes);
        rFlat.Update(WGameStuff.Flatten(axes, transform));
        flat.Update(WGameStuff.Flatten(axes));
        targetDir = Vector3.ClampMagnitude(WGameStuff.Flatten(axes), 1f);

        rRide = (targetDir).magnitude;
        ride = Mathf.Clamp01(rRide + dashAction);

        float dashDecay = 0f;

        if (state.state == s_onGround)
        {
            // Steering eases 10% per tick toward the input.
            steer = Vector3.Lerp(steer, anim.parent.InverseTransformVector(targetDir), 0.1f);
        }
        else
        {
            steer = anim.parent.InverseTransformVector(rFlat.dir);
        }

        if (state.state == s_inAir)
        {
            brake = 0f;
        }
        else
        {
            if (state.fakie == false)
            {
                brake = Mathf.Clamp01(-steer.z);
            }
            else
            {
                brake = Mathf.Clamp01(steer.z);
            }
        }


        // Uses the grabbed flag instead of the grabber list.
        canStep = state.state == s_onGround && grabbed == false && ride > 0.25f && state.jumpLandTimer < 0.75f && action == 0f;
        canDash = canStep && (gVel.speed >= (handling.physics.SpeedCap(handling.physics.ground) * 0.3f));

        if (state.ground.collider != null)
        {
            Stairs(state.state == s_onGround && state.ground.collider.tag == "Stairs");
        }

        if (state.state == s_onGround) // on ground
        {      
            // DASH DECAY
            bool decayDash = true;
            if (stairs == true)
            {
                float stairsForce = Vector3.Dot(flat.raw, WGameStuff.Flatten(state.ground.normal));
                float cap = handling.physics.SpeedCap(handling.physics.dash) * 0.25f;
                if (stairsForce > cap)
                {
                    decayDash = false;
                }
            }
            if (decayDash == true)
            {
                dashDecay = handling.misc.dash.ground.decay;
            }
            if (vert == true)
            {
                dashDecay = 0f;
                // Here the launch uses |dir.y|, so it pushes even when heading down.
                float launch = Mathf.Abs(vel.dir.y);
                state.jumpLandTimer = 1f;
                ApplyForce(vel.dir * launch, false);
            }
            oneFrameAgo = transform.position;
        }
        else
        {
            ThrowMooks(); // just in case
        }

        // states

        if (state.state == s_onRail) // is grinding
        {
            dashDecay = handling.misc.dash.grind.decay;
        }
        if (state.state == s_onWall) // is wallriding
        {
            dashDecay = handling.misc.dash.wallride.decay;
        }
        else
        {
            state.wallrideTimer = 0f;
        }

        if (state.state == s_inAir)
        {
            turnLand = turn;
        }
        else
        {
            state.trickTimer = -1f;
        }

        if(state.state == s_inAir || state.state == s_Damage)
        { // middle of model cam clasp for AIR and DAMAGE
            float camOrbitHeight = handling.misc.air.cameraOffset;
            Vector3 camPos = selfOrbit.position + Vector3.down * (camOrbitHeight * 0.5f);
            if(Physics.Raycast(selfOrbit.position, Vector3.down, out RaycastHit camcol, camOrbitHeight, handling.misc.landableLayers))
            {
                camPos = Vector3.Lerp(selfOrbit.position, camcol.point, 0.5f);
            }
            camOrbit.position = Vector3.Lerp(camOrbit.position, camPos, 0.2f);
        }

        if (state.state >= s_Damage)
        {
            int damageState = state.state - s_Damage;
            if (damageState == s_inAir) // knocked down falling
            {
                if (state.jumpLandTimer == 0 && GroundCheck(-1, -1f, -1f, -1f, -1f, true, false) == true)
                {
                    CrashLand();
                }
            }
            if (damageState == s_onGround) // lying knocked down
            {
                GroundLerp(-1, -1f, -1f, -1f, -1f, 1);
            }
        }

        state.canDash = WGameStuff.Countdown(state.canDash, 1f);
        DashDecay(dashDecay);
        // A dash request only works inside an open window.
        if (dash == true && state.canDash > 0)
        {
            DashIncrement(handling.misc.dash.ground.increment, true);
        }
        state.speed = gVel.speed;

        // direction clap 
        Vector3 desireForward = transform.forward;
        Vector3 desireUp = transform.up;
        float lerpWeight = 0.45f * (0.05f + (Mathf.Clamp01(rFlat.speed / state.properties.speedCap) * 0.95f));
        if (state.state == s_onRail)
        {
            AIGrindUpdate(axes, nodeTime);
        }
        else if (state.state == s_onGround)
        {
            if (stairs == true)
            {
                desireForward = flat.dir;
                desireUp = Vector3.up;
            }
            else
            {               
                // This uses the ground normal's fore-aft tilt (local z) and multiplies it into the
                // weight for both forward and up.
                float slopeAngle = Mathf.Abs(transform.InverseTransformVector(state.ground.normal).z);
                float transitionLerpWeight = Mathf.Clamp01(gVel.speed / handling.misc.ground.slopeTransitionSpeed) * slopeAngle;
                desireForward = Vector3.Lerp(flat.dir, gVel.dir, transitionLerpWeight);
                desireUp = Vector3.Lerp(Vector3.up, state.ground.normal, transitionLerpWeight);
            }
        }
        else
        {
            if (vertAir == true)
            {
                desireForward = vel.dir;
                desireUp = WGameStuff.Flatten(state.ground.normal);
            }
            else
            {
                desireForward = flat.dir;
                desireUp = Vector3.up;
            }
            if (state.state == s_onWall)
            {
                desireUp = Vector3.up;
            }
        }

        Vector3 refVel = desireForward;
        if (state.state == s_onRail)
        {
            refVel = vel.dir;
        }
        float dotNegativeForward = Vector3.Dot(refVel, transform.forward);
        float fakieException = 0;
        if (state.state == s_onGround)
        {
            fakieException = -0.7f * (1f - state.jumpLandTimer);
        }

        bool snapFakie = false;
        if (dotNegativeForward < fakieException)
        {
            if (stairs == true)
            {
                if (gVel.raw.y < 0)
                {
                    snapFakie = true;
                }
            }
            else
            {
                snapFakie = true;
            }
        }
        else if (state.fakie == true && state.state == s_onGround)
        {
            brakeTurn = 1f;
        }
        if (snapFakie == true)
        {
            desireForward = -desireForward;
        }
        state.fakie = snapFakie;
        // A supplied up direction wins over every state rule above.
        if(forceUp != Vector3.zero)
        {
            desireUp = forceUp;
        }
        if (state.state == s_Damage + s_onGround)
        {
            lerpWeight = 1f;
        }
        else if (state.state != s_onRail)
        {
            targetRot = Quaternion.LookRotation(desireForward, desireUp);
        }
        rigidBody.MoveRotation(Quaternion.Lerp(transform.rotation, targetRot, lerpWeight));
    }

    public void DefaultPhysUpdate(Vector3 dir)
    {
        // Only the relative flat velocity view is updated.
        rFlat.Update(dir);
    }

    /// <summary>
    /// Dash gain and sparks work as on a player rail. The rotation faces the given forward times
    /// grindDir, with the rail's up.
    /// </summary>
    private void AIGrindUpdate(Vector3 forward, float railPos)
    {
        float grindFlatten = handling.physics.NormByCap(gVel.speed, handling.physics.grind);
        DashGain(Mathf.Clamp01(grindFlatten) * handling.misc.dash.grind.gain);
        

        if (action != 0)
        {
            anim.Spark(gVel.speed, vel.dir, handling.physics.SpeedCap(handling.physics.grind), false);
        }
        else
        {
            anim.Grind(gVel.speed, vel.dir, handling.physics.SpeedCap(handling.physics.grind));
        }

        Vector3 desiredUp = state.currentRail.transform.up;
        targetRot = Quaternion.LookRotation(forward * grindDir, desiredUp);
    }

    /// <summary>
    /// Jumps off the rail or the ground, and tries a trick only when the planned height reaches
    /// trickHeight.
    /// </summary>
    public void AIJump(float height, float trickHeight)
    {
        if(state.state == s_onRail)
        {
            GrindJump();
        }
        else
        {
            GroundJump();
        }

        if (height >= trickHeight)
        {
            AITrick(false);
        }

    }

    /// <summary>
    /// Sets up a grind like Grind(waypoint) but without snapping, velocity, boost or combo score.
    /// </summary>
    public void AIGrind(GrindableWaypoint waypoint)
    {
        Hitbox(false, true, false);
        state.currentRail = waypoint;
        vert = false;
        vertAir = false;

        ActionCancel();

        string add = "";
        if (turnLand == true)
        {
            TurnLand(false);
            if (state.fakie == false)
            {
                add = WRiderTrickControl.p_halfCab;
            }
            else
            {
                add = WRiderTrickControl.p_alleyOop;
            }
        }
        else if (state.fakie == true)
        {
            add = WRiderTrickControl.p_zerospin;
        }
        int trickNum = UnityEngine.Random.Range(0, handling.tricks.grinds.Length);
        trickControl.Grind(handling.tricks.grinds[trickNum], trickNum, add, state.ai);
        sound.Grind(waypoint, handling.tricks.grinds[trickNum].footing, true);
        anim.Grind(true);
        ChangeState(s_onRail);

        state.jumpLandTimer = 1f;

        DashIncrement(handling.misc.dash.grind.increment);
        ThrowMooks();
    }

    public void AIWallride(Vector3 point, Vector3 normal)
    {
        Wallride(point, normal);
    }

    public void AILand()
    {
        Land(false, false);
    }

    /// <summary>
    /// Counterpart of TrickOld that applies no force; specials neither set the trail timer nor
    /// clear canSpecial. AIJump passes turn false, so this grabs in check 1 or -1 and panics in 2
    /// or 3.
    /// </summary>
    private void AITrick(bool turn, bool special = false)
    {
        WRiderAirTrick trick = null;
        int num = 0;
        bool panic = false;
        Vector3 jForce = Vector3.zero;

        int check = TrickCheck();

        ActionCancel("Jump");
        if (turn == true)
        {
            if (special == true)
            {
                if (check == 1 && SpecialCheck(0.9f) == true)
                {
                    jForce += Vector3.up * handling.misc.air.trickForce.y;
                    state.dash = 1f;
                    trick = handling.tricks.special;
                    trickControl.length = 1f;
                    trickControl.grab = false;
                    if (state.ai == false)
                    {
                        state.comboScore += system.scoring.pointValues.airTrick3;
                    }
                    Action("Trick/Special", 0.6f);
                    anim.Emote("Trick", 1f, false);
                    sound.voice.Voice(sound.voice.bigAir);
                    state.trickTimer = 1f;
                }
            }
            else if (check == 3 && SpecialCheck() == true)
            {
                jForce += Vector3.up * (handling.misc.air.trickForce.y * 0.5f);
                DashIncrement(handling.misc.dash.air.increment);
                ActionCancel("Trick/Trick");
                num = UnityEngine.Random.Range(0, handling.tricks.flips.Length);
                trick = handling.tricks.flips[num];
                trickControl.length = 1f;
                trickControl.grab = false;
                if (state.ai == false)
                {
                    state.comboScore += system.scoring.pointValues.airTrick2;
                }
                Action("Trick/360 Trick", 0.7f);
                anim.Emote("Trick", 1f, false);
                if (sound.voice.source.isPlaying == false)
                {
                    sound.voice.Voice(sound.voice.trick);
                }
                state.trickTimer = 1f;
            }
        }
        else if (Mathf.Abs(check) == 1) // failsafe
        {
            num = UnityEngine.Random.Range(0, handling.tricks.grabs.Length);
            trick = handling.tricks.grabs[num];
            DashIncrement(handling.misc.dash.air.increment * 0.5f);
            Action("Trick/Trick");
            trickControl.length = handling.misc.air.grabTimeFactor;
            trickControl.grab = true;
            if (state.ai == false)
            {
                state.comboScore += system.scoring.pointValues.airTrick1;
            }
            state.trickTimer = 1.01f + (1 - trickControl.length);
            jForce += Vector3.up * handling.misc.air.trickForce.y;
        }
        else
        {
            panic = check == 2 || check == 3;
        }
        if (panic == true)
        {
            Panic();
        }
        else if (trick != null)
        {
            state.inCombo = true;
            string variation = "";
            if (state.fakie == true)
            {
                variation = WRiderTrickControl.p_fakie;
            }
            trickControl.Trick(trick, num, variation, state.ai);
        }
    }

    public void AIStop()
    {
        // Clears the virtual inputs and steering and stops the body.
        vinput.Clear();
        targetDir = Vector3.zero;
        ride = 0f;
        ApplyForce(Vector3.zero, true);
    }

    private void OnDisable()
    {
        // A player that PreInit turned off before Init has no input yet.
        if (state.ai == false && input != null)
        {
            input.Disable();
        }
        // Spraying is stopped whenever the rider is disabled.
        sprayTimer = 0;
        Spray(false, null, null);
    }

    public void UnitySucks()
    {
        // Toggles the mesh's Cloth off and on, then destroys every MeshCollider on the mesh
        // object.
        Cloth el = anim.mesh.GetComponent<Cloth>();
        el.enabled = false;
        el.enabled = true;
        MeshCollider[] mc = anim.mesh.GetComponents<MeshCollider>();
        foreach(MeshCollider m in mc)
        {
            Destroy(m);
        }
    }

    // PETTING
    public void Pet(WQuatadexInteractable pettable)
    {
        // Petting: the pet leaves the list, the eyes follow it, the action layer is held, and
        // "Pet" plays from the start on both the Action and FaceAction layers. The tagging
        // constraints freeze physics, and the state is set straight to 450 with no triggers.
        RemoveInteractable(pettable);
        anim.uveyes.overrideTarget = pettable.transform;
        action = -1f;
        anim.model.Play("Pet", anim.model.GetLayerIndex("Action"), 0f);
        anim.model.Play("Pet", anim.model.GetLayerIndex("FaceAction"), 0f);
        sound.voice.Voice(sound.voice.pet);
        ChangeConstraints(handling.misc.tagging);
        state.state = s_Petting;
    }

    public void PetEnd()
    {
        // Releases the action hold and the eye target, restores the moving constraints and returns
        // straight to the ground value without triggers.
        action = 0f;
        anim.uveyes.overrideTarget = null;
        ChangeConstraints(handling.misc.moving);
        state.state = s_onGround;
    }

    #endregion
}
