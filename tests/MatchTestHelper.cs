using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GALSAREN;
using MEC;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

/// <summary>
/// Builds a match in the MatchTest scene the way the four match test classes do, and plays actions
/// on it. p1 is the local player (the test user) and starts with the ball at stage 1; p2 is 1337.
/// </summary>
public class MatchTestHelper
{
    public Match match;
    public MatchPlayer p1;
    public MatchPlayer p2;

    /// <summary>
    /// Hands are written as "PASE:6 MANO": TYPE:POWER is a common card (the pair of that type,
    /// both powers equal), a bare TYPE is a special card. Unless spare is false, each hand gets one
    /// more GAMBETA/BARRIDA 1 card, so that no hand runs empty (an empty hand ends the round).
    /// </summary>
    public IEnumerator StartMatch(string hand1, string hand2, bool spare = true)
    {
        SceneManager.LoadScene("MatchTest");
        yield return null;
        Singleton<InformationController>.Instance.UserInfo = UserInfo.GetTestData();
        MatchViewController controller = Singleton<MatchViewController>.Instance;
        var ids = new MatchCardIdGenerator();
        var info = new MatchInfo
        {
            Players = new[]
            {
                Participant(ids, Singleton<InformationController>.Instance.UserInfo.accountInfo.userId, hand1, spare),
                Participant(ids, 1337, hand2, spare)
            }
        };
        info.InitialPlayer = info.Players[0].UserId;
        controller.Open("test", info, false, false);
        Timing.RunCoroutine(controller._StartMatch());
        match = controller.Match;
        while (!match.HasMatchStarted())
        {
            yield return null;
        }
        p1 = match.GetOffensivePlayer();
        p2 = match.GetDefensivePlayer();
    }

    static MatchParticipantInfo Participant(MatchCardIdGenerator ids, long userId, string hand, bool spare)
    {
        var info = new MatchParticipantInfo
        {
            Alias = "alias", PictureId = 0, UserId = userId,
            CommonCards = new List<MatchCommonCardInfo>(), SpecialCards = new List<MatchSpecialCardInfo>()
        };
        foreach (string token in (hand + (spare ? " GAMBETA:1" : "")).Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] parts = token.Split(':');
            var type = (CardType)Enum.Parse(typeof(CardType), parts[0]);
            if (parts.Length == 1)
            {
                info.SpecialCards.Add(new MatchSpecialCardInfo { Id = ids.GenerateId(), CardType = type });
                continue;
            }
            CardType offensive = type == CardType.JOKER || type.IsOffensive() ? type
                : new[] { CardType.PASE, CardType.GAMBETA, CardType.TIRO_AL_ARCO }.First(o => o.GetCounterCardType() == type);
            int power = int.Parse(parts[1]);
            info.CommonCards.Add(new MatchCommonCardInfo
            {
                Id = ids.GenerateId(), OffensiveCardType = offensive,
                DefensiveCardType = offensive == CardType.JOKER ? CardType.JOKER : offensive.GetCounterCardType(),
                OffensivePower = power, DefensivePower = power
            });
        }
        return info;
    }

    static MatchCardInfo Card(MatchPlayer player, CardType type, int power)
    {
        MatchCardInfo card = type.IsSpecial() ? player.GetCardOfTypeInHand(type) : player.GetCardOfTypeInHandWithValueEqualTo(type, power);
        Assert.IsNotNull(card, "no " + type + " " + power + " in hand");
        return card;
    }

    /// <summary>
    /// Plays a card (NONE: no card, as a luck choice or a declined quick-time answer), after checking
    /// that the play is one the player's tool would allow (CardTypeExtensions.CanBePlayed, no
    /// face-down card in quick time), and waits until the action has run.
    /// </summary>
    public IEnumerator Play(MatchPlayer who, CardType type, int power = 0, bool faceDown = false,
        CardType modifier = CardType.NONE, CardType joker = CardType.NONE, LuckOutcomeType luck = LuckOutcomeType.NONE)
    {
        Assert.AreSame(who, match.GetActivePlayer(), "not the active player");
        if (type == CardType.NONE)
        {
            Assert.IsTrue(match.InQuickTimeTurn() || who.hasLuckChoice, "no card is played only in quick time or as a luck choice");
        }
        else if (faceDown)
        {
            Assert.IsFalse(match.InQuickTimeTurn(), "no face-down card in quick time");
        }
        else
        {
            if (modifier != CardType.NONE)
            {
                Assert.IsTrue(modifier.CanBePlayed(match), modifier + " may not be played");
            }
            Assert.IsTrue(type.CanBePlayed(match, modifier), type + " may not be played");
            if (joker != CardType.NONE)
            {
                Assert.IsTrue(joker.CanBePlayed(match, modifier), "the joker may not be played as " + joker);
            }
        }
        int cardId = type == CardType.NONE ? -1 : Card(who, type, power).Id;
        int modifierId = modifier == CardType.NONE ? -1 : Card(who, modifier, 0).Id;
        PlayTurnAction action = Singleton<ActionFactory>.Instance.CreatePlayCardAction(who, cardId, faceDown, modifierId, joker, luck);
        match.AddActionToQueue(action);
        while (match.HasActions() && !action.FullyExecuted)
        {
            yield return null;
        }
    }

    /// <summary>Who has the ball, whose turn it is, the ball's stage, and whether a play is still open on the table.</summary>
    public void Expect(MatchPlayer ball, MatchPlayer active, int stage, bool playOpen = false)
    {
        Assert.AreSame(ball, match.PlayerWithBall, "ball owner");
        Assert.AreSame(active, match.GetActivePlayer(), "active player");
        Assert.AreEqual(stage, ball.BallStage, "ball stage");
        Assert.AreEqual(playOpen, match.HasLastAction(), "last action");
    }

    /// <summary>Whether the player's special card of this type has gone to the used deck.</summary>
    public static bool Used(MatchPlayer player, CardType special)
    {
        return player.specialCards.Any(c => c.CardType == special && c.CardState == MatchCardState.IN_USED_DECK);
    }

    public IEnumerator TearDown()
    {
        Singleton<MatchViewController>.Instance.Close();
        SceneManager.LoadScene("Empty");
        yield return null;
        Object.Destroy(Object.FindObjectOfType<DontDestroyOnLoad>().gameObject);
        yield return null;
    }
}
