/*
 * Match HUD for both players, showing scores, hand counts, red-card marks, whose turn it is, the
 * offensive player's ball-stage track and emote bubbles. Open binds the match and the player
 * pictures, and UpdateInfo then refreshes everything from the match. The ball track is redrawn
 * only when the offensive player or its stage changed since the last refresh. Emotes go into a
 * queue that holds at most one entry per user. ShowNextEmote plays them one at a time and calls
 * itself again from each close animation until the queue is empty, and emoteRunning keeps a second
 * chain from starting.
 */
using GALSAREN;
using MEC;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScoreViewController : MonoBehaviour
{
    /// <summary>
    /// Seconds an emote stays fully visible between its open and close animations.
    /// </summary>
    private const float EMOTE_DURATION = 1.0f;

    public TransitionObserver panel;

    [Header("Local Player")]
    public TextMeshProUGUI localPlayerScore;
    public Image localPlayerIcon;
    public TransitionObserver localPlayerIconTransition;
    public TextMeshProUGUI localPlayerCardCount;
    public TransitionObserver localPlayerRedCard;
    public TransitionObserver localPlayerIconFadeTransition;
    public TransitionObserver localEmoteImageAnimation;
    public Image localEmoteImage;
    public TransitionObserver localEmoteTextAnimation;
    public TextMeshProUGUI localEmoteText;

    [Header("Enemy Player")]
    public TextMeshProUGUI enemyPlayerScore;
    public Image enemyPlayerIcon;
    public TransitionObserver enemyPlayerIconTransition;
    public TextMeshProUGUI enemyPlayerCardCount;
    public TransitionObserver enemyPlayerRedCard;
    public TransitionObserver enemyPlayerIconFadeTransition;
    public TransitionObserver enemyEmoteImageAnimation;
    public Image enemyEmoteImage;
    public TransitionObserver enemyEmoteTextAnimation;
    public TextMeshProUGUI enemyEmoteText;

    [Header("Ball")]
    public TransitionObserver localBallStagesContainer;
    public TransitionObserver remoteBallStagesContainer;
    public BallStageItem[] localBallStages;
    public BallStageItem[] remoteBallStages;

    [Header("Field")]
    public TransitionObserver localFieldBallStagesContainer;
    public TransitionObserver remoteFieldBallStagesContainer;
    public BallStageItem[] localFieldBallStages;
    public BallStageItem[] remoteFieldBallStages;

    private Match match;
    
    /// <summary>
    /// Remembered from the last UpdateBallStage, so the track animates only on a change.
    /// </summary>
    private MatchPlayer lastOffensivePlayer;
    private int lastBallStage;

    /// <summary>
    /// True from the moment ShowNextEmote takes an entry until it finds the queue empty; ShowEmote
    /// starts a chain only while this is false.
    /// </summary>
    private bool emoteRunning;
    /// <summary>
    /// Pending emotes in arrival order, with at most one entry per userId.
    /// </summary>
    private List<QueuedEmote> emoteQueue = new List<QueuedEmote>();
    
    public void Open(Match match)
    {
        this.match = match;
        
        panel.Open();
        
        MatchPlayer player = match.GetLocalPlayer();
        localPlayerIcon.sprite = ResourcesController.Instance.GetSprite("Picture_" + player.pictureId);
        // The picture starts visible, because image emotes fade it out while they play.
        localPlayerIconFadeTransition.ImmediateTransit(TransitionState.OPEN);
        
        player = match.GetEnemyPlayer();
        enemyPlayerIcon.sprite = ResourcesController.Instance.GetSprite("Picture_" + player.pictureId);
        enemyPlayerIconFadeTransition.ImmediateTransit(TransitionState.OPEN);
    }

    public void Close()
    {
        panel.Close();
    }

    public void UpdateInfo()
    {
        MatchPlayer player = match.GetLocalPlayer();
        localPlayerScore.text = player.score.ToString();
        localPlayerCardCount.text = player.GetCardsInHand().Count.ToString();
        localPlayerRedCard.Switch(player.RedCard);
        
        player = match.GetEnemyPlayer();
        enemyPlayerScore.text = player.score.ToString();
        enemyPlayerCardCount.text = player.GetCardsInHand().Count.ToString();
        enemyPlayerRedCard.Switch(player.RedCard);
        
        // The active player's icon transition opens and the other one closes, which marks whose
        // turn it is.
        if (match.GetActivePlayer() == match.GetLocalPlayer())
        {
            localPlayerIconTransition.Open();
            enemyPlayerIconTransition.Close();
        }
        else
        {
            localPlayerIconTransition.Close();
            enemyPlayerIconTransition.Open();
        }

        UpdateBallStage();
    }

    private void UpdateBallStage()
    {
        MatchPlayer player = match.GetOffensivePlayer();

        // An unchanged player and stage returns early, so the transitions don't replay on every
        // UpdateInfo.
        if (lastOffensivePlayer == player && lastBallStage == player.BallStage)
        {
            return;
        }
        
        // Only the offensive side's track is shown, in both the HUD copy and the field copy.
        if (player.IsLocal())
        {
            localBallStagesContainer.Open();
            remoteBallStagesContainer.Close();
            localFieldBallStagesContainer.Open();
            remoteFieldBallStagesContainer.Close();
            // Stages before the current one are marked as passed: stage 3 lights indices 0 and 1,
            // and index 2 lights through the transition callback below. Each array needs at least
            // four items.
            for (int i = 0; i < 4; i++)
            {
                localBallStages[i].passedSprite.SetActive(i < player.BallStage - 1);
                localFieldBallStages[i].passedSprite.SetActive(i < player.BallStage - 1);
            }
            // At stage 1 index 0 snaps open and lit at once instead of animating.
            if (player.BallStage == 1)
            {
                localBallStages[0].transition.ImmediateTransit(TransitionState.OPEN);
                localBallStages[0].passedSprite.SetActive(true);
                localFieldBallStages[0].transition.ImmediateTransit(TransitionState.OPEN);
                localFieldBallStages[0].passedSprite.SetActive(true);
            }
            else
            {
                // Later stages animate the current index open and light it when the transition
                // ends. Stage 2 → index 1; a stage of 0 or below, or 5 and above, is reported to
                // Crashlytics instead of being indexed.
                int index = player.BallStage - 1;
                if (index >= 0 && index < 4)
                {
                    localBallStages[index].transition.Open(() => localBallStages[ index ].passedSprite.SetActive(true));
                    localFieldBallStages[index].transition.Open(() => localFieldBallStages[ index ].passedSprite.SetActive(true));
                }
                else{
                    Fabric.Crashlytics.Crashlytics.RecordCustomException("Index out of range", "index is not between 0 and 4. Ball stage = " + player.BallStage,"ScoreViewController::UpdateBallStage" );
                }
            }
        }
        else
        {
            // Mirror of the local branch for a remote offensive player.
            localBallStagesContainer.Close();
            remoteBallStagesContainer.Open();
            localFieldBallStagesContainer.Close();
            remoteFieldBallStagesContainer.Open();
            for (int i = 0; i < 4; i++)
            {
                remoteBallStages[i].passedSprite.SetActive(i < player.BallStage - 1);
                remoteFieldBallStages[i].passedSprite.SetActive(i < player.BallStage - 1);
            }
            if (player.BallStage == 1)
            {
                remoteBallStages[0].transition.ImmediateTransit(TransitionState.OPEN);
                remoteBallStages[0].passedSprite.SetActive(true);
                remoteFieldBallStages[0].transition.ImmediateTransit(TransitionState.OPEN);
                remoteFieldBallStages[0].passedSprite.SetActive(true);
            }
            else
            {
                int index = player.BallStage - 1;
                if (index >= 0 && index < 4)
                {
                    remoteBallStages[index].transition.Open(() => remoteBallStages[ index ].passedSprite.SetActive(true));
                    remoteFieldBallStages[index].transition.Open(() => remoteFieldBallStages[ index ].passedSprite.SetActive(true));
                }
                else{
                    Fabric.Crashlytics.Crashlytics.RecordCustomException("Index out of range", "index is not between 0 and 4. Ball stage = " + player.BallStage,"ScoreViewController::UpdateBallStage" );
                }
            }
        }

        // Saved only after the redraw, so the early-return check compares against what was
        // actually shown.
        lastOffensivePlayer = player;
        lastBallStage = player.BallStage;
    }

    public void ShowEmote(long userId, EmoteType emoteType)
    {
        // If the user already has an emote queued it is swapped for the new one in place, so
        // repeated sends show only the latest.
        bool found = false;
        foreach (QueuedEmote queuedEmote in emoteQueue)
        {
            if (queuedEmote.userId == userId)
            {
                queuedEmote.emoteType = emoteType;
                found = true;
                break;
            }
        }
        
        if (!found)
        {
            QueuedEmote newEmote = new QueuedEmote();
            newEmote.userId = userId;
            newEmote.emoteType = emoteType;
            emoteQueue.Add(newEmote);
        }

        // A running chain picks up the new entry when its current emote closes, so a new chain
        // starts only when none is running.
        if (!emoteRunning)
        {
            ShowNextEmote();
        }
    }
    
    public void BotEmoteHook(MatchPlayer player, EmoteType emoteType, bool longDelay = false)
    {
        // Only players whose userId is zero or below get through this hook.
        if (player.userId > 0)
        {
            return;
        }

        // Random.value lies in [0, 1], so with AiEmoteProbability 0.3 about 30% of calls go on to
        // emote.
        if (Random.value >= Singleton<InformationController>.Instance.GameData.AiEmoteProbability)
        {
            return;
        }

        // The delay is 2–5 seconds with longDelay and 1–2 seconds otherwise. The delayed call goes
        // through ShowEmote, so it joins the same queue.
        if (longDelay)
        {
            Timing.CallDelayed(Random.Range(2f, 5f), () => ShowEmote(player.userId, emoteType));
        }
        else
        {
            Timing.CallDelayed(Random.Range(1f, 2f), () => ShowEmote(player.userId, emoteType));
        }
    }

    private void ShowNextEmote()
    {
        // End of the chain; clearing the flag lets the next ShowEmote start a new run.
        if (emoteQueue.Count == 0)
        {
            emoteRunning = false;
            return;
        }
        
        // First in, first out: the oldest pending emote plays next.
        QueuedEmote emote = emoteQueue[0];
        emoteQueue.RemoveAt(0);
        
        emoteRunning = true;
        
        // The player is looked up through MatchViewController's match, not the match field set in
        // Open.
        MatchPlayer player = Singleton<MatchViewController>.Instance.Match.GetPlayer(emote.userId);
        if (player.IsLocal())
        {
            // An image emote fades the picture out and shows the emote sprite. EMOTE_DURATION
            // after the open animation it fades the picture back in and closes, and the chain
            // continues from the close callback.
            if (emote.emoteType.IsImageEmote())
            {
                int pictureId = player.pictureId;
                localPlayerIconFadeTransition.Close();
                localEmoteImage.sprite = emote.emoteType.GetSprite(pictureId);
                localEmoteImageAnimation.Open(() => Timing.CallDelayed(EMOTE_DURATION, () =>
                {
                    localPlayerIconFadeTransition.Open();
                    localEmoteImageAnimation.Close(ShowNextEmote);
                }));
            }
            else
            {
                // A text emote plays the bubble sound once the bubble has opened, then closes
                // after EMOTE_DURATION and continues the chain.
                localEmoteText.text = Localization.LocalizeKey(emote.emoteType.GetLocKey());
                localEmoteTextAnimation.Open(() =>
                {
                    Singleton<SoundController>.Instance.PlayClip(SFX.EMOTE_BUBBLE);
                    Timing.CallDelayed(EMOTE_DURATION, () =>
                    {
                        localEmoteTextAnimation.Close(ShowNextEmote);
                    });
                });
            }
        }
        else
        {
            // Same sequences on the enemy side.
            if (emote.emoteType.IsImageEmote())
            {
                int pictureId = player.pictureId;
                enemyPlayerIconFadeTransition.Close();
                enemyEmoteImage.sprite = emote.emoteType.GetSprite(pictureId);
                enemyEmoteImageAnimation.Open(() => Timing.CallDelayed(EMOTE_DURATION, () =>
                {
                    enemyPlayerIconFadeTransition.Open();
                    enemyEmoteImageAnimation.Close(ShowNextEmote);
                }));
            }
            else
            {
                enemyEmoteText.text = Localization.LocalizeKey(emote.emoteType.GetLocKey());
                enemyEmoteTextAnimation.Open(() =>
                {
                    Singleton<SoundController>.Instance.PlayClip(SFX.EMOTE_BUBBLE);
                    Timing.CallDelayed(EMOTE_DURATION, () =>
                    {
                        enemyEmoteTextAnimation.Close(ShowNextEmote);
                    });
                });
            }
        }
    }
}
