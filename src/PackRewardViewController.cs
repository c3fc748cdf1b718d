/*
 * Runs the pack-opening screen. It picks a platinum, gold or silver book for the pack type and
 * asks the server to consume the pack, or takes reward data handed in directly for a redeemed
 * code. It applies the reward to the local user info and, once the book is flipped, plays each
 * reward in turn. The server reply and the reveal run side by side: packRewardData stays null
 * until the reply arrives, and _OpenPack waits for it after the book animation. A single
 * skipRequest flag, set by the skip button, is read and cleared by the animation loops and
 * _SkippableWait. When the reveal ends, the next pending reward is opened or the panel closes.
 */
using System;
using System.Collections.Generic;
using MEC;
using TMPro;
using UnityEngine;
using WebSocketEvents;

public class PackRewardViewController : Panel
{
    /// <summary>
    /// Reached for the footer, the home view, the tutorial panel and the coin and trophy
    /// fly-to-counter animations.
    /// </summary>
    public MenuViewController menuViewController;

    /// <summary>
    /// Inactive templates cloned under rewardContainer, one per shown reward; each clone is
    /// activated, animated and destroyed by its own _Show coroutine.
    /// </summary>
    public GameObject coinCardRewardTemplate;
    public GameObject trophyCardRewardTemplate;
    public GameObject commonCardRewardTemplate;
    public GameObject specialCardRewardTemplate;
    /// <summary>
    /// Hidden by OpenPanel and shown only from the start of _OpenPack, so skipping is offered once
    /// the book has been flipped.
    /// </summary>
    public GameObject tapToSkipButton;
    public Transform rewardContainer;

    /// <summary>
    /// Book templates stay inactive; OpenPanel clones one per opening and toggles the bottom
    /// objects below so only the matching tier shows.
    /// </summary>
    public Book platinumBookTemplate;
    public Book goldBookTemplate;
    public Book silverBookTemplate;
    public GameObject hand;
    public GameObject platinumPackBottomGo;
    public GameObject goldPackBottomGo;
    public GameObject silverPackBottomGo;
    public TextMeshProUGUI titleLabel;
    public TransitionObserver packAppearTransition;
    public TransitionObserver packGlowTransition;
    public TransitionObserver packOpenTransition;
    public TransitionObserver levelUpLabelTransition;

    public TextMeshProUGUI cardLabel;
    public TransitionObserver cardLabelTransition;
    public TransitionObserver coinAmountTransition;
    public TextMeshProUGUI coinAmountLabel;

    /// <summary>
    /// Tag shared by _ShowSwipe and _OpenPack, so a failed consume can stop both with one
    /// Timing.KillCoroutines call.
    /// </summary>
    const string OPEN_PACK_COROUTINE = "OpenPackCoroutine";

    /// <summary>
    /// Set by ButtonClick_Skip and cleared by whichever loop consumes it, so one tap shortens only
    /// the step that clears it.
    /// </summary>
    bool skipRequest;
    /// <summary>
    /// Null from the start of each opening until the consume reply arrives, or set at once for a
    /// redeemed code; _OpenPack waits on it before showing rewards.
    /// </summary>
    PackRewardData packRewardData;
    /// <summary>
    /// Clone made by OpenPanel and destroyed and nulled by _OpenPack or Close, so null means no
    /// book is on screen.
    /// </summary>
    Book book;
    /// <summary>
    /// Keeps _ShowSwipe looping; _OpenPack clears it once the book is flipped.
    /// </summary>
    bool showHand;

    /// <summary>
    /// Marked obsolete with the error flag, so any call to the parameterless Open fails to compile;
    /// openings go through OpenAndConsumePack or OpenRedeemCodeReward, which reach base.Open
    /// themselves.
    /// </summary>
    [Obsolete("Use Open with LevelUpRewardData", true)]
    public override void Open() {}

    void Start()
    {
        // Initializes the notification manager first, then reschedules, so the pack-ready
        // notifications match the stored time pack date from startup.
        UTNotifications.Manager.Instance.Initialize(false);
        RescheduleTimePackNotifications();
    }

