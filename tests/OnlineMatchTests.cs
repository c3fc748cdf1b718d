/*
 * Drives the game end to end against a backend that runs as its own process: it seeds an account,
 * launches to the home screen, then goes through matchmaking, a played match and the end game
 * screen. Before each test, the SetUp rewrites the backend's data files. Home then seeds the
 * account and speeds up Time.timeScale, which the TearDown puts back. Assertions read client
 * objects and count lines in the backend's log. The tests without RealTime build a match in the
 * MatchTest scene through OfflineMatch and inject a MATCH_ENDED message, so the end screens are
 * checked without a server match.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using WebSocketEvents;

/// <summary>
/// Matches against the stand-in backend's bot, from the home screen: matchmaking (and its failures),
/// the match (the user's drags and emotes, the automatic turn, the bot's actions, resync), the end
/// game screen and back. The backend runs as its own process with short turns (its data folder's
/// GameData.json) and a quick opponent search (Matches.json).
/// </summary>
public class OnlineMatchTests : BackendTest
{
    /// <summary>
    /// 10800 frames, which is three minutes at 60 frames a second, shared by every test as its
    /// frame limit.
    /// </summary>
    private const int MaxFrames = 60 * 60 * 3;
    /// <summary>Both sides' match clocks run this much faster than the wall clock.</summary>
    private const float Speed = 6f;

    /// <summary>
    /// Runs before each test, including the offline ones. Later per-test ChangeDataFile calls
    /// override these values.
    /// </summary>
    [SetUp]
    public void ShortTurnsAndQuickSearch()
    {
        ChangeDataFile("GameData.json", game =>
        {
            // Both turn lengths are shortened so the whole match against the bot fits within the
            // wall-clock limits used below.
            game["turnDuration"] = 3;
            game["quickTurnDuration"] = 3;
        });
        ChangeDataFile("Matches.json", m =>
        {
            // clockRate is set to the same Speed that Home applies to Time.timeScale, so the
            // server's and the client's turn clocks advance together.
            m["opponentSearchSeconds"] = 0.3;
            m["clockRate"] = Speed;
        });
    }

    /// <summary>
    /// Home sets Time.timeScale to Speed; without this reset, later tests in the run would keep the
    /// faster clock.
    /// </summary>
    [TearDown]
    public void NormalSpeed()
    {
        Time.timeScale = 1f;
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator WholeMatchAgainstTheBotFromHomeToEndGameAndBack()
    {
        // Starting with 250 coins, the balance checks below expect 200 on a loss, 250 on a tie and
        // 300 on a win.
        yield return Home(level: 3, coins: 250);
        yield return FindMatch();
        var view = MatchViewController.Instance;
        var match = view.Match;
        Assert.IsTrue(view.matchInfo.HasBot());
        StringAssert.StartsWith("match_", match.matchId);

        // The flags are sticky (set once through ||), so the final assertion sees whether each
        // thing happened at any point in the match.
        bool played = false, emoted = false, secondHalf = false;
        int botActions = 0;
        // Counts every PlayTurnGameMessage the socket delivers during the match; the assertion
        // needs more than 10.
        WebSocketEventManager.Instance.OnMessageReceivedEvent.AddListener(m => botActions += m is PlayTurnGameMessage ? 1 : 0);
        // Called repeatedly until an end screen opens or 400 passes. Each call tries to play the
        // local turn, sends one emote once the match has started, and notes whether the second
        // half was reached.
        yield return Until(() =>
        {
            played = played || PlayOwnTurn();
            if (!emoted && match.HasMatchStarted())
            {
                // The emoted flag limits this to a single emote, which the backend log check below
                // expects exactly once.
                Click(view, "emoteButton");
                Click(view.emoteViewController.panel, "GOOD_LUCK");
                emoted = true;
            }
            secondHalf = secondHalf || match.IsSecondTime;
            return EndGameOpen;
        }, "the end of the match", 400f);
        Assert.IsTrue(played && secondHalf && botActions > 10, "played " + played + ", second half " + secondHalf + ", bot actions " + botActions);
        Assert.AreEqual(1, backend.Logged("EMOTE"));

        var stats = Stats;
        // A winnerId of 0 means a tie; otherwise the result is compared against the local user's
        // id.
        string result = match.winnerId == 0 ? "tie" : match.winnerId == match.GetLocalPlayer().userId ? "win" : "loss";
        // The account is seeded with no matches, so exactly one of the three counters has risen.
        Assert.AreEqual(1, stats.wins + stats.losses + stats.ties);
        Assert.AreEqual(result == "win" ? 300 : result == "tie" ? 250 : 200, stats.softCurrency.Value, result);
        // Home seeds levelExperience 60; the expected gain is 20 for a win, 10 for a tie and 5 for
        // a loss.
        Assert.AreEqual(60 + (result == "win" ? 20 : result == "tie" ? 10 : 5), stats.levelExperience.Value);
        Assert.AreEqual(1, backend.Logged("ended: " + result));
        // The account as stored by the backend must hold the same coin balance as the client
        // shows.
        var stored = StoredAccount["userInfo"]["statsInfo"];
        Assert.AreEqual(stats.softCurrency.Value, (int)stored["softCurrency"]);

        // Leaving the end screen must return to the home screen and clear the view's match.
        view.endGameViewController.GoToMenu();
        yield return Until(() => HomeOpen, "the home screen");
        Assert.IsNull(view.Match);
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator CancelLeavesTheQueue()
    {
        // Raising the search time to 30 keeps the bot from being found before the cancel.
        ChangeDataFile("Matches.json", m => m["opponentSearchSeconds"] = 30);
        yield return Home(level: 3, coins: 250);
        var matchmaking = Menu.matchmakingViewController;
        Menu.homeViewController.ButtonClick_Play();
        // Waiting until the queue timer reads "2" makes sure the join happened before the screen
        // is closed.
        yield return Until(() => matchmaking.timerLabel.text == "2", "the queue timer");
        matchmaking.Close();
        yield return Until(() => matchmaking.panel.state == TransitionState.CLOSE && HomeOpen, "the home screen");
        Assert.AreEqual(1, backend.Logged("LEAVE_QUEUE -> 200 (left the queue)"));
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator PlayWithoutTheEntryFeeOpensTheMinishop()
    {
        // With only 20 coins, Play opens the minishop instead of matchmaking, and no JOIN_QUEUE
        // ever reaches the backend.
        yield return Home(level: 3, coins: 20);
        Menu.homeViewController.ButtonClick_Play();
        yield return Until(() => Menu.minishopViewController.panel.state == TransitionState.OPEN, "the minishop");
        Assert.AreEqual(MinishopViewController.TriggeredBy.START_MATCH, Menu.minishopViewController.OpenedBy);
        Assert.AreEqual(TransitionState.CLOSE, Menu.matchmakingViewController.panel.state);
        Assert.AreEqual(0, backend.Logged("JOIN_QUEUE"));
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator ArenaAboveTheLevelShowsTheLevelAlert()
    {
        yield return Home(level: 3, coins: 1000);
        // At level 3, asking for ARENA2 is stopped on the client by the level alert, so
        // matchmaking stays closed.
        Menu.homeViewController.ButtonClick_Arena(ArenaType.ARENA2);
        yield return Until(() => AlertShows(LocKey.NOT_ENOUGH_LEVEL), "the level alert");
        Assert.AreEqual(TransitionState.CLOSE, Menu.matchmakingViewController.panel.state);
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator RefusedJoinShowsTheConnectionAlert()
    {
        yield return Home(level: 3, coins: 1000);
        // The server checks the arena itself: level 5 is needed.
        Menu.matchmakingViewController.Open(ArenaType.ARENA2);
        yield return Until(() => AlertShows(LocKey.ERROR_CONNECTION_FAILED), "the failed join alert");
        Assert.AreEqual(1, backend.Logged("JOIN_QUEUE -> 400"));
        yield return Until(() => Menu.matchmakingViewController.panel.state == TransitionState.CLOSE, "the matchmaking screen to close");
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator NoReadyInTimeFailsTheMatchStart()
    {
        // With a 0.1 ready timeout, the backend gives up on the match before a READY_FOR_MATCH can
        // arrive.
        ChangeDataFile("Matches.json", m => m["readyTimeoutSeconds"] = 0.1);
        yield return Home(level: 3, coins: 250);
        Menu.homeViewController.ButtonClick_Play();
        yield return Until(() => AlertShows(LocKey.MATCH_FAILED_TO_START), "the failed start alert");
        Assert.AreEqual(TransitionState.CLOSE, Menu.matchmakingViewController.panel.state);
        Assert.IsNull(MatchViewController.Instance.Match);
        Assert.AreEqual(1, backend.Logged("failed to start: no READY_FOR_MATCH"));
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator DroppedSocketResyncsTheMatch()
    {
        yield return Home(level: 3, coins: 250);
        yield return FindMatch();
        var match = MatchViewController.Instance.Match;
        ResyncMessage resync = null;
        // Keeps the latest ResyncMessage; any other message leaves the stored one as it is.
        WebSocketEventManager.Instance.OnMessageReceivedEvent.AddListener(m => resync = m as ResyncMessage ?? resync);
        // Waits for at least four actions with none queued, so the state is settled before the
        // connection is dropped.
        yield return Until(() => ActionFactory.Instance.nextActionId >= 4 && !match.HasActions(), "some turns");

        // The K key drops the socket. The client then reconnects, which the backend logs as a
        // second INITIAL_DATA, and then receives the resync.
        Input.PressKey(KeyCode.K);
        yield return Until(() => resync != null, "the resync");
        Assert.AreEqual(2, backend.Logged("INITIAL_DATA sent"));
        // These assertions treat players[1] in the server's match data as the local user.
        var data = Newtonsoft.Json.JsonConvert.DeserializeObject<GALSAREN.MatchData>(resync.matchJson);
        Assert.AreEqual(data.nextActionId, ActionFactory.Instance.nextActionId);
        Assert.AreEqual(data.players[1].score, match.GetLocalPlayer().score);
        Assert.AreEqual(data.roundTurn, match.roundTurn);
        // AreEquivalent ignores order, so only the set of hand slots must match.
        CollectionAssert.AreEquivalent(data.players[1].commonCards.Where(c => c.CardState == MatchCardState.IN_HAND).Select(c => c.Slot),
            match.GetLocalPlayer().commonCards.Where(c => c.CardState == MatchCardState.IN_HAND).Select(c => c.Slot));

        // The match goes on from there.
        int next = data.nextActionId;
        // Two more actions after the resynced id show that play continues from the restored state.
        yield return Until(() => ActionFactory.Instance.nextActionId >= next + 2, "the next turns");
        Assert.IsTrue(backend.Logged("GET_RESYNC") >= 1);
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator MatchLostByTheServerShowsNotInMatchAndGoesBackToTheMenu()
    {
        yield return Home(level: 3, coins: 250);
        yield return FindMatch();
        // The restarted backend no longer has this match, and the client is expected to report
        // NOT_IN_MATCH within 60.
        backend.Stop();
        backend.Start();
        yield return Until(() => AlertShows(LocKey.NOT_IN_MATCH), "the not-in-match alert", 60f);
        AlertViewController.Instance.ButtonClick(0);
        yield return Until(() => HomeOpen, "the home screen");
        Assert.IsNull(MatchViewController.Instance.Match);
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator WinDoublesTheEarningsWithAnAd()
    {
        yield return Home(level: 3, coins: 250);
        yield return FindMatch();
        var end = MatchViewController.Instance.endGameViewController;
        // The injected stats put the balance at 300, and the win label counts to 100. The ad
        // doubles the label to 200 and adds 100 more, for 400 in the end.
        MatchEnded(InformationController.Instance.UserInfo.accountInfo.userId, false, 20, 50, stats => stats["softCurrency"] = 300);
        yield return Until(() => end.winPanel.state == TransitionState.OPEN && end.winCoinsLabel.text == "100", "the win screen");
        Assert.IsTrue(end.duplicateEarningsButtonGo.activeSelf);
        end.DuplicateEarnings();
        yield return Until(() => end.winCoinsLabel.text == "200", "the doubled coins");
        yield return Until(() => HomeOpen, "the home screen");
        Assert.AreEqual(400, Stats.softCurrency.Value);
        Assert.AreEqual(1, backend.Logged("CLAIM_AD_REWARD -> 200 (+100 coins)"));
        yield return Until(() => end.winPanel.state == TransitionState.CLOSE, "the win screen closed");
        // Closing the win panel must also hide its coin label and level bar.
        Assert.IsFalse(end.winCoinsLabel.isActiveAndEnabled || end.winLevelBar.isActiveAndEnabled, "the win screen's texts hide with it");
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator LossRecoversTheCoinsWithAnAd()
    {
        yield return Home(level: 3, coins: 250);
        yield return FindMatch();
        var end = MatchViewController.Instance.endGameViewController;
        // The loss shows the 50 entry fee as -50. Recovering it brings the label to 0 and the
        // balance from 200 back to 250.
        MatchEnded(MatchViewController.Instance.Match.GetEnemyPlayer().userId, false, 5, 50, stats => stats["softCurrency"] = 200);
        yield return Until(() => end.losePanel.state == TransitionState.OPEN, "the loss screen");
        Assert.AreEqual("-50", end.loseCoinsLabel.text);
        end.RecoverCoins();
        yield return Until(() => end.loseCoinsLabel.text == "0", "the recovered coins");
        yield return Until(() => HomeOpen, "the home screen");
        Assert.AreEqual(250, Stats.softCurrency.Value);
        Assert.AreEqual(1, backend.Logged("CLAIM_AD_REWARD -> 200 (+50 coins)"));
    }

    [UnityTest]
    public IEnumerator WinScreenCountsExperienceLevelUpsAndCoins()
    {
        // The scores set here are what the end screen shows as "2 - 1".
        yield return OfflineMatch(2, 1);
        int level = Stats.level.Value, xp = Stats.levelExperience.Value;
        int toPass = InformationController.Instance.GameData.GetUserExperienceRequirementToPass(level);
        var end = MatchViewController.Instance.endGameViewController;
        // The gain is sized to pass the level by exactly 5. For example, with 60 of 100 needed, 45
        // is gained, which matches level + 1 with levelExperience 5.
        MatchEnded(InformationController.Instance.UserInfo.accountInfo.userId, false, toPass - xp + 5, 50, stats => { stats["level"] = level + 1; stats["levelExperience"] = 5; stats["wins"] = 1; });
        yield return Until(() => end.winLevelBar.levelLabel.text == (level + 1).ToString() && end.winCoinsLabel.text == "100", "the counted rewards");
        Assert.AreEqual("2 - 1", end.winScoreLabel.text);
        Assert.AreEqual(level + 1, Stats.level.Value);
        Assert.AreEqual(1, Stats.wins);
    }

    [UnityTest]
    public IEnumerator LossScreenShowsTheEntryFeeLost()
    {
        yield return OfflineMatch(0, 1);
        var end = MatchViewController.Instance.endGameViewController;
        MatchEnded(MatchViewController.Instance.Match.GetEnemyPlayer().userId, false, 5, 50, stats => stats["losses"] = 1);
        yield return Until(() => end.losePanel.state == TransitionState.OPEN, "the loss screen");
        Assert.AreEqual("0 - 1", end.loseScoreLabel.text);
        Assert.AreEqual("-50", end.loseCoinsLabel.text);
        Assert.AreEqual(1, Stats.losses);
    }

    [UnityTest]
    public IEnumerator TieScreenShowsTheScore()
    {
        yield return OfflineMatch(1, 1);
        var end = MatchViewController.Instance.endGameViewController;
        // A winnerId of 0 selects the tie screen, with the win panel left closed.
        MatchEnded(0, false, 10, 50, stats => stats["ties"] = 1);
        yield return Until(() => end.tiePanel.state == TransitionState.OPEN, "the tie screen");
        Assert.AreEqual("1 - 1", end.tieScoreLabel.text);
        Assert.AreEqual(TransitionState.CLOSE, end.winPanel.state);
        Assert.AreEqual(1, Stats.ties);
    }

    [UnityTest]
    public IEnumerator OpponentDisconnectedShowsTheWinByDisconnection()
    {
        yield return OfflineMatch(0, 1);
        var end = MatchViewController.Instance.endGameViewController;
        MatchEnded(InformationController.Instance.UserInfo.accountInfo.userId, true, 20, 50, stats => stats["wins"] = 1);
        yield return Until(() => end.winPanel.state == TransitionState.OPEN, "the win screen");
        // With loserDisconnected set, the score label shows the opponent's alias, which is "alias"
        // in every helper-built participant.
        Assert.AreEqual(Localization.FixArabic(string.Format(Localization.LocalizeKey(LocKey.PLAYER_DISCONNECTED), "alias")), end.winScoreLabel.text);
    }

    // ------------------------------------------------------------------ helpers

    private static StatsInfo Stats => User.statsInfo;
    /// <summary>The menu's own home screen open (not the base's: any live home view).</summary>
    private static new bool HomeOpen => Menu != null && Menu.homeViewController.panel.state == TransitionState.OPEN;

    /// <summary>
    /// True once any of the three result panels is open, whatever the result.
    /// </summary>
    private static bool EndGameOpen
    {
        get
        {
            var end = MatchViewController.Instance.endGameViewController;
            return new[] { end.winPanel, end.losePanel, end.tiePanel }.Any(p => p.state == TransitionState.OPEN);
        }
    }

    /// <summary>A match in the MatchTest scene (no backend) with these scores.</summary>
    private IEnumerator OfflineMatch(int localScore, int enemyScore)
    {
        // Uses a helper separate from the online tests' flow; the match lives only in the
        // MatchTest scene.
        var helper = new MatchTestHelper();
        yield return helper.StartMatch("GAMBETA:5", "BARRIDA:4");
        helper.p1.score = localScore;
        helper.p2.score = enemyScore;
        // Stats.rewards is given an empty collection only when it is null.
        Stats.rewards = Stats.rewards ?? new ObsCollection<PackType>();
    }

    /// <summary>MATCH_ENDED for the open match, as the socket delivers it; the stats are the user's, changed.</summary>
    private static void MatchEnded(long winnerId, bool loserDisconnected, int xpGained, int entryFee, Action<JObject> changeStats)
    {
        // Serializing the live Stats with errors marked handled skips members that fail to
        // serialize instead of throwing, leaving a JObject the test can edit.
        var stats = JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(Stats,
            new Newtonsoft.Json.JsonSerializerSettings { Error = (sender, e) => e.ErrorContext.Handled = true }));
        // The caller's edits form the stats the client will take as the server's.
        changeStats(stats);
        var message = new JObject
        {
            ["type"] = "MATCH_ENDED", ["matchId"] = MatchViewController.Instance.Match.matchId, ["winnerId"] = winnerId,
            ["loserDisconnected"] = loserDisconnected, ["xpGained"] = xpGained, ["entryFee"] = entryFee, ["statsInfo"] = stats
        };
        // The message is parsed and raised through the same event that real socket messages use.
        WebSocketEventManager.Instance.OnMessageReceivedEvent.Invoke(Message.ParseMessage(message.ToString()));
    }

    /// <summary>A returning player (user 1) of that level and coins, on the home screen.</summary>
    private IEnumerator Home(int level, int coins)
    {
        // A new account's total experience (none), not PlayedUserInfo's.
        SeedAccount(PlayedUserInfo(new JObject { ["level"] = level, ["totalExperience"] = 0, ["levelExperience"] = 60, ["softCurrency"] = coins }), "s1");
        // Matches the backend's clockRate set in SetUp.
        Time.timeScale = Speed;
        // Launch finishes once the menu's own home screen is open.
        yield return Launch(() => HomeOpen, "the home screen");
    }

    /// <summary>Play on the home screen: the queue, the bot found, the match started.</summary>
    private IEnumerator FindMatch()
    {
        // The menu is captured once so that every wait below reads the same instance.
        var menu = Menu;
        menu.homeViewController.ButtonClick_Play();
        // Play must start opening matchmaking at once, before any server answer.
        Assert.AreNotEqual(TransitionState.CLOSE, menu.matchmakingViewController.panel.state);
        // Any alias that starts with "Bot " counts as the bot being found; the local alias is the
        // seeded "Tester".
        yield return Until(() => menu.matchmakingViewController.enemyPlayer.aliasLabel.text.StartsWith("Bot "), "the bot");
        Assert.AreEqual("Tester", menu.matchmakingViewController.localPlayer.aliasLabel.text);
        // Matchmaking must be closing or closed once the match has started.
        yield return Until(() => MatchViewController.Instance.Match != null && MatchViewController.Instance.Match.HasMatchStarted(), "the match");
        Assert.AreNotEqual(TransitionState.OPEN, menu.matchmakingViewController.panel.state);
        // The header closes for the match, and the footer stays closed.
        yield return Until(() => menu.headerViewController.panel.state == TransitionState.CLOSE, "the header to close");
        // Only the header animates closed; the footer is already closed at this point.
        Assert.AreEqual(TransitionState.CLOSE, menu.footerViewController.panel.state);
    }

    /// <summary>On the user's turn, drags a playable hand card onto the normal drop zone; true if played.</summary>
    private static bool PlayOwnTurn()
    {
        var view = MatchViewController.Instance;
        var match = view.Match;
        // Plays only when the local player may act and no action is queued. With less than 0.2 of
        // turn time left it holds off, so the drag does not race the automatic turn.
        if (match == null || !match.HasMatchStarted() || match.ended || match.HasActions() || !match.GetActivePlayer().IsLocal() || view.remainingTurnTime < 0.2f)
        {
            return false;
        }
        // Takes the first hand card whose item is usable and playable without a modifier, skipping
        // jokers.
        var card = match.GetLocalPlayer().commonCards.Where(c => c.CardState == MatchCardState.IN_HAND)
            .Select(c => view.GetCardItem(c.Id)).FirstOrDefault(item => item.AllowUsage && item.CanBePlayed(CardType.NONE)
                && ((MatchCommonCardInfo)item.CardInfo).OffensiveCardType != CardType.JOKER);
        if (card == null)
        {
            return false;
        }
        // Dropping onto the normal zone is the same path as a user's own drag.
        Drag(card.gameObject, view.cardDropZoneNormal);
        // The drop counts as played only if it queued an action.
        return match.HasActions();
    }
}
