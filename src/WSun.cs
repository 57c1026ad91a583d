/*
 * Rotates this object in place about its negative right axis at one degree per second.
 */
using UnityEngine;

public class WSun : MonoBehaviour
{

    void Update()
    {
        transform.RotateAround(transform.position, -transform.right, Time.deltaTime);
    }
}
