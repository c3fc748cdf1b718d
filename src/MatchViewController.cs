/*
 * Runs the on-screen side of one card match. Open builds a Match object and its players from
 * MatchInfo, creates one card item per card of both players, and subscribes to match, player and
 * web socket events; Close undoes all of this. Server messages arrive in OnMessageReceived, which
 * queues play-turn actions whose id matches the expected next id, reloads match state on resync,
 * or ends the match. Turn starts and resyncs refresh the view through a shared set of Update
 * helpers. Update drives the turn timer, the countdown and heartbeat sounds, and a five-second
 * resync timeout that sends the user back to the menu.
 */
using System.Collections.Generic;
using UnityEngine;
using MEC;
using UnityEngine.UI;
using GALSAREN;
using Facebook.Unity;
using Newtonsoft.Json;
using TMPro;
using WebSocketEvents;

public class MatchViewController: Singleton<MatchViewController>, INavigatable
{
	/// <summary>
	/// Passed to Timing.KillCoroutines in Close, ResetView and TurnTimerEnded, so any coroutine
	/// running under this tag stops at those points.
	/// </summary>
	public const string COROUTINE_TAG = "match";

	public TransitionObserver panel;

	// Controllers
	[Header("Controllers")]
	public MenuViewController menuViewController;
	public ScoreViewController scoreViewController;
	public HandViewController handViewController;
	public EndGameViewController endGameViewController;
	public HeadlineViewController headlineViewController;
	public CardDetailViewController cardDetailViewController;
	public JokerChooserViewController jokerChooserViewController;
	public LuckChooserViewController luckChooserViewController;
	public TutorialViewController tutorialViewController;
	public EmoteViewController emoteViewController;

	// Tools
	[Header("Tools")]
	public ToolDictionary tools;
	public LocalPlayerTool currentPlayerTool;

	// View
	[Header("View")]
	public Image gameBackground;
	public GameObject overlay;
	public RectTransform cardContainer;
	public RectTransform tableContainer;
	public TransitionObserver startPanel;
	public TextMeshProUGUI firstPlayerLabel;
	public RectTransform coinRectTransform;
	public AnimationCurve coinYCurve;
	public GameObject coinLocalGo;
	public GameObject coinRemoteGo;
	public TransitionObserver statusPanel;
	public TextMeshProUGUI statusLabel;
	public Image currentPhaseImage;
	public Image passedPhaseImage;
	public TextMeshProUGUI timerLabel;
	public GameObject timerInfiniteIcon;
	public TransitionObserver timerAnimation;
	public TextMeshProUGUI turnLabel;
	public TransitionObserver turnAnimation;
	public GameObject localTurnBackground;
	public GameObject remoteTurnBackground;
	public TransitionObserver topPopup;
	public TextMeshProUGUI topPopupLabel;
	public TextMeshProUGUI localPlayedCardLabel;
	public TransitionObserver localPlayedCardPanel;
	public TextMeshProUGUI remotePlayedCardLabel;
	public TransitionObserver remotePlayedCardPanel;
	public GameObject errorMarker;
	public GameObject emoteButton;

	// Card drag
	[Header("Card drag")]
	public GameObject cardDropZones;
	public GameObject cardDropZoneNormal;
	public GameObject cardDropZoneUpsideDown;

	// Card positions
	[Header("Card positions")]
	public RectTransform localPlayerCard;
	public RectTransform localPlayerModifierCard;
	public RectTransform remotePlayerCard;
	public RectTransform remotePlayerModifierCard;
	public RectTransform remotePlayerCardStart;
	public RectTransform neutralZoneStart;
	public RectTransform neutralZoneEnd;
	public RectTransform refillStart;
	public RectTransform discardEnd;

	// Card templates
	[Header("Card templates")]
	public GameObject commonCardTemplate;
	public GameObject specialCardTemplate;

	// time counters
	public float turnTime;
	public float remainingTurnTime;

	/// <summary>
	/// Keyed by card id across both players, so ids must be unique match-wide: CreateCardsFor uses
	/// Add, which throws on a duplicate id, and GetCardItem throws for an id that was never added.
	/// </summary>
	Dictionary<int, MatchCardItem> cardItems = new Dictionary<int, MatchCardItem>();

	/// <summary>
	/// Compared with the active player in UpdateTurnLabel, so the turn banner animates only when
	/// the turn actually changes hands; null means no turn has been shown yet.
	/// </summary>
	MatchPlayer lastActivePlayer;

	// Match
	public GALSAREN.Match Match { get; private set; }
	public MatchInfo matchInfo;

	public bool ReplayTutorial { get; private set; }

