using System.Collections;
using System.Collections.Generic;
using NUnit.Framework;
using GALSAREN;
using MEC;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;

/// <summary>
/// Unit testing of foul.
/// 
/// All the methods tagged with [UnityTest] will be identified as unit test methods by the Unity framework.
/// A console message will be printed out in case of failure (Assert not passed) of any of those methods.
/// 
/// Note that we are making use of the singleton pattern, so no object invocations are needed during the unit tests. 
/// The functions offered by the singleton object will be called statically.
/// </summary>
public class FoulTests : MonoBehaviour
{
    private Match match;
    private MatchPlayer p1;
    private MatchPlayer p2;

    /// <summary>
    /// TearDown function of unit test.
    /// 
    /// Musn't have any parameter and must return an IEnumerator.
    /// 
    /// Close MatchViewController and destroy the persistent object to avoid interferences between unit tests.
    /// </summary>
    IEnumerator TearDown()
    {
        Singleton<MatchViewController>.Instance.Close();

        SceneManager.LoadScene("Empty");
        yield return null;

        Destroy(FindObjectOfType<DontDestroyOnLoad>().gameObject);
        yield return null;
    }

    /// <summary>
    /// Test the scenario that:
    /// 1) Create a match between two players
    /// 2) Player 1 puts a Gambeta card, so ball stage is on LEGS
    /// 4) Player 2 fouls to player 1, so player 1 gains a Red Card and player 2 loses it
    ///
    /// </summary>
    /// <returns></returns>
    [UnityTest]
    public IEnumerator FoulAndRedCardTest()
    {
        GameObject testGo = new GameObject();
        FoulTests foulTests = testGo.AddComponent<FoulTests>();
        
        // Prevent object from automatically being set to null when changing scene
        DontDestroyOnLoad(testGo);
        
        // Run the test with the foulTests object
        yield return foulTests.StartCoroutine(
            Foul(1, LuckOutcomeType.GOL, CardType.TARJETA_ROJA));
        
        
        // The defensive player must have a red card
        Assert.IsTrue(p2.RedCard);

        // The offensive player must have the ball
        Assert.IsTrue(match.PlayerWithBall == p1);
        
        // The offensive player must be active
        Assert.IsTrue(match.GetActivePlayer() == p1);
        
        // The ball must be on the LEGS stage
        Assert.IsTrue(p1.BallStage == 1);
        
        // There must not be a last action
        Assert.IsFalse(match.HasLastAction());
        
        // TearDown the match
        yield return foulTests.StartCoroutine(TearDown());
        
        // Remove testGo object (where the instance of the foul unit test is running)
        Destroy(testGo);
        yield return null;
    }

