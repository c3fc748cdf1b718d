// Stand-in for part of the Unity engine: UnityEngine.Analytics and UnityEngine.Assertions.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok = 0
    }

    // Writes each call to the log and answers Ok.
    public static class Analytics
    {
        public static bool enabled = true;

        public static AnalyticsResult SetUserId(string userId)
        {
            Debug.Log("Analytics.SetUserId: " + userId);
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult CustomEvent(string customEventName)
        {
            Debug.Log("Analytics.CustomEvent: " + customEventName);
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            List<string> parts = new List<string>();
            if (eventData != null)
            {
                foreach (KeyValuePair<string, object> p in eventData)
                {
                    parts.Add(p.Key + "=" + p.Value);
                }
            }
            Debug.Log("Analytics.CustomEvent: " + customEventName + " {" + string.Join(", ", parts) + "}");
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.Assertions
{
    // The game imports the namespace only, so the class is here to make it exist; no member is called.
    public static class Assert
    {
    }
}
