/*
 * Plays a shot against a goalkeeper answer in a two-player match built from fixed decks, and
 * checks who has the ball, who is active, the stage, the score and that no action is pending. Each
 * test makes a new GameObject with a KickTests component kept across scene loads and runs Kick on
 * it, since Kick loads the MatchTest scene; Kick still writes this instance's match, p1 and p2
 * fields, which the test then asserts on. Kick queues the attacker's shot of 9, then a save chosen
 * lower, higher or equal to it with optional modifiers and a luck outcome, and plays the
 * attacker's luck choice if one is given. TearDown closes the match view and clears the kept
 * objects.
 */
using System.Collections;
using GALSAREN;
using NUnit.Framework;
using Stores;
using UnityEngine;
using UnityEngine.SceneManagement;

public class KickTests : MonoBehaviour {
    /// <summary>
    /// How the defender's save is chosen against the shot: SCORE a lower value, SAVE a higher
    /// value, TIE an equal value.
    /// </summary>
    private enum KickOutcome {
        SCORE,
        SAVE,
        TIE
    }

    /// <summary>
    /// Set by Kick and read by the test's assertions after Kick has finished.
    /// </summary>
    private Match match;
    private MatchPlayer p1;
    private MatchPlayer p2;

    private IEnumerator TearDown() {
        Singleton<MatchViewController>.Instance.Close();
        SceneManager.LoadScene("Empty");
        // Waits a frame so the loaded scene is in place before the kept object is destroyed.
        yield return null;
        // Removes the first object found with a DontDestroyOnLoad component, which would otherwise
        // outlive the scene load into the next test.
        Destroy(FindObjectOfType<DontDestroyOnLoad>().gameObject);
        yield return null;
    }

    [UnityEngine.TestTools.UnityTest]
    public IEnumerator KickAndGoalTest() {
        var testGo = new GameObject();
        // StartCoroutine needs a component on a GameObject, so the coroutines run on this new
        // component, kept alive across Kick's scene load.
        var kickTests = testGo.AddComponent<KickTests>();
        DontDestroyOnLoad(testGo);
        // Shot of 9 at stage 4 against a lower save, no modifiers and no luck outcome.
        yield return kickTests.StartCoroutine(Kick(4, KickOutcome.SCORE, LuckOutcomeType.NONE));

        // A goal gives the ball to the defender at stage 1, with the attacker's score at 1 and
        // nothing left queued.
        Assert.IsTrue(match.PlayerWithBall == p2);
        Assert.IsTrue(match.GetActivePlayer() == p2);
        Assert.IsTrue(p2.BallStage == 1);
        Assert.IsTrue(p1.score == 1);
        Assert.IsFalse(match.HasLastAction());
        yield return kickTests.StartCoroutine(TearDown());
        Destroy(testGo);
        yield return null;
    }

    [UnityEngine.TestTools.UnityTest]
    public IEnumerator KickAndSaveTest() {
        var testGo = new GameObject();
        var kickTests = testGo.AddComponent<KickTests>();
        DontDestroyOnLoad(testGo);
        yield return kickTests.StartCoroutine(Kick(4, KickOutcome.SAVE, LuckOutcomeType.NONE));

        Assert.IsTrue(match.PlayerWithBall == p2);
        Assert.IsTrue(match.GetActivePlayer() == p2);
        Assert.IsTrue(p2.BallStage == 1);
        Assert.IsTrue(p1.score == 0);
        Assert.IsFalse(match.HasLastAction());
        yield return kickTests.StartCoroutine(TearDown());
        Destroy(testGo);
        yield return null;
    }

    [UnityEngine.TestTools.UnityTest]
    public IEnumerator KickAndTieWithGoalTest() {
        var testGo = new GameObject();
        var kickTests = testGo.AddComponent<KickTests>();
        DontDestroyOnLoad(testGo);
        // An equal save ties; the luck choice GOL turns the tie into a goal.
        yield return kickTests.StartCoroutine(Kick(4, KickOutcome.TIE, LuckOutcomeType.GOL));

        Assert.IsTrue(match.PlayerWithBall == p2);
        Assert.IsTrue(match.GetActivePlayer() == p2);
        Assert.IsTrue(p2.BallStage == 1);
        Assert.IsTrue(p1.score == 1);
        Assert.IsFalse(match.HasLastAction());
        yield return kickTests.StartCoroutine(TearDown());
        Destroy(testGo);
        yield return null;
    }
    [UnityEngine.TestTools.UnityTest]
    public IEnumerator KickAndTieWithGoalPostTest() {
        var testGo = new GameObject();
        var kickTests = testGo.AddComponent<KickTests>();
        DontDestroyOnLoad(testGo);
        // Tie resolved with PALO: no goal, and the attacker keeps the ball at stage 4 and plays
        // on.
        yield return kickTests.StartCoroutine(Kick(4, KickOutcome.TIE, LuckOutcomeType.PALO));

        Assert.IsTrue(match.PlayerWithBall == p1);
        Assert.IsTrue(match.GetActivePlayer() == p1);
        Assert.IsTrue(p1.BallStage == 4);
        Assert.IsTrue(p1.score == 0);
        Assert.IsFalse(match.HasLastAction());
        yield return kickTests.StartCoroutine(TearDown());
        Destroy(testGo);
        yield return null;
    }

