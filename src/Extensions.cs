/*
 * Maps card and arena enum values to localization keys, sprite names, sound effects and counter
 * cards, and decides whether a card may be played at the current point of a match. CanBePlayed is
 * the entry point for that decision. It first checks the active player's luck-choice flag, then
 * routes to the attacking or defending rules depending on whether the active player is the match's
 * offensive player. The attacking rules split on whether the match has a last action yet. The
 * defending rules read the last action's card type and its UpsideDown flag. The category helpers
 * (IsOffensive, IsSpecial, IsCommon, NeedsAnotherCard) are fixed switch tables that never read
 * match state.
 */
using System;
using UnityEngine;
using GALSAREN;

public static class ArenaTypeExtensions
{
    /// <summary>
    /// Declared without this, so it is called as ArenaTypeExtensions.GetLocKey(type) rather than on
    /// an ArenaType value; any value other than ARENA1 or ARENA2 throws ArgumentOutOfRangeException
    /// instead of returning a fallback key.
    /// </summary>
    public static LocKey GetLocKey(ArenaType type)
    {
        switch (type)
        {
            case ArenaType.ARENA1:
                return LocKey.ARENA_1;
            case ArenaType.ARENA2:
                return LocKey.ARENA_2;
            default:
                throw new ArgumentOutOfRangeException("type", type, null);
        }
    }
}

public static class CardTypeExtensions
{
    /// <summary>
    /// An unmapped value such as NONE falls through to LocKey.ERROR instead of throwing, so a card
    /// type missing from this switch shows the error key rather than failing; every card type needs
    /// an entry here and in GetDescriptionLocKey.
    /// </summary>
    public static LocKey GetLocKey(this CardType type)
    {
        switch (type)
        {
            case CardType.GAMBETA:              return LocKey.GAMBETA;
            case CardType.BARRIDA:              return LocKey.BARRIDA;
            case CardType.PASE:                 return LocKey.PASE;
            case CardType.INTERCEPTA:           return LocKey.INTERCEPTA;
            case CardType.TIRO_AL_ARCO:         return LocKey.TIRO_AL_ARCO;
            case CardType.ATAJADA:              return LocKey.ATAJADA;
            case CardType.SIMULATE_FOUL:        return LocKey.SIMULATE_FOUL;
            case CardType.SIGA_SIGA:            return LocKey.SIGA_SIGA;
            case CardType.OFF_SIDE:             return LocKey.OFF_SIDE;
            case CardType.VE_ARQUERO_ADELANTADO:return LocKey.VE_ARQUERO_ADELANTADO;
            case CardType.SUPER_DEFENSA:        return LocKey.SUPER_DEFENSA;
            case CardType.FOUL:                 return LocKey.FOUL;
            case CardType.APILADA:              return LocKey.APILADA;
            case CardType.MANO:                 return LocKey.MANO;
            case CardType.BOMBAZO_DE_AFUERA_DEL_AREA: return LocKey.BOMBAZO_DE_AFUERA_DEL_AREA;
            case CardType.PASE_EN_PROFUNDIDAD:  return LocKey.PASE_EN_PROFUNDIDAD;
            case CardType.TARJETA_ROJA:         return LocKey.TARJETA_ROJA;
            case CardType.CANITO:               return LocKey.CANITO;
            case CardType.PRESION:              return LocKey.PRESION;
            case CardType.JOKER:                return LocKey.JOKER;
        }

        return LocKey.ERROR;
    }

