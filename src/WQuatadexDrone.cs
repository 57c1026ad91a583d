using UnityEngine;

public class WQuatadexDrone : MonoBehaviour
{
    //hit parts
    public Transform target;
    //current target

    //visuals
    public Transform visual;
    
    public WQuatadexDronePropeller propeller;
    public WQuatadexDroneTaser taser;
    
    public WSprayable sprayable;
    public GameObject sightLight;
    public AudioSource beeper;
    public WSoundEffect spotted;
    public WSoundEffect lost;

    //SIGHT
    //single hitbox for sight and collision - big sphere collider that just serves to disable or enable the rest of this otherwise. to rest or rise to flying
    public SphereCollider hitbox;
    
    //spits out a pos for it to move to thats basd on what the raycasting detects
    public SphereCollider avoidanceSphere;

    //too long distance from origin? abort chase
    public SphereCollider cullingSphere;

    //if something we can see enters this zone, we begin to check visibilities
    //if it exits, we lose sight
    public LayerMask chase;
    public LayerMask avoid;

    //rest for small avoidance only up down and backward from position - continual
    //flying moves towards state destination and avoids obstacles - from patrol or chase
    //chase actively goes after target when target is in its hitbox and until destination is reached, uninterrupted by avoidance (moves still happen) (and prob resumes patrol)

    public Vector4 speed;
    /// <summary>
    /// Lerp factors toward targetPos: x when not chasing, y when chasing.
    /// </summary>
    public Vector2 accel;
    public float rotLerp;
    public float chaseCountdown = 3;
    public float leanFactor = 1;
    public float leanLerp = 0.1f;

    //patrol limit
    public Transform[] patrolPath;
    public float patrolTolerance;

    Vector3 targetPos;
    Vector3 targetRot;

    Vector3 basePos;

    public bool isAvoiding = false;
    public bool isChasing = false;

    RaycastHit avoiding;
    int patrolPoint = 0;
    Vector3 prevPoint;
    Vector3 prevFwd;

    Vector3 vel;
    Vector3 prevPos;

    Vector3 lastTargetPos;

    float pTime = 0;

    void Awake()
    {
        basePos = prevPoint = transform.position;
        prevFwd = transform.forward;
    }

    void DoSpray()
    {
        sightLight.gameObject.SetActive(false);
    }

    void FixedUpdate()
    {
        // Priority order: sprayed, then avoiding, then chasing, then patrol. Move runs every step
        // regardless.
        if(sprayable.done == true)
        {
            Sprayed();
        }
        else if (isAvoiding == true)
        {
            Avoid(avoiding);
        }
        else if (isChasing == true)
        {
            if (target != null)
            {
                Chase(target.position);
            }
            else
            {
                Chase(lastTargetPos);
            }
        }
        else
        {
            Patrol();
        }
        Move();
    }

    //avoidance raycasting
    public void OnTriggerStay(Collider other)
    {
        //if we SphereCast within range, avoid it
        RaycastHit hit;

        // Casts the hitbox sphere toward targetPos, up to the avoidance radius, ignoring triggers.
        // This runs for any collider that stays inside the trigger.
        if (Physics.SphereCast(transform.position, hitbox.radius, targetPos - transform.position, out hit, avoidanceSphere.radius, avoid, QueryTriggerInteraction.Ignore))
        {
            isAvoiding = true;
            avoiding = hit;
        }
        else
        {
            isAvoiding = false;
        }
    }
    public void OnTriggerEnter(Collider other)
    {
        //is it a chase target? if so spot it
        if((1 << other.gameObject.layer & chase) != 0)
        {
            // Beeps only when the drone is not already chasing, so a re-entering target gets no
            // second beep.
            Spot(other.transform, !isChasing);
        }
    }

    public void OnTriggerExit(Collider other)
    {
        //is it a chase target? if so lose sight
        //or stop avoiding
        if ((1 << other.gameObject.layer & chase) != 0)
        {
            LoseSight();
        }
        else if((1 << other.gameObject.layer & avoid) != 0)
        {
            isAvoiding = false;
        }
    }


    public void Spot(Transform o, bool beep)
    {
        target = o;
        
        if (beep)
        {
            WAudio.PlaySound(spotted, beeper);
        }

        isChasing = true;
    }

    public void LoseSight()
    {
        // isChasing stays true, so the chase continues toward lastTargetPos until Lose or Reset.
        target = null;
    }

    public void Lose()
    {
        WAudio.PlaySound(lost, beeper);
        isChasing = false;
    }

    void Avoid(RaycastHit point)
    {
        RaycastHit hit;

        // Vertical escape is tried first: up, then down. Otherwise the target is pushed out from
        // the hit along its normal by twice the radius.
        bool clearTop = !Physics.SphereCast(transform.position, hitbox.radius, Vector3.up, out hit, avoidanceSphere.radius, avoid, QueryTriggerInteraction.Ignore);
        bool clearBottom = !Physics.SphereCast(transform.position, hitbox.radius, Vector3.down, out hit, avoidanceSphere.radius, avoid, QueryTriggerInteraction.Ignore);

        //vertical up or down preffered
        //raycast up, see if avoid pass - if not
        //raycast down, see if avoid pass - if not
        //poition target towards hit normal
        if (clearTop)
        {
            targetPos = transform.position + (transform.up * avoidanceSphere.radius);
        }
        else if (clearBottom)
        {
            targetPos = transform.position - (transform.up * avoidanceSphere.radius);
        }
        else
        {
            targetPos = point.point + (point.normal * avoidanceSphere.radius * 2);
        }
    }

