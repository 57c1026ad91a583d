/*
* W.I.P - Override System
* ---------------------------------------
* WProp.cs
*
* This script allows physical objects to
* mess with the player on touch! Fun!
*/

using UnityEngine;

public class WProp : MonoBehaviour {
     private void OnCollisionEnter(Collision other) { PropCol(other); }
     private void OnCollisionStay(Collision other) { PropCol(other); }

     /// <summary>
     /// Only the first contact is checked for the player.
     /// </summary>
     private void PropCol(Collision contact) {
          Rigidbody hit = contact.contacts[0].otherCollider.attachedRigidbody;

          //Found Rigidbody!
          if(hit != null && hit.gameObject.CompareTag("Player")) {
               // Subtracts the impulse straight from velocity, ignoring the player's mass, so
               // pushes also repeat every frame the contact lasts.
               hit.velocity -= contact.impulse;
          }
     }
}
