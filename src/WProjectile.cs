/*
* W.I.P - Override System
* ---------------------------------------
* WProjectile.cs
*
* Projectiles control all things the player's weapon
* can shoot out aside from changing its appearance
*/

using UnityEngine;
using System.Collections;

/// <summary>
/// Pooled shot: on enable it starts a lifetime timer and launches on the next physics step.
/// Entering a trigger on a collideWith layer halts it, plays the impact and pools it after
/// stayAfterExploding seconds.
/// </summary>
public class WProjectile : MonoBehaviour {
     //PUBLIC FIELDS---------------------------------------------------------------
     public Rigidbody rigidBody;
     public Collider physical;
     public WEffect impact;
     public float speed = 0;
     public float range;
     public WProjectileProperties properties;

     public WProjectileAttachments attachments;

     //When initiated, the shell lives for a specific amount of seconds
     protected virtual void OnEnable() {
          // Lifetime is range over speed, so range 50 at speed 25 lives 2 seconds. With zero or
          // negative speed, range is used as seconds directly.
          float lifetime = range;
          if(speed > 0)
               lifetime = range / speed;

          LiveFor(lifetime);
          // Velocity and the collider are set only after the next fixed update.
          StartCoroutine(Fire());      //But do after the next physics update
     }

     protected IEnumerator Fire() {
          yield return new WaitForFixedUpdate();
          rigidBody.velocity = transform.forward * speed;
          physical.enabled = true;
     }

     protected void LiveFor(float lifetime, bool destroy = false) {
          StartCoroutine(WGameStuff.Live(gameObject, lifetime, destroy));
     }

     protected void Explode() {
          // Adding the negated velocity as a velocity change brings the body to rest.
          rigidBody.AddForce(-rigidBody.velocity, ForceMode.VelocityChange);

          if(impact)
               Unpool(impact, transform).Play();

          physical.enabled = false;

          if(attachments.homing)
               Destroy(attachments.homing);

          PoolIn(gameObject, properties.stayAfterExploding);
     }

     //POOLING---------------------------------------------------------------------
     private WEffect Unpool(WEffect effect, Transform tf) {
          return WGameStuff.pooling.Unpool(effect, tf);
     }

     private void PoolIn(GameObject subject, float seconds) {
          StartCoroutine(PoolInSeconds(subject, seconds));
     }

     private IEnumerator PoolInSeconds(GameObject subject, float seconds) {
          yield return new WaitForSeconds(seconds);
          Pool(subject);
     }

     private void Pool(GameObject subject) {
          WGameStuff.pooling.Pool(subject);
     }

     //MONO FUNCTIONS--------------------------------------------------------------
     private void OnTriggerEnter(Collider other) {          
          // Shifting 1 by the layer index tests that layer's bit in the mask; layer 8, for
          // example, checks bit 256.
          if((properties.collideWith & (1 << other.gameObject.layer)) != 0) {
               Explode();
          }
     }
}