    /// <summary>
    /// Test of a foul within the match
    ///
    /// </summary>
    /// <returns> IEnumerator of the match</returns>
    IEnumerator Foul(
        int stage,
        LuckOutcomeType luckOutcomeType,
        CardType attackerPlayWhenFouled = CardType.NONE)
    {
        // Changing scene to MatchTest
        SceneManager.LoadScene("MatchTest");
        yield return null;

        // Pre-initialize user data
        Singleton<InformationController>.Instance.UserInfo = UserInfo.GetTestData();

        // Load MatchViewController
        MatchViewController matchController = Singleton<MatchViewController>.Instance;

        // Setup match information
        MatchInfo matchInfo = CreateFoulMatchInfo();

        // Open match view controller
        matchController.Open("penaltytest", matchInfo, false, false);

        // Run match
        Timing.RunCoroutine(matchController._StartMatch());

        // Get match object
        match = matchController.Match;

        // Wait until match started
        while (!match.HasMatchStarted())
        {
            yield return null;
        }

        // Get offensive player
        p1 = match.GetOffensivePlayer();
        // Get defensive player
        p2 = match.GetDefensivePlayer();

        // Force the offensive player to be in the stage we want to test
        p1.BallStage = stage;

        // The offensive player puts Gambeta card
        PlayTurnAction action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(
            p1, p1.GetCardOfTypeInHand(CardType.GAMBETA).Id, false);
        match.AddActionToQueue(action);

        // Wait until offensive Gambeta card has being executed
        while (matchController.Match.HasActions() && !action.FullyExecuted)
        {
            yield return null;
        }

        // The defensive player fouls
        action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(
            p2, p2.GetCardOfTypeInHand(CardType.BARRIDA).Id, false,
            luckOutcomeType: luckOutcomeType);
        match.AddActionToQueue(action);

        // Wait until defensive Barrida card has being executed
        while (match.HasActions() && !action.FullyExecuted)
        {
            yield return null;
        }

        // If the offensive player has a red card
        if (p1.HasCardTypeInHand(CardType.TARJETA_ROJA) || p1.HasCardTypeInHand(CardType.SIGA_SIGA))
        {
            // The match must be in quick time turn
            Assert.IsTrue(match.InQuickTimeTurn());

            // There must be a last player action to be answered after the foul
            Assert.IsTrue(match.HasLastAction());

            if (attackerPlayWhenFouled == CardType.NONE)
            {
                // Play none cards
                action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(
                p1, -1, false, luckOutcomeType: luckOutcomeType);
            }
            else if (attackerPlayWhenFouled == CardType.TARJETA_ROJA)
            {
                // The offensive player play red card to the defensive player
                action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(
                p1, p1.GetCardOfTypeInHand(CardType.TARJETA_ROJA).Id, false,
                luckOutcomeType: luckOutcomeType);
            }
            else if (attackerPlayWhenFouled == CardType.SIGA_SIGA)
            {
                action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(
                p1, p1.GetCardOfTypeInHand(CardType.SIGA_SIGA).Id, false,
                luckOutcomeType: luckOutcomeType);
            }

            // Add action to the queue
            match.AddActionToQueue(action);

            // Wait until action to play card has being executed
            while (match.HasActions() && !action.FullyExecuted)
            {
                yield return null;
            }
        }

        // A penalty gives the attacker a luck choice, which is a turn of its own.
        if (p1.hasLuckChoice)
        {
            action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(p1, -1, false, luckOutcomeType: luckOutcomeType);
            match.AddActionToQueue(action);
            while (match.HasActions() && !action.FullyExecuted)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Test the scenario that:
    /// 1) Create a match between two players
    /// 2) Player 1 puts a Gambeta card, so ball stage is on LEGS
    /// 3) Player 2 fouls to player 1
    /// 4) Player 1 chooses a penalty, so is in PENALTY stage
    /// 5) Player 1 gets a penalty goal, so player 1 takes the ball
    /// </summary>
    /// <returns></returns>
    [UnityTest]
    public IEnumerator FoulAndPenaltyGoalTest()
    {
        GameObject testGo = new GameObject();
        FoulTests foulTests = testGo.AddComponent<FoulTests>();
        
        // Prevent object from automatically being set to null when changing scene
        DontDestroyOnLoad(testGo);
        
        // Run the test with the foulTests object
        yield return foulTests.StartCoroutine(
            Foul(4, LuckOutcomeType.GOL));
        
        // The defensive player must have the ball
        Assert.IsTrue(match.PlayerWithBall == p2);

        // The defensive player must be active
        Assert.IsTrue(match.GetActivePlayer() == p2);
        
        // The ball must be on the CENTER stage
        Assert.IsTrue(p2.BallStage == 1);
        
        // The attacker must have 1 score
        Assert.IsTrue(p1.score == 1);
        
        // There must not be a last action
        Assert.IsFalse(match.HasLastAction());
        
        // TearDown the match
        yield return foulTests.StartCoroutine(TearDown());
        
        // Remove testGo object (where the instance of the foul unit test is running)
        Destroy(testGo);
    }

    /// <summary>
    /// Test the scenario that:
    /// 1) Create a match between two players
    /// 2) Player 1 puts a Gambeta card, so ball stage is on LEGS
    /// 3) Player 2 fouls to player 1
    /// 4) Player 1 chooses a penalty, so is in PENALTY stage
    /// 5) Player 1 saves the ball, so player 2 takes the ball
    /// </summary>
    /// <returns></returns>
    [UnityTest]
    public IEnumerator FoulAndPenaltySaveTest()
    {
        GameObject testGo = new GameObject();
        FoulTests foulTests = testGo.AddComponent<FoulTests>();

        // Prevent object from automatically being set to null when changing scene
        DontDestroyOnLoad(testGo);

        // Run the test with the foulTests object
        yield return foulTests.StartCoroutine(
            Foul(4, LuckOutcomeType.ATAJADA));
        
        // The defensive player must have the ball
        Assert.IsTrue(match.PlayerWithBall == p2);

        // The defensive player must be active
        Assert.IsTrue(match.GetActivePlayer() == p2);
        
        // The ball must be on the CENTER stage
        Assert.IsTrue(p2.BallStage == 1);
        
        // The attacker must not have a score
        Assert.IsTrue(p1.score == 0);
        
        // There must not be a last action
        Assert.IsFalse(match.HasLastAction());
        
        // TearDown the match
        yield return foulTests.StartCoroutine(TearDown());
        
        // Remove testGo object (where the instance of the foul unit test is running)
        Destroy(testGo);
    }

    /// <summary>
    /// Test the scenario that:
    /// 1) Create a match between two players
    /// 2) Player 1 puts a Gambeta card, so ball stage is on LEGS
    /// 3) Player 2 fouls to player 1
    /// 4) Player 1 chooses a penalty, so is in PENALTY stage
    /// 5) Player 1 rebound the ball, so player 1 still attacking
    /// </summary>
    /// <returns></returns>
    [UnityTest]
    public IEnumerator FoulAndPenaltyReboundTest()
    {
        GameObject testGo = new GameObject();
        FoulTests foulTests = testGo.AddComponent<FoulTests>();

        // Prevent object from automatically being set to null when changing scene
        DontDestroyOnLoad(testGo);

        // Run the test with the foulTests object
        yield return foulTests.StartCoroutine(
            Foul(4, LuckOutcomeType.REBOTE));
        
        // The attacker player must still have the ball
        Assert.IsTrue(match.PlayerWithBall == p1);

        // The attacker player must be active
        Assert.IsTrue(match.GetActivePlayer() == p1);
        
        // The ball must be on the PENALTY stage
        Assert.IsTrue(p1.BallStage == 4);

        // The attacker must not have a score
        Assert.IsTrue(p1.score == 0);
        
        // There must not be a last action
        Assert.IsFalse(match.HasLastAction());
        
        // TearDown the match
        yield return foulTests.StartCoroutine(TearDown());
        
        // Remove testGo object (where the instance of the foul unit test is running)
        Destroy(testGo);
    }

    /// <summary>
    /// Test the scenario that:
    /// 1) Create a match between two players
    /// 2) Player 1 puts a Gambeta card, so ball stage is on LEGS
    /// 3) Player 2 fouls to player 1
    /// 4) Player 1 chooses a penalty, so is in PENALTY stage
    /// 5) Player 1 chooses a goal-post, so player 1 still attacking
    /// </summary>
    /// <returns></returns>
    [UnityTest]
    public IEnumerator FoulAndPenaltyGoalPostTest()
    {
        GameObject testGo = new GameObject();
        FoulTests foulTests = testGo.AddComponent<FoulTests>();

        // Prevent object from automatically being set to null when changing scene
        DontDestroyOnLoad(testGo);

        // Run the test with the foulTests object
        yield return foulTests.StartCoroutine(
            Foul(4, LuckOutcomeType.PALO));
        
        // The attacker player must still have the ball
        Assert.IsTrue(match.PlayerWithBall == p1);

        // The attacker player must be active
        Assert.IsTrue(match.GetActivePlayer() == p1);
        
        // The ball must be on the PENALTY stage
        Assert.IsTrue(p1.BallStage == 4);

        // The attacker must not have a score
        Assert.IsTrue(p1.score == 0);
        
        // There must not be a last action
        Assert.IsFalse(match.HasLastAction());
        
        // TearDown the match
        yield return foulTests.StartCoroutine(TearDown());
        
        // Remove testGo object (where the instance of the foul unit test is running)
        Destroy(testGo);
    }

    /// <summary>
    /// Test the scenario that:
    /// 1) Create a match between two players
    /// 2) Player 1 puts a Gambeta card, so ball stage is on LEGS
    /// 3) Player 2 fouls to player 1
    /// 4) Player 1 chooses a penalty, so player 1 still attacking
    /// 5) Player 1 chooses corner, so is in LEGS stage again
    /// </summary>
    /// <returns></returns>
    [UnityTest]
    public IEnumerator FoulAndPenaltyCornerTest()
    {
        GameObject testGo = new GameObject();
        FoulTests foulTests = testGo.AddComponent<FoulTests>();

        // Prevent object from automatically being set to null when changing scene
        DontDestroyOnLoad(testGo);

        // Run the test with the foulTests object
        yield return foulTests.StartCoroutine(
            Foul(4, LuckOutcomeType.CORNER));
        
        // The attacker player must still have the ball
        Assert.IsTrue(match.PlayerWithBall == p1);

        // The attacker player must still be active
        Assert.IsTrue(match.GetActivePlayer() == p1);
        
        // The ball must be on the LEGS stage
        Assert.IsTrue(p1.BallStage == 3);

        // The attacker must not have a score
        Assert.IsTrue(p1.score == 0);
        
        // There must not be a last action
        Assert.IsFalse(match.HasLastAction());
        
        // TearDown the match
        yield return foulTests.StartCoroutine(TearDown());
        
        // Remove testGo object (where the instance of the foul unit test is running)
        Destroy(testGo);
    }

    /// <summary>
    /// Test the scenario that:
    /// 1) Create a match between two players
    /// 2) Player 1 puts a Gambeta card, so ball stage is on LEGS
    /// 3) Player 2 fouls to player 1
    /// 4) Player 1 takes a single free kick, so ball stage goes to CENTER and attacker player still having the ball
    /// </summary>
    /// <returns></returns>
    [UnityTest]
    public IEnumerator FoulAtStage2Test()
    {
        GameObject testGo = new GameObject();
        FoulTests foulTests = testGo.AddComponent<FoulTests>();

        // Prevent object from automatically being set to null when changing scene
        DontDestroyOnLoad(testGo);

        // Run the test with the foulTests object
        yield return foulTests.StartCoroutine(
            Foul(2, LuckOutcomeType.NONE));
        
        // The attacker player must still have the ball
        Assert.IsTrue(match.PlayerWithBall == p1);

        // The attacker player must still be active
        Assert.IsTrue(match.GetActivePlayer() == p1);
        
        // The ball must be on the CENTER stage
        Assert.IsTrue(p1.BallStage == 1);

        // The attacker must not have a score
        Assert.IsTrue(p1.score == 0);
        
        // There must not be a last action
        Assert.IsFalse(match.HasLastAction());
        
        // TearDown the match
        yield return foulTests.StartCoroutine(TearDown());
        
        // Remove testGo object (where the instance of the foul unit test is running)
        Destroy(testGo);
    }

    /// <summary>
    /// Test the scenario that:
    /// 1) Create a match between two players
    /// 2) Player 1 puts a Gambeta card, so ball stage is on LEGS
    /// 3) Player 2 fouls to player 1
    /// 4) Player 1 takes a free kick, so ball stage goes to AREA and attacker player still having the ball
    /// </summary>
    /// <returns></returns>
    [UnityTest]
    public IEnumerator FoulAtStage3Test()
    {
        GameObject testGo = new GameObject();
        FoulTests foulTests = testGo.AddComponent<FoulTests>();

        // Prevent object from automatically being set to null when changing scene
        DontDestroyOnLoad(testGo);

        // Run the test with the foulTests object
        yield return foulTests.StartCoroutine(
            Foul(3, LuckOutcomeType.NONE));
        
        // The attacker player must still have the ball
        Assert.IsTrue(match.PlayerWithBall == p1);

        // The attacker player must still be active
        Assert.IsTrue(match.GetActivePlayer() == p1);
        
        // The ball must be on the AREA stage
        Assert.IsTrue(p1.BallStage == 3);

        // The attacker must not have a score
        Assert.IsTrue(p1.score == 0);

        // The attacker must have a free kick
        Assert.IsTrue(p1.hasFreeKick);
        
        // There must not be a last action
        Assert.IsFalse(match.HasLastAction());
        
        // TearDown the match
        yield return foulTests.StartCoroutine(TearDown());
        
        // Remove testGo object (where the instance of the foul unit test is running)
        Destroy(testGo);
    }

    /// <summary>
    /// Test the scenario that:
    /// 1) Create a match between two players
    /// 2) Player 1 puts a Gambeta card, so ball stage is on LEGS
    /// 3) Player 2 fouls to player 1
    /// 4) Player 1 takes a single free kick but attacker player wants to play "Siga, siga" to avoid it, so ball stage still on LEGS
    /// </summary>
    /// <returns></returns>
    [UnityTest]
    public IEnumerator FoulAtStage1AndKeepGoingTest()
    {
        GameObject testGo = new GameObject();
        FoulTests foulTests = testGo.AddComponent<FoulTests>();
        
        // Prevent object from automatically being set to null when changing scene
        DontDestroyOnLoad(testGo);
        
        // Run the test with the foulTests object
        yield return foulTests.StartCoroutine(
            Foul(1, LuckOutcomeType.NONE, CardType.SIGA_SIGA));


        // The attacker player must still have the ball
        Assert.IsTrue(match.PlayerWithBall == p1);

        // The attacker player must be active
        Assert.IsTrue(match.GetActivePlayer() == p1);
        
        // The ball must be on the LEGS stage
        Assert.IsTrue(p1.BallStage == 2);

        // The attacker must not have a score
        Assert.IsTrue(p1.score == 0);
        
        // There must not be a last action
        Assert.IsFalse(match.HasLastAction());
        
        // TearDown the match
        yield return foulTests.StartCoroutine(TearDown());
        
        // Remove testGo object (where the instance of the foul unit test is running)
        Destroy(testGo);
    }


    /// <summary>
    /// Test of a Simulate foul within the match
    ///
    /// </summary>
    /// <returns> IEnumerator of the match</returns>
    IEnumerator SimulateFoul(
        CardType defenderPlayAfterSimulate = CardType.NONE,
        CardType attackerPlayAfterFoul = CardType.NONE,
        LuckOutcomeType luckOutcomeType = LuckOutcomeType.NONE,
        bool defensivePlayerHasKeepGoing = true,
        bool offensivePlayerHasRedCard = true)
    {
        // Changing scene to MatchTest
        SceneManager.LoadScene("MatchTest");
        yield return null;

        // Pre-initialize user data
        Singleton<InformationController>.Instance.UserInfo = UserInfo.GetTestData();

        // Load MatchViewController
        MatchViewController matchController = Singleton<MatchViewController>.Instance;

        // Setup match information
        MatchInfo matchInfo = CreateMatchInfo();

        // Create players info
        MatchCardIdGenerator cardIdGenerator = new MatchCardIdGenerator();
        MatchParticipantInfo defensivePlayerInfo = CreateDefensiveSimulateFoulParticipantInfo(1337);
        defensivePlayerInfo.CommonCards = CreateFoulCommonDeck(cardIdGenerator);
        defensivePlayerInfo.SpecialCards = defensivePlayerHasKeepGoing ? CreateDefensiveSimulateFoulSpecialDeck(cardIdGenerator) : CreateEmptySpecialDeck();

        MatchParticipantInfo offensivePlayerInfo = CreateOffensiveSimulateFoulParticipantInfo(
            Singleton<InformationController>.Instance.UserInfo.accountInfo.userId);
        offensivePlayerInfo.CommonCards = CreateFoulCommonDeck(cardIdGenerator);
        offensivePlayerInfo.SpecialCards = offensivePlayerHasRedCard ? CreateOffensiveSimulateFoulWithRedCardSpecialDeck(cardIdGenerator) : CreateOffensiveSimulateFoulSpecialDeck(cardIdGenerator);
        
        // Attach information of players to match info
        matchInfo.Players = new MatchParticipantInfo[] { offensivePlayerInfo, defensivePlayerInfo };
        matchInfo.InitialPlayer = matchInfo.Players[0].UserId;

        // Open match view controller
        matchController.Open("penaltytest", matchInfo, false, false);



        // Run match
        Timing.RunCoroutine(matchController._StartMatch());

        // Get match object
        match = matchController.Match;

        // Wait until match started
        while (!match.HasMatchStarted())
        {
            yield return null;
        }

        // Get offensive player
        p1 = match.GetOffensivePlayer();
        // Get defensive player
        p2 = match.GetDefensivePlayer();

        p1.BallStage = 4;

        // The offensive player puts Simulate Foul card
        PlayTurnAction action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(
            p1, p1.GetCardOfTypeInHand(CardType.SIMULATE_FOUL).Id, false,
            luckOutcomeType: luckOutcomeType);
        match.AddActionToQueue(action);

        // Wait until offensive Simulate Foul card has being executed
        while (matchController.Match.HasActions() && !action.FullyExecuted)
        {
            yield return null;
        }

        // If the defensive player can play Siga, siga
        if (p2.HasCardTypeInHand(CardType.SIGA_SIGA))
        {
            // The match must be in quick time turn
            Assert.IsTrue(match.InQuickTimeTurn());

            // There must be a last player action to be answered after the simulated foul
            Assert.IsTrue(match.HasLastAction());

            // The defensive player become active
            Assert.IsTrue(match.GetActivePlayer() == p2);

            if (defenderPlayAfterSimulate == CardType.NONE)
            {
                // Play none cards
                action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(
                p2, -1, false, luckOutcomeType: luckOutcomeType);
            }
            else if (defenderPlayAfterSimulate == CardType.SIGA_SIGA)
            {
                // The defensive player play "Siga, siga" card to avoid the foul
                action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(
                p2, p2.GetCardOfTypeInHand(CardType.SIGA_SIGA).Id, false,
                luckOutcomeType: luckOutcomeType);
            }


            // Add action to the queue
            match.AddActionToQueue(action);

            // Wait until action to play card has being executed
            while (match.HasActions() && !action.FullyExecuted)
            {
                yield return null;
            }
        }

        if (defenderPlayAfterSimulate != CardType.SIGA_SIGA && p1.HasCardTypeInHand(CardType.TARJETA_ROJA))
        {
            // The match must be in quick time turn
            Assert.IsTrue(match.InQuickTimeTurn());

            // There must be a last player action to be answered after the foul
            Assert.IsTrue(match.HasLastAction());

            // The offensive player become active
            Assert.IsTrue(match.GetActivePlayer() == p1);


            if (attackerPlayAfterFoul == CardType.NONE)
            {
                // Play none cards
                action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(
                p1, -1, false, luckOutcomeType: LuckOutcomeType.GOL);
            }
            else if (attackerPlayAfterFoul == CardType.TARJETA_ROJA)
            {
                // The offensive player play red card to the defensive player
                action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(
                p1, p1.GetCardOfTypeInHand(CardType.TARJETA_ROJA).Id, false,
                luckOutcomeType: luckOutcomeType);
            }


            // Add action to the queue
            match.AddActionToQueue(action);

            // Wait until action to play card has being executed
            while (match.HasActions() && !action.FullyExecuted)
            {
                yield return null;
            }
        }

        // A penalty gives the attacker a luck choice, which is a turn of its own.
        if (p1.hasLuckChoice)
        {
            action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(p1, -1, false, luckOutcomeType: luckOutcomeType);
            match.AddActionToQueue(action);
            while (match.HasActions() && !action.FullyExecuted)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Test the scenario that:
    /// 1) Create a match between two players
    /// 2) Player 1 wants to use Simulate Foul
    /// 3) Player 2 puts a "Siga, siga" to avoid play card consume
    /// </summary>
    /// <returns></returns>
    [UnityTest]
    public IEnumerator SimulateFoulAndKeepGoingTest()
    {
        GameObject testGo = new GameObject();
        FoulTests foulTests = testGo.AddComponent<FoulTests>();

        // Prevent object from automatically being set to null when changing scene
        DontDestroyOnLoad(testGo);

        // Run the test with the foulTests object
        yield return foulTests.StartCoroutine(
            SimulateFoul(CardType.SIGA_SIGA, luckOutcomeType: LuckOutcomeType.GOL));


        // The attacker player must have the ball
        Assert.IsTrue(match.PlayerWithBall == p1);

        // The attacker player must still be active
        Assert.IsTrue(match.GetActivePlayer() == p1);

        // The ball must be on the PENALTY stage
        Assert.IsTrue(p1.BallStage == 4);

        // The attacker must not have a score
        Assert.IsTrue(p1.score == 0);

        // There must not be a last action
        Assert.IsFalse(match.HasLastAction());

        // TearDown the match
        yield return foulTests.StartCoroutine(TearDown());

        // Remove testGo object (where the instance of the foul unit test is running)
        Destroy(testGo);
    }


    /// <summary>
    /// Test the scenario that:
    /// 1) Create a match between two players
    /// 2) Player 1 wants to use Simulate Foul
    /// 3) Player 2 can't play anything, but the attacker player can't play corner card to have a penalty against
    /// 4) Attacker player play goal card to the defensive player
    /// </summary>
    /// <returns></returns>
    [UnityTest]
    public IEnumerator SimulateFoulAndPenaltyGoalTest()
    {
        GameObject testGo = new GameObject();
        FoulTests foulTests = testGo.AddComponent<FoulTests>();

        // Prevent object from automatically being set to null when changing scene
        DontDestroyOnLoad(testGo);

        // Run the test with the foulTests object
        yield return foulTests.StartCoroutine(
            SimulateFoul(luckOutcomeType: LuckOutcomeType.GOL, defensivePlayerHasKeepGoing: false));

        // The attacker player must not have the ball
        Assert.IsTrue(match.PlayerWithBall == p2);
        
        // The defensive player must be active, because has the ball and also has gained a penalty
        Assert.IsTrue(match.GetActivePlayer() == p2);

        // The ball must on the center (because a penalty goal has being played)
        Assert.IsTrue(p2.BallStage == 1);

        // The attacker must have one score
        Assert.IsTrue(p1.score == 1);

        // There must not be a last action
        Assert.IsFalse(match.HasLastAction());

        // TearDown the match
        yield return foulTests.StartCoroutine(TearDown());

        // Remove testGo object (where the instance of the foul unit test is running)
        Destroy(testGo);
    }

    /// <summary>
    /// Test the scenario that:
    /// 1) Create a match between two players
    /// 2) Player 1 wants to use Simulate Foul
    /// 3) Defensive player can't play anything, and also not have "Siga, siga" card in hand to avoid the foul
    /// 4) Attacker player play goal card to the defensive player, throwing a free kick
    /// </summary>
    /// <returns></returns>
    [UnityTest]
    public IEnumerator SimulateFoulWithoutKeepGoingAndWithoutRedCardTest()
    {
        GameObject testGo = new GameObject();
        FoulTests foulTests = testGo.AddComponent<FoulTests>();

        // Prevent object from automatically being set to null when changing scene
        DontDestroyOnLoad(testGo);

        // Run the test with the foulTests object
        yield return foulTests.StartCoroutine(
            SimulateFoul(luckOutcomeType: LuckOutcomeType.GOL, defensivePlayerHasKeepGoing: false, offensivePlayerHasRedCard: false));

        // The attacker player must not have the ball
        Assert.IsTrue(match.PlayerWithBall == p2);

        // The defensive player must be active, because has the ball and also has gained a penalty
        Assert.IsTrue(match.GetActivePlayer() == p2);

        // The ball must on the confrontation (because a foul has being played)
        Assert.IsTrue(p2.BallStage == 1);

        // The attacker must have one score
        Assert.IsTrue(p1.score == 1);

        // There must not be a last action
        Assert.IsFalse(match.HasLastAction());

        // TearDown the match
        yield return foulTests.StartCoroutine(TearDown());

        // Remove testGo object (where the instance of the foul unit test is running)
        Destroy(testGo);
    }

    /// <summary>
    /// Test the scenario that:
    /// 1) Create a match between two players
    /// 2) Player 1 wants to use Simulate Foul
    /// 3) Player 2 puts a card to avoid the foul, but doesn't use "Siga, siga"
    /// 4) Attacker player puts a goal card to the defensive player, throwing a free kick
    /// </summary>
    /// <returns></returns>
    [UnityTest]
    public IEnumerator SimulateFoulAndNotUseKeepGoingPenaltyGoalTest()
    {
        GameObject testGo = new GameObject();
        FoulTests foulTests = testGo.AddComponent<FoulTests>();

        // Prevent object from automatically being set to null when changing scene
        DontDestroyOnLoad(testGo);

        // Run the test with the foulTests object
        yield return foulTests.StartCoroutine(
            SimulateFoul(luckOutcomeType: LuckOutcomeType.GOL));

        // The attacker player must not have the ball
        Assert.IsTrue(match.PlayerWithBall == p2);

        // The defensive player must be active, because has the ball and also has gained a penalty
        Assert.IsTrue(match.GetActivePlayer() == p2);

        // The ball must on the center (because a penalty goal has being played)
        Assert.IsTrue(p2.BallStage == 1);

        // The attacker must have one score
        Assert.IsTrue(p1.score == 1);

        // There must not be a last action
        Assert.IsFalse(match.HasLastAction());

        // TearDown the match
        yield return foulTests.StartCoroutine(TearDown());

        // Remove testGo object (where the instance of the foul unit test is running)
        Destroy(testGo);
    }

    /// <summary>
    /// Test the scenario that:
    /// 1) Create a match between two players
    /// 2) Player 1 wants to use Simulate Foul
    /// 3) Player 2 can't play anything, but the attacker player can't play corner card to have a penalty against
    /// 4) Attacker player play goal card to the defensive player
    /// </summary>
    /// <returns></returns>
    [UnityTest]
    public IEnumerator SimulateFoulAndRedCardAndPenaltyGoalTest()
    {
        GameObject testGo = new GameObject();
        FoulTests foulTests = testGo.AddComponent<FoulTests>();

        // Prevent object from automatically being set to null when changing scene
        DontDestroyOnLoad(testGo);

        // Run the test with the foulTests object
        yield return foulTests.StartCoroutine(
            SimulateFoul(attackerPlayAfterFoul: CardType.TARJETA_ROJA, luckOutcomeType: LuckOutcomeType.GOL, defensivePlayerHasKeepGoing: false));

        // The attacker player must not have the ball
        Assert.IsTrue(match.PlayerWithBall == p2);
        
        // The defensive player must be active, because has the ball and also has gained a penalty
        Assert.IsTrue(match.GetActivePlayer() == p2);

        // The ball must on the center (because a penalty goal has being played)
        Assert.IsTrue(p2.BallStage == 1);

        // The attacker must have one score
        Assert.IsTrue(p1.score == 1);

        // The defensive player must have a red card
        Assert.IsTrue(p2.RedCard);

        // There must not be a last action
        Assert.IsFalse(match.HasLastAction());

        // TearDown the match
        yield return foulTests.StartCoroutine(TearDown());

        // Remove testGo object (where the instance of the foul unit test is running)
        Destroy(testGo);
    }

    /// <summary>
    /// Create match info for foul
    /// </summary>
    /// <returns>The match info.</returns>
    static MatchInfo CreateFoulMatchInfo()
    {
        MatchCardIdGenerator cardIdGenerator = new MatchCardIdGenerator();
        MatchInfo matchInfo = new MatchInfo
        {
            Players = new[]
            {CreateFoulParticipantInfo(cardIdGenerator, Singleton<InformationController>.Instance.UserInfo.accountInfo.userId), CreateFoulParticipantInfo(cardIdGenerator, 1337)}
        };
        matchInfo.InitialPlayer = matchInfo.Players[0].UserId;

        return matchInfo;
    }

    static MatchInfo CreateMatchInfo()
    {
        MatchInfo matchInfo = new MatchInfo();

        return matchInfo;
    }



    static MatchParticipantInfo CreateOffensiveSimulateFoulParticipantInfo(long userId)
    {
        string alias = "alias";
        return new MatchParticipantInfo
        {
            Alias = alias,
            PictureId = 0,
            UserId = userId
        };
    }

    static MatchParticipantInfo CreateDefensiveSimulateFoulParticipantInfo(long userId)
    {
        string alias = "alias";
        return new MatchParticipantInfo
        {
            Alias = alias,
            PictureId = 0,
            UserId = userId
        };
    }

    static MatchParticipantInfo CreateFoulParticipantInfo(MatchCardIdGenerator cardIdGenerator, long userId)
    {

        string alias = "alias";
        return new MatchParticipantInfo
        {

            Alias = alias,
            PictureId = 0,
            UserId = userId,

            CommonCards = CreateFoulCommonDeck(cardIdGenerator),
            SpecialCards = CreateFoulSpecialDeck(cardIdGenerator)
        };
    }

    /// <summary>
    /// Creates the Foul common deck.
    /// </summary>
    /// <returns>The Foul common deck.</returns>
    /// <param name="cardIdGenerator">Card identifier generator.</param>
    public static List<MatchCommonCardInfo> CreateFoulCommonDeck(MatchCardIdGenerator cardIdGenerator)
    {
        return new List<MatchCommonCardInfo>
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
                OffensivePower = 5,
                DefensivePower = 5
            }
        };
    }

    /// <summary>
    /// Creates the Foul special deck.
    /// </summary>
    /// <returns>The Foul special deck.</returns>
    /// <param name="cardIdGenerator">Card identifier generator.</param>
    public static List<MatchSpecialCardInfo> CreateFoulSpecialDeck(MatchCardIdGenerator cardIdGenerator)
    {
        return new List<MatchSpecialCardInfo>
        {
            new MatchSpecialCardInfo
            {
                Id = cardIdGenerator.GenerateId(),
                CardType = CardType.TARJETA_ROJA
            },
            new MatchSpecialCardInfo
            {
                Id = cardIdGenerator.GenerateId(),
                CardType = CardType.SIGA_SIGA
            }
        };
    }

    /// <summary>
    /// Creates the Simulate foul special deck.
    /// </summary>
    /// <returns>The Simulate foul special deck.</returns>
    /// <param name="cardIdGenerator">Card identifier generator.</param>
    public static List<MatchSpecialCardInfo> CreateOffensiveSimulateFoulWithRedCardSpecialDeck(MatchCardIdGenerator cardIdGenerator)
    {
        return new List<MatchSpecialCardInfo>
        {
            new MatchSpecialCardInfo
            {
                Id = cardIdGenerator.GenerateId(),
                CardType = CardType.SIMULATE_FOUL
            },
            new MatchSpecialCardInfo
            {
                Id = cardIdGenerator.GenerateId(),
                CardType = CardType.TARJETA_ROJA
            }
        };
    }

    /// <summary>
    /// Creates the offensive Simulate foul special deck without red card.
    /// </summary>
    /// <returns>The offensive Simulate foul special deck without red card.</returns>
    /// <param name="cardIdGenerator">Card identifier generator.</param>
    public static List<MatchSpecialCardInfo> CreateOffensiveSimulateFoulSpecialDeck(MatchCardIdGenerator cardIdGenerator)
    {
        return new List<MatchSpecialCardInfo>
        {
            new MatchSpecialCardInfo
            {
                Id = cardIdGenerator.GenerateId(),
                CardType = CardType.SIMULATE_FOUL
            }
        };
    }

    /// <summary>
    /// Creates the defensive Simulate foul special deck with keep going card.
    /// </summary>
    /// <returns>The defensive Simulate foul special deck with keep going card.</returns>
    /// <param name="cardIdGenerator">Card identifier generator.</param>
    public static List<MatchSpecialCardInfo> CreateDefensiveSimulateFoulSpecialDeck(MatchCardIdGenerator cardIdGenerator)
    {
        return new List<MatchSpecialCardInfo>
        {
            new MatchSpecialCardInfo
            {
                Id = cardIdGenerator.GenerateId(),
                CardType = CardType.SIGA_SIGA
            }
        };
    }

    public static List<MatchSpecialCardInfo> CreateEmptySpecialDeck()
    {
        List<MatchSpecialCardInfo> mscardinfo = new List<MatchSpecialCardInfo>();
        return mscardinfo;
    }


}
