/*
 * Request of type CLAIM_AD_REWARD. Its reward is a public field, so Json.NET writes it without an
 * attribute.
 */
namespace WebSocketEvents
{
    using Newtonsoft.Json;
    using System;

    public class ClaimAdRewardMessage : ClientMessage
    {
        public int reward;

        public ClaimAdRewardMessage(int reward, Action<ServerResponseMessage> callback)
            : base(callback)
        {
            Type = GameMessageType.CLAIM_AD_REWARD;
            this.reward = reward;
        }
    }
}
