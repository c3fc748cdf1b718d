/*
 * Formats a duration in seconds as localized text, each number followed directly by a unit suffix
 * looked up by key: GetTimeString shows the two largest units starting at the first nonzero one,
 * and GetShortTimeString shows only that one.
 */
using UnityEngine;

public static class StringUtils {
	public static string GetTimeString (int seconds)
	{
        return GetTimeString ((long)seconds);
	}

    public static string GetTimeString (long seconds)
    {
        string days = Localization.LocalizeKey (LocKey.TIMER_DAYS);
        string hours = Localization.LocalizeKey(LocKey.TIMER_HOURS);
        string minutes = Localization.LocalizeKey(LocKey.TIMER_MINUTES);
        string s = Localization.LocalizeKey (LocKey.TIMER_SECONDS);

        // Splits the duration into whole days, hours, minutes and remaining seconds; e.g. 90061
        // gives d=1, h=1, m=1, seconds=1.
        long d = seconds / 86400;
        seconds = seconds - d * 3600 * 24;

        long h = seconds / 3600;
        seconds = seconds - h * 3600;

        long m = seconds / 60;
        seconds = seconds - m * 60;

        // Smaller units are dropped, not rounded: 3725 gives h=1, m=2, seconds=5 and prints 1 and
        // 2 with the hour and minute suffixes.
        if (d > 0) 
        {
            return string.Format ("{0}{1} {2}{3}", d, days, h, hours);
        }
        else if (h > 0) 
        {
            return string.Format ("{0}{1} {2}{3}", h, hours, m, minutes);
        }
        else if (m > 0) 
        {
            return string.Format ("{0}{1} {2}{3}", m, minutes, seconds, s);
        }
        else 
        {
            // Reached when seconds is under 60, including 0, which prints 0 with the seconds
            // suffix.
            return string.Format ("{0}{1}", seconds, s);
        }
    }
    
    public static string GetShortTimeString (long seconds)
    {
        string days = Localization.LocalizeKey (LocKey.TIMER_DAYS);
        string hours = Localization.LocalizeKey(LocKey.TIMER_HOURS);
        string minutes = Localization.LocalizeKey(LocKey.TIMER_MINUTES);
        string s = Localization.LocalizeKey (LocKey.TIMER_SECONDS);

        long d = seconds / 86400;
        seconds = seconds - d * 3600 * 24;

        long h = seconds / 3600;
        seconds = seconds - h * 3600;

        long m = seconds / 60;
        seconds = seconds - m * 60;

        // Here 3725 gives just 1 with the hour suffix.
        if (d > 0) 
        {
            return string.Format ("{0}{1}", d, days);
        }
        else if (h > 0) 
        {
            return string.Format ("{0}{1}", h, hours);
        }
        else if (m > 0) 
        {
            return string.Format ("{0}{1}", m, minutes);
        }
        else 
        {
            return string.Format ("{0}{1}", seconds, s);
        }
    }
}
