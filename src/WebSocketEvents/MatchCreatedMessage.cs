/*
 * Received message that ParseMessage builds for MATCH_CREATED. Json.NET fills the private-set
 * properties from the matchId and matchInfo keys.
 */
using Newtonsoft.Json;
using System;

namespace WebSocketEvents
{
    public class MatchCreatedMessage : Message
    {
        public MatchCreatedMessage()
        {
            Type = GameMessageType.MATCH_CREATED;
        }

        [JsonProperty("matchId")]
        public String MatchId { get; private set; }

        [JsonProperty("matchInfo")]
        public MatchInfo MatchInfo { get; private set; }
    }
}
