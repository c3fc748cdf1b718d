/*
 * Runs the open/close animation of a piece of UI. Opening activates the GameObject, then drives
 * every TransitionSubscriber under it (on this GameObject and its children, but not those that
 * belong to a nested TransitionObserver) from its current value to its open value over
 * transitionTime; closing does the same towards the closed values and deactivates the GameObject
 * at the end (unless deactivateOnClose is off). state goes OPENING -> OPEN or CLOSING -> CLOSE and
 * the callbacks given to Open/Close run when the target is reached.
 *
 * Calling Open while already open (or Close while closed) just runs the callback. Calling it
 * again while the same transition runs adds the callback to it. Reversing a running transition
 * starts the other one from the current values and drops the callbacks of the interrupted one.
 *
 * The animation runs as a MEC coroutine, so it completes (and its callbacks run) even when a parent
 * is inactive; a transitionTime of 0 completes at once, inside the call.
 */
using System;
using System.Collections.Generic;
using MEC;
using UnityEngine;

public class TransitionObserver : MonoBehaviour
{
    /// <summary>
    /// Names of the TransitionState values as callers compare them with <see cref="state"/>.
    /// </summary>
    public static class State
    {
        public const TransitionState OPENED = TransitionState.OPEN;
        public const TransitionState CLOSED = TransitionState.CLOSE;
        public const TransitionState OPENING = TransitionState.OPENING;
        public const TransitionState CLOSING = TransitionState.CLOSING;
    }

    public float transitionTime = 0.25f;

    /// <summary>
    /// Deactivates the GameObject once closed. Turn it off for observers that only mark a
    /// selection and must stay visible when closed (e.g. the footer toggles).
    /// </summary>
    public bool deactivateOnClose = true;

    [NonSerialized]
    private TransitionState currentState;
    [NonSerialized]
    private bool stateKnown;
    [NonSerialized]
    private CoroutineHandle transitionHandle;
    private readonly List<Action> pendingCallbacks = new List<Action>();

    /// <summary>
    /// OPEN, CLOSE, OPENING or CLOSING. Until the first transition it follows whether the
    /// GameObject is active.
    /// </summary>
    public TransitionState state
    {
        get
        {
            if (!stateKnown)
            {
                return gameObject.activeSelf ? TransitionState.OPEN : TransitionState.CLOSE;
            }

            return currentState;
        }
    }

    public void Open()
    {
        Open(null);
    }

    public void Open(Action onDone)
    {
        Transit(TransitionState.OPEN, onDone);
    }

    public void Close()
    {
        Close(null);
    }

    public void Close(Action onDone)
    {
        Transit(TransitionState.CLOSE, onDone);
    }

    public void Switch(bool open)
    {
        if (open)
        {
            Open();
        }
        else
        {
            Close();
        }
    }

    /// <summary>
    /// Jumps to the end of the open or close transition without animating.
    /// </summary>
    public void ImmediateTransit(TransitionState target)
    {
        bool open = IsOpenTarget(target);

        StopRunning();

        if (state != (open ? TransitionState.OPENING : TransitionState.CLOSING))
        {
            pendingCallbacks.Clear();
        }

        Complete(open, true);
    }

    private void Transit(TransitionState target, Action onDone)
    {
        bool open = IsOpenTarget(target);
        TransitionState current = state;
        TransitionState moving = open ? TransitionState.OPENING : TransitionState.CLOSING;
        bool inProgress = transitionHandle.IsRunning;

        if (!inProgress && current == (open ? TransitionState.OPEN : TransitionState.CLOSE))
        {
            // Already there: make sure the GameObject matches and answer at once.
            if (open)
            {
                gameObject.SetActive(true);
            }
            else if (deactivateOnClose)
            {
                gameObject.SetActive(false);
            }

            if (onDone != null)
            {
                onDone();
            }

            return;
        }

        if (inProgress && current == moving)
        {
            // The same transition is running: answer when it ends.
            if (onDone != null)
            {
                pendingCallbacks.Add(onDone);
            }

            return;
        }

        // Starting, or reversing: the interrupted transition's callbacks never run. (A transition
        // in the same direction whose coroutine was killed from outside restarts with its own.)
        StopRunning();

        if (current != moving)
        {
            pendingCallbacks.Clear();
        }

        if (onDone != null)
        {
            pendingCallbacks.Add(onDone);
        }

        SetState(moving);

        if (open)
        {
            gameObject.SetActive(true);
        }

        if (transitionTime <= 0f)
        {
            Complete(open, true);
            return;
        }

        List<TransitionSubscriber> subscribers = GetSubscribers();
        RecalculateTargets(subscribers, open ? TransitionState.OPEN : TransitionState.CLOSE);
        AnimateAll(subscribers, 0f);

        transitionHandle = Timing.RunCoroutine(_Transit(subscribers, open));
    }

