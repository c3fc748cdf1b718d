/*
 * Emote message derived directly from Message, so it has no callback. The parameterless
 * constructor serves ParseMessage, and the other fills userId and emoteType for sending.
 */
using Newtonsoft.Json;

namespace WebSocketEvents
{
    public class EmoteMessage : Message
    {
        public EmoteMessage()
        {
            Type = GameMessageType.EMOTE;
        }

        public EmoteMessage(long userId, EmoteType emoteType)
        {
            Type = GameMessageType.EMOTE;
            this.userId = userId;
            this.emoteType = emoteType;
        }
        
        [JsonProperty]
        public long userId;

        [JsonProperty]
        public EmoteType emoteType;
    }
}
