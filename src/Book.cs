/*
 * The pack of the reward screen, drawn as a book whose cover the player turns with a swipe to the
 * left. While interactable, dragging turns the cover with the finger (pageWidth of drag turns it
 * fully); letting go past half way, or with a quick flick, turns it the rest of the way, otherwise
 * it falls back. Once turned, the book tells PackRewardViewController (BookFlip), which reveals the
 * rewards. Init puts the cover back closed.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Book : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public bool interactable;

    public RectTransform cover;
    public float pageWidth = 300f;
    public float flickSpeed = 30f;
    public float turnTime = 0.25f;

    [System.NonSerialized]
    private PackRewardViewController packRewardViewController;
    [System.NonSerialized]
    private float progress;
    [System.NonSerialized]
    private bool dragging;
    [System.NonSerialized]
    private bool turning;
    [System.NonSerialized]
    private bool flipped;
    [System.NonSerialized]
    private float turnTarget;

    public void Init()
    {
        progress = 0f;
        dragging = false;
        turning = false;
        flipped = false;
        ApplyProgress();
    }

    /// <summary>
    /// Turns the cover, as a swipe does.
    /// </summary>
    public void Flip()
    {
        if (!interactable || flipped)
        {
            return;
        }

        flipped = true;
        dragging = false;
        turning = true;
        turnTarget = 1f;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!interactable || flipped)
        {
            return;
        }

        dragging = true;
        turning = false;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!dragging)
        {
            return;
        }

        progress = Mathf.Clamp01(progress - eventData.delta.x / Mathf.Max(1f, pageWidth));
        ApplyProgress();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!dragging)
        {
            return;
        }

        dragging = false;

        if (progress >= 0.5f || eventData.delta.x <= -flickSpeed)
        {
            Flip();
        }
        else
        {
            turning = true;
            turnTarget = 0f;
        }
    }

    void Update()
    {
        if (!turning)
        {
            return;
        }

        progress = turnTime > 0f ? Mathf.MoveTowards(progress, turnTarget, Time.deltaTime / turnTime) : turnTarget;
        ApplyProgress();

        if (progress != turnTarget)
        {
            return;
        }

        turning = false;

        if (flipped && turnTarget >= 1f)
        {
            PackRewardViewController controller = GetController();
            if (controller != null)
            {
                controller.BookFlip();
            }
        }
    }

    private void ApplyProgress()
    {
        if (cover != null)
        {
            cover.localRotation = Quaternion.Euler(0f, -180f * progress, 0f);
        }
    }

    private PackRewardViewController GetController()
    {
        if (packRewardViewController == null)
        {
            packRewardViewController = GetComponentInParent<PackRewardViewController>();
        }

        if (packRewardViewController == null)
        {
            packRewardViewController = FindObjectOfType<PackRewardViewController>();
        }

        return packRewardViewController;
    }
}
