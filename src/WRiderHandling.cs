/*
 * Serializable setting groups for a rider's colliders, physics, tricks, tagging and misc values,
 * plus helpers that combine them. RiderPhysicsProperties scales each per-state RiderPhysics by the
 * global set, and RiderPhysics values can be multiplied or blended field by field.
 * WRiderTrickControl builds the displayed trick name from a trick and a prefix, sets the animator
 * trick numbers and reports the trick to the system unless called for an AI rider.
 */
using UnityEngine;

/* IN THIS SCRIPT: Structs to contain all the weirdness/handling settings of the player's WRider.
 * EMPLOYED IN: WRider */

[System.Serializable]
public class RiderProperties {
    public CapsuleCollider head, body, crouch;
    public RiderPhysicsProperties physics;
    public WRiderTricks tricks;
    public RiderGraffitiProperties tagging;
    public RiderMiscProperties misc;
}

[System.Serializable]
public class RiderPhysicsProperties {

    public RiderPhysics global;

    public RiderPhysics ground, dash, jump, air, grind, wallride;

    /// <summary>
    /// Each accessor multiplies the state's value by the global one: ground speed 1.2 with global
    /// 0.5 gives 0.6.
    /// </summary>
    public float Speed(RiderPhysics physics) {
        return physics.speed * global.speed;
    }

    public float Decel(RiderPhysics physics) {
        return physics.decel * global.decel;
    }

    public float SpeedCap(RiderPhysics physics) {
        return physics.speedCap * global.speedCap;
    }

    /// <summary>
    /// Expresses a value as a fraction of the scaled cap: 6 with a cap of 12 gives 0.5.
    /// </summary>
    public float NormByCap(float value, RiderPhysics physics) {
        return value / SpeedCap(physics);
    }

    public float Gravity(RiderPhysics physics) {
        return physics.gravity * global.gravity;
    }

    public float Friction(RiderPhysics physics) {
        return physics.friction * global.friction;
    }

    public float Control(RiderPhysics physics) {
        return physics.control * global.control;
    }
}

[System.Serializable]
public class RiderPhysics {

    public float speed = 1;
    public float decel = 1;
    public float speedCap = 1;
    public float gravity = 1;
    public float friction = 1;
    public float control = 1;

    /// <summary>
    /// Returns a new instance and leaves both operands unchanged.
    /// </summary>
    public static RiderPhysics operator *(RiderPhysics a, RiderPhysics b) {
        RiderPhysics physics = new RiderPhysics();
        physics.gravity = a.gravity * b.gravity;
        physics.control = a.control * b.control;
        physics.friction = a.friction * b.friction;
        physics.speed = a.speed * b.speed;
        physics.decel = a.decel * b.decel;
        physics.speedCap = a.speedCap * b.speedCap;
        return physics;
    }

    /// <summary>
    /// Mathf.Lerp clamps t to 0..1, so the result never leaves the range between from and to.
    /// </summary>
    public static RiderPhysics Lerp(RiderPhysics from, RiderPhysics to, float t) {
        RiderPhysics tween = new RiderPhysics();
        tween.gravity = Mathf.Lerp(from.gravity, to.gravity, t);
        tween.control = Mathf.Lerp(from.control, to.control, t);
        tween.friction = Mathf.Lerp(from.friction, to.friction, t);
        tween.speed = Mathf.Lerp(from.speed, to.speed, t);
        tween.decel = Mathf.Lerp(from.decel, to.decel, t);
        tween.speedCap = Mathf.Lerp(from.speedCap, to.speedCap, t);
        return tween;
    }
}
[System.Serializable]
public class WRiderTricks {
    public WRiderAirTrick[] grabs, flips;
    public WRiderAirTrick special;
    public WRiderGrind[] grinds;
}

[System.Serializable]
public class WRiderTrick {
    public string name;
    public void Call(WQuatadexSystem sys) {
        if (sys != null) sys.Trick(this);
    }
}
[System.Serializable]
public class WRiderAirTrick : WRiderTrick {
}
[System.Serializable]
public class WRiderGrind : WRiderTrick {
    public string fakie;
    public string alleyOop;
    public int footing;
}
public class WRiderTrickControl : WRiderTrick {
    public static readonly string p_alleyOop = "Alley-oop";
    public static readonly string p_180 = "180 to Fakie";
    public static readonly string p_halfCab = "Half-Cab";
    public static readonly string p_fakie = "Fakie";
    public static readonly string p_zerospin = "Zerospin";

    public float length;
    public bool grab;
    public RiderAnimController anim;
    public WQuatadexSystem system;

    public void Trick(WRiderAirTrick trick, int num = 0, string prefix = "", bool ai = false)
    {
        // A prefix is joined with a space, such as "Fakie" before the trick's name.
        if (prefix != "")
            name = prefix + " " + trick.name;
        else
            name = trick.name;
        anim.model.SetInteger("Air/Trick Num", num);
        // AI riders set the animation but do not report the trick to the system.
        if (!ai)
            Call(system);
    }
    public void Grind(WRiderGrind grind, int num = 0, string prefix = "", bool ai = false)
    {
        // Alley-oops prefer the grind's alley-oop name, then its fakie name, then its base name.
        if (prefix == p_alleyOop)
        {
            string trickName = grind.name;
            if (grind.alleyOop != "") trickName = grind.alleyOop;
            else if (grind.fakie != "") trickName = grind.fakie;
            name = prefix + " " + trickName;
        }
        else if (prefix != "")
        {
            string trickName = grind.name;
            // Zerospin uses the fakie name when one is set; other prefixes keep the base name.
            if (prefix == p_zerospin && grind.fakie != "") trickName = grind.fakie;
            name = prefix + " " + trickName;
        }
        else name = grind.name;
        anim.model.SetInteger("Grind/Grind Num", num);
        // The grind's footing is scaled by the animator's stride.
        anim.footing = grind.footing * anim.stride;
        if (!ai)
            Call(system);
    }
}
