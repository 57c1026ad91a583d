using UnityEngine;

/// <summary>
/// Eyes drawn on a texture: the pupils look at a target by offsetting the eye material's texture,
/// and in the animator's IK pass the head and torso turn toward it. overrideTarget, when set, wins
/// over baseTarget; with neither the eyes rest and the look-at weight is 0.
/// </summary>
public class UVEyes : MonoBehaviour
{
    public Animator anim;
    public Renderer eyeRenderer;
    public int eyeMaterial;
    /// <summary>
    /// The eyes' frame: looking along its forward leaves the pupils at rest.
    /// </summary>
    public Transform head;
    /// <summary>
    /// How far the pupils travel, as a texture offset for a target fully to one side (x) or
    /// straight above or below (y).
    /// </summary>
    public Vector2 focus = new Vector2(0.1f, 0.1f);
    /// <summary>
    /// The share of the turn toward the target taken by the torso; the head takes the rest.
    /// </summary>
    [Range(0, 1)]
    public float headTorsoRatio = 0.3f;
    public Transform baseTarget;
    public Transform overrideTarget;

    Material mat;
    Vector2 restOffset;

    public Transform target
    {
        get { return overrideTarget != null ? overrideTarget : baseTarget; }
    }

    void Start()
    {
        if (eyeRenderer != null && eyeMaterial < eyeRenderer.materials.Length)
        {
            mat = eyeRenderer.materials[eyeMaterial];
            restOffset = mat.mainTextureOffset;
        }
    }

    void LateUpdate()
    {
        if (mat == null) return;

        Vector2 offset = restOffset;
        Transform t = target;
        if (t != null && head != null)
        {
            Vector3 look = head.InverseTransformDirection(t.position - head.position).normalized;
            // Only a target in front moves the pupils; one behind leaves them at rest.
            if (look.z > 0)
            {
                offset += new Vector2(look.x * focus.x, look.y * focus.y);
            }
        }
        mat.mainTextureOffset = offset;
    }

    void OnAnimatorIK()
    {
        SetWeight(headTorsoRatio);
    }

    /// <summary>
    /// Sets this IK pass's look-at toward the target, with ratio as the torso's share of the turn
    /// (0 turns only the head). Without a target the look-at weight is 0.
    /// </summary>
    public void SetWeight(float ratio)
    {
        if (anim == null) return;

        Transform t = target;
        if (t == null)
        {
            anim.SetLookAtWeight(0);
            return;
        }
        anim.SetLookAtWeight(1, Mathf.Clamp01(ratio), 1 - Mathf.Clamp01(ratio), 0, 0.5f);
        anim.SetLookAtPosition(t.position);
    }
}
