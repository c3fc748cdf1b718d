/*
 * Request of type BUY_PACK. The constructor's type argument is stored and serialized as packType.
 */
namespace WebSocketEvents
{
    using Newtonsoft.Json;
    using System;

    public class BuyPackMessage : ClientMessage
    {
        [JsonProperty]
        private PackType packType;

        public BuyPackMessage(PackType type, Action<ServerResponseMessage> callback)
            : base(callback)
        {
            Type = GameMessageType.BUY_PACK;
            this.packType = type;
        }
    }
}
