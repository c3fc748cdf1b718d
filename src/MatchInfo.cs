using Newtonsoft.Json;

public class MatchInfo
{
    /// <summary>
    /// Used for deserialization.
    /// </summary>
    public MatchInfo() { }


    /// <summary>
    /// User id of the player who starts the match
    /// </summary>
    [JsonProperty("initialPlayer")]
    public long InitialPlayer { get; set; }

    /// <summary>
    /// Information about the players in this match
    /// </summary>
    [JsonProperty("players")]
    public MatchParticipantInfo[] Players { get; set; }

    #region Test data

    /// <summary>
    /// Gets a generic test data for testing the match controller
    /// </summary>
    public static MatchInfo GetTestData()
    {
        var result = new MatchInfo
        {
            Players = new MatchParticipantInfo[] {
                MatchParticipantInfo.GetTestData(1),
                MatchParticipantInfo.GetTestData(0)
            },
            InitialPlayer = 1
        };

        return result;
    }

    #endregion

    #region Tutorial test data

    public static MatchInfo CreateTutorialMatchInfo()
    {
        var cardIdGenerator = new MatchCardIdGenerator();
        var result = new MatchInfo {
            Players = new MatchParticipantInfo[] {
                MatchParticipantInfo.CreateTutorialHumanParticipantInfo(cardIdGenerator),
                MatchParticipantInfo.CreateTutorialAiParticipantInfo(cardIdGenerator)
            }
        };

        result.InitialPlayer = result.Players[0].UserId;

        return result;
    }

    #endregion

    #region Useful functions

    /// <summary>
    /// Returns true if there is a "bot" in the match, false if not
    /// </summary>
    public bool HasBot()
    {
        foreach (var participantInfo in Players)
        {
            if (participantInfo.IsBot())
            {
                return true;
            }
        }

        return false;
    }

    #endregion
}
