using System.Collections;
using NUnit.Framework;
using UnityEngine.TestTools;

/// <summary>
/// Face-down (upside-down) cards: openings and answers (PlayTurnAction._RunAnimationsAfterUpsideDownCardPlayed,
/// and the face-down branches of _RunAnimationsAfterTacklePlayed and _RunAnimationsAfterInterceptionPlayed).
/// </summary>
public class UpsideDownTests
{
    readonly MatchTestHelper t = new MatchTestHelper();

    /// <summary>
    /// A face-down opening only passes the turn; a tackle or an interception may answer it, a save may not.
    /// A face-down answer to it moves the attacker one stage on.
    /// </summary>
    [UnityTest]
    public IEnumerator FaceDownAnsweredFaceDownAdvancesTest()
    {
        yield return t.StartMatch("GAMBETA:5", "BARRIDA:5");
        yield return t.Play(t.p1, CardType.GAMBETA, 5, faceDown: true);
        t.Expect(t.p1, t.p2, 1, playOpen: true);
        Assert.IsTrue(CardType.BARRIDA.CanBePlayed(t.match));
        Assert.IsTrue(CardType.INTERCEPTA.CanBePlayed(t.match));
        Assert.IsFalse(CardType.ATAJADA.CanBePlayed(t.match));
        yield return t.Play(t.p2, CardType.BARRIDA, 5, faceDown: true);
        t.Expect(t.p1, t.p1, 2);
        yield return t.TearDown();
    }

    /// <summary>
    /// A tackle against a face-down card always wins the ball. p2's red card brings the tackle to 0, the value of
    /// a face-down card, so a comparison would have made it a foul.
    /// </summary>
    [UnityTest]
    public IEnumerator TackleAgainstFaceDownWinsBallTest()
    {
        yield return t.StartMatch("GAMBETA:5", "BARRIDA:1");
        t.p2.RedCard = true;
        yield return t.Play(t.p1, CardType.GAMBETA, 5, faceDown: true);
        yield return t.Play(t.p2, CardType.BARRIDA, 1);
        t.Expect(t.p2, t.p2, 1);
        yield return t.TearDown();
    }

    /// <summary>An interception against a face-down card always wins the ball: no MANO turn for the attacker holding one.</summary>
    [UnityTest]
    public IEnumerator InterceptionAgainstFaceDownWinsBallTest()
    {
        yield return t.StartMatch("PASE:9 MANO", "INTERCEPTA:2");
        yield return t.Play(t.p1, CardType.PASE, 9, faceDown: true);
        yield return t.Play(t.p2, CardType.INTERCEPTA, 2);
        t.Expect(t.p2, t.p2, 1);
        yield return t.TearDown();
    }

    /// <summary>A face-down answer to a CANITO (as to a pass or dribble) lets the attacker go one stage on.</summary>
    [UnityTest]
    public IEnumerator FaceDownAnswerToTunnelAdvancesTest()
    {
        yield return t.StartMatch("CANITO", "BARRIDA:3");
        yield return t.Play(t.p1, CardType.CANITO);
        t.Expect(t.p1, t.p2, 1, playOpen: true);
        yield return t.Play(t.p2, CardType.BARRIDA, 3, faceDown: true);
        t.Expect(t.p1, t.p1, 2);
        Assert.IsTrue(MatchTestHelper.Used(t.p1, CardType.CANITO));
        yield return t.TearDown();
    }

    /// <summary>A face-down answer to an APILADA (as to a long pass) lets the attacker go two stages on.</summary>
    [UnityTest]
    public IEnumerator FaceDownAnswerToSkilledDribbleAdvancesTwoTest()
    {
        yield return t.StartMatch("APILADA", "BARRIDA:3");
        yield return t.Play(t.p1, CardType.APILADA);
        yield return t.Play(t.p2, CardType.BARRIDA, 3, faceDown: true);
        t.Expect(t.p1, t.p1, 3);
        Assert.IsTrue(MatchTestHelper.Used(t.p1, CardType.APILADA));
        yield return t.TearDown();
    }

    /// <summary>A face-down answer to a shot is a goal: the ball goes to the defender, who plays on.</summary>
    [UnityTest]
    public IEnumerator FaceDownAnswerToShotIsGoalTest()
    {
        yield return t.StartMatch("TIRO_AL_ARCO:5", "ATAJADA:11");
        t.p1.BallStage = 4;
        yield return t.Play(t.p1, CardType.TIRO_AL_ARCO, 5);
        yield return t.Play(t.p2, CardType.ATAJADA, 11, faceDown: true);
        Assert.AreEqual(1, t.p1.score);
        t.Expect(t.p2, t.p2, 1);
        yield return t.TearDown();
    }
}
