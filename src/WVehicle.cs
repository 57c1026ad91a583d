/*
 * Runs a vehicle whose motion is read back from its own transform in each physics step. Animate
 * compares the current pose with the one saved on the last step to get local velocity, turn rate
 * and smoothed acceleration, and records what stands in standingBox. It hands these to
 * WPVehProperties to steer the wheel meshes and swing the body, and FixedUpdate then calls Align
 * to turn the vehicle along its velocity over the ground. Drive, which FixedUpdate does not call,
 * eases speed toward a target, stops on a forward sphere-cast hit and tunes the engine sound;
 * Stand counts the stop down.
 */
using System.Collections.Generic;
using UnityEngine;

public class WVehicle : MonoBehaviour
{
    public WPVehProperties properties;
    public bool alignWithVel = true;

    [HideInInspector]
    public float speed;
    [HideInInspector]
    public float tSpeed;
    [HideInInspector]
    public int aSpeed;
    /// <summary>
    /// Drive treats any state other than s_driving as stopping, so the target speed becomes zero
    /// and Stand runs.
    /// </summary>
    [HideInInspector]
    public int state;
    [HideInInspector]
    public const int s_driving = 0;
    [HideInInspector]
    public const int s_braking = 50;
    [HideInInspector]
    public const int s_stopped = 100;

    [HideInInspector]
    public Transform tf;
    [HideInInspector]
    public Vector3 vel;
    [HideInInspector]
    public Vector3 aVel; //angular... obviously
    [HideInInspector]
    public Vector3 oneFrameVel;
    [HideInInspector]
    public Vector3 accel;
    /// <summary>
    /// Brake sets this to 1, and Stand counts it down; -1 marks a finished countdown.
    /// </summary>
    [HideInInspector]
    public float brakeTimer;
    /// <summary>
    /// Pose saved at the end of the previous Animate; differences against it give vel and aVel.
    /// </summary>
    [HideInInspector]
    public WTransform oneFrameAgo;

    /// <summary>
    /// Entries are added as colliders overlap, but the list is cleared only when the box overlaps
    /// nothing at all.
    /// </summary>
    public List<Transform> stoodOnBy = new List<Transform>();
    Vector3 targetForward;

    public virtual void FixedUpdate()
    {
        Animate();

        if (alignWithVel)
            Align(transform.TransformVector(vel));
    }

    public virtual void Awake()
    {
        Init();
    }

    public virtual void Init()
    {
        tf = transform;
        oneFrameAgo = new WTransform(tf);
    }

    void OnEnable()
    {
        if (properties.engine)
        {
            properties.engine.enabled = true;
        }
    }

    void OnDisable()
    {
        if (properties.engine)
        {
            properties.engine.enabled = false;
        }
    }

    public virtual void Animate()
    {
        // This is displacement per physics step in local axes. aVel is the change in the forward
        // vector, and its x part serves as a turn rate.
        vel = transform.InverseTransformVector(tf.position - oneFrameAgo.position);
        aVel = transform.InverseTransformVector(tf.forward - oneFrameAgo.forward);

        //because of friction and a var break at play my wheels go all askew while rolling
        Vector3 accel_ = (vel - oneFrameVel) + (Vector3.right * (aVel.x * vel.z));
        // Each step moves 10% of the way toward the new reading, which damps spikes.
        accel = Vector3.Lerp(accel, accel_, 0.1f);

        // At zero speed threshold is 0.01, and from sqrMagnitude 0.01 upward it equals
        // sqrMagnitude. For example, 0.005 gives Lerp(0.01, 0.005, 0.5) = 0.0075, so it stays
        // above zero for the division below.
        float threshold = Mathf.Lerp(0.01f, vel.sqrMagnitude, vel.sqrMagnitude / 0.01f);

        if (properties.standingBox != null)
        {
            var b = properties.standingBox;
            // Inverting ignoreWeightOf excludes those layers from the overlap, while triggers are
            // still counted.
            var cs = Physics.OverlapBox((b.transform.position + b.center), (b.size * 0.5f), b.transform.rotation, ~(properties.ignoreWeightOf), QueryTriggerInteraction.Collide);
            if (cs.Length == 0)
            {
                stoodOnBy.Clear();
            }
            else
            {
                foreach (var c in cs)
                {
                    // Colliders on the vehicle's own rigidbody are skipped so it does not count as
                    // standing on itself.
                    if (c.attachedRigidbody != properties.rigidbody && !stoodOnBy.Contains(c.transform))
                    {
                        stoodOnBy.Add(c.transform);
                    }
                }
            }
        }

        // Dividing by the speed-based threshold gives the same aVel.x a larger wheel angle at
        // lower speed.
        properties.Wheels(aVel.x / threshold);
        properties.Swing(accel * threshold * 60.0f);

        // These snapshots are taken last, after every use of the previous values above.
        oneFrameVel = vel;
        oneFrameAgo.Update(tf);
    }

