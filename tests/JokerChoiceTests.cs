using System.Collections;
using NUnit.Framework;
using UnityEngine.TestTools;

/// <summary>
/// The joker played as the card its owner chooses (PlayTurnAction.GetPlayedCardTypeWithJoker): the choices the
/// rules allow (CanBePlayed, as the joker chooser filters them), and the play then resolved as the chosen card.
/// </summary>
public class JokerChoiceTests
{
    readonly MatchTestHelper t = new MatchTestHelper();

    /// <summary>The attacker's joker may be a shot only at stage 4; played as a shot of 9 against a save of 8 it scores.</summary>
    [UnityTest]
    public IEnumerator JokerAsShotScoresTest()
    {
        yield return t.StartMatch("JOKER:9", "ATAJADA:8");
        Assert.IsTrue(CardType.PASE.CanBePlayed(t.match));
        Assert.IsFalse(CardType.TIRO_AL_ARCO.CanBePlayed(t.match));
        t.p1.BallStage = 4;
        yield return t.Play(t.p1, CardType.JOKER, 9, joker: CardType.TIRO_AL_ARCO);
        yield return t.Play(t.p2, CardType.ATAJADA, 8);
        Assert.AreEqual(1, t.p1.score);
        t.Expect(t.p2, t.p2, 1);
        yield return t.TearDown();
    }

    /// <summary>Against a pass the defender's joker may only intercept; as an interception equal to the pass it wins the ball.</summary>
    [UnityTest]
    public IEnumerator JokerAsInterceptionWinsBallTest()
    {
        yield return t.StartMatch("PASE:5", "JOKER:5");
        yield return t.Play(t.p1, CardType.PASE, 5);
        Assert.IsFalse(CardType.BARRIDA.CanBePlayed(t.match));
        Assert.IsFalse(CardType.ATAJADA.CanBePlayed(t.match));
        yield return t.Play(t.p2, CardType.JOKER, 5, joker: CardType.INTERCEPTA);
        t.Expect(t.p2, t.p2, 1);
        yield return t.TearDown();
    }

    /// <summary>
    /// Holding a joker is enough to play PRESION against a shot, and PRESION adds 2 to the joker played as a save:
    /// 8 + 2 saves a shot of 9.
    /// </summary>
    [UnityTest]
    public IEnumerator JokerAsSaveWithPressureTest()
    {
        yield return t.StartMatch("TIRO_AL_ARCO:9", "JOKER:8 PRESION");
        t.p1.BallStage = 4;
        yield return t.Play(t.p1, CardType.TIRO_AL_ARCO, 9);
        yield return t.Play(t.p2, CardType.JOKER, 8, modifier: CardType.PRESION, joker: CardType.ATAJADA);
        Assert.AreEqual(0, t.p1.score);
        t.Expect(t.p2, t.p2, 1);
        yield return t.TearDown();
    }
}
