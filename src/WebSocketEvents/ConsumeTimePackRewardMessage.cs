/*
 * Request of type CONSUME_TIME_PACK_REWARD with no payload. The reply comes back through the
 * callback.
 */
namespace WebSocketEvents
{
    using Newtonsoft.Json;
    using System;

    public class ConsumeTimePackRewardMessage : ClientMessage
    {
        public ConsumeTimePackRewardMessage(Action<ServerResponseMessage> callback)
            : base(callback)
        {
            Type = GameMessageType.CONSUME_TIME_PACK_REWARD;
        }
    }
}
