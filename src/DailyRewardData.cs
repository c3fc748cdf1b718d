using Newtonsoft.Json;

/// <summary>
/// The reward of one day of the daily reward week: coins (GOLD), trophies, or days of fan boost.
/// </summary>
public class DailyRewardData
{
    [JsonProperty(PropertyName = "type")]
    public RewardType Type { get; private set; }

    [JsonProperty(PropertyName = "amount")]
    public int Amount { get; private set; }
}
