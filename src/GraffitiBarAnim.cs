/*
 * Drives the graffiti bar, rider and can animators and the particle effects. Init caches the
 * rider's Can and Spray layer indices, which Can and BlendUpdate rely on, so it must run first.
 * Spray records the target transform that BlendUpdate tests. Aim turns a target position into
 * arm-relative blend parameters, and Press sends one press strength to the can, the bar and a
 * particle burst.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.Events;
using TMPro;

[Serializable] public class GraffitiBarAnim {

    public Animator bar;
    public Animator rider;
    public Animator can;
    int canLayer;
    int sprayLayer;

    public ParticleSystem pressEffect;
    public ParticleSystem perfectEffect;

    public ParticleSystem canPress;

    [Range(.1f, 20)] public float armLength = 0.1f;

    public Transform sprayTarget;
    public Transform spine;

    public void Init() {
        canLayer = rider.GetLayerIndex("Can");
        sprayLayer = rider.GetLayerIndex("Spray");
    }

    public void BlendUpdate() {
        EaseOutLerp(rider, sprayLayer, WGameStuff.BoolFork(sprayTarget != null, 0f, 1f), 0.2f);
    }

    /// <summary>
    /// Moves the layer weight a fixed fraction toward the target on each call, so repeated calls
    /// ease out: from 0 toward 1 at speed 0.2 it goes 0.2, 0.36, 0.49.
    /// </summary>
    public void EaseOutLerp(Animator model, int layer, float target, float speed = 0.4f) {
        float current = model.GetLayerWeight(layer);
        current = Mathf.Lerp(current, target, speed);
        model.SetLayerWeight(layer, current);
    }

    public void Can(bool set) {
        float target = WGameStuff.BoolFork(set, 0f, 1f);
        rider.SetLayerWeight(canLayer, target);
        can.gameObject.SetActive(set);
    }

    public void Spray(bool set, WSprayable target) {
        float targetState = WGameStuff.BoolFork(set, 0f, 1f);
        rider.SetFloat("Graffiti/Press", targetState);
        Can(set);
            
        if (set) {
            sprayTarget = target.transform;
        }
        else {
            sprayTarget = null;
        }
    }

    public void Aim(Transform target) {
        // Taking it off the spine transform now because I just want it to aim at the target ffs
        Vector3 local = spine.InverseTransformVector(target.position - spine.position);

        rider.SetFloat("Spray/X", local.x / armLength, 0.1f, 0.1f);
        rider.SetFloat("Spray/Y", local.y / armLength, 0.1f, 0.1f);
        rider.SetFloat("Spray/Z", local.z / armLength, 0.1f, 0.1f);
    }

    public void Press(float press) {
        if (can.gameObject.activeSelf) {
            can.SetFloat("Press", press);
        }
        bar.SetFloat("Bar/Press", press, 0.1f, 0.1f);
        // The burst size is the emission rate scaled by press and then truncated: a rate of 10 at
        // press 0.35 emits 3 particles.
        canPress.Emit((int)(canPress.emission.rateOverTime.constantMax * press));
            
    }

}
