/*
 * One flying coin of CoinRewardViewController: it carries amount coins and adds them to the user's
 * soft currency when it reaches the header's coin counter.
 */
using UnityEngine;

public class RewardCoin : FlyingReward
{
    public int amount;

    protected override void AddReward()
    {
        Singleton<InformationController>.Instance.UserInfo.statsInfo.softCurrency.Value += amount;
    }

    protected override Transform GetDefaultTarget()
    {
        HeaderViewController header = FindObjectOfType<HeaderViewController>();
        return header != null && header.softCurrencyLabel != null ? header.softCurrencyLabel.transform : null;
    }
}
