/// <summary>
/// Panels of the menu tutorial shown after the tutorial match.
/// </summary>
public enum TutorialMenuPanel
{
    PACK,
    COMMON_CARD,
    SPECIAL_CARD,
    SPECIAL_CARDS_CLICK,
    SHOP,
    LETS_WIN
}
