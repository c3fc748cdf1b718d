/*
 * Runs a scripted tutorial match against an AI opponent. RunTutorial starts a coroutine that opens
 * instruction panels, locks and unlocks the player's cards, and queues chosen AI actions. It moves
 * from step to step by polling each frame until the active player changes or the current action
 * starts and finishes. At half time the player either skips, which kills the script and ends the
 * match, or keeps playing, where a simpler loop answers each AI turn until the match ends.
 * EndTutorialMatch advances a new user's tutorial step, logs analytics, and ends the match with
 * level and experience values that depend on whether this is a replay.
 */
using System.Collections.Generic;
using Fabric.Crashlytics;
using GALSAREN;
using UnityEngine;
using TMPro;
using MEC;

public class TutorialViewController : Singleton<TutorialViewController>
{
    public MatchViewController matchViewController;

    [Header("Panels")]
    public TransitionObserver welcomePanel;
    public TransitionObserver flowPanel;
    public TransitionObserver shootPanel;
    public TransitionObserver recoverPanel;
    public TransitionObserver upsideDownPanel;
    public TransitionObserver halfTimePanel;
    public TextMeshProUGUI halfTimeLabel;

    public TextMeshProUGUI skipButtonLabel;

    private Match match;
    private MatchPlayer aiPlayer;
    private MatchPlayer localPlayer;
    
    /// <summary>
    /// Holds the handle from RunTutorial, which Skip kills.
    /// </summary>
    private CoroutineHandle coroutineHandle;

    public void RunTutorial()
    {
        coroutineHandle = Timing.RunCoroutine(_ShowWelcome());
    }

    private IEnumerator<float> _ShowWelcome()
    {
        AnalyticsManager.LogEvent("StartedTutorial");
        
        match = matchViewController.Match;
        // A four-card hand for the scripted part; the standard size comes back near the end of the
        // script.
        match.HandSize = 4;
        aiPlayer = match.GetEnemyPlayer();
        localPlayer = match.GetLocalPlayer();

        // show the welcome panel
        welcomePanel.Open();
        // Waits only while the panel is still opening, not until the player closes it.
        while (welcomePanel.state == TransitionState.OPENING)
        {
            yield return 0;
        }

        // Runs the normal match start and waits for it to finish. Upside-down plays stay off until
        // the player chooses to keep playing.
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(matchViewController._StartMatch()));
        ((PlayCardTool)matchViewController.tools[ToolType.PLAY_CARD]).AllowUpsideDown = false;

        // The shot card is found in the offensive player's hand and locked until the shoot panel
        // is shown.
        MatchCardInfo shootCardInfo = match.GetOffensivePlayer().GetCardOfTypeInHand(CardType.TIRO_AL_ARCO);
        MatchCardItem shootCardItem = matchViewController.GetCardItem(shootCardInfo.Id);
        shootCardItem.AllowUsage = false;
        
        flowPanel.Open();
        while (flowPanel.state == TransitionState.OPENING)
        {
            yield return 0;
        }
        
        // Each round waits for the local turn to end, queues an AI reply from
        // CreateAiDefensiveAction, then waits for the AI's turn to end; there are three rounds
        // before the shot.
        while (match.GetActivePlayer().IsLocal())
        {
            yield return 0;
        }
        
        match.AddActionToQueue(CreateAiDefensiveAction(aiPlayer));
        
        while (match.GetActivePlayer() == aiPlayer)
        {
            yield return 0;
        }
        
        while (match.GetActivePlayer().IsLocal())
        {
            yield return 0;
        }
        
        match.AddActionToQueue(CreateAiDefensiveAction(aiPlayer));
        
        while (match.GetActivePlayer() == aiPlayer)
        {
            yield return 0;
        }
        
        while (match.GetActivePlayer().IsLocal())
        {
            yield return 0;
        }

        match.AddActionToQueue(CreateAiDefensiveAction(aiPlayer));
        
        while (match.GetActivePlayer() == aiPlayer)
        {
            yield return 0;
        }

