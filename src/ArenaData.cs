using Newtonsoft.Json;

/// <summary>
/// The level a player needs to play in an arena, and the coins a match there costs.
/// </summary>
public class ArenaData
{
    [JsonProperty(PropertyName = "minLevel")]
    public int MinLevel { get; private set; }

    [JsonProperty(PropertyName = "entryFee")]
    public int EntryFee { get; private set; }
}
