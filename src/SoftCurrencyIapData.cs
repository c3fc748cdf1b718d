/*
 * Maps a JSON offer pairing a soft currency reward with a hard currency price.
 */
using Newtonsoft.Json;

public class SoftCurrencyIapData
{
    [JsonProperty(PropertyName = "type")]
    public SoftCurrencyIapType Type { get; private set; }

    [JsonProperty(PropertyName = "softCurrencyReward")]
    public int SoftCurrencyReward { get; private set; }

    [JsonProperty(PropertyName = "hardCurrencyPrice")]
    public int HardCurrencyPrice { get; private set; }

    /// <summary>
    /// Each call builds a new SOFT_PACK_1 offer giving 100 soft currency for 10 hard; the
    /// initializer can use the private setters because it runs inside the class.
    /// </summary>
    public static SoftCurrencyIapData GetTestData() => new SoftCurrencyIapData
    {
        Type = SoftCurrencyIapType.SOFT_PACK_1,
        SoftCurrencyReward = 100,
        HardCurrencyPrice = 10
    };
}
