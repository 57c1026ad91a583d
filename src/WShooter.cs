/*
 * Fires projectiles at anything on the see layers that stays inside its trigger. Fire waits
 * chargeTime, plays an optional pooled muzzle flash, takes a projectile from the pool, applies
 * speed and range when they are positive, detaches it from the shooter, and hands it to an
 * attached homing component. ready stays false from the start of the charge until the cooldown
 * ends, which gates OnTriggerStay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WShooter : MonoBehaviour
{
    public bool ready = true;

    public float speed;
    public float range;

    public float cooldown;

    public Collider sight;
    public LayerMask see;

    public WEffect flash;
    public WProjectile projectile;

    public WShooterProperties properties;
    public WShooterAttachments attachments;

    #region Cooldown
    public IEnumerator DoCooldown()
    {
        ready = false;
        yield return new WaitForSeconds(cooldown);
        ready = true;
    }

    public void Cooldown()
    {
        StartCoroutine(DoCooldown());
    }
    #endregion

    protected void OnTriggerStay(Collider other)
    {
        // OR-ing the layer's bit into see leaves see unchanged only if that bit was already set:
        // layer 8 is bit 256, which must be in the mask.
        if (see == (see | (1 << other.gameObject.layer)) && ready)
        {
            Fire();
        }
    }

    #region Firing
    public void Fire()
    {
        StartCoroutine(Fire(properties.chargeTime));
    }

    private IEnumerator Fire(float chargeTime)
    {
        // ready is cleared at once, so OnTriggerStay cannot start more charges while this one is
        // waiting.
        ready = false;

        yield return new WaitForSeconds(chargeTime);

        if (flash != null)
        {
            //Flash
            Unpool(flash, transform).Play();
        }

        //Projectile
        WProjectile proj = WGameStuff.pooling.Unpool(projectile, transform);

        // A value of 0 or less keeps the projectile's own setting.
        if (speed > 0)
        {
            proj.speed = speed;
        }

        if (range > 0)
        {
            proj.range = range;
        }

        proj.physical.enabled = true;
        proj.transform.SetParent(null);

        //Attachments
        if (attachments.homing != null)
        {
            attachments.homing.AttachTo(proj);
        }

        // The cooldown starts only after firing, so shots are at least chargeTime plus cooldown
        // apart.
        Cooldown();
    }
    #endregion 

    public bool TestSight(Transform eye, Transform other)
    {
        // The line is tested against every layer outside see, so targets on see layers never block
        // their own sight line; other colliders do.
        return see == (see | (1 << other.gameObject.layer)) && !Physics.Linecast(eye.position, other.position, ~see);
    }

    #region Pooling
    protected WEffect Unpool(WEffect effect, Transform tf)
    {
        return WGameStuff.pooling.Unpool(effect, tf);
    }
    #endregion
}

[Serializable]
public class WShooterProperties
{
    public float chargeTime;
}

[Serializable]
public class WShooterAttachments
{
    public WShooterHoming homing;
}
