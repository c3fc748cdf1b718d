/*
 * Request of type CONSUME_PACK naming which PackType to consume, serialized from the private
 * field.
 */
namespace WebSocketEvents
{
    using Newtonsoft.Json;
    using System;

    public class ConsumePackMessage : ClientMessage
    {
        [JsonProperty]
        private PackType packType;

        public ConsumePackMessage(PackType packType, Action<ServerResponseMessage> callback)
            : base(callback)
        {
            Type = GameMessageType.CONSUME_PACK;
            this.packType = packType;
        }
    }
}