	/// <summary>
	/// Seconds left to wait for a resync reply. A value of zero or less means no request is
	/// pending. SendGetResync arms it to 5, a ResyncMessage resets it to -1, and Update calls
	/// NotInMatch if it runs out.
	/// </summary>
	float resyncWaitingTime = -1;

	AudioSource endGameAudioSource;
	AudioSource countdownAudioSource;
	AudioSource heartbeatAudioSource;
	AudioSource stadiumAmbientAudioSource;
	AudioSource coinFlipAudioSource;

	/// <summary>
	/// Order matters: the action counter is reset and Match is created before the card items and
	/// event listeners, because card initialization and every handler dereference Match.
	/// </summary>
	public void Open(string matchId, MatchInfo matchInfo, bool tutorial = false, bool replayTutorial = false)
	{
		panel.Open();

		FocusController.Instance.Push(this);

		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		this.matchInfo = matchInfo;

		ReplayTutorial = replayTutorial;

		localPlayedCardPanel.gameObject.SetActive(false);
		remotePlayedCardPanel.gameObject.SetActive(false);

		// OnMessageReceived compares each incoming actionId with this counter, so a new match must
		// start expecting id 1.
		ActionFactory.Instance.nextActionId = 1;

		Match = CreateMatch(matchId, matchInfo, tutorial);

		// The sprite is looked up in Resources under the local player's arena type followed by
		// "_BACKGROUND".
		gameBackground.sprite = Resources.Load<Sprite>(Match.GetLocalPlayer().arenaType + "_BACKGROUND");

		CreateCardsFor(Match.GetLocalPlayer());
		CreateCardsFor(Match.GetEnemyPlayer());

		Match.OnActionDidExecute += OnActionDidExecute;

		scoreViewController.Open(Match);
		handViewController.Open(Match);

		WebSocketEventManager.Instance.OnConnectedEvent.AddListener(OnWebSocketConnected);
		WebSocketEventManager.Instance.OnMessageReceivedEvent.AddListener(OnMessageReceived);

		timerLabel.text = string.Empty;
		// Tutorial matches show the infinite icon instead of a time, and Update never runs the
		// turn timer for them.
		timerInfiniteIcon.SetActive(tutorial);

		timerAnimation.ImmediateTransit(TransitionState.CLOSE);
		turnAnimation.ImmediateTransit(TransitionState.CLOSE);
		statusPanel.ImmediateTransit(TransitionState.CLOSE);

		emoteButton.SetActive(!tutorial);

		stadiumAmbientAudioSource = SoundController.Instance.PlayClip(SFX.STADIUM_AMBIENT, true);

		if (tutorial)
		{
			tutorialViewController.RunTutorial();
		}
	}

	/// <summary>
	/// Tagged coroutines are killed first, and event handlers are detached before their objects are
	/// destroyed. The WebSocketEventManager check lets Close run even when no manager instance
	/// exists.
	/// </summary>
	public void Close()
	{
		Timing.KillCoroutines(COROUTINE_TAG);

		panel.Close();

		FocusController.Instance.Remove(this);

		Screen.sleepTimeout = SleepTimeout.SystemSetting;

		if (Match != null)
		{
			Match.OnActionDidExecute -= OnActionDidExecute;
			// OnPlayerDidStartTurn was subscribed in CreatePlayer, so it is removed here for each
			// player before the player object is destroyed.
			foreach (var player in Match.players) {
				player.OnPlayerDidStartTurn -= OnPlayerDidStartTurn;
				Destroy(player.gameObject);
			}
			Match.RemoveAllActions();
			Destroy(Match.gameObject);
			Match = null;
		}

		foreach (var cardItem in cardItems.Values) {
			Destroy(cardItem.gameObject);
		}

		cardItems.Clear();

		scoreViewController.Close();
		handViewController.Close();
		endGameViewController.Close();
		headlineViewController.Close();
		emoteViewController.Close();

		if(endGameAudioSource != null)
		{
			endGameAudioSource.Stop();
			endGameAudioSource = null;
		}

		StopHeartbeat();
		StopCountdown();

		if(stadiumAmbientAudioSource != null)
		{
			stadiumAmbientAudioSource.Stop();
			stadiumAmbientAudioSource = null;
		}

		if(WebSocketEventManager.Instance != null)
		{
			WebSocketEventManager.Instance.OnConnectedEvent.RemoveListener(OnWebSocketConnected);
			WebSocketEventManager.Instance.OnMessageReceivedEvent.RemoveListener(OnMessageReceived);
		}
	}

