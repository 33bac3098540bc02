// Stand-in for Unity IAP (UnityEngine.Purchasing) and the store behind it: not a store. Products
// registered here cost nothing and no purchase ever succeeds, unless a test's own call sets
// StandInStore.ApprovePurchases (and StandInStore.Prices for their prices).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    /// <summary>
    /// What a test sets: whether purchases go through, and the prices the store shows.
    /// </summary>
    public static class StandInStore
    {
        public static bool ApprovePurchases;
        public static readonly Dictionary<string, decimal> Prices = new Dictionary<string, decimal>();
    }

    public interface IPurchasingModule { }
    public interface IExtensionProvider { }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() { return instance; }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
        public string id { get; private set; }
        public string storeSpecificId { get { return id; } }
        public ProductType type { get; private set; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(decimal price)
        {
            localizedPrice = price;
            localizedPriceString = price.ToString("0.00", CultureInfo.InvariantCulture);
        }
        public decimal localizedPrice { get; private set; }
        public string localizedPriceString { get; private set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition) { this.definition = definition; }
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata
        {
            get
            {
                decimal price;
                StandInStore.Prices.TryGetValue(definition.id, out price);
                return new ProductMetadata(price);
            }
        }
        /// <summary>
        /// Always true in this stub; in Unity IAP it reflects whether the store offers the product.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        private readonly Dictionary<string, Product> products = new Dictionary<string, Product>();
        internal ProductCollection(IEnumerable<ProductDefinition> definitions)
        {
            foreach (var definition in definitions)
                products[definition.id] = new Product(definition);
        }
        public Product WithID(string id)
        {
            Product product;
            return products.TryGetValue(id, out product) ? product : null;
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
        public Product purchasedProduct { get; private set; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();
        public static ConfigurationBuilder Instance(IPurchasingModule module) { return new ConfigurationBuilder(); }

        /// <summary>
        /// A product id added twice is kept once.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (!definitions.Exists(d => d.id == id))
                definitions.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            // Calls OnInitialized before Initialize returns and passes null for the extensions;
            // Unity IAP reports back later, once the store has answered, and passes an extension
            // provider.
            listener.OnInitialized(new StoreController(listener, new ProductCollection(builder.definitions)), null);
        }

        private class StoreController : IStoreController
        {
            private readonly IStoreListener listener;
            public StoreController(IStoreListener listener, ProductCollection products) { this.listener = listener; this.products = products; }
            public ProductCollection products { get; private set; }

            public void InitiatePurchase(Product product)
            {
                if (!StandInStore.ApprovePurchases)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                product.transactionID = Guid.NewGuid().ToString("N");
                // The result of ProcessPurchase is dropped here, so Pending acts as Complete; in
                // Unity IAP a Pending purchase stays open until it is confirmed.
                listener.ProcessPurchase(new PurchaseEventArgs(product));
            }
        }
    }
}
