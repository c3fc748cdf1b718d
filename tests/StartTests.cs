/*
 * Runs the game's real start from the Splash scene against the backend process held by the base
 * class, and checks what the player sees and what the backend recorded. Each test first sets up
 * its conditions (a seeded account and cookie, a settings file, storage switched off, or the
 * backend left stopped). It then loads the scene through Launch or SceneManager.LoadScene and
 * waits with Until for a UI state, whose text names the failure. The checks read
 * backend.AccountCount, counts of backend log lines from Logged, the PHANTOM_COOKIE entry in
 * PlayerPrefs and the menu's labels.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;
using WebSocketEvents;
using Object = UnityEngine.Object;

/// <summary>
/// The start of the game as the program runs it (scene "Splash"), against the stand-in backend
/// running as its own process: sign-in, connection, the menu, and the error paths on the way.
/// </summary>
public class StartTests : BackendTest
{
    /// <summary>
    /// A cap of 60 × 60 = 3600 frames for each test, passed to every UnityTest attribute below.
    /// </summary>
    private const int MaxFrames = 60 * 60;
    private const string ReturningSession = "returning-session";

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator NewPlayerIsRegisteredAsGuestAndGoesIntoTheTutorialMatch()
    {
        yield return Launch(() => MatchOpen, "the tutorial match");

        // With no stored cookie, the start must create exactly one account through one successful
        // registerGuest call and store its session cookie; the home panel stays hidden because the
        // tutorial match opens instead.
        Assert.AreEqual(1, backend.AccountCount);
        Assert.AreEqual(1, backend.Logged("registerGuest -> 200"));
        StringAssert.StartsWith("session=", PlayerPrefs.GetString("PHANTOM_COOKIE", ""));
        Assert.IsFalse(Object.FindObjectOfType<HomeViewController>().panel.gameObject.activeSelf);
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator ReturningPlayerSignsInWithTheStoredCookieAndSeesTheHomeScreen()
    {
        // Seeded before Launch so the cookie is already in PlayerPrefs when the start reads it;
        // the zero count of registerGuest lines below depends on this.
        SeedReturningAccount();
        yield return Launch(() => HomeOpen, "the home screen");

        var menu = Menu;
        Assert.AreEqual("Tester", menu.homeViewController.userAlias.text);
        Assert.AreEqual("3", menu.headerViewController.levelLabel.text);
        Assert.AreEqual("60/100", menu.headerViewController.experienceLabel.text);
        StringAssert.EndsWith(" 250", menu.headerViewController.softCurrencyLabel.text);
        StringAssert.EndsWith(" 7", menu.headerViewController.hardCurrencyLabel.text);
        var tabs = menu.footerViewController.toggleContainer.GetComponentsInChildren<FooterNavigationSection>();
        CollectionAssert.AreEqual(new[] { FooterSection.HOME, FooterSection.CARDS, FooterSection.SHOP }, tabs.Select(t => t.section));
        Assert.IsTrue(tabs[0].GetComponent<UnityEngine.UI.Toggle>().isOn);
        Assert.AreEqual(1, backend.AccountCount);
        Assert.AreEqual(0, backend.Logged("registerGuest"));

        // Back on the home screen asks whether to exit; No keeps the game.
        Input.PressKey(KeyCode.Escape);
        yield return Until(() => AlertShows(LocKey.EXIT_GAME), "the exit question");
        AlertViewController.Instance.ButtonClick(1);
        // HomeOpen is checked only once the alert's panel is inactive, so the check cannot run
        // while the alert still covers the screen.
        yield return Until(() => !AlertViewController.Instance.panel.gameObject.activeSelf, "the alert to close");
        Assert.IsTrue(HomeOpen);
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator BalancerNotAnsweringShowsRetryAndRetrySucceedsOnceItAnswers()
    {
        // The backend is not started here, so the start's first request gets no answer and the
        // retry alert appears.
        SceneManager.LoadScene("Splash");

        yield return Until(() => AlertShows(LocKey.SPLASH_ERROR_LOADING_GAME_SETTINGS), "the retry alert");

        // The backend is started before the retry button (index 0) is pressed, so the repeated
        // request finds it answering.
        backend.Start();
        AlertViewController.Instance.ButtonClick(0);
        yield return Until(() => MatchOpen, "the menu");
        Assert.AreEqual(1, backend.AccountCount);
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator UnsupportedClientVersionShowsTheUpdateAlert()
    {
        // Written into the backend's data folder before Launch, so this list of supported versions
        // is in place when the start asks for settings.
        File.WriteAllText(Path.Combine(backend.DataDir, "ServerSettings.json"), "{ \"supportedVersions\": [ \"12\" ] }");
        yield return Launch(() => AlertShows(LocKey.SPLASH_ERROR_NEED_UPDATE), "the update alert");
        // Either of the two log messages may record the refusal, so their sum must be exactly one,
        // and no account is created.
        Assert.AreEqual(1, backend.Logged("NO_SERVER_FOUND") + backend.Logged("not served"));
        Assert.AreEqual(0, backend.AccountCount);
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator FailedGuestRegistrationShowsRetry()
    {
        backend.Start();
        // The accounts folder cannot be written: the registration fails on the server.
        StorageWorks(false);
        SceneManager.LoadScene("Splash");

        yield return Until(() => AlertShows(UserServiceResult.CONNECTION_FAILED.GetLocKey()), "the registration's retry alert");
        Assert.AreEqual(LocKey.RETRY.ToString(), AlertButtonKey(0));

        // Storage is switched back on before the retry so the second registration can write the
        // account.
        StorageWorks(true);
        AlertViewController.Instance.ButtonClick(0);
        yield return Until(() => MatchOpen, "the menu");
        Assert.AreEqual(1, backend.AccountCount);
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator ExpiredCookieLogsOutAndSignsInAgain()
    {
        PlayerPrefs.SetString("PHANTOM_COOKIE", "session=expired");
        yield return Launch(() => MatchOpen, "the menu");

        // The expired cookie is refused once with 401; one new account is then registered and a
        // fresh session cookie replaces the old value.
        Assert.AreEqual(1, backend.Logged("locatePlayer -> 401"));
        Assert.AreEqual(1, backend.AccountCount);
        StringAssert.StartsWith("session=", PlayerPrefs.GetString("PHANTOM_COOKIE", ""));
        Assert.AreNotEqual("session=expired", PlayerPrefs.GetString("PHANTOM_COOKIE", ""));
    }

    [UnityTest(MaxFrames = MaxFrames, RealTime = true)]
    public IEnumerator DroppedSocketShowsTheReconnectPanelAndReconnects()
    {
        SeedReturningAccount();
        yield return Launch(() => HomeOpen, "the home screen");
        int initialData = 0;
        // The listener is added only after the home screen is open, so it counts just the
        // InitialDataMessage arrivals that follow the drop; the wait below needs exactly one.
        WebSocketEventManager.Instance.OnMessageReceivedEvent.AddListener(message => initialData += message is InitialDataMessage ? 1 : 0);
        int deck = User.specialCardsDeck.Count;

        // The server goes away: the pings go unanswered (game time runs faster meanwhile).
        backend.Stop();
        Time.timeScale = 4f;
        yield return Until(() => WebSocketEventManager.Instance.reconnectPanel.state == TransitionState.OPEN, "the reconnect panel");
        StringAssert.IsMatch(@"attempt [1-9]", WebSocketEventManager.Instance.connectAttemptLabel.text);

        backend.Start();
        yield return Until(() => initialData == 1 && WebSocketEventManager.Instance.reconnectPanel.state == TransitionState.CLOSE, "the reconnection");
        Time.timeScale = 1f;
        Assert.IsTrue(HomeOpen);
        // Two INITIAL_DATA sends: one for the first connection and one for the reconnection.
        Assert.AreEqual(2, backend.Logged("INITIAL_DATA sent"));
        // The lists of the user's information are read afresh, not added to.
        Assert.AreEqual(deck, User.specialCardsDeck.Count);
    }

    private static string AlertButtonKey(int index)
    {
        var label = AlertViewController.Instance.buttonLabels[index].text;
        // Scans every LocKey for the one whose Text equals the button's label; First returns the
        // earliest in enum order if several match and throws InvalidOperationException if none
        // does.
        return Enum.GetValues(typeof(LocKey)).Cast<LocKey>().First(k => Text(k) == label).ToString();
    }

    /// <summary>
    /// An account that finished the tutorial in an earlier run, and the device's cookie of its session.
    /// </summary>
    private void SeedReturningAccount()
    {
        // These values feed the header checks above: 60 of 100 experience, 250 soft currency and 7
        // hard currency.
        SeedAccount(PlayedUserInfo(new JObject { ["levelExperience"] = 60, ["softCurrency"] = 250, ["hardCurrency"] = 7 }), ReturningSession);
    }
}
