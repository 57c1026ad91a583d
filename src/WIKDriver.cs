/*
 * Drives one Animator IK goal toward a transform each IK pass, easing the goal point toward the
 * transform's position and, when a beacon is set, pulling the matching elbow or knee hint toward
 * it. Init must run after limb is set so the hint is chosen; Grab is then called with the
 * transform to reach.
 */
using UnityEngine;

[System.Serializable]
public class WIKDriver
{
    /// <summary>
    /// Parallel arrays: index t pairs a goal with its elbow or knee hint, which Init uses to look
    /// up the joint for limb.
    /// </summary>
    AvatarIKGoal[] limbs = new AvatarIKGoal[] { AvatarIKGoal.LeftHand, AvatarIKGoal.RightHand, AvatarIKGoal.LeftFoot, AvatarIKGoal.RightFoot };
    AvatarIKHint[] joints = new AvatarIKHint[] { AvatarIKHint.LeftElbow, AvatarIKHint.RightElbow, AvatarIKHint.LeftKnee, AvatarIKHint.RightKnee };

    [HideInInspector] public Animator anim;
    public bool enabled;
    public Transform target;
    public AvatarIKGoal limb;
    public Vector2 strength;
    [Range(0, 1)] public float beaconWeight = 1;
    public Transform jointBeacon;
    [Range(0, 360)] public float cone = 180;

    AvatarIKHint joint;
    Vector3 lerpPoint;
    float weight;

    public void Init()
    {
        for (int t = 0; t < 4; t++)
        {
            if (limb == limbs[t])
            {
                joint = joints[t];
            }
        }
    }

    public void Grab(Transform tf)
    {
        Vector3 targetPos = tf.position;

        Vector3 targeting = WGameStuff.Flatten(targetPos - anim.bodyPosition, tf);
        weight = Mathf.Clamp01(Vector3.Dot(tf.forward, targeting) + cone / 180f);
        weight = 1;

        // lerpPoint persists between calls, so strength.y is the share of the remaining gap closed
        // per call; at 0.5 the point covers half the distance each time. It starts at the world
        // origin.
        lerpPoint = Vector3.Lerp(lerpPoint, targetPos, strength.y);
        targetPos = lerpPoint;

        // Animator IK setters only take effect when called during the animator's IK pass.
        anim.SetIKPositionWeight(limb, weight);
        anim.SetIKPosition(limb, targetPos);
        if (jointBeacon != null)
        {
            anim.SetIKHintPositionWeight(joint, weight * beaconWeight);
            anim.SetIKHintPosition(joint, jointBeacon.position);
        }
    }
}
