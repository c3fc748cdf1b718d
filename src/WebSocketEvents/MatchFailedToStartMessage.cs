/*
 * Received message with no payload that ParseMessage builds for MATCH_FAILED_TO_START.
 */
namespace WebSocketEvents
{
    using Newtonsoft.Json;

    public class MatchFailedToStartMessage : Message
    {
        public MatchFailedToStartMessage()
        {
            Type = GameMessageType.MATCH_FAILED_TO_START;
        }
    }
}