    [UnityEngine.TestTools.UnityTest]
    public IEnumerator KickAndSaveWithPressureTest() {
        var testGo = new GameObject();
        var kickTests = testGo.AddComponent<KickTests>();
        DontDestroyOnLoad(testGo);
        // A lower save is picked as for SCORE, but with PRESION played on it the shot does not
        // score and the defender wins the ball.
        yield return kickTests.StartCoroutine(Kick(4, KickOutcome.SCORE, LuckOutcomeType.PALO, CardType.NONE, CardType.PRESION));

        Assert.IsTrue(match.PlayerWithBall == p2);
        Assert.IsTrue(match.GetActivePlayer() == p2);
        Assert.IsTrue(p2.BallStage == 1);
        Assert.IsTrue(p1.score == 0);
        Assert.IsFalse(match.HasLastAction());
        yield return kickTests.StartCoroutine(TearDown());
        Destroy(testGo);
        yield return null;
    }

    [UnityEngine.TestTools.UnityTest]
    public IEnumerator KickAndGoalWithBombazo() {
        var testGo = new GameObject();
        var kickTests = testGo.AddComponent<KickTests>();
        DontDestroyOnLoad(testGo);
        // A shot from stage 3 with BOMBAZO_DE_AFUERA_DEL_AREA as the attacker's modifier scores
        // against a lower save.
        yield return kickTests.StartCoroutine(Kick(3, KickOutcome.SCORE, LuckOutcomeType.NONE, CardType.BOMBAZO_DE_AFUERA_DEL_AREA));

        Assert.IsTrue(match.PlayerWithBall == p2);
        Assert.IsTrue(match.GetActivePlayer() == p2);
        Assert.IsTrue(p2.BallStage == 1);
        Assert.IsTrue(p1.score == 1);
        Assert.IsFalse(match.HasLastAction());
        yield return kickTests.StartCoroutine(TearDown());
        Destroy(testGo);
        yield return null;
    }

    [UnityEngine.TestTools.UnityTest]
    public IEnumerator KickAndSaveWithOutOfAreaGoalieTest() {
        var testGo = new GameObject();
        var kickTests = testGo.AddComponent<KickTests>();
        DontDestroyOnLoad(testGo);
        // A shot from stage 1 with VE_ARQUERO_ADELANTADO as modifier is saved by a higher save;
        // the defender gets the ball.
        yield return kickTests.StartCoroutine(Kick(1, KickOutcome.SAVE, LuckOutcomeType.NONE, CardType.VE_ARQUERO_ADELANTADO));

        Assert.IsTrue(match.PlayerWithBall == p2);
        Assert.IsTrue(match.GetActivePlayer() == p2);
        Assert.IsTrue(p2.BallStage == 1);
        Assert.IsTrue(p1.score == 0);
        Assert.IsFalse(match.HasLastAction());
        yield return kickTests.StartCoroutine(TearDown());
        Destroy(testGo);
        yield return null;
    }

