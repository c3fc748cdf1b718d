// Stand-in for Unity IAP (UnityEngine.Purchasing) with a store that lists the configured products
// and answers every purchase as not paid (OnPurchaseFailed, UserCancelled). Only tests may set
// StandInStore.Paid, which makes purchases succeed with a Google Play style receipt.
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityStandIn;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Only Consumable exists here; Unity IAP also defines NonConsumable and Subscription.
    /// </summary>
    public enum ProductType
    {
        Consumable
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public enum PurchaseFailureReason
    {
        ExistingPurchasePending,
        UserCancelled
    }

    public enum InitializationFailureReason
    {
    }

    public interface IPurchasingModule
    {
    }

    public interface IExtensionProvider
    {
    }

    public interface IStoreListener
    {
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return instance;
        }
    }

    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> storeIds = new Dictionary<string, string>();

        // Maps each store name to the product id there.
        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores)
            {
                storeIds[store] = id;
            }
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return storeIds.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal string For(string store)
        {
            string id;
            return storeIds.TryGetValue(store, out id) ? id : null;
        }
    }

    public class ProductDefinition
    {
        /// <summary>
        /// The type argument is dropped, whereas Unity IAP's ProductDefinition keeps it in its type
        /// property.
        /// </summary>
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
        }

        public string id { get; private set; }
        public string storeSpecificId { get; private set; }

        public override bool Equals(object obj)
        {
            ProductDefinition other = obj as ProductDefinition;
            return other != null && other.id == id;
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            // Every product starts as purchasable here, whereas in Unity IAP the store's answer
            // decides this per product.
            availableToPurchase = true;
        }

        public ProductDefinition definition { get; private set; }
        public bool availableToPurchase { get; internal set; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        private readonly List<Product> products;

        internal ProductCollection(List<Product> products)
        {
            this.products = products;
        }

        public Product WithID(string id)
        {
            return products.Find(p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; private set; }
    }

    public class ConfigurationBuilder
    {
        private ConfigurationBuilder()
        {
            products = new HashSet<ProductDefinition>();
        }

        public HashSet<ProductDefinition> products { get; private set; }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        // The stand-in store is Google Play, so the product's store id is its Google Play id.
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            string storeId = storeIDs == null ? null : storeIDs.For(GooglePlay.Name);
            products.Add(new ProductDefinition(id, storeId ?? id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        // Answers on a later frame with OnInitialized, listing the configured products.
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            List<Product> products = new List<Product>();
            foreach (ProductDefinition definition in builder.products)
            {
                products.Add(new Product(definition));
            }
            StandInStore store = new StandInStore(listener, products);
            Debug.Log("[UnityPurchasing stand-in] initializing with " + products.Count + " products");
            // Initialization never fails here, whereas Unity IAP may call OnInitializeFailed
            // instead, a member this stub's IStoreListener does not have.
            Deferred.Run(() => listener.OnInitialized(store, store));
        }
    }

    // The stand-in store. Purchases are unpaid unless a test sets Paid.
    public sealed class StandInStore : IStoreController, IExtensionProvider
    {
        // Test-only switch: when true every purchase is paid and goes to ProcessPurchase with a receipt.
        // The game code must never set it.
        public static bool Paid;

        private readonly IStoreListener listener;
        private readonly List<Product> pending = new List<Product>();

        internal StandInStore(IStoreListener listener, List<Product> products)
        {
            this.listener = listener;
            this.products = new ProductCollection(products);
        }

        public ProductCollection products { get; private set; }

        public void InitiatePurchase(Product product)
        {
            if (product == null)
            {
                Debug.Log("[UnityPurchasing stand-in] unknown product");
                return;
            }
            if (pending.Contains(product))
            {
                Deferred.Run(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending));
                return;
            }
            if (!Paid)
            {
                Debug.Log("[UnityPurchasing stand-in] purchase of " + product.definition.id + " not paid");
                Deferred.Run(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled));
                return;
            }
            pending.Add(product);
            product.transactionID = "GPA.STANDIN-" + Guid.NewGuid().ToString("N");
            product.receipt = MakeReceipt(product);
            Debug.Log("[UnityPurchasing stand-in] purchase of " + product.definition.id + " paid, " + product.transactionID);
            Deferred.Run(() =>
            {
                if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete)
                {
                    pending.Remove(product);
                }
            });
        }

        public void ConfirmPendingPurchase(Product product)
        {
            if (product != null && pending.Remove(product))
            {
                Debug.Log("[UnityPurchasing stand-in] confirmed " + product.definition.id + ", " + product.transactionID);
            }
        }

        // A Unity IAP receipt as Google Play gives it: Store, TransactionID and a Payload holding
        // the purchase data ("json") and its signature.
        private static string MakeReceipt(Product product)
        {
            string purchaseData = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "orderId", product.transactionID },
                { "productId", product.definition.storeSpecificId },
                { "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
                { "purchaseState", 0 },
                { "purchaseToken", Guid.NewGuid().ToString("N") }
            });
            string payload = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "json", purchaseData },
                { "signature", "" }
            });
            return JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "Store", GooglePlay.Name },
                { "TransactionID", product.transactionID },
                { "Payload", payload }
            });
        }
    }
}

namespace UnityEngine.Purchasing.MiniJSON
{
    // Unity IAP's JSON helper (Json.Serialize/Deserialize). The game only imports the namespace,
    // so the class is here to make it exist; it has no members.
    public static class Json
    {
    }
}
