/*
 * Holds one kit purchase read from JSON by Json.NET: its kit type, soft and hard currency amounts,
 * fan boost days, the pack types it grants and its Google Play and iTunes product ids.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

public class KitIapData
{
    /// <summary>
    /// JsonProperty lets Json.NET fill these private setters, so values come from deserialization
    /// and other code can only read them.
    /// </summary>
    [JsonProperty(PropertyName = "type")]
    public KitIapType Type { get; private set; }

    [JsonProperty(PropertyName = "softCurrency")]
    public int SoftCurrency { get; private set; }

    [JsonProperty(PropertyName = "hardCurrency")]
    public int HardCurrency { get; private set; }

    [JsonProperty(PropertyName = "daysOfFanBoost")]
    public int DaysOfFanBoost { get; private set; }

    [JsonProperty(PropertyName = "packRewardTypes")]
    public List<PackType> packRewardTypes { get; private set; }

    [JsonProperty(PropertyName = "googlePlayStoreId")]
    public string GooglePlayStoreId { get; private set; }

    [JsonProperty(PropertyName = "iTunesStoreId")]
    public string ITunesStoreId { get; private set; }
}
