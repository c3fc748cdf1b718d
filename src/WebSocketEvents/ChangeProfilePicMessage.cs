/*
 * Request of type CHANGE_PROFILE_PIC sending a picture id. The callback defaults to null when none
 * is given.
 */
namespace WebSocketEvents
{
    using Newtonsoft.Json;
    using System;

    public class ChangeProfilePicMessage : ClientMessage
    {
        [JsonProperty]
        private int pictureId;

        public ChangeProfilePicMessage(int pictureId, Action<ServerResponseMessage> callback = null)
            : base(callback)
        {
            Type = GameMessageType.CHANGE_PROFILE_PIC;
            this.pictureId = pictureId;
        }
    }
}
