/*
 * Tracks targets on the shooter's see layers that enter this trigger while in sight, and gives
 * each projectile the shooter fires a WProjectileHoming aimed at the first tracked target.
 * WShooter.Fire calls AttachTo; the trigger callbacks maintain the lockon list in between.
 */
using System.Collections.Generic;
using UnityEngine;

public class WShooterHoming : MonoBehaviour
{
    [Range(0, 180)]
    public float homingPower;
    public List<Transform> lockon;
    public WShooter attachedTo;

    private void Awake()
    {
        lockon = new List<Transform>();
    }

    public void AttachTo(WProjectile projectile)
    {
        WProjectileHoming homing = projectile.gameObject.AddComponent<WProjectileHoming>();

        projectile.attachments.homing = homing;
        homing.attachedTo = projectile;

        // A power of 0 keeps the homing component's own default.
        if (homingPower > 0)
        {
            homing.homingPower = homingPower;
        }

        // The lock fields are reset first, so a projectile fired with no target tracked does not
        // lock on.
        homing.lockedOn = false;
        homing.lockon = null;

        if (lockon.Count > 0)
        {
            homing.lockedOn = true;
            homing.lockon = lockon[0];
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Sight is checked only on entry, so a target that enters while blocked is not tracked
        // even if it later comes into view.
        if (attachedTo.see == (attachedTo.see | (1 << other.gameObject.layer)) && attachedTo.TestSight(transform, other.transform))
        {
            lockon.Add(other.transform);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (attachedTo.see == (attachedTo.see | (1 << other.gameObject.layer)))
        {
            // Exit removes without a sight check; removing a target that was never added does
            // nothing.
            lockon.Remove(other.transform);
        }
    }
}
