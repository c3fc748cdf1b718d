using Newtonsoft.Json;

/// <summary>
/// Power range of the cards of a common type at level 1; each level above adds one to both ends.
/// </summary>
public class CardData
{
    [JsonProperty(PropertyName = "minPower")]
    public int MinPower { get; private set; }

    [JsonProperty(PropertyName = "maxPower")]
    public int MaxPower { get; private set; }
}
