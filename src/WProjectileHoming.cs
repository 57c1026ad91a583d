/*
 * While lockedOn, each physics step turns the attached projectile's velocity toward lockon by at
 * most homingPower degrees, keeping its speed, and rotates the projectile to face the new
 * velocity.
 */
using UnityEngine;

public class WProjectileHoming : MonoBehaviour {
     [Range(0, 180)]
     public float homingPower;
     public bool lockedOn = false;

     public Transform lockon;
     public WProjectile attachedTo;

     private void FixedUpdate() {
          if(lockedOn)
               Seek(lockon);
     }

     //Find target
     private void Seek(Transform target) {
          Vector3 velocity = attachedTo.rigidBody.velocity;

          Vector3 aim = target.position - transform.position;
          Vector3 turnedVelocity = Vector3.RotateTowards(velocity, aim, Mathf.Deg2Rad * homingPower, 0);
          
          attachedTo.rigidBody.AddForce(turnedVelocity - velocity, ForceMode.VelocityChange);

          attachedTo.transform.rotation = Quaternion.LookRotation(turnedVelocity, transform.up);
     }
}
