/*
 * Turns a turret eye toward one target picked up by its trigger. Trigger enter stores the first
 * object on a see layer as lockon, and trigger exit clears it only when that same object leaves.
 * While lockon's position lies inside detectionField's bounds, FixedUpdate turns the eye toward
 * it.
 */
using UnityEngine;
using System.Linq;

public class WTurretCam : MonoBehaviour
{

    public Collider detectionField;
    public Transform eye;
    public LayerMask see;
    public Vector4 limits;

    public Transform lockon;

    public WShooter shooter;
    public GameObject sightLight;

    [Range(0.0f, 180.0f)]
    public float trackingPower;

    void FixedUpdate()
    {
        if (lockon != null)
        {
            Track(lockon);
        }
    }

    void DoSpray()
    {
        sightLight.gameObject.SetActive(false);
        shooter.enabled = false;
        enabled = false;
    }

    void Track(Transform target)
    {
        Vector3 toTarget = target.position - eye.position;
        // trackingPower is degrees converted to radians, so 90 lets the eye turn at most π/2
        // toward the target in each physics step.
        Vector3 lookDir = Vector3.RotateTowards(eye.forward, toTarget, (Mathf.PI * trackingPower) / 180.0f, 0.0f);
        if (detectionField.bounds.Contains(lockon.position))
        {
            eye.rotation = Quaternion.LookRotation(lookDir, transform.up);
        }
    }

    public bool TestSight(Transform eye, Transform other)
    {
        // OR-ing in the layer bit leaves see unchanged only when that layer is already in the
        // mask.
        return (see == (see | 1 << other.gameObject.layer) // test
            && !Physics.Linecast(eye.position, other.position, ~see.value)); // cast & exclusive on see mask
    }

    void OnTriggerEnter(Collider other)
    {
        if (see == (see | 1 << other.gameObject.layer) && lockon == null)
        {
            lockon = other.transform;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (see == (see | 1 << other.gameObject.layer) && other.transform == lockon)
        {
            lockon = null;
        }
    }
}
