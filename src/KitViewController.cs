/*
 * Promo popup for a kit, with static checks the home menu uses to decide whether to show the
 * starter or pro kit. Both checks skip kits already bought and fall back to a shared rule based on
 * losses and on hours since the last showing. The checks and Open record their state in
 * PersistentData, so calling a check can itself use up a showing.
 */
using System;
using System.Collections.Generic;
using Phantom;
using UnityEngine;
using UnityEngine.UI;

// Popup for Starter Kit (shown from the 2nd day on) or Pro Kit (shown after losses or after some hours have passed)
public class KitViewController : Panel 
{
    public MenuViewController menuViewController;
    public KitIapType kitIapType;
    private bool processingReward;

    /// <summary>
    /// Set on each Open and read by the hours rule.
    /// </summary>
    public const string LAST_PROMO_KIT_SHOWN_TIME = "LAST_PROMO_KIT_SHOWN_TIME";
    public const string HAS_SHOWN_KIT_ON_SECOND_DAY = "HAS_SHOWN_KIT_ON_SECOND_DAY";
    /// <summary>
    /// Loss count at the last loss-triggered showing.
    /// </summary>
    public const string LOSS_COUNT_WHEN_SHOWN = "LOSS_COUNT_WHEN_SHOWN";

    public static bool ShouldShowStarterKitPromo()
    {
        if (HasBoughtKit(KitIapType.STARTER))
        {
            return false;
        }
        
        // show once when the 2nd day is reached
        long firstSessionTime = PersistentData.GetLong("FIRST_SESSION_TIME", 0);
            
        bool hasShownKitOnSecondDay = PersistentData.HasKey(HAS_SHOWN_KIT_ON_SECOND_DAY);
        // One time only: once more than 24 hours (86400000 ms) have passed since the first
        // session, the flag is saved and true is returned.
        if (!hasShownKitOnSecondDay &&
            Singleton<InformationController>.Instance.GameData.GetCurrentServerTimeInMilliseconds() - firstSessionTime >
            86400000L)
        {
            PersistentData.SetInt(HAS_SHOWN_KIT_ON_SECOND_DAY, 1);
            PersistentData.Save();
            return true;
        }
        
        return ShouldShowKitPromo();
    }

    private static bool HasBoughtKit(KitIapType kitIapType)
    {
        List<KitPurchaseInfo> kitPurchaseInfosl = Singleton<InformationController>.Instance.UserInfo.kitPurchaseInfoList;
        foreach (KitPurchaseInfo kitPurchaseInfo in kitPurchaseInfosl)
        {
            if (kitPurchaseInfo.kitIapType == kitIapType)
            {
                return true;
            }
        }
        return false;
    }

    private static bool ShouldShowKitPromo()
    {
        // has lost a game since last kit was shown
        int currentLosses = Singleton<InformationController>.Instance.UserInfo.statsInfo.losses;
        // Triggers when losses have changed since the last record and are a multiple of
        // LossesToShowKitPromo. With that setting at 3, reaching 6 losses after a recorded 3 shows
        // the kit and records 6. Zero losses against the default 0 never trigger.
        if (PersistentData.GetInt(LOSS_COUNT_WHEN_SHOWN, 0) != currentLosses &&
            Singleton<InformationController>.Instance.UserInfo.statsInfo.losses %
            Singleton<InformationController>.Instance.GameData.LossesToShowKitPromo == 0)
        {
            PersistentData.SetInt(LOSS_COUNT_WHEN_SHOWN, currentLosses);
            PersistentData.Save();
            return true;
        }
        
                
        // maximum amount of hours passed since last kit was shown
        long now = Singleton<InformationController>.Instance.GameData.GetCurrentServerTimeInMilliseconds();
        long lastKitTimestamp = PersistentData.GetLong(LAST_PROMO_KIT_SHOWN_TIME, 0);
        // Needs a recorded showing. With HoursToShowKitPromo 12, this returns true from 43,200,000
        // ms after the last Open. Nothing is written here, so the timer restarts only when Open
        // runs.
        if (lastKitTimestamp != 0 &&
            now - lastKitTimestamp >=
            (Singleton<InformationController>.Instance.GameData.HoursToShowKitPromo * 60 * 60 * 1000))
        {
            return true;
        }

        return false;
    }

    public static bool ShouldShowProKitPromo()
    {
        if (HasBoughtKit(KitIapType.PRO))
        {
            return false;
        }
        
        // Can only be shown at level 6 or higher
        if (Singleton<InformationController>.Instance.UserInfo.statsInfo.level.Value < 6)
        {
            return false;
        }
        
        return ShouldShowKitPromo();
    }

    private void SetupUi(StatsInfo statsInfo)
    {
    }

    public override void Open()
    {
        base.Open();
        
        long now = Singleton<InformationController>.Instance.GameData.GetCurrentServerTimeInMilliseconds();
        // Restarts the hours rule from this showing.
        PersistentData.SetLong(LAST_PROMO_KIT_SHOWN_TIME, now);
        PersistentData.Save();

        Dictionary<string, object> analyticsData = new Dictionary<string, object>();
        // Logs the kit type, lowercased, under KitPromoShown.
        analyticsData.Add("Type", kitIapType.ToString().ToLower());
        AnalyticsManager.LogEvent("KitPromoShown", analyticsData);
        
        SetupUi(Singleton<InformationController>.Instance.UserInfo.statsInfo);
    }

    public override void Close()
    {
        if (processingReward)
        {
            return;
        }
        base.Close();
    }
}
