// Stand-in for the Facebook SDK (Facebook.Unity). It initializes, and every login answers as
// cancelled by the user, with no access token.
using System.Collections.Generic;
using UnityEngine;
using UnityStandIn;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; private set; }

        public string TokenString { get; private set; }
        public string UserId { get; private set; }
    }

    public static class FB
    {
        private class CancelledLogin : ILoginResult
        {
            public string Error
            {
                get { return null; }
            }

            public bool Cancelled
            {
                get { return true; }
            }

            public string RawResult
            {
                get { return "{\"cancelled\":true}"; }
            }

            public AccessToken AccessToken
            {
                get { return null; }
            }
        }

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return false; }
        }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            Debug.Log("[FB stand-in] initialized");
            if (onInitComplete != null)
            {
                Deferred.Run(() => onInitComplete());
            }
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            Debug.Log("[FB stand-in] login: cancelled by the user");
            if (callback != null)
            {
                Deferred.Run(() => callback(new CancelledLogin()));
            }
        }
    }
}
