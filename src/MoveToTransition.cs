/*
 * Moves moveTransform to the anchored position of one of two marker RectTransforms, read when
 * RecalculateTarget runs so the markers may move between transitions.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MoveToTransition : TransitionSubscriber
{
    public RectTransform openPosition;
    public RectTransform closedPosition;
    public RectTransform moveTransform;

    private RectTransform rect;
    private Vector2 currentPosition;
    private Vector2 targetPosition;

    public AnimationCurve positionCurve = AnimationCurve.Linear(0, 0, 1, 1);

    public override void RecalculateTarget(TransitionState state)
    {
        currentPosition = moveTransform.anchoredPosition;

        if (state == TransitionState.OPEN)
        {
            // Only the marker's anchoredPosition is copied, which lands on the marker's spot only
            // when marker and mover share the same parent and anchors.
            targetPosition = openPosition.anchoredPosition;
        }
        else
        {
            targetPosition = closedPosition.anchoredPosition;
        }
    }

    public override void Animate(float progress)
    {
        float t = positionCurve.Evaluate(progress);
        moveTransform.anchoredPosition = Vector2.Lerp(currentPosition, targetPosition, t);
    }
}
