/*
 * Request of type LEAVE_QUEUE. The ArenaType to leave is serialized under the name queue.
 */
namespace WebSocketEvents
{
    using Newtonsoft.Json;
    using System;

    public class LeaveQueueMessage : ClientMessage
    {
        [JsonProperty]
        private ArenaType queue;

        public LeaveQueueMessage(ArenaType queue, Action<ServerResponseMessage> callback)
            : base(callback)
        {
            Type = GameMessageType.LEAVE_QUEUE;
            this.queue = queue;
        }
    }
}
