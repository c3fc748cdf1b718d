/*
 * Request of type GET_RESYNC with no payload and no callback.
 */
using Newtonsoft.Json;

namespace WebSocketEvents
{
    public class GetResyncMessage : Message
    {
        public GetResyncMessage()
        {
            Type = GameMessageType.GET_RESYNC;
        }
    }
}
