using System;
using UnityEngine;

/// <summary>
/// Treated as a closed loop: the last point's next point is the first one. Make needs at least one
/// point, since it reads spline[0] before looping.
/// </summary>
[Serializable]
public class WSpline {
    public WSplinePoint[] spline;

    public void Make(float lerpLength = 0) {
        // Seeded with point 0's own forward, so the angle check never warns on the first point.
        Vector3 lastFwd = spline[0].point.forward;

        for (int i = 0; i < spline.Length; i++) {
            WSplinePoint current = spline[i];
            WSplinePoint next;
            // Wrap to the first point so the last point faces back toward the start and closes the
            // loop.
            if (i + 1 == spline.Length) {
                next = spline[0];
            }
            else {
                next = spline[i + 1];
            }

            // Check if the turn is too tight
            if (Vector3.Angle(current.point.forward, lastFwd) > 60f) {
                Debug.LogWarning("HEADS UP: A spline somewhere around " + current.point.position + " has a turn tighter than 60 degrees, which shouldn't break anything but might look funny in motion. Consider looking into it.");
            }


            // Setting this here so each spline point has an easy-to-get forward,
            // that doesn't break

            // The fwd of point includes the banking of the spline, because its what was running through unity 
            // at the editor level, due to the fact that unity quaternions are stupid and dumb
            // and you can't easily reset them to a None-ed level
            lastFwd = next.point.position - current.point.position;

            // Each point is turned to face the next one, so its tangent handles lie along that
            // chord.
            current.Make(lastFwd, lerpLength);
        }
    }

    /// <summary>
    /// First derivative of a quadratic Bezier. Example: p0 (0,0,0), p1 (1,0,0), p2 (2,0,0), t 0.5
    /// gives (2,0,0).
    /// </summary>
    public static Vector3 GetFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, float t) {
			return 2f * (1f - t) * (p1 - p0) + 2f * t * (p2 - p1);
		}

    /// <summary>
    /// Cubic Bezier by repeated lerping, with control points a.point, a's handle B, b's handle A
    /// and b.point. t 0 returns a's position and t 1 returns b's. The handles must already exist
    /// from Make.
    /// </summary>
    public static WSplineTransform LerpAlong(WSplinePoint a, WSplinePoint b, float t) {
        Vector3 lerpA = Vector3.Lerp(a.point.position, a.lerpPointB.position, t);
        Vector3 lerpB = Vector3.Lerp(a.lerpPointB.position, b.lerpPointA.position, t);
        Vector3 lerpC = Vector3.Lerp(b.lerpPointA.position, b.point.position, t);

        Vector3 lerpA2 = Vector3.Lerp(lerpA, lerpB, t);
        Vector3 lerpB2 = Vector3.Lerp(lerpB, lerpC, t);
        Vector3 lerpFinal = Vector3.Lerp(lerpA2, lerpB2, t);

        // This equals lerpB2 minus lerpA2, which is one third of the true derivative. It is not
        // normalised.
        Vector3 lerpDir = Vector3.Lerp(lerpB - lerpA, lerpC - lerpB, t);

        return new WSplineTransform(lerpFinal, lerpDir);
    }

    /// <summary>
    /// If the two forwards are opposite, the lerp at t 0.5 is a zero vector for LookRotation.
    /// </summary>
    public static Quaternion RotateAlong(WSplinePoint a, WSplinePoint b, Vector3 up, float t) {
        return Quaternion.LookRotation(Vector3.Lerp(a.point.forward, b.point.forward, t), up);
    }

    /// <summary>
    /// Only wraps the transforms. Handles are created only when make is true.
    /// </summary>
    public WSpline(Transform[] points, bool make = false, float length = 0) {
        spline = new WSplinePoint[points.Length];

        for (int i = 0; i < points.Length; i++) {
            spline[i] = new WSplinePoint(points[i]);
        }

        if (make) {
            Make(length);
        }
    }
}

[Serializable]
public class WSplineTransform {
    public Vector3 point;
    public Vector3 tangent;

    public WSplineTransform(Vector3 p, Vector3 t) {
        point = p;
        tangent = t;
    }
}

[Serializable]
public class WSplinePoint {
    public Transform point;
    public Transform lerpPointA;
    public Transform lerpPointB;

    /// <summary>
    /// Handles are found by child name and reused, so calling Make again does not duplicate them.
    /// </summary>
    public void Make(Vector3 fwd, float length = 0) {
        point.forward = fwd;

        lerpPointA = MakeLerp(lerpPointA, "Lerp Point A");
        lerpPointB = MakeLerp(lerpPointB, "Lerp Point B");

        // Set the lerp points to be 1 (or specified length) unit in forward/back respectively
        if (length <= 0) length = 1;
        lerpPointA.localPosition = Vector3.back * length;
        lerpPointB.localPosition = Vector3.forward * length;
    }

    private Transform MakeLerp(Transform lerp, string name) {
        lerp = point.Find(name);
        if (lerp == null) {
            lerp = new GameObject(name).transform;
            lerp.parent = point;

            // Zero local rotation and unit scale make the handle offsets follow the point's own
            // axes.
            lerp.localEulerAngles = Vector3.zero;
            lerp.localScale = Vector3.one;
        }
        return lerp;
    }

    public WSplinePoint(Transform p) {
        point = p;
    }
}
