using System;
using System.Collections;
using GooglePlayGames;

/// <summary>
/// Signs the player in to a social network and hands over the account: a Hashtable with "id"
/// and "name" (and "token" for networks that sign in by token).
/// </summary>
public static class SocialNetworkManager
{
    public static void LoginWithGooglePlay(Action<bool, Hashtable> callback)
    {
        PlayGamesPlatform.Instance.Authenticate(success =>
        {
            if (!success)
            {
                callback(false, null);
                return;
            }

            Hashtable data = new Hashtable
            {
                { "id", PlayGamesPlatform.Instance.GetUserId() },
                { "name", PlayGamesPlatform.Instance.GetUserDisplayName() }
            };
            callback(true, data);
        }, false);
    }
}