	/// <summary>
	/// Plays the coin-flip intro. The result is not chosen here: the coin always lands on
	/// Match.StartingPlayer, which came from matchInfo.InitialPlayer. After a one-second pause it
	/// runs Match._StartGame to completion and then refreshes the score, the turn banner and the
	/// pulses.
	/// </summary>
	public IEnumerator<float> _StartMatch()
	{
		startPanel.Open ();
		firstPlayerLabel.text = Localization.FixArabic(Localization.LocalizeKey(LocKey.CHOOSING_FIRST_PLAYER));

		// The spin lasts a random 1 to 1.2 seconds. Because this is at least 1, the coin sound
		// guarded below starts on the first frame or shortly after.
		float timeToSpin = Random.Range (1f, 1.2f);
		float remainingSpinTime = timeToSpin;



		bool reverse = false;
		float scale = 1;
		float spinSpeed = 20;
		float maxCoinSize = 1.3f;
		float topPos = 200;

		//Initalize coin pictures and tints

		coinLocalGo.GetComponentInChildren<Image>(true).sprite = Singleton<ResourcesController>.Instance.GetSprite("Picture_" + Match.GetLocalPlayer().pictureId);
		coinRemoteGo.GetComponentInChildren<Image>(true).sprite = Singleton<ResourcesController>.Instance.GetSprite("Picture_" + Match.GetEnemyPlayer().pictureId);

		coinLocalGo.SetActive(false);
		coinRemoteGo.SetActive(false);

		// The vertical scale swings between 0 and 1 at 20 units per second to fake a flip. For
		// example, at 60 fps the scale drops by about 0.33 per frame, from 1 to about 0.67, then
		// 0.33, then about 0. The local face shows while the scale shrinks and the remote face
		// while it grows.
		while (remainingSpinTime > 0f) {
			if (!reverse) {
				coinLocalGo.SetActive (true);
				coinRemoteGo.SetActive(false);
				scale -= spinSpeed * Time.deltaTime;
			} else {
				coinLocalGo.SetActive (false);
				coinRemoteGo.SetActive(true);
				scale += spinSpeed * Time.deltaTime;
			}

			// Reflects overshoot back into the 0..1 range and switches direction. For example,
			// -0.1 becomes 0.1 and 1.2 becomes 0.8.
			if (scale < 0) {
				scale *= -1;
				reverse = !reverse;
			}
			if (scale > 1) {
				scale = 1 - (scale - 1);
				reverse = !reverse;
			}
			// Progress runs from 0 to 1 over the spin. For example, with timeToSpin 1.1 and 0.55 s
			// left, progress is 0.5. The curve value c then sets the size factor to Lerp(1, 1.3,
			// c) and the height to Lerp(0, 200, c).
			var coinToss = coinYCurve.Evaluate(1-remainingSpinTime/timeToSpin);
			coinRectTransform.localScale = new Vector3(1, scale, 1) * Mathf.Lerp(1, maxCoinSize, coinToss);
			coinRectTransform.anchoredPosition = new Vector2(0, Mathf.Lerp(0, topPos, coinToss));

			remainingSpinTime -= Time.deltaTime;
			// The null check plays the flip sound only once per spin. The reference is cleared
			// after the pause below, so a later run can play it again.
			if(remainingSpinTime < 1f && coinFlipAudioSource == null)
			{
				coinFlipAudioSource = SoundController.Instance.PlayClip(SFX.COIN_FLIP, false);
			}
			yield return 0f;
		}
		coinRectTransform.anchoredPosition = new Vector2(0, 0);
		coinRectTransform.localScale = Vector3.one;
		coinLocalGo.SetActive(Match.StartingPlayer.IsLocal());
		coinRemoteGo.SetActive(!Match.StartingPlayer.IsLocal());

		firstPlayerLabel.text = Localization.FixArabic(string.Format(Localization.LocalizeKey(LocKey.FIRST_PLAYER), Match.StartingPlayer.alias));

		yield return Timing.WaitForSeconds (1f);
		coinFlipAudioSource = null;
		startPanel.Close ();

		yield return Timing.WaitUntilDone(Timing.RunCoroutine(Match._StartGame()));

		scoreViewController.UpdateInfo ();
		UpdateTurnLabel ();
		UpdatePulse (CardType.NONE);
	}

	/// <summary>
	/// Throws KeyNotFoundException for an id that CreateCardsFor did not register.
	/// </summary>
	public MatchCardItem GetCardItem (int cardId)
	{
		return cardItems [cardId];
	}

	/// <summary>
	/// Back navigation has no effect while the match holds focus.
	/// </summary>
	public void HandleNavigationBack ()
	{
	}

