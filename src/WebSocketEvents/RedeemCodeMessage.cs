/*
 * Request of type REDEEM_CODE. The code is a public field, so Json.NET writes it without an
 * attribute.
 */
namespace WebSocketEvents
{
    using Newtonsoft.Json;
    using System;

    public class RedeemCodeMessage : ClientMessage
    {
        public string code;

        public RedeemCodeMessage(string code, Action<ServerResponseMessage> callback)
            : base(callback)
        {
            this.code = code;
            Type = GameMessageType.REDEEM_CODE;
        }
    }
}