    /// <summary>
    /// Shows the panel with a fresh book for the pack's tier: PLATINUM_LEVEL_UP, PLATINUM_SHOP and
    /// TUTORIAL get platinum; TIME, GOAL, GOLD_SHOP and PIN get gold; any other type, e.g.
    /// SILVER_SHOP, gets silver. It leaves packRewardData alone, so callers set or clear it first.
    /// </summary>
    void OpenPanel(PackType packType)
    {
        base.Open();
        // The footer is hidden for the whole opening; Close brings it back.
        menuViewController.footerViewController.Close(false);
        levelUpLabelTransition.ImmediateTransit(TransitionState.OPEN);
        tapToSkipButton.SetActive(false);

        if (packType.Equals(PackType.PLATINUM_LEVEL_UP) || packType.Equals(PackType.PLATINUM_SHOP) || packType.Equals(PackType.TUTORIAL))
        {
            book = Instantiate(platinumBookTemplate, platinumBookTemplate.transform.parent);
            platinumPackBottomGo.SetActive(true);
            goldPackBottomGo.SetActive(false);
            silverPackBottomGo.SetActive(false);

        }
        else if (packType.Equals(PackType.TIME) || packType.Equals(PackType.GOAL) || packType.Equals(PackType.GOLD_SHOP) || packType.Equals(PackType.PIN))
        {
            book = Instantiate(goldBookTemplate, goldBookTemplate.transform.parent);
            platinumPackBottomGo.SetActive(false);
            goldPackBottomGo.SetActive(true);
            silverPackBottomGo.SetActive(false);
        }
        else
        {
            book = Instantiate(silverBookTemplate, silverBookTemplate.transform.parent);
            platinumPackBottomGo.SetActive(false);
            goldPackBottomGo.SetActive(false);
            silverPackBottomGo.SetActive(true);
        }
        // Places the clone right after the gold template among the shared parent's children
        // whatever tier was cloned, which fixes its draw order against its siblings.
        book.transform.SetSiblingIndex(goldBookTemplate.transform.GetSiblingIndex() + 1);
        book.gameObject.SetActive(true);
        // TUTORIAL and PLATINUM_LEVEL_UP use the level-up title; every other type uses the
        // open-pack title.
        var levelUpReward = packType.Equals(PackType.TUTORIAL) || packType.Equals(PackType.PLATINUM_LEVEL_UP);

        if (levelUpReward)
        {
            titleLabel.text = Localization.FixArabic(Localization.LocalizeKey(LocKey.LEVEL_UP_REWARD_TITLE));
        }
        else
        {
            titleLabel.text = Localization.FixArabic(Localization.LocalizeKey(LocKey.OPEN_PACK_TITLE));
        }

        // Set before the appear transition so that _ShowSwipe, started in that transition's
        // callback, keeps looping.
        showHand = true;

        packGlowTransition.Open(null);

        // The book becomes usable and the swipe hint starts only once the appear transition ends;
        // the null check covers a Close that already destroyed the book, e.g. after a failed
        // consume.
        packAppearTransition.Open(() =>
        {
            if (null != book)
            {

                book.interactable = true;

                book.Init();
                Timing.RunCoroutine(_ShowSwipe(), OPEN_PACK_COROUTINE);
            }
        });

        packOpenTransition.ImmediateTransit(TransitionState.OPEN);
    }