	/// <summary>
	/// Players are added in matchInfo.Players order, and each gets a back-reference to the new
	/// match. The starting player is looked up by the server-chosen InitialPlayer id.
	/// </summary>
	GALSAREN.Match CreateMatch (string matchId, MatchInfo matchInfo, bool tutorial)
	{
		var go = new GameObject ("Match: " + matchId);
		var match = go.AddComponent<GALSAREN.Match> ();
		match.matchId = matchId;

		foreach (var player in matchInfo.Players) {
			var p = CreatePlayer (player);
			p.match = match;
			match.players.Add (p);
		}

		match.StartingPlayer = match.GetPlayer (matchInfo.InitialPlayer);

		match.HandSize = MatchPlayer.COMMON_CARD_HAND_SIZE;
		match.IsTutorial = tutorial;

		return match;
	}

	/// <summary>
	/// Subscribes the view to this player's turn starts. Close removes the subscription from every
	/// player in Match.players.
	/// </summary>
	MatchPlayer CreatePlayer (MatchParticipantInfo participant)
	{
		var playerGo = new GameObject ("Player: " + participant.Alias + " (" + participant.UserId + ")");
		var player = playerGo.AddComponent<MatchPlayer> ();

		player.alias = participant.Alias;
		player.pictureId = participant.PictureId;
		player.userId = participant.UserId;
		player.arenaType = participant.ArenaType;

		player.OnPlayerDidStartTurn += OnPlayerDidStartTurn;

		player.commonCards = participant.CommonCards;
		player.specialCards = participant.SpecialCards;

		return player;
	}

	/// <summary>
	/// Each card item is parented under cardContainer and registered in cardItems under its card
	/// id. Its name combines card id and user id, which makes both players' cards distinguishable
	/// in the hierarchy.
	/// </summary>
	void CreateCardsFor (MatchPlayer player)
	{
		foreach (var commonCard in player.commonCards) {
			var commonCardItemGo = Instantiate(commonCardTemplate, cardContainer);
			var commonCardItem = commonCardItemGo.GetComponent<MatchCommonCardItem>();
			commonCardItem.name = "CommonCard-" + commonCard.Id + "-" + player.userId;
			commonCardItem.Initialize(commonCard, player, Match);

			cardItems.Add(commonCard.Id, commonCardItem);
		}

		foreach (var specialCard in player.specialCards) {

			var specialCardItemGo = Instantiate(specialCardTemplate, cardContainer);
			var specialCardItem = specialCardItemGo.GetComponent<MatchSpecialCardItem>();
			specialCardItem.name = "SpecialCard-" + specialCard.Id + "-" + player.userId;
			specialCardItem.Initialize(specialCard, player, Match);

			cardItems.Add(specialCard.Id, specialCardItem);
		}
	}

	/// <summary>
	/// Full redraw after a resync: tagged coroutines are stopped, every card item resets, the input
	/// tool is chosen by comparing local and active player, and all panels refresh. Unlike
	/// OnPlayerDidStartTurn, it also closes the headline and refreshes played-card names.
	/// </summary>
	void ResetView ()
	{
		Timing.KillCoroutines (COROUTINE_TAG);

		foreach (var cardItem in cardItems.Values) {
			cardItem.ResetView ();
		}


		EnableTool(Match.GetLocalPlayer() == Match.GetActivePlayer() ? ToolType.LOCAL : ToolType.REMOTE);

		scoreViewController.UpdateInfo ();
		headlineViewController.Close ();
		UpdatePhase ();
		UpdateTurnTime ();
		UpdateTopPopup ();
		UpdatePulse ();
		UpdateCards ();
		UpdateCardNames ();
		UpdateTurnLabel ();
		UpdateLuckPanel();
	}

	/// <summary>
	/// The luck value is the number after the first '_' in matchId (0 if there is none) plus the
	/// last action id, modulo 8, so it falls in 0..7. For example, matchId "m_12" with last action
	/// 5 gives (12+5)%8 = 1. A non-numeric part makes long.Parse throw.
	/// </summary>
	void UpdateLuckPanel()
	{
		if(Match.GetActivePlayer().hasLuckChoice)
		{
			var parts = Match.matchId.Split('_');
			long game = 0;
			if (parts.Length > 1)
			{
				game = long.Parse(parts[1]);
			}
			var luck = (int)((game + Match.GetLastAction().ActionId) % 8);
			
			// The second argument is true when the offensive player is the remote one.
			luckChooserViewController.Open(luck,!Match.GetOffensivePlayer().IsLocal());
		}
		else
		{
			luckChooserViewController.Close();
		}
	}

