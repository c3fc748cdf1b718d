/*
 * Footer tab bar that switches the menu between its home, cards and shop panels, and shows or
 * hides itself through a TransitionObserver. OpenSection syncs the matching toggle, force-closes
 * the current section's panel and opens the new one. Opening cards also clears the new-cards flag
 * and hides its bubble.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FooterViewController : MonoBehaviour
{
	public MenuViewController menuViewController;
	public TransitionObserver panel;
	public Transform toggleContainer;
	public GameObject cardsBubble;

	private FooterNavigationSection[] sections;
	private FooterSection currentSection;
	
	private void Awake()
	{
		// Gathered once from the toggle container's children and reused by OpenSection.
		sections = toggleContainer.GetComponentsInChildren<FooterNavigationSection>();
	}

	private void Start()
	{
		cardsBubble.SetActive(Singleton<InformationController>.Instance.UserInfo.HasNewCards);
	}

	public void OpenSection(FooterSection section)
	{
		foreach (FooterNavigationSection sectionGo in sections)
		{
			if (sectionGo.section == section)
			{
				sectionGo.GetComponent<Toggle>().isOn = true;
			}
		}
	    // currentSection must map to a panel in GetPanel, otherwise this call throws before the
	    // switch happens.
	    GetPanel(currentSection).ForceClose();
        currentSection = section;
        GetPanel(currentSection).Open();
        
        if (section == FooterSection.CARDS)
		{
			Singleton<InformationController>.Instance.UserInfo.HasNewCards = false;
			cardsBubble.SetActive(false);
		} 
	}

	private Panel GetPanel(FooterSection section)
	{
		switch (section)
        {
            case FooterSection.HOME:
                return menuViewController.homeViewController;
            case FooterSection.CARDS:
                return  menuViewController.cardsViewController;
            case FooterSection.SHOP:
                return menuViewController.shopViewController;
            default:
                // Only the three sections above have panels.
                throw new ArgumentOutOfRangeException(nameof(section), section, null);
        }
	}
	
	public void Close(bool immediate = false)
	{
		if (immediate)
		{
			panel.ImmediateTransit(TransitionState.CLOSE);
		}
		else
		{
			panel.Close(null);
		}

	}

	public void Open()
	{
		panel.Open(null);
	}
}
