/// <summary>
/// Sounds of the luck wheel's outcomes.
/// </summary>
public static class LuckOutcomeTypeExtensions
{
    public static SFX GetSFX(this LuckOutcomeType type)
    {
        switch (type)
        {
            case LuckOutcomeType.GOL:
                return SFX.GOL;
            case LuckOutcomeType.ATAJADA:
                return SFX.ATAJADA;
            default:
                return SFX.CARD_OTHER;
        }
    }
}
