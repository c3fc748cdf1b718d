/*
 * One animated property (position, alpha, size, pivot...) of a transition. The nearest
 * TransitionObserver on its GameObject or above drives it: RecalculateTarget(state) takes the
 * current value as the start and the open or closed value as the end, then Animate(progress) is
 * called with progress going from 0 to 1.
 */
using UnityEngine;

public abstract class TransitionSubscriber : MonoBehaviour
{
    /// <summary>
    /// True once Awake ran, so the subclass has looked up the components it animates.
    /// </summary>
    public bool IsInitialized { get; private set; }

    protected virtual void Awake()
    {
        IsInitialized = true;
    }

    public abstract void RecalculateTarget(TransitionState state);

    public abstract void Animate(float progress);
}