	/// <summary>
	/// Runs for either player's turn start. The local tool is enabled only for the local player,
	/// otherwise the remote tool.
	/// </summary>
	void OnPlayerDidStartTurn (MatchPlayer player)
	{
		EnableTool(player.IsLocal() ? ToolType.LOCAL : ToolType.REMOTE);

		scoreViewController.UpdateInfo ();
		UpdatePhase ();
		UpdateTurnTime ();
		UpdateTopPopup ();
		UpdatePulse ();
		UpdateCards ();
		UpdateTurnLabel ();
		UpdateLuckPanel();
	}

	/// <summary>
	/// Each round turn rotates the phase marker a further 90° clockwise and fills another quarter.
	/// For example, roundTurn 2 gives -180° and a fill of 0.5.
	/// </summary>
	void UpdatePhase ()
	{
		currentPhaseImage.transform.localEulerAngles = new Vector3 (0, 0, -90 * Match.roundTurn);
		passedPhaseImage.fillAmount = Match.roundTurn / 4f;
	}

	/// <summary>
	/// A pending luck choice always gets the full TurnDuration, even during a quick-time turn.
	/// Otherwise a quick-time turn gets QuickTurnDuration.
	/// </summary>
	void UpdateTurnTime ()
	{
		var gameData = Singleton<InformationController>.Instance.GameData;
		turnTime = Match.GetActivePlayer().hasLuckChoice ? gameData.TurnDuration : Match.InQuickTimeTurn () ? gameData.QuickTurnDuration : gameData.TurnDuration;
		remainingTurnTime = turnTime;
	}

	void UpdateTopPopup ()
	{
		if (Match.GetActivePlayer().hasFreeKick) {
			topPopup.Open ();
			topPopupLabel.text = Localization.FixArabic (Localization.LocalizeKey(LocKey.STATUS_FREE_KICK));
		} else {
			topPopup.Close ();
		}
	}

	/// <summary>
	/// Does nothing before the match starts, and otherwise clears every pulse first. Highlights are
	/// added only on the local player's turn: playable special cards during quick time, and, for
	/// user level 3 or below, playable common cards (given the modifier) plus special cards when no
	/// modifier is set.
	/// </summary>
	public void UpdatePulse (CardType modifierCardType = CardType.NONE)
	{
		if (!Match.HasMatchStarted ()) {
			return;
		}

		DisablePulse ();

		if (Match.GetActivePlayer().IsLocal ()) {
			if (Match.InQuickTimeTurn ()) {
				foreach (var card in Match.GetLocalPlayer().specialCards) {
					var cardItem = GetCardItem (card.Id);
					cardItem.SetPulse (cardItem.CanBePlayed (CardType.NONE));
				}
			}
			
			if (Singleton<InformationController>.Instance.UserInfo.statsInfo.level.Value <= 3)
			{
				foreach (var card in Match.GetLocalPlayer().commonCards) {
					var cardItem = GetCardItem (card.Id);
					cardItem.SetPulse (cardItem.CanBePlayed (modifierCardType));
				}

				foreach (var card in Match.GetLocalPlayer().specialCards) {
					var cardItem = GetCardItem (card.Id);
					cardItem.SetPulse (modifierCardType == CardType.NONE ? cardItem.CanBePlayed (CardType.NONE) : false);
			
				}	
			}			
		}
	}

	/// <summary>
	/// Covers only the local player's cards, the only ones UpdatePulse ever lights.
	/// </summary>
	public void DisablePulse ()
	{
		foreach (var card in Match.GetLocalPlayer().commonCards) {
			var cardItem = GetCardItem (card.Id);
			cardItem.SetPulse (false);
		}

		foreach (var card in Match.GetLocalPlayer().specialCards) {
			var cardItem = GetCardItem (card.Id);
			cardItem.SetPulse (false);
		}
	}

	/// <summary>
	/// Only the local player's common cards get mode and arrow updates.
	/// </summary>
	void UpdateCards ()
	{
		foreach (var card in Match.GetLocalPlayer().commonCards) {
			var cardItem = GetCardItem (card.Id) as MatchCommonCardItem;
			cardItem.UpdateMode ();
			cardItem.UpdateArrows ();
		}
	}

