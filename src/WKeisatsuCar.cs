/*
 * Chases a target with a wheeled vehicle steered by two NavMeshAgents: secondaryNav plans the path
 * to the target, and nav is sent to a steering point just ahead of the car whose velocity the car
 * aligns to. A Player-tagged rigidbody entering the trigger becomes the target; anything on the
 * collideWith layers zeroes nav's velocity. A forward raycast against walls redirects the goal,
 * triggers reversing or stops the car.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class WKeisatsuCar : MonoBehaviour
{
    public WVehicle car;
    public NavMeshAgent nav;
    public NavMeshAgent secondaryNav;
    public Transform target;
    public float speed;
    public float accel = 0.1f;
    public float steering;
    public float dotReverseThreshold = -0.1f;
    public LayerMask collideWith;

    float throttle;
    bool reverse;
    Vector3 targetPos;

    void Awake()
    {
        // Uses the WheelCollider substep API: speed threshold 1 with 10 substeps both below and
        // above it.
        car.properties.wheelCols[0].ConfigureVehicleSubsteps(1f, 10, 10);
        // Unparented so the path agent is not carried along by the car.
        secondaryNav.transform.parent = null;
        car.Init();
    }

    void FixedUpdate()
    {
        if (target != null)
        {
            Chase();
        }
        else
        {
            Stop();
        }

        // Pitch and roll are clamped to ±60 degrees every physics step.
        transform.eulerAngles = new Vector3(
            WGameStuff.ClampAngle(transform.eulerAngles.x, -60, 60), transform.eulerAngles.y,
            WGameStuff.ClampAngle(transform.eulerAngles.z, -60, 60));
    }

    void Chase()
    {
        Drive();
    }

    void Stop()
    {
        nav.speed = 0;
        car.Stand();
    }

    void Collide()
    {
        nav.velocity = Vector3.zero;
    }

    void Spot(Transform r)
    {
        target = r;
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.attachedRigidbody != null && other.attachedRigidbody.tag == "Player")
        {
            Transform r = other.attachedRigidbody.GetComponent<Transform>();
            if (r != null)
            {
                Spot(r);
            }
        }

        // Layer bitmask test, e.g. layer 8 checks bit 256.
        if ((collideWith.value & (1 << other.gameObject.layer)) != 0)
        {
            Collide();
        }
    }

    void Drive()
    {
        nav.speed = speed;
        // The first path corner past the agent's own position is the next steering goal; while
        // there is none yet, the target itself.
        secondaryNav.destination = target.position;

        Vector3[] corners = secondaryNav.path.corners;
        Vector3 dest = corners.Length > 1 ? corners[1] : target.position;

        RaycastHit wallTestResult = WallTest();
        if (wallTestResult.collider != null)
        {
            // Only near-vertical surfaces count as walls; hits whose normal has |y| of 0.5 or more
            // are ignored.
            if (Mathf.Abs(wallTestResult.normal.y) < 0.5f)
            {
                // A dot below 0.5 means a glancing hit, more than 60 degrees off head-on; the goal
                // moves along the reflected heading, five capsule heights from the hit point.
                if (Vector3.Dot(car.transform.forward, -wallTestResult.normal) < 0.5f)
                {
                    dest = wallTestResult.point + WGameStuff.Flatten(Vector3.Reflect(car.transform.forward, wallTestResult.normal)) * car.properties.capsule.height * 5f;
                }
                else if (reverse)
                {
                    // The goal lies just behind the car.
                    dest = car.transform.position - car.transform.forward;
                }
                else if (nav.velocity.sqrMagnitude < 5 * 5)
                {
                    // A head-on wall hit while slower than 5 units per second starts reversing.
                    reverse = true;
                }
                else
                {
                    Stop();
                }
            }
        }
        else
        {
            // Reversing only lasts while a wall is still ahead.
            reverse = false;
        }

        Vector3 dir = (dest - nav.nextPosition).normalized;
        Vector3 dirLocal = car.transform.InverseTransformVector(dir);

        // The sign of the local x component picks which side to steer toward.
        Vector3 signedRight = car.transform.right * Mathf.Sign(dirLocal.x) * steering;
        Vector3 centered = nav.nextPosition + car.transform.forward;
        // The side offset scales with the squared speed fraction: at half of nav.speed it is a
        // quarter of steering.
        Vector3 sides = centered + signedRight * (nav.velocity.sqrMagnitude / (nav.speed * nav.speed));

        // handoff is 1 when the goal is straight ahead, giving the centered point, and 0 when it
        // is sideways or behind, giving the full side offset.
        float handoff = Mathf.Clamp01(Vector3.Dot(car.transform.forward, dir));
        nav.destination = Vector3.Lerp(sides, centered, handoff);
        Debug.DrawLine(nav.destination, nav.destination + Vector3.up * 8f, Color.cyan);

        // Below 5 units per second the car keeps its current heading.
        if (nav.velocity.sqrMagnitude >= 5 * 5)
        {
            if (reverse)
            {
                car.Align(-nav.velocity);
            }
            else
            {
                car.Align(nav.velocity);
            }
        }
        car.Drive();
        car.Animate();
    }

    RaycastHit WallTest()
    {
        CapsuleCollider capsule = car.properties.capsule;
        RaycastHit hitInfo;
        // On a miss hitInfo stays default with a null collider, which Drive checks.
        Physics.Raycast(new Ray(capsule.transform.position, car.transform.forward * capsule.height), out hitInfo, capsule.height, collideWith.value);
        return hitInfo;
    }

    IEnumerator Reverse()
    {
        if (!reverse)
        {
            reverse = true;
            for (float t = 0f; t < 1f; t += Time.fixedDeltaTime)
            {
                yield return null;
            }
            while (nav.velocity.sqrMagnitude > 0.15f)
            {
                nav.destination = car.transform.position;
                yield return null;
            }

            reverse = false;
        }
    }
}
