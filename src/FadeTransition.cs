/*
 * Fades the CanvasGroup's alpha toward fadeTo on open and toward fadeFrom on any other state,
 * easing from whatever alpha it has when RecalculateTarget runs.
 */
using UnityEngine;

[ExecuteInEditMode, RequireComponent(typeof(CanvasGroup))]
public class FadeTransition : TransitionSubscriber
{
    private CanvasGroup canvasGroup;
    public float fadeFrom;
    public float fadeTo;
    private float currentFade;
    private float targetFade;

    public AnimationCurve fadeCurve = AnimationCurve.Linear(0, 0, 1, 1);

    #region MonoBehaviour
    void Awake()
    {
        base.Awake();
        canvasGroup = GetComponent<CanvasGroup>();
    }
    #endregion

    public override void RecalculateTarget(TransitionState state)
    {
        // Fetched here when Awake has not yet set the field.
        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }

        currentFade = canvasGroup.alpha;
        
        if (state == TransitionState.OPEN)
        {
            targetFade = fadeTo;
        }
        else
        {
            targetFade = fadeFrom;
        }
    }

    public override void Animate(float progress)
    {
        float t = fadeCurve.Evaluate(progress);
        // Mathf.Lerp clamps t to 0..1, so curve values beyond that range still give an alpha
        // between the two ends.
        canvasGroup.alpha = Mathf.Lerp(currentFade, targetFade, t);
    }
}
