/*
 * Play-mode tests that load the MatchTest scene, open a match built from a hand-made MatchInfo,
 * drive it by queueing play-card actions and check the half-time switch. Each test creates a host
 * GameObject that survives scene loads and runs Startup and TearDown on it as coroutines. Startup
 * fills the match, p1 and p2 fields, so it must finish before any action is created. After
 * queueing each action, the test waits frame by frame until that action has run. The two static
 * builders supply the decks: CreateMatchInfo can trim player2's hand, and CreateFreeKickMatchInfo
 * gives each player a single common card.
 */
using System.Collections;
using System.Collections.Generic;
using GALSAREN;
using NUnit.Framework;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;

public class SecondTimeTests : MonoBehaviour
{
    /// <summary>
    /// Startup fills these and the test bodies read them. The Startup iterator is created from the
    /// runner's own instance, so these fields live on that instance even though the host component
    /// runs the coroutine.
    /// </summary>
    private Match match;
    private MatchPlayer p1;
    private MatchPlayer p2;

    /// <summary>
    /// Once the match reports that it has started, records which player is offensive and which is
    /// defensive; the tests then act through those two references.
    /// </summary>
    private IEnumerator Startup(MatchInfo matchInfo)
    {
        SceneManager.LoadScene("MatchTest");

        // LoadScene takes effect on the next frame, so the singletons below are fetched only after
        // the new scene's objects exist.
        yield return null;
        
        Singleton<InformationController>.Instance.UserInfo = UserInfo.GetTestData();
        MatchViewController controller = Singleton<MatchViewController>.Instance;
        controller.Open("test", matchInfo, false, false);
        // _StartMatch runs on MEC's own scheduler rather than as a Unity coroutine, so nothing
        // here waits on it directly; the loop below polls HasMatchStarted once a frame instead.
        MEC.Timing.RunCoroutine(controller._StartMatch());

        match = controller.Match;

        while (!match.HasMatchStarted())
        {
            yield return null;
        }

        // Roles are read only after start, and later asserts compare against these exact
        // references, so p1 is whichever side was offensive at that moment.
        p1 = match.GetOffensivePlayer();
        p2 = match.GetDefensivePlayer();
    }

    /// <summary>
    /// Closes the match view, switches to the Empty scene and, one frame later, destroys the object
    /// that holds the DontDestroyOnLoad component, so the next test's Startup begins without it. If
    /// no such object is found, the .gameObject access throws.
    /// </summary>
    private IEnumerator TearDown()
    {
        Singleton<MatchViewController>.Instance.Close();
        SceneManager.LoadScene("Empty");

        yield return null;

        Destroy(FindObjectOfType<DontDestroyOnLoad>().gameObject);

        yield return null;
    }
    
