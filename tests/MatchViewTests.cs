using System.Collections;
using System.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

/// <summary>
/// The match view around the rules (MatchViewController.Update and Close): the sounds it loops while a
/// turn runs out stop with the view.
/// </summary>
public class MatchViewTests
{
    readonly MatchTestHelper t = new MatchTestHelper();

    static bool Looping(SFX sfx)
    {
        return Object.FindObjectsOfType<AudioSource>().Any(s => s.isPlaying && s.loop && s.clip.name == sfx.ToString());
    }

    /// <summary>The last five seconds of the local player's turn loop the countdown; closing the view stops it.</summary>
    [UnityTest]
    public IEnumerator CloseStopsTheCountdownTest()
    {
        yield return t.StartMatch("GAMBETA:5", "BARRIDA:4");
        var view = Singleton<MatchViewController>.Instance;
        view.remainingTurnTime = 4f;
        yield return null;
        Assert.IsTrue(Looping(SFX.COUNTDOWN));

        view.Close();
        yield return null;
        Assert.IsFalse(Looping(SFX.COUNTDOWN));
        yield return t.TearDown();
    }
}
