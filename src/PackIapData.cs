/*
 * Maps one JSON pack entry to its pack type and its hard currency price.
 */
using Newtonsoft.Json;

public class PackIapData
{
    [JsonProperty(PropertyName = "type")]
    public PackType Type { get; private set; }

    [JsonProperty(PropertyName = "hardCurrencyPrice")]
    public int HardCurrencyPrice { get; private set; }
}
