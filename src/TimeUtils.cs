/*
 * Converts between Unix-epoch milliseconds and DateTime, and turns minute, hour, day and week
 * counts into long seconds or milliseconds.
 */
using UnityEngine;
using System;

public static class TimeUtils  
{
    public static DateTime GetUtcDateTime(long date) 
    {
        DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // date counts milliseconds from the Unix epoch; the result has DateTimeKind.Utc.
        return epochStart.AddMilliseconds(date);
    }
    /// <summary>
    /// whats the current time? in unix milliseconds
    /// </summary>
    /// <returns>the time</returns>
    public static long GetEpochTime() 
    {
        DateTime epochStart = new System.DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // The cast truncates fractional milliseconds.
        return (long)(System.DateTime.UtcNow - epochStart).TotalMilliseconds;
    }

    public static long MinutesToSeconds(int minutes) 
    {
        return (minutes) * 60L;
    }

    public static long HoursToSeconds(int hours) 
    {
        return (hours) * 60L * 60;
    }
    
    public static long HoursToMilliseconds(int hours)
    {
        return (hours) * 60L * 60 * 1000;
    }

    public static long DaysToSeconds(int days) 
    {
        return (days) * 60L * 60 * 24;
    }

    public static long WeeksToSeconds(int weeks) 
    {
        // The 60L literal makes the product long, so WeeksToSeconds(4000) gives 2419200000, past
        // int's maximum, without overflow.
        return (weeks) * 60L * 60 * 24 * 7;
    }
}