    private IEnumerator Kick(int stage, KickOutcome kickOutcome, LuckOutcomeType luckOutcomeType, CardType attackerModifierCardType = CardType.NONE, CardType defenderModifierCardType = CardType.NONE) {
        SceneManager.LoadScene("MatchTest");
        // The scene load takes effect on the next frame, so the singletons are read only after
        // this.
        yield return null;
        // Must come before Open, because CreateKickMatchInfo takes the attacker's user id from
        // this UserInfo.
        Singleton<InformationController>.Instance.UserInfo = UserInfo.GetTestData();
        var matchViewController = Singleton<MatchViewController>.Instance;
        matchViewController.Open("penaltytest", CreateKickMatchInfo());
        MEC.Timing.RunCoroutine(matchViewController._StartMatch());
        match = matchViewController.Match;
        // The players exist only once the match has started.
        while (!match.HasMatchStarted()) {
            yield return null;
        }

        p1 = match.GetOffensivePlayer();
        p2 = match.GetDefensivePlayer();
        p1.BallStage = stage;
        // -1 is passed as the modifier id when no modifier is played.
        var offensiveModifierCardId = -1;
        if (attackerModifierCardType != CardType.NONE) {
            offensiveModifierCardId = p1.GetCardOfTypeInHand(attackerModifierCardType).Id;
        }
        var action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(p1, p1.GetCardOfTypeInHandWithValueEqualTo(CardType.TIRO_AL_ARCO, 9).Id, false, offensiveModifierCardId);
        match.AddActionToQueue(action);
        // Stops waiting once the shot has fully executed or the queue is empty.
        while (matchViewController.Match.HasActions() && !action.FullyExecuted) {
            yield return null;
        }

        var defensiveModifierCardId = -1;
        if (defenderModifierCardType != CardType.NONE) {
            defensiveModifierCardId = p2.GetCardOfTypeInHand(defenderModifierCardType).Id;
        }

        switch (kickOutcome) {
            case KickOutcome.SCORE: {
                    // The save is the counter type of the card just played, with a value below the
                    // attack value the action reports; action now refers to the shot, and is
                    // replaced by the save here.
                    action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(p2, p2.GetCardOfTypeInHandWithValueLessThan(action.GetPlayedCardType().GetCounterCardType(), action.GetPlayedCardValue()).Id, false, defensiveModifierCardId, CardType.NONE, luckOutcomeType);
                }
                break;
            case KickOutcome.SAVE: {
                    action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(p2, p2.GetCardOfTypeInHandWithValueGreaterThan(action.GetPlayedCardType().GetCounterCardType(), action.GetPlayedCardValue()).Id, false, defensiveModifierCardId, CardType.NONE, luckOutcomeType);
                }
                break;
            case KickOutcome.TIE: {
                    action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(p2, p2.GetCardOfTypeInHandWithValueEqualTo(action.GetPlayedCardType().GetCounterCardType(), action.GetPlayedCardValue()).Id, false, defensiveModifierCardId, CardType.NONE, luckOutcomeType);
                }
                break;
        }
        // From here action is the save, so the wait below tracks it.
        match.AddActionToQueue(action);

        while (match.HasActions() && !action.FullyExecuted) {
            yield return null;
        }

        // A tied shot gives the attacker a luck choice, which is a turn of its own.
        if (p1.hasLuckChoice) {
            // Card id -1 plays no card: the turn only carries the luck outcome chosen for the tie.
            action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(p1, -1, false, luckOutcomeType: luckOutcomeType);
            match.AddActionToQueue(action);
            while (match.HasActions() && !action.FullyExecuted) {
                yield return null;
            }
        }
    }

    /// <summary>
    /// The attacker is the logged-in user from InformationController and the defender a fixed id;
    /// InitialPlayer is the first participant, so the attacker starts.
    /// </summary>
    private static MatchInfo CreateKickMatchInfo() {
        // One generator serves both players' decks, so all card ids in the match come from the
        // same sequence.
        var cardIdGenerator = new MatchCardIdGenerator();
        var matchInfo = new MatchInfo {
            Players = new[] {
                CreateKickOffensiveMatchParticipantInfo(cardIdGenerator, Singleton<InformationController>.Instance.UserInfo.accountInfo.userId),
                CreateKickDefensiveMatchParticipantInfo(cardIdGenerator, 1337)
            }
        };
        matchInfo.InitialPlayer = matchInfo.Players[0].UserId;
        return matchInfo;
    }

    private static MatchParticipantInfo CreateKickOffensiveMatchParticipantInfo(MatchCardIdGenerator cardIdGenerator, long userId) {
        const string alias = "alias";
        return new MatchParticipantInfo
        {
            Alias = alias,
            PictureId = 0,
            UserId = userId,
            CommonCards = CreateKickOffensiveCommonDeck(cardIdGenerator),
            SpecialCards = CreateKickOffensiveSpecialDeck(cardIdGenerator)
        };

    }
    private static MatchParticipantInfo CreateKickDefensiveMatchParticipantInfo(MatchCardIdGenerator cardIdGenerator, long userId) {
        const string alias = "alias";
        return new MatchParticipantInfo
        {
            Alias = alias,
            PictureId = 0,
            UserId = userId,
            CommonCards = CreateKickDefensiveCommonDeck(cardIdGenerator),
            SpecialCards = CreateKickDefensiveSpecialDeck(cardIdGenerator)
        };
    }

