using UnityEngine;

public class WQuatadexBossEnemy : MonoBehaviour
{
    Vector3 basePos;
    public WSprayable[] sprayables;

    public void Launch()
    {
        // Records the start position so Undo can put the boss back.
        basePos = transform.position;
    }

    public void Undo()
    {
        // Before any Launch, basePos is still Vector3.zero.
        transform.position = basePos;

        foreach(WSprayable s in sprayables)
        {
            s.Undo(); //this should safely handle anythign that hasnt activated yet, aka bosses who dont need it
        }
    }
}
