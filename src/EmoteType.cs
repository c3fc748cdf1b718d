/// <summary>
/// Emotes a player can send in a match. LAUGH, OK, CRY, ANGRY and WOW are pictures of the player's avatar, the others are text bubbles.
/// </summary>
public enum EmoteType
{
    GOOD_LUCK,
    GOOD_GAME,
    WELL_PLAYED,
    OOPS,
    LAUGH,
    OK,
    CRY,
    ANGRY,
    WOW
}