    /// <summary>
    /// Five common cards with TIRO_AL_ARCO and ATAJADA faces at powers 11, 10, 9, 8 and 7, giving
    /// values above, equal to and below the shot of 9.
    /// </summary>
    public static System.Collections.Generic.List<MatchCommonCardInfo> CreateKickOffensiveCommonDeck(MatchCardIdGenerator cardIdGenerator) {
        var commonDeck = new System.Collections.Generic.List<MatchCommonCardInfo>
        {
            new MatchCommonCardInfo
            {
                Id = cardIdGenerator.GenerateId(),
                OffensiveCardType = CardType.TIRO_AL_ARCO,
                DefensiveCardType = CardType.ATAJADA,
                OffensivePower = 11,
                DefensivePower = 11
            },
            new MatchCommonCardInfo
            {
                Id = cardIdGenerator.GenerateId(),
                OffensiveCardType = CardType.TIRO_AL_ARCO,
                DefensiveCardType = CardType.ATAJADA,
                OffensivePower = 10,
                DefensivePower = 10
            },
            new MatchCommonCardInfo
            {
                Id = cardIdGenerator.GenerateId(),
                OffensiveCardType = CardType.TIRO_AL_ARCO,
                DefensiveCardType = CardType.ATAJADA,
                OffensivePower = 9,
                DefensivePower = 9
            },
            new MatchCommonCardInfo
            {
                Id = cardIdGenerator.GenerateId(),
                OffensiveCardType = CardType.TIRO_AL_ARCO,
                DefensiveCardType = CardType.ATAJADA,
                OffensivePower = 8,
                DefensivePower = 8
            },
            new MatchCommonCardInfo
            {
                Id = cardIdGenerator.GenerateId(),
                OffensiveCardType = CardType.TIRO_AL_ARCO,
                DefensiveCardType = CardType.ATAJADA,
                OffensivePower = 7,
                DefensivePower = 7
            }
        };
        return commonDeck;
    }

    /// <summary>
    /// Same five cards as the attacker's, so the defender has saves of 11 and 10 for SAVE, 9 for
    /// TIE, and 8 and 7 for SCORE.
    /// </summary>
    public static System.Collections.Generic.List<MatchCommonCardInfo> CreateKickDefensiveCommonDeck(MatchCardIdGenerator cardIdGenerator) {
        var commonDeck = new System.Collections.Generic.List<MatchCommonCardInfo>
        {
            new MatchCommonCardInfo
            {
                Id = cardIdGenerator.GenerateId(),
                OffensiveCardType = CardType.TIRO_AL_ARCO,
                DefensiveCardType = CardType.ATAJADA,
                OffensivePower = 11,
                DefensivePower = 11
            },
            new MatchCommonCardInfo
            {
                Id = cardIdGenerator.GenerateId(),
                OffensiveCardType = CardType.TIRO_AL_ARCO,
                DefensiveCardType = CardType.ATAJADA,
                OffensivePower = 10,
                DefensivePower = 10
            },
            new MatchCommonCardInfo
            {
                Id = cardIdGenerator.GenerateId(),
                OffensiveCardType = CardType.TIRO_AL_ARCO,
                DefensiveCardType = CardType.ATAJADA,
                OffensivePower = 9,
                DefensivePower = 9
            },
            new MatchCommonCardInfo
            {
                Id = cardIdGenerator.GenerateId(),
                OffensiveCardType = CardType.TIRO_AL_ARCO,
                DefensiveCardType = CardType.ATAJADA,
                OffensivePower = 8,
                DefensivePower = 8
            },
            new MatchCommonCardInfo
            {
                Id = cardIdGenerator.GenerateId(),
                OffensiveCardType = CardType.TIRO_AL_ARCO,
                DefensiveCardType = CardType.ATAJADA,
                OffensivePower = 7,
                DefensivePower = 7
            }
        };
        return commonDeck;
    }

    /// <summary>
    /// The two attacking modifiers used by the stage 3 and stage 1 tests.
    /// </summary>
    public static System.Collections.Generic.List<MatchSpecialCardInfo> CreateKickOffensiveSpecialDeck(MatchCardIdGenerator cardIdGenerator) {
        var specialDeck = new System.Collections.Generic.List<MatchSpecialCardInfo>
        {
            new MatchSpecialCardInfo
            {
                Id = cardIdGenerator.GenerateId(),
                CardType = CardType.BOMBAZO_DE_AFUERA_DEL_AREA
            },
            new MatchSpecialCardInfo
            {
                Id = cardIdGenerator.GenerateId(),
                CardType = CardType.VE_ARQUERO_ADELANTADO
            }
        };
        return specialDeck;
    }

    /// <summary>
    /// Only PRESION, the modifier the pressure test plays on the save.
    /// </summary>
    public static System.Collections.Generic.List<MatchSpecialCardInfo> CreateKickDefensiveSpecialDeck(MatchCardIdGenerator cardIdGenerator) {
        var specialDeck = new System.Collections.Generic.List<MatchSpecialCardInfo>
        {
            new MatchSpecialCardInfo
            {
                Id = cardIdGenerator.GenerateId(),
                CardType = CardType.PRESION
            }
        };
        return specialDeck;
    }

    public static System.Collections.Generic.List<MatchSpecialCardInfo> CreateEmptySpecialDeck() {
        // A new empty list on each call, so callers never share one list.
        var specialDeck = new System.Collections.Generic.List<MatchSpecialCardInfo>();
        return specialDeck;
    }
}
