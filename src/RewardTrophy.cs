/*
 * One flying trophy of TrophyRewardViewController: it carries amount trophies and adds them to the
 * user's hard currency when it reaches the header's trophy counter.
 */
using UnityEngine;

public class RewardTrophy : FlyingReward
{
    public int amount;

    protected override void AddReward()
    {
        Singleton<InformationController>.Instance.UserInfo.statsInfo.hardCurrency.Value += amount;
    }

    protected override Transform GetDefaultTarget()
    {
        HeaderViewController header = FindObjectOfType<HeaderViewController>();
        return header != null && header.hardCurrencyLabel != null ? header.hardCurrencyLabel.transform : null;
    }
}
