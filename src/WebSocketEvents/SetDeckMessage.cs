/*
 * Request of type SET_DECK sending card types under the name cards.
 */
namespace WebSocketEvents
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    public class SetDeckMessage : ClientMessage
    {
        [JsonProperty]
        private List<CardType> cards;

        public SetDeckMessage(List<CardType> deck, Action<ServerResponseMessage> callback)
            : base(callback)
        {
            Type = GameMessageType.SET_DECK;
            // Stores the caller's list itself, not a copy, so any later change to that list before
            // serialization is sent as well.
            this.cards = deck;
        }
    }
}
