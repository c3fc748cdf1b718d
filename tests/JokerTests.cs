/*
 * Unity play-mode tests that drive a real match scene through coroutines to check how a joker card
 * played as a dribble (GAMBETA) turns out when the defender answers with a tackle (BARRIDA). Each
 * test builds a helper GameObject that survives scene loads and runs coroutines on it. Startup
 * loads the scene, opens the match view and waits until the match has started, filling the shared
 * match and player fields. The test then queues play-card actions one at a time, waiting for each
 * to finish, asserts the resulting state, and runs TearDown.
 */
using System.Collections;
using GALSAREN;
using NUnit.Framework;
using Stores;
using UnityEngine;
using UnityEngine.SceneManagement;

public class JokerTests : MonoBehaviour {
    /// <summary>
    /// Set only by Startup, once the match has started. The tests read them afterwards, so they are
    /// valid only after Startup's coroutine has finished.
    /// </summary>
    private Match match;
    private MatchPlayer p1;
    private MatchPlayer p2;

    /// <summary>
    /// The frame yielded after LoadScene lets the scene load finish, so the singletons read below
    /// belong to the new scene. Test user data is set before Open so the view has it. The
    /// started-check is polled once per frame, and the players are read only after it passes.
    /// </summary>
    private IEnumerator Startup(MatchInfo matchInfo) {
        SceneManager.LoadScene("MatchTest");
        yield return null;
        Singleton<InformationController>.Instance.UserInfo = UserInfo.GetTestData();
        var matchViewController = Singleton<MatchViewController>.Instance;
        matchViewController.Open("test", matchInfo, false);
        MEC.Timing.RunCoroutine(matchViewController._StartMatch());
        match = matchViewController.Match;
        while (!match.HasMatchStarted()) {
            yield return null;
        }
        // p1 is whichever player the match reports as offensive, not necessarily the first entry
        // in MatchInfo.
        p1 = match.GetOffensivePlayer();
        p2 = match.GetDefensivePlayer();
    }
    /// <summary>
    /// Closes the view before leaving the scene, then loads the empty scene. After one more frame
    /// it destroys the object holding the DontDestroyOnLoad component, so the next test starts from
    /// a fresh match.
    /// </summary>
    private IEnumerator TearDown() {
        Singleton<MatchViewController>.Instance.Close();
        SceneManager.LoadScene("Empty");
        yield return null;
        Destroy(FindObjectOfType<DontDestroyOnLoad>().gameObject);
        yield return null;
    }

    [UnityEngine.TestTools.UnityTest]
    public IEnumerator JokerFoulAutomaticNoCardTest() {
        // Coroutines run on this helper component, and DontDestroyOnLoad keeps it alive across the
        // scene changes in Startup and TearDown. Startup still writes the fields of the instance
        // running the test, because the iterator belongs to this instance.
        var testGo = new GameObject();
        var tests = testGo.AddComponent<JokerTests>();
        DontDestroyOnLoad(testGo);
        yield return tests.StartCoroutine(Startup(CreateMatchInfo(CardType.SUPER_DEFENSA)));

        // p1 plays its power-5 joker and declares it as GAMBETA through the last argument. The
        // wait loop ends when the action is fully executed or the queue empties, whichever comes
        // first.
        var action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(p1, p1.GetCardOfTypeInHandWithValueEqualTo(CardType.JOKER, 5).Id, false, -1, CardType.GAMBETA);
        match.AddActionToQueue(action);
        while (match.HasActions() && !action.FullyExecuted) {
            yield return null;
        }
        // p2 answers with its power-5 tackle, which matches the joker's power.
        action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(p2, p2.GetCardOfTypeInHandWithValueEqualTo(CardType.BARRIDA, 5).Id);
        match.AddActionToQueue(action);
        while (match.HasActions() && !action.FullyExecuted) {
            yield return null;
        }

        // After the foul, p1 keeps the ball and the turn at ball stage 1, with no pending last
        // action. The SUPER_DEFENSA special is never played here.
        Assert.IsTrue(match.PlayerWithBall == p1);
        Assert.IsTrue(match.GetActivePlayer() == p1);
        Assert.IsTrue(p1.BallStage == 1);
        Assert.IsFalse(match.HasLastAction());

        yield return tests.StartCoroutine(TearDown());
        Destroy(testGo);
        yield return null;
    }

    [UnityEngine.TestTools.UnityTest]
    public IEnumerator JokerFoulRedCardTest() {
        var testGo = new GameObject();
        var tests = testGo.AddComponent<JokerTests>();
        DontDestroyOnLoad(testGo);
        // Both players get a TARJETA_ROJA special, which p1 plays after the foul.
        yield return tests.StartCoroutine(Startup(CreateMatchInfo(CardType.TARJETA_ROJA)));

        var action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(p1, p1.GetCardOfTypeInHandWithValueEqualTo(CardType.JOKER, 5).Id, false, -1, CardType.GAMBETA);
        match.AddActionToQueue(action);
        while (match.HasActions() && !action.FullyExecuted) {
            yield return null;
        }
        action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(p2, p2.GetCardOfTypeInHandWithValueEqualTo(CardType.BARRIDA, 5).Id);
        match.AddActionToQueue(action);
        while (match.HasActions() && !action.FullyExecuted) {
            yield return null;
        }
        // p1's only special card is the red card from CreateMatchInfo, so this lookup finds it.
        action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(p1, p1.GetCardOfTypeInHand(CardType.TARJETA_ROJA).Id);
        match.AddActionToQueue(action);
        while (match.HasActions() && !action.FullyExecuted) {
            yield return null;
        }

        // The red card marks p2, while ball, turn and stage end up as in the no-card test.
        Assert.IsTrue(p2.RedCard);
        Assert.IsTrue(match.PlayerWithBall == p1);
        Assert.IsTrue(match.GetActivePlayer() == p1);
        Assert.IsTrue(p1.BallStage == 1);
        Assert.IsFalse(match.HasLastAction());

        yield return tests.StartCoroutine(TearDown());
        Destroy(testGo);
        yield return null;
    }

