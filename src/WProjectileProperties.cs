using UnityEngine;

[System.Serializable]
public class WProjectileProperties {
     //What all objects the projectile will collide with
     public LayerMask collideWith;
     public bool ripper;
     public bool alwaysExplode;

     //Seconds until it's pooled after exploding
     public float stayAfterExploding;
}
