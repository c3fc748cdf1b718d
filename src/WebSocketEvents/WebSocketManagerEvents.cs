/*
 * UnityEvent types for a socket connect and for a received Message.
 */
namespace WebSocketEvents
{
    using UnityEngine;
    using UnityEngine.Events;
    using WebSocketSharp;

    public class ConnectedEvent : UnityEvent { }
    public class MessageReceivedEvent : UnityEvent<Message> { }
}
