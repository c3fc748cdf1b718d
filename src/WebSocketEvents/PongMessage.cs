/*
 * A message with no fields; its constructor tags it PONG.
 */
namespace WebSocketEvents
{
    public class PongMessage : Message
    {
        public PongMessage()
        {
            Type = GameMessageType.PONG;
        }
    }
}
