/*
 * Request of type BUY_KIT carrying a KitIapType with its platform and receipt strings. All three
 * private fields reach JSON through JsonProperty unchanged.
 */
namespace WebSocketEvents
{
    using Newtonsoft.Json;
    using System;

    public class BuyKitMessage : ClientMessage
    {
        [JsonProperty]
        private KitIapType kitIapType;
        [JsonProperty]
        private string platform;
        [JsonProperty]
        private string receipt;

        public BuyKitMessage(KitIapType kitIapType, string platform, string receipt, Action<ServerResponseMessage> callback)
            : base(callback)
        {
            Type = GameMessageType.BUY_KIT;
            this.kitIapType = kitIapType;
            this.platform = platform;
            this.receipt = receipt;
        }
    }
}