    public virtual void Drive()
    {
        if (state == s_driving)
            tSpeed = properties.speed;
        else
        {
            tSpeed = 0.0f;
            Stand();
        }

        // Speed closes 5% of the gap per call, so a stop fades speed out gradually.
        speed = Mathf.Lerp(speed, tSpeed, 0.05f);

        var cap = properties.capsule;
        Ray ray = new Ray(cap.transform.position, cap.transform.forward * cap.height);

        Debug.DrawRay(ray.origin, ray.direction, Color.cyan);
        // Every hit calls Brake, which resets brakeTimer to 1, so an obstacle that stays ahead
        // keeps the vehicle stopped.
        if (Physics.SphereCast(ray, cap.radius, cap.height, (properties.brakeAt.value), QueryTriggerInteraction.Collide))
        {
            Brake();
        }

        // Only a driving vehicle is a hazard; Stand has switched it off while stopped.
        properties.hazardCollider.enabled = state == s_driving;

        // vel is per-step displacement, so the pitch reaches enginePitch only when the vehicle
        // moves one unit per step.
        float targetPitch = Mathf.Lerp(1.0f, properties.enginePitch, vel.sqrMagnitude);
        properties.engine.pitch = Mathf.Lerp(properties.engine.pitch, targetPitch, properties.pathSmoothing);
        properties.engine.pitch = Mathf.Lerp(properties.engine.pitch, targetPitch, properties.pathSmoothing);

        properties.engine.volume = Mathf.Lerp(properties.engine.volume, properties.engineVolume, 0.1f);
    }

    void Brake()
    {
        state = s_stopped;
        brakeTimer = 1.0f;
    }

    public void Stand()
    {
        // The -1 sentinel skips the countdown once it has finished.
        if (brakeTimer != -1.0f)
        {
            brakeTimer = WGameStuff.Countdown(brakeTimer, 0.5f);
            // When the timer reaches zero, the vehicle goes back to driving and the timer is
            // marked finished.
            if (brakeTimer <= 0.0f)
            {
                brakeTimer = -1.0f;
                state = s_driving;
            }
        }
        properties.hazardCollider.enabled = false;
    }

    public void Align(Vector3 dir)
    {
        var hits = 0;
        var avgNormal = Vector3.zero;
        var avgPoint = Vector3.zero;

        // Only wheels that touch the ground add to the averaged normal and point.
        foreach (var w in properties.wheelCols)
        {
            WheelHit h; if (w.GetGroundHit(out h))
            {
                hits += 1;
                avgNormal += h.normal;
                avgPoint += h.point;
            }
        }

        Vector3 proj;
        // With no grounded wheel the direction is used unchanged, which also avoids dividing by
        // zero hits.
        if (hits > 0)
        {
            avgNormal *= (1.0f / hits);
            avgPoint *= (1.0f / hits);
            // Removing the normal component keeps the new forward parallel to the ground under the
            // wheels.
            proj = Vector3.ProjectOnPlane(dir, avgNormal);
        }
        else
        {
            proj = dir;
        }

        Debug.DrawLine(transform.position, transform.position + dir, Color.red);
        // With the default pathSmoothing of 0.25, the vehicle turns a quarter of the way toward
        // proj in each step.
        transform.forward = Vector3.Lerp(transform.forward, proj, properties.pathSmoothing);
    }

    void OnTriggerEnter(Collider other)
    {
        // This tests whether the other collider's layer bit is set in brakeAt.
        if ((properties.brakeAt.value & (1 << other.gameObject.layer)) > 0)
        {
            speed *= -vel.z;
        }
    }
}

