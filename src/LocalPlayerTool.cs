/*
 * Handles the local player dragging cards onto the table during a match. LocalPlayerTool is the
 * base for tools driven by drag start and drag end events, and ToolDictionary maps a ToolType to
 * such a tool. On drag start, PlayCardTool shows the normal and upside-down drop zones the card
 * allows. On drag end, it hit-tests the drop point and then plays the card, asks for a joker
 * choice, or holds a special card that needs another card as a modifier for the next play. A play
 * builds an action, queues it on the match, sends it as a PlayTurnGameMessage and clears the
 * modifier state.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;
using System.Collections.Generic;
using WebSocketEvents;

/// <summary>
/// Closed over concrete types and marked Serializable so that Unity can serialize it as a field.
/// </summary>
[Serializable]
public class ToolDictionary : SerializableDictionary<ToolType, LocalPlayerTool>
{
}

/// <summary>
/// Base for match tools; subclasses receive drag callbacks and reach zones and the match through
/// matchViewController, which is assigned from outside.
/// </summary>
public abstract class LocalPlayerTool : MonoBehaviour
{
    public MatchViewController matchViewController;

    public abstract void OnCardDragStart(MatchCardItem item);
    public abstract void OnCardDragEnd(MatchCardItem item, Vector2 position);
}

public class PlayCardTool : LocalPlayerTool
{
    /// <summary>
    /// Lets callers forbid upside-down drops; Awake sets it to true.
    /// </summary>
    public bool AllowUpsideDown { get; set; }

    /// <summary>
    /// While usingSpecialCard is true, specialCardId and specialCardType describe a special card
    /// already placed and waiting for the card it modifies.
    /// </summary>
    bool usingSpecialCard;
    int specialCardId;
    CardType specialCardType;

    void Awake()
    {
        AllowUpsideDown = true;
    }

    void OnDisable()
    {
        // Leaving the tool in the middle of a play hides the zones and choosers; a modifier placed
        // but never followed is sent back to the hand before the state is cleared.
        ChangeZone(false, false);
        matchViewController.jokerChooserViewController.Close();
        matchViewController.luckChooserViewController.Close();
        if (usingSpecialCard)
        {
            MatchCardItem specialCardItem = Singleton<MatchViewController>.Instance.GetCardItem(specialCardId);
            if (specialCardItem != null)
            {
                specialCardItem.CardInfo.CardState = MatchCardState.IN_HAND;
                specialCardItem.ResetView();
            }
        }
        Reset();
    }

    public override void OnCardDragStart(MatchCardItem card)
    {
        // This is an exact type check, so a subclass of MatchCommonCardItem takes the special-card
        // branch.
        if (card.GetType() == typeof(MatchCommonCardItem))
        {
            if (!matchViewController.Match.InQuickTimeTurn())
            {
                // Upside-down is offered unless the pending type is one of these three; after
                // Reset the type is NONE, so AllowUpsideDown alone decides.
                bool upsideDown = (specialCardType != CardType.BOMBAZO_DE_AFUERA_DEL_AREA &&
                    specialCardType != CardType.VE_ARQUERO_ADELANTADO &&
                    specialCardType != CardType.PRESION);
                ChangeZone(card.CanBePlayed(specialCardType), upsideDown && AllowUpsideDown);
            }
            else
            {
                // In a quick-time turn a common card can use only the normal zone.
                ChangeZone(card.CanBePlayed(specialCardType), false);
            }
        }
        else // special cards (only playable in normal zone)
        {
            // A second special card gets no zones while a modifier is already pending.
            if (usingSpecialCard)
            {
                ChangeZone(false, false);
            }
            else
            {
                if (!matchViewController.Match.InQuickTimeTurn())
                {
                    ChangeZone(card.CanBePlayed(specialCardType), false);
                }
                else
                {
                    ChangeZone(card.CanBePlayed(specialCardType), false);
                }
            }
        }
    }

    private void ChangeZone(bool normalEnabled, bool upsideDownEnabled)
    {
        // Each zone object is optional, and the container is shown when either zone is: (true,
        // false) shows the container and the normal zone only.
        if (matchViewController.cardDropZoneNormal != null)
        {
            matchViewController.cardDropZoneNormal.SetActive(normalEnabled);
        }

        if (matchViewController.cardDropZoneUpsideDown != null)
        {
            matchViewController.cardDropZoneUpsideDown.SetActive(upsideDownEnabled);
        }

        if (matchViewController.cardDropZones != null)
        {
            matchViewController.cardDropZones.SetActive(normalEnabled || upsideDownEnabled);
        }
    }

    public override void OnCardDragEnd(MatchCardItem card, Vector2 position)
    {
        bool normalDrop = false, upsideDownDrop = false;
        // A drop counts only on a zone that drag start made active, tested against that zone's
        // screen rectangle.
        if (matchViewController.cardDropZones.activeSelf)
        {
            if (matchViewController.cardDropZoneNormal.activeSelf)
            {
                normalDrop = RectTransformUtility.RectangleContainsScreenPoint(matchViewController.cardDropZoneNormal.transform as RectTransform, position);
            }
            if (matchViewController.cardDropZoneUpsideDown.activeSelf)
            {
                upsideDownDrop = RectTransformUtility.RectangleContainsScreenPoint(matchViewController.cardDropZoneUpsideDown.transform as RectTransform, position);
            }
        }

        if (normalDrop || upsideDownDrop)
        {
            MatchPlayer player = matchViewController.Match.GetActivePlayer();

            if (card.GetType() == typeof(MatchCommonCardItem))
            {
                MatchCommonCardInfo commonCardInfo = (MatchCommonCardInfo)card.CardInfo;
                if (commonCardInfo.OffensiveCardType == CardType.JOKER)
                {
                    // A joker dropped upside down is played with no chosen type.
                    if (upsideDownDrop)
                    {
                        PlayCard(player, card, true, CardType.NONE);
                    }
                    else
                    {
                        // The joker options depend on the side: the offensive player gets
                        // attacking types, the other player defending ones, and each is kept only
                        // if it is playable now.
                        List<CardType> jokerTypes = new List<CardType>();

                        if (player == matchViewController.Match.GetOffensivePlayer())
                        {
                            // The ternary passes NONE when no modifier is pending, so a leftover
                            // specialCardType cannot affect what is playable.
                            if (CardTypeExtensions.CanBePlayed(CardType.GAMBETA, matchViewController.Match, usingSpecialCard ? specialCardType : CardType.NONE))
                            {
                                jokerTypes.Add(CardType.GAMBETA);
                            }

                            if (CardTypeExtensions.CanBePlayed(CardType.PASE, matchViewController.Match, usingSpecialCard ? specialCardType : CardType.NONE))
                            {
                                jokerTypes.Add(CardType.PASE);
                            }

                            if (CardTypeExtensions.CanBePlayed(CardType.TIRO_AL_ARCO, matchViewController.Match, usingSpecialCard ? specialCardType : CardType.NONE))
                            {
                                jokerTypes.Add(CardType.TIRO_AL_ARCO);
                            }
                        }
                        else
                        {
                            if (CardTypeExtensions.CanBePlayed(CardType.INTERCEPTA, matchViewController.Match, usingSpecialCard ? specialCardType : CardType.NONE))
                            {
                                jokerTypes.Add(CardType.INTERCEPTA);
                            }

                            if (CardTypeExtensions.CanBePlayed(CardType.BARRIDA, matchViewController.Match, usingSpecialCard ? specialCardType : CardType.NONE))
                            {
                                jokerTypes.Add(CardType.BARRIDA);
                            }

                            if (CardTypeExtensions.CanBePlayed(CardType.ATAJADA, matchViewController.Match, usingSpecialCard ? specialCardType : CardType.NONE))
                            {
                                jokerTypes.Add(CardType.ATAJADA);
                            }
                        }

                        // A single legal type is played at once, for example PASE alone; any other
                        // count opens the chooser with the list.
                        if (jokerTypes.Count == 1)
                        {
                            PlayCard(player, card, false, jokerTypes[0]);
                        }
                        else
                        {
                            // The callback captures player and card, so the play happens when the
                            // user picks a type.
                            matchViewController.jokerChooserViewController.Open(jokerTypes, cardType =>
                            {
                                PlayCard(player, card, false, cardType);
                            });
                        }
                    }
                }
                else
                {
                    PlayCard(player, card, upsideDownDrop, CardType.NONE);
                }
            }
            else
            {
                MatchSpecialCardInfo specialCardInfo = (MatchSpecialCardInfo)card.CardInfo;
                CardType cardType = specialCardInfo.CardType;

                // if this card needs another one, continue tool flow
                if (cardType.NeedsAnotherCard()) 
                {
                    // The modifier is not sent here; its id is kept and sent with the next common
                    // card played.
                    PlayModifierCard(player, card);
                }
                else
                {
                    // only regular cards can be dropped upside down
                    PlayCard(player, card, upsideDownDrop, CardType.NONE);
                }
            }
        }
        else
        {
            // if it didn't reach drop zone, move it back to hand
            card.MoveBackToHand();
        }

        ChangeZone(false, false);
    }

    void PlayCard(MatchPlayer player, MatchCardItem card, bool upsideDown, CardType jokerChoice)
    {
        // specialCardId is sent as the modifier id; after Reset it is -1, matching the factory's
        // default. Luck is calculated locally at the moment of the play.
        PlayTurnAction action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(player, card.CardInfo.Id, upsideDown, specialCardId, jokerChoice, matchViewController.Match.CalculateLuck());
        // The same action object is queued on the local match and wrapped in the outgoing message.
        matchViewController.Match.AddActionToQueue(action);

        PlayTurnGameMessage gameMsg = new PlayTurnGameMessage(matchViewController.Match.matchId, action);
        gameMsg.Send();
        Fabric.Crashlytics.Crashlytics.Log("Played local action: " + gameMsg);

        // The state is cleared after every play, so a pending special card applies to exactly one
        // following card.
        Reset();

        matchViewController.DisablePulse();
    }

    void PlayModifierCard(MatchPlayer player, MatchCardItem card)
    {
        MatchSpecialCardInfo cardInfo = (MatchSpecialCardInfo)card.CardInfo;

        usingSpecialCard = true;
        specialCardId = cardInfo.Id;
        specialCardType = cardInfo.CardType;

        CardAnimator cardAnimator = card.GetComponent<CardAnimator>();
        cardAnimator.AnimateUse(player, specialCardType, false);

        // ON_TABLE is undone by OnDisable if the tool is left before the follow-up play.
        cardInfo.CardState = MatchCardState.ON_TABLE;

        // PRESION also marks the card of the match's last action with a minus-two modifier.
        if(specialCardType == CardType.PRESION)
        {
            CardAnimator commonCardAnimator = Singleton<MatchViewController>.Instance.GetCardItem(Singleton<MatchViewController>.Instance.Match.GetLastAction().CardInfo.Id).GetComponent<CardAnimator>();
            commonCardAnimator.ShowModifier(CARD_MODIFIER_TYPE.MINUS_TWO);
        }

        // The pulse shows the pending type and is switched off by DisablePulse in PlayCard.
        matchViewController.UpdatePulse(specialCardType);
    }

    void Reset()
    {
        // -1 and NONE together mean that no modifier is pending.
        specialCardId = -1;
        specialCardType = CardType.NONE;
        usingSpecialCard = false;
    }
}
