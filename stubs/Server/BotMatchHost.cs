// Part of the stand-in backend: the bot's side of a match, the game's own match code run headless.
using System.Collections.Concurrent;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using UnityEngine;
using WebSocketEvents;
using Object = UnityEngine.Object;

namespace StandInServer
{
    /// <summary>
    /// Runs the game's match (the src classes: MatchViewController, Match, PlayTurnAction...) on the
    /// engine stand-in in this process, on one thread of its own at 60 frames a second of wall
    /// clock. The engine stand-in keeps its objects in static state, so the process holds one such
    /// match at a time. Everything that touches the engine runs on that thread: other threads Post.
    /// The thread steps frames only while there is a match; otherwise it waits for work.
    /// </summary>
    public static class BotMatchHost
    {
        private static readonly BlockingCollection<Action> commands = new BlockingCollection<Action>();
        private static readonly object startLock = new object();
        private static Thread thread;
        private static BotMatch current;

        public static void Post(Action command)
        {
            lock (startLock)
            {
                if (thread == null)
                {
                    thread = new Thread(Loop) { IsBackground = true, Name = "bot-match engine" };
                    thread.Start();
                }
            }
            commands.Add(command);
        }

        /// <summary>Runs on the engine thread: the match now played, or null.</summary>
        public static BotMatch Current => current;

        /// <summary>
        /// Engine thread: starts the match. The game's objects keep files (PlayerPrefs, pictures) in
        /// the working directory, which is the folder given (the server's own paths are absolute).
        /// </summary>
        internal static void Begin(BotMatch match, string workingDirectory)
        {
            Directory.CreateDirectory(workingDirectory);
            Directory.SetCurrentDirectory(workingDirectory);
            current = match;
            try
            {
                match.Build();
            }
            catch (Exception exception)
            {
                ServerLog.Line("ERROR bot match " + match.MatchId + " could not start: " + exception);
                match.Fail();
            }
        }

        private static void Loop()
        {
            var clock = new Stopwatch();
            long frames = 0;
            while (true)
            {
                Action command;
                if (current == null)
                {
                    Run(commands.Take());
                    clock.Restart();
                    frames = 0;
                    continue;
                }
                while (commands.TryTake(out command))
                {
                    Run(command);
                }
                if (current == null)
                {
                    continue;
                }
                try
                {
                    EngineLoop.Step();
                    current.AfterFrame();
                }
                catch (Exception exception)
                {
                    ServerLog.Line("ERROR bot match " + current.MatchId + ": " + exception);
                    current.Fail();
                }
                frames++;
                double due = frames * 1000.0 / 60.0;
                double now = clock.Elapsed.TotalMilliseconds;
                if (due > now)
                {
                    Thread.Sleep((int)(due - now));
                }
                else if (now - due > 1000.0)
                {
                    frames = (long)(now * 60.0 / 1000.0);
                }
            }
        }

        private static void Run(Action command)
        {
            try
            {
                command();
            }
            catch (Exception exception)
            {
                ServerLog.Line("ERROR bot match command: " + exception);
            }
        }

        internal static void End(BotMatch match)
        {
            if (current == match)
            {
                EngineLoop.Reset();
                current = null;
            }
        }
    }

    /// <summary>
    /// One match against the bot, as the bot's device would run it: the match view with the bot as
    /// the local player, fed the game configuration and the bot's profile through INITIAL_DATA.
    /// Its turn timer plays for the bot (the view's automatic turn); each action the bot's side
    /// creates goes to the user as PLAY_TURN, and the user's PLAY_TURN and EMOTE come in as the
    /// bot's device would receive them. Engine thread only.
    /// </summary>
    public sealed class BotMatch
    {
        private static readonly JsonConverter EnumNames = new StringEnumConverter();

        private readonly MatchService service;
        private readonly string matchInfoJson;
        private readonly string botUserInfoJson;
        private readonly string gameDataJson;
        private readonly float clockRate;
        private int relayedUpTo = 1;
        private bool resyncWanted;
        private float resyncAskedAt;
        private bool finished;
        private readonly Dictionary<int, MatchCardState> userCardStates = new Dictionary<int, MatchCardState>();

        public BotMatch(MatchService service, string matchId, long userId, long botId, string matchInfoJson, string botUserInfoJson, string gameDataJson, float clockRate)
        {
            this.clockRate = clockRate;
            this.service = service;
            MatchId = matchId;
            UserId = userId;
            BotId = botId;
            this.matchInfoJson = matchInfoJson;
            this.botUserInfoJson = botUserInfoJson;
            this.gameDataJson = gameDataJson;
        }

