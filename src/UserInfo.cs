/*
 * Holds one player's profile data (cards by type, account, stats, purchase lists and a
 * special-card deck) and derives UI state from it. Some flags are kept outside the object in
 * PersistentData under the key constants below, and each setter here calls Save right after
 * writing. The daily-reward, time-pack and goal-pack checks compare the server clock from
 * InformationController's GameData against dates in statsInfo. Several of them read the UserInfo
 * that InformationController holds rather than this instance. After deserialization a hook turns a
 * tutorial left at FINISHING_ANIMATIONS into FINISHED.
 */
using System.Runtime.Serialization;

public class UserInfo
{
    /// <summary>
    /// Keyed by card type. A key may map to null, as the test data does for FOUL, OFF_SIDE and
    /// SUPER_DEFENSA, so a reader must check the value before using it.
    /// </summary>
    public ObsDictionary<CardType, CardInfo> cardInfos;
    public AccountInfo accountInfo;
    public StatsInfo statsInfo;
    public ObsCollection<SoftCurrencyPurchaseInfo> softCurrencyPurchaseInfoList;
    public ObsCollection<HardCurrencyPurchaseInfo> hardCurrencyPurchaseInfoList;
    public ObsCollection<ExperienceBoostPurchaseInfo> experienceBoostPurchaseInfoList;
    public ObsCollection<KitPurchaseInfo> kitPurchaseInfoList;
    public ObsCollection<CardType> specialCardsDeck;
    /// <summary>
    /// Keys into PersistentData. For HAS_NEW_CARDS only the key's presence is read.
    /// </summary>
    public const string TUTORIAL_STEP = "TUTORIAL_STEP";
    public const string FIRST_SESSION_TIME = "FIRST_SESSION_TIME";
    public const string HAS_NEW_CARDS = "HAS_NEW_CARDS";
    public const string ARENA_NOTIFICATION_LAST_LEVEL = "ARENA_NOTIFICATION_LAST_LEVEL";

    public TutorialStep TutorialStep
    {
        get
        {
            // With no stored step, the step is inferred. It is INTRODUCTION only for a player with
            // zero total experience who still has at least one pending reward, and FINISHED
            // otherwise. Example: 0 XP with 1 reward gives INTRODUCTION, while 0 XP with no
            // rewards, or 10 XP, gives FINISHED.
            if (!PersistentData.HasKey(TUTORIAL_STEP))
            {
                return (statsInfo.totalExperience.Value == 0 && statsInfo.rewards.Count > 0) ? TutorialStep.INTRODUCTION : TutorialStep.FINISHED;
            }
            // Stored as the enum's int value. The 0 default is not reached here, because the key
            // was checked above.
            return (TutorialStep)PersistentData.GetInt(TUTORIAL_STEP, 0);
        }

        set
        {
            // The write is followed at once by Save, the same pattern HasNewCards uses.
            PersistentData.SetInt(TUTORIAL_STEP, (int)value);
            PersistentData.Save();
        }
    }

    public bool HasNewCards
    {
        get
        {
            // The flag is the key's presence, not its stored value, so any stored number reads as
            // true.
            return PersistentData.HasKey(HAS_NEW_CARDS);
        }

        set
        {
            // True stores the key and false deletes it. Each branch saves straight after.
            if (value)
            {
                PersistentData.SetInt(HAS_NEW_CARDS, 1);
                PersistentData.Save();
            }
            else
            {
                PersistentData.DeleteKey(HAS_NEW_CARDS);
                PersistentData.Save();
            }
        }
    }

    public bool HasRewardToConsume
    {
        get
        {
            // True while statsInfo holds at least one reward. The same count feeds the tutorial
            // inference above.
            return statsInfo.rewards.Count > 0;
        }
    }

