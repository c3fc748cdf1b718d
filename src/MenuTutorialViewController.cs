/*
 * Walks a new player through the menus as a chain of overlay panels and highlighted controls.
 * ShowPanel opens one panel and records it with an optional callback. Closing it calls
 * ButtonClick_PanelClose, which runs that callback and then sets up the next step for the recorded
 * panel. The chain runs through a common card upgrade, the special cards, the home toggle and the
 * shop, then a final panel that marks the tutorial finished and unlocks the footer. FocusObject
 * keeps at most one object raised above the black overlay at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MEC;
using UnityEngine;
using UnityEngine.UI;

public class MenuTutorialViewController : Singleton<MenuTutorialViewController>
{
    public MenuViewController menuViewController;

    [Header("Panels")]
    public TransitionObserver packPanel;
    public TransitionObserver commonCardPanel;
    public TransitionObserver specialCardsPanel;
    public TransitionObserver specialCardsClickPanel;
    public TransitionObserver shopPanel;
    public TransitionObserver letsWinPanel;

    [Header("Others")]
    public Button upgradeCardButton;
    public FooterNavigationSection homeToggle;
    public FooterNavigationSection shopToggle;

    private Action callback;
    /// <summary>
    /// Last panel passed to ShowPanel, which ButtonClick_PanelClose branches on. PACK has no branch
    /// there, so closing it only runs the callback.
    /// </summary>
    private TutorialMenuPanel currentPanel;
    private GameObject focusedObject;
    public TransitionObserver blackOverlay;

    /// <summary>
    /// Each call replaces the stored callback, with null when none is given.
    /// </summary>
    public void ShowPanel(TutorialMenuPanel panel, Action callback = null)
    {
        this.callback = callback;
        currentPanel = panel;

        switch (panel)
        {
            case TutorialMenuPanel.PACK:
                packPanel.Open();
                break;

            case TutorialMenuPanel.COMMON_CARD:
                commonCardPanel.Open();
                break;

            case TutorialMenuPanel.SPECIAL_CARD:
                specialCardsPanel.Open();
                break;

            case TutorialMenuPanel.SPECIAL_CARDS_CLICK:
            	specialCardsClickPanel.Open();
            	break;

            case TutorialMenuPanel.SHOP:
                shopPanel.Open();
                break;

            case TutorialMenuPanel.LETS_WIN:
                letsWinPanel.Open();
                break;

            default:
                throw new ArgumentOutOfRangeException("panel", panel, null);
        }
    }

    /// <summary>
    /// Undoes the previous highlight by destroying the Canvas and GraphicRaycaster it added. It
    /// then gives the new object its own Canvas with overridden sorting order 100, so it draws
    /// above lower-ordered canvases, plus a raycaster so it still takes clicks. Passing null clears
    /// the highlight and hides the overlay.
    /// </summary>
    private void FocusObject(GameObject obj)
    {
        if (focusedObject != null)
        {
            Destroy(focusedObject.GetComponent<GraphicRaycaster>());
            Destroy(focusedObject.GetComponent<Canvas>());
            focusedObject = null;
        }

        if (obj != null)
        {
            focusedObject = obj;
            Canvas canvas = focusedObject.AddComponent<Canvas>();
            canvas.overrideSorting = true;
            canvas.sortingOrder = 100;
            focusedObject.AddComponent<GraphicRaycaster>();
        }

        blackOverlay.Switch(obj != null);
    }

    #region Buttons

    public void ButtonClick_PanelClose()
    {
        // The callback runs before the switch, and branches that call ShowPanel replace it, so it
        // fires once per shown panel.
        if (callback != null)
        {
            callback();
        }

        switch (currentPanel)
        {
            case TutorialMenuPanel.COMMON_CARD:
                // Picks the first common card, inactive ones included, whose update container is
                // showing; it highlights the card and waits for its button click.
                GameObject commonCardToActive = menuViewController.cardsViewController.panel.GetComponentsInChildren<CommonCardItem>(true).First(c => c.updateContainer.activeInHierarchy).gameObject;
                FocusObject(commonCardToActive);
                commonCardToActive.GetComponentInChildren<Button>().onClick.AddListener(OnCommonCardItemClick);
                break;

            case TutorialMenuPanel.SPECIAL_CARD:
                ShowPanel(TutorialMenuPanel.SPECIAL_CARDS_CLICK);
                break;
            
            case TutorialMenuPanel.SPECIAL_CARDS_CLICK:
                // Locks every footer toggle except home, and listens on the home toggle so the
                // next step starts when the player taps it.
                foreach (FooterNavigationSection fns in menuViewController.footerViewController.toggleContainer.GetComponentsInChildren<FooterNavigationSection>(true))
                {
                    fns.GetComponent<Toggle>().interactable = fns == homeToggle;

                    if (fns == homeToggle)
                    {
                        fns.GetComponent<Toggle>().onValueChanged.AddListener(OnHomeToggleChange);
                    }
                }
                break;

            case TutorialMenuPanel.SHOP:
                ShowPanel(TutorialMenuPanel.LETS_WIN);
                homeToggle.GetComponent<TransitionObserver>().Open();
                shopToggle.GetComponent<TransitionObserver>().Close();
                FocusObject(null);
                break;

            case TutorialMenuPanel.LETS_WIN:
                // Records the tutorial as finished before the home view is closed and reopened,
                // then unlocks every footer toggle.
                Singleton<InformationController>.Instance.UserInfo.TutorialStep = TutorialStep.FINISHED;
                menuViewController.homeViewController.Close();
                menuViewController.homeViewController.Open();
                foreach (FooterNavigationSection fns in menuViewController.footerViewController.toggleContainer.GetComponentsInChildren<FooterNavigationSection>(true))
                {
                    fns.GetComponent<Toggle>().interactable = true;
                }
                break;
        }
    }

    private void OnCommonCardItemClick()
    {
        // Finds the same card as the COMMON_CARD step and clears every listener on its button, so
        // this handler fires once.
        GameObject commonCardToActive = menuViewController.cardsViewController.panel.GetComponentsInChildren<CommonCardItem>(true).First(c => c.updateContainer.activeInHierarchy).gameObject;
        commonCardToActive.GetComponentInChildren<Button>().onClick.RemoveAllListeners();

        // Disables every card info button except upgrade, leaving upgrading as the only action;
        // child 1 of the card info panel is then highlighted.
        foreach (Button b in menuViewController.cardInfoViewController.panel.GetComponentsInChildren<Button>(true))
        {
            if (b == upgradeCardButton)
            {
                continue;
            }
            
            b.interactable = false;
        }

        FocusObject(menuViewController.cardInfoViewController.panel.transform.GetChild(1).gameObject);
        upgradeCardButton.onClick.AddListener(WaitAndRestablishBackButtonsAfterUpgrade);
    }

    private void WaitAndRestablishBackButtonsAfterUpgrade()
    {
        // Clears the upgrade button's listeners and sets the step to FINISHING_ANIMATIONS. After
        // 1.5 seconds it re-enables the card info buttons and starts waiting for that panel to
        // close.
        upgradeCardButton.onClick.RemoveAllListeners();
        Singleton<InformationController>.Instance.UserInfo.TutorialStep = TutorialStep.FINISHING_ANIMATIONS;

        Timing.CallDelayed(1.5f, () =>
        {
            foreach (Button b in menuViewController.cardInfoViewController.panel.GetComponentsInChildren<Button>(true))
            {
                b.interactable = true;
            }

            Timing.RunCoroutine(_WaitUntilPanelCloses(), Segment.SlowUpdate);
        });
    }

    private IEnumerator<float> _WaitUntilPanelCloses()
    {
        // Polls once per SlowUpdate tick until the card info panel leaves the OPEN state.
        while (menuViewController.cardInfoViewController.panel.state == Panel.State.OPEN)
        {
            yield return 0f;
        }

        // Turns on the second toggle in the cards view, removes the highlight and moves on to the
        // special cards panel.
        menuViewController.cardsViewController.panel.GetComponentsInChildren<Toggle>(true)[1].isOn = true;
        FocusObject(null);
        ShowPanel(TutorialMenuPanel.SPECIAL_CARD);
    }

    private void OnHomeToggleChange(bool on)
    {
        // Removes itself first, so any change of the home toggle, on or off, triggers the shop
        // step only once. The shop toggle then becomes the highlighted object.
        homeToggle.GetComponent<Toggle>().onValueChanged.RemoveListener(OnHomeToggleChange);
        ShowPanel(TutorialMenuPanel.SHOP);
        homeToggle.GetComponent<TransitionObserver>().Close();
        shopToggle.GetComponent<TransitionObserver>().Open();
        FocusObject(shopToggle.gameObject);
    }

    #endregion
}
