/*
 * Request of type READY_FOR_MATCH with no payload. The reply comes back through the callback.
 */
namespace WebSocketEvents
{
    using Newtonsoft.Json;
    using System;

    public class ReadyForMatchMessage : ClientMessage
    {
        public ReadyForMatchMessage(Action<ServerResponseMessage> callback)
            : base(callback)
        {
            Type = GameMessageType.READY_FOR_MATCH;
        }
    }
}
