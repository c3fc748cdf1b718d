/*
 * Shows the match result on one of three panels (tie, win or loss), then animates experience and
 * coin gains and offers one rewarded video. Open chooses the panel from the winner id, stores the
 * signed coin change in coinsGained and starts _ShowRewards on that panel's level bar.
 * DuplicateEarnings and RecoverCoins reuse coinsGained after a successful video and server claim.
 * _ShowDuplicateEarningsRewards then counts the label up and returns to the menu through GoToMenu.
 * Close kills only the handle stored by Open.
 */
using System.Collections.Generic;
using MEC;
using GALSAREN;
using UnityEngine;
using TMPro;

public class EndGameViewController : MonoBehaviour
{
	public MatchViewController matchViewController;

	[Header("Win")]
	public TransitionObserver winPanel;
	public TextMeshProUGUI winScoreLabel;
	public LevelBarItem winLevelBar;
	public GameObject winCoinsContainer;
	public TextMeshProUGUI winCoinsLabel;
	public GameObject winXpBoostRays;
	public TextMeshProUGUI winXpBoostLabel;
	public Transform coinAnimationStart;
	public GameObject skipButtonGo;
	public GameObject duplicateEarningsButtonGo;
	public GameObject backToMenuButtonGo;
	
	[Header("Lose")]
	public TransitionObserver losePanel;
	public TextMeshProUGUI loseScoreLabel;
	public LevelBarItem loseLevelBar;
	public GameObject loseXpBoostRays;
	public TextMeshProUGUI loseXpBoostLabel;
	public TextMeshProUGUI loseCoinsLabel;

	[Header("Tie")]
	public TransitionObserver tiePanel;
	public TextMeshProUGUI tieScoreLabel;
	public LevelBarItem tieLevelBar;
	public GameObject tieXpBoostRays;
	public TextMeshProUGUI tieXpBoostLabel;

	/// <summary>
	/// Handle of the _ShowRewards run started by Open, kept so Close can stop it; the
	/// duplicate-earnings coroutine is not stored here.
	/// </summary>
	private CoroutineHandle coroutine;
	/// <summary>
	/// Signed coin change for this result: entry fee on a tie, twice the fee on a win, minus the
	/// fee on a loss.
	/// </summary>
	private int coinsGained = 0;
	/// <summary>
	/// Set on the first ad attempt and cleared only by Open, so each end screen allows at most one
	/// rewarded video, whether or not it succeeds.
	/// </summary>
	private bool rewardedAdClicked = false;

	public void Open(Match match, int currentLevel, int currentXp, int xpGained, int entryFee)
	{
		rewardedAdClicked = false;

		if (match.winnerId == 0) // Draw
		{
			// A tie returns the entry fee, but 0 is passed to the animation below, so no coin
			// count-up runs.
			coinsGained = entryFee;

			tieScoreLabel.text = string.Format("{0} - {1}", match.GetLocalPlayer().score, match.GetEnemyPlayer().score);
			tieXpBoostRays.SetActive(Singleton<InformationController>.Instance.ActiveExperienceBoost());
			tieXpBoostLabel.gameObject.SetActive(Singleton<InformationController>.Instance.ActiveExperienceBoost());

			tiePanel.Open();

			coroutine = Timing.RunCoroutine(_ShowRewards(
				currentLevel,
				currentXp,
				xpGained,
				0,
				tieLevelBar,
				null
			));
		}
		else if (match.winnerId == Singleton<InformationController>.Instance.UserInfo.accountInfo.userId) // Winner
		{
			// Example: a fee of 50 gives 100; a fee of 0 gives 0 and takes the else branch below.
			coinsGained = entryFee * 2;

			if (match.loserDisconnected)
			{
				winScoreLabel.text = Localization.FixArabic(string.Format(Localization.LocalizeKey(LocKey.PLAYER_DISCONNECTED), match.GetEnemyPlayer().alias));
			}
			else
			{
				winScoreLabel.text = string.Format("{0} - {1}", match.GetLocalPlayer().score, match.GetEnemyPlayer().score);
			}

			// With no coins, the coin display and the video and skip buttons are hidden and only
			// the back-to-menu button remains.
			if (coinsGained > 0) {
				winCoinsContainer.SetActive(true);
				duplicateEarningsButtonGo.SetActive(true);
				skipButtonGo.SetActive(true);
				backToMenuButtonGo.SetActive(false);
			} else {
				winCoinsContainer.SetActive(false);
				duplicateEarningsButtonGo.SetActive(false);
				skipButtonGo.SetActive(false);
				backToMenuButtonGo.SetActive(true);
			}


			winXpBoostRays.SetActive(Singleton<InformationController>.Instance.ActiveExperienceBoost());
			winXpBoostLabel.gameObject.SetActive(Singleton<InformationController>.Instance.ActiveExperienceBoost());

			winPanel.Open();

			coroutine = Timing.RunCoroutine(_ShowRewards(
				currentLevel,
				currentXp,
				xpGained,
				coinsGained,
				winLevelBar,
				winCoinsLabel
			));
		}
		else // Loser
		{
			// Negative, e.g. a fee of 50 shows "-50"; RecoverCoins later parses this text as its
			// starting value.
			coinsGained = -entryFee;

			loseScoreLabel.text = string.Format("{0} - {1}", match.GetLocalPlayer().score, match.GetEnemyPlayer().score);
			loseXpBoostRays.SetActive(Singleton<InformationController>.Instance.ActiveExperienceBoost());
			loseXpBoostLabel.gameObject.SetActive(Singleton<InformationController>.Instance.ActiveExperienceBoost());
			loseCoinsLabel.text = coinsGained.ToString();

			losePanel.Open();

			coroutine = Timing.RunCoroutine(_ShowRewards(
				currentLevel,
				currentXp,
				xpGained,
				0,
				loseLevelBar,
				null
			));
		}

		Debug.Log("xpGained = " + xpGained + " coinsGained = " + coinsGained);
	}

