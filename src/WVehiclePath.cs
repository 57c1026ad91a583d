/*
 * Holds an array of waypoint transforms assigned in the inspector.
 */
using UnityEngine;

public class WVehiclePath : MonoBehaviour
{
    public Transform[] waypoints;
}
