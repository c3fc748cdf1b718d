/*
 * Plays out one turn of a two-player football card match: it puts the played card and any modifier
 * card on the table, animates them, and resolves the result against the match's previous action.
 * Init stores what was played (card, modifier, upside-down flag, joker choice, luck outcome, and
 * offensive or defensive side), and Run starts _RunAnimations on the "match" coroutine tag.
 * _RunAnimations chooses a per-card-type handler coroutine. Each handler animates a card duel and
 * changes ball stage, ball ownership or score through Match, and it reports the result in the
 * shared fields playFinished and swapTurn. After the handler finishes, _RunAnimations reads those
 * two fields to end the play and pass the turn, then awaits match._EndTurn and calls Execute. The
 * public type and value getters are also called on earlier actions, so a handler can compare this
 * card with the one it answers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MEC;
using GALSAREN;

/// <summary>
/// A player action for a single turn. Every coroutine here runs under the "match" tag, and each
/// nested coroutine is awaited with WaitUntilDone, so the steps run strictly one after another.
/// </summary>
public class PlayTurnAction : PlayerAction
{
    /// <summary>
    /// The main card played this turn. It is null-checked before use because a turn can be played
    /// with no card; GetPlayedCardType then returns NONE.
    /// </summary>
    public MatchCardInfo CardInfo { get; private set; }
    /// <summary>
    /// An optional second card that changes the main card's value (PRESION, VE_ARQUERO_ADELANTADO)
    /// or is shown beside it. It may be null.
    /// </summary>
    public MatchCardInfo ModifierCardInfo { get; private set; }
    /// <summary>
    /// When true, the card is played face down: GetPlayedCardType reports NONE, GetPlayedCardValue
    /// reports 0, and _RunAnimations sends the turn to the upside-down handler whatever the card
    /// is.
    /// </summary>
    public bool UpsideDown { get; private set; }
    /// <summary>
    /// The type a JOKER card stands for. GetPlayedCardTypeWithJoker reads it only when the played
    /// type is JOKER.
    /// </summary>
    public CardType JokerChoice { get; private set; }
    /// <summary>
    /// The luck result decided before the turn is animated. _Luck applies it after the chooser
    /// spin, so the spin itself does not choose the outcome.
    /// </summary>
    public LuckOutcomeType OutcomeType { get; private set; }
    /// <summary>
    /// Selects which face of a common card counts (offensive or defensive type and power). It is
    /// used for both the main card and the modifier.
    /// </summary>
    public bool PlayedOffensively { get; private set; }

    /// <summary>
    /// Set by handlers when the current play ends. _RunAnimations then calls match.EndPlay. It is
    /// reset to false before each dispatch.
    /// </summary>
    private bool playFinished;
    /// <summary>
    /// Set by handlers when the active player should change after this turn. It defaults to true
    /// before dispatch, so any handler that leaves it alone passes the turn.
    /// </summary>
    private bool swapTurn;

    public PlayTurnAction() : base()
    {

    }

    /// <summary>
    /// Card ids are looked up in the acting player's own cards, so both ids must belong to
    /// actionOrigin. The base Init is called first so that ActionOrigin and the action type are set
    /// before the card lookups and the rest of the turn data.
    /// </summary>
    public void Init(int actionId, MatchPlayer actionOrigin, int cardId, bool upsideDown, int modifierCardId, CardType jokerChoice, LuckOutcomeType luckOutcomeType, bool playedOffensively)
    {
        Init(actionId, actionOrigin, PlayerActionType.PLAY_TURN);
        CardInfo = actionOrigin.GetCard(cardId);
        ModifierCardInfo = actionOrigin.GetCard(modifierCardId);
        UpsideDown = upsideDown;
        JokerChoice = jokerChoice;
        OutcomeType = luckOutcomeType;
        PlayedOffensively = playedOffensively;
    }

    // Interface methods
    public override void Run()
    {
        // The base Run is called before the animation coroutine starts. Resolution, bookkeeping
        // and the final Execute all happen later, inside _RunAnimations, not when Run returns.
        base.Run();

        Timing.RunCoroutine(_RunAnimations(), "match");
    }

    /// <summary>
    /// Clears the offensive player's free-kick flag once that player was also the origin of the
    /// previous action, so a free kick lasts for one offensive action. It runs before the handler
    /// dispatch, so a free kick granted by _CommitFoul in this same turn is not cleared until a
    /// later turn.
    /// </summary>
    private void ResetFreeKick()
    {
        Match match = Singleton<MatchViewController>.Instance.Match;
        MatchPlayer player = match.GetOffensivePlayer();
        if (match.HasLastAction() && match.GetLastAction().ActionOrigin == player && player.hasFreeKick)
        {
            player.hasFreeKick = false;
        }
    }

    /// <summary>
    /// Resolves a face-down card, which is treated as a non-answer to the previous action. With no
    /// previous action (the opening turn), only the turn passes. If the previous card was also face
    /// down, offence wins the duel and advances one stage. Otherwise the previous offensive card
    /// takes effect unopposed.
    /// </summary>
    private IEnumerator<float> _RunAnimationsAfterUpsideDownCardPlayed()
    {
        Match match = Singleton<MatchViewController>.Instance.Match;
        if (!match.HasLastAction())
        {
            swapTurn = true;
        }
        else if (match.GetLastAction().UpsideDown)
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AnimateCardDuel(GetCardItemsForPlayer(match.GetOffensivePlayer()), GetCardItemsForPlayer(match.GetDefensivePlayer())), "match"));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AdvanceStageForOffensivePlayer(), "match"));
            playFinished = true;
            swapTurn = true;
        }
        else
        {
            // The joker-resolved type of the previous card decides the outcome: PASE, GAMBETA and
            // CANITO advance one stage, TIRO_AL_ARCO scores, and APILADA and PASE_EN_PROFUNDIDAD
            // advance two stages.
            CardType playedCardType = match.GetLastAction().GetPlayedCardTypeWithJoker();
            switch (playedCardType)
            {
                case CardType.PASE:
                case CardType.GAMBETA:
                case CardType.CANITO:
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AnimateCardDuel(GetCardItemsForPlayer(match.GetOffensivePlayer()), GetCardItemsForPlayer(match.GetDefensivePlayer())), "match"));
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AdvanceStageForOffensivePlayer(), "match"));
                    playFinished = true;
                    swapTurn = true;
                    break;
                case CardType.TIRO_AL_ARCO:
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AnimateCardDuel(GetCardItemsForPlayer(match.GetOffensivePlayer()), GetCardItemsForPlayer(match.GetDefensivePlayer())), "match"));
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(_ScoreGoal(), "match"));
                    playFinished = true;
                    // After a goal, swapTurn is false, so the active player stays the same.
                    // _ScoreGoal calls Match.ScoreGoal, which sits in unshown code and may
                    // reassign roles.
                    swapTurn = false;
                    break;
                case CardType.APILADA:
                case CardType.PASE_EN_PROFUNDIDAD:
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AnimateCardDuel(GetCardItemsForPlayer(match.GetOffensivePlayer()), GetCardItemsForPlayer(match.GetDefensivePlayer())), "match"));
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AdvanceTwoStagesForOffensivePlayer(), "match"));
                    playFinished = true;
                    swapTurn = true;
                    break;
                // An unopposed SIMULATE_FOUL only passes the turn. No duel is animated and the
                // play continues.
                case CardType.SIMULATE_FOUL:
                    swapTurn = true;
                    break;
                default:
                    // An unexpected type is only logged. The defaults from _RunAnimations still
                    // apply, so the play continues and the turn passes.
                    Debug.Log("Invalid card type " + playedCardType);
                    break;
            }
        }
    }

    /// <summary>
    /// Offensive openers such as PASE only hand the turn to the defender to respond. The stage
    /// advances later, when the defender's answer is resolved against this card.
    /// </summary>
    private IEnumerator<float> _RunAnimationsAfterPassPlayed()
    {
        swapTurn = true;
        yield break;
    }

    private IEnumerator<float> _RunAnimationsAfterDribblePlayed()
    {
        swapTurn = true;
        yield break;
    }

    /// <summary>
    /// A shot waits for the defender's answer. If the modifier is VE_ARQUERO_ADELANTADO, a
    /// minus-two badge is shown on the main card, matching the -2 that GetPlayedCardValue applies
    /// to TIRO_AL_ARCO.
    /// </summary>
    private IEnumerator<float> _RunAnimationsAfterShootPlayed()
    {
        swapTurn = true;
        if (GetPlayedModifierCardType() == CardType.VE_ARQUERO_ADELANTADO)
        {
            // The badge is drawn on the main card's item (CardInfo.Id), not on the modifier's
            // item, even though the local variable is named for the modifier.
            CardAnimator modifierCardAnimator = Singleton<MatchViewController>.Instance.GetCardItem(CardInfo.Id).GetComponent<CardAnimator>();
            modifierCardAnimator.ShowModifier(CARD_MODIFIER_TYPE.MINUS_TWO);

            while (modifierCardAnimator.IsAnimating)
                yield return 0;
        }
    }

    /// <summary>
    /// Resolves a BARRIDA (tackle) against the previous offensive card by comparing values. A
    /// face-down previous card loses outright. Higher offence advances a stage, higher tackle takes
    /// the ball, and a tie becomes a foul. For example, with offence 5 and tackle 3, offence
    /// advances; with offence 3 and tackle 5, ownership changes.
    /// </summary>
    private IEnumerator<float> _RunAnimationsAfterTacklePlayed()
    {
        Match match = Singleton<MatchViewController>.Instance.Match;
        if (match.GetLastAction().UpsideDown)
        {
            // Invert roles
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AnimateCardDuel(GetCardItemsForPlayer(match.GetDefensivePlayer()), GetCardItemsForPlayer(match.GetOffensivePlayer())), "match"));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_ChangeBallOwnership(), "match"));
            playFinished = true;
            swapTurn = false;
        }
        else if (match.GetLastAction().GetPlayedCardValue() > GetPlayedCardValue())
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AnimateCardDuel(GetCardItemsForPlayer(match.GetOffensivePlayer()), GetCardItemsForPlayer(match.GetDefensivePlayer())), "match"));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AdvanceStageForOffensivePlayer(), "match"));
            playFinished = true;
            swapTurn = true;
        }
        else if (match.GetLastAction().GetPlayedCardValue() < GetPlayedCardValue())
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AnimateCardDuel(GetCardItemsForPlayer(match.GetDefensivePlayer()), GetCardItemsForPlayer(match.GetOffensivePlayer())), "match"));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_ChangeBallOwnership(), "match"));
            playFinished = true;
            swapTurn = false;
        }
        else if (match.GetLastAction().GetPlayedCardValue() == GetPlayedCardValue())
        {
            // A tie becomes a foul only if the offensive player holds neither TARJETA_ROJA nor
            // SIGA_SIGA. If they hold either card, nothing is resolved, the defaults stand, and
            // the turn passes so they can answer with it.
            if (!match.GetOffensivePlayer().HasCardTypeInHand(CardType.TARJETA_ROJA) && !match.GetOffensivePlayer().HasCardTypeInHand(CardType.SIGA_SIGA))
            {
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AnimateTiedCardDuel(GetCardItemsForPlayer(match.GetDefensivePlayer()), GetCardItemsForPlayer(match.GetOffensivePlayer())), "match"));
                // The second argument is true when the defender is the active player. _CommitFoul
                // copies it into swapTurn, so control leaves the defender after the foul.
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(_CommitFoul(false, match.GetDefensivePlayer() == match.GetActivePlayer()), "match"));
            }
        }
    }

    /// <summary>
    /// Resolves an ATAJADA (save) against the shot. A higher shot scores, a higher save takes the
    /// ball through _Atajada, and a tie leaves the play open with a luck spin pending for the
    /// offensive player.
    /// </summary>
    private IEnumerator<float> _RunAnimationsAfterSavePlayed()
    {
        Match match = Singleton<MatchViewController>.Instance.Match;
        if (match.GetLastAction().GetPlayedCardValue() > GetPlayedCardValue())
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AnimateCardDuel(GetCardItemsForPlayer(match.GetOffensivePlayer()), GetCardItemsForPlayer(match.GetDefensivePlayer())), "match"));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_ScoreGoal(), "match"));
            playFinished = true;
            swapTurn = false;
        }
        else if (match.GetLastAction().GetPlayedCardValue() < GetPlayedCardValue())
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AnimateCardDuel(GetCardItemsForPlayer(match.GetDefensivePlayer()), GetCardItemsForPlayer(match.GetOffensivePlayer())), "match"));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_Atajada(), "match"));
            playFinished = true;
            swapTurn = false;
        }
        else
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AnimateTiedCardDuel(GetCardItemsForPlayer(match.GetOffensivePlayer()), GetCardItemsForPlayer(match.GetDefensivePlayer())), "match"));
            // This flag is read by _RunAnimationsAfterNoCardPlayed on the offensive player's next
            // card-less turn, which then spins the luck chooser and applies OutcomeType.
            match.GetOffensivePlayer().hasLuckChoice = true;
            swapTurn = true;
        }
    }

    private IEnumerator<float> _RunAnimationsAfterSkilledDribblePlayed()
    {
        swapTurn = true;
        yield break;
    }

    private IEnumerator<float> _RunAnimationsAfterTunnelPlayed()
    {
        swapTurn = true;
        yield break;
    }

    private IEnumerator<float> _RunAnimationsAfterLongPassPlayed()
    {
        swapTurn = true;

        yield break;
    }

    /// <summary>
    /// Resolves a fake foul. If the defender holds SIGA_SIGA, the turn passes so the defender can
    /// answer. Otherwise, if offence also lacks TARJETA_ROJA, the foul is committed at once. If
    /// offence holds TARJETA_ROJA, swapTurn is false and the same player keeps the turn.
    /// </summary>
    private IEnumerator<float> _RunAnimationsAfterSimulateFoulPlayed()
    {
        Match match = Singleton<MatchViewController>.Instance.Match;
        if (!match.GetDefensivePlayer().HasCardTypeInHand(CardType.SIGA_SIGA))
        {
            if (!match.GetOffensivePlayer().HasCardTypeInHand(CardType.TARJETA_ROJA))
            {
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AnimateTiedCardDuel(GetCardItemsForPlayer(match.GetDefensivePlayer()), GetCardItemsForPlayer(match.GetOffensivePlayer())), "match"));
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(_CommitFoul(false, match.GetDefensivePlayer() == match.GetActivePlayer()), "match"));
            }
            else
            {
                swapTurn = false;
            }
        }
        else
        {
            swapTurn = true;
        }
    }

    /// <summary>
    /// An OFF_SIDE call wins outright unless the offensive player holds SIGA_SIGA. In that case the
    /// defaults stand and the turn passes so offence can answer with it.
    /// </summary>
    private IEnumerator<float> _RunAnimationsAfterOffsidePlayed()
    {
        Match match = Singleton<MatchViewController>.Instance.Match;
        if (!match.GetOffensivePlayer().HasCardTypeInHand(CardType.SIGA_SIGA))
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AnimateCardDuel(GetCardItemsForPlayer(match.GetDefensivePlayer()), GetCardItemsForPlayer(match.GetOffensivePlayer())), "match"));

            // The emote is sent for the offensive player, the side that just lost the ball.
            Singleton<MatchViewController>.Instance.scoreViewController.BotEmoteHook(Singleton<MatchViewController>.Instance.Match.GetOffensivePlayer(), EmoteType.WELL_PLAYED, false);
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_ChangeBallOwnership(), "match"));

            playFinished = true;
            swapTurn = false;
        }
    }

    /// <summary>
    /// A FOUL card ends in a committed foul unless offence holds TARJETA_ROJA or SIGA_SIGA. If
    /// offence holds either, the turn passes so offence can answer.
    /// </summary>
    private IEnumerator<float> _RunAnimationsAfterFoulPlayed()
    {
        Match match = Singleton<MatchViewController>.Instance.Match;
        if (!match.GetOffensivePlayer().HasCardTypeInHand(CardType.TARJETA_ROJA) && !match.GetOffensivePlayer().HasCardTypeInHand(CardType.SIGA_SIGA))
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AnimateTiedCardDuel(GetCardItemsForPlayer(match.GetDefensivePlayer()), GetCardItemsForPlayer(match.GetOffensivePlayer())), "match"));
            
            Singleton<MatchViewController>.Instance.scoreViewController.BotEmoteHook(Singleton<MatchViewController>.Instance.Match.GetDefensivePlayer(), EmoteType.OOPS, false);
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_CommitFoul(false, match.GetDefensivePlayer() == match.GetActivePlayer()), "match"));
        }
        else
        {
            swapTurn = true;
        }
    }

    /// <summary>
    /// SUPER_DEFENSA needs no comparison: the defence always wins the duel, takes the ball, and
    /// keeps the turn.
    /// </summary>
    private IEnumerator<float> _RunAnimationsAfterSuperDefensePlayed()
    {
        Match match = Singleton<MatchViewController>.Instance.Match;
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AnimateCardDuel(GetCardItemsForPlayer(match.GetDefensivePlayer()), GetCardItemsForPlayer(match.GetOffensivePlayer())), "match"));

        yield return Timing.WaitUntilDone(Timing.RunCoroutine(_ChangeBallOwnership(), "match"));
        playFinished = true;
        swapTurn = false;
    }

    /// <summary>
    /// Resolves an INTERCEPTA against the previous offensive card. Offence wins only with a
    /// strictly higher value, so a tie goes to the defence. On a tie or defensive win, an offensive
    /// player holding MANO leaves the play open and the turn passes so they can answer.
    /// </summary>
    private IEnumerator<float> _RunAnimationsAfterInterceptionPlayed()
    {
        Match match = Singleton<MatchViewController>.Instance.Match;
        if (match.GetLastAction().UpsideDown)
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AnimateCardDuel(GetCardItemsForPlayer(match.GetDefensivePlayer()), GetCardItemsForPlayer(match.GetOffensivePlayer())), "match"));

            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_ChangeBallOwnership(), "match"));
            playFinished = true;
            swapTurn = false;
        }
        else if (match.GetLastAction().GetPlayedCardValue() > GetPlayedCardValue())
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AnimateCardDuel(GetCardItemsForPlayer(match.GetOffensivePlayer()), GetCardItemsForPlayer(match.GetDefensivePlayer())), "match"));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AdvanceStageForOffensivePlayer(), "match"));
            playFinished = true;
            swapTurn = true;
        }
        else if (match.GetLastAction().GetPlayedCardValue() <= GetPlayedCardValue())
        {
            // For example, with offence 4 and interception 4, the defence takes the ball unless
            // offence holds MANO.
            if (!match.GetOffensivePlayer().HasCardTypeInHand(CardType.MANO))
            {
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AnimateCardDuel(GetCardItemsForPlayer(match.GetDefensivePlayer()), GetCardItemsForPlayer(match.GetOffensivePlayer())), "match"));

                yield return Timing.WaitUntilDone(Timing.RunCoroutine(_ChangeBallOwnership(), "match"));
                playFinished = true;
                swapTurn = false;
            }
        }
    }

    /// <summary>
    /// SIGA_SIGA (keep playing) cancels the previous defensive call. After MANO, the defence still
    /// wins the ball. After OFF_SIDE, offence advances by the pass that came before it. After a
    /// defensive foul, offence advances one stage. After SIMULATE_FOUL, the cards fade and the play
    /// ends.
    /// </summary>
    private IEnumerator<float> _RunAnimationsAfterKeepPlayingPlayed()
    {
        Match match = Singleton<MatchViewController>.Instance.Match;
        if (match.GetLastAction().GetPlayedCardTypeWithJoker() == CardType.MANO)
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AnimateCardDuel(GetCardItemsForPlayer(match.GetDefensivePlayer()), GetCardItemsForPlayer(match.GetOffensivePlayer())), "match"));

            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_ChangeBallOwnership(), "match"));
            playFinished = true;
            swapTurn = false;
        }
        else if (match.GetLastAction().GetPlayedCardTypeWithJoker() == CardType.OFF_SIDE)
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AnimateCardDuel(GetCardItemsForPlayer(match.GetOffensivePlayer()), GetCardItemsForPlayer(match.GetDefensivePlayer())), "match"));

            // The action before the OFF_SIDE call decides the advance: one stage for PASE, two for
            // PASE_EN_PROFUNDIDAD. Any other type animates the duel but leaves playFinished false
            // and swapTurn true.
            PlayTurnAction passTurnAction = match.GetPreviousToLastAction();
            if (passTurnAction.GetPlayedCardTypeWithJoker() == CardType.PASE)
            {
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AdvanceStageForOffensivePlayer(), "match"));
                playFinished = true;
                swapTurn = false;
            }
            else if (passTurnAction.GetPlayedCardTypeWithJoker() == CardType.PASE_EN_PROFUNDIDAD)
            {
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AdvanceTwoStagesForOffensivePlayer(), "match"));
                playFinished = true;
                swapTurn = false;
            }
        }
        else if (match.DidDefensiveTeamCommitAFoul())
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AnimateCardDuel(GetCardItemsForPlayer(match.GetOffensivePlayer()), GetCardItemsForPlayer(match.GetDefensivePlayer())), "match"));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AdvanceStageForOffensivePlayer(), "match"));
            playFinished = true;
            swapTurn = false;
        }
        else if (match.GetLastAction().GetPlayedCardTypeWithJoker() == CardType.SIMULATE_FOUL)
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AnimateTiedCardDuel(GetCardItemsForPlayer(match.GetDefensivePlayer()), GetCardItemsForPlayer(match.GetOffensivePlayer())), "match"));

            playFinished = true;
            swapTurn = true;
        }
    }

    /// <summary>
    /// A red card commits the foul before the cards fade. _CommitFoul also sets RedCard on the
    /// defensive player, and from then on that player's card values drop by one in
    /// GetPlayedCardValue.
    /// </summary>
    private IEnumerator<float> _RunAnimationsAfterRedCardPlayed()
    {
        Match match = Singleton<MatchViewController>.Instance.Match;
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(_CommitFoul(true, match.GetActivePlayer() == match.GetDefensivePlayer()), "match"));
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AnimateTiedCardDuel(GetCardItemsForPlayer(match.GetDefensivePlayer()), GetCardItemsForPlayer(match.GetOffensivePlayer())), "match"));
    }

    /// <summary>
    /// A MANO (hand) card resets the offensive stage and ends the play without passing the turn,
    /// unless the defender holds SIGA_SIGA. In that case nothing happens here and the default swap
    /// lets the defender answer.
    /// </summary>
    private IEnumerator<float> _RunAnimationsAfterHandPlayed()
    {
        Match match = Singleton<MatchViewController>.Instance.Match;
        if (!match.GetDefensivePlayer().HasCardTypeInHand(CardType.SIGA_SIGA))
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AnimateTiedCardDuel(GetCardItemsForPlayer(match.GetDefensivePlayer()), GetCardItemsForPlayer(match.GetOffensivePlayer())), "match"));
            Singleton<MatchViewController>.Instance.scoreViewController.BotEmoteHook(Singleton<MatchViewController>.Instance.Match.GetDefensivePlayer(), EmoteType.WELL_PLAYED, false);
            swapTurn = false;
            playFinished = true;

            match.GetOffensivePlayer().ResetStage();
        }

        yield break;
    }

    /// <summary>
    /// Handles a turn in which no card was played, meaning the player declined to answer. A pending
    /// luck choice takes priority. Otherwise the outcome depends on the previous card: an
    /// unanswered INTERCEPTA or OFF_SIDE gives the ball to the defence, and an unanswered MANO
    /// resets the offensive stage.
    /// </summary>
    private IEnumerator<float> _RunAnimationsAfterNoCardPlayed()
    {
        Match match = Singleton<MatchViewController>.Instance.Match;
        
        if (ActionOrigin.hasLuckChoice)
        {
            // The flag is cleared before the spin, so a later card-less turn does not spin again.
            ActionOrigin.hasLuckChoice = false;
            Debug.Log("outcomeType = " + OutcomeType);

            Singleton<MatchViewController>.Instance.luckChooserViewController.Spin();

            while (Singleton<MatchViewController>.Instance.luckChooserViewController.IsSpinning)
            {
                yield return 0;
            }
            Singleton<MatchViewController>.Instance.luckChooserViewController.Close();
            // The spin is only visual. _Luck applies OutcomeType, which was fixed in Init.
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_Luck(match.GetActivePlayer() == match.GetDefensivePlayer()), "match"));
        }
        else if (match.GetLastAction().GetPlayedCardTypeWithJoker() == CardType.INTERCEPTA)
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AnimateCardDuel(GetCardItemsForPlayer(match.GetDefensivePlayer()), GetCardItemsForPlayer(match.GetOffensivePlayer())), "match"));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_ChangeBallOwnership(), "match"));
            playFinished = true;
            swapTurn = true;
        }
        else if (match.GetLastAction().GetPlayedCardTypeWithJoker() == CardType.MANO)
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AnimateCardDuel(GetCardItemsForPlayer(match.GetOffensivePlayer()), GetCardItemsForPlayer(match.GetDefensivePlayer())), "match"));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_ResetOffensiveStage(), "match"));
            playFinished = true;
            swapTurn = true;
        }
        else if (match.GetLastAction().GetPlayedCardTypeWithJoker() == CardType.OFF_SIDE)
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AnimateCardDuel(GetCardItemsForPlayer(match.GetDefensivePlayer()), GetCardItemsForPlayer(match.GetOffensivePlayer())), "match"));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_ChangeBallOwnership(), "match"));
            playFinished = true;
            swapTurn = true;
        }
        else
        {
            // When the defender declines after a fake foul, the foul stands unless offence holds
            // TARJETA_ROJA, in which case the turn passes.
            if (match.GetDefensivePlayer() == ActionOrigin)
            {
                PlayTurnAction lastOffensiveAction = match.GetLastOffensiveAction();
                if (lastOffensiveAction != null && lastOffensiveAction.GetPlayedCardTypeWithJoker() == CardType.SIMULATE_FOUL)
                {
                    if (!match.GetOffensivePlayer().HasCardTypeInHand(CardType.TARJETA_ROJA))
                    {
                        yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AnimateTiedCardDuel(GetCardItemsForPlayer(match.GetDefensivePlayer()), GetCardItemsForPlayer(match.GetOffensivePlayer())), "match"));

                        yield return Timing.WaitUntilDone(Timing.RunCoroutine(_CommitFoul(false, match.GetDefensivePlayer() == match.GetActivePlayer()), "match"));
                    }
                    else
                    {
                        swapTurn = true;
                    }
                }
            }
            else if (match.GetOffensivePlayer() == ActionOrigin)
            {
                PlayTurnAction lastOffensiveAction = match.GetLastOffensiveAction();
                if (lastOffensiveAction != null)
                {
                    // When offence passes after its own last offensive action was SIMULATE_FOUL or
                    // GAMBETA, a foul is committed against the defence.
                    if (lastOffensiveAction.GetPlayedCardTypeWithJoker() == CardType.SIMULATE_FOUL || lastOffensiveAction.GetPlayedCardTypeWithJoker() == CardType.GAMBETA)
                    {
                        yield return Timing.WaitUntilDone(Timing.RunCoroutine(_AnimateTiedCardDuel(GetCardItemsForPlayer(match.GetDefensivePlayer()), GetCardItemsForPlayer(match.GetOffensivePlayer())), "match"));

                        yield return Timing.WaitUntilDone(Timing.RunCoroutine(_CommitFoul(false, match.GetDefensivePlayer() == match.GetActivePlayer()), "match"));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shows the card's localized name on the panel for its owner's side, waits for the open
    /// transition and one more second, and leaves the panel open. The next duel animation closes it
    /// through _HideCardNames. A NONE type shows nothing.
    /// </summary>
    private IEnumerator<float> _ShowCardName(CardType cardType)
    {
        if (cardType == CardType.NONE)
            yield break;

        TMPro.TextMeshProUGUI cardNameLabel = (ActionOrigin.IsLocal()) ? Singleton<MatchViewController>.Instance.localPlayedCardLabel : Singleton<MatchViewController>.Instance.remotePlayedCardLabel;
        // The localized key is passed through Localization.FixArabic before it is shown, as every
        // label set here is.
        cardNameLabel.text = Localization.FixArabic(Localization.LocalizeKey(cardType.GetLocKey()));

        TransitionObserver cardNamePanel = (ActionOrigin.IsLocal()) ? Singleton<MatchViewController>.Instance.localPlayedCardPanel : Singleton<MatchViewController>.Instance.remotePlayedCardPanel;
        bool animating = true;
        cardNamePanel.Open(() =>
        {
            animating = false;
        });
        while (animating)
            yield return 0;

        yield return Timing.WaitForSeconds(1f);
    }

    /// <summary>
    /// Closes both name panels if either is open. The shared flag is cleared by whichever close
    /// callback fires first, so the wait ends as soon as one panel reports closed.
    /// </summary>
    private IEnumerator<float> _HideCardNames()
    {
        if (Singleton<MatchViewController>.Instance.localPlayedCardPanel.state == TransitionObserver.State.OPENED || Singleton<MatchViewController>.Instance.remotePlayedCardPanel.state == TransitionObserver.State.OPENED)
        {
            bool animating = true;
            Singleton<MatchViewController>.Instance.localPlayedCardPanel.Close(() =>
            {
                animating = false;
            });
            Singleton<MatchViewController>.Instance.remotePlayedCardPanel.Close(() =>
            {
                animating = false;
            });
            while (animating)
                yield return 0;
        }
    }

    // Animations
    private IEnumerator<float> _RunAnimations()
    {
        // The main turn sequence: card animations, resolution by type, recording the action,
        // ending the play or passing the turn, the match's end-of-turn step, and finally Execute.
        Match match = Singleton<MatchViewController>.Instance.Match;

        Singleton<MatchViewController>.Instance.statusPanel.Close();
        
        // CurrentAction is set before anything is animated, because GetCardItemsForPlayer reads it
        // to include this turn's cards in duels.
        match.CurrentAction = this;

        if (CardInfo != null)
        {
            // The card is marked as on the table before its animation. A face-down play also flags
            // the card itself, which assumes the main card is a MatchCommonCardInfo.
            CardInfo.CardState = MatchCardState.ON_TABLE;
            if (UpsideDown)
            {
                ((MatchCommonCardInfo)CardInfo).UpsideDown = true;
            }
        }
        
        // The flag stays true when there is no modifier, which skips its animation. A modifier
        // that is already on the table is neither animated nor named again.
        bool modifierWasAlreadyOnTable = true;
        if (ModifierCardInfo != null && ModifierCardInfo.CardState != MatchCardState.ON_TABLE)
        {
            modifierWasAlreadyOnTable = false;
            ModifierCardInfo.CardState = MatchCardState.ON_TABLE;
        }
        
        if (ModifierCardInfo != null && !modifierWasAlreadyOnTable)
        {
            CardAnimator modifierCardAnimator = Singleton<MatchViewController>.Instance.GetCardItem(ModifierCardInfo.Id).GetComponent<CardAnimator>();
            modifierCardAnimator.gameObject.SetActive(true);
            modifierCardAnimator.AnimateUse(ActionOrigin, GetPlayedModifierCardType(), UpsideDown);

            while (modifierCardAnimator.IsAnimating)
                yield return 0;
            
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_ShowCardName(GetPlayedModifierCardType()), "match"));

            // PRESION puts a minus-two badge on the previous action's card, the one being
            // pressured. So match.GetLastAction() must be non-null whenever PRESION is played.
            if (GetPlayedModifierCardType() == CardType.PRESION)
            {
                CardAnimator cardAnimator = Singleton<MatchViewController>.Instance.GetCardItem(match.GetLastAction().CardInfo.Id).GetComponent<CardAnimator>();
                cardAnimator.ShowModifier(CARD_MODIFIER_TYPE.MINUS_TWO);

                while (cardAnimator.IsAnimating)
                    yield return 0;
            }
        }
        if (CardInfo != null)
        {
            CardAnimator cardAnimator = Singleton<MatchViewController>.Instance.GetCardItem(CardInfo.Id).GetComponent<CardAnimator>();
            cardAnimator.gameObject.SetActive(true);
            cardAnimator.AnimateUse(ActionOrigin, GetPlayedCardTypeWithJoker(), UpsideDown);

            while (cardAnimator.IsAnimating)
                yield return 0;

            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_ShowCardName(GetPlayedCardTypeWithJoker()), "match"));

            // Shows minus one when the active player has a red card, matching the -1 that
            // GetPlayedCardValue applies to a red-carded origin.
            if (match.GetActivePlayer().RedCard)
            {
                cardAnimator.ShowModifier(CARD_MODIFIER_TYPE.MINUS_ONE);

                while (cardAnimator.IsAnimating)
                    yield return 0;
            }
        }

        // These defaults are set after the card animations and before dispatch, so a handler only
        // has to assign the fields it wants to change.
        playFinished = false;
        swapTurn = true;

        ResetFreeKick();

        // A face-down card is resolved by its own handler, whatever its real type, because
        // GetPlayedCardTypeWithJoker would report NONE for it.
        if (UpsideDown)
        {
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_RunAnimationsAfterUpsideDownCardPlayed(), "match"));
        }
        else
        {
            // A JOKER is resolved to JokerChoice before the switch, so a joker runs the handler of
            // the type it stands for.
            CardType playedCardType = GetPlayedCardTypeWithJoker();
            switch (playedCardType)
            {
                case CardType.PASE:
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(_RunAnimationsAfterPassPlayed(), "match"));
                    break;
                case CardType.GAMBETA:
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(_RunAnimationsAfterDribblePlayed(), "match"));
                    break;
                case CardType.TIRO_AL_ARCO:
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(_RunAnimationsAfterShootPlayed(), "match"));
                    break;
                case CardType.APILADA:
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(_RunAnimationsAfterSkilledDribblePlayed(), "match"));
                    break;
                case CardType.CANITO:
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(_RunAnimationsAfterTunnelPlayed(), "match"));
                    break;
                case CardType.PASE_EN_PROFUNDIDAD:
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(_RunAnimationsAfterLongPassPlayed(), "match"));
                    break;
                case CardType.SIMULATE_FOUL:
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(_RunAnimationsAfterSimulateFoulPlayed(), "match"));
                    break;
                case CardType.OFF_SIDE:
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(_RunAnimationsAfterOffsidePlayed(), "match"));
                    break;
                case CardType.FOUL:
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(_RunAnimationsAfterFoulPlayed(), "match"));
                    break;
                case CardType.INTERCEPTA:
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(_RunAnimationsAfterInterceptionPlayed(), "match"));
                    break;
                case CardType.SUPER_DEFENSA:
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(_RunAnimationsAfterSuperDefensePlayed(), "match"));
                    break;
                case CardType.BARRIDA:
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(_RunAnimationsAfterTacklePlayed(), "match"));
                    break;
                case CardType.ATAJADA:
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(_RunAnimationsAfterSavePlayed(), "match"));
                    break;
                case CardType.SIGA_SIGA:
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(_RunAnimationsAfterKeepPlayingPlayed(), "match"));
                    break;
                case CardType.TARJETA_ROJA:
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(_RunAnimationsAfterRedCardPlayed(), "match"));
                    break;
                case CardType.MANO:
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(_RunAnimationsAfterHandPlayed(), "match"));
                    break;
                case CardType.NONE:
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(_RunAnimationsAfterNoCardPlayed(), "match"));
                    break;
                default:
                    Debug.Log("Invalid card type " + playedCardType);
                    break;
            }
        }

        // The action is recorded only after resolution. During the handlers, GetLastAction
        // therefore still returns the action this turn is answering.
        match.AddTurnAction(this);

        // The active player is checked before the swap below, so usage is logged for the player
        // whose turn just ran. The unresolved type is logged, so a joker is counted as JOKER.
        if (match.GetActivePlayer().IsLocal())
        {
            if (GetPlayedCardType().IsSpecial())
            {
                AnalyticsManager.LogEvent("SpecialCardUsage", new Dictionary<string, object> { { "Card", GetPlayedCardType().ToString().ToLower() } });
            }
            if (GetPlayedModifierCardType().IsSpecial())
            {
                AnalyticsManager.LogEvent("SpecialCardUsage", new Dictionary<string, object> { { "Card", GetPlayedModifierCardType().ToString().ToLower() } });
            }
        }
        
        // EndPlay runs before SwapActivePlayer, and both run before match._EndTurn. Execute is
        // called last, only after the end-of-turn coroutine completes.
        if (playFinished)
            match.EndPlay();

        if (swapTurn)
            match.SwapActivePlayer();

        yield return Timing.WaitUntilDone(Timing.RunCoroutine(match._EndTurn(), "match"));

        Execute();
    }

    /// <summary>
    /// Applies a foul according to the offensive player's ball stage. Below 3, the stage resets and
    /// the play ends. At 3, a free kick is granted and the play ends. At 4, a penalty is set up as
    /// a pending luck choice with the play still open. The headline shows a penalty from stage 4
    /// up, otherwise a foul. Above 4, only the animations run.
    /// </summary>
    private IEnumerator<float> _CommitFoul(bool showRedCard, bool defenderHasTurn)
    {
        Match match = Singleton<MatchViewController>.Instance.Match;
        MatchPlayer offensivePlayer = match.GetOffensivePlayer();
        if (offensivePlayer.BallStage < 4)
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(Singleton<MatchViewController>.Instance.headlineViewController._RunFoulAnimation(), "match"));
        else
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(Singleton<MatchViewController>.Instance.headlineViewController._RunPenalAnimation(), "match"));

        if (showRedCard)
        {
            // The red card goes to the defensive player, as it does for every foul here.
            match.GetDefensivePlayer().RedCard = true;

            Debug.Log("RED CARD!");
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(Singleton<MatchViewController>.Instance.headlineViewController._RunRedCardAnimation(), "match"));
        }

        if (offensivePlayer.BallStage < 3)
        {
            offensivePlayer.ResetStage();
            // For example, with BallStage 2 and the defender active, the stage resets, swapTurn is
            // true, and control moves away from the defender.
            swapTurn = defenderHasTurn;
            playFinished = true;
        }
        else if (offensivePlayer.BallStage == 3)
        {
            offensivePlayer.hasFreeKick = true;
            swapTurn = defenderHasTurn;
            playFinished = true;
        }
        else if (offensivePlayer.BallStage == 4)
        {
            Debug.Log("PENAL!!");

            // No playFinished here. The offensive player's next card-less turn finds hasLuckChoice
            // set and resolves the penalty through _Luck.
            offensivePlayer.hasLuckChoice = true;
            swapTurn = defenderHasTurn;
        }
    }

    private IEnumerator<float> _AdvanceStageForOffensivePlayer()
    {
        Singleton<MatchViewController>.Instance.Match.AdvanceStageForOffensivePlayer();
        yield break;
    }

    /// <summary>
    /// Calls the single-stage advance twice. Any limit on the stage is left to Match.
    /// </summary>
    private IEnumerator<float> _AdvanceTwoStagesForOffensivePlayer()
    {
        Singleton<MatchViewController>.Instance.Match.AdvanceStageForOffensivePlayer();
        Singleton<MatchViewController>.Instance.Match.AdvanceStageForOffensivePlayer();
        yield break;
    }

    private IEnumerator<float> _ChangeBallOwnership()
    {
        Singleton<MatchViewController>.Instance.Match.ChangeBallOwnership();
        yield break;
    }

    /// <summary>
    /// Plays the goal effects, then sends emotes based on the offensive player's score before
    /// Match.ScoreGoal updates it. For example, at score 0 offence sends LAUGH and defence sends
    /// CRY (0 % 3 == 0). At score 2 only defence sends ANGRY (2 % 3 == 2).
    /// </summary>
    private IEnumerator<float> _ScoreGoal()
    {
        Debug.Log("GOL!!");
        Singleton<SoundController>.Instance.PlayClip(SFX.GOL);
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(Singleton<MatchViewController>.Instance.headlineViewController._RunGolAnimation(Singleton<MatchViewController>.Instance.Match.GetOffensivePlayer().IsLocal()), "match"));


        if (Singleton<MatchViewController>.Instance.Match.GetOffensivePlayer().score == 0)
        {
            Singleton<MatchViewController>.Instance.scoreViewController.BotEmoteHook(Singleton<MatchViewController>.Instance.Match.GetOffensivePlayer(), EmoteType.LAUGH, false);
        }
        else if (Singleton<MatchViewController>.Instance.Match.GetOffensivePlayer().score == 1)
        {
            Singleton<MatchViewController>.Instance.scoreViewController.BotEmoteHook(Singleton<MatchViewController>.Instance.Match.GetOffensivePlayer(), EmoteType.OK, false);
        }

        if (Singleton<MatchViewController>.Instance.Match.GetOffensivePlayer().score % 3 == 0)
        {
            Singleton<MatchViewController>.Instance.scoreViewController.BotEmoteHook(Singleton<MatchViewController>.Instance.Match.GetDefensivePlayer(), EmoteType.CRY, false);
        }
        else if (Singleton<MatchViewController>.Instance.Match.GetOffensivePlayer().score % 3 == 2)
        {
            Singleton<MatchViewController>.Instance.scoreViewController.BotEmoteHook(Singleton<MatchViewController>.Instance.Match.GetDefensivePlayer(), EmoteType.ANGRY, false);
        }

        Singleton<MatchViewController>.Instance.Match.ScoreGoal();
    }

    /// <summary>
    /// A successful save animates, sends emotes for both sides, and then gives the ball to the
    /// defence.
    /// </summary>
    private IEnumerator<float> _Atajada()
    {
        Debug.Log("ATAJADA!!");
        Singleton<SoundController>.Instance.PlayClip(SFX.ATAJADA);
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(Singleton<MatchViewController>.Instance.headlineViewController._RunAtajadaAnimation(), "match"));
        Singleton<MatchViewController>.Instance.scoreViewController.BotEmoteHook(Singleton<MatchViewController>.Instance.Match.GetOffensivePlayer(), EmoteType.WOW, false);
        Singleton<MatchViewController>.Instance.scoreViewController.BotEmoteHook(Singleton<MatchViewController>.Instance.Match.GetDefensivePlayer(), EmoteType.OOPS, false);

        yield return Timing.WaitUntilDone(Timing.RunCoroutine(_ChangeBallOwnership(), "match"));
    }

    /// <summary>
    /// Applies the preset luck outcome. GOL and ATAJADA set swapTurn to the opposite of
    /// defenderHasTurn, and PALO, REBOTE and CORNER set it equal to defenderHasTurn. Every case
    /// ends the play. An unknown outcome only logs an error, and the play still ends.
    /// </summary>
    private IEnumerator<float> _Luck(bool defenderHasTurn)
    {
        switch (OutcomeType)
        {
            case LuckOutcomeType.GOL:
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(_LuckGoal(), "match"));
                swapTurn = !defenderHasTurn;
                break;
            case LuckOutcomeType.PALO:
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(_LuckPalo(), "match"));
                swapTurn = defenderHasTurn;
                break;
            case LuckOutcomeType.ATAJADA:
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(_LuckAtajada(), "match"));
                swapTurn = !defenderHasTurn;
                break;
            case LuckOutcomeType.REBOTE:
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(_LuckRebote(), "match"));
                swapTurn = defenderHasTurn;
                break;
            case LuckOutcomeType.CORNER:
                yield return Timing.WaitUntilDone(Timing.RunCoroutine(_LuckCorner(), "match"));
                swapTurn = defenderHasTurn;
                break;
            default:
                Debug.LogError("Invalid OutcomeType " + OutcomeType);
                break;
        }
        playFinished = true;
    }

    /// <summary>
    /// Unlike _ScoreGoal, a luck goal plays no sound and sends no emotes before scoring.
    /// </summary>
    private IEnumerator<float> _LuckGoal()
    {
        Debug.Log("GOL!!");

        yield return Timing.WaitUntilDone(Timing.RunCoroutine(Singleton<MatchViewController>.Instance.headlineViewController._RunGolAnimation(Singleton<MatchViewController>.Instance.Match.GetOffensivePlayer().IsLocal()), "match"));
        Singleton<MatchViewController>.Instance.Match.ScoreGoal();
    }

    /// <summary>
    /// After hitting the post, offence keeps the ball and is moved to the strike stage.
    /// </summary>
    private IEnumerator<float> _LuckPalo()
    {
        Debug.Log("PALOOO!!");

        yield return Timing.WaitUntilDone(Timing.RunCoroutine(Singleton<MatchViewController>.Instance.headlineViewController._RunPaloAnimation(), "match"));
        Singleton<MatchViewController>.Instance.Match.GetOffensivePlayer().MoveToStrikeStage();
    }

    private IEnumerator<float> _LuckAtajada()
    {
        Debug.Log("ATAJADA!!");

        yield return Timing.WaitUntilDone(Timing.RunCoroutine(Singleton<MatchViewController>.Instance.headlineViewController._RunAtajadaAnimation(), "match"));
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(_ChangeBallOwnership(), "match"));
    }

    private IEnumerator<float> _LuckRebote()
    {
        Debug.Log("REBOTE!!");

        yield return Timing.WaitUntilDone(Timing.RunCoroutine(Singleton<MatchViewController>.Instance.headlineViewController._RunReboteAnimation(), "match"));
        Singleton<MatchViewController>.Instance.Match.GetOffensivePlayer().MoveToStrikeStage();
    }

    private IEnumerator<float> _LuckCorner()
    {
        Debug.Log("CORNER!!");

        yield return Timing.WaitUntilDone(Timing.RunCoroutine(Singleton<MatchViewController>.Instance.headlineViewController._RunCornerAnimation(), "match"));
        Singleton<MatchViewController>.Instance.Match.GetOffensivePlayer().MoveToCornerStage();
    }

    private IEnumerator<float> _ResetOffensiveStage()
    {
        Singleton<MatchViewController>.Instance.Match.GetOffensivePlayer().ResetStage();
        yield break;
    }

    /// <summary>
    /// Runs the duel in phases: it hides the name panels, starts attack animations on the winners
    /// and expulse animations on the losers, waits for all of them, pauses 0.25 s, then fades out
    /// only the winners' cards. Each card animates according to whether the local player owns it.
    /// </summary>
    private IEnumerator<float> _AnimateCardDuel(List<MatchCardItem> winners, List<MatchCardItem> losers)
    {
        // Hide card name info, if displayed
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(_HideCardNames(), "match"));

        // Prepare animators
        List<CardAnimator> winnerCardAnimators = new List<CardAnimator>();
        foreach (MatchCardItem cardItem in winners)
        {
            CardAnimator cardAnimator = cardItem.GetComponent<CardAnimator>();
            winnerCardAnimators.Add(cardAnimator);
            cardAnimator.AnimateAttack(Singleton<MatchViewController>.Instance.Match.GetLocalPlayer().HasCard(cardItem.CardInfo.Id));
        }
        List<CardAnimator> loserCardAnimators = new List<CardAnimator>();
        foreach (MatchCardItem cardItem in losers)
        {
            CardAnimator cardAnimator = cardItem.GetComponent<CardAnimator>();
            loserCardAnimators.Add(cardAnimator);
            cardAnimator.AnimateExpulse(Singleton<MatchViewController>.Instance.Match.GetLocalPlayer().HasCard(cardItem.CardInfo.Id));
        }

        foreach (CardAnimator animator in winnerCardAnimators)
        {
            // Waiting on each animator in turn ends only once all of them have stopped, because
            // those already finished return at once.
            while (animator.IsAnimating)
                yield return 0;
        }
        foreach (CardAnimator animator in loserCardAnimators)
        {
            while (animator.IsAnimating)
                yield return 0;
        }

        yield return Timing.WaitForSeconds(0.25f);

        foreach (CardAnimator winnerCardAnimator in winnerCardAnimators)
        {
            winnerCardAnimator.AnimateFadeOut();
        }

        foreach (CardAnimator animator in winnerCardAnimators)
        {
            while (animator.IsAnimating)
                yield return 0;
        }
    }

    /// <summary>
    /// A tie has no winner, so both sets of cards simply fade out. The order of the two lists has
    /// no effect on the result.
    /// </summary>
    private IEnumerator<float> _AnimateTiedCardDuel(List<MatchCardItem> cardItems1, List<MatchCardItem> cardItems2)
    {
        // Hide card name info, if displayed
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(_HideCardNames(), "match"));

        // Prepare animators
        List<CardAnimator> cardAnimators = new List<CardAnimator>();
        foreach (MatchCardItem cardItem in cardItems1)
        {
            CardAnimator cardAnimator = cardItem.GetComponent<CardAnimator>();
            cardAnimators.Add(cardAnimator);
            cardAnimator.AnimateFadeOut();
        }
        foreach (MatchCardItem cardItem in cardItems2)
        {
            CardAnimator cardAnimator = cardItem.GetComponent<CardAnimator>();
            cardAnimators.Add(cardAnimator);
            cardAnimator.AnimateFadeOut();
        }

        foreach (CardAnimator animator in cardAnimators)
        {
            while (animator.IsAnimating)
                yield return 0;
        }
    }

    /// <summary>
    /// Returns the main card's item and then the modifier's item, skipping whichever is null, so a
    /// card-less action gives an empty list.
    /// </summary>
    private List<MatchCardItem> GetCardItemsForAction(PlayTurnAction action)
    {
        List<MatchCardItem> cardItems = new List<MatchCardItem>();
        if (action.CardInfo != null)
        {
            cardItems.Add(Singleton<MatchViewController>.Instance.GetCardItem(action.CardInfo.Id));
        }
        if (action.ModifierCardInfo != null)
        {
            cardItems.Add(Singleton<MatchViewController>.Instance.GetCardItem(action.ModifierCardInfo.Id));
        }
        return cardItems;
    }

    /// <summary>
    /// Collects every card the player has on the table for a duel: this turn's cards first, if the
    /// player is the current origin, then the cards of all the player's recorded play actions. This
    /// turn is added separately because match.AddTurnAction(this) has not run yet while the
    /// handlers execute.
    /// </summary>
    private List<MatchCardItem> GetCardItemsForPlayer(MatchPlayer player)
    {
        PlayTurnAction currentAction = Singleton<MatchViewController>.Instance.Match.CurrentAction;
        List<PlayTurnAction> playActions = Singleton<MatchViewController>.Instance.Match.GetPlayActionsByPlayer(player);
        List<MatchCardItem> cardItems = new List<MatchCardItem>();

        if (currentAction != null && currentAction.ActionOrigin == player)
        {
            cardItems.AddRange(GetCardItemsForAction(currentAction));
        }
        
        foreach (PlayTurnAction action in playActions)
        {
            cardItems.AddRange(GetCardItemsForAction(action));
        }

        return cardItems;
    }

    /// <summary>
    /// Resolves a common card to its offensive or defensive face using PlayedOffensively, and a
    /// special card to its fixed type. It returns NONE for a face-down play and for a null card,
    /// since the `is` checks fail on null.
    /// </summary>
    public CardType GetPlayedCardType()
    {
        if (!UpsideDown)
        {
            if (CardInfo is MatchCommonCardInfo)
            {
                MatchCommonCardInfo commonCard = (MatchCommonCardInfo)CardInfo;
                return PlayedOffensively ? commonCard.OffensiveCardType : commonCard.DefensiveCardType;
            }
            else if (CardInfo is MatchSpecialCardInfo)
            {
                MatchSpecialCardInfo specialCard = (MatchSpecialCardInfo)CardInfo;
                return specialCard.CardType;
            }
        }
        return CardType.NONE;
    }

    /// <summary>
    /// Replaces JOKER with the chosen type. Every other type is returned unchanged, including NONE.
    /// </summary>
    public CardType GetPlayedCardTypeWithJoker()
    {
        CardType cardType = GetPlayedCardType();
        if (cardType == CardType.JOKER)
            cardType = JokerChoice;
        return cardType;
    }

    /// <summary>
    /// Unlike GetPlayedCardType, this ignores UpsideDown, so a modifier keeps its type even on a
    /// face-down play.
    /// </summary>
    public CardType GetPlayedModifierCardType()
    {
        if (ModifierCardInfo is MatchCommonCardInfo)
        {
            MatchCommonCardInfo commonCard = (MatchCommonCardInfo)ModifierCardInfo;
            return PlayedOffensively ? commonCard.OffensiveCardType : commonCard.DefensiveCardType;
        }
        else if (ModifierCardInfo is MatchSpecialCardInfo)
        {
            MatchSpecialCardInfo specialCard = (MatchSpecialCardInfo)ModifierCardInfo;
            return specialCard.CardType;
        }
        return CardType.NONE;
    }

    /// <summary>
    /// Computes the card's power for comparisons. It takes the offensive or defensive power,
    /// subtracts 1 if the origin has a red card, and then applies the modifier: +2 for PRESION on
    /// INTERCEPTA or ATAJADA, -2 for VE_ARQUERO_ADELANTADO on TIRO_AL_ARCO. For example, a shot of
    /// power 5 by a red-carded player with that modifier gives 5 - 1 - 2 = 2. Face-down and
    /// non-common cards count as 0.
    /// </summary>
    public int GetPlayedCardValue()
    {
        if (!UpsideDown)
        {
            if (CardInfo is MatchCommonCardInfo)
            {
                MatchCommonCardInfo cardInfo = (MatchCommonCardInfo)CardInfo;
                int cardValue = PlayedOffensively ? cardInfo.OffensivePower : cardInfo.DefensivePower;
                cardValue += ActionOrigin.RedCard ? -1 : 0;

                // The modifier is read as a special card. A null modifier returns the base value
                // unchanged.
                MatchSpecialCardInfo modifierCard = (MatchSpecialCardInfo)ModifierCardInfo;
                if (modifierCard == null)
                    return cardValue;

                switch (GetPlayedCardTypeWithJoker())
                {
                    case CardType.INTERCEPTA:
                    case CardType.ATAJADA:
                        if (modifierCard.CardType == CardType.PRESION)
                            return cardValue + 2;
                        return cardValue;
                    case CardType.TIRO_AL_ARCO:
                        if (modifierCard.CardType == CardType.VE_ARQUERO_ADELANTADO)
                            return cardValue - 2;
                        return cardValue;
                    default:
                        return cardValue;
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Moves both cards to the used deck and hides their scene items. The state is written through
    /// each item's CardInfo, as looked up by id.
    /// </summary>
    public void SetCardsToUsedDeck()
    {
        if (CardInfo != null)
        {
            MatchCardItem cardItem = Singleton<MatchViewController>.Instance.GetCardItem(CardInfo.Id);
            cardItem.CardInfo.CardState = MatchCardState.IN_USED_DECK;
            cardItem.gameObject.SetActive(false);
        }
        if (ModifierCardInfo != null)
        {
            MatchCardItem cardItem = Singleton<MatchViewController>.Instance.GetCardItem(ModifierCardInfo.Id);
            cardItem.CardInfo.CardState = MatchCardState.IN_USED_DECK;
            cardItem.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The summary uses the type before joker resolution and lists the joker choice separately. It
    /// includes the computed value, so it reflects red-card and modifier adjustments.
    /// </summary>
    public override string ToString()
    {
        return ("PlayCardAction: id=" + ActionId +
            " origin=" + ActionOrigin.userId +
            " cardType = " + GetPlayedCardType() +
            " cardValue = " + GetPlayedCardValue() +
            " upsideDown = " + UpsideDown +
            " modifierCard = " + GetPlayedModifierCardType() +
            " jockerChoice = " + JokerChoice +
            " luckOutcome = " + OutcomeType
            );
    }
}
