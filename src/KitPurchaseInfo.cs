/*
 * Fills a kit purchase record from a store event, using the current epoch time and the kit type
 * parsed from the product id.
 */
using System;
using Newtonsoft.Json;
using UnityEngine.Purchasing;

public partial class KitPurchaseInfo 
{
    public void SetFromPurchaseEvent(PurchaseEventArgs purchaseEventArgs)
    {
        purchaseDate = TimeUtils.GetEpochTime();
        kitIapType = (KitIapType) Enum.Parse(typeof(KitIapType), purchaseEventArgs.purchasedProduct.definition.id);
    }
}
