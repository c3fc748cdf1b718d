/*
 * Request of type BUY_HARD_CURRENCY carrying the chosen HardCurrencyIapType plus a platform and
 * receipt string. All three private fields are serialized through JsonProperty, and the strings
 * are passed on exactly as given.
 */
namespace WebSocketEvents
{
    using Newtonsoft.Json;
    using System;

    public class BuyHardCurrencyMessage : ClientMessage
    {
        [JsonProperty]
        private HardCurrencyIapType hardCurrencyIapType;
        [JsonProperty]
        private string platform;
        [JsonProperty]
        private string receipt;

        public BuyHardCurrencyMessage(HardCurrencyIapType hardCurrencyIapType, string platform, string receipt, Action<ServerResponseMessage> callback)
            : base(callback)
        {
            Type = GameMessageType.BUY_HARD_CURRENCY;
            this.hardCurrencyIapType = hardCurrencyIapType;
            this.platform = platform;
            this.receipt = receipt;
        }
    }
}
