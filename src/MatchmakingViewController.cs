/*
 * Shows the waiting screen while the player is queued for a match in a given arena, and turns the
 * matchmaking manager's results into UI changes. Open joins the queue and starts a seconds
 * counter; in the tutorial arena the join happens after a short delay. OnMatchmakingResult reacts
 * to each result by showing the opponent, entering the match, or closing with an alert. Close and
 * every result that ends the wait go through ClosePanel, which undoes what Open changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using Facebook.Unity;
using MEC;
using UnityEngine;
using UnityEngine.UI;

public class MatchmakingViewController : Panel
{
	private const int SECONDS_BEFORE_MATCHMAKING = 3;
	private const float ENEMY_INFO_SHOW_TIME = 4f;
	
	public MenuViewController menuViewController;
	public TMPro.TextMeshProUGUI timerLabel;

	public Image arenaImage;

	[Header("PlayerItems")]
	public MatchmakingPlayerItem localPlayer;
	public MatchmakingPlayerItem enemyPlayer;

	private CoroutineHandle timerHandle;
	/// <summary>
	/// Pending delayed queue join, used only for the tutorial arena; joinQueueCalled tells Close
	/// whether the join already ran, and so whether there is a queue to leave.
	/// </summary>
	private CoroutineHandle delayedJoinQueue;
	private bool joinQueueCalled;

	/// <summary>
	/// Seconds counted by _Timer, reported as TimeAwaiting in the match start analytics event.
	/// </summary>
	private float timeAwaiting;

	private ArenaType queueType;
	 
	/// <summary>
	/// Marked as a compile error so callers must pass an arena type; the panel cannot choose a
	/// queue without one.
	/// </summary>
	[Obsolete("Use Open with ArenaType", true)]
	public override void Open()
	{	
	}
	
	public void Open(ArenaType type)
	{
		base.Open();
		// Keeps the screen awake while waiting; ClosePanel restores the system setting.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		menuViewController.footerViewController.Close(false);
		queueType = type;

		if (queueType == ArenaType.TUTORIAL)
		{
			joinQueueCalled = false;
			
			// In the tutorial the join waits SECONDS_BEFORE_MATCHMAKING (3) seconds. The flag is
			// set inside the callback, so a Close before then cancels the timer instead of leaving
			// a queue.
			delayedJoinQueue = Timing.CallDelayed(SECONDS_BEFORE_MATCHMAKING, () =>
			{
				joinQueueCalled = true;
				Singleton<MatchmakingManager>.Instance.JoinQueue(queueType, OnMatchmakingResult);					
			});
		}
		else
		{
			Singleton<MatchmakingManager>.Instance.JoinQueue(queueType, OnMatchmakingResult);
		}

		arenaImage.sprite = Singleton<ResourcesController>.Instance.GetSprite(type.ToString());
		timerHandle = Timing.RunCoroutine(_Timer());
		localPlayer.Init(Singleton<InformationController>.Instance.UserInfo.accountInfo.alias.Value, Singleton<InformationController>.Instance.UserInfo.accountInfo.pictureId.Value);
		enemyPlayer.Reset();

	}

	public override void Close()
	{
		if (queueType == ArenaType.TUTORIAL && !joinQueueCalled)
		{
			Timing.KillCoroutines(delayedJoinQueue);
			ClosePanel(false);
		}
		else
		{
			// Otherwise leaving is asynchronous; if the manager answers CANT_LEAVE_QUEUE, the
			// panel stays open and the wait continues.
			Singleton<MatchmakingManager>.Instance.LeaveQueue(queueType, result =>
			{
				if (result != MatchmakingResult.CANT_LEAVE_QUEUE)
				{
					ClosePanel(false);
				}
			});
		}
	}
	
	private void ClosePanel(bool enteringGame)
	{
		base.Close();
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		Timing.KillCoroutines(timerHandle);
		// Entering a game hides the header too. Going back to the menu reopens the footer that
		// Open hid, on the home section.
		if (enteringGame)
		{
			menuViewController.headerViewController.Close(false);
		}
		else
		{
			menuViewController.footerViewController.Open();
			menuViewController.footerViewController.OpenSection(FooterSection.HOME);
		}
	}
	
	private void OnMatchmakingResult(MatchmakingResult result, string matchId, MatchInfo matchInfo)
	{
		if (result == MatchmakingResult.MATCH_FOUND)
		{
			// The opponent is the first participant whose user id differs from the local
			// account's.
			MatchParticipantInfo enemyParticipantInfo = matchInfo.Players.Where(participantInfo => participantInfo.UserId != Singleton<InformationController>.Instance.UserInfo.accountInfo.userId).ToArray()[0];
			enemyPlayer.Init(enemyParticipantInfo.Alias, enemyParticipantInfo.PictureId);

			// Shows the opponent for ENEMY_INFO_SHOW_TIME (4) seconds before telling the manager
			// this client is ready; only a CONNECTION_LOST answer is handled here.
			Timing.CallDelayed(ENEMY_INFO_SHOW_TIME, () =>
			{
				Singleton<MatchmakingManager>.Instance.PlayerReadyToStart(readyToStartResult =>
				{
					
					if (readyToStartResult == MatchmakingResult.CONNECTION_LOST)
					{
						ClosePanel(false);
						Singleton<AlertViewController>.Instance.ShowLocalized(LocKey.ERROR_CONNECTION_FAILED, AlertButton.Ok());
					}
				});
			});
		}
		else if (result == MatchmakingResult.DIDNT_JOIN_QUEUE)
		{
			ClosePanel(false);
			Singleton<AlertViewController>.Instance.ShowLocalized(LocKey.ERROR_CONNECTION_FAILED, AlertButton.Ok());
		}
		else if (result == MatchmakingResult.MATCH_STARTED)
		{
			// Passing true keeps the footer closed and hides the header before the match view
			// opens.
			ClosePanel(true);
			menuViewController.matchViewController.Open(matchId, matchInfo, false, false);
			AnalyticsManager.LogEvent("StartedMatch", new Dictionary<string, object>()
			{
				{"Stadium", (int) menuViewController.matchViewController.Match.GetLocalPlayer().arenaType},
				{"AgainstPlayer", menuViewController.matchViewController.matchInfo.HasBot()},
				{"TimeAwaiting", timeAwaiting}
			});
			Timing.RunCoroutine(menuViewController.matchViewController._StartMatch());
		}
		else if (result == MatchmakingResult.NOT_IN_QUEUE_ANYMORE)
		{
			ClosePanel(false);
		}
		else if (result == MatchmakingResult.MATCH_FAILED_TO_START)
		{
			ClosePanel(false);
			Singleton<AlertViewController>.Instance.ShowLocalized(LocKey.MATCH_FAILED_TO_START, AlertButton.Ok());	
		}
	}

	private IEnumerator<float> _Timer()
	{
		timeAwaiting = 0f;

		while (!Singleton<MatchmakingManager>.Instance.MatchFound)
		{
			// The label is written before the increment, so it reads 0, 1, 2 and so on, once per
			// second. The loop ends once the manager reports a match found, or when ClosePanel
			// kills it.
			timerLabel.text = ((int)timeAwaiting).ToString();
			timeAwaiting++;
			yield return Timing.WaitForSeconds(1f);
		}
	}
}
