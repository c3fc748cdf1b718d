/*
 * While allowSwipe is on, sends each drag step to OnSwipe when its horizontal movement reaches
 * swipeSpeedMin divided by the screen dpi, and to OnDragEvent otherwise.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class DetectSwipe : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
{
    public SwipeEvent OnSwipe = new SwipeEvent();
    public DragEvent OnDragEvent = new DragEvent();
    public float swipeSpeedMin = 0;
    public ScrollRect scrollRect;
    public bool allowSwipe;

    public class SwipeEvent : UnityEvent<PointerEventData>
    {
    }
    public class DragEvent : UnityEvent<PointerEventData>
    {
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!allowSwipe) return;

        // Screen.dpi is 0 when the device does not report it, so 96 is used then. For example,
        // swipeSpeedMin 192 at 96 dpi needs a delta of 2 pixels, and the default of 0 sends every
        // step to OnSwipe.
        var dpi = Screen.dpi > 0 ? Screen.dpi : 96;
        if (Mathf.Abs(eventData.delta.x) >= swipeSpeedMin / dpi)
        {
            OnSwipe.Invoke(eventData);
        }
        else
        {
            OnDragEvent.Invoke(eventData);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!allowSwipe) return;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!allowSwipe) return;
    }
}
