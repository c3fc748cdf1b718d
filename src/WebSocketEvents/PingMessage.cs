/*
 * A message with no fields; its constructor tags it PING.
 */
namespace WebSocketEvents
{
    public class PingMessage : Message
    {
        public PingMessage()
        {
            Type = GameMessageType.PING;
        }
    }
}
