/*
 * Base Unity component for a player's match action, tracking its id, type, origin player and
 * progress flags.
 */
using UnityEngine;
using UnityEngine.Events;

public class PlayerAction : MonoBehaviour
{
    public int ActionId { get; private set; }
    public PlayerActionType ActionType { get; private set; }
    public MatchPlayer ActionOrigin { get; private set; }

    public bool Started { get; private set; }
    public bool FullyExecuted { get; private set; }

    /// <summary>
    /// Because the setters are private, subclasses can set the action's identity only through this
    /// method.
    /// </summary>
    protected void Init(int actionId, MatchPlayer actionOrigin, PlayerActionType actionType)
    {
        ActionId = actionId;
        ActionType = actionType;
        ActionOrigin = actionOrigin;
    }

    public virtual void Run()
    {
        // Overrides must call the base method here and in Execute, since these are the only places
        // the flags get set.
        Started = true;
    }

    protected virtual void Execute()
    {
        FullyExecuted = true;
    }
}
