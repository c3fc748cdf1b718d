/*
 * One flying fan boost of FanBoostRewardViewController: it carries amountInDays days of experience
 * boost and, when it reaches the header's boost label, extends the boost by them (from now when the
 * boost has run out).
 */
using UnityEngine;

public class RewardFanBoost : FlyingReward
{
    public int amountInDays;

    protected override void AddReward()
    {
        InformationController informationController = Singleton<InformationController>.Instance;
        StatsInfo statsInfo = informationController.UserInfo.statsInfo;
        long now = informationController.GameData.GetCurrentServerTimeInMilliseconds();
        long boostEnd = statsInfo.xpBoostEndTime.Value < now ? now : statsInfo.xpBoostEndTime.Value;

        statsInfo.xpBoostEndTime.Value = boostEnd + TimeUtils.HoursToMilliseconds(amountInDays * 24);
    }

    protected override Transform GetDefaultTarget()
    {
        HeaderViewController header = FindObjectOfType<HeaderViewController>();
        return header != null && header.xpBoostLabel != null ? header.xpBoostLabel.transform : null;
    }
}
