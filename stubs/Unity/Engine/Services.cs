// Stand-in for part of the Unity engine: UnityEngine.Analytics and UnityEngine.Assertions.
using System;
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok = 0,
        NotInitialized = 1,
        AnalyticsDisabled = 2,
        TooManyItems = 3,
        SizeLimitReached = 4,
        TooManyRequests = 5,
        InvalidData = 6,
        UnsupportedPlatform = 7
    }

    // Writes each call to the log and answers Ok.
    public static class Analytics
    {
        public static bool enabled = true;
        public static bool deviceStatsEnabled = true;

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

        public static AnalyticsResult FlushEvents()
        {
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage)
        {
        }
    }

    // Throws on failure.
    public static class Assert
    {
        private static void Fail(string message, string userMessage)
        {
            throw new AssertionException(message, userMessage);
        }

        public static void IsTrue(bool condition) { IsTrue(condition, null); }
        public static void IsTrue(bool condition, string message)
        {
            if (!condition)
            {
                Fail("Value was False", message);
            }
        }

        public static void IsFalse(bool condition) { IsFalse(condition, null); }
        public static void IsFalse(bool condition, string message)
        {
            if (condition)
            {
                Fail("Value was True", message);
            }
        }

        public static void IsNull(object value) { IsNull(value, null); }
        public static void IsNull(object value, string message)
        {
            bool isNull = value is Object o ? Object.IsNull(o) : value == null;
            if (!isNull)
            {
                Fail("Value was not Null", message);
            }
        }

        public static void IsNotNull(object value) { IsNotNull(value, null); }
        public static void IsNotNull(object value, string message)
        {
            bool isNull = value is Object o ? Object.IsNull(o) : value == null;
            if (isNull)
            {
                Fail("Value was Null", message);
            }
        }

        public static void AreEqual<T>(T expected, T actual) { AreEqual(expected, actual, null); }
        public static void AreEqual<T>(T expected, T actual, string message)
        {
            if (!EqualityComparer<T>.Default.Equals(expected, actual))
            {
                Fail("Values are not equal. Expected: " + expected + " == " + actual, message);
            }
        }

        public static void AreNotEqual<T>(T expected, T actual) { AreNotEqual(expected, actual, null); }
        public static void AreNotEqual<T>(T expected, T actual, string message)
        {
            if (EqualityComparer<T>.Default.Equals(expected, actual))
            {
                Fail("Values are equal. Expected: " + expected + " != " + actual, message);
            }
        }
    }
}