    /// <summary>
    /// Runs two full exchanges of p1 playing GAMBETA and p2 answering BARRIDA. After the first, the
    /// match must still be in the first half with p1 on the ball at stage 2; after the second, it
    /// must be in the second half with p2 on the ball at stage 1.
    /// </summary>
    [UnityTest]
    public IEnumerator SecondTimeTest()
    {
        // this hack is necessary because a Component must belong to an active GameObject for it to be running
        var testGo = new GameObject();
        var tests = testGo.AddComponent<SecondTimeTests>();
        // Keeps the host alive through the LoadScene calls in Startup and TearDown; otherwise the
        // scene change would destroy the host and stop the coroutines it runs.
        DontDestroyOnLoad(testGo);
        
        yield return tests.StartCoroutine(Startup(CreateMatchInfo(false)));

        match.roundTurn = 1;

        PlayTurnAction action;

        // Every common card in CreateMatchInfo has GAMBETA as its offensive type and BARRIDA as
        // its defensive type, so each player can find a card for the type asked of it here.
        action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(p1, p1.GetCardOfTypeInHand(CardType.GAMBETA).Id, false, -1, CardType.NONE, LuckOutcomeType.NONE);
        match.AddActionToQueue(action);

        // Waits until the action reports FullyExecuted. The HasActions check also ends the wait
        // once the queue is empty, so the loop never outlasts the queue.
        while (match.HasActions() && !action.FullyExecuted)
        {
            yield return null;
        }

        action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(p2, p2.GetCardOfTypeInHand(CardType.BARRIDA).Id, false, -1, CardType.NONE, LuckOutcomeType.NONE);
        match.AddActionToQueue(action);

        while (match.HasActions() && !action.FullyExecuted)
        {
            yield return null;
        }
        
        // State after one exchange: still the first half, p1 keeps both ball and turn at BallStage
        // 2, and no last action is pending.
        Assert.IsFalse(match.IsSecondTime);
        Assert.IsTrue(match.PlayerWithBall == p1);
        Assert.IsTrue(match.GetActivePlayer() == p1);
        Assert.IsTrue(p1.BallStage == 2);
        Assert.IsFalse(match.HasLastAction());

        // p1 was built with two common cards, one for each exchange.
        action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(p1, p1.GetCardOfTypeInHand(CardType.GAMBETA).Id, false, -1, CardType.NONE, LuckOutcomeType.NONE);
        match.AddActionToQueue(action);

        while (match.HasActions() && !action.FullyExecuted)
        {
            yield return null;
        }

        action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(p2, p2.GetCardOfTypeInHand(CardType.BARRIDA).Id, false, -1, CardType.NONE, LuckOutcomeType.NONE);
        match.AddActionToQueue(action);

        while (match.HasActions() && !action.FullyExecuted)
        {
            yield return null;
        }

        // The second exchange ends the half: ball and turn pass to p2, and the ball stage starts
        // again at 1.
        Assert.IsTrue(match.IsSecondTime);
        Assert.IsTrue(match.PlayerWithBall == p2);
        Assert.IsTrue(match.GetActivePlayer() == p2);
        Assert.IsTrue(p2.BallStage == 1);
        Assert.IsFalse(match.HasLastAction());

        yield return tests.StartCoroutine(TearDown());

        Object.Destroy(testGo);

        yield return null;
    }

    /// <summary>
    /// Uses the same deck except that player2 gets one common card (oneCardLess). p2 plays that
    /// card in the first exchange, so the second exchange is p1's card alone, and the half must
    /// still switch with that card left unanswered on the table.
    /// </summary>
    [UnityTest]
    public IEnumerator SecondTimeWithCardOnTableTest()
    {
        // this hack is necessary because a Component must belong to an active GameObject for it to be running
        var testGo = new GameObject();
        var tests = testGo.AddComponent<SecondTimeTests>();
        DontDestroyOnLoad(testGo);
        
        yield return tests.StartCoroutine(Startup(CreateMatchInfo(true)));

        match.roundTurn = 1;

        PlayTurnAction action;

        action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(p1, p1.GetCardOfTypeInHand(CardType.GAMBETA).Id, false, -1, CardType.NONE, LuckOutcomeType.NONE);
        match.AddActionToQueue(action);

        while (match.HasActions() && !action.FullyExecuted)
        {
            yield return null;
        }

        action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(p2, p2.GetCardOfTypeInHand(CardType.BARRIDA).Id, false, -1, CardType.NONE, LuckOutcomeType.NONE);
        match.AddActionToQueue(action);

        while (match.HasActions() && !action.FullyExecuted)
        {
            yield return null;
        }
        
        Assert.IsFalse(match.IsSecondTime);
        Assert.IsTrue(match.PlayerWithBall == p1);
        Assert.IsTrue(match.GetActivePlayer() == p1);
        Assert.IsTrue(p1.BallStage == 2);
        Assert.IsFalse(match.HasLastAction());

        // No BARRIDA follows: p2 was built with only one common card, already played above, so the
        // test waits only on p1's action.
        action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(p1, p1.GetCardOfTypeInHand(CardType.GAMBETA).Id, false, -1, CardType.NONE, LuckOutcomeType.NONE);
        match.AddActionToQueue(action);

        while (match.HasActions() && !action.FullyExecuted)
        {
            yield return null;
        }

        // Expects the same end state as SecondTimeTest even though p1's last card got no answer.
        Assert.IsTrue(match.IsSecondTime);
        Assert.IsTrue(match.PlayerWithBall == p2);
        Assert.IsTrue(match.GetActivePlayer() == p2);
        Assert.IsTrue(p2.BallStage == 1);
        Assert.IsFalse(match.HasLastAction());

        yield return tests.StartCoroutine(TearDown());

        Object.Destroy(testGo);

        yield return null;
    }

