using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The game's string table. The English text of every LocKey is read once from
/// Localization/en.json beside the program; a key missing there is shown as its own name.
/// Components that show localized text register with AddOnLocalizeEvent, which calls their
/// ILocalize.OnLocalize once to fill their labels. The registered components are the ones a
/// language change would have to refresh; this build has English only.
/// </summary>
public class Localization
{
    private const string TABLE_PATH = "Localization/en.json";

    private static Localization instance;

    private readonly Dictionary<string, string> table;
    private readonly List<ILocalize> listeners = new List<ILocalize>();

    public static Localization Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new Localization();
            }
            return instance;
        }
    }

    private Localization()
    {
        table = LoadTable(Path.Combine(AppContext.BaseDirectory, TABLE_PATH));
    }

    public static string LocalizeKey(LocKey key)
    {
        string text;
        return Instance.table.TryGetValue(key.ToString(), out text) ? text : key.ToString();
    }

    /// <summary>
    /// Puts right-to-left text in display order. The table is English (left to right), so the
    /// text is returned as it is.
    /// </summary>
    public static string FixArabic(string text)
    {
        return text;
    }

    public void AddOnLocalizeEvent(ILocalize localize)
    {
        if (!listeners.Contains(localize))
        {
            listeners.Add(localize);
        }
        localize.OnLocalize();
    }

    public void RemoveOnLocalizeEvent(ILocalize localize)
    {
        listeners.Remove(localize);
    }

    private static Dictionary<string, string> LoadTable(string path)
    {
        try
        {
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                   ?? new Dictionary<string, string>();
        }
        catch (Exception exception)
        {
            Debug.LogError("Couldn't load the string table " + path + ": " + exception.Message);
            return new Dictionary<string, string>();
        }
    }
}
