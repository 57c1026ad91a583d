/*
 * An NPC that chases a spotted Player-tagged rider, tires as it runs, recovers, and grabs the
 * rider on contact. FixedUpdate picks one behaviour by priority: holding, resting, chasing, else
 * walking back to spawn. Energy drains with speed; while tired the sight trigger is off until
 * energy refills. Grab parents it to the rider and ThrownOff undoes that, leaving it tired at half
 * energy. Awake records the spawn pose used by ToSpawn and Reset.
 */
using UnityEngine;
using UnityEngine.AI;

public class WMook : MonoBehaviour
{
    public float speed = 2f;
    public float baseEnergy = 10f;
    public float energy = 10f;
    public float recoveryMul = 1f;

    public Animator anim;
    public CapsuleCollider col;
    public Collider sight;
    public AudioSource mouth;
    public WSoundEffect yells;
    Vector3 basePos;
    Quaternion baseRot;

    public NavMeshAgent nav;
    public WRider target;
    public bool grab;
    public bool tired;
    float chase;
    Transform tf;
    Transform baseParent;
    Vector3 grabPoint;

    void Awake()
    {
        tf = transform;
        basePos = transform.position;
        baseRot = transform.rotation;
        baseParent = transform.parent;
    }

    void Update()
    {
        AnimUpdate();
    }

    void AnimUpdate()
    {
        // Eases 10% per frame toward squared speed clamped to 1, so any speed of 1 or more reads
        // as full chase.
        chase = Mathf.Lerp(chase, Mathf.Clamp01(nav.velocity.sqrMagnitude), 0.1f);
        anim.SetFloat("Energy", energy / baseEnergy);
        anim.SetFloat("Chase", chase);
        if (target != null)
        {
            // Squared distance over 256, so 1.0 means 16 units away.
            anim.SetFloat("Distance", (target.transform.position - tf.position).sqrMagnitude / 256f);
        }
    }

    void FixedUpdate()
    {
        if (grab)
        {
            Hold();
        }
        else if (tired)
        {
            Tired();
        }
        else if (target != null)
        {
            Chase();
        }
        else
        {
            ToSpawn();
        }
    }

    void Chase()
    {
        nav.SetDestination(target.transform.position);
        // Drains 2 × (speed / nav.speed)² per second; at full speed, energy 10 lasts 5 seconds.
        energy -= Time.fixedDeltaTime * (nav.velocity.sqrMagnitude / (nav.speed * nav.speed)) * 2;
        if (energy <= 0)
        {
            tired = true;
            sight.enabled = false;
        }
    }

    void ToSpawn()
    {
        nav.destination = basePos;
    }

    void Tired()
    {
        // At recoveryMul 1, refilling from 0 to 10 takes 10 seconds, or 5 from the half energy
        // ThrownOff leaves.
        energy += Time.fixedDeltaTime * recoveryMul;
        energy = Mathf.Clamp(energy, 0, baseEnergy);

        if (energy >= baseEnergy)
        {
            // A full recovery forgets the target, so it walks home until spotted again.
            target = null;
            tired = false;
            sight.enabled = true;
        }
    }

    void Grab()
    {
        target.Grabbed(true, this);

        // The rider may refuse the grab; it only attaches if the rider lists it in grabbedBy.
        if (target.state.grabbedBy.Contains(this))
        {
            grab = true;
            sight.enabled = false;
            anim.SetBool("Grab", true);
            transform.SetParent(target.transform, true);
            // The offset is stored flattened in the rider's local space; Hold reapplies it each
            // step and turns to face the rider.
            grabPoint = target.transform.InverseTransformVector(WGameStuff.Flatten(transform.position - target.transform.position));
            // The agent stays disabled while attached; ThrownOff enables it again.
            nav.enabled = false;
        }
    }

    void Hold()
    {
        transform.localPosition = grabPoint;
        transform.localRotation = Quaternion.LookRotation(WGameStuff.Flatten(-transform.localPosition));
    }

    public void ThrownOff()
    {
        target.Grabbed(false, this);
        nav.velocity = Vector3.zero;
        anim.SetBool("Grab", false);
        tired = true;
        sight.enabled = false;
        nav.enabled = true;
        energy = baseEnergy * 0.5f;
        transform.SetParent(baseParent, true);
        transform.localScale = Vector3.one;
        grab = false;
    }

    void S_Yell()
    {
        WAudio.PlayInterruptible(yells, mouth);
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.attachedRigidbody != null && other.attachedRigidbody.tag == "Player")
        {
            WRider r = other.attachedRigidbody.GetComponent<WRider>();
            if (r != null)
            {
                Spot(r);
            }
        }
    }

    void Spot(WRider t)
    {
        // The rider is notified only when the target changes, but the yell plays on every entry.
        if(target != t)
        {
            target = t;
            t.Spotted();
        }
        S_Yell();
    }

    void OnCollisionEnter(Collision other)
    {
        // Only a collision with the current target's own rigidbody object starts a grab.
        if (target != null && other.rigidbody != null && other.rigidbody.gameObject == target.gameObject)
        {
            Grab();
        }
    }

    public void Reset()
    {
        target = null;
        // Warp moves the agent to spawn directly instead of pathing there.
        nav.Warp(basePos);
        transform.rotation = baseRot;
        energy = baseEnergy;
    }

}
