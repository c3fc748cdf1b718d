/*
 * Request of type BUY_EXPERIENCE_BOOST carrying the chosen ExperienceIapType. The private field is
 * serialized only because of JsonProperty, and the callback receives the ServerResponseMessage.
 */
namespace WebSocketEvents
{
    using Newtonsoft.Json;
    using System;

    public class BuyExperienceBoostMessage : ClientMessage
    {
        [JsonProperty]
        private ExperienceIapType experienceBoostIapType;

        public BuyExperienceBoostMessage(ExperienceIapType experienceBoostIapType, Action<ServerResponseMessage> callback)
            : base(callback)
        {
            Type = GameMessageType.BUY_EXPERIENCE_BOOST;
            this.experienceBoostIapType = experienceBoostIapType;
        }
    }
}
