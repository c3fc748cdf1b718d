/*
 * Names every socket message type. Ping and pong, server messages such as INITIAL_DATA and
 * MATCH_ENDED, and client requests such as BUY_PACK or JOIN_QUEUE all share this one enum.
 */
namespace WebSocketEvents
{
    /// <summary>
    /// Type of a socket message, sent by name as the JSON "type".
    /// </summary>
    public enum GameMessageType
    {
        /// <summary>
        /// Members go out by name, so renaming one changes the JSON "type" both sides must match.
        /// </summary>
        PING,
        PONG,
        SERVER_RESPONSE,
        INITIAL_DATA,
        MATCH_CREATED,
        MATCH_STARTED,
        MATCH_ENDED,
        PLAY_TURN,
        RESYNC,
        NOT_IN_MATCH,
        MATCH_FAILED_TO_START,
        EMOTE,
        BUY_EXPERIENCE_BOOST,
        BUY_HARD_CURRENCY,
        BUY_KIT,
        BUY_PACK,
        BUY_SOFT_CURRENCY,
        CHANGE_ALIAS,
        CHANGE_PROFILE_PIC,
        CLAIM_AD_REWARD,
        CONSUME_DAILY_REWARD,
        CONSUME_GOAL_PACK_REWARD,
        CONSUME_PACK,
        CONSUME_TIME_PACK_REWARD,
        GET_RESYNC,
        JOIN_NO_MANS_LAND,
        JOIN_QUEUE,
        LEAVE_QUEUE,
        READY_FOR_MATCH,
        REDEEM_CODE,
        SET_DECK,
        UPGRADE_CARD
    }
}
