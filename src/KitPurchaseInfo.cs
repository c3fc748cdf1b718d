using Newtonsoft.Json;
using UnityEngine.Purchasing;

public class KitPurchaseInfo 
{
    public KitIapType kitIapType;
    public long purchaseDate;

    public void SetFromPurchaseEvent(PurchaseEventArgs purchaseEventArgs)
    {
        purchaseDate = purchaseEventArgs.purchasedProduct.receiptDate.GetMsFromUtcStartingPoint();
        kitIapType = IAPManager.GetKitIapTypeById(purchaseEventArgs.purchasedProduct.definition.id);
    }
}
