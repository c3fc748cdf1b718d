/*
 * Holds one hard currency product read from JSON: its type, the hard currency it grants and its
 * two store ids; Newtonsoft fills the private setters through these property names.
 */
using Newtonsoft.Json;

public class HardCurrencyIapData
{
    [JsonProperty(PropertyName = "type")]
    public HardCurrencyIapType Type { get; private set; }

    [JsonProperty(PropertyName = "hardCurrencyReward")]
    public int HardCurrencyReward { get; private set; }

    [JsonProperty(PropertyName = "googlePlayStoreId")]
    public string GooglePlayStoreId { get; private set; }

    [JsonProperty(PropertyName = "iTunesStoreId")]
    public string ITunesStoreId { get; private set; }
}
