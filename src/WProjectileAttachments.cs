using UnityEngine;

[System.Serializable]
public class WProjectileAttachments {
     //Object in scene that follows a target
     public WProjectileHoming homing; //Homing stuff
}