    /// <summary>
    /// Applies packRewardData to the local UserInfo as soon as the reward is known, which can be
    /// before or during the reveal. Common cards add to the owned counts, and any card that becomes
    /// upgradable flags new cards.
    /// </summary>
    void PackConsumed()
    {
        UserInfo userInfo = Singleton<InformationController>.Instance.UserInfo;
        bool hasNewCards = false;
        foreach (KeyValuePair<CardType, int> card in packRewardData.CommonCardReward)
        {
            userInfo.cardInfos[card.Key].cards += card.Value;
            if (userInfo.cardInfos[card.Key].IsUpgradable)
            {
                hasNewCards = true;
            }
        }

        // Special cards go in through the one-argument Add, which keeps a card already owned as it
        // is; any special card in the reward flags new cards, even one already owned.
        if (packRewardData.SpecialCardsReward.Count > 0)
        {
            foreach (CardType cardType in packRewardData.SpecialCardsReward)
            {
                userInfo.cardInfos.Add(cardType);
            }

            hasNewCards = true;
        }

        // One SetChanged after all card edits, so views bound to the card dictionary refresh once
        // rather than once per card.
        userInfo.cardInfos.SetChanged();

        if (hasNewCards)
        {
            userInfo.HasNewCards = true;
            menuViewController.footerViewController.cardsBubble.SetActive(true);
        }

        // The boost extends from the later of now and the current end time, adding DaysOfFanBoost
        // times HoursToMilliseconds(24). With 3 days, an expired boost ends three such periods
        // after now, and an active one ending at T ends three periods after T.
        if (packRewardData.DaysOfFanBoost > 0)
        {
            long now = Singleton<InformationController>.Instance.GameData.GetCurrentServerTimeInMilliseconds();
            userInfo.statsInfo.xpBoostEndTime.Value = (userInfo.statsInfo.xpBoostEndTime.Value < now ? now : userInfo.statsInfo.xpBoostEndTime.Value) + packRewardData.DaysOfFanBoost * TimeUtils.HoursToMilliseconds(24);
        }
        
        // Runs after every consume; a time pack reply has already stored the new available date by
        // this point.
        RescheduleTimePackNotifications();
    }

    /// <summary>
    /// Cancels every scheduled notification, then schedules up to two: one when the time pack
    /// cooldown ends and one at twice the cooldown, both measured from timePackRewardAvailableDate.
    /// E.g. a 3600 s wait with 1,000,000 ms already elapsed gives delays of 2600 s and 6200 s; at
    /// or past 7,200,000 ms none is scheduled.
    /// </summary>
    void RescheduleTimePackNotifications()
    {
        // The 1000L factor makes the product a long in milliseconds.
        long cooldownTimePackInMilliseconds = Singleton<InformationController>.Instance.GameData.TimePackWaitTimeInSeconds * 1000L;
        long timeSinceTimePackAvailable = Singleton<InformationController>.Instance.GameData.GetCurrentServerTimeInMilliseconds() - Singleton<InformationController>.Instance.UserInfo.statsInfo.timePackRewardAvailableDate.Value;
        long showPackTwoReadyAfter = cooldownTimePackInMilliseconds * 2;

        UTNotifications.Manager instance = UTNotifications.Manager.Instance;
        instance.CancelAllNotifications();
        if(timeSinceTimePackAvailable < cooldownTimePackInMilliseconds)
            instance.ScheduleNotification((int)((cooldownTimePackInMilliseconds - timeSinceTimePackAvailable) / 1000), Localization.LocalizeKey(LocKey.NOTIFICATION_PACKS_READY_TITLE), Localization.LocalizeKey(LocKey.NOTIFICATION_PACKS_READY_CONTENT));
        if(timeSinceTimePackAvailable < showPackTwoReadyAfter)
            instance.ScheduleNotification((int)((showPackTwoReadyAfter - timeSinceTimePackAvailable) / 1000), Localization.LocalizeKey(LocKey.NOTIFICATION_PACKS_READY_TITLE), Localization.LocalizeKey(LocKey.NOTIFICATION_PACKS_2_READY_CONTENT), 1);
    }

    /// <summary>
    /// First step of the tutorial pack: opens the panel with no book and no title and hands over to
    /// the tutorial pack panel, whose continue callback opens the book and consumes the pack.
    /// packRewardData is cleared so _OpenPack waits for the new reply.
    /// </summary>
    void OpenAndConsumeLevelUpTutorialReward()
    {
        packRewardData = null;

        base.Open();
        menuViewController.footerViewController.Close(false);
        levelUpLabelTransition.ImmediateTransit(TransitionState.OPEN);

        titleLabel.text = string.Empty;

        menuViewController.menuTutorialViewController.ShowPanel(TutorialMenuPanel.PACK, ButtonClick_ContinueTutorialPackAnimation);
    }

