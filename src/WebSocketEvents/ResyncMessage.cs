/*
 * Received message that ParseMessage builds for RESYNC. Its two public fields are filled from the
 * matchId and matchJson keys.
 */
namespace WebSocketEvents
{
    using Newtonsoft.Json;

    public class ResyncMessage : Message
    {
        public ResyncMessage()
        {
            this.Type = GameMessageType.RESYNC;
        }

        public string matchId;
        public string matchJson;
    }
}
