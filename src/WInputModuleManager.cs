/*
 * Each frame, enables only the standalone input module whose axes pass the dead zone or whose
 * submit or cancel button was pressed, disabling the rest.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class WInputModuleManager : MonoBehaviour
{
    public StandaloneInputModule[] modules;
    public float axisDeadZone;

    void Update()
    {
        foreach (StandaloneInputModule e in modules)
        {
            // With a dead zone of 0 every module passes this test each frame.
            bool axis = Mathf.Abs(Input.GetAxisRaw(e.horizontalAxis)) >= axisDeadZone | Mathf.Abs(Input.GetAxisRaw(e.verticalAxis)) >= axisDeadZone;
            bool button = Input.GetButtonDown(e.submitButton) || Input.GetButtonDown(e.cancelButton);

            if (axis | button)
            {
                // When several modules qualify in one frame, the last one in the array ends up
                // enabled.
                foreach (StandaloneInputModule c in modules)
                {
                    c.enabled = c == e;
                }
            }
        }

    }

}
