/*
 * Runs one two-player card match: it holds the players, whose turn it is, who has the ball, the
 * round counter and the actions played in the current play. Load restores all of this from a
 * MatchData snapshot. _StartGame and _EndTurn drive turn flow as MEC coroutines tagged "match",
 * dealing cards with animations for the local player and instantly for the enemy. Played actions
 * are queued with AddActionToQueue and run one at a time from Update once the game has started,
 * raising OnActionDidExecute after each one. Queries such as DidDefensiveTeamCommitAFoul and
 * InQuickTimeTurn read only the current play's actions, which EndPlay clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using MEC;
using Newtonsoft.Json;
using UnityEngine;

namespace GALSAREN
{
    public class Match : MonoBehaviour
    {
        public string matchId;
        public List<MatchPlayer> players = new List<MatchPlayer>();

        /// <summary>
        /// Invoked from Update with each queued action once it reports FullyExecuted, after it has
        /// been removed from the queue.
        /// </summary>
        public Action<PlayTurnAction> OnActionDidExecute;

        /// <summary>
        /// Id of the player whose turn it is; GetPlayer resolves it to a MatchPlayer, so it must
        /// match a userId in players.
        /// </summary>
        private long currentPlayerId;
        /// <summary>
        /// Counts refills of the common hand: 0 at start, reaching 2 starts the second half, and
        /// reaching 4 ends the match in _EndTurn.
        /// </summary>
        public int roundTurn;
        public bool ended;
        public long winnerId;
        public bool loserDisconnected;

        /// <summary>
        /// Actions of the current play only; EndPlay moves their cards to the used deck and clears
        /// this list.
        /// </summary>
        private List<PlayTurnAction> turnActions = new List<PlayTurnAction>();
        /// <summary>
        /// Every action added during the match; nothing here clears it, and RemoveAllActions
        /// destroys the GameObjects of its actions.
        /// </summary>
        private List<PlayTurnAction> historicActions = new List<PlayTurnAction>();
        /// <summary>
        /// Set only at the end of _StartGame; until then Update leaves the action queue untouched.
        /// </summary>
        private bool matchStarted;

        /// <summary>
        /// Actions waiting to run in Update, first in, first out; only the head is ever started.
        /// </summary>
        private List<PlayTurnAction> actionQueue = new List<PlayTurnAction>();
        
        public PlayTurnAction CurrentAction
        {
            get;
            set;
        }

        public MatchPlayer PlayerWithBall
        {
            get;
            set;
        }

        public bool IsTutorial
        {
            get;
            set;
        }

        /// <summary>
        /// Number of common cards dealt per refill, used by both _RefillCommonCards and
        /// MatchPlayer.RefillCommonHand.
        /// </summary>
        public int HandSize
        {
            get;
            set;
        }

        /// <summary>
        /// Player who kicks off the first half; StartSecondHalf gives the ball to the other player.
        /// </summary>
        public MatchPlayer StartingPlayer
        {
            get;
            set;
        }

        public bool IsSecondTime
        {
            get;
            private set;
        }

        /// <summary>
        /// Restores state from a snapshot. Each key in data.players must belong to a player already
        /// in players, because the result of GetPlayer is used without a null check.
        /// </summary>
        public void Load(MatchData data)
        {
            // Done first, before the actions below are rebuilt through the same factory.
            Singleton<ActionFactory>.Instance.nextActionId = data.nextActionId;
            currentPlayerId = data.currentPlayerId;
            roundTurn = data.roundTurn;
            ended = data.ended;
            winnerId = data.winnerId;
            loserDisconnected = data.loserDisconnected;
            PlayerWithBall = GetPlayer(data.playerWithBallId);
            IsSecondTime = data.secondTime;

            foreach (var pair in data.players)
            {
                var matchPlayer = GetPlayer(pair.Key);
                matchPlayer.Load(pair.Value);
                // Stages run from 1 (after ResetStage) to 4, so a loaded 0 is an invalid state:
                // the whole snapshot is logged as JSON and a custom exception is recorded, but
                // loading continues.
                if (matchPlayer.BallStage == 0)
                {
                    Fabric.Crashlytics.Crashlytics.Log(JsonConvert.SerializeObject(data));
                    Fabric.Crashlytics.Crashlytics.RecordCustomException("invalid load state", "ball stage == 0", string.Empty);
                }
            }

            // Only the current play is rebuilt; historicActions is left as it was.
            turnActions.Clear();
            foreach (var turnAction in data.turnActions)
            {
                turnActions.Add(Singleton<ActionFactory>.Instance.CreatePlayCardAction(turnAction));
            }

            // Actions queued before the load are discarded, with their GameObjects destroyed and
            // the queue emptied, so Update does not run them against the restored state.
            foreach (var action in actionQueue)
            {
                Destroy(action.gameObject);
            }
            actionQueue.Clear();

            CurrentAction = null;
        }

        public MatchPlayer GetActivePlayer()
        {
            return GetPlayer(currentPlayerId);
        }

        public MatchPlayer GetPlayer(long userId)
        {
            foreach (var matchPlayer in players)
            {
                if (matchPlayer.userId == userId)
                {
                    return matchPlayer;
                }
            }
            return null;
        }

        /// <summary>
        /// Resets to round 0 with StartingPlayer active and holding the ball at stage 1. It waits
        /// for the common hand and then the special hand to be dealt, and sends the GOOD_LUCK bot
        /// emote for both sides. Only then does it set matchStarted, so queued actions start
        /// running.
        /// </summary>
        public IEnumerator<float> _StartGame()
        {
            roundTurn = 0;
            currentPlayerId = StartingPlayer.userId;
            PlayerWithBall = StartingPlayer;
            var player = GetActivePlayer();
            player.ResetStage();
            player.StartTurn();
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_RefillCommonCards(), "match"));
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(_RefillSpecialCards(), "match"));
            Singleton<MatchViewController>.Instance.scoreViewController.BotEmoteHook(GetOffensivePlayer(), EmoteType.GOOD_LUCK, false);
            Singleton<MatchViewController>.Instance.scoreViewController.BotEmoteHook(GetDefensivePlayer(), EmoteType.GOOD_LUCK, false);
            matchStarted = true;
        }

        public void SwapActivePlayer()
        {
            // Toggles between the two players; any id other than the local player's becomes the
            // local player's.
            currentPlayerId = currentPlayerId == GetLocalPlayer().userId ? GetEnemyPlayer().userId : GetLocalPlayer().userId;
            Debug.Log("Match::Swap Active Player currentPlayerId=" + currentPlayerId);
        }

        /// <summary>
        /// Finishes a turn. While the active player has a pending luck choice, no cards are dealt
        /// and no round advances. Otherwise the special hand is topped up when it holds fewer than
        /// two cards, and an empty common hand advances roundTurn. Going from 1 to 2 starts the
        /// second half and deals a new hand. Going from 3 to 4 ends the match with the higher
        /// scorer (0 on a tie) instead of dealing.
        /// </summary>
        public IEnumerator<float> _EndTurn()
        {
            Debug.Log("Match::End Turn");

            if (!GetActivePlayer().hasLuckChoice)
            {
                if (GetActivePlayer().NeedsSpecialRefill())
                {
                    yield return Timing.WaitUntilDone(Timing.RunCoroutine(_RefillSpecialCards(), "match"));
                }

                if (GetActivePlayer().NeedsCommonRefill())
                {
                    var newRound = roundTurn + 1;
                    if (newRound == 4)
                    {
                        MatchEnded(GetPlayerWithHighestScore(), false);
                    }
                    else
                    {
                        if (newRound == 2)
                        {
                            // Started without being waited on, and before roundTurn changes; it
                            // gives the ball to the non-starting player and makes them active.
                            Timing.RunCoroutine(_StartSecondHalf(), "match");
                        }
                        roundTurn = newRound;

                        yield return Timing.WaitUntilDone(Timing.RunCoroutine(_RefillCommonCards(), "match"));
                    }
                }
                else if (roundTurn == 3)
                {
                    // In the last round, when either side is down to one common card or none, the
                    // active player sends GOOD_GAME if they lead and WELL_PLAYED otherwise; a tie
                    // (0) counts as not leading.
                    if (GetOffensivePlayer().GetActiveCommonCards() <= 1 || GetDefensivePlayer().GetActiveCommonCards() <= 1)
                    {
                        if (GetPlayerWithHighestScore() == GetActivePlayer().userId)
                        {
                            Singleton<MatchViewController>.Instance.scoreViewController.BotEmoteHook(GetActivePlayer(), EmoteType.GOOD_GAME, false);
                        }
                        else
                        {
                            Singleton<MatchViewController>.Instance.scoreViewController.BotEmoteHook(GetActivePlayer(), EmoteType.WELL_PLAYED, false);
                        }
                    }
                }
            }
            
            // The turn's action is cleared before the next StartTurn, and no turn starts once
            // MatchEnded has set ended.
            CurrentAction = null;
            if (!ended)
            {
                GetActivePlayer().StartTurn();
            }
        }

        /// <summary>
        /// Deals specials: the enemy instantly, the local player one card at a time with an
        /// animation. Each pass finds the lowest free slot (0, then 1), moves the first IN_DECK
        /// card into it, waits for its refill animation, and breaks so the free slot is found
        /// again. It stops when both slots are taken or no special is left in the deck.
        /// </summary>
        private IEnumerator<float> _RefillSpecialCards()
        {
            GetEnemyPlayer().RefillSpecialHand();
            
            MatchPlayer localPlayer = GetLocalPlayer();
            int freeSlot;
            while ((freeSlot = localPlayer.GetSpecialCardFreeSlot()) != -1 && localPlayer.HasSpecialCardsInDeck())
            {
                foreach (var specialCardInfo in localPlayer.specialCards)
                {
                    if (specialCardInfo.CardState == MatchCardState.IN_DECK)
                    {
                        specialCardInfo.CardState = MatchCardState.IN_HAND;
                        specialCardInfo.Slot = freeSlot;
                        
                        // The card's view is looked up by card id and activated before its refill
                        // animation plays.
                        CardAnimator cardAnimator = Singleton<MatchViewController>.Instance.GetCardItem(specialCardInfo.Id).GetComponent<CardAnimator>();
                        
                        cardAnimator.gameObject.SetActive(true);
                        cardAnimator.AnimateRefill();
                        while (cardAnimator.IsAnimating)
                        {
                            yield return 0;
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Deals a new common hand: the enemy instantly, the local player with animations. Cards
        /// are walked in list order. Any card that ShouldBeDiscardedAtRefill is animated out and
        /// moved to the used deck, and each IN_DECK card goes into the next slot counting up from
        /// 0. The loop stops once HandSize cards are dealt, so cards after that point are neither
        /// dealt nor discarded in this pass; with HandSize 6 the slots used are 0 to 5.
        /// </summary>
        private IEnumerator<float> _RefillCommonCards()
        {
            GetEnemyPlayer().RefillCommonHand();
            
            int activeCommonCards = 0;
            int slot = 0;
            foreach (MatchCommonCardInfo commonCardInfo in GetLocalPlayer().commonCards)
            {
                CardAnimator cardAnimator = Singleton<MatchViewController>.Instance.GetCardItem(commonCardInfo.Id).GetComponent<CardAnimator>();
                if (commonCardInfo.ShouldBeDiscardedAtRefill())
                {
                    cardAnimator.AnimateDiscard();
                    while (cardAnimator.IsAnimating)
                    {
                        yield return 0;
                    }
                    // The state changes only after the discard animation has finished.
                    commonCardInfo.CardState = MatchCardState.IN_USED_DECK;
                }
                else if (commonCardInfo.CardState == MatchCardState.IN_DECK)
                {
                    commonCardInfo.CardState = MatchCardState.IN_HAND;
                    commonCardInfo.Slot = slot;
                    slot++;
                    
                    cardAnimator.gameObject.SetActive(true);
                    cardAnimator.AnimateRefill();
                    while (cardAnimator.IsAnimating)
                    {
                        yield return 0;
                    }
                    activeCommonCards++;
                    if (activeCommonCards == HandSize)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the second-half state at once, then waits for the headline animation to finish.
        /// </summary>
        private IEnumerator<float> _StartSecondHalf()
        {
            StartSecondHalf();
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(Singleton<MatchViewController>.Instance.headlineViewController._RunSecondTimeAnimation(), "match"));
        }

        /// <summary>
        /// Matched by the signed-in account's userId from InformationController.
        /// </summary>
        public MatchPlayer GetLocalPlayer()
        {
            return GetPlayer(Singleton<InformationController>.Instance.UserInfo.accountInfo.userId);
        }

        /// <summary>
        /// Returns the first player whose userId differs from the local account's, or null if none
        /// does.
        /// </summary>
        public MatchPlayer GetEnemyPlayer()
        {
            foreach (var matchPlayer in players)
            {
                if (matchPlayer.userId != Singleton<InformationController>.Instance.UserInfo.accountInfo.userId)
                {
                    return matchPlayer;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches the current play from newest to oldest; null if the defensive player has played
        /// nothing since the last EndPlay.
        /// </summary>
        public PlayTurnAction GetLastDefensiveAction()
        {
            for (int i = turnActions.Count - 1; i >= 0; i--)
            {
                PlayTurnAction action = turnActions[i];
                if (action.ActionOrigin == GetDefensivePlayer())
                {
                    return action;
                }
            }
            return null;
        }

        /// <summary>
        /// Same search for the player holding the ball; null if they have played nothing in this
        /// play.
        /// </summary>
        public PlayTurnAction GetLastOffensiveAction()
        {
            for (int i = turnActions.Count - 1; i >= 0; i--)
            {
                PlayTurnAction action = turnActions[i];
                if (action.ActionOrigin == GetOffensivePlayer())
                {
                    return action;
                }
            }
            return null;
        }

        /// <summary>
        /// Newest local action in the current play whose card type, with jokers resolved, is not
        /// NONE; null if there is none.
        /// </summary>
        public PlayTurnAction GetLastLocalNotNoneAction()
        {
            for (int i = turnActions.Count - 1; i >= 0; i--)
            {
                PlayTurnAction action = turnActions[i];
                if (action.ActionOrigin.IsLocal() && action.GetPlayedCardTypeWithJoker() != CardType.NONE)
                {
                    return action;
                }
            }
            return null;
        }

        /// <summary>
        /// Same as above for actions not from the local player.
        /// </summary>
        public PlayTurnAction GetLastRemoteNotNoneAction()
        {
            for (int i = turnActions.Count - 1; i >= 0; i--)
            {
                PlayTurnAction action = turnActions[i];
                if (!action.ActionOrigin.IsLocal() && action.GetPlayedCardTypeWithJoker() != CardType.NONE)
                {
                    return action;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the current play. Returns true when the latest card is FOUL, or a BARRIDA whose
        /// value equals the action before it (for example 7 against 7), or when the offensive
        /// player is active and their latest action was SIMULATE_FOUL. An empty play returns false.
        /// </summary>
        public bool DidDefensiveTeamCommitAFoul()
        {
            if (turnActions.Count == 0)
            {
                return false;
            }

            PlayTurnAction lastAction = turnActions.Last();
            CardType lastActionCardType = lastAction.GetPlayedCardTypeWithJoker();
            if (lastActionCardType == CardType.FOUL)
            {
                return true;
            }

            if (lastActionCardType == CardType.BARRIDA)
            {
                // A BARRIDA must follow at least one earlier action in the play, since this reads
                // the second-to-last entry.
                PlayTurnAction actionBeforeBarrida = turnActions[turnActions.Count - 2];
                if (actionBeforeBarrida.GetPlayedCardValue() == lastAction.GetPlayedCardValue())
                {
                    return true;
                }
            }

            if (GetActivePlayer() == GetOffensivePlayer())
            {
                PlayTurnAction offensiveAction = GetLastOffensiveAction();
                if (offensiveAction != null && offensiveAction.GetPlayedCardTypeWithJoker() == CardType.SIMULATE_FOUL)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first player that is not the given object; with two players, that is the
        /// other one.
        /// </summary>
        public MatchPlayer GetOppositePlayer(MatchPlayer player)
        {
            foreach (var matchPlayer in players)
            {
                if (matchPlayer != player)
                {
                    return matchPlayer;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns PlayerWithBall if it is in players, otherwise null.
        /// </summary>
        public MatchPlayer GetOffensivePlayer()
        {
            foreach (var matchPlayer in players)
            {
                if (matchPlayer == PlayerWithBall)
                {
                    return matchPlayer;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first player that is not PlayerWithBall; if PlayerWithBall is null, this is
        /// simply the first player.
        /// </summary>
        public MatchPlayer GetDefensivePlayer()
        {
            foreach (var matchPlayer in players)
            {
                if (matchPlayer != PlayerWithBall)
                {
                    return matchPlayer;
                }
            }
            return null;
        }

        public void AdvanceStageForOffensivePlayer()
        {
            GetOffensivePlayer().AdvanceStage();
        }

        /// <summary>
        /// The defender takes the ball and restarts at stage 1.
        /// </summary>
        public void ChangeBallOwnership()
        {
            PlayerWithBall = GetDefensivePlayer();
            PlayerWithBall.ResetStage();
        }

        /// <summary>
        /// Order matters: the attacker scores before ChangeBallOwnership swaps roles, after which
        /// the scoring side defends.
        /// </summary>
        public void ScoreGoal()
        {
            Debug.Log("Score Goal");
            MatchPlayer offensivePlayer = GetOffensivePlayer();
            offensivePlayer.score++;
            ChangeBallOwnership();
        }

        /// <summary>
        /// Each action goes to both lists: turnActions for rule checks in the current play, and
        /// historicActions for the whole match.
        /// </summary>
        public void AddTurnAction(PlayTurnAction playTurnAction)
        {
            turnActions.Add(playTurnAction);
            historicActions.Add(playTurnAction);
        }

        public List<PlayTurnAction> GetPlayActionsByPlayer(MatchPlayer player)
        {
            List<PlayTurnAction> actions = new List<PlayTurnAction>();
            foreach (PlayTurnAction action in turnActions)
            {
                if (action.ActionOrigin == player)
                {
                    actions.Add(action);
                }
            }

            return actions;
        }

        /// <summary>
        /// Throws on an empty play; check HasLastAction first.
        /// </summary>
        public PlayTurnAction GetLastAction()
        {
            return turnActions[turnActions.Count - 1];
        }

        /// <summary>
        /// Needs at least two actions in the current play.
        /// </summary>
        public PlayTurnAction GetPreviousToLastAction()
        {
            return turnActions[turnActions.Count - 2];
        }

        public bool HasLastAction()
        {
            return turnActions.Count > 0;
        }

        /// <summary>
        /// Closes the current play: each action's cards go to the used deck and the list is
        /// emptied. Foul and last-action queries then see nothing until new actions are added.
        /// </summary>
        public void EndPlay()
        {
            foreach (var playAction in turnActions)
            {
                playAction.SetCardsToUsedDeck();
            }
            turnActions.Clear();
        }

        public void PrintHistoricActions()
        {
            foreach (var action in historicActions)
            {
                Debug.Log(action);
            }
        }

        /// <summary>
        /// Destroys the GameObjects of all historic actions but leaves the list itself as it is.
        /// </summary>
        public void RemoveAllActions()
        {
            foreach (var action in historicActions)
            {
                Destroy(action.gameObject);
            }
        }

        /// <summary>
        /// True after a defensive foul as defined above, or when the latest card is MANO, OFF_SIDE
        /// or SIMULATE_FOUL, or an INTERCEPTA whose value is at least that of the action before it:
        /// 5 against 5 gives true, 4 against 5 gives false.
        /// </summary>
        public bool InQuickTimeTurn()
        {
            if (DidDefensiveTeamCommitAFoul())
            {
                return true;
            }
            else if (HasLastAction())
            {
                PlayTurnAction lastAction = GetLastAction();
                CardType type = lastAction.GetPlayedCardTypeWithJoker();

                if (type == CardType.MANO)
                {
                    return true;
                }
                else if (type == CardType.OFF_SIDE)
                {
                    return true;
                }
                else if (type == CardType.SIMULATE_FOUL)
                {
                    return true;
                }
                else if (type == CardType.INTERCEPTA)
                {
                    PlayTurnAction previousAction = GetPreviousToLastAction();
                    if (lastAction.GetPlayedCardValue() >= previousAction.GetPlayedCardValue())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Compares by offensive and defensive roles, so list order does not matter; returns 0 on a
        /// tie.
        /// </summary>
        public long GetPlayerWithHighestScore()
        {
            MatchPlayer offensive = GetOffensivePlayer();
            MatchPlayer defensive = GetDefensivePlayer();
            if (offensive.score > defensive.score)
            {
                return offensive.userId;
            }
            else if (offensive.score < defensive.score)
            {
                return defensive.userId;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Records the result, and _EndTurn checks ended so that no further turn starts. winnerId
        /// is 0 when a tie comes from GetPlayerWithHighestScore.
        /// </summary>
        public void MatchEnded(long winnerId, bool loserDisconnected)
        {
            ended = true;
            this.winnerId = winnerId;
            this.loserDisconnected = loserDisconnected;
            Debug.Log("Match ended winnerId=" + winnerId + " loserDisconnected=" + loserDisconnected);
        }

        public bool HasMatchStarted()
        {
            return matchStarted;
        }

        /// <summary>
        /// Hides both played-card panels and clears free kicks and pending luck choices for both
        /// players. The ball and the turn go to the player who did not start the first half, at
        /// stage 1. It then sets IsSecondTime and closes the current play with EndPlay.
        /// </summary>
        public void StartSecondHalf()
        {
            Debug.Log("Match::Start second half");

            Singleton<MatchViewController>.Instance.localPlayedCardPanel.gameObject.SetActive(false);
            Singleton<MatchViewController>.Instance.remotePlayedCardPanel.gameObject.SetActive(false);

            GetOffensivePlayer().hasFreeKick = false;
            GetOffensivePlayer().hasLuckChoice = false;
            
            GetDefensivePlayer().hasFreeKick = false;
            GetDefensivePlayer().hasLuckChoice = false;

            MatchPlayer playerToStart = GetOppositePlayer(StartingPlayer);
            PlayerWithBall = playerToStart;
            currentPlayerId = PlayerWithBall.userId;
            playerToStart.ResetStage();
            IsSecondTime = true;
            EndPlay();
        }

        public void AddActionToQueue(PlayTurnAction action)
        {
            Debug.Log("Added Action To Queue: " + action);
            actionQueue.Add(action);
        }

        /// <summary>
        /// Runs one queued action at a time. The head is started once, guarded by Started, and
        /// stays at the front across frames until FullyExecuted. It is then removed before
        /// OnActionDidExecute fires, so the next action starts on a later frame.
        /// </summary>
        void Update()
        {
            if (matchStarted)
            {
                if (actionQueue.Count > 0)
                {
                    var action = actionQueue[0];
                    if (!action.Started)
                    {
                        action.Run();
                    }

                    if (action.FullyExecuted)
                    {
                        actionQueue.RemoveAt(0);
                        if (OnActionDidExecute != null)
                        {
                            OnActionDidExecute(action);
                        }
                    }
                }
            }
        }

        public bool HasActions()
        {
            return actionQueue.Count > 0;
        }

        /// <summary>
        /// Draws an integer from 0 to 7, since Unity's int Range excludes the maximum. Even draws
        /// give GOL, so it comes up half the time; REBOTE, PALO, CORNER and ATAJADA each get one
        /// value, a chance of one in eight.
        /// </summary>
        public LuckOutcomeType CalculateLuck()
        {
            int index = UnityEngine.Random.Range(0, 8);
            switch (index)
            {
                case 0:
                case 2:
                case 4:
                case 6:
                    return LuckOutcomeType.GOL;
                case 1:
                    return LuckOutcomeType.REBOTE;
                case 3:
                    return LuckOutcomeType.PALO;
                case 5:
                    return LuckOutcomeType.CORNER;
                case 7:
                    return LuckOutcomeType.ATAJADA;
                default:
                    return LuckOutcomeType.GOL;
            }
        }
    }
}
