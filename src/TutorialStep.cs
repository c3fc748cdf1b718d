/// <summary>
/// Steps of the first-time tutorial, stored as an int in PersistentData. The stored value 0 is a
/// new user: INTRODUCTION, START and NOT_STARTED are three names of that one step.
/// </summary>
public enum TutorialStep
{
    INTRODUCTION = 0,
    START = INTRODUCTION,
    NOT_STARTED = INTRODUCTION,
    OPEN_PACK = 1,
    LEVEL_UP_CARD = 2,
    FINISHING_ANIMATIONS = 3,
    FINISHED = 4
}
