/*
 * Panel for entering a redeem code. allowInput blocks closing, back navigation and a second submit
 * while a request is pending, and is set again when the reply arrives. A successful reply with a
 * reward closes this panel and the home panel and opens the reward screen. A successful reply
 * without a reward shows the invalid-pin alert.
 */
using TMPro;
using UnityEngine;
using WebSocketEvents;

public class RedeemCodeViewController : Panel
{
    public MenuViewController menuViewController;
    public TMP_InputField codeInputField;
    private bool allowInput;

    public override void Open()
    {
        base.Open();
        allowInput = true;

    }

    public void ButtonClick_CloseRedeem()
    {
        if (!allowInput)
            return;

        panel.Close();
    }

    public void ButtonClick_RedeemCode()
    {
        if (!allowInput)
            return;

        // Cleared before the request, so repeated taps send at most one code at a time.
        allowInput = false;

        Phantom.UserService.RedeemCode(codeInputField.text, (UserServiceResult result, RedeemCodeResponseData data) =>
        {
            if (result == UserServiceResult.Ok)
            {
                // An Ok result with no reward is treated as an unknown code.
                if (data.Reward == null)
                    Singleton<AlertViewController>.Instance.ShowLocalized(LocKey.INVALID_PIN, AlertButton.Ok());
                else
                {
                    Close();
                    menuViewController.homeViewController.Close();
                    menuViewController.packRewardViewController.OpenRedeemCodeReward(data.Reward);
                }
            }
            else
                Singleton<AlertViewController>.Instance.ShowLocalized(LocKey.ERROR_UNKNOWN_ERROR, AlertButton.Ok());

            // Restored on every outcome, including after the panel has closed, so the next Open
            // starts unblocked either way.
            allowInput = true;
        });
    }

    public override void HandleNavigationBack()
    {
        if (!allowInput)
            return;
        Close();
    }
}
