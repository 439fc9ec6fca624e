// Stand-in for Unity IAP (UnityEngine.Purchasing): a billing service that answers unpaid. Initialize
// hands the listener, in the next frame, a store controller holding the products the builder was
// given. Each product's localized price is the one the game's store configuration sets for it
// (StreamingAssets/content/IAPScriptableObject.json lists products as "<id>:<price>:..."; empty for
// a product it does not list). InitiatePurchase answers OnPurchaseFailed with PaymentDeclined
// on the main thread in the next frame. Only tests call UnityPurchasing.PayNextPurchase: after it,
// the next purchase of that product is paid and goes to the listener's ProcessPurchase.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Only Consumable is defined here; Unity IAP also has NonConsumable and Subscription.
    /// </summary>
    public enum ProductType
    {
        Consumable
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined,
        UserCancelled
    }

    public enum InitializationFailureReason
    {
        NoProductsAvailable
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider
    {
    }

    public sealed class ProductDefinition
    {
        internal ProductDefinition(string id) { this.id = id; }

        public string id { get; }
        public string storeSpecificId => id;
    }

    public sealed class ProductMetadata
    {
        static Dictionary<string, string> prices;

        internal ProductMetadata(string id)
        {
            if (prices == null)
            {
                prices = new Dictionary<string, string>();
                var file = Path.Combine(Application.streamingAssetsPath, "content", "IAPScriptableObject.json");
                if (File.Exists(file))
                    using (var doc = JsonDocument.Parse(File.ReadAllText(file)))
                        foreach (var entry in Strings(doc.RootElement).Select(v => v.Split(':')).Where(v => v.Length > 1))
                            prices.TryAdd(entry[0], entry[1]);
            }
            localizedPriceString = prices.TryGetValue(id, out var price) ? price : "";
        }

        static IEnumerable<string> Strings(JsonElement e) =>
            e.ValueKind == JsonValueKind.String ? new[] { e.GetString() }
            : e.ValueKind == JsonValueKind.Array ? e.EnumerateArray().SelectMany(Strings)
            : e.ValueKind == JsonValueKind.Object ? e.EnumerateObject().SelectMany(p => Strings(p.Value))
            : Enumerable.Empty<string>();

        public string localizedPriceString { get; }
    }

    public sealed class Product
    {
        internal Product(string id)
        {
            definition = new ProductDefinition(id);
            metadata = new ProductMetadata(id);
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        /// <summary>
        /// Always true in this stub; Unity IAP reports false for products the store could not
        /// offer.
        /// </summary>
        public bool availableToPurchase => true;
        public string transactionID { get; internal set; } = "";
    }

    public sealed class ProductCollection
    {
        internal ProductCollection(Product[] all) { this.all = all; }

        public Product[] all { get; }
        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public sealed class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }

        public Product purchasedProduct { get; }
    }

    public sealed class StandardPurchasingModule
    {
        StandardPurchasingModule() { }

        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public sealed class ConfigurationBuilder
    {
        internal readonly List<string> productIds = new List<string>();

        ConfigurationBuilder() { }

        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();

        /// <summary>
        /// The product type is ignored here, while Unity IAP keeps it in the product's definition.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (!productIds.Contains(id)) productIds.Add(id);
            return this;
        }
    }

    public static class UnityPurchasing
    {
        static readonly HashSet<string> paidNext = new HashSet<string>();

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = builder.productIds.Select(id => new Product(id)).ToArray();
            PurchasingLoop.Later(() =>
            {
                if (products.Length == 0) listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                else listener.OnInitialized(new StoreController(listener, new ProductCollection(products)), new ExtensionProvider());
            });
        }

        /// <summary>For tests only: the next purchase of this product is paid.</summary>
        public static void PayNextPurchase(string productId) => paidNext.Add(productId);

        sealed class ExtensionProvider : IExtensionProvider
        {
        }

        sealed class StoreController : IStoreController
        {
            readonly IStoreListener listener;

            internal StoreController(IStoreListener listener, ProductCollection products)
            {
                this.listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; }

            public void InitiatePurchase(Product product)
            {
                bool paid = paidNext.Remove(product.definition.id);
                PurchasingLoop.Later(() =>
                {
                    if (!paid)
                    {
                        listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                        return;
                    }
                    product.transactionID = Guid.NewGuid().ToString("N");
                    // The listener's returned result is never read. PurchaseProcessingResult here
                    // has only Complete, whereas Unity IAP also has Pending, which holds the
                    // transaction until the game confirms it.
                    listener.ProcessPurchase(new PurchaseEventArgs(product));
                });
            }
        }
    }

    // The hidden object that answers the store's listener on the main thread in the next frame.
    internal sealed class PurchasingLoop : MonoBehaviour
    {
        static PurchasingLoop instance;
        static readonly Queue<Action> due = new Queue<Action>();

        internal static void Later(Action action)
        {
            due.Enqueue(action);
            if (instance != null) return;
            var go = new GameObject("[UnityPurchasing]");
            go.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(go);
            instance = go.AddComponent<PurchasingLoop>();
        }

        void Update()
        {
            for (int count = due.Count; count > 0; count--)
            {
                var action = due.Dequeue();
                Player.Safe(action);
            }
        }
    }
}
