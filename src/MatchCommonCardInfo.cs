/*
 * Holds the data for one common match card, which has two faces: a card type and power for offence
 * and another pair for defence, plus a flag for being shown upside down, all serialized under the
 * JSON names given on each property. Id, Slot and CardState are inherited from MatchCardInfo and
 * are read or set here but not declared. Load copies state from another card onto this one, and
 * ShouldBeDiscardedAtRefill reads CardState to decide which cards leave the hand during a refill.
 * The static factories build fixed decks: six-card test sets, and two twenty-card tutorial decks
 * whose ids come from a shared MatchCardIdGenerator.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Every card built in this file pairs its offensive and defensive types the same way: GAMBETA with
/// BARRIDA, PASE with INTERCEPTA, TIRO_AL_ARCO with ATAJADA, or JOKER on both faces.
/// </summary>
public class MatchCommonCardInfo : MatchCardInfo
{
    /// <summary>
    /// Used for deserialization.
    /// </summary>
    public MatchCommonCardInfo() { }

    /// <summary>
    /// Type of this card when used as an offensive card
    /// </summary>
    [JsonProperty("offensiveCardType")]
    public CardType OffensiveCardType { get; set; }

    /// <summary>
    /// Type of this card when used as an defensive card
    /// </summary>
    [JsonProperty("defensiveCardType")]
    public CardType DefensiveCardType { get; set; }

    /// <summary>
    /// Power of this card when used as an offensive card
    /// </summary>
    [JsonProperty("offensivePower")]
    public int OffensivePower { get; set; }

    /// <summary>
    /// Power of this card when used as an defensive card
    /// </summary>
    [JsonProperty("defensivePower")]
    public int DefensivePower { get; set; }

    /// <summary>
    /// Card's rotation when in hand or when being played (dragging, dropping, removing)
    /// </summary>
    [JsonProperty("upsideDown")]
    public bool UpsideDown { get; set; }

    /// <summary>
    /// Copies state from another card of the same kind into this instance, keeping the instance
    /// itself.
    /// </summary>
    public override void Load(MatchCardInfo info)
    {
        // The base class copies the shared card state first, so this override only has to add the
        // common-card field.
        base.Load(info);
        // A direct cast, so passing any MatchCardInfo that is not a MatchCommonCardInfo throws
        // InvalidCastException here, after base.Load has already run.
        var commonInfo = (MatchCommonCardInfo)info;
        // Only UpsideDown is copied; OffensiveCardType, DefensiveCardType, OffensivePower and
        // DefensivePower keep whatever values this instance already had.
        UpsideDown = commonInfo.UpsideDown;
    }

    /// <summary>
    /// Returns true if this card is in the hand (or being dragged)
    /// and so should be discarded at the end of the refill process.
    /// </summary>
    public bool ShouldBeDiscardedAtRefill()
    {
        // True for exactly three states: IN_HAND, DRAGGING_TO_TABLE and DRAGGING_BACK_TO_HAND.
        // Every other state returns false, so a card that is mid-drag still counts as held in the
        // hand.
        return CardState == MatchCardState.IN_HAND ||
               CardState == MatchCardState.DRAGGING_TO_TABLE ||
               CardState == MatchCardState.DRAGGING_BACK_TO_HAND;
    }

    #region Data for testing

    /// <summary>
    /// Data set where the non-JOKER cards are not a match (it is a RIGOR play)
    /// </summary>
    public static List<MatchCommonCardInfo> GetPassTestData()
    {
        // Six cards with no Id or Slot set. The first two are JOKERs with equal powers on both
        // faces (5/5 and 4/4), and the other four are three PASE/INTERCEPTA cards and one
        // TIRO_AL_ARCO/ATAJADA card. MatchParticipantInfo.GetTestData gives this same set to every
        // test participant.
        return new List<MatchCommonCardInfo>
        {
            new MatchCommonCardInfo { DefensivePower = 5, OffensivePower = 5, OffensiveCardType = CardType.JOKER, DefensiveCardType = CardType.JOKER },
            new MatchCommonCardInfo { DefensivePower = 4, OffensivePower = 4, OffensiveCardType = CardType.JOKER, DefensiveCardType = CardType.JOKER },
            new MatchCommonCardInfo { OffensiveCardType = CardType.PASE, DefensiveCardType = CardType.INTERCEPTA, DefensivePower = 1, OffensivePower = 1 },
            new MatchCommonCardInfo { OffensiveCardType = CardType.PASE, DefensiveCardType = CardType.INTERCEPTA, DefensivePower = 4, OffensivePower = 2 },
            new MatchCommonCardInfo { OffensiveCardType = CardType.PASE, DefensiveCardType = CardType.INTERCEPTA, DefensivePower = 2, OffensivePower = 4 },
            new MatchCommonCardInfo { OffensiveCardType = CardType.TIRO_AL_ARCO, DefensiveCardType = CardType.ATAJADA, DefensivePower = 4, OffensivePower = 2 }
        };
    }

    /// <summary>
    /// Data set where the non-JOKER cards are not a match (it is a RIGOR play)
    /// </summary>
    public static List<MatchCommonCardInfo> GetDribbleTestData()
    {
        // Same layout as GetPassTestData, including the same two JOKERs and the closing
        // TIRO_AL_ARCO/ATAJADA card at 4 defence and 2 offence, but the three middle cards are
        // GAMBETA/BARRIDA with the same powers as the PASE cards: 1/1, 4/2 and 2/4
        // (defensive/offensive).
        return new List<MatchCommonCardInfo>
        {
            new MatchCommonCardInfo { DefensivePower = 5, OffensivePower = 5, OffensiveCardType = CardType.JOKER, DefensiveCardType = CardType.JOKER },
            new MatchCommonCardInfo { DefensivePower = 4, OffensivePower = 4, OffensiveCardType = CardType.JOKER, DefensiveCardType = CardType.JOKER },
            new MatchCommonCardInfo { OffensiveCardType = CardType.GAMBETA, DefensiveCardType = CardType.BARRIDA, DefensivePower = 1, OffensivePower = 1 },
            new MatchCommonCardInfo { OffensiveCardType = CardType.GAMBETA, DefensiveCardType = CardType.BARRIDA, DefensivePower = 4, OffensivePower = 2 },
            new MatchCommonCardInfo { OffensiveCardType = CardType.GAMBETA, DefensiveCardType = CardType.BARRIDA, DefensivePower = 2, OffensivePower = 4 },
            new MatchCommonCardInfo { OffensiveCardType = CardType.TIRO_AL_ARCO, DefensiveCardType = CardType.ATAJADA, DefensivePower = 4, OffensivePower = 2 }
        };
    }

    /// <summary>
    /// Data set where the non-JOKER cards are not a match (it is a RIGOR play)
    /// </summary>
    public static List<MatchCommonCardInfo> GetShootTestData()
    {
        // Six cards: the two JOKERs, one GAMBETA/BARRIDA card at 1/1, then three
        // TIRO_AL_ARCO/ATAJADA cards at 3/3, 2/4 and 1/1 (defensive/offensive).
        return new List<MatchCommonCardInfo>
        {
            new MatchCommonCardInfo { DefensivePower = 5, OffensivePower = 5, OffensiveCardType = CardType.JOKER, DefensiveCardType = CardType.JOKER },
            new MatchCommonCardInfo { DefensivePower = 4, OffensivePower = 4, OffensiveCardType = CardType.JOKER, DefensiveCardType = CardType.JOKER },
            new MatchCommonCardInfo { OffensiveCardType = CardType.GAMBETA, DefensiveCardType = CardType.BARRIDA, DefensivePower = 1, OffensivePower = 1 },
            new MatchCommonCardInfo { OffensiveCardType = CardType.TIRO_AL_ARCO, DefensiveCardType = CardType.ATAJADA, DefensivePower = 3, OffensivePower = 3 },
            new MatchCommonCardInfo { OffensiveCardType = CardType.TIRO_AL_ARCO, DefensiveCardType = CardType.ATAJADA, DefensivePower = 2, OffensivePower = 4 },
            new MatchCommonCardInfo { OffensiveCardType = CardType.TIRO_AL_ARCO, DefensiveCardType = CardType.ATAJADA, DefensivePower = 1, OffensivePower = 1 }
        };
    }

    /// <summary>
    /// Generic test data set
    /// </summary>
    public static List<MatchCommonCardInfo> GetTestData()
    {
        // JOKERs alternate with typed cards here: a JOKER at 7, then GAMBETA, a JOKER at 4, then
        // PASE, a JOKER at 3, then TIRO_AL_ARCO. Each typed card has 4 defence and 2 offence, so
        // one card of each pair type sits between JOKERs of falling power.
        return new List<MatchCommonCardInfo>
        {
            new MatchCommonCardInfo { DefensivePower = 7, OffensivePower = 7, OffensiveCardType = CardType.JOKER, DefensiveCardType = CardType.JOKER },
            new MatchCommonCardInfo { OffensiveCardType = CardType.GAMBETA, DefensiveCardType = CardType.BARRIDA, DefensivePower = 4, OffensivePower = 2 },
            new MatchCommonCardInfo { DefensivePower = 4, OffensivePower = 4, OffensiveCardType = CardType.JOKER, DefensiveCardType = CardType.JOKER },
            new MatchCommonCardInfo { OffensiveCardType = CardType.PASE, DefensiveCardType = CardType.INTERCEPTA, DefensivePower = 4, OffensivePower = 2 },
            new MatchCommonCardInfo { DefensivePower = 3, OffensivePower = 3, OffensiveCardType = CardType.JOKER, DefensiveCardType = CardType.JOKER },
            new MatchCommonCardInfo { OffensiveCardType = CardType.TIRO_AL_ARCO, DefensiveCardType = CardType.ATAJADA, DefensivePower = 4, OffensivePower = 2 }
        };
    }

    #endregion

    #region Tutorial data

    /// <summary>
    /// Creates a common deck for the tutorial AI
    /// </summary>
    public static List<MatchCommonCardInfo> CreateTutorialAiCommonDeck(MatchCardIdGenerator cardIdGenerator)
    {
        // Twenty cards with no JOKERs. GenerateId is called once per card in list order, because
        // collection initializers run top to bottom. CreateTutorialMatchInfo passes one generator
        // to the human factory first and to the AI factory second, so these cards take their ids
        // after the human deck's. Slot values run in four groups: 0-3, 0-3, 0-5, 0-5. Slot
        // therefore repeats and is not unique in the deck; only Id tells cards apart. The last two
        // six-card groups are identical in types and powers, for example GAMBETA at 5 defence and
        // 6 offence in both slot 0 entries.
        return new List<MatchCommonCardInfo> {
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 0, DefensivePower = 7, OffensivePower = 10, OffensiveCardType = CardType.GAMBETA, DefensiveCardType = CardType.BARRIDA },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 1, DefensivePower = 8, OffensivePower = 10, OffensiveCardType = CardType.GAMBETA, DefensiveCardType = CardType.BARRIDA },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 2, OffensiveCardType = CardType.PASE, DefensiveCardType = CardType.INTERCEPTA, DefensivePower = 8, OffensivePower = 9 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 3, OffensiveCardType = CardType.TIRO_AL_ARCO, DefensiveCardType = CardType.ATAJADA, DefensivePower = 7, OffensivePower = 6 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 0, OffensiveCardType = CardType.GAMBETA, DefensiveCardType = CardType.BARRIDA, DefensivePower = 10, OffensivePower = 9 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 1, OffensiveCardType = CardType.PASE, DefensiveCardType = CardType.INTERCEPTA, DefensivePower = 7, OffensivePower = 8 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 2, OffensiveCardType = CardType.TIRO_AL_ARCO, DefensiveCardType = CardType.ATAJADA, DefensivePower = 10, OffensivePower = 9 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 3, OffensiveCardType = CardType.TIRO_AL_ARCO, DefensiveCardType = CardType.ATAJADA, DefensivePower = 7, OffensivePower = 8 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 0, OffensiveCardType = CardType.GAMBETA, DefensiveCardType = CardType.BARRIDA, DefensivePower = 5, OffensivePower = 6 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 1, OffensiveCardType = CardType.GAMBETA, DefensiveCardType = CardType.BARRIDA, DefensivePower = 6, OffensivePower = 5 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 2, OffensiveCardType = CardType.GAMBETA, DefensiveCardType = CardType.BARRIDA, DefensivePower = 6, OffensivePower = 7 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 3, OffensiveCardType = CardType.GAMBETA, DefensiveCardType = CardType.BARRIDA, DefensivePower = 7, OffensivePower = 8 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 4, OffensiveCardType = CardType.PASE, DefensiveCardType = CardType.INTERCEPTA, DefensivePower = 7, OffensivePower = 8 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 5, OffensiveCardType = CardType.PASE, DefensiveCardType = CardType.INTERCEPTA, DefensivePower = 5, OffensivePower = 6 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 0, OffensiveCardType = CardType.GAMBETA, DefensiveCardType = CardType.BARRIDA, DefensivePower = 5, OffensivePower = 6 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 1, OffensiveCardType = CardType.GAMBETA, DefensiveCardType = CardType.BARRIDA, DefensivePower = 6, OffensivePower = 5 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 2, OffensiveCardType = CardType.GAMBETA, DefensiveCardType = CardType.BARRIDA, DefensivePower = 6, OffensivePower = 7 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 3, OffensiveCardType = CardType.GAMBETA, DefensiveCardType = CardType.BARRIDA, DefensivePower = 7, OffensivePower = 8 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 4, OffensiveCardType = CardType.PASE, DefensiveCardType = CardType.INTERCEPTA, DefensivePower = 7, OffensivePower = 8 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 5, OffensiveCardType = CardType.PASE, DefensiveCardType = CardType.INTERCEPTA, DefensivePower = 5, OffensivePower = 6 }
        };
    }

    /// <summary>
    /// Creates a common deck for the tutorial human
    /// </summary>
    public static List<MatchCommonCardInfo> CreateTutorialHumanCommonDeck(MatchCardIdGenerator cardIdGenerator)
    {
        // Also twenty cards with the same slot grouping (0-3, 0-3, 0-5, 0-5) and ids drawn in list
        // order from the shared generator, before the AI deck's. The first group of four is strong
        // on both faces, from 9 to 10 each. Later groups include weaker PASE cards such as 3
        // defence and 4 offence. Unlike the AI deck, the two six-card groups differ: the second
        // has TIRO_AL_ARCO at 10/9 instead of 10/10, and PASE at 6/4 instead of 3/4 in slot 5.
        return new List<MatchCommonCardInfo> {
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 0, DefensivePower = 10, OffensivePower = 10, OffensiveCardType = CardType.GAMBETA, DefensiveCardType = CardType.BARRIDA },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 1, DefensivePower = 9, OffensivePower = 10, OffensiveCardType = CardType.GAMBETA, DefensiveCardType = CardType.BARRIDA },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 2, OffensiveCardType = CardType.PASE, DefensiveCardType = CardType.INTERCEPTA, DefensivePower = 10, OffensivePower = 9 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 3, OffensiveCardType = CardType.TIRO_AL_ARCO, DefensiveCardType = CardType.ATAJADA, DefensivePower = 10, OffensivePower = 9 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 0, OffensiveCardType = CardType.GAMBETA, DefensiveCardType = CardType.BARRIDA, DefensivePower = 8, OffensivePower = 7 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 1, OffensiveCardType = CardType.PASE, DefensiveCardType = CardType.INTERCEPTA, DefensivePower = 7, OffensivePower = 8 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 2, OffensiveCardType = CardType.PASE, DefensiveCardType = CardType.INTERCEPTA, DefensivePower = 7, OffensivePower = 7 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 3, OffensiveCardType = CardType.PASE, DefensiveCardType = CardType.INTERCEPTA, DefensivePower = 3, OffensivePower = 4 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 0, OffensiveCardType = CardType.PASE, DefensiveCardType = CardType.INTERCEPTA, DefensivePower = 10, OffensivePower = 9 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 1, OffensiveCardType = CardType.TIRO_AL_ARCO, DefensiveCardType = CardType.ATAJADA, DefensivePower = 10, OffensivePower = 10 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 2, OffensiveCardType = CardType.GAMBETA, DefensiveCardType = CardType.BARRIDA, DefensivePower = 8, OffensivePower = 7 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 3, OffensiveCardType = CardType.GAMBETA, DefensiveCardType = CardType.BARRIDA, DefensivePower = 7, OffensivePower = 8 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 4, OffensiveCardType = CardType.PASE, DefensiveCardType = CardType.INTERCEPTA, DefensivePower = 7, OffensivePower = 7 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 5, OffensiveCardType = CardType.PASE, DefensiveCardType = CardType.INTERCEPTA, DefensivePower = 3, OffensivePower = 4 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 0, OffensiveCardType = CardType.PASE, DefensiveCardType = CardType.INTERCEPTA, DefensivePower = 10, OffensivePower = 9 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 1, OffensiveCardType = CardType.TIRO_AL_ARCO, DefensiveCardType = CardType.ATAJADA, DefensivePower = 10, OffensivePower = 9 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 2, OffensiveCardType = CardType.GAMBETA, DefensiveCardType = CardType.BARRIDA, DefensivePower = 8, OffensivePower = 7 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 3, OffensiveCardType = CardType.PASE, DefensiveCardType = CardType.INTERCEPTA, DefensivePower = 7, OffensivePower = 8 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 4, OffensiveCardType = CardType.PASE, DefensiveCardType = CardType.INTERCEPTA, DefensivePower = 7, OffensivePower = 7 },
            new MatchCommonCardInfo { Id = cardIdGenerator.GenerateId(), Slot = 5, OffensiveCardType = CardType.PASE, DefensiveCardType = CardType.INTERCEPTA, DefensivePower = 6, OffensivePower = 4 }
        };
    }

    #endregion
}
