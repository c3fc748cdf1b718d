/*
 * Holds a card's id, state and hand slot under JSON property names; Load copies the state and slot
 * from another instance but keeps this card's own id.
 */
using Newtonsoft.Json;
using UnityEngine;

public class MatchCardInfo
{
    [JsonProperty("id")]
    public int Id
    {
        get;
        set;
    }

    [JsonProperty("cardState")]
    public MatchCardState CardState
    {
        get;
        set;
    }

    [JsonProperty("slot")]
    public int Slot
    {
        get;
        set;
    }

    public virtual void Load(MatchCardInfo info)
    {
        CardState = info.CardState;
        Slot = info.Slot;
    }
}
