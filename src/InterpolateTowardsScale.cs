/*
 * A scale pulse: SetScale jumps the uniform scale to a value, and every Update eases it back
 * towards targetScale (1 by default) at speed per second, exponentially.
 */
using UnityEngine;

public class InterpolateTowardsScale : MonoBehaviour
{
    public float targetScale = 1f;
    public float speed = 5f;

    private float currentScale = 1f;

    void Awake()
    {
        currentScale = transform.localScale.x;
    }

    public void SetScale(float scale)
    {
        currentScale = scale;
        transform.localScale = Vector3.one * currentScale;
    }

    void Update()
    {
        if (Mathf.Approximately(currentScale, targetScale))
        {
            return;
        }

        currentScale = Mathf.Lerp(currentScale, targetScale, Mathf.Clamp01(speed * Time.deltaTime));

        if (Mathf.Abs(currentScale - targetScale) < 0.001f)
        {
            currentScale = targetScale;
        }

        transform.localScale = Vector3.one * currentScale;
    }
}
