// A plain stand-in for Unity's Transform (not Unity itself): the hierarchy and the local and world
// pose, computed as Unity computes them.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
  public class Transform : Component, IEnumerable
  {
    Transform parentTf;
    internal readonly List<Transform> children = new List<Transform>();
    Vector3 localPos = Vector3.zero;
    Quaternion localRot = Quaternion.identity;
    Vector3 localScl = Vector3.one;

    internal void CopyPoseFrom(Transform t)
    {
      localPos = t.localPos; localRot = t.localRot; localScl = t.localScl;
      parentTf = t.parentTf;
      if (parentTf != null) parentTf.children[parentTf.children.IndexOf(t)] = this;
      children.AddRange(t.children);
      foreach (Transform c in children) c.parentTf = this;
    }

    public Transform parent { get => parentTf; set => SetParent(value, true); }
    public Transform root { get { Transform t = this; while (t.parentTf != null) t = t.parentTf; return t; } }
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    /// <summary>
    /// A root transform reports 0 here, unlike Unity, which gives its index among its scene's root
    /// objects.
    /// </summary>
    public int GetSiblingIndex() => parentTf == null ? 0 : parentTf.children.IndexOf(this);
    /// <summary>
    /// On a root this does nothing, unlike Unity, which reorders the scene's root objects.
    /// </summary>
    public void SetSiblingIndex(int index) { if (parentTf == null) return; parentTf.children.Remove(this); parentTf.children.Insert(Mathf.Clamp(index, 0, parentTf.children.Count), this); }

    public Transform Find(string n)
    {
      string[] parts = n.Split('/');
      Transform t = this;
      foreach (string p in parts)
      {
        Transform next = null;
        foreach (Transform c in t.children) if (c.name == p) { next = c; break; }
        if (next == null) return null;
        t = next;
      }
      return t;
    }

    public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.parentTf) if (t == p) return true; return false; }

    public void SetParent(Transform p) => SetParent(p, true);
    public void SetParent(Transform p, bool worldPositionStays)
    {
      if (p == parentTf) return;
      Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
      bool wasActive = gameObject.activeInHierarchy;
      parentTf?.children.Remove(this);
      parentTf = p;
      p?.children.Add(this);
      if (worldPositionStays)
      {
        position = wp; rotation = wr;
        Vector3 ps = p == null ? Vector3.one : p.lossyScale;
        localScl = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
      }
      bool nowActive = gameObject.activeInHierarchy;
      if (wasActive != nowActive) Engine.HierarchyActiveChanged(gameObject, nowActive);
    }
    static float Div(float a, float b) => b == 0 ? 0 : a / b;

    public Vector3 localPosition { get => localPos; set => localPos = value; }
    public Quaternion localRotation { get => localRot; set => localRot = value.normalized; }
    public Vector3 localScale { get => localScl; set => localScl = value; }
    public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }

    public Vector3 position
    {
      get => parentTf == null ? localPos : parentTf.TransformPoint(localPos);
      set => localPos = parentTf == null ? value : parentTf.InverseTransformPoint(value);
    }
    public Quaternion rotation
    {
      get => parentTf == null ? localRot : parentTf.rotation * localRot;
      set => localRot = (parentTf == null ? value : Quaternion.Inverse(parentTf.rotation) * value).normalized;
    }
    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    public Vector3 lossyScale => parentTf == null ? localScl : Vector3.Scale(parentTf.lossyScale, localScl);

    public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
    public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
    public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

    public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }

    public Vector3 TransformPoint(Vector3 p)
    {
      Vector3 l = localPos + localRot * Vector3.Scale(localScl, p);
      return parentTf == null ? l : parentTf.TransformPoint(l);
    }
    public Vector3 InverseTransformPoint(Vector3 p)
    {
      Vector3 q = parentTf == null ? p : parentTf.InverseTransformPoint(p);
      return InvScale(Quaternion.Inverse(localRot) * (q - localPos));
    }
    public Vector3 TransformVector(Vector3 v)
    {
      Vector3 l = localRot * Vector3.Scale(localScl, v);
      return parentTf == null ? l : parentTf.TransformVector(l);
    }
    public Vector3 InverseTransformVector(Vector3 v)
    {
      Vector3 q = parentTf == null ? v : parentTf.InverseTransformVector(v);
      return InvScale(Quaternion.Inverse(localRot) * q);
    }
    public Vector3 TransformDirection(Vector3 d) => rotation * d;
    public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
    Vector3 InvScale(Vector3 v) => new Vector3(Div(v.x, localScl.x), Div(v.y, localScl.y), Div(v.z, localScl.z));

    public void Translate(Vector3 t, Space relativeTo = Space.Self) => position += relativeTo == Space.Self ? TransformDirection(t) : t;
    public void Translate(float x, float y, float z, Space relativeTo = Space.Self) => Translate(new Vector3(x, y, z), relativeTo);
    public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
    {
      Quaternion q = Quaternion.Euler(eulers);
      if (relativeTo == Space.Self) localRotation = localRot * q;
      else rotation = q * rotation;
    }
    public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);
    public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
    {
      if (relativeTo == Space.Self) localRotation = localRot * Quaternion.AngleAxis(angle, axis);
      else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
    }
    public void RotateAround(Vector3 point, Vector3 axis, float angle)
    {
      Quaternion q = Quaternion.AngleAxis(angle, axis);
      position = point + q * (position - point);
      rotation = q * rotation;
    }
    public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
    public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
    public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
    public void LookAt(Vector3 worldPosition, Vector3 worldUp)
    {
      Vector3 d = worldPosition - position;
      if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp);
    }
  }

  /// <summary>A UI element's transform: the rect values are kept, no layout is computed.</summary>
  public partial class RectTransform : Transform { }
}