        public string MatchId { get; }
        public long UserId { get; }
        public long BotId { get; }

        private static GALSAREN.Match Match => MatchViewController.Instance == null ? null : MatchViewController.Instance.Match;

        /// <summary>The bot's device: the singletons and the match view, as GameStart builds them.</summary>
        internal void Build()
        {
            EngineLoop.Reset();
            Time.timeScale = clockRate;
            var singletons = new GameObject("Singletons");
            singletons.SetActive(false);
            GameStart.AddSingletons(singletons);
            singletons.AddComponent<ResourcesController>();
            var root = new GameObject("BotMatch");
            root.SetActive(false);
            GameStart.AddMatchView(root, null);
            GameStart.FillLayout(singletons);
            GameStart.FillLayout(root);
            singletons.SetActive(true);
            root.SetActive(true);
            // One frame, so that the controllers listen; then the configuration and the bot's profile.
            EngineLoop.Step();
            var initialData = new JObject
            {
                ["type"] = "INITIAL_DATA",
                ["session"] = MatchId,
                ["userInfoJson"] = botUserInfoJson,
                ["gameDataJson"] = gameDataJson
            };
            WebSocketEventManager.Instance.OnMessageReceivedEvent.Invoke(Message.ParseMessage(initialData.ToString()));

            MatchViewController.Instance.Open(MatchId, JsonConvert.DeserializeObject<MatchInfo>(matchInfoJson), false, false);
            MEC.Timing.RunCoroutine(MatchViewController.Instance._StartMatch());
            ServerLog.Line("Bot match " + MatchId + " started: user " + UserId + " against bot " + BotId);
        }

        /// <summary>The user's PLAY_TURN, received as the bot's device receives the opponent's.</summary>
        public void PlayTurn(string json)
        {
            var message = Message.ParseMessage(json) as PlayTurnGameMessage;
            var match = Match;
            if (message == null || match == null || finished || message.matchId != MatchId)
            {
                return;
            }
            if (message.actionOriginId != UserId || !Owns(match, message.cardId) || !Owns(match, message.modifierCardId)
                || message.actionId != ActionFactory.Instance.nextActionId)
            {
                // Not the next action of this match: the user's copy went astray; it gets the match.
                ServerLog.Line("Bot match " + MatchId + ": PLAY_TURN " + message.actionId + " out of turn (next " + ActionFactory.Instance.nextActionId + "), resync");
                RequestResync();
                return;
            }
            WebSocketEventManager.Instance.OnMessageReceivedEvent.Invoke(message);
            relayedUpTo = ActionFactory.Instance.nextActionId;
        }

        private bool Owns(GALSAREN.Match match, int cardId)
        {
            return cardId == -1 || match.GetPlayer(UserId).HasCard(cardId);
        }

        /// <summary>The user's EMOTE, shown on the bot's device.</summary>
        public void Emote(string json)
        {
            var message = Message.ParseMessage(json) as EmoteMessage;
            if (message != null && message.userId == UserId && Match != null && !finished)
            {
                WebSocketEventManager.Instance.OnMessageReceivedEvent.Invoke(message);
            }
        }

        /// <summary>GET_RESYNC: answered with the match once no action is running on this side.</summary>
        public void RequestResync()
        {
            if (!resyncWanted)
            {
                resyncWanted = true;
                resyncAskedAt = Time.time;
            }
        }

        /// <summary>The user did not come back: the bot wins, the user having left.</summary>
        public void Abandon()
        {
            var match = Match;
            if (match != null && !match.ended)
            {
                match.MatchEnded(BotId, true);
            }
            else if (match == null && !finished)
            {
                Finish(BotId, true, 0);
            }
        }

        /// <summary>A fault of this server: the match ends as a tie (the entry fee goes back).</summary>
        internal void Fail()
        {
            if (!finished)
            {
                Finish(0, false, 0);
            }
        }

