/*
 * Scales the object uniformly by curve, sampled at the seconds since Awake or Reset plus offset;
 * the default curve keeps scale at 1.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Follow animation curve
/// </summary>
public class FollowAnimationCurve_SimpleScale : MonoBehaviour
{
    // time offset
    public float offset;
    public AnimationCurve curve
        = AnimationCurve.Linear(0, 1, 1, 1);

    // Start time
    private float startTime = 0;

    private void Awake()
    {
        // set start time
        this.startTime = Time.time;
        _transform = transform;
    }

    /// <summary>
    /// Restarts timing only; the scale itself changes on the next Update.
    /// </summary>
    public void Reset()
    {
        this.startTime = Time.time;
    }

    /// <summary>
    /// Update
    /// </summary>
    private void Update()
    {
        float time = Time.time - this.startTime + this.offset;
        // For example, a curve value of 1.2 gives a localScale of (1.2, 1.2, 1.2).
        _transform.localScale = Vector3.one * curve.Evaluate(time);
    }

    Transform _transform;
}
