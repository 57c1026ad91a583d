using UnityEngine;

/// <summary>
/// A copy of a transform's position and facing taken at construction and at each Update. It does
/// not follow the live transform in between, so it tells where the transform was (one frame ago,
/// or when a dodge started).
/// </summary>
public class WTransform
{
    public Vector3 position;
    public Vector3 forward;

    public WTransform(Transform tf)
    {
        Update(tf);
    }

    public void Update(Transform tf)
    {
        position = tf.position;
        forward = tf.forward;
    }
}
