/*
 * Animates the preferredHeight of a LayoutElement found on this object or an ancestor, moving from
 * its current height to heightOpen or heightClosed; RecalculateTarget must run before Animate,
 * since Animate interpolates from the values it stores.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class LayoutHeightTransition : TransitionSubscriber
{
    private LayoutElement layoutElement;
    public float heightOpen;
    public float heightClosed;
    private float currentHeight;
    private float targetHeight;

    public AnimationCurve animationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    #region MonoBehaviour
    void Awake()
    {
        base.Awake();
        // GetComponentInParent checks this object first and then its parents, so the animated
        // element may sit above this one.
        layoutElement = GetComponentInParent<LayoutElement>();
    }
    #endregion

    public override void RecalculateTarget(TransitionState state)
    {
        if (layoutElement == null)
        {
            layoutElement = GetComponentInParent<LayoutElement>();
        }

        currentHeight = layoutElement.preferredHeight;

        if (state == TransitionState.OPEN)
        {
            targetHeight = heightOpen;
        }
        else
        {
            targetHeight = heightClosed;
        }
    }

    public override void Animate(float progress)
    {
        float t = animationCurve.Evaluate(progress);
        layoutElement.preferredHeight = Mathf.Lerp(currentHeight, targetHeight, t);
    }
}