    /// <summary>
    /// Covers the same twenty card types as GetLocKey, mapped to their _DESCRIPTION keys; NONE and
    /// any unlisted value return LocKey.ERROR.
    /// </summary>
    public static LocKey GetDescriptionLocKey(this CardType type)
    {
        switch (type)
        {
            case CardType.GAMBETA:              return LocKey.GAMBETA_DESCRIPTION;
            case CardType.BARRIDA:              return LocKey.BARRIDA_DESCRIPTION;
            case CardType.PASE:                 return LocKey.PASE_DESCRIPTION;
            case CardType.INTERCEPTA:           return LocKey.INTERCEPTA_DESCRIPTION;
            case CardType.TIRO_AL_ARCO:         return LocKey.TIRO_AL_ARCO_DESCRIPTION;
            case CardType.ATAJADA:              return LocKey.ATAJADA_DESCRIPTION;
            case CardType.SIMULATE_FOUL:        return LocKey.SIMULATE_FOUL_DESCRIPTION;
            case CardType.SIGA_SIGA:            return LocKey.SIGA_SIGA_DESCRIPTION;
            case CardType.OFF_SIDE:             return LocKey.OFF_SIDE_DESCRIPTION;
            case CardType.VE_ARQUERO_ADELANTADO:return LocKey.VE_ARQUERO_ADELANTADO_DESCRIPTION;
            case CardType.SUPER_DEFENSA:        return LocKey.SUPER_DEFENSA_DESCRIPTION;
            case CardType.FOUL:                 return LocKey.FOUL_DESCRIPTION;
            case CardType.APILADA:              return LocKey.APILADA_DESCRIPTION;
            case CardType.MANO:                 return LocKey.MANO_DESCRIPTION;
            case CardType.BOMBAZO_DE_AFUERA_DEL_AREA: return LocKey.BOMBAZO_DE_AFUERA_DEL_AREA_DESCRIPTION;
            case CardType.PASE_EN_PROFUNDIDAD:  return LocKey.PASE_EN_PROFUNDIDAD_DESCRIPTION;
            case CardType.TARJETA_ROJA:         return LocKey.TARJETA_ROJA_DESCRIPTION;
            case CardType.CANITO:               return LocKey.CANITO_DESCRIPTION;
            case CardType.PRESION:              return LocKey.PRESION_DESCRIPTION;
            case CardType.JOKER:                return LocKey.JOKER_DESCRIPTION;
        }

        return LocKey.ERROR;
    }

    /// <summary>
    /// The sprite name is the enum member name plus a side suffix: GAMBETA with local true gives
    /// GAMBETA_BLUE, and with local false GAMBETA_RED. Renaming an enum member therefore changes
    /// which sprite it resolves to.
    /// </summary>
    public static string GetSpriteName(this CardType type, bool local)
    {
        return type.ToString() + (local ? "_BLUE" : "_RED");
    }

    /// <summary>
    /// Rules for the offensive player. With no last action the player is opening a play, so cards
    /// are checked against ball stage, free kick, modifier and hand. Once an action exists, only
    /// MANO, SIGA_SIGA and TARJETA_ROJA can return true; every other type returns false.
    /// </summary>
    private static bool CanBePlayedWhileAttacking(this CardType type, GALSAREN.Match match, CardType modifierCardType)
    {
        var activePlayer = match.GetActivePlayer();

        if (!match.HasLastAction())
        {
            switch (type)
            {
                case CardType.PASE:
                case CardType.GAMBETA:
                    // PASE and GAMBETA are only allowed as a single card, never together with a
                    // modifier.
                    return (modifierCardType == CardType.NONE);
                
                case CardType.JOKER:
                    // A joker can always open a play.
                    return true;
                
                case CardType.TIRO_AL_ARCO:
                    // A shot is allowed at ball stage 4, on a free kick, after
                    // VE_ARQUERO_ADELANTADO at any stage, or after BOMBAZO_DE_AFUERA_DEL_AREA at
                    // stage 3. At stage 3 with no modifier this returns false; at stage 3 with
                    // BOMBAZO it returns true.
                    return (activePlayer.BallStage == 4 || activePlayer.hasFreeKick || modifierCardType == CardType.VE_ARQUERO_ADELANTADO || (modifierCardType == CardType.BOMBAZO_DE_AFUERA_DEL_AREA && activePlayer.BallStage == 3));
                
                case CardType.BOMBAZO_DE_AFUERA_DEL_AREA:
                    // The long shot needs stage 3 or higher plus a card that can complete it,
                    // either TIRO_AL_ARCO or a JOKER in hand, which matches its NeedsAnotherCard
                    // entry.
                    return activePlayer.BallStage >= 3 && (activePlayer.HasCardTypeInHand(CardType.TIRO_AL_ARCO) || activePlayer.HasCardTypeInHand(CardType.JOKER));
                
                case CardType.VE_ARQUERO_ADELANTADO:
                    // Same follow-up requirement as BOMBAZO, but at any ball stage.
                    return activePlayer.HasCardTypeInHand(CardType.TIRO_AL_ARCO) || activePlayer.HasCardTypeInHand(CardType.JOKER);
                
                case CardType.APILADA:
                case CardType.PASE_EN_PROFUNDIDAD:
                case CardType.CANITO:
                    // These special advances need no stage or hand check when opening a play.
                    return true;
                
                case CardType.SIMULATE_FOUL:
                    // SIMULATE_FOUL is allowed from ball stage 3 on.
                    return activePlayer.BallStage >= 3;
                
                default:
                    return false;
            }
        }

        var lastAction = match.GetLastAction();
        // The card type of the last action, as reported by GetPlayedCardTypeWithJoker, decides
        // which reply is allowed.
        var lastThrownDefensiveCardType = lastAction.GetPlayedCardTypeWithJoker();
        Debug.Log("CanBePlayedWhileAttacking type=" + type + " modifierCardType=" + modifierCardType + " lastThrownDefensiveCardType=" + lastThrownDefensiveCardType);
        switch (type)
        {
            case CardType.MANO:
                // MANO answers an interception only when the attacker's card value, taken from the
                // action before last, is less than or equal to the interceptor's. An attack of 5
                // against an intercept of 7 returns true; 8 against 7 returns false.
                if (lastThrownDefensiveCardType == CardType.INTERCEPTA)
                {
                    var playTurnAction = match.GetPreviousToLastAction();
                    if (playTurnAction.GetPlayedCardValue() <= lastAction.GetPlayedCardValue())
                    {
                        return true;
                    }
                }
                return false;
            case CardType.SIGA_SIGA:
                // SIGA_SIGA is allowed against OFF_SIDE, or whenever the match reports a defensive
                // foul.
                if (lastThrownDefensiveCardType == CardType.OFF_SIDE)
                {
                    return true;
                }
                if (match.DidDefensiveTeamCommitAFoul())
                {
                    return true;
                }
                return false;
            
            case CardType.TARJETA_ROJA:
                // TARJETA_ROJA depends only on the defensive foul, whatever card was last played.
                return match.DidDefensiveTeamCommitAFoul();
        }

        return false;
    }

