/*
 * The alert popup: a message and up to buttons.Length buttons, each labelled with its
 * AlertButton.locKey. Pressing a button (ButtonClick(index)) closes the popup and then runs that
 * button's callback. Alerts asked for while one is shown wait in a queue and are shown one after
 * another, oldest first. While shown, the popup is on top of the FocusController stack, and the
 * Back key presses its last button (No, or the only Ok).
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AlertViewController : Singleton<AlertViewController>, INavigatable
{
    private class Alert
    {
        public string text;
        public AlertButton[] buttons;
    }

    public TransitionObserver panel;
    public TextMeshProUGUI messageLabel;
    public Button[] buttons;
    public TextMeshProUGUI[] buttonLabels;

    private readonly Queue<Alert> queue = new Queue<Alert>();
    [System.NonSerialized]
    private Alert current;
    [System.NonSerialized]
    private Button[] wiredButtons;

    public override void Awake()
    {
        base.Awake();
        WireButtons();
    }

    public void ShowLocalized(LocKey key, params AlertButton[] alertButtons)
    {
        Show(Localization.FixArabic(Localization.LocalizeKey(key)), alertButtons);
    }

    public void Show(string text, params AlertButton[] alertButtons)
    {
        queue.Enqueue(new Alert { text = text, buttons = alertButtons ?? new AlertButton[0] });
        ShowNext();
    }

    /// <summary>
    /// Handler of the popup's buttons: index is the button's position, 0 first.
    /// </summary>
    public void ButtonClick(int index)
    {
        if (current == null || index < 0 || index >= current.buttons.Length)
        {
            return;
        }

        AlertButton pressed = current.buttons[index];
        current = null;

        FocusController focusController = FocusController.Instance;
        if (focusController != null)
        {
            focusController.Remove(this);
        }

        if (panel != null)
        {
            panel.Close();
        }

        if (pressed != null && pressed.callback != null)
        {
            pressed.callback();
        }

        ShowNext();
    }

    public void HandleNavigationBack()
    {
        if (current != null && current.buttons.Length > 0)
        {
            ButtonClick(current.buttons.Length - 1);
        }
    }

    private void ShowNext()
    {
        if (current != null || queue.Count == 0)
        {
            return;
        }

        current = queue.Dequeue();
        WireButtons();

        Debug.Log("Alert: " + current.text);

        if (messageLabel != null)
        {
            messageLabel.text = current.text;
        }

        int buttonCount = buttons == null ? 0 : buttons.Length;
        if (current.buttons.Length > buttonCount)
        {
            Debug.LogWarning("AlertViewController: " + current.buttons.Length + " buttons asked for, " + buttonCount + " shown.");
        }

        for (int i = 0; i < buttonCount; i++)
        {
            bool used = i < current.buttons.Length && current.buttons[i] != null;

            if (buttons[i] != null)
            {
                buttons[i].gameObject.SetActive(used);
            }

            if (used && buttonLabels != null && i < buttonLabels.Length && buttonLabels[i] != null)
            {
                buttonLabels[i].text = Localization.FixArabic(Localization.LocalizeKey(current.buttons[i].locKey));
            }
        }

        FocusController focusController = FocusController.Instance;
        if (focusController != null)
        {
            focusController.Push(this);
        }

        if (panel != null)
        {
            panel.Open();
        }
    }

    /// <summary>
    /// Makes each button press ButtonClick with its index (once per set of buttons).
    /// </summary>
    private void WireButtons()
    {
        if (buttons == null || buttons == wiredButtons)
        {
            return;
        }

        wiredButtons = buttons;

        for (int i = 0; i < buttons.Length; i++)
        {
            if (buttons[i] == null)
            {
                continue;
            }

            int index = i;
            buttons[i].onClick.AddListener(() => ButtonClick(index));
        }
    }
}
