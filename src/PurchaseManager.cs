/*
 * Registers in-app products with Unity IAP from the game data and turns completed store purchases
 * into currency and kit rewards. Initialize adds a consumable product for each hard-currency entry
 * and for each kit present, using the enum name as product id and the Google Play id as store id.
 * OnInitialized keeps the controller so that Buy can start purchases. ProcessPurchase maps the
 * product id back to an enum, sends the receipt to Phantom.PurchaseService and returns Pending;
 * the store purchase is confirmed only from the service callback on an OK result. After an OK
 * result, listeners are notified and the reward is applied locally unless a listener calls
 * LocalRewardProcessed first.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;

public class PurchaseManager : Singleton<PurchaseManager>, IStoreListener
{
	public class OnHardCurrencyPurchaseResultEvent : UnityEvent<PurchaseEventArgs, PurchaseServiceResult> {}
	public class OnKitPurchaseResultEvent : UnityEvent<PurchaseEventArgs, PurchaseServiceResult> {}
	
    /// <summary>
    /// Set when a validated purchase still needs its reward granted. It is cleared either by
    /// LocalRewardProcessed from a listener during the result event, or by the fallback grant right
    /// after it.
    /// </summary>
    private bool localRewardPending = false;
    
    private readonly OnHardCurrencyPurchaseResultEvent OnHardCurrencyPurchaseResult = new OnHardCurrencyPurchaseResultEvent();
    private readonly OnKitPurchaseResultEvent OnKitPurchaseResult = new OnKitPurchaseResultEvent();

    public IStoreController StoreController { get; private set; }
    public IExtensionProvider StoreExtensionProvider { get; private set; }
    /// <summary>
    /// Stays false until OnInitialized runs; both Buy overloads return without doing anything while
    /// it is false.
    /// </summary>
    public bool Initialized { get; private set; }

    public void Initialize()
    {
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        // Product ids are the enum names, so ProcessPurchase can recover the enum type with
        // Enum.Parse.
        foreach (var hardIapData in Singleton<InformationController>.Instance.GameData.HardIapDatas)
        {
            builder.AddProduct(hardIapData.Key.ToString(), ProductType.Consumable, new IDs
            {
                {hardIapData.Value.GooglePlayStoreId, GooglePlay.Name}
            });
        }
        
        AddKitProduct(builder, Singleton<InformationController>.Instance.GameData.StarterKitIapData);
        AddKitProduct(builder, Singleton<InformationController>.Instance.GameData.ProKitIapData);

        // UnityPurchasing is only initialized if at least one product was added. Otherwise
        // Initialized stays false and every Buy call is ignored.
        if (builder.products.Count != 0)
        {
            UnityPurchasing.Initialize(this, builder);
        }
    }

    private void AddKitProduct(ConfigurationBuilder builder, KitIapData kit)
    {
        // A missing kit entry in the game data is skipped instead of registering a product for it.
        if (kit == null)
        {
            return;
        }
        
        builder.AddProduct(kit.Type.ToString(), ProductType.Consumable, new IDs
        {
            {kit.GooglePlayStoreId, GooglePlay.Name}
        });
    }

    public void RegisterHardCurrencyPurchaseResultListener(UnityAction<PurchaseEventArgs, PurchaseServiceResult> callback)
    {
        OnHardCurrencyPurchaseResult.AddListener(callback);
    }
    
    public void RegisterKitPurchaseResultListener(UnityAction<PurchaseEventArgs, PurchaseServiceResult> callback)
    {
        OnKitPurchaseResult.AddListener(callback);
    }
    
    public void RemoveHardCurrencyPurchaseResultListener(UnityAction<PurchaseEventArgs, PurchaseServiceResult> callback)
    {
        OnHardCurrencyPurchaseResult.RemoveListener(callback);
    }
    
    public void RemoveKitPurchaseResultListener(UnityAction<PurchaseEventArgs, PurchaseServiceResult> callback)
    {
        OnKitPurchaseResult.RemoveListener(callback);
    }

    public void Buy(HardCurrencyIapType productType)
    {
        if (!Initialized)
        {
            return;
        }
        
        // Looks the product up by the same enum-name id that Initialize registered.
        Product product = StoreController.products.WithID(productType.ToString());

        if (product != null && product.availableToPurchase)
        {
            Debug.Log("Buying " + productType + "...");
            StoreController.InitiatePurchase(product);
        }
        else
        {
            Debug.LogError("Product not found or not available for purchase");
        }
    }
    
    public void Buy(KitIapType productType)
    {
        if (!Initialized)
        {
            return;
        }
        
        Product product = StoreController.products.WithID(productType.ToString());

        if (product != null && product.availableToPurchase)
        {
            Debug.Log("Buying " + productType + "...");
            StoreController.InitiatePurchase(product);
        }
        else
        {
            Debug.LogError("Product not found or not available for purchase");
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized success");
        StoreController = controller;
        StoreExtensionProvider = extensions;
        Initialized = true;
    }
    
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("Failed to initialize Purchase Manager: " + error);
        Initialized = false;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEvent)
    {
        Debug.Log("TRY ProcessPurchase " + purchaseEvent.purchasedProduct.definition.id);
        // Hard-currency ids are tried first, then kit ids. An id matching neither reaches the
        // final Pending return without contacting the service.
        if (Enum.IsDefined(typeof(HardCurrencyIapType), purchaseEvent.purchasedProduct.definition.id))
        {
            HardCurrencyIapType iapType = (HardCurrencyIapType) Enum.Parse(typeof(HardCurrencyIapType), purchaseEvent.purchasedProduct.definition.id);
            // When this lookup yields null, the purchase is left pending and unconfirmed.
            HardCurrencyIapData iapData = Singleton<InformationController>.Instance.GameData.HardIapDatas[iapType];
            if (iapData == null)
            {
                Debug.LogError("Couldn't get IapData for " + iapType);
                return PurchaseProcessingResult.Pending;
            }
            
            // The store purchase is confirmed only inside this callback, after the service has
            // returned its result for the receipt.
            Phantom.PurchaseService.PurchaseStoreProduct(iapType, purchaseEvent.purchasedProduct.receipt, result =>
            {
                Debug.Log("PurchaseStoreProduct result=" + result);
                
                if (result == PurchaseServiceResult.OK)
                {
                    // Only confirm if the receipt was validated
                    ConfirmPendingPurchase(purchaseEvent.purchasedProduct);
                    
                    // The flag is raised before the event so a listener can call
                    // LocalRewardProcessed to take over granting. If none does, the block below
                    // adds HardCurrencyReward directly.
                    localRewardPending = true;
                }
                
                // Listeners receive every result, failures included, but only an OK result sets
                // the pending flag and grants anything.
                OnHardCurrencyPurchaseResult.Invoke(purchaseEvent, result);
                
                if (localRewardPending)
                {
                    Debug.Log("Nobody processed the reward! Processing from PurchaseManager");
                    Singleton<InformationController>.Instance.UserInfo.statsInfo.hardCurrency.Value += iapData.HardCurrencyReward;
                    localRewardPending = false;
                }
            });
        }
        else if (Enum.IsDefined(typeof(KitIapType), purchaseEvent.purchasedProduct.definition.id))
        {
            KitIapType iapType = (KitIapType) Enum.Parse(typeof(KitIapType), purchaseEvent.purchasedProduct.definition.id);
            KitIapData iapData = null;
            // Each kit type maps to its own kit data entry; any other kit type leaves iapData
            // null, and the purchase stays pending.
            switch (iapType)
            {
                case KitIapType.STARTER:
                    iapData = Singleton<InformationController>.Instance.GameData.StarterKitIapData;
                    break;
                case KitIapType.PRO:
                    iapData = Singleton<InformationController>.Instance.GameData.ProKitIapData;
                    break;
            }
            if (iapData == null)
            {
                Debug.LogError("Couldn't get IapData for " + iapType);
                return PurchaseProcessingResult.Pending;
            }
            
            Phantom.PurchaseService.PurchaseStoreProduct(iapType, purchaseEvent.purchasedProduct.receipt, result =>
            {
                Debug.Log("PurchaseStoreProduct result=" + result);
                
                if (result == PurchaseServiceResult.OK)
                {
                    // Only confirm if the receipt was validated
                    ConfirmPendingPurchase(purchaseEvent.purchasedProduct);
                    
                    localRewardPending = true;
                }
                
                OnKitPurchaseResult.Invoke(purchaseEvent, result);
                
                if (localRewardPending)
                {
                    Debug.Log("Nobody processed the reward! Processing from PurchaseManager");
                    var statsInfo = Singleton<InformationController>.Instance.UserInfo.statsInfo;
                    statsInfo.softCurrency.Value += iapData.SoftCurrency;
                    statsInfo.hardCurrency.Value += iapData.HardCurrency;
                    var serverTime = Singleton<InformationController>.Instance.GameData.GetCurrentServerTimeInMilliseconds();
                    // The fan boost extends from whichever is later, the current server time or
                    // the existing boost end. A boost ending one day from now plus DaysOfFanBoost
                    // 3 ends four days from now; an expired boost restarts at server time plus
                    // three days.
                    statsInfo.xpBoostEndTime.Value = (statsInfo.xpBoostEndTime.Value < serverTime ? serverTime : statsInfo.xpBoostEndTime.Value) + TimeUtils.HoursToMilliseconds(iapData.DaysOfFanBoost * 24);
                    // Kit pack rewards are appended to the user's rewards list.
                    statsInfo.rewards.AddRange(iapData.packRewardTypes);
                    localRewardPending = false;
                }
            });
        }

        // Will now wait for server validation to confirm a pending purchase, no matter what we return
        return PurchaseProcessingResult.Pending;
    }

    /// <summary>
    /// Called by a result listener to mark that it has granted the reward, which suppresses the
    /// fallback grant that follows the event.
    /// </summary>
    public void LocalRewardProcessed()
    {
        localRewardPending = false;
    }

    private void ConfirmPendingPurchase(Product product)
    {
        StoreController.ConfirmPendingPurchase(product);
    }
}