	/// <summary>
	/// Each side shows the card type of its latest action that was not NONE, with jokers resolved.
	/// The panel is hidden when that side has no such action yet.
	/// </summary>
	void UpdateCardNames ()
	{

		var localLastNotNoneAction = Match.GetLastLocalNotNoneAction ();
		if (localLastNotNoneAction != null) {
			localPlayedCardLabel.text = Localization.FixArabic(Localization.LocalizeKey(localLastNotNoneAction.GetPlayedCardTypeWithJoker().GetLocKey()));
			localPlayedCardPanel.ImmediateTransit (TransitionState.OPEN);

		} else {
			localPlayedCardPanel.ImmediateTransit(TransitionState.CLOSE);
		}

		var remoteLastNotNoneAction = Match.GetLastRemoteNotNoneAction ();
		if (remoteLastNotNoneAction != null) {
			remotePlayedCardLabel.text = Localization.FixArabic(Localization.LocalizeKey(remoteLastNotNoneAction.GetPlayedCardTypeWithJoker().GetLocKey()));
			remotePlayedCardPanel.ImmediateTransit(TransitionState.OPEN);
		} else {
			remotePlayedCardPanel.ImmediateTransit(TransitionState.CLOSE);
		}
	}

	/// <summary>
	/// Before any turn has been shown, the banner and timer open directly. On later changes they
	/// close first and reopen in the close callback, so the text and background swap while hidden.
	/// The callback reads the active player when it runs.
	/// </summary>
	void UpdateTurnLabel ()
	{
		if (lastActivePlayer == Match.GetActivePlayer ()) {
			return;
		}

		if (lastActivePlayer == null) {
			turnLabel.text = Localization.FixArabic((Match.GetActivePlayer().IsLocal () ? Localization.LocalizeKey(LocKey.YOUR_TURN) : Localization.LocalizeKey(LocKey.THEIR_TURN)));
			turnAnimation.Open ();

			localTurnBackground.SetActive (Match.GetActivePlayer().IsLocal ());
			remoteTurnBackground.SetActive (!Match.GetActivePlayer().IsLocal ());

			timerAnimation.Open ();

		} else {

			turnAnimation.Close (() => {
				turnLabel.text = Localization.FixArabic((Match.GetActivePlayer().IsLocal () ? Localization.LocalizeKey(LocKey.YOUR_TURN) : Localization.LocalizeKey(LocKey.THEIR_TURN)));
				turnAnimation.Open ();

				localTurnBackground.SetActive (Match.GetActivePlayer().IsLocal ());
				remoteTurnBackground.SetActive (!Match.GetActivePlayer().IsLocal ());
			});

			timerAnimation.Close (() => {
				timerAnimation.Open ();
			});
		}

		lastActivePlayer = Match.GetActivePlayer();
	}

	void OnActionDidExecute (PlayTurnAction action)
	{
		scoreViewController.UpdateInfo ();
	}

	/// <summary>
	/// At most one tool is enabled at a time. The previous one is always disabled, and NONE leaves
	/// no tool active.
	/// </summary>
	public void EnableTool (ToolType type)
	{
		if (currentPlayerTool != null) {
			currentPlayerTool.enabled = false;
			currentPlayerTool = null;
		}

		if (type != ToolType.NONE) {
			currentPlayerTool = tools [type];
			currentPlayerTool.enabled = true;
		}
	}

	/// <summary>
	/// Every (re)connection in a non-tutorial match asks the server for a full resync.
	/// </summary>
	void OnWebSocketConnected ()
	{
		if (!Match.IsTutorial) {
			SendGetResync();
		}
	}

