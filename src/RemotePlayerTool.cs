using UnityEngine;

/// <summary>
/// The tool of the remote player's turns (ToolType.REMOTE): the local player's drags play nothing
/// until the turn comes back.
/// </summary>
public class RemotePlayerTool : LocalPlayerTool
{
    public override void OnCardDragStart(MatchCardItem item)
    {
    }

    public override void OnCardDragEnd(MatchCardItem item, Vector2 position)
    {
    }
}
