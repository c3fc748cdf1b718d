/*
 * Carries one turn action within a match. The second constructor flattens a PlayTurnAction into
 * plain fields for JSON, and the parameterless one is what ParseMessage uses when a PLAY_TURN
 * arrives.
 */
using Newtonsoft.Json;

namespace WebSocketEvents
{
    public class PlayTurnGameMessage : Message
    {
        public PlayTurnGameMessage()
        {
            Type = GameMessageType.PLAY_TURN;
        }

        public PlayTurnGameMessage(string matchId, PlayTurnAction action)
        {
            Type = GameMessageType.PLAY_TURN;
            this.matchId = matchId;
            this.actionId = action.ActionId;
            // ActionOrigin must not be null, or this line throws.
            this.actionOriginId = action.ActionOrigin.userId;
            this.cardId = (action.CardInfo == null) ? -1 : action.CardInfo.Id;
            this.upsideDown = action.UpsideDown;
            this.modifierCardId = (action.ModifierCardInfo == null) ? -1 : action.ModifierCardInfo.Id;
            this.jokerChoice = action.JokerChoice;
            this.luckOutcomeType = action.OutcomeType;
            this.playedOffensively = action.PlayedOffensively;
        }

        [JsonProperty]
        public string matchId;

        [JsonProperty]
        public long actionId;

        [JsonProperty]
        public long actionOriginId;

        [JsonProperty]
        public int cardId;

        [JsonProperty]
        public bool upsideDown;

        [JsonProperty]
        public int modifierCardId;

        [JsonProperty]
        public CardType jokerChoice;

        [JsonProperty]
        public LuckOutcomeType luckOutcomeType;

        [JsonProperty]
        public bool playedOffensively;

        /// <summary>
        /// Builds one labelled line listing every field. luckOutcomeType appears under the label
        /// luckOutcome.
        /// </summary>
        public override string ToString()
        {
            return "matchId: " + matchId +
                " actionId: " + actionId +
                " actionOriginId: " + actionOriginId +
                " cardId: " + cardId +
                " upsideDown: " + upsideDown +
                " modifierCardId: " + modifierCardId +
                " jokerChoice: " + jokerChoice +
                " luckOutcome: " + luckOutcomeType +
                " playedOffensively: " + playedOffensively;
        }
    }
}
