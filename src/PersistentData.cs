/*
 * Wraps PlayerPrefs in static methods. The int, float and string calls pass straight through. A
 * long is written as invariant-culture decimal text and parsed back on read. Writes stay pending
 * until Save is called, so the session cookie code and other callers call Save right after a
 * change they need to keep.
 */
using System.Globalization;
using UnityEngine;

/// <summary>
/// Local key/value storage of the device, kept in PlayerPrefs. PlayerPrefs has no 64-bit
/// integer, so a long is stored as its decimal text.
/// </summary>
public static class PersistentData
{
    public static bool HasKey(string key)
    {
        return PlayerPrefs.HasKey(key);
    }

    public static int GetInt(string key)
    {
        return PlayerPrefs.GetInt(key);
    }

    public static int GetInt(string key, int defaultValue)
    {
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public static void SetInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
    }

    public static long GetLong(string key, long defaultValue)
    {
        long value;
        // With a null default, GetString gives null for a missing key. TryParse fails on null, on
        // empty text and on text beyond long's range such as "9223372036854775808", so each of
        // those returns defaultValue.
        return long.TryParse(PlayerPrefs.GetString(key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value)
            ? value
            : defaultValue;
    }

    public static void SetLong(string key, long value)
    {
        // The invariant culture keeps the sign and digits plain, for example "-1234", so GetLong's
        // invariant parse reads back exactly what was written whatever the device locale.
        PlayerPrefs.SetString(key, value.ToString(CultureInfo.InvariantCulture));
    }

    public static float GetFloat(string key, float defaultValue)
    {
        return PlayerPrefs.GetFloat(key, defaultValue);
    }

    public static void SetFloat(string key, float value)
    {
        PlayerPrefs.SetFloat(key, value);
    }

    public static string GetString(string key, string defaultValue)
    {
        return PlayerPrefs.GetString(key, defaultValue);
    }

    public static void SetString(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
    }

    public static void DeleteKey(string key)
    {
        PlayerPrefs.DeleteKey(key);
    }

    public static void Save()
    {
        PlayerPrefs.Save();
    }
}