    void Chase(Vector3 pos)
    {
        targetPos = pos;
        // Faces the flattened direction of travel rather than the target.
        targetRot = WGameStuff.Flatten(vel);

        if(target != null)
        {
            lastTargetPos = pos; //if target is autoset once its reached, then any loss of sight means we have arrived here
            return;
        }

        //stop chasing once we are close to the last known position of the target
        float sqrDistance = (pos - transform.position).sqrMagnitude;
        if(sqrDistance < (avoidanceSphere.radius * avoidanceSphere.radius))
        {
            Lose();
        }


        // A last known position beyond the culling radius sends the drone home.
        if(sqrDistance > (cullingSphere.radius*cullingSphere.radius))
        {
            Reset();
        }
    }

    void Patrol()
    {
        // With fewer than two patrol points, the drone holds at basePos.
        if (patrolPath.Length >= 2)
        {
            Transform nextPoint = patrolPath[patrolPoint];

            // One leg takes 1 / speed.w seconds. For example, w = 0.5 gives 2 seconds per leg.
            pTime += Time.fixedDeltaTime * speed.w;

            targetPos = Vector3.Lerp(prevPoint, nextPoint.position, pTime);
            targetRot = Vector3.Lerp(prevFwd, nextPoint.forward, pTime);

            //once the lerp completes, move on to the next patrol point
            if (pTime >= 1)
            {
                patrolPoint += 1;
                patrolPoint = WGameStuff.WraparoundClamp(patrolPoint, 0, patrolPath.Length - 1);

                pTime = 0;
                // The next leg starts from where the drone actually is, so any detour blends back
                // into the patrol.
                prevPoint = transform.position;
                prevFwd = transform.forward;
            }
        }
        else
        {
            targetPos = basePos;
        }
    }

    void Sprayed()
    {
        // Requires sprayable.taggedBy once done is set. The drone resets only after its tagger has
        // left the culling radius.
        if((sprayable.taggedBy.transform.position - transform.position).sqrMagnitude > cullingSphere.radius * cullingSphere.radius)
        {
            Reset();
        }
    }

    void Reset()
    {
        targetPos = basePos;
        patrolPoint = 0;
        transform.position = basePos;
        target = null;
        isAvoiding = false;
        isChasing = false;
        // Clearing the spray rate and undoing the tag makes the drone sprayable again.
        sprayable.sprayRate = 0;
        sprayable.Undo();
        sightLight.gameObject.SetActive(true);
    }

    void Move()
    {
        float s = isChasing == true ? speed.y : speed.x;
        float a = isChasing == true ? accel.y : accel.x;
        // Lerp first, then cap at s. For example, a = 0.1 with the target 10 away gives a point 1
        // away, and s = 0.5 limits the move to 0.5.
        Vector3 o = Vector3.Lerp(transform.position, targetPos, a);
        transform.position = Vector3.MoveTowards(transform.position, o, s);

        Vector3 f = Vector3.Lerp(transform.forward, targetRot, rotLerp);
        transform.forward = Vector3.RotateTowards(transform.forward, f, Mathf.Deg2Rad * speed.z, 0);

        // Displacement per fixed step, not per second.
        vel = transform.position - prevPos;
        prevPos = transform.position;

        Animate();
    }

    void Animate()
    {
        //roll lean
        Vector3 l = transform.InverseTransformVector(vel);
        // Forward motion pitches and sideways motion rolls the other way, as 90 degrees per unit
        // of local step times leanFactor.
        Vector3 d = new Vector3(l.z, 0, -l.x) * leanFactor * 90;
        visual.transform.localRotation = Quaternion.Lerp(visual.transform.localRotation, Quaternion.Euler(d), leanLerp);

        //rotor speed
        float f = WGameStuff.Flatten(vel).sqrMagnitude / (speed.y*speed.y) + (vel.y);
        propeller.rotor.localEulerAngles += (Vector3.forward * propeller.baseRotSpeed) + (Vector3.forward * (f*propeller.rotSpeedVariation));
        propeller.sound.pitch = propeller.basePitch + (f*propeller.pitchVariation);
        propeller.sound.volume = Mathf.Lerp(propeller.sound.volume, propeller.baseVolume, 0.05f);

        if(target != null)
        {
            // The taser is active only while a visible target is within range.
            bool inTaserRange = (target.position - transform.position).sqrMagnitude < taser.range*taser.range;
            taser.particles.gameObject.SetActive(inTaserRange);
            taser.sound.enabled = inTaserRange;
        }
        else
        {
            // Checking activeSelf means the taser is switched off only once after the target is
            // lost.
            if (taser.particles.gameObject.activeSelf)
            {
                taser.particles.gameObject.SetActive(false);
                taser.sound.enabled = false;
            }
        }
    }
}

[System.Serializable]
public class WQuatadexDroneTaser
{
    public AudioSource sound;
    public ParticleSystem particles;
    public float range;
}
