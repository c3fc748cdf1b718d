/// <summary>
/// State of the game socket.
/// </summary>
public enum ConnectState
{
    UNINITIALIZED,
    DISCONNECTED,
    CONNECTING,
    CONNECTED
}
