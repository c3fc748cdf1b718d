/*
 * Serializable snapshot of a match that Match.Load reads back: turn and ball holders as user ids,
 * round and result fields, per-player data keyed by userId, and the current play's actions.
 */
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Purchasing.MiniJSON;

namespace GALSAREN
{
    public class MatchData
    {
        public int nextActionId;
        public long currentPlayerId;
        public long playerWithBallId;
        public int roundTurn;
        public bool ended;
        public long winnerId;
        public bool loserDisconnected;
        public bool secondTime;
        public Dictionary<long, MatchPlayerData> players;
        public List<PlayTurnActionData> turnActions;
    }
}
