/*
 * Holds the user info and game data that arrive in the INITIAL_DATA socket message and clears them
 * on logout. The first message deserialises new objects. Later messages, while both objects exist,
 * populate the existing instances in place, so references held elsewhere stay current. Initialized
 * becomes true after each such message and false on logout.
 */
using UnityEngine;
using Newtonsoft.Json;
using Phantom;
using WebSocketEvents;

public class InformationController : Singleton<InformationController>
{
    public bool Initialized { get; private set; }

    public UserInfo UserInfo { get; set; }
    public GameData GameData { get; private set; }

    void Start()
    {
        PhantomManager.Instance.OnLoggedOut.AddListener(OnLoggedOut);

        WebSocketEventManager.Instance.OnMessageReceivedEvent.AddListener(OnMessageReceived);
    }

    private void OnLoggedOut()
    {
        UserInfo = null;
        GameData = null;
        Initialized = false;
    }

    private void OnMessageReceived(Message msg)
    {
        if (msg.Type != GameMessageType.INITIAL_DATA)
            return;

        InitialDataMessage initialData = (InitialDataMessage)msg;
        // Both objects must exist to update in place; if either is null, both are replaced with
        // new objects.
        if (UserInfo != null && GameData != null)
        {
            JsonConvert.PopulateObject(initialData.UserInfoJson, UserInfo);
            JsonConvert.PopulateObject(initialData.GameDataJson, GameData);
        }
        else
        {
            UserInfo = JsonConvert.DeserializeObject<UserInfo>(initialData.UserInfoJson);
            GameData = JsonConvert.DeserializeObject<GameData>(initialData.GameDataJson);
        }
        Debug.Log("User data: " + initialData.UserInfoJson);

        Initialized = true;

        // Written only when the key is missing, so it keeps the server time of the first initial
        // data saved.
        if(!PersistentData.HasKey("FIRST_SESSION_TIME"))
        {
            PersistentData.SetLong("FIRST_SESSION_TIME", GameData.GetCurrentServerTimeInMilliseconds());
            PersistentData.Save();
        }

        AnalyticsManager.SetUserId(UserInfo.accountInfo.userId.ToString());
    }

    public bool ActiveExperienceBoost()
    {
        // Both sides are server-clock milliseconds; the boost is active while its end time is
        // still in the future.
        return UserInfo.statsInfo.xpBoostEndTime.Value > GameData.GetCurrentServerTimeInMilliseconds();
    }
}
