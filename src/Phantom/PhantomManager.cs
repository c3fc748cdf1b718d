using UnityEngine.Events;
using Cookie = WebSocketSharp.Net.Cookie;

namespace Phantom
{
    /// <summary>
    /// Keeps the session of the account services: the cookie their replies set (Set-Cookie),
    /// which PhantomRequest sends back and the game socket presents on connect. The cookie is
    /// stored in PersistentData, so the next start is already signed in. Also runs the
    /// PhantomRequest coroutines.
    /// </summary>
    public class PhantomManager : Singleton<PhantomManager>
    {
        private const string COOKIE_KEY = "PHANTOM_COOKIE";

        public UnityEvent OnLoggedOut = new UnityEvent();

        private Cookie phantomCookie;
        private bool cookieLoaded;

        public bool HasPhantomCookie
        {
            get { return PhantomCookie != null; }
        }

        public Cookie PhantomCookie
        {
            get
            {
                if (!cookieLoaded)
                {
                    cookieLoaded = true;
                    phantomCookie = ParseCookie(PersistentData.GetString(COOKIE_KEY, null));
                }
                return phantomCookie;
            }
        }

        /// <summary>
        /// The Cookie request header for the session ("name=value"), or null without a session.
        /// </summary>
        public string CookieHeader
        {
            get { return PhantomCookie == null ? null : PhantomCookie.Name + "=" + PhantomCookie.Value; }
        }

        /// <summary>
        /// Forgets the session and tells the listeners of OnLoggedOut.
        /// </summary>
        public void Logout()
        {
            phantomCookie = null;
            cookieLoaded = true;
            PersistentData.DeleteKey(COOKIE_KEY);
            PersistentData.Save();

            OnLoggedOut.Invoke();
        }

        /// <summary>
        /// Takes the session from a reply's Set-Cookie header ("name=value; Path=/; ..."), if it
        /// has one, and stores it.
        /// </summary>
        public void SetCookieFromHeader(string setCookieHeader)
        {
            if (string.IsNullOrEmpty(setCookieHeader))
            {
                return;
            }

            string pair = setCookieHeader.Split(';')[0].Trim();
            Cookie cookie = ParseCookie(pair);
            if (cookie == null)
            {
                return;
            }

            phantomCookie = cookie;
            cookieLoaded = true;
            PersistentData.SetString(COOKIE_KEY, pair);
            PersistentData.Save();
        }

        private static Cookie ParseCookie(string pair)
        {
            int separator = string.IsNullOrEmpty(pair) ? -1 : pair.IndexOf('=');
            if (separator <= 0)
            {
                return null;
            }

            try
            {
                return new Cookie(pair.Substring(0, separator).Trim(), pair.Substring(separator + 1).Trim());
            }
            catch (System.Exception exception)
            {
                UnityEngine.Debug.LogError("Invalid session cookie: " + exception.Message);
                return null;
            }
        }
    }
}
