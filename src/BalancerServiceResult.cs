/// <summary>
/// Result of asking the balancer for the services URL.
/// </summary>
public enum BalancerServiceResult
{
    OK,
    NO_SERVER_FOUND,
    CONNECTION_FAILED
}