    private IEnumerator<float> _Transit(List<TransitionSubscriber> subscribers, bool open)
    {
        float time = 0f;

        while (true)
        {
            yield return 0f;

            if (this == null)
            {
                yield break;
            }

            time += Time.deltaTime;

            if (time >= transitionTime)
            {
                break;
            }

            AnimateAll(subscribers, time / transitionTime);
        }

        transitionHandle = default(CoroutineHandle);
        AnimateAll(subscribers, 1f);
        Complete(open, false);
    }

    /// <summary>
    /// Sets the final state. When recalculate is true the subscribers are first sent to the
    /// target (used when nothing animated them there).
    /// </summary>
    private void Complete(bool open, bool recalculate)
    {
        if (open)
        {
            gameObject.SetActive(true);
        }

        if (recalculate)
        {
            List<TransitionSubscriber> subscribers = GetSubscribers();
            RecalculateTargets(subscribers, open ? TransitionState.OPEN : TransitionState.CLOSE);
            AnimateAll(subscribers, 1f);
        }

        SetState(open ? TransitionState.OPEN : TransitionState.CLOSE);

        if (!open && deactivateOnClose)
        {
            gameObject.SetActive(false);
        }

        if (pendingCallbacks.Count == 0)
        {
            return;
        }

        Action[] callbacks = pendingCallbacks.ToArray();
        pendingCallbacks.Clear();

        foreach (Action callback in callbacks)
        {
            callback();
        }
    }

    private void StopRunning()
    {
        if (transitionHandle.IsRunning)
        {
            Timing.KillCoroutines(transitionHandle);
        }

        transitionHandle = default(CoroutineHandle);
    }

    private void SetState(TransitionState newState)
    {
        currentState = newState;
        stateKnown = true;
    }

    private static bool IsOpenTarget(TransitionState target)
    {
        return target == TransitionState.OPEN || target == TransitionState.OPENING;
    }

    /// <summary>
    /// The subscribers this observer drives: those under it whose nearest observer is this one,
    /// skipping ones that never woke up (their GameObject was never active, so they have not
    /// looked up what they animate).
    /// </summary>
    private List<TransitionSubscriber> GetSubscribers()
    {
        List<TransitionSubscriber> result = new List<TransitionSubscriber>();

        foreach (TransitionSubscriber subscriber in GetComponentsInChildren<TransitionSubscriber>(true))
        {
            if (subscriber == null || !subscriber.enabled)
            {
                continue;
            }

            if (!subscriber.IsInitialized && !subscriber.gameObject.activeInHierarchy)
            {
                continue;
            }

            if (FindOwner(subscriber) == this)
            {
                result.Add(subscriber);
            }
        }

        return result;
    }

    private static TransitionObserver FindOwner(TransitionSubscriber subscriber)
    {
        Transform current = subscriber.transform;

        while (current != null)
        {
            TransitionObserver observer = current.GetComponent<TransitionObserver>();

            if (observer != null)
            {
                return observer;
            }

            current = current.parent;
        }

        return null;
    }

    private static void RecalculateTargets(List<TransitionSubscriber> subscribers, TransitionState target)
    {
        foreach (TransitionSubscriber subscriber in subscribers)
        {
            if (subscriber == null)
            {
                continue;
            }

            try
            {
                subscriber.RecalculateTarget(target);
            }
            catch (Exception e)
            {
                Debug.LogError("TransitionObserver: " + subscriber.name + " could not recalculate its target: " + e);
            }
        }
    }

    private static void AnimateAll(List<TransitionSubscriber> subscribers, float progress)
    {
        foreach (TransitionSubscriber subscriber in subscribers)
        {
            if (subscriber == null)
            {
                continue;
            }

            try
            {
                subscriber.Animate(progress);
            }
            catch (Exception e)
            {
                Debug.LogError("TransitionObserver: " + subscriber.name + " could not animate: " + e);
            }
        }
    }
}
