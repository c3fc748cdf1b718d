/*
 * Base type for each message sent or received over the websocket. Json.NET writes its public
 * fields and the "type" property. ParseMessage reads incoming text once as a plain Message to
 * learn its type, then again as the matching subclass, which the caller can then cast to. Send
 * passes the object to the WebSocketEventManager singleton.
 */
namespace WebSocketEvents
{
    using System;
    using UnityEngine;

    /// <summary>
    /// Message recieved and send from server. 
    /// Use static method ParseMessage() to create an instance of a message.
    /// Instance can then be cast to its derived type. For example:
    /// 
    /// Message message = Message.ParseMessage(stringMessage);
    /// LoginResponseMessage loginResponse = (LoginResponseMessage) message;
    /// </summary>
    public class Message
    {
        public long messageId;
        public long lastReceivedMessageId;
        
        public Message() { }

        [Newtonsoft.Json.JsonProperty(PropertyName = "type")]
        public GameMessageType Type { get; protected set; }
        
        public string Serialized()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }

        public static Message ParseMessage(string stringMsg)
        {
            // This first pass keeps only the base fields, and its result is used solely to choose
            // the subclass.
            Message message = Newtonsoft.Json.JsonConvert.DeserializeObject<Message>(stringMsg);
            switch (message.Type)
            {
                case GameMessageType.PING:
                    // Each case rereads the whole text so the subclass's own fields are filled
                    // too.
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<PingMessage>(stringMsg);
                case GameMessageType.PONG:
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<PongMessage>(stringMsg);
                case GameMessageType.SERVER_RESPONSE:
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<ServerResponseMessage>(stringMsg);
                case GameMessageType.INITIAL_DATA:
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<InitialDataMessage>(stringMsg);
                case GameMessageType.MATCH_CREATED:
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<MatchCreatedMessage>(stringMsg);
                case GameMessageType.MATCH_STARTED:
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<MatchStartedMessage>(stringMsg);
                case GameMessageType.MATCH_ENDED:
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<MatchEndedMessage>(stringMsg);
                case GameMessageType.PLAY_TURN:
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<PlayTurnGameMessage>(stringMsg);
                case GameMessageType.RESYNC:
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<ResyncMessage>(stringMsg);
                case GameMessageType.NOT_IN_MATCH:
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<NotInMatchMessage>(stringMsg);
                case GameMessageType.MATCH_FAILED_TO_START: 
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<MatchFailedToStartMessage>(stringMsg);
                case GameMessageType.EMOTE:
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<EmoteMessage>(stringMsg);
                default:
                    // Types not listed here, such as JOIN_QUEUE or BUY_PACK, end up in this
                    // branch, so callers must handle a null result.
                    Debug.LogError("Unknown message type received: " + message.Type);
                    return null;
            }
        }

        /// <summary>
        /// ClientMessage hides this method with new. A ClientMessage called through a Message
        /// reference runs this version and skips its SentTime stamp.
        /// </summary>
        public void Send()
        {
            Singleton<WebSocketEventManager>.Instance.SendMessage(this);           
        }
    }
}
