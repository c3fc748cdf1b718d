/*
 * Runs a reconnecting WebSocket client as a per-frame state machine. Update connects when
 * disconnected and retries after a connect timeout. While connected, it drains queued server
 * messages, expires pending requests, sends pings and checks for a dead link. The socket's receive
 * callback parses and de-duplicates messages under a lock and only queues them, so all handling
 * and callbacks run on Update's thread. SendInternal numbers every outgoing message, and request
 * messages wait in a dictionary until a matching response or a five-second timeout. Logout or
 * quitting moves to an uninitialized state that stops the loop.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using WebSocketSharp;
using Debug = UnityEngine.Debug;
using ErrorEventArgs = WebSocketSharp.ErrorEventArgs;
using WebSocketEvents;

public class WebSocketEventManager : Singleton<WebSocketEventManager>
{
	public ConnectedEvent OnConnectedEvent = new ConnectedEvent();
	public MessageReceivedEvent OnMessageReceivedEvent = new MessageReceivedEvent();

	public TransitionObserver reconnectPanel;
	public TextMeshProUGUI   connectAttemptLabel;

	private const float CONNECT_TIMEOUT = 5f;

	private WebSocket socket;
	private ConnectState connectState;
	private float connectTime;
	private int connectAttempt;

	private string session;

	/// <summary>
	/// Highest positive id accepted from the server. Later ids at or below it are dropped, and the
	/// value is sent back on every outgoing message.
	/// </summary>
	private long lastReceivedMessageId;

	private const float MESSAGE_TIMEOUT_TIME = 5f;

	private readonly Dictionary<long, ClientMessage> messagesAwaitingResponse = new Dictionary<long, ClientMessage>();
	private readonly List<ClientMessage>             timedOutMessages         = new List<ClientMessage>();

	private long currentMessageId = 1;

	private readonly List<Message> messageQueue = new List<Message>();

	/// <summary>
	/// Guards messageQueue, session, lastReceivedMessageId and id numbering, which the socket's receive
	/// callback and Update both use.
	/// </summary>
	private readonly object lockObject = new object();

	private const float SEND_PING_INTERVAL = 3f;

	private const int   MAX_UNANSWERED_PINGS = 2;
	private       int   unansweredPings;
	private       float lastSendPingTime;

	private long        lastReceivedPongTime;
	private const float DISCONNECT_THRESHOLD = 180f;

	private void Start()
	{
		// This is a process-wide default, so every JsonConvert call writes enums as their names.
		JsonConvert.DefaultSettings = () =>
		{
			var settings = new JsonSerializerSettings();
			settings.Converters.Add(new StringEnumConverter());
			return settings;
		};

		Singleton<Phantom.PhantomManager>.Instance.OnLoggedOut.AddListener(Shutdown);
	}

	public void Initialize(string url)
	{
		Debug.Log("Initializing socket with url: " + url);

		socket = new WebSocket(url);
		socket.SetCookie(Phantom.PhantomManager.Instance.PhantomCookie);
		socket.OnOpen += OnOpen;
		socket.OnError += OnError;
		socket.OnMessage += OnWSMessageReceived;

		// DISCONNECTED makes the next Update start the first connect attempt.
		connectState = ConnectState.DISCONNECTED;
	}

	private void OnOpen(object o, EventArgs eventArgs)
	{
		Debug.Log("WS Connected");
		connectState = ConnectState.CONNECTED;

		unansweredPings      = 0;
		// Zero turns off the pong-age check in DetectDisconnection until the first pong arrives.
		lastReceivedPongTime = 0;

		reconnectPanel.Close();

		OnConnectedEvent.Invoke();
	}

	private void OnError(object o, ErrorEventArgs errorEventArgs)
	{
		Debug.LogError("WS Error. Msg: " + errorEventArgs.Message + " - Exception: " + errorEventArgs.Exception);
	}

	private void Shutdown()
	{
		Disconnect();
		// UNINITIALIZED matches no branch in Update, so no reconnect follows. Pending requests are
		// dropped without their callbacks being called.
		connectState = ConnectState.UNINITIALIZED;
		messagesAwaitingResponse.Clear();
	}

	private void Connect()
	{
		connectState  = ConnectState.CONNECTING;
		connectTime   = Time.time;
		connectAttempt++;

		connectAttemptLabel.text = Localization.FixArabic(
			string.Format(Localization.LocalizeKey(LocKey.ERROR_LOST_SOCKET_CONNECTION), connectAttempt));

		Debug.Log("Trying to connect... (" + connectAttempt + ")");

		socket.Connect();
	}

	private void Disconnect()
	{
		connectState = ConnectState.DISCONNECTED;

		if (socket != null && socket.ReadyState == WebSocketState.Open)
		{
			socket.Close();
		}
	}

	private void Update()
	{
		if (connectState == ConnectState.DISCONNECTED)
		{
			Connect();
		}
		else if (connectState == ConnectState.CONNECTING)
		{
			UpdateConnecting();
		}
		else if (connectState == ConnectState.CONNECTED)
		{
			UpdateConnected();
		}
	}

	private void UpdateConnecting()
	{
		// After five seconds without OnOpen, the state goes back to DISCONNECTED, so the next
		// frame retries and the attempt counter goes up.
		if (Time.time - connectTime > CONNECT_TIMEOUT)
		{
			Disconnect();
		}
	}

	private void UpdateConnected()
	{
		lock (lockObject)
		{
			foreach (Message message in messageQueue)
			{
				if (message is PingMessage)
				{
					OnPingMessage((PingMessage)message);
				}
				else if (message is PongMessage)
				{
					OnPongMessage((PongMessage)message);
				}
				else if (message is ServerResponseMessage)
				{
					OnServerResponseMessage((ServerResponseMessage)message);
				}
				else
				{
					OnMessageReceivedEvent.Invoke(message);
				}
			}

			messageQueue.Clear();
		}

		// Timed-out entries are gathered first and removed in a second loop, because removing from
		// a dictionary while enumerating it throws. Example: a request sent 5.2 s ago gets a
		// timeout response now, and a later real reply is ignored by OnServerResponseMessage.
		foreach (var kvp in messagesAwaitingResponse)
		{
			ClientMessage message = kvp.Value;

			if (new TimeSpan(DateTime.UtcNow.Ticks - message.SentTime.Ticks).TotalSeconds > MESSAGE_TIMEOUT_TIME)
			{
				timedOutMessages.Add(message);
			}
		}
		foreach (ClientMessage message in timedOutMessages)
		{
			if (message.Callback != null)
			{
				message.Callback(ServerResponseMessage.CreateTimeoutMessage(message.messageId));
			}

			messagesAwaitingResponse.Remove(message.messageId);
		}
		timedOutMessages.Clear();

		if (Time.time - lastSendPingTime > SEND_PING_INTERVAL)
		{
			lastSendPingTime = Time.time;
			SendPing();
		}

		if (DetectDisconnection())
		{
			Debug.Log("Connection timeout");
			Reconnect();
		}

		// Closing here leaves connectState at CONNECTED, so recovery comes from the
		// unanswered-ping check.
		if (Input.GetKeyDown(KeyCode.K))
		{
			Debug.Log("Closed socket");
			socket.Close();
		}
	}

	private void OnApplicationQuit()
	{
		Shutdown();
	}

	public void SendMessage(Message message)
	{
		if (socket == null || socket.ReadyState != WebSocketState.Open)
		{
			ClientMessage clientMessage = message as ClientMessage;

			if (clientMessage != null && clientMessage.Callback != null)
			{
				// Callers get the same timeout response they would get after the five-second wait.
				clientMessage.Callback(ServerResponseMessage.CreateTimeoutMessage(clientMessage.messageId));
			}

			Debug.LogError("Can't send message because socket is not connected!");
			return;
		}

		// Keyed by currentMessageId, the same number SendInternal stamps on the message, so the
		// server's RequestMessageId can find it.
		if (message is ClientMessage)
			messagesAwaitingResponse.Add(currentMessageId, (ClientMessage)message);

		SendInternal(message);
	}

	private void SendInternal(Message message)
	{
		lock (lockObject)
		{
			message.messageId             = currentMessageId;
			message.lastReceivedMessageId = lastReceivedMessageId;

			try
			{
				socket.Send(message.Serialized());
			}
			catch (Exception exception)
			{
				Debug.LogError(exception);
			}

			// Incremented even when Send throws, so ids are never reused. Pings and pongs also
			// take ids.
			currentMessageId++;
		}
	}

	private void OnPingMessage(PingMessage message)
	{
		SendInternal(new PongMessage());
	}

	private void OnPongMessage(PongMessage message)
	{
		unansweredPings      = 0;
		lastReceivedPongTime = TimeUtils.GetEpochTime();
	}

	private void OnServerResponseMessage(ServerResponseMessage message)
	{
		ClientMessage pendingRequest;
		// Responses whose request already timed out or was already answered find no entry and are
		// ignored.
		if (messagesAwaitingResponse.TryGetValue(message.RequestMessageId, out pendingRequest))
		{
			if (pendingRequest.Callback != null)
			{
				pendingRequest.Callback(message);
			}

			messagesAwaitingResponse.Remove(message.RequestMessageId);
		}
	}

	private void OnInitialDataMessage(InitialDataMessage message)
	{
		if (session != message.Session)
		{
			// A different session restarts the server's numbering, so its next positive id is
			// accepted.
			lastReceivedMessageId = 0;
		}

		session = message.Session;
	}

	private void OnWSMessageReceived(object sender, MessageEventArgs args)
	{
		if (args.IsText)
		{
			Message message = Message.ParseMessage(args.Data);
			if (message == null)
			{
				Debug.LogError("Couldn't parse message received by WS.");
				Fabric.Crashlytics.Crashlytics.Log("Couldn't parse message received by WS.");
				return;
			}

			lock (lockObject)
			{
				// A new session's INITIAL_DATA restarts the numbering before its own id is checked.
				if (message is InitialDataMessage)
				{
					OnInitialDataMessage((InitialDataMessage)message);
				}

				// Messages with id 0 or below skip the ordering check. Example: with last id 7,
				// ids 5 and 7 are dropped, while 8 is queued and becomes the new last id.
				if (message.messageId > 0)
				{
					if (message.messageId <= lastReceivedMessageId)
					{
						Debug.Log("Received deprecated message: " + message.messageId + " last: " + lastReceivedMessageId);
						Fabric.Crashlytics.Crashlytics.Log("Received deprecated message: " + message.messageId + " last: " + lastReceivedMessageId);
						return;
					}

					lastReceivedMessageId = message.messageId;
				}

				messageQueue.Add(message);
			}
		}
		else
		{
			Debug.LogError("Received non-text data from WS!");
			Fabric.Crashlytics.Crashlytics.Log("Received non-text data from WS!");
		}
	}

	private void SendPing()
	{
		SendInternal(new PingMessage());
		unansweredPings++;
	}

	private void Reconnect()
	{
		Disconnect();

		// The counter restarts at zero. Disconnect set DISCONNECTED, so Connect runs on the next
		// frame and shows attempt 1.
		connectAttempt = 0;
		reconnectPanel.Open();

		connectAttemptLabel.text = Localization.FixArabic(string.Format(Localization.LocalizeKey(LocKey.ERROR_LOST_SOCKET_CONNECTION), 0));
	}

	private bool DetectDisconnection()
	{
		// The pong age is compared in milliseconds against 180 s. Pings go out every 3 s and only
		// a pong resets the count. So the third ping sent since the last pong makes the count 3
		// and triggers a reconnect.
		return (lastReceivedPongTime > 0 && (TimeUtils.GetEpochTime() - lastReceivedPongTime) > DISCONNECT_THRESHOLD * 1000) ||
		       unansweredPings > MAX_UNANSWERED_PINGS;
	}
}
