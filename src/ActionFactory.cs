/*
 * Builds PlayTurnAction components, each on its own new GameObject, from one of three sources: a
 * local play, a received PlayTurnGameMessage, or stored PlayTurnActionData. The first two
 * overloads stamp the action with nextActionId and then advance it, so their ids count up from 1
 * in creation order. The third keeps the id carried in the data and leaves the counter alone. The
 * two overloads that take data look up the acting player by id in the current match.
 */
using UnityEngine;
using WebSocketEvents;

public class ActionFactory : Singleton<ActionFactory>
{
    /// <summary>
    /// Shared counter for the first two overloads; the third overload neither reads nor advances
    /// it.
    /// </summary>
    public int nextActionId = 1;

    public PlayTurnAction CreatePlayCardAction(MatchPlayer actionOrigin, int cardId, bool upsideDown = false, int modifierCardId = -1, CardType jokerChoice = CardType.NONE, LuckOutcomeType luckOutcomeType = LuckOutcomeType.NONE)
    {

        GameObject go = new GameObject("PlayCardAction");
        PlayTurnAction action = go.AddComponent<PlayTurnAction>();
        // The offensive flag is worked out here by comparing the origin with the match's current
        // offensive player; the other overloads take it from their data.
        action.Init(nextActionId, actionOrigin, cardId, upsideDown, modifierCardId, jokerChoice, luckOutcomeType, actionOrigin == Singleton<MatchViewController>.Instance.Match.GetOffensivePlayer());

        nextActionId++;

        return action;
    }

    public PlayTurnAction CreatePlayCardAction(PlayTurnGameMessage playTurnGameMessage)
    {
        GameObject go = new GameObject("PlayCardAction");
        PlayTurnAction action = go.AddComponent<PlayTurnAction>();
        MatchPlayer actionOrigin = Singleton<MatchViewController>.Instance.Match.GetPlayer(playTurnGameMessage.actionOriginId);
        action.Init(nextActionId, actionOrigin, playTurnGameMessage.cardId, playTurnGameMessage.upsideDown, playTurnGameMessage.modifierCardId, playTurnGameMessage.jokerChoice, playTurnGameMessage.luckOutcomeType, playTurnGameMessage.playedOffensively);

        nextActionId++;

        return action;
    }

    public PlayTurnAction CreatePlayCardAction(PlayTurnActionData playTurnActionData)
    {
        GameObject go = new GameObject("PlayCardAction");
        PlayTurnAction action = go.AddComponent<PlayTurnAction>();
        MatchPlayer actionOrigin = Singleton<MatchViewController>.Instance.Match.GetPlayer(playTurnActionData.actionOriginId);
        // The stored actionId is reused, so a rebuilt action keeps its original id.
        action.Init(playTurnActionData.actionId, actionOrigin, playTurnActionData.cardId, playTurnActionData.upsideDown, playTurnActionData.modifierCardId, playTurnActionData.jokerChoice, playTurnActionData.luckOutcomeType, playTurnActionData.playedOffensively);

        return action;
    }
}