    public bool HasDailyRewardToRedeem
    {
        get
        {
            // CurrentDay and LostDailyRewardStreak come from the UserInfo that
            // InformationController holds. The last redeemed day comes from this instance's
            // statsInfo.
            var currentDailyReward = Singleton<InformationController>.Instance.UserInfo.CurrentDay;
            // A day is redeemable when it is past the last one redeemed. Example: with last
            // redeemed 3, current day 4 gives true and current day 3 gives false.
            var hasAlreadyBeenRedeemed = currentDailyReward <= statsInfo.lastRedeemedDailyReward;
            // A broken streak sends CurrentDay back to 1, which would compare as already redeemed,
            // so it is forced to redeemable here. Example: with last redeemed 5 and the streak
            // lost, day 1 still yields true.
            if (Singleton<InformationController>.Instance.UserInfo.LostDailyRewardStreak)
            {
                hasAlreadyBeenRedeemed = false;
            }
            return !hasAlreadyBeenRedeemed;
        }
    }

    public bool HasArenaNotification
    {
        get
        {
            // With no stored level, a notification shows only if GameData reports an arena
            // unlocked at the current level. The arena value itself is discarded.
            if (!PersistentData.HasKey(ARENA_NOTIFICATION_LAST_LEVEL))
            {
                ArenaType arena;
                return Singleton<InformationController>.Instance.GameData.GetArenaUnlockedAtLevel(statsInfo.level.Value, out arena);
            }
            else if (PersistentData.GetInt(ARENA_NOTIFICATION_LAST_LEVEL, 0) < statsInfo.level.Value)
            {
                // Reached when the stored level is below the current one. Example: stored 4 at
                // level 5 checks level 5, while stored 5 at level 5 falls through to false.
                // Nothing in this class writes this key.
                ArenaType arena;
                return Singleton<InformationController>.Instance.GameData.GetArenaUnlockedAtLevel(statsInfo.level.Value, out arena);
            }
            return false;
        }
    }

    public int CurrentDay
    {
        get
        {
            // Milliseconds since the first daily reward, measured on the server clock.
            var timeFromFirstDaily = Singleton<InformationController>.Instance.GameData.GetCurrentServerTimeInMilliseconds() - statsInfo.firstDailyRewardDate;
            var millisecondsInDay = TimeUtils.HoursToMilliseconds(24);
            // Whole days elapsed, truncated, plus one, so the first 24 hours count as day 1.
            // Example: 50 hours elapsed gives 2 whole days and so day 3.
            var timeRelativeToFirstDaily = (int)(timeFromFirstDaily / millisecondsInDay) + 1;

            // Skipping a day resets the count to 1. Example: with last redeemed 1, day 3 exceeds 2
            // and becomes 1.
            if (timeRelativeToFirstDaily > statsInfo.lastRedeemedDailyReward + 1)
            {
                timeRelativeToFirstDaily = 1;
            }
            else if (timeRelativeToFirstDaily > 7)
            {
                // Past day 7 the cycle restarts at 1 even when no day was skipped. Example: with
                // last redeemed 7, day 8 passes the check above (8 is not over 8) and wraps here.
                timeRelativeToFirstDaily = 1;
            }

            return timeRelativeToFirstDaily;
        }
    }

    public bool LostDailyRewardStreak
    {
        get
        {
            // Repeats CurrentDay's calculation, and the two must change together. True here marks
            // exactly the branches where CurrentDay resets to 1.
            var timeFromFirstDaily = Singleton<InformationController>.Instance.GameData.GetCurrentServerTimeInMilliseconds() - statsInfo.firstDailyRewardDate;
            var millisecondsInDay = TimeUtils.HoursToMilliseconds(24);
            var timeRelativeToFirstDaily = (int)(timeFromFirstDaily / millisecondsInDay) + 1;
            if (timeRelativeToFirstDaily > statsInfo.lastRedeemedDailyReward + 1)
            {
                return true;
            }
            else if (timeRelativeToFirstDaily > 7)
            {
                return true;
            }
            return false;
        }
    }

