/// <summary>
/// Plain public fields carrying one turn action's ids, card choices, luck outcome and offensive
/// flag.
/// </summary>
public class PlayTurnActionData
{
    public int actionId;
    public int actionOriginId;
    public int cardId;
    public bool upsideDown;
    public int modifierCardId;
    public CardType jokerChoice;
    public LuckOutcomeType luckOutcomeType;
    public bool playedOffensively;
}
