// Stands in for Google's mobile ads (Android.Gms.Ads): no network and no real ad. An interstitial loads at once;
// shown, it comes on screen and is closed at once, as if the user closed it.
using Android.Content;

namespace Android.Gms.Ads
{
    public static class MobileAds
    {
        public static void Initialize(Context context, string applicationCode)
        {
        }
    }

    public class AdListener : Java.Lang.Object
    {
        public virtual void OnAdClosed()
        {
        }

        public virtual void OnAdLeftApplication()
        {
        }
    }

    public class AdRequest
    {
        public const int GenderMale = 1;

        public class Builder
        {
            public Builder AddTestDevice(string deviceId)
            {
                return this;
            }

            public Builder SetGender(int gender)
            {
                return this;
            }

            public Builder SetBirthday(Java.Util.Date birthday)
            {
                return this;
            }

            public Builder AddKeyword(string keyword)
            {
                return this;
            }

            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class InterstitialAd : Java.Lang.Object
    {
        public InterstitialAd(Context context)
        {
        }

        public string AdUnitId { get; set; }

        public AdListener AdListener { get; set; }

        /// <summary>
        /// A load ends at once.
        /// </summary>
        public bool IsLoading { get; }

        public bool IsLoaded { get; private set; }

        public void LoadAd(AdRequest request)
        {
            IsLoaded = true;
        }

        /// <summary>
        /// An ad is shown once: it is used up.
        /// </summary>
        public void Show()
        {
            IsLoaded = false;
            Device.Show(this);
            AdListener?.OnAdClosed();
        }

        public override string ToString()
        {
            return $"InterstitialAd {{ {AdUnitId} }}";
        }
    }
}
