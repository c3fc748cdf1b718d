using System;
using System.Collections.Generic;
using UnityEngine;
using WebSocketEvents;

/// <summary>
/// Puts the player in an arena's queue and follows the match the server makes from it.
/// JoinQueue's callback hears the whole way: MATCH_FOUND (MATCH_CREATED, with the match), then
/// MATCH_STARTED (with the match) or MATCH_FAILED_TO_START; DIDNT_JOIN_QUEUE if the server did
/// not take the player in, and NOT_IN_QUEUE_ANYMORE if the socket reconnected meanwhile (the
/// server forgets the queue of a lost socket). Once the queue is left or the match has started
/// or failed, it hears nothing more. PlayerReadyToStart's callback hears how the start ended:
/// MATCH_STARTED, MATCH_FAILED_TO_START, or CONNECTION_LOST (the queue's callback is then
/// dropped). LeaveQueue's callback hears NOT_IN_QUEUE_ANYMORE when the player is out of the
/// queue (CONNECTION_LOST if the request was lost: the player is out then too), and
/// CANT_LEAVE_QUEUE once a match has been found for the player.
/// </summary>
public class MatchmakingManager : Singleton<MatchmakingManager>
{
    private Action<MatchmakingResult, string, MatchInfo> queueCallback;
    private Action<MatchmakingResult> readyCallback;
    private WebSocketEventManager listenedManager;
    private readonly List<Action> deferredCallbacks = new List<Action>();

    /// <summary>
    /// True while a match made for the player waits to start (from MATCH_CREATED until
    /// MATCH_STARTED or MATCH_FAILED_TO_START).
    /// </summary>
    public bool MatchFound { get; private set; }

    private void Start()
    {
        ListenToSocket();
    }

    private void Update()
    {
        if (deferredCallbacks.Count == 0)
        {
            return;
        }

        Action[] callbacks = deferredCallbacks.ToArray();
        deferredCallbacks.Clear();
        foreach (Action callback in callbacks)
        {
            callback();
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        if (listenedManager != null)
        {
            listenedManager.OnMessageReceivedEvent.RemoveListener(OnMessageReceived);
        }
    }

    public void JoinQueue(ArenaType queue, Action<MatchmakingResult, string, MatchInfo> callback)
    {
        ListenToSocket();
        MatchFound = false;
        readyCallback = null;
        queueCallback = callback;

        new JoinQueueMessage(queue, response =>
        {
            if (!response.Successful && queueCallback == callback)
            {
                Debug.Log("Couldn't join queue " + queue + ": " + response.Code + " " + response.Message);
                queueCallback = null;
                // Without a socket this reply comes before JoinQueue returns; the caller hears
                // it on the next frame, when it has finished setting up.
                deferredCallbacks.Add(() => callback(MatchmakingResult.DIDNT_JOIN_QUEUE, null, null));
            }
        }).Send();
    }

    public void LeaveQueue(ArenaType queue, Action<MatchmakingResult> callback)
    {
        if (MatchFound)
        {
            callback(MatchmakingResult.CANT_LEAVE_QUEUE);
            return;
        }
        if (queueCallback == null)
        {
            callback(MatchmakingResult.NOT_IN_QUEUE_ANYMORE);
            return;
        }

        new LeaveQueueMessage(queue, response =>
        {
            if (response.Successful)
            {
                queueCallback = null;
                callback(MatchmakingResult.NOT_IN_QUEUE_ANYMORE);
            }
            else if (IsConnectionFailure(response) && !MatchFound)
            {
                queueCallback = null;
                callback(MatchmakingResult.CONNECTION_LOST);
            }
            else
            {
                callback(MatchmakingResult.CANT_LEAVE_QUEUE);
            }
        }).Send();
    }

    public void PlayerReadyToStart(Action<MatchmakingResult> callback)
    {
        readyCallback = callback;

        new ReadyForMatchMessage(response =>
        {
            if (response.Successful || readyCallback != callback)
            {
                // MATCH_STARTED or MATCH_FAILED_TO_START follows.
                return;
            }

            if (IsConnectionFailure(response))
            {
                queueCallback = null;
                readyCallback = null;
                MatchFound = false;
                callback(MatchmakingResult.CONNECTION_LOST);
            }
            else
            {
                FailToStart();
            }
        }).Send();
    }

    private void ListenToSocket()
    {
        if (listenedManager == null)
        {
            listenedManager = Singleton<WebSocketEventManager>.Instance;
            if (listenedManager != null)
            {
                listenedManager.OnMessageReceivedEvent.AddListener(OnMessageReceived);
            }
        }
    }

    private void OnMessageReceived(Message message)
    {
        if (message is InitialDataMessage)
        {
            // A new connection: whatever queue the player was in is gone.
            if (queueCallback != null && !MatchFound)
            {
                Action<MatchmakingResult, string, MatchInfo> callback = queueCallback;
                queueCallback = null;
                callback(MatchmakingResult.NOT_IN_QUEUE_ANYMORE, null, null);
            }
        }
        else if (message is MatchCreatedMessage)
        {
            MatchCreatedMessage created = (MatchCreatedMessage)message;
            if (queueCallback == null)
            {
                Debug.Log("Ignored MATCH_CREATED " + created.MatchId + ": not in a queue.");
                return;
            }

            MatchFound = true;
            queueCallback(MatchmakingResult.MATCH_FOUND, created.MatchId, created.MatchInfo);
        }
        else if (message is MatchStartedMessage)
        {
            MatchStartedMessage started = (MatchStartedMessage)message;
            if (queueCallback == null)
            {
                Debug.Log("Ignored MATCH_STARTED " + started.MatchId + ": no match was waiting to start.");
                return;
            }

            Action<MatchmakingResult, string, MatchInfo> callback = queueCallback;
            Action<MatchmakingResult> ready = readyCallback;
            queueCallback = null;
            readyCallback = null;
            MatchFound = false;

            callback(MatchmakingResult.MATCH_STARTED, started.MatchId, started.MatchInfo);
            if (ready != null)
            {
                ready(MatchmakingResult.MATCH_STARTED);
            }
        }
        else if (message is MatchFailedToStartMessage)
        {
            FailToStart();
        }
    }

    private void FailToStart()
    {
        Action<MatchmakingResult, string, MatchInfo> callback = queueCallback;
        Action<MatchmakingResult> ready = readyCallback;
        queueCallback = null;
        readyCallback = null;
        MatchFound = false;

        if (callback != null)
        {
            callback(MatchmakingResult.MATCH_FAILED_TO_START, null, null);
        }
        if (ready != null)
        {
            ready(MatchmakingResult.MATCH_FAILED_TO_START);
        }
    }

    private static bool IsConnectionFailure(ServerResponseMessage response)
    {
        return response.Code == 0 || response.Code == ServerResponseMessage.TIMEOUT_CODE || response.Code >= 500;
    }
}
