/*
 * Links an IK limb to the character's gaze. Awake gives the limb the animator and saves the eyes'
 * own target and head/torso ratio. Toggle swaps the gaze between the limb target and that saved
 * target, and each IK pass makes the limb grab the target.
 */
using UnityEngine;

public class WIKLimb : MonoBehaviour
{
    public UVEyes eyes;
    public WIKDriver limb;
    public Animator anim;
    [Range(0, 1)]
    public float headTorsoRatio = 0.3f;
    Transform eyeTargetBase;
    float headTorsoBase;
    void Awake()
    {
        limb.anim = anim;
        eyeTargetBase = eyes.overrideTarget;
        headTorsoBase = eyes.headTorsoRatio;
        limb.Init();
    }
    public void Toggle(bool on)
    {
        limb.enabled = on;
        eyes.overrideTarget = on ? limb.target : eyeTargetBase;
    }
    void OnAnimatorIK()
    {
        if (limb.enabled && limb.target)
        {
            eyes.overrideTarget = limb.target;
            limb.Grab(limb.target);
            eyes.SetWeight(limb.enabled ? headTorsoRatio : headTorsoBase);
        }
    }
}
