// Part of the stand-in backend: matchmaking and matches (the seam for the bot match).
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    /// <summary>
    /// Queues and matches. For now it keeps who waits in which arena's queue and answers the
    /// requests; no match is made yet. The bot match fills the marked methods: JoinQueue makes
    /// the match against a bot (negative user id) and sends MATCH_CREATED, ReadyForMatch sends
    /// MATCH_STARTED, PlayTurn/Emote feed the headless match and relay, GetResync answers RESYNC
    /// with the match's MatchData, and the end sends MATCH_ENDED and stores the stats. Send to a
    /// player with GameSocket.SendTo(userId, Frames.Of(type, fields)).
    /// </summary>
    public sealed class MatchService
    {
        private readonly ServerData data;
        private readonly AccountStore accounts;
        private readonly object sync = new object();

        /// <summary>Arena (ArenaType name) of each queued user.</summary>
        private readonly Dictionary<long, string> queued = new Dictionary<long, string>();

        public MatchService(ServerData data, AccountStore accounts)
        {
            this.data = data;
            this.accounts = accounts;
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
            }
            lock (sync)
            {
                queued[account.UserId] = arena;
            }
            // TODO(bot match): create the match against a bot and send MATCH_CREATED.
            return Reply.Ok(null, "queued in " + arena);
        }

        public Reply LeaveQueue(Account account, string arena)
        {
            lock (sync)
            {
                // TODO(bot match): refuse once a match has been made for the player (CANT_LEAVE_QUEUE).
                bool wasQueued = queued.Remove(account.UserId);
                return Reply.Ok(null, wasQueued ? "left the queue" : "was not queued");
            }
        }

        public Reply ReadyForMatch(Account account)
        {
            // TODO(bot match): start the created match and send MATCH_STARTED.
            return Reply.NotFound("no match made for the player");
        }

        /// <summary>No sender in the client; the mode it named does not exist here.</summary>
        public Reply JoinNoMansLand(Account account)
        {
            return Reply.NotFound("no such queue");
        }

        public void PlayTurn(Account account, JObject message)
        {
            // TODO(bot match): apply the turn to the player's match and relay the replies.
            SendNotInMatch(account);
        }

        public void Emote(Account account, JObject message)
        {
            // TODO(bot match): relay to the opponent (the bot may answer).
        }

        public void GetResync(Account account)
        {
            // TODO(bot match): send RESYNC {matchId, matchJson} of the player's match.
            SendNotInMatch(account);
        }

        /// <summary>A new connection: the queue of the old one is gone (the client forgets it too).</summary>
        public void OnConnected(Account account)
        {
            lock (sync)
            {
                queued.Remove(account.UserId);
            }
        }

        public void OnDisconnected(Account account)
        {
            lock (sync)
            {
                queued.Remove(account.UserId);
            }
            // TODO(bot match): a match in progress waits for the player to come back, or ends.
        }

        private static void SendNotInMatch(Account account)
        {
            GameSocket.SendTo(account.UserId, Frames.Of("NOT_IN_MATCH"));
        }
    }
}
