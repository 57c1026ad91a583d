// A plain stand-in for Unity's navigation (not Unity itself, and no navigation mesh): a NavMeshAgent
// moves its object straight toward its destination at its speed each frame, turning to face the way
// it goes; its path is the straight line from where it stands to the destination.
using System.Linq;

namespace UnityEngine.AI
{
  public class NavMeshPath
  {
    internal Vector3[] points = new Vector3[0];
    /// <summary>The path's corners: the agent's position, then the destination (empty without a path).</summary>
    public Vector3[] corners => (Vector3[])points.Clone();
  }

  public class NavMeshAgent : Behaviour
  {
    [SerializeField] float m_Speed = 3.5f;
    bool hasDestination;
    Vector3 target;
    Vector3 currentVelocity;

    /// <summary>Units per second.</summary>
    public float speed { get => m_Speed; set => m_Speed = value; }
    /// <summary>Whether the agent turns its object to face the way it moves.</summary>
    public bool updateRotation { get; set; } = true;

    /// <summary>The destination set last; the agent's own position while it has none.</summary>
    public Vector3 destination
    {
      get => hasDestination ? target : transform.position;
      set { target = value; hasDestination = true; }
    }

    public bool SetDestination(Vector3 target)
    {
      destination = target;
      return true;
    }

    /// <summary>The movement of the last update, per second; setting it holds until the next update.</summary>
    public Vector3 velocity { get => currentVelocity; set => currentVelocity = value; }

    /// <summary>The simulated position, which the agent also gives its transform.</summary>
    public Vector3 nextPosition => transform.position;

    public NavMeshPath path => new NavMeshPath { points = hasDestination ? new[] { transform.position, target } : new Vector3[0] };

    /// <summary>Places the agent at <paramref name="newPosition"/>; its path is dropped.</summary>
    public bool Warp(Vector3 newPosition)
    {
      transform.position = newPosition;
      hasDestination = false;
      currentVelocity = Vector3.zero;
      return true;
    }

    internal void Move(float dt)
    {
      if (!hasDestination || dt <= 0) { currentVelocity = Vector3.zero; return; }
      Transform t = transform;
      Vector3 to = target - t.position;
      float dist = to.magnitude, step = Mathf.Max(m_Speed, 0f) * dt;
      Vector3 move = dist <= step ? to : to / dist * step;
      currentVelocity = move / dt;
      if (move == Vector3.zero) return;
      t.position += move;
      Vector3 flat = new Vector3(move.x, 0f, move.z);
      if (updateRotation && flat.sqrMagnitude > 1e-10f) t.rotation = Quaternion.LookRotation(flat);
    }

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Hook() { Engine.FrameStart += Step; }

    static void Step()
    {
      foreach (NavMeshAgent a in Engine.components.OfType<NavMeshAgent>().ToArray())
        if (a.isActiveAndEnabled && !a.gameObject.isAsset) a.Move(Time.deltaTime);
    }
  }
}
