using Android.Content.PM;
using Android.Util;
using Graph3D.Android;
using Xunit;
using Device = Android.Device;

namespace Graph3D.Tests.Android
{
    /// <summary>
    /// A device with a tablet's display, outside the "App" collection: no game is made here, since a second game
    /// in one process cannot draw (the app's static rasterizer states keep to the first game's device).
    /// </summary>
    [Collection("Tablet")]
    public class TabletTests
    {
        [Fact]
        public void ATabletAsksForLandscapeBeforeAnything()
        {
            var phone = Device.Display;
            Device.Display = new DisplayMetrics { WidthPixels = 1600, HeightPixels = 2560, Density = 2 };
            try
            {
                var activity = new MainActivity();
                activity.PerformCreate(null);

                Assert.Equal(ScreenOrientation.Landscape, activity.RequestedOrientation);
                Assert.Null(activity.FindViewById(Resource.Id.mode));
            }
            finally
            {
                Device.Display = phone;
            }
        }
    }
}
