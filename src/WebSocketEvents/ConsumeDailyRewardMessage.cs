/*
 * Request of type CONSUME_DAILY_REWARD with no payload beyond the base message fields.
 */
namespace WebSocketEvents
{
    using Newtonsoft.Json;
    using System;

    public class ConsumeDailyRewardMessage : ClientMessage
    {
        public ConsumeDailyRewardMessage(Action<ServerResponseMessage> callback)
            : base(callback)
        {
            Type = GameMessageType.CONSUME_DAILY_REWARD;
        }
    }
}