	/// <summary>
	/// Closes all three panels whichever one was opened, so it is safe to call after any result.
	/// </summary>
	public void Close()
	{
		tiePanel.Close();
		winPanel.Close();
		losePanel.Close();
		Timing.KillCoroutines(coroutine);
	}

	public void GoToMenu()
	{
		Close();
		matchViewController.GoToMenu();
	}

	/// <summary>
	/// The coinsGained parameter shadows the field. Each loop pass is one frame and advances
	/// experience and coins together until both are used up.
	/// </summary>
	IEnumerator<float> _ShowRewards(int currentLevel, int currentXp, int xpGained, int coinsGained, LevelBarItem levelBar, TextMeshProUGUI coinsLabel)
	{
		levelBar.levelLabel.text = currentLevel.ToString();

		var requiredXpToCurrentLevel = Singleton<InformationController>.Instance.GameData.GetUserExperienceRequirementToPass(currentLevel);

		// Sets the starting fill, e.g. 30 of 120 experience gives a fill of 0.25.
		levelBar.experienceBarFill.fillAmount = (float) currentXp / requiredXpToCurrentLevel;
		levelBar.experienceLabel.text = currentXp.ToString() + "/" + requiredXpToCurrentLevel;

		if (coinsLabel != null) coinsLabel.text = "0";

		yield return Timing.WaitForSeconds(1.0f);

		// Snaps the gained-experience badge open, then plays its close transition.
		levelBar.experienceAmount.ImmediateTransit(TransitionState.OPEN);
		levelBar.experienceAmount.Close();
		levelBar.experienceAmountLabel.text = Localization.FixArabic(string.Format(Localization.LocalizeKey(LocKey.EXPERIENCE_GAINED), xpGained));

		var xp = (float) currentXp;
		var xpLeft = (float) xpGained;
		// Both speeds grow every frame, by 0.01 for experience and 0.05 for coins, so large gains
		// finish quickly.
		var xpSpeed = 0.1f;

		var coins = 0.0f;
		var coinsLeft = (float) coinsGained;
		var coinsSpeed = 1.0f;

		while (xpLeft > 0 || coinsLeft > 0)
		{
			if (xpLeft > 0)
			{
				xp += xpSpeed;
				xpLeft -= xpSpeed;

				// Excess experience carries into the next level. Example: at 119.95/120, a step of
				// 0.1 gives 120.05, so the level goes up and 0.05 carries over against the new
				// requirement.
				if (xp >= requiredXpToCurrentLevel)
				{
					currentLevel += 1;
					xp -= requiredXpToCurrentLevel;
					levelBar.levelLabel.text = currentLevel.ToString();
					levelBar.pulseAnimation.SetScale(1.2f);
					requiredXpToCurrentLevel = Singleton<InformationController>.Instance.GameData.GetUserExperienceRequirementToPass(currentLevel);
					Singleton<SoundController>.Instance.PlayClip(SFX.PROGRESS_END);
				}

				levelBar.experienceBarFill.fillAmount = xp / requiredXpToCurrentLevel;
				levelBar.experienceLabel.text = ((int) xp).ToString() + "/" + requiredXpToCurrentLevel;

				xpSpeed += 0.01f;
			}

			if (coinsLeft > 0)
			{
				// Once a step would overshoot, the count snaps to the exact total and ends.
				if (coinsSpeed > coinsLeft)
				{
					coins = coinsGained;
					coinsLeft = 0;
				}
				else
				{
					coins += coinsSpeed;
					coinsLeft -= coinsSpeed;
				}

				if (coinsLabel != null)
				{
					coinsLabel.text = ((int) coins).ToString();
				}

				coinsSpeed += 0.05f;
			}

			Singleton<SoundController>.Instance.PlayClip(SFX.PROGRESS);

			// Yielding 0 makes the loop wait one frame before the next step.
			yield return 0.0f;
		}
	}

