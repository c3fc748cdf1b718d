/// <summary>
/// Outcomes reported by MatchmakingManager.
/// </summary>
public enum MatchmakingResult
{
    MATCH_FOUND,
    MATCH_STARTED,
    DIDNT_JOIN_QUEUE,
    CANT_LEAVE_QUEUE,
    NOT_IN_QUEUE_ANYMORE,
    CONNECTION_LOST,
    MATCH_FAILED_TO_START
}
