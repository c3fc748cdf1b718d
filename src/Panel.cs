/*
 * A menu screen. Open puts it on top of the FocusController stack (so the Back key reaches its
 * HandleNavigationBack) and opens its transition; Close takes it off the stack and closes the
 * transition. Subclasses override Open/Close to add their own steps, and some guard Close (e.g.
 * while a request runs); ForceClose closes regardless, for the footer's section switch and
 * FocusController.CloseAllPanels. Back closes the panel unless a subclass decides otherwise.
 *
 * Several subclasses declare their own private Awake, so nothing here relies on Awake.
 */
using UnityEngine;

public class Panel : MonoBehaviour, INavigatable
{
    /// <summary>
    /// Names of the TransitionState values as callers compare them with panel.state.
    /// </summary>
    public static class State
    {
        public const TransitionState OPEN = TransitionState.OPEN;
        public const TransitionState CLOSE = TransitionState.CLOSE;
        public const TransitionState OPENING = TransitionState.OPENING;
        public const TransitionState CLOSING = TransitionState.CLOSING;
    }

    public TransitionObserver panel;

    public virtual void Open()
    {
        FocusController focusController = FocusController.Instance;
        if (focusController != null)
        {
            focusController.Push(this);
        }

        TransitionObserver observer = GetObserver();
        if (observer != null)
        {
            observer.Open();
        }
    }

    public virtual void Close()
    {
        ClosePanel();
    }

    /// <summary>
    /// Closes the panel without going through the subclass's Close.
    /// </summary>
    public void ForceClose()
    {
        ClosePanel();
    }

    public virtual void HandleNavigationBack()
    {
        Close();
    }

    private void ClosePanel()
    {
        FocusController focusController = FocusController.Instance;
        if (focusController != null)
        {
            focusController.Remove(this);
        }

        TransitionObserver observer = GetObserver();
        if (observer != null)
        {
            observer.Close();
        }
    }

    private TransitionObserver GetObserver()
    {
        if (panel == null)
        {
            panel = GetComponent<TransitionObserver>();
        }

        return panel;
    }
}
