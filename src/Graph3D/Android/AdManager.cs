/*
 * Keeps one shared AdMob interstitial and shows it only on every fifth (by default) call to
 * ShowInterstitial, running the caller's action either at once or after the ad closes. Initialize
 * must run before CreateAndRequestInterstitial, because the ad is built from the stored context.
 * When the ad closes, OnAdClosed runs the pending action and loads a replacement.
 */
using Android.App;
using Android.Content;
using Android.Gms.Ads;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;

namespace Graph3D.Android
{
    public class AdManager : AdListener
    {
        static AdManager sharedInstance;

        private readonly string ADMOB_APP_ID = "ca-app-pub-0000000000000000~0000000000";
        readonly string ADMOB_INTERSTITIAL_ID = "ca-app-pub-0000000000000000/0000000000";

        Action callback;
        Context context;
        InterstitialAd interstitial;
        /// <summary>
        /// Raised before each check, so with interval 5 the first call makes it 2 and the ad can
        /// first show on the fourth call, then on every fifth after that.
        /// </summary>
        int counter;

        AdManager()
        {
            counter = 1;
        }

        public static AdManager SharedManager
        {
            get
            {
                if (sharedInstance == null)
                {
                    sharedInstance = new AdManager();
                }
                return sharedInstance;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has leaved application.
        /// </summary>
        /// <value><c>true</c> if this instance has leaved application; otherwise, <c>false</c>.</value>
        public bool HasLeavedApplication { get; private set; }

        public bool IsEnabled { get => true; }

        public bool IsAdLoading => interstitial?.IsLoading ?? false;

        public bool IsAdLoaded => interstitial?.IsLoaded ?? false;

        public void Initialize(Context ctx)
        {
            context = ctx;
            MobileAds.Initialize(ctx, ADMOB_APP_ID);
        }

        /// <summary>
        /// If the count matches but no ad is loaded, the ad is skipped rather than waited for, and
        /// the action runs at once instead of from OnAdClosed.
        /// </summary>
        public void ShowInterstitial(Action action, int interval = 5)
        {
            callback = action;
            HasLeavedApplication = false;

            Increment();
            if (counter % interval == 0 && (interstitial?.IsLoaded ?? false))
            {
                interstitial.Show();
            }
            else
            {
                action?.Invoke();
            }
        }

        public void CreateAndRequestInterstitial()
        {
            // Java's Date constructor counts the year from 1900, so subtracting 1900 and 25 gives
            // a birth year 25 years before the current one.
            var request = new AdRequest
                .Builder()
                .AddTestDevice("TEST_DEVICE_ID")
                .SetGender(AdRequest.GenderMale)
                .SetBirthday(new Java.Util.Date(DateTime.Now.Year - 1900 - 25, 1, 1, 0, 0))
                .AddKeyword("education")
                .AddKeyword("student")
                .AddKeyword("university")
                .AddKeyword("science")
                .AddKeyword("calculator")
                .AddKeyword("physics")
                .AddKeyword("math")
                .AddKeyword("maths")
                .Build();

            // The previous ad is disposed before its replacement is built, and each new ad gets
            // this instance as its listener.
            interstitial?.Dispose();
            interstitial = null;

            interstitial = new InterstitialAd(context);
            interstitial.AdUnitId = ADMOB_INTERSTITIAL_ID;
            interstitial.AdListener = this;
            interstitial.LoadAd(request);
        }

        public override void OnAdClosed()
        {
            base.OnAdClosed();
            callback?.Invoke();
            CreateAndRequestInterstitial();
        }

        public override void OnAdLeftApplication()
        {
            HasLeavedApplication = true;
            base.OnAdLeftApplication();
        }

        /// <summary>
        /// Declared with new, so it runs only when called through an AdManager-typed reference.
        /// </summary>
        public new void Dispose()
        {
            interstitial?.Dispose();
            interstitial = null;

            base.Dispose();
        }

        void Increment()
        {
            counter++;
        }
    }
}