/// <summary>
/// Holds the tuning values and scene references that WVehicle reads, and turns its motion readings
/// into wheel and body poses.
/// </summary>
[System.Serializable]
public class WPVehProperties
{
    public float speed;
    public float rollFactor = 1.0f;
    public float steerFactor = 1.0f;
    public float weightFactor = 0.25f;
    public float rollClamp = 22.5f;
    public float steerClamp = 60.0f;
    public float pathSmoothing = 0.25f;
    public float crashSpeed = 4.0f;
    public float engineVolume = 1.0f;

    public Rigidbody rigidbody;
    public Transform body;
    public CapsuleCollider capsule;
    public LayerMask brakeAt;
    public LayerMask ignoreWeightOf;
    public Collider hazardCollider;
    public BoxCollider standingBox;
    public AudioSource engine;
    public float enginePitch;

    public Transform[] wheels;
    public WheelCollider[] wheelCols;
    public bool[] steerable;

    public void Wheels(float angVel)
    {
        // angles starts at zero, so wheels that are not steerable ease back toward a yaw of 0.
        var angles = new float[wheels.Length];
        for (int i = 0; i < wheels.Length; i++)
        {
            if (steerable[i])
            {
                // An angVel of 0.5 with steerFactor 1 gives 45 degrees, which is within the
                // default 60-degree clamp.
                float ang = angVel * 90.0f * steerFactor;
                angles[i] = Mathf.Clamp(ang, -steerClamp, steerClamp);
            }

            Vector3 pos;
            Quaternion rot;
            // Position follows the WheelCollider pose, but only yaw is written below, which zeroes
            // the wheel's local x and z rotation.
            wheelCols[i].GetWorldPose(out pos, out rot);

            wheels[i].position = pos;
            wheels[i].localEulerAngles = Vector3.up * Mathf.LerpAngle(wheels[i].localEulerAngles.y, angles[i], pathSmoothing);
        }
    }

    public void Swing(Vector3 vel)
    {
        Vector3 pos = Vector3.zero;

        pos.z = 0.0f;
        float z = -pos.z - vel.z;
        float x = -pos.x + vel.x;

        z *= 90.0f * rollFactor;
        x *= 90.0f * rollFactor;

        z = Mathf.Clamp(z, -rollClamp, rollClamp);
        pos.z = Mathf.Clamp(pos.z, 0.0f, rollClamp * weightFactor);
        x = Mathf.Clamp(x, -rollClamp, rollClamp);

        // The z input becomes pitch and the x input becomes roll. With rollFactor 1, an input z of
        // 0.1 gives -9 degrees of pitch.
        Vector3 swing = new Vector3(z, 0.0f, x);

        body.localRotation = Quaternion.Lerp(body.localRotation, Quaternion.Euler(swing), pathSmoothing);
    }

    /// <summary>
    /// Averages the positions of stoodOnBy in the box's local space. amnt is 1 when that average is
    /// at the box origin and falls toward 0 as it nears the box's size.
    /// </summary>
    public void StandingSwing(BoxCollider box, List<Transform> stoodOnBy)
    {
        Vector3 pos = Vector3.zero;
        float amnt = 0.0f;

        if (box != null && stoodOnBy != null)
        {

            foreach (var t in stoodOnBy)
            {
                pos += box.transform.InverseTransformVector(t.position - box.transform.position);
            }

            if (stoodOnBy.Count > 0)
            {
                pos /= stoodOnBy.Count;
                amnt = (1.0f - Mathf.Clamp01(pos.sqrMagnitude / box.size.sqrMagnitude));
            }
        }

        float z = pos.z * weightFactor * 90.0f * rollFactor;
        float x = -pos.x * weightFactor * 90.0f * rollFactor;

        z = Mathf.Clamp(z, -rollClamp, rollClamp);
        // With the default rollClamp of 22.5 and weightFactor of 0.25, the cap is 5.625, which is
        // above amnt's maximum of 1.
        amnt = Mathf.Clamp(amnt, 0.0f, rollClamp * weightFactor);
        x = Mathf.Clamp(x, -rollClamp, rollClamp);

        Vector3 swing = new Vector3(z, 0.0f, x);

        // The body sinks by up to weightFactor units, for example 0.25 when the average load sits
        // at the box origin.
        body.localPosition = Vector3.down * amnt * weightFactor;
        body.localRotation = Quaternion.Lerp(body.localRotation, Quaternion.Euler(swing), pathSmoothing);
    }
}
