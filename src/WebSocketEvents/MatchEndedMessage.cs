namespace WebSocketEvents
{
    /// <summary>
    /// Sent by the server when a match is over: the winner (0 for a draw), whether the loser
    /// left, what the local player earned and paid, and the player's updated stats.
    /// </summary>
    public class MatchEndedMessage : Message
    {
        public MatchEndedMessage()
        {
            Type = GameMessageType.MATCH_ENDED;
        }

        public string matchId;
        public long winnerId;
        public bool loserDisconnected;
        public int xpGained;
        public int entryFee;
        public StatsInfo statsInfo;
    }
}
