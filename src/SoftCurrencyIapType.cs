/// <summary>
/// Soft currency (coin) packs bought with hard currency.
/// </summary>
public enum SoftCurrencyIapType
{
    SOFT_PACK_1
}