	/// <summary>
	/// Play-turn, resync and match-ended messages for other matches are ignored; emotes are not
	/// filtered by match.
	/// </summary>
	void OnMessageReceived (Message msg)
	{
		if (msg is PlayTurnGameMessage) {
			var gameMsg = (PlayTurnGameMessage)msg;
			if (gameMsg.matchId != Match.matchId) {
				return;
			}

			// An out-of-order action is not applied; instead a resync is requested. For example,
			// if the view expects action 4 and action 6 arrives, it asks for the full state.
			if (gameMsg.actionId != ActionFactory.Instance.nextActionId) {
				SendGetResync();
				return;
			}

			var action = ActionFactory.Instance.CreatePlayCardAction (gameMsg);
			var player = Match.GetPlayer (gameMsg.actionOriginId);

			Match.AddActionToQueue(action);
			Debug.Log("created action " + action + " and added to " + player);
			Fabric.Crashlytics.Crashlytics.Log("created action " + action + " and added to " + player);

		} else if (msg is ResyncMessage) {
			var resyncMsg = (ResyncMessage)msg;
			if(resyncMsg.matchId != Match.matchId) {
				return;
			}

			// The server's JSON replaces the local match state, clears the pending-resync timeout
			// and redraws the whole view.
			var matchData = JsonConvert.DeserializeObject<MatchData> (resyncMsg.matchJson);
			Debug.Log("RESYNC " + resyncMsg.matchJson);
			Fabric.Crashlytics.Crashlytics.Log("RESYNC " + resyncMsg.matchJson);

			Match.Load(matchData);
			resyncWaitingTime = -1;
			ResetView();

		} else if (msg is MatchEndedMessage) {
			var matchEndedMsg = (MatchEndedMessage)msg;
			if(matchEndedMsg.matchId != Match.matchId) {
				return;
			}

			var Result = "lose";
			// A winnerId of 0 means a tie. Otherwise the result is a win only when winnerId equals
			// the signed-in user's id.
			if (matchEndedMsg.winnerId == 0)
			{
				Result = "tie";
			}else if (matchEndedMsg.winnerId == Singleton<InformationController>.Instance.UserInfo.accountInfo.userId)
			{
				Result = "win";
			}
			AnalyticsManager.LogEvent("EndedMatch", new Dictionary<string, object>() { {"Stadium",Match.GetLocalPlayer().arenaType}, {"AgainstPlayer",matchInfo.HasBot()}, {"Result", Result} });

			// Level and experience are read before statsInfo.Set overwrites them below, so
			// EndMatch receives the pre-match values alongside xpGained.
			EndMatch(matchEndedMsg.winnerId, matchEndedMsg.loserDisconnected, Singleton<InformationController>.Instance.UserInfo.statsInfo.level.Value,Singleton<InformationController>.Instance.UserInfo.statsInfo.levelExperience.Value, matchEndedMsg.xpGained, matchEndedMsg.entryFee);
			Debug.Log("MESSAGE=" + JsonConvert.SerializeObject(matchEndedMsg));
			Singleton<InformationController>.Instance.UserInfo.statsInfo.Set (matchEndedMsg.statsInfo);
		} else if(msg is EmoteMessage)
		{
			var emoteMessage = (EmoteMessage)msg;
			scoreViewController.ShowEmote(emoteMessage.userId,emoteMessage.emoteType);
		}
	}

	/// <summary>
	/// P, R, L and S are keyboard shortcuts for printing action history, forcing a resync, opening
	/// the luck chooser with 7, and replaying the intro.
	/// </summary>
	void Update()
	{
		if (Match == null) {
			return;
		}
		
		if (Input.GetKeyDown(KeyCode.P))
		{
			Match.PrintHistoricActions();
		}

		if (Input.GetKeyDown(KeyCode.R))
		{
			SendGetResync();
		}

		if (Input.GetKeyDown(KeyCode.L))
		{
			luckChooserViewController.Open(7, true);
		}

		if(Input.GetKeyDown(KeyCode.S))
		{
			Timing.RunCoroutine(_StartMatch());
		}

		// The timer runs only for a live, non-tutorial match with an active player, no queued
		// actions and time left. The label shows mm:ss; for example, 75.4 s shows "01:15".
		if(Match != null && !Match.ended && Match.GetActivePlayer() != null && !Match.IsTutorial && !Match.HasActions() && remainingTurnTime > 0)
		{
			// Count times

			remainingTurnTime = Mathf.Max(0f, remainingTurnTime - Time.deltaTime);
			timerLabel.text = string.Format("{0:00}:{1:00}", Mathf.FloorToInt(remainingTurnTime / 60), Mathf.FloorToInt(remainingTurnTime % 60));

			if(remainingTurnTime <= 0)
			{
				TurnTimerEnded();
			}
		}

		// The looping countdown sound plays only in the last 5 seconds of the local player's turn
		// and stops as soon as any condition fails.
		if(Match != null && !Match.ended && Match.GetActivePlayer() != null && Match.GetActivePlayer().IsLocal() && !Match.HasActions() && remainingTurnTime > 0 && remainingTurnTime < 5f)
		{
			StartCountdown();
		}
		else
		{
			StopCountdown();
		}

		// The heartbeat loops while the latest offensive action, jokers resolved, is a
		// TIRO_AL_ARCO that was not played upside down.
		if(Match != null && !Match.ended && Match.GetLastOffensiveAction() != null && !Match.GetLastOffensiveAction().UpsideDown && Match.GetLastOffensiveAction().GetPlayedCardTypeWithJoker() == CardType.TIRO_AL_ARCO)
		{
			StartHeartbeat();
		}
		else
		{
			StopHeartbeat();
		}

		// Counts down a pending resync request. If no ResyncMessage clears it in time, the user is
		// alerted and sent to the menu.
		if(resyncWaitingTime > 0)
		{
			resyncWaitingTime -= Time.deltaTime;
			if(resyncWaitingTime <= 0)
			{
				NotInMatch();
			}
		}
	}

