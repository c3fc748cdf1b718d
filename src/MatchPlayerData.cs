using System.Collections.Generic;

/// <summary>
/// One player's part of a resync snapshot (MatchData.players), loaded by MatchPlayer.Load. The
/// cards are in the order of the player's MatchInfo cards.
/// </summary>
public class MatchPlayerData
{
    public int ballStage;
    public bool redCard;
    public int score;
    public bool hasFreeKick;
    public bool hasLuckChoice;
    public List<MatchCommonCardInfo> commonCards;
    public List<MatchSpecialCardInfo> specialCards;
}
