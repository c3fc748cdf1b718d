// Part of the stand-in backend: matchmaking and matches against the bot.
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    /// <summary>
    /// The settings of matches (Data/Matches.json; a Matches.json in the accounts folder takes its
    /// place): the match id prefix, how long the search for an opponent, the wait for the player's
    /// READY_FOR_MATCH and the wait for a dropped player take, the experience of each result, how
    /// many cards of each common attack type a deck has, the rate of the bot's match clock, and the bot.
    /// </summary>
    public sealed class MatchSettings
    {
        [JsonProperty("matchIdPrefix")] public string MatchIdPrefix { get; set; } = "match";
        [JsonProperty("opponentSearchSeconds")] public double OpponentSearchSeconds { get; set; } = 2;
        [JsonProperty("readyTimeoutSeconds")] public double ReadyTimeoutSeconds { get; set; } = 15;
        [JsonProperty("reconnectWaitSeconds")] public double ReconnectWaitSeconds { get; set; } = 60;
        /// <summary>How fast the bot's match clock runs against the wall clock: 1 in play (tests run matches faster).</summary>
        [JsonProperty("clockRate")] public float ClockRate { get; set; } = 1;
        [JsonProperty("experience")] public Dictionary<string, int> Experience { get; set; } = new Dictionary<string, int>();
        /// <summary>Cards per attack type (PASE, GAMBETA, TIRO_AL_ARCO, JOKER); each gets its defence pair.</summary>
        [JsonProperty("deck")] public Dictionary<string, int> Deck { get; set; } = new Dictionary<string, int>();
        [JsonProperty("bot")] public BotSettings Bot { get; set; } = new BotSettings();

        public int ExperienceFor(string result) => Experience != null && Experience.TryGetValue(result, out int xp) ? xp : 0;
    }

    public sealed class BotSettings
    {
        [JsonProperty("aliases")] public List<string> Aliases { get; set; }
        [JsonProperty("pictureIds")] public List<int> PictureIds { get; set; }
        /// <summary>Level of the bot's common cards in each arena (1 where not given).</summary>
        [JsonProperty("cardLevels")] public Dictionary<string, int> CardLevels { get; set; } = new Dictionary<string, int>();
        [JsonProperty("specialCardsDeck")] public List<string> SpecialCardsDeck { get; set; } = new List<string>();
    }

    /// <summary>
    /// Queues and matches. A queued player gets, after opponentSearchSeconds, a match against a bot
    /// (MATCH_CREATED: negative user id, a "Bot ..." alias, a picture, both decks dealt from each
    /// side's cards with ids unique in the match, and a random starter); READY_FOR_MATCH takes the
    /// arena's entry fee and starts it (MATCH_STARTED), or fails it if the coins are gone (the
    /// client then shows MATCH_FAILED_TO_START); no READY_FOR_MATCH within readyTimeoutSeconds sends
    /// MATCH_FAILED_TO_START. The started match is played by the game's own code on the bot's side
    /// (BotMatch): the user's PLAY_TURN and EMOTE go into it, the bot's actions come out of it, and
    /// GET_RESYNC is answered from it. When it ends, MATCH_ENDED brings the winner (0 for a tie),
    /// the experience, the entry fee and the stats, which are stored: a win, loss or tie counted,
    /// the experience added (a level passed at each experienceRequirements[level], with a
    /// PLATINUM_LEVEL_UP pack), the user's goals added to goalsScored, and the coins (twice the
    /// fee back on a win, the fee back on a tie). Experience is doubled during an experience boost.
    /// A player whose socket dropped keeps the match for reconnectWaitSeconds; then the bot wins,
    /// the user having left. The engine stand-in holds one match per process (BotMatchHost): while
    /// one is made or played, other players wait in their queues. All state is guarded by the
    /// account store's lock, which every request already holds.
    /// </summary>
    public sealed class MatchService
    {
        private sealed class MadeMatch
        {
            public string MatchId;
            public long UserId;
            public long BotId;
            public string Arena;
            public int EntryFee;
            public JObject MatchInfo;
            public bool Started;
            public DateTime? DisconnectedAt;
        }

        private readonly ServerData data;
        private readonly AccountStore accounts;
        private readonly MatchSettings settings;
        private readonly string botFolder;
        private readonly Random random = new Random();

        /// <summary>Queued users in the order they came, with the arena (ArenaType name) of each.</summary>
        private readonly List<KeyValuePair<long, string>> queued = new List<KeyValuePair<long, string>>();
        /// <summary>The one match of the process: made and waiting for READY_FOR_MATCH, or started.</summary>
        private MadeMatch made;
        private long matchNumber;

        public MatchService(ServerData data, AccountStore accounts, string dataDir)
        {
            this.data = data;
            this.accounts = accounts;
            string contentDir = Path.Combine(AppContext.BaseDirectory, "Data");
            string file = File.Exists(Path.Combine(dataDir, "Matches.json")) ? Path.Combine(dataDir, "Matches.json") : Path.Combine(contentDir, "Matches.json");
            settings = JsonConvert.DeserializeObject<MatchSettings>(File.ReadAllText(file));
            botFolder = Path.Combine(dataDir, "bot");
        }

        /// <summary>
        /// Enters the arena's queue if the player may play there: a known arena, level at least
        /// its minLevel, coins for its entryFee (the fee is taken when the match starts).
        /// </summary>
        public Reply JoinQueue(Account account, string arena)
        {
            ArenaConfig config;
            if (arena == null || data.Game.ArenaDatas == null || !data.Game.ArenaDatas.TryGetValue(arena, out config) || config == null)
            {
                return Reply.Invalid("unknown arena " + arena);
            }
            lock (accounts.Sync)
            {
                if (account.Stats.Level < config.MinLevel)
                {
                    return Reply.Invalid(arena + " needs level " + config.MinLevel);
                }
                if (account.Stats.SoftCurrency < config.EntryFee)
                {
                    return Reply.Invalid(arena + " costs " + config.EntryFee + " coins");
                }
                if (made != null && made.UserId == account.UserId)
                {
                    return Reply.Invalid("already in match " + made.MatchId);
                }
                queued.RemoveAll(entry => entry.Key == account.UserId);
                queued.Add(new KeyValuePair<long, string>(account.UserId, arena));
            }
            MatchLater(settings.OpponentSearchSeconds);
            return Reply.Ok(null, "queued in " + arena);
        }

        /// <summary>Leaves the queue; refused once a match has been made for the player.</summary>
        public Reply LeaveQueue(Account account, string arena)
        {
            lock (accounts.Sync)
            {
                if (made != null && made.UserId == account.UserId)
                {
                    return Reply.Invalid("match " + made.MatchId + " already made");
                }
                bool wasQueued = queued.RemoveAll(entry => entry.Key == account.UserId) > 0;
                return Reply.Ok(null, wasQueued ? "left the queue" : "was not queued");
            }
        }

        public Reply ReadyForMatch(Account account)
        {
            lock (accounts.Sync)
            {
                if (made == null || made.UserId != account.UserId || made.Started)
                {
                    return Reply.NotFound("no match made for the player");
                }
                if (account.Stats.SoftCurrency < made.EntryFee)
                {
                    ServerLog.Line("Match " + made.MatchId + " failed to start: the entry fee " + made.EntryFee + " is no longer there");
                    made = null;
                    MatchLater(0);
                    return Reply.Invalid("the entry fee is no longer there");
                }
                account.Stats.SoftCurrency -= made.EntryFee;
                made.Started = true;
                var match = made;
                var botMatch = new BotMatch(this, match.MatchId, match.UserId, match.BotId,
                    match.MatchInfo.ToString(Formatting.None), BotUserInfo(match), data.GameDataForClient(Clock.Now()), settings.ClockRate);
                string folder = botFolder;
                BotMatchHost.Post(() => BotMatchHost.Begin(botMatch, folder));
                GameSocket.SendTo(account.UserId, Frames.Of("MATCH_STARTED", new JObject { ["matchId"] = match.MatchId, ["matchInfo"] = match.MatchInfo }));
                return Reply.Ok(null, "match " + match.MatchId + " started, fee " + match.EntryFee);
            }
        }

        /// <summary>No sender in the client; the mode it named does not exist here.</summary>
        public Reply JoinNoMansLand(Account account)
        {
            return Reply.NotFound("no such queue");
        }

        public void PlayTurn(Account account, JObject message)
        {
            string json = message.ToString(Formatting.None);
            if (!ToPlayersMatch(account, match => match.PlayTurn(json)))
            {
                SendNotInMatch(account);
            }
        }

        public void Emote(Account account, JObject message)
        {
            string json = message.ToString(Formatting.None);
            ToPlayersMatch(account, match => match.Emote(json));
        }

        public void GetResync(Account account)
        {
            if (!ToPlayersMatch(account, match => match.RequestResync()))
            {
                SendNotInMatch(account);
            }
        }

        /// <summary>A new connection: the queue of the old one is gone (the client forgets it too); a made match stays.</summary>
        public void OnConnected(Account account)
        {
            lock (accounts.Sync)
            {
                queued.RemoveAll(entry => entry.Key == account.UserId);
                if (made != null && made.UserId == account.UserId)
                {
                    made.DisconnectedAt = null;
                }
            }
        }

        public void OnDisconnected(Account account)
        {
            lock (accounts.Sync)
            {
                queued.RemoveAll(entry => entry.Key == account.UserId);
                if (made == null || made.UserId != account.UserId || !made.Started)
                {
                    return;
                }
                DateTime since = DateTime.UtcNow;
                made.DisconnectedAt = since;
                var match = made;
                Later(settings.ReconnectWaitSeconds, () =>
                {
                    lock (accounts.Sync)
                    {
                        if (made != match || match.DisconnectedAt != since)
                        {
                            return;
                        }
                    }
                    ServerLog.Line("Match " + match.MatchId + ": user " + match.UserId + " did not come back");
                    BotMatchHost.Post(() =>
                    {
                        var current = BotMatchHost.Current;
                        if (current != null && current.MatchId == match.MatchId)
                        {
                            current.Abandon();
                        }
                    });
                });
            }
        }

        /// <summary>
        /// From the engine thread: the match is over. Stores the user's result and sends MATCH_ENDED.
        /// </summary>
        internal void MatchFinished(BotMatch botMatch, long winnerId, bool loserDisconnected, int userGoals)
        {
            lock (accounts.Sync)
            {
                if (made == null || made.MatchId != botMatch.MatchId)
                {
                    return;
                }
                var match = made;
                made = null;
                Account account = accounts.ById(match.UserId);
                if (account != null)
                {
                    StatsInfoDoc stats = account.Stats;
                    string result = winnerId == 0 ? "tie" : winnerId == match.UserId ? "win" : "loss";
                    int xp = settings.ExperienceFor(result) * (stats.XpBoostEndTime > Clock.Now() ? 2 : 1);
                    if (result == "win")
                    {
                        stats.Wins++;
                        stats.SoftCurrency += 2 * match.EntryFee;
                    }
                    else if (result == "tie")
                    {
                        stats.Ties++;
                        stats.SoftCurrency += match.EntryFee;
                    }
                    else
                    {
                        stats.Losses++;
                    }
                    stats.GoalsScored += userGoals;
                    stats.TotalExperience += xp;
                    stats.LevelExperience += xp;
                    int required;
                    while ((required = ExperienceToPass(stats.Level)) > 0 && stats.LevelExperience >= required)
                    {
                        stats.LevelExperience -= required;
                        stats.Level++;
                        stats.Rewards.Add("PLATINUM_LEVEL_UP");
                    }
                    accounts.Save(account);
                    ServerLog.Line("Match " + match.MatchId + " ended: " + result + " for user " + match.UserId + (loserDisconnected ? " (loser left)" : "") +
                                   ", +" + xp + " xp, level " + stats.Level + ", " + stats.SoftCurrency + " coins");
                    GameSocket.SendTo(match.UserId, Frames.Of("MATCH_ENDED", new JObject
                    {
                        ["matchId"] = match.MatchId,
                        ["winnerId"] = winnerId,
                        ["loserDisconnected"] = loserDisconnected,
                        ["xpGained"] = xp,
                        ["entryFee"] = match.EntryFee,
                        ["statsInfo"] = Frames.Token(stats)
                    }));
                }
            }
            MatchLater(0);
        }

        /// <summary>experienceRequirements[level] (the last entry past the end); 0 means no more levels.</summary>
        private int ExperienceToPass(int level)
        {
            var table = data.Game.ExperienceRequirements;
            return table == null || table.Count == 0 ? 0 : table[Math.Max(0, Math.Min(level, table.Count - 1))];
        }

        private bool ToPlayersMatch(Account account, Action<BotMatch> action)
        {
            string matchId;
            lock (accounts.Sync)
            {
                if (made == null || made.UserId != account.UserId || !made.Started)
                {
                    return false;
                }
                matchId = made.MatchId;
            }
            BotMatchHost.Post(() =>
            {
                var current = BotMatchHost.Current;
                if (current != null && current.MatchId == matchId)
                {
                    action(current);
                }
                else
                {
                    SendNotInMatch(account);
                }
            });
            return true;
        }

        private void MatchLater(double seconds)
        {
            Later(seconds, MakeMatch);
        }

        private static void Later(double seconds, Action action)
        {
            Task.Delay(TimeSpan.FromSeconds(Math.Max(0, seconds))).ContinueWith(task =>
            {
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    ServerLog.Line("ERROR matches: " + exception);
                }
            });
        }

        /// <summary>Makes the match of the first queued player who is still connected, if none is made.</summary>
        private void MakeMatch()
        {
            lock (accounts.Sync)
            {
                if (made != null)
                {
                    return;
                }
                queued.RemoveAll(entry => !GameSocket.IsConnected(entry.Key));
                if (queued.Count == 0)
                {
                    return;
                }
                var entry = queued[0];
                queued.RemoveAt(0);
                Account account = accounts.ById(entry.Key);
                if (account == null)
                {
                    return;
                }

                long number = ++matchNumber;
                var match = new MadeMatch
                {
                    MatchId = settings.MatchIdPrefix + "_" + number,
                    UserId = account.UserId,
                    BotId = -number,
                    Arena = entry.Value,
                    EntryFee = data.Game.ArenaDatas[entry.Value].EntryFee
                };
                var ids = new MatchCardIdGenerator();
                var user = Participant(account.UserId, account.UserInfo.AccountInfo.Alias, account.UserInfo.AccountInfo.PictureId, match.Arena,
                    card => account.UserInfo.CardInfos.TryGetValue(card, out CardInfoDoc info) && info != null ? Math.Max(1, info.Level) : 1,
                    account.UserInfo.SpecialCardsDeck, ids);
                int botLevel = settings.Bot.CardLevels != null && settings.Bot.CardLevels.TryGetValue(match.Arena, out int level) ? level : 1;
                var bot = Participant(match.BotId, Pick(settings.Bot.Aliases), Pick(settings.Bot.PictureIds), match.Arena, card => botLevel,
                    settings.Bot.SpecialCardsDeck, ids);
                var info = new MatchInfo { Players = new[] { user, bot } };
                info.InitialPlayer = info.Players[random.Next(2)].UserId;
                match.MatchInfo = JObject.Parse(JsonConvert.SerializeObject(info, new StringEnumConverter()));
                made = match;

                ServerLog.Line("Match " + match.MatchId + " made in " + match.Arena + ": user " + match.UserId + " against " + bot.Alias + " (" + bot.UserId + ")");
                GameSocket.SendTo(account.UserId, Frames.Of("MATCH_CREATED", new JObject { ["matchId"] = match.MatchId, ["matchInfo"] = match.MatchInfo }));

                Later(settings.ReadyTimeoutSeconds, () =>
                {
                    lock (accounts.Sync)
                    {
                        if (made != match || match.Started)
                        {
                            return;
                        }
                        made = null;
                        ServerLog.Line("Match " + match.MatchId + " failed to start: no READY_FOR_MATCH");
                        GameSocket.SendTo(match.UserId, Frames.Of("MATCH_FAILED_TO_START"));
                    }
                    MatchLater(0);
                });
            }
        }

        /// <summary>
        /// One side: its common cards are the configured deck, each attack type with its defence
        /// pair (a joker is a joker both ways), each power drawn from the card type's range of the
        /// configuration moved up by its level - 1; shuffled; its special cards are its special deck.
        /// </summary>
        private MatchParticipantInfo Participant(long userId, string alias, int pictureId, string arena, Func<string, int> levelOf,
            IEnumerable<string> specialDeck, MatchCardIdGenerator ids)
        {
            var common = new List<MatchCommonCardInfo>();
            foreach (var pair in settings.Deck)
            {
                CardType attack = (CardType)Enum.Parse(typeof(CardType), pair.Key);
                CardType defence = attack == CardType.JOKER ? CardType.JOKER : attack.GetCounterCardType();
                for (int i = 0; i < pair.Value; i++)
                {
                    int attackPower = Power(attack, levelOf(attack.ToString()));
                    common.Add(new MatchCommonCardInfo
                    {
                        OffensiveCardType = attack,
                        DefensiveCardType = defence,
                        OffensivePower = attackPower,
                        DefensivePower = attack == CardType.JOKER ? attackPower : Power(defence, levelOf(defence.ToString()))
                    });
                }
            }
            common = common.OrderBy(card => random.Next()).ToList();
            foreach (var card in common)
            {
                card.Id = ids.GenerateId();
            }
            var special = new List<MatchSpecialCardInfo>();
            foreach (string card in specialDeck ?? Enumerable.Empty<string>())
            {
                CardType type;
                if (Enum.TryParse(card, out type) && type.IsSpecial() && type != CardType.NONE)
                {
                    special.Add(new MatchSpecialCardInfo { Id = ids.GenerateId(), CardType = type });
                }
            }
            return new MatchParticipantInfo
            {
                UserId = userId,
                Alias = alias,
                PictureId = pictureId,
                ArenaType = (ArenaType)Enum.Parse(typeof(ArenaType), arena),
                CommonCards = common,
                SpecialCards = special
            };
        }

        private int Power(CardType type, int level)
        {
            JObject range;
            if (data.Game.CardDatas == null || !data.Game.CardDatas.TryGetValue(type.ToString(), out range) || range == null)
            {
                return level;
            }
            int min = range.Value<int>("minPower"), max = range.Value<int>("maxPower");
            return random.Next(min, Math.Max(min, max) + 1) + level - 1;
        }

        private T Pick<T>(List<T> choices)
        {
            return choices[random.Next(choices.Count)];
        }

        /// <summary>The bot's profile for its side's INITIAL_DATA: a new account's, with the bot's id, alias and picture.</summary>
        private string BotUserInfo(MadeMatch match)
        {
            var userInfo = (JObject)data.NewAccount.DeepClone();
            var bot = ((JArray)match.MatchInfo["players"]).First(player => player.Value<long>("userId") == match.BotId);
            userInfo["accountInfo"]["userId"] = match.BotId;
            userInfo["accountInfo"]["alias"] = bot["alias"];
            userInfo["accountInfo"]["pictureId"] = bot["pictureId"];
            return userInfo.ToString(Formatting.None);
        }

        private static void SendNotInMatch(Account account)
        {
            GameSocket.SendTo(account.UserId, Frames.Of("NOT_IN_MATCH"));
        }
    }
}
