// Stands in for the device's launcher: starts the app's [Activity(MainLauncher = true)] activity, and creates it
// again in landscape when it asked for that (as the device's rotation would).
using System;
using System.Linq;
using System.Reflection;
using Android;
using Android.App;
using Android.Content.PM;
using Android.Util;

namespace AndroidHost
{
    public static class Launcher
    {
        /// <summary>
        /// Starts the app; `--tablet` gives the device a tablet's display.
        /// </summary>
        public static void Main(string[] args)
        {
            Device.Shown += shown => Console.WriteLine("The device shows " + shown);
            Launch(args.Contains("--tablet"), null);
        }

        /// <summary>
        /// Creates the launcher activity and runs its OnCreate, which runs the game until its window is closed.
        /// </summary>
        public static void Launch(bool tablet, Action<Activity> created)
        {
            Device.Display = tablet
                ? new DisplayMetrics { WidthPixels = 1600, HeightPixels = 2560, Density = 2 }
                : new DisplayMetrics { WidthPixels = 1080, HeightPixels = 1920, Density = 3 };

            var type = Assembly.Load("Graph3D.Android").GetTypes()
                .Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var orientation = ScreenOrientation.Unspecified;
            while (true)
            {
                var activity = (Activity)Activator.CreateInstance(type);
                activity.RequestedOrientation = orientation;
                created?.Invoke(activity);
                activity.PerformCreate(null);

                var display = Device.Display;
                if (activity.RequestedOrientation != ScreenOrientation.Landscape || display.WidthPixels > display.HeightPixels)
                    return;
                Device.Display = new DisplayMetrics { WidthPixels = display.HeightPixels, HeightPixels = display.WidthPixels, Density = display.Density };
                orientation = ScreenOrientation.Landscape;
            }
        }
    }
}
