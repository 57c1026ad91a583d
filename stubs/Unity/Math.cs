// A plain stand-in for Unity's math types (not Unity itself): Vector2, Vector2Int, Vector3, Vector4,
// Quaternion, Mathf, Color, Bounds, Ray, Rect, Random, AnimationCurve, Keyframe, LayerMask and
// Resolution. Only the members the game and the other stand-in files use, computed with Unity's own
// formulas and conventions (left-handed, degrees, Euler order Z then X then Y, Unity's epsilons).
using System;
using System.Globalization;

namespace UnityEngine
{
  [Serializable]
  public struct Vector2
  {
    public const float kEpsilon = 0.00001F;

    public float x;
    public float y;

    public Vector2(float x, float y) { this.x = x; this.y = y; }

    public static Vector2 up => new Vector2(0F, 1F);

    public float magnitude => (float)Math.Sqrt(x * x + y * y);

    public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
    public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
    public static Vector2 operator *(float d, Vector2 a) => new Vector2(a.x * d, a.y * d);
    public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);

    public static bool operator ==(Vector2 lhs, Vector2 rhs)
    {
      float dx = lhs.x - rhs.x;
      float dy = lhs.y - rhs.y;
      return (dx * dx + dy * dy) < kEpsilon * kEpsilon;
    }
    public static bool operator !=(Vector2 lhs, Vector2 rhs) => !(lhs == rhs);

    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0F);

    public override bool Equals(object other) => other is Vector2 v && x.Equals(v.x) && y.Equals(v.y);
    public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2);
    public override string ToString() => "(" + F(x, "F2") + ", " + F(y, "F2") + ")";

    /// <summary>Invariant fixed-point text; a value that rounds to zero shows no minus sign, as in Unity.</summary>
    internal static string F(float f, string format)
    {
      string s = f.ToString(format, CultureInfo.InvariantCulture.NumberFormat);
      return s.StartsWith("-") && s.Trim('-', '0', '.').Length == 0 ? s.Substring(1) : s;
    }
  }

  [Serializable]
  public struct Vector2Int
  {
    public int x { get; set; }
    public int y { get; set; }

    public Vector2Int(int x, int y) { this.x = x; this.y = y; }

    public static bool operator ==(Vector2Int lhs, Vector2Int rhs) => lhs.x == rhs.x && lhs.y == rhs.y;
    public static bool operator !=(Vector2Int lhs, Vector2Int rhs) => !(lhs == rhs);

    public override bool Equals(object other) => other is Vector2Int v && this == v;
    public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2);
    public override string ToString() => "(" + x.ToString(CultureInfo.InvariantCulture) + ", " + y.ToString(CultureInfo.InvariantCulture) + ")";
  }

  [Serializable]
  public struct Vector3
  {
    public const float kEpsilon = 0.00001F;
    public const float kEpsilonNormalSqrt = 1e-15F;

    public float x;
    public float y;
    public float z;

    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

    public static Vector3 zero => new Vector3(0F, 0F, 0F);
    public static Vector3 one => new Vector3(1F, 1F, 1F);
    public static Vector3 forward => new Vector3(0F, 0F, 1F);
    public static Vector3 back => new Vector3(0F, 0F, -1F);
    public static Vector3 up => new Vector3(0F, 1F, 0F);
    public static Vector3 down => new Vector3(0F, -1F, 0F);
    public static Vector3 left => new Vector3(-1F, 0F, 0F);
    public static Vector3 right => new Vector3(1F, 0F, 0F);

    public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
    public float sqrMagnitude => x * x + y * y + z * z;

    /// <summary>The unit vector, or zero when the length is kEpsilon or less.</summary>
    public Vector3 normalized
    {
      get
      {
        float mag = magnitude;
        return mag > kEpsilon ? this / mag : zero;
      }
    }

    public static float Dot(Vector3 lhs, Vector3 rhs) => lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z;

    public static Vector3 Cross(Vector3 lhs, Vector3 rhs)
    {
      return new Vector3(lhs.y * rhs.z - lhs.z * rhs.y, lhs.z * rhs.x - lhs.x * rhs.z, lhs.x * rhs.y - lhs.y * rhs.x);
    }

    public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

    public static float Distance(Vector3 a, Vector3 b)
    {
      float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
      return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
    }

    /// <summary>Lerp with t clamped to 0..1.</summary>
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
    {
      t = Mathf.Clamp01(t);
      return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
    }

    public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
    {
      float tx = target.x - current.x, ty = target.y - current.y, tz = target.z - current.z;
      float sqdist = tx * tx + ty * ty + tz * tz;
      if (sqdist == 0 || (maxDistanceDelta >= 0 && sqdist <= maxDistanceDelta * maxDistanceDelta)) return target;
      float dist = (float)Math.Sqrt(sqdist);
      return new Vector3(current.x + tx / dist * maxDistanceDelta, current.y + ty / dist * maxDistanceDelta, current.z + tz / dist * maxDistanceDelta);
    }

    /// <summary>
    /// Turns current toward target by at most maxRadiansDelta and changes its length by at most
    /// maxMagnitudeDelta, as Unity's native RotateTowards does.
    /// </summary>
    public static Vector3 RotateTowards(Vector3 current, Vector3 target, float maxRadiansDelta, float maxMagnitudeDelta)
    {
      float lhsMag = current.magnitude;
      float rhsMag = target.magnitude;
      if (lhsMag > kEpsilon && rhsMag > kEpsilon)
      {
        Vector3 lhsNorm = current / lhsMag;
        Vector3 rhsNorm = target / rhsMag;
        float dot = Dot(lhsNorm, rhsNorm);
        if (dot > 1.0F - kEpsilon) return MoveTowards(current, target, maxMagnitudeDelta);
        Vector3 axis;
        float angle;
        if (dot < -1.0F + kEpsilon)
        {
          axis = OrthoNormalVectorFast(lhsNorm);
          angle = maxRadiansDelta;
        }
        else
        {
          axis = Cross(lhsNorm, rhsNorm).normalized;
          angle = Math.Min(maxRadiansDelta, (float)Math.Acos(dot));
        }
        return RotateAroundAxis(lhsNorm, axis, angle) * ClampedMove(lhsMag, rhsMag, maxMagnitudeDelta);
      }
      return MoveTowards(current, target, maxMagnitudeDelta);
    }

    static float ClampedMove(float lhs, float rhs, float clampedDelta)
    {
      float delta = rhs - lhs;
      if (delta > 0.0F) return lhs + Math.Min(delta, clampedDelta);
      return lhs - Math.Min(-delta, clampedDelta);
    }

    static Vector3 OrthoNormalVectorFast(Vector3 n)
    {
      const float k1OverSqrt2 = 0.7071067811865475244008443621048490F;
      if (Math.Abs(n.z) > k1OverSqrt2)
      {
        float k = 1.0F / (float)Math.Sqrt(n.y * n.y + n.z * n.z);
        return new Vector3(0F, -n.z * k, n.y * k);
      }
      else
      {
        float k = 1.0F / (float)Math.Sqrt(n.x * n.x + n.y * n.y);
        return new Vector3(-n.y * k, n.x * k, 0F);
      }
    }

    /// <summary>Rotation matrix about a unit axis (Unity's Matrix3x3f.SetAxisAngle) applied to v.</summary>
    static Vector3 RotateAroundAxis(Vector3 v, Vector3 axis, float radians)
    {
      float s = (float)Math.Sin(radians), c = (float)Math.Cos(radians);
      float vx = axis.x, vy = axis.y, vz = axis.z;
      float xx = vx * vx, yy = vy * vy, zz = vz * vz;
      float xy = vx * vy, yz = vy * vz, zx = vz * vx;
      float xs = vx * s, ys = vy * s, zs = vz * s;
      float oneC = 1 - c;
      float m00 = oneC * xx + c, m01 = oneC * xy - zs, m02 = oneC * zx + ys;
      float m10 = oneC * xy + zs, m11 = oneC * yy + c, m12 = oneC * yz - xs;
      float m20 = oneC * zx - ys, m21 = oneC * yz + xs, m22 = oneC * zz + c;
      return new Vector3(m00 * v.x + m01 * v.y + m02 * v.z, m10 * v.x + m11 * v.y + m12 * v.z, m20 * v.x + m21 * v.y + m22 * v.z);
    }

    public static Vector3 ClampMagnitude(Vector3 vector, float maxLength)
    {
      float sqrmag = vector.sqrMagnitude;
      if (sqrmag > maxLength * maxLength)
      {
        float mag = (float)Math.Sqrt(sqrmag);
        return new Vector3(vector.x / mag * maxLength, vector.y / mag * maxLength, vector.z / mag * maxLength);
      }
      return vector;
    }

    /// <summary>The unsigned angle in degrees (0..180); 0 when either vector is (nearly) zero.</summary>
    public static float Angle(Vector3 from, Vector3 to)
    {
      float denominator = (float)Math.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
      if (denominator < kEpsilonNormalSqrt) return 0F;
      float dot = Mathf.Clamp(Dot(from, to) / denominator, -1F, 1F);
      return (float)Math.Acos(dot) * Mathf.Rad2Deg;
    }

    public static Vector3 ProjectOnPlane(Vector3 vector, Vector3 planeNormal)
    {
      float sqrMag = Dot(planeNormal, planeNormal);
      if (sqrMag < Mathf.Epsilon) return vector;
      float dot = Dot(vector, planeNormal);
      return new Vector3(vector.x - planeNormal.x * dot / sqrMag, vector.y - planeNormal.y * dot / sqrMag, vector.z - planeNormal.z * dot / sqrMag);
    }

    public static Vector3 Reflect(Vector3 inDirection, Vector3 inNormal)
    {
      float factor = -2F * Dot(inNormal, inDirection);
      return new Vector3(factor * inNormal.x + inDirection.x, factor * inNormal.y + inDirection.y, factor * inNormal.z + inDirection.z);
    }

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

    /// <summary>True when the vectors are closer than kEpsilon.</summary>
    public static bool operator ==(Vector3 lhs, Vector3 rhs)
    {
      float dx = lhs.x - rhs.x, dy = lhs.y - rhs.y, dz = lhs.z - rhs.z;
      return dx * dx + dy * dy + dz * dz < kEpsilon * kEpsilon;
    }
    public static bool operator !=(Vector3 lhs, Vector3 rhs) => !(lhs == rhs);

    public override bool Equals(object other) => other is Vector3 v && x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z);
    public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
    public override string ToString() => "(" + Vector2.F(x, "F2") + ", " + Vector2.F(y, "F2") + ", " + Vector2.F(z, "F2") + ")";
  }

  [Serializable]
  public struct Vector4
  {
    public const float kEpsilon = 0.00001F;

    public float x;
    public float y;
    public float z;
    public float w;

    public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public static bool operator ==(Vector4 lhs, Vector4 rhs)
    {
      float dx = lhs.x - rhs.x, dy = lhs.y - rhs.y, dz = lhs.z - rhs.z, dw = lhs.w - rhs.w;
      return dx * dx + dy * dy + dz * dz + dw * dw < kEpsilon * kEpsilon;
    }
    public static bool operator !=(Vector4 lhs, Vector4 rhs) => !(lhs == rhs);

    public override bool Equals(object other) => other is Vector4 v && x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z) && w.Equals(v.w);
    public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
    public override string ToString() => "(" + Vector2.F(x, "F2") + ", " + Vector2.F(y, "F2") + ", " + Vector2.F(z, "F2") + ", " + Vector2.F(w, "F2") + ")";
  }

  [Serializable]
  public struct Quaternion
  {
    public const float kEpsilon = 0.000001F;

    public float x;
    public float y;
    public float z;
    public float w;

    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public static Quaternion identity => new Quaternion(0F, 0F, 0F, 1F);

    public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

    /// <summary>Unit quaternion, or identity when the length is below Mathf.Epsilon.</summary>
    public Quaternion normalized
    {
      get
      {
        float mag = (float)Math.Sqrt(Dot(this, this));
        if (mag < Mathf.Epsilon) return identity;
        return new Quaternion(x / mag, y / mag, z / mag, w / mag);
      }
    }

    /// <summary>Rotation by z degrees about z, then x about x, then y about y.</summary>
    public static Quaternion Euler(float x, float y, float z)
    {
      float hx = x * Mathf.Deg2Rad * 0.5F, hy = y * Mathf.Deg2Rad * 0.5F, hz = z * Mathf.Deg2Rad * 0.5F;
      Quaternion qX = new Quaternion((float)Math.Sin(hx), 0F, 0F, (float)Math.Cos(hx));
      Quaternion qY = new Quaternion(0F, (float)Math.Sin(hy), 0F, (float)Math.Cos(hy));
      Quaternion qZ = new Quaternion(0F, 0F, (float)Math.Sin(hz), (float)Math.Cos(hz));
      return (qY * qX) * qZ;
    }

    public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

    /// <summary>Euler angles in degrees (order Z, X, Y), each in 0..360.</summary>
    public Vector3 eulerAngles
    {
      get
      {
        // Unity's quaternion-to-Euler for the ZXY order, with the gimbal case (pitch ±90) giving
        // roll 0.
        float y1 = 2F * (y * z - x * w);
        Vector3 e;
        const float cutoff = (1F - 2F * kEpsilon) * (1F - 2F * kEpsilon);
        if (y1 * y1 < cutoff)
        {
          float x1 = 2F * (x * y + z * w), x2 = y * y + w * w - x * x - z * z;
          float z1 = 2F * (z * x + y * w), z2 = z * z + w * w - x * x - y * y;
          e = new Vector3(-(float)Math.Asin(y1), (float)Math.Atan2(z1, z2), (float)Math.Atan2(x1, x2));
        }
        else
        {
          y1 = Mathf.Clamp(y1, -1F, 1F);
          float m01 = 2F * (x * y - w * z), m00 = 1F - 2F * (y * y + z * z);
          float yaw = y1 < 0F ? (float)Math.Atan2(m01, m00) : (float)Math.Atan2(-m01, m00);
          e = new Vector3(-(float)Math.Asin(y1), yaw, 0F);
        }
        return MakePositive(e * Mathf.Rad2Deg);
      }
    }

    static Vector3 MakePositive(Vector3 euler)
    {
      float negativeFlip = -0.0001F * Mathf.Rad2Deg;
      float positiveFlip = 360.0F + negativeFlip;
      if (euler.x < negativeFlip) euler.x += 360.0F; else if (euler.x > positiveFlip) euler.x -= 360.0F;
      if (euler.y < negativeFlip) euler.y += 360.0F; else if (euler.y > positiveFlip) euler.y -= 360.0F;
      if (euler.z < negativeFlip) euler.z += 360.0F; else if (euler.z > positiveFlip) euler.z -= 360.0F;
      return euler;
    }

    /// <summary>Rotation of angle degrees about axis; identity for a (nearly) zero axis.</summary>
    public static Quaternion AngleAxis(float angle, Vector3 axis)
    {
      float mag = axis.magnitude;
      if (mag <= 0.000001F) return identity;
      float half = angle * Mathf.Deg2Rad * 0.5F;
      float s = (float)Math.Sin(half) / mag;
      return new Quaternion(s * axis.x, s * axis.y, s * axis.z, (float)Math.Cos(half));
    }

    /// <summary>Unity's Inverse: the conjugate (exact for unit quaternions).</summary>
    public static Quaternion Inverse(Quaternion rotation) => new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w);

    /// <summary>
    /// Rotation whose z axis is forward and whose y axis lies toward upwards. With forward parallel
    /// to upwards it is FromToRotation(Vector3.forward, forward); with a zero forward, identity.
    /// </summary>
    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
    {
      float mag = forward.magnitude;
      // A zero forward gives identity here without any message, whereas Unity also logs "Look
      // rotation viewing vector is zero" to the console before returning identity.
      if (mag < Vector3.kEpsilon) return identity;
      Vector3 zAxis = forward / mag;
      Vector3 xAxis = Vector3.Cross(upwards, zAxis);
      float xMag = xAxis.magnitude;
      if (xMag >= Vector3.kEpsilon)
      {
        xAxis /= xMag;
        Vector3 yAxis = Vector3.Cross(zAxis, xAxis);
        if (Math.Abs(yAxis.sqrMagnitude - 1.0F) <= 0.000001F)
          return FromMatrix(xAxis.x, yAxis.x, zAxis.x, xAxis.y, yAxis.y, zAxis.y, xAxis.z, yAxis.z, zAxis.z);
      }
      return FromToRotation(Vector3.forward, zAxis);
    }

    public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

    /// <summary>The shortest rotation from one direction to another; identity if either is (nearly) zero.</summary>
    public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
    {
      float fromMag = fromDirection.magnitude, toMag = toDirection.magnitude;
      if (fromMag < Vector3.kEpsilon || toMag < Vector3.kEpsilon) return identity;
      Vector3 from = fromDirection / fromMag, to = toDirection / toMag;
      // Möller and Hughes' from-to rotation matrix, as Unity's Matrix3x3f.SetFromToRotation.
      const float epsilon = 0.000001F;
      Vector3 v = Vector3.Cross(from, to);
      float e = Vector3.Dot(from, to);
      if (e > 1.0F - epsilon) return identity;
      if (e < -1.0F + epsilon)
      {
        Vector3 left = new Vector3(0F, from.z, -from.y);
        if (Vector3.Dot(left, left) < epsilon) left = new Vector3(-from.z, 0F, from.x);
        left *= 1.0F / (float)Math.Sqrt(Vector3.Dot(left, left));
        Vector3 up = Vector3.Cross(left, from);
        float fxx = -from.x * from.x, fyy = -from.y * from.y, fzz = -from.z * from.z;
        float fxy = -from.x * from.y, fxz = -from.x * from.z, fyz = -from.y * from.z;
        float uxx = up.x * up.x, uyy = up.y * up.y, uzz = up.z * up.z;
        float uxy = up.x * up.y, uxz = up.x * up.z, uyz = up.y * up.z;
        float lxx = -left.x * left.x, lyy = -left.y * left.y, lzz = -left.z * left.z;
        float lxy = -left.x * left.y, lxz = -left.x * left.z, lyz = -left.y * left.z;
        float a01 = fxy + uxy + lxy, a02 = fxz + uxz + lxz, a12 = fyz + uyz + lyz;
        return FromMatrix(fxx + uxx + lxx, a01, a02, a01, fyy + uyy + lyy, a12, a02, a12, fzz + uzz + lzz);
      }
      float h = (1.0F - e) / Vector3.Dot(v, v);
      float hvx = h * v.x, hvz = h * v.z;
      float hvxy = hvx * v.y, hvxz = hvx * v.z, hvyz = hvz * v.y;
      return FromMatrix(
        e + hvx * v.x, hvxy - v.z, hvxz + v.y,
        hvxy + v.z, e + h * v.y * v.y, hvyz - v.x,
        hvxz - v.y, hvyz + v.x, e + hvz * v.z);
    }

    /// <summary>Rotation matrix (row, column) to quaternion, Shoemake's method as Unity's MatrixToQuaternion.</summary>
    static Quaternion FromMatrix(float m00, float m01, float m02, float m10, float m11, float m12, float m20, float m21, float m22)
    {
      float[,] m = { { m00, m01, m02 }, { m10, m11, m12 }, { m20, m21, m22 } };
      float[] q = new float[3];
      float qw;
      float trace = m00 + m11 + m22;
      if (trace > 0.0F)
      {
        float root = (float)Math.Sqrt(trace + 1.0F);
        qw = 0.5F * root;
        root = 0.5F / root;
        q[0] = (m21 - m12) * root;
        q[1] = (m02 - m20) * root;
        q[2] = (m10 - m01) * root;
      }
      else
      {
        int[] next = { 1, 2, 0 };
        int i = 0;
        if (m11 > m00) i = 1;
        if (m22 > m[i, i]) i = 2;
        int j = next[i], k = next[j];
        float root = (float)Math.Sqrt(m[i, i] - m[j, j] - m[k, k] + 1.0F);
        q[i] = 0.5F * root;
        root = 0.5F / root;
        qw = (m[k, j] - m[j, k]) * root;
        q[j] = (m[j, i] + m[i, j]) * root;
        q[k] = (m[k, i] + m[i, k]) * root;
      }
      float mag = (float)Math.Sqrt(q[0] * q[0] + q[1] * q[1] + q[2] * q[2] + qw * qw);
      return new Quaternion(q[0] / mag, q[1] / mag, q[2] / mag, qw / mag);
    }

    /// <summary>Normalised linear blend along the shorter arc, with t clamped to 0..1.</summary>
    public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
    {
      t = Mathf.Clamp01(t);
      Quaternion r;
      if (Dot(a, b) < 0.0F)
        r = new Quaternion(a.x + t * (-b.x - a.x), a.y + t * (-b.y - a.y), a.z + t * (-b.z - a.z), a.w + t * (-b.w - a.w));
      else
        r = new Quaternion(a.x + t * (b.x - a.x), a.y + t * (b.y - a.y), a.z + t * (b.z - a.z), a.w + t * (b.w - a.w));
      float mag = (float)Math.Sqrt(Dot(r, r));
      return new Quaternion(r.x / mag, r.y / mag, r.z / mag, r.w / mag);
    }

    public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
    {
      return new Quaternion(
        lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
        lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
        lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
        lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
    }

    public static Vector3 operator *(Quaternion rotation, Vector3 point)
    {
      float x2 = rotation.x * 2F, y2 = rotation.y * 2F, z2 = rotation.z * 2F;
      float xx = rotation.x * x2, yy = rotation.y * y2, zz = rotation.z * z2;
      float xy = rotation.x * y2, xz = rotation.x * z2, yz = rotation.y * z2;
      float wx = rotation.w * x2, wy = rotation.w * y2, wz = rotation.w * z2;
      return new Vector3(
        (1F - (yy + zz)) * point.x + (xy - wz) * point.y + (xz + wy) * point.z,
        (xy + wz) * point.x + (1F - (xx + zz)) * point.y + (yz - wx) * point.z,
        (xz - wy) * point.x + (yz + wx) * point.y + (1F - (xx + yy)) * point.z);
    }

    /// <summary>True when the rotations (nearly) match: Dot above 1 - kEpsilon.</summary>
    public static bool operator ==(Quaternion lhs, Quaternion rhs) => Dot(lhs, rhs) > 1.0F - kEpsilon;
    public static bool operator !=(Quaternion lhs, Quaternion rhs) => !(lhs == rhs);

    public override bool Equals(object other) => other is Quaternion q && x.Equals(q.x) && y.Equals(q.y) && z.Equals(q.z) && w.Equals(q.w);
    public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
    public override string ToString() => "(" + Vector2.F(x, "F5") + ", " + Vector2.F(y, "F5") + ", " + Vector2.F(z, "F5") + ", " + Vector2.F(w, "F5") + ")";
  }

  public static class Mathf
  {
    public const float PI = (float)Math.PI;
    public const float Infinity = float.PositiveInfinity;
    public const float Deg2Rad = PI * 2F / 360F;
    public const float Rad2Deg = 1F / Deg2Rad;
    /// <summary>The smallest positive float (denormals are not flushed here).</summary>
    public static readonly float Epsilon = float.Epsilon;

    public static float Abs(float f) => Math.Abs(f);
    public static int Abs(int value) => Math.Abs(value);
    public static float Pow(float f, float p) => (float)Math.Pow(f, p);
    public static float Floor(float f) => (float)Math.Floor(f);
    public static int FloorToInt(float f) => (int)Math.Floor(f);
    public static int CeilToInt(float f) => (int)Math.Ceiling(f);

    /// <summary>1 for zero and positive values, -1 for negative ones.</summary>
    public static float Sign(float f) => f >= 0F ? 1F : -1F;

    public static float Min(float a, float b) => a < b ? a : b;
    public static float Min(params float[] values)
    {
      if (values.Length == 0) return 0;
      float m = values[0];
      for (int i = 1; i < values.Length; i++) if (values[i] < m) m = values[i];
      return m;
    }

    public static float Max(float a, float b) => a > b ? a : b;
    public static float Max(params float[] values)
    {
      if (values.Length == 0) return 0;
      float m = values[0];
      for (int i = 1; i < values.Length; i++) if (values[i] > m) m = values[i];
      return m;
    }

    public static float Clamp(float value, float min, float max)
    {
      if (value < min) value = min;
      else if (value > max) value = max;
      return value;
    }

    public static int Clamp(int value, int min, int max)
    {
      if (value < min) value = min;
      else if (value > max) value = max;
      return value;
    }

    public static float Clamp01(float value)
    {
      if (value < 0F) return 0F;
      if (value > 1F) return 1F;
      return value;
    }

    /// <summary>a + (b - a) * t with t clamped to 0..1.</summary>
    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

    /// <summary>Lerp along the shorter way round, in degrees.</summary>
    public static float LerpAngle(float a, float b, float t)
    {
      float delta = Repeat(b - a, 360);
      if (delta > 180) delta -= 360;
      return a + delta * Clamp01(t);
    }

    public static float MoveTowards(float current, float target, float maxDelta)
    {
      if (Math.Abs(target - current) <= maxDelta) return target;
      return current + Sign(target - current) * maxDelta;
    }

    /// <summary>t wrapped into 0..length (Repeat(-1, 360) is 359).</summary>
    public static float Repeat(float t, float length) => Clamp(t - Floor(t / length) * length, 0.0F, length);
  }

  [Serializable]
  public struct Color
  {
    public float r;
    public float g;
    public float b;
    public float a;

    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public Color(float r, float g, float b) : this(r, g, b, 1F) { }

    public static Color red => new Color(1F, 0F, 0F, 1F);
    public static Color green => new Color(0F, 1F, 0F, 1F);
    public static Color white => new Color(1F, 1F, 1F, 1F);
    public static Color black => new Color(0F, 0F, 0F, 1F);
    /// <summary>Unity's yellow is (1, 235/255, 4/255, 1).</summary>
    public static Color yellow => new Color(1F, 235F / 255F, 4F / 255F, 1F);
    public static Color cyan => new Color(0F, 1F, 1F, 1F);
    public static Color gray => new Color(.5F, .5F, .5F, 1F);
    public static Color clear => new Color(0F, 0F, 0F, 0F);

    public static Color operator +(Color a, Color b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
    public static Color operator -(Color a, Color b) => new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a);
    public static Color operator *(Color a, Color b) => new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);
    public static Color operator *(Color a, float b) => new Color(a.r * b, a.g * b, a.b * b, a.a * b);
    public static Color operator *(float b, Color a) => new Color(a.r * b, a.g * b, a.b * b, a.a * b);
    public static Color operator /(Color a, float b) => new Color(a.r / b, a.g / b, a.b / b, a.a / b);

    /// <summary>True when the colours are closer than Vector4.kEpsilon, as Unity compares them.</summary>
    public static bool operator ==(Color lhs, Color rhs) => new Vector4(lhs.r, lhs.g, lhs.b, lhs.a) == new Vector4(rhs.r, rhs.g, rhs.b, rhs.a);
    public static bool operator !=(Color lhs, Color rhs) => !(lhs == rhs);

    public override bool Equals(object other) => other is Color c && r.Equals(c.r) && g.Equals(c.g) && b.Equals(c.b) && a.Equals(c.a);
    public override int GetHashCode() => new Vector4(r, g, b, a).GetHashCode();
    public override string ToString() => "RGBA(" + Vector2.F(r, "F3") + ", " + Vector2.F(g, "F3") + ", " + Vector2.F(b, "F3") + ", " + Vector2.F(a, "F3") + ")";
  }

  /// <summary>An axis-aligned box kept as center and extents (half the size).</summary>
  [Serializable]
  public struct Bounds
  {
    Vector3 m_Center;
    Vector3 m_Extents;

    public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5F; }

    public Vector3 center { get => m_Center; set => m_Center = value; }
    public Vector3 size { get => m_Extents * 2.0F; set => m_Extents = value * 0.5F; }
    public Vector3 extents { get => m_Extents; set => m_Extents = value; }
    public Vector3 min { get => center - extents; set => SetMinMax(value, max); }
    public Vector3 max { get => center + extents; set => SetMinMax(min, value); }

    public void SetMinMax(Vector3 min, Vector3 max)
    {
      m_Extents = (max - min) * 0.5F;
      m_Center = min + m_Extents;
    }

    public void Encapsulate(Vector3 point)
    {
      Vector3 lo = min, hi = max;
      SetMinMax(new Vector3(Math.Min(lo.x, point.x), Math.Min(lo.y, point.y), Math.Min(lo.z, point.z)),
        new Vector3(Math.Max(hi.x, point.x), Math.Max(hi.y, point.y), Math.Max(hi.z, point.z)));
    }

    public void Encapsulate(Bounds bounds)
    {
      Encapsulate(bounds.center - bounds.extents);
      Encapsulate(bounds.center + bounds.extents);
    }

    /// <summary>Inside or on the surface.</summary>
    public bool Contains(Vector3 point)
    {
      Vector3 lo = min, hi = max;
      return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
    }

    public bool IntersectRay(Ray ray) => IntersectRay(ray, out _);

    /// <summary>
    /// Slab test. distance is where the ray enters the box; it is negative when the ray starts inside.
    /// </summary>
    public bool IntersectRay(Ray ray, out float distance)
    {
      distance = 0F;
      float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
      Vector3 t = m_Center - ray.origin, e = m_Extents, d = ray.direction;
      for (int i = 0; i < 3; i++)
      {
        float ti = i == 0 ? t.x : i == 1 ? t.y : t.z;
        float ei = i == 0 ? e.x : i == 1 ? e.y : e.z;
        float di = i == 0 ? d.x : i == 1 ? d.y : d.z;
        float f = 1.0F / di;
        float t0 = (ti + ei) * f, t1 = (ti - ei) * f;
        if (t0 > t1) { float s = t0; t0 = t1; t1 = s; }
        if (t0 > tmin) tmin = t0;
        if (t1 < tmax) tmax = t1;
        if (tmin > tmax) return false;
        if (tmax < 0.0F) return false;
      }
      distance = tmin;
      return true;
    }

    public override string ToString() => "Center: " + m_Center + ", Extents: " + m_Extents;
  }

  [Serializable]
  public struct Ray
  {
    Vector3 m_Origin;
    Vector3 m_Direction;

    /// <summary>The direction is stored normalised.</summary>
    public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }

    public Vector3 origin { get => m_Origin; set => m_Origin = value; }
    public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }

    public override string ToString() => "Origin: " + m_Origin + ", Dir: " + m_Direction;
  }

  [Serializable]
  public struct Rect
  {
    float m_XMin;
    float m_YMin;
    float m_Width;
    float m_Height;

    public Rect(float x, float y, float width, float height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }

    public float x { get => m_XMin; set => m_XMin = value; }
    public float y { get => m_YMin; set => m_YMin = value; }
    public float width { get => m_Width; set => m_Width = value; }
    public float height { get => m_Height; set => m_Height = value; }
    public Vector2 size => new Vector2(m_Width, m_Height);

    public override string ToString() => "(x:" + Vector2.F(x, "F2") + ", y:" + Vector2.F(y, "F2") + ", width:" + Vector2.F(width, "F2") + ", height:" + Vector2.F(height, "F2") + ")";
  }

  /// <summary>Random numbers from one System.Random, seeded at start as Unity seeds its own.</summary>
  public static class Random
  {
    /// <summary>
    /// Every value comes from this System.Random, not from Unity's xorshift generator, so the
    /// numbers never match Unity's sequence for any seed, and nothing here can set or read a seed
    /// the way Random.InitState and Random.state do in Unity.
    /// </summary>
    static readonly System.Random rng = new System.Random();

    /// <summary>A float in [minInclusive, maxInclusive]; both ends can be returned.</summary>
    public static float Range(float minInclusive, float maxInclusive)
    {
      float t = rng.Next(0x1000000 + 1) / (float)0x1000000;
      return minInclusive + (maxInclusive - minInclusive) * t;
    }

    /// <summary>An int in [minInclusive, maxExclusive); min when they are equal; (max, min] when max is below min.</summary>
    public static int Range(int minInclusive, int maxExclusive)
    {
      if (minInclusive < maxExclusive) return (int)(minInclusive + rng.NextInt64((long)maxExclusive - minInclusive));
      if (minInclusive > maxExclusive) return (int)(minInclusive - rng.NextInt64((long)minInclusive - maxExclusive));
      return minInclusive;
    }
  }

  [Serializable]
  public struct Keyframe
  {
    public float time;
    public float value;
    public float inTangent;
    public float outTangent;

    public Keyframe(float time, float value) : this(time, value, 0F, 0F) { }
    public Keyframe(float time, float value, float inTangent, float outTangent)
    {
      this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
    }
  }

  /// <summary>
  /// Keys sorted by time; Evaluate interpolates between neighbouring keys with Unity's cubic Hermite
  /// (tangents as slopes) and holds the first and last values outside (ClampForever).
  /// </summary>
  [Serializable]
  public class AnimationCurve
  {
    [SerializeField] Keyframe[] m_Curve;

    public AnimationCurve() { m_Curve = new Keyframe[0]; }
    public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

    /// <summary>A copy of the keys; setting stores a copy sorted by time.</summary>
    public Keyframe[] keys
    {
      get => (Keyframe[])m_Curve.Clone();
      set
      {
        Keyframe[] k = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
        // A stable insertion sort: keys with equal times keep their order.
        for (int i = 1; i < k.Length; i++)
          for (int j = i; j > 0 && k[j - 1].time > k[j].time; j--) { Keyframe s = k[j]; k[j] = k[j - 1]; k[j - 1] = s; }
        m_Curve = k;
      }
    }

    public int length => m_Curve.Length;

    public float Evaluate(float time)
    {
      Keyframe[] k = m_Curve;
      if (k.Length == 0) return 0F;
      if (time <= k[0].time || k.Length == 1) return k[0].value;
      if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
      int i = 0;
      while (i < k.Length - 2 && time >= k[i + 1].time) i++;
      Keyframe lhs = k[i], rhs = k[i + 1];
      float dx = rhs.time - lhs.time;
      float t = 0F, m1 = 0F, m2 = 0F;
      if (dx != 0F)
      {
        t = (time - lhs.time) / dx;
        m1 = lhs.outTangent * dx;
        m2 = rhs.inTangent * dx;
      }
      // An infinite tangent makes a stepped segment that keeps the left value.
      if (float.IsInfinity(m1) || float.IsNaN(m1) || float.IsInfinity(m2) || float.IsNaN(m2)) return lhs.value;
      float t2 = t * t, t3 = t2 * t;
      float a = 2.0F * t3 - 3.0F * t2 + 1.0F;
      float b = t3 - 2.0F * t2 + t;
      float c = t3 - t2;
      float d = -2.0F * t3 + 3.0F * t2;
      return a * lhs.value + b * m1 + c * m2 + d * rhs.value;
    }
  }

  /// <summary>A bit mask of layers (bit n is layer n), converting to and from int.</summary>
  [Serializable]
  public struct LayerMask
  {
    /// <summary>
    /// The stand-in's layer table (Unity keeps it in the project's tag manager): Unity's built-in
    /// layers, then the game's own from slot 8 on. "" marks an unnamed layer.
    /// </summary>
    public static readonly string[] layerNames =
    {
      "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
      "Grindable", "Screen Space", "Cull Field", "", "", "", "", "",
      "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "",
    };

    int m_Mask;

    public int value { get => m_Mask; set => m_Mask = value; }

    public static implicit operator int(LayerMask mask) => mask.m_Mask;
    public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

    /// <summary>The layer index of a name, or -1.</summary>
    public static int NameToLayer(string layerName)
    {
      if (string.IsNullOrEmpty(layerName)) return -1;
      return Array.IndexOf(layerNames, layerName);
    }

    /// <summary>The mask of the named layers; unknown names are skipped.</summary>
    public static int GetMask(params string[] layerNames)
    {
      if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
      int mask = 0;
      foreach (string name in layerNames)
      {
        int layer = NameToLayer(name);
        if (layer != -1) mask |= 1 << layer;
      }
      return mask;
    }
  }

  [Serializable]
  public struct Resolution
  {
    public int width { get; set; }
    public int height { get; set; }
    public int refreshRate { get; set; }

    public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
  }
}
