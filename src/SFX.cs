/// <summary>
/// Sound effects played through SoundController.
/// </summary>
public enum SFX
{
    /// <summary>
    /// Members take the values 0 upward in listed order. Inserting or reordering members changes
    /// the number of every later one.
    /// </summary>
    BUTTON,
    ATAJADA,
    CARD_DRIBBLE,
    CARD_INTERCEPT,
    CARD_OTHER,
    CARD_PASS,
    CARD_PICKUP,
    CARD_SAVE,
    CARD_SHOOT,
    CARD_TACKLE,
    COIN,
    COIN_FLIP,
    COUNTDOWN,
    EMOTE_BUBBLE,
    END_GAME,
    FOUL,
    GOL,
    HEARTBEAT,
    OPEN_PACK,
    PACK_ABILITY,
    PACK_SPECIAL,
    PENAL,
    PROGRESS,
    PROGRESS_END,
    RED_CARD,
    SECOND_TIME,
    STADIUM_AMBIENT,
    WHEEL_CLICK
}
