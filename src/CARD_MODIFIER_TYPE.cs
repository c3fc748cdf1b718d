/// <summary>
/// Power change a modifier card puts on a card; the value is the change.
/// </summary>
public enum CARD_MODIFIER_TYPE
{
    MINUS_ONE = -1,
    MINUS_TWO = -2
}