	void StartHeartbeat()
	{
		if(heartbeatAudioSource == null)
		{
			heartbeatAudioSource = SoundController.Instance.PlayClip(SFX.HEARTBEAT, true);
		}
	}

	void StopHeartbeat()
	{
		if(heartbeatAudioSource != null)
		{
			heartbeatAudioSource.Stop();
			heartbeatAudioSource = null;
		}
	}

	void StartCountdown()
	{
		if(countdownAudioSource == null)
		{
			countdownAudioSource = SoundController.Instance.PlayClip(SFX.COUNTDOWN, true);
		}
	}

	void StopCountdown()
	{
		if(countdownAudioSource != null)
		{
			countdownAudioSource.Stop();
			countdownAudioSource = null;
		}
	}

	/// <summary>
	/// The match is marked ended at once, but the end screen waits in a coroutine until every
	/// queued action has played out.
	/// </summary>
	public void EndMatch (long winnerId, bool loserDisconnected, int currentLevel, int currentXp, int xpGained, int entryFee)
	{
		Match.MatchEnded (winnerId, loserDisconnected);
		Timing.RunCoroutine(_ShowEndGameWhenActionsDone(currentLevel,currentXp, xpGained, entryFee));
	}

	IEnumerator<float> _ShowEndGameWhenActionsDone(int currentLevel, int currentXp, int xpGained, int entryFee)
	{
		while(Match.HasActions())
		{
			yield return 0f;
		}

		endGameAudioSource = SoundController.Instance.PlayClip(SFX.END_GAME, false);

		endGameViewController.Open (Match, currentLevel, currentXp, xpGained, entryFee);
	}

	/// <summary>
	/// Cards being dragged toward the table snap back to their slot and return to IN_HAND. The
	/// local player then gets an automatic move, while a remote timeout only shows a waiting
	/// status.
	/// </summary>
	void TurnTimerEnded ()
	{
		Debug.Log("Turn timer ended");
		Timing.KillCoroutines (COROUTINE_TAG);

		if (currentPlayerTool != null) {
			currentPlayerTool.enabled = false;
			currentPlayerTool = null;
		}

		foreach (var cardItem in cardItems.Values) {
			if (cardItem.CardInfo.CardState == MatchCardState.DRAGGING_TO_TABLE) {
				cardItem.transform.position = cardItem.GetSlotPosition ();
				cardItem.transform.localScale = Vector3.one;
				cardItem.CardInfo.CardState = MatchCardState.IN_HAND;
			}
		}

		if (Match.GetActivePlayer().IsLocal ()) {
			DoAutomaticTurn ();
		} else {
			statusPanel.Open ();
			statusLabel.text = Localization.FixArabic(Localization.LocalizeKey(LocKey.WAITING_FOR_OPPONENT));
		}
	}

	/// <summary>
	/// Normally discards the first card in hand or being dragged. During quick time or a luck
	/// choice it sends card id -1 without a discard. The action is queued locally and also sent to
	/// the server.
	/// </summary>
	void DoAutomaticTurn ()
	{
		var player = Match.GetActivePlayer();
		var cardItemId = player.GetFirstCardInHandOrDragging().Id;
		var discard = true;

		if (Match.InQuickTimeTurn () || player.hasLuckChoice) {
			cardItemId = -1;
			discard = false;
		}

		PlayTurnAction action = ActionFactory.Instance.CreatePlayCardAction(player, cardItemId, discard, -1, CardType.NONE, Match.CalculateLuck());
		Match.AddActionToQueue(action);
		PlayTurnGameMessage msg = new PlayTurnGameMessage(Match.matchId, action);
		msg.Send();
	}

	/// <summary>
	/// Close runs before the menu panels open, so match objects, sounds and listeners are released
	/// first.
	/// </summary>
	public void GoToMenu ()
	{
		Close();
		menuViewController.footerViewController.Open();
		menuViewController.headerViewController.Open();
		menuViewController.homeViewController.Open();
	}

	/// <summary>
	/// Reached when a resync request gets no reply within its window; the OK button leads to
	/// GoToMenu.
	/// </summary>
	private void NotInMatch()
	{
		Singleton<AlertViewController>.Instance.ShowLocalized (LocKey.NOT_IN_MATCH, AlertButton.Ok(GoToMenu));
	}

	/// <summary>
	/// Arms the 5-second reply window before sending, and calling this again restarts that window.
	/// </summary>
	void SendGetResync ()
	{
		Debug.Log("send get resync");
		resyncWaitingTime = 5f;
		GetResyncMessage msg = new GetResyncMessage ();
		msg.Send ();
	}
}