    [UnityEngine.TestTools.UnityTest]
    public IEnumerator JokerFoulWhileHavingRedCardTest() {
        var testGo = new GameObject();
        var tests = testGo.AddComponent<JokerTests>();
        DontDestroyOnLoad(testGo);
        yield return tests.StartCoroutine(Startup(CreateMatchInfo(CardType.SUPER_DEFENSA)));

        // p2 starts this test already marked with a red card, before any action is queued.
        p2.RedCard = true;

        var action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(p1, p1.GetCardOfTypeInHandWithValueEqualTo(CardType.JOKER, 5).Id, false, -1, CardType.GAMBETA);
        match.AddActionToQueue(action);
        while (match.HasActions() && !action.FullyExecuted) {
            yield return null;
        }
        // p2 tackles with its power-6 card here instead of the power-5 one.
        action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(p2, p2.GetCardOfTypeInHandWithValueEqualTo(CardType.BARRIDA, 6).Id);
        match.AddActionToQueue(action);
        while (match.HasActions() && !action.FullyExecuted) {
            yield return null;
        }

        Assert.IsTrue(match.PlayerWithBall == p1);
        Assert.IsTrue(match.GetActivePlayer() == p1);
        Assert.IsTrue(p1.BallStage == 1);
        Assert.IsFalse(match.HasLastAction());

        yield return tests.StartCoroutine(TearDown());
        Destroy(testGo);
        yield return null;
    }

    /// <summary>
    /// Both players get the same special card type. p1 holds a 5/5 joker and a 6/6 GAMBETA/BARRIDA
    /// card, and p2 holds 5/5 and 6/6 GAMBETA/BARRIDA cards. The tests look cards up by type and
    /// power, so changing these values breaks those lookups. All ids come from one generator, so
    /// they differ across both players.
    /// </summary>
    private static MatchInfo CreateMatchInfo(CardType specialCardType) {
        var cardIdGenerator = new MatchCardIdGenerator();
        var matchInfo = new MatchInfo {
            Players = new[]
            {
                new MatchParticipantInfo()
                {
                    Alias = "player1",
                    PictureId = 0,
                    UserId = 1,
                    CommonCards = new System.Collections.Generic.List<MatchCommonCardInfo>
                    {
                        new MatchCommonCardInfo
                        {
                            Id = cardIdGenerator.GenerateId(),
                            OffensiveCardType = CardType.JOKER,
                            DefensiveCardType = CardType.JOKER,
                            OffensivePower = 5,
                            DefensivePower = 5
                        },
                        new MatchCommonCardInfo
                        {
                            Id = cardIdGenerator.GenerateId(),
                            OffensiveCardType = CardType.GAMBETA,
                            DefensiveCardType = CardType.BARRIDA,
                            OffensivePower = 6,
                            DefensivePower = 6
                        }
                    },
                    SpecialCards = new System.Collections.Generic.List<MatchSpecialCardInfo>
                    {
                        new MatchSpecialCardInfo
                        {
                            Id = cardIdGenerator.GenerateId(),
                            CardType = specialCardType
                        }
                    }
                },
                new MatchParticipantInfo()
                {
                    Alias = "player2",
                    PictureId = 0,
                    UserId = 2,
                    CommonCards = new System.Collections.Generic.List<MatchCommonCardInfo>
                    {
                        new MatchCommonCardInfo
                        {
                            Id = cardIdGenerator.GenerateId(),
                            OffensiveCardType = CardType.GAMBETA,
                            DefensiveCardType = CardType.BARRIDA,
                            OffensivePower = 5,
                            DefensivePower = 5
                        },
                        new MatchCommonCardInfo
                        {
                            Id = cardIdGenerator.GenerateId(),
                            OffensiveCardType = CardType.GAMBETA,
                            DefensiveCardType = CardType.BARRIDA,
                            OffensivePower = 6,
                            DefensivePower = 6
                        }
                    },
                    SpecialCards = new System.Collections.Generic.List<MatchSpecialCardInfo>
                    {
                        new MatchSpecialCardInfo
                        {
                            Id = cardIdGenerator.GenerateId(),
                            CardType = specialCardType
                        }
                    }
                }
            }
        };
        // Player 1 (UserId 1) is named as the initial player.
        matchInfo.InitialPlayer = matchInfo.Players[0].UserId;
        return matchInfo;
    }
}