    /// <summary>
    /// Starts from a one-card deck with p1 forced to BallStage 3 and plays a single exchange.
    /// Checks that the half switches, possession passes to p2 at stage 1, and p1's hasFreeKick flag
    /// ends up false.
    /// </summary>
    [UnityTest]
    public IEnumerator SecondTimeFreeKickResetTest()
    {
        // this hack is necessary because a Component must belong to an active GameObject for it to be running
        var testGo = new GameObject();
        var tests = testGo.AddComponent<SecondTimeTests>();
        DontDestroyOnLoad(testGo);
        
        yield return tests.StartCoroutine(Startup(CreateFreeKickMatchInfo()));

        match.roundTurn = 1;
        // Written directly after Startup, so the exchange below starts with p1 at stage 3 rather
        // than the stage the match began with.
        p1.BallStage = 3;

        PlayTurnAction action;

        action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(p1, p1.GetCardOfTypeInHand(CardType.GAMBETA).Id, false, -1, CardType.NONE, LuckOutcomeType.NONE);
        match.AddActionToQueue(action);

        while (match.HasActions() && !action.FullyExecuted)
        {
            yield return null;
        }

        action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(p2, p2.GetCardOfTypeInHand(CardType.BARRIDA).Id, false, -1, CardType.NONE, LuckOutcomeType.NONE);
        match.AddActionToQueue(action);

        while (match.HasActions() && !action.FullyExecuted)
        {
            yield return null;
        }
        
        // This test never sets hasFreeKick itself; the assert checks the flag's state after the
        // exchange and the half switch.
        Assert.IsFalse(p1.hasFreeKick);
        Assert.IsTrue(match.IsSecondTime);
        Assert.IsTrue(match.PlayerWithBall == p2);
        Assert.IsTrue(match.GetActivePlayer() == p2);
        Assert.IsTrue(p2.BallStage == 1);
        Assert.IsFalse(match.HasLastAction());

        yield return tests.StartCoroutine(TearDown());

        Object.Destroy(testGo);

        yield return null;
    }

