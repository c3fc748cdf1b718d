/// <summary>
/// Open/close state of a UI transition: a target (OPEN, CLOSE) or the current state, which may be on its way (OPENING, CLOSING).
/// </summary>
public enum TransitionState
{
    OPEN,
    CLOSE,
    OPENING,
    CLOSING
}