    /// <summary>
    /// Entry point per pack type: TUTORIAL, TIME and GOAL have their own flows, and every other
    /// type opens the book at once and consumes the pack while the book appears.
    /// </summary>
    public void OpenAndConsumePack(PackType packType)
    {
        switch (packType)
        {
            case PackType.TUTORIAL:
                OpenAndConsumeLevelUpTutorialReward();
                break;

            case PackType.TIME:
                OpenAndConsumeTimePackReward();
                break;

            case PackType.GOAL:
                OpenAndConsumeGoalPackReward();
                break;

            default:
                // Cleared before opening, so a reveal started by a book flip waits for this reply
                // instead of showing the previous pack's reward.
                packRewardData = null;
                OpenPanel(packType);
                UserInfo userInfo = Singleton<InformationController>.Instance.UserInfo;
                Phantom.UserService.ConsumePack(packType, (UserServiceResult result, ConsumePackResponseData responseData) =>
                {
                    if (result == UserServiceResult.Ok)
                    {
                        packRewardData = responseData.Reward;
                        AnalyticsManager.LogEvent("PackOpen", new Dictionary<string, object>()
                        { { "Type", packType.ToString().ToLower() } });
                        // Removes the consumed type from the pending rewards that _OpenPack checks
                        // at its end to choose the next pack.
                        userInfo.statsInfo.rewards.Remove(packType);
                        PackConsumed();
                    }
                    else
                    {
                        // On failure, stops the swipe and any running reveal, sets
                        // skipRewardOpening on the home view, closes the panel (which destroys the
                        // book) and shows an error.
                        Timing.KillCoroutines(OPEN_PACK_COROUTINE);
                        menuViewController.homeViewController.skipRewardOpening = true;
                        Close();
                        Singleton<AlertViewController>.Instance.ShowLocalized(LocKey.LEVEL_UP_CONSUME_ERROR, AlertButton.Ok());
                    }
                });
                break;
        }
    }

    /// <summary>
    /// Continue callback from the tutorial pack panel: opens the platinum book and consumes the
    /// TUTORIAL pack the same way as the generic case, setting the tutorial step before the reply
    /// arrives.
    /// </summary>
    public void ButtonClick_ContinueTutorialPackAnimation()
    {
        OpenPanel(PackType.TUTORIAL);

        Singleton<InformationController>.Instance.UserInfo.TutorialStep = TutorialStep.LEVEL_UP_CARD;
        UserInfo userInfo = Singleton<InformationController>.Instance.UserInfo;
        Phantom.UserService.ConsumePack(PackType.TUTORIAL, (UserServiceResult result, ConsumePackResponseData responseData) =>
        {
            if (result == UserServiceResult.Ok)
            {
                packRewardData = responseData.Reward;
                AnalyticsManager.LogEvent("PackOpen", new Dictionary<string, object>()
                { { "Type", PackType.TUTORIAL.ToString().ToLower() } });
                userInfo.statsInfo.rewards.Remove(PackType.TUTORIAL);
                PackConsumed();
            }
            else
            {
                Timing.KillCoroutines(OPEN_PACK_COROUTINE);
                menuViewController.homeViewController.skipRewardOpening = true;
                Close();
                Singleton<AlertViewController>.Instance.ShowLocalized(LocKey.LEVEL_UP_CONSUME_ERROR, AlertButton.Ok());
            }
        });
    }

    /// <summary>
    /// Time pack: the reply carries the next available date, which is stored before PackConsumed so
    /// that its notification rescheduling uses the new date.
    /// </summary>
    void OpenAndConsumeTimePackReward()
    {
        packRewardData = null;

        OpenPanel(PackType.TIME);
        Phantom.UserService.ConsumeTimePackReward((UserServiceResult result, ConsumeTimePackResponseData consumeTimePackResponseData) =>
        {
            if (result == UserServiceResult.Ok)
            {
                packRewardData = consumeTimePackResponseData.Reward;
                Singleton<InformationController>.Instance.UserInfo.statsInfo.timePackRewardAvailableDate.Value = consumeTimePackResponseData.TimePackRewardAvailableDate;
                AnalyticsManager.LogEvent("PackOpen", new Dictionary<string, object>()
                { { "Type", "Time" } });
                PackConsumed();
            }
            else
            {
                Timing.KillCoroutines(OPEN_PACK_COROUTINE);
                Close();
                Singleton<AlertViewController>.Instance.ShowLocalized(LocKey.OPEN_PACK_ERROR, AlertButton.Ok());
            }
        });
    }

