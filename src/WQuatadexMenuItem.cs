/*
 * Forwards a pointer hover over this element to menu.Call with the callOnSelect string.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class WQuatadexMenuItem : MonoBehaviour, IPointerEnterHandler
{

    public WQuatadexMainMenu menu;
    public string callOnSelect;

    public void OnPointerEnter(PointerEventData eventData)
    {
        menu.Call(callOnSelect);
    }
}
