/*
 * Daily reward popup that shows the collect button only while today's reward is unclaimed. On
 * collect it asks UserService to consume the reward, then plays the matching reward effect.
 * processingReward stays set for the whole exchange and blocks repeat taps and Close. End clears
 * it and closes the popup; End runs either as the animation callback or directly. The button state
 * is refreshed on Open and on every stats change.
 */
using Phantom;
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardViewController : Panel 
{
	public MenuViewController menuViewController;
	public Button collectButton;
	public DailyRewardItem[] dailyRewardItems;
	private bool processingReward;

    private void Awake()
    {
        Singleton<InformationController>.Instance.UserInfo.statsInfo.onStatsInfoChanged.AddListener(SetupUi);
    }

    private void OnDestroy()
    {
        if (Singleton<InformationController>.Instance != null && Singleton<InformationController>.Instance.Initialized)
            Singleton<InformationController>.Instance.UserInfo.statsInfo.onStatsInfoChanged.RemoveListener(SetupUi);
    }

    private void SetupUi(StatsInfo statsInfo)
	{
		int todaysDaily =  Singleton<InformationController>.Instance.UserInfo.CurrentDay;
        // The reward counts as claimed once the last redeemed day has reached the current day, but
        // a lost streak turns the button back on regardless.
        bool collected = todaysDaily <= statsInfo.lastRedeemedDailyReward;
        if (Singleton<InformationController>.Instance.UserInfo.LostDailyRewardStreak)
            collected = false;
        collectButton.gameObject.SetActive(!collected);
    }
    
    public override void Open()
    {
        base.Open();
        SetupUi(Singleton<InformationController>.Instance.UserInfo.statsInfo);
    }

    public override void Close()
    {
        if (processingReward)
        {
            return;
        }
        base.Close();
    }

	public void ButtonClick_Collect()
	{
		if (processingReward)
		{
			return;
		}
		
		// Held until End or a failure, so double taps send only one request.
		processingReward = true;
		
		UserService.ConsumeDailyReward((result, consumeDailyRewardResponseData) =>
		{
			if (result == UserServiceResult.SUCCESS)
			{
                int day = consumeDailyRewardResponseData.Day;
                // day indexes DailyRewards directly but dailyRewardItems at day - 1, so day 1
                // animates the first item.
                DailyRewardData currentDayReward = Singleton<InformationController>.Instance.GameData.DailyRewards[day];
				StatsInfo statsInfo = Singleton<InformationController>.Instance.UserInfo.statsInfo;
                switch (currentDayReward.Type)
                {
                    case RewardType.GOLD:
                    {
                        menuViewController.coinRewardViewController.ShowCoinReward(currentDayReward.Amount, dailyRewardItems[day - 1].transform.position, null, End);
                        dailyRewardItems[day - 1].AnimateCollected();
                        break;
                    }
                    case RewardType.TROPHIES:
                    {
                        menuViewController.trophyRewardViewController.ShowTrophyReward(currentDayReward.Amount, dailyRewardItems[day - 1].transform.position, null, End);
                        dailyRewardItems[day - 1].AnimateCollected();
                        break;
                    }
                    case RewardType.FAN_BOOST:
                    {
                        long now = Singleton<InformationController>.Instance.GameData.GetCurrentServerTimeInMilliseconds();
                        // Extends from the later of now and the current end. An expired boost
                        // restarts at now, and Amount 2 adds 48 hours.
                        statsInfo.xpBoostEndTime.Value = (statsInfo.xpBoostEndTime.Value < now? now:statsInfo.xpBoostEndTime.Value) + TimeUtils.HoursToMilliseconds(24) * currentDayReward.Amount;
                        dailyRewardItems[day - 1].AnimateCollected();
                        End();
                        break;
                    }
                }
                // Runs right after the effect starts and before its End callback, so the stats are
                // updated while the animation still plays.
                statsInfo.lastRedeemedDailyReward = day;
                statsInfo.firstDailyRewardDate = consumeDailyRewardResponseData.FirstDailyRewardDate;
			}
			else
			{
                Singleton<AlertViewController>.Instance.ShowLocalized(LocKey.DAILY_REWARD_CONSUME_ERROR, AlertButton.Ok());
                processingReward = false;
            }
		});
	}

	private void End()
	{
	    processingReward = false;
	    // processingReward is cleared first because Close ignores the call while it is set.
	    Close();
    }
}
