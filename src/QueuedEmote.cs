/*
 * Pairs a user id with an emote type as plain data.
 */
using UnityEngine;

public class QueuedEmote
{
    public long userId;
    public EmoteType emoteType;
}
