/*
 * Moves anchoredPosition from initialPosition toward finalPosition as curve goes from 0 to 1,
 * timed from Awake or from the last Reset call.
 */
using UnityEngine;

/// <summary>
/// Follow animation curve
/// </summary>
public class FollowAnimationCurve_AnchoredPosition : MonoBehaviour
{
    public AnimationCurve curve;
    public Vector2 initialPosition;
    public Vector2 finalPosition;

    // Start time
    private float startTime = 0;

    private void Awake()
    {
        // set start time
        this.startTime = Time.time;
        _rectTransform = GetComponent<RectTransform>();
    }

    /// <summary>
    /// Update
    /// </summary>
    private void Update()
    {
        float time = Time.time - this.startTime;
        // Vector2.Lerp clamps its factor to the 0 to 1 range, so curve values outside it stop at
        // the end points. For example, a curve value of 0.25 puts the object a quarter of the way
        // along.
        _rectTransform.anchoredPosition = Vector2.Lerp(initialPosition, finalPosition, curve.Evaluate(time));

    }

    /// <summary>
    /// Restarts the timeline and snaps the object back to initialPosition at once, instead of
    /// waiting for the next Update.
    /// </summary>
    public void Reset()
    {
        startTime = Time.time;
        _rectTransform.anchoredPosition = initialPosition;
    }

    RectTransform _rectTransform;
}
