/// <summary>
/// Result of the server-side validation of a store purchase.
/// </summary>
public enum PurchaseServiceResult
{
    OK,
    FAILED,
    CONNECTION_FAILED
}
