/*
 * Describes one pack reward filled from JSON: a reward id, the pack type, common cards keyed by
 * card type, a list of special cards, and coin, trophy and fan boost day amounts.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

public class PackRewardData
{
    [JsonProperty(PropertyName = "rewardId")]
    public int RewardId { get; private set; }

    [JsonProperty(PropertyName = "packType")]
    public PackType PackType { get; private set; }

    /// <summary>
    /// Each card type maps to an integer taken straight from the JSON object.
    /// </summary>
    [JsonProperty(PropertyName = "commonCardReward")]
    public Dictionary<CardType, int> CommonCardReward { get; private set; }

    [JsonProperty(PropertyName = "specialCardsReward")]
    public List<CardType> SpecialCardsReward { get; private set; }

    [JsonProperty(PropertyName = "coins")]
    public int Coins { get; private set; }

    [JsonProperty(PropertyName = "trophies")]
    public int Trophies { get; private set; }

    [JsonProperty(PropertyName = "daysOfFanBoost")]
    public int DaysOfFanBoost { get; private set; }
}
