using System;
using System.Collections;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

/// <summary>
/// What the test classes that play the game against the stand-in backend share: each test has its
/// own backend process (BackendProcess, not started yet) that the game's BALANCER_URL points at, and
/// empty PlayerPrefs; the accounts it seeds; the start of the game; the waits and looks at the screens.
/// </summary>
public abstract class BackendTest
{
    protected BackendProcess backend;
    /// <summary>The test's start (Unix milliseconds), the "now" of the accounts it seeds.</summary>
    protected long now;

    [SetUp]
    public void SetUp()
    {
        backend = new BackendProcess();
        Environment.SetEnvironmentVariable("BALANCER_URL", backend.BalancerUrl);
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
        now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    [TearDown]
    public void TearDown()
    {
        backend.Dispose();
        Environment.SetEnvironmentVariable("BALANCER_URL", null);
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
    }

    protected static MenuViewController Menu => Object.FindObjectOfType<MenuViewController>();
    protected static UserInfo User => Singleton<InformationController>.Instance.UserInfo;

    protected static bool HomeOpen
    {
        get
        {
            var home = Object.FindObjectOfType<HomeViewController>();
            return home != null && home.panel.state == TransitionState.OPEN;
        }
    }

    protected static bool MatchOpen
    {
        get { return Menu != null && MatchViewController.Instance.panel.state == TransitionState.OPEN; }
    }

    protected static string Text(LocKey key)
    {
        return Localization.FixArabic(Localization.LocalizeKey(key));
    }

    protected static bool AlertShows(LocKey key)
    {
        return AlertShows(Text(key));
    }

    protected static bool AlertShows(string text)
    {
        var alert = AlertViewController.Instance;
        return alert != null && alert.panel.state == TransitionState.OPEN && alert.messageLabel.text == text;
    }

    /// <summary>A tap on the child of that name (or the object itself) of a component's object.</summary>
    protected static void Click(Component owner, string child)
    {
        var target = child == null ? owner.transform : owner.GetComponentsInChildren<Transform>(true).First(t => t.name == child);
        ExecuteEvents.Execute(target.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
    }

    /// <summary>A hand card dragged onto a drop zone through the EventSystem's drag handlers.</summary>
    protected static void Drag(GameObject card, GameObject zone)
    {
        var pointer = new PointerEventData(EventSystem.current) { position = card.transform.position, pointerDrag = card };
        ExecuteEvents.Execute(card, pointer, ExecuteEvents.beginDragHandler);
        pointer.dragging = true;
        pointer.position = zone.transform.position;
        ExecuteEvents.Execute(card, pointer, ExecuteEvents.dragHandler);
        ExecuteEvents.Execute(card, pointer, ExecuteEvents.endDragHandler);
    }

    /// <summary>The clock the waits count on.</summary>
    protected virtual float Clock => Time.time;

    /// <summary>Steps frames until done (calling each, if given, on every frame it is not); fails after that many seconds.</summary>
    protected IEnumerator Until(Func<bool> done, string what, float seconds = 30f, Action each = null)
    {
        float end = Clock + seconds;
        while (!done())
        {
            Assert.IsTrue(Clock < end, "Waited " + seconds + " s for " + what);
            each?.Invoke();
            yield return null;
        }
    }

    /// <summary>Starts the backend and the game (scene "Splash"), then waits until the condition holds.</summary>
    protected IEnumerator Launch(Func<bool> until, string what)
    {
        backend.Start();
        SceneManager.LoadScene("Splash");
        yield return Until(until, what);
    }

    /// <summary>The stored account of user 1.</summary>
    protected string AccountFile => Path.Combine(backend.AccountsDir, "1.json");

    protected JObject StoredAccount => JObject.Parse(File.ReadAllText(AccountFile));

    /// <summary>
    /// The new account's userInfo (NewAccount.json) as user 1, "Tester", past the tutorial: level 3,
    /// 130 XP in all, no pack waiting, today's daily reward taken, the time pack just used; these
    /// stats merged over that (arrays replaced).
    /// </summary>
    protected JObject PlayedUserInfo(JObject stats)
    {
        var userInfo = JObject.Parse(File.ReadAllText(Path.Combine(BackendProcess.ContentDir, "NewAccount.json")));
        userInfo["accountInfo"]["userId"] = 1;
        userInfo["accountInfo"]["alias"] = "Tester";
        var played = new JObject
        {
            ["level"] = 3, ["totalExperience"] = 130, ["rewards"] = new JArray(),
            ["lastRedeemedDailyReward"] = 1, ["firstDailyRewardDate"] = now, ["timePackRewardAvailableDate"] = now
        };
        played.Merge(stats, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
        ((JObject)userInfo["statsInfo"]).Merge(played, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
        return userInfo;
    }

    /// <summary>
    /// Stores user 1's account with this userInfo and one session, and gives the device the session's
    /// cookie; unless the test set it, the device has already announced the arena of the account's level.
    /// </summary>
    protected void SeedAccount(JObject userInfo, string session)
    {
        var account = new JObject { ["userInfo"] = userInfo, ["sessions"] = new JArray(session), ["createdAt"] = now };
        File.WriteAllText(AccountFile, account.ToString());
        PlayerPrefs.SetString("PHANTOM_COOKIE", "session=" + session);
        if (!PlayerPrefs.HasKey("ARENA_NOTIFICATION_LAST_LEVEL"))
        {
            PlayerPrefs.SetInt("ARENA_NOTIFICATION_LAST_LEVEL", (int)userInfo["statsInfo"]["level"]);
        }
    }

    /// <summary>Changes one of the server's data files in its data folder (starting from the shipped one).</summary>
    protected void ChangeDataFile(string name, Action<JObject> change)
    {
        string file = Path.Combine(backend.DataDir, name);
        var data = JObject.Parse(File.ReadAllText(File.Exists(file) ? file : Path.Combine(BackendProcess.ContentDir, name)));
        change(data);
        File.WriteAllText(file, data.ToString());
    }

    /// <summary>Whether the server can write the accounts folder (when not, each change answers 500).</summary>
    protected void StorageWorks(bool works)
    {
        if (works)
        {
            File.Delete(backend.AccountsDir);
            Directory.CreateDirectory(backend.AccountsDir);
        }
        else
        {
            Directory.Delete(backend.AccountsDir, true);
            File.WriteAllText(backend.AccountsDir, "");
        }
    }
}
