// Stands in for the device itself: its display, and what it shows. Not an Android API: the host and the tests
// reach the device here.
using System;
using Android.App;
using Android.Util;

namespace Android
{
    public static class Device
    {
        /// <summary>
        /// The display, a phone's by default; a launcher may give a tablet's.
        /// </summary>
        public static DisplayMetrics Display { get; set; } = new DisplayMetrics { WidthPixels = 1080, HeightPixels = 1920, Density = 3 };

        /// <summary>
        /// Raised with what comes on screen: an AlertDialog, the Intent of a started activity, an InterstitialAd.
        /// </summary>
        public static event Action<object> Shown;

        /// <summary>
        /// The activity in front: the last one the launcher created.
        /// </summary>
        internal static Activity Activity { get; set; }

        internal static void Show(object shown)
        {
            Shown?.Invoke(shown);
        }
    }

    /// <summary>
    /// The platform's own resource ids.
    /// </summary>
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Content = 0x01020002;
        }

        public sealed class Layout
        {
            public const int SimpleListItem1 = 0x01090003;
            public const int SimpleSpinnerItem = 0x01090008;
        }
    }
}
