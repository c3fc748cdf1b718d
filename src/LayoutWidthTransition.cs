/*
 * Animates the preferredWidth of the LayoutElement that RequireComponent keeps on this object,
 * from its width at RecalculateTarget time to widthOpen or widthClosed.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode, RequireComponent(typeof(LayoutElement))]
public class LayoutWidthTransition : TransitionSubscriber
{
    private LayoutElement layoutElement;
    public float widthOpen;
    public float widthClosed;
    private float currentWidth;
    private float targetWidth;

    public AnimationCurve animationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    #region MonoBehaviour
    void Awake()
    {
        base.Awake();
        layoutElement = GetComponent<LayoutElement>();
    }
    #endregion

    public override void RecalculateTarget(TransitionState state)
    {
        // Unlike the fade and height variants, there is no lookup fallback here, so this relies on
        // Awake having set layoutElement.
        currentWidth = layoutElement.preferredWidth;

        if (state == TransitionState.OPEN)
        {
            targetWidth = widthOpen;
        }
        else
        {
            targetWidth = widthClosed;
        }
    }

    public override void Animate(float progress)
    {
        float t = animationCurve.Evaluate(progress);
        layoutElement.preferredWidth = Mathf.Lerp(currentWidth, targetWidth, t);
    }
}
