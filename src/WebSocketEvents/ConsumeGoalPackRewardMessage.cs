/*
 * Request of type CONSUME_GOAL_PACK_REWARD with no payload. The reply comes back through the
 * callback.
 */
namespace WebSocketEvents
{
    using Newtonsoft.Json;
    using System;

    public class ConsumeGoalPackRewardMessage : ClientMessage
    {
        public ConsumeGoalPackRewardMessage(Action<ServerResponseMessage> callback)
            : base(callback)
        {
            Type = GameMessageType.CONSUME_GOAL_PACK_REWARD;
        }
    }
}
