/*
 * Request of type JOIN_QUEUE. The chosen ArenaType is serialized under the name queue.
 */
namespace WebSocketEvents
{
    using Newtonsoft.Json;
    using System;

    public class JoinQueueMessage : ClientMessage
    {
        [JsonProperty]
        private ArenaType queue;

        public JoinQueueMessage(ArenaType queue, Action<ServerResponseMessage> callback)
            : base(callback)
        {
            Type = GameMessageType.JOIN_QUEUE;
            this.queue = queue;
        }
    }
}
