using System.Collections.Generic;
using Newtonsoft.Json;

public class MatchParticipantInfo
{
    /// <summary>
    /// Used for deserialization.
    /// </summary>
    public MatchParticipantInfo() { }


    /// <summary>
    /// User id of this participant (negative for bots)
    /// </summary>
    [JsonProperty("userId")]
    public long UserId { get; set; }

    /// <summary>
    /// Alias of this participant for the current match
    /// </summary>
    [JsonProperty("alias")]
    public string Alias { get; set; }

    /// <summary>
    /// Avatar Id of this participant for the current match
    /// </summary>
    [JsonProperty("pictureId")]
    public int PictureId { get; set; }

    /// <summary>
    /// Type of arena selected for this participant
    /// </summary>
    [JsonProperty("arenaType")]
    public ArenaType ArenaType { get; set; }

    /// <summary>
    /// List of common cards (match cards) for this participant
    /// </summary>
    [JsonProperty("commonCards")]
    public List<MatchCommonCardInfo> CommonCards { get; set; }

    /// <summary>
    /// List of special cards (one use cards) for this participant
    /// </summary>
    [JsonProperty("specialCards")]
    public List<MatchSpecialCardInfo> SpecialCards { get; set; }

    #region Test data

    public static MatchParticipantInfo GetTestData(int num)
    {
        string alias = string.Empty;
        num %= 4;   // Up to 4 test players for now

        long userId = 1 + num;

        switch (num)
        {
            case 0:
                alias = "P1";
                break;
            case 1:
                alias = "P2";
                break;
            case 2:
                alias = "P3";
                break;
            case 3:
                alias = "P4";
                break;
        }

        var result = new MatchParticipantInfo
        {
            Alias = alias,
            PictureId = num,
            UserId = userId,
            ArenaType = ArenaType.ARENA1,
            CommonCards = MatchCommonCardInfo.GetPassTestData(),
            SpecialCards = MatchSpecialCardInfo.GetOtherTestData()
        };

        return result;
    }

    #endregion

    #region Useful functions

    /// <summary>
    /// Returns true if this is a "bot" participant
    /// </summary>
    public bool IsBot()
    {
        return UserId < 0;
    }

    #endregion

    #region Tutorial test data

    public static MatchParticipantInfo CreateTutorialAiParticipantInfo(MatchCardIdGenerator cardIdGenerator)
    {
        string alias = "Sr. Bot";

        var result = new MatchParticipantInfo
        {
            Alias = alias,
            PictureId = 0,
            UserId = -1,
            ArenaType = ArenaType.ARENA1,
            CommonCards = MatchCommonCardInfo.CreateTutorialAiCommonDeck(cardIdGenerator),
            SpecialCards = MatchSpecialCardInfo.CreateTutorialAiSpecialDeck(cardIdGenerator)
        };

        return result;
    }

    public static MatchParticipantInfo CreateTutorialHumanParticipantInfo(MatchCardIdGenerator cardIdGenerator)
    {
        var result = new MatchParticipantInfo
        {
            Alias = Singleton<InformationController>.Instance.UserInfo.accountInfo.alias.Value,
            PictureId = Singleton<InformationController>.Instance.UserInfo.accountInfo.pictureId.Value,
            UserId = Singleton<InformationController>.Instance.UserInfo.accountInfo.userId,
            ArenaType = ArenaType.ARENA1,
            CommonCards = MatchCommonCardInfo.CreateTutorialHumanCommonDeck(cardIdGenerator),
            SpecialCards = MatchSpecialCardInfo.CreateTutorialHumanSpecialDeck(cardIdGenerator)
        };

        return result;
    }

    #endregion
}
