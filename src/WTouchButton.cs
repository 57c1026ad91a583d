/*
 * An on-screen button that also presses when a pointer slides onto it, sending 1 to its control on
 * enter and 0 on exit.
 */
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.OnScreen;

public class WTouchButton : OnScreenButton, IPointerEnterHandler, IPointerExitHandler
{
    public void OnPointerEnter(PointerEventData data)
    {
        SendValueToControl(1.0f);
    }

    public void OnPointerExit(PointerEventData data)
    {
        SendValueToControl(0.0f);
    }
}