        shootPanel.Open();
        while (shootPanel.state == TransitionState.OPENING)
        {
            yield return 0;
        }

        shootCardItem.AllowUsage = true;
        while (match.GetActivePlayer().IsLocal())
        {
            yield return 0;
        }

        // The AI's answer to the shot is kept so the script can wait until it has fully executed
        // before explaining recovery.
        PlayTurnAction saveAction = CreateAiDefensiveAction(aiPlayer);
        match.AddActionToQueue(saveAction);
        
        while (!saveAction.FullyExecuted)
        {
            yield return 0;
        }
        
        recoverPanel.Open();
        while (recoverPanel.state == TransitionState.OPENING)
        {
            yield return 0;
        }
        
        // The AI plays the cards in its slots 0, 1 and 2 on successive turns, and only the third
        // has the flag set to true.
        MatchCardItem dribbleCardItem = matchViewController.GetCardItem(aiPlayer.GetCommonCardInHandAtSlot(0).Id);
        match.AddActionToQueue(Singleton<ActionFactory>.Instance.CreatePlayCardAction(aiPlayer, dribbleCardItem.CardInfo.Id, false, -1, CardType.NONE, LuckOutcomeType.NONE));

        // Every local card whose defensive type isn't BARRIDA is locked, so that card is the only
        // answer; the same list is unlocked after the next AI play.
        List<MatchCommonCardInfo> cardsInHand = localPlayer.GetCardsInHand();
        foreach (MatchCommonCardInfo matchCommonCardInfo in cardsInHand)
        {
            if (matchCommonCardInfo.DefensiveCardType != CardType.BARRIDA)
            {
                matchViewController.GetCardItem(matchCommonCardInfo.Id).AllowUsage = false;
            }
        }
        
        while (match.GetActivePlayer() == aiPlayer)
        {
            yield return 0;
        }
        
        while (match.GetActivePlayer().IsLocal())
        {
            yield return 0;
        }

        MatchCardItem passCardItem = matchViewController.GetCardItem(aiPlayer.GetCommonCardInHandAtSlot(1).Id);
        match.AddActionToQueue(Singleton<ActionFactory>.Instance.CreatePlayCardAction(aiPlayer, passCardItem.CardInfo.Id, false, -1, CardType.NONE, LuckOutcomeType.NONE));
        
        foreach (MatchCommonCardInfo matchCommonCardInfo in cardsInHand)
        {
            matchViewController.GetCardItem(matchCommonCardInfo.Id).AllowUsage = true;
        }
        
        while (match.GetActivePlayer() == aiPlayer)
        {
            yield return 0;
        }
        
        while (match.GetActivePlayer().IsLocal())
        {
            yield return 0;
        }

        MatchCardItem upsideDownCardItem = matchViewController.GetCardItem(aiPlayer.GetCommonCardInHandAtSlot(2).Id);
        match.AddActionToQueue(Singleton<ActionFactory>.Instance.CreatePlayCardAction(aiPlayer, upsideDownCardItem.CardInfo.Id, true, -1, CardType.NONE, LuckOutcomeType.NONE));
        
        while (match.GetActivePlayer() == aiPlayer)
        {
            yield return 0;
        }
        
        upsideDownPanel.Open();
        while (upsideDownPanel.state == TransitionState.OPENING)
        {
            yield return 0;
        }
        
        // Waits for an action to start and then to finish, twice, with the standard hand size
        // restored between the two.
        while (match.CurrentAction == null)
        {
            yield return 0;
        }
        
        while (match.CurrentAction != null)
        {
            yield return 0;
        }

        match.HandSize = MatchPlayer.COMMON_CARD_HAND_SIZE;
        
        while (match.CurrentAction == null)
        {
            yield return 0;
        }
        
        while (match.CurrentAction != null)
        {
            yield return 0;
        }

        // One last AI defensive reply, and the half-time panel opens once it has run.
        match.AddActionToQueue(CreateAiDefensiveAction(aiPlayer));
        