    /// <summary>
    /// Goal pack: stores the next goal pack date and the goals count from the reply before applying
    /// the reward.
    /// </summary>
    void OpenAndConsumeGoalPackReward()
    {
        packRewardData = null;

        OpenPanel(PackType.GOAL);
        Phantom.UserService.ConsumeGoalPackReward((UserServiceResult result, ConsumeGoalPackResponseData consumeGoalPackResponseData) =>
        {
            if (result == UserServiceResult.Ok)
            {
                packRewardData = consumeGoalPackResponseData.Reward;
                Singleton<InformationController>.Instance.UserInfo.statsInfo.goalPackAvailableDate = consumeGoalPackResponseData.GoalPackRewardAvailableDate;
                Singleton<InformationController>.Instance.UserInfo.statsInfo.goalsScored = consumeGoalPackResponseData.GoalsScored;
                AnalyticsManager.LogEvent("PackOpen", new Dictionary<string, object>()
                { { "Type", PackType.GOAL.ToString().ToLower() } });
                PackConsumed();
            }
            else
            {
                Timing.KillCoroutines(OPEN_PACK_COROUTINE);
                Close();
                Singleton<AlertViewController>.Instance.ShowLocalized(LocKey.OPEN_PACK_ERROR, AlertButton.Ok());
            }
        });
    }

    /// <summary>
    /// Redeemed-code reward: the data is already known, so there is no server call; the reward is
    /// applied at once, and the later reveal finds packRewardData already set.
    /// </summary>
    public void OpenRedeemCodeReward(PackRewardData pinRewardData)
    {
        packRewardData = pinRewardData;
        OpenPanel(PackType.PIN);

        AnalyticsManager.LogEvent("PackOpen", new Dictionary<string, object>()
        { { "Type", PackType.PIN.ToString().ToLower() } });

        PackConsumed();
    }

