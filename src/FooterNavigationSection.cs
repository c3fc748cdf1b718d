/*
 * One tab of the menu footer, on the same GameObject as its Toggle and the TransitionObserver that
 * shows the tab as selected. When the toggle turns on, the selection transition opens (and closes
 * when it turns off). At the end of that frame, if the tab's panel is not open and nothing opened
 * or closed it since the toggle changed (so the user tapped the tab, rather than
 * FooterViewController.OpenSection switching to it), the footer opens the section. The selection
 * observer must stay visible when closed, so it does not deactivate.
 */
using UnityEngine;
using UnityEngine.UI;

public class FooterNavigationSection : MonoBehaviour
{
    public FooterSection section;

    [System.NonSerialized]
    private FooterViewController footerViewController;
    [System.NonSerialized]
    private Toggle toggle;
    [System.NonSerialized]
    private TransitionObserver selection;
    [System.NonSerialized]
    private bool checkSectionOpened;
    [System.NonSerialized]
    private TransitionState panelStateAtToggle;

    void Awake()
    {
        Bind();
    }

    void Start()
    {
        // Components added after this one are found here.
        Bind();
    }

    private void Bind()
    {
        if (selection == null)
        {
            selection = GetComponent<TransitionObserver>();

            if (selection != null)
            {
                selection.deactivateOnClose = false;
            }
        }

        if (toggle == null)
        {
            toggle = GetComponent<Toggle>();

            if (toggle != null)
            {
                toggle.onValueChanged.AddListener(OnValueChanged);
            }
        }
    }

    /// <summary>
    /// Selects this tab, as tapping its toggle does.
    /// </summary>
    public void Select()
    {
        Bind();

        if (toggle != null && toggle.interactable)
        {
            toggle.isOn = true;
        }
    }

    private void OnValueChanged(bool isOn)
    {
        if (selection != null)
        {
            selection.Switch(isOn);
        }

        checkSectionOpened = isOn;

        if (isOn)
        {
            panelStateAtToggle = GetSectionPanelState();
        }
    }

    void LateUpdate()
    {
        if (!checkSectionOpened)
        {
            return;
        }

        checkSectionOpened = false;

        if (toggle == null || !toggle.isOn)
        {
            return;
        }

        FooterViewController footer = GetFooter();
        if (footer == null)
        {
            return;
        }

        TransitionState panelState = GetSectionPanelState();
        if (panelState != panelStateAtToggle || panelState == TransitionState.OPEN || panelState == TransitionState.OPENING)
        {
            return;
        }

        footer.OpenSection(section);
    }

    private TransitionState GetSectionPanelState()
    {
        FooterViewController footer = GetFooter();
        Panel panel = footer != null ? GetSectionPanel(footer) : null;

        if (panel == null || panel.panel == null)
        {
            return TransitionState.CLOSE;
        }

        return panel.panel.state;
    }

    private FooterViewController GetFooter()
    {
        if (footerViewController == null)
        {
            footerViewController = GetComponentInParent<FooterViewController>();
        }

        if (footerViewController == null)
        {
            footerViewController = FindObjectOfType<FooterViewController>();
        }

        return footerViewController;
    }

    private Panel GetSectionPanel(FooterViewController footer)
    {
        MenuViewController menuViewController = footer.menuViewController;
        if (menuViewController == null)
        {
            return null;
        }

        switch (section)
        {
            case FooterSection.HOME:
                return menuViewController.homeViewController;
            case FooterSection.CARDS:
                return menuViewController.cardsViewController;
            case FooterSection.SHOP:
                return menuViewController.shopViewController;
            default:
                return null;
        }
    }
}
