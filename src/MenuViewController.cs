/*
 * Root of the menu scene that holds references to every menu view, so the other controllers reach
 * their siblings through it; at start-up it picks the first screen to show.
 */
using Facebook.Unity;
using MEC;

using UnityEngine;

public class MenuViewController : MonoBehaviour {

	public FooterViewController footerViewController;
	public HeaderViewController headerViewController;
	public HomeViewController homeViewController;
	public ShopViewController shopViewController;
	public CardsViewController cardsViewController;
	public ProfileViewController profileViewController;
	public SettingsViewController settingsViewController;
	public CardInfoViewController cardInfoViewController;
	public MatchmakingViewController matchmakingViewController;
	public PackRewardViewController packRewardViewController;
	public CoinRewardViewController coinRewardViewController;
	public TrophyRewardViewController trophyRewardViewController;
	public FanBoostRewardViewController fanBoostRewardViewController;
	public DailyRewardViewController dailyRewardViewController;
	public RedeemCodeViewController redeemCodeViewController;
	public MenuTutorialViewController menuTutorialViewController;
	public ArenaNotificationViewController arenaNotificationViewController;
	public MinishopViewController minishopViewController;
	public KitViewController starterKitViewController;
	public KitViewController proKitViewController;
	public MatchViewController matchViewController;

	// Use this for initialization
	private void Start ()
	{
		// A player still at the START tutorial step skips the menu: the header and footer are
		// closed and the tutorial match opens with generated tutorial match info. Everyone else
		// gets the header, the footer and the home view.
		if (Singleton<InformationController>.Instance.UserInfo.TutorialStep == TutorialStep.START)
		{
			headerViewController.Close(true);
			footerViewController.Close(true);
			matchViewController.Open("tutorial", MatchInfo.CreateTutorialMatchInfo(), true, false);
		}
		else
		{
			headerViewController.Open();
			footerViewController.Open();
			homeViewController.Open();
		}
	}
}
