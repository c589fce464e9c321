using System;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace Graph3D.Android
{
    /// <summary>
    /// Tells a tablet from a phone by the display's smallest width, and turns the activity to landscape.
    /// </summary>
    static class DeviceHelper
    {
        /// <summary>
        /// A display whose smaller side is at least 600 dp is a tablet's.
        /// </summary>
        public static bool IsTablet(Context context)
        {
            var metrics = context.Resources.DisplayMetrics;
            return Math.Min(metrics.WidthPixels, metrics.HeightPixels) / metrics.Density >= 600;
        }

        /// <summary>
        /// The device turns the display and creates the activity again.
        /// </summary>
        public static void RequestLandscape(Activity activity)
        {
            activity.RequestedOrientation = ScreenOrientation.Landscape;
        }
    }
}
