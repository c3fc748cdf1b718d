/*
 * Received message that ParseMessage builds for MATCH_STARTED. Json.NET fills its private-set
 * properties from the matchId and matchInfo keys.
 */
using Newtonsoft.Json;
using System;

namespace WebSocketEvents
{
    public class MatchStartedMessage : Message
    {
        public MatchStartedMessage()
        {
            Type = GameMessageType.MATCH_STARTED;
        }

        [JsonProperty("matchId")]
        public String MatchId { get; private set; }

        [JsonProperty("matchInfo")]
        public MatchInfo MatchInfo { get; private set; }
    }
}