        internal void AfterFrame()
        {
            var match = Match;
            if (match == null || finished)
            {
                return;
            }
            RelayBotActions();
            TrackUserSlots(match);
            if (resyncWanted && match.HasMatchStarted() && (!match.HasActions() || Time.time - resyncAskedAt > 3f))
            {
                resyncWanted = false;
                GameSocket.SendTo(UserId, Frames.Of("RESYNC", new JObject { ["matchId"] = MatchId, ["matchJson"] = Snapshot(match) }));
            }
            if (match.ended && !match.HasActions())
            {
                MatchPlayer user = match.GetPlayer(UserId);
                Finish(match.winnerId, match.loserDisconnected, user == null ? 0 : user.score);
            }
        }

        private void Finish(long winnerId, bool loserDisconnected, int userGoals)
        {
            finished = true;
            service.MatchFinished(this, winnerId, loserDisconnected, userGoals);
            BotMatchHost.End(this);
        }

        /// <summary>Sends the user each action the bot's side created since the last frame.</summary>
        private void RelayBotActions()
        {
            int next = ActionFactory.Instance.nextActionId;
            if (next <= relayedUpTo)
            {
                return;
            }
            var created = Object.FindObjectsOfType<PlayTurnAction>()
                .Where(action => action.ActionId >= relayedUpTo && action.ActionId < next && action.ActionOrigin != null && action.ActionOrigin.userId == BotId)
                .OrderBy(action => action.ActionId);
            foreach (PlayTurnAction action in created)
            {
                var frame = JObject.Parse(JsonConvert.SerializeObject(new PlayTurnGameMessage(MatchId, action), EnumNames));
                frame.Remove("messageId");
                frame.Remove("lastReceivedMessageId");
                GameSocket.SendTo(UserId, frame);
            }
            relayedUpTo = next;
        }

        /// <summary>
        /// The bot's side deals the user's hand without places (MatchPlayer.RefillCommonHand); the
        /// user's device puts the cards of one refill in slots 0, 1, 2... in deck order. The same
        /// places are kept here, so that a resync puts the user's cards where they were.
        /// </summary>
        private void TrackUserSlots(GALSAREN.Match match)
        {
            MatchPlayer user = match.GetPlayer(UserId);
            if (user == null || user.commonCards == null)
            {
                return;
            }
            int slot = 0;
            foreach (MatchCommonCardInfo card in user.commonCards)
            {
                MatchCardState before;
                if (userCardStates.TryGetValue(card.Id, out before) && before == MatchCardState.IN_DECK && card.CardState == MatchCardState.IN_HAND)
                {
                    card.Slot = slot++;
                }
                userCardStates[card.Id] = card.CardState;
            }
        }

        /// <summary>The match as MatchData (GALSAREN/MatchData.cs), for RESYNC.</summary>
        private static string Snapshot(GALSAREN.Match match)
        {
            var data = new GALSAREN.MatchData
            {
                nextActionId = ActionFactory.Instance.nextActionId,
                currentPlayerId = match.GetActivePlayer() == null ? 0 : match.GetActivePlayer().userId,
                playerWithBallId = match.PlayerWithBall == null ? 0 : match.PlayerWithBall.userId,
                roundTurn = match.roundTurn,
                ended = match.ended,
                winnerId = match.winnerId,
                loserDisconnected = match.loserDisconnected,
                secondTime = match.IsSecondTime,
                players = new Dictionary<long, MatchPlayerData>(),
                turnActions = new List<PlayTurnActionData>()
            };
            foreach (MatchPlayer player in match.players)
            {
                data.players[player.userId] = new MatchPlayerData
                {
                    ballStage = player.BallStage,
                    redCard = player.RedCard,
                    score = player.score,
                    hasFreeKick = player.hasFreeKick,
                    hasLuckChoice = player.hasLuckChoice,
                    commonCards = player.commonCards,
                    specialCards = player.specialCards
                };
            }
            var actions = match.players.SelectMany(player => match.GetPlayActionsByPlayer(player)).OrderBy(action => action.ActionId);
            foreach (PlayTurnAction action in actions)
            {
                data.turnActions.Add(new PlayTurnActionData
                {
                    actionId = action.ActionId,
                    actionOriginId = (int)action.ActionOrigin.userId,
                    cardId = action.CardInfo == null ? -1 : action.CardInfo.Id,
                    upsideDown = action.UpsideDown,
                    modifierCardId = action.ModifierCardInfo == null ? -1 : action.ModifierCardInfo.Id,
                    jokerChoice = action.JokerChoice,
                    luckOutcomeType = action.OutcomeType,
                    playedOffensively = action.PlayedOffensively
                });
            }
            return JsonConvert.SerializeObject(data, EnumNames);
        }
    }
}
