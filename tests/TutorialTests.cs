/*
 * Plays the tutorial from the real start: the tutorial match and its half-time choices, the menu
 * tutorial that follows, the server refusing the tutorial pack, and a replay started from
 * Settings. Moves go through the UI: Click on named buttons, ClosePanel on each tutorial panel and
 * Drag of hand cards. Meanwhile Until polls for a panel or label state and, in several waits,
 * calls an action on every poll so that the match or the pack keeps moving. StartGame comes first;
 * FirstHalf then raises Time.timeScale to 8 and plays up to the half-time panel, whose button
 * decides how the match ends.
 */
using System.Collections;
using System.Linq;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The tutorial match against "Sr. Bot" (first start and replay from Settings) and the menu
/// tutorial after it, from the real start against the stand-in backend. The user's moves go through
/// the scene's buttons and drags of hand cards onto the drop zones.
/// </summary>
public class TutorialTests : BackendTest
{
    /// <summary>
    /// A cap of 60 × 60 × 3 = 10800 frames for each test, three times that of the start tests.
    /// </summary>
    private const int MaxFrames = 60 * 60 * 3;

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator NewAccountPlaysTheTutorialMatchOnPastHalfTimeToItsWin()
    {
        yield return StartGame();
        yield return FirstHalf(LocKey.TUTORIAL_GREAT);
        var match = MatchViewController.Instance.Match;

        Click(Tutorial.halfTimePanel, "keepPlayingButton");
        // After keep playing, PlayOwnTurn runs on every poll so the user goes on dragging cards
        // until the win screen opens, with 300f as this wait's limit.
        yield return Until(() => EndScreen.winPanel.state == TransitionState.OPEN, "the end screen", 300f, PlayOwnTurn);

        // At least one player needing a common refill shows that the match went on until a hand
        // ran out.
        Assert.IsTrue(match.players.Any(p => p.NeedsCommonRefill()), "the hands were played out");
        Assert.AreEqual(match.GetLocalPlayer().userId, match.winnerId);
        Assert.AreEqual(TutorialStep.OPEN_PACK, User.TutorialStep);
        // The win gives exactly the experience needed to pass level 1.
        yield return ExpectXpGained(Singleton<InformationController>.Instance.GameData.GetUserExperienceRequirementToPass(1));
        Assert.IsTrue(EndScreen.backToMenuButtonGo.activeSelf);
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator SkipAtHalfTimeEndsWithTheWinAndTheMenuTutorialFollows()
    {
        yield return StartGame();
        yield return FirstHalf(LocKey.TUTORIAL_GREAT);

        // Skip ends the match at once; the step still moves on to OPEN_PACK, and going to the menu
        // then opens the menu tutorial with the pack reward panel.
        Click(Tutorial.halfTimePanel, "skipButton");
        yield return Until(() => EndScreen.winPanel.state == TransitionState.OPEN, "the end screen");
        Assert.AreEqual(TutorialStep.OPEN_PACK, User.TutorialStep);

        EndScreen.GoToMenu();
        yield return Until(() => Menu.menuTutorialViewController.packPanel.state == TransitionState.OPEN, "the menu tutorial's pack");
        Assert.AreEqual(TransitionState.OPEN, Menu.packRewardViewController.panel.state);
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator MenuTutorialOpensThePackLevelsUpACardAndFinishes()
    {
        // The stored step is set before the start so the game begins at the menu tutorial's pack
        // instead of the tutorial match; StartGame(false) then only waits for the menu.
        PlayerPrefs.SetInt(UserInfo.TUTORIAL_STEP, (int)TutorialStep.OPEN_PACK);
        yield return StartGame(false);
        var tutorial = Menu.menuTutorialViewController;
        var userInfo = User;
        yield return Until(() => tutorial.packPanel.state == TransitionState.OPEN, "the pack panel");

        ClosePanel(tutorial.packPanel);
        Assert.AreEqual(TutorialStep.LEVEL_UP_CARD, userInfo.TutorialStep);
        // The book must both exist and accept input before Flip is called.
        yield return Until(() => Object.FindObjectOfType<Book>() != null && Object.FindObjectOfType<Book>().interactable, "the pack's book");
        Object.FindObjectOfType<Book>().Flip();
        // ButtonClick_Skip is pressed on every poll to get through the pack reward until the
        // common card panel opens; by then the TUTORIAL reward has been removed.
        yield return Until(() => tutorial.commonCardPanel.state == TransitionState.OPEN, "the common card panel", 60f, Menu.packRewardViewController.ButtonClick_Skip);
        Assert.IsFalse(userInfo.statsInfo.rewards.Contains(PackType.TUTORIAL));
        Assert.AreEqual(TransitionState.OPEN, Menu.cardsViewController.panel.state);

        ClosePanel(tutorial.commonCardPanel);
        // The upgradable card is the one whose update container shows; a Canvas of its own is how
        // it is brought forward.
        var cell = Menu.cardsViewController.panel.GetComponentsInChildren<CommonCardItem>().First(c => c.updateContainer.activeSelf);
        Assert.IsNotNull(cell.GetComponent<Canvas>(), "the upgradable card is brought forward");
        Click(cell, "button");
        yield return Until(() => Menu.cardInfoViewController.panel.state == TransitionState.OPEN, "the card info");
        var info = Menu.cardInfoViewController;
        // During this step the upgrade button is the only interactable button in the card info.
        CollectionAssert.AreEqual(new[] { info.upgradeButton }, info.panel.GetComponentsInChildren<Button>(true).Where(b => b.interactable));

        Click(info, "upgradeButton");
        // The step moves to FINISHING_ANIMATIONS as soon as the click is handled, before the wait
        // below.
        Assert.AreEqual(TutorialStep.FINISHING_ANIMATIONS, userInfo.TutorialStep);
        // The wait ends only when every button is interactable again and the stored account, read
        // through StoredCardLevel, holds level 2, so the backend has saved the upgrade as well.
        yield return Until(() => info.panel.GetComponentsInChildren<Button>(true).All(b => b.interactable) && StoredCardLevel(cell.cardType) == 2, "the upgrade");
        Assert.AreEqual(2, userInfo.cardInfos[cell.cardType].level);
        Click(info, "backdrop");
        yield return Until(() => tutorial.specialCardsPanel.state == TransitionState.OPEN, "the special card panel");
        // Toggle index 1 of the cards view is the special cards tab.
        Assert.IsTrue(Menu.cardsViewController.panel.GetComponentsInChildren<Toggle>(true)[1].isOn, "the special cards tab");

        ClosePanel(tutorial.specialCardsPanel);
        yield return Until(() => tutorial.specialCardsClickPanel.state == TransitionState.OPEN, "the special cards click panel");
        ClosePanel(tutorial.specialCardsClickPanel);
        var tabs = Menu.footerViewController.toggleContainer.GetComponentsInChildren<Toggle>();
        // During the menu tutorial only the first footer tab can be used; all tabs are enabled
        // again once it finishes.
        CollectionAssert.AreEqual(new[] { true, false, false }, tabs.Select(t => t.interactable));
        Click(tutorial.homeToggle, null);
        yield return Until(() => tutorial.shopPanel.state == TransitionState.OPEN, "the shop panel");
        ClosePanel(tutorial.shopPanel);
        yield return Until(() => tutorial.letsWinPanel.state == TransitionState.OPEN, "the let's win panel");
        ClosePanel(tutorial.letsWinPanel);

        Assert.AreEqual(TutorialStep.FINISHED, userInfo.TutorialStep);
        // Home runs its checks again: a new account's first arena is announced.
        yield return Until(() => Menu.arenaNotificationViewController.panel.state == TransitionState.OPEN, "the home screen's arena notice");
        Assert.IsTrue(tabs.All(t => t.interactable));
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator TutorialPackRefusedByTheServerShowsTheErrorAndKeepsThePack()
    {
        PlayerPrefs.SetInt(UserInfo.TUTORIAL_STEP, (int)TutorialStep.OPEN_PACK);
        yield return StartGame(false);
        yield return Until(() => Menu.menuTutorialViewController.packPanel.state == TransitionState.OPEN, "the pack panel");
        // The account cannot be stored: the server takes the opening back and answers an error.
        StorageWorks(false);

        // Storage is switched off only after the start has loaded, so only the pack opening fails:
        // the reward panel stays shut, TUTORIAL stays the sole reward and one CONSUME_PACK error
        // is logged.
        ClosePanel(Menu.menuTutorialViewController.packPanel);
        yield return Until(() => AlertShows(LocKey.LEVEL_UP_CONSUME_ERROR), "the error");
        Assert.AreNotEqual(TransitionState.OPEN, Menu.packRewardViewController.panel.state);
        CollectionAssert.AreEqual(new[] { PackType.TUTORIAL }, User.statsInfo.rewards);
        Assert.AreEqual(1, backend.Logged("ERROR WS user 1 CONSUME_PACK"));
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator ReplayFromSettingsLeavesTheStoredStep()
    {
        // A played account: the replay must give 0 experience, leave the level at 3, write no
        // TUTORIAL_STEP entry and keep the step at FINISHED.
        SeedPlayedAccount();
        yield return StartGame(false);
        yield return Until(() => HomeOpen, "the home screen");
        Menu.homeViewController.ButtonClick_Settings();
        Menu.settingsViewController.OnClick_ReplayTutorial();
        yield return FirstHalf(LocKey.TUTORIAL_REPLAY_GREAT);

        Click(Tutorial.halfTimePanel, "skipButton");
        yield return Until(() => EndScreen.winPanel.state == TransitionState.OPEN, "the end screen");
        yield return ExpectXpGained(0);
        Assert.AreEqual("3", EndScreen.winLevelBar.levelLabel.text);
        Assert.IsFalse(PlayerPrefs.HasKey(UserInfo.TUTORIAL_STEP));
        Assert.AreEqual(TutorialStep.FINISHED, User.TutorialStep);

        EndScreen.GoToMenu();
        yield return Until(() => HomeOpen, "the home screen");
        Assert.AreEqual(TransitionState.CLOSE, Menu.menuTutorialViewController.packPanel.state);
    }

    /// <summary>
    /// Both accessors read MatchViewController.Instance again on every use instead of keeping one
    /// controller.
    /// </summary>
    private static TutorialViewController Tutorial => MatchViewController.Instance.tutorialViewController;
    private static EndGameViewController EndScreen => MatchViewController.Instance.endGameViewController;

    /// <summary>Starts the game; a new account's first start opens the tutorial match against Sr. Bot.</summary>
    private IEnumerator StartGame(bool tutorialMatch = true)
    {
        // For the tutorial match the wait is for the match view; otherwise any Menu is enough.
        yield return Launch(() => tutorialMatch ? MatchOpen : Menu != null, "the menu");
        if (tutorialMatch)
        {
            var match = MatchViewController.Instance.Match;
            Assert.IsTrue(match.IsTutorial);
            Assert.AreEqual("Sr. Bot", match.GetEnemyPlayer().alias);
            Assert.AreSame(match.GetLocalPlayer(), match.StartingPlayer);
        }
    }

    /// <summary>
    /// Plays the first half: the user closes each tutorial panel and drags a usable card on each of
    /// their turns; the AI answers as scripted, up to the half-time panel.
    /// </summary>
    private IEnumerator FirstHalf(LocKey halfTimeText)
    {
        Time.timeScale = 8f;
        // The tutorial panels in the order the first half must open them; seen counts how many
        // have been closed.
        var panels = new[] { Tutorial.welcomePanel, Tutorial.flowPanel, Tutorial.shootPanel, Tutorial.recoverPanel, Tutorial.upsideDownPanel };
        int seen = 0;
        // On each poll at most one open panel is checked against the next expected one and closed,
        // then PlayOwnTurn tries a move; 120f is this wait's limit.
        yield return Until(() => Tutorial.halfTimePanel.state == TransitionState.OPEN, "half time", 120f, () =>
        {
            var open = panels.FirstOrDefault(p => p.state == TransitionState.OPEN);
            if (open != null)
            {
                Assert.AreSame(panels[seen], open, "tutorial panels in order");
                seen++;
                ClosePanel(open);
            }
            PlayOwnTurn();
        });
        // All five panels must have opened before half time, and the half-time label must show the
        // given key's text, which differs for a replay.
        Assert.AreEqual(panels.Length, seen);
        Assert.AreEqual(Text(halfTimeText), Tutorial.halfTimeLabel.text);
    }

    /// <summary>On the user's turn, drags the first usable hand card onto a drop zone that takes it.</summary>
    private static void PlayOwnTurn()
    {
        var view = MatchViewController.Instance;
        var match = view.Match;
        // Nothing is played before the match starts, after it ends, while earlier actions are
        // still running or on the opponent's turn, so no second card is dragged while a play
        // resolves.
        if (match == null || !match.HasMatchStarted() || match.ended || match.HasActions() || !match.GetActivePlayer().IsLocal())
        {
            return;
        }
        var usable = match.GetLocalPlayer().commonCards.Where(c => c.CardState == MatchCardState.IN_HAND)
            .Select(c => view.GetCardItem(c.Id)).Where(item => item.AllowUsage).ToList();
        // A card playable face up goes to the normal drop zone. Failing that, the first usable
        // card goes face down onto the upside-down zone, except in a quick-time turn, where
        // nothing is dragged.
        var card = usable.FirstOrDefault(item => item.CanBePlayed(CardType.NONE));
        if (card != null || (usable.Count > 0 && !match.InQuickTimeTurn()))
        {
            Drag((card ?? usable[0]).gameObject, card != null ? view.cardDropZoneNormal : view.cardDropZoneUpsideDown);
            // The drop must queue an action at once; otherwise the drag missed its zone.
            Assert.IsTrue(match.HasActions(), "the drag played the card");
        }
    }

    private static void ClosePanel(TransitionObserver panel)
    {
        Click(panel, "closeButton");
    }

    private IEnumerator ExpectXpGained(int xp)
    {
        // Builds the expected label as localized format plus FixArabic so the wait compares exact
        // strings; with xp 0 this is the replay's no-gain text.
        string text = Localization.FixArabic(string.Format(Localization.LocalizeKey(LocKey.EXPERIENCE_GAINED), xp));
        yield return Until(() => EndScreen.winLevelBar.experienceAmountLabel.text == text, "+" + xp + " XP");
    }

    private int StoredCardLevel(CardType card)
    {
        // Reads the level from the account as the backend stored it, under userInfo.cardInfos
        // keyed by the card type's name, not from the client's copy.
        return (int)StoredAccount["userInfo"]["cardInfos"][card.ToString()]["level"];
    }

    /// <summary>An account past the tutorial (level 3, no pack waiting) and the device's cookie of its session.</summary>
    private void SeedPlayedAccount()
    {
        // Seeds 60 experience and the session name "played"; the replay test expects this
        // account's level label to read 3.
        SeedAccount(PlayedUserInfo(new JObject { ["levelExperience"] = 60 }), "played");
    }
}
