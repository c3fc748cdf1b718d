/*
 * Request of type BUY_SOFT_CURRENCY carrying a SoftCurrencyIapType. The private field is
 * serialized through JsonProperty.
 */
namespace WebSocketEvents
{
    using Newtonsoft.Json;
    using System;

    public class BuySoftCurrencyMessage : ClientMessage
    {
        [JsonProperty]
        private SoftCurrencyIapType softCurrencyIapType;

        public BuySoftCurrencyMessage(SoftCurrencyIapType softCurrencyIapType, Action<ServerResponseMessage> callback)
            : base(callback)
        {
            Type = GameMessageType.BUY_SOFT_CURRENCY;
            this.softCurrencyIapType = softCurrencyIapType;
        }
    }
}
