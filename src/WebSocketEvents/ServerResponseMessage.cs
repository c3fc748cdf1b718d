using Newtonsoft.Json;

namespace WebSocketEvents
{
    /// <summary>
    /// The server's reply to a ClientMessage, found by the request's message id. Code is an HTTP
    /// style status (2xx success; 400/404 with Message naming a UserServiceResult; 408, 0 or 5xx a
    /// connection failure) and Data, when there is one, a JSON text holding the reply's payload.
    /// </summary>
    public class ServerResponseMessage : Message
    {
        public const int TIMEOUT_CODE = 408;

        public ServerResponseMessage()
        {
            Type = GameMessageType.SERVER_RESPONSE;
        }

        [JsonProperty(PropertyName = "requestMessageId")]
        public long RequestMessageId { get; set; }

        [JsonProperty(PropertyName = "successful")]
        public bool Successful { get; set; }

        [JsonProperty(PropertyName = "code")]
        public int Code { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }

        [JsonProperty(PropertyName = "data")]
        public string Data { get; set; }

        /// <summary>
        /// The reply a request gets locally when the server's does not come in time, or when it
        /// could not be sent at all.
        /// </summary>
        public static ServerResponseMessage CreateTimeoutMessage(long messageId)
        {
            return new ServerResponseMessage
            {
                RequestMessageId = messageId,
                Successful = false,
                Code = TIMEOUT_CODE,
                Message = "TIMEOUT"
            };
        }
    }

    #region Response Datas

    public class ConsumeDailyRewardResponseData
    {
        public ConsumeDailyRewardResponseData()
        {
        }

        [JsonProperty(PropertyName = "day")]
        public int Day { get; private set; }

        [JsonProperty(PropertyName = "firstDailyRewardDate")]
        public long FirstDailyRewardDate { get; private set; }
    }

    public class ConsumeGoalPackResponseData
    {
        public ConsumeGoalPackResponseData()
        {
        }

        [JsonProperty(PropertyName = "reward")]
        public PackRewardData Reward { get; private set; }

        [JsonProperty(PropertyName = "goalPackRewardAvailableDate")]
        public long GoalPackRewardAvailableDate { get; private set; }

        [JsonProperty(PropertyName = "goalsScored")]
        public int GoalsScored { get; private set; }
    }

    public class ConsumePackResponseData
    {
        public ConsumePackResponseData()
        {
        }

        [JsonProperty(PropertyName = "reward")]
        public PackRewardData Reward { get; private set; }
    }

    public class ConsumeTimePackResponseData
    {
        public ConsumeTimePackResponseData()
        {
        }

        [JsonProperty(PropertyName = "reward")]
        public PackRewardData Reward { get; private set; }

        [JsonProperty(PropertyName = "timePackRewardAvailableDate")]
        public long TimePackRewardAvailableDate { get; private set; }
    }

    public class RedeemCodeResponseData
    {
        public RedeemCodeResponseData()
        {
        }

        [JsonProperty(PropertyName = "reward")]
        public PackRewardData Reward { get; private set; }
    }

    #endregion
}
