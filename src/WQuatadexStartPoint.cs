/*
 * Marks a spawn location with a start velocity and a camera point.
 */
using UnityEngine;

public class WQuatadexStartPoint : MonoBehaviour
{
    public Vector3 startVelocity;
    public Transform camPoint;
}
