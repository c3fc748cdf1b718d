/*
 * Slides this RectTransform's anchored position between two set points: RecalculateTarget records
 * the current position and picks the target, and Animate places the rect along that path.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AnchoredPositionTransition : TransitionSubscriber
{
    private RectTransform rect;
    public Vector2 openPosition;
    public Vector2 closedPosition;
    private Vector2 currentPosition;
    private Vector2 targetPosition;

    public AnimationCurve positionCurve = AnimationCurve.Linear(0, 0, 1, 1);

    #region MonoBehaviour
    void Awake()
    {
        base.Awake();
        rect = (RectTransform) transform;
    }
    #endregion

    public override void RecalculateTarget(TransitionState state)
    {
        // Starting from the live position, not from the other end point, means a reversed
        // transition continues from wherever it stopped.
        currentPosition = rect.anchoredPosition;
        if (state == TransitionState.OPEN)
        {
            targetPosition = openPosition;
        }
        else
        {
            targetPosition = closedPosition;
        }
    }

    public override void Animate(float progress)
    {
        float t = positionCurve.Evaluate(progress);
        rect.anchoredPosition = Vector2.Lerp(currentPosition, targetPosition, t);
    }
}
