/// <summary>
/// Where a match card is. Sent by name as "cardState".
/// </summary>
public enum MatchCardState
{
    IN_DECK,
    IN_HAND,
    DRAGGING_TO_TABLE,
    DRAGGING_BACK_TO_HAND,
    ON_TABLE,
    IN_USED_DECK
}
