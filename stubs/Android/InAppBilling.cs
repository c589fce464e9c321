// Stands in for the in-app billing plugin (Plugin.InAppBilling): supported, it connects, and a purchase opens
// the store's purchase screen, which the device leaves unpaid: PurchaseAsync answers no purchase.
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Plugin.InAppBilling.Abstractions;

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        /// <summary>
        /// A test may say that the device has no billing.
        /// </summary>
        public static bool IsSupported { get; set; } = true;

        public static InAppBillingImplementation Current { get; } = new InAppBillingImplementation();
    }

    public class InAppBillingImplementation
    {
        const int PurchaseRequestCode = 1001;

        TaskCompletionSource<InAppBillingPurchase> purchase;

        public Task<bool> ConnectAsync()
        {
            return Task.FromResult(true);
        }

        public Task DisconnectAsync()
        {
            return Task.CompletedTask;
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string verifyPurchase)
        {
            purchase = new TaskCompletionSource<InAppBillingPurchase>();
            var intent = new Intent("com.android.vending.billing.PURCHASE").PutExtra("productId", productId);
            Device.Activity.StartActivityForResult(intent, PurchaseRequestCode);
            return purchase.Task;
        }

        /// <summary>
        /// The purchase screen's answer: it came back unpaid, so there is no purchase.
        /// </summary>
        public static void HandleActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == PurchaseRequestCode)
                CrossInAppBilling.Current.purchase?.TrySetResult(null);
        }
    }
}

namespace Plugin.InAppBilling.Abstractions
{
    public enum ItemType
    {
        InAppPurchase
    }

    public enum PurchaseState
    {
    }

    public class InAppBillingPurchase
    {
        public string Id { get; }

        public string PurchaseToken { get; }

        public PurchaseState State { get; }
    }
}