    public bool HasTimePackReward
    {
        get
        {
            // Multiplying seconds by 1000L gives milliseconds in long arithmetic. Example: 3600
            // seconds gives 3,600,000.
            var timePackWaitTime = Singleton<InformationController>.Instance.GameData.TimePackWaitTimeInSeconds * 1000L;
            // Available once that wait has passed since timePackRewardAvailableDate. That date is
            // read from the UserInfo InformationController holds, not from this instance.
            return Singleton<InformationController>.Instance.GameData.GetCurrentServerTimeInMilliseconds() - Singleton<InformationController>.Instance.UserInfo.statsInfo.timePackRewardAvailableDate.Value >= timePackWaitTime;
        }
    }

    public bool HasGoalPackReward
    {
        get
        {
            var goalPackWaitTime = Singleton<InformationController>.Instance.GameData.GoalPackWaitTimeInSeconds * 1000L;
            // Uses the same wait rule against goalPackAvailableDate and also needs at least 10
            // goals scored. Both conditions must hold.
            return Singleton<InformationController>.Instance.GameData.GetCurrentServerTimeInMilliseconds() - statsInfo.goalPackAvailableDate >= goalPackWaitTime && statsInfo.goalsScored >= 10;
        }
    }

    /// <summary>
    /// Builds a fixed sample profile: one account, level 1 stats, seven card types at level 3 with
    /// 5000 cards each, three types mapped to null, and a special deck holding FOUL. The purchase
    /// lists are not set and stay null.
    /// </summary>
    public static UserInfo GetTestData()
    {
        return new UserInfo
        {
            // Account Info
            accountInfo = new AccountInfo
            {
                userId = 1,
                alias = new ObservableString
                {
                    Value = "P1"
                },
                pictureId = new ObservableInt
                {
                    Value = 2
                }
            },

            // StatsInfo
            statsInfo = new StatsInfo
            {
                levelExperience = new ObservableInt
                {
                    Value = 10
                },
                totalExperience = new ObservableInt
                {
                    Value = 10
                },
                level = new ObservableInt
                {
                    Value = 1
                },
                softCurrency = new ObservableInt
                {
                    Value = 1000
                },
                hardCurrency = new ObservableInt
                {
                    Value = 5
                },
                wins = 10,
                losses = 13,
                ties = 4,
                xpBoostEndTime = new ObservableLong
                {
                    Value = 0
                }
            },

            // Card Info
            cardInfos = new ObsDictionary<CardType, CardInfo>
            {
                {
                    CardType.ATAJADA,
                    new CardInfo
                    {
                        level = 3,
                        cards = 5000
                    }
                },
                {
                    CardType.PASE,
                    new CardInfo
                    {
                        level = 3,
                        cards = 5000
                    }
                },
                {
                    CardType.TIRO_AL_ARCO,
                    new CardInfo
                    {
                        level = 3,
                        cards = 5000
                    }
                },
                {
                    CardType.INTERCEPTA,
                    new CardInfo
                    {
                        level = 3,
                        cards = 5000
                    }
                },
                {
                    CardType.JOKER,
                    new CardInfo
                    {
                        level = 3,
                        cards = 5000
                    }
                },
                {
                    CardType.BARRIDA,
                    new CardInfo
                    {
                        level = 3,
                        cards = 5000
                    }
                },
                {
                    CardType.GAMBETA,
                    new CardInfo
                    {
                        level = 3,
                        cards = 5000
                    }
                },
                {
                    CardType.FOUL,
                    null
                },
                {
                    CardType.OFF_SIDE,
                    null
                },
                {
                    CardType.SUPER_DEFENSA,
                    null
                }
            },

            specialCardsDeck = new ObsCollection<CardType>()
            {
                CardType.FOUL
            }
        };
    }

    /// <summary>
    /// Runs after deserialization has filled the fields, so the TutorialStep getter can read
    /// statsInfo when no key is stored.
    /// </summary>
    [OnDeserialized]
    internal void OnDeserializedMethod(StreamingContext context)
    {
        if (TutorialStep == TutorialStep.FINISHING_ANIMATIONS)
        {
            // Writing through the property stores FINISHED in PersistentData and saves it.
            TutorialStep = TutorialStep.FINISHED;
        }
    }
}
