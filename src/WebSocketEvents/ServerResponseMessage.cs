using Newtonsoft.Json;

namespace WebSocketEvents
{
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
