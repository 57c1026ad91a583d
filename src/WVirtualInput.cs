/*
 * Input state that can be filled by code instead of a device: one axis vector and held, pressed
 * and released flags for each rider action. Init must create the six inputs before Clear, which
 * resets all of them.
 */
using UnityEngine;

public class RiderVirtualInput
{
    public Vector3 axes;
    public bool isDown;
    public bool wasPressed;
    public bool wasReleased;

    /// <summary>
    /// Each flag chooses one field to reset, so a caller can clear single-frame press and release
    /// flags while keeping axes and held state.
    /// </summary>
    public void Clear(bool clearAxes = true, bool clearDown = true, bool clearPress = true, bool clearRelease = true)
    {
        if (clearAxes)
        {
            axes = Vector3.zero;
        }

        if (clearDown)
        {
            isDown = false;
        }

        if (clearPress)
        {
            wasPressed = false;
        }

        if (clearRelease)
        {
            wasReleased = false;
        }
    }
}

public class RiderVirtualInputs
{
    /// <summary>
    /// Not read by either class here.
    /// </summary>
    public bool enabled = true;

    public RiderVirtualInput movement;
    public RiderVirtualInput jump;
    public RiderVirtualInput dash;
    public RiderVirtualInput turn;
    public RiderVirtualInput tag;
    public RiderVirtualInput tagPress;

    public void Init()
    {
        movement = new RiderVirtualInput();
        jump = new RiderVirtualInput();
        dash = new RiderVirtualInput();
        turn = new RiderVirtualInput();
        tag = new RiderVirtualInput();
        tagPress = new RiderVirtualInput();
    }

    public void Clear()
    {
        movement.Clear();
        jump.Clear();
        dash.Clear();
        turn.Clear();
        tag.Clear();
        tagPress.Clear();
    }
}
