/*
 * Request of type CHANGE_ALIAS sending the new alias. The callback is optional, and when omitted
 * ClientMessage stores null.
 */
namespace WebSocketEvents
{
    using Newtonsoft.Json;
    using System;

    public class ChangeAliasMessage : ClientMessage
    {
        [JsonProperty]
        private string alias;

        public ChangeAliasMessage(string newAlias, Action<ServerResponseMessage> callback = null)
            : base(callback)
        {
            Type = GameMessageType.CHANGE_ALIAS;
            this.alias = newAlias;
        }
    }
}
