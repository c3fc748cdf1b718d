/// <summary>
/// Kinds of player action in a match.
/// </summary>
public enum PlayerActionType
{
    PLAY_TURN
}