        while (match.CurrentAction == null)
        {
            yield return 0;
        }
        
        while (match.CurrentAction != null)
        {
            yield return 0;
        }

        halfTimePanel.Open();
        // Replays get their own half-time message and skip-button text.
        halfTimeLabel.text = Localization.FixArabic(Localization.LocalizeKey(matchViewController.ReplayTutorial ? LocKey.TUTORIAL_REPLAY_GREAT : LocKey.TUTORIAL_GREAT));
        skipButtonLabel.text = Localization.FixArabic(Localization.LocalizeKey(matchViewController.ReplayTutorial ? LocKey.TUTORIAL_REPLAY_SKIP : LocKey.TUTORIAL_SKIP));
    }

    public void ButtonClick_KeepPlaying()
    {
        halfTimePanel.Close();
        Timing.RunCoroutine(_ContinuePlaying());
    }

    private IEnumerator<float> _ContinuePlaying()
    {
        ((PlayCardTool)matchViewController.tools[ToolType.PLAY_CARD]).AllowUpsideDown = true;
        
        // The local player finishes the current turn before the AI loop begins.
        while (match.GetActivePlayer().IsLocal())
        {
            yield return 0;
        }

        // Each pass waits until no action is running. On the AI's turn it queues an offensive
        // action if the AI holds the ball and a defensive one otherwise, then waits until that
        // action has fully executed. The trailing yield makes each pass last at least one frame.
        while (!match.ended)
        {
            while (match.CurrentAction != null)
            {
                yield return 0;
            }

            if (match.GetActivePlayer() == aiPlayer && !match.ended)
            {
                PlayTurnAction aiAction = match.PlayerWithBall == aiPlayer ? CreateAiOffensiveAction(aiPlayer) : CreateAiDefensiveAction(aiPlayer);
                match.AddActionToQueue(aiAction);

                while (!aiAction.FullyExecuted)
                {
                    yield return 0;
                }
            }
            
            yield return 0;
        }

        // Reached only when the match ends during free play, so skipped is false.
        EndTutorialMatch(false);
    }

    public void ButtonClick_Skip()
    {
        Skip();
    }

    private void Skip()
    {
        // Stops the scripted coroutine before ending the match.
        Timing.KillCoroutines(coroutineHandle);
        halfTimePanel.Close();
        EndTutorialMatch(true);
    }
    
    private void EndTutorialMatch(bool skipped)
    {
        UserInfo userInfo = Singleton<InformationController>.Instance.UserInfo;
        // Only a user who hadn't started the tutorial moves on to OPEN_PACK; any later step is
        // left as it is.
        if (userInfo.TutorialStep == TutorialStep.NOT_STARTED)
        {
            Singleton<InformationController>.Instance.UserInfo.TutorialStep = TutorialStep.OPEN_PACK;
        }
        
        AnalyticsManager.LogEvent("EndedTutorial", new Dictionary<string, object>{{ "Skipped", skipped }});
        
        // A replay ends with the user's own level and experience and zeros in the last two values.
        // Otherwise the match ends at level 1 with the experience needed to pass level 1.
        if (matchViewController.ReplayTutorial)
        {
            matchViewController.EndMatch(localPlayer.userId, false, userInfo.statsInfo.level.Value, userInfo.statsInfo.levelExperience.Value, 0, 0);
        }
        else
        {
            int playerLevel = 1;
            int expRequiredForTutorialWin = Singleton<InformationController>.Instance.GameData.GetUserExperienceRequirementToPass(playerLevel);
            matchViewController.EndMatch(localPlayer.userId, false, playerLevel, 0, expRequiredForTutorialWin, 0);
        }
    }

    private void Update()
    {
        // QA Debug tool
        if (Input.GetKeyDown(KeyCode.P) && matchViewController.Match != null && matchViewController.Match.IsTutorial)
        {
            // Pressing P during a tutorial match takes the same path as the skip button.
            Skip();
        }
    }

    private PlayTurnAction CreateAiDefensiveAction(MatchPlayer aiPlayer)
    {
        // Looks for the counter to the type of the last played card, with jokers resolved. If the
        // AI holds it, it plays it normally; if not, it plays a random card with the flag set to
        // true.
        PlayTurnAction lastAction = matchViewController.Match.GetLastAction();
        MatchCardInfo card = aiPlayer.GetCardOfTypeInHand(lastAction.GetPlayedCardTypeWithJoker().GetCounterCardType());
        if (card == null)
        {
            card = aiPlayer.GetRandomCardInHand();
            return Singleton<ActionFactory>.Instance.CreatePlayCardAction(aiPlayer, card.Id, true, -1, CardType.NONE, LuckOutcomeType.NONE);
        }

        return Singleton<ActionFactory>.Instance.CreatePlayCardAction(aiPlayer, card.Id, false, -1, CardType.NONE, LuckOutcomeType.NONE);
    }

    private PlayTurnAction CreateAiOffensiveAction(MatchPlayer aiPlayer)
    {
        // With a pending luck choice the AI sends card id -1 and the match's calculated luck
        // outcome instead of a card.
        if (aiPlayer.hasLuckChoice)
        {
            return Singleton<ActionFactory>.Instance.CreatePlayCardAction(aiPlayer, -1, false, -1, CardType.NONE, matchViewController.Match.CalculateLuck());
        }

        MatchCardInfo card = aiPlayer.GetRandomCardInHand();
        return Singleton<ActionFactory>.Instance.CreatePlayCardAction(aiPlayer, card.Id, false, -1, CardType.NONE, LuckOutcomeType.NONE);
    }

    /// <summary>
    /// Deals commonCards 0–3 into local slots 0–3 one at a time, waiting for each refill animation.
    /// The AI's first four cards are only marked as in hand, without animation.
    /// </summary>
    private IEnumerator<float> _GiveOutFirstSetOfCards(MatchPlayer localPlayer, MatchPlayer aiPlayer)
    {
        // first, local player's
        for (int i = 0; i < 4; ++i)
        {
            MatchCommonCardInfo cardInfo = localPlayer.commonCards[i];
            CardAnimator animator = matchViewController.GetCardItem(cardInfo.Id).GetComponent<CardAnimator>();
            cardInfo.CardState = MatchCardState.IN_HAND;
            cardInfo.Slot = i;
            animator.gameObject.SetActive(true);
            animator.AnimateRefill();
            
            while (animator.IsAnimating) // wait for the card to be done
            {
                yield return 0;
            }
        }

        // second, ai player's
        for (int i = 0; i < 4; ++i)
        {
            MatchCommonCardInfo cardInfo = aiPlayer.commonCards[i];
            cardInfo.CardState = MatchCardState.IN_HAND;
            cardInfo.Slot = i;
        }
    }

    /// <summary>
    /// Same as the first set but with commonCards 4–7 mapped to slots 0–3 (card 4 → slot 0, card 7
    /// → slot 3).
    /// </summary>
    private IEnumerator<float> _GiveOutSecondSetOfCards(MatchPlayer localPlayer, MatchPlayer aiPlayer)
    {
        // first, local player's
        for (int i = 4, slot = 0; i < 8; ++i, ++slot)
        {
            MatchCommonCardInfo cardInfo = localPlayer.commonCards[i];
            CardAnimator animator = matchViewController.GetCardItem(cardInfo.Id).GetComponent<CardAnimator>();

            cardInfo.CardState = MatchCardState.IN_HAND;
            cardInfo.Slot = slot;
            
            animator.gameObject.SetActive(true);
            animator.AnimateRefill();
            
            while (animator.IsAnimating) // wait for the card to be done
            {
                yield return 0;
            }
        }

        // second, ai player's
        for (int i = 4, slot = 0; i < 8; ++i, ++slot)
        {
            MatchCommonCardInfo cardInfo = aiPlayer.commonCards[i];
            cardInfo.CardState = MatchCardState.IN_HAND;
            cardInfo.Slot = slot;
        }
    }
}
