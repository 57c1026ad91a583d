using UnityEngine;

/// <summary>
/// One straight segment of a rail. It starts at this transform and runs length units along its
/// forward; the rider rides along forward with this transform's up as its up, and passes on to
/// next or previous at the ends (an end without one drops the rider off).
/// </summary>
public class GrindableWaypoint : MonoBehaviour
{
    /// <summary>
    /// The rail's surface, which picks the grind sounds; the order matches WRiderAudio's material
    /// indices (m_concrete, m_metal, m_dirt, m_water).
    /// </summary>
    public enum SurfaceMaterial
    {
        concrete,
        metal,
        dirt,
        water
    }

    public float length = 1;
    /// <summary>
    /// Nudges the direction the rider takes on getting on: a magnitude of 1 or more forces
    /// forward (positive) or backward (negative), a smaller one is added to the sign of the
    /// rider's motion along the rail.
    /// </summary>
    public float bias = 0;
    /// <summary>
    /// Multiplies the pull of the slope along this segment.
    /// </summary>
    public float gravity = 1;
    /// <summary>
    /// Multiplies the rider's friction while on this segment.
    /// </summary>
    public float friction = 1;
    public GrindableWaypoint next;
    public GrindableWaypoint previous;
    public SurfaceMaterial material;
}

/// <summary>
/// Marks a rail for the AI graph (WQuatadexRiderAINode.grind); the rail itself is made of its
/// GrindableWaypoints.
/// </summary>
public class Grindable : MonoBehaviour
{
}
