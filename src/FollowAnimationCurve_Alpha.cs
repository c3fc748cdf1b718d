/*
 * Sets the Image's alpha each frame from curveAlpha, sampled at the seconds since Awake plus
 * offset; the default curve holds alpha at 1.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Follow animation curve
/// </summary>
public class FollowAnimationCurve_Alpha : MonoBehaviour
{
    // time offset
    public float offset;
    public AnimationCurve curveAlpha = AnimationCurve.Linear(0, 1, 1, 1);

    // Start time
    private float startTime = 0;

    private void Awake()
    {
        // set start time
        this.startTime = Time.time;

        // Needs an Image on the same object, because Update uses it without a null check.
        _image = GetComponent<Image>();

    }

    /// <summary>
    /// Update
    /// </summary>
    private void Update()
    {
        // For example, with offset 0.5 the curve is read at 1.5 one second after Awake.
        float time = Time.time - this.startTime + this.offset;
        Color finalColor = _image.color;
        finalColor.a = this.curveAlpha.Evaluate(time);
        _image.color = finalColor;

    }

    Image _image;
}
