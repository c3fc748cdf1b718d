/*
 * Request of type UPGRADE_CARD. The chosen CardType is serialized from the private field under the
 * name card.
 */
namespace WebSocketEvents
{
    using Newtonsoft.Json;
    using System;

    public class UpgradeCardMessage : ClientMessage
    {
        [JsonProperty]
        private CardType card;

        public UpgradeCardMessage(CardType cardType, Action<ServerResponseMessage> callback)
            : base(callback)
        {
            Type = GameMessageType.UPGRADE_CARD;
            this.card = cardType;
        }
    }
}
