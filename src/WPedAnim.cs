/*
 * Wraps a pedestrian's Unity Animator. Init copies the serialized age, gender, type, mirror and
 * walking values into animator parameters, clears any pending dodge and fires a reset. Walk eases
 * the "Move" float toward a new speed, and Dodge sets or clears the dodge trigger and direction.
 * The owning pedestrian sets walking before it calls Init, so the animator starts in the matching
 * pose.
 */
using UnityEngine;

//An entire class for the animator because this grew out of hand
[System.Serializable]
public class WPedAnim {
     //PUBLIC FIELDS---------------------------------------------------------------
     public Animator model;
     public WPedType type;
     [Range(-1.01f, 1.01f)]
     public float age;
     [Range(-1.01f, 1.01f)]
     public float gender;
     public bool mirror;
     [HideInInspector]
     public bool walking;
     [HideInInspector]
     public float walk;

     //MONO FUNCTIONS--------------------------------------------------------------
     public void Init(string name) {
          if(model) {
               //update animator
               model.SetFloat("Age", age);
               model.SetFloat("Gender", gender);

               model.SetInteger("Type", (int)type);
               model.SetBool("Mirror", mirror);

               model.SetBool("Walk", walking);

               // Clearing Dodge before firing Reset keeps a dodge queued earlier from playing
               // after the reset.
               model.ResetTrigger("Triggers/Dodge");
               model.SetTrigger("Triggers/Reset");
          } else {
               Debug.Log("Pedestrian '" + name + "' has no Animator component assigned.");
          }
     }

     public void Walk(float speed, float delta = 0.1f) {
          // Moves the stored Move value a fraction delta of the way toward speed. For example,
          // Move 0, speed 2 and delta 0.1 give 0.2, while delta 1 sets speed outright.
          speed = Mathf.Lerp(model.GetFloat("Move"), speed, delta);
          model.SetFloat("Move", speed);
     }

     public void Dodge(bool dodge = true, float dir = 0) {
          if(dodge) {
               model.SetTrigger("Triggers/Dodge");
               model.SetFloat("Dodge", dir);
          } else {
               model.ResetTrigger("Triggers/Dodge");
          }
     }

     public enum WPedType {
          standard = 0,
          armsCrossed = 1,
          againstWall1 = 2,
          againstWall2 = 3,
          againstBarrier1 = 4,
          againstBarrier2 = 5,
          sitting1 = 6,
          sitting2 = 7,
          sitting3 = 8,
     }
     //---------------------------------------------------------------------
}
