using System.Collections;
using NUnit.Framework;
using UnityEngine.TestTools;

/// <summary>
/// Modifier cards played with a common card (PlayTurnAction.GetPlayedCardValue, CardTypeExtensions.CanBePlayed):
/// PRESION on an interception, VE_ARQUERO_ADELANTADO on a shot, BOMBAZO_DE_AFUERA_DEL_AREA's stage rule.
/// </summary>
public class ModifierTests
{
    readonly MatchTestHelper t = new MatchTestHelper();

    /// <summary>PRESION adds 2 to an interception: 5 + 2 beats a pass of 6, which the bare interception would not.</summary>
    [UnityTest]
    public IEnumerator PressureLiftsInterceptionTest()
    {
        yield return t.StartMatch("PASE:6", "INTERCEPTA:5 PRESION");
        yield return t.Play(t.p1, CardType.PASE, 6);
        yield return t.Play(t.p2, CardType.INTERCEPTA, 5, modifier: CardType.PRESION);
        t.Expect(t.p2, t.p2, 1);
        Assert.IsTrue(MatchTestHelper.Used(t.p2, CardType.PRESION));
        yield return t.TearDown();
    }

    /// <summary>
    /// VE_ARQUERO_ADELANTADO allows a shot from stage 1 and takes 2 from it: 9 - 2 is saved by 8, which the bare
    /// shot would have beaten.
    /// </summary>
    [UnityTest]
    public IEnumerator OutOfAreaGoalieLowersShotTest()
    {
        yield return t.StartMatch("TIRO_AL_ARCO:9 VE_ARQUERO_ADELANTADO", "ATAJADA:8");
        Assert.IsFalse(CardType.TIRO_AL_ARCO.CanBePlayed(t.match));
        yield return t.Play(t.p1, CardType.TIRO_AL_ARCO, 9, modifier: CardType.VE_ARQUERO_ADELANTADO);
        yield return t.Play(t.p2, CardType.ATAJADA, 8);
        Assert.AreEqual(0, t.p1.score);
        t.Expect(t.p2, t.p2, 1);
        Assert.IsTrue(MatchTestHelper.Used(t.p1, CardType.VE_ARQUERO_ADELANTADO));
        yield return t.TearDown();
    }

    /// <summary>
    /// BOMBAZO_DE_AFUERA_DEL_AREA may be played only from stage 3 on, and a shot at stage 3 needs it; it leaves the
    /// shot's value as it is (9 against 9 is a tie: the attacker gets the
    /// luck choice, and may then play no card but the luck turn).
    /// </summary>
    [UnityTest]
    public IEnumerator LongShotFromTheAreaTest()
    {
        yield return t.StartMatch("TIRO_AL_ARCO:9 BOMBAZO_DE_AFUERA_DEL_AREA", "ATAJADA:9");
        t.p1.BallStage = 2;
        Assert.IsFalse(CardType.BOMBAZO_DE_AFUERA_DEL_AREA.CanBePlayed(t.match));
        Assert.IsFalse(CardType.TIRO_AL_ARCO.CanBePlayed(t.match, CardType.BOMBAZO_DE_AFUERA_DEL_AREA));
        t.p1.BallStage = 3;
        Assert.IsFalse(CardType.TIRO_AL_ARCO.CanBePlayed(t.match));
        yield return t.Play(t.p1, CardType.TIRO_AL_ARCO, 9, modifier: CardType.BOMBAZO_DE_AFUERA_DEL_AREA);
        yield return t.Play(t.p2, CardType.ATAJADA, 9);
        Assert.IsTrue(t.p1.hasLuckChoice);
        Assert.IsTrue(CardType.NONE.CanBePlayed(t.match));
        Assert.IsFalse(CardType.TIRO_AL_ARCO.CanBePlayed(t.match));
        t.Expect(t.p1, t.p1, 3, playOpen: true);
        yield return t.TearDown();
    }
}
