/*
 * Shop panel that refuses to open until the store has initialized, alerts the player when a
 * currency or kit purchase does not return OK, and on start pays out any ad reward saved in
 * persistent data. Purchase and localization listeners are registered once in Start, and the
 * pending reward check runs only then, not on each Open.
 */
using UnityEngine.UI;
using UnityEngine;
using MEC;
using TMPro;
using UnityEngine.Events;

public class ShopViewController : Panel, ILocalize
{
    public MenuViewController menuViewController;

    public TextMeshProUGUI watchVideoAdLabel;

    public Transform coinAnimationStart;

    void Start()
    {
        // The same handler serves both purchase kinds and reacts only to non-OK results.
        Singleton<PurchaseManager>.Instance.RegisterHardCurrencyPurchaseResultListener(OnPurchaseResult);
        Singleton<PurchaseManager>.Instance.RegisterKitPurchaseResultListener(OnPurchaseResult);
        Localization.Instance.AddOnLocalizeEvent(this);

        CheckPendingAdRewards();
    }

    public void OnLocalize()
    {
        watchVideoAdLabel.text = Localization.FixArabic(string.Format(Localization.LocalizeKey(LocKey.WATCH_AD_REWARD), Singleton<InformationController>.Instance.GameData.VideoAdSoftCurrencyReward));
    }

    public override void Open()
    {
        // When the store is not ready the panel is never opened and the footer is switched back to
        // the home section, so the footer does not stay on the shop section.
        if (!Singleton<PurchaseManager>.Instance.Initialized)
        {
            Singleton<AlertViewController>.Instance.ShowLocalized(LocKey.STORE_INITIALIZATION_FAILED, AlertButton.Ok());
            menuViewController.footerViewController.OpenSection(FooterSection.HOME);
        }
        else
        {
            base.Open();
        }
    }

    void OnPurchaseResult(UnityEngine.Purchasing.PurchaseEventArgs purchaseEventArgs, PurchaseServiceResult result)
    {
        if (result != PurchaseServiceResult.OK)
        {
            Singleton<AlertViewController>.Instance.ShowLocalized(LocKey.STORE_PURCHASE_ERROR_PROCESSING, AlertButton.Ok());
        }
    }

    /// <summary>
    /// Back navigation here asks whether to leave the game rather than closing the panel.
    /// </summary>
    public override void HandleNavigationBack()
    {
        Singleton<AlertViewController>.Instance.ShowLocalized(LocKey.EXIT_GAME, AlertButton.Yes(() =>
        {
            Application.Quit();
        }), AlertButton.No());
    }

    private void CheckPendingAdRewards()
    {
        if (PersistentData.HasKey("claimAdRewardAmount"))
        {
            // The amount is read before the claim call so the animation can show it after the
            // server confirms.
            int pendingReward = PersistentData.GetInt("claimAdRewardAmount");

            UserController.ClaimPendingAdRewards((result) =>
            {
                if (result == UserServiceResult.OK)
                {
                    menuViewController.coinRewardViewController.ShowCoinReward(pendingReward, coinAnimationStart.position, null, null, 20, 0f, 90f, 400f, 1500f);
                }
                else
                {
                    Singleton<AlertViewController>.Instance.ShowLocalized(LocKey.ERROR_REWARD_NOT_GIVEN, AlertButton.Ok());
                }
            });
        }
    }
}
