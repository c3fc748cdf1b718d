/*
 * Animates one axis of this RectTransform's pivot, chosen by pivotOverY, between pivotClosed and
 * pivotOpen, while the other axis is held at the value it had when RecalculateTarget ran.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PivotTransition : TransitionSubscriber
{
    public bool pivotOverY;
    public float pivotOpen;
    public float pivotClosed;
    private RectTransform rect;
    private float currentPivot;
    private float targetPivot;
    /// <summary>
    /// Off-axis pivot component captured in RecalculateTarget and written back unchanged on every
    /// Animate call.
    /// </summary>
    private float staticPivot;

    public AnimationCurve animationCurve = (AnimationCurve.EaseInOut(0, 0, 1, 1));

    private RectTransform Rect
    {
        get
        {
            // Caches the cast transform on first use.
            return rect ?? (rect = (RectTransform) transform);
        }
    }

    public override void RecalculateTarget(TransitionState state)
    {
        if (pivotOverY)
        {
            currentPivot = ((RectTransform) transform).pivot.y;
            staticPivot = ((RectTransform) transform).pivot.x;
        }
        else
        {
            currentPivot = ((RectTransform) transform).pivot.x;
            staticPivot = ((RectTransform) transform).pivot.y;
        }

        targetPivot = state == TransitionState.OPEN ? pivotOpen : pivotClosed;
    }

    public override void Animate(float progress)
    {
        float t = animationCurve.Evaluate(progress);
        if (pivotOverY)
        {
            Rect.pivot = new Vector2(staticPivot, Mathf.Lerp(currentPivot, targetPivot, t));
        }
        else
        {
            // Example: pivot (0.5, 1), pivotOverY false, target 0: at curve value 0.5 this sets
            // (0.25, 1).
            Rect.pivot = new Vector2(Mathf.Lerp(currentPivot, targetPivot, t), staticPivot);
        }
    }
}
