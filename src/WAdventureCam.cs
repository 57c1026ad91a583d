/*
 * Holds serializable camera settings: orbit parameters, movement state and FOV and wind effect
 * settings. Teleport snaps a WCam straight to a pose by writing the same position and rotation
 * into both its transform and its movement targets. The orbit angles are taken from that rotation.
 * Center re-aims the orbit angles along a direction.
 */
using System;
using UnityEngine;

[Serializable]
public class CamOrbit {
    public GameObject target;
    public GameObject secondaryTarget;
    public float radius;
    public Vector3 degrees;
    public Vector2 clamp;
    public Vector3 offset;
    public Vector3 closeOffset;
    public Vector3 widening;
    public Vector2 chaseFactor;
    public float roll;
    public bool selfDetach;

    /// <summary>
    /// Targets are set equal to the transform so there is no gap left between where the camera is
    /// and where it is headed. For example, calling Teleport with a 90° yaw leaves degrees.y,
    /// targetRot and the transform's rotation all at 90°.
    /// </summary>
    public static void Teleport(WCam cam, Vector3 pos, Quaternion rot, bool orbitAndTeleport = false) {
        cam.orbit.degrees = rot.eulerAngles;
        cam.transform.position = pos;
        cam.movement.targetPos = pos;
        cam.transform.rotation = rot;
        cam.movement.targetRot = rot;
        cam.movement.lastPos = cam.transform.position;

        // With orbitAndTeleport, flatRot keeps only the yaw of the new rotation. Orbit then runs
        // once, and the transform is placed on whatever targets it leaves, so the camera lands on
        // the orbit result at once.
        if(orbitAndTeleport) {
            cam.movement.flatRot = Quaternion.Euler(0, cam.movement.targetRot.eulerAngles.y, 0);
            cam.Orbit();
            cam.transform.position = cam.movement.targetPos;
            cam.transform.rotation = cam.movement.targetRot;
        }
    }

    /// <summary>
    /// Has no effect while target is unset, so the orbit angles stay as they were.
    /// </summary>
    public void Center(Vector3 dir) {
        if(target) {
            degrees = Quaternion.LookRotation(dir).eulerAngles;
        }
    }
}

[Serializable]
public class CamMovement {
    public Vector3 targetPos = new Vector3();
    public Quaternion targetRot = new Quaternion();
    public Quaternion flatRot = new Quaternion();
    public Vector3 lastPos = new Vector3();
    public Vector3 vel = new Vector3();
    public Vector3 prevVel = new Vector3();
    public bool pause;
}

[Serializable]
public class CamEffects {
    public bool FOV;
    public float baseFOV;
    public float FOVSensitivity;
    public float FOVRange;
    public float FOVSpeed;
    public Camera[] FOVAlsoAffecting;

    // wind effect
    public bool speedWind;
    public AudioSource wind;
    public float windVolume;
    public Vector2 windThreshold;
}
