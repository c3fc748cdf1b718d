/*
 * Each test seeds user 1's account through StartAtHome and opens the game at the home screen. It
 * then drives the screens by calling their button handlers, Click, Drag-free taps and
 * Input.PressKey directly. Every change is asserted on the client straight away. The test then
 * waits with Until on the server's log, the account file read back through Stored, or an alert.
 * StorageWorks(false) replaces the accounts folder with a file so the server fails its writes,
 * which exercises the client's rollbacks. The menu and user fields are filled only by StartAtHome,
 * so each test calls it first.
 */
using System.Collections;
using System.Linq;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

/// <summary>
/// The Cards, card info, profile, settings and redeem code screens of a returning player, against
/// the stand-in backend as its own process: each change shows at once, is kept when the server
/// accepts it and taken back when it refuses.
/// </summary>
public class CardsProfileTests : BackendTest
{
    /// <summary>
    /// Frame cap for every test: 60 * 60 = 3600 frames, one minute at 60 frames per second.
    /// </summary>
    private const int MaxFrames = 60 * 60;
    /// <summary>
    /// Written into the seeded account's sessions and into the device cookie as
    /// "session=cards-session", so the game starts already logged in.
    /// </summary>
    private const string Session = "cards-session";

    /// <summary>
    /// Set by StartAtHome once the home screen is open; null until then.
    /// </summary>
    private MenuViewController menu;
    private UserInfo user;

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator CardInfoShowsTheCardAndAnUpgradeIsKeptOrAskedForWhatIsMissing()
    {
        yield return StartAtHome();
        menu.footerViewController.OpenSection(FooterSection.CARDS);
        // The 2 seeded Pass cards against the 2 the next level needs, so only Pass shows the
        // upgrade marker.
        Assert.AreEqual("2/2", Cell(CardType.PASE).cardsLabel.text);
        Assert.IsTrue(Cell(CardType.PASE).updateContainer.activeSelf);
        Assert.IsFalse(Cell(CardType.INTERCEPTA).updateContainer.activeSelf);

        Cell(CardType.PASE).ButtonClick_Open();
        var info = menu.cardInfoViewController;
        Assert.AreEqual("Pass", info.cardNameLabel.text);
        Assert.AreEqual(Text(LocKey.PASE_DESCRIPTION), info.detailsLabel.text);
        Assert.AreEqual("1", info.cardLevelLabel.text);
        Assert.AreEqual("Power 1-4 → 2-5", info.valueLabel.text);
        Assert.AreEqual("Upgrade 5", info.upgradeLabel.text);

        // The upgrade is applied locally before the server answers: level 2 and 250 - 5 = 245
        // coins.
        info.ButtonClick_Upgrade();
        Assert.AreEqual(2, user.cardInfos[CardType.PASE].level);
        Assert.AreEqual(245, user.statsInfo.softCurrency.Value);
        // Waits for exactly one accepted request and for the label and button to reflect it; the
        // file check below then sees the server's copy.
        yield return Until(() => backend.Logged("UPGRADE_CARD -> 200") == 1 && info.cardLevelLabel.text == "2" && info.upgradeButton.interactable, "the upgrade");
        // Both cards are spent; "0/4" shows the next level's need.
        Assert.AreEqual(0, user.cardInfos[CardType.PASE].cards);
        Assert.AreEqual(2, (int)Stored("userInfo.cardInfos.PASE.level"));
        Assert.AreEqual("0/4", Cell(CardType.PASE).cardsLabel.text);

        // The next level needs 4 cards: an alert, nothing sent.
        info.ButtonClick_Upgrade();
        // Only 0 of 4 cards, so the client refuses without a request; the log count further down
        // confirms it.
        yield return Until(() => AlertShows(LocKey.CARD_UPGRADE_ERROR_CARDS), "the cards alert");
        AlertViewController.Instance.ButtonClick(0);

        // Level 6 costs 400 coins: the minishop offers some.
        menu.cardsViewController.OpenCardInfo(CardType.GAMBETA);
        // Gambeta at level 5 has 50 cards but only 245 coins, so the minishop opens instead and
        // the level stays 5.
        info.ButtonClick_Upgrade();
        Assert.AreEqual(TransitionState.OPENING, menu.minishopViewController.panel.state);
        Assert.AreEqual(MinishopViewController.TriggeredBy.CARD_UPGRADE, menu.minishopViewController.OpenedBy);
        Assert.AreEqual(5, user.cardInfos[CardType.GAMBETA].level);
        yield return Back(menu.minishopViewController);
        yield return Back(info);
        // One UPGRADE_CARD line in all: neither refused upgrade reached the server.
        Assert.AreEqual(1, backend.Logged("UPGRADE_CARD"));

        // Back on the Cards screen itself asks whether to exit.
        Input.PressKey(KeyCode.Escape);
        yield return Until(() => AlertShows(LocKey.EXIT_GAME), "the exit question");
        AlertViewController.Instance.ButtonClick(1);
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator AssignedSpecialCardJoinsTheDeckOrReplacesTheSlotTappedWhenTheDeckIsFull()
    {
        // A deck of two, so the first assigned card fills an empty slot.
        yield return StartAtHome(new JObject { ["specialCardsDeck"] = new JArray("FOUL", "MANO") });
        menu.footerViewController.OpenSection(FooterSection.CARDS);
        var deck = menu.cardsViewController.GetComponentInChildren<SpecialDeckItem>(true);

        // A special card's cell opens its info, without the level and upgrade of the common card
        // opened before; an owned one not in the deck is assigned with its button.
        var info = menu.cardInfoViewController;
        // Pass is opened first so the check below shows Foul's info drops the level and upgrade
        // labels left from a common card.
        Click(Cell(CardType.PASE), "button");
        Click(Cell(CardType.FOUL), "button");
        Assert.AreEqual(Text(LocKey.FOUL), info.cardNameLabel.text);
        // Foul is already in the deck, so it gets no assign button; Canito is owned but not in it.
        Assert.IsFalse(info.assignButton.gameObject.activeSelf);
        Assert.IsFalse(info.cardLevelLabel.isActiveAndEnabled || info.upgradeLabel.isActiveAndEnabled);
        Click(Cell(CardType.CANITO), "button");
        Assert.IsTrue(info.assignButton.gameObject.activeSelf);
        Click(info.assignButton, null);
        Assert.AreEqual(TransitionState.CLOSING, menu.cardInfoViewController.panel.state);
        // One frame lets the deck redraw: Canito lands in the third slot after Foul and Mano, and
        // the fourth stays empty.
        yield return null;
        Assert.AreEqual(Text(LocKey.CANITO), deck.slotLabels[2].text);
        Assert.AreEqual("", deck.slotLabels[3].text);

        menu.cardsViewController.OpenCardInfo(CardType.PRESION);
        menu.cardInfoViewController.ButtonClick_Assign();
        // Presion makes four: Foul, Mano, Canito, Presion.
        yield return Until(() => Stored("userInfo.specialCardsDeck").Count() == 4, "the full deck stored");

        // A full deck: the next card waits for a slot.
        menu.cardsViewController.OpenCardInfo(CardType.APILADA);
        menu.cardInfoViewController.ButtonClick_Assign();
        yield return null;
        // With four cards the new one is not added; the hint waits for a slot tap and the count
        // stays 4.
        Assert.IsTrue(deck.replacingHint.activeSelf);
        Assert.AreEqual(4, user.specialCardsDeck.Count);
        // Slot 1 held Mano, so Apilada takes its place and the order is otherwise kept.
        deck.ButtonClick_Slot(1);
        CollectionAssert.AreEqual(new[] { CardType.FOUL, CardType.APILADA, CardType.CANITO, CardType.PRESION }, user.specialCardsDeck);
        yield return null;
        Assert.IsFalse(deck.replacingHint.activeSelf);
        yield return Until(() => Stored("userInfo.specialCardsDeck").ToObject<string[]>().SequenceEqual(new[] { "FOUL", "APILADA", "CANITO", "PRESION" }), "the new deck stored");

        // Without a card waiting, a slot opens its card.
        deck.ButtonClick_Slot(2);
        Assert.AreEqual(Text(LocKey.CANITO), menu.cardInfoViewController.cardNameLabel.text);
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator ProfileShowsTheStatsAndChangesAliasAndPictureUnlessRefused()
    {
        yield return StartAtHome();
        menu.homeViewController.ButtonClick_Profile();
        var profile = menu.profileViewController;
        // From the seeded wins 5, ties 2 and losses 3.
        Assert.AreEqual("Wins: 5", profile.winsLabel.text);
        Assert.AreEqual("Draws: 2", profile.tiesLabel.text);
        Assert.AreEqual("Losses: 3", profile.lossesLabel.text);
        Assert.AreEqual("Tester", profile.userAliasInputField.text);

        profile.OnChange_AliasInputField("Striker");
        // The home screen shows the new alias before the server has stored it.
        Assert.AreEqual("Striker", menu.homeViewController.userAlias.text);
        yield return Until(() => (string)Stored("userInfo.accountInfo.alias") == "Striker", "the alias stored");

        // Three characters: refused on the client with the length alert, so the alias stays
        // Striker.
        profile.OnChange_AliasInputField("Abc");
        yield return Until(() => AlertShows("Your name must be between 4 and 15 characters long."), "the length alert");
        AlertViewController.Instance.ButtonClick(0);
        Assert.AreEqual("Striker", user.accountInfo.alias.Value);

        // Four blanks pass the length check here; the server trims and refuses them.
        profile.OnChange_AliasInputField("    ");
        // The blanks are kept locally until the server's refusal, then both labels go back to
        // Striker.
        Assert.AreEqual("    ", user.accountInfo.alias.Value);
        yield return Until(() => AlertShows(LocKey.ERROR_INVALID_DATA), "the refusal");
        AlertViewController.Instance.ButtonClick(0);
        Assert.AreEqual("Striker", profile.userAliasInputField.text);
        Assert.AreEqual("Striker", menu.homeViewController.userAlias.text);

        profile.ButtonClick_Picture();
        Assert.IsTrue(profile.pictureOptionsLayout.activeSelf);
        // Choosing an option closes the options and shows sprite Picture_3.
        profile.ButtonClick_PictureOption(3);
        Assert.IsFalse(profile.pictureOptionsLayout.activeSelf);
        Assert.AreEqual("Picture_3", profile.userPicture.sprite.name);
        yield return Until(() => (int)Stored("userInfo.accountInfo.pictureId") == 3, "the picture stored");

        // 99 is shown at once, then refused by the server and reverted to 3.
        profile.ButtonClick_PictureOption(99);
        Assert.AreEqual(99, user.accountInfo.pictureId.Value);
        yield return Until(() => AlertShows(LocKey.ERROR_INVALID_DATA), "the refusal");
        AlertViewController.Instance.ButtonClick(0);
        Assert.AreEqual(3, user.accountInfo.pictureId.Value);
        Assert.AreEqual("Picture_3", profile.userPicture.sprite.name);
        yield return Back(profile);
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator SettingsOpenCreditsDailyRewardsAndARedeemCodeThatOpensItsPack()
    {
        yield return StartAtHome();
        var settings = menu.settingsViewController;
        menu.homeViewController.ButtonClick_Settings();
        // The redeem code button is visible exactly when the game data enables it.
        Assert.AreEqual(InformationController.Instance.GameData.RedeemCodeEnabledAndroid, settings.redeemCodeButtonGo.activeSelf);
        settings.OnClick_OpenCredits();
        Assert.AreEqual(TransitionState.OPENING, settings.creditsPanel.state);
        settings.OnClick_CloseCredits();
        settings.ButtonClick_OpenDailyRewards();
        // Daily rewards replace the settings screen rather than opening over it.
        Assert.AreEqual(TransitionState.CLOSING, settings.panel.state);
        Assert.AreEqual(TransitionState.OPENING, menu.dailyRewardViewController.panel.state);
        menu.dailyRewardViewController.Close();
        menu.homeViewController.ButtonClick_Settings();
        yield return Back(settings);

        menu.homeViewController.ButtonClick_Settings();
        settings.ButtonClick_OpenRedeemCode();
        var redeem = menu.redeemCodeViewController;
        redeem.codeInputField.text = "NOPE";
        redeem.ButtonClick_RedeemCode();
        yield return Until(() => AlertShows(LocKey.INVALID_PIN), "the invalid code alert");
        AlertViewController.Instance.ButtonClick(0);
        // A refused code leaves the redeem screen open for another try.
        Assert.AreEqual(TransitionState.OPEN, redeem.panel.state);

        // While the answer is awaited, the screen takes no input.
        redeem.codeInputField.text = "welcome";
        // The second tap and the Back call come while the first request is pending and are
        // ignored; the screen stays open.
        redeem.ButtonClick_RedeemCode();
        redeem.ButtonClick_RedeemCode();
        redeem.HandleNavigationBack();
        Assert.AreEqual(TransitionState.OPEN, redeem.panel.state);
        yield return Until(() => menu.packRewardViewController.panel.state == TransitionState.OPEN, "the code's pack");
        Assert.AreNotEqual(TransitionState.OPEN, redeem.panel.state);
        Assert.AreNotEqual(TransitionState.OPEN, menu.homeViewController.panel.state);
        // One request for "welcome"; the total of 2 also counts the earlier "NOPE".
        Assert.AreEqual(1, backend.Logged("REDEEM_CODE -> 200 (code welcome: PIN #"));
        Assert.AreEqual(2, backend.Logged("REDEEM_CODE"));
        // The code was typed in lower case but is stored in capitals.
        Assert.AreEqual(new JArray("WELCOME"), Stored("redeemedCodes"));
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator RequestsTheServerCannotStoreAreTakenBackOrShowTheErrorAlert()
    {
        // Three cards, so assigning one more adds it without replacing.
        yield return StartAtHome(new JObject { ["specialCardsDeck"] = new JArray("FOUL", "MANO", "CANITO") });
        menu.footerViewController.OpenSection(FooterSection.CARDS);
        var deck = menu.cardsViewController.GetComponentInChildren<SpecialDeckItem>(true);
        // Broken before any change, so each request below fails on the server.
        StorageWorks(false);

        menu.cardsViewController.OpenCardInfo(CardType.PASE);
        menu.cardInfoViewController.ButtonClick_Upgrade();
        Assert.AreEqual(2, user.cardInfos[CardType.PASE].level);
        yield return Until(() => AlertShows(LocKey.CARD_UPGRADE_ERROR_UNKNOWN), "the upgrade error");
        AlertViewController.Instance.ButtonClick(0);
        // After the error the level, cards and coins are back to level 1, 2 cards and 250.
        Assert.AreEqual(1, user.cardInfos[CardType.PASE].level);
        Assert.AreEqual(2, user.cardInfos[CardType.PASE].cards);
        Assert.AreEqual(250, user.statsInfo.softCurrency.Value);
        yield return Until(() => menu.cardInfoViewController.cardLevelLabel.text == "1", "the level shown again");

        menu.cardsViewController.OpenCardInfo(CardType.PRESION);
        menu.cardInfoViewController.ButtonClick_Assign();
        // The deck grows to four at once and shrinks back after the 500 answer.
        Assert.AreEqual(4, user.specialCardsDeck.Count);
        yield return Until(() => user.specialCardsDeck.Count == 3 && backend.Logged("SET_DECK -> 500") == 1, "the deck taken back");

        menu.homeViewController.ButtonClick_Settings();
        menu.settingsViewController.ButtonClick_OpenRedeemCode();
        menu.redeemCodeViewController.codeInputField.text = "GOLAZO";
        menu.redeemCodeViewController.ButtonClick_RedeemCode();
        yield return Until(() => AlertShows(LocKey.ERROR_UNKNOWN_ERROR), "the redeem error");
        AlertViewController.Instance.ButtonClick(0);
        yield return Back(menu.redeemCodeViewController);

        // Replacing in a full deck: the card replaced comes back, with an alert.
        StorageWorks(true);
        menu.cardInfoViewController.Open(CardType.PRESION);
        menu.cardInfoViewController.ButtonClick_Assign();
        yield return Until(() => backend.Logged("SET_DECK -> 200") == 1, "the full deck stored");
        // The file confirms the refused upgrade and code were never written.
        Assert.AreEqual(1, (int)Stored("userInfo.cardInfos.PASE.level"), "the refused upgrade is not kept on the server either");
        Assert.AreEqual(new JArray(), Stored("redeemedCodes"));
        StorageWorks(false);
        menu.cardsViewController.OpenCardInfo(CardType.APILADA);
        menu.cardInfoViewController.ButtonClick_Assign();
        // Slot 0 held Foul; Apilada replaces it locally, then the failed request brings Foul back
        // with the connection alert.
        deck.ButtonClick_Slot(0);
        Assert.AreEqual(CardType.APILADA, user.specialCardsDeck[0]);
        yield return Until(() => AlertShows(LocKey.ERROR_CONNECTION_FAILED), "the deck error");
        CollectionAssert.AreEqual(new[] { CardType.FOUL, CardType.MANO, CardType.CANITO, CardType.PRESION }, user.specialCardsDeck);
    }

    private CommonCardItem Cell(CardType card)
    {
        // Only active cells are searched; First throws if no cell has that card.
        return menu.cardsViewController.GetComponentsInChildren<CommonCardItem>().First(c => c.cardType == card);
    }

    /// <summary>A value of the stored account, by JSON path.</summary>
    private JToken Stored(string path)
    {
        // The file is parsed anew on each call, so waits see the server's latest write; a missing
        // path gives null.
        return StoredAccount.SelectToken(path);
    }

    /// <summary>The Back key on a screen closes it.</summary>
    private IEnumerator Back(Panel screen)
    {
        // Waiting for OPEN first keeps Escape from reaching a screen still in its opening
        // transition.
        yield return Until(() => screen.panel.state == TransitionState.OPEN, screen.name + " to open");
        Input.PressKey(KeyCode.Escape);
        yield return Until(() => screen.panel.state == TransitionState.CLOSE, screen.name + " to close");
    }

    /// <summary>
    /// Starts the game for an account past the tutorial (level 3, 250 coins, 2 Pass cards, Dribble
    /// at level 5, five special cards), with the device's cookie of its session, up to the home screen.
    /// </summary>
    private IEnumerator StartAtHome(JObject changes = null)
    {
        // The base account from PlayedUserInfo with 250 coins and the win, tie and loss counts the
        // profile test checks.
        var userInfo = PlayedUserInfo(new JObject { ["levelExperience"] = 60, ["softCurrency"] = 250, ["wins"] = 5, ["ties"] = 2, ["losses"] = 3 });
        // MergeNullValueHandling.Merge writes the null entries below as JSON nulls; the default
        // would skip them.
        var settings = new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace, MergeNullValueHandling = MergeNullValueHandling.Merge };
        userInfo.Merge(new JObject
        {
            ["cardInfos"] = new JObject
            {
                ["PASE"] = new JObject { ["cards"] = 2 }, ["GAMBETA"] = new JObject { ["level"] = 5, ["cards"] = 50 },
                ["MANO"] = null, ["CANITO"] = null, ["PRESION"] = null, ["APILADA"] = null, ["SIGA_SIGA"] = null
            }
        }, settings);
        // The test's changes are merged last, so a given specialCardsDeck replaces the shipped
        // array.
        userInfo.Merge(changes ?? new JObject(), settings);
        SeedAccount(userInfo, Session);
        yield return Launch(() => HomeOpen, "the home screen");
        // Read after the home screen opens, when the menu and user data exist.
        menu = Menu;
        user = User;
    }
}
