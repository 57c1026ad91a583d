/*
 * Makes an animal fly off when a collider whose rigidbody is tagged Player, or a rigidbody-less
 * collider tagged Hazard, enters its trigger while flyAway is set. FlyAway turns it randomly,
 * plays the fly animation and dodge sound, and culls it once the clip has run. OnEnable restores
 * the idle pose, so an animal that is enabled again can fly once more. The state field keeps a
 * flight from restarting.
 */
using UnityEngine;
using System.Collections;

public class WPedAnimal : MonoBehaviour
{
    public Animator model;
    public WCullable cullable;
    int state;
    const int s_standing = 0;
    const int s_pet = 100;
    const int s_dodging = 1000;

    public bool dodge;
    public bool flyAway;

    public AudioSource voice;
    public WSoundEffect dodgeSound;

    void OnTriggerEnter(Collider other)
    {
        if (state != s_dodging)
        {
            // With a rigidbody present, only its Player tag counts; the Hazard tag is checked only
            // on colliders without a rigidbody.
            if (other.attachedRigidbody != null)
            {
                if (other.attachedRigidbody.tag == "Player")
                {
                    Dodge(other.attachedRigidbody.transform);
                }
            }
            else if (other.tag == "Hazard")
            {
                Dodge(other.transform);
            }
        }
    }

    void OnEnable()
    {
        if (flyAway) FlyReset();
    }

    void FlyAway()
    {
        // Only a standing animal takes off, so more trigger hits during a flight do nothing.
        if (state == s_standing)
        {
            state = s_dodging;
            transform.Rotate(Vector3.up * Random.Range(0f, 359f));
            model.Play("fly", 0);
            WAudio.PlaySound(dodgeSound, voice);
            StartCoroutine(FlyAwayDisable());
        }
    }

    IEnumerator FlyAwayDisable()
    {
        // Waits a frame, so the animator has entered "fly", then for that state's length, then
        // culls the animal.
        yield return null;
        yield return new WaitForSeconds(model.GetCurrentAnimatorStateInfo(0).length);
        cullable.Cull();
    }

    void FlyReset()
    {
        // Puts the model back at the root's origin and picks a new random heading before returning
        // to idle.
        model.transform.localPosition = Vector3.zero;
        transform.Rotate(Vector3.up * Random.Range(0f, 359f));
        model.Play("idle", 0);
        state = s_standing;
    }

    public void Pet()
    {
        model.SetTrigger("Pet");
    }

    void Dodge(Transform player)
    {
        if (flyAway) FlyAway();
    }
}