    /// <summary>
    /// Rules for the defender. GetLastAction is read without a HasLastAction check, so this path
    /// expects the match to already hold the attacker's action. UpsideDown on that action lets
    /// INTERCEPTA, BARRIDA and JOKER answer any card, but blocks ATAJADA.
    /// </summary>
    private static bool CanBePlayedWhileDefending(this CardType type, GALSAREN.Match match, CardType modifierCardType)
    {
        var playTurnAction = match.GetLastAction();
        var attackingCard = playTurnAction.GetPlayedCardTypeWithJoker();
        
        switch (type)
        {
            case CardType.INTERCEPTA:
                return attackingCard == CardType.PASE || playTurnAction.UpsideDown;
            case CardType.BARRIDA:
                return attackingCard == CardType.GAMBETA || playTurnAction.UpsideDown;
            case CardType.ATAJADA:
                // An upside-down play cannot be answered with ATAJADA, even when its card is
                // TIRO_AL_ARCO.
                if (playTurnAction.UpsideDown)
                {
                    return false;
                }
                return attackingCard == CardType.TIRO_AL_ARCO;
            case CardType.JOKER:
                return attackingCard == CardType.PASE || attackingCard == CardType.GAMBETA ||
                       attackingCard == CardType.TIRO_AL_ARCO || playTurnAction.UpsideDown;
            case CardType.FOUL:
                // FOUL stops only a GAMBETA, and unlike BARRIDA it ignores UpsideDown.
                return attackingCard == CardType.GAMBETA;
            case CardType.SUPER_DEFENSA:
                // SUPER_DEFENSA covers passes, dribbles and the special advances, but not shots.
                return attackingCard == CardType.PASE || attackingCard == CardType.GAMBETA ||
                       attackingCard == CardType.PASE_EN_PROFUNDIDAD || attackingCard == CardType.CANITO ||
                       attackingCard == CardType.APILADA;
            case CardType.OFF_SIDE:
                return attackingCard == CardType.PASE || attackingCard == CardType.PASE_EN_PROFUNDIDAD;
            case CardType.PRESION:
                // GetActivePlayer is the defender here. PRESION needs a follow-up in hand:
                // INTERCEPTA or JOKER against a pass, and ATAJADA or JOKER against a shot.
                if (attackingCard == CardType.PASE)
                {
                    if (match.GetActivePlayer().HasCardTypeInHand(CardType.INTERCEPTA) ||
                        match.GetActivePlayer().HasCardTypeInHand(CardType.JOKER))
                    {
                        return true;
                    }
                }
                if (attackingCard == CardType.TIRO_AL_ARCO)
                {
                    if (match.GetActivePlayer().HasCardTypeInHand(CardType.ATAJADA) ||
                        match.GetActivePlayer().HasCardTypeInHand(CardType.JOKER))
                    {
                        return true;
                    }
                }
                return false;
            case CardType.SIGA_SIGA:
                // On defence, SIGA_SIGA answers MANO or SIMULATE_FOUL.
                return attackingCard == CardType.MANO || attackingCard == CardType.SIMULATE_FOUL;
        }

        return false;
    }

