// Stand-in for the Xamarin.InAppBilling component and the store's billing service behind it,
// which can't be had here, with only the members that the app calls. It is always unpaid: every
// purchase screen ends with Result.Canceled, and nothing is owned unless a test's own call put it
// into Store.Owned. No key is made or checked. Not the component itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.InAppBilling
{
    public static class Utilities
    {
        public static class Security
        {
            // The parts joined in the given order.
            public static string Unify(string[] element, int[] order)
            {
                return string.Concat(order.Select(i => element[i]));
            }
        }
    }

    public static class ItemType
    {
        public const string Product = "inapp";
    }

    public class Product
    {
        public string ProductId { get; set; }
        public string Title { get; set; }
    }

    public class Purchase
    {
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
    }

    // The purchases the store holds as owned: only a test's own call may add one.
    internal static class Store
    {
        internal static readonly List<Purchase> Owned = new List<Purchase>();
    }

    public class InAppBillingServiceConnection
    {
        private readonly Activity activity;

        public InAppBillingServiceConnection(Activity activity, string publicKey)
        {
            this.activity = activity;
        }

        public event Action OnConnected;

        public InAppBillingHandler BillingHandler { get; private set; }

        public bool Connected { get; private set; }

        // As a bound service's callback, OnConnected comes later on the main thread.
        public void Connect()
        {
            MainThread.Post(() =>
            {
                BillingHandler = new InAppBillingHandler(activity);
                Connected = true;
                OnConnected?.Invoke();
            });
        }

        public void Disconnect()
        {
            Connected = false;
        }
    }

    public class InAppBillingHandler
    {
        private const int PurchaseRequestCode = 1001;
        private const int ResponseUserCanceled = 1;
        private const int ResponseItemNotOwned = 8;

        private readonly Activity activity;
        private string pendingProductId;

        internal InAppBillingHandler(Activity activity)
        {
            this.activity = activity;
        }

#pragma warning disable CS0067 // the stand-in's store never fails in these ways
        public event Action<int, Bundle> OnGetProductsError;
        public event Action<Bundle> OnInvalidOwnedItemsBundleReturned;
        public event Action<string> InAppBillingProcesingError;
#pragma warning restore CS0067
        public event Action<int, string> OnProductPurchasedError;
        public event Action<int, string> OnPurchaseConsumedError;

        public Task<IList<Product>> QueryInventoryAsync(IList<string> skuList, string itemType)
        {
            IList<Product> products = skuList.Select(sku => new Product { ProductId = sku, Title = sku }).ToList();
            return Task.FromResult(products);
        }

        // The store's purchase screen ends unpaid: the activity gets Result.Canceled later.
        public void BuyProduct(Product product)
        {
            pendingProductId = product.ProductId;
            MainThread.Post(() => activity.DeliverActivityResult(PurchaseRequestCode, Result.Canceled, null));
        }

        public void HandleActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == PurchaseRequestCode && pendingProductId != null)
            {
                string productId = pendingProductId;
                pendingProductId = null;
                OnProductPurchasedError?.Invoke(ResponseUserCanceled, productId);
            }
        }

        public IList<Purchase> GetPurchases(string itemType)
        {
            return new List<Purchase>(Store.Owned);
        }

        public bool ConsumePurchase(Purchase purchase)
        {
            if (Store.Owned.Remove(purchase))
            {
                return true;
            }
            OnPurchaseConsumedError?.Invoke(ResponseItemNotOwned, purchase.PurchaseToken);
            return false;
        }
    }
}
