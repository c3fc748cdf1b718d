using UnityEngine;

public class SettingsViewController : Panel
{
    public MenuViewController menuViewController;
    public TransitionObserver creditsPanel;
    public GameObject redeemCodeButtonGo;

    public override void Open()
    {
        base.Open();

        bool isRedeemCodeButtonVisible = false;
        #if UNITY_IOS
        isRedeemCodeButtonVisible = Singleton<InformationController>.Instance.GameData.RedeemCodeEnabledIOS;
        isRedeemCodeButtonVisible &= Singleton<InformationController>.Instance.GameData.ShopUnlocked;
        #elif UNITY_ANDROID
        isRedeemCodeButtonVisible = Singleton<InformationController>.Instance.GameData.RedeemCodeEnabledAndroid;
        #endif

        redeemCodeButtonGo.SetActive(isRedeemCodeButtonVisible);
    }

    public void OnClick_ReplayTutorial()
    {
        Close();
        menuViewController.headerViewController.Close(true);
        menuViewController.footerViewController.Close(true);
        menuViewController.matchViewController.Open("tutorial", MatchInfo.CreateTutorialMatchInfo(), true, true);
    }

    public void OnClick_OpenCredits()
    {
        creditsPanel.Open();
    }

    public void OnClick_CloseCredits()
    {
        creditsPanel.Close();
    }

    public void ButtonClick_OpenDailyRewards()
    {
        Close();
        menuViewController.dailyRewardViewController.Open();
    }

    public void ButtonClick_OpenRedeemCode()
    {
        Close();
        menuViewController.redeemCodeViewController.Open();
    }
}
