// Stand-in for Google Play Games (GooglePlayGames.PlayGamesPlatform). There is no device account:
// every sign-in answers false (not signed in) on a later frame, so the game registers a guest.
using System;
using UnityEngine;
using UnityStandIn;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static readonly PlayGamesPlatform instance = new PlayGamesPlatform();

        public static bool DebugLogEnabled;

        private PlayGamesPlatform()
        {
        }

        public static PlayGamesPlatform Instance
        {
            get { return instance; }
        }

        public static PlayGamesPlatform Activate()
        {
            if (DebugLogEnabled)
            {
                Debug.Log("[PlayGamesPlatform stand-in] activated");
            }
            return instance;
        }

        public void Authenticate(Action<bool> callback, bool silent)
        {
            Debug.Log("[PlayGamesPlatform stand-in] sign-in" + (silent ? " (silent)" : "") + ": not signed in");
            if (callback != null)
            {
                Deferred.Run(() => callback(false));
            }
        }

        public string GetUserId()
        {
            return "0";
        }

        public string GetUserDisplayName()
        {
            return "";
        }
    }
}
