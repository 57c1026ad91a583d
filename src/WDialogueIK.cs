/*
 * Runs Unity's IK pass for a dialogue character. Each of four limbs is pinned to the matching
 * transform of the assigned WDialogueTransform, and any limb without a transform is released.
 */
using UnityEngine;

public class WDialogueIK : MonoBehaviour
{
	public Animator anim;
	public UVEyes eyes;
	public WDialogueTransform components;

	void OnAnimatorIK(){
		UpdateComponent(components.leftHand,	AvatarIKGoal.LeftHand);
		UpdateComponent(components.rightHand,	AvatarIKGoal.RightHand);
		UpdateComponent(components.leftLeg,		AvatarIKGoal.LeftFoot);
		UpdateComponent(components.rightLeg,	AvatarIKGoal.RightFoot);

		// The eye target is only replaced when one is given; otherwise the previous target stays.
		if(components.eyes!=null){
			eyes.baseTarget = components.eyes;
		}
	}
	/// <summary>
	/// A weight of 0 hands the limb back to the animation, so limbs left unset do not stay pinned
	/// from an earlier dialogue.
	/// </summary>
	void UpdateComponent(Transform t, AvatarIKGoal goal){
		if(t!=null){
			anim.SetIKPositionWeight(goal, 	1);
			anim.SetIKPosition(goal, t.position);
			return;
		}
		anim.SetIKPositionWeight(goal, 	0);
	}

}
