/// <summary>
/// Arenas, also the matchmaking queues. The name is the arena's sprite name.
/// </summary>
public enum ArenaType
{
    TUTORIAL,
    ARENA1,
    ARENA2
}
