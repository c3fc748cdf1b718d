/*
 * Holds one player's side of a match: identity, ball stage, score, free-kick and luck flags, and
 * the common and special card lists whose CardState and Slot decide what is in hand. Match calls
 * ResetStage, AdvanceStage and the refill methods as play moves on. The lookup methods search only
 * cards in hand, some also counting cards being dragged, by type, id, value or slot. Special hands
 * use slots 0 and 1; common hands use slots from 0 up to COMMON_CARD_HAND_SIZE minus one.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Random = UnityEngine.Random;

public class MatchPlayer : MonoBehaviour
{
    /// <summary>
    /// Slot range used when picking a random common card; the number dealt per refill comes from
    /// match.HandSize instead.
    /// </summary>
    public const int COMMON_CARD_HAND_SIZE = 6;
    /// <summary>
    /// NeedsSpecialRefill compares against this, and GetSpecialCardFreeSlot knows only slots 0 and
    /// 1.
    /// </summary>
    public const int SPECIAL_CARD_HAND_SIZE = 2;
    
    public string alias;
    public GALSAREN.Match match;
    public int pictureId;
    public long userId;
    
    /// <summary>
    /// How far the ball has advanced: 1 after ResetStage, up to 4 through AdvanceStage, 3 for a
    /// corner and 4 for a strike.
    /// </summary>
    private int ballStage;
    public int score;
    
    public bool hasFreeKick;
    public bool hasLuckChoice;

    public ArenaType arenaType;

    public List<MatchCommonCardInfo> commonCards;
    public List<MatchSpecialCardInfo> specialCards;
    
    public Action<MatchPlayer> OnPlayerDidStartTurn;

    public bool RedCard
    {
        get;
        set;
    }

    /// <summary>
    /// Copies saved values. Card lists are matched by index, so the saved lists must line up with
    /// this player's lists and be no longer than them. Card ids are not taken from the data.
    /// </summary>
    public void Load(MatchPlayerData data)
    {
        ballStage = data.ballStage;
        RedCard = data.redCard;
        score = data.score;
        hasFreeKick = data.hasFreeKick;
        hasLuckChoice = data.hasLuckChoice;

        for (int i = 0; i < data.commonCards.Count; i++)
        {
            commonCards[i].Load(data.commonCards[i]);
        }

        for (int i = 0; i < data.specialCards.Count; i++)
        {
            specialCards[i].Load(data.specialCards[i]);
        }
    }

    /// <summary>
    /// Only raises OnPlayerDidStartTurn with this player, if it has a subscriber.
    /// </summary>
    public void StartTurn()
    {
        if (OnPlayerDidStartTurn != null)
        {
            OnPlayerDidStartTurn(this);
        }
    }

    public bool IsLocal()
    {
        return userId == Singleton<InformationController>.Instance.UserInfo.accountInfo.userId;
    }

    public int BallStage
    {
        get
        {
            return ballStage;
        }
        set
        {
            ballStage = value;
        }
    }

    /// <summary>
    /// Capped at 4: from stage 4, further calls change nothing.
    /// </summary>
    public void AdvanceStage()
    {
        if (ballStage < 4)
        {
            ballStage++;
        }
    }

    public void MoveToCornerStage()
    {
        ballStage = 3;
    }

    public void MoveToStrikeStage()
    {
        ballStage = 4;
    }

    public void ResetStage()
    {
        ballStage = 1;
    }

    /// <summary>
    /// A card counts as held while IN_HAND or being dragged in either direction; a common card
    /// matches by either its offensive or its defensive type.
    /// </summary>
    public bool HasCardTypeInHand(CardType cardType)
    {
        foreach (var card in commonCards)
        {
            if (card.CardState == MatchCardState.IN_HAND || card.CardState == MatchCardState.DRAGGING_BACK_TO_HAND || card.CardState == MatchCardState.DRAGGING_TO_TABLE)
            {
                if (cardType == card.DefensiveCardType || cardType == card.OffensiveCardType)
                {
                    return true;
                }    
            }
        }

        foreach (var card in specialCards)
        {
            if (card.CardState == MatchCardState.IN_HAND || card.CardState == MatchCardState.DRAGGING_BACK_TO_HAND || card.CardState == MatchCardState.DRAGGING_TO_TABLE)
            {
                if (cardType == card.CardType)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Matches any card this player owns, whatever its state.
    /// </summary>
    public bool HasCard(int cardId)
    {
        foreach (var card in commonCards)
        {
            if (cardId == card.Id)
            {
                return true;
            }
        }

        foreach (var card in specialCards)
        {
            if (cardId == card.Id)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Like HasCard but returns the card, searching common cards first; null if no id matches.
    /// </summary>
    public MatchCardInfo GetCard(int cardId)
    {
        foreach (var card in commonCards)
        {
            if (cardId == card.Id)
            {
                return card;
            }
        }

        foreach (var card in specialCards)
        {
            if (cardId == card.Id)
            {
                return card;
            }
        }

        return null;
    }

    /// <summary>
    /// Counts only IN_HAND cards; unlike HasCardTypeInHand, it leaves out dragged cards.
    /// </summary>
    public int GetActiveCommonCards()
    {
        int activeCommonCards = 0;
        foreach (var cardInfo in commonCards)
        {
            if (cardInfo.CardState == MatchCardState.IN_HAND)
            {
                activeCommonCards++;
            }
        }

        return activeCommonCards;
    }

    /// <summary>
    /// A new common hand is dealt only when no common card is left in hand.
    /// </summary>
    public bool NeedsCommonRefill()
    {
        return GetActiveCommonCards() == 0;
    }

    /// <summary>
    /// Instant version of Match._RefillCommonCards: flagged cards go to the used deck, and IN_DECK
    /// cards go to hand until match.HandSize are dealt. No slots are assigned here.
    /// </summary>
    public void RefillCommonHand()
    {
        int activeCommonCards = 0;
        foreach (var cardInfo in commonCards)
        {
            if (cardInfo.ShouldBeDiscardedAtRefill())
            {
                cardInfo.CardState = MatchCardState.IN_USED_DECK;
            }
            else if (cardInfo.CardState == MatchCardState.IN_DECK)
            {
                cardInfo.CardState = MatchCardState.IN_HAND;
                activeCommonCards++;
                if (activeCommonCards == match.HandSize)
                {
                    break;
                }
            }
        }
    }

    public bool NeedsSpecialRefill()
    {
        int activeSpecialCards = 0;
        foreach (var cardInfo in specialCards)
        {
            if (cardInfo.CardState == MatchCardState.IN_HAND)
            {
                activeSpecialCards++;
            }
        }

        return activeSpecialCards < SPECIAL_CARD_HAND_SIZE;
    }

    /// <summary>
    /// Repeatedly fills the lowest free slot with the first IN_DECK special until both slots are
    /// taken or the deck has none left.
    /// </summary>
    public void RefillSpecialHand()
    {
        int freeSlot = GetSpecialCardFreeSlot();
        while (freeSlot != -1 && HasSpecialCardsInDeck())
        {
            foreach (var cardInfo in specialCards)
            {
                if (cardInfo.CardState == MatchCardState.IN_DECK)
                {
                    cardInfo.CardState = MatchCardState.IN_HAND;
                    cardInfo.Slot = freeSlot;
                    break;
                }
            }
            freeSlot = GetSpecialCardFreeSlot();
        }
    }

    /// <summary>
    /// Any in-hand special whose Slot is not 0 marks slot 1 as taken. Returns 0 if that slot is
    /// free, else 1 if free, else -1: cards in slots 0 and 1 give -1, and a single card in slot 0
    /// gives 1.
    /// </summary>
    public int GetSpecialCardFreeSlot()
    {
        bool isSlot0Free = true;
        bool isSlot1Free = true;

        foreach (var cardInfo in specialCards)
        {
            if (cardInfo.CardState == MatchCardState.IN_HAND)
            {
                if (cardInfo.Slot == 0)
                {
                    isSlot0Free = false;
                }
                else
                {
                    isSlot1Free = false;
                }
            }
        }

        return isSlot0Free ? 0 : (isSlot1Free ? 1 : -1);
    }

    /// <summary>
    /// Specials match by their single type and common cards by either type; a type that is neither
    /// special nor common returns null.
    /// </summary>
    public MatchCardInfo GetCardOfTypeInHand(CardType cardType)
    {
        if (cardType.IsSpecial())
        {
            foreach (var card in specialCards)
            {
                if (card.CardState == MatchCardState.IN_HAND && card.CardType == cardType)
                {
                    return card;
                }
            }
        }
        else if (cardType.IsCommon())
        {
            foreach (var card in commonCards)
            {
                if (card.CardState == MatchCardState.IN_HAND)
                {
                    if (card.OffensiveCardType == cardType || card.DefensiveCardType == cardType)
                    {
                        return card;
                    }
                }
            }
        }

        return null;
    }

    public MatchCardInfo GetCardOfTypeInHandWithValueEqualTo(CardType cardType, int value)
    {
        foreach (var card in commonCards)
        {
            if (card.CardState == MatchCardState.IN_HAND)
            {
                if (card.OffensiveCardType == cardType || card.DefensiveCardType == cardType)
                {
                    // Compares offensive power for an offensive type and defensive power
                    // otherwise.
                    if (value == (cardType.IsOffensive() ? card.OffensivePower : card.DefensivePower))
                    {
                        return card;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first matching card whose power is below value: with value 5, a card of power 3
    /// qualifies but one of power 5 does not.
    /// </summary>
    public MatchCardInfo GetCardOfTypeInHandWithValueLessThan(CardType cardType, int value)
    {
        foreach (var card in commonCards)
        {
            if (card.CardState == MatchCardState.IN_HAND)
            {
                if (card.OffensiveCardType == cardType || card.DefensiveCardType == cardType)
                {
                    if (value > (cardType.IsOffensive() ? card.OffensivePower : card.DefensivePower))
                    {
                        return card;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Mirror of the method above: the card's power must exceed value.
    /// </summary>
    public MatchCardInfo GetCardOfTypeInHandWithValueGreaterThan(CardType cardType, int value)
    {
        foreach (var card in commonCards)
        {
            if (card.CardState == MatchCardState.IN_HAND)
            {
                if (card.OffensiveCardType == cardType || card.DefensiveCardType == cardType)
                {
                    if (value < (cardType.IsOffensive() ? card.OffensivePower : card.DefensivePower))
                    {
                        return card;
                    }
                }
            }
        }

        return null;
    }
    
    public MatchCardInfo GetFirstCardInHand()
    {
        foreach (var card in commonCards)
        {
            if (card.CardState == MatchCardState.IN_HAND)
            {
                return card;
            }
        }

        return null;
    }

    /// <summary>
    /// Like GetFirstCardInHand, but also accepts cards being dragged.
    /// </summary>
    public MatchCardInfo GetFirstCardInHandOrDragging()
    {
        foreach (var card in commonCards)
        {
            if (card.CardState == MatchCardState.IN_HAND || card.CardState == MatchCardState.DRAGGING_TO_TABLE || card.CardState == MatchCardState.DRAGGING_BACK_TO_HAND)
            {
                return card;
            }
        }
        
        return null;
    }

    public MatchCommonCardInfo GetCommonCardInHandAtSlot(int slot)
    {
        foreach (var card in commonCards)
        {
            if (card.CardState == MatchCardState.IN_HAND)
            {
                if (card.Slot == slot)
                {
                    return card;
                }
            }
        }

        return null;
    }

    public bool HasCardInHand()
    {
        foreach (var card in commonCards)
        {
            if (card.CardState == MatchCardState.IN_HAND)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Picks a random starting slot from 0 to 5 and steps forward, wrapping round, until an in-hand
    /// card occupies that slot. With cards only in slots 0 and 1 and a start of 4, it checks 4, 5
    /// and then 0, and returns the card in slot 0. The early null return covers the empty hand.
    /// </summary>
    public MatchCommonCardInfo GetRandomCardInHand()
    {
        if (!HasCardInHand())
        {
            return null;
        }
        
        int slot = Random.Range(0, COMMON_CARD_HAND_SIZE);
        while (true)
        {
            foreach (var card in commonCards)
            {
                if (card.CardState == MatchCardState.IN_HAND)
                {
                    if (card.Slot == slot)
                    {
                        return card;
                    }
                }
            }
            slot = (slot + 1) % COMMON_CARD_HAND_SIZE;
        }
    }

    public List<MatchCommonCardInfo> GetCardsInHand()
    {
        List<MatchCommonCardInfo> cardsInHand = new List<MatchCommonCardInfo>();
        foreach (var card in commonCards)
        {
            if (card.CardState == MatchCardState.IN_HAND)
            {
                cardsInHand.Add(card);
            }
        }

        return cardsInHand;
    }

    public bool HasSpecialCardsInDeck()
    {
        foreach (var card in specialCards)
        {
            if (card.CardState == MatchCardState.IN_DECK)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True when this player holds the ball in its match.
    /// </summary>
    public bool IsOffensive()
    {
        return match.GetOffensivePlayer() == this;
    }
}
