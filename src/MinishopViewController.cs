/*
 * Mini shop panel that grants soft currency for watching a rewarded video. ButtonClick_WatchVideo
 * does nothing when no video is available. After a successful view it logs which trigger opened
 * the panel and claims the reward amount from game data. ClaimAdReward plays the coin animation on
 * an OK reply and shows an alert otherwise.
 */
using UnityEngine;
using System.Collections.Generic;
using MEC;
using UnityEngine.UI;

public class MinishopViewController : Panel
{
	public MenuViewController menuViewController;
	public Transform coinAnimationStart;
	public TriggeredBy OpenedBy { get; set; }

	public enum TriggeredBy
	{
		START_MATCH,
		CARD_UPGRADE
	}
	
	public void ButtonClick_WatchVideo()
	{
		if (Singleton<AdController>.Instance.IsRewardedVideoAvailable())
		{
			Singleton<AdController>.Instance.ShowRewardedVideo(success =>
			{
				if (success)
				{
					AnalyticsManager.LogEvent("VideoReward", new Dictionary<string, object>()
					{
						{"Instance", OpenedBy == TriggeredBy.START_MATCH ? "StartMatch" : "CardUpgrade"}
					});
					ClaimAdReward(Singleton<InformationController>.Instance.GameData.VideoAdSoftCurrencyReward);
				}
			});
		}
	}

	private void ClaimAdReward(int reward)
	{
		UserController.ClaimAdReward(reward, result =>
		{
			if (result == UserServiceResult.OK)
			{
				menuViewController.coinRewardViewController.ShowCoinReward(reward, coinAnimationStart.position);
			}
			else
			{
				Singleton<AlertViewController>.Instance.ShowLocalized(LocKey.ERROR_REWARD_NOT_GIVEN, AlertButton.Ok());
			}
		});
	}
}
