/// <summary>
/// Kinds of card pack. PLATINUM_* and TUTORIAL open as a platinum book, TIME, GOAL, GOLD_SHOP and PIN as a gold one, SILVER_SHOP as a silver one.
/// </summary>
public enum PackType
{
    TUTORIAL,
    PLATINUM_LEVEL_UP,
    PLATINUM_SHOP,
    GOLD_SHOP,
    SILVER_SHOP,
    TIME,
    GOAL,
    PIN
}
