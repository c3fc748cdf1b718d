/*
 * Each test seeds a returning player's account through StartGame, which merges the test's stats
 * into a base account, stores it with SeedAccount and launches the game until a chosen screen is
 * up. The test then clicks menu buttons, waits with Until for the client to react, and checks the
 * result twice: in the client model (User.statsInfo) and in the account the backend stored
 * (Stored, StoredStats). AssertSameAsStored compares coins, trophies and cards across both sides,
 * and OpenPacks drives the pack reward screen through LiveBook. ResetStore runs after each test so
 * every test starts with StandInStore.Paid false.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Object = UnityEngine.Object;

/// <summary>
/// Packs, daily rewards, the shop, kits, purchases and ads, from the home or shop screen against the
/// stand-in backend run as its own process; each result is checked on both sides (the client's
/// model and the account the server stored).
/// </summary>
public class EconomyTests : BackendTest
{
    /// <summary>
    /// Frame cap given to every test attribute: 60 * 90 = 5400 frames, about 90 seconds at 60
    /// frames per second.
    /// </summary>
    private const int MaxFrames = 60 * 90;
    /// <summary>
    /// One hour in milliseconds (3,600,000), because every date here is a millisecond timestamp
    /// compared with now.
    /// </summary>
    private const long Hour = 3600L * 1000;

    /// <summary>
    /// Expression-bodied, so it is evaluated again on each access and the assertions after a server
    /// call read StoredAccount at that moment.
    /// </summary>
    private JObject Stored => (JObject)StoredAccount["userInfo"];
    private JObject StoredStats => (JObject)Stored["statsInfo"];

    /// <summary>The waits here count unscaled time.</summary>
    protected override float Clock => Time.unscaledTime;

    /// <summary>NUnit runs it before BackendTest.TearDown.</summary>
    [TearDown]
    public void ResetStore()
    {
        // Without this, a test that sets Paid true would leave the next test's first purchase
        // paid, and the unpaid check in the hard-currency test depends on that default.
        UnityEngine.Purchasing.StandInStore.Paid = false;
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator TimePackOpensFromHomeAndSchedulesTheReadyNotifications()
    {
        // One time pack takes 4 hours: 14400 s, turned into milliseconds.
        long wait = 14400 * 1000L;
        // The clock started 1.5 waits (6 hours) ago, so one pack is full and the second is
        // halfway, which the next assertion checks on the home screen.
        yield return StartGame(new JObject { ["timePackRewardAvailableDate"] = now - wait * 3 / 2 });
        var home = Menu.homeViewController;
        Assert.IsTrue(home.timePackAvailableGo.activeSelf && home.packFilledGos[0].activeSelf && !home.packFilledGos[1].activeSelf, "one pack ready");
        // With one pack ready and the second not, only the notification for two packs is still
        // ahead.
        Assert.AreEqual(1, UTNotifications.Manager.Instance.Scheduled.Count, "only the two-packs notification");

        home.ButtonClick_TimePack();
        yield return OpenPacks(1);

        // The clock of the used pack is taken off: half a wait to the next one.
        Assert.AreEqual((long)StoredStats["timePackRewardAvailableDate"], User.statsInfo.timePackRewardAvailableDate.Value);
        // Opening takes one wait off the clock: now - 6h + 4h = now - 2h, checked to within 5
        // seconds.
        Assert.AreEqual(now - wait / 2, User.statsInfo.timePackRewardAvailableDate.Value, 5000);
        AssertSameAsStored();
        Assert.IsTrue(home.timePackNotAvailableGo.activeSelf, "the countdown");
        // The next pack is due in 4h - 2h = 2 hours; the label shows 1h 59m because a little time
        // has already passed since the seed.
        Assert.AreEqual("1h 59m", home.timeForNewPackLabel.text);
        // Sorting by id fixes the order: the one-pack notice at about 2 hours, the two-packs
        // notice at about 6 hours, each within 0.05 h.
        var notices = UTNotifications.Manager.Instance.Scheduled.OrderBy(n => n.id).Select(n => (n.triggerTimeUtc - DateTime.UtcNow).TotalHours).ToArray();
        Assert.AreEqual(2, notices.Length);
        Assert.AreEqual(2, notices[0], 0.05);
        Assert.AreEqual(6, notices[1], 0.05);
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator GoalPackOpensOnceTenGoalsAreScoredAndRestartsItsCooldown()
    {
        // 43200 s is 12 hours; the cooldown ended one second before the seed, and 12 goals are
        // more than the 10 the pack needs.
        yield return StartGame(new JObject { ["goalsScored"] = 12, ["goalPackAvailableDate"] = now - 43200 * 1000L - 1000 });
        var home = Menu.homeViewController;
        Assert.IsTrue(home.goalPackReadyToOpenGo.activeSelf, "the goal pack ready");

        home.ButtonClick_GoalPack();
        yield return OpenPacks(1);

        // The pack consumes 10 goals: 12 - 10 = 2 are left, on both sides.
        Assert.AreEqual(2, (int)StoredStats["goalsScored"]);
        Assert.AreEqual(2, User.statsInfo.goalsScored);
        Assert.AreEqual((long)StoredStats["goalPackAvailableDate"], User.statsInfo.goalPackAvailableDate);
        // The cooldown restarts from the moment of opening, within 30 seconds of now.
        Assert.AreEqual(now, User.statsInfo.goalPackAvailableDate, 30000);
        AssertSameAsStored();
        Assert.IsTrue(home.goalPackNotAvailableGo.activeSelf && !home.goalPackReadyToOpenGo.activeSelf, "the cooldown");
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator QueuedRewardPacksOpenOneAfterAnotherWithFanBoostAndTheCardsBubble()
    {
        // StartGame returns as soon as the first pack's book is interactable, since queued rewards
        // open the reward screen instead of home.
        yield return StartGame(new JObject { ["rewards"] = new JArray("PLATINUM_SHOP", "SILVER_SHOP") }, () => LiveBook != null);
        Assert.IsFalse(HomeOpen);

        yield return OpenPacks(2);

        CollectionAssert.IsEmpty(StoredStats["rewards"]);
        CollectionAssert.IsEmpty(User.statsInfo.rewards);
        AssertSameAsStored();
        // The platinum shop pack gives a day of fan boost; every common card is upgradable now.
        Assert.AreEqual((long)StoredStats["xpBoostEndTime"], User.statsInfo.xpBoostEndTime.Value, 30000);
        // Fan boost of 24 hours from now, within 30 seconds.
        Assert.AreEqual(now + 24 * Hour, User.statsInfo.xpBoostEndTime.Value, 30000);
        Assert.IsTrue(User.HasNewCards && Menu.footerViewController.cardsBubble.activeSelf, "the cards bubble");
    }

    /// <summary>
    /// The next pack's book is flipped before the server has answered for that pack: it waits for its own
    /// rewards instead of showing the previous pack's again.
    /// </summary>
    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator ChainedPackFlippedBeforeTheServerAnswersShowsItsOwnRewards()
    {
        yield return StartGame(new JObject { ["rewards"] = new JArray("PLATINUM_SHOP", "SILVER_SHOP") }, () => LiveBook != null);
        var pack = Menu.packRewardViewController;
        var book = LiveBook;
        book.Flip();
        // The first book is gone and the server has taken one of the two rewards before the
        // backend is paused.
        yield return Until(() => book == null && User.statsInfo.rewards.Count == 1, "the first pack");
        // The second pack asks a server that does not answer yet.
        backend.Pause(true);
        // Skip is tapped every wait step so the reveal of the first pack ends and the second book
        // comes up.
        yield return Until(() => LiveBook != null, "the second pack's book", each: pack.ButtonClick_Skip);
        book = LiveBook;
        book.Flip();
        yield return Until(() => book == null, "the second book to open");
        // Clock counts unscaled time, so this is half a real second of skipping while the server
        // still holds the answer.
        float resume = Clock + 0.5f;
        yield return Until(() => Clock > resume, "half a second", each: pack.ButtonClick_Skip);
        backend.Pause(false);
        yield return Until(() => HomeOpen, "the home screen", each: pack.ButtonClick_Skip);

        // Exactly two consume calls, one for each pack, after both packs are open.
        Assert.AreEqual(2, backend.Logged("CONSUME_PACK"));
        CollectionAssert.IsEmpty(User.statsInfo.rewards);
        AssertSameAsStored();
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator ArenaNotificationThenTheDailyRewardOfTheStreakIsCollected()
    {
        // The stored level is one below the account's level 5, which is what opens the arena
        // notification; afterwards the key holds 5.
        PlayerPrefs.SetInt("ARENA_NOTIFICATION_LAST_LEVEL", 4);
        // The streak began 49 hours ago and day 2 was the last taken, so day 3 is offered.
        long first = now - 48 * Hour - Hour;
        yield return StartGame(new JObject { ["level"] = 5, ["lastRedeemedDailyReward"] = 2, ["firstDailyRewardDate"] = first }, () => IsOpen(Menu.arenaNotificationViewController));
        Assert.AreEqual(5, PlayerPrefs.GetInt("ARENA_NOTIFICATION_LAST_LEVEL"));

        Menu.arenaNotificationViewController.Close();
        var daily = Menu.dailyRewardViewController;
        yield return Until(() => IsOpen(daily), "the daily reward");
        Assert.IsTrue(daily.collectButton.gameObject.activeSelf);

        // Day 3 of the streak: 5 trophies.
        daily.ButtonClick_Collect();
        yield return Until(() => !IsOpen(daily), "the daily reward to close");
        Assert.AreEqual(3, (int)StoredStats["lastRedeemedDailyReward"]);
        Assert.AreEqual(3, User.statsInfo.lastRedeemedDailyReward);
        Assert.AreEqual(first, User.statsInfo.firstDailyRewardDate);
        // 7 trophies + 5 for day 3 = 12, and the streak's start date is kept.
        Assert.AreEqual(12, User.statsInfo.hardCurrency.Value);
        AssertSameAsStored();
    }

    /// <summary>A daily reward of no trophies is collected too: the reward closes with nothing to fly.</summary>
    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator DailyRewardOfNoTrophiesIsCollected()
    {
        // GameData.json is changed before launch so that day 3 gives 0 trophies.
        ChangeDataFile("GameData.json", game => game["dailyRewards"]["3"]["amount"] = 0);
        yield return StartGame(new JObject { ["lastRedeemedDailyReward"] = 2, ["firstDailyRewardDate"] = now - 49 * Hour }, () => IsOpen(Menu.dailyRewardViewController));

        Menu.dailyRewardViewController.ButtonClick_Collect();
        yield return Until(() => !IsOpen(Menu.dailyRewardViewController), "the daily reward to close");
        Assert.AreEqual(3, User.statsInfo.lastRedeemedDailyReward);
        // Trophies stay at the base 7 while the day is still counted as taken.
        Assert.AreEqual(7, User.statsInfo.hardCurrency.Value);
        AssertSameAsStored();
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator DailyRewardThatTheServerDoesNotGrantShowsTheErrorAndStaysToCollect()
    {
        // A day skipped: the streak is lost and day 1 is offered again.
        yield return StartGame(new JObject { ["lastRedeemedDailyReward"] = 3, ["firstDailyRewardDate"] = now - 96 * Hour }, () => IsOpen(Menu.dailyRewardViewController));
        var daily = Menu.dailyRewardViewController;
        // Last taken was day 3 and the streak began 96 hours ago, so the client offers day 1
        // again.
        Assert.AreEqual(1, User.CurrentDay);
        // The raw account file is kept to prove below that the failed collect stored nothing.
        string stored = File.ReadAllText(AccountFile);

        backend.Stop();
        daily.ButtonClick_Collect();
        yield return Until(() => AlertShows(LocKey.DAILY_REWARD_CONSUME_ERROR), "the error");
        Assert.IsTrue(IsOpen(daily) && daily.collectButton.gameObject.activeSelf);
        Assert.AreEqual(3, User.statsInfo.lastRedeemedDailyReward);
        Assert.AreEqual(stored, File.ReadAllText(AccountFile));
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator ShopIsRefusedWhileTheStoreIsNotInitialized()
    {
        yield return StartGame(new JObject());
        // Reports a store initialization failure with a default reason, so the shop section is
        // refused.
        Singleton<PurchaseManager>.Instance.OnInitializeFailed(default);

        Menu.footerViewController.OpenSection(FooterSection.SHOP);

        yield return Until(() => AlertShows(LocKey.STORE_INITIALIZATION_FAILED), "the alert");
        Assert.IsFalse(IsOpen(Menu.shopViewController));
        Assert.IsTrue(HomeOpen);
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator HardCurrencyIsGrantedOnlyForAPaidPurchaseTheServerValidated()
    {
        yield return StartGame(new JObject());
        Menu.footerViewController.OpenSection(FooterSection.SHOP);
        yield return Until(() => IsOpen(Menu.shopViewController), "the shop");

        // The billing stand-in answers unpaid: nothing changes.
        Singleton<PurchaseManager>.Instance.Buy(HardCurrencyIapType.HARD_PACK_1);
        // An unpaid purchase raises nothing to wait for, so the test lets 60 frames pass and then
        // checks both sides still hold 7.
        for (int i = 0; i < 60; i++)
        {
            yield return null;
        }
        Assert.AreEqual(7, User.statsInfo.hardCurrency.Value);
        Assert.AreEqual(7, (int)StoredStats["hardCurrency"]);

        UnityEngine.Purchasing.StandInStore.Paid = true;
        Singleton<PurchaseManager>.Instance.Buy(HardCurrencyIapType.HARD_PACK_1);
        // HARD_PACK_1 adds 50: 7 + 50 = 57.
        yield return Until(() => User.statsInfo.hardCurrency.Value == 57, "the trophies");
        Assert.AreEqual(57, (int)StoredStats["hardCurrency"]);
        // Single fails unless exactly one purchase was recorded.
        Assert.AreEqual("HARD_PACK_1", (string)Stored["hardCurrencyPurchaseInfoList"].Single()["hardCurrencyIapType"]);
        Assert.IsFalse(AlertViewController.Instance.panel.gameObject.activeSelf);

        // Paid, but the server cannot check it: the shop says so and nothing is granted.
        backend.Stop();
        Singleton<PurchaseManager>.Instance.Buy(HardCurrencyIapType.HARD_PACK_2);
        yield return Until(() => AlertShows(LocKey.STORE_PURCHASE_ERROR_PROCESSING), "the purchase error");
        Assert.AreEqual(57, User.statsInfo.hardCurrency.Value);
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator StarterKitIsPromotedOnTheSecondDayAndItsPurchaseGrantsTheKit()
    {
        // The first session was 25 hours ago, so this launch is on the second day and the starter
        // kit promo opens at start.
        PersistentData.SetLong("FIRST_SESSION_TIME", now - 25 * Hour);
        yield return StartGame(new JObject(), () => IsOpen(Menu.starterKitViewController));
        Assert.IsTrue(PlayerPrefs.HasKey(KitViewController.HAS_SHOWN_KIT_ON_SECOND_DAY));
        Assert.AreEqual(now, PersistentData.GetLong(KitViewController.LAST_PROMO_KIT_SHOWN_TIME, 0), 30000);

        UnityEngine.Purchasing.StandInStore.Paid = true;
        Singleton<PurchaseManager>.Instance.Buy(Menu.starterKitViewController.kitIapType);
        // The kit adds 1000 coins (250 to 1250) and 50 trophies (7 to 57), queues a GOLD_SHOP pack
        // and starts a 72-hour fan boost.
        yield return Until(() => User.statsInfo.softCurrency.Value == 1250, "the kit");
        Assert.AreEqual(57, User.statsInfo.hardCurrency.Value);
        CollectionAssert.AreEqual(new[] { PackType.GOLD_SHOP }, User.statsInfo.rewards);
        CollectionAssert.AreEqual(new[] { "GOLD_SHOP" }, StoredStats["rewards"].Select(t => (string)t));
        Assert.AreEqual(now + 72 * Hour, User.statsInfo.xpBoostEndTime.Value, 30000);
        Assert.AreEqual((long)StoredStats["xpBoostEndTime"], User.statsInfo.xpBoostEndTime.Value, 30000);
        Assert.AreEqual("STARTER", (string)Stored["kitPurchaseInfoList"].Single()["kitIapType"]);

        // Back home the kit's pack opens, and the promo, shown today, does not come again.
        Menu.starterKitViewController.Close();
        Menu.footerViewController.OpenSection(FooterSection.HOME);
        // The kit's queued GOLD_SHOP pack is opened on the home screen before comparing with the
        // stored account.
        yield return OpenPacks(1);
        AssertSameAsStored();
        Assert.IsFalse(IsOpen(Menu.starterKitViewController) || IsOpen(Menu.proKitViewController));
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator MinishopVideoGivesCoinsAndAClaimThatFailsIsKeptPending()
    {
        // 10 coins are too few to play, so Play opens the minishop.
        yield return StartGame(new JObject { ["softCurrency"] = 10 });
        Menu.homeViewController.ButtonClick_Play();
        var minishop = Menu.minishopViewController;
        yield return Until(() => IsOpen(minishop), "the minishop: not enough coins to play");
        yield return Until(() => Singleton<AdController>.Instance.IsRewardedVideoAvailable(), "the video");

        minishop.ButtonClick_WatchVideo();
        // A video gives 50 coins: 10 + 50 = 60, stored too.
        yield return Until(() => User.statsInfo.softCurrency.Value == 60, "the coins");
        Assert.AreEqual(60, (int)StoredStats["softCurrency"]);

        backend.Stop();
        yield return Until(() => Singleton<AdController>.Instance.IsRewardedVideoAvailable(), "the next video");
        minishop.ButtonClick_WatchVideo();
        yield return Until(() => AlertShows(LocKey.ERROR_REWARD_NOT_GIVEN), "the error");
        // With the backend stopped the 50-coin claim is saved under claimAdRewardAmount for a
        // later claim, and the client keeps 60.
        Assert.AreEqual(50, PlayerPrefs.GetInt("claimAdRewardAmount"));
        Assert.AreEqual(60, User.statsInfo.softCurrency.Value);
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator PendingAdRewardIsClaimedWhenTheShopStarts()
    {
        PlayerPrefs.SetInt("claimAdRewardAmount", 120);
        yield return StartGame(new JObject());

        // The saved 120 is claimed at start: 250 + 120 = 370, and the key is removed.
        yield return Until(() => User.statsInfo.softCurrency.Value == 370, "the coins");
        Assert.IsFalse(PlayerPrefs.HasKey("claimAdRewardAmount"));
        Assert.AreEqual(370, (int)StoredStats["softCurrency"]);
    }

    // ------------------------------------------------------------------ helpers

    /// <summary>
    /// Opens the packs the reward screen shows one after another: swipes each book and taps to
    /// skip the reveal, until the home screen is back.
    /// </summary>
    private IEnumerator OpenPacks(int count)
    {
        var pack = Menu.packRewardViewController;
        // The counter goes up inside the loop, once for each book flipped.
        for (int opened = 0; opened < count;)
        {
            yield return Until(() => LiveBook != null, "the pack's book");
            var book = LiveBook;
            book.Flip();
            opened++;
            // Waits until the flipped book is destroyed; a destroyed Unity object compares equal
            // to null.
            while (book != null)
            {
                yield return null;
            }
            // Taps skip each frame only while the reveal can be skipped and neither a new book nor
            // the home screen is up.
            while (pack.tapToSkipButton.activeSelf && LiveBook == null && !HomeOpen)
            {
                pack.ButtonClick_Skip();
                yield return null;
            }
        }
        yield return Until(() => HomeOpen, "the home screen");
    }

    /// <summary>
    /// Scans the scene on every read and returns the first active, interactable book, or null when
    /// none is.
    /// </summary>
    private static Book LiveBook => Object.FindObjectsOfType<Book>().FirstOrDefault(b => b.gameObject.activeInHierarchy && b.interactable);

    /// <summary>
    /// A panel still opening or closing counts as not open.
    /// </summary>
    private static bool IsOpen(Panel panel) => panel.panel.state == TransitionState.OPEN;

    private void AssertSameAsStored()
    {
        JObject stored = Stored;
        Assert.AreEqual((int)stored["statsInfo"]["softCurrency"], User.statsInfo.softCurrency.Value, "coins");
        Assert.AreEqual((int)stored["statsInfo"]["hardCurrency"], User.statsInfo.hardCurrency.Value, "trophies");
        // Each stored card name must parse to a CardType the client holds; Enum.Parse throws on an
        // unknown name, which fails the test.
        foreach (var card in (JObject)stored["cardInfos"])
        {
            Assert.IsTrue(User.cardInfos.ContainsKey((CardType)Enum.Parse(typeof(CardType), card.Key)), card.Key);
            // Only entries that are objects carry a card count to compare.
            if (card.Value.Type == JTokenType.Object)
            {
                Assert.AreEqual((int)card.Value["cards"], User.cardInfos[(CardType)Enum.Parse(typeof(CardType), card.Key)].cards, card.Key);
            }
        }
    }

    /// <summary>
    /// A returning player (tutorial done, today's daily reward taken, no pack ready) with these
    /// stats, signed in with the stored cookie; waits until the menu has opened what Home.Open chose.
    /// </summary>
    private IEnumerator StartGame(JObject stats, Func<bool> ready = null)
    {
        // Base account: 250 coins, 7 trophies and a goal pack date of now; the test's stats are
        // merged over it.
        var userInfo = PlayedUserInfo(new JObject { ["softCurrency"] = 250, ["hardCurrency"] = 7, ["goalPackAvailableDate"] = now });
        ((JObject)userInfo["statsInfo"]).Merge(stats, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
        // Every card entry that is an object is set to hold 1 card before the account is seeded.
        foreach (var card in ((JObject)userInfo["cardInfos"]).Properties().Where(p => p.Value.Type == JTokenType.Object))
        {
            card.Value["cards"] = 1;
        }
        SeedAccount(userInfo, "economy");
        // Waits until the menu exists and then the test's condition holds, or the home screen when
        // none is given.
        yield return Launch(() => Menu != null && (ready ?? (() => HomeOpen))(), "the menu");
    }
}
