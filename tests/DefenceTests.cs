using System.Collections;
using NUnit.Framework;
using UnityEngine.TestTools;

/// <summary>
/// Defence against a dribble or a special attack: the winning tackle, SUPER_DEFENSA and the FOUL card
/// (PlayTurnAction: _RunAnimationsAfterTacklePlayed, _RunAnimationsAfterSuperDefensePlayed,
/// _RunAnimationsAfterFoulPlayed, _CommitFoul, ResetFreeKick).
/// </summary>
public class DefenceTests
{
    readonly MatchTestHelper t = new MatchTestHelper();

    /// <summary>A tackle stronger than the dribble wins the ball; the tackler plays on from stage 1.</summary>
    [UnityTest]
    public IEnumerator TackleBeatsDribbleWinsBallTest()
    {
        yield return t.StartMatch("GAMBETA:4", "BARRIDA:6");
        t.p1.BallStage = 2;
        yield return t.Play(t.p1, CardType.GAMBETA, 4);
        yield return t.Play(t.p2, CardType.BARRIDA, 6);
        t.Expect(t.p2, t.p2, 1);
        yield return t.TearDown();
    }

    /// <summary>
    /// SUPER_DEFENSA against a long pass wins the ball whatever the attack; the defender plays on, and at the end of
    /// his turn the special card he used is replaced from his deck (two special cards in hand).
    /// </summary>
    [UnityTest]
    public IEnumerator SuperDefenceWinsBallTest()
    {
        yield return t.StartMatch("PASE_EN_PROFUNDIDAD", "SUPER_DEFENSA OFF_SIDE FOUL");
        Assert.IsFalse(t.p2.HasCardTypeInHand(CardType.FOUL));
        yield return t.Play(t.p1, CardType.PASE_EN_PROFUNDIDAD);
        yield return t.Play(t.p2, CardType.SUPER_DEFENSA);
        t.Expect(t.p2, t.p2, 1);
        Assert.IsTrue(MatchTestHelper.Used(t.p1, CardType.PASE_EN_PROFUNDIDAD));
        Assert.IsTrue(MatchTestHelper.Used(t.p2, CardType.SUPER_DEFENSA));
        Assert.IsTrue(t.p2.HasCardTypeInHand(CardType.FOUL));
        yield return t.TearDown();
    }

    /// <summary>
    /// The FOUL card at stage 3 against an attacker with neither TARJETA_ROJA nor SIGA_SIGA is a foul at once:
    /// a free kick, which allows a shot from stage 3. The defender's answer to that shot ends the free kick.
    /// </summary>
    [UnityTest]
    public IEnumerator FoulCardGivesFreeKickTest()
    {
        yield return t.StartMatch("GAMBETA:5 TIRO_AL_ARCO:9", "FOUL ATAJADA:8");
        t.p1.BallStage = 3;
        Assert.IsFalse(CardType.TIRO_AL_ARCO.CanBePlayed(t.match));
        yield return t.Play(t.p1, CardType.GAMBETA, 5);
        yield return t.Play(t.p2, CardType.FOUL);
        Assert.IsTrue(t.p1.hasFreeKick);
        t.Expect(t.p1, t.p1, 3);
        yield return t.Play(t.p1, CardType.TIRO_AL_ARCO, 9);
        Assert.IsTrue(t.p1.hasFreeKick);
        yield return t.Play(t.p2, CardType.ATAJADA, 8);
        Assert.IsFalse(t.p1.hasFreeKick);
        Assert.AreEqual(1, t.p1.score);
        t.Expect(t.p2, t.p2, 1);
        yield return t.TearDown();
    }

    /// <summary>The FOUL card against an attacker holding SIGA_SIGA opens his quick-time turn; SIGA_SIGA moves him one stage on.</summary>
    [UnityTest]
    public IEnumerator FoulCardAnsweredByKeepPlayingAdvancesTest()
    {
        yield return t.StartMatch("GAMBETA:5 SIGA_SIGA", "FOUL");
        yield return t.Play(t.p1, CardType.GAMBETA, 5);
        yield return t.Play(t.p2, CardType.FOUL);
        Assert.IsTrue(t.match.InQuickTimeTurn());
        t.Expect(t.p1, t.p1, 1, playOpen: true);
        yield return t.Play(t.p1, CardType.SIGA_SIGA);
        t.Expect(t.p1, t.p1, 2);
        Assert.IsFalse(t.p2.RedCard);
        yield return t.TearDown();
    }
}
