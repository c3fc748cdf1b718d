using System.Collections;
using NUnit.Framework;
using UnityEngine.TestTools;

/// <summary>
/// The match's end (Match._EndTurn, GetPlayerWithHighestScore): when the active player's hand is empty in the
/// last round (round 3), the round would become 4 and the match ends instead, won by the higher score (0: a tie).
/// </summary>
public class MatchEndTests
{
    readonly MatchTestHelper t = new MatchTestHelper();

    IEnumerator LastExchange(int score1, int score2)
    {
        yield return t.StartMatch("GAMBETA:5", "BARRIDA:4", spare: false);
        t.match.roundTurn = 3;
        t.p1.score = score1;
        t.p2.score = score2;
        yield return t.Play(t.p1, CardType.GAMBETA, 5);
        Assert.IsFalse(t.match.ended);
        yield return t.Play(t.p2, CardType.BARRIDA, 4);
        Assert.IsTrue(t.match.ended);
        Assert.AreEqual(3, t.match.roundTurn);
    }

    /// <summary>The player with the higher score wins, though the other one holds the ball and the turn.</summary>
    [UnityTest]
    public IEnumerator MatchEndsAtRoundFourTest()
    {
        yield return LastExchange(0, 1);
        Assert.AreEqual(t.p2.userId, t.match.winnerId);
        t.Expect(t.p1, t.p1, 2);
        yield return t.TearDown();
    }

    /// <summary>Equal scores end the match as a tie: no winner (0).</summary>
    [UnityTest]
    public IEnumerator MatchEndsTiedAtRoundFourTest()
    {
        yield return LastExchange(1, 1);
        Assert.AreEqual(0, t.match.winnerId);
        yield return t.TearDown();
    }
}