    public static bool CanBePlayed(this CardType type, GALSAREN.Match match, CardType modifierCardType = CardType.NONE)
    {
        var activePlayer = match.GetActivePlayer();
        // While the active player has a pending luck choice, only NONE passes, so every real card
        // is rejected.
        if (activePlayer.hasLuckChoice)
        {
            return type == CardType.NONE;
        }
        // Attacking or defending is decided by comparing the active player with the match's
        // offensive player.
        var isAttacking = match.GetOffensivePlayer() == activePlayer;
        return isAttacking ? CanBePlayedWhileAttacking(type, match, modifierCardType) : CanBePlayedWhileDefending(type, match, modifierCardType);
    }
    
    /// <summary>
    /// Cards played together with a second card; the playability checks look in the hand for the
    /// card that must follow them.
    /// </summary>
    public static bool NeedsAnotherCard(this CardType type)
    {
        switch (type)
        {
            case CardType.VE_ARQUERO_ADELANTADO:
            case CardType.BOMBAZO_DE_AFUERA_DEL_AREA:
            case CardType.PRESION:
                return true;
        }
        return false;
    }
    
    /// <summary>
    /// Only the three base attacking cards count; special attacks such as APILADA or CANITO return
    /// false.
    /// </summary>
    public static bool IsOffensive(this CardType cardType)
    {
        switch (cardType)
        {
            case CardType.PASE:
            case CardType.GAMBETA:
            case CardType.TIRO_AL_ARCO:
                return true;
            default:
                return false;
        }
    }
    
    /// <summary>
    /// NONE is excluded explicitly because IsSpecial returns false for it, which would otherwise
    /// make NONE count as common.
    /// </summary>
    public static bool IsCommon(this CardType cardType)
    {
        if (cardType == CardType.NONE)
        {
            return false;
        }
        return !IsSpecial(cardType);
    }
    
    /// <summary>
    /// The non-special set is the six base cards, JOKER and NONE. Every other value, including any
    /// not listed here, counts as special.
    /// </summary>
    public static bool IsSpecial(this CardType cardType)
    {
        switch (cardType)
        {
            case CardType.NONE:
            case CardType.PASE:
            case CardType.INTERCEPTA:
            case CardType.GAMBETA:
            case CardType.BARRIDA:
            case CardType.TIRO_AL_ARCO:
            case CardType.ATAJADA:
            case CardType.JOKER:
                return false;
            default:
                return true;
        }
    }

    /// <summary>
    /// Pairs each base attack with its base defence, so PASE gives INTERCEPTA. Anything else, the
    /// defences included, gives NONE.
    /// </summary>
    public static CardType GetCounterCardType(this CardType type)
    {
        switch (type)
        {
            case CardType.GAMBETA:
                return CardType.BARRIDA;
            case CardType.PASE:
                return CardType.INTERCEPTA;
            case CardType.TIRO_AL_ARCO:
                return CardType.ATAJADA;
            default:
                return CardType.NONE;
        }
    }

    /// <summary>
    /// Only the six base cards get their own sound; every other type, JOKER included, uses
    /// CARD_OTHER.
    /// </summary>
    public static SFX GetSFX(this CardType type)
    {
        switch (type)
        {
            case CardType.GAMBETA:
                return SFX.CARD_DRIBBLE;
            case CardType.BARRIDA:
                return SFX.CARD_TACKLE;
            case CardType.PASE:
                return SFX.CARD_PASS;
            case CardType.INTERCEPTA:
                return SFX.CARD_INTERCEPT;
            case CardType.TIRO_AL_ARCO:
                return SFX.CARD_SHOOT;
            case CardType.ATAJADA:
                return SFX.CARD_SAVE;
            default:
                return SFX.CARD_OTHER;
        }
    }
}
