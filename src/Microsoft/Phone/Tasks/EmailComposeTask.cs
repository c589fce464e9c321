using Android.App;
using Android.Content;

namespace Microsoft.Phone.Tasks
{
    /// <summary>
    /// Opens the mail app with a new message to To, with the subject and body filled in.
    /// </summary>
    public sealed class EmailComposeTask
    {
        public string To { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public void Show()
        {
            var intent = new Intent(Intent.ActionSendto, global::Android.Net.Uri.Parse("mailto:" + To));
            intent.PutExtra(Intent.ExtraSubject, Subject);
            intent.PutExtra(Intent.ExtraText, Body);
            // Started from the application, not an activity: it needs a task of its own.
            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }
    }
}
