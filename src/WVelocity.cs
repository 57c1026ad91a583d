using UnityEngine;

/// <summary>
/// A velocity split into speed and direction, refreshed by Update each step. At rest the
/// directions keep their last values, so they always stay usable as unit vectors.
/// </summary>
public class WVelocity
{
    /// <summary>
    /// The velocity as last given to Update.
    /// </summary>
    public Vector3 raw;
    /// <summary>
    /// The magnitude of raw.
    /// </summary>
    public float speed;
    /// <summary>
    /// The unit direction of raw; the last non-zero one while raw is zero.
    /// </summary>
    public Vector3 dir;
    /// <summary>
    /// The last horizontal direction (y = 0, unit length) raw had, kept while raw is still or
    /// straight up or down, so it can always serve as a LookRotation forward.
    /// </summary>
    public Vector3 lDir;

    const float minLength = 1E-05f;

    public WVelocity(Vector3 initialDir)
    {
        raw = Vector3.zero;
        speed = 0;
        dir = initialDir.magnitude > minLength ? initialDir.normalized : Vector3.forward;
        Vector3 flat = WGameStuff.Flatten(dir);
        lDir = flat.magnitude > minLength ? flat.normalized : Vector3.forward;
    }

    public void Update(Vector3 velocity)
    {
        raw = velocity;
        speed = velocity.magnitude;
        if (speed > minLength)
        {
            dir = velocity / speed;
        }

        Vector3 flat = WGameStuff.Flatten(velocity);
        if (flat.magnitude > minLength)
        {
            lDir = flat.normalized;
        }
    }
}
