/// <summary>
/// Kit products. The name is the store product id.
/// </summary>
public enum KitIapType
{
    STARTER,
    PRO
}
