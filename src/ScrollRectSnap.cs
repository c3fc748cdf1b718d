/*
 * A horizontal carousel over a ScrollRect whose content holds one page per child (the arenas of
 * the home screen). When not dragged it glides to the current page; a drag ends on the nearest
 * page, one page further in the drag's direction when the drag was fast. OnCurrentItemChange is
 * raised with the page index on start and whenever the current page changes.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollRectSnap : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    public ScrollRect scrollRect;
    public float snapSpeed = 10f;
    public float fastDragVelocity = 500f;

    public event Action<int> OnCurrentItemChange;

    private int currentIndex;
    private bool dragging;

    void Awake()
    {
        if (scrollRect == null)
        {
            scrollRect = GetComponent<ScrollRect>();
        }
    }

    void Start()
    {
        currentIndex = Mathf.Clamp(currentIndex, 0, Mathf.Max(0, GetItemCount() - 1));
        NotifyChange();
    }

    public GameObject GetCurrentItem()
    {
        Transform content = GetContent();

        if (content == null || currentIndex < 0 || currentIndex >= content.childCount)
        {
            return null;
        }

        return content.GetChild(currentIndex).gameObject;
    }

    public int GetCurrentItemIndex()
    {
        return currentIndex;
    }

    public int GetItemCount()
    {
        Transform content = GetContent();
        return content != null ? content.childCount : 0;
    }

    public void MoveToItem(int index)
    {
        int count = GetItemCount();
        if (count == 0)
        {
            return;
        }

        index = Mathf.Clamp(index, 0, count - 1);
        if (index == currentIndex)
        {
            return;
        }

        currentIndex = index;
        NotifyChange();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        dragging = true;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        dragging = false;

        int count = GetItemCount();
        if (count < 2 || scrollRect == null)
        {
            return;
        }

        float position = Mathf.Clamp01(scrollRect.horizontalNormalizedPosition) * (count - 1);
        int nearest = Mathf.RoundToInt(position);

        if (nearest == currentIndex)
        {
            // A quick flick moves one page even if it did not cross half of it.
            float velocity = scrollRect.velocity.x;
            if (velocity <= -fastDragVelocity)
            {
                nearest = currentIndex + 1;
            }
            else if (velocity >= fastDragVelocity)
            {
                nearest = currentIndex - 1;
            }
        }

        MoveToItem(nearest);
    }

    void Update()
    {
        int count = GetItemCount();
        if (dragging || scrollRect == null || count < 2)
        {
            return;
        }

        float target = (float)currentIndex / (count - 1);
        float current = scrollRect.horizontalNormalizedPosition;

        if (Mathf.Abs(current - target) < 0.001f)
        {
            if (current != target)
            {
                scrollRect.horizontalNormalizedPosition = target;
            }

            return;
        }

        scrollRect.StopMovement();
        scrollRect.horizontalNormalizedPosition = Mathf.Lerp(current, target, Mathf.Clamp01(snapSpeed * Time.deltaTime));
    }

    private Transform GetContent()
    {
        if (scrollRect != null && scrollRect.content != null)
        {
            return scrollRect.content;
        }

        return transform;
    }

    private void NotifyChange()
    {
        if (OnCurrentItemChange != null)
        {
            OnCurrentItemChange(currentIndex);
        }
    }
}
