using System.Collections;
using NUnit.Framework;
using UnityEngine.TestTools;

/// <summary>
/// Pass and interception, hand (MANO) after an interception, offside and the long pass
/// (PlayTurnAction: _RunAnimationsAfterInterceptionPlayed, _RunAnimationsAfterHandPlayed,
/// _RunAnimationsAfterOffsidePlayed, _RunAnimationsAfterKeepPlayingPlayed, _RunAnimationsAfterNoCardPlayed).
/// </summary>
public class PassTests
{
    readonly MatchTestHelper t = new MatchTestHelper();

    /// <summary>A pass stronger than the interception moves the attacker one stage on; the turn goes back to him.</summary>
    [UnityTest]
    public IEnumerator PassBeatsInterceptionTest()
    {
        yield return t.StartMatch("PASE:6", "INTERCEPTA:5");
        yield return t.Play(t.p1, CardType.PASE, 6);
        yield return t.Play(t.p2, CardType.INTERCEPTA, 5);
        t.Expect(t.p1, t.p1, 2);
        yield return t.TearDown();
    }

    /// <summary>An interception equal to the pass wins the ball when the attacker holds no MANO; the interceptor plays on.</summary>
    [UnityTest]
    public IEnumerator InterceptionOfEqualPassWinsBallTest()
    {
        yield return t.StartMatch("PASE:5", "INTERCEPTA:5");
        yield return t.Play(t.p1, CardType.PASE, 5);
        yield return t.Play(t.p2, CardType.INTERCEPTA, 5);
        t.Expect(t.p2, t.p2, 1);
        yield return t.TearDown();
    }

    /// <summary>
    /// Attacker holding MANO after an interception: a quick-time turn for him. MANO, with no SIGA_SIGA in the
    /// defender's hand, keeps the ball but sends it back to stage 1.
    /// </summary>
    [UnityTest]
    public IEnumerator InterceptionAnsweredByHandResetsStageTest()
    {
        yield return t.StartMatch("PASE:5 MANO", "INTERCEPTA:6");
        t.p1.BallStage = 3;
        yield return t.Play(t.p1, CardType.PASE, 5);
        yield return t.Play(t.p2, CardType.INTERCEPTA, 6);
        Assert.IsTrue(t.match.InQuickTimeTurn());
        t.Expect(t.p1, t.p1, 3, playOpen: true);
        yield return t.Play(t.p1, CardType.MANO);
        t.Expect(t.p1, t.p1, 1);
        Assert.IsTrue(MatchTestHelper.Used(t.p1, CardType.MANO));
        yield return t.TearDown();
    }

    /// <summary>The attacker declines MANO (no card): the interception stands, the ball and the turn go to the defender.</summary>
    [UnityTest]
    public IEnumerator InterceptionNotAnsweredByHandWinsBallTest()
    {
        yield return t.StartMatch("PASE:5 MANO", "INTERCEPTA:6");
        yield return t.Play(t.p1, CardType.PASE, 5);
        yield return t.Play(t.p2, CardType.INTERCEPTA, 6);
        yield return t.Play(t.p1, CardType.NONE);
        t.Expect(t.p2, t.p2, 1);
        yield return t.TearDown();
    }

    /// <summary>MANO against a defender holding SIGA_SIGA gives him a quick-time turn; SIGA_SIGA wins him the ball.</summary>
    [UnityTest]
    public IEnumerator HandAnsweredByKeepPlayingWinsBallTest()
    {
        yield return t.StartMatch("PASE:5 MANO", "INTERCEPTA:6 SIGA_SIGA");
        yield return t.Play(t.p1, CardType.PASE, 5);
        yield return t.Play(t.p2, CardType.INTERCEPTA, 6);
        yield return t.Play(t.p1, CardType.MANO);
        Assert.IsTrue(t.match.InQuickTimeTurn());
        t.Expect(t.p1, t.p2, 1, playOpen: true);
        yield return t.Play(t.p2, CardType.SIGA_SIGA);
        t.Expect(t.p2, t.p2, 1);
        yield return t.TearDown();
    }

    /// <summary>The defender holding SIGA_SIGA declines it: the hand stands, the attacker keeps the ball at stage 1.</summary>
    [UnityTest]
    public IEnumerator HandNotAnsweredResetsStageTest()
    {
        yield return t.StartMatch("PASE:5 MANO", "INTERCEPTA:6 SIGA_SIGA");
        t.p1.BallStage = 3;
        yield return t.Play(t.p1, CardType.PASE, 5);
        yield return t.Play(t.p2, CardType.INTERCEPTA, 6);
        yield return t.Play(t.p1, CardType.MANO);
        yield return t.Play(t.p2, CardType.NONE);
        t.Expect(t.p1, t.p1, 1);
        yield return t.TearDown();
    }

    /// <summary>Offside against an attacker without SIGA_SIGA: the ball and the turn go to the defender at once.</summary>
    [UnityTest]
    public IEnumerator OffsideWinsBallTest()
    {
        yield return t.StartMatch("PASE:5", "OFF_SIDE");
        yield return t.Play(t.p1, CardType.PASE, 5);
        yield return t.Play(t.p2, CardType.OFF_SIDE);
        t.Expect(t.p2, t.p2, 1);
        Assert.IsTrue(MatchTestHelper.Used(t.p2, CardType.OFF_SIDE));
        yield return t.TearDown();
    }

    /// <summary>Offside against an attacker holding SIGA_SIGA opens his quick-time turn; SIGA_SIGA lets the pass go one stage on.</summary>
    [UnityTest]
    public IEnumerator OffsideAnsweredByKeepPlayingAdvancesTest()
    {
        yield return t.StartMatch("PASE:5 SIGA_SIGA", "OFF_SIDE");
        yield return t.Play(t.p1, CardType.PASE, 5);
        yield return t.Play(t.p2, CardType.OFF_SIDE);
        Assert.IsTrue(t.match.InQuickTimeTurn());
        t.Expect(t.p1, t.p1, 1, playOpen: true);
        yield return t.Play(t.p1, CardType.SIGA_SIGA);
        t.Expect(t.p1, t.p1, 2);
        yield return t.TearDown();
    }

    /// <summary>The same after a long pass (PASE_EN_PROFUNDIDAD): SIGA_SIGA lets it go two stages on.</summary>
    [UnityTest]
    public IEnumerator LongPassOffsideAnsweredByKeepPlayingAdvancesTwoTest()
    {
        yield return t.StartMatch("PASE_EN_PROFUNDIDAD SIGA_SIGA", "OFF_SIDE");
        yield return t.Play(t.p1, CardType.PASE_EN_PROFUNDIDAD);
        yield return t.Play(t.p2, CardType.OFF_SIDE);
        yield return t.Play(t.p1, CardType.SIGA_SIGA);
        t.Expect(t.p1, t.p1, 3);
        Assert.IsTrue(MatchTestHelper.Used(t.p1, CardType.PASE_EN_PROFUNDIDAD));
        yield return t.TearDown();
    }

    /// <summary>The attacker holding SIGA_SIGA declines it (no card): the offside stands, ball and turn go to the defender.</summary>
    [UnityTest]
    public IEnumerator OffsideNotAnsweredWinsBallTest()
    {
        yield return t.StartMatch("PASE:5 SIGA_SIGA", "OFF_SIDE");
        yield return t.Play(t.p1, CardType.PASE, 5);
        yield return t.Play(t.p2, CardType.OFF_SIDE);
        yield return t.Play(t.p1, CardType.NONE);
        t.Expect(t.p2, t.p2, 1);
        yield return t.TearDown();
    }
}
