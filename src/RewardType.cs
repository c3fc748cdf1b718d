/// <summary>
/// Kinds of daily reward.
/// </summary>
public enum RewardType
{
    GOLD,
    TROPHIES,
    FAN_BOOST
}
