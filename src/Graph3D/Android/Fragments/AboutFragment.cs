/*
 * Builds the About screen and wires its three buttons: one opens the app's store page, one
 * composes a feedback email and one offers a donation. The donation dialog starts one of two
 * in-app purchases through the billing plugin, and MainActivity forwards the plugin's activity
 * result through OnActivityResult. Failures in the store-page and purchase flows are caught and
 * ignored.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Microsoft.Phone.Tasks;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;

namespace Graph3D.Android.Fragments
{
    public class AboutFragment : Fragment
    {
        /// <summary>
        /// Product identifiers that the two donation dialog buttons pass to PurchaseAsync.
        /// </summary>
        const string INAPP_PURCHASEMENT_CAPPUCCINO = "com.RalriTo.VisualMATH4DLite.cappuccino";
        const string INAPP_PURCHASEMENT_COFFEE = "com.RalriTo.VisualMATH4DLite.coffee";

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.About, container, false);

            var cmdFeedback = view.FindViewById<Button>(Resource.Id.cmdFeedback);
            cmdFeedback.Click += (a, b) => Feedback();

            var cmdReview = view.FindViewById<Button>(Resource.Id.cmdReview);
            cmdReview.Click += (a, b) => Review();

            var cmdDonate = view.FindViewById<Button>(Resource.Id.cmdDonate);
            cmdDonate.Click += (a, b) => Donate();

            return view;
        }

        /// <summary>
        /// Opens the app's store details page; any exception thrown while opening it is swallowed,
        /// so the button then does nothing.
        /// </summary>
        void Review()
        {
            try
            {
                var marketplaceReviewTask = new MarketplaceDetailTask();

                marketplaceReviewTask.ContentIdentifier = "com.RalriTo.VisualMATH4DLite";
                marketplaceReviewTask.ContentType = MarketplaceContentType.Applications;
                marketplaceReviewTask.Show();
            }
            catch { }
        }

        void Feedback()
        {
            var task = new EmailComposeTask();

            task.To = "info@solranex.de";
            task.Subject = "Visual Math 4D Lite";
            task.Body = "... very nice App ;)";
            task.Show();
        }

        void Donate()
        {
            var builder = new AlertDialog.Builder(this.Activity);
            builder.SetTitle("Donate");
            builder.SetMessage("If you like this app, then you can buy me a coffee. I'd like that.");
            // The lambda discards the Task returned by Donate(string), so the purchase runs
            // without being awaited while the dialog closes.
            builder.SetPositiveButton("Cappuccino", (s, e) => Donate(INAPP_PURCHASEMENT_CAPPUCCINO));
            builder.SetNeutralButton("Coffee", (s, e) => Donate(INAPP_PURCHASEMENT_COFFEE));
            builder.SetNegativeButton("Cancel", (senderAlert, args) => { return; });

            AlertDialog dialog = builder.Create();
            dialog.Show();
        }

        /// <summary>
        /// Connects, buys, then disconnects in finally. The finally block also runs on the early
        /// returns, when billing is unsupported or the connection fails. Any exception is
        /// swallowed, so the user sees no error.
        /// </summary>
        async Task Donate(string productId)
        {
            try
            {
                if (!CrossInAppBilling.IsSupported)
                    return;

                var connected = await CrossInAppBilling.Current.ConnectAsync();
				if (!connected)
					return;

                // Awaits the user's purchase flow; a null result skips reading its details.
                var purchase = await CrossInAppBilling.Current.PurchaseAsync(productId, ItemType.InAppPurchase, "apppayload");
                if (purchase != null)
                {
                    var id = purchase.Id;
                    var token = purchase.PurchaseToken;
                    var state = purchase.State;
                }
            }
            catch
            {
            }
            finally
            {
                await CrossInAppBilling.Current.DisconnectAsync();
            }
        }
    }
}