    /// <summary>
    /// Builds a two-player match. Player1 (UserId 1) holds two GAMBETA/BARRIDA commons of power 5.
    /// Player2 (UserId 2) holds two of power 4, or one when oneCardLess is true. Each player also
    /// has one SUPER_DEFENSA special.
    /// </summary>
    private static MatchInfo CreateMatchInfo(bool oneCardLess)
    {
        // One generator is shared by both players' cards, so every id comes from a single
        // sequence.
        var idGenerator = new MatchCardIdGenerator();

        var matchInfo = new MatchInfo
        {
            Players = new []
            {
                new MatchParticipantInfo
                {
                    Alias = "player1",
                    PictureId = 0,
                    UserId = 1,
                    CommonCards = new List<MatchCommonCardInfo>
                    {
                        new MatchCommonCardInfo
                        {
                            Id = idGenerator.GenerateId(),
                            OffensiveCardType = CardType.GAMBETA,
                            DefensiveCardType = CardType.BARRIDA,
                            OffensivePower = 5,
                            DefensivePower = 5,
                        },
                        new MatchCommonCardInfo
                        {
                            Id = idGenerator.GenerateId(),
                            OffensiveCardType = CardType.GAMBETA,
                            DefensiveCardType = CardType.BARRIDA,
                            OffensivePower = 5,
                            DefensivePower = 5,
                        }
                    },
                    SpecialCards = new List<MatchSpecialCardInfo>
                    {
                        new MatchSpecialCardInfo
                        {
                            Id = idGenerator.GenerateId(),
                            CardType = CardType.SUPER_DEFENSA,
                        }
                    }
                },
                new MatchParticipantInfo
                {
                    Alias = "player2",
                    PictureId = 0,
                    UserId = 2,
                    CommonCards = oneCardLess ? new List<MatchCommonCardInfo>
                        {
                            new MatchCommonCardInfo
                            {
                                Id = idGenerator.GenerateId(),
                                OffensiveCardType = CardType.GAMBETA,
                                DefensiveCardType = CardType.BARRIDA,
                                OffensivePower = 4,
                                DefensivePower = 4,
                            },
                        }
                        : new List<MatchCommonCardInfo>
                        {
                            new MatchCommonCardInfo
                            {
                                Id = idGenerator.GenerateId(),
                                OffensiveCardType = CardType.GAMBETA,
                                DefensiveCardType = CardType.BARRIDA,
                                OffensivePower = 4,
                                DefensivePower = 4,
                            },
                            new MatchCommonCardInfo
                            {
                                Id = idGenerator.GenerateId(),
                                OffensiveCardType = CardType.GAMBETA,
                                DefensiveCardType = CardType.BARRIDA,
                                OffensivePower = 4,
                                DefensivePower = 4,
                            },
                        },
                    SpecialCards = new List<MatchSpecialCardInfo>
                    {
                        new MatchSpecialCardInfo
                        {
                            Id = idGenerator.GenerateId(),
                            CardType = CardType.SUPER_DEFENSA,
                        }
                    }
                }
            },
        };

        // Player1 is the initial player in every test that uses this builder.
        matchInfo.InitialPlayer = matchInfo.Players[0].UserId;

        return matchInfo;
    }

    /// <summary>
    /// Like CreateMatchInfo, but each player gets one common card of power 5, so a single exchange
    /// uses up both players' commons.
    /// </summary>
    private static MatchInfo CreateFreeKickMatchInfo()
    {
        var idGenerator = new MatchCardIdGenerator();

        var matchInfo = new MatchInfo
        {
            Players = new []
            {
                new MatchParticipantInfo
                {
                    Alias = "player1",
                    PictureId = 0,
                    UserId = 1,
                    CommonCards = new List<MatchCommonCardInfo>
                    {
                        new MatchCommonCardInfo
                        {
                            Id = idGenerator.GenerateId(),
                            OffensiveCardType = CardType.GAMBETA,
                            DefensiveCardType = CardType.BARRIDA,
                            OffensivePower = 5,
                            DefensivePower = 5,
                        }
                    },
                    SpecialCards = new List<MatchSpecialCardInfo>
                    {
                        new MatchSpecialCardInfo
                        {
                            Id = idGenerator.GenerateId(),
                            CardType = CardType.SUPER_DEFENSA,
                        }
                    }
                },
                new MatchParticipantInfo
                {
                    Alias = "player2",
                    PictureId = 0,
                    UserId = 2,
                    CommonCards = new List<MatchCommonCardInfo>
                    {
                        new MatchCommonCardInfo
                        {
                            Id = idGenerator.GenerateId(),
                            OffensiveCardType = CardType.GAMBETA,
                            DefensiveCardType = CardType.BARRIDA,
                            OffensivePower = 5,
                            DefensivePower = 5,
                        }
                    },
                    SpecialCards = new List<MatchSpecialCardInfo>
                    {
                        new MatchSpecialCardInfo
                        {
                            Id = idGenerator.GenerateId(),
                            CardType = CardType.SUPER_DEFENSA,
                        }
                    }
                }
            },
        };

        matchInfo.InitialPlayer = matchInfo.Players[0].UserId;

        return matchInfo;
    }
}
