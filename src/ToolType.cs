/// <summary>
/// Input tools of the match view. PLAY_CARD is another name of LOCAL: the local player's tool is
/// the card-playing tool.
/// </summary>
public enum ToolType
{
    NONE = 0,
    LOCAL = 1,
    REMOTE = 2,
    PLAY_CARD = LOCAL
}
