/*
 * Plays short named animations on its object; the game asks for "swipe", the hand hint over the
 * pack and the luck wheel: the hand fades in, slides by swipeOffset and fades out over
 * swipeDuration. Playing again restarts from the rest position; an unknown name is logged.
 */
using UnityEngine;

public class AnimationController : MonoBehaviour
{
    private const string SWIPE = "swipe";

    public Vector3 swipeOffset = new Vector3(-150f, 0f, 0f);
    public float swipeDuration = 0.8f;
    public AnimationCurve swipeCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    private string playing;
    private float elapsed;
    private Vector3 restPosition;
    private bool restPositionKnown;

    public void PlayAnimation(string animationName)
    {
        if (animationName != SWIPE)
        {
            Debug.LogWarning("AnimationController: no animation named " + animationName);
            return;
        }

        if (!restPositionKnown)
        {
            restPosition = transform.localPosition;
            restPositionKnown = true;
        }

        playing = animationName;
        elapsed = 0f;
        Apply(0f);
    }

    void Update()
    {
        if (playing == null)
        {
            return;
        }

        elapsed += Time.deltaTime;
        float t = swipeDuration > 0f ? Mathf.Clamp01(elapsed / swipeDuration) : 1f;
        Apply(t);

        if (t >= 1f)
        {
            playing = null;
            transform.localPosition = restPosition;
        }
    }

    private void Apply(float t)
    {
        transform.localPosition = restPosition + swipeOffset * swipeCurve.Evaluate(t);

        CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup != null)
        {
            // In over the first fifth, out over the last fifth.
            canvasGroup.alpha = Mathf.Min(Mathf.Clamp01(t * 5f), Mathf.Clamp01((1f - t) * 5f));
        }
    }
}
