/// <summary>
/// Hard currency products. The name is the store product id.
/// </summary>
public enum HardCurrencyIapType
{
    HARD_PACK_1,
    HARD_PACK_2,
    HARD_PACK_3
}
