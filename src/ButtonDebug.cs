/*
 * Logs a fixed message each time the event system reports a pointer click on this object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonDebug : MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
        Debug.Log("POINTER CLICK ON BUTTON");
    }
}
