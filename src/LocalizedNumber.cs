using System.Globalization;

/// <summary>
/// Formats numbers for the current language (English: 1,234,567).
/// </summary>
public static class LocalizedNumber
{
    public static string Localize(int number)
    {
        return number.ToString("N0", CultureInfo.InvariantCulture);
    }
}
