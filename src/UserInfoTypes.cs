/*
 * Holds the user's account, card, purchase and stats records as the client keeps them, with
 * observable fields (ObservableInt, ObservableLong, ObservableString, ObsCollection) for the
 * values the UI follows. StatsInfo.Set refreshes stats by writing new values into the observables
 * this instance already holds, so anything bound to them stays bound, and then raises
 * onStatsInfoChanged once. CardInfo.IsUpgradable reads its cost table from the live
 * InformationController's GameData, so it needs that singleton to be present.
 */
using System.Collections.Generic;
using UnityEngine;

public class AccountInfo
{
    public long userId;
    public string facebooId;
    public string googlePlayId;
    public string gameCenterId;

    public ObservableString alias = new ObservableString();
    public ObservableInt pictureId = new ObservableInt();
}
public class CardInfo
{
    public int level;
    public int cards;

    /// <summary>
    /// Compares owned copies with the cost of the next level. For example, at level 3 with 10 cards
    /// and a level-4 cost of 8, it is true. With no InformationController in the scene, Instance is
    /// null and this throws.
    /// </summary>
    public bool IsUpgradable
    {
        get
        {
            return cards >= Singleton<InformationController>.Instance.GameData.GetUpgradeCardCost(level + 1);
        }
    }
}
public class ExperienceBoostPurchaseInfo
{
    public ExperienceIapType experienceIapType;
    public long purchaseDate;
    public long expirationDate;
}
public class HardCurrencyPurchaseInfo
{
    public HardCurrencyIapType hardCurrencyIapType;
    public long purchaseDate;
    public string receipt;
}

public partial class KitPurchaseInfo
{
    public KitIapType kitIapType;
    public long purchaseDate;
    public string receipt;

    /// <summary>
    /// Kits are created when the user starts a purchase. The purchase is executed 
    /// afterwards and new transactions (purchase results) are not generated when 
    /// application is loaded afterwards, so we must store purchases as they complete.  
    /// </summary>
    public KitPurchaseInfo(KitIapType kitIapType)
    {
        this.kitIapType = kitIapType;
    }
}

public class SoftCurrencyPurchaseInfo
{
    public SoftCurrencyIapType softCurrencyIapType;
    public long purchaseDate;
}

public class StatsInfo
{
    public ObservableInt level;
    public ObservableInt levelExperience;
    public ObservableInt totalExperience;

    public ObservableLong xpBoostEndTime;

    public ObservableInt softCurrency;

    public ObservableInt hardCurrency;

    public int wins;
    public int losses;
    public int ties;

    public ObsCollection<PackType> rewards;

    public int lastRedeemedDailyReward;
    public long firstDailyRewardDate;

    public ObservableLong timePackRewardAvailableDate;

    public int goalsScored;
    public long goalPackAvailableDate;

    public OnStatsInfoChangedEvent onStatsInfoChanged = new OnStatsInfoChangedEvent();

    /// <summary>
    /// Copies value by value instead of swapping objects, so existing subscribers keep working.
    /// level, experience, boost time, currencies and rewards must already be non-null here, because
    /// these fields have no initializer.
    /// </summary>
    public void Set(StatsInfo statsInfo)
    {
        level.Value = statsInfo.level.Value;
        totalExperience.Value = statsInfo.totalExperience.Value;
        levelExperience.Value = statsInfo.levelExperience.Value;

        xpBoostEndTime.Value = statsInfo.xpBoostEndTime.Value;

        softCurrency.Value = statsInfo.softCurrency.Value;

        hardCurrency.Value = statsInfo.hardCurrency.Value;

        wins = statsInfo.wins;
        losses = statsInfo.losses;
        ties = statsInfo.ties;

        // Clearing and refilling keeps the same collection object and the source's order of
        // rewards.
        rewards.Clear();
        rewards.AddRange(statsInfo.rewards);

        lastRedeemedDailyReward = statsInfo.lastRedeemedDailyReward;
        firstDailyRewardDate = statsInfo.firstDailyRewardDate;
        goalsScored = statsInfo.goalsScored;
        goalPackAvailableDate = statsInfo.goalPackAvailableDate;

        // Raised only after every copied field is in place, so listeners see one consistent set of
        // stats.
        onStatsInfoChanged.Invoke(this);
    }

    public class OnStatsInfoChangedEvent : UnityEngine.Events.UnityEvent<StatsInfo> { };
}
