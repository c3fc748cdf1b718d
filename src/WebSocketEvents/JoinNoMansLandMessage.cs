/*
 * Request of type JOIN_NO_MANS_LAND with no payload. The reply comes back through the callback.
 */
namespace WebSocketEvents
{
    using Newtonsoft.Json;
    using System;

    public class JoinNoMansLandMessage : ClientMessage
    {
        public JoinNoMansLandMessage(Action<ServerResponseMessage> callback)
            : base(callback)
        {
            Type = GameMessageType.JOIN_NO_MANS_LAND;
        }
    }
}
