/*
 * Thin wrapper over Unity Analytics. Awake turns analytics on, and the static methods forward a
 * user id or a named custom event with optional parameters. The constants are fixed strings that
 * callers pass as event names and dictionary keys, so the same names are used across all events.
 */
using System.Collections.Generic;
using UnityEngine.Analytics;

public class AnalyticsManager : Singleton<AnalyticsManager>
{
    public const string StartedMatch = "StartedMatch";
    public const string EndedMatch = "EndedMatch";
    public const string StartedTutorial = "StartedTutorial";
    public const string EndedTutorial = "EndedTutorial";
    public const string SpecialCardUsage = "SpecialCardUsage";
    public const string PackOpen = "PackOpen";
    public const string VideoReward = "VideoReward";
    public const string PackPurchased = "PackPurchased";
    public const string KitPromoShown = "KitPromoShown";


    public const string Stadium = "Stadium";
    public const string AgainstPlayer = "AgainstPlayer";
    public const string TimeAwaiting = "TimeAwaiting";
    public const string Result = "Result";
    public const string Skipped = "Skipped";
    public const string Card = "Card";
    public const string Type = "Type";
    public const string Instance = "Instance";

    /// <summary>
    /// base.Awake runs first so the singleton setup finishes before analytics is switched on.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        Analytics.enabled = true;
    }

    public static void SetUserId(string userId)
    {
        Analytics.SetUserId(userId);
    }

    /// <summary>
    /// The parameters are passed through unchanged; the overload below sends the event with no
    /// parameters.
    /// </summary>
    public static void LogEvent(string eventName, Dictionary<string, object> parameters)
    {
        Analytics.CustomEvent(eventName, parameters);
    }

    public static void LogEvent(string eventName)
    {
        Analytics.CustomEvent(eventName);
    }
}
