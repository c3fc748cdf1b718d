/*
 * Base for requests that expect a ServerResponseMessage. The constructor stores the callback, and
 * Send stamps SentTime in UTC before handing off to Message.Send. Both are JsonIgnore, so neither
 * is serialized.
 */
namespace WebSocketEvents
{
    using System;
    using Newtonsoft.Json;

    public abstract class ClientMessage : Message
    {
        protected ClientMessage(Action<ServerResponseMessage> callback)
        {
            this.Callback = callback;    
        }

        [JsonIgnore]
        public DateTime SentTime { get; private set; }

        [JsonIgnore]
        public Action<ServerResponseMessage> Callback { get; private set; }

        public new void Send()
        {
            SentTime = DateTime.UtcNow;
            base.Send();
        }
    }
}
