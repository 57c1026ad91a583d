/*
 * Serialized tuning a pedestrian reads: walk and dodge speeds, route options, the collider and
 * layers for ground rays, and its voice sound.
 */
using UnityEngine;

[System.Serializable]
public class WPedProperties {
     //PUBLIC FIELDS---------------------------------------------------------------
     public bool tank;
     public float walkSpeed;
     public float dodgeSpeed;
     public bool backAndForth;
     public bool teleport;
     public int startAt;
     public CapsuleCollider collider;
     public LayerMask collideWith;
     public WSoundEffect voice;
     public AudioSource audio;
}
