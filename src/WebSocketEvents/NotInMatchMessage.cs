/*
 * Received message with no payload that ParseMessage builds for NOT_IN_MATCH.
 */
namespace WebSocketEvents
{
    public class NotInMatchMessage : Message
    {
        public NotInMatchMessage()
        {
            Type = GameMessageType.NOT_IN_MATCH;
        }
    }
}
