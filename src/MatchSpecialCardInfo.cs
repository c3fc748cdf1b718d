/*
 * Holds a one-use special card, which has a single CardType, and fixed special-card lists for
 * tests and the tutorial. The test lists set only CardType and may repeat a type. Both tutorial
 * decks are empty, so the tutorial match is played with common cards alone.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Inherits Id, Slot, card state and Load from MatchCardInfo unchanged. Its one field, CardType,
/// uses the same enum that common cards use for their offensive and defensive faces.
/// </summary>
public class MatchSpecialCardInfo : MatchCardInfo
{
    /// <summary>
    /// Used for deserialization.
    /// </summary>
    public MatchSpecialCardInfo() { }

    /// <summary>
    /// Type of this card
    /// </summary>
    [JsonProperty("cardType")]
    public CardType CardType { get; set; }

    #region Data for testing

    /// <summary>
    /// Test data set for a pass play
    /// </summary>
    public static List<MatchSpecialCardInfo> GetPassTestData()
    {
        // Five distinct types, each listed once.
        return new List<MatchSpecialCardInfo>
        {
            new MatchSpecialCardInfo { CardType = CardType.SIGA_SIGA},
            new MatchSpecialCardInfo { CardType = CardType.OFF_SIDE },
            new MatchSpecialCardInfo { CardType = CardType.MANO },
            new MatchSpecialCardInfo { CardType = CardType.SUPER_DEFENSA },
            new MatchSpecialCardInfo { CardType = CardType.PRESION }
        };
    }

    /// <summary>
    /// Test data set for a dribble play
    /// </summary>
    public static List<MatchSpecialCardInfo> GetDribbleTestData()
    {
        // Shares SIGA_SIGA, SUPER_DEFENSA and PRESION with the pass set, but has FOUL and
        // TARJETA_ROJA where the pass set has OFF_SIDE and MANO.
        return new List<MatchSpecialCardInfo>
        {
            new MatchSpecialCardInfo { CardType = CardType.SIGA_SIGA},
            new MatchSpecialCardInfo { CardType = CardType.FOUL },
            new MatchSpecialCardInfo { CardType = CardType.TARJETA_ROJA },
            new MatchSpecialCardInfo { CardType = CardType.SUPER_DEFENSA },
            new MatchSpecialCardInfo { CardType = CardType.PRESION }
        };
    }

    /// <summary>
    /// Test data set for a shoot play
    /// </summary>
    public static List<MatchSpecialCardInfo> GetShootTestData()
    {
        // Four cards, with PRESION appearing twice, so code that looks cards up by type will find
        // two matches.
        return new List<MatchSpecialCardInfo>
        {
            new MatchSpecialCardInfo { CardType = CardType.PRESION },
            new MatchSpecialCardInfo { CardType = CardType.VE_ARQUERO_ADELANTADO },
            new MatchSpecialCardInfo { CardType = CardType.PRESION },
            new MatchSpecialCardInfo { CardType = CardType.BOMBAZO_DE_AFUERA_DEL_AREA }
        };
    }
    /// <summary>
    /// Used by MatchParticipantInfo.GetTestData for every test participant, so all test players
    /// hold these same six cards.
    /// </summary>
    public static List<MatchSpecialCardInfo> GetOtherTestData()
    {
        // SIGA_SIGA appears twice, so only five distinct types are present.
        return new List<MatchSpecialCardInfo>
        {
            new MatchSpecialCardInfo { CardType = CardType.SUPER_DEFENSA },
            new MatchSpecialCardInfo { CardType = CardType.PASE_EN_PROFUNDIDAD },
            new MatchSpecialCardInfo { CardType = CardType.OFF_SIDE },
            new MatchSpecialCardInfo { CardType = CardType.SIGA_SIGA},
            new MatchSpecialCardInfo { CardType = CardType.CANITO},
            new MatchSpecialCardInfo { CardType = CardType.SIGA_SIGA}
        };
    }

    /// <summary>
    /// Generic test data set
    /// </summary>
    public static List<MatchSpecialCardInfo> GetTestData()
    {
        // Eleven cards, each with a different type.
        return new List<MatchSpecialCardInfo>
        {
            new MatchSpecialCardInfo { CardType = CardType.BOMBAZO_DE_AFUERA_DEL_AREA },
            new MatchSpecialCardInfo { CardType = CardType.PASE_EN_PROFUNDIDAD },
            new MatchSpecialCardInfo { CardType = CardType.SIMULATE_FOUL },
            new MatchSpecialCardInfo { CardType = CardType.APILADA },
            new MatchSpecialCardInfo { CardType = CardType.OFF_SIDE },
            new MatchSpecialCardInfo { CardType = CardType.FOUL},
            new MatchSpecialCardInfo { CardType = CardType.MANO},
            new MatchSpecialCardInfo { CardType = CardType.SUPER_DEFENSA },
            new MatchSpecialCardInfo { CardType = CardType.TARJETA_ROJA },
            new MatchSpecialCardInfo { CardType = CardType.CANITO },
            new MatchSpecialCardInfo { CardType = CardType.PRESION }
        };
    }

    #endregion

    #region Tutorial data

    /// <summary>
    /// Creates a special deck for the tutorial AI
    /// </summary>
    public static List<MatchSpecialCardInfo> CreateTutorialAiSpecialDeck(MatchCardIdGenerator cardIdGenerator)
    {
        // Returns an empty list, and the generator is never called, so building this deck uses up
        // no ids.
        return new List<MatchSpecialCardInfo> { };
    }

    /// <summary>
    /// Creates a special deck for the tutorial human
    /// </summary>
    public static List<MatchSpecialCardInfo> CreateTutorialHumanSpecialDeck(MatchCardIdGenerator cardIdGenerator)
    {
        // Also empty and does not call the generator, so the AI deck's ids follow straight after
        // the human common deck's.
        return new List<MatchSpecialCardInfo> { };
    }

    #endregion
}