    /// <summary>
    /// Plays the swipe hint once per second while showHand stays true; it ends on its next step
    /// after _OpenPack clears the flag, or when its tag is killed.
    /// </summary>
    IEnumerator<float> _ShowSwipe()
    {
        if(!showHand) yield break;

        while(showHand)
        {
            hand.GetComponent<AnimationController>().PlayAnimation("swipe");
            yield return Timing.WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Besides the base close of the focus stack and transition, destroys any remaining book and
    /// brings the footer back on the home section.
    /// </summary>
    public override void Close()
    {
        base.Close();

        if (null != book)
        {
            Destroy(book.gameObject);
            book = null;
        }

        menuViewController.footerViewController.Open();
        menuViewController.footerViewController.OpenSection(FooterSection.HOME);
    }

    public void BookFlip()
    {
        // Marks the book not interactable before starting the reveal under the shared tag, so a
        // failed consume can still stop it.
        book.interactable = false;

        Timing.RunCoroutine(_OpenPack(), OPEN_PACK_COROUTINE);
    }

    public void ButtonClick_Skip()
    {
        // Only sets the flag; each loop decides whether to clear it.
        skipRequest = true;
    }

    /// <summary>
    /// Reveal after the flip: slide the book out, close the pack transitions, wait, then wait for
    /// the reward data and show coins, trophies, each common card and each special card, in that
    /// order, each finishing before the next starts.
    /// </summary>
    IEnumerator<float> _OpenPack()
    {
        Singleton<SoundController>.Instance.PlayClip(SFX.OPEN_PACK);
        tapToSkipButton.SetActive(true);

        /*
         * Opening booklet...
         */

        showHand = false;

        // Moves 10 units left per frame until x reaches -500; from x = 0 that takes 50 frames. A
        // skip jumps straight to -500 and clears the flag.
        while(book.transform.position.x > -500)
        {
            book.transform.position -= new Vector3(10, 0, 0);

            if(skipRequest)
            {
                book.transform.position = new Vector3(-500, book.transform.position.y, book.transform.position.z);
                skipRequest = false;
            }

            yield return 0;
        }

        /*
         * Destroy the book...
         */

        if (null != book)
        {
            Destroy(book.gameObject);
            book = null;
        }

        // The glow closes first and the open transition closes in its callback; the label closes
        // alongside them.
        packGlowTransition.Close(() =>
        {
            packOpenTransition.Close(null);
        });
        levelUpLabelTransition.Close(null);

        /*
         * Wait 1.5 seconds to really show the cards...
         */

        yield return Timing.WaitUntilDone(Timing.RunCoroutine(_SkippableWait(1.5f)));

        // Snaps all three to closed whether or not the animated closes above have finished, e.g.
        // after a skipped wait.
        packGlowTransition.ImmediateTransit(TransitionState.CLOSE);
        packOpenTransition.ImmediateTransit(TransitionState.CLOSE);
        levelUpLabelTransition.ImmediateTransit(TransitionState.CLOSE);
        
        // Waits frame by frame for the consume reply; the failure path kills this coroutine by its
        // tag.
        while (packRewardData == null)
            yield return 0;

        // Zero coins or trophies skip that step, and empty card collections show nothing.
        if (packRewardData.Coins > 0)
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_ShowCoinReward(packRewardData.Coins)));

        if (packRewardData.Trophies > 0)
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_ShowTrophyReward(packRewardData.Trophies)));

        foreach (KeyValuePair<CardType, int> cardReward in packRewardData.CommonCardReward)
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_ShowCommonCardReward(cardReward.Key, cardReward.Value)));

        foreach (CardType cardType in packRewardData.SpecialCardsReward)
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_ShowSpecialCardReward(cardType)));

        // Chains to the next pending reward, which reopens the panel with a new book, or closes
        // when none remain.
        if (Singleton<InformationController>.Instance.UserInfo.statsInfo.rewards.Count > 0)
            OpenAndConsumePack(Singleton<InformationController>.Instance.UserInfo.statsInfo.rewards[0]);
        else
            Close();
    }

    /// <summary>
    /// Coin card: rises over 0.15 s, waits 1 s, flies coins to the counter, waits 1 s, then fades
    /// and is destroyed; skip can shorten every step.
    /// </summary>
    IEnumerator<float> _ShowCoinReward(int amount)
    {
        RewardCoinCardItem rewardCoinCardItem = Instantiate(coinCardRewardTemplate, rewardContainer).GetComponent<RewardCoinCardItem>();
        rewardCoinCardItem.gameObject.SetActive(true);
        rewardCoinCardItem.Initialize(amount);

        AnchoredPositionTransition moveUp = rewardCoinCardItem.GetComponent<AnchoredPositionTransition>();
        moveUp.RecalculateTarget(TransitionState.OPEN);

        float time = 0; const float moveTime = 0.15f;

        // Progress runs from 0 toward 1 by frame time, about 9 frames at 60 fps, and can stop
        // short of 1, hence Animate(1) after the loop. Skip here leaves the flag set, so the same
        // tap also ends the next wait.
        while (time < moveTime)
        {
            moveUp.Animate(time / moveTime);
            time += Time.deltaTime;
            if (skipRequest)
                time = moveTime;
            yield return 0f;
        }

        moveUp.Animate(1);

        /*
        * Wait one second to show the cards...
         */

        yield return Timing.WaitUntilDone(Timing.RunCoroutine(_SkippableWait(1)));

        /*
         * Make card go to coins.
         */

        bool coinAnimationDone = false;

        // The callback sets coinAnimationDone, which ends the loop below.
        menuViewController.coinRewardViewController.ShowCoinReward(
            amount,
            rewardCoinCardItem.transform.position,
            rewardCoinCardItem.transform,
            () => { coinAnimationDone = true; },
            20,
            0f,
            90f,
            400f,
            1500f
        );

        // While the flag stays set, Skip is called every frame until the animation reports done;
        // the following _SkippableWait then clears the flag.
        while (!coinAnimationDone)
        {
            if (skipRequest)
                menuViewController.coinRewardViewController.Skip();

            yield return 0f;
        }

        /*
         * Wait a bit in the end.
         */

        yield return Timing.WaitUntilDone(Timing.RunCoroutine(_SkippableWait(1)));

        /*
         * Make the item disappear.
         */

        FadeTransition fadeOut = rewardCoinCardItem.GetComponent<FadeTransition>();
        fadeOut.RecalculateTarget(TransitionState.OPEN);

        const float fadeTime = 0.15f;

        time = 0;

        // Same frame-time progress as the rise, but here a skip clears the flag.
        while (time < fadeTime)
        {
            fadeOut.Animate(time / fadeTime);
            time += Time.deltaTime;
            if (skipRequest)
            {
                time = fadeTime; skipRequest = false;
            }
            yield return 0f;
        }

        fadeOut.Animate(0);

        Destroy(rewardCoinCardItem.gameObject);
    }

    /// <summary>
    /// Same sequence as the coin reward, using the trophy card and the trophy counter animation.
    /// </summary>
    IEnumerator<float> _ShowTrophyReward(int amount)
    {
        RewardTrophyCardItem rewardTrophyCardItem = Instantiate(trophyCardRewardTemplate, rewardContainer).GetComponent<RewardTrophyCardItem>();
        rewardTrophyCardItem.gameObject.SetActive(true);
        rewardTrophyCardItem.Initialize(amount);

        AnchoredPositionTransition moveUp = rewardTrophyCardItem.GetComponent<AnchoredPositionTransition>();
        moveUp.RecalculateTarget(TransitionState.OPEN);

        float time = 0; const float moveTime = 0.15f;

        while (time < moveTime)
        {
            moveUp.Animate(time / moveTime);
            time += Time.deltaTime;
            if (skipRequest)
                time = moveTime;
            yield return 0f;
        }

        moveUp.Animate(1);

        /*
        * Wait one second to show the cards...
         */

        yield return Timing.WaitUntilDone(Timing.RunCoroutine(_SkippableWait(1)));

        /*
         * Make card go to trophies.
         */

        bool trophyAnimationDone = false;

        menuViewController.trophyRewardViewController.ShowTrophyReward(
            amount,
            rewardTrophyCardItem.transform.position,
            rewardTrophyCardItem.transform,
            () => { trophyAnimationDone = true; },
            20,
            0f,
            90f,
            400f,
            1500f
        );

        while (!trophyAnimationDone)
        {
            if (skipRequest)
                menuViewController.trophyRewardViewController.Skip();

            yield return 0f;
        }

        /*
         * Wait a bit in the end.
         */

        yield return Timing.WaitUntilDone(Timing.RunCoroutine(_SkippableWait(1)));

        /*
         * Make the item disappear.
         */

        FadeTransition fadeOut = rewardTrophyCardItem.GetComponent<FadeTransition>();
        fadeOut.RecalculateTarget(TransitionState.OPEN);

        const float fadeTime = 0.15f;

        time = 0;

        while (time < fadeTime)
        {
            fadeOut.Animate(time / fadeTime);
            time += Time.deltaTime;
            if (skipRequest)
            {
                time = fadeTime; skipRequest = false;
            }
            yield return 0f;
        }

        fadeOut.Animate(0);

        Destroy(rewardTrophyCardItem.gameObject);
    }

    /// <summary>
    /// Common card: plays a sound and shows the card with its count, with its localized name above
    /// it, while the card rises, waits 1.5 s and fades. Skip during the rise clears the flag, so
    /// one tap shortens only the rise.
    /// </summary>
    IEnumerator<float> _ShowCommonCardReward(CardType cardType, int cardCount)
    {
        Singleton<SoundController>.Instance.PlayClip(SFX.PACK_ABILITY);
        RewardCommonCardItem rewardCommonCardItem = Instantiate(commonCardRewardTemplate, rewardContainer).GetComponent<RewardCommonCardItem>();
        rewardCommonCardItem.gameObject.SetActive(true);
        rewardCommonCardItem.Initialize(cardType, cardCount);

        cardLabel.text = Localization.FixArabic(Localization.LocalizeKey(cardType.GetLocKey()));
        cardLabelTransition.Open(null);

        AnchoredPositionTransition moveUp = rewardCommonCardItem.GetComponent<AnchoredPositionTransition>();
        moveUp.RecalculateTarget(TransitionState.OPEN);

        float time = 0; const float moveTime = 0.15f;

        while (time < moveTime)
        {
            moveUp.Animate(time / moveTime);
            time += Time.deltaTime;
            if (skipRequest)
            {
                time = moveTime; skipRequest = false;
            }
            yield return 0f;
        }

        moveUp.Animate(1);

        /*
        * Wait 1.5 seconds to show the card...
         */

        yield return Timing.WaitUntilDone(Timing.RunCoroutine(_SkippableWait(1.5f)));

        // The name label closes before the card fades.
        cardLabelTransition.Close(null);

        /*
         * Make it disappear.
         */

        FadeTransition fadeOut = rewardCommonCardItem.GetComponent<FadeTransition>();
        fadeOut.RecalculateTarget(TransitionState.OPEN);

        const float fadeTime = 0.15f;

        time = 0;

        while (time < fadeTime)
        {
            fadeOut.Animate(time / fadeTime);
            time += Time.deltaTime;
            if (skipRequest)
            {
                time = fadeTime; skipRequest = false;
            }
            yield return 0f;
        }

        fadeOut.Animate(0);

        Destroy(rewardCommonCardItem.gameObject);
    }

    /// <summary>
    /// Like the common card, but with the special sound and the card's glow, which opens after the
    /// rise and closes together with the label.
    /// </summary>
    IEnumerator<float> _ShowSpecialCardReward(CardType cardType)
    {
        Singleton<SoundController>.Instance.PlayClip(SFX.PACK_SPECIAL);
        RewardSpecialCardItem rewardSpecialCardItem = Instantiate(specialCardRewardTemplate, rewardContainer).GetComponent<RewardSpecialCardItem>();
        rewardSpecialCardItem.gameObject.SetActive(true);
        rewardSpecialCardItem.Initialize(cardType);

        cardLabel.text = Localization.FixArabic(Localization.LocalizeKey(cardType.GetLocKey()));
        cardLabelTransition.Open(null);

        AnchoredPositionTransition moveUp = rewardSpecialCardItem.GetComponent<AnchoredPositionTransition>();
        moveUp.RecalculateTarget(TransitionState.OPEN);

        float time = 0; const float moveTime = 0.15f;

        while (time < moveTime)
        {
            moveUp.Animate(time / moveTime);
            time += Time.deltaTime;
            if (skipRequest)
            {
                time = moveTime; skipRequest = false;
            }
            yield return 0f;
        }

        moveUp.Animate(1);
        rewardSpecialCardItem.glowAndGodRaysTransition.Open(null);
        
        /*
        * Wait 1.5 seconds to show the card...
         */

        yield return Timing.WaitUntilDone(Timing.RunCoroutine(_SkippableWait(1.5f)));

        cardLabelTransition.Close(null);
        rewardSpecialCardItem.glowAndGodRaysTransition.Close(null);

        /*
         * Make it disappear.
         */

        FadeTransition fadeOut = rewardSpecialCardItem.GetComponent<FadeTransition>();
        fadeOut.RecalculateTarget(TransitionState.OPEN);

        const float fadeTime = 0.15f;

        time = 0;

        while (time < fadeTime)
        {
            fadeOut.Animate(time / fadeTime);
            time += Time.deltaTime;
            if (skipRequest)
            {
                time = fadeTime; skipRequest = false;
            }
            yield return 0f;
        }

        fadeOut.Animate(0);

        Destroy(rewardSpecialCardItem.gameObject);
    }

    /// <summary>
    /// Back does nothing here, so the panel leaves only through Close, at the end of the reveal or
    /// on a consume error.
    /// </summary>
    public override void HandleNavigationBack()
    {
        // no cancel on pack opening...
    }

    /// <summary>
    /// Waits waitTime seconds of frame time, e.g. 1.5 s at 50 fps is 75 frames. A pending skip ends
    /// it after one more frame and clears the flag, so one tap ends at most one wait.
    /// </summary>
    IEnumerator<float> _SkippableWait(float waitTime)
    {
        float time = 0;

        while (time < waitTime)
        {
            time += Time.deltaTime;
            if (skipRequest)
            {
                time = waitTime; skipRequest = false;
            }
            yield return 0f;
        }
    }
}
