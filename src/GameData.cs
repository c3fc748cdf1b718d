using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// The game configuration the server sends in INITIAL_DATA (GameDataJson): costs, timers,
/// arenas, daily rewards and store products, and the server's clock. Costs and experience are
/// tables indexed by level; a level past the end of a table uses its last entry. The default
/// configuration is Data/GameData.json.
/// </summary>
public class GameData
{
    /// <summary>
    /// Server time minus device time, in milliseconds, taken when serverTime is read.
    /// </summary>
    private long serverClockOffset;

    /// <summary>
    /// The server's clock (Unix milliseconds) when it sent this configuration.
    /// </summary>
    [JsonProperty(PropertyName = "serverTime")]
    private long ServerTime
    {
        get { return GetCurrentServerTimeInMilliseconds(); }
        set { serverClockOffset = value - TimeUtils.GetEpochTime(); }
    }

    [JsonProperty(PropertyName = "turnDuration")]
    public float TurnDuration { get; private set; }

    [JsonProperty(PropertyName = "quickTurnDuration")]
    public float QuickTurnDuration { get; private set; }

    [JsonProperty(PropertyName = "aiEmoteProbability")]
    public float AiEmoteProbability { get; private set; }

    [JsonProperty(PropertyName = "timePackWaitTimeInSeconds")]
    public int TimePackWaitTimeInSeconds { get; private set; }

    [JsonProperty(PropertyName = "goalPackWaitTimeInSeconds")]
    public int GoalPackWaitTimeInSeconds { get; private set; }

    [JsonProperty(PropertyName = "videoAdSoftCurrencyReward")]
    public int VideoAdSoftCurrencyReward { get; private set; }

    [JsonProperty(PropertyName = "lossesToShowKitPromo")]
    public int LossesToShowKitPromo { get; private set; }

    [JsonProperty(PropertyName = "hoursToShowKitPromo")]
    public int HoursToShowKitPromo { get; private set; }

    [JsonProperty(PropertyName = "redeemCodeEnabledAndroid")]
    public bool RedeemCodeEnabledAndroid { get; private set; }

    [JsonProperty(PropertyName = "redeemCodeEnabledIOS")]
    public bool RedeemCodeEnabledIOS { get; private set; }

    [JsonProperty(PropertyName = "shopUnlocked")]
    public bool ShopUnlocked { get; private set; }

    /// <summary>
    /// Cards of its type a common card needs to reach level i.
    /// </summary>
    [JsonProperty(PropertyName = "upgradeCardCosts", ObjectCreationHandling = ObjectCreationHandling.Replace)]
    private List<int> UpgradeCardCosts { get; set; }

    /// <summary>
    /// Coins a common card costs to reach level i.
    /// </summary>
    [JsonProperty(PropertyName = "upgradeSoftCurrencyCosts", ObjectCreationHandling = ObjectCreationHandling.Replace)]
    private List<int> UpgradeSoftCurrencyCosts { get; set; }

    /// <summary>
    /// Experience a user at level i needs to pass to level i + 1.
    /// </summary>
    [JsonProperty(PropertyName = "experienceRequirements", ObjectCreationHandling = ObjectCreationHandling.Replace)]
    private List<int> ExperienceRequirements { get; set; }

    [JsonProperty(PropertyName = "cardDatas", ObjectCreationHandling = ObjectCreationHandling.Replace)]
    public Dictionary<CardType, CardData> CardDatas { get; private set; }

    [JsonProperty(PropertyName = "arenaDatas", ObjectCreationHandling = ObjectCreationHandling.Replace)]
    public Dictionary<ArenaType, ArenaData> ArenaDatas { get; private set; }

    /// <summary>
    /// The rewards of the daily reward week, by day (1 to 7).
    /// </summary>
    [JsonProperty(PropertyName = "dailyRewards", ObjectCreationHandling = ObjectCreationHandling.Replace)]
    public Dictionary<int, DailyRewardData> DailyRewards { get; private set; }

    [JsonProperty(PropertyName = "hardIapDatas", ObjectCreationHandling = ObjectCreationHandling.Replace)]
    public Dictionary<HardCurrencyIapType, HardCurrencyIapData> HardIapDatas { get; private set; }

    [JsonProperty(PropertyName = "starterKitIapData", ObjectCreationHandling = ObjectCreationHandling.Replace)]
    public KitIapData StarterKitIapData { get; private set; }

    [JsonProperty(PropertyName = "proKitIapData", ObjectCreationHandling = ObjectCreationHandling.Replace)]
    public KitIapData ProKitIapData { get; private set; }

    /// <summary>
    /// The server's clock now (Unix milliseconds): the device clock moved by the difference
    /// seen when the configuration arrived. Without serverTime it is the device clock.
    /// </summary>
    public long GetCurrentServerTimeInMilliseconds()
    {
        return TimeUtils.GetEpochTime() + serverClockOffset;
    }

    public int GetUpgradeCardCost(int level)
    {
        return GetForLevel(UpgradeCardCosts, level);
    }

    public int GetUpgradeSoftCurrencyCost(int level)
    {
        return GetForLevel(UpgradeSoftCurrencyCosts, level);
    }

    public int GetUserExperienceRequirementToPass(int level)
    {
        // Never 0: views divide by it.
        return Math.Max(1, GetForLevel(ExperienceRequirements, level));
    }

    /// <summary>
    /// Whether reaching the level unlocks an arena (its MinLevel equals the level), and which.
    /// </summary>
    public bool GetArenaUnlockedAtLevel(int level, out ArenaType arena)
    {
        foreach (ArenaType type in Enum.GetValues(typeof(ArenaType)))
        {
            ArenaData data;
            if (ArenaDatas != null && ArenaDatas.TryGetValue(type, out data) && data != null && data.MinLevel == level)
            {
                arena = type;
                return true;
            }
        }

        arena = default(ArenaType);
        return false;
    }

    private static int GetForLevel(List<int> table, int level)
    {
        if (table == null || table.Count == 0)
        {
            return 0;
        }
        return table[Math.Max(0, Math.Min(level, table.Count - 1))];
    }
}
