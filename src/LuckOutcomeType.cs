/// <summary>
/// Result of the luck wheel after a penalty or a tied shot.
/// </summary>
public enum LuckOutcomeType
{
    NONE,
    GOL,
    REBOTE,
    PALO,
    CORNER,
    ATAJADA
}
