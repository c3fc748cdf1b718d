using Newtonsoft.Json;

namespace WebSocketEvents
{
    /// <summary>
    /// Sent by the server after each socket connect: the session id, and the user's information
    /// and the game configuration as JSON texts (UserInfo and GameData).
    /// </summary>
    public class InitialDataMessage : Message
    {
        public InitialDataMessage()
        {
            Type = GameMessageType.INITIAL_DATA;
        }

        [JsonProperty(PropertyName = "session")]
        public string Session { get; set; }

        [JsonProperty(PropertyName = "userInfoJson")]
        public string UserInfoJson { get; set; }

        [JsonProperty(PropertyName = "gameDataJson")]
        public string GameDataJson { get; set; }
    }
}
