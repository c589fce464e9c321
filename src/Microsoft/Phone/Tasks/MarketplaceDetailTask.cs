using Android.App;
using Android.Content;

namespace Microsoft.Phone.Tasks
{
    /// <summary>
    /// Opens the store's page of the content.
    /// </summary>
    public sealed class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }

        public MarketplaceContentType ContentType { get; set; }

        public void Show()
        {
            // The store has one kind of detail page, an app's; Applications is the only content type.
            var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse("market://details?id=" + ContentIdentifier));
            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }
    }
}
