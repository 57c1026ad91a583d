/*
 * Pairs a character's Animator with its optional dialogue IK component.
 */
using UnityEngine;

public class WDialogueCharacter : MonoBehaviour
{
    public Animator anim;
    public WDialogueIK IK;
}
