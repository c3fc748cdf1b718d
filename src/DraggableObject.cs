/*
 * Moves this object to the pointer's screen position on every drag step. It relays drag start,
 * each step and drag end to optional callbacks, passing the pointer position to the last two.
 */
using System;
using UnityEngine.EventSystems;

public class DraggableObject : UnityEngine.MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public Action startDragCallback;
    public Action<UnityEngine.Vector2> dragCallback;
    public Action<UnityEngine.Vector2> endDragCallback;
    
    public void OnBeginDrag(PointerEventData eventData)
    {
        // Each callback is optional; an unset one is simply skipped.
        if (startDragCallback != null)
        {
            startDragCallback();
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        gameObject.transform.position = eventData.position;
        if (dragCallback != null)
        {
            dragCallback(eventData.position);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (endDragCallback != null)
        {
            endDragCallback(eventData.position);
        }
    }
}