	public void RecoverCoins()
	{
		// Ignores repeat taps while a video or claim is pending or already done.
		if (rewardedAdClicked) return;

		if (Singleton<AdController>.Instance.IsRewardedVideoAvailable())
		{
			rewardedAdClicked = true;

			Singleton<AdController>.Instance.ShowRewardedVideo((success) =>
			{
				if (success)
				{
					AnalyticsManager.LogEvent("VideoReward", new Dictionary<string, object>() { 
						{"Instance", "EndMatch"},
						{"Result", "Lose"},
					});
					// Claims the positive entry fee; the local balance changes only after the
					// server reports success.
					UserController.ClaimAdReward(coinsGained * -1, (result) =>
					{
						if (result == UserServiceResult.SUCCESS)
						{
							Singleton<InformationController>.Instance.UserInfo.statsInfo.softCurrency.Value += coinsGained * -1;
							// The loss label counts from its current "-fee" text up to 0.
							coroutine = Timing.RunCoroutine(_ShowDuplicateEarningsRewards(loseCoinsLabel, coinsGained * -1));
						}
						else
						{
							Singleton<AlertViewController>.Instance.ShowLocalized(LocKey.ERROR_REWARD_NOT_GIVEN, AlertButton.Ok());
						}
					});
				}
			});
		}
	}

	public void DuplicateEarnings()
	{
		// Same single-attempt guard as RecoverCoins.
		if (rewardedAdClicked) return;

		if (Singleton<AdController>.Instance.IsRewardedVideoAvailable())
		{
			rewardedAdClicked = true;

			Singleton<AdController>.Instance.ShowRewardedVideo((success) =>
			{
				if (success)
				{
					AnalyticsManager.LogEvent("VideoReward", new Dictionary<string, object>() { 
						{"Instance", "EndMatch"},
						{"Result", "Win"},
					});
					UserController.ClaimAdReward(coinsGained, (result) =>
					{
						if (result == UserServiceResult.SUCCESS)
						{
							Singleton<InformationController>.Instance.UserInfo.statsInfo.softCurrency.Value += coinsGained;
							// Adds the win amount again, so the label ends at double.
							coroutine = Timing.RunCoroutine(_ShowDuplicateEarningsRewards(winCoinsLabel, coinsGained));
						}
						else
						{
							Singleton<AlertViewController>.Instance.ShowLocalized(LocKey.ERROR_REWARD_NOT_GIVEN, AlertButton.Ok());
						}
					});
				}
			});
		}
	}

	IEnumerator<float> _ShowDuplicateEarningsRewards(TextMeshProUGUI coinsLabel, int coinsGained)
	{
		// Starts from the number already on the label, so it relies on the label holding an
		// integer.
		var coins = int.Parse(coinsLabel.text);
		var finalCoins = coins + coinsGained;
		int iterations = 33;
		for (int i = 0; i < iterations; i++) {
			// Integer division drops the remainder. Example: 100 gives steps of 3, reaching 199
			// after 33 steps, so the line below sets the exact 200.
			coins += coinsGained/iterations;
			coinsLabel.text = coins.ToString();
			Singleton<SoundController>.Instance.PlayClip(SFX.COIN);
			yield return Timing.WaitForSeconds(0.05f);
		}
		coinsLabel.text = finalCoins.ToString();

		yield return Timing.WaitForSeconds(1.0f);

		// Closes the end screen and leaves the match.
		GoToMenu();
	}
}
