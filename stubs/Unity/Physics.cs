// A plain stand-in for Unity's physics (not Unity itself, and no physics engine): Rigidbody moves by
// its velocity each fixed step (gravity, forces, drag, constraints), colliders have real world-space
// shapes (boxes and capsules as their axis-aligned bounds, spheres as spheres) that the Physics
// queries test, and trigger and collision messages are sent when shapes overlap. There is no
// collision response: nothing is pushed apart; a collision only reports the impulse that would stop
// the two closing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
  [Flags]
  public enum RigidbodyConstraints
  {
    None = 0,
    FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
    FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
    FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126,
  }

  public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

  public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

  /// <summary>Moves by its velocity each fixed step unless kinematic; forces are applied at the step.</summary>
  public class Rigidbody : Component
  {
    [SerializeField] float m_Mass = 1f;
    [SerializeField] float m_Drag;
    [SerializeField] bool m_UseGravity = true;
    [SerializeField] bool m_IsKinematic;
    [SerializeField] RigidbodyConstraints m_Constraints;
    Vector3 linear;
    Vector3 force, accel, impulse, velocityChange;
    Vector3? movePosition;
    Quaternion? moveRotation;

    public float mass { get => m_Mass; set => m_Mass = Mathf.Max(value, 1e-7f); }
    public float drag { get => m_Drag; set => m_Drag = Mathf.Max(value, 0f); }
    public bool useGravity { get => m_UseGravity; set => m_UseGravity = value; }
    public bool isKinematic { get => m_IsKinematic; set => m_IsKinematic = value; }
    public RigidbodyConstraints constraints { get => m_Constraints; set => m_Constraints = value; }
    public Vector3 velocity { get => linear; set => linear = value; }

    public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
    {
      switch (mode)
      {
        case ForceMode.Force: force += f; break;
        case ForceMode.Acceleration: accel += f; break;
        case ForceMode.Impulse: impulse += f; break;
        case ForceMode.VelocityChange: velocityChange += f; break;
      }
    }

    /// <summary>A kinematic body gets there at the next step; a dynamic one is placed at once (as Unity teleports it).</summary>
    public void MovePosition(Vector3 position)
    {
      if (isKinematic) movePosition = position;
      else transform.position = position;
    }

    public void MoveRotation(Quaternion rot)
    {
      if (isKinematic) moveRotation = rot;
      else transform.rotation = rot;
    }

    /// <summary>One fixed step: forces, gravity and drag change the velocity, which then moves the body.</summary>
    internal void Simulate(float dt)
    {
      Transform t = transform;
      if (movePosition.HasValue) { t.position = movePosition.Value; movePosition = null; }
      if (moveRotation.HasValue) { t.rotation = moveRotation.Value; moveRotation = null; }
      Vector3 f = force, a = accel, i = impulse, vc = velocityChange;
      force = accel = impulse = velocityChange = Vector3.zero;
      if (isKinematic) return;

      Vector3 v = linear + f / mass * dt + a * dt + i / mass + vc;
      if (useGravity) v += Physics.gravity * dt;
      v *= Mathf.Clamp01(1f - dt * drag);
      RigidbodyConstraints c = constraints;
      if ((c & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
      if ((c & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
      if ((c & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;

      linear = v;
      if (v != Vector3.zero) t.position += v * dt;
    }

    internal void ClearPending() { force = accel = impulse = velocityChange = Vector3.zero; movePosition = null; moveRotation = null; }
  }

  /// <summary>The base of the colliders: enabled, isTrigger, world bounds and the attached Rigidbody.</summary>
  public class Collider : Component
  {
    [SerializeField] bool m_Enabled = true;
    [SerializeField] bool m_IsTrigger;

    public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
    /// <summary>The Rigidbody on this object or the nearest parent.</summary>
    public Rigidbody attachedRigidbody => IsNull(this) ? null : GetComponentInParent<Rigidbody>();

    /// <summary>The world-space axis-aligned bounds; empty while the collider is disabled or its object inactive.</summary>
    public Bounds bounds => Live ? WorldBounds() : new Bounds();

    internal bool Live => !IsNull(this) && m_Enabled && !gameObject.isAsset && gameObject.activeInHierarchy;

    internal virtual Bounds WorldBounds() => new Bounds(transform.position, Vector3.zero);

    /// <summary>The shape the queries and contacts test; colliders without one take no part.</summary>
    internal virtual bool GetShape(out Shape shape) { shape = default; return false; }
  }

  public class BoxCollider : Collider
  {
    [SerializeField] Vector3 m_Center = Vector3.zero;
    [SerializeField] Vector3 m_Size = Vector3.one;
    public Vector3 center { get => m_Center; set => m_Center = value; }
    public Vector3 size { get => m_Size; set => m_Size = value; }

    internal override Bounds WorldBounds()
    {
      Transform t = transform;
      Vector3 h = m_Size * 0.5f;
      Bounds b = new Bounds(t.TransformPoint(m_Center - h), Vector3.zero);
      for (int i = 1; i < 8; i++)
        b.Encapsulate(t.TransformPoint(m_Center + new Vector3((i & 1) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 4) != 0 ? h.z : -h.z)));
      return b;
    }

    internal override bool GetShape(out Shape shape) { shape = Shape.Box(WorldBounds()); return true; }
  }

  public class SphereCollider : Collider
  {
    [SerializeField] Vector3 m_Center = Vector3.zero;
    [SerializeField] float m_Radius = 0.5f;
    public Vector3 center { get => m_Center; set => m_Center = value; }
    public float radius { get => m_Radius; set => m_Radius = value; }

    internal float WorldRadius()
    {
      Vector3 s = transform.lossyScale;
      return Mathf.Abs(m_Radius) * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
    }

    internal override Bounds WorldBounds() => new Bounds(transform.TransformPoint(m_Center), Vector3.one * (2f * WorldRadius()));
    internal override bool GetShape(out Shape shape) { shape = Shape.Sphere(transform.TransformPoint(m_Center), WorldRadius()); return true; }
  }

  /// <summary>Its queries and contacts use its bounds.</summary>
  public class CapsuleCollider : Collider
  {
    [SerializeField] Vector3 m_Center = Vector3.zero;
    [SerializeField] float m_Radius = 0.5f;
    [SerializeField] float m_Height = 2f;
    [SerializeField] int m_Direction = 1;
    public Vector3 center { get => m_Center; set => m_Center = value; }
    public float radius { get => m_Radius; set => m_Radius = value; }
    public float height { get => m_Height; set => m_Height = value; }
    /// <summary>The axis of the capsule: 0 X, 1 Y, 2 Z.</summary>
    public int direction { get => m_Direction; set => m_Direction = value; }

    internal override Bounds WorldBounds()
    {
      Transform t = transform;
      Vector3 s = t.lossyScale;
      float sx = Mathf.Abs(s.x), sy = Mathf.Abs(s.y), sz = Mathf.Abs(s.z);
      Vector3 axis; float axisScale, r;
      switch (m_Direction)
      {
        case 0: axis = Vector3.right; axisScale = sx; r = m_Radius * Mathf.Max(sy, sz); break;
        case 2: axis = Vector3.forward; axisScale = sz; r = m_Radius * Mathf.Max(sx, sy); break;
        default: axis = Vector3.up; axisScale = sy; r = m_Radius * Mathf.Max(sx, sz); break;
      }
      r = Mathf.Abs(r);
      float half = Mathf.Max(Mathf.Abs(m_Height) * axisScale * 0.5f - r, 0f);
      Vector3 c = t.TransformPoint(m_Center), d = t.rotation * axis * half;
      Bounds b = new Bounds(c + d, Vector3.one * (2f * r));
      b.Encapsulate(new Bounds(c - d, Vector3.one * (2f * r)));
      return b;
    }

    internal override bool GetShape(out Shape shape) { shape = Shape.Box(WorldBounds()); return true; }
  }

  /// <summary>The stand-in has no mesh data, so a MeshCollider has no shape and takes no part in queries or contacts.</summary>
  public class MeshCollider : Collider { }

  public struct WheelHit
  {
    public Vector3 point { get; set; }
    public Vector3 normal { get; set; }
    public Collider collider { get; set; }
  }

  /// <summary>
  /// A wheel as a ray down its suspension: the ground is found by a raycast from the wheel's centre
  /// along the object's down axis, suspensionDistance + radius long, ignoring its own body. No tyre
  /// forces are computed. It takes no part in the queries or contacts itself.
  /// </summary>
  public class WheelCollider : Collider
  {
    [SerializeField] Vector3 m_Center = Vector3.zero;
    [SerializeField] float m_Radius = 0.5f;
    [SerializeField] float m_SuspensionDistance = 0.3f;
    public Vector3 center { get => m_Center; set => m_Center = value; }
    public float radius { get => m_Radius; set => m_Radius = value; }
    public float suspensionDistance { get => m_SuspensionDistance; set => m_SuspensionDistance = value; }

    /// <summary>Tunes the physics engine's sub-stepping; nothing to tune here.</summary>
    public void ConfigureVehicleSubsteps(float speedThreshold, int stepsBelowThreshold, int stepsAboveThreshold) { }

    internal override Bounds WorldBounds() => new Bounds(transform.TransformPoint(m_Center), Vector3.one * (2f * m_Radius));

    bool Probe(out RaycastHit hit)
    {
      hit = default;
      if (!Live) return false;
      Rigidbody own = attachedRigidbody;
      Vector3 down = -transform.up;
      return Physics.Cast(transform.TransformPoint(m_Center), down, 0f, m_SuspensionDistance + m_Radius, Physics.DefaultRaycastLayers,
        QueryTriggerInteraction.Ignore, c => own == null || c.attachedRigidbody != own, out hit);
    }

    public bool GetGroundHit(out WheelHit hit)
    {
      hit = default;
      if (!Probe(out RaycastHit h)) return false;
      hit.point = h.point;
      hit.normal = h.normal;
      hit.collider = h.collider;
      return true;
    }

    /// <summary>The wheel's centre rests on the ground it touches, else hangs at full suspension.</summary>
    public void GetWorldPose(out Vector3 pos, out Quaternion quat)
    {
      Vector3 origin = transform.TransformPoint(m_Center), down = -transform.up;
      pos = Probe(out RaycastHit h) ? origin + down * Mathf.Max(h.distance - m_Radius, 0f) : origin + down * m_SuspensionDistance;
      quat = transform.rotation;
    }
  }

  public struct RaycastHit
  {
    internal Collider hitCollider;
    public Vector3 point { get; set; }
    public Vector3 normal { get; set; }
    public float distance { get; set; }
    public Collider collider => hitCollider;
    public Rigidbody rigidbody => hitCollider != null ? hitCollider.attachedRigidbody : null;
    /// <summary>The Transform of the Rigidbody hit, else of the collider.</summary>
    public Transform transform
    {
      get
      {
        Rigidbody rb = rigidbody;
        return rb != null ? rb.transform : hitCollider != null ? hitCollider.transform : null;
      }
    }
  }

  public struct ContactPoint
  {
    internal Vector3 m_Point, m_Normal;
    internal Collider m_This, m_Other;
    public Vector3 point => m_Point;
    /// <summary>Points from the other collider toward this one.</summary>
    public Vector3 normal => m_Normal;
    public Collider thisCollider => m_This;
    public Collider otherCollider => m_Other;
  }

  /// <summary>What a collision message tells about the other side.</summary>
  public class Collision
  {
    internal Collider other;
    internal ContactPoint[] contactList = new ContactPoint[0];
    public Collider collider => other;
    public Rigidbody rigidbody => other != null ? other.attachedRigidbody : null;
    /// <summary>The other Rigidbody's object, else the other collider's.</summary>
    public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : other?.gameObject;
    public Transform transform => gameObject?.transform;
    /// <summary>Empty in OnCollisionExit, as in Unity.</summary>
    public ContactPoint[] contacts => contactList;
    internal Vector3 m_Impulse;
    /// <summary>
    /// The impulse a contact without bounce takes to stop the two closing along the normal, on this
    /// side: the closing speed times the mass that meets it (zero while they part or neither body is
    /// dynamic). There is no collision response: nothing applies it.
    /// </summary>
    public Vector3 impulse => m_Impulse;
  }

  /// <summary>A collider's world shape: a sphere, or an axis-aligned box.</summary>
  internal struct Shape
  {
    public bool sphere;
    public Vector3 c;
    public float r;
    public Vector3 min, max;

    public static Shape Sphere(Vector3 c, float r) => new Shape { sphere = true, c = c, r = r, min = c - Vector3.one * r, max = c + Vector3.one * r };
    public static Shape Box(Bounds b) => new Shape { c = b.center, min = b.min, max = b.max };

    public Vector3 Closest(Vector3 p)
    {
      if (!sphere) return new Vector3(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y), Mathf.Clamp(p.z, min.z, max.z));
      Vector3 d = p - c;
      float m = d.magnitude;
      return m <= r ? p : c + d * (r / m);
    }

    public float Distance(Vector3 p) => (p - Closest(p)).magnitude;
    public bool Inside(Vector3 p) => sphere ? (p - c).sqrMagnitude <= r * r : Distance(p) == 0f;

    public bool Overlaps(Shape o)
    {
      if (sphere && o.sphere) return (c - o.c).magnitude <= r + o.r;
      if (sphere) return o.Distance(c) <= r;
      if (o.sphere) return Distance(o.c) <= o.r;
      return min.x <= o.max.x && max.x >= o.min.x && min.y <= o.max.y && max.y >= o.min.y && min.z <= o.max.z && max.z >= o.min.z;
    }

    /// <summary>The point of this shape nearest to <paramref name="p"/>, and the normal from this shape toward p.
    /// A point inside a box is taken to the face it is nearest.</summary>
    public void Contact(Vector3 p, out Vector3 point, out Vector3 normal)
    {
      if (sphere)
      {
        Vector3 d = p - c;
        normal = d.sqrMagnitude > 1e-12f ? d.normalized : Vector3.up;
        point = c + normal * r;
        return;
      }
      point = Closest(p);
      Vector3 away = p - point;
      if (away.sqrMagnitude > 1e-12f) { normal = away.normalized; return; }
      float[] depth = { p.x - min.x, max.x - p.x, p.y - min.y, max.y - p.y, p.z - min.z, max.z - p.z };
      int k = 0;
      for (int i = 1; i < 6; i++) if (depth[i] < depth[k]) k = i;
      Vector3[] normals = { Vector3.left, Vector3.right, Vector3.down, Vector3.up, Vector3.back, Vector3.forward };
      normal = normals[k];
      point = p + normal * depth[k];
    }

    static float Axis(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;

    /// <summary>The ray's entry into this shape; a ray starting inside does not hit.</summary>
    public bool Raycast(Vector3 o, Vector3 d, float maxDist, out float t, out Vector3 n)
    {
      t = 0; n = Vector3.zero;
      if (Inside(o)) return false;
      if (sphere) return SphereEntry(o, d, c, r, maxDist, out t, out n);
      if (!Slabs(o, d, min, max, out float enter, out float exit, out n) || enter < 0 || enter > maxDist) return false;
      t = enter;
      return true;
    }

    static bool SphereEntry(Vector3 o, Vector3 d, Vector3 c, float r, float maxDist, out float t, out Vector3 n)
    {
      t = 0; n = Vector3.zero;
      Vector3 m = o - c;
      float b = Vector3.Dot(m, d), cc = m.sqrMagnitude - r * r;
      if (cc > 0 && b > 0) return false;
      float disc = b * b - cc;
      if (disc < 0) return false;
      t = -b - (float)Math.Sqrt(disc);
      if (t < 0 || t > maxDist) return false;
      n = (o + d * t - c).normalized;
      return true;
    }

    static bool Slabs(Vector3 o, Vector3 d, Vector3 lo, Vector3 hi, out float enter, out float exit, out Vector3 n)
    {
      enter = float.NegativeInfinity; exit = float.PositiveInfinity; n = Vector3.zero;
      for (int i = 0; i < 3; i++)
      {
        float oi = Axis(o, i), di = Axis(d, i), a = Axis(lo, i), b = Axis(hi, i);
        if (Mathf.Abs(di) < 1e-12f)
        {
          if (oi < a || oi > b) return false;
          continue;
        }
        float t1 = (a - oi) / di, t2 = (b - oi) / di;
        if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
        if (t1 > enter)
        {
          enter = t1;
          float sign = di > 0 ? -1f : 1f;
          n = i == 0 ? new Vector3(sign, 0, 0) : i == 1 ? new Vector3(0, sign, 0) : new Vector3(0, 0, sign);
        }
        if (t2 < exit) exit = t2;
        if (enter > exit) return false;
      }
      return true;
    }

    /// <summary>A sphere of radius <paramref name="radius"/> swept from o along d: the first touch.
    /// A shape the sphere overlaps at the start is not hit.</summary>
    public bool SphereCast(Vector3 o, Vector3 d, float radius, float maxDist, out float t, out Vector3 point, out Vector3 n)
    {
      t = 0; point = n = Vector3.zero;
      if (Distance(o) <= radius) return false;
      if (sphere)
      {
        if (!SphereEntry(o, d, c, r + radius, maxDist, out t, out n)) return false;
        point = c + n * r;
        return true;
      }
      // Box: the distance from the moving centre to the box is convex along the ray, so the first
      // touch is found by locating the minimum inside the grown box and bisecting before it.
      Vector3 grow = Vector3.one * radius;
      if (!Slabs(o, d, min - grow, max + grow, out float enter, out float exit, out _)) return false;
      float lo = Mathf.Max(enter, 0f), hi = Mathf.Min(exit, maxDist);
      if (lo > hi) return false;
      Shape self = this;
      Func<float, float> f = s => self.Distance(o + d * s) - radius;
      float a = lo, b = hi;
      const float g = 0.618034f;
      for (int i = 0; i < 80 && b - a > 1e-7f * (1f + Mathf.Abs(b)); i++)
      {
        float x1 = b - g * (b - a), x2 = a + g * (b - a);
        if (f(x1) <= f(x2)) b = x2; else a = x1;
      }
      float tm = (a + b) * 0.5f;
      if (f(tm) > 1e-6f) return false;
      float l = lo, h = tm;
      if (f(l) <= 0) h = l;
      for (int i = 0; i < 80 && h - l > 1e-7f * (1f + Mathf.Abs(h)); i++)
      {
        float mid = (l + h) * 0.5f;
        if (f(mid) > 0) l = mid; else h = mid;
      }
      t = h;
      Vector3 at = o + d * t;
      point = Closest(at);
      n = (at - point).normalized;
      if (n == Vector3.zero) n = -d;
      return true;
    }

    /// <summary>Overlap with a box of centre <paramref name="bc"/>, half extents <paramref name="h"/>, turned by <paramref name="q"/>.</summary>
    public bool OverlapsOrientedBox(Vector3 bc, Vector3 h, Quaternion q)
    {
      if (sphere)
      {
        Vector3 local = Quaternion.Inverse(q) * (c - bc);
        Vector3 cl = new Vector3(Mathf.Clamp(local.x, -h.x, h.x), Mathf.Clamp(local.y, -h.y, h.y), Mathf.Clamp(local.z, -h.z, h.z));
        return (local - cl).magnitude <= r;
      }
      Vector3[] a = { q * Vector3.right, q * Vector3.up, q * Vector3.forward };
      Vector3[] w = { Vector3.right, Vector3.up, Vector3.forward };
      Vector3 ext = (max - min) * 0.5f, between = (min + max) * 0.5f - bc;
      List<Vector3> axes = new List<Vector3>(a);
      axes.AddRange(w);
      foreach (Vector3 x in a) foreach (Vector3 y in w) axes.Add(Vector3.Cross(x, y));
      foreach (Vector3 L in axes)
      {
        if (L.sqrMagnitude < 1e-10f) continue;
        float ra = h.x * Mathf.Abs(Vector3.Dot(a[0], L)) + h.y * Mathf.Abs(Vector3.Dot(a[1], L)) + h.z * Mathf.Abs(Vector3.Dot(a[2], L));
        float rb = ext.x * Mathf.Abs(L.x) + ext.y * Mathf.Abs(L.y) + ext.z * Mathf.Abs(L.z);
        if (Mathf.Abs(Vector3.Dot(between, L)) > ra + rb) return false;
      }
      return true;
    }
  }

  public static class Physics
  {
    public const int IgnoreRaycastLayer = 1 << 2;
    public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
    public const int AllLayers = ~0;
    static readonly Vector3 defaultGravity = new Vector3(0f, -9.81f, 0f);

    public static Vector3 gravity { get; set; } = defaultGravity;

    // ---- Queries ----

    static IEnumerable<(Collider col, Shape shape)> Candidates(int layerMask, QueryTriggerInteraction q, Func<Collider, bool> filter = null)
    {
      foreach (Component c in Engine.components.ToArray())
      {
        if (!(c is Collider col) || !col.Live) continue;
        if ((layerMask & (1 << col.gameObject.layer)) == 0) continue;
        if (col.isTrigger && q == QueryTriggerInteraction.Ignore) continue;
        if (filter != null && !filter(col)) continue;
        if (col.GetShape(out Shape s)) yield return (col, s);
      }
    }

    /// <summary>The nearest hit of a ray (radius 0) or a swept sphere.</summary>
    internal static bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask,
      QueryTriggerInteraction q, Func<Collider, bool> filter, out RaycastHit hit)
    {
      hit = default;
      Vector3 d = direction.normalized;
      if (d == Vector3.zero || maxDistance < 0) return false;
      bool found = false;
      foreach (var (col, shape) in Candidates(layerMask, q, filter))
      {
        float t; Vector3 n, p;
        if (radius > 0)
        {
          if (!shape.SphereCast(origin, d, radius, maxDistance, out t, out p, out n)) continue;
        }
        else
        {
          if (!shape.Raycast(origin, d, maxDistance, out t, out n)) continue;
          p = origin + d * t;
        }
        if (found && t >= hit.distance) continue;
        found = true;
        hit = new RaycastHit { hitCollider = col, point = p, normal = n, distance = t };
      }
      return found;
    }

    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
      int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
      => Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, null, out hitInfo);

    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
      int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
      => Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction, null, out hitInfo);

    public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers,
      QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
      => Linecast(start, end, out _, layerMask, queryTriggerInteraction);

    public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers,
      QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
      => Cast(start, end - start, 0f, (end - start).magnitude, layerMask, queryTriggerInteraction, null, out hitInfo);

    public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
      int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
      => Cast(origin, direction, Mathf.Max(radius, 0f), maxDistance, layerMask, queryTriggerInteraction, null, out hitInfo);

    public static bool SphereCast(Ray ray, float radius, float maxDistance = Mathf.Infinity,
      int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
      => Cast(ray.origin, ray.direction, Mathf.Max(radius, 0f), maxDistance, layerMask, queryTriggerInteraction, null, out _);

    public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers,
      QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
      => Candidates(layerMask, queryTriggerInteraction).Any(x => x.shape.Overlaps(Shape.Sphere(position, radius)));

    public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers,
      QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
      => Candidates(layerMask, queryTriggerInteraction).Where(x => x.shape.OverlapsOrientedBox(center, halfExtents, orientation))
        .Select(x => x.col).ToArray();

    // ---- The step: bodies move, then trigger and collision messages ----

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Hook()
    {
      Engine.FixedStep += Step;
      UnityHost.ResetParts += Clear;
    }

    /// <summary>Overlapping pairs of the last step (keyed by the two instance ids), and whether each was a trigger pair.</summary>
    static Dictionary<(int, int), (Collider a, Collider b, bool trigger)> pairs = new Dictionary<(int, int), (Collider, Collider, bool)>();

    static void Clear()
    {
      pairs.Clear();
      gravity = defaultGravity;
    }

    static void Step()
    {
      float dt = Time.fixedDeltaTime;
      foreach (Component c in Engine.components.ToArray())
        if (c is Rigidbody rb && !Object.IsNull(rb) && !rb.gameObject.isAsset)
        {
          if (rb.gameObject.activeInHierarchy) rb.Simulate(dt);
          else rb.ClearPending();
        }
      Contacts();
    }

    static void Contacts()
    {
      var live = new List<(Collider col, Shape shape, Rigidbody rb)>();
      foreach (Component c in Engine.components.ToArray())
        if (c is Collider col && col.Live && col.GetShape(out Shape s)) live.Add((col, s, col.attachedRigidbody));

      var now = new Dictionary<(int, int), (Collider a, Collider b, bool trigger)>();
      for (int i = 0; i < live.Count; i++)
      {
        var a = live[i];
        if (a.rb == null) continue;
        for (int j = 0; j < live.Count; j++)
        {
          var b = live[j];
          if (i == j || (b.rb != null && j < i) || a.rb == b.rb) continue;
          bool trigger = a.col.isTrigger || b.col.isTrigger;
          if (!trigger && a.rb.isKinematic && (b.rb == null || b.rb.isKinematic)) continue;
          if (!a.shape.Overlaps(b.shape)) continue;
          int ia = a.col.GetInstanceID(), ib = b.col.GetInstanceID();
          now[ia < ib ? (ia, ib) : (ib, ia)] = (a.col, b.col, trigger);
        }
      }

      var old = pairs;
      pairs = now;
      foreach (bool trigger in new[] { true, false })
      {
        string prefix = trigger ? "OnTrigger" : "OnCollision";
        foreach (var p in now)
          if (p.Value.trigger == trigger)
            Send(p.Value.a, p.Value.b, trigger, prefix + (old.TryGetValue(p.Key, out var was) && was.trigger == trigger ? "Stay" : "Enter"));
        foreach (var p in old)
          if (p.Value.trigger == trigger && !(now.TryGetValue(p.Key, out var still) && still.trigger == trigger))
            Send(p.Value.a, p.Value.b, trigger, prefix + "Exit");
      }
    }

    static void Send(Collider a, Collider b, bool trigger, string message)
    {
      bool exit = message.EndsWith("Exit");
      SendTo(a, b, trigger, exit, message);
      SendTo(b, a, trigger, exit, message);
    }

    /// <summary>The closing speed along <paramref name="n"/> (from theirs toward mine) times the mass that meets it.</summary>
    static Vector3 Impulse(Rigidbody mine, Rigidbody theirs, Vector3 n)
    {
      bool a = mine != null && !mine.isKinematic, b = theirs != null && !theirs.isKinematic;
      float closing = Vector3.Dot((theirs != null ? theirs.velocity : Vector3.zero) - (mine != null ? mine.velocity : Vector3.zero), n);
      if (closing <= 0 || !(a || b)) return Vector3.zero;
      float mass = a && b ? mine.mass * theirs.mass / (mine.mass + theirs.mass) : a ? mine.mass : theirs.mass;
      return n * (closing * mass);
    }

    /// <summary>Sends to the collider's object and to its Rigidbody's object (disabled scripts too, as Unity).</summary>
    static void SendTo(Collider self, Collider other, bool trigger, bool exit, string message)
    {
      if (self.gameObject == null || self.gameObject.destroyed) return;
      object arg = other;
      if (!trigger)
      {
        Collision c = new Collision { other = other };
        if (!exit && self.GetShape(out Shape mine) && other.GetShape(out Shape theirs))
        {
          theirs.Contact(mine.c, out Vector3 point, out Vector3 normal);
          c.contactList = new[] { new ContactPoint { m_Point = point, m_Normal = normal, m_This = self, m_Other = other } };
          c.m_Impulse = Impulse(self.attachedRigidbody, other.attachedRigidbody, normal);
        }
        arg = c;
      }
      Rigidbody rb = self.destroyed ? null : self.attachedRigidbody;
      List<GameObject> targets = new List<GameObject> { self.gameObject };
      if (rb != null && rb.gameObject != self.gameObject) targets.Add(rb.gameObject);
      foreach (GameObject go in targets)
        foreach (Component comp in go.comps.ToArray())
          if (comp is MonoBehaviour mb && !Object.IsNull(mb)) Messages.Invoke(mb, message, arg, true);
    }
  }
}

namespace UnityEngine
{
  /// <summary>Cloth simulation is not run: the component only keeps whether it is enabled.</summary>
  public sealed class Cloth : Component
  {
    [SerializeField] bool isEnabled = true;
    public bool enabled { get => isEnabled; set => isEnabled = value; }
  }
}
